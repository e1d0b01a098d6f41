/*
 * A WPF binding converter that tests whether every bit of an enum flag mask, given as the
 * converter parameter, is set in the bound enum value. A match returns MapMatchTo, otherwise
 * MapNoMatchTo. Static instances cover bool and Visibility outputs. The static BitwiseCheck does
 * the test and is also used by BitwiseCheckToVisibilityConverter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
  #region BitwiseCheckToObjectConverter

  public class BitwiseCheckToObjectConverter : IValueConverter
  {
    public object MapMatchTo { get; set; }
    public object MapNoMatchTo { get; set; }

    public static BitwiseCheckToObjectConverter ToTrue = new BitwiseCheckToObjectConverter
    {
      MapMatchTo = BoxedBool.True,
      MapNoMatchTo = BoxedBool.False
    };

    public static BitwiseCheckToObjectConverter ToFalse = new BitwiseCheckToObjectConverter
    {
      MapMatchTo = BoxedBool.False,
      MapNoMatchTo = BoxedBool.True
    };

    public static BitwiseCheckToObjectConverter ToVisibleCollapsed = new BitwiseCheckToObjectConverter
    {
      MapMatchTo = Visibility.Visible,
      MapNoMatchTo = Visibility.Collapsed
    };

    public static BitwiseCheckToObjectConverter ToVisibleHidden = new BitwiseCheckToObjectConverter
    {
      MapMatchTo = Visibility.Visible,
      MapNoMatchTo = Visibility.Hidden
    };

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
        return DependencyProperty.UnsetValue;
      if (parameter == null)
        return DependencyProperty.UnsetValue;
      var type = value.GetType();
      if (!type.IsEnum)
        return DependencyProperty.UnsetValue;
      // The parameter must be a single defined member, by name or value. A comma-joined
      // combination of names is not defined and yields UnsetValue here.
      if (!Enum.IsDefined(type, parameter))
        return DependencyProperty.UnsetValue;
      return BitwiseCheck(value, parameter, type, MapMatchTo, MapNoMatchTo);
    }

    /// <summary>
    /// Requires all mask bits, not any of them. With A=1, B=2, C=4 and value 3: mask B gives
    /// 3&amp;2=2, which is a match. Mask 6 gives 3&amp;6=2≠6, which is no match. A zero mask always
    /// matches.
    /// </summary>
    public static object BitwiseCheck(object value, object parameter, Type type, object resultMatch, object resultNoMatch)
    {
      var parameterString = parameter as string;
      // A string parameter is parsed as member names of the value's enum type; any other parameter
      // is used as it is.
      var parameterValue = parameterString != null
        ? Enum.Parse(type, parameterString)
        : parameter;
      // Dispatches on the enum's underlying integer type so that the boxed enum and mask can be
      // unboxed to that type for the AND.
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.UInt64:
          var maskUInt64 = (ulong)parameterValue;
          var valueUInt64 = (ulong)value;
          if ((valueUInt64 & maskUInt64) != maskUInt64)
            return resultNoMatch;
          return resultMatch;
        case TypeCode.Int64:
          var maskInt64 = (long)parameterValue;
          var valueInt64 = (long)value;
          if ((valueInt64 & maskInt64) != maskInt64)
            return resultNoMatch;
          return resultMatch;
        case TypeCode.UInt32:
          var maskUInt32 = (uint)parameterValue;
          var valueUInt32 = (uint)value;
          if ((valueUInt32 & maskUInt32) != maskUInt32)
            return resultNoMatch;
          return resultMatch;
        case TypeCode.UInt16:
          var maskUInt16 = (ushort)parameterValue;
          var valueUInt16 = (ushort)value;
          if ((valueUInt16 & maskUInt16) != maskUInt16)
            return resultNoMatch;
          return resultMatch;
        case TypeCode.Int16:
          var maskInt16 = (short)parameterValue;
          var valueInt16 = (short)value;
          if ((valueInt16 & maskInt16) != maskInt16)
            return resultNoMatch;
          return resultMatch;
        case TypeCode.Byte:
          var maskByte = (byte)parameterValue;
          var valueByte = (byte)value;
          if ((valueByte & maskByte) != maskByte)
            return resultNoMatch;
          return resultMatch;
        case TypeCode.SByte:
          var maskSByte = (sbyte)parameterValue;
          var valueSByte = (sbyte)value;
          if ((valueSByte & maskSByte) != maskSByte)
            return resultNoMatch;
          return resultMatch;
        // Covers Int32-based enums, the default underlying type.
        default:
          var maskInt32 = (int)parameterValue;
          var valueInt32 = (int)value;
          if ((valueInt32 & maskInt32) != maskInt32)
            return resultNoMatch;
          return resultMatch;
      }
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }

  #endregion
}
