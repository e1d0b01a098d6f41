/*
 * Draws a texture as a screen-aligned quad at its native pixel size. BuildRenderObjects must run
 * before Render to obtain the shared four-vertex strip. Render sets an orthographic pixel
 * projection and a world matrix that scales the unit quad to the texture size and moves it to the
 * position. It then draws with lighting off, blending on and an emissive white material. The
 * Texture setter adds and releases textures in the device's resource list.
 */
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Render
{
    public class RenderImage : RenderTarget
    {
        IRenderVertexBuffer _vertices;
        Vector3 _pos;
        IRenderTexture _texture;
        /// <summary>
        /// Only emissive white and full alpha are set; Render disables lighting before drawing with
        /// this material.
        /// </summary>
        Material _material = new Material { Alpha = 1, Emissive = new Color3(1, 1, 1) };
        /// <summary>
        /// Unit square in the z = 0 plane, ordered as a two-triangle strip, with texture
        /// coordinates equal to the x and y of each position.
        /// </summary>
        private static PosAndTexture[] s_Vertices = {
            new PosAndTexture { Position = new Vector3(0, 0, 0), TextureCoord = new Vector2(0, 0) },
            new PosAndTexture { Position = new Vector3(0, 1, 0), TextureCoord = new Vector2(0, 1) },
            new PosAndTexture { Position = new Vector3(1, 0, 0), TextureCoord = new Vector2(1, 0) },
            new PosAndTexture { Position = new Vector3(1, 1, 0), TextureCoord = new Vector2(1, 1) },
        };

        public RenderImage(I3DEngine engine) : base(engine) { }

        public void SetPos(int wndX, int wndY)
        {
            _pos.X = wndX;
            _pos.Y = wndY;
        }

        public Vector2 Position
        {
            get { return new Vector2(_pos.X, _pos.Y); }
            set
            {
                _pos.X = value.X;
                _pos.Y = value.Y;
            }
        }

        public IRenderTexture Texture
        {
            get => _texture;
            set
            {
                // The previous texture is released before the new one is stored; assigning the
                // same instance again releases it and then adds it back.
                if (_texture != null) Device.Resources.ReleaseResourceObject(_texture);
                _texture = value;
                // The resource name is built from the hash code cast to uint, so it prints without
                // a sign.
                if (_texture != null) Device.Resources.AddResource(_texture, $"texture {(uint)_texture.GetHashCode()}");
            }
        }

        public override ISpatialObject DataOrigin => null;

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            if (_texture != null)
            {
                // local device
                var d = fp.Device;

                // restore default
                d.RestoreStatesExcept(DeviceState.DepthStencilState | DeviceState.BlendState | DeviceState.Material
                    | DeviceState.LightingEnable | DeviceState.FillMode
                    | DeviceState.WorldTransform | DeviceState.ViewTransform | DeviceState.ProjectionTransform
                    | DeviceState.TextureTransform | DeviceState.TextureStart);

                var vp = d.Viewport;

                // quad for texture
                int w = _texture.Width;
                int h = _texture.Height;
                // Scaling the unit quad by the texture size gives w×h pixels; e.g. a 64×32 texture
                // at (10, 20) with no offset covers x 10..74 and y 20..52. The z scale of 0
                // flattens depth.
                var m = Matrix.Scaling(w, h, 0);
                // When the device is pixel-centred, the quad shifts half a pixel left and up.
                var offs = Device.IsPixelCentered ? -0.5f : 0.0f;
                m.TranslationVector = _pos + new Vector3(offs, offs, 0);
                d.WorldTransform = m;
                d.ViewTransform = Matrix.Identity;
                // Top at 0 and bottom at viewport height make y grow downward, matching the window
                // coordinates used by SetPos.
                d.ProjectionTransform = Matrix.OrthoOffCenterRH(0, vp.Width, vp.Height, 0, 0, 1);
                d.TextureTransform = Matrix.Identity;
                d.DepthStencilState = d.StockDepthAndWriteDisable;

                d.LightingEnable = false;
                d.Fill = RenderDevice.FillMode.Solid;
                d.BlendState = d.StockBlendEnable;

                d.Material = _material;

                d.SetTexture(0, _texture);

                _vertices.SetCurrent(0);
                // Two triangles from the four strip vertices, starting at vertex 0.
                d.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, 2);

            }
            return inheritedStates;
        }

        /// <summary>
        /// Fetches the buffer named "vb image" once; it is built from the static vertices only if
        /// the device's buffer is not yet built.
        /// </summary>
        public override void BuildRenderObjects()
        {
            // get device object
            if (_vertices == null)
                _vertices = Device.GetOrCreateVertexBuffer("vb image");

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

        /// <summary>
        /// Releases the texture from the device resources before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_texture != null)
            {
                Device.Resources.ReleaseResourceObject(_texture);
                _texture = null;
            }
            base.Dispose();
        }
    }
}
