using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using SharpDX.DXGI;
using DXGIFormat = SharpDX.DXGI.Format;
using SharpDX.Direct3D11;
using CPUAccess = SharpDX.Direct3D11.CpuAccessFlags;
using Resource = SharpDX.Direct3D11.Resource;
using MapFlags = SharpDX.Direct3D11.MapFlags;
using CommonUtils.Geometry;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D;
using System.Runtime.InteropServices;
using System.Windows;
using DXVector2 = SharpDX.Vector2;
using DXVector4 = SharpDX.Vector4;
using DXColor4 = SharpDX.Color4;
using DXMatrix = SharpDX.Matrix;
using BufferD3D11 = SharpDX.Direct3D11.Buffer;
using System.Linq;

namespace Jalvador.Lib3D.Render
{
    class RenderDevice11 : RenderDevice
    {
        #region D3D Objects

        // loyout of render target and object IDs for picking and mouse hit-tests
        // Two chains of buffers are used in 2D library. The output buffer is desribed by
        // _swapchain, _renderTargetView and _depthStencilView. The second output buffer is
        // described by _renderTarget|Hit|HitTestCopy, _renderTargetView|Hit, _depthStencil|Hit|HitTestCopy and
        // _depthStencilViewHitTest. _renderTargetStage and _stageBuffer are used by BitmapSource infrastructure.

        /// <summary>
        /// Constant buffer bindings
        /// </summary>
        struct TransformsLocalToWorld
        {
            public DXMatrix _world;
            public DXMatrix _worldInvTr;
        }

        struct TransformsWorldToScreen
        {
            public DXMatrix _view;
            public DXVector4 _viewDir;
            public DXMatrix _proj;
            public DXMatrix _viewProj;
        }

        TransformsLocalToWorld _transLocalToWorld;
        TransformsWorldToScreen _transWorldToScreen;

        DXMatrix[] _transforms = new DXMatrix[11];
        DXMatrix[] _transTexture = new DXMatrix[8];

        SharpDX.DXGI.Factory _factory;

        // global (shared) render resources
        SharpDX.DXGI.SwapChain _swapChain;
        SharpDX.Direct3D11.Device _device;
        DeviceContext _deviceContext;

        Texture2D _renderTarget;
        RenderTargetView _renderTargetView;
        Texture2D _depthStensil;
        DepthStencilView _depthStensilView;

        SwapChainDescription _swapChainDescription = new SwapChainDescription
        {
            BufferCount = 1,
            IsWindowed = true,
            SwapEffect = SwapEffect.Discard,
            Usage = Usage.RenderTargetOutput,
        };

        // stage texture buffer for getting back rendered image data (capture video)
        Texture2D _renderTargetSS;
        Texture2D _renderTargetStage;

        SharpDX.Direct3D9.Direct3DEx _direct3D9;
        SharpDX.Direct3D9.DeviceEx _device9;
        SharpDX.Direct3D9.Texture _texture9;
        SharpDX.Direct3D9.Surface _surface9;

        /// <summary>
        /// Runtime dependent D3D object. Changes on entering and exiting hit-test rendering.
        /// </summary>
        bool _hitTestRendering;

        public bool HitTestRendering => _hitTestRendering;

        RenderShader11 _defaultShaderHitTest;
        public RenderShader11 DefaultShaderHitTest => _defaultShaderHitTest;
        RenderShader11 _currentShader;

        // Buffers used by hit-test rendering
        Texture2D _renderTargetHitTest, _renderTargetHitTestCopy;
        RenderTargetView _renderTargetViewHitTest;
        Texture2D _depthStencilHitTest, _depthStencilHitTestCopy;
        DepthStencilView _depthStencilViewHitTest;

        SamplerState _textureSampler;

        #endregion

        #region Transformations and Lights

        [StructLayout(LayoutKind.Sequential)]
        struct LightControl
        {
            public DXColor4 globalAmbientColor;
            public SharpDX.Bool4 enabledLights;
            public SharpDX.Bool4 enabledTextures1;
            public SharpDX.Bool4 enabledTextures2;
        }

        LightControl _lightControl = new LightControl();

        const int MaxNumLights = 3;

        /// <summary>
        /// Lights and properties of libraries's rendering pipeline
        /// </summary>
        Light[] _lights = new Light[MaxNumLights];

        /// <summary>
        /// DirectX objects
        /// </summary>
        BufferD3D11[] _bufLights = new BufferD3D11[MaxNumLights];

        #endregion

        BufferD3D11 _bufTransLocalToWorld;
        BufferD3D11 _bufTransWorldToScreen;
        BufferD3D11 _bufTransTexture;
        BufferD3D11 _bufMaterial;
        BufferD3D11 _bufLightingControl;

        #region State Helper

        /// <summary>
        /// Simplifies state switching i D3D11
        /// </summary>
        class StateHelper<TState, TStateDescription> : IDisposable
            where TState : class,IDisposable
            where TStateDescription : struct
        {
            public TStateDescription _currentDescription;
            TStateDescription _defaultDescription;
            Func<TStateDescription,TState> _stateCreator;
            Dictionary<TStateDescription, TState> _knownStates = new Dictionary<TStateDescription,TState>();

            public StateHelper(TStateDescription defaultDescription, Func<TStateDescription, TState> stateCreator)
            {
                _defaultDescription = _currentDescription = defaultDescription;
                _stateCreator = stateCreator;
            }

            public TState GetState()
            {
                if (_currentDescription.Equals(_defaultDescription))
                    return null;
                TState state;
                if (_knownStates.ContainsKey(_currentDescription))
                    state = _knownStates[_currentDescription];
                else
                    _knownStates[_currentDescription] = state = _stateCreator(_currentDescription);
                return state;
            }

            public void Dispose()
            {
                foreach (TState state in _knownStates.Values)
                    state.Dispose();
                _knownStates.Clear();
            }
        }

        StateHelper<DepthStencilState, DepthStencilStateDescription> _depthStensilStateHelper;
        StateHelper<RasterizerState, RasterizerStateDescription> _rasterizerStateHelper;

        class BlendStateHelper : IDisposable
        {
            SharpDX.Direct3D11.Device _device;

            public StateHelper<BlendState, RenderTargetBlendDescription> StateHelper { get; private set; }

            BlendStateDescription _blendDescr;

            public BlendStateHelper(SharpDX.Direct3D11.Device device)
            {
                _device = device;
                _blendDescr = BlendStateDescription.Default();
                StateHelper = new StateHelper<BlendState, RenderTargetBlendDescription>(_blendDescr.RenderTarget[0], CreateBlendState);
            }

            BlendState CreateBlendState(RenderTargetBlendDescription descr)
            {
                _blendDescr.RenderTarget[0] = descr;
                return new BlendState(_device, _blendDescr);
            }

            public void Dispose()
            {
                StateHelper.Dispose();
            }
        }

        BlendStateHelper _blendStateHelper;
        #endregion

        #region Primitives

        BufferD3D11 _bufUserVertices;

        #endregion

        #region Core 3D Interface

        public RenderDevice11(IntPtr hWnd, RenderDevice.Settings settings)
            : base(settings)
        {
            int i;
            _swapChainDescription.OutputHandle = hWnd;
            _swapChainDescription.SampleDescription = new SampleDescription(Math.Max(settings.MultiSampleCount, 1), Math.Max(settings.MultiSampleQuality,0));
            _swapChainDescription.ModeDescription = new ModeDescription(1, 1, new Rational(), DXGIFormat.B8G8R8A8_UNorm);

            DeviceCreationFlags deviceFlags = DeviceCreationFlags.None;
#if DEBUG
            deviceFlags |= DeviceCreationFlags.Debug;
#endif

            SharpDX.Direct3D11.Device.CreateWithSwapChain((settings.CreateMode == CreateMode.ForceDX11WARP)? DriverType.Warp : DriverType.Hardware, deviceFlags,
                _swapChainDescription, out _device, out _swapChain);
            _deviceContext = _device.ImmediateContext;

#if DEBUG
            {
                InfoQueue iq = _device.QueryInterface<InfoQueue>();
                iq.SetBreakOnCategory(MessageCategory.StateSetting, true);
                iq.SetBreakOnCategory(MessageCategory.StateCreation, true);
                iq.SetBreakOnCategory(MessageCategory.StateGetting, true);
                iq.SetBreakOnCategory(MessageCategory.ExecutionError, true);
                iq.SetBreakOnCategory(MessageCategory.Shaders, true);
                iq.SetBreakOnCategory(MessageCategory.Miscellaneous, true);
                iq.SetBreakOnCategory(MessageCategory.ResourceManipulation, true);
                iq.SetBreakOnCategory(MessageCategory.Cleanup, true);
            }
#endif
            // Create states
            _depthStensilStateHelper = new StateHelper<DepthStencilState, DepthStencilStateDescription>(DepthStencilStateDescription.Default(), descr => new DepthStencilState(_device, descr));
            _rasterizerStateHelper = new StateHelper<RasterizerState, RasterizerStateDescription>(RasterizerStateDescription.Default(), descr => new RasterizerState(_device, descr));
            _blendStateHelper = new BlendStateHelper(_device);

            _textureSampler = new SamplerState(_device, new SamplerStateDescription()
            {
                Filter = Filter.MinMagMipLinear,
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                AddressW = TextureAddressMode.Wrap,
                BorderColor = SharpDX.Color.Black,
                ComparisonFunction = Comparison.Never,
                MaximumAnisotropy = 16,
                MipLodBias = 0,
                MinimumLod = 0,
                MaximumLod = 16,
            });
            _deviceContext.PixelShader.SetSampler(0, _textureSampler);
            _deviceContext.PixelShader.SetSampler(1, _textureSampler);
            _deviceContext.PixelShader.SetSampler(2, _textureSampler);
            _deviceContext.PixelShader.SetSampler(3, _textureSampler);

            SetViewSize(false, 1, 1);

            _factory = _swapChain.GetParent<Factory>();
            _factory.MakeWindowAssociation(hWnd, WindowAssociationFlags.IgnoreAll);

            _hitTestRendering = false;
            _defaultShaderHitTest = new RenderShader11(this, "hit_test");
            _currentShader = null;

            for (i = 0; i < _transforms.Length; i++)
                _transforms[i] = DXMatrix.Identity;
            _transLocalToWorld = new TransformsLocalToWorld()
            {
                _world = DXMatrix.Identity,
                _worldInvTr = DXMatrix.Identity
            };
            _bufTransLocalToWorld = BufferD3D11.Create<TransformsLocalToWorld>(_device, BindFlags.ConstantBuffer, ref _transLocalToWorld);
            _deviceContext.VertexShader.SetConstantBuffer(0, _bufTransLocalToWorld);

            _transWorldToScreen = new TransformsWorldToScreen()
            {
                _view = DXMatrix.Identity,
                _viewDir = new DXVector4(0,0, 1,0),
                _proj = DXMatrix.Identity,
                _viewProj = DXMatrix.Identity,
            };
            _bufTransWorldToScreen = BufferD3D11.Create<TransformsWorldToScreen>(_device, BindFlags.ConstantBuffer, ref _transWorldToScreen);
            _deviceContext.VertexShader.SetConstantBuffer(1, _bufTransWorldToScreen);

            for (i = 0; i < _transTexture.Length; i++)
                _transTexture[i] = DXMatrix.Identity;
            _bufTransTexture = BufferD3D11.Create(_device, BindFlags.ConstantBuffer, _transTexture);
            _deviceContext.VertexShader.SetConstantBuffer(2, _bufTransTexture);

            _bufLightingControl = BufferD3D11.Create<LightControl>(_device, BindFlags.ConstantBuffer, ref _lightControl);
            _deviceContext.PixelShader.SetConstantBuffer(0, _bufLightingControl);

            _bufMaterial = BufferD3D11.Create(_device, BindFlags.ConstantBuffer, ref _material);
            _deviceContext.PixelShader.SetConstantBuffer(1, _bufMaterial);

            for (i = 0; i < MaxNumLights; i++)
            {
                _bufLights[i] = BufferD3D11.Create(_device, BindFlags.ConstantBuffer, ref _lights[i]);
                _deviceContext.PixelShader.SetConstantBuffer(2 + i, _bufLights[i]);
            }

            InitStockStates();

            InitializeDefaults();
        }

        public override void Dispose()
        {
            _rasterizerStateHelper.Dispose();
            _depthStensilStateHelper.Dispose();
            _blendStateHelper.Dispose();

            Utilities.Dispose(ref _renderTargetStage);
            Utilities.Dispose(ref _renderTargetSS);
            Utilities.Dispose(ref _renderTarget);
            Utilities.Dispose(ref _renderTargetView);
            Utilities.Dispose(ref _depthStensil);
            Utilities.Dispose(ref _depthStensilView);
            Utilities.Dispose(ref _renderTargetHitTestCopy);
            Utilities.Dispose(ref _renderTargetHitTest);
            Utilities.Dispose(ref _renderTargetViewHitTest);
            Utilities.Dispose(ref _depthStencilHitTestCopy);
            Utilities.Dispose(ref _depthStencilHitTest);
            Utilities.Dispose(ref _depthStencilViewHitTest);
            Utilities.Dispose(ref _defaultShaderHitTest);
            Utilities.Dispose(ref _bufUserVertices);
            for (int i = 0; i < MaxNumLights; i++)
                Utilities.Dispose(ref _bufLights[i]);
            Utilities.Dispose(ref _bufLightingControl);
            Utilities.Dispose(ref _bufMaterial);
            Utilities.Dispose(ref _bufTransTexture);
            Utilities.Dispose(ref _bufTransWorldToScreen);
            Utilities.Dispose(ref _bufTransLocalToWorld);

            Utilities.Dispose(ref _swapChain);
            Utilities.Dispose(ref _textureSampler);
            if(_deviceContext != null)
            {
                _deviceContext.ClearState();
                _deviceContext.Flush();
            }
            Utilities.Dispose(ref _deviceContext);
            Utilities.Dispose(ref _device);
            Utilities.Dispose(ref _factory);
            Utilities.Dispose(ref _surface9);
            Utilities.Dispose(ref _texture9);
            Utilities.Dispose(ref _device9);
            Utilities.Dispose(ref _direct3D9);
            base.Dispose();
        }

        public override void DumpInfo(System.IO.TextWriter writer)
        {
            writer.WriteLine("D3DDeviceType=RenderDevice11");
            writer.WriteLine("D3D11FeatureLevel=" + _device.FeatureLevel);
            using (SharpDX.DXGI.Device dxgiDevice = _device.QueryInterface<SharpDX.DXGI.Device>())
            {
                SharpDX.DXGI.AdapterDescription adapterDescr = dxgiDevice.Adapter.Description;
                writer.WriteLine("D3D11Description=" + adapterDescr.Description);
                writer.WriteLine("D3D11DeviceId=" + adapterDescr.DeviceId);
                writer.WriteLine("D3D11Revision=" + adapterDescr.Revision);
                writer.WriteLine("D3D11SubsystemId=" + adapterDescr.SubsystemId);
                writer.WriteLine("D3D11VendorId=" + adapterDescr.VendorId);
                writer.WriteLine("D3D11DedicatedSystemMemory=" + adapterDescr.DedicatedSystemMemory);
                writer.WriteLine("D3D11DedicatedVideoMemory=" + adapterDescr.DedicatedVideoMemory);
                writer.WriteLine("D3D11SharedSystemMemory=" + adapterDescr.SharedSystemMemory);
            }

            if(_direct3D9 != null)
                RenderDevice9.DumpD3D9Info(writer, _direct3D9.Adapters[0].Details);
        }

        public override void SetViewSize(bool reset, int width, int height)
        {
            if (width <= 0)
                width = 1;
            if (height <= 0)
                height = 1;

            if (reset || _renderTarget == null || _renderTarget.Description.Width < width || _renderTarget.Description.Height < height)
            {
                int newWidth = reset || _renderTarget == null ? width : BiggerOrRounded(_renderTarget.Description.Width, width);
                int newHeight = reset || _renderTarget == null ? height : BiggerOrRounded(_renderTarget.Description.Height, height);

                // Remove old buffers and resize
                _deviceContext.OutputMerger.SetRenderTargets((DepthStencilView)null, (RenderTargetView)null);
                Utilities.Dispose(ref _surface9);
                Utilities.Dispose(ref _texture9);

                Utilities.Dispose(ref _renderTargetStage);
                Utilities.Dispose(ref _renderTargetSS);
                Utilities.Dispose(ref _renderTarget);
                Utilities.Dispose(ref _renderTargetView);
                Utilities.Dispose(ref _depthStensil);
                Utilities.Dispose(ref _depthStensilView);
                Utilities.Dispose(ref _renderTargetHitTestCopy);
                Utilities.Dispose(ref _renderTargetHitTest);
                Utilities.Dispose(ref _renderTargetViewHitTest);
                Utilities.Dispose(ref _depthStencilHitTestCopy);
                Utilities.Dispose(ref _depthStencilHitTest);
                Utilities.Dispose(ref _depthStencilViewHitTest);

                _swapChain.ResizeBuffers(_swapChainDescription.BufferCount, newWidth, newHeight, DXGIFormat.Unknown, SwapChainFlags.None);

                if (reset)
                    _renderTarget = _swapChain.GetBackBuffer<Texture2D>(0);
                else
                {
                    _renderTarget = _swapChain.GetBackBuffer<Texture2D>(0);

                    if(settings.CreateMode != CreateMode.ForceDX11WARP)
                    {
                        if (_direct3D9 == null)
                        {
                            try
                            {
                                _direct3D9 = new SharpDX.Direct3D9.Direct3DEx();
                            }
                            catch
                            {
                            }
                        }

                        // share render target
                        if (_direct3D9 != null)
                        {
                            if(_device9 == null)
                            {
                                SharpDX.Direct3D9.PresentParameters pp = new SharpDX.Direct3D9.PresentParameters(1, 1)
                                {
                                    Windowed = true,
                                    SwapEffect = SharpDX.Direct3D9.SwapEffect.Discard,
                                    DeviceWindowHandle = _swapChainDescription.OutputHandle,
                                    PresentationInterval = SharpDX.Direct3D9.PresentInterval.Default
                                };

                                _device9 = new SharpDX.Direct3D9.DeviceEx(_direct3D9, 0, SharpDX.Direct3D9.DeviceType.Hardware, IntPtr.Zero,
                                    SharpDX.Direct3D9.CreateFlags.FpuPreserve | SharpDX.Direct3D9.CreateFlags.HardwareVertexProcessing | SharpDX.Direct3D9.CreateFlags.Multithreaded, pp);
                            }

                            Utilities.Dispose(ref _surface9);
                            {
                                IntPtr sharedHandle = IntPtr.Zero;
                                _texture9 = new SharpDX.Direct3D9.Texture(_device9, newWidth, newHeight, 1, SharpDX.Direct3D9.Usage.RenderTarget, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Default, ref sharedHandle);
                                _surface9 = _texture9.GetSurfaceLevel(0);

                                _renderTargetSS = _device.OpenSharedResource<Texture2D>(sharedHandle);
                            }
                        }
                    }

                    // create render target used for staging (CreateBitmapSource)
                    if (_direct3D9 == null)
                    {
                        Texture2DDescription _stageDescr = _renderTarget.Description;
                        if(_stageDescr.SampleDescription.Count != 1)
                        {
                            _stageDescr.SampleDescription = new SampleDescription(1,0);
                            _renderTargetSS = new Texture2D(_device, _stageDescr);
                        }
                        _stageDescr.Usage = ResourceUsage.Staging;
                        _stageDescr.BindFlags = BindFlags.None;
                        _stageDescr.CpuAccessFlags = CPUAccess.Read;

                        _renderTargetStage = new Texture2D(_device, _stageDescr);
                    }
                }

                // create D3D main views and buffers
                _renderTargetView = settings.UseSRgb ?
                    new RenderTargetView(_device, _renderTarget, new RenderTargetViewDescription
                    {
                        Dimension = settings.MultiSampleCount > 1 ? RenderTargetViewDimension.Texture2DMultisampled : RenderTargetViewDimension.Texture2D,
                        Format = DXGIFormat.B8G8R8A8_UNorm_SRgb
                    })
                    : new RenderTargetView(_device, _renderTarget);

                _depthStensil = new Texture2D(_device, new Texture2DDescription()
                {
                    ArraySize = 1,
                    MipLevels = 1,
                    Width = newWidth,
                    Height = newHeight,
                    Format = DXGIFormat.D32_Float,
                    SampleDescription = _swapChainDescription.SampleDescription,
                    Usage = ResourceUsage.Default,
                    BindFlags = BindFlags.DepthStencil,
                    CpuAccessFlags = CpuAccessFlags.None,
                    OptionFlags = ResourceOptionFlags.None,
                });
                _depthStensilView = new DepthStencilView(_device, _depthStensil);

                _deviceContext.OutputMerger.SetRenderTargets(_depthStensilView, _renderTargetView);
            }

            Viewport = new Viewport(0, 0, width, height, 0, 1);

            base.SetViewSize(reset, width, height);
        }

        protected override void SetTransform(TransformType state, ref DXMatrix matrix)
        {
            int stateIndex = (int)state;
            _transforms[stateIndex] = matrix;
            DXMatrix m = matrix;
            m.Transpose();

            switch(state)
            {
                case TransformType.World:
                    _transLocalToWorld._world = m;
                    m = matrix;
                    m.Invert();
                    _transLocalToWorld._worldInvTr = m;
                    _deviceContext.UpdateSubresource(ref _transLocalToWorld, _bufTransLocalToWorld);
                    return;

                case TransformType.View:
                    _transWorldToScreen._view = m;
                    break;

                case TransformType.Projection:
                    _transWorldToScreen._proj = m;
                    break;

                default:
                    if (state >= TransformType.Texture0 && state <= TransformType._Last)
                    {
                        _transTexture[stateIndex - (int)TransformType.Texture0] = m;
                        _deviceContext.UpdateSubresource(_transTexture, _bufTransTexture);
                    }
                    return;
            }

            if (_transWorldToScreen._proj.M44 == 1f)
                _transWorldToScreen._viewDir = _transWorldToScreen._view.Row3;
            else
            {
                m = _transWorldToScreen._view;
                m.Invert();
                _transWorldToScreen._viewDir = m.Column4;
            }

            _transWorldToScreen._viewProj = _transWorldToScreen._proj * _transWorldToScreen._view;

            _deviceContext.UpdateSubresource(ref _transWorldToScreen, _bufTransWorldToScreen);
        }

        protected override void GetTransform(TransformType state, ref DXMatrix oldValue)
        {
            oldValue = _transforms[(int) state];
        }

        void UpdateRasterizerState()
        {
            _deviceContext.Rasterizer.State = _rasterizerStateHelper.GetState();
        }

        protected override void SetDepthStencilState(ref DepthStencilConfig newValue)
        {
            DepthStencilStateDescription descr = _depthStensilStateHelper._currentDescription;

            descr.IsDepthEnabled = newValue.DepthEnable;
            descr.DepthWriteMask = newValue.DepthWriteEnable? DepthWriteMask.All : DepthWriteMask.Zero;
            descr.DepthComparison = newValue.DepthFunc;
            descr.IsStencilEnabled = newValue.StencilEnable;
            descr.StencilReadMask = newValue.StencilReadMask;
            descr.StencilWriteMask = newValue.StencilWriteMask;
            UpdateStensilOperation(ref descr.FrontFace, ref newValue.StencilOpCW);
            UpdateStensilOperation(ref descr.BackFace, ref newValue.StencilOpCCW);
            _depthStensilStateHelper._currentDescription = descr;
            _deviceContext.OutputMerger.DepthStencilState = _depthStensilStateHelper.GetState();
        }

        void UpdateStensilOperation(ref DepthStencilOperationDescription dst, ref DepthStencilOp src)
        {
            dst.Comparison = src.CompareFunc;
            dst.DepthFailOperation = src.DepthFailOp;
            dst.FailOperation = src.FailOp;
            dst.PassOperation = src.PassOp;
        }

        protected override void GetDepthStencilState(ref DepthStencilConfig oldValue)
        {
            DepthStencilStateDescription descr = _depthStensilStateHelper._currentDescription;
            oldValue.DepthEnable = descr.IsDepthEnabled;
            oldValue.DepthWriteEnable = descr.DepthWriteMask == DepthWriteMask.All;
            oldValue.DepthFunc = descr.DepthComparison;
            oldValue.StencilEnable = descr.IsStencilEnabled;
            oldValue.StencilReadMask = descr.StencilReadMask;
            oldValue.StencilWriteMask = descr.StencilWriteMask;
            UpdateStensilOp(ref oldValue.StencilOpCW, ref descr.FrontFace);
            UpdateStensilOp(ref oldValue.StencilOpCCW, ref descr.BackFace);
        }

        void UpdateStensilOp(ref DepthStencilOp dst, ref DepthStencilOperationDescription src)
        {
            dst.CompareFunc = src.Comparison;
            dst.DepthFailOp = src.DepthFailOperation;
            dst.FailOp = src.FailOperation;
            dst.PassOp = src.PassOperation;
        }

        bool _drawPoints = false;

        protected override FillMode GetFillMode()
        {
            return _drawPoints ? RenderDevice.FillMode.Point : _rasterizerStateHelper._currentDescription.FillMode;
        }

        protected override void SetFillMode(FillMode newValue)
        {
            if(newValue == FillMode.Point)
            {
                _drawPoints = true;
            }
            else
            {
                _drawPoints = false;
                _rasterizerStateHelper._currentDescription.FillMode = newValue;
                UpdateRasterizerState();
            }
        }

        protected override CullMode GetCullMode()
        {
            return _rasterizerStateHelper._currentDescription.CullMode;
        }

        protected override void SetCullMode(CullMode newValue)
        {
            _rasterizerStateHelper._currentDescription.CullMode = newValue;
            UpdateRasterizerState();
        }

        protected override bool GetSmoothShading()
        {
            return _smoothShading;
        }

        protected override void SetSmoothShading(bool newValue)
        {
            // D3D11 does not supports flat shading - provide it in shader
        }


        protected override void SetBlendState(ref BlendingState newValue)
        {
            RenderTargetBlendDescription descr = _blendStateHelper.StateHelper._currentDescription;

            descr.IsBlendEnabled = newValue.Enable;
            descr.SourceBlend = newValue.SrcBlend;
            descr.DestinationBlend = newValue.DstBlend;
            descr.BlendOperation = newValue.BlendOp;
            descr.SourceAlphaBlend = newValue.SrcBlendAlpha;
            descr.DestinationAlphaBlend = newValue.DstBlendAlpha;
            descr.AlphaBlendOperation = newValue.BlendOpAlpha;
            descr.RenderTargetWriteMask = (ColorWriteMaskFlags)newValue.WriteMask;

            _blendStateHelper.StateHelper._currentDescription = descr;
            _deviceContext.OutputMerger.BlendState = _blendStateHelper.StateHelper.GetState();
        }

        protected override void GetBlendState(ref BlendingState oldValue)
        {
            RenderTargetBlendDescription descr = _blendStateHelper.StateHelper._currentDescription;

            oldValue.Enable = descr.IsBlendEnabled;
            oldValue.SrcBlend = descr.SourceBlend;
            oldValue.DstBlend = descr.DestinationBlend;
            oldValue.BlendOp = descr.BlendOperation;
            oldValue.SrcBlendAlpha = descr.SourceAlphaBlend;
            oldValue.DstBlendAlpha = descr.DestinationAlphaBlend;
            oldValue.BlendOpAlpha = descr.AlphaBlendOperation;
            oldValue.WriteMask = descr.RenderTargetWriteMask;
        }

        #endregion

        #region Light Configuration

        protected override bool GetLightingEnable()
        {
            return _lightControl.enabledLights[0];
        }

        protected override void SetLightingEnable(bool newValue)
        {
            SetBooleanFlagInLightControl(ref _lightControl.enabledLights, 0, newValue);
        }

        public override void SetLight(Int32 index, ref Light light)
        {
            _lights[index] = light;
            _deviceContext.UpdateSubresource(ref light, _bufLights[index]);
        }

        public override void EnableLight(Int32 index, Boolean enable)
        {
            SetBooleanFlagInLightControl(ref _lightControl.enabledLights, index + 1, enable);
        }

        public override Boolean IsLightEnabled(Int32 index)
        {
            return _lightControl.enabledLights[index + 1];
        }

        void SetBooleanFlagInLightControl(ref SharpDX.Bool4 booleanFlag, int index, bool value)
        {
            if(booleanFlag[index] != value)
            {
                booleanFlag[index] = value;
                _deviceContext.UpdateSubresource(ref _lightControl, _bufLightingControl);
            }
        }

        protected override void GetMaterial(ref Material oldValue) { }

        protected override void SetMaterial(ref Material newValue)
        {
            _deviceContext.UpdateSubresource(ref newValue, _bufMaterial);
        }

        protected override void GetGlobalAmbient(ref DXColor4 oldValue) { }

        protected override void SetGlobalAmbient(ref DXColor4 newValue)
        {
            _lightControl.globalAmbientColor = newValue;
            _deviceContext.UpdateSubresource(ref _lightControl, _bufLightingControl);
        }
        #endregion

        #region Rendering

        public override void BeginScene() { }

        public override void EndScene() { }

        public override void Clear(ClearFlags flags, DXColor4 color, float depth, Int32 stensil)
        {
            if (flags.HasFlag(ClearFlags.RenderTarget))
                _deviceContext.ClearRenderTargetView(_hitTestRendering ? _renderTargetViewHitTest : _renderTargetView, color);

            bool clearDepth = flags.HasFlag(ClearFlags.Depth), clearStencil = flags.HasFlag(ClearFlags.Stensil);
            if(clearDepth || clearStencil)
            {
                DepthStencilClearFlags dscFlags = (clearDepth ? DepthStencilClearFlags.Depth : 0)
                    | (clearStencil ? DepthStencilClearFlags.Stencil : 0);

                _deviceContext.ClearDepthStencilView(_hitTestRendering ? _depthStencilViewHitTest : _depthStensilView, dscFlags,
                    depth, (byte)(stensil & 255));
            }
        }

        static PrimitiveTopology Type2Topology(RenderDevice.PrimitiveType primitiveType)
        {
            switch (primitiveType)
            {
                case PrimitiveType.PointList:
                    return PrimitiveTopology.PointList;
                case PrimitiveType.LineList:
                    return PrimitiveTopology.LineList;
                case PrimitiveType.LineStrip:
                    return PrimitiveTopology.LineStrip;
                case PrimitiveType.TriangleList:
                    return PrimitiveTopology.TriangleList;
                case PrimitiveType.TriangleStrip:
                    return PrimitiveTopology.TriangleStrip;
            }

            throw new ArgumentException(Properties.Localizable.StrUnsupportedPrimitiveType);
        }

        static int CalcVertexCountFromPrimitiveCount(PrimitiveType primitiveType, int primitiveCount)
        {
            switch (primitiveType)
            {
                case PrimitiveType.PointList:
                    return primitiveCount;
                case PrimitiveType.LineList:
                    return primitiveCount * 2;
                case PrimitiveType.LineStrip:
                    return primitiveCount + 1;
                case PrimitiveType.TriangleList:
                    return primitiveCount * 3;
                case PrimitiveType.TriangleStrip:
                    return primitiveCount + 2;
            }

            throw new ArgumentException(Properties.Localizable.StrUnsupportedPrimitiveType);
        }

        public override void DrawPrimitives(PrimitiveType primitiveType, Int32 startVertex, Int32 primitiveCount)
        {
            _deviceContext.InputAssembler.PrimitiveTopology = Type2Topology(primitiveType);
            _deviceContext.Draw(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), startVertex);
        }

        public override void DrawUserPrimitives<T>(PrimitiveType primitiveType, Int32 primitiveCount, T[] primitives,
            string shaderNormal, string shaderHitTest)
        {
            int sizeOfVertex = Marshal.SizeOf(typeof(T));

            // Create or initialize the DX resource
            int vertexCount = CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount);
            int requiredSizeInBytes = vertexCount * sizeOfVertex;
            if (_bufUserVertices == null || _bufUserVertices.Description.SizeInBytes < requiredSizeInBytes)
            {
                Utilities.Dispose(ref _bufUserVertices);
                _bufUserVertices = BufferD3D11.Create(_device, BindFlags.VertexBuffer, primitives, requiredSizeInBytes, ResourceUsage.Dynamic, CpuAccessFlags.Write);
            }
            else
            {
                DataStream data;
                _deviceContext.MapSubresource(_bufUserVertices, MapMode.WriteDiscard, MapFlags.None, out data);
                data.WriteRange((T[])primitives, 0, vertexCount);
                data.Close();
                data.Dispose();
                _deviceContext.UnmapSubresource(_bufUserVertices, 0);
            }

            var inputLayout = RenderInputLayout11.GetOrCreateAndRegister<T>(this, shaderNormal, shaderHitTest);
            inputLayout.SetCurrent();
            _deviceContext.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(_bufUserVertices, sizeOfVertex, 0));
            DrawPrimitives(primitiveType, 0, primitiveCount);
        }

        public override void DrawIndexedPrimitive(PrimitiveType primitiveType, Int32 baseVertex, Int32 startVertex,
            Int32 numVertices, Int32 startIndex, Int32 primitiveCount)
        {
            _deviceContext.InputAssembler.PrimitiveTopology = Type2Topology(primitiveType);
            _deviceContext.DrawIndexed(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), startIndex, baseVertex);
        }

        public override void DrawIndexedPrimitiveInstanced(PrimitiveType primitiveType, Int32 baseVertex,
            Int32 startVertex, Int32 numVertices, Int32 startIndex, Int32 primitiveCount,
            Int32 startInstance, Int32 instanceCount)
        {
            _deviceContext.InputAssembler.PrimitiveTopology = Type2Topology(primitiveType);
            _deviceContext.DrawIndexedInstanced(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount),
                instanceCount, startIndex, baseVertex, startInstance);
        }

        ViewportF _viewport;

        public override Viewport Viewport
        {
            get
            {
                return new Viewport((int)_viewport.X, (int)_viewport.Y, (int)_viewport.Width, (int)_viewport.Height,
                    _viewport.MinDepth, _viewport.MaxDepth);
            }
            protected set
            {
                _viewport = value;
                _deviceContext.Rasterizer.SetViewport(value);
            }
        }

        public override void Present()
        {
            _swapChain.Present(1, PresentFlags.None);
        }

        #endregion

        #region Vertex buffers

        public BufferD3D11 CreateVertexBuffer<T>(T[] vertices, int sizeInBytes = 0,
            ResourceUsage usage = ResourceUsage.Default, CpuAccessFlags accessFlags = CpuAccessFlags.None)
            where T : struct
        {
            return BufferD3D11.Create<T>(_device, BindFlags.VertexBuffer, vertices, sizeInBytes, usage, accessFlags);
        }

        public BufferD3D11 CreateVertexBuffer(BufferDescription description)
        {
            return new BufferD3D11(_device, description);
        }

        public override IRenderVertexLayout GetOrCreateVertexLayout(FaceList.Format format,
            string shaderNormal, string shaderHitTest)
        {
            return RenderInputLayout11.GetOrCreateAndRegister(this, format, shaderNormal, shaderHitTest);
        }

        public override IRenderVertexLayout GetOrCreateVertexLayout<TVertex>(string shaderNormal, string shaderHitTest)
        {
            return RenderInputLayout11.GetOrCreateAndRegister<TVertex>(this, shaderNormal, shaderHitTest);
        }

        public override IRenderVertexLayout GetOrCreateVertexLayout<TVertex, TInstance>(string shaderNormal, string shaderHitTest)
        {
            return RenderInputLayout11.GetOrCreateAndRegister<TVertex, TInstance>(this, shaderNormal, shaderHitTest);
        }

        public override IRenderVertexBuffer GetOrCreateVertexBuffer(string key)
        {
            return Resources.GetOrCreateResource(key, () => new RenderVertexBuffer11(this));
        }

        internal void SetVertexBuffers(Int32 startSlot, VertexBufferBinding vertices)
        {
            _deviceContext.InputAssembler.SetVertexBuffers(startSlot, vertices);
        }

        internal void SetVertexBuffers(Int32 startSlot, params VertexBufferBinding[] vertices)
        {
            _deviceContext.InputAssembler.SetVertexBuffers(startSlot, vertices);
        }

        #endregion

        internal InputLayout CreateInputLayout(InputElement[] inputElements, byte[] bytecode)
        {
            return new InputLayout(_device, bytecode, inputElements);
        }

        internal void SetInputLayout(InputLayout layout)
        {
            _deviceContext.InputAssembler.InputLayout = layout;
        }

        #region Shaders

        internal RenderShader11 GetOrCreateShader(string baseName)
        {
            return Resources.GetOrCreateResource(baseName, () => new RenderShader11(this, baseName));
        }
        internal VertexShader CreateVertexShader(byte[] bytecode)
        {
            return new VertexShader(_device, bytecode);
        }

        internal PixelShader CreatePixelShader(byte[] bytecode)
        {
            return new PixelShader(_device, bytecode);
        }

        internal void SetShader(RenderShader11 shader)
        {
            if(_currentShader != shader)
            {
                _currentShader = shader;
                _deviceContext.VertexShader.Set(shader == null? null : shader.VS);
                _deviceContext.PixelShader.Set(shader == null? null : shader.PS);
            }
        }
        #endregion

        #region Index buffers

        public override IRenderIndexBuffer GetOrCreateIndexBuffer(string key)
        {
            return Resources.GetOrCreateResource(key, () => new RenderIndexBuffer11(this));
        }

        internal BufferD3D11 CreateIndexBuffer(int[] vertexIndices)
        {
            return BufferD3D11.Create(_device, BindFlags.IndexBuffer, vertexIndices);
        }

        internal void SetIndexBuffer(BufferD3D11 indexBuffer)
        {
            _deviceContext.InputAssembler.SetIndexBuffer(indexBuffer, DXGIFormat.R32_UInt, 0);
        }

        #endregion

        #region Transferring Image Data

        public override bool CanGetNativeD3D9Surface
        {
            get
            {
                return _surface9 != null;
            }
        }

        public override IntPtr GetRenderTargetNativePtr()
        {
            if (_surface9 == null)
                return IntPtr.Zero;

            if (settings.MultiSampleCount > 1)
                _deviceContext.ResolveSubresource(_renderTarget, 0, _renderTargetSS, 0, _renderTargetSS.Description.Format);
            else
                _deviceContext.CopyResource(_renderTarget, _renderTargetSS);
            _deviceContext.Flush();

            return _surface9.NativePointer;
        }
        
        public override BitmapSource CreateBitmapSource()
        {
            if (_renderTargetStage == null)
                return null;

            // Copy to stage buffer using staging buffer
            if(settings.MultiSampleCount > 1)
            {
                _deviceContext.ResolveSubresource(_renderTarget, 0, _renderTargetSS, 0, _renderTargetSS.Description.Format);
                _deviceContext.CopyResource(_renderTargetSS, _renderTargetStage);
            }
            else
                _deviceContext.CopyResource(_renderTarget, _renderTargetStage);
            _deviceContext.Flush();

            try
            {
                // MapSubresource locks the resource for CPU use. Last flush ensures that rendering
                // to _renderTargetSS (render target) completes as GPU commands
                DataBox map = _deviceContext.MapSubresource(_renderTargetStage, 0, MapMode.Read, MapFlags.None);

                Texture2DDescription descr = _renderTargetStage.Description;

                return BitmapSource.Create(
                    descr.Width,
                    descr.Height,
                    96, 96,
                    PixelFormats.Bgra32,
                    null,
                    map.DataPointer,
                    map.RowPitch * descr.Height,
                    map.RowPitch);
            }
            finally
            {
                _deviceContext.UnmapSubresource(_renderTargetStage, 0);
            }
        }

        #endregion

        #region Hit-testing rendering

        void EnableHitTestRendering()
        {
            // Create hit-test buffers, if not done yet
            if (_renderTargetHitTest == null || _renderTargetViewHitTest == null || _depthStensilStateHelper == null || _depthStencilViewHitTest == null)
            {
                Utilities.Dispose(ref _renderTargetHitTest);
                Utilities.Dispose(ref _renderTargetViewHitTest);
                Utilities.Dispose(ref _depthStencilHitTest);
                Utilities.Dispose(ref _depthStencilViewHitTest);
                Utilities.Dispose(ref _renderTargetHitTestCopy);
                Utilities.Dispose(ref _depthStencilHitTestCopy);

                Texture2DDescription descr = _renderTarget.Description;
                descr.OptionFlags = ResourceOptionFlags.None;
                descr.SampleDescription = new SampleDescription(1, 0);
                _renderTargetHitTest = new Texture2D(_device, descr);
                _renderTargetViewHitTest = new RenderTargetView(_device, _renderTargetHitTest);

                Texture2DDescription descrds = _depthStensil.Description;
                descrds.SampleDescription = new SampleDescription(1, 0);
                _depthStencilHitTest = new Texture2D(_device, descrds);
                _depthStencilViewHitTest = new DepthStencilView(_device, _depthStencilHitTest);
            }

            _deviceContext.OutputMerger.SetRenderTargets(_depthStencilViewHitTest, _renderTargetViewHitTest);
            _hitTestRendering = true;
        }

        void DisableHitTestRendering(HitMode mode)
        {
            _deviceContext.OutputMerger.SetRenderTargets(_depthStensilView, _renderTargetView);

            if(mode == HitMode.Object)
            {
                if (_renderTargetHitTestCopy == null)
                {
                    Texture2DDescription descr = _renderTargetHitTest.Description;
                    descr.Usage = ResourceUsage.Staging;
                    descr.CpuAccessFlags = CpuAccessFlags.Read;
                    descr.BindFlags = BindFlags.None;
                    _renderTargetHitTestCopy = new Texture2D(_device, descr);
                }

                _deviceContext.CopyResource(_renderTargetHitTest, _renderTargetHitTestCopy);
            }
            else
            {
                if(_depthStencilHitTestCopy == null)
                {
                    Texture2DDescription descr = _depthStencilHitTest.Description;
                    descr.Usage = ResourceUsage.Staging;
                    descr.CpuAccessFlags = CpuAccessFlags.Read;
                    descr.BindFlags = BindFlags.None;
                    _depthStencilHitTestCopy = new Texture2D(_device, descr);
                }

                _deviceContext.CopyResource(_depthStencilHitTest, _depthStencilHitTestCopy);
            }
            _hitTestRendering = false;
        }

        public override IDisposable SwitchToHitTestRendering(HitMode mode)
        {
            return new HitTestHelper(this, mode);
        }

        class HitTestHelper : IDisposable
        {
            private HitMode _mode;
            private RenderDevice11 _device;

            public HitTestHelper(RenderDevice11 device, HitMode mode)
            {
                _mode = mode;
                _device = device;
                _device.EnableHitTestRendering();
            }

            public void Dispose()
            {
                if(_device != null)
                {
                    _device.DisableHitTestRendering(_mode);
                    _device = null;
                }
            }
        }

        internal Texture2D GetHitTestBuffer(HitMode mode)
        {
            return mode == HitMode.Object ? _renderTargetHitTestCopy : _depthStencilHitTestCopy;
        }

        public override HitTestParams CreateHitTestParams(HitMode mode, DXVector2 ptWnd, int wndAreaRadius, float pixelToWorldScale,
            RenderDevice.TraverseContentDelegate filter)
        {
            return new HitTestParams11(mode, this, ptWnd, wndAreaRadius, pixelToWorldScale, filter);
        }

        #endregion

        #region Resource Management

        public DataBox MapSubresource(Resource resource, int subresource, MapMode mode, MapFlags flags, out DataStream stream)
        {
            return _deviceContext.MapSubresource(resource, subresource, mode, flags, out stream);
        }

        public void UnmapSubresource(Resource resource, int subresource)
        {
            _deviceContext.UnmapSubresource(resource, subresource);
        }

        public void UpdateSubresource<T>(T[] data, Resource resource, int subresource = 0, int rowPitch = 0, int depthPitch = 0, ResourceRegion? region = null) where T : struct
        {
            _deviceContext.UpdateSubresource(data, resource, subresource, rowPitch, depthPitch, region);
        }

        public void UpdateSubresource(DataBox dataBox, Resource resource, int subresource = 0, ResourceRegion? region = null)
        {
            if (region != null)
                _deviceContext.UpdateSubresource(dataBox, resource, subresource, (ResourceRegion)region);
            else
                _deviceContext.UpdateSubresource(dataBox, resource, subresource);
        }

        public void GenerateMips(ShaderResourceView resourceView)
        {
            _deviceContext.GenerateMips(resourceView);
        }

        #endregion

        #region Textures

        public override IRenderTexture GetOrCreateTexture(string key)
        {
            return GetOrCreateTexture11(key);
        }

        internal RenderTexture11 GetOrCreateTexture11(string key)
        {
            return Resources.GetOrCreateResource(key, () => new RenderTexture11(this));
        }

        protected override void ApplyTexture(int stage, IRenderTexture texture)
        {
            RenderTexture11 tex11 = texture as RenderTexture11;
            ShaderResourceView view = tex11 == null ? null : tex11.View;
            _deviceContext.PixelShader.SetShaderResource(stage, view);

            // Set material flag
            if(stage >= 0 && stage < 4)
                SetBooleanFlagInLightControl(ref _lightControl.enabledTextures1, stage, view != null);
            if (stage >= 4 && stage < 8)
                SetBooleanFlagInLightControl(ref _lightControl.enabledTextures2, stage - 4, view != null);
        }

        public Texture2D CreateTexture(Texture2DDescription descr)
        {
            return new Texture2D(_device, descr);
        }

        public ShaderResourceView CreateResourceView(Resource resource)
        {
            return new ShaderResourceView(_device, resource);
        }

        public SamplerState CreateSampler(SamplerStateDescription descr)
        {
            return new SamplerState(_device, descr);
        }

        public void SetSampler(int slot, SamplerState sampler)
        {
            _deviceContext.PixelShader.SetSampler(slot, sampler);
        }
        #endregion

        //Texturing rules are different in D3D11 (texels are centered)
        public override bool IsPixelCentered
        {
            get { return false; }
        }
    }
}
