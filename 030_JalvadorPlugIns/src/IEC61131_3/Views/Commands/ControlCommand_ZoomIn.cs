using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Zooms the view in one step.
    /// </summary>
    public class ControlCommand_ZoomIn : ControlCommand_ZoomBase
    {
        public ControlCommand_ZoomIn(IItemView control)
            : base(control, Localizable.Cmd_ZoomIn, SharedLibrary.Themes.IconSet.Zoom16,
                   new List<KeyGesture> { new KeyGesture(Key.Add, ModifierKeys.Control) })
        {
        }

        protected override void DoExecute()
        {
            _control.ZoomIn();
        }
    }
}
