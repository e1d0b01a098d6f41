/*
 * Hosts a tool window that lists remote device gateways and their devices, and runs the actions
 * offered on each row. Every handler reads the gateway, gateway factory or device from the
 * sender's DataContext. Dialogs and tool windows open on the UI thread, while gateway and device
 * I/O runs through CancelableOperation with a fresh SimpleCommunicationsContext. Errors other than
 * cancellations go to MPErrorReport. The nested MyTool keeps its own gateway list in step with the
 * application's RemoteDeviceManager while it is awake, and saves and restores that list in the
 * tool XML. The nested factory registers the functionality and installs its menu item and toolbar
 * button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Win32;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Tools.RemoteDevices;
using Jalvador.RemoteDeviceLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.MotionPerfect
{
    public partial class RemoteDeviceTreeControl : IToolControl, IHelp
    {
        /// <summary>
        /// UI keys under which the menu item and toolbar button are registered. CreateDescription
        /// and InstalledUIComponent use the same keys, so the description and the installed
        /// component refer to one entry.
        /// </summary>
        private const string MenuToolKey = "MainWindow.Menu.RemoteDevices.RemoteDeviceTree";
        private const string ToolbarKey = "MainWindow.ToolBar.RemoteDeviceTree";
        /// <summary>
        /// Resource keys looked up in the shared dictionary for the menu item and toolbar button
        /// templates.
        /// </summary>
        private const string MenuItemResourceKey = "miRemoteDeviceTree";
        private const string ToolbarButtonResourceKey = "btnRemoteDeviceTree";
        /// <summary>
        /// Element and attribute names used by MyTool.ToXml and FromXML. Both sides read these
        /// constants, so changing one keeps saved layouts consistent in both directions.
        /// </summary>
        private const string s_keyGateway = "Gateway";
        private const string s_keyType = "Type";
        private const string s_keyConfig = "Config";
        /// <summary>
        /// Created in the constructor before InitializeComponent, so the tool already exists while
        /// the XAML loads.
        /// </summary>
        private MyTool _tool;
        private ConfigureGatewayViewFactory _viewFactory;
        /// <summary>
        /// A single shared dictionary instance, read by the static installer and the factory, which
        /// have no control instance to use.
        /// </summary>
        private static ResourceDictionary MyResources => RemoteDeviceTreeControlDictionary.Instance;

        public ITool Tool => _tool;
        /// <summary>
        /// Returns null, so the control names no element to receive focus when it is shown.
        /// </summary>
        public IInputElement DefaultFocusedElement => null;
        public string HelpKeyword => "MotionPerfect/Intelligent_Drives";

        /// <summary>
        /// Called from the factory's OnApplyConfiguration. The lambdas defer the resource lookup
        /// until the UI element is actually created, and each creator is attached under its parent
        /// key: the Remote Devices menu and the main toolbar.
        /// </summary>
        private static void InstalledUIComponent(IFunctionalityConfiguration fConfiguration,
            IFunctionalityAccessibilityCheck settings)
        {
            // Add this to the Remote Devices menu
            Factory.AddUICreator("MainWindow.Menu.RemoteDevices", MenuToolKey,
                () => MyResources[MenuItemResourceKey],
                fConfiguration, settings);

            // Add this as a button on the Main ToolBar
            Factory.AddUICreator("MainWindow.ToolBar", ToolbarKey,
                () => MyResources[ToolbarButtonResourceKey],
                fConfiguration, settings);
        }

        public RemoteDeviceTreeControl()
        {
            // MyTool's base constructor receives this control and the static Factory.
            _tool = new MyTool(this);
            InitializeComponent();
            // Built after InitializeComponent because the control's Resources dictionary is filled
            // from XAML during that call.
            _viewFactory = new ConfigureGatewayViewFactory(Resources);
        }


        /// <summary>
        /// Thin entry point so that outside code can ask the tool to open the gateway named in the
        /// controller's external connection settings.
        /// </summary>
        public void OpenDefaultGateway(bool force) => _tool.OpenDefaultGateway(force);

        /// <summary>
        /// Opens the configuration dialog for an existing gateway row. The dialog result is not
        /// checked here, unlike OnAddDeviceClick, so closing the dialog never removes the gateway.
        /// </summary>
        private void OnConfigureClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gateway = fe.DataContext as IRemoteDeviceGateway;
                    if (gateway != null)
                    {
                        Tool.MainWindow.ShowChildDialog(fe, new ConfigureGatewayWindow(gateway, _viewFactory));
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                // The exception filter leaves cancellation exceptions uncaught here, so a
                // cancelled operation produces no error report. Every other exception is reported
                // against this control.
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Adds an offline device to the gateway behind the clicked row. If the gateway is not
        /// initialized it is first opened with an empty configuration. The third AddDevice argument
        /// is the current device count, so with 2 devices already present the value passed is 2.
        /// </summary>
        private void OnAddOfflineDX3Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gateway = fe.DataContext as IRemoteDeviceGateway;
                    if (gateway == null)
                    {
                        return;
                    }

                    // Both the open and the add run inside one background operation. They share
                    // the same context, so the add happens only after the open has returned.
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        // IsInitialized is a nullable bool: both false and null lead to Open, and
                        // only true skips it.
                        if (gateway.IsInitialized != true)
                            gateway.Open(string.Empty, true, oc);
                        gateway.AddDevice(734, 0x1002, (uint)gateway.Devices.Count(), oc);
                    }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Same sequence as OnAddOfflineDX3Click; only the second AddDevice constant differs,
        /// 0x1003 here.
        /// </summary>
        private void OnAddOfflineDX3FS02Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gateway = fe.DataContext as IRemoteDeviceGateway;
                    if (gateway == null)
                    {
                        return;
                    }

                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        if (gateway.IsInitialized != true)
                            gateway.Open(string.Empty, true, oc);
                        gateway.AddDevice(734, 0x1003, (uint)gateway.Devices.Count(), oc);
                    }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Same sequence as the other offline-add handlers, passing 0x1000 as the second AddDevice
        /// constant.
        /// </summary>
        private void OnAddOfflineDX4Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gateway = fe.DataContext as IRemoteDeviceGateway;
                    if (gateway == null)
                    {
                        return;
                    }

                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        if (gateway.IsInitialized != true)
                            gateway.Open(string.Empty, true, oc);
                        gateway.AddDevice(734, 0x1000, (uint)gateway.Devices.Count(), oc);
                    }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Same sequence as the other offline-add handlers, passing 0x1001 as the second AddDevice
        /// constant.
        /// </summary>
        private void OnAddOfflineDX5Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gateway = fe.DataContext as IRemoteDeviceGateway;
                    if (gateway == null)
                    {
                        return;
                    }

                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        if (gateway.IsInitialized != true)
                            gateway.Open(string.Empty, true, oc);
                        gateway.AddDevice(734, 0x1001, (uint)gateway.Devices.Count(), oc);
                    }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Two overloads let both a routed click and a mouse-button event lead to the same
        /// configuration path.
        /// </summary>
        private void OnConfigureDeviceClick(object sender, RoutedEventArgs e) => DoConfigure(sender);
        private void OnConfigureDeviceClick(object sender, MouseButtonEventArgs e) => DoConfigure(sender);
        /// <summary>
        /// Opens the per-device tool window. Its reference name is built from the gateway
        /// configuration and the device address, so configuration "cfg" and address 3 give "cfg/3".
        /// Cmd_Remove_Execute rebuilds the same string to find that window.
        /// </summary>
        private void DoConfigure(object sender)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var device = fe.DataContext as IRemoteDevice;
                    Tool.MainWindow.OpenToolWindow(RemoteDeviceControl.Factory.CreateRefName($"{device.Gateway.Configuration}/{device.Address}"));
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Removes the gateway row on the UI thread. MyTool.RemoveGateway drops it from the tool's
        /// list and then closes it in the RemoteDeviceManager.
        /// </summary>
        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gateway = fe.DataContext as IRemoteDeviceGateway;
                    if (gateway != null)
                    {
                        _tool.RemoveGateway(gateway);
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }
        /// <summary>
        /// Saves the gateway's XML, produced by ToXml with its display name as the argument, to a
        /// file the user picks with the mpdConfig extension.
        /// </summary>
        private void OnExportConfigurationClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gateway = fe.DataContext as IRemoteDeviceGateway;
                    if (gateway != null)
                    {
                        XElement xmlContent = gateway.ToXml(gateway.DisplayName);
                        string fileExt = "mpdConfig";
                        var dlg = new FileSaveDialog(null);
                        dlg.Filter = $"Drives configuration files|*.{fileExt}";
                        // Any result other than true, that is cancel or null, returns before any
                        // file is touched.
                        if (dlg.ShowDialog(this) != true) return;
                        // A new file is created and its handle released by the using block. An
                        // existing file is truncated to empty, and then XElement.Save writes the
                        // content.
                        if (!System.IO.File.Exists(dlg.FileName))
                        {
                            using (System.IO.File.Create(dlg.FileName)) { }
                        }
                        else
                        {
                            System.IO.File.WriteAllText(dlg.FileName, string.Empty);
                        }
                        xmlContent.Save(dlg.FileName);
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }
        /// <summary>
        /// Handles rows whose DataContext is a gateway factory rather than a gateway. A gateway is
        /// created with an empty configuration and open set to false, then shown in the
        /// configuration dialog.
        /// </summary>
        private void OnAddDeviceClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var gatewayFactory = fe.DataContext as IRemoteDeviceGatewayFactory;
                    if (gatewayFactory != null)
                    {
                        var gateway = _tool.OpenGateway(gatewayFactory, string.Empty, false);
                        if (gateway != null)
                        {
                            bool? ok = Tool.MainWindow.ShowChildDialog(fe, new ConfigureGatewayWindow(gateway, _viewFactory));
                            // The gateway is kept only when the dialog returns true. A false or
                            // null result removes it again, so cancelling the dialog leaves no
                            // half-configured gateway in the tree.
                            if (ok != true)
                            {
                                _tool.RemoveGateway(gateway);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }
        /// <summary>
        /// Enables Open only for a gateway that is not initialized. A non-gateway sender leaves
        /// isInitialized true, so the command is disabled. For a gateway with IsInitialized null,
        /// the comparison gives false and the command is enabled.
        /// </summary>
        private void Cmd_Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var isInitialized = true;
            if (sender is FrameworkElement fe && fe.DataContext is IRemoteDeviceGateway gateway)
            {
                isInitialized = (gateway.IsInitialized == true);
            }
            e.CanExecute = !isInitialized;
        }
        /// <summary>
        /// Reopens the gateway with its stored Configuration on a background thread.
        /// </summary>
        private void Cmd_Open_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                var gateway = fe.DataContext as IRemoteDeviceGateway;
                if ( gateway == null )
                {
                    return;
                }
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                                            {
                                                // Close runs before Open inside the same operation,
                                                // so the gateway is reset even if it was partly
                                                // open.
                                                gateway.Close(oc);
                                                gateway.Open(gateway.Configuration, true, oc);
                                            }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Close is enabled only when IsInitialized is exactly true. Null, false and non-gateway
        /// senders all leave it disabled.
        /// </summary>
        private void Cmd_Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var canExecute = false;

            if (sender is FrameworkElement fe && fe.DataContext is IRemoteDeviceGateway gateway)
            {
                canExecute = (gateway.IsInitialized == true);
            }

            e.CanExecute = canExecute;
        }

        private void Cmd_Close_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                var gateway = fe.DataContext as IRemoteDeviceGateway;
                if ( gateway == null )
                {
                    return;
                }
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                                            {
                                                gateway.Close(oc);
                                            }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Restart defaults to enabled when the sender is not a device row. For a device, both
        /// SupportRestart and NeedRestart must be true.
        /// </summary>
        private void Cmd_Restart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var canExecute = true;
            if (sender is FrameworkElement fe && fe.DataContext is IRemoteDevice device)
            {
                canExecute = device.SupportRestart && device.NeedRestart;
            }
            e.CanExecute = canExecute;
        }
        /// <summary>
        /// The restart runs on a background thread, with false passed as the first argument to
        /// Restart.
        /// </summary>
        private void Cmd_Restart_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var device = fe.DataContext as IRemoteDevice;
                    if (device == null)
                    {
                        return;
                    }

                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => device.Restart(false, oc), new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Removal is decided by the device's gateway through CanRemoveDevice. Senders that are not
        /// device rows leave it disabled.
        /// </summary>
        private void Cmd_Remove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var canExecute = false;
            if (sender is FrameworkElement fe && fe.DataContext is IRemoteDevice device)
            {
                canExecute = device.Gateway.CanRemoveDevice;
            }
            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Before the device is removed, its tool window is found by the same
        /// "configuration/address" name DoConfigure uses, and that window's tool is hibernated.
        /// Only then does the gateway remove the device on a background thread.
        /// </summary>
        private void Cmd_Remove_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                var device = fe.DataContext as IRemoteDevice;
                if ( device == null )
                {
                    return;
                }
                    var toolControl =
                        Tool.MainWindow.FindToolWindow(RemoteDeviceControl.Factory.CreateRefName(
                            $"{device.Gateway.Configuration}/{device.Address}"));
                    if (toolControl != null)
                    {
                        toolControl.Tool.Hibernate();
                    }

                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                                                   {
                                                       device.Gateway.RemoveDevice(device, oc);
                                                   }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Advanced mode requires device support and an AdvancedModeMask other than -1. Non-device
        /// senders leave the command enabled.
        /// </summary>
        private void Cmd_Advanced_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var canExecute = true;
            if (sender is FrameworkElement fe && fe.DataContext is IRemoteDevice device)
            {
                canExecute = device.SupportsAdvancedMode && device.AdvancedModeMask != -1;
            }
            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Runs on the UI thread and passes this control and the main window to the device, which
        /// handles its own interaction.
        /// </summary>
        private void Cmd_Advanced_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var device = fe.DataContext as IRemoteDevice;
                    if (device != null)
                    {
                        device.EnterAdvancedMode(this, Tool.MainWindow);
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Firmware update is enabled for devices that report SupportsFirmwareUpdate, and by
        /// default for non-device senders.
        /// </summary>
        private void Cmd_Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var canExecute = true;
            if (sender is FrameworkElement fe && fe.DataContext is IRemoteDevice device)
            {
                canExecute = device.SupportsFirmwareUpdate;
            }
            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Like advanced mode, the update is handed to the device on the UI thread together with
        /// this control and the main window.
        /// </summary>
        private void Cmd_Update_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var device = fe.DataContext as IRemoteDevice;
                    if (device != null)
                    {
                        device.UpdateFirmware(this, Tool.MainWindow);
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCancel())
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }



        /// <summary>
        /// Declared before Factory because static field initializers run in textual order, and
        /// Factory's initializer reads this field.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);
        /// <summary>
        /// Single factory instance, also passed to MyTool's base constructor.
        /// </summary>
        public static RemoteDeviceTreeControlFactory Factory { get; } = new RemoteDeviceTreeControlFactory(_defaultPosition);
        /// <summary>
        /// Routed commands whose display text comes from StringTable and whose owner type is this
        /// control. Each has a matching CanExecute and Execute handler above.
        /// </summary>
        public static RoutedCommand Cmd_Open = new RoutedUICommand(StringTable.CmdOpenItem, "Cmd_Open", typeof(RemoteDeviceTreeControl));
        public static RoutedCommand Cmd_Close = new RoutedUICommand(StringTable.StrClose, "Cmd_Close", typeof(RemoteDeviceTreeControl));
        public static RoutedCommand Cmd_Restart = new RoutedUICommand(StringTable.StrRestart_, "Cmd_Restart", typeof(RemoteDeviceTreeControl));
        public static RoutedCommand Cmd_Remove = new RoutedUICommand(StringTable.StrRemove, "Cmd_Remove", typeof(RemoteDeviceTreeControl));
        public static RoutedCommand Cmd_Advanced = new RoutedUICommand(StringTable.StrEnableAdvancedMode_, "Cmd_Advanced", typeof(RemoteDeviceTreeControl));
        public static RoutedCommand Cmd_Update = new RoutedUICommand(StringTable.StrUpdateFirmware_, "Cmd_Update", typeof(RemoteDeviceTreeControl));

        /// <summary>
        /// Tool object behind the control. It owns the list of gateways the tree shows, follows the
        /// manager's gateway collection while awake, and persists gateway type and configuration in
        /// the tool XML.
        /// </summary>
        private class MyTool : Tool<RemoteDeviceTreeControl>
        {
            /// <summary>
            /// The tool's own gateway list. Entries are added by OpenGateway and SyncOpenGateways
            /// and removed only by RemoveGateway.
            /// </summary>
            private ObservableCollectionEx<IRemoteDeviceGateway> _gateways = new ObservableCollectionEx<IRemoteDeviceGateway>();

            internal MyTool(RemoteDeviceTreeControl control) : base(control, RemoteDeviceTreeControl.Factory)
            {
                Title = "External Devices";
            }

            /// <summary>
            /// Acts only when the controller's connection settings are external, name a known
            /// factory and have a non-empty Configuration. It first looks for an existing gateway
            /// from that factory with the same configuration, and opens a new one through
            /// OpenGateway only if none matches.
            /// </summary>
            public void OpenDefaultGateway(bool force)
            {
                var connectionSettings = Controller.ConnectionSettings;
                if (connectionSettings is ConnectionSettingsExternal settings)
                {
                    var factory = RemoteDeviceGatewayManager.FindFactory(settings.Type);
                    if (factory != null && !string.IsNullOrEmpty(settings.Configuration))
                    {
                        IRemoteDeviceGateway found = null;
                        foreach (var gateway in RemoteDeviceManager.Gateways)
                        {
                            if (factory.IsFactoryOf(gateway) && gateway.Configuration == settings.Configuration)
                            {
                                found = gateway;
                                break;
                            }
                        }
                        if (found == null)
                        {
                            OpenGateway(factory, settings.Configuration, force);
                        }
                        else
                        {
                            try
                            {
                                // An existing match is reopened only when IsInitialized is false,
                                // not null, and force is set. Failures are logged rather than
                                // shown to the user.
                                if (found.IsInitialized == false && force)
                                {
                                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                                    {
                                        found.Open(settings.Configuration, true, oc);
                                    }, new SimpleCommunicationsContext(), 500);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Order on wake-up: open the default gateway without forcing it, copy in the gateways
            /// the manager already has, then subscribe to the manager's later collection changes.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                OpenDefaultGateway(false);
                SyncOpenGateways();
                // The subscription is made only if the manager's collection raises change
                // notifications. Otherwise the list is synced just once, here.
                if (RemoteDeviceManager.Gateways is System.Collections.Specialized.INotifyCollectionChanged it) it.CollectionChanged += OnGatewaysChanged;
            }

            protected override void OnHibernate()
            {
                // Unsubscribes before base hibernation, so a sleeping tool no longer reacts to
                // gateway changes. This mirrors the subscription in OnWakeUp.
                if (RemoteDeviceManager.Gateways is System.Collections.Specialized.INotifyCollectionChanged it) it.CollectionChanged -= OnGatewaysChanged;
                base.OnHibernate();
            }

            private void OnGatewaysChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                SyncOpenGateways();
            }

            /// <summary>
            /// Only adds missing gateways and never removes any, so a gateway that leaves the
            /// manager's collection stays in _gateways until RemoveGateway is called.
            /// </summary>
            private void SyncOpenGateways()
            {
                foreach (var gateway in RemoteDeviceManager.Gateways)
                {
                    if ( !_gateways.Contains(gateway) )
                    {
                        _gateways.Add(gateway);
                    }
                }
            }

            protected override void Dispose()
            {
                try
                {
                    // Iterates over a copy because RemoveGateway modifies _gateways, and changing
                    // a collection while enumerating it throws. An exception stops the loop but is
                    // logged, and base.Dispose still runs.
                    foreach ( var gateway in _gateways.ToArray() )
                    {
                        RemoveGateway(gateway);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }

                base.Dispose();
            }

            /// <summary>
            /// For non-user settings, writes one Gateway element per listed gateway, holding its
            /// factory id and configuration, with a null configuration stored as empty. Gateways
            /// with no matching factory are skipped. The result is true if base.ToXml returned true
            /// or at least one gateway was written.
            /// </summary>
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                var triggered = base.ToXml(xeContent, userSettings);

                if (!userSettings)
                {
                    foreach (var gateway in _gateways)
                    {
                        var factory = RemoteDeviceGatewayManager.Factories.FirstOrDefault( f => f.IsFactoryOf(gateway));
                        if ( factory != null)
                        {
                            xeContent.Add(new XElement(s_keyGateway,
                                new XAttribute(s_keyType, RemoteDeviceGatewayManager.GetFactoryId(factory)),
                                new XAttribute(s_keyConfig, gateway.Configuration?? string.Empty)));

                            triggered = true;
                        }
                    }
                }
                return triggered;
            }

            /// <summary>
            /// Reverses ToXml for non-user settings. Elements with an empty or missing Type, or a
            /// factory id that is not found, are skipped. Each restored gateway is created with
            /// open set to false, so loading a layout does not connect it.
            /// </summary>
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (!userSettings)
                {
                    foreach (var elem in xeToolContent.Elements(s_keyGateway))
                    {
                        var factoryId = elem.GetAttributeValueOrDefault(s_keyType, string.Empty);
                        if ( !string.IsNullOrEmpty(factoryId) )
                        {
                            var factory = RemoteDeviceGatewayManager.FindFactory(factoryId);
                            if ( factory != null )
                            {
                                OpenGateway(factory, elem.GetAttributeValueOrDefault(s_keyConfig, string.Empty), false);
                            }
                        }
                    }
                }
            }

            public IEnumerable<IRemoteDeviceGateway> Gateways => _gateways;
            /// <summary>
            /// Resolves through MPSingletons each time it is read. It yields null when no App is
            /// set.
            /// </summary>
            public IRemoteDeviceManager RemoteDeviceManager => MPSingletons.App?.RemoteDeviceManager;

            public string RootDisplayName => "PC";

            /// <summary>
            /// Asks the manager for the gateway on a background thread and adds it to _gateways
            /// only if it is not already there, so opening the same gateway twice keeps one entry.
            /// Any exception, cancellation included, is logged and turns into a null result, which
            /// callers such as OnAddDeviceClick check.
            /// </summary>
            public IRemoteDeviceGateway OpenGateway(IRemoteDeviceGatewayFactory factory, string config = "", bool open = true)
            {
                try
                {
                    return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, IRemoteDeviceGateway>(oc =>
                    {
                        var gtaeway = RemoteDeviceManager.OpenGateway(factory, config, open, oc);
                        if (gtaeway != null && !_gateways.Contains(gtaeway))
                        {
                            _gateways.Add(gtaeway);
                        }
                        return gtaeway;
                    }, new SimpleCommunicationsContext(), 500);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    return null;
                }
            }

            /// <summary>
            /// The local list entry is dropped first, then the manager closes the gateway.
            /// </summary>
            public void RemoveGateway(IRemoteDeviceGateway gateway)
            {
                _gateways.Remove(gateway);
                RemoteDeviceManager.CloseGateway(gateway);
            }
        }

        /// <summary>
        /// Factory for the tool window. It registers the functionality under the Tools path and
        /// describes the UI components that open it.
        /// </summary>
        public class RemoteDeviceTreeControlFactory : ToolFactory<RemoteDeviceTreeControl>
        {
            public RemoteDeviceTreeControlFactory(ToolPositionSettings defaultPosition) : base(defaultPosition)
            {
                RegisterFunctionality(CreateToolName(), "External Devices Tree", "External Devices Tree", IconSet.UnderConstruction16, FunctionalityPath.Tools);
            }

            /// <summary>
            /// GetFunctionalitySettings may return null, and in that case no menu item or toolbar
            /// button is installed for the key.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var functionalityConfiguration = GetFunctionalitySettings(key);
                if (functionalityConfiguration != null)
                {
                    InstalledUIComponent(functionalityConfiguration.Item1, functionalityConfiguration.Item2);
                }
            }

            /// <summary>
            /// Adds the menu item and the toolbar button to the functionality description under the
            /// same keys and parents used by InstalledUIComponent. The as casts give null if a
            /// resource is not of the expected type.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var description = base.CreateDescription(functionalityKey);

                // entry in the 'Remote Devices' menu
                var menuItem = MyResources[MenuItemResourceKey] as MenuItem;
                description.AddUIComponent(MenuToolKey, null, menuItem, "MainWindow.Menu.RemoteDevices");

                // button in the main tool bar
                var toolbarButton = MyResources[ToolbarButtonResourceKey] as Button;
                description.AddUIComponent(ToolbarKey, "External Devices Tree", toolbarButton, "MainWindow.ToolBar");

                return description;
            }
        }
    }
}
