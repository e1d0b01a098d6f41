using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using SharpDX;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    using Texture2D11 = global::SharpDX.Direct3D11.Texture2D;
    internal class RenderDevice11 : RenderDeviceBase11_12
    {
        private global::SharpDX.DXGI.Factory _factory;
        private global::SharpDX.Direct3D11.Device _device;
        private global::SharpDX.Direct3D11.DeviceContext _deviceContext;
        private global::SharpDX.DXGI.SwapChain _swapChain;
        private global::SharpDX.Direct3D11.Texture2D _renderTarget;
        private global::SharpDX.Direct3D11.RenderTargetView _renderTargetView;
        private global::SharpDX.Direct3D11.Texture2D _depthStensil;
        private global::SharpDX.Direct3D11.DepthStencilView _depthStensilView;
        private global::SharpDX.Direct3D11.Texture2D _renderTargetSS;
        private global::SharpDX.Direct3D11.Texture2D _renderTargetStage;
        private global::SharpDX.Direct3D11.Query _query;
        private global::SharpDX.Direct3D11.Texture2D _renderTargetHitTest;
        private global::SharpDX.Direct3D11.RenderTargetView _renderTargetViewHitTest;
        private global::SharpDX.Direct3D11.Texture2D _renderTargetHitTestCopy;
        private global::SharpDX.Direct3D11.Texture2D _depthStencilHitTest;
        private global::SharpDX.Direct3D11.DepthStencilView _depthStencilViewHitTest;
        private global::SharpDX.Direct3D11.Texture2D _depthStencilHitTestCopy;
        private global::SharpDX.Direct3D11.SamplerState _textureSampler;
        private global::SharpDX.Direct3D11.Buffer _bufTransLocalToWorld;
        private global::SharpDX.Direct3D11.Buffer _bufTransWorldToScreen;
        private global::SharpDX.Direct3D11.Buffer _bufTransTexture;
        private global::SharpDX.Direct3D11.Buffer _bufMaterial;
        private global::SharpDX.Direct3D11.Buffer _bufMaterialFactors;
        private global::SharpDX.Direct3D11.Buffer _bufLightingControl;
        private global::SharpDX.Direct3D11.Buffer _bufLights;
        private StateHelper<global::SharpDX.Direct3D11.DepthStencilState, global::SharpDX.Direct3D11.DepthStencilStateDescription> _depthStencilStateHelper;
        private BlendStateHelper _blendStateHelper;
        private BufferPool<global::SharpDX.Direct3D11.Buffer> _poolUserBuffers;
        private bool _drawPoints;

        public RenderShader11 DefaultShaderHitTest
        {
            get { return _defaultShaderHitTest; }
        }

        #region Static creation

        [DllImport("d3d11.dll", CallingConvention = CallingConvention.StdCall)]
        extern static int D3D11CreateDeviceAndSwapChain(IntPtr adapter, global::SharpDX.Direct3D.DriverType type, IntPtr software, global::SharpDX.Direct3D11.DeviceCreationFlags flags, IntPtr featureLevels,
             int featureLevelsCount, int SDKVersion, [In] ref global::SharpDX.DXGI.SwapChainDescription description, out IntPtr swapChain, out IntPtr device, IntPtr featureLevel, IntPtr immediateContext);

        static public RenderDevice11 CreateDevice(IntPtr hWnd, RenderDevice.Settings settings)
        {
            RenderDevice11 rd = null;
            try
            {
                rd = new RenderDevice11(settings);
                rd.Initialize(hWnd);
                return rd;
            }
            catch (Exception)
            {
                if (rd != null)
                    rd.Dispose();
                throw;
            }
        }
        #endregion

        private global::SharpDX.DXGI.SwapChainDescription _swapChainDescription = new global::SharpDX.DXGI.SwapChainDescription()
        {
            BufferCount = 1,
            IsWindowed = true,
            SwapEffect = global::SharpDX.DXGI.SwapEffect.Discard,
            Usage = global::SharpDX.DXGI.Usage.RenderTargetOutput
        };

        private RenderDevice11(RenderDevice.Settings settings) : base(settings)
        {
        }

        private void Initialize(IntPtr hWnd)
        {
            _hwnd = hWnd;
            _swapChainDescription.OutputHandle = hWnd;
            _swapChainDescription.SampleDescription = new global::SharpDX.DXGI.SampleDescription(Math.Max(settings.MultiSampleCount, 1), Math.Max(settings.MultiSampleQuality, 0));
            _swapChainDescription.ModeDescription = new global::SharpDX.DXGI.ModeDescription(1, 1, new global::SharpDX.DXGI.Rational(), global::SharpDX.DXGI.Format.B8G8R8A8_UNorm);
            var flags = global::SharpDX.Direct3D11.DeviceCreationFlags.None;
#if DEBUG
            flags |= global::SharpDX.Direct3D11.DeviceCreationFlags.Debug;
#endif
            var driverType = settings.CreateMode == CreateMode.ForceDX11WARP ? global::SharpDX.Direct3D.DriverType.Warp : global::SharpDX.Direct3D.DriverType.Hardware;


            try
            {
                global::SharpDX.Direct3D11.Device.CreateWithSwapChain(driverType, flags, _swapChainDescription, out _device, out _swapChain);
            }
            catch (global::SharpDX.SharpDXException)
            {
                if (_device != null)
                    global::SharpDX.Utilities.Dispose(ref _device);

                IntPtr pDevice = IntPtr.Zero, pSwapChain = IntPtr.Zero;
                int hr = D3D11CreateDeviceAndSwapChain(IntPtr.Zero, driverType, IntPtr.Zero, flags, IntPtr.Zero, 0, 7, ref _swapChainDescription, out pSwapChain, out pDevice, IntPtr.Zero, IntPtr.Zero);
                if (hr >= 0 && pDevice != IntPtr.Zero && pSwapChain != IntPtr.Zero)
                {
                    _device = new global::SharpDX.Direct3D11.Device(pDevice);
                    _swapChain = new global::SharpDX.DXGI.SwapChain(pSwapChain);
                }
                else
                {
                    if (pDevice != IntPtr.Zero)
                        Marshal.Release(pDevice);
                    if (pSwapChain != IntPtr.Zero)
                        Marshal.Release(pSwapChain);
                    throw;
                }
            }

            _deviceContext = _device.ImmediateContext;

            _query = new global::SharpDX.Direct3D11.Query(_device, new global::SharpDX.Direct3D11.QueryDescription()
            {
                Flags = global::SharpDX.Direct3D11.QueryFlags.None,
                Type = global::SharpDX.Direct3D11.QueryType.Event
            });

            _depthStencilStateHelper = new StateHelper<global::SharpDX.Direct3D11.DepthStencilState, global::SharpDX.Direct3D11.DepthStencilStateDescription>(
                global::SharpDX.Direct3D11.DepthStencilStateDescription.Default(), (descr) => { return new global::SharpDX.Direct3D11.DepthStencilState(_device, descr); }
            );
            _rasterizerStateHelper = new StateHelper<global::SharpDX.Direct3D11.RasterizerState, global::SharpDX.Direct3D11.RasterizerStateDescription>(
                global::SharpDX.Direct3D11.RasterizerStateDescription.Default(), (descr) => { return new global::SharpDX.Direct3D11.RasterizerState(_device, descr); }
            );
            _blendStateHelper = new BlendStateHelper(_device);

            _textureSampler = new global::SharpDX.Direct3D11.SamplerState(_device, new global::SharpDX.Direct3D11.SamplerStateDescription()
            {
                Filter = global::SharpDX.Direct3D11.Filter.MinMagMipLinear,
                AddressU = global::SharpDX.Direct3D11.TextureAddressMode.Wrap,
                AddressV = global::SharpDX.Direct3D11.TextureAddressMode.Wrap,
                AddressW = global::SharpDX.Direct3D11.TextureAddressMode.Wrap,
                BorderColor = global::SharpDX.Color.Black,
                ComparisonFunction = global::SharpDX.Direct3D11.Comparison.Never,
                MaximumAnisotropy = 16,
                MipLodBias = 0f,
                MinimumLod = 0f,
                MaximumLod = 16f
            });
            _deviceContext.PixelShader.SetSampler(0, _textureSampler);
            _deviceContext.PixelShader.SetSampler(1, _textureSampler);
            _deviceContext.PixelShader.SetSampler(2, _textureSampler);
            _deviceContext.PixelShader.SetSampler(3, _textureSampler);

            SetViewSize(false, 1, 1);

            _factory = _swapChain.GetParent<global::SharpDX.DXGI.Factory>();
            _factory.MakeWindowAssociation(hWnd, global::SharpDX.DXGI.WindowAssociationFlags.IgnoreAll);

            _hitTestRendering = false;

            _defaultShaderHitTest = RenderShader11.CreateShader(this, "hit_test");
            _currentShader = null;

            InitTransforms();
            _bufTransLocalToWorld = global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.ConstantBuffer, ref _transLocalToWorld);
            _deviceContext.VertexShader.SetConstantBuffer(0, _bufTransLocalToWorld);
            _bufTransWorldToScreen = global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.ConstantBuffer, ref _transWorldToScreen);
            _deviceContext.VertexShader.SetConstantBuffer(1, _bufTransWorldToScreen);
            _bufTransTexture = global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.ConstantBuffer, ref _transTexture);
            _deviceContext.VertexShader.SetConstantBuffer(2, _bufTransTexture);

            _bufLightingControl = global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.ConstantBuffer, ref _lightControl);
            _deviceContext.PixelShader.SetConstantBuffer(0, _bufLightingControl);
            Material mat = new Material(); _bufMaterial = global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.ConstantBuffer, ref mat);
            _deviceContext.PixelShader.SetConstantBuffer(1, _bufMaterial);
            MaterialFactors factors = new MaterialFactors(); _bufMaterialFactors = global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.ConstantBuffer, ref factors);
            _deviceContext.PixelShader.SetConstantBuffer(2, _bufMaterialFactors);
            _bufLights = global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.ConstantBuffer, _lights);
            _deviceContext.PixelShader.SetConstantBuffer(3, _bufLights);

            InitStockStates();
            InitializeDefaults();
        }

        public override void Dispose()
        {
            // release states
            if (_rasterizerStateHelper != null) _rasterizerStateHelper.Dispose();
            if (_depthStencilStateHelper != null) _depthStencilStateHelper.Dispose();
            if (_blendStateHelper != null) _blendStateHelper.Dispose();

            // release rendering direct3d objects
            global::SharpDX.Utilities.Dispose(ref _renderTargetStage);
            global::SharpDX.Utilities.Dispose(ref _renderTargetSS);
            global::SharpDX.Utilities.Dispose(ref _renderTarget);
            global::SharpDX.Utilities.Dispose(ref _renderTargetView);
            global::SharpDX.Utilities.Dispose(ref _depthStensil);
            global::SharpDX.Utilities.Dispose(ref _depthStensilView);
            global::SharpDX.Utilities.Dispose(ref _renderTargetHitTestCopy);
            global::SharpDX.Utilities.Dispose(ref _renderTargetHitTest);
            global::SharpDX.Utilities.Dispose(ref _renderTargetViewHitTest);
            global::SharpDX.Utilities.Dispose(ref _depthStencilHitTestCopy);
            global::SharpDX.Utilities.Dispose(ref _depthStencilHitTest);
            global::SharpDX.Utilities.Dispose(ref _depthStencilViewHitTest);
            global::SharpDX.Utilities.Dispose(ref _defaultShaderHitTest);

            global::SharpDX.Utilities.Dispose(ref _poolUserBuffers);
            global::SharpDX.Utilities.Dispose(ref _bufLights);
            global::SharpDX.Utilities.Dispose(ref _bufLightingControl);
            global::SharpDX.Utilities.Dispose(ref _bufMaterial);
            global::SharpDX.Utilities.Dispose(ref _bufMaterialFactors);
            global::SharpDX.Utilities.Dispose(ref _bufTransTexture);
            global::SharpDX.Utilities.Dispose(ref _bufTransWorldToScreen);
            global::SharpDX.Utilities.Dispose(ref _bufTransLocalToWorld);
            global::SharpDX.Utilities.Dispose(ref _swapChain);
            global::SharpDX.Utilities.Dispose(ref _textureSampler);
            if (_deviceContext != null)
            {
                _deviceContext.ClearState();
                _deviceContext.Flush();
            }
            global::SharpDX.Utilities.Dispose(ref _deviceContext);
            global::SharpDX.Utilities.Dispose(ref _device);
            global::SharpDX.Utilities.Dispose(ref _factory);
            global::SharpDX.Utilities.Dispose(ref _surface9);
            global::SharpDX.Utilities.Dispose(ref _texture9);
            global::SharpDX.Utilities.Dispose(ref _device9);
            global::SharpDX.Utilities.Dispose(ref _direct3D9);

            base.Dispose();
        }
        public override string Name
        {
            get
            {
                return settings.CreateMode.HasFlag(CreateMode.ForceWARP) ? "DX11WARP" : "DX11";
            }
        }

        public override void DumpInfo(TextWriter writer)
        {
            writer.WriteLine("D3DDeviceType=RenderDevice11");
            writer.WriteLine("D3D11FeatureLevel=" + _device.FeatureLevel.ToString());
            using (var dxgiDevice = _device.QueryInterface<global::SharpDX.DXGI.Device>())
            {
                var desc = dxgiDevice.Adapter.Description;
                writer.WriteLine("D3D11Description=" + desc.Description);
                writer.WriteLine("D3D11DeviceId=" + desc.DeviceId.ToString());
                writer.WriteLine("D3D11Revision=" + desc.Revision.ToString());
                writer.WriteLine("D3D11SubsystemId=" + desc.SubsystemId.ToString());
                writer.WriteLine("D3D11VendorId=" + desc.VendorId.ToString());
                writer.WriteLine("D3D11DedicatedSystemMemory=" + desc.DedicatedSystemMemory.ToString());
                writer.WriteLine("D3D11DedicatedVideoMemory=" + desc.DedicatedVideoMemory.ToString());
                writer.WriteLine("D3D11SharedSystemMemory=" + desc.SharedSystemMemory.ToString());
            }
            if (_direct3D9 != null)
                RenderDevice9.DumpD3D9Info(writer, _direct3D9.Adapters[0].Details);
        }

        #region POD

        public override void SetViewSize(bool reset, int width, int height)
        {
            if (width <= 0)
                width = 1;
            if (height <= 0)
                height = 1;
            if (reset || _renderTarget == null || _renderTarget.Description.Width < width || _renderTarget.Description.Height < height)
            {
                
                int minWidth = (reset || _renderTarget == null) ? width : BiggerOrRounded(_renderTarget.Description.Width, width);
                int minHeight = (reset || _renderTarget == null) ? height :BiggerOrRounded(_renderTarget.Description.Height, height);
                _deviceContext.OutputMerger.SetRenderTargets((global::SharpDX.Direct3D11.DepthStencilView)null, (global::SharpDX.Direct3D11.RenderTargetView)null);
                global::SharpDX.Utilities.Dispose(ref _surface9);
                global::SharpDX.Utilities.Dispose(ref _texture9);

                global::SharpDX.Utilities.Dispose(ref _renderTargetStage);
                global::SharpDX.Utilities.Dispose(ref _renderTargetSS);
                global::SharpDX.Utilities.Dispose(ref _renderTarget);
                global::SharpDX.Utilities.Dispose(ref _renderTargetView);
                global::SharpDX.Utilities.Dispose(ref _depthStensil);
                global::SharpDX.Utilities.Dispose(ref _depthStensilView);
                global::SharpDX.Utilities.Dispose(ref _renderTargetHitTestCopy);
                global::SharpDX.Utilities.Dispose(ref _renderTargetHitTest);
                global::SharpDX.Utilities.Dispose(ref _renderTargetViewHitTest);
                global::SharpDX.Utilities.Dispose(ref _depthStencilHitTestCopy);
                global::SharpDX.Utilities.Dispose(ref _depthStencilHitTest);
                global::SharpDX.Utilities.Dispose(ref _depthStencilViewHitTest);

                _swapChain.ResizeBuffers(_swapChainDescription.BufferCount, minWidth, minHeight, global::SharpDX.DXGI.Format.Unknown, global::SharpDX.DXGI.SwapChainFlags.None);

                if (reset)
                    _renderTarget = _swapChain.GetBackBuffer<global::SharpDX.Direct3D11.Texture2D>(0);
                else
                {
                    _renderTarget = _swapChain.GetBackBuffer<global::SharpDX.Direct3D11.Texture2D>(0);
                    if (settings.CreateMode != CreateMode.ForceDX11WARP)
                        InitD3D9Helper();
                    if (_direct3D9 != null)
                    {
                        var sharedHandle = IntPtr.Zero;
                        _texture9 = new global::SharpDX.Direct3D9.Texture(_device9, minWidth, minHeight, 1, global::SharpDX.Direct3D9.Usage.RenderTarget, global::SharpDX.Direct3D9.Format.A8R8G8B8, global::SharpDX.Direct3D9.Pool.Default, ref sharedHandle);
                        _surface9 = _texture9.GetSurfaceLevel(0);
                        _renderTargetSS = _device.OpenSharedResource<global::SharpDX.Direct3D11.Texture2D>(sharedHandle);
                    }
                    else
                    {
                        var newDescr = _renderTarget.Description;
                        if (newDescr.SampleDescription.Count != 1)
                        {
                            newDescr.SampleDescription = new global::SharpDX.DXGI.SampleDescription(1, 0);
                            _renderTargetSS = new global::SharpDX.Direct3D11.Texture2D(_device, newDescr);
                        }
                        newDescr.Usage = global::SharpDX.Direct3D11.ResourceUsage.Staging;
                        newDescr.BindFlags = global::SharpDX.Direct3D11.BindFlags.None;
                        newDescr.CpuAccessFlags = global::SharpDX.Direct3D11.CpuAccessFlags.Read;
                        _renderTargetStage = new global::SharpDX.Direct3D11.Texture2D(_device, newDescr);
                    }
                }
                _renderTargetView = settings.UseSRgb ?
                    new global::SharpDX.Direct3D11.RenderTargetView(_device, _renderTarget, new global::SharpDX.Direct3D11.RenderTargetViewDescription() { Format = global::SharpDX.DXGI.Format.B8G8R8A8_UNorm_SRgb, Dimension = (settings.MultiSampleCount > 1) ? global::SharpDX.Direct3D11.RenderTargetViewDimension.Texture2DMultisampled : global::SharpDX.Direct3D11.RenderTargetViewDimension.Texture2D })
                    : new global::SharpDX.Direct3D11.RenderTargetView(_device, _renderTarget);
                _depthStensil = new global::SharpDX.Direct3D11.Texture2D(_device, new global::SharpDX.Direct3D11.Texture2DDescription()
                {
                    ArraySize = 1,
                    MipLevels = 1,
                    BindFlags = global::SharpDX.Direct3D11.BindFlags.DepthStencil,
                    Format = global::SharpDX.DXGI.Format.D32_Float,
                    Width = minWidth,
                    Height = minHeight,
                    CpuAccessFlags = global::SharpDX.Direct3D11.CpuAccessFlags.None,
                    OptionFlags = global::SharpDX.Direct3D11.ResourceOptionFlags.None,
                    SampleDescription = _swapChainDescription.SampleDescription,
                    Usage = global::SharpDX.Direct3D11.ResourceUsage.Default
                });
                _depthStensilView = new global::SharpDX.Direct3D11.DepthStencilView(_device, _depthStensil);
            }
            Viewport = new global::SharpDX.Viewport(0, 0, width, height);
            base.SetViewSize(reset, width, height);
        }
        #endregion

        #region Transform
        protected override void UpdateWorldTrans()
        {
            _deviceContext.UpdateSubresource(ref _transLocalToWorld, _bufTransLocalToWorld);
        }
        protected override void UpdateViewProjTrans()
        {
            _deviceContext.UpdateSubresource(ref _transWorldToScreen, _bufTransWorldToScreen);
        }
        protected override void UpdateTextureTrans()
        {
            _deviceContext.UpdateSubresource(ref _transTexture, _bufTransTexture);
        }
        #endregion

        #region States

        #region Rasterizer state

        private StateHelper<global::SharpDX.Direct3D11.RasterizerState, global::SharpDX.Direct3D11.RasterizerStateDescription> _rasterizerStateHelper;

        private void UpdateRasterizerState()
        {
            _deviceContext.Rasterizer.State = _rasterizerStateHelper.GetState();
        }
        protected override void SetDepthStencilState(ref DepthStencilConfig newValue)
        {
            var helper = _depthStencilStateHelper._currentDescription;
            helper.IsDepthEnabled = newValue.DepthEnable;
            helper.DepthWriteMask = newValue.DepthWriteEnable ? global::SharpDX.Direct3D11.DepthWriteMask.All : global::SharpDX.Direct3D11.DepthWriteMask.Zero;
            helper.DepthComparison = (global::SharpDX.Direct3D11.Comparison)newValue.DepthFunc;

            helper.IsStencilEnabled = newValue.StencilEnable;
            helper.StencilReadMask = newValue.StencilReadMask;
            helper.StencilWriteMask = newValue.StencilWriteMask;

            UpdateStensilOperation(ref helper.FrontFace, ref newValue.StencilOpCW);
            UpdateStensilOperation(ref helper.BackFace, ref newValue.StencilOpCCW);

            _depthStencilStateHelper._currentDescription = helper;
            _deviceContext.OutputMerger.DepthStencilState = _depthStencilStateHelper.GetState();
        }
        private void UpdateStensilOperation(ref global::SharpDX.Direct3D11.DepthStencilOperationDescription dst, ref DepthStencilOp src)
        {
            dst.Comparison = (global::SharpDX.Direct3D11.Comparison)src.CompareFunc;
            dst.DepthFailOperation = (global::SharpDX.Direct3D11.StencilOperation)src.DepthFailOp;
            dst.FailOperation = (global::SharpDX.Direct3D11.StencilOperation)src.FailOp;
            dst.PassOperation = (global::SharpDX.Direct3D11.StencilOperation)src.PassOp;
        }

        protected override void GetDepthStencilState(ref DepthStencilConfig oldValue)
        {
            var helper = _depthStencilStateHelper._currentDescription;
            oldValue.DepthEnable = helper.IsDepthEnabled;
            oldValue.DepthWriteEnable = (helper.DepthWriteMask == global::SharpDX.Direct3D11.DepthWriteMask.All);
            oldValue.DepthFunc = (global::Jalvador.Lib3D.Render.RenderDevice.CompareFunc)helper.DepthComparison;

            oldValue.StencilEnable = helper.IsStencilEnabled;
            oldValue.StencilReadMask = helper.StencilReadMask;
            oldValue.StencilWriteMask = helper.StencilWriteMask;

            UpdateStensilOp(ref oldValue.StencilOpCW, ref helper.FrontFace);
            UpdateStensilOp(ref oldValue.StencilOpCCW, ref helper.BackFace);
        }
        private void UpdateStensilOp(ref DepthStencilOp dst, ref global::SharpDX.Direct3D11.DepthStencilOperationDescription src)
        {
            dst.CompareFunc = (global::Jalvador.Lib3D.Render.RenderDevice.CompareFunc)src.Comparison;
            dst.DepthFailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)src.DepthFailOperation;
            dst.FailOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)src.FailOperation;
            dst.PassOp = (global::Jalvador.Lib3D.Render.RenderDevice.StencilFunc)src.PassOperation;
        }

        #endregion

        protected override FillMode GetFillMode()
        {
            return _drawPoints ? FillMode.Point : (global::Jalvador.Lib3D.Render.RenderDevice.FillMode)_rasterizerStateHelper._currentDescription.FillMode;
        }
        protected override void SetFillMode(FillMode newValue)
        {
            if (newValue == FillMode.Point)
            {
                _drawPoints = true;
                return;
            }
            _drawPoints = false;
            _rasterizerStateHelper._currentDescription.FillMode = (global::SharpDX.Direct3D11.FillMode)newValue;
            UpdateRasterizerState();
        }
        protected override CullMode GetCullMode()
        {
            return (global::Jalvador.Lib3D.Render.RenderDevice.CullMode)_rasterizerStateHelper._currentDescription.CullMode;
        }
        protected override void SetCullMode(CullMode newValue)
        {
            _rasterizerStateHelper._currentDescription.CullMode = (global::SharpDX.Direct3D11.CullMode)newValue;
            UpdateRasterizerState();

        }

        #region BlendState

        private class BlendStateHelper : IDisposable
        {
            private global::SharpDX.Direct3D11.Device _device;
            private global::SharpDX.Direct3D11.BlendStateDescription _blendDescr;
            public StateHelper<global::SharpDX.Direct3D11.BlendState, global::SharpDX.Direct3D11.RenderTargetBlendDescription> StateHelper
            {
                get;
                private set;
            }
            public BlendStateHelper(global::SharpDX.Direct3D11.Device device)
            {
                _device = device;
                _blendDescr = global::SharpDX.Direct3D11.BlendStateDescription.Default();
                StateHelper = new StateHelper<global::SharpDX.Direct3D11.BlendState, global::SharpDX.Direct3D11.RenderTargetBlendDescription>(_blendDescr.RenderTarget[0], CreateBlendState);
            }
            global::SharpDX.Direct3D11.BlendState CreateBlendState(global::SharpDX.Direct3D11.RenderTargetBlendDescription descr)
            {
                _blendDescr.RenderTarget[0] = descr;
                return new global::SharpDX.Direct3D11.BlendState(_device, _blendDescr);
            }
            public void Dispose()
            {
                StateHelper.Dispose();
            }
        }
        protected override void SetBlendState(ref BlendingState newValue)
        {
            var desc = _blendStateHelper.StateHelper._currentDescription;
            desc.IsBlendEnabled = newValue.Enable;
            desc.SourceBlend = (global::SharpDX.Direct3D11.BlendOption)newValue.SrcBlend;
            desc.DestinationBlend = (global::SharpDX.Direct3D11.BlendOption)newValue.DstBlend;
            desc.BlendOperation = (global::SharpDX.Direct3D11.BlendOperation)newValue.BlendOp;
            desc.SourceAlphaBlend = (global::SharpDX.Direct3D11.BlendOption)newValue.SrcBlendAlpha;
            desc.DestinationAlphaBlend = (global::SharpDX.Direct3D11.BlendOption)newValue.DstBlendAlpha;
            desc.AlphaBlendOperation = (global::SharpDX.Direct3D11.BlendOperation)newValue.BlendOpAlpha;
            desc.RenderTargetWriteMask = (global::SharpDX.Direct3D11.ColorWriteMaskFlags)newValue.WriteMask;
            _blendStateHelper.StateHelper._currentDescription = desc;
            _deviceContext.OutputMerger.BlendState = _blendStateHelper.StateHelper.GetState();
        }
        protected override void GetBlendState(ref BlendingState oldValue)
        {
            var desc = _blendStateHelper.StateHelper._currentDescription;
            oldValue.Enable = desc.IsBlendEnabled;
            oldValue.SrcBlend = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)desc.SourceBlend;
            oldValue.DstBlend = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)desc.DestinationBlend;
            oldValue.BlendOp = (global::Jalvador.Lib3D.Render.RenderDevice.BlendOp)desc.BlendOperation;
            oldValue.SrcBlendAlpha = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)desc.SourceAlphaBlend;
            oldValue.DstBlendAlpha = (global::Jalvador.Lib3D.Render.RenderDevice.Blend)desc.DestinationAlphaBlend;
            oldValue.BlendOpAlpha = (global::Jalvador.Lib3D.Render.RenderDevice.BlendOp)desc.AlphaBlendOperation;
            oldValue.WriteMask = (global::Jalvador.Lib3D.Render.RenderDevice.ColorWriteMask)desc.RenderTargetWriteMask;
        }
        #endregion BlendState

        #endregion

        #region Lighting

        protected override void UpdateLights()
        {
            _deviceContext.UpdateSubresource(_lights, _bufLights);
        }
        protected override void UpdateLightingControl()
        {
            _deviceContext.UpdateSubresource(ref _lightControl, _bufLightingControl);
        }

        #endregion

        private class StateHelper<TState, TStateDescription> : IDisposable where TState : class, IDisposable where TStateDescription : struct
        {
            public TStateDescription _currentDescription;

            private TStateDescription _defaultDescription;
            private Func<TStateDescription, TState> _stateCreator;
            private Dictionary<TStateDescription, TState> _knownStates = new Dictionary<TStateDescription, TState>();

            public StateHelper(TStateDescription defaultDescription, Func<TStateDescription, TState> stateCreator)
            {
                _defaultDescription = _currentDescription = defaultDescription;
                _stateCreator = stateCreator;
            }
            public TState GetState()
            {
                if (_currentDescription.Equals(_defaultDescription))
                    return null;

                TState result;
                if (_knownStates.ContainsKey(_currentDescription))
                    result = _knownStates[_currentDescription];
                else
                    _knownStates[_currentDescription] = result = _stateCreator(_currentDescription);
                return result;
            }

            public void Dispose()
            {
                foreach (var state in _knownStates.Values)
                    state.Dispose();
                _knownStates.Clear();
            }
        }

        #region Materials
        protected override void SetMaterial(ref Material newValue)
        {
            _deviceContext.UpdateSubresource(ref newValue, _bufMaterial);
        }

        protected override void SetMaterialFactors(ref MaterialFactors newValue)
        {
            _deviceContext.UpdateSubresource(ref newValue, _bufMaterialFactors);
        }

        #endregion
        #region SCENE
        public override void BeginScene()
        {
            if (_hitTestRendering)
                _deviceContext.OutputMerger.SetRenderTargets(_depthStencilViewHitTest, _renderTargetViewHitTest);
            else
                _deviceContext.OutputMerger.SetRenderTargets(_depthStensilView, _renderTargetView);
        }

        public override void EndScene()
        {
            if (_poolUserBuffers != null)
                 _poolUserBuffers.FreeBuffersInUse();
        }
        #endregion

        #region RENDERING
        public override void Clear(ClearFlags flags, Color4 color, float depth, int stensil)
        {
            if (flags.HasFlag(ClearFlags.RenderTarget))
                _deviceContext.ClearRenderTargetView(_hitTestRendering ? _renderTargetViewHitTest : _renderTargetView, color);
            bool ccd = flags.HasFlag(ClearFlags.Depth), ccs = flags.HasFlag(ClearFlags.Stensil);
            if (ccd || ccs)
            {
                var ccFlag = (ccd ? global::SharpDX.Direct3D11.DepthStencilClearFlags.Depth : (global::SharpDX.Direct3D11.DepthStencilClearFlags)0)
                             | (ccs ? global::SharpDX.Direct3D11.DepthStencilClearFlags.Stencil : (global::SharpDX.Direct3D11.DepthStencilClearFlags)0);
                _deviceContext.ClearDepthStencilView(_hitTestRendering ? _depthStencilViewHitTest : _depthStensilView, ccFlag, depth, (byte)(stensil & 0xFF));
            }

        }

        public override void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            if (startVertex < 0)
                throw new ArgumentOutOfRangeException("startVertex");
            if (primitiveCount < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");
            _deviceContext.InputAssembler.PrimitiveTopology = Type2Topology(primitiveType);
            _deviceContext.Draw(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), startVertex);
        }
        #region User primitives

        public override void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] primitives, string shaderNormal, string shaderHitTest)
        {
            if (primitiveCount < 0)
                throw new ArgumentOutOfRangeException("primitiveCount");

            if (_poolUserBuffers == null)
                _poolUserBuffers = _disposables.Collect(new BufferPool<global::SharpDX.Direct3D11.Buffer>((size) => global::SharpDX.Direct3D11.Buffer.Create<T>(_device, global::SharpDX.Direct3D11.BindFlags.VertexBuffer, primitives, size,
                    global::SharpDX.Direct3D11.ResourceUsage.Dynamic, global::SharpDX.Direct3D11.CpuAccessFlags.Write)));

            int stride = Marshal.SizeOf(typeof(T));
            int vertexCount = CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount);
            int size = vertexCount * stride;
            global::SharpDX.Direct3D11.Buffer buffer = _poolUserBuffers.GetOrCreateBuffer(size);

            global::SharpDX.DataStream ds;
            _deviceContext.MapSubresource(buffer, global::SharpDX.Direct3D11.MapMode.WriteDiscard, global::SharpDX.Direct3D11.MapFlags.None, out ds);
            ds.WriteRange(primitives, 0, vertexCount);
            ds.Close();
            ds.Dispose();
            _deviceContext.UnmapSubresource(buffer, 0);

            var ial = RenderInputLayout11.GetOrCreateAndRegister<T>(this, shaderNormal, shaderHitTest);
            ial.SetCurrent();
            _deviceContext.InputAssembler.SetVertexBuffers(0, new global::SharpDX.Direct3D11.VertexBufferBinding(buffer, stride, 0));
            DrawPrimitives(primitiveType, 0, primitiveCount);
        }
        private class RenderInputLayout11 : IRenderVertexLayout, IDisposable
        {
            private static Dictionary<LayoutKey, global::SharpDX.Direct3D11.InputElement[]> s_mapLayouts = new Dictionary<LayoutKey, global::SharpDX.Direct3D11.InputElement[]>();
            private static Dictionary<DualLayoutKey, global::SharpDX.Direct3D11.InputElement[]> s_mapDualLayouts = new Dictionary<DualLayoutKey, global::SharpDX.Direct3D11.InputElement[]>();

            public static string GenerateKey(global::SharpDX.Direct3D11.InputElement[] inputs)
            {
                var sb = new StringBuilder("vd ", 3 + inputs.Length * 6);
                for (int i = 0; i < inputs.Length; ++i)
                {
                    sb.Append(s_mapFormat[inputs[i].Format]);
                    sb.Append(s_mapSemantics[inputs[i].SemanticName]);
                    sb.Append(inputs[i].SemanticIndex);
                    sb.Append('|').Append(inputs[i].Slot).Append('.').Append(inputs[i].AlignedByteOffset);
                }
                return sb.ToString();
            }
            private static global::SharpDX.Direct3D11.InputElement[] GetInputElementDescriptor<T>(int stream)
            {
                if (stream < 0)
                    throw new ArgumentException(Localizable.StrNegativeStreamProvided);
                var type = typeof(T);
                var key = new LayoutKey(type, stream);
                global::SharpDX.Direct3D11.InputElement[] result;
                if (s_mapLayouts.TryGetValue(key, out result))
                    return result;
                result = new global::SharpDX.Direct3D11.InputElement[VertexFieldAttribute.GetVertexDeclarationsCount(type)];
                VertexFieldAttribute.GetVertexDeclarations(type, result, 0, (attrib, fieldType) =>
                {
                    return new global::SharpDX.Direct3D11.InputElement(GetUsageName(attrib.Usage), attrib.UsageIndex, GetFormat(attrib.Format, fieldType), attrib.Offset, stream, global::SharpDX.Direct3D11.InputClassification.PerVertexData, 0);
                });
                s_mapLayouts[key] = result;
                return result;
            }
            private static global::SharpDX.Direct3D11.InputElement[] GetInputElementDescriptor<T1, T2>(int stream1, int stream2)
            {
                if (stream1 < 0)
                    throw new ArgumentException(Localizable.StrNegativeStreamProvided, "stream1");
                if (stream2 < 0)
                    throw new ArgumentException(Localizable.StrNegativeStreamProvided, "stream2");

                var type1 = typeof(T1);
                var type2 = typeof(T2);
                var key = new DualLayoutKey(type1, stream1, type2, stream2);
                global::SharpDX.Direct3D11.InputElement[] result;
                if (s_mapDualLayouts.TryGetValue(key, out result))
                    return result;
                int cti1 = VertexFieldAttribute.GetVertexDeclarationsCount(type1);
                int cti2 = VertexFieldAttribute.GetVertexDeclarationsCount(type2);

                result = new global::SharpDX.Direct3D11.InputElement[cti1 + cti2];
                VertexFieldAttribute.GetVertexDeclarations(type1, result, 0, (attrib, fieldType) =>
                {
                    return new global::SharpDX.Direct3D11.InputElement(GetUsageName(attrib.Usage), attrib.UsageIndex, GetFormat(attrib.Format, fieldType), attrib.Offset, stream1, global::SharpDX.Direct3D11.InputClassification.PerVertexData, 0);
                });
                VertexFieldAttribute.GetVertexDeclarations(type2, result, cti1, (attrib, fieldType) =>
                {
                    return new global::SharpDX.Direct3D11.InputElement(GetUsageName(attrib.Usage), attrib.UsageIndex, GetFormat(attrib.Format, fieldType), attrib.Offset, stream2, global::SharpDX.Direct3D11.InputClassification.PerInstanceData, 1);
                });
                s_mapDualLayouts[key] = result;
                return result;

            }
            public static global::SharpDX.Direct3D11.InputElement[] CommonFormatDescriptor(FaceList.Format commonFormat)
            {
                List<global::SharpDX.Direct3D11.InputElement> inputs = new List<global::SharpDX.Direct3D11.InputElement>() { new global::SharpDX.Direct3D11.InputElement("POSITION", 0, global::SharpDX.DXGI.Format.R32G32B32_Float, 0) };
                if (commonFormat.HasFlag(FaceList.Format.Normal))
                    inputs.Add(new global::SharpDX.Direct3D11.InputElement("NORMAL", 0, global::SharpDX.DXGI.Format.R32G32B32_Float, 0));
                if (commonFormat.HasFlag(FaceList.Format.TexCoord))
                    inputs.Add(new global::SharpDX.Direct3D11.InputElement("TEXCOORD", 0, global::SharpDX.DXGI.Format.R32G32_Float, 0));
                if (commonFormat.HasFlag(FaceList.Format.Tangent))
                    inputs.Add(new global::SharpDX.Direct3D11.InputElement("TANGENT", 0, global::SharpDX.DXGI.Format.R32G32B32_Float, 0));
                if (commonFormat.HasFlag(FaceList.Format.BiTangent))
                    inputs.Add(new global::SharpDX.Direct3D11.InputElement("BINORMAL", 0, global::SharpDX.DXGI.Format.R32G32B32_Float, 0));

                return inputs.ToArray();
            }

            public static string GetShaderBaseName(global::SharpDX.Direct3D11.InputElement[] inputElements)
            {
                StringBuilder name = new StringBuilder("shader", inputElements.Length + 5);
                foreach (var element in inputElements)
                {
                    name.Append(s_mapSemantics[element.SemanticName]);
                    if (element.SemanticIndex > 0)
                        name.Append(element.SemanticIndex);
                }
                return name.ToString();
            }
            public static RenderInputLayout11 GetOrCreateAndRegister<T>(RenderDevice11 device, string shaderNormal, string shaderHitTest)
            {
                return GetOrCreateAndRegister(device, GetInputElementDescriptor<T>(0), shaderNormal, shaderHitTest);
            }
            public static RenderInputLayout11 GetOrCreateAndRegister<TVertex, TInstance>(RenderDevice11 device, string shaderNormal, string shaderHitTest)
            {

                return GetOrCreateAndRegister(device, GetInputElementDescriptor<TVertex, TInstance>(0, 1), shaderNormal, shaderHitTest);
            }
            public static RenderInputLayout11 GetOrCreateAndRegister(RenderDevice11 device, FaceList.Format vertextFormat, string shaderNormal, string shaderHitTest)
            {
                return GetOrCreateAndRegister(device, CommonFormatDescriptor(vertextFormat), shaderNormal, shaderHitTest);
            }
            public static RenderInputLayout11 GetOrCreateAndRegister(RenderDevice11 device, global::SharpDX.Direct3D11.InputElement[] inputElements, string shaderNormal, string shaderHitTest)
            {
                var key = GenerateKey(inputElements);
                if (!string.IsNullOrWhiteSpace(shaderNormal))
                    key += " " + shaderNormal;
                var result = device.Resources.GetOrCreateResource(key, () => new RenderInputLayout11(device));
                result.Build(inputElements, shaderNormal, shaderHitTest);
                return result;
            }

            private RenderDevice11 _device;
            private RenderShader11 _shaderNormal, _shaderHitTest;
            private global::SharpDX.Direct3D11.InputLayout _layout;
            public RenderInputLayout11(RenderDevice11 device)
            {
                _device = device;
            }
            public void Build(global::SharpDX.Direct3D11.InputElement[] inputElements, string shaderNormal, string shaderHitTest)
            {
                if (!IsBuilt)
                {
                    _shaderNormal = _device.GetOrCreateShader(string.IsNullOrWhiteSpace(shaderNormal) ? GetShaderBaseName(inputElements) : shaderNormal);
                    _shaderHitTest = string.IsNullOrWhiteSpace(shaderHitTest) ? _device.DefaultShaderHitTest : _device.GetOrCreateShader(shaderHitTest);
                    _layout = _device.CreateInputLayout(inputElements, _shaderNormal.VSBytecode);
                }
            }
            public void Dispose()
            {
                if (_shaderHitTest != null)
                {
                    if (_shaderHitTest != _device.DefaultShaderHitTest)
                    {
                        _device.Resources.ReleaseResourceObject(_shaderHitTest);
                        _shaderHitTest = null;
                    }
                }
                if (_shaderNormal != null)
                {
                    _device.Resources.ReleaseResourceObject(_shaderNormal);
                    _shaderNormal = null;
                }
                global::SharpDX.Utilities.Dispose(ref _layout);
            }
            public void SetCurrent()
            {
                if (_layout != null)
                {
                    _device.SetInputLayout(_layout);
                    _device.SetShader(_device.HitTestRendering ? _shaderHitTest : _shaderNormal);
                }
            }
            public bool IsBuilt { get { return _layout != null; } }
        }
        #endregion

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

            _deviceContext.InputAssembler.PrimitiveTopology = Type2Topology(primitiveType);
            _deviceContext.DrawIndexed(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), startIndex, startVertex);
        }

        public override void DrawPrimitiveInstanced(PrimitiveType primitiveType, int startVertex, int numVertices, int startInstance, int instanceCount)
        {
            if (startVertex < 0)
                throw new ArgumentOutOfRangeException("startVertex");
            if (numVertices < 0)
                throw new ArgumentOutOfRangeException("numVertices");
            if (startInstance < 0)
                throw new ArgumentOutOfRangeException("startInstance");
            if (instanceCount < 0)
                throw new ArgumentOutOfRangeException("instanceCount");

            _deviceContext.InputAssembler.PrimitiveTopology = Type2Topology(primitiveType);
            _deviceContext.DrawInstanced(numVertices, instanceCount, startVertex, startInstance);

        }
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
                throw new ArgumentOutOfRangeException("startInstance");
            if (instanceCount < 0)
                throw new ArgumentOutOfRangeException("instanceCount");

            _deviceContext.InputAssembler.PrimitiveTopology = Type2Topology(primitiveType);
            _deviceContext.DrawIndexedInstanced(CalcVertexCountFromPrimitiveCount(primitiveType, primitiveCount), instanceCount, startIndex, startVertex, startInstance);
        }
        protected override void ApplyViewport()
        {
            _deviceContext.Rasterizer.SetViewport(_viewport);
        }
        public override void Present()
        {
            _swapChain.Present(1, global::SharpDX.DXGI.PresentFlags.None);
        }
        #endregion

        #region DIRECT X 11 SPECIFIC

        public global::SharpDX.Direct3D11.Buffer CreateVertexBuffer<T>(T[] vertices, int sizeInBytes = 0, global::SharpDX.Direct3D11.ResourceUsage usage = global::SharpDX.Direct3D11.ResourceUsage.Default, global::SharpDX.Direct3D11.CpuAccessFlags accessFlags = global::SharpDX.Direct3D11.CpuAccessFlags.None) where T : struct
        {
            if (sizeInBytes < 0)
                throw new ArgumentOutOfRangeException("sizeInBytes");
            return global::SharpDX.Direct3D11.Buffer.Create<T>(_device, global::SharpDX.Direct3D11.BindFlags.VertexBuffer, vertices, sizeInBytes, usage, accessFlags);
        }
        public global::SharpDX.Direct3D11.Buffer CreateVertexBuffer(global::SharpDX.Direct3D11.BufferDescription description)
        {
            return new global::SharpDX.Direct3D11.Buffer(_device, description);
        }
        public override IRenderVertexLayout GetOrCreateVertexLayout(FaceList.Format format, string shaderNormal, string shaderHitTest)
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

        internal void SetVertexBuffers(int startSlot, global::SharpDX.Direct3D11.VertexBufferBinding Vertices)
        {
            _deviceContext.InputAssembler.SetVertexBuffers(startSlot, Vertices);
        }
        internal void SetVertexBuffers(int startSlot, params global::SharpDX.Direct3D11.VertexBufferBinding[] Vertices)
        {
            _deviceContext.InputAssembler.SetVertexBuffers(startSlot, Vertices);
        }

        internal global::SharpDX.Direct3D11.InputLayout CreateInputLayout(global::SharpDX.Direct3D11.InputElement[] inputElements, byte[] bytecode)
        {
            return new global::SharpDX.Direct3D11.InputLayout(_device, bytecode, inputElements);
        }
        internal void SetInputLayout(global::SharpDX.Direct3D11.InputLayout layout)
        {
            _deviceContext.InputAssembler.InputLayout = layout;
        }
        #endregion

        #region Shaders
        internal RenderShader11 GetOrCreateShader(string baseName)
        {
            return Resources.GetOrCreateResource(baseName, () => RenderShader11.CreateShader(this, baseName));
        }

        internal global::SharpDX.Direct3D11.VertexShader CreateVertexShader(byte[] bytecode)
        {
            return new global::SharpDX.Direct3D11.VertexShader(_device, bytecode);
        }

        internal global::SharpDX.Direct3D11.PixelShader CreatePixelShader(byte[] bytecode)
        {
            return new global::SharpDX.Direct3D11.PixelShader(_device, bytecode);
        }
        private RenderShader11 _defaultShaderHitTest;
        private RenderShader11 _currentShader;
        internal void SetShader(RenderShader11 shader)
        {
            if (_currentShader != shader)
            {
                _currentShader = shader;
                _deviceContext.VertexShader.Set(shader == null ? null : shader.VS);
                _deviceContext.PixelShader.Set(shader == null ? null : shader.PS);
            }
        }
        #endregion



        #region INDEX BUFFERS
        public override IRenderIndexBuffer GetOrCreateIndexBuffer(string key)
        {
            return Resources.GetOrCreateResource(key, () => new RenderIndexBuffer11(this));
        }
        internal global::SharpDX.Direct3D11.Buffer CreateIndexBuffer(int[] vertexIndices)
        {
            return global::SharpDX.Direct3D11.Buffer.Create(_device, global::SharpDX.Direct3D11.BindFlags.IndexBuffer, vertexIndices);
        }
        internal void SetIndexBuffer(global::SharpDX.Direct3D11.Buffer indexBuffer)
        {
            _deviceContext.InputAssembler.SetIndexBuffer(indexBuffer, global::SharpDX.DXGI.Format.R32_UInt, 0);
        }
        #endregion

        public override IntPtr GetRenderTargetNativePtr()
        {
            if (_surface9 == null)
                return IntPtr.Zero;

            if (settings.MultiSampleCount > 1)
                _deviceContext.ResolveSubresource(_renderTarget, 0, _renderTargetSS, 0, _renderTargetSS.Description.Format);
            else
                _deviceContext.CopyResource(_renderTarget, _renderTargetSS);
            _deviceContext.End(_query);
            int deadline = Environment.TickCount + 300;
            int data;
            do
            {
                if (_deviceContext.GetData(_query, global::SharpDX.Direct3D11.AsynchronousFlags.None, out data) && data != 0)
                    break;

            } while (Environment.TickCount < deadline);
            return _surface9.NativePointer;
        }

        public override System.Windows.Media.Imaging.BitmapSource UpdateAndGetBitmapSource()
        {
            if (_renderTargetStage == null)
                return null;
            if (settings.MultiSampleCount > 1)
            {
                _deviceContext.ResolveSubresource(_renderTarget, 0, _renderTargetSS, 0, _renderTargetSS.Description.Format);
                _deviceContext.CopyResource(_renderTargetSS, _renderTargetStage);
            }
            else
                _deviceContext.CopyResource(_renderTarget, _renderTargetStage);

            _deviceContext.Flush();
            try
            {
                var descr = _renderTargetStage.Description;
                var source = _deviceContext.MapSubresource(_renderTargetStage, 0, global::SharpDX.Direct3D11.MapMode.Read, global::SharpDX.Direct3D11.MapFlags.None);

                if (_bitmapSource == null || _bitmapSource.PixelWidth != descr.Width || _bitmapSource.PixelHeight != descr.Height)
                    _bitmapSource = new WriteableBitmap(descr.Width, descr.Height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgra32, null);

                try
                {
                    _bitmapSource.Lock();
                    var rect = new System.Windows.Int32Rect(0, 0, descr.Width, descr.Height);
                    _bitmapSource.WritePixels(rect, source.DataPointer, source.RowPitch * descr.Height, source.RowPitch);
                    _bitmapSource.AddDirtyRect(rect);
                    return _bitmapSource;
                }
                finally
                {
                    _bitmapSource.Unlock();
                }
            }
            finally
            {
                _deviceContext.UnmapSubresource(_renderTargetStage, 0);
            }
        }

        #region Hit test
        protected override void EnableHitTestRendering()
        {
            if (_renderTargetHitTest == null || _renderTargetViewHitTest == null || _depthStencilHitTest == null || _depthStencilViewHitTest == null)
            {
                global::SharpDX.Utilities.Dispose(ref _renderTargetHitTest);
                global::SharpDX.Utilities.Dispose(ref _renderTargetViewHitTest);

                global::SharpDX.Utilities.Dispose(ref _depthStencilHitTest);
                global::SharpDX.Utilities.Dispose(ref _depthStencilViewHitTest);

                global::SharpDX.Utilities.Dispose(ref _renderTargetHitTestCopy);
                global::SharpDX.Utilities.Dispose(ref _depthStencilHitTestCopy);

                if (_renderTarget != null)
                {
                    var descr = _renderTarget.Description;
                    descr.OptionFlags = global::SharpDX.Direct3D11.ResourceOptionFlags.None;
                    descr.SampleDescription = new global::SharpDX.DXGI.SampleDescription(1, 0);
                    _renderTargetHitTest = new Texture2D11(_device, descr);
                    _renderTargetViewHitTest = new global::SharpDX.Direct3D11.RenderTargetView(_device, _renderTargetHitTest);
                }
                if (_depthStensil != null)
                {
                    var descr = _depthStensil.Description;
                    descr.SampleDescription = new global::SharpDX.DXGI.SampleDescription(1, 0);
                    _depthStencilHitTest = new Texture2D11(_device, descr);
                    _depthStencilViewHitTest = new global::SharpDX.Direct3D11.DepthStencilView(_device, _depthStencilHitTest);
                }
            }
            if (_depthStencilViewHitTest != null && _renderTargetViewHitTest != null)
                _hitTestRendering = true;
        }

        protected override void DisableHitTestRendering(HitMode mode)
        {
            if (mode == HitMode.Object)
            {
                if (_renderTargetHitTest != null)
                {
                    if (_renderTargetHitTestCopy == null)
                    {
                        var descr = _renderTargetHitTest.Description;
                        descr.Usage = global::SharpDX.Direct3D11.ResourceUsage.Staging;
                        descr.CpuAccessFlags = global::SharpDX.Direct3D11.CpuAccessFlags.Read;
                        descr.BindFlags = global::SharpDX.Direct3D11.BindFlags.None;
                        _renderTargetHitTestCopy = new Texture2D11(_device, descr);

                    }
                    _deviceContext.CopyResource(_renderTargetHitTest, _renderTargetHitTestCopy);
                }
            }
            else
            {
                if (_depthStencilHitTest != null)
                {
                    if (_depthStencilHitTestCopy == null)
                    {
                        var descr = _depthStencilHitTest.Description;
                        descr.Usage = global::SharpDX.Direct3D11.ResourceUsage.Staging;
                        descr.CpuAccessFlags = global::SharpDX.Direct3D11.CpuAccessFlags.Read;
                        descr.BindFlags = global::SharpDX.Direct3D11.BindFlags.None;
                        _depthStencilHitTestCopy = new Texture2D11(_device, descr);
                    }
                    _deviceContext.CopyResource(_depthStencilHitTest, _depthStencilHitTestCopy);
                }
            }
            _hitTestRendering = false;
        }
        internal Texture2D11 GetHitTestBuffer(HitMode mode)
        {
            return mode == HitMode.Object ? _renderTargetHitTestCopy : _depthStencilHitTestCopy;
        }
        public override HitTestParams CreateHitTestParams(HitMode mode, Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
        {
            if (wndAreaRadius < 0)
                throw new ArgumentOutOfRangeException("wndAreaRadius");
            if (pixelToWorldScale <= 0)
                throw new ArgumentOutOfRangeException("pixelToWorldScale");
            return new HitTestParams11(mode, this, ptWnd, wndAreaRadius, pixelToWorldScale, filter);
        }

        #endregion

        #region Resources
        public global::SharpDX.DataBox MapSubresource(global::SharpDX.Direct3D11.Resource resource, int subresource, global::SharpDX.Direct3D11.MapMode mode, global::SharpDX.Direct3D11.MapFlags flags, out global::SharpDX.DataStream stream)
        {
            if (subresource < 0)
                throw new ArgumentOutOfRangeException("subresource");
            return _deviceContext.MapSubresource(resource, subresource, mode, flags, out stream);
        }
        public void UnmapSubresource(global::SharpDX.Direct3D11.Resource resource, int subresource)
        {
            if (subresource < 0)
                throw new ArgumentOutOfRangeException("subresource");
            _deviceContext.UnmapSubresource(resource, subresource);
        }
        public void UpdateSubresource<T>(T[] data, global::SharpDX.Direct3D11.Resource resource, int subresource = 0, int rowPitch = 0, int depthPitch = 0, global::SharpDX.Direct3D11.ResourceRegion? region = null) where T : struct
        {
            if (subresource < 0)
                throw new ArgumentOutOfRangeException("subresource");
            if (rowPitch < 0)
                throw new ArgumentOutOfRangeException("rowPitch");
            if (depthPitch < 0)
                throw new ArgumentOutOfRangeException("depthPitch");
            _deviceContext.UpdateSubresource(data, resource, subresource, rowPitch, depthPitch, region);
        }
        public void UpdateSubresource(global::SharpDX.DataBox dataBox, global::SharpDX.Direct3D11.Resource resource, int subresource = 0, global::SharpDX.Direct3D11.ResourceRegion? region = null)
        {
            if (subresource < 0)
                throw new ArgumentOutOfRangeException("subresource");
            if (region.HasValue)
                _deviceContext.UpdateSubresource(dataBox, resource, subresource, region.Value);
            else
                _deviceContext.UpdateSubresource(dataBox, resource, subresource);
        }
        public void GenerateMips(global::SharpDX.Direct3D11.ShaderResourceView resourceView)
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
            base.ApplyTexture(stage, texture);
            var texture11 = texture as RenderTexture11;
            global::SharpDX.Direct3D11.ShaderResourceView view = texture11 == null ? null : texture11.View;
            _deviceContext.PixelShader.SetShaderResource(stage, view);
        }
        public Texture2D11 CreateTexture(global::SharpDX.Direct3D11.Texture2DDescription descr)
        {
            return new Texture2D11(_device, descr);
        }
        public global::SharpDX.Direct3D11.ShaderResourceView CreateResourceView(global::SharpDX.Direct3D11.Resource resource)
        {
            return new global::SharpDX.Direct3D11.ShaderResourceView(_device, resource);
        }
        public global::SharpDX.Direct3D11.SamplerState CreateSampler(global::SharpDX.Direct3D11.SamplerStateDescription descr)
        {
            return new global::SharpDX.Direct3D11.SamplerState(_device, descr);
        }
        public void SetSampler(int slot, global::SharpDX.Direct3D11.SamplerState sampler)
        {
            _deviceContext.PixelShader.SetSampler(slot, sampler);
        }
        #endregion
    }
}
