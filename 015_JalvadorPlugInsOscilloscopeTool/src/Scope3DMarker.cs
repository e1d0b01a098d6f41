/*
 * Draws three dashed guide lines that tie a 3D point to its axes. One runs from the Y axis to the
 * point's corner in the XY plane, one from the X axis to that corner, and one from that corner up
 * to the point. A line list inside the unit cube is scaled by Point in the world transform, and a
 * dash texture repeats along it according to the point's distance in pixels. The vertex buffer and
 * texture are acquired lazily in BuildRenderObjects and released in DestroyRenderObjects.
 */
using System;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Model;
using SharpDX;
using System.Drawing;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    class Scope3DMarker : Node
    {
        public Vector3 Point
        {
            get;
            set;
        }

        public override IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return (new Scope3DRenderMarker(this, engine));
        }
        
        private class Scope3DRenderMarker : RenderNode
        {
            public Scope3DRenderMarker(Scope3DMarker marker, I3DEngine engine) : base(marker, engine)
            {
                if (marker == null)
                    throw new ArgumentNullException(nameof(marker));

                _dataSource = marker;
            }

            public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
            {

                RenderDevice device = fp.Device;

                device.RestoreStatesExcept(inheritedStates | DeviceState.RS_DepthTest | DeviceState.RS_AntiAliased | DeviceState.RS_Lighting | DeviceState.TSS_TextureTransform | DeviceState.RS_CullMode);

                Single scale = _dataSource.Point.Length();
                // Scaling by Point stretches the unit segments: vertex (1,1,0) becomes (Px,Py,0),
                // and (1,1,1) becomes the point itself.
                device.WorldTransform = Matrix.Scaling(_dataSource.Point) * matLocalToWorld;
                // Texture coordinates run from 0 to 1 on each segment; this scale repeats the dash
                // about once per 16 pixels of the point's distance, and at least once. Example: a
                // distance of 1 at 0.005 world units per pixel gives 12.5 repeats.
                device.TextureTransform = Matrix.Scaling(Math.Max(1, scale / (16 * fp.CameraParameters.PixelToWorldScale)));
                device.Material = _materialDash;
                device.SetTexture(0, _textureDash);

                device.BlendState = device.StockBlendEnable;

                _vertices.SetCurrent(0);
                // The six vertices form three separate lines.
                device.DrawPrimitives(RenderDevice.PrimitiveType.LineList, 0, s_vertices.Length / 2);

                return base.Render(fp, ref matLocalToWorld, inheritedStates);
            }

            public override void BuildRenderObjects()
            {
                base.BuildRenderObjects();
                // Resources are fetched from the device by name or dash size, so a build after
                // DestroyRenderObjects acquires them again.
                if (_vertices == null)
                    _vertices = base.Device.GetOrCreateVertexBuffer("scope 3d render marker");

                if (!_vertices.IsBuilt)
                    _vertices.Build(s_vertices, true);

                if (_textureDash == null)
                    _textureDash = base.Device.GetOrCreateDashTexture(32);
            }

            public override void DestroyRenderObjects()
            {
                if (_vertices != null)
                {
                    base.Device.Resources.ReleaseResourceObject(_vertices);
                    _vertices = null;
                }
                if (_textureDash != null)
                {
                    base.Device.Resources.ReleaseResourceObject(_textureDash);
                    _textureDash = null;
                }
                base.DestroyRenderObjects();
            }

            /// <summary>
            /// White emissive color at full alpha; the dash texture supplies the pattern.
            /// </summary>
            private Material _materialDash = new Material()
            {
                Alpha = 1,
                Emissive = new Color3(1, 1, 1)
            };

            /// <summary>
            /// Pairs of endpoints in the unit box, each pair textured from 0 to 1 along its length.
            /// </summary>
            private static PosAndTexture[] s_vertices = new PosAndTexture[]
            {
                new PosAndTexture
                {
                    Position = new Vector3(0, 1, 0), TextureCoord = Vector2.Zero
                },
                new PosAndTexture
                {
                    Position = new Vector3(1, 1, 0), TextureCoord = Vector2.UnitX
                },
                new PosAndTexture
                {
                    Position = new Vector3(1, 0, 0), TextureCoord = Vector2.Zero
                },
                new PosAndTexture
                {
                    Position = new Vector3(1, 1, 0), TextureCoord = Vector2.UnitX
                },
                new PosAndTexture
                {
                    Position = new Vector3(1, 1, 0), TextureCoord = Vector2.Zero
                },
                new PosAndTexture
                {
                    Position = new Vector3(1, 1, 1), TextureCoord = Vector2.UnitX
                },
            };

            private Scope3DMarker _dataSource;

            private IRenderVertexBuffer _vertices;
            private IRenderTexture _textureDash;
        }
    }
}
