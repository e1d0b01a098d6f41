namespace Jalvador.PlugIns.ComboDrive.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed partial class DriveSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static DriveSettings defaultInstance = ((DriveSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new DriveSettings())));
        
        public static DriveSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Component_Setup;RalvaToComponent_Tuning;RalvaToComponent_Scope;Com" +
            "ponent_Alarms;Component_Monitor;Component_Parameters;Component_MotorInfo")]
        public string ConfigPageOrderStr {
            get {
                return ((string)(this["ConfigPageOrderStr"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<ServoRigidityRanges>
	<Ranges>
		<ServoRigidityRange key=""low"" from=""0"" to=""50"" color=""255,128,128,255"" />
		<ServoRigidityRange key=""medium"" from=""51"" to=""100"" color=""255,48,48,190"" />
		<ServoRigidityRange key=""high"" from=""101"" to=""200"" color=""255,0,0,255"" />
		<ServoRigidityRange key=""tooHigh"" from=""201"" to=""500"" color=""255,0,0,128"" />
	</Ranges>
</ServoRigidityRanges>")]
        public string ServoRigidityRanges {
            get {
                return ((string)(this["ServoRigidityRanges"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public int PollMonitorTimeoutMS {
            get {
                return ((int)(this["PollMonitorTimeoutMS"]));
            }
            set {
                this["PollMonitorTimeoutMS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SupportsSafteyOperation {
            get {
                return ((bool)(this["SupportsSafteyOperation"]));
            }
            set {
                this["SupportsSafteyOperation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8000")]
        public int SafetyOperationTimeout {
            get {
                return ((int)(this["SafetyOperationTimeout"]));
            }
            set {
                this["SafetyOperationTimeout"] = value;
            }
        }
    }
}
