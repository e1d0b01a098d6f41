/*
 * Extension overloads that fill an IRenderTexture from a file path or a WPF ImageSource. Both
 * return at once if the texture is already built.
 */
using System;
using Jalvador.SharedLibrary.Properties;
using System.Windows.Media;

namespace Jalvador.Lib3D.Render
{
    public static class RenderTextureExtensions
    {
        public static void Load(this IRenderTexture This, string fileName, bool sRGB, bool isCube = false)
        {
            if (This.IsBuilt) return;

            // Checking for the file first gives a localized missing-file message that names the
            // path.
            if (!System.IO.File.Exists(fileName))
                throw new ApplicationException(Localizable.StrMissingFile_ + fileName);

            // The helper is disposed only after the texture's Load returns, so its image only has
            // to stay valid during that call.
            using (var loader = new TextureImageHelper(fileName))
            {
                This.Load(loader.Image, sRGB, isCube);
            }
        }

        public static void Load(this IRenderTexture This, ImageSource image, bool sRGB, bool isCube = false)
        {
            if (This.IsBuilt) return;
            var bmp = TextureImageHelper.ConvertToBitmap(image);
            This.Load(bmp, sRGB, isCube);
        }
    }
}
