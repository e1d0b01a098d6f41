/*
 * A coordinate-triad node with red, green and blue arrow children for the X, Y and Z axes.
 * UpdateArrows puts all three at the origin of a given matrix and points them along its
 * transformed basis vectors, but leaves them zero length. The render target calls UpdateArrowsSize
 * each frame, which sets the arrow length from the view size in pixels times the pixel-to-world
 * scale. The triad therefore keeps a bounded on-screen size as the camera changes.
 */
using System;
using System.Linq;
using SharpDX;
using Render = Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
    public class XYZ : Node
    {
        /// <summary>
        /// The arrow length used for the current endpoints; 0 means it has to be recomputed.
        /// </summary>
        private float _lastArrowSize;

        public SharpDX.Matrix Transform { get; private set; }

        /// <summary>
        /// Field initializers run before the constructor body, so the axes exist by the time they
        /// are added as children.
        /// </summary>
        protected XYZAxis _axisX = new XYZAxis((Color4)Color.Red);
        protected XYZAxis _axisY = new XYZAxis((Color4)Color.Green);
        protected XYZAxis _axisZ = new XYZAxis((Color4)Color.Blue);

        public XYZ () : base()
        {
            AddChild(_axisX);
            AddChild(_axisY);
            AddChild(_axisZ);
        }

        public void UpdateArrows (ref SharpDX.Matrix transform)
        {
            Transform = transform;

            var o = transform.TranslationVector;
            // Start equals end, so each arrow has zero length until the next UpdateArrowsSize.
            _axisX.StartPoint = _axisX.EndPoint = o;
            _axisY.StartPoint = _axisY.EndPoint = o;
            _axisZ.StartPoint = _axisZ.EndPoint = o;

            // TransformNormal ignores translation but keeps scale. A matrix that scales by 2
            // therefore gives arrows twice as long, since the length below multiplies the
            // direction.
            _axisX.Direction = Vector3.TransformNormal(Vector3.UnitX, transform);
            _axisY.Direction = Vector3.TransformNormal(Vector3.UnitY, transform);
            _axisZ.Direction = Vector3.TransformNormal(Vector3.UnitZ, transform);

            // Zero differs from any nonzero size, which forces the next frame to set the
            // endpoints.
            _lastArrowSize = 0;
        }

        private void UpdateArrowsSize (Render.IFrameParameters fp)
        {
            float k = CalcArrowSize (fp);

            // Endpoints are rewritten only when the size differs from the one used last.
            if (_lastArrowSize != k)
            {
                _lastArrowSize = k;
                _axisX.EndPoint = _axisX.StartPoint + _axisX.Direction * k;
                _axisY.EndPoint = _axisY.StartPoint + _axisY.Direction * k;
                _axisZ.EndPoint = _axisZ.StartPoint + _axisZ.Direction * k;
            }
        }

        protected virtual float CalcArrowSize (Render.IFrameParameters fp)
        {
            var cameraParams = fp.CameraParameters;
            // Half the smaller view side over 8, clamped to 15..30 pixels, then scaled to world
            // units. An 800x600 view gives 600/16 = 37.5, clamped to 30. A 160x120 view gives 7.5,
            // raised to 15.
            return Math.Min(30, Math.Max(15, Math.Min(cameraParams.ViewSize.Width, cameraParams.ViewSize.Height) / 16)) * cameraParams.PixelToWorldScale;
        }

        public override Render.IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new RenderXYZ(this, engine);
        }

        protected class XYZAxis : Axis
        {
            private Render.Material _material;
            private Vector3 _direction;

            public Vector3 Direction
            {
                get { return _direction; }
                set
                {
                    // SetModified is called only on a real change, so setting an equal direction
                    // each frame costs nothing.
                    if (!_direction.Equals (ref value))
                    {
                        _direction = value;
                        SetModified ();
                    }
                }
            }

            public XYZAxis (Color4 color)
            {
                _material = new Render.Material
                {
                    Alpha = color.Alpha,
                    Diffuse = (Color3)color,
                };

                // Tip and shaft sizes are given in pixels.
                TipLengthInPixels = 15.0f;
                TipWidthInPixels = 10.0f;
                WidthInPixels = 5;
            }

            public override Render.IRenderTarget CreateRenderTarget(I3DEngine engine)
            {
                return new RenderXYZAxis(this, engine);
            }

            private class RenderXYZAxis : Render.RenderAxis
            {
                private XYZAxis _axis;

                public RenderXYZAxis (XYZAxis axis, I3DEngine engine)
                    : base (axis, engine)
                {
                    _axis = axis;
                }

                public override Render.DeviceState Render (Render.IFrameParameters fp, ref SharpDX.Matrix matTransform, Render.DeviceState inheritedStates)
                {
                    fp.Device.Material = _axis._material;
                    // Adds the Material flag to the inherited states because
                    // this node has just set the device material.
                    return base.Render (fp, ref matTransform, inheritedStates | Jalvador.Lib3D.Render.DeviceState.Material);
                }
            }
        }

        private class RenderXYZ : Render.RenderNode
        {
            private XYZ _xyz;

            public RenderXYZ (XYZ xyz, I3DEngine engine)
                : base (xyz, engine)
            {
                _xyz = xyz;
            }

            public override Render.DeviceState Render (Render.IFrameParameters fp, ref SharpDX.Matrix matLocalToWorld, Render.DeviceState inheritedStates)
            {
                // Arrow lengths are refreshed before the base render, so this frame's camera
                // parameters are used.
                _xyz.UpdateArrowsSize (fp);
                return base.Render (fp, ref matLocalToWorld, inheritedStates);
            }
        }
    }
}
