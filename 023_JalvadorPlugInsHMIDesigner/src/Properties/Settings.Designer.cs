namespace Jalvador.PlugIns.HMIDesigner.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DirectEdit {
            get {
                return ((bool)(this["DirectEdit"]));
            }
            set {
                this["DirectEdit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Compatibility_Client_Version {
            get {
                return ((string)(this["Compatibility_Client_Version"]));
            }
            set {
                this["Compatibility_Client_Version"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DirectTextEditor_CodeCompletion {
            get {
                return ((bool)(this["DirectTextEditor_CodeCompletion"]));
            }
            set {
                this["DirectTextEditor_CodeCompletion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DirectTextEditor_CommandTemplate {
            get {
                return ((bool)(this["DirectTextEditor_CommandTemplate"]));
            }
            set {
                this["DirectTextEditor_CommandTemplate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DirectTextEditor_EnableSnippets {
            get {
                return ((bool)(this["DirectTextEditor_EnableSnippets"]));
            }
            set {
                this["DirectTextEditor_EnableSnippets"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DirectTextEditor_FontFamilyName {
            get {
                return ((string)(this["DirectTextEditor_FontFamilyName"]));
            }
            set {
                this["DirectTextEditor_FontFamilyName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Nullable<double> DirectTextEditor_FontSize {
            get {
                return ((global::System.Nullable<double>)(this["DirectTextEditor_FontSize"]));
            }
            set {
                this["DirectTextEditor_FontSize"] = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int DirectTextEditor_TabWidth {
            get {
                return ((int)(this["DirectTextEditor_TabWidth"]));
            }
            set {
                this["DirectTextEditor_TabWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF008000")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_Comment {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_Comment"]));
            }
            set {
                this["DirectTextEditor_Color_Comment"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFA31515")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_String {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_String"]));
            }
            set {
                this["DirectTextEditor_Color_String"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF800080")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_Number {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_Number"]));
            }
            set {
                this["DirectTextEditor_Color_Number"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF0000FF")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_ControllerCommands {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_ControllerCommands"]));
            }
            set {
                this["DirectTextEditor_Color_ControllerCommands"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF008080")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_ControllerVariables {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_ControllerVariables"]));
            }
            set {
                this["DirectTextEditor_Color_ControllerVariables"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF800000")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_ControllerConstants {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_ControllerConstants"]));
            }
            set {
                this["DirectTextEditor_Color_ControllerConstants"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF2B91AF")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_Reference {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_Reference"]));
            }
            set {
                this["DirectTextEditor_Color_Reference"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFFF8C00")]
        public global::System.Windows.Media.Color DirectTextEditor_Color_PageName {
            get {
                return ((global::System.Windows.Media.Color)(this["DirectTextEditor_Color_PageName"]));
            }
            set {
                this["DirectTextEditor_Color_PageName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public uint EditorGridSize {
            get {
                return ((uint)(this["EditorGridSize"]));
            }
            set {
                this["EditorGridSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EditorHoverEffect {
            get {
                return ((bool)(this["EditorHoverEffect"]));
            }
            set {
                this["EditorHoverEffect"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableDeviceEventUIMessages {
            get {
                return ((bool)(this["EnableDeviceEventUIMessages"]));
            }
            set {
                this["EnableDeviceEventUIMessages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EncryptionOptions {
            get {
                return ((string)(this["EncryptionOptions"]));
            }
            set {
                this["EncryptionOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ImagePickerDetailedView {
            get {
                return ((bool)(this["ImagePickerDetailedView"]));
            }
            set {
                this["ImagePickerDetailedView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEditorGridOn {
            get {
                return ((bool)(this["IsEditorGridOn"]));
            }
            set {
                this["IsEditorGridOn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsEditorSnapToObjectOn {
            get {
                return ((bool)(this["IsEditorSnapToObjectOn"]));
            }
            set {
                this["IsEditorSnapToObjectOn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastStdLibPathExport {
            get {
                return ((string)(this["LastStdLibPathExport"]));
            }
            set {
                this["LastStdLibPathExport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PDU")]
        public global::Jalvador.PlugIns.HMIDesigner.Modbus.ModbusAddressingMode ModbusAddressingMode {
            get {
                return ((global::Jalvador.PlugIns.HMIDesigner.Modbus.ModbusAddressingMode)(this["ModbusAddressingMode"]));
            }
            set {
                this["ModbusAddressingMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF1E90FF")]
        public global::System.Windows.Media.Color SelectionThemeColor {
            get {
                return ((global::System.Windows.Media.Color)(this["SelectionThemeColor"]));
            }
            set {
                this["SelectionThemeColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SuggestMPUpgrades {
            get {
                return ((bool)(this["SuggestMPUpgrades"]));
            }
            set {
                this["SuggestMPUpgrades"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SymbolPickerSmallSizeView {
            get {
                return ((bool)(this["SymbolPickerSmallSizeView"]));
            }
            set {
                this["SymbolPickerSmallSizeView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseNewUniplayClientForEditor {
            get {
                return ((bool)(this["UseNewUniplayClientForEditor"]));
            }
            set {
                this["UseNewUniplayClientForEditor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseOldUniplayClient {
            get {
                return ((bool)(this["UseOldUniplayClient"]));
            }
            set {
                this["UseOldUniplayClient"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ValidateDesignOnUpload {
            get {
                return ((bool)(this["ValidateDesignOnUpload"]));
            }
            set {
                this["ValidateDesignOnUpload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int VersionFieldCheck {
            get {
                return ((int)(this["VersionFieldCheck"]));
            }
            set {
                this["VersionFieldCheck"] = value;
            }
        }
    }
}
