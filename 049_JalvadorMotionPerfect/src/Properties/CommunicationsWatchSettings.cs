namespace Jalvador.MotionPerfect.Properties {
    
    
    /// <summary>
    /// The colours of the communications watch's plots (CommunicationsWatchDisplay's view
    /// settings): the canvas, the plot area, the grid lines and one colour per data index 0..3
    /// (the curves' DisplayColorName "CommunicationsData_N_Color").
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class CommunicationsWatchSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static CommunicationsWatchSettings defaultInstance = ((CommunicationsWatchSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new CommunicationsWatchSettings())));
        
        public static CommunicationsWatchSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("236, 233, 216")]
        public global::System.Drawing.Color CanvasBackgroundColor {
            get {
                return ((global::System.Drawing.Color)(this["CanvasBackgroundColor"]));
            }
            set {
                this["CanvasBackgroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WhiteSmoke")]
        public global::System.Drawing.Color PlotBackgroundColor {
            get {
                return ((global::System.Drawing.Color)(this["PlotBackgroundColor"]));
            }
            set {
                this["PlotBackgroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200, 200, 200")]
        public global::System.Drawing.Color GridLinesForegroundColor {
            get {
                return ((global::System.Drawing.Color)(this["GridLinesForegroundColor"]));
            }
            set {
                this["GridLinesForegroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color CommunicationsData_0_Color {
            get {
                return ((global::System.Drawing.Color)(this["CommunicationsData_0_Color"]));
            }
            set {
                this["CommunicationsData_0_Color"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color CommunicationsData_1_Color {
            get {
                return ((global::System.Drawing.Color)(this["CommunicationsData_1_Color"]));
            }
            set {
                this["CommunicationsData_1_Color"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public global::System.Drawing.Color CommunicationsData_2_Color {
            get {
                return ((global::System.Drawing.Color)(this["CommunicationsData_2_Color"]));
            }
            set {
                this["CommunicationsData_2_Color"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color CommunicationsData_3_Color {
            get {
                return ((global::System.Drawing.Color)(this["CommunicationsData_3_Color"]));
            }
            set {
                this["CommunicationsData_3_Color"] = value;
            }
        }
        
        /// <summary>
        /// The colour stored under colorName; Transparent for a name that is no setting here (an
        /// empty name, for instance).
        /// </summary>
        public static global::System.Drawing.Color GetColor(string colorName) {
            try {
                return ((global::System.Drawing.Color)(Default[colorName]));
            }
            catch (global::System.Exception) {
                return global::System.Drawing.Color.Transparent;
            }
        }
    }
}
