namespace Jalvador.MotionPerfect.LocalResources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringTable {

        public static string StrTime {
            get {
                return ResourceManager.GetString("StrTime", resourceCulture);
            }
        }
        
        public static string StrTimedOut {
            get {
                return ResourceManager.GetString("StrTimedOut", resourceCulture);
            }
        }
        
        public static string StrTimeFormatHMS {
            get {
                return ResourceManager.GetString("StrTimeFormatHMS", resourceCulture);
            }
        }
        
        public static string StrTimeout {
            get {
                return ResourceManager.GetString("StrTimeout", resourceCulture);
            }
        }
        
        public static string StrTimeouts {
            get {
                return ResourceManager.GetString("StrTimeouts", resourceCulture);
            }
        }
        
        public static string StrTimeouts___ {
            get {
                return ResourceManager.GetString("StrTimeouts___", resourceCulture);
            }
        }
        
        public static string StrTimeoutShouldBeAPositiveValue {
            get {
                return ResourceManager.GetString("StrTimeoutShouldBeAPositiveValue", resourceCulture);
            }
        }
        
        public static string StrTip_ {
            get {
                return ResourceManager.GetString("StrTip_", resourceCulture);
            }
        }
        
        public static string StrTipDoubleClickToGoToTheLocation {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToGoToTheLocation", resourceCulture);
            }
        }
        
        public static string StrTipDoubleClickToLoadTheItem {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToLoadTheItem", resourceCulture);
            }
        }
        
        public static string StrTipDoubleClickToNextOccurrence {
            get {
                return ResourceManager.GetString("StrTipDoubleClickToNextOccurrence", resourceCulture);
            }
        }
        
        public static string StrTipDragToReOrder {
            get {
                return ResourceManager.GetString("StrTipDragToReOrder", resourceCulture);
            }
        }
        
        public static string StrTipHoldCtrlOrShiftForMultipleSelection {
            get {
                return ResourceManager.GetString("StrTipHoldCtrlOrShiftForMultipleSelection", resourceCulture);
            }
        }
        
        public static string StrTipMoveMultpleParameters {
            get {
                return ResourceManager.GetString("StrTipMoveMultpleParameters", resourceCulture);
            }
        }
        
        public static string StrTitle {
            get {
                return ResourceManager.GetString("StrTitle", resourceCulture);
            }
        }
        
        public static string StrTo_ {
            get {
                return ResourceManager.GetString("StrTo_", resourceCulture);
            }
        }
        
        public static string StrToBeDisplayed {
            get {
                return ResourceManager.GetString("StrToBeDisplayed", resourceCulture);
            }
        }
        
        public static string StrTokenCommPortNumber {
            get {
                return ResourceManager.GetString("StrTokenCommPortNumber", resourceCulture);
            }
        }
        
        public static string StrTokenCommunicationsPortNumber {
            get {
                return ResourceManager.GetString("StrTokenCommunicationsPortNumber", resourceCulture);
            }
        }
        
        public static string StrToolbarPreview {
            get {
                return ResourceManager.GetString("StrToolbarPreview", resourceCulture);
            }
        }
        
        public static string StrToolConfiguration {
            get {
                return ResourceManager.GetString("StrToolConfiguration", resourceCulture);
            }
        }
        
        public static string StrTooManyEntriesXTotalYPerformanceWarning {
            get {
                return ResourceManager.GetString("StrTooManyEntriesXTotalYPerformanceWarning", resourceCulture);
            }
        }
        
        public static string StrTransferXFromController {
            get {
                return ResourceManager.GetString("StrTransferXFromController", resourceCulture);
            }
        }
        
        public static string StrTransferXToController {
            get {
                return ResourceManager.GetString("StrTransferXToController", resourceCulture);
            }
        }
        
        public static string StrMinoLin {
            get {
                return ResourceManager.GetString("StrMinoLin", resourceCulture);
            }
        }
        
        public static string StrMinoLinStatements {
            get {
                return ResourceManager.GetString("StrMinoLinStatements", resourceCulture);
            }
        }
        
        public static string StrTryToCompileProgramsBeforeSettingAutorun {
            get {
                return ResourceManager.GetString("StrTryToCompileProgramsBeforeSettingAutorun", resourceCulture);
            }
        }
        
        public static string StrTryToCompileTheProgramsBeforeCreatingThePackage {
            get {
                return ResourceManager.GetString("StrTryToCompileTheProgramsBeforeCreatingThePackage", resourceCulture);
            }
        }
        
        public static string StrTryToRecover {
            get {
                return ResourceManager.GetString("StrTryToRecover", resourceCulture);
            }
        }
        
        public static string StrTryToResetFault {
            get {
                return ResourceManager.GetString("StrTryToResetFault", resourceCulture);
            }
        }
        
        public static string StrType {
            get {
                return ResourceManager.GetString("StrType", resourceCulture);
            }
        }
        
        public static string StrTypeDoesNotSupportExpectedFunctionalityConstructor {
            get {
                return ResourceManager.GetString("StrTypeDoesNotSupportExpectedFunctionalityConstructor", resourceCulture);
            }
        }
        
        public static string StrTypeIn {
            get {
                return ResourceManager.GetString("StrTypeIn", resourceCulture);
            }
        }
        
        public static string StrTypeInfo {
            get {
                return ResourceManager.GetString("StrTypeInfo", resourceCulture);
            }
        }
        
        public static string StrTypesCircularDependency {
            get {
                return ResourceManager.GetString("StrTypesCircularDependency", resourceCulture);
            }
        }
        
        public static string StrUnableToGetNumberOfRealIOLines {
            get {
                return ResourceManager.GetString("StrUnableToGetNumberOfRealIOLines", resourceCulture);
            }
        }
        
        public static string StrUncompiledPrograms {
            get {
                return ResourceManager.GetString("StrUncompiledPrograms", resourceCulture);
            }
        }
        
        public static string StrUncompiledProgramsInGroup {
            get {
                return ResourceManager.GetString("StrUncompiledProgramsInGroup", resourceCulture);
            }
        }
        
        public static string StrUndo {
            get {
                return ResourceManager.GetString("StrUndo", resourceCulture);
            }
        }
        
        public static string StrUndoChanges {
            get {
                return ResourceManager.GetString("StrUndoChanges", resourceCulture);
            }
        }
        
        public static string StrUnexpectedCOMPILEMessageFormat {
            get {
                return ResourceManager.GetString("StrUnexpectedCOMPILEMessageFormat", resourceCulture);
            }
        }
        
        public static string StrUnexpectedRootElement {
            get {
                return ResourceManager.GetString("StrUnexpectedRootElement", resourceCulture);
            }
        }
        
        public static string StrUnifiedAPIAccess {
            get {
                return ResourceManager.GetString("StrUnifiedAPIAccess", resourceCulture);
            }
        }
        
        public static string StrUnion {
            get {
                return ResourceManager.GetString("StrUnion", resourceCulture);
            }
        }
        
        public static string StrUnit_ {
            get {
                return ResourceManager.GetString("StrUnit_", resourceCulture);
            }
        }
        
        public static string StrUnknownTarget {
            get {
                return ResourceManager.GetString("StrUnknownTarget", resourceCulture);
            }
        }
        
        public static string StrUnlock {
            get {
                return ResourceManager.GetString("StrUnlock", resourceCulture);
            }
        }
        
        public static string StrUnlockAttemptFailed1 {
            get {
                return ResourceManager.GetString("StrUnlockAttemptFailed1", resourceCulture);
            }
        }
        
        public static string StrUnlockAttemptFailed2 {
            get {
                return ResourceManager.GetString("StrUnlockAttemptFailed2", resourceCulture);
            }
        }
        
        public static string StrUnlockAttemptsExceeded {
            get {
                return ResourceManager.GetString("StrUnlockAttemptsExceeded", resourceCulture);
            }
        }
        
        public static string StrUnlockController {
            get {
                return ResourceManager.GetString("StrUnlockController", resourceCulture);
            }
        }
        
        public static string StrUnlockingController {
            get {
                return ResourceManager.GetString("StrUnlockingController", resourceCulture);
            }
        }
        
        public static string StrUnlockTheController {
            get {
                return ResourceManager.GetString("StrUnlockTheController", resourceCulture);
            }
        }
        
        public static string StrUnsupportedAxisListChangeType_0_ {
            get {
                return ResourceManager.GetString("StrUnsupportedAxisListChangeType_0_", resourceCulture);
            }
        }
        
        public static string StrUnsupportedAXISMessageType_0_ {
            get {
                return ResourceManager.GetString("StrUnsupportedAXISMessageType_0_", resourceCulture);
            }
        }
        
        public static string StrUnsupportedBlockTypeInLegacyMode {
            get {
                return ResourceManager.GetString("StrUnsupportedBlockTypeInLegacyMode", resourceCulture);
            }
        }
        
        public static string StrUnsupportedItemWillBeReadOnly {
            get {
                return ResourceManager.GetString("StrUnsupportedItemWillBeReadOnly", resourceCulture);
            }
        }
        
        public static string StrUnsupportedItemWillBeRemovedFromProject {
            get {
                return ResourceManager.GetString("StrUnsupportedItemWillBeRemovedFromProject", resourceCulture);
            }
        }
        
        public static string StrUnsupportedProjectGroupType {
            get {
                return ResourceManager.GetString("StrUnsupportedProjectGroupType", resourceCulture);
            }
        }
        
        public static string StrUnsupportedProjectItemTypeFoundInPackage {
            get {
                return ResourceManager.GetString("StrUnsupportedProjectItemTypeFoundInPackage", resourceCulture);
            }
        }
        
        public static string StrUnsupportedType {
            get {
                return ResourceManager.GetString("StrUnsupportedType", resourceCulture);
            }
        }
        
        public static string StrUnsynchronizedProject0 {
            get {
                return ResourceManager.GetString("StrUnsynchronizedProject0", resourceCulture);
            }
        }
        
        public static string StrUntitled {
            get {
                return ResourceManager.GetString("StrUntitled", resourceCulture);
            }
        }
        
        public static string StrUpdate {
            get {
                return ResourceManager.GetString("StrUpdate", resourceCulture);
            }
        }
        
        public static string StrUpdate_ {
            get {
                return ResourceManager.GetString("StrUpdate_", resourceCulture);
            }
        }
        
        public static string StrUpdate___ {
            get {
                return ResourceManager.GetString("StrUpdate___", resourceCulture);
            }
        }
        
        public static string StrUpdateAction {
            get {
                return ResourceManager.GetString("StrUpdateAction", resourceCulture);
            }
        }
        
        public static string StrUpdateFirmware_ {
            get {
                return ResourceManager.GetString("StrUpdateFirmware_", resourceCulture);
            }
        }
        
        public static string StrUpdateFromFile {
            get {
                return ResourceManager.GetString("StrUpdateFromFile", resourceCulture);
            }
        }
        
        public static string StrUpdateInstalledTemplates {
            get {
                return ResourceManager.GetString("StrUpdateInstalledTemplates", resourceCulture);
            }
        }
        
        public static string StrUpdateIsAvailable {
            get {
                return ResourceManager.GetString("StrUpdateIsAvailable", resourceCulture);
            }
        }
        
        public static string StrUpdateOfControllersDateAndTimeTookTooLongAndWasCancelled {
            get {
                return ResourceManager.GetString("StrUpdateOfControllersDateAndTimeTookTooLongAndWasCancelled", resourceCulture);
            }
        }
        
        public static string StrUpdatePackage {
            get {
                return ResourceManager.GetString("StrUpdatePackage", resourceCulture);
            }
        }
        
        public static string StrUpdatePackage_ {
            get {
                return ResourceManager.GetString("StrUpdatePackage_", resourceCulture);
            }
        }
        
        public static string StrUpdatePackage_0_ {
            get {
                return ResourceManager.GetString("StrUpdatePackage_0_", resourceCulture);
            }
        }
        
        public static string StrUpdatePackageInProject {
            get {
                return ResourceManager.GetString("StrUpdatePackageInProject", resourceCulture);
            }
        }
        
        public static string StrUpdatePackages {
            get {
                return ResourceManager.GetString("StrUpdatePackages", resourceCulture);
            }
        }
        
        public static string StrUpdatePackagesInProject_ {
            get {
                return ResourceManager.GetString("StrUpdatePackagesInProject_", resourceCulture);
            }
        }
        
        public static string StrUpdateRate {
            get {
                return ResourceManager.GetString("StrUpdateRate", resourceCulture);
            }
        }
        
        public static string StrUpdatesAreAvailable {
            get {
                return ResourceManager.GetString("StrUpdatesAreAvailable", resourceCulture);
            }
        }
        
        public static string StrUpdatesFound {
            get {
                return ResourceManager.GetString("StrUpdatesFound", resourceCulture);
            }
        }
        
        public static string StrUpdatesOfPackagesAreAvailable {
            get {
                return ResourceManager.GetString("StrUpdatesOfPackagesAreAvailable", resourceCulture);
            }
        }
        
        public static string StrUpdatesOfProjectTemplatesAreAvailable {
            get {
                return ResourceManager.GetString("StrUpdatesOfProjectTemplatesAreAvailable", resourceCulture);
            }
        }
        
        public static string StrUpdateSystemPackages {
            get {
                return ResourceManager.GetString("StrUpdateSystemPackages", resourceCulture);
            }
        }
        
        public static string StrUpdateToV_0_ {
            get {
                return ResourceManager.GetString("StrUpdateToV_0_", resourceCulture);
            }
        }
        
        public static string StrUpdateVersion_0_IsIgnored {
            get {
                return ResourceManager.GetString("StrUpdateVersion_0_IsIgnored", resourceCulture);
            }
        }
        
        public static string StrUpdateX {
            get {
                return ResourceManager.GetString("StrUpdateX", resourceCulture);
            }
        }
        
        public static string StrUpdateXFromController {
            get {
                return ResourceManager.GetString("StrUpdateXFromController", resourceCulture);
            }
        }
        
        public static string StrUpdatingSimulatorInfo {
            get {
                return ResourceManager.GetString("StrUpdatingSimulatorInfo", resourceCulture);
            }
        }
        
        public static string StrUpgrade {
            get {
                return ResourceManager.GetString("StrUpgrade", resourceCulture);
            }
        }
        
        public static string StrUpgradePackage {
            get {
                return ResourceManager.GetString("StrUpgradePackage", resourceCulture);
            }
        }
        
        public static string StrUpgradingProject {
            get {
                return ResourceManager.GetString("StrUpgradingProject", resourceCulture);
            }
        }
        
        public static string StrUploadEncryptedProjectToController {
            get {
                return ResourceManager.GetString("StrUploadEncryptedProjectToController", resourceCulture);
            }
        }
        
        public static string StrUSB {
            get {
                return ResourceManager.GetString("StrUSB", resourceCulture);
            }
        }
        
        public static string StrUse {
            get {
                return ResourceManager.GetString("StrUse", resourceCulture);
            }
        }
        
        public static string StrUseAnExistingProjectKey {
            get {
                return ResourceManager.GetString("StrUseAnExistingProjectKey", resourceCulture);
            }
        }
        
        public static string StrUseBuiltInJalvadorPassword {
            get {
                return ResourceManager.GetString("StrUseBuiltInJalvadorPassword", resourceCulture);
            }
        }
        
        public static string StrUseControllerVersion {
            get {
                return ResourceManager.GetString("StrUseControllerVersion", resourceCulture);
            }
        }
        
        public static string StrUseCustomPassword {
            get {
                return ResourceManager.GetString("StrUseCustomPassword", resourceCulture);
            }
        }
        
        public static string StrUsed_ {
            get {
                return ResourceManager.GetString("StrUsed_", resourceCulture);
            }
        }
        
        public static string StrUseDevelopmentVersionChecking {
            get {
                return ResourceManager.GetString("StrUseDevelopmentVersionChecking", resourceCulture);
            }
        }
        
        public static string StrUsedInProject {
            get {
                return ResourceManager.GetString("StrUsedInProject", resourceCulture);
            }
        }
        
        public static string StrUseGlobalSettings_0_1_ {
            get {
                return ResourceManager.GetString("StrUseGlobalSettings_0_1_", resourceCulture);
            }
        }
        
        public static string StrUseNon_fixedPitchFonts {
            get {
                return ResourceManager.GetString("StrUseNon_fixedPitchFonts", resourceCulture);
            }
        }
        
        public static string StrUser {
            get {
                return ResourceManager.GetString("StrUser", resourceCulture);
            }
        }
        
        public static string StrUserBackup {
            get {
                return ResourceManager.GetString("StrUserBackup", resourceCulture);
            }
        }
        
        public static string StrUserBackups {
            get {
                return ResourceManager.GetString("StrUserBackups", resourceCulture);
            }
        }
        
        public static string StrUserConfigMessagePart1 {
            get {
                return ResourceManager.GetString("StrUserConfigMessagePart1", resourceCulture);
            }
        }
        
        public static string StrUserConfigMessagePart2 {
            get {
                return ResourceManager.GetString("StrUserConfigMessagePart2", resourceCulture);
            }
        }
        
        public static string StrUserConfigMessagePart3 {
            get {
                return ResourceManager.GetString("StrUserConfigMessagePart3", resourceCulture);
            }
        }
        
        public static string StrUserConfigMessagePart4 {
            get {
                return ResourceManager.GetString("StrUserConfigMessagePart4", resourceCulture);
            }
        }
        
        public static string StrUseRegularExpressions {
            get {
                return ResourceManager.GetString("StrUseRegularExpressions", resourceCulture);
            }
        }
        
        public static string StrUserKey {
            get {
                return ResourceManager.GetString("StrUserKey", resourceCulture);
            }
        }
        
        public static string StrUserRobotProjectManagerDoesNotSupportCurrentProject {
            get {
                return ResourceManager.GetString("StrUserRobotProjectManagerDoesNotSupportCurrentProject", resourceCulture);
            }
        }
        
        public static string StrUserSecurityCode {
            get {
                return ResourceManager.GetString("StrUserSecurityCode", resourceCulture);
            }
        }
        
        public static string StrUserSecurityCodeFeatureNotEnabled {
            get {
                return ResourceManager.GetString("StrUserSecurityCodeFeatureNotEnabled", resourceCulture);
            }
        }
        
        public static string StrUserSecurityCodeSmall {
            get {
                return ResourceManager.GetString("StrUserSecurityCodeSmall", resourceCulture);
            }
        }
        
        public static string StrUseStoredKey {
            get {
                return ResourceManager.GetString("StrUseStoredKey", resourceCulture);
            }
        }
        
        public static string StrUseTranslatedDocumentationWhereAvailable_ {
            get {
                return ResourceManager.GetString("StrUseTranslatedDocumentationWhereAvailable_", resourceCulture);
            }
        }
        
        public static string StrUsingControllerSecurityCode {
            get {
                return ResourceManager.GetString("StrUsingControllerSecurityCode", resourceCulture);
            }
        }
        
        public static string StrUsingOEMSecurityCode {
            get {
                return ResourceManager.GetString("StrUsingOEMSecurityCode", resourceCulture);
            }
        }
        
        public static string StrUsingUserSecurityCode {
            get {
                return ResourceManager.GetString("StrUsingUserSecurityCode", resourceCulture);
            }
        }
        
        public static string StrValidationKeys {
            get {
                return ResourceManager.GetString("StrValidationKeys", resourceCulture);
            }
        }
        
        public static string StrValidationKeys___ {
            get {
                return ResourceManager.GetString("StrValidationKeys___", resourceCulture);
            }
        }
        
        public static string StrValidationKeysDescriptions {
            get {
                return ResourceManager.GetString("StrValidationKeysDescriptions", resourceCulture);
            }
        }
        
        public static string StrValidationKeysTypeDescription {
            get {
                return ResourceManager.GetString("StrValidationKeysTypeDescription", resourceCulture);
            }
        }
        
        public static string StrValueMustBeAtLeast1 {
            get {
                return ResourceManager.GetString("StrValueMustBeAtLeast1", resourceCulture);
            }
        }
        
        public static string StrValueNotSelected {
            get {
                return ResourceManager.GetString("StrValueNotSelected", resourceCulture);
            }
        }
        
        public static string StrValuesCannotBeReadOutFromController___ {
            get {
                return ResourceManager.GetString("StrValuesCannotBeReadOutFromController___", resourceCulture);
            }
        }
        
        public static string StrValueStored {
            get {
                return ResourceManager.GetString("StrValueStored", resourceCulture);
            }
        }
        
        public static string StrVariableDoesNotExist {
            get {
                return ResourceManager.GetString("StrVariableDoesNotExist", resourceCulture);
            }
        }
        
        public static string StrVariableNameLongerThanTheMaximum___ {
            get {
                return ResourceManager.GetString("StrVariableNameLongerThanTheMaximum___", resourceCulture);
            }
        }
        
        public static string StrVariableNameTooLong {
            get {
                return ResourceManager.GetString("StrVariableNameTooLong", resourceCulture);
            }
        }
        
        public static string StrVariables {
            get {
                return ResourceManager.GetString("StrVariables", resourceCulture);
            }
        }
        
        public static string StrVariablesAllLowerCase {
            get {
                return ResourceManager.GetString("StrVariablesAllLowerCase", resourceCulture);
            }
        }
        
        public static string StrVariableTypeExpected {
            get {
                return ResourceManager.GetString("StrVariableTypeExpected", resourceCulture);
            }
        }
        
        public static string StrVendorID_ {
            get {
                return ResourceManager.GetString("StrVendorID_", resourceCulture);
            }
        }
        
        public static string StrVersion {
            get {
                return ResourceManager.GetString("StrVersion", resourceCulture);
            }
        }
        
        public static string StrVersion_ {
            get {
                return ResourceManager.GetString("StrVersion_", resourceCulture);
            }
        }
        
        public static string StrVersion_0_ {
            get {
                return ResourceManager.GetString("StrVersion_0_", resourceCulture);
            }
        }
        
        public static string StrVersion_0_IsAvailableForDownload {
            get {
                return ResourceManager.GetString("StrVersion_0_IsAvailableForDownload", resourceCulture);
            }
        }
        
        public static string StrVersionInfo {
            get {
                return ResourceManager.GetString("StrVersionInfo", resourceCulture);
            }
        }
        
        public static string StrVersionsAvailable_ {
            get {
                return ResourceManager.GetString("StrVersionsAvailable_", resourceCulture);
            }
        }
        
        public static string StrView {
            get {
                return ResourceManager.GetString("StrView", resourceCulture);
            }
        }
        
        public static string StrViewHelpFile_ {
            get {
                return ResourceManager.GetString("StrViewHelpFile_", resourceCulture);
            }
        }
        
        public static string StrViewLogFiles {
            get {
                return ResourceManager.GetString("StrViewLogFiles", resourceCulture);
            }
        }
        
        public static string StrViewReport {
            get {
                return ResourceManager.GetString("StrViewReport", resourceCulture);
            }
        }
        
        public static string StrViewSessionLog {
            get {
                return ResourceManager.GetString("StrViewSessionLog", resourceCulture);
            }
        }
        
        public static string StrVisibilityScope {
            get {
                return ResourceManager.GetString("StrVisibilityScope", resourceCulture);
            }
        }
        
        public static string StrVR_0_ {
            get {
                return ResourceManager.GetString("StrVR_0_", resourceCulture);
            }
        }
        
        public static string StrVrRangeAndCount {
            get {
                return ResourceManager.GetString("StrVrRangeAndCount", resourceCulture);
            }
        }
        
        public static string StrWarnForProgramNamesThatDoNotConform {
            get {
                return ResourceManager.GetString("StrWarnForProgramNamesThatDoNotConform", resourceCulture);
            }
        }
        
        public static string StrWarning {
            get {
                return ResourceManager.GetString("StrWarning", resourceCulture);
            }
        }
        
        public static string StrWarning_ {
            get {
                return ResourceManager.GetString("StrWarning_", resourceCulture);
            }
        }
        
        public static string StrWARNINGAllChangesWillBeDiscarded___ {
            get {
                return ResourceManager.GetString("StrWARNINGAllChangesWillBeDiscarded___", resourceCulture);
            }
        }
        
        public static string StrWarningDeleteLayout {
            get {
                return ResourceManager.GetString("StrWarningDeleteLayout", resourceCulture);
            }
        }
        
        public static string StrWARNINGFlashProgrammingInProgress {
            get {
                return ResourceManager.GetString("StrWARNINGFlashProgrammingInProgress", resourceCulture);
            }
        }
        
        public static string StrWarningForRightHandedSetting1 {
            get {
                return ResourceManager.GetString("StrWarningForRightHandedSetting1", resourceCulture);
            }
        }
        
        public static string StrWarningForRightHandedSetting2 {
            get {
                return ResourceManager.GetString("StrWarningForRightHandedSetting2", resourceCulture);
            }
        }
        
        public static string StrWARNINGFPGAProgrammingInProgress {
            get {
                return ResourceManager.GetString("StrWARNINGFPGAProgrammingInProgress", resourceCulture);
            }
        }
        
        public static string StrWarningIntelligentDriveControlToolWindows___ {
            get {
                return ResourceManager.GetString("StrWarningIntelligentDriveControlToolWindows___", resourceCulture);
            }
        }
        
        public static string StrWARNINGLockingTheController {
            get {
                return ResourceManager.GetString("StrWARNINGLockingTheController", resourceCulture);
            }
        }
        
        public static string StrWarningNotToPowerOffControllerDuringStoreOperation {
            get {
                return ResourceManager.GetString("StrWarningNotToPowerOffControllerDuringStoreOperation", resourceCulture);
            }
        }
        
        public static string StrWarningProjectWasCreatedWithMoreRecent {
            get {
                return ResourceManager.GetString("StrWarningProjectWasCreatedWithMoreRecent", resourceCulture);
            }
        }
        
        public static string StrWarnings {
            get {
                return ResourceManager.GetString("StrWarnings", resourceCulture);
            }
        }
        
        public static string StrWarningTestFirmwareActive {
            get {
                return ResourceManager.GetString("StrWarningTestFirmwareActive", resourceCulture);
            }
        }
        
        public static string StrWARNINGTheCurrentProjectOnTheControllerWillBeLost {
            get {
                return ResourceManager.GetString("StrWARNINGTheCurrentProjectOnTheControllerWillBeLost", resourceCulture);
            }
        }
        
        public static string StrWARNINGThisIsNOTAnEmergencyStop {
            get {
                return ResourceManager.GetString("StrWARNINGThisIsNOTAnEmergencyStop", resourceCulture);
            }
        }
        
        public static string StrWarningTitleTryDisplayLargeRange {
            get {
                return ResourceManager.GetString("StrWarningTitleTryDisplayLargeRange", resourceCulture);
            }
        }
        
        public static string StrWarningTryDisplayLargeRange {
            get {
                return ResourceManager.GetString("StrWarningTryDisplayLargeRange", resourceCulture);
            }
        }
        
        public static string StrWatchdog {
            get {
                return ResourceManager.GetString("StrWatchdog", resourceCulture);
            }
        }
        
        public static string StrWatchVariablesToolInitialisationCompleted {
            get {
                return ResourceManager.GetString("StrWatchVariablesToolInitialisationCompleted", resourceCulture);
            }
        }
        
        public static string StrWatchVariablesToolStartsInitialisation {
            get {
                return ResourceManager.GetString("StrWatchVariablesToolStartsInitialisation", resourceCulture);
            }
        }
        
        public static string StrWhatsNew {
            get {
                return ResourceManager.GetString("StrWhatsNew", resourceCulture);
            }
        }
        
        public static string StrWhatsNewDataIsMissing {
            get {
                return ResourceManager.GetString("StrWhatsNewDataIsMissing", resourceCulture);
            }
        }
        
        public static string StrWhereThisItemCanBeUsed {
            get {
                return ResourceManager.GetString("StrWhereThisItemCanBeUsed", resourceCulture);
            }
        }
        
        public static string StrWhileRestoringAProjectFromBackupAlsoRestore {
            get {
                return ResourceManager.GetString("StrWhileRestoringAProjectFromBackupAlsoRestore", resourceCulture);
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
        
        public static string StrWhiteSpaceAfterArithmeticalOperators {
            get {
                return ResourceManager.GetString("StrWhiteSpaceAfterArithmeticalOperators", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceAfterAssignmentOperator {
            get {
                return ResourceManager.GetString("StrWhiteSpaceAfterAssignmentOperator", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceAfterComparisonOperators {
            get {
                return ResourceManager.GetString("StrWhiteSpaceAfterComparisonOperators", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceAfterOpenBracket {
            get {
                return ResourceManager.GetString("StrWhiteSpaceAfterOpenBracket", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceAfterSeparators {
            get {
                return ResourceManager.GetString("StrWhiteSpaceAfterSeparators", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceBeforeArithmeticalOperators {
            get {
                return ResourceManager.GetString("StrWhiteSpaceBeforeArithmeticalOperators", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceBeforeAssignmentOperator {
            get {
                return ResourceManager.GetString("StrWhiteSpaceBeforeAssignmentOperator", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceBeforeClosingBracket {
            get {
                return ResourceManager.GetString("StrWhiteSpaceBeforeClosingBracket", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceBeforeComparisonOperators {
            get {
                return ResourceManager.GetString("StrWhiteSpaceBeforeComparisonOperators", resourceCulture);
            }
        }
        
        public static string StrWhiteSpaceFormatting_ {
            get {
                return ResourceManager.GetString("StrWhiteSpaceFormatting_", resourceCulture);
            }
        }
        
        public static string StrWillBeUsed {
            get {
                return ResourceManager.GetString("StrWillBeUsed", resourceCulture);
            }
        }
        
        public static string StrWillCleanAndRebuildControllerDirectory {
            get {
                return ResourceManager.GetString("StrWillCleanAndRebuildControllerDirectory", resourceCulture);
            }
        }
        
        public static string StrWillContainTheFollowingItems_ {
            get {
                return ResourceManager.GetString("StrWillContainTheFollowingItems_", resourceCulture);
            }
        }
        
        public static string StrWouldYouLikeToConnectToEthernetPort {
            get {
                return ResourceManager.GetString("StrWouldYouLikeToConnectToEthernetPort", resourceCulture);
            }
        }
        
        public static string StrWouldYouLikeToRemoveTheDamagedPackageFromProject_ {
            get {
                return ResourceManager.GetString("StrWouldYouLikeToRemoveTheDamagedPackageFromProject_", resourceCulture);
            }
        }
        
        public static string StrWouldYouLikeToUseIt_ {
            get {
                return ResourceManager.GetString("StrWouldYouLikeToUseIt_", resourceCulture);
            }
        }
        
        public static string StrWriteTheSelectedParameterValues___ {
            get {
                return ResourceManager.GetString("StrWriteTheSelectedParameterValues___", resourceCulture);
            }
        }
        
        public static string StrWritingValues {
            get {
                return ResourceManager.GetString("StrWritingValues", resourceCulture);
            }
        }
        
        public static string StrWT_MissingContext {
            get {
                return ResourceManager.GetString("StrWT_MissingContext", resourceCulture);
            }
        }
        
        public static string StrXMatchesFound {
            get {
                return ResourceManager.GetString("StrXMatchesFound", resourceCulture);
            }
        }
        
        public static string StrXMatchesFoundCanceled {
            get {
                return ResourceManager.GetString("StrXMatchesFoundCanceled", resourceCulture);
            }
        }
        
        public static string StrXMatchesNotReplaced {
            get {
                return ResourceManager.GetString("StrXMatchesNotReplaced", resourceCulture);
            }
        }
        
        public static string StrXONXOFFActive {
            get {
                return ResourceManager.GetString("StrXONXOFFActive", resourceCulture);
            }
        }
        
        public static string StrXONXOFFInactive {
            get {
                return ResourceManager.GetString("StrXONXOFFInactive", resourceCulture);
            }
        }
        
        public static string StrY {
            get {
                return ResourceManager.GetString("StrY", resourceCulture);
            }
        }
        
        public static string StrYesCancelIt {
            get {
                return ResourceManager.GetString("StrYesCancelIt", resourceCulture);
            }
        }
    }
}
