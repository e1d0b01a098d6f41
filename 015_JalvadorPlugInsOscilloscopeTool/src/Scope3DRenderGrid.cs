using System;
using System.Linq;
using System.Diagnostics;
using Jalvador;
using Jalvador.PlugIns;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;


namespace Jalvador.PlugIns.OscilloscopeTool
{
	/// <summary>
	/// This class is for getting the perspective 
	/// correct grid lines in 3D. I am not using fog/dist for texture-
	/// since I want the grid line renderd over the volume -> so this
	/// is just a normal polygonal object using the custom grid texture
	/// </summary>
	internal class Scope3DRenderGrid: RenderTarget
	{
		private int _numDivisions;
		private PrimitiveGenerator<PosAndNormal>.VerticesAndIndices _vertexData;
		private IRenderVertexLayout _layoutCylinder;
		private IRenderVertexBuffer _vertexBufferCylinder;
		private IRenderVertexBuffer _instancesBufferCylinder;
		private IRenderIndexBuffer _indexBufferCylinder;
		
		private InstanceTransform[] _lines;
		private SharpDX.Vector3[] _rectBuffer = new SharpDX.Vector3[4];
		private Material _materialGrid = new Material { Alpha = 0.5f, Power = 96 };

		private float _lastPixelToWorldScale;			// used to detect grid changes
		private bool _needUpdate = true;				// about to be dispalyed

		// number of segment per cylinder. can be adjusted from 3 to 20 (high)+ 
		// 64 or more means round cylinders
		private int _cylinderSegments = 16;			// a low poly thing

		// these are fixed for this cylinder generator
		private int _bodyVtxCount;
		private int _capVtxCount;

		private Scope3DView _view;

		public Scope3DRenderGrid(RenderDevice device, Scope3DView view) : base(device)
		{
			if (view == null) {
				throw new ArgumentNullException("view");
			}

			_view = view;
			_vertexData = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetOrCreate(FaceList.Format.TriangleList, _cylinderSegments);

			_capVtxCount = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetCapVtxCount(_cylinderSegments);

			_bodyVtxCount = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetBodyVtxCount(_cylinderSegments);

			// hook all
			_view.Settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(View3DSettings_PropertyChanged);
			_view.View2D.Settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(View2DSettings_PropertyChanged);
			_view.View2D.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(View2D_PropertyChanged);
			_view.Engine.Camera.CameraUpdated += new EventHandler(Camera_CameraUpdated);
			UpdateMaterial();
		}

		public override void Dispose()
		{
			// Every handler hooked in the constructor is removed here so the settings and camera
			// do not keep this object alive.
			if (_view != null) {
				// unhook all
				_view.Settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(View3DSettings_PropertyChanged);
				_view.View2D.Settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(View2DSettings_PropertyChanged);
				_view.View2D.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(View2D_PropertyChanged);
				_view.Engine.Camera.CameraUpdated -= new EventHandler(Camera_CameraUpdated);
			}

			base.Dispose();
		}

		private void UpdateMaterial()
		{
			// Called both at construction and on colour or material factor changes, so the
			// material always reflects the current grid colour.
			Scope3DHelpers.SetMaterialFromColor(ref this._materialGrid, this._view.View2D.Settings.clrGrid, this._view.Settings);
		}

		/// <summary>
		/// check if the PixelToWorldScale has changed to indicating a need for a grid update
		/// </summary>
		void Camera_CameraUpdated(object sender, EventArgs e)
		{
			Camera c = sender as Camera;
			// Exact float comparison is enough here: any change in scale means the line length
			// must be recomputed.
			if (c != null && _lastPixelToWorldScale != c.PixelToWorldScale) {
				_lastPixelToWorldScale = c.PixelToWorldScale;
				_needUpdate = true;
			}
		}

		void View2D_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "GridCount") {
				// this needs a rebuild the grid
				_needUpdate = true;				// pending update
			}
		}

		void View3DSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName) {
				case "mtrlDiffuseFactor":
				case "mtrlAmbientFactor":
				case "mtrlSpecularFactor":
					UpdateMaterial();
					break;
			}
		}

		void View2DSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Size changes alter the line length and need a full rebuild; a colour change only
			// updates the material.
			if (e.PropertyName == "sizeGrid") {
				// this needs a rebuild the grid
				_needUpdate = true;				// pending update
			} else if (e.PropertyName == "clrGrid") {
				UpdateMaterial();
			}
		}

		private void Update()
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			// get the BaseViewSettings - the ones I need are the same for both
			ScopeView view = _view == null ? null : _view.View2D;
			if (view == null) {
				return;
			}

			int divs = view.GridCount;
			// A zero count would divide by zero in the offset loops below, so nothing is rebuilt
			// and the previous instance data stays in use.
			if (divs <= 0) {
				return;
			}

			_numDivisions = divs;

			// Two sets of lines, each needing one more line than there are divisions so both edges
			// are drawn: 4 divisions give 5 + 5 = 10 instances, stored as two halves of the same
			// array.
			int numLines = (2 * _numDivisions) + 2;
			if (_lines == null || _lines.Length != numLines) {
				Array.Resize(ref _lines, numLines);
			}

			// Length follows the zoom so the lines keep the same on-screen size; this is why a
			// change in PixelToWorldScale sets _needUpdate.
			float length = 2 * view.Settings.sizeGrid * _view.Engine.Camera.PixelToWorldScale;

			System.Drawing.Color clr = view.Settings.clrGrid;
			SharpDX.ColorBGRA lineColor = SharpDX.ColorBGRA.FromBgra(clr.ToArgb());


			Camera cam = _view.Engine.Camera;

			// The same scale is reused for every line; only the translation element is overwritten
			// per instance, so one matrix serves the whole loop.
			SharpDX.Matrix matInstance = SharpDX.Matrix.Scaling(length, length, 1) * SharpDX.Matrix.RotationY(SharpDX.MathUtil.DegreesToRadians(90));
			for (int i = 0; i <= _numDivisions; i++) {
				// Offsets run from 0 to 1 in steps of 1/divs, e.g. 0, 0.25, 0.5, 0.75, 1 for 4
				// divisions; the draw transform later shifts them by -0.5 to centre the grid.
				float p = (float)i / _numDivisions;
				matInstance.M42 = p;
				_lines[i].Transform = matInstance;
			}

			SharpDX.Matrix matZ = SharpDX.Matrix.Scaling(length, length, 1) * SharpDX.Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(-90));
			for (int i = 0; i <= _numDivisions; i++) {
				float p = (float)i / _numDivisions;
				matZ.M41 = p;
				// The second half of the array starts at index divs + 1, right after the last line
				// of the first loop.
				_lines[i + (_numDivisions + 1)].Transform = matZ;
			}

			// create the instance data for these lines
			if (!_instancesBufferCylinder.IsBuilt || _instancesBufferCylinder.VertexCount < numLines) {
				_instancesBufferCylinder.Dispose();
				_instancesBufferCylinder.BuildDynamic<InstanceTransform>(numLines, false, null, null);
			}
			_instancesBufferCylinder.SetData(_lines, 0, numLines);

		}
		#region RenderTarget abstract overloads

		public override Jalvador.Lib3D.ISpatialObject DataOrigin {
			get { return null; }
		}

		public override DeviceState Render(IFrameParameters fp, ref SharpDX.Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			// short circut this if hidden
			if (base.Hidden) {
				return inheritedStates;
			}

			if (_needUpdate) { 
				// pending update
				_needUpdate = false;
				Update();
			}
			RenderDevice device = fp.Device;

			// Cull mode and alpha blending are excluded from the restore so the transparent
			// material (Alpha 0.5) is drawn with the states left by the caller.
			device.RestoreStatesExcept(inheritedStates | DeviceState.CullMode | DeviceState.BlendAlphaEnable);

			device.WorldTransform = matLocalToWorld;
			device.Material = _materialGrid;

			_layoutCylinder.SetCurrent();
			_vertexBufferCylinder.SetCurrent(0);
			_instancesBufferCylinder.SetCurrent(1);
			_indexBufferCylinder.SetCurrent();

			device.WorldTransform = SharpDX.Matrix.Translation(-.5f, -.5f, -.5f);
			// The same instance set is drawn three times under different rotations, one per plane
			// of the cube, each shifted by -0.5 so the 0..1 offsets centre on the origin.
			device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleStrip, 0, 0, _vertexData.Vertices.Length, 0, _vertexData.Indices.Length - 2, 0, _lines.Length);

			device.WorldTransform = SharpDX.Matrix.RotationY(SharpDX.MathUtil.DegreesToRadians(-90)) * SharpDX.Matrix.Translation(-.5f, -.5f, -.5f);
			device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleStrip, 0, 0, _vertexData.Vertices.Length, 0, _vertexData.Indices.Length - 2, 0, _lines.Length);

			device.WorldTransform = SharpDX.Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(90)) * SharpDX.Matrix.Translation(-.5f, -.5f, -.5f);
			device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleStrip, 0, 0, _vertexData.Vertices.Length, 0, _vertexData.Indices.Length - 2, 0, _lines.Length);

			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
			// Buffers may be shared with other render targets through their keys, so each is only
			// built when not already built.
			base.BuildRenderObjects();

			// rebuild the buffers
			if (_layoutCylinder == null) {
				// the stream 1 handles the instances
				_layoutCylinder = base.Device.GetOrCreateVertexLayout<PosAndNormal, InstanceTransform>(null, null);
			}

			if (_vertexBufferCylinder == null) {
				_vertexBufferCylinder = base.Device.GetOrCreateVertexBuffer(_vertexData.VertexBufferKey);
			}
			if (!_vertexBufferCylinder.IsBuilt) {
				_vertexBufferCylinder.Build<PosAndNormal>(_vertexData.Vertices, false, null, null);
			}

			if (_instancesBufferCylinder == null) {
				// The instance buffer is only fetched here; it is built in Update, which runs on
				// the next render because _needUpdate is set below.
				_instancesBufferCylinder = base.Device.GetOrCreateVertexBuffer("insb scope grid cylinder");
			}

			if (_indexBufferCylinder == null) {
				_indexBufferCylinder = base.Device.GetOrCreateIndexBuffer(_vertexData.IndexBufferKey);
			}
			if (!_indexBufferCylinder.IsBuilt) {
				_indexBufferCylinder.Build(_vertexData.Indices);
			}
			// grid is rebuilt on the next render
			_needUpdate = true;
		}

		public override void DestroyRenderObjects()
		{
			// Cleared so a render between destroy and rebuild does not try to fill a released
			// instance buffer; BuildRenderObjects sets it again.
			_needUpdate = false;
			// these can be released at any time per design
			if (_indexBufferCylinder != null) {
				base.Device.Resources.ReleaseResourceObject(_indexBufferCylinder);		// object is also disposed
				_indexBufferCylinder = null;
			}
			// dynamic -> not shared
			if (_instancesBufferCylinder != null) {
				base.Device.Resources.ReleaseResourceObject(_instancesBufferCylinder);			// object is also disposed
				_instancesBufferCylinder = null;
			}

			if (_vertexBufferCylinder != null) {
				base.Device.Resources.ReleaseResourceObject(_vertexBufferCylinder); 	// object is also disposed
				_vertexBufferCylinder = null;
			}

			if (_layoutCylinder != null) {
				base.Device.Resources.ReleaseResourceObject(_layoutCylinder);			// object is also disposed
				_layoutCylinder = null;
			}

			base.DestroyRenderObjects();
		}
		#endregion
	}
}
