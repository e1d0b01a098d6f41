// Stand-in for Paloma.TargaImage (a .tga reader; not served): only what JalvadorLib3D calls.
// Reads true-colour (24/32 bit) and grey-scale (8 bit) images, raw or run-length encoded.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Paloma
{
    public class TargaImage : IDisposable
    {
        private Bitmap _image;

        public TargaImage(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
                _image = Read(reader);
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

        private static Bitmap Read(BinaryReader reader)
        {
            int idLength = reader.ReadByte();
            int colorMapType = reader.ReadByte();
            int imageType = reader.ReadByte();
            reader.ReadBytes(5); // colour map specification
            reader.ReadInt16(); // x origin
            reader.ReadInt16(); // y origin
            int width = reader.ReadUInt16();
            int height = reader.ReadUInt16();
            int bits = reader.ReadByte();
            int descriptor = reader.ReadByte();
            bool rle = imageType == 10 || imageType == 11;
            bool grey = imageType == 3 || imageType == 11;
            if (colorMapType != 0 || !(imageType == 2 || imageType == 3 || imageType == 10 || imageType == 11) ||
                !(grey ? bits == 8 : (bits == 24 || bits == 32)))
                throw new NotSupportedException("Unsupported TGA format");
            reader.ReadBytes(idLength);

            int bpp = bits / 8;
            var pixels = new byte[width * height * bpp];
            int pos = 0;
            while (pos < pixels.Length)
            {
                if (!rle)
                {
                    reader.Read(pixels, 0, pixels.Length);
                    break;
                }
                int header = reader.ReadByte();
                int count = (header & 0x7f) + 1;
                if ((header & 0x80) != 0)
                {
                    var px = reader.ReadBytes(bpp);
                    for (int i = 0; i < count && pos < pixels.Length; i++, pos += bpp)
                        Buffer.BlockCopy(px, 0, pixels, pos, bpp);
                }
                else
                {
                    int n = Math.Min(count * bpp, pixels.Length - pos);
                    reader.Read(pixels, pos, n);
                    pos += n;
                }
            }

            bool topDown = (descriptor & 0x20) != 0;
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                int row = topDown ? y : height - 1 - y;
                for (int x = 0; x < width; x++)
                {
                    int i = (row * width + x) * bpp;
                    Color c = grey ? Color.FromArgb(pixels[i], pixels[i], pixels[i])
                        : Color.FromArgb(bpp == 4 ? pixels[i + 3] : 255, pixels[i + 2], pixels[i + 1], pixels[i]);
                    bmp.SetPixel(x, y, c);
                }
            }
            return bmp;
        }
    }
}
