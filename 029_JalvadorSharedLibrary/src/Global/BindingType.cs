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
		NoBinding = None
	}
}
