using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Runs the task one statement.
    /// </summary>
    public class ControlCommand_Debug_Step : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_Step(IItemView control)
            : base(control, Localizable.Cmd_Debug_Step, SharedLibrary.Themes.IconSet.ProgramStepOverIcon, new List<KeyGesture> { new KeyGesture(Key.F10) })
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.CanExecute(SharedLibrary.Commands.Cmd_ProgramStep, _control); }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Execute(SharedLibrary.Commands.Cmd_ProgramStep, _control);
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
