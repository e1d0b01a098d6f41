/*
 * Paste command bound to Ctrl+V. It calls the control's Paste and is enabled while CanPaste is
 * true. The shared timer polls CanPaste, and IsEnabled is announced only on a change, which lets
 * bound menu items update.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Paste : ControlCommand_Base<IItemView>
    {
        /// <summary>
        /// The cached CanPaste value, seeded in the constructor. It lets OnUpdateState stay silent
        /// while the value holds steady between ticks.
        /// </summary>
        private bool _canPaste;
        #region CTOR / DTOR
        public ControlCommand_Edit_Paste(IItemView control)
            : base(control, Localizable.Cmd_Edit_Paste, IconSet.EditPasteIcon, new List<KeyGesture>() { new KeyGesture(Key.V, ModifierKeys.Control) })
        {
            _canPaste = _control.CanPaste;
        }
        #endregion

        #region Overrides
        protected override void DoExecute()
        {
            _control.Paste();
        }

        public override bool IsEnabled
        {
            get
            {
                return _control.CanPaste;
            }
        }

        protected override void OnUpdateState()
        {
            bool canPaste = _control.CanPaste;
            if (_canPaste != canPaste)
            {
                _canPaste = canPaste;
                NotifyPropertyChanged("IsEnabled");
            }
        }
        #endregion
    }
}
