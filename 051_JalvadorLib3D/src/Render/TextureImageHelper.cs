/*
 * Opens an image file as a Bitmap, using TargaImage for a .tga extension in any letter case and
 * System.Drawing.Bitmap for anything else. Image returns whichever one was created, and Dispose
 * releases it and clears the reference, so a second call does nothing.
 */
using System;
using System.Drawing;
using System.IO;
using Paloma;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// TIFF и TGA-aware загрузчик изображений. Инкапсцулирует в себе функционал обоих.
	/// </summary>
	internal class TextureImageHelper : IDisposable
	{
		private TargaImage _targaImage;
		private Bitmap _bitmap;

		public Bitmap Image
		{
			get
			{
				return _targaImage != null ? _targaImage.Image : _bitmap;
			}
		}

		public TextureImageHelper(string fnImage)
		{
			if(".tga".Equals(Path.GetExtension(fnImage), StringComparison.InvariantCultureIgnoreCase))
			{
				_targaImage = new TargaImage(fnImage);
			}
			else
			{
				_bitmap = new Bitmap(fnImage);
			}
		}

		public void Dispose()
		{
			if (_bitmap != null)
			{
				_bitmap.Dispose();
				_bitmap = null;
			}

			if (_targaImage != null)
			{
				_targaImage.Dispose();
				_targaImage = null;
			}
		}
	}
}
