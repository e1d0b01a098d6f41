#pragma warning disable 1591

namespace Jalvador.ProfilesLib.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    public sealed class ViewSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ViewSettings defaultInstance = ((ViewSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ViewSettings())));
        
        private bool _isResetting = false;
        
        public ViewSettings() {
        }
        
        public static ViewSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color PositionCurveColor {
            get {
                return ((global::System.Drawing.Color)(this["PositionCurveColor"]));
            }
            set {
                this["PositionCurveColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color SpeedCurveColor {
            get {
                return ((global::System.Drawing.Color)(this["SpeedCurveColor"]));
            }
            set {
                this["SpeedCurveColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public global::System.Drawing.Color AccelerationCurveColor {
            get {
                return ((global::System.Drawing.Color)(this["AccelerationCurveColor"]));
            }
            set {
                this["AccelerationCurveColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Transparent")]
        public global::System.Drawing.Color DefaultBackgroundColor {
            get {
                return ((global::System.Drawing.Color)(this["DefaultBackgroundColor"]));
            }
            set {
                this["DefaultBackgroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DarkRed")]
        public global::System.Drawing.Color DefaultSelectedColor {
            get {
                return ((global::System.Drawing.Color)(this["DefaultSelectedColor"]));
            }
            set {
                this["DefaultSelectedColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsPositionVisible {
            get {
                return ((bool)(this["IsPositionVisible"]));
            }
            set {
                this["IsPositionVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsSpeedVisible {
            get {
                return ((bool)(this["IsSpeedVisible"]));
            }
            set {
                this["IsSpeedVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsAccelerationVisible {
            get {
                return ((bool)(this["IsAccelerationVisible"]));
            }
            set {
                this["IsAccelerationVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("153, 180, 209")]
        public global::System.Drawing.Color SnapLineForegroundColor {
            get {
                return ((global::System.Drawing.Color)(this["SnapLineForegroundColor"]));
            }
            set {
                this["SnapLineForegroundColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PreviewMoveEnabled {
            get {
                return ((bool)(this["PreviewMoveEnabled"]));
            }
            set {
                this["PreviewMoveEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool NavigationInfoExpanded {
            get {
                return ((bool)(this["NavigationInfoExpanded"]));
            }
            set {
                this["NavigationInfoExpanded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutomaticRescaling {
            get {
                return ((bool)(this["AutomaticRescaling"]));
            }
            set {
                this["AutomaticRescaling"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsJerkVisible {
            get {
                return ((bool)(this["IsJerkVisible"]));
            }
            set {
                this["IsJerkVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Orange")]
        public global::System.Drawing.Color JerkCurveColor {
            get {
                return ((global::System.Drawing.Color)(this["JerkCurveColor"]));
            }
            set {
                this["JerkCurveColor"] = value;
            }
        }
        
        #region ViewSettings serialization
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
        }

        private static global::System.Uri GetColorsResourceUri()
        {
            var name = Jalvador.Themes.SkinService.Instance.SkinId;

            return new System.Uri($"pack://application:,,,/GarlaVo;component/Themes/{name}/GarlaVoSkin.dat", System.UriKind.Absolute);
        }

        private static string GetColorsCustomizatioFileName()
        {
            var name = Jalvador.Themes.SkinService.Instance.SkinId;

            return System.IO.Path.Combine(Jalvador.AppFolders.s_AppDataAbsFolder, $"GarlaVoSkin.{name}.dat");
        }

        protected override void OnSettingsLoaded(object sender, System.Configuration.SettingsLoadedEventArgs e)
        {
            var colorScheme = Jalvador.Themes.ColorScheme.Load(GetColorsResourceUri(), _isResetting ? null : GetColorsCustomizatioFileName());
            if (colorScheme != null)
                colorScheme.ThemeToSettings(this);
            base.OnSettingsLoaded(sender, e);
        }

        protected override void OnSettingsSaving(object sender, System.ComponentModel.CancelEventArgs e)
        {
            base.OnSettingsSaving(sender, e);
            var colorScheme = Jalvador.Themes.ColorScheme.Load(GetColorsResourceUri(), GetColorsCustomizatioFileName());
            if (colorScheme != null)
            {
                colorScheme.SettingsToTheme(this);
                colorScheme.ToFile(GetColorsCustomizatioFileName());
            }
        }

        public void Reset()
        {
            try
            {
                _isResetting = true;
                base.Reset();
                ResetColorsCustomization();
            }
            finally
            {
                _isResetting = false;
            }
        }

        private static void ResetColorsCustomization()
        {
            try
            {
                var filename = GetColorsCustomizatioFileName();
                if (System.IO.File.Exists(filename))
                    System.IO.File.Delete(filename);
            }
            catch (System.Exception exception)
            {
                Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Error, exception.Message, exception);
            }
        }

        public static System.Drawing.Color GetColor(string colorName)
        {
            try
            {
                return (System.Drawing.Color)Default[colorName];
            }
            catch (System.Exception) // maybe SettingsPropertyNotFoundException or SettingsPropertyValue
            {
                return System.Drawing.Color.Transparent;
            }
        }

        public static bool GetVisibility(string propertyName)
        {
            try
            {
                return (bool)Default[propertyName];
            }
            catch (System.Exception) // maybe SettingsPropertyNotFoundException or SettingsPropertyValue
            {
                return true;
            }
        }

        #endregion
    }
}
