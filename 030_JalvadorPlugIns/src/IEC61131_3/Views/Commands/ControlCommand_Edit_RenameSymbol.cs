using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Renames the symbol at the caret in the project.
    /// </summary>
    public class ControlCommand_Edit_RenameSymbol : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Edit_RenameSymbol(IItemView control, bool rootLevelMenu)
            : base(control, SharedLibrary.Properties.Localizable.CmdRename, null, new List<KeyGesture> { new KeyGesture(Key.F2, ModifierKeys.Control) })
        {
            if (!rootLevelMenu)
                ContextMenuPath = Localizable.StrVariables;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && _control.CanRenameSymbol(); }
        }

        protected override void DoExecute()
        {
            _control.RenameSymbol(_control.Owner);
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
