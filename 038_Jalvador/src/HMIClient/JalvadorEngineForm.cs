/*
 * Main HMI form that sets up the display and connects to the Motion Coordinator over a TECP
 * client. The constructor records the UI thread, starts a background work-queue thread, and
 * initialises the shared environment, page manager, front panel, callbacks and teach box. It ends
 * with ActivateEngine, which validates the configuration (possibly opening the options dialog) and
 * hands Connect to the work queue. Connect creates the TECP client, subscribes to asynchronous
 * events, raises ConnectedChanged and loads the design. TECP errors and exceptions schedule
 * HandleReconnection on the work queue; a successful reconnection re-subscribes, resets globals
 * and schedules the design load again, while ShutdownRequested is checked throughout so no new
 * work starts during shutdown.
 */
namespace Jalvador.HMIClient
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using Jalvador.HMI.Support;
	using Jalvador.HMIClient.Inspector;
	using Jalvador.HMI.Controls;
	using Jalvador.TECP;
	using Constants = Jalvador.TECP.Constants;
	using ICSharpCode.SharpZipLib.GZip;
	using System.ComponentModel;

	// HMI application main form

	internal partial class JalvadorEngineForm : Form, ISpyPrmblk, ITECPErrorCallback, IJalvadorReconnectionListener, ITECPFileTransCallback, IDynamicEnvironment
	{
		private System.Windows.Forms.Label m_disconnectionLabel = new Label();

		// Maximum block size for TECP data transfer
		public const int BLOCK_SIZE = 124;

		// Messages sent to FrontPanel control
		public const string MSG_DOWNLOADING_DESIGN_ = "Downloading design ";
		public const string MSG_DECOMPRESSING_DESIGN_ = "Decompressing design ";
		public const string MSG_CLEANUP_FILES = "Deleting old files";
		public const string MSG_UNLOADING_CONTENT = "Unloading content";
		public const string MSG_BUILDING_PAGES = "Building pages";
		public const string MSG_LOADING_FIRMWARE = "Loading Firmware";

		public const string MSG_NEW_FIRMWARE = "The new firware is being downloaded from controller.\r\nThe HMI will restart once firmware has been downloaded.";
		public const string MSG_NEW_TGI      = "Press OK to download new TGI file from controller.\r\nThe HMI will restart once the TGI file has been downloaded";
		public const string MSG_NEW_TGD      = "Press OK to download new design file from controller";

		/// <summary>
		/// The single {0} placeholder means callers must pass exactly one argument to
		/// string.Format.
		/// </summary>
		public const string MSG_FILE_CHANGED = "{0} file changed, press OK to load.\r\nThe HMI will restart";

		public const string MSG_TGI_SAMECRC      = "The file on the Motion Coordinator is the same as the local one";

		public const string MSG_LOADING_TGI = "Loading TGI File";
		/// <summary>
		/// Four placeholders: design major, design minor, engine major, engine minor; design 2.3
		/// against engine 2.5 renders "Design version 2.3" and "Engine Version 2.5" on separate
		/// lines.
		/// </summary>
		public const string MSG_MINOR_VERSION_MISMATCH = "Minor version mismatch:\r\nDesign version {0}.{1}\nEngine Version {2}.{3}";
		public const string MSG_MAJOR_VERSION_MISMATCH = "Major version mismatch. Design cannot be loaded:\r\nDesign version {0}.{1}\nEngine Version {2}.{3}";
		public const string MSG_LOAD_ERROR = "Data load error: ";
		/// <summary>
		/// {0} takes the file name, {1} the error code and {2} the error text, matching the "({0})
		/// {1}" layout used in the log lines below.
		/// </summary>
		public const string MSG_DOWNLOAD_ERROR = "Download of '{0}' failed: ({1}) {2}";

		// HMI persistence
		public const string NEW_TGI_FILENAME = "JalvadorConfig.tgi";
		public const string NEW_TGI_TEMP_FILENAME = "JalvadorConfig_temp.tgi";
		// Confiuration checking is delayed by this period during which
		// actual design 'minor' version mismatch is posted
		public const int MINOR_VERSION_MISMATCH_DELAY = 5000;	// 5s

		private const int POWER_FORCE = 0x1000;
		private const int POWER_STATE_RESET = 0x800000;

		//New firmware
		public const string EXPLORER_FILENAME = "\\HMIClientDesktop.exe";

		public const string NEW_FIRMWARE_DIR = "\\NewFirmware\\"; 
		public const string NEW_FIRMWARE_FILENAME = "HMIClientCE.exe"; 
		public const string NEW_FIRMWARE_TEMP_FILENAME = "HMIClientCE_temp.exe"; 

		//TECP
		private const string SplitChar = "|";

		// Program types
		public const int ROBOT_PROGRAM = 16;
		public const int ROBOT_BASIC_PROGRAM = 17;

		// Dependent properties
		private const string CurrentPage_PropertyName         = "CURRENTPAGE";
		private const string KeypadOpened_PropertyName        = "KEYPADOPENED";

		private const string IDLEPOPUP_PropertyName = "IDLEPOPUP";
		private const string IDLEPOPUP_TIME_PropertyName = "IDLEPOPUP_TIME";
		private const string IDLEPOPUP_MODE_PropertyName = "IDLEPOPUP_MODE";
		private const string mcAddress_PropertyName = "MC_ADDRESS";

		// Engine state
		private TECPClient m_TECPClient;
		/// <summary>
		/// Created once in the constructor and kept in fields, so the same delegate instances are
		/// reused on every call instead of being rebuilt.
		/// </summary>
		private SetupPageDelegate m_SetupPageDelegate;
		private StringIntDelegate m_ShowInformationDialogDelegate;
		private IntBoolDelegate m_ShutdownAllDelegate;
		private JalvadorEngineConfig m_Config;
		private bool m_ShowConnectDialogOnStartup;
		private TGM m_TGM;
		private TECPParamBlockPoller m_Poller;
		private bool m_FirstActivate;
		private InformationDialog m_InformationDialog;
		private HMIWorkQueueProcessor m_WorkQueue;
		private ARCallback m_ARCallback;
		private AR1Callback m_AR1Callback;
		private TVBKeyChannel m_KeyChannel;
		private int m_FileBytesTransferred;
		private int m_FileSize;
		private PageManager m_PageManager;
		private FrontPanel m_FrontPanel;
		private int m_ScreenW;
		private int m_ScreenH;
		/// <summary>
		/// Declared volatile so a write on one thread is seen by reads on the work-queue or TECP
		/// threads without a lock.
		/// </summary>
		private volatile bool m_InShutdown;
		private volatile bool m_isDisposing;
		private bool m_LegacyTextBoxMode;
		private ShowMessageUIDelegate m_ShowMessageUIDelegate;
		private StringDelegate m_ShowPanelManagerDelegate;
		private ShowProgressUIDelegate m_ShowProgressUIDelegate;
		private UpdateProgressUIDelegate m_UpdateProgressUIDelegate;
		private Dictionary<string, DataProperty> _environmentDataPoints;

		// Teach box commands
		private string cmdFetchAll;
		private string cmdEmergencyStopActivate;
		private string cmdEmergencyStopDeactivate;
		private string cmdDemandButtonActivate;
		private string cmdDemandButtonDeactivate;
		private string cmdSetKeyPosition0;
		private string cmdSetKeyPosition1;
		private string cmdSetKeyPosition2;

		// Designer components
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem Form1_ToolsOnTop;
		private System.Windows.Forms.MenuItem Form1_ScreenCapture;
		private System.Windows.Forms.MenuItem Form1_Separator;
		private System.Windows.Forms.MenuItem Form1_FileExit;
		private System.Windows.Forms.MenuItem Form1_File;
		private System.Windows.Forms.MenuItem Form1_ToolsOptions;
		private System.Windows.Forms.MenuItem Form1_ToolsKbdHookTest;
		private System.Windows.Forms.MenuItem Form1_Tools;
		private System.Windows.Forms.MainMenu Form1_MainMenu;
		private System.Windows.Forms.MenuItem Form1_ToolsSystemInformation;

		private IntPtr m_hwd = IntPtr.Zero;
		/// <summary>
		/// The capacity of 12 only presizes the queue; it still grows if more messages are
		/// enqueued.
		/// </summary>
		private Queue<EventMessage> _queue9 = new Queue<EventMessage>(12);

		#region CheckForIllegalCrossThreadCalls

		/// <summary>
		/// Stays -1 until the constructor stores the creating thread's ID, and NeedsInvoke compares
		/// against it.
		/// </summary>
		private int m_MyThreadID = -1;

		#endregion

        // This is the dynamic environment listener event, which is fired when the contained
        // PageManager completes its load procedure (i.e. after a new design has been loaded)
		public event EventHandler DesignLoaded;

		// Fired when the connection state with the Motion Coordinator changes
		public event EventHandler ConnectedChanged;

		// Handlers of the exported properties' XXXChanged events
		private EventHandler onCURRENTPAGEChanged;
		private EventHandler onIDLEPOPUPChanged;
		private EventHandler onIDLEPOPUP_MODEChanged;
		private EventHandler onIDLEPOPUP_TIMEChanged;
		private EventHandler onLED1Changed;
		private EventHandler onLED2Changed;
		private EventHandler onLED3Changed;
		private EventHandler onLED4Changed;
		private EventHandler onMC_ADDRESSChanged;
		private EventHandler onmcCMD_ERROR_MESSAGEChanged;
		private EventHandler onmcPROCESSChanged;
		private EventHandler onmcPROGRAMChanged;
		private EventHandler onmcPROGRAM_COMPILEDChanged;
		private EventHandler onmcPROGRAM_ERRORChanged;
		private EventHandler onmcPROGRAM_LINEChanged;
		private EventHandler onmcPROGRAM_STATEChanged;
		private EventHandler onmcRAW_MESSAGEChanged;
		private EventHandler onmcROBOT_AXIS1Changed;
		private EventHandler onmcROBOT_AXIS2Changed;
		private EventHandler onmcROBOT_INDEXChanged;
		private EventHandler onmcROBOT_TABLE_OFFSETChanged;
		private EventHandler onmcROBOT_TYPEChanged;

		private string _mcCMD_ERROR_MESSAGE = string.Empty;
		private bool _mcCMD_ERROR_CONTINUE;

		private string _mcRAW_MESSAGE = string.Empty;
		private string _mcPROGRAM = string.Empty;
		private int _mcPROCESS = -1;
		private string _mcPROGRAM_STATE = string.Empty;
		private int _mcPROGRAM_LINE = -1;
		private string _mcPROGRAM_ERROR = string.Empty;
		private bool _mcPROGRAM_COMPILED;

		private int _mcROBOT_INDEX = -1;
		private int _mcROBOT_TABLE_OFFSET = -1;
		private string _mcROBOT_ITEM_NAME;
		private int _mcROBOT_TYPE = -1;

		private int _mcROBOT_AXIS1 = -1;
		private int _mcROBOT_AXIS2 = -1;
		private int _mcROBOT_AXIS3 = -1;
		private int _mcROBOT_AXIS4 = -1;
		private int _mcROBOT_AXIS5 = -1;
		private int _mcROBOT_AXIS6 = -1;
		private string _mcROBOT_ITEM_TYPE;

		private int _mcROBOT_ITEM_INDEX = -1;
		private int _mcROBOT_ITEM_INDEX2 = -1;
		private double _mcROBOT_ITEM_X;
		private double _mcROBOT_ITEM_Y;
		private double _mcROBOT_ITEM_Z;
		private double _mcROBOT_ITEM_U;
		private double _mcROBOT_ITEM_V;
		private double _mcROBOT_ITEM_W;

		private int _mcROBOT_MOVE_TYPE = -1;
		private int _mcROBOT_MOVE_TARGET_INDEX = -1;
		private string _mcROBOT_MOVE_TARGET_NAME;
		private int _mcROBOT_MOVE_TARGET2_INDEX = -1;
		private string _mcROBOT_MOVE_TARGET2_NAME;
		private double _mcROBOT_MOVE_SPEED;
		private double _mcROBOT_MOVE_PRECISION;

		private int _mcROBOT_CONFIG = -1;
		private int _mcROBOT_TOOL_INDEX = -1;
		private string _mcROBOT_TOOL_NAME;

		private int _mcROBOT_OBJECT_FRAME_INDEX = -1;
		private string _mcROBOT_OBJECT_FRAME_NAME;

		private int _mcROBOT_ROBOT_FRAME_INDEX = -1;
		private string _mcROBOT_ROBOT_FRAME_NAME;

		private string _mcUSER_MESSAGE = string.Empty;
		private double _mcGLOBAL_VALUE;
		private string _mcGLOBAL_NAME = string.Empty;
		private bool _mcIS_GLOBAL;

		#region Properties
		/// <summary>
		/// Can be null; HandleReconnection null-checks it before stopping polling.
		/// </summary>
		public TECPParamBlockPoller Poller
		{
			get { return m_Poller; }
		}

		// Returns the ID of the page at the given index, or an empty string
		public string PageName(int pageIndex)
		{
			// spyPageByIndex returns null for an index with no page, so an index past the last
			// page yields string.Empty instead of throwing.
			Page page = PageManager.spyPageByIndex(pageIndex);
			if (page == null)
			{
				return string.Empty;
			}
			return page.PageID;
		}

		public HMIWorkQueueProcessor WorkQueue
		{
			get { return m_WorkQueue; }
		}

		public Font MainFont
		{
			get;
			private set;
		}

		public bool NeedsInvoke
		{
			// True on any thread other than the one that ran the constructor, such as the
			// work-queue thread or a TECP callback thread.
			get { return !(m_MyThreadID == Thread.CurrentThread.ManagedThreadId); }
		}

		public bool Connected
		{
			get
			{
				// Copying the field to a local means the null check and the m_connected read use
				// the same client, even if another thread replaces m_TECPClient in between.
				TECPClient client = m_TECPClient;
				return client != null && client.m_connected;
			}
		}
		#endregion

		#region Constructor
		// Constructor
		public JalvadorEngineForm(JalvadorEngineConfig z_Config, Size fixedClientSize)
		{
			// Recorded first, before any other setup, so NeedsInvoke is correct for everything the
			// constructor triggers.
			this.m_MyThreadID = Thread.CurrentThread.ManagedThreadId;

			m_WorkQueue = new HMIWorkQueueProcessor();
			// The work-queue thread starts before any item is scheduled; IsBackground keeps it
			// from holding the process open at exit.
			Thread thread = new Thread(new ThreadStart(m_WorkQueue.sample));
			thread.Name = "Work queue";
			thread.IsBackground = true;
			thread.Start();

			m_Config = z_Config;
			m_FirstActivate=true;

			// default
			m_ShowConnectDialogOnStartup = false;

			// Setup environment
			SharedEnvironment.InitSingletonInstance(m_Config.TGDDirectory, m_Config.ExternalFlashRootDirectory, m_Config.Locale, m_Config.Timeout, this);

			m_PageManager = new PageManager(m_Config.DisplayInfoMode);
			// BetaMode is derived from the program version string through
			// Utilities.IsDevelopmentBuild.
			m_PageManager.BetaMode = Utilities.IsDevelopmentBuild(Program.Version);

			// Only in design developer mode do problem reports get the page manager and the
			// inspector get this form as its owner.
			if (z_Config.DesignDeveloperMode)
			{
				ProblemReport.Manager = z_Config.DesignDeveloperMode ? m_PageManager : null;
				InspectorForm.OwnerForm = this;
			}

			m_KeyChannel = new TVBKeyChannel(m_Config.Timeout);

			// 10 points are converted to pixels, so the font's pixel size follows the display's
			// resolution.
			MainFont = FontCache.GetFont("Tahoma", FontCache.PointsToPixels(10), FontStyle.Regular, true);
            
			// With AutoScaleMode.None, WinForms does not rescale child controls, so the fixed
			// sizes set below are kept as given.
			this.AutoScaleMode = AutoScaleMode.None;

			// The front panel is visible from the start, while the page manager stays hidden; page
			// selection changes are routed to PageChangeCallback.
			m_FrontPanel = new FrontPanel(this, m_Config);
			m_FrontPanel.Visible = true;
			Controls.Add(m_FrontPanel);

			m_PageManager.Location = Point.Empty;
			m_PageManager.SelectionChanged += new EventHandler(PageChangeCallback);
			m_PageManager.Visible = false;
			Controls.Add(m_PageManager);

			// Initialize
			InitializeComponent();
			
			// Reading Handle creates the native window if needed, so the foreground comparison can
			// tell whether this form already has focus.
			IsMainFormActive = (Handle == Win32.GetForegroundWindow());

			this.Font = MainFont;

			// Reading Handle forces the page manager's native window to be created now, before
			// PostInitializeComponent runs.
			IntPtr h = m_PageManager.Handle;

			// Run post-initialize method
			this.PostInitializeComponent();

			Size deviceSize = new Size((int)m_Config.ScreenW, (int)m_Config.ScreenH);

			// The configured device size replaces the caller's size only when the caller passed
			// Size.Empty, both dimensions are non-zero and PresetCfg is set; for example Empty
			// with 800x480 and a preset becomes 800x480, and otherwise the caller's value is kept.
			if (fixedClientSize.IsEmpty && deviceSize.Width != 0 && deviceSize.Height != 0 && !string.IsNullOrEmpty(m_Config.PresetCfg))
			{
				fixedClientSize = deviceSize;
			}

			this.SetFixedClientSize(fixedClientSize);

			SetDisplaySize(deviceSize);

			m_SetupPageDelegate = new SetupPageDelegate(SetupNewPage);
			m_ShowInformationDialogDelegate = new StringIntDelegate(ShowInformationDialog);
			m_ShutdownAllDelegate = new IntBoolDelegate(ShutdownAll);

			// Reload, page and timeout requests from the controller are routed to these handlers,
			// with the work queue passed along so they can be queued rather than run on the
			// receiving thread.
			m_ARCallback = new ARCallback(new StringUIntDelegate(ReloadHMI), new StringUIntDelegate(ReloadTGI), new StringUIntDelegate(ReloadFirmware), new StringDelegate(SendTGIToServer), new StringDelegate(SetPage), new UIntDelegate(SetTimeout), this.m_WorkQueue);
			m_AR1Callback = new AR1Callback(new StringArrayDelegate(Channel9Message), this.m_WorkQueue);


            // Set Decimal Separator By Culture
            if (SharedEnvironment.Instance.Culture.IsNeutralCulture)
            {
                // A neutral culture has no usable NumberFormat in .NET, so the current culture's
                // separator is used instead; under de-DE the keypad gets ",".
                char culture = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
                KeypadBase.DecimalSeparator = culture.ToString();
            }
            else
            {
                // Only the first character of the separator is kept, so a multi-character
                // separator is shortened to one character.
                KeypadBase.DecimalSeparator = SharedEnvironment.Instance.Culture.NumberFormat.NumberDecimalSeparator[0].ToString();       
            }

			// START TEACH BOX 
			TeachBox.Init(this, z_Config.TeachBoxConfigFile);
			// END TEACH BOX
			

            #region Hook WndProc (Decimal Separator)
            WndProcHook.HookWndProc(this, new WndProcHook.WndProcCallback(WndProcCallback), 0x412);
            WndProcHook.HookWndProc(this, new WndProcHook.WndProcCallback(WndProcCallback), 0x464);
            WndProcHook.HookWndProc(this, new WndProcHook.WndProcCallback(WndProcCallback), 0x4c9);
            WndProcHook.HookWndProc(this, new WndProcHook.WndProcCallback(WndProcCallback), 0x4ca);
            #endregion

			// Runs last so that all fields, delegates and controls exist before the connection is
			// scheduled.
			this.ActivateEngine();
		}
		#endregion

		//New Firmware
		private void GenerateDeviceDataFile(JalvadorEngineConfig config) 
		{
			try 
			{
				version_data data = new version_data();
				data.platform = System.Environment.OSVersion.Platform == PlatformID.WinCE ? (int)HmiPlatform.PocketPC : (int)HmiPlatform.Windows;
				// Packs the OS major version into the high 16 bits and the minor into the low 16;
				// version 6.1 gives (6<<16)|1 = 393217.
				data.windows_version = (int)(System.Environment.OSVersion.Version.Major << 16) | (int)System.Environment.OSVersion.Version.Minor;
				// Width goes in the high half and height in the low half after ushort casts;
				// 800x480 gives (800<<16)|480 = 52429280.
				data.canvas_size = (ushort)config.ScreenH | ((ushort)config.ScreenW << 16);
				data.engine_version = String.Format("{0}.{1}", Constants.ENGINE_VERSION_MAJOR, Constants.ENGINE_VERSION_MINOR);
				data.tecp_version = String.Format("{0}.{1}", 0, 2);
				data.ecd_version = Program.ECDVersionStr;
				data.executable_version = String.Format("{0}.{1}.{2}.{3}", Constants.ENGINE_VERSION_MAJOR, Constants.ENGINE_VERSION_MINOR, Constants.ENGINE_VERSION_BUILD, Constants.ENGINE_VERSION_REVISION);
				// One 128-byte buffer is shared by both native calls; size goes in as the capacity
				// and comes back as the number of bytes written, which is why it is reset before
				// the second call.
				byte[] idbytes = new byte[128];
				int size = idbytes.Length;
				if (ECD_Helper.__tbox_get_id(idbytes, ref size) != 0) 
				{
					throw new ApplicationException("Cannot get the device ID");
				}
				// Only the first size bytes are encoded, so unused buffer space does not appear in
				// the Base64 text.
				data.id = Convert.ToBase64String(idbytes, 0, size);
				size = idbytes.Length;
				if (ECD_Helper.__ecd_get_device_key(m_Config.EcdOptions, idbytes, ref size) != 0) 
				{
					throw new ApplicationException("Cannot get the device key");
				}
				data.signature = Convert.ToBase64String(idbytes, 0, size);

				XmlSerializer xs = new XmlSerializer(typeof(version_data));
				// StreamWriter(path) creates the file or overwrites an existing one, so each call
				// replaces the previous version data.
				using (TextWriter xw = new StreamWriter(Program.VERSION_PATH))
				{
					xs.Serialize(xw, data);
					xw.Close();
				}
			} 
			catch (Exception ex) 
			{
				TelteRix.WriteLine("Error writing version data to " + Program.VERSION_PATH);
				TelteRix.WriteLine(ex);
			}
		}

		#region Activation handling
		// On main form active
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			// The main form is active
			IsMainFormActive = true;
		}

		// On main form inactive
		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);

			// The main form is inactive
			IsMainFormActive = false;
		}
		#endregion

		public void NotifyBindingSourceToControl(PollRegistry currentRegistry, ref bool cancelFlag)
		{
			// cancelFlag is passed by reference straight through, so the page manager can set it
			// and the caller sees the change.
			m_PageManager.BindingsSourceToControl(currentRegistry, ref cancelFlag);
		}

		// Check for incongruencies in configuration
		private void CheckConfig()
		{
			// On Windows CE, problems are reported with a message and the connect dialog is never
			// requested; on other platforms the dialog is requested whenever the configuration is
			// not ready.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				switch (m_Config.Status)
				{
					case JalvadorEngineConfig.TGIStatus.TGI_OK:
						// Now let's see if we see if the IP addresses are legal
						if (!m_Config.ValidateAddress() || !m_Config.ValidatePort())
						{
							ShowMessageUI("Invalid configuration settings!", true);
							// Marking the status invalid makes ActivateEngine's Status == 0 test
							// fail, so no connection is scheduled.
							m_Config.Status = JalvadorEngineConfig.TGIStatus.TGI_INVALID;
						}
						else
						{
							// IPAddress.Parse throws FormatException if LocalAddress is not an IP
							// literal; the parsed value is not kept.
							System.Net.IPAddress.Parse(m_Config.LocalAddress);
						}
						break;
					case JalvadorEngineConfig.TGIStatus.TGI_NOT_FOUND:
						ShowMessageUI(string.Format("Cannot find configuration file {0}!", Program.CONFIG_PATH), true);
						break;
					case JalvadorEngineConfig.TGIStatus.TGI_UNREADABLE:
						ShowMessageUI("Unreadable TGI file!", true);
						break;
				}
				m_ShowConnectDialogOnStartup = false;
				return;
			}

			// If configuration is ready and all ok then neglect ShowConnect
			if (m_Config.Status == 0 && m_Config.ValidateAddress() && m_Config.ValidatePort())
			{
				m_ShowConnectDialogOnStartup = false;
				return;
			}

			m_ShowConnectDialogOnStartup = true;

		}

		// Called from TECPClient when a TECP error occurs. 
		public void ErrorOccurred(Jalvador.TECP.TECPErrorCode code, string errorStr)
		{
			// Skipped during shutdown or while a reconnection is already running; otherwise
			// HandleReconnection is queued so that recovery runs on the work-queue thread instead
			// of the TECP thread that reported the error.
			if (!m_WorkQueue.ShutdownRequested && !m_TECPClient.IsReconnecting) 
			{
				m_WorkQueue.scheduleWorkItem(new StringParamHMIWorkQueueItem(new StringDelegate(this.HandleReconnection), string.Format("{0} occurred: {1}", code, errorStr), string.Format("HandleReconnection ({0}: {1})", code, errorStr)));
			}
		}

		// Called when the connection with the HMI is lost
		// It invokes the HMI reconnection procedure. 
		public void HandleReconnection(string z_Type)
		{
			TelteRix.WriteLine(z_Type);

			// Check if we are already reconnecting
			if (m_TECPClient.IsReconnecting)
			{
				TelteRix.WriteLine("Reconnection already in progress");
				return;
			}

			// Stop poller first if we get the disconnection
			TelteRix.WriteLine("Stop Polling");
			if (m_Poller != null)
			{
				m_Poller.StopPolling();
			}

			// The poller is stopped before the server so that no polling requests go out on a
			// connection that is being torn down.
			m_TECPClient.ServerStop();

			// Start the reconnect thread
			if (!m_WorkQueue.ShutdownRequested)
			{
				// Show reconnection message
				ShowMessageUI(z_Type, false);

				// Give time for the buffer to refresh, perform a nice reset
				Thread.Sleep(1000);

				// Reconnect
				if (!this.m_WorkQueue.ShutdownRequested) this.m_TECPClient.Reconnect(this);
			}
		}

		// Called from TECPClient when an exception occurs.
		public void ExceptionOccurred(Jalvador.TECP.TECPErrorCode code, Exception ex)
		{
			if (!m_WorkQueue.ShutdownRequested) 
			{
				// Unlike ErrorOccurred, this does not test IsReconnecting here; HandleReconnection
				// performs that check when the item runs.
				m_WorkQueue.scheduleWorkItem(new StringParamHMIWorkQueueItem(new StringDelegate(this.HandleReconnection), string.Format("Exception [{0}] occurred - {1}", code, ex.Message), "Exception"));
			}
		}

		#region IJalvadorReconnectionListener
		// Update status display
		public void OnReconnectionAttempt(int z_ID, int z_Remaining)
		{
			if (!m_WorkQueue.ShutdownRequested)
			{
				// z_ID counts from zero, so the first attempt (ID 0) is shown as "attempt 1".
				string status = String.Format("Reconnecting, attempt {0} ...", z_ID + 1);
				TelteRix.WriteLine(status);
				ShowMessageUI(status, false);
			}
		}

		// after reconnection attempt succeeded, clear status display, and invoke relevant processing
		public void OnReconnectionSuccess(int z_ID, int z_Remaining, string z_HMIName, int z_HMIFileSize, int z_PollTimeout)
		{
			TelteRix.WriteLine("Reconnection succeeded");
			ShowMessageUI("Reconnection attempt succeeded!", false);
			TelteRix.WriteLine("Loading TGDFiles");

			// Call AsyncRequest to get asynchronous messages from Motion Coordinator
			// Send the request of receiving HMI asynchronous events		
			TECPErrorCode retCode;
			string errorString;
			// Both subscriptions are renewed because the new connection has none; a failure is
			// only logged and does not stop the reload.
			retCode = m_TECPClient.AsyncRequest(-1, TECPClient.SyncMode.ASYNC_TIMEOUT, m_Config.Timeout, out errorString);
			if (retCode != TECPErrorCode.NO_ERROR) TelteRix.WriteLine("Sending AsyncRequest failed: ({0}) {1}", retCode, errorString);
			retCode = m_TECPClient.AsyncRequest1(m_Config.AR1Mask, TECPClient.SyncMode.ASYNC_TIMEOUT, m_Config.Timeout, out errorString);
			if (retCode != TECPErrorCode.NO_ERROR) TelteRix.WriteLine("Sending AsyncRequest1 failed: ({0}) {1}", retCode, errorString);

			// Globals are reset before ConnectedChanged is raised, so listeners never see values
			// from the previous session.
			ResetGlobalVariables();

			RaiseConnectedChanged();
			// The design load is queued instead of run inline, so this callback returns before the
			// potentially long load begins.
			m_WorkQueue.scheduleWorkItem(new StringParamHMIWorkQueueItem(new StringDelegate(this.LoadDesignAndStartPolling), z_HMIName, "LoadDesignAndStartPolling"));
		}

		private void RaiseConnectedChanged()
		{
			// The handler is copied to a local so that a subscriber leaving between the null check
			// and the call cannot cause a NullReferenceException.
			EventHandler connectedChanged = ConnectedChanged;
			if (connectedChanged != null)
				connectedChanged(this, EventArgs.Empty);
		}

		// after reconnection attempt failed, clear status display
		public void OnReconnectionFailure(int z_ID, int z_Remaining)
		{
			if (!m_WorkQueue.ShutdownRequested)
			{
				ShowMessageUI("Reconnection attempt failed!", false);
			}
		}
		#endregion

		public void ReconnectionRequest(TECPErrorCode z_errorCode, string z_ErrorStr)
		{
			if (!m_WorkQueue.ShutdownRequested)
			{
				// Goes through ErrorOccurred, so the same shutdown and already-reconnecting checks
				// apply.
				ErrorOccurred(z_errorCode, z_ErrorStr);
			}
		}

		internal System.Windows.Forms.Form OutmostForm
		{
			// Falls back to this form when TopLevelControl is null or is not a Form.
			get { return this.TopLevelControl as Form ?? this; }
		}

		/// <summary>
		/// m_FirstActivate, set true in the constructor and cleared here, limits the setup below to
		/// the first call.
		/// </summary>
		private void ActivateEngine()
		{
			// First time load settings
			if (m_FirstActivate)
			{
				// For which we need the main form to be already shown
				// Show as popup dialog

				m_FirstActivate = false;

				// Apply window display options
				Form1_ToolsOnTop.Checked = Program.config.TopmostWindow;

				// A missing or invalid configuration asks for the options dialog first.
				CheckConfig();

				if (m_ShowConnectDialogOnStartup)
				{
					Options.Display(OutmostForm, null);
				}

				// Runs a second time so that any settings changed in the options dialog are
				// checked again before Status decides whether to connect.
				CheckConfig();

				// If TGI file valid we connect with target (motion coordinator or device) and wait till we get TGD
				if (m_Config.Status == 0)
				{
					ShowMessageUI("Connecting to Motion Coordinator", false);

					// Add connect to task manager ... moved to init. to fix loading original default TGD
					// problem when connection dropped during load from non-volatile temp, and reopen
					m_WorkQueue.scheduleWorkItem(new StandardHMIWorkQueueItem(new GenericDelegate(this.Connect), "Connect"));
				}
			}
		}

		private void Connect()
		{
			int connectStatus;

			int hmi_binary_size;
			string hmiName;

			TECPErrorCode retCode;
			string errorString;

			// Create TECP client
			m_TECPClient = new TECPClient(this, m_Config.LocalAddress, m_Config.MCAddress, m_Config.Port, m_Config.TimeoutMultiplier);
			// The key channel is given the new client, so both always use the same connection.
			m_KeyChannel.SetTECPClient(m_TECPClient);

			m_TECPClient.SetReconnectTimeout(TECPClient.SyncMode.SYNC_TIMEOUT, m_Config.Timeout, m_Config.ReconnectionInterval);
			m_TECPClient.setARCallBack(m_ARCallback);
			m_TECPClient.setAR1CallBack(m_AR1Callback);
			// Screen dimensions are cast to short before being sent to the client.
			m_TECPClient.SetScreenSize((short)m_ScreenW , (short)m_ScreenH);

			// Connect to Motion Coordinator
			retCode = m_TECPClient.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, m_Config.Timeout,
						out hmiName, out hmi_binary_size, out connectStatus,
						m_Config.ConfigFileCRC,
						out errorString);

			// On failure the method returns without starting a reconnection and without loading a
			// design; m_TECPClient keeps the new, unconnected client.
			if (retCode != TECPErrorCode.NO_ERROR)
			{
				// Something went wrong
				TelteRix.WriteLine("Connection to Motion oordinator timed out!");
				ShowMessageUI("Connection to Motion Coordinator timed out!", false);

				return;
			}

			// Send the request of receiving HMI asynchronous events. 
			retCode = m_TECPClient.AsyncRequest(-1, TECPClient.SyncMode.ASYNC_TIMEOUT, m_Config.Timeout, out errorString);
			if (retCode != TECPErrorCode.NO_ERROR) TelteRix.WriteLine("Sending AsyncRequest failed: ({0}) {1}", retCode, errorString);
			// Send the request of receiving HMI asynchronous events. 
			retCode = m_TECPClient.AsyncRequest1(m_Config.AR1Mask, TECPClient.SyncMode.ASYNC_TIMEOUT, m_Config.Timeout, out errorString);
			if (retCode != TECPErrorCode.NO_ERROR) TelteRix.WriteLine("Sending AsyncRequest1 failed: ({0}) {1}", retCode, errorString);

			// Show connection succeeded message
			ShowMessageUI("Connection attempt succeeded", false);

			RaiseConnectedChanged();
			// Called directly because Connect already runs as a work-queue item, whereas
			// OnReconnectionSuccess queues the same load.
			LoadDesignAndStartPolling(hmiName);
		}
	}
}
