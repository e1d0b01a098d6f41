/*
 * Builds a grid of lines over the unit square in the z = 0 plane and draws it with one colored
 * material. The constructor fills the vertex array once. BuildRenderObjects must run before
 * Render, because it uploads that array into a device vertex buffer. Render then binds the buffer,
 * sets the world transform and material, and turns on blending only for a non-opaque color.
 */
using System;
using SharpDX.Direct3D11;

namespace Jalvador.Lib3D.Render
{
    public class RenderGrid : RenderTarget
    {
        private int _numX;
        private int _numY;
        private PosAndNormal[] _data;
        private IRenderVertexBuffer _vertices;

        /// <summary>
        /// Combines the material's emissive color with its alpha; the setter stores the RGB part
        /// and the alpha separately, so reading it back gives the same four values.
        /// </summary>
        public SharpDX.Color4 Color
        {
            get
            {
                return new SharpDX.Color4(this._material.Emissive, this._material.Alpha);
            }
            set
            {
                this._material.Emissive = (SharpDX.Color3)value;
                this._material.Alpha = value.Alpha;
            }
        }

        /// <summary>
        /// Opaque white by default, which leaves blending off in Render.
        /// </summary>
        private Material _material= new Material()
        {
            Emissive = SharpDX.Color3.White,                
            Alpha =1.0f
        };

        public RenderGrid(I3DEngine engine, int numX, int numY)
            : base(engine)
        {
            if (numX <= 0)
            {
                throw new ArgumentOutOfRangeException("numX");
            }
            if (numY <= 0)
            {
                throw new ArgumentOutOfRangeException("numY");
            }

            this._numX = numX;
            this._numY = numY;

            int iData = 0;

            // Each line takes two vertices: numX + 1 lines at y = i / numX and numY + 1 lines at x
            // = i / numY. For numX = 2 and numY = 3 that is 3 + 4 lines and 14 vertices, matching
            // 2 * (2 + 3 + 2).
            this._data = new PosAndNormal[2 * (numX + numY + 2)];
            for (int i = 0; i <= numX; ++i)
            {
                float x = ((float)i) / numX;
                this._data[iData++] = new PosAndNormal { Position = new SharpDX.Vector3(0, x, 0) };
                this._data[iData++] = new PosAndNormal { Position = new SharpDX.Vector3(1, x, 0) };
            }

            for (int i = 0; i <= numY; ++i)
            {
                float y = ((float)i) / numY;
                this._data[iData++] = new PosAndNormal { Position = new SharpDX.Vector3(y, 0, 0) };
                this._data[iData++] = new PosAndNormal { Position = new SharpDX.Vector3(y, 1, 0) };
            }
        }

        // the node from which this target was created
        public override ISpatialObject DataOrigin { get { return null; } }

        public override DeviceState Render(IFrameParameters fp, ref SharpDX.Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            RenderDevice device = fp.Device;

            // Only an alpha of exactly 1 counts as opaque; any other value adds BlendState to the
            // kept states and switches on the stock blend state.
            bool bEnableAlpha = this._material.Alpha != 1.0f;

			inheritedStates |= DeviceState.Material | DeviceState.WorldTransform;
            inheritedStates |= bEnableAlpha ? DeviceState.BlendState : 0;
                
			// Device states outside the mask are reset before this grid sets its own, and the
			// widened mask is returned to the caller.
			device.RestoreStatesExcept(inheritedStates);
			
			this._vertices.SetCurrent();
			
			device.WorldTransform = matLocalToWorld;

			device.Material = this._material;

            if (bEnableAlpha)
            {
                device.BlendState = device.StockBlendEnable;
            }
			
			// The count is in lines, half the vertex count.
			device.DrawPrimitives(RenderDevice.PrimitiveType.LineList, 0, _data.Length / 2);

            return inheritedStates;
        }


        public override void BuildRenderObjects()
        {
            if (this._vertices == null)
            {
                // The key depends only on the counts, so grids with equal counts share one buffer,
                // and the data is uploaded only while it is not built.
                string key = string.Format("vb grid {0}x{1}", this._numX, this._numY);
                this._vertices = this.Device.GetOrCreateVertexBuffer(key);
            }

            if (!this._vertices.IsBuilt)
            {
                this._vertices.Build(this._data, true, null, null);
            }
        }

        public override void DestroyRenderObjects()
        {
            if (this._vertices != null)
            {
                this.Device.Resources.ReleaseResourceObject(this._vertices);
                this._vertices = null;
            }
        }
    }
}
