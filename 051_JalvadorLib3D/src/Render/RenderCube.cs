/*
 * Draws a fixed cube of edge length 1, centred on the local origin, as one static triangle strip
 * of 34 position-and-normal vertices, and lets a viewer pick its corners. BuildRenderObjects must
 * run before Render or RenderForHitTest, because both use the vertex buffer it obtains.
 * DestroyRenderObjects releases that buffer and clears the field, so a later build obtains it
 * again. HitTest and RenderForHitTest read the same static array and use entries 0–3 and 6–9 as
 * the eight distinct corners. No model object backs the cube, so every instance draws the same
 * geometry, placed only by the matrix passed to Render.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Jalvador.Lib3D.IOLib;
using Jalvador.Lib3D.Model;
using SharpDX;
using Data = Jalvador.Lib3D.Model.Cube;
using RenderObject = Jalvador.Lib3D.Render.RenderCube;
using RenderResourceParams = Jalvador.Lib3D.Render.ResourceOp<Jalvador.Lib3D.Render.RenderDevice>;

namespace Jalvador.Lib3D.Render
{
    public class RenderCube : RenderTarget, IHitTest
    {
        #region Private Fields

        /// <summary>
        /// Vertex buffer obtained under the fixed key "vb cube". It is null until
        /// BuildRenderObjects runs and again after DestroyRenderObjects.
        /// </summary>
        IRenderVertexBuffer _vertices;

        #endregion

        /// <summary>
        /// One strip covers all six faces, and each face's corners carry that face's normal. A
        /// vertex repeated where one face meets the next (entries 3 and 4, or 5 and 6) gives
        /// zero-area triangles that link the faces inside the single strip. Entries 0–3 are the
        /// four +Z corners and entries 6–9 the four −Z corners; the hit-test code depends on that
        /// order.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static PosAndNormal[] s_vertices = new PosAndNormal[] {
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f,  0.5f), Normal = new Vector3( 0,  0,  1)}, // 0
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f,  0.5f), Normal = new Vector3( 0,  0,  1)}, // 1
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f,  0.5f), Normal = new Vector3( 0,  0,  1)}, // 2 (3)
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f,  0.5f), Normal = new Vector3( 0,  0,  1)}, // 3 (2)
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f,  0.5f), Normal = new Vector3( 0,  0,  1)}, // 2 (3)
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f, -0.5f), Normal = new Vector3( 0,  0, -1)}, // 1
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f, -0.5f), Normal = new Vector3( 0,  0, -1)}, // 4 
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f, -0.5f), Normal = new Vector3( 0,  0, -1)}, // 0 (5)
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f, -0.5f), Normal = new Vector3( 0,  0, -1)}, // 2 (3)
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f, -0.5f), Normal = new Vector3( 0,  0, -1)}, // 5
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f, -0.5f), Normal = new Vector3( 0,  0, -1)}, // 5
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f, -0.5f), Normal = new Vector3( 1,  0,  0)}, // 4
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f, -0.5f), Normal = new Vector3( 1,  0,  0)}, // 0 (3)
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f,  0.5f), Normal = new Vector3( 1,  0,  0)}, // 1
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f, -0.5f), Normal = new Vector3( 1,  0,  0)}, // 2
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f,  0.5f), Normal = new Vector3( 1,  0,  0)}, // 3
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f,  0.5f), Normal = new Vector3( 1,  0,  0)}, // 3
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f,  0.5f), Normal = new Vector3(-1,  0,  0)}, // 0
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f,  0.5f), Normal = new Vector3(-1,  0,  0)}, // 1 (2)
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f, -0.5f), Normal = new Vector3(-1,  0,  0)}, // 4
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f,  0.5f), Normal = new Vector3(-1,  0,  0)}, // 3
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f, -0.5f), Normal = new Vector3(-1,  0,  0)}, // 5
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f, -0.5f), Normal = new Vector3(-1,  0,  0)}, // 5
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f, -0.5f), Normal = new Vector3( 0,  1,  0)}, // 0
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f, -0.5f), Normal = new Vector3( 0,  1,  0)}, // 4
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f, -0.5f), Normal = new Vector3( 0,  1,  0)}, // 1
                new PosAndNormal{ Position = new Vector3( 0.5f,  0.5f,  0.5f), Normal = new Vector3( 0,  1,  0)}, // 0
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f,  0.5f), Normal = new Vector3( 0,  1,  0)}, // 1 (3)
                new PosAndNormal{ Position = new Vector3(-0.5f,  0.5f,  0.5f), Normal = new Vector3( 0,  1,  0)}, // 1
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f,  0.5f), Normal = new Vector3( 0, -1,  0)}, // 2 (4)
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f,  0.5f), Normal = new Vector3( 0, -1,  0)}, // 2 (4)
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f,  0.5f), Normal = new Vector3( 0, -1,  0)}, // 3 (5)
                new PosAndNormal{ Position = new Vector3( 0.5f, -0.5f, -0.5f), Normal = new Vector3( 0, -1,  0)}, // 5
                new PosAndNormal{ Position = new Vector3(-0.5f, -0.5f, -0.5f), Normal = new Vector3( 0, -1,  0)}  // 5
            };          
        
        /// <summary>
        /// Primitive count for the strip: N strip vertices give N − 2 triangles, so the 34 entries
        /// give 32. This field must stay below s_vertices, because static initialisers run in
        /// textual order; placed above it, it would read a null array when the type is initialised.
        /// </summary>
        static int s_numStrips = s_vertices.Length - 2;

        public RenderCube(RenderDevice device)
            : base( device )
        {
        }

        /// <summary>
        /// The cube has no model object, so DataOrigin is always null.
        /// </summary>
        public override ISpatialObject DataOrigin
        {
            get { return null; }
        }

        /// <summary>
        /// Restores every device state except those in inheritedStates and the world transform,
        /// which is set just below, then draws the whole strip. It returns inheritedStates
        /// unchanged, because the cube sets nothing that later draws should inherit.
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            if (Hidden)
                return inheritedStates;

            var device = fp.Device;
            device.RestoreStatesExcept(inheritedStates | DeviceState.WorldTransform);
            // Binds the cube's buffer for the draw, which starts at vertex 0 of that buffer.
            _vertices.SetCurrent(0);
            device.WorldTransform = matLocalToWorld;
            device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, s_numStrips);
            return inheritedStates;
        }

        /// <summary>
        /// Repeated calls keep the buffer already obtained, and upload s_vertices only while the
        /// buffer reports IsBuilt as false.
        /// </summary>
        public override void BuildRenderObjects()
        {
            if (_vertices == null)
            {
                _vertices = Device.GetOrCreateVertexBuffer("vb cube");
            }

            if (!_vertices.IsBuilt)
            {
                _vertices.Build( s_vertices );
            }
        }

        public override void DestroyRenderObjects()
        {
            if (_vertices != null)
            {
                Device.Resources.ReleaseResourceObject( _vertices );
                _vertices = null;
            }
        }

        /// <summary>
        /// Picks the corner whose projected screen position lies nearest the hit window position,
        /// comparing only screen X and Y; Z is used only by parms.DepthTest. zBest starts at
        /// hit.ViewSquaredDistance, so a corner wins only if it is nearer than what the hit already
        /// holds. Example: with the cursor at (100,100), a corner projected to (103,104) gives d2 =
        /// 9 + 16 = 25, which replaces a stored 40 but not a stored 20. On success, hit receives
        /// this cube, the corner's index, its local position and its squared pixel distance.
        /// </summary>
        public bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
        {
            if (Hidden)
                return false;

            var best = -1;
            var zBest = hit.ViewSquaredDistance;

            for (int i = 0; i < 4; i++)
            {
                Vector3 pnt;
                parms.ViewPort.Project( ref s_vertices[i].Position, ref matLocalToScreen, out pnt );
                var dx  = pnt.X - parms.HitWndPos.X;
                var dy  = pnt.Y - parms.HitWndPos.Y;
                var d2  = dx * dx + dy * dy;
                if (d2 < zBest && parms.DepthTest( pnt.X, pnt.Y, pnt.Z ))
                {
                    zBest = d2;
                    best = i;
                }
            }

            // Entries 4 and 5 repeat corners 3 and 6, so this second loop resumes at 6 to test the
            // four −Z corners.
            for (int i = 6; i < 10; i++)
            {
                Vector3 pnt;
                parms.ViewPort.Project( ref s_vertices[i].Position, ref matLocalToScreen, out pnt );
                var dx  = pnt.X - parms.HitWndPos.X;
                var dy  = pnt.Y - parms.HitWndPos.Y;
                var d2  = dx * dx + dy * dy;
                if (d2 < zBest && parms.DepthTest( pnt.X, pnt.Y, pnt.Z ))
                {
                    zBest = d2;
                    best = i;
                }
            }

            if (best >= 0)
            {
                hit.Initialize( this, null, best,
                                s_vertices[best].Position, zBest );
                return true;
            }
            
            return false;
        }


        /// <summary>
        /// In object mode, the whole strip is drawn with the global ambient set to the colour the
        /// device derives for this target. In other modes, the faces are drawn flat-shaded with a
        /// read-only depth buffer and, unless the fill mode is already Point, the corners are drawn
        /// again as points.
        /// </summary>
        public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
        {
            if (Hidden || !_vertices.IsBuilt)
            {
                return;
            }
            _vertices.SetCurrent( 0 );

            if (parms.Mode == HitMode.Object)
            {
                device.RestoreStatesExcept( DeviceState.GlobalAmbient | DeviceState.WorldTransform);
                device.WorldTransform = matLocalToWorld;
                device.GlobalAmbient = (Color4)device.GetColorFromRenderTarget(this);
                device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, s_numStrips);
            }
            else
            {
                // FillMode joins the preserved states only when the current fill is not Point, so
                // the caller's fill mode is kept for the face draw below.
                device.RestoreStatesExcept(DeviceState.ZBufferReadOnly |
                    (device.Fill != RenderDevice.FillMode.Point ? DeviceState.FillMode : 0) | 
                    DeviceState.WorldTransform);

                device.WorldTransform = matLocalToWorld;
                device.SmoothShading = false;
                device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, s_numStrips);
                // The two PointList draws of four vertices each, from offsets 0 and 6, cover the
                // eight distinct corners and skip the duplicate entries 4 and 5.
                if (device.Fill != RenderDevice.FillMode.Point)
                {
                    device.Fill = RenderDevice.FillMode.Point;
                    device.DrawPrimitives(RenderDevice.PrimitiveType.PointList, 0, 4);
                    device.DrawPrimitives(RenderDevice.PrimitiveType.PointList, 6, 4);
                }
            }
        }

        public void UpdateHitExtents(Extents2D hitArea, 
            ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
        {
            if (Hidden)
            {
                return;
            }
        }
    }
}
