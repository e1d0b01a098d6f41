using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Shows the statement the paused task runs next.
    /// </summary>
    public class ControlCommand_Debug_ShowNextStatement : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_ShowNextStatement(IItemView control)
            : base(control, Localizable.Cmd_Debug_ShowNextStatement, SharedLibrary.Themes.IconSet.ProgramCurrentDebugPosIcon, null)
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.Task(_control)?.DebugManager != null && _control.IsDebugMode; }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Task(_control).DebugManager.UpdateStepPosition(_control, true);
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
