/*
 * Turns a GDI+ bitmap into a frozen WPF bitmap source for binding, in one direction only.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Jalvador.BaseLib;
using Windows.Native;

namespace Jalvador.SharedLibrary
{
	public class DrawingBitmapImageToBitmapSourceConverter : Singleton<DrawingBitmapImageToBitmapSourceConverter>, IValueConverter
	{
		public static BitmapSource GetBitmapSource(System.Drawing.Bitmap gdiBitmap)
		{
			if(gdiBitmap == null) return null;
			// GetHbitmap creates a new GDI handle that this method must release, so the finally
			// block deletes it even if the conversion throws.
			var ih = gdiBitmap.GetHbitmap();
			try
			{
				var image = Imaging.CreateBitmapSourceFromHBitmap(ih, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				// Freezing makes the image immutable, so it can be shared across threads.
				image.Freeze();
				return image;
			}
			finally
			{
				GDIWrapper.DeleteObject(ih);
			}
		}

		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is System.Drawing.Bitmap) return GetBitmapSource(value as System.Drawing.Bitmap);

			return null;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Binding.DoNothing leaves the source untouched when a back-conversion is requested.
			return Binding.DoNothing;
		}
	}
}
