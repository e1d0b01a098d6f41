/*
 * Wraps a Direct3D 9 texture that is either loaded from an image file or bitmap, or created empty
 * (for example as a dynamic texture) and then written with SetData. Bitmap loading copies the
 * pixels as 32-bit ARGB into a system-memory staging texture, uploads that to a default-pool
 * texture and generates the mipmaps. Every build path does nothing once a texture exists. Dispose
 * frees the texture and resets the size, after which it can be built again.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
	internal class RenderTexture9 : IRenderTexture
	{
		RenderDevice9 _device;
		SharpDX.Direct3D9.Texture _texture;

		public SharpDX.Direct3D9.Texture Texture { get { return _texture; } }

		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool IsSRGB { get; private set; }

		public RenderTexture9( RenderDevice9 device )
		{
			_device = device;
		}

		public void Load( string fileName, bool sRGB )
		{
			// A built texture ignores further loads; a missing file throws, with the file name
			// appended to the message.
			if( IsBuilt ) return;
			if( !System.IO.File.Exists( fileName ) )
				throw new ApplicationException( Localizable.StrMissingFile + fileName );
			// The helper is disposed as soon as the bitmap has been copied.
			using( TextureImageHelper tih = new TextureImageHelper( fileName ) )
			{
				Load( tih.Image, sRGB );
			}
		}

		public void Load( System.Drawing.Bitmap bmp, bool sRGB )
		{
			if( IsBuilt ) return;
			// The flag is only recorded here.
			IsSRGB = sRGB;
			int width = bmp.Width;
			int height = bmp.Height;
			// The whole bitmap is locked as 32-bit ARGB, the same byte layout as A8R8G8B8.
			var bd = bmp.LockBits( new System.Drawing.Rectangle( 0, 0, width, height ), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
			// One level in system memory, used only as a staging copy for the upload.
			Texture systemTexture = _device.CreateTexture( width, height, 1, 0, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.SystemMemory );
			// A start of 0 locks the staging texture from its top-left corner, and the bitmap
			// stride steps through the source rows.
			SetData( systemTexture, bd.Scan0, 0, bd.Stride, width, height );
			bmp.UnlockBits( bd );

			// Level count 0 with AutoGenerateMipMap asks for a full mip chain, which is filled by
			// GenerateMipSubLevels after the upload.
			_texture = _device.CreateTexture( width, height, 0, Usage.AutoGenerateMipMap, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Default );
			_device.UpdateTexture( systemTexture, _texture );
			_texture.GenerateMipSubLevels();
			// The staging texture is no longer needed once UpdateTexture has copied it.
			systemTexture.Dispose();
			Width = width;
			Height = height;
		}

		/// <summary>
		/// A single-level dynamic texture, meant to be filled later through SetData.
		/// </summary>
		public void CreateDynamic( int width, int height )
		{
			Build( width, height, 1, SharpDX.Direct3D9.Format.A8R8G8B8, Usage.Dynamic, SharpDX.Direct3D9.Pool.Default );
		}

		public void Build( int w, int h, int levels, SharpDX.Direct3D9.Format format, SharpDX.Direct3D9.Usage usage, SharpDX.Direct3D9.Pool pool )
		{
			if( IsBuilt ) return;
			_texture = _device.CreateTexture( w, h, levels, usage, format, pool );
			Width = w;
			Height = h;
		}

		public void SetData( uint[] data, int start, int stride, int w, int h )
		{
			SetData( _texture, data, start, stride, w, h );
		}

		static private void SetData( Texture texture, uint[] data, int start, int stride, int w, int h )
		{
			DataStream s;
			// The start offset is turned into a locked region: x = start % stride and y = start /
			// stride. For example, start 130 with w = 64 and stride 64 locks from (2,2).
			DataRectangle r = texture.LockRectangle( 0, new Rectangle( start % stride, start / stride, w, h ), LockFlags.None, out s );
			for( int i = 0; i < h; ++i )
			{
				// Each destination row starts at a multiple of the locked pitch, which may be
				// larger than w elements, and source row i begins at start + i * stride.
				s.Seek( i * r.Pitch, System.IO.SeekOrigin.Begin );
				s.WriteRange( data, start + i * stride, w );
			}
			s.Close();
			s.Dispose();
			texture.UnlockRectangle( 0 );
		}

		public void SetData( IntPtr data, int start, int stride, int w, int h )
		{
			SetData( _texture, data, start, stride, w, h );
		}

		static private void SetData( Texture texture, IntPtr data, int start, int stride, int w, int h )
		{
			DataStream s;
			// Here start and stride count bytes, so x is divided by 4 bytes per pixel; e.g. stride
			// 256 and start 264 lock from x = 8 / 4 = 2, y = 1.
			DataRectangle r = texture.LockRectangle( 0, new Rectangle( start % stride / 4, start / stride, w, h ), LockFlags.None, out s );
			for( int i = 0; i < h; ++i )
			{
				s.Seek( i * r.Pitch, System.IO.SeekOrigin.Begin );
				// Each row copies w * 4 bytes, one 32-bit pixel per column.
				s.Write( data, start + i * stride, w * 4 );
			}
			s.Close();
			s.Dispose();
			texture.UnlockRectangle( 0 );
		}

		public bool IsBuilt { get { return _texture != null; } }

		public void Dispose()
		{
			if( _texture != null )
			{
				_texture.Dispose();
				_texture = null;
			}
			// The size is reset even when no texture was built.
			Width = Height = 0;
		}
	}
}
