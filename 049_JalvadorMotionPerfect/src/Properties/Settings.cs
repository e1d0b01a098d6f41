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
        /// How AXISSTATUS is shown in the axis parameters (AxisParametersStatusVariableHelper).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("legacy")]
        public global::Jalvador.MotionPerfect.AXISSTATUSVisualisation AXISSTATUSVisualisation {
            get {
                return ((global::Jalvador.MotionPerfect.AXISSTATUSVisualisation)(this["AXISSTATUSVisualisation"]));
            }
            set {
                this["AXISSTATUSVisualisation"] = value;
            }
        }
        
        /// <summary>
        /// Refresh period of the analogue inputs, in milliseconds (the periodic tools' default rate).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int AnalogueInputRefresh {
            get {
                return ((int)(this["AnalogueInputRefresh"]));
            }
            set {
                this["AnalogueInputRefresh"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForUpdates {
            get {
                return ((bool)(this["CheckForUpdates"]));
            }
            set {
                this["CheckForUpdates"] = value;
            }
        }
        
        /// <summary>
        /// Seconds between reads of the controller's clock (TimeInterpolator).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int ControllerClockRefresh {
            get {
                return ((int)(this["ControllerClockRefresh"]));
            }
            set {
                this["ControllerClockRefresh"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayHighSpeedWarningForProcessViewer {
            get {
                return ((bool)(this["DisplayHighSpeedWarningForProcessViewer"]));
            }
            set {
                this["DisplayHighSpeedWarningForProcessViewer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayUnknownFeatures {
            get {
                return ((bool)(this["DisplayUnknownFeatures"]));
            }
            set {
                this["DisplayUnknownFeatures"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableMultiPasswordEncryption {
            get {
                return ((bool)(this["EnableMultiPasswordEncryption"]));
            }
            set {
                this["EnableMultiPasswordEncryption"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableOpenProjectFolder {
            get {
                return ((bool)(this["EnableOpenProjectFolder"]));
            }
            set {
                this["EnableOpenProjectFolder"] = value;
            }
        }
        
        /// <summary>
        /// The feature code file last used; empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FeatureCodeFile {
            get {
                return ((string)(this["FeatureCodeFile"]));
            }
            set {
                this["FeatureCodeFile"] = value;
            }
        }
        
        /// <summary>
        /// Free memory is read on every n-th slow pass of the controller tree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int FreeMemoryRefresh {
            get {
                return ((int)(this["FreeMemoryRefresh"]));
            }
            set {
                this["FreeMemoryRefresh"] = value;
            }
        }
        
        /// <summary>
        /// The package update version the user chose to ignore.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IgnorePackageUpdates {
            get {
                return ((string)(this["IgnorePackageUpdates"]));
            }
            set {
                this["IgnorePackageUpdates"] = value;
            }
        }
        
        /// <summary>
        /// The software update version the user chose to ignore.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IgnoreSoftwareUpdates {
            get {
                return ((string)(this["IgnoreSoftwareUpdates"]));
            }
            set {
                this["IgnoreSoftwareUpdates"] = value;
            }
        }
        
        /// <summary>
        /// The template update version the user chose to ignore.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IgnoreTemplateUpdates {
            get {
                return ((string)(this["IgnoreTemplateUpdates"]));
            }
            set {
                this["IgnoreTemplateUpdates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::Jalvador.MotionPerfect.UpdateSpeed ProcessViewerUpdateSpeed {
            get {
                return ((global::Jalvador.MotionPerfect.UpdateSpeed)(this["ProcessViewerUpdateSpeed"]));
            }
            set {
                this["ProcessViewerUpdateSpeed"] = value;
            }
        }
        
        /// <summary>
        /// The program merge tool chosen (MergeTools); empty: none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProgramMergeProvider {
            get {
                return ((string)(this["ProgramMergeProvider"]));
            }
            set {
                this["ProgramMergeProvider"] = value;
            }
        }
        
        /// <summary>
        /// The SD card presence is read on every n-th slow pass of the controller tree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int SDPresenceRefresh {
            get {
                return ((int)(this["SDPresenceRefresh"]));
            }
            set {
                this["SDPresenceRefresh"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowUpdateNotificationWindow {
            get {
                return ((bool)(this["ShowUpdateNotificationWindow"]));
            }
            set {
                this["ShowUpdateNotificationWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AlwaysAsk")]
        public global::Jalvador.MotionPerfect.TempFileRefreshOptions TempFileReloadOption {
            get {
                return ((global::Jalvador.MotionPerfect.TempFileRefreshOptions)(this["TempFileReloadOption"]));
            }
            set {
                this["TempFileReloadOption"] = value;
            }
        }
        
        /// <summary>
        /// The BASIC editor's toolbox configuration; empty: the default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ToolBoxConfig {
            get {
                return ((string)(this["ToolBoxConfig"]));
            }
            set {
                this["ToolBoxConfig"] = value;
            }
        }
        
        /// <summary>
        /// Update addresses; empty until the program is given one.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLCheckCRC {
            get {
                return ((string)(this["URLCheckCRC"]));
            }
            set {
                this["URLCheckCRC"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLDownload {
            get {
                return ((string)(this["URLDownload"]));
            }
            set {
                this["URLDownload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLDownloadPage {
            get {
                return ((string)(this["URLDownloadPage"]));
            }
            set {
                this["URLDownloadPage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLPackageDownload {
            get {
                return ((string)(this["URLPackageDownload"]));
            }
            set {
                this["URLPackageDownload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLPackageDownloadPage {
            get {
                return ((string)(this["URLPackageDownloadPage"]));
            }
            set {
                this["URLPackageDownloadPage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLPackageUpdateCheck {
            get {
                return ((string)(this["URLPackageUpdateCheck"]));
            }
            set {
                this["URLPackageUpdateCheck"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLTemplateDownload {
            get {
                return ((string)(this["URLTemplateDownload"]));
            }
            set {
                this["URLTemplateDownload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLTemplateDownloadPage {
            get {
                return ((string)(this["URLTemplateDownloadPage"]));
            }
            set {
                this["URLTemplateDownloadPage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLTemplateUpdateCheck {
            get {
                return ((string)(this["URLTemplateUpdateCheck"]));
            }
            set {
                this["URLTemplateUpdateCheck"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string URLUpdateCheck {
            get {
                return ((string)(this["URLUpdateCheck"]));
            }
            set {
                this["URLUpdateCheck"] = value;
            }
        }
        
        /// <summary>
        /// True: the release notes are shown by WebView2, else by the WebBrowser control.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseEdgeWebView {
            get {
                return ((bool)(this["UseEdgeWebView"]));
            }
            set {
                this["UseEdgeWebView"] = value;
            }
        }
        
        /// <summary>
        /// Seconds between the controller tree's periodic updates.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int WatchdogRefresh {
            get {
                return ((int)(this["WatchdogRefresh"]));
            }
            set {
                this["WatchdogRefresh"] = value;
            }
        }
        
        /// <summary>
        /// Refresh period of the watch window, in milliseconds (the periodic tools' default rate).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int WatchVariablesRefresh {
            get {
                return ((int)(this["WatchVariablesRefresh"]));
            }
            set {
                this["WatchVariablesRefresh"] = value;
            }
        }
        
        private bool isDirty;
        
        /// <summary>
        /// True when a setting has changed since the settings were loaded or saved.
        /// </summary>
        public bool IsDirty {
            get {
                return isDirty;
            }
        }
        
        protected override void OnPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e) {
            isDirty = true;
            base.OnPropertyChanged(sender, e);
        }
        
        protected override void OnSettingsLoaded(object sender, global::System.Configuration.SettingsLoadedEventArgs e) {
            isDirty = false;
            base.OnSettingsLoaded(sender, e);
        }
        
        protected override void OnSettingsSaving(object sender, global::System.ComponentModel.CancelEventArgs e) {
            base.OnSettingsSaving(sender, e);
            isDirty = false;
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
