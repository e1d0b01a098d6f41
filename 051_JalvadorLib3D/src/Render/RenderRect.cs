/*
 * Draws a filled rectangle in window pixels with an optional one-line border. It uses a vertex
 * buffer named "vb glass", whose first four vertices form a unit quad and whose next five trace
 * that quad's outline. Render scales the unit shape to Size and places it at Position under a
 * y-down orthographic projection. Both colors go through the material's emissive RGB and alpha,
 * with lighting off and blending on. BuildRenderObjects must run before Render, which uses the
 * buffer without checking it.
 */
using SharpDX;
using SMatrix = SharpDX.Matrix;
using SQuaternion = SharpDX.Quaternion;
using SVector3 = SharpDX.Vector3;
using SColor4 = SharpDX.Color4;
using System.Xml.Linq;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Protrudes the <see cref="DataOrigin"/> property to render a Rectangle.
	/// </summary>
	public class RenderRect : RenderTarget
	{
		IRenderVertexBuffer _vertices;
		Vector3 _pos;
		Vector2 _size;
		/// <summary>
		/// One material is reused for every draw; only Emissive and Alpha change, and the other
		/// components keep their zero defaults.
		/// </summary>
		Material _material;
		Color4 _color = new Color4();
		/// <summary>
		/// Zero by default, so no border is drawn until FrameColor is given a nonzero alpha.
		/// </summary>
		Color4 _frameColor = new Color4();

		public RenderRect( RenderDevice device )
			: base( device )
		{
			_material = new Material();
		}

		public void SetPos( int wndX, int wndY )
		{
			_pos.X = wndX;
			_pos.Y = wndY;
		}

		public Vector2 Position
		{
			get { return new Vector2( _pos.X, _pos.Y ); }
			set { _pos.X = value.X; _pos.Y = value.Y; }
		}

		public Vector2 Size
		{
			get { return _size; }
			set { _size = value; }
		}

		public Color4 Color
		{
			get { return _color; }
			set { _color = value; }
		}

		public Color4 FrameColor
		{
			get { return _frameColor; }
			set { _frameColor = value; }
		}

		/// <summary>
		/// Overridden to return an initial local-to-parent system
		/// (where <see cref="SetPos"/> must be interpreted).
		/// </summary>
		public override ISpatialObject DataOrigin { get { return null; } }

		/// <summary>
		/// Overridden to be able to render window's background.
		/// </summary>
		public override DeviceState Render( IFrameParameters fp, ref SMatrix matLocalToWorld, DeviceState inheritedStates )
		{
            // A zero or negative width or height draws nothing.
            if( Hidden || _size.X <= 0 || _size.Y <= 0) return inheritedStates;

			RenderDevice d = fp.Device;
			// The inherited states and the states set below are kept out of the restore.
			d.RestoreStatesExcept( inheritedStates | DeviceState.ViewTransform | DeviceState.ProjectionTransform | DeviceState.WorldTransform
                                    | DeviceState.LightingEnable | DeviceState.FillMode | DeviceState.DepthStencilState | DeviceState.BlendState | DeviceState.Material );

			Viewport vp = d.Viewport;
			// A size of (200,50) scales the unit quad to 200x50 pixels, and the zero z scale
			// flattens it.
			SMatrix m = SMatrix.Scaling( _size.X, _size.Y, 0 );
			// Half-pixel shift when the device centers pixels, as in RenderImage.
			float offset = Device.IsPixelCentered ? -0.5f : 0;
			m.TranslationVector = _pos + new Vector3( offset, offset, 0 );
			d.WorldTransform = m;
			d.ViewTransform = SMatrix.Identity; // This rectangle does not need any camera (identity transformations on the points).
			d.ProjectionTransform = SMatrix.OrthoOffCenterRH( 0, vp.Width, vp.Height, 0, 0, 1 );
			d.DefaultDepthStencilState = d.StockDepthAndWriteDisable;
			d.LightingEnable = false;
			d.Fill = RenderDevice.FillMode.Solid;
			d.BlendState = d.StockBlendEnable;
			_vertices.SetCurrent( 0 );
			// The fill color's RGB becomes the emissive color, and its alpha becomes the material
			// alpha used for blending.
			_material.Emissive = (Color3)_color;
			_material.Alpha = _color.Alpha;
			d.Material = _material;
			d.DrawPrimitives( RenderDevice.PrimitiveType.TriangleStrip, 0, 2 );
			// The border is drawn only when its alpha is not zero.
			if( _frameColor.Alpha != 0 )
			{
				_material.Emissive = (Color3)_frameColor;
				_material.Alpha = _frameColor.Alpha;
				d.Material = _material;
				// Four lines starting at vertex 4 use vertices 4 to 8: (0,0), (0,1), (1,1), (1,0)
				// and back to (0,0), which closes the border.
				d.DrawPrimitives( RenderDevice.PrimitiveType.LineStrip, 4, 4 );
			}
			return inheritedStates;
		}

        public override void BuildRenderObjects()
        {
            // The buffer is looked up on every call but filled only the first time.
            _vertices = Device.GetOrCreateVertexBuffer( "vb glass" );
            if( !_vertices.IsBuilt ) _vertices.Build( s_Vertices, true, null, null );
        }

        public override void DestroyRenderObjects()
        {
            if( _vertices != null )
            {
                Device.Resources.ReleaseResourceObject( _vertices );
                _vertices = null;
            }
        }

        /// <summary>
        /// Only the base is disposed; the vertex buffer is released by DestroyRenderObjects.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Vertices 0 to 3 are the strip quad, 4 to 8 the closed outline, all with normal +z.
        /// </summary>
        static PosAndNormal[] s_Vertices = new PosAndNormal[]{
            new PosAndNormal() { Position = new Vector3( 0, 0, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 0, 1, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 1, 0, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 1, 1, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 0, 0, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 0, 1, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 1, 1, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 1, 0, 0 ), Normal = new Vector3( 0, 0, 1 ) },
            new PosAndNormal() { Position = new Vector3( 0, 0, 0 ), Normal = new Vector3( 0, 0, 1 ) },

        };
    }
}
