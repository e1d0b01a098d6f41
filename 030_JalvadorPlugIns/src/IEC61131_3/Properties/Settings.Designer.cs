// Settings class of the plug-in (the Visual Studio settings designer's output is missing):
// the plug-in's user options (compile results, variable sorting, intellisense popup, toolbox, prompts).
namespace Jalvador.PlugIns.IEC61131_3.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AddInOUtVarsToUDFB {
            get {
                return ((bool)(this["AddInOUtVarsToUDFB"]));
            }
            set {
                this["AddInOUtVarsToUDFB"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool CaseSensitiveSearch {
            get {
                return ((bool)(this["CaseSensitiveSearch"]));
            }
            set {
                this["CaseSensitiveSearch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowLocalVarsOnly {
            get {
                return ((bool)(this["ShowLocalVarsOnly"]));
            }
            set {
                this["ShowLocalVarsOnly"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool HideFBInstances {
            get {
                return ((bool)(this["HideFBInstances"]));
            }
            set {
                this["HideFBInstances"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool HideConstants {
            get {
                return ((bool)(this["HideConstants"]));
            }
            set {
                this["HideConstants"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool HideKeywords {
            get {
                return ((bool)(this["HideKeywords"]));
            }
            set {
                this["HideKeywords"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool HideFunctions {
            get {
                return ((bool)(this["HideFunctions"]));
            }
            set {
                this["HideFunctions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double uiIntellisenseWidth {
            get {
                return ((double)(this["uiIntellisenseWidth"]));
            }
            set {
                this["uiIntellisenseWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double uiIntellisenseHeight {
            get {
                return ((double)(this["uiIntellisenseHeight"]));
            }
            set {
                this["uiIntellisenseHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double DefaultCycleTime {
            get {
                return ((double)(this["DefaultCycleTime"]));
            }
            set {
                this["DefaultCycleTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double uiShortCycleTimeThreshold {
            get {
                return ((double)(this["uiShortCycleTimeThreshold"]));
            }
            set {
                this["uiShortCycleTimeThreshold"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DoNotUpdateHwDefsFwVersion {
            get {
                return ((string)(this["DoNotUpdateHwDefsFwVersion"]));
            }
            set {
                this["DoNotUpdateHwDefsFwVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int GlobalDataDefaultMergeAction {
            get {
                return ((int)(this["GlobalDataDefaultMergeAction"]));
            }
            set {
                this["GlobalDataDefaultMergeAction"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableVariablesSort {
            get {
                return ((bool)(this["EnableVariablesSort"]));
            }
            set {
                this["EnableVariablesSort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SortVariablesBy {
            get {
                return ((int)(this["SortVariablesBy"]));
            }
            set {
                this["SortVariablesBy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SortVariablesDirection {
            get {
                return ((int)(this["SortVariablesDirection"]));
            }
            set {
                this["SortVariablesDirection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableStructVariablesSort {
            get {
                return ((bool)(this["EnableStructVariablesSort"]));
            }
            set {
                this["EnableStructVariablesSort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SortStructVariablesBy {
            get {
                return ((int)(this["SortStructVariablesBy"]));
            }
            set {
                this["SortStructVariablesBy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SortStructVariablesDirection {
            get {
                return ((int)(this["SortStructVariablesDirection"]));
            }
            set {
                this["SortStructVariablesDirection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool RenameVariablesInFiles {
            get {
                return ((bool)(this["RenameVariablesInFiles"]));
            }
            set {
                this["RenameVariablesInFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowBindingItemInTree {
            get {
                return ((bool)(this["ShowBindingItemInTree"]));
            }
            set {
                this["ShowBindingItemInTree"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowCompileResults {
            get {
                return ((bool)(this["ShowCompileResults"]));
            }
            set {
                this["ShowCompileResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowGridLinesTypes {
            get {
                return ((bool)(this["ShowGridLinesTypes"]));
            }
            set {
                this["ShowGridLinesTypes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowLocalVarBindingsWarning {
            get {
                return ((bool)(this["ShowLocalVarBindingsWarning"]));
            }
            set {
                this["ShowLocalVarBindingsWarning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowProgramTypeInTree {
            get {
                return ((bool)(this["ShowProgramTypeInTree"]));
            }
            set {
                this["ShowProgramTypeInTree"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowStructuresInToolbox {
            get {
                return ((bool)(this["ShowStructuresInToolbox"]));
            }
            set {
                this["ShowStructuresInToolbox"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowWarningWhenSwitchToTextMode {
            get {
                return ((bool)(this["ShowWarningWhenSwitchToTextMode"]));
            }
            set {
                this["ShowWarningWhenSwitchToTextMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ToolBoxConfig {
            get {
                return ((string)(this["ToolBoxConfig"]));
            }
            set {
                this["ToolBoxConfig"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool bPromptConvertSpyList {
            get {
                return ((bool)(this["bPromptConvertSpyList"]));
            }
            set {
                this["bPromptConvertSpyList"] = value;
            }
        }
    }
}
