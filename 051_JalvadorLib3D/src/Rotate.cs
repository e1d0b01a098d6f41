/*
 * Rotates the camera by mouse drag. StartTracking records the anchor angle and the starting
 * rotation; in XYZ mode, an anchor outside a centred circle sized at 80 percent of the shorter
 * viewport side selects rotation about the view axis, and that circle is shown as a dashed overlay
 * until the drag ends. Otherwise horizontal and vertical motion from the anchor rotate about Y and
 * X. Each move recomputes the rotation from the starting one. The overlay renderer is created on
 * first use, reused across drags and released in Dispose.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.Lib3D.Properties;
using Jalvador.SharedLibrary;
using System.Windows.Input;
using SharpDX;
using Jalvador.Lib3D.Model;
using Viewport = SharpDX.Viewport;
using Jalvador.Lib3D.Render;
namespace Jalvador.Lib3D
{
    public class Rotate<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>> where TEngine: EngineBase
    {
        #region construction / destruction
        public Rotate(ViewNavigator3DBase<TEngine> nav, MouseButton defaultTrackBtn, string hintLMB, string hintRMB)
            : base(nav, ViewCursors.Rotate, defaultTrackBtn)
        {
            LMBHint = hintLMB;
            RMBHint = hintRMB;
        }
        #endregion

        #region Public Methods
        protected override bool StartTracking()
        {
            var engine = _nav.Engine;
            Viewport viewport = engine.Device.Viewport;
            // Anchor offset from the viewport centre, used both for the inside-circle test and for
            // the start angle.
            double dx = _anchorPos.X - viewport.Width / 2d;
            double dy = _anchorPos.Y - viewport.Height / 2d;
            if (_nav.UserRotationMode == InteractiveRotationMode.XYZ)
            {
                if (_renderBoundingCircle == null)
                    _renderBoundingCircle = _boundingCircle.CreateRendererTarget(engine.Device);
                // Resets the dash rotation so each drag starts from an unrotated circle.
                _boundingCircle.RotateZ = 0;
                float min = circleDiameterPercentage * Math.Min(viewport.Width, viewport.Height);
                // Compares squared distance to squared radius: on a 1000 by 600 viewport the
                // diameter is 480 and the radius 240, so an anchor 400 pixels right of centre
                // gives 160000 > 57600 and selects Z rotation.
                _rotateZ = min * min / 4f < (dx * dx + dy * dy);
                _boundingCircleVisible = true;
                // Adding the overlay to the scene root makes the engine draw it; EndTracking and
                // Dispose remove it again.
                engine.Root.AddChild(_renderBoundingCircle);
            }
            else
                _rotateZ = false;
            // calculate the angle in please during which we are rotating
            _startAngle = Math.Atan2(dy, dx);
            // Moves are applied relative to this rotation, so each drag is measured from its
            // anchor and not from the last move.
            _startRotation = _nav.Camera.Rotation;
            return true;
        }
        protected override void EndTracking(bool apply)
        {
            var engine = _nav.Engine;
            // remove the renderer for the border circle
            if (_boundingCircleVisible && _renderBoundingCircle != null)
            {
                engine.Root.RemoveChild(_renderBoundingCircle);
                _boundingCircleVisible = false;
            }
            
            base.EndTracking(apply);
        }
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_isTrackingMouse)
            {
                System.Windows.Point curMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                Camera camera = _nav.Engine.Camera;
                if (_rotateZ)
                {
                    // in XY rotation, the circle is defined by a line given by the anchor and lastMousePos and the center at (viewWidth/2, viewHeight/2)
                    // we find the ange relevant with the circle.
                    Viewport _viewport = _nav.Engine.Device.Viewport;
                    double dx = curMousePos.X - _viewport.Width / 2d;
                    double dy = curMousePos.Y - _viewport.Height / 2d;
                    double angle = Math.Atan2(dy, dx);
                    // Angle swept since the anchor: with the anchor right of centre (start 0) and
                    // the mouse straight below centre, Atan2 gives π/2 and the camera turns by
                    // -π/2.
                    float angleInRad = (float)(_startAngle - angle);
                    camera.Rotation = _startRotation * Matrix.RotationZ(angleInRad);
                    // The overlay turns opposite to the camera angle, so its dashes follow the
                    // pointer.
                    _boundingCircle.RotateZ = -angleInRad;
                }
                else
                    camera.Rotation = _startRotation *
                                        Matrix.RotationY((float)((curMousePos.X - _anchorPos.X) * _pixel2AngleCoeff)) *
                                        Matrix.RotationX((float)((curMousePos.Y - _anchorPos.Y) * _pixel2AngleCoeff));
                // Applies the new rotation; the event is marked handled so the base class does not
                // also process it.
                camera.Update();
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }
        public override void OnKeyDown(KeyEventArgs e)
        {
            // Escape ends the drag with apply false, which removes the overlay before base key
            // handling.
            if (e.Key == Key.Escape)
                EndTracking(false);
            base.OnKeyDown(e);
        }

        public override void Dispose()
        {
            // Dispose may run mid-drag, so the overlay is taken out of the scene before its
            // renderer is disposed.
            if (_renderBoundingCircle != null)
            {
                // remove circle from display target
                var engine = _nav.Engine;
                if (_boundingCircleVisible && engine != null)
                {
                    engine.Root.RemoveChild(_renderBoundingCircle);
                    _boundingCircleVisible = false;
                }
                _renderBoundingCircle.Dispose();
                _renderBoundingCircle = null;
            }
            base.Dispose();
        }
        #endregion

        #region private types
        /// <summary>
        /// Unit circle drawn as a dashed screen-space ring; RotateZ is written by OnMouseMove and
        /// read at draw time.
        /// </summary>
        class BoundingCircle : Circle
        {
            public float RotateZ = 0;
            public BoundingCircle() : base(256)
            {
                Diameter = 1f;
                Center = Vector3.Zero;
                Orientation = Vector3.UnitZ;
            }
            public override IRenderTarget CreateRendererTarget(RenderDevice device)
            {
                return new RenderBoundingCicle(this, device);
            }

            class RenderBoundingCicle : RenderCircle<PosAndTexture>
            {
                public RenderBoundingCicle(BoundingCircle circle, RenderDevice device) : 
                    base(circle, FaceList.Format.Vertex | FaceList.Format.TexCoord, device)
                {
                    _dataSource = circle;
                }
                public override DeviceState Render(IFrameParameters fp, ref Matrix  matLocalToWorld, DeviceState inheritedStates)
                {
                    // The states set below are added to the inherited set, so RestoreStatesExcept
                    // leaves them alone, and the set is passed on to the base render.
                    inheritedStates |= DeviceState.DepthStencilState | DeviceState.BlendState |
                              DeviceState.WorldTransform | DeviceState.ViewTransform | DeviceState.ProjectionTransform |
                              DeviceState.TextureTransform | DeviceState.Texture0;
                    RenderDevice device = fp.Device;
                    device.RestoreStatesExcept(inheritedStates);
                    Viewport viewport = device.Viewport;
                    float min = Math.Min(viewport.Width, viewport.Height);
                    float diameterPixel = circleDiameterPercentage * min;
                    // The circle has diameter 1 at the origin, so scaling by the pixel diameter
                    // and moving it to the viewport centre places it in pixel space; the zero Z
                    // scale flattens it.
                    Matrix m = Matrix.Scaling(diameterPixel, diameterPixel, 0f);
                    m.TranslationVector = new Vector3(viewport.Width / 2f, viewport.Height / 2f, 0f);
                    float rotAngle = _dataSource.RotateZ;
                    if (rotAngle != 0f)
                        m = Matrix.RotationZ(rotAngle) * m;
                    device.ViewTransform = Matrix.Identity;
                    // Orthographic projection with top 0 and bottom at the height maps vertices
                    // straight to pixel coordinates, with Y pointing down.
                    device.ProjectionTransform = Matrix.OrthoOffCenterRH(0.0f, (float) viewport.Width, (float) viewport.Height, 0.0f, 0.0f, 1f);
                    device.SetTexture(0, _textureDash);
                    // Texture scale is a quarter of the shorter side, at least 1; a 600-pixel side
                    // gives 150.
                    float textureScale = Math.Max((int)(min / 4f), 1);
                    device.TextureTransform = Matrix.Scaling(textureScale);
                    device.BlendState = device.StockBlendEnable;
                    device.DepthStencilState = device.StockDepthAndWriteDisable;
                    return base.Render(fp, ref  m, inheritedStates);
                }
                public override void BuildRenderObjects()
                {
                    base.BuildRenderObjects();
                    // The dash texture is taken from the device once and released through the
                    // device's resources in DestroyRenderObjects.
                    if (_textureDash == null)
                        _textureDash = Device.GetOrCreateDashTexture(32);
                }
                public override void DestroyRenderObjects()
                {
                    if (_textureDash != null)
                    {
                        Device.Resources.ReleaseResourceObject(_textureDash);
                        _textureDash = null;
                    }
                    base.DestroyRenderObjects();
                }
                BoundingCircle _dataSource;
                IRenderTexture _textureDash;
            }
        }
        #endregion

        #region private implementation
        /// <summary>
        /// Shared by the hit test in StartTracking and the drawing in Render, so the ring shown
        /// marks exactly where Z rotation begins.
        /// </summary>
        const float circleDiameterPercentage = 0.8f;
        BoundingCircle _boundingCircle = new BoundingCircle();
        IRenderTarget _renderBoundingCircle;
        bool _boundingCircleVisible;

        bool _rotateZ;
        double _startAngle;
        /// <summary>
        /// PI/360 radians is half a degree per pixel, so a 180-pixel drag turns the camera by π/2.
        /// </summary>
        protected float _pixel2AngleCoeff = (float)System.Math.PI / 360;
        Matrix _startRotation;
        #endregion
    }
}
