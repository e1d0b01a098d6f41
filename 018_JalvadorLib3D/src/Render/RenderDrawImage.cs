/*
 * Draws a DrawImage's bitmap as a screen-aligned quad at the pixel where its world position
 * projects. Update copies the bitmap into a per-instance dynamic texture when the image's WriteID
 * changes, and Render scales a unit quad to the texture's pixel size, offsets it by alignment and
 * margin, and snaps it to whole pixels. Until BuildRenderObjects has created the texture, Render
 * draws nothing.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Jalvador.Lib3D.Model;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
	public class RenderDrawImage : RenderTarget
	{
		private DrawImage _drawImage;
		private IRenderTexture _texture;
		private int _dataModifiedID = -1;
		private IRenderVertexBuffer _vertices;
		private Material _material = new Material {Alpha = 1.0f, Emissive = new Color3(1, 1, 1)};
		private SizeF _realSize = SizeF.Empty;

		public RenderDrawImage(DrawImage drawImage, I3DEngine engine)
			: base(engine)
		{
			if(drawImage == null) throw new System.ArgumentNullException(nameof(drawImage));
			_drawImage = drawImage;
		}

		public override ISpatialObject DataOrigin
		{
			get { return _drawImage; }
		}

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			if(_texture != null)
			{
				Update();

				RenderDevice dev = fp.Device;

				// For simplicety sake, blocking these are OK
				DeviceState block = inheritedStates | DeviceState.ViewTransform | DeviceState.ProjectionTransform |
							DeviceState.WorldTransform | DeviceState.FillMode | DeviceState.BlendState | 
							DeviceState.TextureTransform | DeviceState.Material | DeviceState.TextureStart;

				// When UseDepthTest has a value, depth state is kept out of the restore and set
				// explicitly below; otherwise it is restored like the rest.
				bool setDepth = _drawImage.UseDepthTest.HasValue;	// Only reset depth if specified
				if(setDepth) block |= DeviceState.DepthStencilState;
				dev.RestoreStatesExcept(block);

				Viewport vp = dev.Viewport;
				int textureWidth = _texture.Width;
				int textureheight = _texture.Height;
				float margin = _drawImage.Margin;

				// A Z scale of 0 flattens the quad, so depth comes only from the translation.
				Matrix m = Matrix.Scaling(textureWidth, textureheight, 0);
				Vector3 pos = Vector3.Zero;

				// Far places the image left of the anchor by its size plus the margin: width 100
				// and margin 4 give -104. Center halves the size, and any other alignment shifts
				// by the margin.
				if(_drawImage.HorizontalAlignment == StringAlignment.Far) pos.X = -_realSize.Width - margin;
				else if(_drawImage.HorizontalAlignment == StringAlignment.Center) pos.X = -_realSize.Width / 2;
				else pos.X = margin;

				if(_drawImage.VerticalAlignment == StringAlignment.Far) pos.Y = -_realSize.Height - margin;
				else if(_drawImage.VerticalAlignment == StringAlignment.Center) pos.Y = -_realSize.Height / 2;
				else pos.Y = margin;

				float rotation = _drawImage.Rotation;
				// Rotation comes after scaling and before translation, so the image turns about
				// its top-left corner, the quad's origin.
				if(rotation != 0) m *= Matrix.RotationZ(MathUtil.DegreesToRadians(-rotation));

				// The texture should be positioned so that the right edge of pixels is at the integer pixel boundary
				// So if the pixel is centered, we have to adjust a bit to make things work out.
				float pixelFudge = Device.IsPixelCentered ? -0.5f : 0;
				Vector3 worldPos = fp.CameraParameters.WorldToScreen(_drawImage.Position);
				// Example: an anchor at x 500.3 with offset -104 rounds to 396, then becomes 395.5
				// on a pixel-centered device.
				pos.X = (float)System.Math.Round(pos.X + worldPos.X) + pixelFudge; pos.Y = (float)System.Math.Round(pos.Y + worldPos.Y) + pixelFudge; pos.Z = -worldPos.Z;

				m.TranslationVector = pos;

				dev.WorldTransform = m;
				// The view is identity because the world matrix already holds pixel coordinates;
				// the projection below maps x 0..width and y 0..height with y growing downward.
				dev.ViewTransform = Matrix.Identity;
				// If we change the projection transform, we have to do so in GetHitExtents for hit detection to work.
				dev.ProjectionTransform = Matrix.OrthoOffCenterRH(0, vp.Width, vp.Height, 0, 0.0f, 1.0f);
				dev.TextureTransform = Matrix.Identity;
				dev.Fill = RenderDevice.FillMode.Solid;
				dev.BlendState = dev.StockBlendEnable;
				dev.Material = _material;
				dev.SetTexture(0, _texture);
				if(setDepth) dev.DepthStencilState = _drawImage.UseDepthTest.Value ? dev.StockDepthAndWriteEnable : dev.StockDepthAndWriteDisable;

				_vertices.SetCurrent(0);
				dev.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, 2);
			}

			return inheritedStates;
		}

		private void Update()
		{
			if(_drawImage.WriteID != _dataModifiedID)
			{
				_drawImage.Update();    // It has a different, separate write id..

				using(var l = new DrawImage.Lock(_drawImage))
				{
					_realSize = SizeF.Empty;
					// On a failed lock or a null image the method returns before saving WriteID,
					// so the upload is retried next frame; _realSize stays empty meanwhile.
					if(!l.HasLock) return;
					var image = l.Image;
					if(image == null) return;

					// The dynamic texture is recreated only when it is not built or the bitmap's
					// size has changed.
					if(!_texture.IsBuilt || _texture.Width != image.Width || _texture.Height != image.Height)
					{
						_texture.Dispose();
						_texture.CreateDynamic(image.Width, image.Height, false);
					}
					// Locking as 32bpp ARGB hands over pixels in that layout, and Stride is passed
					// on since rows may be padded.
					BitmapData data = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					_texture.SetData(data.Scan0, 0, data.Stride, image.Width, image.Height, 0);
					image.UnlockBits(data);
					_realSize = l.RealSize;
				}

				_dataModifiedID = _drawImage.WriteID;
			}
		}

		public override void BuildRenderObjects()
		{
			if(_vertices == null) _vertices = Device.GetOrCreateVertexBuffer("vb text");
			if(!_vertices.IsBuilt) _vertices.Build(s_Vertices, true);
			// Each instance gets its own texture named by its hash code, and resetting the ID
			// makes the next Render upload the bitmap.
			if(_texture == null) { _texture = Device.GetOrCreateTexture("texture text " + ((uint)GetHashCode())); _dataModifiedID = -1; }
		}

		public override void DestroyRenderObjects()
		{
			if(_texture != null) { Device.Resources.ReleaseResourceObject(_texture); _texture = null; }
			if(_vertices != null) { Device.Resources.ReleaseResourceObject(_vertices); _vertices = null; }			
		}

		private static PosAndTexture[] s_Vertices =
			new PosAndTexture[4]
				{
					new PosAndTexture {Position = new Vector3(0.0f, 0.0f, 0.0f), TextureCoord = new Vector2(0.0f, 0.0f)},
					new PosAndTexture {Position = new Vector3(0.0f, 1.0f, 0.0f), TextureCoord = new Vector2(0.0f, 1.0f)},
					new PosAndTexture {Position = new Vector3(1.0f, 0.0f, 0.0f), TextureCoord = new Vector2(1.0f, 0.0f)},
					new PosAndTexture {Position = new Vector3(1.0f, 1.0f, 0.0f), TextureCoord = new Vector2(1.0f, 1.0f)},
				};
	}
}
