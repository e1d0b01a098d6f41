/*
 * Chooses and builds the code writer that emits a curve in a requested output format. A static
 * table maps each OutputType to a function that builds one of four private operators. The curve's
 * ApplyOperator receives that operator and calls the ApplyOn overload for the curve's type, which
 * either returns a writer or throws NotSupportedException. EnumCodeWritersFor probes every format
 * this way to list the ones a curve supports, so the throwing overloads double as the support
 * matrix. Only the Points operator uses the coordinate transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Factories
{
    public static class CurveOutputWriterFactory
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards; an OutputType without an
        /// entry makes lookups throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<OutputType, Func<ICoordTransform, ICurveOperator<ICodeWriter>>> AllOutputTypes;

        static CurveOutputWriterFactory()
        {
            AllOutputTypes = new Dictionary<OutputType, Func<ICoordTransform, ICurveOperator<ICodeWriter>>>();
            // The lambda passes its transform into the operator, which hands it to each
            // PointsCodeOutput it builds.
            AllOutputTypes[OutputType.Points] = new Func<ICoordTransform, ICurveOperator<ICodeWriter>>((ICoordTransform t) => { return new PointsOutputFactory(t); });
            // The Formulae, FlexLink and CamLink operators have no fields and take no transform,
            // so the argument is ignored and a new operator is made on each call.
            AllOutputTypes[OutputType.Formulae] = new Func<ICoordTransform, ICurveOperator<ICodeWriter>>((ICoordTransform t) => { return new FormulaeOutputFactory(); });
            AllOutputTypes[OutputType.FlexLink] = new Func<ICoordTransform, ICurveOperator<ICodeWriter>>((ICoordTransform t) => { return new FlexLinkOutputFactory(); });
            AllOutputTypes[OutputType.CamLink] = new Func<ICoordTransform, ICurveOperator<ICodeWriter>>((ICoordTransform t) => { return new CamLinkOutputFactory(); });
        }

        /// <summary>
        /// Uses the format stored on the curve. An unsupported pairing surfaces as
        /// NotSupportedException from the operator, not as a null result.
        /// </summary>
        public static ICodeWriter CreateCodeWriter(Curve sector, ICoordTransform posTransform)
        {
            return CreateCodeWriter(sector, sector.OutputType, posTransform);
        }

        /// <summary>
        /// Handles every curve type. The seven sine and piecewise types share PointsCodeOutput with
        /// the transform, while the acceleration, speed and position curves get dedicated writers
        /// built without it.
        /// </summary>
        private class PointsOutputFactory : ICurveOperator<ICodeWriter>
        {
            private ICoordTransform _posTransform;
            public PointsOutputFactory(ICoordTransform posTransform)
            {
                _posTransform = posTransform;
            } 

            public ICodeWriter ApplyOn(SinCurve sector)
            {
                return new PointsCodeOutput(sector, _posTransform) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(SinSpeedCurve sector)
            {
                return new PointsCodeOutput(sector, _posTransform) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(SinConstCurve sector)
            {
                return new PointsCodeOutput(sector, _posTransform) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinCurve sector)
            {
                return new PointsCodeOutput(sector, _posTransform) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedCurve sector)
            {
                return new PointsCodeOutput(sector, _posTransform) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(PiecewiseCurve sector)
            {
                return new PointsCodeOutput(sector, _posTransform) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                return new PointsCodeOutput(sector, _posTransform) as ICodeWriter;
            }

            /// <summary>
            /// No transform is passed here, so a transform supplied by the caller has no effect on
            /// these three curve types.
            /// </summary>
            public ICodeWriter ApplyOn(AccelerationCurve sector)
            {
                return new AccelerationPointsCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(SpeedCurve sector)
            {
                return new SpeedPointsCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(PositionCurve sector)
            {
                return new PositionPointsCodeOutput(sector) as ICodeWriter;
            }
        }

        /// <summary>
        /// Supports the five sine variants, mapping each one's values into FlexLinkCodeOutput's six
        /// numeric arguments; the piecewise, acceleration, speed and position curves throw.
        /// </summary>
        private class FlexLinkOutputFactory : ICurveOperator<ICodeWriter>
        {
            public ICodeWriter ApplyOn(SinCurve sector)
            {
                // For a plain sine curve the arguments are: start 0, length Values.Distance, zeros
                // in the third and fourth numeric slots, and the fixed pair 50, 50 in the last
                // two.
                return new FlexLinkCodeOutput(sector, 0, sector.Values.Distance, 0, 0, 50, 50) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(SinSpeedCurve sector)
            {
                return new FlexLinkCodeOutput(sector, sector.Values.Base_dist, sector.Values.Excite_dist, 0, 0, 50, 50) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(SinConstCurve sector)
            {
                // Unlike the other plain variants, this curve puts its LeadIn and LeadOut in the
                // last two slots instead of the fixed pair.
                return new FlexLinkCodeOutput(sector, 0, sector.BaseDistance, 0, 0, sector.LeadIn, sector.LeadOut) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinCurve sector)
            {
                // Offset variants place LeadIn and LeadOut in the third and fourth slots and keep
                // the fixed pair last.
                return new FlexLinkCodeOutput(sector, 0, sector.Values.Distance, sector.LeadIn, sector.LeadOut, 50, 50) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedCurve sector)
            {
                return new FlexLinkCodeOutput(sector, sector.Values.Basedist, sector.Values.Excitedist, sector.LeadIn, sector.LeadOut, 50, 50) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(PiecewiseCurve sector)
            {
                // Throwing rather than returning null is what keeps FlexLink out of
                // EnumCodeWritersFor's result for this curve.
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                // This is the only case that fills all six slots from the curve: Basedist,
                // Excitedist, IdleIn, IdleOut, LeadIn and LeadOut.
                return new FlexLinkCodeOutput(sector, sector.Values.Basedist, sector.Values.Excitedist, sector.IdleIn, sector.IdleOut, sector.LeadIn, sector.LeadOut) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(AccelerationCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(SpeedCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(PositionCurve sector)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gives each of the six sine-based types its own formula writer; the piecewise,
        /// acceleration, speed and position curves throw.
        /// </summary>
        private class FormulaeOutputFactory : ICurveOperator<ICodeWriter>
        {
            public ICodeWriter ApplyOn(SinCurve sector)
            {
                return new SinCurveFormulaeCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(SinSpeedCurve sector)
            {
                return new SinSpeedCurveFormulaeCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(SinConstCurve sector)
            {
                return new SinConstCurveFormulaeCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinCurve sector)
            {
                return new OffsetSinCurveFormulaeCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedCurve sector)
            {
                return new OffsetSinSpeedCurveFormulaeCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(PiecewiseCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                return new OffsetSinSpeedConstCurveFormulaeCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(AccelerationCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(SpeedCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(PositionCurve sector)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Accepts only PiecewiseCurve and throws for every other type, so CamLink is listed only
        /// for piecewise curves.
        /// </summary>
        private class CamLinkOutputFactory : ICurveOperator<ICodeWriter>
        {
            public ICodeWriter ApplyOn(SinCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(SinSpeedCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(SinConstCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(OffsetSinCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(PiecewiseCurve sector)
            {
                return new CamLinkCodeOutput(sector) as ICodeWriter;
            }

            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(AccelerationCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(SpeedCurve sector)
            {
                throw new NotSupportedException();
            }

            public ICodeWriter ApplyOn(PositionCurve sector)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The table lookup throws KeyNotFoundException for an unregistered format. Otherwise the
        /// new operator is handed to the curve's ApplyOperator, which returns the writer.
        /// </summary>
        private static ICodeWriter CreateCodeWriter(Curve sector, OutputType outputType, ICoordTransform posTransform)
        {
            return sector.ApplyOperator(AllOutputTypes[outputType](posTransform));
        }

        /// <summary>
        /// Returns the formats whose writer can be built for this curve by trying each one with a
        /// null transform and keeping those that succeed; the writers it makes are discarded. If
        /// the writer constructors complete, a PiecewiseCurve yields Points and CamLink, a SinCurve
        /// yields Points, Formulae and FlexLink, and an AccelerationCurve yields only Points.
        /// </summary>
        public static IEnumerable EnumCodeWritersFor(Curve sector)
        {
            List<OutputType> availableWriters = new List<OutputType>();
            foreach (OutputType type in AllOutputTypes.Keys)
            {
                // KeyNotFoundException and NotSupportedException mean the pairing is unavailable,
                // so they are swallowed and probing continues with the next format.
                try
                {
                    CreateCodeWriter(sector, type, null);
                    availableWriters.Add(type);
                }

                catch (KeyNotFoundException)
                {

                }
                catch (NotSupportedException)
                {

                }
                catch (Exception ex)
                {
                    // Any other exception is logged and ends the probe at once.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    // Returns an empty sequence and drops formats already found, so one unexpected
                    // failure hides every format for this curve.
                    return Enumerable.Empty<OutputType>();
                }
            }
            // The list is returned as a non-generic IEnumerable, so callers see the OutputType
            // items as object.
            return availableWriters;
        }
    }
}
