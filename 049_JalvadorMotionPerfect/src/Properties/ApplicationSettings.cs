namespace Jalvador.MotionPerfect.Properties {
    
    
    /// <summary>
    /// The program's own state kept between runs: whether the settings of an earlier version still
    /// have to be imported (SettingsHelper, AppSolution), the solution window's last position, the
    /// last page of the options window and the version whose "what's new" was shown.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class ApplicationSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ApplicationSettings defaultInstance = ((ApplicationSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ApplicationSettings())));
        
        public static ApplicationSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// True until the settings of an earlier version have been looked for (a new version starts
        /// with fresh user settings, so with this default).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SettingsNeedUpgrade {
            get {
                return ((bool)(this["SettingsNeedUpgrade"]));
            }
            set {
                this["SettingsNeedUpgrade"] = value;
            }
        }
        
        /// <summary>
        /// The XML of the solution window's position (WindowPosition.GetXmlSettings); empty before
        /// the first run.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPosition {
            get {
                return ((string)(this["LastPosition"]));
            }
            set {
                this["LastPosition"] = value;
            }
        }
        
        /// <summary>
        /// Full type name of the page the options window showed last.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPageTypeName {
            get {
                return ((string)(this["LastPageTypeName"]));
            }
            set {
                this["LastPageTypeName"] = value;
            }
        }
        
        /// <summary>
        /// The version whose release notes were shown; empty shows them at the next start.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WhatsNewDisplayedForVersion {
            get {
                return ((string)(this["WhatsNewDisplayedForVersion"]));
            }
            set {
                this["WhatsNewDisplayedForVersion"] = value;
            }
        }
    }
}
