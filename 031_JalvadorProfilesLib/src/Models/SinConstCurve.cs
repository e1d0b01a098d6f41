/*
 * Sine curve with lead-in and lead-out control points. Its ValuesCalculator derives breakpoints X0
 * and X1 from the percentages and solves a six-equation linear system for the coefficients C0 to
 * C2 and K0 to K2. Those coefficients keep whatever the last Update call produced and are 0 before
 * the first call.
 */
namespace Jalvador.ProfilesLib.Models {
    using Jalvador.ProfilesLib.Logic;
    using Jalvador.MathLib;

    public class SinConstCurve : BaseSinCurve {
        internal SinConstCurve(ICurveContainer container) : base(container) {
            this.Values = new ValuesCalculator(this);

            using (this.SuppressEvents(false)) {
                _controlPoints.Add(new SinCurveControlPoint_LeadIn<SinConstCurve>(this));
                _controlPoints.Add(new SinCurveControlPoint_LeadOut<SinConstCurve>(this));
            }
        }

        public override T ApplyOperator<T>(ICurveOperator<T> visitor) {
            return visitor.ApplyOn(this);
        }

        public override CurveType ProfileClass {
            get {
                return CurveType.SinConstCurve;
            }
        }

        public ValuesCalculator Values { get; private set; }

        public class ValuesCalculator {
            SinConstCurve _sector;

            public ValuesCalculator(SinConstCurve sector) {
                _sector = sector;
            }

            public void Update() {
                // All entries start at 0; only the nonzero coefficients are set below.
                var m = LinearAlgebra.CreateSquareMatrix<double>(6);
                var v = LinearAlgebra.CreateVector<double>(6);
                var x = LinearAlgebra.CreateVector<double>(6);

                // Unknowns are ordered C0, C1, C2, K0, K1, K2; the rows state C2 + K2 =
                // BaseDistance, C0·X0 + K0 = C1·X0 + K1, C1·X1 + K1 = C2·X1 + K2, K0 = 0, C1 =
                // 2·C0 and C1 = 2·C2.
                m[0][2] = 1;
                m[0][5] = 1;
                m[1][0] = -X0;
                m[1][1] = X0;
                m[1][3] = -1;
                m[1][4] = 1;
                m[2][1] = -X1;
                m[2][2] = X1;
                m[2][4] = -1;
                m[2][5] = 1;
                m[3][3] = 1;
                m[4][0] = 2;
                m[4][1] = -1;
                m[5][1] = -1;
                m[5][2] = 2;
                v[0] = _sector.BaseDistance;

                // Example: X0 0.25, X1 0.75 and BaseDistance 1 give C0, C1, C2 = 2/3, 4/3, 2/3 and
                // K0, K1, K2 = 0, −1/6, 1/3.
                LinearAlgebra.SolveSystemOfLinearEquations(m, v, x);
                C0 = x[0];
                C1 = x[1];
                C2 = x[2];
                K0 = x[3];
                K1 = x[4];
                K2 = x[5];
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

            /// <summary>
            /// LeadIn 25 gives X0 0.25, and LeadOut 25 gives X1 0.75.
            /// </summary>
            public double X0 {
                get { return _sector.LeadIn / 100; }
            }

            public double X1 {
                get { return 1 - _sector.LeadOut / 100; }
            }

            public double C0 {
                get; private set;
            }

            public double C1 {
                get; private set;
            }

            public double C2 {
                get; private set;
            }

            public double K0 {
                get; private set;
            }

            public double K1 {
                get; private set;
            }

            public double K2 {
                get; private set;
            }
        }
    }
}
