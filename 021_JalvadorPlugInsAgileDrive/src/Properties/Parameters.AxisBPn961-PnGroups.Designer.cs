namespace Jalvador.PlugIns.AgileDrive.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Parameters {
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn961_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_1_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN961: Encoder position pulse offset.
        /// </summary>
        public static string Str_AxisB_Pn961_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_1_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn961_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_2_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN961: Encoder position pulse offset.
        /// </summary>
        public static string Str_AxisB_Pn961_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_2_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn961_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_3_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN961: Encoder position pulse offset.
        /// </summary>
        public static string Str_AxisB_Pn961_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_3_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to pulse.
        /// </summary>
        public static string Str_AxisB_Pn961_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Encoder position pulse offset.
        /// </summary>
        public static string Str_AxisB_Pn961_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn962_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_0_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN962: Profile target position.
        /// </summary>
        public static string Str_AxisB_Pn962_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_0_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn962_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_1_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN962: Profile target position.
        /// </summary>
        public static string Str_AxisB_Pn962_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_1_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn962_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_2_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN962: Profile target position.
        /// </summary>
        public static string Str_AxisB_Pn962_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_2_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn962_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_3_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN962: Profile target position.
        /// </summary>
        public static string Str_AxisB_Pn962_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_3_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to pulse.
        /// </summary>
        public static string Str_AxisB_Pn962_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Profile target position.
        /// </summary>
        public static string Str_AxisB_Pn962_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn962_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn963_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_0_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN963: Profile acceleration.
        /// </summary>
        public static string Str_AxisB_Pn963_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_0_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn963_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_1_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN963: Profile acceleration.
        /// </summary>
        public static string Str_AxisB_Pn963_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_1_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn963_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_2_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN963: Profile acceleration.
        /// </summary>
        public static string Str_AxisB_Pn963_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_2_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn963_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_3_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN963: Profile acceleration.
        /// </summary>
        public static string Str_AxisB_Pn963_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_3_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1000pulse/s^2.
        /// </summary>
        public static string Str_AxisB_Pn963_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Profile acceleration.
        /// </summary>
        public static string Str_AxisB_Pn963_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn963_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn965_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_0_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN965: Profile override.
        /// </summary>
        public static string Str_AxisB_Pn965_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_0_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn965_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_1_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN965: Profile override.
        /// </summary>
        public static string Str_AxisB_Pn965_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_1_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn965_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_2_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN965: Profile override.
        /// </summary>
        public static string Str_AxisB_Pn965_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_2_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_AxisB_Pn965_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_3_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PN965: Profile override.
        /// </summary>
        public static string Str_AxisB_Pn965_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_3_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to 0.001(profile target factor).
        /// </summary>
        public static string Str_AxisB_Pn965_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Profile override.
        /// </summary>
        public static string Str_AxisB_Pn965_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn965_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn001_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn001_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN001: Command mode selection.
        /// </summary>
        public static string Str_Drive_Pn001_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn001_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN002: Analogue input 1 function.
        /// </summary>
        public static string Str_Drive_Pn002_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn002_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN003: Analogue input 2 function.
        /// </summary>
        public static string Str_Drive_Pn003_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn003_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn004_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn004_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN004: Direction reverse.
        /// </summary>
        public static string Str_Drive_Pn004_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn004_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn005_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn005_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN005: Direction control mode selection.
        /// </summary>
        public static string Str_Drive_Pn005_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn005_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.001rpm.
        /// </summary>
        public static string Str_Drive_Pn006_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn006_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN006: Speed control forward direction max. setting.
        /// </summary>
        public static string Str_Drive_Pn006_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn006_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.001rpm.
        /// </summary>
        public static string Str_Drive_Pn007_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn007_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN007: Speed control reverse direction max. setting.
        /// </summary>
        public static string Str_Drive_Pn007_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn007_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x100mA.
        /// </summary>
        public static string Str_Drive_Pn008_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn008_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN008: T limit setting.
        /// </summary>
        public static string Str_Drive_Pn008_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn008_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x100mA.
        /// </summary>
        public static string Str_Drive_Pn009_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn009_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN009: T limit setting address.
        /// </summary>
        public static string Str_Drive_Pn009_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn009_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x100mA.
        /// </summary>
        public static string Str_Drive_Pn010_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn010_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN010: Emergency stop T limit value.
        /// </summary>
        public static string Str_Drive_Pn010_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn010_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x100mA.
        /// </summary>
        public static string Str_Drive_Pn011_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn011_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN011: Emergency stop T limit value.
        /// </summary>
        public static string Str_Drive_Pn011_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn011_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn012_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn012_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN012: Emergency stop.
        /// </summary>
        public static string Str_Drive_Pn012_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn012_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn013_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn013_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN013: Free-run stop.
        /// </summary>
        public static string Str_Drive_Pn013_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn013_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn014_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn014_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN014: Stop mode for main circuit OFF.
        /// </summary>
        public static string Str_Drive_Pn014_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn014_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x100mA.
        /// </summary>
        public static string Str_Drive_Pn015_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn015_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN015: Stop mode during over travel.
        /// </summary>
        public static string Str_Drive_Pn015_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn015_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn016_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn016_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN016: Stop mode for servo OFF.
        /// </summary>
        public static string Str_Drive_Pn016_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn016_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn017_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn017_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN017: Over travel line allowable holdup setting.
        /// </summary>
        public static string Str_Drive_Pn017_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn017_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 0.001 Vs.
        /// </summary>
        public static string Str_Drive_Pn1325_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn1325_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN1325: C-axis rated speed.
        /// </summary>
        public static string Str_Drive_Pn1325_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn1325_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN002_AI1_Fun.
        /// </summary>
        public static string Str_Drive_Pn2002_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2002_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2003: Analogic input 2 function.
        /// </summary>
        public static string Str_Drive_Pn2003_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2003_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2004: Analogic input 3 function.
        /// </summary>
        public static string Str_Drive_Pn2004_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2004_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2005: Analogic input 4 function.
        /// </summary>
        public static string Str_Drive_Pn2005_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2005_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2006: Analogic input 5 dead zone.
        /// </summary>
        public static string Str_Drive_Pn2006_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2006_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2007: Analogic input 6 dead zone.
        /// </summary>
        public static string Str_Drive_Pn2007_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2007_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2008: Analogic input 7 gain.
        /// </summary>
        public static string Str_Drive_Pn2008_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2008_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2009: Analogic input 8 filter.
        /// </summary>
        public static string Str_Drive_Pn2009_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2009_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2010: Analogic input 9 delay.
        /// </summary>
        public static string Str_Drive_Pn2010_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2010_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2011: Analogic input monitoring 1 low position.
        /// </summary>
        public static string Str_Drive_Pn2011_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2011_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2012: Analogic input monitoring 1 high position.
        /// </summary>
        public static string Str_Drive_Pn2012_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2012_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2013: Analogic input monitoring 2 low position.
        /// </summary>
        public static string Str_Drive_Pn2013_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2013_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2014_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2014_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2014: Analogic input monitoring 2 high position.
        /// </summary>
        public static string Str_Drive_Pn2014_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2014_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2015_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2015_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2015: Analogic input monitoring 3 low position.
        /// </summary>
        public static string Str_Drive_Pn2015_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2015_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2016_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2016_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2016: Analogic input monitoring 3 high position.
        /// </summary>
        public static string Str_Drive_Pn2016_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2016_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2017_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2017_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2017: Analogic input monitoring 4 low position.
        /// </summary>
        public static string Str_Drive_Pn2017_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2017_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2018: Analogic input monitoring 4 high position.
        /// </summary>
        public static string Str_Drive_Pn2018_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2018_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2019: Analogic input monitoring 5 low position.
        /// </summary>
        public static string Str_Drive_Pn2019_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2019_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2020_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2020_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2020: Analogic input monitoring 5 high position.
        /// </summary>
        public static string Str_Drive_Pn2020_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2020_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2021_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2021_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2021: Analogic input monitoring 6 low position.
        /// </summary>
        public static string Str_Drive_Pn2021_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2021_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2022: Analogic input monitoring 6 high position.
        /// </summary>
        public static string Str_Drive_Pn2022_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2022_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2023: Analogic input monitoring 7 low position.
        /// </summary>
        public static string Str_Drive_Pn2023_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2023_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2024_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2024_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2024: Analogic input monitoring 7 high position.
        /// </summary>
        public static string Str_Drive_Pn2024_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2024_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2025: Analogic input monitoring 8 low position.
        /// </summary>
        public static string Str_Drive_Pn2025_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2025_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2026_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2026_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2026: Analogic input monitoring 8 high position.
        /// </summary>
        public static string Str_Drive_Pn2026_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2026_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2027_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2027_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2027: Analogic input monitoring 9 low position.
        /// </summary>
        public static string Str_Drive_Pn2027_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2027_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.004718V.
        /// </summary>
        public static string Str_Drive_Pn2028_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2028_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2028: Analogic input monitoring 9 high position.
        /// </summary>
        public static string Str_Drive_Pn2028_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2028_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2029: Internal speed 1.
        /// </summary>
        public static string Str_Drive_Pn2029_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2029_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1rpm.
        /// </summary>
        public static string Str_Drive_Pn2030_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2030_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2030: Internal speed 2.
        /// </summary>
        public static string Str_Drive_Pn2030_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2030_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1rpm.
        /// </summary>
        public static string Str_Drive_Pn2031_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2031_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2031: Internal speed 3.
        /// </summary>
        public static string Str_Drive_Pn2031_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2031_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1rpm.
        /// </summary>
        public static string Str_Drive_Pn2032_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2032_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2032: Internal speed 4.
        /// </summary>
        public static string Str_Drive_Pn2032_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2032_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn2033_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2033_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2033: Internal speed 1 Th/Th2 switch.
        /// </summary>
        public static string Str_Drive_Pn2033_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2033_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2034: Internal speed 1 Th/Th2 switch speed.
        /// </summary>
        public static string Str_Drive_Pn2034_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2034_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.001 Vs.
        /// </summary>
        public static string Str_Drive_Pn2035_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2035_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2035: Speed 1 acceleration time.
        /// </summary>
        public static string Str_Drive_Pn2035_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2035_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.001 Vs.
        /// </summary>
        public static string Str_Drive_Pn2036_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2036_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2036: Speed 1 deceleration time.
        /// </summary>
        public static string Str_Drive_Pn2036_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2036_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2037: Internal 2nd speed 2 Tf/Tf2 switch.
        /// </summary>
        public static string Str_Drive_Pn2037_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2037_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2038: Internal speed 1 Tf/Tf2 switch speed.
        /// </summary>
        public static string Str_Drive_Pn2038_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2038_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2039: Forward external speed limit.
        /// </summary>
        public static string Str_Drive_Pn2039_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2039_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1rpm.
        /// </summary>
        public static string Str_Drive_Pn2040_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2040_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2041: Reverse external speed limit.
        /// </summary>
        public static string Str_Drive_Pn2041_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2041_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2042: Forward rotation T limit.
        /// </summary>
        public static string Str_Drive_Pn2042_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2042_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x100mA.
        /// </summary>
        public static string Str_Drive_Pn2043_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2043_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2044: Reverse rotation T limit.
        /// </summary>
        public static string Str_Drive_Pn2044_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2044_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x100mA.
        /// </summary>
        public static string Str_Drive_Pn2045_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2045_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized unit description of PN2046.
        /// </summary>
        public static string Str_Drive_Pn2046_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2046_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2046: Load rotation inertia.
        /// </summary>
        public static string Str_Drive_Pn2046_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2046_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized unit description of PN2047.
        /// </summary>
        public static string Str_Drive_Pn2047_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2047_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2047: Speed loop gain.
        /// </summary>
        public static string Str_Drive_Pn2047_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2047_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.01Hz.
        /// </summary>
        public static string Str_Drive_Pn2048_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2048_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2048: Speed loop integral time constant.
        /// </summary>
        public static string Str_Drive_Pn2048_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2048_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x0.1us.
        /// </summary>
        public static string Str_Drive_Pn2049_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2049_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2049: Speed loop low-pass filter time constant.
        /// </summary>
        public static string Str_Drive_Pn2049_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2049_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2050: P gain/PI switch.
        /// </summary>
        public static string Str_Drive_Pn2050_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2050_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2051: P gain/PI switch speed.
        /// </summary>
        public static string Str_Drive_Pn2051_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2051_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2052: P gain/PI switch T instruction.
        /// </summary>
        public static string Str_Drive_Pn2052_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2052_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1rpm/s.
        /// </summary>
        public static string Str_Drive_Pn2053_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2053_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2053: P gain/PI switch Acceleration.
        /// </summary>
        public static string Str_Drive_Pn2053_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2053_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2054: P gain/PI switch position instruction.
        /// </summary>
        public static string Str_Drive_Pn2054_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2054_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2055: P gain/PI switch accumulated offset pulse.
        /// </summary>
        public static string Str_Drive_Pn2055_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2055_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2056: Position loop 1 gain.
        /// </summary>
        public static string Str_Drive_Pn2056_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2056_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2057: Position loop 2 gain.
        /// </summary>
        public static string Str_Drive_Pn2057_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2057_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2058: Position feed-forward gain.
        /// </summary>
        public static string Str_Drive_Pn2058_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2058_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2059: Position feed-forward filter.
        /// </summary>
        public static string Str_Drive_Pn2059_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2059_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2060: Position instruction filter.
        /// </summary>
        public static string Str_Drive_Pn2060_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2060_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to pulse.
        /// </summary>
        public static string Str_Drive_Pn2061_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2061_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2061: Positioning completion range 1.
        /// </summary>
        public static string Str_Drive_Pn2061_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2061_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to pulse.
        /// </summary>
        public static string Str_Drive_Pn2062_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2062_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2062: Positioning completion range 2.
        /// </summary>
        public static string Str_Drive_Pn2062_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2062_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2063: Excessive position error alarm value.
        /// </summary>
        public static string Str_Drive_Pn2063_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2063_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x10pulse.
        /// </summary>
        public static string Str_Drive_Pn2064_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2064_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2064: Excessive position error warning setting.
        /// </summary>
        public static string Str_Drive_Pn2064_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2064_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x1.
        /// </summary>
        public static string Str_Drive_Pn2065_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2065_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2065: Position error excess alarm at servo ON.
        /// </summary>
        public static string Str_Drive_Pn2065_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2065_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x256pulse.
        /// </summary>
        public static string Str_Drive_Pn2066_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2066_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2066: Position error excess alarm value at servo ON.
        /// </summary>
        public static string Str_Drive_Pn2066_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2066_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized unit description of PN2067.
        /// </summary>
        public static string Str_Drive_Pn2067_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2067_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN2067: Hardware limit alarm encoder pulse difference value.
        /// </summary>
        public static string Str_Drive_Pn2067_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn2067_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to pulse.
        /// </summary>
        public static string Str_Drive_Pn535_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn535_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN535: Pulse output source selection.
        /// </summary>
        public static string Str_Drive_Pn535_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn535_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to m/s.
        /// </summary>
        public static string Str_Drive_Pn536_Description {
            get {
                return ResourceManager.GetString("Str_Drive_Pn536_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PN536: LVDT analog output source selection.
        /// </summary>
        public static string Str_Drive_Pn536_Name {
            get {
                return ResourceManager.GetString("Str_Drive_Pn536_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motor and command selection parameter.
        /// </summary>
        public static string StrPnGroup_0_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_0_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input signal seletion parameter.
        /// </summary>
        public static string StrPnGroup_1_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_1_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Analog input signal parameter.
        /// </summary>
        public static string StrPnGroup_11_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_11_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application function options.
        /// </summary>
        public static string StrPnGroup_2_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_2_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Torque limit setting parameter.
        /// </summary>
        public static string StrPnGroup_3_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_3_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Over trave stop mode setting parameter.
        /// </summary>
        public static string StrPnGroup_4_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_4_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed loop setting parameter.
        /// </summary>
        public static string StrPnGroup_5_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_5_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Position loop setting parameter.
        /// </summary>
        public static string StrPnGroup_6_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_6_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm setting parameter.
        /// </summary>
        public static string StrPnGroup_7_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_7_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power parameter setting.
        /// </summary>
        public static string StrPnGroup_8_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_8_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Monitor output signal setting.
        /// </summary>
        public static string StrPnGroup_9_Name {
            get {
                return ResourceManager.GetString("StrPnGroup_9_Name", resourceCulture);
            }
        }
    }
}
