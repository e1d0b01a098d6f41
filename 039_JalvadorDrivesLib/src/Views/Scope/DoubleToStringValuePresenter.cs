using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.Scope
{
    static class DoubleToStringValuePresenter
    {
        /// <summary>
        /// Null or empty input gives 0.0. Text that is still not a number after the repairs below
        /// makes double.Parse throw. Example: " ..5 " becomes ".5", then "0.5", giving 0.5; "3."
        /// becomes "3.0".
        /// </summary>
        public static double StringToDouble(string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0.0;

            str = str.Trim();
            for (;;) // To handle "1..1" cases
            {
                var temp = str.Replace("..", ".");
                if (temp == str)
                    break;
                str = temp;
            }

            if (str.StartsWith(".")) str = "0" + str; // To parse ".x" strings
            if (str.EndsWith(".")) str += "0"; // To parse "x." strings
            // Invariant culture means '.' is always the decimal separator, whatever the user's
            // locale.
            return double.Parse(str, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps the user's own text (for example "0.5") while it still parses to the same value.
        /// Otherwise it formats with four decimals, e.g. 2 gives "2.0000" in the invariant culture.
        /// </summary>
        public static string DoubleToString(double value, string current)
        {
            if (!string.IsNullOrEmpty(current))
            {
                var str = value.ToString();
                if (StringToDouble(current) == value)
                {
                    return current;
                }
            }

            return value.ToString("F4", CultureInfo.InvariantCulture);
        }
    }
}
