namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {

        public static string mhNewDirectory {
            get {
                return ResourceManager.GetString("mhNewDirectory", resourceCulture);
            }
        }
        
        public static string mhNewLayout {
            get {
                return ResourceManager.GetString("mhNewLayout", resourceCulture);
            }
        }
        
        public static string mhOneOrMore {
            get {
                return ResourceManager.GetString("mhOneOrMore", resourceCulture);
            }
        }
        
        public static string mhOpenPackageManager {
            get {
                return ResourceManager.GetString("mhOpenPackageManager", resourceCulture);
            }
        }
        
        public static string mhOpenProjectFolderInExplorer {
            get {
                return ResourceManager.GetString("mhOpenProjectFolderInExplorer", resourceCulture);
            }
        }
        
        public static string mhOpenRobotTreeWindow {
            get {
                return ResourceManager.GetString("mhOpenRobotTreeWindow", resourceCulture);
            }
        }
        
        public static string mhOpenTemplatesManager {
            get {
                return ResourceManager.GetString("mhOpenTemplatesManager", resourceCulture);
            }
        }
        
        public static string mhOptions___ {
            get {
                return ResourceManager.GetString("mhOptions___", resourceCulture);
            }
        }
        
        public static string mhOr {
            get {
                return ResourceManager.GetString("mhOr", resourceCulture);
            }
        }
        
        public static string mhOutputWindow {
            get {
                return ResourceManager.GetString("mhOutputWindow", resourceCulture);
            }
        }
        
        public static string mhPro_gram {
            get {
                return ResourceManager.GetString("mhPro_gram", resourceCulture);
            }
        }
        
        public static string mhProject {
            get {
                return ResourceManager.GetString("mhProject", resourceCulture);
            }
        }
        
        public static string mhProjectChange {
            get {
                return ResourceManager.GetString("mhProjectChange", resourceCulture);
            }
        }
        
        public static string mhProjectCheck {
            get {
                return ResourceManager.GetString("mhProjectCheck", resourceCulture);
            }
        }
        
        public static string mhProjectClose {
            get {
                return ResourceManager.GetString("mhProjectClose", resourceCulture);
            }
        }
        
        public static string mhProjectControllerAdd {
            get {
                return ResourceManager.GetString("mhProjectControllerAdd", resourceCulture);
            }
        }
        
        public static string mhProjectControllerRemove {
            get {
                return ResourceManager.GetString("mhProjectControllerRemove", resourceCulture);
            }
        }
        
        public static string mhProjectCreateFromController {
            get {
                return ResourceManager.GetString("mhProjectCreateFromController", resourceCulture);
            }
        }
        
        public static string mhProjectLoad {
            get {
                return ResourceManager.GetString("mhProjectLoad", resourceCulture);
            }
        }
        
        public static string mhProjectNew {
            get {
                return ResourceManager.GetString("mhProjectNew", resourceCulture);
            }
        }
        
        public static string mhProjectNewFromTemplate {
            get {
                return ResourceManager.GetString("mhProjectNewFromTemplate", resourceCulture);
            }
        }
        
        public static string mhProjectRecent {
            get {
                return ResourceManager.GetString("mhProjectRecent", resourceCulture);
            }
        }
        
        public static string mhProjectSave {
            get {
                return ResourceManager.GetString("mhProjectSave", resourceCulture);
            }
        }
        
        public static string mhProjectSaveAs {
            get {
                return ResourceManager.GetString("mhProjectSaveAs", resourceCulture);
            }
        }
        
        public static string mhProjectSaveAsTemplate {
            get {
                return ResourceManager.GetString("mhProjectSaveAsTemplate", resourceCulture);
            }
        }
        
        public static string mhProjectTreeWindow {
            get {
                return ResourceManager.GetString("mhProjectTreeWindow", resourceCulture);
            }
        }
        
        public static string mhReformat {
            get {
                return ResourceManager.GetString("mhReformat", resourceCulture);
            }
        }
        
        public static string mhRename___ {
            get {
                return ResourceManager.GetString("mhRename___", resourceCulture);
            }
        }
        
        public static string mhRenameAxis___ {
            get {
                return ResourceManager.GetString("mhRenameAxis___", resourceCulture);
            }
        }
        
        public static string mhRenameUserRobotProject {
            get {
                return ResourceManager.GetString("mhRenameUserRobotProject", resourceCulture);
            }
        }
        
        public static string mhReportProblem {
            get {
                return ResourceManager.GetString("mhReportProblem", resourceCulture);
            }
        }
        
        public static string mhResetWindowLayout {
            get {
                return ResourceManager.GetString("mhResetWindowLayout", resourceCulture);
            }
        }
        
        public static string mhRevertToBackup {
            get {
                return ResourceManager.GetString("mhRevertToBackup", resourceCulture);
            }
        }
        
        public static string mhRobotTreeWindow {
            get {
                return ResourceManager.GetString("mhRobotTreeWindow", resourceCulture);
            }
        }
        
        public static string mhRunAUTORUNPrograms {
            get {
                return ResourceManager.GetString("mhRunAUTORUNPrograms", resourceCulture);
            }
        }
        
        public static string mhSaveAsAndLoad {
            get {
                return ResourceManager.GetString("mhSaveAsAndLoad", resourceCulture);
            }
        }
        
        public static string mhSaveFile {
            get {
                return ResourceManager.GetString("mhSaveFile", resourceCulture);
            }
        }
        
        public static string mhSaveProject {
            get {
                return ResourceManager.GetString("mhSaveProject", resourceCulture);
            }
        }
        
        public static string mhSaveUserRobotProject {
            get {
                return ResourceManager.GetString("mhSaveUserRobotProject", resourceCulture);
            }
        }
        
        public static string mhScript {
            get {
                return ResourceManager.GetString("mhScript", resourceCulture);
            }
        }
        
        public static string mhSelect_All {
            get {
                return ResourceManager.GetString("mhSelect_All", resourceCulture);
            }
        }
        
        public static string mhSelect_None {
            get {
                return ResourceManager.GetString("mhSelect_None", resourceCulture);
            }
        }
        
        public static string mhSetOEMEncryptionKey {
            get {
                return ResourceManager.GetString("mhSetOEMEncryptionKey", resourceCulture);
            }
        }
        
        public static string mhSetUserEncryptionKey {
            get {
                return ResourceManager.GetString("mhSetUserEncryptionKey", resourceCulture);
            }
        }
        
        public static string mhShowHideAxes___ {
            get {
                return ResourceManager.GetString("mhShowHideAxes___", resourceCulture);
            }
        }
        
        public static string mhShowRecentWork___ {
            get {
                return ResourceManager.GetString("mhShowRecentWork___", resourceCulture);
            }
        }
        
        public static string mhSoftwareFactoryReset {
            get {
                return ResourceManager.GetString("mhSoftwareFactoryReset", resourceCulture);
            }
        }
        
        public static string mhSolutionManager {
            get {
                return ResourceManager.GetString("mhSolutionManager", resourceCulture);
            }
        }
        
        public static string mhStatusBar {
            get {
                return ResourceManager.GetString("mhStatusBar", resourceCulture);
            }
        }
        
        public static string mhStep {
            get {
                return ResourceManager.GetString("mhStep", resourceCulture);
            }
        }
        
        public static string mhStop {
            get {
                return ResourceManager.GetString("mhStop", resourceCulture);
            }
        }
        
        public static string mhTagExpression {
            get {
                return ResourceManager.GetString("mhTagExpression", resourceCulture);
            }
        }
        
        public static string mhTemplates {
            get {
                return ResourceManager.GetString("mhTemplates", resourceCulture);
            }
        }
        
        public static string mhTerminal {
            get {
                return ResourceManager.GetString("mhTerminal", resourceCulture);
            }
        }
        
        public static string mhTicksDisplay {
            get {
                return ResourceManager.GetString("mhTicksDisplay", resourceCulture);
            }
        }
        
        public static string mhToggleBreakpoint {
            get {
                return ResourceManager.GetString("mhToggleBreakpoint", resourceCulture);
            }
        }
        
        public static string mhToolbar {
            get {
                return ResourceManager.GetString("mhToolbar", resourceCulture);
            }
        }
        
        public static string mhToolbox {
            get {
                return ResourceManager.GetString("mhToolbox", resourceCulture);
            }
        }
        
        public static string mhJalvador_BASICHelp {
            get {
                return ResourceManager.GetString("mhJalvador_BASICHelp", resourceCulture);
            }
        }
        
        public static string mhMinoLin {
            get {
                return ResourceManager.GetString("mhMinoLin", resourceCulture);
            }
        }
        
        public static string mhUnlockController {
            get {
                return ResourceManager.GetString("mhUnlockController", resourceCulture);
            }
        }
        
        public static string mhUpdateValues {
            get {
                return ResourceManager.GetString("mhUpdateValues", resourceCulture);
            }
        }
        
        public static string mhWatchVariables {
            get {
                return ResourceManager.GetString("mhWatchVariables", resourceCulture);
            }
        }
        
        public static string mhZeroOrMore {
            get {
                return ResourceManager.GetString("mhZeroOrMore", resourceCulture);
            }
        }

        public static string Msg_0_JogSetOnAxis_1_ {
            get {
                return ResourceManager.GetString("Msg_0_JogSetOnAxis_1_", resourceCulture);
            }
        }
        
        public static string Msg_0_ZeroLengthEncryptedProgramsAreGoingToBeDeleted {
            get {
                return ResourceManager.GetString("Msg_0_ZeroLengthEncryptedProgramsAreGoingToBeDeleted", resourceCulture);
            }
        }
        
        public static string MsgAlwaysDisplayThisMessageWhenLoadingProject {
            get {
                return ResourceManager.GetString("MsgAlwaysDisplayThisMessageWhenLoadingProject", resourceCulture);
            }
        }
        
        public static string MsgAutorunProcessSetting___ {
            get {
                return ResourceManager.GetString("MsgAutorunProcessSetting___", resourceCulture);
            }
        }
        
        public static string MsgCannotSetThisInputByFiringAnOutput {
            get {
                return ResourceManager.GetString("MsgCannotSetThisInputByFiringAnOutput", resourceCulture);
            }
        }
        
        public static string MsgChangingConnectionState {
            get {
                return ResourceManager.GetString("MsgChangingConnectionState", resourceCulture);
            }
        }
        
        public static string MsgCheckingEnabledFeatures {
            get {
                return ResourceManager.GetString("MsgCheckingEnabledFeatures", resourceCulture);
            }
        }
        
        public static string MsgCheckingIfMemoryCardIsInserted {
            get {
                return ResourceManager.GetString("MsgCheckingIfMemoryCardIsInserted", resourceCulture);
            }
        }
        
        public static string MsgCheckingPrograms {
            get {
                return ResourceManager.GetString("MsgCheckingPrograms", resourceCulture);
            }
        }
        
        public static string MsgCheckUncheckMultipleItems___ {
            get {
                return ResourceManager.GetString("MsgCheckUncheckMultipleItems___", resourceCulture);
            }
        }
        
        public static string MsgChooseAProcessForAProgramToAutorun {
            get {
                return ResourceManager.GetString("MsgChooseAProcessForAProgramToAutorun", resourceCulture);
            }
        }
        
        public static string MsgChooseTheItemsToBeSetBy_0____ {
            get {
                return ResourceManager.GetString("MsgChooseTheItemsToBeSetBy_0____", resourceCulture);
            }
        }
        
        public static string MsgCloseProject {
            get {
                return ResourceManager.GetString("MsgCloseProject", resourceCulture);
            }
        }
        
        public static string MsgCommsFailed {
            get {
                return ResourceManager.GetString("MsgCommsFailed", resourceCulture);
            }
        }
        
        public static string MsgComponentIsNotCreatorOfHibernationContent {
            get {
                return ResourceManager.GetString("MsgComponentIsNotCreatorOfHibernationContent", resourceCulture);
            }
        }
        
        public static string MsgComponentIsNotProjectEncryptorTask {
            get {
                return ResourceManager.GetString("MsgComponentIsNotProjectEncryptorTask", resourceCulture);
            }
        }
        
        public static string MsgComponentIsNotProjectItemDescriptor {
            get {
                return ResourceManager.GetString("MsgComponentIsNotProjectItemDescriptor", resourceCulture);
            }
        }
        
        public static string MsgComponentIsNotProjectItemEncryptor {
            get {
                return ResourceManager.GetString("MsgComponentIsNotProjectItemEncryptor", resourceCulture);
            }
        }
        
        public static string MsgComponentIsNotWatchToolFactory {
            get {
                return ResourceManager.GetString("MsgComponentIsNotWatchToolFactory", resourceCulture);
            }
        }
        
        public static string MsgComponentNotRegistered {
            get {
                return ResourceManager.GetString("MsgComponentNotRegistered", resourceCulture);
            }
        }
        
        public static string MsgConnectedToX {
            get {
                return ResourceManager.GetString("MsgConnectedToX", resourceCulture);
            }
        }
        
        public static string MsgConnectingTo {
            get {
                return ResourceManager.GetString("MsgConnectingTo", resourceCulture);
            }
        }
        
        public static string MsgConnectingToEthernetPort {
            get {
                return ResourceManager.GetString("MsgConnectingToEthernetPort", resourceCulture);
            }
        }
        
        public static string MsgController {
            get {
                return ResourceManager.GetString("MsgController", resourceCulture);
            }
        }
        
        public static string MsgControllerIsLocked {
            get {
                return ResourceManager.GetString("MsgControllerIsLocked", resourceCulture);
            }
        }
        
        public static string MsgControllerMadeChangesToXPrograms {
            get {
                return ResourceManager.GetString("MsgControllerMadeChangesToXPrograms", resourceCulture);
            }
        }
        
        public static string MsgControllerX {
            get {
                return ResourceManager.GetString("MsgControllerX", resourceCulture);
            }
        }
        
        public static string MsgCopyingProgramX {
            get {
                return ResourceManager.GetString("MsgCopyingProgramX", resourceCulture);
            }
        }
        
        public static string MsgCreateNewProject {
            get {
                return ResourceManager.GetString("MsgCreateNewProject", resourceCulture);
            }
        }
        
        public static string MsgCreateProjectFromController {
            get {
                return ResourceManager.GetString("MsgCreateProjectFromController", resourceCulture);
            }
        }
        
        public static string MsgCreatingProgramX {
            get {
                return ResourceManager.GetString("MsgCreatingProgramX", resourceCulture);
            }
        }
        
        public static string MsgDemandAccelerationIs0 {
            get {
                return ResourceManager.GetString("MsgDemandAccelerationIs0", resourceCulture);
            }
        }
        
        public static string MsgDemandDecelerationIs0 {
            get {
                return ResourceManager.GetString("MsgDemandDecelerationIs0", resourceCulture);
            }
        }
        
        public static string MsgDirectConnection {
            get {
                return ResourceManager.GetString("MsgDirectConnection", resourceCulture);
            }
        }
        
        public static string MsgDisableChannelMode {
            get {
                return ResourceManager.GetString("MsgDisableChannelMode", resourceCulture);
            }
        }
        
        public static string MsgDisconnectedFromX {
            get {
                return ResourceManager.GetString("MsgDisconnectedFromX", resourceCulture);
            }
        }
        
        public static string MsgDisconnectiongFromX {
            get {
                return ResourceManager.GetString("MsgDisconnectiongFromX", resourceCulture);
            }
        }
        
        public static string MsgDisplayControllerTypeChangeWarning {
            get {
                return ResourceManager.GetString("MsgDisplayControllerTypeChangeWarning", resourceCulture);
            }
        }
        
        public static string MsgDlgTokenToVariable {
            get {
                return ResourceManager.GetString("MsgDlgTokenToVariable", resourceCulture);
            }
        }
        
        public static string MsgDlgVariableToToken {
            get {
                return ResourceManager.GetString("MsgDlgVariableToToken", resourceCulture);
            }
        }
        
        public static string MsgDone1 {
            get {
                return ResourceManager.GetString("MsgDone1", resourceCulture);
            }
        }
        
        public static string MsgDontShowThisMessageAgain {
            get {
                return ResourceManager.GetString("MsgDontShowThisMessageAgain", resourceCulture);
            }
        }
        
        public static string MsgDownloadingFromController {
            get {
                return ResourceManager.GetString("MsgDownloadingFromController", resourceCulture);
            }
        }
        
        public static string MsgDoYouWishToStoreTheSoftware {
            get {
                return ResourceManager.GetString("MsgDoYouWishToStoreTheSoftware", resourceCulture);
            }
        }
        
        public static string MsgDrivesAreNotEnabled {
            get {
                return ResourceManager.GetString("MsgDrivesAreNotEnabled", resourceCulture);
            }
        }
        
        public static string MsgEnableChannelMode {
            get {
                return ResourceManager.GetString("MsgEnableChannelMode", resourceCulture);
            }
        }
        
        public static string MsgEncryptedContext {
            get {
                return ResourceManager.GetString("MsgEncryptedContext", resourceCulture);
            }
        }
        
        public static string MsgEndOfDocPassed {
            get {
                return ResourceManager.GetString("MsgEndOfDocPassed", resourceCulture);
            }
        }
        
        public static string MsgEnterNameForNewLayout {
            get {
                return ResourceManager.GetString("MsgEnterNameForNewLayout", resourceCulture);
            }
        }
        
        public static string MsgEnterTableEntryIndicesAndOrRanges___ {
            get {
                return ResourceManager.GetString("MsgEnterTableEntryIndicesAndOrRanges___", resourceCulture);
            }
        }
        
        public static string MsgEnterVRIndicesAndOrRanges {
            get {
                return ResourceManager.GetString("MsgEnterVRIndicesAndOrRanges", resourceCulture);
            }
        }
        
        public static string MsgErrorSetting_0_JogOnAxis_1_2_ {
            get {
                return ResourceManager.GetString("MsgErrorSetting_0_JogOnAxis_1_2_", resourceCulture);
            }
        }
        
        public static string MsgExecutableFiles {
            get {
                return ResourceManager.GetString("MsgExecutableFiles", resourceCulture);
            }
        }
        
        public static string MsgExpectedInstallerOfMainWindowUI {
            get {
                return ResourceManager.GetString("MsgExpectedInstallerOfMainWindowUI", resourceCulture);
            }
        }
        
        public static string MsgExternalMergeToolLaunched {
            get {
                return ResourceManager.GetString("MsgExternalMergeToolLaunched", resourceCulture);
            }
        }
        
        public static string MsgFailedToDetectInputIsInverted_0_ {
            get {
                return ResourceManager.GetString("MsgFailedToDetectInputIsInverted_0_", resourceCulture);
            }
        }
        
        public static string MsgFailedToMakeAutorunTheFollowingProgram {
            get {
                return ResourceManager.GetString("MsgFailedToMakeAutorunTheFollowingProgram", resourceCulture);
            }
        }
        
        public static string MsgFailedToReadValueOfOutput_0 {
            get {
                return ResourceManager.GetString("MsgFailedToReadValueOfOutput_0", resourceCulture);
            }
        }
        
        public static string MsgFailedToReconnect {
            get {
                return ResourceManager.GetString("MsgFailedToReconnect", resourceCulture);
            }
        }
        
        public static string MsgFailedToSetFWD_JOGOutput_0_ForAxis_1_ {
            get {
                return ResourceManager.GetString("MsgFailedToSetFWD_JOGOutput_0_ForAxis_1_", resourceCulture);
            }
        }
        
        public static string MsgFailedToSetREV_JOGOutput_0_ForAxis_1_ {
            get {
                return ResourceManager.GetString("MsgFailedToSetREV_JOGOutput_0_ForAxis_1_", resourceCulture);
            }
        }
        
        public static string MsgFeature_0_ {
            get {
                return ResourceManager.GetString("MsgFeature_0_", resourceCulture);
            }
        }
        
        public static string MsgFeaturesShownGreyedOut {
            get {
                return ResourceManager.GetString("MsgFeaturesShownGreyedOut", resourceCulture);
            }
        }
        
        public static string MsgFetchingTOKENTABLE {
            get {
                return ResourceManager.GetString("MsgFetchingTOKENTABLE", resourceCulture);
            }
        }
        
        public static string MsgFileError {
            get {
                return ResourceManager.GetString("MsgFileError", resourceCulture);
            }
        }
        
        public static string MsgFileErrorNoPrefix {
            get {
                return ResourceManager.GetString("MsgFileErrorNoPrefix", resourceCulture);
            }
        }
        
        public static string MsgFileErrorNoPrefixForController {
            get {
                return ResourceManager.GetString("MsgFileErrorNoPrefixForController", resourceCulture);
            }
        }
        
        public static string MsgFileErrorWrongPrefix {
            get {
                return ResourceManager.GetString("MsgFileErrorWrongPrefix", resourceCulture);
            }
        }
        
        public static string MsgFinalWarning {
            get {
                return ResourceManager.GetString("MsgFinalWarning", resourceCulture);
            }
        }
        
        public static string MsgFolderCannotBeCreated {
            get {
                return ResourceManager.GetString("MsgFolderCannotBeCreated", resourceCulture);
            }
        }
        
        public static string MsgForwardInputIsNotBiDirectional {
            get {
                return ResourceManager.GetString("MsgForwardInputIsNotBiDirectional", resourceCulture);
            }
        }
        
        public static string MsgForwardInputOutOfRange {
            get {
                return ResourceManager.GetString("MsgForwardInputOutOfRange", resourceCulture);
            }
        }
        
        public static string MsgHibernationContentCreatorNotRegistered {
            get {
                return ResourceManager.GetString("MsgHibernationContentCreatorNotRegistered", resourceCulture);
            }
        }
        
        public static string MsgIncorrectValueForATYPEReceivedForAxis_0_ {
            get {
                return ResourceManager.GetString("MsgIncorrectValueForATYPEReceivedForAxis_0_", resourceCulture);
            }
        }
        
        public static string MsgIncorrectValueForREV_JOGReceivedForAxis_0_ {
            get {
                return ResourceManager.GetString("MsgIncorrectValueForREV_JOGReceivedForAxis_0_", resourceCulture);
            }
        }
        
        public static string MsgInitializingDirectory {
            get {
                return ResourceManager.GetString("MsgInitializingDirectory", resourceCulture);
            }
        }
        
        public static string MsgInitialWarning {
            get {
                return ResourceManager.GetString("MsgInitialWarning", resourceCulture);
            }
        }
        
        public static string MsgInvalidInContext {
            get {
                return ResourceManager.GetString("MsgInvalidInContext", resourceCulture);
            }
        }
        
        public static string MsgInvalidValue {
            get {
                return ResourceManager.GetString("MsgInvalidValue", resourceCulture);
            }
        }
        
        public static string MsgInvalidValueOfFPGA_VERSIONReturnedByTheController_0_ {
            get {
                return ResourceManager.GetString("MsgInvalidValueOfFPGA_VERSIONReturnedByTheController_0_", resourceCulture);
            }
        }
        
        public static string MsgIPSettingsConflictInX {
            get {
                return ResourceManager.GetString("MsgIPSettingsConflictInX", resourceCulture);
            }
        }
        
        public static string MsgIPSubnetMismatchDetails {
            get {
                return ResourceManager.GetString("MsgIPSubnetMismatchDetails", resourceCulture);
            }
        }
        
        public static string MsgJogSpeedMustBeNonNegativeValue {
            get {
                return ResourceManager.GetString("MsgJogSpeedMustBeNonNegativeValue", resourceCulture);
            }
        }
        
        public static string MsgLoadingSystemSoftware {
            get {
                return ResourceManager.GetString("MsgLoadingSystemSoftware", resourceCulture);
            }
        }
        
        public static string MsgLoadItAnyway {
            get {
                return ResourceManager.GetString("MsgLoadItAnyway", resourceCulture);
            }
        }
        
        public static string MsgLocation {
            get {
                return ResourceManager.GetString("MsgLocation", resourceCulture);
            }
        }
        
        public static string MsgLOCKError {
            get {
                return ResourceManager.GetString("MsgLOCKError", resourceCulture);
            }
        }
        
        public static string MsgLogFiles {
            get {
                return ResourceManager.GetString("MsgLogFiles", resourceCulture);
            }
        }
        
        public static string MsgMainWindowUIInstallerNotRegistered {
            get {
                return ResourceManager.GetString("MsgMainWindowUIInstallerNotRegistered", resourceCulture);
            }
        }
        
        public static string MsgManagingFeature_0_ {
            get {
                return ResourceManager.GetString("MsgManagingFeature_0_", resourceCulture);
            }
        }
        
        public static string MsgMemoryCard {
            get {
                return ResourceManager.GetString("MsgMemoryCard", resourceCulture);
            }
        }
        
        public static string MsgMemoryCardBlind {
            get {
                return ResourceManager.GetString("MsgMemoryCardBlind", resourceCulture);
            }
        }
        
        public static string MsgMissingFolder {
            get {
                return ResourceManager.GetString("MsgMissingFolder", resourceCulture);
            }
        }
        
        public static string MsgMoveInProgress {
            get {
                return ResourceManager.GetString("MsgMoveInProgress", resourceCulture);
            }
        }
        
        public static string MsgMPErrorReport {
            get {
                return ResourceManager.GetString("MsgMPErrorReport", resourceCulture);
            }
        }
        
        public static string MsgMPv2ProjectFiles {
            get {
                return ResourceManager.GetString("MsgMPv2ProjectFiles", resourceCulture);
            }
        }
        
        public static string MsgMPv34ProjectFiles {
            get {
                return ResourceManager.GetString("MsgMPv34ProjectFiles", resourceCulture);
            }
        }
        
        public static string MsgMPv34SolutionFiles {
            get {
                return ResourceManager.GetString("MsgMPv34SolutionFiles", resourceCulture);
            }
        }
        
        public static string MsgNameXIndexY {
            get {
                return ResourceManager.GetString("MsgNameXIndexY", resourceCulture);
            }
        }
        
        public static string MsgNoPort {
            get {
                return ResourceManager.GetString("MsgNoPort", resourceCulture);
            }
        }
        
        public static string MsgNoProjectLoaded___ {
            get {
                return ResourceManager.GetString("MsgNoProjectLoaded___", resourceCulture);
            }
        }
        
        public static string MsgNotAvailableInDirectMode {
            get {
                return ResourceManager.GetString("MsgNotAvailableInDirectMode", resourceCulture);
            }
        }
        
        public static string MsgOpenProject {
            get {
                return ResourceManager.GetString("MsgOpenProject", resourceCulture);
            }
        }
        
        public static string MsgPerformanceWarning {
            get {
                return ResourceManager.GetString("MsgPerformanceWarning", resourceCulture);
            }
        }
        
        public static string MsgPowerCycleAndReconnect {
            get {
                return ResourceManager.GetString("MsgPowerCycleAndReconnect", resourceCulture);
            }
        }
        
        public static string MsgProgramsAreNotSynchronized___ {
            get {
                return ResourceManager.GetString("MsgProgramsAreNotSynchronized___", resourceCulture);
            }
        }
        
        public static string MsgProgramsDeleteWarning {
            get {
                return ResourceManager.GetString("MsgProgramsDeleteWarning", resourceCulture);
            }
        }
        
        public static string MsgProgramsXDoNotMuchAfterTransfer {
            get {
                return ResourceManager.GetString("MsgProgramsXDoNotMuchAfterTransfer", resourceCulture);
            }
        }
        
        public static string MsgProgramSynchronization {
            get {
                return ResourceManager.GetString("MsgProgramSynchronization", resourceCulture);
            }
        }
        
        public static string MsgProjectEncryptionTaskNotRegistered {
            get {
                return ResourceManager.GetString("MsgProjectEncryptionTaskNotRegistered", resourceCulture);
            }
        }
        
        public static string MsgProjectHasBeenCreatedFromController {
            get {
                return ResourceManager.GetString("MsgProjectHasBeenCreatedFromController", resourceCulture);
            }
        }
        
        public static string MsgProjectItemDescriptorNotRegistered {
            get {
                return ResourceManager.GetString("MsgProjectItemDescriptorNotRegistered", resourceCulture);
            }
        }
        
        public static string MsgProjectItemEncryptorNotRegistered {
            get {
                return ResourceManager.GetString("MsgProjectItemEncryptorNotRegistered", resourceCulture);
            }
        }
        
        public static string MsgProjectX {
            get {
                return ResourceManager.GetString("MsgProjectX", resourceCulture);
            }
        }
        
        public static string MsgReady {
            get {
                return ResourceManager.GetString("MsgReady", resourceCulture);
            }
        }
        
        public static string MsgReconnectingToController {
            get {
                return ResourceManager.GetString("MsgReconnectingToController", resourceCulture);
            }
        }
        
        public static string MsgRemoveController {
            get {
                return ResourceManager.GetString("MsgRemoveController", resourceCulture);
            }
        }
        
        public static string MsgRemovingAllPrograms {
            get {
                return ResourceManager.GetString("MsgRemovingAllPrograms", resourceCulture);
            }
        }
        
        public static string MsgRemovingAllRobotPrograms {
            get {
                return ResourceManager.GetString("MsgRemovingAllRobotPrograms", resourceCulture);
            }
        }
        
        public static string MsgRemovingProgramX {
            get {
                return ResourceManager.GetString("MsgRemovingProgramX", resourceCulture);
            }
        }
        
        public static string MsgRenamingProgramXtoY {
            get {
                return ResourceManager.GetString("MsgRenamingProgramXtoY", resourceCulture);
            }
        }
        
        public static string MsgReplaceText {
            get {
                return ResourceManager.GetString("MsgReplaceText", resourceCulture);
            }
        }
        
        public static string MsgResetSettingsToDefaults {
            get {
                return ResourceManager.GetString("MsgResetSettingsToDefaults", resourceCulture);
            }
        }
        
        public static string MsgResolveProgramName {
            get {
                return ResourceManager.GetString("MsgResolveProgramName", resourceCulture);
            }
        }
        
        public static string MsgResolveProgramNameAndType {
            get {
                return ResourceManager.GetString("MsgResolveProgramNameAndType", resourceCulture);
            }
        }
        
        public static string MsgReverseInputIsNotBiDirectional {
            get {
                return ResourceManager.GetString("MsgReverseInputIsNotBiDirectional", resourceCulture);
            }
        }
        
        public static string MsgReverseInputOutOfRange {
            get {
                return ResourceManager.GetString("MsgReverseInputOutOfRange", resourceCulture);
            }
        }
        
        public static string MsgReviseAndResolveDiffs {
            get {
                return ResourceManager.GetString("MsgReviseAndResolveDiffs", resourceCulture);
            }
        }
        
        public static string MsgSaveProject {
            get {
                return ResourceManager.GetString("MsgSaveProject", resourceCulture);
            }
        }
        
        public static string MsgSearchStringNotFound {
            get {
                return ResourceManager.GetString("MsgSearchStringNotFound", resourceCulture);
            }
        }
        
        public static string MsgSelectedItemIsMissing {
            get {
                return ResourceManager.GetString("MsgSelectedItemIsMissing", resourceCulture);
            }
        }
        
        public static string MsgSettingPowerUpSettingsForX {
            get {
                return ResourceManager.GetString("MsgSettingPowerUpSettingsForX", resourceCulture);
            }
        }
        
        public static string MsgSettingProjectKey {
            get {
                return ResourceManager.GetString("MsgSettingProjectKey", resourceCulture);
            }
        }
        
        public static string MsgSettingSecurityCode {
            get {
                return ResourceManager.GetString("MsgSettingSecurityCode", resourceCulture);
            }
        }
        
        public static string MsgStopProgramsAndMovement___ {
            get {
                return ResourceManager.GetString("MsgStopProgramsAndMovement___", resourceCulture);
            }
        }
        
        public static string MsgStoreCancellationWarning {
            get {
                return ResourceManager.GetString("MsgStoreCancellationWarning", resourceCulture);
            }
        }
        
        public static string MsgStoringInEPROM___ {
            get {
                return ResourceManager.GetString("MsgStoringInEPROM___", resourceCulture);
            }
        }
        
        public static string MsgStoringSystemSoftware {
            get {
                return ResourceManager.GetString("MsgStoringSystemSoftware", resourceCulture);
            }
        }
        
        public static string MsgSynchronizingBreakpoinsForX {
            get {
                return ResourceManager.GetString("MsgSynchronizingBreakpoinsForX", resourceCulture);
            }
        }
        
        public static string MsgSynchronizingPrograms {
            get {
                return ResourceManager.GetString("MsgSynchronizingPrograms", resourceCulture);
            }
        }
        
        public static string MsgTheControllerIsLocked___ {
            get {
                return ResourceManager.GetString("MsgTheControllerIsLocked___", resourceCulture);
            }
        }
        
        public static string MsgTheFollowingProgramsWillBeSetToAutorunAtPowerUp {
            get {
                return ResourceManager.GetString("MsgTheFollowingProgramsWillBeSetToAutorunAtPowerUp", resourceCulture);
            }
        }
    }
}
