/*
 * Texture resource loaded from a file or a bitmap with an sRGB choice, or created dynamic at a
 * given size and then filled from a uint array or a raw pointer.
 */
using System;

namespace Jalvador.Lib3D.Render
{
    public interface IRenderTexture : IDeviceResource
    {
        bool IsSRGB { get; }
        int Width { get; }
        int Height { get; }

        void Load(string fileName, bool sRGB);

        void Load(System.Drawing.Bitmap bitmap, bool sRGB);

        void CreateDynamic(int width, int height);

        void SetData(uint[] data, int start, int stride, int width, int height);

        void SetData(IntPtr data, int start, int stride, int width, int height);
    }
}
