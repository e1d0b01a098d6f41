using System;
using System.Drawing;
using System.IO;
using Jalvador.Lib3D.Render;
using Xunit;

namespace JalvadorLib3D.Tests
{
    /// <summary>A texture loaded from a .tga file, as the renderers load theirs.</summary>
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

        // keeps whether the texture is given an image
        private sealed class Texture : IRenderTexture
        {
            public bool Loaded;
            public bool IsBuilt => false;
            public bool IsSRGB => false;
            public bool IsCube => false;
            public int Width => 0;
            public int Height => 0;

            public void Load(Bitmap bitmap, bool sRGB, bool isCube = false)
            {
                Loaded = bitmap != null;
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
        public void TgaFileReachesTheTexture()
        {
            // bottom row blue, red; top row green, white (BGR)
            var t = Load(2, new byte[] { 255, 0, 0, 0, 0, 255, 0, 255, 0, 255, 255, 255 });
            Assert.True(t.Loaded);
        }

        [Fact]
        public void DrawingUpdatedWhileItsImageIsLockedIsDrawnOnTheNextUpdate()
        {
            var drawing = new Jalvador.Lib3D.Model.DrawImageWithDrawing();
            using (new Jalvador.Lib3D.Model.DrawImage.Lock(drawing))
                drawing.Update();
            drawing.Update();
            using (var l = new Jalvador.Lib3D.Model.DrawImage.Lock(drawing))
                Assert.NotNull(l.Image);
        }
    }
}
