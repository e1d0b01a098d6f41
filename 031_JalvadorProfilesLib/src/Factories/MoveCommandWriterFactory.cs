/*
 * Builds the ICodeWriter that emits move commands for one curve, picked by two things: the curve's
 * movement type and the curve's concrete class. AllOutputTypes maps each MovementType to a
 * stateless curve operator. The curve's ApplyOperator calls that operator, and the operator either
 * returns a writer for the curve or throws NotSupportedException. CreateCodeWriter uses the
 * movement type the curve already has. EnumCodeWritersFor tries every mapped type and reports
 * which ones did not throw. The None operator accepts every curve class; each other operator
 * accepts only its own listed curve classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Factories
{
    public static class MoveCommandWriterFactory
    {
        /// <summary>
        /// Only this public overload reads the curve's own Move.MoveType. If that type has no entry
        /// in AllOutputTypes, the dictionary indexer throws KeyNotFoundException. If the chosen
        /// operator rejects the curve class, it throws NotSupportedException. Both go straight to
        /// the caller.
        /// </summary>
        public static ICodeWriter CreateCodeWriter(Curve sector)
        {
            return CreateCodeWriter(sector, sector.Move.MoveType);  // Call most private override.
        }

        private static ICodeWriter CreateCodeWriter(Curve sector, MovementType outputType)
        {
            // The factory is handed to the curve, and the curve calls back into it, so the same
            // factory can give a writer for one curve class and throw for another.
            return sector.ApplyOperator(AllOutputTypes[outputType]);
        }

        /// <summary>
        /// Despite the name, this yields MovementType keys, not writers: the types for which a
        /// writer can be built for this curve. A CAMBOX-only set of curve classes, for example,
        /// yields None, CAM and CAMBOX. Each writer is built only as a test and then dropped, so a
        /// generator constructor runs once for every supported key.
        /// </summary>
        public static IEnumerable EnumCodeWritersFor(Curve sector)
        {
            // List of valid keys built as we go.
            List<MovementType> validKeys = new List<MovementType>();

            // Keys are taken in the dictionary's own enumeration order, and the result keeps that
            // order.
            foreach (MovementType key in AllOutputTypes.Keys)
            {
                try
                {
                    // The returned writer is discarded. All that matters is whether building it
                    // throws.
                    CreateCodeWriter(sector, key);
                    validKeys.Add(key);
                }
                catch (KeyNotFoundException)
                {
                    // Key doesn't exist, so not supported on given sector. Ignore.
                    continue;
                }
                catch (NotSupportedException)
                {
                    // Operation not supported on given sector. Ignore.
                    continue;
                }
                catch (Exception ex)
                {
                    // Unexpected exception.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    // Any other exception ends the whole scan. Keys already collected are dropped,
                    // the error is logged, and the caller gets an empty sequence instead of a
                    // partial list.
                    return Enumerable.Empty<MovementType>();
                }
            }
            return validKeys;
        }

        /// <summary>
        /// Accepts all ten curve classes, so MovementType.None never throws here and is always
        /// among the keys EnumCodeWritersFor returns.
        /// </summary>
        private class NoneOutputFactory : ICurveOperator<ICodeWriter>
        {
            public ICodeWriter ApplyOn(SinCurve sector)
            {
                // Every overload returns Singleton<MoveCommandGeneratorNone>.Instance rather than
                // building a new writer from the curve.
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(SinSpeedCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(SinConstCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(OffsetSinCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(OffsetSinSpeedCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(PiecewiseCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(AccelerationCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(SpeedCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
            public ICodeWriter ApplyOn(PositionCurve sector)
            {
                return Singleton<MoveCommandGeneratorNone>.Instance;
            }
        }

        /// <summary>
        /// Builds CAM writers for the seven sinusoidal, offset and piecewise curve classes.
        /// Acceleration, speed and position curves are rejected.
        /// </summary>
        private class CAMOutputFactory : ICurveOperator<ICodeWriter>
        {
            public ICodeWriter ApplyOn(SinCurve sector)
            {
                // The `as` cast gives null when the curve's Move is not a Movement_CAM. That
                // happens, for example, when EnumCodeWritersFor tries the CAM key on a curve whose
                // move is of another type.
                return new MoveCommandGeneratorCAM(sector.Move as Movement_CAM, sector);
            }
            public ICodeWriter ApplyOn(SinSpeedCurve sector)
            {
                return new MoveCommandGeneratorCAM(sector.Move as Movement_CAM, sector);
            }
            public ICodeWriter ApplyOn(SinConstCurve sector)
            {
                return new MoveCommandGeneratorCAM(sector.Move as Movement_CAM, sector);
            }
            public ICodeWriter ApplyOn(OffsetSinCurve sector)
            {
                return new MoveCommandGeneratorCAM(sector.Move as Movement_CAM, sector);
            }
            public ICodeWriter ApplyOn(OffsetSinSpeedCurve sector)
            {
                return new MoveCommandGeneratorCAM(sector.Move as Movement_CAM, sector);
            }
            public ICodeWriter ApplyOn(PiecewiseCurve sector)
            {
                return new MoveCommandGeneratorCAM(sector.Move as Movement_CAM, sector);
            }
            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                return new MoveCommandGeneratorCAM(sector.Move as Movement_CAM, sector);
            }
            /// <summary>
            /// This NotSupportedException is what EnumCodeWritersFor treats as "this writer type is
            /// not offered for the curve".
            /// </summary>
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
        /// Accepts and rejects the same curve classes as the CAM operator, but passes the move as
        /// Movement_CAMBOX. That cast yields null for a move of any other type.
        /// </summary>
        private class CAMBOXOutputFactory : ICurveOperator<ICodeWriter>
        {
            public ICodeWriter ApplyOn(SinCurve sector)
            {
                return new MoveCommandGeneratorCAMBOX(sector.Move as Movement_CAMBOX, sector);
            }
            public ICodeWriter ApplyOn(SinSpeedCurve sector)
            {
                return new MoveCommandGeneratorCAMBOX(sector.Move as Movement_CAMBOX, sector);
            }
            public ICodeWriter ApplyOn(SinConstCurve sector)
            {
                return new MoveCommandGeneratorCAMBOX(sector.Move as Movement_CAMBOX, sector);
            }
            public ICodeWriter ApplyOn(OffsetSinCurve sector)
            {
                return new MoveCommandGeneratorCAMBOX(sector.Move as Movement_CAMBOX, sector);
            }
            public ICodeWriter ApplyOn(OffsetSinSpeedCurve sector)
            {
                return new MoveCommandGeneratorCAMBOX(sector.Move as Movement_CAMBOX, sector);
            }
            public ICodeWriter ApplyOn(PiecewiseCurve sector)
            {
                return new MoveCommandGeneratorCAMBOX(sector.Move as Movement_CAMBOX, sector);
            }
            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                return new MoveCommandGeneratorCAMBOX(sector.Move as Movement_CAMBOX, sector);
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
        /// Only AccelerationCurve gets a writer here. Each of the other nine classes throws.
        /// </summary>
        private class AccelerationOutputFactory : ICurveOperator<ICodeWriter>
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
                throw new NotSupportedException();
            }
            public ICodeWriter ApplyOn(OffsetSinSpeedConstCurve sector)
            {
                throw new NotSupportedException();
            }
            public ICodeWriter ApplyOn(AccelerationCurve sector)
            {
                return new MoveCommandGeneratorAccelerationProfile(sector.Move as Movement_AccelerationProfile, sector);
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
        /// Only SpeedCurve gets a writer, built with the move cast to Movement_VelocityProfile. All
        /// other classes throw.
        /// </summary>
        private class VelocityOutputFactory : ICurveOperator<ICodeWriter>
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
                throw new NotSupportedException();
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
                return new MoveCommandGeneratorVelocityProfile(sector.Move as Movement_VelocityProfile, sector);
            }
            public ICodeWriter ApplyOn(PositionCurve sector)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only PositionCurve gets a writer, built with the move cast to Movement_PositionProfile.
        /// All other classes throw.
        /// </summary>
        private class PositionOutputFactory : ICurveOperator<ICodeWriter>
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
                throw new NotSupportedException();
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
                return new MoveCommandGeneratorPositionProfile(sector.Move as Movement_PositionProfile, sector);
            }
        }

        /// <summary>
        /// Holds one shared, stateless operator per MovementType. It is built once with six
        /// entries. A MovementType added elsewhere needs an entry here; otherwise CreateCodeWriter
        /// throws KeyNotFoundException for it.
        /// </summary>
        private static Dictionary<MovementType, ICurveOperator<ICodeWriter>> AllOutputTypes
            = new Dictionary<MovementType, ICurveOperator<ICodeWriter>>
                                                {
                                                    { MovementType.None, new NoneOutputFactory() }
                                                    , { MovementType.CAM, new CAMOutputFactory() }
                                                    , { MovementType.CAMBOX, new CAMBOXOutputFactory() }
                                                    , { MovementType.AccelerationProfile, new AccelerationOutputFactory() }
                                                    , { MovementType.VelocityProfile, new VelocityOutputFactory() }
                                                    , { MovementType.PositionProfile, new PositionOutputFactory() }
                                                };
    }
}
