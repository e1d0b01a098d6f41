/*
 * Provides two abstract up/down text box bases, each registering its own default style key, and a
 * validation rule that asks the bound text box whether the value is valid.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  public class ValueValidator : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // Always succeeds; only the three-argument overload performs a check.
      return new ValidationResult(true, null);
    }

    /// <summary>
    /// When the binding target is a validating text box, the value is checked through IsValidValue,
    /// and on failure its error message is returned. For any other target, the base call falls back
    /// to the always-valid overload above.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
    {
      var t = owner.Target as TextBoxWithUpDownLinearBaseWithValidation;
      if (t != null && !t.IsValidValue((string)value))
      {
        return new ValidationResult(false, t.GetErrorMessage());
      }
      return base.Validate(value, cultureInfo, owner);
    }
  }

  public abstract class TextBoxWithUpDownLinearBase : TextBoxWithUpDown
  {
    private static readonly Type _myType = typeof(TextBoxWithUpDownLinearBase);

    /// <summary>
    /// Overriding the default style key makes WPF look up a style keyed by this type instead of the
    /// inherited one.
    /// </summary>
    static TextBoxWithUpDownLinearBase()
    {
      DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
    }

    protected TextBoxWithUpDownLinearBase()
    {
    }
  }

  /// <summary>
  /// Derives directly from TextBoxWithUpDown, not from TextBoxWithUpDownLinearBase.
  /// </summary>
  public abstract class TextBoxWithUpDownLinearBaseWithValidation : TextBoxWithUpDown
  {
    private static readonly Type _myType = typeof(TextBoxWithUpDownLinearBaseWithValidation);

    public abstract bool IsValidValue(object value);
    public abstract string GetErrorMessage();

    static TextBoxWithUpDownLinearBaseWithValidation()
    {
      DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
    }

    protected TextBoxWithUpDownLinearBaseWithValidation()
    {
    }
  }
}
