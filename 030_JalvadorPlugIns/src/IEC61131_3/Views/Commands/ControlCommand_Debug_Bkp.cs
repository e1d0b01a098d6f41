using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Sets or removes a breakpoint at the caret.
    /// </summary>
    public class ControlCommand_Debug_Bkp : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_Bkp(IItemView control)
            : base(control, Localizable.Cmd_Debug_ToggleBkp, SharedLibrary.Themes.IconSet.ProgramBreakpointToggleIcon, new List<KeyGesture> { new KeyGesture(Key.F9) })
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.Task(_control) != null && _control.HasCaretInfo; }
        }

        protected override void DoExecute()
        {
            _control.ToggleBreakpoint();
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
