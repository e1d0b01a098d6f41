using Jalvador.ProfilesLib.Models;

namespace Jalvador.PlugIns.CamGenTool
{
    public partial class Properties_PiecewiseCurve
    {
        /// <summary>
        /// One choice of the point type combo box of the points grid. Its text is the type's name,
        /// so PointTypeToTextConverter shows it like the type itself.
        /// </summary>
        public class PointTypeInfo
        {
            public PointTypeInfo(ProfilePointType type)
            {
                Type = type;
            }

            public ProfilePointType Type { get; }

            public override string ToString() => Type.ToString();
        }
    }
}
