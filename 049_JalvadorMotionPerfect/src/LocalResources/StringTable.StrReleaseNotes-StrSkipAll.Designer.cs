namespace Jalvador.MotionPerfect.LocalResources
{
    public partial class StringTable {
        
        public static string StrReleaseNotes_ {
            get {
                return ResourceManager.GetString("StrReleaseNotes_", resourceCulture);
            }
        }
        public static string StrReleaseNotesFileIsMissing {
            get {
                return ResourceManager.GetString("StrReleaseNotesFileIsMissing", resourceCulture);
            }
        }
        public static string StrReleaseNotesWindow {
            get {
                return ResourceManager.GetString("StrReleaseNotesWindow", resourceCulture);
            }
        }
        public static string StrReload {
            get {
                return ResourceManager.GetString("StrReload", resourceCulture);
            }
        }
        public static string StrRememberThisProjectKey {
            get {
                return ResourceManager.GetString("StrRememberThisProjectKey", resourceCulture);
            }
        }
        public static string StrRemoteAxes {
            get {
                return ResourceManager.GetString("StrRemoteAxes", resourceCulture);
            }
        }
        public static string StrRemoteAxes_0_ {
            get {
                return ResourceManager.GetString("StrRemoteAxes_0_", resourceCulture);
            }
        }
        public static string StrRemoteAxesDescription {
            get {
                return ResourceManager.GetString("StrRemoteAxesDescription", resourceCulture);
            }
        }
        public static string StrRemoteDriveError {
            get {
                return ResourceManager.GetString("StrRemoteDriveError", resourceCulture);
            }
        }
        public static string StrREMOTEEndOfJalvadorPCActiveXSynchronousLink {
            get {
                return ResourceManager.GetString("StrREMOTEEndOfJalvadorPCActiveXSynchronousLink", resourceCulture);
            }
        }
        public static string StrRemotePort {
            get {
                return ResourceManager.GetString("StrRemotePort", resourceCulture);
            }
        }
        public static string StrRemoteProjectData {
            get {
                return ResourceManager.GetString("StrRemoteProjectData", resourceCulture);
            }
        }
        public static string StrRemoteState_ {
            get {
                return ResourceManager.GetString("StrRemoteState_", resourceCulture);
            }
        }
        public static string StrRemove {
            get {
                return ResourceManager.GetString("StrRemove", resourceCulture);
            }
        }
        public static string StrRemove_0_plugin {
            get {
                return ResourceManager.GetString("StrRemove_0_plugin", resourceCulture);
            }
        }
        public static string StrRemovedItems_ {
            get {
                return ResourceManager.GetString("StrRemovedItems_", resourceCulture);
            }
        }
        public static string StrRemovePackage_ {
            get {
                return ResourceManager.GetString("StrRemovePackage_", resourceCulture);
            }
        }
        public static string StrRemovePlugin {
            get {
                return ResourceManager.GetString("StrRemovePlugin", resourceCulture);
            }
        }
        public static string StrRemoveSettings {
            get {
                return ResourceManager.GetString("StrRemoveSettings", resourceCulture);
            }
        }
        public static string StrRemoveSettingsFromX {
            get {
                return ResourceManager.GetString("StrRemoveSettingsFromX", resourceCulture);
            }
        }
        public static string StrRemoveThePackageAndAllBelongingItemsFromTheProject {
            get {
                return ResourceManager.GetString("StrRemoveThePackageAndAllBelongingItemsFromTheProject", resourceCulture);
            }
        }
        public static string StrRemovingBackups {
            get {
                return ResourceManager.GetString("StrRemovingBackups", resourceCulture);
            }
        }
        public static string StrRemovingItemsOnlyAllowedInSyncMode {
            get {
                return ResourceManager.GetString("StrRemovingItemsOnlyAllowedInSyncMode", resourceCulture);
            }
        }
        public static string StrRemovingItemThatDoesNotBelongToTheProject {
            get {
                return ResourceManager.GetString("StrRemovingItemThatDoesNotBelongToTheProject", resourceCulture);
            }
        }
        public static string StrRename_ {
            get {
                return ResourceManager.GetString("StrRename_", resourceCulture);
            }
        }
        public static string StrRenameLayout {
            get {
                return ResourceManager.GetString("StrRenameLayout", resourceCulture);
            }
        }
        public static string StrRenamingItemThatDoesNotBelongToTheProject {
            get {
                return ResourceManager.GetString("StrRenamingItemThatDoesNotBelongToTheProject", resourceCulture);
            }
        }
        public static string StrRenamingProjectItemWithFixedName {
            get {
                return ResourceManager.GetString("StrRenamingProjectItemWithFixedName", resourceCulture);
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
        public static string StrReplace {
            get {
                return ResourceManager.GetString("StrReplace", resourceCulture);
            }
        }
        public static string StrReplace_0_of_1_with_2 {
            get {
                return ResourceManager.GetString("StrReplace_0_of_1_with_2", resourceCulture);
            }
        }
        public static string StrReplaceAll {
            get {
                return ResourceManager.GetString("StrReplaceAll", resourceCulture);
            }
        }
        public static string StrReplacedXMatches {
            get {
                return ResourceManager.GetString("StrReplacedXMatches", resourceCulture);
            }
        }
        public static string StrReplacementCharacterIsZeroOrNotAValidASCIICharacter {
            get {
                return ResourceManager.GetString("StrReplacementCharacterIsZeroOrNotAValidASCIICharacter", resourceCulture);
            }
        }
        public static string StrReplaceWith {
            get {
                return ResourceManager.GetString("StrReplaceWith", resourceCulture);
            }
        }
        public static string StrReplaceWith_ {
            get {
                return ResourceManager.GetString("StrReplaceWith_", resourceCulture);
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
        public static string StrReProgram {
            get {
                return ResourceManager.GetString("StrReProgram", resourceCulture);
            }
        }
        public static string StrRequireMinimumFirmwareVersion {
            get {
                return ResourceManager.GetString("StrRequireMinimumFirmwareVersion", resourceCulture);
            }
        }
        public static string StrResetAll {
            get {
                return ResourceManager.GetString("StrResetAll", resourceCulture);
            }
        }
        public static string StrResetAllDescription {
            get {
                return ResourceManager.GetString("StrResetAllDescription", resourceCulture);
            }
        }
        public static string StrResetController {
            get {
                return ResourceManager.GetString("StrResetController", resourceCulture);
            }
        }
        public static string StrResetControllerModifiedMC_CONFIG {
            get {
                return ResourceManager.GetString("StrResetControllerModifiedMC_CONFIG", resourceCulture);
            }
        }
        public static string StrResetControllerNow {
            get {
                return ResourceManager.GetString("StrResetControllerNow", resourceCulture);
            }
        }
        public static string StrResetDesktopDescription {
            get {
                return ResourceManager.GetString("StrResetDesktopDescription", resourceCulture);
            }
        }
        public static string StrResetDesktopSettings {
            get {
                return ResourceManager.GetString("StrResetDesktopSettings", resourceCulture);
            }
        }
        public static string StrResetLogFiles {
            get {
                return ResourceManager.GetString("StrResetLogFiles", resourceCulture);
            }
        }
        public static string StrResetMC {
            get {
                return ResourceManager.GetString("StrResetMC", resourceCulture);
            }
        }
        public static string StrResetParametersVisibility {
            get {
                return ResourceManager.GetString("StrResetParametersVisibility", resourceCulture);
            }
        }
        public static string StrResetTheVisibilityOfTheParameters___ {
            get {
                return ResourceManager.GetString("StrResetTheVisibilityOfTheParameters___", resourceCulture);
            }
        }
        public static string StrResettingController {
            get {
                return ResourceManager.GetString("StrResettingController", resourceCulture);
            }
        }
        public static string StrResetToDefault {
            get {
                return ResourceManager.GetString("StrResetToDefault", resourceCulture);
            }
        }
        public static string StrResetToDefaults {
            get {
                return ResourceManager.GetString("StrResetToDefaults", resourceCulture);
            }
        }
        public static string StrResizeImage {
            get {
                return ResourceManager.GetString("StrResizeImage", resourceCulture);
            }
        }
        public static string StrResolve___ {
            get {
                return ResourceManager.GetString("StrResolve___", resourceCulture);
            }
        }
        public static string StrResolveEncryptionTypeDescription {
            get {
                return ResourceManager.GetString("StrResolveEncryptionTypeDescription", resourceCulture);
            }
        }
        public static string StrResolveProjectKeyDescription {
            get {
                return ResourceManager.GetString("StrResolveProjectKeyDescription", resourceCulture);
            }
        }
        public static string StrRestart_ {
            get {
                return ResourceManager.GetString("StrRestart_", resourceCulture);
            }
        }
        public static string StrRestartSoftware {
            get {
                return ResourceManager.GetString("StrRestartSoftware", resourceCulture);
            }
        }
        public static string StrRestoreOriginalRange {
            get {
                return ResourceManager.GetString("StrRestoreOriginalRange", resourceCulture);
            }
        }
        public static string StrRestoreProjectFromBackup {
            get {
                return ResourceManager.GetString("StrRestoreProjectFromBackup", resourceCulture);
            }
        }
        public static string StrRetain {
            get {
                return ResourceManager.GetString("StrRetain", resourceCulture);
            }
        }
        public static string StrRetryConnectionAttempt {
            get {
                return ResourceManager.GetString("StrRetryConnectionAttempt", resourceCulture);
            }
        }
        public static string StrRetypeCode {
            get {
                return ResourceManager.GetString("StrRetypeCode", resourceCulture);
            }
        }
        public static string StrREV_JOG_0_to_1 {
            get {
                return ResourceManager.GetString("StrREV_JOG_0_to_1", resourceCulture);
            }
        }
        public static string StrREV_JOG_is_0 {
            get {
                return ResourceManager.GetString("StrREV_JOG_is_0", resourceCulture);
            }
        }
        public static string StrReverse {
            get {
                return ResourceManager.GetString("StrReverse", resourceCulture);
            }
        }
        public static string StrRevertSelectedBackupDetails {
            get {
                return ResourceManager.GetString("StrRevertSelectedBackupDetails", resourceCulture);
            }
        }
        public static string StrRobotProjectSaved {
            get {
                return ResourceManager.GetString("StrRobotProjectSaved", resourceCulture);
            }
        }
        public static string StrRobotProjectSavedTo_ {
            get {
                return ResourceManager.GetString("StrRobotProjectSavedTo_", resourceCulture);
            }
        }
        public static string StrRTEXSlot {
            get {
                return ResourceManager.GetString("StrRTEXSlot", resourceCulture);
            }
        }
        public static string StrRun {
            get {
                return ResourceManager.GetString("StrRun", resourceCulture);
            }
        }
        public static string StrRunAutorun {
            get {
                return ResourceManager.GetString("StrRunAutorun", resourceCulture);
            }
        }
        public static string StrRunDiskCleanUp {
            get {
                return ResourceManager.GetString("StrRunDiskCleanUp", resourceCulture);
            }
        }
        public static string StrRunning {
            get {
                return ResourceManager.GetString("StrRunning", resourceCulture);
            }
        }
        public static string StrRunningDifferentVersionsOfMotionPerfect___ {
            get {
                return ResourceManager.GetString("StrRunningDifferentVersionsOfMotionPerfect___", resourceCulture);
            }
        }
        public static string StrRunningPowerUpPrograms {
            get {
                return ResourceManager.GetString("StrRunningPowerUpPrograms", resourceCulture);
            }
        }
        public static string StrRunNone {
            get {
                return ResourceManager.GetString("StrRunNone", resourceCulture);
            }
        }
        public static string StrRunSystemDiskCleanUpUtility {
            get {
                return ResourceManager.GetString("StrRunSystemDiskCleanUpUtility", resourceCulture);
            }
        }
        public static string StrRuntimeError {
            get {
                return ResourceManager.GetString("StrRuntimeError", resourceCulture);
            }
        }
        public static string StrRuntimeErrorIn_0_1_ {
            get {
                return ResourceManager.GetString("StrRuntimeErrorIn_0_1_", resourceCulture);
            }
        }
        public static string StrRunType {
            get {
                return ResourceManager.GetString("StrRunType", resourceCulture);
            }
        }
        public static string StrSameKeyAndGroup {
            get {
                return ResourceManager.GetString("StrSameKeyAndGroup", resourceCulture);
            }
        }
        public static string StrSameKeyAndGroupDetais {
            get {
                return ResourceManager.GetString("StrSameKeyAndGroupDetais", resourceCulture);
            }
        }
        public static string StrSave {
            get {
                return ResourceManager.GetString("StrSave", resourceCulture);
            }
        }
        public static string StrSave___ {
            get {
                return ResourceManager.GetString("StrSave___", resourceCulture);
            }
        }
        public static string StrSaveAs {
            get {
                return ResourceManager.GetString("StrSaveAs", resourceCulture);
            }
        }
        public static string StrSaveAs_ {
            get {
                return ResourceManager.GetString("StrSaveAs_", resourceCulture);
            }
        }
        public static string StrSaveChanges {
            get {
                return ResourceManager.GetString("StrSaveChanges", resourceCulture);
            }
        }
        public static string StrSaveChangesToGlobalDataTypes_ {
            get {
                return ResourceManager.GetString("StrSaveChangesToGlobalDataTypes_", resourceCulture);
            }
        }
        public static string StrSaveLayoutAndToolConfiguration {
            get {
                return ResourceManager.GetString("StrSaveLayoutAndToolConfiguration", resourceCulture);
            }
        }
        public static string StrSaveProject {
            get {
                return ResourceManager.GetString("StrSaveProject", resourceCulture);
            }
        }
        public static string StrSaveRobotProjectDetails_LoadProject {
            get {
                return ResourceManager.GetString("StrSaveRobotProjectDetails_LoadProject", resourceCulture);
            }
        }
        public static string StrSaveRobotProjectDetails_NewProject {
            get {
                return ResourceManager.GetString("StrSaveRobotProjectDetails_NewProject", resourceCulture);
            }
        }
        public static string StrSaveToFile_ {
            get {
                return ResourceManager.GetString("StrSaveToFile_", resourceCulture);
            }
        }
        public static string StrSavingUnknownItemNotSupported {
            get {
                return ResourceManager.GetString("StrSavingUnknownItemNotSupported", resourceCulture);
            }
        }
        public static string StrScanError0 {
            get {
                return ResourceManager.GetString("StrScanError0", resourceCulture);
            }
        }
        public static string StrScanningModules {
            get {
                return ResourceManager.GetString("StrScanningModules", resourceCulture);
            }
        }
        public static string StrSDCardFirmwareWarningAppendix {
            get {
                return ResourceManager.GetString("StrSDCardFirmwareWarningAppendix", resourceCulture);
            }
        }
        public static string StrSDCardInserted {
            get {
                return ResourceManager.GetString("StrSDCardInserted", resourceCulture);
            }
        }
        public static string StrSDCardNotAccessible_0_ {
            get {
                return ResourceManager.GetString("StrSDCardNotAccessible_0_", resourceCulture);
            }
        }
        public static string StrSDCardNotInserted {
            get {
                return ResourceManager.GetString("StrSDCardNotInserted", resourceCulture);
            }
        }
        public static string StrSDCardNotSupported {
            get {
                return ResourceManager.GetString("StrSDCardNotSupported", resourceCulture);
            }
        }
        public static string StrSDCardRemoved {
            get {
                return ResourceManager.GetString("StrSDCardRemoved", resourceCulture);
            }
        }
        public static string StrSDDirectoryCannotBeCreated {
            get {
                return ResourceManager.GetString("StrSDDirectoryCannotBeCreated", resourceCulture);
            }
        }
        public static string StrSDDirectoryCannotBeMadeCurrent {
            get {
                return ResourceManager.GetString("StrSDDirectoryCannotBeMadeCurrent", resourceCulture);
            }
        }
        public static string StrSearchUp {
            get {
                return ResourceManager.GetString("StrSearchUp", resourceCulture);
            }
        }
        public static string StrSecondDimensionIsEmpty {
            get {
                return ResourceManager.GetString("StrSecondDimensionIsEmpty", resourceCulture);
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
        public static string StrSecurityCode {
            get {
                return ResourceManager.GetString("StrSecurityCode", resourceCulture);
            }
        }
        public static string StrSecurityCodeBig {
            get {
                return ResourceManager.GetString("StrSecurityCodeBig", resourceCulture);
            }
        }
        public static string StrSecurityKey {
            get {
                return ResourceManager.GetString("StrSecurityKey", resourceCulture);
            }
        }
        public static string StrSelect {
            get {
                return ResourceManager.GetString("StrSelect", resourceCulture);
            }
        }
        public static string StrSELECT_CASEStatement {
            get {
                return ResourceManager.GetString("StrSELECT_CASEStatement", resourceCulture);
            }
        }
        public static string StrSELECT_CASEStatementDescription {
            get {
                return ResourceManager.GetString("StrSELECT_CASEStatementDescription", resourceCulture);
            }
        }
        public static string StrSelectAdditionalElementsForProjectTemplate {
            get {
                return ResourceManager.GetString("StrSelectAdditionalElementsForProjectTemplate", resourceCulture);
            }
        }
        public static string StrSelectADifferentProject {
            get {
                return ResourceManager.GetString("StrSelectADifferentProject", resourceCulture);
            }
        }
        public static string StrSelectAll {
            get {
                return ResourceManager.GetString("StrSelectAll", resourceCulture);
            }
        }
        public static string StrSelectAllAutomatic {
            get {
                return ResourceManager.GetString("StrSelectAllAutomatic", resourceCulture);
            }
        }
        public static string StrSelectAProgramToEdit {
            get {
                return ResourceManager.GetString("StrSelectAProgramToEdit", resourceCulture);
            }
        }
        public static string StrSelectAProgramToExport {
            get {
                return ResourceManager.GetString("StrSelectAProgramToExport", resourceCulture);
            }
        }
        public static string StrSelectAProjectAndProgramsForTemplate {
            get {
                return ResourceManager.GetString("StrSelectAProjectAndProgramsForTemplate", resourceCulture);
            }
        }
        public static string StrSelectAProjectToEncrypt {
            get {
                return ResourceManager.GetString("StrSelectAProjectToEncrypt", resourceCulture);
            }
        }
        public static string StrSelectAProjectToSyncWith {
            get {
                return ResourceManager.GetString("StrSelectAProjectToSyncWith", resourceCulture);
            }
        }
        public static string StrSelectAxes {
            get {
                return ResourceManager.GetString("StrSelectAxes", resourceCulture);
            }
        }
        public static string StrSelectAxes___ {
            get {
                return ResourceManager.GetString("StrSelectAxes___", resourceCulture);
            }
        }
        public static string StrSelectAxisParameters {
            get {
                return ResourceManager.GetString("StrSelectAxisParameters", resourceCulture);
            }
        }
        public static string StrSelectConfiguration {
            get {
                return ResourceManager.GetString("StrSelectConfiguration", resourceCulture);
            }
        }
        public static string StrSelectData {
            get {
                return ResourceManager.GetString("StrSelectData", resourceCulture);
            }
        }
        public static string StrSelectDataToIncludeToReportThisWillHelpResolveTheProblem {
            get {
                return ResourceManager.GetString("StrSelectDataToIncludeToReportThisWillHelpResolveTheProblem", resourceCulture);
            }
        }
        public static string StrSelectDevices {
            get {
                return ResourceManager.GetString("StrSelectDevices", resourceCulture);
            }
        }
        public static string StrSelectDevicesForWhichParametersAreToBeSavedInSTARTUPProgram {
            get {
                return ResourceManager.GetString("StrSelectDevicesForWhichParametersAreToBeSavedInSTARTUPProgram", resourceCulture);
            }
        }
        public static string StrSelectDifferentDestinationProject {
            get {
                return ResourceManager.GetString("StrSelectDifferentDestinationProject", resourceCulture);
            }
        }
        public static string StrSelectDifferentSourceProject {
            get {
                return ResourceManager.GetString("StrSelectDifferentSourceProject", resourceCulture);
            }
        }
        public static string StrSelectedParameters {
            get {
                return ResourceManager.GetString("StrSelectedParameters", resourceCulture);
            }
        }
        public static string StrSelectEncryptionType {
            get {
                return ResourceManager.GetString("StrSelectEncryptionType", resourceCulture);
            }
        }
        public static string StrSelectExecutableFile {
            get {
                return ResourceManager.GetString("StrSelectExecutableFile", resourceCulture);
            }
        }
        public static string StrSelectFilesToBeSaved {
            get {
                return ResourceManager.GetString("StrSelectFilesToBeSaved", resourceCulture);
            }
        }
        public static string StrSelectFolder_ {
            get {
                return ResourceManager.GetString("StrSelectFolder_", resourceCulture);
            }
        }
        public static string StrSelectFPGADescription {
            get {
                return ResourceManager.GetString("StrSelectFPGADescription", resourceCulture);
            }
        }
        public static string StrSelectFromRunningSimulators {
            get {
                return ResourceManager.GetString("StrSelectFromRunningSimulators", resourceCulture);
            }
        }
        public static string StrSelectHowToObtainProject {
            get {
                return ResourceManager.GetString("StrSelectHowToObtainProject", resourceCulture);
            }
        }
        public static string StrSelectItems {
            get {
                return ResourceManager.GetString("StrSelectItems", resourceCulture);
            }
        }
        public static string StrSelectItemsToDebug {
            get {
                return ResourceManager.GetString("StrSelectItemsToDebug", resourceCulture);
            }
        }
        public static string StrSelectItemsToDelete {
            get {
                return ResourceManager.GetString("StrSelectItemsToDelete", resourceCulture);
            }
        }
        public static string StrSelectItemsToIncludeInThePackageAndWhetherToEncryptThem {
            get {
                return ResourceManager.GetString("StrSelectItemsToIncludeInThePackageAndWhetherToEncryptThem", resourceCulture);
            }
        }
        public static string StrSelectItemToCopy {
            get {
                return ResourceManager.GetString("StrSelectItemToCopy", resourceCulture);
            }
        }
        public static string StrSelectItemToRename {
            get {
                return ResourceManager.GetString("StrSelectItemToRename", resourceCulture);
            }
        }
        public static string StrSelectItemToSaveToDisk {
            get {
                return ResourceManager.GetString("StrSelectItemToSaveToDisk", resourceCulture);
            }
        }
        public static string StrSelectPackageToBeAdded {
            get {
                return ResourceManager.GetString("StrSelectPackageToBeAdded", resourceCulture);
            }
        }
        public static string StrSelectProgramsToInclude {
            get {
                return ResourceManager.GetString("StrSelectProgramsToInclude", resourceCulture);
            }
        }
        public static string StrSelectProjectToEncryptDescription {
            get {
                return ResourceManager.GetString("StrSelectProjectToEncryptDescription", resourceCulture);
            }
        }
        public static string StrSelectTagsToFilterPackages {
            get {
                return ResourceManager.GetString("StrSelectTagsToFilterPackages", resourceCulture);
            }
        }
        public static string StrSelectTagsToFilterTemplates {
            get {
                return ResourceManager.GetString("StrSelectTagsToFilterTemplates", resourceCulture);
            }
        }
        public static string StrSelectWhatToIncludeInReport {
            get {
                return ResourceManager.GetString("StrSelectWhatToIncludeInReport", resourceCulture);
            }
        }
        public static string StrSelectWhereTheGeneratedCodeWillBeInserted_ {
            get {
                return ResourceManager.GetString("StrSelectWhereTheGeneratedCodeWillBeInserted_", resourceCulture);
            }
        }
        public static string StrSelectWhereToStoreEncryptedProject {
            get {
                return ResourceManager.GetString("StrSelectWhereToStoreEncryptedProject", resourceCulture);
            }
        }
        public static string StrSequenceNumber {
            get {
                return ResourceManager.GetString("StrSequenceNumber", resourceCulture);
            }
        }
        public static string StrSerial {
            get {
                return ResourceManager.GetString("StrSerial", resourceCulture);
            }
        }
        public static string StrSerialInfo {
            get {
                return ResourceManager.GetString("StrSerialInfo", resourceCulture);
            }
        }
        public static string StrSerialNo_ {
            get {
                return ResourceManager.GetString("StrSerialNo_", resourceCulture);
            }
        }
        public static string StrSerialNumber_ {
            get {
                return ResourceManager.GetString("StrSerialNumber_", resourceCulture);
            }
        }
        public static string StrSerialPort1 {
            get {
                return ResourceManager.GetString("StrSerialPort1", resourceCulture);
            }
        }
        public static string StrSerialPort2 {
            get {
                return ResourceManager.GetString("StrSerialPort2", resourceCulture);
            }
        }
        public static string StrSerialPortX {
            get {
                return ResourceManager.GetString("StrSerialPortX", resourceCulture);
            }
        }
        public static string StrSeries {
            get {
                return ResourceManager.GetString("StrSeries", resourceCulture);
            }
        }
        public static string StrServoPeriod {
            get {
                return ResourceManager.GetString("StrServoPeriod", resourceCulture);
            }
        }
        public static string StrSessionLog {
            get {
                return ResourceManager.GetString("StrSessionLog", resourceCulture);
            }
        }
        public static string StrSessionLogDetails {
            get {
                return ResourceManager.GetString("StrSessionLogDetails", resourceCulture);
            }
        }
        public static string StrSet {
            get {
                return ResourceManager.GetString("StrSet", resourceCulture);
            }
        }
        public static string StrSetAutorun {
            get {
                return ResourceManager.GetString("StrSetAutorun", resourceCulture);
            }
        }
        public static string StrSetCustomTime {
            get {
                return ResourceManager.GetString("StrSetCustomTime", resourceCulture);
            }
        }
        public static string StrSetLogFileViewer {
            get {
                return ResourceManager.GetString("StrSetLogFileViewer", resourceCulture);
            }
        }
        public static string StrSetNewParameters {
            get {
                return ResourceManager.GetString("StrSetNewParameters", resourceCulture);
            }
        }
        public static string StrSetProjectNameOnController {
            get {
                return ResourceManager.GetString("StrSetProjectNameOnController", resourceCulture);
            }
        }
        public static string StrSetSpeed {
            get {
                return ResourceManager.GetString("StrSetSpeed", resourceCulture);
            }
        }
        public static string StrSettings {
            get {
                return ResourceManager.GetString("StrSettings", resourceCulture);
            }
        }
        public static string StrSettings_ {
            get {
                return ResourceManager.GetString("StrSettings_", resourceCulture);
            }
        }
        public static string StrSetYourCommandHere {
            get {
                return ResourceManager.GetString("StrSetYourCommandHere", resourceCulture);
            }
        }
        public static string StrShareThePackage {
            get {
                return ResourceManager.GetString("StrShareThePackage", resourceCulture);
            }
        }
        public static string StrShouldAddOneParameterMinimum {
            get {
                return ResourceManager.GetString("StrShouldAddOneParameterMinimum", resourceCulture);
            }
        }
        public static string StrShowAllLines {
            get {
                return ResourceManager.GetString("StrShowAllLines", resourceCulture);
            }
        }
        public static string StrShowCompileResults {
            get {
                return ResourceManager.GetString("StrShowCompileResults", resourceCulture);
            }
        }
        public static string StrShowFolderContentDetails {
            get {
                return ResourceManager.GetString("StrShowFolderContentDetails", resourceCulture);
            }
        }
        public static string StrShowHideSystemProcesses {
            get {
                return ResourceManager.GetString("StrShowHideSystemProcesses", resourceCulture);
            }
        }
        public static string StrShowLineNumbers {
            get {
                return ResourceManager.GetString("StrShowLineNumbers", resourceCulture);
            }
        }
        public static string StrShowNumbersWithoutTrailingZeroes {
            get {
                return ResourceManager.GetString("StrShowNumbersWithoutTrailingZeroes", resourceCulture);
            }
        }
        public static string StrShowOnlyComponentsWithUpdates {
            get {
                return ResourceManager.GetString("StrShowOnlyComponentsWithUpdates", resourceCulture);
            }
        }
        public static string StrShowSidebar {
            get {
                return ResourceManager.GetString("StrShowSidebar", resourceCulture);
            }
        }
        public static string StrShowSize {
            get {
                return ResourceManager.GetString("StrShowSize", resourceCulture);
            }
        }
        public static string StrShowThisMessageWhenTestFirmwareIsDetected {
            get {
                return ResourceManager.GetString("StrShowThisMessageWhenTestFirmwareIsDetected", resourceCulture);
            }
        }
        public static string StrShowValueInText {
            get {
                return ResourceManager.GetString("StrShowValueInText", resourceCulture);
            }
        }
        public static string StrShowWarningForRightHandedSetting {
            get {
                return ResourceManager.GetString("StrShowWarningForRightHandedSetting", resourceCulture);
            }
        }
        public static string StrShowWarningIfDifferentVersionOfMotionPerfectIsAlreadyRunning {
            get {
                return ResourceManager.GetString("StrShowWarningIfDifferentVersionOfMotionPerfectIsAlreadyRunning", resourceCulture);
            }
        }
        public static string StrShowWarningShowValueInText {
            get {
                return ResourceManager.GetString("StrShowWarningShowValueInText", resourceCulture);
            }
        }
        public static string StrShutdownMotionPerfect {
            get {
                return ResourceManager.GetString("StrShutdownMotionPerfect", resourceCulture);
            }
        }
        public static string StrSimulator {
            get {
                return ResourceManager.GetString("StrSimulator", resourceCulture);
            }
        }
        public static string StrSimulatorExitedUnexpectedly {
            get {
                return ResourceManager.GetString("StrSimulatorExitedUnexpectedly", resourceCulture);
            }
        }
        public static string StrSimulatorInstance {
            get {
                return ResourceManager.GetString("StrSimulatorInstance", resourceCulture);
            }
        }
        public static string StrSimulatorInstances {
            get {
                return ResourceManager.GetString("StrSimulatorInstances", resourceCulture);
            }
        }
        public static string StrSimulatorOnIP {
            get {
                return ResourceManager.GetString("StrSimulatorOnIP", resourceCulture);
            }
        }
        public static string StrSimulatorParametersHaveBeenChanged {
            get {
                return ResourceManager.GetString("StrSimulatorParametersHaveBeenChanged", resourceCulture);
            }
        }
        public static string StrSimulatorProperties {
            get {
                return ResourceManager.GetString("StrSimulatorProperties", resourceCulture);
            }
        }
        public static string StrSkinChanged {
            get {
                return ResourceManager.GetString("StrSkinChanged", resourceCulture);
            }
        }
        public static string StrSkipAllDescription {
            get {
                return ResourceManager.GetString("StrSkipAllDescription", resourceCulture);
            }
        }
    }
}
