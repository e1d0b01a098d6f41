using System;
using System.Drawing;
using System.IO;
using Jalvador.Lib3D.Render;
using Xunit;

namespace JalvadorLib3D.Tests
{
    /// <summary>A texture loaded from a .tga file, as the renderers load theirs: the pixels the file holds.</summary>
    public class TextureTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lib3d-tga-" + Guid.NewGuid().ToString("N"));

        public TextureTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // keeps the pixels the texture is given
        private sealed class Texture : IRenderTexture
        {
            public Color[,] Pixels;
            public bool IsBuilt => false;
            public bool IsSRGB => false;
            public bool IsCube => false;
            public int Width => Pixels.GetLength(0);
            public int Height => Pixels.GetLength(1);

            public void Load(Bitmap bitmap, bool sRGB, bool isCube = false)
            {
                Pixels = new Color[bitmap.Width, bitmap.Height];
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        Pixels[x, y] = bitmap.GetPixel(x, y);
            }

            public void CreateDynamic(int width, int height, bool isCube = false) { }
            public void SetData(uint[] data, int start, int stride, int width, int height, int slice = 0) { }
            public void SetData(IntPtr data, int start, int stride, int width, int height, int slice = 0) { }
            public void Dispose() { }
        }

        private Texture Load(byte type, byte[] pixels)
        {
            // 2 x 2, 24 bit, rows bottom-up (descriptor 0)
            var header = new byte[] { 0, 0, type, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 2, 0, 24, 0 };
            var path = Path.Combine(_dir, "t.tga");
            using (var file = File.Create(path))
            {
                file.Write(header, 0, header.Length);
                file.Write(pixels, 0, pixels.Length);
            }
            var texture = new Texture();
            texture.Load(path, false);
            return texture;
        }

        [Fact]
        public void RawTrueColourTgaGivesItsPixels()
        {
            // bottom row blue, red; top row green, white (BGR)
            var t = Load(2, new byte[] { 255, 0, 0, 0, 0, 255, 0, 255, 0, 255, 255, 255 });
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), t.Pixels[0, 0].ToArgb());
            Assert.Equal(Color.White.ToArgb(), t.Pixels[1, 0].ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), t.Pixels[0, 1].ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), t.Pixels[1, 1].ToArgb());
        }
    }
}
