namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string StrSkipDescription {
            get {
                return ResourceManager.GetString("StrSkipDescription", resourceCulture);
            }
        }
        
        public static string StrSkipped {
            get {
                return ResourceManager.GetString("StrSkipped", resourceCulture);
            }
        }
        
        public static string StrSkipTheseItems {
            get {
                return ResourceManager.GetString("StrSkipTheseItems", resourceCulture);
            }
        }
        
        public static string StrSkipThisVersion {
            get {
                return ResourceManager.GetString("StrSkipThisVersion", resourceCulture);
            }
        }
        
        public static string StrSlice_0 {
            get {
                return ResourceManager.GetString("StrSlice_0", resourceCulture);
            }
        }
        
        public static string StrSlot {
            get {
                return ResourceManager.GetString("StrSlot", resourceCulture);
            }
        }
        
        public static string StrSlot_ {
            get {
                return ResourceManager.GetString("StrSlot_", resourceCulture);
            }
        }
        
        public static string StrSlot_0_1_ {
            get {
                return ResourceManager.GetString("StrSlot_0_1_", resourceCulture);
            }
        }
        
        public static string StrSoftwareIsAboutToCreateBackup {
            get {
                return ResourceManager.GetString("StrSoftwareIsAboutToCreateBackup", resourceCulture);
            }
        }
        
        public static string StrSoftwareWillAttemptToContinue___ {
            get {
                return ResourceManager.GetString("StrSoftwareWillAttemptToContinue___", resourceCulture);
            }
        }
        
        public static string StrSoftwareWillBeRestartedToApplySettings {
            get {
                return ResourceManager.GetString("StrSoftwareWillBeRestartedToApplySettings", resourceCulture);
            }
        }
        
        public static string StrSoftwareWillCancel___ {
            get {
                return ResourceManager.GetString("StrSoftwareWillCancel___", resourceCulture);
            }
        }
        
        public static string StrSolution_ {
            get {
                return ResourceManager.GetString("StrSolution_", resourceCulture);
            }
        }
        
        public static string StrSolutionInstanceCanBeSetOnlyOnce {
            get {
                return ResourceManager.GetString("StrSolutionInstanceCanBeSetOnlyOnce", resourceCulture);
            }
        }
        
        public static string StrSolutionItemAlreadyInitialized {
            get {
                return ResourceManager.GetString("StrSolutionItemAlreadyInitialized", resourceCulture);
            }
        }
        
        public static string StrSolutionItemSingletonInstanceAlreadyAssigned {
            get {
                return ResourceManager.GetString("StrSolutionItemSingletonInstanceAlreadyAssigned", resourceCulture);
            }
        }
        
        public static string StrSolutionLoadError {
            get {
                return ResourceManager.GetString("StrSolutionLoadError", resourceCulture);
            }
        }
        
        public static string StrSolutionLoadFailed_0_LoadingDefault {
            get {
                return ResourceManager.GetString("StrSolutionLoadFailed_0_LoadingDefault", resourceCulture);
            }
        }
        
        public static string StrSolutionSaveError {
            get {
                return ResourceManager.GetString("StrSolutionSaveError", resourceCulture);
            }
        }
        
        public static string StrSomeItemsFailedToSaveToController {
            get {
                return ResourceManager.GetString("StrSomeItemsFailedToSaveToController", resourceCulture);
            }
        }
        
        public static string StrSomeOfRequestedOperationsHaveFailed {
            get {
                return ResourceManager.GetString("StrSomeOfRequestedOperationsHaveFailed", resourceCulture);
            }
        }
        
        public static string StrSomeOfRequestedValuesAreNotPresentOnTheController {
            get {
                return ResourceManager.GetString("StrSomeOfRequestedValuesAreNotPresentOnTheController", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheFilesAlreadyExistAndWillGetOverwritten {
            get {
                return ResourceManager.GetString("StrSomeOfTheFilesAlreadyExistAndWillGetOverwritten", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheFilesCannotBeImportedDirectly {
            get {
                return ResourceManager.GetString("StrSomeOfTheFilesCannotBeImportedDirectly", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheFilesOnControllerHaveBeenModified___ {
            get {
                return ResourceManager.GetString("StrSomeOfTheFilesOnControllerHaveBeenModified___", resourceCulture);
            }
        }
        
        public static string StrSomeOfTheProgramsHaveProblemNames {
            get {
                return ResourceManager.GetString("StrSomeOfTheProgramsHaveProblemNames", resourceCulture);
            }
        }
        
        public static string StrSomeOrAllPowerUpProgramsFailed {
            get {
                return ResourceManager.GetString("StrSomeOrAllPowerUpProgramsFailed", resourceCulture);
            }
        }
        
        public static string StrSortBy {
            get {
                return ResourceManager.GetString("StrSortBy", resourceCulture);
            }
        }
        
        public static string StrSource {
            get {
                return ResourceManager.GetString("StrSource", resourceCulture);
            }
        }
        
        public static string StrSourceGroupDetected {
            get {
                return ResourceManager.GetString("StrSourceGroupDetected", resourceCulture);
            }
        }
        
        public static string StrSourceProject {
            get {
                return ResourceManager.GetString("StrSourceProject", resourceCulture);
            }
        }
        
        public static string StrSourceSize_ {
            get {
                return ResourceManager.GetString("StrSourceSize_", resourceCulture);
            }
        }
        
        public static string StrSpace_FreeOf_ {
            get {
                return ResourceManager.GetString("StrSpace_FreeOf_", resourceCulture);
            }
        }
        
        public static string StrSpecifiedIPAddressIsUsed {
            get {
                return ResourceManager.GetString("StrSpecifiedIPAddressIsUsed", resourceCulture);
            }
        }
        
        public static string StrSpecifiedLocationDoesNotContainAValidPackage {
            get {
                return ResourceManager.GetString("StrSpecifiedLocationDoesNotContainAValidPackage", resourceCulture);
            }
        }
        
        public static string StrSpecifiedPackageIsNotSupportedByController {
            get {
                return ResourceManager.GetString("StrSpecifiedPackageIsNotSupportedByController", resourceCulture);
            }
        }
        
        public static string StrSpecifiedSettingsAreUsed {
            get {
                return ResourceManager.GetString("StrSpecifiedSettingsAreUsed", resourceCulture);
            }
        }
        
        public static string StrSpecifiedSimulatorNotFound {
            get {
                return ResourceManager.GetString("StrSpecifiedSimulatorNotFound", resourceCulture);
            }
        }
        
        public static string StrSpecifyCustomConnectionSettings {
            get {
                return ResourceManager.GetString("StrSpecifyCustomConnectionSettings", resourceCulture);
            }
        }
        
        public static string StrSpecifyDACRange {
            get {
                return ResourceManager.GetString("StrSpecifyDACRange", resourceCulture);
            }
        }
        
        public static string StrSpecifyHowProjectKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrSpecifyHowProjectKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrSpecifyPackageAdditionalProperties {
            get {
                return ResourceManager.GetString("StrSpecifyPackageAdditionalProperties", resourceCulture);
            }
        }
        
        public static string StrSpecifyPackageDisplayOrder_ {
            get {
                return ResourceManager.GetString("StrSpecifyPackageDisplayOrder_", resourceCulture);
            }
        }
        
        public static string StrSpecifyPackageMinimumFirmwareVersion_ {
            get {
                return ResourceManager.GetString("StrSpecifyPackageMinimumFirmwareVersion_", resourceCulture);
            }
        }
        
        public static string StrSpecifyProjectTemplateProperties {
            get {
                return ResourceManager.GetString("StrSpecifyProjectTemplateProperties", resourceCulture);
            }
        }
        
        public static string StrSpecifyTemplateDisplayOrder_ {
            get {
                return ResourceManager.GetString("StrSpecifyTemplateDisplayOrder_", resourceCulture);
            }
        }
        
        public static string StrSpecifyTemplateMinimumFirmwareVersion_ {
            get {
                return ResourceManager.GetString("StrSpecifyTemplateMinimumFirmwareVersion_", resourceCulture);
            }
        }
        
        public static string StrSpeed {
            get {
                return ResourceManager.GetString("StrSpeed", resourceCulture);
            }
        }
        
        public static string StrSplitLongLinesInLogFile_ {
            get {
                return ResourceManager.GetString("StrSplitLongLinesInLogFile_", resourceCulture);
            }
        }
        
        public static string StrStartAt_ {
            get {
                return ResourceManager.GetString("StrStartAt_", resourceCulture);
            }
        }
        
        public static string StrStartIndexMustBeGreater {
            get {
                return ResourceManager.GetString("StrStartIndexMustBeGreater", resourceCulture);
            }
        }
        
        public static string StrStartIndexMustBePositive {
            get {
                return ResourceManager.GetString("StrStartIndexMustBePositive", resourceCulture);
            }
        }
        
        public static string StrStartingSimulator {
            get {
                return ResourceManager.GetString("StrStartingSimulator", resourceCulture);
            }
        }
        
        public static string StrStartNewConfiguration {
            get {
                return ResourceManager.GetString("StrStartNewConfiguration", resourceCulture);
            }
        }
        
        public static string StrStartStop {
            get {
                return ResourceManager.GetString("StrStartStop", resourceCulture);
            }
        }
        
        public static string StrSTARTUPProgramGenerationToolFailed_0_ {
            get {
                return ResourceManager.GetString("StrSTARTUPProgramGenerationToolFailed_0_", resourceCulture);
            }
        }
        
        public static string StrStatus {
            get {
                return ResourceManager.GetString("StrStatus", resourceCulture);
            }
        }
        
        public static string StrStatusFlagsMixedMode {
            get {
                return ResourceManager.GetString("StrStatusFlagsMixedMode", resourceCulture);
            }
        }
        
        public static string StrStayDisconnected {
            get {
                return ResourceManager.GetString("StrStayDisconnected", resourceCulture);
            }
        }
        
        public static string StrSteppingIn {
            get {
                return ResourceManager.GetString("StrSteppingIn", resourceCulture);
            }
        }
        
        public static string StrStopAllPrograms {
            get {
                return ResourceManager.GetString("StrStopAllPrograms", resourceCulture);
            }
        }
        
        public static string StrStopBits {
            get {
                return ResourceManager.GetString("StrStopBits", resourceCulture);
            }
        }
        
        public static string StrStoppingPrograms {
            get {
                return ResourceManager.GetString("StrStoppingPrograms", resourceCulture);
            }
        }
        
        public static string StrStoppingProgramsAndMotion {
            get {
                return ResourceManager.GetString("StrStoppingProgramsAndMotion", resourceCulture);
            }
        }
        
        public static string StrStopProgramsFailedWith {
            get {
                return ResourceManager.GetString("StrStopProgramsFailedWith", resourceCulture);
            }
        }
        
        public static string StrStorage {
            get {
                return ResourceManager.GetString("StrStorage", resourceCulture);
            }
        }
        
        public static string StrStore {
            get {
                return ResourceManager.GetString("StrStore", resourceCulture);
            }
        }
        
        public static string StrStoreCurrentLayout {
            get {
                return ResourceManager.GetString("StrStoreCurrentLayout", resourceCulture);
            }
        }
        
        public static string StrStoreProjectNameToControlerMemory {
            get {
                return ResourceManager.GetString("StrStoreProjectNameToControlerMemory", resourceCulture);
            }
        }
        
        public static string StrStoreProjectTo {
            get {
                return ResourceManager.GetString("StrStoreProjectTo", resourceCulture);
            }
        }
        
        public static string StrStoreSecurityCode {
            get {
                return ResourceManager.GetString("StrStoreSecurityCode", resourceCulture);
            }
        }
        
        public static string StrStoreToController {
            get {
                return ResourceManager.GetString("StrStoreToController", resourceCulture);
            }
        }
        
        public static string StrStructure {
            get {
                return ResourceManager.GetString("StrStructure", resourceCulture);
            }
        }
        
        public static string StrSubnetMask {
            get {
                return ResourceManager.GetString("StrSubnetMask", resourceCulture);
            }
        }
        
        public static string StrSuccessfullyCopiedProjectCheckReportToClipboard {
            get {
                return ResourceManager.GetString("StrSuccessfullyCopiedProjectCheckReportToClipboard", resourceCulture);
            }
        }
        
        public static string StrSuccessfullyOverwriteLayout {
            get {
                return ResourceManager.GetString("StrSuccessfullyOverwriteLayout", resourceCulture);
            }
        }
        
        public static string StrSuchConnectionAlreadyExistsInTheSolution {
            get {
                return ResourceManager.GetString("StrSuchConnectionAlreadyExistsInTheSolution", resourceCulture);
            }
        }
        
        public static string StrSummary {
            get {
                return ResourceManager.GetString("StrSummary", resourceCulture);
            }
        }
        
        public static string StrSupportedControllerTypes_ {
            get {
                return ResourceManager.GetString("StrSupportedControllerTypes_", resourceCulture);
            }
        }
        
        public static string StrSupportedTypes_ {
            get {
                return ResourceManager.GetString("StrSupportedTypes_", resourceCulture);
            }
        }
        
        public static string StrSwitchThisSetting {
            get {
                return ResourceManager.GetString("StrSwitchThisSetting", resourceCulture);
            }
        }
        
        public static string StrSwitchTo_0_ {
            get {
                return ResourceManager.GetString("StrSwitchTo_0_", resourceCulture);
            }
        }
        
        public static string StrSwitchToAlternativeEditor {
            get {
                return ResourceManager.GetString("StrSwitchToAlternativeEditor", resourceCulture);
            }
        }
        
        public static string StrSwitchToTextMode {
            get {
                return ResourceManager.GetString("StrSwitchToTextMode", resourceCulture);
            }
        }
        
        public static string StrSwitchToToolMode {
            get {
                return ResourceManager.GetString("StrSwitchToToolMode", resourceCulture);
            }
        }
        
        public static string StrSwitchToToolModeAndSynchronizeLater {
            get {
                return ResourceManager.GetString("StrSwitchToToolModeAndSynchronizeLater", resourceCulture);
            }
        }
        
        public static string StrSynchronization {
            get {
                return ResourceManager.GetString("StrSynchronization", resourceCulture);
            }
        }
        
        public static string StrSynchronizeTheContent {
            get {
                return ResourceManager.GetString("StrSynchronizeTheContent", resourceCulture);
            }
        }
        
        public static string StrSynchronizeWithPCClock {
            get {
                return ResourceManager.GetString("StrSynchronizeWithPCClock", resourceCulture);
            }
        }
        
        public static string StrSynchronizeWithSelectedProject {
            get {
                return ResourceManager.GetString("StrSynchronizeWithSelectedProject", resourceCulture);
            }
        }
        
        public static string StrSystem {
            get {
                return ResourceManager.GetString("StrSystem", resourceCulture);
            }
        }
        
        public static string StrSystemError {
            get {
                return ResourceManager.GetString("StrSystemError", resourceCulture);
            }
        }
        
        public static string StrSystemInfo {
            get {
                return ResourceManager.GetString("StrSystemInfo", resourceCulture);
            }
        }
        
        public static string StrSystemInfoDetails {
            get {
                return ResourceManager.GetString("StrSystemInfoDetails", resourceCulture);
            }
        }
        
        public static string StrSystemInformation {
            get {
                return ResourceManager.GetString("StrSystemInformation", resourceCulture);
            }
        }
        
        public static string StrSystemSoftware_0_NotCompatible {
            get {
                return ResourceManager.GetString("StrSystemSoftware_0_NotCompatible", resourceCulture);
            }
        }
        
        public static string StrSystemUpdates {
            get {
                return ResourceManager.GetString("StrSystemUpdates", resourceCulture);
            }
        }
        
        public static string StrSystemVariableNameCanNotBeUsedForAFunctionName {
            get {
                return ResourceManager.GetString("StrSystemVariableNameCanNotBeUsedForAFunctionName", resourceCulture);
            }
        }
        
        public static string StrSytemErrorError {
            get {
                return ResourceManager.GetString("StrSytemErrorError", resourceCulture);
            }
        }
        
        public static string StrSytemErrorOK {
            get {
                return ResourceManager.GetString("StrSytemErrorOK", resourceCulture);
            }
        }
        
        public static string StrTABLE_0_ {
            get {
                return ResourceManager.GetString("StrTABLE_0_", resourceCulture);
            }
        }
        
        public static string StrTableAndVRsViewer {
            get {
                return ResourceManager.GetString("StrTableAndVRsViewer", resourceCulture);
            }
        }
        
        public static string StrTableData {
            get {
                return ResourceManager.GetString("StrTableData", resourceCulture);
            }
        }
        
        public static string StrTableRangeAndCount {
            get {
                return ResourceManager.GetString("StrTableRangeAndCount", resourceCulture);
            }
        }
        
        public static string StrTabWidthIndent1To8 {
            get {
                return ResourceManager.GetString("StrTabWidthIndent1To8", resourceCulture);
            }
        }
        
        public static string StrTags_ {
            get {
                return ResourceManager.GetString("StrTags_", resourceCulture);
            }
        }
        
        public static string StrTarget {
            get {
                return ResourceManager.GetString("StrTarget", resourceCulture);
            }
        }
        
        public static string StrTargetDirectoryNotEmpty {
            get {
                return ResourceManager.GetString("StrTargetDirectoryNotEmpty", resourceCulture);
            }
        }
        
        public static string StrTempFile_0_ChangedChooseAction {
            get {
                return ResourceManager.GetString("StrTempFile_0_ChangedChooseAction", resourceCulture);
            }
        }
        
        public static string StrTemplate {
            get {
                return ResourceManager.GetString("StrTemplate", resourceCulture);
            }
        }
        
        public static string StrTemplateCannotBeLoaded {
            get {
                return ResourceManager.GetString("StrTemplateCannotBeLoaded", resourceCulture);
            }
        }
        
        public static string StrTemplateCreated {
            get {
                return ResourceManager.GetString("StrTemplateCreated", resourceCulture);
            }
        }
        
        public static string StrTemplateCreator {
            get {
                return ResourceManager.GetString("StrTemplateCreator", resourceCulture);
            }
        }
        
        public static string StrTemplateInfo_ {
            get {
                return ResourceManager.GetString("StrTemplateInfo_", resourceCulture);
            }
        }
        
        public static string StrTemplateName {
            get {
                return ResourceManager.GetString("StrTemplateName", resourceCulture);
            }
        }
        
        public static string StrTemplateProperties {
            get {
                return ResourceManager.GetString("StrTemplateProperties", resourceCulture);
            }
        }
        
        public static string StrTemplates {
            get {
                return ResourceManager.GetString("StrTemplates", resourceCulture);
            }
        }
        
        public static string StrTemplates_ {
            get {
                return ResourceManager.GetString("StrTemplates_", resourceCulture);
            }
        }
        
        public static string StrTemplatesUsedForCreatingNewMotionPerfectProjectsWithPredefinedContent {
            get {
                return ResourceManager.GetString("StrTemplatesUsedForCreatingNewMotionPerfectProjectsWithPredefinedContent", resourceCulture);
            }
        }
        
        public static string StrTemplateUpdate {
            get {
                return ResourceManager.GetString("StrTemplateUpdate", resourceCulture);
            }
        }
        
        public static string StrTemplateUpdateInstalled {
            get {
                return ResourceManager.GetString("StrTemplateUpdateInstalled", resourceCulture);
            }
        }
        
        public static string StrTemplateVersion {
            get {
                return ResourceManager.GetString("StrTemplateVersion", resourceCulture);
            }
        }
        
        public static string StrTemplateWithThisNameExists {
            get {
                return ResourceManager.GetString("StrTemplateWithThisNameExists", resourceCulture);
            }
        }
        
        public static string StrTemplateZipped {
            get {
                return ResourceManager.GetString("StrTemplateZipped", resourceCulture);
            }
        }
        
        public static string StrTemplateZippedDetails {
            get {
                return ResourceManager.GetString("StrTemplateZippedDetails", resourceCulture);
            }
        }
        
        public static string StrTemporaryFiles {
            get {
                return ResourceManager.GetString("StrTemporaryFiles", resourceCulture);
            }
        }
        
        public static string StrTerminalFont {
            get {
                return ResourceManager.GetString("StrTerminalFont", resourceCulture);
            }
        }
        
        public static string StrTerminateMergeProcess {
            get {
                return ResourceManager.GetString("StrTerminateMergeProcess", resourceCulture);
            }
        }
        
        public static string StrText {
            get {
                return ResourceManager.GetString("StrText", resourceCulture);
            }
        }
        
        public static string StrTextEditor {
            get {
                return ResourceManager.GetString("StrTextEditor", resourceCulture);
            }
        }
        
        public static string StrThatVersionOfThePackageAlreadyExists {
            get {
                return ResourceManager.GetString("StrThatVersionOfThePackageAlreadyExists", resourceCulture);
            }
        }
        
        public static string StrThe_0_ApplicationIsAlreadyRunning_ {
            get {
                return ResourceManager.GetString("StrThe_0_ApplicationIsAlreadyRunning_", resourceCulture);
            }
        }
        
        public static string StrTheCodeShouldBeADecimalNumberOfMaximum7Digits {
            get {
                return ResourceManager.GetString("StrTheCodeShouldBeADecimalNumberOfMaximum7Digits", resourceCulture);
            }
        }
        
        public static string StrTheCodeWasRejectedByController {
            get {
                return ResourceManager.GetString("StrTheCodeWasRejectedByController", resourceCulture);
            }
        }
        
        public static string StrTheControllerAlreadyHasAProject {
            get {
                return ResourceManager.GetString("StrTheControllerAlreadyHasAProject", resourceCulture);
            }
        }
        
        public static string StrTheControllerKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrTheControllerKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrTheControllerRejectedTheTextBecauseOfUnsupportedKeywords_ {
            get {
                return ResourceManager.GetString("StrTheControllerRejectedTheTextBecauseOfUnsupportedKeywords_", resourceCulture);
            }
        }
        
        public static string StrTheDirectory_0_IsNotEmptyAllOfItsContentWillBeLost {
            get {
                return ResourceManager.GetString("StrTheDirectory_0_IsNotEmptyAllOfItsContentWillBeLost", resourceCulture);
            }
        }
        
        public static string StrTheExistingProgramWillBeOverwritten {
            get {
                return ResourceManager.GetString("StrTheExistingProgramWillBeOverwritten", resourceCulture);
            }
        }
        
        public static string StrTheExistingProjectKey {
            get {
                return ResourceManager.GetString("StrTheExistingProjectKey", resourceCulture);
            }
        }
        
        public static string StrTheFeatureCodeFileCannotBeCreated {
            get {
                return ResourceManager.GetString("StrTheFeatureCodeFileCannotBeCreated", resourceCulture);
            }
        }
        
        public static string StrTheFeatureCodeFileCannotBeOverwritten {
            get {
                return ResourceManager.GetString("StrTheFeatureCodeFileCannotBeOverwritten", resourceCulture);
            }
        }
        
        public static string StrTheFeatureCodeFileCannotBeRead {
            get {
                return ResourceManager.GetString("StrTheFeatureCodeFileCannotBeRead", resourceCulture);
            }
        }
        
        public static string StrTheFollowingFilesAlreadyExistOnTheController {
            get {
                return ResourceManager.GetString("StrTheFollowingFilesAlreadyExistOnTheController", resourceCulture);
            }
        }
        
        public static string StrTheFollowingFilesAreNotSupportedByTheController {
            get {
                return ResourceManager.GetString("StrTheFollowingFilesAreNotSupportedByTheController", resourceCulture);
            }
        }
        
        public static string StrTheFollowingFilesAreNotSupportedByTheProject {
            get {
                return ResourceManager.GetString("StrTheFollowingFilesAreNotSupportedByTheProject", resourceCulture);
            }
        }
        
        public static string StrTheFollowingPackagesAreNotSupportedByController {
            get {
                return ResourceManager.GetString("StrTheFollowingPackagesAreNotSupportedByController", resourceCulture);
            }
        }
        
        public static string StrTheFollowingPackagesWillBeImported_0_ {
            get {
                return ResourceManager.GetString("StrTheFollowingPackagesWillBeImported_0_", resourceCulture);
            }
        }
        
        public static string StrTheModificationsCannotBeUndone {
            get {
                return ResourceManager.GetString("StrTheModificationsCannotBeUndone", resourceCulture);
            }
        }
        
        public static string StrTheNextOperationWillWriteTheSelectedParameter___ {
            get {
                return ResourceManager.GetString("StrTheNextOperationWillWriteTheSelectedParameter___", resourceCulture);
            }
        }
        
        public static string StrTheOEMKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrTheOEMKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrThePackage0HasAlreadyBeenAddedToTheProject {
            get {
                return ResourceManager.GetString("StrThePackage0HasAlreadyBeenAddedToTheProject", resourceCulture);
            }
        }
        
        public static string StrThePackageIsNotInstalledInMotionPerfectSoftware___ {
            get {
                return ResourceManager.GetString("StrThePackageIsNotInstalledInMotionPerfectSoftware___", resourceCulture);
            }
        }
        
        public static string StrTheProjectAlreadyContainsAnotherVersionOf0Package___ {
            get {
                return ResourceManager.GetString("StrTheProjectAlreadyContainsAnotherVersionOf0Package___", resourceCulture);
            }
        }
        
        public static string StrTheProjectKeyIsUsedForProjects {
            get {
                return ResourceManager.GetString("StrTheProjectKeyIsUsedForProjects", resourceCulture);
            }
        }
        
        public static string StrTheProjectWasLastModifiedByMotionPerfectV_0_1___DowngradeCase {
            get {
                return ResourceManager.GetString("StrTheProjectWasLastModifiedByMotionPerfectV_0_1___DowngradeCase", resourceCulture);
            }
        }
        
        public static string StrTheProjectWasLastModifiedByMotionPerfectV_0_1___Upgrade_case {
            get {
                return ResourceManager.GetString("StrTheProjectWasLastModifiedByMotionPerfectV_0_1___Upgrade_case", resourceCulture);
            }
        }
        
        public static string StrTheProjectWillNotFunctionOnAnotherMC {
            get {
                return ResourceManager.GetString("StrTheProjectWillNotFunctionOnAnotherMC", resourceCulture);
            }
        }
        
        public static string StrThereAreEncryptedProgramsOnTheController {
            get {
                return ResourceManager.GetString("StrThereAreEncryptedProgramsOnTheController", resourceCulture);
            }
        }
        
        public static string StrThereAreNewerVersionsOfThePackagesInThisProject {
            get {
                return ResourceManager.GetString("StrThereAreNewerVersionsOfThePackagesInThisProject", resourceCulture);
            }
        }
        
        public static string StrThereAreNoItemsInThisGroupThatCouldBePartOfAPackage {
            get {
                return ResourceManager.GetString("StrThereAreNoItemsInThisGroupThatCouldBePartOfAPackage", resourceCulture);
            }
        }
        
        public static string StrThereAreNoUpdatesForThePackagesInTheProject {
            get {
                return ResourceManager.GetString("StrThereAreNoUpdatesForThePackagesInTheProject", resourceCulture);
            }
        }
        
        public static string StrThereAreNoUsableComponentsForThisItem {
            get {
                return ResourceManager.GetString("StrThereAreNoUsableComponentsForThisItem", resourceCulture);
            }
        }
        
        public static string StrThereAreUpdatesForTheFollowingPackagesInTheProject_ {
            get {
                return ResourceManager.GetString("StrThereAreUpdatesForTheFollowingPackagesInTheProject_", resourceCulture);
            }
        }
        
        public static string StrThereAreVariablesAndDataTypesThatDependOnDataType_0_ {
            get {
                return ResourceManager.GetString("StrThereAreVariablesAndDataTypesThatDependOnDataType_0_", resourceCulture);
            }
        }
        
        public static string StrThereAreVariablesAndDataTypesThatDependOnDataTypes {
            get {
                return ResourceManager.GetString("StrThereAreVariablesAndDataTypesThatDependOnDataTypes", resourceCulture);
            }
        }
        
        public static string StrTheResultProjectWillNotBeLoadedOnOtherControllers {
            get {
                return ResourceManager.GetString("StrTheResultProjectWillNotBeLoadedOnOtherControllers", resourceCulture);
            }
        }
        
        public static string StrThereWasAnErrorAccessingMemoryCard_0_ {
            get {
                return ResourceManager.GetString("StrThereWasAnErrorAccessingMemoryCard_0_", resourceCulture);
            }
        }
        
        public static string StrTheSkinHasBeenChanged_nYouNeedToRestartTheApplicationForTheChangesToTakeEffect {
            get {
                return ResourceManager.GetString("StrTheSkinHasBeenChanged_nYouNeedToRestartTheApplicationForTheChangesToTakeEffect", resourceCulture);
            }
        }
        
        public static string StrTheSpecifiedFileDoesNotContainPackacges {
            get {
                return ResourceManager.GetString("StrTheSpecifiedFileDoesNotContainPackacges", resourceCulture);
            }
        }
        
        public static string StrTheSpecifiedPackagesAlreadyExist_0_ {
            get {
                return ResourceManager.GetString("StrTheSpecifiedPackagesAlreadyExist_0_", resourceCulture);
            }
        }
        
        public static string StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat {
            get {
                return ResourceManager.GetString("StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat", resourceCulture);
            }
        }
        
        public static string StrTheSystemWasUnableToInitializeAllIntelligentDrives___ {
            get {
                return ResourceManager.GetString("StrTheSystemWasUnableToInitializeAllIntelligentDrives___", resourceCulture);
            }
        }
        
        public static string StrTheUpgradeFileIsNotCompatibleWithCurrentlyInstalledFirmware_ItIsRecommendedToDoFullUpgradeViaSDCard_ {
            get {
                return ResourceManager.GetString("StrTheUpgradeFileIsNotCompatibleWithCurrentlyInstalledFirmware_ItIsRecommendedToDoFullUpgradeViaSDCard_", resourceCulture);
            }
        }
        
        public static string StrTheUserKeyHasBeenGenerated {
            get {
                return ResourceManager.GetString("StrTheUserKeyHasBeenGenerated", resourceCulture);
            }
        }
        
        public static string StrThirdDimensionIsEmpty {
            get {
                return ResourceManager.GetString("StrThirdDimensionIsEmpty", resourceCulture);
            }
        }
        
        public static string StrThisFeatureIsDangerousDamageProject {
            get {
                return ResourceManager.GetString("StrThisFeatureIsDangerousDamageProject", resourceCulture);
            }
        }
        
        public static string StrThisFeatureIsNotEnabledInSettings {
            get {
                return ResourceManager.GetString("StrThisFeatureIsNotEnabledInSettings", resourceCulture);
            }
        }
        
        public static string StrThisIsATextMessage {
            get {
                return ResourceManager.GetString("StrThisIsATextMessage", resourceCulture);
            }
        }
        
        public static string StrThisMayCauseTheControllerToHangUpOrCrash {
            get {
                return ResourceManager.GetString("StrThisMayCauseTheControllerToHangUpOrCrash", resourceCulture);
            }
        }
        
        public static string StrThisOptionWillImpactSpeed {
            get {
                return ResourceManager.GetString("StrThisOptionWillImpactSpeed", resourceCulture);
            }
        }
        
        public static string StrThisPackageIsNotPartOfMotionPerfectPackageSet {
            get {
                return ResourceManager.GetString("StrThisPackageIsNotPartOfMotionPerfectPackageSet", resourceCulture);
            }
        }
        
        public static string StrThisWillRunSystem___ {
            get {
                return ResourceManager.GetString("StrThisWillRunSystem___", resourceCulture);
            }
        }
        
        public static string StrThisWillTerminateCommunications___ {
            get {
                return ResourceManager.GetString("StrThisWillTerminateCommunications___", resourceCulture);
            }
        }
        
        public static string StrThoseFilesMayNotBeLoaded {
            get {
                return ResourceManager.GetString("StrThoseFilesMayNotBeLoaded", resourceCulture);
            }
        }
        
        public static string StrThoseFilesWillBeIgnored {
            get {
                return ResourceManager.GetString("StrThoseFilesWillBeIgnored", resourceCulture);
            }
        }
    }
}
