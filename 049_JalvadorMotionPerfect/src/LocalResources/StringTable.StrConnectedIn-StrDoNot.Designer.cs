namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string StrConnectedInSyncModeWithProject_0_ {
            get {
                return ResourceManager.GetString("StrConnectedInSyncModeWithProject_0_", resourceCulture);
            }
        }
        
        public static string StrConnectedInToolMode {
            get {
                return ResourceManager.GetString("StrConnectedInToolMode", resourceCulture);
            }
        }
        
        public static string StrConnection {
            get {
                return ResourceManager.GetString("StrConnection", resourceCulture);
            }
        }
        
        public static string StrConnectionInfo {
            get {
                return ResourceManager.GetString("StrConnectionInfo", resourceCulture);
            }
        }
        
        public static string StrConnectionParameters {
            get {
                return ResourceManager.GetString("StrConnectionParameters", resourceCulture);
            }
        }
        
        public static string StrConnectionRestored {
            get {
                return ResourceManager.GetString("StrConnectionRestored", resourceCulture);
            }
        }
        
        public static string StrConnectionSettings_ {
            get {
                return ResourceManager.GetString("StrConnectionSettings_", resourceCulture);
            }
        }
        
        public static string StrConnectionStateBelowRequired {
            get {
                return ResourceManager.GetString("StrConnectionStateBelowRequired", resourceCulture);
            }
        }
        
        public static string StrConnectionToTheControllerWasCancelled {
            get {
                return ResourceManager.GetString("StrConnectionToTheControllerWasCancelled", resourceCulture);
            }
        }
        
        public static string StrConnectOn_ {
            get {
                return ResourceManager.GetString("StrConnectOn_", resourceCulture);
            }
        }
        
        public static string StrConnectTimeout {
            get {
                return ResourceManager.GetString("StrConnectTimeout", resourceCulture);
            }
        }
        
        public static string StrConnectTo___ {
            get {
                return ResourceManager.GetString("StrConnectTo___", resourceCulture);
            }
        }
        
        public static string StrConnectToController {
            get {
                return ResourceManager.GetString("StrConnectToController", resourceCulture);
            }
        }
        
        public static string StrConntrollerDoesNotSupprtThisCommand {
            get {
                return ResourceManager.GetString("StrConntrollerDoesNotSupprtThisCommand", resourceCulture);
            }
        }
        
        public static string StrContentDisableSyncMode {
            get {
                return ResourceManager.GetString("StrContentDisableSyncMode", resourceCulture);
            }
        }
        
        public static string StrContentEnableAutoScalingDPI {
            get {
                return ResourceManager.GetString("StrContentEnableAutoScalingDPI", resourceCulture);
            }
        }
        
        public static string StrContentProfilesStoredTo_0 {
            get {
                return ResourceManager.GetString("StrContentProfilesStoredTo_0", resourceCulture);
            }
        }
        
        public static string StrContents_ {
            get {
                return ResourceManager.GetString("StrContents_", resourceCulture);
            }
        }
        
        public static string StrContext {
            get {
                return ResourceManager.GetString("StrContext", resourceCulture);
            }
        }
        
        public static string StrContextNotCompiled {
            get {
                return ResourceManager.GetString("StrContextNotCompiled", resourceCulture);
            }
        }
        
        public static string StrContinueSettingAutorunWithoutCompilingThePrograms {
            get {
                return ResourceManager.GetString("StrContinueSettingAutorunWithoutCompilingThePrograms", resourceCulture);
            }
        }
        
        public static string StrContinueWithoutCompiling {
            get {
                return ResourceManager.GetString("StrContinueWithoutCompiling", resourceCulture);
            }
        }
        
        public static string StrContinueWithProjectCheckAndResolveConflictsManually {
            get {
                return ResourceManager.GetString("StrContinueWithProjectCheckAndResolveConflictsManually", resourceCulture);
            }
        }
        
        public static string StrContinuousStreamDetected {
            get {
                return ResourceManager.GetString("StrContinuousStreamDetected", resourceCulture);
            }
        }
        
        public static string StrController {
            get {
                return ResourceManager.GetString("StrController", resourceCulture);
            }
        }
        
        public static string StrController_ {
            get {
                return ResourceManager.GetString("StrController_", resourceCulture);
            }
        }
        
        public static string StrController_0_DifferentToProject_1_ {
            get {
                return ResourceManager.GetString("StrController_0_DifferentToProject_1_", resourceCulture);
            }
        }
        
        public static string StrControllerAndorProjectConfigurationChanged {
            get {
                return ResourceManager.GetString("StrControllerAndorProjectConfigurationChanged", resourceCulture);
            }
        }
        
        public static string StrControllerCache {
            get {
                return ResourceManager.GetString("StrControllerCache", resourceCulture);
            }
        }
        
        public static string StrControllerClock {
            get {
                return ResourceManager.GetString("StrControllerClock", resourceCulture);
            }
        }
        
        public static string StrControllerCommOfUnsupportedType {
            get {
                return ResourceManager.GetString("StrControllerCommOfUnsupportedType", resourceCulture);
            }
        }
        
        public static string StrControllerDirectoryCorrupted {
            get {
                return ResourceManager.GetString("StrControllerDirectoryCorrupted", resourceCulture);
            }
        }
        
        public static string StrControllerFiles {
            get {
                return ResourceManager.GetString("StrControllerFiles", resourceCulture);
            }
        }
        
        public static string StrControllerFilesDetails {
            get {
                return ResourceManager.GetString("StrControllerFilesDetails", resourceCulture);
            }
        }
        
        public static string StrControllerInBootLoaderMode {
            get {
                return ResourceManager.GetString("StrControllerInBootLoaderMode", resourceCulture);
            }
        }
        
        public static string StrControllerInfo {
            get {
                return ResourceManager.GetString("StrControllerInfo", resourceCulture);
            }
        }
        
        public static string StrControllerIPaddress {
            get {
                return ResourceManager.GetString("StrControllerIPaddress", resourceCulture);
            }
        }
        
        public static string StrControllerIsContinuouslySendingCharacters {
            get {
                return ResourceManager.GetString("StrControllerIsContinuouslySendingCharacters", resourceCulture);
            }
        }
        
        public static string StrControllerKey {
            get {
                return ResourceManager.GetString("StrControllerKey", resourceCulture);
            }
        }
        
        public static string StrControllerLock {
            get {
                return ResourceManager.GetString("StrControllerLock", resourceCulture);
            }
        }
        
        public static string StrControllerMustBeConnectedInSyncMode {
            get {
                return ResourceManager.GetString("StrControllerMustBeConnectedInSyncMode", resourceCulture);
            }
        }
        
        public static string StrControllers {
            get {
                return ResourceManager.GetString("StrControllers", resourceCulture);
            }
        }
        
        public static string StrControllersConfigurationDataNotLoaded {
            get {
                return ResourceManager.GetString("StrControllersConfigurationDataNotLoaded", resourceCulture);
            }
        }
        
        public static string StrControllerSecurityCode {
            get {
                return ResourceManager.GetString("StrControllerSecurityCode", resourceCulture);
            }
        }
        
        public static string StrControllerType_ {
            get {
                return ResourceManager.GetString("StrControllerType_", resourceCulture);
            }
        }
        
        public static string StrControllerTypes {
            get {
                return ResourceManager.GetString("StrControllerTypes", resourceCulture);
            }
        }
        
        public static string StrControllerTypeWillBeStoredInTemplate {
            get {
                return ResourceManager.GetString("StrControllerTypeWillBeStoredInTemplate", resourceCulture);
            }
        }
        
        public static string StrCopy {
            get {
                return ResourceManager.GetString("StrCopy", resourceCulture);
            }
        }
        
        public static string StrCopyAllToClipboard {
            get {
                return ResourceManager.GetString("StrCopyAllToClipboard", resourceCulture);
            }
        }
        
        public static string StrCopyAxesNamesAndIODescriptions {
            get {
                return ResourceManager.GetString("StrCopyAxesNamesAndIODescriptions", resourceCulture);
            }
        }
        
        public static string StrCopyDescriptions {
            get {
                return ResourceManager.GetString("StrCopyDescriptions", resourceCulture);
            }
        }
        
        public static string StrCopyFromController {
            get {
                return ResourceManager.GetString("StrCopyFromController", resourceCulture);
            }
        }
        
        public static string StrCopyRemoteProjectData {
            get {
                return ResourceManager.GetString("StrCopyRemoteProjectData", resourceCulture);
            }
        }
        
        public static string StrCopyReportToClipboard {
            get {
                return ResourceManager.GetString("StrCopyReportToClipboard", resourceCulture);
            }
        }
        
        public static string StrCopyrightJalvador_0_ {
            get {
                return ResourceManager.GetString("StrCopyrightJalvador_0_", resourceCulture);
            }
        }
        
        public static string StrCopySelectedProjectDesktopLayout {
            get {
                return ResourceManager.GetString("StrCopySelectedProjectDesktopLayout", resourceCulture);
            }
        }
        
        public static string StrCopySelectedProjectToolConfiguration {
            get {
                return ResourceManager.GetString("StrCopySelectedProjectToolConfiguration", resourceCulture);
            }
        }
        
        public static string StrCopyToClipboard {
            get {
                return ResourceManager.GetString("StrCopyToClipboard", resourceCulture);
            }
        }
        
        public static string StrCopyToController {
            get {
                return ResourceManager.GetString("StrCopyToController", resourceCulture);
            }
        }
        
        public static string StrCopyToPC {
            get {
                return ResourceManager.GetString("StrCopyToPC", resourceCulture);
            }
        }
        
        public static string StrCore {
            get {
                return ResourceManager.GetString("StrCore", resourceCulture);
            }
        }
        
        public static string StrCorruptUserSettings {
            get {
                return ResourceManager.GetString("StrCorruptUserSettings", resourceCulture);
            }
        }
        
        public static string StrCouldNotPause_0_1_ {
            get {
                return ResourceManager.GetString("StrCouldNotPause_0_1_", resourceCulture);
            }
        }
        
        public static string StrCPU_ {
            get {
                return ResourceManager.GetString("StrCPU_", resourceCulture);
            }
        }
        
        public static string StrCreate {
            get {
                return ResourceManager.GetString("StrCreate", resourceCulture);
            }
        }
        
        public static string StrCreateANewEmptyProject {
            get {
                return ResourceManager.GetString("StrCreateANewEmptyProject", resourceCulture);
            }
        }
        
        public static string StrCreateAProjectFromController {
            get {
                return ResourceManager.GetString("StrCreateAProjectFromController", resourceCulture);
            }
        }
        
        public static string StrCreateBackup {
            get {
                return ResourceManager.GetString("StrCreateBackup", resourceCulture);
            }
        }
        
        public static string StrCreatedBy_ {
            get {
                return ResourceManager.GetString("StrCreatedBy_", resourceCulture);
            }
        }
        
        public static string StrCreatePackageFromGroup_ {
            get {
                return ResourceManager.GetString("StrCreatePackageFromGroup_", resourceCulture);
            }
        }
        
        public static string StrCreateProject___ {
            get {
                return ResourceManager.GetString("StrCreateProject___", resourceCulture);
            }
        }
        
        public static string StrCreateX {
            get {
                return ResourceManager.GetString("StrCreateX", resourceCulture);
            }
        }
        
        public static string StrCreateZIPArchive {
            get {
                return ResourceManager.GetString("StrCreateZIPArchive", resourceCulture);
            }
        }
        
        public static string StrCreatingDebugVariableEntriesFor_0_ {
            get {
                return ResourceManager.GetString("StrCreatingDebugVariableEntriesFor_0_", resourceCulture);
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
        
        public static string StrCurrent {
            get {
                return ResourceManager.GetString("StrCurrent", resourceCulture);
            }
        }
        
        public static string StrCurrentConnectionSettingsAre {
            get {
                return ResourceManager.GetString("StrCurrentConnectionSettingsAre", resourceCulture);
            }
        }
        
        public static string StrCurrentFPGA_ {
            get {
                return ResourceManager.GetString("StrCurrentFPGA_", resourceCulture);
            }
        }
        
        public static string StrCurrentProject_ {
            get {
                return ResourceManager.GetString("StrCurrentProject_", resourceCulture);
            }
        }
        
        public static string StrCurrentVersion {
            get {
                return ResourceManager.GetString("StrCurrentVersion", resourceCulture);
            }
        }
        
        public static string StrCustom {
            get {
                return ResourceManager.GetString("StrCustom", resourceCulture);
            }
        }
        
        public static string StrCustomRange {
            get {
                return ResourceManager.GetString("StrCustomRange", resourceCulture);
            }
        }
        
        public static string StrCustomTemplates {
            get {
                return ResourceManager.GetString("StrCustomTemplates", resourceCulture);
            }
        }
        
        public static string StrCutDescriptions {
            get {
                return ResourceManager.GetString("StrCutDescriptions", resourceCulture);
            }
        }
        
        public static string StrCyclicIncludeDependency {
            get {
                return ResourceManager.GetString("StrCyclicIncludeDependency", resourceCulture);
            }
        }
        
        public static string StrDACRange {
            get {
                return ResourceManager.GetString("StrDACRange", resourceCulture);
            }
        }
        
        public static string StrDACSliderDefaultRange {
            get {
                return ResourceManager.GetString("StrDACSliderDefaultRange", resourceCulture);
            }
        }
        
        public static string StrDataBits {
            get {
                return ResourceManager.GetString("StrDataBits", resourceCulture);
            }
        }
        
        public static string StrDataFormat {
            get {
                return ResourceManager.GetString("StrDataFormat", resourceCulture);
            }
        }
        
        public static string StrDataLocation {
            get {
                return ResourceManager.GetString("StrDataLocation", resourceCulture);
            }
        }
        
        public static string StrDataTimeout {
            get {
                return ResourceManager.GetString("StrDataTimeout", resourceCulture);
            }
        }
        
        public static string StrDataTypes {
            get {
                return ResourceManager.GetString("StrDataTypes", resourceCulture);
            }
        }
        
        public static string StrDate {
            get {
                return ResourceManager.GetString("StrDate", resourceCulture);
            }
        }
        
        public static string StrDateAndTimeFormat {
            get {
                return ResourceManager.GetString("StrDateAndTimeFormat", resourceCulture);
            }
        }
        
        public static string StrDateFormat {
            get {
                return ResourceManager.GetString("StrDateFormat", resourceCulture);
            }
        }
        
        public static string StrDateFormat_0_ {
            get {
                return ResourceManager.GetString("StrDateFormat_0_", resourceCulture);
            }
        }
        
        public static string StrDebug {
            get {
                return ResourceManager.GetString("StrDebug", resourceCulture);
            }
        }
        
        public static string StrDebugInfo {
            get {
                return ResourceManager.GetString("StrDebugInfo", resourceCulture);
            }
        }
        
        public static string StrDebugLogs {
            get {
                return ResourceManager.GetString("StrDebugLogs", resourceCulture);
            }
        }
        
        public static string StrDedicatedFolderName {
            get {
                return ResourceManager.GetString("StrDedicatedFolderName", resourceCulture);
            }
        }
        
        public static string StrDef_ {
            get {
                return ResourceManager.GetString("StrDef_", resourceCulture);
            }
        }
        
        public static string StrDefault {
            get {
                return ResourceManager.GetString("StrDefault", resourceCulture);
            }
        }
        
        public static string StrDefaultGateway {
            get {
                return ResourceManager.GetString("StrDefaultGateway", resourceCulture);
            }
        }
        
        public static string StrDefaultGroup {
            get {
                return ResourceManager.GetString("StrDefaultGroup", resourceCulture);
            }
        }
        
        public static string StrDefaults {
            get {
                return ResourceManager.GetString("StrDefaults", resourceCulture);
            }
        }
        
        public static string StrDefaultSolution {
            get {
                return ResourceManager.GetString("StrDefaultSolution", resourceCulture);
            }
        }
        
        public static string StrDefaultX {
            get {
                return ResourceManager.GetString("StrDefaultX", resourceCulture);
            }
        }
        
        public static string StrDefineNewVariable_ {
            get {
                return ResourceManager.GetString("StrDefineNewVariable_", resourceCulture);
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
        
        public static string StrDelete_0_Backup {
            get {
                return ResourceManager.GetString("StrDelete_0_Backup", resourceCulture);
            }
        }
        
        public static string StrDeleteAllPackage_0_ {
            get {
                return ResourceManager.GetString("StrDeleteAllPackage_0_", resourceCulture);
            }
        }
        
        public static string StrDeleteAllTheProjectBackups {
            get {
                return ResourceManager.GetString("StrDeleteAllTheProjectBackups", resourceCulture);
            }
        }
        
        public static string StrDeleteAllVersions {
            get {
                return ResourceManager.GetString("StrDeleteAllVersions", resourceCulture);
            }
        }
        
        public static string StrDeleteBreakpoints {
            get {
                return ResourceManager.GetString("StrDeleteBreakpoints", resourceCulture);
            }
        }
        
        public static string StrDeleteDependentVariables_amp_Members {
            get {
                return ResourceManager.GetString("StrDeleteDependentVariables_amp_Members", resourceCulture);
            }
        }
        
        public static string StrDeleteEntry {
            get {
                return ResourceManager.GetString("StrDeleteEntry", resourceCulture);
            }
        }
        
        public static string StrDeleteLayout {
            get {
                return ResourceManager.GetString("StrDeleteLayout", resourceCulture);
            }
        }
        
        public static string StrDeleteOlder {
            get {
                return ResourceManager.GetString("StrDeleteOlder", resourceCulture);
            }
        }
        
        public static string StrDeletePackageFromProject {
            get {
                return ResourceManager.GetString("StrDeletePackageFromProject", resourceCulture);
            }
        }
        
        public static string StrDeleteReport {
            get {
                return ResourceManager.GetString("StrDeleteReport", resourceCulture);
            }
        }
        
        public static string StrDeleteReportFiles {
            get {
                return ResourceManager.GetString("StrDeleteReportFiles", resourceCulture);
            }
        }
        
        public static string StrDeleteSelectedPackage_0_1_ {
            get {
                return ResourceManager.GetString("StrDeleteSelectedPackage_0_1_", resourceCulture);
            }
        }
        
        public static string StrDeleteSelectedVersion {
            get {
                return ResourceManager.GetString("StrDeleteSelectedVersion", resourceCulture);
            }
        }
        
        public static string StrDeleteTemplate {
            get {
                return ResourceManager.GetString("StrDeleteTemplate", resourceCulture);
            }
        }
        
        public static string StrDeleteType {
            get {
                return ResourceManager.GetString("StrDeleteType", resourceCulture);
            }
        }
        
        public static string StrDeleteVariablesAndMembersThatDependOnThisDataType_ {
            get {
                return ResourceManager.GetString("StrDeleteVariablesAndMembersThatDependOnThisDataType_", resourceCulture);
            }
        }
        
        public static string StrDeleteX {
            get {
                return ResourceManager.GetString("StrDeleteX", resourceCulture);
            }
        }
        
        public static string StrDeletingLines {
            get {
                return ResourceManager.GetString("StrDeletingLines", resourceCulture);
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
        
        public static string StrDependenciesNotEnabled {
            get {
                return ResourceManager.GetString("StrDependenciesNotEnabled", resourceCulture);
            }
        }
        
        public static string StrDependency_0_IsNotEnabledOrMissingInControllerConfiguration {
            get {
                return ResourceManager.GetString("StrDependency_0_IsNotEnabledOrMissingInControllerConfiguration", resourceCulture);
            }
        }
        
        public static string StrDescription_ {
            get {
                return ResourceManager.GetString("StrDescription_", resourceCulture);
            }
        }
        
        public static string StrDescription_ClickToFillIn {
            get {
                return ResourceManager.GetString("StrDescription_ClickToFillIn", resourceCulture);
            }
        }
        
        public static string StrDescriptionInfoConfiguredAxes {
            get {
                return ResourceManager.GetString("StrDescriptionInfoConfiguredAxes", resourceCulture);
            }
        }
        
        public static string StrDescriptionInfoEnabledByFC {
            get {
                return ResourceManager.GetString("StrDescriptionInfoEnabledByFC", resourceCulture);
            }
        }
        
        public static string StrDescriptionInfoMaxAxes {
            get {
                return ResourceManager.GetString("StrDescriptionInfoMaxAxes", resourceCulture);
            }
        }
        
        public static string StrDescriptionInfoMaxAxisIndex {
            get {
                return ResourceManager.GetString("StrDescriptionInfoMaxAxisIndex", resourceCulture);
            }
        }
        
        public static string StrDescriptionInfoMaxPhysicalAxes {
            get {
                return ResourceManager.GetString("StrDescriptionInfoMaxPhysicalAxes", resourceCulture);
            }
        }
        
        public static string StrDescriptorFor_0_KeyAlreadyRegistered {
            get {
                return ResourceManager.GetString("StrDescriptorFor_0_KeyAlreadyRegistered", resourceCulture);
            }
        }
        
        public static string StrDesktopLayout {
            get {
                return ResourceManager.GetString("StrDesktopLayout", resourceCulture);
            }
        }
        
        public static string StrDesktopLayoutBackupFile {
            get {
                return ResourceManager.GetString("StrDesktopLayoutBackupFile", resourceCulture);
            }
        }
        
        public static string StrDesktopLoadFailed {
            get {
                return ResourceManager.GetString("StrDesktopLoadFailed", resourceCulture);
            }
        }
        
        public static string StrDetails {
            get {
                return ResourceManager.GetString("StrDetails", resourceCulture);
            }
        }
        
        public static string StrDetails_ {
            get {
                return ResourceManager.GetString("StrDetails_", resourceCulture);
            }
        }
        
        public static string StrDevice_ {
            get {
                return ResourceManager.GetString("StrDevice_", resourceCulture);
            }
        }
        
        public static string StrDevice_0 {
            get {
                return ResourceManager.GetString("StrDevice_0", resourceCulture);
            }
        }
        
        public static string StrDeviceIsNotConnectedTheSameModule {
            get {
                return ResourceManager.GetString("StrDeviceIsNotConnectedTheSameModule", resourceCulture);
            }
        }
        
        public static string StrDevicePath_ {
            get {
                return ResourceManager.GetString("StrDevicePath_", resourceCulture);
            }
        }
        
        public static string StrDevices {
            get {
                return ResourceManager.GetString("StrDevices", resourceCulture);
            }
        }
        
        public static string StrDiagChannelChange {
            get {
                return ResourceManager.GetString("StrDiagChannelChange", resourceCulture);
            }
        }
        
        public static string StrDiagCommsDataBuffering {
            get {
                return ResourceManager.GetString("StrDiagCommsDataBuffering", resourceCulture);
            }
        }
        
        public static string StrDiagCommsDispatchReply {
            get {
                return ResourceManager.GetString("StrDiagCommsDispatchReply", resourceCulture);
            }
        }
        
        public static string StrDiagCommsError {
            get {
                return ResourceManager.GetString("StrDiagCommsError", resourceCulture);
            }
        }
        
        public static string StrDiagCommsLocking {
            get {
                return ResourceManager.GetString("StrDiagCommsLocking", resourceCulture);
            }
        }
        
        public static string StrDiagCommsMessage {
            get {
                return ResourceManager.GetString("StrDiagCommsMessage", resourceCulture);
            }
        }
        
        public static string StrDiagCommsReplyAtTool {
            get {
                return ResourceManager.GetString("StrDiagCommsReplyAtTool", resourceCulture);
            }
        }
        
        public static string StrDiagCommsRequestInProject {
            get {
                return ResourceManager.GetString("StrDiagCommsRequestInProject", resourceCulture);
            }
        }
        
        public static string StrDiagCommsSendFromTool {
            get {
                return ResourceManager.GetString("StrDiagCommsSendFromTool", resourceCulture);
            }
        }
        
        public static string StrDiagCommsTransmitReceive {
            get {
                return ResourceManager.GetString("StrDiagCommsTransmitReceive", resourceCulture);
            }
        }
        
        public static string StrDiagFINSComms {
            get {
                return ResourceManager.GetString("StrDiagFINSComms", resourceCulture);
            }
        }
        
        public static string StrDiagnosticLoggingOn {
            get {
                return ResourceManager.GetString("StrDiagnosticLoggingOn", resourceCulture);
            }
        }
        
        public static string StrDiagnostics {
            get {
                return ResourceManager.GetString("StrDiagnostics", resourceCulture);
            }
        }
        
        public static string StrDiagReceiveLoopCounter {
            get {
                return ResourceManager.GetString("StrDiagReceiveLoopCounter", resourceCulture);
            }
        }
        
        public static string StrDiagRxPollZeroCount {
            get {
                return ResourceManager.GetString("StrDiagRxPollZeroCount", resourceCulture);
            }
        }
        
        public static string StrDiagStatusMessage {
            get {
                return ResourceManager.GetString("StrDiagStatusMessage", resourceCulture);
            }
        }
        
        public static string StrDiagTxRxCharacterCount {
            get {
                return ResourceManager.GetString("StrDiagTxRxCharacterCount", resourceCulture);
            }
        }
        
        public static string StrDigitalIOInput {
            get {
                return ResourceManager.GetString("StrDigitalIOInput", resourceCulture);
            }
        }
        
        public static string StrDigitalIOLinesDescriptionsFound___ {
            get {
                return ResourceManager.GetString("StrDigitalIOLinesDescriptionsFound___", resourceCulture);
            }
        }
        
        public static string StrDigitalIOLinesUpdateFailed {
            get {
                return ResourceManager.GetString("StrDigitalIOLinesUpdateFailed", resourceCulture);
            }
        }
        
        public static string StrDigitalIOOutput {
            get {
                return ResourceManager.GetString("StrDigitalIOOutput", resourceCulture);
            }
        }
        
        public static string StrDigitalIOTool {
            get {
                return ResourceManager.GetString("StrDigitalIOTool", resourceCulture);
            }
        }
        
        public static string StrDim_ {
            get {
                return ResourceManager.GetString("StrDim_", resourceCulture);
            }
        }
        
        public static string StrDimensions {
            get {
                return ResourceManager.GetString("StrDimensions", resourceCulture);
            }
        }
        
        public static string StrDIMStatement {
            get {
                return ResourceManager.GetString("StrDIMStatement", resourceCulture);
            }
        }
        
        public static string StrDIMStatementDescription {
            get {
                return ResourceManager.GetString("StrDIMStatementDescription", resourceCulture);
            }
        }
        
        public static string StrDirectConnection {
            get {
                return ResourceManager.GetString("StrDirectConnection", resourceCulture);
            }
        }
        
        public static string StrDirectConnections {
            get {
                return ResourceManager.GetString("StrDirectConnections", resourceCulture);
            }
        }
        
        public static string StrDirectoryCorrupt {
            get {
                return ResourceManager.GetString("StrDirectoryCorrupt", resourceCulture);
            }
        }
        
        public static string StrDirectoryNameTooLongWrongPath {
            get {
                return ResourceManager.GetString("StrDirectoryNameTooLongWrongPath", resourceCulture);
            }
        }
        
        public static string StrDisable {
            get {
                return ResourceManager.GetString("StrDisable", resourceCulture);
            }
        }
        
        public static string StrDisableAutomaticUpdatesForThisPackage {
            get {
                return ResourceManager.GetString("StrDisableAutomaticUpdatesForThisPackage", resourceCulture);
            }
        }
        
        public static string StrDisableFurtherWarnings {
            get {
                return ResourceManager.GetString("StrDisableFurtherWarnings", resourceCulture);
            }
        }
        
        public static string StrDisableJog {
            get {
                return ResourceManager.GetString("StrDisableJog", resourceCulture);
            }
        }
        
        public static string StrDisableJogQuestion {
            get {
                return ResourceManager.GetString("StrDisableJogQuestion", resourceCulture);
            }
        }
        
        public static string StrDisableSyncMode {
            get {
                return ResourceManager.GetString("StrDisableSyncMode", resourceCulture);
            }
        }
        
        public static string StrDisconnected {
            get {
                return ResourceManager.GetString("StrDisconnected", resourceCulture);
            }
        }
        
        public static string StrDisplayAllFeatures {
            get {
                return ResourceManager.GetString("StrDisplayAllFeatures", resourceCulture);
            }
        }
        
        public static string StrDisplayDesktopResetWarning {
            get {
                return ResourceManager.GetString("StrDisplayDesktopResetWarning", resourceCulture);
            }
        }
        
        public static string StrDisplayHelpAlwaysOnTop {
            get {
                return ResourceManager.GetString("StrDisplayHelpAlwaysOnTop", resourceCulture);
            }
        }
        
        public static string StrDisplayHelpFileProvidedByPackageCreatorIfAvailable {
            get {
                return ResourceManager.GetString("StrDisplayHelpFileProvidedByPackageCreatorIfAvailable", resourceCulture);
            }
        }
        
        public static string StrDisplayHelpInSeparateProcess {
            get {
                return ResourceManager.GetString("StrDisplayHelpInSeparateProcess", resourceCulture);
            }
        }
        
        public static string StrDisplayIOLinesAs {
            get {
                return ResourceManager.GetString("StrDisplayIOLinesAs", resourceCulture);
            }
        }
        
        public static string StrDisplayNumbersInToolsInNeutralFormat {
            get {
                return ResourceManager.GetString("StrDisplayNumbersInToolsInNeutralFormat", resourceCulture);
            }
        }
        
        public static string StrDisplayOrder {
            get {
                return ResourceManager.GetString("StrDisplayOrder", resourceCulture);
            }
        }
        
        public static string StrDisplayPackageRelatedInformationAndProperties {
            get {
                return ResourceManager.GetString("StrDisplayPackageRelatedInformationAndProperties", resourceCulture);
            }
        }
        
        public static string StrDisplayProjectCheckStatusWindow {
            get {
                return ResourceManager.GetString("StrDisplayProjectCheckStatusWindow", resourceCulture);
            }
        }
        
        public static string StrDisplayTheLatestContents {
            get {
                return ResourceManager.GetString("StrDisplayTheLatestContents", resourceCulture);
            }
        }
        
        public static string StrDisplayTheLatestContentsAlways {
            get {
                return ResourceManager.GetString("StrDisplayTheLatestContentsAlways", resourceCulture);
            }
        }
        
        public static string StrDone {
            get {
                return ResourceManager.GetString("StrDone", resourceCulture);
            }
        }
        
        public static string StrDoNotCancel {
            get {
                return ResourceManager.GetString("StrDoNotCancel", resourceCulture);
            }
        }
        
        public static string StrDoNotDeleteType_ {
            get {
                return ResourceManager.GetString("StrDoNotDeleteType_", resourceCulture);
            }
        }
        
        public static string StrDoNotDisplayStatusWindowInFuture {
            get {
                return ResourceManager.GetString("StrDoNotDisplayStatusWindowInFuture", resourceCulture);
            }
        }
        
        public static string StrDoNotLoadThisProgram {
            get {
                return ResourceManager.GetString("StrDoNotLoadThisProgram", resourceCulture);
            }
        }
        
        public static string StrDoNotLoadThisProject {
            get {
                return ResourceManager.GetString("StrDoNotLoadThisProject", resourceCulture);
            }
        }
        
        public static string StrDoNotNotifyMeForThisUpdateVersion {
            get {
                return ResourceManager.GetString("StrDoNotNotifyMeForThisUpdateVersion", resourceCulture);
            }
        }
        
        public static string StrDoNotNotifyMyAboutThisUpdate {
            get {
                return ResourceManager.GetString("StrDoNotNotifyMyAboutThisUpdate", resourceCulture);
            }
        }
        
        public static string StrDoNotShowThisWindow {
            get {
                return ResourceManager.GetString("StrDoNotShowThisWindow", resourceCulture);
            }
        }
        
        public static string StrDoNotShowWarnMeAnymore {
            get {
                return ResourceManager.GetString("StrDoNotShowWarnMeAnymore", resourceCulture);
            }
        }
        
        public static string StrDoNotUpdate {
            get {
                return ResourceManager.GetString("StrDoNotUpdate", resourceCulture);
            }
        }
        
        public static string StrDoNotUpdatePackages {
            get {
                return ResourceManager.GetString("StrDoNotUpdatePackages", resourceCulture);
            }
        }
    }
}
