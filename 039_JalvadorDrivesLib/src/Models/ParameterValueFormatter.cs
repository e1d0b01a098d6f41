/*
 * Three singleton formatters convert between the stored decimal integer string (FormatValue input,
 * ParseValue output) and the displayed text in hexadecimal, binary or decimal. MaximumSymbols is
 * the text length of Int32.MinValue in each base.
 */
using System;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Models
{
    public class ParameterValueFormatter_ToHex : Singleton<ParameterValueFormatter_ToHex>, IParameterValueFormatter
    {
        /// <summary>
        /// A negative Int32 is written in two's complement, so MinValue gives "80000000" (8
        /// symbols) here, 32 in binary, and "-2147483648" (11) in decimal.
        /// </summary>
        public int MaximumSymbols { get; } = Convert.ToString(Int32.MinValue, 16).Length;

        public string FormatValue(string driveValue)
        {
            // For example, -1 becomes "ffffffff". Non-integer or out-of-range input makes
            // Int32.Parse throw.
            return Convert.ToString(Int32.Parse(driveValue), 16);
        }

        public string ParseValue(string displayValue)
        {
            return Convert.ToInt32(displayValue, 16).ToString();
        }
    }

    public class ParameterValueFormatter_ToBinary : Singleton<ParameterValueFormatter_ToBinary>, IParameterValueFormatter
    {
        public int MaximumSymbols { get; } = Convert.ToString(Int32.MinValue, 2).Length;

        public string FormatValue(string driveValue)
        {
            return Convert.ToString(Int32.Parse(driveValue), 2);
        }

        public string ParseValue(string displayValue)
        {
            // A 32-digit string with the top bit set parses back to a negative decimal.
            return Convert.ToInt32(displayValue, 2).ToString();
        }
    }

    public class ParameterValueFormatter_ToDecimal : Singleton<ParameterValueFormatter_ToDecimal>, IParameterValueFormatter
    {
        public int MaximumSymbols { get; } = Int32.MinValue.ToString().Length;

        public string FormatValue(string driveValue)
        {
            return driveValue;
        }

        public string ParseValue(string displayValue)
        {
            return displayValue;
        }
    }
}
