/*
 * Draws a translucent grid on three faces of a unit cube centred on the origin: the faces at x, y
 * and z equal to -0.5. Scope3DGrid holds a shared unit-square mesh and a material. It listens to
 * the 3D view settings for visibility, to the 2D view for grid count and DPI, and to the 2D view
 * settings for grid size and colour, then either sets a rebuild flag or refreshes the material.
 * Its nested render target owns the device buffers and rebuilds one per-line instance array when
 * its own flag or the grid's flag is set. On each frame it draws every line as an instanced thin
 * quad on each plane, fading and ordering the planes by camera direction.
 */
using System;

using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

using Color = System.Drawing.Color;
using Matrix = SharpDX.Matrix;
using Vector3 = SharpDX.Vector3;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    class Scope3DGrid : SpatialObject
    {
        /// <summary>
        /// Cleared by Dispose, so View returns null afterwards; the render target checks for that
        /// before unsubscribing from the camera.
        /// </summary>
        Scope3DView _view;

        public Scope3DView View
        {
            get { return _view; }
        }

        /// <summary>
        /// Unit square in the XZ plane from -1 to +1 at y = 0; every grid line is this quad scaled
        /// and rotated by its instance transform.
        /// </summary>
        Jalvador.Lib3D.Render.PosOnly[] _verticesRect;

        /// <summary>
        /// Indices 0..3 in order; drawn as a triangle strip, they give the two triangles of the
        /// square.
        /// </summary>
        int[] _indicesRect;

        /// <summary>
        /// Set by grid count, DPI and grid size changes; the render target reads and clears it in
        /// Render, together with its own flag.
        /// </summary>
        bool _needUpdate = true;

        /// <summary>
        /// Emissive comes from the grid colour in UpdateMaterial; Alpha is overwritten for each
        /// plane at draw time, so the 0.5 here only holds until the first draw.
        /// </summary>
        Material _materialGrid = new Material()
        {
            Alpha = 0.5f,
            Power = 96.0f
        };

        public Scope3DGrid(Scope3DView view)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));

            _verticesRect = new Jalvador.Lib3D.Render.PosOnly[4];
            _verticesRect[0].Position = new Vector3(-1f, 0f, -1f);
            _verticesRect[1].Position = new Vector3(+1f, 0f, -1f);
            _verticesRect[2].Position = new Vector3(-1f, 0f, +1f);
            _verticesRect[3].Position = new Vector3(+1f, 0f, +1f);

            _indicesRect = new int[4];
            for (int i = 0; i < _indicesRect.Length; i++)
            {
                _indicesRect[i] = i;
            }

            // Sets the initial visibility; the ShowGrid handler keeps it in step afterwards.
            Hidden = !_view.Settings.ShowGrid;
            view.Settings.PropertyChanged += View3DSettings_PropertyChanged;

            view.View2D.PropertyChanged += View2D_PropertyChanged;
            view.View2D.Settings.PropertyChanged += View2DSettings_PropertyChanged;

            UpdateMaterial();
        }

        /// <summary>
        /// _view is cleared before unsubscribing, so a second Dispose finds it null and does
        /// nothing.
        /// </summary>
        public override void Dispose()
        {
            var view3d = _view;
            _view = null;

            if (view3d != null)
            {
                view3d.Settings.PropertyChanged -= View3DSettings_PropertyChanged;

                view3d.View2D.PropertyChanged -= View2D_PropertyChanged;

                view3d.View2D.Settings.PropertyChanged -= View2DSettings_PropertyChanged;
            }
        }

        void UpdateMaterial()
        {
            // Only the colour changes here, so the instance geometry is not flagged for rebuild;
            // SetModified requests a redraw.
            _materialGrid.Emissive = Scope3DHelpers.DrawingColorToColor3(_view.View2D.Settings.clrGrid);
            SetModified();
        }

        void View2D_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Both values feed Update: GridCount sets the number of lines and DPI sets their
                // thickness, so a redraw alone is not enough.
                case nameof(ScopeView.GridCount):
                case nameof(ScopeView.DPI):
                    SetModified();
                    _needUpdate = true;
                    break;
            }
        }

        void View3DSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Scope3DViewSettings.ShowGrid):
                    Hidden = !_view.Settings.ShowGrid;
                    break;
            }
        }

        void View2DSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Grid size sets line thickness, so the instances must be rebuilt.
                case nameof(ViewerSettings.sizeGrid):
                    SetModified();
                    _needUpdate = true;
                    break;

                case nameof(ViewerSettings.clrGrid):
                    UpdateMaterial();
                    break;
            }
        }

        public override IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new Scope3DRenderGrid(this, engine);
        }

        /// <summary>
        /// Device-side half of the grid. It keeps the quad layout, vertex, index and per-line
        /// instance buffers, and it draws the same instance set once for each of the three cube
        /// faces.
        /// </summary>
        class Scope3DRenderGrid : Jalvador.Lib3D.Render.RenderTarget
        {
            IRenderVertexLayout _layoutCylinder;

            IRenderVertexBuffer _vertexBufferCylinder;

            IRenderVertexBuffer _instancesBufferCylinder;

            IRenderIndexBuffer _indexBufferCylinder;

            /// <summary>
            /// Grid divisions from the last Update; n divisions give n + 1 lines in each direction.
            /// </summary>
            int _numDivisions;

            /// <summary>
            /// Holds 4(n+1) instance transforms. The first half is the horizontal lines in
            /// ascending order followed by the vertical lines in ascending order. The second half
            /// holds the same lines mirrored: the vertical lines descending, then the horizontal
            /// lines descending.
            /// </summary>
            Jalvador.Lib3D.Render.InstanceTransform[] _lines;
            SharpDX.Vector3[] _rectBuffer = new SharpDX.Vector3[4];

            /// <summary>
            /// Thickness depends on the camera's pixel-to-world scale, so instances are rebuilt
            /// only when that scale changes, not on every camera move.
            /// </summary>
            float _lastPixelToWorldScale;

            /// <summary>
            /// Set by camera scale changes and by BuildRenderObjects; separate from the grid's
            /// flag, which tracks settings changes.
            /// </summary>
            bool _needUpdate = true;

            public Scope3DRenderGrid(Scope3DGrid grid, I3DEngine engine)
                : base(engine)
            {
                _grid = grid ?? throw new ArgumentNullException(nameof(grid));
                grid.View.Engine.Camera.CameraUpdated += Camera_CameraUpdated;

                // Transparent order, since the planes are alpha-blended.
                RenderOrder = Jalvador.Lib3D.Render.RenderOrder.Transparent;
            }

            public override void Dispose()
            {
                // View is null if the grid was disposed first; the camera handler is then left as
                // it is.
                var view = _grid.View;
                if (view != null)
                {
                    view.Engine.Camera.CameraUpdated -= Camera_CameraUpdated;
                }

                base.Dispose();
            }

            void Camera_CameraUpdated(object sender, EventArgs e)
            {
                if (sender is Camera cam)
                {
                    if (_lastPixelToWorldScale != cam.PixelToWorldScale)
                    {
                        _lastPixelToWorldScale = cam.PixelToWorldScale;
                        _needUpdate = true;
                    }
                }
            }

            /// <summary>
            /// Recomputes all line instance transforms from the grid count, grid size, DPI and
            /// camera scale, and uploads them to the instance buffer. Each early return leaves the
            /// previous instance data in place.
            /// </summary>
            void Update()
            {
                System.Diagnostics.Stopwatch mySW = new System.Diagnostics.Stopwatch();
                mySW.Start();

                var view = _grid.View;
                var view2d = view?.View2D;
                if (view2d == null)
                {
                    return;
                }

                int numdiv = view2d.GridCount;

                if (numdiv <= 0)
                {
                    return;
                }

                _numDivisions = numdiv;

                // Two directions and two orderings of n + 1 lines each. For example, n = 10 gives
                // 2 * (2 * 10 + 2) = 44 instances.
                var numInstances = 2 * (2 * _numDivisions + 2);
                if (_lines == null || _lines.Length != numInstances)
                {
                    // Every slot is overwritten by the two loops below, so any old contents kept
                    // by Resize do not matter.
                    Array.Resize(ref _lines, numInstances);
                }
                var cam = view.Engine.Camera;

                // For example, sizeGrid 0.01, DPI 96 and PixelToWorldScale 0.002 give 0.01 * 96 *
                // 0.002 = 0.00192 world units.
                float gridThickness = view2d.Settings.sizeGrid * (float)view2d.DPI * cam.PixelToWorldScale;
                var gridColor = SharpDX.ColorBGRA.FromBgra(view2d.Settings.clrGrid.ToArgb());

                // Scaling makes the square thin across x and y and 1 + 2 * thickness long along z,
                // which spans the unit grid plus overhang. The 90° Y turn puts the long axis on X,
                // and the -90° X turn moves the thin axis onto Y, so the line lies along X in the
                // z = 0 plane.
                Matrix transform = Matrix.Scaling(gridThickness, gridThickness, 0.5f + gridThickness) * Matrix.RotationY(SharpDX.MathUtil.DegreesToRadians(90.0f)) * Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(-90.0f));
                for (int i = 0; i <= _numDivisions; i++)
                {
                    // Spreads the n + 1 lines evenly from -0.5 to +0.5; for n = 4 the offsets are
                    // -0.5, -0.25, 0, 0.25, 0.5.
                    float offset = (float)i / _numDivisions - 0.5f;

                    // M42 is the Y translation, placing this horizontal line at its offset; M43
                    // lifts it 0.00001 off the plane along z.
                    transform.M42 = offset;
                    transform.M43 = 0.00001f;
                    _lines[i].Transform = transform;
                    // Mirror slot in the second half: for n = 4, line i = 0 goes to slot 4 - 0 +
                    // 15 = 19, the last slot.
                    _lines[_numDivisions - i + 3 * (_numDivisions + 1)].Transform = transform;
                }

                // Without the Y turn the long axis lands on Y, which gives a vertical line; M41
                // then moves it along X.
                Matrix transform2 = Matrix.Scaling(gridThickness, gridThickness, 0.5f + gridThickness) * Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(-90.0f));
                for (int i = 0; i <= _numDivisions; i++)
                {
                    float offset = (float)i / _numDivisions - 0.5f;

                    transform2.M41 = offset;
                    transform.M43 = -0.00001f;
                    // Vertical lines fill slots n+1..2n+1 ascending; the next line fills slots
                    // 2(n+1)..3(n+1)-1 descending.
                    _lines[i + _numDivisions + 1].Transform = transform2;
                    _lines[_numDivisions - i + 2 * (_numDivisions + 1)].Transform = transform2;
                }
                // The dynamic buffer is recreated only when it is missing or too small; a smaller
                // grid reuses the larger buffer and uploads just numInstances entries.
                if ((!_instancesBufferCylinder.IsBuilt) || _instancesBufferCylinder.VertexCount < numInstances)
                {
                    _instancesBufferCylinder.Dispose();
                    _instancesBufferCylinder.BuildDynamic<InstanceTransform>(numInstances);
                }
                _instancesBufferCylinder.SetData(_lines, 0, numInstances);
            }

            Scope3DGrid _grid;

            public override ISpatialObject DataOrigin
            {
                get { return _grid; }
            }

            /// <summary>
            /// Rebuilds instances if either flag is set, binds the quad and instance buffers once,
            /// and draws the three planes. The plane whose camera component (M33, M23 or M13) is
            /// largest is drawn first.
            /// </summary>
            public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
            {
                if (_grid._needUpdate || _needUpdate)
                {
                    _needUpdate = false;
                    _grid._needUpdate = false;
                    Update();
                }

                var device = fp.Device;

                // Restores device states except the inherited ones and the lighting, depth-write
                // and transform states.
                device.RestoreStatesExcept(inheritedStates | DeviceState.Lighting | DeviceState.ZWriteEnable | DeviceState.Transform);

                device.BlendState = device.StockBlendEnable;

                _layoutCylinder.SetCurrent();
                _vertexBufferCylinder.SetCurrent(0);
                _instancesBufferCylinder.SetCurrent(1);
                _indexBufferCylinder.SetCurrent();

                float M33 = fp.CameraParameters.Viewport.M33; //dot between camera (0,0,1) and XY plane (0,0,1)
                float M23 = fp.CameraParameters.Viewport.M23; //dot between camera (0,0,1) and XZ plane (0,1,0)
                float M13 = fp.CameraParameters.Viewport.M13; //dot between camera (0,0,1) and YZ plane (1,0,0)

                // Sorts the three components in descending order. For example, M33 = 0.8, M23 =
                // 0.3 and M13 = 0.5 reach the else branch at the second test and draw XY, YZ, XZ.
                if (M33 > M23)
                {
                    if (M33 > M13)
                    {
                        if (M23 > M13)
                        {
                            DrawXYPlane(fp, device);
                            DrawXZPlane(fp, device);
                            DrawYZPlane(fp, device);
                        }
                        else
                        {
                            DrawXYPlane(fp, device);
                            DrawYZPlane(fp, device);
                            DrawXZPlane(fp, device);
                        }
                    }
                    else
                    {
                        DrawYZPlane(fp, device);
                        DrawXYPlane(fp, device);
                        DrawXZPlane(fp, device);
                    }
                }
                else
                {
                    if (M23 > M13)
                    {
                        if (M33 > M13)
                        {
                            DrawXZPlane(fp, device);
                            DrawXYPlane(fp, device);
                            DrawYZPlane(fp, device);
                        }
                        else
                        {
                            DrawXZPlane(fp, device);
                            DrawYZPlane(fp, device);
                            DrawXYPlane(fp, device);
                        }
                    }
                    else
                    {
                        DrawYZPlane(fp, device);
                        DrawXZPlane(fp, device);
                        DrawXYPlane(fp, device);
                    }
                }

                // The grid sets its states directly on the device, so the inherited states are
                // passed on unchanged.
                return inheritedStates;
            }

            /// <summary>
            /// Draws the face at z = -0.5. Its opacity is 0.25 times |M33|, so the face fades out
            /// as the camera turns edge-on to it. The sign of M33 picks which half of the instance
            /// array is used, and so whether the lines come in ascending or mirrored order.
            /// </summary>
            void DrawXYPlane(IFrameParameters fp, RenderDevice device)
            {
                _grid._materialGrid.Alpha = 0.25f * Math.Abs(fp.CameraParameters.Viewport.M33);
                device.Material = _grid._materialGrid;
                device.WorldTransform = Matrix.Translation(0, 0, -0.5f);
                // Four indices in a strip give 4 - 2 = 2 triangles per instance, and half the
                // array is drawn because each half already holds every line once.
                device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleStrip,
                    0, _grid._verticesRect.Length, 0,
                    _grid._indicesRect.Length - 2,
                    fp.CameraParameters.Viewport.M33 < 0.0f ? _lines.Length / 2 : 0,
                    _lines.Length / 2);
            }

            /// <summary>
            /// The 90° X turn maps the grid's z = 0 plane to y = 0, and the translation moves it to
            /// y = -0.5. Opacity follows |M23|, and the mirrored half is used when M23 is positive.
            /// </summary>
            void DrawXZPlane(IFrameParameters fp, RenderDevice device)
            {
                _grid._materialGrid.Alpha = 0.25f * Math.Abs(fp.CameraParameters.Viewport.M23);
                device.Material = _grid._materialGrid;
                device.WorldTransform = Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(90.0f)) * Matrix.Translation(0, -0.5f, 0);
                device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleStrip,
                    0, _grid._verticesRect.Length, 0,
                    _grid._indicesRect.Length - 2,
                    fp.CameraParameters.Viewport.M23 > 0.0f ? _lines.Length / 2 : 0,
                    _lines.Length / 2);
            }

            /// <summary>
            /// The -90° Y turn maps the grid's z = 0 plane to x = 0, and the translation moves it
            /// to x = -0.5. Opacity follows |M13|, and the mirrored half is used when M13 is
            /// positive.
            /// </summary>
            void DrawYZPlane(IFrameParameters fp, RenderDevice device)
            {
                _grid._materialGrid.Alpha = 0.25f * Math.Abs(fp.CameraParameters.Viewport.M13);
                device.Material = _grid._materialGrid;
                device.WorldTransform = Matrix.RotationY(SharpDX.MathUtil.DegreesToRadians(-90.0f)) * Matrix.Translation(-0.5f, 0, 0);
                device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleStrip,
                    0, _grid._verticesRect.Length, 0,
                    _grid._indicesRect.Length - 2,
                    fp.CameraParameters.Viewport.M13 > 0.0f ? _lines.Length / 2 : 0,
                    _lines.Length / 2);
            }

            /// <summary>
            /// Gets or creates the named device resources and builds the fixed quad buffers. The
            /// instance buffer is only fetched here; Update builds and fills it.
            /// </summary>
            public override void BuildRenderObjects()
            {
                base.BuildRenderObjects();

                if (_layoutCylinder == null)
                {
                    _layoutCylinder = Device.GetOrCreateVertexLayout<PosOnly, InstanceTransform>();
                }

                if (_vertexBufferCylinder == null)
                {
                    _vertexBufferCylinder = Device.GetOrCreateVertexBuffer("vertices grid cylinder");
                }
                if (!_vertexBufferCylinder.IsBuilt)
                {
                    _vertexBufferCylinder.Build(_grid._verticesRect);
                }

                if (_instancesBufferCylinder == null)
                {
                    _instancesBufferCylinder = Device.GetOrCreateVertexBuffer("insb scope grid cylinder");
                }

                if (_indexBufferCylinder == null)
                {
                    _indexBufferCylinder = Device.GetOrCreateIndexBuffer("indices grid cylinder");
                }
                if (!_indexBufferCylinder.IsBuilt)
                {
                    _indexBufferCylinder.Build(_grid._indicesRect);
                }

                // New or recreated device buffers need instance data, so the next Render runs
                // Update.
                _needUpdate = true;
            }

            /// <summary>
            /// Releases resources in the reverse order of creation and nulls each field, so the
            /// next BuildRenderObjects fetches them again.
            /// </summary>
            public override void DestroyRenderObjects()
            {
                if (_indexBufferCylinder != null)
                {
                    Device.Resources.ReleaseResourceObject(_indexBufferCylinder);
                    _indexBufferCylinder = null;
                }

                if (_instancesBufferCylinder != null)
                {
                    Device.Resources.ReleaseResourceObject(_instancesBufferCylinder);
                    _instancesBufferCylinder = null;
                }

                if (_vertexBufferCylinder != null)
                {
                    Device.Resources.ReleaseResourceObject(_vertexBufferCylinder);
                    _vertexBufferCylinder = null;
                }

                if (_layoutCylinder != null)
                {
                    Device.Resources.ReleaseResourceObject(_layoutCylinder);
                    _layoutCylinder = null;
                }

                base.DestroyRenderObjects();
            }
        }
    }
}
