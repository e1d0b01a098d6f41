/*
 * Shared base for SharpDX render devices. It keeps the transform, lighting and viewport state that
 * derived devices push to the GPU through the abstract Update and Apply hooks. SetTransform stores
 * transposed matrices, recomputes the view direction and the combined view-projection, then calls
 * the matching hook. The lighting setters call UpdateLightingControl only when a flag actually
 * changes. Static lookup tables turn vertex field types and usages into DXGI formats and semantic
 * names, alongside a Direct3D9Ex helper device, a generic buffer pool and a disposable hit-test
 * scope.
 */
#region Using Directives

using Microsoft.Win32.SafeHandles;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using System;
using System.Linq;
#endregion

namespace Jalvador.Lib3D.Render
{
    internal abstract class RenderDeviceBase11_12 : RenderDevice
    {
        #region Variables

        protected IntPtr _hwnd;
        protected bool _hitTestRendering;
        protected bool _isRendering;
        protected System.Windows.Media.Imaging.WriteableBitmap _bitmapSource;
        protected SharpDX.Direct3D9.Direct3DEx _direct3D9;
        protected SharpDX.Direct3D9.DeviceEx _device9;
        protected SharpDX.Direct3D9.Texture _texture9;
        protected SharpDX.Direct3D9.Surface _surface9;
        /// <summary>
        /// Whatever is registered here is disposed and cleared in Dispose, after the base class has
        /// cleaned up.
        /// </summary>
        protected DisposeCollector _disposables = new DisposeCollector();

        protected Viewport _viewport;

        /// <summary>
        /// Three light slots; SetLight rejects indices outside 0..2.
        /// </summary>
        protected Light[] _lights = new Light[3];
        protected LightControl _lightControl;
        protected TransformsLocalToWorld _transLocalToWorld;
        protected TransformsWorldToScreen _transWorldToScreen;
        protected Matrix _transTexture;
        protected static System.Collections.Generic.Dictionary<SharpDX.DXGI.Format, string> s_mapFormat;
        protected static System.Collections.Generic.Dictionary<string, string> s_mapSemantics;
        protected static System.Collections.Generic.Dictionary<System.Type, SharpDX.DXGI.Format> s_mapType2Format;

        /// <summary>
        /// In enabledLights, slot 0 is the global lighting switch and slots 1 to 3 follow lights 0
        /// to 2. enabledTextures1 holds texture stages 0-3 and enabledTextures2 holds stages 4-7.
        /// </summary>
        protected struct LightControl
        {
            public Color4 globalAmbientColor;
            public Bool4 enabledLights;
            public Bool4 enabledTextures1, enabledTextures2;
        }
        /// <summary>
        /// Holds matrices transposed, as SetTransform stores them.
        /// </summary>
        protected struct TransformsLocalToWorld
        {
            public Matrix _world;
            public Matrix _worldInvTr;
        }
        /// <summary>
        /// _viewDir and _viewProj are recomputed on every View or Projection change.
        /// </summary>
        protected struct TransformsWorldToScreen
        {
            public Matrix _view;
            public Vector4 _viewDir;
            public Matrix _proj;
            public Matrix _viewProj;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Pairs a vertex type with a stream index. With no Equals override, the default value-type
        /// equality compares every field.
        /// </summary>
        protected struct LayoutKey
        {
            public System.Type Type;
            public int Stream;

            public LayoutKey(System.Type type, int stream)
            {
                this.Type = type;
                this.Stream = stream;
            }
        }

        /// <summary>
        /// Like LayoutKey, but for two type/stream pairs.
        /// </summary>
        protected struct DualLayoutKey
        {
            public System.Type Type1;
            public int Stream1;
            public System.Type Type2;
            public int Stream2;

            public DualLayoutKey(
              System.Type type1, int stream1, System.Type type2, int stream2)
            {
                this.Type1 = type1;
                this.Stream1 = stream1;
                this.Type2 = type2;
                this.Stream2 = stream2;
            }
        }

        /// <summary>
        /// Runs once before the class is first used, so all three lookup tables are filled before a
        /// static helper such as GetFormat reads them.
        /// </summary>
        static RenderDeviceBase11_12()
        {
            s_mapFormat = new System.Collections.Generic.Dictionary<SharpDX.DXGI.Format, string>();
            s_mapSemantics = new System.Collections.Generic.Dictionary<string, string>();
            s_mapType2Format = new System.Collections.Generic.Dictionary<System.Type, SharpDX.DXGI.Format>();
            InitFormatMaps();
        }

        protected RenderDeviceBase11_12(RenderDevice.Settings settings)
          : base(settings)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            _disposables.DisposeAndClear();
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Creating D3D9,device must be called in the same theard as the hosted source is created.
        /// </summary>
        protected void InitD3D9Helper()
        {
            // Each step runs only while its object is still null, so repeat calls keep the
            // existing objects.
            if (_direct3D9 == null)
            {
                // A failure to create Direct3DEx is swallowed. _direct3D9 then stays null, the
                // device block below is skipped and _device9 remains null, so callers must handle
                // its absence.
                try
                {
                    _direct3D9 = new SharpDX.Direct3D9.Direct3DEx();
                }
                catch
                {
                }
            }

            if (_direct3D9 != null && _device9 == null)
            {
                // A 1x1 windowed back buffer tied to _hwnd. Multithreaded allows the device to be
                // used from several threads, and FpuPreserve stops Direct3D from changing the
                // floating-point mode.
                var presentParams = new SharpDX.Direct3D9.PresentParameters(1, 1);
                presentParams.Windowed = true;
                presentParams.SwapEffect = SharpDX.Direct3D9.SwapEffect.Discard;
                presentParams.DeviceWindowHandle = _hwnd;
                presentParams.PresentationInterval = SharpDX.Direct3D9.PresentInterval.Default;

                _device9 = new SharpDX.Direct3D9.DeviceEx(
                  _direct3D9, 0, SharpDX.Direct3D9.DeviceType.Hardware,
                  IntPtr.Zero, SharpDX.Direct3D9.CreateFlags.FpuPreserve |
                  SharpDX.Direct3D9.CreateFlags.HardwareVertexProcessing |
                  SharpDX.Direct3D9.CreateFlags.Multithreaded,
                  presentParams);
            }
        }

        protected void InitTransforms()
        {
            // Resets every matrix to identity and the view direction to +Z with w = 0, the state
            // before any SetTransform call.
            _transLocalToWorld._world = Matrix.Identity;
            _transLocalToWorld._worldInvTr = Matrix.Identity;
            _transWorldToScreen._view = Matrix.Identity;
            _transWorldToScreen._viewDir = new Vector4(0, 0, 1, 0);
            _transWorldToScreen._proj = Matrix.Identity;
            _transWorldToScreen._viewProj = Matrix.Identity;
            _transTexture = Matrix.Identity;
        }

        protected override void SetTransform(
          RenderDevice.TransformType state, ref Matrix matrix)
        {
            // Every stored matrix is the transpose of the caller's. For example, a translation
            // held in M41..M43 ends up in M14..M34.
            Matrix newValue = matrix;
            newValue.Transpose();

            switch (state)
            {
                case RenderDevice.TransformType.World:
                    _transLocalToWorld._world = newValue;
                    // The inverse is taken from the untransposed input and stored without
                    // transposing. Relative to the transposed layout of the other matrices, it is
                    // therefore the inverse-transpose of the world matrix.
                    newValue = matrix; newValue.Invert();
                    _transLocalToWorld._worldInvTr = newValue;
                    // World and Texture return here, so only View and Projection fall through to
                    // the recomputation below.
                    UpdateWorldTrans(); return;
                case RenderDevice.TransformType.View:
                    _transWorldToScreen._view = newValue; break;
                case RenderDevice.TransformType.Projection:
                    _transWorldToScreen._proj = newValue; break;
                case RenderDevice.TransformType.Texture:
                    _transTexture = newValue; UpdateTextureTrans(); return;
                default: throw new ArgumentException(
                  Jalvador.Lib3D.Properties.Localizable.StrUnsupportedTransformType);
            }

            // The transpose leaves the diagonal element M44 unchanged. A value of 1 takes the
            // branch that reads the third row of the stored view, which is the third column of the
            // caller's view matrix.
            if (_transWorldToScreen._proj.M44 == 1)
                _transWorldToScreen._viewDir = _transWorldToScreen._view.Row3;
            else { newValue = _transWorldToScreen._view; newValue.Invert();
                // Otherwise, the fourth column of the inverted stored view equals the fourth row
                // of the caller's inverted view. Under SharpDX's row-vector layout that row is the
                // eye position, with w = 1.
                _transWorldToScreen._viewDir = newValue.Column4; }
            // With both factors transposed, P^T * V^T equals (V * P)^T, so the product is the
            // transposed view-projection, matching the layout of the other stored matrices.
            _transWorldToScreen._viewProj = _transWorldToScreen._proj * _transWorldToScreen._view;
            UpdateViewProjTrans();
        }

        /// <summary>
        /// The returned names are exactly the keys of s_mapSemantics; any other usage throws.
        /// </summary>
        protected static string GetUsageName(VertexFieldUsage usage)
        {
            switch (usage)
            {
                case VertexFieldUsage.Position:
                    return "POSITION";
                case VertexFieldUsage.Color:
                    return "COLOR";
                case VertexFieldUsage.Normal:
                    return "NORMAL";
                case VertexFieldUsage.TexCoord:
                    return "TEXCOORD";
                case VertexFieldUsage.Tangent:
                    return "TANGENT";
                case VertexFieldUsage.BiTangent:
                    return "BINORMAL";
                default:
                    throw new ArgumentException(System.String.Format(
                      Properties.Localizable.StrUnsupportedUsageFlag_0_,
                      usage));
            }
        }
        /// <summary>
        /// Explicit formats map directly. Auto looks up the CLR type in s_mapType2Format, so
        /// Vector3 gives R32G32B32_Float and uint gives R8G8B8A8_UInt. An unmatched format or an
        /// unregistered type reaches the exception naming fieldType.
        /// </summary>
        protected static SharpDX.DXGI.Format GetFormat(
          VertexFieldFormat fieldFormat, System.Type fieldType)
        {
            switch (fieldFormat)
            {
                case VertexFieldFormat.Float1: return SharpDX.DXGI.Format.R32_Float;
                case VertexFieldFormat.Float2: return SharpDX.DXGI.Format.R32G32_Float;
                case VertexFieldFormat.Float3: return SharpDX.DXGI.Format.R32G32B32_Float;
                case VertexFieldFormat.Float4: return SharpDX.DXGI.Format.R32G32B32A32_Float;
                // ColorBGRA maps to B8G8R8A8_UNorm, the same format the Auto mapping for the
                // ColorBGRA type yields.
                case VertexFieldFormat.ColorBGRA: return SharpDX.DXGI.Format.B8G8R8A8_UNorm;
                case VertexFieldFormat.Auto:
                    { SharpDX.DXGI.Format ret;
                        if (s_mapType2Format.TryGetValue(fieldType, out ret))
                            return ret; break; }
                // Leaves the switch and ends in the exception below.
                default: break; /* undefined */
            }
            throw new ArgumentException(
              System.String.Format(
                Jalvador.Lib3D.Properties.Localizable.StrUnableToMap_0_ToFormat,
                fieldType.Name));
        }

        protected abstract void UpdateWorldTrans();
        protected abstract void UpdateViewProjTrans();
        protected abstract void UpdateTextureTrans();
        protected abstract void ApplyViewport();
        protected abstract void UpdateLights();
        protected abstract void UpdateLightingControl();
        protected abstract void EnableHitTestRendering();
        protected abstract void DisableHitTestRendering(HitMode mode);
        #endregion

        #region Formats

        /// <summary>
        /// s_mapFormat and s_mapSemantics give each format and each semantic name a short token.
        /// s_mapType2Format drives the Auto case in GetFormat.
        /// </summary>
        private static void InitFormatMaps()
        {
            s_mapFormat[SharpDX.DXGI.Format.R32_Float] = ":F1|";
            s_mapFormat[SharpDX.DXGI.Format.R32G32_Float] = ":F2|";
            s_mapFormat[SharpDX.DXGI.Format.R32G32B32_Float] = ":F3|";
            s_mapFormat[SharpDX.DXGI.Format.R32G32B32A32_Float] = ":F4|";
            s_mapFormat[SharpDX.DXGI.Format.B8G8R8A8_UNorm] = ":BGRAN|";
            s_mapFormat[SharpDX.DXGI.Format.R8G8B8A8_UInt] = ":UI|";
            s_mapFormat[SharpDX.DXGI.Format.R8G8B8A8_UNorm] = ":UN|";

            s_mapSemantics["POSITION"] = "P";
            s_mapSemantics["COLOR"] = "C";
            s_mapSemantics["NORMAL"] = "N";
            s_mapSemantics["TEXCOORD"] = "Tc";
            s_mapSemantics["TANGENT"] = "Ta";
            s_mapSemantics["BINORMAL"] = "Bn";

            s_mapType2Format[typeof(float)] = SharpDX.DXGI.Format.R32_Float;
            s_mapType2Format[typeof(uint)] = SharpDX.DXGI.Format.R8G8B8A8_UInt;
            s_mapType2Format[typeof(int)] = SharpDX.DXGI.Format.R8G8B8A8_SInt;
            s_mapType2Format[typeof(SharpDX.Vector2)] = SharpDX.DXGI.Format.R32G32_Float;
            s_mapType2Format[typeof(SharpDX.Vector3)] = SharpDX.DXGI.Format.R32G32B32_Float;
            s_mapType2Format[typeof(SharpDX.Vector4)] = SharpDX.DXGI.Format.R32G32B32A32_Float;
            s_mapType2Format[typeof(SharpDX.Color3)] = SharpDX.DXGI.Format.R32G32B32_Float;
            s_mapType2Format[typeof(SharpDX.Color4)] = SharpDX.DXGI.Format.R32G32B32A32_Float;
            s_mapType2Format[typeof(SharpDX.Color)] = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
            s_mapType2Format[typeof(SharpDX.ColorBGRA)] = SharpDX.DXGI.Format.B8G8R8A8_UNorm;
        }
        #endregion

        #region Properties

        protected override bool GetSmoothShading() { return _smoothShading; }
        /// <summary>
        /// The value is ignored, so GetSmoothShading keeps reporting whatever _smoothShading
        /// already holds.
        /// </summary>
        protected override void SetSmoothShading(bool newValue) { /* noop */ }

        protected override bool GetLightingEnable()
        { return _lightControl.enabledLights[0]; }
        /// <summary>
        /// Slot 0 of enabledLights is the global lighting switch, separate from the per-light
        /// flags.
        /// </summary>
        protected override void SetLightingEnable(bool newValue)
        {
            SetBooleanFlagInLightControl(ref _lightControl.enabledLights, 0, newValue);
        }

        /// <summary>
        /// booleanFlag is passed by ref because Bool4 is a struct, and a by-value copy would be
        /// changed and then lost. UpdateLightingControl runs only on a real change, so setting the
        /// same value twice pushes nothing.
        /// </summary>
        protected void SetBooleanFlagInLightControl(
          ref Bool4 booleanFlag, int index, bool value)
        {
            if (booleanFlag[index] != value)
            {
                booleanFlag[index] = value;
                UpdateLightingControl();
            }
        }

        /// <summary>
        /// Unlike the flag setters, this calls UpdateLightingControl even when the color is
        /// unchanged.
        /// </summary>
        protected override void SetGlobalAmbient(ref SharpDX.Color4 newValue)
        {
            _lightControl.globalAmbientColor = newValue;
            UpdateLightingControl();
        }

        /// <summary>
        /// Stages 0-3 map to enabledTextures1[stage] and stages 4-7 to enabledTextures2[stage - 4];
        /// stage 5, for example, sets enabledTextures2[1]. The flag records whether a non-null
        /// texture is bound, and stages outside 0..7 are ignored.
        /// </summary>
        protected override void ApplyTexture(int stage, IRenderTexture texture)
        {
            if (stage >= 0 && stage < 4)
                SetBooleanFlagInLightControl(ref _lightControl.enabledTextures1,
                  stage, texture != null);
            if (stage >= 4 && stage < 8)
                SetBooleanFlagInLightControl(ref _lightControl.enabledTextures2,
                  stage - 4, texture != null);
        }
        public override Viewport Viewport
        {
            get { return _viewport; }
            protected set
            {
                // Every assignment calls ApplyViewport, even when the new value equals the old
                // one.
                _viewport = value;
                ApplyViewport();
            }
        }
        public override bool CanGetNativeD3D9Surface
        {
            get { return _surface9 != null; }
        }
        public override bool IsPixelCentered
        {
            get { return false; }
        }

        public override void SetLight(int index, ref Light light)
        {
            // Valid indices 0..2 match the three entries of _lights, and each accepted light
            // triggers UpdateLights.
            if (index < 0 || index >= 3)
                throw new ArgumentOutOfRangeException("index");
            _lights[index] = light;
            UpdateLights();
        }

        /// <summary>
        /// Light index 0 maps to enabledLights[1], so lights 0..2 use slots 1..3 and slot 0 stays
        /// the lighting switch.
        /// </summary>
        public override void EnableLight(int index, bool enable)
        {
            SetBooleanFlagInLightControl(
              ref _lightControl.enabledLights, index + 1, enable);
        }
        public override bool IsLightEnabled(int index)
        {
            return _lightControl.enabledLights[index + 1];
        }

        public bool HitTestRendering
        {
            get { return _hitTestRendering; }
        }
        public bool IsRendering
        {
            get { return _isRendering; }
        }

        public override bool SupportsNonIndexedInstancing
        {
            get { return true; }
        }

        #endregion

        #region Primitive

        protected static PrimitiveTopology Type2Topology(
          RenderDevice.PrimitiveType primitiveType)
        {
            switch (primitiveType)
            {
                case RenderDevice.PrimitiveType.PointList: return PrimitiveTopology.PointList;
                case RenderDevice.PrimitiveType.LineList: return PrimitiveTopology.LineList;
                case RenderDevice.PrimitiveType.LineStrip: return PrimitiveTopology.LineStrip;
                case RenderDevice.PrimitiveType.TriangleList: return PrimitiveTopology.TriangleList;
                case RenderDevice.PrimitiveType.TriangleStrip: return PrimitiveTopology.TriangleStrip;
                default: throw new ArgumentException(Properties.Localizable.StrUnsupportedPrimitiveType);
            }
        }

        /// <summary>
        /// Lists need 1, 2 or 3 vertices per primitive, while strips share vertices between
        /// neighbours. So 4 triangles in a strip need 4 + 2 = 6 vertices, and a 3-segment line
        /// strip needs 4.
        /// </summary>
        protected static int CalcVertexCountFromPrimitiveCount(
          RenderDevice.PrimitiveType primitiveType, int primitiveCount)
        {
            switch (primitiveType)
            {
                case RenderDevice.PrimitiveType.PointList: return primitiveCount;
                case RenderDevice.PrimitiveType.LineList: return primitiveCount * 2;
                case RenderDevice.PrimitiveType.LineStrip: return primitiveCount + 1;
                case RenderDevice.PrimitiveType.TriangleList: return primitiveCount * 3;
                case RenderDevice.PrimitiveType.TriangleStrip: return primitiveCount + 2;
                default: throw new ArgumentException(Properties.Localizable.StrUnsupportedPrimitiveType);
            }
        }

        /// <summary>
        /// Reuses buffers by size. Each entry records the size it was first requested with, and
        /// handed-out buffers stay in _bufInUse until FreeBuffersInUse returns them all at once.
        /// </summary>
        protected class BufferPool<TBuffer> : IDisposable
          where TBuffer : IDisposable
        {
            private System.Func<int, TBuffer> _creator;
            private System.Collections.Generic.List<System.Tuple<int, TBuffer>>
                _bufFree = new System.Collections.Generic.List<System.Tuple<int, TBuffer>>();
            private System.Collections.Generic.List<System.Tuple<int, TBuffer>>
                _bufInUse = new System.Collections.Generic.List<System.Tuple<int, TBuffer>>();

            public BufferPool(System.Func<int, TBuffer> creator)
            {
                _creator = creator ?? throw new ArgumentNullException("creator");
            }

            public TBuffer GetOrCreateBuffer(int size)
            {
                // _bufFree is sorted ascending after every batch it gains, so the first fit is the
                // smallest buffer that is large enough. With free sizes 64, 256 and 1024, a
                // request for 200 gets the 256 buffer.
                var pair = _bufFree.FirstOrDefault(b => b.Item1 >= size);
                if (pair != null)
                {
                    _bufFree.Remove(pair);
                    _bufInUse.Add(pair);
                }
                else
                {
                    // When nothing fits, a new buffer of exactly the requested size is created and
                    // recorded under that size.
                    pair = System.Tuple.Create(size, _creator(size));
                    _bufInUse.Add(pair);
                }
                return pair.Item2;
            }

            /// <summary>
            /// Returns every handed-out buffer to the free list. A caller must stop using its
            /// buffers after this, because a later request can hand them out again.
            /// </summary>
            public void FreeBuffersInUse()
            {
                _bufFree.AddRange(_bufInUse);
                _bufInUse.Clear();
                // Sorting keeps the smallest-first order that GetOrCreateBuffer relies on to pick
                // the tightest fit.
                _bufFree.Sort((l, r) => l.Item1 - r.Item1);
            }

            /// <summary>
            /// Disposes buffers in both lists, whether they are free or still handed out.
            /// </summary>
            public void Dispose()
            {
                foreach (var pair in _bufInUse) { pair.Item2.Dispose(); }
                _bufInUse.Clear();

                foreach (var pair in _bufFree) { pair.Item2.Dispose(); }
                _bufFree.Clear();
            }
        }

        #endregion

        #region Hit-Test

        /// <summary>
        /// Suited to a using block: hit-test rendering is enabled now and disabled with the given
        /// mode when the returned object is disposed.
        /// </summary>
        public override System.IDisposable SwitchToHitTestRendering(HitMode mode)
        {
            return new HitTestHelper(this, mode);
        }

        private class HitTestHelper : System.IDisposable
        {
            private HitMode _mode;
            private RenderDeviceBase11_12 _device;
            public HitTestHelper(RenderDeviceBase11_12 device, HitMode mode)
            {
                _mode = mode; _device = device;
                _device.EnableHitTestRendering();
            }
            public void Dispose()
            {
                // Clearing _device makes a second Dispose a no-op, so DisableHitTestRendering runs
                // at most once per scope.
                if (_device != null)
                {
                    _device.DisableHitTestRendering(_mode);
                    _device = null;
                }
            }
        }
        #endregion
    }
}
