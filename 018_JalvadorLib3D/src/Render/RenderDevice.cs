/*
 * Defines the abstract base of a 3D render device. It caches pipeline state, tracks which states
 * differ from their defaults, and picks a Direct3D 12, 11 or 9 backend at creation. Each state
 * property compares the new value with its cache, forwards a real change to an abstract setter
 * that the backend implements, and then sets or clears a bit in the private Changes mask depending
 * on whether the value matches its Default counterpart. RestoreStates later pushes the defaults
 * back, but only for the flagged states. InitStockStates must fill the stock values before
 * InitializeDefaults sends them to the backend and resets the mask.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media.Imaging;
using SharpDX;
using Jalvador.Lib3D.Properties;
using Windows.Native;
using D3D11 = SharpDX.Direct3D11;
using D3D9 = SharpDX.Direct3D9;
using Matrix = SharpDX.Matrix;
using Color4 = SharpDX.Color4;
using Color3 = SharpDX.Color3;
using Color = SharpDX.Color;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Subclasses supply the device-specific Get/Set primitives and the draw calls. This base keeps
    /// the cached copy of every tracked state, so assigning an unchanged value never reaches the
    /// backend.
    /// </summary>
    public abstract class RenderDevice : IRenderDeviceInfo, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Only stores the settings and creates the resource dictionary; no backend state is read
        /// or written here. InitializeDefaults later relies on the stock fields that
        /// InitStockStates fills.
        /// </summary>
        protected RenderDevice(Settings settings)
        {
            this.settings = settings;
            Resources = new OwnResourceDictionary();
        }

        #endregion

        #region Properties

        public abstract string Name { get; }
        public abstract void DumpInfo(TextWriter writer);
        public abstract bool CanGetNativeD3D9Surface { get; }

        /// <summary>
        /// Settings is a struct, so this field holds its own copy of the value the constructor
        /// received; later edits to the caller's variable do not show up here.
        /// </summary>
        public readonly Settings settings;

        #region DeviceState

        /// <summary>
        /// One bit per tracked state, set while that state's current value differs from its
        /// default. Every state setter below keeps its bit in sync, and RestoreStates reads and
        /// clears it. Texture stages use bits computed as TextureStageFlag0 &lt;&lt; stage.
        /// </summary>
        private DeviceState Changes = DeviceState.None;

        #endregion

        #region viewSize

        /// <summary>
        /// SetViewSize invokes this delegate with the new width and height.
        /// </summary>
        public EventHandler<ViewSizeChangedArgs> ViewSizeChanged;

        #endregion

        #region DepthStencilState

        /// <summary>
        /// Last value sent to the backend. The property compares against it, so an equal assignment
        /// costs no device call.
        /// </summary>
        protected DepthStencilConfig _depthStencilState;
        protected abstract void GetDepthStencilState(ref DepthStencilConfig oldValue);
        protected abstract void SetDepthStencilState(ref DepthStencilConfig newValue);

        public DepthStencilConfig DepthStencilState
        {
            get => _depthStencilState;
            set
            {
                // The backend is updated first; the cache is overwritten only if
                // SetDepthStencilState returns without throwing. After that the dirty bit is
                // recomputed against the default. The other state properties below follow the same
                // order.
                if (!_depthStencilState.EqualsTo(ref value))
                {
                    SetDepthStencilState(ref value);
                    _depthStencilState = value;
                    // Example: the default has depth off and a caller turns depth on, so the bit
                    // is set. Turning depth off again clears the bit, and RestoreStates then has
                    // nothing to resend for this state.
                    if (_depthStencilState.EqualsTo(ref _depthStencilStateMemo))
                        Changes &= ~DeviceState.DepthStencilState;
                    else
                        Changes |= DeviceState.DepthStencilState;
                }
            }
        }
        /// <summary>
        /// Value that RestoreStates sends back to the device.
        /// </summary>
        private DepthStencilConfig _depthStencilStateMemo;
        public DepthStencilConfig DefaultDepthStencilState
        {
            get => _depthStencilStateMemo;
            set
            {
                // Changing the default never touches the device; it only decides whether the
                // current value counts as changed.
                if (!_depthStencilStateMemo.EqualsTo(ref value))
                {
                    _depthStencilStateMemo = value;
                    // The bit is recomputed here because the current state may now match, or stop
                    // matching, the new default even though the current value itself is unchanged.
                    if (_depthStencilState.EqualsTo(ref _depthStencilStateMemo))
                        Changes &= ~DeviceState.DepthStencilState;
                    else
                        Changes |= DeviceState.DepthStencilState;
                }
            }
        }

        #endregion

        #region LightingEnable

        protected bool _lightingEnable;
        protected abstract bool GetLightingEnable();
        protected abstract void SetLightingEnable(bool newValue);

        /// <summary>
        /// Same pattern as DepthStencilState, tracked under DeviceState.LightingEnable.
        /// </summary>
        public bool LightingEnable
        {
            get => _lightingEnable;
            set
            {
                // Booleans compare by value, so assigning the cached value is a no-op.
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
        private bool _lightingEnableMemo;
        public bool DefaultLightingEnable
        {
            get => _lightingEnableMemo;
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

        #endregion

        #region Material

        /// <summary>
        /// Material has no abstract getter, so InitializeDefaults cannot read the backend's
        /// starting material and simply sends the stock one.
        /// </summary>
        protected Material _material;
        protected abstract void SetMaterial(ref Material newValue);

        public Material Material
        {
            get => _material;
            set
            {
                // EqualsTo compares every field, so changing any one field of the material causes
                // a resend.
                if (!_material.EqualsTo(ref value))
                {
                    SetMaterial(ref value);
                    _material = value;
                    if (_material.EqualsTo(ref _materialMemo))
                        Changes &= ~DeviceState.Material;
                    else
                        Changes |= DeviceState.Material;
                }
            }
        }
        protected Material _materialMemo;
        public Material DefaultMaterial
        {
            get => _materialMemo;
            set
            {
                if (!_materialMemo.EqualsTo(ref value))
                {
                    _materialMemo = value;
                    if (_material.EqualsTo(ref _materialMemo))
                        Changes &= ~DeviceState.Material;
                    else
                        Changes |= DeviceState.Material;
                }
            }
        }

        /// <summary>
        /// Factors are tracked apart from Material under their own MaterialFactors bit, so either
        /// one can be restored without resending the other.
        /// </summary>
        protected MaterialFactors _materialFactors;
        protected abstract void SetMaterialFactors(ref MaterialFactors newValue);
        protected MaterialFactors _materialFactorsMemo;
        public MaterialFactors MaterialFactors
        {
            get => _materialFactors;
            set
            {
                if (!_materialFactors.EqualsTo(ref value))
                {
                    SetMaterialFactors(ref value);
                    _materialFactors = value;
                    if (_materialFactors.EqualsTo(ref _materialFactorsMemo))
                        Changes &= ~DeviceState.MaterialFactors;
                    else
                        Changes |= DeviceState.MaterialFactors;
                }
            }
        }
        public MaterialFactors DefaultMaterialFactors
        {
            get => _materialFactorsMemo;
            set
            {
                if (!_materialFactorsMemo.EqualsTo(ref value))
                {
                    _materialFactorsMemo = value;
                    if (_materialFactors.EqualsTo(ref _materialFactorsMemo))
                        Changes &= ~DeviceState.MaterialFactors;
                    else
                        Changes |= DeviceState.MaterialFactors;
                }
            }
        }

        #endregion

        #region BlendState

        protected BlendingState _blendState;
        protected abstract void GetBlendState(ref BlendingState oldValue);
        protected abstract void SetBlendState(ref BlendingState newValue);

        /// <summary>
        /// Tracked under DeviceState.BlendState; comparisons use EqualsTo, which checks all eight
        /// blending fields.
        /// </summary>
        public BlendingState BlendState
        {
            get => _blendState;
            set
            {
                if (!_blendState.EqualsTo(ref value))
                {
                    SetBlendState(ref value);
                    _blendState = value;
                    if (_blendState.EqualsTo(ref _blendStateMemo))
                        Changes &= ~DeviceState.BlendState;
                    else
                        Changes |= DeviceState.BlendState;
                }
            }
        }

        private BlendingState _blendStateMemo;
        public BlendingState DefaultBlendState
        {
            get => _blendStateMemo;
            set
            {
                // Equals(object) boxes the argument, unboxes it and calls EqualsTo, so the outcome
                // matches the other setters' comparison.
                if (!_blendStateMemo.Equals(value))     // Use old 'Equals'
                {
                    _blendStateMemo = value;
                    if (_blendState.EqualsTo(ref _blendStateMemo))
                        Changes &= ~DeviceState.BlendState;
                    else
                        Changes |= DeviceState.BlendState;
                }
            }
        }

        #endregion

        #region fillMode
        protected FillMode _fillMode;
        protected abstract FillMode GetFillMode();
        protected abstract void SetFillMode(FillMode newValue);

        /// <summary>
        /// Tracked under DeviceState.FillMode; enum values compare directly.
        /// </summary>
        public FillMode Fill
        {
            get => _fillMode;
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
        private FillMode _fillModeMemo;
        /// <summary>
        /// Only a setter is exposed. The default fill is applied back to the device through
        /// RestoreStates.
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

        #endregion
        #region Cull
        protected CullMode _cull;
        protected abstract CullMode GetCullMode();
        protected abstract void SetCullMode(CullMode newValue);

        /// <summary>
        /// Only a setter is exposed; the cached cull mode is read by this setter, its default's
        /// setter and RestoreStates.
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

        private CullMode _cullMemo;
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

        #endregion
        #region SmoothShading
        protected bool _smoothShading;
        protected abstract bool GetSmoothShading();
        protected abstract void SetSmoothShading(bool newValue);

        /// <summary>
        /// Only a setter is exposed; the cached flag is read back only by the setters and by
        /// RestoreStates.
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

        private bool _smoothShadingMemo;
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

        #endregion

        #region GlobalAmbient

        protected Color4 _globalAmbient;
        protected abstract void SetGlobalAmbient(ref Color4 newValue);
        private Color4 _globalAmbientMemo;
        /// <summary>
        /// Compared with Color4's equality operators and tracked under DeviceState.GlobalAmbient.
        /// </summary>
        public Color4 GlobalAmbient
        {
            get => _globalAmbient;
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
        public Color4 DefaultGlobalAmbient
        {
            get => _globalAmbientMemo;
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

        #endregion

        #region Transforms

        /// <summary>
        /// The view, projection, world and texture matrices share one abstract SetTransform keyed
        /// by TransformType, and each has its own dirty bit.
        /// </summary>
        protected Matrix _viewTransform;
        private Matrix _viewTransformMemo;

        public Matrix ViewTransform
        {
            get => _viewTransform;
            set
            {
                // The comparison is exact, so a matrix that differs from the cache only by float
                // rounding still triggers a device call.
                if (!AreMatricesExactlyEqual(ref _viewTransform, ref value))
                {
                    SetTransform(TransformType.View, ref value);
                    _viewTransform = value;
                    if (AreMatricesExactlyEqual(ref _viewTransform, ref _viewTransformMemo))
                        Changes &= ~DeviceState.ViewTransform;
                    else
                        Changes |= DeviceState.ViewTransform;
                }
            }
        }
        public Matrix DefaultViewTransform
        {
            get => _viewTransformMemo;
            set
            {
                if (!AreMatricesExactlyEqual(ref _viewTransformMemo, ref value))
                {
                    _viewTransformMemo = value;
                    if (AreMatricesExactlyEqual(ref _viewTransform, ref _viewTransformMemo))
                        Changes &= ~DeviceState.ViewTransform;
                    else
                        Changes |= DeviceState.ViewTransform;
                }
            }
        }

        protected Matrix _projectionTransform;
        private Matrix _projectionTransformMemo;
        public Matrix ProjectionTransform
        {
            get => _projectionTransform;
            set
            {
                if (!AreMatricesExactlyEqual(ref _projectionTransform, ref value))
                {
                    SetTransform(TransformType.Projection, ref value);
                    _projectionTransform = value;
                    if (AreMatricesExactlyEqual(ref _projectionTransform, ref _projectionTransformMemo))
                        Changes &= ~DeviceState.ProjectionTransform;
                    else
                        Changes |= DeviceState.ProjectionTransform;
                }
            }
        }
        /// <summary>
        /// Only a setter is exposed for the default projection.
        /// </summary>
        public Matrix DefaultProjectionTransform
        {
            set
            {
                if (!AreMatricesExactlyEqual(ref _projectionTransformMemo, ref value))
                {
                    _projectionTransformMemo = value;
                    if (AreMatricesExactlyEqual(ref _projectionTransform, ref _projectionTransformMemo))
                        Changes &= ~DeviceState.ProjectionTransform;
                    else
                        Changes |= DeviceState.ProjectionTransform;
                }
            }
        }

        protected Matrix _worldTransform;
        private Matrix _worldTransformMemo;

        public Matrix WorldTransform
        {
            get => _worldTransform;
            set
            {
                if (!AreMatricesExactlyEqual(ref _worldTransform, ref value))
                {
                    SetTransform(TransformType.World, ref value);
                    _worldTransform = value;
                    if (AreMatricesExactlyEqual(ref _worldTransform, ref _worldTransformMemo))
                        Changes &= ~DeviceState.WorldTransform;
                    else
                        Changes |= DeviceState.WorldTransform;
                }
            }
        }
        public Matrix DefaultWorldTransform
        {
            get => _worldTransformMemo;
            set
            {
                if (!AreMatricesExactlyEqual(ref _worldTransformMemo, ref value))
                {
                    _worldTransformMemo = value;
                    if (AreMatricesExactlyEqual(ref _worldTransform, ref _worldTransformMemo))
                        Changes &= ~DeviceState.WorldTransform;
                    else
                        Changes |= DeviceState.WorldTransform;
                }
            }
        }

        protected Matrix _textureTransform;
        private Matrix _textureTransformMemo;
        public Matrix TextureTransform
        {
            get => _textureTransform;
            set
            {
                if (!AreMatricesExactlyEqual(ref _textureTransform, ref value))
                {
                    // Same flow as the other transforms, with TransformType.Texture and the
                    // TextureTransform bit.
                    this.SetTransform(TransformType.Texture, ref value);
                    _textureTransform = value;
                    if (AreMatricesExactlyEqual(ref _textureTransform, ref _textureTransformMemo))
                        Changes &= ~DeviceState.TextureTransform;
                    else
                        Changes |= DeviceState.TextureTransform;
                }
            }
        }
        public Matrix DefaultTextureTransform
        {
            get => _textureTransformMemo;
            set
            {
                if (!AreMatricesExactlyEqual(ref _textureTransformMemo, ref value))
                {
                    _textureTransformMemo = value;
                    if (AreMatricesExactlyEqual(ref _textureTransform, ref _textureTransformMemo))
                        Changes &= ~DeviceState.TextureTransform;
                    else
                        Changes |= DeviceState.TextureTransform;
                }
            }
        }
        /// <summary>
        /// Compares all sixteen elements with == and no tolerance. Because NaN != NaN, a matrix
        /// with any NaN element is never equal even to itself, so its setter resends it every time
        /// and its bit stays set. -0 and +0 compare equal.
        /// </summary>
        public static bool AreMatricesExactlyEqual(ref Matrix m1, ref Matrix m2)
        {
            return m1.M11 == m2.M11
                   && m1.M12 == m2.M12
                   && m1.M13 == m2.M13
                   && m1.M14 == m2.M14
                   && m1.M21 == m2.M21
                   && m1.M22 == m2.M22
                   && m1.M23 == m2.M23
                   && m1.M24 == m2.M24
                   && m1.M31 == m2.M31
                   && m1.M32 == m2.M32
                   && m1.M33 == m2.M33
                   && m1.M34 == m2.M34
                   && m1.M41 == m2.M41
                   && m1.M42 == m2.M42
                   && m1.M43 == m2.M43
                   && m1.M44 == m2.M44
                   ;
        }
        protected abstract void SetTransform(TransformType state, ref Matrix matrix);

        #endregion
        #region Textures

        /// <summary>
        /// Length of both texture arrays; valid stage indexes run from 0 to 7.
        /// </summary>
        public const int MaxNumStoredTextures = 8;

        /// <summary>
        /// Stage indexes into the texture arrays; SetTexture and GetTexture accept any of these as
        /// the stage.
        /// </summary>
        public const int TextureEmissive = 0;                  // _ECM_TEXIDX_EMISSIVE
        public const int TextureAmbient = 1;                   // _ECM_TEXIDX_AMBIENT
        public const int TextureDiffuse = 2;                   // _ECM_TEXIDX_DIFFUSE
        public const int TextureSpecular = 3;                  // _ECM_TEXIDX_SPECULAR
        public const int TextureSpecularPower = 4;             // _ECM_TEXIDX_SPECPOWER
        public const int TextureBumpMap = 5;                   // _ECM_TEXIDX_NORMALTEX
        public const int ShadowMap = 6;
        public const int TextureCubeMap = 7;

        /// <summary>
        /// Dirty bit for texture stage 0. Stage i uses 0x10000 &lt;&lt; i, so the eight stages
        /// occupy bits 16 to 23; for example, stage 2 gives 0x40000.
        /// </summary>
        private const int TextureStageFlag0 = 0x10000;

        /// <summary>
        /// Texture currently bound per stage, compared by reference in SetTexture.
        /// </summary>
        protected IRenderTexture[] _textures = new IRenderTexture[MaxNumStoredTextures];
        /// <summary>
        /// Default texture per stage. Only InitializeDefaults assigns it, setting every entry to
        /// null, so restoring a stage's texture unbinds it.
        /// </summary>
        private IRenderTexture[] _texturesMemo = new IRenderTexture[MaxNumStoredTextures];
        /// <summary>
        /// No check beyond the array's own: a stage outside 0 to 7 throws IndexOutOfRangeException.
        /// </summary>
        public IRenderTexture GetTexture(int stage)
        { return _textures[stage]; }

        /// <summary>
        /// Interface references compare by identity, so passing the same object again does nothing.
        /// A different object is always reapplied, even if its content is equal.
        /// </summary>
        public void SetTexture(int stage, IRenderTexture texture)
        {
            if (_textures[stage] != texture)
            {
                this.ApplyTexture(stage, texture);
                _textures[stage] = texture;
                // The stage's bit is cleared when the texture equals the stage default and set
                // otherwise; for example, stage 3 with a non-null texture sets 0x80000. The casts
                // through int are needed because the bit is computed at run time.
                if (texture == _texturesMemo[stage])
                    Changes = (DeviceState)((int)Changes & ~(TextureStageFlag0 << stage));
                else
                    Changes = (DeviceState)((int)Changes | (TextureStageFlag0 << stage));
            }
        }

        protected abstract void ApplyTexture(int stage, IRenderTexture texture);

        #endregion

        #region Lights

        /// <summary>
        /// Lights are not cached here and have no bit in Changes, so RestoreStates leaves them as
        /// they are.
        /// </summary>
        public const int MaxNumLights = 3;

        public abstract bool IsLightEnabled(int index);
        public abstract void EnableLight(int index, bool enable);
        public abstract void SetLight(int index, ref Light light);

        #endregion

        #region Rendering

        public abstract void BeginScene();
        public abstract void EndScene();
        public abstract void Clear(ClearFlags flags, Color4 color, float depth, int stensil);
        public abstract void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount);
        public abstract void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] primitives, string shaderNormal = null, string shaderHitTest = null) where T : struct;
        public abstract void DrawIndexedPrimitive(PrimitiveType primitiveType, int startVertex, int numVertices, int startIndex, int primitiveCount);
        public abstract void DrawPrimitiveInstanced(PrimitiveType primitiveType, int startVertex, int numVertices, int startInstance, int instanceCount);
        public abstract void DrawIndexedPrimitiveInstanced(PrimitiveType primitiveType, int startVertex, int numVertices, int startIndex, int primitiveCount, int startInstance, int instanceCount);
        public abstract void Present();

        /// <summary>
        /// GetOrCreateDashTexture relies on this returning, for a given name, an object whose
        /// IsBuilt reports whether it was already loaded.
        /// </summary>
        public abstract IRenderTexture GetOrCreateTexture(string fileName);
        public abstract IRenderVertexLayout GetOrCreateVertexLayout(FaceList.Format format, string shaderNormal = null, string shaderHitTest = null);
        public abstract IRenderVertexLayout GetOrCreateVertexLayout<TVertex>(string shaderNormal = null, string shaderHitTest = null);
        public abstract IRenderVertexLayout GetOrCreateVertexLayout<TVertex, TInstance>(string shaderNormal = null, string shaderHitTest = null);
        public abstract IRenderVertexBuffer GetOrCreateVertexBuffer(string key);
        public abstract IRenderIndexBuffer GetOrCreateIndexBuffer(string key);
        public abstract IntPtr GetRenderTargetNativePtr();

        public abstract IDisposable SwitchToHitTestRendering(HitMode mode);
        public abstract HitTestParams CreateHitTestParams(HitMode mode, Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter);

        public abstract bool IsPixelCentered { get; }
        public abstract bool SupportsNonIndexedInstancing { get; }

        public abstract BitmapSource UpdateAndGetBitmapSource();

        #endregion

        #region Stock states
        /// <summary>
        /// Filled only by InitStockStates; until then they hold default struct values.
        /// </summary>
        private DepthStencilConfig _stockDepthAndWriteDisable;
        private DepthStencilConfig _stockDepthAndWriteEnable;
        private BlendingState _stockBlendDisable;
        private BlendingState _stockBlendEnable;
        private Material _stockMaterial;
        private MaterialFactors _stockMaterialFactors;

        /// <summary>
        /// These properties return struct copies, so callers can edit what they receive without
        /// altering the stock values.
        /// </summary>
        public DepthStencilConfig StockDepthAndWriteDisable { get { return this._stockDepthAndWriteDisable; } }
        public DepthStencilConfig StockDepthAndWriteEnable { get { return this._stockDepthAndWriteEnable; } }
        public BlendingState StockBlendDisable { get { return this._stockBlendDisable; } }
        public BlendingState StockBlendEnable { get { return this._stockBlendEnable; } }
        public Material StockMaterial { get { return this._stockMaterial; } }
        public MaterialFactors StockMaterialFactors { get { return this._stockMaterialFactors; } }

        /// <summary>
        /// Builds the shared stock states. It must run before InitializeDefaults, which sends these
        /// values to the backend.
        /// </summary>
        public void InitStockStates()
        {
            // Colour uses ordinary alpha blending: result = src * srcAlpha + dst * (1 - srcAlpha).
            // For example, a source alpha of 0.25 gives 0.25 of the source plus 0.75 of the
            // destination. Alpha itself uses One and InverseSourceAlpha.
            this._stockBlendEnable = new BlendingState
            {
                Enable = true,
                BlendOp = BlendOp.Add,
                SrcBlend = Blend.SourceAlpha,
                DstBlend = Blend.InverseSourceAlpha,
                BlendOpAlpha = BlendOp.Add,
                SrcBlendAlpha = Blend.One,
                DstBlendAlpha = Blend.InverseSourceAlpha,
                WriteMask = ColorWriteMask.All,
            };
            // Struct assignment copies, so clearing Enable on the copy leaves the enabled variant
            // intact; the two differ only in Enable.
            this._stockBlendDisable = this._stockBlendEnable;
            this._stockBlendDisable.Enable = false;

            // Depth test and depth write are off. Stencil is off with full read and write masks,
            // and every stencil outcome is Keep for both windings.
            this._stockDepthAndWriteDisable = new DepthStencilConfig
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
                    PassOp = StencilFunc.Keep,
                },
                StencilOpCCW = new DepthStencilOp
                {
                    CompareFunc = CompareFunc.Always,
                    DepthFailOp = StencilFunc.Keep,
                    FailOp = StencilFunc.Keep,
                    PassOp = StencilFunc.Keep,
                },
            };

            // Copied like the blend pair; only the two depth flags differ from the disabled
            // variant.
            this._stockDepthAndWriteEnable = this._stockDepthAndWriteDisable;
            this._stockDepthAndWriteEnable.DepthEnable = true;
            this._stockDepthAndWriteEnable.DepthWriteEnable = true;

            // White ambient, diffuse and specular with full alpha and specular power 96; the stock
            // factors below use the same power.
            this._stockMaterial = new Material
            {
                Alpha = 1,
                Power = 96,
                Ambient = Color3.White,
                Diffuse = Color3.White,
                Specular = Color3.White,
            };
            this._stockMaterialFactors = new MaterialFactors
            {
                AmbientFactor = 1,
                DiffuseFactor = 1,
                SpecularFactor = 1,
                SpecularPower = 96,
            };
        }

        #endregion
        #region settings

        /// <summary>
        /// Value type compared field by field. EqualsTo takes a ref to avoid copying, and
        /// Equals(object) unboxes and delegates to it, so the two always agree.
        /// </summary>
        public struct DepthStencilOp
        {
            public CompareFunc CompareFunc;
            public StencilFunc DepthFailOp;
            public StencilFunc FailOp;
            public StencilFunc PassOp;

            public bool EqualsTo(ref DepthStencilOp dso)
            {
                return this.CompareFunc == dso.CompareFunc
                       && DepthFailOp == dso.DepthFailOp
                       && FailOp == dso.FailOp
                       && PassOp == dso.PassOp;
            }
            public override bool Equals(object obj)
            {
                if (!(obj is DepthStencilOp other))
                    return false;
                return EqualsTo(ref other);
            }
            /// <summary>
            /// Values equal under EqualsTo give equal hashes. Because XOR ignores field order,
            /// different values can still collide.
            /// </summary>
            public override int GetHashCode()
            {
                return this.CompareFunc.GetHashCode() ^ DepthFailOp.GetHashCode() ^ FailOp.GetHashCode() ^ PassOp.GetHashCode();
            }
        }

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
            /// The nested stencil ops are compared through their own EqualsTo, so all fields at
            /// both levels must match.
            /// </summary>
            public bool EqualsTo(ref DepthStencilConfig dsc)
            {
                return DepthEnable == dsc.DepthEnable
                       && DepthWriteEnable == dsc.DepthWriteEnable
                       && DepthFunc == dsc.DepthFunc
                       && StencilEnable == dsc.StencilEnable
                       && StencilReadMask == dsc.StencilReadMask
                       && StencilWriteMask == dsc.StencilWriteMask
                       && StencilOpCW.EqualsTo(ref dsc.StencilOpCW)
                       && StencilOpCCW.EqualsTo(ref dsc.StencilOpCCW);
            }
            public override bool Equals(object obj)
            {
                if (!(obj is DepthStencilConfig other))
                    return false;
                return EqualsTo(ref other);
            }
            /// <summary>
            /// Example: DepthEnable and DepthWriteEnable both true give 1 ^ 1 = 0, the same as both
            /// false. Those configs share a hash, but EqualsTo still tells them apart.
            /// </summary>
            public override int GetHashCode()
            {
                return DepthEnable.GetHashCode() ^ DepthWriteEnable.GetHashCode() ^ DepthFunc.GetHashCode()
                       ^ StencilEnable.GetHashCode() ^ StencilReadMask.GetHashCode() ^ StencilWriteMask.GetHashCode()
                       ^ StencilOpCW.GetHashCode() ^ StencilOpCCW.GetHashCode();
            }
        }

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

            /// <summary>
            /// All eight fields must match, covering the colour and alpha halves as well as the
            /// write mask.
            /// </summary>
            public bool EqualsTo(ref BlendingState b)
            {
                return Enable == b.Enable
                       && SrcBlend == b.SrcBlend
                       && DstBlend == b.DstBlend
                       && this.BlendOp == b.BlendOp
                       && SrcBlendAlpha == b.SrcBlendAlpha
                       && DstBlendAlpha == b.DstBlendAlpha
                       && BlendOpAlpha == b.BlendOpAlpha
                       && WriteMask == b.WriteMask;
            }
            public override bool Equals(object obj)
            {
                if (!(obj is BlendingState other))
                    return false;
                return EqualsTo(ref other);
            }
            public override int GetHashCode()
            {
                return Enable.GetHashCode() ^ SrcBlend.GetHashCode() ^ DstBlend.GetHashCode() ^ this.BlendOp.GetHashCode()
                       ^ SrcBlendAlpha.GetHashCode() ^ DstBlendAlpha.GetHashCode() ^ BlendOpAlpha.GetHashCode() ^ WriteMask.GetHashCode();
            }
        }

        /// <summary>
        /// Values start at 1, so a zero-initialised field holds no named member. The stock states
        /// assign every such field explicitly.
        /// </summary>
        public enum CompareFunc
        {
            Never = 1,
            Less = 2,
            Equal = 3,
            LessEqual = 4,
            Greater = 5,
            NotEqual = 6,
            GreaterEqual = 7,
            Always = 8,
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
            Decrement = 8,
        }

        /// <summary>
        /// All is the OR of the four channel bits: 1 | 2 | 4 | 8 = 0xF.
        /// </summary>
        [Flags]
        public enum ColorWriteMask
        {
            Red = 0x1,
            Green = 0x2,
            Blue = 0x4,
            Alpha = 0x8,
            All = 0xF,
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
        public enum BlendOp
        {
            Add = 1,
            Subtract = 2,
            ReverseSubtract = 3,
            Minimum = 4,
            Maximum = 5,
        }
        /// <summary>
        /// DepthAndStensil is 0x06 and All is 0x07, so flags can be combined per Clear call.
        /// </summary>
        [Flags]
        public enum ClearFlags
        {
            None = 0,

            RenderTarget = 0x01,
            Depth = 0x02,
            Stensil = 0x04,

            DepthAndStensil = Depth | Stensil,
            All = RenderTarget | DepthAndStensil,
        }
        public enum CullMode
        {
            None = 1,
            Clockwise = 2,
            Counterclockwise = 3,
        }
        public enum FillMode
        {
            Point = 1,
            WireFrame = 2,
            Solid = 3,
            /// <summary>
            /// SolidLines shares Solid's value 3, so the two cannot be told apart once stored.
            /// </summary>
            SolidLines = Solid,
        }
        public enum PrimitiveType
        {
            PointList = 1,
            LineList = 2,
            LineStrip = 3,
            TriangleList = 4,
            TriangleStrip = 5,
        }
        /// <summary>
        /// Unlike the other enums, this one starts at 0. The value selects which matrix
        /// SetTransform changes.
        /// </summary>
        public enum TransformType
        {
            World = 0,
            View = 1,
            Projection = 2,
            Texture = 3,
        }
        /// <summary>
        /// The low 16 bits (MaskDriver) hold a driver id, and bit 16 is the ForceWARP flag.
        /// </summary>
        [Flags]
        public enum CreateMode
        {
            AutoDetect = 0x00,
            MaskDriver = 0xFFFF,
            ForceWARP = 0x10000,

            /// <summary>
            /// Driver ids are plain numbers, not separate bits: ForceDX9 | ForceDX11 is 3, which
            /// equals ForceDX12. Only ForceWARP is meant to be combined; for example, ForceDX11WARP
            /// is 0x10002.
            /// </summary>
            ForceDX9 = 1,
            ForceDX11 = 2,
            ForceDX11WARP = ForceDX11 | ForceWARP,
            ForceDX12 = 3,
            ForceDX12WARP = ForceDX12 | ForceWARP,
        }
        public struct Settings
        {
            /// <summary>
            /// Reads runtime choice, frame skip, multisample count and quality, and sRGB use from
            /// the library's stored settings. UseSwapChain is always set to false here.
            /// </summary>
            public static Settings GetConfiguredDefaults()
            {
                var d = Jalvador.Lib3D.Properties.Settings.Default;
                return new Settings
                {
                    CreateMode = d.RenderingDirectXRuntime,
                    FrameSkipCount = d.RenderingFrameSkipCount,
                    MultiSampleCount = d.RenderingMSAACount,
                    MultiSampleQuality = d.RenderingMSAAQuality,
                    UseSRgb = d.RenderingUseSRgb,
                    UseSwapChain = false,
                };
            }

            public CreateMode CreateMode;
            public int FrameSkipCount;
            public bool UseSRgb;
            public bool UseSwapChain;
            public int MultiSampleCount;
            public int MultiSampleQuality;
        }
        /// <summary>
        /// Immutable payload for ViewSizeChanged; both sizes are fixed at construction.
        /// </summary>
        public class ViewSizeChangedArgs : EventArgs
        {
            public readonly int Width;
            public readonly int Height;
            public ViewSizeChangedArgs(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }
        }

        public abstract Viewport Viewport { get; protected set; }

        /// <summary>
        /// Non-null from construction until Dispose, which disposes it and sets it to null;
        /// IsDisposed is derived from that null.
        /// </summary>
        public OwnResourceDictionary Resources { get; private set; }

        #endregion
        #endregion

        #region methods

        #region apply states

        /// <summary>
        /// Rounds value up to a multiple of 2^power2 by adding the mask and clearing the low bits.
        /// Example: value 13 with power2 3 gives mask 7, and (13 + 7) &amp; ~7 = 16; a value
        /// already aligned, such as 16, stays 16.
        /// </summary>
        protected static int RoundToNext(int value, int power2)
        {
            int mask = (1 << power2) - 1;
            return (value + mask) & (~mask);
        }
        /// <summary>
        /// Grows a size but never shrinks it. A larger request is rounded up to a multiple of 256.
        /// Example: old 100 and new 300 gives 512, since (300 + 255) &amp; ~255 = 512; old 600 and
        /// new 300 keeps 600.
        /// </summary>
        protected static int BiggerOrRounded(int oldValue, int newValue)
        {
            if (oldValue >= newValue)
                return oldValue;
            return RoundToNext(newValue, 8);
        }

        /// <summary>
        /// Brings the backend and every cache to one baseline. For each state it sends a stock or
        /// fixed value, stores that value as both current and default, and finally clears Changes
        /// so nothing counts as modified. If InitStockStates has not run, the zeroed stock structs
        /// are sent instead.
        /// </summary>
        protected void InitializeDefaults()
        {
            this.GetDepthStencilState(ref this._depthStencilState);
            SetDepthStencilState(ref this._stockDepthAndWriteDisable);
            // Current and default are assigned together so that they start out equal, which keeps
            // the dirty bit clear.
            this._depthStencilStateMemo = this._depthStencilState = this._stockDepthAndWriteDisable;

            this._lightingEnable = GetLightingEnable();
            this.SetLightingEnable(false);
            this._lightingEnableMemo = this._lightingEnable = false;

            SetMaterial(ref this._stockMaterial);
            this._materialMemo = this._material = this._stockMaterial;
            this.SetMaterialFactors(ref this._stockMaterialFactors);
            this._materialFactorsMemo = this._materialFactors = this._stockMaterialFactors;

            this.GetBlendState(ref this._blendState);
            this.SetBlendState(ref this._stockBlendDisable);
            this._blendStateMemo = this._blendState = this._stockBlendDisable;

            this._fillMode = this.GetFillMode();
            this.SetFillMode(FillMode.Solid);
            this._fillModeMemo = this._fillMode = FillMode.Solid;

            this._cull = this.GetCullMode();
            this.SetCullMode(CullMode.None);
            this._cullMemo = this._cull = CullMode.None;

            this._smoothShading = this.GetSmoothShading();
            this.SetSmoothShading(true);
            this._smoothShadingMemo = this._smoothShading = true;

            // Fixed defaults for the rest: black global ambient, identity for all four matrices
            // and no textures.
            var c = Color4.Black;
            this.SetGlobalAmbient(ref c);
            this._globalAmbientMemo = this._globalAmbient = c;

            var m = Matrix.Identity;
            this.SetTransform(TransformType.View, ref m);
            this._viewTransformMemo = this._viewTransform = m;
            this.SetTransform(TransformType.Projection, ref m);
            this._projectionTransformMemo = this._projectionTransform = m;
            this.SetTransform(TransformType.World, ref m);
            this._worldTransformMemo = this._worldTransform = m;
            this.SetTransform(TransformType.Texture, ref m);
            this._textureTransformMemo = this._textureTransform = m;

            // Every stage is unbound and its default set to null, so a later restore of a texture
            // bit also unbinds that stage.
            for (int i = 0; i < MaxNumStoredTextures; i++)
            {
                this.ApplyTexture(i, null);
                this._texturesMemo[i] = this._textures[i] = null;
            }

            // Reset last, because the direct field writes above bypass the property setters that
            // normally maintain the bits.
            this.Changes = DeviceState.None;
        }
        /// <summary>
        /// Resends defaults for the requested states, but only those still marked changed. The
        /// branches call the backend directly and copy the default into the cache, bypassing the
        /// setters.
        /// </summary>
        public void RestoreStates(DeviceState parms)
        {
            // Intersecting with Changes skips states that already match their defaults. Example:
            // asking for BlendState and Cull while only Cull is dirty resends only the cull mode.
            parms &= this.Changes;
            if ((int)parms == 0)
                return;

            if ((parms & DeviceState.DepthStencilState) != 0)
            {
                this.SetDepthStencilState(ref this._depthStencilStateMemo);
                this._depthStencilState = this._depthStencilStateMemo;
            }

            if ((parms & DeviceState.LightingEnable) != 0)
            {
                this.SetLightingEnable(this._lightingEnableMemo);
                this._lightingEnable = this._lightingEnableMemo;
            }

            if ((parms & DeviceState.Material) != 0)
            {
                this.SetMaterial(ref this._materialMemo);
                this._material = this._materialMemo;
            }
            if ((parms & DeviceState.MaterialFactors) != 0)
            {
                this.SetMaterialFactors(ref this._materialFactorsMemo);
                this._materialFactors = this._materialFactorsMemo;
            }

            if ((parms & DeviceState.BlendState) != 0)
            {
                this.SetBlendState(ref this._blendStateMemo);
                this._blendState = this._blendStateMemo;
            }

            if ((parms & DeviceState.FillMode) != 0)
            {
                this.SetFillMode(this._fillModeMemo);
                this._fillMode = this._fillModeMemo;
            }
            if ((parms & DeviceState.Cull) != 0)
            {
                this.SetCullMode(this._cullMemo);
                this._cull = this._cullMemo;
            }
            if ((parms & DeviceState.SmoothShading) != 0)
            {
                this.SetSmoothShading(this._smoothShadingMemo);
                this._smoothShading = this._smoothShadingMemo;
            }
            if ((parms & DeviceState.GlobalAmbient) != 0)
            {
                this.SetGlobalAmbient(ref this._globalAmbientMemo);
                this._globalAmbient = this._globalAmbientMemo;
            }

            if ((parms & DeviceState.ViewTransform) != 0)
            {
                this.SetTransform(TransformType.View, ref this._viewTransformMemo);
                this._viewTransform = this._viewTransformMemo;
            }
            if ((parms & DeviceState.ProjectionTransform) != 0)
            {
                this.SetTransform(TransformType.Projection, ref this._projectionTransformMemo);
                this._projectionTransform = this._projectionTransformMemo;
            }
            if ((parms & DeviceState.WorldTransform) != 0)
            {
                this.SetTransform(TransformType.World, ref this._worldTransformMemo);
                this._worldTransform = this._worldTransformMemo;
            }
            if ((parms & DeviceState.TextureTransform) != 0)
            {
                this.SetTransform(TransformType.Texture, ref this._textureTransformMemo);
                this._textureTransform = this._textureTransformMemo;
            }

            // Each stage checks its own bit, so only dirty stages are rebound. The assignment
            // inside the call restores the cache and passes the same texture to ApplyTexture.
            if ((parms & DeviceState.TextureAny) != 0)
            {
                for (int i = 0; i < MaxNumStoredTextures; i++)
                    if (((int)parms & (TextureStageFlag0 << i)) != 0)
                        this.ApplyTexture(i, this._textures[i] = this._texturesMemo[i]);
            }

            // Clears exactly the restored bits; bits that were not requested stay set.
            this.Changes &= ~parms;
        }

        /// <summary>
        /// XOR with All removes the given bits when they are a subset of All. Example: passing Cull
        /// restores every dirty tracked state except the cull mode.
        /// </summary>
        public void RestoreStatesExcept(DeviceState parms)
        {
            this.RestoreStates(DeviceState.All ^ parms);
        }

        /// <summary>
        /// The base only raises ViewSizeChanged with the given size; the null-conditional invoke
        /// skips the call when there are no subscribers.
        /// </summary>
        public virtual void SetViewSize(bool reset, int width, int height)
        {
            this.ViewSizeChanged?.Invoke(this, new ViewSizeChangedArgs(width, height));
        }

        #endregion

        #region Init

        /// <summary>
        /// Safe to call twice: after the first call Resources is null, so the body is skipped.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.Resources != null)
            {
                this.Resources.Dispose();
                this.Resources = null;
            }
        }
        public bool IsDisposed
        {
            get => this.Resources == null;
        }

        /// <summary>
        /// The WARP bit is masked away to choose the driver. ForceDX11WARP (0x10002) and ForceDX11
        /// both land in the ForceDX11 case, and the full settings, WARP bit included, reach the
        /// backend. Unknown driver ids fall into auto-detection through the default label.
        /// </summary>
        public static RenderDevice Create(IntPtr hWnd, Settings settings)
        {
            RenderDevice rd = null;
            switch (settings.CreateMode & CreateMode.MaskDriver)
            {
                default:
                case CreateMode.AutoDetect:
                    Kernel32.GetPlatform();
                    // Version 6.1 or later passes the Windows 7 test, and major 10 or later passes
                    // the Windows 10 test. Example: on 6.0 both fail, so only DirectX 9 is tried.
                    var osVer = Environment.OSVersion.Version;
                    var atLeastWin7 = osVer.Major > 6
                                      || (osVer.Major == 6 && osVer.Minor >= 1);
                    var atLeastWin10 = osVer.Major >= 10;
                    if (atLeastWin10)
                    {
                        try
                        {
                            // settings is a by-value copy, so this change affects only the local
                            // copy handed to each backend, recording which runtime is being
                            // attempted.
                            settings.CreateMode = CreateMode.ForceDX12;
                            rd = RenderDevice12.CreateDevice(hWnd, settings);
                        }
                        catch (Exception)
                        {
                            // Ignore any exception, and fallback on DirectX 11.
                        }
                    }
                    if (atLeastWin7 && rd == null)
                    {
                        try
                        {
                            settings.CreateMode = CreateMode.ForceDX11;
                            rd = RenderDevice11.CreateDevice(hWnd, settings);
                        }
                        catch (Exception)
                        {
                            // Ignore any exception, and fallback on DirectX 9.
                        }
                    }
                    if (rd == null)
                    {
                        try
                        {
                            settings.CreateMode = CreateMode.ForceDX9;
                            rd = RenderDevice9.CreateDevice(hWnd, settings);
                        }
                        catch (Exception)
                        {
                            // Ignore any exception, and resort to WARP.
                        }
                    }
                    // The WARP attempts are not wrapped in try, so a failure here leaves Create
                    // with the exception instead of a null result.
                    if (atLeastWin10 && rd == null)
                    {
                        settings.CreateMode = CreateMode.ForceDX12WARP;
                        rd = RenderDevice12.CreateDevice(hWnd, settings);
                    }
                    if (atLeastWin7 && rd == null)
                    {
                        settings.CreateMode = CreateMode.ForceDX11WARP;
                        rd = RenderDevice11.CreateDevice(hWnd, settings);
                    }
                    break;
                // Forced modes try exactly one backend with no fallback, and any exception from it
                // propagates to the caller.
                case CreateMode.ForceDX9:
                    rd = RenderDevice9.CreateDevice(hWnd, settings);
                    break;
                case CreateMode.ForceDX11:
                    rd = RenderDevice11.CreateDevice(hWnd, settings);
                    break;
                case CreateMode.ForceDX12:
                    rd = RenderDevice12.CreateDevice(hWnd, settings);
                    break;
            }
            // Can be null when every attempt reached through the catch blocks failed and no WARP
            // step applied, as on a version below 6.1 where DirectX 9 fails.
            return rd;
        }

        #endregion

        #region Hit test color conversion

        /// <summary>
        /// Gives each render target its own colour for hit-test rendering. Nothing in this class
        /// removes entries, so a target keeps its colour for the device's lifetime.
        /// </summary>
        private Dictionary<IRenderTarget, Color> _hiTestColorMap = new Dictionary<IRenderTarget, Color>();
        /// <summary>
        /// The lookup comes first, so repeated calls for one target return the same colour and
        /// consume no new index.
        /// </summary>
        public Color GetColorFromRenderTarget(IRenderTarget rt)
        {
            if (_hiTestColorMap.ContainsKey(rt))
                return _hiTestColorMap[rt];

            var color = GetNextColor();
            _hiTestColorMap[rt] = color;
            return color;
        }

        /// <summary>
        /// ContainsValue and FirstOrDefault each scan all entries, so the cost grows with the
        /// number of targets. Returns null when no target owns the colour.
        /// </summary>
        public IRenderTarget GetRenderTargetFromColor(Color color)
        {
            if (!_hiTestColorMap.ContainsValue(color))
                return null;

            return _hiTestColorMap.FirstOrDefault(kvp => kvp.Value == color).Key;
        }

        /// <summary>
        /// Advances once per new render target and is never reset.
        /// </summary>
        private uint _nextColorIndex = 0;
        // Interestingly, there is no guarantee of how Random will order the colors, but the result
        // must be deterministic for rendering. So our color ordering must be based on counter
        // However, better to have colors out of counter a bit scattered then consecutive colors to
        // avoid color within the box around clicked point. Go over the whole palette with 256 bits
        // period first, then cycle.
        private Color GetNextColor()
        {
            // The counter's bits are dealt out round-robin to the three bytes, lowest bit first,
            // and each bit ends up in the highest free position because the byte keeps shifting
            // left. Example: n = 1 gives the first byte 128, n = 2 gives the second byte 128, and
            // n = 8 gives the first byte 64. Only 24 bits are read, so index 16777216 maps back to
            // (0, 0, 0), the same as index 0.
            byte B = 0, G = 0, R = 0;
            var n = _nextColorIndex++;
            for (int i = 0; i < 8; i++)
            {
                B <<= 1;
                B |= (byte)(n & 1);
                n >>= 1;
                G <<= 1;
                G |= (byte)(n & 1);
                n >>= 1;
                R <<= 1;
                R |= (byte)(n & 1);
                n >>= 1;
            }
            return new Color(B, G, R);
        }
        #endregion

        #region Textures

        /// <summary>
        /// Builds, once per width, a one-pixel-high white strip whose alpha rises, stays opaque and
        /// falls, and caches it under a name derived from the width.
        /// </summary>
        public IRenderTexture GetOrCreateDashTexture(int numPixels)
        {
            // Widths below 8 are rejected before any texture is created.
            if (numPixels < 8)
                throw new ArgumentException(Localizable.StrNumberOfPixelsForDashTextureMustBeAtLeast8);

            // A texture already built under this name is returned as is, without being redrawn.
            var texture = this.GetOrCreateTexture($"texture dash {numPixels}");
            if (!texture.IsBuilt)
            {
                using (var bmp = new System.Drawing.Bitmap(numPixels, 1, PixelFormat.Format32bppArgb))
                {
                    System.Drawing.Color c = System.Drawing.Color.White;
                    for (int i = 0; i < numPixels; i++)
                    {
                        int smear = numPixels / 4;
                        int opaqueEnd = numPixels - smear;

                        // Alpha comes in ramps of 64 around smear and opaqueEnd, with 255 between
                        // them and 0 elsewhere. Example: for 8 pixels, smear is 2 and opaqueEnd is
                        // 6, giving alphas 0, 0, 64, 255, 255, 128, 64, 0.
                        System.Drawing.Color rgba = System.Drawing.Color.FromArgb(
                            (i >= smear - 1 && i < smear + 1) ? (i - smear + 1) * 64
                                                 : (i >= smear + 1 && i < opaqueEnd - 1) ? 255
                                                 : (i >= opaqueEnd - 1 && i < opaqueEnd + 1) ? (opaqueEnd + 1 - i) * 64
                                                 : 0, c);
                        bmp.SetPixel(i, 0, rgba);
                    }

                    // The bitmap is disposed when the using block ends, right after the texture
                    // has been loaded from it.
                    texture.Load(bmp, false, false);
                }
            }
            return texture;
        }

        /// <summary>
        /// Entry i of each array forms one (x, y) pair: (2,1), (0,1), (1,0), (1,2), (1,1), (3,1).
        /// </summary>
        public static readonly int[] cube_off_x = { 2, 0, 1, 1, 1, 3 };
        public static readonly int[] cube_off_y = { 1, 1, 0, 2, 1, 1 };
        /// <summary>
        /// Looks up an embedded resource in this assembly. It tries the full name first, then drops
        /// trailing capitalised words of baseName one at a time while keeping prefix and suffix.
        /// exactMatch reports whether the first try succeeded, and the result is null if every try
        /// fails.
        /// </summary>
        public static Stream GetShaderEmbeddedResource(string prefix, string baseName, string suffix, out bool exactMatch)
        {
            Stream stream;
            exactMatch = true;
            // Search first in name that we have
            stream = typeof(RenderDevice).Assembly.GetManifestResourceStream(prefix + baseName + suffix);
            if (stream != null)
                return stream;

            exactMatch = false;
            int iStart = 0;
            // Lowercase characters before the first uppercase one are never removed. If baseName
            // has no uppercase character, iStart equals its length, the loop below does not run,
            // and null is returned.
            while (iStart < baseName.Length && !char.IsUpper(baseName[iStart]))
                iStart++;
            var builder = new StringBuilder(prefix, prefix.Length + baseName.Length + suffix.Length);
            builder.Append(baseName);
            builder.Append(suffix);
            // iEnd points at the last character of baseName inside the builder, just before the
            // suffix.
            var prefixLen = prefix.Length + iStart;
            var iEnd = prefixLen + baseName.Length - iStart - 1;
            while (stream == null && iEnd > prefixLen)
            {
                // Removes the lowercase tail of the last word, then the next line removes the
                // character it stops on. Example with prefix "P.", baseName "BasicColorLit" and
                // suffix ".fx": the tries are "P.BasicColor.fx", then "P.Basic.fx", then "P.B.fx".
                while (iEnd > prefixLen + 1 && char.IsLower(builder[iEnd]))
                {
                    builder.Remove(iEnd--, 1);
                }

                builder.Remove(iEnd--, 1);
                stream = typeof(RenderDevice).Assembly.GetManifestResourceStream(builder.ToString());
            }
            // Holds the first stream found, or null when all shorter names also failed.
            return stream;
        }
        #endregion
        #endregion
    }
}
