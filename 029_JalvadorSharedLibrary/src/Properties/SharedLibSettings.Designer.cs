#pragma warning disable 1591

namespace Jalvador.SharedLibrary.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
    public sealed class SharedLibSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static SharedLibSettings defaultInstance = ((SharedLibSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new SharedLibSettings())));
        
        public SharedLibSettings() {
        }
        public static SharedLibSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Use \".1234\" in stead of \"0,1234\"")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool FloatsInNeutralLocale {
            get {
                return ((bool)(this["FloatsInNeutralLocale"]));
            }
            set {
                this["FloatsInNeutralLocale"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Remove trailing zeroes from floats/doubles")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool WithoutTrailingZeros {
            get {
                return ((bool)(this["WithoutTrailingZeros"]));
            }
            set {
                this["WithoutTrailingZeros"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Cache the static data of the controller")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool CacheStaticControllerData {
            get {
                return ((bool)(this["CacheStaticControllerData"]));
            }
            set {
                this["CacheStaticControllerData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Display integers in hexadecimal")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DisplayIntsInHex {
            get {
                return ((bool)(this["DisplayIntsInHex"]));
            }
            set {
                this["DisplayIntsInHex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Display help in an external process")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DisplayHelpInExternalProcessT {
            get {
                return ((bool)(this["DisplayHelpInExternalProcessT"]));
            }
            set {
                this["DisplayHelpInExternalProcessT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Keep the help window on top")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DisplayHelpOnTop {
            get {
                return ((bool)(this["DisplayHelpOnTop"]));
            }
            set {
                this["DisplayHelpOnTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Display the localized help when there is one")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DisplayHelpLocalized {
            get {
                return ((bool)(this["DisplayHelpLocalized"]));
            }
            set {
                this["DisplayHelpLocalized"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Scale images to the screen DPI")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableAutoDPIScaling {
            get {
                return ((bool)(this["EnableAutoDPIScaling"]));
            }
            set {
                this["EnableAutoDPIScaling"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Show details")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowDetails {
            get {
                return ((bool)(this["ShowDetails"]));
            }
            set {
                this["ShowDetails"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Warn when a device needs a restart")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowNeedRestartWarning {
            get {
                return ((bool)(this["ShowNeedRestartWarning"]));
            }
            set {
                this["ShowNeedRestartWarning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Warn before switching an editor to text mode")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowWarningWhenSwitchToTextMode {
            get {
                return ((bool)(this["ShowWarningWhenSwitchToTextMode"]));
            }
            set {
                this["ShowWarningWhenSwitchToTextMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Synchronize the tools settings between tool and sync mode")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool SynchronizeToolsSettingsForToolAndSyncMode {
            get {
                return ((bool)(this["SynchronizeToolsSettingsForToolAndSyncMode"]));
            }
            set {
                this["SynchronizeToolsSettingsForToolAndSyncMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Allow editing while the references are missing")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableEditingWithoutRefsPresent {
            get {
                return ((bool)(this["EnableEditingWithoutRefsPresent"]));
            }
            set {
                this["EnableEditingWithoutRefsPresent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Fixed width font")]
        [global::System.Configuration.DefaultSettingValueAttribute("Courier New")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.Media.FontFamily FixedWidthFont {
            get {
                return ((global::System.Windows.Media.FontFamily)(this["FixedWidthFont"]));
            }
            set {
                this["FixedWidthFont"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Address problem reports are sent to")]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ProblemReportEmail {
            get {
                return ((string)(this["ProblemReportEmail"]));
            }
            set {
                this["ProblemReportEmail"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Address of the user sending problem reports")]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string UserProblemReportEmail {
            get {
                return ((string)(this["UserProblemReportEmail"]));
            }
            set {
                this["UserProblemReportEmail"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Tool box content settings")]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ToolBoxContentSettings {
            get {
                return ((string)(this["ToolBoxContentSettings"]));
            }
            set {
                this["ToolBoxContentSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Digits shown after the point for millimetres")]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int NumDigitsMillimeters_d3 {
            get {
                return ((int)(this["NumDigitsMillimeters_d3"]));
            }
            set {
                this["NumDigitsMillimeters_d3"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Digits shown after the point for degrees")]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int NumDigitsDegrees_d2 {
            get {
                return ((int)(this["NumDigitsDegrees_d2"]));
            }
            set {
                this["NumDigitsDegrees_d2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Digits shown after the point")]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int NumDigits {
            get {
                return ((int)(this["NumDigits"]));
            }
            set {
                this["NumDigits"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Most variables read in one batch")]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MaxNumberOfBatchVars {
            get {
                return ((int)(this["MaxNumberOfBatchVars"]));
            }
            set {
                this["MaxNumberOfBatchVars"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("How ESI devices are sorted")]
        [global::System.Configuration.DefaultSettingValueAttribute("Vendor")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Jalvador.SharedLibrary.SortEsiDevicesBy SortEsiDevicesBy {
            get {
                return ((global::Jalvador.SharedLibrary.SortEsiDevicesBy)(this["SortEsiDevicesBy"]));
            }
            set {
                this["SortEsiDevicesBy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Last selected device")]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string LastSelectedDevice {
            get {
                return ((string)(this["LastSelectedDevice"]));
            }
            set {
                this["LastSelectedDevice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Program types shown when adding a program")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection AddProgramFilter {
            get {
                if (this["AddProgramFilter"] == null)
                    this["AddProgramFilter"] = new global::System.Collections.Specialized.StringCollection();
                return ((global::System.Collections.Specialized.StringCollection)(this["AddProgramFilter"]));
            }
            set {
                this["AddProgramFilter"] = value;
            }
        }
    }
}
