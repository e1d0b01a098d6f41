namespace Jalvador.PlugIns.IEC61131_3.Properties {
    public partial class Localizable {
        
        public static string StrMissingOpenIfDef_ {
            get {
                return ResourceManager.GetString("StrMissingOpenIfDef_", resourceCulture);
            }
        }
        
        public static string StrMissingSystemInfo_ {
            get {
                return ResourceManager.GetString("StrMissingSystemInfo_", resourceCulture);
            }
        }
        
        public static string StrMode {
            get {
                return ResourceManager.GetString("StrMode", resourceCulture);
            }
        }
        
        public static string StrMoveDown {
            get {
                return ResourceManager.GetString("StrMoveDown", resourceCulture);
            }
        }
        
        public static string StrMoveUp {
            get {
                return ResourceManager.GetString("StrMoveUp", resourceCulture);
            }
        }
        
        public static string StrMoveVariablesToTaskVariables_ {
            get {
                return ResourceManager.GetString("StrMoveVariablesToTaskVariables_", resourceCulture);
            }
        }
        
        public static string StrMPInstallationIsDamaged {
            get {
                return ResourceManager.GetString("StrMPInstallationIsDamaged", resourceCulture);
            }
        }
        
        public static string StrName {
            get {
                return ResourceManager.GetString("StrName", resourceCulture);
            }
        }
        
        public static string StrName_ {
            get {
                return ResourceManager.GetString("StrName_", resourceCulture);
            }
        }
        
        public static string StrName_0__IsNotValidGlobalVariableName {
            get {
                return ResourceManager.GetString("StrName_0__IsNotValidGlobalVariableName", resourceCulture);
            }
        }
        
        public static string StrName_0_IsInvalid_ {
            get {
                return ResourceManager.GetString("StrName_0_IsInvalid_", resourceCulture);
            }
        }
        
        public static string StrNameCanNotBeEmpty_ {
            get {
                return ResourceManager.GetString("StrNameCanNotBeEmpty_", resourceCulture);
            }
        }
        
        public static string StrNameDoesNotConform {
            get {
                return ResourceManager.GetString("StrNameDoesNotConform", resourceCulture);
            }
        }
        
        public static string StrNameLengthCanNotExceed_0_Characters_ {
            get {
                return ResourceManager.GetString("StrNameLengthCanNotExceed_0_Characters_", resourceCulture);
            }
        }
        
        public static string StrNames {
            get {
                return ResourceManager.GetString("StrNames", resourceCulture);
            }
        }
        
        public static string StrNetwork {
            get {
                return ResourceManager.GetString("StrNetwork", resourceCulture);
            }
        }
        
        public static string StrNew {
            get {
                return ResourceManager.GetString("StrNew", resourceCulture);
            }
        }
        
        public static string StrNewConfiguration {
            get {
                return ResourceManager.GetString("StrNewConfiguration", resourceCulture);
            }
        }
        
        public static string StrNewProgram_ {
            get {
                return ResourceManager.GetString("StrNewProgram_", resourceCulture);
            }
        }
        
        public static string StrNewPrograms {
            get {
                return ResourceManager.GetString("StrNewPrograms", resourceCulture);
            }
        }
        
        public static string StrNewSub_program_ {
            get {
                return ResourceManager.GetString("StrNewSub_program_", resourceCulture);
            }
        }
        
        public static string StrNoDetailedInfoAvailable {
            get {
                return ResourceManager.GetString("StrNoDetailedInfoAvailable", resourceCulture);
            }
        }
        
        public static string StrNoInfoAvailable {
            get {
                return ResourceManager.GetString("StrNoInfoAvailable", resourceCulture);
            }
        }
        
        public static string StrNoInstance {
            get {
                return ResourceManager.GetString("StrNoInstance", resourceCulture);
            }
        }
        
        public static string StrNoSerializerForMember_0_ {
            get {
                return ResourceManager.GetString("StrNoSerializerForMember_0_", resourceCulture);
            }
        }
        
        public static string StrNoTaskWasSelected {
            get {
                return ResourceManager.GetString("StrNoTaskWasSelected", resourceCulture);
            }
        }
        
        public static string StrNoteForDisableArraysOfStructs {
            get {
                return ResourceManager.GetString("StrNoteForDisableArraysOfStructs", resourceCulture);
            }
        }
        
        public static string StrNotEnoughResourcesAllocatedForThisItem {
            get {
                return ResourceManager.GetString("StrNotEnoughResourcesAllocatedForThisItem", resourceCulture);
            }
        }
        
        public static string StrNoteWhenEditingAFieldPressEnterToApplyChanges {
            get {
                return ResourceManager.GetString("StrNoteWhenEditingAFieldPressEnterToApplyChanges", resourceCulture);
            }
        }
        
        public static string StrNoThanks {
            get {
                return ResourceManager.GetString("StrNoThanks", resourceCulture);
            }
        }
        
        public static string StrNotPossibleToOverwriteProject {
            get {
                return ResourceManager.GetString("StrNotPossibleToOverwriteProject", resourceCulture);
            }
        }
        
        public static string StrNotSet {
            get {
                return ResourceManager.GetString("StrNotSet", resourceCulture);
            }
        }
        
        public static string StrNotSupportedType {
            get {
                return ResourceManager.GetString("StrNotSupportedType", resourceCulture);
            }
        }
        
        public static string StrNotSupportedTypeForBinding {
            get {
                return ResourceManager.GetString("StrNotSupportedTypeForBinding", resourceCulture);
            }
        }
        
        public static string StrNoUpdatesAvailable_ {
            get {
                return ResourceManager.GetString("StrNoUpdatesAvailable_", resourceCulture);
            }
        }
        
        public static string StrNullOrEmptyToolName {
            get {
                return ResourceManager.GetString("StrNullOrEmptyToolName", resourceCulture);
            }
        }
        
        public static string StrOffset {
            get {
                return ResourceManager.GetString("StrOffset", resourceCulture);
            }
        }
        
        public static string StrOnlineChange {
            get {
                return ResourceManager.GetString("StrOnlineChange", resourceCulture);
            }
        }
        
        public static string StrOnlineChangeDisabled {
            get {
                return ResourceManager.GetString("StrOnlineChangeDisabled", resourceCulture);
            }
        }
        
        public static string StrOnlineChangeIsConfigured {
            get {
                return ResourceManager.GetString("StrOnlineChangeIsConfigured", resourceCulture);
            }
        }
        
        public static string StrOnlineChangeNotSupported {
            get {
                return ResourceManager.GetString("StrOnlineChangeNotSupported", resourceCulture);
            }
        }
        
        public static string StrOnlineChangeWillBeDisabledForThisProject {
            get {
                return ResourceManager.GetString("StrOnlineChangeWillBeDisabledForThisProject", resourceCulture);
            }
        }
        
        public static string StrOnlyTheBindingToAddress_0_WillBePreserved_ {
            get {
                return ResourceManager.GetString("StrOnlyTheBindingToAddress_0_WillBePreserved_", resourceCulture);
            }
        }
        
        public static string StrOpen {
            get {
                return ResourceManager.GetString("StrOpen", resourceCulture);
            }
        }
        
        public static string StrOpenAction {
            get {
                return ResourceManager.GetString("StrOpenAction", resourceCulture);
            }
        }
        
        public static string StrOpenCondition {
            get {
                return ResourceManager.GetString("StrOpenCondition", resourceCulture);
            }
        }
        
        public static string StrOpenFile_ {
            get {
                return ResourceManager.GetString("StrOpenFile_", resourceCulture);
            }
        }
        
        public static string StrOpenN {
            get {
                return ResourceManager.GetString("StrOpenN", resourceCulture);
            }
        }
        
        public static string StrOpenP0 {
            get {
                return ResourceManager.GetString("StrOpenP0", resourceCulture);
            }
        }
        
        public static string StrOpenP1 {
            get {
                return ResourceManager.GetString("StrOpenP1", resourceCulture);
            }
        }
        
        public static string StrOpenProgramIOEditorTool___ {
            get {
                return ResourceManager.GetString("StrOpenProgramIOEditorTool___", resourceCulture);
            }
        }
        
        public static string StrOpenStepNotes {
            get {
                return ResourceManager.GetString("StrOpenStepNotes", resourceCulture);
            }
        }
        
        public static string StrOpenTransitionNotes {
            get {
                return ResourceManager.GetString("StrOpenTransitionNotes", resourceCulture);
            }
        }
        
        public static string StrOR {
            get {
                return ResourceManager.GetString("StrOR", resourceCulture);
            }
        }
        
        public static string StrOUT {
            get {
                return ResourceManager.GetString("StrOUT", resourceCulture);
            }
        }
        
        public static string StrOutputPathEmpty {
            get {
                return ResourceManager.GetString("StrOutputPathEmpty", resourceCulture);
            }
        }
        
        public static string StrOutputVariables_ {
            get {
                return ResourceManager.GetString("StrOutputVariables_", resourceCulture);
            }
        }
        
        public static string StrOverwriteCompletelyVariables {
            get {
                return ResourceManager.GetString("StrOverwriteCompletelyVariables", resourceCulture);
            }
        }
        
        public static string StrOverwriteConfiguration {
            get {
                return ResourceManager.GetString("StrOverwriteConfiguration", resourceCulture);
            }
        }
        
        public static string StrOverwriteExisting {
            get {
                return ResourceManager.GetString("StrOverwriteExisting", resourceCulture);
            }
        }
        
        public static string StrOverwriteExistingConfiguration_0_ {
            get {
                return ResourceManager.GetString("StrOverwriteExistingConfiguration_0_", resourceCulture);
            }
        }
        
        public static string StrPage_0_Of_1 {
            get {
                return ResourceManager.GetString("StrPage_0_Of_1", resourceCulture);
            }
        }
        
        public static string StrParallelContacts {
            get {
                return ResourceManager.GetString("StrParallelContacts", resourceCulture);
            }
        }
        
        public static string StrPassword_ {
            get {
                return ResourceManager.GetString("StrPassword_", resourceCulture);
            }
        }
        
        public static string StrPasswordsMismatch {
            get {
                return ResourceManager.GetString("StrPasswordsMismatch", resourceCulture);
            }
        }
        
        public static string StrPathToProjectContainsNonASCIIChars {
            get {
                return ResourceManager.GetString("StrPathToProjectContainsNonASCIIChars", resourceCulture);
            }
        }
        
        public static string StrPersistent {
            get {
                return ResourceManager.GetString("StrPersistent", resourceCulture);
            }
        }
        
        public static string StrPersistent_ {
            get {
                return ResourceManager.GetString("StrPersistent_", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectWhereToCopySpyListData {
            get {
                return ResourceManager.GetString("StrPleaseSelectWhereToCopySpyListData", resourceCulture);
            }
        }
        
        public static string StrPleaseSpecifyDifferentNameForImportedType {
            get {
                return ResourceManager.GetString("StrPleaseSpecifyDifferentNameForImportedType", resourceCulture);
            }
        }
        
        public static string StrPrivate {
            get {
                return ResourceManager.GetString("StrPrivate", resourceCulture);
            }
        }
        
        public static string StrPrivateVariables_ {
            get {
                return ResourceManager.GetString("StrPrivateVariables_", resourceCulture);
            }
        }
        
        public static string StrProbablyProgramLogicTooComplex {
            get {
                return ResourceManager.GetString("StrProbablyProgramLogicTooComplex", resourceCulture);
            }
        }
        
        public static string StrProcess {
            get {
                return ResourceManager.GetString("StrProcess", resourceCulture);
            }
        }
        
        public static string StrProfile {
            get {
                return ResourceManager.GetString("StrProfile", resourceCulture);
            }
        }
        
        public static string StrProgram {
            get {
                return ResourceManager.GetString("StrProgram", resourceCulture);
            }
        }
        
        public static string StrPROGRAM_0_Expected_ {
            get {
                return ResourceManager.GetString("StrPROGRAM_0_Expected_", resourceCulture);
            }
        }
        
        public static string StrProgram_0_HasBeenWrittenInOldLadderFormatAndNeedsToBeConvertedToNewLadderFormat_ {
            get {
                return ResourceManager.GetString("StrProgram_0_HasBeenWrittenInOldLadderFormatAndNeedsToBeConvertedToNewLadderFormat_", resourceCulture);
            }
        }
        
        public static string StrProgramIsOpenForEditing {
            get {
                return ResourceManager.GetString("StrProgramIsOpenForEditing", resourceCulture);
            }
        }
        
        public static string StrProgrammedCycleTime {
            get {
                return ResourceManager.GetString("StrProgrammedCycleTime", resourceCulture);
            }
        }
        
        public static string StrPrograms {
            get {
                return ResourceManager.GetString("StrPrograms", resourceCulture);
            }
        }
        
        public static string StrProject_0_HasGlobalVariablesDifferences {
            get {
                return ResourceManager.GetString("StrProject_0_HasGlobalVariablesDifferences", resourceCulture);
            }
        }
        
        public static string StrProjectOutOfDateInfo {
            get {
                return ResourceManager.GetString("StrProjectOutOfDateInfo", resourceCulture);
            }
        }
        
        public static string StrPromptForIOVar {
            get {
                return ResourceManager.GetString("StrPromptForIOVar", resourceCulture);
            }
        }
        
        public static string StrPromptForTextMode {
            get {
                return ResourceManager.GetString("StrPromptForTextMode", resourceCulture);
            }
        }
        
        public static string StrPromptVarInstance {
            get {
                return ResourceManager.GetString("StrPromptVarInstance", resourceCulture);
            }
        }
        
        public static string StrProtect {
            get {
                return ResourceManager.GetString("StrProtect", resourceCulture);
            }
        }
        
        public static string StrProtection {
            get {
                return ResourceManager.GetString("StrProtection", resourceCulture);
            }
        }
        
        public static string StrProtectionNote {
            get {
                return ResourceManager.GetString("StrProtectionNote", resourceCulture);
            }
        }
        
        public static string StrProtectProgramsWarning {
            get {
                return ResourceManager.GetString("StrProtectProgramsWarning", resourceCulture);
            }
        }
        
        public static string StrReadOnly {
            get {
                return ResourceManager.GetString("StrReadOnly", resourceCulture);
            }
        }
        
        public static string StrReadOnly_ {
            get {
                return ResourceManager.GetString("StrReadOnly_", resourceCulture);
            }
        }
        
        public static string StrRecipe_0_IsEmpty {
            get {
                return ResourceManager.GetString("StrRecipe_0_IsEmpty", resourceCulture);
            }
        }
        
        public static string StrRecipeEntry_0_1_HasInvalidSymbolPath {
            get {
                return ResourceManager.GetString("StrRecipeEntry_0_1_HasInvalidSymbolPath", resourceCulture);
            }
        }
        
        public static string StrRecipeEntry_0_1_IsMissingAValueOrPath {
            get {
                return ResourceManager.GetString("StrRecipeEntry_0_1_IsMissingAValueOrPath", resourceCulture);
            }
        }
        
        public static string StrRecipeEntryWillBeRemoved {
            get {
                return ResourceManager.GetString("StrRecipeEntryWillBeRemoved", resourceCulture);
            }
        }
        
        public static string StrRecipeFileExtensionTitle {
            get {
                return ResourceManager.GetString("StrRecipeFileExtensionTitle", resourceCulture);
            }
        }
        
        public static string StrRecipes {
            get {
                return ResourceManager.GetString("StrRecipes", resourceCulture);
            }
        }
        
        public static string StrRecipeWillBeRemoved {
            get {
                return ResourceManager.GetString("StrRecipeWillBeRemoved", resourceCulture);
            }
        }
        
        public static string StrReEnableHwDefsUpdateCheck {
            get {
                return ResourceManager.GetString("StrReEnableHwDefsUpdateCheck", resourceCulture);
            }
        }
        
        public static string StrReferencedType_0_CanNotBeExported {
            get {
                return ResourceManager.GetString("StrReferencedType_0_CanNotBeExported", resourceCulture);
            }
        }
        
        public static string StrRemoveAllBindings {
            get {
                return ResourceManager.GetString("StrRemoveAllBindings", resourceCulture);
            }
        }
        
        public static string StrRemoveRestriction {
            get {
                return ResourceManager.GetString("StrRemoveRestriction", resourceCulture);
            }
        }
        
        public static string StrRename {
            get {
                return ResourceManager.GetString("StrRename", resourceCulture);
            }
        }
        
        public static string StrRename_0_ {
            get {
                return ResourceManager.GetString("StrRename_0_", resourceCulture);
            }
        }
        
        public static string StrRenameColumn {
            get {
                return ResourceManager.GetString("StrRenameColumn", resourceCulture);
            }
        }
        
        public static string StrRenameConfiguration {
            get {
                return ResourceManager.GetString("StrRenameConfiguration", resourceCulture);
            }
        }
        
        public static string StrRenameCurrentConfiguration {
            get {
                return ResourceManager.GetString("StrRenameCurrentConfiguration", resourceCulture);
            }
        }
        
        public static string StrRenameGlobal {
            get {
                return ResourceManager.GetString("StrRenameGlobal", resourceCulture);
            }
        }
        
        public static string StrRenameItemFromIECTask {
            get {
                return ResourceManager.GetString("StrRenameItemFromIECTask", resourceCulture);
            }
        }
        
        public static string StrRenameOrDeleteFunctionsWithDuplicateNames_ {
            get {
                return ResourceManager.GetString("StrRenameOrDeleteFunctionsWithDuplicateNames_", resourceCulture);
            }
        }
        
        public static string StrRenameWindowWillBeLaunched_ {
            get {
                return ResourceManager.GetString("StrRenameWindowWillBeLaunched_", resourceCulture);
            }
        }
        
        public static string StrREPEATStatement {
            get {
                return ResourceManager.GetString("StrREPEATStatement", resourceCulture);
            }
        }
        
        public static string StrREPEATStatementDescription {
            get {
                return ResourceManager.GetString("StrREPEATStatementDescription", resourceCulture);
            }
        }
        
        public static string StrReplacingInDefines {
            get {
                return ResourceManager.GetString("StrReplacingInDefines", resourceCulture);
            }
        }
        
        public static string StrReplacingInPrograms {
            get {
                return ResourceManager.GetString("StrReplacingInPrograms", resourceCulture);
            }
        }
        
        public static string StrReplacingInRecipes {
            get {
                return ResourceManager.GetString("StrReplacingInRecipes", resourceCulture);
            }
        }
        
        public static string StrReplacingInSpyList {
            get {
                return ResourceManager.GetString("StrReplacingInSpyList", resourceCulture);
            }
        }
        
        public static string StrReplacingInTypes {
            get {
                return ResourceManager.GetString("StrReplacingInTypes", resourceCulture);
            }
        }
        
        public static string StrReplacingInVariables {
            get {
                return ResourceManager.GetString("StrReplacingInVariables", resourceCulture);
            }
        }
        
        public static string StrResolveGlobalVariablesFor_0_ {
            get {
                return ResourceManager.GetString("StrResolveGlobalVariablesFor_0_", resourceCulture);
            }
        }
        
        public static string StrResolveNameClash {
            get {
                return ResourceManager.GetString("StrResolveNameClash", resourceCulture);
            }
        }
        
        public static string StrResolveNameConflicts {
            get {
                return ResourceManager.GetString("StrResolveNameConflicts", resourceCulture);
            }
        }
        
        public static string StrRestartMotionPerfect {
            get {
                return ResourceManager.GetString("StrRestartMotionPerfect", resourceCulture);
            }
        }
        
        public static string StrRestartMotionPerfectToCompleteTheUpdate_ {
            get {
                return ResourceManager.GetString("StrRestartMotionPerfectToCompleteTheUpdate_", resourceCulture);
            }
        }
        
        public static string StrRestoreOriginalOrder {
            get {
                return ResourceManager.GetString("StrRestoreOriginalOrder", resourceCulture);
            }
        }
        
        public static string StrRETAINModifierAlreadySpecified {
            get {
                return ResourceManager.GetString("StrRETAINModifierAlreadySpecified", resourceCulture);
            }
        }
        
        public static string StrRetainVariablesAllowedOnlyInRETAINGroup {
            get {
                return ResourceManager.GetString("StrRetainVariablesAllowedOnlyInRETAINGroup", resourceCulture);
            }
        }
        
        public static string StrReturn {
            get {
                return ResourceManager.GetString("StrReturn", resourceCulture);
            }
        }
        
        public static string StrRightRail {
            get {
                return ResourceManager.GetString("StrRightRail", resourceCulture);
            }
        }
        
        public static string StrRow {
            get {
                return ResourceManager.GetString("StrRow", resourceCulture);
            }
        }
        
        public static string StrRowTitle {
            get {
                return ResourceManager.GetString("StrRowTitle", resourceCulture);
            }
        }
        
        public static string StrRunAsFastAsPossible {
            get {
                return ResourceManager.GetString("StrRunAsFastAsPossible", resourceCulture);
            }
        }
        
        public static string StrSaveAsText_ {
            get {
                return ResourceManager.GetString("StrSaveAsText_", resourceCulture);
            }
        }
        
        public static string StrSaveChanges {
            get {
                return ResourceManager.GetString("StrSaveChanges", resourceCulture);
            }
        }
        
        public static string StrSaveChangesToVariablesText {
            get {
                return ResourceManager.GetString("StrSaveChangesToVariablesText", resourceCulture);
            }
        }
        
        public static string StrSaveToFile {
            get {
                return ResourceManager.GetString("StrSaveToFile", resourceCulture);
            }
        }
        
        public static string StrSavingChanges_ {
            get {
                return ResourceManager.GetString("StrSavingChanges_", resourceCulture);
            }
        }
        
        public static string StrSearchingInDefines {
            get {
                return ResourceManager.GetString("StrSearchingInDefines", resourceCulture);
            }
        }
        
        public static string StrSearchingInPrograms {
            get {
                return ResourceManager.GetString("StrSearchingInPrograms", resourceCulture);
            }
        }
        
        public static string StrSearchingInRecipes {
            get {
                return ResourceManager.GetString("StrSearchingInRecipes", resourceCulture);
            }
        }
        
        public static string StrSearchingInSpyList {
            get {
                return ResourceManager.GetString("StrSearchingInSpyList", resourceCulture);
            }
        }
        
        public static string StrSearchingInTypes {
            get {
                return ResourceManager.GetString("StrSearchingInTypes", resourceCulture);
            }
        }
        
        public static string StrSearchingInVariables {
            get {
                return ResourceManager.GetString("StrSearchingInVariables", resourceCulture);
            }
        }
        
        public static string StrSelect {
            get {
                return ResourceManager.GetString("StrSelect", resourceCulture);
            }
        }
        
        public static string StrSelectExistingTypesToExport {
            get {
                return ResourceManager.GetString("StrSelectExistingTypesToExport", resourceCulture);
            }
        }
        
        public static string StrSelectTaskDifferentFromDestination {
            get {
                return ResourceManager.GetString("StrSelectTaskDifferentFromDestination", resourceCulture);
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
        
        public static string StrServiceManagerAlreadyContainsAServiceOfType_0_ {
            get {
                return ResourceManager.GetString("StrServiceManagerAlreadyContainsAServiceOfType_0_", resourceCulture);
            }
        }
        
        public static string StrSetAllTasksToDEBUG {
            get {
                return ResourceManager.GetString("StrSetAllTasksToDEBUG", resourceCulture);
            }
        }
        
        public static string StrSetAllTasksToRELEASE {
            get {
                return ResourceManager.GetString("StrSetAllTasksToRELEASE", resourceCulture);
            }
        }
        
        public static string StrSetIndex {
            get {
                return ResourceManager.GetString("StrSetIndex", resourceCulture);
            }
        }
        
        public static string StrSettingsAutoConfigured {
            get {
                return ResourceManager.GetString("StrSettingsAutoConfigured", resourceCulture);
            }
        }
        
        public static string StrSFC {
            get {
                return ResourceManager.GetString("StrSFC", resourceCulture);
            }
        }
        
        public static string StrSFC_DefaultCellSize {
            get {
                return ResourceManager.GetString("StrSFC_DefaultCellSize", resourceCulture);
            }
        }
        
        public static string StrSFCTools {
            get {
                return ResourceManager.GetString("StrSFCTools", resourceCulture);
            }
        }
        
        public static string StrShiftArrowToMoveSelection {
            get {
                return ResourceManager.GetString("StrShiftArrowToMoveSelection", resourceCulture);
            }
        }
        
        public static string StrShowBindingsFileInTree {
            get {
                return ResourceManager.GetString("StrShowBindingsFileInTree", resourceCulture);
            }
        }
        
        public static string StrShowComment {
            get {
                return ResourceManager.GetString("StrShowComment", resourceCulture);
            }
        }
        
        public static string StrShowCompileResults {
            get {
                return ResourceManager.GetString("StrShowCompileResults", resourceCulture);
            }
        }
        
        public static string StrShowConstants {
            get {
                return ResourceManager.GetString("StrShowConstants", resourceCulture);
            }
        }
        
        public static string StrShowDetails {
            get {
                return ResourceManager.GetString("StrShowDetails", resourceCulture);
            }
        }
        
        public static string StrShowFBInstances {
            get {
                return ResourceManager.GetString("StrShowFBInstances", resourceCulture);
            }
        }
        
        public static string StrShowFunctions {
            get {
                return ResourceManager.GetString("StrShowFunctions", resourceCulture);
            }
        }
        
        public static string StrShowGlobalAndRetain {
            get {
                return ResourceManager.GetString("StrShowGlobalAndRetain", resourceCulture);
            }
        }
        
        public static string StrShowKeywords {
            get {
                return ResourceManager.GetString("StrShowKeywords", resourceCulture);
            }
        }
        
        public static string StrShowLineNumbers {
            get {
                return ResourceManager.GetString("StrShowLineNumbers", resourceCulture);
            }
        }
        
        public static string StrShowProgramTypeInTree {
            get {
                return ResourceManager.GetString("StrShowProgramTypeInTree", resourceCulture);
            }
        }
        
        public static string StrShowStructuresInToolBox {
            get {
                return ResourceManager.GetString("StrShowStructuresInToolBox", resourceCulture);
            }
        }
        
        public static string StrShowToolTipForCoilContact {
            get {
                return ResourceManager.GetString("StrShowToolTipForCoilContact", resourceCulture);
            }
        }
        
        public static string StrShowWarnings {
            get {
                return ResourceManager.GetString("StrShowWarnings", resourceCulture);
            }
        }
        
        public static string StrSimpleRungDoubleCoil {
            get {
                return ResourceManager.GetString("StrSimpleRungDoubleCoil", resourceCulture);
            }
        }
        
        public static string StrSimpleRungWithCoil {
            get {
                return ResourceManager.GetString("StrSimpleRungWithCoil", resourceCulture);
            }
        }
        
        public static string StrSize {
            get {
                return ResourceManager.GetString("StrSize", resourceCulture);
            }
        }
        
        public static string StrSizeLD {
            get {
                return ResourceManager.GetString("StrSizeLD", resourceCulture);
            }
        }
        
        public static string StrSkip {
            get {
                return ResourceManager.GetString("StrSkip", resourceCulture);
            }
        }
        
        public static string StrSkipMember {
            get {
                return ResourceManager.GetString("StrSkipMember", resourceCulture);
            }
        }
        
        public static string StrSkipThisMember {
            get {
                return ResourceManager.GetString("StrSkipThisMember", resourceCulture);
            }
        }
        
        public static string StrSkipThisType {
            get {
                return ResourceManager.GetString("StrSkipThisType", resourceCulture);
            }
        }
        
        public static string StrSkipType {
            get {
                return ResourceManager.GetString("StrSkipType", resourceCulture);
            }
        }
        
        public static string StrSmall {
            get {
                return ResourceManager.GetString("StrSmall", resourceCulture);
            }
        }
        
        public static string StrSomeIncompatibilitiesFound {
            get {
                return ResourceManager.GetString("StrSomeIncompatibilitiesFound", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheEditorsNeedToBeReopened {
            get {
                return ResourceManager.GetString("StrSomeOfTheEditorsNeedToBeReopened", resourceCulture);
            }
        }
        
        public static string StrSortVariablesBy {
            get {
                return ResourceManager.GetString("StrSortVariablesBy", resourceCulture);
            }
        }
        
        public static string StrSourceFile_ {
            get {
                return ResourceManager.GetString("StrSourceFile_", resourceCulture);
            }
        }
        
        public static string StrSourceFolder_ {
            get {
                return ResourceManager.GetString("StrSourceFolder_", resourceCulture);
            }
        }
        
        public static string StrSourceFunctions {
            get {
                return ResourceManager.GetString("StrSourceFunctions", resourceCulture);
            }
        }
        
        public static string StrSourceKeywords {
            get {
                return ResourceManager.GetString("StrSourceKeywords", resourceCulture);
            }
        }
        
        public static string StrSourceVariables {
            get {
                return ResourceManager.GetString("StrSourceVariables", resourceCulture);
            }
        }
        
        public static string StrSourceVariablesAll {
            get {
                return ResourceManager.GetString("StrSourceVariablesAll", resourceCulture);
            }
        }
        
        public static string StrSpecifyFileToExport {
            get {
                return ResourceManager.GetString("StrSpecifyFileToExport", resourceCulture);
            }
        }
        
        public static string StrSpyList {
            get {
                return ResourceManager.GetString("StrSpyList", resourceCulture);
            }
        }
        
        public static string StrSpyLists {
            get {
                return ResourceManager.GetString("StrSpyLists", resourceCulture);
            }
        }
        
        public static string StrSpyListsFoundInProject {
            get {
                return ResourceManager.GetString("StrSpyListsFoundInProject", resourceCulture);
            }
        }
        
        public static string StrST_IL {
            get {
                return ResourceManager.GetString("StrST_IL", resourceCulture);
            }
        }
        
        public static string StrStdFunctionBlocks {
            get {
                return ResourceManager.GetString("StrStdFunctionBlocks", resourceCulture);
            }
        }
        
        public static string StrStdTypes {
            get {
                return ResourceManager.GetString("StrStdTypes", resourceCulture);
            }
        }
        
        public static string StrStep {
            get {
                return ResourceManager.GetString("StrStep", resourceCulture);
            }
        }
        
        public static string StrSTFontSize {
            get {
                return ResourceManager.GetString("StrSTFontSize", resourceCulture);
            }
        }
        
        public static string StrStringLengthWillBeSetTo255 {
            get {
                return ResourceManager.GetString("StrStringLengthWillBeSetTo255", resourceCulture);
            }
        }
        
        public static string StrStructureEditor {
            get {
                return ResourceManager.GetString("StrStructureEditor", resourceCulture);
            }
        }
        
        public static string StrStructures {
            get {
                return ResourceManager.GetString("StrStructures", resourceCulture);
            }
        }
        
        public static string StrSTTools {
            get {
                return ResourceManager.GetString("StrSTTools", resourceCulture);
            }
        }
        
        public static string StrSubProgram {
            get {
                return ResourceManager.GetString("StrSubProgram", resourceCulture);
            }
        }
        
        public static string StrSubProgram_Type {
            get {
                return ResourceManager.GetString("StrSubProgram_Type", resourceCulture);
            }
        }
        
        public static string StrSubPrograms {
            get {
                return ResourceManager.GetString("StrSubPrograms", resourceCulture);
            }
        }
        
        public static string StrSwitchToTextMode {
            get {
                return ResourceManager.GetString("StrSwitchToTextMode", resourceCulture);
            }
        }
        
        public static string StrSwitchToTextModeMessage {
            get {
                return ResourceManager.GetString("StrSwitchToTextModeMessage", resourceCulture);
            }
        }
        
        public static string StrSyntaxErrorsCheckCompileToolForDetails {
            get {
                return ResourceManager.GetString("StrSyntaxErrorsCheckCompileToolForDetails", resourceCulture);
            }
        }
        
        public static string StrTask {
            get {
                return ResourceManager.GetString("StrTask", resourceCulture);
            }
        }
        
        public static string StrTaskEncrypted {
            get {
                return ResourceManager.GetString("StrTaskEncrypted", resourceCulture);
            }
        }
        
        public static string StrTaskManager_ {
            get {
                return ResourceManager.GetString("StrTaskManager_", resourceCulture);
            }
        }
        
        public static string StrTaskNotFoundOrNotRunning {
            get {
                return ResourceManager.GetString("StrTaskNotFoundOrNotRunning", resourceCulture);
            }
        }
        
        public static string StrTheFollowingTypesWillBeImported_ {
            get {
                return ResourceManager.GetString("StrTheFollowingTypesWillBeImported_", resourceCulture);
            }
        }
    }
}
