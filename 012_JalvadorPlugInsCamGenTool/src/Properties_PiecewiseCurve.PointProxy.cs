using Jalvador.ProfilesLib.Models;

namespace Jalvador.PlugIns.CamGenTool
{
    public partial class Properties_PiecewiseCurve
    {
        /// <summary>
        /// A row of the points grid that stands for a control point of the curve.
        /// </summary>
        public class PointProxy
        {
            public PointProxy(BasePiecewiseProfileControlPoint point)
            {
                Point = point;
            }

            public BasePiecewiseProfileControlPoint Point { get; }
        }
    }
}
