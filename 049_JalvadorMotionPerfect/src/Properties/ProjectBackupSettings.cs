namespace Jalvador.MotionPerfect.Properties {
    
    
    /// <summary>
    /// The project backup settings: how many backups of a project are kept, and what a restore
    /// from a backup brings back (the desktop layout, the contents of the items).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class ProjectBackupSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ProjectBackupSettings defaultInstance = ((ProjectBackupSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ProjectBackupSettings())));
        
        public static ProjectBackupSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxProjectBackupCount {
            get {
                return ((int)(this["MaxProjectBackupCount"]));
            }
            set {
                this["MaxProjectBackupCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RestoreFromBackupDesktopLayout {
            get {
                return ((bool)(this["RestoreFromBackupDesktopLayout"]));
            }
            set {
                this["RestoreFromBackupDesktopLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RestoreFromBackupItemsContents {
            get {
                return ((bool)(this["RestoreFromBackupItemsContents"]));
            }
            set {
                this["RestoreFromBackupItemsContents"] = value;
            }
        }
    }
}
