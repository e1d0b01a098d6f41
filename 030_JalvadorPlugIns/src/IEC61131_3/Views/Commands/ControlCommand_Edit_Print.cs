/*
 * Print command, kept out of context menus, that calls the control's Print and is enabled by
 * CanPrint. It has no OnUpdateState override, so CanPrint is read only when WPF queries
 * CanExecute.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Print: ControlCommand_Base<IItemView>
    {
        public ControlCommand_Edit_Print(IItemView control)
        : base(control, Localizable.Cmd_Edit_Print, IconSet.PrintIcon, null)
        {
            AppearsInContextMenu = false;
        }

        /// <summary>
        /// Lets a subclass supply its own name, icon and shortcuts while keeping the CanPrint rule
        /// and staying out of context menus.
        /// </summary>
        internal ControlCommand_Edit_Print(IItemView control, string name, System.Windows.ResourceKey imageKey, IEnumerable<KeyGesture> shortcuts)
        : base(control, name, imageKey, shortcuts)
        {
            AppearsInContextMenu = false;
        }

        /// <summary>
        /// Ignores all property changes of the control.
        /// </summary>
        protected override void OnControlPropertyChanged(string name)
        {
        }

        public override bool IsEnabled
        {
            get
            {
                return _control.CanPrint;
            }
        }

        protected override void DoExecute()
        {
            _control.Print();
        }
    }
}
