namespace Jalvador.PlugIns.TableViewer.Properties {
    /// <summary>
    ///   The table viewer's own strings.
    /// </summary>
    public class Localizable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Localizable() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.TableViewer.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Address.
        /// </summary>
        public static string StrAddress {
            get {
                return ResourceManager.GetString("StrAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click for advanced edit.
        /// </summary>
        public static string StrClickForAdvancedEdit {
            get {
                return ResourceManager.GetString("StrClickForAdvancedEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description:.
        /// </summary>
        public static string StrDescription_ {
            get {
                return ResourceManager.GetString("StrDescription_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format of the CSV file is not correct. CSV file should have address column and description column..
        /// </summary>
        public static string StrFormatOfTheCsvFileIsNotCorrect_CSVFileShouldHaveAdressColumnAndDescriptionColumn_ {
            get {
                return ResourceManager.GetString("StrFormatOfTheCsvFileIsNotCorrect_CSVFileShouldHaveAdressColumnAndDescriptionColumn_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import.
        /// </summary>
        public static string StrImport {
            get {
                return ResourceManager.GetString("StrImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please check which ranges will be imported..
        /// </summary>
        public static string StrPleaseCheckWhichRangesWillBeImported_ {
            get {
                return ResourceManager.GetString("StrPleaseCheckWhichRangesWillBeImported_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is more than one address {0} in the file with different description..
        /// </summary>
        public static string StrThereIsMoreThanOneAddress_0_InTheFileWithDifferentDescription_ {
            get {
                return ResourceManager.GetString("StrThereIsMoreThanOneAddress_0_InTheFileWithDifferentDescription_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is more than one range {0}-{1} in the file with different description..
        /// </summary>
        public static string StrThereIsMoreThanOneRange_0_1_InTheFileWithDifferentDescription_ {
            get {
                return ResourceManager.GetString("StrThereIsMoreThanOneRange_0_1_InTheFileWithDifferentDescription_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to import the file. File has following errors: {0}.
        /// </summary>
        public static string StrUnableToImportTheFile_FileHaveFollowingErrors_0_ {
            get {
                return ResourceManager.GetString("StrUnableToImportTheFile_FileHaveFollowingErrors_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Old description: {1} New description: {2}.
        /// </summary>
        public static string Str_Range_RangeText_OldDescription_Range_Description_NewDescription_rangeDescription_ {
            get {
                return ResourceManager.GetString("Str_Range_RangeText_OldDescription_Range_Description_NewDescription_rangeDescription_", resourceCulture);
            }
        }
    }
}
