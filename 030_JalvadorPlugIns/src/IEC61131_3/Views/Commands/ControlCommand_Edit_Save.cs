/*
 * Save command bound to Ctrl+S and kept out of context menus. It is enabled while the control's
 * IsModified is true. Instead of polling on the timer, it reacts to the control's own IsModified
 * notification. Executing it calls SaveContents with a newly created CancelEventArgs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Known;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Save : ControlCommand_Base<IItemView>
    {
        public ControlCommand_Edit_Save(IItemView control)
            : base(control, Localizable.Cmd_Edit_Save, IconSet.SaveIcon, new List<KeyGesture>() { new KeyGesture(Key.S, ModifierKeys.Control) })
        {
            AppearsInContextMenu = false;
        }

        /// <summary>
        /// Only an exact match on IsModified re-announces IsEnabled; the base then also raises
        /// CanExecuteChanged.
        /// </summary>
        protected override void OnControlPropertyChanged(string name)
        {
            if (string.Compare(name, "IsModified") == 0)
            {
                NotifyPropertyChanged("IsEnabled");
            }
        }

        #region Properties
        public override bool IsEnabled
        {
            get { return _control.IsModified; }
        }

        #endregion

        #region Methods

        protected override void DoExecute()
        {
            _control.SaveContents(new CancelEventArgs());
        }
        #endregion
    }
}
