using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Jalvador.Themes;
using Pelrorix.Windows.Controls;
using static Jalvador.CommunicationsLibrary.HMI_SERVER;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The root's side that meets the program: icons, dialogs, open page editors, the controller
    /// (uploading designs, the panels connected to it) and the panels' own files.
    /// </summary>
    public partial class RootItem
    {
        #region Icons

        public static ResourceKey DeviceIconKey => SharedLibrary.Themes.IconSet.itemHMIDesign;
        public static ResourceKey LibraryIconKey => SharedLibrary.Themes.IconSet.itemHMILibrary;
        public static ResourceKey EncryptedDeviceIconKey => Themes.IconSet.itemDeviceEncrypted16;
        public static ResourceKey EncryptedLibraryIconKey => Themes.IconSet.itemEncryptedHMILibrary16;
        public static ResourceKey PageIconKey => Themes.IconSet.itemPage;
        public static ResourceKey ImageIconKey => Themes.IconSet.itemImage;

        #endregion

        #region Fonts

        /// <summary>
        /// The fonts the pages may use: those installed on this computer.
        /// </summary>
        public static IFontCollectionProvider HmiFontCollectionProviderInstance { get; } = new HmiFontCollectionProvider();

        private class HmiFontCollectionProvider : IFontCollectionProvider
        {
            private FontCollection _fonts;

            public FontCollection GetCollection()
            {
                return _fonts ?? (_fonts = new InstalledFontCollection());
            }
        }

        #endregion

        #region Page and image dialogs

        /// <summary>
        /// Asks for the name of a new page; null when cancelled.
        /// </summary>
        public string ChoosePageName(FrameworkElement sender, WindowLocation location, string defaultName)
        {
            bool? overwrite = null;
            return ChoosePageName(sender, defaultName, null, ref overwrite, location);
        }

        /// <summary>
        /// Asks for a page name until it is one the root takes (or the user cancels: null). With
        /// overwrite set, the name of an existing page is accepted when the user agrees to replace
        /// it (overwrite then tells the answer).
        /// </summary>
        public string ChoosePageName(FrameworkElement sender, string defaultName, string message, ref bool? overwrite, WindowLocation location = WindowLocation.CenterScreen)
        {
            string name = defaultName;
            while (true)
            {
                var dlg = new NewPageWindow();
                if (message != null)
                    dlg.Title = message;
                dlg.__PageName.Text = name ?? string.Empty;
                if (ShowDialog(sender, dlg, location) != true)
                    return null;
                name = dlg.PageName?.Trim();
                if (string.Equals(name, defaultName, StringComparison.OrdinalIgnoreCase) && overwrite.HasValue)
                    return name;
                string error = CanBePageName(name);
                if (error == null)
                    return name;
                if (overwrite.HasValue && FindPageByName(name) != null
                    && MPMessageBox.Show(MPMessageBox.Outlook.Question, sender, Properties.Localizable.StrHMIPage, error, TaskDialogButton.YesNo, TaskDialogResult.No) == TaskDialogResult.Yes)
                {
                    overwrite = true;
                    return name;
                }
                MPMessageBox.Show(MPMessageBox.Outlook.Error, sender, SharedLibrary.Properties.Localizable.StrError, error, true);
            }
        }

        /// <summary>
        /// Asks for a new image name; null when cancelled.
        /// </summary>
        public string ChooseImageName(FrameworkElement sender, string defaultName, WindowLocation location)
        {
            string name = defaultName;
            while (true)
            {
                var dlg = new NewImageWindow();
                dlg.__ImageName.Text = name ?? string.Empty;
                if (ShowDialog(sender, dlg, location) != true)
                    return null;
                name = dlg.ImageName?.Trim();
                string error = CanBeImageName(name);
                if (error == null)
                    return name;
                MPMessageBox.Show(MPMessageBox.Outlook.Error, sender, SharedLibrary.Properties.Localizable.StrError, error, true);
            }
        }

        private bool? ShowDialog(FrameworkElement sender, Window dlg, WindowLocation location)
        {
            var mw = _project?.MainWindow ?? MPSingletons.MainWindow;
            if (mw != null)
                return mw.ShowChildDialog(sender, dlg, true, location);
            dlg.Owner = sender != null ? Window.GetWindow(sender) : Application.Current?.MainWindow;
            return dlg.ShowDialog();
        }

        /// <summary>
        /// Lets the user pick image files; null when cancelled.
        /// </summary>
        public static string[] BrowseForImages(bool multiselect, Window owner)
        {
            var dlg = new FileOpenDialog("HMIImage")
            {
                Filter = Properties.Localizable.FilterImageFiles,
                Multiselect = multiselect
            };
            return dlg.ShowDialog(owner).GetValueOrDefault() ? dlg.FileNames : null;
        }

        /// <summary>
        /// Creates a page in a design after asking for its name, and opens its editor.
        /// </summary>
        public static PageItem CreatePage(FrameworkElement sender, WindowLocation location, DesignItem design, IEnumerable<TGDLib.Property> propertyDefaultValues)
        {
            if (design == null)
                throw new ArgumentNullException(nameof(design));
            var root = design.Owner;
            string name = root.ChoosePageName(sender, location, root.SuggestPageName());
            if (string.IsNullOrEmpty(name))
                return null;
            var page = design.CreatePage(name, propertyDefaultValues);
            page.OnAddedByUser(sender, ItemOrigin.New);
            return page;
        }

        /// <summary>
        /// The project's sub-item creator: a new page in the project's main design (the first
        /// design when all are libraries).
        /// </summary>
        public static ISubItem CreatePageSubItem(IProject project, string name, ProgramStorage_t? storage, IEnumerable<IItemDescriptorBase> descriptors, SelectItemGroupInfo groupInfo)
        {
            var root = GetOrCreate(project);
            var design = root.MainDesign ?? root.Designs.FirstOrDefault();
            if (design == null)
                throw new ApplicationException(Properties.Localizable.StrCannotSetStartupPageWithoutDesign);
            return design.CreatePage(name, null);
        }

        private string SuggestPageName()
        {
            for (int i = 1; ; i++)
            {
                string name = "PAGE" + i;
                if (FindPageByName(name) == null)
                    return name;
            }
        }

        #endregion

        #region Open editors

        public PageEditor FindOpenedPageEditor(string pageName)
        {
            return OpenedDocuments.Select(d => d.Content).OfType<PageEditor>()
                .FirstOrDefault(e => e.Page != null && string.Equals(e.Page.Name, pageName, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<IDocumentContainer> EditorsOf(DesignItem design)
        {
            return OpenedDocuments.Where(d => design == null || (d.Content as PageEditor)?.Design == design).ToList();
        }

        /// <summary>
        /// Saves the modified page editors (of one design, or all for null).
        /// </summary>
        public void FlushChangesInOpenedContentEditors(DesignItem design, UserCancelEventArgs args)
        {
            foreach (var container in EditorsOf(design))
            {
                if (args != null && args.Cancel)
                    return;
                var editor = container.Content as IDocumentEditor;
                if (editor != null && editor.IsModified && !editor.SaveDocument(true) && args != null)
                    args.Cancel = true;
            }
        }

        /// <summary>
        /// Closes the page editors of a design (all for null); the user may keep one open, which
        /// cancels.
        /// </summary>
        public void CloseOpenedContentEditors(DesignItem design, UserCancelEventArgs args)
        {
            foreach (var container in EditorsOf(design))
            {
                bool cancel = false;
                EventHandler<System.ComponentModel.CancelEventArgs> veto = (s, e) => cancel |= e.Cancel;
                container.Closing += veto;
                container.Close();
                container.Closing -= veto;
                if (cancel && args != null)
                {
                    args.Cancel = true;
                    args.UserPrompted = true;
                    return;
                }
            }
        }

        #endregion

        #region Controller

        private static readonly List<IController> s_controllers = new List<IController>();

        /// <summary>
        /// Follows a controller: its program changes expire cached answers and its HMI events
        /// bring the list of connected panels up to date.
        /// </summary>
        public static void SubscribeToController(IController controller)
        {
            if (controller == null)
                return;
            lock (s_controllers)
            {
                if (s_controllers.Contains(controller))
                    return;
                s_controllers.Add(controller);
            }
            controller.ProgramStateChanged += OnControllerProgramStateChanged;
            controller.StaticCacheCleared += OnControllerStaticCacheCleared;
            controller.AsyncMessage += OnControllerAsyncMessage;
        }

        /// <summary>
        /// Stops following a controller (nothing happens for one that was not followed).
        /// </summary>
        public static void UnSubscribeFromController(IController controller)
        {
            if (controller == null)
                return;
            lock (s_controllers)
            {
                if (!s_controllers.Remove(controller))
                    return;
            }
            controller.ProgramStateChanged -= OnControllerProgramStateChanged;
            controller.StaticCacheCleared -= OnControllerStaticCacheCleared;
            controller.AsyncMessage -= OnControllerAsyncMessage;
        }

        private static IEnumerable<RootItem> RootsOf(IController controller)
        {
            var project = MPSingletons.MainWindow?.Project;
            var root = project?.GetAttachedObject(AttachedObjectName) as RootItem;
            if (root != null && (project.Controller == controller || controller == null))
                yield return root;
        }

        private static void OnControllerProgramStateChanged(ProgramStateEvent e)
        {
            foreach (var root in RootsOf(null))
                root.OnControllerModified();
        }

        private static void OnControllerStaticCacheCleared(object sender, EventArgs e)
        {
            lock (s_cachedCommands)
                s_cachedCommands.Clear();
            foreach (var root in RootsOf(sender as IController))
                root.OnControllerModified();
        }

        private static void OnControllerAsyncMessage(IController sender, string eventMsg)
        {
            if (eventMsg == null || eventMsg.IndexOf("HMI", StringComparison.OrdinalIgnoreCase) < 0)
                return;
            foreach (var root in RootsOf(sender))
            {
                var r = root;
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    r.HmiEventLog.Add(string.Format("{0:HH:mm:ss}  {1}", DateTime.Now, eventMsg.Trim()));
                    r.UpdateDeviceConnectionList(Properties.Settings.Default.EnableDeviceEventUIMessages);
                }));
            }
        }

        /// <summary>
        /// Saves a design and sends it to the controller, whose HMI server then names it to the
        /// panels. With validate, a design with errors goes only when the user agrees.
        /// </summary>
        public bool SaveAndUpload(DesignItem design, bool validate)
        {
            if (design == null)
                throw new ArgumentNullException(nameof(design));
            FlushChangesInOpenedContentEditors(design, null);

            if (validate)
            {
                var errors = design.Validate();
                SetValidationErrors(errors, design);
                if (errors.Count > 0)
                {
                    var content = new ActionValidationFailed(new List<Tuple<DesignItem, List<JalvadorValidationError>>> { Tuple.Create(design, errors) })
                    {
                        SettingValidateDesignOnUpload = Properties.Settings.Default.ValidateDesignOnUpload
                    };
                    var answer = MPMessageBox.Show(MPMessageBox.Outlook.Warning, _project?.MainWindow?.Window, Properties.Localizable.StrHmiValidationFailed, content,
                        new[] { Properties.Localizable.StrUploadAnyway, SharedLibrary.Properties.Localizable.StrCancel }, TaskDialogResult.Button2);
                    if (content.SettingValidateDesignOnUpload != Properties.Settings.Default.ValidateDesignOnUpload)
                    {
                        Properties.Settings.Default.ValidateDesignOnUpload = content.SettingValidateDesignOnUpload;
                        Properties.Settings.Default.Save();
                    }
                    if (answer != TaskDialogResult.Button1)
                        return false;
                }
            }

            design.SaveContentTo(null);
            design.FileNeedsUpload = true;
            var controller = design.Project?.Controller;
            if (controller == null || !controller.IsConnected)
                return false;
            var context = new TransferToControllerContext(TransferToControllerFlags.None, null);
            if (!controller.TransferToController(design, context))
                throw new ApplicationException(context.error?.ErrorString ?? string.Format(SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, design.ItemName));
            design.FileNeedsUpload = false;
            return true;
        }

        /// <summary>
        /// Has a panel show a page.
        /// </summary>
        public void ActivatePageOnDevice(IController controller, string pageName, DesignItem.ConnectionInfo device)
        {
            if (controller == null || device?.Connection == null)
                return;
            CancelableOperation.ExecuteWithResultInThread((SimpleCommunicationsContext oc) =>
            {
                if (!ExecuteActivatePageOnDevice(controller.CommandQueue, pageName, device.Connection.address, oc))
                    throw new ApplicationException(oc.Error?.ErrorString ?? Properties.Localizable.StrErrorActivatingThePage);
                return true;
            }, new SimpleCommunicationsContext());
        }

        #endregion

        #region HMI events log

        /// <summary>
        /// The controller's HMI events as they came (time and text).
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> HmiEventLog { get; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        private Window _logWindow;

        /// <summary>
        /// A window listing the HMI events log (made again once closed).
        /// </summary>
        public Window LogWindow
        {
            get
            {
                if (_logWindow == null)
                {
                    _logWindow = new TWindow
                    {
                        Title = Properties.Localizable.Cmd_HMIHelp,
                        Width = 500,
                        Height = 300,
                        Content = new System.Windows.Controls.ListBox { ItemsSource = HmiEventLog },
                        Owner = _project?.MainWindow?.Window
                    };
                    _logWindow.Closed += (s, e) => _logWindow = null;
                }
                return _logWindow;
            }
        }

        #endregion

        #region Connected panels

        public delegate void ConnectionEventHandler(RootItem root, HmiClientData connection);

        public delegate void RemoveConnectionEventHandler(RootItem root, int sessionID);

        /// <summary>
        /// Raised for a panel that connected to the controller.
        /// </summary>
        public event ConnectionEventHandler AddingConnection;

        /// <summary>
        /// Raised for a panel that left the controller (its session).
        /// </summary>
        public event RemoveConnectionEventHandler RemoveConnection;

        private readonly List<HmiClientData> _connections = new List<HmiClientData>();

        /// <summary>
        /// Reads the panels connected to the controller and gives each to the design it shows
        /// (the main design); with askUser, a new panel is offered to the user first.
        /// </summary>
        public void UpdateDeviceConnectionList(bool askUser)
        {
            var controller = _project?.Controller;
            if (controller == null || !controller.IsConnected)
                return;
            List<HmiClientData> current = null;
            if (!ExecuteGetHmiClientData(controller.CommandQueue, out current, new TimeoutCommunicationsContext(controller.ConnectionSettings.TimeoutCommand)) || current == null)
                return;

            foreach (var gone in _connections.Where(c => !current.Contains(c)).ToList())
            {
                _connections.Remove(gone);
                foreach (var design in _designs)
                    design.RemoveConnection(gone.session);
                RemoveConnection?.Invoke(this, gone.session);
            }
            foreach (var added in current.Where(c => !_connections.Contains(c)).ToList())
            {
                _connections.Add(added);
                AddingConnection?.Invoke(this, added);
                var design = MainDesign;
                if (design == null)
                    continue;
                var info = design.AddConnection(added);
                if (askUser && Application.Current != null)
                    AskAboutNewDevice(info);
            }
        }

        /// <summary>
        /// Asks what to do with a panel that connected: keep it with the main design (add or bind)
        /// or ignore it.
        /// </summary>
        private void AskAboutNewDevice(DesignItem.ConnectionInfo info)
        {
            ActionNewHMIDeviceConnected content = null;
            MPMessageBox.Show(_project?.MainWindow?.Window ?? Application.Current?.MainWindow, init =>
            {
                content = new ActionNewHMIDeviceConnected(init.dlg.TaskDialogWindow, info, MainDesign != null, true);
                init.content = content;
                init.outlook = MPMessageBox.Outlook.Information;
                init.header = Properties.Localizable.CmdHMIAdd;
                init.button = TaskDialogButton.Cancel;
            });
            if (content != null && content.Action == ActionNewHMIDeviceConnected.UserChoice.Ignore)
            {
                foreach (var design in _designs)
                    design.ConnectedDevices.Remove(info);
            }
        }

        #endregion

        #region Panel files (FTP)

        /// <summary>
        /// The names the panel's files have on its FTP server (this build's own layout: its root
        /// folder, as the client keeps them beside itself).
        /// </summary>
        public const string DeviceTGIFile = "JalvadorConfig.tgi";
        public const string DeviceVersionFile = "Uniplay.dat";

        private static FtpTransferHelper.ConnectInfo DeviceFtp(IPAddress ip)
        {
            return new FtpTransferHelper.ConnectInfo(ip.ToString(), "anonymous", string.Empty);
        }

        public static void ReadTGIFromDeviceViaFTP(string localFile, IPAddress ip)
        {
            FtpTransferHelper.DownloadFile(DeviceFtp(ip), localFile, DeviceTGIFile);
        }

        public static void WriteTGIToDeviceViaFTP(string localFile, IPAddress ip)
        {
            FtpTransferHelper.UploadFile(DeviceFtp(ip), localFile, DeviceTGIFile);
        }

        public static void ReadVersionFromDeviceViaFTP(string localFile, IPAddress ip)
        {
            FtpTransferHelper.DownloadFile(DeviceFtp(ip), localFile, DeviceVersionFile);
        }

        /// <summary>
        /// Sends the client software to a panel under the name its updater runs.
        /// </summary>
        public static void WriteUpdateToDeviceViaFTP(string updateFile, IPAddress ip, string updateName)
        {
            FtpTransferHelper.UploadFile(DeviceFtp(ip), updateFile, updateName);
        }

        public static void WriteLicenceToDeviceViaFTP(string licenceFile, IPAddress ip)
        {
            FtpTransferHelper.UploadFile(DeviceFtp(ip), licenceFile, Path.GetFileName(licenceFile));
        }

        /// <summary>
        /// Asks whether the panel is set up online or offline, then opens the panel setup window for
        /// the project's root, or the device initialisation file window for its main design.
        /// </summary>
        public static void RunHMIDeviceSetup(IMainWindow mw)
        {
            if (mw == null)
                throw new ArgumentNullException(nameof(mw));
            var root = mw.Project != null ? GetOrCreate(mw.Project) : null;
            UniplayDeviceSetupType content = null;
            MPMessageBox.Show(mw.Window, init =>
            {
                content = new UniplayDeviceSetupType(init.dlg.TaskDialogWindow);
                init.content = content;
                init.outlook = MPMessageBox.Outlook.Information;
                init.header = Properties.Localizable.TitleUniplayDeviceSetup;
                init.button = TaskDialogButton.None;
            });
            if (content == null || content.Action == UniplayDeviceSetupType.UserChoice.Cancel)
                return;
            Window dlg;
            if (content.Action == UniplayDeviceSetupType.UserChoice.Offline)
                dlg = new ModifyTGIFileWindow(root?.MainDesign);
            else
            {
                IPAddress ip;
                HMIResourceDictionary.GetControllerIP(mw.Controller, out ip);
                dlg = new UniplayDeviceSetupWindow(root, ip);
            }
            mw.ShowChildDialog(mw.Window as FrameworkElement, dlg, true, WindowLocation.CenterScreen);
        }

        #endregion

        #region Weak events

        /// <summary>
        /// Weak event managers of the root's events.
        /// </summary>
        public static class WeakEvent
        {
            public class DesignRegistered : WeakEventManagerT<DesignRegistered, RootItem>
            {
                protected override void StartListening(RootItem source)
                {
                    source.DesignRegistered += DeliverEvent;
                }

                protected override void StopListening(RootItem source)
                {
                    source.DesignRegistered -= DeliverEvent;
                }
            }
        }

        #endregion
    }
}
