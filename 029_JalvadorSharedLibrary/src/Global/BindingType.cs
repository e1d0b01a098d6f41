namespace Jalvador.SharedLibrary.Global
{
	public enum BindingType
	{
		/// <summary>
		/// None is 0. The numbers in the trailing comments are binding codes, not the enum values.
		/// </summary>
		None,
		AnalogInput,							//	0000: AIN
		AnalogOutput,							//	0001: AOUT
		DigitalInput,							//	0100: DIN
		DigitalOutput,							//	0101: DOUT
		DigitalOutputReadout,					//	0141: DOUTRD
		Table,									//	0006: tbl
		Table_Auto,								//	0207: tbl_auto
		TABLE_BIT,								//	0108: tbl.b
		VR,										//	0009: r
		VR_AUTO,								//	0211: r_auto
		VR_BIT,									//	0112: r.b
		Global,									//	2013: gvar		Global VR
		Unknown,
		// the global data view's binding kinds (axis, DAC, system, UART, TIO, program, cam, CAN,
		// coordinate system, IEC and user variables); nothing gives their binding codes
		Axis,									// this build's own value
		DAC,									// this build's own value
		System,									// this build's own value
		UART,									// this build's own value
		TIO,									// this build's own value
		Program,								// this build's own value
		Cam,									// this build's own value
		CAN,									// this build's own value
		CoordinateSystem,						// this build's own value
		User,									// this build's own value
		// The IEC plug-in's binding types; nothing gives their numbers (this build's own values):
		// the controller's other memory areas, retained VR and TABLE data, a type that cannot be
		// bound, a binding not yet made, a binding inside the IEC runtime, the digital image map,
		// the direct mapping table and the other binding services.
		AW,							// this build's own value
		TacMem,						// this build's own value
		EINF,						// this build's own value
		MRM,						// this build's own value
		DM,							// this build's own value
		Profile,					// this build's own value
		RETAIN_VR,					// this build's own value
		RETAINDATA,					// this build's own value
		UNSUPPORTED,				// this build's own value
		UNINITIALIZED,				// this build's own value
		IEC,						// this build's own value
		IEC_DBinding,				// this build's own value
		IEC_Mapping,				// this build's own value
		IEC_BindingServices,		// this build's own value
		// a variable the unified API may access (the IEC variables editor's flag; this build's own value)
		UnifiedAPIAccess,			// this build's own value
		// the global data view's other binding kinds: persistent (retained) data, the unified API's
		// area, a COM port, a direct and a coordinated binding (this build's own values)
		PersistentData,				// this build's own value
		Unified,					// this build's own value
		ComPort,					// this build's own value
		Direct,						// this build's own value
		Coordinated,				// this build's own value
		NoBinding = None,
		/// <summary>
		/// The IEC plug-in's names for the types above: the VR area is the virtual memory and takes
		/// the fieldbus shared memory, the table of values is TABLE, an automatic binding goes to
		/// the TABLE (to VR when retained), a normal binding is a plain global.
		/// </summary>
		NONE = None,
		UNKNOWN = Unknown,
		TABLE = Table,
		T_TABLE = Table,
		TableOfValue = Table,
		AutoTableOfValue = Table_Auto,
		AUTO = Table_Auto,
		AUTO_RETAIN = VR_AUTO,
		VirtualMemory = VR,
		Virtual_Memory = VR,
		Fieldbus = VR,
		AutoFieldbus = VR_AUTO,
		GLOBAL = Global,
		BIND_GLOBAL = Global,
		Normal = Global,
		Digital_Input_Data = DigitalInput,
		Digital_Output_Data = DigitalOutput,
		Analogue_Input_Data = AnalogInput,
		Analogue_output_Data = AnalogOutput,
		DigitalImageMap = IEC_DBinding,
		DirectMap = IEC_Mapping,
		// the IEC variables editor's names: retained variables live in the retained data area,
		// marshalled variables in the TABLE (the editor's TableBindingManager)
		Retain = RETAINDATA,
		// the global data view's name for the retained VR area
		RETAIN = RETAIN_VR,
		Marshalling = Table
	}
}
