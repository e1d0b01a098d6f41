/*
 * Provides a dialog that connects to an HMI device by IP, reads its network, locale and version
 * settings over FTP, lets the user edit and write them back, uploads client or platform software
 * updates, and requests or applies licence files. Connecting comes first: ConnectAndReadParameters
 * downloads the TGI settings file and the version file into temp files, fills the bound
 * properties, and stores the working IP in _connectionIP, which every later FTP write reuses.
 * Successful IPs go into a static recent-IP list that all instances share. The window is its own
 * DataContext, and its setters also raise PropertyChanged for derived flags such as CanUpdateFw
 * and IsUpdateAdvised whenever the values behind them change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Pelrorix.Windows;

namespace Jalvador.PlugIns.HMIDesigner
{
	public partial class UniplayDeviceSetupWindow : Jalvador.Themes.TWindow, INotifyPropertyChanged, Jalvador.SharedLibrary.IHelp
	{
		/// <summary>
		/// Returns a fixed help topic path for the IHelp lookup.
		/// </summary>
		public string HelpKeyword
		{
			get { return "HMI/Installing_and_setting_up_a_Uniplay_HMI_device"; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling member's name when none is passed; the setters
		/// here pass names explicitly so they can also raise change events for dependent
		/// properties.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}


		#region members

		/// <summary>
		/// Static, so the list is shared by every window in the process and keeps entries after a
		/// window closes; it starts with the default client IP from the TGI defaults, and new
		/// entries are inserted at the front.
		/// </summary>
		static List<string> s_LastUsedIPs = new List<string> { Jalvador.TGDLib.TGI.Default.ClientIP };

		/// <summary>
		/// Shows validation messages under whichever input field failed its check.
		/// </summary>
		Jalvador.SharedLibrary.ErrorTooltip _tooltipFieldError = new Jalvador.SharedLibrary.ErrorTooltip();
		/// <summary>
		/// Reference for the controller-IP mismatch check; IPAddress.None turns that check off.
		/// </summary>
		IPAddress _currentControllerIP;                //actual HMI controller IP
		RootItem _rootItem;
		ClientUpdates.Update _availableUpdate;         //available client SW update
		ClientUpdates.Update _avalablePlatformUpdate;  //available platform SW update
		string _hmiFile;                               //MC HMI file loaded
		string _controllerIPAddress;                   //configured controller IP to report to device
		bool _isReadOnlyControllerIPAddress;
		string _deviceIPAddress;
		bool _isReadOnlyDeviceIPAddress;
		string _deviceGateway;
		/// <summary>
		/// Address parsed from the connection box when Connect is pressed; settings writes, updates
		/// and licence uploads all target it.
		/// </summary>
		IPAddress _connectionIP;
		bool _isConnected;
        bool _controllerAddressNotCurrent;
		Version _uniplaySWVersion;	                   //HMI device client SW version (from Uniplay.dat)
        Version _appliedSWVersion;	                   //HMI device client SW version (guess/updated by user manually);
        Version _qtVersion;			                   //HMI device Qt version (from Uniplay.dat)
        Version _appliedQtVersion;                     //HMI device Qt version (guess/updated by user manually);

		const string UniplayLicenceRqFileExt = "tlrf"; //Licence Request file exstension
		const string LicenceFileExt          = "TLF";  //licance file extension
		/// <summary>
		/// Path of the temp TGI file read on connect; Disconnect clears it.
		/// </summary>
		string _localTGIFile;
		/// <summary>
		/// Holds the settings as loaded from the device, so IsDataModified can compare the edited
		/// fields against it.
		/// </summary>
		Jalvador.TGDLib.TGI _tgi = new Jalvador.TGDLib.TGI();
		UniplayVersionFile _versionInfo = new UniplayVersionFile();
		/// <summary>
		/// Raw XML of the device version file, embedded in licence requests and handed to the web
		/// request window; null until a connection has read it.
		/// </summary>
		XElement _xmlVersionInfoCache;
		TLF _simLicense; //simulator licance

		public string HMIFile { get { return _hmiFile; } set { if (_hmiFile != value) { _hmiFile = value; NotifyPropertyChanged("HMIFile"); } } }
		/// <summary>
		/// The setter re-runs VerifyControllerIP so the mismatch flag follows programmatic changes
		/// as well as typing.
		/// </summary>
		public string ControllerIPAddress { get { return _controllerIPAddress; } set { if (_controllerIPAddress != value) { _controllerIPAddress = value; NotifyPropertyChanged("ControllerIPAddress"); VerifyControllerIP(); } } }

		public bool IsReadOnlyControllerIPAddress
		{
			get { return _isReadOnlyControllerIPAddress; }
			set { if (_isReadOnlyControllerIPAddress != value) { _isReadOnlyControllerIPAddress = value; NotifyPropertyChanged("IsReadOnlyControllerIPAddress"); } }
		}

		public string DeviceIPAddress { get { return _deviceIPAddress; } set { if (_deviceIPAddress != value) { _deviceIPAddress = value; NotifyPropertyChanged("DeviceIPAddress"); } } }
		public bool IsReadOnlyDeviceIPAddress
		{
			get { return _isReadOnlyDeviceIPAddress; }
			set { if (_isReadOnlyDeviceIPAddress != value) { _isReadOnlyDeviceIPAddress = value; NotifyPropertyChanged("IsReadOnlyDeviceIPAddress"); } }
		}

		public string DeviceGateway { get { return _deviceGateway; } set { if (_deviceGateway != value) { _deviceGateway = value; NotifyPropertyChanged("DeviceGateway"); } } }

		/// <summary>
		/// False unless both an available update and the device client version are known; otherwise
		/// VersionCheck compares them using the number of version fields taken from settings.
		/// </summary>
		public bool IsUpdateAdvised { get { return _availableUpdate == null || _uniplaySWVersion == null ? false : VersionCheck.IsDeviceUpdateAdvised(_availableUpdate._version, _uniplaySWVersion, Properties.Settings.Default.VersionFieldCheck); } }
		/// <summary>
		/// True whenever a platform update was found, whatever its version; IsPlatformUpdateAdvised
		/// below compares three version fields against the Qt version.
		/// </summary>
		public bool IsPlatformUpdateAvailable { get { return _avalablePlatformUpdate != null; } }
		public bool IsPlatformUpdateAdvised { get { return _avalablePlatformUpdate == null || _qtVersion == null ? false : VersionCheck.IsDeviceUpdateAdvised(_avalablePlatformUpdate._version, _qtVersion, 3); } }

		#endregion members

		#region constructors
		/// <summary>
		/// The AddingConnection handler is attached only once the window is loaded and detached
		/// when it closes, so the root item stops calling into this window after it is gone.
		/// </summary>
		public UniplayDeviceSetupWindow(RootItem ri, IPAddress currentControllerIP)
			: this()
		{
			_rootItem = ri;
			if (_rootItem != null)
			{
				this.Loaded += (s, a) => _rootItem.AddingConnection += OnNewConnectionAdded;
				this.Closed += (s, a) => _rootItem.AddingConnection -= OnNewConnectionAdded;
			}
			_currentControllerIP = currentControllerIP;

			//get already configured clients from a current Root design file, get last used IP addresses
			if (ri != null)
			{
				// Every client IP of every connected device in every design is added to the recent
				// list, skipping ones already present.
				foreach (var design in ri.Designs)
				{
					foreach (var info in design.ConnectedDevices)
						AddToRecentIPList(info.ClientIP);
				}
			}
			// Assigned after the list has been extended so the combo box starts with the added
			// addresses.
			__connectionIP.ItemsSource = s_LastUsedIPs; //set up last used list after they were modified
		}


		/// <summary>
		/// DataContext is set before InitializeComponent so the XAML bindings resolve against this
		/// window from the start.
		/// </summary>
		public UniplayDeviceSetupWindow()
		{
			DataContext = this;

			InitializeComponent();
            VerifyControllerIP();
			// Listening to TextChanged keeps the mismatch flag current on each keystroke, not only
			// when the bound property is updated.
			__serverIP.TextChanged += (s, a) => VerifyControllerIP();
		}
        #endregion constructors

        #region Events
        void ButtonWriteSettings_Click(object sender, RoutedEventArgs e)
		{
			WriteSettings();
		}

		/// <summary>
		/// Validates the fields first; the FTP write runs only if validation passes, and the
		/// success message appears only if the write succeeded.
		/// </summary>
		void WriteSettings()
		{
			if (VerifyData() && WriteParametersToDevice(_connectionIP))
			{
				Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Tip, this, Properties.Localizable.StrDeviceSettingsChanged, Properties.Localizable.StrDeviceSettingsChangedNote, true);
				if (string.CompareOrdinal(_connectionIP.ToString(), _deviceIPAddress.Trim()) != 0)
				{
					//if user modified the IP address, disconnect
					IsConnected = false;
				}
			}
		}

		/// <summary>
		/// Acts as a toggle: when connected it disconnects and drops the cached version XML and TGI
		/// path; otherwise it validates the typed IP and tries to connect.
		/// </summary>
		void ButtonConnect_Click(object sender, RoutedEventArgs e)
		{
			if (IsConnected)
			{
				IsConnected = false;
				_xmlVersionInfoCache = null;
				_localTGIFile = null;
			}
			else
			{
				if (!VerifyConnectionIP(out _connectionIP))
					return;
				IsConnected = ConnectAndReadParameters(_connectionIP);
				if (IsConnected)
				{
					//only ip that worked
					AddToRecentIPList(_connectionIP);
				}
			}
		}
		/// <summary>
		/// Compares by string form; an address already in the list is neither added again nor moved
		/// to the front.
		/// </summary>
		static void AddToRecentIPList(IPAddress ip)
		{
			var str = ip.ToString();
			if (!s_LastUsedIPs.Contains(str))
				s_LastUsedIPs.Insert(0, str);
		}

		/// <summary>
		/// Also raises CanUpdateFw, since that property depends on IsConnected.
		/// </summary>
		public bool IsConnected { get { return _isConnected; } set { if (_isConnected != value) { _isConnected = value; NotifyPropertyChanged("IsConnected"); NotifyPropertyChanged("CanUpdateFw"); } } }
        public bool ControllerAddressNotCurrent { get { return _controllerAddressNotCurrent; } set { if (_controllerAddressNotCurrent != value) { _controllerAddressNotCurrent = value; NotifyPropertyChanged("ControllerAddressNotCurrent"); } } }

		/// <summary>
		/// Exact, case-sensitive match against the device type read from the version file.
		/// </summary>
		public bool IsDeviceSimulator { get { return DeviceType == "Simulator"; } }
		public string DeviceType	{ get { return _versionInfo == null ? null : _versionInfo.DevType;	} }
		public string DeviceId		{ get { return _versionInfo == null ? null : _versionInfo.ID;		} }
		public string DeviceSig		{ get { return _versionInfo.Signature;								} }

		/// <summary>
		/// Firmware updates are offered only while connected to a real device, never to the
		/// simulator.
		/// </summary>
		public bool CanUpdateFw { get { return IsConnected && !IsDeviceSimulator; } }

		public Version UniplaySWVersion { get { return _uniplaySWVersion; } set { if (_uniplaySWVersion != value) { _uniplaySWVersion = value; NotifyPropertyChanged("UniplaySWVersion"); NotifyPropertyChanged("IsUpdateAdvised"); } } }
	    public Version AppliedSWVersion { get { return _appliedSWVersion; } set { if (_appliedSWVersion != value) { _appliedSWVersion = value; NotifyPropertyChanged("AppliedSWVersion"); } } }

		public Version QtVersion { get { return _qtVersion; } set { if (_qtVersion != value) { _qtVersion = value; NotifyPropertyChanged("QtVersion"); NotifyPropertyChanged("IsPlatformUpdateAdvised"); } } }
	    public Version AppliedQtVersion { get { return _appliedQtVersion; } set { if (_appliedQtVersion != value) { _appliedQtVersion = value; NotifyPropertyChanged("AppliedQtVersion"); } } }

		#endregion Events

		#region Methods
		/// <summary>
		/// Checks the device IP, then the controller IP, and shows the tooltip at the first failing
		/// field only; the gateway is not validated here.
		/// </summary>
		bool VerifyData()
		{
			if (string.IsNullOrEmpty(DeviceIPAddress) || !Utils.IsIPAddress(DeviceIPAddress.Trim()))
			{
				_tooltipFieldError.Show(__deviceIP, Properties.Localizable.ttWrongIPAddress, false, true, 0, PlacementMode.Bottom);
				return false;
			}
			if (string.IsNullOrEmpty(ControllerIPAddress) || !Utils.IsIPAddress(ControllerIPAddress.Trim()))
			{
				_tooltipFieldError.Show(__serverIP, Properties.Localizable.ttWrongIPAddress, false, true, 0, PlacementMode.Bottom);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Parsing is done by HMIResourceDictionary.VerifyIPAddress, which also supplies the parsed
		/// address through the out parameter.
		/// </summary>
		bool VerifyConnectionIP(out IPAddress ip)
		{
			var error = HMIResourceDictionary.VerifyIPAddress(__connectionIP.Text, out ip);
			if (!string.IsNullOrEmpty(error))
				_tooltipFieldError.Show(__connectionIP, Properties.Localizable.ttWrongIPAddress, false, true, 0, PlacementMode.Bottom);
			return error == null;
		}

        void VerifyControllerIP()
        {
            var cip = __serverIP.Text;
            if (_currentControllerIP != IPAddress.None && !string.IsNullOrEmpty(cip))
            {
                IPAddress enteredcip;
                var err = HMIResourceDictionary.VerifyIPAddress(cip, out enteredcip);
                ControllerAddressNotCurrent = (err != null || !_currentControllerIP.Equals(enteredcip));
            }
            else
            {
                ControllerAddressNotCurrent = false;
            }
        }

		//LOGIN: read client info/Host info and version & license info
		bool ConnectAndReadParameters(IPAddress ip)
		{
			// Any exception not handled inside is reported to the user and the method returns
			// false, leaving IsConnected false.
			try
			{
				using (Jalvador.SharedLibrary.FileCleanupList localFiles = new Jalvador.SharedLibrary.FileCleanupList(true))
				{
					// Retry loop for the TGI download: repeat is reset on each pass and set to 1
					// only after a failure where the user chose Retry; choosing Cancel returns
					// false.
					int repeat;
					do
					{
						repeat = 0;
						try
						{
							// The temp name is built from the IP, e.g. 192.168.0.250.TGI in the
							// temp folder, and is registered with the cleanup list.
							_localTGIFile = Path.Combine(Path.GetTempPath(), string.Format("{0}.{1}", ip.ToString(), "TGI"));
							localFiles.Add(_localTGIFile);
							RootItem.ReadTGIFromDeviceViaFTP(_localTGIFile, ip);
						}
						catch (Exception ex)
						{
							if (Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Exclamation, this, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrTransferError, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.ErrFtpConnectFailed, new Jalvador.SharedLibrary.ErrorDescriptionContent(ex.Message), null, Pelrorix.Windows.Controls.TaskDialogIcon.Blank, new string[] { Jalvador.SharedLibrary.Properties.Localizable.StrRetry, Jalvador.SharedLibrary.Properties.Localizable.StrCancel }, Pelrorix.Windows.Controls.TaskDialogResult.Cancel, true) == Pelrorix.Windows.Controls.TaskDialogResult.Cancel)
								return false;
							repeat = 1;
						}
					}
					while (repeat != 0);

					// Reading version information is best effort: any failure here is swallowed
					// and the connection still counts as successful, with the versions left null.
					try
					{
						string localFileVerInfo;

						// Versions are cleared before the read so values from a previously
						// connected device cannot survive a failed read; with them null, both
						// update-advised flags report false.
						QtVersion = AppliedQtVersion = UniplaySWVersion = AppliedSWVersion = null;
						localFileVerInfo = Path.Combine(Path.GetTempPath(), string.Format("{0}.{1}", ip.ToString(), "Uniplay.dat"));
						localFiles.Add(localFileVerInfo);
						RootItem.ReadVersionFromDeviceViaFTP(localFileVerInfo, ip);
						_versionInfo.LoadFromFile(localFileVerInfo);
						_xmlVersionInfoCache = XElement.Load(localFileVerInfo);

						// The last argument picks client updates (false) or platform updates
						// (true) for the device platform.
						_availableUpdate       = ClientUpdates.Find(_versionInfo.Platform, null, false);
						_avalablePlatformUpdate = ClientUpdates.Find(_versionInfo.Platform, null, true);
						// Raised explicitly because these properties depend on fields assigned
						// directly, not through setters.
						NotifyPropertyChanged("CanUpdateFw");
						NotifyPropertyChanged("IsPlatformUpdateAvailable");

						UniplaySWVersion = _versionInfo.ClientVersion;
						QtVersion = _versionInfo.QtVersion;
					}
					catch (Exception)
					{
					}

					// Set before loading so elements the TGI class does not know are kept and
					// written back unchanged on save.
					_tgi.PreserveUnknownElements = true;
					_tgi.LoadFromFile(_localTGIFile);
					// Loaded values fill the bound fields, and the read-only flags are cleared so
					// the user can edit them once connected.
					DeviceIPAddress = _tgi.ClientIP;
					IsReadOnlyDeviceIPAddress = false;
					ControllerIPAddress = _tgi.ServerIP;
					IsReadOnlyControllerIPAddress = false;
					DeviceGateway = _tgi.ClientGateway;
					__LocalePicker.SetSupplementaryKbdLayouts(_tgi.KbdLocales);
					__LocalePicker.UICultureInfo = _tgi.Locale;
				}
			}
			catch (Exception ex)
			{
				Jalvador.SharedLibrary.MPErrorReport.ReportError(this, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrError, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Ordinal comparison of the three IP fields against the values loaded from the device; any
		/// difference counts as modified, while locale and keyboard changes are not compared.
		/// </summary>
		bool IsDataModified(string ipController, string ipClient, string ipClientGateway)
		{
			return string.CompareOrdinal(_tgi.ServerIP, ipController) != 0
				|| string.CompareOrdinal(_tgi.ClientIP, ipClient) != 0
				|| string.CompareOrdinal(_tgi.ClientGateway, ipClientGateway) != 0;
		}

		/// <summary>
		/// Copies the edited fields and locale picker values into the loaded TGI object, saves it
		/// to the temp file and uploads it to the given address; any failure is reported and
		/// returns false.
		/// </summary>
		bool WriteParametersToDevice(IPAddress ip)
		{
			try
			{
				using (Jalvador.SharedLibrary.FileCleanupList localFiles = new Jalvador.SharedLibrary.FileCleanupList(true))
				{
					_tgi.ServerIP = ControllerIPAddress;
					_tgi.ClientIP = DeviceIPAddress;
					_tgi.ClientGateway = DeviceGateway;
					_tgi.Locale = __LocalePicker.UICultureInfo;
					_tgi.KbdLocales = __LocalePicker.GetSupplementaryKbdLayouts();
					_tgi.SaveToFile(_localTGIFile);
					_localTGIFile = Path.Combine(Path.GetTempPath(), string.Format("{0}.{1}", ip.ToString(), "TGI"));
					localFiles.Add(_localTGIFile);
					RootItem.WriteTGIToDeviceViaFTP(_localTGIFile, ip);
				}
			}
			catch (Exception ex)
			{
				Jalvador.SharedLibrary.MPErrorReport.ReportError(this, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrError, ex);
				return false;
			}
			return true;
		}

        void FixControllerAddress_Click(object sender, RoutedEventArgs e)
        {
            FixControllerAddress();
        }

        /// <summary>
        /// Only acts when the entered controller IP is flagged as mismatching and a reference
        /// address exists; the Info result corresponds to the first button, which replaces the
        /// entered address with the current controller's.
        /// </summary>
        void FixControllerAddress()
        {
            if (ControllerAddressNotCurrent && _currentControllerIP != IPAddress.None)
            {
                var msg = string.Format(Properties.Localizable.MsgIP0DoesNotMatchControllerIP1, __serverIP.Text, _currentControllerIP);
                var task = Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Question, this, Properties.Localizable.TitteIPMismatch, msg, new string[] { Properties.Localizable.StrUseCurrentMC, Properties.Localizable.StrKeepSelected }, Pelrorix.Windows.Controls.TaskDialogResult.Info, true);
                if (task == Pelrorix.Windows.Controls.TaskDialogResult.Info)
                {
                    //use current IP address
                    this.ControllerIPAddress = _currentControllerIP.ToString();
                }
            }
        }

        /// <summary>
        /// If an update is advised, a choice dialog comes first: closing or cancelling it ends the
        /// method, ApplyDefaultVersion uses the update found for the platform, and any other choice
        /// falls through to the file picker.
        /// </summary>
        void ButtonUpdateClientSW_Click(object sender, RoutedEventArgs e)
        {
            ClientUpdates.Update update = null;
            
            if (IsUpdateAdvised && _availableUpdate != null)
            {
                ActionUpdateDeviceClientExplicit userChoiceContent = null;
                Jalvador.SharedLibrary.MPMessageBox.Show(this, init =>
                {
                    userChoiceContent = new ActionUpdateDeviceClientExplicit(init.dlg.TaskDialogWindow, _uniplaySWVersion, _availableUpdate._version);
                    init.content = userChoiceContent;
                    init.outlook = Jalvador.SharedLibrary.MPMessageBox.Outlook.Information;
                    init.header = Properties.Localizable.StrUpdateHMIDeviceSoftware;
                    init.dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                    init.button = Pelrorix.Windows.Controls.TaskDialogButton.Cancel;
                });
                if (userChoiceContent == null || userChoiceContent.Action == ActionUpdateDeviceClientExplicit.UserChoice.Cancel)
                    return;
                if (userChoiceContent.Action == ActionUpdateDeviceClientExplicit.UserChoice.ApplyDefaultVersion)
                    update = _availableUpdate;
            }
            if (update == null)
            {
                //Choose update
                var scriptFlag = _availableUpdate == null ? ClientUpdates.IsScriptPlatform(_versionInfo.Platform) : _availableUpdate._isScript;
                // With no found update the script flag comes from the platform; null offers both
                // patterns, true only shell scripts and false only executables.
                var exeFileNames = scriptFlag == null ? "HMIClient*.exe; Uniplay2Client*.sh" : scriptFlag.Value ? "Uniplay2Client*.sh" : "HMIClient*.exe";
                var dlg = new Jalvador.SharedLibrary.FileOpenDialog(exeFileNames);
                // The picker starts in the bundled update's folder only when its executable file
                // actually exists.
                if (_availableUpdate != null && File.Exists(_availableUpdate._exe))
                    dlg.InitialDirectory = _availableUpdate._location;
                dlg.Filter = string.Format(Properties.Localizable.StrUniplayExecutableFiles, exeFileNames, exeFileNames);
                // DefaultExt is set only when a single pattern is used; Path.GetExtension of
                // "Uniplay2Client*.sh" gives ".sh".
                if (scriptFlag != null)
                    dlg.DefaultExt = Path.GetExtension(exeFileNames); //support for unknown extensions, '.sh' or '.exe'
                if (dlg.ShowDialog(Window.GetWindow(this)) != true)
                    return;
                // A picked file is wrapped as an update so it carries the same executable, update
                // name and version fields as a found one.
                update = new ClientUpdates.Update(dlg.FileName);
            }

            try
            {
                // Uploads to the address of the current connection; the device is not re-read
                // afterwards, so both the reported and the applied version are set to the uploaded
                // update's version.
                RootItem.WriteUpdateToDeviceViaFTP(update._exe, _connectionIP, update._updateName);
                UniplaySWVersion = AppliedSWVersion = update._version;
                Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Tip, this, Properties.Localizable.StrDeviceSoftwareUploaded, Properties.Localizable.StrDeviceSoftwareUpdatedNote, true);
            }
            catch (Exception ex)
            {
                Jalvador.SharedLibrary.MPErrorReport.ReportError(this, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Same flow as the client update, but it compares against the Qt version and the picker
        /// offers only Platform*.sh scripts.
        /// </summary>
        void ButtonPlatformUpdate_Click(object sender, RoutedEventArgs e)
        {
            ClientUpdates.Update update = null;
            
            if (IsPlatformUpdateAdvised && _avalablePlatformUpdate != null)
            {
                ActionUpdateDeviceClientExplicit userChoiceContent = null;
                Jalvador.SharedLibrary.MPMessageBox.Show(this, init =>
                {
                    userChoiceContent = new ActionUpdateDeviceClientExplicit(init.dlg.TaskDialogWindow, _qtVersion, _avalablePlatformUpdate._version);
                    init.content = userChoiceContent;
                    init.outlook = Jalvador.SharedLibrary.MPMessageBox.Outlook.Information;
                    init.header = Properties.Localizable.StrUpdateHMIDeviceSoftware;
                    init.dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                    init.button = Pelrorix.Windows.Controls.TaskDialogButton.Cancel;
                });
                if (userChoiceContent == null || userChoiceContent.Action == ActionUpdateDeviceClientExplicit.UserChoice.Cancel)
                    return;
                if (userChoiceContent.Action == ActionUpdateDeviceClientExplicit.UserChoice.ApplyDefaultVersion)
                    update = _avalablePlatformUpdate;
            }
            if (update == null)
            {
                //choose Platform
                const string exeFileNames = "Platform*.sh";
                var dlg = new Jalvador.SharedLibrary.FileOpenDialog(exeFileNames);
                if (_avalablePlatformUpdate != null && File.Exists(_avalablePlatformUpdate._exe))
                    dlg.InitialDirectory = _avalablePlatformUpdate._location;
                dlg.Filter = string.Format(Properties.Localizable.StrUniplayExecutableFiles, exeFileNames, exeFileNames);
                dlg.DefaultExt = Path.GetExtension(exeFileNames);
                if (dlg.ShowDialog(Window.GetWindow(this)) != true)
                    return;
                update = new ClientUpdates.Update(dlg.FileName);
            }

            try
            {
                RootItem.WriteUpdateToDeviceViaFTP(update._exe, _connectionIP, update._updateName);
                // On success the Qt version and applied Qt version take the uploaded platform's
                // version.
                QtVersion = AppliedQtVersion = update._version;
                Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Tip, this, Properties.Localizable.StrDeviceSoftwareUploaded, Properties.Localizable.StrDeviceSoftwareUpdatedNote, true);
            }
            catch (Exception ex)
            {
                Jalvador.SharedLibrary.MPErrorReport.ReportError(this, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Offers to apply unsaved IP changes, then sets DialogResult true in every case, including
        /// Discard and a failed write.
        /// </summary>
        void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            //offer data save
            if (IsDataModified(ControllerIPAddress, DeviceIPAddress, DeviceGateway)
                && Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Question, this, Properties.Localizable.StrApplyChanges, Properties.Localizable.StrYouHaveUnappliedChanges, new string[] { Properties.Localizable.StrApply, Properties.Localizable.StrDiscard }, Pelrorix.Windows.Controls.TaskDialogResult.Info, true) == Pelrorix.Windows.Controls.TaskDialogResult.Info)
				WriteSettings();
			//continue
			this.DialogResult = true;
		}

		/// <summary>
		/// While connected, a new connection reported by the root item from the same IP as the
		/// device field replaces the displayed client version with the one the connection reports;
		/// Version.Clone gives a separate object, so later changes to the connection data do not
		/// reach this window.
		/// </summary>
		void OnNewConnectionAdded(RootItem ri, Jalvador.CommunicationsLibrary.HMI_SERVER.HmiClientData con)
		{
			if (!IsConnected)
				return;
			if (string.CompareOrdinal(DeviceIPAddress.ToString(), con.address.ToString()) == 0)
				UniplaySWVersion = (Version)con.version.Clone();
		}

        /// <summary>
        /// For the simulator a licence is generated once and cached in _simLicense; if its device
        /// element equals this device's signature, a message is shown and the request stops,
        /// otherwise the normal licensing-mode selection follows.
        /// </summary>
        void RequestLincese_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceSimulator)
            {
                //hack - generate license for Simulator on the fly
                if (_simLicense == null)
                {
                    _simLicense = TLF.Generate(ClientUpdates.UniplayClientForDesigner._exe, "dummy", "dummy", null, null);
                }
                if (_simLicense != null)
                {
                    if (_simLicense.XML?.Element("device")?.Value == this.DeviceSig)
                    {
                        Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Exclamation, this, Properties.Localizable.StrUniplaySimulatorLicense, Properties.Localizable.StrToGenerateALicenseForUniplaySimulatorItMustBeStartedInFullScreenMode_, true);
                        return;
                    }
                }
            }
            //offer selection of the licensing mode
            var res = LicenceRequestSelectionControl.ShowDialog(this);
            if (res == LicenceRequestSelectionControl.LicensingMode.File)
            {
                //LICENCE
                var lrWin = new LicenceRequestWindow
                {
                    Owner = this
                };
                if (Jalvador.SharedLibrary.MPSingletons.MainWindow.ShowChildDialog(this, lrWin, true) != true)
                    return;
                try
                {
                    // Builds the request in a fixed temp file: a LicenceRequest root holding a
                    // Product element from the request window plus the cached version XML; LINQ to
                    // XML ignores null content, so a missing cache adds nothing.
                    string tmpTLRF = Path.Combine(Path.GetTempPath(), "UniplayLicenceRequest.tlrf");
                    var xml = _xmlVersionInfoCache;
                    var root = new XElement("LicenceRequest");
                    root.Add(new XElement("Product", lrWin.GetRequestStr()));
                    root.Add(xml);
                    var xmlWriterSetting = new System.Xml.XmlWriterSettings();
                    xmlWriterSetting.Indent = true;
                    using (var fw = System.Xml.XmlWriter.Create(tmpTLRF, xmlWriterSetting))
                    {
                        root.Save(fw);
                    }
                    using (Jalvador.SharedLibrary.FileCleanupList filesToCleanUp = new Jalvador.SharedLibrary.FileCleanupList(true))
                    {
                        // Sends the request as a mail attachment; if sending fails the user
                        // chooses between saving to a file and cancelling, and cancelling
                        // registers the temp file for cleanup and returns.
                        if (lrWin.Action == LicenceRequestWindow.Result.SendViaEmail)
                        {
                            try
                            {
                                Jalvador.SharedLibrary.MAPIMessage mail = new Jalvador.SharedLibrary.MAPIMessage()
                                {
                                    Subject = "Uniplay device licence request",
                                    Body = "This mail was generated by Motion Perfect.\r\nRequestID=" + _versionInfo.ID + "\r\n"
                                };
                                mail.AddAttachment(tmpTLRF);
                                mail.Send();
                                Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Tip, this, Jalvador.SharedLibrary.Properties.Localizable.StrSuccess, Jalvador.SharedLibrary.Properties.Localizable.StrSendTLRFEmailPrepared, true);
                            }
                            catch (Exception)
                            {
                                if (Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Question, this, Jalvador.SharedLibrary.Properties.Localizable.StrError, Jalvador.SharedLibrary.Properties.Localizable.StrSendTLRFEmailError, new string[] { Jalvador.SharedLibrary.Properties.Localizable.StrSaveToFile, Jalvador.SharedLibrary.Properties.Localizable.StrCancel }, Pelrorix.Windows.Controls.TaskDialogResult.Info, true) == Pelrorix.Windows.Controls.TaskDialogResult.Cancel)
                                {
                                    filesToCleanUp.Add(tmpTLRF);
                                    return; //cancel
                                }
                            }
                        }
                        if (lrWin.Action == LicenceRequestWindow.Result.SaveToFile)
                        {
                            // The temp request is registered for cleanup, and the chosen
                            // destination is overwritten if it already exists.
                            filesToCleanUp.Add(tmpTLRF);
                            Jalvador.SharedLibrary.FileSaveDialog dlg = new Jalvador.SharedLibrary.FileSaveDialog("hmi lic rq");
                            dlg.AddExtension = true;
                            dlg.CheckPathExists = true;
                            dlg.DefaultExt = UniplayLicenceRqFileExt;
                            dlg.Filter = string.Format("{0}|*.{1}", new object[] { Properties.Localizable.StrLicenceRequest, UniplayLicenceRqFileExt });
                            dlg.RestoreDirectory = true;
                            dlg.FileName = "UniplayLicenceRequest.tlrf";
                            dlg.Title = Properties.Localizable.StrLicenceRequest;
                            if (dlg.ShowDialog(this) != true)
                                return;
                            System.IO.File.Copy(tmpTLRF, dlg.FileName, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Exclamation, this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
                }
            }
            // Web mode hands the connection IP and cached version XML to a separate window, which
            // handles the whole exchange.
            if (res == LicenceRequestSelectionControl.LicensingMode.Web)
            {
                try
                {
                    LicenceRequestViaWebWindow lrWinViaWeb = new LicenceRequestViaWebWindow(_connectionIP, _xmlVersionInfoCache)
                    {
                        Owner = this
                    };
                    Jalvador.SharedLibrary.MPSingletons.MainWindow.ShowChildDialog(this, lrWinViaWeb, true);
                }
                catch (Exception ex)
                {
                    Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Exclamation, this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
                }
            }
        }

        /// <summary>
        /// Several licence files may be chosen; each must have a root element named TLF, in any
        /// case, and a device element matching this device's signature case-insensitively before it
        /// is uploaded.
        /// </summary>
        void ApplyLincese_Click(object sender, RoutedEventArgs e)
        {
            //LICENCE
            var openFileDialog1 = new Jalvador.SharedLibrary.FileOpenDialog("hmi lic");
            openFileDialog1.Filter = string.Format("{0}|*.{1}", new object[] { Properties.Localizable.StrLicenceFiles, LicenceFileExt });
            openFileDialog1.Multiselect = true;
            openFileDialog1.Title = Properties.Localizable.StrLicenceFiles;
            if (openFileDialog1.ShowDialog() != true)
                return;
            try
            {
                var devSig = this._versionInfo.Signature;
                for (int i = 0; i < openFileDialog1.FileNames.Length; i++)
                {
                    string file = openFileDialog1.FileNames[i];
                    var x = XElement.Load(file);
                    // For example, a root of <tlf> passes, while any other root name throws and
                    // stops the loop.
                    if (!string.Equals(x?.Name?.LocalName, LicenceFileExt, StringComparison.OrdinalIgnoreCase))
                        throw new ApplicationException("Expecting XML file with root element " + LicenceFileExt);

                    //check whether the file is designated for this client
                    var sig = x?.Element("device")?.Value;
                    if (!string.Equals(devSig, sig, StringComparison.OrdinalIgnoreCase))
                        throw new ApplicationException("Device signature in " + LicenceFileExt + " file does not match");

                    // Files are uploaded one at a time, so those before a failing file are already
                    // on the device when the error is shown, and the success message appears only
                    // after every file is written.
                    RootItem.WriteLicenceToDeviceViaFTP(file, this._connectionIP);
                }
                Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Tip, this, Jalvador.SharedLibrary.Properties.Localizable.StrSuccess, Properties.Localizable.StrLicenceAppliedNote, true);
            }
            catch (Exception ex)
            {
                Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Exclamation, this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            }
        }

        #endregion Methods
    }
}
