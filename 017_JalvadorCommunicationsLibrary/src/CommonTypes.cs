using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Common number values recurring in API calls.
    /// </summary>
    public struct JalvadorData_t
    {
        /// <summary>
        /// the port to use for Tcp and 'REMOTE' communications
        /// </summary>
        public const int TcpREMOTEPort = 3240;

        /// <summary>
        /// the port to use for Tcp and 'Command Line' communications
        /// </summary>
        public const int TcpMPEPort = 23;
        
        /// <summary>
        /// Baked-in default address for controllers before any change to their IP setup.
        /// </summary>
        public const string TcpDefaultPeerAddress = "192.168.0.250";

        /// <summary>
        /// the port to use for Tcp and 'IEC' communications
        /// </summary>
        public const int TcpIECPort = 41100;
        
        /// <summary>
        /// The port the controller will connect to when using HMI
		/// When using with the software,
		/// by default our Windows software will start a TCP listening server on the
		/// service port which the controller will attempt to connect to. 
        /// </summary>
        public const int TcpHMIPort = 10000;

        /// <summary>
        /// Default IP address for the ADS Simulator.
        /// </summary>
        public const string TcpDefaultSimulatorPeerAddress = "127.0.0.1";

        /// <summary>
        /// the port to use for Terminal File Loader communications
        /// </summary>
        public const int TcpTFLPort = 10001;

        /// <summary>
        /// the port to use to 'connect' to the terminal file loader NP interface to get the APIs (not used for transfer)
        /// </summary>
        public const int TcpTFLNPPort = 3241;
    }

    /// <summary>
    /// Compile-time state and information about the installer (exposed instead of defines because of mixed use in cs/cpp).
    /// </summary>
    public static class EllaRen
    {
        /// <summary>
        /// This string must agree with Major and Minor below, so 5 and 6 give "5.6". Update all
        /// three together.
        /// </summary>
        public const string MPMajorDotMinor = "5.6";
        /// <summary>
        /// These are const, so their values are copied into any assembly that compiles against
        /// them. Those assemblies only pick up a new value when they are rebuilt.
        /// </summary>
        public const int Major = 5; 
        public const int Minor = 6; 
        public const int Build = 1; 
        /// <summary>
        /// This is the same number that appears in SplashBuild. Keep the two in step.
        /// </summary>
        public const int Revision = 31931; 
        /// <summary>
        /// This is a const bool, so the compiler can treat branches on it as constant and may flag
        /// the untaken branch as unreachable.
        /// </summary>
        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";
        public const int BuildYear = 2025;      
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 58;
        /// <summary>
        /// This holds seconds since 1970-01-01 UTC. The local fields BuildYear through BuildMinute
        /// carry no time zone, so use this value when comparing builds.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757591906L;

        /// <summary>
        /// This must equal Major.Minor.Build, so 5, 6 and 1 give "5.6.1".
        /// </summary>
        public const string SplashVersion   = "5.6.1";
        public const string SplashBuild     = "Build 31931";
        /// <summary>
        /// Each feature is followed by a blank line, written as "\n" + "\n" between entries. The
        /// last entry has no trailing newline.
        /// </summary>
        public const string SplashFeatures  = "Advanced LD editor\n"
                                            + "\n"
                                            + "Unicode support in IEC programming\n"
                                            + "\n"
                                            + "Action sub-programs for all IEC languages\n"
                                            + "\n"
                                            + "Global data types and global variables for IEC\n"
                                            + "\n"
                                            + "ST 'execute' block in LD";
        /// <summary>
        /// This is stored with no scheme, as a bare host name.
        /// </summary>
        public const string SplashLink      = "vendor.example";

        /// <summary>
        /// An empty string here means no warning text is available to show.
        /// </summary>
        public const string DevBuildWarning = "";
    }

    /// <summary>
    /// Interface for a performance counter implementation (provider)
    /// </summary>
    /// <remarks>The information held can then be retrieved by an external observer, returning an object containing
    /// a snapshot of information on the performance items.   This snapshot should not be updated, as if
    /// we allow multiple threads in performance counter implementations we then have to extend the ownership issue
    /// to users of the API.
    /// </remarks>

    public interface IPerformanceTracker
    {
        /// <summary>
        /// Turn a tracker ON or OFF.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// The display name for this tracker.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The units for the metric (e.g. "µseconds" or "kBytes")
        /// </summary>
        string Units { get; }

        /// <summary>
        /// The minimum recorded value of the measurement.
        /// </summary>
        double Minimum { get; }

        /// <summary>
        /// The maximum recorded value of the measurement.
        /// </summary>
        double Maximum { get; }

        /// <summary>
        /// The average recorded value of the measurement.
        /// </summary>
        double Average { get; }

        /// <summary>
        /// The last recorded value of the measurement.
        /// </summary>
        double Last { get; }

        /// <summary>
        /// This method should cause a repaint / update of the display associated with this interface.
        /// </summary>
        void RaiseUpdate();

        /// <summary>
        /// Method to clear the ongoing history of algorathms mean etc.
        /// </summary>
        void ClearHistory();
    }

    /// <summary>
    /// registry that allows the TCPIP stack to discover / register performance counters built elsewhere
    /// without requiring heavy dependency between TCPIP Stack and the 'base' performance counters.
    /// </summary>
    /// <remarks>
    /// Performance counters may be registered by any library / component, and then discovered by the tcpip stack, thus breaking the need
    /// for cross dependency between components.
    /// </remarks>
    public interface IPerformanceTrackerRegistry
    {
        /// <summary>
        /// Request registration of the provided performance counter methods
        /// If the item is already registered, the request will be ignored.
        /// </summary>
        void Register(IPerformanceTracker tracker);

        /// <summary>
        /// Request that the specified <see cref="IPerformanceTracker">performance tracker</see> is unregistered with this registry.
        /// </summary>
        void Unregister(IPerformanceTracker tracker);
    }

    /// <summary>
    /// Interface providing the baseline properties that a connection context must implement
    /// to support connection abort / reset.
    /// </summary>
    public interface ICommunicationsContext
    {
        /// <summary>
        /// set to true to abort.
        /// </summary>
        bool Cancel { get; set; }

        /// <summary>
        /// the reasons the current operation ended
        /// </summary>
        CancelReasons CancelReasons { get; }

        /// <summary>
        /// Status / error code structure to provide context / additional error information to user
        /// </summary>
        ErrorContext Error { get; }

        /// <summary>
        /// timeout waiting for the connection poll function
        /// </summary>
        int PollTimeoutMilliSeconds { get; set; }

        /// <summary>
        /// Raised with the context itself as sender, per OnContextCancelEventHandler.
        /// </summary>
        event OnContextCancelEventHandler Cancelled;
    }

    /// <summary>
    /// structure to hold the reasons the operation cancelled
    /// </summary>
    [Flags]
    public enum CancelReasons
    {
        /// <summary>
        /// No reason, operation in progress
        /// </summary>
        None = 0,
        NONE = None,

        /// <summary>
        /// Forced by the user
        /// </summary>
        Forced = 0x01,

        /// <summary>
        /// Timed out
        /// </summary>
        Timeout = 0x02,

        /// <summary>
        /// Cancelled by the application layer (a device going offline or being reconfigured)
        /// </summary>
        Application = 0x04,
    }

    /// <summary>Type of port</summary>
    public enum PortType_t
    {
        /// <summary>No port defined.</summary>
        none,

        /// <summary>
        /// The implicit values run from 1 (rs232) to 5 (ethernetIpv4UdpFins), after none = 0.
        /// Inserting a member here shifts every value after it.
        /// </summary>
        rs232,
        usb,
        pci,
        ethernetIpv4Tcp,
        ethernetIpv4UdpFins,
    }

    /// <summary>port mode describes transmit rate / connection type</summary>
    public enum PortMode_t
    {
        /// <summary>Connection baud rate is unclear, or 'host default' - use only if CHANGE_PORT_STATE is supported</summary>
        normal = 0,

        /// <summary>Port requires downloaded 380-kbaud support</summary>
        slow,

        /// <summary>Port using 1.5-Mbaud at least</summary>
        fast,

        /// <summary>Port mode for download, 4Mbaud* (PCI only)</summary>
        download,

        /// <summary>
        /// This member has the value 4, not 0. PortMode_t.normal is 0, so default(PortMode_t) is
        /// normal and never none.
        /// </summary>
        none,
    }

    /// <summary>
    /// Structure to describe the communications capabilites in the presence of a connection.
    /// </summary>
    [Flags]
    public enum CommunicationsCapability_t
    {
        /// <summary>
        /// Defined as the bitwise complement of none (0), so all is -1 with every bit set,
        /// including bits that have no named member yet. A test such as (caps &amp; all) == all
        /// therefore only holds when caps is also all.
        /// </summary>
        all = ~none,
        /// <summary>
        /// Zero means no capability. Because this is a Flags enum, HasFlag(none) is always true, so
        /// test a value against none by equality.
        /// </summary>
        none = 0,
        mpe = 0x1,
        /// <summary>
        /// Bit 0x2 is not assigned. The named flags are 0x1, 0x4, 0x8 and 0x10, so mpe | memory
        /// gives 0x5.
        /// </summary>
        memory = 0x4,
        text_file_loader = 0x8,
        text_file_loader_np = 0x0010,
    }

    /// <summary>Communication channel identifiers</summary>
    public enum Channel_t
    {
        /// <summary>
        /// The numbered members are 0 and 5 through 9. Casting any other int, such as 3, still
        /// gives a Channel_t, but it matches no named member.
        /// </summary>
        channel0 = 0,

        /// <summary>
        /// The channel used while channel mode is off: everything goes over channel 0.
        /// </summary>
        channelDefault = channel0,

        channel5 = 5,
        channel6 = 6,
        channel7 = 7,
        channel8 = 8,
        channel9 = 9,

        /// <summary>
        /// Negative identifiers are kept apart from the numbered channels. Code that treats a
        /// channel as an index must check for them before using the value.
        /// </summary>
        channelMinus1 = -1,

        /// <summary>
        /// This is another negative identifier, -3; no member here has the value -2.
        /// </summary>
        channelRaw = -3,

        /// <summary>
        /// This sentinel is 99 and not -1, because -1 is already used by channelMinus1. Code must
        /// not treat a negative channel as invalid.
        /// </summary>
        invalid = 99,             
    }

    /// <summary>Information direction for a comms port</summary>
    public enum ChannelDirection_t
    {
        /// <summary>Possible output, Windows to controller</summary>
        PcToController = 0,

        /// <summary>Input, controller to Windows</summary>
        ControllerToPc,

        /// <summary>
        /// This member comes after the two directions, so its value is 2, the count of directions.
        /// It can size an array indexed by ChannelDirection_t. It must stay last, or it will no
        /// longer equal the count.
        /// </summary>
        ChannelDirections,
    }

    /// <summary>File commands supported on a channel</summary>
    public enum ChannelMode_t
    {
        /// <summary>Channel is off</summary>
        off = 0,

        /// <summary>Channel is open in readiness for a RUN command</summary>
        on = 1,

        /// <summary>Channel is in download mode</summary>
        download = 2,
    };

    /// <summary>Storage space basic language sits in</summary>
    public enum ProgramStorage_t
    {
        /// <summary>Save to MP555's on-board storage</summary>
        internalStorage,

        /// <summary>SD card storage</summary>
        sdcardStorage,

        /// <summary>User flash storage</summary>
        USER_FLASH,

        /// <summary>Other names the project side uses for the storages above.</summary>
        DEFAULT = internalStorage,
        Internal = internalStorage,
        PROGRAM_INTERNAL = internalStorage,
        SD_Card = sdcardStorage,
        RamStorage = internalStorage,
        FLASH = USER_FLASH,
        ProgramStorage_FLASH = USER_FLASH,
        ProgramStorage_SD_CARD = sdcardStorage,
        PS_DISK = sdcardStorage,
        /// <summary>The HMI designer's names: the first storage, and the controller's own program memory ("RAM:").</summary>
        MIN_PROGRAM_STORAGE = internalStorage,
        CNC_MEMORY = internalStorage,
        /// <summary>The cam generator's names: its library's default storage and the program RAM its new profiles go to.</summary>
        Global = internalStorage,
        PROGRAM_RAM = internalStorage,
        /// <summary>The IEC plug-in's names: tasks and libraries sit in the controller's own memory.</summary>
        SRAM = internalStorage,
        PS_LOCAL_REMOTE = internalStorage,
        PROG_STORAGE_INTERNAL = internalStorage,
        PROG_STORAGE_SD_CARD = sdcardStorage,

        /// <summary>No storage of its own: the item is embedded or not on the controller.</summary>
        None = -1
    };

    /// <summary>Type of file to download</summary>
    public enum ProgramDownloadType_t
    {
        /// <summary>Remove the program first (default)</summary>
        @remove,

        /// <summary>Remove old program then download new one</summary>
        replace,

        /// <summary>
        /// The IEC plug-in's names for sending a task's source and a library's code: both replace
        /// what the controller holds.
        /// </summary>
        SOURCE = replace,
        PROG_CODE = replace
    };

    /// <summary>Tool orientation axis</summary>
    public enum ToolOrientation
    {
        /// <summary>
        /// The axes start at 1, so default(ToolOrientation) is 0, which matches no named axis.
        /// </summary>
        X = 1,
        Y = 2,
        Z = 3,
    }

    /// <summary>
    /// The second argument gives the cancel state when the event is raised. Handlers receive the
    /// context that raised it.
    /// </summary>
    public delegate void OnContextCancelEventHandler(ICommunicationsContext sender, bool cancel);

    /// <summary>
    /// Simple non-exhaustive mirror of the controller's constant values for program types
    /// </summary>
    public enum ProgramType_t
    {
        /// <summary>Normal unencrypted BASIC</summary>
        basic,

        /// <summary>Encrypted BASIC</summary>
        encryptedBasic,

        /// <summary>G-CODE</summary>
        GCode,

        /// <summary>Simple text based file</summary>
        textFile,

        /// <summary>IEC programs</summary>
        iecProgram,

        /// <summary>FIFO file</summary>
        fifoFile,

        /// <summary>
        /// Values are implicit, so each member's number is its position, counted from 0. Adding or
        /// reordering members changes the numbers of every member after that point.
        /// </summary>
        tempFile,

        project,

        /// <summary>binary file</summary>
        binary,

        /// <summary>
        /// This continues the implicit numbering. project is 7 and binary is 8, so mcConfig is 9.
        /// Append new members just before invalid.
        /// </summary>
        mcConfig,
        iecLibrary,
        hmiDesign,
        basicLibrary,
        encryptedBasicLibrary,
        hmiLibrary,
        tempVolatileFile,
        robot,
        robotBasic,
        tempTextFile,
        robotLibrary,
        robotBasicLibrary,
        recipe,
        alarms,
        realtimeBasicLibrary,
        encryptedRealtimeBasicLibrary,
        encryptedIECProgram,

        /// <summary>Type of file could not determined (never sent by controller?)</summary>
        invalid,

        /// <summary>Types the project side knows that have no number of their own above.</summary>
        STATION,
        BELLADEX,
        Custom,
        Application,
        OLAdvancedApplication,
        MotionRoutine,
        LibraryApplication,
        Profile,
        Trans,
        /// <summary>The EtherCAT network (ENI) I/O table; this build's own value.</summary>
        IO_TBL,

        /// <summary>The IEC runtime's zipped hardware definitions (HWDEF.ZIP); this build's own value.</summary>
        LANGUAGE_HWDEF,
        /// <summary>The cam generator's profile library (.CAM); this build's own value.</summary>
        Cam,

        /// <summary>Other names the project side uses for the types above.</summary>
        Basic = basic,
        PROG_BASIC = basic,
        MotionPerfect = basic,
        PRG_TYPE_CORINA = basic,
        Encrypted_Basic_Binary = encryptedBasic,
        TPROG_FILE_ENCRYPT = encryptedBasic,
        Gcode = GCode,
        Macro_File = textFile,
        IEC_File = iecProgram,
        Config_File = fifoFile,
        Temp_File = tempFile,
        Project_File = project,
        Compiled_Basic_Binary = binary,
        PTYPE_BINARY = binary,
        Variable_Map = mcConfig,
        IEC_Library = iecLibrary,
        ProgramLibIEC = iecLibrary,
        Hmi_File = hmiDesign,
        PART_HMI_PACKAGE = hmiDesign,
        PROG_TYPE_HMI_DESIGN = hmiDesign,
        PT_HMI_DESIGN = hmiDesign,
        Basic_Lib = basicLibrary,
        ProgramBasicLibrary = basicLibrary,
        PRG_TYPE_PLC = basicLibrary,
        Encrypted_Basic_Lib = encryptedBasicLibrary,
        ProgramBasicProtectedBasicLibrary = encryptedBasicLibrary,
        Hmi_Lib = hmiLibrary,
        PART_HMI_LIBRARY = hmiLibrary,
        PROG_TYPE_HMI_LIB = hmiLibrary,
        ProgramHmiLibrary = hmiLibrary,
        Core_File = tempVolatileFile,
        Robot_Basic = robot,
        ProgramRobotRobotProgramPlain = robot,
        Robot_Script = robotBasic,
        ProgramRobotRobotProgramEncrypted = robotBasic,
        Robot_Program = tempTextFile,
        Robot_Lib = robotLibrary,
        ProgramRobotLibrartyPlain = robotLibrary,
        Robot_Script_Lib = robotBasicLibrary,
        ProgramRobotLibrartyEncrypted = robotBasicLibrary,
        Recipe_File = recipe,
        ProgramRecipeData = recipe,
        Alarm_File = alarms,
        RtLib = realtimeBasicLibrary,
        ProgramLibRealTime = realtimeBasicLibrary,
        Encrypted_Rt_Lib = encryptedRealtimeBasicLibrary,
        ProgramRealTimeKernelLibrary = encryptedRealtimeBasicLibrary,
        Encrypted_Iec_File = encryptedIECProgram,
        ProgramIECApplicationProtectedTask = encryptedIECProgram,
        Error_Type = invalid,
        UnknownProgram = invalid,
        /// <summary>The IEC plug-in's names for an IEC task, an IEC library and an encrypted task.</summary>
        PGM_IEC_PGM = iecProgram,
        PROG_IEC = iecProgram,
        VS_TASK = iecProgram,
        Task = iecProgram,
        IEC_LIBRARY = iecLibrary,
        PGM_IEC_PGM_ENCRYPTED = encryptedIECProgram,
        PROG_ENCRYPTED_IEC = encryptedIECProgram
    }


    ///<summary>Jalvador Command Error Codes MP4 series</summary>
    /// @ingroup context
    public enum CommonErrorCodes
    {
        /// @ingroup context
        CommandNotRecognized = 1,

        /// @ingroup context
        InvalidTransferType = 2,

        /// @ingroup context
        ErrorProgrammingFlash = 3,

        /// @ingroup context
        OperandExpected = 4,

        /// @ingroup context
        AssignmentExpected = 5,

        /// @ingroup context
        QuotesExpected = 6,

        /// @ingroup context
        StackOverflow = 7,

        /// @ingroup context
        TooManyVariables = 8,

        /// @ingroup context
        DivideByZero = 9,

        /// @ingroup context
        ExtraCharsAtEndOfLine = 10,

        /// @ingroup context
        ClosingSquareBracketExpectedIn_PRINT = 11,

        /// @ingroup context
        CannotModifySpecialProgram = 12,

        /// @ingroup context
        THEN_ExpectedIn_IF_ELSEIF = 13,

        /// @ingroup context
        ErrorErasingFlash = 14,

        /// @ingroup context
        StartOfExpressionExpected = 15,

        /// @ingroup context
        ClosingBracketExpected = 16,

        /// @ingroup context
        CommaExpected = 17,

        /// @ingroup context
        CommandLineBrokenBy_ESC = 18,

        /// @ingroup context
        ParameterOutOfRange = 19,

        /// @ingroup context
        NoProcessAvailable = 20,

        /// @ingroup context
        ValueIsReadOnly = 21,

        /// @ingroup context
        ModifierNoAllowed = 22,

        /// @ingroup context
        RemoteAxisInUse = 23,

        /// @ingroup context
        CommandIsCommandLineOnly = 24,

        /// @ingroup context
        CommandIsRuntimeOnly = 25,

        /// @ingroup context
        LABEL_Expected = 26,

        /// @ingroup context
        ProgramNotFound = 27,

        /// @ingroup context
        DuplicateIdentifier = 28,

        /// @ingroup context
        ProgramIsLocked = 29,

        /// @ingroup context
        ProgramRunning = 30,

        /// @ingroup context
        ProgramStopped = 31,

        /// @ingroup context
        CannotSelectProgram = 32,

        /// @ingroup context
        NoProgramSelected = 33,

        /// @ingroup context
        NoMoreProgramsAvailable = 34,

        /// @ingroup context
        OutOfMemory = 35,

        /// @ingroup context
        NoCodeAvailableForProgram = 36,

        /// @ingroup context
        CommandOutOfContext = 37,

        /// @ingroup context
        TooManyNestedStructures = 38,

        /// @ingroup context
        StructureNesting = 39,

        /// @ingroup context
        ELSE_ELSEIF_ENDIF_WithoutPrevious_IF = 40,

        /// @ingroup context
        WEND_WithoutPrevious_WHILE = 41,

        /// @ingroup context
        UNTIL_WithoutPrevious_REPEAT = 42,

        /// @ingroup context
        IdentifierExpected = 43,

        /// @ingroup context
        TO_ExpectedAfter_FOR = 44,

        /// @ingroup context
        TooManyNested_FOR_NEXT = 45,

        /// @ingroup context
        NEXT_Without_FOR = 46,

        /// @ingroup context
        UNTIL_IDLE_ExpectedAfter_WAIT = 47,

        /// @ingroup context
        GOTO_GOSUB_Expected = 48,

        /// @ingroup context
        TooManyNested_GOSUB = 49,

        /// @ingroup context
        RETURN_Without_GOSUB = 50,

        /// @ingroup context
        LABEL_MustBeAtStartOfLine = 51,

        /// @ingroup context
        CannotNestOneLine_IF = 52,

        /// @ingroup context
        LABEL_NotFound = 53,

        /// @ingroup context
        LINE_NUMBER_CannotHaveDecimalPoint = 54,

        /// @ingroup context
        CannotHaveMultipleInstancesOf_REMOTE = 55,

        /// @ingroup context
        InvalidUseOfDollarSign = 56,

        /// @ingroup context
        VR_X_Expected = 57,

        /// @ingroup context
        ProgramAlreadyExists = 58,

        /// @ingroup context
        ProcessAlreadySelected = 59,

        /// @ingroup context
        DuplicateAxesNotPermitted = 60,

        /// @ingroup context
        PLC_TypeIsInvalid = 61,

        /// @ingroup context
        EvaluationError = 62,

        /// @ingroup context
        ReservedKeywordNotAvailable = 63,

        /// @ingroup context
        VARIABLE_NotFound = 64,

        /// @ingroup context
        TableIndexRange = 65,

        /// @ingroup context
        FeaturesEnabledDoNotAllow_ATYPE_Change = 66,

        /// @ingroup context
        InvalidLineNumber = 67,

        /// @ingroup context
        StringTooLong = 68,

        /// @ingroup context
        ScopePeriodShouldExceedNuberOf_AIN = 69,

        /// @ingroup context
        IncorrectValue = 70,

        /// @ingroup context
        InvalidIOChannel = 71,

        /// @ingroup context
        ValueCannotBeSet_Use_CLEAR_PARAMS = 72,

        /// @ingroup context
        DirectoryLocked = 73,

        /// @ingroup context
        DirectoryAlreadyLocked = 74,

        /// @ingroup context
        ProgramNotRunningOnThisProcess = 75,

        /// @ingroup context
        ProgramNotRunning = 76,

        /// @ingroup context
        ProgramNotPausedOnThisProcess = 77,

        /// @ingroup context
        ProgramNotPaused = 78,

        /// @ingroup context
        CommandNotAllowedWhenRunningMP = 79,

        /// @ingroup context
        InvalidDirectoryStructure = 80,

        /// @ingroup context
        DirectoryIs_LOCKED = 81,

        /// @ingroup context
        CannotEditProgram = 82,

        /// @ingroup context
        TooManyNested_OPERANDS = 83,

        /// @ingroup context
        CannotResetWhenDriveServoOn = 84,

        /// @ingroup context
        BlankFlashStick = 85,

        /// @ingroup context
        FlashStickNotAvailableOnThisController = 86,

        /// @ingroup context
        SlaveError = 87,

        /// @ingroup context
        MasterError = 88,

        /// @ingroup context
        NetworkTimeout = 89,

        /// @ingroup context
        NetworkProtocolError = 90,

        /// @ingroup context
        GlobalDefinitionIsDifferent = 91,

        /// @ingroup context
        InvalidProgramName = 92,

        /// @ingroup context
        ProgramCorrupt = 93,

        /// @ingroup context
        MoreThanOneProgramRunningWhenTrying_GLOBAL_CONSTANT = 94,

        /// @ingroup context
        ProgramEncrypted = 95,

        /// @ingroup context
        Icorrect_BASIC_TOKEN_Definition = 96,

        /// @ingroup context
        OpeningBracketExpected = 97,

        /// @ingroup context
        NumberExpected = 98,

        /// @ingroup context
        AS_Expected = 99,

        /// @ingroup context
        STRING_VECTOR_ARRAY_Expected = 100,

        /// @ingroup context
        StringExpected = 101,

        /// @ingroup context
        DownloadAbortTimeout = 102,

        /// @ingroup context
        CannotSpecifyProgramType = 103,

        /// @ingroup context
        Invalid_COFF_ImageFile = 104,

        /// @ingroup context
        VariableDefinedOutside_INCLUDE = 105,

        /// @ingroup context
        CommandNotAllowedWithin_INCLUDE = 106,

        /// @ingroup context
        SerialNumberMustBe_minusOne = 107,

        /// @ingroup context
        InconsistentAppendBlock = 108,

        /// @ingroup context
        InvalidRange = 109,

        /// @ingroup context
        TooManyItemsForBlock = 110,

        /// @ingroup context
        Invalid_MSPHERICAL_Input = 111,

        /// @ingroup context
        TooManyLabels = 112,

        /// @ingroup context
        SymbolTableLocked = 113,

        /// @ingroup context
        IncorrectSymbolType = 114,

        /// @ingroup context
        VariablesNotPermittedOnCommandLine = 115,

        /// @ingroup context
        InvalidProgramType = 116,

        /// @ingroup context
        ParameterExpected = 117,

        /// @ingroup context
        FirmwareError_DeviceInUse = 118,

        /// @ingroup context
        DeviceError_TimeoutWaiting = 119,

        /// @ingroup context
        DeviceError_CommandNotSupported = 120,

        /// @ingroup context
        DeviceError_CRC_Error = 121,

        /// @ingroup context
        DeviceError_WriteError = 122,

        /// @ingroup context
        DeviceError_InvalidResponse = 123,

        /// @ingroup context
        FirmwareError_ReferencedDataOutsideCurrentBlock = 124,

        /// @ingroup context
        DiskError_Invalid_MBR = 125,

        /// @ingroup context
        DiskError_BootSector = 126,

        /// @ingroup context
        DiskError_Invalid_Sector_Cluster_Reference = 127,

        /// @ingroup context
        FileError_DiskFull = 128,

        /// @ingroup context
        FileError_FileNotFound = 129,

        /// @ingroup context
        FileError_FilenameExists = 130,

        /// @ingroup context
        FileError_InvalidFilename = 131,

        /// @ingroup context
        FileError_DirectoryFull = 132,

        /// @ingroup context
        CommandOnlyAllowedWhenRunningMP = 133,

        /// @ingroup context
        HashSymbolExpected = 134,

        /// @ingroup context
        FOR_Expected = 135,

        /// @ingroup context
        INPUT_OUTPUT_APPEND_FIFO_READ_FIFO_WRITE_Expected = 136,

        /// @ingroup context
        FileNotOpen = 137,

        /// @ingroup context
        EndOfFile = 138,

        /// @ingroup context
        FileAlreadyOpen = 139,

        /// @ingroup context
        InvalidStorageArea = 140,

        /// @ingroup context
        InvalidFloatingPointOperation = 141,

        /// @ingroup context
        InvalidSystemCode_WrongController = 142,

        /// @ingroup context
        IEC_Error_InvalidVariableAccess = 143,

        /// @ingroup context
        NumericalError_NAN_Used = 144,

        /// @ingroup context
        NumericalError_InfinityUsed = 145,

        /// @ingroup context
        NumericalError_SubnormalValueUsed = 146,

        /// @ingroup context
        MAC_EPROM_Locked = 147,

        /// @ingroup context
        InvalidMixOfDataTypes = 148,

        /// @ingroup context
        InvalidSetupConfigurationCommand = 149,

        /// @ingroup context
        MC_CONFIGChanged = 168,

        /// @ingroup context
        AttemptFailed1 = 183,

        /// @ingroup context
        AttemptFailed2 = 184,

        /// @ingroup context
        AttemptsExceeded = 185,
    }

    /// <summary>return a delegate that routes the byte[] to a port
    ///</summary>
    public delegate int MpeReceiveChannelDispatcher(Channel_t channel, char[] buffer, int offset, int length);
}
