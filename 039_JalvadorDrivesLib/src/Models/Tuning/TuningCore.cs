using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Tuning
{
    /// <summary>
    /// A tuning editor of one module (the tuning mode's model): switches the drive's tuning mode, reads and writes
    /// the drive's tuning functions and starts its inertia detection.
    /// </summary>
    public abstract class TuningCore : TuningBase
    {
        protected TuningCore(Module module)
        {
            Module = module;
        }

        public Module Module { get; private set; }

        /// <summary>
        /// Reads what the editor shows from the drive: here the online vibration suppression, where the drive has it.
        /// </summary>
        public virtual void ReadTuningSettings()
        {
            var tuning = Module.GetComponent<Component_Tuning>();
            if (tuning != null && tuning.IsOnlineVibrationSuppressionSupported)
            {
                OnlineVibrationSuppression = ReadFunctionValue(RalvaToFunctionConstants.TUNE_AUTONOTCH_EN_ADDR) == "1";
            }
        }

        /// <summary>
        /// Sets the drive's tuning mode; listeners of "TuningMode" read the drive's mode again (a drive that needs a
        /// reset for it keeps the old one until then).
        /// </summary>
        public void SwitchTuningMode(string mode)
        {
            Module.GetComponent<Component_Tuning>().SwitchTuningMode(mode);
            NotifyPropertyChanged("TuningMode");
        }

        /// <summary>
        /// Starts the drive's inertia detection (its inertia ratio handling command).
        /// </summary>
        public void DetectInertia()
        {
            SaveFunctionValue(RalvaToFunctionConstants.INERTIA_CMD_REG_ADDR, "1");
        }

        /// <summary>
        /// Writes one of the drive's functions.
        /// </summary>
        public void SaveFunctionValue(RalvaToFunctionConstants address, string value)
        {
            CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>(oc =>
            {
                Command cmd = new Command(Module, address);
                cmd.Execute(value, oc);
            }), new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Reads one of the drive's functions; null when the drive gave no value.
        /// </summary>
        public string ReadFunctionValue(RalvaToFunctionConstants address)
        {
            string value = null;
            CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>(oc =>
            {
                Command cmd = new Command(Module, address);
                value = cmd.ExecuteGet(oc);
            }), new SimpleCommunicationsContext(), 500);
            return value;
        }

        public override void Dispose()
        {
            Module = null;
            base.Dispose();
        }
    }
}
