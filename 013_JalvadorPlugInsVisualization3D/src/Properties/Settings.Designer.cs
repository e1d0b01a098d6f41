#pragma warning disable 1591

namespace Jalvador.PlugIns.Visualization3D.Properties {
    
    
    /// <summary>
    /// The 3D visualisation's user settings: how the joint positions are captured from the
    /// controller (SCOPE or PRMBLK, table address, capture period, FIFO), and the view's display
    /// options. SettingsReloaded tells the open tool windows that the host reloaded them.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase, global::Jalvador.SharedLibrary.ISettingsEvents {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        public event global::System.EventHandler SettingsReloaded;
        
        public void OnSettingsReloaded() {
            SettingsReloaded?.Invoke(this, global::System.EventArgs.Empty);
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseScope {
            get {
                return ((bool)(this["UseScope"]));
            }
            set {
                this["UseScope"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoStartAddress {
            get {
                return ((bool)(this["AutoStartAddress"]));
            }
            set {
                this["AutoStartAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StartAddress {
            get {
                return ((int)(this["StartAddress"]));
            }
            set {
                this["StartAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoPeriod {
            get {
                return ((bool)(this["AutoPeriod"]));
            }
            set {
                this["AutoPeriod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int CapturePeriod {
            get {
                return ((int)(this["CapturePeriod"]));
            }
            set {
                this["CapturePeriod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int NumSamples {
            get {
                return ((int)(this["NumSamples"]));
            }
            set {
                this["NumSamples"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseFIFO {
            get {
                return ((bool)(this["UseFIFO"]));
            }
            set {
                this["UseFIFO"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FIFOName {
            get {
                return ((string)(this["FIFOName"]));
            }
            set {
                this["FIFOName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4096")]
        public int FIFOSize {
            get {
                return ((int)(this["FIFOSize"]));
            }
            set {
                this["FIFOSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool NavInfoExpanded {
            get {
                return ((bool)(this["NavInfoExpanded"]));
            }
            set {
                this["NavInfoExpanded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayXRay {
            get {
                return ((bool)(this["DisplayXRay"]));
            }
            set {
                this["DisplayXRay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayJointPosition {
            get {
                return ((bool)(this["DisplayJointPosition"]));
            }
            set {
                this["DisplayJointPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("oXY")]
        public global::Jalvador.Lib3D.CoordPlane FrontViewPlane {
            get {
                return ((global::Jalvador.Lib3D.CoordPlane)(this["FrontViewPlane"]));
            }
            set {
                this["FrontViewPlane"] = value;
            }
        }
    }
}
