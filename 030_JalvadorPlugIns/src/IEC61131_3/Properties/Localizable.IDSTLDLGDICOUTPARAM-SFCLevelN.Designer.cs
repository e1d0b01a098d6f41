namespace Jalvador.PlugIns.IEC61131_3.Properties {
    public partial class Localizable {
        
        /// <summary>
        ///   Looks up a localized string similar to OutParam.
        /// </summary>
        public static string IDSTL_DLGDIC_OUTPARAM {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_OUTPARAM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OutPut.
        /// </summary>
        public static string IDSTL_DLGDIC_OUTPUT {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_OUTPUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Private.
        /// </summary>
        public static string IDSTL_DLGDIC_PRIVATE {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_PRIVATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties.
        /// </summary>
        public static string IDSTL_DLGDIC_PROPS {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_PROPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QD.
        /// </summary>
        public static string IDSTL_DLGDIC_QD {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_QD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QS.
        /// </summary>
        public static string IDSTL_DLGDIC_QS {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_QS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QW.
        /// </summary>
        public static string IDSTL_DLGDIC_QW {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_QW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QX.
        /// </summary>
        public static string IDSTL_DLGDIC_QX {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_QX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Readonly.
        /// </summary>
        public static string IDSTL_DLGDIC_READONLY {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_READONLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retain.
        /// </summary>
        public static string IDSTL_DLGDIC_RETAIN {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_RETAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sym.Bur..
        /// </summary>
        public static string IDSTL_DLGDIC_SYB {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_SYB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        public static string IDSTL_DLGDIC_TYPE {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_TYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value.
        /// </summary>
        public static string IDSTL_DLGDIC_VALUE {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_VALUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users Group.
        /// </summary>
        public static string IDSTL_DLGDIC_VARUSERGROUP {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_VARUSERGROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drawing style.
        /// </summary>
        public static string IDSTL_DRAWSTYLE {
            get {
                return ResourceManager.GetString("IDSTL_DRAWSTYLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Boolean.
        /// </summary>
        public static string IDSTL_EDITBOOL {
            get {
                return ResourceManager.GetString("IDSTL_EDITBOOL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Combo.
        /// </summary>
        public static string IDSTL_EDITCOMBO {
            get {
                return ResourceManager.GetString("IDSTL_EDITCOMBO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit String.
        /// </summary>
        public static string IDSTL_EDITEDIT {
            get {
                return ResourceManager.GetString("IDSTL_EDITEDIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit List.
        /// </summary>
        public static string IDSTL_EDITLIST {
            get {
                return ResourceManager.GetString("IDSTL_EDITLIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit mode.
        /// </summary>
        public static string IDSTL_EDITMODE {
            get {
                return ResourceManager.GetString("IDSTL_EDITMODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Endian.
        /// </summary>
        public static string IDSTL_ENDIAN {
            get {
                return ResourceManager.GetString("IDSTL_ENDIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enum type name.
        /// </summary>
        public static string IDSTL_ENUMTYPE {
            get {
                return ResourceManager.GetString("IDSTL_ENUMTYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more variables are missing in the right table.
        /// </summary>
        public static string IDSTL_ERR_VARSYB {
            get {
                return ResourceManager.GetString("IDSTL_ERR_VARSYB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event.
        /// </summary>
        public static string IDSTL_EVENT {
            get {
                return ResourceManager.GetString("IDSTL_EVENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External variable.
        /// </summary>
        public static string IDSTL_EXTERNVARIABLE {
            get {
                return ResourceManager.GetString("IDSTL_EXTERNVARIABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file is locked and you don&apos;t have been assigned.
        ///Do you want to open a read only copy ?.
        /// </summary>
        public static string IDSTL_FILELOCKED {
            get {
                return ResourceManager.GetString("IDSTL_FILELOCKED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter.
        /// </summary>
        public static string IDSTL_FILTER {
            get {
                return ResourceManager.GetString("IDSTL_FILTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format.
        /// </summary>
        public static string IDSTL_FORMAT {
            get {
                return ResourceManager.GetString("IDSTL_FORMAT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Excel | CSV (*.csv) |*.csv|XML (*.xml)|*.xml.
        /// </summary>
        public static string IDSTL_FORMATEXPORTFIELDBUS {
            get {
                return ResourceManager.GetString("IDSTL_FORMATEXPORTFIELDBUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text file|*.txt|XML file|*.xml.
        /// </summary>
        public static string IDSTL_FORMATEXPORTXMLCSV {
            get {
                return ResourceManager.GetString("IDSTL_FORMATEXPORTXMLCSV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Excel | CSV (*.csv) |*.csv|XML (*.xml)|*.xml.
        /// </summary>
        public static string IDSTL_FORMATIMPORTFIELDBUS {
            get {
                return ResourceManager.GetString("IDSTL_FORMATIMPORTFIELDBUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text file|*.txt|XML file|*.xml.
        /// </summary>
        public static string IDSTL_FORMATIMPORTXMLCSV {
            get {
                return ResourceManager.GetString("IDSTL_FORMATIMPORTXMLCSV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From.
        /// </summary>
        public static string IDSTL_FROM {
            get {
                return ResourceManager.GetString("IDSTL_FROM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global text file.
        /// </summary>
        public static string IDSTL_GLOBAL_DEFINE {
            get {
                return ResourceManager.GetString("IDSTL_GLOBAL_DEFINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Graphic list.
        /// </summary>
        public static string IDSTL_GRAPHICLIST {
            get {
                return ResourceManager.GetString("IDSTL_GRAPHICLIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group.
        /// </summary>
        public static string IDSTL_GROUP {
            get {
                return ResourceManager.GetString("IDSTL_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group list.
        /// </summary>
        public static string IDSTL_GROUPLIST {
            get {
                return ResourceManager.GetString("IDSTL_GROUPLIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height.
        /// </summary>
        public static string IDSTL_HEIGHT {
            get {
                return ResourceManager.GetString("IDSTL_HEIGHT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Help.
        /// </summary>
        public static string IDSTL_HELP {
            get {
                return ResourceManager.GetString("IDSTL_HELP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HMI.
        /// </summary>
        public static string IDSTL_HMI {
            get {
                return ResourceManager.GetString("IDSTL_HMI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HMIBitmap Object.
        /// </summary>
        public static string IDSTL_HMIBMP {
            get {
                return ResourceManager.GetString("IDSTL_HMIBMP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HMIFont Object.
        /// </summary>
        public static string IDSTL_HMIFONT {
            get {
                return ResourceManager.GetString("IDSTL_HMIFONT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HMIScreen Object.
        /// </summary>
        public static string IDSTL_HMISCREEN {
            get {
                return ResourceManager.GetString("IDSTL_HMISCREEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HMIString Object.
        /// </summary>
        public static string IDSTL_HMISTRING {
            get {
                return ResourceManager.GetString("IDSTL_HMISTRING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hysteresis.
        /// </summary>
        public static string IDSTL_HYSTERESIS {
            get {
                return ResourceManager.GetString("IDSTL_HYSTERESIS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hysteresis -.
        /// </summary>
        public static string IDSTL_HYSTERESISN {
            get {
                return ResourceManager.GetString("IDSTL_HYSTERESISN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hysteresis +.
        /// </summary>
        public static string IDSTL_HYSTERESISP {
            get {
                return ResourceManager.GetString("IDSTL_HYSTERESISP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Id.
        /// </summary>
        public static string IDSTL_ID {
            get {
                return ResourceManager.GetString("IDSTL_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identifier.
        /// </summary>
        public static string IDSTL_IDENTIFIER {
            get {
                return ResourceManager.GetString("IDSTL_IDENTIFIER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identifier already used.
        /// </summary>
        public static string IDSTL_IDUSED {
            get {
                return ResourceManager.GetString("IDSTL_IDUSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import error.
        /// </summary>
        public static string IDSTL_IMPORTERROR {
            get {
                return ResourceManager.GetString("IDSTL_IMPORTERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inherited.
        /// </summary>
        public static string IDSTL_INHERIT {
            get {
                return ResourceManager.GetString("IDSTL_INHERIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance.
        /// </summary>
        public static string IDSTL_INSTANCE {
            get {
                return ResourceManager.GetString("IDSTL_INSTANCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item.
        /// </summary>
        public static string IDSTL_ITEM {
            get {
                return ResourceManager.GetString("IDSTL_ITEM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type of Item.
        /// </summary>
        public static string IDSTL_ITEMTYPE {
            get {
                return ResourceManager.GetString("IDSTL_ITEMTYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Little Endian.
        /// </summary>
        public static string IDSTL_LITTLEENDIAN {
            get {
                return ResourceManager.GetString("IDSTL_LITTLEENDIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mask.
        /// </summary>
        public static string IDSTL_MASK {
            get {
                return ResourceManager.GetString("IDSTL_MASK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max.
        /// </summary>
        public static string IDSTL_MAX {
            get {
                return ResourceManager.GetString("IDSTL_MAX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max Length.
        /// </summary>
        public static string IDSTL_MAXLEN {
            get {
                return ResourceManager.GetString("IDSTL_MAXLEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min.
        /// </summary>
        public static string IDSTL_MIN {
            get {
                return ResourceManager.GetString("IDSTL_MIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min.Width.
        /// </summary>
        public static string IDSTL_MINWIDTH {
            get {
                return ResourceManager.GetString("IDSTL_MINWIDTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move Down.
        /// </summary>
        public static string IDSTL_MOVEDOWN {
            get {
                return ResourceManager.GetString("IDSTL_MOVEDOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move Up.
        /// </summary>
        public static string IDSTL_MOVEUP {
            get {
                return ResourceManager.GetString("IDSTL_MOVEUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Negative.
        /// </summary>
        public static string IDSTL_NEGATIVE {
            get {
                return ResourceManager.GetString("IDSTL_NEGATIVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network.
        /// </summary>
        public static string IDSTL_NETWORK {
            get {
                return ResourceManager.GetString("IDSTL_NETWORK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Folder.
        /// </summary>
        public static string IDSTL_NEWFOLDER {
            get {
                return ResourceManager.GetString("IDSTL_NEWFOLDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Graphics.
        /// </summary>
        public static string IDSTL_NEWGRAPHICS {
            get {
                return ResourceManager.GetString("IDSTL_NEWGRAPHICS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Spy List.
        /// </summary>
        public static string IDSTL_NEWSPY {
            get {
                return ResourceManager.GetString("IDSTL_NEWSPY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        public static string IDSTL_NO {
            get {
                return ResourceManager.GetString("IDSTL_NO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No debug information available.
        /// </summary>
        public static string IDSTL_NODEBUGINFO {
            get {
                return ResourceManager.GetString("IDSTL_NODEBUGINFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        public static string IDSTL_NONE {
            get {
                return ResourceManager.GetString("IDSTL_NONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object.
        /// </summary>
        public static string IDSTL_OBJECT {
            get {
                return ResourceManager.GetString("IDSTL_OBJECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        public static string IDSTL_OK {
            get {
                return ResourceManager.GetString("IDSTL_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other comment .
        /// </summary>
        public static string IDSTL_OTHERCOMMENT {
            get {
                return ResourceManager.GetString("IDSTL_OTHERCOMMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Other item.
        /// </summary>
        public static string IDSTL_OTHERITEM {
            get {
                return ResourceManager.GetString("IDSTL_OTHERITEM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Palette.
        /// </summary>
        public static string IDSTL_PALETTE {
            get {
                return ResourceManager.GetString("IDSTL_PALETTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string IDSTL_PASSWORD {
            get {
                return ResourceManager.GetString("IDSTL_PASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path.
        /// </summary>
        public static string IDSTL_PATH {
            get {
                return ResourceManager.GetString("IDSTL_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Periodic program.
        /// </summary>
        public static string IDSTL_PERIODPRG {
            get {
                return ResourceManager.GetString("IDSTL_PERIODPRG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phase.
        /// </summary>
        public static string IDSTL_PHASE {
            get {
                return ResourceManager.GetString("IDSTL_PHASE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PORT.
        /// </summary>
        public static string IDSTL_PORT {
            get {
                return ResourceManager.GetString("IDSTL_PORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positive.
        /// </summary>
        public static string IDSTL_POSITIVE {
            get {
                return ResourceManager.GetString("IDSTL_POSITIVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vijeo Designer.
        /// </summary>
        public static string IDSTL_PRODUCTNAME {
            get {
                return ResourceManager.GetString("IDSTL_PRODUCTNAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Programs to import.
        /// </summary>
        public static string IDSTL_PROGNAMELONG {
            get {
                return ResourceManager.GetString("IDSTL_PROGNAMELONG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The IEC program is running: do you want to stop it ?.
        /// </summary>
        public static string IDSTL_PROGRAMLOCKED {
            get {
                return ResourceManager.GetString("IDSTL_PROGRAMLOCKED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Programs;Files.
        /// </summary>
        public static string IDSTL_PROGRAMS {
            get {
                return ResourceManager.GetString("IDSTL_PROGRAMS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prompt.
        /// </summary>
        public static string IDSTL_PROMPT {
            get {
                return ResourceManager.GetString("IDSTL_PROMPT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Property missing.
        /// </summary>
        public static string IDSTL_PROPERTYMISSED {
            get {
                return ResourceManager.GetString("IDSTL_PROPERTYMISSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Protect.
        /// </summary>
        public static string IDSTL_PROTECT {
            get {
                return ResourceManager.GetString("IDSTL_PROTECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Public Variable.
        /// </summary>
        public static string IDSTL_PUBLICVARIABLE {
            get {
                return ResourceManager.GetString("IDSTL_PUBLICVARIABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quality.
        /// </summary>
        public static string IDSTL_QUALITY {
            get {
                return ResourceManager.GetString("IDSTL_QUALITY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ReadWrite.
        /// </summary>
        public static string IDSTL_READWRITE {
            get {
                return ResourceManager.GetString("IDSTL_READWRITE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recent.
        /// </summary>
        public static string IDSTL_RECENT {
            get {
                return ResourceManager.GetString("IDSTL_RECENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recipe list.
        /// </summary>
        public static string IDSTL_RECIPE {
            get {
                return ResourceManager.GetString("IDSTL_RECIPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recipe List.
        /// </summary>
        public static string IDSTL_RECIPELIST {
            get {
                return ResourceManager.GetString("IDSTL_RECIPELIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh.
        /// </summary>
        public static string IDSTL_REFRESH {
            get {
                return ResourceManager.GetString("IDSTL_REFRESH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh Rate.
        /// </summary>
        public static string IDSTL_REFRESHRATE {
            get {
                return ResourceManager.GetString("IDSTL_REFRESHRATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset filter.
        /// </summary>
        public static string IDSTL_RESETFILTER {
            get {
                return ResourceManager.GetString("IDSTL_RESETFILTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Result.
        /// </summary>
        public static string IDSTL_RESULT {
            get {
                return ResourceManager.GetString("IDSTL_RESULT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scan.
        /// </summary>
        public static string IDSTL_SCAN {
            get {
                return ResourceManager.GetString("IDSTL_SCAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Screen.
        /// </summary>
        public static string IDSTL_SCREEN {
            get {
                return ResourceManager.GetString("IDSTL_SCREEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Symbol binding.
        /// </summary>
        public static string IDSTL_SECTIONBINDING {
            get {
                return ResourceManager.GetString("IDSTL_SECTIONBINDING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I/O mapping.
        /// </summary>
        public static string IDSTL_SECTIONFIELDBUS {
            get {
                return ResourceManager.GetString("IDSTL_SECTIONFIELDBUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I/O List.
        /// </summary>
        public static string IDSTL_SECTIONIO {
            get {
                return ResourceManager.GetString("IDSTL_SECTIONIO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Profiled variables.
        /// </summary>
        public static string IDSTL_SECTIONPROFILE {
            get {
                return ResourceManager.GetString("IDSTL_SECTIONPROFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the device to communicate ....
        /// </summary>
        public static string IDSTL_SELECTDEVICE {
            get {
                return ResourceManager.GetString("IDSTL_SELECTDEVICE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signal.
        /// </summary>
        public static string IDSTL_SIGNAL {
            get {
                return ResourceManager.GetString("IDSTL_SIGNAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signals.
        /// </summary>
        public static string IDSTL_SIGNALS {
            get {
                return ResourceManager.GetString("IDSTL_SIGNALS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Size.
        /// </summary>
        public static string IDSTL_SIZE {
            get {
                return ResourceManager.GetString("IDSTL_SIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spy list.
        /// </summary>
        public static string IDSTL_SPYLIST {
            get {
                return ResourceManager.GetString("IDSTL_SPYLIST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String.
        /// </summary>
        public static string IDSTL_STRING {
            get {
                return ResourceManager.GetString("IDSTL_STRING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String table.
        /// </summary>
        public static string IDSTL_STRINGTABLE {
            get {
                return ResourceManager.GetString("IDSTL_STRINGTABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String tables.
        /// </summary>
        public static string IDSTL_STRINGTABLES {
            get {
                return ResourceManager.GetString("IDSTL_STRINGTABLES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Histogram.
        /// </summary>
        public static string IDSTL_STYLEHISTO {
            get {
                return ResourceManager.GetString("IDSTL_STYLEHISTO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Point.
        /// </summary>
        public static string IDSTL_STYLEPOINT {
            get {
                return ResourceManager.GetString("IDSTL_STYLEPOINT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Symbol.
        /// </summary>
        public static string IDSTL_SYMBOL {
            get {
                return ResourceManager.GetString("IDSTL_SYMBOL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This symbol is already used.
        /// </summary>
        public static string IDSTL_SYMBOLALREADYUSED {
            get {
                return ResourceManager.GetString("IDSTL_SYMBOLALREADYUSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Symbol.
        /// </summary>
        public static string IDSTL_SYMBOLUNKNOWN {
            get {
                return ResourceManager.GetString("IDSTL_SYMBOLUNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Symmetric.
        /// </summary>
        public static string IDSTL_SYMMETRIC {
            get {
                return ResourceManager.GetString("IDSTL_SYMMETRIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task.
        /// </summary>
        public static string IDSTL_TASK {
            get {
                return ResourceManager.GetString("IDSTL_TASK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time.
        /// </summary>
        public static string IDSTL_TIME {
            get {
                return ResourceManager.GetString("IDSTL_TIME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time range.
        /// </summary>
        public static string IDSTL_TIMERANGE {
            get {
                return ResourceManager.GetString("IDSTL_TIMERANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time range list.
        /// </summary>
        public static string IDSTL_TIMERANGES {
            get {
                return ResourceManager.GetString("IDSTL_TIMERANGES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To.
        /// </summary>
        public static string IDSTL_TO {
            get {
                return ResourceManager.GetString("IDSTL_TO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dependent variable out of range ..
        /// </summary>
        public static string IDSTL_TRIG_OUTRANGE {
            get {
                return ResourceManager.GetString("IDSTL_TRIG_OUTRANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tutorial_Define.html.
        /// </summary>
        public static string IDSTL_TUTORIAL_DEFINE_TITLE {
            get {
                return ResourceManager.GetString("IDSTL_TUTORIAL_DEFINE_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Types.
        /// </summary>
        public static string IDSTL_TYPES {
            get {
                return ResourceManager.GetString("IDSTL_TYPES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Untitled FBD.
        /// </summary>
        public static string IDSTL_UNTITLEDFBD {
            get {
                return ResourceManager.GetString("IDSTL_UNTITLEDFBD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Untitled IL.
        /// </summary>
        public static string IDSTL_UNTITLEDIL {
            get {
                return ResourceManager.GetString("IDSTL_UNTITLEDIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Untitled LD.
        /// </summary>
        public static string IDSTL_UNTITLEDLD {
            get {
                return ResourceManager.GetString("IDSTL_UNTITLEDLD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Untitled SFC.
        /// </summary>
        public static string IDSTL_UNTITLEDSFC {
            get {
                return ResourceManager.GetString("IDSTL_UNTITLEDSFC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Untitled ST.
        /// </summary>
        public static string IDSTL_UNTITLEDST {
            get {
                return ResourceManager.GetString("IDSTL_UNTITLEDST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User.
        /// </summary>
        public static string IDSTL_USER {
            get {
                return ResourceManager.GetString("IDSTL_USER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variabel already profiled.
        /// </summary>
        public static string IDSTL_VARALREADYPROFILED {
            get {
                return ResourceManager.GetString("IDSTL_VARALREADYPROFILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variable.
        /// </summary>
        public static string IDSTL_VARIABLE {
            get {
                return ResourceManager.GetString("IDSTL_VARIABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VD.
        /// </summary>
        public static string IDSTL_VD {
            get {
                return ResourceManager.GetString("IDSTL_VD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Visible.
        /// </summary>
        public static string IDSTL_VISIBLE {
            get {
                return ResourceManager.GetString("IDSTL_VISIBLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VISIBLE.
        /// </summary>
        public static string IDSTL_VISIBLE2 {
            get {
                return ResourceManager.GetString("IDSTL_VISIBLE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VS.
        /// </summary>
        public static string IDSTL_VS {
            get {
                return ResourceManager.GetString("IDSTL_VS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VT.
        /// </summary>
        public static string IDSTL_VT {
            get {
                return ResourceManager.GetString("IDSTL_VT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Web comment.
        /// </summary>
        public static string IDSTL_WEBCOMMENT {
            get {
                return ResourceManager.GetString("IDSTL_WEBCOMMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Web Item.
        /// </summary>
        public static string IDSTL_WEBITEM {
            get {
                return ResourceManager.GetString("IDSTL_WEBITEM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        public static string IDSTL_WIDTH {
            get {
                return ResourceManager.GetString("IDSTL_WIDTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string IDSTL_YES {
            get {
                return ResourceManager.GetString("IDSTL_YES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom.
        /// </summary>
        public static string IDSTL_ZOOM {
            get {
                return ResourceManager.GetString("IDSTL_ZOOM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your program is running. You can not convert it now..
        /// </summary>
        public static string IECRunningCantConvertProgram {
            get {
                return ResourceManager.GetString("IECRunningCantConvertProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your program is running. You can not copy it now..
        /// </summary>
        public static string IECRunningCantCopyProgram {
            get {
                return ResourceManager.GetString("IECRunningCantCopyProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your program is running. You can not delete it now..
        /// </summary>
        public static string IECRunningCantDeleteProgram {
            get {
                return ResourceManager.GetString("IECRunningCantDeleteProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your program is running. You can not rename it now..
        /// </summary>
        public static string IECRunningCantRenameProgram {
            get {
                return ResourceManager.GetString("IECRunningCantRenameProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process {0}/{1}.
        /// </summary>
        public static string ItemOnProcess {
            get {
                return ResourceManager.GetString("ItemOnProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Align Coils.
        /// </summary>
        public static string LDAlignCoils {
            get {
                return ResourceManager.GetString("LDAlignCoils", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Coil.
        /// </summary>
        public static string LDInsertCoil {
            get {
                return ResourceManager.GetString("LDInsertCoil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Coil After.
        /// </summary>
        public static string LDInsertCoilAfter {
            get {
                return ResourceManager.GetString("LDInsertCoilAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Coil Before.
        /// </summary>
        public static string LDInsertCoilBefore {
            get {
                return ResourceManager.GetString("LDInsertCoilBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Coil Parallel.
        /// </summary>
        public static string LDInsertCoilParallel {
            get {
                return ResourceManager.GetString("LDInsertCoilParallel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert comment.
        /// </summary>
        public static string LDInsertComment {
            get {
                return ResourceManager.GetString("LDInsertComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Contact After.
        /// </summary>
        public static string LDInsertContactAfter {
            get {
                return ResourceManager.GetString("LDInsertContactAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Contact Before.
        /// </summary>
        public static string LDInsertContactBefore {
            get {
                return ResourceManager.GetString("LDInsertContactBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Contact Parallel.
        /// </summary>
        public static string LDInsertContactParallel {
            get {
                return ResourceManager.GetString("LDInsertContactParallel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert FB After.
        /// </summary>
        public static string LDInsertFBAfter {
            get {
                return ResourceManager.GetString("LDInsertFBAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert FB Before.
        /// </summary>
        public static string LDInsertFBBefore {
            get {
                return ResourceManager.GetString("LDInsertFBBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert FB Parallel.
        /// </summary>
        public static string LDInsertFBParallel {
            get {
                return ResourceManager.GetString("LDInsertFBParallel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Horizontal Line.
        /// </summary>
        public static string LDInsertHorizontalLine {
            get {
                return ResourceManager.GetString("LDInsertHorizontalLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Jump.
        /// </summary>
        public static string LDInsertJump {
            get {
                return ResourceManager.GetString("LDInsertJump", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Rung.
        /// </summary>
        public static string LDInsertRung {
            get {
                return ResourceManager.GetString("LDInsertRung", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Rung After.
        /// </summary>
        public static string LDInsertRungAfter {
            get {
                return ResourceManager.GetString("LDInsertRungAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Rung Before.
        /// </summary>
        public static string LDInsertRungBefore {
            get {
                return ResourceManager.GetString("LDInsertRungBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Spy List(s) for .
        /// </summary>
        public static string ManageSpyListsFor {
            get {
                return ResourceManager.GetString("ManageSpyListsFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &gt;&gt;&gt; Add.
        /// </summary>
        public static string mhAdd {
            get {
                return ResourceManager.GetString("mhAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert.
        /// </summary>
        public static string mhInsert {
            get {
                return ResourceManager.GetString("mhInsert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch to grid mode.
        /// </summary>
        public static string miSwitchToGridMode {
            get {
                return ResourceManager.GetString("miSwitchToGridMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch to text mode.
        /// </summary>
        public static string miSwitchToTextMode {
            get {
                return ResourceManager.GetString("miSwitchToTextMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search string not found.
        /// </summary>
        public static string MsgSearchStringNotFound {
            get {
                return ResourceManager.GetString("MsgSearchStringNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No comment available.
        /// </summary>
        public static string NoCommentAvailable {
            get {
                return ResourceManager.GetString("NoCommentAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you notant to delete the declaration of the variable &quot;{0}&quot; ?.
        /// </summary>
        public static string PormptDeleteVariable {
            get {
                return ResourceManager.GetString("PormptDeleteVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check the communication status.
        /// </summary>
        public static string PromptCommsError {
            get {
                return ResourceManager.GetString("PromptCommsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your controller is running. You can not add a program  now..
        /// </summary>
        public static string PromptIECRunningCantAddProgram {
            get {
                return ResourceManager.GetString("PromptIECRunningCantAddProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your controller is running. You can not delete this program now.
        ///First you must stop it..
        /// </summary>
        public static string PromptIECRunningCantDeleteProgram {
            get {
                return ResourceManager.GetString("PromptIECRunningCantDeleteProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your controller is running. You can not rename it now..
        /// </summary>
        public static string PromptIECRunningCantRenameProgram {
            get {
                return ResourceManager.GetString("PromptIECRunningCantRenameProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware version of controller doesn&apos;t support &quot;run&quot; command during &quot;Run to check&quot;. Program will be started when &quot;Run to check&quot; is over. It could be that not all the initialization have been done by your main program. If there is a problem, please update the firmware..
        /// </summary>
        public static string PromptRunPrevious {
            get {
                return ResourceManager.GetString("PromptRunPrevious", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variables &quot;{0}&quot; are passed to external.
        ///Do you want to display it now ? .
        /// </summary>
        public static string PromptShowVariables {
            get {
                return ResourceManager.GetString("PromptShowVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The IEC program is running: do you want to stop it ?.
        /// </summary>
        public static string PromptStopBeforeBuild {
            get {
                return ResourceManager.GetString("PromptStopBeforeBuild", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the programs to import into ....
        /// </summary>
        public static string SelectProgramsToImportTo {
            get {
                return ResourceManager.GetString("SelectProgramsToImportTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No color defined for type arc {0}. Default color will be used..
        /// </summary>
        public static string Setting_ArcColorForTypeError {
            get {
                return ResourceManager.GetString("Setting_ArcColorForTypeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Background.
        /// </summary>
        public static string Setting_Background {
            get {
                return ResourceManager.GetString("Setting_Background", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Comments.
        /// </summary>
        public static string Setting_Comments {
            get {
                return ResourceManager.GetString("Setting_Comments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Constants.
        /// </summary>
        public static string Setting_Constants {
            get {
                return ResourceManager.GetString("Setting_Constants", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default.
        /// </summary>
        public static string Setting_Default {
            get {
                return ResourceManager.GetString("Setting_Default", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FALSE State.
        /// </summary>
        public static string Setting_FALSEstate {
            get {
                return ResourceManager.GetString("Setting_FALSEstate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editor gridlines.
        /// </summary>
        public static string Setting_Gridlines {
            get {
                return ResourceManager.GetString("Setting_Gridlines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keywords.
        /// </summary>
        public static string Setting_Keywords {
            get {
                return ResourceManager.GetString("Setting_Keywords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left Margin.
        /// </summary>
        public static string Setting_LeftMargin {
            get {
                return ResourceManager.GetString("Setting_LeftMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locked State Transition.
        /// </summary>
        public static string Setting_LockedStateTransition {
            get {
                return ResourceManager.GetString("Setting_LockedStateTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right Margin.
        /// </summary>
        public static string Setting_Margin {
            get {
                return ResourceManager.GetString("Setting_Margin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection.
        /// </summary>
        public static string Setting_Selection {
            get {
                return ResourceManager.GetString("Setting_Selection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection.
        /// </summary>
        public static string Setting_SelectionBackground {
            get {
                return ResourceManager.GetString("Setting_SelectionBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string Setting_State {
            get {
                return ResourceManager.GetString("Setting_State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text.
        /// </summary>
        public static string Setting_Text {
            get {
                return ResourceManager.GetString("Setting_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transition.
        /// </summary>
        public static string Setting_Transition {
            get {
                return ResourceManager.GetString("Setting_Transition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TRUE State.
        /// </summary>
        public static string Setting_TRUEstate {
            get {
                return ResourceManager.GetString("Setting_TRUEstate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Converge.
        /// </summary>
        public static string SFC_InsertCvg {
            get {
                return ResourceManager.GetString("SFC_InsertCvg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Divergence.
        /// </summary>
        public static string SFC_InsertDiv {
            get {
                return ResourceManager.GetString("SFC_InsertDiv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert MainDiv.
        /// </summary>
        public static string SFC_InsertMainDiv {
            get {
                return ResourceManager.GetString("SFC_InsertMainDiv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Reference.
        /// </summary>
        public static string SFCEditReference {
            get {
                return ResourceManager.GetString("SFCEditReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Comment.
        /// </summary>
        public static string SFCInsertComment {
            get {
                return ResourceManager.GetString("SFCInsertComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Init Step.
        /// </summary>
        public static string SFCInsertInitStep {
            get {
                return ResourceManager.GetString("SFCInsertInitStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Jump.
        /// </summary>
        public static string SFCInsertJump {
            get {
                return ResourceManager.GetString("SFCInsertJump", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Step.
        /// </summary>
        public static string SFCInsertStep {
            get {
                return ResourceManager.GetString("SFCInsertStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert Transition.
        /// </summary>
        public static string SFCInsertTransition {
            get {
                return ResourceManager.GetString("SFCInsertTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SFC, ST, FBD, LD and IL settings.
        /// </summary>
        public static string SFCLevelN {
            get {
                return ResourceManager.GetString("SFCLevelN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global (Level 0).
        /// </summary>
        public static string SFCLevelN_0_ {
            get {
                return ResourceManager.GetString("SFCLevelN_0_", resourceCulture);
            }
        }
    }
}
