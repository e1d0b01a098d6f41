using System;

namespace Jalvador.MathLib
{
    public static class WaveGenerator
    {
        /// <summary>
        /// Generates a linear interpolation between the given start and end values for the provided length.
        /// </summary>
        /// <remarks>Be careful with the way you use this. By default, the return value will be interpreted as Distance (in mm)</remarks>
        /// <param name="length">[in milimeters] The Length of the generated wave.</param>
        /// <param name="resolution">[in milimeters] The resolution which with to generate the wave.</param>
        /// <param name="y0">The start of the interpolation.</param>
        /// <param name="y1">The end of the interpolation.</param>
        /// <returns></returns>
        public static double[] StraightLine(double length, double resolution, double y0, double y1)
        {
            // Calculate the count of points in the wave
            var points = (uint)(length / resolution);
            // The point count is truncated. For example, length 10 and resolution 3 give 3 points.
            var result = new double[points];


            // The knots sit at sample indices 0 and points - 1, so the line is built over indices,
            // not millimetres.
            var interpolator = new LinearInterpolator(new double[] { 0, points - 1 }, new[] { y0, y1 });

            for (uint i = 0; i < points; ++i)
                result[i] = interpolator.Interpolate(i);

            return result;
        }

        /// <summary>
        /// Generates a Sinusoidal with the supplied lenth.
        /// </summary>
        /// <param name="length">[in milimeters]</param>
        /// <param name="resolution">[in milimeters]</param>
        /// <param name="frequency">[Hertz]</param>
        /// <param name="dc">DC Bias.</param>
        /// <param name="amplitude">Amplitude</param>
        /// <returns></returns>
        public static double[] SineWave(double length, double resolution, double frequency, double dc, double amplitude)
        {
            // Calculate the count of points in the wave
            var points = (uint)(length / resolution);


            // calclulate the periods in the wave
            var period_Nanoseconds = resolution * 1000 * 1000;
            // Worked example: resolution 0.001 gives 1000 ns, then 1 µs, then 1000 per second. At
            // 10 Hz that is 100 samples per period.
            var period_Microseconds = period_Nanoseconds / 1000;
            var periods_Seconds = 1000 / period_Microseconds;
            var periods_Hertz = periods_Seconds / frequency;
            // Truncated to whole samples. It must be at least 1, or the modulo below divides by
            // zero.
            int periods = Math.Max(1, (int)(periods_Hertz));

            var result = new double[points];

            for (uint i = 0; i < points; i++)
                result[i] = dc + (Math.Sin(((i + periods) % periods) / (double)periods * 2 * Math.PI) * amplitude);

            return result;

        }

        /// <summary>
        /// Generates a Cosinusoidal with the supplied lenth.
        /// </summary>
        /// <param name="length">[in milimeters]</param>
        /// <param name="resolution">[in milimeters]</param>
        /// <param name="frequency">[Hertz]</param>
        /// <param name="dc">DC Bias.</param>
        /// <param name="amplitude">Amplitude</param>
        /// <returns></returns>
        public static double[] CosineWave(double length, double resolution, double frequency, double dc, double amplitude)
        {
            // Calculate the count of points in the wave
            var points = (uint)(length / resolution);


            // calclulate the periods in the wave
            var period_Nanoseconds = resolution * 1000 * 1000;
            var period_Microseconds = period_Nanoseconds / 1000;
            var periods_Seconds = 1000 / period_Microseconds;
            var periods_Hertz = periods_Seconds / frequency;
            // The same samples-per-period derivation as SineWave, with the same rule that it must
            // be at least 1.
            int periods = Math.Max(1, (int)(periods_Hertz));

            var result = new double[points];

            for (uint i = 0; i < points; i++)
                result[i] = dc + (Math.Cos(((i + periods) % periods) / (double)periods * 2 * Math.PI) * amplitude);

            return result;

        }


    }
}
