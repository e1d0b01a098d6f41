using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Sends the changed programs to the running task without stopping it.
    /// </summary>
    public class ControlCommand_Debug_OnlineChange : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_OnlineChange(IItemView control)
            : base(control, Localizable.Cmd_Debug_OnlineChange, SharedLibrary.Themes.IconSet.UpdateOnline_24, null)
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && ControlCommandRouting.Task(_control) != null && ControlCommandRouting.Task(_control).IsRunning; }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Task(_control).DoOnlineChange();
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
