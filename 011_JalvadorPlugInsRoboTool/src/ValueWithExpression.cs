/*
 * Stores a setting either as a number or as expression text, never both through the setter. Value
 * parses number-like text invariantly into the number and clears the expression. Any other text
 * becomes the expression and clears the number. The getter returns the expression when present,
 * otherwise the number in invariant format. CalculateExpression evaluates the expression and
 * caches the result as the number while keeping the expression text. Equality uses a small
 * tolerance on the numbers.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using static Jalvador.PlugIns.RoboTool.RoboDataProviderN;

namespace Jalvador.PlugIns.RoboTool
{
  [DebuggerDisplay("V={_value}, E={_expression}")]
  public class ValueWithExpression : NotifyPropertyChangedBase, IEquatable<ValueWithExpression>
  {
    /// <summary>
    /// Tolerance used both to decide whether a new number is a change and for equality.
    /// </summary>
    public const double epsilon = 0.0001;
    /// <summary>
    /// Accepts an optional sign, digits, an optional point with more digits and an optional
    /// exponent, with surrounding spaces. For example "1." and "-2e3" match, while ".5" needs a
    /// leading digit, so it is kept as an expression.
    /// </summary>
    static public readonly Regex RegexNumber = new Regex(@"^\s*[+-]?\d+\.?\d*(?:[eE][+-]?\d+)?\s*$", RegexOptions.Compiled | RegexOptions.Singleline);

    private double? _value;
    private string _expression;

    public string Value
    {
      get
      {
        if(null == _expression)
        {
          if(_value.HasValue)
            return _value.Value.ToString(NumberFormatInfo.InvariantInfo);
          return null;
        }
        return _expression;
      }
      set
      {
        // While a number is held, _expression is null, so assigning null is ignored here and the
        // number stays.
        if(_expression != value)
        {
          if(!string.IsNullOrWhiteSpace(value) && RegexNumber.IsMatch(value))
          {

            double v = double.Parse(value.Trim(),
              NumberStyles.Float,
              NumberFormatInfo.InvariantInfo);

            // Example: with 1.0 held, "1.00005" differs by 0.00005, which is under epsilon, so the
            // value and notification stay unchanged.
            if(!_value.HasValue || Math.Abs(_value.Value - v) >= epsilon)
            {
              _value = v;
              _expression = null;
              NotifyPropertyChanged();
            }
          }
          else
          {
            // Case-insensitive, so changing "Pi" to "PI" leaves the stored expression and raises
            // no notification.
            if(!string.Equals(value, _expression, StringComparison.InvariantCultureIgnoreCase))
            {
              _value = null;
              _expression = value;
              NotifyPropertyChanged();
            }
          }
        }
      }
    }
    public ValueWithExpression()
    {
    }
    public ValueWithExpression(string value)
    {
      this.Value = value;
    }
    public ValueWithExpression(ValueWithExpression other)
    {
      this.CopyFrom(other);
    }
    public bool CalculateExpression(ICommunicationsContext context)
    {
      if(null != _expression)
      {
        string whyFailed;
        // On success the out string carries the result text, which is parsed into _value. The
        // expression is kept, so Value still returns it, and no notification is raised.
        if(RoboDataProvider.CalculateExpression(_expression, 5, out whyFailed, context))
        {
          _value = double.Parse(whyFailed, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
          return true;
        }
      }
      return false;
    }
    public void CopyFrom(ValueWithExpression other)
    {
      // Fields are copied directly, so no change notification is raised.
      this._value = other._value;
      this._expression = other._expression;
    }
    public bool Equals(ValueWithExpression other)
    {
      if(ReferenceEquals(this, other))
        return true;
      if(ReferenceEquals(other, null))
        return false;
      // Both sides must hold numbers within epsilon, so two instances holding only the same
      // expression compare unequal. Expressions are compared case-insensitively and only when both
      // are present.
      return
        (_value.HasValue && other._value.HasValue && Math.Abs(_value.Value - other._value.Value) < epsilon) &&
        (null == _expression || null == other._expression || _expression.Equals(other._expression, StringComparison.InvariantCultureIgnoreCase));
    }
  }
}
