namespace Jalvador.PlugIns.IEC61131_3.Properties {
    
    
    public partial class Localizable {
        
        public static string FBDAddOr {
            get {
                return ResourceManager.GetString("FBDAddOr", resourceCulture);
            }
        }
        
        public static string FBDAddRightRail {
            get {
                return ResourceManager.GetString("FBDAddRightRail", resourceCulture);
            }
        }
        
        public static string FBDAddRule {
            get {
                return ResourceManager.GetString("FBDAddRule", resourceCulture);
            }
        }
        
        public static string FBDAddVar {
            get {
                return ResourceManager.GetString("FBDAddVar", resourceCulture);
            }
        }
        
        public static string FBDInsertConnection {
            get {
                return ResourceManager.GetString("FBDInsertConnection", resourceCulture);
            }
        }
        
        public static string FBDSelect {
            get {
                return ResourceManager.GetString("FBDSelect", resourceCulture);
            }
        }
        
        public static string FBIHelpIn {
            get {
                return ResourceManager.GetString("FBIHelpIn", resourceCulture);
            }
        }
        
        public static string FBIHelpINOUT {
            get {
                return ResourceManager.GetString("FBIHelpINOUT", resourceCulture);
            }
        }
        
        public static string FBIHelpOut {
            get {
                return ResourceManager.GetString("FBIHelpOut", resourceCulture);
            }
        }
        
        public static string FilterAllFiles {
            get {
                return ResourceManager.GetString("FilterAllFiles", resourceCulture);
            }
        }
        
        public static string FmtCreateNew___ {
            get {
                return ResourceManager.GetString("FmtCreateNew___", resourceCulture);
            }
        }
        
        public static string FmtSelectProgramsToAddTo {
            get {
                return ResourceManager.GetString("FmtSelectProgramsToAddTo", resourceCulture);
            }
        }
        
        public static string FmtSelectProgramsToImportTo {
            get {
                return ResourceManager.GetString("FmtSelectProgramsToImportTo", resourceCulture);
            }
        }
        
        public static string FmtVariableDetailedInfo {
            get {
                return ResourceManager.GetString("FmtVariableDetailedInfo", resourceCulture);
            }
        }
        
        public static string FmtVariableIsArray {
            get {
                return ResourceManager.GetString("FmtVariableIsArray", resourceCulture);
            }
        }
        
        public static string FmtVariableIsINOUT {
            get {
                return ResourceManager.GetString("FmtVariableIsINOUT", resourceCulture);
            }
        }
        
        public static string FmtVariableIsInput {
            get {
                return ResourceManager.GetString("FmtVariableIsInput", resourceCulture);
            }
        }
        
        public static string FmtVariableIsOutput {
            get {
                return ResourceManager.GetString("FmtVariableIsOutput", resourceCulture);
            }
        }
        
        public static string FormatAreYouSureToDeleteThisItem {
            get {
                return ResourceManager.GetString("FormatAreYouSureToDeleteThisItem", resourceCulture);
            }
        }
        
        public static string FormatCanCloseSFCReason {
            get {
                return ResourceManager.GetString("FormatCanCloseSFCReason", resourceCulture);
            }
        }
        
        public static string FormatCantCreateProgram {
            get {
                return ResourceManager.GetString("FormatCantCreateProgram", resourceCulture);
            }
        }
        
        public static string FormatCantCreateSpyList {
            get {
                return ResourceManager.GetString("FormatCantCreateSpyList", resourceCulture);
            }
        }
        
        public static string FormatCantCreateType {
            get {
                return ResourceManager.GetString("FormatCantCreateType", resourceCulture);
            }
        }
        
        public static string FormatCantSetBreakpointAt {
            get {
                return ResourceManager.GetString("FormatCantSetBreakpointAt", resourceCulture);
            }
        }
        
        public static string FormatDateTimeTimeStamp {
            get {
                return ResourceManager.GetString("FormatDateTimeTimeStamp", resourceCulture);
            }
        }
        
        public static string FormatFunctionBlock {
            get {
                return ResourceManager.GetString("FormatFunctionBlock", resourceCulture);
            }
        }
        
        public static string FormatIECRuntime {
            get {
                return ResourceManager.GetString("FormatIECRuntime", resourceCulture);
            }
        }
        
        public static string FormatNoDebugInfoAvailable {
            get {
                return ResourceManager.GetString("FormatNoDebugInfoAvailable", resourceCulture);
            }
        }
        
        public static string FormatOnlyEthernetSupported {
            get {
                return ResourceManager.GetString("FormatOnlyEthernetSupported", resourceCulture);
            }
        }
        
        public static string FormatReplacingInFiles {
            get {
                return ResourceManager.GetString("FormatReplacingInFiles", resourceCulture);
            }
        }
        
        public static string FormatSaveChanges {
            get {
                return ResourceManager.GetString("FormatSaveChanges", resourceCulture);
            }
        }
        
        public static string FormatSFCBlock {
            get {
                return ResourceManager.GetString("FormatSFCBlock", resourceCulture);
            }
        }
        
        public static string FormatThisDocIsChanged {
            get {
                return ResourceManager.GetString("FormatThisDocIsChanged", resourceCulture);
            }
        }
        
        public static string FormatThisNameIsAlreadyUsedByBit {
            get {
                return ResourceManager.GetString("FormatThisNameIsAlreadyUsedByBit", resourceCulture);
            }
        }
        
        public static string FormatThisValueIsAlreadyUsed {
            get {
                return ResourceManager.GetString("FormatThisValueIsAlreadyUsed", resourceCulture);
            }
        }
        
        public static string FriendlyName {
            get {
                return ResourceManager.GetString("FriendlyName", resourceCulture);
            }
        }
        
        public static string FunctionalityConfigurationGroupName {
            get {
                return ResourceManager.GetString("FunctionalityConfigurationGroupName", resourceCulture);
            }
        }
        
        public static string IDSFF_ATTRIB {
            get {
                return ResourceManager.GetString("IDSFF_ATTRIB", resourceCulture);
            }
        }
        
        public static string IDSFF_CANCELDUPSEARCH {
            get {
                return ResourceManager.GetString("IDSFF_CANCELDUPSEARCH", resourceCulture);
            }
        }
        
        public static string IDSFF_CANNOTCREATETYPE {
            get {
                return ResourceManager.GetString("IDSFF_CANNOTCREATETYPE", resourceCulture);
            }
        }
        
        public static string IDSFF_CANNOTMERGEONCOPPAPSED {
            get {
                return ResourceManager.GetString("IDSFF_CANNOTMERGEONCOPPAPSED", resourceCulture);
            }
        }
        
        public static string IDSFF_CANNOTPASTEONCOLLAPSED {
            get {
                return ResourceManager.GetString("IDSFF_CANNOTPASTEONCOLLAPSED", resourceCulture);
            }
        }
        
        public static string IDSFF_CHANGESNOTSAVED {
            get {
                return ResourceManager.GetString("IDSFF_CHANGESNOTSAVED", resourceCulture);
            }
        }
        
        public static string IDSFF_CLEARALLDUPLABEL {
            get {
                return ResourceManager.GetString("IDSFF_CLEARALLDUPLABEL", resourceCulture);
            }
        }
        
        public static string IDSFF_CLEARLABEL {
            get {
                return ResourceManager.GetString("IDSFF_CLEARLABEL", resourceCulture);
            }
        }
        
        public static string IDSFF_COMMENT {
            get {
                return ResourceManager.GetString("IDSFF_COMMENT", resourceCulture);
            }
        }
        
        public static string IDSFF_CUTROWS {
            get {
                return ResourceManager.GetString("IDSFF_CUTROWS", resourceCulture);
            }
        }
        
        public static string IDSFF_DELETEFB {
            get {
                return ResourceManager.GetString("IDSFF_DELETEFB", resourceCulture);
            }
        }
        
        public static string IDSFF_DELNETWORK {
            get {
                return ResourceManager.GetString("IDSFF_DELNETWORK", resourceCulture);
            }
        }
        
        public static string IDSFF_DELNETWORK1 {
            get {
                return ResourceManager.GetString("IDSFF_DELNETWORK1", resourceCulture);
            }
        }
        
        public static string IDSFF_DIMENSIONS {
            get {
                return ResourceManager.GetString("IDSFF_DIMENSIONS", resourceCulture);
            }
        }
        
        public static string IDSFF_DISPLAYCROSSREF {
            get {
                return ResourceManager.GetString("IDSFF_DISPLAYCROSSREF", resourceCulture);
            }
        }
        
        public static string IDSFF_DIVIDENETWORK {
            get {
                return ResourceManager.GetString("IDSFF_DIVIDENETWORK", resourceCulture);
            }
        }
        
        public static string IDSFF_DLGDUPNETWORKLABEL {
            get {
                return ResourceManager.GetString("IDSFF_DLGDUPNETWORKLABEL", resourceCulture);
            }
        }
        
        public static string IDSFF_DLGNETPROPERTY {
            get {
                return ResourceManager.GetString("IDSFF_DLGNETPROPERTY", resourceCulture);
            }
        }
        
        public static string IDSFF_DUPNETWORKLABELHELP {
            get {
                return ResourceManager.GetString("IDSFF_DUPNETWORKLABELHELP", resourceCulture);
            }
        }
        
        public static string IDSFF_ENDOFMODULE {
            get {
                return ResourceManager.GetString("IDSFF_ENDOFMODULE", resourceCulture);
            }
        }
        
        public static string IDSFF_EXPORTCOMMENT {
            get {
                return ResourceManager.GetString("IDSFF_EXPORTCOMMENT", resourceCulture);
            }
        }
        
        public static string IDSFF_EXTERN {
            get {
                return ResourceManager.GetString("IDSFF_EXTERN", resourceCulture);
            }
        }
        
        public static string IDSFF_FBMUSTBESELECTED {
            get {
                return ResourceManager.GetString("IDSFF_FBMUSTBESELECTED", resourceCulture);
            }
        }
        
        public static string IDSFF_FBMUSTBESELECTEDFORCOPY {
            get {
                return ResourceManager.GetString("IDSFF_FBMUSTBESELECTEDFORCOPY", resourceCulture);
            }
        }
        
        public static string IDSFF_FILEEXCEPTION {
            get {
                return ResourceManager.GetString("IDSFF_FILEEXCEPTION", resourceCulture);
            }
        }
        
        public static string IDSFF_FILEOVERWRITE {
            get {
                return ResourceManager.GetString("IDSFF_FILEOVERWRITE", resourceCulture);
            }
        }
        
        public static string IDSFF_IMPORTCOMMENT {
            get {
                return ResourceManager.GetString("IDSFF_IMPORTCOMMENT", resourceCulture);
            }
        }
        
        public static string IDSFF_LABEL {
            get {
                return ResourceManager.GetString("IDSFF_LABEL", resourceCulture);
            }
        }
        
        public static string IDSFF_LABELUSED {
            get {
                return ResourceManager.GetString("IDSFF_LABELUSED", resourceCulture);
            }
        }
        
        public static string IDSFF_MERGENETWORKS {
            get {
                return ResourceManager.GetString("IDSFF_MERGENETWORKS", resourceCulture);
            }
        }
        
        public static string IDSFF_NAMEALREADYEXIST {
            get {
                return ResourceManager.GetString("IDSFF_NAMEALREADYEXIST", resourceCulture);
            }
        }
        
        public static string IDSFF_NETPASTED_AT0 {
            get {
                return ResourceManager.GetString("IDSFF_NETPASTED_AT0", resourceCulture);
            }
        }
        
        public static string IDSFF_NETWORKINDEXUNKNOWN {
            get {
                return ResourceManager.GetString("IDSFF_NETWORKINDEXUNKNOWN", resourceCulture);
            }
        }
        
        public static string IDSFF_NETWORKTAGUNKNOWN {
            get {
                return ResourceManager.GetString("IDSFF_NETWORKTAGUNKNOWN", resourceCulture);
            }
        }
        
        public static string IDSFF_NETWORKTITLE {
            get {
                return ResourceManager.GetString("IDSFF_NETWORKTITLE", resourceCulture);
            }
        }
        
        public static string IDSFF_NOREFFOUND {
            get {
                return ResourceManager.GetString("IDSFF_NOREFFOUND", resourceCulture);
            }
        }
        
        public static string IDSFF_NOTCOMMENTFILE {
            get {
                return ResourceManager.GetString("IDSFF_NOTCOMMENTFILE", resourceCulture);
            }
        }
        
        public static string IDSFF_NOTFBAT0 {
            get {
                return ResourceManager.GetString("IDSFF_NOTFBAT0", resourceCulture);
            }
        }
        
        public static string IDSFF_ORPHANEDROWS {
            get {
                return ResourceManager.GetString("IDSFF_ORPHANEDROWS", resourceCulture);
            }
        }
        
        public static string IDSFF_OVERRIDEFB {
            get {
                return ResourceManager.GetString("IDSFF_OVERRIDEFB", resourceCulture);
            }
        }
        
        public static string IDSFF_OVERRIDEITEM {
            get {
                return ResourceManager.GetString("IDSFF_OVERRIDEITEM", resourceCulture);
            }
        }
        
        public static string IDSFF_OVERRIDENET {
            get {
                return ResourceManager.GetString("IDSFF_OVERRIDENET", resourceCulture);
            }
        }
        
        public static string IDSFF_PRAGMA {
            get {
                return ResourceManager.GetString("IDSFF_PRAGMA", resourceCulture);
            }
        }
        
        public static string IDSFF_PWROVERWRITTEN {
            get {
                return ResourceManager.GetString("IDSFF_PWROVERWRITTEN", resourceCulture);
            }
        }
        
        public static string IDSFF_PWRPASTED_AT0 {
            get {
                return ResourceManager.GetString("IDSFF_PWRPASTED_AT0", resourceCulture);
            }
        }
        
        public static string IDSFF_RADIOINDEX {
            get {
                return ResourceManager.GetString("IDSFF_RADIOINDEX", resourceCulture);
            }
        }
        
        public static string IDSFF_RADIONUMBERS {
            get {
                return ResourceManager.GetString("IDSFF_RADIONUMBERS", resourceCulture);
            }
        }
        
        public static string IDSFF_REPLACECOMMENT {
            get {
                return ResourceManager.GetString("IDSFF_REPLACECOMMENT", resourceCulture);
            }
        }
        
        public static string IDSFF_SELECTFB {
            get {
                return ResourceManager.GetString("IDSFF_SELECTFB", resourceCulture);
            }
        }
        
        public static string IDSFF_SOFTDECLAR {
            get {
                return ResourceManager.GetString("IDSFF_SOFTDECLAR", resourceCulture);
            }
        }
        
        public static string IDSFF_SOURCENAME {
            get {
                return ResourceManager.GetString("IDSFF_SOURCENAME", resourceCulture);
            }
        }
        
        public static string IDSFF_START {
            get {
                return ResourceManager.GetString("IDSFF_START", resourceCulture);
            }
        }
        
        public static string IDSFF_STATICNEWLABEL {
            get {
                return ResourceManager.GetString("IDSFF_STATICNEWLABEL", resourceCulture);
            }
        }
        
        public static string IDSFF_STATICSELECT {
            get {
                return ResourceManager.GetString("IDSFF_STATICSELECT", resourceCulture);
            }
        }
        
        public static string IDSFF_STATICSELECTIN {
            get {
                return ResourceManager.GetString("IDSFF_STATICSELECTIN", resourceCulture);
            }
        }
        
        public static string IDSFF_SYMBOLCONFLICTS {
            get {
                return ResourceManager.GetString("IDSFF_SYMBOLCONFLICTS", resourceCulture);
            }
        }
        
        public static string IDSFF_SYMBOLINFOS {
            get {
                return ResourceManager.GetString("IDSFF_SYMBOLINFOS", resourceCulture);
            }
        }
        
        public static string IDSFF_TARGET {
            get {
                return ResourceManager.GetString("IDSFF_TARGET", resourceCulture);
            }
        }
        
        public static string IDSFF_TXTFORMAT {
            get {
                return ResourceManager.GetString("IDSFF_TXTFORMAT", resourceCulture);
            }
        }
        
        public static string IDSFF_TYPEEXISTS {
            get {
                return ResourceManager.GetString("IDSFF_TYPEEXISTS", resourceCulture);
            }
        }
        
        public static string IDSFF_UPDATECOMMENT {
            get {
                return ResourceManager.GetString("IDSFF_UPDATECOMMENT", resourceCulture);
            }
        }
        
        public static string IDSFF_UPDFBTOUPDATE {
            get {
                return ResourceManager.GetString("IDSFF_UPDFBTOUPDATE", resourceCulture);
            }
        }
        
        public static string IDSFF_WIREAFTERNETWORK {
            get {
                return ResourceManager.GetString("IDSFF_WIREAFTERNETWORK", resourceCulture);
            }
        }
        
        public static string IDSTL_ACCESS {
            get {
                return ResourceManager.GetString("IDSTL_ACCESS", resourceCulture);
            }
        }
        
        public static string IDSTL_ADD {
            get {
                return ResourceManager.GetString("IDSTL_ADD", resourceCulture);
            }
        }
        
        public static string IDSTL_ADDRESS {
            get {
                return ResourceManager.GetString("IDSTL_ADDRESS", resourceCulture);
            }
        }
        
        public static string IDSTL_ALIGNBOTTOM {
            get {
                return ResourceManager.GetString("IDSTL_ALIGNBOTTOM", resourceCulture);
            }
        }
        
        public static string IDSTL_ALIGNCENTER {
            get {
                return ResourceManager.GetString("IDSTL_ALIGNCENTER", resourceCulture);
            }
        }
        
        public static string IDSTL_ALIGNLEFT {
            get {
                return ResourceManager.GetString("IDSTL_ALIGNLEFT", resourceCulture);
            }
        }
        
        public static string IDSTL_ALIGNMENT {
            get {
                return ResourceManager.GetString("IDSTL_ALIGNMENT", resourceCulture);
            }
        }
        
        public static string IDSTL_ALIGNRIGHT {
            get {
                return ResourceManager.GetString("IDSTL_ALIGNRIGHT", resourceCulture);
            }
        }
        
        public static string IDSTL_ALIGNTOP {
            get {
                return ResourceManager.GetString("IDSTL_ALIGNTOP", resourceCulture);
            }
        }
        
        public static string IDSTL_ALL {
            get {
                return ResourceManager.GetString("IDSTL_ALL", resourceCulture);
            }
        }
        
        public static string IDSTL_AUTOSCROLL {
            get {
                return ResourceManager.GetString("IDSTL_AUTOSCROLL", resourceCulture);
            }
        }
        
        public static string IDSTL_AVAILABLE {
            get {
                return ResourceManager.GetString("IDSTL_AVAILABLE", resourceCulture);
            }
        }
        
        public static string IDSTL_BADSYNTAXPROGRAM {
            get {
                return ResourceManager.GetString("IDSTL_BADSYNTAXPROGRAM", resourceCulture);
            }
        }
        
        public static string IDSTL_BIGENDIAN {
            get {
                return ResourceManager.GetString("IDSTL_BIGENDIAN", resourceCulture);
            }
        }
        
        public static string IDSTL_BIND {
            get {
                return ResourceManager.GetString("IDSTL_BIND", resourceCulture);
            }
        }
        
        public static string IDSTL_BITFIELDTYPE {
            get {
                return ResourceManager.GetString("IDSTL_BITFIELDTYPE", resourceCulture);
            }
        }
        
        public static string IDSTL_BKBITMAP {
            get {
                return ResourceManager.GetString("IDSTL_BKBITMAP", resourceCulture);
            }
        }
        
        public static string IDSTL_BKCOLOR {
            get {
                return ResourceManager.GetString("IDSTL_BKCOLOR", resourceCulture);
            }
        }
        
        public static string IDSTL_BLOCKSUSED {
            get {
                return ResourceManager.GetString("IDSTL_BLOCKSUSED", resourceCulture);
            }
        }
        
        public static string IDSTL_BOOLEANCANTBEUSED {
            get {
                return ResourceManager.GetString("IDSTL_BOOLEANCANTBEUSED", resourceCulture);
            }
        }
        
        public static string IDSTL_BY {
            get {
                return ResourceManager.GetString("IDSTL_BY", resourceCulture);
            }
        }
        
        public static string IDSTL_CANCEL {
            get {
                return ResourceManager.GetString("IDSTL_CANCEL", resourceCulture);
            }
        }
        
        public static string IDSTL_CANNOTACTIVATEHISTORY {
            get {
                return ResourceManager.GetString("IDSTL_CANNOTACTIVATEHISTORY", resourceCulture);
            }
        }
        
        public static string IDSTL_CANNOTMODIFYDURINGDEBUG {
            get {
                return ResourceManager.GetString("IDSTL_CANNOTMODIFYDURINGDEBUG", resourceCulture);
            }
        }
        
        public static string IDSTL_CANNOTSENDRECIPE {
            get {
                return ResourceManager.GetString("IDSTL_CANNOTSENDRECIPE", resourceCulture);
            }
        }
        
        public static string IDSTL_CATEGORYPROJECT {
            get {
                return ResourceManager.GetString("IDSTL_CATEGORYPROJECT", resourceCulture);
            }
        }
        
        public static string IDSTL_CHECK {
            get {
                return ResourceManager.GetString("IDSTL_CHECK", resourceCulture);
            }
        }
        
        public static string IDSTL_CHECKCONNECTION {
            get {
                return ResourceManager.GetString("IDSTL_CHECKCONNECTION", resourceCulture);
            }
        }
        
        public static string IDSTL_CHECKDATA {
            get {
                return ResourceManager.GetString("IDSTL_CHECKDATA", resourceCulture);
            }
        }
        
        public static string IDSTL_CHECKDATE {
            get {
                return ResourceManager.GetString("IDSTL_CHECKDATE", resourceCulture);
            }
        }
        
        public static string IDSTL_CHECKSTATUS {
            get {
                return ResourceManager.GetString("IDSTL_CHECKSTATUS", resourceCulture);
            }
        }
        
        public static string IDSTL_CHECKTIME {
            get {
                return ResourceManager.GetString("IDSTL_CHECKTIME", resourceCulture);
            }
        }
        
        public static string IDSTL_CHOOSEURL {
            get {
                return ResourceManager.GetString("IDSTL_CHOOSEURL", resourceCulture);
            }
        }
        
        public static string IDSTL_COLOR {
            get {
                return ResourceManager.GetString("IDSTL_COLOR", resourceCulture);
            }
        }
        
        public static string IDSTL_COLUMN {
            get {
                return ResourceManager.GetString("IDSTL_COLUMN", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIGEXIST {
            get {
                return ResourceManager.GetString("IDSTL_CONFIGEXIST", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIGLIST {
            get {
                return ResourceManager.GetString("IDSTL_CONFIGLIST", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMDEL {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMDEL", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMDELETECHILDREN {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMDELETECHILDREN", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMDELETEFOLDER {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMDELETEFOLDER", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMDELETEHMI {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMDELETEHMI", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMDELETEPROGRAM {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMDELETEPROGRAM", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMDELETESTRUCTURE {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMDELETESTRUCTURE", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMDELETETYPE {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMDELETETYPE", resourceCulture);
            }
        }
        
        public static string IDSTL_CONFIRMREMOVECONFIG {
            get {
                return ResourceManager.GetString("IDSTL_CONFIRMREMOVECONFIG", resourceCulture);
            }
        }
        
        public static string IDSTL_CREATEEXTERNITEM {
            get {
                return ResourceManager.GetString("IDSTL_CREATEEXTERNITEM", resourceCulture);
            }
        }
        
        public static string IDSTL_CREATIONNVAR_FAILED {
            get {
                return ResourceManager.GetString("IDSTL_CREATIONNVAR_FAILED", resourceCulture);
            }
        }
        
        public static string IDSTL_CS {
            get {
                return ResourceManager.GetString("IDSTL_CS", resourceCulture);
            }
        }
        
        public static string IDSTL_CURVE {
            get {
                return ResourceManager.GetString("IDSTL_CURVE", resourceCulture);
            }
        }
        
        public static string IDSTL_DEFAULT {
            get {
                return ResourceManager.GetString("IDSTL_DEFAULT", resourceCulture);
            }
        }
        
        public static string IDSTL_DEFINEC_TITLE {
            get {
                return ResourceManager.GetString("IDSTL_DEFINEC_TITLE", resourceCulture);
            }
        }
        
        public static string IDSTL_DEFINEG_TITLE {
            get {
                return ResourceManager.GetString("IDSTL_DEFINEG_TITLE", resourceCulture);
            }
        }
        
        public static string IDSTL_DEFINEL_TITLE {
            get {
                return ResourceManager.GetString("IDSTL_DEFINEL_TITLE", resourceCulture);
            }
        }
        
        public static string IDSTL_DEFINEO_TITLE {
            get {
                return ResourceManager.GetString("IDSTL_DEFINEO_TITLE", resourceCulture);
            }
        }
        
        public static string IDSTL_DEFVALUE {
            get {
                return ResourceManager.GetString("IDSTL_DEFVALUE", resourceCulture);
            }
        }
        
        public static string IDSTL_DEL {
            get {
                return ResourceManager.GetString("IDSTL_DEL", resourceCulture);
            }
        }
        
        public static string IDSTL_DELETEFOLDERANDCHILDREN {
            get {
                return ResourceManager.GetString("IDSTL_DELETEFOLDERANDCHILDREN", resourceCulture);
            }
        }
        
        public static string IDSTL_DESTINATION {
            get {
                return ResourceManager.GetString("IDSTL_DESTINATION", resourceCulture);
            }
        }
        
        public static string IDSTL_DEVFONT {
            get {
                return ResourceManager.GetString("IDSTL_DEVFONT", resourceCulture);
            }
        }
        
        public static string IDSTL_DEVICE {
            get {
                return ResourceManager.GetString("IDSTL_DEVICE", resourceCulture);
            }
        }
        
        public static string IDSTL_DIAGRAM {
            get {
                return ResourceManager.GetString("IDSTL_DIAGRAM", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRBOTTOM {
            get {
                return ResourceManager.GetString("IDSTL_DIRBOTTOM", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRECTION {
            get {
                return ResourceManager.GetString("IDSTL_DIRECTION", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRLEFT {
            get {
                return ResourceManager.GetString("IDSTL_DIRLEFT", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRLEFTBOTTOM {
            get {
                return ResourceManager.GetString("IDSTL_DIRLEFTBOTTOM", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRLEFTTOP {
            get {
                return ResourceManager.GetString("IDSTL_DIRLEFTTOP", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRRIGHT {
            get {
                return ResourceManager.GetString("IDSTL_DIRRIGHT", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRRIGHTBOTTOM {
            get {
                return ResourceManager.GetString("IDSTL_DIRRIGHTBOTTOM", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRRIGHTTOP {
            get {
                return ResourceManager.GetString("IDSTL_DIRRIGHTTOP", resourceCulture);
            }
        }
        
        public static string IDSTL_DIRTOP {
            get {
                return ResourceManager.GetString("IDSTL_DIRTOP", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGCOLUMN {
            get {
                return ResourceManager.GetString("IDSTL_DLGCOLUMN", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGCOPYCOL_COPYTO {
            get {
                return ResourceManager.GetString("IDSTL_DLGCOPYCOL_COPYTO", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_ADDED {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_ADDED", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_ALIAS {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_ALIAS", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_ATTR {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_ATTR", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_COMMENT {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_COMMENT", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_CONTROLLER {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_CONTROLLER", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_DELETED {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_DELETED", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_DIM {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_DIM", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_EXTERN {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_EXTERN", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_GAIN {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_GAIN", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_GLOBAL {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_GLOBAL", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_ID {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_ID", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_IN {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_IN", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_INIT {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_INIT", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_INOUT {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_INOUT", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_INPARAM {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_INPARAM", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_INPUT {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_INPUT", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_IS {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_IS", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_IW {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_IW", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_IX {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_IX", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_NAME {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_NAME", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_OFFSET {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_OFFSET", resourceCulture);
            }
        }
        
        public static string IDSTL_DLGDIC_OUT {
            get {
                return ResourceManager.GetString("IDSTL_DLGDIC_OUT", resourceCulture);
            }
        }
    }
}
