namespace Jalvador.MotionPerfect.Properties {
    
    
    /// <summary>
    /// The program's user settings that its start reads (the plug-ins' configuration, the skin,
    /// the culture, the solution loaded at start, the different-version warning); defaults as the
    /// callers imply.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// XML of the plug-ins (PlugInsManager's PlugInsConfig element); empty: none known yet.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PlugInsConfig {
            get {
                return ((string)(this["PlugInsConfig"]));
            }
            set {
                this["PlugInsConfig"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowWarningIfDifferentVersionRunning {
            get {
                return ((bool)(this["ShowWarningIfDifferentVersionRunning"]));
            }
            set {
                this["ShowWarningIfDifferentVersionRunning"] = value;
            }
        }
        
        /// <summary>
        /// The skin (Jalvador.Themes.SkinService ids); default: the light skin.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Light")]
        public string SkinId {
            get {
                return ((string)(this["SkinId"]));
            }
            set {
                this["SkinId"] = value;
            }
        }
        
        /// <summary>
        /// The UI culture name; empty: the system's.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedCulture {
            get {
                return ((string)(this["SelectedCulture"]));
            }
            set {
                this["SelectedCulture"] = value;
            }
        }
        
        /// <summary>
        /// The solution file loaded at start; empty: the default solution.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoLoadSolution {
            get {
                return ((string)(this["AutoLoadSolution"]));
            }
            set {
                this["AutoLoadSolution"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForPackageUpdates {
            get {
                return ((bool)(this["CheckForPackageUpdates"]));
            }
            set {
                this["CheckForPackageUpdates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ControllerLockEnabled {
            get {
                return ((bool)(this["ControllerLockEnabled"]));
            }
            set {
                this["ControllerLockEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayControllerTypeChangeWarning {
            get {
                return ((bool)(this["DisplayControllerTypeChangeWarning"]));
            }
            set {
                this["DisplayControllerTypeChangeWarning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayProjectCheckStatusWindow {
            get {
                return ((bool)(this["DisplayProjectCheckStatusWindow"]));
            }
            set {
                this["DisplayProjectCheckStatusWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DoNotShowRightHandWindowSettingWarning {
            get {
                return ((bool)(this["DoNotShowRightHandWindowSettingWarning"]));
            }
            set {
                this["DoNotShowRightHandWindowSettingWarning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int MaxDriveToolWindows {
            get {
                return ((int)(this["MaxDriveToolWindows"]));
            }
            set {
                this["MaxDriveToolWindows"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OpenOutputDuringReset {
            get {
                return ((bool)(this["OpenOutputDuringReset"]));
            }
            set {
                this["OpenOutputDuringReset"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SetProjectNameOnController {
            get {
                return ((bool)(this["SetProjectNameOnController"]));
            }
            set {
                this["SetProjectNameOnController"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowCompileResults {
            get {
                return ((bool)(this["ShowCompileResults"]));
            }
            set {
                this["ShowCompileResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowTestFirmwareWarning {
            get {
                return ((bool)(this["ShowTestFirmwareWarning"]));
            }
            set {
                this["ShowTestFirmwareWarning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowWarningForProgramNames {
            get {
                return ((bool)(this["ShowWarningForProgramNames"]));
            }
            set {
                this["ShowWarningForProgramNames"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LastUsed")]
        public global::Jalvador.MotionPerfect.StartupMode StartupMode {
            get {
                return ((global::Jalvador.MotionPerfect.StartupMode)(this["StartupMode"]));
            }
            set {
                this["StartupMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SyncModeDisabled {
            get {
                return ((bool)(this["SyncModeDisabled"]));
            }
            set {
                this["SyncModeDisabled"] = value;
            }
        }
        
        /// <summary>
        /// Hands the skin setting to the skin service, so the themes loaded from now on use it.
        /// </summary>
        public void PropagateSkinSetting() {
            string skinId = string.IsNullOrEmpty(SkinId) ? global::Jalvador.Themes.SkinService.DefaultID : SkinId;
            global::Jalvador.Themes.SkinService.Instance.RaiseSkinChanged(skinId, global::Jalvador.Themes.SkinService.Instance.Dpi);
        }
    }
}
