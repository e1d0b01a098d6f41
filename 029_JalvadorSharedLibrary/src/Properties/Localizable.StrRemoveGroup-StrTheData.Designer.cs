namespace Jalvador.SharedLibrary.Properties {
    
    
    public partial class Localizable {

        public static string StrRemoveGroupAndContents {
            get {
                return ResourceManager.GetString("StrRemoveGroupAndContents", resourceCulture);
            }
        }
        
        public static string StrRemoveMember {
            get {
                return ResourceManager.GetString("StrRemoveMember", resourceCulture);
            }
        }
        
        public static string StrRemovePackageAndContents {
            get {
                return ResourceManager.GetString("StrRemovePackageAndContents", resourceCulture);
            }
        }
        
        public static string StrRemoveSelected {
            get {
                return ResourceManager.GetString("StrRemoveSelected", resourceCulture);
            }
        }
        
        public static string StrRemoveStructure {
            get {
                return ResourceManager.GetString("StrRemoveStructure", resourceCulture);
            }
        }
        
        public static string StrRemoveTheItem {
            get {
                return ResourceManager.GetString("StrRemoveTheItem", resourceCulture);
            }
        }
        
        public static string StrRemoveUnion {
            get {
                return ResourceManager.GetString("StrRemoveUnion", resourceCulture);
            }
        }
        
        public static string StrRemoveValue {
            get {
                return ResourceManager.GetString("StrRemoveValue", resourceCulture);
            }
        }
        
        public static string StrRename {
            get {
                return ResourceManager.GetString("StrRename", resourceCulture);
            }
        }
        
        public static string StrRename_ {
            get {
                return ResourceManager.GetString("StrRename_", resourceCulture);
            }
        }
        
        public static string StrRenameCategory {
            get {
                return ResourceManager.GetString("StrRenameCategory", resourceCulture);
            }
        }
        
        public static string StrRenameFailed_0_ {
            get {
                return ResourceManager.GetString("StrRenameFailed_0_", resourceCulture);
            }
        }
        
        public static string StrRenameToolset {
            get {
                return ResourceManager.GetString("StrRenameToolset", resourceCulture);
            }
        }
        
        public static string StrReopenWithControlerVersion {
            get {
                return ResourceManager.GetString("StrReopenWithControlerVersion", resourceCulture);
            }
        }
        
        public static string StrReplace {
            get {
                return ResourceManager.GetString("StrReplace", resourceCulture);
            }
        }
        
        public static string StrReplaceAll {
            get {
                return ResourceManager.GetString("StrReplaceAll", resourceCulture);
            }
        }
        
        public static string StrReplaceCodeFailed {
            get {
                return ResourceManager.GetString("StrReplaceCodeFailed", resourceCulture);
            }
        }
        
        public static string StrReplaceExisting {
            get {
                return ResourceManager.GetString("StrReplaceExisting", resourceCulture);
            }
        }
        
        public static string StrReplacementCharacterIsZeroOrNotAValidASCIICharacter {
            get {
                return ResourceManager.GetString("StrReplacementCharacterIsZeroOrNotAValidASCIICharacter", resourceCulture);
            }
        }
        
        public static string StrReplacingIn {
            get {
                return ResourceManager.GetString("StrReplacingIn", resourceCulture);
            }
        }
        
        public static string StrReplacingInTypes {
            get {
                return ResourceManager.GetString("StrReplacingInTypes", resourceCulture);
            }
        }
        
        public static string StrReplacingLine_0_ {
            get {
                return ResourceManager.GetString("StrReplacingLine_0_", resourceCulture);
            }
        }
        
        public static string StrReportPrepared {
            get {
                return ResourceManager.GetString("StrReportPrepared", resourceCulture);
            }
        }
        
        public static string StrReserved {
            get {
                return ResourceManager.GetString("StrReserved", resourceCulture);
            }
        }
        
        public static string StrReserved_0_ {
            get {
                return ResourceManager.GetString("StrReserved_0_", resourceCulture);
            }
        }
        
        public static string StrReservedFile {
            get {
                return ResourceManager.GetString("StrReservedFile", resourceCulture);
            }
        }
        
        public static string StrReset {
            get {
                return ResourceManager.GetString("StrReset", resourceCulture);
            }
        }
        
        public static string StrResetErrorCounters {
            get {
                return ResourceManager.GetString("StrResetErrorCounters", resourceCulture);
            }
        }
        
        public static string StrResetValue {
            get {
                return ResourceManager.GetString("StrResetValue", resourceCulture);
            }
        }
        
        public static string StrResolution {
            get {
                return ResourceManager.GetString("StrResolution", resourceCulture);
            }
        }
        
        public static string StrResolve {
            get {
                return ResourceManager.GetString("StrResolve", resourceCulture);
            }
        }
        
        public static string StrResolveActionWillBeApplied {
            get {
                return ResourceManager.GetString("StrResolveActionWillBeApplied", resourceCulture);
            }
        }
        
        public static string StrResolveName {
            get {
                return ResourceManager.GetString("StrResolveName", resourceCulture);
            }
        }
        
        public static string StrRestartDevice_0_1_2___ {
            get {
                return ResourceManager.GetString("StrRestartDevice_0_1_2___", resourceCulture);
            }
        }
        
        public static string StrRestartDrive {
            get {
                return ResourceManager.GetString("StrRestartDrive", resourceCulture);
            }
        }
        
        public static string StrRestartDrives {
            get {
                return ResourceManager.GetString("StrRestartDrives", resourceCulture);
            }
        }
        
        public static string StrRestartDriveToApplyChanges {
            get {
                return ResourceManager.GetString("StrRestartDriveToApplyChanges", resourceCulture);
            }
        }
        
        public static string StrRestartingDevices_ {
            get {
                return ResourceManager.GetString("StrRestartingDevices_", resourceCulture);
            }
        }
        
        public static string StrRestartingNetwork___ {
            get {
                return ResourceManager.GetString("StrRestartingNetwork___", resourceCulture);
            }
        }
        
        public static string StrRestartNetwork {
            get {
                return ResourceManager.GetString("StrRestartNetwork", resourceCulture);
            }
        }
        
        public static string StrRestartTheDevicesNow {
            get {
                return ResourceManager.GetString("StrRestartTheDevicesNow", resourceCulture);
            }
        }
        
        public static string StrRetry {
            get {
                return ResourceManager.GetString("StrRetry", resourceCulture);
            }
        }
        
        public static string StrREV_JOGDigitalI_O {
            get {
                return ResourceManager.GetString("StrREV_JOGDigitalI_O", resourceCulture);
            }
        }
        
        public static string StrReverseLimit {
            get {
                return ResourceManager.GetString("StrReverseLimit", resourceCulture);
            }
        }
        
        public static string StrRight {
            get {
                return ResourceManager.GetString("StrRight", resourceCulture);
            }
        }
        
        public static string StrRightView {
            get {
                return ResourceManager.GetString("StrRightView", resourceCulture);
            }
        }
        
        public static string StrRobotBASICLibrary {
            get {
                return ResourceManager.GetString("StrRobotBASICLibrary", resourceCulture);
            }
        }
        
        public static string StrRobotBASICProgram {
            get {
                return ResourceManager.GetString("StrRobotBASICProgram", resourceCulture);
            }
        }
        
        public static string StrRobotLibrary {
            get {
                return ResourceManager.GetString("StrRobotLibrary", resourceCulture);
            }
        }
        
        public static string StrRobotProgram {
            get {
                return ResourceManager.GetString("StrRobotProgram", resourceCulture);
            }
        }
        
        public static string StrRotateView {
            get {
                return ResourceManager.GetString("StrRotateView", resourceCulture);
            }
        }
        
        public static string StrRows {
            get {
                return ResourceManager.GetString("StrRows", resourceCulture);
            }
        }
        
        public static string StrRTEX {
            get {
                return ResourceManager.GetString("StrRTEX", resourceCulture);
            }
        }
        
        public static string StrRTEX_0_ {
            get {
                return ResourceManager.GetString("StrRTEX_0_", resourceCulture);
            }
        }
        
        public static string StrRTEX_0_Axis_0_ {
            get {
                return ResourceManager.GetString("StrRTEX_0_Axis_0_", resourceCulture);
            }
        }
        
        public static string StrRTEXAt {
            get {
                return ResourceManager.GetString("StrRTEXAt", resourceCulture);
            }
        }
        
        public static string StrRunning___ {
            get {
                return ResourceManager.GetString("StrRunning___", resourceCulture);
            }
        }
        
        public static string StrRunProgram {
            get {
                return ResourceManager.GetString("StrRunProgram", resourceCulture);
            }
        }
        
        public static string StrSafeOperational {
            get {
                return ResourceManager.GetString("StrSafeOperational", resourceCulture);
            }
        }
        
        public static string StrSafeOpToOp {
            get {
                return ResourceManager.GetString("StrSafeOpToOp", resourceCulture);
            }
        }
        
        public static string StrSame {
            get {
                return ResourceManager.GetString("StrSame", resourceCulture);
            }
        }
        
        public static string StrSave {
            get {
                return ResourceManager.GetString("StrSave", resourceCulture);
            }
        }
        
        public static string StrSaveIssuesToFile {
            get {
                return ResourceManager.GetString("StrSaveIssuesToFile", resourceCulture);
            }
        }
        
        public static string StrSaveToFile {
            get {
                return ResourceManager.GetString("StrSaveToFile", resourceCulture);
            }
        }
        
        public static string StrSaveToFile_ {
            get {
                return ResourceManager.GetString("StrSaveToFile_", resourceCulture);
            }
        }
        
        public static string StrSCOPEFunctionalityIsAlreadyInUseByOtherTool {
            get {
                return ResourceManager.GetString("StrSCOPEFunctionalityIsAlreadyInUseByOtherTool", resourceCulture);
            }
        }
        
        public static string StrSDCard {
            get {
                return ResourceManager.GetString("StrSDCard", resourceCulture);
            }
        }
        
        public static string StrSDCardNotPresent {
            get {
                return ResourceManager.GetString("StrSDCardNotPresent", resourceCulture);
            }
        }
        
        public static string StrSearchInAllText {
            get {
                return ResourceManager.GetString("StrSearchInAllText", resourceCulture);
            }
        }
        
        public static string StrSearchInCurrentWindow {
            get {
                return ResourceManager.GetString("StrSearchInCurrentWindow", resourceCulture);
            }
        }
        
        public static string StrSearchingIn {
            get {
                return ResourceManager.GetString("StrSearchingIn", resourceCulture);
            }
        }
        
        public static string StrSearchingInTypes {
            get {
                return ResourceManager.GetString("StrSearchingInTypes", resourceCulture);
            }
        }
        
        public static string StrSearchInTextOnly {
            get {
                return ResourceManager.GetString("StrSearchInTextOnly", resourceCulture);
            }
        }
        
        public static string StrSearchInXMLData {
            get {
                return ResourceManager.GetString("StrSearchInXMLData", resourceCulture);
            }
        }
        
        public static string StrSearchInXMLTagNamesOnly {
            get {
                return ResourceManager.GetString("StrSearchInXMLTagNamesOnly", resourceCulture);
            }
        }
        
        public static string StrSearchSettingsPathSeperator {
            get {
                return ResourceManager.GetString("StrSearchSettingsPathSeperator", resourceCulture);
            }
        }

        public static string StrSecificRange {
            get {
                return ResourceManager.GetString("StrSecificRange", resourceCulture);
            }
        }
        
        public static string StrSection_0_MoreThanOneStartTagsFound {
            get {
                return ResourceManager.GetString("StrSection_0_MoreThanOneStartTagsFound", resourceCulture);
            }
        }
        
        public static string StrSection_0_MoreThanOneStopTagsFound {
            get {
                return ResourceManager.GetString("StrSection_0_MoreThanOneStopTagsFound", resourceCulture);
            }
        }
        
        public static string StrSection_0_StartTagWithoutCorrespondingStopTagFound {
            get {
                return ResourceManager.GetString("StrSection_0_StartTagWithoutCorrespondingStopTagFound", resourceCulture);
            }
        }
        
        public static string StrSection_0_StopTagPrecedesStartTag {
            get {
                return ResourceManager.GetString("StrSection_0_StopTagPrecedesStartTag", resourceCulture);
            }
        }
        
        public static string StrSection_0_StopTagWithoutCorrespondingStartTagFound {
            get {
                return ResourceManager.GetString("StrSection_0_StopTagWithoutCorrespondingStartTagFound", resourceCulture);
            }
        }
        
        public static string StrSectionParameters {
            get {
                return ResourceManager.GetString("StrSectionParameters", resourceCulture);
            }
        }
        
        public static string StrSectionsOf_0_ProgramWillBeModified_ {
            get {
                return ResourceManager.GetString("StrSectionsOf_0_ProgramWillBeModified_", resourceCulture);
            }
        }
        
        public static string StrSectionsOfTheFollowingProgramsWillBeModified_ {
            get {
                return ResourceManager.GetString("StrSectionsOfTheFollowingProgramsWillBeModified_", resourceCulture);
            }
        }
        
        public static string StrSegmentLength_0_NotInRange0_1_ {
            get {
                return ResourceManager.GetString("StrSegmentLength_0_NotInRange0_1_", resourceCulture);
            }
        }
        
        public static string StrSegmentPos_0_NotInRange0_1_ {
            get {
                return ResourceManager.GetString("StrSegmentPos_0_NotInRange0_1_", resourceCulture);
            }
        }
        
        public static string StrSelect {
            get {
                return ResourceManager.GetString("StrSelect", resourceCulture);
            }
        }
        
        public static string StrSelectAll {
            get {
                return ResourceManager.GetString("StrSelectAll", resourceCulture);
            }
        }
        
        public static string StrSelectDigitalIO {
            get {
                return ResourceManager.GetString("StrSelectDigitalIO", resourceCulture);
            }
        }
        
        public static string StrSelected {
            get {
                return ResourceManager.GetString("StrSelected", resourceCulture);
            }
        }
        
        public static string StrSelected_ {
            get {
                return ResourceManager.GetString("StrSelected_", resourceCulture);
            }
        }
        
        public static string StrSelectedLocationIsMappedTo_0 {
            get {
                return ResourceManager.GetString("StrSelectedLocationIsMappedTo_0", resourceCulture);
            }
        }
        
        public static string StrSelectedRangeOverlapsWithOtherRangeDefinedElsewhere_ {
            get {
                return ResourceManager.GetString("StrSelectedRangeOverlapsWithOtherRangeDefinedElsewhere_", resourceCulture);
            }
        }
        
        public static string StrSelectedTableAddressValueIsProtected_ {
            get {
                return ResourceManager.GetString("StrSelectedTableAddressValueIsProtected_", resourceCulture);
            }
        }
        
        public static string StrSelectExistingTypesToExport {
            get {
                return ResourceManager.GetString("StrSelectExistingTypesToExport", resourceCulture);
            }
        }
        
        public static string StrSelectExistingVariablesToExport {
            get {
                return ResourceManager.GetString("StrSelectExistingVariablesToExport", resourceCulture);
            }
        }
        
        public static string StrSelectExportFile {
            get {
                return ResourceManager.GetString("StrSelectExportFile", resourceCulture);
            }
        }
        
        public static string StrSelectFolder_ {
            get {
                return ResourceManager.GetString("StrSelectFolder_", resourceCulture);
            }
        }
        
        public static string StrSelectImportFile {
            get {
                return ResourceManager.GetString("StrSelectImportFile", resourceCulture);
            }
        }
        
        public static string StrSelectLibrary_ {
            get {
                return ResourceManager.GetString("StrSelectLibrary_", resourceCulture);
            }
        }
        
        public static string StrSelectNone {
            get {
                return ResourceManager.GetString("StrSelectNone", resourceCulture);
            }
        }
        
        public static string StrSelectProgram {
            get {
                return ResourceManager.GetString("StrSelectProgram", resourceCulture);
            }
        }
        
        public static string StrSelectRanges {
            get {
                return ResourceManager.GetString("StrSelectRanges", resourceCulture);
            }
        }
        
        public static string StrSelectTableValuesToCopyAsBasic {
            get {
                return ResourceManager.GetString("StrSelectTableValuesToCopyAsBasic", resourceCulture);
            }
        }
        
        public static string StrSelectTagsToFilterPrograms {
            get {
                return ResourceManager.GetString("StrSelectTagsToFilterPrograms", resourceCulture);
            }
        }
        
        public static string StrSelectTheItemsThatWillBePresentInTheToolbox {
            get {
                return ResourceManager.GetString("StrSelectTheItemsThatWillBePresentInTheToolbox", resourceCulture);
            }
        }
        
        public static string StrSelectTypes {
            get {
                return ResourceManager.GetString("StrSelectTypes", resourceCulture);
            }
        }
        
        public static string StrSelectTypesToExport_ {
            get {
                return ResourceManager.GetString("StrSelectTypesToExport_", resourceCulture);
            }
        }
        
        public static string StrSelectTypesToImport {
            get {
                return ResourceManager.GetString("StrSelectTypesToImport", resourceCulture);
            }
        }
        
        public static string StrSelectVariables {
            get {
                return ResourceManager.GetString("StrSelectVariables", resourceCulture);
            }
        }
        
        public static string StrSelectVariablesToExport {
            get {
                return ResourceManager.GetString("StrSelectVariablesToExport", resourceCulture);
            }
        }
        
        public static string StrSelectVariablesToImport {
            get {
                return ResourceManager.GetString("StrSelectVariablesToImport", resourceCulture);
            }
        }
        
        public static string StrSelectWhichColumnsToImport {
            get {
                return ResourceManager.GetString("StrSelectWhichColumnsToImport", resourceCulture);
            }
        }
        
        public static string StrSelectWhichRangesYouWouldLikeToExport_ {
            get {
                return ResourceManager.GetString("StrSelectWhichRangesYouWouldLikeToExport_", resourceCulture);
            }
        }
        
        public static string StrSendEmailPrepared {
            get {
                return ResourceManager.GetString("StrSendEmailPrepared", resourceCulture);
            }
        }
        
        public static string StrSendingToDrive___ {
            get {
                return ResourceManager.GetString("StrSendingToDrive___", resourceCulture);
            }
        }
        
        public static string StrSendingToDrive_0_1_2_ {
            get {
                return ResourceManager.GetString("StrSendingToDrive_0_1_2_", resourceCulture);
            }
        }
        
        public static string StrSendReport___ {
            get {
                return ResourceManager.GetString("StrSendReport___", resourceCulture);
            }
        }
        
        public static string StrSendTLRFEmailError {
            get {
                return ResourceManager.GetString("StrSendTLRFEmailError", resourceCulture);
            }
        }
        
        public static string StrSendTLRFEmailPrepared {
            get {
                return ResourceManager.GetString("StrSendTLRFEmailPrepared", resourceCulture);
            }
        }
        
        public static string StrSendViaEmail {
            get {
                return ResourceManager.GetString("StrSendViaEmail", resourceCulture);
            }
        }
        
        public static string StrSerial_ {
            get {
                return ResourceManager.GetString("StrSerial_", resourceCulture);
            }
        }
        
        public static string StrSeries {
            get {
                return ResourceManager.GetString("StrSeries", resourceCulture);
            }
        }
        
        public static string StrServo {
            get {
                return ResourceManager.GetString("StrServo", resourceCulture);
            }
        }
        
        public static string StrServo_0_ {
            get {
                return ResourceManager.GetString("StrServo_0_", resourceCulture);
            }
        }
        
        public static string StrSetOrClear {
            get {
                return ResourceManager.GetString("StrSetOrClear", resourceCulture);
            }
        }
        
        public static string StrShare {
            get {
                return ResourceManager.GetString("StrShare", resourceCulture);
            }
        }
        
        public static string StrShow {
            get {
                return ResourceManager.GetString("StrShow", resourceCulture);
            }
        }
        
        public static string StrShow_ {
            get {
                return ResourceManager.GetString("StrShow_", resourceCulture);
            }
        }
        
        public static string StrShowActivatedAxesOnly {
            get {
                return ResourceManager.GetString("StrShowActivatedAxesOnly", resourceCulture);
            }
        }
        
        public static string StrShowAll {
            get {
                return ResourceManager.GetString("StrShowAll", resourceCulture);
            }
        }
        
        public static string StrShowBits {
            get {
                return ResourceManager.GetString("StrShowBits", resourceCulture);
            }
        }
        
        public static string StrShowDetails {
            get {
                return ResourceManager.GetString("StrShowDetails", resourceCulture);
            }
        }
        
        public static string StrShowFolderContentDetails {
            get {
                return ResourceManager.GetString("StrShowFolderContentDetails", resourceCulture);
            }
        }
        
        public static string StrShowNonDefaultsOnly {
            get {
                return ResourceManager.GetString("StrShowNonDefaultsOnly", resourceCulture);
            }
        }
        
        public static string StrShowOlderAnnouncements {
            get {
                return ResourceManager.GetString("StrShowOlderAnnouncements", resourceCulture);
            }
        }
        
        public static string StrShowOnlyBasicTypes {
            get {
                return ResourceManager.GetString("StrShowOnlyBasicTypes", resourceCulture);
            }
        }
        
        public static string StrShowOnlyComplexTypes {
            get {
                return ResourceManager.GetString("StrShowOnlyComplexTypes", resourceCulture);
            }
        }
        
        public static string StrSize {
            get {
                return ResourceManager.GetString("StrSize", resourceCulture);
            }
        }
        
        public static string StrSize_0_ {
            get {
                return ResourceManager.GetString("StrSize_0_", resourceCulture);
            }
        }
        
        public static string StrSizeMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrSizeMismatch_0_Vs_1_", resourceCulture);
            }
        }
        
        public static string StrSizeMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrSizeMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }
        
        public static string StrSkin {
            get {
                return ResourceManager.GetString("StrSkin", resourceCulture);
            }
        }
        
        public static string StrSkip {
            get {
                return ResourceManager.GetString("StrSkip", resourceCulture);
            }
        }
        
        public static string StrSkipAll {
            get {
                return ResourceManager.GetString("StrSkipAll", resourceCulture);
            }
        }
        
        public static string StrSkipMember {
            get {
                return ResourceManager.GetString("StrSkipMember", resourceCulture);
            }
        }

        public static string StrSkipThisGlobalItem {
            get {
                return ResourceManager.GetString("StrSkipThisGlobalItem", resourceCulture);
            }
        }

        public static string StrSkipThisMember {
            get {
                return ResourceManager.GetString("StrSkipThisMember", resourceCulture);
            }
        }
        
        public static string StrSkipType {
            get {
                return ResourceManager.GetString("StrSkipType", resourceCulture);
            }
        }
        
        public static string StrSlice {
            get {
                return ResourceManager.GetString("StrSlice", resourceCulture);
            }
        }
        
        public static string StrSlice_0_ {
            get {
                return ResourceManager.GetString("StrSlice_0_", resourceCulture);
            }
        }
        
        public static string StrSlot {
            get {
                return ResourceManager.GetString("StrSlot", resourceCulture);
            }
        }
        
        public static string StrSmallIcons {
            get {
                return ResourceManager.GetString("StrSmallIcons", resourceCulture);
            }
        }
        
        public static string StrSomeIncompatibilitiesFoundWhileLoading {
            get {
                return ResourceManager.GetString("StrSomeIncompatibilitiesFoundWhileLoading", resourceCulture);
            }
        }
        
        public static string StrSomeOrAllOfTheInstancesAreNull {
            get {
                return ResourceManager.GetString("StrSomeOrAllOfTheInstancesAreNull", resourceCulture);
            }
        }
        
        public static string StrSource {
            get {
                return ResourceManager.GetString("StrSource", resourceCulture);
            }
        }
        
        public static string StrSpecifyFileToExport {
            get {
                return ResourceManager.GetString("StrSpecifyFileToExport", resourceCulture);
            }
        }
        
        public static string StrSpeed {
            get {
                return ResourceManager.GetString("StrSpeed", resourceCulture);
            }
        }
        
        public static string StrSplit {
            get {
                return ResourceManager.GetString("StrSplit", resourceCulture);
            }
        }
        
        public static string StrSplitLinesFailed {
            get {
                return ResourceManager.GetString("StrSplitLinesFailed", resourceCulture);
            }
        }
        
        public static string StrStandard {
            get {
                return ResourceManager.GetString("StrStandard", resourceCulture);
            }
        }
        
        public static string StrStandardView {
            get {
                return ResourceManager.GetString("StrStandardView", resourceCulture);
            }
        }
        
        public static string StrStartAddress {
            get {
                return ResourceManager.GetString("StrStartAddress", resourceCulture);
            }
        }
        
        public static string StrStartAddressMustBeInRange0_0_ {
            get {
                return ResourceManager.GetString("StrStartAddressMustBeInRange0_0_", resourceCulture);
            }
        }
        
        public static string StrStartFrom {
            get {
                return ResourceManager.GetString("StrStartFrom", resourceCulture);
            }
        }
        
        public static string StrStartLineLineCountSpansOutsidePossibleLineRange {
            get {
                return ResourceManager.GetString("StrStartLineLineCountSpansOutsidePossibleLineRange", resourceCulture);
            }
        }
        
        public static string StrStartLineShouldBeBetween0And_0_ {
            get {
                return ResourceManager.GetString("StrStartLineShouldBeBetween0And_0_", resourceCulture);
            }
        }
        
        public static string StrStartPosIsOutsideTheBoundsOfSearchedString {
            get {
                return ResourceManager.GetString("StrStartPosIsOutsideTheBoundsOfSearchedString", resourceCulture);
            }
        }
        
        public static string StrStartupProgram {
            get {
                return ResourceManager.GetString("StrStartupProgram", resourceCulture);
            }
        }
        
        public static string StrState {
            get {
                return ResourceManager.GetString("StrState", resourceCulture);
            }
        }
        
        public static string StrStatus {
            get {
                return ResourceManager.GetString("StrStatus", resourceCulture);
            }
        }
        
        public static string StrStep {
            get {
                return ResourceManager.GetString("StrStep", resourceCulture);
            }
        }
        
        public static string StrStepping___ {
            get {
                return ResourceManager.GetString("StrStepping___", resourceCulture);
            }
        }
        
        public static string StrStopExecution {
            get {
                return ResourceManager.GetString("StrStopExecution", resourceCulture);
            }
        }
        
        public static string StrStopping___ {
            get {
                return ResourceManager.GetString("StrStopping___", resourceCulture);
            }
        }
        
        public static string StrStorage_ {
            get {
                return ResourceManager.GetString("StrStorage_", resourceCulture);
            }
        }
        
        public static string StrStore {
            get {
                return ResourceManager.GetString("StrStore", resourceCulture);
            }
        }
        
        public static string StrStorePageDescription {
            get {
                return ResourceManager.GetString("StrStorePageDescription", resourceCulture);
            }
        }
        
        public static string StrStoreToController {
            get {
                return ResourceManager.GetString("StrStoreToController", resourceCulture);
            }
        }
        
        public static string StrStoringValues {
            get {
                return ResourceManager.GetString("StrStoringValues", resourceCulture);
            }
        }
        
        public static string StrStretch {
            get {
                return ResourceManager.GetString("StrStretch", resourceCulture);
            }
        }
        
        public static string StrStringLengthMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrStringLengthMismatch_0_Vs_1_", resourceCulture);
            }
        }
        
        public static string StrStringLengthMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrStringLengthMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }
        
        public static string StrStyle {
            get {
                return ResourceManager.GetString("StrStyle", resourceCulture);
            }
        }
        
        public static string StrSubNetMask {
            get {
                return ResourceManager.GetString("StrSubNetMask", resourceCulture);
            }
        }
        
        public static string StrSuccess {
            get {
                return ResourceManager.GetString("StrSuccess", resourceCulture);
            }
        }
        
        public static string StrSwitchTo_0_ {
            get {
                return ResourceManager.GetString("StrSwitchTo_0_", resourceCulture);
            }
        }
        
        public static string StrSwitchToAlternativeEditor {
            get {
                return ResourceManager.GetString("StrSwitchToAlternativeEditor", resourceCulture);
            }
        }
        
        public static string StrSwitchToBiggerIcons {
            get {
                return ResourceManager.GetString("StrSwitchToBiggerIcons", resourceCulture);
            }
        }
        
        public static string StrSwitchToGuidedEditMode {
            get {
                return ResourceManager.GetString("StrSwitchToGuidedEditMode", resourceCulture);
            }
        }
        
        public static string StrSwitchToSmallerIcons {
            get {
                return ResourceManager.GetString("StrSwitchToSmallerIcons", resourceCulture);
            }
        }
        
        public static string StrSwitchToTextMode {
            get {
                return ResourceManager.GetString("StrSwitchToTextMode", resourceCulture);
            }
        }
        
        public static string StrSynchronizationError {
            get {
                return ResourceManager.GetString("StrSynchronizationError", resourceCulture);
            }
        }
        
        public static string StrSynchronizationErrorMessageX {
            get {
                return ResourceManager.GetString("StrSynchronizationErrorMessageX", resourceCulture);
            }
        }
        
        public static string StrSynchronize {
            get {
                return ResourceManager.GetString("StrSynchronize", resourceCulture);
            }
        }
        
        public static string StrSystemColors {
            get {
                return ResourceManager.GetString("StrSystemColors", resourceCulture);
            }
        }
        
        public static string StrTABLE {
            get {
                return ResourceManager.GetString("StrTABLE", resourceCulture);
            }
        }
        
        public static string StrTableBit {
            get {
                return ResourceManager.GetString("StrTableBit", resourceCulture);
            }
        }
        
        public static string StrTableGridView {
            get {
                return ResourceManager.GetString("StrTableGridView", resourceCulture);
            }
        }
        
        public static string StrTableProtectRange {
            get {
                return ResourceManager.GetString("StrTableProtectRange", resourceCulture);
            }
        }
        
        public static string StrTableProtectValues {
            get {
                return ResourceManager.GetString("StrTableProtectValues", resourceCulture);
            }
        }
        
        public static string StrTableUnprotectRange {
            get {
                return ResourceManager.GetString("StrTableUnprotectRange", resourceCulture);
            }
        }
        
        public static string StrTableUnprotectValues {
            get {
                return ResourceManager.GetString("StrTableUnprotectValues", resourceCulture);
            }
        }
        
        public static string StrTableValueOnAddress_0_IsProtected_ {
            get {
                return ResourceManager.GetString("StrTableValueOnAddress_0_IsProtected_", resourceCulture);
            }
        }
        
        public static string StrTagNames {
            get {
                return ResourceManager.GetString("StrTagNames", resourceCulture);
            }
        }
        
        public static string StrTarget {
            get {
                return ResourceManager.GetString("StrTarget", resourceCulture);
            }
        }
        
        public static string StrTarget_ {
            get {
                return ResourceManager.GetString("StrTarget_", resourceCulture);
            }
        }
        
        public static string StrTargetDirectoryNotEmpty {
            get {
                return ResourceManager.GetString("StrTargetDirectoryNotEmpty", resourceCulture);
            }
        }
        
        public static string StrTempFile {
            get {
                return ResourceManager.GetString("StrTempFile", resourceCulture);
            }
        }
        
        public static string StrTempTextFile {
            get {
                return ResourceManager.GetString("StrTempTextFile", resourceCulture);
            }
        }
        
        public static string StrTest {
            get {
                return ResourceManager.GetString("StrTest", resourceCulture);
            }
        }
        
        public static string StrText {
            get {
                return ResourceManager.GetString("StrText", resourceCulture);
            }
        }
        
        public static string StrTextFile {
            get {
                return ResourceManager.GetString("StrTextFile", resourceCulture);
            }
        }
        
        public static string StrTextFiles {
            get {
                return ResourceManager.GetString("StrTextFiles", resourceCulture);
            }
        }
        
        public static string StrTextMessage {
            get {
                return ResourceManager.GetString("StrTextMessage", resourceCulture);
            }
        }
        
        public static string StrThe_0_ProgramWillBeCreated {
            get {
                return ResourceManager.GetString("StrThe_0_ProgramWillBeCreated", resourceCulture);
            }
        }
        
        public static string StrThe_0_ProgramWillBeCreatedAndAddedToTheProject {
            get {
                return ResourceManager.GetString("StrThe_0_ProgramWillBeCreatedAndAddedToTheProject", resourceCulture);
            }
        }
        
        public static string StrThe_0_ProgramWillBeOverwritten {
            get {
                return ResourceManager.GetString("StrThe_0_ProgramWillBeOverwritten", resourceCulture);
            }
        }
        
        public static string StrTheDataGrid_sItemsSourcePropertyMustBeOfType_ListCollectionView {
            get {
                return ResourceManager.GetString("StrTheDataGrid_sItemsSourcePropertyMustBeOfType_ListCollectionView", resourceCulture);
            }
        }
    }
}
