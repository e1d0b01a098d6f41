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
		IEC,									// this build's own value
		User,									// this build's own value
		NoBinding = None
	}
}
