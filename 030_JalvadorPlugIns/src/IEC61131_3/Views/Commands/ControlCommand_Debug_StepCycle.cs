using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Runs the task one cycle.
    /// </summary>
    public class ControlCommand_Debug_StepCycle : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_StepCycle(IItemView control)
            : base(control, Localizable.Cmd_Debug_StepOver, SharedLibrary.Themes.IconSet.ProgramStepIcon, null)
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.Task(_control) != null && ControlCommandRouting.Task(_control).CanStepRun(-1); }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Task(_control).StepRun(-1);
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
    }
}
