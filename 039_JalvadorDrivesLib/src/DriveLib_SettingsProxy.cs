/*
 * Gives one shared instance of this proxy, and a static accessor that returns the default
 * ElbeNor_ScopeSettings instance typed only as ApplicationSettingsBase.
 */
namespace Jalvador.DrivesLib {
    public class DriveLib_SettingsProxy {
        private static DriveLib_SettingsProxy defaultInstance = new DriveLib_SettingsProxy();

        public static DriveLib_SettingsProxy Default {
            get {
                return defaultInstance;
            }
        }
        
        public static global::System.Configuration.ApplicationSettingsBase ElbeNor_ScopeSettingsInstance {
            get {
                return global::Jalvador.DrivesLib.Properties.ElbeNor_ScopeSettings.Default;
            }
        }
    }
}
