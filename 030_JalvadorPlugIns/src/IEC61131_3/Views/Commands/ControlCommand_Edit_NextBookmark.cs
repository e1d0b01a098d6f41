using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Goes to the bookmark after the caret.
    /// </summary>
    public class ControlCommand_Edit_NextBookmark : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Edit_NextBookmark(IItemView control)
            : base(control, Localizable.Cmd_Edit_NextBookmark, SharedLibrary.Themes.IconSet.EditNextBookmarkIcon, new List<KeyGesture> { new KeyGesture(Key.F2) })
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
            _control.NavigateToNextBookmark();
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
