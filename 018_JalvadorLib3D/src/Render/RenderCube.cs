/*
 * Draws an axis-aligned cube of side 1 centred on the local origin as one triangle strip, and lets
 * it be picked by its corners. BuildRenderObjects gets a vertex buffer under a fixed key, fills it
 * once from the static vertex array, and DestroyRenderObjects releases it. Render and
 * RenderForHitTest both use that buffer, so BuildRenderObjects must run before either is called.
 * HitTest projects the eight corner entries to the screen and keeps the nearest one that passes
 * the depth test. RenderForHitTest draws the strip for picking: in a colour that identifies this
 * target, or flat-shaded with the corners also drawn as points.
 */
using System;

namespace Jalvador.Lib3D.Render
{
    public class RenderCube : RenderTarget, IHitTest
    {
        /// <summary>
        /// Null until BuildRenderObjects runs and null again after DestroyRenderObjects; Render
        /// dereferences it without a check.
        /// </summary>
        IRenderVertexBuffer _vertices;

        /// <summary>
        /// The 33 entries come in six groups, one for each face normal (+Z, -Z, +X, -X, +Y, -Y),
        /// and are read as one continuous strip; where an entry repeats the one before it, the
        /// triangles made with it have zero area. Entries 0–3 are the four z = +0.5 corners and
        /// entries 6–9 the four z = -0.5 corners; HitTest and the point pass in RenderForHitTest
        /// use these fixed index ranges, so reordering the array breaks picking.
        /// </summary>
        static PosAndNormal[] s_vertices = new PosAndNormal[]
        {
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  0,  1) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  0,  1) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  0,  1) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  0,  1) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  0,  1) },

            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  0, -1) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  0, -1) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  0, -1) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  0, -1) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  0, -1) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  0, -1) },

            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3( 1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3( 1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 1,  0,  0) },

            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3(-1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3(-1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3(-1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3(-1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3(-1,  0,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3(-1,  0,  0) },

            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f, -0.5f), Normal = new SharpDX.Vector3( 0,  1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f,  0.5f,  0.5f), Normal = new SharpDX.Vector3( 0,  1,  0) },

            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 0, -1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 0, -1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f,  0.5f), Normal = new SharpDX.Vector3( 0, -1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3( 0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3( 0, -1,  0) },
            new PosAndNormal() { Position = new SharpDX.Vector3(-0.5f, -0.5f, -0.5f), Normal = new SharpDX.Vector3( 0, -1,  0) }
        };
        /// <summary>
        /// A strip of n vertices yields n − 2 triangles, so 33 − 2 = 31; this is the primitive
        /// count for every strip draw here, not a count of strips.
        /// </summary>
        static int s_numStrips = s_vertices.Length - 2;

        public RenderCube(I3DEngine engine) : base(engine)
        { }

        /// <summary>
        /// No model object backs the cube.
        /// </summary>
        public override ISpatialObject DataOrigin => null;

        /// <summary>
        /// Draws all 31 triangles with the caller's local-to-world matrix and reports no states of
        /// its own, returning inheritedStates unchanged.
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref SharpDX.Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            RenderDevice d = fp.Device;
            // The world transform is left out of the restore because it is set two steps later.
            d.RestoreStatesExcept(inheritedStates | DeviceState.WorldTransform);

            _vertices.SetCurrent();
            d.WorldTransform = matLocalToWorld;
            d.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, s_numStrips);

            return inheritedStates;
        }

        public override void BuildRenderObjects()
        {
            if (_vertices == null)
            {
                // Every cube uses the same key, so the buffer returned here may already have been
                // filled by another cube; the IsBuilt check then skips refilling it.
                _vertices = Device.GetOrCreateVertexBuffer("vb cube");
            }

            if (_vertices.IsBuilt == false)
            {
                _vertices.Build(s_vertices, true);
            }
        }

        public override void DestroyRenderObjects()
        {
            if (_vertices != null)
            {
                // Clearing the field makes the next BuildRenderObjects fetch the buffer again
                // instead of using a released one.
                Device.Resources.ReleaseResourceObject(_vertices);
                _vertices = null;
            }
        }

        //target hit rules:
        // * only hits on the corners of the target

        public bool HitTest(HitTestParams parms, ref SharpDX.Matrix matLocalToScreen, HitResult hit)
        {
            if (Hidden)
            {
                return false;
            }

            //test for hits on corners first
            int found = -1;
            // Starting from the distance already stored in hit means a corner is taken only if it
            // lies closer on screen than any earlier hit recorded there.
            float minDist2 = hit.ViewSquaredDistance;
            for (int i = 0; i < 4; ++i)
            {
                SharpDX.Vector3 posProjected;
                parms.ViewPort.Project(ref s_vertices[i].Position, ref matLocalToScreen, out posProjected);
                float dX = posProjected.X - parms.HitWndPos.X;
                float dY = posProjected.Y - parms.HitWndPos.Y;
                // Squared screen distance, compared without a square root: a corner projected to
                // (103, 104) with the cursor at (100, 100) gives 3·3 + 4·4 = 25.
                float dist2 = dX * dX + dY * dY;
                if ((dist2 < minDist2) && parms.DepthTest(posProjected.X, posProjected.Y, posProjected.Z))
                {
                    minDist2 = dist2;
                    found = i;
                }
            }

            //test for hits on the remaining corners
            for (int i = 6; i < 10; ++i)
            {
                SharpDX.Vector3 posProjected;
                // Indices 4 and 5 are skipped because they repeat corners 3 and 6, which are
                // tested already.
                parms.ViewPort.Project(ref s_vertices[i].Position, ref matLocalToScreen, out posProjected);
                float dX = posProjected.X - parms.HitWndPos.X;
                float dY = posProjected.Y - parms.HitWndPos.Y;
                float dist2 = dX * dX + dY * dY;
                if ((dist2 < minDist2) && parms.DepthTest(posProjected.X, posProjected.Y, posProjected.Z))
                {
                    minDist2 = dist2;
                    found = i;
                }
            }

            if (found >= 0)
            {
                // The winning vertex index is passed as the hit part, together with its local
                // position and its squared screen distance.
                hit.Initialize(this, null, found, s_vertices[found].Position, minDist2);
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref SharpDX.Matrix matLocalToWorld)
        {
            // Draws nothing while the buffer has not been built.
            if (Hidden || (_vertices.IsBuilt == false))
            {
                return;
            }

            _vertices.SetCurrent();

            if (parms.Mode == HitMode.Object)
            {
                device.RestoreStatesExcept(DeviceState.WorldTransform | DeviceState.GlobalAmbient);
                device.WorldTransform = matLocalToWorld;

                // The ambient colour is derived from this target, so a pixel read back from the
                // pick image identifies the cube.
                device.GlobalAmbient = (SharpDX.Color4)device.GetColorFromRenderTarget(this);
                device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, s_numStrips);
            }
            else
            {
                // Outside object mode, the z-buffer write flag is kept unless the fill mode is
                // already Point, and smooth shading is excluded so it can be switched off below.
                device.RestoreStatesExcept(DeviceState.WorldTransform | (device.Fill == RenderDevice.FillMode.Point ? 0 : DeviceState.ZBufferWriteEnable) | DeviceState.SmoothShading);
                device.WorldTransform = matLocalToWorld;
                device.SmoothShading = false; //as flat as possible

                //always draw as triangles even for wirefame view styles
                device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, s_numStrips);

                // After the triangles, the eight corners (entries 0–3 and 6–9, the same ones
                // HitTest uses) are drawn as points; the fill mode is left set to Point
                // afterwards.
                if (device.Fill != RenderDevice.FillMode.Point)
                {
                    device.Fill = RenderDevice.FillMode.Point;
                    device.DrawPrimitives(RenderDevice.PrimitiveType.PointList, 0, 4);
                    device.DrawPrimitives(RenderDevice.PrimitiveType.PointList, 6, 4);
                }
            }
        }

        public void UpdateHitExtents(Extents2D hitArea, ref SharpDX.Viewport viewPort, ref SharpDX.Matrix matLocalToScreen, Extents3D hit)
        {
            // The cube adds nothing to the extents; the method only returns.
            if (Hidden)
            {
                return;
            }
        }
    }
}
