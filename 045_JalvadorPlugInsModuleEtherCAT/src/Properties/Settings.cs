using System.Configuration;

namespace Jalvador.PlugIns.ModuleEtherCAT.Properties
{
    [System.CodeDom.Compiler.GeneratedCode( "Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.11.0.0" )]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized( new Settings() );

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public Settings()
        {
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue( "True" )]
        public bool ShowRemoveEntryInUse
        {
            get { return (bool)this["ShowRemoveEntryInUse"]; }
            set { this["ShowRemoveEntryInUse"] = value; }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue( "2" )]
        public int IndentSize
        {
            get { return (int)this["IndentSize"]; }
            set { this["IndentSize"] = value; }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue( "True" )]
        public bool ShowValidationSuccessMsg
        {
            get { return (bool)this["ShowValidationSuccessMsg"]; }
            set { this["ShowValidationSuccessMsg"] = value; }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue( "" )]
        public string ToolBoxConfig
        {
            get { return (string)this["ToolBoxConfig"]; }
            set { this["ToolBoxConfig"] = value; }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue( "" )]
        public string ENIToolBoxConfig
        {
            get { return (string)this["ENIToolBoxConfig"]; }
            set { this["ENIToolBoxConfig"] = value; }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        [DefaultSettingValue( "False" )]
        public bool ENIToolBoxOpenOnce
        {
            get { return (bool)this["ENIToolBoxOpenOnce"]; }
            set { this["ENIToolBoxOpenOnce"] = value; }
        }
    }
}
