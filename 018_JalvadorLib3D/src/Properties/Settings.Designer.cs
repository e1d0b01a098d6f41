namespace Jalvador.Lib3D.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RenderingFrameSkipCount {
            get {
                return ((int)(this["RenderingFrameSkipCount"]));
            }
            set {
                this["RenderingFrameSkipCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RenderingUseSRgb {
            get {
                return ((bool)(this["RenderingUseSRgb"]));
            }
            set {
                this["RenderingUseSRgb"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int RenderingMSAACount {
            get {
                return ((int)(this["RenderingMSAACount"]));
            }
            set {
                this["RenderingMSAACount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RenderingMSAAQuality {
            get {
                return ((int)(this["RenderingMSAAQuality"]));
            }
            set {
                this["RenderingMSAAQuality"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoDetect")]
        public global::Jalvador.Lib3D.Render.RenderDevice.CreateMode RenderingDirectXRuntime {
            get {
                return ((global::Jalvador.Lib3D.Render.RenderDevice.CreateMode)(this["RenderingDirectXRuntime"]));
            }
            set {
                this["RenderingDirectXRuntime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("XYZ")]
        public global::Jalvador.Lib3D.InteractiveRotationMode UserRotationMode {
            get {
                return ((global::Jalvador.Lib3D.InteractiveRotationMode)(this["UserRotationMode"]));
            }
            set {
                this["UserRotationMode"] = value;
            }
        }
    }
}
