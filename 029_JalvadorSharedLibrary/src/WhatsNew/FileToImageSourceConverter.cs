/*
 * Converts a file path into a BitmapImage for data binding, returning null for a null value or for
 * any load failure; converting back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
namespace Jalvador.SharedLibrary.WhatsNew
{
  public class FileToImageSourceConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        return null;
      }
      string filename = value.ToString();
      try
      {
        BitmapImage source = new BitmapImage();
        using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
          source.BeginInit();
          // OnLoad decodes the whole image during EndInit, so the stream can be closed right
          // afterwards and the file is not kept open.
          source.CacheOption = BitmapCacheOption.OnLoad;
          source.StreamSource = stream;
          source.EndInit();
        }
        return source;
      }
      catch
      {
        return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }

    public static readonly FileToImageSourceConverter Instance = new FileToImageSourceConverter();
  }
}
