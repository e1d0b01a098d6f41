/*
 * Manages a camera, one reused set of frame parameters and a render tree, and redraws only when
 * something has changed. Initialize must be called once with a device before any rendering. It
 * builds the render root, adds the scene's render target under it, feeds device view-size changes
 * to the camera and sets the device defaults. RenderFrame compares the write counters of the
 * engine, camera and scene with the values stored at the last drawn frame, applies the frame-skip
 * count, then sets per-frame device state and walks the tree from the root. Hit tests render the
 * same tree in a separate mode into a map and then query it. The camera and fill mode are saved to
 * XML and read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

using SharpDX;

using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.BaseLib;
using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    public class EngineBase : NotifyPropertyChangedBase, I3DEngine, IModifiable, System.IDisposable
    {
        /// <summary>
        /// One instance is created with the engine and reused for every frame. The
        /// FillMode/CullMode properties and RenderFrame update it in place, and it is passed to the
        /// node walker and to FrameRendered handlers.
        /// </summary>
        private class FrameRenderParameters : IFrameParameters
        {
	      	public RenderDevice	Device { get; set; }
	        public ICameraParameters CameraParameters { get; set; }

	        public RenderDevice.FillMode FillMode { get; set; }
	        public RenderDevice.CullMode CullMode { get; set; }
	        public OverrideRenderParametersDelegate ParamOverride { get; set; }
	        public long VisibilityMask { get; set; }
        }

        #region private fields
        RenderDevice _device;
        public RenderDevice Device { get { return _device; } }

        Extents3D _extents = new Extents3D();

        Camera _camera;
        FrameRenderParameters _frameParams;

        /// <summary>
        /// Number of frames still to skip before drawing again. RenderFrame decrements it only on
        /// calls where NeedToRender is true.
        /// </summary>
        int _skipFrameCount;

        /// <summary>
        /// Starts at -1 while _writeId starts at 0, so the first NeedToRender check always reports
        /// a change.
        /// </summary>
        int _lastWriteId = -1;
        int _lastCameraWriteId;
        int _writeId;

        /// <summary>
        /// Null means no scene was attached when the last frame was recorded. The nullable
        /// comparison in NeedToRender then treats adding or removing a scene as a change.
        /// </summary>
        int?		_lastSceneWriteId = null;
        #endregion private fields

        #region public ReadOnly Properties
        public Extents3D Extends { get { return _extents; } }
        #endregion

        public EngineBase()
        {
            _extents.Update(0f, 0f, 0f);

            _camera = new Camera(this);
            // Set one below the camera's current count so the camera also counts as changed before
            // the first frame.
            _lastCameraWriteId = _camera.WriteId - 1;

            // Placeholder size of 1x1 until the device raises ViewSizeChanged.
            _camera.ViewSize = new Size2(1, 1);

            _frameParams = new FrameRenderParameters() { CameraParameters = _camera, FillMode = RenderDevice.FillMode.Solid, CullMode = RenderDevice.CullMode.None };
        }


        #region IModifiable implementation        
        /// <summary>
        /// monotonously increasing count of modifications
        /// </summary>
        public int ModificationCount
        {
            get { return _writeId; }
        }
        
        /// <summary>
        /// Every engine setting that affects output calls this, so NeedToRender returns true on the
        /// next RenderFrame.
        /// </summary>
        public void SetModified()
        {
            _writeId++;
        }
        #endregion IModifiable implementation 
        
        #region Render related properties
        public RenderDevice.DepthStencilConfig DefaultDepthStencilState;
        public RenderDevice.BlendingState DefaultBlendState;

        /// <summary>
        /// Copied to the device in Initialize and again in every InitializePerFrame, so a replaced
        /// material reaches the device on the next drawn frame.
        /// </summary>
        public Material DefaultMaterial = new Material() { Ambient = new Color3(0.3f, 0.3f, 0.3f), Diffuse = new Color3(0.8f, 0.8f, 0.8f), Emissive = new Color3(0f, 0f, 0f), Specular = new Color3(1f, 1f, 1f), Alpha = 1f, Power = 96f };

        public RenderDevice.FillMode FillMode
        {
            get { return _frameParams.FillMode; }
            set
            {
                // Only a real change bumps the counter and raises the notification. Assigning the
                // current mode again causes no redraw.
                if (_frameParams.FillMode != value)
                {
                    _frameParams.FillMode = value;
                    SetModified();

                    NotifyPropertyChanged(_keyFillMode);
                }
            }
        }

        public RenderDevice.CullMode CullMode
        {
            get { return _frameParams.CullMode; }
            set
            {
                if (_frameParams.CullMode != value)
                {
                    _frameParams.CullMode = value;
                    SetModified();

                    NotifyPropertyChanged("CullMode");
                }
            }
        }
        #endregion Render related properties
         
        /// <summary>
        /// Throws if device is null, or if the engine already holds a device, which includes after
        /// Shutdown because _device is kept. A scene assigned before this call gets its render
        /// target here, since the Scene setter only creates one once the root exists.
        /// </summary>
        public virtual void Initialize(RenderDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            if (_device != null)
                throw new System.ApplicationException(Lib3D.Properties.Localizable.StrEngineAlreadyInitialized);

            _device = device;
            _frameParams.Device = device;

            _renderRoot = new RenderRoot(this);


            if (_scene != null)
            {
                _renderScene = _scene.CreateRenderTarget(this);
                _renderRoot.AddChild(_renderScene);
            }
            
            
            // Removing the handler before adding it keeps it from being attached twice.
            _device.ViewSizeChanged -= this.OnDeviceViewSizeChanged;
            _device.ViewSizeChanged += this.OnDeviceViewSizeChanged;

            // The stock states are stored both on the device and in the engine fields, because
            // InitializePerFrame copies the fields back to the device on every frame.
            _device.DefaultDepthStencilState = DefaultDepthStencilState = _device.StockDepthAndWriteEnable;
            _device.DefaultLightingEnable = true;

            _device.DefaultMaterial = DefaultMaterial;
            

            _device.DefaultBlendState = DefaultBlendState = _device.StockBlendDisable;
            _device.DefaultWorldTransform = Matrix.Identity;
        }

        /// <summary>
        /// The scene target is disposed before the root. Both fields are nulled, so a second call
        /// only unhooks the device handler again.
        /// </summary>
        public virtual void Shutdown()
        {
            if (_device != null)
            {
                _device.ViewSizeChanged -= this.OnDeviceViewSizeChanged;
            }

            if (_renderScene != null)
            {
                _renderScene.Dispose();
                _renderScene = null;
            }

            if (_renderRoot != null)
            {
                _renderRoot.Dispose();
                _renderRoot = null;
            }
        }

        /// <summary>
        /// PreRender runs before the write counters are recorded. Any change it makes to the camera
        /// or the settings is therefore treated as drawn in this frame and does not force another
        /// one.
        /// </summary>
        public virtual void InitializePerFrame()
        {
            PreRenderDelegate preRender = this.PreRender;
            if (preRender != null)
                preRender(this);

            RenderDevice	device = _device;

            _camera.Update();

            _lastCameraWriteId = _camera.WriteId;

            _lastWriteId = _writeId;
            // The cast to int? gives both branches of the conditional the same nullable type.
            _lastSceneWriteId = _scene == null ? null : _scene.ModificationCount as int?;

            device.DefaultViewTransform = _camera.Viewport;
            device.DefaultProjectionTransform = _camera.Projection;

            device.DefaultMaterial = DefaultMaterial; //material that will be used if primitive has none
            device.DefaultDepthStencilState = DefaultDepthStencilState;
            device.DefaultBlendState = DefaultBlendState;
            device.DefaultFill = _frameParams.FillMode;
            device.DefaultCull	= _frameParams.CullMode;

            device.DefaultLightingEnable = true;
            device.DefaultSmoothShading = true;
            device.TextureTransform = RenderMaterial.s_matFlipY;
        }
        
        public virtual bool NeedToRender
        {
            get
            {
                // The comparison uses nullable semantics: null equals null, and null differs from
                // any count. A frame is needed when any one of the three counters has moved.
                if (_lastWriteId == _writeId && _lastCameraWriteId == _camera.WriteId && _lastSceneWriteId == (_scene == null ? null : _scene.ModificationCount as int?) )     
                    return false;

                return true;
            }
        }

        public virtual bool RenderFrame()
        {
            // The override callback and visibility mask are copied on every call, even when
            // nothing is drawn.
            _frameParams.ParamOverride = OverrideRenderParametersCallback;
            
            _frameParams.VisibilityMask = _visibilityMask;

            bool toRender = NeedToRender;
            if (!toRender)
                return false;

            // Example with FrameSkipCount 2: after a draw the counter is 2, the next two changed
            // calls take it to 1 and 0 and skip, and the third takes it to -1 and draws. On the
            // very first call the counter is 0, goes to -1, and the frame draws.
            if (--_skipFrameCount >= 0)
                return false;

            // A negative setting is treated as 0, meaning no frames are skipped.
            _skipFrameCount = Math.Max(_device.settings.FrameSkipCount, 0);

            InitializePerFrame();


            RenderDevice device = _device;
            // The finally block keeps BeginScene and EndScene paired even if the tree walk throws.
            // FrameRendered is then not raised.
            try
            {
                device.RestoreStates(DeviceState.All);
                device.BeginScene();
                device.Clear(RenderDevice.ClearFlags.RenderTarget | RenderDevice.ClearFlags.Depth, Color.Transparent, 1.0f, 0);

                OnRenderRootNode(_frameParams);
            }
            finally
            {
                device.EndScene();
            }

            FrameRenderedDelegate frameRendered = this.FrameRendered;
            if (frameRendered != null)
                frameRendered(this, _frameParams);

            return true;
        }

        /// <summary>
        /// Walks the tree from the root with an identity world matrix and no inherited device
        /// state.
        /// </summary>
        public virtual void OnRenderRootNode(IFrameParameters fp)
        {
            Matrix identity = Matrix.Identity;
            RenderTarget.Render_NodeWalker(_renderRoot, _frameParams, ref identity, DeviceState.None);
        }
        
        public delegate void FrameRenderedDelegate(EngineBase engine, IFrameParameters parms);
        public event FrameRenderedDelegate FrameRendered;

        public delegate void PreRenderDelegate(EngineBase engine);
        public PreRenderDelegate PreRender;

        public virtual Camera Camera { get { return _camera; } }

        void  OnDeviceViewSizeChanged(object sender, RenderDevice.ViewSizeChangedArgs a)
        { 
            _camera.ViewSize = new Size2(a.Width, a.Height);
        }

        /// <summary>
        /// Replaces the stored extents with the given ones and scales their volume for the camera.
        /// Any zero axis is then filled from the larger of the other two. Example: a volume of
        /// 10x4x0 with scale 1.5 becomes 15x6x0, and Z becomes max(6, 15) = 15. An all-zero volume
        /// stays zero.
        /// </summary>
        public virtual void SetRenderVolume(Extents3D extents, float cameraUpScale)
        {
            _extents.Reset();
            _extents.Update(extents);

          	Vector3 volume = _extents.Volume * cameraUpScale; //ensure non-degenerate volume for a camera
            if (volume.X == 0)  
                volume.X = Math.Max( volume.Y, volume.Z );
            
            if (volume.Y == 0)  
                volume.Y = Math.Max(volume.X, volume.Z);
            
            if (volume.Z == 0)  
                volume.Z = Math.Max(volume.Y, volume.X);
          
            _camera.SceneCenter = _extents.Center;
            _camera.SceneVolume = volume; 
        }


        /// <summary>
        /// Shuts down the render tree and disposes the camera. The device itself is not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            Shutdown();
            
            if (_camera != null)
            {
                _camera.Dispose();
                _camera = null;
            }
        }
        
        //---

        public HitTestParams	RenderForHitTest(HitMode mode, float wndX, float wndY, int wndAreaRadius, TraverseContentDelegate filter)
        {
            // Renders the tree with lighting, smooth shading and blending off. The target is
            // cleared to HitTestParams.InvalidColor, so pixels that no object covers can be told
            // apart. After the scene ends, InitMap prepares the result for lookup.
            RenderDevice		device = _device;

            HitTestParams		hitParams = _device.CreateHitTestParams(mode, new Vector2(wndX, wndY), wndAreaRadius, _camera.PixelToWorldScale, filter);

            using (var state = device.SwitchToHitTestRendering(mode))
            {
                device.BeginScene();

                // Updates the camera here because a hit test can run without a frame having been
                // drawn since the last camera change.
                _camera.Update();

                device.DefaultViewTransform = _camera.Viewport;
                device.DefaultProjectionTransform = _camera.Projection;

                device.DefaultDepthStencilState = device.StockDepthAndWriteEnable;
                device.DefaultBlendState = device.StockBlendDisable;
                device.DefaultLightingEnable = false;
                device.DefaultSmoothShading = false;

               
                device.RestoreStates(DeviceState.All);
                device.Clear(RenderDevice.ClearFlags.RenderTarget | RenderDevice.ClearFlags.Depth, HitTestParams.InvalidColor, 1.0f, 0);

                Matrix world = Matrix.Identity;
                RenderTarget.RenderForHitTest_NodeWalker(_renderRoot, hitParams, _visibilityMask, _frameParams.Device, ref world);
         
                device.EndScene();
            }
            
            
            hitParams.InitMap();

            return hitParams;
        }

        public HitResult	HitTest(HitMode mode, float wndX, float wndY, int wndAreaRadius, TraverseContentDelegate filter = null)
        {
        	// An empty tree returns null without any hit-test rendering.
        	if (!_renderRoot.HasChildren)
        	    return null;
        
            try
            {
                HitTestParams	hitParams = RenderForHitTest(mode, wndX, wndY, wndAreaRadius, filter);

                HitResult	tmpResult = new HitResult();
	
                // The result is initialized with the squared radius. For example, wndAreaRadius 3
                // gives 9f.
                tmpResult.Initialize((float)(wndAreaRadius * wndAreaRadius));
                
                // Object mode reads the object straight from the hit map. Every other mode walks
                // the tree with the camera's combined view-projection matrix.
                if (mode == HitMode.Object)
                {
                    tmpResult.Object = hitParams.GetObject();
                    // The parent is looked up by searching from the root only when the map did not
                    // already supply one.
                    if (tmpResult.Object != null && tmpResult.Parent == null)
                        tmpResult.Parent = RenderTarget.FindParent(tmpResult.Object, _renderRoot);
                }
                else
                {
                    Matrix combinedViewProjection = _camera.Combined;

                    RenderTarget.HitTest_NodeWalker(_renderRoot, hitParams, _visibilityMask, ref combinedViewProjection, tmpResult);
                }
	
	            return tmpResult.Succeeded ? tmpResult : null;
        	}
        	catch (SharpDX.SharpDXException e)
        	{
                SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, e.Message, e);
        	    return null;
        	}
        }
        
        /// <summary>
        /// Builds a window rectangle from a corner and a size. For example, (10, 20) with size 5x5
        /// spans 10..15 by 20..25. The walker then adds to the returned extents from the nodes in
        /// that rectangle, using the current viewport and visibility mask.
        /// </summary>
        public Extents3D GetHitExtents(float wndX, float wndY, float wndW, float wndH)
        {
            Extents3D   extends = new Extents3D();

            Extents2D   rect = new Extents2D();
            rect.Update(wndX, wndY);
            rect.Update(wndX + wndW, wndY + wndH);
            
            Matrix combinedViewProjection = _camera.Combined;
            Viewport viewport = _device.Viewport;

            RenderTarget.UpdateHitExtents_NodeWalker(_renderRoot, rect, ref viewport, ref combinedViewProjection, _visibilityMask, extends);

            return  extends;
        }  
        
        /// <summary>
        /// A changed callback marks the engine modified and raises
        /// OverrideRenderParametersCallbackChanged. RenderFrame copies it into the frame parameters
        /// on each call.
        /// </summary>
        OverrideRenderParametersDelegate _overrideRenderParametersCallback;
        public OverrideRenderParametersDelegate OverrideRenderParametersCallback
        {
            get { return _overrideRenderParametersCallback; }
            set
            {
                if (_overrideRenderParametersCallback != value)
                {
                    _overrideRenderParametersCallback = value;
                    SetModified();
                    
                    this.FireOverrideRenderParametersCallbackChanged();
                }
            }
        }
        
        void FireOverrideRenderParametersCallbackChanged()
        {
            EventHandler ev = this.OverrideRenderParametersCallbackChanged;
            if (ev != null)
                ev(this, EventArgs.Empty);
        }

        public event EventHandler OverrideRenderParametersCallbackChanged;


        /// <summary>
        /// Passed to the render, hit-test and hit-extents walkers. A change marks the engine
        /// modified but raises no property notification.
        /// </summary>
        long _visibilityMask = 0;
        public long VisibilityMask
        {
            get { return _visibilityMask; }
            set
            {
                if (_visibilityMask != value)
                {
                    _visibilityMask = value;
                    SetModified();
                }
            }
        }
        
        private IScene _scene;
        public IScene Scene
        {
            get { return _scene; }
            set
            {
                // Only a different instance triggers the swap. Reassigning the same scene does
                // nothing.
                if (!object.ReferenceEquals(_scene, value))
                {
                    // The old render target is detached from the root before it is disposed.
                    if (_scene != null && _renderScene != null)
                    {
                        if (_renderRoot != null)
                            _renderRoot.RemoveChild(_renderScene);

                        _renderScene.Dispose();
                        _renderScene = null;
                    }

                    _scene = value;

                    // Before Initialize no root exists, so only the field is stored here and
                    // Initialize creates the target later.
                    if (_scene != null && _renderRoot != null)
                    {
                        _renderScene = _scene.CreateRenderTarget(this);
                        _renderRoot.AddChild(_renderScene);
                    }
                    // Takes the new scene's current count as already rendered; the scene change
                    // itself requests a redraw through SetModified.
                    _lastSceneWriteId = value != null ? value.ModificationCount : (int?)null;
                    SetModified();
                }
            }
        }

        public IRenderTarget FindParent(IRenderTarget child)
        {
            return RenderTarget.FindParent(child, _renderRoot);
        }

        public Stack<IRenderTarget> FindPath(IRenderTarget node)
        {
            return RenderTarget.FindPath(node, _renderRoot);
        }
        
        public IRenderTarget FindVisual(ISpatialObject dataOrigin)
        {
            return RenderTarget.FindVisual(_renderRoot, dataOrigin);
        }

        private IRenderTarget _renderScene = null;
        private RenderRoot _renderRoot = null; 

        public IRenderTarget RenderScene { get { return _renderScene; } }
        public IRenderTarget RenderRoot { get { return _renderRoot; } }

        public delegate bool TraverseNodeDelegate<T>(IRenderTarget owner, T child);

        /// <summary>
        /// Depth-first, pre-order traversal. The callback gets each descendant of type T together
        /// with its direct parent, but never the root itself. Nodes of other types are not passed
        /// to the callback, yet their children are still visited. A callback that returns false
        /// stops the whole walk, and false is returned. A null root returns true.
        /// </summary>
        public static bool TraverseNode(IRenderTarget root, TraverseNodeDelegate<IRenderTarget> traverse) => TraverseNode<IRenderTarget>(root, traverse);

        public static bool TraverseNode<T>(IRenderTarget root, TraverseNodeDelegate<T> traverse) where T : class, IRenderTarget
        {
            if (root == null)
                return true;
                
            if (root.HasChildren)
            {
                foreach (IRenderTarget rtChild in root.Children)
                {
                    if (rtChild is T && !traverse(root, rtChild as T))
                        return false;

                    if (!TraverseNode<T>(rtChild, traverse))
                        return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Bits are added before they are removed, so a bit present in both masks ends up cleared.
        /// Example: a state of 0, add 0x3 and remove 0x1 gives 0x2. The root node itself is left
        /// unchanged.
        /// </summary>
        public void TraverseModifyCustomState(long toAdd, long toRemove)
        {
            TraverseNode<IRenderTarget>(this.RenderRoot, (o, c) =>
            {
                if (toAdd != 0)
                    c.CustomState |= toAdd;
                if (toRemove != 0)
                    c.CustomState &= ~toRemove;
                return true;
            });
        }

        //---

        #region Serialization		
        public const string _keyEngine3D = "Engine3D";
        const string _keyFillMode = "FillMode";

        /// <summary>
        /// A null element, or one not named Engine3D, is ignored without error.
        /// </summary>
        public void FromXml(System.Xml.Linq.XElement xeElement)
        {
            if (xeElement == null || xeElement.Name != _keyEngine3D)
                return;

            FromXmlCore(xeElement);
        }

        protected virtual void FromXmlCore(System.Xml.Linq.XElement xeElement)
        {
            System.Xml.Linq.XElement xeCamera = xeElement.Element("Camera3D");
            _camera.FromXml(xeCamera);

            // Goes through the FillMode setter, so a different value marks the engine modified and
            // notifies listeners. A missing attribute falls back to Solid.
            FillMode = (RenderDevice.FillMode)xeElement.GetAttributeValueOrDefault(_keyFillMode, RenderDevice.FillMode.Solid);
        }

        /// <summary>
        /// Writes only the camera element and the FillMode attribute.
        /// </summary>
        public virtual XElement ToXml()
        {
            return new XElement(_keyEngine3D, 
                    	this._camera.ToXml(),
                        new XAttribute(_keyFillMode, this.FillMode)
                        );
        }
        #endregion Serialization        
    }
}
