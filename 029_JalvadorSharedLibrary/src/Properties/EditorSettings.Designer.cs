#pragma warning disable 1591

namespace Jalvador.SharedLibrary.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
    internal sealed class EditorSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static EditorSettings defaultInstance = ((EditorSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new EditorSettings())));
        
        public EditorSettings() {
        }
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        public static EditorSettings Default {
            get {
                return defaultInstance;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Show editor side-bar")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowSidebar {
            get {
                return ((bool)(this["ShowSidebar"]));
            }
            set {
                this["ShowSidebar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Font size")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double? FontSize {
            get {
                return ((double?)(this["FontSize"]));
            }
            set {
                this["FontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Font style")]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.FontStyle FontStyle {
            get {
                return ((global::System.Windows.FontStyle)(this["FontStyle"]));
            }
            set {
                this["FontStyle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Font weight")]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.FontWeight FontWeight {
            get {
                return ((global::System.Windows.FontWeight)(this["FontWeight"]));
            }
            set {
                this["FontWeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Show line numbers")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowLineNumbers {
            get {
                return ((bool)(this["ShowLineNumbers"]));
            }
            set {
                this["ShowLineNumbers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Font family name")]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FontFamilyName {
            get {
                return ((string)(this["FontFamilyName"]));
            }
            set {
                this["FontFamilyName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Tab width")]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int TabWidth {
            get {
                return ((int)(this["TabWidth"]));
            }
            set {
                this["TabWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Code start column")]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int CodeStartColumn {
            get {
                return ((int)(this["CodeStartColumn"]));
            }
            set {
                this["CodeStartColumn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Auto tab on pressing Enter key")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AutoTabOnEnter {
            get {
                return ((bool)(this["AutoTabOnEnter"]));
            }
            set {
                this["AutoTabOnEnter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Print with colours")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool PrintInColor {
            get {
                return ((bool)(this["PrintInColor"]));
            }
            set {
                this["PrintInColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Keyword assistant")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool KeywordAssist {
            get {
                return ((bool)(this["KeywordAssist"]));
            }
            set {
                this["KeywordAssist"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Command templates")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool CommandTemplate {
            get {
                return ((bool)(this["CommandTemplate"]));
            }
            set {
                this["CommandTemplate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Long variables warning")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool LongVariableWarning {
            get {
                return ((bool)(this["LongVariableWarning"]));
            }
            set {
                this["LongVariableWarning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Auto-indent whole scope")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AutoIndentWholeScope {
            get {
                return ((bool)(this["AutoIndentWholeScope"]));
            }
            set {
                this["AutoIndentWholeScope"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Enable folding")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableFolding {
            get {
                return ((bool)(this["EnableFolding"]));
            }
            set {
                this["EnableFolding"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Enable text matching")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableTextMatching {
            get {
                return ((bool)(this["EnableTextMatching"]));
            }
            set {
                this["EnableTextMatching"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Auto-format white spaces")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AutoFormatWhiteSpaces {
            get {
                return ((bool)(this["AutoFormatWhiteSpaces"]));
            }
            set {
                this["AutoFormatWhiteSpaces"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("White space formatting options")]
        [global::System.Configuration.DefaultSettingValueAttribute("127")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int WhiteSpaceFormatOptions {
            get {
                return ((int)(this["WhiteSpaceFormatOptions"]));
            }
            set {
                this["WhiteSpaceFormatOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Format white spaces on demand")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool FormatWhiteSpacesOnDemand {
            get {
                return ((bool)(this["FormatWhiteSpacesOnDemand"]));
            }
            set {
                this["FormatWhiteSpacesOnDemand"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Indentation size for XML files")]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int XmlIndentSize {
            get {
                return ((int)(this["XmlIndentSize"]));
            }
            set {
                this["XmlIndentSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Show value in text")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowValueInText {
            get {
                return ((bool)(this["ShowValueInText"]));
            }
            set {
                this["ShowValueInText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Show warning show value in text")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowWarningShowValueInText {
            get {
                return ((bool)(this["ShowWarningShowValueInText"]));
            }
            set {
                this["ShowWarningShowValueInText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Collapse by default")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool CollapseByDefault {
            get {
                return ((bool)(this["CollapseByDefault"]));
            }
            set {
                this["CollapseByDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Enable sections folding")]
        [global::System.Configuration.DefaultSettingValueAttribute("16777215")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int EnableSectionsFolding {
            get {
                return ((int)(this["EnableSectionsFolding"]));
            }
            set {
                this["EnableSectionsFolding"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Enable snippets")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableSnippets {
            get {
                return ((bool)(this["EnableSnippets"]));
            }
            set {
                this["EnableSnippets"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescription("Print line numbers")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool PrintLineNumbers {
            get {
                return ((bool)(this["PrintLineNumbers"]));
            }
            set {
                this["PrintLineNumbers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int PresentValueAs {
            get {
                return ((int)(this["PresentValueAs"]));
            }
            set {
                this["PresentValueAs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<characters>\r\n  <char>\r\n    <value>‘</valu" +
            "e>\r\n    <replacement>\'</replacement>\r\n  </char>\r\n  <char>\r\n    <value>’</value>\r\n" +
            "    <replacement>\'</replacement>\r\n  </char>\r\n  <char>\r\n    <value>。</value>\r\n    <" +
            "replacement>.</replacement>\r\n  </char>\r\n  <char>\r\n    <value>）</value>\r\n    <replacemen" +
            "t>)</replacement>\r\n  </char>\r\n  <char>\r\n    <value>（</value>\r\n    <replacement>(</replac" +
            "ement>\r\n  </char>\r\n  <char>\r\n    <value>，</value>\r\n    <replacement>,</replacement>\r\n  <" +
            "/char>\r\n  <char>\r\n    <value>、</value>\r\n    <replacement>\\</replacement>\r\n  </char>\r\n" +
            "  <char>\r\n    <value>、</value>\r\n    <replacement>/</replacement>\r\n  </char>\r\n  <char>" +
            "\r\n    <value>“</value>\r\n    <replacement>\"</replacement>\r\n  </char>\r\n  <char>\r\n    <val" +
            "ue>”</value>\r\n    <replacement>\"</replacement>\r\n  </char>\r\n</characters>")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string CharReplacementSet {
            get {
                return ((string)(this["CharReplacementSet"]));
            }
            set {
                this["CharReplacementSet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnableCharReplacement {
            get {
                return ((bool)(this["EnableCharReplacement"]));
            }
            set {
                this["EnableCharReplacement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowMessageReformatWholeProgram {
            get {
                return ((bool)(this["ShowMessageReformatWholeProgram"]));
            }
            set {
                this["ShowMessageReformatWholeProgram"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AllowNonFixedPitchFonts {
            get {
                return ((bool)(this["AllowNonFixedPitchFonts"]));
            }
            set {
                this["AllowNonFixedPitchFonts"] = value;
            }
        }
    }
}

#pragma warning restore 1591
