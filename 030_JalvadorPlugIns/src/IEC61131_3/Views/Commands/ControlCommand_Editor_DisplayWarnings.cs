/*
 * Toolbar command that toggles whether a program editor displays warnings. Its caption switches
 * between the show and hide texts to name the action a click would take. It works only when the
 * control implements IProgramEditorErrorPresenter, and that is checked once in the constructor.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Editor_DisplayWarnings : ControlCommand_Base<IItemView>
    {
        private bool _isEnabled;

        public ControlCommand_Editor_DisplayWarnings(IItemView control, bool appearsInToolBar = true)
            : base(control, Localizable.StrShowWarnings, IconSet.Warning_16, null)
        {
            AppearsInToolBar = appearsInToolBar;
            var presenter = control as IProgramEditorErrorPresenter;
            if (presenter != null)
            {
                // The enabled state is fixed here; nothing later changes _isEnabled.
                _isEnabled = true;
                UpdateName(presenter);
            }
        }

        public override bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        protected override void DoExecute()
        {
            if (IsEnabled)
            {
                var presenter = _control as IProgramEditorErrorPresenter;
                if (presenter != null)
                {
                    presenter.DisplayWarnings = !presenter.DisplayWarnings;
                    // After toggling, the caption is refreshed so it names the opposite action.
                    UpdateName(presenter);                    
                }
            }
        }

        /// <summary>
        /// _name holds the command's caption, kept in the base class; while warnings are displayed
        /// it is set to the hide text.
        /// </summary>
        private void UpdateName(IProgramEditorErrorPresenter presenter)
        {
            if (presenter.DisplayWarnings)
            {
                _name = Localizable.StrHideWarnings;
            }
            else
            {
                _name = Localizable.StrShowWarnings;
            }
        }
    }
}
