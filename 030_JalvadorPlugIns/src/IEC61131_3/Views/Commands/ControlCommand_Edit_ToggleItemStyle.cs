using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Swaps the drawing style of the selected item (a contact or coil kind, a negation).
    /// </summary>
    public class ControlCommand_Edit_ToggleItemStyle : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Edit_ToggleItemStyle(IItemView control, bool rootLevelMenu)
            : base(control, Localizable.Cmd_Edit_SwapItemStyle, null, null)
        {
            if (!rootLevelMenu)
                ContextMenuPath = Localizable.StrVariables;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && _control.CanSwapItemStyle(); }
        }

        protected override void DoExecute()
        {
            _control.SwapItemStyle();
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
