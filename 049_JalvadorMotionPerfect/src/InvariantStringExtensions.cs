using System;
using System.Globalization;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Text of values as the controller reads them: the invariant culture (a '.' decimal point).
    /// </summary>
    public static class InvariantStringExtensions
    {
        /// <summary>
        /// The value's text in the invariant culture; null gives an empty string.
        /// </summary>
        public static string ToInvariantString(this object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
