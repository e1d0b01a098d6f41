using System;
using System.IO;
using System.Drawing;
using System.Diagnostics.Contracts;
using System.Drawing.Imaging;
using global::SharpDX;
using global::SharpDX.Direct3D11;
using global::SharpDX.DXGI;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// This class implements ITexture interface using Direct3D 11.1 standard.
    /// </summary>
    internal class RenderTexture11 : IRenderTexture
    {
        private RenderDevice11 _device;
        private Texture2D _texture;
        private Texture2DDescription _description;
        private ShaderResourceView _textureView;

        /// <summary>
        /// Get width of texture, 0 if texture has not been built.
        /// </summary>
        public int Width
        {
            get
            {
                if (null != _texture) return _description.Width;
                return 0;
            }
        }

        /// <summary>
        /// Get height of texture, 0 if texture has not been built.
        /// </summary>
        public int Height
        {
            get
            {
                if (null != _texture) return _description.Height;
                return 0;
            }
        }

        /// <summary>
        /// Test if texture has been loaded as SRGB texture.
        /// </summary>
        public bool IsSRGB { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is cube.
        /// </summary>
        public bool IsCube
        {
            get { return ((null != _texture) && (_description.ArraySize == 6)); }
        }

        public RenderTexture11(RenderDevice11 device)
        {
            _device = device;
        }

        /// <summary>
        /// Load texture from bitmap.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="sRGB"></param>
        public void Load(Bitmap bmp, bool sRGB, bool isCube)
        {
            // Loading into a texture that is already built does nothing, so Dispose must be called
            // first to reload.
            if (IsBuilt) return;

            IsSRGB = sRGB;

            int bitmapWidth = bmp.Width;
            int bitmapHeight = bmp.Height;
            // A cube picture is laid out as a 4 by 3 grid of faces; for example a 1024x768 bitmap
            // gives 256x256 faces.
            int isCubeWidthFactor = (isCube ? 4 : 1);
            int isCubeHeightFactor = (isCube ? 3 : 1);
            int texture_width = bitmapWidth / isCubeWidthFactor;
            int texture_height = bitmapHeight / isCubeHeightFactor;
            int arraySize = (isCube ? 6 : 1);

            // The bitmap is locked as 32-bit ARGB, whose byte order matches the B8G8R8A8 formats
            // chosen below.
            var bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bitmapWidth, bitmapHeight), ImageLockMode.ReadOnly,
                                       PixelFormat.Format32bppArgb);

            _description = new Texture2DDescription()
            {
                Width = texture_width,
                Height = texture_height,
                ArraySize = arraySize,
                MipLevels = 0,
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                Format = sRGB ? Format.B8G8R8A8_UNorm_SRgb : Format.B8G8R8A8_UNorm,
                Usage = ResourceUsage.Default,
                SampleDescription = new SampleDescription(1, 0),
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = (isCube ? ResourceOptionFlags.TextureCube : ResourceOptionFlags.None) |
                              ResourceOptionFlags.GenerateMipMaps
            };

            _texture = _device.CreateTexture(_description);

            for (int i = 0; i < arraySize; i++)
            {
                // Each face offset comes from the grid cell for face i, scaled by the face size in
                // pixels.
                int off_x = isCube ? (RenderDevice.cube_off_x[i] * texture_width) : 0;
                int off_y = isCube ? (RenderDevice.cube_off_y[i] * texture_height) : 0;

                _device.UpdateSubresource(
                    new DataBox(
                                bmpData.Scan0 + off_x * 4 + off_y * bmpData.Stride,
                                bmpData.Stride,
                                0),
                    _texture,
                    i * _texture.Description.MipLevels);
            }

            // The bits must stay locked until every face has been copied, since each DataBox
            // points into the locked memory.
            bmp.UnlockBits(bmpData);

            _textureView = _device.CreateResourceView(_texture);

            // The view must exist before mip generation, which works through it.
            _device.GenerateMips(_textureView);
        }

        /// <summary>
        /// Create dynamic texture (write only)
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="isCube"></param>
        public void CreateDynamic(int width, int height, bool isCube)
        {
            // A dynamic texture gets no RenderTarget binding and no mip chain, and is written only
            // by the CPU.
            this.Build(width, height, Format.B8G8R8A8_UNorm, ResourceUsage.Dynamic, BindFlags.ShaderResource,
                       CpuAccessFlags.Write, isCube ? ResourceOptionFlags.TextureCube : ResourceOptionFlags.None);
        }

        /// <summary>
        /// Build texture.
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="format"></param>
        /// <param name="usage"></param>
        /// <param name="flags"></param>
        /// <param name="cpuFlags"></param>
        /// <param name="optionFlags"></param>
        public void Build(int w, int h, Format format, ResourceUsage usage, BindFlags flags, CpuAccessFlags cpuFlags, ResourceOptionFlags optionFlags = ResourceOptionFlags.None)
        {
            if (IsBuilt) return;

            _description = new Texture2DDescription()
                               {
                                   Width = w, Height = h, ArraySize = ((optionFlags & ResourceOptionFlags.TextureCube) != 0) ? 6 : 1, MipLevels = 1, Format = format,
                                   Usage = usage, BindFlags = flags, CpuAccessFlags = cpuFlags, OptionFlags = optionFlags,
                                   SampleDescription = new SampleDescription(1,0)
                               };
            // IsBuilt needs both the texture and its view, so both are created together.
            _texture = _device.CreateTexture(_description);
            _textureView = _device.CreateResourceView(_texture);
        }

        /// <summary>
        /// Set texture data. Dynamic textures are mapped and written row by row,
        /// other textures are updated as a whole.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="stride"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="slice"></param>
        public void SetData(uint[] data, int start, int stride, int w, int h, int slice)
        {
            // Both SetData overloads require a built texture; the description is read from the
            // live texture.
            if (_texture.Description.Usage == ResourceUsage.Dynamic)
            {
                DataStream stream;
                // WriteDiscard throws away the previous contents, so the whole subresource must be
                // rewritten on each call.
                var box = _device.MapSubresource(_texture, slice, MapMode.WriteDiscard, global::SharpDX.Direct3D11.MapFlags.None, out stream);
                for (int i = 0; i < h; i++)
                {
                    // The mapped row pitch can be wider than w pixels, so each row is sought to
                    // separately instead of written in one run.
                    stream.Seek(i * box.RowPitch, SeekOrigin.Begin);
                    stream.WriteRange(data, start + i * stride, w);
                }
                stream.Close();
                stream.Dispose();
                _device.UnmapSubresource(_texture, slice);
            }
            else
            {
                // This path ignores start, stride, w and h and passes the whole array as the
                // subresource contents.
                _device.UpdateSubresource(data, _texture, slice);
            }

        }


        /// <summary>
        /// Set texture data. Dynamic textures are mapped and written row by row,
        /// other textures are updated as a whole.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start">optional offset to data</param>
        /// <param name="stride">data stride</param>
        /// <param name="w">width in pixels</param>
        /// <param name="h">height in rows</param>
        /// <param name="slice"></param>
        public void SetData(IntPtr data, int start, int stride, int w, int h, int slice)
        {
            if (_texture.Description.Usage == ResourceUsage.Dynamic)
            {
                DataStream stream;
                var box = _device.MapSubresource(_texture, slice, MapMode.WriteDiscard, global::SharpDX.Direct3D11.MapFlags.None, out stream);
                for (int i = 0; i < h; i++)
                {
                    stream.Seek(i * box.RowPitch, SeekOrigin.Begin);
                    // start and stride are in bytes here, and each row copies w pixels of 4 bytes.
                    stream.Write(data, start + i * stride, w * 4);
                }
                stream.Close();
                stream.Dispose();
                _device.UnmapSubresource(_texture, slice);
            }
            else
            {
                // For non-dynamic textures the pointer is taken as already offset; start is not
                // applied.
                _device.UpdateSubresource(new DataBox(data, stride, 0), _texture, slice);
            }
        }


        /// <summary>
        /// Get shader view
        /// </summary>
        public global::SharpDX.Direct3D11.ShaderResourceView View
        {
            get { return _textureView; }
        }

        /// <summary>
        /// True if texture has been built.
        /// </summary>
        public bool IsBuilt
        {
            get { return (null != _texture && null != _textureView); }
        }

        /// <summary>
        /// Dispose of buffer.  This will allow it to be recreated on next
        /// use (given new context).
        /// </summary>
        public void Dispose()
        {
            // The view is released before the texture it refers to.
            Utilities.Dispose(ref _textureView);
            Utilities.Dispose(ref _texture);
        }
    }
}
