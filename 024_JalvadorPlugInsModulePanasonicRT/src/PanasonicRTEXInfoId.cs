/*
 * Hex identifiers for drive and motor information items such as product names and serial numbers.
 */
namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
	public enum PanasonicRTEXInfoId
	{
		DriveProductName = 0x10120,
		DriveSerialNo= 0x10130,
		DriveFPGAVer= 0x10140,
		MotorProductName= 0x10220,
		MotorSerialNo= 0x10230,

	}
}
