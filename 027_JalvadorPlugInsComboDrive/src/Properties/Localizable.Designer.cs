namespace Jalvador.PlugIns.ComboDrive.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Localizable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localizable() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.ComboDrive.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string PlugInDescription {
            get {
                return ResourceManager.GetString("PlugInDescription", resourceCulture);
            }
        }
        
        public static string PlugInFriendlyName {
            get {
                return ResourceManager.GetString("PlugInFriendlyName", resourceCulture);
            }
        }
        
        public static string SPEED_FEEDFORWARD_WARNING_HIGH {
            get {
                return ResourceManager.GetString("SPEED_FEEDFORWARD_WARNING_HIGH", resourceCulture);
            }
        }
        
        public static string SPEED_FEEDFORWARD_WARNING_LOW {
            get {
                return ResourceManager.GetString("SPEED_FEEDFORWARD_WARNING_LOW", resourceCulture);
            }
        }
        
        public static string SPEED_FEEDFORWARD_WARNING_MEDIUM {
            get {
                return ResourceManager.GetString("SPEED_FEEDFORWARD_WARNING_MEDIUM", resourceCulture);
            }
        }
        
        public static string SPEED_FEEDFORWARD_WARNING_TOOHIGH {
            get {
                return ResourceManager.GetString("SPEED_FEEDFORWARD_WARNING_TOOHIGH", resourceCulture);
            }
        }
        
        public static string StrAdvanced_mode {
            get {
                return ResourceManager.GetString("StrAdvanced_mode", resourceCulture);
            }
        }
        
        public static string StrAdvancedMode {
            get {
                return ResourceManager.GetString("StrAdvancedMode", resourceCulture);
            }
        }
        
        public static string StrAdvancedUserMode {
            get {
                return ResourceManager.GetString("StrAdvancedUserMode", resourceCulture);
            }
        }
        
        public static string StrAlarm {
            get {
                return ResourceManager.GetString("StrAlarm", resourceCulture);
            }
        }
        
        public static string StrAuto_detectTuningParameters {
            get {
                return ResourceManager.GetString("StrAuto_detectTuningParameters", resourceCulture);
            }
        }
        
        public static string StrBOOTVersion {
            get {
                return ResourceManager.GetString("StrBOOTVersion", resourceCulture);
            }
        }
        
        public static string StrCannotPerformThisActionWhileServoIsON_ {
            get {
                return ResourceManager.GetString("StrCannotPerformThisActionWhileServoIsON_", resourceCulture);
            }
        }
        
        public static string StrCannotPerformThisActionWithActiveAlarm_ {
            get {
                return ResourceManager.GetString("StrCannotPerformThisActionWithActiveAlarm_", resourceCulture);
            }
        }
        
        public static string StrClear {
            get {
                return ResourceManager.GetString("StrClear", resourceCulture);
            }
        }
        
        public static string StrClosingAutoTuningTool_ {
            get {
                return ResourceManager.GetString("StrClosingAutoTuningTool_", resourceCulture);
            }
        }
        
        public static string StrClosingInertiaTool_ {
            get {
                return ResourceManager.GetString("StrClosingInertiaTool_", resourceCulture);
            }
        }
        
        public static string StrConnectDrive {
            get {
                return ResourceManager.GetString("StrConnectDrive", resourceCulture);
            }
        }
        
        public static string StrDone {
            get {
                return ResourceManager.GetString("StrDone", resourceCulture);
            }
        }
        
        public static string StrDriveIsInTuning_lessModeOrOneParameterAuto_TuningMode_ParametersAutoTuningIsDisabled_ {
            get {
                return ResourceManager.GetString("StrDriveIsInTuning_lessModeOrOneParameterAuto_TuningMode_ParametersAutoTuningIsDisab" +
                        "led_", resourceCulture);
            }
        }
        
        public static string StrDriverInstallationFailedWithErrorCode_0_ {
            get {
                return ResourceManager.GetString("StrDriverInstallationFailedWithErrorCode_0_", resourceCulture);
            }
        }
        
        public static string StrDriversAlreadInstalled {
            get {
                return ResourceManager.GetString("StrDriversAlreadInstalled", resourceCulture);
            }
        }
        
        public static string StrDriversAreAlreadyInstalled_AreYouSureYouWantToRe_installTheDrivers_ {
            get {
                return ResourceManager.GetString("StrDriversAreAlreadyInstalled_AreYouSureYouWantToRe_installTheDrivers_", resourceCulture);
            }
        }
        
        public static string StrDriversForThisDriveHaveNotBeenInstalled_DoYouWantToInstallThemNow_ {
            get {
                return ResourceManager.GetString("StrDriversForThisDriveHaveNotBeenInstalled_DoYouWantToInstallThemNow_", resourceCulture);
            }
        }
        
        public static string StrDriversInstallationFailed {
            get {
                return ResourceManager.GetString("StrDriversInstallationFailed", resourceCulture);
            }
        }
        
        public static string StrDriversInstalledSuccessfully {
            get {
                return ResourceManager.GetString("StrDriversInstalledSuccessfully", resourceCulture);
            }
        }
        
        public static string StrDriversWereInstalledSuccessfully_ {
            get {
                return ResourceManager.GetString("StrDriversWereInstalledSuccessfully_", resourceCulture);
            }
        }
        
        public static string StrDrives_DX4 {
            get {
                return ResourceManager.GetString("StrDrives_DX4", resourceCulture);
            }
        }
        
        public static string StrDX4ScopeDoesNotHaveAWaitingState {
            get {
                return ResourceManager.GetString("StrDX4ScopeDoesNotHaveAWaitingState", resourceCulture);
            }
        }
        
        public static string StrEnableAdvancedMode {
            get {
                return ResourceManager.GetString("StrEnableAdvancedMode", resourceCulture);
            }
        }
        
        public static string StrEnableMotor_ {
            get {
                return ResourceManager.GetString("StrEnableMotor_", resourceCulture);
            }
        }
        
        public static string StrErrorInfo {
            get {
                return ResourceManager.GetString("StrErrorInfo", resourceCulture);
            }
        }
        
        public static string StrFailedToReadInertiaToolState {
            get {
                return ResourceManager.GetString("StrFailedToReadInertiaToolState", resourceCulture);
            }
        }
        
        public static string StrFirmware {
            get {
                return ResourceManager.GetString("StrFirmware", resourceCulture);
            }
        }
        
        public static string StrFirmwareVersion {
            get {
                return ResourceManager.GetString("StrFirmwareVersion", resourceCulture);
            }
        }
        
        public static string StrFPGAVersion {
            get {
                return ResourceManager.GetString("StrFPGAVersion", resourceCulture);
            }
        }
        
        public static string StrGenericBulkDevice {
            get {
                return ResourceManager.GetString("StrGenericBulkDevice", resourceCulture);
            }
        }
        
        public static string StrInertiaDetection {
            get {
                return ResourceManager.GetString("StrInertiaDetection", resourceCulture);
            }
        }
        
        public static string StrInitializingTool_ {
            get {
                return ResourceManager.GetString("StrInitializingTool_", resourceCulture);
            }
        }
        
        public static string StrInstall {
            get {
                return ResourceManager.GetString("StrInstall", resourceCulture);
            }
        }
        
        public static string StrInstallDX3Drivers {
            get {
                return ResourceManager.GetString("StrInstallDX3Drivers", resourceCulture);
            }
        }
        
        public static string StrInstallDX3USBDrivers {
            get {
                return ResourceManager.GetString("StrInstallDX3USBDrivers", resourceCulture);
            }
        }
        
        public static string StrInstallingDrivers_ {
            get {
                return ResourceManager.GetString("StrInstallingDrivers_", resourceCulture);
            }
        }
        
        public static string StrInstallTheNecessaryDriversToBeAbleToCommissionDX3DriveOverAUsbConnection_ {
            get {
                return ResourceManager.GetString("StrInstallTheNecessaryDriversToBeAbleToCommissionDX3DriveOverAUsbConnection_", resourceCulture);
            }
        }
        
        public static string StrInstallJalvadorDrivers {
            get {
                return ResourceManager.GetString("StrInstallJalvadorDrivers", resourceCulture);
            }
        }
        
        public static string StrInvalidOwner {
            get {
                return ResourceManager.GetString("StrInvalidOwner", resourceCulture);
            }
        }
        
        public static string StrIsSafetyOperationSupported {
            get {
                return ResourceManager.GetString("StrIsSafetyOperationSupported", resourceCulture);
            }
        }
        
        public static string StrJogBackward_ {
            get {
                return ResourceManager.GetString("StrJogBackward_", resourceCulture);
            }
        }
        
        public static string StrJogForward_ {
            get {
                return ResourceManager.GetString("StrJogForward_", resourceCulture);
            }
        }
        
        public static string StrLoadFirmware_ {
            get {
                return ResourceManager.GetString("StrLoadFirmware_", resourceCulture);
            }
        }
        
        public static string StrLoadingInertiaPassedSuccessfully_ {
            get {
                return ResourceManager.GetString("StrLoadingInertiaPassedSuccessfully_", resourceCulture);
            }
        }
        
        public static string StrLoadingPJOGConfig_ {
            get {
                return ResourceManager.GetString("StrLoadingPJOGConfig_", resourceCulture);
            }
        }
        
        public static string StrMainPower {
            get {
                return ResourceManager.GetString("StrMainPower", resourceCulture);
            }
        }
        
        public static string StrMakeSureTheDriveIsConnectedToThePCOnAUsbPortInOrderToInstallTheDrivers_ {
            get {
                return ResourceManager.GetString("StrMakeSureTheDriveIsConnectedToThePCOnAUsbPortInOrderToInstallTheDrivers_", resourceCulture);
            }
        }
        
        public static string StrMissingInfoConfiguration {
            get {
                return ResourceManager.GetString("StrMissingInfoConfiguration", resourceCulture);
            }
        }
        
        public static string StrMotorModel {
            get {
                return ResourceManager.GetString("StrMotorModel", resourceCulture);
            }
        }
        
        public static string StrNoDriversInstalled {
            get {
                return ResourceManager.GetString("StrNoDriversInstalled", resourceCulture);
            }
        }
        
        public static string StrOver_travel {
            get {
                return ResourceManager.GetString("StrOver_travel", resourceCulture);
            }
        }
        
        public static string StrParameterAuto_Tuning {
            get {
                return ResourceManager.GetString("StrParameterAuto_Tuning", resourceCulture);
            }
        }
        
        public static string StrParametersAutoTuningAvailableOnlyInManualTuningMode {
            get {
                return ResourceManager.GetString("StrParametersAutoTuningAvailableOnlyInManualTuningMode", resourceCulture);
            }
        }
        
        public static string StrParametersVersion {
            get {
                return ResourceManager.GetString("StrParametersVersion", resourceCulture);
            }
        }
        
        public static string StrParameterTable {
            get {
                return ResourceManager.GetString("StrParameterTable", resourceCulture);
            }
        }
        
        public static string StrPlugInTheDriveToAUsbPortOnThePC_ {
            get {
                return ResourceManager.GetString("StrPlugInTheDriveToAUsbPortOnThePC_", resourceCulture);
            }
        }
        
        public static string StrPressNextToInstallDrivers {
            get {
                return ResourceManager.GetString("StrPressNextToInstallDrivers", resourceCulture);
            }
        }
        
        public static string StrProfileGenerator {
            get {
                return ResourceManager.GetString("StrProfileGenerator", resourceCulture);
            }
        }
        
        public static string StrReconnecting {
            get {
                return ResourceManager.GetString("StrReconnecting", resourceCulture);
            }
        }
        
        public static string StrRefresh {
            get {
                return ResourceManager.GetString("StrRefresh", resourceCulture);
            }
        }
        
        public static string StrReprogramFPGA_ {
            get {
                return ResourceManager.GetString("StrReprogramFPGA_", resourceCulture);
            }
        }
        
        public static string StrResetDrive {
            get {
                return ResourceManager.GetString("StrResetDrive", resourceCulture);
            }
        }
        
        public static string StrResetDriveFailed {
            get {
                return ResourceManager.GetString("StrResetDriveFailed", resourceCulture);
            }
        }
        
        public static string StrRestart {
            get {
                return ResourceManager.GetString("StrRestart", resourceCulture);
            }
        }
        
        public static string StrSavingPJOGConfig_ {
            get {
                return ResourceManager.GetString("StrSavingPJOGConfig_", resourceCulture);
            }
        }
        
        public static string StrSavingResults_ {
            get {
                return ResourceManager.GetString("StrSavingResults_", resourceCulture);
            }
        }
        
        public static string StrSearchingForDevices_ {
            get {
                return ResourceManager.GetString("StrSearchingForDevices_", resourceCulture);
            }
        }
        
        public static string StrSerialNumber {
            get {
                return ResourceManager.GetString("StrSerialNumber", resourceCulture);
            }
        }
        
        public static string StrServoModel {
            get {
                return ResourceManager.GetString("StrServoModel", resourceCulture);
            }
        }
        
        public static string StrSetupTool_ {
            get {
                return ResourceManager.GetString("StrSetupTool_", resourceCulture);
            }
        }
        
        public static string StrSkip {
            get {
                return ResourceManager.GetString("StrSkip", resourceCulture);
            }
        }
        
        public static string StrStartJogging_ {
            get {
                return ResourceManager.GetString("StrStartJogging_", resourceCulture);
            }
        }
        
        public static string StrStartMoving_ {
            get {
                return ResourceManager.GetString("StrStartMoving_", resourceCulture);
            }
        }
        
        public static string StrStatus {
            get {
                return ResourceManager.GetString("StrStatus", resourceCulture);
            }
        }
        
        public static string StrStopMoving_ {
            get {
                return ResourceManager.GetString("StrStopMoving_", resourceCulture);
            }
        }
        
        public static string StrStoppingJog_ {
            get {
                return ResourceManager.GetString("StrStoppingJog_", resourceCulture);
            }
        }
        
        public static string StrStoppingPJOG_ {
            get {
                return ResourceManager.GetString("StrStoppingPJOG_", resourceCulture);
            }
        }
    }
}
