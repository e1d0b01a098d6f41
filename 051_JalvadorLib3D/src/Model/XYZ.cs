/*
 * Shows a coordinate frame as three coloured arrows (red X, green Y, blue Z) attached as child
 * nodes. UpdateArrows takes a transform, puts every arrow at its origin with zero length, and sets
 * each arrow's direction from the transform's axes. While rendering, RenderXYZ resizes the arrows
 * on each frame so they keep a screen size between 15 and 30 pixels. XYZAxis gives each arrow its
 * own material and sets it on the device before drawing.
 */
using System;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
    /// <summary>
    /// Отображение осей координат X, Y, Z в точке
    /// </summary>
    public class XYZ : Node
	{
        public SharpDX.Matrix Transform
        {
            get;
            private set;
        }

        protected XYZAxis _axisX = new XYZAxis((Color4)Color.Red);
        protected XYZAxis _axisY = new XYZAxis((Color4)Color.Green);
        protected XYZAxis _axisZ = new XYZAxis((Color4)Color.Blue);

        public XYZ()
        {
            this.AddChild(_axisX);
            this.AddChild(_axisY);
            this.AddChild(_axisZ);
        }

        /// <summary>
        /// Обновляет стрелки
        /// </summary>
        public void UpdateArrows(ref Matrix transform)
        {
            Transform = transform;

            // Translation becomes the shared start point. Start and end are made equal so the
            // arrows have zero length until the next render sets their length.
            var point = transform.TranslationVector;
            
            _axisX.StartPoint = _axisX.EndPoint = point;
            _axisY.StartPoint = _axisY.EndPoint = point;
            _axisZ.StartPoint = _axisZ.EndPoint = point;

            // TransformNormal ignores translation, so each direction is the transform's basis axis
            // including any scale.
            _axisX.Direction = Vector3.TransformNormal(Vector3.UnitX, transform);
            _axisY.Direction = Vector3.TransformNormal(Vector3.UnitY, transform);
            _axisZ.Direction = Vector3.TransformNormal(Vector3.UnitZ, transform);

            // Setting this to zero forces the next UpdateArrowsSize to apply lengths for the new
            // directions, unless the computed size is itself zero.
            _lastArrowSize = 0;
        }

        float _lastArrowSize;

        /// <summary>
        /// Обновляет длину стрелок
        /// </summary>
        private void UpdateArrowsSize(IFrameParameters fp)
        {
            var size = CalcArrowSize(fp);

            // Endpoints are rewritten only when the size changes, so an unchanged view does not
            // touch the arrows.
            if(_lastArrowSize != size)
            {
                _lastArrowSize = size;

                _axisX.EndPoint = _axisX.StartPoint + _axisX.Direction * size;
                _axisY.EndPoint = _axisY.StartPoint + _axisY.Direction * size;
                _axisZ.EndPoint = _axisZ.StartPoint + _axisZ.Direction * size;
            }
        }

        /// <summary>
        /// Вычисляет длину стрелок для координатного отображения
        /// </summary>
        protected virtual float CalcArrowSize(IFrameParameters fp)
        {
            var cp = fp.CameraParameters;
            // Takes one sixteenth of the smaller view side, kept between 15 and 30 pixels, then
            // converts it to world units. Example: 800x600 gives 37.5 and so 30 pixels; 160x120
            // gives 7.5 and so 15 pixels.
            return (float)Math.Min(30, Math.Max(15, Math.Min(cp.ViewSize.Width, cp.ViewSize.Height) / 16)) * cp.PixelToWorldScale;
        }

        public override IRenderTarget CreateRendererTarget(RenderDevice device)
        {
            return new RenderXYZ(this, device);
        }

        /// <summary>
        /// Одна координата
        /// </summary>
        protected class XYZAxis : Axis
        {
            Material _material;
            Vector3 _direction;

            public Vector3 Direction
            {
                get
                {
                    return _direction;
                }
                set
                {
                    _direction = value;
                    // Bumps the inherited write counter so the change is seen as a change to the
                    // axis.
                    _writeID++;
                }
            }
            public XYZAxis(Color4 color)
            {
                _material = new Material
                {
                    Alpha = color.Alpha,
                    Diffuse = (Color3)color
                };

                this.TipLengthInPixels = 15;
                this.TipWidthInPixels = 10;
                this.WidthInPixels = 5;
            }

            public override IRenderTarget CreateRendererTarget(RenderDevice device)
            {
                return new RenderXYZAxis(this, device);
            }

            class RenderXYZAxis : RenderAxis
            {
                XYZAxis _axis;

                public RenderXYZAxis(XYZAxis axis, RenderDevice device)
                    : base(axis, device)
                {
                    _axis = axis;
                }

                public override DeviceState Render(IFrameParameters fp, ref Matrix matTransform, DeviceState inheritedStates)
                {
                    // Sets this arrow's colour on the device, and adds the WorldTransform and
                    // Material flags to the states passed to the base renderer.
                    fp.Device.Material = _axis._material;
                    return base.Render(fp, ref matTransform, inheritedStates | DeviceState.WorldTransform | DeviceState.Material);
                }
            }
        }

        class RenderXYZ : RenderNode
        {
            XYZ _xyz;

            public RenderXYZ(XYZ xyz, RenderDevice device)
                : base(xyz, device)
            {
                _xyz = xyz;
            }

            public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
            {
                // Arrow lengths are updated from the current frame's camera before the node and
                // its arrow children render.
                _xyz.UpdateArrowsSize(fp);

                return base.Render(fp, ref matLocalToWorld, inheritedStates);
            }
        }
	}
}
