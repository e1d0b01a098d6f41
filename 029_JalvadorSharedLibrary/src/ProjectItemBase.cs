/*
 * Holds the state all project items share: display, item and file names, group, id, remote state
 * and encryption fields. It raises property-changed notifications when these change. The
 * constructor derives the three names from the descriptor through SetNames, takes type and default
 * storage from it, assigns a new GUID id, and registers the item with its project through
 * AddGroupable. OnDispose later unregisters the item and raises Disposing. Static helpers compute
 * file CRCs and look up packages through the installed package manager component, and
 * SuggestAddPackage can prompt the user to add a missing package.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using System.Security.Cryptography;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for all items that belongs to a project, for example programs, kinematic data etc.
    /// This class provides consistent interface for all these items.
    /// </summary>
    public abstract class ProjectItemBase : NotifyPropertyChangedBase, IProjectItem
    {
        private string _displayName;
        private string _itemName;
        private string _fileName;
        private IItemGroup _group;
        private string _id;
        /// <summary>
        /// Set only in the constructor; Project, Controller, FileNameAndPath and group registration
        /// all go through it.
        /// </summary>
        private readonly IProject _project;
        private IProjectItemRemoteState _remoteItem;
        private ushort _encryptionCRC;
        private string _encryptionGroup;

        #region Abstract members
        public abstract void SaveAsXml(XmlWriter sw);

        public abstract void LoadFromXml(XmlElement element);

        public abstract bool CreateContent();

        public abstract void LoadContent();

        public abstract void SaveContentTo(string path, bool contentsOnly = false);

        public abstract void EraseContent();

        public abstract void CloseOpenedContentEditors(UserCancelEventArgs args);

        public abstract void PrepareForProjectCheck(UserCancelEventArgs args);

        public abstract void SynchronizeMetadata(IController c, ProjectItemSyncAction action);

        public abstract bool FileNeedsUpload { get; set; }

        public abstract void OnAddedByUser(FrameworkElement sender, ItemOrigin origin);

        public abstract void RemoveSubItem(ISubItem item, bool deleteLocalFiles);

        public abstract void OnDelete();
        #endregion

        /// <summary>
        /// Display name (usually shown in Project Explorer)
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return _displayName;
            }

            protected set
            {
                // MatchName ignores case, so changing "Main" to "MAIN" neither stores the new
                // spelling nor raises DisplayName. ItemName and FileName behave the same way.
                if (!MatchName(_displayName, value))
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Item 'file' name
        /// </summary>
        public virtual string ItemName
        {
            get
            {
                return _itemName;
            }

            protected set
            {
                if (!MatchName(_itemName, value))
                {
                    _itemName = value;
                    NotifyPropertyChanged("ItemName");
                }
            }
        }

        /// <summary>
        /// True if the item support internal rename
        /// </summary>
        public virtual bool IsSupportRename
        {
            get { return false; }
        }

        /// <summary>
        /// Initiate "internal rename" option
        /// </summary>
        /// <param name="sender">The sender UI element</param>
        public virtual void Rename(FrameworkElement sender)
        {
        }

        /// <summary>
        /// True if item is in a "renamable" state
        /// </summary>
        public virtual bool CanRename
        {
            get { return false; }
        }

        /// <summary>
        /// Item's file name (on disk)
        /// </summary>
        public virtual string FileName
        {
            get
            {
                return _fileName;
            }

            protected set
            {
                if (!MatchName(_fileName, value))
                {
                    _fileName = value;
                    // FileNameAndPath is computed by the project from this item, so it is
                    // announced together with FileName for anything bound to the full path.
                    NotifyPropertyChanged("FileName");
                    NotifyPropertyChanged("FileNameAndPath");
                }
            }
        }

        public ProgramType_t Type { get; private set; }

        /// <summary>
        /// Gets item filter type
        /// Used for filtering when creating group
        /// </summary>
        /// <value>The item filter type.</value>
        public string ItemType
        {
            get
            {
                return Descriptor.ItemType;
            }
        }

        public ProgramStorage_t Storage { get; private set; }

        public ItemDescriptor Descriptor { get; private set; }

        IProjectItemDescriptor IProjectItem.Descriptor
        {
            get
            {
                // The as-cast yields null when the ItemDescriptor does not also implement
                // IProjectItemDescriptor.
                return Descriptor as IProjectItemDescriptor;
            }
        }

        IProjectItemDescriptor IProjectItemBase.Descriptor
        {
            get
            {
                return Descriptor as IProjectItemDescriptor;
            }
        }

        IItemDescriptorBase IItemBase.Descriptor
        {
            get
            {
                return Descriptor;
            }
        }

        public virtual IItemGroup Group
        {
            get
            {
                return _group;
            }

            set
            {
                // Uses reference comparison, so assigning the current group does nothing. The old
                // group is told first with true, then the new group with false; a null on either
                // side skips that call. Group is announced only after both calls.
                if (_group != value)
                {
                    if (_group != null)
                    {
                        _group.OnItemMoved(this, true);
                    }

                    _group = value;

                    if (_group != null)
                    {
                        _group.OnItemMoved(this, false);
                    }

                    NotifyPropertyChanged("Group");
                }
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                // Unlike the names, the id is compared by exact string value.
                if (_id != value)
                {
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Owner project
        /// </summary>
        public IProject Project
        {
            get
            {
                return _project;
            }
        }

        public IController Controller
        {
            get
            {
                // Null when the item has no project.
                return _project?.Controller;
            }
        }

        /// <summary>
        /// Copy content from souce (import or copy)
        /// </summary>
        public virtual void CopyContentFrom(IProjectItem source)
        {
            // The target path comes from FileNameAndPath, which throws for an item without a
            // project.
            CopyContentFrom(source.FileNameAndPath, this.FileNameAndPath);
        }

        private void CopyContentFrom(string from, string to)
        {
            // Overwrites an existing target. Any failure, such as a missing source, is rethrown as
            // ApplicationException naming both paths, with the original exception as
            // InnerException.
            try
            {
                File.Copy(from, to, true);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(Localizable.StrCannotCopyLocalFile_0_To_1_, from, to), ex);
            }
        }

        /// <summary>
        /// Return full path and file name of the item
        /// </summary>
        /// <returns>file + path name</returns>
        public string FileNameAndPath
        {
            get
            {
                // A missing project is signalled by a plain Exception with a localized message,
                // not by a null result.
                if (Project == null)
                {
                    throw new Exception(Localizable.StrCannotBuildItemFilePathWithoutAValidProject);
                }

                return Project.GetItemFileAndPath(this);
            }
        }

        /// <param name="pathProjectFiles">
        /// Optional 
        /// If omitted item's project path is used
        /// </param>
        protected string GetItemFilePathName(string pathProjectFiles)
        {
            // Null falls back to the project-built path. Any other folder is joined with FileName
            // alone, e.g. "out" and "a.xml" give "out\a.xml" on Windows.
            if (pathProjectFiles == null)
            {
                return FileNameAndPath;
            }

            return Path.Combine(pathProjectFiles, FileName);
        }

        #region Item remote support

        /// <summary>
        /// item remote state
        /// </summary>
        public virtual IProjectItemRemoteState RemoteState
        {
            get
            {
                return _remoteItem;
            }

            set
            {
                if (_remoteItem != value)
                {
                    _remoteItem = value;
                    NotifyPropertyChanged("RemoteState");
                }
            }
        }
        #endregion

        /// <summary>
        /// Rename 
        /// </summary>
        public virtual void RenameContent(string newName)
        {
            // Only the three names change here; the base class moves or renames no file.
            SetNames(newName);
        }

        /// <summary>
        /// Set naming
        /// 
        /// Supported named
        /// ItemName - item name (include extension)
        /// FileName - item + extension
        /// DisplayName - name not include extension
        /// </summary>
        protected void SetNames(string newName)
        {
            // All three names come from the descriptor for the same input. Each setter notifies
            // only when its value changes by more than case, and the FileName setter also
            // announces FileNameAndPath.
            ItemDescriptor desc = this.Descriptor;

            this.ItemName = desc.GetItemName(newName);
            this.DisplayName = desc.GetDisplayName(newName);
            this.FileName = desc.GetFileName(newName);
        }

        public ushort EncryptionCRC
        {
            get
            {
                return _encryptionCRC;
            }

            set
            {
                if (_encryptionCRC != value)
                {
                    _encryptionCRC = value;
                    NotifyPropertyChanged("EncryptionCRC");
                }
            }
        }

        public string EncryptionGroup
        {
            get
            {
                return _encryptionGroup;
            }

            set
            {
                if (_encryptionGroup != value)
                {
                    _encryptionGroup = value;
                    NotifyPropertyChanged("EncryptionGroup");
                }
            }
        }

        /// <summary>
        /// Descriptor must be assigned before SetNames, which reads it. A null storage falls back
        /// to the descriptor's DefaultStorage. Registration with the project comes last, after
        /// names, type and id are set, and a null project throws NullReferenceException at that
        /// call.
        /// </summary>
        protected ProjectItemBase(IProject project, string itemName, ItemDescriptor descriptor, ProgramStorage_t? storage)
        {
            _project = project;

            Descriptor = descriptor;

            SetNames(itemName);

            Type = descriptor.Type;
            Storage = storage ?? descriptor.DefaultStorage;
            Id = Guid.NewGuid().ToString();

            _project.AddGroupable(this);
        }

        #region Helper methods
        /// <summary>
        /// Name mathes (case insensitive)
        /// </summary>
        protected static bool MatchName(string myName, string otherName)
        {
            // Compares with the invariant culture, ignoring case. Two nulls match, but null and an
            // empty string do not.
            return 0 == string.Compare(myName, otherName, true, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region destructor
        ~ProjectItemBase()
        {
            // The finalizer passes false, so it only marks the item disposed and skips project
            // removal and the Disposing event.
            OnDispose(false);
        }
        #endregion

        #region implement the IDisposable interface
        /// <summary>
        /// Dispose (destroy) the current project item
        ///  remove all it reference in the project
        /// </summary>
        public virtual void Dispose()
        {
            OnDispose(true);
        }

        protected bool IsDisposing { get; private set; }
        public bool IsDisposed { get; private set; }

        public event DisposingItemEventHandler Disposing;

        /// <summary>
        /// Works only once: after the first call, IsDisposed makes later calls return at once. Only
        /// an explicit Dispose removes the item from its project and then raises Disposing. The
        /// finally block marks the item disposed and suppresses finalization even if removal or a
        /// handler throws. A nested call made during removal or the event sees IsDisposing set,
        /// skips the body, and its finally marks the item disposed while the outer call continues.
        /// </summary>
        protected virtual void OnDispose(bool isDisposing)
        {
            if (IsDisposed)
            {
                return;
            }

            try
            {
                if (isDisposing && !IsDisposing)
                {
                    IsDisposing = true;

                    //remove from project controller
                    if (_project != null)
                    {
                        _project.RemoveGroupable(this);
                    }

                    if (Disposing != null)
                    {
                        Disposing(this, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                IsDisposing = false;
                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region General helpers

        public bool IsExecutableType
        {
            get
            {
                return Type.IsExecutableType();
            }
        }

        public virtual bool IsRunnableType
        {
            get
            {
                return Type.IsRunnableType();
            }
        }

        /// <summary>
        /// True if we this class hides some children items (complex items).
        /// </summary>
        public virtual bool IsHidden
        {
            get
            {
                // True when either the program type is hidden or the descriptor enables the Hidden
                // capability.
                return Type.IsHiddenType() ||
                    Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.Hidden);
            }
        }

        public virtual bool IsItemEncrypted
        {
            get
            {
                return Type.IsEncrypted();
            }
        }

        public bool IsEditableType
        {
            get
            {
                return Type.IsEditableType();
            }
        }

        public bool IsSupportedType
        {
            get
            {
                return Type.IsSupportedType();
            }
        }

        public bool IsProjectItemType
        {
            get
            {
                return Descriptor.IsProjectItemType();
            }
        }
        #endregion

        #region Calauclating item CRC
        public static byte[] GetFileCRC(String pathAndFile)
        {
            // Reads the whole file into memory and hashes it in one call. File errors propagate to
            // the caller.
            CRC16 crc = new CRC16(CRC16.DefaultPolynomial);

            byte[] buffer = File.ReadAllBytes(pathAndFile);

            return crc.ComputeHash(buffer);
        }

        public static byte[] GetFileCRCLineByLine(String pathAndFile)
        {
            try
            {
                // Decodes with the communications port's encoding and reads line by line; ReadLine
                // strips line terminators, so they are not hashed.
                using (StreamReader sr = new StreamReader(pathAndFile, CommunicationsPort.GetEncoding()))
                {
                    byte[] crc = null;
                    string line;

                    CRC16 crcObject = new CRC16(CRC16.DefaultPolynomial);
                    ((HashAlgorithm)crcObject).Initialize();

                    // After every line, this one-byte array holding 0xAA is hashed as well.
                    byte[] crCend = new byte[] { 0xAA };

                    // crc keeps the result of the last ComputeHash call, so a file with no lines
                    // returns null.
                    while ((line = sr.ReadLine()) != null)
                    {
                        crc = crcObject.ComputeHash(line);
                        crc = crcObject.ComputeHash(crCend);
                    }

                    return crc;
                }
            }
            catch (Exception)
            {
            }

            // Any exception, such as a missing file, is swallowed and reported as two zero bytes.
            return new byte[2];
        }
        #endregion

        #region children and parent
        /// <summary>
        /// For complex items returns all child items
        /// </summary>
        public virtual IEnumerable<IItemBase> ChildItems
        {
            get
            {
                // Items without children return null, not an empty sequence.
                return null;
            }
        }

        public virtual bool IsEditableItem
        {
            get
            {
                // Combines the type check with IsItemEncrypted, so a derived override of
                // IsItemEncrypted also controls editability.
                return Type.IsEditableType() && !IsItemEncrypted;
            }
        }
        #endregion

        #region Close association
        public virtual bool CanDelete
        {
            get
            {
                return Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);
            }
        }
        #endregion

        #region Drag drop support
        /// <summary>
        /// Default implementation of DoDragDrop
        /// </summary>
        /// <param name="source">The drag drop source</param>
        public virtual void DoDragDrop(DependencyObject source)
        {
            // Encrypted items start no drag. Other items are packed under the IGroupableItem type
            // key and offered for Move only.
            if (!IsItemEncrypted)
            {
                DragDrop.DoDragDrop(source, new DataObject(typeof(IGroupableItem), this), DragDropEffects.Move);
            }
        }

        public DragDropEffects FillDragData(IDataObject dataObject)
        {
            // Adds the item to the caller's data object without the encryption check that
            // DoDragDrop makes.
            dataObject.SetData(typeof(IGroupableItem), this);

            return DragDropEffects.Move;
        }
        #endregion

        #region needed packages
        /// <summary>
        /// Suggest adding package(s) for programming this item
        /// This may be slow 'cause we need to read update repository.
        /// </summary>
        /// <param name="sender">parent window (usually the main window)</param>
        /// <param name="packageGuid">package guid (repository search key) which holds the specified file</param>
        /// <returns></returns>
        public bool SuggestAddPackage(FrameworkElement sender, string packageGuid)
        {
            // Returns true when a project group already has the package id, or when the user
            // accepts and ProjectAddPackage succeeds. Returns false when Groups is null, the
            // manager component or the package is not found, or adding fails. If the user
            // declines, the result is true only when EnableEditingWithoutRefsPresent is set.
            IPackage repoPackage = null;

            if (Project.Groups != null)
            {
                // Ids are matched case-insensitively by upper-casing both sides with the invariant
                // culture; a null packageGuid throws here.
                string guid = packageGuid.ToUpperInvariant();

                if (null == Project.Groups.FirstOrDefault((IItemGroup g) => { return g.Id.ToUpperInvariant() == guid; }))
                {
                    var mgr = MPSingletons.App.FindInstalledComponent("App.PackageManager", "App.PackageManager") as IPredefinedObjectsManager<IPackage>;
                    if (mgr != null)
                    {
                        // The BeginUse scope stays open through the lookup, the prompt and the
                        // add.
                        using (mgr.BeginUse())
                        {
                            repoPackage = mgr.Objects.FirstOrDefault((IPackage p) => { return p.Id.ToUpperInvariant() == guid; });

                            if (repoPackage != null)
                            {
                                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, sender, string.Format(Localizable.StrAdd_0_Package, repoPackage.DisplayName), string.Format(Localizable.StrThisItemRequiresThe_0_PackageToBeAddedToTheProject_AddItNow_, repoPackage.DisplayName), Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.Yes, true) == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                                {
                                    // A null result from ProjectAddPackage counts as failure.
                                    if (Project.MainWindow.ProjectManager.ProjectAddPackage(Project, repoPackage) == null)
                                    {
                                        repoPackage = null;
                                    }
                                }
                                else if (!Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.EnableEditingWithoutRefsPresent)
                                {
                                    // Declining keeps a true result only when the setting allows
                                    // editing without the package.
                                    repoPackage = null;
                                }
                            }
                        }
                    }
                }
                else
                    return true;
            }

            return null != repoPackage;
        }

        /// <summary>
        /// Returns null when the package manager component is missing or no installed package
        /// matches the id, ignoring case.
        /// </summary>
        public static string GetPackageVersion(string packageGuid)
        {
            string ver = null;
            var mgr = MPSingletons.App.FindInstalledComponent("App.PackageManager", "App.PackageManager") as IPredefinedObjectsManager<IPackage>;
            if (mgr != null)
            {
                string guid = packageGuid.ToUpperInvariant();
                using (mgr.BeginUse())
                {
                    ver = mgr.Objects.FirstOrDefault((IPackage p) => { return p.Id.ToUpperInvariant() == guid; })?.VersionString;
                }
            }

            return ver;
        }
        #endregion

        #region INameScope interface support
        public void RegisterName(string name, object scopedElement)
        {
            throw new NotImplementedException();
        }

        public void UnregisterName(string name)
        {
            throw new NotImplementedException();
        }

        public virtual object FindName(string name)
        {
            return null;
        }
        #endregion
    }
}
