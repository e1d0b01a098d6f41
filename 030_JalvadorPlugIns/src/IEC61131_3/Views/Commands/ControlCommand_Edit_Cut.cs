/*
 * Cut command bound to Ctrl+X. It forwards to the control's Cut and is enabled while CanCut is
 * true. The base timer polls CanCut, and IsEnabled is announced only when the polled value differs
 * from the cached one.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Cut: ControlCommand_Base<IItemView>
    {
        /// <summary>
        /// The last CanCut value seen. It is seeded in the constructor so that the first tick
        /// reports only a real change.
        /// </summary>
        private bool _canCut;
        #region CTOR / DTOR
        public ControlCommand_Edit_Cut(IItemView control)
            : base(control, Localizable.Cmd_Edit_Cut, IconSet.EditCutIcon, new List<KeyGesture>() { new KeyGesture(Key.X, ModifierKeys.Control) })
        {
            _canCut = _control.CanCut;
        }
        #endregion

        #region Overrides
        protected override void DoExecute()
        {
            _control.Cut();
        }

        public override bool IsEnabled
        {
            get
            {
                return _control.CanCut;
            }
        }

        protected override void OnUpdateState()
        {
            bool canCut = _control.CanCut;
            if (canCut != _canCut)
            {
                _canCut = canCut;
                NotifyPropertyChanged("IsEnabled");
            }
        }
        #endregion
    }
}
