/*
 * Rejects null, empty or whitespace-only binding values with the localized empty-name error, and
 * accepts anything else.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class EmptyNameValidationRule : ValidationRule
    {
        /// <summary>
        /// Shared instance that also validates when the source pushes a value to the target, so a
        /// blank initial name is flagged at once.
        /// </summary>
        public static ValidationRule Instance = new EmptyNameValidationRule() { ValidatesOnTargetUpdated = true };

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, Properties.Localizable.ErrEmptyName);
            }
            string txt = value.ToString();
            // "  " trims to length zero and fails.
            if (string.IsNullOrEmpty(txt) || txt.Trim().Length == 0)
            {
                return new ValidationResult(false, Properties.Localizable.ErrEmptyName);
            }
            return ValidationResult.ValidResult;
        }
    }
}
