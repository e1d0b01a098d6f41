/*
 * Loads images as System.Drawing bitmaps. An instance opens a file with a Targa reader when the
 * extension is .tga, compared case-insensitively, and as a GDI+ bitmap otherwise; it exposes
 * whichever was loaded, and disposing releases it. The static ConvertToBitmap turns a WPF
 * ImageSource into a GDI+ bitmap by one of three paths. It reloads a resource URI, re-encodes a
 * bitmap source as PNG, or renders any other image into a bitmap first.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalvador.Themes;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Math = System.Math;
using System.IO;
using System.Windows;

namespace Jalvador.Lib3D.Render
{
	internal class TextureImageHelper : IDisposable
	{
		private Paloma.TargaImage	_targaImage;
		private System.Drawing.Bitmap _bitmap;

        public System.Drawing.Bitmap Image
		{
			get
            {
                // The constructor sets exactly one of the two fields; after Dispose both are null
                // and this returns null.
                if (_targaImage != null)
                {
                    return this._targaImage.Image;
                }
                return this._bitmap;
            }
		}
	
		public TextureImageHelper(string fnImage)
		{
            if (string.Equals(System.IO.Path.GetExtension(fnImage), ".tga", StringComparison.InvariantCultureIgnoreCase))
            {
                this._targaImage = new Paloma.TargaImage(fnImage);
            }
            else
            {
                this._bitmap = new System.Drawing.Bitmap(fnImage);
            }
		}

        public void Dispose()
        {
            if (_bitmap != null)
            {
                this._bitmap.Dispose();
                this._bitmap = null;
            }

            if (_targaImage != null)
            {
                this._targaImage.Dispose();
                this._targaImage = null;
            }
        }
		
		#region Private static functions

		// http://mobile.codeproject.com/cs/media/ImageAndBitmap.asp
		public static System.Drawing.Bitmap ConvertToBitmap(ImageSource img)
		{
            BitmapImage bmpi = img as BitmapImage;
            // Relative URIs and pack URIs name application resources, which GetResourceStream
            // opens.
            if (bmpi != null && bmpi.UriSource != null && (!bmpi.UriSource.IsAbsoluteUri || bmpi.UriSource.Scheme == "pack"))
            {
                // A BitmapImage with a resource URI is reloaded from that URI as an application resource rather
                // than from decoded pixels.
                var sir = System.Windows.Application.GetResourceStream(bmpi.UriSource);
                //and then load the image
                System.Drawing.Bitmap bm;
                using (Stream frameworkResource = sir.Stream)
                using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(frameworkResource))
                {
                    // The decoded image is copied, because the copy does not need the stream,
                    // which is closed afterwards.
                    bm = new System.Drawing.Bitmap(decoded);
                }
                return bm;
            }

            BitmapSource bmps = img as BitmapSource;
            if(bmps != null)
                using (MemoryStream ms = new MemoryStream())
                {
                    // Any other bitmap source makes a round trip through PNG in memory, which
                    // keeps transparency. It is then decoded and copied in the same way as the
                    // resource image.
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    
                    encoder.Frames.Add(BitmapFrame.Create((BitmapSource)bmps));

                    encoder.Save(ms);
                    using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(ms))
                        return new System.Drawing.Bitmap(decoded);
                }
			
			// http://stackoverflow.com/questions/3734150/how-to-convert-an-imagesource-to-system-drawing-image/5692067#5692067
            // Only svg is vector image
            Size renderSize = IconSet.GetRenderSize(img);
            // If IconSet reports an empty size, the image's own width and height are used instead.
            if (renderSize.IsEmpty)
            {
                renderSize = new Size(img.Width, img.Height);
            }

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            drawingContext.DrawImage(img, new Rect(new Point(0, 0), renderSize));
            drawingContext.Close();

            // Renders at 96 DPI with premultiplied BGRA and rounds each side up, so a 15.2 by 10
            // image becomes a 16 by 10 bitmap.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(renderSize.Width), (int)Math.Ceiling(renderSize.Height), 96, 96, PixelFormats.Pbgra32);
			
            bitmap.Render(drawingVisual);

            using (MemoryStream ms = new MemoryStream())
			{
                PngBitmapEncoder encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                encoder.Save(ms);
                using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(ms))
                    return new System.Drawing.Bitmap(decoded);
            }
		}

		#endregion // Private static functions
	}
}
