/*
 * Draws a screen-filling vertical colour gradient behind the scene as one two-triangle strip.
 * BuildRenderObjects must fetch and fill the vertex buffer before Render draws from it.
 * DestroyRenderObjects and Dispose release the buffer and clear the field, so a later build
 * fetches it again. Render switches the transforms to a pixel-space orthographic setup and returns
 * the caller's state set unchanged.
 */
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    public class RenderBkg : RenderTarget
    {
        public RenderBkg(I3DEngine engine) : base(engine) { }

        public override ISpatialObject DataOrigin
        {
            get { return null; }
        }

        /// <summary>
        /// Every device state except the listed ones is restored first. The listed ones are exactly
        /// the states this method sets below.
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            var device = fp.Device;
            device.RestoreStatesExcept(
                DeviceState.DepthStencilState | DeviceState.LightingEnable | DeviceState.FillMode |
                DeviceState.SmoothShading | DeviceState.Cull | DeviceState.WorldTransform |
                DeviceState.ViewTransform | DeviceState.ProjectionTransform);

            var viewport = device.Viewport;
            int width = viewport.Width;
            int height = viewport.Height;

            // Stretches the unit-square vertices to the viewport in pixels. For an 800x600
            // viewport, vertex (1,1) becomes (800,600), and z is scaled to 0.
            var matWorld = Matrix.Scaling(width, height, 0f);
            if (Device.IsPixelCentered)
            {
                // effectively align centers
                matWorld.TranslationVector = new Vector3(-0.5f, -0.5f, 0f);
            }
            device.WorldTransform = matWorld;
            device.ViewTransform = Matrix.Identity;
            // Top is 0 and bottom is height, so y grows downward and the y=0 vertices, which carry
            // the top colour, appear at the top of the screen.
            device.ProjectionTransform = Matrix.OrthoOffCenterRH(0, width, height, 0, 0, 1);

            device.LightingEnable = false;
            device.Fill = RenderDevice.FillMode.Solid;
            device.Cull = RenderDevice.CullMode.None;
            // Depth testing and writing are turned off so the background does not occlude anything
            // drawn after it.
            device.DepthStencilState = device.StockDepthAndWriteDisable;
            device.SmoothShading = true;
            _vbBkg.SetCurrent(0);
            device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, 2);
            return inheritedStates;
        }

        private static ColorBGRA s_cTop = new ColorBGRA(0xff000000);
        private static ColorBGRA s_cBottom = new ColorBGRA(0xff779097);

        /// <summary>
        /// The strip order (0,0),(0,1),(1,0),(1,1) gives two triangles that cover the unit square,
        /// with colour varying only along y.
        /// </summary>
        private static PosAndColor[] s_verticesBkg =
        {
            new PosAndColor {Position = new Vector3(0, 0, 0), Color = s_cTop},
            new PosAndColor {Position = new Vector3(0, 1, 0), Color = s_cBottom},
            new PosAndColor {Position = new Vector3(1, 0, 0), Color = s_cTop},
            new PosAndColor {Position = new Vector3(1, 1, 0), Color = s_cBottom}
        };

        IRenderVertexBuffer _vbBkg;

        /// <summary>
        /// The buffer is looked up by a fixed name and filled only while it is not yet built, so
        /// further calls do nothing.
        /// </summary>
        public override void BuildRenderObjects()
        {
            if (_vbBkg == null)
            {
                _vbBkg = Device.GetOrCreateVertexBuffer("vb background");
            }
            if (!_vbBkg.IsBuilt)
            {
                _vbBkg.Build(s_verticesBkg, true, null, null);
            }
        }

        public override void DestroyRenderObjects()
        {
            if (_vbBkg != null)
            {
                Device.Resources.ReleaseResourceObject(_vbBkg);
                _vbBkg = null;
            }
        }

        public override void Dispose()
        {
            if (_vbBkg != null)
            {
                Device.Resources.ReleaseResourceObject(_vbBkg);
                _vbBkg = null;
            }
            base.Dispose();
        }
    }
}
