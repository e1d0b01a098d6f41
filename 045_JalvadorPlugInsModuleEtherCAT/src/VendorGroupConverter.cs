/*
 * WPF value converter, shared through its Singleton base, that maps a profile to its vendor object
 * for grouping or display. Unusable input returns UnsetValue so the binding falls back, and
 * ConvertBack leaves the source unchanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Converts a source value to a vendor object. 
    /// </summary>
    public class VendorGroupConverter : Singleton<VendorGroupConverter>, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-profile values become null here and are treated like a profile without a Vid.
            EC_EXTENDContentModel.Profile profile = value as EC_EXTENDContentModel.Profile;
            if (profile == null || profile.Vid == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // A vendor already attached to the profile takes precedence over searching the model.
            if (profile.Vendor != null)
            {
                return profile.Vendor;
            }

            // Otherwise the first known vendor in the model with the same Vid is used.
            var foundVendor = profile.Model.KnownVendors.FirstOrDefault(kv => kv.Vid == profile.Vid.Value);
            if (foundVendor != null)
            {
                return foundVendor;
            }
            return DependencyProperty.UnsetValue;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
