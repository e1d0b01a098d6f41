using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Adds the symbol at the caret to the first watch window.
    /// </summary>
    public class ControlCommand_Debug_AddWatch : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Debug_AddWatch(IItemView control, bool rootLevelMenu)
            : base(control, Localizable.Cmd_Debug_AddWatch, SharedLibrary.Themes.IconSet.WatchAddNew_16, new List<KeyGesture> { new KeyGesture(Key.W, ModifierKeys.Control | ModifierKeys.Shift) })
        {
            if (!rootLevelMenu)
                ContextMenuPath = Localizable.StrVariables;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && _control.HasCaretInfo || _control.HasSelection; }
        }

        protected override void DoExecute()
        {
            _control.AddWatchVariable(0);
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
