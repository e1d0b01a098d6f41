namespace Jalvador.PlugIns.IEC61131_3.Properties {
    public partial class Localizable {

        public static string StrTheUpdateWillBeInstalledLater {
            get {
                return ResourceManager.GetString("StrTheUpdateWillBeInstalledLater", resourceCulture);
            }
        }

        public static string StrThisOperationIsNotAllowedWhenSortingOfColumnsApplied___ {
            get {
                return ResourceManager.GetString("StrThisOperationIsNotAllowedWhenSortingOfColumnsApplied___", resourceCulture);
            }
        }

        public static string StrThisProjectIsInUse {
            get {
                return ResourceManager.GetString("StrThisProjectIsInUse", resourceCulture);
            }
        }

        public static string StrThisSymbolExistsPrompt {
            get {
                return ResourceManager.GetString("StrThisSymbolExistsPrompt", resourceCulture);
            }
        }

        public static string StrTip_ClickTheCheckboxesToEnableAProgramInTheCycle_UseDragAndDropToChangeOrderOfExecutionWithinCycle_ {
            get {
                return ResourceManager.GetString("StrTip_ClickTheCheckboxesToEnableAProgramInTheCycle_UseDragAndDropToChangeOrderOfExecutionWithinCycle_", resourceCulture);
            }
        }

        public static string StrTipDoubleClickToRename {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToRename", resourceCulture);
            }
        }

        public static string StrTitleImportRecipe {
            get {
                return ResourceManager.GetString("StrTitleImportRecipe", resourceCulture);
            }
        }

        public static string StrTitleSwitchToTextModeAction {
            get {
                return ResourceManager.GetString("StrTitleSwitchToTextModeAction", resourceCulture);
            }
        }

        public static string StrTo {
            get {
                return ResourceManager.GetString("StrTo", resourceCulture);
            }
        }

        public static string StrToggleBreakpointOnCurrentLine {
            get {
                return ResourceManager.GetString("StrToggleBreakpointOnCurrentLine", resourceCulture);
            }
        }

        public static string StrToggleProgramIsEnabled {
            get {
                return ResourceManager.GetString("StrToggleProgramIsEnabled", resourceCulture);
            }
        }

        public static string StrTokenNotFound {
            get {
                return ResourceManager.GetString("StrTokenNotFound", resourceCulture);
            }
        }

        public static string StrToolNameDoesNotContainFileNameAsIts2ndPart {
            get {
                return ResourceManager.GetString("StrToolNameDoesNotContainFileNameAsIts2ndPart", resourceCulture);
            }
        }

        public static string StrToolNameDoesNotContainTaskNameAsIts2ndPart {
            get {
                return ResourceManager.GetString("StrToolNameDoesNotContainTaskNameAsIts2ndPart", resourceCulture);
            }
        }

        public static string StrToolNameDoesNotFollowThePatternForThatFactory {
            get {
                return ResourceManager.GetString("StrToolNameDoesNotFollowThePatternForThatFactory", resourceCulture);
            }
        }

        public static string StrTotalOverflowCycleTime {
            get {
                return ResourceManager.GetString("StrTotalOverflowCycleTime", resourceCulture);
            }
        }

        public static string StrToTurnOffTheToolTipPlease {
            get {
                return ResourceManager.GetString("StrToTurnOffTheToolTipPlease", resourceCulture);
            }
        }

        public static string StrTransferCompleted {
            get {
                return ResourceManager.GetString("StrTransferCompleted", resourceCulture);
            }
        }

        public static string StrTransferCompletedPressOKToRestart {
            get {
                return ResourceManager.GetString("StrTransferCompletedPressOKToRestart", resourceCulture);
            }
        }

        public static string StrTransferringUpdateFile___ {
            get {
                return ResourceManager.GetString("StrTransferringUpdateFile___", resourceCulture);
            }
        }

        public static string StrTransition {
            get {
                return ResourceManager.GetString("StrTransition", resourceCulture);
            }
        }

        public static string StrTriggered {
            get {
                return ResourceManager.GetString("StrTriggered", resourceCulture);
            }
        }

        public static string StrTrue {
            get {
                return ResourceManager.GetString("StrTrue", resourceCulture);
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

        public static string StrType_0_AlreadExists_ {
            get {
                return ResourceManager.GetString("StrType_0_AlreadExists_", resourceCulture);
            }
        }

        public static string StrType_0_AlreadyExists_ {
            get {
                return ResourceManager.GetString("StrType_0_AlreadyExists_", resourceCulture);
            }
        }

        public static string StrType_0_IsNotSupportedBy_1_Binding {
            get {
                return ResourceManager.GetString("StrType_0_IsNotSupportedBy_1_Binding", resourceCulture);
            }
        }

        public static string StrTypeNotSpecified {
            get {
                return ResourceManager.GetString("StrTypeNotSpecified", resourceCulture);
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

        public static string StrTypeWithName_0_Exists {
            get {
                return ResourceManager.GetString("StrTypeWithName_0_Exists", resourceCulture);
            }
        }

        public static string StrTypeWithName_0_Exists_1 {
            get {
                return ResourceManager.GetString("StrTypeWithName_0_Exists_1", resourceCulture);
            }
        }

        public static string StrUDFB_Type {
            get {
                return ResourceManager.GetString("StrUDFB_Type", resourceCulture);
            }
        }

        public static string StrUDFBInstance_ {
            get {
                return ResourceManager.GetString("StrUDFBInstance_", resourceCulture);
            }
        }

        public static string StrUnCommentSelection {
            get {
                return ResourceManager.GetString("StrUnCommentSelection", resourceCulture);
            }
        }

        public static string StrUnexpected_0_ {
            get {
                return ResourceManager.GetString("StrUnexpected_0_", resourceCulture);
            }
        }

        public static string StrUnexpectedContent {
            get {
                return ResourceManager.GetString("StrUnexpectedContent", resourceCulture);
            }
        }

        public static string StrUnifiedAPIAccess_ {
            get {
                return ResourceManager.GetString("StrUnifiedAPIAccess_", resourceCulture);
            }
        }

        public static string StrUnions {
            get {
                return ResourceManager.GetString("StrUnions", resourceCulture);
            }
        }

        public static string StrUnknownBuildError {
            get {
                return ResourceManager.GetString("StrUnknownBuildError", resourceCulture);
            }
        }

        public static string StrUnknownMemoryBindingSpecified_0_ {
            get {
                return ResourceManager.GetString("StrUnknownMemoryBindingSpecified_0_", resourceCulture);
            }
        }

        public static string StrUnknownOnlineSetting {
            get {
                return ResourceManager.GetString("StrUnknownOnlineSetting", resourceCulture);
            }
        }

        public static string StrUnknownVariableType_0_ {
            get {
                return ResourceManager.GetString("StrUnknownVariableType_0_", resourceCulture);
            }
        }

        public static string StrUnmatchedClosingBracketInExpression_0_ {
            get {
                return ResourceManager.GetString("StrUnmatchedClosingBracketInExpression_0_", resourceCulture);
            }
        }

        public static string StrUnProtect {
            get {
                return ResourceManager.GetString("StrUnProtect", resourceCulture);
            }
        }

        public static string StrUnrecognizedToken_0_ {
            get {
                return ResourceManager.GetString("StrUnrecognizedToken_0_", resourceCulture);
            }
        }

        public static string StrUnrecognizedVariableDeclarationSyntax {
            get {
                return ResourceManager.GetString("StrUnrecognizedVariableDeclarationSyntax", resourceCulture);
            }
        }

        public static string StrUnsavedChanges {
            get {
                return ResourceManager.GetString("StrUnsavedChanges", resourceCulture);
            }
        }

        public static string StrUnsupportedArrayIndecesExpression_0_ {
            get {
                return ResourceManager.GetString("StrUnsupportedArrayIndecesExpression_0_", resourceCulture);
            }
        }

        public static string StrUnsupportedArrayIndicesExpression_0_ {
            get {
                return ResourceManager.GetString("StrUnsupportedArrayIndicesExpression_0_", resourceCulture);
            }
        }

        public static string StrUnsupportedVariableType_0_ {
            get {
                return ResourceManager.GetString("StrUnsupportedVariableType_0_", resourceCulture);
            }
        }

        public static string StrUpdateFailed_ {
            get {
                return ResourceManager.GetString("StrUpdateFailed_", resourceCulture);
            }
        }

        public static string StrUpdateForIECFunctionBlocksDownloadFromController {
            get {
                return ResourceManager.GetString("StrUpdateForIECFunctionBlocksDownloadFromController", resourceCulture);
            }
        }

        public static string StrUpdateIgnored_ {
            get {
                return ResourceManager.GetString("StrUpdateIgnored_", resourceCulture);
            }
        }

        public static string StrUpdateInProgress_ {
            get {
                return ResourceManager.GetString("StrUpdateInProgress_", resourceCulture);
            }
        }

        public static string StrUpdateIsReadyToBeInstalled_ {
            get {
                return ResourceManager.GetString("StrUpdateIsReadyToBeInstalled_", resourceCulture);
            }
        }

        public static string StrUpdatesAvailable_ {
            get {
                return ResourceManager.GetString("StrUpdatesAvailable_", resourceCulture);
            }
        }

        public static string StrUpdatesWillBeInstalledAutomaticallyNextTimeYouStartMotionPerfect_ {
            get {
                return ResourceManager.GetString("StrUpdatesWillBeInstalledAutomaticallyNextTimeYouStartMotionPerfect_", resourceCulture);
            }
        }

        public static string StrUpdatingDataTypesAndGlobalVariables_ {
            get {
                return ResourceManager.GetString("StrUpdatingDataTypesAndGlobalVariables_", resourceCulture);
            }
        }

        public static string StrUpdatingLibraries_ {
            get {
                return ResourceManager.GetString("StrUpdatingLibraries_", resourceCulture);
            }
        }

        public static string StrUpdatingText_ {
            get {
                return ResourceManager.GetString("StrUpdatingText_", resourceCulture);
            }
        }

        public static string StrUpTo3ArrayDimensionsAreSupported {
            get {
                return ResourceManager.GetString("StrUpTo3ArrayDimensionsAreSupported", resourceCulture);
            }
        }

        public static string StrUseButtonsOrRightClickPrograms {
            get {
                return ResourceManager.GetString("StrUseButtonsOrRightClickPrograms", resourceCulture);
            }
        }

        public static string StrUsed {
            get {
                return ResourceManager.GetString("StrUsed", resourceCulture);
            }
        }

        public static string StrUsed_star {
            get {
                return ResourceManager.GetString("StrUsed_star", resourceCulture);
            }
        }

        public static string StrUseDifferentNameForThisType {
            get {
                return ResourceManager.GetString("StrUseDifferentNameForThisType", resourceCulture);
            }
        }

        public static string StrUseGlobalItem {
            get {
                return ResourceManager.GetString("StrUseGlobalItem", resourceCulture);
            }
        }

        public static string StrUseItemFromIECTask {
            get {
                return ResourceManager.GetString("StrUseItemFromIECTask", resourceCulture);
            }
        }

        public static string StrUserBlocks {
            get {
                return ResourceManager.GetString("StrUserBlocks", resourceCulture);
            }
        }

        public static string StrUserDefinedFunctionBlock {
            get {
                return ResourceManager.GetString("StrUserDefinedFunctionBlock", resourceCulture);
            }
        }

        public static string StrUserTypes {
            get {
                return ResourceManager.GetString("StrUserTypes", resourceCulture);
            }
        }

        public static string StrUseSpacebarToChangeCoil_ContactOperationMode_ {
            get {
                return ResourceManager.GetString("StrUseSpacebarToChangeCoil_ContactOperationMode_", resourceCulture);
            }
        }

        public static string StrUseJalvadorLDEditor {
            get {
                return ResourceManager.GetString("StrUseJalvadorLDEditor", resourceCulture);
            }
        }

        public static string StrValue {
            get {
                return ResourceManager.GetString("StrValue", resourceCulture);
            }
        }

        public static string StrValues {
            get {
                return ResourceManager.GetString("StrValues", resourceCulture);
            }
        }

        public static string StrVariable {
            get {
                return ResourceManager.GetString("StrVariable", resourceCulture);
            }
        }

        public static string StrVariable_0_BoundTo_1_HasTheSameAddressAsVariable_2_ {
            get {
                return ResourceManager.GetString("StrVariable_0_BoundTo_1_HasTheSameAddressAsVariable_2_", resourceCulture);
            }
        }

        public static string StrVariable_0_HasMultipleBindingsToAddress_1_ {
            get {
                return ResourceManager.GetString("StrVariable_0_HasMultipleBindingsToAddress_1_", resourceCulture);
            }
        }

        public static string StrVariable_0_HasMultipleBindingsToAddress_1_AndAddress_2_ {
            get {
                return ResourceManager.GetString("StrVariable_0_HasMultipleBindingsToAddress_1_AndAddress_2_", resourceCulture);
            }
        }

        public static string StrVariable_0_IsAStringVariableWithZeroLength {
            get {
                return ResourceManager.GetString("StrVariable_0_IsAStringVariableWithZeroLength", resourceCulture);
            }
        }

        public static string StrVariable_DoesNotExist {
            get {
                return ResourceManager.GetString("StrVariable_DoesNotExist", resourceCulture);
            }
        }

        public static string StrVariableIs_ {
            get {
                return ResourceManager.GetString("StrVariableIs_", resourceCulture);
            }
        }

        public static string StrVariableName {
            get {
                return ResourceManager.GetString("StrVariableName", resourceCulture);
            }
        }

        public static string StrVariableNameExpected {
            get {
                return ResourceManager.GetString("StrVariableNameExpected", resourceCulture);
            }
        }

        public static string StrVariableNameNotSpecified {
            get {
                return ResourceManager.GetString("StrVariableNameNotSpecified", resourceCulture);
            }
        }

        public static string StrVariables {
            get {
                return ResourceManager.GetString("StrVariables", resourceCulture);
            }
        }

        public static string StrVariablesEditor {
            get {
                return ResourceManager.GetString("StrVariablesEditor", resourceCulture);
            }
        }

        public static string StrVariableTypeExpected {
            get {
                return ResourceManager.GetString("StrVariableTypeExpected", resourceCulture);
            }
        }

        public static string StrVarsWithBindings_0_ {
            get {
                return ResourceManager.GetString("StrVarsWithBindings_0_", resourceCulture);
            }
        }

        public static string StrVersion_ {
            get {
                return ResourceManager.GetString("StrVersion_", resourceCulture);
            }
        }

        public static string StrVerticalLine {
            get {
                return ResourceManager.GetString("StrVerticalLine", resourceCulture);
            }
        }

        public static string StrWarningCompilationErrorsNoOnlineChangeMade {
            get {
                return ResourceManager.GetString("StrWarningCompilationErrorsNoOnlineChangeMade", resourceCulture);
            }
        }

        public static string StrWarningForLocalVariablesWithBindings {
            get {
                return ResourceManager.GetString("StrWarningForLocalVariablesWithBindings", resourceCulture);
            }
        }

        public static string StrWarnNoCoilAssigned {
            get {
                return ResourceManager.GetString("StrWarnNoCoilAssigned", resourceCulture);
            }
        }

        public static string StrWatch {
            get {
                return ResourceManager.GetString("StrWatch", resourceCulture);
            }
        }

        public static string StrWhere_ {
            get {
                return ResourceManager.GetString("StrWhere_", resourceCulture);
            }
        }

        public static string StrWHILEStatement {
            get {
                return ResourceManager.GetString("StrWHILEStatement", resourceCulture);
            }
        }

        public static string StrWHILEStatementDescription {
            get {
                return ResourceManager.GetString("StrWHILEStatementDescription", resourceCulture);
            }
        }

        public static string StrWrongPassword {
            get {
                return ResourceManager.GetString("StrWrongPassword", resourceCulture);
            }
        }

        public static string StrXmlFiles {
            get {
                return ResourceManager.GetString("StrXmlFiles", resourceCulture);
            }
        }

        public static string StrYouCanAlwaysRe_enableTheUpdateFromApplicationSettings {
            get {
                return ResourceManager.GetString("StrYouCanAlwaysRe_enableTheUpdateFromApplicationSettings", resourceCulture);
            }
        }

        public static string StrZip_ {
            get {
                return ResourceManager.GetString("StrZip_", resourceCulture);
            }
        }

        public static string StrZippedProjects {
            get {
                return ResourceManager.GetString("StrZippedProjects", resourceCulture);
            }
        }

        public static string TitleAddNewIECTask {
            get {
                return ResourceManager.GetString("TitleAddNewIECTask", resourceCulture);
            }
        }

        public static string TitleAddProgram {
            get {
                return ResourceManager.GetString("TitleAddProgram", resourceCulture);
            }
        }

        public static string TitleAlwaysAskToEditVariables {
            get {
                return ResourceManager.GetString("TitleAlwaysAskToEditVariables", resourceCulture);
            }
        }

        public static string TitleBuildResult {
            get {
                return ResourceManager.GetString("TitleBuildResult", resourceCulture);
            }
        }

        public static string TitleCanNotConvertProgram {
            get {
                return ResourceManager.GetString("TitleCanNotConvertProgram", resourceCulture);
            }
        }

        public static string TitleCanNotCopyProgram {
            get {
                return ResourceManager.GetString("TitleCanNotCopyProgram", resourceCulture);
            }
        }

        public static string TitleCanNotDeleteFolder {
            get {
                return ResourceManager.GetString("TitleCanNotDeleteFolder", resourceCulture);
            }
        }

        public static string TitleCanNotDeleteProgram {
            get {
                return ResourceManager.GetString("TitleCanNotDeleteProgram", resourceCulture);
            }
        }

        public static string TitleCanNotRenameFolder {
            get {
                return ResourceManager.GetString("TitleCanNotRenameFolder", resourceCulture);
            }
        }

        public static string TitleCanNotRenameProgram {
            get {
                return ResourceManager.GetString("TitleCanNotRenameProgram", resourceCulture);
            }
        }

        public static string TitleCloseEditors {
            get {
                return ResourceManager.GetString("TitleCloseEditors", resourceCulture);
            }
        }

        public static string TitleCompatibilityIssues {
            get {
                return ResourceManager.GetString("TitleCompatibilityIssues", resourceCulture);
            }
        }

        public static string TitleCompilationFailure {
            get {
                return ResourceManager.GetString("TitleCompilationFailure", resourceCulture);
            }
        }

        public static string TitleConnecting {
            get {
                return ResourceManager.GetString("TitleConnecting", resourceCulture);
            }
        }

        public static string TitleContinue {
            get {
                return ResourceManager.GetString("TitleContinue", resourceCulture);
            }
        }

        public static string TitleControllerError {
            get {
                return ResourceManager.GetString("TitleControllerError", resourceCulture);
            }
        }

        public static string TitleConvertSpyLists {
            get {
                return ResourceManager.GetString("TitleConvertSpyLists", resourceCulture);
            }
        }

        public static string TitleCopyAndDelete {
            get {
                return ResourceManager.GetString("TitleCopyAndDelete", resourceCulture);
            }
        }

        public static string TitleCopyToWatch {
            get {
                return ResourceManager.GetString("TitleCopyToWatch", resourceCulture);
            }
        }

        public static string TitleCopyType {
            get {
                return ResourceManager.GetString("TitleCopyType", resourceCulture);
            }
        }

        public static string TitleDeleteProgram {
            get {
                return ResourceManager.GetString("TitleDeleteProgram", resourceCulture);
            }
        }

        public static string TitleDeleteProject {
            get {
                return ResourceManager.GetString("TitleDeleteProject", resourceCulture);
            }
        }

        public static string TitleDeleteVariable {
            get {
                return ResourceManager.GetString("TitleDeleteVariable", resourceCulture);
            }
        }

        public static string TitleDownloading {
            get {
                return ResourceManager.GetString("TitleDownloading", resourceCulture);
            }
        }

        public static string TitleDuplicateTypeName {
            get {
                return ResourceManager.GetString("TitleDuplicateTypeName", resourceCulture);
            }
        }

        public static string TitleEditInputsAndOutputs {
            get {
                return ResourceManager.GetString("TitleEditInputsAndOutputs", resourceCulture);
            }
        }

        public static string TitleError {
            get {
                return ResourceManager.GetString("TitleError", resourceCulture);
            }
        }

        public static string TitleExportRecipe {
            get {
                return ResourceManager.GetString("TitleExportRecipe", resourceCulture);
            }
        }

        public static string TitleExportTypes {
            get {
                return ResourceManager.GetString("TitleExportTypes", resourceCulture);
            }
        }

        public static string TitleGlobal {
            get {
                return ResourceManager.GetString("TitleGlobal", resourceCulture);
            }
        }

        public static string TitleHWDefUpdateDownloadFailed {
            get {
                return ResourceManager.GetString("TitleHWDefUpdateDownloadFailed", resourceCulture);
            }
        }

        public static string TitleHWDefUpdateFailed {
            get {
                return ResourceManager.GetString("TitleHWDefUpdateFailed", resourceCulture);
            }
        }

        public static string TitleIECExecutableInfo {
            get {
                return ResourceManager.GetString("TitleIECExecutableInfo", resourceCulture);
            }
        }

        public static string TitleIECLibrary {
            get {
                return ResourceManager.GetString("TitleIECLibrary", resourceCulture);
            }
        }

        public static string TitleIECProject {
            get {
                return ResourceManager.GetString("TitleIECProject", resourceCulture);
            }
        }

        public static string TitleIECSettings {
            get {
                return ResourceManager.GetString("TitleIECSettings", resourceCulture);
            }
        }

        public static string TitleIECTask {
            get {
                return ResourceManager.GetString("TitleIECTask", resourceCulture);
            }
        }

        public static string TitleImportProgram {
            get {
                return ResourceManager.GetString("TitleImportProgram", resourceCulture);
            }
        }

        public static string TitleImportRecipe {
            get {
                return ResourceManager.GetString("TitleImportRecipe", resourceCulture);
            }
        }

        public static string TitleImportTypes {
            get {
                return ResourceManager.GetString("TitleImportTypes", resourceCulture);
            }
        }

        public static string TitleIOPoint {
            get {
                return ResourceManager.GetString("TitleIOPoint", resourceCulture);
            }
        }

        public static string TitleLibraries {
            get {
                return ResourceManager.GetString("TitleLibraries", resourceCulture);
            }
        }

        public static string TitleManage_0_InputsAndOutputs {
            get {
                return ResourceManager.GetString("TitleManage_0_InputsAndOutputs", resourceCulture);
            }
        }

        public static string TitleManageExecutionOrder {
            get {
                return ResourceManager.GetString("TitleManageExecutionOrder", resourceCulture);
            }
        }

        public static string TitleMyUDFBS {
            get {
                return ResourceManager.GetString("TitleMyUDFBS", resourceCulture);
            }
        }

        public static string TitleNone {
            get {
                return ResourceManager.GetString("TitleNone", resourceCulture);
            }
        }

        public static string TitleNoTaskSelected {
            get {
                return ResourceManager.GetString("TitleNoTaskSelected", resourceCulture);
            }
        }

        public static string TitlePleaseSelectDifferentName {
            get {
                return ResourceManager.GetString("TitlePleaseSelectDifferentName", resourceCulture);
            }
        }

        public static string TitleProgramVariables {
            get {
                return ResourceManager.GetString("TitleProgramVariables", resourceCulture);
            }
        }

        public static string TitleProperties {
            get {
                return ResourceManager.GetString("TitleProperties", resourceCulture);
            }
        }

        public static string TitleProtectPrograms {
            get {
                return ResourceManager.GetString("TitleProtectPrograms", resourceCulture);
            }
        }

        public static string TitleResolveGlobalVariables {
            get {
                return ResourceManager.GetString("TitleResolveGlobalVariables", resourceCulture);
            }
        }

        public static string TitleSaveChanges {
            get {
                return ResourceManager.GetString("TitleSaveChanges", resourceCulture);
            }
        }

        public static string TitleSaveProgram {
            get {
                return ResourceManager.GetString("TitleSaveProgram", resourceCulture);
            }
        }

        public static string TitleSaveTask {
            get {
                return ResourceManager.GetString("TitleSaveTask", resourceCulture);
            }
        }

        public static string TitleSelectFunctionFunctionBlock {
            get {
                return ResourceManager.GetString("TitleSelectFunctionFunctionBlock", resourceCulture);
            }
        }

        public static string TitleSelectIECLibrary {
            get {
                return ResourceManager.GetString("TitleSelectIECLibrary", resourceCulture);
            }
        }

        public static string TitleSelectIECTarget {
            get {
                return ResourceManager.GetString("TitleSelectIECTarget", resourceCulture);
            }
        }

        public static string TitleSelectIECTargetDebugging {
            get {
                return ResourceManager.GetString("TitleSelectIECTargetDebugging", resourceCulture);
            }
        }

        public static string TitleSelectIECTaskOrLibrary {
            get {
                return ResourceManager.GetString("TitleSelectIECTaskOrLibrary", resourceCulture);
            }
        }

        public static string TitleSelectVariableType {
            get {
                return ResourceManager.GetString("TitleSelectVariableType", resourceCulture);
            }
        }

        public static string TitleSpyList {
            get {
                return ResourceManager.GetString("TitleSpyList", resourceCulture);
            }
        }

        public static string TitleStoppingIECProgram {
            get {
                return ResourceManager.GetString("TitleStoppingIECProgram", resourceCulture);
            }
        }

        public static string TitleStructures {
            get {
                return ResourceManager.GetString("TitleStructures", resourceCulture);
            }
        }

        public static string TitleTABLE {
            get {
                return ResourceManager.GetString("TitleTABLE", resourceCulture);
            }
        }

        public static string TitleTableBit {
            get {
                return ResourceManager.GetString("TitleTableBit", resourceCulture);
            }
        }

        public static string TitleTypes {
            get {
                return ResourceManager.GetString("TitleTypes", resourceCulture);
            }
        }

        public static string TitleUnions {
            get {
                return ResourceManager.GetString("TitleUnions", resourceCulture);
            }
        }

        public static string TitleUnknown {
            get {
                return ResourceManager.GetString("TitleUnknown", resourceCulture);
            }
        }

        public static string TitleUntitled {
            get {
                return ResourceManager.GetString("TitleUntitled", resourceCulture);
            }
        }

        public static string TitleUpdateFunctionBlocks {
            get {
                return ResourceManager.GetString("TitleUpdateFunctionBlocks", resourceCulture);
            }
        }

        public static string TitleUploadingToController {
            get {
                return ResourceManager.GetString("TitleUploadingToController", resourceCulture);
            }
        }

        public static string TitleVariableProperties {
            get {
                return ResourceManager.GetString("TitleVariableProperties", resourceCulture);
            }
        }

        public static string TitleVariables {
            get {
                return ResourceManager.GetString("TitleVariables", resourceCulture);
            }
        }

        public static string TitleVR {
            get {
                return ResourceManager.GetString("TitleVR", resourceCulture);
            }
        }

        public static string TitleVRBit {
            get {
                return ResourceManager.GetString("TitleVRBit", resourceCulture);
            }
        }

        public static string TLInsertNewBitField {
            get {
                return ResourceManager.GetString("TLInsertNewBitField", resourceCulture);
            }
        }

        public static string TLInsertNewBlock {
            get {
                return ResourceManager.GetString("TLInsertNewBlock", resourceCulture);
            }
        }

        public static string TLInsertNewEnum {
            get {
                return ResourceManager.GetString("TLInsertNewEnum", resourceCulture);
            }
        }

        public static string TLInsertNewMember {
            get {
                return ResourceManager.GetString("TLInsertNewMember", resourceCulture);
            }
        }

        public static string TLInsertNewStructure {
            get {
                return ResourceManager.GetString("TLInsertNewStructure", resourceCulture);
            }
        }

        public static string TLInsertNewVar {
            get {
                return ResourceManager.GetString("TLInsertNewVar", resourceCulture);
            }
        }

        public static string TLProperties {
            get {
                return ResourceManager.GetString("TLProperties", resourceCulture);
            }
        }

        public static string TLRemove {
            get {
                return ResourceManager.GetString("TLRemove", resourceCulture);
            }
        }

        public static string ToolBoxFBD {
            get {
                return ResourceManager.GetString("ToolBoxFBD", resourceCulture);
            }
        }

        public static string ToolBoxSFC {
            get {
                return ResourceManager.GetString("ToolBoxSFC", resourceCulture);
            }
        }

        public static string TreePathIECSettings {
            get {
                return ResourceManager.GetString("TreePathIECSettings", resourceCulture);
            }
        }

        public static string TreePathIECSettingsEditor {
            get {
                return ResourceManager.GetString("TreePathIECSettingsEditor", resourceCulture);
            }
        }

        public static string TreePathIECSettingsFontsAndColors {
            get {
                return ResourceManager.GetString("TreePathIECSettingsFontsAndColors", resourceCulture);
            }
        }

        public static string TreePathIECSettingsGeneral {
            get {
                return ResourceManager.GetString("TreePathIECSettingsGeneral", resourceCulture);
            }
        }

        public static string TreePathIECSettingsVariables {
            get {
                return ResourceManager.GetString("TreePathIECSettingsVariables", resourceCulture);
            }
        }

        public static string ttAddInOutToUDFB {
            get {
                return ResourceManager.GetString("ttAddInOutToUDFB", resourceCulture);
            }
        }

        public static string ttApplyChangesAndReturnToGridMode {
            get {
                return ResourceManager.GetString("ttApplyChangesAndReturnToGridMode", resourceCulture);
            }
        }

        public static string ttAutoStarVarDefinition {
            get {
                return ResourceManager.GetString("ttAutoStarVarDefinition", resourceCulture);
            }
        }

        public static string ttClickToLaunchHelp {
            get {
                return ResourceManager.GetString("ttClickToLaunchHelp", resourceCulture);
            }
        }

        public static string ttClickToRemoveBinding {
            get {
                return ResourceManager.GetString("ttClickToRemoveBinding", resourceCulture);
            }
        }

        public static string ttCollapseLocalVariables {
            get {
                return ResourceManager.GetString("ttCollapseLocalVariables", resourceCulture);
            }
        }

        public static string ttDetectNewVariable {
            get {
                return ResourceManager.GetString("ttDetectNewVariable", resourceCulture);
            }
        }

        public static string ttEditAsText {
            get {
                return ResourceManager.GetString("ttEditAsText", resourceCulture);
            }
        }

        public static string ttEditVariablesAsText {
            get {
                return ResourceManager.GetString("ttEditVariablesAsText", resourceCulture);
            }
        }

        public static string ttEnableSnippets {
            get {
                return ResourceManager.GetString("ttEnableSnippets", resourceCulture);
            }
        }

        public static string ttExpandLocalVariables {
            get {
                return ResourceManager.GetString("ttExpandLocalVariables", resourceCulture);
            }
        }

        public static string ttIECHelp {
            get {
                return ResourceManager.GetString("ttIECHelp", resourceCulture);
            }
        }

        public static string ttToggleProgramIsEnabled {
            get {
                return ResourceManager.GetString("ttToggleProgramIsEnabled", resourceCulture);
            }
        }

        public static string UninstallingBreakpointsFor {
            get {
                return ResourceManager.GetString("UninstallingBreakpointsFor", resourceCulture);
            }
        }

        public static string ValueShouleBeBetween {
            get {
                return ResourceManager.GetString("ValueShouleBeBetween", resourceCulture);
            }
        }

        public static string X_Members {
            get {
                return ResourceManager.GetString("X_Members", resourceCulture);
            }
        }
    }
}
