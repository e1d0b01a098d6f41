/*
 * Integer parameter with a modifier index. Parsing and printing go through the plain integer
 * helpers, so ON/OFF words and "$" hex behave the same as for plain integer parameters.
 */
namespace Jalvador.SharedLibrary
{
    public class TypedMCConfigParameter_IntegerWithModifier : TypedMCConfigParameter_WithModifier<int>
    {
        private bool _printInHex;

        public TypedMCConfigParameter_IntegerWithModifier(string parameterName, string modifierName, int modifier, int fallbackValue, ParameterValuesProvider parameters, bool printInHex, bool isEnumerated)
            : base(parameterName, modifierName, modifier, fallbackValue, parameters, isEnumerated)
        {
            // Decides for each value whether PrintValue uses decimal or "$"-prefixed hex.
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
