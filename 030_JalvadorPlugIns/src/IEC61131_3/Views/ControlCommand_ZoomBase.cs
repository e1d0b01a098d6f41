using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Base of the zoom commands: enabled while the view can zoom; shown in the toolbar only.
    /// </summary>
    public abstract class ControlCommand_ZoomBase : ControlCommand_Base<IItemView>
    {
        protected ControlCommand_ZoomBase(IItemView control, string name, ResourceKey imageKey, IEnumerable<InputGesture> shortcut)
            : base(control, name, imageKey, shortcut)
        {
        }

        public override bool IsEnabled
        {
            get { return _control != null && _control.CanZoom; }
        }

        public override bool AppearsInContextMenu
        {
            get { return false; }
        }
    }
}
