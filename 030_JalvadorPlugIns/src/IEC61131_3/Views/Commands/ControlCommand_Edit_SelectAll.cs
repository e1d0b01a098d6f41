/*
 * Exposes a view's select-all action as a Ctrl+A command. Its enabled state is cached from the
 * view and refreshed in OnUpdateState, which raises a property change for IsEnabled only when the
 * view's flag differs from the cached one.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_SelectAll : ControlCommand_Base<IItemView>
    {
        #region Constructor
        public ControlCommand_Edit_SelectAll(IItemView control) : base(control, Localizable.Cmd_Edit_SelectAll, IconSet.EditSelectAll,
                                                                   new List<KeyGesture>
                                                                   {
                                                                       new KeyGesture(Key.A, ModifierKeys.Control)
                                                                   })
        {
            _canSelect = _control.CanSelectAll;
        }
        #endregion

        #region Members
        private bool _canSelect;
        #endregion

        #region Properties
        public override bool IsEnabled
        {
            // Returns the cached flag, which reflects the view as of construction or the last
            // OnUpdateState call.
            get { return _canSelect; }
        }
        #endregion

        #region Methods
        protected override void DoExecute()
        {
            _control.SelectAll();
        }

        protected override void OnUpdateState() {
            var canSelectAll = _control.CanSelectAll;
            // Notifies only on a real change. For example, a cached true followed by a current
            // true raises nothing, while a cached true followed by a current false updates the
            // cache and raises one notification.
            if (_canSelect != canSelectAll)
            {
                _canSelect = canSelectAll;
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }
        #endregion
    }
}
