namespace Jalvador.MotionPerfect.LocalResources {
    /// <summary>
    ///    Kapsuje lokalizované prostředky řetězců atd.
    /// </summary>
    // Tato třída byla generována automaticky nástrojem StronglyTypedResourceBuilder
    // třídou prostřednictvím nástroje jako ResGen nebo Visual Studia.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a znovu spusťte ResGen
    // s možností /str nebo obnovte projekt VS.
    public partial class StringTable {
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidSecondDimension.
        /// </summary>
        public static string StrInvalidSecondDimension {
            get {
                return ResourceManager.GetString("StrInvalidSecondDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidThirdDimension.
        /// </summary>
        public static string StrInvalidThirdDimension {
            get {
                return ResourceManager.GetString("StrInvalidThirdDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidURLSpecified.
        /// </summary>
        public static string StrInvalidURLSpecified {
            get {
                return ResourceManager.GetString("StrInvalidURLSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidUserSecurityCode.
        /// </summary>
        public static string StrInvalidUserSecurityCode {
            get {
                return ResourceManager.GetString("StrInvalidUserSecurityCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidValue_ExpectingFloatingNumber.
        /// </summary>
        public static string StrInvalidValue_ExpectingFloatingNumber {
            get {
                return ResourceManager.GetString("StrInvalidValue_ExpectingFloatingNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidValue_ExpectingIntegerIndexAtTheStartOfTheLine.
        /// </summary>
        public static string StrInvalidValue_ExpectingIntegerIndexAtTheStartOfTheLine {
            get {
                return ResourceManager.GetString("StrInvalidValue_ExpectingIntegerIndexAtTheStartOfTheLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidValueFor_0_1_.
        /// </summary>
        public static string StrInvalidValueFor_0_1_ {
            get {
                return ResourceManager.GetString("StrInvalidValueFor_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidValueForFirstDimension.
        /// </summary>
        public static string StrInvalidValueForFirstDimension {
            get {
                return ResourceManager.GetString("StrInvalidValueForFirstDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidValueForSecondDimension.
        /// </summary>
        public static string StrInvalidValueForSecondDimension {
            get {
                return ResourceManager.GetString("StrInvalidValueForSecondDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrInvalidValueForThirdDimension.
        /// </summary>
        public static string StrInvalidValueForThirdDimension {
            get {
                return ResourceManager.GetString("StrInvalidValueForThirdDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrIO.
        /// </summary>
        public static string StrIO {
            get {
                return ResourceManager.GetString("StrIO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrIOInput.
        /// </summary>
        public static string StrIOInput {
            get {
                return ResourceManager.GetString("StrIOInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrIOOutput.
        /// </summary>
        public static string StrIOOutput {
            get {
                return ResourceManager.GetString("StrIOOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrIP_.
        /// </summary>
        public static string StrIP_ {
            get {
                return ResourceManager.GetString("StrIP_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrIPAddress.
        /// </summary>
        public static string StrIPAddress {
            get {
                return ResourceManager.GetString("StrIPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrIPPort.
        /// </summary>
        public static string StrIPPort {
            get {
                return ResourceManager.GetString("StrIPPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrIssueWarningForHighSpeed.
        /// </summary>
        public static string StrIssueWarningForHighSpeed {
            get {
                return ResourceManager.GetString("StrIssueWarningForHighSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItAppearsTheProjectContainsTheSourceGroupFor0Package___.
        /// </summary>
        public static string StrItAppearsTheProjectContainsTheSourceGroupFor0Package___ {
            get {
                return ResourceManager.GetString("StrItAppearsTheProjectContainsTheSourceGroupFor0Package___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItem_0_FailedDueTo_1_.
        /// </summary>
        public static string StrItem_0_FailedDueTo_1_ {
            get {
                return ResourceManager.GetString("StrItem_0_FailedDueTo_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItem_0_FailedToLoad_1_.
        /// </summary>
        public static string StrItem_0_FailedToLoad_1_ {
            get {
                return ResourceManager.GetString("StrItem_0_FailedToLoad_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItem_0_IsOfUnsupportedItemType_1_.
        /// </summary>
        public static string StrItem_0_IsOfUnsupportedItemType_1_ {
            get {
                return ResourceManager.GetString("StrItem_0_IsOfUnsupportedItemType_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemAlreadyEditedHeader.
        /// </summary>
        public static string StrItemAlreadyEditedHeader {
            get {
                return ResourceManager.GetString("StrItemAlreadyEditedHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemAlreadyEditedPrompt.
        /// </summary>
        public static string StrItemAlreadyEditedPrompt {
            get {
                return ResourceManager.GetString("StrItemAlreadyEditedPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemDoesNotRepresentAValidProject.
        /// </summary>
        public static string StrItemDoesNotRepresentAValidProject {
            get {
                return ResourceManager.GetString("StrItemDoesNotRepresentAValidProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemInTheProjectFailedToLoad.
        /// </summary>
        public static string StrItemInTheProjectFailedToLoad {
            get {
                return ResourceManager.GetString("StrItemInTheProjectFailedToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemInTheProjectIsOfUnknownOrUnsupportedType.
        /// </summary>
        public static string StrItemInTheProjectIsOfUnknownOrUnsupportedType {
            get {
                return ResourceManager.GetString("StrItemInTheProjectIsOfUnknownOrUnsupportedType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemInTheProjectIsOfUnknownType.
        /// </summary>
        public static string StrItemInTheProjectIsOfUnknownType {
            get {
                return ResourceManager.GetString("StrItemInTheProjectIsOfUnknownType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemOfType_0_IsNotSupported.
        /// </summary>
        public static string StrItemOfType_0_IsNotSupported {
            get {
                return ResourceManager.GetString("StrItemOfType_0_IsNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItems.
        /// </summary>
        public static string StrItems {
            get {
                return ResourceManager.GetString("StrItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemsCopiedFromControllerToPC_.
        /// </summary>
        public static string StrItemsCopiedFromControllerToPC_ {
            get {
                return ResourceManager.GetString("StrItemsCopiedFromControllerToPC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemsCopiedFromPCToController_.
        /// </summary>
        public static string StrItemsCopiedFromPCToController_ {
            get {
                return ResourceManager.GetString("StrItemsCopiedFromPCToController_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemsFailedToTransferToSD.
        /// </summary>
        public static string StrItemsFailedToTransferToSD {
            get {
                return ResourceManager.GetString("StrItemsFailedToTransferToSD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemsOnController_.
        /// </summary>
        public static string StrItemsOnController_ {
            get {
                return ResourceManager.GetString("StrItemsOnController_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemsOnPCSide_.
        /// </summary>
        public static string StrItemsOnPCSide_ {
            get {
                return ResourceManager.GetString("StrItemsOnPCSide_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemsThatAreSame_.
        /// </summary>
        public static string StrItemsThatAreSame_ {
            get {
                return ResourceManager.GetString("StrItemsThatAreSame_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemsThatHaveDifferences_.
        /// </summary>
        public static string StrItemsThatHaveDifferences_ {
            get {
                return ResourceManager.GetString("StrItemsThatHaveDifferences_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemThatFailedToLoadWillBeRemovedFromTheProject.
        /// </summary>
        public static string StrItemThatFailedToLoadWillBeRemovedFromTheProject {
            get {
                return ResourceManager.GetString("StrItemThatFailedToLoadWillBeRemovedFromTheProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemWillBeRemovedFromProject.
        /// </summary>
        public static string StrItemWillBeRemovedFromProject {
            get {
                return ResourceManager.GetString("StrItemWillBeRemovedFromProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItemWithSuchNameAlreadyExistInTheProject.
        /// </summary>
        public static string StrItemWithSuchNameAlreadyExistInTheProject {
            get {
                return ResourceManager.GetString("StrItemWithSuchNameAlreadyExistInTheProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItIsNotRecommendedToSaveAProjectInSubfolderOfAnotherProject.
        /// </summary>
        public static string StrItIsNotRecommendedToSaveAProjectInSubfolderOfAnotherProject {
            get {
                return ResourceManager.GetString("StrItIsNotRecommendedToSaveAProjectInSubfolderOfAnotherProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrItIsNotRecommendedToUseValuesBiggerThan100Ms.
        /// </summary>
        public static string StrItIsNotRecommendedToUseValuesBiggerThan100Ms {
            get {
                return ResourceManager.GetString("StrItIsNotRecommendedToUseValuesBiggerThan100Ms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrJogInputs.
        /// </summary>
        public static string StrJogInputs {
            get {
                return ResourceManager.GetString("StrJogInputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrJogSpeed.
        /// </summary>
        public static string StrJogSpeed {
            get {
                return ResourceManager.GetString("StrJogSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrKeep.
        /// </summary>
        public static string StrKeep {
            get {
                return ResourceManager.GetString("StrKeep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrKeepCurrentUpdateRate.
        /// </summary>
        public static string StrKeepCurrentUpdateRate {
            get {
                return ResourceManager.GetString("StrKeepCurrentUpdateRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrKeepOutputWindowAfterReset.
        /// </summary>
        public static string StrKeepOutputWindowAfterReset {
            get {
                return ResourceManager.GetString("StrKeepOutputWindowAfterReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrKeepUnencrypted.
        /// </summary>
        public static string StrKeepUnencrypted {
            get {
                return ResourceManager.GetString("StrKeepUnencrypted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrKeyboardAssistOptions.
        /// </summary>
        public static string StrKeyboardAssistOptions {
            get {
                return ResourceManager.GetString("StrKeyboardAssistOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrKeyboardAssistOptions_.
        /// </summary>
        public static string StrKeyboardAssistOptions_ {
            get {
                return ResourceManager.GetString("StrKeyboardAssistOptions_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrKeywordAssist.
        /// </summary>
        public static string StrKeywordAssist {
            get {
                return ResourceManager.GetString("StrKeywordAssist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLabels.
        /// </summary>
        public static string StrLabels {
            get {
                return ResourceManager.GetString("StrLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLastUsed.
        /// </summary>
        public static string StrLastUsed {
            get {
                return ResourceManager.GetString("StrLastUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLater.
        /// </summary>
        public static string StrLater {
            get {
                return ResourceManager.GetString("StrLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLatestVersionAvailableForDownload_0___.
        /// </summary>
        public static string StrLatestVersionAvailableForDownload_0___ {
            get {
                return ResourceManager.GetString("StrLatestVersionAvailableForDownload_0___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLaunchingMergeTool.
        /// </summary>
        public static string StrLaunchingMergeTool {
            get {
                return ResourceManager.GetString("StrLaunchingMergeTool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLayout.
        /// </summary>
        public static string StrLayout {
            get {
                return ResourceManager.GetString("StrLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLayoutNameExist.
        /// </summary>
        public static string StrLayoutNameExist {
            get {
                return ResourceManager.GetString("StrLayoutNameExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLayouts.
        /// </summary>
        public static string StrLayouts {
            get {
                return ResourceManager.GetString("StrLayouts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLayoutSelected.
        /// </summary>
        public static string StrLayoutSelected {
            get {
                return ResourceManager.GetString("StrLayoutSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLeaveEmptyDetails_.
        /// </summary>
        public static string StrLeaveEmptyDetails_ {
            get {
                return ResourceManager.GetString("StrLeaveEmptyDetails_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLeaveUnchanged.
        /// </summary>
        public static string StrLeaveUnchanged {
            get {
                return ResourceManager.GetString("StrLeaveUnchanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLegacyBlockFailedToGetVariableType_.
        /// </summary>
        public static string StrLegacyBlockFailedToGetVariableType_ {
            get {
                return ResourceManager.GetString("StrLegacyBlockFailedToGetVariableType_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLegacyFormatCodingStatusFlags.
        /// </summary>
        public static string StrLegacyFormatCodingStatusFlags {
            get {
                return ResourceManager.GetString("StrLegacyFormatCodingStatusFlags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLegacyParameterBlockHandlerFailedToFetchValues.
        /// </summary>
        public static string StrLegacyParameterBlockHandlerFailedToFetchValues {
            get {
                return ResourceManager.GetString("StrLegacyParameterBlockHandlerFailedToFetchValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLength.
        /// </summary>
        public static string StrLength {
            get {
                return ResourceManager.GetString("StrLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLimitAutomaticProjectBackupsTo.
        /// </summary>
        public static string StrLimitAutomaticProjectBackupsTo {
            get {
                return ResourceManager.GetString("StrLimitAutomaticProjectBackupsTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLimitControllerTypes.
        /// </summary>
        public static string StrLimitControllerTypes {
            get {
                return ResourceManager.GetString("StrLimitControllerTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLimitTheNumberOfDriveControlWindowsTo.
        /// </summary>
        public static string StrLimitTheNumberOfDriveControlWindowsTo {
            get {
                return ResourceManager.GetString("StrLimitTheNumberOfDriveControlWindowsTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLine.
        /// </summary>
        public static string StrLine {
            get {
                return ResourceManager.GetString("StrLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLineType.
        /// </summary>
        public static string StrLineType {
            get {
                return ResourceManager.GetString("StrLineType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrList.
        /// </summary>
        public static string StrList {
            get {
                return ResourceManager.GetString("StrList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLn.
        /// </summary>
        public static string StrLn {
            get {
                return ResourceManager.GetString("StrLn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoad.
        /// </summary>
        public static string StrLoad {
            get {
                return ResourceManager.GetString("StrLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadAllDescription.
        /// </summary>
        public static string StrLoadAllDescription {
            get {
                return ResourceManager.GetString("StrLoadAllDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadAnExistingProject.
        /// </summary>
        public static string StrLoadAnExistingProject {
            get {
                return ResourceManager.GetString("StrLoadAnExistingProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadConfigurationFromFile.
        /// </summary>
        public static string StrLoadConfigurationFromFile {
            get {
                return ResourceManager.GetString("StrLoadConfigurationFromFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadDesktopDescription.
        /// </summary>
        public static string StrLoadDesktopDescription {
            get {
                return ResourceManager.GetString("StrLoadDesktopDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadDesktopLayout.
        /// </summary>
        public static string StrLoadDesktopLayout {
            get {
                return ResourceManager.GetString("StrLoadDesktopLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadDesktopSettings.
        /// </summary>
        public static string StrLoadDesktopSettings {
            get {
                return ResourceManager.GetString("StrLoadDesktopSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadDontBreakLongLines.
        /// </summary>
        public static string StrLoadDontBreakLongLines {
            get {
                return ResourceManager.GetString("StrLoadDontBreakLongLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadErrorMessageFormat.
        /// </summary>
        public static string StrLoadErrorMessageFormat {
            get {
                return ResourceManager.GetString("StrLoadErrorMessageFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadExternalFile.
        /// </summary>
        public static string StrLoadExternalFile {
            get {
                return ResourceManager.GetString("StrLoadExternalFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadFirmwareInitialWarning.
        /// </summary>
        public static string StrLoadFirmwareInitialWarning {
            get {
                return ResourceManager.GetString("StrLoadFirmwareInitialWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadFirmwareSuccessfull.
        /// </summary>
        public static string StrLoadFirmwareSuccessfull {
            get {
                return ResourceManager.GetString("StrLoadFirmwareSuccessfull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadingEncryptedProjectToControllerWithNoSerialNumber.
        /// </summary>
        public static string StrLoadingEncryptedProjectToControllerWithNoSerialNumber {
            get {
                return ResourceManager.GetString("StrLoadingEncryptedProjectToControllerWithNoSerialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadingTheProjectOntoTheController.
        /// </summary>
        public static string StrLoadingTheProjectOntoTheController {
            get {
                return ResourceManager.GetString("StrLoadingTheProjectOntoTheController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadOnStartup.
        /// </summary>
        public static string StrLoadOnStartup {
            get {
                return ResourceManager.GetString("StrLoadOnStartup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadOrCreateAProject.
        /// </summary>
        public static string StrLoadOrCreateAProject {
            get {
                return ResourceManager.GetString("StrLoadOrCreateAProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadProject.
        /// </summary>
        public static string StrLoadProject {
            get {
                return ResourceManager.GetString("StrLoadProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadProjectAfterFinish.
        /// </summary>
        public static string StrLoadProjectAfterFinish {
            get {
                return ResourceManager.GetString("StrLoadProjectAfterFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLoadToolConfiguration.
        /// </summary>
        public static string StrLoadToolConfiguration {
            get {
                return ResourceManager.GetString("StrLoadToolConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLocalState_.
        /// </summary>
        public static string StrLocalState_ {
            get {
                return ResourceManager.GetString("StrLocalState_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLocalVariables.
        /// </summary>
        public static string StrLocalVariables {
            get {
                return ResourceManager.GetString("StrLocalVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLocalVariablesNotSupportedInLegacyModeYet.
        /// </summary>
        public static string StrLocalVariablesNotSupportedInLegacyModeYet {
            get {
                return ResourceManager.GetString("StrLocalVariablesNotSupportedInLegacyModeYet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLocalVariablesViewer.
        /// </summary>
        public static string StrLocalVariablesViewer {
            get {
                return ResourceManager.GetString("StrLocalVariablesViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLocation_.
        /// </summary>
        public static string StrLocation_ {
            get {
                return ResourceManager.GetString("StrLocation_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLock.
        /// </summary>
        public static string StrLock {
            get {
                return ResourceManager.GetString("StrLock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLOCKCode.
        /// </summary>
        public static string StrLOCKCode {
            get {
                return ResourceManager.GetString("StrLOCKCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLockController.
        /// </summary>
        public static string StrLockController {
            get {
                return ResourceManager.GetString("StrLockController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLockingController.
        /// </summary>
        public static string StrLockingController {
            get {
                return ResourceManager.GetString("StrLockingController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLogging.
        /// </summary>
        public static string StrLogging {
            get {
                return ResourceManager.GetString("StrLogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLongLinesDetected.
        /// </summary>
        public static string StrLongLinesDetected {
            get {
                return ResourceManager.GetString("StrLongLinesDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLongVariableNameWarnings.
        /// </summary>
        public static string StrLongVariableNameWarnings {
            get {
                return ResourceManager.GetString("StrLongVariableNameWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLookIn_.
        /// </summary>
        public static string StrLookIn_ {
            get {
                return ResourceManager.GetString("StrLookIn_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrLookInTheseTypes_.
        /// </summary>
        public static string StrLookInTheseTypes_ {
            get {
                return ResourceManager.GetString("StrLookInTheseTypes_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMACAddress.
        /// </summary>
        public static string StrMACAddress {
            get {
                return ResourceManager.GetString("StrMACAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMainCommunicationsLog.
        /// </summary>
        public static string StrMainCommunicationsLog {
            get {
                return ResourceManager.GetString("StrMainCommunicationsLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMakeSureSDCardNotInserted.
        /// </summary>
        public static string StrMakeSureSDCardNotInserted {
            get {
                return ResourceManager.GetString("StrMakeSureSDCardNotInserted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMan_.
        /// </summary>
        public static string StrMan_ {
            get {
                return ResourceManager.GetString("StrMan_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrManageEncryptionTasks.
        /// </summary>
        public static string StrManageEncryptionTasks {
            get {
                return ResourceManager.GetString("StrManageEncryptionTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrManagePackages.
        /// </summary>
        public static string StrManagePackages {
            get {
                return ResourceManager.GetString("StrManagePackages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrManagerNotInitializedProperly.
        /// </summary>
        public static string StrManagerNotInitializedProperly {
            get {
                return ResourceManager.GetString("StrManagerNotInitializedProperly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrManageTemplates.
        /// </summary>
        public static string StrManageTemplates {
            get {
                return ResourceManager.GetString("StrManageTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrManual.
        /// </summary>
        public static string StrManual {
            get {
                return ResourceManager.GetString("StrManual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrManuallyDelete.
        /// </summary>
        public static string StrManuallyDelete {
            get {
                return ResourceManager.GetString("StrManuallyDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrManuallyTypeInAProjectKey.
        /// </summary>
        public static string StrManuallyTypeInAProjectKey {
            get {
                return ResourceManager.GetString("StrManuallyTypeInAProjectKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMatchCase.
        /// </summary>
        public static string StrMatchCase {
            get {
                return ResourceManager.GetString("StrMatchCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMatchingProjects.
        /// </summary>
        public static string StrMatchingProjects {
            get {
                return ResourceManager.GetString("StrMatchingProjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMatchingProjectsByName_.
        /// </summary>
        public static string StrMatchingProjectsByName_ {
            get {
                return ResourceManager.GetString("StrMatchingProjectsByName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMatchWholeWord.
        /// </summary>
        public static string StrMatchWholeWord {
            get {
                return ResourceManager.GetString("StrMatchWholeWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxArraySizeIs_0_.
        /// </summary>
        public static string StrMaxArraySizeIs_0_ {
            get {
                return ResourceManager.GetString("StrMaxArraySizeIs_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxAxes.
        /// </summary>
        public static string StrMaxAxes {
            get {
                return ResourceManager.GetString("StrMaxAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxAxes_0_.
        /// </summary>
        public static string StrMaxAxes_0_ {
            get {
                return ResourceManager.GetString("StrMaxAxes_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxAxisIndex_0_.
        /// </summary>
        public static string StrMaxAxisIndex_0_ {
            get {
                return ResourceManager.GetString("StrMaxAxisIndex_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxCharactersPerLine.
        /// </summary>
        public static string StrMaxCharactersPerLine {
            get {
                return ResourceManager.GetString("StrMaxCharactersPerLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxConnAttempts.
        /// </summary>
        public static string StrMaxConnAttempts {
            get {
                return ResourceManager.GetString("StrMaxConnAttempts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaximumLengthExceededLineWasSplit.
        /// </summary>
        public static string StrMaximumLengthExceededLineWasSplit {
            get {
                return ResourceManager.GetString("StrMaximumLengthExceededLineWasSplit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxIndex_.
        /// </summary>
        public static string StrMaxIndex_ {
            get {
                return ResourceManager.GetString("StrMaxIndex_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxOnBoardServoAxes.
        /// </summary>
        public static string StrMaxOnBoardServoAxes {
            get {
                return ResourceManager.GetString("StrMaxOnBoardServoAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxOnBoardStepperAxes.
        /// </summary>
        public static string StrMaxOnBoardStepperAxes {
            get {
                return ResourceManager.GetString("StrMaxOnBoardStepperAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxPhysicalAxes.
        /// </summary>
        public static string StrMaxPhysicalAxes {
            get {
                return ResourceManager.GetString("StrMaxPhysicalAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxPhysicalAxes_0_.
        /// </summary>
        public static string StrMaxPhysicalAxes_0_ {
            get {
                return ResourceManager.GetString("StrMaxPhysicalAxes_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMaxValue.
        /// </summary>
        public static string StrMaxValue {
            get {
                return ResourceManager.GetString("StrMaxValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMC_CONFIGFileChanged.
        /// </summary>
        public static string StrMC_CONFIGFileChanged {
            get {
                return ResourceManager.GetString("StrMC_CONFIGFileChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMC_CONFIGFileHasBeenAdded___.
        /// </summary>
        public static string StrMC_CONFIGFileHasBeenAdded___ {
            get {
                return ResourceManager.GetString("StrMC_CONFIGFileHasBeenAdded___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMCConfigEditor.
        /// </summary>
        public static string StrMCConfigEditor {
            get {
                return ResourceManager.GetString("StrMCConfigEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMemory.
        /// </summary>
        public static string StrMemory {
            get {
                return ResourceManager.GetString("StrMemory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMemoryCardHasBeenRemoved.
        /// </summary>
        public static string StrMemoryCardHasBeenRemoved {
            get {
                return ResourceManager.GetString("StrMemoryCardHasBeenRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMemoryCardIsNotInstalledOrCannotBeDetectedByTheController.
        /// </summary>
        public static string StrMemoryCardIsNotInstalledOrCannotBeDetectedByTheController {
            get {
                return ResourceManager.GetString("StrMemoryCardIsNotInstalledOrCannotBeDetectedByTheController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMemoryCardNotInstalled.
        /// </summary>
        public static string StrMemoryCardNotInstalled {
            get {
                return ResourceManager.GetString("StrMemoryCardNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMerge.
        /// </summary>
        public static string StrMerge {
            get {
                return ResourceManager.GetString("StrMerge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMergedItems_.
        /// </summary>
        public static string StrMergedItems_ {
            get {
                return ResourceManager.GetString("StrMergedItems_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMergedResult.
        /// </summary>
        public static string StrMergedResult {
            get {
                return ResourceManager.GetString("StrMergedResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMergedResultNotFound.
        /// </summary>
        public static string StrMergedResultNotFound {
            get {
                return ResourceManager.GetString("StrMergedResultNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMergeTollTerminationWarning.
        /// </summary>
        public static string StrMergeTollTerminationWarning {
            get {
                return ResourceManager.GetString("StrMergeTollTerminationWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMergeToolIsNotInstalled.
        /// </summary>
        public static string StrMergeToolIsNotInstalled {
            get {
                return ResourceManager.GetString("StrMergeToolIsNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMergeToolIsNotSupported.
        /// </summary>
        public static string StrMergeToolIsNotSupported {
            get {
                return ResourceManager.GetString("StrMergeToolIsNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMergeWithExistingEthetnetSettingsInX.
        /// </summary>
        public static string StrMergeWithExistingEthetnetSettingsInX {
            get {
                return ResourceManager.GetString("StrMergeWithExistingEthetnetSettingsInX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMilliseconds.
        /// </summary>
        public static string StrMilliseconds {
            get {
                return ResourceManager.GetString("StrMilliseconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMinFwVersion_.
        /// </summary>
        public static string StrMinFwVersion_ {
            get {
                return ResourceManager.GetString("StrMinFwVersion_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMinimumFirmwareVersion.
        /// </summary>
        public static string StrMinimumFirmwareVersion {
            get {
                return ResourceManager.GetString("StrMinimumFirmwareVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMinValue.
        /// </summary>
        public static string StrMinValue {
            get {
                return ResourceManager.GetString("StrMinValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissing.
        /// </summary>
        public static string StrMissing {
            get {
                return ResourceManager.GetString("StrMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingCrcTag.
        /// </summary>
        public static string StrMissingCrcTag {
            get {
                return ResourceManager.GetString("StrMissingCrcTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingElementInSection_0_1_.
        /// </summary>
        public static string StrMissingElementInSection_0_1_ {
            get {
                return ResourceManager.GetString("StrMissingElementInSection_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingOrWrongXMLElement_0_.
        /// </summary>
        public static string StrMissingOrWrongXMLElement_0_ {
            get {
                return ResourceManager.GetString("StrMissingOrWrongXMLElement_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingProject.
        /// </summary>
        public static string StrMissingProject {
            get {
                return ResourceManager.GetString("StrMissingProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingProjectWasRemoved.
        /// </summary>
        public static string StrMissingProjectWasRemoved {
            get {
                return ResourceManager.GetString("StrMissingProjectWasRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingReleaseNotesTag.
        /// </summary>
        public static string StrMissingReleaseNotesTag {
            get {
                return ResourceManager.GetString("StrMissingReleaseNotesTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingSection_0_.
        /// </summary>
        public static string StrMissingSection_0_ {
            get {
                return ResourceManager.GetString("StrMissingSection_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingValueFor_0_.
        /// </summary>
        public static string StrMissingValueFor_0_ {
            get {
                return ResourceManager.GetString("StrMissingValueFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMissingVersionTag.
        /// </summary>
        public static string StrMissingVersionTag {
            get {
                return ResourceManager.GetString("StrMissingVersionTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMixed.
        /// </summary>
        public static string StrMixed {
            get {
                return ResourceManager.GetString("StrMixed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMODBUSProtocol16BitInteger.
        /// </summary>
        public static string StrMODBUSProtocol16BitInteger {
            get {
                return ResourceManager.GetString("StrMODBUSProtocol16BitInteger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMODBUSProtocol32BitIEEEFloatingPoint.
        /// </summary>
        public static string StrMODBUSProtocol32BitIEEEFloatingPoint {
            get {
                return ResourceManager.GetString("StrMODBUSProtocol32BitIEEEFloatingPoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMODBUSProtocol32bitLongWordIntegers.
        /// </summary>
        public static string StrMODBUSProtocol32bitLongWordIntegers {
            get {
                return ResourceManager.GetString("StrMODBUSProtocol32bitLongWordIntegers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMODBUSTarget.
        /// </summary>
        public static string StrMODBUSTarget {
            get {
                return ResourceManager.GetString("StrMODBUSTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModbusTCP.
        /// </summary>
        public static string StrModbusTCP {
            get {
                return ResourceManager.GetString("StrModbusTCP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModbusTCPMode.
        /// </summary>
        public static string StrModbusTCPMode {
            get {
                return ResourceManager.GetString("StrModbusTCPMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModbusTCPPort.
        /// </summary>
        public static string StrModbusTCPPort {
            get {
                return ResourceManager.GetString("StrModbusTCPPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModbusTCPPortNumber.
        /// </summary>
        public static string StrModbusTCPPortNumber {
            get {
                return ResourceManager.GetString("StrModbusTCPPortNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModel.
        /// </summary>
        public static string StrModel {
            get {
                return ResourceManager.GetString("StrModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModification.
        /// </summary>
        public static string StrModification {
            get {
                return ResourceManager.GetString("StrModification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModificationsForX.
        /// </summary>
        public static string StrModificationsForX {
            get {
                return ResourceManager.GetString("StrModificationsForX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModify.
        /// </summary>
        public static string StrModify {
            get {
                return ResourceManager.GetString("StrModify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModifySTARTUPProgram.
        /// </summary>
        public static string StrModifySTARTUPProgram {
            get {
                return ResourceManager.GetString("StrModifySTARTUPProgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModifyTheProjectToMatchTheControllerAndThenSynchronizePrograms.
        /// </summary>
        public static string StrModifyTheProjectToMatchTheControllerAndThenSynchronizePrograms {
            get {
                return ResourceManager.GetString("StrModifyTheProjectToMatchTheControllerAndThenSynchronizePrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModsByController.
        /// </summary>
        public static string StrModsByController {
            get {
                return ResourceManager.GetString("StrModsByController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModuleAxes.
        /// </summary>
        public static string StrModuleAxes {
            get {
                return ResourceManager.GetString("StrModuleAxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModuleAxes_0_.
        /// </summary>
        public static string StrModuleAxes_0_ {
            get {
                return ResourceManager.GetString("StrModuleAxes_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModuleAxesDescription.
        /// </summary>
        public static string StrModuleAxesDescription {
            get {
                return ResourceManager.GetString("StrModuleAxesDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModules.
        /// </summary>
        public static string StrModules {
            get {
                return ResourceManager.GetString("StrModules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModules_.
        /// </summary>
        public static string StrModules_ {
            get {
                return ResourceManager.GetString("StrModules_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrModuleStaticDataNotPresentOrCorrupted.
        /// </summary>
        public static string StrModuleStaticDataNotPresentOrCorrupted {
            get {
                return ResourceManager.GetString("StrModuleStaticDataNotPresentOrCorrupted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMoreDetails___.
        /// </summary>
        public static string StrMoreDetails___ {
            get {
                return ResourceManager.GetString("StrMoreDetails___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMoreInfo.
        /// </summary>
        public static string StrMoreInfo {
            get {
                return ResourceManager.GetString("StrMoreInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMoreInfo___.
        /// </summary>
        public static string StrMoreInfo___ {
            get {
                return ResourceManager.GetString("StrMoreInfo___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMoreInformation.
        /// </summary>
        public static string StrMoreInformation {
            get {
                return ResourceManager.GetString("StrMoreInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectContentProfiles.
        /// </summary>
        public static string StrMotionPerfectContentProfiles {
            get {
                return ResourceManager.GetString("StrMotionPerfectContentProfiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectDetectedPreviousVersion_0_Settings.
        /// </summary>
        public static string StrMotionPerfectDetectedPreviousVersion_0_Settings {
            get {
                return ResourceManager.GetString("StrMotionPerfectDetectedPreviousVersion_0_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectDetectedSolutionUsedByMoreRecentSoftwareVersionIsDifferent.
        /// </summary>
        public static string StrMotionPerfectDetectedSolutionUsedByMoreRecentSoftwareVersionIsDifferent {
            get {
                return ResourceManager.GetString("StrMotionPerfectDetectedSolutionUsedByMoreRecentSoftwareVersionIsDifferent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectHasFoundAnExistingProjectKeyStoredPreviouslyForTheProgramsEncryptedBy.
        /// </summary>
        public static string StrMotionPerfectHasFoundAnExistingProjectKeyStoredPreviouslyForTheProgramsEncryptedBy {
            get {
                return ResourceManager.GetString("StrMotionPerfectHasFoundAnExistingProjectKeyStoredPreviouslyForTheProgramsEncryptedBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectNeedsToShutDown___.
        /// </summary>
        public static string StrMotionPerfectNeedsToShutDown___ {
            get {
                return ResourceManager.GetString("StrMotionPerfectNeedsToShutDown___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectReleaseNotesCanBeViewedIn.
        /// </summary>
        public static string StrMotionPerfectReleaseNotesCanBeViewedIn {
            get {
                return ResourceManager.GetString("StrMotionPerfectReleaseNotesCanBeViewedIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectV_0_.
        /// </summary>
        public static string StrMotionPerfectV_0_ {
            get {
                return ResourceManager.GetString("StrMotionPerfectV_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectWillBeRestartedToResetSettings.
        /// </summary>
        public static string StrMotionPerfectWillBeRestartedToResetSettings {
            get {
                return ResourceManager.GetString("StrMotionPerfectWillBeRestartedToResetSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionPerfectWillTryToDeleteSomeTempFiles.
        /// </summary>
        public static string StrMotionPerfectWillTryToDeleteSomeTempFiles {
            get {
                return ResourceManager.GetString("StrMotionPerfectWillTryToDeleteSomeTempFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotionStop.
        /// </summary>
        public static string StrMotionStop {
            get {
                return ResourceManager.GetString("StrMotionStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMotor.
        /// </summary>
        public static string StrMotor {
            get {
                return ResourceManager.GetString("StrMotor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMoveToAvailableParameters.
        /// </summary>
        public static string StrMoveToAvailableParameters {
            get {
                return ResourceManager.GetString("StrMoveToAvailableParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMoveToSelectedParameters.
        /// </summary>
        public static string StrMoveToSelectedParameters {
            get {
                return ResourceManager.GetString("StrMoveToSelectedParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMPEPort.
        /// </summary>
        public static string StrMPEPort {
            get {
                return ResourceManager.GetString("StrMPEPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMPWillNowSetOutputs.
        /// </summary>
        public static string StrMPWillNowSetOutputs {
            get {
                return ResourceManager.GetString("StrMPWillNowSetOutputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMS.
        /// </summary>
        public static string StrMS {
            get {
                return ResourceManager.GetString("StrMS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá řetězcový překlad, který odpovídá vlastnosti StrMSBusSlot.
        /// </summary>
        public static string StrMSBusSlot {
            get {
                return ResourceManager.GetString("StrMSBusSlot", resourceCulture);
            }
        }
    }
}
