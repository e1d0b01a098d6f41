/*
 * Integer parameter addressed by slot and slave. It reuses the plain integer parameter's helpers,
 * so it parses and prints exactly like it: boolean words, "$" hex, and decimal.
 */
namespace Jalvador.SharedLibrary
{
    public class TypedMCConfigParameter_IntegerArray : TypedMCConfigParameter_Array<int>
    {
        private bool _printInHex;

        public TypedMCConfigParameter_IntegerArray(string parameterName, int slot, int slave, int fallbackValue, ParameterValuesProvider parameters, bool printInHex, bool isEnumerated)
            : base(parameterName, slot, slave, fallbackValue, parameters, isEnumerated)
        {
            // Fixed at construction and used for every PrintValue call.
            _printInHex = printInHex;
        }

        public override bool ParseValue(string valueToParse, out int parsedValue)
        {
            return TypedMCConfigParameter_Integer.ParseIntValue(valueToParse, out parsedValue);
        }

        public override string PrintValue(int value)
        {
            return TypedMCConfigParameter_Integer.PrintIntValue(value, _printInHex);
        }

        public override bool CompareValues(int value1, int value2)
        {
            return value1 == value2;
        }
    }
}
