namespace Jalvador.MotionPerfect.LocalResources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringTable {
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get controller firmware version..
        /// </summary>
        public static string StrFailedToGetControllerFirmwareVersion {
            get {
                return ResourceManager.GetString("StrFailedToGetControllerFirmwareVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get desktops full PIDL..
        /// </summary>
        public static string StrFailedToGetDesktopsFullPIDL {
            get {
                return ResourceManager.GetString("StrFailedToGetDesktopsFullPIDL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get desktops IShellFolder..
        /// </summary>
        public static string StrFailedToGetDesktopsIShellFolder {
            get {
                return ResourceManager.GetString("StrFailedToGetDesktopsIShellFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get folder info..
        /// </summary>
        public static string StrFailedToGetFolderInfo {
            get {
                return ResourceManager.GetString("StrFailedToGetFolderInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get IShellFolder interface..
        /// </summary>
        public static string StrFailedToGetIShellFolderInterface {
            get {
                return ResourceManager.GetString("StrFailedToGetIShellFolderInterface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get normal icon..
        /// </summary>
        public static string StrFailedToGetNormalIcon {
            get {
                return ResourceManager.GetString("StrFailedToGetNormalIcon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get Open icon..
        /// </summary>
        public static string StrFailedToGetOpenIcon {
            get {
                return ResourceManager.GetString("StrFailedToGetOpenIcon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get the contents of SD card root folder..
        /// </summary>
        public static string StrFailedToGetTheContentsOfSDCardRootFolder {
            get {
                return ResourceManager.GetString("StrFailedToGetTheContentsOfSDCardRootFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get the current folder on SD card..
        /// </summary>
        public static string StrFailedToGetTheCurrentFolderOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToGetTheCurrentFolderOnSDCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get the items list on SD card..
        /// </summary>
        public static string StrFailedToGetTheItemsListOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToGetTheItemsListOnSDCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to get update information..
        /// </summary>
        public static string StrFailedToGetUpdateInformation {
            get {
                return ResourceManager.GetString("StrFailedToGetUpdateInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to initialize the trace listeners: &apos;{0}&apos;.
        /// </summary>
        public static string StrFailedToInitializeTraceListeners_0_ {
            get {
                return ResourceManager.GetString("StrFailedToInitializeTraceListeners_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to read breakpoints for {0} from controller {1}.
        /// </summary>
        public static string StrFailedToReadBreakpointsFor_0_FromController_1_ {
            get {
                return ResourceManager.GetString("StrFailedToReadBreakpointsFor_0_FromController_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to reconnect..
        /// </summary>
        public static string StrFailedToReconnect {
            get {
                return ResourceManager.GetString("StrFailedToReconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to release BLOCK for updating axis parameters..
        /// </summary>
        public static string StrFailedToReleaseBlockForUpdatingAxisParameters_ {
            get {
                return ResourceManager.GetString("StrFailedToReleaseBlockForUpdatingAxisParameters_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to remove &apos;{0}&apos;.
        /// </summary>
        public static string StrFailedToRemoveItem_0_ {
            get {
                return ResourceManager.GetString("StrFailedToRemoveItem_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to rename &apos;{0}&apos; to &apos;{1}&apos;.
        /// </summary>
        public static string StrFailedToRenameItem_0_To_1_ {
            get {
                return ResourceManager.GetString("StrFailedToRenameItem_0_To_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to restore last current folder on sd card..
        /// </summary>
        public static string StrFailedToRestoreLastCurrentFolderOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToRestoreLastCurrentFolderOnSDCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to retrieve value(s)..
        /// </summary>
        public static string StrFailedToRetrieveValues {
            get {
                return ResourceManager.GetString("StrFailedToRetrieveValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to save history file..
        /// </summary>
        public static string StrFailedToSaveHistoryFile {
            get {
                return ResourceManager.GetString("StrFailedToSaveHistoryFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to save project..
        /// </summary>
        public static string StrFailedToSaveProject {
            get {
                return ResourceManager.GetString("StrFailedToSaveProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to save remote project data..
        /// </summary>
        public static string StrFailedToSaveRemoteProjectData {
            get {
                return ResourceManager.GetString("StrFailedToSaveRemoteProjectData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to save solution..
        /// </summary>
        public static string StrFailedToSaveSolution {
            get {
                return ResourceManager.GetString("StrFailedToSaveSolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to send report: {0}.
        /// </summary>
        public static string StrFailedToSendReport_0 {
            get {
                return ResourceManager.GetString("StrFailedToSendReport_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to transfer content to controller..
        /// </summary>
        public static string StrFailedToTransferContentToController {
            get {
                return ResourceManager.GetString("StrFailedToTransferContentToController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to transfer project item to the controller..
        /// </summary>
        public static string StrFailedToTransferProjectItemToController {
            get {
                return ResourceManager.GetString("StrFailedToTransferProjectItemToController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failure to initialize diagnostic events logger: &apos;{0}&apos;.
        /// </summary>
        public static string StrFailureToInitializeDiagnosticEventsLogger_0_ {
            get {
                return ResourceManager.GetString("StrFailureToInitializeDiagnosticEventsLogger_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A fatal error occurred with the &apos;{0}&apos; motion controller. Please contacts support and reference this debugging information.
        ///
        ///Source: {1}
        ///Message: {2}.
        /// </summary>
        public static string StrFatalCommErrorMessage {
            get {
                return ResourceManager.GetString("StrFatalCommErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feature Dependencies.
        /// </summary>
        public static string StrFeatureDependencies {
            get {
                return ResourceManager.GetString("StrFeatureDependencies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot find a program &apos;{0}&apos;..
        /// </summary>
        public static string StrFEC30 {
            get {
                return ResourceManager.GetString("StrFEC30", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot find a program &apos;{0}&apos;. {1}.
        /// </summary>
        public static string StrFEC31 {
            get {
                return ResourceManager.GetString("StrFEC31", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetching variables for {0}. Please wait....
        /// </summary>
        public static string StrFetchingVariablesFor_ {
            get {
                return ResourceManager.GetString("StrFetchingVariablesFor_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetching variables. Please wait....
        /// </summary>
        public static string StrFetchingVariablesPleaseWait___ {
            get {
                return ResourceManager.GetString("StrFetchingVariablesPleaseWait___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File:.
        /// </summary>
        public static string StrFile_ {
            get {
                return ResourceManager.GetString("StrFile_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FILEDETECT Failed &apos;{0}&apos;.
        /// </summary>
        public static string StrFILEDETECTFailed_0_ {
            get {
                return ResourceManager.GetString("StrFILEDETECTFailed_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This file does not contain plugins for motion controllers..
        /// </summary>
        public static string StrFileDoesNotContainPlugins {
            get {
                return ResourceManager.GetString("StrFileDoesNotContainPlugins", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File name must not use a prefix.
        /// </summary>
        public static string StrFileErrorNoPrefix {
            get {
                return ResourceManager.GetString("StrFileErrorNoPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File name must not use a prefix other than CPU:.
        /// </summary>
        public static string StrFileErrorNoPrefixForController {
            get {
                return ResourceManager.GetString("StrFileErrorNoPrefixForController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File name must begin &apos;CPU:&apos; or &apos;GFN:&apos;.
        /// </summary>
        public static string StrFileErrorWrongPrefix {
            get {
                return ResourceManager.GetString("StrFileErrorWrongPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File {0} is already added to project..
        /// </summary>
        public static string StrFileIsAlreadyAdded {
            get {
                return ResourceManager.GetString("StrFileIsAlreadyAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File: modified.
        /// </summary>
        public static string StrFileModified {
            get {
                return ResourceManager.GetString("StrFileModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File size:.
        /// </summary>
        public static string StrFileSize_ {
            get {
                return ResourceManager.GetString("StrFileSize_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files on the controller have changed..
        /// </summary>
        public static string StrFilesOnControllerChanged {
            get {
                return ResourceManager.GetString("StrFilesOnControllerChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware load takes up to 5 minutes, there is no need to communicate with the controller on this time. Please do not power off until firmware load finishes. Continue?.
        /// </summary>
        public static string StrFimwareLoadConfirmation {
            get {
                return ResourceManager.GetString("StrFimwareLoadConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware load is a critical process, because it writes to the controller non-volatile memory devices. If the connection to controller fails, after a few minutes it will reestablish automatically and will finalize the firmware load. If it does not, please contact support. There is no need to communicate with the controller on this time. Continue?.
        /// </summary>
        public static string StrFimwareLoadConfirmation_Warning {
            get {
                return ResourceManager.GetString("StrFimwareLoadConfirmation_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Final Warning. This operation will irreversibly erase the memory of the &apos;{0}&apos; controller.  .
        /// </summary>
        public static string StrFinalWarning {
            get {
                return ResourceManager.GetString("StrFinalWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find all.
        /// </summary>
        public static string StrFindAll {
            get {
                return ResourceManager.GetString("StrFindAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find All References.
        /// </summary>
        public static string StrFindAllReferences {
            get {
                return ResourceManager.GetString("StrFindAllReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find Next.
        /// </summary>
        public static string StrFindNext {
            get {
                return ResourceManager.GetString("StrFindNext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find Options.
        /// </summary>
        public static string StrFindOptions {
            get {
                return ResourceManager.GetString("StrFindOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find what:.
        /// </summary>
        public static string StrFindWhat_ {
            get {
                return ResourceManager.GetString("StrFindWhat_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finish.
        /// </summary>
        public static string StrFinish {
            get {
                return ResourceManager.GetString("StrFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature is only supported if AUTORUN mode is enabled. To enable AUTORUN mode, open the project configuration settings, under advanced options..
        /// </summary>
        public static string StrFirmwareIssue_AutoRun {
            get {
                return ResourceManager.GetString("StrFirmwareIssue_AutoRun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firmware version:.
        /// </summary>
        public static string StrFirmwareVersion_ {
            get {
                return ResourceManager.GetString("StrFirmwareVersion_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First dimension is empty, it should be a positive integer..
        /// </summary>
        public static string StrFirstDimensionIsEmpty {
            get {
                return ResourceManager.GetString("StrFirstDimensionIsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A firmware update is suggested for the &apos;{0}&apos;. Would you like to proceed to the download site?.
        /// </summary>
        public static string StrFirwareUpdateSuggested {
            get {
                return ResourceManager.GetString("StrFirwareUpdateSuggested", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attempting to fix the controller type. This may take a while, please wait..
        /// </summary>
        public static string StrFixControllerType {
            get {
                return ResourceManager.GetString("StrFixControllerType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fixed name descriptor for &apos;{0}&apos; item, name is already registered..
        /// </summary>
        public static string StrFixedNameDescriptorFor_0_ItemNameAlreadyRegistered {
            get {
                return ResourceManager.GetString("StrFixedNameDescriptorFor_0_ItemNameAlreadyRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flash:.
        /// </summary>
        public static string StrFlash_ {
            get {
                return ResourceManager.GetString("StrFlash_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder.
        /// </summary>
        public static string StrFolder {
            get {
                return ResourceManager.GetString("StrFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder to store log files must be on a local drive. Please select another folder..
        /// </summary>
        public static string StrFolderForLogFilesMustBeOnLocalDrive {
            get {
                return ResourceManager.GetString("StrFolderForLogFilesMustBeOnLocalDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder {0} is not empty. Specify a new folder name, or use Overwrite..
        /// </summary>
        public static string StrFolderIsNotEmpty {
            get {
                return ResourceManager.GetString("StrFolderIsNotEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Following conflicts were found when adding a package to the project:.
        /// </summary>
        public static string StrFollowingConflictsWereFoundWhenAddingAPackageToTheProject_ {
            get {
                return ResourceManager.GetString("StrFollowingConflictsWereFoundWhenAddingAPackageToTheProject_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Following features has dependencies that are not enabled: &apos;{0}&apos;..
        /// </summary>
        public static string StrFollowingFeaturesHasDependenciesThatAreNotEnabled_0_ {
            get {
                return ResourceManager.GetString("StrFollowingFeaturesHasDependenciesThatAreNotEnabled_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Following items cannot be added as INCLUDE statement:.
        /// </summary>
        public static string StrFollowingItemsCannotBeAddedAsIncludeStatement {
            get {
                return ResourceManager.GetString("StrFollowingItemsCannotBeAddedAsIncludeStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Following items can not be encrypted:.
        /// </summary>
        public static string StrFollowingItemsCanNotBeEncrypted_ {
            get {
                return ResourceManager.GetString("StrFollowingItemsCanNotBeEncrypted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Following matches were not replaced:.
        /// </summary>
        public static string StrFollowingMatchesWereNotReplaced_ {
            get {
                return ResourceManager.GetString("StrFollowingMatchesWereNotReplaced_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Following problems were detected:.
        /// </summary>
        public static string StrFollowingProblemsWereDetected_ {
            get {
                return ResourceManager.GetString("StrFollowingProblemsWereDetected_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Following programs are not compiled:.
        /// </summary>
        public static string StrFollowingProgramsAreNotCompiled_ {
            get {
                return ResourceManager.GetString("StrFollowingProgramsAreNotCompiled_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For all programs.
        /// </summary>
        public static string StrForAllPrograms {
            get {
                return ResourceManager.GetString("StrForAllPrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format.
        /// </summary>
        public static string StrFormat {
            get {
                return ResourceManager.GetString("StrFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection attempt {0}.
        /// </summary>
        public static string StrFormatConnAttempt_X {
            get {
                return ResourceManager.GetString("StrFormatConnAttempt_X", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format SD Card.
        /// </summary>
        public static string StrFormatSDCard {
            get {
                return ResourceManager.GetString("StrFormatSDCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Formatting SD Card. Please wait, this will only take a few seconds..
        /// </summary>
        public static string StrFormatSDCardProgress {
            get {
                return ResourceManager.GetString("StrFormatSDCardProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Formatting will permanently erase all files on the SD Card..
        /// </summary>
        public static string StrFormatSDCardWarning {
            get {
                return ResourceManager.GetString("StrFormatSDCardWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Format white spaces on demand.
        /// </summary>
        public static string StrFormatWhiteSpacesOnDemand {
            get {
                return ResourceManager.GetString("StrFormatWhiteSpacesOnDemand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FOR statement.
        /// </summary>
        public static string StrFORStatement {
            get {
                return ResourceManager.GetString("StrFORStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executes iteration of a statement block..
        /// </summary>
        public static string StrFORStatementDescription {
            get {
                return ResourceManager.GetString("StrFORStatementDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For this controller.
        /// </summary>
        public static string StrForThisController {
            get {
                return ResourceManager.GetString("StrForThisController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forward.
        /// </summary>
        public static string StrForward {
            get {
                return ResourceManager.GetString("StrForward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A firmware load to the FPGA is currently in progress on this controller. You will lose communication with the controller to complete this update..
        /// </summary>
        public static string StrFPGAProgrammingInProgressPrompt {
            get {
                return ResourceManager.GetString("StrFPGAProgrammingInProgressPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} v{1}.{2}.
        /// </summary>
        public static string StrFPGAVariantFormat {
            get {
                return ResourceManager.GetString("StrFPGAVariantFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to v {0}.{1}.
        /// </summary>
        public static string StrFPGAVariantFormatShort {
            get {
                return ResourceManager.GetString("StrFPGAVariantFormatShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FPGA variant not selected..
        /// </summary>
        public static string StrFPGAVariantNotSelected {
            get {
                return ResourceManager.GetString("StrFPGAVariantNotSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FPGA ver:.
        /// </summary>
        public static string StrFPGAVer_ {
            get {
                return ResourceManager.GetString("StrFPGAVer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A firmware update to the FPGA is suggest on this controller. No impact to your application other then faster performance..
        /// </summary>
        public static string StrFPGAVersionInfo {
            get {
                return ResourceManager.GetString("StrFPGAVersionInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free memory:.
        /// </summary>
        public static string StrFreeMemory {
            get {
                return ResourceManager.GetString("StrFreeMemory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free memory:.
        /// </summary>
        public static string StrFreeMemoryInfo {
            get {
                return ResourceManager.GetString("StrFreeMemoryInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free program space:.
        /// </summary>
        public static string StrFreeProgramSpace_ {
            get {
                return ResourceManager.GetString("StrFreeProgramSpace_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From:.
        /// </summary>
        public static string StrFrom_ {
            get {
                return ResourceManager.GetString("StrFrom_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Functionality checking ...
        /// </summary>
        public static string StrFunctionalityChecking {
            get {
                return ResourceManager.GetString("StrFunctionalityChecking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Functions.
        /// </summary>
        public static string StrFunctions {
            get {
                return ResourceManager.GetString("StrFunctions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FUNCTION statement.
        /// </summary>
        public static string StrFUNCTIONStatement {
            get {
                return ResourceManager.GetString("StrFUNCTIONStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signals the beginning of the function definition..
        /// </summary>
        public static string StrFUNCTIONStatementDescription {
            get {
                return ResourceManager.GetString("StrFUNCTIONStatementDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Function with this name already exists..
        /// </summary>
        public static string StrFunctionWithThisNameAlreadyExists {
            get {
                return ResourceManager.GetString("StrFunctionWithThisNameAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FWD_JOG for axis {0} changed from {1} to {2}.
        /// </summary>
        public static string StrFWD_JOG_0_to_1 {
            get {
                return ResourceManager.GetString("StrFWD_JOG_0_to_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FWD_JOG for axis {0} is {1}.
        /// </summary>
        public static string StrFWD_JOG_is_0 {
            get {
                return ResourceManager.GetString("StrFWD_JOG_is_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FWD_JOG for axis {0} is {1} and REV_JOG is {2}.
        /// </summary>
        public static string StrFWD_JOG_is_0_and_REV_JOG_is_1 {
            get {
                return ResourceManager.GetString("StrFWD_JOG_is_0_and_REV_JOG_is_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate....
        /// </summary>
        public static string StrGenerate {
            get {
                return ResourceManager.GetString("StrGenerate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate New Project Key.
        /// </summary>
        public static string StrGenerateNewProjectKey {
            get {
                return ResourceManager.GetString("StrGenerateNewProjectKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate a new project encryption key and update controller..
        /// </summary>
        public static string StrGenerateNewProjectKeyDescription {
            get {
                return ResourceManager.GetString("StrGenerateNewProjectKeyDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate OEM Validation Keys... .
        /// </summary>
        public static string StrGenerateOemValidationKeys {
            get {
                return ResourceManager.GetString("StrGenerateOemValidationKeys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate project key report for user.
        /// </summary>
        public static string StrGenerateProjectKeyDescription {
            get {
                return ResourceManager.GetString("StrGenerateProjectKeyDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate Project Key for a User.
        /// </summary>
        public static string StrGenerateProjectKeyForAUser {
            get {
                return ResourceManager.GetString("StrGenerateProjectKeyForAUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate User Validation Keys... .
        /// </summary>
        public static string StrGenerateUserValidationKeys {
            get {
                return ResourceManager.GetString("StrGenerateUserValidationKeys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar To create a new project encryption key, update the controller, and generate reports..
        /// </summary>
        public static string StrGenerateValidationKeysDescription {
            get {
                return ResourceManager.GetString("StrGenerateValidationKeysDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Globals.
        /// </summary>
        public static string StrGlobals {
            get {
                return ResourceManager.GetString("StrGlobals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Global variables.
        /// </summary>
        public static string StrGlobalVariables {
            get {
                return ResourceManager.GetString("StrGlobalVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go.
        /// </summary>
        public static string StrGo {
            get {
                return ResourceManager.GetString("StrGo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go and Close.
        /// </summary>
        public static string StrGoAndClose {
            get {
                return ResourceManager.GetString("StrGoAndClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GOSUB statement.
        /// </summary>
        public static string StrGOSUBStatement {
            get {
                return ResourceManager.GetString("StrGOSUBStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Branches execution to a specified label..
        /// </summary>
        public static string StrGOSUBStatementDescription {
            get {
                return ResourceManager.GetString("StrGOSUBStatementDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go to....
        /// </summary>
        public static string StrGoTo {
            get {
                return ResourceManager.GetString("StrGoTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go To Definition.
        /// </summary>
        public static string StrGoToDefinition {
            get {
                return ResourceManager.GetString("StrGoToDefinition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go to download.
        /// </summary>
        public static string StrGoToDownload {
            get {
                return ResourceManager.GetString("StrGoToDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GOTO statement.
        /// </summary>
        public static string StrGOTOStatement {
            get {
                return ResourceManager.GetString("StrGOTOStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Branches execution to a specified label..
        /// </summary>
        public static string StrGOTOStatementDescription {
            get {
                return ResourceManager.GetString("StrGOTOStatementDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HALT command will be sent to the controller...
        /// </summary>
        public static string StrHALTCommandWillBeSent___ {
            get {
                return ResourceManager.GetString("StrHALTCommandWillBeSent___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Halting.
        /// </summary>
        public static string StrHalting {
            get {
                return ResourceManager.GetString("StrHalting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Halt Progams.
        /// </summary>
        public static string StrHaltProgams {
            get {
                return ResourceManager.GetString("StrHaltProgams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Halt Programs.
        /// </summary>
        public static string StrHaltPrograms {
            get {
                return ResourceManager.GetString("StrHaltPrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to has been added to project.
        /// </summary>
        public static string StrHasBeenAddedToProject {
            get {
                return ResourceManager.GetString("StrHasBeenAddedToProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hash.
        /// </summary>
        public static string StrHash {
            get {
                return ResourceManager.GetString("StrHash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Help file:.
        /// </summary>
        public static string StrHelpFile_ {
            get {
                return ResourceManager.GetString("StrHelpFile_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hidden.
        /// </summary>
        public static string StrHidden {
            get {
                return ResourceManager.GetString("StrHidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to hidden files.
        /// </summary>
        public static string StrHiddenFiles_LowerCase {
            get {
                return ResourceManager.GetString("StrHiddenFiles_LowerCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High.
        /// </summary>
        public static string StrHigh {
            get {
                return ResourceManager.GetString("StrHigh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hint.
        /// </summary>
        public static string StrHint {
            get {
                return ResourceManager.GetString("StrHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HMI port.
        /// </summary>
        public static string StrHMIPort {
            get {
                return ResourceManager.GetString("StrHMIPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hmm?.
        /// </summary>
        public static string StrHmm {
            get {
                return ResourceManager.GetString("StrHmm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Holding down Shift key during startup will reports the controller into safe mode..
        /// </summary>
        public static string StrHoldingDownShiftKeyDuringStartup {
            get {
                return ResourceManager.GetString("StrHoldingDownShiftKeyDuringStartup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HostLink master.
        /// </summary>
        public static string StrHostlinkMaster {
            get {
                return ResourceManager.GetString("StrHostlinkMaster", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HostLink slave.
        /// </summary>
        public static string StrHostlinkSlave {
            get {
                return ResourceManager.GetString("StrHostlinkSlave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert.
        /// </summary>
        public static string StrI_nsert {
            get {
                return ResourceManager.GetString("StrI_nsert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Icon.
        /// </summary>
        public static string StrIcon {
            get {
                return ResourceManager.GetString("StrIcon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Id:.
        /// </summary>
        public static string StrId_ {
            get {
                return ResourceManager.GetString("StrId_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID already in use!.
        /// </summary>
        public static string StrIDAlreadyInUse {
            get {
                return ResourceManager.GetString("StrIDAlreadyInUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IEC port.
        /// </summary>
        public static string StrIECPort {
            get {
                return ResourceManager.GetString("StrIECPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IF statement.
        /// </summary>
        public static string StrIFStatement {
            get {
                return ResourceManager.GetString("StrIFStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conditional execution of one or more statements..
        /// </summary>
        public static string StrIFStatementDescription {
            get {
                return ResourceManager.GetString("StrIFStatementDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignore.
        /// </summary>
        public static string StrIgnore {
            get {
                return ResourceManager.GetString("StrIgnore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignore changes to file contents.
        /// </summary>
        public static string StrIgnoreChangesToFileContents {
            get {
                return ResourceManager.GetString("StrIgnoreChangesToFileContents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Immediately synchronize selected change(s)...
        /// </summary>
        public static string StrImmediatelySynchronizeChanges___ {
            get {
                return ResourceManager.GetString("StrImmediatelySynchronizeChanges___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import.
        /// </summary>
        public static string StrImport {
            get {
                return ResourceManager.GetString("StrImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import....
        /// </summary>
        public static string StrImport___ {
            get {
                return ResourceManager.GetString("StrImport___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import files and add to project (details).
        /// </summary>
        public static string StrImportAndAddToProject__Details {
            get {
                return ResourceManager.GetString("StrImportAndAddToProject__Details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Important:.
        /// </summary>
        public static string StrImportant_ {
            get {
                return ResourceManager.GetString("StrImportant_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to * Import axes parameters settings.
        /// </summary>
        public static string StrImportAxesParametersSettings {
            get {
                return ResourceManager.GetString("StrImportAxesParametersSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import profiles from a text into the table. The text must contain data that is separated by tab, space, new line. Profiles should be separated from the axis data by nine ; (semi-colomn) characters..
        /// </summary>
        public static string StrImportContentProfilesApply {
            get {
                return ResourceManager.GetString("StrImportContentProfilesApply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Imported values.
        /// </summary>
        public static string StrImportedValues {
            get {
                return ResourceManager.GetString("StrImportedValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Importing the backup onto the controller....
        /// </summary>
        public static string StrImportingTheBackupOntoTheController {
            get {
                return ResourceManager.GetString("StrImportingTheBackupOntoTheController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Importing the project onto the controller....
        /// </summary>
        public static string StrImportingTheProjectOntoTheController {
            get {
                return ResourceManager.GetString("StrImportingTheProjectOntoTheController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import item key within group.
        /// </summary>
        public static string StrImportItemKeyForGroup {
            get {
                return ResourceManager.GetString("StrImportItemKeyForGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import item key no group.
        /// </summary>
        public static string StrImportItemKeyNoGroup {
            get {
                return ResourceManager.GetString("StrImportItemKeyNoGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Package {0} was not imported in project..
        /// </summary>
        public static string StrImportPackageInProject {
            get {
                return ResourceManager.GetString("StrImportPackageInProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import {0} added package(s), skip {1} package(s).
        /// </summary>
        public static string StrImportPackages_0_SkipPackages_1_ {
            get {
                return ResourceManager.GetString("StrImportPackages_0_SkipPackages_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Project.
        /// </summary>
        public static string StrImportProject {
            get {
                return ResourceManager.GetString("StrImportProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import settings:.
        /// </summary>
        public static string StrImportSettings_ {
            get {
                return ResourceManager.GetString("StrImportSettings_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import types.
        /// </summary>
        public static string StrImportTypes {
            get {
                return ResourceManager.GetString("StrImportTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import values.
        /// </summary>
        public static string StrImportValues {
            get {
                return ResourceManager.GetString("StrImportValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import variables.
        /// </summary>
        public static string StrImportVariables {
            get {
                return ResourceManager.GetString("StrImportVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In.
        /// </summary>
        public static string StrIn {
            get {
                return ResourceManager.GetString("StrIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inactive.
        /// </summary>
        public static string StrInactive {
            get {
                return ResourceManager.GetString("StrInactive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inactive axis.
        /// </summary>
        public static string StrInactiveAxis {
            get {
                return ResourceManager.GetString("StrInactiveAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inactive Caret.
        /// </summary>
        public static string StrInactiveCaret {
            get {
                return ResourceManager.GetString("StrInactiveCaret", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include.
        /// </summary>
        public static string StrInclude {
            get {
                return ResourceManager.GetString("StrInclude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include controller data.
        /// </summary>
        public static string StrIncludeControllerData {
            get {
                return ResourceManager.GetString("StrIncludeControllerData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include desktop layout.
        /// </summary>
        public static string StrIncludeDesktopLayout {
            get {
                return ResourceManager.GetString("StrIncludeDesktopLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include time stamp.
        /// </summary>
        public static string StrIncludeTimeStamp {
            get {
                return ResourceManager.GetString("StrIncludeTimeStamp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include tool configuration.
        /// </summary>
        public static string StrIncludeToolConfiguration {
            get {
                return ResourceManager.GetString("StrIncludeToolConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Including backups.
        /// </summary>
        public static string StrIncludingBackups {
            get {
                return ResourceManager.GetString("StrIncludingBackups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Including hidden files.
        /// </summary>
        public static string StrIncludingHiddenFiles {
            get {
                return ResourceManager.GetString("StrIncludingHiddenFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Incorrect value for FWD_JOG received for axis {0}..
        /// </summary>
        public static string StrIncorrectValueForFWD_JOGReceivedForAxis_0_ {
            get {
                return ResourceManager.GetString("StrIncorrectValueForFWD_JOGReceivedForAxis_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Incorrect value for JOGSPEED received for axis {0}..
        /// </summary>
        public static string StrIncorrectValueForJOGSPEEDReceivedForAxis_0_ {
            get {
                return ResourceManager.GetString("StrIncorrectValueForJOGSPEEDReceivedForAxis_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I understand the risks, let me continue..
        /// </summary>
        public static string StrInderstandRisksLetMeContinue {
            get {
                return ResourceManager.GetString("StrInderstandRisksLetMeContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initializing....
        /// </summary>
        public static string StrInitializing_ {
            get {
                return ResourceManager.GetString("StrInitializing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initializing axes parameters...
        /// </summary>
        public static string StrInitializingAxesInfo {
            get {
                return ResourceManager.GetString("StrInitializingAxesInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initializing devices...
        /// </summary>
        public static string StrInitializingDevices___ {
            get {
                return ResourceManager.GetString("StrInitializingDevices___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial value.
        /// </summary>
        public static string StrInitialValue {
            get {
                return ResourceManager.GetString("StrInitialValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Set, value is inherited from software tools.
        /// </summary>
        public static string StrInitialValueNotSet {
            get {
                return ResourceManager.GetString("StrInitialValueNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initiate FTP Transfer....
        /// </summary>
        public static string StrInitiateFTPTransfer_ {
            get {
                return ResourceManager.GetString("StrInitiateFTPTransfer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insert.
        /// </summary>
        public static string StrInsert {
            get {
                return ResourceManager.GetString("StrInsert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inserted.
        /// </summary>
        public static string StrInserted {
            get {
                return ResourceManager.GetString("StrInserted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inserting line.
        /// </summary>
        public static string StrInsertingLine {
            get {
                return ResourceManager.GetString("StrInsertingLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inserting line: &apos;{0}&apos;.
        /// </summary>
        public static string StrInsertingLine_0_ {
            get {
                return ResourceManager.GetString("StrInsertingLine_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed.
        /// </summary>
        public static string StrInstalled {
            get {
                return ResourceManager.GetString("StrInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed (&apos;{0}&apos; missing).
        /// </summary>
        public static string StrInstalled_0_Missing_ {
            get {
                return ResourceManager.GetString("StrInstalled_0_Missing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed templates.
        /// </summary>
        public static string StrInstalledTemplates {
            get {
                return ResourceManager.GetString("StrInstalledTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed template with this name already exists..
        /// </summary>
        public static string StrInstalledTemplateWithThisNameExists {
            get {
                return ResourceManager.GetString("StrInstalledTemplateWithThisNameExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install update from a file....
        /// </summary>
        public static string StrInstallUpdateFromAFile {
            get {
                return ResourceManager.GetString("StrInstallUpdateFromAFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intelligent Drives.
        /// </summary>
        public static string StrIntelligentDrives {
            get {
                return ResourceManager.GetString("StrIntelligentDrives", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Intelligent Drives not supported.
        /// </summary>
        public static string StrIntelligentDrivesNotSupported {
            get {
                return ResourceManager.GetString("StrIntelligentDrivesNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interface.
        /// </summary>
        public static string StrInterface {
            get {
                return ResourceManager.GetString("StrInterface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An interface enumeration error occurred.
        ///
        ///This indicates a problem with your network settings..
        /// </summary>
        public static string StrInterfaceEnumerationErrorOccurred {
            get {
                return ResourceManager.GetString("StrInterfaceEnumerationErrorOccurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interface scan.
        /// </summary>
        public static string StrInterfaceScan {
            get {
                return ResourceManager.GetString("StrInterfaceScan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid backup &apos;{0}&apos; ignored. {1}.
        /// </summary>
        public static string StrInvalidBackup_0_Ignored_1_ {
            get {
                return ResourceManager.GetString("StrInvalidBackup_0_Ignored_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid backup file name..
        /// </summary>
        public static string StrInvalidBackupFileName {
            get {
                return ResourceManager.GetString("StrInvalidBackupFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An invalid character was present in the editor, please check if there is some kind of clipboard paste, and reset the buffer states..
        /// </summary>
        public static string StrInvalidCharacterInEditor {
            get {
                return ResourceManager.GetString("StrInvalidCharacterInEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid controller security code..
        /// </summary>
        public static string StrInvalidControllerSecurityCode {
            get {
                return ResourceManager.GetString("StrInvalidControllerSecurityCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid DAC range, DAC range should be between -10 and 10 or between 0 and 10..
        /// </summary>
        public static string StrInvalidDACRange {
            get {
                return ResourceManager.GetString("StrInvalidDACRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid data Format, expecting starting index followed by one or more values separated by &apos;,&apos; or &apos;;&apos;..
        /// </summary>
        public static string StrInvalidDataFormat_ExpectingStartingIndexFollowedByOneOrMoreValuesSeparatedBy_ {
            get {
                return ResourceManager.GetString("StrInvalidDataFormat_ExpectingStartingIndexFollowedByOneOrMoreValuesSeparatedBy_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid data Format, expecting starting index separated by &apos;,&apos; or &apos;;&apos;, followed by one or more values separated by &apos;,&apos; or &apos;;&apos; or use &apos;:&apos; character to specify range..
        /// </summary>
        public static string StrInvalidDataFormat_ExpectingStartingIndexSeparatedBy_Or_AndFollowedByOneOrMoreValuesSeparatedBy_ {
            get {
                return ResourceManager.GetString("StrInvalidDataFormat_ExpectingStartingIndexSeparatedBy_Or_AndFollowedByOneOrMoreValuesSeparatedBy_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid first dimension.
        /// </summary>
        public static string StrInvalidFirstDimension {
            get {
                return ResourceManager.GetString("StrInvalidFirstDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid OEM security code..
        /// </summary>
        public static string StrInvalidOEMSecurityCode {
            get {
                return ResourceManager.GetString("StrInvalidOEMSecurityCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid project path.
        /// </summary>
        public static string StrInvalidProjectPath {
            get {
                return ResourceManager.GetString("StrInvalidProjectPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid response returned by update server..
        /// </summary>
        public static string StrInvalidResponseReturnedByUpdateServer {
            get {
                return ResourceManager.GetString("StrInvalidResponseReturnedByUpdateServer", resourceCulture);
            }
        }
    }
}
