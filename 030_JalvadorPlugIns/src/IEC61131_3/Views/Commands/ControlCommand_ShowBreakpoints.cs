using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Opens the list of the task's breakpoints.
    /// </summary>
    public class ControlCommand_ShowBreakpoints : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_ShowBreakpoints(IItemView control)
            : base(control, Localizable.Cmd_Show_Breakpoints, SharedLibrary.Themes.IconSet.ProgramBreakpointsIcon, null)
        {
            AppearsInContextMenu = false;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.Task(_control) != null; }
        }

        protected override void DoExecute()
        {
            _control.Model?.MainWindow?.OpenToolWindow("BreakpointsControl", true);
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
