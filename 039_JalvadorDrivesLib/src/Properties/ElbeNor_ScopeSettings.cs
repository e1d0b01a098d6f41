namespace Jalvador.DrivesLib.Properties {

    /// <summary>
    /// The drive scope's user settings: its colours (the canvas, the plot, the grid and cursor labels, one colour per
    /// channel "CH_n_Color"), whether data points and their values are drawn, and which parameters the scope view shows.
    /// </summary>
    public sealed class ElbeNor_ScopeSettings : global::System.Configuration.ApplicationSettingsBase {

        private static ElbeNor_ScopeSettings defaultInstance = ((ElbeNor_ScopeSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ElbeNor_ScopeSettings())));

        public static ElbeNor_ScopeSettings Default {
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
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color DefaultBackgroundColor {
            get {
                return ((global::System.Drawing.Color)(this["DefaultBackgroundColor"]));
            }
            set {
                this["DefaultBackgroundColor"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color DefaultForegroundColor {
            get {
                return ((global::System.Drawing.Color)(this["DefaultForegroundColor"]));
            }
            set {
                this["DefaultForegroundColor"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public global::System.Drawing.Color DefaultSelectedColor {
            get {
                return ((global::System.Drawing.Color)(this["DefaultSelectedColor"]));
            }
            set {
                this["DefaultSelectedColor"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LightGray")]
        public global::System.Drawing.Color GridLinesForegroundColor {
            get {
                return ((global::System.Drawing.Color)(this["GridLinesForegroundColor"]));
            }
            set {
                this["GridLinesForegroundColor"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Magenta")]
        public global::System.Drawing.Color SnapLineForegroundColor {
            get {
                return ((global::System.Drawing.Color)(this["SnapLineForegroundColor"]));
            }
            set {
                this["SnapLineForegroundColor"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color PlotBackgroundColor {
            get {
                return ((global::System.Drawing.Color)(this["PlotBackgroundColor"]));
            }
            set {
                this["PlotBackgroundColor"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color CursorLabelForegroundColor {
            get {
                return ((global::System.Drawing.Color)(this["CursorLabelForegroundColor"]));
            }
            set {
                this["CursorLabelForegroundColor"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public global::System.Drawing.Color CH_0_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_0_Color"]));
            }
            set {
                this["CH_0_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color CH_1_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_1_Color"]));
            }
            set {
                this["CH_1_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color CH_2_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_2_Color"]));
            }
            set {
                this["CH_2_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DarkOrange")]
        public global::System.Drawing.Color CH_3_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_3_Color"]));
            }
            set {
                this["CH_3_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Purple")]
        public global::System.Drawing.Color CH_4_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_4_Color"]));
            }
            set {
                this["CH_4_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Teal")]
        public global::System.Drawing.Color CH_5_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_5_Color"]));
            }
            set {
                this["CH_5_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Brown")]
        public global::System.Drawing.Color CH_6_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_6_Color"]));
            }
            set {
                this["CH_6_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DeepPink")]
        public global::System.Drawing.Color CH_7_Color {
            get {
                return ((global::System.Drawing.Color)(this["CH_7_Color"]));
            }
            set {
                this["CH_7_Color"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DrawPoints {
            get {
                return ((bool)(this["DrawPoints"]));
            }
            set {
                this["DrawPoints"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowValues {
            get {
                return ((bool)(this["ShowValues"]));
            }
            set {
                this["ShowValues"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SnapEnabled {
            get {
                return ((bool)(this["SnapEnabled"]));
            }
            set {
                this["SnapEnabled"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ParametersVisibility {
            get {
                return ((string)(this["ParametersVisibility"]));
            }
            set {
                this["ParametersVisibility"] = value;
            }
        }

        /// <summary>
        /// The colour of that name, transparent for a name the settings do not hold.
        /// </summary>
        public static global::System.Drawing.Color GetColor(string colorName) {
            try {
                return (global::System.Drawing.Color)Default[colorName];
            }
            catch (global::System.Exception) {
                return global::System.Drawing.Color.Transparent;
            }
        }

        public static void SetColor(string colorName, global::System.Drawing.Color color) {
            Default[colorName] = color;
        }

        /// <summary>
        /// The flag of that name, true (shown) for a name the settings do not hold.
        /// </summary>
        public static bool GetVisibility(string propertyName) {
            try {
                return (bool)Default[propertyName];
            }
            catch (global::System.Exception) {
                return true;
            }
        }
    }
}
