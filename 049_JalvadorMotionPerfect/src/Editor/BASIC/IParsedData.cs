/*
 * Exposes parsed data as two VariableRegister views, general variable hits and VR hits.
 */
namespace Jalvador.MotionPerfect.Editor.BASIC
{
	public interface IParsedData
	{
		VariableRegister VariableHits { get; }

		VariableRegister VRHits { get; }
	}
}
