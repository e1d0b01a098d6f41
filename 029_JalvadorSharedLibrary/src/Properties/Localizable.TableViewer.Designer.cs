namespace Jalvador.SharedLibrary.Properties {
    
    
    /// <summary>
    ///   The titles of the table and VR viewers, read through the same resource manager.
    /// </summary>
    public partial class Localizable {
        
        /// <summary>
        ///   Looks up a localized string similar to Table Viewer.
        /// </summary>
        public static string TitleTableViewer {
            get {
                return ResourceManager.GetString("TitleTableViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VR Viewer.
        /// </summary>
        public static string TitleVRViewer {
            get {
                return ResourceManager.GetString("TitleVRViewer", resourceCulture);
            }
        }
    }
}
