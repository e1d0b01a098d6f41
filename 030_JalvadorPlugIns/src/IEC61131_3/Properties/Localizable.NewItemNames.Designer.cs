namespace Jalvador.PlugIns.IEC61131_3.Properties {
    public partial class Localizable {

        /// <summary>
        ///   Looks up a localized string similar to SpyList.
        /// </summary>
        public static string StrNewSpyList {
            get {
                return ResourceManager.GetString("StrNewSpyList", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recipe.
        /// </summary>
        public static string StrNewRecipe {
            get {
                return ResourceManager.GetString("StrNewRecipe", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to NewFolder.
        /// </summary>
        public static string StrNewFolder {
            get {
                return ResourceManager.GetString("StrNewFolder", resourceCulture);
            }
        }
    }
}
