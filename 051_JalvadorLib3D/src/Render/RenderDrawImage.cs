/*
 * Draws a bitmap from a DrawImage as a screen-aligned textured quad anchored at the image's 3D
 * position. BuildRenderObjects fetches a shared unit-quad vertex buffer and a texture private to
 * this renderer, and Render draws nothing until that texture exists. Each Render call runs Update,
 * which copies the bitmap into the texture only when the data object's WriteID has changed. Render
 * then projects the anchor to the screen, offsets it by alignment, margin and rotation, and draws
 * with a pixel-space orthographic projection.
 */
namespace Jalvador.Lib3D.Render {
	using System;
	using Jalvador.Lib3D.Model;
	using Jalvador.Lib3D.Properties;
	using SD = System.Drawing;
	using SDI = System.Drawing.Imaging;
	using SDX = SharpDX;
	using SDXGI = SharpDX.DXGI;

	/// <summary>RenderDrawImage renders a <see cref="DrawImage"/> data object with the render target API.</summary>
	public class RenderDrawImage: RenderTarget {

		DrawImage _drawImage;
		IRenderTexture _texture;
		IRenderVertexBuffer _vertices;
		/// <summary>
		/// A unit quad in the XY plane whose texture coordinates equal its positions. It is drawn
		/// as a two-triangle strip and scaled to pixel size in Render.
		/// </summary>
		static PosAndTexture[] s_Vertices = new PosAndTexture[] {
			new PosAndTexture { Position = new SDX.Vector3(0, 0, 0), TextureCoord = new SDX.Vector2(0, 0) },
			new PosAndTexture { Position = new SDX.Vector3(0, 1, 0), TextureCoord = new SDX.Vector2(0, 1) },
			new PosAndTexture { Position = new SDX.Vector3(1, 0, 0), TextureCoord = new SDX.Vector2(1, 0) },
			new PosAndTexture { Position = new SDX.Vector3(1, 1, 0), TextureCoord = new SDX.Vector2(1, 1) },
		};

		/// <summary>Constructor</summary>
		/// <param name="drawImage"><see cref="DrawImage"/> data this object renders.</param>
		/// <param name="device">The <see cref="RenderDevice"/> of this object.</param>
		/// <exception cref="System.ArgumentNullException">If param <paramref name="drawImage"/> is <c>null</c>.</exception>
		public RenderDrawImage(DrawImage drawImage, RenderDevice device): base(device) {
			if(drawImage == null) throw new ArgumentNullException("drawImage");

			_drawImage = drawImage;
		}

		/// <inheritdoc />
		public override ISpatialObject DataOrigin { get { return _drawImage; } }

		/// <inheritdoc />
		public override DeviceState Render(IFrameParameters fp, ref SDX.Matrix matLocalToWorld,
			DeviceState inheritedStates) {

			if(Hidden || _texture == null) return inheritedStates;
			Update();

			var device = fp.Device;
			// States this method sets itself are left out of the restore. The depth state is added
			// only when it is set further down.
			var iheritedStates = inheritedStates |
				DeviceState.ViewTransform |
				DeviceState.ProjectionTransform |
				DeviceState.WorldTransform |
				DeviceState.FillMode | DeviceState.BlendState |
				DeviceState.TextureTransform | DeviceState.Texture0;
			if(_drawImage.UseDepthTest != null) iheritedStates |= DeviceState.DepthStencilState;
			device.RestoreStatesExcept(iheritedStates);

			var vp = device.Viewport;
			var w = _texture.Width;
			var h = _texture.Height;
			float margin = _drawImage.Margin;
			// Scales the unit quad to the texture's size in pixels; the Z scale of 0 flattens it.
			var worldViewSize = SDX.Matrix.Scaling(w, h, 0);
			var alignOffset = SharpDX.Vector3.Zero;
			// Alignment uses the image's real size, not the texture size. Example: a width of 100
			// with a margin of 5 gives X = -105 for Far, -50 for Center and 5 otherwise.
			if(_drawImage.HorizontalAlignment == SD.StringAlignment.Far) {
				alignOffset.X = -_realSize.Width - margin;
			} else if(_drawImage.HorizontalAlignment == SD.StringAlignment.Center) {
				alignOffset.X = -_realSize.Width / 2;
			} else {
				alignOffset.X = margin;
			}
			if(_drawImage.VerticalAlignment == SD.StringAlignment.Far) {
				alignOffset.Y = -_realSize.Height - margin;
			} else if(_drawImage.VerticalAlignment == SD.StringAlignment.Center) {
				alignOffset.Y = -_realSize.Height / 2;
			} else {
				alignOffset.Y = margin;
			}
			worldViewSize.TranslationVector = alignOffset;
			var angle = _drawImage.Rotation;
			// Row-vector order applies scale, then offset, then rotation, so the quad turns about
			// the anchor and the rotated offset is read back from TranslationVector below. The
			// angle is in degrees and negated.
			if(angle != 0) worldViewSize *= SDX.Matrix.RotationZ(-SDX.MathUtil.DegreesToRadians(angle));
			float offset = Device.IsPixelCentered ? -0.5f : 0; // .NET uses left-top pixel coordinate ("1" is smallest width)
			var posInScreen = fp.CameraParameters.WorldToScreen(_drawImage.Position);
			// Rounds to whole pixels before adding the half-pixel offset, so texels line up with
			// screen pixels.
			posInScreen.X = (float)Math.Round(worldViewSize.TranslationVector.X + posInScreen.X) + offset;
			posInScreen.Y = (float)Math.Round(worldViewSize.TranslationVector.Y + posInScreen.Y) + offset;
			posInScreen.Z = -posInScreen.Z;
			worldViewSize.TranslationVector = posInScreen;
			device.WorldTransform = worldViewSize;
			device.ViewTransform = SDX.Matrix.Identity;
			// Uses a top-left origin with Y pointing down, so the screen positions computed above
			// serve directly as pixel coordinates.
			device.ProjectionTransform = SDX.Matrix.OrthoOffCenterRH(0, vp.Width, vp.Height, 0, 0, 1);
			device.TextureTransform = SDX.Matrix.Identity;
			device.Fill = RenderDevice.FillMode.Solid;
			device.BlendState = device.StockBlendEnable;
			device.SetTexture(0, _texture);
			if(_drawImage.UseDepthTest != null) {
				device.DepthStencilState = _drawImage.UseDepthTest.Value ?
					device.StockDepthAndWriteEnable : device.StockDepthAndWriteDisable;
			}

			_vertices.SetCurrent(0);
			device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, 2);

			return inheritedStates;
		}

		int _dataModifiedID = -1;
		SD.SizeF _realSize = SD.SizeF.Empty;
		void Update() {
			// The early returns below leave the recorded WriteID unchanged, so the copy is tried
			// again on the next frame.
			if(_drawImage.WriteID == _dataModifiedID) return;

			_drawImage.Update();
			using(var imageLock = new DrawImage.Lock(_drawImage)) {
				// Reset first, so a failed lock or a missing bitmap leaves a zero size for
				// alignment.
				_realSize = SD.SizeF.Empty;
				if(!imageLock.HasLock) return;
				SD.Bitmap bmp = imageLock.Image;
				if(bmp == null) return;
				// The texture is recreated only when it is not built yet or when the bitmap size
				// has changed.
				if(!_texture.IsBuilt || _texture.Width != bmp.Width || _texture.Height != bmp.Height) {
					_texture.Dispose();
					_texture.CreateDynamic(bmp.Width, bmp.Height);
				}
				// Pixels are read as 32-bit ARGB whatever the bitmap's own format is. The stride
				// is passed along so that row padding is honoured.
				var dataLock = bmp.LockBits(new SD.Rectangle(0, 0, bmp.Width, bmp.Height),
					SDI.ImageLockMode.ReadOnly, SDI.PixelFormat.Format32bppArgb);
				_texture.SetData(dataLock.Scan0, 0, dataLock.Stride, bmp.Width, bmp.Height);
				bmp.UnlockBits(dataLock);
				_realSize = imageLock.RealSize;
			}
			_dataModifiedID = _drawImage.WriteID;
		}

		/// <inheritdoc />
		public override void BuildRenderObjects() {
			if(_vertices == null) _vertices = Device.GetOrCreateVertexBuffer("vb text");
			if(!_vertices.IsBuilt) _vertices.Build(s_Vertices, true);

			// The hash code in the key gives each renderer its own texture, while the quad vertex
			// buffer is shared under one fixed key.
			if(_texture == null) _texture = Device.GetOrCreateTexture("texture text " + GetHashCode().ToString());
		}
		/// <inheritdoc />
		public override void DestroyRenderObjects() {
			if(_texture != null) {
				Device.Resources.ReleaseResourceObject(_texture);
				_texture = null;
			}
			if(_vertices != null) {
				Device.Resources.ReleaseResourceObject(_vertices);
				_vertices = null;
			}
		}

	} // RenderDrawImage
} // Jalvador.Lib3D.Render
