/*
 * Validates text as an IPv4 dotted-quad address for WPF bindings. The static TryParse first
 * screens the input with a four-groups-of-one-to-three-digits pattern, then hands it to
 * IPAddress.TryParse for the final parse. Validate turns that outcome into a ValidationResult with
 * a localized message.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	public class IPAddressValidationRule : ValidationRule
	{
        public static readonly Regex _regexIPAddress = new Regex(@"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\z", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static bool TryParse(object value, out System.Net.IPAddress address)
        {
            var _value = value != null ? value.ToString() : string.Empty;

            // Empty or whitespace input counts as valid and yields a null address, so a blank
            // field passes validation.
            if (string.IsNullOrWhiteSpace(_value) == true)
            {
                address = null;
                return true;
            }

            var match = _regexIPAddress.Match(_value);

            if (match.Success == false)
            {
                address = null;
                return false;
            }

            if (System.Net.IPAddress.TryParse(_value, out address) == false)
            {
                return false;
            }

            return true;
        }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
            System.Net.IPAddress address;
            if (TryParse(value, out address) == true)
            {
                return ValidationResult.ValidResult;
            }

			return new ValidationResult(false, Jalvador.SharedLibrary.Properties.Localizable.StrInvalidIPAddressSpecified);
		}
	}
}
