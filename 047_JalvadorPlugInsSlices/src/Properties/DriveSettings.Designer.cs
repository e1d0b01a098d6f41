namespace Jalvador.PlugIns.Slices.Properties
{
   [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
   internal sealed class DriveSettings : global::System.Configuration.ApplicationSettingsBase
   {
      private static DriveSettings defaultInstance = ((DriveSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new DriveSettings())));

      public static DriveSettings Default
      {
         get
         {
            return defaultInstance;
         }
      }

      [global::System.Configuration.ApplicationScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("250")]
      public int PollMonitorTimeoutMS {
         get {
            return ((int)(this["PollMonitorTimeoutMS"]));
         }
      }
      
      [global::System.Configuration.ApplicationScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("Component_Setup")]
      public string P37XConfigPageOrderStr {
         get {
            return ((string)(this["P37XConfigPageOrderStr"]));
         }
      }
      
      [global::System.Configuration.ApplicationScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("Component_Monitor;Component_Setup;Component_Alarms;Component_Parameters")]
      public string ConfigPageOrderStr {
         get {
            return ((string)(this["ConfigPageOrderStr"]));
         }
      }
      
      [global::System.Configuration.ApplicationScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("Component_Monitor;Component_Setup;ThermocoupleComponent_ErrorLog")]
      public string P367ConfigPageOrderStr {
         get {
            return ((string)(this["P367ConfigPageOrderStr"]));
         }
      }
      
      [global::System.Configuration.ApplicationScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("Component_Monitor;Component_Setup;ThermocoupleComponent_ErrorLog")]
      public string P368ConfigPageOrderStr {
         get {
            return ((string)(this["P368ConfigPageOrderStr"]));
         }
      }
   }
}
