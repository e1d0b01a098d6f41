/*
 * Rotates the camera while a mouse button is dragged, in one of two ways chosen when tracking
 * starts. In XYZ rotation mode a dashed circle is drawn over the view, centred and sized to 80% of
 * the smaller viewport side. A press outside the circle turns the camera about the view Z axis by
 * the change in pointer angle around the viewport centre. A press inside, or any press in other
 * modes, orbits about Y and X by pixel distance from the anchor. Each move rebuilds the rotation
 * from the one saved at start, so the result depends only on the current pointer position.
 */
using System;
using System.Windows.Input;
using SharpDX;
using Jalvador.BaseLib;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Defines the processing of mouse events related to using the Rotate function using the mouse.
    /// </summary>
    public class Rotate<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>> where TEngine: EngineBase
    {
        /// <summary>
        /// Fraction of the smaller viewport side used as the circle diameter, both when drawing the
        /// circle and when testing whether a press lies inside it.
        /// </summary>
        const float circleDiameterPercentage = 0.8f;

        #region Fields

        /// <summary>
        /// A unit-diameter circle in the XY plane; RotateZ is read at render time so the dash
        /// pattern turns with a Z rotation.
        /// </summary>
        private class BoundingCircle : Circle
        {
            public float RotateZ;

            public BoundingCircle():
                base(256)
            {
                Diameter = 1;
                Center = Vector3.Zero;
                Orientation = Vector3.UnitZ;
            }

            public override IRenderTarget CreateRenderTarget(I3DEngine engine)
            {
                return new RenderBoundingCicle(this, engine);
            }

            private class RenderBoundingCicle : RenderCircle<PosAndTexture>
            {
                private BoundingCircle _dataSource;
                private Material _materialDash = new Material { Alpha = 1.0f, Emissive = new Color3(1f, 1f, 1f) };
                private IRenderTexture _textureDash;

                public RenderBoundingCicle(BoundingCircle circle, I3DEngine engine) :
                    base(circle, FaceList.Format.Vertex | FaceList.Format.TexCoord, engine)
                {
                    _dataSource = circle;
                }

                /// <summary>
                /// Ignores matLocalToWorld and draws in pixels instead: the unit circle is scaled
                /// to dim and moved to the viewport centre, under an orthographic projection with
                /// the origin at the top left and y growing downward. Example: an 800x600 viewport
                /// gives minDim 600 and dim 480, so a radius of 240 around (400, 300).
                /// </summary>
                public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
                {
                    inheritedStates |=
                        DeviceState.DepthStencilState |
                        DeviceState.BlendState |
                        DeviceState.Material |
                        DeviceState.WorldTransform |
                        DeviceState.ViewTransform |
                        DeviceState.ProjectionTransform |
                        DeviceState.TextureTransform |
                        DeviceState.TextureStart;

                    var device = fp.Device;

                    device.RestoreStatesExcept(inheritedStates);

                    // draw in screen coordinates, matrices are ignored

                    Viewport viewport = device.Viewport;

                    float minDim = (float)Math.Min(viewport.Width, viewport.Height);
                    float dim = minDim * circleDiameterPercentage;
                    Matrix worldMatrix = Matrix.Scaling(dim, dim, 0);
                    worldMatrix.TranslationVector = new Vector3(viewport.Width / 2.0f, viewport.Height / 2.0f, 0.0f);

                    var rotateZ = _dataSource.RotateZ;
                    // The rotation is multiplied in before the scale and translation, so the
                    // circle spins about its own centre.
                    if (rotateZ != 0)
                        worldMatrix = Matrix.RotationZ(rotateZ) * worldMatrix;
                    
                    device.ViewTransform = Matrix.Identity;
                    device.ProjectionTransform = Matrix.OrthoOffCenterRH(0, viewport.Width, viewport.Height, 0, 0, 1);

                    device.Material = _materialDash;
                    device.SetTexture(0, _textureDash);

                    // The dash texture repeats minDim / 4 times, truncated and at least 1 (600
                    // gives 150), so dash spacing stays about the same in pixels whatever the
                    // viewport size.
                    float area = (float)Math.Max((int)(minDim / 4.0f), 1);
                    device.TextureTransform = Matrix.Scaling(area);

                    device.BlendState = device.StockBlendEnable;
                    // Blending plus the stock depth state keep the overlay drawn over the scene.
                    device.DepthStencilState = device.StockDepthAndWriteDisable;

                    return base.Render(fp, ref worldMatrix, inheritedStates);
                }

                public override void BuildRenderObjects()
                {
                    base.BuildRenderObjects();

                    // The texture is fetched only when missing; DestroyRenderObjects releases it
                    // and nulls it, so a later rebuild fetches it again.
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
            }
        }

        /// <summary>
        /// One circle per mode; its render target is created on the first XYZ drag and reused after
        /// that.
        /// </summary>
        private BoundingCircle _boundingCircle = new BoundingCircle();
        private IRenderTarget _renderBoundingCircle;
        private bool _boundingCircleVisible;
        private bool _rotateZ;
        /// <summary>
        /// Pointer angle around the viewport centre at the press, in radians; the baseline for Z
        /// rotation.
        /// </summary>
        private double _startAngle;
        private Matrix _startRotation;
        /// <summary>
        /// 0.5 degrees per pixel: a horizontal drag of 180 pixels turns the camera 90 degrees about
        /// Y.
        /// </summary>
        protected float _pixel2AngleCoeff = MathUtil.DegreesToRadians(0.5f);
        #endregion

        #region Construction

        public Rotate(ViewNavigator3DBase<TEngine> nav,
                      MouseButton defaultTrackBtn, 
                      string hintLMB,
                      string hintRMB) :
            base(nav, ViewCursors.Rotate, defaultTrackBtn)
        {
            LMBHint = hintLMB;
            RMBHint = hintRMB;
        }

        #endregion

        #region ViewModeBase methods

        /// <summary>
        /// Classifies the press using _anchorPos relative to the viewport centre, and saves the
        /// starting angle and camera rotation that every later move builds on.
        /// </summary>
        protected override bool StartTracking()
        {
            var engine = _nav.Engine;

            // initialize radius of the bounding circle:
            // check if the mouse position is outside the circle: if so, then rotate-z, otherwise regular rotation using X and Y.

            var vp = engine.Device.Viewport;

            double dX = _anchorPos.X - (double)vp.Width / 2.0;
            double dY = _anchorPos.Y - (double)vp.Height / 2.0;

            if (_nav.UserRotationMode == InteractiveRotationMode.XYZ)
            {
                try
                {
                    if (_renderBoundingCircle == null)
                        _renderBoundingCircle = _boundingCircle.CreateRenderTarget(engine);
                    _boundingCircle.RotateZ = 0;

                    // the bounding circle covers 80% of the smaller viewport dimension; if the mouse is outside of it, rotate-z.
                    // Otherwise, rotate-xy
                    float rad = circleDiameterPercentage * Math.Min(vp.Width, vp.Height);
                    // Compares squared lengths to avoid a square root; rad holds the diameter, so
                    // rad*rad/4 is the squared radius. Example on 800x600: rad is 480, the
                    // threshold is 57600; an anchor at (700, 300) gives 300 squared = 90000, which
                    // is larger, so Z rotation is chosen.
                    _rotateZ = rad * rad / 4.0f < dX * dX + dY * dY;
                    _boundingCircleVisible = true;
                    // The circle is attached on each XYZ drag start; EndTracking and Dispose
                    // detach it.
                    engine.RenderRoot.AddChild(_renderBoundingCircle);
                }
                catch (SharpDXException sdxe)
                {
                    // it may be due to lack of memory
                    Logger.LogMessage(LogMessageType.Error, sdxe.Message, sdxe);
                    // If the overlay cannot be created, the drag falls back to orbiting.
                    _rotateZ = false;
                }
            }
            else
                _rotateZ = false;

            // Computed in every mode, but only Z rotation reads it.
            _startAngle = Math.Atan2(dY, dX);
            _startRotation = _nav.Camera.Rotation;

            return true;
        }

        protected override void EndTracking(bool apply)
        {
            TEngine engine = _nav.Engine;

            // remove the bounding circle if it is shown
            if (_boundingCircleVisible && _renderBoundingCircle != null)
            {
                // Detaching here keeps the overlay from staying on screen after the drag, whether
                // or not the change is applied.
                engine.RenderRoot.RemoveChild(_renderBoundingCircle);
                _boundingCircleVisible = false;
            }

            base.EndTracking(apply);
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_isTrackingMouse)
            {
                System.Windows.Point curMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                var camera = _nav.Engine.Camera;
                if (_rotateZ)
                {
                    // rotating around Z axis
                    var vp = _nav.Engine.Device.Viewport;
                    double dX = curMousePos.X - vp.Width / 2.0;
                    double dY = curMousePos.Y - vp.Height / 2.0;
                    double p = Math.Atan2(dY, dX);
                    // The camera turns by the start angle minus the current angle, and the circle
                    // gets the opposite sign so its dashes follow the pointer.
                    float rotateZ = (float)(_startAngle - p);
                    camera.Rotation = _startRotation * Matrix.RotationZ(rotateZ);
                    _boundingCircle.RotateZ = -rotateZ;
                }
                else
                {
                    // rotating orbitally
                    camera.Rotation = _startRotation *
                        Matrix.RotationY((float)((curMousePos.X - _anchorPos.X) * _pixel2AngleCoeff)) *
                        Matrix.RotationX((float)((curMousePos.Y - _anchorPos.Y) * _pixel2AngleCoeff));
                }
                // Update is called after every rotation change, in either branch.
                camera.Update();
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Escape ends the drag without applying it; the key still reaches the base handler.
            if (e.Key == Key.Escape)
                EndTracking(false);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// If the circle is still attached, it is detached before its render target is disposed,
        /// and the field is nulled so a second Dispose skips this step.
        /// </summary>
        public override void Dispose()
        {
            if (_renderBoundingCircle != null)
            {
                TEngine engine = _nav.Engine;
                if (_boundingCircleVisible && engine != null)
                {
                    engine.RenderRoot.RemoveChild(_renderBoundingCircle);
                    _boundingCircleVisible = false;
                }
                _renderBoundingCircle.Dispose();
                _renderBoundingCircle = null;
            }
            base.Dispose();
        }

        #endregion
    }
}
