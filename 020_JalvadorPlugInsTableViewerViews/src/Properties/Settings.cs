namespace Jalvador.PlugIns.TableViewer.Properties {
    
    
    /// <summary>
    ///   The table viewer's user settings: the refresh period, in milliseconds, of its tool windows
    ///   (1000, as every periodically updated tool starts with).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int TableViewerRefresh {
            get {
                return ((int)(this["TableViewerRefresh"]));
            }
            set {
                this["TableViewerRefresh"] = value;
            }
        }
    }
}
