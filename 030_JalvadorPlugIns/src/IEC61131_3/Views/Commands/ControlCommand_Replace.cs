using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Opens the search and replace of the view.
    /// </summary>
    public class ControlCommand_Replace : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_Replace(IItemView control)
            : base(control, SharedLibrary.Properties.Localizable.CmdReplace, SharedLibrary.Themes.IconSet.EditFindReplaceIcon, new List<KeyGesture> { new KeyGesture(Key.H, ModifierKeys.Control) })
        {
            
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && !_control.IsReadOnly; }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Execute(ApplicationCommands.Replace, _control);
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
