/*
 * Model behind the USB driver install wizard and its entry point. Run builds a WizardDialog whose
 * DataContext is a new instance, then adds three pages in order: plug drive, installing, done. The
 * pages call SearchForDevice, IsDriverInstalled and InstallDrivers. SearchForDevice stores the
 * device path that InstallDrivers later hands to the installer, so it must run first.
 * InstallDrivers records any failure message in Error. When the wizard finishes, that message
 * decides the dialog result. StartCommissionScreen can then open the device tool windows.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Pelrorix.Windows.Controls;

using Jalvador.Themes;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;


using Jalvador.CommunicationsLibrary;

using Jalvador.RemoteDeviceLib.Models;

using Jalvador.PlugIns.ComboDrive.Properties;

using Jalvador.PlugIns.ComboDrive.Models.Communication;

namespace Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard
{
    public class DriversInstallWizard : NotifyPropertyChangedBase
    {
        #region Privates

        private string _devicePath;
        private string _pathToInf;
        private string _driverDescription;

        private string _error;

        /// <summary>
        /// This is null when the wizard is started without a connection. StartCommissionScreen then
        /// opens its own gateway.
        /// </summary>
        private IRemoteDeviceGateway _targetConnection;

        /// <summary>
        /// The constructor is private, so instances are created only inside Run, through the object
        /// initializer.
        /// </summary>
        private DriversInstallWizard()
        {
        }

        #endregion

        #region Static methods

        public static bool? Run(IMainWindow mw, IRemoteDeviceGateway targetConnection)
        {
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            // The INF file is looked up in a windows_drivers folder next to this assembly, not in
            // the current working directory.
            string pathToInf = Path.Combine(Path.GetDirectoryName(assemblyPath), @"windows_drivers\usb_dev_bulk.inf");

            var owner = new WizardDialog();
            owner.DataContext = new DriversInstallWizard()
            {
                _pathToInf = pathToInf,
                _driverDescription = Localizable.StrGenericBulkDevice,
                _targetConnection =  targetConnection
            };

            owner.Title = Localizable.StrInstallJalvadorDrivers;
            owner.AddPage(new PagePlugDrive(owner));
            owner.AddPage(new PageInstalling(owner));
            owner.AddPage(new PageDone(owner));
            owner.Finish += OnWizardFinish;

            // Returns whatever ShowChildDialog returns; OnWizardFinish sets the DialogResult on
            // the finish path.
            return mw.ShowChildDialog(null, owner, showDialogBlocksParentDialog: true, location: WindowLocation.Center);
        }

        /// <summary>
        /// Sets DialogResult to true when Error is null or empty, and to false otherwise.
        /// </summary>
        private static void OnWizardFinish(object sender, EventArgs e)
        {
            WizardDialog dlg = sender as WizardDialog;
            var context = dlg.DataContext as DriversInstallWizard;

            if (string.IsNullOrEmpty(context.Error))
            {
                dlg.DialogResult = true;
                return;
            }

            dlg.DialogResult = false;
        }

        #endregion

        #region Model

        public string Error
        {
            get { return _error; }
        }

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(_error); }
        }

        #endregion

        #region Public methods

        public bool SearchForDevice(ICommunicationsContext oc)
        {
            // An empty or null path means no device was found, and the method returns false. The
            // stored path is overwritten on each call.
            _devicePath = UsbDeviceFinder.FindDevicePath(0u, 0u, oc);
            return !string.IsNullOrEmpty(_devicePath);
        }

        public bool IsDriverInstalled(ICommunicationsContext oc)
        {
            return UsbDeviceFinder.IsDriverInstalled(oc);
        }

        public void InstallDrivers(ICommunicationsContext oc)
        {
            // Error is cleared and both properties are notified before the attempt, so bound views
            // drop a previous failure even when this attempt succeeds.
            _error = string.Empty;
            NotifyPropertyChanged(nameof(Error));
            NotifyPropertyChanged(nameof(HasError));

            try
            {
                DriverInstallerServiceLauncher.InstallDrivers(_devicePath, _pathToInf, _driverDescription, oc);
            }
            catch(Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                _error = ex.Message;
                NotifyPropertyChanged(nameof(Error));
                NotifyPropertyChanged(nameof(HasError));
            }
        }

        /// <summary>
        /// Does nothing when the app has no RemoteDeviceManager. Otherwise it opens the device tree
        /// tool, then resolves a connection on a worker operation and opens the tool window for
        /// that device.
        /// </summary>
        public void StartCommissionScreen()
        {
            var remoteDeviceManager = MPSingletons.App.RemoteDeviceManager;
            if (remoteDeviceManager != null)
            {
                MPSingletons.MainWindow.OpenToolWindow("tool_RemoteDeviceTreeControl", true);

                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                {
                    IRemoteDeviceGateway conn = null;

                    if(_targetConnection != null)
                    {
                        conn = _targetConnection;
                    }
                    else
                    {
                        // Without a supplied connection, a Modbus RTU gateway is opened with a
                        // fixed configuration string and then opened on its own configuration.
                        conn = remoteDeviceManager.OpenGateway(RemoteDeviceGatewayManager.FactoryModbusRTU, "734:4098:auto:1:ASCII", true, oc);
                        conn.Open(conn.Configuration, true, oc);
                    }

                    // The configuration gets "/0" appended, and EncodeLocalName escapes characters
                    // that are invalid in XML names. For example, "A:B" becomes "A:B/0", which is
                    // encoded as "A_x003A_B_x002F_0" in the tool name.
                    string deviceConfiguration = conn.Configuration + "/" + 0;

                    // Open the tool.
                    string toolName = "tool_RemoteDeviceControl_" + XmlConvert.EncodeLocalName(deviceConfiguration);
                    MPSingletons.MainWindow.OpenToolWindow(toolName, true);
                }, new SimpleCommunicationsContext());
            }
        }
        #endregion
    }
}
