namespace Jalvador.PlugIns.TagFileSupport.Properties {
    /// <summary>
    ///   一個強類型的資源類別，用以尋找當地語系的字串等等。
    /// </summary>
    // 這個類別是自動產生的，透過 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具。
    // 若要加入或移除成員，編輯您的 .ResX 檔，然後再重新執行 ResGen
    // (利用 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Localizable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localizable() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.TagFileSupport.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對象是所有
        ///   使用這個強類型資源類別的資源查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 使用中 的當地語系字串。
        /// </summary>
        public static string ActiveStr {
            get {
                return ResourceManager.GetString("ActiveStr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 取消 的當地語系字串。
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 確認設定 的當地語系字串。
        /// </summary>
        public static string Confirm {
            get {
                return ResourceManager.GetString("Confirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 描述ID 的當地語系字串。
        /// </summary>
        public static string DescriptionID {
            get {
                return ResourceManager.GetString("DescriptionID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 人機資訊 的當地語系字串。
        /// </summary>
        public static string DeviceInfo {
            get {
                return ResourceManager.GetString("DeviceInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 人機名稱 的當地語系字串。
        /// </summary>
        public static string DeviceName {
            get {
                return ResourceManager.GetString("DeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 輸入人機名稱 的當地語系字串。
        /// </summary>
        public static string DeviceToolTip {
            get {
                return ResourceManager.GetString("DeviceToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 人機類型 的當地語系字串。
        /// </summary>
        public static string DeviceType {
            get {
                return ResourceManager.GetString("DeviceType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 人機型號 的當地語系字串。
        /// </summary>
        public static string DeviceTypeInfo {
            get {
                return ResourceManager.GetString("DeviceTypeInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 輸出格式 的當地語系字串。
        /// </summary>
        public static string ExportFormat {
            get {
                return ResourceManager.GetString("ExportFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 輸出範圍 的當地語系字串。
        /// </summary>
        public static string ExportRange {
            get {
                return ResourceManager.GetString("ExportRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 輸出結果 的當地語系字串。
        /// </summary>
        public static string ExportResult {
            get {
                return ResourceManager.GetString("ExportResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 當您完成設定並按下完成鈕後，就會開始輸出標籤檔。 的當地語系字串。
        /// </summary>
        public static string FinishPrompt {
            get {
                return ResourceManager.GetString("FinishPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 人機簡稱 的當地語系字串。
        /// </summary>
        public static string FriendlyName {
            get {
                return ResourceManager.GetString("FriendlyName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 人機製造商 的當地語系字串。
        /// </summary>
        public static string Manufacturer {
            get {
                return ResourceManager.GetString("Manufacturer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 設定人機製造商 的當地語系字串。
        /// </summary>
        public static string ManufacturerInfo {
            get {
                return ResourceManager.GetString("ManufacturerInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 標籤檔輸出精靈 的當地語系字串。
        /// </summary>
        public static string mhTagFileExport {
            get {
                return ResourceManager.GetString("mhTagFileExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 未啟用 的當地語系字串。
        /// </summary>
        public static string NoActiveStr {
            get {
                return ResourceManager.GetString("NoActiveStr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 未設定人機名稱 的當地語系字串。
        /// </summary>
        public static string NoDeviceStr {
            get {
                return ResourceManager.GetString("NoDeviceStr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 未同步 的當地語系字串。
        /// </summary>
        public static string NoSyncStr {
            get {
                return ResourceManager.GetString("NoSyncStr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Soft-Link (LP ActiveX Control) 的當地語系字串。
        /// </summary>
        public static string ProDeviceName {
            get {
                return ResourceManager.GetString("ProDeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 驅動設定介面 的當地語系字串。
        /// </summary>
        public static string SetConfigTitle {
            get {
                return ResourceManager.GetString("SetConfigTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 地址(位置) 的當地語系字串。
        /// </summary>
        public static string StrAddressLabel {
            get {
                return ResourceManager.GetString("StrAddressLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 士林 的當地語系字串。
        /// </summary>
        public static string StrEstun {
            get {
                return ResourceManager.GetString("StrEstun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 士林DOP觸控螢幕 的當地語系字串。
        /// </summary>
        public static string StrEstun2 {
            get {
                return ResourceManager.GetString("StrEstun2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 士林觸控螢幕 (Enhanced NS系列，Switch及Delta，三達HMI) 的當地語系字串。
        /// </summary>
        public static string StrEstunNote {
            get {
                return ResourceManager.GetString("StrEstunNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 匯出標籤檔時發生異常： 的當地語系字串。
        /// </summary>
        public static string StrException {
            get {
                return ResourceManager.GetString("StrException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 可設定輸出標籤的變數 的當地語系字串。
        /// </summary>
        public static string StrExportDescription {
            get {
                return ResourceManager.GetString("StrExportDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 未選擇檔案 的當地語系字串。
        /// </summary>
        public static string StrNoFileSelected_ {
            get {
                return ResourceManager.GetString("StrNoFileSelected_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 請選擇要輸出標籤檔的變數群組 的當地語系字串。
        /// </summary>
        public static string StrSelectDescription {
            get {
                return ResourceManager.GetString("StrSelectDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 設定 的當地語系字串。
        /// </summary>
        public static string StrSetup {
            get {
                return ResourceManager.GetString("StrSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 標籤檔輸出設定 的當地語系字串。
        /// </summary>
        public static string StrSetupDescription {
            get {
                return ResourceManager.GetString("StrSetupDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 變數名稱 的當地語系字串。
        /// </summary>
        public static string StrTagName {
            get {
                return ResourceManager.GetString("StrTagName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 威綸通 的當地語系字串。
        /// </summary>
        public static string StrWeinView {
            get {
                return ResourceManager.GetString("StrWeinView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 威綸通HMI 的當地語系字串。
        /// </summary>
        public static string StrWeinviewNote {
            get {
                return ResourceManager.GetString("StrWeinviewNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 信捷 的當地語系字串。
        /// </summary>
        public static string StrXinJe {
            get {
                return ResourceManager.GetString("StrXinJe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 信捷HMI TGA2070-THx 的當地語系字串。
        /// </summary>
        public static string StrXinJeNote {
            get {
                return ResourceManager.GetString("StrXinJeNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 輸出標籤檔(TagFile) 的當地語系字串。
        /// </summary>
        public static string ttTagFileExport {
            get {
                return ResourceManager.GetString("ttTagFileExport", resourceCulture);
            }
        }
    }
}
