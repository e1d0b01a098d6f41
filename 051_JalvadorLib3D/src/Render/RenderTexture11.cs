using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using JalvadorBaseLib;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace Jalvador.Lib3D.Render {
    /// <summary>
    /// RenderDevice/platform-specific implementation of IRenderTexture.
    /// </summary>
    internal class RenderTexture11 : IRenderTexture {
        private RenderDevice11 _device;
        private Texture2D _texture;
        private ShaderResourceView _textureView;

        public int Width {
            get {
                if (_texture != null)
                    return _texture.Description.Width;
                return 0;
            }
        }
        public int Height {
            get {
                if (_texture != null)
                    return _texture.Description.Height;
                return 0;
            }
        }

        /// <summary>
        /// Whether or not this texture was loaded as an sRGB texture.
        /// </summary>
        public bool IsSRGB { get; private set; }

        public RenderTexture11(RenderDevice11 device) {
            _device = device;
        }

        /// <summary>
        /// Loads this texture from a disk file in a recognized format.
        /// </summary>
        /// <param name="sRGB">True to treat the texture as sRGB instead of linear RGB.</param>
        public void Load(string fileName, bool sRGB) {
            // A texture that is already built is never reloaded, even from another file or with a
            // different sRGB setting.
            if (IsBuilt)
                return;

            // The missing file is reported here rather than left to the image loader, so the
            // message includes the file name.
            if (!File.Exists(fileName))
                throw new ApplicationException(Properties.Localizable.StrMissingFile + fileName);
            
            using (TextureImageHelper image = new TextureImageHelper(fileName)) {
                Load(image.Image, sRGB);
            }
        }

        /// <summary>
        /// Loads texture data from a live bitmap object already in working memory.
        /// </summary>
        /// <param name="sRGB">True to treat the texture as sRGB instead of linear RGB.</param>
        public void Load(Bitmap bmp, bool sRGB) {
            if (IsBuilt)
                return;

            // The sRGB choice only selects between the _SRgb and plain B8G8R8A8 formats; the pixel
            // bytes are uploaded unchanged.
            IsSRGB = sRGB;

            // Lock it so we can access it properly. The byte order is BGRA.
            BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            // Create
            _texture = _device.CreateTexture(new Texture2DDescription() {
                Width = bmp.Width,
                Height = bmp.Height,
                ArraySize = 1,
                MipLevels = 0,
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                Format = sRGB ? Format.B8G8R8A8_UNorm_SRgb : Format.B8G8R8A8_UNorm,
                Usage = ResourceUsage.Default,
                SampleDescription = new SampleDescription(1, 0),
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.GenerateMipMaps,
                });

            // Only mip level 0 is uploaded from the locked bits using the bitmap's stride. The
            // lower levels are filled by GenerateMips, which is why the texture is created with
            // MipLevels 0, RenderTarget binding and the GenerateMipMaps option.
            _device.UpdateSubresource(new DataBox(data.Scan0, data.Stride, 0), _texture, 0);

            // Clean up.
            bmp.UnlockBits(data);
            // GenerateMips works through the shader resource view, so the view must exist before
            // mips can be built.
            _textureView = _device.CreateResourceView(_texture);

            _device.GenerateMips(_textureView);
        }
        
        /// <summary>
        /// Prepares the texture for updates as a dynamic texture.
        /// </summary>
        public void CreateDynamic(int width, int height) {
            // A dynamic texture needs CPU write access and a single mip level, which Build always
            // provides. The fixed BGRA format matches the 4 bytes per pixel that SetData writes.
            Build(width, height, Format.B8G8R8A8_UNorm, ResourceUsage.Dynamic, BindFlags.ShaderResource, CpuAccessFlags.Write);
        }

        /// <summary>
        /// Creates a texture of the specified format in memory.
        /// </summary>
        public void Build(int w, int h, Format format, ResourceUsage usage = ResourceUsage.Default, BindFlags flags = BindFlags.ShaderResource,
            CpuAccessFlags cpuFlags = CpuAccessFlags.None, ResourceOptionFlags optionFlags = ResourceOptionFlags.None) {
            if (IsBuilt)
                return;
            
            // Build always uses one mip level, so textures made here get no mip chain and need no
            // GenerateMips call.
            _texture = _device.CreateTexture(new Texture2DDescription() {
                Width = w,
                Height = h,
                ArraySize = 1,
                MipLevels = 1,
                Format = format,
                Usage = usage,
                BindFlags = flags,
                CpuAccessFlags = cpuFlags,
                OptionFlags = optionFlags,
                SampleDescription = new SampleDescription(1, 0),
                });

            _textureView = _device.CreateResourceView(_texture);
        }

        /// <summary>
        /// Sets the texture data with fast, direct access to the data stream.
        /// </summary>
        /// <param name="w">The width of the cropping rectangle in pixels.</param>
        /// <param name="h">The height of the cropping rectangle in pixels.</param>
        /// <param name="data">The data to insert, structured left-to-right row by row from top to bottom.</param>
        /// <param name="start">The starting point for the cropping rectangle.</param>
        /// <param name="stride">The distance in number of elements to skip when wrapping one row to another. Base effective width is w.</param>
        public void SetData(uint[] data, int start, int stride, int w, int h) {
            // Map a direct-access datastream, otherwise just supply the pointer.       

            if (this._texture.Description.Usage == ResourceUsage.Dynamic) {
                // Dynamic textures are mapped with WriteDiscard, which drops the previous
                // contents. Every row the shader reads must therefore be written again on each
                // call.
                DataStream ds;

                // Get a datastream out of the texture.
                DataBox box = _device.MapSubresource(this._texture, 0, MapMode.WriteDiscard, MapFlags.None, out ds);
                for (int y = 0; y < h; y++) {
                    // The GPU row pitch can be wider than w pixels, so each row is placed by
                    // RowPitch instead of being written straight after the last one.
                    ds.Seek(y * box.RowPitch, SeekOrigin.Begin);
                	// stride is counted in uint elements, so source row y starts at start + y *
                	// stride. For example, start 10, stride 64 and y 2 give element 138.
                	ds.WriteRange(data, start + y * stride, w);
                }
                ds.Close();
                ds.Dispose();
                _device.UnmapSubresource(this._texture, 0);
            }
            else {
                // Non-dynamic textures take the whole array in one update; start, stride, w and h
                // are not used here.
                _device.UpdateSubresource<uint>(data, this._texture, 0);
            }
        }

        /// <summary>
        /// In this overload start and stride are byte offsets, because each row copies w * 4 bytes
        /// from data + start + y * stride.
        /// </summary>
        public void SetData(IntPtr data, int start, int stride, int w, int h) { // Red to blue order, BGRA
            if (this._texture.Description.Usage == ResourceUsage.Dynamic) {
                DataStream ds;

                // Get a datastream out of the texture.
                DataBox box = _device.MapSubresource(this._texture, 0, MapMode.WriteDiscard, MapFlags.None, out ds);
                for (int y = 0; y < h; y++) {
                    ds.Seek(y * box.RowPitch, SeekOrigin.Begin);
                	ds.Write(data, start + y * stride, w * 4);
                }
                ds.Close();
                ds.Dispose();
                _device.UnmapSubresource(this._texture, 0);
            }
            else {
                // The non-dynamic path passes stride as the source row pitch and ignores start, w
                // and h.
                _device.UpdateSubresource(new DataBox(data, stride, 0), this._texture, 0);
            }
        }

        public ShaderResourceView View {
            get { return _textureView; }
        }

        public bool IsBuilt {
            // A texture counts as built only when both the texture and its shader resource view
            // exist.
            get { return _texture != null && _textureView != null; }
        }

        public void Dispose() {
            // The view is released before the texture it refers to.
            Utilities.Dispose(ref _textureView);
            Utilities.Dispose(ref _texture);
        }
    }
}
