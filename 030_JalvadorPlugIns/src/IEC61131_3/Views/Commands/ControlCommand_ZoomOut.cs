using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Zooms the view out one step.
    /// </summary>
    public class ControlCommand_ZoomOut : ControlCommand_ZoomBase
    {
        public ControlCommand_ZoomOut(IItemView control)
            : base(control, Localizable.Cmd_ZoomOut, SharedLibrary.Themes.IconSet.Zoom16,
                   new List<KeyGesture> { new KeyGesture(Key.Subtract, ModifierKeys.Control) })
        {
        }

        protected override void DoExecute()
        {
            _control.ZoomOut();
        }
    }
}
