 // KnownModuleIDs.cs
namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Module ID for different comms boards
	/// </summary>
	public enum KnownModuleIDs
	{
		/// <summary>
		/// Zero means that no module is fitted. Every other value identifies a comms board type
		/// reported by the controller.
		/// </summary>
		eNoCommsBoard = 0,      //	No module fitted!!!
		eCANComms = 20,         //	20: CAN IO Comms Board Present
		eUSBComms = 21,         //	21: USB Comms Board Present
		eSLMComms = 22,         //	22: SLM Comms Board Present
		eProfiBusComms = 23,    //	23: Profibus IO Comms Board Present
		eSercosComms = 24,      //	24: Sercos Comms Board Present
		eEthernetComms = 25,    //	25: Ethernet Comms Board Present
		eDAC4Comms = 26,        //	26: DAC4 Comms Board Present
		eDAC8Comms = 27,        //	27: DAC8 Comms Board Present
		eAnalogue8Comms = 28,   //	28: Analogue8 Comms Board Present
		/// <summary>
		/// The numeric values match the module codes reported by the controller. Never renumber
		/// existing members, only add new ones.
		/// </summary>
		eEnhancedCANComms=29,   //	29: Enhanced CAN Comms Board Present - 8 Channels of High Speed Differential IO
		eEthernetIPComms = 30,  //	30: Generic Ethernet IP Comms Board Present
		eMCXMechatrolink16Comms = 31, //  31: MCX Mechatrolink 16 Comms Board Present
		eMCXSercosComms = 32,   //  32: MCX Sercos Comms Board Present
		eMCXFlexAxisComms = 33, //  33: MCX FlexAxis Comms Board Present
		eMCXProfibusComms = 34, //  34: MCX Profibus Comms Board Present
		eMCXDeviceNetComms = 35, //  35: MCX Device Net Comms Board Present
		eMCXMechatrolink4Comms = 36, //  36: MCX Mechatrolink 4 Comms Board Present
		ePanasonicRTEXComms = 37,//  37: Panasonic RTEX Comms Board Present
		eMCXCANopenComms = 38,  //	38: MCX CANopen ComBoard Present
		eInternalAxisComms=39,	//	39: Internal Axis ComBoard Present
		eFlexAxis4Comms=40,	    //	40: Flexaxis 4 ComBoard Present
		eFlexAxis8Comms=41,	    //	41: Flexaxis 8 ComBoard Present
		eEtherCATComms=42,	    //	42: EtherCAT ComBoard Present
    /// <summary>
    /// This is a second identifier for an SLM board, separate from eSLMComms at 22. Code that
    /// checks for SLM boards may need to test both values.
    /// </summary>
    eSLMComms2=43,        //	43: SLM ComBoard Present 
		eFlexSSI8Comms=44,	  //	44: FlexSSI8 ComBoard Present
		eFlexAxis16Comms=45,	  //	45: FlexAxis16 ComBoard Present
    /// <summary>
    /// Values 46 to 48 are reserved placeholders. They keep the numbering continuous so that cast
    /// values stay defined.
    /// </summary>
    eUnallocatedComms46     = 46,   //  46: Unallocated ComBoard Present
    eUnallocatedComms47     = 47,   //  47: Unallocated ComBoard Present
    eUnallocatedComms48     = 48,   //  48: Unallocated ComBoard Present
		/// <summary>
		/// Value 49 sits between reserved placeholders. Keep it at this number.
		/// </summary>
		ePSwitch48Comms=49,
    /// <summary>
    /// Values 50 to 55 and 57 to 61 are reserved placeholders.
    /// </summary>
    eUnallocatedComms50     = 50,   //  50: Unallocated ComBoard Present
    eUnallocatedComms51     = 51,   //  51: Unallocated ComBoard Present
    eUnallocatedComms52     = 52,   //  52: Unallocated ComBoard Present
    eUnallocatedComms53     = 53,   //  53: Unallocated ComBoard Present
    eUnallocatedComms54     = 54,   //  54: Unallocated ComBoard Present
    eUnallocatedComms55     = 55,   //  55: Unallocated ComBoard Present
    /// <summary>
    /// Value 56 is the MS bus module code.
    /// </summary>
    eMSBusComms=56,
    eUnallocatedComms57     = 57,   //  57: Unallocated ComBoard Present 
    eUnallocatedComms58     = 58,   //  58: Unallocated ComBoard Present
    eUnallocatedComms59     = 59,   //  59: Unallocated ComBoard Present
    eUnallocatedComms60     = 60,   //  60: Unallocated ComBoard Present
    eUnallocatedComms61     = 61,   //  61: Unallocated ComBoard Present
		/// <summary>
		/// The AnyBUS module range starts at 62, and 62 itself means that the AnyBUS slot is empty.
		/// </summary>
		eAnyBUSModuleEmpty=62,
		eAnyBUSModuleRS232=63,
		eAnyBUSModuleRS422=64,
		eAnyBUSModuleUSB=65,
		eAnyBUSModuleEthernetIP=66,
		eAnyBUSModuleBluetooth=67,	
		eAnyBUSModuleZigbee=68,	
		eAnyBUSModuleWLAN=69,
		eAnyBUSModuleRS485=70,
		eAnyBUSModuleProfibus=71,	
		eAnyBUSModuleCCLink=72,	
		eAnyBUSModuleDeviceNet=73, 
    /// <summary>
    /// Values 74 to 93 are reserved for AnyBUS modules that are not yet defined.
    /// </summary>
    eAnyBUSModule74			= 74,		//	Unspecified future modules.....
		eAnyBUSModule75			= 75,
		eAnyBUSModule76			= 76,
		eAnyBUSModule77			= 77,
		eAnyBUSModule78			= 78,
		eAnyBUSModule79			= 79,
		eAnyBUSModule80			= 80,
		eAnyBUSModule81			= 81,
		eAnyBUSModule82			= 82,
		eAnyBUSModule83			= 83,
		eAnyBUSModule84			= 84,
		eAnyBUSModule85			= 85,
		eAnyBUSModule86			= 86,
		eAnyBUSModule87			= 87,
		eAnyBUSModule88			= 88,
		eAnyBUSModule89			= 89,
		eAnyBUSModule90			= 90, 
		eAnyBUSModule91			= 91, 
		eAnyBUSModule92			= 92, 
		eAnyBUSModule93			= 93, 
		/// <summary>
		/// The comms type EtherCAT drive descriptors register under: their drives hang on the
		/// EtherCAT comms board.
		/// </summary>
		DriveDevice = eEtherCATComms,
		/// <summary>
		/// The EtherCAT module (plug-in) looks drive descriptors up under this name: the same comms type.
		/// </summary>
		ModuleEtherCAT = eEtherCATComms,
		/// <summary>
		/// The EtherCAT axes create their drive extension under this name: the same comms type.
		/// </summary>
		ECAT_EXTEND = eEtherCATComms,
	}

}
