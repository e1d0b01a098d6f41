namespace Jalvador.MotionPerfect.LocalResources {
    public partial class StringTable {
        
        public static string ttSoftwareFactoryReset {
            get {
                return ResourceManager.GetString("ttSoftwareFactoryReset", resourceCulture);
            }
        }

        public static string ttStartSimulator {
            get {
                return ResourceManager.GetString("ttStartSimulator", resourceCulture);
            }
        }
        
        public static string ttStep {
            get {
                return ResourceManager.GetString("ttStep", resourceCulture);
            }
        }
        
        public static string ttStepIn {
            get {
                return ResourceManager.GetString("ttStepIn", resourceCulture);
            }
        }
        
        public static string ttStop {
            get {
                return ResourceManager.GetString("ttStop", resourceCulture);
            }
        }
        
        public static string ttStopExecution {
            get {
                return ResourceManager.GetString("ttStopExecution", resourceCulture);
            }
        }
        
        public static string ttStopPrograms {
            get {
                return ResourceManager.GetString("ttStopPrograms", resourceCulture);
            }
        }
        
        public static string ttStopProgramsAndAxesMotion {
            get {
                return ResourceManager.GetString("ttStopProgramsAndAxesMotion", resourceCulture);
            }
        }
        
        public static string ttStopSimulator {
            get {
                return ResourceManager.GetString("ttStopSimulator", resourceCulture);
            }
        }
        
        public static string ttSwitchToQuickFind {
            get {
                return ResourceManager.GetString("ttSwitchToQuickFind", resourceCulture);
            }
        }
        
        public static string ttSwitchToQuickReplace {
            get {
                return ResourceManager.GetString("ttSwitchToQuickReplace", resourceCulture);
            }
        }
        
        public static string ttSynchronizeTheContentOfControllerAndProject {
            get {
                return ResourceManager.GetString("ttSynchronizeTheContentOfControllerAndProject", resourceCulture);
            }
        }
        
        public static string ttSyncMode {
            get {
                return ResourceManager.GetString("ttSyncMode", resourceCulture);
            }
        }
        
        public static string ttThisFeatureIsDangerousDamageProject {
            get {
                return ResourceManager.GetString("ttThisFeatureIsDangerousDamageProject", resourceCulture);
            }
        }
        
        public static string ttThisOptionIsNotAvailableWhenDisplayingHelpAlwaysOnTop {
            get {
                return ResourceManager.GetString("ttThisOptionIsNotAvailableWhenDisplayingHelpAlwaysOnTop", resourceCulture);
            }
        }
        
        public static string ttThisOptionIsNotAvailableWhenDisplayingHelpInSeparateProcess {
            get {
                return ResourceManager.GetString("ttThisOptionIsNotAvailableWhenDisplayingHelpInSeparateProcess", resourceCulture);
            }
        }
        
        public static string ttToggleBookmarkOnTheCurrentLine {
            get {
                return ResourceManager.GetString("ttToggleBookmarkOnTheCurrentLine", resourceCulture);
            }
        }
        
        public static string ttToggleBreakpoint {
            get {
                return ResourceManager.GetString("ttToggleBreakpoint", resourceCulture);
            }
        }
        
        public static string ttToolMode {
            get {
                return ResourceManager.GetString("ttToolMode", resourceCulture);
            }
        }
        
        public static string ttTotalCountOfExistingItems___ {
            get {
                return ResourceManager.GetString("ttTotalCountOfExistingItems___", resourceCulture);
            }
        }
        
        public static string ttMinoLinHelp {
            get {
                return ResourceManager.GetString("ttMinoLinHelp", resourceCulture);
            }
        }
        
        public static string ttUncheckToDisplayOnlySelectedLines {
            get {
                return ResourceManager.GetString("ttUncheckToDisplayOnlySelectedLines", resourceCulture);
            }
        }
        
        public static string ttUncommentSelection {
            get {
                return ResourceManager.GetString("ttUncommentSelection", resourceCulture);
            }
        }
        
        public static string ttUpdateIsAvailable {
            get {
                return ResourceManager.GetString("ttUpdateIsAvailable", resourceCulture);
            }
        }
        
        public static string ttUpdateValuesForRange {
            get {
                return ResourceManager.GetString("ttUpdateValuesForRange", resourceCulture);
            }
        }
        
        public static string ttUseValueFormController {
            get {
                return ResourceManager.GetString("ttUseValueFormController", resourceCulture);
            }
        }
        
        public static string ttUseValueFromProject {
            get {
                return ResourceManager.GetString("ttUseValueFromProject", resourceCulture);
            }
        }
        
        public static string ttWarningTestFirmwareActive {
            get {
                return ResourceManager.GetString("ttWarningTestFirmwareActive", resourceCulture);
            }
        }
        
        public static string ttWatchVariable {
            get {
                return ResourceManager.GetString("ttWatchVariable", resourceCulture);
            }
        }
        
        public static string ttWatchVariables {
            get {
                return ResourceManager.GetString("ttWatchVariables", resourceCulture);
            }
        }
        
        public static string ttWhenThisOptionIsEnabledResponsesFromController___ {
            get {
                return ResourceManager.GetString("ttWhenThisOptionIsEnabledResponsesFromController___", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceAfterArithmeticalOperators {
            get {
                return ResourceManager.GetString("ttWhiteSpaceAfterArithmeticalOperators", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceAfterAssignmentOperator {
            get {
                return ResourceManager.GetString("ttWhiteSpaceAfterAssignmentOperator", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceAfterComparisonOperators {
            get {
                return ResourceManager.GetString("ttWhiteSpaceAfterComparisonOperators", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceAfterOpenBracket {
            get {
                return ResourceManager.GetString("ttWhiteSpaceAfterOpenBracket", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceAfterSeparators {
            get {
                return ResourceManager.GetString("ttWhiteSpaceAfterSeparators", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceBeforeArithmeticalOperators {
            get {
                return ResourceManager.GetString("ttWhiteSpaceBeforeArithmeticalOperators", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceBeforeAssignmentOperator {
            get {
                return ResourceManager.GetString("ttWhiteSpaceBeforeAssignmentOperator", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceBeforeClosingBracket {
            get {
                return ResourceManager.GetString("ttWhiteSpaceBeforeClosingBracket", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceBeforeComparisonOperators {
            get {
                return ResourceManager.GetString("ttWhiteSpaceBeforeComparisonOperators", resourceCulture);
            }
        }
        
        public static string ttWhiteSpaceFormatting {
            get {
                return ResourceManager.GetString("ttWhiteSpaceFormatting", resourceCulture);
            }
        }
        
        public static string ttYouCanLimitTheTemplateToACertainTypesOfControllersOnly___ {
            get {
                return ResourceManager.GetString("ttYouCanLimitTheTemplateToACertainTypesOfControllersOnly___", resourceCulture);
            }
        }
        
        public static string ttYouCanSpecifyAMinimumFirmwareVersionRequired___ {
            get {
                return ResourceManager.GetString("ttYouCanSpecifyAMinimumFirmwareVersionRequired___", resourceCulture);
            }
        }
        
        public static string ttYouCanSpecifyAMinimumFirmwareVersionRequiredForUsingThisPackage {
            get {
                return ResourceManager.GetString("ttYouCanSpecifyAMinimumFirmwareVersionRequiredForUsingThisPackage", resourceCulture);
            }
        }
        
        public static string ttYouCanSpecifyKeywordsDescribingThisPackage___ {
            get {
                return ResourceManager.GetString("ttYouCanSpecifyKeywordsDescribingThisPackage___", resourceCulture);
            }
        }
        
        public static string ttYouCanSpecifyKeywordsDescribingThisTemplate___ {
            get {
                return ResourceManager.GetString("ttYouCanSpecifyKeywordsDescribingThisTemplate___", resourceCulture);
            }
        }
    }
}
