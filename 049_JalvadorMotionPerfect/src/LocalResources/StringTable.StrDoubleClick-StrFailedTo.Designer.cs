namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {

        public static string StrDoubleClickToEdit {
            get {
                return ResourceManager.GetString("StrDoubleClickToEdit", resourceCulture);
            }
        }
        public static string StrDoubleclickToOpen {
            get {
                return ResourceManager.GetString("StrDoubleclickToOpen", resourceCulture);
            }
        }
        
        public static string StrDoubleClickToOpenIntelligentDrives {
            get {
                return ResourceManager.GetString("StrDoubleClickToOpenIntelligentDrives", resourceCulture);
            }
        }
        public static string StrDoubleClickToSynchronize {
            get {
                return ResourceManager.GetString("StrDoubleClickToSynchronize", resourceCulture);
            }
        }
        public static string StrDowngrade {
            get {
                return ResourceManager.GetString("StrDowngrade", resourceCulture);
            }
        }
        public static string StrDowngradePackage {
            get {
                return ResourceManager.GetString("StrDowngradePackage", resourceCulture);
            }
        }
        public static string StrDowngradingProject {
            get {
                return ResourceManager.GetString("StrDowngradingProject", resourceCulture);
            }
        }
        public static string StrDownloadAndInstall {
            get {
                return ResourceManager.GetString("StrDownloadAndInstall", resourceCulture);
            }
        }
        public static string StrDownloadAndInstallLatestUpdates_ {
            get {
                return ResourceManager.GetString("StrDownloadAndInstallLatestUpdates_", resourceCulture);
            }
        }
        public static string StrDownloadAndInstallOnlineUpdate {
            get {
                return ResourceManager.GetString("StrDownloadAndInstallOnlineUpdate", resourceCulture);
            }
        }
        public static string StrDownloadAndInstallTheLatestUpdatesAutomatically {
            get {
                return ResourceManager.GetString("StrDownloadAndInstallTheLatestUpdatesAutomatically", resourceCulture);
            }
        }
        public static string StrDownloadedFileIsCorruptedAndCanNotBeExtracted_0_ {
            get {
                return ResourceManager.GetString("StrDownloadedFileIsCorruptedAndCanNotBeExtracted_0_", resourceCulture);
            }
        }
        public static string StrDownloading_0_ {
            get {
                return ResourceManager.GetString("StrDownloading_0_", resourceCulture);
            }
        }
        public static string StrDownloadingOnlineUpdates_ {
            get {
                return ResourceManager.GetString("StrDownloadingOnlineUpdates_", resourceCulture);
            }
        }
        public static string StrDownloadTheLatestUpdatesToAFileOnYourPC {
            get {
                return ResourceManager.GetString("StrDownloadTheLatestUpdatesToAFileOnYourPC", resourceCulture);
            }
        }
        public static string StrDownloadToFile_ {
            get {
                return ResourceManager.GetString("StrDownloadToFile_", resourceCulture);
            }
        }
        public static string StrDoYouReallyWantToDeleteAllTheRobotProgramsOnTheController {
            get {
                return ResourceManager.GetString("StrDoYouReallyWantToDeleteAllTheRobotProgramsOnTheController", resourceCulture);
            }
        }
        public static string StrDoYouWantToChangeTheCodeForFeature_0_1_CurrentCodeIs_2_ {
            get {
                return ResourceManager.GetString("StrDoYouWantToChangeTheCodeForFeature_0_1_CurrentCodeIs_2_", resourceCulture);
            }
        }
        public static string StrDoYouWantToChangeUpdateRate {
            get {
                return ResourceManager.GetString("StrDoYouWantToChangeUpdateRate", resourceCulture);
            }
        }
        public static string StrDoYouWantToDeleteSelectedFiles {
            get {
                return ResourceManager.GetString("StrDoYouWantToDeleteSelectedFiles", resourceCulture);
            }
        }
        
        public static string StrDoYouWantToIncludeBackups {
            get {
                return ResourceManager.GetString("StrDoYouWantToIncludeBackups", resourceCulture);
            }
        }
        public static string StrDoYouWantToProceed {
            get {
                return ResourceManager.GetString("StrDoYouWantToProceed", resourceCulture);
            }
        }
        public static string StrDoYouWantToRemoveSelectedControllers {
            get {
                return ResourceManager.GetString("StrDoYouWantToRemoveSelectedControllers", resourceCulture);
            }
        }
        public static string StrDoYouWantToReplaceCurrentSettingsWithNew {
            get {
                return ResourceManager.GetString("StrDoYouWantToReplaceCurrentSettingsWithNew", resourceCulture);
            }
        }
        public static string StrDoYouWantToResetTheControllerNow {
            get {
                return ResourceManager.GetString("StrDoYouWantToResetTheControllerNow", resourceCulture);
            }
        }
        public static string StrDrive_0 {
            get {
                return ResourceManager.GetString("StrDrive_0", resourceCulture);
            }
        }
        public static string StrDriveEnable {
            get {
                return ResourceManager.GetString("StrDriveEnable", resourceCulture);
            }
        }
        public static string StrDriveError_0_Slot_1_Address_2_ {
            get {
                return ResourceManager.GetString("StrDriveError_0_Slot_1_Address_2_", resourceCulture);
            }
        }
        public static string StrDriveInitialzationFailed {
            get {
                return ResourceManager.GetString("StrDriveInitialzationFailed", resourceCulture);
            }
        }
        public static string StrDuplicatedSectionFound {
            get {
                return ResourceManager.GetString("StrDuplicatedSectionFound", resourceCulture);
            }
        }
        public static string StrDuplicateProcessesFoundDoYouWantToResetAll {
            get {
                return ResourceManager.GetString("StrDuplicateProcessesFoundDoYouWantToResetAll", resourceCulture);
            }
        }
        public static string StrDuplicateRange {
            get {
                return ResourceManager.GetString("StrDuplicateRange", resourceCulture);
            }
        }
        public static string StrEdit {
            get {
                return ResourceManager.GetString("StrEdit", resourceCulture);
            }
        }
        public static string StrEditable_ {
            get {
                return ResourceManager.GetString("StrEditable_", resourceCulture);
            }
        }
        public static string StrEditAs____ {
            get {
                return ResourceManager.GetString("StrEditAs____", resourceCulture);
            }
        }
        public static string StrEditAsText {
            get {
                return ResourceManager.GetString("StrEditAsText", resourceCulture);
            }
        }
        public static string StrEditConnectionSettings {
            get {
                return ResourceManager.GetString("StrEditConnectionSettings", resourceCulture);
            }
        }
        public static string StrEditing {
            get {
                return ResourceManager.GetString("StrEditing", resourceCulture);
            }
        }
        public static string StrEditingInTextModeIsNotSupported_ {
            get {
                return ResourceManager.GetString("StrEditingInTextModeIsNotSupported_", resourceCulture);
            }
        }
        public static string StrEditInGridMode {
            get {
                return ResourceManager.GetString("StrEditInGridMode", resourceCulture);
            }
        }
        public static string StrEditor {
            get {
                return ResourceManager.GetString("StrEditor", resourceCulture);
            }
        }
        public static string StrEditorFont {
            get {
                return ResourceManager.GetString("StrEditorFont", resourceCulture);
            }
        }
        public static string StrEditRangeForAutomaticallyAllocatedTABLEBindings_ {
            get {
                return ResourceManager.GetString("StrEditRangeForAutomaticallyAllocatedTABLEBindings_", resourceCulture);
            }
        }
        public static string StrEditRangeForAutomaticallyAllocatedVRBindings_ {
            get {
                return ResourceManager.GetString("StrEditRangeForAutomaticallyAllocatedVRBindings_", resourceCulture);
            }
        }
        public static string StrEditRangeOfAutomaticallyAllocatedTABLEBindings_ {
            get {
                return ResourceManager.GetString("StrEditRangeOfAutomaticallyAllocatedTABLEBindings_", resourceCulture);
            }
        }
        public static string StrEditRangeOfAutomaticallyAllocatedVRBindings_ {
            get {
                return ResourceManager.GetString("StrEditRangeOfAutomaticallyAllocatedVRBindings_", resourceCulture);
            }
        }
        public static string StrEmptyLinesAddedAtTheEnd {
            get {
                return ResourceManager.GetString("StrEmptyLinesAddedAtTheEnd", resourceCulture);
            }
        }
        public static string StrEmptyLinesRemovedAtTheEnd {
            get {
                return ResourceManager.GetString("StrEmptyLinesRemovedAtTheEnd", resourceCulture);
            }
        }
        public static string StrEmptyStringIsNotAllowed {
            get {
                return ResourceManager.GetString("StrEmptyStringIsNotAllowed", resourceCulture);
            }
        }
        public static string StrEnable {
            get {
                return ResourceManager.GetString("StrEnable", resourceCulture);
            }
        }
        public static string StrEnable_Disable_Breakpoints {
            get {
                return ResourceManager.GetString("StrEnable_Disable_Breakpoints", resourceCulture);
            }
        }
        public static string StrEnableAdvancedMode_ {
            get {
                return ResourceManager.GetString("StrEnableAdvancedMode_", resourceCulture);
            }
        }
        public static string StrEnableAutoDPIScaling {
            get {
                return ResourceManager.GetString("StrEnableAutoDPIScaling", resourceCulture);
            }
        }
        public static string StrEnableCode {
            get {
                return ResourceManager.GetString("StrEnableCode", resourceCulture);
            }
        }
        public static string StrEnableControllerLock {
            get {
                return ResourceManager.GetString("StrEnableControllerLock", resourceCulture);
            }
        }
        public static string StrEnabled {
            get {
                return ResourceManager.GetString("StrEnabled", resourceCulture);
            }
        }
        public static string StrEnabledByFCAxes_0_ {
            get {
                return ResourceManager.GetString("StrEnabledByFCAxes_0_", resourceCulture);
            }
        }
        public static string StrEnabledFeatures {
            get {
                return ResourceManager.GetString("StrEnabledFeatures", resourceCulture);
            }
        }
        public static string StrEnabledProgramEditorWillReplaceAnyNon_ASCIICharacters {
            get {
                return ResourceManager.GetString("StrEnabledProgramEditorWillReplaceAnyNon_ASCIICharacters", resourceCulture);
            }
        }
        public static string StrEnableEditing {
            get {
                return ResourceManager.GetString("StrEnableEditing", resourceCulture);
            }
        }
        public static string StrEnableEditingWithMissingReferencedPackages {
            get {
                return ResourceManager.GetString("StrEnableEditingWithMissingReferencedPackages", resourceCulture);
            }
        }
        public static string StrEnableIntelligentDriveCommsLogWindows {
            get {
                return ResourceManager.GetString("StrEnableIntelligentDriveCommsLogWindows", resourceCulture);
            }
        }
        public static string StrEnableJog {
            get {
                return ResourceManager.GetString("StrEnableJog", resourceCulture);
            }
        }
        public static string StrEnableKeyboardAssistForNon_ASCIIInput_ {
            get {
                return ResourceManager.GetString("StrEnableKeyboardAssistForNon_ASCIIInput_", resourceCulture);
            }
        }
        public static string StrEnableLoggingToFile {
            get {
                return ResourceManager.GetString("StrEnableLoggingToFile", resourceCulture);
            }
        }
        public static string StrEnableLoggingWithOutputDebugString {
            get {
                return ResourceManager.GetString("StrEnableLoggingWithOutputDebugString", resourceCulture);
            }
        }
        public static string StrEnableMultipleKeyEncryption {
            get {
                return ResourceManager.GetString("StrEnableMultipleKeyEncryption", resourceCulture);
            }
        }
        public static string StrEnableNaggleAlgorithm {
            get {
                return ResourceManager.GetString("StrEnableNaggleAlgorithm", resourceCulture);
            }
        }
        public static string StrEnableOpenProjectFolder {
            get {
                return ResourceManager.GetString("StrEnableOpenProjectFolder", resourceCulture);
            }
        }
        public static string StrEnableProjectBrowse {
            get {
                return ResourceManager.GetString("StrEnableProjectBrowse", resourceCulture);
            }
        }
        public static string StrEnableSnippets {
            get {
                return ResourceManager.GetString("StrEnableSnippets", resourceCulture);
            }
        }
        public static string StrEnableTextMatching {
            get {
                return ResourceManager.GetString("StrEnableTextMatching", resourceCulture);
            }
        }
        public static string StrEnableVisualizationOfAllSpecialAxisParameters___ {
            get {
                return ResourceManager.GetString("StrEnableVisualizationOfAllSpecialAxisParameters___", resourceCulture);
            }
        }
        public static string StrEnableVisualizationOfSpecialParameters {
            get {
                return ResourceManager.GetString("StrEnableVisualizationOfSpecialParameters", resourceCulture);
            }
        }
        public static string StrEncrypt {
            get {
                return ResourceManager.GetString("StrEncrypt", resourceCulture);
            }
        }
        public static string StrEncryptAll {
            get {
                return ResourceManager.GetString("StrEncryptAll", resourceCulture);
            }
        }
        public static string StrEncryptAnotherProject {
            get {
                return ResourceManager.GetString("StrEncryptAnotherProject", resourceCulture);
            }
        }
        public static string StrEncryptDescription {
            get {
                return ResourceManager.GetString("StrEncryptDescription", resourceCulture);
            }
        }
        public static string StrEncryptedBy {
            get {
                return ResourceManager.GetString("StrEncryptedBy", resourceCulture);
            }
        }
        public static string StrEncryptedPackageContents {
            get {
                return ResourceManager.GetString("StrEncryptedPackageContents", resourceCulture);
            }
        }
        public static string StrEncryptFinishedDescription {
            get {
                return ResourceManager.GetString("StrEncryptFinishedDescription", resourceCulture);
            }
        }
        public static string StrEncryptingAuthority {
            get {
                return ResourceManager.GetString("StrEncryptingAuthority", resourceCulture);
            }
        }
        public static string StrEncryptingAuthority_ {
            get {
                return ResourceManager.GetString("StrEncryptingAuthority_", resourceCulture);
            }
        }
        public static string StrEncryptingAuthorityDetails {
            get {
                return ResourceManager.GetString("StrEncryptingAuthorityDetails", resourceCulture);
            }
        }
        public static string StrEncryptingPasswordDetails {
            get {
                return ResourceManager.GetString("StrEncryptingPasswordDetails", resourceCulture);
            }
        }
        public static string StrEncryption {
            get {
                return ResourceManager.GetString("StrEncryption", resourceCulture);
            }
        }
        public static string StrEncryptionAuthorityCannotBeEmpty {
            get {
                return ResourceManager.GetString("StrEncryptionAuthorityCannotBeEmpty", resourceCulture);
            }
        }
        public static string StrEncryptionGroup {
            get {
                return ResourceManager.GetString("StrEncryptionGroup", resourceCulture);
            }
        }
        public static string StrEncryptionTypeDescription {
            get {
                return ResourceManager.GetString("StrEncryptionTypeDescription", resourceCulture);
            }
        }
        public static string StrEncryptionUsrXCollisionMsg {
            get {
                return ResourceManager.GetString("StrEncryptionUsrXCollisionMsg", resourceCulture);
            }
        }
        public static string StrEncryptProjectDescription {
            get {
                return ResourceManager.GetString("StrEncryptProjectDescription", resourceCulture);
            }
        }
        public static string StrEncryptWith {
            get {
                return ResourceManager.GetString("StrEncryptWith", resourceCulture);
            }
        }
        public static string StrEndAt_ {
            get {
                return ResourceManager.GetString("StrEndAt_", resourceCulture);
            }
        }
        public static string StrEndIndexCanNotExceedLimit {
            get {
                return ResourceManager.GetString("StrEndIndexCanNotExceedLimit", resourceCulture);
            }
        }
        public static string StrEndpoints {
            get {
                return ResourceManager.GetString("StrEndpoints", resourceCulture);
            }
        }
        public static string StrEnterANameForTheNewDirectory {
            get {
                return ResourceManager.GetString("StrEnterANameForTheNewDirectory", resourceCulture);
            }
        }
        public static string StrEnterANameForTheProjectANewFolderWillBeCreated {
            get {
                return ResourceManager.GetString("StrEnterANameForTheProjectANewFolderWillBeCreated", resourceCulture);
            }
        }
        public static string StrEnterAnExistingProjectKeyDescription {
            get {
                return ResourceManager.GetString("StrEnterAnExistingProjectKeyDescription", resourceCulture);
            }
        }
        public static string StrEnterANumericCode {
            get {
                return ResourceManager.GetString("StrEnterANumericCode", resourceCulture);
            }
        }
        public static string StrEnterAPasswordForEncryption {
            get {
                return ResourceManager.GetString("StrEnterAPasswordForEncryption", resourceCulture);
            }
        }
        public static string StrEnterAPasswordForEncryptionDescription {
            get {
                return ResourceManager.GetString("StrEnterAPasswordForEncryptionDescription", resourceCulture);
            }
        }
        public static string StrEnterAPasswordForPackageEncryption_TheMinimumPasswordLengthIs4_ButAPasswordWithMoreThan4SymbolsIsRecommendedForStrongerSecurity {
            get {
                return ResourceManager.GetString("StrEnterAPasswordForPackageEncryption_TheMinimumPasswordLengthIs4_ButAPasswordWithMoreThan4SymbolsIsRecommendedForStrongerSecurity", resourceCulture);
            }
        }
        public static string StrEnterCode {
            get {
                return ResourceManager.GetString("StrEnterCode", resourceCulture);
            }
        }
        public static string StrEnterControllerKeyDescription {
            get {
                return ResourceManager.GetString("StrEnterControllerKeyDescription", resourceCulture);
            }
        }
        public static string StrEnterControllerSecurityCode {
            get {
                return ResourceManager.GetString("StrEnterControllerSecurityCode", resourceCulture);
            }
        }
        public static string StrEnterControllerSecurityCodeDescription {
            get {
                return ResourceManager.GetString("StrEnterControllerSecurityCodeDescription", resourceCulture);
            }
        }
        public static string StrEnterLineNumberOrName {
            get {
                return ResourceManager.GetString("StrEnterLineNumberOrName", resourceCulture);
            }
        }
        public static string StrEnterNewGroupName {
            get {
                return ResourceManager.GetString("StrEnterNewGroupName", resourceCulture);
            }
        }
        public static string StrEnterOemSecurityCode {
            get {
                return ResourceManager.GetString("StrEnterOemSecurityCode", resourceCulture);
            }
        }
        public static string StrEnterOemSecurityCodeDescription {
            get {
                return ResourceManager.GetString("StrEnterOemSecurityCodeDescription", resourceCulture);
            }
        }
        public static string StrEnterPackageRelatedInformation {
            get {
                return ResourceManager.GetString("StrEnterPackageRelatedInformation", resourceCulture);
            }
        }
        public static string StrEnterPassword {
            get {
                return ResourceManager.GetString("StrEnterPassword", resourceCulture);
            }
        }
        public static string StrEnterPasswordsForEncryptionDescription {
            get {
                return ResourceManager.GetString("StrEnterPasswordsForEncryptionDescription", resourceCulture);
            }
        }
        public static string StrEnterTemplateName {
            get {
                return ResourceManager.GetString("StrEnterTemplateName", resourceCulture);
            }
        }
        public static string StrEnterTheCodeAgain {
            get {
                return ResourceManager.GetString("StrEnterTheCodeAgain", resourceCulture);
            }
        }
        public static string StrEnterTheCodeThatWasUsedToLockTheController {
            get {
                return ResourceManager.GetString("StrEnterTheCodeThatWasUsedToLockTheController", resourceCulture);
            }
        }
        public static string StrEnterUserSecurityCode {
            get {
                return ResourceManager.GetString("StrEnterUserSecurityCode", resourceCulture);
            }
        }
        public static string StrEnterUserSecurityCodeDescription {
            get {
                return ResourceManager.GetString("StrEnterUserSecurityCodeDescription", resourceCulture);
            }
        }
        public static string StrEnterValidCommandOrParam {
            get {
                return ResourceManager.GetString("StrEnterValidCommandOrParam", resourceCulture);
            }
        }
        public static string StrEnterVersionOfThePackage {
            get {
                return ResourceManager.GetString("StrEnterVersionOfThePackage", resourceCulture);
            }
        }
        public static string StrEntries {
            get {
                return ResourceManager.GetString("StrEntries", resourceCulture);
            }
        }
        public static string StrEnum {
            get {
                return ResourceManager.GetString("StrEnum", resourceCulture);
            }
        }
        public static string StrEnumeratingCommInterfaces___ {
            get {
                return ResourceManager.GetString("StrEnumeratingCommInterfaces___", resourceCulture);
            }
        }
        public static string StrEnvironmentVariables {
            get {
                return ResourceManager.GetString("StrEnvironmentVariables", resourceCulture);
            }
        }
        public static string StrErrMsgChooseHowToProceed {
            get {
                return ResourceManager.GetString("StrErrMsgChooseHowToProceed", resourceCulture);
            }
        }
        public static string StrError_ {
            get {
                return ResourceManager.GetString("StrError_", resourceCulture);
            }
        }
        public static string StrErrorAccessingMemoryCard {
            get {
                return ResourceManager.GetString("StrErrorAccessingMemoryCard", resourceCulture);
            }
        }
        public static string StrErrorConnectingToTheController {
            get {
                return ResourceManager.GetString("StrErrorConnectingToTheController", resourceCulture);
            }
        }
        public static string StrErrorDisplayingPrintPreviewOfProjectCheckReport {
            get {
                return ResourceManager.GetString("StrErrorDisplayingPrintPreviewOfProjectCheckReport", resourceCulture);
            }
        }
        public static string StrErrorExportingAxisParametersSettings {
            get {
                return ResourceManager.GetString("StrErrorExportingAxisParametersSettings", resourceCulture);
            }
        }
        public static string StrErrorImportingAxisParametersSettings {
            get {
                return ResourceManager.GetString("StrErrorImportingAxisParametersSettings", resourceCulture);
            }
        }
        public static string StrErrorInBackupRead_0_ {
            get {
                return ResourceManager.GetString("StrErrorInBackupRead_0_", resourceCulture);
            }
        }
        public static string StrErrorOnApplyingParameters {
            get {
                return ResourceManager.GetString("StrErrorOnApplyingParameters", resourceCulture);
            }
        }
        public static string StrErrorPrintingProjectCheckReport {
            get {
                return ResourceManager.GetString("StrErrorPrintingProjectCheckReport", resourceCulture);
            }
        }
        public static string StrErrorSavingApplicationSettings {
            get {
                return ResourceManager.GetString("StrErrorSavingApplicationSettings", resourceCulture);
            }
        }
        public static string StrErrorSelectingThePackage {
            get {
                return ResourceManager.GetString("StrErrorSelectingThePackage", resourceCulture);
            }
        }
        public static string StrErrorSettingUpPagesForPrintingProjectCheckReport {
            get {
                return ResourceManager.GetString("StrErrorSettingUpPagesForPrintingProjectCheckReport", resourceCulture);
            }
        }
        public static string StrErrorViewingHelpFile {
            get {
                return ResourceManager.GetString("StrErrorViewingHelpFile", resourceCulture);
            }
        }
        public static string StrEtherCATSlot {
            get {
                return ResourceManager.GetString("StrEtherCATSlot", resourceCulture);
            }
        }
        public static string StrEthernet {
            get {
                return ResourceManager.GetString("StrEthernet", resourceCulture);
            }
        }
        public static string StrEthernetAdapter_ {
            get {
                return ResourceManager.GetString("StrEthernetAdapter_", resourceCulture);
            }
        }
        public static string StrEthernetFirmwareVersion {
            get {
                return ResourceManager.GetString("StrEthernetFirmwareVersion", resourceCulture);
            }
        }
        public static string StrEthernetGuardSettingsByIP_PROTOCOL_CTRL {
            get {
                return ResourceManager.GetString("StrEthernetGuardSettingsByIP_PROTOCOL_CTRL", resourceCulture);
            }
        }
        public static string StrEthernetIPInput {
            get {
                return ResourceManager.GetString("StrEthernetIPInput", resourceCulture);
            }
        }
        public static string StrEthernetIpInput100 {
            get {
                return ResourceManager.GetString("StrEthernetIpInput100", resourceCulture);
            }
        }
        public static string StrEthernetIPOutput {
            get {
                return ResourceManager.GetString("StrEthernetIPOutput", resourceCulture);
            }
        }
        public static string StrEthernetIpOutput101 {
            get {
                return ResourceManager.GetString("StrEthernetIpOutput101", resourceCulture);
            }
        }
        public static string StrEthernetSettings {
            get {
                return ResourceManager.GetString("StrEthernetSettings", resourceCulture);
            }
        }
        public static string StrEven {
            get {
                return ResourceManager.GetString("StrEven", resourceCulture);
            }
        }
        public static string StrEvents {
            get {
                return ResourceManager.GetString("StrEvents", resourceCulture);
            }
        }
        public static string StrEventWithSuchIDAlreadyRegistered {
            get {
                return ResourceManager.GetString("StrEventWithSuchIDAlreadyRegistered", resourceCulture);
            }
        }
        public static string StrExecuteHALTCommand {
            get {
                return ResourceManager.GetString("StrExecuteHALTCommand", resourceCulture);
            }
        }
        public static string StrExecutingHALTCommand {
            get {
                return ResourceManager.GetString("StrExecutingHALTCommand", resourceCulture);
            }
        }
        public static string StrExistingPackageDetected {
            get {
                return ResourceManager.GetString("StrExistingPackageDetected", resourceCulture);
            }
        }
        public static string StrExistingProjectKeyFound {
            get {
                return ResourceManager.GetString("StrExistingProjectKeyFound", resourceCulture);
            }
        }
        public static string StrExistingSectionWillBeDeleted {
            get {
                return ResourceManager.GetString("StrExistingSectionWillBeDeleted", resourceCulture);
            }
        }
        public static string StrExistingMinoLinLibrary {
            get {
                return ResourceManager.GetString("StrExistingMinoLinLibrary", resourceCulture);
            }
        }
        public static string StrExists {
            get {
                return ResourceManager.GetString("StrExists", resourceCulture);
            }
        }
        public static string StrExistsDifferentFromRemote {
            get {
                return ResourceManager.GetString("StrExistsDifferentFromRemote", resourceCulture);
            }
        }
        public static string StrExistsInternalStorage {
            get {
                return ResourceManager.GetString("StrExistsInternalStorage", resourceCulture);
            }
        }
        public static string StrExistsSameAsRemote {
            get {
                return ResourceManager.GetString("StrExistsSameAsRemote", resourceCulture);
            }
        }
        public static string StrExistsSDCard {
            get {
                return ResourceManager.GetString("StrExistsSDCard", resourceCulture);
            }
        }
        public static string StrExit {
            get {
                return ResourceManager.GetString("StrExit", resourceCulture);
            }
        }
        public static string StrExitMotionPerfect {
            get {
                return ResourceManager.GetString("StrExitMotionPerfect", resourceCulture);
            }
        }
        public static string StrExpandAll {
            get {
                return ResourceManager.GetString("StrExpandAll", resourceCulture);
            }
        }
        public static string StrExportAxesParametersSettings {
            get {
                return ResourceManager.GetString("StrExportAxesParametersSettings", resourceCulture);
            }
        }
        public static string StrExportBackups {
            get {
                return ResourceManager.GetString("StrExportBackups", resourceCulture);
            }
        }
        public static string StrExportConfiguration {
            get {
                return ResourceManager.GetString("StrExportConfiguration", resourceCulture);
            }
        }
        public static string StrExportRawPackage {
            get {
                return ResourceManager.GetString("StrExportRawPackage", resourceCulture);
            }
        }
        public static string StrExportToXProgram {
            get {
                return ResourceManager.GetString("StrExportToXProgram", resourceCulture);
            }
        }
        public static string StrExportToXProgramFailed {
            get {
                return ResourceManager.GetString("StrExportToXProgramFailed", resourceCulture);
            }
        }
        public static string StrExportTypes {
            get {
                return ResourceManager.GetString("StrExportTypes", resourceCulture);
            }
        }
        public static string StrExportValues {
            get {
                return ResourceManager.GetString("StrExportValues", resourceCulture);
            }
        }
        public static string StrExportVariables {
            get {
                return ResourceManager.GetString("StrExportVariables", resourceCulture);
            }
        }
        public static string StrExportWithBackups {
            get {
                return ResourceManager.GetString("StrExportWithBackups", resourceCulture);
            }
        }
        public static string StrExportWithBackupsDetails {
            get {
                return ResourceManager.GetString("StrExportWithBackupsDetails", resourceCulture);
            }
        }
        public static string StrExportWithoutBackups {
            get {
                return ResourceManager.GetString("StrExportWithoutBackups", resourceCulture);
            }
        }
        public static string StrExportWithoutBackupsDetails {
            get {
                return ResourceManager.GetString("StrExportWithoutBackupsDetails", resourceCulture);
            }
        }
        public static string StrExternal_ {
            get {
                return ResourceManager.GetString("StrExternal_", resourceCulture);
            }
        }
        public static string StrExternalConnection {
            get {
                return ResourceManager.GetString("StrExternalConnection", resourceCulture);
            }
        }
        public static string StrExternalDeviceOrNetwork {
            get {
                return ResourceManager.GetString("StrExternalDeviceOrNetwork", resourceCulture);
            }
        }
        public static string StrExternalDevices {
            get {
                return ResourceManager.GetString("StrExternalDevices", resourceCulture);
            }
        }
        public static string StrExternalDevicesTree {
            get {
                return ResourceManager.GetString("StrExternalDevicesTree", resourceCulture);
            }
        }
        public static string StrExternalDevicesTree_ {
            get {
                return ResourceManager.GetString("StrExternalDevicesTree_", resourceCulture);
            }
        }
        public static string StrExternalMergeToolLaunched {
            get {
                return ResourceManager.GetString("StrExternalMergeToolLaunched", resourceCulture);
            }
        }
        public static string StrFailedStartingJogOperation_InvalidAxisIndex {
            get {
                return ResourceManager.GetString("StrFailedStartingJogOperation_InvalidAxisIndex", resourceCulture);
            }
        }
        public static string StrFailedToBindToIShellFolderInterface {
            get {
                return ResourceManager.GetString("StrFailedToBindToIShellFolderInterface", resourceCulture);
            }
        }
        public static string StrFailedToChangeSDCardCurrentFolderTo {
            get {
                return ResourceManager.GetString("StrFailedToChangeSDCardCurrentFolderTo", resourceCulture);
            }
        }
        public static string StrFailedToChangeSDCardCurrentFolderToRoot {
            get {
                return ResourceManager.GetString("StrFailedToChangeSDCardCurrentFolderToRoot", resourceCulture);
            }
        }
        public static string StrFailedToCopyProjectCheckReportToClipboard {
            get {
                return ResourceManager.GetString("StrFailedToCopyProjectCheckReportToClipboard", resourceCulture);
            }
        }
        public static string StrFailedToCreate_0_FolderOnSDCard {
            get {
                return ResourceManager.GetString("StrFailedToCreate_0_FolderOnSDCard", resourceCulture);
            }
        }
        public static string StrFailedToCreateNewFolder {
            get {
                return ResourceManager.GetString("StrFailedToCreateNewFolder", resourceCulture);
            }
        }
        public static string StrFailedToCreateProjectTemplate {
            get {
                return ResourceManager.GetString("StrFailedToCreateProjectTemplate", resourceCulture);
            }
        }
        public static string StrFailedToDeleteFolder_0_ {
            get {
                return ResourceManager.GetString("StrFailedToDeleteFolder_0_", resourceCulture);
            }
        }
        public static string StrFailedToDetectSDCardPresence {
            get {
                return ResourceManager.GetString("StrFailedToDetectSDCardPresence", resourceCulture);
            }
        }
        public static string StrFailedToEncryptFile_X {
            get {
                return ResourceManager.GetString("StrFailedToEncryptFile_X", resourceCulture);
            }
        }
        public static string StrFailedToFetchIOMAP {
            get {
                return ResourceManager.GetString("StrFailedToFetchIOMAP", resourceCulture);
            }
        }
    }
}
