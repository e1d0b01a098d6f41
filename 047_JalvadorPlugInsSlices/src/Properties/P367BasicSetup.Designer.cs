namespace Jalvador.PlugIns.Slices.Properties {
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
   [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
   [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
   public class P367BasicSetup {
      
      private static global::System.Resources.ResourceManager resourceMan;
      
      private static global::System.Globalization.CultureInfo resourceCulture;
      
      [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
      internal P367BasicSetup() {
      }
      
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      public static global::System.Resources.ResourceManager ResourceManager {
         get {
            if ((resourceMan == null)) {
               global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.Slices.Properties.P367BasicSetup", typeof(P367BasicSetup).Assembly);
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
      
      public static string BS_G_0 {
         get {
            return ResourceManager.GetString("BS_G_0", resourceCulture);
         }
      }
      
      public static string BS_G_1 {
         get {
            return ResourceManager.GetString("BS_G_1", resourceCulture);
         }
      }
      
      public static string BS_G_2 {
         get {
            return ResourceManager.GetString("BS_G_2", resourceCulture);
         }
      }
      
      public static string BS_G_3 {
         get {
            return ResourceManager.GetString("BS_G_3", resourceCulture);
         }
      }
      
      public static string BS_PN_D_LI_AssignedTo {
         get {
            return ResourceManager.GetString("BS_PN_D_LI_AssignedTo", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_CJS_External {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_CJS_External", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_CJS_Internal {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_CJS_Internal", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_NotMapped {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_NotMapped", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_Type_E {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_Type_E", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_Type_J {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_Type_J", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_Type_K {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_Type_K", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_Type_OFF {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_Type_OFF", resourceCulture);
         }
      }
      
      public static string BS_PN_V_LI_Type_T {
         get {
            return ResourceManager.GetString("BS_PN_V_LI_Type_T", resourceCulture);
         }
      }
   }
}
