/*
 * Validates data grid cells by asking the DataValue behind the edited cell to check itself. It
 * turns any error text into a failed WPF validation result. The three-argument overloads pass
 * straight to the base class, which routes them to the two-argument overload where the real check
 * happens.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.AlarmSupport
{
    public class CellValidationRule : ValidationRule
    {
        public static readonly CellValidationRule Instance = new CellValidationRule();

        /// <summary>
        /// CommittedValue runs the rule after the value has reached the source. The true flag also
        /// runs it when the target is updated from the source.
        /// </summary>
        public CellValidationRule()
            : base(ValidationStep.CommittedValue, true)
        {
        }

        //---------------------------------------------

        public override ValidationResult Validate(object value,
                                                   CultureInfo cultureInfo,
                                                   BindingExpressionBase owner)
        {
            // Pass-through to the base routing.
            return base.Validate(value,
                                 cultureInfo,
                                 owner);
        }

        //---------------------------------------------

        public override ValidationResult Validate(object value,
                                                   CultureInfo cultureInfo,
                                                   BindingGroup owner)
        {
            // Pass-through to the base routing.
            return base.Validate(value,
                                 cultureInfo,
                                 owner);
        }

        //---------------------------------------------

        public override ValidationResult Validate(object value,
                                                   CultureInfo cultureInfo)
        {
            // At the committed step the value can be the binding expression itself, so its
            // DataItem is used. Otherwise the value is tried as a DataValue directly.
            var dataValue = value is BindingExpression be ? be.DataItem as DataValue : value as DataValue;

            if (dataValue != null)
            {
                // ValidateValue fills Error, and a null or empty Error counts as valid.
                dataValue.ValidateValue();

                // check for errors - if found, add validation error to edited cell
                if (!string.IsNullOrEmpty(dataValue.Error))
                {
                    return new ValidationResult(
                                                false,
                                                dataValue.Error);
                }
            }

            // no errors
            return ValidationResult.ValidResult;
        }
    }
}
