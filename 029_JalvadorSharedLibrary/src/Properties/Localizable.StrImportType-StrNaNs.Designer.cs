namespace Jalvador.SharedLibrary.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Localizable
    {
        public static string StrImportType
        {
            get => ResourceManager.GetString("StrImportType", resourceCulture);
        }

        public static string StrImportTypes
        {
            get => ResourceManager.GetString("StrImportTypes", resourceCulture);
        }

        public static string StrImportTypesFrom_
        {
            get => ResourceManager.GetString("StrImportTypesFrom_", resourceCulture);
        }

        public static string StrImportVariables
        {
            get => ResourceManager.GetString("StrImportVariables", resourceCulture);
        }

        public static string StrImportVariablesFrom_
        {
            get => ResourceManager.GetString("StrImportVariablesFrom_", resourceCulture);
        }

        public static string StrIn
        {
            get => ResourceManager.GetString("StrIn", resourceCulture);
        }

        public static string StrIn_placeEditOf_0_NotSupported
        {
            get => ResourceManager.GetString("StrIn_placeEditOf_0_NotSupported", resourceCulture);
        }

        public static string StrIncorrectControlTypeForToolFactory
        {
            get => ResourceManager.GetString("StrIncorrectControlTypeForToolFactory", resourceCulture);
        }

        public static string StrIncorrectExpressionX
        {
            get => ResourceManager.GetString("StrIncorrectExpressionX", resourceCulture);
        }

        public static string StrIncorrectStateId
        {
            get => ResourceManager.GetString("StrIncorrectStateId", resourceCulture);
        }

        public static string StrIncorrectTableRange
        {
            get => ResourceManager.GetString("StrIncorrectTableRange", resourceCulture);
        }

        public static string StrIncorrectToolNamePrefix
        {
            get => ResourceManager.GetString("StrIncorrectToolNamePrefix", resourceCulture);
        }

        public static string StrIncorrectToolNameSuffix
        {
            get => ResourceManager.GetString("StrIncorrectToolNameSuffix", resourceCulture);
        }

        public static string StrIncorrectUIInfoForSerialization
        {
            get => ResourceManager.GetString("StrIncorrectUIInfoForSerialization", resourceCulture);
        }

        public static string StrIndex
        {
            get => ResourceManager.GetString("StrIndex", resourceCulture);
        }

        public static string StrInformation
        {
            get => ResourceManager.GetString("StrInformation", resourceCulture);
        }

        public static string StrInformationForDrive_0_IsNotAvailable_
        {
            get => ResourceManager.GetString("StrInformationForDrive_0_IsNotAvailable_", resourceCulture);
        }

        public static string String2
        {
            get => ResourceManager.GetString("String2", resourceCulture);
        }

        public static string StrInit
        {
            get => ResourceManager.GetString("StrInit", resourceCulture);
        }

        public static string StrInitializingDevice
        {
            get => ResourceManager.GetString("StrInitializingDevice", resourceCulture);
        }

        public static string StrInitializingDevices___
        {
            get => ResourceManager.GetString("StrInitializingDevices___", resourceCulture);
        }

        public static string StrInitializingDrive
        {
            get => ResourceManager.GetString("StrInitializingDrive", resourceCulture);
        }

        public static string StrInitializingDrives___
        {
            get => ResourceManager.GetString("StrInitializingDrives___", resourceCulture);
        }

        public static string StrInitialValue
        {
            get => ResourceManager.GetString("StrInitialValue", resourceCulture);
        }

        public static string StrInitialValueIsNotValid_
        {
            get => ResourceManager.GetString("StrInitialValueIsNotValid_", resourceCulture);
        }

        public static string StrInitialValueMismatch_0_Vs_1_
        {
            get => ResourceManager.GetString("StrInitialValueMismatch_0_Vs_1_", resourceCulture);
        }

        public static string StrInitialValueMismatchFor0_1_Vs_2_
        {
            get => ResourceManager.GetString("StrInitialValueMismatchFor0_1_Vs_2_", resourceCulture);
        }

        public static string StrInitToPreOp
        {
            get => ResourceManager.GetString("StrInitToPreOp", resourceCulture);
        }

        public static string StrInputs
        {
            get => ResourceManager.GetString("StrInputs", resourceCulture);
        }

        public static string StrInsertControllerData
        {
            get => ResourceManager.GetString("StrInsertControllerData", resourceCulture);
        }

        public static string StrInsertingLine
        {
            get => ResourceManager.GetString("StrInsertingLine", resourceCulture);
        }

        public static string StrInsertingLine_0_
        {
            get => ResourceManager.GetString("StrInsertingLine_0_", resourceCulture);
        }

        public static string StrInstall_
        {
            get => ResourceManager.GetString("StrInstall_", resourceCulture);
        }

        public static string StrInternal
        {
            get => ResourceManager.GetString("StrInternal", resourceCulture);
        }

        public static string StrInvalidArgumentType
        {
            get => ResourceManager.GetString("StrInvalidArgumentType", resourceCulture);
        }

        public static string StrInvalidCharacterInEditor
        {
            get => ResourceManager.GetString("StrInvalidCharacterInEditor", resourceCulture);
        }

        public static string StrInvalidCharacters
        {
            get => ResourceManager.GetString("StrInvalidCharacters", resourceCulture);
        }

        public static string StrInvalidEncodedSymbol
        {
            get => ResourceManager.GetString("StrInvalidEncodedSymbol", resourceCulture);
        }

        public static string StrInvalidFormat
        {
            get => ResourceManager.GetString("StrInvalidFormat", resourceCulture);
        }

        public static string StrInvalidFormat_ANumberOrX_YExpected
        {
            get => ResourceManager.GetString("StrInvalidFormat_ANumberOrX_YExpected", resourceCulture);
        }

        public static string StrInvalidIPAddressSpecified
        {
            get => ResourceManager.GetString("StrInvalidIPAddressSpecified", resourceCulture);
        }

        public static string StrInvalidItemSpecified
        {
            get => ResourceManager.GetString("StrInvalidItemSpecified", resourceCulture);
        }

        public static string StrInvalidName
        {
            get => ResourceManager.GetString("StrInvalidName", resourceCulture);
        }

        public static string StrInvalidOrOverlappingTABLERangeSelectedForDataCapture_
        {
            get => ResourceManager.GetString("StrInvalidOrOverlappingTABLERangeSelectedForDataCapture_", resourceCulture);
        }

        public static string StrInvalidProjectKeyRegistryFile
        {
            get => ResourceManager.GetString("StrInvalidProjectKeyRegistryFile", resourceCulture);
        }

        public static string StrInvalidRange
        {
            get => ResourceManager.GetString("StrInvalidRange", resourceCulture);
        }

        public static string StrInvalidRangeSelected_
        {
            get => ResourceManager.GetString("StrInvalidRangeSelected_", resourceCulture);
        }

        public static string StrInvalidReference
        {
            get => ResourceManager.GetString("StrInvalidReference", resourceCulture);
        }

        public static string StrInvalidScalingGroupSpecified
        {
            get => ResourceManager.GetString("StrInvalidScalingGroupSpecified", resourceCulture);
        }

        public static string StrInvalidScalingModeSpecified
        {
            get => ResourceManager.GetString("StrInvalidScalingModeSpecified", resourceCulture);
        }

        public static string StrInvalidToolName_0_InContextOf_1_
        {
            get => ResourceManager.GetString("StrInvalidToolName_0_InContextOf_1_", resourceCulture);
        }

        public static string StrInvalidValue_0
        {
            get => ResourceManager.GetString("StrInvalidValue_0", resourceCulture);
        }

        public static string StrInvalidXAMLNameProvided
        {
            get => ResourceManager.GetString("StrInvalidXAMLNameProvided", resourceCulture);
        }

        public static string StrInverter
        {
            get => ResourceManager.GetString("StrInverter", resourceCulture);
        }

        public static string StrInverter_0_
        {
            get => ResourceManager.GetString("StrInverter_0_", resourceCulture);
        }

        public static string StrIO
        {
            get => ResourceManager.GetString("StrIO", resourceCulture);
        }

        public static string StrIOLines
        {
            get => ResourceManager.GetString("StrIOLines", resourceCulture);
        }

        public static string StrIOHardwareDevicesToShow
        {
            get => ResourceManager.GetString("StrIOHardwareDevicesToShow", resourceCulture);
        }

        public static string StrIOPoint
        {
            get => ResourceManager.GetString("StrIOPoint", resourceCulture);
        }

        public static string StrIOPointNotFound
        {
            get => ResourceManager.GetString("StrIOPointNotFound", resourceCulture);
        }

        public static string StrIOs
        {
            get => ResourceManager.GetString("StrIOs", resourceCulture);
        }

        public static string StrIPAddress
        {
            get => ResourceManager.GetString("StrIPAddress", resourceCulture);
        }

        public static string StrIPConfiguration
        {
            get => ResourceManager.GetString("StrIPConfiguration", resourceCulture);
        }

        public static string StrIsometricView
        {
            get => ResourceManager.GetString("StrIsometricView", resourceCulture);
        }

        public static string StrItemDescriptorAlreadyHasProgramEditorContextAssigned
        {
            get => ResourceManager.GetString("StrItemDescriptorAlreadyHasProgramEditorContextAssigned", resourceCulture);
        }

        public static string StrItemsOfThatTypeCanOnlyBeCreatedOnSDCard
        {
            get => ResourceManager.GetString("StrItemsOfThatTypeCanOnlyBeCreatedOnSDCard", resourceCulture);
        }

        public static string StrJogAcceleration
        {
            get => ResourceManager.GetString("StrJogAcceleration", resourceCulture);
        }

        public static string StrJogI_O
        {
            get => ResourceManager.GetString("StrJogI_O", resourceCulture);
        }

        public static string StrJogSpeed
        {
            get => ResourceManager.GetString("StrJogSpeed", resourceCulture);
        }

        public static string StrKeepExisting
        {
            get => ResourceManager.GetString("StrKeepExisting", resourceCulture);
        }

        public static string StrKeepTheItemsAndRemoveTheGroupOnly
        {
            get => ResourceManager.GetString("StrKeepTheItemsAndRemoveTheGroupOnly", resourceCulture);
        }

        public static string StrKeyword
        {
            get => ResourceManager.GetString("StrKeyword", resourceCulture);
        }

        public static string StrKeywords
        {
            get => ResourceManager.GetString("StrKeywords", resourceCulture);
        }

        public static string StrKnownTag_ALARM
        {
            get => ResourceManager.GetString("StrKnownTag_ALARM", resourceCulture);
        }

        public static string StrKnownTag_CAM
        {
            get => ResourceManager.GetString("StrKnownTag_CAM", resourceCulture);
        }

        public static string StrKnownTag_CONFIG
        {
            get => ResourceManager.GetString("StrKnownTag_CONFIG", resourceCulture);
        }

        public static string StrKnownTag_FILES
        {
            get => ResourceManager.GetString("StrKnownTag_FILES", resourceCulture);
        }

        public static string StrKnownTag_HMI
        {
            get => ResourceManager.GetString("StrKnownTag_HMI", resourceCulture);
        }

        public static string StrKnownTag_IEC_61131_3
        {
            get => ResourceManager.GetString("StrKnownTag_IEC_61131_3", resourceCulture);
        }

        public static string StrKnownTag_LIBRARY
        {
            get => ResourceManager.GetString("StrKnownTag_LIBRARY", resourceCulture);
        }

        public static string StrKnownTag_PACKAGING
        {
            get => ResourceManager.GetString("StrKnownTag_PACKAGING", resourceCulture);
        }

        public static string StrKnownTag_REAL_TIME
        {
            get => ResourceManager.GetString("StrKnownTag_REAL_TIME", resourceCulture);
        }

        public static string StrKnownTag_RECIPE
        {
            get => ResourceManager.GetString("StrKnownTag_RECIPE", resourceCulture);
        }

        public static string StrKnownTag_ROBOTICS
        {
            get => ResourceManager.GetString("StrKnownTag_ROBOTICS", resourceCulture);
        }

        public static string StrKnownTag_MINOLIN
        {
            get => ResourceManager.GetString("StrKnownTag_MINOLIN", resourceCulture);
        }

        public static string StrLargeIcons
        {
            get => ResourceManager.GetString("StrLargeIcons", resourceCulture);
        }

        public static string StrLastPointOf_
        {
            get => ResourceManager.GetString("StrLastPointOf_", resourceCulture);
        }

        public static string StrLeft
        {
            get => ResourceManager.GetString("StrLeft", resourceCulture);
        }

        public static string StrLeftView
        {
            get => ResourceManager.GetString("StrLeftView", resourceCulture);
        }

        public static string StrLibraryName_
        {
            get => ResourceManager.GetString("StrLibraryName_", resourceCulture);
        }

        public static string StrLight
        {
            get => ResourceManager.GetString("StrLight", resourceCulture);
        }

        public static string StrLine
        {
            get => ResourceManager.GetString("StrLine", resourceCulture);
        }

        public static string StrLine_0_IsNotCachedAndCannotBeChanged
        {
            get => ResourceManager.GetString("StrLine_0_IsNotCachedAndCannotBeChanged", resourceCulture);
        }

        public static string StrLineCountShouldBe1OrMore
        {
            get => ResourceManager.GetString("StrLineCountShouldBe1OrMore", resourceCulture);
        }

        public static string StrLineIndeces
        {
            get => ResourceManager.GetString("StrLineIndeces", resourceCulture);
        }

        public static string StrList
        {
            get => ResourceManager.GetString("StrList", resourceCulture);
        }

        public static string StrLn
        {
            get => ResourceManager.GetString("StrLn", resourceCulture);
        }

        public static string StrLoad
        {
            get => ResourceManager.GetString("StrLoad", resourceCulture);
        }

        public static string StrLoadDefaults
        {
            get => ResourceManager.GetString("StrLoadDefaults", resourceCulture);
        }

        public static string StrLoadDesktopLayout
        {
            get => ResourceManager.GetString("StrLoadDesktopLayout", resourceCulture);
        }

        public static string StrLoadFunctionalitiesSettings
        {
            get => ResourceManager.GetString("StrLoadFunctionalitiesSettings", resourceCulture);
        }

        public static string StrLoading_
        {
            get => ResourceManager.GetString("StrLoading_", resourceCulture);
        }

        public static string StrLoading_PleaseWait_
        {
            get => ResourceManager.GetString("StrLoading_PleaseWait_", resourceCulture);
        }

        public static string StrLoadingContent___
        {
            get => ResourceManager.GetString("StrLoadingContent___", resourceCulture);
        }

        public static string StrLoadingListOfAvailableFunctionsFrom_0
        {
            get => ResourceManager.GetString("StrLoadingListOfAvailableFunctionsFrom_0", resourceCulture);
        }

        public static string StrLoadingOfTheOneDriveFolder_0_Fail_
        {
            get => ResourceManager.GetString("StrLoadingOfTheOneDriveFolder_0_Fail_", resourceCulture);
        }

        public static string StrLoadToolConfiguration
        {
            get => ResourceManager.GetString("StrLoadToolConfiguration", resourceCulture);
        }

        public static string StrLocation
        {
            get => ResourceManager.GetString("StrLocation", resourceCulture);
        }

        public static string StrLogarithmicScaleHelperInitializedWithWrongRange_0_1_
        {
            get => ResourceManager.GetString("StrLogarithmicScaleHelperInitializedWithWrongRange_0_1_", resourceCulture);
        }

        public static string StrMainToolset
        {
            get => ResourceManager.GetString("StrMainToolset", resourceCulture);
        }

        public static string StrManage
        {
            get => ResourceManager.GetString("StrManage", resourceCulture);
        }

        public static string StrManage___
        {
            get => ResourceManager.GetString("StrManage___", resourceCulture);
        }

        public static string StrMarkUnmarkAll
        {
            get => ResourceManager.GetString("StrMarkUnmarkAll", resourceCulture);
        }

        public static string StrMasterAxis
        {
            get => ResourceManager.GetString("StrMasterAxis", resourceCulture);
        }

        public static string StrMasterState_0
        {
            get => ResourceManager.GetString("StrMasterState_0", resourceCulture);
        }

        public static string StrMax
        {
            get => ResourceManager.GetString("StrMax", resourceCulture);
        }

        public static string StrMaxBatchVariablesExceeded
        {
            get => ResourceManager.GetString("StrMaxBatchVariablesExceeded", resourceCulture);
        }

        public static string StrMaximumAcceleration
        {
            get => ResourceManager.GetString("StrMaximumAcceleration", resourceCulture);
        }

        public static string StrMaximumJerk
        {
            get => ResourceManager.GetString("StrMaximumJerk", resourceCulture);
        }

        public static string StrMaximumLengthExceededLineWasSplit
        {
            get => ResourceManager.GetString("StrMaximumLengthExceededLineWasSplit", resourceCulture);
        }

        public static string StrMaximumSpeed
        {
            get => ResourceManager.GetString("StrMaximumSpeed", resourceCulture);
        }

        public static string StrMaximumTorque
        {
            get => ResourceManager.GetString("StrMaximumTorque", resourceCulture);
        }

        public static string StrMaxPageRangesShouldBeAtLeast1
        {
            get => ResourceManager.GetString("StrMaxPageRangesShouldBeAtLeast1", resourceCulture);
        }

        public static string StrMaxPageShouldBeAtLeast1
        {
            get => ResourceManager.GetString("StrMaxPageShouldBeAtLeast1", resourceCulture);
        }

        public static string StrMaxParams
        {
            get => ResourceManager.GetString("StrMaxParams", resourceCulture);
        }

        public static string StrMaxSize_
        {
            get => ResourceManager.GetString("StrMaxSize_", resourceCulture);
        }

        public static string StrMaxValue_
        {
            get => ResourceManager.GetString("StrMaxValue_", resourceCulture);
        }

        public static string StrMaxValue_0_
        {
            get => ResourceManager.GetString("StrMaxValue_0_", resourceCulture);
        }

        public static string StrMC4XXProtocolTextFileLoader
        {
            get => ResourceManager.GetString("StrMC4XXProtocolTextFileLoader", resourceCulture);
        }

        public static string StrMCAxis_
        {
            get => ResourceManager.GetString("StrMCAxis_", resourceCulture);
        }

        public static string StrMCAxis_0
        {
            get => ResourceManager.GetString("StrMCAxis_0", resourceCulture);
        }

        public static string StrMCConfigFile
        {
            get => ResourceManager.GetString("StrMCConfigFile", resourceCulture);
        }

        public static string StrMemberMismatch_0_Vs_1_
        {
            get => ResourceManager.GetString("StrMemberMismatch_0_Vs_1_", resourceCulture);
        }

        public static string StrMemberMismatchFor0_1_Vs_2_
        {
            get => ResourceManager.GetString("StrMemberMismatchFor0_1_Vs_2_", resourceCulture);
        }

        public static string StrMembersMismatch
        {
            get => ResourceManager.GetString("StrMembersMismatch", resourceCulture);
        }

        public static string StrMerge
        {
            get => ResourceManager.GetString("StrMerge", resourceCulture);
        }

        public static string StrMerged
        {
            get => ResourceManager.GetString("StrMerged", resourceCulture);
        }

        public static string StrMessage
        {
            get => ResourceManager.GetString("StrMessage", resourceCulture);
        }

        public static string StrMiddle
        {
            get => ResourceManager.GetString("StrMiddle", resourceCulture);
        }

        public static string StrMiddleLeft
        {
            get => ResourceManager.GetString("StrMiddleLeft", resourceCulture);
        }

        public static string StrMiddleRight
        {
            get => ResourceManager.GetString("StrMiddleRight", resourceCulture);
        }

        public static string StrMillimeters_
        {
            get => ResourceManager.GetString("StrMillimeters_", resourceCulture);
        }

        public static string StrMin
        {
            get => ResourceManager.GetString("StrMin", resourceCulture);
        }

        public static string StrMinPageShouldBeAtLeast1
        {
            get => ResourceManager.GetString("StrMinPageShouldBeAtLeast1", resourceCulture);
        }

        public static string StrMinParams
        {
            get => ResourceManager.GetString("StrMinParams", resourceCulture);
        }

        public static string StrMinValue_
        {
            get => ResourceManager.GetString("StrMinValue_", resourceCulture);
        }

        public static string StrMinValue_0_
        {
            get => ResourceManager.GetString("StrMinValue_0_", resourceCulture);
        }

        public static string StrMismatch
        {
            get => ResourceManager.GetString("StrMismatch", resourceCulture);
        }

        public static string StrMissingData
        {
            get => ResourceManager.GetString("StrMissingData", resourceCulture);
        }

        public static string StrMissingDividendInExpression
        {
            get => ResourceManager.GetString("StrMissingDividendInExpression", resourceCulture);
        }

        public static string StrMissingDivisorInExpression
        {
            get => ResourceManager.GetString("StrMissingDivisorInExpression", resourceCulture);
        }

        public static string StrMissingFile
        {
            get => ResourceManager.GetString("StrMissingFile", resourceCulture);
        }

        public static string StrMissingFile_
        {
            get => ResourceManager.GetString("StrMissingFile_", resourceCulture);
        }

        public static string StrMissingKeyForGroupX
        {
            get => ResourceManager.GetString("StrMissingKeyForGroupX", resourceCulture);
        }

        public static string StrMixed
        {
            get => ResourceManager.GetString("StrMixed", resourceCulture);
        }

        public static string StrMixedValues
        {
            get => ResourceManager.GetString("StrMixedValues", resourceCulture);
        }

        public static string StrMmPerRevolution
        {
            get => ResourceManager.GetString("StrMmPerRevolution", resourceCulture);
        }

        public static string StrModbus
        {
            get => ResourceManager.GetString("StrModbus", resourceCulture);
        }

        public static string StrModel
        {
            get => ResourceManager.GetString("StrModel", resourceCulture);
        }

        public static string StrModifier
        {
            get => ResourceManager.GetString("StrModifier", resourceCulture);
        }

        public static string StrModifierValue
        {
            get => ResourceManager.GetString("StrModifierValue", resourceCulture);
        }

        public static string StrModify_
        {
            get => ResourceManager.GetString("StrModify_", resourceCulture);
        }

        public static string StrModify_0_1_
        {
            get => ResourceManager.GetString("StrModify_0_1_", resourceCulture);
        }

        public static string StrModule
        {
            get => ResourceManager.GetString("StrModule", resourceCulture);
        }

        public static string StrModule_0_
        {
            get => ResourceManager.GetString("StrModule_0_", resourceCulture);
        }

        public static string StrModule_0_Slot_0_
        {
            get => ResourceManager.GetString("StrModule_0_Slot_0_", resourceCulture);
        }

        public static string StrModuleAt
        {
            get => ResourceManager.GetString("StrModuleAt", resourceCulture);
        }

        public static string StrModuleDescriptorAlreadyRegistered
        {
            get => ResourceManager.GetString("StrModuleDescriptorAlreadyRegistered", resourceCulture);
        }

        public static string StrModuleDescriptorNotRegistered
        {
            get => ResourceManager.GetString("StrModuleDescriptorNotRegistered", resourceCulture);
        }

        public static string StrModuleInfo
        {
            get => ResourceManager.GetString("StrModuleInfo", resourceCulture);
        }

        public static string StrMonitor
        {
            get => ResourceManager.GetString("StrMonitor", resourceCulture);
        }

        public static string StrMore
        {
            get => ResourceManager.GetString("StrMore", resourceCulture);
        }

        public static string StrMoreActions___
        {
            get => ResourceManager.GetString("StrMoreActions___", resourceCulture);
        }

        public static string StrMoreInfo
        {
            get => ResourceManager.GetString("StrMoreInfo", resourceCulture);
        }

        public static string StrMoreThanOneMainChildElementsFoundInInsertedTemplate
        {
            get => ResourceManager.GetString("StrMoreThanOneMainChildElementsFoundInInsertedTemplate", resourceCulture);
        }

        public static string StrMotionPerfectAutomaticErrorReport
        {
            get => ResourceManager.GetString("StrMotionPerfectAutomaticErrorReport", resourceCulture);
        }

        public static string StrMotionPerfectProblemReport
        {
            get => ResourceManager.GetString("StrMotionPerfectProblemReport", resourceCulture);
        }

        public static string StrMotionPerfectTelnet
        {
            get => ResourceManager.GetString("StrMotionPerfectTelnet", resourceCulture);
        }

        public static string StrMotionPerfectV_0_
        {
            get => ResourceManager.GetString("StrMotionPerfectV_0_", resourceCulture);
        }

        public static string StrMotionPerfectV2Project
        {
            get => ResourceManager.GetString("StrMotionPerfectV2Project", resourceCulture);
        }

        public static string StrMotionPerfectV3_4_5Project
        {
            get => ResourceManager.GetString("StrMotionPerfectV3_4_5Project", resourceCulture);
        }

        public static string StrMotorSetup
        {
            get => ResourceManager.GetString("StrMotorSetup", resourceCulture);
        }

        public static string StrMouseAndKeyComb
        {
            get => ResourceManager.GetString("StrMouseAndKeyComb", resourceCulture);
        }

        public static string StrMove_
        {
            get => ResourceManager.GetString("StrMove_", resourceCulture);
        }

        public static string StrMoveDown
        {
            get => ResourceManager.GetString("StrMoveDown", resourceCulture);
        }

        public static string StrMovement
        {
            get => ResourceManager.GetString("StrMovement", resourceCulture);
        }

        public static string StrMovementParameters
        {
            get => ResourceManager.GetString("StrMovementParameters", resourceCulture);
        }

        public static string StrMovementRange
        {
            get => ResourceManager.GetString("StrMovementRange", resourceCulture);
        }

        public static string StrMoveToAvailableAxes
        {
            get => ResourceManager.GetString("StrMoveToAvailableAxes", resourceCulture);
        }

        public static string StrMoveToSelectedAxes
        {
            get => ResourceManager.GetString("StrMoveToSelectedAxes", resourceCulture);
        }

        public static string StrMoveUp
        {
            get => ResourceManager.GetString("StrMoveUp", resourceCulture);
        }

        public static string StrMPOS_countsPerRev_
        {
            get => ResourceManager.GetString("StrMPOS_countsPerRev_", resourceCulture);
        }

        public static string StrMS_Bus
        {
            get => ResourceManager.GetString("StrMS_Bus", resourceCulture);
        }

        public static string StrMS_Bus_0_
        {
            get => ResourceManager.GetString("StrMS_Bus_0_", resourceCulture);
        }

        public static string StrMS_Bus_0_1_2_
        {
            get => ResourceManager.GetString("StrMS_Bus_0_1_2_", resourceCulture);
        }

        public static string StrMultiLineText
        {
            get => ResourceManager.GetString("StrMultiLineText", resourceCulture);
        }

        public static string StrMultipleProblemsDetected
        {
            get => ResourceManager.GetString("StrMultipleProblemsDetected", resourceCulture);
        }

        public static string StrNA
        {
            get => ResourceManager.GetString("StrNA", resourceCulture);
        }

        public static string StrName
        {
            get => ResourceManager.GetString("StrName", resourceCulture);
        }

        public static string StrName_
        {
            get => ResourceManager.GetString("StrName_", resourceCulture);
        }

        public static string StrName_0_ReservedForDifferentTypeOfItem
        {
            get => ResourceManager.GetString("StrName_0_ReservedForDifferentTypeOfItem", resourceCulture);
        }

        public static string StrNameAlreadyExists
        {
            get => ResourceManager.GetString("StrNameAlreadyExists", resourceCulture);
        }

        public static string StrNameAlreadyInUse
        {
            get => ResourceManager.GetString("StrNameAlreadyInUse", resourceCulture);
        }

        public static string StrNameAlreadyUsed_
        {
            get => ResourceManager.GetString("StrNameAlreadyUsed_", resourceCulture);
        }

        public static string StrNameCannotBeEmpty
        {
            get => ResourceManager.GetString("StrNameCannotBeEmpty", resourceCulture);
        }

        public static string StrNameCanNotBeEmpty_
        {
            get => ResourceManager.GetString("StrNameCanNotBeEmpty_", resourceCulture);
        }

        public static string StrNameChanged
        {
            get => ResourceManager.GetString("StrNameChanged", resourceCulture);
        }

        public static string StrNameCharactersAllowed
        {
            get => ResourceManager.GetString("StrNameCharactersAllowed", resourceCulture);
        }

        public static string StrNameContainsInvalidCharacters
        {
            get => ResourceManager.GetString("StrNameContainsInvalidCharacters", resourceCulture);
        }

        public static string StrNamedColors
        {
            get => ResourceManager.GetString("StrNamedColors", resourceCulture);
        }

        public static string StrNameDoesNotConform
        {
            get => ResourceManager.GetString("StrNameDoesNotConform", resourceCulture);
        }

        public static string StrNameIsAlreadyInUse_
        {
            get => ResourceManager.GetString("StrNameIsAlreadyInUse_", resourceCulture);
        }

        public static string StrNameIsReservedForItemOfOtherType
        {
            get => ResourceManager.GetString("StrNameIsReservedForItemOfOtherType", resourceCulture);
        }

        public static string StrNameMismatch_0_Vs_1_
        {
            get => ResourceManager.GetString("StrNameMismatch_0_Vs_1_", resourceCulture);
        }

        public static string StrNameNotSet
        {
            get => ResourceManager.GetString("StrNameNotSet", resourceCulture);
        }

        public static string StrNameShouldBeFixedTo_0_
        {
            get => ResourceManager.GetString("StrNameShouldBeFixedTo_0_", resourceCulture);
        }

        public static string StrNameSpacesNotAllowed
        {
            get => ResourceManager.GetString("StrNameSpacesNotAllowed", resourceCulture);
        }

        public static string StrNameStartsWithNumber
        {
            get => ResourceManager.GetString("StrNameStartsWithNumber", resourceCulture);
        }

        public static string StrNaNsOnControllerWillBeReplacedByZeroes
        {
            get => ResourceManager.GetString("StrNaNsOnControllerWillBeReplacedByZeroes", resourceCulture);
        }
    }
}
