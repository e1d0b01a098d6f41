/*
 * Extension method that maps the communications library's HMI platform value onto the TGDLib
 * platform enum.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
    public static class PlatformEnumBridge
    {
        public static Jalvador.TGDLib.Platform ToHmiEnum(this Jalvador.CommunicationsLibrary.HMI_SERVER.HmiPlatform value)
        {
            if (value == Jalvador.CommunicationsLibrary.HMI_SERVER.HmiPlatform.DesktopPC)
            {
                return Jalvador.TGDLib.Platform.WindowsDesktop;

            }

            // Every value other than DesktopPC maps to LowLevelDevice.
            return TGDLib.Platform.LowLevelDevice;
        }
    }
}
