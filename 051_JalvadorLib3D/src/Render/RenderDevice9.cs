/*
 * Wraps a Direct3D 9 device behind the engine's RenderDevice contract. It creates the device,
 * resizes its surfaces, caches render state, and issues draw calls. Each transform, light,
 * material and texture change goes two ways: the fixed-function device state is set, and the same
 * values are packed into numbered vertex and pixel shader constant registers for the shaders. Hit
 * testing is a scoped mode: SwitchToHitTestRendering returns a helper that redirects drawing to
 * lazily created offscreen surfaces, and disposing the helper restores the previous targets and
 * viewport. Most resources are created on demand through the shared Resources cache, which is
 * disposed when the device itself is disposed.
 */
#region Using directives
using SharpDX;
using SharpDX.Direct3D9;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Jalvador.Lib3D.Properties;
#endregion

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// The base class calls the protected Get and Set overrides below. The cached base fields
	/// _depthStencilState, _blendState and _lightingEnable are used here to skip device calls that
	/// would change nothing.
	/// </summary>
	internal class RenderDevice9 : RenderDevice
	{
		#region Types

		/// <summary>
		/// Pixel shader constant registers, one float4 each. Register 1 holds the lighting flags
		/// and registers 2 and 3 hold the texture flags. The material takes registers 4 to 7. Each
		/// light takes five registers from 8, so light 1 starts at 13 and light 2 at 18.
		/// </summary>
		const int _pscoGlobalAmbientColor = 0;
		const int _pscoEnabledLights = 1;
		const int _pscoEnabledTextures1 = 2;
		const int _pscoEnabledTextures2 = 3;
		const int _pscoMaterial = 4;
		const int _pscoLight0 = 8;

		/// <summary>
		/// Vertex shader constant registers. Each matrix takes four float4 registers, so world uses
		/// 0-3, its inverse transpose 4-7, view 8-11 and projection 13-16. The single view
		/// direction vector sits at 12, view times projection at 17-20, and eight texture matrices
		/// follow from 21.
		/// </summary>
		const int _vscoWorldTrans = 0;
		const int _vscoWorldInvTrTrans = 4;
		const int _vscoViewTrans = 8;
		const int _vscoViewDir = 12;
		const int _vscoProjTrans = 13;
		const int _vscoViewProjTrans = 17;
		const int _vscoTextureTrans = 21;

		#endregion Types

		#region Data

		Direct3D _direct3D;
		Device _device;
		/// <summary>
		/// True only when the extended device was created. This selects non-lockable render targets
		/// when surfaces are regrown.
		/// </summary>
		bool _isDeviceEx;
		/// <summary>
		/// Reused on every Reset, so the back buffer size written by SetViewSize persists. The
		/// starting 1x1 size is replaced on the first resize.
		/// </summary>
		private PresentParameters _presentParams = new PresentParameters(1,1) { Windowed = true };
		/// <summary>
		/// The pool used by default for buffers: Default for the extended device, Managed
		/// otherwise.
		/// </summary>
		private Pool _pool;
		public readonly bool UseShaders;
		public readonly Version VersionPS;
		public readonly Version VersionVS;
		/// <summary>
		/// Set from the vertex shader version. It decides between hardware stream-frequency
		/// instancing and the per-instance draw loop.
		/// </summary>
		public bool SupportsInstancing;

		/// <summary>
		/// True while a HitTestRenderingHelper is active. It is cleared when the helper is
		/// disposed.
		/// </summary>
		bool _hitTestRendering;
		RenderShader9 _defaultHitTestShader;
		RenderShader9 _currentShader;
		/// <summary>
		/// Offscreen hit-test colour and depth surfaces, created by GetHitTestRenderTarget. They
		/// are released whenever the view size changes, so they are rebuilt at the new size.
		/// </summary>
		Surface _renderTargetHitTest;
		Surface _depthHitTest;

		/// <summary>
		/// Scratch float4 used to upload single pixel shader registers. It is locked so concurrent
		/// callers do not interleave their four values.
		/// </summary>
		readonly float[] _f4 = new float[4];
		/// <summary>
		/// One flag per texture stage, 1 when a texture is bound and 0 otherwise. Stages 0-3 go to
		/// register 2 and stages 4-7 to register 3.
		/// </summary>
		readonly float[] _textureEnableFlags1 = new float[4];
		readonly float[] _textureEnableFlags2 = new float[4];

		/// <summary>
		/// Transposed copies of the last world, view and projection matrices. The view direction
		/// and view-projection constants are rebuilt from these.
		/// </summary>
		Matrix _transWorld;
		Matrix _transView;
		Matrix _transProj;

		/// <summary>
		/// Per-light enable flags for lights 0 to 2. They are mirrored into pixel register 1
		/// together with the global lighting flag.
		/// </summary>
		bool _light0Enable = false;
		bool _light1Enable = false;
		bool _light2Enable = false;

		#endregion Data

		#region Properties

		public Pool Pool
		{
			get { return _pool; }
		}

		public bool HitTestRendering
		{
			get { return _hitTestRendering; }
		}

		public RenderShader9 DefaultHitTestShader
		{
			get { return _defaultHitTestShader; }
		}

		#endregion Properties

		#region Constructor & Destructor

		/// <summary>
		/// Tries the extended Direct3D 9 interface first. If that throws, it falls back to the
		/// plain interface on adapter 0 with hardware vertex processing. It then sets identity
		/// transforms, lighting off and default states before calling the base initialisation.
		/// </summary>
		public RenderDevice9(IntPtr hWnd, Settings settings)
			: base(settings)
		{
			_presentParams.DeviceWindowHandle = hWnd;
			_presentParams.BackBufferFormat = Format.A8R8G8B8;

			Direct3DEx direct3DEx = null;
			try
			{
				// If creating Direct3DEx throws, direct3DEx stays null. The else branch below then
				// builds a plain Device on the fallback Direct3D object.
				_direct3D = direct3DEx = new Direct3DEx();
			}
			catch (Exception)
			{
				if (_direct3D != null)
				{
					_direct3D.Dispose();
					_direct3D = null;
				}
				_direct3D = new Direct3D();
			}

			if (direct3DEx != null)
			{
				// The display format of adapter 0 is used to check whether the requested
				// multisample level is supported.
				Format displayFormat = direct3DEx.Adapters[0].CurrentDisplayMode.Format;

				// Based on code from:
				// http://stackoverflow.com/questions/13498121/how-to-save-load-windows-backbuffer-into-texture-without-modifying-the-image
				// Also note very important hint:
				// "Now, keep in mind that you can only use DeviceEx if you created your Direct3D object with Direct3DCreate9Ex ( http://msdn.microsoft.com/en-us/library/windows/desktop/bb174320(v=vs.85).aspx ).
				// Window text may NOT work, since windows text uses GetDC()
				// In addition, if you want to use render targets and rendering device targets, you need to specify Lockable = False in an extended device"
				MultisampleType multisampleType = (MultisampleType)Math.Max(0, settings.MultiSampleCount);
				// Multisampling is applied only when the setting is above 0 and the adapter
				// supports it for the current display format. The requested quality is clamped
				// below the reported quality level count.
				if (multisampleType > 0 && direct3DEx.CheckDeviceMultisampleType(0, DeviceType.Hardware, displayFormat, true, multisampleType, out int qualityLevels))
				{
					_presentParams.MultiSampleType = multisampleType;
					// The quality is clamped to 0..qualityLevels-1. For example, a requested
					// quality of 5 with 3 reported levels gives min(5, 2) = 2.
					_presentParams.MultiSampleQuality = Math.Max(0, Math.Min(settings.MultiSampleQuality, qualityLevels - 1));
				}

				// A null focus window is passed, so the device window comes from
				// DeviceWindowHandle in the present parameters.
				_device = new DeviceEx(direct3DEx, 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve, _presentParams);
			}
			else
			{
				_device = new Device(_direct3D, 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve, _presentParams);
			}

			if (settings.UseSRgb) {
				_device.SetRenderState(RenderState.SrgbWriteEnable, true);
			}

			// VersionVS major 3 or higher enables hardware instancing. A vs_2_x device uses the
			// looped draw path in DrawIndexedPrimitiveInstanced instead.
			UseShaders = true;
			VersionPS = _device.Capabilities.PixelShaderVersion;
			VersionVS = _device.Capabilities.VertexShaderVersion;
			SupportsInstancing = VersionVS.Major >= 3;

			// Needs _device to exist, since RenderShader9 receives this device while the
			// constructor is still running.
			_defaultHitTestShader = new RenderShader9(this, "hit_test");

			// Separate alpha blending is always on, so SetBlendState can set alpha factors
			// independently of the colour factors.
			_device.SetRenderState(RenderState.SeparateAlphaBlendEnable, true);

			_isDeviceEx = _device is DeviceEx;
			// Default-pool resources are used with the extended device; Managed is used with the
			// plain device.
			_pool = _device is DeviceEx ? Pool.Default : Pool.Managed;

			// When the native device is disposed, every cached resource in Resources is disposed
			// with it.
			_device.Disposing += (s, e) =>
			{
				if (Resources != null)
					Resources.Dispose();
			};

			//Set identity matrices in the transform.
			_transWorld = _transView = _transProj = Matrix.Identity;
			// The device transforms and the cached copies both start as identity, so later view
			// direction and view-projection updates begin from a known state.
			_device.SetTransform(TransformState.World, Matrix.Identity);
			_device.SetTransform(TransformState.View, Matrix.Identity);
			_device.SetTransform(TransformState.Projection, Matrix.Identity);

			//Turn lighting off.
			_lightingEnable = false;
			_device.SetRenderState(RenderState.Lighting, false);

			_light0Enable = false;
			_device.EnableLight(0, false);

			_light1Enable = false;
			_device.EnableLight(1, false);

			// Normal normalisation is switched on for fixed-function lighting through the property
			// below.
			NormalizeNormals = true;

			// Runs after the device and defaults above are set. The base state helpers read from
			// and write to this device.
			InitStockStates();
			InitializeDefaults();
		}

		#endregion Constructor & Destructor

		#region Initialisation

		/// <summary>
		/// Writes key=value lines describing the device and adapter 0 to the given writer.
		/// </summary>
		public override void DumpInfo(TextWriter writer)
		{
			writer.WriteLine("D3DDeviceType=RenderDevice9");
			writer.WriteLine("D3D9SoftwareVertexProcessing=" + _device.SoftwareVertexProcessing);
			DumpD3D9Info(writer,_direct3D.Adapters[0].Details);
		}

		public static void DumpD3D9Info(TextWriter writer, AdapterDetails details)
		{
			writer.WriteLine("D3D9Description=" + details.Description);
			writer.WriteLine("D3D9DeviceId=" + details.DeviceId);
			writer.WriteLine("D3D9DeviceName=" + details.DeviceName);
			writer.WriteLine("D3D9Driver=" + details.Driver);
			writer.WriteLine("D3D9Revision=" + details.Revision);
			writer.WriteLine("D3D9SubsystemId=" + details.SubsystemId);
			writer.WriteLine("D3D9VendorId=" + details.VendorId);
			writer.WriteLine("D3D9Certified=" + details.Certified);
			writer.WriteLine("D3D9DriverVersion=" + details.DriverVersion);
		}

		#endregion Initialisation

		/// <summary>
		/// Sizes below 1 are raised to 1. With reset, the back buffer size changes and the device
		/// is Reset. Without reset, the depth and colour surfaces are only ever grown, and the
		/// viewport is narrowed to the requested size.
		/// </summary>
		public override void SetViewSize(bool reset, int width, int height)
		{
			if (width <= 0)
				width = 1;
			if (height <= 0)
				height = 1;

			if (reset)
			{
				_presentParams.BackBufferWidth = width;
				_presentParams.BackBufferHeight = height;
				// Hit-test surfaces are released before Reset, since Direct3D 9 cannot reset while
				// such default-pool surfaces are still alive.
				Utilities.Dispose(ref _renderTargetHitTest);
				Utilities.Dispose(ref _depthHitTest);

				_device.Reset(_presentParams);
			}
			else
			{
				SurfaceDescription desc;
				using (var depth = _device.DepthStencilSurface)
				{
					desc = depth.Description;
				}
				// Surfaces are recreated only when the request exceeds the current size in either
				// dimension. Shrinking keeps the larger surfaces and only changes the viewport.
				if (desc.Width < width || desc.Height < height)
				{
					int newWidth = BiggerOrRounded(desc.Width, width);
					int newHeight = BiggerOrRounded(desc.Height, height);

					using (var newSurface = Surface.CreateDepthStencil(_device, newWidth, newHeight, desc.Format, desc.MultiSampleType, desc.MultiSampleQuality, false))
					{
						// The device keeps its own reference to the new surface, so disposing the
						// local wrapper afterwards does not release it.
						_device.DepthStencilSurface = newSurface;
					}
					SurfaceDescription rtdesc;
					using (var rt = _device.GetRenderTarget(0))
					{
						rtdesc = rt.Description;
					}
					bool lockable = !_isDeviceEx; // For DeviceEx we don't need lockable surfaces
					using (var newRenderTarget = Surface.CreateRenderTarget(_device, newWidth, newHeight, rtdesc.Format, rtdesc.MultiSampleType, rtdesc.MultiSampleQuality, lockable))
					{
						_device.SetRenderTarget(0, newRenderTarget);
					}

					// The hit-test surfaces were sized from the old targets, so they are dropped
					// and rebuilt at the new size on their next use.
					Utilities.Dispose(ref _renderTargetHitTest);
					Utilities.Dispose(ref _depthHitTest);
				}
				// The viewport can be smaller than the surfaces after a grow-only resize; drawing
				// and SaveRenderTargetToFile use only this area.
				_device.Viewport = new Viewport(0, 0, width, height, 0, 1);
			}
			base.SetViewSize(reset, width, height);
		}

		public override Viewport Viewport
		{
			get { return _device.Viewport; }
			protected set { _device.Viewport = value; }
		}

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
		/// name return one RenderShader9.
		/// </summary>
		internal RenderShader9 GetOrCreateShader(string baseName)
		{
			return Resources.GetOrCreateResource(baseName, () => new RenderShader9(this, baseName));
		}

		/// <summary>
		/// Unbinds nothing if the same shader is already current. Passing null clears both the
		/// vertex and the pixel shader.
		/// </summary>
		internal void SetShader(RenderShader9 shader)
		{
			if (_currentShader != shader)
			{
				_currentShader = shader;
				_device.VertexShader = shader == null ? null : shader.VS;
				_device.PixelShader = shader == null ? null : shader.PS;
			}
		}

		/// <summary>
		/// Without an explicit pool, the buffer uses the device's default pool, which is Default or
		/// Managed depending on the device kind.
		/// </summary>
		public VertexBuffer CreateVertexBuffer(int sizeInBytes, Usage usage, VertexFormat vertexFormat, Pool? pool = null)
		{
			return new VertexBuffer(_device, sizeInBytes, usage, vertexFormat, pool ?? this._pool);
		}

		public void SetStreamSource(int streamNo, VertexBuffer vertices, int offsetInBytes, int stride)
		{
			_device.SetStreamSource(streamNo, vertices, offsetInBytes, stride);
		}

		public VertexDeclaration CreateVertexDeclaration(VertexElement[] vertexDecl)
		{
			return new VertexDeclaration(_device, vertexDecl);
		}

		public VertexDeclaration VertexDeclaration
		{
			get { return _device.VertexDeclaration; }
			set { _device.VertexDeclaration = value; }
		}

		/// <summary>
		/// Returns null for a null or empty array. Otherwise it creates a write-only buffer sized
		/// to the array and fills it once.
		/// </summary>
		public IndexBuffer CreateIndexBuffer(int[] vertexIndices)
		{
			if (vertexIndices != null && vertexIndices.Length != 0)
			{
				// The elements are int, so this is 4 bytes and the 16-bit flag is false. For
				// example, 10 indices take 40 bytes of 32-bit indices.
				int bytesPerIndex = Marshal.SizeOf(vertexIndices[0]);
				var ibo = new IndexBuffer(_device, bytesPerIndex * vertexIndices.Length, Usage.WriteOnly, _pool, bytesPerIndex == 2 /*16 bit integers*/ );
				// Lock with offset 0 and size 0 maps the whole buffer.
				using (var stream = ibo.Lock(0, 0, LockFlags.None))
				{
					stream.WriteRange(vertexIndices);
					ibo.Unlock();
				}
				return ibo;
			}
			return null;
		}

		#region Destruction & Frame management

		/// <summary>
		/// The shader is unbound before it is disposed. Surfaces are released before the device,
		/// and the device before the Direct3D object that created it.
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

		#endregion Destruction & Frame management

		#region State management

		public override bool CanGetNativeD3D9Surface
		{
			get { return true; }
		}

		/// <summary>
		/// Reads the native pointer of render target 0 through a temporary wrapper.
		/// </summary>
		public override IntPtr GetRenderTargetNativePtr()
		{
			using (var surface = _device.GetRenderTarget(0))
			{
				return surface.NativePointer;
			}
		}

		/// <summary>
		/// Only the viewport rectangle is saved as PNG. This matters because the render target may
		/// be larger than the viewport after a grow-only resize.
		/// </summary>
		public void SaveRenderTargetToFile(string path)
		{
			using (var surface = _device.GetRenderTarget(0))
			{
				var viewport = _device.Viewport;
				Surface.ToFile(surface, path, ImageFileFormat.Png, new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height));
			}
		}

		/// <summary>
		/// Reads the matrices back from the fixed-function device, not from the transposed shader
		/// copies.
		/// </summary>
		protected override void GetTransform(TransformType transform, ref Matrix oldValue)
		{
			switch (transform)
			{
				case TransformType.World:
					oldValue = _device.GetTransform(TransformState.World);
					break;
				case TransformType.View:
					oldValue = _device.GetTransform(TransformState.View);
					break;
				case TransformType.Projection:
					oldValue = _device.GetTransform(TransformState.Projection);
					break;
				case TransformType.Texture0:
				case TransformType.Texture1:
				case TransformType.Texture2:
				case TransformType.Texture3:
				case TransformType.Texture4:
				case TransformType.Texture5:
				case TransformType.Texture6:
				case TransformType.Texture7:
					// Relies on both enums numbering the eight texture transforms consecutively.
					// For example, Texture3 gives index 3 and maps to TransformState.Texture0 + 3.
					int index = ((int)transform) - ((int)TransformType.Texture0);
					oldValue = _device.GetTransform(TransformState.Texture0 + index);
					break;
				default:
					throw new ArgumentException(Localizable.StrUnsupportedTransformType);
			}
		}

		/// <summary>
		/// The fixed-function transform gets the matrix unchanged. Shader constants get its
		/// transpose. For view and projection changes, the view direction and view-projection
		/// constants are then recomputed from the cached copies.
		/// </summary>
		protected override void SetTransform(TransformType transform, ref Matrix matrix)
		{

			// Transpose matrix for shader
			Matrix trans = matrix;
			// The transpose makes each matrix column land in one float4 register, which is the
			// layout uploaded for all shader matrices here.
			trans.Transpose();

			Vector4 viewDir;
			switch (transform)
			{
				case TransformType.World:
					_device.SetTransform(TransformState.World, matrix);
					_transWorld = trans;
					_device.SetVertexShaderConstant(_vscoWorldTrans, trans);

					// Inverse Transposed World
					trans = matrix;
					// Uploading the untransposed inverse is the same as uploading the inverse
					// transpose in transposed layout, matching the other matrices.
					trans.Invert();
					_device.SetVertexShaderConstant(_vscoWorldInvTrTrans, trans);
					// A world change does not affect the view direction or view-projection, so the
					// method returns before recomputing them.
					return;

				case TransformType.View:
					_device.SetTransform(TransformState.View, matrix);
					_transView = trans;
					_device.SetVertexShaderConstant(_vscoViewTrans, trans);
					break;

				case TransformType.Projection:
					_device.SetTransform(TransformState.Projection, matrix);
					_transProj = trans;
					_device.SetVertexShaderConstant(_vscoProjTrans, trans);
					break;

				case TransformType.Texture0:
				case TransformType.Texture1:
				case TransformType.Texture2:
				case TransformType.Texture3:
				case TransformType.Texture4:
				case TransformType.Texture5:
				case TransformType.Texture6:
				case TransformType.Texture7:
					int index = ((int)transform) - ((int)TransformType.Texture0);
					_device.SetTransform(TransformState.Texture0 + index, matrix);
					// Each texture matrix takes four registers. For example, Texture2 lands at
					// register 21 + 2*4 = 29.
					_device.SetVertexShaderConstant(_vscoTextureTrans + index * 4, trans);
					return;

				default:
					throw new ArgumentException(Localizable.StrUnsupportedTransformType);
			}

			// Update view direction
			if (_transProj.M44 == 1.0f)
			{
				// An M44 of 1 marks a projection with no perspective divide. Row3 of the
				// transposed view is the third column of the view matrix, which serves as the
				// direction vector.
				viewDir = _transView.Row3;
			}
			else
			{
				// For a perspective projection, the fourth column of the inverted transposed view
				// is the fourth row of the inverse view, which is the eye position in world space.
				trans = _transView;
				trans.Invert();
				viewDir = trans.Column4;
			}
			_device.SetVertexShaderConstant(_vscoViewDir, viewDir.ToArray());

			// View * Proj
			Matrix viewproj = _transProj * _transView;
			// Both operands are transposed, so P^T times V^T equals (V*P)^T, the transposed
			// View*Proj that the shader expects.
			_device.SetVertexShaderConstant(_vscoViewProjTrans, viewproj);
		}

		/// <summary>
		/// Compares each field with the cached _depthStencilState and sets only the render states
		/// that differ. Clockwise and counter-clockwise stencil operations map to separate state
		/// groups.
		/// </summary>
		protected override void SetDepthStencilState(ref DepthStencilConfig newValue)
		{
			if (_depthStencilState.DepthEnable != newValue.DepthEnable)
				_device.SetRenderState(RenderState.ZEnable, newValue.DepthEnable);
			if (_depthStencilState.DepthWriteEnable != newValue.DepthWriteEnable)
				_device.SetRenderState(RenderState.ZWriteEnable, newValue.DepthWriteEnable);
			if (_depthStencilState.DepthFunc != newValue.DepthFunc)
				_device.SetRenderState(RenderState.ZFunc, newValue.DepthFunc);

			if (_depthStencilState.StencilEnable != newValue.StencilEnable)
				_device.SetRenderState(RenderState.StencilEnable, newValue.StencilEnable);
			if (_depthStencilState.StencilReadMask != newValue.StencilReadMask)
				_device.SetRenderState(RenderState.StencilMask, newValue.StencilReadMask);
			if (_depthStencilState.StencilWriteMask != newValue.StencilWriteMask)
				_device.SetRenderState(RenderState.StencilWriteMask, newValue.StencilWriteMask);

			if (_depthStencilState.StencilOpCW.CompareFunc != newValue.StencilOpCW.CompareFunc)
				_device.SetRenderState(RenderState.StencilFunc, newValue.StencilOpCW.CompareFunc);
			if (_depthStencilState.StencilOpCW.DepthFailOp != newValue.StencilOpCW.DepthFailOp)
				_device.SetRenderState(RenderState.StencilZFail, newValue.StencilOpCW.DepthFailOp);
			if (_depthStencilState.StencilOpCW.FailOp != newValue.StencilOpCW.FailOp)
				_device.SetRenderState(RenderState.StencilFail, newValue.StencilOpCW.FailOp);
			if (_depthStencilState.StencilOpCW.PassOp != newValue.StencilOpCW.PassOp)
				_device.SetRenderState(RenderState.StencilPass, newValue.StencilOpCW.PassOp);

			if (_depthStencilState.StencilOpCCW.CompareFunc != newValue.StencilOpCCW.CompareFunc)
				_device.SetRenderState(RenderState.CcwStencilFunc, newValue.StencilOpCCW.CompareFunc);
			if (_depthStencilState.StencilOpCCW.DepthFailOp != newValue.StencilOpCCW.DepthFailOp)
				_device.SetRenderState(RenderState.CcwStencilZFail, newValue.StencilOpCCW.DepthFailOp);
			if (_depthStencilState.StencilOpCCW.FailOp != newValue.StencilOpCCW.FailOp)
				_device.SetRenderState(RenderState.CcwStencilFail, newValue.StencilOpCCW.FailOp);
			if (_depthStencilState.StencilOpCCW.PassOp != newValue.StencilOpCCW.PassOp)
				_device.SetRenderState(RenderState.CcwStencilPass, newValue.StencilOpCCW.PassOp);
		}

		/// <summary>
		/// Reads every depth and stencil field directly from the device. The masks are narrowed to
		/// a byte.
		/// </summary>
		protected override void GetDepthStencilState(ref DepthStencilConfig oldValue)
		{
			oldValue.DepthEnable = _device.GetRenderState<bool>(RenderState.ZEnable);
			oldValue.DepthWriteEnable = _device.GetRenderState<bool>(RenderState.ZWriteEnable);
			oldValue.DepthFunc = _device.GetRenderState<Compare>(RenderState.ZFunc);

			oldValue.StencilEnable = _device.GetRenderState<bool>(RenderState.StencilEnable);
			oldValue.StencilReadMask = (byte)_device.GetRenderState(RenderState.StencilMask);
			oldValue.StencilWriteMask = (byte)_device.GetRenderState(RenderState.StencilWriteMask);

			oldValue.StencilOpCW.CompareFunc = _device.GetRenderState<Compare>(RenderState.StencilFunc);
			oldValue.StencilOpCW.DepthFailOp = _device.GetRenderState<StencilOperation>(RenderState.StencilZFail);
			oldValue.StencilOpCW.FailOp = _device.GetRenderState<StencilOperation>(RenderState.StencilFail);
			oldValue.StencilOpCW.PassOp = _device.GetRenderState<StencilOperation>(RenderState.StencilPass);

			oldValue.StencilOpCCW.CompareFunc = _device.GetRenderState<Compare>(RenderState.CcwStencilFunc);
			oldValue.StencilOpCCW.DepthFailOp = _device.GetRenderState<StencilOperation>(RenderState.CcwStencilZFail);
			oldValue.StencilOpCCW.FailOp = _device.GetRenderState<StencilOperation>(RenderState.CcwStencilFail);
			oldValue.StencilOpCCW.PassOp = _device.GetRenderState<StencilOperation>(RenderState.CcwStencilPass);
		}

		/// <summary>
		/// Normalize normals for lighting.
		/// Used to increase performance by avoiding to process non unit scaled normals.
		/// If set to true, it very slightly affects performance.
		/// </summary>
		public bool NormalizeNormals
		{
			get { return _device.GetRenderState<bool>(RenderState.NormalizeNormals); }
			set { _device.SetRenderState(RenderState.NormalizeNormals, value); }
		}

		protected override FillMode GetFillMode()
		{
			return _device.GetRenderState<FillMode>(RenderState.FillMode);
		}

		protected override void SetFillMode(FillMode newValue)
		{
			_device.SetRenderState<FillMode>(RenderState.FillMode, newValue);
		}

		protected override CullMode GetCullMode()
		{
			return _device.GetRenderState<Cull>(RenderState.CullMode);
		}

		protected override void SetCullMode(CullMode newValue)
		{
			_device.SetRenderState<Cull>(RenderState.CullMode, newValue);
		}

		/// <summary>
		/// Any shade mode other than Flat counts as smooth. Setting true writes Gouraud.
		/// </summary>
		protected override bool GetSmoothShading()
		{
			return _device.GetRenderState<ShadeMode>(RenderState.ShadeMode) != ShadeMode.Flat;
		}

		protected override void SetSmoothShading(bool newValue)
		{
			_device.SetRenderState<ShadeMode>(RenderState.ShadeMode, newValue ? ShadeMode.Gouraud : ShadeMode.Flat);
		}

		/// <summary>
		/// Like the depth-stencil setter, this writes only the fields that differ from the cached
		/// _blendState, alpha factors included.
		/// </summary>
		protected override void SetBlendState(ref BlendingState newValue)
		{
			if (_blendState.Enable != newValue.Enable)
				_device.SetRenderState(RenderState.AlphaBlendEnable, newValue.Enable);
			if (_blendState.SrcBlend != newValue.SrcBlend)
				_device.SetRenderState<Blend>(RenderState.SourceBlend, newValue.SrcBlend);
			if (_blendState.DstBlend != newValue.DstBlend)
				_device.SetRenderState<Blend>(RenderState.DestinationBlend, newValue.DstBlend);
			if (_blendState.BlendOp != newValue.BlendOp)
				_device.SetRenderState<BlendOperation>(RenderState.BlendOperation, newValue.BlendOp);

			if (_blendState.SrcBlendAlpha != newValue.SrcBlendAlpha)
				_device.SetRenderState<Blend>(RenderState.SourceBlendAlpha, newValue.SrcBlendAlpha);
			if (_blendState.DstBlendAlpha != newValue.DstBlendAlpha)
				_device.SetRenderState<Blend>(RenderState.DestinationBlendAlpha, newValue.DstBlendAlpha);
			if (_blendState.BlendOpAlpha != newValue.BlendOpAlpha)
				_device.SetRenderState<BlendOperation>(RenderState.BlendOperationAlpha, newValue.BlendOpAlpha);

			if (_blendState.WriteMask != newValue.WriteMask)
				_device.SetRenderState<ColorWriteEnable>(RenderState.ColorWriteEnable, newValue.WriteMask);
		}

		protected override void GetBlendState(ref BlendingState oldValue)
		{
			oldValue.Enable = _device.GetRenderState<bool>(RenderState.AlphaBlendEnable);
			oldValue.SrcBlend = _device.GetRenderState<Blend>(RenderState.SourceBlend);
			oldValue.DstBlend = _device.GetRenderState<Blend>(RenderState.DestinationBlend);
			oldValue.BlendOp = _device.GetRenderState<BlendOperation>(RenderState.BlendOperation);

			oldValue.SrcBlendAlpha = _device.GetRenderState<Blend>(RenderState.SourceBlendAlpha);
			oldValue.DstBlendAlpha = _device.GetRenderState<Blend>(RenderState.DestinationBlendAlpha);
			oldValue.BlendOpAlpha = _device.GetRenderState<BlendOperation>(RenderState.BlendOperationAlpha);

			oldValue.WriteMask = _device.GetRenderState<ColorWriteEnable>(RenderState.ColorWriteEnable);
		}

		#endregion State management

		#region Lighting

		protected override void GetGlobalAmbient(ref Color4 oldValue)
		{
			// The device stores ambient as a packed BGRA integer, so values read back have 8-bit
			// precision per channel.
			oldValue = (Color4)Color.FromBgra(_device.GetRenderState(RenderState.Ambient));
		}

		protected override void SetGlobalAmbient(ref Color4 newValue)
		{
			_device.SetRenderState(RenderState.Ambient, newValue.ToBgra());
			// The full float colour also goes to pixel register 0. Hit-test mode overwrites this
			// register and later restores it.
			_device.SetPixelShaderConstant(_pscoGlobalAmbientColor, newValue.ToVector4().ToArray());
		}

		protected override bool GetLightingEnable()
		{
			return _device.GetRenderState<bool>(RenderState.Lighting);
		}

		/// <summary>
		/// The cached flag must be updated before UpdateLightEnableFlags, which packs it into the
		/// shader register.
		/// </summary>
		protected override void SetLightingEnable(bool newValue)
		{
			_lightingEnable = newValue;
			_device.SetRenderState(RenderState.Lighting, newValue);
			UpdateLightEnableFlags();
		}

		void UpdateLightEnableFlags()
		{
			// Packs the lighting switch and lights 0, 1 and 2 into x, y, z and w of pixel register
			// 1.
			SetPixelShaderConstantFromValues(_pscoEnabledLights,
					_lightingEnable ? 1.0f : 0.0f,
					_light0Enable ? 1.0f : 0.0f,
					_light1Enable ? 1.0f : 0.0f,
					_light2Enable ? 1.0f : 0.0f);
		}

		public override void SetLight(int index, ref Light light)
		{
			var l = new SharpDX.Direct3D9.Light()
			{
				Type = light.Type,
				Diffuse = (Color4)light.Diffuse,
				Ambient = (Color4)light.Ambient,
				Specular = (Color4)light.Specular,
				Position = light.Position,
				Direction = light.Direction,
				Range = light.Range
			};
			// Every index goes to the fixed-function device, but only lights 0 to 2 also reach the
			// pixel shader. Other indices have no registers.
			_device.SetLight(index, ref l);

			// Set corresponding parameter to constant shader
			if (index >= 0 && index <= 2)
			{
				// Each light takes five registers. For example, light 2 starts at 8 + 2*5 = 18 and
				// ends at 22.
				SetPixelShaderConstantFromLight(_pscoLight0 + index*5, ref light);
			}
		}

		/// <summary>
		/// Writes five consecutive registers: diffuse, specular, ambient, direction with range in
		/// w, and position with w 0. The start index is advanced after each write.
		/// </summary>
		private void SetPixelShaderConstantFromLight(int start, ref Light light)
		{
			// Diffuse + free
			SetPixelShaderConstantFromColor3(start++, ref light.Diffuse);
			// Specular
			SetPixelShaderConstantFromColor3(start++, ref light.Specular);
			// Ambient
			SetPixelShaderConstantFromColor3(start++, ref light.Ambient);
			// Direction + Range 
			SetPixelShaderConstantFromValues(start++, light.Direction.X, light.Direction.Y, light.Direction.Z, light.Range);
			// Position
			SetPixelShaderConstantFromValues(start++, light.Position.X, light.Position.Y, light.Position.Z);
		}

		/// <summary>
		/// Indices beyond 2 only change the device light. The shader flags are still re-uploaded
		/// unchanged.
		/// </summary>
		public override void EnableLight(int index, bool enable)
		{
			_device.EnableLight(index, enable);

			// Update shader constant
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

		private void SetPixelShaderConstantFromColor3(int index, ref Color3 color, float other = 0f)
		{
			SetPixelShaderConstantFromValues(index, color.Red, color.Green, color.Blue, other);
		}

		/// <summary>
		/// Unused components default to 0, so a single-value call uploads (f0, 0, 0, 0).
		/// </summary>
		private void SetPixelShaderConstantFromValues(int index, float f0, float f1 = 0f, float f2 = 0f, float f3 = 0f)
		{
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
		/// Leaves oldValue unchanged, because the material is not read back from the device.
		/// </summary>
		protected override void GetMaterial(ref Material oldValue)
		{
			// cannot retrieve
		}

		/// <summary>
		/// The fixed-function material gets Diffuse with the separate Alpha. The pixel shader gets
		/// the same values in registers 4 to 7, with alpha in diffuse w and power in specular w.
		/// </summary>
		protected override void SetMaterial(ref Material newValue)
		{
			var mat = new SharpDX.Direct3D9.Material
			{
				Ambient = (Color4)newValue.Ambient,
				Diffuse = new Color4(newValue.Diffuse, newValue.Alpha),
				Specular = (Color4)newValue.Specular,
				Emissive = (Color4)newValue.Emissive,
				Power = newValue.Power
			};
			_device.Material = mat;

			int index = _pscoMaterial;
			SetPixelShaderConstantFromColor3(index++, ref newValue.Diffuse, newValue.Alpha);
			SetPixelShaderConstantFromColor3(index++, ref newValue.Specular, newValue.Power);
			SetPixelShaderConstantFromColor3(index++, ref newValue.Ambient);
			SetPixelShaderConstantFromColor3(index++, ref newValue.Emissive);
		}

		#endregion Lighting

		#region Drawing operations

		public override void Clear(ClearFlags flags, Color4 color, float depth, int stensil)
		{
			SharpDX.Direct3D9.ClearFlags d3dFlags = 0;
			if (flags.HasFlag(ClearFlags.RenderTarget))
				d3dFlags |= SharpDX.Direct3D9.ClearFlags.Target;
			if (flags.HasFlag(ClearFlags.Depth))
				d3dFlags |= SharpDX.Direct3D9.ClearFlags.ZBuffer;
			if (flags.HasFlag(ClearFlags.Stensil))
				d3dFlags |= SharpDX.Direct3D9.ClearFlags.Stencil;

			// Only the flags the caller passed are cleared; an empty flag set clears nothing.
			_device.Clear(d3dFlags, new ColorBGRA(color.ToArray()), depth, stensil);
		}

		public IndexBuffer Indices
		{
			get { return _device.Indices; }
			set { _device.Indices = value; }
		}

		public Texture CreateTexture(int width, int height, int levelCount, Usage usage, Format format, Pool pool)
		{
			return new Texture(_device, width, height, levelCount, usage, format, pool);
		}

		internal void UpdateTexture(Texture source, Texture destination)
		{
			_device.UpdateTexture(source, destination);
		}

		/// <summary>
		/// Anything that is not a RenderTexture9, null included, unbinds the stage. This also
		/// clears its enable flag for the shader.
		/// </summary>
		protected override void ApplyTexture(int stage, IRenderTexture texture)
		{
			var textureD3D = texture as RenderTexture9;
			if (textureD3D != null)
			{
				// Bound textures always get wrap addressing on U, V and W, and linear filtering
				// for minification, magnification and mips.
				SetSamplerState(stage, (ColorBGRA)Color.Black, TextureAddress.Wrap, TextureAddress.Wrap, TextureAddress.Wrap, TextureFilter.Linear, TextureFilter.Linear, TextureFilter.Linear);
				SetTextureStageState(stage, TextureStage.TextureTransformFlags, TextureTransform.Count2);
				// sRGB decoding on read is on only when the texture is sRGB and the settings
				// enable sRGB.
				_device.SetSamplerState(stage, SamplerState.SrgbTexture, (texture.IsSRGB && settings.UseSRgb) ? 1 : 0);
				SetTexture(stage, textureD3D.Texture);
			}
			else
				SetTexture(stage, null);
		}

		/// <summary>
		/// Binds the texture and refreshes the matching enable register. For example, stage 5 sets
		/// element 1 of _textureEnableFlags2 and uploads register 3. Stages outside 0-7 change no
		/// flag.
		/// </summary>
		private void SetTexture(int stage, BaseTexture texture)
		{
			_device.SetTexture(stage, texture);

			// Update corresponding flag
			if (stage >= 0 && stage < 4)
			{
				_textureEnableFlags1[stage] = texture == null ? 0.0f : 1.0f;
				_device.SetPixelShaderConstant(_pscoEnabledTextures1, _textureEnableFlags1);
			}
			if (stage >= 4 && stage < 8)
			{
				_textureEnableFlags2[stage - 4] = texture == null ? 0.0f : 1.0f;
				_device.SetPixelShaderConstant(_pscoEnabledTextures2, _textureEnableFlags2);
			}
		}

		public override IRenderTexture GetOrCreateTexture(string key)
		{
			return GetOrCreateTexture9(key);
		}

		/// <summary>
		/// Textures are cached in Resources by key. A new empty RenderTexture9 is created only the
		/// first time a key is seen.
		/// </summary>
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
		/// Creates both hit-test surfaces together if either is missing. They match the current
		/// colour and depth sizes and formats, without multisampling, and are lockable.
		/// </summary>
		public Surface GetHitTestRenderTarget()
		{
			if (_renderTargetHitTest == null || _depthHitTest == null)
			{
				Utilities.Dispose(ref _renderTargetHitTest);
				Utilities.Dispose(ref _depthHitTest);

				using (var renderTarget = _device.GetRenderTarget(0))
				{
					var renderTargetDesc = renderTarget.Description;
					_renderTargetHitTest = Surface.CreateRenderTarget(_device, renderTargetDesc.Width, renderTargetDesc.Height, renderTargetDesc.Format, MultisampleType.None, 0, true);
				}

				using (var depthStensil = _device.DepthStencilSurface)
				{
					var depthstensilDesc = depthStensil.Description;
					_depthHitTest = Surface.CreateDepthStencil(_device, depthstensilDesc.Width, depthstensilDesc.Height, depthstensilDesc.Format, MultisampleType.None, 0, true);
				}
			}
			return _renderTargetHitTest;
		}

		public Surface CreateRenderTarget(int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool lockable)
		{
			return Surface.CreateRenderTarget(_device, width, height, format, multisampleType, multisampleQuality, lockable);
		}

		public void SetSamplerState(int sampler, ColorBGRA borderColor, TextureAddress AddrU, TextureAddress AddrV, TextureAddress AddrW, TextureFilter minFilter, TextureFilter magFilter, TextureFilter mipFilter)
		{
			_device.SetSamplerState(sampler, SamplerState.MinFilter, minFilter);
			_device.SetSamplerState(sampler, SamplerState.MipFilter, mipFilter);
			_device.SetSamplerState(sampler, SamplerState.MagFilter, magFilter);
			_device.SetSamplerState(sampler, SamplerState.AddressU, AddrU);
			_device.SetSamplerState(sampler, SamplerState.AddressV, AddrV);
			_device.SetSamplerState(sampler, SamplerState.AddressW, AddrW);
			_device.SetSamplerState(sampler, SamplerState.BorderColor, borderColor.ToBgra());
		}

		public void SetTextureStageState(int stage, TextureStage textureStage, TextureTransform textureTransform)
		{
			_device.SetTextureStageState(stage, textureStage, textureTransform);
		}

		public TextureTransform GetTextureStageState(int stage, TextureStage textureStage)
		{
			return (TextureTransform)_device.GetTextureStageState(stage, textureStage);
		}

		/// <summary>
		/// Maps the engine's primitive types to Direct3D 9 types. Any other value throws.
		/// </summary>
		private SharpDX.Direct3D9.PrimitiveType ToD3DPrimitiveType(PrimitiveType primitiveType)
		{
			switch (primitiveType)
			{
				case PrimitiveType.PointList:
					return SharpDX.Direct3D9.PrimitiveType.PointList;
				case PrimitiveType.LineList:
					return SharpDX.Direct3D9.PrimitiveType.LineList;
				case PrimitiveType.LineStrip:
					return SharpDX.Direct3D9.PrimitiveType.LineStrip;
				case PrimitiveType.TriangleList:
					return SharpDX.Direct3D9.PrimitiveType.TriangleList;
				case PrimitiveType.TriangleStrip:
					return SharpDX.Direct3D9.PrimitiveType.TriangleStrip;
			}
			throw new ArgumentException(Localizable.StrUnsupportedPrimitiveType);
		}

		public override void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
			_device.DrawPrimitives(ToD3DPrimitiveType(primitiveType), startVertex, primitiveCount);
		}

		public override void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] primitives, string shaderNormal, string shaderHitTest)
		{
			// The vertex layout for T is fetched or registered and made current before the draw,
			// so the data is read with the matching declaration.
			var decl = RenderVertexDeclaration9.GetOrCreateAndRegister<T>(this, shaderNormal, shaderHitTest);
			decl.SetCurrent();
			_device.DrawUserPrimitives(ToD3DPrimitiveType(primitiveType), primitiveCount, primitives);
		}

		public override void DrawIndexedPrimitive(PrimitiveType primitiveType, int baseVertex, int startVertex, int numVertices, int startIndex, int primitiveCount)
		{
			_device.DrawIndexedPrimitive(ToD3DPrimitiveType(primitiveType), baseVertex, startVertex, numVertices, startIndex, primitiveCount);
		}

		/// <summary>
		/// Instance data is read from stream 1. With hardware instancing, one draw covers all
		/// instances. Otherwise, the geometry is drawn once per instance with stream 1 moved to
		/// that instance's element.
		/// </summary>
		public override void DrawIndexedPrimitiveInstanced(PrimitiveType primitiveType, int baseVertex, int startVertex, int numVertices, int startIndex, int primitiveCount, int startInstance, int instanceCount)
		{

			VertexBuffer buffer = null;
			int offset = 0;
			int stride = 0;
			try
			{
				if (SupportsInstancing)
				{
					// Draw with High Performance Hardware instancing
					_device.SetStreamSourceFrequency(0, instanceCount, StreamSource.IndexedData);
					// Stream 0 repeats the indexed geometry instanceCount times, while stream 1
					// advances one element per instance.
					_device.SetStreamSourceFrequency(1, 1, StreamSource.InstanceData);
					if (startInstance != 0)
					{
						// got a start instance offset
						_device.GetStreamSource(1, out buffer, out offset, out stride);
						// Shifts stream 1 to the first instance. For example, a stride of 64 with
						// startInstance 3 starts reading at byte 192.
						_device.SetStreamSource(1, buffer, stride * startInstance, stride);
					}
					_device.DrawIndexedPrimitive(ToD3DPrimitiveType(primitiveType), baseVertex, startVertex, numVertices, startIndex, primitiveCount);
					if (startInstance != 0)
					{
						// restore original stream source
						_device.SetStreamSource(1, buffer, offset, stride);
					}
					// restore shared vertex buffer and instance buffer
					_device.SetStreamSourceFrequency(0, 1, StreamSource.IndexedData);
					// Both streams are reset to frequency 1, so later non-instanced draws read
					// their streams normally.
					_device.SetStreamSourceFrequency(1, 1, StreamSource.IndexedData);
				}
				else
				{
					// Draw with standard instancing
					_device.GetStreamSource(1, out buffer, out offset, out stride);
					for (int instance = 0; instance < instanceCount; instance++)
					{
						// A stride of 0 makes every vertex in the draw read the same instance
						// element. For example, offset 0, stride 64 and startInstance 2 give
						// offsets 128, 192 and so on.
						_device.SetStreamSource(1, buffer, offset + stride * (startInstance + instance), 0);
						_device.DrawIndexedPrimitive(ToD3DPrimitiveType(primitiveType), baseVertex, startVertex, numVertices, startIndex, primitiveCount);
					}
					// The original offset and stride are put back after the loop.
					_device.SetStreamSource(1, buffer, offset, stride);
				}
			}
			finally
			{
				// GetStreamSource hands back a buffer reference, which is released here. When no
				// instance offset was used on the hardware path, the reference stays null.
				Utilities.Dispose(ref buffer);
			}
		}

		/// <summary>
		/// Reads vertex registers 0-11 and pixel registers 0-12, four floats each, using the
		/// register offsets 12 and 13 as loop bounds.
		/// </summary>
		public void DumpShaderRegisters()
		{
			for (int i = 0; i < _vscoViewDir; i++)
			{
				_device.GetVertexShaderFloatConstant(i, 4);
			}
			for (int i = 0; i < _vscoProjTrans; i++)
			{
				_device.GetPixelShaderFloatConstant(i, 4);
			}
		}

		#endregion Drawing operations

		#region Resources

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
			return RenderVertexDeclaration9.GetOrCreateAndRegister<TVertex,TInstance>(this, shaderNormal, shaderHitTest);
		}

		public override IRenderVertexBuffer GetOrCreateVertexBuffer(string key)
		{
			return Resources.GetOrCreateResource(key, () => new RenderVertexBuffer9(this));
		}

		public override IRenderIndexBuffer GetOrCreateIndexBuffer(string key)
		{
			return Resources.GetOrCreateResource(key, () => new RenderIndexBuffer9(this));
		}

		#endregion Resources

		#region HitTest management

		/// <summary>
		/// Switches sRGB conversion on write. Hit-test mode turns it off when sRGB output is
		/// enabled in the settings.
		/// </summary>
		void EnableSRrbRendering(bool enable)
		{
			_device.SetRenderState(RenderState.SrgbWriteEnable, enable);
		}

		public override IDisposable SwitchToHitTestRendering(HitMode mode)
		{
			return new HitTestRenderingHelper(this,mode);
		}

		public override HitTestParams CreateHitTestParams(HitMode mode, Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
		{
			return new HitTestParams9(mode, this, ptWnd, wndAreaRadius, pixelToWorldScale, filter);
		}

		#endregion HitTest management

		public override bool IsPixelCentered => true;

		#region Nested type: HitTestRenderingHelper

		/// <summary>
		/// Scoped hit-test mode. The constructor saves colour target 0, the depth surface and the
		/// viewport, then redirects drawing to the hit-test surfaces. Dispose restores them.
		/// </summary>
		class HitTestRenderingHelper : IDisposable
		{
			RenderDevice9 _device;

			Surface _oldRenderTarget;
			Surface _oldDepthStensil;
			Viewport _oldViewport;

			public HitTestRenderingHelper(RenderDevice9 device, HitMode mode)
			{
				_device = device;
				_oldRenderTarget = _device.GetRenderTarget(0);
				_oldDepthStensil = _device._device.DepthStencilSurface;
				_oldViewport = _device.Viewport;
				// This creates _depthHitTest when needed, so it must run before the depth surface
				// is swapped on the next line.
				var target = _device.GetHitTestRenderTarget();
				_device._device.DepthStencilSurface = _device._depthHitTest;
				_device.SetRenderTarget(0, target);
				// Setting render target 0 resets the Direct3D 9 viewport to the full surface, so
				// the saved viewport is applied again.
				_device.Viewport = _oldViewport;

				_device._hitTestRendering = true;
				if (_device.settings.UseSRgb)
				{
					_device.EnableSRrbRendering(false);
				}
				// Pixel register 0 holds the global ambient. It becomes zero for point hits and
				// (0.5, 0, 0, 1) for other modes while the hit-test surfaces are bound.
				if (mode == HitMode.Point)
				{
					// Disable lightning and texturing
					_device._device.SetPixelShaderConstant(_pscoGlobalAmbientColor, Vector4.Zero.ToArray());
				}
				else
				{
					_device._device.SetPixelShaderConstant(_pscoGlobalAmbientColor, new Color4(0.5f, 0, 0, 1).ToArray());
				}
			}

			/// <summary>
			/// Restores state in reverse order and releases the references taken in the
			/// constructor. Clearing _device makes any second Dispose do nothing.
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

					// Enable lightning and texturing
					_device._device.SetPixelShaderConstant(_pscoGlobalAmbientColor, _device.GlobalAmbient.ToArray());
					// The ambient register has just been restored from GlobalAmbient; sRGB writing
					// is switched back on only if the settings use it.
					if (_device.settings.UseSRgb)
					{
						_device.EnableSRrbRendering(true);
					}

					_device = null;
				}
			}
		}

		#endregion Nested type: HitTestRenderingHelper
	}
}
