using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Point manager page. Its view is missing; what the data service needs is the move-to-point
    /// settings that several pages share.
    /// </summary>
    public partial class Page_PointManager : Page
    {
        /// <summary>
        /// Move-to-point settings shared between the pages; one per <see cref="RoboDataService"/>.
        /// </summary>
        public class MoveToPointConfig
        {
            private readonly RoboDataService _container;

            public MoveToPointConfig(RoboDataService container)
            {
                _container = container;
            }
        }
    }
}
