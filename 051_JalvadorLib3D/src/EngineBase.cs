/*
 * Drives a RenderDevice through frame rendering and hit testing over a tree of render targets
 * under a root RenderScene. Call order matters: construct, call Initialize once with a device,
 * which creates the root, hooks view-size changes and seeds device defaults, then call RenderFrame
 * each frame; RenderFrame calls InitializePerFrame to push camera transforms and default states
 * before walking the tree. Hit tests render the tree in a special device mode, then search that
 * output or the tree. Shutdown and Dispose release the root and camera but not the device, and
 * camera and fill mode round-trip through XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Lib3D.Render;
using SharpDX;
using System.Xml.Linq;

namespace Jalvador.Lib3D
{
	///base class for 3D engine
	public class EngineBase : NotifyPropertyChangedBase, I3DEngine
	{
		/// <summary>
		/// Element name that ToXml writes and FromXml requires before reading anything.
		/// </summary>
		public const string _keyEngine3D = "Engine3D";

		/// <summary>
		/// Serves both as the XML attribute name and as the property name passed to
		/// NotifyPropertyChanged.
		/// </summary>
		const string _keyFillMode = "FillMode";
		RenderDevice _device;
		Extents3D _extents = new Extents3D();
		Camera _camera;
		/// <summary>
		/// One instance is reused for every frame; it carries the device, the camera and the fill
		/// and cull modes that the FillMode and CullMode properties read and write.
		/// </summary>
		FrameRenderParameters _frameParams;
		/// <summary>
		/// Frames still to skip before the next real render; it starts at zero, so the first
		/// RenderFrame call renders.
		/// </summary>
		int _skipFrameCount;
		RenderScene _root;

		#region nodes & visualization
		/// <summary>
		/// Filled from the device's stock states in Initialize and pushed to the device again in
		/// every InitializePerFrame, so a caller who replaces these fields changes what each later
		/// frame uses.
		/// </summary>
		public RenderDevice.DepthStencilConfig DefaultDepthStencilState;
		public RenderDevice.BlendingState DefaultBlendState;
		public Material DefaultMaterial = new Material {
			Ambient = new SharpDX.Color3(0.3f, 0.3f, 0.3f),
			Diffuse = new SharpDX.Color3(0.8f, 0.8f, 0.8f),
			Emissive = new SharpDX.Color3(0.0f, 0.0f, 0.0f),
			Specular = new SharpDX.Color3(1.0f, 1.0f, 1.0f),
			Alpha = 1.0f,
			Power = 96.0f };

		public delegate void PreRenderDelegate(EngineBase engine);
		public PreRenderDelegate PreRender;
		#endregion

		#region public

		public RenderDevice Device
		{
			get{ return _device; }
		}

		public Extents3D Extends
		{
			get{ return _extents; }
		}

		/// <summary>
		/// Extents start as a single point at the origin, and the camera gets a 1x1 view until the
		/// device reports its real size.
		/// </summary>
		public EngineBase()
		{
			_extents.Update(0.0f, 0.0f, 0.0f);
			
			_camera = new Camera(this);
			_camera.ViewSize = new Size2(1, 1);

			//cache some common parameters
			_frameParams = new FrameRenderParameters();
			_frameParams.CameraParameters = _camera;
			_frameParams.FillMode = RenderDevice.FillMode.Solid;
			_frameParams.CullMode = RenderDevice.CullMode.None;
		}

		public RenderDevice.FillMode FillMode
		{
			get{ return _frameParams.FillMode; }
			set
			{
				// Returning early on an equal value keeps listeners from seeing a change
				// notification when nothing changed.
				if(_frameParams.FillMode == value)
					return;
				
				_frameParams.FillMode = value;
				NotifyPropertyChanged(_keyFillMode);
			}
		}

		public RenderDevice.CullMode CullMode
		{
			get { return _frameParams.CullMode; }
			set
			{
				if(_frameParams.CullMode == value)
					return;
				
				_frameParams.CullMode = value;
				NotifyPropertyChanged("CullMode");
			}
		}

		public virtual void Initialize(RenderDevice device)
		{
			if(device == null)
				throw new ArgumentNullException("device");

			// A second call throws; Shutdown leaves _device set, so this also happens after
			// Shutdown.
			if(_device != null)
				throw new System.ApplicationException(Properties.Localizable.StrEngineAlreadyInitialized);

			_device = device;
			_frameParams.Device = device;
			
			//set current states
			_root = new RenderScene(device);

			// Removing before adding keeps the handler from being attached twice.
			_device.ViewSizeChanged -= OnDeviceViewSizeChanged;
			_device.ViewSizeChanged += OnDeviceViewSizeChanged;
			
			//sync to renderer state
			_device.DefaultDepthStencilState = DefaultDepthStencilState = _device.StockDepthAndWriteEnable;
			_device.DefaultLightingEnable = true;
			_device.DefaultMaterial = DefaultMaterial;
			_device.DefaultBlendState = DefaultBlendState = _device.StockBlendDisable;
			_device.DefaultWorldTransform = SharpDX.Matrix.Identity;
		}

		/// <summary>
		/// Detaches from the device and disposes the root tree; the device itself stays with the
		/// caller.
		/// </summary>
		public virtual void Shutdown()
		{
			if(_device != null)
			{
				_device.ViewSizeChanged -= OnDeviceViewSizeChanged;
			}

			if(_root != null)
			{
				_root.Dispose();
				_root = null;
			}
		}

		/// <summary>
		/// Render scene per frame begin here
		/// </summary>
		public virtual void InitializePerFrame()
		{
			// PreRender runs before the camera update, so changes it makes to the camera show in
			// this frame's transforms.
			if(PreRender != null)
				PreRender(this);

			var device = _device;
			// The camera is updated before its Viewport and Projection are read, so size or camera
			// changes made since the last frame are reflected.
			_camera.Update();
			device.DefaultViewTransform = _camera.Viewport;
			device.DefaultProjectionTransform = _camera.Projection;

			//default states
			device.DefaultMaterial = DefaultMaterial;

			device.DefaultDepthStencilState = DefaultDepthStencilState;
			device.DefaultBlendState = DefaultBlendState;

			device.DefaultFill = _frameParams.FillMode;
			//controlled by per object cull mode
			device.DefaultCull = _frameParams.CullMode; 

			device.DefaultLightingEnable = true;
			device.DefaultSmoothShading = true;
		}

		/// <summary>
		/// Render frame per frame begin here
		/// </summary>
		public virtual void RenderFrame()
		{
			//skip frame
			if( (--_skipFrameCount) >= 0 )
				return;
			// Example: with FrameSkipCount 2 the counter is set to 2 after a render, the next two
			// calls decrement it to 1 and 0 and return, and the third reaches -1 and renders, so
			// one call in three draws. Negative settings clamp to 0, which renders every call.
			_skipFrameCount = Math.Max(_device.settings.FrameSkipCount, 0);


			var context = _frameParams;
			// Copied into the shared parameters at each rendered frame, so changes to these
			// properties take effect at the next frame that is not skipped.
			context.ParamOverride = OverrideRenderParametersCallback;
			context.VisibilityMask = _visibilityMask;

			//initialize per frame common variables
			InitializePerFrame();

			var device = _device;
			try
			{
				// States are reset to the defaults just pushed by InitializePerFrame before the
				// scene begins.
				device.RestoreStates(DeviceState.All);

				device.BeginScene();
				device.Clear(RenderDevice.ClearFlags.RenderTarget | RenderDevice.ClearFlags.Depth, SharpDX.Color.Transparent, 1.0f, 0);

				OnRenderRootNode(_frameParams);
			}
			finally
			{
				// EndScene sits in finally so the scene is closed even when the node walk throws;
				// in that case FrameRendered is not raised.
				device.EndScene();
			}

			// Raised only for frames that were actually drawn, after EndScene.
			if(FrameRendered != null)
				FrameRendered(this, _frameParams);
		}

		public virtual void OnRenderRootNode(IFrameParameters fp)
		{
			Matrix parentTransform = Matrix.Identity;
			// The walk starts at the root with the identity matrix as parent transform.
			RenderTarget.Render_NodeWalker(_root, _frameParams, ref parentTransform, DeviceState.None);
		}

		/// <summary>
		/// Event routed by render (called by Render function)
		/// </summary>
		public event FrameRenderedDelegate FrameRendered;
		public delegate void FrameRenderedDelegate(EngineBase engine, IFrameParameters parms);

		public virtual Camera Camera
		{
			get {  return _camera; }
		}

		#endregion

		#region support

		//device
		void OnDeviceViewSizeChanged(object sender, RenderDevice.ViewSizeChangedArgs a)
		{
			_camera.ViewSize = new Size2(a.Width, a.Height);
		}

		public virtual void SetRenderVolume(Extents3D extents)
		{
			_extents.Reset();
			_extents.Update(extents);

			// The volume is enlarged by 40% and any zero axis takes the larger of the other two.
			// Example: extents 10 x 0 x 4 give 14 x 0 x 5.6, then Y becomes 14, so a flat scene
			// still gets depth. If all three axes are zero, the volume stays zero.
			Vector3 volume = _extents.Volume * 1.4f;
			if(volume.X == 0.0f)
				volume.X = Math.Max(volume.Y, volume.Z);
			if(volume.Y == 0.0f)
				volume.Y = Math.Max(volume.X, volume.Z);
			if(volume.Z == 0.0f)
				volume.Z = Math.Max(volume.Y, volume.X);

			_camera.SceneCenter = _extents.Center;
			_camera.SceneVolume = volume;
		}

		/// <summary>
		/// Release render resources but not device
		/// </summary>
		public void Dispose()
		{
			// Shutdown runs first, then the camera is disposed.
			Shutdown();

			if(_camera != null)
			{
				_camera.Dispose();
				_camera = null;
			}
		}
		#endregion

		#region Hit Test

		/// <summary>
		/// Perform hit test rendering
		/// </summary>
		public HitTestParams RenderForHitTest(HitMode mode, float wndX, float wndY, int wndAreaRadius, TraverseContentDelegate filter)
		{
			var device = _device;
			// The pixel-to-world scale lets the walkers turn the pixel radius into world units.
			var htp = device.CreateHitTestParams(
				mode, new Vector2(wndX, wndY), 
				wndAreaRadius, _camera.PixelToWorldScale, filter);

			// Normal rendering is restored when the using block ends.
			using (var restore = device.SwitchToHitTestRendering(mode))
			{
				device.BeginScene();
				_camera.Update(); //windows size or camera change reflected here

				device.DefaultViewTransform = _camera.Viewport;
				device.DefaultProjectionTransform = _camera.Projection;

				//default states
				device.DefaultDepthStencilState = device.StockDepthAndWriteEnable;
				// Stock depth and blend states, with lighting and smooth shading off, are used
				// instead of the engine's Default fields, so the hit-test output does not depend
				// on states a caller chose.
				device.DefaultBlendState = device.StockBlendDisable;
				device.DefaultLightingEnable = false; 
				device.DefaultSmoothShading = false;

				device.RestoreStates(DeviceState.All);
				// Clearing to HitTestParams.InvalidColor lets pixels that no object covered be
				// told apart from hits.
				device.Clear(RenderDevice.ClearFlags.RenderTarget | RenderDevice.ClearFlags.Depth, HitTestParams.InvalidColor, 1.0f, 0);

				var parentTransform = Matrix.Identity;
				
				RenderTarget.RenderForHitTest_NodeWalker(_root, htp, _visibilityMask, _frameParams.Device, ref parentTransform);

				device.EndScene();
			}

			// Called after the scene has ended and normal rendering is restored.
			htp.InitMap();
			return htp;
		}

		public HitResult HitTest(HitMode mode, float wndX, float wndY, int wndAreaRadius, TraverseContentDelegate filter)
		{
			// Returns null without rendering when the tree is empty, and further down also when
			// nothing is hit.
			if(_root.HasChildren == false)
				return null;

			var htp = RenderForHitTest(mode, wndX, wndY, wndAreaRadius, filter);
			var hr = new HitResult();
			// The result is given the squared radius; for example, radius 3 gives 9.
			hr.Initialize(wndAreaRadius * wndAreaRadius);

			//iterate over hit database and find matching target
			if(mode == HitMode.Object)
			{
			// Object mode reads the hit from the rendered output; the parent is looked up in the
			// tree only when it was not already set.
			hr.Object = htp.GetObject();
			if(hr.Object != null && hr.Parent == null)
				hr.Parent = RenderTarget.FindParent(hr.Object, _root);
			}
			else
			{
				// Other modes walk the tree with the camera's combined matrix.
				var combined = _camera.Combined;
				RenderTarget.HitTest_NodeWalker(_root, htp, _visibilityMask, ref combined, hr);
			}

			if(hr.Succeeded == false)
				return null;

			return hr;
		}

		/// <summary>
		/// Example: (10, 20, 30, 40) makes a window rectangle from (10, 20) to (40, 60); the walker
		/// adds to the result the extents of visible nodes that fall within it.
		/// </summary>
		public Extents3D GetHitExtents(float wndX, float wndY, float wndW, float wndH)
		{
			Extents3D extents = new Extents3D();
			Extents2D windowArea = new Extents2D();
			windowArea.Update(wndX, wndY);
			windowArea.Update(wndX + wndW, wndY + wndH);

			var combined = _camera.Combined;
			var viewport = _device.Viewport;
			RenderTarget.UpdateHitExtents_NodeWalker(_root, windowArea, ref viewport, ref combined, _visibilityMask, extents);

			return extents;
		}

		#endregion

		#region Custom Properties

		OverrideRenderParametersDelegate _overrideRenderParametersCallback;
		public OverrideRenderParametersDelegate OverrideRenderParametersCallback
		{
			get{ return _overrideRenderParametersCallback; }
			set
			{
				// The change event fires only when a different delegate is assigned.
				if(_overrideRenderParametersCallback != value)
				{
					_overrideRenderParametersCallback = value;
					
					FireOverrideRenderParametersCallbackChanged();
				}
			}
		}
		void FireOverrideRenderParametersCallbackChanged()
		{
			if (OverrideRenderParametersCallbackChanged != null)
				OverrideRenderParametersCallbackChanged(this, EventArgs.Empty);
		}
		public event EventHandler OverrideRenderParametersCallbackChanged;

		// Visibility
		long _visibilityMask; //enable everything if this is zero
		/// <summary>
		/// RenderFrame copies the mask into the frame parameters, and the hit-test methods pass it
		/// directly to the walkers.
		/// </summary>
		public long VisibilityMask{ 
			get { return _visibilityMask; }
			set { _visibilityMask = value; }
		}
		#endregion

		#region Scene Nodes

		public IRenderTarget FindParent(IRenderTarget child)
		{
			return RenderTarget.FindParent(child, _root);
		}

		public Stack<IRenderTarget> FindPath(IRenderTarget node)
		{
			return RenderTarget.FindPath(node, _root);
		}

		public IRenderTarget FindVisual(ISpatialObject dataOrigin)
		{
			return RenderTarget.FindVisual(_root, dataOrigin);
		}

		public IRenderTarget Root
		{
			get { return _root; }
		}

		public delegate Boolean TraverseNodeDelegate<T>(IRenderTarget owner, T child);
		/// <summary>
		/// Visits descendants depth-first with each parent before its children, but not the root
		/// itself. The callback sees only children of type T, yet recursion continues into every
		/// child. A false return anywhere stops the whole walk and is passed up. A null root gives
		/// true.
		/// </summary>
		public static bool TraverseNode<T>(IRenderTarget root, TraverseNodeDelegate<T> traverse) where T: class, IRenderTarget
		{
			if(root == null)
				return true;

			if(root.HasChildren)
			{
				foreach(var c in root.Children)
				{
					if((c is T) && traverse(root, (T)c) == false)
						return false;

					if (TraverseNode<T>(c, traverse) == false)
						return false;
				}
			}

			return true;
		}

		public void TraverseModifyCustomState(Int64 toAdd, Int64 toRemove)
		{
			// Add is applied before remove, so a bit in both ends up cleared. Example: add 6 and
			// remove 2 leaves bit 4 set and bit 2 clear on every node below the root.
			TraverseNode<IRenderTarget>(this.Root, (o, c) =>
			{
				if (toAdd != 0)
					c.CustomState |= toAdd;

				if (toRemove != 0)
					c.CustomState &= ~toRemove;
				return true;
			});
		}
		#endregion

		/// <summary>
		/// Frame render parameters
		/// </summary>
		class FrameRenderParameters : IFrameParameters
		{
			public RenderDevice Device {get; set;}
			public ICameraParameters CameraParameters {get;set;}

			// these ones are overriden if ParamOverride is not null
			public RenderDevice.FillMode FillMode{ get; set; }
			public RenderDevice.CullMode CullMode{ get; set; }

			/// <summary>
			/// Both are overwritten at each rendered frame from the engine's properties.
			/// </summary>
			public OverrideRenderParametersDelegate ParamOverride {get; set;} 
			public Int64 VisibilityMask { get; set; }
		}

		#region serialization

		public void FromXml(XElement xeElement)
		{
			// A null element or one with another name leaves all settings unchanged.
			if(xeElement == null || xeElement.Name != _keyEngine3D)
				return;

			FromXmlCore(xeElement);
		}

		protected virtual void FromXmlCore(XElement xeElement)
		{
			var cameraElement = xeElement.Element("Camera3D");
			// Element returns null when there is no Camera3D child, and that null is passed on to
			// the camera.
			_camera.FromXml(cameraElement);

			// Assigned through the property so listeners are notified; a missing attribute gives
			// Solid. CullMode is neither read here nor written by ToXml.
			this.FillMode = xeElement.GetAttributeValueOrDefault<Render.RenderDevice.FillMode>(_keyFillMode, Render.RenderDevice.FillMode.Solid);
		}

		public virtual XElement ToXml()
		{
			// Writes the camera's element as a child and the fill mode as an attribute, which is
			// the layout FromXmlCore reads.
			return new XElement(_keyEngine3D,
				_camera.ToXml(),
				new XAttribute(_keyFillMode, this.FillMode));
		}
		#endregion
	}
}
