namespace Jalvador.SharedLibrary.Properties {
    public partial class Localizable {
        
        public static string StrClean_Up {
            get {
                return ResourceManager.GetString("StrClean_Up", resourceCulture);
            }
        }

        public static string StrCleanUpProjectFolderDetails {
            get {
                return ResourceManager.GetString("StrCleanUpProjectFolderDetails", resourceCulture);
            }
        }

        public static string StrClear {
            get {
                return ResourceManager.GetString("StrClear", resourceCulture);
            }
        }

        public static string StrClearAllBreakpoints {
            get {
                return ResourceManager.GetString("StrClearAllBreakpoints", resourceCulture);
            }
        }

        public static string StrClearBinding {
            get {
                return ResourceManager.GetString("StrClearBinding", resourceCulture);
            }
        }

        public static string StrCleared {
            get {
                return ResourceManager.GetString("StrCleared", resourceCulture);
            }
        }

        public static string StrClearingErrors_ {
            get {
                return ResourceManager.GetString("StrClearingErrors_", resourceCulture);
            }
        }

        public static string StrClearingProgram_0_ {
            get {
                return ResourceManager.GetString("StrClearingProgram_0_", resourceCulture);
            }
        }

        public static string StrClickForAdvancedEdit {
            get {
                return ResourceManager.GetString("StrClickForAdvancedEdit", resourceCulture);
            }
        }

        public static string StrClickRemoveBinding {
            get {
                return ResourceManager.GetString("StrClickRemoveBinding", resourceCulture);
            }
        }

        public static string StrClickToApply {
            get {
                return ResourceManager.GetString("StrClickToApply", resourceCulture);
            }
        }

        public static string StrClickToChange {
            get {
                return ResourceManager.GetString("StrClickToChange", resourceCulture);
            }
        }

        public static string StrClickToEditOutputValue {
            get {
                return ResourceManager.GetString("StrClickToEditOutputValue", resourceCulture);
            }
        }

        public static string StrClickToEnableEditing {
            get {
                return ResourceManager.GetString("StrClickToEnableEditing", resourceCulture);
            }
        }

        public static string StrClickToMergeInputsAndOutputs___ {
            get {
                return ResourceManager.GetString("StrClickToMergeInputsAndOutputs___", resourceCulture);
            }
        }

        public static string StrClickToSelectMCSource {
            get {
                return ResourceManager.GetString("StrClickToSelectMCSource", resourceCulture);
            }
        }

        public static string StrClickToSet {
            get {
                return ResourceManager.GetString("StrClickToSet", resourceCulture);
            }
        }

        public static string StrClickToSet_Italic {
            get {
                return ResourceManager.GetString("StrClickToSet_Italic", resourceCulture);
            }
        }

        public static string StrClickToSetDescription {
            get {
                return ResourceManager.GetString("StrClickToSetDescription", resourceCulture);
            }
        }

        public static string StrClickToSplitToSeparateInputAndOutputBanks {
            get {
                return ResourceManager.GetString("StrClickToSplitToSeparateInputAndOutputBanks", resourceCulture);
            }
        }

        public static string StrClipboardError {
            get {
                return ResourceManager.GetString("StrClipboardError", resourceCulture);
            }
        }

        public static string StrClose {
            get {
                return ResourceManager.GetString("StrClose", resourceCulture);
            }
        }

        public static string StrCloseThisDialog {
            get {
                return ResourceManager.GetString("StrCloseThisDialog", resourceCulture);
            }
        }

        public static string StrCode {
            get {
                return ResourceManager.GetString("StrCode", resourceCulture);
            }
        }

        public static string StrCodeAndComments {
            get {
                return ResourceManager.GetString("StrCodeAndComments", resourceCulture);
            }
        }

        public static string StrCodeAndCommentsDescription {
            get {
                return ResourceManager.GetString("StrCodeAndCommentsDescription", resourceCulture);
            }
        }

        public static string StrCodeCollapsing {
            get {
                return ResourceManager.GetString("StrCodeCollapsing", resourceCulture);
            }
        }

        public static string StrCodeOnly {
            get {
                return ResourceManager.GetString("StrCodeOnly", resourceCulture);
            }
        }

        public static string StrCodeOnlyDescription {
            get {
                return ResourceManager.GetString("StrCodeOnlyDescription", resourceCulture);
            }
        }

        public static string StrCodeSnippetIsAvailable {
            get {
                return ResourceManager.GetString("StrCodeSnippetIsAvailable", resourceCulture);
            }
        }

        public static string StrCollapse {
            get {
                return ResourceManager.GetString("StrCollapse", resourceCulture);
            }
        }

        public static string StrCollapseAll {
            get {
                return ResourceManager.GetString("StrCollapseAll", resourceCulture);
            }
        }

        public static string StrCollapseAllByDefault {
            get {
                return ResourceManager.GetString("StrCollapseAllByDefault", resourceCulture);
            }
        }

        public static string StrCollapseAllSections {
            get {
                return ResourceManager.GetString("StrCollapseAllSections", resourceCulture);
            }
        }

        public static string StrCollectingValues {
            get {
                return ResourceManager.GetString("StrCollectingValues", resourceCulture);
            }
        }

        public static string StrCollectingValuesFailed {
            get {
                return ResourceManager.GetString("StrCollectingValuesFailed", resourceCulture);
            }
        }
        public static string StrCollectingValuesWasCancelled {
            get {
                return ResourceManager.GetString("StrCollectingValuesWasCancelled", resourceCulture);
            }
        }

        public static string StrColorEditor {
            get {
                return ResourceManager.GetString("StrColorEditor", resourceCulture);
            }
        }

        public static string StrColorPicker {
            get {
                return ResourceManager.GetString("StrColorPicker", resourceCulture);
            }
        }

        public static string StrColorTunerWindow {
            get {
                return ResourceManager.GetString("StrColorTunerWindow", resourceCulture);
            }
        }

        public static string StrColours {
            get {
                return ResourceManager.GetString("StrColours", resourceCulture);
            }
        }

        public static string StrColumnId_ {
            get {
                return ResourceManager.GetString("StrColumnId_", resourceCulture);
            }
        }

        public static string StrColumns_ {
            get {
                return ResourceManager.GetString("StrColumns_", resourceCulture);
            }
        }

        public static string StrComment {
            get {
                return ResourceManager.GetString("StrComment", resourceCulture);
            }
        }

        public static string StrCommentMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrCommentMismatch_0_Vs_1_", resourceCulture);
            }
        }

        public static string StrCommentMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrCommentMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }

        public static string StrCommentsOnly {
            get {
                return ResourceManager.GetString("StrCommentsOnly", resourceCulture);
            }
        }

        public static string StrCommentsOnlyDescription {
            get {
                return ResourceManager.GetString("StrCommentsOnlyDescription", resourceCulture);
            }
        }

        public static string StrCommon {
            get {
                return ResourceManager.GetString("StrCommon", resourceCulture);
            }
        }

        public static string StrCommsType {
            get {
                return ResourceManager.GetString("StrCommsType", resourceCulture);
            }
        }

        public static string StrCompatibilityIssueFilter {
            get {
                return ResourceManager.GetString("StrCompatibilityIssueFilter", resourceCulture);
            }
        }

        public static string StrCompile {
            get {
                return ResourceManager.GetString("StrCompile", resourceCulture);
            }
        }

        public static string StrCompileAllInGroup {
            get {
                return ResourceManager.GetString("StrCompileAllInGroup", resourceCulture);
            }
        }

        public static string StrCompileAllRunnableItemsInTheGroup {
            get {
                return ResourceManager.GetString("StrCompileAllRunnableItemsInTheGroup", resourceCulture);
            }
        }

        public static string StrConfig {
            get {
                return ResourceManager.GetString("StrConfig", resourceCulture);
            }
        }

        public static string StrConfigGroupEncoder {
            get {
                return ResourceManager.GetString("StrConfigGroupEncoder", resourceCulture);
            }
        }

        public static string StrConfigGroupEncoder_0_ {
            get {
                return ResourceManager.GetString("StrConfigGroupEncoder_0_", resourceCulture);
            }
        }

        public static string StrConfigGroupEncoder_0_Axis_1_ {
            get {
                return ResourceManager.GetString("StrConfigGroupEncoder_0_Axis_1_", resourceCulture);
            }
        }

        public static string StrConfigGroupEncoderAxis_0_ {
            get {
                return ResourceManager.GetString("StrConfigGroupEncoderAxis_0_", resourceCulture);
            }
        }

        public static string StrConfigGroupMotor {
            get {
                return ResourceManager.GetString("StrConfigGroupMotor", resourceCulture);
            }
        }

        public static string StrConfigGroupMotor_0_ {
            get {
                return ResourceManager.GetString("StrConfigGroupMotor_0_", resourceCulture);
            }
        }

        public static string StrConfigGroupMotor_0_Axis_1_ {
            get {
                return ResourceManager.GetString("StrConfigGroupMotor_0_Axis_1_", resourceCulture);
            }
        }

        public static string StrConfigGroupMotorAxis_0_ {
            get {
                return ResourceManager.GetString("StrConfigGroupMotorAxis_0_", resourceCulture);
            }
        }

        public static string StrConfigurationGroupDevice {
            get {
                return ResourceManager.GetString("StrConfigurationGroupDevice", resourceCulture);
            }
        }

        public static string StrConfigurationGroupDrive {
            get {
                return ResourceManager.GetString("StrConfigurationGroupDrive", resourceCulture);
            }
        }

        public static string StrConfigured {
            get {
                return ResourceManager.GetString("StrConfigured", resourceCulture);
            }
        }

        public static string StrConfirmEditsCancelLoseUndo {
            get {
                return ResourceManager.GetString("StrConfirmEditsCancelLoseUndo", resourceCulture);
            }
        }

        public static string StrConflict {
            get {
                return ResourceManager.GetString("StrConflict", resourceCulture);
            }
        }

        public static string StrConnectingTo0___ {
            get {
                return ResourceManager.GetString("StrConnectingTo0___", resourceCulture);
            }
        }

        public static string StrConnection_ {
            get {
                return ResourceManager.GetString("StrConnection_", resourceCulture);
            }
        }

        public static string StrContentWillBeMovedToTheRecycleBin {
            get {
                return ResourceManager.GetString("StrContentWillBeMovedToTheRecycleBin", resourceCulture);
            }
        }

        public static string StrContinue {
            get {
                return ResourceManager.GetString("StrContinue", resourceCulture);
            }
        }

        public static string StrContinueAnyway {
            get {
                return ResourceManager.GetString("StrContinueAnyway", resourceCulture);
            }
        }

        public static string StrController {
            get {
                return ResourceManager.GetString("StrController", resourceCulture);
            }
        }

        public static string StrController_ {
            get {
                return ResourceManager.GetString("StrController_", resourceCulture);
            }
        }

        public static string StrController_0_FWV_1_SN_2_ {
            get {
                return ResourceManager.GetString("StrController_0_FWV_1_SN_2_", resourceCulture);
            }
        }

        public static string StrControllerDoesNotSupportItem_0_of_type_1 {
            get {
                return ResourceManager.GetString("StrControllerDoesNotSupportItem_0_of_type_1", resourceCulture);
            }
        }

        public static string StrCopy_0_ {
            get {
                return ResourceManager.GetString("StrCopy_0_", resourceCulture);
            }
        }

        public static string StrCopyAsBasic {
            get {
                return ResourceManager.GetString("StrCopyAsBasic", resourceCulture);
            }
        }

        public static string StrCopyAsText_ {
            get {
                return ResourceManager.GetString("StrCopyAsText_", resourceCulture);
            }
        }

        public static string StrCopyAxesNames {
            get {
                return ResourceManager.GetString("StrCopyAxesNames", resourceCulture);
            }
        }

        public static string StrCopyDescriptions {
            get {
                return ResourceManager.GetString("StrCopyDescriptions", resourceCulture);
            }
        }

        public static string StrCopyId {
            get {
                return ResourceManager.GetString("StrCopyId", resourceCulture);
            }
        }

        public static string StrCopyToClipboard {
            get {
                return ResourceManager.GetString("StrCopyToClipboard", resourceCulture);
            }
        }

        public static string StrCorrectHorizontalAxis {
            get {
                return ResourceManager.GetString("StrCorrectHorizontalAxis", resourceCulture);
            }
        }

        public static string StrCorrectVerticalAxis {
            get {
                return ResourceManager.GetString("StrCorrectVerticalAxis", resourceCulture);
            }
        }

        public static string StrCouldNotFindStyleWithResourceKey {
            get {
                return ResourceManager.GetString("StrCouldNotFindStyleWithResourceKey", resourceCulture);
            }
        }

        public static string StrCount {
            get {
                return ResourceManager.GetString("StrCount", resourceCulture);
            }
        }

        public static string StrCount_ {
            get {
                return ResourceManager.GetString("StrCount_", resourceCulture);
            }
        }

        public static string StrCountHasToBePositiveValue {
            get {
                return ResourceManager.GetString("StrCountHasToBePositiveValue", resourceCulture);
            }
        }

        public static string StrCountShouldBeGreaterThanZero {
            get {
                return ResourceManager.GetString("StrCountShouldBeGreaterThanZero", resourceCulture);
            }
        }

        public static string StrCRCCalculationFailed {
            get {
                return ResourceManager.GetString("StrCRCCalculationFailed", resourceCulture);
            }
        }

        public static string StrCreate {
            get {
                return ResourceManager.GetString("StrCreate", resourceCulture);
            }
        }

        public static string StrCreateNew___ {
            get {
                return ResourceManager.GetString("StrCreateNew___", resourceCulture);
            }
        }

        public static string StrCreateNew_0_ {
            get {
                return ResourceManager.GetString("StrCreateNew_0_", resourceCulture);
            }
        }

        public static string StrCreateNewBitField_ {
            get {
                return ResourceManager.GetString("StrCreateNewBitField_", resourceCulture);
            }
        }

        public static string StrCreateNewCategory {
            get {
                return ResourceManager.GetString("StrCreateNewCategory", resourceCulture);
            }
        }

        public static string StrCreateNewEnumeration_ {
            get {
                return ResourceManager.GetString("StrCreateNewEnumeration_", resourceCulture);
            }
        }

        public static string StrCreateNewStructure_ {
            get {
                return ResourceManager.GetString("StrCreateNewStructure_", resourceCulture);
            }
        }

        public static string StrCreateNewToolset {
            get {
                return ResourceManager.GetString("StrCreateNewToolset", resourceCulture);
            }
        }

        public static string StrCreateNewUnion_ {
            get {
                return ResourceManager.GetString("StrCreateNewUnion_", resourceCulture);
            }
        }

        public static string StrCreateProgram {
            get {
                return ResourceManager.GetString("StrCreateProgram", resourceCulture);
            }
        }

        public static string StrCreateYourOwnToolsets_DefineYourOwnCategoriesWithComponentsFromTheMainToolset {
            get {
                return ResourceManager.GetString("StrCreateYourOwnToolsets_DefineYourOwnCategoriesWithComponentsFromTheMainToolset", resourceCulture);
            }
        }

        public static string StrCurrentColor_ {
            get {
                return ResourceManager.GetString("StrCurrentColor_", resourceCulture);
            }
        }

        public static string StrCurrentWindow {
            get {
                return ResourceManager.GetString("StrCurrentWindow", resourceCulture);
            }
        }

        public static string StrCustom {
            get {
                return ResourceManager.GetString("StrCustom", resourceCulture);
            }
        }

        public static string StrCustomColumn {
            get {
                return ResourceManager.GetString("StrCustomColumn", resourceCulture);
            }
        }

        public static string StrCustomerSetting_ {
            get {
                return ResourceManager.GetString("StrCustomerSetting_", resourceCulture);
            }
        }

        public static string StrCustomize {
            get {
                return ResourceManager.GetString("StrCustomize", resourceCulture);
            }
        }

        public static string StrCustomToolsets {
            get {
                return ResourceManager.GetString("StrCustomToolsets", resourceCulture);
            }
        }

        public static string StrCutAxesNames {
            get {
                return ResourceManager.GetString("StrCutAxesNames", resourceCulture);
            }
        }

        public static string StrCutDescriptions {
            get {
                return ResourceManager.GetString("StrCutDescriptions", resourceCulture);
            }
        }

        public static string StrDark {
            get {
                return ResourceManager.GetString("StrDark", resourceCulture);
            }
        }

        public static string StrData {
            get {
                return ResourceManager.GetString("StrData", resourceCulture);
            }
        }

        public static string StrDataCorruptedAtLine_0_ {
            get {
                return ResourceManager.GetString("StrDataCorruptedAtLine_0_", resourceCulture);
            }
        }

        public static string StrDataCorruptedAtLine_0_1_ {
            get {
                return ResourceManager.GetString("StrDataCorruptedAtLine_0_1_", resourceCulture);
            }
        }

        public static string StrDataLinkNotInitialized_ {
            get {
                return ResourceManager.GetString("StrDataLinkNotInitialized_", resourceCulture);
            }
        }

        public static string StrDataType_0_IsNotSupported_ {
            get {
                return ResourceManager.GetString("StrDataType_0_IsNotSupported_", resourceCulture);
            }
        }

        public static string StrDataTypePicker {
            get {
                return ResourceManager.GetString("StrDataTypePicker", resourceCulture);
            }
        }

        public static string StrDataTypes_ {
            get {
                return ResourceManager.GetString("StrDataTypes_", resourceCulture);
            }
        }

        public static string StrDate {
            get {
                return ResourceManager.GetString("StrDate", resourceCulture);
            }
        }

        public static string StrDateAndTime {
            get {
                return ResourceManager.GetString("StrDateAndTime", resourceCulture);
            }
        }

        public static string StrDateTimePicker {
            get {
                return ResourceManager.GetString("StrDateTimePicker", resourceCulture);
            }
        }

        public static string StrDebug {
            get {
                return ResourceManager.GetString("StrDebug", resourceCulture);
            }
        }

        public static string StrDecimalNumbers {
            get {
                return ResourceManager.GetString("StrDecimalNumbers", resourceCulture);
            }
        }

        public static string StrDefault {
            get {
                return ResourceManager.GetString("StrDefault", resourceCulture);
            }
        }

        public static string StrDefaultGateway {
            get {
                return ResourceManager.GetString("StrDefaultGateway", resourceCulture);
            }
        }

        public static string StrDefaultView {
            get {
                return ResourceManager.GetString("StrDefaultView", resourceCulture);
            }
        }

        public static string StrDefineNewRange {
            get {
                return ResourceManager.GetString("StrDefineNewRange", resourceCulture);
            }
        }

        public static string StrDefineNewRangeOfValues {
            get {
                return ResourceManager.GetString("StrDefineNewRangeOfValues", resourceCulture);
            }
        }

        public static string StrDegrees_ {
            get {
                return ResourceManager.GetString("StrDegrees_", resourceCulture);
            }
        }

        public static string StrDelete {
            get {
                return ResourceManager.GetString("StrDelete", resourceCulture);
            }
        }

        public static string StrDeleteAll {
            get {
                return ResourceManager.GetString("StrDeleteAll", resourceCulture);
            }
        }

        public static string StrDeleteAll_ {
            get {
                return ResourceManager.GetString("StrDeleteAll_", resourceCulture);
            }
        }

        public static string StrDeleteAllItemsInTheGroupAndTheGroupItself {
            get {
                return ResourceManager.GetString("StrDeleteAllItemsInTheGroupAndTheGroupItself", resourceCulture);
            }
        }

        public static string StrDeleteColumn {
            get {
                return ResourceManager.GetString("StrDeleteColumn", resourceCulture);
            }
        }

        public static string StrDeletedType_TypeChangedToBOOLAutomatically_ {
            get {
                return ResourceManager.GetString("StrDeletedType_TypeChangedToBOOLAutomatically_", resourceCulture);
            }
        }

        public static string StrDeleteFromFavourites {
            get {
                return ResourceManager.GetString("StrDeleteFromFavourites", resourceCulture);
            }
        }

        public static string StrDeleteGroup {
            get {
                return ResourceManager.GetString("StrDeleteGroup", resourceCulture);
            }
        }

        public static string StrDeleteItem {
            get {
                return ResourceManager.GetString("StrDeleteItem", resourceCulture);
            }
        }

        public static string StrDeleteParameter {
            get {
                return ResourceManager.GetString("StrDeleteParameter", resourceCulture);
            }
        }

        public static string StrDeleteRange {
            get {
                return ResourceManager.GetString("StrDeleteRange", resourceCulture);
            }
        }

        public static string StrDeleteRelatedLocalFileS {
            get {
                return ResourceManager.GetString("StrDeleteRelatedLocalFileS", resourceCulture);
            }
        }

        public static string StrDeleteReport {
            get {
                return ResourceManager.GetString("StrDeleteReport", resourceCulture);
            }
        }

        public static string StrDeleteReportFiles {
            get {
                return ResourceManager.GetString("StrDeleteReportFiles", resourceCulture);
            }
        }

        public static string StrDeleteSelected {
            get {
                return ResourceManager.GetString("StrDeleteSelected", resourceCulture);
            }
        }

        public static string StrDeleteToolset {
            get {
                return ResourceManager.GetString("StrDeleteToolset", resourceCulture);
            }
        }

        public static string StrDeletingLines {
            get {
                return ResourceManager.GetString("StrDeletingLines", resourceCulture);
            }
        }

        public static string StrDescription {
            get {
                return ResourceManager.GetString("StrDescription", resourceCulture);
            }
        }

        public static string StrDescriptions {
            get {
                return ResourceManager.GetString("StrDescriptions", resourceCulture);
            }
        }

        public static string StrDescriptionsExported {
            get {
                return ResourceManager.GetString("StrDescriptionsExported", resourceCulture);
            }
        }

        public static string StrDescriptionsExportedTo_0_ {
            get {
                return ResourceManager.GetString("StrDescriptionsExportedTo_0_", resourceCulture);
            }
        }

        public static string StrDescriptor_0_AlreadyRegistered {
            get {
                return ResourceManager.GetString("StrDescriptor_0_AlreadyRegistered", resourceCulture);
            }
        }

        public static string StrDescriptorFor_0_KeyAlreadyRegistered {
            get {
                return ResourceManager.GetString("StrDescriptorFor_0_KeyAlreadyRegistered", resourceCulture);
            }
        }

        public static string StrDeselectAll {
            get {
                return ResourceManager.GetString("StrDeselectAll", resourceCulture);
            }
        }

        public static string StrDetails {
            get {
                return ResourceManager.GetString("StrDetails", resourceCulture);
            }
        }

        public static string StrDevice {
            get {
                return ResourceManager.GetString("StrDevice", resourceCulture);
            }
        }

        public static string StrDeviceInfo {
            get {
                return ResourceManager.GetString("StrDeviceInfo", resourceCulture);
            }
        }

        public static string StrDeviceInitializationFailed {
            get {
                return ResourceManager.GetString("StrDeviceInitializationFailed", resourceCulture);
            }
        }

        public static string StrDevices {
            get {
                return ResourceManager.GetString("StrDevices", resourceCulture);
            }
        }

        public static string StrDiagram {
            get {
                return ResourceManager.GetString("StrDiagram", resourceCulture);
            }
        }

        public static string StrDigitalinput {
            get {
                return ResourceManager.GetString("StrDigitalinput", resourceCulture);
            }
        }

        public static string StrDigitalIO {
            get {
                return ResourceManager.GetString("StrDigitalIO", resourceCulture);
            }
        }

        public static string StrDigitalOutput {
            get {
                return ResourceManager.GetString("StrDigitalOutput", resourceCulture);
            }
        }

        public static string StrDimensionsMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrDimensionsMismatch_0_Vs_1_", resourceCulture);
            }
        }

        public static string StrDimensionsMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrDimensionsMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }

        public static string StrDirectImportOfGlobalDataFileNotSupported_ {
            get {
                return ResourceManager.GetString("StrDirectImportOfGlobalDataFileNotSupported_", resourceCulture);
            }
        }

        public static string StrDirectionInvert {
            get {
                return ResourceManager.GetString("StrDirectionInvert", resourceCulture);
            }
        }

        public static string StrDisable {
            get {
                return ResourceManager.GetString("StrDisable", resourceCulture);
            }
        }

        public static string StrDisableAPISymbols {
            get {
                return ResourceManager.GetString("StrDisableAPISymbols", resourceCulture);
            }
        }

        public static string StrDisableAutoBindings {
            get {
                return ResourceManager.GetString("StrDisableAutoBindings", resourceCulture);
            }
        }

        public static string StrDisableMotionPerfectProtocolNote {
            get {
                return ResourceManager.GetString("StrDisableMotionPerfectProtocolNote", resourceCulture);
            }
        }

        public static string StrDiscard {
            get {
                return ResourceManager.GetString("StrDiscard", resourceCulture);
            }
        }

        public static string StrDiscardChanges {
            get {
                return ResourceManager.GetString("StrDiscardChanges", resourceCulture);
            }
        }

        public static string StrDisplayAs {
            get {
                return ResourceManager.GetString("StrDisplayAs", resourceCulture);
            }
        }

        public static string StrDisplayAs_0_ {
            get {
                return ResourceManager.GetString("StrDisplayAs_0_", resourceCulture);
            }
        }

        public static string StrDisplayCommentSections {
            get {
                return ResourceManager.GetString("StrDisplayCommentSections", resourceCulture);
            }
        }

        public static string StrDisplayFilters_ {
            get {
                return ResourceManager.GetString("StrDisplayFilters_", resourceCulture);
            }
        }

        public static string StrDisplayGrid {
            get {
                return ResourceManager.GetString("StrDisplayGrid", resourceCulture);
            }
        }

        public static string StrDisplayIOLinesAs {
            get {
                return ResourceManager.GetString("StrDisplayIOLinesAs", resourceCulture);
            }
        }

        public static string StrDisplayMessageOnValidationSuccess_ {
            get {
                return ResourceManager.GetString("StrDisplayMessageOnValidationSuccess_", resourceCulture);
            }
        }

        public static string StrDoesNotConform_ {
            get {
                return ResourceManager.GetString("StrDoesNotConform_", resourceCulture);
            }
        }

        public static string StrDoesNotSupportIOMode_io_Mode_ModeName_ {
            get {
                return ResourceManager.GetString("StrDoesNotSupportIOMode_io_Mode_ModeName_", resourceCulture);
            }
        }

        public static string StrDoesNotSupportIOMode_io_ModeValue_ {
            get {
                return ResourceManager.GetString("StrDoesNotSupportIOMode_io_ModeValue_", resourceCulture);
            }
        }

        public static string StrDone {
            get {
                return ResourceManager.GetString("StrDone", resourceCulture);
            }
        }

        public static string StrDoNotAskMeInTheFeature {
            get {
                return ResourceManager.GetString("StrDoNotAskMeInTheFeature", resourceCulture);
            }
        }

        public static string StrDoNotCancel {
            get {
                return ResourceManager.GetString("StrDoNotCancel", resourceCulture);
            }
        }

        public static string StrDoNotChangeAnyVariablesOrDependentMembers_MayCauseCompilationErrors_ {
            get {
                return ResourceManager.GetString("StrDoNotChangeAnyVariablesOrDependentMembers_MayCauseCompilationErrors_", resourceCulture);
            }
        }

        public static string StrDoNotDisplayThatMessageInFuture {
            get {
                return ResourceManager.GetString("StrDoNotDisplayThatMessageInFuture", resourceCulture);
            }
        }

        public static string StrDoNotDisplayThisMessageInTheFuture {
            get {
                return ResourceManager.GetString("StrDoNotDisplayThisMessageInTheFuture", resourceCulture);
            }
        }

        public static string StrDoNotImport {
            get {
                return ResourceManager.GetString("StrDoNotImport", resourceCulture);
            }
        }

        public static string StrDoNotRemind {
            get {
                return ResourceManager.GetString("StrDoNotRemind", resourceCulture);
            }
        }

        public static string StrDoubleClickToEditDataTypes_ {
            get {
                return ResourceManager.GetString("StrDoubleClickToEditDataTypes_", resourceCulture);
            }
        }

        public static string StrDoubleClickToOpenAPISymbols {
            get {
                return ResourceManager.GetString("StrDoubleClickToOpenAPISymbols", resourceCulture);
            }
        }

        public static string StrDoubleClickToOpenGlobalVariables_ {
            get {
                return ResourceManager.GetString("StrDoubleClickToOpenGlobalVariables_", resourceCulture);
            }
        }

        public static string StrDownload_0_ViaSFTPFailed {
            get {
                return ResourceManager.GetString("StrDownload_0_ViaSFTPFailed", resourceCulture);
            }
        }

        public static string StrDoYouReallyWantToDeleteAllTheProgramsOnTheController {
            get {
                return ResourceManager.GetString("StrDoYouReallyWantToDeleteAllTheProgramsOnTheController", resourceCulture);
            }
        }

        public static string StrDoYouWantToRemove_0 {
            get {
                return ResourceManager.GetString("StrDoYouWantToRemove_0", resourceCulture);
            }
        }

        public static string StrDragOverAnUIElementToAnalyseResources {
            get {
                return ResourceManager.GetString("StrDragOverAnUIElementToAnalyseResources", resourceCulture);
            }
        }

        public static string StrDragToChangeOutputValue {
            get {
                return ResourceManager.GetString("StrDragToChangeOutputValue", resourceCulture);
            }
        }

        public static string StrDrive_ {
            get {
                return ResourceManager.GetString("StrDrive_", resourceCulture);
            }
        }

        public static string StrDriveInfo {
            get {
                return ResourceManager.GetString("StrDriveInfo", resourceCulture);
            }
        }

        public static string StrDriveParametersSetupCode {
            get {
                return ResourceManager.GetString("StrDriveParametersSetupCode", resourceCulture);
            }
        }

        public static string StrDrives {
            get {
                return ResourceManager.GetString("StrDrives", resourceCulture);
            }
        }

        public static string StrDuplicateBindingAddresses_ {
            get {
                return ResourceManager.GetString("StrDuplicateBindingAddresses_", resourceCulture);
            }
        }

        public static string StrDuplicateTypeNames {
            get {
                return ResourceManager.GetString("StrDuplicateTypeNames", resourceCulture);
            }
        }

        public static string StrEdit {
            get {
                return ResourceManager.GetString("StrEdit", resourceCulture);
            }
        }

        public static string StrEdit_0_value {
            get {
                return ResourceManager.GetString("StrEdit_0_value", resourceCulture);
            }
        }

        public static string StrEditorContextNotAssignedFor_0_ {
            get {
                return ResourceManager.GetString("StrEditorContextNotAssignedFor_0_", resourceCulture);
            }
        }

        public static string StrEditorIsInReadOnlyState {
            get {
                return ResourceManager.GetString("StrEditorIsInReadOnlyState", resourceCulture);
            }
        }

        public static string StrEditRange {
            get {
                return ResourceManager.GetString("StrEditRange", resourceCulture);
            }
        }

        public static string StrEditRange_ {
            get {
                return ResourceManager.GetString("StrEditRange_", resourceCulture);
            }
        }

        public static string StrEditWith {
            get {
                return ResourceManager.GetString("StrEditWith", resourceCulture);
            }
        }

        public static string StrEitherDeviceOrControllerAreNotProperlyConfigured {
            get {
                return ResourceManager.GetString("StrEitherDeviceOrControllerAreNotProperlyConfigured", resourceCulture);
            }
        }

        public static string StrEmpty {
            get {
                return ResourceManager.GetString("StrEmpty", resourceCulture);
            }
        }

        public static string StrEmptyProfile {
            get {
                return ResourceManager.GetString("StrEmptyProfile", resourceCulture);
            }
        }
    }
}
