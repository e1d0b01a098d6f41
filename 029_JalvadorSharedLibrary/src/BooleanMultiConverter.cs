/*
 * Reduces the values of a WPF multi-binding to one boolean with AND or OR, then maps the result to
 * any chosen object, so the same logic can drive a Visibility, a bool or its inverse. The static
 * instances are ready-made pairs of operation and mapping for use from XAML. They are shared
 * objects, so changing a property on one changes it for every binding that uses it. Values that
 * are not bool are skipped, and a list without any bool yields DependencyProperty.UnsetValue
 * instead of either mapped value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
  public class BooleanMultiConverter : IMultiValueConverter
  {
    /// <summary>
    /// Convert only tests for the LogicalAND bit, so any value without that bit is combined as OR,
    /// and a value with both bits set is combined as AND.
    /// </summary>
    public enum BooleanOperation
    {
      LogicalOR  = 1<<0,
      LogicalAND = 1<<1,
    }
    public static BooleanMultiConverter MultiBoolean2VisibleCollapsedConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Collapsed };

    public static BooleanMultiConverter MultiBooleanOR2VisibleCollapsedConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Collapsed, OperationMode = BooleanOperation.LogicalOR };

    public static BooleanMultiConverter MultiBoolean2CollapsedVisibleConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Collapsed, MapFalseTo = Visibility.Visible };

    public static BooleanMultiConverter MultiBooleanOR2CollapsedVisibleConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Collapsed, MapFalseTo = Visibility.Visible, OperationMode = BooleanOperation.LogicalOR };

    public static BooleanMultiConverter MultiBoolean2VisibleHiddenConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Hidden };

    public static BooleanMultiConverter MultiBooleanOR2VisibleHiddenConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Hidden, OperationMode = BooleanOperation.LogicalOR };

    public static BooleanMultiConverter MultiBoolean2HiddenVisibleConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Hidden, MapFalseTo = Visibility.Visible };

    public static BooleanMultiConverter MultiBooleanOR2HiddenVisibleConverter
      = new BooleanMultiConverter { MapTrueTo = Visibility.Hidden, MapFalseTo = Visibility.Visible, OperationMode = BooleanOperation.LogicalOR };

    public static BooleanMultiConverter ANDConverter
      = new BooleanMultiConverter { };

    public static BooleanMultiConverter ORConverter
      = new BooleanMultiConverter { OperationMode = BooleanOperation.LogicalOR };

    public static BooleanMultiConverter NANDConverter
      = new BooleanMultiConverter { MapTrueTo = BoxedBool.False, MapFalseTo = BoxedBool.True };

    public static BooleanMultiConverter NORConverter
      = new BooleanMultiConverter { OperationMode = BooleanOperation.LogicalOR, MapTrueTo = BoxedBool.False, MapFalseTo = BoxedBool.True };

    /// <summary>
    /// AND is the default, so instances created without setting OperationMode, such as ANDConverter
    /// and the NAND one, combine with AND.
    /// </summary>
    BooleanOperation _operationMode = BooleanOperation.LogicalAND;

    public BooleanOperation OperationMode
    {
      get { return _operationMode; }
      set { _operationMode = value; }
    }

    public object MapTrueTo { get; set; }
    public object MapFalseTo { get; set; }

    public BooleanMultiConverter()
    {
      MapTrueTo = BoxedBool.True;
      MapFalseTo = BoxedBool.False;
    }

    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // The seed is the neutral value of the operation: true for AND, false for OR. For example,
      // AND over [true, "x", false] goes true & true = true, skips "x", then true & false = false,
      // so MapFalseTo is returned.
      bool retBool = OperationMode == BooleanOperation.LogicalAND;
      bool wasSet = false;
      foreach (object o in values)
      {
        bool? b = o as bool?;
        if (b.HasValue)
        {
          wasSet = true;
          if (OperationMode.HasFlag(BooleanOperation.LogicalAND))
            retBool &= b.Value;
          else
          {
            retBool |= b.Value;
            // OR can stop at the first true because later values cannot change the result; AND
            // always reads every value.
            if (retBool)
              break;
          }
        }
      }
      if (wasSet)
      {
        if (retBool)
          return MapTrueTo;
        else
          return MapFalseTo;
      }

      // Reached for an empty array or one holding no bool at all, so the target gets its fallback
      // or default value rather than MapFalseTo.
      return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }

    #endregion
  }
}
