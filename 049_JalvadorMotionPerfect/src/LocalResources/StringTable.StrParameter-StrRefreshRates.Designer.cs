namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string StrParameter {
            get {
                return ResourceManager.GetString("StrParameter", resourceCulture);
            }
        }
        
        public static string StrParameterAssist {
            get {
                return ResourceManager.GetString("StrParameterAssist", resourceCulture);
            }
        }
        
        public static string StrParameterBlockOfType_0_NotSupportedInLegacyMode {
            get {
                return ResourceManager.GetString("StrParameterBlockOfType_0_NotSupportedInLegacyMode", resourceCulture);
            }
        }
        
        public static string StrParameterEditingIsNotEnabled {
            get {
                return ResourceManager.GetString("StrParameterEditingIsNotEnabled", resourceCulture);
            }
        }
        
        public static string StrParameterValuesAreNotProvidedByController___ {
            get {
                return ResourceManager.GetString("StrParameterValuesAreNotProvidedByController___", resourceCulture);
            }
        }
        
        public static string StrParity {
            get {
                return ResourceManager.GetString("StrParity", resourceCulture);
            }
        }
        
        public static string StrParityBits {
            get {
                return ResourceManager.GetString("StrParityBits", resourceCulture);
            }
        }
        
        public static string StrPassword {
            get {
                return ResourceManager.GetString("StrPassword", resourceCulture);
            }
        }
        
        public static string StrPasswordDescription {
            get {
                return ResourceManager.GetString("StrPasswordDescription", resourceCulture);
            }
        }
        
        public static string StrPasswordLengthNote {
            get {
                return ResourceManager.GetString("StrPasswordLengthNote", resourceCulture);
            }
        }
        
        public static string StrPasswordsMismatch {
            get {
                return ResourceManager.GetString("StrPasswordsMismatch", resourceCulture);
            }
        }
        
        public static string StrPasswordTooShort {
            get {
                return ResourceManager.GetString("StrPasswordTooShort", resourceCulture);
            }
        }
        
        public static string StrPasswordValidation {
            get {
                return ResourceManager.GetString("StrPasswordValidation", resourceCulture);
            }
        }
        
        public static string StrPasteDescriptions {
            get {
                return ResourceManager.GetString("StrPasteDescriptions", resourceCulture);
            }
        }
        
        public static string StrPasteFromClipboard {
            get {
                return ResourceManager.GetString("StrPasteFromClipboard", resourceCulture);
            }
        }
        
        public static string StrPath_ {
            get {
                return ResourceManager.GetString("StrPath_", resourceCulture);
            }
        }
        
        public static string StrPathNotSelected {
            get {
                return ResourceManager.GetString("StrPathNotSelected", resourceCulture);
            }
        }
        
        public static string StrPathToImage {
            get {
                return ResourceManager.GetString("StrPathToImage", resourceCulture);
            }
        }
        
        public static string StrPaused {
            get {
                return ResourceManager.GetString("StrPaused", resourceCulture);
            }
        }
        
        public static string StrPausedAt_0_1_ {
            get {
                return ResourceManager.GetString("StrPausedAt_0_1_", resourceCulture);
            }
        }
        
        public static string StrPCI {
            get {
                return ResourceManager.GetString("StrPCI", resourceCulture);
            }
        }
        
        public static string StrPersistent {
            get {
                return ResourceManager.GetString("StrPersistent", resourceCulture);
            }
        }
        
        public static string StrPid {
            get {
                return ResourceManager.GetString("StrPid", resourceCulture);
            }
        }
        
        public static string StrPlease {
            get {
                return ResourceManager.GetString("StrPlease", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseDirectoryRecoverActionForTheController {
            get {
                return ResourceManager.GetString("StrPleaseChooseDirectoryRecoverActionForTheController", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseLoadDesktopSettingsOption {
            get {
                return ResourceManager.GetString("StrPleaseChooseLoadDesktopSettingsOption", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseResetDesktopSettingsOption {
            get {
                return ResourceManager.GetString("StrPleaseChooseResetDesktopSettingsOption", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseWhatTheConnectionShouldBe {
            get {
                return ResourceManager.GetString("StrPleaseChooseWhatTheConnectionShouldBe", resourceCulture);
            }
        }
        
        public static string StrPleaseChooseWhatTheNextStepShouldBe {
            get {
                return ResourceManager.GetString("StrPleaseChooseWhatTheNextStepShouldBe", resourceCulture);
            }
        }
        
        public static string StrPleaseConfirmYouWantToOverwriteTheseItems {
            get {
                return ResourceManager.GetString("StrPleaseConfirmYouWantToOverwriteTheseItems", resourceCulture);
            }
        }
        
        public static string StrPleaseEditTheTextAndResolveTheProblem_ {
            get {
                return ResourceManager.GetString("StrPleaseEditTheTextAndResolveTheProblem_", resourceCulture);
            }
        }
        
        public static string StrPleaseEnterControllerKey {
            get {
                return ResourceManager.GetString("StrPleaseEnterControllerKey", resourceCulture);
            }
        }
        
        public static string StrPleaseEnterOEMKey {
            get {
                return ResourceManager.GetString("StrPleaseEnterOEMKey", resourceCulture);
            }
        }
        
        public static string StrPleaseEnterUserKey {
            get {
                return ResourceManager.GetString("StrPleaseEnterUserKey", resourceCulture);
            }
        }
        
        public static string StrPleaseResolveNameClashFor0 {
            get {
                return ResourceManager.GetString("StrPleaseResolveNameClashFor0", resourceCulture);
            }
        }
        
        public static string StrPleaseSeeTheSearchResultsWindow {
            get {
                return ResourceManager.GetString("StrPleaseSeeTheSearchResultsWindow", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectAnInterface {
            get {
                return ResourceManager.GetString("StrPleaseSelectAnInterface", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectDifferentFolderForSavingTheProjectInNewFormat {
            get {
                return ResourceManager.GetString("StrPleaseSelectDifferentFolderForSavingTheProjectInNewFormat", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectFromAvailableImages {
            get {
                return ResourceManager.GetString("StrPleaseSelectFromAvailableImages", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectHowToEncryptProject {
            get {
                return ResourceManager.GetString("StrPleaseSelectHowToEncryptProject", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectHowToUpdateInstalledTemplates {
            get {
                return ResourceManager.GetString("StrPleaseSelectHowToUpdateInstalledTemplates", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectHowToUpdateSystemPackages {
            get {
                return ResourceManager.GetString("StrPleaseSelectHowToUpdateSystemPackages", resourceCulture);
            }
        }
        
        public static string StrPleaseSelectProjectEncryptorTask {
            get {
                return ResourceManager.GetString("StrPleaseSelectProjectEncryptorTask", resourceCulture);
            }
        }
        
        public static string StrPleaseSpecifyHowTheProjectKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrPleaseSpecifyHowTheProjectKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrPlugIn {
            get {
                return ResourceManager.GetString("StrPlugIn", resourceCulture);
            }
        }
        
        public static string StrPlugIns_ {
            get {
                return ResourceManager.GetString("StrPlugIns_", resourceCulture);
            }
        }
        
        public static string StrPort_ {
            get {
                return ResourceManager.GetString("StrPort_", resourceCulture);
            }
        }
        
        public static string StrPotentialIPChange {
            get {
                return ResourceManager.GetString("StrPotentialIPChange", resourceCulture);
            }
        }
        
        public static string StrPotentialProblemWithProgramImportX {
            get {
                return ResourceManager.GetString("StrPotentialProblemWithProgramImportX", resourceCulture);
            }
        }
        
        public static string StrPowerCycleAndPressReconnect {
            get {
                return ResourceManager.GetString("StrPowerCycleAndPressReconnect", resourceCulture);
            }
        }
        
        public static string StrPreapringEmail {
            get {
                return ResourceManager.GetString("StrPreapringEmail", resourceCulture);
            }
        }
        
        public static string StrPrepareReport {
            get {
                return ResourceManager.GetString("StrPrepareReport", resourceCulture);
            }
        }
        
        public static string StrPreparingProjectContent {
            get {
                return ResourceManager.GetString("StrPreparingProjectContent", resourceCulture);
            }
        }
        
        public static string StrPreparingReport___ {
            get {
                return ResourceManager.GetString("StrPreparingReport___", resourceCulture);
            }
        }
        
        public static string StrPressFinishButtonToCreatePackage {
            get {
                return ResourceManager.GetString("StrPressFinishButtonToCreatePackage", resourceCulture);
            }
        }
        
        public static string StrPressFinishToCompleteSequence {
            get {
                return ResourceManager.GetString("StrPressFinishToCompleteSequence", resourceCulture);
            }
        }
        
        public static string StrPressOKToApplyChanges___ {
            get {
                return ResourceManager.GetString("StrPressOKToApplyChanges___", resourceCulture);
            }
        }
        
        public static string StrPressOKToModifySTARTUPProgram___ {
            get {
                return ResourceManager.GetString("StrPressOKToModifySTARTUPProgram___", resourceCulture);
            }
        }
        
        public static string StrPressUnlockToUnlockController {
            get {
                return ResourceManager.GetString("StrPressUnlockToUnlockController", resourceCulture);
            }
        }
        
        public static string StrPreview {
            get {
                return ResourceManager.GetString("StrPreview", resourceCulture);
            }
        }
        
        public static string StrPreviewOfMainMenu {
            get {
                return ResourceManager.GetString("StrPreviewOfMainMenu", resourceCulture);
            }
        }
        
        public static string StrPreviewOfMainToolbar {
            get {
                return ResourceManager.GetString("StrPreviewOfMainToolbar", resourceCulture);
            }
        }
        
        public static string StrPreviewPackageContents {
            get {
                return ResourceManager.GetString("StrPreviewPackageContents", resourceCulture);
            }
        }
        
        public static string StrPreviousVersionOfMotionPerfectIsRunning {
            get {
                return ResourceManager.GetString("StrPreviousVersionOfMotionPerfectIsRunning", resourceCulture);
            }
        }
        
        public static string StrPrinLineNumbers {
            get {
                return ResourceManager.GetString("StrPrinLineNumbers", resourceCulture);
            }
        }
        
        public static string StrPrintFailed {
            get {
                return ResourceManager.GetString("StrPrintFailed", resourceCulture);
            }
        }
        
        public static string StrPrintInColour {
            get {
                return ResourceManager.GetString("StrPrintInColour", resourceCulture);
            }
        }
        
        public static string StrPrinting {
            get {
                return ResourceManager.GetString("StrPrinting", resourceCulture);
            }
        }
        
        public static string StrPrintPreviewFailed {
            get {
                return ResourceManager.GetString("StrPrintPreviewFailed", resourceCulture);
            }
        }
        
        public static string StrPRMBLKHandlerNotInitialized {
            get {
                return ResourceManager.GetString("StrPRMBLKHandlerNotInitialized", resourceCulture);
            }
        }
        
        public static string StrProblemWithPackageImportX {
            get {
                return ResourceManager.GetString("StrProblemWithPackageImportX", resourceCulture);
            }
        }
        
        public static string StrProc {
            get {
                return ResourceManager.GetString("StrProc", resourceCulture);
            }
        }
        
        public static string StrProcess {
            get {
                return ResourceManager.GetString("StrProcess", resourceCulture);
            }
        }
        
        public static string StrProcessNotSpecified {
            get {
                return ResourceManager.GetString("StrProcessNotSpecified", resourceCulture);
            }
        }
        
        public static string StrProcessNumberAlreadyInUse {
            get {
                return ResourceManager.GetString("StrProcessNumberAlreadyInUse", resourceCulture);
            }
        }
        
        public static string StrProcessState_ABORT {
            get {
                return ResourceManager.GetString("StrProcessState_ABORT", resourceCulture);
            }
        }
        
        public static string StrProcessState_PAUSED {
            get {
                return ResourceManager.GetString("StrProcessState_PAUSED", resourceCulture);
            }
        }
        
        public static string StrProcessState_PAUSING {
            get {
                return ResourceManager.GetString("StrProcessState_PAUSING", resourceCulture);
            }
        }
        
        public static string StrProcessState_RUNNING {
            get {
                return ResourceManager.GetString("StrProcessState_RUNNING", resourceCulture);
            }
        }
        
        public static string StrProcessState_SLEEPING {
            get {
                return ResourceManager.GetString("StrProcessState_SLEEPING", resourceCulture);
            }
        }
        
        public static string StrProcessState_STEPPING {
            get {
                return ResourceManager.GetString("StrProcessState_STEPPING", resourceCulture);
            }
        }
        
        public static string StrProcessState_STOPPED {
            get {
                return ResourceManager.GetString("StrProcessState_STOPPED", resourceCulture);
            }
        }
        
        public static string StrProcessState_SUSPEND {
            get {
                return ResourceManager.GetString("StrProcessState_SUSPEND", resourceCulture);
            }
        }
        
        public static string StrProcessState_SUSPENDED {
            get {
                return ResourceManager.GetString("StrProcessState_SUSPENDED", resourceCulture);
            }
        }
        
        public static string StrProcessTermination {
            get {
                return ResourceManager.GetString("StrProcessTermination", resourceCulture);
            }
        }
        
        public static string StrProcessViewer_ {
            get {
                return ResourceManager.GetString("StrProcessViewer_", resourceCulture);
            }
        }
        
        public static string StrProductCode {
            get {
                return ResourceManager.GetString("StrProductCode", resourceCulture);
            }
        }
        
        public static string StrProductID_ {
            get {
                return ResourceManager.GetString("StrProductID_", resourceCulture);
            }
        }
        
        public static string StrProductNumber {
            get {
                return ResourceManager.GetString("StrProductNumber", resourceCulture);
            }
        }
        
        public static string StrProgram {
            get {
                return ResourceManager.GetString("StrProgram", resourceCulture);
            }
        }
        
        public static string StrProgram_0_Compiled {
            get {
                return ResourceManager.GetString("StrProgram_0_Compiled", resourceCulture);
            }
        }
        
        public static string StrProgram_0_NotFound {
            get {
                return ResourceManager.GetString("StrProgram_0_NotFound", resourceCulture);
            }
        }
        
        public static string StrProgram0AlreadyExists {
            get {
                return ResourceManager.GetString("StrProgram0AlreadyExists", resourceCulture);
            }
        }
        
        public static string StrProgram0IsRunningAskStopExecution {
            get {
                return ResourceManager.GetString("StrProgram0IsRunningAskStopExecution", resourceCulture);
            }
        }
        
        public static string StrProgramAlreadyAttachedCannotChangeIt {
            get {
                return ResourceManager.GetString("StrProgramAlreadyAttachedCannotChangeIt", resourceCulture);
            }
        }
        
        public static string StrProgramCompareMergeTool {
            get {
                return ResourceManager.GetString("StrProgramCompareMergeTool", resourceCulture);
            }
        }
        
        public static string StrProgramFPGASuccessfull {
            get {
                return ResourceManager.GetString("StrProgramFPGASuccessfull", resourceCulture);
            }
        }
        
        public static string StrProgramFromTheProject {
            get {
                return ResourceManager.GetString("StrProgramFromTheProject", resourceCulture);
            }
        }
        
        public static string StrProgramHasOneOrMoreLongLines {
            get {
                return ResourceManager.GetString("StrProgramHasOneOrMoreLongLines", resourceCulture);
            }
        }
        
        public static string StrProgramInProjectAndControllerDIFFER_ {
            get {
                return ResourceManager.GetString("StrProgramInProjectAndControllerDIFFER_", resourceCulture);
            }
        }
        
        public static string StrProgramInProjectAndControllerMatch_ {
            get {
                return ResourceManager.GetString("StrProgramInProjectAndControllerMatch_", resourceCulture);
            }
        }
        
        public static string StrProgrammingInProgress {
            get {
                return ResourceManager.GetString("StrProgrammingInProgress", resourceCulture);
            }
        }
        
        public static string StrProgramNamesDoNotConform {
            get {
                return ResourceManager.GetString("StrProgramNamesDoNotConform", resourceCulture);
            }
        }
        
        public static string StrProgramNotCompiled {
            get {
                return ResourceManager.GetString("StrProgramNotCompiled", resourceCulture);
            }
        }
        
        public static string StrProgramOnTheController {
            get {
                return ResourceManager.GetString("StrProgramOnTheController", resourceCulture);
            }
        }
        
        public static string StrPrograms {
            get {
                return ResourceManager.GetString("StrPrograms", resourceCulture);
            }
        }
        
        public static string StrPrograms_LowerCase {
            get {
                return ResourceManager.GetString("StrPrograms_LowerCase", resourceCulture);
            }
        }
        
        public static string StrProgramsAndHiddenFiles_LowerCase {
            get {
                return ResourceManager.GetString("StrProgramsAndHiddenFiles_LowerCase", resourceCulture);
            }
        }
        
        public static string StrProgramsDeleteWarning {
            get {
                return ResourceManager.GetString("StrProgramsDeleteWarning", resourceCulture);
            }
        }
        
        public static string StrProgramsInProjectDoNotMatchThoseOnController {
            get {
                return ResourceManager.GetString("StrProgramsInProjectDoNotMatchThoseOnController", resourceCulture);
            }
        }
        
        public static string StrProgramsMightBeUsingFileWarning {
            get {
                return ResourceManager.GetString("StrProgramsMightBeUsingFileWarning", resourceCulture);
            }
        }
        
        public static string StrProgramsOfEncryptionGroupX {
            get {
                return ResourceManager.GetString("StrProgramsOfEncryptionGroupX", resourceCulture);
            }
        }
        
        public static string StrProgramsOnTheControllerWillBeLost {
            get {
                return ResourceManager.GetString("StrProgramsOnTheControllerWillBeLost", resourceCulture);
            }
        }
        
        public static string StrProgramsWillBeEncrypted {
            get {
                return ResourceManager.GetString("StrProgramsWillBeEncrypted", resourceCulture);
            }
        }
        
        public static string StrProgramsWillNotBeEncrypted {
            get {
                return ResourceManager.GetString("StrProgramsWillNotBeEncrypted", resourceCulture);
            }
        }
        
        public static string StrProgramsWillNotBeIncludedInTheEncryptedProject {
            get {
                return ResourceManager.GetString("StrProgramsWillNotBeIncludedInTheEncryptedProject", resourceCulture);
            }
        }
        
        public static string StrProgramWillBeEncrypted {
            get {
                return ResourceManager.GetString("StrProgramWillBeEncrypted", resourceCulture);
            }
        }
        
        public static string StrProgramWillNotBeEncrypted {
            get {
                return ResourceManager.GetString("StrProgramWillNotBeEncrypted", resourceCulture);
            }
        }
        
        public static string StrProgramWillNotBeIncludedInTheEncryptedProject {
            get {
                return ResourceManager.GetString("StrProgramWillNotBeIncludedInTheEncryptedProject", resourceCulture);
            }
        }
        
        public static string StrProgramXHasNoMeaning {
            get {
                return ResourceManager.GetString("StrProgramXHasNoMeaning", resourceCulture);
            }
        }
        
        public static string StrProgramXIsOfUnknownType {
            get {
                return ResourceManager.GetString("StrProgramXIsOfUnknownType", resourceCulture);
            }
        }
        
        public static string StrProject {
            get {
                return ResourceManager.GetString("StrProject", resourceCulture);
            }
        }
        
        public static string StrProject_ {
            get {
                return ResourceManager.GetString("StrProject_", resourceCulture);
            }
        }
        
        public static string StrProjectAlreadyContainsGroupWithTheSameID {
            get {
                return ResourceManager.GetString("StrProjectAlreadyContainsGroupWithTheSameID", resourceCulture);
            }
        }
        
        public static string StrProjectCannotBeLoaded {
            get {
                return ResourceManager.GetString("StrProjectCannotBeLoaded", resourceCulture);
            }
        }
        
        public static string StrProjectCanNotBeOpenForSynchronizationWithController {
            get {
                return ResourceManager.GetString("StrProjectCanNotBeOpenForSynchronizationWithController", resourceCulture);
            }
        }
        
        public static string StrProjectCanNotContainItemsOfType_0_ {
            get {
                return ResourceManager.GetString("StrProjectCanNotContainItemsOfType_0_", resourceCulture);
            }
        }
        
        public static string StrProjectCheckReport {
            get {
                return ResourceManager.GetString("StrProjectCheckReport", resourceCulture);
            }
        }
        
        public static string StrProjectCheckStatistics {
            get {
                return ResourceManager.GetString("StrProjectCheckStatistics", resourceCulture);
            }
        }
        
        public static string StrProjectCheckStatus {
            get {
                return ResourceManager.GetString("StrProjectCheckStatus", resourceCulture);
            }
        }
        
        public static string StrProjectComponentsContainingPredefinedFunctionality {
            get {
                return ResourceManager.GetString("StrProjectComponentsContainingPredefinedFunctionality", resourceCulture);
            }
        }
        
        public static string StrProjectContainsItemsWithStorageOnSDCard {
            get {
                return ResourceManager.GetString("StrProjectContainsItemsWithStorageOnSDCard", resourceCulture);
            }
        }
        
        public static string StrProjectContainsUnknownItems {
            get {
                return ResourceManager.GetString("StrProjectContainsUnknownItems", resourceCulture);
            }
        }
        
        public static string StrProjectContentMightBeCorruptedIfModifiedBy___ {
            get {
                return ResourceManager.GetString("StrProjectContentMightBeCorruptedIfModifiedBy___", resourceCulture);
            }
        }
        
        public static string StrProjectContents_ {
            get {
                return ResourceManager.GetString("StrProjectContents_", resourceCulture);
            }
        }
        
        public static string StrProjectCRCCalculationFailed {
            get {
                return ResourceManager.GetString("StrProjectCRCCalculationFailed", resourceCulture);
            }
        }
        
        public static string StrProjectEncryptedSuccessfully {
            get {
                return ResourceManager.GetString("StrProjectEncryptedSuccessfully", resourceCulture);
            }
        }
        
        public static string StrProjectEncryptionNotAvailable {
            get {
                return ResourceManager.GetString("StrProjectEncryptionNotAvailable", resourceCulture);
            }
        }
        
        public static string StrProjectExported {
            get {
                return ResourceManager.GetString("StrProjectExported", resourceCulture);
            }
        }
        
        public static string StrProjectExportedDetails {
            get {
                return ResourceManager.GetString("StrProjectExportedDetails", resourceCulture);
            }
        }
        
        public static string StrProjectExportError {
            get {
                return ResourceManager.GetString("StrProjectExportError", resourceCulture);
            }
        }
        
        public static string StrProjectExportFailed {
            get {
                return ResourceManager.GetString("StrProjectExportFailed", resourceCulture);
            }
        }
        
        public static string StrProjectFileIsExternal {
            get {
                return ResourceManager.GetString("StrProjectFileIsExternal", resourceCulture);
            }
        }
        
        public static string StrProjectFileNameNeedsToMatchContainingFolderName {
            get {
                return ResourceManager.GetString("StrProjectFileNameNeedsToMatchContainingFolderName", resourceCulture);
            }
        }
        
        public static string StrProjectFiles {
            get {
                return ResourceManager.GetString("StrProjectFiles", resourceCulture);
            }
        }
        
        public static string StrProjectFilesDetails {
            get {
                return ResourceManager.GetString("StrProjectFilesDetails", resourceCulture);
            }
        }
        
        public static string StrProjectHasAlreadyProtectedItems {
            get {
                return ResourceManager.GetString("StrProjectHasAlreadyProtectedItems", resourceCulture);
            }
        }
        
        public static string StrProjectHistory {
            get {
                return ResourceManager.GetString("StrProjectHistory", resourceCulture);
            }
        }
        
        public static string StrProjectImportFailed {
            get {
                return ResourceManager.GetString("StrProjectImportFailed", resourceCulture);
            }
        }
        
        public static string StrProjectIsArchiveForEncryption {
            get {
                return ResourceManager.GetString("StrProjectIsArchiveForEncryption", resourceCulture);
            }
        }
        
        public static string StrProjectIsCreatedByPreviousVersionOfTheSoftware {
            get {
                return ResourceManager.GetString("StrProjectIsCreatedByPreviousVersionOfTheSoftware", resourceCulture);
            }
        }
        
        public static string StrProjectIsLoadedOnAController {
            get {
                return ResourceManager.GetString("StrProjectIsLoadedOnAController", resourceCulture);
            }
        }
        
        public static string StrProjectIsLoadedOnAController_0_ {
            get {
                return ResourceManager.GetString("StrProjectIsLoadedOnAController_0_", resourceCulture);
            }
        }
        
        public static string StrProjectItemMissing {
            get {
                return ResourceManager.GetString("StrProjectItemMissing", resourceCulture);
            }
        }
        
        public static string StrProjectItemOfType_0_NotSupportedAndWillBeIgnored {
            get {
                return ResourceManager.GetString("StrProjectItemOfType_0_NotSupportedAndWillBeIgnored", resourceCulture);
            }
        }
        
        public static string StrProjectItems {
            get {
                return ResourceManager.GetString("StrProjectItems", resourceCulture);
            }
        }
        
        public static string StrProjectItemsFolderNotPresentOnSDCard {
            get {
                return ResourceManager.GetString("StrProjectItemsFolderNotPresentOnSDCard", resourceCulture);
            }
        }
        
        public static string StrProjectItemWithSameNameAlreadyExistsButDiffersInType {
            get {
                return ResourceManager.GetString("StrProjectItemWithSameNameAlreadyExistsButDiffersInType", resourceCulture);
            }
        }
        
        public static string StrProjectKey {
            get {
                return ResourceManager.GetString("StrProjectKey", resourceCulture);
            }
        }
        
        public static string StrProjectLoadError {
            get {
                return ResourceManager.GetString("StrProjectLoadError", resourceCulture);
            }
        }
        
        public static string StrProjectName_ {
            get {
                return ResourceManager.GetString("StrProjectName_", resourceCulture);
            }
        }
        
        public static string StrProjectNameDifferentFromProjectName {
            get {
                return ResourceManager.GetString("StrProjectNameDifferentFromProjectName", resourceCulture);
            }
        }
        
        public static string StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode {
            get {
                return ResourceManager.GetString("StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode", resourceCulture);
            }
        }
        
        public static string StrProjectNotSelectedInMP {
            get {
                return ResourceManager.GetString("StrProjectNotSelectedInMP", resourceCulture);
            }
        }
        
        public static string StrProjectPath {
            get {
                return ResourceManager.GetString("StrProjectPath", resourceCulture);
            }
        }
        
        public static string StrProjectPath_0_DoesNotExist {
            get {
                return ResourceManager.GetString("StrProjectPath_0_DoesNotExist", resourceCulture);
            }
        }
        
        public static string StrProjects {
            get {
                return ResourceManager.GetString("StrProjects", resourceCulture);
            }
        }
        
        public static string StrProjectShouldContainOnlyRobotPrograms_ {
            get {
                return ResourceManager.GetString("StrProjectShouldContainOnlyRobotPrograms_", resourceCulture);
            }
        }
        
        public static string StrProjectsUsedWithController_ {
            get {
                return ResourceManager.GetString("StrProjectsUsedWithController_", resourceCulture);
            }
        }
        
        public static string StrProjectSynchronisationCancelled {
            get {
                return ResourceManager.GetString("StrProjectSynchronisationCancelled", resourceCulture);
            }
        }
        
        public static string StrProjectTemplateHasBeenDesignedForControllersWithProductIDs_0_ {
            get {
                return ResourceManager.GetString("StrProjectTemplateHasBeenDesignedForControllersWithProductIDs_0_", resourceCulture);
            }
        }
        
        public static string StrProjectTemplates {
            get {
                return ResourceManager.GetString("StrProjectTemplates", resourceCulture);
            }
        }
        
        public static string StrProjectVersionIsOldForEncryption {
            get {
                return ResourceManager.GetString("StrProjectVersionIsOldForEncryption", resourceCulture);
            }
        }
        
        public static string StrProjectWasCreatedOnADifferentControllerType {
            get {
                return ResourceManager.GetString("StrProjectWasCreatedOnADifferentControllerType", resourceCulture);
            }
        }
        
        public static string StrProjectWasEncryptedWithController {
            get {
                return ResourceManager.GetString("StrProjectWasEncryptedWithController", resourceCulture);
            }
        }
        
        public static string StrProjectWasEncryptedWithOEM {
            get {
                return ResourceManager.GetString("StrProjectWasEncryptedWithOEM", resourceCulture);
            }
        }
        
        public static string StrProjectWasEncryptedWithUser {
            get {
                return ResourceManager.GetString("StrProjectWasEncryptedWithUser", resourceCulture);
            }
        }
        
        public static string StrProjectZipped {
            get {
                return ResourceManager.GetString("StrProjectZipped", resourceCulture);
            }
        }
        
        public static string StrProjectZippedDetails {
            get {
                return ResourceManager.GetString("StrProjectZippedDetails", resourceCulture);
            }
        }
        
        public static string StrProperties {
            get {
                return ResourceManager.GetString("StrProperties", resourceCulture);
            }
        }
        
        public static string StrQuickFind {
            get {
                return ResourceManager.GetString("StrQuickFind", resourceCulture);
            }
        }
        
        public static string StrQuickReplace {
            get {
                return ResourceManager.GetString("StrQuickReplace", resourceCulture);
            }
        }
        
        public static string StrReadCarefully {
            get {
                return ResourceManager.GetString("StrReadCarefully", resourceCulture);
            }
        }
        
        public static string StrReadingValues {
            get {
                return ResourceManager.GetString("StrReadingValues", resourceCulture);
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
        
        public static string StrRebuildingDirectory {
            get {
                return ResourceManager.GetString("StrRebuildingDirectory", resourceCulture);
            }
        }
        
        public static string StrRecent {
            get {
                return ResourceManager.GetString("StrRecent", resourceCulture);
            }
        }
        
        public static string StrRecentProjects___ {
            get {
                return ResourceManager.GetString("StrRecentProjects___", resourceCulture);
            }
        }
        
        public static string StrRecentRanges {
            get {
                return ResourceManager.GetString("StrRecentRanges", resourceCulture);
            }
        }
        
        public static string StrRecentSolutions___ {
            get {
                return ResourceManager.GetString("StrRecentSolutions___", resourceCulture);
            }
        }
        
        public static string StrRecommendedIconSizeIs_0_x_1___ {
            get {
                return ResourceManager.GetString("StrRecommendedIconSizeIs_0_x_1___", resourceCulture);
            }
        }
        
        public static string StrReconnect {
            get {
                return ResourceManager.GetString("StrReconnect", resourceCulture);
            }
        }
        
        public static string StrReconnecting {
            get {
                return ResourceManager.GetString("StrReconnecting", resourceCulture);
            }
        }
        
        public static string StrReconnectingToController {
            get {
                return ResourceManager.GetString("StrReconnectingToController", resourceCulture);
            }
        }
        
        public static string StrReconnectionWasCancelledByUser {
            get {
                return ResourceManager.GetString("StrReconnectionWasCancelledByUser", resourceCulture);
            }
        }
        
        public static string StrReconnectorNotInitializedProperlyOrDisposed {
            get {
                return ResourceManager.GetString("StrReconnectorNotInitializedProperlyOrDisposed", resourceCulture);
            }
        }
        
        public static string StrReconnectTimeout {
            get {
                return ResourceManager.GetString("StrReconnectTimeout", resourceCulture);
            }
        }
        
        public static string StrRedo {
            get {
                return ResourceManager.GetString("StrRedo", resourceCulture);
            }
        }
        
        public static string StrReenterPassword {
            get {
                return ResourceManager.GetString("StrReenterPassword", resourceCulture);
            }
        }
        
        public static string StrReEnumerate {
            get {
                return ResourceManager.GetString("StrReEnumerate", resourceCulture);
            }
        }
        
        public static string StrRefreshRates {
            get {
                return ResourceManager.GetString("StrRefreshRates", resourceCulture);
            }
        }
    }
}
