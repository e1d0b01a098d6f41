/*
 * Keeps a flat list of project items tied to one controller, and loads and saves that list as an
 * XML project file. LoadFromFile resets the project and parses the document. LoadFromXml checks
 * the version and hands each Item element to LoadProjectItemFromXml. That method builds the item
 * through CreateProjectItem, which validates it and attaches a matching controller remote state,
 * and then calls AddItem. Adding, removing, renaming and copying update both the local list and
 * the controller's remote states. Group, protection and configuration members mostly throw
 * NotSupportedException, so items are never nested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using Jalvador.CommunicationsLibrary;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.BaseLib;
using ProgramType = Jalvador.CommunicationsLibrary.ProgramType_t;

using Jalvador.MotionPerfect.LocalResources;
using System.Windows;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    public class UserRobotProject : NotifyPropertyChangedBase, IProject
    {
        /// <summary>
        /// Backing list for Items, Groupables and every name or Id lookup; AddItem adds to it, and
        /// DisposeProgram and ClearPrograms remove from it.
        /// </summary>
        private ObservableCollectionEx<IProjectItem> _programs = new ObservableCollectionEx<IProjectItem>();
        /// <summary>
        /// Major file version last read from disk, exposed as ProjectFileVersionOnDisk; it stays 1
        /// until a load sets it.
        /// </summary>
        private uint _version = 1;
        private string _fileName;
        /// <summary>
        /// Always an empty read-only list here, so Backups enumerates nothing.
        /// </summary>
        private ReadOnlyCollection<ProjectBackup> _backups = new ReadOnlyCollection<ProjectBackup>(new List<ProjectBackup>());
        private uint _versionMin;
        /// <summary>
        /// Raised only while RenameItem runs and exposed through IsRenamingItem, so other code can
        /// tell a rename is in progress.
        /// </summary>
        private bool _isRenamingItem;

        // Constructor
        public UserRobotProject(Controller controller)
        {
            // Controller is assigned once here; several methods test it for null before use, while
            // ProductId, ProductName and the attached-object methods read it directly.
            Controller = controller;
            _ = PackageChanging;
            _ = PackageChanged;
            _ = OnProgramsRemoved;
            _ = OnProgramsAdded;
        }
        public IEnumerable<ProjectBackup> Backups => _backups;

        /// <summary>
        /// Both notifications are raised because IsProject is derived from _fileName and changes
        /// with it.
        /// </summary>
        public void StoreFileName(string fileName)
        {
            _fileName = fileName;

            NotifyPropertyChanged("FileName");
            NotifyPropertyChanged("IsProject");
        }

        /// <summary>
        /// Disposes and drops every item, then clears the file name, which makes IsProject false;
        /// Dispose and every failed load path go through here.
        /// </summary>
        public void Reset()
        {
            ClearPrograms();
            StoreFileName(string.Empty);
        }

        #region Loading/Saving

        /// <summary>
        /// Items are disposed with removeFromList false because removing from _programs inside this
        /// foreach would break the enumeration; the whole list is cleared once afterwards.
        /// </summary>
        private void ClearPrograms()
        {
            foreach (var program in _programs)
                DisposeProgram(program, false);
            _programs.Clear();
        }
        private void DisposeProgram(IProjectItem item, bool removeFromList)
        {
            // Open editors are closed before the item is disposed, so no editor is left working on
            // a disposed item.
            item.CloseOpenedContentEditors(null);
            item.Dispose();
            if (removeFromList)
                _programs.Remove(item);
        }
        /// <summary>
        /// Accepts only a root element named Project; any other root, or a missing one, fails with
        /// ProjectLoadException before any state changes.
        /// </summary>
        private void LoadFromXml(XmlElement element)
        {
            if (element == null || element.Name != "Project")
                throw new ProjectLoadException(Localizable.ErrUnexpectedXmlContent);

            // Defaults are set first, so if the version check below throws, the reported on-disk
            // version stays 1.0 rather than keeping values from an earlier load.
            _version = 1; _versionMin = 0;
            uint version = 0, versionMinor = 0;
            string strVersion = element.GetAttribute("Version");
            if (!string.IsNullOrEmpty(strVersion))
            {
                // A missing or non-numeric Version attribute counts as 0, which passes the check
                // below; for example, Version="1" loads, while Version="2" is rejected.
                if (!uint.TryParse(strVersion, out version))
                    version = 0;
            }
            if (version > 1)
                throw new ProjectLoadException(StringTable.StrWarningProjectWasCreatedWithMoreRecent);

            // An unreadable VersionMinor also becomes 0, but unlike the major version it is never
            // checked against a limit.
            strVersion = element.GetAttribute("VersionMinor");
            if (!string.IsNullOrEmpty(strVersion))
            {
                if (!uint.TryParse(strVersion, out versionMinor))
                    versionMinor = 0;
            }
            _version = version;
            _versionMin = versionMinor;
            try
            {
                // Existing items are disposed before parsing, so the loaded items replace the
                // current set rather than being merged into it.
                ClearPrograms();
                foreach (XmlElement element2 in element.ChildNodes)
                {
                    if (element2.Name == "Items")
                    {
                        foreach (XmlNode node in element2.ChildNodes)
                        {
                            // Only element nodes named Item are loaded; text, comment and other
                            // elements under Items are skipped.
                            if (node.NodeType == XmlNodeType.Element && node.Name == "Item")
                            {
                                LoadProjectItemFromXml((XmlElement)node, "Type");
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while loading items, including the ApplicationException raised for a
                // bad Autorun or RunOnProcess value, is wrapped here with its message kept, so
                // callers only have to handle ProjectLoadException.
                throw new ProjectLoadException(exception.Message, exception);
            }
        }
        /// <summary>
        /// keyTypeAttribute names the attribute that holds the item type; LoadFromXml passes
        /// "Type".
        /// </summary>
        private void LoadProjectItemFromXml(XmlElement element, string keyTypeAttribute)
        {
            try
            {
                string name = element.GetAttribute("Name");
                string pType = element.GetAttribute(keyTypeAttribute);
                string strStorage = element.GetAttribute("Storage");
                string fileName = element.GetAttribute("FileName");

                ProgramStorage_t? storage = null;
                // Storage is parsed only when it matches a defined ProgramStorage_t name; an empty
                // or unknown value leaves storage null instead of failing.
                if (!string.IsNullOrEmpty(strStorage) && Enum.IsDefined(typeof(ProgramStorage_t), strStorage))
                    storage = (ProgramStorage_t)Enum.Parse(typeof(ProgramStorage_t), strStorage);

                IProjectItem progItem = null;
                try
                {
                    progItem = CreateProjectItem(name, pType, storage, Controller);
                    if (progItem == null)
                    {
                        Logger.LogMessage(LogMessageType.Error,
                            string.Format(StringTable.StrProjectItemOfType_0_NotSupportedAndWillBeIgnored, element.GetAttribute("Type")),
                            LogMessageSystemInfo.None);
                        return;
                    }
                }
                catch (ProjectItemUnsupportedTypeException ex)
                {
                    // An item of an unsupported type is logged and skipped, and loading goes on
                    // with the next item.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                    return;
                }
                var runnable = progItem as IRunnableItem;

                if (runnable != null)
                {
                    // Autorun attributes are read only for item types that can autorun; other
                    // runnable items keep their defaults for these two properties.
                    if (progItem.Type.IsAutoRunnableType())
                    {
                        // Autorun holds a process number, and 0 is used when the attribute is
                        // missing.
                        int tempdw = 0;
                        try
                        {
                            var value = element.GetAttribute("Autorun");
                            if (!string.IsNullOrEmpty(value))
                                tempdw = int.Parse(value);
                        }
                        catch (Exception e)
                        {
                            throw new ApplicationException(
                                string.Format(StringTable.StrInvalidValueFor_0_1_, "Autorun", element.GetAttribute("Autorun")),
                                e);
                        }
                        bool isAut = false;
                        try
                        {
                            var value = element.GetAttribute("IsAutorun");
                            // When IsAutorun is missing, autorun is inferred from the process
                            // number: Autorun="3" gives IsAutorun true and AutorunProcess 3, and
                            // no attributes at all give false and 0. An explicit IsAutorun="false"
                            // wins even when Autorun is nonzero.
                            if (string.IsNullOrEmpty(value))
                                isAut = tempdw != 0;
                            else
                                isAut = bool.Parse(value);
                        }
                        catch (Exception e)
                        {
                            throw new ApplicationException(
                                string.Format(StringTable.StrInvalidValueFor_0_1_, "IsAutorun", element.GetAttribute("IsAutorun")), e);
                        }
                        runnable.IsAutorun = isAut;
                        runnable.AutorunProcess = tempdw;
                    }

                    try
                    {
                        string buff = element.GetAttribute("RunOnProcess");
                        // A missing RunOnProcess gives affinity -1; a non-integer value throws
                        // ApplicationException, which LoadFromXml wraps.
                        if (string.IsNullOrEmpty(buff))
                            runnable.ProcessAffinity = -1;
                        else
                            runnable.ProcessAffinity = int.Parse(buff);
                    }
                    catch (Exception e)
                    {
                        throw new ApplicationException(
                            string.Format(StringTable.StrInvalidValueFor_0_1_, "RunOnProcess", element.GetAttribute("RunOnProcess")),
                            e);
                    }
                }
                // The item reads its own attributes and content before it joins the project, so
                // AddItem never sees a half-loaded item.
                progItem.LoadFromXml(element);
                AddItem(progItem, null);

            }
            catch (ProjectItemLoadFailedException ex)
            {
                // The item carried by the exception is disposed and removed from the list in case
                // it was already added, and loading continues with the next element.
                DisposeProgram(ex.Item, true);
            }
        }

        // Try to create a new project item with the given name and type
        private IProjectItem CreateProjectItem(string name, string projectItemType, ProgramStorage_t? storage, IController targetController)
        {
            // An empty type string fails here, before any descriptor lookup.
            if (string.IsNullOrEmpty(projectItemType))
                throw new ArgumentException("projectItemType");

            // The descriptor is looked up by type string, name and storage together, so the same
            // type string can resolve differently depending on the name or storage.
            IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.GetDescriptorByType(projectItemType, name, null, storage);
            if (descriptor == null)
                throw new ProjectItemUnknownTypeException(name, projectItemType );

            return CreateProjectItem(name, descriptor, storage, targetController);
        }


        /// <summary>
        /// Public so callers can validate a name and type before creating anything; every creation
        /// path in this class runs it first.
        /// </summary>
        public void CheckCanCreateProjectItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage, IController targetController)
        {
            // check input first.
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");

            // The duplicate check goes through FindItemByName, which ignores case, so "Main" is
            // refused when "main" exists.
            if (FindItemByName<IProjectItem>(name) != null)
                throw new ApplicationException(Localizable.ErrProgramWithSuchNameExists);

            // The descriptor must also accept this name and storage, such as a name pattern the
            // type requires.
            if (!descriptor.IsDescriptorOfItem(name, descriptor.Type, storage))
                throw new ApplicationException(string.Format(StringTable.StrCannotCreateProjectItemOfType_0_WithName_1_, descriptor.ItemType, name));

            if (RegistryProjectItemDescriptors.IsNameReserved(name, descriptor))
                throw new ApplicationException(String.Format(Localizable.StrName_0_ReservedForDifferentTypeOfItem, name));

            // This should never happen about add item/file or create new, it should not even be visible in the menu
            if (!RegistryProjectItemDescriptors.IsSupportedType(descriptor.Type, targetController))
                throw new ProjectItemNotSupportedByControllerException(name, descriptor.FriendlyName);

            // Last check: it fails when the descriptor allows only one item of its kind and this
            // project already has one.
            ItemDescriptor.ThrowOnSingletoneCheck(descriptor, this);
        }


        /// <summary>
        /// Validates, asks the descriptor to build the item, and then tries to bind an existing
        /// controller remote state. Callers still pass the item to AddItem, which looks up the
        /// remote state again.
        /// </summary>
        private IProjectItem CreateProjectItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage, IController targetController)
        {
            CheckCanCreateProjectItem(name, descriptor, storage, targetController);

            IProjectItem progItem = descriptor.CreateProjectItem(this, name, storage);
            if (progItem == null)
                throw new ApplicationException(string.Format(StringTable.StrCannotCreateProjectItemOfType_0_, descriptor.ItemType));

            // Attach remote state only if there one already exists on the controller
            if (targetController != null)
            {
                foreach (var item in targetController.RemoteStates)
                {
                    // The search stops at the first case-insensitive name match; if that entry has
                    // a different type, nothing is attached and no later entry is checked.
                    if (string.Compare(item.ItemName, progItem.ItemName, true) == 0)
                    {
                        if (item.Type != progItem.Type)
                            break;
                        progItem.RemoteState = item;
                        break;
                    }
                }
            }
            return progItem;
        }

        /// <summary>
        /// componentsToLoad is accepted but not read here; the whole project file is loaded. Loaded
        /// fires only after the file name is stored, so handlers see IsProject true.
        /// </summary>
        public void LoadFromFile(string projectPath, ProjectComponent componentsToLoad)
        {
            try
            {
                Reset();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(projectPath);

                LoadFromXml(xmlDoc.DocumentElement);

                StoreFileName(projectPath);
                if (Loaded != null)
                    Loaded(this, EventArgs.Empty);
            }
            catch (ProjectLoadException)
            {
                // A ProjectLoadException may leave some items already created, so the project is
                // reset before rethrowing and ends up empty and without a file name.
                Reset();
                throw;
            }
            catch (XmlException ex)
            {
                // XML and IO errors are wrapped here. A ProjectLoadException thrown by
                // LoadFromXml is rethrown after its own Reset.
                Reset();
                throw new ProjectLoadException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                Reset();
                throw new ProjectLoadException(ex.Message, ex);
            }
        }

        public event EventHandler Loaded;

        public event EventHandler<PackageSupportEventArgs> PackageChanging;

        public event EventHandler<PackageSupportEventArgs> PackageChanged;

        public event EventHandler<IList> OnProgramsRemoved;

        public event EventHandler<IList> OnProgramsAdded;

        /// <summary>
        /// The two flags work independently: ProjectFile writes the .urp XML, ItemsContent writes
        /// each item's content into the folder that holds projectPath, and passing both does both.
        /// </summary>
        public void SaveContentToFile(string projectPath, ProjectComponent componentsToSave, FolderCleanupMode cleanupMode, bool assignFileName = true)
        {
            // The project folder is created or cleaned up by cleanupMode before anything is
            // written into it.
            Project.CreateProjectFolder(projectPath, cleanupMode);

            var projDir = Path.GetDirectoryName(projectPath);
            Project.FolderFromFile(FileName);

            // save project
            if (componentsToSave.HasFlag(ProjectComponent.ProjectFile))
            {
                // FileMode.Create truncates an existing file, so the XML fully replaces the
                // previous contents.
                using (var fs = new FileStream(projectPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (var sw = new XmlTextWriter(fs, Encoding.UTF8))
                    {
                        sw.Formatting = Formatting.Indented;
                        sw.Indentation = 4;

                        sw.WriteStartDocument();
                        SaveAsXml(sw);
                        sw.WriteEndDocument();
                    }
                }
            }

            // save items
            if (componentsToSave.HasFlag(ProjectComponent.ItemsContent))
            {
                foreach (var item in Items)
                {
                    // Each item is prepared before its content is saved, and items are saved one
                    // after another in list order.
                    item.PrepareForProjectCheck(null);
                    item.SaveContentTo(projDir, false);
                }
            }
        }

        /// <summary>
        /// Always writes Version 1 and VersionMinor 0, whatever version was read at load time, so a
        /// saved file always passes the version check in LoadFromXml.
        /// </summary>
        private void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement("Project");
            sw.WriteAttributeString("Version", "1");
            sw.WriteAttributeString("VersionMinor", "0");

            sw.WriteStartElement("Items");

            List<IProjectItem> sortedList = new List<IProjectItem>();
            sortedList.AddRange(Items);
            // Items are written sorted by name, so the file's order does not depend on the order
            // in which items were added, which keeps saved files stable.
            sortedList.Sort((a, b) => a.ItemName.CompareTo(b.ItemName));
            foreach (var item in sortedList)
            {
                sw.WriteStartElement("Item");
                Project.SaveItemAsXml_Latest(sw, item);
                sw.WriteEndElement();
            }
            // The first WriteEndElement closes Items and the second closes Project.
            sw.WriteEndElement();
            sw.WriteEndElement();
            sw.Flush();
        }

        #endregion

        public static string FileFromFolder(string folderName)
        {
            // Resolves the project file inside a folder using the .urp extension.
            return Project.FileFromFolder(folderName, ".urp");
        }
        /// <summary>
        /// Empty after Reset, because _fileName is then an empty string.
        /// </summary>
        public string FriendlyName => Path.GetFileNameWithoutExtension(_fileName);
        public Controller Controller { get; private set; }
        IController IProject.Controller => Controller;
        public IMainWindow MainWindow => null;
        /// <summary>
        /// Gets the flag that determines whether this project is loaded on the controller or not.
        /// </summary>
        /// <param name="lockInfo">
        /// User Id and User Name (separated by '|' and trimmed), of the person that last locked/loaded the project.
        /// Empty string if no project is loaded on the controller or the controller doesn't check for that.
        /// </param>
        /// <returns>
        /// <c>true</c> - if project is loaded on the controller.
        /// <c>false</c> - if project is not loaded on the controller or the controller doesn't check for that.
        /// </returns>
        public bool IsLoadedOnController(out string lockInfo)
        {
            // Always reports that the project is not loaded on the controller and returns an empty
            // lock string.
            lockInfo = string.Empty;
            return false;
        }
        public bool IsProject => !string.IsNullOrEmpty(_fileName);
        public string FileName => _fileName;
        /// <summary>
        /// Sets the project to be changed/modified (dirty) since last save.
        /// If the project is currently saving, then the dirty flag will be set after the save operation is complete.
        /// </summary>
        public void SetDirty() { }
        /// <summary>
        /// Returns the live list, not a copy, so callers that enumerate it must not add or remove
        /// items while doing so.
        /// </summary>
        public IEnumerable<IProjectItem> Items => _programs;
        public IProjectItem CreateAndAddItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo)
        {
            // Goes through the full validation in CheckCanCreateProjectItem, so a duplicate or
            // reserved name throws before anything is added.
            IProjectItem progItem = CreateProjectItem(name, descriptor, storage, Controller);
            AddItem(progItem, null);
            return progItem;
        }

        public void AddItem(IProjectItem item, SelectItemGroupInfo groupInfo)
        {
            // Runs on the UI context because _programs is observable and bound views expect
            // changes on that thread. The 500 is passed through unchanged.
            CancelableOperation.ExecuteInUIContext(delegate
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                // Adding the same instance twice has no effect; equality here is by reference, not
                // by name.
                if (!_programs.Contains(item))
                    _programs.Add(item);

                if (Controller != null)
                {
                    // Matches remote state by case-insensitive name and exact type. When nothing
                    // matches, RemoteState is set to null, which clears any earlier binding.
                    var remoteState = Controller.RemoteStates.FirstOrDefault<RemoteStateBase>(
                        (rs) => string.Compare(rs.ItemName, item.ItemName, true) == 0 && rs.Type == item.Type);

                    item.RemoteState = remoteState;
                }
            }, 500);
        }
        public void RemoveItem(IProjectItem p, bool deleteLocalFiles)
        {
            // Defaults updateFiles to true for the controller transfer.
            RemoveItem(p, deleteLocalFiles, true);
        }
        public void RemoveItem(IProjectItem p, bool deleteLocalFiles, bool updateFiles)
        {
            CancelableOperation.ExecuteInUIContext(delegate
            {
                if (p == null)
                    throw new ArgumentNullException("item");
                // The item must both claim this project and be found here by name; either failure
                // throws InvalidOperationException.
                if (p.Project != this || FindItemByName<IProjectItem>(p.ItemName) == null)
                    throw new InvalidOperationException(StringTable.StrRemovingItemThatDoesNotBelongToTheProject);

                // Steps run in a fixed order: notify the item, close its editors, drop its stored
                // editor contents, and only then erase and dispose it.
                p.OnDelete();
                p.CloseOpenedContentEditors(null);

                SharedLibrary.MPSingletons.MainWindow.ItemContentsManager.DeleteItemsContent(p);

                // The path is read before the item is disposed, so the later file delete uses the
                // path the live item reported.
                string fileAndPath = p.FileNameAndPath;
                                
                if (deleteLocalFiles)
                    p.EraseContent();

                DisposeProgram(p, true);

                if (Controller != null)
                {
                    // The controller's remote state is looked up again by name, not reused from
                    // the item, so only a state the controller still lists is removed.
                    RemoteStateBase remoteState = p.RemoteState != null ? Controller.FindRemoteStateByName(p.RemoteState.ItemName) : null;
                    if (remoteState != null)
                    {
                        // Removal happens inside a transfer scoped to RAM storage, and disposing
                        // the scope ends the transfer even if RemoveItem throws.
                        using (Controller.BeginTransfer(null, updateFiles, StorageMask.Ram))
                        {
                            Controller.RemoveItem(remoteState);
                        }
                    }
                }
                // The project file of the item is deleted last, only when requested and only if it
                // exists, after the controller copy is gone.
                if (deleteLocalFiles && File.Exists(fileAndPath))
                    File.Delete(fileAndPath);
            }, 500);

        }
        public bool IsRenamingItem => _isRenamingItem;
        /// <summary>
        /// Renames locally, then on the controller, then raises ProjectItemRenamed with the old
        /// name.
        /// </summary>
        public void RenameItem(IProjectItem item, string newName)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (item.Project != this || !Items.Contains(item))
                throw new InvalidOperationException(StringTable.StrRenamingItemThatDoesNotBelongToTheProject);

            IProjectItemDescriptor itemDescriptor = item.Descriptor;
            // Items whose descriptor fixes their name cannot be renamed at all.
            if ((item.Descriptor is FixedNameItemDescriptor))
                throw new InvalidOperationException(StringTable.StrRenamingProjectItemWithFixedName);

            // The descriptor turns the user's text into the final item name, and the later checks
            // use that value; the reserved-name error still shows the text as typed.
            string newItemName = itemDescriptor.GetItemName(newName);
            // This comparison is case-sensitive, so a change that only alters case still goes
            // ahead. The lookup below then ignores case and finds the item itself, which the
            // second condition lets through.
            if (newItemName == item.ItemName)
                return;

            // The duplicate check asks this project, ignoring the item itself.
            IProjectItem existingItem = FindItemByName<IProjectItem>(newItemName);
            if (existingItem != null && existingItem != item)
                throw new ApplicationException(StringTable.StrItemWithSuchNameAlreadyExistInTheProject);

            if (RegistryProjectItemDescriptors.IsNameReserved(newItemName, itemDescriptor))
                throw new ApplicationException(String.Format(Localizable.StrName_0_ReservedForDifferentTypeOfItem, newName));

            // The previous flag value is saved and restored in finally, so an exception during the
            // rename cannot leave IsRenamingItem stuck at true.
            bool isRenamingItemOriginal = _isRenamingItem;
            _isRenamingItem = true;
            try
            {
                string oldName = item.ItemName;
                // Stored editor contents are renamed before the item itself, so they move to the
                // new name before RenameContent changes it.
                SharedLibrary.MPSingletons.MainWindow.ItemContentsManager.RenameItemsContent(item, newItemName);

                item.RenameContent(newItemName);

                IProjectItemRemoteState remoteState = item.RemoteState;
                if (Controller != null && remoteState != null)
                {
                    // The transfer uses the storage mask of the item's own storage, not a fixed
                    // one as RemoveItem does.
                    using (Controller.BeginTransfer(null, true, Controller.GetStorageMask(item.Storage)))
                    {
                        Controller.RenameItem(remoteState, item.ItemName, false);
                    }
                    // After the controller rename, the state is fetched again by new name and
                    // descriptor type; if none matches, or it is not an IProjectItemRemoteState,
                    // RemoteState becomes null.
                    item.RemoteState =
                        Controller.RemoteStates.FirstOrDefault<RemoteStateBase>((rs) => string.Compare(rs.ItemName, item.ItemName, true) == 0 && rs.Descriptor.Type == item.Descriptor.Type) as IProjectItemRemoteState;
                }
                // Raised only after local and remote renames both succeed; any exception above
                // skips it.
                RaiseProjectItemRenamed(item, oldName);
            }
            finally
            {
                _isRenamingItem = isRenamingItemOriginal;
            }
        }
        void RaiseProjectItemRenamed(IProjectItem projectItem, string oldName)
        {
            if (ProjectItemRenamed != null)
                ProjectItemRenamed(this, new ProjectItemRenamedEventArgs(projectItem, oldName));
        }
        public event ProjectItemRenamedEventHandler ProjectItemRenamed;
        /// <summary>
        /// The copy goes through the normal creation checks under a name from the source
        /// descriptor, so a name already taken throws before any content is copied.
        /// </summary>
        public IProjectItem CopyItem(IProjectItem existingItem, string name, ProgramStorage_t storage, SelectItemGroupInfo groupInfo)
        {
            IProjectItemDescriptor descriptor = existingItem.Descriptor;

            string itemName = descriptor.GetItemName(name);
            IProjectItem newItem = CreateProjectItem(itemName, descriptor, storage, Controller);
            newItem.CopyContentFrom(existingItem);
            if (Controller != null && existingItem.RemoteState != null)
            {
                // The controller copy is made before AddItem, which then looks for a remote state
                // under the new name.
                Controller.CopyItem(existingItem.RemoteState, itemName, newItem.Storage, string.Empty);
            }
            // Content is loaded after the copy, so the new item starts from the copied content
            // rather than an empty one.
            newItem.LoadContent();
            AddItem(newItem, groupInfo);
            return newItem;
        }

        /// <summary>
        /// Gets a full path+file for an item.
        /// The item doesn't need to by in owner project.
        /// </summary>
        /// <param name="item">Item which path will be returned.</param>
        /// <returns></returns>
        public string GetItemFileAndPath(IProjectItem item)
        {
            // Resolves against this project's folder even for an item of another project. It
            // returns an empty string when no folder comes back, and the folder path itself when
            // item is null or has no file name.
            string path = Project.FolderFromFile(FileName);
            if (!string.IsNullOrEmpty(path))
                return Path.Combine(path, item?.FileName ?? string.Empty);
            return string.Empty;
        }
        /// <summary>
        /// Protects a project item.
        /// </summary>
        /// <param name="item">Item to protect</param>
        /// <param name="srvc">Service to use for encryption</param>
        public void ProtectItem(IProjectItem item, IEncryptionService srvc)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks whether project item can be protected.
        /// </summary>
        /// <param name="item">Project Item to check.</param>
        /// <param name="needsEncryptionGroup">Returns whether encryption group should be created and text run through it.</param>
        /// <param name="encryptedTypeIcon">Returns icon of appropriate output product.</param>
        /// <param name="encryptedType">Returns type of output product. (the actual resulting file type).</param>
        /// <returns>Whether item can be protected.</returns>
        public bool CanProtectItem(IProjectItem item, out bool needsEncryptionGroup, out ResourceKey encryptedTypeIcon, out IProjectItemDescriptor encryptedType)
        {
            needsEncryptionGroup = false;
            encryptedTypeIcon = null;
            encryptedType = null;
            return false;
        }

        /// <summary>
        /// Checks whether item with the given name exists in the project.
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public bool HasItem(string itemName)
        {
            // Case-insensitive, so HasItem("MAIN") is true when "Main" exists.
            return _programs.FirstOrDefault((p) => string.Compare(p.ItemName, itemName, true) == 0) != null;
        }
        /// <summary>
        /// Try to find item in the project based on its name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public T FindItemByName<T>(string name) where T : class, IProjectItem
        {
            // Takes the first case-insensitive match and then casts it; a name that exists under
            // another item type returns null, just as a missing name does.
            return _programs.FirstOrDefault((p) => string.Compare(p.ItemName, name, true) == 0) as T;
        }

        /// <summary>
        /// Adds a new item into the group.
        /// </summary>
        /// <param name="item"></param>
        public void AddGroupable(IGroupableItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes an item from the group.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveGroupable(IGroupableItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finds an IGroupableItem by its ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IGroupableItem FindGroupable(string id)
        {
            // Ids are compared exactly, unlike the case-insensitive name lookups.
            return _programs.FirstOrDefault(p => p.Id == id);
        }
        /// <summary>
        /// Enumerates child items of this group
        /// </summary>
        /// <param name="owner">Owner of the groupable items.</param>
        /// <returns></returns>
        public IEnumerable<IGroupableItem> EnumGroupables(IItemGroup owner)
        {
            // owner is ignored: every item is returned because this project has no groups.
            return _programs;
        }

        /// <summary>
        /// Enumerates IGroupables under this group.
        /// </summary>
        public IEnumerable<IGroupableItem> Groupables
        {
            get { return _programs; }
        }

        /// <summary>
        /// Enumerates child groups of this group
        /// </summary>
        public IEnumerable<IItemGroup> Groups
        {
            // Returns null rather than an empty sequence.
            get { return null; }
        }

        public void AddGroup(IItemGroup group)
        {
            throw new NotSupportedException();
        }

        public void RemoveGroup(IItemGroup group, bool deletePrograms)
        {
            throw new NotSupportedException();
        }

        public IItemGroup CreateChild(IItemGroup parent, string name)
        {
            throw new NotSupportedException();
        }

        public IDisposable DefferPurgeGroups(bool force)
        {
            throw new NotSupportedException();
        }

        public object GetAttachedObject(string name)
        {
            // Attached objects are stored on the project of the controller's main window, so this
            // needs a controller with a main window.
            return this.Controller.MainWindow.Project.GetAttachedObject(name);
        }

        public void SetAttachedObject(string name, object obj)
        {
            // Writes to the same store that GetAttachedObject reads.
            this.Controller.MainWindow.Project.SetAttachedObject(name, obj);
        }

        /// <summary>
        /// Both product properties read the controller directly.
        /// </summary>
        public int ProductId => Controller.ProductId;
        public string ProductName => Controller.ProductName;
        /// <summary>
        /// Reports what the last load read from disk, not what SaveAsXml would write.
        /// </summary>
        public uint ProjectFileVersionOnDisk => _version;
        public uint ProjectFileVersionMinorOnDisk => _versionMin;
        public IMCConfigParameterEditor CreateConfigurationContext()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            // Disposing clears and disposes every item through Reset and clears the file name; the
            // project can be loaded again afterwards.
            Reset();
        }
        public event IncludesChangedEventHandler IncludesChanged;
        public void FireIncludesChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Raised only when a handler is subscribed; otherwise the arguments are dropped.
            if (IncludesChanged != null)
                IncludesChanged(this, args);
        }

        /// <summary>
        /// Returns the already instantiated GlobalData base object
        /// </summary>
        public GlobalDataManager GlobalData
        {
            // Always null: this project has no global data manager.
            get { return null; }
        }

        /// <summary>
        /// The BindingManager.  Used by the HMI and the SafetyDesigner
        /// </summary>
        public IBindingManager GetBindingManager(BindingType bindingType)
        {
            // Returns null for every binding type.
            return null;
        }
    }
}
