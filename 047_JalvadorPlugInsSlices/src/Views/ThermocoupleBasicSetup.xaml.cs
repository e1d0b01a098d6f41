/*
 * A setup page for a Setup component: it hosts a BasicSetupPage and writes the basic setup to the
 * controller's startup program. It tracks the controller's connection to set
 * CanExportToStartupProgram. It subscribes to the controller's PropertyChanged in the constructor
 * and again on Loaded, and unsubscribes on Unloaded. On click, the export runs through
 * CancelableOperation with the VR address, error channel, line length and the drive's vendor and
 * product IDs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Views {
    public partial class ThermocoupleBasicSetup : System.Windows.Controls.UserControl, INotifyPropertyChanging, INotifyPropertyChanged {
        /// <summary>
        /// Passed to the export as the VR address. Starts at 0.
        /// </summary>
        private uint _vrEtherCATStateAddress;

        /// <summary>
        /// Starts at 5 and is passed to the export.
        /// </summary>
        private ushort _errorPrintChannel = 5;
        /// <summary>
        /// Mirrors the controller's IsConnected.
        /// </summary>
        private bool _canExportToStartupProgram;

        /// <summary>
        /// DataContext is set before InitializeComponent so that bindings resolve against the
        /// model. MainWindow.Controller is read without a null check, so it must exist when this
        /// control is built.
        /// </summary>
        public ThermocoupleBasicSetup(Component_Setup model) {
            DataContext = model;

            IController controller = MPSingletons.MainWindow.Controller;
            // Read once, so MaxVR does not follow later changes to the controller's memory data.
            MaxVR = controller.StaticData.Memory.MaxVRs;
            CanExportToStartupProgram = controller.IsConnected;
            controller.PropertyChanged += Controller_PropertyChanged;
            Unloaded += ThermocoupleBasicSetup_Unloaded;
            Loaded += ThermocoupleBasicSetup_Loaded;

            InitializeComponent();

            // Must follow InitializeComponent, because that call creates __container.
            BasicSetupPage basicSetupPage = new BasicSetupPage(model);
            __container.Children.Add(basicSetupPage);
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription, whether it came from
        /// the constructor or an earlier load. IsConnected is read again because the connection may
        /// have changed while unloaded.
        /// </summary>
        private void ThermocoupleBasicSetup_Loaded(object sender, RoutedEventArgs e) {
            IController controller = MPSingletons.MainWindow?.Controller;
            if (controller != null) {
                controller.PropertyChanged -= Controller_PropertyChanged;
                controller.PropertyChanged += Controller_PropertyChanged;
                CanExportToStartupProgram = controller.IsConnected;
            }
        }

        /// <summary>
        /// Detaches the handler so the controller's event no longer holds a reference to this
        /// control.
        /// </summary>
        private void ThermocoupleBasicSetup_Unloaded(object sender, RoutedEventArgs e) {
            if (MPSingletons.MainWindow?.Controller != null) {
                MPSingletons.MainWindow.Controller.PropertyChanged -= Controller_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only to ConnectionState. A sender that is not an IController sets the flag to
        /// false.
        /// </summary>
        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ConnectionState") {
                CanExportToStartupProgram = sender is IController controller && controller.IsConnected;
            }
        }

        /// <summary>
        /// Changes raise PropertyChanging and PropertyChanged after the field is updated, so the
        /// page's bindings follow them.
        /// </summary>
        public uint VREtherCATStateAddress {
            get {
                return _vrEtherCATStateAddress;
            }
            set {
                // Equal values return early, so bindings are not notified without a change.
                if (_vrEtherCATStateAddress != value) {
                    _vrEtherCATStateAddress = value;
                    NotifyPropertyChanging();
                }
            }
        }

        public ushort ErrorPrintChannel {
            get { return _errorPrintChannel; }
            set {
                if (_errorPrintChannel != value) {
                    _errorPrintChannel = value;
                    NotifyPropertyChanging();
                }
            }
        }

        public int MaxVR { get; }

        private void OnWriteStartupClick(object sender, RoutedEventArgs e) {
            BasicProgramExport startupProgramEditor;
            Module module;
            IController controller;
            try {
                startupProgramEditor = (DataContext as Component_Setup).BasicProgramExporter;
                controller = MPSingletons.MainWindow.Controller;
                module = (DataContext as Component_Setup).Module;

                CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) => {
                    // Line length: ?? binds tighter than ?:, so a null anywhere in the chain gives
                    // false and selects 80. MaxCharsPerLine is used only when
                    // MaxCharsPerLineSpecified is true.
                    startupProgramEditor.Export(new ModuleExportModel(module, null, oc), string.Empty, string.Empty, VREtherCATStateAddress, ErrorPrintChannel, 
                        (ushort)(controller?.StaticData?.Programs?.MaxCharsPerLineSpecified ?? false ? controller.StaticData.Programs.MaxCharsPerLine : 80),
                        module.Drive.DriveData.vendorID, module.Drive.DriveData.productID, oc);
                }, new SimpleCommunicationsContext(), 500);
            } catch (Exception ex) {
                // Failures in preparing or starting the export are logged, then reported to the
                // user in a message box.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                MPMessageBox.Show(MPMessageBox.Outlook.Information, this, Localizable.StrSaveToStartupProgram, Localizable.StrErrorSaveBasicSetupToSTARTUP, true);
            }
        }

        public bool CanExportToStartupProgram {
            get {
                return _canExportToStartupProgram;
            }
            set {
                if (_canExportToStartupProgram != value) {
                    _canExportToStartupProgram = value;
                    NotifyPropertyChanging();
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises both events with the caller's property name. Both fire after the field has
        /// already changed.
        /// </summary>
        private void NotifyPropertyChanging([CallerMemberName] string propertyName = null) {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
