/*
 * Defines the abstract base for a rendering backend: nested value types describe pipeline state,
 * and each cached state keeps a current value plus a default value. Property setters send a
 * changed value to an abstract Set hook, then update the private Changes bitmask, whose bits mark
 * states that now differ from their defaults. RestoreStates uses that mask to push back only those
 * states. InitializeDefaults relies on InitStockStates having filled the stock structs first. The
 * static Create picks a DX9 or DX11 subclass, and the remaining members map hit-test render
 * targets to colours, build dash textures and locate embedded shader resources.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using SharpDX;
using Jalvador.Base;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    #region Public types

    /// <summary>
    /// Minimal contract for writing a device description to a TextWriter; RenderDevice implements
    /// it by leaving DumpInfo abstract for each backend.
    /// </summary>
    public interface IRenderDeviceInfo
    {
        void DumpInfo(TextWriter writer);
    }

    /// <summary>
    /// Holds the cached state for one device. The constructor only stores settings and creates the
    /// resource store; the stock states and the current/default pairs are filled later by
    /// InitStockStates and InitializeDefaults.
    /// </summary>
    public abstract class RenderDevice : IRenderDeviceInfo, System.IDisposable
    {
        #region Public types

        /// <summary>
        /// Plain value type, so each assignment or parameter pass makes a copy; Create changes
        /// CreateMode on its own copy without touching the caller's struct.
        /// </summary>
        public struct Settings
        {
            public CreateMode CreateMode;
            public int FrameSkipCount;
            public bool UseSRgb;
            public int MultiSampleCount;
            public int MultiSampleQuality;

            /// <summary>
            /// Builds a Settings from the application's configured values, mapping each configured
            /// rendering property onto the matching field.
            /// </summary>
            public static Settings GetConfiguredDefaults()
            {
                // The global:: qualifier is needed because the unqualified name Settings here
                // resolves to this nested struct, not to the generated application settings class.
                var settings = global::Jalvador.Lib3D.Properties.Settings.Default;
                return new Settings
                {
                    CreateMode = settings.RenderingDirectXRuntime,
                    FrameSkipCount = settings.RenderingFrameSkipCount,
                    MultiSampleCount = settings.RenderingMSAACount,
                    MultiSampleQuality = settings.RenderingMSAAQuality,
                    UseSRgb = settings.RenderingUseSRgb
                };
            }
        }

        /// <summary>
        /// Payload for ViewSizeChanged; SetViewSize fills it with the width and height it receives,
        /// and the fields are readonly once built.
        /// </summary>
        public class ViewSizeChangedArgs : System.EventArgs
        {
            public readonly int Width;
            public readonly int Height;

            public ViewSizeChangedArgs(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        /// <summary>
        /// Depth and stencil configuration with separate stencil operations for clockwise and
        /// counter-clockwise faces; InitStockStates builds the two stock variants from it.
        /// </summary>
        public struct DepthStencilConfig
        {
            public bool DepthEnable;
            public bool DepthWriteEnable;
            public CompareFunc DepthFunc;

            public bool StencilEnable;
            public byte StencilReadMask;
            public byte StencilWriteMask;
            public DepthStencilOp StencilOpCW;
            public DepthStencilOp StencilOpCCW;

            /// <summary>
            /// Taken by ref so the struct is not copied on each call. It compares every field and
            /// delegates the two nested stencil-op structs to DepthStencilOp.EqualsTo. The state
            /// setters use it to skip redundant backend calls.
            /// </summary>
            public bool EqualsTo(ref DepthStencilConfig dsc)
            {
                return this.DepthEnable == dsc.DepthEnable && this.DepthWriteEnable == dsc.DepthWriteEnable &&
                    this.DepthFunc == dsc.DepthFunc && this.StencilEnable == dsc.StencilEnable &&
                    this.StencilReadMask == dsc.StencilReadMask && this.StencilWriteMask == dsc.StencilWriteMask &&
                    this.StencilOpCW.EqualsTo(ref dsc.StencilOpCW) &&
                    this.StencilOpCCW.EqualsTo(ref dsc.StencilOpCCW);
            }
        }

        public struct DepthStencilOp
        {
            public CompareFunc CompareFunc;
            public StencilFunc DepthFailOp;
            public StencilFunc FailOp;
            public StencilFunc PassOp;

            /// <summary>
            /// Field-by-field equality of all four members, used only through
            /// DepthStencilConfig.EqualsTo in this class.
            /// </summary>
            public bool EqualsTo(ref DepthStencilOp dso)
            {
                return this.CompareFunc == dso.CompareFunc && this.DepthFailOp == dso.DepthFailOp &&
                    this.FailOp == dso.FailOp && this.PassOp == dso.PassOp;
            }
        }

        /// <summary>
        /// Colour and alpha channels get their own source factor, destination factor and operator;
        /// WriteMask picks which channels are written.
        /// </summary>
        public struct BlendingState
        {
            public bool Enable;
            public Blend SrcBlend;
            public Blend DstBlend;
            public BlendOp BlendOp;

            public Blend SrcBlendAlpha;
            public Blend DstBlendAlpha;
            public BlendOp BlendOpAlpha;

            public ColorWriteMask WriteMask;

            public bool EqualsTo(ref BlendingState b)
            {
                // Compares all eight fields; the property setters use it to decide whether a
                // backend call and a Changes update are needed.
                return this.Enable == b.Enable && this.SrcBlend == b.SrcBlend && this.DstBlend == b.DstBlend &&
                    this.BlendOp == b.BlendOp && this.SrcBlendAlpha == b.SrcBlendAlpha &&
                    this.DstBlendAlpha == b.DstBlendAlpha && this.BlendOpAlpha == b.BlendOpAlpha &&
                    this.WriteMask == b.WriteMask;
            }
        }

        /// <summary>
        /// Selects the backend in Create; AutoDetect also falls back between backends, while the
        /// Force values each pick a single constructor.
        /// </summary>
        public enum CreateMode
        {
            AutoDetect,
            ForceDX9,
            ForceDX11,
            ForceDX11WARP
        }

        /// <summary>
        /// Like most of the state enums below, numbering starts at 1, so a zero-initialised field
        /// of these types holds no named member; InitStockStates therefore sets every enum field of
        /// the stock structs explicitly.
        /// </summary>
        public enum PrimitiveType
        {
            PointList = 1,
            LineList = 2,
            LineStrip = 3,
            TriangleList = 4,
            TriangleStrip = 5,
        }

        public enum CompareFunc
        {
            Never = 1,
            Less = 2,
            Equal = 3,
            LessEqual = 4,
            Greater = 5,
            NotEqual = 6,
            GreaterEqual = 7,
            Always = 8
        }

        public enum StencilFunc
        {
            Keep = 1,
            Zero = 2,
            Replace = 3,
            IncrementAndClamp = 4,
            DecrementAndClamp = 5,
            Invert = 6,
            Increment = 7,
            Decrement = 8
        }

        public enum CullMode
        {
            None = 1,
            Clockwise = 2,
            Counterclockwise = 3
        }

        public enum FillMode
        {
            Point = 1,
            WireFrame = 2,
            Solid = 3
        }

        /// <summary>
        /// Combinable flags: DepthAndStensil is 2|4 = 6 and All is 1|6 = 7.
        /// </summary>
        [System.Flags]
        public enum ClearFlags
        {
            None = 0,
            RenderTarget = 1,
            Depth = 2,
            Stensil = 4,
            DepthAndStensil = Depth | Stensil,
            All = RenderTarget | DepthAndStensil
        }

        /// <summary>
        /// Only World, View, Projection and Texture0 are cached by this class; the other texture
        /// slots exist in the enum but have no property here.
        /// </summary>
        public enum TransformType
        {
            World = 0,
            View = 1,
            Projection = 2,
            Texture0 = 3,
            Texture1 = 4,
            Texture2 = 5,
            Texture3 = 6,
            Texture4 = 7,
            Texture5 = 8,
            Texture6 = 9,
            Texture7 = 10,
        }

        public enum BlendOp
        {
            Add = 1,
            Subtract = 2,
            ReverseSubtract = 3,
            Minimum = 4,
            Maximum = 5,
        }

        public enum Blend
        {
            Zero = 1,
            One = 2,
            SourceColor = 3,
            InverseSourceColor = 4,
            SourceAlpha = 5,
            InverseSourceAlpha = 6,
            DestinationAlpha = 7,
            InverseDestinationAlpha = 8,
            DestinationColor = 9,
            InverseDestinationColor = 10,
            SourceAlphaSaturated = 11,
            BlendFactor = 14,
            InverseBlendFactor = 15,
        }

        /// <summary>
        /// Per-channel write bits; All is 1|2|4|8 = 15, so every channel is written.
        /// </summary>
        [System.Flags]
        public enum ColorWriteMask
        {
            Red = 1,
            Green = 2,
            Blue = 4,
            Alpha = 8,
            All = (((1 | 2) | 4) | 8)
        }

        #endregion

        #region Public state

        // Disposable objects that buffer frequently-changing data should be global to the render device.
        // However, objects that maintain state should be local to the class that uses it, though they
        // can reside in the global object store for re-use.

        public ResourceDictionary Resources { get; private set; }

        /// <summary>
        /// Copy of the Settings passed to the constructor; being readonly, it cannot be reassigned
        /// after construction.
        /// </summary>
        public readonly Settings settings;

        public abstract bool CanGetNativeD3D9Surface { get; }

        public abstract void DumpInfo(TextWriter writer);

        #endregion

        /// <summary>
        /// Creates the resource store that IsDisposed and Dispose later test, so a device counts as
        /// live from construction until Dispose.
        /// </summary>
        public RenderDevice(Settings settings)
        {
            this.settings = settings;
            Resources = new ResourceDictionary();
        }

        #region Global state management

        /// <summary>
        /// Builds the stock states that InitializeDefaults installs and that the Stock properties
        /// return. With the enabled blend, colour = src·srcA + dst·(1−srcA) and alpha = srcA +
        /// dstA·(1−srcA); for srcA = 0.5 and dstA = 0.5 the resulting alpha is 0.5 + 0.25 = 0.75.
        /// </summary>
        public void InitStockStates()
        {
            _stockBlendEnable = new BlendingState
            {
                Enable = true,
                BlendOp = BlendOp.Add,
                SrcBlend = Blend.SourceAlpha,
                DstBlend = Blend.InverseSourceAlpha,
                BlendOpAlpha = BlendOp.Add,
                SrcBlendAlpha = Blend.One,
                DstBlendAlpha = Blend.InverseSourceAlpha,
                WriteMask = ColorWriteMask.All
            };
            // Struct assignment copies, so turning Enable off below leaves _stockBlendEnable
            // unchanged and the two stock blends differ only in Enable.
            _stockBlendDisable = _stockBlendEnable;
            _stockBlendDisable.Enable = false;

            // Depth test and depth writes are off, but DepthFunc is still LessEqual, so the
            // enabled variant copied from it below tests with LessEqual. The stencil ops are
            // Always/Keep with full 0xFF masks.
            _stockDepthAndWriteDisable = new DepthStencilConfig
            {
                DepthEnable = false,
                DepthWriteEnable = false,
                DepthFunc = CompareFunc.LessEqual,

                StencilEnable = false,
                StencilReadMask = 0xFF,
                StencilWriteMask = 0xFF,
                StencilOpCW = new DepthStencilOp
                {
                    CompareFunc = CompareFunc.Always,
                    DepthFailOp = StencilFunc.Keep,
                    FailOp = StencilFunc.Keep,
                    PassOp = StencilFunc.Keep
                },
                StencilOpCCW = new DepthStencilOp
                {
                    CompareFunc = CompareFunc.Always,
                    DepthFailOp = StencilFunc.Keep,
                    FailOp = StencilFunc.Keep,
                    PassOp = StencilFunc.Keep
                }
            };
            // Copied from the disabled config, so the only differences are DepthEnable and
            // DepthWriteEnable.
            _stockDepthAndWriteEnable = _stockDepthAndWriteDisable;
            _stockDepthAndWriteEnable.DepthEnable = true;
            _stockDepthAndWriteEnable.DepthWriteEnable = true;

            // White ambient, diffuse and specular with full alpha and a specular power of 96;
            // InitializeDefaults makes this the current and default material.
            _stockMaterial = new Material
            {
                Alpha = 1,
                Power = 96.0f,
                Ambient = Color3.White,
                Diffuse = Color3.White,
                Specular = Color3.White
            };
        }

        /// <summary>
        /// For each cached state it calls the backend Get hook, pushes a fixed starting value
        /// through the Set hook, and then stores that value as both current and default. Because of
        /// that, every current/default pair matches when it ends, which is why Changes is cleared
        /// at the end. It must run after InitStockStates, since the stock structs are otherwise
        /// still zero-filled.
        /// </summary>
        protected void InitializeDefaults()
        {
            GetDepthStencilState(ref _depthStencilState);
            SetDepthStencilState(ref _stockDepthAndWriteDisable);
            // The chained assignment writes the same stock value to the default first and then to
            // the current field, so this pair starts out equal.
            _depthStencilStateMemo = _depthStencilState = _stockDepthAndWriteDisable;

            _lightingEnable = GetLightingEnable();
            SetLightingEnable(false);
            _lightingEnableMemo = _lightingEnable = false;

            GetMaterial(ref _material);
            SetMaterial(ref _stockMaterial);
            _materialMemo = _material = _stockMaterial;

            GetBlendState(ref _blendState);
            SetBlendState(ref _stockBlendDisable);
            _blendStateMemo = _blendState = _stockBlendDisable;

            _fillMode = GetFillMode();
            SetFillMode(FillMode.Solid);
            _fillModeMemo = _fillMode = FillMode.Solid;

            _cull = GetCullMode();
            SetCullMode(CullMode.None);
            _cullMemo = _cull = CullMode.None;

            _smoothShading = GetSmoothShading();
            SetSmoothShading(true);
            _smoothShadingMemo = _smoothShading = true;

            // Opaque black (alpha 1) is the starting global ambient, so ambient contributes no
            // colour until GlobalAmbient is changed.
            var black = new Color4(0, 0, 0, 1);
            GetGlobalAmbient(ref _globalAmbient);
            SetGlobalAmbient(ref black);
            _globalAmbientMemo = _globalAmbient = black;

            // Identity is used for view, projection, world and the stage-0 texture transform, so
            // geometry passes through untransformed until a caller sets these.
            var identity = Matrix.Identity;

            GetTransform(TransformType.View, ref _viewTransform);
            SetTransform(TransformType.View, ref identity);
            _viewTransformMemo = _viewTransform = identity;

            GetTransform(TransformType.Projection, ref _projectionTransform);
            SetTransform(TransformType.Projection, ref identity);
            _projectionTransformMemo = _projectionTransform = identity;

            GetTransform(TransformType.World, ref _worldTransform);
            SetTransform(TransformType.World, ref identity);
            _worldTransformMemo = _worldTransform = identity;

            GetTransform(TransformType.Texture0, ref _textureTransform);
            SetTransform(TransformType.Texture0, ref identity);
            _textureTransformMemo = _textureTransform = identity;

            // Unbinds each of the 8 tracked texture stages on the backend and clears both the
            // current and default slots, so no stage is flagged as changed.
            for (int index = 0; index < MaxNumStoredTextures; index++)
            {
                ApplyTexture(index, null);
                _texturesMemo[index] = _textures[index] = null;
            }

            // Every current value now equals its default, so no state needs restoring.
            Changes = DeviceState.None;
        }

        /// <summary>
        /// Number of texture stages tracked in _textures and _texturesMemo; stage n maps to bit
        /// TextureStage0 &lt;&lt; n in the Changes mask.
        /// </summary>
        private const int MaxNumStoredTextures = 8;

        /// <summary>
        /// Each protected field holds the value last sent to the backend, and the private Memo
        /// field beside it holds the default that RestoreStates reinstates. Derived classes can
        /// read the current values but not the defaults.
        /// </summary>
        protected DepthStencilConfig _depthStencilState;
        private DepthStencilConfig _depthStencilStateMemo;
        protected bool _lightingEnable;
        private bool _lightingEnableMemo;
        protected Material _material;
        private Material _materialMemo;
        protected BlendingState _blendState;
        private BlendingState _blendStateMemo;
        protected FillMode _fillMode;
        private FillMode _fillModeMemo;
        protected CullMode _cull;
        private CullMode _cullMemo;
        protected bool _smoothShading;
        private bool _smoothShadingMemo;
        protected Color4 _globalAmbient;
        private Color4 _globalAmbientMemo;
        protected Matrix _viewTransform;
        private Matrix _viewTransformMemo;
        protected Matrix _projectionTransform;
        private Matrix _projectionTransformMemo;
        protected Matrix _worldTransform;
        private Matrix _worldTransformMemo;
        protected Matrix _textureTransform;
        private Matrix _textureTransformMemo;

        /// <summary>
        /// Setter pattern shared by the state properties below: if the value differs it goes to the
        /// backend and becomes current, and then the state's Changes bit is cleared when it matches
        /// the default or set when it does not. Assigning an equal value makes no backend call and
        /// leaves Changes untouched.
        /// </summary>
        public DepthStencilConfig DepthStencilState
        {
            get { return _depthStencilState; }
            set
            {
                if (_depthStencilState.EqualsTo(ref value) == false)
                {
                    SetDepthStencilState(ref value);
                    _depthStencilState = value;

                    if (_depthStencilState.EqualsTo(ref _depthStencilStateMemo) == true)
                        Changes &= ~DeviceState.DepthStencilState;
                    else
                        Changes |= DeviceState.DepthStencilState;
                }
            }
        }
        /// <summary>
        /// Changes only the remembered default and makes no backend call; the Changes bit is
        /// recomputed so a later RestoreStates knows whether the current value must be replaced.
        /// </summary>
        public DepthStencilConfig DefaultDepthStencilState
        {
            get { return _depthStencilStateMemo; }
            set
            {
                if (_depthStencilStateMemo.EqualsTo(ref value) == false)
                {
                    _depthStencilStateMemo = value;

                    if (_depthStencilState.EqualsTo(ref _depthStencilStateMemo) == true)
                        Changes &= ~DeviceState.DepthStencilState;
                    else
                        Changes |= DeviceState.DepthStencilState;
                }
            }
        }

        /// <summary>
        /// Example: with default false, setting true calls SetLightingEnable(true) and sets the
        /// LightingEnable bit; setting false again calls the backend and clears the bit.
        /// </summary>
        public bool LightingEnable
        {
            get { return _lightingEnable; }
            set
            {
                if (_lightingEnable != value)
                {
                    SetLightingEnable(value);
                    _lightingEnable = value;

                    if (_lightingEnable == _lightingEnableMemo)
                        Changes &= ~DeviceState.LightingEnable;
                    else
                        Changes |= DeviceState.LightingEnable;
                }
            }
        }
        /// <summary>
        /// Example: while LightingEnable is true and the bit is set, setting this default to true
        /// clears the bit without any backend call, because current and default now agree.
        /// </summary>
        public bool DefaultLightingEnable
        {
            get { return _lightingEnableMemo; }
            set
            {
                if (_lightingEnableMemo != value)
                {
                    _lightingEnableMemo = value;

                    if (_lightingEnable == _lightingEnableMemo)
                        Changes &= ~DeviceState.LightingEnable;
                    else
                        Changes |= DeviceState.LightingEnable;
                }
            }
        }

        /// <summary>
        /// Same pattern as DepthStencilState, using Material.EqualsTo for both the redundancy check
        /// and the default comparison.
        /// </summary>
        public Material Material
        {
            get { return _material; }
            set
            {
                if (_material.EqualsTo(ref value) == false)
                {
                    SetMaterial(ref value);
                    _material = value;

                    if (_material.EqualsTo(ref _materialMemo) == true)
                        Changes &= ~DeviceState.Material;
                    else
                        Changes |= DeviceState.Material;
                }
            }
        }
        public Material DefaultMaterial
        {
            get { return _materialMemo; }
            set
            {
                if (_materialMemo.EqualsTo(ref value) == false)
                {
                    _materialMemo = value;

                    if (_material.EqualsTo(ref _materialMemo) == true)
                        Changes &= ~DeviceState.Material;
                    else
                        Changes |= DeviceState.Material;
                }
            }
        }

        /// <summary>
        /// Same pattern as DepthStencilState, comparing with BlendingState.EqualsTo.
        /// </summary>
        public BlendingState BlendState
        {
            get { return _blendState; }
            set
            {
                if (_blendState.EqualsTo(ref value) == false)
                {
                    SetBlendState(ref value);
                    _blendState = value;

                    if (_blendState.EqualsTo(ref _blendStateMemo) == true)
                        Changes &= ~DeviceState.BlendState;
                    else
                        Changes |= DeviceState.BlendState;
                }
            }
        }
        public BlendingState DefaultBlendState
        {
            get { return _blendStateMemo; }
            set
            {
                // BlendingState does not override Equals, so this uses ValueType.Equals, which
                // boxes value and compares its fields; the later comparison against the current
                // state uses EqualsTo.
                if (_blendStateMemo.Equals(value) == false)
                {
                    _blendStateMemo = value;

                    if (_blendState.EqualsTo(ref _blendStateMemo) == true)
                        Changes &= ~DeviceState.BlendState;
                    else
                        Changes |= DeviceState.BlendState;
                }
            }
        }

        /// <summary>
        /// Same pattern for the fill mode; enum values compare directly with != and ==.
        /// </summary>
        public FillMode Fill
        {
            get { return _fillMode; }
            set
            {
                if (_fillMode != value)
                {
                    SetFillMode(value);
                    _fillMode = value;

                    if (_fillMode == _fillModeMemo)
                        Changes &= ~DeviceState.FillMode;
                    else
                        Changes |= DeviceState.FillMode;
                }
            }
        }
        /// <summary>
        /// Write-only default: it updates the remembered fill mode and the FillMode bit without
        /// touching the backend.
        /// </summary>
        public FillMode DefaultFill
        {
            set
            {
                if (_fillModeMemo != value)
                {
                    _fillModeMemo = value;

                    if (_fillMode == _fillModeMemo)
                        Changes &= ~DeviceState.FillMode;
                    else
                        Changes |= DeviceState.FillMode;
                }
            }
        }

        /// <summary>
        /// Write-only current cull mode; the value can only be read back through the protected
        /// _cull field.
        /// </summary>
        public CullMode Cull
        {
            set
            {
                if (_cull != value)
                {
                    SetCullMode(value);
                    _cull = value;

                    if (_cull == _cullMemo)
                        Changes &= ~DeviceState.Cull;
                    else
                        Changes |= DeviceState.Cull;
                }
            }
        }
        /// <summary>
        /// Write-only default cull mode; only the Cull bit is recomputed here.
        /// </summary>
        public CullMode DefaultCull
        {
            set
            {
                if (_cullMemo != value)
                {
                    _cullMemo = value;

                    if (_cull == _cullMemo)
                        Changes &= ~DeviceState.Cull;
                    else
                        Changes |= DeviceState.Cull;
                }
            }
        }

        /// <summary>
        /// Write-only; forwards changes to SetSmoothShading and keeps the SmoothShading bit in line
        /// with the default.
        /// </summary>
        public bool SmoothShading
        {
            set
            {
                if (_smoothShading != value)
                {
                    SetSmoothShading(value);
                    _smoothShading = value;

                    if (_smoothShading == _smoothShadingMemo)
                        Changes &= ~DeviceState.SmoothShading;
                    else
                        Changes |= DeviceState.SmoothShading;
                }
            }
        }
        /// <summary>
        /// Write-only default for smooth shading, with the same bit recomputation as the other
        /// Default setters.
        /// </summary>
        public bool DefaultSmoothShading
        {
            set
            {
                if (_smoothShadingMemo != value)
                {
                    _smoothShadingMemo = value;

                    if (_smoothShading == _smoothShadingMemo)
                        Changes &= ~DeviceState.SmoothShading;
                    else
                        Changes |= DeviceState.SmoothShading;
                }
            }
        }

        /// <summary>
        /// Uses Color4 equality, so the skip happens only when every component matches the current
        /// colour.
        /// </summary>
        public Color4 GlobalAmbient
        {
            get { return _globalAmbient; }
            set
            {
                if (_globalAmbient != value)
                {
                    SetGlobalAmbient(ref value);
                    _globalAmbient = value;

                    if (_globalAmbient == _globalAmbientMemo)
                        Changes &= ~DeviceState.GlobalAmbient;
                    else
                        Changes |= DeviceState.GlobalAmbient;
                }
            }
        }
        /// <summary>
        /// Updates the remembered ambient colour and recomputes the GlobalAmbient bit with no
        /// backend call.
        /// </summary>
        public Color4 DefaultGlobalAmbient
        {
            get { return _globalAmbientMemo; }
            set
            {
                if (_globalAmbientMemo != value)
                {
                    _globalAmbientMemo = value;

                    if (_globalAmbient == _globalAmbientMemo)
                        Changes &= ~DeviceState.GlobalAmbient;
                    else
                        Changes |= DeviceState.GlobalAmbient;
                }
            }
        }

        /// <summary>
        /// Matrix comparisons go through AreMatricesExactlyEqual, so a transform that differs only
        /// by rounding still counts as changed and is sent to the backend.
        /// </summary>
        public Matrix ViewTransform
        {
            get { return _viewTransform; }
            set
            {
                if (AreMatricesExactlyEqual(ref _viewTransform, ref value) == false)
                {
                    SetTransform(TransformType.View, ref value);
                    _viewTransform = value;

                    if (AreMatricesExactlyEqual(ref _viewTransform, ref _viewTransformMemo) == true)
                        Changes &= ~DeviceState.ViewTransform;
                    else
                        Changes |= DeviceState.ViewTransform;
                }
            }
        }
        /// <summary>
        /// Updates the default view matrix only; the ViewTransform bit tracks whether the current
        /// matrix still matches it.
        /// </summary>
        public Matrix DefaultViewTransform
        {
            get { return _viewTransformMemo; }
            set
            {
                if (AreMatricesExactlyEqual(ref _viewTransformMemo, ref value) == false)
                {
                    _viewTransformMemo = value;

                    if (AreMatricesExactlyEqual(ref _viewTransform, ref _viewTransformMemo) == true)
                        Changes &= ~DeviceState.ViewTransform;
                    else
                        Changes |= DeviceState.ViewTransform;
                }
            }
        }

        public Matrix ProjectionTransform
        {
            get { return _projectionTransform; }
            set
            {
                if (AreMatricesExactlyEqual(ref _projectionTransform, ref value) == false)
                {
                    SetTransform(TransformType.Projection, ref value);
                    _projectionTransform = value;

                    if (AreMatricesExactlyEqual(ref _projectionTransform, ref _projectionTransformMemo) == true)
                        Changes &= ~DeviceState.ProjectionTransform;
                    else
                        Changes |= DeviceState.ProjectionTransform;
                }
            }
        }
        /// <summary>
        /// Write-only default projection; only the ProjectionTransform bit is recomputed.
        /// </summary>
        public Matrix DefaultProjectionTransform
        {
            set
            {
                if (AreMatricesExactlyEqual(ref _projectionTransformMemo, ref value) == false)
                {
                    _projectionTransformMemo = value;

                    if (AreMatricesExactlyEqual(ref _projectionTransform, ref _projectionTransformMemo) == true)
                        Changes &= ~DeviceState.ProjectionTransform;
                    else
                        Changes |= DeviceState.ProjectionTransform;
                }
            }
        }

        /// <summary>
        /// Same pattern for the world matrix, sent as TransformType.World.
        /// </summary>
        public Matrix WorldTransform
        {
            get { return _worldTransform; }
            set
            {
                if (AreMatricesExactlyEqual(ref _worldTransform, ref value) == false)
                {
                    SetTransform(TransformType.World, ref value);
                    _worldTransform = value;

                    if (AreMatricesExactlyEqual(ref _worldTransform, ref _worldTransformMemo) == true)
                        Changes &= ~DeviceState.WorldTransform;
                    else
                        Changes |= DeviceState.WorldTransform;
                }
            }
        }
        /// <summary>
        /// Updates the default world matrix and recomputes the WorldTransform bit.
        /// </summary>
        public Matrix DefaultWorldTransform
        {
            get { return _worldTransformMemo; }
            set
            {
                if (AreMatricesExactlyEqual(ref _worldTransformMemo, ref value) == false)
                {
                    _worldTransformMemo = value;

                    if (AreMatricesExactlyEqual(ref _worldTransform, ref _worldTransformMemo) == true)
                        Changes &= ~DeviceState.WorldTransform;
                    else
                        Changes |= DeviceState.WorldTransform;
                }
            }
        }

        /// <summary>
        /// Drives only the stage-0 texture transform (TransformType.Texture0).
        /// </summary>
        public Matrix TextureTransform
        {
            get { return _textureTransform; }
            set
            {
                if (AreMatricesExactlyEqual(ref _textureTransform, ref value) == false)
                {
                    SetTransform(TransformType.Texture0, ref value);
                    _textureTransform = value;

                    if (AreMatricesExactlyEqual(ref _textureTransform, ref _textureTransformMemo) == true)
                        Changes &= ~DeviceState.TextureTransform;
                    else
                        Changes |= DeviceState.TextureTransform;
                }
            }
        }
        /// <summary>
        /// Updates the default stage-0 texture matrix and recomputes the TextureTransform bit.
        /// </summary>
        public Matrix DefaultTextureTransform
        {
            get { return _textureTransformMemo; }
            set
            {
                if (AreMatricesExactlyEqual(ref _textureTransformMemo, ref value) == false)
                {
                    _textureTransformMemo = value;

                    if (AreMatricesExactlyEqual(ref _textureTransform, ref _textureTransformMemo) == true)
                        Changes &= ~DeviceState.TextureTransform;
                    else
                        Changes |= DeviceState.TextureTransform;
                }
            }
        }

        /// <summary>
        /// Compares all 16 elements with float ==, so +0 and −0 count as equal, while a matrix
        /// containing NaN never equals anything, itself included, and is reported as changed on
        /// each assignment.
        /// </summary>
        public static bool AreMatricesExactlyEqual(ref Matrix m1, ref Matrix m2)
        {
            return m1.M11 == m2.M11 && m1.M12 == m2.M12 && m1.M13 == m2.M13 && m1.M14 == m2.M14 &&
                   m1.M21 == m2.M21 && m1.M22 == m2.M22 && m1.M23 == m2.M23 && m1.M24 == m2.M24 &&
                   m1.M31 == m2.M31 && m1.M32 == m2.M32 && m1.M33 == m2.M33 && m1.M34 == m2.M34 &&
                   m1.M41 == m2.M41 && m1.M42 == m2.M42 && m1.M43 == m2.M43 && m1.M44 == m2.M44;
        }

        /// <summary>
        /// Backend hooks. The Get variants read the device's current value, and the Set variants
        /// apply a value; the base class calls Set only after its own cache comparison has found a
        /// difference.
        /// </summary>
        protected abstract void GetDepthStencilState(ref DepthStencilConfig oldValue);

        protected abstract void SetDepthStencilState(ref DepthStencilConfig newValue);

        protected abstract bool GetLightingEnable();

        protected abstract void SetLightingEnable(bool newValue);

        protected abstract void GetMaterial(ref Material oldValue);

        protected abstract void SetMaterial(ref Material newValue);

        protected abstract void GetBlendState(ref BlendingState oldValue);

        protected abstract void SetBlendState(ref BlendingState newValue);

        protected abstract FillMode GetFillMode();

        protected abstract void SetFillMode(FillMode newValue);

        protected abstract CullMode GetCullMode();

        protected abstract void SetCullMode(CullMode newValue);

        protected abstract bool GetSmoothShading();

        protected abstract void SetSmoothShading(bool newValue);

        protected abstract void GetGlobalAmbient(ref Color4 oldValue);

        protected abstract void SetGlobalAmbient(ref Color4 newValue);

        /// <summary>
        /// Binds texture to stage on the backend; InitializeDefaults passes null to unbind each
        /// stage.
        /// </summary>
        protected abstract void ApplyTexture(int stage, IRenderTexture texture);

        protected abstract void SetTransform(TransformType state, ref Matrix matrix);

        protected abstract void GetTransform(TransformType state, ref Matrix matrix);

        /// <summary>
        /// Current texture per stage, indexed 0..7; the private array beside it holds the default
        /// for each stage. A stage outside that range makes the array access throw.
        /// </summary>
        protected IRenderTexture[] _textures = new IRenderTexture[MaxNumStoredTextures];
        private IRenderTexture[] _texturesMemo = new IRenderTexture[MaxNumStoredTextures];

        /// <summary>
        /// Returns the cached binding without asking the backend; a stage outside 0..7 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public IRenderTexture GetTexture(int stage)
        {
            return _textures[stage];
        }

        /// <summary>
        /// Textures are compared by reference, since == on an interface type cannot be overloaded.
        /// Example: stage 3 toggles bit TextureStage0 &lt;&lt; 3 in Changes, which is set unless
        /// texture is the stored default for stage 3.
        /// </summary>
        public void SetTexture(int stage, IRenderTexture texture)
        {
            if (_textures[stage] != texture)
            {
                ApplyTexture(stage, texture);
                _textures[stage] = texture;

                if (texture == _texturesMemo[stage])
                    Changes &= ~(DeviceState)((int)DeviceState.TextureStage0 << stage);
                else
                    Changes |= (DeviceState)((int)DeviceState.TextureStage0 << stage);
            }
        }

        /// <summary>
        /// Lights are not cached or included in the Changes mask, so RestoreStates does not reset
        /// them.
        /// </summary>
        public abstract bool IsLightEnabled(int index);

        public abstract void EnableLight(int index, bool enable);

        public abstract void SetLight(int index, ref Light light);

        #endregion

        #region Operative methods

        public abstract void BeginScene();

        public abstract void EndScene();

        /// <summary>
        /// Clears the buffers named in flags; color, depth and stensil supply the clear values for
        /// the respective buffers.
        /// </summary>
        public abstract void Clear(ClearFlags flags, Color4 color, float depth, int stensil);

        public abstract void DrawPrimitives(PrimitiveType primitiveType,
            int startVertex, int primitiveCount);

        /// <summary>
        /// Draws vertices supplied from a managed struct array; the optional shader names are
        /// passed through unchanged to the backend.
        /// </summary>
        public abstract void DrawUserPrimitives<T>(PrimitiveType primitiveType,
            int primitiveCount, T[] primitives, string shaderNormal = null, string shaderHitTest = null)
            where T : struct;

        public abstract void DrawIndexedPrimitive(PrimitiveType primitiveType, int baseVertex,
            int startVertex, int numVertices, int startIndex, int primitiveCount);

        public abstract void DrawIndexedPrimitiveInstanced(PrimitiveType primitiveType, int baseVertex,
            int startVertex, int numVertices, int startIndex, int primitiveCount,
            int startInstance, int instanceCount);

        public abstract Viewport Viewport { get; protected set; }

        /// <summary>
        /// Restores selected states to their defaults, using Changes to skip states that already
        /// match.
        /// </summary>
        public void RestoreStates(DeviceState parms)
        {
            // Masking with Changes drops states already at their defaults. Example: asking for
            // Cull|Material while only Material differs leaves just Material, so the cull mode is
            // not sent again.
            parms &= Changes;
            if (parms == 0)
                return;

            if ((parms & DeviceState.DepthStencilState) != 0)
            {
                SetDepthStencilState(ref _depthStencilStateMemo);
                _depthStencilState = _depthStencilStateMemo;
            }

            if ((parms & DeviceState.LightingEnable) != 0)
            {
                SetLightingEnable(_lightingEnableMemo);
                _lightingEnable = _lightingEnableMemo;
            }

            if ((parms & DeviceState.Material) != 0)
            {
                SetMaterial(ref _materialMemo);
                _material = _materialMemo;
            }

            if ((parms & DeviceState.BlendState) != 0)
            {
                SetBlendState(ref _blendStateMemo);
                _blendState = _blendStateMemo;
            }

            if ((parms & DeviceState.FillMode) != 0)
            {
                SetFillMode(_fillModeMemo);
                _fillMode = _fillModeMemo;
            }

            if ((parms & DeviceState.Cull) != 0)
            {
                SetCullMode(_cullMemo);
                _cull = _cullMemo;
            }

            if ((parms & DeviceState.SmoothShading) != 0)
            {
                SetSmoothShading(_smoothShadingMemo);
                _smoothShading = _smoothShadingMemo;
            }

            if ((parms & DeviceState.GlobalAmbient) != 0)
            {
                SetGlobalAmbient(ref _globalAmbientMemo);
                _globalAmbient = _globalAmbientMemo;
            }

            if ((parms & DeviceState.ViewTransform) != 0)
            {
                SetTransform(TransformType.View, ref _viewTransformMemo);
                _viewTransform = _viewTransformMemo;
            }

            if ((parms & DeviceState.ProjectionTransform) != 0)
            {
                SetTransform(TransformType.Projection, ref _projectionTransformMemo);
                _projectionTransform = _projectionTransformMemo;
            }

            if ((parms & DeviceState.WorldTransform) != 0)
            {
                SetTransform(TransformType.World, ref _worldTransformMemo);
                _worldTransform = _worldTransformMemo;
            }

            if ((parms & DeviceState.TextureTransform) != 0)
            {
                SetTransform(TransformType.Texture0, ref _textureTransformMemo);
                _textureTransform = _textureTransformMemo;
            }

            // TextureAny is tested first so the per-stage loop runs only when at least one stage
            // bit remains after masking.
            if ((parms & DeviceState.TextureAny) != 0)
            {
                for (int index = 0; index < MaxNumStoredTextures; index++)
                {
                    // Restores only the stages whose own bit survived the mask, assigning the
                    // default to the cache and passing it to ApplyTexture in one expression.
                    if (((int)parms & ((int)DeviceState.TextureStage0 << index)) != 0)
                    {
                        ApplyTexture(index, _textures[index] = _texturesMemo[index]);
                    }
                }
            }

            // Clears just the bits that were restored; other pending differences stay recorded for
            // a later call.
            Changes &= ~parms;
        }

        /// <summary>
        /// XOR with All flips every bit that All contains, so passing WorldTransform restores every
        /// differing state except the world matrix.
        /// </summary>
        public void RestoreStatesExcept(DeviceState parms)
        {
            RestoreStates(DeviceState.All ^ parms);
        }

        #endregion

        #region Internal state

        /// <summary>
        /// Filled by InitStockStates and exposed read-only through the properties below.
        /// </summary>
        private DepthStencilConfig _stockDepthAndWriteDisable;
        private DepthStencilConfig _stockDepthAndWriteEnable;
        private BlendingState _stockBlendDisable;
        private BlendingState _stockBlendEnable;
        private Material _stockMaterial;

        /// <summary>
        /// Each getter returns a struct copy, so callers can modify the result and assign it to a
        /// state property without changing the stock value.
        /// </summary>
        public DepthStencilConfig StockDepthAndWriteDisable { get { return _stockDepthAndWriteDisable; } }
        public DepthStencilConfig StockDepthAndWriteEnable { get { return _stockDepthAndWriteEnable; } }
        public BlendingState StockBlendDisable { get { return _stockBlendDisable; } }
        public BlendingState StockBlendEnable { get { return _stockBlendEnable; } }
        public Material StockMaterial { get { return _stockMaterial; } }

        /// <summary>
        /// Keyed lookups; GetOrCreateDashTexture relies on GetOrCreateTexture returning the same
        /// texture for a repeated key and on IsBuilt to tell whether it still needs pixel data.
        /// </summary>
        public abstract IRenderTexture GetOrCreateTexture(string fileName);

        public abstract IRenderVertexLayout GetOrCreateVertexLayout(FaceList.Format format,
            string shaderNormal = null, string shaderHitTest = null);

        public abstract IRenderVertexLayout GetOrCreateVertexLayout<TVertex>(
            string shaderNormal = null, string shaderHitTest = null);

        public abstract IRenderVertexLayout GetOrCreateVertexLayout<TVertex, TInstance>(
            string shaderNormal = null, string shaderHitTest = null);

        public abstract IRenderVertexBuffer GetOrCreateVertexBuffer(string key);

        public abstract IRenderIndexBuffer GetOrCreateIndexBuffer(string key);

        /// <summary>
        /// Rounds value up to the next multiple of 2^power2. Example: RoundToNext(13, 3) uses mask
        /// 7, giving (13 + 7) &amp; ~7 = 20 &amp; ~7 = 16. The assert keeps 1 &lt;&lt; power2
        /// inside the positive int range.
        /// </summary>
        protected static int RoundToNext(int value, int power2)
        {
            Debug.Assert(power2 < 31);

            int mask = (1 << power2) - 1;
            return (value + mask) & ~mask;
        }

        /// <summary>
        /// Keeps oldValue when it is already large enough, otherwise grows to newValue rounded up
        /// to a multiple of 256. Example: old 100 and new 300 give (300 + 255) &amp; ~255 = 512.
        /// </summary>
        protected static int BiggerOrRounded(int oldValue, int newValue)
        {
            if (oldValue >= newValue)
                return oldValue;

            return RoundToNext(newValue, 8);
        }

        #endregion

        #region Misc methods

        public abstract nint GetRenderTargetNativePtr();

        /// <summary>
        /// The base only raises ViewSizeChanged with the new size; reset is not used here.
        /// </summary>
        public virtual void SetViewSize(bool reset, int width, int height)
        {
            if(ViewSizeChanged != null)
                ViewSizeChanged(this, new ViewSizeChangedArgs(width, height));
        }

        public abstract void Present();

        /// <summary>
        /// Disposing the resource store and nulling it makes IsDisposed true, and a second call
        /// finds Resources null and does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (Resources != null)
            {
                Resources.Dispose();
                Resources = null;
            }
        }

        /// <summary>
        /// Depends on Dispose being the only place that sets Resources to null after construction.
        /// </summary>
        public bool IsDisposed { get { return Resources == null; } }

        #endregion // Misc methods

        /// <summary>
        /// Bit set for each cached state whose current value differs from its default; the setters,
        /// the Default setters, SetTexture, RestoreStates and InitializeDefaults keep it current.
        /// </summary>
        private DeviceState Changes;

        /// <summary>
        /// Public delegate field raised by SetViewSize; with no subscribers it is null and the
        /// raise is skipped.
        /// </summary>
        public System.EventHandler<ViewSizeChangedArgs> ViewSizeChanged;

        /// <summary>
        /// Factory method.
        /// </summary>
        public static RenderDevice Create(nint hWnd, Settings settings)
        {
            // Null is returned only when AutoDetect runs on a system below version 6.1 and DX9
            // creation also fails.
            RenderDevice renderDevice = null;
            switch (settings.CreateMode)
            {
                case CreateMode.ForceDX9:
                    renderDevice = new RenderDevice9(hWnd, settings);
                    break;

                case CreateMode.ForceDX11:
                case CreateMode.ForceDX11WARP:
                    renderDevice = new RenderDevice11(hWnd, settings);
                    break;

                case CreateMode.AutoDetect:
                default:
                    // Major.Minor of 6.1 or higher passes the capability test, so 6.0 fails it
                    // while 6.2 and 7.0 pass.
                    var version = System.Environment.OSVersion.Version;
                    var isDX11Capable = version.Major > 6 || (version.Major == 6 && version.Minor >= 1);
                    if (isDX11Capable)
                    {
                        try
                        {
                            // The first DX11 attempt receives the settings still marked
                            // AutoDetect; any exception is discarded and DX9 is tried next.
                            renderDevice = new RenderDevice11(hWnd, settings);
                            return renderDevice;
                        }
                        catch
                        {
                            ;
                        }
                    }
                    try
                    {
                        // Marking the copy ForceDX9 tells the DX9 constructor which mode was
                        // chosen; the caller's Settings value is not affected.
                        settings.CreateMode = CreateMode.ForceDX9;
                        renderDevice = new RenderDevice9(hWnd, settings);
                        return renderDevice;
                    }
                    catch
                    {
                        ;
                    }
                    // Last resort on capable systems is DX11 with WARP; this attempt is outside
                    // any try, so its exception reaches the caller.
                    if (isDX11Capable)
                    {
                        settings.CreateMode = CreateMode.ForceDX11WARP;
                        renderDevice = new RenderDevice11(hWnd, settings);
                    }
                    break;
            }
            return renderDevice;
        }
        
        // An RT is created for likely every clickable item, so a hash works to resolve
        // which rt is clicked.
        private Dictionary<IRenderTarget, Color> _hiTestColorMap = new Dictionary<IRenderTarget, Color>();

        /// <summary>
        /// Returns an IDisposable; its disposal is expected to end the hit-test rendering mode
        /// started by this call.
        /// </summary>
        public abstract System.IDisposable SwitchToHitTestRendering(HitMode mode);

        public abstract HitTestParams CreateHitTestParams(HitMode mode, Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter);

        public abstract bool IsPixelCentered { get; }

        /// <summary>
        /// Gives each render target a stable colour: the first request allocates one from
        /// GetNextColor and later requests return the stored value.
        /// </summary>
        public Color GetColorFromRenderTarget(IRenderTarget rt)
        {
            if (_hiTestColorMap.ContainsKey(rt))
                return _hiTestColorMap[rt];

            // Not found so create a new entry.
            var color = GetNextColor();
            _hiTestColorMap[rt] = color;

            return color;
        }
        public IRenderTarget GetRendererTargetFromColor(Color color)
        {
            // The reverse lookup scans the map's values, first in ContainsValue and again in
            // FirstOrDefault, so its cost grows with the number of registered targets; null means
            // no target has this colour.
            if (!_hiTestColorMap.ContainsValue(color))
                return null;

            // If two targets share a colour, the first one enumerated is returned.
            return _hiTestColorMap.FirstOrDefault(kvp => kvp.Value == color).Key;
        }
        /// <summary>
        /// Counter behind GetNextColor; only its low 24 bits affect the colour, so colours repeat
        /// after 16,777,216 allocations.
        /// </summary>
        private uint _nextColorIndex;

        /// <summary>
        /// Obtain next available color.  This is used when the render has ability to determine pick id,
        /// such as OpenGL color picking.  NOTE: May be very similar colors.
        /// </summary>
        /// <returns>Next available color.</returns>
        private Color GetNextColor()
        {
            // Replace leading zeros on each byte to increment the color.
            byte red = 0, green = 0, blue = 0;
            // Index 0 yields black (0,0,0), so the first registered target gets black.
            uint color = _nextColorIndex++;

            // Use 24 bits since the alpha channel is not used for this;
            // the first byte is used to create the nominally low var color.
            for (int col = 0; col < 8; col++)
            {
                // Bits are dealt round-robin to red, green and blue, and each channel is shifted
                // left, so the first bit taken ends as the channel's top bit. Examples: index 1
                // gives red 128, 2 gives green 128, 4 gives blue 128, and 8 gives red 64.
                red = (byte)(red << 1);
                red |= (byte)(color & 0x1);
                color = color >> 1;

                green = (byte)(green << 1);
                green |= (byte)(color & 0x1);
                color = color >> 1;

                blue = (byte)(blue << 1);
                blue |= (byte)(color & 0x1);
                color = color >> 1;
            }

            return new Color(red, green, blue);
        }

        /// <summary>
        /// The dash ought to be symmetric which is required for repeatibility.
        /// Therefore the num needed must be an multiple of 8; min recommended is 8.
        /// </summary>
        /// <param name="numPixels">Specifies the length in pixels of the dash texture.</param>
        /// <returns></returns>
        public IRenderTexture GetOrCreateDashTexture(int numPixels)
        {
            // Builds a one-row texture whose alpha forms a single dash, cached under a key made
            // from the pixel count, so each length is generated once.
            if (numPixels < 8)
            {
                throw new System.ArgumentException(Localizable.StrNumberOfPixelsForDashTextureMustBeAtLeast8);
            }
            var dashTexture = GetOrCreateTexture(string.Format("texture dash {0}", numPixels));
            // A texture already built under this key is reused as is, without redrawing.
            if (!dashTexture.IsBuilt)
            {
                using (var bitmap = new System.Drawing.Bitmap(numPixels, 1, PixelFormat.Format32bppArgb))
                {
                    var whiteTransparent = System.Drawing.Color.White;
                    for (int index = 0; index < numPixels; index++)
                    {
                        // Dash is symmetric, about index 0.
                        int portionOfDash = numPixels / 4;
                        // Alpha is 0 before portion−1, ramps in steps of 64 up to portion, is 255
                        // from portion+1 to end−2, ramps down until end, and is 0 afterwards.
                        // Example for 8 pixels (portion 2, end 6): 0, 0, 64, 255, 255, 128, 64, 0.
                        int endTransparentGap = numPixels - portionOfDash;
                        int color = index >= (portionOfDash - 1) && index < (portionOfDash + 1) ?
                                /* ramp up to opaque, and 1 pixel opaque */       (index - portionOfDash + 1) * 64 :
                                index >= (portionOfDash + 1) && index < (endTransparentGap - 1) ?
                                /* opaque region, protect from rounding errors */ 255 :
                                index >= (endTransparentGap - 1) && index < (endTransparentGap + 1) ?
                                /* ramp down to transparent, and 1 transparent */ (endTransparentGap + 1 - index) * 64 :
                                /* transparent section */ 0;
                        // RGB stays white and only the alpha channel carries the dash pattern.
                        var pixel = System.Drawing.Color.FromArgb(color, whiteTransparent);
                        bitmap.SetPixel(index, 0, pixel);
                    }
                    // Pixel data is pushed into the texture while the bitmap is still alive; the
                    // using block disposes the bitmap afterwards.
                    dashTexture.Load(bitmap, false);
                }
            }
            return dashTexture;
        }

        /// <summary>
        /// Find a resource (embeded) that best matches the base name and dx suffix. Camelcasing on PS or VS
        /// is permitted.
        /// </summary>
        public static Stream GetShaderEmbeddedResource(string prefix, string baseName, string suffix,
                out bool exactMatch)
        {
            // Try for an exact match first.
            var resStream = typeof(RenderDevice).Assembly.GetManifestResourceStream(prefix + baseName + suffix);
            // An exact prefix+baseName+suffix hit sets exactMatch to true; the fallback below
            // reports false even when it finds a stream.
            if (resStream != null)
            {
                exactMatch = true;
                return resStream;
            }

            // Locate first upper case letter in the base name.
            int indexCamelCaseBegin;
            // If baseName has no upper-case letter the index ends at baseName.Length, and the
            // shortening loop below never runs, so the method returns null.
            for (indexCamelCaseBegin = 0; indexCamelCaseBegin < baseName.Length; indexCamelCaseBegin++)
            {
                if (char.IsUpper(baseName[indexCamelCaseBegin]))
                    break;
            }

            //try camel case
            var str = new System.Text.StringBuilder(prefix, prefix.Length + baseName.Length + suffix.Length);
            str.Append(baseName);
            str.Append(suffix);
            // The first index is where the first capital sits in the full string, and the second
            // is the last character of baseName; the suffix after it is left untouched.
            var indexAfterCamelCaseBegin = prefix.Length + indexCamelCaseBegin;
            var indexCharacterSearchEnd = indexAfterCamelCaseBegin + baseName.Length - indexCamelCaseBegin - 1;
            // Each pass removes one character, first dropping any trailing lower-case run, then
            // tries the shorter name. Example: prefix "R.", base "ColorPS", suffix ".hlsl" tries
            // "R.ColorP.hlsl", "R.Color.hlsl", then "R.C.hlsl".
            while (indexCharacterSearchEnd > indexAfterCamelCaseBegin)
            {
                // Force a transition to lower case for a consecutive set of upper case characters.
                while (indexCharacterSearchEnd > (indexAfterCamelCaseBegin + 1) &&
                    char.IsLower(str[indexCharacterSearchEnd]) == true)
                {
                    // Stops one place after the first capital so that the removal below still
                    // leaves that capital in the string.
                    str.Remove(indexCharacterSearchEnd--, 1);
                }

                // Remove one character from the search string.
                str.Remove(indexCharacterSearchEnd--, 1);

                // Try for a match.
                resStream = typeof(RenderDevice).Assembly.GetManifestResourceStream(str.ToString());
                if (resStream != null)
                {
                    exactMatch = false;
                    return resStream;
                }
            }

            // Neither the exact name nor any shortened form exists as an embedded resource.
            exactMatch = false;
            return null;
        }
        /// <summary>
        /// The base returns null; a backend that can capture its output into a BitmapSource
        /// overrides this.
        /// </summary>
        public virtual BitmapSource CreateBitmapSource()
        {
            return null;
        }
    }
    #endregion
}
