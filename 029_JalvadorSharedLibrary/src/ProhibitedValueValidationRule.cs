using System;
using System.Globalization;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A UI validation rule that catches values that equal a specific value
    /// </summary>
    public class ProhibitedValueValidationRule : ValidationRule
    {
        /// <summary>
        /// Avoid is a boxed int, so input is converted to Int32. This rule also validates when the
        /// target is first updated.
        /// </summary>
        public static ProhibitedValueValidationRule IntNonZero = new ProhibitedValueValidationRule { Avoid = 0, ValidatesOnTargetUpdated = true };

        private object _avoid;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProhibitedValueValidationRule()
        {
        }

        /// <summary>
        /// The expression to validate against
        /// </summary>
        public object Avoid
        {
            get { return _avoid; }
            set { _avoid = value; }
        }
        /// <summary>
        /// Determines if we evaluate the expression
        /// </summary>
        public bool AllowExpression { get; set; }

        /// <summary>
        /// Determines if the culture info should be used for the conversion
        /// </summary>
        public bool UseInvariantCulture { get; set; }

        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>A <see cref="T:System.Windows.Controls.ValidationResult"/> object.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // With no Avoid value, every input is valid.
            if (_avoid != null)
            {
                try
                {
                    // Input is converted to Avoid's runtime type because Equals on boxed values
                    // also compares types. Current culture applies unless UseInvariantCulture is
                    // set.
                    var convertedValue = UseInvariantCulture ? Convert.ChangeType(value, _avoid.GetType(), CultureInfo.InvariantCulture) : Convert.ChangeType(value, _avoid.GetType());
                    if ((convertedValue != null) && (convertedValue.Equals(_avoid)))
                    {
                        return new ValidationResult(false, string.Format(Localizable.StrPleaseEnterAValueDifferentThan_0_, _avoid));
                    }
                }
                catch (Exception ex)
                {
                    // Input that cannot be converted, such as empty text or null for a value type,
                    // is reported as invalid together with the conversion message.
                    return new ValidationResult(false, Localizable.StrIllegalCharactersOr_ + ex.Message);
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
