namespace Jalvador.SharedLibrary.Properties {
    
    
    public partial class Localizable {
        
        public static string MsgOnlyOneItemOfTypeXAllowed {
            get {
                return ResourceManager.GetString("MsgOnlyOneItemOfTypeXAllowed", resourceCulture);
            }
        }

        public static string MsgProjectX {
            get {
                return ResourceManager.GetString("MsgProjectX", resourceCulture);
            }
        }

        public static string MsgRangeOverlap {
            get {
                return ResourceManager.GetString("MsgRangeOverlap", resourceCulture);
            }
        }

        public static string MsgRangeSelection {
            get {
                return ResourceManager.GetString("MsgRangeSelection", resourceCulture);
            }
        }

        public static string MsgSearchStringNotFound {
            get {
                return ResourceManager.GetString("MsgSearchStringNotFound", resourceCulture);
            }
        }

        public static string Str_0_1_2_UnknownToken_3_ {
            get {
                return ResourceManager.GetString("Str_0_1_2_UnknownToken_3_", resourceCulture);
            }
        }

        public static string Str_0_AlreadyOpenInAnotherEditor {
            get {
                return ResourceManager.GetString("Str_0_AlreadyOpenInAnotherEditor", resourceCulture);
            }
        }

        public static string Str_0_AreYouSureYouWantToContinue_ {
            get {
                return ResourceManager.GetString("Str_0_AreYouSureYouWantToContinue_", resourceCulture);
            }
        }

        public static string Str_0_CannotBeNull {
            get {
                return ResourceManager.GetString("Str_0_CannotBeNull", resourceCulture);
            }
        }

        public static string Str_0_CannotBeNullOrEmptyString {
            get {
                return ResourceManager.GetString("Str_0_CannotBeNullOrEmptyString", resourceCulture);
            }
        }

        public static string Str_0_ComponentsWillBeRemoved {
            get {
                return ResourceManager.GetString("Str_0_ComponentsWillBeRemoved", resourceCulture);
            }
        }

        public static string Str_0_CtrlClickToFollowLink {
            get {
                return ResourceManager.GetString("Str_0_CtrlClickToFollowLink", resourceCulture);
            }
        }

        public static string Str_0_Editor {
            get {
                return ResourceManager.GetString("Str_0_Editor", resourceCulture);
            }
        }

        public static string Str_0_FileIsAlreadyOpenInAnotherEditor___ {
            get {
                return ResourceManager.GetString("Str_0_FileIsAlreadyOpenInAnotherEditor___", resourceCulture);
            }
        }

        public static string Str_0_IsDuplicateWith_1_ {
            get {
                return ResourceManager.GetString("Str_0_IsDuplicateWith_1_", resourceCulture);
            }
        }

        public static string Str_0_Module {
            get {
                return ResourceManager.GetString("Str_0_Module", resourceCulture);
            }
        }

        public static string Str_0_NotFoundInLogicalTreeOfTheRoot {
            get {
                return ResourceManager.GetString("Str_0_NotFoundInLogicalTreeOfTheRoot", resourceCulture);
            }
        }

        public static string Str_0_OutOf_1_ProgramsFailedToCompile {
            get {
                return ResourceManager.GetString("Str_0_OutOf_1_ProgramsFailedToCompile", resourceCulture);
            }
        }

        public static string Str_0_ProgramIsAlreadyBeingModified {
            get {
                return ResourceManager.GetString("Str_0_ProgramIsAlreadyBeingModified", resourceCulture);
            }
        }

        public static string Str_0_ProjectNoLongerExist {
            get {
                return ResourceManager.GetString("Str_0_ProjectNoLongerExist", resourceCulture);
            }
        }

        public static string Str_0_Seconds {
            get {
                return ResourceManager.GetString("Str_0_Seconds", resourceCulture);
            }
        }

        public static string Str_1_MinutesAnd_0_Seconds {
            get {
                return ResourceManager.GetString("Str_1_MinutesAnd_0_Seconds", resourceCulture);
            }
        }

        public static string Str_2_Hours_1_MinutesAnd_0_Seconds {
            get {
                return ResourceManager.GetString("Str_2_Hours_1_MinutesAnd_0_Seconds", resourceCulture);
            }
        }

        public static string Str_3_Days_2_Hours_1_MinutesAnd_0_Seconds {
            get {
                return ResourceManager.GetString("Str_3_Days_2_Hours_1_MinutesAnd_0_Seconds", resourceCulture);
            }
        }

        public static string Str_ALL_ {
            get {
                return ResourceManager.GetString("Str_ALL_", resourceCulture);
            }
        }

        public static string Str_ChooseProgram_ {
            get {
                return ResourceManager.GetString("Str_ChooseProgram_", resourceCulture);
            }
        }

        public static string Str_ChooseVariable_ {
            get {
                return ResourceManager.GetString("Str_ChooseVariable_", resourceCulture);
            }
        }

        public static string Str_CommentSection_ {
            get {
                return ResourceManager.GetString("Str_CommentSection_", resourceCulture);
            }
        }

        public static string Str_in {
            get {
                return ResourceManager.GetString("Str_in", resourceCulture);
            }
        }

        public static string Str_lt_CreateNewGroup_gt_ {
            get {
                return ResourceManager.GetString("Str_lt_CreateNewGroup_gt_", resourceCulture);
            }
        }

        public static string Str_lt_None_gt_ {
            get {
                return ResourceManager.GetString("Str_lt_None_gt_", resourceCulture);
            }
        }

        public static string Str_Missing_ {
            get {
                return ResourceManager.GetString("Str_Missing_", resourceCulture);
            }
        }

        public static string Str_none {
            get {
                return ResourceManager.GetString("Str_none", resourceCulture);
            }
        }

        public static string Str_not_set {
            get {
                return ResourceManager.GetString("Str_not_set", resourceCulture);
            }
        }

        public static string Str_NotASigleComponentPassedAsAParameter {
            get {
                return ResourceManager.GetString("Str_NotASigleComponentPassedAsAParameter", resourceCulture);
            }
        }

        public static string Str_ShowContent {
            get {
                return ResourceManager.GetString("Str_ShowContent", resourceCulture);
            }
        }

        public static string Str_Xmatches_ {
            get {
                return ResourceManager.GetString("Str_Xmatches_", resourceCulture);
            }
        }

        public static string Str0LoadFailed {
            get {
                return ResourceManager.GetString("Str0LoadFailed", resourceCulture);
            }
        }

        public static string Str0MustBeGreaterOrEqualTo1 {
            get {
                return ResourceManager.GetString("Str0MustBeGreaterOrEqualTo1", resourceCulture);
            }
        }

        public static string Str0MustBeGreaterThan1 {
            get {
                return ResourceManager.GetString("Str0MustBeGreaterThan1", resourceCulture);
            }
        }

        public static string Str0MustNotBe1 {
            get {
                return ResourceManager.GetString("Str0MustNotBe1", resourceCulture);
            }
        }

        public static string StrAcknowledged {
            get {
                return ResourceManager.GetString("StrAcknowledged", resourceCulture);
            }
        }

        public static string StrAction {
            get {
                return ResourceManager.GetString("StrAction", resourceCulture);
            }
        }

        public static string StrActive {
            get {
                return ResourceManager.GetString("StrActive", resourceCulture);
            }
        }

        public static string StrActiveStateOfInput {
            get {
                return ResourceManager.GetString("StrActiveStateOfInput", resourceCulture);
            }
        }

        public static string StrActiveStateOfInputForForwardJog {
            get {
                return ResourceManager.GetString("StrActiveStateOfInputForForwardJog", resourceCulture);
            }
        }

        public static string StrActiveStateOfInputForReverseJog {
            get {
                return ResourceManager.GetString("StrActiveStateOfInputForReverseJog", resourceCulture);
            }
        }

        public static string StrAdd {
            get {
                return ResourceManager.GetString("StrAdd", resourceCulture);
            }
        }

        public static string StrAdd___ {
            get {
                return ResourceManager.GetString("StrAdd___", resourceCulture);
            }
        }

        public static string StrAdd_0_Package {
            get {
                return ResourceManager.GetString("StrAdd_0_Package", resourceCulture);
            }
        }

        public static string StrAddBitField {
            get {
                return ResourceManager.GetString("StrAddBitField", resourceCulture);
            }
        }

        public static string StrAddColumn {
            get {
                return ResourceManager.GetString("StrAddColumn", resourceCulture);
            }
        }

        public static string StrAddEnum {
            get {
                return ResourceManager.GetString("StrAddEnum", resourceCulture);
            }
        }

        public static string StrAddGlobalVariable {
            get {
                return ResourceManager.GetString("StrAddGlobalVariable", resourceCulture);
            }
        }

        public static string StrAddMember {
            get {
                return ResourceManager.GetString("StrAddMember", resourceCulture);
            }
        }

        public static string StrAddNewItem {
            get {
                return ResourceManager.GetString("StrAddNewItem", resourceCulture);
            }
        }

        public static string StrAddParameter {
            get {
                return ResourceManager.GetString("StrAddParameter", resourceCulture);
            }
        }

        public static string StrAddress {
            get {
                return ResourceManager.GetString("StrAddress", resourceCulture);
            }
        }

        public static string StrAddress_ {
            get {
                return ResourceManager.GetString("StrAddress_", resourceCulture);
            }
        }

        public static string StrAddress_0_ {
            get {
                return ResourceManager.GetString("StrAddress_0_", resourceCulture);
            }
        }

        public static string StrAddress_0_IsAlreadyUsed {
            get {
                return ResourceManager.GetString("StrAddress_0_IsAlreadyUsed", resourceCulture);
            }
        }

        public static string StrAddresses {
            get {
                return ResourceManager.GetString("StrAddresses", resourceCulture);
            }
        }

        public static string StrAddStructure {
            get {
                return ResourceManager.GetString("StrAddStructure", resourceCulture);
            }
        }

        public static string StrAddToFavourites {
            get {
                return ResourceManager.GetString("StrAddToFavourites", resourceCulture);
            }
        }

        public static string StrAddUnion {
            get {
                return ResourceManager.GetString("StrAddUnion", resourceCulture);
            }
        }

        public static string StrAdvanced {
            get {
                return ResourceManager.GetString("StrAdvanced", resourceCulture);
            }
        }

        public static string StrAdvancedMode {
            get {
                return ResourceManager.GetString("StrAdvancedMode", resourceCulture);
            }
        }

        public static string StrAlarm {
            get {
                return ResourceManager.GetString("StrAlarm", resourceCulture);
            }
        }

        public static string StrAlarmDefinitions {
            get {
                return ResourceManager.GetString("StrAlarmDefinitions", resourceCulture);
            }
        }

        public static string StrAlarms {
            get {
                return ResourceManager.GetString("StrAlarms", resourceCulture);
            }
        }

        public static string StrAlias {
            get {
                return ResourceManager.GetString("StrAlias", resourceCulture);
            }
        }

        public static string StrAll {
            get {
                return ResourceManager.GetString("StrAll", resourceCulture);
            }
        }

        public static string StrAllEntriesForAutomaticBingingAreTaken_PleaseIncreaseTheRangeInOrderToContinue_x0a_ {
            get {
                return ResourceManager.GetString("StrAllEntriesForAutomaticBingingAreTaken_PleaseIncreaseTheRangeInOrderToContinue_x0a_", resourceCulture);
            }
        }

        public static string StrAllText {
            get {
                return ResourceManager.GetString("StrAllText", resourceCulture);
            }
        }

        public static string StrAlphabetical {
            get {
                return ResourceManager.GetString("StrAlphabetical", resourceCulture);
            }
        }

        public static string StrAlreadyInUse {
            get {
                return ResourceManager.GetString("StrAlreadyInUse", resourceCulture);
            }
        }

        public static string StrAnalogOutput {
            get {
                return ResourceManager.GetString("StrAnalogOutput", resourceCulture);
            }
        }

        public static string StrAnalogueIO {
            get {
                return ResourceManager.GetString("StrAnalogueIO", resourceCulture);
            }
        }

        public static string StrAnyCodeOutsideAutomaticallyGeneratedSectionsWillBePreserved_ {
            get {
                return ResourceManager.GetString("StrAnyCodeOutsideAutomaticallyGeneratedSectionsWillBePreserved_", resourceCulture);
            }
        }

        public static string StrAPIAccessFunctionalityIsDisabled_ {
            get {
                return ResourceManager.GetString("StrAPIAccessFunctionalityIsDisabled_", resourceCulture);
            }
        }

        public static string StrAPISymbols {
            get {
                return ResourceManager.GetString("StrAPISymbols", resourceCulture);
            }
        }

        public static string StrApply {
            get {
                return ResourceManager.GetString("StrApply", resourceCulture);
            }
        }

        public static string StrApplyRecommendedValues {
            get {
                return ResourceManager.GetString("StrApplyRecommendedValues", resourceCulture);
            }
        }

        public static string StrApplyRecommendedValues_ {
            get {
                return ResourceManager.GetString("StrApplyRecommendedValues_", resourceCulture);
            }
        }

        public static string StrApplyTheRecommendedDriveParametersForThisRobotType {
            get {
                return ResourceManager.GetString("StrApplyTheRecommendedDriveParametersForThisRobotType", resourceCulture);
            }
        }

        public static string StrAReportHasBeenPreparedButCanNotBeSent___ {
            get {
                return ResourceManager.GetString("StrAReportHasBeenPreparedButCanNotBeSent___", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantMoveAllProjectItemsOutOfTheGroupAndToDeleteIt_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantMoveAllProjectItemsOutOfTheGroupAndToDeleteIt_", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToContinue {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToContinue", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToDelete_0_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToDelete_0_", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToDeleteSelectedItems {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToDeleteSelectedItems", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToEnableAPIAcessForProjectVariables_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToEnableAPIAcessForProjectVariables_", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToEnableAutoBindingFunctionalityForProjectVariables_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToEnableAutoBindingFunctionalityForProjectVariables_", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToRemoveTheGroupAndAllItemsBelongingToIt_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToRemoveTheGroupAndAllItemsBelongingToIt_", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToRemoveThePackageAndAllItemsBelongingToIt_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToRemoveThePackageAndAllItemsBelongingToIt_", resourceCulture);
            }
        }

        public static string StrAreYouSureYouWantToReplace_0_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToReplace_0_", resourceCulture);
            }
        }

        public static string StrArgumentNullOrEmpty {
            get {
                return ResourceManager.GetString("StrArgumentNullOrEmpty", resourceCulture);
            }
        }

        public static string StrArrayDimensions {
            get {
                return ResourceManager.GetString("StrArrayDimensions", resourceCulture);
            }
        }

        public static string StrArrayIndex {
            get {
                return ResourceManager.GetString("StrArrayIndex", resourceCulture);
            }
        }

        public static string StrASCIICharacters {
            get {
                return ResourceManager.GetString("StrASCIICharacters", resourceCulture);
            }
        }

        public static string StrAskCancelAllOperations {
            get {
                return ResourceManager.GetString("StrAskCancelAllOperations", resourceCulture);
            }
        }

        public static string StrAsynchronousOperationFailed_ {
            get {
                return ResourceManager.GetString("StrAsynchronousOperationFailed_", resourceCulture);
            }
        }

        public static string StrAtLeastOneKeyMustBeSpecified {
            get {
                return ResourceManager.GetString("StrAtLeastOneKeyMustBeSpecified", resourceCulture);
            }
        }

        public static string StrAttemptToSetMetadataSourceWhenMetadatasAlreadyContainsElements {
            get {
                return ResourceManager.GetString("StrAttemptToSetMetadataSourceWhenMetadatasAlreadyContainsElements", resourceCulture);
            }
        }

        public static string StrAuto {
            get {
                return ResourceManager.GetString("StrAuto", resourceCulture);
            }
        }

        public static string StrAutoBindingFunctionalityIsDisabled_ {
            get {
                return ResourceManager.GetString("StrAutoBindingFunctionalityIsDisabled_", resourceCulture);
            }
        }

        public static string StrAutoHide {
            get {
                return ResourceManager.GetString("StrAutoHide", resourceCulture);
            }
        }

        public static string StrAutomaticallyGeneratedBASFile {
            get {
                return ResourceManager.GetString("StrAutomaticallyGeneratedBASFile", resourceCulture);
            }
        }

        public static string StrAutorunOnProcess_0_ {
            get {
                return ResourceManager.GetString("StrAutorunOnProcess_0_", resourceCulture);
            }
        }

        public static string StrAvailableProperties_ {
            get {
                return ResourceManager.GetString("StrAvailableProperties_", resourceCulture);
            }
        }

        public static string StrAValueNeeded {
            get {
                return ResourceManager.GetString("StrAValueNeeded", resourceCulture);
            }
        }

        public static string StrAwaitingAccomplishment {
            get {
                return ResourceManager.GetString("StrAwaitingAccomplishment", resourceCulture);
            }
        }

        public static string StrAxes {
            get {
                return ResourceManager.GetString("StrAxes", resourceCulture);
            }
        }

        public static string StrAxis {
            get {
                return ResourceManager.GetString("StrAxis", resourceCulture);
            }
        }

        public static string StrAxis_ {
            get {
                return ResourceManager.GetString("StrAxis_", resourceCulture);
            }
        }

        public static string StrAxis0_1_ {
            get {
                return ResourceManager.GetString("StrAxis0_1_", resourceCulture);
            }
        }

        public static string StrAxisName {
            get {
                return ResourceManager.GetString("StrAxisName", resourceCulture);
            }
        }

        public static string StrAxisNumber {
            get {
                return ResourceManager.GetString("StrAxisNumber", resourceCulture);
            }
        }

        public static string StrAxisNumberNotAssigned {
            get {
                return ResourceManager.GetString("StrAxisNumberNotAssigned", resourceCulture);
            }
        }

        public static string StrAxisParameter {
            get {
                return ResourceManager.GetString("StrAxisParameter", resourceCulture);
            }
        }

        public static string StrBack {
            get {
                return ResourceManager.GetString("StrBack", resourceCulture);
            }
        }

        public static string StrBack__ {
            get {
                return ResourceManager.GetString("StrBack__", resourceCulture);
            }
        }

        public static string StrBackgroundColour {
            get {
                return ResourceManager.GetString("StrBackgroundColour", resourceCulture);
            }
        }

        public static string StrBackups {
            get {
                return ResourceManager.GetString("StrBackups", resourceCulture);
            }
        }

        public static string StrBackView {
            get {
                return ResourceManager.GetString("StrBackView", resourceCulture);
            }
        }

        public static string StrBadContentOf_0_ {
            get {
                return ResourceManager.GetString("StrBadContentOf_0_", resourceCulture);
            }
        }

        public static string StrBankTypes {
            get {
                return ResourceManager.GetString("StrBankTypes", resourceCulture);
            }
        }

        public static string StrBASICLibrary {
            get {
                return ResourceManager.GetString("StrBASICLibrary", resourceCulture);
            }
        }

        public static string StrBASICProgram {
            get {
                return ResourceManager.GetString("StrBASICProgram", resourceCulture);
            }
        }

        public static string StrBinaryFile {
            get {
                return ResourceManager.GetString("StrBinaryFile", resourceCulture);
            }
        }

        public static string StrBinaryFiles {
            get {
                return ResourceManager.GetString("StrBinaryFiles", resourceCulture);
            }
        }

        public static string StrBinaryNumbers {
            get {
                return ResourceManager.GetString("StrBinaryNumbers", resourceCulture);
            }
        }

        public static string StrBinding {
            get {
                return ResourceManager.GetString("StrBinding", resourceCulture);
            }
        }

        public static string StrBindingBitIndexOutOfRange_vr_TheRangeIs_range_ {
            get {
                return ResourceManager.GetString("StrBindingBitIndexOutOfRange_vr_TheRangeIs_range_", resourceCulture);
            }
        }

        public static string StrBindingEditor {
            get {
                return ResourceManager.GetString("StrBindingEditor", resourceCulture);
            }
        }

        public static string StrBindingIndex_1_OfVariable_0_IsInAutoBindingsRange_2_3_ {
            get {
                return ResourceManager.GetString("StrBindingIndex_1_OfVariable_0_IsInAutoBindingsRange_2_3_", resourceCulture);
            }
        }

        public static string StrBindingIndexIsInAutoBindingsRange_0_1_ {
            get {
                return ResourceManager.GetString("StrBindingIndexIsInAutoBindingsRange_0_1_", resourceCulture);
            }
        }

        public static string StrBindingIndexNotSet_TheRangeIs_0_1_ {
            get {
                return ResourceManager.GetString("StrBindingIndexNotSet_TheRangeIs_0_1_", resourceCulture);
            }
        }

        public static string StrBindingIndexOutOfRange_t_ {
            get {
                return ResourceManager.GetString("StrBindingIndexOutOfRange_t_", resourceCulture);
            }
        }

        public static string StrBindingIndexOutOfRange_vr_ {
            get {
                return ResourceManager.GetString("StrBindingIndexOutOfRange_vr_", resourceCulture);
            }
        }

        public static string StrBindingMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrBindingMismatch_0_Vs_1_", resourceCulture);
            }
        }

        public static string StrBindingMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrBindingMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }

        public static string StrBindingTypeIsNotSupported_global_Factory_ProfileName_ {
            get {
                return ResourceManager.GetString("StrBindingTypeIsNotSupported_global_Factory_ProfileName_", resourceCulture);
            }
        }

        public static string StrBit {
            get {
                return ResourceManager.GetString("StrBit", resourceCulture);
            }
        }

        public static string StrBootstrap {
            get {
                return ResourceManager.GetString("StrBootstrap", resourceCulture);
            }
        }

        public static string StrBootstrapToInit {
            get {
                return ResourceManager.GetString("StrBootstrapToInit", resourceCulture);
            }
        }

        public static string StrBottom {
            get {
                return ResourceManager.GetString("StrBottom", resourceCulture);
            }
        }

        public static string StrBottomCenter {
            get {
                return ResourceManager.GetString("StrBottomCenter", resourceCulture);
            }
        }

        public static string StrBottomLeft {
            get {
                return ResourceManager.GetString("StrBottomLeft", resourceCulture);
            }
        }

        public static string StrBottomRight {
            get {
                return ResourceManager.GetString("StrBottomRight", resourceCulture);
            }
        }

        public static string StrBottomView {
            get {
                return ResourceManager.GetString("StrBottomView", resourceCulture);
            }
        }

        public static string StrBrowse___ {
            get {
                return ResourceManager.GetString("StrBrowse___", resourceCulture);
            }
        }

        public static string StrBrowseFileToImport {
            get {
                return ResourceManager.GetString("StrBrowseFileToImport", resourceCulture);
            }
        }

        public static string StrBuiltIn {
            get {
                return ResourceManager.GetString("StrBuiltIn", resourceCulture);
            }
        }

        public static string StrBuiltIn_0_ {
            get {
                return ResourceManager.GetString("StrBuiltIn_0_", resourceCulture);
            }
        }

        public static string StrBusCoupler {
            get {
                return ResourceManager.GetString("StrBusCoupler", resourceCulture);
            }
        }

        public static string StrBusCoupler_0_ {
            get {
                return ResourceManager.GetString("StrBusCoupler_0_", resourceCulture);
            }
        }

        public static string StrByteX {
            get {
                return ResourceManager.GetString("StrByteX", resourceCulture);
            }
        }

        public static string StrCalibrate {
            get {
                return ResourceManager.GetString("StrCalibrate", resourceCulture);
            }
        }

        public static string StrCAN {
            get {
                return ResourceManager.GetString("StrCAN", resourceCulture);
            }
        }

        public static string StrCAN_0_ {
            get {
                return ResourceManager.GetString("StrCAN_0_", resourceCulture);
            }
        }

        public static string StrCAN_0_P_0_ModuleFwV_1_Address_2_ {
            get {
                return ResourceManager.GetString("StrCAN_0_P_0_ModuleFwV_1_Address_2_", resourceCulture);
            }
        }

        public static string StrCan_tEditRangeWhileProgramIsRunning_ {
            get {
                return ResourceManager.GetString("StrCan_tEditRangeWhileProgramIsRunning_", resourceCulture);
            }
        }

        public static string StrCancel {
            get {
                return ResourceManager.GetString("StrCancel", resourceCulture);
            }
        }

        public static string StrCancelImport {
            get {
                return ResourceManager.GetString("StrCancelImport", resourceCulture);
            }
        }

        public static string StrCancelPendingOperation {
            get {
                return ResourceManager.GetString("StrCancelPendingOperation", resourceCulture);
            }
        }

        public static string StrCancelSynchronization {
            get {
                return ResourceManager.GetString("StrCancelSynchronization", resourceCulture);
            }
        }

        public static string StrCANIOAt {
            get {
                return ResourceManager.GetString("StrCANIOAt", resourceCulture);
            }
        }

        public static string StrCannotBeANumber {
            get {
                return ResourceManager.GetString("StrCannotBeANumber", resourceCulture);
            }
        }

        public static string StrCannotBeEmpty {
            get {
                return ResourceManager.GetString("StrCannotBeEmpty", resourceCulture);
            }
        }

        public static string StrCannotBuildItemFilePathWithoutAValidProject {
            get {
                return ResourceManager.GetString("StrCannotBuildItemFilePathWithoutAValidProject", resourceCulture);
            }
        }

        public static string StrCannotChangeArrayDimensions {
            get {
                return ResourceManager.GetString("StrCannotChangeArrayDimensions", resourceCulture);
            }
        }

        public static string StrCannotChangeDataType {
            get {
                return ResourceManager.GetString("StrCannotChangeDataType", resourceCulture);
            }
        }

        public static string StrCannotCopyDataToTheClipboard {
            get {
                return ResourceManager.GetString("StrCannotCopyDataToTheClipboard", resourceCulture);
            }
        }

        public static string StrCannotCopyLocalFile_0_To_1_ {
            get {
                return ResourceManager.GetString("StrCannotCopyLocalFile_0_To_1_", resourceCulture);
            }
        }

        public static string StrCanNotCreateFolderHere {
            get {
                return ResourceManager.GetString("StrCanNotCreateFolderHere", resourceCulture);
            }
        }

        public static string StrCannotDelete_0_1_ {
            get {
                return ResourceManager.GetString("StrCannotDelete_0_1_", resourceCulture);
            }
        }

        public static string StrCannotDeleteDirectory_0_r_n_1_ {
            get {
                return ResourceManager.GetString("StrCannotDeleteDirectory_0_r_n_1_", resourceCulture);
            }
        }

        public static string StrCannotDeleteFile_0_r_n_1_ {
            get {
                return ResourceManager.GetString("StrCannotDeleteFile_0_r_n_1_", resourceCulture);
            }
        }

        public static string StrCannotDeleteLocalFile_0_ {
            get {
                return ResourceManager.GetString("StrCannotDeleteLocalFile_0_", resourceCulture);
            }
        }

        public static string StrCannotDownload_0_ProgramFromController {
            get {
                return ResourceManager.GetString("StrCannotDownload_0_ProgramFromController", resourceCulture);
            }
        }

        public static string StrCanNotEvaluate_0_InExpressions {
            get {
                return ResourceManager.GetString("StrCanNotEvaluate_0_InExpressions", resourceCulture);
            }
        }

        public static string StrCanNotEvaluateFunction_0_InExpressions {
            get {
                return ResourceManager.GetString("StrCanNotEvaluateFunction_0_InExpressions", resourceCulture);
            }
        }

        public static string StrCanNotFindReferenceCurve {
            get {
                return ResourceManager.GetString("StrCanNotFindReferenceCurve", resourceCulture);
            }
        }

        public static string StrCannotModifyRunningProgram {
            get {
                return ResourceManager.GetString("StrCannotModifyRunningProgram", resourceCulture);
            }
        }

        public static string StrCannotMoveLocalFile_0_ {
            get {
                return ResourceManager.GetString("StrCannotMoveLocalFile_0_", resourceCulture);
            }
        }

        public static string StrCannotParse_0_1_ {
            get {
                return ResourceManager.GetString("StrCannotParse_0_1_", resourceCulture);
            }
        }

        public static string StrCannotUploadFileToTheController {
            get {
                return ResourceManager.GetString("StrCannotUploadFileToTheController", resourceCulture);
            }
        }

        public static string StrCannotUseSameAxis {
            get {
                return ResourceManager.GetString("StrCannotUseSameAxis", resourceCulture);
            }
        }

        public static string StrCANopen {
            get {
                return ResourceManager.GetString("StrCANopen", resourceCulture);
            }
        }

        public static string StrCANopen_0_ {
            get {
                return ResourceManager.GetString("StrCANopen_0_", resourceCulture);
            }
        }

        public static string StrCategorized {
            get {
                return ResourceManager.GetString("StrCategorized", resourceCulture);
            }
        }

        public static string StrCategory_ {
            get {
                return ResourceManager.GetString("StrCategory_", resourceCulture);
            }
        }

        public static string StrChange___ {
            get {
                return ResourceManager.GetString("StrChange___", resourceCulture);
            }
        }

        public static string StrChangeIcon {
            get {
                return ResourceManager.GetString("StrChangeIcon", resourceCulture);
            }
        }

        public static string StrChangeOrientation {
            get {
                return ResourceManager.GetString("StrChangeOrientation", resourceCulture);
            }
        }

        public static string StrChangeRange {
            get {
                return ResourceManager.GetString("StrChangeRange", resourceCulture);
            }
        }

        public static string StrChangeTheSelection {
            get {
                return ResourceManager.GetString("StrChangeTheSelection", resourceCulture);
            }
        }

        public static string StrChannelUsedToReportErrorMessages {
            get {
                return ResourceManager.GetString("StrChannelUsedToReportErrorMessages", resourceCulture);
            }
        }

        public static string StrCheckForUpdates___ {
            get {
                return ResourceManager.GetString("StrCheckForUpdates___", resourceCulture);
            }
        }

        public static string StrCheckReportMessage {
            get {
                return ResourceManager.GetString("StrCheckReportMessage", resourceCulture);
            }
        }

        public static string StrChr {
            get {
                return ResourceManager.GetString("StrChr", resourceCulture);
            }
        }

        public static string StrCircularDependencyDetected_Type_0_DependsOnType_1_AndType_1_DependsOnType_0_ {
            get {
                return ResourceManager.GetString("StrCircularDependencyDetected_Type_0_DependsOnType_1_AndType_1_DependsOnType_0_", resourceCulture);
            }
        }

        public static string StrClass {
            get {
                return ResourceManager.GetString("StrClass", resourceCulture);
            }
        }

        public static string StrClasses {
            get {
                return ResourceManager.GetString("StrClasses", resourceCulture);
            }
        }
    }
}
