namespace Jalvador.PlugIns.AgileDrive.Properties {
    
    
    public partial class Parameters {
        
        public static string Str_AxisA_Pn174_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn174_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn174_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn174_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn175_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn175_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn175_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn175_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn176_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn176_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn176_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn176_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn177_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn177_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn177_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn177_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn178_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn178_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn178_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn178_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn181_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn181_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn181_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn181_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn182_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn182_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn183_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn183_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn184_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn184_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn184_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn184_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn185_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn185_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn186_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn186_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn187_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn187_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn187_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn187_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn188_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn188_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn189_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn189_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn306_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn306_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn306_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn306_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn307_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn307_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn307_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn307_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn323_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn323_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn323_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn323_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn401_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn401_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn402_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn402_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn405_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn405_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn505_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn505_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn505_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn505_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn506_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn506_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn506_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn506_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn507_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn507_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn507_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn507_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn508_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn508_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn508_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn508_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn511_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn511_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn518_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn518_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn518_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn518_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn519_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn519_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn519_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn519_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn521_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn521_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn534_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn534_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn720_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn720_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn720_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn720_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn724_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn724_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn724_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn724_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn725_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn725_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn725_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn725_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn726_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn726_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn726_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn726_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn800_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn800_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn801_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn801_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn802_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn802_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn802_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn802_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn804_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn804_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn804_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn804_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn805_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn805_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn805_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn805_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn806_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn806_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn806_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn806_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn807_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn807_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn807_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn807_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn808_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn808_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn808_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn808_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn809_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn809_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn809_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn809_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn810_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn810_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn810_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn810_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn811_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn811_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn811_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn811_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn812_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn812_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn812_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn812_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn813_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn813_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn813_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn813_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn814_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn814_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn814_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn814_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn815_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn815_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn815_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn815_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn816_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn816_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn816_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn816_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn817_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn817_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn817_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn817_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn818_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn818_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn818_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn818_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn819_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn819_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn819_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn819_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn820_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn820_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn820_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn820_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn821_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn821_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn821_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn821_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn822_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn822_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn822_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn822_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn823_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn823_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn823_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn823_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn824_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn824_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn824_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn824_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn825_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn825_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn825_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn825_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn826_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn826_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn826_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn826_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn827_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn827_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn827_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn827_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn828_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn828_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn828_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn828_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn829_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn829_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn829_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn829_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn830_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn830_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn830_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn830_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn831_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn831_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn831_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn831_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn832_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn832_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn832_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn832_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn833_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn833_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn833_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn833_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn834_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn834_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn834_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn834_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn835_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn835_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn835_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn835_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn836_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn836_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn836_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn836_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn837_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn837_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn837_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn837_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn838_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn838_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn838_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn838_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn839_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn839_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn839_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn839_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn840_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn840_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn840_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn840_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn841_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn841_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn841_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn841_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn842_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn842_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn842_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn842_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn843_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn843_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn843_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn843_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn844_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn844_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn844_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn844_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn845_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn845_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn845_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn845_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn846_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn846_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn846_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn846_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_2_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_2_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_2_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_2_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_3_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_3_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_3_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_3_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn875_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn875_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn877_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn877_Description", resourceCulture);
            }
        }
    }
}
