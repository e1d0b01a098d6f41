/*
 * Draws an axis triad as three colored lines scaled by AxisLength and labels each axis tip with a
 * letter quad sized in screen pixels. BuildRenderObjects must run before Render, since it creates
 * the axis and letter vertex buffers and loads the letter texture. Render draws the lines with the
 * caller's transform, then switches to a pixel-space orthographic projection. For each axis it
 * finds the tip's screen position, pushes the letter one letter height further along the axis and
 * fades it when the axis points almost along depth. DestroyRenderObjects releases all three
 * resources.
 */
using System;
using Jalvador.Lib3D.Render;
using MathLib;
using SharpDX;
using System.IO;
using System.Reflection;
using Jalvador.Base;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Render a coordinate system (cs), to help users visually locating objects in space.
	/// </summary>
	public class RenderCS : RenderTarget
	{
		/// <summary>
		/// Letter quad size in screen pixels, and also the distance a letter is pushed beyond its
		/// axis tip.
		/// </summary>
		private const int letterHeight = 16;

		/// <summary>
		/// Local length of each axis; Render scales the unit axis vertices by it and places the
		/// letters at this distance.
		/// </summary>
		public float AxisLength { get; set; }

		private IRenderVertexBuffer _verticesAxes;
		private IRenderVertexBuffer _verticesLetters;
		private IRenderTexture _letterTexture;
		/// <summary>
		/// Vetices consituting the 3 axes
		/// </summary>
		private static PosAndColor[] s_vCS = new PosAndColor[]
		{
			new PosAndColor() {Color = (ColorBGRA)Color.Red, Position = new Vector3(0,0,0)},
			new PosAndColor() {Color = (ColorBGRA)Color.Red, Position = new Vector3(1, 0 ,0)},
			new PosAndColor() {Color = (ColorBGRA)Color.Green, Position = new Vector3(0,0,0)},
			new PosAndColor() {Color = (ColorBGRA)Color.Green, Position = new Vector3(0, 1 ,0)},
			new PosAndColor() {Color = (ColorBGRA)Color.Blue, Position = new Vector3(0 ,0,0)},
			new PosAndColor() {Color = (ColorBGRA)Color.Blue, Position = new Vector3(0 ,0,1)},
		};

		/// <summary>
		/// Vetices consituting the 3 letters X, Y, Z
		/// 4 vertices for each letter, with texture coordinates for 3 letters in a single texture.
		/// </summary>
		private static PosAndTexture[] s_vLetter = new PosAndTexture[]
		{
			new PosAndTexture() {Position = new Vector3(0.5f,-0.5f,0f), TextureCoord = new Vector2(1.0f/3,0)},
			new PosAndTexture() {Position = new Vector3(-0.5f,-0.5f,0f), TextureCoord = new Vector2(0,0)},
			new PosAndTexture() {Position = new Vector3(0.5f,0.5f,0f), TextureCoord = new Vector2(1.0f/3,1)},
			new PosAndTexture() {Position = new Vector3(-0.5f,0.5f,0f), TextureCoord = new Vector2(0,1)},

			new PosAndTexture() {Position = new Vector3(0.5f,-0.5f,0f), TextureCoord = new Vector2(2.0f/3,0)},
			new PosAndTexture() {Position = new Vector3(-0.5f,-0.5f,0f), TextureCoord = new Vector2(1.0f/3,0)},
			new PosAndTexture() {Position = new Vector3(0.5f,0.5f,0f), TextureCoord = new Vector2(2.0f/3,1)},
			new PosAndTexture() {Position = new Vector3(-0.5f,0.5f,0f), TextureCoord = new Vector2(1.0f/3,1)},

			new PosAndTexture() {Position = new Vector3(0.5f,-0.5f,0f), TextureCoord = new Vector2(1.0f,0)},
			new PosAndTexture() {Position = new Vector3(-0.5f,-0.5f,0f), TextureCoord = new Vector2(2.0f/3,0)},
			new PosAndTexture() {Position = new Vector3(0.5f,0.5f,0f), TextureCoord = new Vector2(1.0f,1)},
			new PosAndTexture() {Position = new Vector3(-0.5f,0.5f,0f), TextureCoord = new Vector2(2.0f/3,1)},
		};

		/// <summary>
		/// Alpha is reset to 1 each frame, then lowered per letter in Render to fade letters whose
		/// axis points nearly along depth.
		/// </summary>
		private Material _letterMaterial = new Material()
		{
			Diffuse = (Color3)Color.White,
			Alpha = 1.0f,
		};

		/// <summary>
		/// Letters are depth-tested with LessEqual, so geometry in front hides them, but they write
		/// no depth, so the blended quads do not block later drawing; stencil stays off.
		/// </summary>
		private static RenderDevice.DepthStencilConfig s_depthStencilConfigLetter = new RenderDevice.DepthStencilConfig()
		{
			DepthEnable = true,
			DepthWriteEnable = false,
			DepthFunc = RenderDevice.CompareFunc.LessEqual,
			StencilEnable = false,
			StencilReadMask = 0xff,
			StencilWriteMask = 0xff,
			StencilOpCW = new RenderDevice.DepthStencilOp()
			{
				CompareFunc = RenderDevice.CompareFunc.Always,
				DepthFailOp = RenderDevice.StencilFunc.Keep,
				FailOp = RenderDevice.StencilFunc.Keep,
				PassOp = RenderDevice.StencilFunc.Keep
			},
			StencilOpCCW = new RenderDevice.DepthStencilOp()
			{
				CompareFunc = RenderDevice.CompareFunc.Always,
				DepthFailOp = RenderDevice.StencilFunc.Keep,
				FailOp = RenderDevice.StencilFunc.Keep,
				PassOp = RenderDevice.StencilFunc.Keep
			},
		};


		public RenderCS(RenderDevice device)
			: base(device)
		{
		}

		public override ISpatialObject DataOrigin
		{
			get { return null; }
		}

		public override DeviceState Render( IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			// Null until BuildRenderObjects runs and again after DestroyRenderObjects; in that
			// case nothing is drawn.
			if (_verticesAxes != null)
			{
				RenderDevice device = fp.Device;
				device.RestoreStatesExcept(DeviceState.LightingEnable | DeviceState.FillMode | DeviceState.SmoothShading | DeviceState.WorldTransform | DeviceState.TextureTransform);

				device.SmoothShading = true;
				device.LightingEnable = false;

				_verticesAxes.SetCurrent();

				float scale = AxisLength;
				// The axis vertices span 0 to 1, so scaling by AxisLength before the caller's
				// transform makes each line AxisLength long.
				Matrix matWorld = Matrix.Scaling(scale) * matLocalToWorld;

				device.WorldTransform = matWorld;
				// The six vertices in the list form three lines: X red, Y green, Z blue.
				device.DrawPrimitives(RenderDevice.PrimitiveType.LineList, 0, 3);

				//Letters: They elements should always be perpendicular to the camera, so we need to consider the viewport and the camera rotation.
				device.Fill = RenderDevice.FillMode.Solid;
				device.DepthStencilState = s_depthStencilConfigLetter;
				device.BlendState = device.StockBlendEnable;

				_verticesLetters.SetCurrent();
				Viewport vp = device.Viewport;
				// With left 0, right width, bottom height and top 0, one unit is one pixel and Y
				// grows downward, so the letter transforms below are in pixels.
				device.ProjectionTransform =
					Matrix.OrthoOffCenterRH(0, vp.Width, vp.Height, 0, fp.CameraParameters.ZNear, fp.CameraParameters.ZFar);

				device.SetTexture(0, _letterTexture);
				device.TextureTransform = Matrix.Identity;
				// With an identity view, the letter world matrix alone places each quad in pixel
				// space.
				device.ViewTransform = Matrix.Identity;

				// Shifting by half a pixel on devices that use pixel centers lines texels up with
				// pixels.
				float offset = Device.IsPixelCentered ? -0.5f : 0.0f;


				/*
					We need to :
					- (1) rotate the letter to make sure it is always facing the camera.
					- (2) position the letters in the right place
					- (3) ensure its size on screen doesn't change
					- (4) ad hoc: position the letter to an approproate place on screen as the size of the letter changes (larger), we need to shift it to keep the letter close to the axes.
					- (5) if a letter is displayed closely enough to the camera to appear <i>behind</i> an object, this letter
					must fade away.
				
					We can achieve this by a) calculating the transformation matrix from World space into View space, b) applying scaling,
					c) re-calculating the translation in Screen space, and finally d) re-calculate the ultimate translation in World space
					for the World->View transform.
				*/

				Matrix matWorldLetter = Matrix.Scaling(letterHeight);
				// vp1 takes local points through the camera's viewport matrix. s0 is the origin
				// through it, and each axis direction is measured as a change from s0.
				Matrix vp1 = matLocalToWorld * fp.CameraParameters.Viewport;

				Vector3 D = Vector3.Zero;
				Vector3 s0, s1;
				Vector3.Transform(ref D, ref vp1, out s0);

				float alpha = _letterMaterial.Alpha = 1.0f;
				device.Material = _letterMaterial;

				Vector2 shift = Vector2.Zero;
				D.X = 1; D.Y = D.Z = 0;
				Vector3.Transform(ref D, ref vp1, out s1);
				// This is the X axis's direction on screen; only the direction is kept, scaled to
				// letterHeight pixels.
				shift.X = s1.X - s0.X;
				shift.Y = s1.Y - s0.Y;

				// aAbs is how far the unit axis moves in vp1's Z. A magnitude above 0.99 means the
				// axis points almost along that direction.
				float aAbs = s1.Z - s0.Z;
				float delta = Math.Abs(aAbs) - 0.99f;

				if (delta > 0)
				{
					// Alpha falls linearly toward 0 as |aAbs| goes from 0.99 to 1. For example,
					// aAbs = 0.995 gives delta 0.005 and alpha of about 0.5.
					alpha = (0.00999999f - delta) / 0.00999999f;
					// A depth-aligned axis can project to almost zero length, so the shift is
					// normalized only if it has length; otherwise it stays as measured.
					if (shift.Length() > float.Epsilon)
					{
						shift.Normalize();
						shift.X *= letterHeight;
						shift.Y *= letterHeight;
					}
				}
				else
				{
					alpha = 1;
					shift.Normalize();
					shift.X *= letterHeight;
					shift.Y *= letterHeight;
				}

				// The material is sent to the device again only when alpha differs from the value
				// last sent.
				if (alpha != _letterMaterial.Alpha)
				{
					_letterMaterial.Alpha = alpha;
					device.Material = _letterMaterial;
				}
				// D was (1,0,0), so this makes it the X tip (AxisLength,0,0) in local space.
				D.X = scale;
				// Applying vp1's Z column to the tip gives the quad's Z, which the LessEqual depth
				// test compares.
				matWorldLetter.M43 = vp1.M13 * D.X + vp1.M23 * D.Y + vp1.M33 * D.Z + vp1.M43;
				// WorldToScreen yields the tip's pixel position, which is then rounded so the
				// letter lands on whole pixels.
				D = fp.CameraParameters.WorldToScreen(Vector3.TransformCoordinate(D, matLocalToWorld));
				matWorldLetter.M41 = (float)Math.Round(D.X) + offset + shift.X;
				// shift.X is added but shift.Y is subtracted, matching the downward Y of the pixel
				// projection.
				matWorldLetter.M42 = (float)Math.Round(D.Y) + offset - shift.Y;

				device.WorldTransform = matWorldLetter;

				// Vertices 0 to 3 form the X quad as a two-triangle strip, textured with the first
				// third of the letter texture.
				device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, 2);

				// Every component is reset because D still holds the X tip's screen position; the
				// Y letter repeats the X steps.
				D.Y = 1; D.X = D.Z = 0;
				Vector3.Transform(ref D, ref vp1, out s1);
				shift.X = s1.X - s0.X;
				shift.Y = s1.Y - s0.Y;

				aAbs = s1.Z - s0.Z;
				delta = Math.Abs(aAbs) - 0.99f;

				if (delta > 0)
				{
					alpha = (0.00999999f - delta) / 0.00999999f;
					if (shift.Length() > float.Epsilon)
					{
						shift.Normalize();
						shift.X *= letterHeight;
						shift.Y *= letterHeight;
					}
				}
				else
				{
					alpha = 1;
					shift.Normalize();
					shift.X *= letterHeight;
					shift.Y *= letterHeight;
				}

				if (alpha != _letterMaterial.Alpha)
				{
					_letterMaterial.Alpha = alpha;
					device.Material = _letterMaterial;
				}

				D.Y = scale;
				matWorldLetter.M43 = vp1.M13 * D.X + vp1.M23 * D.Y + vp1.M33 * D.Z + vp1.M43;
				D = fp.CameraParameters.WorldToScreen(Vector3.TransformCoordinate(D, matLocalToWorld));
				matWorldLetter.M41 = (float)Math.Round(D.X) + offset + shift.X;
				matWorldLetter.M42 = (float)Math.Round(D.Y) + offset - shift.Y;

				device.WorldTransform = matWorldLetter;

				// Vertices 4 to 7 hold the Y quad, using the middle third of the texture.
				device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 4, 2);

				D.Z = 1; D.X = D.Y = 0;
				Vector3.Transform(ref D, ref vp1, out s1);
				shift.X = s1.X - s0.X;
				shift.Y = s1.Y - s0.Y;

				aAbs = s1.Z - s0.Z;

				delta = Math.Abs(aAbs) - 0.99f;

				if (delta > 0)
				{
					alpha = (0.00999999f - delta) / 0.00999999f;
					if (shift.Length() > float.Epsilon)
					{
						shift.Normalize();
						shift.X *= letterHeight;
						shift.Y *= letterHeight;
					}
				}
				else
				{
					alpha = 1;
					shift.Normalize();
					shift.X *= letterHeight;
					shift.Y *= letterHeight;
				}
				if (alpha != _letterMaterial.Alpha)
				{
					_letterMaterial.Alpha = alpha;
					device.Material = _letterMaterial;
				}

				D.Z = scale;
				matWorldLetter.M43 = vp1.M13 * D.X + vp1.M23 * D.Y + vp1.M33 * D.Z + vp1.M43;
				D = fp.CameraParameters.WorldToScreen(Vector3.TransformCoordinate(D, matLocalToWorld));
				matWorldLetter.M41 = (float)Math.Round(D.X) + offset + shift.X;
				matWorldLetter.M42 = (float)Math.Round(D.Y) + offset - shift.Y;

				device.WorldTransform = matWorldLetter;

				// Vertices 8 to 11 hold the Z quad, using the last third of the texture.
				device.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 8, 2);
			}
			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
			if (_verticesAxes == null)
			{
				// Buffers are looked up by name, so RenderCS instances on one device can share
				// them. Each buffer is built from the static arrays only if it is not built yet.
				_verticesAxes = Device.GetOrCreateVertexBuffer("vb cs_axes");
			}

			if (!_verticesAxes.IsBuilt)
			{
				_verticesAxes.Build(s_vCS, testExisting: true);
			}

			if (_verticesLetters == null)
			{
				_verticesLetters = Device.GetOrCreateVertexBuffer("vb cs_letters");
			}

			if (!_verticesLetters.IsBuilt)
			{
				_verticesLetters.Build(s_vLetter, testExisting: true);
			}
			// The letter texture path is resolved relative to the directory of the assembly
			// holding RenderCS.
			string texturePath = Path.Combine(Path.GetDirectoryName(typeof(RenderCS).Assembly.Location), @"Images\XYZ-axes16.png");

			if( _letterTexture == null )
			{
				_letterTexture = Device.GetOrCreateTexture(texturePath);
			}
			// Load runs on every BuildRenderObjects call, even when the texture object already
			// exists; as in RenderMaterial, the second argument is the sRGB flag.
			_letterTexture.Load(texturePath,true);
		}

		public override void DestroyRenderObjects()
		{
			if (_verticesAxes != null)
			{
				// Releasing through the device's resources and nulling the field lets a later
				// BuildRenderObjects create it again.
				Device.Resources.ReleaseResourceObject(_verticesAxes);
				_verticesAxes = null;
			}
			if (_verticesLetters != null)
			{
				Device.Resources.ReleaseResourceObject(_verticesLetters);
				_verticesLetters = null;
			}
			if (_letterTexture != null)
			{
				Device.Resources.ReleaseResourceObject(_letterTexture);
				_letterTexture = null;
			}
		}

		public override void Dispose()
		{
			DestroyRenderObjects();
			base.Dispose();		
		}
	}
}
