/*
 * Wraps a Direct3D 9 device behind the engine's RenderDevice interface, turning engine state
 * (transforms, lights, materials, blend, depth-stencil, textures) into both fixed-function render
 * states and shader constant registers at fixed indices. Creation goes through CreateDevice, which
 * runs Initialize to build a DeviceEx when Direct3DEx is available and a plain Device otherwise;
 * that choice fixes the resource pool and surface lockability for the device's lifetime. Shaders,
 * textures, buffers and vertex layouts are cached in the shared Resources store, which is disposed
 * when the native device is disposed. Hit-test rendering swaps in private single-sample render
 * target and depth surfaces through a disposable helper that restores the previous targets,
 * viewport, ambient register and sRGB write state. Instanced draws use stream frequencies on
 * vertex shader 3.0 hardware and fall back to one draw per instance otherwise.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using SharpDX;
using SharpDX.Direct3D9;
using D3D9 = SharpDX.Direct3D9;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    #region RenderDevice9

    /// <summary>
    /// Each setter writes to the native device immediately; the private fields only mirror values
    /// that must be combined into shader constants (light and texture enable flags, transposed
    /// transforms) or that are reused across calls.
    /// </summary>
    internal class RenderDevice9 : RenderDevice
    {
        #region Fields

        /// <summary>
        /// Holds either a Direct3DEx or a plain Direct3D instance, depending on which one could be
        /// created in Initialize.
        /// </summary>
        private Direct3D _direct3D;
        private Device _device;
        /// <summary>
        /// Set once in Initialize; SetViewSize reads it to decide whether new render targets may be
        /// lockable.
        /// </summary>
        private bool _isDeviceEx;
        private Pool _pool;
        /// <summary>
        /// Starts as a 1x1 windowed back buffer; SetViewSize with reset set to true writes the real
        /// size here before calling Reset.
        /// </summary>
        private PresentParameters _presentParams = new PresentParameters(1, 1) { Windowed = true };
        private bool _hitTestRendering;
        private RenderShader9 _defaultHitTestShader;
        private RenderShader9 _currentShader;
        /// <summary>
        /// Created lazily by GetHitTestRenderTarget together with _depthHitTest and disposed
        /// whenever the view is resized, so the pair always matches the current render target size.
        /// </summary>
        private Surface _renderTargetHitTest;
        private Surface _depthHitTest;

        /// <summary>
        /// Scratch float4 shared by every call to SetPixelShaderConstantFromValues; access is
        /// serialised with lock on this array.
        /// </summary>
        private readonly float[] _f4 = new float[4];
        /// <summary>
        /// Per-stage enable flags (1 or 0) for texture stages 0..3, uploaded as a whole to pixel
        /// shader register 2; _textureEnableFlags2 does the same for stages 4..7 in register 3.
        /// </summary>
        private readonly float[] _textureEnableFlags1 = new float[4];
        private readonly float[] _textureEnableFlags2 = new float[4];

        /// <summary>
        /// These hold the transposed matrices as uploaded to the vertex shader, so the
        /// view-direction and view-projection values in SetTransform are computed from transposed
        /// operands.
        /// </summary>
        private Matrix _transWorld;
        private Matrix _transView;
        private Matrix _transProj;

        /// <summary>
        /// Pixel shader constant register indices, one float4 per register. The material occupies
        /// registers 4..7 (diffuse+alpha, specular+power, ambient, emissive), so the factors follow
        /// at 8.
        /// </summary>
        private const int _pscoGlobalAmbientColor = 0;
        private const int _pscoEnabledLights = 1;
        private const int _pscoEnabledTextures1 = 2;
        private const int _pscoEnabledTextures2 = 3;
        private const int _pscoMaterial = 4;
        private const int _pscoMaterialFactors = 8;
        /// <summary>
        /// Lights start at register 9 and use five registers each: light 0 at 9..13, light 1 at
        /// 14..18, light 2 at 19..23.
        /// </summary>
        private const int _pscoLight0 = 9;

        /// <summary>
        /// Vertex shader constant register indices. A matrix takes four registers, so world is
        /// 0..3, its inverse 4..7, view 8..11, the single view-direction register 12, projection
        /// 13..16, view-projection 17..20 and texture 21..24.
        /// </summary>
        private const int _vscoWorldTrans = 0;
        private const int _vscoWorldInvTrTrans = 4;
        private const int _vscoViewTrans = 8;
        private const int _vscoViewDir = 12;
        private const int _vscoProjTrans = 13;
        private const int _vscoViewProjTrans = 17;
        private const int _vscoTextureTrans = 21;

        /// <summary>
        /// Mirrors the enable state of lights 0..2 so UpdateLightEnableFlags can upload all of them
        /// as one register without querying the device.
        /// </summary>
        private bool _light0Enable;
        private bool _light1Enable;
        private bool _light2Enable;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Managed for a plain Device and Default for a DeviceEx, since the Ex device does not
        /// accept the managed pool; used as the default pool for buffers created here.
        /// </summary>
        public Pool Pool
        {
            get { return _pool; }
        }

        public Version VersionPS { get; private set; }

        public Version VersionVS { get; private set; }

        /// <summary>
        /// True only when the vertex shader version is 3 or higher, the level at which the hardware
        /// stream-frequency instancing path in the instanced draw methods is taken.
        /// </summary>
        public bool SupportsInstancing { get; private set; }

        /// <summary>
        /// Vertex layouts bind the shaders only when the adapter runs shader model 2 or later, the
        /// lowest model the embedded shaders are built for.
        /// </summary>
        public bool UseShaders => VersionPS != null && VersionPS.Major >= 2 && VersionVS != null && VersionVS.Major >= 2;

        /// <summary>
        /// True between construction and disposal of a HitTestRenderingHelper.
        /// </summary>
        public bool HitTestRendering
        {
            get { return _hitTestRendering; }
        }

        public RenderShader9 DefaultHitTestShader
        {
            get { return _defaultHitTestShader; }
        }

        #endregion Properties

        #region Ctor

        /// <summary>
        /// Private so that instances are only produced through CreateDevice, which guarantees
        /// Initialize has run.
        /// </summary>
        private RenderDevice9(Settings settings)
            : base(settings)
        {
        }

        #endregion Ctor

        #region Methods

        /// <summary>
        /// Builds and initialises the device; if Initialize throws, the partly built instance is
        /// disposed so native objects already created are released before the exception is rethrown
        /// unchanged.
        /// </summary>
        public new static RenderDevice9 CreateDevice(IntPtr hWnd, Settings settings)
        {
            RenderDevice9 device = null;
            try
            {
                device = new RenderDevice9(settings);
                device.Initialize(hWnd);

                return device;
            }
            catch (System.Exception)
            {
                if (device != null)
                    device.Dispose();

                throw;
            }
        }

        /// <summary>
        /// Creates the native Direct3D objects and the device, then puts the device into a known
        /// starting state: identity transforms, lighting and lights 0 and 1 off, normal
        /// normalisation on, and separate alpha blending enabled. The hit-test shader is created
        /// here, so the shader resources must be loadable at startup.
        /// </summary>
        private void Initialize(IntPtr hWnd)
        {
            // The window is used only as the presentation target; the focus window argument of the
            // device constructors is IntPtr.Zero.
            _presentParams.DeviceWindowHandle = hWnd;
            _presentParams.BackBufferFormat = D3D9.Format.A8R8G8B8;

            // direct3DEx stays null when the Ex constructor throws, which routes creation to the
            // plain Device branch below.
            Direct3DEx direct3DEx = null;
            try
            {
                // A single assignment keeps both references pointing at the same object, so only
                // _direct3D needs disposing later.
                _direct3D = direct3DEx = new Direct3DEx();
            }
            catch (System.Exception)
            {
                // IDirect3D9Ex is supported only on Windows Vista and later.
                if (_direct3D != null)
                {
                    _direct3D.Dispose();
                    _direct3D = null;
                }

                _direct3D = new Direct3D();
            }

            // Multisampling is configured only on this Ex branch; the plain Device is created with
            // the default present parameters apart from window, format and size.
            if (direct3DEx != null)
            {
                // The current display format of adapter 0 is what the multisample support check is
                // made against; the back buffer itself is A8R8G8B8.
                var displayMode = _direct3D.Adapters[0].CurrentDisplayMode;
                var format = displayMode.Format;
                // A negative sample count is clamped to 0 (no multisampling). Multisampling is
                // applied only on the Ex path and only when the adapter reports support for the
                // current display format. The requested quality is clamped to the range
                // 0..one below the reported number of quality levels.
                var multisampleType = (MultisampleType)Math.Max(0, settings.MultiSampleCount);
                int multisampleQuality;
                if (multisampleType > MultisampleType.None &&
                    _direct3D.CheckDeviceMultisampleType(0, DeviceType.Hardware,
                                                        format, true, multisampleType, out multisampleQuality))
                {
                    _presentParams.MultiSampleType = multisampleType;
                    _presentParams.MultiSampleQuality = Math.Max(0, Math.Min(settings.MultiSampleQuality, multisampleQuality - 1));
                }

                // FpuPreserve keeps Direct3D from changing the floating-point precision mode of
                // the calling thread, and Multithreaded lets the device be called from more than
                // one thread.
                _device = new DeviceEx(direct3DEx, 0, DeviceType.Hardware, IntPtr.Zero,
                                        D3D9.CreateFlags.FpuPreserve | D3D9.CreateFlags.Multithreaded | D3D9.CreateFlags.HardwareVertexProcessing,
                                        _presentParams);
            }
            else
            {
                _device = new Device(_direct3D, 0, DeviceType.Hardware, IntPtr.Zero,
                                        D3D9.CreateFlags.FpuPreserve | D3D9.CreateFlags.Multithreaded | D3D9.CreateFlags.HardwareVertexProcessing,
                                        _presentParams);
            }
            // With sRGB enabled, writes to the render target are converted from linear to sRGB;
            // HitTestRenderingHelper turns this off while it is active so hit-test output is
            // written unconverted.
            if (settings.UseSRgb)
            {
                _device.SetRenderState(SharpDX.Direct3D9.RenderState.SRGBWriteEnable, true);
            }

            // These versions feed UseShaders and SupportsInstancing, so they must be read before
            // anything that depends on those properties.
            VersionPS = _device.Capabilities.PixelShaderVersion;
            VersionVS = _device.Capabilities.VertexShaderVersion;

            SupportsInstancing = (VersionVS.Major >= 3);

            // Built directly rather than through GetOrCreateShader, so this shader is owned by the
            // device field and disposed in Dispose rather than through Resources.
            _defaultHitTestShader = RenderShader9.CreateShader(this, "hit_test");

            // Enables the separate alpha blend factors, so SourceBlendAlpha, DestinationBlendAlpha
            // and BlendOperationAlpha set in SetBlendState take effect.
            _device.SetRenderState(SharpDX.Direct3D9.RenderState.SeparateAlphaBlendEnable, true);

            _isDeviceEx = (_device as DeviceEx != null);
            // Example: on a DeviceEx this yields Pool.Default, so buffers created without an
            // explicit pool cannot be locked for read-back the way managed-pool buffers can, and
            // they are lost on device reset unless recreated.
            _pool = (_device as DeviceEx != null) ? Pool.Default : Pool.Managed;

            // Ties the lifetime of every cached resource to the native device: when Dispose
            // releases _device, the cached shaders, textures and buffers are disposed with it.
            _device.Disposing += (s, e) =>
            {
                if (Resources != null)
                    Resources.Dispose();
            };

            // The cached transposed copies start at identity so the first SetTransform call for
            // any one of view or projection combines with valid values for the others.
            _transWorld = _transView = _transProj = Matrix.Identity;
            _device.SetTransform(SharpDX.Direct3D9.TransformState.World, Matrix.Identity);
            _device.SetTransform(SharpDX.Direct3D9.TransformState.View, Matrix.Identity);
            _device.SetTransform(SharpDX.Direct3D9.TransformState.Projection, Matrix.Identity);

            // _lightingEnable is inherited state; setting it here keeps UpdateLightEnableFlags
            // consistent with the device render state from the start.
            _lightingEnable = false;
            _device.SetRenderState(SharpDX.Direct3D9.RenderState.Lighting, false);

            _light0Enable = false;
            _device.EnableLight(0, false);
            _light1Enable = false;
            _device.EnableLight(1, false);

            // Goes through the property, which writes the NormalizeNormals render state on the
            // device.
            this.NormalizeNormals = true;

            // Run last, after all device-specific state is set, so the defaults applied by the
            // base class go through the overridden setters onto a fully created device.
            base.InitStockStates();
            base.InitializeDefaults();
        }

        public override string Name
        {
            get { return "DX9"; }
        }

        /// <summary>
        /// Writes key=value lines describing the device type, whether software vertex processing is
        /// active and the details of adapter 0.
        /// </summary>
        public override void DumpInfo(TextWriter writer)
        {
            writer.WriteLine("D3DDeviceType=RenderDevice9");
            writer.WriteLine("D3D9SoftwareVertexProcessing=" + _device.SoftwareVertexProcessing.ToString());

            DumpD3D9Info(writer, _direct3D.Adapters[0].Details);
        }

        /// <summary>
        /// When DriverVersion is null the concatenation with null produces an empty value, e.g. the
        /// line D3D9DriverVersion= with nothing after the sign.
        /// </summary>
        public static void DumpD3D9Info(TextWriter writer, AdapterDetails details)
        {
            writer.WriteLine("D3D9Description=" + details.Description);
            writer.WriteLine("D3D9DeviceId=" + details.DeviceId.ToString());
            writer.WriteLine("D3D9DeviceName=" + details.DeviceName);
            writer.WriteLine("D3D9Driver=" + details.Driver);
            writer.WriteLine("D3D9Revision=" + details.Revision.ToString());
            writer.WriteLine("D3D9SubsystemId=" + details.SubsystemId.ToString());
            writer.WriteLine("D3D9VendorId=" + details.VendorId.ToString());
            writer.WriteLine("D3D9Certified=" + details.Certified.ToString());
            writer.WriteLine("D3D9DriverVersion=" + (details.DriverVersion != null ? details.DriverVersion.ToString() : null));
        }

        /// <summary>
        /// Sizes of zero or below are raised to 1, so a collapsed window still gives a valid 1x1
        /// buffer and viewport. Without reset, surfaces only ever grow: the viewport is set to the
        /// requested size and the larger surfaces are reused.
        /// </summary>
        public override void SetViewSize(bool reset, int width, int height)
        {
            if (width <= 0)
                width = 1;
            if (height <= 0)
                height = 1;

            // A reset recreates the back buffer at the exact size. The hit-test surfaces are
            // disposed first so they are rebuilt at the new size on next use.
            if (reset)
            {
                _presentParams.BackBufferWidth = width;
                _presentParams.BackBufferHeight = height;

                Utilities.Dispose(ref _renderTargetHitTest);
                Utilities.Dispose(ref _depthHitTest);

                _device.Reset(_presentParams);
            }
            else
            {
                // The getter returns a new reference to the bound surface, so it is disposed right
                // after its description is read.
                SurfaceDescription dsdescr;
                using (var curDepthStensil = _device.DepthStencilSurface)
                {
                    dsdescr = curDepthStensil.Description;
                }

                // Growth happens if either dimension is too small, e.g. an 800x600 depth buffer
                // and a request of 1024x500 grows both surfaces, using BiggerOrRounded for each
                // dimension.
                if (dsdescr.Width < width || dsdescr.Height < height)
                {
                    var newWidth = RenderDevice.BiggerOrRounded(dsdescr.Width, width);
                    var newHeight = RenderDevice.BiggerOrRounded(dsdescr.Height, height);

                    // The new surface copies the format and multisample settings of the old one,
                    // so only the size changes; disposing the local reference after assignment
                    // leaves the device holding its own reference.
                    using (var surface = Surface.CreateDepthStencil(_device, newWidth, newHeight, dsdescr.Format,
                                                                    dsdescr.MultiSampleType, dsdescr.MultiSampleQuality, false))
                    {
                        _device.DepthStencilSurface = surface;
                    }

                    SurfaceDescription rtdescr;
                    using (var curRenderTarget = _device.GetRenderTarget(0))
                    {
                        rtdescr = curRenderTarget.Description;
                    }

                    var lockable = !_isDeviceEx;  // not lockable for DeviceEx
                    using (var surface = Surface.CreateRenderTarget(_device, newWidth, newHeight, rtdescr.Format,
                                                                    rtdescr.MultiSampleType, rtdescr.MultiSampleQuality, lockable))
                    {
                        _device.SetRenderTarget(0, surface);
                    }

                    // The hit-test surfaces copy the main target size when they are created, so
                    // they are dropped here to be recreated at the new size on next use.
                    Utilities.Dispose(ref _renderTargetHitTest);
                    Utilities.Dispose(ref _depthHitTest);
                }

                // Only the requested area is drawn to, even when the surfaces are larger than it.
                _device.Viewport = new Viewport(0, 0, width, height);
            }

            // Called in both branches after the native work, so the base class sees the clamped
            // width and height.
            base.SetViewSize(reset, width, height);
        }

        public override Viewport Viewport
        {
            get
            {
                return _device.Viewport;
            }
            protected set
            {
                _device.Viewport = value;
            }
        }

        #region VertexShaders & VertexDeclaration

        public VertexShader CreateVertexShader(ShaderBytecode bytes)
        {
            return new VertexShader(_device, bytes);
        }

        public PixelShader CreatePixelShader(ShaderBytecode bytes)
        {
            return new PixelShader(_device, bytes);
        }

        /// <summary>
        /// Shaders are cached in Resources under their base name, so repeated requests for the same
        /// name share one RenderShader9.
        /// </summary>
        internal RenderShader9 GetOrCreateShader(string baseName)
        {
            return Resources.GetOrCreateResource(baseName, () => RenderShader9.CreateShader(this, baseName));
        }

        /// <summary>
        /// Skips the native calls when the same shader is already current. Passing null unbinds
        /// both the vertex and pixel shader, which Dispose relies on before releasing the default
        /// hit-test shader.
        /// </summary>
        internal void SetShader(RenderShader9 shader)
        {
            if (_currentShader != shader)
            {
                _currentShader = shader;

                _device.VertexShader = (shader != null ? shader.VS : null);
                _device.PixelShader = (shader != null ? shader.PS : null);
            }
        }

        /// <summary>
        /// A negative size is rejected; a null pool means the device default from the Pool
        /// property.
        /// </summary>
        public VertexBuffer CreateVertexBuffer(int sizeInBytes, Usage usage, VertexFormat vertexFormat, Pool? pool = null)
        {
            if (sizeInBytes < 0)
                throw new ArgumentOutOfRangeException("sizeInBytes");

            return new VertexBuffer(_device, sizeInBytes, usage, vertexFormat, (pool != null ? pool.GetValueOrDefault() : _pool));
        }

        /// <summary>
        /// Validates the arguments the engine can get wrong before handing them to the native call
        /// unchanged.
        /// </summary>
        public void SetStreamSource(int streamNo, VertexBuffer vertices, int offsetInBytes, int stride)
        {
            if (streamNo < 0)
                throw new ArgumentOutOfRangeException("streamNo");
            if (offsetInBytes < 0)
                throw new ArgumentOutOfRangeException("offsetInBytes");
            if (stride < 0)
                throw new ArgumentOutOfRangeException("stride");

            _device.SetStreamSource(streamNo, vertices, offsetInBytes, stride);
        }

        public VertexDeclaration CreateVertexDeclaration(VertexElement[] vertexDecl)
        {
            return new VertexDeclaration(_device, vertexDecl);
        }

        public VertexDeclaration VertexDeclaration
        {
            get
            {
                return _device.VertexDeclaration;
            }
            set
            {
                _device.VertexDeclaration = value;
            }
        }

        /// <summary>
        /// Returns null for a null or empty array, so callers must handle a missing index buffer.
        /// </summary>
        public IndexBuffer CreateIndexBuffer(int[] vertexIndices)
        {
            if (vertexIndices != null && vertexIndices.Length > 0)
            {
                // Marshal.SizeOf of an int is 4, so the 16-bit flag passed below is false and the
                // buffer always holds 32-bit indices; e.g. 300 indices give a 1200-byte buffer.
                int size = System.Runtime.InteropServices.Marshal.SizeOf(vertexIndices[0]);
                var ib = new IndexBuffer(_device, size * vertexIndices.Length,
                                            Usage.WriteOnly, _pool, (size == 2));
                // Offset 0 and size 0 lock the whole buffer; Unlock is called before the using
                // block disposes the data stream.
                using (var data = ib.Lock(0, 0, LockFlags.None))
                {
                    data.WriteRange<int>(vertexIndices);
                    ib.Unlock();
                }
                return ib;
            }
            return null;
        }

        #endregion VertexShader

        /// <summary>
        /// Order matters: shaders are unbound first, then the owned hit-test surfaces and shader,
        /// then the device (whose Disposing event disposes Resources), and only then the Direct3D
        /// object that created it.
        /// </summary>
        public override void Dispose()
        {
            SetShader(null);

            Utilities.Dispose(ref _defaultHitTestShader);

            Utilities.Dispose(ref _renderTargetHitTest);
            Utilities.Dispose(ref _depthHitTest);

            Utilities.Dispose(ref _device);
            Utilities.Dispose(ref _direct3D);

            base.Dispose();
        }

        public override void BeginScene()
        {
            _device.BeginScene();
        }

        public override void EndScene()
        {
            _device.EndScene();
        }

        public override bool CanGetNativeD3D9Surface
        {
            get { return true; }
        }

        /// <summary>
        /// The wrapper is disposed before returning, so the returned pointer stays usable only
        /// while the device itself keeps the surface bound as render target 0.
        /// </summary>
        public override IntPtr GetRenderTargetNativePtr()
        {
            using (var surface = _device.GetRenderTarget(0))
            {
                return surface.NativePointer;
            }
        }

        /// <summary>
        /// Saves render target 0 as a PNG, restricted to a rectangle built from the current
        /// viewport.
        /// </summary>
        public void SaveRenderTargetToFile(string path)
        {
            using (var surface = _device.GetRenderTarget(0))
            {
                var vp = _device.Viewport;
                Surface.ToFile(surface, path, ImageFileFormat.Png, new Rectangle(vp.X, vp.Y, vp.Width, vp.Height));
            }
        }

        public override BitmapSource UpdateAndGetBitmapSource()
        {
            return null;
        }

        /// <summary>
        /// The engine passes row-major matrices; each one is transposed before upload so the shader
        /// reads it in its own layout. After a view or projection change the view direction and the
        /// combined view-projection are recomputed; world and texture changes return early because
        /// they do not affect those.
        /// </summary>
        protected override void SetTransform(TransformType transform, ref Matrix matrix)
        {
            // A copy is transposed so the caller's matrix is left unchanged.
            var mat = matrix;
            mat.Transpose();

            switch (transform)
            {
                case TransformType.World:
                    _transWorld = mat;
                    _device.SetVertexShaderConstant(_vscoWorldTrans, mat);

                    // The inverse is taken from the untransposed matrix and uploaded without a
                    // transpose; since every other matrix is transposed before upload, the shader
                    // sees this one as the transpose of the inverse world matrix.
                    mat = matrix;
                    mat.Invert();
                    _device.SetVertexShaderConstant(_vscoWorldInvTrTrans, mat);
                    return;
                case TransformType.View:
                    _transView = mat;
                    _device.SetVertexShaderConstant(_vscoViewTrans, mat);
                    break;
                case TransformType.Projection:
                    _transProj = mat;
                    _device.SetVertexShaderConstant(_vscoProjTrans, mat);
                    break;
                case TransformType.Texture:
                    _device.SetVertexShaderConstant(_vscoTextureTrans, mat);
                    return;
                default:
                    throw new System.ArgumentException(Localizable.StrUnsupportedTransformType);
            }

            // The projection's M44 is 1 for an orthographic projection and 0 for a typical
            // perspective one, which decides whether a direction or a position is uploaded.
            Vector4 viewDir;
            // Orthographic case: row 3 of the transposed view matrix is the third column of the
            // view matrix, the viewing axis expressed in world space.
            if (this._transProj.M44 == 1.0f)
            {
                viewDir = _transView.Row3;
            }
            else
            {
                // Perspective case: inverting the transposed view gives the transpose of the
                // inverse view, so its fourth column is the fourth row of the inverse view matrix,
                // which in the SharpDX row-vector convention holds the camera position.
                mat = _transView;
                mat.Invert();
                viewDir = mat.Column4;
            }

            _device.SetVertexShaderConstant(_vscoViewDir, viewDir.ToArray());

            // Both operands are transposed, and (V·P)ᵀ = Pᵀ·Vᵀ, so this product is the transposed
            // view-projection matrix in the same layout as the other uploads.
            mat = _transProj * _transView;
            _device.SetVertexShaderConstant(_vscoViewProjTrans, mat);
        }

        /// <summary>
        /// Only fields that differ from the cached _depthStencilState are written, so the cache
        /// must match the device; if they drift, a needed change is skipped. The CW fields drive
        /// the regular stencil states and the CCW fields the counter-clockwise ones.
        /// </summary>
        protected override void SetDepthStencilState(ref DepthStencilConfig newValue)
        {
            if (_depthStencilState.DepthEnable != newValue.DepthEnable)
                _device.SetRenderState(D3D9.RenderState.ZEnable, newValue.DepthEnable);

            if (_depthStencilState.DepthWriteEnable != newValue.DepthWriteEnable)
                _device.SetRenderState(D3D9.RenderState.ZWriteEnable, newValue.DepthWriteEnable);

            if (_depthStencilState.DepthFunc != newValue.DepthFunc)
                _device.SetRenderState(D3D9.RenderState.ZFunc, newValue.DepthFunc);

            if (_depthStencilState.StencilEnable != newValue.StencilEnable)
                _device.SetRenderState(D3D9.RenderState.StencilEnable, newValue.StencilEnable);

            if (_depthStencilState.StencilReadMask != newValue.StencilReadMask)
                _device.SetRenderState(D3D9.RenderState.StencilMask, (int)newValue.StencilReadMask);

            if (_depthStencilState.StencilWriteMask != newValue.StencilWriteMask)
                _device.SetRenderState(D3D9.RenderState.StencilWriteMask, (int)newValue.StencilWriteMask);

            if (_depthStencilState.StencilOpCW.CompareFunc != newValue.StencilOpCW.CompareFunc)
                _device.SetRenderState(D3D9.RenderState.StencilFunc, newValue.StencilOpCW.CompareFunc);

            if (_depthStencilState.StencilOpCW.DepthFailOp != newValue.StencilOpCW.DepthFailOp)
                _device.SetRenderState(D3D9.RenderState.StencilZFail, newValue.StencilOpCW.DepthFailOp);

            if (_depthStencilState.StencilOpCW.FailOp != newValue.StencilOpCW.FailOp)
                _device.SetRenderState(D3D9.RenderState.StencilFail, newValue.StencilOpCW.FailOp);

            if (_depthStencilState.StencilOpCW.PassOp != newValue.StencilOpCW.PassOp)
                _device.SetRenderState(D3D9.RenderState.StencilPass, newValue.StencilOpCW.PassOp);

            if (_depthStencilState.StencilOpCCW.CompareFunc != newValue.StencilOpCCW.CompareFunc)
                _device.SetRenderState(D3D9.RenderState.CcwStencilFunc, newValue.StencilOpCCW.CompareFunc);

            if (_depthStencilState.StencilOpCCW.DepthFailOp != newValue.StencilOpCCW.DepthFailOp)
                _device.SetRenderState(D3D9.RenderState.CcwStencilZFail, newValue.StencilOpCCW.DepthFailOp);

            if (_depthStencilState.StencilOpCCW.FailOp != newValue.StencilOpCCW.FailOp)
                _device.SetRenderState(D3D9.RenderState.CcwStencilFail, newValue.StencilOpCCW.FailOp);

            if (_depthStencilState.StencilOpCCW.PassOp != newValue.StencilOpCCW.PassOp)
                _device.SetRenderState(D3D9.RenderState.CcwStencilPass, newValue.StencilOpCCW.PassOp);
         }

        /// <summary>
        /// Fills the config from the live device state, converting each Direct3D enum to the
        /// engine's enum by cast, which relies on the two enums sharing numeric values.
        /// </summary>
        protected override void GetDepthStencilState(ref DepthStencilConfig oldValue)
        {
            oldValue.DepthEnable = _device.GetRenderState<bool>(D3D9.RenderState.ZEnable);
            oldValue.DepthWriteEnable = _device.GetRenderState<bool>(D3D9.RenderState.ZWriteEnable);
            oldValue.DepthFunc = (global::Jalvador.Lib3D.Render.RenderDevice.CompareFunc)_device.GetRenderState<Compare>(D3D9.RenderState.ZFunc);

            oldValue.StencilEnable = _device.GetRenderState<bool>(D3D9.RenderState.StencilEnable);
            // The device stores the stencil masks as 32-bit values; only the low eight bits are
            // kept here.
            oldValue.StencilReadMask = (byte)_device.GetRenderState(D3D9.RenderState.StencilMask);
            oldValue.StencilWriteMask = (byte)_device.GetRenderState(D3D9.RenderState.StencilWriteMask);

            oldValue.StencilOpCW.CompareFunc = (global::Jalvador.Lib3D.Render.RenderDevice.CompareFunc)_device.GetRenderState<Compare>(D3D9.RenderState.StencilFunc);
            oldValue.StencilOpCW.DepthFailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)_device.GetRenderState<StencilOperation>(D3D9.RenderState.StencilZFail);
            oldValue.StencilOpCW.FailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)_device.GetRenderState<StencilOperation>(D3D9.RenderState.StencilFail);
            oldValue.StencilOpCW.PassOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)_device.GetRenderState<StencilOperation>(D3D9.RenderState.StencilPass);

            oldValue.StencilOpCCW.CompareFunc = (global::Jalvador.Lib3D.Render.RenderDevice.CompareFunc)_device.GetRenderState<Compare>(D3D9.RenderState.CcwStencilFunc);
            oldValue.StencilOpCCW.DepthFailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)_device.GetRenderState<StencilOperation>(D3D9.RenderState.CcwStencilZFail);
            oldValue.StencilOpCCW.FailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)_device.GetRenderState<StencilOperation>(D3D9.RenderState.CcwStencilFail);
            oldValue.StencilOpCCW.PassOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)_device.GetRenderState<StencilOperation>(D3D9.RenderState.CcwStencilPass);
        }

        public bool NormalizeNormals
        {
            get { return _device.GetRenderState<bool>(D3D9.RenderState.NormalizeNormals); }
            set { _device.SetRenderState(D3D9.RenderState.NormalizeNormals, value); }
        }

        protected override FillMode GetFillMode()
        {
            return (global::Jalvador.Lib3D.Render.RenderDevice.FillMode)_device.GetRenderState<D3D9.FillMode>(D3D9.RenderState.FillMode);
        }
        protected override void SetFillMode(FillMode newValue)
        {
            _device.SetRenderState<D3D9.FillMode>(D3D9.RenderState.FillMode, (global::SharpDX.Direct3D9.FillMode)newValue);
        }

        protected override CullMode GetCullMode()
        {
            return (global::Jalvador.Lib3D.Render.RenderDevice.CullMode)_device.GetRenderState<Cull>(D3D9.RenderState.CullMode);
        }
        protected override void SetCullMode(CullMode newValue)
        {
            _device.SetRenderState<Cull>(D3D9.RenderState.CullMode, (global::SharpDX.Direct3D9.Cull)newValue);
        }

        /// <summary>
        /// Any shade mode other than Flat counts as smooth, and smooth is written back as Phong.
        /// </summary>
        protected override bool GetSmoothShading()
        {
            return (_device.GetRenderState<ShadeMode>(D3D9.RenderState.ShadeMode) != D3D9.ShadeMode.Flat);
        }
        protected override void SetSmoothShading(bool newValue)
        {
            _device.SetRenderState(D3D9.RenderState.ShadeMode, (newValue ? ShadeMode.Phong : ShadeMode.Flat));
        }

        /// <summary>
        /// Writes only the blend fields that differ from the cached _blendState, with the same
        /// reliance on the cache matching the device as SetDepthStencilState.
        /// </summary>
        protected override void SetBlendState(ref BlendingState newValue)
        {
            if (_blendState.Enable != newValue.Enable)
                _device.SetRenderState(D3D9.RenderState.AlphaBlendEnable, newValue.Enable);

            if (_blendState.SrcBlend != newValue.SrcBlend)
                _device.SetRenderState(D3D9.RenderState.SourceBlend, newValue.SrcBlend);

            if (_blendState.DstBlend != newValue.DstBlend)
                _device.SetRenderState(D3D9.RenderState.DestinationBlend, newValue.DstBlend);

            if (_blendState.BlendOp != newValue.BlendOp)
                _device.SetRenderState(D3D9.RenderState.BlendOperation, newValue.BlendOp);

            if (_blendState.SrcBlendAlpha != newValue.SrcBlendAlpha)
                _device.SetRenderState(D3D9.RenderState.SourceBlendAlpha, newValue.SrcBlendAlpha);

            if (_blendState.DstBlendAlpha != newValue.DstBlendAlpha)
                _device.SetRenderState(D3D9.RenderState.DestinationBlendAlpha, newValue.DstBlendAlpha);

            if (_blendState.BlendOpAlpha != newValue.BlendOpAlpha)
                _device.SetRenderState(D3D9.RenderState.BlendOperationAlpha, newValue.BlendOpAlpha);

            if (_blendState.WriteMask != newValue.WriteMask)
                _device.SetRenderState(D3D9.RenderState.ColorWriteEnable, newValue.WriteMask);
        }

        protected override void GetBlendState(ref BlendingState oldValue)
        {
            oldValue.Enable = _device.GetRenderState<bool>(D3D9.RenderState.AlphaBlendEnable);
            oldValue.SrcBlend = _device.GetRenderState<Blend>(D3D9.RenderState.SourceBlend);
            oldValue.DstBlend = _device.GetRenderState<Blend>(D3D9.RenderState.DestinationBlend);
            oldValue.BlendOp = (global::Jalvador.Lib3D.Render.RenderDevice.BlendOp)_device.GetRenderState<BlendOperation>(D3D9.RenderState.BlendOperation);
            oldValue.SrcBlendAlpha = _device.GetRenderState<Blend>(D3D9.RenderState.SourceBlendAlpha);
            oldValue.DstBlendAlpha = _device.GetRenderState<Blend>(D3D9.RenderState.DestinationBlendAlpha);
            oldValue.BlendOpAlpha = (global::Jalvador.Lib3D.Render.RenderDevice.BlendOp)_device.GetRenderState<BlendOperation>(D3D9.RenderState.BlendOperationAlpha);
            oldValue.WriteMask = (global::Jalvador.Lib3D.Render.RenderDevice.ColorWriteMask)_device.GetRenderState<ColorWriteEnable>(D3D9.RenderState.ColorWriteEnable);
        }

        /// <summary>
        /// The ambient colour goes to both the fixed-function Ambient state (packed as BGRA) and
        /// pixel shader register 0; the hit-test helper overwrites that register and restores it
        /// from GlobalAmbient.
        /// </summary>
        protected override void SetGlobalAmbient(ref Color4 newValue)
        {
            _device.SetRenderState(D3D9.RenderState.Ambient, newValue.ToBgra());
            _device.SetPixelShaderConstant(_pscoGlobalAmbientColor, newValue.ToVector4().ToArray());
        }

        protected override bool GetLightingEnable()
        {
            return _device.GetRenderState<bool>(D3D9.RenderState.Lighting);
        }
        /// <summary>
        /// The fixed-function state and the shader flags are updated together so both paths see the
        /// same lighting switch.
        /// </summary>
        protected override void SetLightingEnable(bool newValue)
        {
            _lightingEnable = newValue;
            _device.SetRenderState(D3D9.RenderState.Lighting, newValue);

            UpdateLightEnableFlags();
        }

        /// <summary>
        /// Packs the global lighting switch and lights 0..2 into one register as x, y, z and w,
        /// each 1 or 0; e.g. lighting on with only light 1 enabled uploads (1, 0, 1, 0).
        /// </summary>
        private void UpdateLightEnableFlags()
        {
            SetPixelShaderConstantFromValues(_pscoEnabledLights,
                _lightingEnable ? 1 : 0, _light0Enable ? 1 : 0, _light1Enable ? 1 : 0, _light2Enable ? 1 : 0);
        }

        /// <summary>
        /// Every index is passed to the fixed-function light, but only lights 0..2 have shader
        /// registers.
        /// </summary>
        public override void SetLight(int index, ref Light light)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            var d3dLight = new D3D9.Light
            {
                Type = (global::SharpDX.Direct3D9.LightType)light.Type,
                Diffuse = (Color4)light.Diffuse,
                Ambient = (Color4)light.Ambient,
                Specular = (Color4)light.Specular,
                Position = light.Position,
                Direction = light.Direction,
                Range = light.Range
            };

            _device.SetLight(index, ref d3dLight);
            if (index >= 0 && index <= 2)
            {
                // Start register is 9 + index × 5; e.g. index 2 starts at 19 and fills 19..23.
                SetPixelShaderConstantFromLight(_pscoLight0 + index * 5, ref light);
            }
        }
        /// <summary>
        /// The five registers are written in this order: diffuse, specular, ambient, then direction
        /// with range in w, then position with w set to 0.
        /// </summary>
        private void SetPixelShaderConstantFromLight(int start, ref Light light)
        {
            SetPixelShaderConstantFromColor3(start++, ref light.Diffuse);
            SetPixelShaderConstantFromColor3(start++, ref light.Specular);
            SetPixelShaderConstantFromColor3(start++, ref light.Ambient);
            SetPixelShaderConstantFromValues(start++, light.Direction.X, light.Direction.Y, light.Direction.Z, light.Range);
            SetPixelShaderConstantFromValues(start++, light.Position.X, light.Position.Y, light.Position.Z, 0);
        }

        /// <summary>
        /// Indices above 2 change only the device light; their shader flags do not exist, though
        /// the flag register is still re-uploaded.
        /// </summary>
        public override void EnableLight(int index, bool enable)
        {
            _device.EnableLight(index, enable);

            if (index == 0)
                _light0Enable = enable;
            else if (index == 1)
                _light1Enable = enable;
            else if (index == 2)
                _light2Enable = enable;

            UpdateLightEnableFlags();
        }

        public override bool IsLightEnabled(int index)
        {
            return _device.IsLightEnabled(index);
        }

        /// <summary>
        /// Writes an RGB colour with the extra value in w, which SetMaterial uses to carry alpha
        /// and specular power alongside their colours.
        /// </summary>
        private void SetPixelShaderConstantFromColor3(int index, ref Color3 color, float other = 0)
        {
            SetPixelShaderConstantFromValues(index, color.Red, color.Green, color.Blue, other);
        }
        /// <summary>
        /// Fills the shared _f4 buffer and uploads it as a single register; the lock keeps two
        /// callers from mixing their values in the buffer before upload.
        /// </summary>
        private void SetPixelShaderConstantFromValues(int index, float f0, float f1 = 0, float f2 = 0, float f3 = 0)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            lock (_f4)
            {
                _f4[0] = f0;
                _f4[1] = f1;
                _f4[2] = f2;
                _f4[3] = f3;
                _device.SetPixelShaderConstant(index, _f4);
            }
        }

        /// <summary>
        /// The material goes to the fixed-function pipeline and to pixel shader registers 4..7;
        /// diffuse alpha is carried in w of register 4 and specular power in w of register 5.
        /// </summary>
        protected override void SetMaterial(ref Material newValue)
        {
            var material = new D3D9.Material
            {
                Ambient = (Color4)newValue.Ambient,
                Diffuse = new Color4(newValue.Diffuse, newValue.Alpha),
                Specular = (Color4)newValue.Specular,
                Emissive = (Color4)newValue.Emissive,
                Power = newValue.Power,
            };

            _device.Material = material;

            int index = _pscoMaterial;
            SetPixelShaderConstantFromColor3(index++, ref newValue.Diffuse, newValue.Alpha);
            SetPixelShaderConstantFromColor3(index++, ref newValue.Specular, newValue.Power);
            SetPixelShaderConstantFromColor3(index++, ref newValue.Ambient);
            SetPixelShaderConstantFromColor3(index++, ref newValue.Emissive);
        }

        /// <summary>
        /// The four factors fill register 8 as ambient, diffuse, specular and specular power.
        /// </summary>
        protected override void SetMaterialFactors(ref MaterialFactors newValue)
        {
            SetPixelShaderConstantFromValues(_pscoMaterialFactors, newValue.AmbientFactor, newValue.DiffuseFactor, newValue.SpecularFactor, newValue.SpecularPower);
        }

        /// <summary>
        /// Translates each engine flag to its Direct3D counterpart; with no flags set nothing is
        /// selected, and the colour is converted from float RGBA to BGRA.
        /// </summary>
        public override void Clear(ClearFlags flags, Color4 color, float depth, int stensil)
        {
            D3D9.ClearFlags d3dFlags = 0;
            if (flags.HasFlag(ClearFlags.RenderTarget))
                d3dFlags |= D3D9.ClearFlags.Target;
            if (flags.HasFlag(ClearFlags.Depth))
                d3dFlags |= D3D9.ClearFlags.ZBuffer;
            if (flags.HasFlag(ClearFlags.Stensil))
                d3dFlags |= D3D9.ClearFlags.Stencil;

            _device.Clear(d3dFlags, new ColorBGRA(color.ToArray()), depth, stensil);
        }

        public IndexBuffer Indices
        {
            get { return _device.Indices; }
            set { _device.Indices = value; }
        }

        /// <summary>
        /// A cube texture takes only width as its edge length, so height is validated but not used
        /// for cubes. A level count of 0 is accepted.
        /// </summary>
        public BaseTexture CreateTexture(bool isCube, int width, int height, int levelCount, Usage usage, D3D9.Format format, Pool pool)
        {
            if (width <= 0)
                throw new ArgumentOutOfRangeException("width");
            if (height <= 0)
                throw new ArgumentOutOfRangeException("height");
            if (levelCount < 0)
                throw new ArgumentOutOfRangeException("levelCount");

            if (!isCube)
                return new Texture(_device, width, height, levelCount, usage, format, pool);
            else
                return new CubeTexture(_device, width, levelCount, usage, format, pool);
        }

        internal void UpdateTexture(BaseTexture source, BaseTexture destination)
        {
            _device.UpdateTexture(source, destination);
        }

        /// <summary>
        /// For a RenderTexture9, the sampler is set to linear filtering with wrap addressing, two
        /// texture coordinates are transformed, and sRGB sampling is turned on only when both the
        /// texture and the settings use sRGB. Anything else, including null, unbinds the stage.
        /// </summary>
        protected override void ApplyTexture(int stage, IRenderTexture texture)
        {
            if (stage < 0)
                throw new ArgumentOutOfRangeException("stage");

            var tex = texture as RenderTexture9;
            if (tex != null)
            {
                SetSamplerState(stage,
                                (ColorBGRA)Color.Black, TextureAddress.Wrap, TextureAddress.Wrap, TextureAddress.Wrap,
                                TextureFilter.Linear, TextureFilter.Linear, TextureFilter.Linear);
                // Count2 makes the texture transform apply to two-component coordinates.
                SetTextureStageState(stage, SharpDX.Direct3D9.TextureStage.TextureTransformFlags, SharpDX.Direct3D9.TextureTransform.Count2);
                _device.SetSamplerState(stage, SharpDX.Direct3D9.SamplerState.SRGBTexture, texture.IsSRGB && settings.UseSRgb ? 1 : 0);

                SetTexture(stage, tex.Texture);
            }
            else
                SetTexture(stage, null); // remove a texture from device
        }

        /// <summary>
        /// Besides binding the texture, keeps the pixel shader texture-enable flags in step; stages
        /// 8 and above are bound without any flag change.
        /// </summary>
        private void SetTexture(int stage, BaseTexture texture)
        {
            if (stage < 0)
                throw new ArgumentOutOfRangeException("stage");

            _device.SetTexture(stage, texture);

            // update pixel shader const to use correct shading pass
            if (stage >= 0 && stage < 4)
            {
                // Example: stage 2 set to a texture writes 1 into element 2 and uploads register
                // 2; stage 5 writes element 1 of the second array and uploads register 3.
                _textureEnableFlags1[stage] = texture != null ? 1 : 0;
                _device.SetPixelShaderConstant(_pscoEnabledTextures1, _textureEnableFlags1);
            }
            if (stage >= 4 && stage < 8)
            {
                _textureEnableFlags2[stage - 4] = texture != null ? 1 : 0;
                _device.SetPixelShaderConstant(_pscoEnabledTextures2, _textureEnableFlags2);
            }
        }

        /// <summary>
        /// Textures are cached in Resources by key; a new key produces an empty RenderTexture9 tied
        /// to this device.
        /// </summary>
        public override IRenderTexture GetOrCreateTexture(string key)
        {
            return GetOrCreateTexture9(key);
        }
        public RenderTexture9 GetOrCreateTexture9(string key)
        {
            return Resources.GetOrCreateResource(key, () => new RenderTexture9(this));
        }

        public override void Present()
        {
            _device.Present();
        }

        public void SetRenderTarget(int index, Surface surface)
        {
            _device.SetRenderTarget(index, surface);
        }

        public Surface GetRenderTarget(int index)
        {
            return _device.GetRenderTarget(index);
        }

        /// <summary>
        /// Creates the hit-test surfaces on first use after creation or a resize, matching the
        /// current target sizes and formats but without multisampling and lockable, so the results
        /// can be read back from them.
        /// </summary>
        public Surface GetHitTestRenderTarget()
        {
            // If only one of the pair exists, both are disposed and rebuilt, so they are always
            // created together at the same size.
            if (_renderTargetHitTest == null || _depthHitTest == null)
            {
                Utilities.Dispose(ref _renderTargetHitTest);
                Utilities.Dispose(ref _depthHitTest);

                using (var rt = _device.GetRenderTarget(0))
                {
                    var descr = rt.Description;
                    _renderTargetHitTest = Surface.CreateRenderTarget(_device, descr.Width, descr.Height, descr.Format,
                                                                        MultisampleType.None, 0, true);
                }

                using (var ds = _device.DepthStencilSurface)
                {
                    var descr = ds.Description;
                    _depthHitTest = Surface.CreateDepthStencil(_device, descr.Width, descr.Height, descr.Format,
                                                                MultisampleType.None, 0, true);
                }
            }

            return _renderTargetHitTest;
        }

        /// <summary>
        /// Rejects non-positive sizes and a negative quality before creating the surface on this
        /// device.
        /// </summary>
        public Surface CreateRenderTarget(int width, int height, D3D9.Format format, MultisampleType multisampleType, int multisampleQuality, bool lockable)
        {
            if (width <= 0)
                throw new ArgumentOutOfRangeException("width");
            if (height <= 0)
                throw new ArgumentOutOfRangeException("height");
            if (multisampleQuality < 0)
                throw new ArgumentOutOfRangeException("multisampleQuality");

            return Surface.CreateRenderTarget(_device, width, height, format, multisampleType, multisampleQuality, lockable);
        }

        /// <summary>
        /// Sets all filters, all three address modes and the border colour for one sampler in a
        /// single call.
        /// </summary>
        public void SetSamplerState(int sampler, ColorBGRA borderColor,
                                    TextureAddress AddrU, TextureAddress AddrV, TextureAddress AddrW,
                                    TextureFilter minFilter, TextureFilter magFilter, TextureFilter mipFilter)
        {
            if (sampler < 0)
                throw new ArgumentOutOfRangeException("sampler");

            _device.SetSamplerState(sampler, SharpDX.Direct3D9.SamplerState.MinFilter, minFilter);
            _device.SetSamplerState(sampler, SharpDX.Direct3D9.SamplerState.MipFilter, mipFilter);
            _device.SetSamplerState(sampler, SharpDX.Direct3D9.SamplerState.MagFilter, magFilter);

            _device.SetSamplerState(sampler, SharpDX.Direct3D9.SamplerState.AddressU, AddrU);
            _device.SetSamplerState(sampler, SharpDX.Direct3D9.SamplerState.AddressV, AddrV);
            _device.SetSamplerState(sampler, SharpDX.Direct3D9.SamplerState.AddressW, AddrW);
            _device.SetSamplerState(sampler, SharpDX.Direct3D9.SamplerState.BorderColor, borderColor.ToBgra());
        }

        public void SetTextureStageState(int stage, SharpDX.Direct3D9.TextureStage textureStage, TextureTransform textureTransform)
        {
            if (stage < 0)
                throw new ArgumentOutOfRangeException("stage");

            _device.SetTextureStageState(stage, textureStage, textureTransform);
        }

        public TextureTransform GetTextureStageState(int stage, SharpDX.Direct3D9.TextureStage textureStage)
        {
            if (stage < 0)
                throw new ArgumentOutOfRangeException("stage");

            return (TextureTransform)_device.GetTextureStageState(stage, textureStage);
        }

        /// <summary>
        /// Only the five listed primitive types are supported; any other value throws.
        /// </summary>
        private D3D9.PrimitiveType ToD3DPrimitiveType(PrimitiveType primitiveType)
        {
            switch (primitiveType)
            {
                case PrimitiveType.PointList: return D3D9.PrimitiveType.PointList;
                case PrimitiveType.LineList: return D3D9.PrimitiveType.LineList;
                case PrimitiveType.LineStrip: return D3D9.PrimitiveType.LineStrip;
                case PrimitiveType.TriangleList: return D3D9.PrimitiveType.TriangleList;
                case PrimitiveType.TriangleStrip: return D3D9.PrimitiveType.TriangleStrip;
                default:
                    throw new ArgumentException(Localizable.StrUnsupportedPrimitiveType);
            }
        }

        public override void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            if (startVertex < 0)
                throw new ArgumentOutOfRangeException("startVertex");
            if (primitiveCount < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");

            _device.DrawPrimitives(ToD3DPrimitiveType(primitiveType), startVertex, primitiveCount);
        }

        /// <summary>
        /// The vertex declaration for T is created or fetched and made current first, so the data
        /// in primitives is read with the matching layout and shaders.
        /// </summary>
        public override void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] primitives, string shaderNormal, string shaderHitTest)
        {
            if (primitiveCount < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");

            var vertDecl = RenderVertexDeclaration9.GetOrCreateAndRegister<T>(this, shaderNormal, shaderHitTest);
            vertDecl.SetCurrent();

            _device.DrawUserPrimitives(ToD3DPrimitiveType(primitiveType), primitiveCount, primitives);
        }

        public override void DrawIndexedPrimitive(PrimitiveType primitiveType, int startVertex, int numVertices, int startIndex, int primitiveCount)
        {
            if (startVertex < 0)
                throw new ArgumentOutOfRangeException("startVertex");
            if (numVertices < 0)
                throw new ArgumentOutOfRangeException("numVertices");
            if (startIndex < 0)
                throw new ArgumentOutOfRangeException("startIndex");
            if (primitiveCount < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");

            // The base vertex index is always 0, so startVertex acts only as the minimum vertex
            // index.
            _device.DrawIndexedPrimitive(ToD3DPrimitiveType(primitiveType), 0, startVertex, numVertices, startIndex, primitiveCount);
        }

        /// <summary>
        /// Draws instanceCount copies of stream 0 using per-instance data from stream 1, beginning
        /// at startInstance. Whatever path runs, stream 1 and the stream frequencies are put back
        /// afterwards.
        /// </summary>
        public override void DrawPrimitiveInstanced(PrimitiveType primitiveType, int startVertex, int numVertices, int startInstance, int instanceCount)
        {
            if (startVertex < 0)
                throw new ArgumentOutOfRangeException("startVertex");
            if (numVertices < 0)
                throw new ArgumentOutOfRangeException("numVertices");
            if (startInstance < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");
            if (instanceCount < 0)
                throw new ArgumentOutOfRangeException("instanceCount");

            // buffer receives a reference from GetStreamSource, which the finally block releases
            // even when a draw throws.
            VertexBuffer buffer = null;
            int offset = 0, stride = 0;
            try
            {
                if (this.SupportsInstancing)
                {
                    // Stream 0 repeats its geometry instanceCount times, while stream 1 advances
                    // one element per instance.
                    _device.SetStreamSourceFrequency(0, instanceCount, StreamSource.IndexedData);
                    _device.SetStreamSourceFrequency(1, 1, StreamSource.InstanceData);
                    // A non-zero start instance is handled by binding stream 1 at stride ×
                    // startInstance, e.g. stride 32 and startInstance 3 start at byte 96.
                    if (startInstance != 0)
                    {
                        _device.GetStreamSource(1, out buffer, out offset, out stride);
                        _device.SetStreamSource(1, buffer, stride * startInstance, stride);
                    }

                    _device.DrawPrimitives(ToD3DPrimitiveType(primitiveType), startVertex, numVertices);

                    // Both streams are returned to a frequency of 1 so later non-instanced draws
                    // read the streams normally.
                    if (startInstance != 0)
                        _device.SetStreamSource(1, buffer, offset, stride);
                    _device.SetStreamSourceFrequency(0, 1, StreamSource.IndexedData);
                    _device.SetStreamSourceFrequency(1, 1, StreamSource.IndexedData);
                }
                else
                {
                    // Fallback without hardware instancing: one draw per instance, with stream 1
                    // bound at that instance's element and a stride of 0 so every vertex of the
                    // draw reads the same instance data.
                    _device.GetStreamSource(1, out buffer, out offset, out stride);
                    for (int i = 0; i < instanceCount; i++)
                    {
                        // Example: offset 0, stride 32, startInstance 2 and i 1 bind stream 1 at
                        // byte 96.
                        _device.SetStreamSource(1, buffer, offset + stride * (startInstance + i), 0);
                        _device.DrawPrimitives(ToD3DPrimitiveType(primitiveType), startVertex, numVertices);
                    }
                    _device.SetStreamSource(1, buffer, offset, stride);
                }
            }
            finally
            {
                // Releases only the extra reference taken by GetStreamSource; the device keeps the
                // stream 1 binding restored above.
                Utilities.Dispose(ref buffer);
            }
        }

        /// <summary>
        /// Indexed variant of the same scheme: stream frequencies on vertex shader 3.0 hardware, a
        /// loop of single-instance draws otherwise, with stream 1 and frequencies restored
        /// afterwards.
        /// </summary>
        public override void DrawIndexedPrimitiveInstanced(PrimitiveType primitiveType, int startVertex, int numVertices, int startIndex, int primitiveCount, int startInstance, int instanceCount)
        {
            if (startVertex < 0)
                throw new ArgumentOutOfRangeException("startVertex");
            if (numVertices < 0)
                throw new ArgumentOutOfRangeException("numVertices");
            if (startIndex < 0)
                throw new ArgumentOutOfRangeException("startIndex");
            if (primitiveCount < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");
            if (startInstance < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");
            if (instanceCount < 0)
                throw new ArgumentOutOfRangeException("instanceCount");

            VertexBuffer buffer = null;
            int offset = 0, stride = 0;
            try
            {
                // The hardware path here matches DrawPrimitiveInstanced, but draws with
                // DrawIndexedPrimitive using base vertex 0.
                if (this.SupportsInstancing)
                {
                    _device.SetStreamSourceFrequency(0, instanceCount, StreamSource.IndexedData);
                    _device.SetStreamSourceFrequency(1, 1, StreamSource.InstanceData);
                    if (startInstance != 0)
                    {
                        _device.GetStreamSource(1, out buffer, out offset, out stride);
                        _device.SetStreamSource(1, buffer, stride * startInstance, stride);
                    }

                    _device.DrawIndexedPrimitive(ToD3DPrimitiveType(primitiveType), 0, startVertex, numVertices, startIndex, primitiveCount);

                    if (startInstance != 0)
                        _device.SetStreamSource(1, buffer, offset, stride);
                    _device.SetStreamSourceFrequency(0, 1, StreamSource.IndexedData);
                    _device.SetStreamSourceFrequency(1, 1, StreamSource.IndexedData);
                }
                else
                {
                    // Each loop iteration points stream 1 at one instance with stride 0 and issues
                    // the full indexed draw for it.
                    _device.GetStreamSource(1, out buffer, out offset, out stride);
                    for (int i = 0; i < instanceCount; i++)
                    {
                        _device.SetStreamSource(1, buffer, offset + stride * (startInstance + i), 0);
                        _device.DrawIndexedPrimitive(ToD3DPrimitiveType(primitiveType), 0, startVertex, numVertices, startIndex, primitiveCount);
                    }
                    _device.SetStreamSource(1, buffer, offset, stride);
                }
            }
            finally
            {
                Utilities.Dispose(ref buffer);
            }
        }

        #region Debugging D3DShader

        /// <summary>
        /// Reads float4 registers 0..11 of the vertex shader and 0..12 of the pixel shader and
        /// discards the values; no device state is changed.
        /// </summary>
        public void DumpShaderRegisters()
        {
            // vertex shader registers
            for (int i = 0; i < _vscoViewDir; i++)
            {
                _device.GetVertexShaderFloatConstant(i, 4);
            }

            // pixel shader registers
            for (int i = 0; i < _vscoProjTrans; i++)
            {
                _device.GetPixelShaderFloatConstant(i, 4);
            }

        }

        #endregion Debugging

        /// <summary>
        /// Vertex layouts are created or fetched through RenderVertexDeclaration9, keyed by format
        /// or vertex types together with the two shader names.
        /// </summary>
        public override IRenderVertexLayout GetOrCreateVertexLayout(FaceList.Format format, string shaderNormal, string shaderHitTest)
        {
            return RenderVertexDeclaration9.GetOrCreateAndRegister(this, format, shaderNormal, shaderHitTest);
        }

        public override IRenderVertexLayout GetOrCreateVertexLayout<TVertex>(string shaderNormal, string shaderHitTest)
        {
            return RenderVertexDeclaration9.GetOrCreateAndRegister<TVertex>(this, shaderNormal, shaderHitTest);
        }

        public override IRenderVertexLayout GetOrCreateVertexLayout<TVertex, TInstance>(string shaderNormal, string shaderHitTest)
        {
            return RenderVertexDeclaration9.GetOrCreateAndRegister<TVertex, TInstance>(this, shaderNormal, shaderHitTest);
        }

        /// <summary>
        /// Vertex and index buffers are cached in Resources by key and start out empty, bound to
        /// this device.
        /// </summary>
        public override IRenderVertexBuffer GetOrCreateVertexBuffer(string key)
        {
            return Resources.GetOrCreateResource(key, () => new RenderVertexBuffer9(this));
        }

        public override IRenderIndexBuffer GetOrCreateIndexBuffer(string key)
        {
            return Resources.GetOrCreateResource(key, () => new RenderIndexBuffer9(this));
        }

        /// <summary>
        /// Toggles gamma conversion on render target writes; used only by the hit-test helper
        /// around hit-test rendering.
        /// </summary>
        private void EnableSRrbRendering(bool enable)
        {
            _device.SetRenderState(D3D9.RenderState.SRGBWriteEnable, enable);
        }

        /// <summary>
        /// The returned object must be disposed to return to normal rendering; until then draws go
        /// to the hit-test surfaces.
        /// </summary>
        public override IDisposable SwitchToHitTestRendering(HitMode mode)
        {
            return new HitTestRenderingHelper(this, mode);
        }

        /// <summary>
        /// Switches the device into hit-test rendering when constructed and back when disposed. It
        /// owns the references to the previous render target and depth surface and releases them
        /// only after rebinding them.
        /// </summary>
        private class HitTestRenderingHelper : IDisposable
        {
            private RenderDevice9 _device;
            private Surface _oldRenderTarget;
            private Surface _oldDepthStensil;
            private Viewport _oldViewport;

            public HitTestRenderingHelper(RenderDevice9 device, HitMode mode)
            {
                _device = device;

                // These getters return new references that this helper holds until Dispose, which
                // keeps the surfaces alive while the hit-test surfaces are bound.
                _oldRenderTarget = _device.GetRenderTarget(0);
                _oldDepthStensil = _device._device.DepthStencilSurface;
                _oldViewport = _device.Viewport;

                // Creates or reuses the hit-test surfaces; its return value is the render target,
                // and _depthHitTest is filled as a side effect, so this call must come before the
                // depth surface is swapped.
                var tempSurface = _device.GetHitTestRenderTarget();
                _device._device.DepthStencilSurface = _device._depthHitTest;
                _device.SetRenderTarget(0, tempSurface);
                // Binding a render target resets the viewport to the full surface, so the saved
                // viewport is set again afterwards.
                _device.Viewport = _oldViewport;

                // sRGB writing is disabled while hit-testing, so values written into the hit-test
                // surfaces are not gamma converted.
                _device._hitTestRendering = true;
                if (_device.settings.UseSRgb)
                {
                    _device.EnableSRrbRendering(false);
                }

                // Register 0 normally holds the global ambient colour; during hit-testing it gets
                // zero for point mode and (0.5, 0, 0, 1) for other modes.
                if (mode == HitMode.Point)
                    _device._device.SetPixelShaderConstant(_pscoGlobalAmbientColor, Vector4.Zero.ToArray());
                else
                    _device._device.SetPixelShaderConstant(_pscoGlobalAmbientColor, new Color4(0.5f, 0.0f, 0.0f, 1.0f).ToArray());
            }

            /// <summary>
            /// Restores in the reverse order of the constructor: depth surface, render target,
            /// viewport, ambient register, then sRGB writing. Each saved surface is released once
            /// the device holds its own reference again.
            /// </summary>
            public void Dispose()
            {
                if (_device != null)
                {
                    _device._hitTestRendering = false;

                    _device._device.DepthStencilSurface = _oldDepthStensil;
                    Utilities.Dispose(ref _oldDepthStensil);

                    _device.SetRenderTarget(0, _oldRenderTarget);
                    Utilities.Dispose(ref _oldRenderTarget);

                    _device.Viewport = _oldViewport;
                    // The ambient register is restored from the base GlobalAmbient value rather
                    // than from a saved copy.
                    _device._device.SetPixelShaderConstant(_pscoGlobalAmbientColor, _device.GlobalAmbient.ToArray());
                    if (_device.settings.UseSRgb)
                    {
                        _device.EnableSRrbRendering(true);
                    }

                    // Clearing _device makes a second Dispose a no-op, so the state is restored
                    // and the saved surfaces released only once.
                    _device = null;
                }
            }
        }

        /// <summary>
        /// A radius of 0 is allowed; the pixel-to-world scale must be strictly positive.
        /// </summary>
        public override HitTestParams CreateHitTestParams(HitMode mode, Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
        {
            if (wndAreaRadius < 0)
                throw new ArgumentOutOfRangeException("wndAreaRadius");
            if (pixelToWorldScale <= 0)
                throw new ArgumentOutOfRangeException("pixelToWorldScale");

            return new HitTestParams9(mode, this, ptWnd, wndAreaRadius, pixelToWorldScale, filter);
        }

        /// <summary>
        /// Always true for this device.
        /// </summary>
        public override bool IsPixelCentered
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always false for this device.
        /// </summary>
        public override bool SupportsNonIndexedInstancing
        {
            get
            {
                return false;
            }
        }


        #endregion Methods
    }

    #endregion RenderDevice9
}
