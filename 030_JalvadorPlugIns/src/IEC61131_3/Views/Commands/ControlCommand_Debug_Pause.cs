using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Pauses the running task.
    /// </summary>
    public class ControlCommand_Debug_Pause : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_Pause(IItemView control)
            : base(control, Localizable.Cmd_Debug_Pause, SharedLibrary.Themes.IconSet.ProgramPauseIcon, null)
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.CanExecute(SharedLibrary.Commands.Cmd_ProgramPause, _control); }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Execute(SharedLibrary.Commands.Cmd_ProgramPause, _control);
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
