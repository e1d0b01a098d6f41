/*
 * Bit flags for parts of a curve: 0x01 to 0x08 mark valid position, speed, acceleration and jerk,
 * and 0x10 to 0x80 mark the matching control parts, so All is 0xFF. Position, Speed and the
 * drawn-point names are aliases with identical values.
 */
using System;

namespace Jalvador.ProfilesLib.Models
{
    [Flags]
    public enum CurveComponent
    {
        None = 0x00,
        PositionValid = 0x01,
        SpeedValid = 0x02,
        AccelerationValid = 0x04,
        JerkValid = 0x08,
        AllValid = PositionValid | SpeedValid | AccelerationValid | JerkValid,
        PositionControl = 0x10,
        SpeedControl = 0x20,
        AccelerationControl = 0x40,
        JerkControl = 0x80,
        AllControl = PositionControl | SpeedControl | AccelerationControl | JerkControl,
        All = AllValid | AllControl,
        Position = PositionValid,
        Speed = SpeedValid,
        Acceleration = AccelerationValid,
        PositionDrawnPoints = PositionControl,
        SpeedDrawnPoints = SpeedControl,
        /// <summary>
        /// These bits lie outside All, so masking with All drops them.
        /// </summary>
        Interval = 0x100,
        Spikes = 0x200,
        SampledOutput = 0x400
    }
}
