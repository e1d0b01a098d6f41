namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// Lists the I/O lines that robot definitions use.
	/// </summary>
	public interface IIOInUseEnumerable
	{
		void EnumIoInUse(EnumIoHandlerDelegate handler, bool rps2Enabled);
	}
}
