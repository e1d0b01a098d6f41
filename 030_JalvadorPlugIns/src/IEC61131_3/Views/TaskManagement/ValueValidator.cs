/*
 * Checks cycle times typed into an up-down text box, rejecting any value that is not an integer of
 * at least 1; all other input is accepted.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.TaskManagement
{
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    public class ValueValidator : ValidationRule
    {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(true, null);
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            //Validate cycle time entered in the up-down text box
            if (owner.Target is TextBoxWithUpDown)
            {
                // For example "0" or "abc" fails here, while "5" passes on.
                if (!int.TryParse(value.ToString(), out int type) || type < 1)
                {
                    return new ValidationResult(false, Localizable.StrCycleTimeShouldBeGreaterThan0);
                }
            }

            // The base overload calls the two-argument Validate above, which accepts every value.
            return base.Validate(value, cultureInfo, owner);
        }
    }
}
