namespace Jalvador.PlugIns.RoboTool.Properties
{
	/// <summary>
	/// The plug-in's localized strings, read from the Localizable resources by name. Only the
	/// strings that the plug-in's code asks for are listed.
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
					resourceMan = new global::System.Resources.ResourceManager("Jalvador.PlugIns.RoboTool.Properties.Localizable", typeof(Localizable).Assembly);
				}
				return resourceMan;
			}
		}

		public static global::System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		public static string DescriptionID => ResourceManager.GetString("DescriptionID", resourceCulture);

		public static string FriendlyName => ResourceManager.GetString("FriendlyName", resourceCulture);

		public static string StrActiveCollisionObject => ResourceManager.GetString("StrActiveCollisionObject", resourceCulture);

		public static string StrActiveFrame => ResourceManager.GetString("StrActiveFrame", resourceCulture);

		public static string StrActiveRobotFrameForRobotXMsg => ResourceManager.GetString("StrActiveRobotFrameForRobotXMsg", resourceCulture);

		public static string StrAlreadyInUse => ResourceManager.GetString("StrAlreadyInUse", resourceCulture);

		public static string StrApply => ResourceManager.GetString("StrApply", resourceCulture);

		public static string StrAxesXAlreadyInUse => ResourceManager.GetString("StrAxesXAlreadyInUse", resourceCulture);

		public static string StrAxisCountDoesNotMatchTheRobotType => ResourceManager.GetString("StrAxisCountDoesNotMatchTheRobotType", resourceCulture);

		public static string StrAxisXIsDuplicated => ResourceManager.GetString("StrAxisXIsDuplicated", resourceCulture);

		public static string StrAxis_0_SectionClosingError => ResourceManager.GetString("StrAxis_0_SectionClosingError", resourceCulture);

		public static string StrBASParasiticMotion => ResourceManager.GetString("StrBASParasiticMotion", resourceCulture);

		public static string StrCapture => ResourceManager.GetString("StrCapture", resourceCulture);

		public static string StrCaptureThePoint => ResourceManager.GetString("StrCaptureThePoint", resourceCulture);

		public static string StrChange => ResourceManager.GetString("StrChange", resourceCulture);

		public static string StrChangeMCAxes => ResourceManager.GetString("StrChangeMCAxes", resourceCulture);

		public static string StrChangeMCAxes_ForRobot0_1 => ResourceManager.GetString("StrChangeMCAxes_ForRobot0_1", resourceCulture);

		public static string StrCollisionObject => ResourceManager.GetString("StrCollisionObject", resourceCulture);

		public static string StrCollisionObject_0_ => ResourceManager.GetString("StrCollisionObject_0_", resourceCulture);

		public static string StrCollisionObject_0_IsActiveForRobot_1_ => ResourceManager.GetString("StrCollisionObject_0_IsActiveForRobot_1_", resourceCulture);

		public static string StrCollisionObjects => ResourceManager.GetString("StrCollisionObjects", resourceCulture);

		public static string StrConstruct_ => ResourceManager.GetString("StrConstruct_", resourceCulture);

		public static string StrControllerFirmwareDoesNotSupportRobot___ => ResourceManager.GetString("StrControllerFirmwareDoesNotSupportRobot___", resourceCulture);

		public static string StrCreateROBOT_DEFINITIONS => ResourceManager.GetString("StrCreateROBOT_DEFINITIONS", resourceCulture);

		public static string StrDefineNewRobot => ResourceManager.GetString("StrDefineNewRobot", resourceCulture);

		public static string StrDeleteSelectedItems_ => ResourceManager.GetString("StrDeleteSelectedItems_", resourceCulture);

		public static string StrDemandInput => ResourceManager.GetString("StrDemandInput", resourceCulture);

		public static string StrDifferencesFound => ResourceManager.GetString("StrDifferencesFound", resourceCulture);

		public static string StrDoThisForAllItems => ResourceManager.GetString("StrDoThisForAllItems", resourceCulture);

		public static string StrDriveEnableInput => ResourceManager.GetString("StrDriveEnableInput", resourceCulture);

		public static string StrEmergencyStopInput => ResourceManager.GetString("StrEmergencyStopInput", resourceCulture);

		public static string StrEnable3DVisualizerTool => ResourceManager.GetString("StrEnable3DVisualizerTool", resourceCulture);

		public static string StrEnableEditing => ResourceManager.GetString("StrEnableEditing", resourceCulture);

		public static string StrEnterTheCalibrationData => ResourceManager.GetString("StrEnterTheCalibrationData", resourceCulture);

		public static string StrErrorOutput => ResourceManager.GetString("StrErrorOutput", resourceCulture);

		public static string StrFailedToAllocateTABLERangeForDataCalculation => ResourceManager.GetString("StrFailedToAllocateTABLERangeForDataCalculation", resourceCulture);

		public static string StrFailedToOpenRobotJogTool => ResourceManager.GetString("StrFailedToOpenRobotJogTool", resourceCulture);

		public static string StrFailedToOpenRobotTool => ResourceManager.GetString("StrFailedToOpenRobotTool", resourceCulture);

		public static string StrFailedToReadRobotDataFile => ResourceManager.GetString("StrFailedToReadRobotDataFile", resourceCulture);

		public static string StrGTAs => ResourceManager.GetString("StrGTAs", resourceCulture);

		public static string StrHomePositionsFromEncoders => ResourceManager.GetString("StrHomePositionsFromEncoders", resourceCulture);

		public static string StrIndexShouldBeIn_0_5_ => ResourceManager.GetString("StrIndexShouldBeIn_0_5_", resourceCulture);

		public static string StrInitAllJogInputs => ResourceManager.GetString("StrInitAllJogInputs", resourceCulture);

		public static string StrInitRobotIOs => ResourceManager.GetString("StrInitRobotIOs", resourceCulture);

		public static string StrInputNotAssignedForFWD_JOGOnAxis_0_ => ResourceManager.GetString("StrInputNotAssignedForFWD_JOGOnAxis_0_", resourceCulture);

		public static string StrInputNotAssignedForREV_JOGOnAxis_0_ => ResourceManager.GetString("StrInputNotAssignedForREV_JOGOnAxis_0_", resourceCulture);

		public static string StrInvalidDataLine_0_ => ResourceManager.GetString("StrInvalidDataLine_0_", resourceCulture);

		public static string StrInvalidKinematicGroupIndex => ResourceManager.GetString("StrInvalidKinematicGroupIndex", resourceCulture);

		public static string StrInvalidOrOverlappingTABLERangeSelectedForDataCalculation => ResourceManager.GetString("StrInvalidOrOverlappingTABLERangeSelectedForDataCalculation", resourceCulture);

		public static string StrInvalidRobotType => ResourceManager.GetString("StrInvalidRobotType", resourceCulture);

		public static string StrJogRobotTool => ResourceManager.GetString("StrJogRobotTool", resourceCulture);

		public static string StrJoint_0_1 => ResourceManager.GetString("StrJoint_0_1", resourceCulture);

		public static string StrKeepCurrent => ResourceManager.GetString("StrKeepCurrent", resourceCulture);

		public static string StrKeySwitchAutomaticInput => ResourceManager.GetString("StrKeySwitchAutomaticInput", resourceCulture);

		public static string StrKeySwitchManualInput => ResourceManager.GetString("StrKeySwitchManualInput", resourceCulture);

		public static string StrMCAxis => ResourceManager.GetString("StrMCAxis", resourceCulture);

		public static string StrMCAxisNotValid => ResourceManager.GetString("StrMCAxisNotValid", resourceCulture);

		public static string StrMCAxis_0_AlreadyInUse => ResourceManager.GetString("StrMCAxis_0_AlreadyInUse", resourceCulture);

		public static string StrMC_CONFIGModified => ResourceManager.GetString("StrMC_CONFIGModified", resourceCulture);

		public static string StrMasterEnableInput => ResourceManager.GetString("StrMasterEnableInput", resourceCulture);

		public static string StrMissing_0_FieldIn_1_ => ResourceManager.GetString("StrMissing_0_FieldIn_1_", resourceCulture);

		public static string StrMotorPoweredOutput => ResourceManager.GetString("StrMotorPoweredOutput", resourceCulture);

		public static string StrNoEnoughInputData => ResourceManager.GetString("StrNoEnoughInputData", resourceCulture);

		public static string StrNoSuitableAxes => ResourceManager.GetString("StrNoSuitableAxes", resourceCulture);

		public static string StrNone_0_ => ResourceManager.GetString("StrNone_0_", resourceCulture);

		public static string StrNotAscendingMCAxisNumber_X => ResourceManager.GetString("StrNotAscendingMCAxisNumber_X", resourceCulture);

		public static string StrNotDefined => ResourceManager.GetString("StrNotDefined", resourceCulture);

		public static string StrNotInAscendingOrder => ResourceManager.GetString("StrNotInAscendingOrder", resourceCulture);

		public static string StrNotSet => ResourceManager.GetString("StrNotSet", resourceCulture);

		public static string StrObjectFrameConstructor => ResourceManager.GetString("StrObjectFrameConstructor", resourceCulture);

		public static string StrObjectFrames => ResourceManager.GetString("StrObjectFrames", resourceCulture);

		public static string StrOnlyAscendingContiguousAxes => ResourceManager.GetString("StrOnlyAscendingContiguousAxes", resourceCulture);

		public static string StrPackage_0_1_CompatibleWithRPSV2WhichIsNotEnabledOnTheController => ResourceManager.GetString("StrPackage_0_1_CompatibleWithRPSV2WhichIsNotEnabledOnTheController", resourceCulture);

		public static string StrParamXHasDifferentValueYFromZ => ResourceManager.GetString("StrParamXHasDifferentValueYFromZ", resourceCulture);

		public static string StrParameterNameMismatch => ResourceManager.GetString("StrParameterNameMismatch", resourceCulture);

		public static string StrProgramContainsRPSV2CommandsFirmwareOnlySupportsRPSV1 => ResourceManager.GetString("StrProgramContainsRPSV2CommandsFirmwareOnlySupportsRPSV1", resourceCulture);

		public static string StrProgramContainsRPSV2CommandsMC_CONFIGDoesNotEnableRPSV2 => ResourceManager.GetString("StrProgramContainsRPSV2CommandsMC_CONFIGDoesNotEnableRPSV2", resourceCulture);

		public static string StrProgramContainsRPSV2CommandsTPSPackageCompatibleWithRPSV1 => ResourceManager.GetString("StrProgramContainsRPSV2CommandsTPSPackageCompatibleWithRPSV1", resourceCulture);

		public static string StrProgramIncompatibility => ResourceManager.GetString("StrProgramIncompatibility", resourceCulture);

		public static string StrRPSV2DataFound => ResourceManager.GetString("StrRPSV2DataFound", resourceCulture);

		public static string StrRPSV2Disabled => ResourceManager.GetString("StrRPSV2Disabled", resourceCulture);

		public static string StrReadingControllerData_ => ResourceManager.GetString("StrReadingControllerData_", resourceCulture);

		public static string StrRemoveRobot_0 => ResourceManager.GetString("StrRemoveRobot_0", resourceCulture);

		public static string StrRenameRobot0_1 => ResourceManager.GetString("StrRenameRobot0_1", resourceCulture);

		public static string StrResetErrorInput => ResourceManager.GetString("StrResetErrorInput", resourceCulture);

		public static string StrResolveCollisions => ResourceManager.GetString("StrResolveCollisions", resourceCulture);

		public static string StrResponseNotRecognized => ResourceManager.GetString("StrResponseNotRecognized", resourceCulture);

		public static string StrRoboTool => ResourceManager.GetString("StrRoboTool", resourceCulture);

		public static string StrRobot0Calibration1 => ResourceManager.GetString("StrRobot0Calibration1", resourceCulture);

		public static string StrRobot0_Joint_1_2 => ResourceManager.GetString("StrRobot0_Joint_1_2", resourceCulture);

		public static string StrRobotCalibrationData => ResourceManager.GetString("StrRobotCalibrationData", resourceCulture);

		public static string StrRobotCannotBeNull => ResourceManager.GetString("StrRobotCannotBeNull", resourceCulture);

		public static string StrRobotConfig_0_1_WillBeRemoved => ResourceManager.GetString("StrRobotConfig_0_1_WillBeRemoved", resourceCulture);

		public static string StrRobotDefinitions => ResourceManager.GetString("StrRobotDefinitions", resourceCulture);

		public static string StrRobotDefinitionsFile => ResourceManager.GetString("StrRobotDefinitionsFile", resourceCulture);

		public static string StrRobotEnergizedOutput => ResourceManager.GetString("StrRobotEnergizedOutput", resourceCulture);

		public static string StrRobotFrame => ResourceManager.GetString("StrRobotFrame", resourceCulture);

		public static string StrRobotFrameConstructor => ResourceManager.GetString("StrRobotFrameConstructor", resourceCulture);

		public static string StrRobotFrame_0_ => ResourceManager.GetString("StrRobotFrame_0_", resourceCulture);

		public static string StrRobotFrames => ResourceManager.GetString("StrRobotFrames", resourceCulture);

		public static string StrRobotNo_0 => ResourceManager.GetString("StrRobotNo_0", resourceCulture);

		public static string StrRobotPoints => ResourceManager.GetString("StrRobotPoints", resourceCulture);

		public static string StrRobotTool => ResourceManager.GetString("StrRobotTool", resourceCulture);

		public static string StrRobotTools => ResourceManager.GetString("StrRobotTools", resourceCulture);

		public static string StrRobotTypeDemandsXAxes => ResourceManager.GetString("StrRobotTypeDemandsXAxes", resourceCulture);

		public static string StrRobotType_0_IsNotSupportedByThisVersionOfMotionPerfect => ResourceManager.GetString("StrRobotType_0_IsNotSupportedByThisVersionOfMotionPerfect", resourceCulture);

		public static string StrRobot_0_1 => ResourceManager.GetString("StrRobot_0_1", resourceCulture);

		public static string StrRobot_0_1_ => ResourceManager.GetString("StrRobot_0_1_", resourceCulture);

		public static string StrRobot_0_AxesData_countMismatch => ResourceManager.GetString("StrRobot_0_AxesData_countMismatch", resourceCulture);

		public static string StrRobot_0_AxisSectionErrorAtLine_1_ => ResourceManager.GetString("StrRobot_0_AxisSectionErrorAtLine_1_", resourceCulture);

		public static string StrRobot_0_ErrorInCOMP_RATIOParameters => ResourceManager.GetString("StrRobot_0_ErrorInCOMP_RATIOParameters", resourceCulture);

		public static string StrRobot_0_ErrorInTABLE_PROTECTParameters => ResourceManager.GetString("StrRobot_0_ErrorInTABLE_PROTECTParameters", resourceCulture);

		public static string StrRobot_0_KINEMATIC_GROUP_MissingOrBadAxisParameters => ResourceManager.GetString("StrRobot_0_KINEMATIC_GROUP_MissingOrBadAxisParameters", resourceCulture);

		public static string StrRobot_0_MCAxis_1_NotInitialized => ResourceManager.GetString("StrRobot_0_MCAxis_1_NotInitialized", resourceCulture);

		public static string StrRobot_0_NoKINEMATIC_GROUPCommand => ResourceManager.GetString("StrRobot_0_NoKINEMATIC_GROUPCommand", resourceCulture);

		public static string StrRobot_0_SectionClosingError => ResourceManager.GetString("StrRobot_0_SectionClosingError", resourceCulture);

		public static string StrRobot_0_TABLEDataErrorAtLine_1_ => ResourceManager.GetString("StrRobot_0_TABLEDataErrorAtLine_1_", resourceCulture);

		public static string StrRobot_0_axis_1 => ResourceManager.GetString("StrRobot_0_axis_1", resourceCulture);

		public static string StrSafetyInput => ResourceManager.GetString("StrSafetyInput", resourceCulture);

		public static string StrSameIOAssigned => ResourceManager.GetString("StrSameIOAssigned", resourceCulture);

		public static string StrSameIOAssignedForFWD_JOGAndREV_JOGOnAxis_0_ => ResourceManager.GetString("StrSameIOAssignedForFWD_JOGAndREV_JOGOnAxis_0_", resourceCulture);

		public static string StrSameIOAssignedForFWD_JOGOnAxis_0_1 => ResourceManager.GetString("StrSameIOAssignedForFWD_JOGOnAxis_0_1", resourceCulture);

		public static string StrSameIOAssignedForFWD_JOGOnAxis_0_1_ofRobot2 => ResourceManager.GetString("StrSameIOAssignedForFWD_JOGOnAxis_0_1_ofRobot2", resourceCulture);

		public static string StrSameIOAssignedForREV_JOGOnAxis_0_1 => ResourceManager.GetString("StrSameIOAssignedForREV_JOGOnAxis_0_1", resourceCulture);

		public static string StrSameIOAssignedForREV_JOGOnAxis_0_1_ofRobot2 => ResourceManager.GetString("StrSameIOAssignedForREV_JOGOnAxis_0_1_ofRobot2", resourceCulture);

		public static string StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_ => ResourceManager.GetString("StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_", resourceCulture);

		public static string StrSameIOAssignedToIOOfRobot0 => ResourceManager.GetString("StrSameIOAssignedToIOOfRobot0", resourceCulture);

		public static string StrSelectForwardJogInputForAxis_0_ => ResourceManager.GetString("StrSelectForwardJogInputForAxis_0_", resourceCulture);

		public static string StrSelectReverseJogInputForAxis_0_ => ResourceManager.GetString("StrSelectReverseJogInputForAxis_0_", resourceCulture);

		public static string StrSetActiveObjectFrame => ResourceManager.GetString("StrSetActiveObjectFrame", resourceCulture);

		public static string StrSetActiveRobotFrame => ResourceManager.GetString("StrSetActiveRobotFrame", resourceCulture);

		public static string StrSetActiveTool => ResourceManager.GetString("StrSetActiveTool", resourceCulture);

		public static string StrStartRobotConfiguration => ResourceManager.GetString("StrStartRobotConfiguration", resourceCulture);

		public static string StrStopMotion => ResourceManager.GetString("StrStopMotion", resourceCulture);

		public static string StrStopMotionOperation => ResourceManager.GetString("StrStopMotionOperation", resourceCulture);

		public static string StrTABLEAreaOverlapWithRobot0 => ResourceManager.GetString("StrTABLEAreaOverlapWithRobot0", resourceCulture);

		public static string StrTABLEDataTooShortForThatRobotType => ResourceManager.GetString("StrTABLEDataTooShortForThatRobotType", resourceCulture);

		public static string StrTeachCartesian => ResourceManager.GetString("StrTeachCartesian", resourceCulture);

		public static string StrTeachJoint => ResourceManager.GetString("StrTeachJoint", resourceCulture);

		public static string StrTeachPoint => ResourceManager.GetString("StrTeachPoint", resourceCulture);

		public static string StrTheMC_CONFIGProgramHasBeenModified => ResourceManager.GetString("StrTheMC_CONFIGProgramHasBeenModified", resourceCulture);

		public static string StrTheProjectContainsPackage_0_1_WhichIsIncompatible => ResourceManager.GetString("StrTheProjectContainsPackage_0_1_WhichIsIncompatible", resourceCulture);

		public static string StrTheRobotSet_upProgramROBOT_DEFINITIONSIsNotPresentInTheProject => ResourceManager.GetString("StrTheRobotSet_upProgramROBOT_DEFINITIONSIsNotPresentInTheProject", resourceCulture);

		public static string StrTooCloseToAnotherPoint => ResourceManager.GetString("StrTooCloseToAnotherPoint", resourceCulture);

		public static string StrToolCalibrationFailed => ResourceManager.GetString("StrToolCalibrationFailed", resourceCulture);

		public static string StrUnexpectedRobotSection_0_AtLine_1_ => ResourceManager.GetString("StrUnexpectedRobotSection_0_AtLine_1_", resourceCulture);

		public static string StrWhouldYouLikeToInitAllJogInputsWithConsecutiveNumbersStartingFrom_0_ => ResourceManager.GetString("StrWhouldYouLikeToInitAllJogInputsWithConsecutiveNumbersStartingFrom_0_", resourceCulture);

		public static string StrWhouldYouLikeToInitRobotIOsWithConsecutiveNumbersStartingFrom_0_ => ResourceManager.GetString("StrWhouldYouLikeToInitRobotIOsWithConsecutiveNumbersStartingFrom_0_", resourceCulture);

		public static string StrWouldYouLikeToEnable3DVisualizer___ => ResourceManager.GetString("StrWouldYouLikeToEnable3DVisualizer___", resourceCulture);

		public static string StrWritingCollisionObjects_ => ResourceManager.GetString("StrWritingCollisionObjects_", resourceCulture);

		public static string StrWritingControllerData_ => ResourceManager.GetString("StrWritingControllerData_", resourceCulture);

		public static string StrWritingGlobalTargetsToController_ => ResourceManager.GetString("StrWritingGlobalTargetsToController_", resourceCulture);

		public static string StrWritingObjectFrames_ => ResourceManager.GetString("StrWritingObjectFrames_", resourceCulture);

		public static string StrWritingRobotFrames_ => ResourceManager.GetString("StrWritingRobotFrames_", resourceCulture);

		public static string StrWritingToolOffsets_ => ResourceManager.GetString("StrWritingToolOffsets_", resourceCulture);

		public static string StrWrongAxisCount => ResourceManager.GetString("StrWrongAxisCount", resourceCulture);

		public static string TitleJogRobot => ResourceManager.GetString("TitleJogRobot", resourceCulture);
	}
}
