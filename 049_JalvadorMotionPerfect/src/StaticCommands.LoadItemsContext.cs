using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public static partial class StaticCommands
    {
        #region Program load

        private static void Cmd_ProgramLoad_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Loaded items go into the project and onto the controller, so both must be in sync.
            e.CanExecute = IfProjectInSyncMode();
        }

        /// <summary>
        /// Asks for the files to load and loads each into the project (into the group the command
        /// came from, when it can take items) and onto the controller.
        /// </summary>
        private static void Cmd_ProgramLoad_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var group = e.Parameter as IItemGroup ?? GetItemGroupFromDataContext(e.OriginalSource);
            var element = e.OriginalSource as FrameworkElement ?? sender as FrameworkElement;
            mw.RunTryCatchBlock(() =>
            {
                var dlg = new FileOpenDialog("LoadItems")
                {
                    Title = LocalResources.StringTable.TitleImportFiles,
                    Multiselect = true
                };
                dlg.Filter = GetLoadFilesFilter(mw.Controller);
                if (dlg.ShowDialog(mw) != true)
                    return;

                using (var context = new LoadItemsContext(mw, element, dlg.FileNames, new SelectItemGroupInfo(true, group != null && group.CanBeModified ? group : null)))
                    CancelableOperation.ExecuteInUIContext(context.LoadItems);
            }, isSilent: ex => ex.IsCancel());
            mw.Check_MC_CONFIG_ChangedAndRestart();
            e.Handled = true;
        }

        /// <summary>
        /// One filter per file extension of the item types the controller supports (and their sub
        /// items), then all files.
        /// </summary>
        private static string GetLoadFilesFilter(IController controller)
        {
            var filters = new List<string>();
            foreach (var d in RegistryProjectItemDescriptors.DescriptorsOfSupportedTypes(controller))
            {
                foreach (var descriptor in new IItemDescriptorBase[] { d }.Concat(d.SubItemDescriptors ?? Enumerable.Empty<IItemDescriptorBase>()))
                {
                    foreach (var ext in descriptor.FileExtensions ?? Enumerable.Empty<string>())
                        filters.Add(string.Format(LocalResources.StringTable.Filter_0_1_Files, descriptor.FriendlyName, ext));
                }
            }
            filters.Add(LocalResources.StringTable.FilterAllFiles);
            return string.Join("|", filters.Distinct());
        }

        /// <summary>
        /// After an item is loaded: a project item gets its content and the user's "added" handling;
        /// the load handle (if any) is released.
        /// </summary>
        private static void PostLoad(IProjectItem projectItem, Controller c, Project project, object sender, IDisposable loadHandle)
        {
            using (loadHandle)
            {
                if (projectItem != null && project.FindItemByName<IProjectItem>(projectItem.ItemName) == projectItem)
                {
                    projectItem.LoadContent();
                    (projectItem as IItemBase)?.OnAddedByUser(sender as FrameworkElement, ItemOrigin.Imported);
                }
            }
        }

        #endregion

        /// <summary>
        /// The files of one load command, the window and controller they go to, and the group that
        /// new project items join.
        /// </summary>
        private sealed partial class LoadItemsContext : IDisposable
        {
            private readonly MainWindow mw;
            private readonly Controller c;
            private readonly object sender;
            private readonly SelectItemGroupInfo groupInfo;
            private readonly List<ItemToLoad> itemsToLoad = new List<ItemToLoad>();
            /// <summary>
            /// Made on the first item that is sent, and kept until the whole batch is done.
            /// </summary>
            private IDisposable fileTransferHelper;

            public LoadItemsContext(MainWindow mw, object sender, IEnumerable<string> files, SelectItemGroupInfo groupInfo)
            {
                this.mw = mw;
                this.c = mw.Controller;
                this.sender = sender;
                this.groupInfo = groupInfo;
                foreach (string file in files)
                    itemsToLoad.Add(new ItemToLoad(c, file));
            }

            public void Dispose()
            {
                var helper = fileTransferHelper;
                fileTransferHelper = null;
                if (helper != null)
                    helper.Dispose();
            }

            /// <summary>
            /// The encryption group and CRC that the project the file comes from records for it: the
            /// project file of the file's folder (&lt;folder&gt;\&lt;folder name&gt;.mpv3prj), its
            /// Items\Item element whose FileName is the file's name, attributes EncryptionGroup and
            /// EncryptionCRC (as Program.SaveAsXml writes them). False when there is no such project
            /// file or item (the file did not come from a project).
            /// </summary>
            private static bool TryGetProjectItemData(string path, out string encryptionGroup, out ushort fileCRC)
            {
                encryptionGroup = null;
                fileCRC = 0;
                try
                {
                    string projectFile = Project.FileFromFolder(Path.GetDirectoryName(path));
                    if (!File.Exists(projectFile))
                        return false;

                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(projectFile);
                    if (doc.DocumentElement == null || doc.DocumentElement.Name != "Project")
                        return false;

                    string fileName = Path.GetFileName(path);
                    XmlElement element = doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Items")
                        .SelectMany(e => e.ChildNodes.OfType<XmlElement>())
                        .FirstOrDefault(e => e.Name == "Item" && string.Compare(e.GetAttribute("FileName"), fileName, true) == 0);
                    if (element == null)
                        return false;

                    encryptionGroup = element.GetAttribute("EncryptionGroup");
                    ushort crc;
                    if (ushort.TryParse(element.GetAttribute("EncryptionCRC"), out crc))
                        fileCRC = crc;
                    return true;
                }
                catch (Exception ex)
                {
                    // An unreadable project file is the same as none: the item is loaded without its data.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    encryptionGroup = null;
                    fileCRC = 0;
                    return false;
                }
            }

            /// <summary>
            /// One file to load: the name and type it loads as (from its file name and extension),
            /// the storage, and the item of that name already on the controller.
            /// </summary>
            private sealed class ItemToLoad
            {
                public ItemToLoad(Controller c, string fileAndPath)
                {
                    FileAndPath = fileAndPath;
                    Descriptor = RegistryProjectItemDescriptors.GetDescriptorByExtension(Path.GetExtension(fileAndPath));
                    string name = Path.GetFileNameWithoutExtension(fileAndPath);
                    ItemName = Descriptor != null ? Descriptor.GetItemName(name) : name;
                    FindRemoteState(c);
                }

                public string FileAndPath { get; private set; }

                /// <summary>
                /// Null when no item type has the file's extension: the user picks the type.
                /// </summary>
                public IItemDescriptorBase Descriptor { get; private set; }

                public string ItemName { get; private set; }

                public ProgramStorage_t? Storage { get; private set; }

                /// <summary>
                /// The controller's item of the same name, which loading this file replaces.
                /// </summary>
                public IProjectItemRemoteState RemoteState { get; private set; }

                /// <summary>
                /// Lets the user choose another name (and the type, when it has none; the storage
                /// when canSelectStorage). With allowAnyName the name is not checked against the
                /// project and controller. False when the user cancels.
                /// </summary>
                public bool ChooseItemName(FrameworkElement sender, MainWindow mw, bool canSelectStorage, bool allowAnyName, SelectItemGroupInfo groupInfo)
                {
                    string name = ItemName;
                    ProgramStorage_t? storage = Storage;
                    var descriptorChain = new List<IItemDescriptorBase>();
                    if (Descriptor != null)
                        descriptorChain.Add(Descriptor);

                    if (!mw.SelectItemNameUI(sender, LocalResources.StringTable.TitleImportFile, ref name, descriptorChain, ref storage, canSelectStorage, groupInfo, Jalvador.Themes.WindowLocation.CenterOwner,
                                             allowAnyName ? (NameDialog.NameCheckerDelegate)null : (_, n) => mw.Project.CanBeItemName(n, descriptorChain.LastOrDefault() ?? Descriptor, false)))
                        return false;

                    Descriptor = descriptorChain.LastOrDefault() ?? Descriptor;
                    ItemName = Descriptor != null ? Descriptor.GetItemName(name) : name;
                    if (canSelectStorage)
                        Storage = storage;
                    FindRemoteState(mw.Controller);
                    return true;
                }

                private void FindRemoteState(Controller c)
                {
                    // Sub items live inside a project item, not on their own on the controller.
                    RemoteState = Descriptor is ISubItemDescriptor || c == null ? null : c.FindRemoteStateByName(ItemName);
                    // A replaced item keeps the storage it had.
                    if (RemoteState != null)
                        Storage = (ProgramStorage_t?)RemoteState.Storage;
                }
            }
        }
    }
}
