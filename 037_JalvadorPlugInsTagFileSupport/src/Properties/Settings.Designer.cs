namespace Jalvador.PlugIns.TagFileSupport.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FormatSelectedIndex {
            get {
                return ((int)(this["FormatSelectedIndex"]));
            }
            set {
                this["FormatSelectedIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Device1")]
        public string EstunDeviceName {
            get {
                return ((string)(this["EstunDeviceName"]));
            }
            set {
                this["EstunDeviceName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Jalvador MODBUS RTU, TCP/IP (Mode 7)")]
        public string WeinviewDeviceName {
            get {
                return ((string)(this["WeinviewDeviceName"]));
            }
            set {
                this["WeinviewDeviceName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("JALVADOR MODBUS TCP")]
        public string XINJEDeviceName {
            get {
                return ((string)(this["XINJEDeviceName"]));
            }
            set {
                this["XINJEDeviceName"] = value;
            }
        }
    }
}
