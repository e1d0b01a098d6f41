/*
 * Configuration parameter holding an IP address. Null stands for no value: it prints as an empty
 * string, and two nulls compare equal.
 */
using System.Net;

namespace Jalvador.SharedLibrary
{
    public class TypedMCConfigParameter_IPAddress : TypedMCConfigParameter<IPAddress>
    {
        public TypedMCConfigParameter_IPAddress(string parameterName)
            : base(parameterName, string.Empty, null, null, false)
        {
        }

        public override bool ParseValue(string valueToParse, out IPAddress parsedValue)
        {
            // Parsing is delegated to IPAddressValidationRule, so its accepted formats decide what
            // is valid here.
            return IPAddressValidationRule.TryParse(valueToParse, out parsedValue);
        }

        public override string PrintValue(IPAddress value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            
            return value.ToString();
        }

        /// <summary>
        /// One null and one non-null value are unequal; two non-null values compare by
        /// IPAddress.Equals.
        /// </summary>
        public override bool CompareValues(IPAddress value1, IPAddress value2)
        {
            if (value1 == null && value2 == null)
            {
                return true;
            }
            else if (value1 != null && value2 != null)
            {
                return value1.Equals(value2);
            }
            else
            {
                return false;
            }
        }
    }
}
