using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Goes to the declaration of the symbol at the caret.
    /// </summary>
    public class ControlCommand_Edit_GoToDefinition : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Edit_GoToDefinition(IItemView control, bool rootLevelMenu)
            : base(control, Localizable.Cmd_Edit_GoToDefinition, null, new List<KeyGesture> { new KeyGesture(Key.F12) })
        {
            if (!rootLevelMenu)
                ContextMenuPath = Localizable.StrVariables;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && _control.CanSelectReplaceSymbol || _control.HasCaretInfo; }
        }

        protected override void DoExecute()
        {
            _control.GoToCurrentSymbolDefinition();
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
