namespace Jalvador.MotionPerfect.Properties {
    
    
    /// <summary>
    /// The terminal's settings (the options page PageSettings_Terminal): its font and the width of
    /// a line in characters.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class TerminalSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static TerminalSettings defaultInstance = ((TerminalSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new TerminalSettings())));
        
        public static TerminalSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The font family; null: the default fixed-pitch font.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string FontFamilyName {
            get {
                return ((string)(this["FontFamilyName"]));
            }
            set {
                this["FontFamilyName"] = value;
            }
        }
        
        /// <summary>
        /// The font size; null while no font family is given.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Nullable<double> FontSize {
            get {
                return ((global::System.Nullable<double>)(this["FontSize"]));
            }
            set {
                this["FontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        public int MaxCharsPerLine {
            get {
                return ((int)(this["MaxCharsPerLine"]));
            }
            set {
                this["MaxCharsPerLine"] = value;
            }
        }
    }
}
