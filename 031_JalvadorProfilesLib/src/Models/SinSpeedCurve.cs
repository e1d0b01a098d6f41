/*
 * Sine speed curve that keeps the base class's defaults and adds no control points. Its
 * ValuesCalculator reads the table position and length, the base and excitation distances and the
 * offset straight from the curve on each access.
 */
namespace Jalvador.ProfilesLib.Models {
    using Jalvador.ProfilesLib.Logic;

    public class SinSpeedCurve : BaseSinCurve {
        internal SinSpeedCurve(ICurveContainer container) : base(container) {
            this.Values = new ValuesCalculator(this);
        }

        public override T ApplyOperator<T>(ICurveOperator<T> visitor) {
            return visitor.ApplyOn(this);
        }

        public override CurveType ProfileClass {
            get {
                return CurveType.SinSpeedCurve;
            }
        }

        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        public ValuesCalculator Values { get; private set; }

        public class ValuesCalculator {
            SinSpeedCurve _sector;

            public ValuesCalculator(SinSpeedCurve sector) {
                _sector = sector;
            }

            public uint TableStart {
                get { return _sector.TableStart; }
            }

            public uint Points {
                get { return _sector.TableLength; }
            }

            /// <summary>
            /// Read live from the curve, so edits to BaseDistance show up on the next access
            /// without any update call.
            /// </summary>
            public double Base_dist {
                get { return _sector.BaseDistance; }
            }

            public double Excite_dist {
                get { return _sector.ExcitationDistance; }
            }

            public double Start_y {
                get { return _sector.Offset; }
            }
        }
    }
}
