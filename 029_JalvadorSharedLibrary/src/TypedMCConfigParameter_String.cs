/*
 * String parameter whose text is stored as given, with no validation. Values compare
 * case-insensitively.
 */
namespace Jalvador.SharedLibrary
{
    public class TypedMCConfigParameter_String : TypedMCConfigParameter<string>
    {
        public TypedMCConfigParameter_String(string parameterName, string modifierName, string fallbackValue, ParameterValuesProvider parameters, bool isEnumerated)
            : base(parameterName, modifierName, fallbackValue, parameters, isEnumerated)
        {
        }

        /// <summary>
        /// Any input succeeds, including an empty string.
        /// </summary>
        public override bool ParseValue(string valueToParse, out string parsedValue)
        {
            parsedValue = valueToParse;
            return true;
        }

        public override string PrintValue(string value)
        {
            return value;
        }

        public override bool CompareValues(string value1, string value2)
        {
            // Case-insensitive comparison under the current culture, so "abc" and "ABC" count as
            // the same value.
            return string.Compare(value1, value2, true) == 0;
        }
    }
}
