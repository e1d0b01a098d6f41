/*
 * Keeps a camera's pivot, rotation, zoom, perspective flag, view size and scene bounds, and turns
 * them into view, projection and combined matrices for a right-handed SharpDX renderer. Every
 * setter and mutating method bumps a write counter, and Update rebuilds the cached matrices, depth
 * range and pixel-to-world scale only when that counter differs from the value it last processed,
 * then raises CameraUpdated. The zoom, pan and pivot helpers call Update themselves where they
 * need fresh matrices; other readers of the matrices or the screen conversions see whatever the
 * last Update produced. CorrectPivotZ places the pivot on the surface under the window centre
 * through an engine hit test, or else on the plane through the scene centre. FromXml and ToXml
 * persist zoom, perspective, pivot and orientation as invariant-culture attribute text.
 */
using System;
using System.Linq;
using SharpDX;
using System.Xml.Linq;
using Jalvador.BaseLib;
using System.Globalization;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    public class Camera : NotifyPropertyChangedBase, ICameraParameters, IDisposable
    {
        /// <summary>
        /// Multiplier on the fit scale that Update derives: 1 fits the rotated scene volume into
        /// the window, and larger values give more world units per pixel, so the view zooms out.
        /// </summary>
        public float ZoomFactor { get { return _zoom; } }
        /// <summary>
        /// Scales the depth Update derives from the oriented volume's length; only a changed value
        /// bumps _writeId, so writing an equal value forces no rebuild.
        /// </summary>
        public float DepthExtendFactor { get { return _depthExtendFactor; } set { if (_depthExtendFactor != value) { _depthExtendFactor = value; _writeId++; } } }
        /// <summary>
        /// The change counter that Update compares against its last processed value.
        /// </summary>
        public int WriteId { get { return _writeId; } }

        /// <summary>
        /// FromXml ignores any element whose name differs from this one, and ToXml writes it as the
        /// element name.
        /// </summary>
        public const string _keyCamera3D = "Camera3D";
        private const string _keyZoom = "Zoom";
        private const string _keyPivot = "Pivot";
        private const string _keyOrientation = "Orientation";
        private const string _keyPerspective = "Perspective";

        /// <summary>
        /// May be null; CorrectPivotZ then uses the geometric fallback instead of a hit test.
        /// </summary>
        I3DEngine _engine;
        float _zNear;
        float _zFar;

        public enum View { Front, Back, Left, Right, Top, Bottom, Isometric };

        /// <summary>
        /// Fixed up-axis matrices: each one maps its world axis onto view Y.
        /// </summary>
        static Matrix s_XUp;
        static Matrix s_YUp;
        static Matrix s_ZUp;

        /// <summary>
        /// With row vectors, s_XUp sends (x,y,z) to (z,x,y), so world X (1,0,0) lands on view Y
        /// (0,1,0); s_ZUp sends (x,y,z) to (y,z,x), so world Z lands on view Y.
        /// </summary>
        static Camera()
        {
            s_XUp = Matrix.Zero;
            s_XUp.M12 = s_XUp.M23 = s_XUp.M31 = s_XUp.M44 = 1;
            s_YUp = Matrix.Identity;
            s_ZUp = Matrix.Zero;
            s_ZUp.M13 = s_ZUp.M21 = s_ZUp.M32 = s_ZUp.M44 = 1;
        }

        /// <summary>
        /// Update rebuilds the viewport, projection, combined and inverse-rotation matrices;
        /// _matRotate is the only one that mutating methods write directly.
        /// </summary>
        Matrix _matViewport = Matrix.Identity;
        Matrix _matProjection = Matrix.Identity;
        Matrix _matCombined = Matrix.Identity;
        Matrix _matRotate = Matrix.Identity;
        Matrix _matRotateInv = Matrix.Identity;
        float _zoom = 1;
        float _depthExtendFactor = 1;
        protected int _writeId = 0;
        /// <summary>
        /// Starts at -1 while _writeId starts at 0, so the first Update always rebuilds.
        /// </summary>
        int _lastUpdateId = -1;

        Vector3 _sceneCenter = Vector3.Zero;
        Vector3 _sceneVolume = new Vector3(1,1,1);
        /// <summary>
        /// Half-extents of the scene box after rotation. Only SceneVolume and ZoomAll set
        /// _recalcOrientedVolume, so rotating alone keeps the previous value.
        /// </summary>
        Vector3 _orientedVolume;
        bool _recalcOrientedVolume = true;

        Vector3 _pivot = Vector3.Zero;
        Size2 _viewSize = Size2.Zero;
        bool _usePerspective = false;
        CoordAxis _frontViewUpAxis = CoordAxis.Y;
        /// <summary>
        /// World units per window pixel, as computed by the last Update.
        /// </summary>
        float _pixelToWorldScale = 1;

        public Camera(I3DEngine engine)
        {
            this._engine = engine;
        }

        public Vector3 SceneCenter
        {
            get { return _sceneCenter; }
            set { if (_sceneCenter != value) { _sceneCenter = value; _writeId++; } }
        }

        public Vector3 SceneVolume
        {
            get { return _sceneVolume; }
            set { if (_sceneVolume != value) { _sceneVolume = value; _writeId++; this._recalcOrientedVolume = true; } }
        }

        /// <summary>
        /// Unlike the other setters, this one bumps _writeId even when the value is unchanged.
        /// </summary>
        public Vector3 Pivot
        { get { return _pivot; } set { _pivot = value; _writeId++; } }

        /// <summary>
        /// Size of the window in pixels
        /// </summary>
        public Size2 ViewSize
        {
            get { return _viewSize; }
            set { if (_viewSize != value) { _viewSize = value; _writeId++; } }
        }

        public bool UsePerspective
        {
            get { return _usePerspective; }
            // Only this property raises a change notification; the other setters just bump
            // _writeId.
            set { if (this._usePerspective != value) { this._usePerspective = value; this._writeId++; NotifyPropertyChanged("UsePerspective"); } }
        }

        public CoordAxis FrontViewUpAxis
        {
            get { return this._frontViewUpAxis; }
            // A new up axis replaces the rotation with the front view and then resets zoom and
            // pivot through ZoomAll.
            set
            {
                if (this._frontViewUpAxis != value)
                {
                    this._frontViewUpAxis = value;
                    this.SetView(View.Front);
                    this.ZoomAll();
                }
            }
        }

        CoordPlane _frontViewPlane = CoordPlane.oXY;
        public CoordPlane FrontViewPlane
        {
            get { return this._frontViewPlane; }
            // Like the up axis, a new front plane resets to the front view and fits the whole scene.
            set
            {
                if (this._frontViewPlane != value)
                {
                    this._frontViewPlane = value;
                    this.SetView(View.Front);
                    this.ZoomAll();
                }
            }
        }

        public float PixelToWorldScale { get { return this._pixelToWorldScale; } }

        /// <summary>
        /// this matrix defines the view orientation
        /// </summary>
        public Matrix Viewport
        {
            get { return _matViewport; }
        }

        public Matrix Projection
        {
            get { return _matProjection; }
        }

        public Matrix Combined
        {
            get { return this._matCombined; }
        }

        /// <summary>
        /// defines the view orientation
        /// </summary>
        public Matrix Rotation
        {
            // The setter drops the translation part of the given matrix and orthonormalizes the
            // 3x3 rest, so the stored rotation has no scale or shear.
            get { return _matRotate; }
            set
            {
                Matrix3x3 m3 = (Matrix3x3)value;
                m3.Orthonormalize();
                _matRotate = (Matrix) m3;
                _writeId++;
            }
        }

        /// <summary>
        /// Lower depth limit in view cooordinates
        /// </summary>
        public float ZNear
        {
            get { return _zNear; }
        }

        /// <summary>
        /// Upper depth limit in view coordinates
        /// </summary>
        public float ZFar
        {
            get { return _zFar; }
        }

        bool _debugMode = false;

        public bool DebugMode
        {
            get { return this._debugMode; }
            set
            {
                this._debugMode = value;
                this._writeId++;
            }
        }

        /// <summary>
        /// Returns the larger of the width and height ratios, so both extents fit the window; a
        /// non-positive window side counts as 1. Example: w=10, h=4 in a 200x100 window gives
        /// max(0.05, 0.04) = 0.05.
        /// </summary>
        private float CalcWorldToPixelScale(float w, float h)
        {
            var w2 = _viewSize.Width;
            var h2 = _viewSize.Height;
            if (w2 <= 0) { w2 = 1; }
            if (h2 <= 0) { h2 = 1; }

            return Math.Max(w / w2, h / h2);
        }

        /// <summary>
        /// Bounds of the scene box ±_sceneVolume after rotation.
        /// </summary>
        private Vector3 CalcProjectedVolume()
        {
            var p1 = this._sceneVolume;
            var p2 = new Vector3(-this._sceneVolume.X, this._sceneVolume.Y, this._sceneVolume.Z);
            var p3 = new Vector3(this._sceneVolume.X, -this._sceneVolume.Y, this._sceneVolume.Z);
            var p4 = new Vector3(this._sceneVolume.X, this._sceneVolume.Y, -this._sceneVolume.Z);

            // TransformNormal ignores translation, and rotation is linear, so negating the four
            // rotated corners below yields the other four rotated corners.
            Vector3.TransformNormal(ref p1, ref this._matRotate, out p1);
            Vector3.TransformNormal(ref p2, ref this._matRotate, out p2);
            Vector3.TransformNormal(ref p3, ref this._matRotate, out p3);
            Vector3.TransformNormal(ref p4, ref this._matRotate, out p4);

            var ext = new Extents3D();
            ext.Update(ref p1);
            ext.Update(ref p2);
            ext.Update(ref p3);
            ext.Update(ref p4);

            // Together with p1 to p4 these are all eight corners (±x,±y,±z). With identity
            // rotation they span exactly ±_sceneVolume.
            ext.Update(-p1);
            ext.Update(-p2);
            ext.Update(-p3);
            ext.Update(-p4);

            return ext.Volume / 2;
        }

        /// <summary>
        /// Rebuilds everything derived from the camera state, in order: oriented volume, pixel
        /// scale, view matrix, depth range, projection, combined matrix. Run it before reading the
        /// matrices or converting screen points.
        /// </summary>
        public void Update()
        {
            // Skips all work when nothing has been written since the last rebuild, so repeated
            // calls are cheap.
            if (_writeId != _lastUpdateId)
            {
                _lastUpdateId = _writeId;

                if (this._recalcOrientedVolume)
                {
                    this._recalcOrientedVolume = false;

                    this._orientedVolume = this.CalcProjectedVolume();
                }

                // Fits the rotated X/Y extent into the window, then applies zoom. Example:
                // oriented (2,1) in a 200x100 window gives max(0.01, 0.01) = 0.01; at zoom 0.5 one
                // pixel is 0.005 world units.
                this._pixelToWorldScale = this.CalcWorldToPixelScale(this._orientedVolume.X, this._orientedVolume.Y) * this._zoom;

                // OffsetPivot and CorrectPivotZ use this inverse to turn view-space offsets back
                // into world space.
                _matRotateInv = Matrix.Invert(_matRotate);
                // World to view: move the pivot to the origin, then rotate. The view origin is
                // therefore always the pivot.
                _matViewport = Matrix.Translation(-_pivot) * _matRotate;

                // The scene centre's view-space Z decides where the depth range is placed.
                var vSceneCenterPosView4 = Vector3.TransformCoordinate(_sceneCenter, _matViewport);

                // The length of the oriented half-extent vector is the distance from the box
                // centre to its farthest corner. Example: (3,4,0) times factor 1 gives 5.
                var depth = this._depthExtendFactor * this._orientedVolume.Length();

                if (this.UsePerspective)
                {
                    // The near plane sits at one depth and the far plane at three, e.g. depth 5
                    // gives 5 and 15.
                    this._zNear = depth;
                    this._zFar = this._zNear + depth * 2;

                    if (this.DebugMode)
                    {
                        this._zNear *= 0.1f;
                        this._zFar *= 10f;
                    }

                    // The view is shifted so the scene centre lies at z = -z0, midway between near
                    // and far. In debug mode z0 follows the widened planes, e.g. 0.5 and 150 give
                    // 75.25.
                    var z0 = (this._zFar + this._zNear) / 2;
                    this._matViewport = this._matViewport * Matrix.Translation(0, 0, -vSceneCenterPosView4.Z - z0);

                    // PerspectiveRH takes the visible size at the near plane. Half the window size
                    // at distance depth widens to scale times the full window size at z0 =
                    // 2·depth, which matches the orthographic view at the scene centre when debug
                    // mode is off.
                    _matProjection = Matrix.PerspectiveRH(this._pixelToWorldScale * _viewSize.Width / 2, this._pixelToWorldScale * _viewSize.Height / 2, _zNear, _zFar);

                }
                else
                {
                    // The camera looks down -Z, so -Z is the distance to the scene centre, and the
                    // range spans ±depth around it. Example: centre Z = -7 and depth 5 give near 2
                    // and far 12.
                    this._zNear = -vSceneCenterPosView4.Z - depth;
                    this._zFar = -vSceneCenterPosView4.Z + depth;

                    if (this.DebugMode)
                    {
                        this._zNear -= 5000;
                        this._zFar += 5000;
                    }

                    // OrthoRH takes the full visible width and height, so one window pixel covers
                    // exactly _pixelToWorldScale world units.
                    _matProjection = Matrix.OrthoRH(this._pixelToWorldScale * _viewSize.Width, this._pixelToWorldScale * _viewSize.Height, _zNear, _zFar);
                }

                // Row-vector order: the view matrix is applied first, then the projection.
                _matCombined = _matViewport * _matProjection;

                var ptSceneCenterInCombined = Vector3.TransformCoordinate(_sceneCenter, _matCombined);

                // Raised only when a rebuild actually happened.
                if (CameraUpdated != null) CameraUpdated(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Converts a pixel drag to world units with the last scale. X is negated and Y is not,
        /// because window Y grows downward while view Y grows upward; the pivot moves opposite to
        /// the drag, so the scene follows the cursor.
        /// </summary>
        public void Pan(float viewDistanceX, float viewDistanceY, bool correctPivotZ)
        {
            var screenPivotOffset = new Vector3(-viewDistanceX * this._pixelToWorldScale, viewDistanceY * this._pixelToWorldScale, 0);
            this.OffsetPivot(screenPivotOffset);
            if (correctPivotZ) { this.CorrectPivotZ(); }
        }

        /// <summary>
        /// Pivot-Position to view coordinates
        /// </summary>
        private void OffsetPivot(Vector3 pivotOffset)
        {
            // While either window side is zero this is a no-op. The offset is in view space and
            // goes back to world space through the inverse rotation from the last Update.
            if (_viewSize.Width > 0 && _viewSize.Height > 0)
            {
                Vector3 vPivotOffet;
                Vector3.Transform(ref pivotOffset, ref this._matRotateInv, out vPivotOffet);
                this._pivot = this._pivot + vPivotOffet;
                _writeId++;
            }
        }



        /// <summary>
        /// Each rotation is multiplied on the right, so it turns about the current view axes.
        /// angleX turns about view Y and angleY about view X. Only nonzero angles change the
        /// matrix.
        /// </summary>
        public void RotateView(float angleX, float angleY, float angleZ)
        {
            if (angleX != 0)
            {
                // Horizontal input maps to a turn about the vertical view axis.
                _matRotate = _matRotate * Matrix.RotationY(angleX);
                _writeId++;
            }
            if (angleY != 0)
            {
                _matRotate = _matRotate * Matrix.RotationX(angleY);
                _writeId++;
            }
            if (angleZ != 0)
            {
                _matRotate = _matRotate * Matrix.RotationZ(angleZ);
                _writeId++;
            }
        }


        /// <summary>
        /// Sets an absolute zoom rather than a relative one.
        /// </summary>
        public void ZoomAt(float zoom, bool correctPivotZ)
        {
            this._zoom = zoom;
            _writeId++;
            if (correctPivotZ) { CorrectPivotZ(); }
        }

        /// <summary>
        /// Keeps the point under the given window position fixed while zooming. It measures that
        /// point in view space before and after the zoom and moves the pivot by the difference.
        /// </summary>
        public void ZoomAt(float zoom, float wndPivotX, float wndPivotY, bool correctPivotZ)
        {
            // The first Update makes ScreenToView use the current projection, and the second one
            // after the zoom makes it use the new one. The zoom leaves the inverse rotation that
            // OffsetPivot uses unchanged.
            Update();
            var pivot = ScreenToView(new Vector3(wndPivotX, wndPivotY, 0));

            ZoomAt(zoom, false);
            Update();
            var newPivot = ScreenToView(new Vector3(wndPivotX, wndPivotY, 0));

            // Orthographic example: at scale 0.01 a point 100 px right of centre lies at view x=1.
            // Going from zoom 1 to 0.5 puts it at x=0.5, so the pivot shifts +0.5 and the point
            // stays under the cursor.
            var diff = pivot - newPivot;
            OffsetPivot(diff);
            if (correctPivotZ) { CorrectPivotZ(); }
        }

        /// <summary>
        /// Zooms the view to display the specified screen rectangle.
        /// </summary>
        public void ZoomToRect(float wndX, float wndY, float wndWidth, float wndHeight)
        {
            // Only exactly zero sizes are rejected.
            if (wndWidth == 0 || wndHeight == 0) { return; }

            Update();
            var pivot = ScreenToView(new Vector3(wndX + wndWidth / 2, wndY + wndHeight / 2, 0));

            // The window-size divisor turns the rectangle into a fraction of the window, taking
            // the larger of the two. Example: 200x100 in an 800x600 window gives max(0.25, 0.167)
            // = 0.25, i.e. four times magnification.
            var z = CalcWorldToPixelScale(wndWidth, wndHeight);
            ZoomAt(_zoom * z, false);

            Update();
            //always use center as new pivot
            var newPivot = ScreenToView(new Vector3((float)(_viewSize.Width / 2), (float)(_viewSize.Height / 2), 0));

            // The old view position of the rectangle centre minus the window centre after zooming
            // moves the rectangle centre to the middle of the window.
            var diff = pivot - newPivot;
            OffsetPivot(diff);
            CorrectPivotZ();
        }


        /// <summary>
        /// Resets zoom to 1 and centres the pivot on the scene. It also forces the oriented volume
        /// to be recomputed, so the next Update fits the currently rotated scene box.
        /// </summary>
        public void ZoomAll()
        {
            _zoom = 1;
            _pivot = _sceneCenter;
            this._recalcOrientedVolume = true;
            _writeId++;
        }

        /// <summary>
        /// Dividing by 1.1 lowers the world-per-pixel factor, e.g. 1 to about 0.909, so the view
        /// magnifies 1.1 times; ZoomOut multiplies instead.
        /// </summary>
        public void ZoomIn(bool correctPivotZ)
        {
            ZoomAt(_zoom / 1.1f, correctPivotZ);
        }

        public void ZoomIn(float wndPivotX, float wndPivotY, bool correctPivotZ)
        {
            ZoomAt(_zoom / 1.1f, wndPivotX, wndPivotY, correctPivotZ);
        }

        public void ZoomOut(bool correctPivotZ)
        {
            ZoomAt(_zoom * 1.1f, correctPivotZ);
        }

        public void ZoomOut(float wndPivotX, float wndPivotY, bool correctPivotZ)
        {
            ZoomAt(_zoom * 1.1f, wndPivotX, wndPivotY, correctPivotZ);
        }
        /// <summary>
        /// Picks the constant matrix that maps FrontViewUpAxis onto view Y; any other enum value
        /// throws.
        /// </summary>
        public Matrix GetFrontMatrix()
        {
            switch (this.FrontViewUpAxis)
            {
                case CoordAxis.X:
                    return s_XUp;
                case CoordAxis.Y:
                    return s_YUp;
                case CoordAxis.Z:
                    return s_ZUp;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Replaces the rotation with a fixed view built on the front matrix; pivot and zoom stay
        /// unchanged. Each other view multiplies on the right by turns about view axes.
        /// </summary>
        public void SetView(View viewType)
        {
            var matFrontView = GetFrontMatrix() * CameraExtensions.GetFrontMatrix(FrontViewPlane, false);

            switch (viewType)
            {
                case View.Front:
                    _matRotate = matFrontView;
                    break;
                case View.Back:
                    _matRotate = matFrontView * Matrix.RotationY(MathUtil.DegreesToRadians(180));
                    break;
                case View.Top:
                    _matRotate = matFrontView * Matrix.RotationX(MathUtil.DegreesToRadians(90));
                    break;
                case View.Bottom:
                    _matRotate = matFrontView * Matrix.RotationX(MathUtil.DegreesToRadians(-90));
                    break;
                case View.Left:
                    _matRotate = matFrontView * Matrix.RotationY(MathUtil.DegreesToRadians(90));
                    break;
                case View.Right:
                    _matRotate = matFrontView * Matrix.RotationY(MathUtil.DegreesToRadians(-90));
                    break;
                // A -45° turn about Y followed by atan(√0.5), about 35.26°, about X tilts the view
                // so the three world axes look equally foreshortened.
                case View.Isometric:
                    _matRotate = matFrontView * Matrix.RotationY(MathUtil.DegreesToRadians(-45)) *
                        Matrix.RotationX((float)Math.Atan(Math.Sqrt(0.5)));
                    break;
            }
            // The oriented volume is not flagged here; the up-axis and plane setters follow
            // SetView with ZoomAll, which does flag it.
            _writeId++;
        }


        /// <summary>
        /// Of the Up, Left and Forward vectors, the one with the smallest |Y| component gets its Y
        /// set to zero and is renormalized. The other two are then rebuilt with cross products so
        /// all three stay perpendicular. Example: |Y| values 0.9, 0.1 and 0.4 flatten Left, then
        /// Forward = Left×Up and Up = Forward×Left.
        /// </summary>
        public void CorrectHorizontalAxis()
        {
            Vector3 vY = _matRotate.Up;
            Vector3 vX = _matRotate.Left;
            Vector3 vZ = _matRotate.Forward;

            // If any vector already has Y exactly zero, the matrix is left untouched and _writeId
            // is not bumped.
            if (vY.Y == 0 || vX.Y == 0 || vZ.Y == 0) return;

            float y = Math.Abs(vY.Y);
            float x = Math.Abs(vX.Y);
            float z = Math.Abs(vZ.Y);

            if (y < x)
            {
                if (y < z)
                {
                    vY.Y = 0; vY.Normalize();
                    _matRotate.Up = vY;
                    if (x < z)
                    {
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                    }
                    else
                    {
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                    }
                }
                else
                {
                    vZ.Y = 0;
                    vZ.Normalize();
                    _matRotate.Forward = vZ;
                    if (y < x)
                    {
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                    }
                    else
                    {
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                    }
                }
            }
            else
            {
                if (x < z)
                {
                    vX.Y = 0;
                    vX.Normalize();
                    _matRotate.Left = vX;
                    if (y < z)
                    {
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                    }
                    else
                    {
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                    }
                }
                else
                {
                    vZ.Y = 0;
                    vZ.Normalize();
                    _matRotate.Forward = vZ;
                    if (y < x)
                    {
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                    }
                    else
                    {
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                    }
                }
            }
            _writeId++;
        }

        /// <summary>
        /// Works like CorrectHorizontalAxis, but compares and zeroes the X components of Up, Left
        /// and Forward instead of Y.
        /// </summary>
        public void CorrectVerticalAxis()
        {
            Vector3 vY = _matRotate.Up;
            Vector3 vX = _matRotate.Left;
            Vector3 vZ = _matRotate.Forward;

            if (vY.X == 0 || vX.X == 0 || vZ.X == 0) return;

            float y = Math.Abs(vY.X);
            float x = Math.Abs(vX.X);
            float z = Math.Abs(vZ.X);

            if (y < x)
            {
                if (y < z)
                {
                    vY.X = 0; vY.Normalize();
                    _matRotate.Up = vY;
                    if (x < z)
                    {
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                    }
                    else
                    {
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                    }
                }
                else
                {
                    vZ.X = 0;
                    vZ.Normalize();
                    _matRotate.Forward = vZ;
                    if (y < x)
                    {
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                    }
                    else
                    {
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                    }
                }
            }
            else
            {
                if (x < z)
                {
                    vX.X = 0;
                    vX.Normalize();
                    _matRotate.Left = vX;
                    if (y < z)
                    {
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                    }
                    else
                    {
                        vZ = Vector3.Cross(vX, vY);
                        _matRotate.Forward = vZ;
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                    }
                }
                else
                {
                    vZ.X = 0;
                    vZ.Normalize();
                    _matRotate.Forward = vZ;
                    if (y < x)
                    {
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                    }
                    else
                    {
                        vX = Vector3.Cross(vY, vZ);
                        _matRotate.Left = vX;
                        vY = Vector3.Cross(vZ, vX);
                        _matRotate.Up = vY;
                    }
                }
            }
            _writeId++;
        }

        /// <summary>
        /// Maps a world point through the combined matrix into normalized device coordinates,
        /// without a window transform.
        /// </summary>
        public Vector3 Project(Vector3 v)
        {
            Vector3 p;
            Vector3.TransformCoordinate(ref v, ref this._matCombined, out p);
            return p;
        }

        /// <summary>
        /// The window point is in pixels with depth 0 to 1, and 0 lands on the near plane. Only the
        /// projection is inverted, so the result is in view space, where the pivot is the origin.
        /// </summary>
        public Vector3 ScreenToView(Vector3 pt)
        {
            return Vector3.Unproject(pt, 0, 0, this._viewSize.Width, this._viewSize.Height, 0.0f, 1.0f, this._matProjection);
        }

        /// <summary>
        /// Inverts the whole combined matrix, so the result is in world space.
        /// </summary>
        public Vector3 ScreenToWorld(Vector3 pt)
        {
            return Vector3.Unproject(pt, 0, 0, _viewSize.Width, _viewSize.Height, 0.0f, 1.0f, this._matCombined);
        }

        public Vector3 ViewToScreen(Vector3 pt)
        {
            return Vector3.Project(pt, 0, 0, _viewSize.Width, _viewSize.Height, 0.0f, 1.0f, this._matProjection);
        }

        public Vector3 WorldToScreen(Vector3 pt)
        {
            return Vector3.Project(pt, 0, 0, _viewSize.Width, _viewSize.Height, 0.0f, 1.0f, this._matCombined);
        }

        /// <summary>
        /// Scales pixel sizes by the last uniform scale; perspective foreshortening is not applied.
        /// </summary>
        public Vector2 ScreenAreaToView(float w, float h)
        {
            var viewW = w * this._pixelToWorldScale;
            var viewH = h * this._pixelToWorldScale;
            return new Vector2(viewW, viewH);
        }

        /// <summary>
        /// Moves the pivot along the viewing direction. With an engine, it takes the rendered
        /// surface under the window centre; otherwise it uses the plane through the scene centre
        /// that faces the camera. Always bumps _writeId.
        /// </summary>
        public void CorrectPivotZ()
        {
            var calculated = false;
            // Update runs first so that the hit test and ScreenToWorld use current matrices.
            if (this._engine != null)
            {
                Update();
                int pntScreenX = _viewSize.Width / 2;
                int pntScreenY = _viewSize.Height / 2;

                var hittest = _engine.RenderForHitTest(HitMode.Point, pntScreenX, pntScreenY, 1, null);

                float depth;
                // A depth of exactly 1 counts as no hit, and the fallback below is used.
                if (hittest.GetDepth(pntScreenX, pntScreenY, out depth) && depth != 1)
                {
                    calculated = true;
                    this._pivot = ScreenToWorld(new Vector3(pntScreenX, pntScreenY, depth));
                }
            }

            if (!calculated)
            {
                // Projects the pivot onto the plane through the scene centre along n. Example:
                // n=(0,0,1), pivot (1,2,0) and centre (0,0,5) give h=5 and a new pivot of (1,2,5).
                var n = _matRotateInv.Backward;
                var h = Vector3.Dot(n, (_sceneCenter - _pivot));

                this._pivot += n * h;
            }
            _writeId++;
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Occurs when the cameras update method is called. 
        /// </summary>
        public event EventHandler CameraUpdated;



        /// <summary>
        /// Restores the state written by ToXml, then calls Update, which rebuilds and raises
        /// CameraUpdated.
        /// </summary>
        public void FromXml(XElement xeElement)
        {
            // A null element or one with any other name leaves the camera unchanged.
            if (xeElement == null || xeElement.Name != _keyCamera3D) { return; }

            // Bumped before the fields are written directly, so the closing Update always
            // rebuilds. Writing directly also skips the UsePerspective change notification.
            this._writeId++;

            this._zoom = xeElement.GetAttributeValueOrDefault(_keyZoom, 0f);
            this._usePerspective = xeElement.GetAttributeValueOrDefault(_keyPerspective, false);

            var strPivot = xeElement.GetAttributeValueOrDefault<string>(_keyPivot, null);
            // Pivot and orientation keep their current values unless the attribute holds exactly 3
            // (or 4) comma-separated invariant-culture floats.
            if (!string.IsNullOrWhiteSpace(strPivot))
            {
                var lstPivot = strPivot.Split(',');
                float x, y, z;
                if (lstPivot.Length == 3
                    && float.TryParse(lstPivot[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
                    && float.TryParse(lstPivot[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y)
                    && float.TryParse(lstPivot[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z))
                {
                    this._pivot = new Vector3(x, y, z);
                }
            }

            var strOrientation = xeElement.GetAttributeValueOrDefault<string>(_keyOrientation, null);
            if (!string.IsNullOrWhiteSpace(strOrientation))
            {
                var lstOrientation = strOrientation.Split(',');
                float ox, oy, oz, ow;
                if (lstOrientation.Length == 4
                    && float.TryParse(lstOrientation[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ox)
                    && float.TryParse(lstOrientation[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out oy)
                    && float.TryParse(lstOrientation[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out oz)
                    && float.TryParse(lstOrientation[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ow))
                {
                    // The quaternion is turned straight into the rotation matrix, without the
                    // orthonormalization the Rotation setter applies.
                    var rot = new Quaternion(ox, oy, oz, ow);
                    this._matRotate = Matrix.RotationQuaternion(rot);
                }
            }

            this.Update();
        }

        /// <summary>
        /// Writes the zoom and the perspective flag with XAttribute's culture-independent
        /// formatting. Pivot and orientation use the invariant culture, so FromXml's invariant
        /// parsing reads them back.
        /// </summary>
        public XElement ToXml()
        {
            // The rotation is stored as a quaternion in x,y,z,w order, the same order FromXml
            // reads.
            var q = Quaternion.RotationMatrix(this._matRotate);
            return new XElement(_keyCamera3D, new object[] { 
                            new XAttribute(_keyZoom, this._zoom), 
                            new XAttribute(_keyPerspective, this._usePerspective), 
                            new XAttribute(_keyPivot, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", this._pivot.X, this._pivot.Y, this._pivot.Z)), 
                            new XAttribute(_keyOrientation, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", q.X, q.Y, q.Z, q.W))
                        });
        }

    }
}
