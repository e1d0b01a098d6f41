namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {

        public static string ErrLoadingSoftwareToControllerFailed {
            get {
                return ResourceManager.GetString("ErrLoadingSoftwareToControllerFailed", resourceCulture);
            }
        }

        public static string ErrLoadProjectErrorX {
            get {
                return ResourceManager.GetString("ErrLoadProjectErrorX", resourceCulture);
            }
        }

        public static string ErrLoadSystemSoftwareErrorX {
            get {
                return ResourceManager.GetString("ErrLoadSystemSoftwareErrorX", resourceCulture);
            }
        }

        public static string ErrLogFile {
            get {
                return ResourceManager.GetString("ErrLogFile", resourceCulture);
            }
        }

        public static string ErrMCObjectNotSeletced {
            get {
                return ResourceManager.GetString("ErrMCObjectNotSeletced", resourceCulture);
            }
        }

        public static string ErrMerge {
            get {
                return ResourceManager.GetString("ErrMerge", resourceCulture);
            }
        }

        public static string ErrModeTransitionFailed {
            get {
                return ResourceManager.GetString("ErrModeTransitionFailed", resourceCulture);
            }
        }

        public static string ErrMultipleRangesNotSupported {
            get {
                return ResourceManager.GetString("ErrMultipleRangesNotSupported", resourceCulture);
            }
        }

        public static string ErrNoBlockAllocatedAtIndex {
            get {
                return ResourceManager.GetString("ErrNoBlockAllocatedAtIndex", resourceCulture);
            }
        }

        public static string ErrNoConnection {
            get {
                return ResourceManager.GetString("ErrNoConnection", resourceCulture);
            }
        }

        public static string ErrNoFileSelected {
            get {
                return ResourceManager.GetString("ErrNoFileSelected", resourceCulture);
            }
        }

        public static string ErrNoMergeToolSelected {
            get {
                return ResourceManager.GetString("ErrNoMergeToolSelected", resourceCulture);
            }
        }

        public static string ErrNoneOrInvalidParams {
            get {
                return ResourceManager.GetString("ErrNoneOrInvalidParams", resourceCulture);
            }
        }

        public static string ErrNoSDCardPresent {
            get {
                return ResourceManager.GetString("ErrNoSDCardPresent", resourceCulture);
            }
        }

        public static string ErrOpenToolErrorX {
            get {
                return ResourceManager.GetString("ErrOpenToolErrorX", resourceCulture);
            }
        }

        public static string ErrOperationUserAbort {
            get {
                return ResourceManager.GetString("ErrOperationUserAbort", resourceCulture);
            }
        }

        public static string ErrParamBlockNotInitializedOrSupported {
            get {
                return ResourceManager.GetString("ErrParamBlockNotInitializedOrSupported", resourceCulture);
            }
        }

        public static string ErrPeriodicUpdateErrorX {
            get {
                return ResourceManager.GetString("ErrPeriodicUpdateErrorX", resourceCulture);
            }
        }

        public static string ErrPlugInCannotBeLoaded {
            get {
                return ResourceManager.GetString("ErrPlugInCannotBeLoaded", resourceCulture);
            }
        }

        public static string ErrProgramCannotRenameNotConnectedInToolMode {
            get {
                return ResourceManager.GetString("ErrProgramCannotRenameNotConnectedInToolMode", resourceCulture);
            }
        }

        public static string ErrProgramReadFromControllerFailed {
            get {
                return ResourceManager.GetString("ErrProgramReadFromControllerFailed", resourceCulture);
            }
        }

        public static string ErrProgramSaveErrorX {
            get {
                return ResourceManager.GetString("ErrProgramSaveErrorX", resourceCulture);
            }
        }

        public static string ErrProgramXSave {
            get {
                return ResourceManager.GetString("ErrProgramXSave", resourceCulture);
            }
        }

        public static string ErrProjectIsBeingUsedAlready {
            get {
                return ResourceManager.GetString("ErrProjectIsBeingUsedAlready", resourceCulture);
            }
        }

        public static string ErrReadingControllerParams {
            get {
                return ResourceManager.GetString("ErrReadingControllerParams", resourceCulture);
            }
        }

        public static string ErrReadMergedResult {
            get {
                return ResourceManager.GetString("ErrReadMergedResult", resourceCulture);
            }
        }

        public static string ErrReadProgramFromController {
            get {
                return ResourceManager.GetString("ErrReadProgramFromController", resourceCulture);
            }
        }

        public static string ErrRemoveBreakpointInXErrorY {
            get {
                return ResourceManager.GetString("ErrRemoveBreakpointInXErrorY", resourceCulture);
            }
        }

        public static string ErrRemoveProgramX {
            get {
                return ResourceManager.GetString("ErrRemoveProgramX", resourceCulture);
            }
        }

        public static string ErrRemovingProgramThatIsNotOnController {
            get {
                return ResourceManager.GetString("ErrRemovingProgramThatIsNotOnController", resourceCulture);
            }
        }

        public static string ErrResetBreakpointsInXErrorY {
            get {
                return ResourceManager.GetString("ErrResetBreakpointsInXErrorY", resourceCulture);
            }
        }

        public static string ErrResetLogFileX {
            get {
                return ResourceManager.GetString("ErrResetLogFileX", resourceCulture);
            }
        }

        public static string ErrRestoreLayoutErrorX {
            get {
                return ResourceManager.GetString("ErrRestoreLayoutErrorX", resourceCulture);
            }
        }

        public static string ErrRunMergeTool {
            get {
                return ResourceManager.GetString("ErrRunMergeTool", resourceCulture);
            }
        }

        public static string ErrSaveProject {
            get {
                return ResourceManager.GetString("ErrSaveProject", resourceCulture);
            }
        }

        public static string ErrSaveProjectErrorX {
            get {
                return ResourceManager.GetString("ErrSaveProjectErrorX", resourceCulture);
            }
        }

        public static string ErrSaveSolutionErrorX {
            get {
                return ResourceManager.GetString("ErrSaveSolutionErrorX", resourceCulture);
            }
        }

        public static string ErrSaveWorkHistory {
            get {
                return ResourceManager.GetString("ErrSaveWorkHistory", resourceCulture);
            }
        }

        public static string ErrSecurityCodeCanNotBeWhiteSpaces {
            get {
                return ResourceManager.GetString("ErrSecurityCodeCanNotBeWhiteSpaces", resourceCulture);
            }
        }

        public static string ErrSecurityCodeCanNotContainLF {
            get {
                return ResourceManager.GetString("ErrSecurityCodeCanNotContainLF", resourceCulture);
            }
        }

        public static string ErrSecurityCodeWhiteSpacesEnd {
            get {
                return ResourceManager.GetString("ErrSecurityCodeWhiteSpacesEnd", resourceCulture);
            }
        }

        public static string ErrSecurityCodeWhiteSpacesStart {
            get {
                return ResourceManager.GetString("ErrSecurityCodeWhiteSpacesStart", resourceCulture);
            }
        }

        public static string ErrSendCmdString {
            get {
                return ResourceManager.GetString("ErrSendCmdString", resourceCulture);
            }
        }

        public static string ErrSerializingContentX {
            get {
                return ResourceManager.GetString("ErrSerializingContentX", resourceCulture);
            }
        }

        public static string ErrSetBreakpointInXErrorY {
            get {
                return ResourceManager.GetString("ErrSetBreakpointInXErrorY", resourceCulture);
            }
        }

        public static string ErrSettingXMissing {
            get {
                return ResourceManager.GetString("ErrSettingXMissing", resourceCulture);
            }
        }

        public static string ErrSettingXWrong {
            get {
                return ResourceManager.GetString("ErrSettingXWrong", resourceCulture);
            }
        }

        public static string ErrSetValueX {
            get {
                return ResourceManager.GetString("ErrSetValueX", resourceCulture);
            }
        }

        public static string ErrSpecifiedFileIsNotAValidUpdateFile {
            get {
                return ResourceManager.GetString("ErrSpecifiedFileIsNotAValidUpdateFile", resourceCulture);
            }
        }

        public static string ErrStartPortReader {
            get {
                return ResourceManager.GetString("ErrStartPortReader", resourceCulture);
            }
        }

        public static string ErrStepRun {
            get {
                return ResourceManager.GetString("ErrStepRun", resourceCulture);
            }
        }

        public static string ErrStepRunXErrorY {
            get {
                return ResourceManager.GetString("ErrStepRunXErrorY", resourceCulture);
            }
        }

        public static string ErrStopXErrorY {
            get {
                return ResourceManager.GetString("ErrStopXErrorY", resourceCulture);
            }
        }

        public static string ErrStoreLayout {
            get {
                return ResourceManager.GetString("ErrStoreLayout", resourceCulture);
            }
        }

        public static string ErrToolHasNoController {
            get {
                return ResourceManager.GetString("ErrToolHasNoController", resourceCulture);
            }
        }

        public static string ErrToolNotConnectedToController {
            get {
                return ResourceManager.GetString("ErrToolNotConnectedToController", resourceCulture);
            }
        }

        public static string ErrToolParamRefreshWhenNoController {
            get {
                return ResourceManager.GetString("ErrToolParamRefreshWhenNoController", resourceCulture);
            }
        }

        public static string ErrUnableToChangeToX {
            get {
                return ResourceManager.GetString("ErrUnableToChangeToX", resourceCulture);
            }
        }

        public static string ErrUnexpectedMessageFormatX {
            get {
                return ResourceManager.GetString("ErrUnexpectedMessageFormatX", resourceCulture);
            }
        }

        public static string ErrUnexpectedValueXStringY {
            get {
                return ResourceManager.GetString("ErrUnexpectedValueXStringY", resourceCulture);
            }
        }

        public static string ErrUnexpectedXmlContent {
            get {
                return ResourceManager.GetString("ErrUnexpectedXmlContent", resourceCulture);
            }
        }

        public static string ErrUnknownFileType {
            get {
                return ResourceManager.GetString("ErrUnknownFileType", resourceCulture);
            }
        }

        public static string ErrUnknownProgListFormat {
            get {
                return ResourceManager.GetString("ErrUnknownProgListFormat", resourceCulture);
            }
        }

        public static string ErrUnknownProgListFormat_0 {
            get {
                return ResourceManager.GetString("ErrUnknownProgListFormat_0", resourceCulture);
            }
        }

        public static string ErrUnlockControllerMessage {
            get {
                return ResourceManager.GetString("ErrUnlockControllerMessage", resourceCulture);
            }
        }

        public static string ErrUnsupportedConnectionType {
            get {
                return ResourceManager.GetString("ErrUnsupportedConnectionType", resourceCulture);
            }
        }

        public static string ErrUpdateNotInstalled {
            get {
                return ResourceManager.GetString("ErrUpdateNotInstalled", resourceCulture);
            }
        }

        public static string ErrUploadProgram {
            get {
                return ResourceManager.GetString("ErrUploadProgram", resourceCulture);
            }
        }

        public static string ErrValueFetch {
            get {
                return ResourceManager.GetString("ErrValueFetch", resourceCulture);
            }
        }

        public static string ErrValueOutOfRange0_1 {
            get {
                return ResourceManager.GetString("ErrValueOutOfRange0_1", resourceCulture);
            }
        }

        public static string ErrVariableNameAliasMismatch {
            get {
                return ResourceManager.GetString("ErrVariableNameAliasMismatch", resourceCulture);
            }
        }

        public static string ErrWouldExceedMaximumDataCountOf0 {
            get {
                return ResourceManager.GetString("ErrWouldExceedMaximumDataCountOf0", resourceCulture);
            }
        }

        public static string ErrWriteDataToComm {
            get {
                return ResourceManager.GetString("ErrWriteDataToComm", resourceCulture);
            }
        }

        public static string ErrWriteFile {
            get {
                return ResourceManager.GetString("ErrWriteFile", resourceCulture);
            }
        }

        public static string ErrWriteFileXPermission {
            get {
                return ResourceManager.GetString("ErrWriteFileXPermission", resourceCulture);
            }
        }

        public static string ErrWriteProgramToController {
            get {
                return ResourceManager.GetString("ErrWriteProgramToController", resourceCulture);
            }
        }

        public static string ErrWrongConnectionTypeX {
            get {
                return ResourceManager.GetString("ErrWrongConnectionTypeX", resourceCulture);
            }
        }

        public static string ErrXmlAttribXNotFound {
            get {
                return ResourceManager.GetString("ErrXmlAttribXNotFound", resourceCulture);
            }
        }

        public static string ErrXmlAttribXUnexpectedValueY {
            get {
                return ResourceManager.GetString("ErrXmlAttribXUnexpectedValueY", resourceCulture);
            }
        }

        public static string ErrXmlBookmarkSerializationNode {
            get {
                return ResourceManager.GetString("ErrXmlBookmarkSerializationNode", resourceCulture);
            }
        }

        public static string ErrXmlInvalidAxisIndex {
            get {
                return ResourceManager.GetString("ErrXmlInvalidAxisIndex", resourceCulture);
            }
        }

        public static string ErrXmlInvalidControllerLocalPath {
            get {
                return ResourceManager.GetString("ErrXmlInvalidControllerLocalPath", resourceCulture);
            }
        }

        public static string ErrXmlInvalidControllerProductID {
            get {
                return ResourceManager.GetString("ErrXmlInvalidControllerProductID", resourceCulture);
            }
        }

        public static string ErrXmlInvalidDataFor {
            get {
                return ResourceManager.GetString("ErrXmlInvalidDataFor", resourceCulture);
            }
        }

        public static string ErrXmlInvalidProgramName {
            get {
                return ResourceManager.GetString("ErrXmlInvalidProgramName", resourceCulture);
            }
        }

        public static string ErrXmlInvalidProgramType {
            get {
                return ResourceManager.GetString("ErrXmlInvalidProgramType", resourceCulture);
            }
        }

        public static string ErrXmlNoConnectionSettings {
            get {
                return ResourceManager.GetString("ErrXmlNoConnectionSettings", resourceCulture);
            }
        }

        public static string ErrXNotFoundInContextY {
            get {
                return ResourceManager.GetString("ErrXNotFoundInContextY", resourceCulture);
            }
        }

        public static string Filter_0_1_Files {
            get {
                return ResourceManager.GetString("Filter_0_1_Files", resourceCulture);
            }
        }

        public static string FilterAllFiles {
            get {
                return ResourceManager.GetString("FilterAllFiles", resourceCulture);
            }
        }

        public static string FilterExecutableFiles {
            get {
                return ResourceManager.GetString("FilterExecutableFiles", resourceCulture);
            }
        }

        public static string FilterFeatureCodeFiles {
            get {
                return ResourceManager.GetString("FilterFeatureCodeFiles", resourceCulture);
            }
        }

        public static string FilterImageFiles {
            get {
                return ResourceManager.GetString("FilterImageFiles", resourceCulture);
            }
        }

        public static string FilterImportExportValues {
            get {
                return ResourceManager.GetString("FilterImportExportValues", resourceCulture);
            }
        }

        public static string FilterLogFiles {
            get {
                return ResourceManager.GetString("FilterLogFiles", resourceCulture);
            }
        }

        public static string FilterPluginFiles {
            get {
                return ResourceManager.GetString("FilterPluginFiles", resourceCulture);
            }
        }

        public static string FilterScriptFiles {
            get {
                return ResourceManager.GetString("FilterScriptFiles", resourceCulture);
            }
        }

        public static string FilterZIPArchiveFiles {
            get {
                return ResourceManager.GetString("FilterZIPArchiveFiles", resourceCulture);
            }
        }

        public static string FindReplaceLookIn {
            get {
                return ResourceManager.GetString("FindReplaceLookIn", resourceCulture);
            }
        }

        public static string FormatPowerUpEntry {
            get {
                return ResourceManager.GetString("FormatPowerUpEntry", resourceCulture);
            }
        }

        public static string FormatScriptEnded {
            get {
                return ResourceManager.GetString("FormatScriptEnded", resourceCulture);
            }
        }

        public static string FormatScriptRunningFile {
            get {
                return ResourceManager.GetString("FormatScriptRunningFile", resourceCulture);
            }
        }

        public static string FormatScriptStarted {
            get {
                return ResourceManager.GetString("FormatScriptStarted", resourceCulture);
            }
        }

        public static string FormatScriptTestFail {
            get {
                return ResourceManager.GetString("FormatScriptTestFail", resourceCulture);
            }
        }

        public static string FormatScriptTestPass {
            get {
                return ResourceManager.GetString("FormatScriptTestPass", resourceCulture);
            }
        }

        public static string FormatScriptTestSummary {
            get {
                return ResourceManager.GetString("FormatScriptTestSummary", resourceCulture);
            }
        }

        public static string FormatStep1 {
            get {
                return ResourceManager.GetString("FormatStep1", resourceCulture);
            }
        }

        public static string FormatStep2 {
            get {
                return ResourceManager.GetString("FormatStep2", resourceCulture);
            }
        }

        public static string FormatStep3 {
            get {
                return ResourceManager.GetString("FormatStep3", resourceCulture);
            }
        }

        public static string FormatStep4 {
            get {
                return ResourceManager.GetString("FormatStep4", resourceCulture);
            }
        }

        public static string FormatStep5 {
            get {
                return ResourceManager.GetString("FormatStep5", resourceCulture);
            }
        }

        public static string FormatStep6 {
            get {
                return ResourceManager.GetString("FormatStep6", resourceCulture);
            }
        }

        public static string FormatTwoFields {
            get {
                return ResourceManager.GetString("FormatTwoFields", resourceCulture);
            }
        }

        public static string FunctionalityConfigurationFunctionalities {
            get {
                return ResourceManager.GetString("FunctionalityConfigurationFunctionalities", resourceCulture);
            }
        }

        public static string FunctionalityConfigurationProfile {
            get {
                return ResourceManager.GetString("FunctionalityConfigurationProfile", resourceCulture);
            }
        }

        public static string FunctionalityConfigurationSaveAndRestart {
            get {
                return ResourceManager.GetString("FunctionalityConfigurationSaveAndRestart", resourceCulture);
            }
        }

        public static string FunctionalityConfigurationToolDescription {
            get {
                return ResourceManager.GetString("FunctionalityConfigurationToolDescription", resourceCulture);
            }
        }

        public static string FunctionalityConfigurationToolName {
            get {
                return ResourceManager.GetString("FunctionalityConfigurationToolName", resourceCulture);
            }
        }

        public static string gbStartupMode {
            get {
                return ResourceManager.GetString("gbStartupMode", resourceCulture);
            }
        }

        public static string mh_AboutMotionPerfectV_0___ {
            get {
                return ResourceManager.GetString("mh_AboutMotionPerfectV_0___", resourceCulture);
            }
        }

        public static string mh_CheckForUpdates {
            get {
                return ResourceManager.GetString("mh_CheckForUpdates", resourceCulture);
            }
        }

        public static string mh_ConnectInDirectMode {
            get {
                return ResourceManager.GetString("mh_ConnectInDirectMode", resourceCulture);
            }
        }

        public static string mh_Controller {
            get {
                return ResourceManager.GetString("mh_Controller", resourceCulture);
            }
        }

        public static string mh_Debug {
            get {
                return ResourceManager.GetString("mh_Debug", resourceCulture);
            }
        }

        public static string mh_DigitalIOStatus {
            get {
                return ResourceManager.GetString("mh_DigitalIOStatus", resourceCulture);
            }
        }

        public static string mh_Disconnect {
            get {
                return ResourceManager.GetString("mh_Disconnect", resourceCulture);
            }
        }

        public static string mh_Edit {
            get {
                return ResourceManager.GetString("mh_Edit", resourceCulture);
            }
        }

        public static string mh_Help {
            get {
                return ResourceManager.GetString("mh_Help", resourceCulture);
            }
        }

        public static string mh_JogAxes {
            get {
                return ResourceManager.GetString("mh_JogAxes", resourceCulture);
            }
        }

        public static string mh_Load___ {
            get {
                return ResourceManager.GetString("mh_Load___", resourceCulture);
            }
        }

        public static string mh_MotionPerfectV_0_Help {
            get {
                return ResourceManager.GetString("mh_MotionPerfectV_0_Help", resourceCulture);
            }
        }

        public static string mh_New___ {
            get {
                return ResourceManager.GetString("mh_New___", resourceCulture);
            }
        }

        public static string mh_SaveToDisk___ {
            get {
                return ResourceManager.GetString("mh_SaveToDisk___", resourceCulture);
            }
        }

        public static string mh_Search {
            get {
                return ResourceManager.GetString("mh_Search", resourceCulture);
            }
        }

        public static string mh_Tools {
            get {
                return ResourceManager.GetString("mh_Tools", resourceCulture);
            }
        }

        public static string mh_Window {
            get {
                return ResourceManager.GetString("mh_Window", resourceCulture);
            }
        }

        public static string mhAnalogueIOStatus {
            get {
                return ResourceManager.GetString("mhAnalogueIOStatus", resourceCulture);
            }
        }

        public static string mhAnyCharacterInTheSet {
            get {
                return ResourceManager.GetString("mhAnyCharacterInTheSet", resourceCulture);
            }
        }

        public static string mhAnyCharacterNotInTheSet {
            get {
                return ResourceManager.GetString("mhAnyCharacterNotInTheSet", resourceCulture);
            }
        }

        public static string mhAnySingleCharacter {
            get {
                return ResourceManager.GetString("mhAnySingleCharacter", resourceCulture);
            }
        }

        public static string mhAppExit {
            get {
                return ResourceManager.GetString("mhAppExit", resourceCulture);
            }
        }

        public static string mhAxesInfoInDetails___ {
            get {
                return ResourceManager.GetString("mhAxesInfoInDetails___", resourceCulture);
            }
        }

        public static string mhAxisParametersControl {
            get {
                return ResourceManager.GetString("mhAxisParametersControl", resourceCulture);
            }
        }

        public static string mhBackups {
            get {
                return ResourceManager.GetString("mhBackups", resourceCulture);
            }
        }

        public static string mhBeginningOfLine {
            get {
                return ResourceManager.GetString("mhBeginningOfLine", resourceCulture);
            }
        }

        public static string mhBeginningOfWord {
            get {
                return ResourceManager.GetString("mhBeginningOfWord", resourceCulture);
            }
        }

        public static string mhBreakpoints___ {
            get {
                return ResourceManager.GetString("mhBreakpoints___", resourceCulture);
            }
        }

        public static string mhBuildRun {
            get {
                return ResourceManager.GetString("mhBuildRun", resourceCulture);
            }
        }

        public static string mhCANIOStatus {
            get {
                return ResourceManager.GetString("mhCANIOStatus", resourceCulture);
            }
        }

        public static string mhClearOutputWindow {
            get {
                return ResourceManager.GetString("mhClearOutputWindow", resourceCulture);
            }
        }

        public static string mhCommunications {
            get {
                return ResourceManager.GetString("mhCommunications", resourceCulture);
            }
        }

        public static string mhCommunications___ {
            get {
                return ResourceManager.GetString("mhCommunications___", resourceCulture);
            }
        }

        public static string mhCompileAllRobotPrograms {
            get {
                return ResourceManager.GetString("mhCompileAllRobotPrograms", resourceCulture);
            }
        }

        public static string mhCompileCheckTool {
            get {
                return ResourceManager.GetString("mhCompileCheckTool", resourceCulture);
            }
        }

        public static string mhConnectIn_SyncMode {
            get {
                return ResourceManager.GetString("mhConnectIn_SyncMode", resourceCulture);
            }
        }

        public static string mhConnectIn_ToolMode {
            get {
                return ResourceManager.GetString("mhConnectIn_ToolMode", resourceCulture);
            }
        }

        public static string mhConnectionSettings {
            get {
                return ResourceManager.GetString("mhConnectionSettings", resourceCulture);
            }
        }

        public static string mhContactTechSupport {
            get {
                return ResourceManager.GetString("mhContactTechSupport", resourceCulture);
            }
        }

        public static string mhContentProfiles {
            get {
                return ResourceManager.GetString("mhContentProfiles", resourceCulture);
            }
        }

        public static string mhControllerDirectory {
            get {
                return ResourceManager.GetString("mhControllerDirectory", resourceCulture);
            }
        }

        public static string mhControllerEnableFeatures {
            get {
                return ResourceManager.GetString("mhControllerEnableFeatures", resourceCulture);
            }
        }

        public static string mhControllerLoadSystemSoftware {
            get {
                return ResourceManager.GetString("mhControllerLoadSystemSoftware", resourceCulture);
            }
        }

        public static string mhControllerMemCard {
            get {
                return ResourceManager.GetString("mhControllerMemCard", resourceCulture);
            }
        }

        public static string mhControllerProcesses {
            get {
                return ResourceManager.GetString("mhControllerProcesses", resourceCulture);
            }
        }

        public static string mhControllerProgramFPGA {
            get {
                return ResourceManager.GetString("mhControllerProgramFPGA", resourceCulture);
            }
        }

        public static string mhControllerRecoverFromEPROM {
            get {
                return ResourceManager.GetString("mhControllerRecoverFromEPROM", resourceCulture);
            }
        }

        public static string mhControllerReset {
            get {
                return ResourceManager.GetString("mhControllerReset", resourceCulture);
            }
        }

        public static string mhControllerTreeWindow {
            get {
                return ResourceManager.GetString("mhControllerTreeWindow", resourceCulture);
            }
        }

        public static string mhCreateBackup {
            get {
                return ResourceManager.GetString("mhCreateBackup", resourceCulture);
            }
        }

        public static string mhD_elete___ {
            get {
                return ResourceManager.GetString("mhD_elete___", resourceCulture);
            }
        }

        public static string mhDateAndTime {
            get {
                return ResourceManager.GetString("mhDateAndTime", resourceCulture);
            }
        }

        public static string mhDelete {
            get {
                return ResourceManager.GetString("mhDelete", resourceCulture);
            }
        }

        public static string mhDeleteAll___ {
            get {
                return ResourceManager.GetString("mhDeleteAll___", resourceCulture);
            }
        }

        public static string mhDeleteAllBackups {
            get {
                return ResourceManager.GetString("mhDeleteAllBackups", resourceCulture);
            }
        }

        public static string mhDeleteAllPrograms {
            get {
                return ResourceManager.GetString("mhDeleteAllPrograms", resourceCulture);
            }
        }

        public static string mhDeleteAllRobotPrograms {
            get {
                return ResourceManager.GetString("mhDeleteAllRobotPrograms", resourceCulture);
            }
        }

        public static string mhDeleteBackup {
            get {
                return ResourceManager.GetString("mhDeleteBackup", resourceCulture);
            }
        }

        public static string mhDeleteDirectory {
            get {
                return ResourceManager.GetString("mhDeleteDirectory", resourceCulture);
            }
        }

        public static string mhDeleteLine {
            get {
                return ResourceManager.GetString("mhDeleteLine", resourceCulture);
            }
        }

        public static string mhDeleteWatch {
            get {
                return ResourceManager.GetString("mhDeleteWatch", resourceCulture);
            }
        }

        public static string mhDeleteWord {
            get {
                return ResourceManager.GetString("mhDeleteWord", resourceCulture);
            }
        }

        public static string mhDiagnostics {
            get {
                return ResourceManager.GetString("mhDiagnostics", resourceCulture);
            }
        }

        public static string mhDownloadControllerContents {
            get {
                return ResourceManager.GetString("mhDownloadControllerContents", resourceCulture);
            }
        }

        public static string mhEdit {
            get {
                return ResourceManager.GetString("mhEdit", resourceCulture);
            }
        }

        public static string mhEditSettings___ {
            get {
                return ResourceManager.GetString("mhEditSettings___", resourceCulture);
            }
        }

        public static string mhEncryptProject {
            get {
                return ResourceManager.GetString("mhEncryptProject", resourceCulture);
            }
        }

        public static string mhEndOfLine {
            get {
                return ResourceManager.GetString("mhEndOfLine", resourceCulture);
            }
        }

        public static string mhEndOfWord {
            get {
                return ResourceManager.GetString("mhEndOfWord", resourceCulture);
            }
        }

        public static string mhEscapeSpecialCharacter {
            get {
                return ResourceManager.GetString("mhEscapeSpecialCharacter", resourceCulture);
            }
        }

        public static string mhExport {
            get {
                return ResourceManager.GetString("mhExport", resourceCulture);
            }
        }

        public static string mhExportValues___ {
            get {
                return ResourceManager.GetString("mhExportValues___", resourceCulture);
            }
        }

        public static string mhExportWindowLayout {
            get {
                return ResourceManager.GetString("mhExportWindowLayout", resourceCulture);
            }
        }

        public static string mhGenerate___ {
            get {
                return ResourceManager.GetString("mhGenerate___", resourceCulture);
            }
        }

        public static string mhImport___ {
            get {
                return ResourceManager.GetString("mhImport___", resourceCulture);
            }
        }

        public static string mhImportExportWindowLayout {
            get {
                return ResourceManager.GetString("mhImportExportWindowLayout", resourceCulture);
            }
        }

        public static string mhImportFileToProject__ {
            get {
                return ResourceManager.GetString("mhImportFileToProject__", resourceCulture);
            }
        }

        public static string mhImportValues___ {
            get {
                return ResourceManager.GetString("mhImportValues___", resourceCulture);
            }
        }

        public static string mhImportWindowLayout {
            get {
                return ResourceManager.GetString("mhImportWindowLayout", resourceCulture);
            }
        }

        public static string mhIntelligent_Drives {
            get {
                return ResourceManager.GetString("mhIntelligent_Drives", resourceCulture);
            }
        }

        public static string mhInterfaces {
            get {
                return ResourceManager.GetString("mhInterfaces", resourceCulture);
            }
        }

        public static string mhInterfacesDots {
            get {
                return ResourceManager.GetString("mhInterfacesDots", resourceCulture);
            }
        }

        public static string mhLineBreak {
            get {
                return ResourceManager.GetString("mhLineBreak", resourceCulture);
            }
        }

        public static string mhLoad___ {
            get {
                return ResourceManager.GetString("mhLoad___", resourceCulture);
            }
        }

        public static string mhLoadBackup {
            get {
                return ResourceManager.GetString("mhLoadBackup", resourceCulture);
            }
        }

        public static string mhLoadFile {
            get {
                return ResourceManager.GetString("mhLoadFile", resourceCulture);
            }
        }

        public static string mhLoadProject {
            get {
                return ResourceManager.GetString("mhLoadProject", resourceCulture);
            }
        }

        public static string mhLoadUserRobotProject {
            get {
                return ResourceManager.GetString("mhLoadUserRobotProject", resourceCulture);
            }
        }

        public static string mhLoadWindowLayout {
            get {
                return ResourceManager.GetString("mhLoadWindowLayout", resourceCulture);
            }
        }

        public static string mhLockController {
            get {
                return ResourceManager.GetString("mhLockController", resourceCulture);
            }
        }

        public static string mhLogging {
            get {
                return ResourceManager.GetString("mhLogging", resourceCulture);
            }
        }

        public static string mhLoggingOptions___ {
            get {
                return ResourceManager.GetString("mhLoggingOptions___", resourceCulture);
            }
        }

        public static string mhManage {
            get {
                return ResourceManager.GetString("mhManage", resourceCulture);
            }
        }

        public static string mhManageSimulators___ {
            get {
                return ResourceManager.GetString("mhManageSimulators___", resourceCulture);
            }
        }

        public static string mhModifySTARTUPProgram {
            get {
                return ResourceManager.GetString("mhModifySTARTUPProgram", resourceCulture);
            }
        }

        public static string mhMotionPerfect2ProjectPRJ {
            get {
                return ResourceManager.GetString("mhMotionPerfect2ProjectPRJ", resourceCulture);
            }
        }

        public static string mhMotionPerfect2ZIP {
            get {
                return ResourceManager.GetString("mhMotionPerfect2ZIP", resourceCulture);
            }
        }

        public static string mhMPErrorReport {
            get {
                return ResourceManager.GetString("mhMPErrorReport", resourceCulture);
            }
        }

        public static string mhNew___ {
            get {
                return ResourceManager.GetString("mhNew___", resourceCulture);
            }
        }
    }
}
