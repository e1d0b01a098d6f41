/*
 * Defines the function that switches a drive's tuning mode. The function holds the requested mode
 * and the module's tuning component. Its builder creates four states (warning, setup, reconnect
 * and done), links them, and returns the warning state as the entry point. While the wizard runs,
 * the states read the owner's properties. Setting NewTuningMode raises a change notification,
 * which lets the setup state re-evaluate whether it may advance.
 */
using System;
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Functions.SwitchTuningMode
{
    internal class SwitchTuningModeBuilder : FunctionBuilder
    {
        public override IFunctionState Build(Function owner)
        {
            // Only a SwitchTuningMode owner is accepted, so the as-cast below cannot yield null.
            if (!(owner is SwitchTuningMode))
                throw new ArgumentException("owner");

            SwitchTuningMode stm = owner as SwitchTuningMode;

            IFunctionState state_warning = new State_Warning(stm);
            IFunctionState state_setup = new State_Setup(stm);
            IFunctionState state_reconnect = new State_Reconnect(stm);
            IFunctionState state_done = new State_Done(stm);

            // Each state gets three links. The third is state_done for all four states, the
            // warning state has no first link, and the done state has no second link.
            state_warning.Connect(null, state_setup, state_done);
            state_setup.Connect(state_warning, state_reconnect, state_done);
            state_reconnect.Connect(state_setup, state_done, state_done);
            state_done.Connect(state_reconnect, null, state_done);

            return state_warning;
        }
    }

    public class SwitchTuningMode : Function
    {
        private string _newTuningMode;
        private Component_Tuning _tuningModule;

        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect/EtherCAT_Drive_Switch_Tuning_Mode";
            }
        }

        public SwitchTuningMode(Module module)
            : base(module, new SwitchTuningModeBuilder())
        {
            // The tuning component is looked up once here, and Tuning returns that same reference
            // afterwards.
            _tuningModule = module.GetComponent<Component_Tuning>();
        }

        public Component_Tuning Tuning
        {
            get { return _tuningModule; }
        }

        public string NewTuningMode
        {
            get { return _newTuningMode; }
            set
            {
                // Notifying only on a real change keeps the setup state from re-evaluating
                // CanMoveNext needlessly.
                if (_newTuningMode != value)
                {
                    _newTuningMode = value;
                    NotifyPropertyChanged("NewTuningMode");
                }
            }
        }

        public string MessageOnFailure
        {
            // Inserts LastError into the localized failure text.
            get { return string.Format(Properties.Localizable.StrTuningSetupFailure, this.LastError); }
        }
    }
}
