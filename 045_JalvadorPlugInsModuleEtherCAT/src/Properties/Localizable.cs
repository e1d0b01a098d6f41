namespace Jalvador.PlugIns.ModuleEtherCAT.Properties
{
    /// <summary>
    /// The plug-in's localized strings, read from the Localizable resources by name. Only the strings
    /// that the plug-in's code asks for are listed.
    /// </summary>
    public class Localizable
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Localizable()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable", typeof(Localizable).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string CmdAddTo => ResourceManager.GetString("CmdAddTo", resourceCulture);

        public static string CmdEnableDiagnostics => ResourceManager.GetString("CmdEnableDiagnostics", resourceCulture);

        public static string STRSlaveControlWordDefinition => ResourceManager.GetString("STRSlaveControlWordDefinition", resourceCulture);

        public static string STRSlaveDcDefinition => ResourceManager.GetString("STRSlaveDcDefinition", resourceCulture);

        public static string STRSlaveVrDefinition => ResourceManager.GetString("STRSlaveVrDefinition", resourceCulture);

        public static string ServoPeriod_1000 => ResourceManager.GetString("ServoPeriod_1000", resourceCulture);

        public static string ServoPeriod_125 => ResourceManager.GetString("ServoPeriod_125", resourceCulture);

        public static string ServoPeriod_2000 => ResourceManager.GetString("ServoPeriod_2000", resourceCulture);

        public static string ServoPeriod_250 => ResourceManager.GetString("ServoPeriod_250", resourceCulture);

        public static string ServoPeriod_4000 => ResourceManager.GetString("ServoPeriod_4000", resourceCulture);

        public static string ServoPeriod_500 => ResourceManager.GetString("ServoPeriod_500", resourceCulture);

        public static string StrAResetOfTheControllerWillBeRequiredMcConfig___ => ResourceManager.GetString("StrAResetOfTheControllerWillBeRequiredMcConfig___", resourceCulture);

        public static string StrARestartOfTheEtherCATNetworkIsRequired___ => ResourceManager.GetString("StrARestartOfTheEtherCATNetworkIsRequired___", resourceCulture);

        public static string StrAdd => ResourceManager.GetString("StrAdd", resourceCulture);

        public static string StrAddCustomDevice => ResourceManager.GetString("StrAddCustomDevice", resourceCulture);

        public static string StrAddESCEntry => ResourceManager.GetString("StrAddESCEntry", resourceCulture);

        public static string StrAddNewAxisConfiguration => ResourceManager.GetString("StrAddNewAxisConfiguration", resourceCulture);

        public static string StrAddNewDeviceToNetwork_ => ResourceManager.GetString("StrAddNewDeviceToNetwork_", resourceCulture);

        public static string StrAddNewESCConfig => ResourceManager.GetString("StrAddNewESCConfig", resourceCulture);

        public static string StrAddNewProfile => ResourceManager.GetString("StrAddNewProfile", resourceCulture);

        public static string StrAddNewSDOList => ResourceManager.GetString("StrAddNewSDOList", resourceCulture);

        public static string StrAddNewSlaveConfig => ResourceManager.GetString("StrAddNewSlaveConfig", resourceCulture);

        public static string StrAddNewSlaveConfiguration => ResourceManager.GetString("StrAddNewSlaveConfiguration", resourceCulture);

        public static string StrAddNewVendor => ResourceManager.GetString("StrAddNewVendor", resourceCulture);

        public static string StrAddNew_0_Config => ResourceManager.GetString("StrAddNew_0_Config", resourceCulture);

        public static string StrAddObjects => ResourceManager.GetString("StrAddObjects", resourceCulture);

        public static string StrAddProfileToMC_CONFIG => ResourceManager.GetString("StrAddProfileToMC_CONFIG", resourceCulture);

        public static string StrAddSDOInitCmdEntry => ResourceManager.GetString("StrAddSDOInitCmdEntry", resourceCulture);

        public static string StrAddSlaveDevice => ResourceManager.GetString("StrAddSlaveDevice", resourceCulture);

        public static string StrAddTo_0_ => ResourceManager.GetString("StrAddTo_0_", resourceCulture);

        public static string StrAddVendor => ResourceManager.GetString("StrAddVendor", resourceCulture);

        public static string StrAdd_0_Entry => ResourceManager.GetString("StrAdd_0_Entry", resourceCulture);

        public static string StrAddress_0_IsAlreadyInUse_ => ResourceManager.GetString("StrAddress_0_IsAlreadyInUse_", resourceCulture);

        public static string StrAdvancedMode => ResourceManager.GetString("StrAdvancedMode", resourceCulture);

        public static string StrAnalogueInputs_ => ResourceManager.GetString("StrAnalogueInputs_", resourceCulture);

        public static string StrAnalogueInputs_0_ => ResourceManager.GetString("StrAnalogueInputs_0_", resourceCulture);

        public static string StrAnalogueOutputs_ => ResourceManager.GetString("StrAnalogueOutputs_", resourceCulture);

        public static string StrAnalogueOutputs_0_ => ResourceManager.GetString("StrAnalogueOutputs_0_", resourceCulture);

        public static string StrAnalogue_OIndex_ => ResourceManager.GetString("StrAnalogue_OIndex_", resourceCulture);

        public static string StrApplyAndSaveMcConfigConfiguration => ResourceManager.GetString("StrApplyAndSaveMcConfigConfiguration", resourceCulture);

        public static string StrApplyAndSaveMcConfigConfigurationWithoutRestarting___ => ResourceManager.GetString("StrApplyAndSaveMcConfigConfigurationWithoutRestarting___", resourceCulture);

        public static string StrApplyAndSaveMcConfigConfiguration_RestartTheEtherCATNetwork_ => ResourceManager.GetString("StrApplyAndSaveMcConfigConfiguration_RestartTheEtherCATNetwork_", resourceCulture);

        public static string StrApplyConfiguration => ResourceManager.GetString("StrApplyConfiguration", resourceCulture);

        public static string StrApplyConfigurationWithoutRestarting___ => ResourceManager.GetString("StrApplyConfigurationWithoutRestarting___", resourceCulture);

        public static string StrApplyConfiguration_RestartTheEtherCATNetwork_ => ResourceManager.GetString("StrApplyConfiguration_RestartTheEtherCATNetwork_", resourceCulture);

        public static string StrApplyCurrentConfiguration => ResourceManager.GetString("StrApplyCurrentConfiguration", resourceCulture);

        public static string StrApplyingConfigurationChanges => ResourceManager.GetString("StrApplyingConfigurationChanges", resourceCulture);

        public static string StrAreYouSureThatYouWantToApplyModifications => ResourceManager.GetString("StrAreYouSureThatYouWantToApplyModifications", resourceCulture);

        public static string StrAreYouSureThatYouWantToRemove_0_Category => ResourceManager.GetString("StrAreYouSureThatYouWantToRemove_0_Category", resourceCulture);

        public static string StrAuto => ResourceManager.GetString("StrAuto", resourceCulture);

        public static string StrAxes => ResourceManager.GetString("StrAxes", resourceCulture);

        public static string StrAxisIndexNotSpecified => ResourceManager.GetString("StrAxisIndexNotSpecified", resourceCulture);

        public static string StrBootstrap => ResourceManager.GetString("StrBootstrap", resourceCulture);

        public static string StrBootstrapToInit => ResourceManager.GetString("StrBootstrapToInit", resourceCulture);

        public static string StrBrowseDatabase___ => ResourceManager.GetString("StrBrowseDatabase___", resourceCulture);

        public static string StrBrowseForFileToSendToDevice => ResourceManager.GetString("StrBrowseForFileToSendToDevice", resourceCulture);

        public static string StrByte => ResourceManager.GetString("StrByte", resourceCulture);

        public static string StrBytes => ResourceManager.GetString("StrBytes", resourceCulture);

        public static string StrCONFIRM => ResourceManager.GetString("StrCONFIRM", resourceCulture);

        public static string StrCanBeUsedForBackup => ResourceManager.GetString("StrCanBeUsedForBackup", resourceCulture);

        public static string StrCanBeUsedForSettings => ResourceManager.GetString("StrCanBeUsedForSettings", resourceCulture);

        public static string StrCanNotDeleteAProfileInToolMode => ResourceManager.GetString("StrCanNotDeleteAProfileInToolMode", resourceCulture);

        public static string StrCanNotDeleteActiveProfile_ => ResourceManager.GetString("StrCanNotDeleteActiveProfile_", resourceCulture);

        public static string StrCanNotFindResource => ResourceManager.GetString("StrCanNotFindResource", resourceCulture);

        public static string StrCanNotRemoveRootElementOfTheFile => ResourceManager.GetString("StrCanNotRemoveRootElementOfTheFile", resourceCulture);

        public static string StrChangingEtherCATNetworkStateTo_0_ => ResourceManager.GetString("StrChangingEtherCATNetworkStateTo_0_", resourceCulture);

        public static string StrCoEConfigFiles => ResourceManager.GetString("StrCoEConfigFiles", resourceCulture);

        public static string StrCoEWrittenOn_0_ => ResourceManager.GetString("StrCoEWrittenOn_0_", resourceCulture);

        public static string StrCollect => ResourceManager.GetString("StrCollect", resourceCulture);

        public static string StrCollectDiagnosticInfo => ResourceManager.GetString("StrCollectDiagnosticInfo", resourceCulture);

        public static string StrCollectDiagnosticInformation => ResourceManager.GetString("StrCollectDiagnosticInformation", resourceCulture);

        public static string StrCollectEtherCATDiagnosticInfo => ResourceManager.GetString("StrCollectEtherCATDiagnosticInfo", resourceCulture);

        public static string StrCollectingDiagnosticInfoCancelledByUser => ResourceManager.GetString("StrCollectingDiagnosticInfoCancelledByUser", resourceCulture);

        public static string StrCollectingDiagnosticInfoFailed => ResourceManager.GetString("StrCollectingDiagnosticInfoFailed", resourceCulture);

        public static string StrCommandExpectingSystemVariableName => ResourceManager.GetString("StrCommandExpectingSystemVariableName", resourceCulture);

        public static string StrCommandInvalidParameters => ResourceManager.GetString("StrCommandInvalidParameters", resourceCulture);

        public static string StrCommsEstablished => ResourceManager.GetString("StrCommsEstablished", resourceCulture);

        public static string StrCommsOnPort0 => ResourceManager.GetString("StrCommsOnPort0", resourceCulture);

        public static string StrConfig => ResourceManager.GetString("StrConfig", resourceCulture);

        public static string StrConfigure => ResourceManager.GetString("StrConfigure", resourceCulture);

        public static string StrConfigureCategories => ResourceManager.GetString("StrConfigureCategories", resourceCulture);

        public static string StrConfigureDiagnosticInfoCollectionOptions => ResourceManager.GetString("StrConfigureDiagnosticInfoCollectionOptions", resourceCulture);

        public static string StrConfiguredStationAliasWasSuccessfullyUpdated__ => ResourceManager.GetString("StrConfiguredStationAliasWasSuccessfullyUpdated__", resourceCulture);

        public static string StrConsolidate => ResourceManager.GetString("StrConsolidate", resourceCulture);

        public static string StrConsolidateDuplicatedEntries => ResourceManager.GetString("StrConsolidateDuplicatedEntries", resourceCulture);

        public static string StrConsolidateDuplicatedEntriesAfterMerge => ResourceManager.GetString("StrConsolidateDuplicatedEntriesAfterMerge", resourceCulture);

        public static string StrConsolidateDuplicatedEntries___ => ResourceManager.GetString("StrConsolidateDuplicatedEntries___", resourceCulture);

        public static string StrControlMode_0_ProfileNo_1_ => ResourceManager.GetString("StrControlMode_0_ProfileNo_1_", resourceCulture);

        public static string StrControllerDoesNotSupportAnySlots => ResourceManager.GetString("StrControllerDoesNotSupportAnySlots", resourceCulture);

        public static string StrControlwordMissingEnabled => ResourceManager.GetString("StrControlwordMissingEnabled", resourceCulture);

        public static string StrCopyConfigurationTo_ => ResourceManager.GetString("StrCopyConfigurationTo_", resourceCulture);

        public static string StrCopyESCConfig => ResourceManager.GetString("StrCopyESCConfig", resourceCulture);

        public static string StrCopyProfile => ResourceManager.GetString("StrCopyProfile", resourceCulture);

        public static string StrCopySDOInitCmdList => ResourceManager.GetString("StrCopySDOInitCmdList", resourceCulture);

        public static string StrCopySlaveConfig => ResourceManager.GetString("StrCopySlaveConfig", resourceCulture);

        public static string StrCopyToMcConfigConfiguration => ResourceManager.GetString("StrCopyToMcConfigConfiguration", resourceCulture);

        public static string StrCopyUnknownElement => ResourceManager.GetString("StrCopyUnknownElement", resourceCulture);

        public static string StrCopyVendor => ResourceManager.GetString("StrCopyVendor", resourceCulture);

        public static string StrCopy_0_Config => ResourceManager.GetString("StrCopy_0_Config", resourceCulture);

        public static string StrCreateEtherCATProfile_ => ResourceManager.GetString("StrCreateEtherCATProfile_", resourceCulture);

        public static string StrCreateNewConfiguration => ResourceManager.GetString("StrCreateNewConfiguration", resourceCulture);

        public static string StrCtrlMode => ResourceManager.GetString("StrCtrlMode", resourceCulture);

        public static string StrCustomDevice => ResourceManager.GetString("StrCustomDevice", resourceCulture);

        public static string StrCyclicDataMissingAtype => ResourceManager.GetString("StrCyclicDataMissingAtype", resourceCulture);

        public static string StrCyclicDataMissingCmd => ResourceManager.GetString("StrCyclicDataMissingCmd", resourceCulture);

        public static string StrCyclicDataMissingCtrlMode => ResourceManager.GetString("StrCyclicDataMissingCtrlMode", resourceCulture);

        public static string StrCyclicDataMissingState => ResourceManager.GetString("StrCyclicDataMissingState", resourceCulture);

        public static string StrCyclicDataMissingUseLrdLwr => ResourceManager.GetString("StrCyclicDataMissingUseLrdLwr", resourceCulture);

        public static string StrCyclic_0_ => ResourceManager.GetString("StrCyclic_0_", resourceCulture);

        public static string StrDC => ResourceManager.GetString("StrDC", resourceCulture);

        public static string StrDCConfiguration => ResourceManager.GetString("StrDCConfiguration", resourceCulture);

        public static string StrDRIVE_MODEOrDRIVE_PROFILE__ForAxis__Message => ResourceManager.GetString("StrDRIVE_MODEOrDRIVE_PROFILE__ForAxis__Message", resourceCulture);

        public static string StrDRIVE_MODEOrDRIVE_PROFILE__For_Axes__Message => ResourceManager.GetString("StrDRIVE_MODEOrDRIVE_PROFILE__For_Axes__Message", resourceCulture);

        public static string StrDeleteAxisConfiguration => ResourceManager.GetString("StrDeleteAxisConfiguration", resourceCulture);

        public static string StrDeleteFile => ResourceManager.GetString("StrDeleteFile", resourceCulture);

        public static string StrDeleteSlaveConfiguration => ResourceManager.GetString("StrDeleteSlaveConfiguration", resourceCulture);

        public static string StrDeviceType => ResourceManager.GetString("StrDeviceType", resourceCulture);

        public static string StrDiagnosticsConfigurationFiles => ResourceManager.GetString("StrDiagnosticsConfigurationFiles", resourceCulture);

        public static string StrDiagnosticsDataSavedSuccessfully => ResourceManager.GetString("StrDiagnosticsDataSavedSuccessfully", resourceCulture);

        public static string StrDigitalInputs_ => ResourceManager.GetString("StrDigitalInputs_", resourceCulture);

        public static string StrDigitalInputs_0_ => ResourceManager.GetString("StrDigitalInputs_0_", resourceCulture);

        public static string StrDigitalOutputs_ => ResourceManager.GetString("StrDigitalOutputs_", resourceCulture);

        public static string StrDigitalOutputs_0_ => ResourceManager.GetString("StrDigitalOutputs_0_", resourceCulture);

        public static string StrDigital_OIndex_ => ResourceManager.GetString("StrDigital_OIndex_", resourceCulture);

        public static string StrDistributedClockDataMissingMode => ResourceManager.GetString("StrDistributedClockDataMissingMode", resourceCulture);

        public static string StrDistributedClocks => ResourceManager.GetString("StrDistributedClocks", resourceCulture);

        public static string StrDoYouWantToMergeExistingConfigurationWithDataImportedFromFile => ResourceManager.GetString("StrDoYouWantToMergeExistingConfigurationWithDataImportedFromFile", resourceCulture);

        public static string StrDouble_clickToAddDeviceTo_0_ => ResourceManager.GetString("StrDouble_clickToAddDeviceTo_0_", resourceCulture);

        public static string StrDriveSetup => ResourceManager.GetString("StrDriveSetup", resourceCulture);

        public static string StrDuplicateESCConfig => ResourceManager.GetString("StrDuplicateESCConfig", resourceCulture);

        public static string StrDuplicateProfile => ResourceManager.GetString("StrDuplicateProfile", resourceCulture);

        public static string StrDuplicateSDOCommandInitializationList => ResourceManager.GetString("StrDuplicateSDOCommandInitializationList", resourceCulture);

        public static string StrDuplicateSlaveConfig => ResourceManager.GetString("StrDuplicateSlaveConfig", resourceCulture);

        public static string StrDuplicate_0_Config => ResourceManager.GetString("StrDuplicate_0_Config", resourceCulture);

        public static string StrDuplicated_0_Element => ResourceManager.GetString("StrDuplicated_0_Element", resourceCulture);

        public static string StrEC_EXTENDFileSuccessfullyAddedToTheProject => ResourceManager.GetString("StrEC_EXTENDFileSuccessfullyAddedToTheProject", resourceCulture);

        public static string StrEC_EXTENDVersionIsNewerThan_0___ => ResourceManager.GetString("StrEC_EXTENDVersionIsNewerThan_0___", resourceCulture);

        public static string StrESCConfig => ResourceManager.GetString("StrESCConfig", resourceCulture);

        public static string StrESCConfigHasMoreThan64Entries => ResourceManager.GetString("StrESCConfigHasMoreThan64Entries", resourceCulture);

        public static string StrESCConfigInUse => ResourceManager.GetString("StrESCConfigInUse", resourceCulture);

        public static string StrESCConfigIndexClash => ResourceManager.GetString("StrESCConfigIndexClash", resourceCulture);

        public static string StrESCConfigIsInUseByOneOrMoreSlaveConfigurations___ => ResourceManager.GetString("StrESCConfigIsInUseByOneOrMoreSlaveConfigurations___", resourceCulture);

        public static string StrESCConfigMissingIndex => ResourceManager.GetString("StrESCConfigMissingIndex", resourceCulture);

        public static string StrESCConfigs => ResourceManager.GetString("StrESCConfigs", resourceCulture);

        public static string StrESCConfigurations => ResourceManager.GetString("StrESCConfigurations", resourceCulture);

        public static string StrESCEntryIndexClash => ResourceManager.GetString("StrESCEntryIndexClash", resourceCulture);

        public static string StrESCEntryMissingControlbyte => ResourceManager.GetString("StrESCEntryMissingControlbyte", resourceCulture);

        public static string StrESCEntryMissingEnable => ResourceManager.GetString("StrESCEntryMissingEnable", resourceCulture);

        public static string StrESCEntryMissingFunction => ResourceManager.GetString("StrESCEntryMissingFunction", resourceCulture);

        public static string StrESCEntryMissingIndex => ResourceManager.GetString("StrESCEntryMissingIndex", resourceCulture);

        public static string StrESCEntryMissingSize => ResourceManager.GetString("StrESCEntryMissingSize", resourceCulture);

        public static string StrESCEntryMissingStartaddress => ResourceManager.GetString("StrESCEntryMissingStartaddress", resourceCulture);

        public static string StrETHERCATExpectingFirstParameterToBeIntergerValue => ResourceManager.GetString("StrETHERCATExpectingFirstParameterToBeIntergerValue", resourceCulture);

        public static string StrETHERCATInvalidParameter => ResourceManager.GetString("StrETHERCATInvalidParameter", resourceCulture);

        public static string StrETHERCATInvalidParameters => ResourceManager.GetString("StrETHERCATInvalidParameters", resourceCulture);

        public static string StrETHERCATSlot_0_1_ => ResourceManager.GetString("StrETHERCATSlot_0_1_", resourceCulture);

        public static string StrEditMC_CONFIG => ResourceManager.GetString("StrEditMC_CONFIG", resourceCulture);

        public static string StrEmptyESCConfig => ResourceManager.GetString("StrEmptyESCConfig", resourceCulture);

        public static string StrEmptyExpression => ResourceManager.GetString("StrEmptyExpression", resourceCulture);

        public static string StrEmptySDOInitCmdList => ResourceManager.GetString("StrEmptySDOInitCmdList", resourceCulture);

        public static string StrEmpty_0_Config => ResourceManager.GetString("StrEmpty_0_Config", resourceCulture);

        public static string StrEnableDiagnostics => ResourceManager.GetString("StrEnableDiagnostics", resourceCulture);

        public static string StrEnablingDiagnosticsMayOverloadCommunications => ResourceManager.GetString("StrEnablingDiagnosticsMayOverloadCommunications", resourceCulture);

        public static string StrEncoder => ResourceManager.GetString("StrEncoder", resourceCulture);

        public static string StrEncoderIn => ResourceManager.GetString("StrEncoderIn", resourceCulture);

        public static string StrEncoderIn69 => ResourceManager.GetString("StrEncoderIn69", resourceCulture);

        public static string StrEnterVendorID => ResourceManager.GetString("StrEnterVendorID", resourceCulture);

        public static string StrEnterVendorName => ResourceManager.GetString("StrEnterVendorName", resourceCulture);

        public static string StrEntry_0_Address_1_Code0x_2_Count_3_ => ResourceManager.GetString("StrEntry_0_Address_1_Code0x_2_Count_3_", resourceCulture);

        public static string StrEnumBitsExpectingIntegerValue => ResourceManager.GetString("StrEnumBitsExpectingIntegerValue", resourceCulture);

        public static string StrEnumBitsInvalidParameter => ResourceManager.GetString("StrEnumBitsInvalidParameter", resourceCulture);

        public static string StrErrorDisplayingPrintPreviewOfEtherCATDiagnosticsInfo => ResourceManager.GetString("StrErrorDisplayingPrintPreviewOfEtherCATDiagnosticsInfo", resourceCulture);

        public static string StrErrorExportingConfiguration => ResourceManager.GetString("StrErrorExportingConfiguration", resourceCulture);

        public static string StrErrorPrintingEtherCATDiagnosticsInfo => ResourceManager.GetString("StrErrorPrintingEtherCATDiagnosticsInfo", resourceCulture);

        public static string StrErrorSavingConfiguration => ResourceManager.GetString("StrErrorSavingConfiguration", resourceCulture);

        public static string StrErrorSettingUpPageForPrintingEtherCATDiagnosticsInfo => ResourceManager.GetString("StrErrorSettingUpPageForPrintingEtherCATDiagnosticsInfo", resourceCulture);

        public static string StrEtherCAT => ResourceManager.GetString("StrEtherCAT", resourceCulture);

        public static string StrEtherCATDiagnosticInfoReport => ResourceManager.GetString("StrEtherCATDiagnosticInfoReport", resourceCulture);

        public static string StrEtherCATInitializationFile => ResourceManager.GetString("StrEtherCATInitializationFile", resourceCulture);

        public static string StrEtherCATProfileDatabaseReport => ResourceManager.GetString("StrEtherCATProfileDatabaseReport", resourceCulture);

        public static string StrEtherCATProfileDisplay => ResourceManager.GetString("StrEtherCATProfileDisplay", resourceCulture);

        public static string StrEtherCATSlaveInformationFile => ResourceManager.GetString("StrEtherCATSlaveInformationFile", resourceCulture);

        public static string StrExistingEC_EXTENDContainsInvalidXMLData___ => ResourceManager.GetString("StrExistingEC_EXTENDContainsInvalidXMLData___", resourceCulture);

        public static string StrExisting__WillBeLost___DefaultConfiguration___ => ResourceManager.GetString("StrExisting__WillBeLost___DefaultConfiguration___", resourceCulture);

        public static string StrExisting___WillBeLost___CreateNew => ResourceManager.GetString("StrExisting___WillBeLost___CreateNew", resourceCulture);

        public static string StrExisting___WillBeLost___Overwrite___ => ResourceManager.GetString("StrExisting___WillBeLost___Overwrite___", resourceCulture);

        public static string StrExpectingNULLAsLastEntryIn_0_Config => ResourceManager.GetString("StrExpectingNULLAsLastEntryIn_0_Config", resourceCulture);

        public static string StrExportCoEConfiguration => ResourceManager.GetString("StrExportCoEConfiguration", resourceCulture);

        public static string StrFailedProcessingVrDataForSlaveConfig => ResourceManager.GetString("StrFailedProcessingVrDataForSlaveConfig", resourceCulture);

        public static string StrFailedToCopyDiagnosticsDataToClipboard => ResourceManager.GetString("StrFailedToCopyDiagnosticsDataToClipboard", resourceCulture);

        public static string StrFailedToFetchESIOrESCInfo_ => ResourceManager.GetString("StrFailedToFetchESIOrESCInfo_", resourceCulture);

        public static string StrFailedToGetLinkStatus => ResourceManager.GetString("StrFailedToGetLinkStatus", resourceCulture);

        public static string StrFailedToGetMasterSState => ResourceManager.GetString("StrFailedToGetMasterSState", resourceCulture);

        public static string StrFailedToGet_0_Value_1_ => ResourceManager.GetString("StrFailedToGet_0_Value_1_", resourceCulture);

        public static string StrFailedToLoadConfiguration___ => ResourceManager.GetString("StrFailedToLoadConfiguration___", resourceCulture);

        public static string StrFailedToParseEC_EXTENDVersion => ResourceManager.GetString("StrFailedToParseEC_EXTENDVersion", resourceCulture);

        public static string StrFailedToSaveDiagnosticsData => ResourceManager.GetString("StrFailedToSaveDiagnosticsData", resourceCulture);

        public static string StrFailedToUpdateConfiguredStationAlias_ => ResourceManager.GetString("StrFailedToUpdateConfiguredStationAlias_", resourceCulture);

        public static string StrFailedToUpdateSlvCfgIndexForProfile => ResourceManager.GetString("StrFailedToUpdateSlvCfgIndexForProfile", resourceCulture);

        public static string StrFaultReset => ResourceManager.GetString("StrFaultReset", resourceCulture);

        public static string StrFetchingConfiguredStationAlias => ResourceManager.GetString("StrFetchingConfiguredStationAlias", resourceCulture);

        public static string StrFetchingKnownEtherCATProductsFor_0_ => ResourceManager.GetString("StrFetchingKnownEtherCATProductsFor_0_", resourceCulture);

        public static string StrFetchingKnownEtherCATProfilesFor_0_ => ResourceManager.GetString("StrFetchingKnownEtherCATProfilesFor_0_", resourceCulture);

        public static string StrFetchingKnownEtherCATVendors => ResourceManager.GetString("StrFetchingKnownEtherCATVendors", resourceCulture);

        public static string StrFileSuccessfullySavedTo_0_ => ResourceManager.GetString("StrFileSuccessfullySavedTo_0_", resourceCulture);

        public static string StrFileTransmittedSuccessfully_ => ResourceManager.GetString("StrFileTransmittedSuccessfully_", resourceCulture);

        public static string StrFindXmlError_OptionNotValid_Select_ => ResourceManager.GetString("StrFindXmlError_OptionNotValid_Select_", resourceCulture);

        public static string StrFixOrder => ResourceManager.GetString("StrFixOrder", resourceCulture);

        public static string StrFollowingProblemsWereFoundWhileMerging_0_File_ => ResourceManager.GetString("StrFollowingProblemsWereFoundWhileMerging_0_File_", resourceCulture);

        public static string StrFunctionDefinitionNotFound => ResourceManager.GetString("StrFunctionDefinitionNotFound", resourceCulture);

        public static string StrFunctionParameterMismatch => ResourceManager.GetString("StrFunctionParameterMismatch", resourceCulture);

        public static string StrGeneratingSummary_ => ResourceManager.GetString("StrGeneratingSummary_", resourceCulture);

        public static string StrIOConfig => ResourceManager.GetString("StrIOConfig", resourceCulture);

        public static string StrImportAnotherDictionary => ResourceManager.GetString("StrImportAnotherDictionary", resourceCulture);

        public static string StrImportAnotherProfile => ResourceManager.GetString("StrImportAnotherProfile", resourceCulture);

        public static string StrImportCoEConfiguration => ResourceManager.GetString("StrImportCoEConfiguration", resourceCulture);

        public static string StrImportEsiFiles => ResourceManager.GetString("StrImportEsiFiles", resourceCulture);

        public static string StrImportObjectDictionary => ResourceManager.GetString("StrImportObjectDictionary", resourceCulture);

        public static string StrImportObjectDictionaryFromESI => ResourceManager.GetString("StrImportObjectDictionaryFromESI", resourceCulture);

        public static string StrImportingConfiguration => ResourceManager.GetString("StrImportingConfiguration", resourceCulture);

        public static string StrInit => ResourceManager.GetString("StrInit", resourceCulture);

        public static string StrInitCommands => ResourceManager.GetString("StrInitCommands", resourceCulture);

        public static string StrInitToPreOp => ResourceManager.GetString("StrInitToPreOp", resourceCulture);

        public static string StrInitializationCommands => ResourceManager.GetString("StrInitializationCommands", resourceCulture);

        public static string StrInitializingCommunicationWithSlaveAtSlot_0_Address_1_ => ResourceManager.GetString("StrInitializingCommunicationWithSlaveAtSlot_0_Address_1_", resourceCulture);

        public static string StrInitializingDevices => ResourceManager.GetString("StrInitializingDevices", resourceCulture);

        public static string StrInitializingEtherCATSlaveDevices => ResourceManager.GetString("StrInitializingEtherCATSlaveDevices", resourceCulture);

        public static string StrInputs => ResourceManager.GetString("StrInputs", resourceCulture);

        public static string StrInvalidAxisConfiguration => ResourceManager.GetString("StrInvalidAxisConfiguration", resourceCulture);

        public static string StrInvalidDeviceSpecified => ResourceManager.GetString("StrInvalidDeviceSpecified", resourceCulture);

        public static string StrInvalidEscCfgIndexAssignedToSlaveConfig => ResourceManager.GetString("StrInvalidEscCfgIndexAssignedToSlaveConfig", resourceCulture);

        public static string StrInvalidOrMissingRootXMLElementOfEC_EXTENDContent => ResourceManager.GetString("StrInvalidOrMissingRootXMLElementOfEC_EXTENDContent", resourceCulture);

        public static string StrInvalidOrNoConfiguration => ResourceManager.GetString("StrInvalidOrNoConfiguration", resourceCulture);

        public static string StrInvalidRootElement_0_ => ResourceManager.GetString("StrInvalidRootElement_0_", resourceCulture);

        public static string StrInvalidRxPdoIndexAssignedToSlaveConfig => ResourceManager.GetString("StrInvalidRxPdoIndexAssignedToSlaveConfig", resourceCulture);

        public static string StrInvalidSdoInitCmdIndexAssignedToSlaveConfig => ResourceManager.GetString("StrInvalidSdoInitCmdIndexAssignedToSlaveConfig", resourceCulture);

        public static string StrInvalidSerialNumberSpecified_ => ResourceManager.GetString("StrInvalidSerialNumberSpecified_", resourceCulture);

        public static string StrInvalidSlvCfgIndexAssignedToProfile => ResourceManager.GetString("StrInvalidSlvCfgIndexAssignedToProfile", resourceCulture);

        public static string StrInvalidTxPdoIndexAssignedToSlaveConfig => ResourceManager.GetString("StrInvalidTxPdoIndexAssignedToSlaveConfig", resourceCulture);

        public static string StrInvalidVidAssignedToProfile => ResourceManager.GetString("StrInvalidVidAssignedToProfile", resourceCulture);

        public static string StrKeepDuplicated => ResourceManager.GetString("StrKeepDuplicated", resourceCulture);

        public static string StrLinkDetected => ResourceManager.GetString("StrLinkDetected", resourceCulture);

        public static string StrLinkLost_0_Stable_1 => ResourceManager.GetString("StrLinkLost_0_Stable_1", resourceCulture);

        public static string StrLoadingFile_ => ResourceManager.GetString("StrLoadingFile_", resourceCulture);

        public static string StrLocalFile => ResourceManager.GetString("StrLocalFile", resourceCulture);

        public static string StrLoopFailedIncorrectRangeOfValues => ResourceManager.GetString("StrLoopFailedIncorrectRangeOfValues", resourceCulture);

        public static string StrLoopFailedNoValuesOrRangeProvided => ResourceManager.GetString("StrLoopFailedNoValuesOrRangeProvided", resourceCulture);

        public static string StrLoopPort0 => ResourceManager.GetString("StrLoopPort0", resourceCulture);

        public static string StrMappableInRxPDOProfile => ResourceManager.GetString("StrMappableInRxPDOProfile", resourceCulture);

        public static string StrMappableInTxPDOProfile => ResourceManager.GetString("StrMappableInTxPDOProfile", resourceCulture);

        public static string StrMasterSlot_0_ => ResourceManager.GetString("StrMasterSlot_0_", resourceCulture);

        public static string StrMerge => ResourceManager.GetString("StrMerge", resourceCulture);

        public static string StrMergeFailed => ResourceManager.GetString("StrMergeFailed", resourceCulture);

        public static string StrMergeFile_ => ResourceManager.GetString("StrMergeFile_", resourceCulture);

        public static string StrMergeOf_0_FileWasSuccessful_ => ResourceManager.GetString("StrMergeOf_0_FileWasSuccessful_", resourceCulture);

        public static string StrMergeOf_0_FileWasSuccessful_WithSomeWarningMessages_ => ResourceManager.GetString("StrMergeOf_0_FileWasSuccessful_WithSomeWarningMessages_", resourceCulture);

        public static string StrMergeSucceeded => ResourceManager.GetString("StrMergeSucceeded", resourceCulture);

        public static string StrMergingConfigurations => ResourceManager.GetString("StrMergingConfigurations", resourceCulture);

        public static string StrMissingAddress => ResourceManager.GetString("StrMissingAddress", resourceCulture);

        public static string StrModel_0_ => ResourceManager.GetString("StrModel_0_", resourceCulture);

        public static string StrModel_0_Vendor_1_ => ResourceManager.GetString("StrModel_0_Vendor_1_", resourceCulture);

        public static string StrModifyingMC_CONFIG => ResourceManager.GetString("StrModifyingMC_CONFIG", resourceCulture);

        public static string StrModules => ResourceManager.GetString("StrModules", resourceCulture);

        public static string StrMoveESCEntry => ResourceManager.GetString("StrMoveESCEntry", resourceCulture);

        public static string StrMoveObjectsDown => ResourceManager.GetString("StrMoveObjectsDown", resourceCulture);

        public static string StrMoveObjectsUp => ResourceManager.GetString("StrMoveObjectsUp", resourceCulture);

        public static string StrMovePDOEntry => ResourceManager.GetString("StrMovePDOEntry", resourceCulture);

        public static string StrMoveSDOEntry => ResourceManager.GetString("StrMoveSDOEntry", resourceCulture);

        public static string StrNODE_PROFILEHasAlreadyBeenDefined___Message => ResourceManager.GetString("StrNODE_PROFILEHasAlreadyBeenDefined___Message", resourceCulture);

        public static string StrNegativeAxisNumberIsNotAllowed_ => ResourceManager.GetString("StrNegativeAxisNumberIsNotAllowed_", resourceCulture);

        public static string StrNetworkCycleTime_ => ResourceManager.GetString("StrNetworkCycleTime_", resourceCulture);

        public static string StrNoAssignableAxes => ResourceManager.GetString("StrNoAssignableAxes", resourceCulture);

        public static string StrNoAxesAvailable => ResourceManager.GetString("StrNoAxesAvailable", resourceCulture);

        public static string StrNoConnectionBetweenMasterAndSlaves => ResourceManager.GetString("StrNoConnectionBetweenMasterAndSlaves", resourceCulture);

        public static string StrNoEntries => ResourceManager.GetString("StrNoEntries", resourceCulture);

        public static string StrNoEtherCATSlotsDetected => ResourceManager.GetString("StrNoEtherCATSlotsDetected", resourceCulture);

        public static string StrNoLink => ResourceManager.GetString("StrNoLink", resourceCulture);

        public static string StrNoResponse => ResourceManager.GetString("StrNoResponse", resourceCulture);

        public static string StrNoSectionsSelectedForProcessing => ResourceManager.GetString("StrNoSectionsSelectedForProcessing", resourceCulture);

        public static string StrNoSimilarEntriesThatAreCandidatesForConsolidationWereFound_ => ResourceManager.GetString("StrNoSimilarEntriesThatAreCandidatesForConsolidationWereFound_", resourceCulture);

        public static string StrNoSlotsDetected => ResourceManager.GetString("StrNoSlotsDetected", resourceCulture);

        public static string StrNoStableComms => ResourceManager.GetString("StrNoStableComms", resourceCulture);

        public static string StrNoVersionTag => ResourceManager.GetString("StrNoVersionTag", resourceCulture);

        public static string StrNotADrive0 => ResourceManager.GetString("StrNotADrive0", resourceCulture);

        public static string StrNotImplemented_0_ => ResourceManager.GetString("StrNotImplemented_0_", resourceCulture);

        public static string StrNothingSelectedForProcessing => ResourceManager.GetString("StrNothingSelectedForProcessing", resourceCulture);

        public static string StrNumberOfAxes_ => ResourceManager.GetString("StrNumberOfAxes_", resourceCulture);

        public static string StrNumberOfAxes_0_ => ResourceManager.GetString("StrNumberOfAxes_0_", resourceCulture);

        public static string StrNumberOfElementsMismatchError => ResourceManager.GetString("StrNumberOfElementsMismatchError", resourceCulture);

        public static string StrObjectDictionaryHasBeenCopiedToClipboardSuccessfully_ => ResourceManager.GetString("StrObjectDictionaryHasBeenCopiedToClipboardSuccessfully_", resourceCulture);

        public static string StrObjectWithTheSameIndexAlreadyExists => ResourceManager.GetString("StrObjectWithTheSameIndexAlreadyExists", resourceCulture);

        public static string StrOpenFile => ResourceManager.GetString("StrOpenFile", resourceCulture);

        public static string StrOpenPositionStepper => ResourceManager.GetString("StrOpenPositionStepper", resourceCulture);

        public static string StrOpenSpeed => ResourceManager.GetString("StrOpenSpeed", resourceCulture);

        public static string StrOpenSpeed68 => ResourceManager.GetString("StrOpenSpeed68", resourceCulture);

        public static string StrOperational => ResourceManager.GetString("StrOperational", resourceCulture);

        public static string StrOperationalState => ResourceManager.GetString("StrOperationalState", resourceCulture);

        public static string StrOutputs => ResourceManager.GetString("StrOutputs", resourceCulture);

        public static string StrPDOConfig => ResourceManager.GetString("StrPDOConfig", resourceCulture);

        public static string StrPDODefinitions => ResourceManager.GetString("StrPDODefinitions", resourceCulture);

        public static string StrPDOMapping => ResourceManager.GetString("StrPDOMapping", resourceCulture);

        public static string StrPage => ResourceManager.GetString("StrPage", resourceCulture);

        public static string StrPhysicalAddress => ResourceManager.GetString("StrPhysicalAddress", resourceCulture);

        public static string StrPhysicalLinkOnPort0 => ResourceManager.GetString("StrPhysicalLinkOnPort0", resourceCulture);

        public static string StrPortClosed => ResourceManager.GetString("StrPortClosed", resourceCulture);

        public static string StrPortOpened => ResourceManager.GetString("StrPortOpened", resourceCulture);

        public static string StrPosition => ResourceManager.GetString("StrPosition", resourceCulture);

        public static string StrPosition65 => ResourceManager.GetString("StrPosition65", resourceCulture);

        public static string StrPreOpToSafeOp => ResourceManager.GetString("StrPreOpToSafeOp", resourceCulture);

        public static string StrPreOperational => ResourceManager.GetString("StrPreOperational", resourceCulture);

        public static string StrPreOperationalState => ResourceManager.GetString("StrPreOperationalState", resourceCulture);

        public static string StrProcessing => ResourceManager.GetString("StrProcessing", resourceCulture);

        public static string StrProcessingGlobalSections => ResourceManager.GetString("StrProcessingGlobalSections", resourceCulture);

        public static string StrProfile => ResourceManager.GetString("StrProfile", resourceCulture);

        public static string StrProfileIndexClash => ResourceManager.GetString("StrProfileIndexClash", resourceCulture);

        public static string StrProfileInfo => ResourceManager.GetString("StrProfileInfo", resourceCulture);

        public static string StrProfileMissingAtype => ResourceManager.GetString("StrProfileMissingAtype", resourceCulture);

        public static string StrProfileMissingIndex => ResourceManager.GetString("StrProfileMissingIndex", resourceCulture);

        public static string StrProfileMissingName => ResourceManager.GetString("StrProfileMissingName", resourceCulture);

        public static string StrProfileMissingPid => ResourceManager.GetString("StrProfileMissingPid", resourceCulture);

        public static string StrProfileMissingProfileIndex => ResourceManager.GetString("StrProfileMissingProfileIndex", resourceCulture);

        public static string StrProfileMissingRev => ResourceManager.GetString("StrProfileMissingRev", resourceCulture);

        public static string StrProfileMissingSlvCfgIndex => ResourceManager.GetString("StrProfileMissingSlvCfgIndex", resourceCulture);

        public static string StrProfileMissingVid => ResourceManager.GetString("StrProfileMissingVid", resourceCulture);

        public static string StrProfileNo => ResourceManager.GetString("StrProfileNo", resourceCulture);

        public static string StrProfile_0_ => ResourceManager.GetString("StrProfile_0_", resourceCulture);

        public static string StrProfiles => ResourceManager.GetString("StrProfiles", resourceCulture);

        public static string StrPromptNoEtherCatModules => ResourceManager.GetString("StrPromptNoEtherCatModules", resourceCulture);

        public static string StrRawDiagnosticsReportXMLFiles => ResourceManager.GetString("StrRawDiagnosticsReportXMLFiles", resourceCulture);

        public static string StrReadRawEtherCATDiagnosticsInfo => ResourceManager.GetString("StrReadRawEtherCATDiagnosticsInfo", resourceCulture);

        public static string StrReadableIn => ResourceManager.GetString("StrReadableIn", resourceCulture);

        public static string StrReadingPortStatusInformation_ => ResourceManager.GetString("StrReadingPortStatusInformation_", resourceCulture);

        public static string StrReceivingFileFromDevice_ => ResourceManager.GetString("StrReceivingFileFromDevice_", resourceCulture);

        public static string StrReceivingFile_ => ResourceManager.GetString("StrReceivingFile_", resourceCulture);

        public static string StrRefreshValue => ResourceManager.GetString("StrRefreshValue", resourceCulture);

        public static string StrRefreshValues => ResourceManager.GetString("StrRefreshValues", resourceCulture);

        public static string StrRemoteDriveWarning_ => ResourceManager.GetString("StrRemoteDriveWarning_", resourceCulture);

        public static string StrRemoteFile => ResourceManager.GetString("StrRemoteFile", resourceCulture);

        public static string StrRemoveCategory => ResourceManager.GetString("StrRemoveCategory", resourceCulture);

        public static string StrRemoveCustomDevice => ResourceManager.GetString("StrRemoveCustomDevice", resourceCulture);

        public static string StrRemoveESCConfig => ResourceManager.GetString("StrRemoveESCConfig", resourceCulture);

        public static string StrRemoveESCEntry => ResourceManager.GetString("StrRemoveESCEntry", resourceCulture);

        public static string StrRemoveObjects => ResourceManager.GetString("StrRemoveObjects", resourceCulture);

        public static string StrRemoveProfile => ResourceManager.GetString("StrRemoveProfile", resourceCulture);

        public static string StrRemoveSDOInitCmdEntry => ResourceManager.GetString("StrRemoveSDOInitCmdEntry", resourceCulture);

        public static string StrRemoveSDOInitCmdList => ResourceManager.GetString("StrRemoveSDOInitCmdList", resourceCulture);

        public static string StrRemoveSDOList => ResourceManager.GetString("StrRemoveSDOList", resourceCulture);

        public static string StrRemoveSlaveConfig => ResourceManager.GetString("StrRemoveSlaveConfig", resourceCulture);

        public static string StrRemoveSlaveConfiguration => ResourceManager.GetString("StrRemoveSlaveConfiguration", resourceCulture);

        public static string StrRemoveVendor => ResourceManager.GetString("StrRemoveVendor", resourceCulture);

        public static string StrRemove_0_Config => ResourceManager.GetString("StrRemove_0_Config", resourceCulture);

        public static string StrRemove_0_Entry => ResourceManager.GetString("StrRemove_0_Entry", resourceCulture);

        public static string StrRemovingCategory => ResourceManager.GetString("StrRemovingCategory", resourceCulture);

        public static string StrRenameAxis => ResourceManager.GetString("StrRenameAxis", resourceCulture);

        public static string StrReplace => ResourceManager.GetString("StrReplace", resourceCulture);

        public static string StrReplaceExistingObjects => ResourceManager.GetString("StrReplaceExistingObjects", resourceCulture);

        public static string StrReport => ResourceManager.GetString("StrReport", resourceCulture);

        public static string StrReportEtherCATDiagnosticsInfo => ResourceManager.GetString("StrReportEtherCATDiagnosticsInfo", resourceCulture);

        public static string StrResetConfiguration => ResourceManager.GetString("StrResetConfiguration", resourceCulture);

        public static string StrResetErrorCounters => ResourceManager.GetString("StrResetErrorCounters", resourceCulture);

        public static string StrResettingDriveFault___ => ResourceManager.GetString("StrResettingDriveFault___", resourceCulture);

        public static string StrResettingErrorCounters => ResourceManager.GetString("StrResettingErrorCounters", resourceCulture);

        public static string StrResettingErrorCounters_ => ResourceManager.GetString("StrResettingErrorCounters_", resourceCulture);

        public static string StrReturned => ResourceManager.GetString("StrReturned", resourceCulture);

        public static string StrRxPDO => ResourceManager.GetString("StrRxPDO", resourceCulture);

        public static string StrRxPDOConfigs => ResourceManager.GetString("StrRxPDOConfigs", resourceCulture);

        public static string StrRxPDO_ => ResourceManager.GetString("StrRxPDO_", resourceCulture);

        public static string StrSDOConfig => ResourceManager.GetString("StrSDOConfig", resourceCulture);

        public static string StrSDOInitCmdEntryMissingData => ResourceManager.GetString("StrSDOInitCmdEntryMissingData", resourceCulture);

        public static string StrSDOInitCmdEntryMissingIndex => ResourceManager.GetString("StrSDOInitCmdEntryMissingIndex", resourceCulture);

        public static string StrSDOInitCmdEntryMissingLength => ResourceManager.GetString("StrSDOInitCmdEntryMissingLength", resourceCulture);

        public static string StrSDOInitCmdEntryMissingSubIndex => ResourceManager.GetString("StrSDOInitCmdEntryMissingSubIndex", resourceCulture);

        public static string StrSDOInitCmdEntryMissingTransition => ResourceManager.GetString("StrSDOInitCmdEntryMissingTransition", resourceCulture);

        public static string StrSDOInitCmdListMissingName => ResourceManager.GetString("StrSDOInitCmdListMissingName", resourceCulture);

        public static string StrSDOInitCmdListMustHaveNameOrIndexTagDefinedBeforeBaseTag => ResourceManager.GetString("StrSDOInitCmdListMustHaveNameOrIndexTagDefinedBeforeBaseTag", resourceCulture);

        public static string StrSDOInitializationCommandList => ResourceManager.GetString("StrSDOInitializationCommandList", resourceCulture);

        public static string StrSDOInitializationCommandLists => ResourceManager.GetString("StrSDOInitializationCommandLists", resourceCulture);

        public static string StrSDOInititalizationCommandListInUse => ResourceManager.GetString("StrSDOInititalizationCommandListInUse", resourceCulture);

        public static string StrSDOInititalizationCommandListIsInUse___ => ResourceManager.GetString("StrSDOInititalizationCommandListIsInUse___", resourceCulture);

        public static string StrSafeOpToOp => ResourceManager.GetString("StrSafeOpToOp", resourceCulture);

        public static string StrSafeOperational => ResourceManager.GetString("StrSafeOperational", resourceCulture);

        public static string StrSafeOperationalState => ResourceManager.GetString("StrSafeOperationalState", resourceCulture);

        public static string StrSaveMcConfigConfiguration_ResetTheController_ => ResourceManager.GetString("StrSaveMcConfigConfiguration_ResetTheController_", resourceCulture);

        public static string StrScanningEtherCATNetwork_ => ResourceManager.GetString("StrScanningEtherCATNetwork_", resourceCulture);

        public static string StrSelectDestination => ResourceManager.GetString("StrSelectDestination", resourceCulture);

        public static string StrSelectDevice => ResourceManager.GetString("StrSelectDevice", resourceCulture);

        public static string StrSelectDeviceToImport => ResourceManager.GetString("StrSelectDeviceToImport", resourceCulture);

        public static string StrSelectFile => ResourceManager.GetString("StrSelectFile", resourceCulture);

        public static string StrSelectFileToMerge => ResourceManager.GetString("StrSelectFileToMerge", resourceCulture);

        public static string StrSelectRawEtherCATDiagnosticsXMLFileToExamine => ResourceManager.GetString("StrSelectRawEtherCATDiagnosticsXMLFileToExamine", resourceCulture);

        public static string StrSelectRawFile => ResourceManager.GetString("StrSelectRawFile", resourceCulture);

        public static string StrSelectSlot => ResourceManager.GetString("StrSelectSlot", resourceCulture);

        public static string StrSelectTheDeviceObjectDictionaryToImport => ResourceManager.GetString("StrSelectTheDeviceObjectDictionaryToImport", resourceCulture);

        public static string StrSelectWhereToAddTheNewDevice_ => ResourceManager.GetString("StrSelectWhereToAddTheNewDevice_", resourceCulture);

        public static string StrSelectWhereToStoreTheFileOnThePC => ResourceManager.GetString("StrSelectWhereToStoreTheFileOnThePC", resourceCulture);

        public static string StrSendAsEmail => ResourceManager.GetString("StrSendAsEmail", resourceCulture);

        public static string StrSendingFileToDevice_ => ResourceManager.GetString("StrSendingFileToDevice_", resourceCulture);

        public static string StrSerial__ => ResourceManager.GetString("StrSerial__", resourceCulture);

        public static string StrSetState => ResourceManager.GetString("StrSetState", resourceCulture);

        public static string StrSetupAxisAddressing => ResourceManager.GetString("StrSetupAxisAddressing", resourceCulture);

        public static string StrSetupESC => ResourceManager.GetString("StrSetupESC", resourceCulture);

        public static string StrSetupInitCommands_SDOOrSoE_ => ResourceManager.GetString("StrSetupInitCommands_SDOOrSoE_", resourceCulture);

        public static string StrSetupModulesOnDevice => ResourceManager.GetString("StrSetupModulesOnDevice", resourceCulture);

        public static string StrSetupProfile => ResourceManager.GetString("StrSetupProfile", resourceCulture);

        public static string StrSetupRxPDO => ResourceManager.GetString("StrSetupRxPDO", resourceCulture);

        public static string StrSetupSlaveConfiguration => ResourceManager.GetString("StrSetupSlaveConfiguration", resourceCulture);

        public static string StrSetupTxPDO => ResourceManager.GetString("StrSetupTxPDO", resourceCulture);

        public static string StrShuttingDownEtherCATNetwork_ => ResourceManager.GetString("StrShuttingDownEtherCATNetwork_", resourceCulture);

        public static string StrSimpleMode => ResourceManager.GetString("StrSimpleMode", resourceCulture);

        public static string StrSlaveConfig => ResourceManager.GetString("StrSlaveConfig", resourceCulture);

        public static string StrSlaveConfigIndexClash => ResourceManager.GetString("StrSlaveConfigIndexClash", resourceCulture);

        public static string StrSlaveConfigMissingAin => ResourceManager.GetString("StrSlaveConfigMissingAin", resourceCulture);

        public static string StrSlaveConfigMissingAout => ResourceManager.GetString("StrSlaveConfigMissingAout", resourceCulture);

        public static string StrSlaveConfigMissingAxes => ResourceManager.GetString("StrSlaveConfigMissingAxes", resourceCulture);

        public static string StrSlaveConfigMissingDin => ResourceManager.GetString("StrSlaveConfigMissingDin", resourceCulture);

        public static string StrSlaveConfigMissingDout => ResourceManager.GetString("StrSlaveConfigMissingDout", resourceCulture);

        public static string StrSlaveConfigMissingEscCfgIndex => ResourceManager.GetString("StrSlaveConfigMissingEscCfgIndex", resourceCulture);

        public static string StrSlaveConfigMissingIndex => ResourceManager.GetString("StrSlaveConfigMissingIndex", resourceCulture);

        public static string StrSlaveConfigMissingMbxProtocols => ResourceManager.GetString("StrSlaveConfigMissingMbxProtocols", resourceCulture);

        public static string StrSlaveConfigMissingMbxRate => ResourceManager.GetString("StrSlaveConfigMissingMbxRate", resourceCulture);

        public static string StrSlaveConfigMissingMbxStartupProtocol => ResourceManager.GetString("StrSlaveConfigMissingMbxStartupProtocol", resourceCulture);

        public static string StrSlaveConfigMissingRxPdoIndex => ResourceManager.GetString("StrSlaveConfigMissingRxPdoIndex", resourceCulture);

        public static string StrSlaveConfigMissingSdoInitCmdIndex => ResourceManager.GetString("StrSlaveConfigMissingSdoInitCmdIndex", resourceCulture);

        public static string StrSlaveConfigMissingTxPdoIndex => ResourceManager.GetString("StrSlaveConfigMissingTxPdoIndex", resourceCulture);

        public static string StrSlaveConfig_0_ => ResourceManager.GetString("StrSlaveConfig_0_", resourceCulture);

        public static string StrSlaveConfigs => ResourceManager.GetString("StrSlaveConfigs", resourceCulture);

        public static string StrSlaveConfigurations => ResourceManager.GetString("StrSlaveConfigurations", resourceCulture);

        public static string StrSlaveCycDataDefinition => ResourceManager.GetString("StrSlaveCycDataDefinition", resourceCulture);

        public static string StrSlaveDefinitionWithIndex => ResourceManager.GetString("StrSlaveDefinitionWithIndex", resourceCulture);

        public static string StrSlaveSlot_0_Position_1_Address_2_ => ResourceManager.GetString("StrSlaveSlot_0_Position_1_Address_2_", resourceCulture);

        public static string StrSlotTemplateWithName_0_CanOccurAtMost_1_Times => ResourceManager.GetString("StrSlotTemplateWithName_0_CanOccurAtMost_1_Times", resourceCulture);

        public static string StrSlotTemplateWithName_0_DoesNotExist => ResourceManager.GetString("StrSlotTemplateWithName_0_DoesNotExist", resourceCulture);

        public static string StrSlot_0_MustOccurAtLeast_1_Times => ResourceManager.GetString("StrSlot_0_MustOccurAtLeast_1_Times", resourceCulture);

        public static string StrSlots => ResourceManager.GetString("StrSlots", resourceCulture);

        public static string StrSoftwareHasToBeInSyncModeInOrderToModifyMC_CONFIGFile_ => ResourceManager.GetString("StrSoftwareHasToBeInSyncModeInOrderToModifyMC_CONFIGFile_", resourceCulture);

        public static string StrSomeOfTheSelectedObjectsAreAlreadyAdded___ => ResourceManager.GetString("StrSomeOfTheSelectedObjectsAreAlreadyAdded___", resourceCulture);

        public static string StrSpecifyFileNameForTheFileToSendOnTheDevice => ResourceManager.GetString("StrSpecifyFileNameForTheFileToSendOnTheDevice", resourceCulture);

        public static string StrSpecifyTheFileNameOfTheFileToTransferFromTheDevice => ResourceManager.GetString("StrSpecifyTheFileNameOfTheFileToTransferFromTheDevice", resourceCulture);

        public static string StrSpeed => ResourceManager.GetString("StrSpeed", resourceCulture);

        public static string StrSpeed66 => ResourceManager.GetString("StrSpeed66", resourceCulture);

        public static string StrStartOfNetwork => ResourceManager.GetString("StrStartOfNetwork", resourceCulture);

        public static string StrStartupState_Init => ResourceManager.GetString("StrStartupState_Init", resourceCulture);

        public static string StrStartupState_Off => ResourceManager.GetString("StrStartupState_Off", resourceCulture);

        public static string StrStartupState_Op => ResourceManager.GetString("StrStartupState_Op", resourceCulture);

        public static string StrStartupState_PreOp => ResourceManager.GetString("StrStartupState_PreOp", resourceCulture);

        public static string StrStartupState_SafeOp => ResourceManager.GetString("StrStartupState_SafeOp", resourceCulture);

        public static string StrState => ResourceManager.GetString("StrState", resourceCulture);

        public static string StrStoreImportedDataToEC_EXTENDFile => ResourceManager.GetString("StrStoreImportedDataToEC_EXTENDFile", resourceCulture);

        public static string StrStoreMcConfigConfiguration => ResourceManager.GetString("StrStoreMcConfigConfiguration", resourceCulture);

        public static string StrStoreObjectDictionaryData => ResourceManager.GetString("StrStoreObjectDictionaryData", resourceCulture);

        public static string StrSuccessfullyCopiedDiagnosticsDataToClipboard => ResourceManager.GetString("StrSuccessfullyCopiedDiagnosticsDataToClipboard", resourceCulture);

        public static string StrSuccessfullyQueuedDiagnosticsDataForPrinting => ResourceManager.GetString("StrSuccessfullyQueuedDiagnosticsDataForPrinting", resourceCulture);

        public static string StrSuccessfullySavedDiagnosticsDataTo_0_File => ResourceManager.GetString("StrSuccessfullySavedDiagnosticsDataTo_0_File", resourceCulture);

        public static string StrSysVarExpectingSystemVariableName => ResourceManager.GetString("StrSysVarExpectingSystemVariableName", resourceCulture);

        public static string StrSysVarInvalidParameters => ResourceManager.GetString("StrSysVarInvalidParameters", resourceCulture);

        public static string StrTerminatingNULLEntry => ResourceManager.GetString("StrTerminatingNULLEntry", resourceCulture);

        public static string StrTheNewConfiguredStationAliasWillBeStoredInTheSlave_sEEPROM => ResourceManager.GetString("StrTheNewConfiguredStationAliasWillBeStoredInTheSlave_sEEPROM", resourceCulture);

        public static string StrThisWillModifyMC_CONFIGFile__ => ResourceManager.GetString("StrThisWillModifyMC_CONFIGFile__", resourceCulture);

        public static string StrTorque => ResourceManager.GetString("StrTorque", resourceCulture);

        public static string StrTorque67 => ResourceManager.GetString("StrTorque67", resourceCulture);

        public static string StrTransmit => ResourceManager.GetString("StrTransmit", resourceCulture);

        public static string StrTxPDO => ResourceManager.GetString("StrTxPDO", resourceCulture);

        public static string StrTxPDOConfigs => ResourceManager.GetString("StrTxPDOConfigs", resourceCulture);

        public static string StrTxPDO_ => ResourceManager.GetString("StrTxPDO_", resourceCulture);

        public static string StrUndefined => ResourceManager.GetString("StrUndefined", resourceCulture);

        public static string StrUnexpectedAttribute => ResourceManager.GetString("StrUnexpectedAttribute", resourceCulture);

        public static string StrUnexpectedChildElement_0_Of_1_ => ResourceManager.GetString("StrUnexpectedChildElement_0_Of_1_", resourceCulture);

        public static string StrUnexpectedChildNode => ResourceManager.GetString("StrUnexpectedChildNode", resourceCulture);

        public static string StrUnexpectedNodeType => ResourceManager.GetString("StrUnexpectedNodeType", resourceCulture);

        public static string StrUnknown => ResourceManager.GetString("StrUnknown", resourceCulture);

        public static string StrUnknownETHERCATState_0_Reported => ResourceManager.GetString("StrUnknownETHERCATState_0_Reported", resourceCulture);

        public static string StrUnknownState_ => ResourceManager.GetString("StrUnknownState_", resourceCulture);

        public static string StrUnprocessedChildElement_0_Of_1_ => ResourceManager.GetString("StrUnprocessedChildElement_0_Of_1_", resourceCulture);

        public static string StrUpdatingConfiguredStatioAlias => ResourceManager.GetString("StrUpdatingConfiguredStatioAlias", resourceCulture);

        public static string StrUserDefinedSlave_ => ResourceManager.GetString("StrUserDefinedSlave_", resourceCulture);

        public static string StrVRIndex_ => ResourceManager.GetString("StrVRIndex_", resourceCulture);

        public static string StrValueCanNotBeNegative_ => ResourceManager.GetString("StrValueCanNotBeNegative_", resourceCulture);

        public static string StrVendorDefinitionMissingName => ResourceManager.GetString("StrVendorDefinitionMissingName", resourceCulture);

        public static string StrVendorDefinitionMissingVid => ResourceManager.GetString("StrVendorDefinitionMissingVid", resourceCulture);

        public static string StrVendorIDAlreadyExists => ResourceManager.GetString("StrVendorIDAlreadyExists", resourceCulture);

        public static string StrVendorIDShouldBe1To8DigitsHexadecimalNumber => ResourceManager.GetString("StrVendorIDShouldBe1To8DigitsHexadecimalNumber", resourceCulture);

        public static string StrVendorNameConflict => ResourceManager.GetString("StrVendorNameConflict", resourceCulture);

        public static string StrVendor_0_ => ResourceManager.GetString("StrVendor_0_", resourceCulture);

        public static string StrVendorsAndProfiles => ResourceManager.GetString("StrVendorsAndProfiles", resourceCulture);

        public static string StrVrMissingInputAndOutputData => ResourceManager.GetString("StrVrMissingInputAndOutputData", resourceCulture);

        public static string StrWarningBit_7_SetInStatusWord_ => ResourceManager.GetString("StrWarningBit_7_SetInStatusWord_", resourceCulture);

        public static string StrWarningCheckSlaveConfigurationCmdLRW => ResourceManager.GetString("StrWarningCheckSlaveConfigurationCmdLRW", resourceCulture);

        public static string StrWarningInputsEnable0CheckCmdLWR => ResourceManager.GetString("StrWarningInputsEnable0CheckCmdLWR", resourceCulture);

        public static string StrWarningInputsEnabledNotDefinedInTxPdo => ResourceManager.GetString("StrWarningInputsEnabledNotDefinedInTxPdo", resourceCulture);

        public static string StrWarningOuputsEnabledNotDefinedInRxPdo => ResourceManager.GetString("StrWarningOuputsEnabledNotDefinedInRxPdo", resourceCulture);

        public static string StrWarningOutputsEnable0CheckCmdLRD => ResourceManager.GetString("StrWarningOutputsEnable0CheckCmdLRD", resourceCulture);

        public static string StrWritableIn => ResourceManager.GetString("StrWritableIn", resourceCulture);

        public static string Str_0000_1FFF_CommunicationProfile => ResourceManager.GetString("Str_0000_1FFF_CommunicationProfile", resourceCulture);

        public static string Str_0000_FFFF_AllObjects => ResourceManager.GetString("Str_0000_FFFF_AllObjects", resourceCulture);

        public static string Str_0_1_Bits => ResourceManager.GetString("Str_0_1_Bits", resourceCulture);

        public static string Str_0_ATYPE_1_ => ResourceManager.GetString("Str_0_ATYPE_1_", resourceCulture);

        public static string Str_0_AnalogueI_OIndex => ResourceManager.GetString("Str_0_AnalogueI_OIndex", resourceCulture);

        public static string Str_0_Axes => ResourceManager.GetString("Str_0_Axes", resourceCulture);

        public static string Str_0_ConfigHasMoreThan64Entries => ResourceManager.GetString("Str_0_ConfigHasMoreThan64Entries", resourceCulture);

        public static string Str_0_ConfigInUse => ResourceManager.GetString("Str_0_ConfigInUse", resourceCulture);

        public static string Str_0_ConfigIsInUseByOneOrMoreSlaveConfigurations___ => ResourceManager.GetString("Str_0_ConfigIsInUseByOneOrMoreSlaveConfigurations___", resourceCulture);

        public static string Str_0_ConfigMissingName => ResourceManager.GetString("Str_0_ConfigMissingName", resourceCulture);

        public static string Str_0_ConfigMustHaveNameOrIndexTagDefinedBeforeBaseTag => ResourceManager.GetString("Str_0_ConfigMustHaveNameOrIndexTagDefinedBeforeBaseTag", resourceCulture);

        public static string Str_0_CustomEntryMissingBitLengthTag => ResourceManager.GetString("Str_0_CustomEntryMissingBitLengthTag", resourceCulture);

        public static string Str_0_CustomEntryMissingIndexTag => ResourceManager.GetString("Str_0_CustomEntryMissingIndexTag", resourceCulture);

        public static string Str_0_CustomEntryMissingSubIndexTag => ResourceManager.GetString("Str_0_CustomEntryMissingSubIndexTag", resourceCulture);

        public static string Str_0_CustomEntryShouldNotHaveAxisOffsetTag => ResourceManager.GetString("Str_0_CustomEntryShouldNotHaveAxisOffsetTag", resourceCulture);

        public static string Str_0_CustomEntryShouldNotHaveChannelsTag => ResourceManager.GetString("Str_0_CustomEntryShouldNotHaveChannelsTag", resourceCulture);

        public static string Str_0_CustomEntryShouldNotHaveFlagsTag => ResourceManager.GetString("Str_0_CustomEntryShouldNotHaveFlagsTag", resourceCulture);

        public static string Str_0_CustomEntryShouldNotHaveLengthTag => ResourceManager.GetString("Str_0_CustomEntryShouldNotHaveLengthTag", resourceCulture);

        public static string Str_0_DigitalI_OIndex => ResourceManager.GetString("Str_0_DigitalI_OIndex", resourceCulture);

        public static string Str_0_DoesNotSupportETHERCATCommand => ResourceManager.GetString("Str_0_DoesNotSupportETHERCATCommand", resourceCulture);

        public static string Str_0_EntryHasBothFlagsAndChannels_ => ResourceManager.GetString("Str_0_EntryHasBothFlagsAndChannels_", resourceCulture);

        public static string Str_0_EntryMissingChannels => ResourceManager.GetString("Str_0_EntryMissingChannels", resourceCulture);

        public static string Str_0_EntryMissingFlags => ResourceManager.GetString("Str_0_EntryMissingFlags", resourceCulture);

        public static string Str_0_EntryMissingLength => ResourceManager.GetString("Str_0_EntryMissingLength", resourceCulture);

        public static string Str_0_EntryMissingName => ResourceManager.GetString("Str_0_EntryMissingName", resourceCulture);

        public static string Str_0_HasMoreThan_1_ChildEntries => ResourceManager.GetString("Str_0_HasMoreThan_1_ChildEntries", resourceCulture);

        public static string Str_0_Mode_1_ => ResourceManager.GetString("Str_0_Mode_1_", resourceCulture);

        public static string Str_0_NotADrive => ResourceManager.GetString("Str_0_NotADrive", resourceCulture);

        public static string Str_0_Of_1_2_ => ResourceManager.GetString("Str_0_Of_1_2_", resourceCulture);

        public static string Str_0_ParameterNotFound => ResourceManager.GetString("Str_0_ParameterNotFound", resourceCulture);

        public static string Str_0_PredefinedEntryShouldNotHaveBitLengthTag => ResourceManager.GetString("Str_0_PredefinedEntryShouldNotHaveBitLengthTag", resourceCulture);

        public static string Str_0_PredefinedEntryShouldNotHaveDataTypeTag => ResourceManager.GetString("Str_0_PredefinedEntryShouldNotHaveDataTypeTag", resourceCulture);

        public static string Str_0_PredefinedEntryShouldNotHaveIndexTag => ResourceManager.GetString("Str_0_PredefinedEntryShouldNotHaveIndexTag", resourceCulture);

        public static string Str_0_PredefinedEntryShouldNotHaveSubIndexTag => ResourceManager.GetString("Str_0_PredefinedEntryShouldNotHaveSubIndexTag", resourceCulture);

        public static string Str_0_Profile_1_ => ResourceManager.GetString("Str_0_Profile_1_", resourceCulture);

        public static string Str_0_VRMappingIndex => ResourceManager.GetString("Str_0_VRMappingIndex", resourceCulture);

        public static string Str_2000_5FFF_ManufacturerObjects => ResourceManager.GetString("Str_2000_5FFF_ManufacturerObjects", resourceCulture);

        public static string Str_6000_6FFF_CiA402Objects => ResourceManager.GetString("Str_6000_6FFF_CiA402Objects", resourceCulture);

        public static string Str_InError_ => ResourceManager.GetString("Str_InError_", resourceCulture);

        public static string ttCoEObjectInfoAutoDetected => ResourceManager.GetString("ttCoEObjectInfoAutoDetected", resourceCulture);

        public static string ttCoEObjectInfoCustom => ResourceManager.GetString("ttCoEObjectInfoCustom", resourceCulture);

        public static string ttEnablingDiagnostics => ResourceManager.GetString("ttEnablingDiagnostics", resourceCulture);
    }
}
