namespace Jalvador.SharedLibrary.Properties {
    
    
    /// <summary>
    ///   The titles of the binding kinds, read through the same resource manager.
    /// </summary>
    public partial class Localizable {
        
        public static string TitleVR {
            get {
                return ResourceManager.GetString("TitleVR", resourceCulture);
            }
        }
        
        public static string TitleTABLE {
            get {
                return ResourceManager.GetString("TitleTABLE", resourceCulture);
            }
        }
        
        public static string TitleTableBit {
            get {
                return ResourceManager.GetString("TitleTableBit", resourceCulture);
            }
        }
        
        public static string TitleUnknown {
            get {
                return ResourceManager.GetString("TitleUnknown", resourceCulture);
            }
        }
    }
}
