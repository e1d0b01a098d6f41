using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Removes every bookmark of the view.
    /// </summary>
    public class ControlCommand_Edit_ClearBookmarks : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Edit_ClearBookmarks(IItemView control)
            : base(control, Localizable.Cmd_Edit_ClearBookmarks, SharedLibrary.Themes.IconSet.EditClearAllBookmarksIcon, null)
        {
            AppearsInContextMenu = false;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && true; }
        }

        protected override void DoExecute()
        {
            _control.DeleteAllBookmarks();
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
