/*
 * Draws a filled rectangle in window pixels, with an optional outline. The position, size and
 * colour properties call the engine's SetModified only when a value actually changes. Render
 * scales a shared unit quad to the size and projects it onto the viewport with y growing downward.
 * It draws the fill, then the frame, each as unlit emissive colour with blending.
 * BuildRenderObjects must run first to obtain the vertex buffer.
 */
using System.Drawing;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    public class RenderRect : RenderTarget
    {
        IRenderVertexBuffer _vertices;
        Vector3 _pos;
        Vector2 _size;
        Material _material;
        Color4 _color;
        Color4 _frameColor;
        /// <summary>
        /// The first four vertices form the unit square as a triangle strip. The next five walk its
        /// corners and return to the start, so a line strip closes the outline. All normals face
        /// +z.
        /// </summary>
        private static PosAndNormal[] s_Vertices = {
            new PosAndNormal { Position = new Vector3(0, 0, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(0, 1, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(1, 0, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(1, 1, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(0, 0, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(0, 1, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(1, 1, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(1, 0, 0), Normal = new Vector3(0, 0, 1) },
            new PosAndNormal { Position = new Vector3(0, 0, 0), Normal = new Vector3(0, 0, 1) },
        };

        public RenderRect(I3DEngine engine) : base(engine) { _material = new Material(); }

        public void SetPos(int wndX, int wndY)
        {
            // The change test keeps the engine from being marked modified when the position is
            // unchanged.
            if ((_pos.X != wndX) || (_pos.Y != wndY))
            {
                _pos.X = wndX;
                _pos.Y = wndY;
                Engine.SetModified();
            }
        }

        public Vector2 Position
        {
            get { return new Vector2(_pos.X, _pos.Y); }
            set
            {
                if ((_pos.X != value.X) || (_pos.Y != value.Y))
                {
                    _pos.X = value.X;
                    _pos.Y = value.Y;
                    Engine.SetModified();
                }
            }
        }

        public Vector2 Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    Engine.SetModified();
                }
            }
        }

        public Color4 Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    Engine.SetModified();
                }
            }
        }

        public Color4 FrameColor
        {
            get { return _frameColor; }
            set
            {
                if (_frameColor != value)
                {
                    _frameColor = value;
                    Engine.SetModified();
                }
            }
        }

        public override ISpatialObject DataOrigin => null;

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // A width or height of zero or less draws nothing and leaves the device states
            // untouched.
            if (_size.X > 0 && _size.Y > 0)
            {
                // local device
                var d = fp.Device;

                // restore default
                d.RestoreStatesExcept(inheritedStates
                    | DeviceState.ViewTransform | DeviceState.ProjectionTransform | DeviceState.WorldTransform 
                    | DeviceState.LightingEnable | DeviceState.FillMode
                    | DeviceState.DepthStencilState | DeviceState.BlendState 
                    | DeviceState.Material);

                var vp = d.Viewport;
                // E.g. size (100, 40) at position (10, 10) with no offset covers x 10..110 and y
                // 10..50; the z scale of 0 flattens depth.
                var m = Matrix.Scaling(_size.X, _size.Y, 0);
                var offs = Device.IsPixelCentered ? -0.5f : 0.0f;
                m.TranslationVector = _pos + new Vector3(offs, offs, 0);
                d.WorldTransform = m;
                d.ViewTransform = Matrix.Identity;
                d.ProjectionTransform = Matrix.OrthoOffCenterRH(0, vp.Width, vp.Height, 0, 0, 1);
                d.DefaultDepthStencilState = d.StockDepthAndWriteDisable;

                d.LightingEnable = false;
                d.Fill = RenderDevice.FillMode.Solid;
                d.BlendState = d.StockBlendEnable;

                _vertices.SetCurrent(0);

                // The fill colour goes into Emissive and its alpha into Alpha; every other field
                // of _material stays zero from construction.
                _material.Emissive = (Color3)_color;
                _material.Alpha = _color.Alpha;
                d.Material = _material;
                d.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, 2);

                // A frame colour with zero alpha skips the outline; the default Color4 has zero
                // alpha, so no frame is drawn until FrameColor is set.
                if (_frameColor.Alpha != 0f) // draw frame
                {
                    _material.Emissive = (Color3)_frameColor;
                    _material.Alpha = _frameColor.Alpha;
                    d.Material = _material;
                    // Four line segments through vertices 4 to 8 trace the outline back to its
                    // start.
                    d.DrawPrimitives(RenderDevice.PrimitiveType.LineStrip, 4, 4);
                }

            }
            return inheritedStates;
        }

        /// <summary>
        /// Unlike RenderImage, this fetches the shared "vb glass" buffer on every call, and builds
        /// it only if it is not yet built.
        /// </summary>
        public override void BuildRenderObjects()
        {
            _vertices = Device.GetOrCreateVertexBuffer("vb glass");
            if (!_vertices.IsBuilt)
            {
                _vertices.Build(s_Vertices);
            }
        }

        public override void DestroyRenderObjects()
        {
            if (_vertices != null)
            {
                Device.Resources.ReleaseResourceObject(_vertices);
                _vertices = null;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

}
