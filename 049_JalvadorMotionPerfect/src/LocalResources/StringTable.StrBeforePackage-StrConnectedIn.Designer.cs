#pragma warning disable 1591

namespace Jalvador.MotionPerfect.LocalResources {
        
        
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringTable {
        
        public static string StrBeforePackage_0_Update {
            get {
                return ResourceManager.GetString("StrBeforePackage_0_Update", resourceCulture);
            }
        }
        public static string StrBeforePackagesUpdate {
            get {
                return ResourceManager.GetString("StrBeforePackagesUpdate", resourceCulture);
            }
        }
        public static string StrBeforeSync {
            get {
                return ResourceManager.GetString("StrBeforeSync", resourceCulture);
            }
        }
        public static string StrBeforeUpgradeFromMPv_0_1_ {
            get {
                return ResourceManager.GetString("StrBeforeUpgradeFromMPv_0_1_", resourceCulture);
            }
        }
        public static string StrBeginFTPTransfer_ {
            get {
                return ResourceManager.GetString("StrBeginFTPTransfer_", resourceCulture);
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
        public static string StrBit {
            get {
                return ResourceManager.GetString("StrBit", resourceCulture);
            }
        }
        public static string StrBitField {
            get {
                return ResourceManager.GetString("StrBitField", resourceCulture);
            }
        }
        public static string StrBlockNotInitializedOrAlreadyReset {
            get {
                return ResourceManager.GetString("StrBlockNotInitializedOrAlreadyReset", resourceCulture);
            }
        }
        public static string StrBoardNumber {
            get {
                return ResourceManager.GetString("StrBoardNumber", resourceCulture);
            }
        }
        public static string StrBootSequenceDetected_WaitingToComplete___ {
            get {
                return ResourceManager.GetString("StrBootSequenceDetected_WaitingToComplete___", resourceCulture);
            }
        }
        public static string StrBootSequenceIsTakingTooMuchTime_GivingUp___ {
            get {
                return ResourceManager.GetString("StrBootSequenceIsTakingTooMuchTime_GivingUp___", resourceCulture);
            }
        }
        public static string StrBreakConnection {
            get {
                return ResourceManager.GetString("StrBreakConnection", resourceCulture);
            }
        }
        public static string StrBreakOFF {
            get {
                return ResourceManager.GetString("StrBreakOFF", resourceCulture);
            }
        }
        public static string StrBreakON {
            get {
                return ResourceManager.GetString("StrBreakON", resourceCulture);
            }
        }
        public static string StrBreakpointsManager {
            get {
                return ResourceManager.GetString("StrBreakpointsManager", resourceCulture);
            }
        }
        public static string StrBrowse {
            get {
                return ResourceManager.GetString("StrBrowse", resourceCulture);
            }
        }
        public static string StrBrowseForAProjectToSynchronize {
            get {
                return ResourceManager.GetString("StrBrowseForAProjectToSynchronize", resourceCulture);
            }
        }
        public static string StrBufferOverrunDescription {
            get {
                return ResourceManager.GetString("StrBufferOverrunDescription", resourceCulture);
            }
        }
        public static string StrBufferOverrunOnChannel9 {
            get {
                return ResourceManager.GetString("StrBufferOverrunOnChannel9", resourceCulture);
            }
        }
        public static string StrBufferOverrunTitle {
            get {
                return ResourceManager.GetString("StrBufferOverrunTitle", resourceCulture);
            }
        }
        public static string StrBuiltOn_ {
            get {
                return ResourceManager.GetString("StrBuiltOn_", resourceCulture);
            }
        }
        public static string StrButton {
            get {
                return ResourceManager.GetString("StrButton", resourceCulture);
            }
        }
        public static string StrButtonList {
            get {
                return ResourceManager.GetString("StrButtonList", resourceCulture);
            }
        }
        public static string StrCacheStaticControllerDataLocally {
            get {
                return ResourceManager.GetString("StrCacheStaticControllerDataLocally", resourceCulture);
            }
        }
        public static string StrCacheTOKENTABLEResponseLocally {
            get {
                return ResourceManager.GetString("StrCacheTOKENTABLEResponseLocally", resourceCulture);
            }
        }
        public static string StrCallStack {
            get {
                return ResourceManager.GetString("StrCallStack", resourceCulture);
            }
        }
        public static string StrCancelAndDeleteItemDetails {
            get {
                return ResourceManager.GetString("StrCancelAndDeleteItemDetails", resourceCulture);
            }
        }
        public static string StrCancelConnection {
            get {
                return ResourceManager.GetString("StrCancelConnection", resourceCulture);
            }
        }
        public static string StrCancelExport {
            get {
                return ResourceManager.GetString("StrCancelExport", resourceCulture);
            }
        }
        public static string StrCancelProjectLoading {
            get {
                return ResourceManager.GetString("StrCancelProjectLoading", resourceCulture);
            }
        }
        public static string StrCancelProjectSynchronization {
            get {
                return ResourceManager.GetString("StrCancelProjectSynchronization", resourceCulture);
            }
        }
        public static string StrCancelReconnecting {
            get {
                return ResourceManager.GetString("StrCancelReconnecting", resourceCulture);
            }
        }
        public static string StrCancelSynchronization {
            get {
                return ResourceManager.GetString("StrCancelSynchronization", resourceCulture);
            }
        }
        public static string StrCANIOConfiguration {
            get {
                return ResourceManager.GetString("StrCANIOConfiguration", resourceCulture);
            }
        }
        public static string StrCanNotAddPackageToProject {
            get {
                return ResourceManager.GetString("StrCanNotAddPackageToProject", resourceCulture);
            }
        }
        public static string StrCanNotAddSameVersion_0_OfPlugin_1 {
            get {
                return ResourceManager.GetString("StrCanNotAddSameVersion_0_OfPlugin_1", resourceCulture);
            }
        }
        public static string StrCannotBuildItemFilePathWithoutAValidProject {
            get {
                return ResourceManager.GetString("StrCannotBuildItemFilePathWithoutAValidProject", resourceCulture);
            }
        }
        public static string StrCannotCompileIEC61131ProgramsWhenNotInSyncMode_ {
            get {
                return ResourceManager.GetString("StrCannotCompileIEC61131ProgramsWhenNotInSyncMode_", resourceCulture);
            }
        }
        public static string StrCannotConnectInSyncModeWhenControllerIsLocked {
            get {
                return ResourceManager.GetString("StrCannotConnectInSyncModeWhenControllerIsLocked", resourceCulture);
            }
        }
        public static string StrCannotCopyFolderContent {
            get {
                return ResourceManager.GetString("StrCannotCopyFolderContent", resourceCulture);
            }
        }
        public static string StrCanNotCopyProgramToPackage {
            get {
                return ResourceManager.GetString("StrCanNotCopyProgramToPackage", resourceCulture);
            }
        }
        public static string StrCanNotCreateANewLibrary {
            get {
                return ResourceManager.GetString("StrCanNotCreateANewLibrary", resourceCulture);
            }
        }
        public static string StrCanNotCreateANewProgram {
            get {
                return ResourceManager.GetString("StrCanNotCreateANewProgram", resourceCulture);
            }
        }
        public static string StrCannotCreateBackup_0_ {
            get {
                return ResourceManager.GetString("StrCannotCreateBackup_0_", resourceCulture);
            }
        }
        public static string StrCanNotCreateFolderHere {
            get {
                return ResourceManager.GetString("StrCanNotCreateFolderHere", resourceCulture);
            }
        }
        public static string StrCannotCreateProjectItemOfType_0_ {
            get {
                return ResourceManager.GetString("StrCannotCreateProjectItemOfType_0_", resourceCulture);
            }
        }
        public static string StrCannotCreateProjectItemOfType_0_WithName_1_ {
            get {
                return ResourceManager.GetString("StrCannotCreateProjectItemOfType_0_WithName_1_", resourceCulture);
            }
        }
        public static string StrCannotCreateVariable_s_ {
            get {
                return ResourceManager.GetString("StrCannotCreateVariable_s_", resourceCulture);
            }
        }
        public static string StrCannotDelete_0 {
            get {
                return ResourceManager.GetString("StrCannotDelete_0", resourceCulture);
            }
        }
        public static string StrCannotDelete_0_1_ {
            get {
                return ResourceManager.GetString("StrCannotDelete_0_1_", resourceCulture);
            }
        }
        public static string StrCannotDeleteIncludedProgram {
            get {
                return ResourceManager.GetString("StrCannotDeleteIncludedProgram", resourceCulture);
            }
        }
        public static string StrCanNotDeletePackageProgram {
            get {
                return ResourceManager.GetString("StrCanNotDeletePackageProgram", resourceCulture);
            }
        }
        public static string StrCannotDeleteRunningProgram {
            get {
                return ResourceManager.GetString("StrCannotDeleteRunningProgram", resourceCulture);
            }
        }
        public static string StrCannotEnableShowValuesInText_ {
            get {
                return ResourceManager.GetString("StrCannotEnableShowValuesInText_", resourceCulture);
            }
        }
        public static string StrCanNotEncryptAProgramWhichIsPartOfAPackage {
            get {
                return ResourceManager.GetString("StrCanNotEncryptAProgramWhichIsPartOfAPackage", resourceCulture);
            }
        }
        public static string StrCannotFormatProgram_0_Text_1_ {
            get {
                return ResourceManager.GetString("StrCannotFormatProgram_0_Text_1_", resourceCulture);
            }
        }
        public static string StrCannotLoad_0_DueTo_1_ {
            get {
                return ResourceManager.GetString("StrCannotLoad_0_DueTo_1_", resourceCulture);
            }
        }
        public static string StrCannotLoad_0_DueTo_1_ItemDataIsProbablyCorrupted {
            get {
                return ResourceManager.GetString("StrCannotLoad_0_DueTo_1_ItemDataIsProbablyCorrupted", resourceCulture);
            }
        }
        public static string StrCannotLoad0 {
            get {
                return ResourceManager.GetString("StrCannotLoad0", resourceCulture);
            }
        }
        public static string StrCannotLoadABackupLoadCorrespondingProjectFirst {
            get {
                return ResourceManager.GetString("StrCannotLoadABackupLoadCorrespondingProjectFirst", resourceCulture);
            }
        }
        public static string StrCanNotLoadBackupDirectly {
            get {
                return ResourceManager.GetString("StrCanNotLoadBackupDirectly", resourceCulture);
            }
        }
        public static string StrCanNotLoadEncryptedItemWithoutSerialNumber {
            get {
                return ResourceManager.GetString("StrCanNotLoadEncryptedItemWithoutSerialNumber", resourceCulture);
            }
        }
        public static string StrCanNotLoadNonPrintableCharacter {
            get {
                return ResourceManager.GetString("StrCanNotLoadNonPrintableCharacter", resourceCulture);
            }
        }
        public static string StrCannotMatchScopeKeywordInProgram_0_Error_1_ {
            get {
                return ResourceManager.GetString("StrCannotMatchScopeKeywordInProgram_0_Error_1_", resourceCulture);
            }
        }
        public static string StrCannotPutremoveCommentInProgram_0_Text_1_ {
            get {
                return ResourceManager.GetString("StrCannotPutremoveCommentInProgram_0_Text_1_", resourceCulture);
            }
        }
        public static string StrCannotRename_0 {
            get {
                return ResourceManager.GetString("StrCannotRename_0", resourceCulture);
            }
        }
        public static string StrCannotRenameAItemThatDoesNotBelongToTheController {
            get {
                return ResourceManager.GetString("StrCannotRenameAItemThatDoesNotBelongToTheController", resourceCulture);
            }
        }
        public static string StrCannotRenameIncludedProgram {
            get {
                return ResourceManager.GetString("StrCannotRenameIncludedProgram", resourceCulture);
            }
        }
        public static string StrCanNotRenamePackageProgram {
            get {
                return ResourceManager.GetString("StrCanNotRenamePackageProgram", resourceCulture);
            }
        }
        public static string StrCannotRenameRunningProgram {
            get {
                return ResourceManager.GetString("StrCannotRenameRunningProgram", resourceCulture);
            }
        }
        public static string StrCannotRun_0_ {
            get {
                return ResourceManager.GetString("StrCannotRun_0_", resourceCulture);
            }
        }
        public static string StrCanNotRunTheProjectKeyGenerationWizard {
            get {
                return ResourceManager.GetString("StrCanNotRunTheProjectKeyGenerationWizard", resourceCulture);
            }
        }
        public static string StrCanNotRunTheProjectKeyWizard {
            get {
                return ResourceManager.GetString("StrCanNotRunTheProjectKeyWizard", resourceCulture);
            }
        }
        public static string StrCannotSaveBackupContent {
            get {
                return ResourceManager.GetString("StrCannotSaveBackupContent", resourceCulture);
            }
        }
        public static string StrCannotSetControllerKey {
            get {
                return ResourceManager.GetString("StrCannotSetControllerKey", resourceCulture);
            }
        }
        public static string StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController {
            get {
                return ResourceManager.GetString("StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController", resourceCulture);
            }
        }
        public static string StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController_0_ {
            get {
                return ResourceManager.GetString("StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController_0_", resourceCulture);
            }
        }
        public static string StrCategories_ {
            get {
                return ResourceManager.GetString("StrCategories_", resourceCulture);
            }
        }
        public static string StrChange {
            get {
                return ResourceManager.GetString("StrChange", resourceCulture);
            }
        }
        public static string StrChange_ {
            get {
                return ResourceManager.GetString("StrChange_", resourceCulture);
            }
        }
        public static string StrChange___ {
            get {
                return ResourceManager.GetString("StrChange___", resourceCulture);
            }
        }
        public static string StrChange_project {
            get {
                return ResourceManager.GetString("StrChange_project", resourceCulture);
            }
        }
        public static string StrChangedSpacing {
            get {
                return ResourceManager.GetString("StrChangedSpacing", resourceCulture);
            }
        }
        public static string StrChangedTo {
            get {
                return ResourceManager.GetString("StrChangedTo", resourceCulture);
            }
        }
        public static string StrChangeFile___ {
            get {
                return ResourceManager.GetString("StrChangeFile___", resourceCulture);
            }
        }
        public static string StrChangeGroupName {
            get {
                return ResourceManager.GetString("StrChangeGroupName", resourceCulture);
            }
        }
        public static string StrChangeName {
            get {
                return ResourceManager.GetString("StrChangeName", resourceCulture);
            }
        }
        public static string StrChangeNameToAvoidNameClash {
            get {
                return ResourceManager.GetString("StrChangeNameToAvoidNameClash", resourceCulture);
            }
        }
        public static string StrChangesByController {
            get {
                return ResourceManager.GetString("StrChangesByController", resourceCulture);
            }
        }
        public static string StrChangeStartupBehaviour_ {
            get {
                return ResourceManager.GetString("StrChangeStartupBehaviour_", resourceCulture);
            }
        }
        public static string StrChangesToSomeOfTheSettingsWillTakeEffectAfterSoftwareIsRestarted_ {
            get {
                return ResourceManager.GetString("StrChangesToSomeOfTheSettingsWillTakeEffectAfterSoftwareIsRestarted_", resourceCulture);
            }
        }
        public static string StrChangesWillTakeEffectAfterTheSoftwareIsRestarted {
            get {
                return ResourceManager.GetString("StrChangesWillTakeEffectAfterTheSoftwareIsRestarted", resourceCulture);
            }
        }
        public static string StrChangesWillTakeEffectAfterTheSoftwareIsRestarted___Language {
            get {
                return ResourceManager.GetString("StrChangesWillTakeEffectAfterTheSoftwareIsRestarted___Language", resourceCulture);
            }
        }
        public static string StrChangesWillTakeEffectAfterTheSoftwareIsRestartedShort {
            get {
                return ResourceManager.GetString("StrChangesWillTakeEffectAfterTheSoftwareIsRestartedShort", resourceCulture);
            }
        }
        public static string StrChangeTheGroup {
            get {
                return ResourceManager.GetString("StrChangeTheGroup", resourceCulture);
            }
        }
        public static string StrChangeTheGroupDetails {
            get {
                return ResourceManager.GetString("StrChangeTheGroupDetails", resourceCulture);
            }
        }
        public static string StrChangeTo {
            get {
                return ResourceManager.GetString("StrChangeTo", resourceCulture);
            }
        }
        public static string StrChangeToDefault {
            get {
                return ResourceManager.GetString("StrChangeToDefault", resourceCulture);
            }
        }
        public static string StrChangeTypesOfVariablesAndTypeMembersThatDependOnThisDataTypeToBOOL_ {
            get {
                return ResourceManager.GetString("StrChangeTypesOfVariablesAndTypeMembersThatDependOnThisDataTypeToBOOL_", resourceCulture);
            }
        }
        public static string StrChangeTypesToBOOL {
            get {
                return ResourceManager.GetString("StrChangeTypesToBOOL", resourceCulture);
            }
        }
        public static string StrChangingParameterValueOfInactiveAxisWillMakeItActive {
            get {
                return ResourceManager.GetString("StrChangingParameterValueOfInactiveAxisWillMakeItActive", resourceCulture);
            }
        }
        public static string StrChannel0 {
            get {
                return ResourceManager.GetString("StrChannel0", resourceCulture);
            }
        }
        public static string StrChannel5 {
            get {
                return ResourceManager.GetString("StrChannel5", resourceCulture);
            }
        }
        public static string StrChannel6 {
            get {
                return ResourceManager.GetString("StrChannel6", resourceCulture);
            }
        }
        public static string StrChannel7 {
            get {
                return ResourceManager.GetString("StrChannel7", resourceCulture);
            }
        }
        public static string StrCheckForUpdates {
            get {
                return ResourceManager.GetString("StrCheckForUpdates", resourceCulture);
            }
        }
        public static string StrCheckIfThereAreNewerInstalledVersionsOfPackagesInCurrentProject {
            get {
                return ResourceManager.GetString("StrCheckIfThereAreNewerInstalledVersionsOfPackagesInCurrentProject", resourceCulture);
            }
        }
        public static string StrCheckIfThereIsANewerInstalledVersionOfThisPackage {
            get {
                return ResourceManager.GetString("StrCheckIfThereIsANewerInstalledVersionOfThisPackage", resourceCulture);
            }
        }
        public static string StrCheckingForOnlineUpdates_ {
            get {
                return ResourceManager.GetString("StrCheckingForOnlineUpdates_", resourceCulture);
            }
        }
        public static string StrCheckingForUpdates_ {
            get {
                return ResourceManager.GetString("StrCheckingForUpdates_", resourceCulture);
            }
        }
        public static string StrCheckingSolutionHistoryFailed {
            get {
                return ResourceManager.GetString("StrCheckingSolutionHistoryFailed", resourceCulture);
            }
        }
        public static string StrCheckProgramActions {
            get {
                return ResourceManager.GetString("StrCheckProgramActions", resourceCulture);
            }
        }
        public static string StrCheckProgramsToEncrypt {
            get {
                return ResourceManager.GetString("StrCheckProgramsToEncrypt", resourceCulture);
            }
        }
        public static string StrCheckProgramsToInclude {
            get {
                return ResourceManager.GetString("StrCheckProgramsToInclude", resourceCulture);
            }
        }
        public static string StrCheckReportMessage {
            get {
                return ResourceManager.GetString("StrCheckReportMessage", resourceCulture);
            }
        }
        public static string StrChineseSimplifiedEnglish {
            get {
                return ResourceManager.GetString("StrChineseSimplifiedEnglish", resourceCulture);
            }
        }
        public static string StrChineseSimplifiedNative {
            get {
                return ResourceManager.GetString("StrChineseSimplifiedNative", resourceCulture);
            }
        }
        public static string StrChineseTraditionalEnglish {
            get {
                return ResourceManager.GetString("StrChineseTraditionalEnglish", resourceCulture);
            }
        }
        public static string StrChineseTraditionalNative {
            get {
                return ResourceManager.GetString("StrChineseTraditionalNative", resourceCulture);
            }
        }
        public static string StrChooseFile {
            get {
                return ResourceManager.GetString("StrChooseFile", resourceCulture);
            }
        }
        public static string StrChooseFileDescription {
            get {
                return ResourceManager.GetString("StrChooseFileDescription", resourceCulture);
            }
        }
        public static string StrChooseHowValidationKeysShouldBeGenerated {
            get {
                return ResourceManager.GetString("StrChooseHowValidationKeysShouldBeGenerated", resourceCulture);
            }
        }
        public static string StrChoosePasswordType {
            get {
                return ResourceManager.GetString("StrChoosePasswordType", resourceCulture);
            }
        }
        public static string StrChooseWhereToStoreControllerFiles {
            get {
                return ResourceManager.GetString("StrChooseWhereToStoreControllerFiles", resourceCulture);
            }
        }
        public static string StrChr {
            get {
                return ResourceManager.GetString("StrChr", resourceCulture);
            }
        }
        public static string StrClean_Up {
            get {
                return ResourceManager.GetString("StrClean_Up", resourceCulture);
            }
        }
        public static string StrCleanCachedData {
            get {
                return ResourceManager.GetString("StrCleanCachedData", resourceCulture);
            }
        }
        public static string StrCleanDirectoryRecommended {
            get {
                return ResourceManager.GetString("StrCleanDirectoryRecommended", resourceCulture);
            }
        }
        public static string StrCleaningUpTemporaryFiles {
            get {
                return ResourceManager.GetString("StrCleaningUpTemporaryFiles", resourceCulture);
            }
        }
        public static string StrCleanUpCompleted {
            get {
                return ResourceManager.GetString("StrCleanUpCompleted", resourceCulture);
            }
        }
        public static string StrCleanUpProjectFolderDetails {
            get {
                return ResourceManager.GetString("StrCleanUpProjectFolderDetails", resourceCulture);
            }
        }
        public static string StrCleanUpSucceeded_0 {
            get {
                return ResourceManager.GetString("StrCleanUpSucceeded_0", resourceCulture);
            }
        }
        public static string StrCleanUpSucceeded_0_Failed_1 {
            get {
                return ResourceManager.GetString("StrCleanUpSucceeded_0_Failed_1", resourceCulture);
            }
        }
        public static string StrCleanUpTempFolder {
            get {
                return ResourceManager.GetString("StrCleanUpTempFolder", resourceCulture);
            }
        }
        public static string StrClearAll {
            get {
                return ResourceManager.GetString("StrClearAll", resourceCulture);
            }
        }
        public static string StrClearError {
            get {
                return ResourceManager.GetString("StrClearError", resourceCulture);
            }
        }
        public static string StrClearExisting {
            get {
                return ResourceManager.GetString("StrClearExisting", resourceCulture);
            }
        }
        public static string StrClearExistingEthetnetSettingsInX {
            get {
                return ResourceManager.GetString("StrClearExistingEthetnetSettingsInX", resourceCulture);
            }
        }
        public static string StrClearingProgram_0_ {
            get {
                return ResourceManager.GetString("StrClearingProgram_0_", resourceCulture);
            }
        }
        public static string StrClickOnAvailableVersionsOrUpdateActionsColumnToSelectAParticularVersionOrChangeTheUpdateAction {
            get {
                return ResourceManager.GetString("StrClickOnAvailableVersionsOrUpdateActionsColumnToSelectAParticularVersionOrChangeTheUpdateAction", resourceCulture);
            }
        }
        public static string StrClickToChangeConnection {
            get {
                return ResourceManager.GetString("StrClickToChangeConnection", resourceCulture);
            }
        }
        public static string StrClickToDefineConnection {
            get {
                return ResourceManager.GetString("StrClickToDefineConnection", resourceCulture);
            }
        }
        public static string StrClickToDownload {
            get {
                return ResourceManager.GetString("StrClickToDownload", resourceCulture);
            }
        }
        public static string StrClickToEdit {
            get {
                return ResourceManager.GetString("StrClickToEdit", resourceCulture);
            }
        }
        public static string StrClickToEdit_ {
            get {
                return ResourceManager.GetString("StrClickToEdit_", resourceCulture);
            }
        }
        public static string StrClickToSetUpBinding {
            get {
                return ResourceManager.GetString("StrClickToSetUpBinding", resourceCulture);
            }
        }
        public static string StrCloggedTempFolder {
            get {
                return ResourceManager.GetString("StrCloggedTempFolder", resourceCulture);
            }
        }
        public static string StrClose {
            get {
                return ResourceManager.GetString("StrClose", resourceCulture);
            }
        }
        public static string StrClose_ {
            get {
                return ResourceManager.GetString("StrClose_", resourceCulture);
            }
        }
        public static string StrCloseAllDocuments {
            get {
                return ResourceManager.GetString("StrCloseAllDocuments", resourceCulture);
            }
        }
        public static string StrCloseAndUpdateLater {
            get {
                return ResourceManager.GetString("StrCloseAndUpdateLater", resourceCulture);
            }
        }
        public static string StrCloseThisDialog {
            get {
                return ResourceManager.GetString("StrCloseThisDialog", resourceCulture);
            }
        }
        public static string StrCloseThisDialogAndStayDisconnected {
            get {
                return ResourceManager.GetString("StrCloseThisDialogAndStayDisconnected", resourceCulture);
            }
        }
        public static string StrCloseWindow {
            get {
                return ResourceManager.GetString("StrCloseWindow", resourceCulture);
            }
        }
        public static string StrCode {
            get {
                return ResourceManager.GetString("StrCode", resourceCulture);
            }
        }
        public static string StrCodeCollapsing {
            get {
                return ResourceManager.GetString("StrCodeCollapsing", resourceCulture);
            }
        }
        public static string StrCodeFile {
            get {
                return ResourceManager.GetString("StrCodeFile", resourceCulture);
            }
        }
        public static string StrCodesDoNotMatch {
            get {
                return ResourceManager.GetString("StrCodesDoNotMatch", resourceCulture);
            }
        }
        public static string StrCodeSize_ {
            get {
                return ResourceManager.GetString("StrCodeSize_", resourceCulture);
            }
        }
        public static string StrCodeStartColumn0To16 {
            get {
                return ResourceManager.GetString("StrCodeStartColumn0To16", resourceCulture);
            }
        }
        public static string StrCodeType {
            get {
                return ResourceManager.GetString("StrCodeType", resourceCulture);
            }
        }
        public static string StrCollapseAll {
            get {
                return ResourceManager.GetString("StrCollapseAll", resourceCulture);
            }
        }
        public static string StrColorTuner {
            get {
                return ResourceManager.GetString("StrColorTuner", resourceCulture);
            }
        }
        public static string StrComingSoon_ {
            get {
                return ResourceManager.GetString("StrComingSoon_", resourceCulture);
            }
        }
        public static string StrCommand {
            get {
                return ResourceManager.GetString("StrCommand", resourceCulture);
            }
        }
        public static string StrCommandNotAvailableInDirectMode {
            get {
                return ResourceManager.GetString("StrCommandNotAvailableInDirectMode", resourceCulture);
            }
        }
        public static string StrCommandsOrParamsAllUpperCase {
            get {
                return ResourceManager.GetString("StrCommandsOrParamsAllUpperCase", resourceCulture);
            }
        }
        public static string StrCommandTemplate {
            get {
                return ResourceManager.GetString("StrCommandTemplate", resourceCulture);
            }
        }
        public static string StrCommandTimeout {
            get {
                return ResourceManager.GetString("StrCommandTimeout", resourceCulture);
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
        public static string StrCommittingPendingEditsOnTheController {
            get {
                return ResourceManager.GetString("StrCommittingPendingEditsOnTheController", resourceCulture);
            }
        }
        public static string StrCommittingPendingEditsOnTheControllerFailed {
            get {
                return ResourceManager.GetString("StrCommittingPendingEditsOnTheControllerFailed", resourceCulture);
            }
        }
        public static string StrCommon {
            get {
                return ResourceManager.GetString("StrCommon", resourceCulture);
            }
        }
        public static string StrCOMMSPOSITIONError {
            get {
                return ResourceManager.GetString("StrCOMMSPOSITIONError", resourceCulture);
            }
        }
        public static string StrCommsType {
            get {
                return ResourceManager.GetString("StrCommsType", resourceCulture);
            }
        }
        public static string StrCOMMSTYPEError {
            get {
                return ResourceManager.GetString("StrCOMMSTYPEError", resourceCulture);
            }
        }
        public static string StrCommunicationMode_ {
            get {
                return ResourceManager.GetString("StrCommunicationMode_", resourceCulture);
            }
        }
        public static string StrCommunications {
            get {
                return ResourceManager.GetString("StrCommunications", resourceCulture);
            }
        }
        public static string StrCommunicationsLoggingIsEnabled {
            get {
                return ResourceManager.GetString("StrCommunicationsLoggingIsEnabled", resourceCulture);
            }
        }
        public static string StrCompilationErrorOccursInIncludedFile {
            get {
                return ResourceManager.GetString("StrCompilationErrorOccursInIncludedFile", resourceCulture);
            }
        }
        public static string StrCompileError {
            get {
                return ResourceManager.GetString("StrCompileError", resourceCulture);
            }
        }
        public static string StrCompilePrograms {
            get {
                return ResourceManager.GetString("StrCompilePrograms", resourceCulture);
            }
        }
        public static string StrCompileProgramToSeeVariables {
            get {
                return ResourceManager.GetString("StrCompileProgramToSeeVariables", resourceCulture);
            }
        }
        public static string StrCompiling_0_ {
            get {
                return ResourceManager.GetString("StrCompiling_0_", resourceCulture);
            }
        }
        public static string StrCompletedFTPTransfer_ {
            get {
                return ResourceManager.GetString("StrCompletedFTPTransfer_", resourceCulture);
            }
        }
        public static string StrComponents_ {
            get {
                return ResourceManager.GetString("StrComponents_", resourceCulture);
            }
        }
        public static string StrCOMPort {
            get {
                return ResourceManager.GetString("StrCOMPort", resourceCulture);
            }
        }
        public static string StrConfiguration {
            get {
                return ResourceManager.GetString("StrConfiguration", resourceCulture);
            }
        }
        public static string StrConfigure_ {
            get {
                return ResourceManager.GetString("StrConfigure_", resourceCulture);
            }
        }
        public static string StrConfiguredAxes {
            get {
                return ResourceManager.GetString("StrConfiguredAxes", resourceCulture);
            }
        }
        public static string StrConfiguredAxes_0_ {
            get {
                return ResourceManager.GetString("StrConfiguredAxes_0_", resourceCulture);
            }
        }
        public static string StrConfigureGateway_ {
            get {
                return ResourceManager.GetString("StrConfigureGateway_", resourceCulture);
            }
        }
        public static string StrConfirm {
            get {
                return ResourceManager.GetString("StrConfirm", resourceCulture);
            }
        }
        public static string StrConfirmChanges {
            get {
                return ResourceManager.GetString("StrConfirmChanges", resourceCulture);
            }
        }
        public static string StrConfirmEditsCancelLoseUndo {
            get {
                return ResourceManager.GetString("StrConfirmEditsCancelLoseUndo", resourceCulture);
            }
        }
        public static string StrConfirmFPGADescription {
            get {
                return ResourceManager.GetString("StrConfirmFPGADescription", resourceCulture);
            }
        }
        public static string StrConfirmLoadFirmwareDescription {
            get {
                return ResourceManager.GetString("StrConfirmLoadFirmwareDescription", resourceCulture);
            }
        }
        public static string StrConnectedInDirectMode {
            get {
                return ResourceManager.GetString("StrConnectedInDirectMode", resourceCulture);
            }
        }
    }
}
