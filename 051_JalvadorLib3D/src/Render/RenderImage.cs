/*
 * Draws a texture as a flat rectangle in window pixel coordinates. Assigning Texture registers the
 * new texture with the device resources and releases the previous one. BuildRenderObjects fetches
 * a vertex buffer named "vb image" holding a unit quad, which Render scales to the texture's width
 * and height and moves to the stored position under an orthographic projection whose y axis points
 * down. Render uses the vertex buffer without checking it, so BuildRenderObjects has to run before
 * the first visible draw.
 */
using System;
using SharpDX;
using SMatrix = SharpDX.Matrix;
using SQuaternion = SharpDX.Quaternion;
using SVector3 = SharpDX.Vector3;
using System.Xml.Linq;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Protrudes the <see cref="DataOrigin"/> property to render an image (a texture).
	/// </summary>
	public class RenderImage : RenderTarget
	{
		/// <summary>
		/// Unit-quad buffer obtained from the device by name, so every image asking for "vb image"
		/// gets the same buffer.
		/// </summary>
		IRenderVertexBuffer _vertices;
		/// <summary>
		/// Only X and Y are ever set; Z stays 0 and passes through as the z of the translation.
		/// </summary>
		Vector3 _pos;
		IRenderTexture _texture;

		public RenderImage( RenderDevice device )
			: base( device )
		{
		}

		/// <summary>
		/// The coordinates are pixels in the viewport, with (0,0) at the top-left corner because of
		/// the projection set in Render.
		/// </summary>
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

		public IRenderTexture Texture
		{
			get { return _texture; }
			set
			{
				// The old texture is released before the new one is stored; assigning null only
				// releases.
				if( _texture != null ) Device.Resources.ReleaseResourceObject( _texture );
				_texture = value;
				// The resource key is built from the hash code, e.g. "texture 12345".
				if( _texture != null ) Device.Resources.AddResource( _texture, String.Format( "texture {0}", _texture.GetHashCode() ) );
			}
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
			// With no texture there is nothing to draw, and the inherited states are passed on
			// unchanged.
			if( Hidden || _texture == null ) return inheritedStates;

			RenderDevice d = fp.Device;
			d.RestoreStatesExcept( DeviceState.DepthStencilState | DeviceState.BlendState | DeviceState.LightingEnable | DeviceState.FillMode
									| DeviceState.WorldTransform | DeviceState.ViewTransform | DeviceState.ProjectionTransform | DeviceState.TextureTransform | DeviceState.Texture0 );

			Viewport vp = d.Viewport;
			int w = _texture.Width;
			int h = _texture.Height;
			// A 64x32 texture scales the unit quad to 64x32 pixels; the zero z scale flattens it
			// onto z = 0.
			Matrix m = Matrix.Scaling( w, h, 0 );
			// When the device centers pixels, the quad moves half a pixel up and left, e.g.
			// position (10,20) becomes (9.5,19.5), so texels line up with screen pixels.
			float offset = Device.IsPixelCentered ? -0.5f : 0;
			m.TranslationVector = _pos + new Vector3( offset, offset, 0 );
			d.WorldTransform = m;
            d.ViewTransform = SMatrix.Identity; // This rectangle does not need any camera (identity transformations on the points).

			// Maps x from 0 to the viewport width and y from 0 at the top to the viewport height
			// at the bottom.
			d.ProjectionTransform = SMatrix.OrthoOffCenterRH( 0, vp.Width, vp.Height, 0, 0, 1 );
			d.TextureTransform = SMatrix.Identity;
            d.DepthStencilState = d.StockDepthAndWriteDisable;
            d.LightingEnable = false;
			d.Fill = RenderDevice.FillMode.Solid;
			d.BlendState = d.StockBlendEnable;
			d.SetTexture( 0, _texture );
			_vertices.SetCurrent( 0 );
			d.DrawPrimitives( RenderDevice.PrimitiveType.TriangleStrip, 0, 2 );
			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
			if( _vertices == null ) _vertices = Device.GetOrCreateVertexBuffer( "vb image" );
            if( !_vertices.IsBuilt ) _vertices.Build( s_Vertices, true, null, null );
        }

		public override void DestroyRenderObjects()
		{
			if( _vertices != null )
			{
				Device.Resources.ReleaseResourceObject(_vertices);
				_vertices = null;
			}
		}

		/// <summary>
		/// Only the texture is released here; the vertex buffer is released in
		/// DestroyRenderObjects.
		/// </summary>
		public override void Dispose()
		{
			if( _texture != null )
			{
				Device.Resources.ReleaseResourceObject( _texture );
				_texture = null;
			}
			base.Dispose();
		}

        /// <summary>
        /// Vertex order (0,0), (0,1), (1,0), (1,1) gives a strip of two triangles, and the texture
        /// coordinates equal the positions, so the whole texture covers the quad.
        /// </summary>
        static PosAndTexture[] s_Vertices = new PosAndTexture[]{
                new PosAndTexture(){ Position = new Vector3( 0, 0, 0 ), TextureCoord = new Vector2( 0, 0 ) },
                new PosAndTexture(){ Position = new Vector3( 0, 1, 0 ), TextureCoord = new Vector2( 0, 1 ) },
                new PosAndTexture(){ Position = new Vector3( 1, 0, 0 ), TextureCoord = new Vector2( 1, 0 ) },
                new PosAndTexture(){ Position = new Vector3( 1, 1, 0 ), TextureCoord = new Vector2( 1, 1 ) },
        };

    }
}
