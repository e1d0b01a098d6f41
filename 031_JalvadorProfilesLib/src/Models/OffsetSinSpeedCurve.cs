/*
 * Sine speed curve with an offset. Its ValuesCalculator turns the LeadIn and LeadOut percentages
 * into breakpoints X0 and X1 and into the coefficients of a straight line through them. Two
 * control points, lead-in then lead-out, are added under a non-raising scope, so construction
 * causes no curve update.
 */
namespace Jalvador.ProfilesLib.Models {
    using Jalvador.ProfilesLib.Logic;

    public class OffsetSinSpeedCurve : BaseSinCurve {
        internal OffsetSinSpeedCurve(ICurveContainer container) : base(container) {
            this.Values = new ValuesCalculator(this);

            using (this.SuppressEvents(false)) {
                _controlPoints.Add(new SinCurveControlPoint_LeadIn<OffsetSinSpeedCurve>(this));
                _controlPoints.Add(new SinCurveControlPoint_LeadOut<OffsetSinSpeedCurve>(this));
            }
        }

        public override T ApplyOperator<T>(ICurveOperator<T> visitor) {
            return visitor.ApplyOn(this);
        }

        public override CurveType ProfileClass {
            get {
                return CurveType.OffsetSinSpeedCurve;
            }
        }

        public ValuesCalculator Values { get; private set; }

        public class ValuesCalculator {
            OffsetSinSpeedCurve _sector;

            public ValuesCalculator(OffsetSinSpeedCurve sector) {
                _sector = sector;
            }

            public uint TableStart {
                get { return _sector.TableStart; }
            }

            public uint Points {
                get { return _sector.TableLength; }
            }

            public double Start_y {
                get { return _sector.Offset; }
            }

            public double X0 {
                get { return _sector.LeadIn / 100; }
            }

            /// <summary>
            /// LeadOut is measured back from the end, so LeadOut 30 gives 0.7.
            /// </summary>
            public double X1 {
                get { return (100 - _sector.LeadOut ) / 100; }
            }

            public double Basedist {
                get { return _sector.BaseDistance; }
            }

            public double Excitedist {
                get { return _sector.ExcitationDistance; }
            }

            /// <summary>
            /// A·x + C is 0 at X0 and Excitedist at X1; for example, LeadIn 20 and LeadOut 30 give
            /// X0 0.2, X1 0.7, A = 2·Excitedist and C = −0.4·Excitedist. Equal X0 and X1 divide by
            /// zero and yield infinity or NaN, not an exception.
            /// </summary>
            public double A {
                get {
                    return Excitedist / (X1 - X0);
                }
            }

            public double C {
                get {
                    return (- Excitedist * X0) / (X1 - X0);
                }
            }

        }
    }
}
