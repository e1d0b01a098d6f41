using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Jog control of the jog page. Its view is missing; what the data service needs is the jog
    /// model that several pages share.
    /// </summary>
    public partial class JogRobotControl : UserControl
    {
        /// <summary>
        /// Jog state shared between the pages; one per <see cref="RoboDataService"/>.
        /// </summary>
        public class JogModel
        {
            private readonly RoboDataService _container;

            public JogModel(RoboDataService container)
            {
                _container = container;
            }
        }
    }
}
