using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Stops the task of the view.
    /// </summary>
    public class ControlCommand_Debug_Stop : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_Stop(IItemView control)
            : base(control, Localizable.Cmd_Debug_Stop, SharedLibrary.Themes.IconSet.ProgramStopIcon, new List<KeyGesture> { new KeyGesture(Key.F5, ModifierKeys.Shift) })
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.CanExecute(SharedLibrary.Commands.Cmd_ProgramStop, _control); }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Execute(SharedLibrary.Commands.Cmd_ProgramStop, _control);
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
