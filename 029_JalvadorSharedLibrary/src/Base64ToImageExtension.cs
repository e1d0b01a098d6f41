/*
 * Converts base64 text into a WPF image for use in XAML markup, and its static helper goes the
 * other way, encoding a bitmap as PNG and returning its base64 text.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalvador.SharedLibrary
{
    [MarkupExtensionReturnType(typeof(ImageSource))]
    [ContentProperty("InputData")]
    public class Base64ToImageExtension : MarkupExtension
    {
        public string InputData { get; set; }

        public Base64ToImageExtension()
        {
        }

        public Base64ToImageExtension(string inputData)
        {
            InputData = inputData;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Convert.FromBase64String throws if InputData is null or not valid base64, so the
            // markup fails to load.
            using (var stream = new MemoryStream(Convert.FromBase64String(InputData)))
            {
                var BitmapImage = new BitmapImage();
                BitmapImage.BeginInit();
                BitmapImage.StreamSource = stream;
                // OnLoad makes EndInit read every pixel at once, so the image still works after
                // the using block disposes the stream.
                BitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                BitmapImage.EndInit();
                return BitmapImage;
            }
        }



        public static string ImageAsBase64(BitmapSource image)
        {
            using (var stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                // The source is wrapped as a single frame, so the output is a one-image PNG.
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
                stream.Position = 0;
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
