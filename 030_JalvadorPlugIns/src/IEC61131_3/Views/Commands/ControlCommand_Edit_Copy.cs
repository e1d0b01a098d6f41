/*
 * Copy command bound to Ctrl+C. It forwards to the control's Copy and is enabled while the
 * control's CanCopy is true. The enabled state is polled on the shared base timer and compared
 * with a cached value, so IsEnabled is announced only when CanCopy flips.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Copy : ControlCommand_Base<IItemView>
    {
        /// <summary>
        /// The last CanCopy value seen, seeded in the constructor. For example, a tick that reads
        /// true after a cached false stores true and announces IsEnabled once.
        /// </summary>
        private bool _canCopy;
        #region CTOR / DTOR
        public ControlCommand_Edit_Copy(IItemView control)
            : base(control, Properties.Localizable.Cmd_Edit_Copy, IconSet.EditCopyIcon, new List<KeyGesture>() { new KeyGesture(Key.C, ModifierKeys.Control) })
        {
            _canCopy = _control.CanCopy;
        }
        #endregion

        #region Overrides
        protected override void DoExecute()
        {
            _control.Copy();
        }

        public override bool IsEnabled
        {
            get
            {
                return _control.CanCopy;
            }
        }

        protected override void OnUpdateState()
        {
            bool canCopy = _control.CanCopy;
            if (canCopy != _canCopy)
            {
                _canCopy = canCopy;
                NotifyPropertyChanged("IsEnabled");
            }
        }
        #endregion
    }
}
