/*
 * Gathers the program's fixed identifiers under the static class Known, grouped into nested
 * classes by use. The groups cover help-topic keywords, tool and special-process names, device
 * property and state identifiers, project item tags, group IDs and attached-object names, with one
 * drag-and-drop format name outside Known. Nearly all values are const, so the compiler copies
 * them into every assembly that uses them; the few static or static readonly fields are read at
 * run time instead. Some groups reuse another group's constants rather than repeating the text.
 * Apart from the DeviceVar constructor's null check, no member does more than store or return
 * these values.
 */
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Pure container of nested groups; being static, it has no instances and only its nested
    /// members are used.
    /// </summary>
    public static class Known
    {
        /// <summary>
        /// Four fixed entries, each pairing a variable name with whether it may be written: DV_OUT
        /// and DV_CONTROLWORD are writable, DV_IN and DV_STATUSWORD are not. The readonly field
        /// always refers to this same array, but the array slots and each entry's public fields can
        /// still be assigned.
        /// </summary>
        public static readonly DeviceVar[] DeviceVars = new DeviceVar[]
        {
            new DeviceVar("DV_IN", false),
            new DeviceVar("DV_OUT", true),
            new DeviceVar("DV_STATUSWORD", false),
            new DeviceVar("DV_CONTROLWORD", true)
        };

        /// <summary>
        /// Plain data holder for one entry of DeviceVars: a name and a writable flag, both set by
        /// the constructor.
        /// </summary>
        public class DeviceVar
        {
            /// <summary>
            /// Public mutable field; the constructor's null check does not cover later assignments.
            /// </summary>
            public string Name;
            /// <summary>
            /// True marks a variable that may be written, as for DV_OUT and DV_CONTROLWORD in
            /// DeviceVars above.
            /// </summary>
            public bool IsWritable;

            /// <summary>
            /// Both values are required, so no DeviceVar can be created without choosing a writable
            /// flag.
            /// </summary>
            public DeviceVar(string name, bool isWritable)
            {
                // The throw expression rejects a null name before any field is set, so a failed
                // construction leaves no partly built object.
                Name = name ?? throw new System.ArgumentNullException(nameof(name));
                IsWritable = isWritable;
            }
        }

        /// <summary>
        /// Mixes static readonly fields with const fields. The readonly values are read from this
        /// assembly at run time; the const values are compiled into each caller, so changing a
        /// const needs the callers rebuilt before they see the new text.
        /// </summary>
        public static class IECHelpKeyword
        {
            /// <summary>
            /// Static readonly rather than const, so these three cannot be used where C# requires a
            /// compile-time constant, such as a switch case label or an attribute argument.
            /// </summary>
            public static readonly string GeneralIECTopic = "Introduction_IEC_61131_Programming";
            public static readonly string GeneralPLCTopic = "Introduction";
            public static readonly string Compiling = "Compiling";

            /// <summary>
            /// From here on the keywords are const and can be used in switch cases and attribute
            /// arguments.
            /// </summary>
            public const string VariableEditor = "Variable_Editor";
            public const string ProgramLocalVariables = "Program_Local_Variables";
            public const string IECTypesEditor = "IEC_Types_Editor";
            public const string EditingGlobalDefinitions = "Editing_Global_Definitions";
            public const string EditingILPrograms = "Editing_IL_Programs";
            public const string EditingSTPrograms = "Editing_ST_Programs";
            public const string EditingFBDPrograms = "Editing_FBD_Programs";
            public const string EditingLDPrograms = "Editing_LD_Programs";
            public const string EditingSFCPrograms = "Editing_SFC_Programs";
            public const string EditingRecipes = "Editing_Recipes";
            public const string SpyList = "Spy_List";
            public const string EditingFFLDPrograms = "Editing_FFLD_Programs";
        }

        /// <summary>
        /// Declared as a non-static class holding only a const, so the class can be instantiated
        /// although an instance has no state.
        /// </summary>
        public class PropertyNames
        {
            /// <summary>
            /// Has the same text as ItemGroupTypes.Group, so code comparing the two strings treats
            /// them as equal.
            /// </summary>
            public const string IGroupableItem_Group = "Group";
        }

        /// <summary>
        /// Names of four special programs, each kept both as a const and as an entry of the All
        /// array.
        /// </summary>
        public static class SpecialProcesses
        {
            public const string HMI_PROGRAM = "HMI_PROGRAM";
            public const string REMOTE_PROGRAM = "REMOTE_PROGRAM";
            public const string TEXT_FILE_LOADER_PROGRAM = "TEXT_FILE_LOADER_PROGRAM";
            public const string PCMCAT_PROGRAM = "PCMCAT_PROGRAM";

            /// <summary>
            /// Returns the one shared _all array rather than a copy, so every caller gets the same
            /// instance and sees any change made to its elements.
            /// </summary>
            public static string[] All
            {
                get { return _all; }
            }

            /// <summary>
            /// Built from the four constants above; a name added to this class is left out of All
            /// unless it is also added here. Because the constants are compile-time values, field
            /// initialisation order does not matter.
            /// </summary>
            private static string[] _all = new string[] { HMI_PROGRAM, REMOTE_PROGRAM, TEXT_FILE_LOADER_PROGRAM, PCMCAT_PROGRAM };
        }

        /// <summary>
        /// The only group here with a mutable static field instead of a const.
        /// </summary>
        public static class DriveAttachedObjectNames
        {
            /// <summary>
            /// Plain public static, neither const nor readonly, so any assignment changes the value
            /// every later reader gets.
            /// </summary>
            public static string ERROR_REPORTED = "ErrorReported";
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class CAMGenHelpKeyword
        {
            public const string CamGenEditor = "CamGen_Editor";
            public const string ProfileTypeSpeed = "Profile_Types_Speed";
            public const string ProfileTypesSineBased = "Profile_Types_Sine_Based";
            public const string ProfileTypesPiecewise = "Profile_Types_Piecewise";
            public const string CamGenEditorGraphicalView = "CamGen_Editor_Graphical_View";
            public const string MoveCommandProfileProperty = "Move_Command_Profile_Property";
            public const string CamGenEditorCodeView = "CamGen_Editor_Code_View";
            public const string CamGenQuickLaunchTool = "CamGen_Quick_Launch_Tool";
        }

        /// <summary>
        /// Attached-object names kept as const strings.
        /// </summary>
        public static class ControllerAttachedObjectNames
        {
            /// <summary>
            /// The stored text differs from the constant's name, so searches must use the value,
            /// not the identifier.
            /// </summary>
            public const string PROGRAM_VARIABLES_CACHE_MANAGER = "MinoLinProgramVariablesCache_Name";
            public const string INTELLISENSE_BAS = "Intellisense_BAS";
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class DriveHelpKeyword
        {
            /// <summary>
            /// Shares the "Intelligent_Drives" prefix with the MSBus, RTEX and Intelligent_Drives
            /// keywords further down.
            /// </summary>
            public const string IntelligentDrivesEtherCAT = "Intelligent_Drives_EtherCAT";

            // Tool name constants
            public const string Info = "EtherCAT_Device_Info";
            /// <summary>
            /// Info, MotorInfo, CoEObjects, IntelligentDrivesEtherCAT and
            /// EtherCATDeviceNetworkConfiguration in this class are reused by EtherCATHelpKeyword,
            /// so editing one of them changes the matching EtherCAT keyword as well.
            /// </summary>
            public const string FirmwareUpgrade = "EtherCAT_Device_Update_Firmware_FPGA";
            public const string ProfileInfo = "EtherCAT_Device_Profile_Info";
            public const string CoEObjects = "EtherCAT_Device_CoE_Objects";
            public const string Alarms = "EtherCAT_Drive_Alarms";
            public const string MotorInfo = "EtherCAT_Drive_Motor_Info";
            public const string BasicSetup = "EtherCAT_Drive_Basic_Setup";
            public const string Monitor = "EtherCAT_Drive_Monitor";
            public const string Parameters = "EtherCAT_Drive_Parameters";
            public const string ExportParameters = "EtherCAT_Drive_Export_Parameters";
            public const string ImportParameters = "EtherCAT_Drive_Import_Parameters";
            public const string LEDLight = "EtherCAT_Drive_LED_Light";

            // Tuning
            public const string Tuning = "EtherCAT_Drive_Tuning";
            public const string SwitchTuningMode = "EtherCAT_Drive_Switch_Tuning_Mode";
            public const string TuningLess = "EtherCAT_Drive_TuningLess";
            public const string OneParameterAutoTuning = "EtherCAT_Drive_One_Parameter_Auto_Tuning";
            public const string ManualTuning = "EtherCAT_Drive_Manual_Tuning";
            /// <summary>
            /// The name says load inertia while the value names inertia detection; the value is the
            /// text that is used.
            /// </summary>
            public const string LoadInertia = "EtherCAT_Drive_Inertia_Detection";
            public const string ParameterAutoTuning = "EtherCAT_Drive_Parameter_Auto_Tuning";

            public const string Scope = "EtherCAT_Drive_Scope";
            public const string Jog = "EtherCAT_Drive_Jog";
            public const string PJog = "EtherCAT_Drive_Program_Jog";
            public const string CableBreakProtection = "EtherCAT_Drive_Cable_Break_Protection";
            /// <summary>
            /// These three values start with "EtherCAT_" but lack the "Drive_" part carried by most
            /// keywords in this class.
            /// </summary>
            public const string CurrentOffsetMeasure = "EtherCAT_Current_Offset_Measure";
            public const string StatorResistanceCalculation = "EtherCAT_Stator_Resistance";
            public const string Phasing = "EtherCAT_Phasing";

            /// <summary>
            /// Reused as EtherCATHelpKeyword.EtherCATDeviceNetworkConfiguration.
            /// </summary>
            public const string EtherCATDeviceNetworkConfiguration = "EtherCAT_Device_Network_Configuration";
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class EtherCATHelpKeyword
        {
            /// <summary>
            /// Const initialised from another const, so the text is resolved at compile time and
            /// always equals DriveHelpKeyword.IntelligentDrivesEtherCAT; the same holds for the
            /// other aliased entries in this class.
            /// </summary>
            public const string EtherCATDrive = DriveHelpKeyword.IntelligentDrivesEtherCAT;
            public const string EtherCATDeviceInfo = DriveHelpKeyword.Info;
            public const string EtherCATDriveMotorInfo = DriveHelpKeyword.MotorInfo;
            /// <summary>
            /// This value and the five after it are literal text owned by this class, not aliases.
            /// </summary>
            public const string EtherCATDatabaseBrowser = "EtherCAT_Database_Browser";
            public const string EtherCATConfiguration = "EtherCAT_Device_Configuration";
            public const string EtherCATESIImport = "EtherCAT_ESI_Import";
            public const string EtherCATDiagnostics = "EtherCAT_Diagnostics";
            public const string EtherCATECEXTENDEditor = "EtherCAT_EC_EXTEND_Editor";
            public const string EtherCATModifySTARTUP = "EtherCAT_Modify_STARTUP";
            /// <summary>
            /// Alias of a DriveHelpKeyword constant, like the entries at the top of this class.
            /// </summary>
            public const string EtherCATDeviceNetworkConfiguration = DriveHelpKeyword.EtherCATDeviceNetworkConfiguration;
            public const string EtherCATDeviceCoEObjects = DriveHelpKeyword.CoEObjects;
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class MinoLin_HelpKeywords
        {
            /// <summary>
            /// Only two keywords are kept here, each written in upper case.
            /// </summary>
            public const string IPProtocolCTRL = "IP_PROTOCOL_CTRL";
            public const string Function = "FUNCTION";
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class Visualization3DHelpKeyword
        {
            public const string VisualizerMainWindow = "Visualizer_Main_Window";
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class HMIDesignerHelpKeyword
        {
            /// <summary>
            /// Keywords for the HMI designer help, all literal const text with no aliases to other
            /// groups.
            /// </summary>
            public const string HMIDesign = "HMI_Design";
            public const string HMIComponentsOverview = "HMI_Components_Overview";
            public const string AvailableHMIComponents = "Available_HMI_Components";
            public const string LibraryHMIComponents = "Library_HMI_Components";
            public const string HMIDesignPropertiesDialog = "HMI_Design_Properties_Dialog";
            public const string HMIPageEditor = "HMI_Page_Editor";
            public const string Styles = "Styles";
            public const string ParameterBinding = "Parameter_Binding";
            public const string KeyHooks = "KeyHooks";
            public const string ConditionalStatementsAndLoops = "Conditional_statements_and_loops";
            public const string CustomProperties = "Custom_Properties";
            public const string HMIComponentReference = "HMI_Component_Reference";
            public const string ImageManipulationTool = "Image_Manipulation_Tool";
            public const string HMIContentLayout = "HMI_Content_Layout";
            public const string InstallingAndSettingUpAUniplayHMIDevice = "Installing_and_setting_up_a_Uniplay_HMI_device";
            public const string HMIAlarmsEditor = "HMI_Alarms_Editor";
            public const string LocalFunctions = "Local_Functions";
        }

        public static class FeatureCodes
        {
            /// <summary>
            /// Integer codes, compiled into callers like the const strings; the two values are
            /// consecutive.
            /// </summary>
            public const int OEM_SECURITY_CODE = 30;
            public const int USER_SECURITY_CODE = 31;
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class Intelligent_DrivesHelpKeyword
        {
            /// <summary>
            /// Shares the "Modify_STARTUP" stem with
            /// MotionPerfect_HelpKeywords.ModifySTARTUPProgram, but the two strings differ.
            /// </summary>
            public const string IntelligentDrives = "Intelligent_Drives";
            public const string ModifySTARTUP = "Modify_STARTUP";
        }

        /// <summary>
        /// Help file base names; MinoLin and HMI have the same text as ProgrammingLanguages.MinoLin
        /// and ProjectItemTag.HMI.
        /// </summary>
        public static class HelpFileConstant
        {
            public const string MotionPerfect = "MotionPerfect";
            public const string MinoLin = "MinoLin";
            public const string CamGen = "CamGen";
            public const string IEC = "IEC";
            public const string HMI = "HMI";
            public const string Vizualization3D = "Vizualization3D";
        }

        /// <summary>
        /// Extensions are stored without a leading dot, so joining one to a base name needs the dot
        /// added by the caller.
        /// </summary>
        public static class HelpFileExtension
        {
            public const string kwl = "kwl";
            public const string tpl = "tpl";
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln. This cannot be shared because they
        /// are a dependency of the help.
        /// </summary>
        public static class MotionPerfect_HelpKeywords
        {
            public const string MCCONFIGEditor = "MC_CONFIG_Editor";
            /// <summary>
            /// Same text as EtherCATHelpKeyword.EtherCATESIImport, and the next line matches
            /// EtherCATECEXTENDEditor, but both are separate literals, so editing one copy does not
            /// update the other.
            /// </summary>
            public const string EtherCATESIImport = "EtherCAT_ESI_Import";
            public const string EtherCATECEXTENDEditor = "EtherCAT_EC_EXTEND_Editor";
            public const string RobotToolRobotDefinition = "Robot_Tool_Robot_Definition";
            public const string ProgramEditor = "Program_Editor";
            public const string FeatureConfiguration = "Feature_Configuration";
            public const string ProjectEncryptionEncryptProject = "Project_Encryption_Encrypt_Project";
            /// <summary>
            /// Written in upper case, unlike the rest of this group, so a case-sensitive comparison
            /// must use this exact form.
            /// </summary>
            public const string ProjectEncryptionGenerationAProjectKey = "PROJECT_ENCRYPTION_GENERATION_A_PROJECT_KEY";
            public const string ProjectEncryptionValidationKeys = "Project_Encryption_Validation_Keys";
            public const string ProjectEncryptionStoringAUserSecutirtyCode = "Project_Encryption_Storing_a_User_Secutirty_Code";
            public const string ProjectEncryption = "Project_Encryption";
            public const string ModifySTARTUPProgram = "Modify_STARTUP_program";
            public const string CreatingANewProject = "Creating_a_New_Project";
            public const string BackupManager = "Backup_Manager";
            public const string ProjectTemplates = "Project_Templates";
            public const string TemplateManager = "Template_Manager";
            public const string TemplateCreation = "Template_Creation";
            public const string ConnectionDialog = "Connection_Dialog";
            public const string SimulatorManager = "Simulator_Manager";
            public const string CommunicationsSetup = "Communications_Setup";
            public const string MemoryCardManager = "Memory_Card_Manager";
            public const string LoadSystemFirmware = "Load_System_Firmware";
            public const string ProjectCheck = "Project_Check";
            public const string LockUnlockController = "Lock_Unlock_Controller";
            public const string Packages = "Packages";
            public const string Programs = "Programs";
            public const string NewProgram = "New_Program";
            public const string RecentWork = "Recent_Work";
            public const string Options = "Options";
            public const string OptionsAxisParametersTool = "Options_Axis_Parameters_Tool";
            public const string OptionsDiagnostics = "Options_Diagnostics";
            public const string OptionsGeneral3DRepresentation = "Options_General_3D_Representation";
            public const string OptionsGeneralMiscellaneous = "Options_General_Miscellaneous";
            public const string OptionsGeneralRefreshRates = "Options_General_Refresh_Rates";
            public const string OptionsGeneralStartup = "Options_General_Startup";
            public const string OptionsGeneral = "Options_General";
            public const string OptionsHMIDesignerFontsandColours = "Options_HMI_Designer_Fonts_and_Colours";
            public const string OptionsHMIDesignerGeneral = "Options_HMI_Designer_General";
            public const string OptionsHMIDesigner = "Options_HMI_Designer";
            public const string OptionsIEC61131_3EditingFontsandColours = "Options_IEC61131_3_Editing_Fonts_and_Colours";
            public const string OptionsIEC61131_3EditingGeneral = "Options_IEC61131_3_Editing_General";
            public const string OptionsIEC61131_3Editing = "Options_IEC61131_3_Editing";
            public const string OptionsLanguage = "Options_Language";
            public const string OptionsOscilloscope = "Options_Oscilloscope";
            public const string OptionsPluginConfiguration = "Options_Plug_in_Configuration";
            public const string OptionsProgramEditorFontsandColours = "Options_Program_Editor_Fonts_and_Colours";
            public const string OptionsProgramEditorGeneral = "Options_Program_Editor_General";
            public const string OptionsProgramEditor = "Options_Program_Editor";
            public const string OptionsProject = "Options_Project";
            public const string OptionsRobotTool = "Options_Robot_Tool";
            public const string OptionsTerminal = "Options_Terminal";
            public const string SolutionManager = "Solution_Manager";
            public const string OscilloscopeSettings = "Oscilloscope_Settings";
            /// <summary>
            /// Identifier and value differ: RecipeEditor maps to "Recipe_Support", and AlarmEditor
            /// on the next line maps to "Alarm_Support".
            /// </summary>
            public const string RecipeEditor = "Recipe_Support";
            public const string AlarmEditor = "Alarm_Support";
        }

        /// <summary>
        /// note - help keyword constants must be kept in sync with those in BellaDexHelp.sln.
        /// </summary>
        public static class MotionPerfectTools_HelpKeywords
        {
            /// <summary>
            /// Keywords for the tool windows, each a literal const string.
            /// </summary>
            public const string Tools = "Tools";
            public const string Terminal = "Terminal";
            public const string VRViewer = "VR_Viewer";
            public const string TableViewer = "Table_Viewer";
            public const string WatchVariables = "Watch_Variables";
            public const string Oscilloscope = "Oscilloscope";
            public const string JogAxes = "Jog_Axes";
            public const string AxisParameters = "Axis_Parameters";
            public const string AnalogueIOViewer = "Analogue_I_O_Viewer";
            public const string DigitalIOViewer = "Digital_I_O_Viewer";
            public const string RobotJogTool = "Robot_Jog_Tool";
            public const string RobotTool = "Robot_Tool";
            public const string ControllerTree = "Controller_Tree";
            public const string ProjectTree = "Project_Tree";
            public const string OutputWindow = "Output_Window";
            public const string GoToWindow = "Go_To_Window";
            public const string ControllerTools = "Controller_Tools";
            public const string Diagnostics = "Diagnostics";
            public const string DirectoryViewer = "Directory_Viewer";
            public const string ProcessViewer = "Process_Viewer";
            public const string DateAndTime = "Date_and_Time";
        }

        /// <summary>
        /// Tool control identifiers, each carrying a "tool_" prefix.
        /// </summary>
        public static class ToolNames
        {
            public const string ToolBox = "tool_ToolBoxControl";
            public const string Breakpoints = "tool_BreakpointsControl";
            public const string Output = "tool_OutputWindow";
            /// <summary>
            /// Watch1 has no numeric suffix, while Watch2 to Watch4 add "_2" to "_4" after the same
            /// base text.
            /// </summary>
            public const string Watch1 = "tool_WatchVariablesControl";
            public const string Watch2 = "tool_WatchVariablesControl_2";
            public const string Watch3 = "tool_WatchVariablesControl_3";
            public const string Watch4 = "tool_WatchVariablesControl_4";
            public const string Visualizer3D = "tool_Visualization3DToolControl";
            public const string CompileCheck = "tool_CompileCheckControl";
            public const string ControllerTreeView = "tool_ControllerTreeControl";
            public const string ProjectTreeView = "tool_ProjectTreeControl";
            public const string RobotTreeView = "tool_RobotTreeControl";
            public const string ExternalDevices = "tool_RemoteDeviceTreeControl";
            public const string GlobalVariablesEditor = "tool_GlobalVariablesEditorControl";
            public const string DataTypesEditor = "tool_DataTypesEditorControl";
            public const string UnifiedAPIAccessEditor = "tool_UnifiedAPIAccessConfigurationControl";
            public const string GlobalDataTypesEditorControl = "tool_GlobalDataTypesEditorControl";
            public const string VRViewerControl = "tool_VRViewerControl";
            public const string TableViewerControl = "tool_TableViewerControl";
        }

        /// <summary>
        /// Single capability name; its text matches the suffix of
        /// DeviceStatePropertiesId.HasExternalPSU but is a separate string.
        /// </summary>
        public static class DeviceCapability
        {
            public const string ExternalPSU = "ExternalPSU";
        }

        /// <summary>
        /// Group keys for device properties; EncoderInfo is the one whose value ("Encoder") differs
        /// from its identifier.
        /// </summary>
        public static class DevicePropertyGroups
        {
            public const string CommsInfo = "CommsInfo";
            public const string DeviceInfo = "DeviceInfo";
            public const string ProfileInfo = "ProfileInfo";
            public const string DeviceState = "DeviceState";
            public const string EncoderInfo = "Encoder";
        }

        /// <summary>
        /// Identifiers for device state properties, each value spelled the same as its constant
        /// name.
        /// </summary>
        public static class DeviceStatePropertiesId
        {
            public const string NeedRestart = "NeedRestart";
            public const string ErrorInfo = "ErrorInfo";
            public const string IsHighAuthority = "IsHighAuthority";
            public const string IsSON = "IsSON";
            public const string HasAlarm = "HasAlarm";
            public const string IsRestoringParameters = "IsRestoringParameters";
            public const string IsConnected = "IsConnected";
            public const string IsBootstrap = "IsBootstrap";
            public const string HasExternalPSU = "HasExternalPSU";
        }

        /// <summary>
        /// The single-entry groups from here to ToolActions each hold one name as a const string.
        /// </summary>
        public static class DeviceParameters
        {
            public const string ParameterEditorFactory = "ParameterEditorFactory";
        }

        public static class DeviceProfileProperties
        {
            public const string ProfileGenerator = "ProfileGenerator";
        }

        /// <summary>
        /// Device property identifiers whose values match their constant names.
        /// </summary>
        public static class DeviceProperties
        {
            public const string SerialNo = "SerialNo";
            public const string SoftwareVersion = "SoftwareVersion";
            public const string HardwareVersion = "HardwareVersion";
            public const string FpgaVersion = "FpgaVersion";
            public const string ModularName = "ModularName";
            public const string VisualIdentification = "VisualIdentification";
        }

        public static class ToolActions
        {
            public const string EnableAfterModal = "EnableAfterModal";
        }

        /// <summary>
        /// The value uses the shared "Intelligent_Drives_" prefix rather than an MSBus-specific
        /// one.
        /// </summary>
        public static class MSBusHelpKeyword
        {
            public const string MSBusDevice = "Intelligent_Drives_MSBus";
        }

        public static class RTEXHelpKeyword
        {
            /// <summary>
            /// Drive and axis keywords differ only by the "Axis" suffix with no separator.
            /// </summary>
            public const string RTEXDrive = "Intelligent_Drives_RTEX";
            public const string RTEXDriveAxis = "Intelligent_Drives_RTEXAxis";
        }

        /// <summary>
        /// Tags are upper case with underscores, except IEC_61131_3 which also holds digits.
        /// </summary>
        public static class ProjectItemTag
        {
            /// <summary>
            /// Value "MINOLIN" differs in case from ProgrammingLanguages.MinoLin and
            /// HelpFileConstant.MinoLin ("MinoLin"), so these constants are not interchangeable
            /// under case-sensitive comparison.
            /// </summary>
            public const string MinoLin = "MINOLIN";
            public const string PACKAGING = "PACKAGING";
            public const string HMI = "HMI";
            public const string IEC_61131_3 = "IEC_61131_3";
            public const string ROBOTICS = "ROBOTICS";
            public const string LIBRARY = "LIBRARY";
            public const string CONFIG = "CONFIG";
            public const string CAM = "CAM";
            public const string FILES = "FILES";
            public const string RECIPE = "RECIPE";
            public const string ALARM = "ALARM";
            public const string REAL_TIME = "REAL_TIME";
            public const string GLOBAL_DATA = "GLOBAL_DATA";
        }

        /// <summary>
        /// Holds both type names and fixed group identifiers.
        /// </summary>
        public static class ItemGroupTypes
        {
            /// <summary>
            /// Same text as PropertyNames.IGroupableItem_Group.
            /// </summary>
            public const string Group = "Group";
            public const string Package = "Package";
            public const string RobotProject = "RobotProject";

            // Group IDs for default group types
            public const string RobotProjectGroupID = "5888AAC2-AA0A-4259-B826-0E99306F148C";

            public const string IecTasksGroupID = "CEFF4899-045A-473D-A3E2-E1E1DC6476E8";

            public const string IecLibrariesGroupID = "EA6AACEC-B96E-4017-B86D-C3F69A76713D";

            public const string GlobalVariablesGroupID = "552E5D4B-8DE5-46F2-824A-6F55D014C0CC";

            public const string GlobalDataTypesGroupID = "05971EA8-378F-4318-9082-A36EE95AF15E";

            public const string UnifiedAPIAccessGroupID = "4AE5F1DC-653A-43BD-A3A0-20041CF7407D";
        }

        /// <summary>
        /// Attached-object names for project-level objects.
        /// </summary>
        public static class ProjectAttachedObjectNames
        {
            /// <summary>
            /// Like the controller's cache name above, these values end in "_Name" while the
            /// identifiers do not.
            /// </summary>
            public const string MINOLIN_LIBRARY_MANAGER = "MinoLinLibraryManager_Name";
            public const string MINOLIN_PROGRAM_MANAGER = "MinoLinProgramManager_Name";
            public const string AUTO_FUNCTIONALITY_MODE = "Auto_Functionality_Mode";
        }

        /// <summary>
        /// Language names used as plain strings.
        /// </summary>
        public static class ProgrammingLanguages
        {
            public const string MinoLin = "MinoLin";
            /// <summary>
            /// Contains spaces and a hyphen, unlike the single-word MinoLin value.
            /// </summary>
            public const string IEC_ST = "IEC 61131-3 ST";
        }
    }

    /// <summary>
    /// Data formats used for drag and drop operations.
    /// </summary>
    public static class DragDropDataFormats
    {
        /// <summary>
        /// Static readonly, so it is read at run time and cannot serve as a compile-time constant.
        /// </summary>
        public static readonly string LocationInfo = "LocationInformation";
    }
}
