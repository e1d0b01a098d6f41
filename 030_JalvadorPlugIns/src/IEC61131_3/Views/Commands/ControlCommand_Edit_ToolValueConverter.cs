/*
 * Command titled with the decimal-numbers string and the float icon. It is kept out of context
 * menus, has no action and ignores control property changes, so IsEnabled stays at the base value
 * of true.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_ToolValueConverter : ControlCommand_Base<IItemView>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ControlCommand_Edit_ToolValueConverter(IItemView control)
        : base(control, Localizable.StrDecimalNumbers, IconSet.DisplayAsFloat, null)
        {
            AppearsInContextMenu = false;
        }

        /// <summary>
        /// Overload for callers in this assembly that choose their own name, icon and shortcuts; it
        /// keeps the same context-menu rule.
        /// </summary>
        internal ControlCommand_Edit_ToolValueConverter(IItemView control, string name, System.Windows.ResourceKey imageKey, IEnumerable<KeyGesture> shortcuts)
        : base(control, name, imageKey, shortcuts)
        {
            AppearsInContextMenu = false;
        }

        protected override void OnControlPropertyChanged(string name)
        {
        }

        protected override void DoExecute()
        {
        }
    }
}
