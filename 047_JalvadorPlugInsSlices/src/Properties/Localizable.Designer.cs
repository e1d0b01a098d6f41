namespace Jalvador.PlugIns.Slices.Properties {
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
   [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
   [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
   public class Localizable {
      
      private static global::System.Resources.ResourceManager resourceMan;
      
      private static global::System.Globalization.CultureInfo resourceCulture;
      
      [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
      internal Localizable() {
      }
      
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      public static global::System.Resources.ResourceManager ResourceManager {
         get {
            if ((resourceMan == null)) {
               global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.Slices.Properties.Localizable", typeof(Localizable).Assembly);
               resourceMan = temp;
            }
            return resourceMan;
         }
      }
      
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      public static global::System.Globalization.CultureInfo Culture {
         get {
            return resourceCulture;
         }
         set {
            resourceCulture = value;
         }
      }
      
      public static string PlugInDescription {
         get {
            return ResourceManager.GetString("PlugInDescription", resourceCulture);
         }
      }
      
      public static string PlugInFriendlyName {
         get {
            return ResourceManager.GetString("PlugInFriendlyName", resourceCulture);
         }
      }
      
      public static string Str_Monitor301_Name {
         get {
            return ResourceManager.GetString("Str_Monitor301_Name", resourceCulture);
         }
      }

      public static string StrCH_ {
         get {
            return ResourceManager.GetString("StrCH_", resourceCulture);
         }
      }

      public static string StrCH0Timeout {
         get {
            return ResourceManager.GetString("StrCH0Timeout", resourceCulture);
         }
      }

      public static string StrCH1Timeout {
         get {
            return ResourceManager.GetString("StrCH1Timeout", resourceCulture);
         }
      }

      public static string StrCH2Timeout {
         get {
            return ResourceManager.GetString("StrCH2Timeout", resourceCulture);
         }
      }

      public static string StrCH3Timeout {
         get {
            return ResourceManager.GetString("StrCH3Timeout", resourceCulture);
         }
      }

      public static string StrErrorLog {
         get {
            return ResourceManager.GetString("StrErrorLog", resourceCulture);
         }
      }
      
      public static string StrErrorSaveBasicSetupToSTARTUP {
         get {
            return ResourceManager.GetString("StrErrorSaveBasicSetupToSTARTUP", resourceCulture);
         }
      }

      public static string StrHeartbeat {
         get {
            return ResourceManager.GetString("StrHeartbeat", resourceCulture);
         }
      }

      public static string StrHeartbeatTimeoutRelay_0_ {
         get {
            return ResourceManager.GetString("StrHeartbeatTimeoutRelay_0_", resourceCulture);
         }
      }
      
      public static string StrOnlyInSyncMode {
         get {
            return ResourceManager.GetString("StrOnlyInSyncMode", resourceCulture);
         }
      }
      
      public static string StrOutputControl {
         get {
            return ResourceManager.GetString("StrOutputControl", resourceCulture);
         }
      }
      
      public static string StrRelay_0_ {
         get {
            return ResourceManager.GetString("StrRelay_0_", resourceCulture);
         }
      }
      
      public static string StrRelay_0_IsDisabled {
         get {
            return ResourceManager.GetString("StrRelay_0_IsDisabled", resourceCulture);
         }
      }

      public static string StrSaveToStartupProgram {
         get {
            return ResourceManager.GetString("StrSaveToStartupProgram", resourceCulture);
         }
      }

      public static string StrThermocouple_0_ {
         get {
            return ResourceManager.GetString("StrThermocouple_0_", resourceCulture);
         }
      }
      
      public static string StrTimeout {
         get {
            return ResourceManager.GetString("StrTimeout", resourceCulture);
         }
      }

      public static string StrTimestamp_ms_ {
         get {
            return ResourceManager.GetString("StrTimestamp_ms_", resourceCulture);
         }
      }

      public static string StrUpdate {
         get {
            return ResourceManager.GetString("StrUpdate", resourceCulture);
         }
      }

      public static string StrWriteToStartup {
         get {
            return ResourceManager.GetString("StrWriteToStartup", resourceCulture);
         }
      }
   }
}
