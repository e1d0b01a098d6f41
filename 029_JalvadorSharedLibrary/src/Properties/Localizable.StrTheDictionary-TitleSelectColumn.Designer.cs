namespace Jalvador.SharedLibrary.Properties {
    public partial class Localizable {
        
        public static string StrTheDictionary_container_Source_DoesNotContainKey_key_ {
            get {
                return ResourceManager.GetString("StrTheDictionary_container_Source_DoesNotContainKey_key_", resourceCulture);
            }
        }
        
        public static string StrTheFolderDoesNotExist0 {
            get {
                return ResourceManager.GetString("StrTheFolderDoesNotExist0", resourceCulture);
            }
        }
        
        public static string StrTheFollowingDescriptionsWillBeImported {
            get {
                return ResourceManager.GetString("StrTheFollowingDescriptionsWillBeImported", resourceCulture);
            }
        }
        
        public static string StrTheFollowingDevicesWillBeRestarted {
            get {
                return ResourceManager.GetString("StrTheFollowingDevicesWillBeRestarted", resourceCulture);
            }
        }
        
        public static string StrTheFollowingTypesWillBeImported {
            get {
                return ResourceManager.GetString("StrTheFollowingTypesWillBeImported", resourceCulture);
            }
        }
        
        public static string StrThereAreMoreThanOneColumnsInThisFile {
            get {
                return ResourceManager.GetString("StrThereAreMoreThanOneColumnsInThisFile", resourceCulture);
            }
        }
        
        public static string StrThereAreVariablesAndDataTypesThatDependOn {
            get {
                return ResourceManager.GetString("StrThereAreVariablesAndDataTypesThatDependOn", resourceCulture);
            }
        }
        
        public static string StrTheSpecifiedFont_0_IsNotInstalledTheSystemWillUseADefaultFont {
            get {
                return ResourceManager.GetString("StrTheSpecifiedFont_0_IsNotInstalledTheSystemWillUseADefaultFont", resourceCulture);
            }
        }
        
        public static string StrThickness_ {
            get {
                return ResourceManager.GetString("StrThickness_", resourceCulture);
            }
        }
        
        public static string StrThisBuildHasSomeGreatNewFeatures_PleaseSelectATopicToLearnMore_ {
            get {
                return ResourceManager.GetString("StrThisBuildHasSomeGreatNewFeatures_PleaseSelectATopicToLearnMore_", resourceCulture);
            }
        }
        
        public static string StrThisIsNotAValidName_ItShouldBeginByALetterOrAnUnderscore_quot_Quot_Mark_FollowedByLetters_DigitsOrUnderscoreMarks_ {
            get {
                return ResourceManager.GetString("StrThisIsNotAValidName_ItShouldBeginByALetterOrAnUnderscore_quot_Quot_Mark_FollowedByLetters_DigitsOrUnderscoreMarks_", resourceCulture);
            }
        }
        
        public static string StrThisItemRequiresThe_0_PackageToBeAddedToTheProject_AddItNow_ {
            get {
                return ResourceManager.GetString("StrThisItemRequiresThe_0_PackageToBeAddedToTheProject_AddItNow_", resourceCulture);
            }
        }
        
        public static string StrThisMailWasGeneratedByMotionPerfectAutomaticReportSystem {
            get {
                return ResourceManager.GetString("StrThisMailWasGeneratedByMotionPerfectAutomaticReportSystem", resourceCulture);
            }
        }
        
        public static string StrThisMailWasGeneratedByMotionPerfectReportSystem {
            get {
                return ResourceManager.GetString("StrThisMailWasGeneratedByMotionPerfectReportSystem", resourceCulture);
            }
        }
        
        public static string StrThisWillResetAllAutoBindingRelatedConfigurationInYourProjectAndRemoveAllAutoBindings_AreYouSureYouWantToContinue_ {
            get {
                return ResourceManager.GetString("StrThisWillResetAllAutoBindingRelatedConfigurationInYourProjectAndRemoveAllAutoBindings" +
                        "_AreYouSureYouWantToContinue_", resourceCulture);
            }
        }
        
        public static string StrThisWillResetAllUnifiedAPIRelatedConfigurationInYourProject_AreYouSureYouWantToContinue_ {
            get {
                return ResourceManager.GetString("StrThisWillResetAllUnifiedAPIRelatedConfigurationInYourProject_AreYouSureYouWantToContinu" +
                        "e_", resourceCulture);
            }
        }
        
        public static string StrThumbnail {
            get {
                return ResourceManager.GetString("StrThumbnail", resourceCulture);
            }
        }
        
        public static string StrTime {
            get {
                return ResourceManager.GetString("StrTime", resourceCulture);
            }
        }
        
        public static string StrTime_ {
            get {
                return ResourceManager.GetString("StrTime_", resourceCulture);
            }
        }
        
        public static string StrTimeout_ms_ {
            get {
                return ResourceManager.GetString("StrTimeout_ms_", resourceCulture);
            }
        }
        
        public static string StrTimeoutWaitingForHelpServiceToStart_ {
            get {
                return ResourceManager.GetString("StrTimeoutWaitingForHelpServiceToStart_", resourceCulture);
            }
        }
        
        public static string StrTip_DragAndDropItemsToBuildYourCustomToolset_ {
            get {
                return ResourceManager.GetString("StrTip_DragAndDropItemsToBuildYourCustomToolset_", resourceCulture);
            }
        }
        
        public static string StrTipDoubleClickToAddOrRemove {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToAddOrRemove", resourceCulture);
            }
        }
        
        public static string StrTipDoubleClickToGoToTheLocation {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToGoToTheLocation", resourceCulture);
            }
        }
        
        public static string StrTipHoldCtrlOrShiftForMultipleSelection {
            get {
                return ResourceManager.GetString("StrTipHoldCtrlOrShiftForMultipleSelection", resourceCulture);
            }
        }
        
        public static string StrTo {
            get {
                return ResourceManager.GetString("StrTo", resourceCulture);
            }
        }
        
        public static string StrTokenNotFound {
            get {
                return ResourceManager.GetString("StrTokenNotFound", resourceCulture);
            }
        }
        
        public static string StrTokenTypeOfUnknownValue_0_ {
            get {
                return ResourceManager.GetString("StrTokenTypeOfUnknownValue_0_", resourceCulture);
            }
        }
        
        public static string StrToolBox {
            get {
                return ResourceManager.GetString("StrToolBox", resourceCulture);
            }
        }
        
        public static string StrToolBoxPackFiles {
            get {
                return ResourceManager.GetString("StrToolBoxPackFiles", resourceCulture);
            }
        }
        
        public static string StrToolboxTuning {
            get {
                return ResourceManager.GetString("StrToolboxTuning", resourceCulture);
            }
        }
        
        public static string StrToolNameDoesNotFollowThePatternForThatFactory {
            get {
                return ResourceManager.GetString("StrToolNameDoesNotFollowThePatternForThatFactory", resourceCulture);
            }
        }
        
        public static string StrToolsetName {
            get {
                return ResourceManager.GetString("StrToolsetName", resourceCulture);
            }
        }

        public static string StrTooManyAttachments {
            get {
                return ResourceManager.GetString("StrTooManyAttachments", resourceCulture);
            }
        }
        
        public static string StrTop {
            get {
                return ResourceManager.GetString("StrTop", resourceCulture);
            }
        }
        
        public static string StrTopCenter {
            get {
                return ResourceManager.GetString("StrTopCenter", resourceCulture);
            }
        }
        
        public static string StrTopLeft {
            get {
                return ResourceManager.GetString("StrTopLeft", resourceCulture);
            }
        }
        
        public static string StrTopRight {
            get {
                return ResourceManager.GetString("StrTopRight", resourceCulture);
            }
        }
        
        public static string StrTopView {
            get {
                return ResourceManager.GetString("StrTopView", resourceCulture);
            }
        }
        
        public static string StrTorqueDRIVE_VALUE {
            get {
                return ResourceManager.GetString("StrTorqueDRIVE_VALUE", resourceCulture);
            }
        }
        
        public static string StrTransferring0___ {
            get {
                return ResourceManager.GetString("StrTransferring0___", resourceCulture);
            }
        }
        
        public static string StrTransferringFromDrive_ {
            get {
                return ResourceManager.GetString("StrTransferringFromDrive_", resourceCulture);
            }
        }
        
        public static string StrTransparentProtocolTextFileLoader {
            get {
                return ResourceManager.GetString("StrTransparentProtocolTextFileLoader", resourceCulture);
            }
        }
        
        public static string StrTree {
            get {
                return ResourceManager.GetString("StrTree", resourceCulture);
            }
        }
        
        public static string StrTreeView {
            get {
                return ResourceManager.GetString("StrTreeView", resourceCulture);
            }
        }
        
        public static string StrTrue {
            get {
                return ResourceManager.GetString("StrTrue", resourceCulture);
            }
        }
        
        public static string StrTurnOnVisualIdentification {
            get {
                return ResourceManager.GetString("StrTurnOnVisualIdentification", resourceCulture);
            }
        }
        
        public static string StrType {
            get {
                return ResourceManager.GetString("StrType", resourceCulture);
            }
        }
        
        public static string StrType_ {
            get {
                return ResourceManager.GetString("StrType_", resourceCulture);
            }
        }
        
        public static string StrTypeDefinitionDiffer_0_ {
            get {
                return ResourceManager.GetString("StrTypeDefinitionDiffer_0_", resourceCulture);
            }
        }
        
        public static string StrTypeIdMismatchFor0 {
            get {
                return ResourceManager.GetString("StrTypeIdMismatchFor0", resourceCulture);
            }
        }
        
        public static string StrTypeMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrTypeMismatch_0_Vs_1_", resourceCulture);
            }
        }
        
        public static string StrTypeMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrTypeMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }
        
        public static string StrTypesExported {
            get {
                return ResourceManager.GetString("StrTypesExported", resourceCulture);
            }
        }
        
        public static string StrTypesExportedTo_0_ {
            get {
                return ResourceManager.GetString("StrTypesExportedTo_0_", resourceCulture);
            }
        }
        
        public static string StrTypeTextToSearchFor {
            get {
                return ResourceManager.GetString("StrTypeTextToSearchFor", resourceCulture);
            }
        }
        
        public static string StrTypeWasChanged {
            get {
                return ResourceManager.GetString("StrTypeWasChanged", resourceCulture);
            }
        }

        public static string StrUn_supportedType {
            get {
                return ResourceManager.GetString("StrUn_supportedType", resourceCulture);
            }
        }
        
        public static string StrUnableToAllocateTABLERangeForDataCapture_ {
            get {
                return ResourceManager.GetString("StrUnableToAllocateTABLERangeForDataCapture_", resourceCulture);
            }
        }
        
        public static string StrUnableToAutomaticallyAllocateNewRangeWithSize_0_ {
            get {
                return ResourceManager.GetString("StrUnableToAutomaticallyAllocateNewRangeWithSize_0_", resourceCulture);
            }
        }
        
        public static string StrUnableToEdit_0_FileInGuidedMode_n_nWouldYouLikeToOpenInTextModeInstead_ {
            get {
                return ResourceManager.GetString("StrUnableToEdit_0_FileInGuidedMode_n_nWouldYouLikeToOpenInTextModeInstead_", resourceCulture);
            }
        }
        
        public static string StrUnableToEdit_0_FileInGuidedModeWhileRunning_n_nWouldYouLikeToOpenInTextModeInstead_ {
            get {
                return ResourceManager.GetString("StrUnableToEdit_0_FileInGuidedModeWhileRunning_n_nWouldYouLikeToOpenInTextModeInstead_", resourceCulture);
            }
        }
        
        public static string StrUnableToFindElementToBeReplacedInInsertedTemplate {
            get {
                return ResourceManager.GetString("StrUnableToFindElementToBeReplacedInInsertedTemplate", resourceCulture);
            }
        }
        
        public static string StrUnableToFindElementToBeReplacedInOriginalTemplate {
            get {
                return ResourceManager.GetString("StrUnableToFindElementToBeReplacedInOriginalTemplate", resourceCulture);
            }
        }
        
        public static string StrUnableToMatchInputStringToThePattern {
            get {
                return ResourceManager.GetString("StrUnableToMatchInputStringToThePattern", resourceCulture);
            }
        }
        
        public static string StrUnassigned {
            get {
                return ResourceManager.GetString("StrUnassigned", resourceCulture);
            }
        }
        
        public static string StrUncomment {
            get {
                return ResourceManager.GetString("StrUncomment", resourceCulture);
            }
        }
        
        public static string StrUndo {
            get {
                return ResourceManager.GetString("StrUndo", resourceCulture);
            }
        }
        
        public static string StrUndo_0_ {
            get {
                return ResourceManager.GetString("StrUndo_0_", resourceCulture);
            }
        }
        
        public static string StrUnexpected {
            get {
                return ResourceManager.GetString("StrUnexpected", resourceCulture);
            }
        }
        
        public static string StrUnexpectedNumberOfValuesReturnedByDevice_ {
            get {
                return ResourceManager.GetString("StrUnexpectedNumberOfValuesReturnedByDevice_", resourceCulture);
            }
        }
        
        public static string StrUnGroup {
            get {
                return ResourceManager.GetString("StrUnGroup", resourceCulture);
            }
        }
        
        public static string StrUngroup_ {
            get {
                return ResourceManager.GetString("StrUngroup_", resourceCulture);
            }
        }
        
        public static string StrUniplay {
            get {
                return ResourceManager.GetString("StrUniplay", resourceCulture);
            }
        }
        
        public static string StrUnits {
            get {
                return ResourceManager.GetString("StrUnits", resourceCulture);
            }
        }
        
        public static string StrUnknown {
            get {
                return ResourceManager.GetString("StrUnknown", resourceCulture);
            }
        }
        
        public static string StrUnknown_0_ {
            get {
                return ResourceManager.GetString("StrUnknown_0_", resourceCulture);
            }
        }
        
        public static string StrUnknownArgument_0_At_1_ {
            get {
                return ResourceManager.GetString("StrUnknownArgument_0_At_1_", resourceCulture);
            }
        }
        
        public static string StrUnknownBindingType {
            get {
                return ResourceManager.GetString("StrUnknownBindingType", resourceCulture);
            }
        }
        
        public static string StrUnknownContentOutsideSection_0_ {
            get {
                return ResourceManager.GetString("StrUnknownContentOutsideSection_0_", resourceCulture);
            }
        }
        
        public static string StrUnknownFunction_0_At_1_ {
            get {
                return ResourceManager.GetString("StrUnknownFunction_0_At_1_", resourceCulture);
            }
        }
        
        public static string StrUnknownItem_0_of_type_1 {
            get {
                return ResourceManager.GetString("StrUnknownItem_0_of_type_1", resourceCulture);
            }
        }
        
        public static string StrUnknownRemoteStorage {
            get {
                return ResourceManager.GetString("StrUnknownRemoteStorage", resourceCulture);
            }
        }
        
        public static string StrUnknownState_ {
            get {
                return ResourceManager.GetString("StrUnknownState_", resourceCulture);
            }
        }
        
        public static string StrUnknownType_0_ {
            get {
                return ResourceManager.GetString("StrUnknownType_0_", resourceCulture);
            }
        }
        
        public static string StrUnknownValue_0_AssignedToVariable_1_At_2_ {
            get {
                return ResourceManager.GetString("StrUnknownValue_0_AssignedToVariable_1_At_2_", resourceCulture);
            }
        }
        
        public static string StrUnkownBindingType_u_EmbeddedProfileName_ {
            get {
                return ResourceManager.GetString("StrUnkownBindingType_u_EmbeddedProfileName_", resourceCulture);
            }
        }
        
        public static string StrUnrecognizedToken_0_ {
            get {
                return ResourceManager.GetString("StrUnrecognizedToken_0_", resourceCulture);
            }
        }
        
        public static string StrUnsupported {
            get {
                return ResourceManager.GetString("StrUnsupported", resourceCulture);
            }
        }
        
        public static string StrUnsupportedProgramType {
            get {
                return ResourceManager.GetString("StrUnsupportedProgramType", resourceCulture);
            }
        }
        
        public static string StrUntitled {
            get {
                return ResourceManager.GetString("StrUntitled", resourceCulture);
            }
        }
        
        public static string StrUnUse {
            get {
                return ResourceManager.GetString("StrUnUse", resourceCulture);
            }
        }
        
        public static string StrUpdateFirmwareToAtLeast_0_InOrderToUseFIFO {
            get {
                return ResourceManager.GetString("StrUpdateFirmwareToAtLeast_0_InOrderToUseFIFO", resourceCulture);
            }
        }
        
        public static string StrUpdatePrograms {
            get {
                return ResourceManager.GetString("StrUpdatePrograms", resourceCulture);
            }
        }
        
        public static string StrUpdates {
            get {
                return ResourceManager.GetString("StrUpdates", resourceCulture);
            }
        }
        
        public static string StrUpload_0_ViaSFTPFailed {
            get {
                return ResourceManager.GetString("StrUpload_0_ViaSFTPFailed", resourceCulture);
            }
        }
        
        public static string StrUse {
            get {
                return ResourceManager.GetString("StrUse", resourceCulture);
            }
        }
        
        public static string StrUse2DGrid {
            get {
                return ResourceManager.GetString("StrUse2DGrid", resourceCulture);
            }
        }
        
        public static string StrUseDefault {
            get {
                return ResourceManager.GetString("StrUseDefault", resourceCulture);
            }
        }
        
        public static string StrUseDifferentNameForThisGlobalItem {
            get {
                return ResourceManager.GetString("StrUseDifferentNameForThisGlobalItem", resourceCulture);
            }
        }
        
        public static string StrUsedInternally {
            get {
                return ResourceManager.GetString("StrUsedInternally", resourceCulture);
            }
        }
        
        public static string StrUsePerspective {
            get {
                return ResourceManager.GetString("StrUsePerspective", resourceCulture);
            }
        }
        
        public static string StrUseRangeAtTheEndOfTheTable {
            get {
                return ResourceManager.GetString("StrUseRangeAtTheEndOfTheTable", resourceCulture);
            }
        }
        
        public static string StrUserDefined {
            get {
                return ResourceManager.GetString("StrUserDefined", resourceCulture);
            }
        }
        
        public static string StrUserRobotProject {
            get {
                return ResourceManager.GetString("StrUserRobotProject", resourceCulture);
            }
        }
        
        public static string StrUserSecurityCode {
            get {
                return ResourceManager.GetString("StrUserSecurityCode", resourceCulture);
            }
        }
        
        public static string StrUserSecurityCodeSmall {
            get {
                return ResourceManager.GetString("StrUserSecurityCodeSmall", resourceCulture);
            }
        }
        
        public static string StrValidate {
            get {
                return ResourceManager.GetString("StrValidate", resourceCulture);
            }
        }
        
        public static string StrValidate_0_Contents {
            get {
                return ResourceManager.GetString("StrValidate_0_Contents", resourceCulture);
            }
        }
        
        public static string StrValidationFailed {
            get {
                return ResourceManager.GetString("StrValidationFailed", resourceCulture);
            }
        }
        
        public static string StrValidationKeys {
            get {
                return ResourceManager.GetString("StrValidationKeys", resourceCulture);
            }
        }
        
        public static string StrValidationOf_0_FileFailed___ {
            get {
                return ResourceManager.GetString("StrValidationOf_0_FileFailed___", resourceCulture);
            }
        }
        
        public static string StrValidationOf_0_FileFailed_MakeSure___ {
            get {
                return ResourceManager.GetString("StrValidationOf_0_FileFailed_MakeSure___", resourceCulture);
            }
        }
        
        public static string StrValidationProblems_ {
            get {
                return ResourceManager.GetString("StrValidationProblems_", resourceCulture);
            }
        }
        
        public static string StrValidationSuccess {
            get {
                return ResourceManager.GetString("StrValidationSuccess", resourceCulture);
            }
        }
        
        public static string StrValue {
            get {
                return ResourceManager.GetString("StrValue", resourceCulture);
            }
        }
        
        public static string StrValueBetween0and1Expected {
            get {
                return ResourceManager.GetString("StrValueBetween0and1Expected", resourceCulture);
            }
        }
        
        public static string StrValueChanged {
            get {
                return ResourceManager.GetString("StrValueChanged", resourceCulture);
            }
        }
        
        public static string StrValueDuplicated {
            get {
                return ResourceManager.GetString("StrValueDuplicated", resourceCulture);
            }
        }
        
        public static string StrValueMustBeAtLeast1 {
            get {
                return ResourceManager.GetString("StrValueMustBeAtLeast1", resourceCulture);
            }
        }
        
        public static string StrValueNotInRange {
            get {
                return ResourceManager.GetString("StrValueNotInRange", resourceCulture);
            }
        }
        
        public static string StrValueNotValid {
            get {
                return ResourceManager.GetString("StrValueNotValid", resourceCulture);
            }
        }
        
        public static string StrValuesOutsideSection_0_ {
            get {
                return ResourceManager.GetString("StrValuesOutsideSection_0_", resourceCulture);
            }
        }
        
        public static string StrValueStored {
            get {
                return ResourceManager.GetString("StrValueStored", resourceCulture);
            }
        }
        
        public static string StrVariable_0_BoundTo_1_HasTheSameAddressAsVariable_2_ {
            get {
                return ResourceManager.GetString("StrVariable_0_BoundTo_1_HasTheSameAddressAsVariable_2_", resourceCulture);
            }
        }
        
        public static string StrVariableNameIsLongerThan_0_Chars {
            get {
                return ResourceManager.GetString("StrVariableNameIsLongerThan_0_Chars", resourceCulture);
            }
        }
        
        public static string StrVariables {
            get {
                return ResourceManager.GetString("StrVariables", resourceCulture);
            }
        }
        
        public static string StrVariablesExport {
            get {
                return ResourceManager.GetString("StrVariablesExport", resourceCulture);
            }
        }
        
        public static string StrVariablesExportTo_0_ {
            get {
                return ResourceManager.GetString("StrVariablesExportTo_0_", resourceCulture);
            }
        }
        
        public static string StrVarious {
            get {
                return ResourceManager.GetString("StrVarious", resourceCulture);
            }
        }
        
        public static string StrVelocityDRIVE_PARAMETER {
            get {
                return ResourceManager.GetString("StrVelocityDRIVE_PARAMETER", resourceCulture);
            }
        }
        
        public static string StrVendor {
            get {
                return ResourceManager.GetString("StrVendor", resourceCulture);
            }
        }
        
        public static string StrVersionCannotBeEmpty {
            get {
                return ResourceManager.GetString("StrVersionCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string StrVersionMustContain___ {
            get {
                return ResourceManager.GetString("StrVersionMustContain___", resourceCulture);
            }
        }
        
        public static string StrViewReport {
            get {
                return ResourceManager.GetString("StrViewReport", resourceCulture);
            }
        }
        
        public static string StrVirtual {
            get {
                return ResourceManager.GetString("StrVirtual", resourceCulture);
            }
        }
        
        public static string StrVirtual_0_ {
            get {
                return ResourceManager.GetString("StrVirtual_0_", resourceCulture);
            }
        }
        
        public static string StrVisualIdentificationIsOn {
            get {
                return ResourceManager.GetString("StrVisualIdentificationIsOn", resourceCulture);
            }
        }
        
        public static string StrVolatileTempFile {
            get {
                return ResourceManager.GetString("StrVolatileTempFile", resourceCulture);
            }
        }
        
        public static string StrVR {
            get {
                return ResourceManager.GetString("StrVR", resourceCulture);
            }
        }
        
        public static string StrVR_ {
            get {
                return ResourceManager.GetString("StrVR_", resourceCulture);
            }
        }
        
        public static string StrVrBit {
            get {
                return ResourceManager.GetString("StrVrBit", resourceCulture);
            }
        }
        
        public static string StrVRGridView {
            get {
                return ResourceManager.GetString("StrVRGridView", resourceCulture);
            }
        }
        
        public static string StrVRUsedInSubRoutinesInEtherCATSection {
            get {
                return ResourceManager.GetString("StrVRUsedInSubRoutinesInEtherCATSection", resourceCulture);
            }
        }
        
        public static string StrWarning {
            get {
                return ResourceManager.GetString("StrWarning", resourceCulture);
            }
        }
        
        public static string StrWarningEnableShowValueInText___ {
            get {
                return ResourceManager.GetString("StrWarningEnableShowValueInText___", resourceCulture);
            }
        }
        
        public static string StrWeight {
            get {
                return ResourceManager.GetString("StrWeight", resourceCulture);
            }
        }
        
        public static string StrWhats_sNew {
            get {
                return ResourceManager.GetString("StrWhats_sNew", resourceCulture);
            }
        }
        
        public static string StrWorking_ {
            get {
                return ResourceManager.GetString("StrWorking_", resourceCulture);
            }
        }
        
        public static string StrWouldYouLikeToRetrytheFileTransferOperation_ {
            get {
                return ResourceManager.GetString("StrWouldYouLikeToRetrytheFileTransferOperation_", resourceCulture);
            }
        }
        
        public static string StrWriteAll {
            get {
                return ResourceManager.GetString("StrWriteAll", resourceCulture);
            }
        }
        
        public static string StrWriteOnly {
            get {
                return ResourceManager.GetString("StrWriteOnly", resourceCulture);
            }
        }
        
        public static string StrWriteOnlyAll {
            get {
                return ResourceManager.GetString("StrWriteOnlyAll", resourceCulture);
            }
        }
        
        public static string StrWriteTheDriveParametersSetupToTheSTARTUPProgram {
            get {
                return ResourceManager.GetString("StrWriteTheDriveParametersSetupToTheSTARTUPProgram", resourceCulture);
            }
        }
        
        public static string StrWriteToSTARTUP_ {
            get {
                return ResourceManager.GetString("StrWriteToSTARTUP_", resourceCulture);
            }
        }
        
        public static string StrWrongUpdateDataReceived {
            get {
                return ResourceManager.GetString("StrWrongUpdateDataReceived", resourceCulture);
            }
        }
        
        public static string StrXMLEditor {
            get {
                return ResourceManager.GetString("StrXMLEditor", resourceCulture);
            }
        }
        
        public static string StrXMLFiles {
            get {
                return ResourceManager.GetString("StrXMLFiles", resourceCulture);
            }
        }
        
        public static string StrXPSDocument {
            get {
                return ResourceManager.GetString("StrXPSDocument", resourceCulture);
            }
        }
        
        public static string StrXPSFiles {
            get {
                return ResourceManager.GetString("StrXPSFiles", resourceCulture);
            }
        }
        
        public static string StrYes {
            get {
                return ResourceManager.GetString("StrYes", resourceCulture);
            }
        }
        
        public static string StrYes_IAmSure {
            get {
                return ResourceManager.GetString("StrYes_IAmSure", resourceCulture);
            }
        }

        public static string StrYesCancelIt {
            get {
                return ResourceManager.GetString("StrYesCancelIt", resourceCulture);
            }
        }
        
        public static string StrYouCanAlwaysRe_enable___ {
            get {
                return ResourceManager.GetString("StrYouCanAlwaysRe_enable___", resourceCulture);
            }
        }
        
        public static string StrYouCanReenableThisOptionFromSettingsPageLater {
            get {
                return ResourceManager.GetString("StrYouCanReenableThisOptionFromSettingsPageLater", resourceCulture);
            }
        }
        
        public static string StrYouHaveTheLatestVersionInstalled {
            get {
                return ResourceManager.GetString("StrYouHaveTheLatestVersionInstalled", resourceCulture);
            }
        }
        
        public static string StrYourChangesInTextModeWillBeAutomaticallySavedDuringCompilationOrWhenProgramEditorIsClosed_ {
            get {
                return ResourceManager.GetString("StrYourChangesInTextModeWillBeAutomaticallySavedDuringCompilationOrWhenProgramEditorIsClos" +
                        "ed_", resourceCulture);
            }
        }
        
        public static string StrZeroSizedImage_0_ {
            get {
                return ResourceManager.GetString("StrZeroSizedImage_0_", resourceCulture);
            }
        }
        
        public static string StrZoom {
            get {
                return ResourceManager.GetString("StrZoom", resourceCulture);
            }
        }
        
        public static string StrZoomAll {
            get {
                return ResourceManager.GetString("StrZoomAll", resourceCulture);
            }
        }
        
        public static string StrZoomToRect {
            get {
                return ResourceManager.GetString("StrZoomToRect", resourceCulture);
            }
        }
        
        public static string StrZoomView {
            get {
                return ResourceManager.GetString("StrZoomView", resourceCulture);
            }
        }
        
        public static string TextNewName {
            get {
                return ResourceManager.GetString("TextNewName", resourceCulture);
            }
        }
        
        public static string Title_ReopenEditor {
            get {
                return ResourceManager.GetString("Title_ReopenEditor", resourceCulture);
            }
        }
        
        public static string TitleAccessDenied {
            get {
                return ResourceManager.GetString("TitleAccessDenied", resourceCulture);
            }
        }
        
        public static string TitleAddNewItem {
            get {
                return ResourceManager.GetString("TitleAddNewItem", resourceCulture);
            }
        }
        
        public static string TitleCannotSendReport {
            get {
                return ResourceManager.GetString("TitleCannotSendReport", resourceCulture);
            }
        }
        
        public static string TitleCloseDialog {
            get {
                return ResourceManager.GetString("TitleCloseDialog", resourceCulture);
            }
        }
        
        public static string TitleCompatibilityIssuesForProject {
            get {
                return ResourceManager.GetString("TitleCompatibilityIssuesForProject", resourceCulture);
            }
        }
        
        public static string TitleCompilationFailed {
            get {
                return ResourceManager.GetString("TitleCompilationFailed", resourceCulture);
            }
        }
        
        public static string TitleDeleteAllPrograms {
            get {
                return ResourceManager.GetString("TitleDeleteAllPrograms", resourceCulture);
            }
        }
        
        public static string TitleDeleteProgram_s_ {
            get {
                return ResourceManager.GetString("TitleDeleteProgram_s_", resourceCulture);
            }
        }
        
        public static string TitleExportDescriptions {
            get {
                return ResourceManager.GetString("TitleExportDescriptions", resourceCulture);
            }
        }
        
        public static string TitleGlobal {
            get {
                return ResourceManager.GetString("TitleGlobal", resourceCulture);
            }
        }
        
        public static string TitleImportDescriptions {
            get {
                return ResourceManager.GetString("TitleImportDescriptions", resourceCulture);
            }
        }
        
        public static string TitleImportProject {
            get {
                return ResourceManager.GetString("TitleImportProject", resourceCulture);
            }
        }
        
        public static string TitleItemTypeSelection {
            get {
                return ResourceManager.GetString("TitleItemTypeSelection", resourceCulture);
            }
        }
        
        public static string TitleLoadProject {
            get {
                return ResourceManager.GetString("TitleLoadProject", resourceCulture);
            }
        }
        
        public static string TitleMissingValuesOnTheController {
            get {
                return ResourceManager.GetString("TitleMissingValuesOnTheController", resourceCulture);
            }
        }
        
        public static string TitleNewProject {
            get {
                return ResourceManager.GetString("TitleNewProject", resourceCulture);
            }
        }
        
        public static string TitleOpenProject {
            get {
                return ResourceManager.GetString("TitleOpenProject", resourceCulture);
            }
        }
        
        public static string TitlePageFile {
            get {
                return ResourceManager.GetString("TitlePageFile", resourceCulture);
            }
        }
        
        public static string TitlePageSelect {
            get {
                return ResourceManager.GetString("TitlePageSelect", resourceCulture);
            }
        }
        
        public static string TitlePageSelectFormat {
            get {
                return ResourceManager.GetString("TitlePageSelectFormat", resourceCulture);
            }
        }
        
        public static string TitlePreview {
            get {
                return ResourceManager.GetString("TitlePreview", resourceCulture);
            }
        }
        
        public static string TitlePrintPreview {
            get {
                return ResourceManager.GetString("TitlePrintPreview", resourceCulture);
            }
        }
        
        public static string TitleProjectManager {
            get {
                return ResourceManager.GetString("TitleProjectManager", resourceCulture);
            }
        }
        
        public static string TitleRename {
            get {
                return ResourceManager.GetString("TitleRename", resourceCulture);
            }
        }
        
        public static string TitleSaveProjectAs {
            get {
                return ResourceManager.GetString("TitleSaveProjectAs", resourceCulture);
            }
        }
        
        public static string TitleSecurityCodeApplied {
            get {
                return ResourceManager.GetString("TitleSecurityCodeApplied", resourceCulture);
            }
        }
        
        public static string TitleSelectColumns {
            get {
                return ResourceManager.GetString("TitleSelectColumns", resourceCulture);
            }
        }
        
        public static string TitleSelectColumnToImport {
            get {
                return ResourceManager.GetString("TitleSelectColumnToImport", resourceCulture);
            }
        }
    }
}
