using System;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive
{
    /// <summary>
    /// This image converter to toggle a image on and off so that it can be used for toggle button
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    [ValueConversion(typeof(object), typeof(string))]
    public class ButtonToggleImageConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null for anything but a bool, or when the parameter is not exactly two image
            // names, so the binding falls back to its null value and shows no image.
            if (value is bool)
            {
                string paraString = parameter as string;
                if (!string.IsNullOrWhiteSpace(paraString))
                {
                    // The parameter is written "onImage;offImage". Both are file names under the
                    // assembly's Images folder, e.g. "Run.png;Stop.png" selects Run.png for true.
                    string[] strs = paraString.Split(';');

                    // One name, or three or more, does not match the expected pair and yields no
                    // image.
                    if (strs != null && strs.Length == 2)
                    {
                        string imagePathOn = strs[0];
                        // Both pack URIs are built before the bool is checked, so a bad file name
                        // in either half makes the Uri constructor throw, whichever state is
                        // shown.
                        string imagePathOnFull = string.Format("pack://application:,,,/Jalvador.PlugIns.ComboDrive;component/Images/{0}",imagePathOn);

                        string imagePathOff = strs[1];
                        string imagePathOffFull = string.Format("pack://application:,,,/Jalvador.PlugIns.ComboDrive;component/Images/{0}", imagePathOff);

                        if (((bool)value) == true)
                        {
                            // A new BitmapIcon is created on every conversion, so a toggle reloads
                            // its image each time the bound value changes.
                            BitmapIcon imge = new BitmapIcon();

                            imge.UriSource = new Uri(imagePathOnFull);
                            return imge.WPFBitmap;
                        }
                        else
                        {
                            BitmapIcon imge = new BitmapIcon();

                            imge.UriSource = new Uri(imagePathOffFull);
                            return imge.WPFBitmap;
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported. Nothing is written back to the source.
            return null;
        }
    }
}
