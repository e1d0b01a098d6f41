using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Runs the task of the view, or resumes it.
    /// </summary>
    public class ControlCommand_Debug_Start : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_Start(IItemView control)
            : base(control, Localizable.Cmd_Debug_Run, SharedLibrary.Themes.IconSet.ProgramRunIcon, new List<KeyGesture> { new KeyGesture(Key.F5) })
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.CanExecute(SharedLibrary.Commands.Cmd_ProgramRun, _control); }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Execute(SharedLibrary.Commands.Cmd_ProgramRun, _control);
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
