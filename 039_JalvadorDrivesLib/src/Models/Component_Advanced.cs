/*
 * Drive component for advanced-mode access. It checks passwords against a fixed table of authority
 * levels, switches the drive into high authority by sending a command word, and builds
 * firmware-upgrade functions for the DSP and FPGA images. The shared ModuleState records whether
 * high authority is active and with which mask; this component sets it on entry and clears it when
 * the state reports a disconnect. The enter-advanced-mode command is optional: if the drive lacks
 * it, entering high authority still updates the state but sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.XSD;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;

namespace Jalvador.DrivesLib.Models
{
    public class Component_Advanced : DriveComponent
    {
        #region Fields
        /// <summary>
        /// Shared module state; this component writes its high-authority flag and mask.
        /// </summary>
        protected readonly ModuleState _state;

        /// <summary>
        /// Null when the drive has no usable enter-advanced-mode function.
        /// </summary>
        protected readonly Command _enterAdvancedModeCmd;

        /// <summary>
        /// Text written by the enter-advanced-mode command; derived classes can override it.
        /// </summary>
        protected virtual string HighAuthorityWord { get { return "ADVANCED_MODE_WORD";} }


        #endregion
        #region Constructor
        /// <summary>
        /// Static, so every instance serves the same level table and callers can list the levels
        /// without a drive.
        /// </summary>
        public static IEnumerable<HighAuthorityDescriptor> HighAuthorityDescriptors 
        { 
            get { return s_descriptors; } 
        }
        public override string HelpKeyword
        {
             get { return "MotionPerfect/EtherCAT_Device_Info"; }
        }
        public Component_Advanced(Drive drive, ModuleState state, int ioTimeout)
            : base(Jalvador.SharedLibrary.Properties.Localizable.StrAdvanced, drive, ioTimeout, null)
        {
            _state = state;
            // Subscribed so that a lost connection clears high authority.
            _state.PropertyChanged += OnDriveStateChanged;

            try
            {
                // The Command constructor throws when the function is missing or the data link
                // does not support it; catching the exception lets the component exist without
                // advanced mode.
                _enterAdvancedModeCmd = new Command(drive, RalvaToFunctionConstants.ENTER_ADVANCED_MODE);
            }
            catch (Exception)
            {
                _enterAdvancedModeCmd = null;
            }
        }
        #endregion

        #region EventHandlers

        private void OnDriveStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the change to disconnected matters; other property changes and reconnects leave
            // the authority state as it is.
            if (e.PropertyName == "IsConnected" && !_state.IsConnected)
            {
                _state.UpdateHighAuthority(false, 0);
            }
        }
        #endregion

        #region Implementation of IVisitableModuleComponent
        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        #endregion

        #region IModuleComponent Members

        /// <summary>
        /// Finds the level by exact, case-sensitive name, then compares the password with that
        /// level's word. A match returns the level's mask; an unknown level and a wrong password
        /// both return 0 with the same error text. Example: the second table entry returns mask 1,
        /// and the first returns -1, which has every bit set.
        /// </summary>
        public virtual int Authenticate(string password, string level, out string error)
        {
            error = string.Empty;

            var descriptor = s_descriptors.FirstOrDefault(d => d.Name == level);
            if (descriptor != null && password == descriptor.AuthenticationWord)
            {
                return descriptor.Mask;
            }
            else
            {
                error = Localizable.StrThePasswordIsIncorrect;
                return 0;
            }
        }



        #endregion

        #region Public Methods
        /// <summary>
        /// Runs on a worker thread through CancelableOperation, with a one-unit communications
        /// context and UI timeout. When silent, no progress message is logged and the state is not
        /// updated, so the command word is sent without the UI seeing a change. mask reaches only
        /// the state.
        /// </summary>
        public virtual void EnterHighAuthority(bool silent = false, int mask = 0)
        {

            CancelableOperation.ExecuteInThread<ICommunicationsContext>(
                (oc) =>
                {
                    if (!silent)
                    {
                        CancelableOperation.Progress.LogMessage(Localizable.StrEnablingAdvancedMode_);
                    }

                    // Skipped when the constructor could not build the command; the state is still
                    // updated below.
                    if (_enterAdvancedModeCmd != null)
                    {
                        _enterAdvancedModeCmd.Execute(HighAuthorityWord, oc);
                    }

                    if (!silent)
                    {
                        _state.UpdateHighAuthority(true, mask);
                    }

                }, CreateCommunicationsContext(1),
                CalculateUiTimeout(1, silent));

        }
        #endregion

        public Function CreateFirmwareUpgrade_DSP(Func<IEnumerable<Drive>> enumSameDevices)
        {
            // true selects the DSP image in FirmwareUpgrade; the FPGA method passes false.
            bool loadDsp = true;
            Drive drive = this.Module.Drive;
            // The descriptor gets the DSP file name, filter, password and restart settings, and
            // its warning text depends on whether the drive reports any modules.
            var firmwereDescriptor = new FirmwareDescriptor(this.Module.Drive,
                RalvaToInfoConstants.FW_UPDATE_DSP_FILE_NAME, RalvaToInfoConstants.FW_UPDATE_DSP_FILTER, RalvaToInfoConstants.FW_UPDATE_DSP_PSWD, 
                    RalvaToInfoConstants.FW_UPDATE_DEVICE_AUTO_RESTARTS, RalvaToInfoConstants.FW_UPDATE_DSP_NEED_RESTART, 
                Localizable.FirmwareFilesFilterFor, Localizable.TitleFirmwareProcedure, Localizable.StrFirmwareUpdateSuccess, Localizable.StrFirmwareUpdateFailed, Localizable.StrMakeSureItIsSafeToDoFirmwareUpdate,
                    Module.Drive.Modules.Any() ? Localizable.StrLoadFirmwareWarningDrive : Localizable.StrLoadFirmwareWarning);

            // Without a callback, the upgrade targets only this drive.
            IEnumerable<Drive> drives = enumSameDevices != null ? enumSameDevices() : new[] { this.Module.Drive };

            return new FirmwareUpgrade(loadDsp, drive, firmwereDescriptor, drives);
        }

        /// <summary>
        /// Same as the DSP method, but with the FPGA constants and texts and with loadDsp false.
        /// </summary>
        public Function CreateFirmwareUpgrade_FPGA(Func<IEnumerable<Drive>> enumSameDevices)
        {
            bool loadDsp = false;
            Drive drive = this.Module.Drive;
            var firmwereDescriptor = new FirmwareDescriptor(this.Module.Drive,
                RalvaToInfoConstants.FW_UPDATE_FPGA_FILE_NAME, RalvaToInfoConstants.FW_UPDATE_FPGA_FILTER, RalvaToInfoConstants.FW_UPDATE_FPGA_PSWD,
                RalvaToInfoConstants.FW_UPDATE_DEVICE_AUTO_RESTARTS, RalvaToInfoConstants.FW_UPDATE_FPGA_NEED_RESTART, 
                Localizable.FPGAFilesFilterFor, Localizable.TitleFPGAProcedure, Localizable.StrFPGAUpdateSuccess, Localizable.StrFPGAUpdateFailed, Localizable.StrMakeSureItIsSafeToDoFPGAUpdate,
                    Module.Drive.Modules.Any() ? Localizable.StrLoadFPGAWarningDrive : Localizable.StrLoadFPGAWarning);

            IEnumerable<Drive> drives = enumSameDevices != null ? enumSameDevices() : new[] { this.Module.Drive };

            return new FirmwareUpgrade(loadDsp, drive, firmwereDescriptor, drives);
        }

        #region Inner Classes
        /// <summary>
        /// Level table used by Authenticate; each entry pairs the expected word with a level name,
        /// a display name and a permission mask.
        /// </summary>
        private static readonly HighAuthorityDescriptor[] s_descriptors = new HighAuthorityDescriptor[] {
            new HighAuthorityDescriptor("MAKER_LEVEL_PASSWORD", "JALVADOR", Localizable.StrJalvador, -1),
            new HighAuthorityDescriptor("DISTRIBUTOR_LEVEL_PASSWORD", "Distributor", Localizable.StrDistributor, 1),
        };

        /// <summary>
        /// Immutable record of one authority level; all values are fixed at construction.
        /// </summary>
        public class HighAuthorityDescriptor
        {
            public HighAuthorityDescriptor(string authenticationWord, string name, string displayName, int mask)
            {
                this.AuthenticationWord = authenticationWord;
                this.Name = name;
                this.DisplayName = displayName;
                this.Mask = mask;
            }

            public string AuthenticationWord { get; }
            public string Name { get; }
            public string DisplayName { get; }
            public int Mask { get; }
        }
        #endregion
    }
}
