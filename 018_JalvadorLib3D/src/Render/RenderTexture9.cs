/*
 * Wraps a Direct3D 9 texture, either 2D or cube. Load copies a bitmap into a system-memory staging
 * texture, then updates a default-pool texture that generates its own mipmaps. Build and
 * CreateDynamic only allocate. The SetData overloads lock level 0 of one surface or cube face and
 * copy rows, honouring the lock pitch, from a uint array or a raw pointer. Once built, Load and
 * Build do nothing until Dispose frees the texture.
 */
using System;

namespace Jalvador.Lib3D.Render
{
    class RenderTexture9 : IRenderTexture
    {
        RenderDevice9 _device;
        SharpDX.Direct3D9.BaseTexture _texture;
        public SharpDX.Direct3D9.BaseTexture Texture => _texture;
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsSRGB { get; private set; }
        public bool IsCube => (_texture is SharpDX.Direct3D9.CubeTexture);

        public RenderTexture9(RenderDevice9 device)
        {
            _device = device;
        }

        /// <summary>
        /// For a cube, the bitmap is a grid of faces four wide and three high, so 1024×768 yields
        /// 256×256 faces and Width = Height = 256. RenderDevice.cube_off_x and cube_off_y give each
        /// face's tile column and row. A plain texture keeps the bitmap size, and pixels are read
        /// as 32-bit ARGB.
        /// </summary>
        public void Load(System.Drawing.Bitmap bmp, bool sRGB, bool isCube)
        {
            if (IsBuilt)
                return;

            IsSRGB = sRGB;

            int wSrc = bmp.Width;
            int hSrc = bmp.Height;
            int mip = isCube ? wSrc/4 : wSrc;
            int sub = isCube ? hSrc/3 : hSrc;
            int slices = isCube ? 6 : 1;

            // load data into image
            System.Drawing.Imaging.BitmapData ld = bmp.LockBits(new System.Drawing.Rectangle(0, 0, wSrc, hSrc), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // fill in mip 1 into sys-mem
            var tempTex = _device.CreateTexture(isCube, mip, sub, 1, SharpDX.Direct3D9.Usage.None, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.SystemMemory);
            for (int slice = 0; slice < slices; ++slice)
            {
                int offX = isCube ? RenderDevice.cube_off_x[slice] * mip : 0;
                int offY = isCube ? RenderDevice.cube_off_y[slice] * sub : 0;

                // Byte offset of the tile's top-left pixel: 4 bytes per pixel along x plus whole
                // rows along y. E.g. tile (1, 1) of 256-pixel faces with a stride of 4096 starts
                // at 1024 + 256 × 4096.
                SetData(tempTex, ld.Scan0, offX * 4 + offY * ld.Stride, ld.Stride, mip, sub, slice);
            }
            bmp.UnlockBits(ld);

            // copy into video-mem with mipmaps
            _texture = _device.CreateTexture(isCube, mip, sub, 0, SharpDX.Direct3D9.Usage.AutoGenerateMipMap, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Default);
            _device.UpdateTexture(tempTex, _texture);
            _texture.GenerateMipSubLevels();
            tempTex.Dispose();

            Width = mip;
            Height = sub;
        }

        public void CreateDynamic(int width, int height, bool isCube)
        {
            Build(isCube, width, height, 1, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Usage.Dynamic, SharpDX.Direct3D9.Pool.Default);
        }

        public void Build(bool isCube, int w, int h, int levels, SharpDX.Direct3D9.Format format, SharpDX.Direct3D9.Usage usage, SharpDX.Direct3D9.Pool pool)
        {
            if (!IsBuilt)
            {
                _texture = _device.CreateTexture(isCube, w, h, levels, usage, format, pool);
                Width = w;
                Height = h;
            }
        }

        public void SetData(uint[] data, int start, int stride, int w, int h, int slice)
        {
            SetData(_texture, data, start, stride, w, h, slice);
        }
        /// <summary>
        /// Locks level 0 over a w×h rectangle, on the face numbered by slice for a cube. Each row
        /// is written at y times the lock pitch and takes w uint values from data, starting at
        /// start + y·stride; stride counts array elements here. A texture of neither type gets no
        /// write and no unlock.
        /// </summary>
        static void SetData(SharpDX.Direct3D9.BaseTexture texture, uint[] data, int start, int stride, int w, int h, int slice)
        {
            SharpDX.DataStream ds = null;
            var dr = texture is SharpDX.Direct3D9.Texture tex ? tex.LockRectangle(0, new SharpDX.Rectangle(0, 0, w, h), SharpDX.Direct3D9.LockFlags.None, out ds) : 
                (texture is SharpDX.Direct3D9.CubeTexture cube ? cube.LockRectangle((SharpDX.Direct3D9.CubeMapFace)slice, 0, new SharpDX.Rectangle(0, 0, w, h), SharpDX.Direct3D9.LockFlags.None, out ds) : new SharpDX.DataRectangle());
            if (ds != null)
            {
                for (int y = 0; y < h; ++y) // copy line-by-line
                {
                    ds.Seek(y * dr.Pitch, System.IO.SeekOrigin.Begin);
                    ds.WriteRange(data, start + y * stride, w);
                }
                ds.Close();
                ds.Dispose();
            }

            if (texture is SharpDX.Direct3D9.Texture tex2)
                tex2.UnlockRectangle(0);
            else if (texture is SharpDX.Direct3D9.CubeTexture cube2)
                cube2.UnlockRectangle((SharpDX.Direct3D9.CubeMapFace)slice, 0);
        }

        public void SetData(IntPtr data, int start, int stride, int w, int h, int slice)
        {
            SetData(_texture, data, start, stride, w, h, slice);
        }
        /// <summary>
        /// Same as the array overload, except start and stride are byte offsets into the memory at
        /// data, and each row copies w × 4 bytes.
        /// </summary>
        static void SetData(SharpDX.Direct3D9.BaseTexture texture, IntPtr data, int start, int stride, int w, int h, int slice)
        {
            SharpDX.DataStream ds = null;
            var dr = texture is SharpDX.Direct3D9.Texture tex ? tex.LockRectangle(0, new SharpDX.Rectangle(0, 0, w, h), SharpDX.Direct3D9.LockFlags.None, out ds) :
                (texture is SharpDX.Direct3D9.CubeTexture cube ? cube.LockRectangle((SharpDX.Direct3D9.CubeMapFace)slice, 0, new SharpDX.Rectangle(0, 0, w, h), SharpDX.Direct3D9.LockFlags.None, out ds) : new SharpDX.DataRectangle());
            if (ds != null)
            {
                for (int y = 0; y < h; ++y) // copy line-by-line
                {
                    ds.Seek(y * dr.Pitch, System.IO.SeekOrigin.Begin);
                    ds.Write(data, start + y * stride, w * 4);
                }
                ds.Close();
                ds.Dispose();
            }

            if (texture is SharpDX.Direct3D9.Texture tex2)
                tex2.UnlockRectangle(0);
            else if (texture is SharpDX.Direct3D9.CubeTexture cube2)
                cube2.UnlockRectangle((SharpDX.Direct3D9.CubeMapFace)slice, 0);
        }

        #region IResourceObject Members

        public bool IsBuilt
        {
            get { return _texture != null; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Also resets the size, so a disposed texture reports 0×0 and can be built or loaded
        /// again.
        /// </summary>
        public void Dispose()
        {
            if (_texture != null)
            {
                _texture.Dispose();
                _texture = null;
            }
            Width = Height = 0;

        }

        #endregion
    }
}
