/*
 * Multi-binding converter that yields true only when values[0] is an IController, values[1] is a
 * ConnectionState at or above ConnDirect, and the converter parameter names a feature the
 * controller reports through SupportsFeature. Each failed check returns false, so bound elements
 * default to off.
 */
using System;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Ensures that the Controller parameter, if supplied, is connected and has the given firmware feature
    /// </summary>
    /// <remarks>
    /// Expected Values: IController:Controller, State: ConnectionState, Feature:string
    /// </remarks>
    public class FirmwareFeatureSupportToBooleanConverter : Singleton<FirmwareFeatureSupportToBooleanConverter>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return BoxedBool.False;
            }
            IController contr = values[0] as IController;
            if (contr == null)
            {
                return BoxedBool.False;
            }
            // Casting to the nullable enum gives null for a missing or differently typed value
            // instead of throwing.
            ConnectionState? state = values[1] as ConnectionState?;
            if (!state.HasValue)
            {
                return BoxedBool.False;
            }
            // Relies on the enum's numeric order: any state below ConnDirect counts as not
            // connected.
            if (state.Value < ConnectionState.ConnDirect)
            {
                return BoxedBool.False;
            }

            // The feature name comes from ConverterParameter, not from the bindings; a missing or
            // empty parameter means false.
            string featureName = parameter != null ? parameter.ToString() : string.Empty;
            if (string.IsNullOrEmpty(featureName))
            {
                return BoxedBool.False;
            }

            if (!contr.SupportsFeature(featureName))
            {
                return BoxedBool.False;
            }
            return BoxedBool.True;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Leaves the source unchanged on write-back.
            return new object[] { Binding.DoNothing };
        }
    }
}
