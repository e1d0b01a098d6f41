/*
 * A WPF validation rule for one grid size entry. Non-strings fail, and strings are checked by
 * ValidateValue, which returns an error message or null when the text is valid. A trimmed entry
 * may be empty, a positive integer such as "3", a star alone, or a positive integer with a star at
 * one end, such as "2*" or "*2".
 */
#nullable enable

using System;
using System.Globalization;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.HMIDesigner;

public class GridParamValidationRule : ValidationRule
{
    /// <summary>
    /// A shared instance, so bindings can reuse one rule object.
    /// </summary>
    public static GridParamValidationRule Instance = new GridParamValidationRule();

    public GridParamValidationRule() { }

    public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        if (value is string s)
        {
            var ss = ValidateValue(s);
            if (ss != null)
                return new System.Windows.Controls.ValidationResult(false, ss);

            // A null result from ValidateValue means the text is valid.
            return System.Windows.Controls.ValidationResult.ValidResult;
        }
        return new System.Windows.Controls.ValidationResult(false, Properties.Localizable.StrStringValueExpected);
    }

    public static string? ValidateValue(string? value)
    {
        if (value != null)
        {
            switch (value)
            {
                case null : throw new FormatException(Localizable.StrNotAString);
                default   : value = value.Trim(); break;
            }

            // Null, empty or whitespace-only input falls through to null, which means valid.
            if (!string.IsNullOrEmpty(value))
            {
                var first = 0;
                var last  = 0;

                first = value.IndexOf('*');
                if (first < 0)
                {
                    first = value.Length;
                }
                else
                {
                    // A leading star moves the number's start to 1 and sets its end to the last
                    // character. So "*5" parses "5", and "*" alone has no digits and is accepted.
                    if (first == 0)
                    {
                        last = 1;
                        first = value.Length - 1;
                    }
                    // Any star that is not at the end, after the leading case is adjusted, is
                    // rejected. For example, "2*3" is rejected here.
                    if (first != value.Length - 1)
                    {
                        return Jalvador.SharedLibrary.Properties.Localizable.StrInvalidFormat;
                    }
                }

                if (first != 0)
                {
                    if (!int.TryParse(value.Substring(last, first), out var val))
                    {
                        return Jalvador.SharedLibrary.Properties.Localizable.StrInvalidFormat;
                    }
                    // Zero is rejected, so both "0" and "0*" fail.
                    if (val <= 0)
                    {
                        return Localizable.StrPositiveValueExpected;
                    }
                }
            }
        }
        return null;
    }
}
