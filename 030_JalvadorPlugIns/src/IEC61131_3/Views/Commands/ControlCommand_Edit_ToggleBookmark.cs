using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Sets or removes a bookmark at the caret.
    /// </summary>
    public class ControlCommand_Edit_ToggleBookmark : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Edit_ToggleBookmark(IItemView control)
            : base(control, Localizable.Cmd_Edit_ToggleBookmark, SharedLibrary.Themes.IconSet.EditBookmarkIcon, new List<KeyGesture> { new KeyGesture(Key.F2, ModifierKeys.Control | ModifierKeys.Shift) })
        {
            AppearsInContextMenu = false;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && _control.HasCaretInfo; }
        }

        protected override void DoExecute()
        {
            _control.ToggleBookmark();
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
