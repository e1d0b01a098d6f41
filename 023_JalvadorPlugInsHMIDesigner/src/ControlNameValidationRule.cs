/*
 * A WPF validation rule for control names. Validate takes the validator from the
 * HMIPropertyItemDescriptor set as the data context of the Scope element, and ValidateName applies
 * the checks. AlwaysAccepted names a value that is exempt only from the duplicate check.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class ControlNameValidationRule:ValidationRule
    {
        object _scope;
        string _alwaysAccepted;

        public object Scope { get => _scope; set => _scope = value; }

        public string AlwaysAccepted { get => _alwaysAccepted; set => _alwaysAccepted = value; }

        /// <summary>
        /// The checks run in order: empty or whitespace, the reserved name "Page" in any letter
        /// case, identifier syntax, then an existing control of that name. For example, with
        /// alwaysAccepted "Button1", the input "button1" passes even though that control exists, so
        /// a control can keep its own name.
        /// </summary>
        public static ValidationResult ValidateName(string name, TGDLib.IValidatorContext validator, string alwaysAccepted)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return new ValidationResult(false, Jalvador.SharedLibrary.Properties.Localizable.StrNameCannotBeEmpty);
            }
            if (string.Equals(name, "Page", StringComparison.OrdinalIgnoreCase))
            {
                return new ValidationResult(false, Jalvador.SharedLibrary.Properties.Localizable.StrInvalidName);
            }
            if (!Utilities.IsIdentifier(name))
            {
                return new ValidationResult(false, Jalvador.SharedLibrary.Properties.Localizable.StrInvalidCharacters);
            }
            if ((alwaysAccepted == null || string.Compare(alwaysAccepted, name, StringComparison.OrdinalIgnoreCase) != 0) && validator.HasControl(name, null))
            {
                return new ValidationResult(false, Jalvador.SharedLibrary.Properties.Localizable.StrNameAlreadyInUse);
            }
            return ValidationResult.ValidResult;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, Jalvador.SharedLibrary.Properties.Localizable.StrNameCannotBeEmpty);
            }
            // After the null check, the value's string form is what gets validated.
            string name = value.ToString();
            if (Scope is System.Windows.FrameworkElement fe && fe.DataContext is HMIPropertyItemDescriptor desc)
            {
                return ValidateName(name, desc.Validator, this.AlwaysAccepted);
            }
            // When Scope is not a FrameworkElement with a descriptor as its data context, every
            // non-null value is accepted.
            return ValidationResult.ValidResult;
        }
    }
}
