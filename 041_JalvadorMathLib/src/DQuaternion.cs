using System;

namespace Jalvador.MathLib
{
    /// <summary>
    /// A rotation quaternion of doubles.
    /// </summary>
    public struct DQuaternion
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        /// <summary>
        /// Rotation by yaw about Y, pitch about X and roll about Z (radians).
        /// </summary>
        public static DQuaternion RotationYawPitchRoll(double yaw, double pitch, double roll)
        {
            double sinRoll = Math.Sin(roll * 0.5), cosRoll = Math.Cos(roll * 0.5);
            double sinPitch = Math.Sin(pitch * 0.5), cosPitch = Math.Cos(pitch * 0.5);
            double sinYaw = Math.Sin(yaw * 0.5), cosYaw = Math.Cos(yaw * 0.5);

            DQuaternion result;
            result.X = cosYaw * sinPitch * cosRoll + sinYaw * cosPitch * sinRoll;
            result.Y = sinYaw * cosPitch * cosRoll - cosYaw * sinPitch * sinRoll;
            result.Z = cosYaw * cosPitch * sinRoll - sinYaw * sinPitch * cosRoll;
            result.W = cosYaw * cosPitch * cosRoll + sinYaw * sinPitch * sinRoll;
            return result;
        }
    }
}
