using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// A Curve type implementing a sinus curve actually having an offset.
    /// </summary>
    public class OffsetSinCurve : BaseSinCurve
    {
        /// <summary>
        /// Create a new OffsetSinCurve
        /// </summary>
        internal OffsetSinCurve(ICurveContainer container)
            : base(container)
        {
            Values = new ValueCalculator(this);
            // Defaults set here with events suppressed.
            using (SuppressEvents(false))
            {
                // Only the excitation part is used: this curve's distance comes from
                // ExcitationDistance alone.
                BaseDistance = 0;
                ExcitationDistance = 100;
                _controlPoints.Add(new SinCurveControlPoint_LeadIn<OffsetSinCurve>(this));
                _controlPoints.Add(new SinCurveControlPoint_LeadOut<OffsetSinCurve>(this));
            }
        }

        /// <summary>
        /// Gets a specific constant identifying this curves type.
        /// </summary>
        public override CurveType ProfileClass
        {
            get { return CurveType.OffsetSinCurve; }
        }

        /// <summary>
        /// Gets a value calculator that supports the calculation of all kinematic values of Pos, Vel, etc.
        /// This value calculator uses the Lead In/Out values in addition to the Base/Excition distance and the Offset but neither SecondTableStart nor AccelTableStart.
        /// </summary>
        public ValueCalculator Values { get; private set; }

        /// <summary>
        /// Implements a value calculator that supports the calculation of all kinematic values of Pos, Vel, etc.
        /// </summary>
        public class ValueCalculator
        {
            private OffsetSinCurve _sector;

            /// <summary>
            /// Create a new ValueCalculator.
            /// </summary>
            public ValueCalculator(OffsetSinCurve sector)
            {
                _sector = sector;
            }

            public uint TableStart
            {
                get { return _sector.TableStart; }
            }

            public uint Points
            {
                get { return _sector.TableLength; }
            }

            public double Start_y
            {
                get { return _sector.Offset; }
            }

            public double X0
            {
                // Lead-in end as a fraction, e.g. LeadIn 30 gives 0.3.
                get { return _sector.LeadIn / 100.0; }
            }

            public double X1
            {
                // Lead-out start as a fraction, e.g. LeadOut 30 gives 0.7.
                get { return 1 - _sector.LeadOut / 100.0; }
            }

            public double Distance
            {
                get { return _sector.ExcitationDistance; }
            }

            public double A
            {
                // Slope over the middle section, e.g. Distance 100, X0 0.3, X1 0.7 gives 250.
                // Infinite when LeadIn + LeadOut is 100.
                get { return Distance / (X1 - X0); }
            }

            public double C
            {
                // Intercept so that A * X0 + C is zero, e.g. -100 * 0.3 / 0.4 = -75.
                get { return -Distance * X0 / (X1 - X0); }
            }
        }

        public override T ApplyOperator<T>(ICurveOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }
    }
}
