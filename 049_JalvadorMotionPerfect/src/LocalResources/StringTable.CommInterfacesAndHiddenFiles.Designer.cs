namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        public static string HyperLinkSynchronisePrograms {
            get {
                return ResourceManager.GetString("HyperLinkSynchronisePrograms", resourceCulture);
            }
        }
        
        public static string MenuItemEditCommInterface {
            get {
                return ResourceManager.GetString("MenuItemEditCommInterface", resourceCulture);
            }
        }
        
        public static string MenuItemRescanCommInterfaces {
            get {
                return ResourceManager.GetString("MenuItemRescanCommInterfaces", resourceCulture);
            }
        }
        
        public static string TitleItemsTool {
            get {
                return ResourceManager.GetString("TitleItemsTool", resourceCulture);
            }
        }
        
        public static string TitleTempItems {
            get {
                return ResourceManager.GetString("TitleTempItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to export hidden files like backup and undo files?.
        /// </summary>
        public static string StrDoYouWantToExportHiddenFilesLikeBackupAndUndoFiles {
            get {
                return ResourceManager.GetString("StrDoYouWantToExportHiddenFilesLikeBackupAndUndoFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes, include.
        /// </summary>
        public static string StrYesInclude {
            get {
                return ResourceManager.GetString("StrYesInclude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to all hidden files.
        /// </summary>
        public static string StrAllHiddenFiles {
            get {
                return ResourceManager.GetString("StrAllHiddenFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No, exclude backups.
        /// </summary>
        public static string StrNoExcludeBackups {
            get {
                return ResourceManager.GetString("StrNoExcludeBackups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string StrCancel {
            get {
                return ResourceManager.GetString("StrCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the operation.
        /// </summary>
        public static string StrTheOperation {
            get {
                return ResourceManager.GetString("StrTheOperation", resourceCulture);
            }
        }
    }
}
