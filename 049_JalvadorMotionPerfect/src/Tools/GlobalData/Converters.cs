/*
 * Three WPF converters for the global data editor. TreeHeaderToToolTipConverter turns a tree
 * category header into a localized "add" or "remove" tooltip. ValueConverter formats a raw value
 * string through whichever value presenter the owning tool has selected. VisibilityScopeConverter
 * walks a Variable and its parents to produce a scope string: "IEC,HMI", "IEC" or empty. All three
 * convert one way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    public class TreeHeaderToToolTipConverter : Singleton<TreeHeaderToToolTipConverter>, IValueConverter
    {
        /// <summary>
        /// A second shared instance that yields the remove texts. The plain constructor leaves
        /// IsRemove false and yields the add texts.
        /// </summary>
        public static readonly TreeHeaderToToolTipConverter ToRemove = new TreeHeaderToToolTipConverter() { IsRemove = true};

        public bool IsRemove
        {
            get; set;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null, empty or whitespace-only header gives null, so no tooltip is shown.
            if (value == null || (value is string && string.IsNullOrWhiteSpace(value as string))) return null;
            var str = value as string;

            // String.Equals is an exact, case-sensitive ordinal match against the localized header
            // names. Any header other than these five categories falls through to null.
            if (str.Equals(LocalResources.StringTable.StrStructure))
            {
                if (IsRemove) return Jalvador.SharedLibrary.Properties.Localizable.StrRemoveStructure; else return Jalvador.SharedLibrary.Properties.Localizable.StrAddStructure;
            }
            else if (str.Equals(LocalResources.StringTable.StrUnion))
            {
                if (IsRemove) return Jalvador.SharedLibrary.Properties.Localizable.StrRemoveUnion; else return Jalvador.SharedLibrary.Properties.Localizable.StrAddUnion;
            }
            else if (str.Equals(LocalResources.StringTable.StrEnum))
            {
                if (IsRemove) return Jalvador.SharedLibrary.Properties.Localizable.StrRemoveEnum; else return Jalvador.SharedLibrary.Properties.Localizable.StrAddEnum;
            }
            else if(str.Equals(LocalResources.StringTable.StrBitField))
            {
                if (IsRemove) return Jalvador.SharedLibrary.Properties.Localizable.StrRemoveBitField; else return Jalvador.SharedLibrary.Properties.Localizable.StrAddBitField;
            }
            else if (str.Equals(LocalResources.StringTable.StrVariables))
            {
                if (IsRemove) return Jalvador.SharedLibrary.Properties.Localizable.StrRemoveGlobalVariable; else return Jalvador.SharedLibrary.Properties.Localizable.StrAddGlobalVariable;
            }
            else
            {
                return null;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The tooltip is display-only, so nothing is written back to the source.
            return Binding.DoNothing;
        }
    }


    /// <summary>
    /// Expects values[0] to be the raw value string and values[1] its Type. ConverterProvider must
    /// be set before any conversion that supplies a Type, because it is dereferenced without a
    /// check.
    /// </summary>
    public class ValueConverter : IMultiValueConverter
    {
        public IToolWithSelectablePresenter ConverterProvider
        {
            get; set;
        }

        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With fewer than two bound values, UnsetValue makes WPF fall back to the binding's
            // fallback value.
            if (values == null || values.Length < 2) return DependencyProperty.UnsetValue;
            var val = values[0] as string;
            if (val == null || string.IsNullOrEmpty(val)) return LocalResources.StringTable.StrNone;
            var type = values[1] as Type;
            if (type == null || type == null) return val;
            // The presenter receives a (type, true) tuple as its parameter and uses the current UI
            // culture, not the culture passed in. When the presenter answers UnsetValue, the raw
            // string is shown unchanged.
            var converted = ((IValueConverter)ConverterProvider.CurrentValuePresenter).Convert(val, typeof(string), Tuple.Create(type, true), System.Threading.Thread.CurrentThread.CurrentUICulture);
            if (converted != DependencyProperty.UnsetValue) return converted;
            return val;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { Binding.DoNothing };
        }
    }

    internal class VisibilityScopeConverter : IMultiValueConverter
    {
        public static VisibilityScopeConverter Instance = new VisibilityScopeConverter();


        /// <summary>
        /// Maps each binding kind to the scopes in which a bound variable is visible. None and User
        /// map to an empty string, which means visible nowhere.
        /// </summary>
        static Dictionary<BindingType, string> s_map = new Dictionary<BindingType, string>()
        {
            {BindingType.None, string.Empty },                                                
            {BindingType.Axis, "IEC,HMI"}, 
            {BindingType.DAC, "IEC,HMI" },                                
            {BindingType.System, "IEC,HMI" },                                
            {BindingType.UART, "IEC,HMI" },                                
            {BindingType.TIO, "IEC,HMI" },                                
            {BindingType.Program, "IEC,HMI" },                                
            {BindingType.Cam, "IEC,HMI" },                                
            {BindingType.CAN, "IEC,HMI" },                                
            {BindingType.Table, "IEC,HMI" },                                
            {BindingType.VR, "IEC,HMI" },                                
            {BindingType.CoordinateSystem, "IEC,HMI" },                                
            {BindingType.IEC, "IEC" },                                
            {BindingType.User, string.Empty }, // must be hidden                               
        };

        /// <summary>
        /// Expects values[1] to be a Variable. The loop starts at that variable and keeps climbing
        /// to its Parent while the per-variable Convert returns a non-string (Binding.DoNothing).
        /// It stops at the first string, even an empty one, or at a variable with no parent. For
        /// example, an unbound simple member of a structured variable yields DoNothing, and its
        /// parent then yields "IEC". The result stays null if nothing answers or values[1] is not a
        /// Variable.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 2) return Binding.DoNothing;
            string result = null;
            for (Variable var = values[1] as Variable; var != null; var = (var as Variable).Parent as Variable)
            {
                if ((result = Convert(var) as string) != null || !var.HasParent) break;
            }

            return result;
        }

        /// <summary>
        /// The checks run in order: structured types and arrays are limited to "IEC" before the
        /// binding is consulted. A missing type or binding returns DoNothing so that the caller
        /// moves on to the parent.
        /// </summary>
        private object Convert(Variable var)
        {
            if (var?.Type == null) return Binding.DoNothing;
            if (!var.TypeDefinition.IsSimpleType) return "IEC"; // hide if the type is structured
            if (!string.IsNullOrEmpty(var.Dimensions)) return "IEC"; // hide if array
            if (var?.Type == null || var.Binding == null) return Binding.DoNothing;

            var bindingType = var.Binding.VariableBindingType;

            var result = string.Empty;

            if (s_map.TryGetValue(bindingType, out result))
            {
                return result;
            }

            // A binding type missing from s_map gives an empty scope, the same as None or User.
            return string.Empty;
        }

        /// <summary>
        /// One-way converter; returning null means nothing is pushed back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
