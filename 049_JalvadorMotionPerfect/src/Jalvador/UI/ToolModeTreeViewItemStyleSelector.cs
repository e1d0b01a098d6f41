/*
 * Picks tool-mode tree styles. Remote states are split by whether their descriptor is listed in
 * UserRobotProjectManager.RobotProgramDescriptors, item groups share one group style, and anything
 * else gets null so the default style applies.
 */
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace Jalvador.UI
{
    public class ToolModeTreeViewItemStyleSelector : StyleSelector
    {
        public static ToolModeTreeViewItemStyleSelector Instance
        {
            get
            {
                return Jalvador.SharedLibrary.SingletonPerThread<ToolModeTreeViewItemStyleSelector>.Instance;
            }
        }



        public override Style SelectStyle(object item, DependencyObject container)
        {
            var rmtState = item as Jalvador.MotionPerfect.RemoteStateBase;
            if (rmtState != null)
            {
                // The test uses Contains on the descriptor. A descriptor that is not registered as
                // a robot program is shown with the controller remote-item style.
                if (!UserRobotProjectManager.RobotProgramDescriptors.Contains(rmtState.Descriptor))
                {
                    return ProgramTreeCommands.Instance.ControllerTreeRemoteItemsStyle;
                }
                else
                {
                    return ProgramTreeCommands.Instance.RobotProgramItemStyle;
                }
            }
            else if (item is IItemGroup)
                return ProgramTreeCommands.Instance.ToolModeItemGroupTreeViewItemStyle;
            else
                return null;
        }
    }
}
