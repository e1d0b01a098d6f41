/*
 * Plain sine curve that sets BaseDistance to 0 and ExcitationDistance to 100 when created and adds
 * no control points of its own. Its ValuesCalculator exposes the table position, the length, the
 * offset, and ExcitationDistance under the name Distance.
 */
namespace Jalvador.ProfilesLib.Models {
    using Jalvador.ProfilesLib.Logic;

    public class SinCurve : BaseSinCurve {
        internal SinCurve(ICurveContainer container) : base(container) {
            this.Values = new ValuesCalculator(this);
            // Values is assigned first, so it already exists when these two defaults are applied.
            BaseDistance = 0;
            ExcitationDistance = 100;
        }

        public override T ApplyOperator<T>(ICurveOperator<T> visitor) {
            return visitor.ApplyOn(this);
        }

        public override CurveType ProfileClass {
            get {
                return CurveType.SinCurve;
            }
        }

        /// <summary>
        /// Values is set in the constructor, as the other sine curves set theirs.
        /// </summary>
        public ValuesCalculator Values { get; private set; }

        public class ValuesCalculator {
            SinCurve _sector;

            public ValuesCalculator(SinCurve sector) {
                _sector = sector;
            }

            public uint TableStart {
                get { return _sector.TableStart; }
            }

            public uint Points {
                get { return _sector.TableLength; }
            }

            /// <summary>
            /// Only ExcitationDistance is passed on; BaseDistance, set to 0 in the constructor, is
            /// not exposed here.
            /// </summary>
            public double Distance {
                get { return _sector.ExcitationDistance; }
            }

            public double Start_y {
                get { return _sector.Offset; }
            }
        }
    }
}
