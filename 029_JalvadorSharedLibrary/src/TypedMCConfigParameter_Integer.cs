/*
 * Integer configuration parameter. Its static parse and print helpers are also used by the array
 * and modifier variants. Input accepts boolean words and "$"-prefixed hex; output is decimal or
 * "$" hex.
 */
using System;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    public class TypedMCConfigParameter_Integer : TypedMCConfigParameter<int>
    {
        private readonly bool _printInHex;

        public TypedMCConfigParameter_Integer(string parameterName, string modifierName, int fallbackValue, ParameterValuesProvider parameters, bool printInHex, bool isEnumerated)
            : base(parameterName, modifierName, fallbackValue, parameters, isEnumerated)
        {
            _printInHex = printInHex;
        }

        /// <summary>
        /// ON and TRUE give 1, OFF and FALSE give 0, ignoring case. "$1F" is parsed as hex to 31.
        /// Any other text is parsed as a decimal number using the current culture.
        /// </summary>
        public static bool ParseIntValue(string valueToParse, out int parsedValue)
        {
            if (string.Equals(valueToParse, "ON", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(valueToParse, "TRUE", StringComparison.OrdinalIgnoreCase))
            {
                parsedValue = 1;
                return true;
            }
            if (string.Equals(valueToParse, "OFF", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(valueToParse, "FALSE", StringComparison.OrdinalIgnoreCase))
            {
                parsedValue = 0;
                return true;
            }

            bool useHex = false;
            if (valueToParse.StartsWith("$"))
            {
                valueToParse = valueToParse.Substring(1);
                useHex = true;
            }

            if (useHex)
            {
                // With HexNumber, the 32-bit pattern is taken as is, so "$FFFFFFFF" gives -1.
                return int.TryParse(valueToParse, NumberStyles.HexNumber, null, out parsedValue);
            }

            return int.TryParse(valueToParse, out parsedValue);
        }

        public override bool ParseValue(string valueToParse, out int parsedValue)
        {
            return ParseIntValue(valueToParse, out parsedValue);
        }

        public static string PrintIntValue(int value, bool printInHex)
        {
            if (!printInHex)
            {
                return value.ToString();
            }
            
            // Uppercase hex with the same "$" prefix ParseIntValue accepts, so 31 prints as "$1F"
            // and -1 as "$FFFFFFFF", and both read back unchanged.
            return "$" + value.ToString("X");
        }

        public override string PrintValue(int value)
        {
            return PrintIntValue(value, _printInHex);
        }

        public override bool CompareValues(int value1, int value2)
        {
            return value1 == value2;
        }
    }
}
