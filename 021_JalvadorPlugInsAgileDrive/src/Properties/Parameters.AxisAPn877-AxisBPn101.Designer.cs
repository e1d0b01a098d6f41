#pragma warning disable 1591

namespace Jalvador.PlugIns.AgileDrive.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Parameters {
        
        public static string Str_AxisA_Pn877_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn877_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn878_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn878_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn878_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn878_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn879_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn879_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn879_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn879_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn880_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn880_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn880_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn880_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn881_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn881_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn881_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn881_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn885_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn885_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn895_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn895_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn916_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn916_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn916_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn916_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn917_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn917_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn917_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn917_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_4_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_4_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn921_4_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn921_4_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn922_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn922_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn922_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn922_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn923_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn923_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn923_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn923_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn924_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn924_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn924_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn924_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn925_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn925_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn925_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn925_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn928_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn928_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn928_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn928_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn929_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn929_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn929_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn929_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn932_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn932_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn932_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn932_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn942_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn942_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn942_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn942_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn943_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn943_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn943_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn943_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn952_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn952_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn952_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn952_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn953_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn953_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn953_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn953_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn960_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn960_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn961_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn961_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn962_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn962_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn963_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn963_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn965_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn965_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn001_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn001_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn002_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn002_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn003_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn003_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn004_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn004_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn005_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn005_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn006_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn006_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn100_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn100_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn101_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn101_Description", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
