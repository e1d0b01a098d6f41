#pragma warning disable 1591

namespace Jalvador.SharedLibrary.Properties {
    
    
    public partial class Localizable {

        /// <summary>
        /// The getter adds no null check, fallback or default value. Whatever GetString yields for
        /// this key is handed back unchanged, including its result for a key the resources do not
        /// contain. Every property below behaves the same way.
        /// </summary>
        public static string StrNaNValuesWereReplaced {
            get {
                return ResourceManager.GetString("StrNaNValuesWereReplaced", resourceCulture);
            }
        }

        /// <summary>
        /// resourceCulture is read on every access. Code that stores this result in a field or a
        /// bound value keeps the text of the culture current when it was read. Reading the property
        /// again after the culture changes gives the text for the new culture.
        /// </summary>
        public static string StrNaNValueWithComment {
            get {
                return ResourceManager.GetString("StrNaNValueWithComment", resourceCulture);
            }
        }

        public static string StrNavigateBackward {
            get {
                return ResourceManager.GetString("StrNavigateBackward", resourceCulture);
            }
        }

        /// <summary>
        /// This key, "StrNavigateBackwards", and the one above, "StrNavigateBackward", differ by
        /// one letter, so they are two separate entries. Editing the text of one leaves the other
        /// as it was, and StrNavigateForward and StrNavigateForwards below pair up the same way.
        /// </summary>
        public static string StrNavigateBackwards {
            get {
                return ResourceManager.GetString("StrNavigateBackwards", resourceCulture);
            }
        }

        public static string StrNavigateForward {
            get {
                return ResourceManager.GetString("StrNavigateForward", resourceCulture);
            }
        }

        public static string StrNavigateForwards {
            get {
                return ResourceManager.GetString("StrNavigateForwards", resourceCulture);
            }
        }

        /// <summary>
        /// The key is a plain string literal, so nothing ties it to the resource entries at build
        /// time. If the literal is renamed without renaming the entry, the property still compiles
        /// but the lookup no longer finds its text.
        /// </summary>
        public static string StrNavigationInfo {
            get {
                return ResourceManager.GetString("StrNavigationInfo", resourceCulture);
            }
        }

        public static string StrNever {
            get {
                return ResourceManager.GetString("StrNever", resourceCulture);
            }
        }

        /// <summary>
        /// For example, reading StrNew calls GetString with "StrNew" and the current
        /// resourceCulture. Reading it twice performs two lookups, each returning whatever is
        /// stored for that key in that culture.
        /// </summary>
        public static string StrNew {
            get {
                return ResourceManager.GetString("StrNew", resourceCulture);
            }
        }

        /// <summary>
        /// StrNew___ and StrNew use keys that differ only by three trailing underscores. The
        /// underscores are part of the key, so trimming them from this literal would point the
        /// getter at StrNew's entry instead.
        /// </summary>
        public static string StrNew___ {
            get {
                return ResourceManager.GetString("StrNew___", resourceCulture);
            }
        }

        public static string StrNewCategory {
            get {
                return ResourceManager.GetString("StrNewCategory", resourceCulture);
            }
        }

        /// <summary>
        /// StrNewCategory___ pairs with StrNewCategory just above in the same way: two literals,
        /// two entries, and neither getter reads the other's text.
        /// </summary>
        public static string StrNewCategory___ {
            get {
                return ResourceManager.GetString("StrNewCategory___", resourceCulture);
            }
        }

        public static string StrNewFolder {
            get {
                return ResourceManager.GetString("StrNewFolder", resourceCulture);
            }
        }

        public static string StrNewName {
            get {
                return ResourceManager.GetString("StrNewName", resourceCulture);
            }
        }

        public static string StrNewOnly {
            get {
                return ResourceManager.GetString("StrNewOnly", resourceCulture);
            }
        }

        public static string StrNewToolset {
            get {
                return ResourceManager.GetString("StrNewToolset", resourceCulture);
            }
        }

        public static string StrNewValueThatWillBeApplied {
            get {
                return ResourceManager.GetString("StrNewValueThatWillBeApplied", resourceCulture);
            }
        }

        public static string StrNext {
            get {
                return ResourceManager.GetString("StrNext", resourceCulture);
            }
        }

        /// <summary>
        /// StrNext__ ends in two underscores, unlike the three on StrNew___. The exact count must
        /// be kept in the literal, because "StrNext__" and "StrNext___" would be two distinct
        /// lookups.
        /// </summary>
        public static string StrNext__ {
            get {
                return ResourceManager.GetString("StrNext__", resourceCulture);
            }
        }

        /// <summary>
        /// Each access calls GetString once. For example, code that reads StrNo and StrOK for each
        /// of ten rows performs twenty lookups. A caller can read the property once into a local
        /// before a loop, accepting that the local will not follow a later culture change.
        /// </summary>
        public static string StrNo {
            get {
                return ResourceManager.GetString("StrNo", resourceCulture);
            }
        }

        /// <summary>
        /// The property is static and get-only, so callers cannot assign text through it. Changing
        /// what it returns means changing the resource entry for the current culture, or changing
        /// the value of resourceCulture.
        /// </summary>
        public static string StrNoAnalogueIOLinesAvailableToDisplay {
            get {
                return ResourceManager.GetString("StrNoAnalogueIOLinesAvailableToDisplay", resourceCulture);
            }
        }

        public static string StrNoAxesSelected {
            get {
                return ResourceManager.GetString("StrNoAxesSelected", resourceCulture);
            }
        }

        public static string StrNoCustomToolsetsCreated {
            get {
                return ResourceManager.GetString("StrNoCustomToolsetsCreated", resourceCulture);
            }
        }

        public static string StrNoDataImportedFromSelectedFile_ {
            get {
                return ResourceManager.GetString("StrNoDataImportedFromSelectedFile_", resourceCulture);
            }
        }

        /// <summary>
        /// The whole literal, trailing underscore included, is passed as the key. The resource
        /// entry must carry exactly that name for this getter to find its text.
        /// </summary>
        public static string StrNoDevicesFoundOrTheDevicesOnTheNetworkDoNotNeedToBeRestarted_ {
            get {
                return ResourceManager.GetString("StrNoDevicesFoundOrTheDevicesOnTheNetworkDoNotNeedToBeRestarted_", resourceCulture);
            }
        }

        public static string StrNoDevicesToRestart {
            get {
                return ResourceManager.GetString("StrNoDevicesToRestart", resourceCulture);
            }
        }

        public static string StrNoDigitalIOLinesAvailableToDisplay {
            get {
                return ResourceManager.GetString("StrNoDigitalIOLinesAvailableToDisplay", resourceCulture);
            }
        }

        public static string StrNoDigitalIOSelected {
            get {
                return ResourceManager.GetString("StrNoDigitalIOSelected", resourceCulture);
            }
        }

        public static string StrNoDocumentPaginatorToPrint {
            get {
                return ResourceManager.GetString("StrNoDocumentPaginatorToPrint", resourceCulture);
            }
        }

        public static string StrNoDriveAttachedToTheAxis {
            get {
                return ResourceManager.GetString("StrNoDriveAttachedToTheAxis", resourceCulture);
            }
        }

        /// <summary>
        /// The _0_ segment is simply part of the key literal. The getter returns the stored text as
        /// it is and fills nothing in, so any later change to the returned string is up to the
        /// caller.
        /// </summary>
        public static string StrNoErrorsWereFoundWhileValidating_0_File {
            get {
                return ResourceManager.GetString("StrNoErrorsWereFoundWhileValidating_0_File", resourceCulture);
            }
        }

        public static string StrNoFileSelected {
            get {
                return ResourceManager.GetString("StrNoFileSelected", resourceCulture);
            }
        }

        /// <summary>
        /// StrNoFileSelected_ and StrNoFileSelected just above differ by one trailing underscore.
        /// They resolve to two resource entries, which may hold different text.
        /// </summary>
        public static string StrNoFileSelected_ {
            get {
                return ResourceManager.GetString("StrNoFileSelected_", resourceCulture);
            }
        }

        public static string StrNoInputResourceKeysSpecified {
            get {
                return ResourceManager.GetString("StrNoInputResourceKeysSpecified", resourceCulture);
            }
        }

        public static string StrNoIntelligentDrivesAttached {
            get {
                return ResourceManager.GetString("StrNoIntelligentDrivesAttached", resourceCulture);
            }
        }

        public static string StrNone {
            get {
                return ResourceManager.GetString("StrNone", resourceCulture);
            }
        }

        /// <summary>
        /// StrNone, StrNoneAll and StrNoneSelected each have their own key. None is built from
        /// another at run time, since each getter makes its own independent lookup.
        /// </summary>
        public static string StrNoneAll {
            get {
                return ResourceManager.GetString("StrNoneAll", resourceCulture);
            }
        }

        public static string StrNoneSelected {
            get {
                return ResourceManager.GetString("StrNoneSelected", resourceCulture);
            }
        }

        public static string StrNoParametersAvailableForTheDrive {
            get {
                return ResourceManager.GetString("StrNoParametersAvailableForTheDrive", resourceCulture);
            }
        }

        public static string StrNoPreviewAvailable {
            get {
                return ResourceManager.GetString("StrNoPreviewAvailable", resourceCulture);
            }
        }

        public static string StrNoProjectInSelectedFolder {
            get {
                return ResourceManager.GetString("StrNoProjectInSelectedFolder", resourceCulture);
            }
        }

        public static string StrNoPropertiesProvided {
            get {
                return ResourceManager.GetString("StrNoPropertiesProvided", resourceCulture);
            }
        }

        public static string StrNoRangeOfValues {
            get {
                return ResourceManager.GetString("StrNoRangeOfValues", resourceCulture);
            }
        }

        public static string StrNoSelectionFormatWholeDocument {
            get {
                return ResourceManager.GetString("StrNoSelectionFormatWholeDocument", resourceCulture);
            }
        }

        /// <summary>
        /// The culture argument is the shared field resourceCulture rather than a parameter. To
        /// read this property in two languages, a caller has to change that shared field between
        /// the two reads, and the change affects every other property as well.
        /// </summary>
        public static string StrNoStaticModuleInfoForModuleWithID_0_ {
            get {
                return ResourceManager.GetString("StrNoStaticModuleInfoForModuleWithID_0_", resourceCulture);
            }
        }

        public static string StrNoSuitableTemplateMatch {
            get {
                return ResourceManager.GetString("StrNoSuitableTemplateMatch", resourceCulture);
            }
        }

        public static string StrNotAColorRepresentation {
            get {
                return ResourceManager.GetString("StrNotAColorRepresentation", resourceCulture);
            }
        }

        public static string StrNotANumber {
            get {
                return ResourceManager.GetString("StrNotANumber", resourceCulture);
            }
        }

        /// <summary>
        /// The literal matches the property name letter for letter, but only the literal takes part
        /// in the lookup. The property can be renamed while the literal and the resource entry keep
        /// their current spelling.
        /// </summary>
        public static string StrNotASigleComponentPassedAsAParameter {
            get {
                return ResourceManager.GetString("StrNotASigleComponentPassedAsAParameter", resourceCulture);
            }
        }

        public static string StrNotAssigned {
            get {
                return ResourceManager.GetString("StrNotAssigned", resourceCulture);
            }
        }

        public static string StrNotAString {
            get {
                return ResourceManager.GetString("StrNotAString", resourceCulture);
            }
        }

        public static string StrNotAValue {
            get {
                return ResourceManager.GetString("StrNotAValue", resourceCulture);
            }
        }

        public static string StrNotConnectedToRemoteHost_ {
            get {
                return ResourceManager.GetString("StrNotConnectedToRemoteHost_", resourceCulture);
            }
        }

        public static string StrNotDefined {
            get {
                return ResourceManager.GetString("StrNotDefined", resourceCulture);
            }
        }

        /// <summary>
        /// StrNote_ sits among the StrNot... properties only because of alphabetical ordering. The
        /// order of properties in the class has no effect on lookups, since each getter fetches by
        /// its own key.
        /// </summary>
        public static string StrNote_ {
            get {
                return ResourceManager.GetString("StrNote_", resourceCulture);
            }
        }

        public static string StrNotImplemented {
            get {
                return ResourceManager.GetString("StrNotImplemented", resourceCulture);
            }
        }

        /// <summary>
        /// This is one of the longer keys in the file, and its length changes nothing. The getter
        /// still makes a single GetString call with the full literal and the current
        /// resourceCulture.
        /// </summary>
        public static string StrNoTransformationBetweenTwoVisualElements {
            get {
                return ResourceManager.GetString("StrNoTransformationBetweenTwoVisualElements", resourceCulture);
            }
        }

        public static string StrNotRecognized {
            get {
                return ResourceManager.GetString("StrNotRecognized", resourceCulture);
            }
        }

        public static string StrNotSet {
            get {
                return ResourceManager.GetString("StrNotSet", resourceCulture);
            }
        }

        public static string StrNotSupportedTypeForBinding {
            get {
                return ResourceManager.GetString("StrNotSupportedTypeForBinding", resourceCulture);
            }
        }

        public static string StrNoValuesApplicableToThisDrive {
            get {
                return ResourceManager.GetString("StrNoValuesApplicableToThisDrive", resourceCulture);
            }
        }

        /// <summary>
        /// As elsewhere, no argument is passed in, so the returned text depends only on the key
        /// literal, the entries ResourceManager holds and the value of resourceCulture at the time
        /// of the read.
        /// </summary>
        public static string StrNullOrEmptyToolName {
            get {
                return ResourceManager.GetString("StrNullOrEmptyToolName", resourceCulture);
            }
        }

        public static string StrNumberOfColumnsHasToBePositiveValue {
            get {
                return ResourceManager.GetString("StrNumberOfColumnsHasToBePositiveValue", resourceCulture);
            }
        }

        public static string StrNumberOfRowsHasToBePositiveValue {
            get {
                return ResourceManager.GetString("StrNumberOfRowsHasToBePositiveValue", resourceCulture);
            }
        }

        public static string StrNumberOfValidationKeys {
            get {
                return ResourceManager.GetString("StrNumberOfValidationKeys", resourceCulture);
            }
        }

        /// <summary>
        /// The _0_ and _1_ segments are only characters of the key. The getter performs no
        /// formatting on the returned text, so any values are combined with the string by the
        /// caller after it is returned.
        /// </summary>
        public static string StrNumberShouldBeBetween0And_0_NowIs_1_ {
            get {
                return ResourceManager.GetString("StrNumberShouldBeBetween0And_0_NowIs_1_", resourceCulture);
            }
        }

        public static string StrObjectDisposed {
            get {
                return ResourceManager.GetString("StrObjectDisposed", resourceCulture);
            }
        }

        public static string StrOctalNumbers {
            get {
                return ResourceManager.GetString("StrOctalNumbers", resourceCulture);
            }
        }

        public static string StrOemSecurityCode {
            get {
                return ResourceManager.GetString("StrOemSecurityCode", resourceCulture);
            }
        }

        /// <summary>
        /// StrOemSecurityCodeSmall is a separate key from StrOemSecurityCode above. The getter
        /// takes nothing from the other entry, so the two texts agree only as far as the resource
        /// entries themselves agree.
        /// </summary>
        public static string StrOemSecurityCodeSmall {
            get {
                return ResourceManager.GetString("StrOemSecurityCodeSmall", resourceCulture);
            }
        }

        public static string StrOffline {
            get {
                return ResourceManager.GetString("StrOffline", resourceCulture);
            }
        }

        public static string StrOffsetMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrOffsetMismatch_0_Vs_1_", resourceCulture);
            }
        }

        /// <summary>
        /// StrOffsetMismatchFor0_1_Vs_2_ and StrOffsetMismatch_0_Vs_1_ above are distinct keys.
        /// Choosing between them is left to the caller, since nothing in this class selects one
        /// over the other.
        /// </summary>
        public static string StrOffsetMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrOffsetMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }

        public static string StrOK {
            get {
                return ResourceManager.GetString("StrOK", resourceCulture);
            }
        }

        public static string StrOlder {
            get {
                return ResourceManager.GetString("StrOlder", resourceCulture);
            }
        }

        public static string StrOneOrMoreProgramsWillBeAddedOrModified {
            get {
                return ResourceManager.GetString("StrOneOrMoreProgramsWillBeAddedOrModified", resourceCulture);
            }
        }

        public static string StrOnlyInSyncMode {
            get {
                return ResourceManager.GetString("StrOnlyInSyncMode", resourceCulture);
            }
        }

        /// <summary>
        /// The underscore in the middle of this key is kept exactly as written, just like the
        /// trailing underscores elsewhere. "StrOnlyOne_PerProject" and "StrOnlyOnePerProject" would
        /// be different lookups.
        /// </summary>
        public static string StrOnlyOne_PerProject {
            get {
                return ResourceManager.GetString("StrOnlyOne_PerProject", resourceCulture);
            }
        }

        public static string StrOnlyPenWithSolidColorBrushIfSupportedSoFar {
            get {
                return ResourceManager.GetString("StrOnlyPenWithSolidColorBrushIfSupportedSoFar", resourceCulture);
            }
        }

        public static string StrOpen {
            get {
                return ResourceManager.GetString("StrOpen", resourceCulture);
            }
        }

        public static string StrOpenFolderLocation {
            get {
                return ResourceManager.GetString("StrOpenFolderLocation", resourceCulture);
            }
        }

        public static string StrOpenFolderToViewReportFiles {
            get {
                return ResourceManager.GetString("StrOpenFolderToViewReportFiles", resourceCulture);
            }
        }

        public static string StrOperational {
            get {
                return ResourceManager.GetString("StrOperational", resourceCulture);
            }
        }

        public static string StrOperationCancelled {
            get {
                return ResourceManager.GetString("StrOperationCancelled", resourceCulture);
            }
        }

        public static string StrOptions_ {
            get {
                return ResourceManager.GetString("StrOptions_", resourceCulture);
            }
        }

        public static string StrOrientation {
            get {
                return ResourceManager.GetString("StrOrientation", resourceCulture);
            }
        }

        public static string StrOtherDevices {
            get {
                return ResourceManager.GetString("StrOtherDevices", resourceCulture);
            }
        }

        public static string StrOtherParameters {
            get {
                return ResourceManager.GetString("StrOtherParameters", resourceCulture);
            }
        }

        public static string StrOut {
            get {
                return ResourceManager.GetString("StrOut", resourceCulture);
            }
        }

        /// <summary>
        /// The literal repeats the property name's spelling exactly. Any change to the spelling of
        /// the literal must also be made to the name of the resource entry, or the lookup stops
        /// finding the text.
        /// </summary>
        public static string StrOutOfBoundries {
            get {
                return ResourceManager.GetString("StrOutOfBoundries", resourceCulture);
            }
        }

        public static string StrOutOfFreeAutoMemory_ {
            get {
                return ResourceManager.GetString("StrOutOfFreeAutoMemory_", resourceCulture);
            }
        }

        public static string StrOutOfFreeMemory {
            get {
                return ResourceManager.GetString("StrOutOfFreeMemory", resourceCulture);
            }
        }

        public static string StrOutOfRange {
            get {
                return ResourceManager.GetString("StrOutOfRange", resourceCulture);
            }
        }

        public static string StrOutputs {
            get {
                return ResourceManager.GetString("StrOutputs", resourceCulture);
            }
        }

        /// <summary>
        /// StrOver_write and StrOverwrite below differ by one underscore, so they are two keys.
        /// Each getter fetches only its own entry.
        /// </summary>
        public static string StrOver_write {
            get {
                return ResourceManager.GetString("StrOver_write", resourceCulture);
            }
        }

        public static string StrOverallProgress_0_ {
            get {
                return ResourceManager.GetString("StrOverallProgress_0_", resourceCulture);
            }
        }

        /// <summary>
        /// Like StrOutOfBoundries above, this key is matched by its literal as written. If the
        /// property name is edited, the literal must stay in line with the resource entry rather
        /// than with the new property name.
        /// </summary>
        public static string StrOverwiteProjectFolderDetails {
            get {
                return ResourceManager.GetString("StrOverwiteProjectFolderDetails", resourceCulture);
            }
        }

        public static string StrOverwrite {
            get {
                return ResourceManager.GetString("StrOverwrite", resourceCulture);
            }
        }

        public static string StrOverwriteExisting {
            get {
                return ResourceManager.GetString("StrOverwriteExisting", resourceCulture);
            }
        }

        /// <summary>
        /// Reading StrPage_0_Of_1_ gives the stored text for the current resourceCulture, with the
        /// _0_ and _1_ segments of the key playing no part beyond naming the entry.
        /// </summary>
        public static string StrPage_0_Of_1_ {
            get {
                return ResourceManager.GetString("StrPage_0_Of_1_", resourceCulture);
            }
        }

        public static string StrPageRangeIsNotValid {
            get {
                return ResourceManager.GetString("StrPageRangeIsNotValid", resourceCulture);
            }
        }

        public static string StrPageSelectBanksToExport {
            get {
                return ResourceManager.GetString("StrPageSelectBanksToExport", resourceCulture);
            }
        }

        public static string StrPageSelectColumnsToExport {
            get {
                return ResourceManager.GetString("StrPageSelectColumnsToExport", resourceCulture);
            }
        }

        public static string StrPageSetupFailed {
            get {
                return ResourceManager.GetString("StrPageSetupFailed", resourceCulture);
            }
        }

        public static string StrPanView {
            get {
                return ResourceManager.GetString("StrPanView", resourceCulture);
            }
        }

        public static string StrParameter {
            get {
                return ResourceManager.GetString("StrParameter", resourceCulture);
            }
        }

        /// <summary>
        /// The getter has no side effects beyond the lookup itself. It can be read from any point
        /// in the UI or error paths without affecting the other properties.
        /// </summary>
        public static string StrParameterEditingIsNotEnabled {
            get {
                return ResourceManager.GetString("StrParameterEditingIsNotEnabled", resourceCulture);
            }
        }

        public static string StrParameterNameMismatch {
            get {
                return ResourceManager.GetString("StrParameterNameMismatch", resourceCulture);
            }
        }

        public static string StrParameters {
            get {
                return ResourceManager.GetString("StrParameters", resourceCulture);
            }
        }

        public static string StrParasiticCompensation {
            get {
                return ResourceManager.GetString("StrParasiticCompensation", resourceCulture);
            }
        }

        public static string StrPasteAxesNames {
            get {
                return ResourceManager.GetString("StrPasteAxesNames", resourceCulture);
            }
        }

        public static string StrPasteDescriptions {
            get {
                return ResourceManager.GetString("StrPasteDescriptions", resourceCulture);
            }
        }

        public static string StrPath_ {
            get {
                return ResourceManager.GetString("StrPath_", resourceCulture);
            }
        }

        public static string StrPathNotSpecified {
            get {
                return ResourceManager.GetString("StrPathNotSpecified", resourceCulture);
            }
        }

        public static string StrPauseStep {
            get {
                return ResourceManager.GetString("StrPauseStep", resourceCulture);
            }
        }

        public static string StrPCMotion {
            get {
                return ResourceManager.GetString("StrPCMotion", resourceCulture);
            }
        }

        public static string StrPDFFiles {
            get {
                return ResourceManager.GetString("StrPDFFiles", resourceCulture);
            }
        }

        public static string StrPeriodicUpdateFailed_ {
            get {
                return ResourceManager.GetString("StrPeriodicUpdateFailed_", resourceCulture);
            }
        }

        public static string StrPhysical {
            get {
                return ResourceManager.GetString("StrPhysical", resourceCulture);
            }
        }

        public static string StrPhysicalParameters {
            get {
                return ResourceManager.GetString("StrPhysicalParameters", resourceCulture);
            }
        }

        public static string StrPleaseCreateACustomToolsetBeforeAddingContentToIt {
            get {
                return ResourceManager.GetString("StrPleaseCreateACustomToolsetBeforeAddingContentToIt", resourceCulture);
            }
        }

        public static string StrPleaseEnterANumberGEThan_0_ {
            get {
                return ResourceManager.GetString("StrPleaseEnterANumberGEThan_0_", resourceCulture);
            }
        }

        /// <summary>
        /// StrPleaseEnterANumberGEThan_0_ above, this property, StrPleaseEnterANumberLessThan_0_
        /// and StrPleaseEnterANumberLEThan_0_ are four independent keys. The caller's choice of
        /// property decides the text, and no getter here compares numbers or checks a bound.
        /// </summary>
        public static string StrPleaseEnterANumberGreaterThan_0_ {
            get {
                return ResourceManager.GetString("StrPleaseEnterANumberGreaterThan_0_", resourceCulture);
            }
        }

        public static string StrPleaseEnterANumberLessThan_0_ {
            get {
                return ResourceManager.GetString("StrPleaseEnterANumberLessThan_0_", resourceCulture);
            }
        }

        public static string StrPleaseEnterANumberLEThan_0_ {
            get {
                return ResourceManager.GetString("StrPleaseEnterANumberLEThan_0_", resourceCulture);
            }
        }

        public static string StrPleaseEnterAValueDifferentThan_0_ {
            get {
                return ResourceManager.GetString("StrPleaseEnterAValueDifferentThan_0_", resourceCulture);
            }
        }

        public static string StrPleaseOpenThe_0_ProgramInTheEditorAndEditItAfterConfirmingThisStep {
            get {
                return ResourceManager.GetString("StrPleaseOpenThe_0_ProgramInTheEditorAndEditItAfterConfirmingThisStep", resourceCulture);
            }
        }

        public static string StrPleaseSelectColumnsToImport_0_ {
            get {
                return ResourceManager.GetString("StrPleaseSelectColumnsToImport_0_", resourceCulture);
            }
        }

        public static string StrPleaseSelectColumnWithAxesNames {
            get {
                return ResourceManager.GetString("StrPleaseSelectColumnWithAxesNames", resourceCulture);
            }
        }

        public static string StrPleaseSelectColumnWithDescriptions {
            get {
                return ResourceManager.GetString("StrPleaseSelectColumnWithDescriptions", resourceCulture);
            }
        }

        public static string StrPleaseSpecifyDiffentNameForImportedTypes_ {
            get {
                return ResourceManager.GetString("StrPleaseSpecifyDiffentNameForImportedTypes_", resourceCulture);
            }
        }

        public static string StrPlugins {
            get {
                return ResourceManager.GetString("StrPlugins", resourceCulture);
            }
        }

        public static string StrPosition {
            get {
                return ResourceManager.GetString("StrPosition", resourceCulture);
            }
        }

        /// <summary>
        /// StrPositionMPOSUNITS is looked up under exactly that literal, upper-case part included.
        /// The getter does not change the case of the key in any way.
        /// </summary>
        public static string StrPositionMPOSUNITS {
            get {
                return ResourceManager.GetString("StrPositionMPOSUNITS", resourceCulture);
            }
        }

        public static string StrPositiveValueExpected {
            get {
                return ResourceManager.GetString("StrPositiveValueExpected", resourceCulture);
            }
        }

        public static string StrPreOperational {
            get {
                return ResourceManager.GetString("StrPreOperational", resourceCulture);
            }
        }

        public static string StrPreOpToSafeOp {
            get {
                return ResourceManager.GetString("StrPreOpToSafeOp", resourceCulture);
            }
        }

        public static string StrPressNextToContinue {
            get {
                return ResourceManager.GetString("StrPressNextToContinue", resourceCulture);
            }
        }

        public static string StrPreview {
            get {
                return ResourceManager.GetString("StrPreview", resourceCulture);
            }
        }

        /// <summary>
        /// StrPreview_ and StrPreview above are distinct entries, separated only by the trailing
        /// underscore in the key.
        /// </summary>
        public static string StrPreview_ {
            get {
                return ResourceManager.GetString("StrPreview_", resourceCulture);
            }
        }

        public static string StrPreviewImportedDescriptions {
            get {
                return ResourceManager.GetString("StrPreviewImportedDescriptions", resourceCulture);
            }
        }

        public static string StrPrintFailed {
            get {
                return ResourceManager.GetString("StrPrintFailed", resourceCulture);
            }
        }

        public static string StrPrintPreviewFailed {
            get {
                return ResourceManager.GetString("StrPrintPreviewFailed", resourceCulture);
            }
        }

        public static string StrProcessing_0_ {
            get {
                return ResourceManager.GetString("StrProcessing_0_", resourceCulture);
            }
        }

        public static string StrProcessNumber {
            get {
                return ResourceManager.GetString("StrProcessNumber", resourceCulture);
            }
        }

        public static string StrProductNumber {
            get {
                return ResourceManager.GetString("StrProductNumber", resourceCulture);
            }
        }

        public static string StrProgram {
            get {
                return ResourceManager.GetString("StrProgram", resourceCulture);
            }
        }

        public static string StrProgram_0_HasErrors {
            get {
                return ResourceManager.GetString("StrProgram_0_HasErrors", resourceCulture);
            }
        }

        public static string StrProgram_0_HasNotBeenRun {
            get {
                return ResourceManager.GetString("StrProgram_0_HasNotBeenRun", resourceCulture);
            }
        }

        public static string StrProgram_0_IsBeingDebugged {
            get {
                return ResourceManager.GetString("StrProgram_0_IsBeingDebugged", resourceCulture);
            }
        }

        /// <summary>
        /// The key mixes lower-case "of" and "type" with the _0_ and _1_ segments. It is still one
        /// literal, passed whole to GetString, and must match the entry name in full.
        /// </summary>
        public static string StrProgram_0_of_type_1_NotSynchronizable {
            get {
                return ResourceManager.GetString("StrProgram_0_of_type_1_NotSynchronizable", resourceCulture);
            }
        }

        public static string StrProgram0isStillRunning {
            get {
                return ResourceManager.GetString("StrProgram0isStillRunning", resourceCulture);
            }
        }

        public static string StrProgramIsLocked {
            get {
                return ResourceManager.GetString("StrProgramIsLocked", resourceCulture);
            }
        }

        public static string StrProgramIsNotEditable {
            get {
                return ResourceManager.GetString("StrProgramIsNotEditable", resourceCulture);
            }
        }

        public static string StrProgrammingLanguage_ {
            get {
                return ResourceManager.GetString("StrProgrammingLanguage_", resourceCulture);
            }
        }

        public static string StrProgramName {
            get {
                return ResourceManager.GetString("StrProgramName", resourceCulture);
            }
        }

        /// <summary>
        /// StrProgramName_ and StrProgramName above point at two separate entries. Selecting the
        /// wrong one still compiles and returns text, just from the other entry.
        /// </summary>
        public static string StrProgramName_ {
            get {
                return ResourceManager.GetString("StrProgramName_", resourceCulture);
            }
        }

        public static string StrPrograms {
            get {
                return ResourceManager.GetString("StrPrograms", resourceCulture);
            }
        }

        public static string StrProgramsAreNotSynchronized {
            get {
                return ResourceManager.GetString("StrProgramsAreNotSynchronized", resourceCulture);
            }
        }

        public static string StrProgramVar {
            get {
                return ResourceManager.GetString("StrProgramVar", resourceCulture);
            }
        }

        public static string StrProjectCannotBeLoaded {
            get {
                return ResourceManager.GetString("StrProjectCannotBeLoaded", resourceCulture);
            }
        }

        public static string StrProjectContents_ {
            get {
                return ResourceManager.GetString("StrProjectContents_", resourceCulture);
            }
        }

        public static string StrProjectEncryptionNotAvailable {
            get {
                return ResourceManager.GetString("StrProjectEncryptionNotAvailable", resourceCulture);
            }
        }

        public static string StrProjectLoadingWillBeCancelled {
            get {
                return ResourceManager.GetString("StrProjectLoadingWillBeCancelled", resourceCulture);
            }
        }

        public static string StrProjectName_ {
            get {
                return ResourceManager.GetString("StrProjectName_", resourceCulture);
            }
        }

        /// <summary>
        /// Even for this long key there is only one GetString call with the current
        /// resourceCulture. The returned text reflects the culture at the time of the read, not the
        /// time the message is later shown.
        /// </summary>
        public static string StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode {
            get {
                return ResourceManager.GetString("StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode", resourceCulture);
            }
        }

        public static string StrProjects {
            get {
                return ResourceManager.GetString("StrProjects", resourceCulture);
            }
        }

        public static string StrProperties {
            get {
                return ResourceManager.GetString("StrProperties", resourceCulture);
            }
        }

        /// <summary>
        /// StrProperties_ and StrProperties above follow the same pattern as the other
        /// trailing-underscore pairs: two literals, two lookups, two independent texts.
        /// </summary>
        public static string StrProperties_ {
            get {
                return ResourceManager.GetString("StrProperties_", resourceCulture);
            }
        }

        public static string StrPropertiesToExport_ {
            get {
                return ResourceManager.GetString("StrPropertiesToExport_", resourceCulture);
            }
        }

        public static string StrQuoted_0_ {
            get {
                return ResourceManager.GetString("StrQuoted_0_", resourceCulture);
            }
        }

        public static string StrRaised {
            get {
                return ResourceManager.GetString("StrRaised", resourceCulture);
            }
        }

        public static string StrRange {
            get {
                return ResourceManager.GetString("StrRange", resourceCulture);
            }
        }

        /// <summary>
        /// StrRange_ and StrRange above are separate keys. Changing the stored text for one leaves
        /// what the other returns unchanged.
        /// </summary>
        public static string StrRange_ {
            get {
                return ResourceManager.GetString("StrRange_", resourceCulture);
            }
        }

        public static string StrRangeExceedsMaximumSize_LowerTheStartAddressOrNumberOfValues_ {
            get {
                return ResourceManager.GetString("StrRangeExceedsMaximumSize_LowerTheStartAddressOrNumberOfValues_", resourceCulture);
            }
        }

        public static string StrRangeExceedsTableSizeLowerTheStartAddressOrNumberOfRowsOrColumns {
            get {
                return ResourceManager.GetString("StrRangeExceedsTableSizeLowerTheStartAddressOrNumberOfRowsOrColumns", resourceCulture);
            }
        }

        public static string StrRangeIsNotAvailable_HasUserDefinedEntriesInsideTheSlectedRange_ {
            get {
                return ResourceManager.GetString("StrRangeIsNotAvailable_HasUserDefinedEntriesInsideTheSlectedRange_", resourceCulture);
            }
        }

        public static string StrRangeIsNotBigEnoughForCurrentlyDefinedAutoEntries {
            get {
                return ResourceManager.GetString("StrRangeIsNotBigEnoughForCurrentlyDefinedAutoEntries", resourceCulture);
            }
        }

        public static string StrRangeStartValueMustBeGreater {
            get {
                return ResourceManager.GetString("StrRangeStartValueMustBeGreater", resourceCulture);
            }
        }

        public static string StrRatio {
            get {
                return ResourceManager.GetString("StrRatio", resourceCulture);
            }
        }

        public static string StrRead_onlyTypeMismatch_0_Vs_1_ {
            get {
                return ResourceManager.GetString("StrRead_onlyTypeMismatch_0_Vs_1_", resourceCulture);
            }
        }

        /// <summary>
        /// StrRead_onlyTypeMismatchFor0_1_Vs_2_ and StrRead_onlyTypeMismatch_0_Vs_1_ above are
        /// distinct keys, like the StrOffsetMismatch pair. Which one applies is decided by the
        /// caller.
        /// </summary>
        public static string StrRead_onlyTypeMismatchFor0_1_Vs_2_ {
            get {
                return ResourceManager.GetString("StrRead_onlyTypeMismatchFor0_1_Vs_2_", resourceCulture);
            }
        }

        public static string StrReadAll {
            get {
                return ResourceManager.GetString("StrReadAll", resourceCulture);
            }
        }

        public static string StrReadAndWrite {
            get {
                return ResourceManager.GetString("StrReadAndWrite", resourceCulture);
            }
        }

        public static string StrReadAndWriteAll {
            get {
                return ResourceManager.GetString("StrReadAndWriteAll", resourceCulture);
            }
        }

        public static string StrReading_0_ {
            get {
                return ResourceManager.GetString("StrReading_0_", resourceCulture);
            }
        }

        public static string StrReadOnly {
            get {
                return ResourceManager.GetString("StrReadOnly", resourceCulture);
            }
        }

        public static string StrReadOnlyAll {
            get {
                return ResourceManager.GetString("StrReadOnlyAll", resourceCulture);
            }
        }

        public static string StrReady {
            get {
                return ResourceManager.GetString("StrReady", resourceCulture);
            }
        }

        public static string StrReal_sizeIcons {
            get {
                return ResourceManager.GetString("StrReal_sizeIcons", resourceCulture);
            }
        }

        public static string StrRealTimeBasicLibrary {
            get {
                return ResourceManager.GetString("StrRealTimeBasicLibrary", resourceCulture);
            }
        }

        public static string StrRecent {
            get {
                return ResourceManager.GetString("StrRecent", resourceCulture);
            }
        }

        public static string StrRecent_ {
            get {
                return ResourceManager.GetString("StrRecent_", resourceCulture);
            }
        }

        /// <summary>
        /// StrRecent, StrRecent_ and StrRecentProjects___ are three keys. The underscores count as
        /// characters, so each getter reaches a different entry.
        /// </summary>
        public static string StrRecentProjects___ {
            get {
                return ResourceManager.GetString("StrRecentProjects___", resourceCulture);
            }
        }

        public static string StrRecipeData {
            get {
                return ResourceManager.GetString("StrRecipeData", resourceCulture);
            }
        }

        public static string StrRedo {
            get {
                return ResourceManager.GetString("StrRedo", resourceCulture);
            }
        }

        /// <summary>
        /// StrRedo_0_ is a separate key from StrRedo above. This getter returns its own entry's
        /// text without inserting anything into it.
        /// </summary>
        public static string StrRedo_0_ {
            get {
                return ResourceManager.GetString("StrRedo_0_", resourceCulture);
            }
        }

        public static string StrReducedSpeed {
            get {
                return ResourceManager.GetString("StrReducedSpeed", resourceCulture);
            }
        }

        public static string StrReference {
            get {
                return ResourceManager.GetString("StrReference", resourceCulture);
            }
        }

        public static string StrReferencedType_0_CanNotBeExported_ {
            get {
                return ResourceManager.GetString("StrReferencedType_0_CanNotBeExported_", resourceCulture);
            }
        }

        public static string StrReInitializeDevices {
            get {
                return ResourceManager.GetString("StrReInitializeDevices", resourceCulture);
            }
        }

        public static string StrReInitializeDrives {
            get {
                return ResourceManager.GetString("StrReInitializeDrives", resourceCulture);
            }
        }

        public static string StrReleaseNotes {
            get {
                return ResourceManager.GetString("StrReleaseNotes", resourceCulture);
            }
        }

        /// <summary>
        /// StrReleaseNotes_UC has its own key and does not read from StrReleaseNotes. Any relation
        /// between the two texts exists only in the resource entries.
        /// </summary>
        public static string StrReleaseNotes_UC {
            get {
                return ResourceManager.GetString("StrReleaseNotes_UC", resourceCulture);
            }
        }

        public static string StrReloadTheData {
            get {
                return ResourceManager.GetString("StrReloadTheData", resourceCulture);
            }
        }

        public static string StrRemove {
            get {
                return ResourceManager.GetString("StrRemove", resourceCulture);
            }
        }

        public static string StrRemoveBitField {
            get {
                return ResourceManager.GetString("StrRemoveBitField", resourceCulture);
            }
        }

        public static string StrRemoveCategory {
            get {
                return ResourceManager.GetString("StrRemoveCategory", resourceCulture);
            }
        }

        public static string StrRemoveComponents {
            get {
                return ResourceManager.GetString("StrRemoveComponents", resourceCulture);
            }
        }

        public static string StrRemoveEnum {
            get {
                return ResourceManager.GetString("StrRemoveEnum", resourceCulture);
            }
        }

        /// <summary>
        /// As with every property here, a read returns a string for the culture held in
        /// resourceCulture at that moment. Setting the field afterwards does not change strings
        /// already returned.
        /// </summary>
        public static string StrRemoveGlobalVariable {
            get {
                return ResourceManager.GetString("StrRemoveGlobalVariable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Click Browse to select the file to import..
        /// </summary>
        public static string StrClickBrowseToSelectImportFile {
            // This getter comes after the StrRemove... group although its key starts with
            // StrClick. Its position has no effect, because the lookup goes only by the literal,
            // which here also matches the property name.
            get {
                return ResourceManager.GetString("StrClickBrowseToSelectImportFile", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
