/*
 * Maps percentage-based curve parameters (lead-in, lead-out, idle-in, idle-out) to draggable
 * control points in logical X coordinates and back. The scale transforms convert a percentage of
 * the table to logical X using the interpolator's MaxLogicalX. The _OSSC variant maps into the
 * span between the idle sections instead of the whole table. Each control point reads its
 * percentage from the target curve, converts it for X, converts set values back before writing the
 * curve property, and reports T as a fraction from 0 to 1. End-relative values are shown as 100
 * minus the value.
 */
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Models
{
    /// <summary>
    /// Transformers for the SinCurveControlPoints.
    /// </summary>
    internal class SinCurveControlPointScale<TCurve> : ICoordTransform, IXmlSerializable where TCurve : Curve
    {
        /// <summary>
        /// Supplies MaxLogicalX, the logical X width that a percentage of 100 maps to.
        /// </summary>
        protected CurveInterpolatorBase<TCurve> _tablePointGenerator;

        public SinCurveControlPointScale(CurveInterpolatorBase<TCurve> tablePointGenerator)
        {
            _tablePointGenerator = tablePointGenerator;
        }

        /// <summary>
        /// Maps a percentage of the table to logical X and leaves y alone; e.g. with MaxLogicalX
        /// 200, x = 30 becomes 30 * 200 / 100 = 60.
        /// </summary>
        public virtual void Convert(ref double x, ref double y)
        {
            x = x * _tablePointGenerator.MaxLogicalX / 100;
        }

        /// <summary>
        /// Inverse of Convert: 60 with MaxLogicalX 200 gives back 30. A MaxLogicalX of 0 makes the
        /// division yield an infinite or NaN x.
        /// </summary>
        public virtual void ConvertBack(ref double x, ref double y)
        {
            x = x * 100 / _tablePointGenerator.MaxLogicalX;
        }

        /// <summary>
        /// The flags are not used; the clone shares the same interpolator, so both read MaxLogicalX
        /// from the same object.
        /// </summary>
        public virtual ICoordTransform Clone(bool readOnly, bool flipped)
        {
            return new SinCurveControlPointScale<TCurve>(_tablePointGenerator);
        }

        public void FromXml(System.Xml.Linq.XElement element)
        {
        }

        public System.Xml.Linq.XElement ToXml(string elementName)
        {
            return null;
        }
    }

    /// <summary>
    /// Maps percentages into the part of the table between the target's idle-in and idle-out
    /// sections rather than the whole table.
    /// </summary>
    internal class SinCurveControlPointScale_OSSC : SinCurveControlPointScale<OffsetSinSpeedConstCurve>
    {
        /// <summary>
        /// Read on every conversion, so changes to IdleIn or IdleOut take effect without rebuilding
        /// the transform.
        /// </summary>
        private OffsetSinSpeedConstCurve _target;
        public SinCurveControlPointScale_OSSC(OffsetSinSpeedConstCurveInterpolator tablePointGenerator, OffsetSinSpeedConstCurve target)
            : base(tablePointGenerator)
        {
            _target = target;
        }

        /// <summary>
        /// With MaxLogicalX 200, IdleIn 10 and IdleOut 20: the sector is 70 * 200 / 100 = 140 wide,
        /// so x = 50 becomes 70, and adding the idle width 10 * 200 / 100 = 20 gives 90.
        /// </summary>
        public override void Convert(ref double x, ref double y)
        {
            double logicalSectorWidth = (100 - (_target.IdleIn + _target.IdleOut)) * _tablePointGenerator.MaxLogicalX / 100;
            x = (x * logicalSectorWidth) / 100;
            double logicalIdleWidth = _target.IdleIn * _tablePointGenerator.MaxLogicalX / 100;
            x = x + logicalIdleWidth;
        }

        /// <summary>
        /// Reverses Convert in the opposite order: 90 - 20 = 70, then 70 * 100 / 140 = 50. If
        /// IdleIn + IdleOut is 100 the sector width is zero and the division yields an infinite or
        /// NaN x.
        /// </summary>
        public override void ConvertBack(ref double x, ref double y)
        {
            double logicalIdleWidth = _target.IdleIn * _tablePointGenerator.MaxLogicalX / 100;
            x = x - logicalIdleWidth;
            double logicalSectorWidth = (100 - (_target.IdleIn + _target.IdleOut)) * _tablePointGenerator.MaxLogicalX / 100;
            x = (x * 100) / logicalSectorWidth;
        }

        /// <summary>
        /// Keeps the same interpolator and target curve; the flags are ignored as in the base
        /// transform.
        /// </summary>
        public override ICoordTransform Clone(bool readOnly, bool flipped)
        {
            return new SinCurveControlPointScale_OSSC(_tablePointGenerator as OffsetSinSpeedConstCurveInterpolator, _target);
        }
    }

    /// <summary>
    /// Control point that shows the target's LeadIn percentage as a logical X position and writes
    /// positions set on it back to LeadIn.
    /// </summary>
    internal class SinCurveControlPoint_LeadIn<TCurve> : BaseSinCurveControlPoint where TCurve : BaseSinCurve
    {
        /// <summary>
        /// A null target makes reading target.Interpolator throw NullReferenceException.
        /// </summary>
        public SinCurveControlPoint_LeadIn(TCurve target)
            : base(new SinCurveControlPointScale<TCurve>(target.Interpolator as CurveInterpolatorBase<TCurve>),
                   target, "LeadIn", Jalvador.ProfilesLib.Properties.Localizable.StrLeadInPhase_, false)
        {
        }

        /// <summary>
        /// Lets subclasses pass a different transform, such as the idle-aware one, instead of the
        /// whole-table scale.
        /// </summary>
        protected SinCurveControlPoint_LeadIn(ICoordTransform scale, TCurve target)
            : base(scale, target, "LeadIn", Jalvador.ProfilesLib.Properties.Localizable.StrLeadInPhase_, false)
        {
        }

        /// <summary>
        /// Null when the target is missing or not a TCurve; X and T then fall back to base.X and
        /// DirectValue to 0.
        /// </summary>
        protected TCurve Target
        {
            get { return _target as TCurve; }
        }

        public override double X
        {
            get
            {
                if (Target != null)
                {
                    // Read on each access, so the point follows undo and other edits of LeadIn
                    // without being updated itself.
                    double x = Target.LeadIn;
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.Convert(ref x, ref y);
                    }
                    return x;
                }
                return base.X;
            }

            set
            {
                // The base gets the logical value unchanged; the curve gets it as a percentage,
                // and the LeadIn setter clamps it to 0 through 100 - LeadOut, so X read afterwards
                // can be less than what was set, e.g. with LeadOut 30 a converted 90 becomes 70.
                base.X = value;
                if (Target != null)
                {
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.ConvertBack(ref value, ref y);
                    }
                    Target.LeadIn = value;
                }
            }
        }

        public override double T
        {
            get
            {
                if (Target != null)
                {
                    // Fraction of the whole table, ignoring the transform; LeadIn 30 gives 0.3.
                    return Target.LeadIn / 100;
                }
                return base.X;
            }
        }

        /// <summary>
        /// Assigning X goes through the setter, so copying also writes this point's position into
        /// owner's LeadIn, converted back with owner's own scale. An owner that is not a TCurve
        /// makes the constructor throw NullReferenceException.
        /// </summary>
        public override ProfilePoint Copy(Curve owner)
        {
            SinCurveControlPoint_LeadIn<TCurve> copy = new SinCurveControlPoint_LeadIn<TCurve>(owner as TCurve);
            copy.X = X;
            copy.DisplayName = DisplayName;
            copy.ShowNameInGraph = ShowNameInGraph;
            copy.Set(Position, Speed, Acceleration, Jerk);
            return copy;
        }

        /// <summary>
        /// The raw LeadIn percentage with no transform; a written value is still clamped by the
        /// curve's LeadIn setter.
        /// </summary>
        public override double DirectValue
        {
            get
            {
                if (Target == null) return 0;
                return Target.LeadIn;
            }
            set
            {
                if (Target != null && value != DirectValue)
                {
                    Target.LeadIn = value;
                }
            }
        }
    }

    /// <summary>
    /// Mirror of the lead-in point measured from the end: the point sits where the lead-out starts,
    /// at 100 - LeadOut percent.
    /// </summary>
    internal class SinCurveControlPoint_LeadOut<TCurve> : BaseSinCurveControlPoint where TCurve : BaseSinCurve
    {
        public SinCurveControlPoint_LeadOut(TCurve target)
            : base(new SinCurveControlPointScale<TCurve>(target.Interpolator as CurveInterpolatorBase<TCurve>),
                   target, "LeadOut", Jalvador.ProfilesLib.Properties.Localizable.StrLeadOutPhase_, false)
        {
        }

        protected SinCurveControlPoint_LeadOut(ICoordTransform scale, TCurve target)
            : base(scale, target, "LeadOut", Jalvador.ProfilesLib.Properties.Localizable.StrLeadOutPhase_, false)
        {
        }

        protected TCurve Target
        {
            get { return _target as TCurve; }
        }

        public override double X
        {
            get
            {
                if (Target != null)
                {
                    // LeadOut 30 places the point at 70 percent before conversion, 140 with
                    // MaxLogicalX 200.
                    double x = 100 - Target.LeadOut;
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.Convert(ref x, ref y);
                    }
                    return x;
                }
                return base.X;
            }

            set
            {
                base.X = value;
                if (Target != null)
                {
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.ConvertBack(ref value, ref y);
                    }
                    // Converting back and subtracting from 100 restores the end-relative value:
                    // 140 becomes 70 and then LeadOut 30, which the curve clamps to 0 through 100
                    // - LeadIn.
                    Target.LeadOut = 100 - value;
                }
            }
        }

        public override double T
        {
            get
            {
                if (Target != null)
                {
                    // (100 - 30) / 100 = 0.7 for LeadOut 30.
                    return (100 - Target.LeadOut) / 100;
                }
                return base.X;
            }
        }

        /// <summary>
        /// As in the lead-in copy, assigning X writes into owner's LeadOut.
        /// </summary>
        public override ProfilePoint Copy(Curve owner)
        {
            SinCurveControlPoint_LeadOut<TCurve> copy = new SinCurveControlPoint_LeadOut<TCurve>(owner as TCurve);
            copy.X = X;
            copy.DisplayName = DisplayName;
            copy.ShowNameInGraph = ShowNameInGraph;
            copy.Set(Position, Speed, Acceleration, Jerk);
            return copy;
        }

        /// <summary>
        /// Unlike X, this is LeadOut itself, not the position where the lead-out starts.
        /// </summary>
        public override double DirectValue
        {
            get
            {
                if (Target == null) return 0;
                return Target.LeadOut;
            }
            set
            {
                if (Target != null && value != Target.LeadOut)
                {
                    Target.LeadOut = value;
                }
            }
        }
    }

    /// <summary>
    /// Lead-in point for curves with idle sections; LeadIn is a percentage of the span between
    /// them, so both the transform and T are shifted and narrowed by IdleIn and IdleOut.
    /// </summary>
    internal class SinCurveControlPoint_LeadIn_OSSC : SinCurveControlPoint_LeadIn<OffsetSinSpeedConstCurve>
    {
        public SinCurveControlPoint_LeadIn_OSSC(OffsetSinSpeedConstCurve target)
            : base(new SinCurveControlPointScale_OSSC(target.Interpolator as OffsetSinSpeedConstCurveInterpolator, target), target)
        {
        }

        public override double T
        {
            get
            {
                if (Target != null)
                {
                    double startT = Target.IdleIn / 100;
                    double sectorAreaWidthT = 1 - (Target.IdleOut / 100) - startT;
                    // IdleIn 10, IdleOut 20, LeadIn 30: 0.1 + 0.7 * 0.3 = 0.31, matching X /
                    // MaxLogicalX from the idle-aware transform (62 / 200 with MaxLogicalX 200).
                    return startT + (sectorAreaWidthT * Target.LeadIn / 100);
                }
                return base.X;
            }
        }

        /// <summary>
        /// Overridden so the copy is built with owner's idle-aware transform instead of the
        /// whole-table one.
        /// </summary>
        public override ProfilePoint Copy(Curve owner)
        {
            SinCurveControlPoint_LeadIn_OSSC copy = new SinCurveControlPoint_LeadIn_OSSC(owner as OffsetSinSpeedConstCurve);
            copy.X = X;
            copy.DisplayName = DisplayName;
            copy.ShowNameInGraph = ShowNameInGraph;
            copy.Set(Position, Speed, Acceleration, Jerk);
            return copy;
        }
    }

    internal class SinCurveControlPoint_LeadOut_OSSC : SinCurveControlPoint_LeadOut<OffsetSinSpeedConstCurve>
    {
        public SinCurveControlPoint_LeadOut_OSSC(OffsetSinSpeedConstCurve target)
            : base(new SinCurveControlPointScale_OSSC(target.Interpolator as OffsetSinSpeedConstCurveInterpolator, target), target)
        {
        }

        public override double T
        {
            get
            {
                if (Target != null)
                {
                    double startOfAreaT = Target.IdleIn / 100;
                    double endOfAreaT = 1 - (Target.IdleOut / 100);
                    double wholeAreaWidthT = endOfAreaT - startOfAreaT;
                    // IdleIn 10, IdleOut 20, LeadOut 30: 0.8 - 0.7 * 0.3 = 0.59, again equal to X
                    // / MaxLogicalX (118 / 200).
                    return endOfAreaT - wholeAreaWidthT * Target.LeadOut / 100;
                }
                return base.X;
            }
        }

        public override ProfilePoint Copy(Curve owner)
        {
            SinCurveControlPoint_LeadOut_OSSC copy = new SinCurveControlPoint_LeadOut_OSSC(owner as OffsetSinSpeedConstCurve);
            copy.X = X;
            copy.DisplayName = DisplayName;
            copy.ShowNameInGraph = ShowNameInGraph;
            copy.Set(Position, Speed, Acceleration, Jerk);
            return copy;
        }
    }

    /// <summary>
    /// Idle sections are percentages of the whole table, so these points use the plain whole-table
    /// scale, not the idle-aware one.
    /// </summary>
    internal class SinCurveControlPoint_IdleIn<TCurve> : BaseSinCurveControlPoint where TCurve : OffsetSinSpeedConstCurve
    {
        public SinCurveControlPoint_IdleIn(TCurve target)
            : base(new SinCurveControlPointScale<TCurve>(target.Interpolator as CurveInterpolatorBase<TCurve>),
                   target, "IdleIn", Jalvador.ProfilesLib.Properties.Localizable.StrIdleInPhase_, false)
        {
        }

        protected TCurve Target
        {
            get { return _target as TCurve; }
        }

        public override double X
        {
            get
            {
                if (Target != null)
                {
                    double x = Target.IdleIn;
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.Convert(ref x, ref y);
                    }
                    return x;
                }
                return base.X;
            }

            set
            {
                // As with the lead points, the base gets the logical value and the curve gets it
                // converted back to a percentage.
                base.X = value;
                if (Target != null)
                {
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.ConvertBack(ref value, ref y);
                    }
                    Target.IdleIn = value;
                }
            }
        }

        public override double T
        {
            get
            {
                if (Target != null)
                {
                    // IdleIn 10 gives 0.1, the start of the span the idle-aware lead points are
                    // placed in.
                    return Target.IdleIn / 100;
                }
                return base.X;
            }
        }

        public override ProfilePoint Copy(Curve owner)
        {
            SinCurveControlPoint_IdleIn<TCurve> copy = new SinCurveControlPoint_IdleIn<TCurve>(owner as TCurve);
            copy.X = X;
            copy.DisplayName = DisplayName;
            copy.ShowNameInGraph = ShowNameInGraph;
            copy.Set(Position, Speed, Acceleration, Jerk);
            return copy;
        }

        public override double DirectValue
        {
            get
            {
                if (Target == null) return 0;
                return Target.IdleIn;
            }
            set
            {
                if (Target != null && value != Target.IdleIn)
                {
                    Target.IdleIn = value;
                }
            }
        }
    }

    /// <summary>
    /// End-relative like the lead-out point: positioned at 100 - IdleOut percent.
    /// </summary>
    internal class SinCurveControlPoint_IdleOut<TCurve> : BaseSinCurveControlPoint where TCurve : OffsetSinSpeedConstCurve
    {
        public SinCurveControlPoint_IdleOut(TCurve target)
            : base(new SinCurveControlPointScale<TCurve>(target.Interpolator as CurveInterpolatorBase<TCurve>),
                   target, "IdleOut", Jalvador.ProfilesLib.Properties.Localizable.StrIdleOutPhase_, false)
        {
        }

        protected TCurve Target
        {
            get { return _target as TCurve; }
        }

        public override double X
        {
            get
            {
                if (Target != null)
                {
                    double x = 100 - Target.IdleOut;
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.Convert(ref x, ref y);
                    }
                    return x;
                }
                return base.X;
            }

            set
            {
                base.X = value;
                if (Target != null)
                {
                    if (_T2X != null)
                    {
                        double y = 0;
                        _T2X.ConvertBack(ref value, ref y);
                    }
                    // E.g. a value converted back to 80 sets IdleOut 20.
                    Target.IdleOut = 100 - value;
                }
            }
        }

        public override double T
        {
            get
            {
                if (Target != null)
                {
                    // IdleOut 20 gives 0.8, the end of the span the idle-aware lead points are
                    // placed in.
                    return (100 - Target.IdleOut) / 100;
                }
                return base.X;
            }
        }

        public override ProfilePoint Copy(Curve owner)
        {
            SinCurveControlPoint_IdleOut<TCurve> copy = new SinCurveControlPoint_IdleOut<TCurve>(owner as TCurve);
            copy.X = X;
            copy.DisplayName = DisplayName;
            copy.ShowNameInGraph = ShowNameInGraph;
            copy.Set(Position, Speed, Acceleration, Jerk);
            return copy;
        }

        public override double DirectValue
        {
            get
            {
                if (Target == null) return 0;
                return Target.IdleOut;
            }
            set
            {
                if (Target != null && value != Target.IdleOut)
                {
                    Target.IdleOut = value;
                }
            }
        }
    }
}
