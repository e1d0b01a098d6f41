/*
 * Runs a WPF wizard that gathers EtherCAT diagnostic data from the detected slaves and from
 * user-defined slaves, and turns it into an XML report. XSLT stylesheets then convert that report
 * for display, printing and e-mail. The first constructor enumerates devices, restores saved
 * settings from the main window's XML registry and loads a diagnostics configuration. CollectInfo
 * then writes the raw report while the configured sections run against each selected device, and
 * the XmlRawReport setter derives XmlReport from it. The second constructor skips collection: it
 * offers only a file-selection page and the report page. On finish, the raw XML and an XPS print
 * are zipped and mailed. When the dialog closes, the settings and custom devices are saved back to
 * the registry.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.IO;
using System.Windows.Markup;
using System.Windows.Threading;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.WizardAssistant;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.PlugIns.ModuleEtherCAT.XML;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Implements DiagnosticInfo wizard for EtherCAT slaves
	/// </summary>
	class EtherCATDiagnosticInfoWizard : NotifyPropertyChangedBase, CancelableOperation.IUIHelper
	{
		/// <summary>
		/// UI factory object. Use it to create an instance of this class.
		/// </summary>
		internal static readonly UIFactory Factory = new MyFactory();

		class MyFactory : UIFactory
		{
		}
		
		/// <summary>
		/// Interface for devices in UI
		/// </summary>
		public interface IDeviceInfo : ISelectable
		{
			/// <summary>
			/// If true, slave cannot be modified by user
			/// </summary>
			bool IsReadOnly { get; }

			/// <summary>
			/// Slave position
			/// </summary>
			int Position { get; }

			/// <summary>
			/// Slave address
			/// </summary>
			int Address { get; }

			/// <summary>
			/// Display name
			/// </summary>
			string Name { get; }

			/// <summary>
			/// List of attached axes separated by comma
			/// </summary>
			string Axes { get; }
		}

		/// <summary>
		/// Device detected on the bus
		/// </summary>
		public class DeviceInfoDetected : NotifyPropertyChangedBase, IDeviceInfo
		{
			/// <summary>
			/// Wrapped device found on the bus; every other member of this class reads from it.
			/// </summary>
			EtherCATDevice _device;

			/// <summary>
			/// Selection state
			/// </summary>
			public bool IsSelected
			{
				get => _isSelected;
				set
				{
					if (_isSelected != value)
					{
						_isSelected = value;
						NotifyPropertyChanged(nameof(IsSelected));
					}
				}
			}

			/// <summary>
			/// Underlying device
			/// </summary>
			public EtherCATDevice Device => _device;

			/// <summary>
			/// Detected devices are readonly, hence return always true
			/// </summary>
			public bool IsReadOnly => true;

			/// <summary>
			/// Slave position
			/// </summary>
			public int Position => (int)_device.Position;

			/// <summary>
			/// Slave address
			/// </summary>
			public int Address => (int)_device.Address;

			/// <summary>
			/// Slave name
			/// </summary>
			public string Name => _device.ProductName;

			/// <summary>
			/// List of attached axes
			/// </summary>
			public string Axes
			{
				// Builds a comma-separated list of the device's axis numbers. For example, axes 0
				// and 3 give "0,3". It returns null, not an empty string, when the device has no
				// axes array or the array is empty.
				get
				{
					if (null == _device.Device.axes || 0 == _device.Device.axes.Length)
					{
						return null;
					}
					return String.Join(",", _device.Device.axes.Select(a => a.axis_no));
				}
			}

			/// <summary>
			/// Constructs an instance of DeviceInfoDetected on top of existing device found on the bus
			/// </summary>
			/// <param name="device"></param>
			public DeviceInfoDetected(EtherCATDevice device)
			{
				_device = device;
			}

			/// <summary>
			/// New entries start selected, so every device takes part in collection unless the user
			/// clears it.
			/// </summary>
			bool _isSelected = true;
		}

		/// <summary>
		/// Device defined by user
		/// </summary>
		public class DeviceInfoCustom : NotifyPropertyChangedBase, IDeviceInfo
		{
			/// <summary>
			/// Backing fields for a slave the user enters by hand. Of these, only name, position
			/// and address are persisted by SaveToXml and LoadFromXml.
			/// </summary>
			int _position;
			int _address;
			string _name;
			string _axes;

			/// <summary>
			/// Selection state
			/// </summary>
			public bool IsSelected
			{
				get => _isSelected;
				set
				{
					if (_isSelected != value)
					{
						_isSelected = value;
						NotifyPropertyChanged(nameof(IsSelected));
					}
				}
			}

			/// <summary>
			/// Custom device is writable, hence return always false
			/// </summary>
			public bool IsReadOnly => false;

			/// <summary>
			/// Slave position
			/// </summary>
			public int Position
			{
				get => _position;
				set
				{
					if (_position != value)
					{
						_position = value;
						NotifyPropertyChanged(_keyPosition);
					}
				}
			}

			/// <summary>
			/// Slave address
			/// </summary>
			public int Address
			{
				get => _address;
				set
				{
					if (_address != value)
					{
						_address = value;
						NotifyPropertyChanged(_keyAddress);
					}
				}
			}

			/// <summary>
			/// Slave name
			/// </summary>
			public string Name
			{
				get => _name;
				set
				{
					if (_name != value)
					{
						_name = value;
						NotifyPropertyChanged(_keyName);
					}
				}
			}

			/// <summary>
			/// Attached Axes
			/// </summary>
			public string Axes
			{
				get => _axes;
				set
				{
					if (_axes != value)
					{
						_axes = value;
						NotifyPropertyChanged(nameof(Axes));
					}
				}
			}

			/// <summary>
			/// Custom devices also start selected.
			/// </summary>
			bool _isSelected = true;
		}

		/// <summary>
		/// _isFetching is true only while CollectInfo is running. OnWizardCancel reads it to decide
		/// whether closing needs confirmation.
		/// </summary>
		IDeviceInfo _currentDevice;
		bool _isFetching;

		/// <summary>
		/// Currently selected device
		/// </summary>
		public IDeviceInfo CurrentDevice
		{
			get => _currentDevice;
			set
			{
				if (_currentDevice != value)
				{
					_currentDevice = value;
					NotifyPropertyChanged(nameof(CurrentDevice));
				}
			}
		}

		/// <summary>
		/// Model for collecting info
		/// </summary>
		public ProgressAndRemainingTimeWithErrorControl.MyModel CollectContext => _collectContext;

		/// <summary>
		/// Left empty on purpose. CollectInfo registers this object as
		/// CancelableOperation.UIHelper, so collection progress is shown through _collectContext
		/// instead of a separate window.
		/// </summary>
		void CancelableOperation.IUIHelper.ShowUIAndContinue()
		{
			// Do nothing. _collectContext has it's progress bar
		}

		/// <summary>
		/// Constructs an instance of EtherCATDiagnosticInfoWizard, backed by instance of EtherCATModuleControl
		/// </summary>
		/// <param name="moduleControl"></param>
		public EtherCATDiagnosticInfoWizard(EtherCATModuleControl moduleControl)
		{
			// Suppresses LoadConfig while LoadFromXml sets UseCustomConfig and
			// CustomConfigFileName, because both setters call LoadConfig. The flag is cleared
			// further down so the configuration loads exactly once, after the saved settings are
			// in place.
			_skipLoadConfig = true;
			ModuleControl = moduleControl;

			// Initialize extension object for XSLT
			_argumentList = new XsltArgumentList();
			// Registers the helper object under this namespace URI, so the diagnostics stylesheets
			// can call its methods as XSLT extension functions.
			_argumentList.AddExtensionObject(namespaceUri: "urn:jalvador:ethercat:diagnostics", extension: new XSLTHelper());

			_dialog = new WizardDialog();
			_dialog.DataContext = this;
			_dialog.Width = 800;
			_dialog.Height = 600;
			_dialog.Title = Localizable.StrCollectEtherCATDiagnosticInfo;
			_dialog.Cancel += OnWizardCancel;
			// Settings and custom devices are persisted whenever the dialog closes, whichever
			// button closed it.
			_dialog.Closed += (o, e) => SaveToXml();
			_dialog.Finish += OnWizardFinish;

			// Initialize list of slaves
			PopulateDevices();
			// Must follow PopulateDevices: it appends custom devices after the detected ones, and
			// PopulateDevices begins by clearing the collection.
			LoadFromXml();

			// Initialize pages
			_skipLoadConfig = false;
			// Runs before the pages are created, so the configuration page already sees a loaded
			// Config.
			LoadConfig();
			_configPage = new EtherCATDiagnosticInfoWizard_ConfigPage(this);
			_dialog.AddPage(_configPage);

			_collectPage = new EtherCATDiagnosticInfoWizard_CollectPage(this);
			_dialog.AddPage(_collectPage);

			_reportPage = new EtherCATDiagnosticInfoWizard_ReportPage(this);
			_dialog.AddPage(_reportPage);
		}

		/// <summary>
		/// Constructs an instance of EtherCATDiagnosticInfoWizard, backed by existing raw XML report
		/// </summary>
		public EtherCATDiagnosticInfoWizard()
		{
			// Initialize extension object for XSLT
			_argumentList = new XsltArgumentList();
			_argumentList.AddExtensionObject(namespaceUri: "urn:jalvador:ethercat:diagnostics", extension: new XSLTHelper());

			// Read-only viewer mode. ModuleControl stays null and there are no config or collect
			// pages. No Cancel or Closed handlers are attached, so nothing is saved back to the
			// registry.
			_dialog = new WizardDialog();
			_dialog.DataContext = this;
			_dialog.Width = 800;
			_dialog.Height = 600;
			_dialog.Finish += OnWizardFinish;
			_dialog.Title = Localizable.StrReadRawEtherCATDiagnosticsInfo;

			// Initialize pages
			_selectFilePage = new EtherCATDiagnosticInfoWizard_SelectFilePage(this);
			_dialog.AddPage(_selectFilePage);

			_reportPage = new EtherCATDiagnosticInfoWizard_ReportPage(this);
			_dialog.AddPage(_reportPage);
		}

		private void OnWizardCancel(object sender, CancelEventArgs e)
		{
			// Closing needs no confirmation unless a collection is running. While one is running,
			// the helper's return value decides whether the close is cancelled.
			if (!_isFetching)
				return;
			e.Cancel = CancelableOperation.DisplayMessageIfAnyOperationsInProgress(owner: _dialog);
		}

		private void OnWizardFinish(object sender, EventArgs e)
		{
			// Sends the report through MAPI. The mail callback builds the attachments under the
			// temporary folder supplied by the helper.
			SendMailFailureAction.SendMailWithFailureCheck(mailAction: tempFolder =>
			{
				MAPIMessage mapi = new MAPIMessage();
				mapi.Subject = Localizable.StrReportEtherCATDiagnosticsInfo;
				mapi.Body = Jalvador.SharedLibrary.Properties.Localizable.StrThisMailWasGeneratedByMotionPerfectReportSystem;
				// The address setting may list recipients separated by comma, semicolon or space.
				foreach (string recepient in SharedLib_SettingsProxy.Default.UserProblemReportEmail.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					// Recipients are split on commas, semicolons and spaces, with empty entries
					// dropped. For example, "a@x; b@y" gives two recipients.
					mapi.AddRecepientTO(recepient.Trim());
				}

				using (DirectoryCleanupList directoriesToCleanup = new DirectoryCleanupList(true))
				{
					string dir;

					// A randomly named subfolder holds only the files to be zipped. It is
					// registered for cleanup right after it is created.
					dir = Path.Combine(tempFolder, Path.GetRandomFileName());
					Directory.CreateDirectory(dir);
					directoriesToCleanup.Add(dir);

					// Both the raw XML and an XPS print of the report page go into the archive.
					// XmlRawReport must already be set here, which CollectInfo or the
					// file-selection path provides.
					File.WriteAllText(Path.Combine(dir, "EtherCATDiagnosticsReportRaw.xml"), XmlRawReport);
					string xpsName = Path.Combine(dir, "EtherCATDiagnosticsReport.xps");
					_reportPage.PrintToXPSFileDirect(xpsName);

					// Make ZIP file
					string name = Path.Combine(tempFolder, "EtherCATDiagnosticsReport.zip");
					if (File.Exists(name))
					{
						try
						{
							// A failure to delete a leftover archive is ignored. FileMode.Create
							// below then overwrites the file.
							File.Delete(name);
						}
						catch (Exception)
						{
						}
					}

					using (Stream s = new FileStream(name, FileMode.Create))
					{
						FastZip z = new FastZip();
						// Entries get UTC creation times and are flagged as Unicode-text entries.
						z.EntryFactory = new ZipEntryFactory(ZipEntryFactory.TimeSetting.CreateTimeUtc) { IsUnicodeText = true };
						z.CreateEmptyDirectories = true;
						z.CreateZip(outputStream: s, sourceDirectory: dir, recurse: true, fileFilter: null, directoryFilter: null);
					}
					mapi.AddAttachment(name);
				}
				mapi.Send();
			}, owner: null);
		}

		/// <summary>
		/// Progress and error model shared by the collect page and CollectInfo. UpdateProgress
		/// feeds it, and error messages are written to it in place of exceptions being thrown.
		/// </summary>
		ProgressAndRemainingTimeWithErrorControl.MyModel _collectContext = new ProgressAndRemainingTimeWithErrorControl.MyModel();

		bool _skipLoadConfig;
		bool _useCustomConfig;
		string _customConfigFileName;
		string _xmlRawReport;
		string _xmlReport;
		string _pathRawXmlReport;
		/// <summary>
		/// The constructors replace this instance. PrepareReport mutates the "bAddMPLogo" parameter
		/// on it for every transform.
		/// </summary>
		XsltArgumentList _argumentList = new XsltArgumentList();

		/// <summary>
		/// Enables/disables custom configuration
		/// </summary>
		public bool UseCustomConfig
		{
			get => _useCustomConfig;
			set
			{
				if (_useCustomConfig != value)
				{
					_useCustomConfig = value;
					NotifyPropertyChanged(_keyUseCustomConfig);
					// Changing either configuration source reloads Config immediately. LoadConfig
					// returns early while _skipLoadConfig is set.
					LoadConfig();
				}
			}
		}

		/// <summary>
		/// Path to XML file with configuration
		/// </summary>
		public string CustomConfigFileName
		{
			get => _customConfigFileName;
			set
			{
				if (_customConfigFileName != value)
				{
					_customConfigFileName = value;
					NotifyPropertyChanged(_keyCustomConfigFileName);
					LoadConfig();
				}
			}
		}

		/// <summary>
		/// Raw report XML
		/// </summary>
		public string XmlRawReport
		{
			get => _xmlRawReport;
			set
			{
				if (_xmlRawReport != value)
				{
					_xmlRawReport = value;
					NotifyPropertyChanged(nameof(XmlRawReport));
					// Each new raw report is immediately post-processed into XmlReport, with no
					// second stylesheet and no logo.
					XmlReport = PrepareReport(null, false);
				}
			}
		}

		/// <summary>
		/// Report XML
		/// </summary>
		public string XmlReport
		{
			get => _xmlReport;
			set
			{
				if (_xmlReport != value)
				{
					_xmlReport = value;
					NotifyPropertyChanged(nameof(XmlReport));
				}
			}
		}

		/// <summary>
		/// Path to raw report XML
		/// </summary>
		public string PathRawXmlReport
		{
			get => _pathRawXmlReport;
			set
			{
				if (_pathRawXmlReport != value)
				{
					_pathRawXmlReport = value;
					NotifyPropertyChanged(nameof(PathRawXmlReport));
				}
			}
		}

		/// <summary>
		/// EtherCATModuleControl
		/// </summary>
		public EtherCATModuleControl ModuleControl
		{
			get;
			private set;
		}

		WizardDialog _dialog;

		/// <summary>
		/// Reference to Wizard dialog
		/// </summary>
		public WizardDialog Dialog => _dialog;

		EtherCATDiagnosticInfoWizard_ConfigPage _configPage;
		EtherCATDiagnosticInfoWizard_CollectPage _collectPage;
		EtherCATDiagnosticInfoWizard_ReportPage _reportPage;
		EtherCATDiagnosticInfoWizard_SelectFilePage _selectFilePage;

		ObservableCollectionEx<IDeviceInfo> _deviceInfos = new ObservableCollectionEx<IDeviceInfo>();

		/// <summary>
		/// Configuration page
		/// </summary>
		public EtherCATDiagnosticInfoWizard_ConfigPage ConfigPage => _configPage;

		/// <summary>
		/// Collect page
		/// </summary>
		public EtherCATDiagnosticInfoWizard_CollectPage CollectPage => _collectPage;

		/// <summary>
		/// Report page
		/// </summary>
		public EtherCATDiagnosticInfoWizard_ReportPage ReportPage => _reportPage;

		/// <summary>
		/// Select XML page
		/// </summary>
		public EtherCATDiagnosticInfoWizard_SelectFilePage SelectFilePage => _selectFilePage;

		/// <summary>
		/// List of slaves
		/// </summary>
		public ObservableCollectionEx<IDeviceInfo> DeviceInfos => _deviceInfos;

		/// <summary>
		/// Configuration itself
		/// </summary>
		public diagnostics_config Config
		{
			get => _config;
			set
			{
				if (_config != value)
				{
					_config = value;
					NotifyPropertyChanged(nameof(Config));
					// Notifies the per-slave and per-slot section lists derived from Config, so
					// views bound to them refresh.
					NotifyPropertyChanged(nameof(SectionsPerSlave));
					NotifyPropertyChanged(nameof(SectionsPerSlot));
				}
			}
		}

		/// <summary>
		/// Configuration sections invoked for each slave
		/// </summary>
		public IEnumerable<XML.section> SectionsPerSlave
		{
			// Filters the configuration sections by their type string. A null config or a null
			// sections list yields an empty sequence instead of null.
			get => _config?.sections?.Where(s => s.type == s_sectionSlave) ?? _noSections;
		}

		/// <summary>
		/// Configuration sections invoked for each slot
		/// </summary>
		public IEnumerable<XML.section> SectionsPerSlot
		{
			get => _config?.sections?.Where(s => s.type == s_sectionSlot) ?? _noSections;
		}

		/// <summary>
		/// Configuration sections invoked for once
		/// </summary>
		public IEnumerable<section> SectionsSummary
		{
			get => _config?.sections?.Where(s => s.type == s_sectionSummary) ?? _noSections;
		}

		/// <summary>
		/// Enumerates the master's slaves and wraps each one as a detected device. If the master
		/// has no children, the list stays empty.
		/// </summary>
		void PopulateDevices()
		{
			_deviceInfos.Clear();
			List<IDeviceInfo> deviceInfos = new List<IDeviceInfo>();
			// The callback runs with a 500 ms UI delay. Results are gathered into a local list
			// there, and copied into the observable collection only after ExecuteInThread returns.
			CancelableOperation.ExecuteInThread((oc) =>
			{
				CancelableOperation.Progress.LogMessage(Localizable.StrInitializingDevices);
				EtherCATModuleControl ec = ModuleControl;
				if (ec.IsInitialized == false)
				{
					// The master and each slave are initialized lazily, only when not already
					// initialized, using the operation's context.
					ec.Initialize(remote: false, force: false, context: oc);
				}
				var devices = ec.Children;
				if (null == devices || !devices.Any())
				{
					return;
				}
				foreach (EtherCATDevice device in devices)
				{
					if (device.IsInitialized == false)
					{
						device.Initialize(remote: false, force: false, context: oc);
					}
					DeviceInfoDetected d = new DeviceInfoDetected(device);
					deviceInfos.Add(d);
				}
			}, context: new SimpleCommunicationsContext(), delayUIforMS: 500);
			foreach (var di in deviceInfos)
			{
				_deviceInfos.Add(di);
			}
		}

		const string s_sectionSlave = "slave";
		const string s_sectionSlot = "slot";
		const string s_sectionSummary = "summary";
		static IEnumerable<section> _noSections = Enumerable.Empty<section>();

		/// <summary>
		/// Loads Configuration from default or custom location
		/// </summary>
		public void LoadConfig()
		{
			if (_skipLoadConfig)
				return;
			Stream stream = null;
			try
			{
				// A custom file is used only when the option is on and a non-empty name is set.
				// Otherwise the configuration embedded in the plug-in assembly is used.
				if (UseCustomConfig && !String.IsNullOrEmpty(CustomConfigFileName))
				{
					stream = new FileStream(CustomConfigFileName, FileMode.Open, FileAccess.Read);
				}
				if (null == stream)
				{
					stream = System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/ModuleEtherCAT.MPPlugIn;component/Diagnostics/DiagnosticsConfig.xml")).Stream;
					if (null == stream)
					{
						throw new ApplicationException(Localizable.StrCanNotFindResource);
					}
				}
				// Deserializes the diagnostics_config and assigns it through the Config setter,
				// which raises change notifications for the section lists.
				using (XmlReader xmlReader = XmlReader.Create(stream))
				{
					diagnostics_config config;
					ParameterRepository.DeserializeFromXMLReader(xmlReader, out config);
					Config = config;
				}
			}
			catch (Exception e)
			{
				// Load errors are reported to the user, and the previous Config is left unchanged.
				MPErrorReport.ReportError(owner: _dialog, message: Localizable.StrFailedToLoadConfiguration___, e: e);
			}
			finally
			{
				// The stream is disposed here because XmlReader.Create with default settings does
				// not close its input stream.
				if (null != stream)
				{
					stream.Dispose();
				}
			}
		}
		/// <summary>
		/// Collects XML report asynchronously
		/// </summary>
		public void CollectInfoAsync()
		{
			// Queued at Background priority on the dialog's dispatcher. CollectInfo therefore runs
			// on the UI thread after pending higher-priority work, such as rendering the collect
			// page.
			Dialog.Dispatcher.BeginInvoke(priority: DispatcherPriority.Background, method: new Action(CollectInfo));
		}

		/// <summary>
		/// Collects XML report onto XmlReport member variable
		/// </summary>
		public void CollectInfo()
		{
			// Set only after the raw report has been stored. The finally block uses it to decide
			// whether to enable Next and jump to the finish page.
			bool succeeded = false;
			try
			{
				_isFetching = true;
				_collectContext.Reset();
				_collectPage.CloseButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrCancel;
				_collectPage.EnableMoveToNextPage(false);
				_collectPage.EnableMoveToPrevPage(false);
				// Routes CancelableOperation UI to this object for the length of collection. The
				// finally block clears it again.
				CancelableOperation.UIHelper = this;

				// Each early return below leaves an error message in the progress model. The
				// finally block still restores the page buttons.
				if (Config?.sections == null)
				{
					_collectContext.ErrorMessage = Localizable.StrInvalidOrNoConfiguration;
					return;
				}
				if (!Config.sections.Any(s => s.IsSelected))
				{
					_collectContext.ErrorMessage = Localizable.StrNoSectionsSelectedForProcessing;
					return;
				}
				var selectedSectionsPerSlave = Config.sections.Where(s => s.IsSelected && s.type == s_sectionSlave).ToArray();
				var selectedSectionsPerSlot = Config.sections.Where(s => s.IsSelected && s.type == s_sectionSlot).ToArray();
				var selectedSummary = Config.sections.Where(s => s.IsSelected && s.type == s_sectionSummary).ToArray();

				int numSectionsPerSlave = selectedSectionsPerSlave.Length;
				int numSectionsPerSlot = selectedSectionsPerSlot.Length;
				int numSectionsSummary = selectedSummary.Length;

				// This is a deferred query. Count(), the foreach and the summary's Count() each
				// re-evaluate it, so each sees the IsSelected flags as they are at that moment.
				var enabledDevices = _deviceInfos?.Where(di => di.IsSelected);
				int devCount = enabledDevices?.Count() ?? 0;
				// Per-slave sections count only if at least one device is selected. For example,
				// two per-slave sections with no selected devices, no per-slot sections and no
				// summary sections give "nothing selected".
				if (0 == numSectionsPerSlot && (0 == devCount || 0 == numSectionsPerSlave) && 0 == numSectionsSummary)
				{
					_collectContext.ErrorMessage = Localizable.StrNothingSelectedForProcessing;
					return;
				}

				StringBuilder sb = new StringBuilder();

				// One XmlWriter wraps the whole report. The worker callback writes into it, and
				// the root element is closed after ExecuteInThread returns.
				using (XmlWriter xmlWriter = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
				{
					xmlWriter.WriteStartElement("ethercat_diagnostics_report");

					xmlWriter.WriteAttributeString("title", Localizable.StrEtherCATDiagnosticInfoReport);
					CancelableOperation.ExecuteInThread((oc) =>
					{
						// Total progress
						int[] steps = new int[2 + devCount];
						steps[0] = XML.executable.EstimateEntriesSteps(selectedSectionsPerSlot);
						int estimatedSlaveSteps = XML.executable.EstimateEntriesSteps(selectedSectionsPerSlave);
						for (int i = 1; i <= devCount; i++)
						{
							steps[i] = estimatedSlaveSteps;
						}
						steps[devCount + 1] = XML.executable.EstimateEntriesSteps(selectedSummary);

						// Maps the weighted steps onto 0–100 and reports through UpdateProgress.
						// Each pr.Next() below advances to the next weight.
						ProgressRange pr = new ProgressRange(null, UpdateProgress, 0, 100, steps);

						// Report controller information 
						int slot = ModuleControl.Module.Slot;
						xmlWriter.WriteStartElement("controller");
						IController conn = MPSingletons.Controller;
						xmlWriter.WriteAttributeString("type", conn.ProductName);
						xmlWriter.WriteAttributeString("firmware", conn.FullVersionString);
						xmlWriter.WriteAttributeString("serial_no", conn.SerialNumber);
						xmlWriter.WriteAttributeString("title", MotionPerfectReportDocumentPaginatorWrapper.GetControllerInfoString(conn));
						xmlWriter.WriteEndElement();

						// Master
						xmlWriter.WriteStartElement("master");
						// The attribute is literally named "slot", taken from the section-type
						// constant.
						xmlWriter.WriteAttributeString(s_sectionSlot, slot.ToString());
						xmlWriter.WriteAttributeString("header", String.Format(Localizable.StrMasterSlot_0_, slot));

						// Report Master section for the current master
						if (numSectionsPerSlot > 0)
						{
							var ec = new execution_context(writer: xmlWriter, config: Config, range: pr, context: oc);
							// Per-slot sections see the master's slot through the variable "slt".
							ec.SetVariableValue("slt", slot);

							_collectContext.Message = Localizable.StrProcessingGlobalSections;
							XML.executable.ExecuteEntries(selectedSectionsPerSlot, ec);
						}
						// The master's step is consumed even when no per-slot sections ran, so the
						// slave steps line up with their indices.
						pr.Next();

						xmlWriter.WriteEndElement();

						// Report slaves
						if (devCount > 0)
						{
							foreach (var di in enabledDevices)
							{
								// Cancellation is checked before each slave, not in the middle of
								// one.
								if (oc.Cancel)
								{
									return;
								}
								xmlWriter.WriteStartElement(localName: s_sectionSlave);
								xmlWriter.WriteAttributeString(s_sectionSlot, slot.ToString());
								xmlWriter.WriteAttributeString("slave_position", di.Position.ToString());
								xmlWriter.WriteAttributeString("configured_address", di.Address.ToString());
								xmlWriter.WriteAttributeString("slave_axes", di.Axes);

								string searchPrompt = String.Format(Localizable.StrSlaveSlot_0_Position_1_Address_2_, slot, di.Position, di.Address);
								xmlWriter.WriteAttributeString("header", searchPrompt);

								DeviceInfoDetected ddi = di as DeviceInfoDetected;
								if (null != ddi)
								{
									// Output device info
									EtherCATDevice device = ddi.Device;
									// A missing ID prints as unknown. Otherwise the name is
									// followed by the ID as eight hex digits; for example, ID
									// 0x1A2B gives "Name (0x00001A2B)".
									string model = (device.ProductID == null) ? Jalvador.SharedLibrary.Properties.Localizable.StrUnknown : String.Format("{0} (0x{1:X8})", device.ProductName, device.ProductID.Value);
									string vendor = (device.VendorID == null) ? Jalvador.SharedLibrary.Properties.Localizable.StrUnknown : String.Format("{0} (0x{1:X8})", device.VendorName, device.VendorID.Value);
									xmlWriter.WriteAttributeString("Model", model);
									xmlWriter.WriteAttributeString("Vendor", vendor);
									string subHeader = String.Format(Localizable.StrModel_0_Vendor_1_, model, vendor);
									xmlWriter.WriteAttributeString("sub_header", subHeader);
								}
								else
								{
									// Custom devices have no vendor or product data, so only their
									// user-given name is shown.
									string subHeader = Localizable.StrUserDefinedSlave_ + di.Name;
									xmlWriter.WriteAttributeString("sub_header", subHeader);
								}

								if (numSectionsPerSlave > 0)
								{
									// A fresh execution context per slave exposes slt, slv_pos,
									// slv_addr and slv_axes to the per-slave sections.
									var ec = new execution_context(writer: xmlWriter, config: Config, range: pr, context: oc);
									ec.SetVariableValue("slt", slot);
									ec.SetVariableValue("slv_pos", di.Position);
									ec.SetVariableValue("slv_addr", di.Address);
									ec.SetVariableValue("slv_axes", di.Axes);

									_collectContext.Message = Localizable.StrProcessing + " " + searchPrompt;

									XML.executable.ExecuteEntries(selectedSectionsPerSlave, ec);
								}

								xmlWriter.WriteEndElement();
								// Advances progress once per reported slave.
								pr.Next();
							}
						}

						// Summary
						if (numSectionsSummary > 0)
						{
							xmlWriter.WriteStartElement(localName: s_sectionSummary);
							xmlWriter.WriteAttributeString("header", "Summary");
							// The summary sections receive the number of selected devices as
							// "num_slaves".
							var ec = new execution_context(writer: xmlWriter, config: Config, range: pr, context: oc);
							ec.SetVariableValue("slt", slot);
							ec.SetVariableValue("num_slaves", enabledDevices.Count());

							_collectContext.Message = Localizable.StrGeneratingSummary_;

							XML.executable.ExecuteEntries(selectedSummary, ec);
							xmlWriter.WriteEndElement();
						}
					}, new SimpleCommunicationsContext(), 0);
					xmlWriter.WriteEndElement();
				}

				// The setter also regenerates XmlReport through PrepareReport.
				XmlRawReport = sb.ToString();
				succeeded = true;
				_collectContext.Progress = 100;
			}
			catch (CancelableOperationException)
			{
				// Cancellation is shown as an error message and is not rethrown. Other failures
				// are also logged.
				_collectContext.ErrorMessage = Localizable.StrCollectingDiagnosticInfoCancelledByUser;
			}
			catch (Exception e)
			{
				_collectContext.ErrorMessage = Localizable.StrCollectingDiagnosticInfoFailed + e.Message;
				Logger.LogMessage(LogMessageType.Error, _collectContext.ErrorMessage, e, LogMessageSystemInfo.None);
			}
			finally
			{
				CancelableOperation.UIHelper = null;
				_collectContext.ResetRemainingTime();
				// UI state is restored on every exit path. Next and the jump to the finish page
				// happen only on success.
				_collectPage.CloseButtonText = WizardPageBase.DefaultCloseButtonText;
				_collectPage.EnableMoveToPrevPage(true);
				_isFetching = false;
				if (succeeded)
				{
					_collectPage.EnableMoveToNextPage(true);
					Dialog.GotoFinishPage();
				}
			}
		}

		private void UpdateProgress(double progress)
		{
			// Math.Max keeps the displayed progress from moving backwards when a reported value is
			// lower than the current one.
			_collectContext.UpdateProgressAndRemainingTime(Math.Max(progress, _collectContext.Progress));
		}

		/// <summary>
		/// Prepare report using specified style sheet
		/// </summary>
		/// <param name="nameXSLT"></param>
		/// <param name="bAddMPLogo"></param>
		/// <returns></returns>
		public string PrepareReport(string nameXSLT, bool bAddMPLogo)
		{
			// For some reasons this can be done only here, having it somewhere in the constructor will crash instead
			_argumentList.RemoveParam("bAddMPLogo", string.Empty);
			// AddParam throws when the same name and namespace are already present, so any earlier
			// value is removed first.
			_argumentList.AddParam("bAddMPLogo", string.Empty, bAddMPLogo);

			// Every output format is derived in two passes. The raw report first goes through the
			// post-processing stylesheet, and its result is then fed to the optional second
			// stylesheet.
			string convertedReport = ApplyXSLT(XmlRawReport, "DiagnosticsPostProcessing.xslt", _argumentList);

			if (!String.IsNullOrEmpty(nameXSLT))
			{
				convertedReport = ApplyXSLT(convertedReport, nameXSLT, _argumentList);
			}
			return convertedReport;
		}

		/// <summary>
		/// Apply XSLT to an XML document
		/// </summary>
		/// <param name="input">input XML</param>
		/// <param name="nameXSLT">name of XSLT style sheet</param>
		/// <param name="arguments">arguments for extension functions</param>
		/// <returns></returns>
		public static string ApplyXSLT(string input, string nameXSLT, XsltArgumentList arguments = null)
		{
			// The stylesheet is looked up as a resource under the plug-in's Diagnostics folder, by
			// appending nameXSLT to that fixed path.
			using (StringReader sr = new StringReader(input))
			{
				using (XmlReader xr = XmlReader.Create(sr))
				{
					return xr.TransformUsingXsltFromResource(urlXslt: @"/ModuleEtherCAT.MPPlugIn;component/Diagnostics/" + nameXSLT, arguments: arguments);
				}
			}
		}

		/// <summary>
		/// Convert Report to HTML
		/// </summary>
		/// <returns>HTML</returns>
		public string ConvertReportToHTML()
		{
			return PrepareReport("DiagnosticsToHTML.xslt", true);
		}

		/// <summary>
		/// Convert Report to Text
		/// </summary>
		/// <returns>Text</returns>
		public string ConvertReportToText()
		{
			return PrepareReport("DiagnosticsToText.xslt", false);
		}

		/// <summary>
		/// Convert Report to FlowDocument
		/// </summary>
		/// <returns>FlowDocument</returns>
		public FlowDocument ConvertReportToFlowDocument()
		{
			// The stylesheet's output is parsed as XAML, so it must have a FlowDocument as its
			// root element. Otherwise the cast throws.
			return (FlowDocument)XamlReader.Parse(PrepareReport("DiagnosticsToFlowDocument.xslt", true));
		}

		diagnostics_config _config;

		private void LoadFromXml()
		{
			// Reads the wizard's saved block from the registry. Only the "Config" child is used.
			XElement content = MPSingletons.MainWindow.XmlRegistry.GetXmlContent(_keyContentName);
			XElement xeConfig = content.Element(_keyConfig);
			if (xeConfig != null)
			{
				UseCustomConfig = xeConfig.GetAttributeValueOrDefault(_keyUseCustomConfig, false);
				CustomConfigFileName = xeConfig.GetAttributeValueOrDefault(_keyCustomConfigFileName, String.Empty);
				XElement xeDevices = xeConfig.Element(_keyCustomDevices);
				if (null != xeDevices)
				{
					// Each saved custom device is restored with its name, position and address. A
					// missing name falls back to a default label, and missing numbers fall back to
					// 0.
					foreach (XElement xeDevice in xeDevices.Elements(_keyCustomDevice))
					{
						DeviceInfoCustom device = new DeviceInfoCustom();
						device.Name = xeDevice.GetAttributeValueOrDefault(_keyName, Localizable.StrCustomDevice);
						device.Position = xeDevice.GetAttributeValueOrDefault(_keyPosition, 0);
						device.Address = xeDevice.GetAttributeValueOrDefault(_keyAddress, 0);
						_deviceInfos.Add(device);
					}
				}
			}
		}

		private void SaveToXml()
		{
			// The file name is stored as an empty string when null.
			XElement xeConfig = new XElement(_keyConfig,
				new XAttribute(_keyUseCustomConfig, UseCustomConfig),
				new XAttribute(_keyCustomConfigFileName, CustomConfigFileName ?? String.Empty)
			);
			var custDevices = _deviceInfos.OfType<DeviceInfoCustom>();
			// Only custom devices are saved. The CustomDevices element is written only if at least
			// one exists.
			if (custDevices.Any())
			{
				xeConfig.Add(new XElement(
					_keyCustomDevices,
					custDevices.Select(cd =>
						new XElement(
							_keyCustomDevice,
							new XAttribute(_keyName, cd.Name),
							new XAttribute(_keyPosition, cd.Position),
							new XAttribute(_keyAddress, cd.Address)
						)
					)
				));
			}
			MPSingletons.MainWindow.XmlRegistry.SetXmlContent(_keyContentName, xeConfig);
		}

		/// <summary>
		/// Registry key and the element and attribute names shared by LoadFromXml and SaveToXml.
		/// The Name, Position and Address keys are also the change-notification names used by
		/// DeviceInfoCustom.
		/// </summary>
		const string _keyContentName = "wizard_EtherCATDiagnosticInfo";
		const string _keyConfig = "Config";
		const string _keyUseCustomConfig = "UseCustomConfig";
		const string _keyCustomConfigFileName = "CustomConfigFileName";
		const string _keyCustomDevices = "CustomDevices";
		const string _keyCustomDevice = "CustomDevice";
		const string _keyName = "Name";
		const string _keyPosition = "Position";
		const string _keyAddress = "Address";
	}
}
