/*
 * Edits a TGI settings file for an HMI device: the controller (server) IP, the device IP and
 * gateway, the UI locale and extra keyboard layouts. The window is its own DataContext, and its
 * bindable properties raise PropertyChanged only when a value really changes. A single TGI object
 * lives as long as the window: it is filled with defaults at construction, refilled from a file on
 * Load, and written from the properties on Write. The constructors chain from device to controller
 * to parameterless. The controller constructor records the controller's IP, and VerifyControllerIP
 * compares the server IP box against it to set ControllerAddressNotCurrent.
 */
using Pelrorix.Windows.Controls;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.TGDLib;
using System.ComponentModel;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for ModifyTGIFileWindow.xaml.
    /// </summary>
    public partial class ModifyTGIFileWindow : TWindow, INotifyPropertyChanged, IHelp
    {
        /// <summary>
        /// One tooltip instance is shared by every VerifyIP call, whichever field failed.
        /// </summary>
        private ErrorTooltip _tooltipFieldError;
        /// <summary>
        /// Set only when the controller constructor gets an IP from GetControllerIP; while it is
        /// null, the mismatch check is off.
        /// </summary>
        private IPAddress _currentControllerIP;

        string _hmiFile;
        string _controllerIPAddress;
        bool _isReadOnlyControllerIPAddress;
        string _deviceIPAddress;
        bool _isReadOnlyDeviceIPAddress;
        string _deviceGateway;
        bool _controllerAddressNotCurrent;
        /// <summary>
        /// Path of the last file loaded or saved; its folder opens the next file dialog, and it is
        /// null until then.
        /// </summary>
        string _tgiFile;

        public string HelpKeyword { get { return "HMI"; } }

        /// <summary>
        /// Passes the project's controller on, or null when the device or its owner is missing,
        /// then shows the device's file name.
        /// </summary>
        public ModifyTGIFileWindow(DesignItem device)
            : this(device != null && device.Owner != null ? device.Owner.Project.Controller : null)
        {
            if (device != null)
            {
                HMIFile = device.FileName;
            }
        }

        /// <summary>
        /// Window constructor for when launched from HMI project navigator.
        /// </summary>
        public ModifyTGIFileWindow(IController c) : this()
        {
            // Runs after the parameterless constructor, so the controls exist; setting
            // ControllerIPAddress reruns VerifyControllerIP now that _currentControllerIP is
            // known.
            if (c != null && HMIResourceDictionary.GetControllerIP(c, out _currentControllerIP))
                ControllerIPAddress = _currentControllerIP.ToString();
       }

        /// <summary>
        /// Field initializers run before any constructor body, so _tgi already exists when
        /// LoadDefaults is called.
        /// </summary>
        TGI _tgi = new TGI();
        /// <summary>
        /// Standard constructor (launch from tools menu)
        /// </summary>
        public ModifyTGIFileWindow()
        {
            _tgi.LoadDefaults();

            _tooltipFieldError = new ErrorTooltip();

            // Sets this window as the binding source before the XAML controls are created.
            DataContext = this;
            InitializeComponent();
            VerifyControllerIP();
            // Rechecks on every keystroke in the server IP box, so the mismatch flag follows
            // typing as well as property changes.
            __serverIP.TextChanged += (s, a) => VerifyControllerIP();
            // The locale picker starts from the TGI defaults.
            __LocalePicker.SetSupplementaryKbdLayouts(_tgi.KbdLocales);
            __LocalePicker.UICultureInfo = _tgi.Locale;
        }
        /// <summary>
        /// Name of HMI desing file. This is for information purposes only.
        /// </summary>
        public string HMIFile
        {
            get { return _hmiFile; }
            set
            {
                // The equality check keeps repeated assignments from raising extra notifications.
                if (_hmiFile != value)
                {
                    _hmiFile = value;
                    NotifyPropertyChanged("HMIFile");
                }
            }
        }
        /// <summary>
        /// Server IP Address - this is the IP address of the MC 
        /// </summary>
        public string ControllerIPAddress
        {
            get { return _controllerIPAddress; }
            set
            {
                if (_controllerIPAddress != value)
                {
                    _controllerIPAddress = value;
                    NotifyPropertyChanged("ControllerIPAddress");
                    // VerifyControllerIP reads the server IP text box, not this field.
                    VerifyControllerIP();
                }
            }
        }
        /// <summary>
        /// Whether ControllerIPAddress is currently editable
        /// </summary>
        public bool IsReadOnlyControllerIPAddress
        {
            get { return _isReadOnlyControllerIPAddress; }
            set
            {
                if (_isReadOnlyControllerIPAddress != value)
                {
                    _isReadOnlyControllerIPAddress = value;
                    NotifyPropertyChanged("IsReadOnlyControllerIPAddress");
                }
            }
        }
        /// <summary>
        /// Device IP Address (our IP address on the devices)
        /// </summary>
        public string DeviceIPAddress
        {
            get { return _deviceIPAddress; }
            set
            {
                if (_deviceIPAddress != value)
                {
                    _deviceIPAddress = value;
                    NotifyPropertyChanged("DeviceIPAddress");
                }
            }
        }
        /// <summary>
        /// Whether DeviceIPAddress is currently editable.
        /// </summary>
        public bool IsReadOnlyDeviceIPAddress
        {
            get { return _isReadOnlyDeviceIPAddress; }
            set
            {
                if (_isReadOnlyDeviceIPAddress != value)
                {
                    _isReadOnlyDeviceIPAddress = value;
                    NotifyPropertyChanged("IsReadOnlyDeviceIPAddress");
                }
            }
        }
        /// <summary>
        /// Default gateway for the device ethernet port 1.
        /// </summary>
        public string DeviceGateway
        {
            get { return _deviceGateway; }
            set
            {
                if (_deviceGateway != value)
                {
                    _deviceGateway = value;
                    NotifyPropertyChanged("DeviceGateway");
                }
            }
        }
        /// <summary>
        /// Whether the ControllerIPAddress differs from the IP address of the current controller.
        /// </summary>
        public bool ControllerAddressNotCurrent
        {
            get { return _controllerAddressNotCurrent; }
            set
            {
                if (_controllerAddressNotCurrent != value)
                {
                    _controllerAddressNotCurrent = value;
                    NotifyPropertyChanged("ControllerAddressNotCurrent");
                }
            }
        }
        /// <summary>
        /// Verify the data in fields, bring up tooltip error for fields not verified.
        /// </summary>
        /// <returns>True if the data is valid</returns>
        bool VerifyData()
        {
            //igore value, shows as error indication on screen
            System.Net.IPAddress ip;
            // The && chain stops at the first invalid field, checking device IP, then gateway,
            // then server. If the gateway is bad, only the gateway gets a tooltip and the server
            // IP is not checked.
            return VerifyIP(__deviceIP, out ip)
                && VerifyIP(__deviceGateway, out ip)
                && VerifyIP(__serverIP, out ip);
        }
        /// <summary>
        /// Valid only when VerifyIPAddress returns a null error string; the tooltip is shown unless
        /// silent is true.
        /// </summary>
        bool VerifyIP(TextBox tb, out IPAddress ip, bool silent=false)
        {
            string err = HMIResourceDictionary.VerifyIPAddress(tb.Text, out ip);
            if (!string.IsNullOrEmpty(err))
            {
                if (!silent)
                    _tooltipFieldError.Show(tb, Properties.Localizable.ttWrongIPAddress, false, true);
            }
            return err == null;
        }
        void VerifyControllerIP()
        {
            IPAddress ip;
            // Silent, so the mismatch check never pops tooltips while the user types.
            bool valid = VerifyIP(__serverIP, out ip, true);
            if (_currentControllerIP != null)
            {
                ControllerAddressNotCurrent = !valid || !_currentControllerIP.Equals(ip);
            }
            else
                ControllerAddressNotCurrent = false;
        }

        private void FixControllerAddress_Click(object sender, RoutedEventArgs e)
        {
            FixControllerAddress();
        }
        void FixControllerAddress()
        {
            // When _currentControllerIP is null the flag is false, so the null reference is never
            // reached. The dialog also is not shown when the current IP equals IPAddress.None.
            if (ControllerAddressNotCurrent && _currentControllerIP != IPAddress.None)
            {
                string msg = string.Format(Properties.Localizable.MsgIP0DoesNotMatchControllerIP1, __serverIP.Text, _currentControllerIP);
                // Replaces the server IP with the controller's only when the dialog returns OK.
                if (MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Properties.Localizable.TitteIPMismatch, msg, new string[] { Properties.Localizable.StrUseCurrentMC, Properties.Localizable.StrKeepSelected }, TaskDialogResult.OK) == TaskDialogResult.OK)
                    ControllerIPAddress = _currentControllerIP.ToString();
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name, but each setter here passes its name
        /// explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void ButtonWriteSettings_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written unless all three IP fields validate; otherwise the first bad
            // field shows its tooltip.
            if (VerifyData())
            {
                // Opens in the folder of the last file; otherwise null is passed.
                FileSaveDialog dlg = new FileSaveDialog(_tgiFile!=null?Path.GetDirectoryName(_tgiFile):null);
                dlg.Filter = Properties.Localizable.FormatUniplayInitializationFiles + "TGI";
                dlg.DefaultExt = "TGI";
                dlg.FileName = "JalvadorConfig.TGI";// default file name
                bool? result = dlg.ShowDialog(this);
                if (result == true)
                {
                    try
                    {
                        // Values are copied into _tgi only after a file is chosen. Anything not
                        // set here keeps its state from the last load or from the defaults.
                        _tgi.ClientGateway = DeviceGateway;
                        _tgi.ClientIP = DeviceIPAddress;
                        _tgi.ServerIP = ControllerIPAddress;
                        _tgi.Locale = __LocalePicker.UICultureInfo;
                        _tgi.KbdLocales = __LocalePicker.GetSupplementaryKbdLayouts();
                        // The path is remembered before saving, so a failed save still changes the
                        // folder of the next dialog.
                        _tgiFile = dlg.FileName;
                        _tgi.SaveToFile(_tgiFile);
                    }
                    catch (Exception ex)
                    {
                        // Errors are reported and the window stays open.
                        MPErrorReport.ReportError(this, Properties.Localizable.StrFileError, ex);
                    }
                }
            }
        }

        private void ButtonLoadSettings_Click(object sender, RoutedEventArgs e)
        {
            FileOpenDialog dlg = new FileOpenDialog(_tgiFile!=null?Path.GetDirectoryName(_tgiFile):null);
            dlg.Filter = Properties.Localizable.FormatUniplayInitializationFiles + "TGI";
            dlg.DefaultExt = "TGI";
            bool? result = dlg.ShowDialog(this);
            if (result == true)
            {
                try
                {
                    _tgiFile = dlg.FileName;
                    // Resets to defaults first, so values missing from the file fall back to
                    // defaults instead of the previous file's values.
                    _tgi.LoadDefaults();
                    _tgi.PreserveUnknownElements = true; // we care if we preserve the values.
                    _tgi.LoadFromFile(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(this, Properties.Localizable.StrFileError, ex);
                    // On failure the properties are not refreshed and VerifyData is skipped;
                    // _tgiFile already points to the new file, and _tgi may hold a mix of defaults
                    // and partly loaded values.
                    return;
                }
                // Copies the loaded values into the bound properties; setting ControllerIPAddress
                // also reruns the mismatch check.
                DeviceGateway = _tgi.ClientGateway;
                DeviceIPAddress = _tgi.ClientIP;
                ControllerIPAddress = _tgi.ServerIP;
                __LocalePicker.UICultureInfo = _tgi.Locale;
                __LocalePicker.SetSupplementaryKbdLayouts(_tgi.KbdLocales);
            }
            // Also runs when the dialog is cancelled, marking the first invalid field.
            VerifyData();
        }

        private void WhatNext_Click(object sender, System.EventArgs e)
        {
            // Fills the help text with the file extension, the default file name and a folder
            // path.
            string msg = string.Format(Properties.Localizable.StrOfflineDeviceSetupHelpCE_0_1_2, "TGI", "JalvadorConfig.TGI", "Uniplay/NewFirmware/");
            MPMessageBox.Show(MPMessageBox.Outlook.Information, this, Properties.Localizable.StrOfflineUniplayDeviceSetup, msg, true);
        }
    }
}
