/*
 * Holds the native library name used by the WIC DllImport declarations.
 */
namespace Jalvador.MotionPerfect.SplashScreen.Wic.ComTypes
{
	class MilDllNames
	{
		internal const string WindowsCodecs = "WindowsCodecs.dll";
	}
}
