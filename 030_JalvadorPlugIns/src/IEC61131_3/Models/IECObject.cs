using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Base of every object of an IEC project: the project (container) itself, its folders, types,
    /// variable groups, variables and defines. An object belongs to one container, is known there
    /// by its database ID and sits in at most one virtual folder.
    /// </summary>
    public abstract class IECObject : NotifyPropertyChangedBase, IDisposable
    {
        public IECObject(IECContainer project, uint itemID, VirtualFolder folder, VirtualFolderItemType folderType)
        {
            Container = project;
            _itemID = itemID;
            FolderType = folderType;
            Folder = folder;
        }

        #region Identity

        /// <summary>
        /// The project this object belongs to; a container is its own container.
        /// </summary>
        public IECContainer Container { get; protected set; }

        /// <summary>
        /// The ID of the object in the project database.
        /// </summary>
        public uint ItemID
        {
            get { return _itemID; }
            set
            {
                if (_itemID != value)
                {
                    _itemID = value;
                    NotifyPropertyChanged("ItemID");
                }
            }
        }

        /// <summary>
        /// The ID of the object in the program running on the controller.
        /// </summary>
        public virtual uint OnlineID
        {
            get { return _onlineID; }
            set
            {
                if (_onlineID != value)
                {
                    _onlineID = value;
                    NotifyPropertyChanged("OnlineID");
                }
            }
        }

        /// <summary>
        /// What kind of folder node the object is (an item, or one of the fixed folders); folders
        /// sort their children by it.
        /// </summary>
        public VirtualFolderItemType FolderType { get; private set; }

        public IItemDescriptorBase Descriptor { get; protected set; }

        /// <summary>
        /// The descriptor of the object's kind: the one it was given, or for a container the one
        /// of the container's kind. Program units tell theirs by library or task project.
        /// </summary>
        internal virtual IItemDescriptorBase InternalGetDescriptor()
        {
            return Descriptor ?? (this as IECContainer)?.GetDescriptor();
        }

        /// <summary>
        /// Whether the user may delete the object, as its descriptor allows.
        /// </summary>
        public virtual bool CanDelete
        {
            get
            {
                IItemDescriptorBase descriptor = InternalGetDescriptor();
                return descriptor != null && descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);
            }
        }

        public IMainWindow MainWindow
        {
            get { return Container?.Project?.MainWindow; }
        }

        /// <summary>
        /// The controller of the motion project the IEC project belongs to.
        /// </summary>
        public IController Controller
        {
            get { return Container?.Project?.Controller; }
        }

        #endregion

        #region Names and texts

        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// The unlocalized name; the display name unless a subclass tells otherwise.
        /// </summary>
        public virtual string ItemName
        {
            get { return DisplayName; }
        }

        /// <summary>
        /// Names the kind of the object; folders sort their children by it.
        /// </summary>
        public abstract string ItemType { get; }

        public virtual string Comment
        {
            get { return _comment; }
            set
            {
                if (_comment != value)
                {
                    _comment = value;
                    NotifyPropertyChanged("Comment");
                }
            }
        }

        public virtual string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public override string ToString()
        {
            return DisplayName ?? base.ToString();
        }

        #endregion

        #region State

        public virtual bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        /// <summary>
        /// True for an object that belongs to another project (for example a library) and is
        /// only referenced here; folders do not show such objects.
        /// </summary>
        public virtual bool IsExternal
        {
            get { return false; }
        }

        /// <summary>
        /// Hidden objects stay in their folder but are not shown.
        /// </summary>
        public virtual bool IsHidden
        {
            get { return _isHidden; }
            protected set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    NotifyPropertyChanged("IsHidden");
                }
            }
        }

        public virtual bool IsProtected
        {
            get { return Container != null && Container != this && Container.IsProtected; }
        }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Folder

        /// <summary>
        /// The folder the object is shown in. Setting it moves the object from its old folder to
        /// the new one, and the object follows the folder's own property changes.
        /// </summary>
        public virtual VirtualFolder Folder
        {
            get { return _folder; }
            set
            {
                if (_folder != value)
                {
                    if (_folder != null)
                    {
                        _folder.PropertyChanged -= OnFolderPropertyChangedHandler;
                        _folder.Remove(this);
                    }
                    _folder = value;
                    if (_folder != null)
                    {
                        _folder.Add(this);
                        _folder.PropertyChanged += OnFolderPropertyChangedHandler;
                    }
                    NotifyPropertyChanged("Folder");
                }
            }
        }

        private void OnFolderPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            OnFolderPropertyChanged(sender, e);
        }

        protected virtual void OnFolderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Rename

        public virtual bool IsSupportRename
        {
            get { return false; }
        }

        public virtual bool CanRename
        {
            get { return !IsLocked; }
        }

        public virtual void Rename(FrameworkElement sender)
        {
        }

        #endregion

        #region Project

        /// <summary>
        /// Takes the object out of the project: it leaves its folder. Subclasses delete their
        /// database records and then call this.
        /// </summary>
        public virtual void RemoveFromProject()
        {
            Folder = null;
        }

        /// <summary>
        /// Lists what does not fit the controller; nothing for a plain object.
        /// </summary>
        public virtual IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            return Enumerable.Empty<CompatibilityIssue>();
        }

        /// <summary>
        /// A search match in the text of this object; the column is counted from the line start.
        /// </summary>
        public virtual FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            FindReplaceResult result = new FindReplaceResult(search.SearchString, Container?.Project, posMatch, 1);
            result.ProjectName = Container?.DisplayName;
            result.ProgramName = DisplayName;
            result.SetLine(lineNumber, 0);
            result.Col = posMatch - posLineStart;
            result.Status = FindReplaceResultStatus.NotUpdated;
            return result;
        }

        /// <summary>
        /// A copy of the object under a new name, in the same project; null for an object that
        /// has no copy (only programs and data types have).
        /// </summary>
        public virtual IECObject Copy(string newName)
        {
            return null;
        }

        /// <summary>
        /// Writes the object to a file: here its kind, name and comments; programs, bindings ...
        /// write what they hold.
        /// </summary>
        public virtual void ExportToFile(string fileName)
        {
            new System.Xml.Linq.XElement("Object",
                new System.Xml.Linq.XAttribute("Type", ItemType ?? string.Empty),
                new System.Xml.Linq.XAttribute("Name", DisplayName ?? string.Empty),
                new System.Xml.Linq.XElement("Comment", Comment ?? string.Empty),
                new System.Xml.Linq.XElement("Description", Description ?? string.Empty)).Save(fileName);
        }

        /// <summary>
        /// Saves the object to a file (as ExportToFile, unless the object keeps a file of its own).
        /// </summary>
        public virtual void SaveToFile(string fileName)
        {
            ExportToFile(fileName);
        }

        /// <summary>
        /// The properties the properties window edits; set, they are applied to the object (a new
        /// name renames it).
        /// </summary>
        public virtual Views.IECObjectDescriptor EditableProperties
        {
            get { return new Views.IECObjectDescriptor { Name = DisplayName, Description = Description, Comment = Comment }; }
            set
            {
                if (value == null)
                    return;
                if (!string.IsNullOrEmpty(value.Name) && value.Name != DisplayName)
                    DisplayName = value.Name;
                if (value.Description != Description)
                    Description = value.Description;
                if (value.Comment != Comment)
                    Comment = value.Comment;
            }
        }

        #endregion

        #region Views

        /// <summary>
        /// Tells the object that a view shows it; the views are kept until detached.
        /// </summary>
        public virtual void AttachView(Views.IItemViewBase view)
        {
            if (view != null && !_attachedViews.Contains(view))
            {
                _attachedViews.Add(view);
            }
        }

        public virtual void DetachView(Views.IItemViewBase view)
        {
            _attachedViews.Remove(view);
        }

        public IEnumerable<Views.IItemViewBase> AttachedViews
        {
            get { return _attachedViews; }
        }

        #endregion

        #region Drag and drop

        /// <summary>
        /// A plain object takes no drop.
        /// </summary>
        public virtual void DoDragOver(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        public virtual void DoDrop(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        #endregion

        #region Find and replace

        /// <summary>
        /// The results of a find or replace that lie in this item: those of the project's own
        /// code elements whose program is named as the item (ignoring case).
        /// </summary>
        public virtual IEnumerable<IFindReplaceResult> GetResultsForCurrentItem(IEnumerable<IFindReplaceResult> findReplaceResults)
        {
            if (findReplaceResults == null)
                return Enumerable.Empty<IFindReplaceResult>();
            return findReplaceResults.Where(r => r is CodeElement element
                                                 && (string.Compare(element.ProgramName, DisplayName, true) == 0
                                                     || string.Compare(element.ProgramName, ItemName, true) == 0)).ToList();
        }

        #endregion

        #region Notifications

        public new void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.NotifyPropertyChanged(propertyName);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Raised when the object is disposed, before it frees its data.
        /// </summary>
        public event ProjectItemEventHandler Disposing;

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Disposing?.Invoke(this, ProjectItemEventArgs.Empty);
                OnDispose(true);
                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Leaves the folder and forgets the views; subclasses free their own data first.
        /// </summary>
        protected virtual void OnDispose(bool isDisposing)
        {
            if (_folder != null)
            {
                _folder.PropertyChanged -= OnFolderPropertyChangedHandler;
                _folder = null;
            }
            _attachedViews.Clear();
        }

        #endregion

        private uint _itemID;
        private uint _onlineID;
        private string _displayName;
        private string _comment;
        private string _description;
        private bool _isLocked;
        private bool _isHidden;
        private VirtualFolder _folder;
        protected readonly List<Views.IItemViewBase> _attachedViews = new List<Views.IItemViewBase>();
    }
}
