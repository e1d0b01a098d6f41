namespace Jalvador.PlugIns.AgileDrive.Properties {
    public partial class Parameters {

        public static string Str_AxisB_Pn800_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn800_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn800_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn800_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn800_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn800_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn800_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn800_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn801_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn801_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn802_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn802_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn802_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn802_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn804_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn804_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn804_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn804_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn805_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn805_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn805_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn805_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn806_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn806_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn806_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn806_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn807_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn807_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn807_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn807_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn808_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn808_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn808_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn808_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn809_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn809_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn809_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn809_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn810_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn810_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn810_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn810_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn811_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn811_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn811_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn811_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn812_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn812_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn812_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn812_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn813_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn813_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn813_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn813_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn814_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn814_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn814_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn814_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn815_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn815_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn815_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn815_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn816_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn816_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn816_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn816_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn817_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn817_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn817_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn817_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn818_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn818_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn818_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn818_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn819_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn819_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn819_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn819_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn820_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn820_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn820_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn820_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn821_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn821_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn821_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn821_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn822_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn822_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn822_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn822_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn823_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn823_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn823_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn823_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn824_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn824_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn824_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn824_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn825_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn825_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn825_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn825_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn826_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn826_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn826_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn826_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn827_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn827_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn827_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn827_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn828_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn828_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn828_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn828_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn829_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn829_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn829_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn829_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn830_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn830_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn830_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn830_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn831_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn831_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn831_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn831_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn832_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn832_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn832_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn832_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn833_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn833_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn833_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn833_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn834_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn834_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn834_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn834_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn835_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn835_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn835_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn835_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn836_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn836_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn836_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn836_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn837_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn837_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn837_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn837_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn838_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn838_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn838_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn838_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn839_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn839_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn839_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn839_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn840_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn840_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn840_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn840_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn841_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn841_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn841_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn841_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn842_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn842_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn842_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn842_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn843_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn843_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn843_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn843_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn844_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn844_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn844_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn844_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn845_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn845_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn845_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn845_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn846_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn846_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn846_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn846_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn875_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn875_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn877_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn877_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn877_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn877_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn878_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn878_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn878_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn878_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn879_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn879_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn879_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn879_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn880_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn880_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn880_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn880_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn881_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn881_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn881_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn881_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn885_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn885_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn895_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn895_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn916_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn916_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn916_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn916_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn917_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn917_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn917_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn917_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_4_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_4_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn921_4_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn921_4_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn922_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn922_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn922_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn922_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn923_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn923_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn923_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn923_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn924_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn924_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn924_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn924_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn925_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn925_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn925_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn925_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn928_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn928_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn928_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn928_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn929_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn929_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn929_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn929_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn932_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn932_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn932_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn932_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn942_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn942_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn942_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn942_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn943_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn943_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn943_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn943_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn952_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn952_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn952_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn952_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn953_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn953_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn953_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn953_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn960_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn960_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn961_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisB_Pn961_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisB_Pn961_0_Name", resourceCulture);
            }
        }
    }
}
