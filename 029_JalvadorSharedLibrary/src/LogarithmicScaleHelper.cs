using System;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Steps a value along the 1-2-5 sequence of each decade (..., 0.1, 0.2, 0.5, 1, 2, 5, 10, ...),
    /// kept within Min and Max: the scope's time per division and trace ranges.
    /// </summary>
    public class LogarithmicScaleHelper : IScaleHelper
    {
        static readonly double[] s_steps = { 1, 2, 5 };

        /// <summary>
        /// Relative tolerance, so a value that is a step up to rounding counts as that step.
        /// </summary>
        const double Tolerance = 1e-9;

        public LogarithmicScaleHelper(double min, double max)
        {
            if (!(min > 0) || !(max > min) || double.IsInfinity(max))
                throw new ArgumentException(string.Format(Localizable.StrLogarithmicScaleHelperInitializedWithWrongRange_0_1_, min, max));
            Min = min;
            Max = max;
        }

        public double Min { get; }

        public double Max { get; }

        /// <summary>
        /// The next step above oldValue, at most Max; 1 gives 2, 2 gives 5, 5 gives 10.
        /// </summary>
        public double Increase(double oldValue)
        {
            if (!(oldValue >= Min))
                return Min;
            double decade = Math.Pow(10, Math.Floor(Math.Log10(oldValue)));
            foreach (var f in new[] { decade, decade * 10 })
                foreach (var s in s_steps)
                    if (s * f > oldValue * (1 + Tolerance))
                        return Math.Min(s * f, Max);
            return Max;
        }

        /// <summary>
        /// The next step below oldValue, at least Min; 10 gives 5, 5 gives 2, 2 gives 1.
        /// </summary>
        public double Decrease(double oldValue)
        {
            if (!(oldValue <= Max))
                return Max;
            double decade = Math.Pow(10, Math.Floor(Math.Log10(oldValue)));
            foreach (var f in new[] { decade, decade / 10 })
                for (int i = s_steps.Length - 1; i >= 0; i--)
                    if (s_steps[i] * f < oldValue * (1 - Tolerance))
                        return Math.Max(s_steps[i] * f, Min);
            return Min;
        }
    }
}
