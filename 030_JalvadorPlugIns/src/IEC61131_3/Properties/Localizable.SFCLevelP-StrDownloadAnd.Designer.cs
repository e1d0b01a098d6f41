namespace Jalvador.PlugIns.IEC61131_3.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Localizable {
        
        public static string SFCLevelP0 {
            get {
                return ResourceManager.GetString("SFCLevelP0", resourceCulture);
            }
        }
        
        public static string SFCLevelP0_0_ {
            get {
                return ResourceManager.GetString("SFCLevelP0_0_", resourceCulture);
            }
        }

        public static string SFCLevelP1 {
            get {
                return ResourceManager.GetString("SFCLevelP1", resourceCulture);
            }
        }
        
        public static string SFCLevelP1_0_ {
            get {
                return ResourceManager.GetString("SFCLevelP1_0_", resourceCulture);
            }
        }
        
        public static string SFCLevelStepDefault {
            get {
                return ResourceManager.GetString("SFCLevelStepDefault", resourceCulture);
            }
        }
        
        public static string SFCLevelStepDefault_0_ {
            get {
                return ResourceManager.GetString("SFCLevelStepDefault_0_", resourceCulture);
            }
        }
        
        public static string SFCLevelStepNotes {
            get {
                return ResourceManager.GetString("SFCLevelStepNotes", resourceCulture);
            }
        }
        
        public static string SFCLevelStepNotes_0_ {
            get {
                return ResourceManager.GetString("SFCLevelStepNotes_0_", resourceCulture);
            }
        }
        
        public static string SFCLevelTransCode {
            get {
                return ResourceManager.GetString("SFCLevelTransCode", resourceCulture);
            }
        }
        
        public static string SFCLevelTransCode_0_ {
            get {
                return ResourceManager.GetString("SFCLevelTransCode_0_", resourceCulture);
            }
        }
        
        public static string SFCLevelTransNote {
            get {
                return ResourceManager.GetString("SFCLevelTransNote", resourceCulture);
            }
        }
        
        public static string SFCLevelTransNote_0_ {
            get {
                return ResourceManager.GetString("SFCLevelTransNote_0_", resourceCulture);
            }
        }
        
        public static string SFCNextItem {
            get {
                return ResourceManager.GetString("SFCNextItem", resourceCulture);
            }
        }
        
        public static string SFCRenumber {
            get {
                return ResourceManager.GetString("SFCRenumber", resourceCulture);
            }
        }
        
        public static string Str_0_Expected {
            get {
                return ResourceManager.GetString("Str_0_Expected", resourceCulture);
            }
        }
        
        public static string Str_0_IsATypeNameAndCanNotBeUsedForAVariableName {
            get {
                return ResourceManager.GetString("Str_0_IsATypeNameAndCanNotBeUsedForAVariableName", resourceCulture);
            }
        }
        
        public static string Str_ACTMR {
            get {
                return ResourceManager.GetString("Str_ACTMR", resourceCulture);
            }
        }
        
        public static string Str_CT {
            get {
                return ResourceManager.GetString("Str_CT", resourceCulture);
            }
        }
        
        public static string Str_D16 {
            get {
                return ResourceManager.GetString("Str_D16", resourceCulture);
            }
        }
        
        public static string Str_D32 {
            get {
                return ResourceManager.GetString("Str_D32", resourceCulture);
            }
        }
        
        public static string Str_D64 {
            get {
                return ResourceManager.GetString("Str_D64", resourceCulture);
            }
        }
        
        public static string Str_D8 {
            get {
                return ResourceManager.GetString("Str_D8", resourceCulture);
            }
        }
        
        public static string Str_Expected {
            get {
                return ResourceManager.GetString("Str_Expected", resourceCulture);
            }
        }

        public static string Str_ExpectedBeforeInitialValue {
            get {
                return ResourceManager.GetString("Str_ExpectedBeforeInitialValue", resourceCulture);
            }
        }
        
        public static string Str_FBI {
            get {
                return ResourceManager.GetString("Str_FBI", resourceCulture);
            }
        }
        
        public static string Str_FBIBUF {
            get {
                return ResourceManager.GetString("Str_FBIBUF", resourceCulture);
            }
        }
        
        public static string Str_Or_Expected {
            get {
                return ResourceManager.GetString("Str_Or_Expected", resourceCulture);
            }
        }
        
        public static string Str_POU {
            get {
                return ResourceManager.GetString("Str_POU", resourceCulture);
            }
        }
        
        public static string Str_PUBU {
            get {
                return ResourceManager.GetString("Str_PUBU", resourceCulture);
            }
        }
        
        public static string Str_ReservedWord {
            get {
                return ResourceManager.GetString("Str_ReservedWord", resourceCulture);
            }
        }
        
        public static string Str_STR {
            get {
                return ResourceManager.GetString("Str_STR", resourceCulture);
            }
        }
        
        public static string Str_STRBUF {
            get {
                return ResourceManager.GetString("Str_STRBUF", resourceCulture);
            }
        }
        
        public static string Str_TMR {
            get {
                return ResourceManager.GetString("Str_TMR", resourceCulture);
            }
        }
        
        public static string StrAction {
            get {
                return ResourceManager.GetString("StrAction", resourceCulture);
            }
        }
        
        public static string StrAdd {
            get {
                return ResourceManager.GetString("StrAdd", resourceCulture);
            }
        }
        
        public static string StrAddAction {
            get {
                return ResourceManager.GetString("StrAddAction", resourceCulture);
            }
        }
        
        public static string StrAddInOutToUDFB {
            get {
                return ResourceManager.GetString("StrAddInOutToUDFB", resourceCulture);
            }
        }
        
        public static string StrAdditionalValuesForBit_0_WillBeIgnored_ {
            get {
                return ResourceManager.GetString("StrAdditionalValuesForBit_0_WillBeIgnored_", resourceCulture);
            }
        }
        
        public static string StrAddNewAction {
            get {
                return ResourceManager.GetString("StrAddNewAction", resourceCulture);
            }
        }
        
        public static string StrAddNewColumn {
            get {
                return ResourceManager.GetString("StrAddNewColumn", resourceCulture);
            }
        }
        
        public static string StrAddNewSubProgram {
            get {
                return ResourceManager.GetString("StrAddNewSubProgram", resourceCulture);
            }
        }
        
        public static string StrAddNewUDFB {
            get {
                return ResourceManager.GetString("StrAddNewUDFB", resourceCulture);
            }
        }
        
        public static string StrAddress_0_IsAlreadyUsed_ {
            get {
                return ResourceManager.GetString("StrAddress_0_IsAlreadyUsed_", resourceCulture);
            }
        }
        
        public static string StrAFB {
            get {
                return ResourceManager.GetString("StrAFB", resourceCulture);
            }
        }
        
        public static string StrAll {
            get {
                return ResourceManager.GetString("StrAll", resourceCulture);
            }
        }
        
        public static string StrAllFiles {
            get {
                return ResourceManager.GetString("StrAllFiles", resourceCulture);
            }
        }
        
        public static string StrAllocated {
            get {
                return ResourceManager.GetString("StrAllocated", resourceCulture);
            }
        }
        
        public static string StrAllowFormalParams {
            get {
                return ResourceManager.GetString("StrAllowFormalParams", resourceCulture);
            }
        }
        
        public static string StrAllowOtherProjectsToUsePOUs {
            get {
                return ResourceManager.GetString("StrAllowOtherProjectsToUsePOUs", resourceCulture);
            }
        }
        
        public static string StrAllSupported {
            get {
                return ResourceManager.GetString("StrAllSupported", resourceCulture);
            }
        }
        
        public static string StrAPIAccess {
            get {
                return ResourceManager.GetString("StrAPIAccess", resourceCulture);
            }
        }
        
        public static string StrAreYouSureYouWantToDeleteProgram_0_From_1_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToDeleteProgram_0_From_1_", resourceCulture);
            }
        }
        
        public static string StrAreYouSureYouWantToDeleteTheConfiguration_0_ {
            get {
                return ResourceManager.GetString("StrAreYouSureYouWantToDeleteTheConfiguration_0_", resourceCulture);
            }
        }
        
        public static string StrArray {
            get {
                return ResourceManager.GetString("StrArray", resourceCulture);
            }
        }
        
        public static string StrArrayDimension {
            get {
                return ResourceManager.GetString("StrArrayDimension", resourceCulture);
            }
        }
        
        public static string StrArrayDimension_ {
            get {
                return ResourceManager.GetString("StrArrayDimension_", resourceCulture);
            }
        }
        
        public static string StrARRAYModifiedAlreadySpecified {
            get {
                return ResourceManager.GetString("StrARRAYModifiedAlreadySpecified", resourceCulture);
            }
        }
        
        public static string StrArraysAreNotSupportedBy_0_Binding {
            get {
                return ResourceManager.GetString("StrArraysAreNotSupportedBy_0_Binding", resourceCulture);
            }
        }
        
        public static string StrAscending {
            get {
                return ResourceManager.GetString("StrAscending", resourceCulture);
            }
        }
        
        public static string StrAskMeForEachItem {
            get {
                return ResourceManager.GetString("StrAskMeForEachItem", resourceCulture);
            }
        }
        
        public static string StrAskToCopySpyListsToWatchTool {
            get {
                return ResourceManager.GetString("StrAskToCopySpyListsToWatchTool", resourceCulture);
            }
        }
        
        public static string StrAStructure {
            get {
                return ResourceManager.GetString("StrAStructure", resourceCulture);
            }
        }
        
        public static string StrASubProgram {
            get {
                return ResourceManager.GetString("StrASubProgram", resourceCulture);
            }
        }
        
        public static string StrAttrib {
            get {
                return ResourceManager.GetString("StrAttrib", resourceCulture);
            }
        }
        
        public static string StrAUnion {
            get {
                return ResourceManager.GetString("StrAUnion", resourceCulture);
            }
        }
        
        public static string StrAuto_configure {
            get {
                return ResourceManager.GetString("StrAuto_configure", resourceCulture);
            }
        }
        
        public static string StrAutoRemoveFBDVars {
            get {
                return ResourceManager.GetString("StrAutoRemoveFBDVars", resourceCulture);
            }
        }
        
        public static string StrAutoRenameVars {
            get {
                return ResourceManager.GetString("StrAutoRenameVars", resourceCulture);
            }
        }
        
        public static string StrAutorun {
            get {
                return ResourceManager.GetString("StrAutorun", resourceCulture);
            }
        }
        
        public static string StrAutoStarVarDefinition {
            get {
                return ResourceManager.GetString("StrAutoStarVarDefinition", resourceCulture);
            }
        }
        
        public static string StrAutoTabInOnEnter {
            get {
                return ResourceManager.GetString("StrAutoTabInOnEnter", resourceCulture);
            }
        }
        
        public static string StrAutoUpperCaseKeywords {
            get {
                return ResourceManager.GetString("StrAutoUpperCaseKeywords", resourceCulture);
            }
        }
        
        public static string StrBaseLineIs_0_ {
            get {
                return ResourceManager.GetString("StrBaseLineIs_0_", resourceCulture);
            }
        }
        
        public static string StrBinding {
            get {
                return ResourceManager.GetString("StrBinding", resourceCulture);
            }
        }
        
        public static string StrBinding_ {
            get {
                return ResourceManager.GetString("StrBinding_", resourceCulture);
            }
        }
        
        public static string StrBinding___ {
            get {
                return ResourceManager.GetString("StrBinding___", resourceCulture);
            }
        }
        
        public static string StrBinding_0_AlreadyUsed {
            get {
                return ResourceManager.GetString("StrBinding_0_AlreadyUsed", resourceCulture);
            }
        }
        
        public static string StrBinding_0_IsInRangeOfTheAutoBindings {
            get {
                return ResourceManager.GetString("StrBinding_0_IsInRangeOfTheAutoBindings", resourceCulture);
            }
        }
        
        public static string StrBindingsOnLocalVariablesAreNotRecommended_ {
            get {
                return ResourceManager.GetString("StrBindingsOnLocalVariablesAreNotRecommended_", resourceCulture);
            }
        }
        
        public static string StrBitFields {
            get {
                return ResourceManager.GetString("StrBitFields", resourceCulture);
            }
        }
        
        public static string StrBlock {
            get {
                return ResourceManager.GetString("StrBlock", resourceCulture);
            }
        }
        
        public static string StrBookmarks {
            get {
                return ResourceManager.GetString("StrBookmarks", resourceCulture);
            }
        }
        
        public static string StrBreak {
            get {
                return ResourceManager.GetString("StrBreak", resourceCulture);
            }
        }
        
        public static string StrBreakpointsNotSupportedInLibraries {
            get {
                return ResourceManager.GetString("StrBreakpointsNotSupportedInLibraries", resourceCulture);
            }
        }
        
        public static string StrBreakpointsNotSupportedInReleaseBuilds {
            get {
                return ResourceManager.GetString("StrBreakpointsNotSupportedInReleaseBuilds", resourceCulture);
            }
        }
        
        public static string StrBrowse_ {
            get {
                return ResourceManager.GetString("StrBrowse_", resourceCulture);
            }
        }
        
        public static string StrBrowseForFileToImport {
            get {
                return ResourceManager.GetString("StrBrowseForFileToImport", resourceCulture);
            }
        }
        
        public static string StrCancelImport {
            get {
                return ResourceManager.GetString("StrCancelImport", resourceCulture);
            }
        }
        
        public static string StrCanNotAdd_0_ToFolder_1_ {
            get {
                return ResourceManager.GetString("StrCanNotAdd_0_ToFolder_1_", resourceCulture);
            }
        }
        
        public static string StrCanNotCreateFolder_0_ {
            get {
                return ResourceManager.GetString("StrCanNotCreateFolder_0_", resourceCulture);
            }
        }

        public static string StrCannotCreateVariable_s_ {
            get {
                return ResourceManager.GetString("StrCannotCreateVariable_s_", resourceCulture);
            }
        }
        
        public static string StrCanNotDeleteSystemFolder {
            get {
                return ResourceManager.GetString("StrCanNotDeleteSystemFolder", resourceCulture);
            }
        }
        
        public static string StrCanNotDeserializeMember_0_ {
            get {
                return ResourceManager.GetString("StrCanNotDeserializeMember_0_", resourceCulture);
            }
        }
        
        public static string StrCanNotEditValue {
            get {
                return ResourceManager.GetString("StrCanNotEditValue", resourceCulture);
            }
        }
        
        public static string StrCanNotEditValueLong {
            get {
                return ResourceManager.GetString("StrCanNotEditValueLong", resourceCulture);
            }
        }
        
        public static string StrCanNotRenameSystemFolder_ {
            get {
                return ResourceManager.GetString("StrCanNotRenameSystemFolder_", resourceCulture);
            }
        }
        
        public static string StrCanNotSerializeMember_0_ {
            get {
                return ResourceManager.GetString("StrCanNotSerializeMember_0_", resourceCulture);
            }
        }
        
        public static string StrCanNotSetIDWithoutAValidProject {
            get {
                return ResourceManager.GetString("StrCanNotSetIDWithoutAValidProject", resourceCulture);
            }
        }
        
        public static string StrCASEStatement {
            get {
                return ResourceManager.GetString("StrCASEStatement", resourceCulture);
            }
        }
        
        public static string StrCASEStatementDescription {
            get {
                return ResourceManager.GetString("StrCASEStatementDescription", resourceCulture);
            }
        }
        
        public static string StrCellComment {
            get {
                return ResourceManager.GetString("StrCellComment", resourceCulture);
            }
        }
        
        public static string StrCheckArrayBounds {
            get {
                return ResourceManager.GetString("StrCheckArrayBounds", resourceCulture);
            }
        }
        
        public static string StrCheckBindings {
            get {
                return ResourceManager.GetString("StrCheckBindings", resourceCulture);
            }
        }
        
        public static string StrCheckingForDuplicateBindingsIn_0_ {
            get {
                return ResourceManager.GetString("StrCheckingForDuplicateBindingsIn_0_", resourceCulture);
            }
        }
        
        public static string StrCheckingForUpdates_ {
            get {
                return ResourceManager.GetString("StrCheckingForUpdates_", resourceCulture);
            }
        }
        
        public static string StrCheckSFC {
            get {
                return ResourceManager.GetString("StrCheckSFC", resourceCulture);
            }
        }
        
        public static string StrChoose__ {
            get {
                return ResourceManager.GetString("StrChoose__", resourceCulture);
            }
        }
        
        public static string StrChr {
            get {
                return ResourceManager.GetString("StrChr", resourceCulture);
            }
        }
        
        public static string StrClass_ {
            get {
                return ResourceManager.GetString("StrClass_", resourceCulture);
            }
        }
        
        public static string StrClear {
            get {
                return ResourceManager.GetString("StrClear", resourceCulture);
            }
        }
        
        public static string StrClearBinding {
            get {
                return ResourceManager.GetString("StrClearBinding", resourceCulture);
            }
        }
        
        public static string StrClickForRuntimeInfo_ {
            get {
                return ResourceManager.GetString("StrClickForRuntimeInfo_", resourceCulture);
            }
        }
        
        public static string StrClickHere_ {
            get {
                return ResourceManager.GetString("StrClickHere_", resourceCulture);
            }
        }
        
        public static string StrClickHereToDefineIt {
            get {
                return ResourceManager.GetString("StrClickHereToDefineIt", resourceCulture);
            }
        }
        
        public static string StrClickToEdit {
            get {
                return ResourceManager.GetString("StrClickToEdit", resourceCulture);
            }
        }
        
        public static string StrClickToEditUpcase {
            get {
                return ResourceManager.GetString("StrClickToEditUpcase", resourceCulture);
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
        
        public static string StrClosingCommentBracketFoundWithoutAMatchingOpening {
            get {
                return ResourceManager.GetString("StrClosingCommentBracketFoundWithoutAMatchingOpening", resourceCulture);
            }
        }
        
        public static string StrCodeGeneration {
            get {
                return ResourceManager.GetString("StrCodeGeneration", resourceCulture);
            }
        }
        
        public static string StrCoil {
            get {
                return ResourceManager.GetString("StrCoil", resourceCulture);
            }
        }
        
        public static string StrColours {
            get {
                return ResourceManager.GetString("StrColours", resourceCulture);
            }
        }
        
        public static string StrColumn {
            get {
                return ResourceManager.GetString("StrColumn", resourceCulture);
            }
        }
        
        public static string StrColumn_0 {
            get {
                return ResourceManager.GetString("StrColumn_0", resourceCulture);
            }
        }
        
        public static string StrComboLine {
            get {
                return ResourceManager.GetString("StrComboLine", resourceCulture);
            }
        }
        
        public static string StrComment {
            get {
                return ResourceManager.GetString("StrComment", resourceCulture);
            }
        }
        
        public static string StrComment_ {
            get {
                return ResourceManager.GetString("StrComment_", resourceCulture);
            }
        }
        
        public static string StrCommentSelection {
            get {
                return ResourceManager.GetString("StrCommentSelection", resourceCulture);
            }
        }
        
        public static string StrCommentsNotAllowedInsideVariableDeclarationBody___ {
            get {
                return ResourceManager.GetString("StrCommentsNotAllowedInsideVariableDeclarationBody___", resourceCulture);
            }
        }
        
        public static string StrCommentWillBeIgnored {
            get {
                return ResourceManager.GetString("StrCommentWillBeIgnored", resourceCulture);
            }
        }

        public static string StrCompiled {
            get {
                return ResourceManager.GetString("StrCompiled", resourceCulture);
            }
        }
        
        public static string StrCompileErrorsOpenResultsWindow {
            get {
                return ResourceManager.GetString("StrCompileErrorsOpenResultsWindow", resourceCulture);
            }
        }
        
        public static string StrCompileMode {
            get {
                return ResourceManager.GetString("StrCompileMode", resourceCulture);
            }
        }
        
        public static string StrCompilerMessagesStrings {
            get {
                return ResourceManager.GetString("StrCompilerMessagesStrings", resourceCulture);
            }
        }
        
        public static string StrCompiling_0_ {
            get {
                return ResourceManager.GetString("StrCompiling_0_", resourceCulture);
            }
        }
        
        public static string StrCompilingBindings_ {
            get {
                return ResourceManager.GetString("StrCompilingBindings_", resourceCulture);
            }
        }
        
        public static string StrCompilingCode_ {
            get {
                return ResourceManager.GetString("StrCompilingCode_", resourceCulture);
            }
        }
        
        public static string StrConfiguration_ {
            get {
                return ResourceManager.GetString("StrConfiguration_", resourceCulture);
            }
        }
        
        public static string StrConfigurationDebug {
            get {
                return ResourceManager.GetString("StrConfigurationDebug", resourceCulture);
            }
        }
        
        public static string StrConfigurationNote {
            get {
                return ResourceManager.GetString("StrConfigurationNote", resourceCulture);
            }
        }
        
        public static string StrConfigurationRelease {
            get {
                return ResourceManager.GetString("StrConfigurationRelease", resourceCulture);
            }
        }
        
        public static string StrConfigurationWithThisNameAlreadyExists_ {
            get {
                return ResourceManager.GetString("StrConfigurationWithThisNameAlreadyExists_", resourceCulture);
            }
        }
        
        public static string StrConfigureDefaultValues {
            get {
                return ResourceManager.GetString("StrConfigureDefaultValues", resourceCulture);
            }
        }
        
        public static string StrConfirmPassword_ {
            get {
                return ResourceManager.GetString("StrConfirmPassword_", resourceCulture);
            }
        }
        
        public static string StrCONSTANTModifierAlreadySpecified {
            get {
                return ResourceManager.GetString("StrCONSTANTModifierAlreadySpecified", resourceCulture);
            }
        }
        
        public static string StrContact {
            get {
                return ResourceManager.GetString("StrContact", resourceCulture);
            }
        }
        
        public static string StrContacts {
            get {
                return ResourceManager.GetString("StrContacts", resourceCulture);
            }
        }
        
        public static string StrContent_ {
            get {
                return ResourceManager.GetString("StrContent_", resourceCulture);
            }
        }
        
        public static string StrContinueWithoutConvertingDetails {
            get {
                return ResourceManager.GetString("StrContinueWithoutConvertingDetails", resourceCulture);
            }
        }
        
        public static string StrControllerRefusedOn_lineChange_ {
            get {
                return ResourceManager.GetString("StrControllerRefusedOn_lineChange_", resourceCulture);
            }
        }
        
        public static string StrControllerRefusedOn_lineChangeCommand_0_ {
            get {
                return ResourceManager.GetString("StrControllerRefusedOn_lineChangeCommand_0_", resourceCulture);
            }
        }
        
        public static string StrControllerRejectedNewImageForLoading_0_ {
            get {
                return ResourceManager.GetString("StrControllerRejectedNewImageForLoading_0_", resourceCulture);
            }
        }
        
        public static string StrControllerTimestamp {
            get {
                return ResourceManager.GetString("StrControllerTimestamp", resourceCulture);
            }
        }
        
        public static string StrControllerVersion {
            get {
                return ResourceManager.GetString("StrControllerVersion", resourceCulture);
            }
        }
        
        public static string StrConvergence {
            get {
                return ResourceManager.GetString("StrConvergence", resourceCulture);
            }
        }
        
        public static string StrConvertLibrary {
            get {
                return ResourceManager.GetString("StrConvertLibrary", resourceCulture);
            }
        }
        
        public static string StrConvertProgram {
            get {
                return ResourceManager.GetString("StrConvertProgram", resourceCulture);
            }
        }
        
        public static string StrConvertSpyListDetails {
            get {
                return ResourceManager.GetString("StrConvertSpyListDetails", resourceCulture);
            }
        }
        
        public static string StrConvertTo {
            get {
                return ResourceManager.GetString("StrConvertTo", resourceCulture);
            }
        }
        
        public static string StrConvertToNewLadderFormat_ {
            get {
                return ResourceManager.GetString("StrConvertToNewLadderFormat_", resourceCulture);
            }
        }
        
        public static string StrCopyAndDeleteDetails {
            get {
                return ResourceManager.GetString("StrCopyAndDeleteDetails", resourceCulture);
            }
        }
        
        public static string StrCopyToClipboard {
            get {
                return ResourceManager.GetString("StrCopyToClipboard", resourceCulture);
            }
        }
        
        public static string StrCorner {
            get {
                return ResourceManager.GetString("StrCorner", resourceCulture);
            }
        }
        
        public static string StrCreateNewConfigurationFromCurrent {
            get {
                return ResourceManager.GetString("StrCreateNewConfigurationFromCurrent", resourceCulture);
            }
        }
        
        public static string StrCreatePackageFromTask {
            get {
                return ResourceManager.GetString("StrCreatePackageFromTask", resourceCulture);
            }
        }
        
        public static string StrCreateVarAuto {
            get {
                return ResourceManager.GetString("StrCreateVarAuto", resourceCulture);
            }
        }
        
        public static string StrCreatingDebugVariableEntriesFor_0_ {
            get {
                return ResourceManager.GetString("StrCreatingDebugVariableEntriesFor_0_", resourceCulture);
            }
        }
        
        public static string StrCreatingType_0_ {
            get {
                return ResourceManager.GetString("StrCreatingType_0_", resourceCulture);
            }
        }
        
        public static string StrCreatingTypes_0_1_ {
            get {
                return ResourceManager.GetString("StrCreatingTypes_0_1_", resourceCulture);
            }
        }
        
        public static string StrCreatingVariable_0_ {
            get {
                return ResourceManager.GetString("StrCreatingVariable_0_", resourceCulture);
            }
        }
        
        public static string StrCreatingVariables_0_1_ {
            get {
                return ResourceManager.GetString("StrCreatingVariables_0_1_", resourceCulture);
            }
        }
        
        public static string StrCtrlSpaceToShowAutoComplete {
            get {
                return ResourceManager.GetString("StrCtrlSpaceToShowAutoComplete", resourceCulture);
            }
        }
        
        public static string StrCycleTime {
            get {
                return ResourceManager.GetString("StrCycleTime", resourceCulture);
            }
        }
        
        public static string StrCycleTimeNote {
            get {
                return ResourceManager.GetString("StrCycleTimeNote", resourceCulture);
            }
        }
        
        public static string StrCycleTimeSetting {
            get {
                return ResourceManager.GetString("StrCycleTimeSetting", resourceCulture);
            }
        }
        
        public static string StrCycleTimeShouldBeGreaterThan0 {
            get {
                return ResourceManager.GetString("StrCycleTimeShouldBeGreaterThan0", resourceCulture);
            }
        }
        
        public static string StrCycleTimeWarning {
            get {
                return ResourceManager.GetString("StrCycleTimeWarning", resourceCulture);
            }
        }
        
        public static string StrCycleTiming_ {
            get {
                return ResourceManager.GetString("StrCycleTiming_", resourceCulture);
            }
        }
        
        public static string StrDataIn {
            get {
                return ResourceManager.GetString("StrDataIn", resourceCulture);
            }
        }
        
        public static string StrDataIntegrityCheckFailed_ {
            get {
                return ResourceManager.GetString("StrDataIntegrityCheckFailed_", resourceCulture);
            }
        }
        
        public static string StrDataOut {
            get {
                return ResourceManager.GetString("StrDataOut", resourceCulture);
            }
        }
        
        public static string StrDataTypes {
            get {
                return ResourceManager.GetString("StrDataTypes", resourceCulture);
            }
        }
        
        public static string StrDeclareAndInsert {
            get {
                return ResourceManager.GetString("StrDeclareAndInsert", resourceCulture);
            }
        }
        
        public static string StrDefaultFBDBlockSize {
            get {
                return ResourceManager.GetString("StrDefaultFBDBlockSize", resourceCulture);
            }
        }
        
        public static string StrDefaultNumberOfVariablesHasNotBeenConfiguredYet___ {
            get {
                return ResourceManager.GetString("StrDefaultNumberOfVariablesHasNotBeenConfiguredYet___", resourceCulture);
            }
        }
        
        public static string StrDefineRange {
            get {
                return ResourceManager.GetString("StrDefineRange", resourceCulture);
            }
        }
        
        public static string StrDelete {
            get {
                return ResourceManager.GetString("StrDelete", resourceCulture);
            }
        }
        
        public static string StrDelete_0_ {
            get {
                return ResourceManager.GetString("StrDelete_0_", resourceCulture);
            }
        }
        
        public static string StrDeleteColumnWarning {
            get {
                return ResourceManager.GetString("StrDeleteColumnWarning", resourceCulture);
            }
        }
        
        public static string StrDeleteConfiguration {
            get {
                return ResourceManager.GetString("StrDeleteConfiguration", resourceCulture);
            }
        }
        
        public static string StrDeleteCurrentConfiguration {
            get {
                return ResourceManager.GetString("StrDeleteCurrentConfiguration", resourceCulture);
            }
        }
        
        public static string StrDeleteFunction {
            get {
                return ResourceManager.GetString("StrDeleteFunction", resourceCulture);
            }
        }
        
        public static string StrDeleteStructure {
            get {
                return ResourceManager.GetString("StrDeleteStructure", resourceCulture);
            }
        }
        
        public static string StrDeleteTask {
            get {
                return ResourceManager.GetString("StrDeleteTask", resourceCulture);
            }
        }
        
        public static string StrDeletingType_0_ {
            get {
                return ResourceManager.GetString("StrDeletingType_0_", resourceCulture);
            }
        }
        
        public static string StrDeletingTypes_0_1_ {
            get {
                return ResourceManager.GetString("StrDeletingTypes_0_1_", resourceCulture);
            }
        }
        
        public static string StrDeletingVariable_0_ {
            get {
                return ResourceManager.GetString("StrDeletingVariable_0_", resourceCulture);
            }
        }
        
        public static string StrDeletingVariables_0_1_ {
            get {
                return ResourceManager.GetString("StrDeletingVariables_0_1_", resourceCulture);
            }
        }
        
        public static string StrDelimiterCannotBeEmpty {
            get {
                return ResourceManager.GetString("StrDelimiterCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string StrDescending {
            get {
                return ResourceManager.GetString("StrDescending", resourceCulture);
            }
        }
        
        public static string StrDescription {
            get {
                return ResourceManager.GetString("StrDescription", resourceCulture);
            }
        }
        
        public static string StrDescription_ {
            get {
                return ResourceManager.GetString("StrDescription_", resourceCulture);
            }
        }
        
        public static string StrDestinationFile_ {
            get {
                return ResourceManager.GetString("StrDestinationFile_", resourceCulture);
            }
        }
        
        public static string StrDetectNewVariable {
            get {
                return ResourceManager.GetString("StrDetectNewVariable", resourceCulture);
            }
        }
        
        public static string StrDeviceType {
            get {
                return ResourceManager.GetString("StrDeviceType", resourceCulture);
            }
        }
        
        public static string StrDim {
            get {
                return ResourceManager.GetString("StrDim", resourceCulture);
            }
        }
        
        public static string StrDisableAutorunOnThisTask_ {
            get {
                return ResourceManager.GetString("StrDisableAutorunOnThisTask_", resourceCulture);
            }
        }
        
        public static string StrDisplayBindings {
            get {
                return ResourceManager.GetString("StrDisplayBindings", resourceCulture);
            }
        }
        
        public static string StrDivergence {
            get {
                return ResourceManager.GetString("StrDivergence", resourceCulture);
            }
        }
        
        public static string StrDoNotSuggestUpdate {
            get {
                return ResourceManager.GetString("StrDoNotSuggestUpdate", resourceCulture);
            }
        }
        
        public static string StrDoNotSuggestUpdate___ForFirmware_0_OrLower {
            get {
                return ResourceManager.GetString("StrDoNotSuggestUpdate___ForFirmware_0_OrLower", resourceCulture);
            }
        }
        
        public static string StrDoNotSuggestUpdateDetails {
            get {
                return ResourceManager.GetString("StrDoNotSuggestUpdateDetails", resourceCulture);
            }
        }
        
        public static string StrDoNotSuggestUpdateForThatVersionOfTheFirmware {
            get {
                return ResourceManager.GetString("StrDoNotSuggestUpdateForThatVersionOfTheFirmware", resourceCulture);
            }
        }
        
        public static string StrDoNotUpdateNow {
            get {
                return ResourceManager.GetString("StrDoNotUpdateNow", resourceCulture);
            }
        }
        
        public static string StrDouble_clickToOpenTaskManagement {
            get {
                return ResourceManager.GetString("StrDouble_clickToOpenTaskManagement", resourceCulture);
            }
        }
        
        public static string StrDoubleClickToEdit {
            get {
                return ResourceManager.GetString("StrDoubleClickToEdit", resourceCulture);
            }
        }
        
        public static string StrDoubleCoil {
            get {
                return ResourceManager.GetString("StrDoubleCoil", resourceCulture);
            }
        }
        
        public static string StrDownloadAndInstallLater {
            get {
                return ResourceManager.GetString("StrDownloadAndInstallLater", resourceCulture);
            }
        }
    }
}
