/*
 * Turns a string, or any value whose ToString gives a URI, into a new Image control that shows a
 * BitmapImage of that relative or absolute URI, with layout rounding and pixel snapping on. Null
 * or empty input leaves the target unchanged through Binding.DoNothing, and converting back does
 * the same.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    [ValueConversion(typeof(string), typeof(Image))]
    public class UriToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }
            string uri = value.ToString();
            if (string.IsNullOrEmpty(uri))
            {
                return Binding.DoNothing;
            }

            BitmapImage bmp = new BitmapImage(new Uri(uri, UriKind.RelativeOrAbsolute));

            // Each call creates a separate Image element.
            Image image = new Image
            {
                Source = bmp,
                UseLayoutRounding = true,
                SnapsToDevicePixels = true
            };
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
