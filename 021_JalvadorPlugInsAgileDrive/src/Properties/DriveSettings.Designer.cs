namespace Jalvador.PlugIns.AgileDrive.Properties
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
    [global::System.Configuration.DefaultSettingValueAttribute("Component_Setup;SolnoZoComponent_Tuning;JalvadorDX1DriveComponent_Tuning;Jalvador" +
        "AgileDriveComponent_Scope;Component_Alarms;Component_Monitor;Component_Paramete" +
        "rs;Component_MotorInfo")]
    public string ConfigPageOrderStr
    {
      get
      {
        return ((string)(this["ConfigPageOrderStr"]));
      }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("250")]
    public int PollMonitorTimeoutMS
    {
      get
      {
        return ((int)(this["PollMonitorTimeoutMS"]));
      }
      set
      {
        this["PollMonitorTimeoutMS"] = value;
      }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool SupportsSafteyOperation
    {
      get
      {
        return ((bool)(this["SupportsSafteyOperation"]));
      }
      set
      {
        this["SupportsSafteyOperation"] = value;
      }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("16000")]
    public int CableBreakProtectionTimeout
    {
      get
      {
        return ((int)(this["CableBreakProtectionTimeout"]));
      }
      set
      {
        this["CableBreakProtectionTimeout"] = value;
      }
    }
  }
}
