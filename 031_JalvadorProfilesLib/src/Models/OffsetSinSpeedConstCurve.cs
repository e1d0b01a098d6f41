/*
 * Sine curve with idle spans at both ends. The IdleIn and IdleOut percentages, defaulting to 30,
 * together with the base class's LeadIn and LeadOut, are turned into normalized breakpoints by the
 * nested ValuesCalculator. The constructor adds four control points in the order idle-in, lead-in,
 * lead-out, idle-out, and both idle setters record undo actions.
 */
namespace Jalvador.ProfilesLib.Models {
    using Jalvador.ProfilesLib.Logic;
    using System;

    public class OffsetSinSpeedConstCurve : BaseSinCurve {
        double _idleIn = 30;

        double _idleOut = 30;

        internal OffsetSinSpeedConstCurve(ICurveContainer container) : base(container) {
            // Values is set before the points are added and is never replaced afterwards.
            this.Values = new ValuesCalculator(this);

            // The non-raising scope drops the ControlPoints notifications these additions queue,
            // so construction triggers no curve update.
            using (this.SuppressEvents(false)) {
                _controlPoints.Add(new SinCurveControlPoint_IdleIn<OffsetSinSpeedConstCurve>(this));
                _controlPoints.Add(new SinCurveControlPoint_LeadIn_OSSC(this));
                _controlPoints.Add(new SinCurveControlPoint_LeadOut_OSSC(this));
                _controlPoints.Add(new SinCurveControlPoint_IdleOut<OffsetSinSpeedConstCurve>(this));
            }
        }

        public override T ApplyOperator<T>(ICurveOperator<T> visitor) {
            return visitor.ApplyOn(this);
        }

        public override CurveType ProfileClass {
            get {
                return CurveType.OffsetSinSpeedConstCurve;
            }
        }

        public double IdleIn {
            get {
                return _idleIn;
            }

            set {
                if (_idleIn != value) {
                    _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(
                        this.GetType().GetProperty(nameof(IdleIn)),
                        value,
                        _idleIn));

                    _idleIn = value;
                    this.NotifyPropertyChanged(nameof(IdleIn));
                }
            }
        }

        public double IdleOut {
            get {
                return _idleOut;
            }

            set {
                if (_idleOut != value) {
                    _undoManager.OnActionExecuted(new ProfileEditAction_SetProperty<double>(
                        this.GetType().GetProperty(nameof(IdleOut)),
                        value,
                        _idleOut));

                    _idleOut = value;
                    this.NotifyPropertyChanged(nameof(IdleOut));
                }
            }
        }

        public override void CopyTo(Curve other) {
            // Copied properties are raised on the target as one batch with one update; the type
            // check sits inside the scope, so a mismatched target still has its scope closed by
            // using as the exception propagates.
            using (other.SuppressEvents(true)) {
                if (!(other is OffsetSinSpeedConstCurve)) {
                    throw new ArgumentException(nameof(other));
                }

                // Base values are copied first, then the two idle percentages.
                base.CopyTo(other);

                (other as OffsetSinSpeedConstCurve).IdleIn = IdleIn;
                (other as OffsetSinSpeedConstCurve).IdleOut = IdleOut;
            }
        }

        public ValuesCalculator Values { get; private set; }

        /// <summary>
        /// Reads the curve's current values on every access, so it holds no state besides its
        /// curve.
        /// </summary>
        public class ValuesCalculator {
            OffsetSinSpeedConstCurve _sector;

            public ValuesCalculator(OffsetSinSpeedConstCurve sector) {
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

            /// <summary>
            /// Worked case: IdleIn 30 and IdleOut 30 give X1 0.3, X4 0.7 and Excite 0.4; with
            /// LeadIn 25 and LeadOut 25, X2 is 0.3 + 0.4 × 0.25 = 0.4 and X3 is 0.7 − 0.1 = 0.6.
            /// </summary>
            public double X1 {
                get { return _sector.IdleIn / 100; }
            }

            public double X4 {
                get { return 1 - _sector.IdleOut / 100; }
            }

            /// <summary>
            /// Width between the two idle spans; LeadIn and LeadOut are percentages of this width,
            /// not of the whole range.
            /// </summary>
            public double Excite {
                get { return X4 - X1; }
            }

            public double X2 {
                get { return X1 + Excite * _sector.LeadIn / 100; }
            }

            public double X3 {
                get { return X4 - Excite * _sector.LeadOut / 100; }
            }

            public double Basedist {
                get { return _sector.BaseDistance; }
            }

            public double Excitedist {
                get { return _sector.ExcitationDistance; }
            }
        }
    }
}
