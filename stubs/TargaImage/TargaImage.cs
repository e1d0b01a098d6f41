// Stand-in for Paloma.TargaImage (a .tga reader; not served): only what JalvadorLib3D calls. The served Pfim
// decodes the file (raw or run-length encoded, grey-scale, colour-mapped, 16, 24 or 32 bit); this hands its
// pixels on as a Bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Paloma
{
    public class TargaImage : IDisposable
    {
        private Bitmap _image;

        public TargaImage(string fileName)
        {
            using (var image = Pfim.Pfim.FromFile(fileName))
                _image = ToBitmap(image);
        }

        public Bitmap Image => _image;

        public void Dispose()
        {
            if (_image != null)
            {
                _image.Dispose();
                _image = null;
            }
        }

        private static Bitmap ToBitmap(Pfim.IImage image)
        {
            int bpp = image.BitsPerPixel / 8;
            byte[] data = image.Data;
            int stride = image.Stride;
            // Pfim gives grey-scale as one byte a pixel: widen it to BGR, which a Bitmap can hold
            if (image.Format == Pfim.ImageFormat.Rgb8)
            {
                var bgr = new byte[image.Width * 3 * image.Height];
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        for (int c = 0; c < 3; c++)
                            bgr[(y * image.Width + x) * 3 + c] = data[y * stride + x];
                data = bgr;
                bpp = 3;
                stride = image.Width * 3;
            }
            var bitmap = new Bitmap(image.Width, image.Height, Format(image.Format));
            var bits = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            try
            {
                for (int y = 0; y < image.Height; y++)
                    Marshal.Copy(data, y * stride, bits.Scan0 + y * bits.Stride, image.Width * bpp);
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        private static PixelFormat Format(Pfim.ImageFormat format)
        {
            switch (format)
            {
                case Pfim.ImageFormat.Rgb8:
                case Pfim.ImageFormat.Rgb24: return PixelFormat.Format24bppRgb;
                case Pfim.ImageFormat.Rgba32: return PixelFormat.Format32bppArgb;
                case Pfim.ImageFormat.R5g5b5: return PixelFormat.Format16bppRgb555;
                case Pfim.ImageFormat.R5g6b5: return PixelFormat.Format16bppRgb565;
                case Pfim.ImageFormat.R5g5b5a1: return PixelFormat.Format16bppArgb1555;
                default: throw new NotSupportedException("Unsupported TGA format " + format);
            }
        }
    }
}
