#pragma warning disable 1591

namespace Jalvador.PlugIns.OscilloscopeTool.Properties {
    
    
    /// <summary>
    /// The oscilloscope's user settings: whether the FIFO transfer warning is still shown, and the
    /// plane the 3D scope view looks at from the front.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayFIFOWarningMessage {
            get {
                return ((bool)(this["DisplayFIFOWarningMessage"]));
            }
            set {
                this["DisplayFIFOWarningMessage"] = value;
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
