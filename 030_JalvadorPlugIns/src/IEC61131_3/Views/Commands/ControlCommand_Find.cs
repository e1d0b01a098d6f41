using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Opens the search in the view, or in the whole project.
    /// </summary>
    public class ControlCommand_Find : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        private readonly bool _inProject;
        public ControlCommand_Find(IItemView control, bool inProject)
            : base(control, inProject ? SharedLibrary.Properties.Localizable.CmdFindInProject : SharedLibrary.Properties.Localizable.CmdFind, SharedLibrary.Themes.IconSet.EditFindIcon, inProject ? new List<KeyGesture> { new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift) } : new List<KeyGesture> { new KeyGesture(Key.F, ModifierKeys.Control) })
        {
            _inProject = inProject;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && true; }
        }

        protected override void DoExecute()
        {
            ControlCommandRouting.Execute(_inProject ? SharedLibrary.Commands.Cmd_FindAllInProject : (RoutedCommand)ApplicationCommands.Find, _control);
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
