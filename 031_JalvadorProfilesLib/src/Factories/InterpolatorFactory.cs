/*
 * Builds the interpolator that matches a curve's concrete type, as an
 * ICurveOperator<IInterpolator> with one ApplyOn overload per curve type.
 */
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Factories
{
    /// <summary>
    /// Unlike the output writer operators, this one supports all ten curve types and none of its
    /// overloads throws. Each call returns a new interpolator bound to the curve passed in.
    /// </summary>
    internal class InterpolatorFactory : ICurveOperator<IInterpolator>
    {
        public IInterpolator ApplyOn(SinCurve sector)
        {
            return new SinCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(SinSpeedCurve sector)
        {    
            return new SinSpeedCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(SinConstCurve sector)
        {
            return new SinConstCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(OffsetSinCurve sector)
        {
            return new OffsetSinCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(OffsetSinSpeedCurve sector)
        {
            return new OffsetSinSpeedCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(PiecewiseCurve sector)
        {
            return new PiecewiseCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(OffsetSinSpeedConstCurve sector)
        {
            return new OffsetSinSpeedConstCurveInterpolator(sector) as IInterpolator;
        }

        /// <summary>
        /// The acceleration, speed and position curves also get their own interpolators, so a new
        /// curve type needs an overload here and in ICurveOperator.
        /// </summary>
        public IInterpolator ApplyOn(AccelerationCurve sector)
        {
            return new AccelerationCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(SpeedCurve sector)
        {
            return new SpeedCurveInterpolator(sector) as IInterpolator;
        }

        public IInterpolator ApplyOn(PositionCurve sector)
        {
            return new PositionCurveInterpolator(sector) as IInterpolator;
        }
    }
}
