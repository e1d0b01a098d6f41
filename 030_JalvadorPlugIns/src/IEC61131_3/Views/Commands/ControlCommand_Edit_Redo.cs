/*
 * Exposes a view's redo operation as a command bound to Ctrl+Y and kept out of the context menu.
 * Executing it calls the view's Redo. OnUpdateState compares the view's current redo availability
 * with a cached copy and raises a change for IsEnabled only when the two differ.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Redo : ControlCommand_Base<IItemView>
    {
        #region Constructor
        public ControlCommand_Edit_Redo(IItemView control) : base(control, Localizable.Cmd_Edit_Redo, IconSet.EditRedo,
                                                              new List<KeyGesture>
                                                              {
                                                                  new KeyGesture(Key.Y, ModifierKeys.Control)
                                                              })
        {
            AppearsInContextMenu = false;
            // Seeds the cache so the first OnUpdateState call notifies only if availability has
            // changed since construction.
            _canRedo = _control.CanRedo;
        }
        #endregion

        #region Members
        private bool _canRedo;
        #endregion

        #region Properties
        public override bool IsEnabled
        {
            // Reads the view live rather than the cache. The cache only decides when the change
            // notification is raised.
            get { return _control.CanRedo; }
        }
        #endregion

        #region Methods
        protected override void DoExecute()
        {
            _control.Redo();
        }

        protected override void OnUpdateState() {
            var canRedo = _control.CanRedo;
            if (_canRedo != canRedo)
            {
                _canRedo = canRedo;
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }
        #endregion
    }
}
