/*
 * Maps each kind of curve sector to a fixed icon resource key from IconSet, through the
 * ICurveOperator<ResourceKey> visitor interface. A caller applies the operator to a sector, and
 * the overload for that sector's type returns its key. No overload reads the sector's data, so all
 * sectors of the same type get the same icon.
 */
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Logic;
using System.Windows;
using Jalvador.PlugIns.CamGenTool.Themes;

namespace Jalvador.PlugIns.CamGenTool
{
    public class SectorImageSelector : ICurveOperator<ResourceKey>
    {
        /// <summary>
        /// These are explicit interface implementations, so they can be called only through an
        /// ICurveOperator&lt;ResourceKey&gt; reference, not through a SectorImageSelector variable.
        /// </summary>
        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(SinCurve sector)
        {
            return IconSet.sin_speed;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(SinSpeedCurve sector)
        {
            return IconSet.sinspeed_speed;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(SinConstCurve sector)
        {
            return IconSet.sinconst_speed;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(OffsetSinCurve sector)
        {
            return IconSet.offset_sin;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(OffsetSinSpeedCurve sector)
        {
            return IconSet.offset_sin_speed;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(PiecewiseCurve sector)
        {
            return IconSet.piecewise;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(OffsetSinSpeedConstCurve sector)
        {
            return IconSet.offese_sin_speed_constant;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(AccelerationCurve sector)
        {
            return IconSet.acceleration;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(SpeedCurve sector)
        {
            return IconSet.speed;
        }

        ResourceKey ICurveOperator<ResourceKey>.ApplyOn(PositionCurve sector)
        {
            return IconSet.position;
        }
    }
}
