namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string TitleTicksDisplay {
            get {
                return ResourceManager.GetString("TitleTicksDisplay", resourceCulture);
            }
        }
        
        public static string TitleToolbox {
            get {
                return ResourceManager.GetString("TitleToolbox", resourceCulture);
            }
        }
        
        public static string TitleUnlockController {
            get {
                return ResourceManager.GetString("TitleUnlockController", resourceCulture);
            }
        }
        
        public static string TitleUnsupportedFiles {
            get {
                return ResourceManager.GetString("TitleUnsupportedFiles", resourceCulture);
            }
        }
        
        public static string TitleUnsupportedItemFound {
            get {
                return ResourceManager.GetString("TitleUnsupportedItemFound", resourceCulture);
            }
        }
        
        public static string TitleUpdateAvailable {
            get {
                return ResourceManager.GetString("TitleUpdateAvailable", resourceCulture);
            }
        }
        
        public static string TitleValidationKeysType {
            get {
                return ResourceManager.GetString("TitleValidationKeysType", resourceCulture);
            }
        }
        
        public static string TitleWatchVariables {
            get {
                return ResourceManager.GetString("TitleWatchVariables", resourceCulture);
            }
        }
        
        public static string TitleWatchVariables_0_ {
            get {
                return ResourceManager.GetString("TitleWatchVariables_0_", resourceCulture);
            }
        }
        
        public static string TooltipSplitLongLinesInLogFile_ {
            get {
                return ResourceManager.GetString("TooltipSplitLongLinesInLogFile_", resourceCulture);
            }
        }
        
        public static string ttAddRemoveButtons {
            get {
                return ResourceManager.GetString("ttAddRemoveButtons", resourceCulture);
            }
        }
        
        public static string ttAddSelectedFilesToControllerProject {
            get {
                return ResourceManager.GetString("ttAddSelectedFilesToControllerProject", resourceCulture);
            }
        }
        
        public static string ttAdjustDateAndTimeOnController {
            get {
                return ResourceManager.GetString("ttAdjustDateAndTimeOnController", resourceCulture);
            }
        }
        
        public static string ttAnalogueIOStatus {
            get {
                return ResourceManager.GetString("ttAnalogueIOStatus", resourceCulture);
            }
        }
        
        public static string ttApplyToController {
            get {
                return ResourceManager.GetString("ttApplyToController", resourceCulture);
            }
        }
        
        public static string ttAppProblemContentLink {
            get {
                return ResourceManager.GetString("ttAppProblemContentLink", resourceCulture);
            }
        }
        
        public static string ttArchiveSelectedBackups {
            get {
                return ResourceManager.GetString("ttArchiveSelectedBackups", resourceCulture);
            }
        }
        
        public static string ttAskForConfirmationToReformatTheWholeProgram {
            get {
                return ResourceManager.GetString("ttAskForConfirmationToReformatTheWholeProgram", resourceCulture);
            }
        }
        
        public static string ttAutoFormatOnEnter {
            get {
                return ResourceManager.GetString("ttAutoFormatOnEnter", resourceCulture);
            }
        }
        
        public static string ttAutoFormatProgramText {
            get {
                return ResourceManager.GetString("ttAutoFormatProgramText", resourceCulture);
            }
        }
        
        public static string ttAutoSuggest {
            get {
                return ResourceManager.GetString("ttAutoSuggest", resourceCulture);
            }
        }
        
        public static string ttAutoTabInOnEnter {
            get {
                return ResourceManager.GetString("ttAutoTabInOnEnter", resourceCulture);
            }
        }
        
        public static string ttAxisParametersControl {
            get {
                return ResourceManager.GetString("ttAxisParametersControl", resourceCulture);
            }
        }
        
        public static string ttBreakpoints {
            get {
                return ResourceManager.GetString("ttBreakpoints", resourceCulture);
            }
        }
        
        public static string ttChangeTheCodeFile {
            get {
                return ResourceManager.GetString("ttChangeTheCodeFile", resourceCulture);
            }
        }
        
        public static string ttCheckToExportToSTARTUP {
            get {
                return ResourceManager.GetString("ttCheckToExportToSTARTUP", resourceCulture);
            }
        }
        
        public static string ttCheckUncheckTypesToSearchIn {
            get {
                return ResourceManager.GetString("ttCheckUncheckTypesToSearchIn", resourceCulture);
            }
        }
        
        public static string ttCleansAnyPreviouslyCachedStaticData___ {
            get {
                return ResourceManager.GetString("ttCleansAnyPreviouslyCachedStaticData___", resourceCulture);
            }
        }
        
        public static string ttClearAllBookmarksInThisFile {
            get {
                return ResourceManager.GetString("ttClearAllBookmarksInThisFile", resourceCulture);
            }
        }
        
        public static string ttClearAxisStatusError {
            get {
                return ResourceManager.GetString("ttClearAxisStatusError", resourceCulture);
            }
        }
        
        public static string ttClearDown {
            get {
                return ResourceManager.GetString("ttClearDown", resourceCulture);
            }
        }
        
        public static string ttClearUp {
            get {
                return ResourceManager.GetString("ttClearUp", resourceCulture);
            }
        }
        
        public static string ttClickForLogOptions {
            get {
                return ResourceManager.GetString("ttClickForLogOptions", resourceCulture);
            }
        }
        
        public static string ttClickForProjectOptions {
            get {
                return ResourceManager.GetString("ttClickForProjectOptions", resourceCulture);
            }
        }
        
        public static string ttClickToChangeConnectionSettings {
            get {
                return ResourceManager.GetString("ttClickToChangeConnectionSettings", resourceCulture);
            }
        }
        
        public static string ttClickToConnect {
            get {
                return ResourceManager.GetString("ttClickToConnect", resourceCulture);
            }
        }
        
        public static string ttClickToEditAxesParameters {
            get {
                return ResourceManager.GetString("ttClickToEditAxesParameters", resourceCulture);
            }
        }
        
        public static string ttClickToEditParameters {
            get {
                return ResourceManager.GetString("ttClickToEditParameters", resourceCulture);
            }
        }
        
        public static string ttClickToLoad {
            get {
                return ResourceManager.GetString("ttClickToLoad", resourceCulture);
            }
        }
        
        public static string ttClickToLoadExistingOrCreateANewProject {
            get {
                return ResourceManager.GetString("ttClickToLoadExistingOrCreateANewProject", resourceCulture);
            }
        }
        
        public static string ttClickToManageSimulators {
            get {
                return ResourceManager.GetString("ttClickToManageSimulators", resourceCulture);
            }
        }
        
        public static string ttClickToReEnumerateInterfaces {
            get {
                return ResourceManager.GetString("ttClickToReEnumerateInterfaces", resourceCulture);
            }
        }
        
        public static string ttClickToSelectAxes {
            get {
                return ResourceManager.GetString("ttClickToSelectAxes", resourceCulture);
            }
        }
        
        public static string ttClickToUnlockTheController {
            get {
                return ResourceManager.GetString("ttClickToUnlockTheController", resourceCulture);
            }
        }
        
        public static string ttCommandTemplate {
            get {
                return ResourceManager.GetString("ttCommandTemplate", resourceCulture);
            }
        }
        
        public static string ttCommentSelection {
            get {
                return ResourceManager.GetString("ttCommentSelection", resourceCulture);
            }
        }
        
        public static string ttCompile {
            get {
                return ResourceManager.GetString("ttCompile", resourceCulture);
            }
        }
        
        public static string ttConfigDigitalIOLineStatus {
            get {
                return ResourceManager.GetString("ttConfigDigitalIOLineStatus", resourceCulture);
            }
        }
        
        public static string ttConnectToController {
            get {
                return ResourceManager.GetString("ttConnectToController", resourceCulture);
            }
        }
        
        public static string ttConnectToControllerInDirectMode {
            get {
                return ResourceManager.GetString("ttConnectToControllerInDirectMode", resourceCulture);
            }
        }
        
        public static string ttConnectToControllerInSyncMode {
            get {
                return ResourceManager.GetString("ttConnectToControllerInSyncMode", resourceCulture);
            }
        }
        
        public static string ttConnectToControllerInToolMode {
            get {
                return ResourceManager.GetString("ttConnectToControllerInToolMode", resourceCulture);
            }
        }
        
        public static string ttContentProfiles {
            get {
                return ResourceManager.GetString("ttContentProfiles", resourceCulture);
            }
        }
        
        public static string ttContextSensitiveHelpSystemWillDisplayTranslated___ {
            get {
                return ResourceManager.GetString("ttContextSensitiveHelpSystemWillDisplayTranslated___", resourceCulture);
            }
        }
        
        public static string ttContinueExecution {
            get {
                return ResourceManager.GetString("ttContinueExecution", resourceCulture);
            }
        }
        
        public static string ttCopyAllToController {
            get {
                return ResourceManager.GetString("ttCopyAllToController", resourceCulture);
            }
        }
        
        public static string ttCopyAllToProject {
            get {
                return ResourceManager.GetString("ttCopyAllToProject", resourceCulture);
            }
        }
        
        public static string ttCopyToClipboard {
            get {
                return ResourceManager.GetString("ttCopyToClipboard", resourceCulture);
            }
        }
        
        public static string ttCopyToController {
            get {
                return ResourceManager.GetString("ttCopyToController", resourceCulture);
            }
        }
        
        public static string ttCopyToProject {
            get {
                return ResourceManager.GetString("ttCopyToProject", resourceCulture);
            }
        }
        
        public static string ttCountOfTemporaryItems___ {
            get {
                return ResourceManager.GetString("ttCountOfTemporaryItems___", resourceCulture);
            }
        }
        
        public static string ttCountOfTheNormalProjectItems___ {
            get {
                return ResourceManager.GetString("ttCountOfTheNormalProjectItems___", resourceCulture);
            }
        }
        
        public static string ttCountOfTheSpecialOrHiddenProjectItems___ {
            get {
                return ResourceManager.GetString("ttCountOfTheSpecialOrHiddenProjectItems___", resourceCulture);
            }
        }
        
        public static string ttCountOfUnknownOrUnsupportedItems___ {
            get {
                return ResourceManager.GetString("ttCountOfUnknownOrUnsupportedItems___", resourceCulture);
            }
        }
        
        public static string ttCreateANewDirectory {
            get {
                return ResourceManager.GetString("ttCreateANewDirectory", resourceCulture);
            }
        }
        
        public static string ttCreateNewCodeFile {
            get {
                return ResourceManager.GetString("ttCreateNewCodeFile", resourceCulture);
            }
        }
        
        public static string ttCreateNewProject {
            get {
                return ResourceManager.GetString("ttCreateNewProject", resourceCulture);
            }
        }
        
        public static string ttCurrentAxesNamesAndIODescriptionsWillBeIncluded___ {
            get {
                return ResourceManager.GetString("ttCurrentAxesNamesAndIODescriptionsWillBeIncluded___", resourceCulture);
            }
        }
        
        public static string ttCursorDown {
            get {
                return ResourceManager.GetString("ttCursorDown", resourceCulture);
            }
        }
        
        public static string ttCursorLeft {
            get {
                return ResourceManager.GetString("ttCursorLeft", resourceCulture);
            }
        }
        
        public static string ttCursorRight {
            get {
                return ResourceManager.GetString("ttCursorRight", resourceCulture);
            }
        }
        
        public static string ttCursorUp {
            get {
                return ResourceManager.GetString("ttCursorUp", resourceCulture);
            }
        }
        
        public static string ttDeleteAllBAckups {
            get {
                return ResourceManager.GetString("ttDeleteAllBAckups", resourceCulture);
            }
        }
        
        public static string ttDeleteItem {
            get {
                return ResourceManager.GetString("ttDeleteItem", resourceCulture);
            }
        }
        
        public static string ttDeleteOlderBackups {
            get {
                return ResourceManager.GetString("ttDeleteOlderBackups", resourceCulture);
            }
        }
        
        public static string ttDeleteSelectedBackups {
            get {
                return ResourceManager.GetString("ttDeleteSelectedBackups", resourceCulture);
            }
        }
        
        public static string ttDeleteSelectedDirectory {
            get {
                return ResourceManager.GetString("ttDeleteSelectedDirectory", resourceCulture);
            }
        }
        
        public static string ttDeleteSelectedFilesFromCard {
            get {
                return ResourceManager.GetString("ttDeleteSelectedFilesFromCard", resourceCulture);
            }
        }
        
        public static string ttDigitalIOStatus {
            get {
                return ResourceManager.GetString("ttDigitalIOStatus", resourceCulture);
            }
        }
        
        public static string ttDirectMode {
            get {
                return ResourceManager.GetString("ttDirectMode", resourceCulture);
            }
        }
        
        public static string ttDisableDrives {
            get {
                return ResourceManager.GetString("ttDisableDrives", resourceCulture);
            }
        }
        
        public static string ttDisconnected {
            get {
                return ResourceManager.GetString("ttDisconnected", resourceCulture);
            }
        }
        
        public static string ttDisconnectFromController {
            get {
                return ResourceManager.GetString("ttDisconnectFromController", resourceCulture);
            }
        }
        
        public static string ttDisplayAllBreakpoints {
            get {
                return ResourceManager.GetString("ttDisplayAllBreakpoints", resourceCulture);
            }
        }
        
        public static string ttDisplayMotionPerfectv_0_Options {
            get {
                return ResourceManager.GetString("ttDisplayMotionPerfectv_0_Options", resourceCulture);
            }
        }
        
        public static string ttDisplayOrderIsUsedToSortPackages {
            get {
                return ResourceManager.GetString("ttDisplayOrderIsUsedToSortPackages", resourceCulture);
            }
        }
        
        public static string ttDisplayOrderIsUsedToSortTemplates {
            get {
                return ResourceManager.GetString("ttDisplayOrderIsUsedToSortTemplates", resourceCulture);
            }
        }
        
        public static string ttDisplaySystemError {
            get {
                return ResourceManager.GetString("ttDisplaySystemError", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToAddNewProgram {
            get {
                return ResourceManager.GetString("ttDoubleClickToAddNewProgram", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToEdit {
            get {
                return ResourceManager.GetString("ttDoubleClickToEdit", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenCANIOTool {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenCANIOTool", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenTableValuesViewer {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenTableValuesViewer", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenVRValuesViewer {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenVRValuesViewer", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToOpenWatchVariablesValuesViewer {
            get {
                return ResourceManager.GetString("ttDoubleClickToOpenWatchVariablesValuesViewer", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToRenameTheAxis {
            get {
                return ResourceManager.GetString("ttDoubleClickToRenameTheAxis", resourceCulture);
            }
        }
        
        public static string ttDoubleClickToSelectAxesToBeDisplayedInControllerSTree {
            get {
                return ResourceManager.GetString("ttDoubleClickToSelectAxesToBeDisplayedInControllerSTree", resourceCulture);
            }
        }
        
        public static string ttEnableDisableSelected {
            get {
                return ResourceManager.GetString("ttEnableDisableSelected", resourceCulture);
            }
        }
        
        public static string ttEnableDrives {
            get {
                return ResourceManager.GetString("ttEnableDrives", resourceCulture);
            }
        }
        
        public static string ttEnableMultipleKeyEncryption {
            get {
                return ResourceManager.GetString("ttEnableMultipleKeyEncryption", resourceCulture);
            }
        }
        
        public static string ttEnableProjectBrowse {
            get {
                return ResourceManager.GetString("ttEnableProjectBrowse", resourceCulture);
            }
        }
        
        public static string ttEnableSnippets {
            get {
                return ResourceManager.GetString("ttEnableSnippets", resourceCulture);
            }
        }
        
        public static string ttEnableTextMatching {
            get {
                return ResourceManager.GetString("ttEnableTextMatching", resourceCulture);
            }
        }
        
        public static string ttExportAxesParametersSettings {
            get {
                return ResourceManager.GetString("ttExportAxesParametersSettings", resourceCulture);
            }
        }
        
        public static string ttFind {
            get {
                return ResourceManager.GetString("ttFind", resourceCulture);
            }
        }
        
        public static string ttFindAndReplace {
            get {
                return ResourceManager.GetString("ttFindAndReplace", resourceCulture);
            }
        }
        
        public static string ttFindInProject {
            get {
                return ResourceManager.GetString("ttFindInProject", resourceCulture);
            }
        }
        
        public static string ttFlashStatusActive {
            get {
                return ResourceManager.GetString("ttFlashStatusActive", resourceCulture);
            }
        }
        
        public static string ttFlashStatusNotActive {
            get {
                return ResourceManager.GetString("ttFlashStatusNotActive", resourceCulture);
            }
        }
        
        public static string ttFormatSDCard {
            get {
                return ResourceManager.GetString("ttFormatSDCard", resourceCulture);
            }
        }
        
        public static string ttFormatSimulatorLocation {
            get {
                return ResourceManager.GetString("ttFormatSimulatorLocation", resourceCulture);
            }
        }
        
        public static string ttFormatWhiteSpacesOnDemand {
            get {
                return ResourceManager.GetString("ttFormatWhiteSpacesOnDemand", resourceCulture);
            }
        }
        
        public static string ttGoTo {
            get {
                return ResourceManager.GetString("ttGoTo", resourceCulture);
            }
        }
        
        public static string ttGoToDefinition_0_in_1_ {
            get {
                return ResourceManager.GetString("ttGoToDefinition_0_in_1_", resourceCulture);
            }
        }
        
        public static string ttGoToLabel {
            get {
                return ResourceManager.GetString("ttGoToLabel", resourceCulture);
            }
        }
        
        public static string ttGoToLabelLine_0_at_1_ {
            get {
                return ResourceManager.GetString("ttGoToLabelLine_0_at_1_", resourceCulture);
            }
        }
        
        public static string ttGoToSourceCode {
            get {
                return ResourceManager.GetString("ttGoToSourceCode", resourceCulture);
            }
        }
        
        public static string ttGoToStepLine {
            get {
                return ResourceManager.GetString("ttGoToStepLine", resourceCulture);
            }
        }
        
        public static string ttHelpWindowsAreDisplayedAlwaysOnTopOfApplicationWindow_ {
            get {
                return ResourceManager.GetString("ttHelpWindowsAreDisplayedAlwaysOnTopOfApplicationWindow_", resourceCulture);
            }
        }
        
        public static string ttHelpWindowsAreDisplayedInSeparateProcess__ {
            get {
                return ResourceManager.GetString("ttHelpWindowsAreDisplayedInSeparateProcess__", resourceCulture);
            }
        }
        
        public static string ttHideThisNotification {
            get {
                return ResourceManager.GetString("ttHideThisNotification", resourceCulture);
            }
        }
        
        public static string ttHighlightExecutionLine {
            get {
                return ResourceManager.GetString("ttHighlightExecutionLine", resourceCulture);
            }
        }
        
        public static string ttImportAxesParametersSettings {
            get {
                return ResourceManager.GetString("ttImportAxesParametersSettings", resourceCulture);
            }
        }
        
        public static string ttImportsCodesFromAuxiliaryFile {
            get {
                return ResourceManager.GetString("ttImportsCodesFromAuxiliaryFile", resourceCulture);
            }
        }
        
        public static string ttIncompatiblePlugin {
            get {
                return ResourceManager.GetString("ttIncompatiblePlugin", resourceCulture);
            }
        }
        
        public static string ttIntelligentDrivesConfiguration {
            get {
                return ResourceManager.GetString("ttIntelligentDrivesConfiguration", resourceCulture);
            }
        }
        
        public static string ttJogAxes {
            get {
                return ResourceManager.GetString("ttJogAxes", resourceCulture);
            }
        }
        
        public static string ttJumpBackToPreviousLocation {
            get {
                return ResourceManager.GetString("ttJumpBackToPreviousLocation", resourceCulture);
            }
        }
        
        public static string ttJumpBackToPreviousLocationAtFile_0_Line_1_ {
            get {
                return ResourceManager.GetString("ttJumpBackToPreviousLocationAtFile_0_Line_1_", resourceCulture);
            }
        }
        
        public static string ttJumpBackToPreviousLocationAtLine_0_ {
            get {
                return ResourceManager.GetString("ttJumpBackToPreviousLocationAtLine_0_", resourceCulture);
            }
        }
        
        public static string ttKeywordAssist {
            get {
                return ResourceManager.GetString("ttKeywordAssist", resourceCulture);
            }
        }
        
        public static string ttLoadPreviouslyStoredValuesOfTheSettings {
            get {
                return ResourceManager.GetString("ttLoadPreviouslyStoredValuesOfTheSettings", resourceCulture);
            }
        }
        
        public static string ttLoadProjectFromCardToController {
            get {
                return ResourceManager.GetString("ttLoadProjectFromCardToController", resourceCulture);
            }
        }
        
        public static string ttLongVariableNameWarnings {
            get {
                return ResourceManager.GetString("ttLongVariableNameWarnings", resourceCulture);
            }
        }
        
        public static string ttManageMultipleConnections {
            get {
                return ResourceManager.GetString("ttManageMultipleConnections", resourceCulture);
            }
        }
        
        public static string ttMatchScope {
            get {
                return ResourceManager.GetString("ttMatchScope", resourceCulture);
            }
        }
        
        public static string ttMaximumAllowedNumberOfItems___ {
            get {
                return ResourceManager.GetString("ttMaximumAllowedNumberOfItems___", resourceCulture);
            }
        }
        
        public static string ttMotionPerfectv_0_Help {
            get {
                return ResourceManager.GetString("ttMotionPerfectv_0_Help", resourceCulture);
            }
        }
        
        public static string ttMoveTheCaretToTheNextBookmark {
            get {
                return ResourceManager.GetString("ttMoveTheCaretToTheNextBookmark", resourceCulture);
            }
        }
        
        public static string ttMoveTheCaretToThePreviousBookmark {
            get {
                return ResourceManager.GetString("ttMoveTheCaretToThePreviousBookmark", resourceCulture);
            }
        }
        
        public static string ttOnGotoLableDescription {
            get {
                return ResourceManager.GetString("ttOnGotoLableDescription", resourceCulture);
            }
        }
        
        public static string ttOpenAProject {
            get {
                return ResourceManager.GetString("ttOpenAProject", resourceCulture);
            }
        }
        
        public static string ttOpenATerminalWindow {
            get {
                return ResourceManager.GetString("ttOpenATerminalWindow", resourceCulture);
            }
        }
        
        public static string ttOpenATerminalWindowOnChannel0 {
            get {
                return ResourceManager.GetString("ttOpenATerminalWindowOnChannel0", resourceCulture);
            }
        }
        
        public static string ttOpenForEdit {
            get {
                return ResourceManager.GetString("ttOpenForEdit", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel0 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel0", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel5 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel5", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel6 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel6", resourceCulture);
            }
        }
        
        public static string ttOpenTerminalToChannel7 {
            get {
                return ResourceManager.GetString("ttOpenTerminalToChannel7", resourceCulture);
            }
        }
        
        public static string ttOpenToolbox_ {
            get {
                return ResourceManager.GetString("ttOpenToolbox_", resourceCulture);
            }
        }
        
        public static string ttOpenUpdatesWindow {
            get {
                return ResourceManager.GetString("ttOpenUpdatesWindow", resourceCulture);
            }
        }
        
        public static string ttOpenWatch1 {
            get {
                return ResourceManager.GetString("ttOpenWatch1", resourceCulture);
            }
        }
        
        public static string ttOpenWatch2 {
            get {
                return ResourceManager.GetString("ttOpenWatch2", resourceCulture);
            }
        }
        
        public static string ttOpenWatch3 {
            get {
                return ResourceManager.GetString("ttOpenWatch3", resourceCulture);
            }
        }
        
        public static string ttOpenWatch4 {
            get {
                return ResourceManager.GetString("ttOpenWatch4", resourceCulture);
            }
        }
        
        public static string ttParameterAssist {
            get {
                return ResourceManager.GetString("ttParameterAssist", resourceCulture);
            }
        }
        
        public static string ttPasteFromClipboard {
            get {
                return ResourceManager.GetString("ttPasteFromClipboard", resourceCulture);
            }
        }
        
        public static string ttPasteText {
            get {
                return ResourceManager.GetString("ttPasteText", resourceCulture);
            }
        }
        
        public static string ttPauseStep {
            get {
                return ResourceManager.GetString("ttPauseStep", resourceCulture);
            }
        }
        
        public static string ttPlugin_0_v_1_WillBeInstalled {
            get {
                return ResourceManager.GetString("ttPlugin_0_v_1_WillBeInstalled", resourceCulture);
            }
        }
        
        public static string ttPlugin_0_v_1_WillBeRemoved {
            get {
                return ResourceManager.GetString("ttPlugin_0_v_1_WillBeRemoved", resourceCulture);
            }
        }
        
        public static string ttPlugin_0_v_1_WillBeUpdatedWith_2 {
            get {
                return ResourceManager.GetString("ttPlugin_0_v_1_WillBeUpdatedWith_2", resourceCulture);
            }
        }
        
        public static string ttPluginIsLoaded {
            get {
                return ResourceManager.GetString("ttPluginIsLoaded", resourceCulture);
            }
        }
        
        public static string ttPluginNotLoaded {
            get {
                return ResourceManager.GetString("ttPluginNotLoaded", resourceCulture);
            }
        }
        
        public static string ttPrint {
            get {
                return ResourceManager.GetString("ttPrint", resourceCulture);
            }
        }
        
        public static string ttProgramIsEncrypted {
            get {
                return ResourceManager.GetString("ttProgramIsEncrypted", resourceCulture);
            }
        }
        
        public static string ttProtectedTableIndexes {
            get {
                return ResourceManager.GetString("ttProtectedTableIndexes", resourceCulture);
            }
        }
        
        public static string ttRangeIsOK {
            get {
                return ResourceManager.GetString("ttRangeIsOK", resourceCulture);
            }
        }
        
        public static string ttRefresh {
            get {
                return ResourceManager.GetString("ttRefresh", resourceCulture);
            }
        }
        
        public static string ttRegularExpressionHelper {
            get {
                return ResourceManager.GetString("ttRegularExpressionHelper", resourceCulture);
            }
        }
        
        public static string ttReleaseForcedOutputs {
            get {
                return ResourceManager.GetString("ttReleaseForcedOutputs", resourceCulture);
            }
        }
        
        public static string ttRemoveAllBreakpoints {
            get {
                return ResourceManager.GetString("ttRemoveAllBreakpoints", resourceCulture);
            }
        }
        
        public static string ttRemoveSelected {
            get {
                return ResourceManager.GetString("ttRemoveSelected", resourceCulture);
            }
        }
        
        public static string ttRemoveSimulator {
            get {
                return ResourceManager.GetString("ttRemoveSimulator", resourceCulture);
            }
        }
        
        public static string ttRemoveTheProgram {
            get {
                return ResourceManager.GetString("ttRemoveTheProgram", resourceCulture);
            }
        }
        
        public static string ttResetControllerNeeded {
            get {
                return ResourceManager.GetString("ttResetControllerNeeded", resourceCulture);
            }
        }
        
        public static string ttResolveDifferences {
            get {
                return ResourceManager.GetString("ttResolveDifferences", resourceCulture);
            }
        }
        
        public static string ttResolveUploadDifferences {
            get {
                return ResourceManager.GetString("ttResolveUploadDifferences", resourceCulture);
            }
        }
        
        public static string ttResolveUploadDifferencesFromController {
            get {
                return ResourceManager.GetString("ttResolveUploadDifferencesFromController", resourceCulture);
            }
        }
        
        public static string ttRestoreApplicationDefaultSettings {
            get {
                return ResourceManager.GetString("ttRestoreApplicationDefaultSettings", resourceCulture);
            }
        }
        
        public static string ttRevertOriginalValues {
            get {
                return ResourceManager.GetString("ttRevertOriginalValues", resourceCulture);
            }
        }
        
        public static string ttRevertToDefaultCodeFile {
            get {
                return ResourceManager.GetString("ttRevertToDefaultCodeFile", resourceCulture);
            }
        }
        
        public static string ttRun {
            get {
                return ResourceManager.GetString("ttRun", resourceCulture);
            }
        }
        
        public static string ttRunProgram {
            get {
                return ResourceManager.GetString("ttRunProgram", resourceCulture);
            }
        }
        
        public static string ttSaveProgramsFromControllerToCard {
            get {
                return ResourceManager.GetString("ttSaveProgramsFromControllerToCard", resourceCulture);
            }
        }
        
        public static string ttSaveProjectFromControllerToCard {
            get {
                return ResourceManager.GetString("ttSaveProjectFromControllerToCard", resourceCulture);
            }
        }
        
        public static string ttSaveTheProject {
            get {
                return ResourceManager.GetString("ttSaveTheProject", resourceCulture);
            }
        }
        
        public static string ttSelectAllAutomaticallyGeneratedBackupsInTheList {
            get {
                return ResourceManager.GetString("ttSelectAllAutomaticallyGeneratedBackupsInTheList", resourceCulture);
            }
        }
        
        public static string ttSelectAllBackups {
            get {
                return ResourceManager.GetString("ttSelectAllBackups", resourceCulture);
            }
        }
        
        public static string ttSelectAxesToDisplay {
            get {
                return ResourceManager.GetString("ttSelectAxesToDisplay", resourceCulture);
            }
        }
        
        public static string ttSelectDigitalIO {
            get {
                return ResourceManager.GetString("ttSelectDigitalIO", resourceCulture);
            }
        }
        
        public static string ttSelectedFolderDoesNotContainProject {
            get {
                return ResourceManager.GetString("ttSelectedFolderDoesNotContainProject", resourceCulture);
            }
        }
        
        public static string ttSelectedProject_sDesktopLayoutWillBeIncluded___ {
            get {
                return ResourceManager.GetString("ttSelectedProject_sDesktopLayoutWillBeIncluded___", resourceCulture);
            }
        }
        
        public static string ttSelectedProject_sToolSettingsWillBeIncluded___ {
            get {
                return ResourceManager.GetString("ttSelectedProject_sToolSettingsWillBeIncluded___", resourceCulture);
            }
        }
        
        public static string ttSetUserEncryptionKey {
            get {
                return ResourceManager.GetString("ttSetUserEncryptionKey", resourceCulture);
            }
        }
        
        public static string ttShowAllBackups {
            get {
                return ResourceManager.GetString("ttShowAllBackups", resourceCulture);
            }
        }
        
        public static string ttShowAllParameters {
            get {
                return ResourceManager.GetString("ttShowAllParameters", resourceCulture);
            }
        }
        
        public static string ttShowAutomaticBackupsOnly {
            get {
                return ResourceManager.GetString("ttShowAutomaticBackupsOnly", resourceCulture);
            }
        }
        
        public static string ttShowHideAnalogLinesDescription {
            get {
                return ResourceManager.GetString("ttShowHideAnalogLinesDescription", resourceCulture);
            }
        }
        
        public static string ttShowHideDigitalIOLinesDescription {
            get {
                return ResourceManager.GetString("ttShowHideDigitalIOLinesDescription", resourceCulture);
            }
        }
        
        public static string ttShowNextStatement {
            get {
                return ResourceManager.GetString("ttShowNextStatement", resourceCulture);
            }
        }
        
        public static string ttShowOrHideTheSizeOfTheFilesAndFolders {
            get {
                return ResourceManager.GetString("ttShowOrHideTheSizeOfTheFilesAndFolders", resourceCulture);
            }
        }
        
        public static string ttShowRecentWorkWindow {
            get {
                return ResourceManager.GetString("ttShowRecentWorkWindow", resourceCulture);
            }
        }
        
        public static string ttShowUserBackups {
            get {
                return ResourceManager.GetString("ttShowUserBackups", resourceCulture);
            }
        }
        
        public static string ttShowValuesInText {
            get {
                return ResourceManager.GetString("ttShowValuesInText", resourceCulture);
            }
        }
        
        public static string ttSimulatorProperties {
            get {
                return ResourceManager.GetString("ttSimulatorProperties", resourceCulture);
            }
        }
    }
}
