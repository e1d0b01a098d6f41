/*
 * Undo command bound to Ctrl+Z and kept out of context menus. It calls the control's Undo and is
 * enabled while CanUndo is true. The shared base timer polls CanUndo, and IsEnabled is announced
 * only when the polled value differs from the cached one.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Undo: ControlCommand_Base<IItemView>
    {
        /// <summary>
        /// The cached CanUndo value, seeded in the constructor. For example, a tick reading false
        /// after true stores false and raises IsEnabled once.
        /// </summary>
        private bool _canUndo;
        #region CTOR / DTOR
        public ControlCommand_Edit_Undo(IItemView control)
            : base(control, Localizable.Cmd_Edit_Undo, IconSet.EditUndo, new List<KeyGesture>() { new KeyGesture(Key.Z, ModifierKeys.Control) })
        {
            AppearsInContextMenu = false;
            _canUndo = _control.CanUndo;
        }
        #endregion

        #region Overrides
        protected override void DoExecute()
        {
            _control.Undo();
        }

        public override bool IsEnabled
        {
            get
            {
                return _control.CanUndo;
            }
        }

        protected override void OnUpdateState()
        {
            bool canUndo = _control.CanUndo;
            if (_canUndo != canUndo)
            {
                _canUndo = canUndo;
                NotifyPropertyChanged("IsEnabled");
            }
        }
        #endregion

    }

}
