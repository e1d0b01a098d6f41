/*
 * Draws a point marker as a cube that stays a fixed number of pixels wide. Each pass scales the
 * cube by SizeInPixels times a pixel-to-world ratio and moves it to the marker's point. Rendering,
 * hit testing and hit-extent updates all build that transform with GetScalingAndPosition and
 * delegate to the cube. The cube's device objects come from BuildRenderObjects.
 */
using Jalvador.Lib3D.Model;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
	public class RenderMarker : RenderTarget, IHitTest
	{
		private PointMarker _dataSource;
		private IRenderTarget _marker;
		private Matrix matIdentity = Matrix.Identity;
		/// <summary>
		/// This is the ratio seen in the latest Render, reused by UpdateHitExtents, which gets no
		/// frame parameters; it stays 0 until the first render.
		/// </summary>
		private float _lastPixelToWorldScale;
		public RenderMarker(PointMarker marker, RenderDevice device) : base(device) 
		{
			_dataSource = marker;
			_marker = new RenderCube(device);
		}

		public override ISpatialObject DataOrigin
		{
			get { return _dataSource; }
		}

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			// Hiding either this renderer or its marker data skips drawing.
			if (Hidden || _dataSource.Hidden) { return inheritedStates; }

			RenderDevice device = fp.Device;
			device.RestoreStatesExcept(inheritedStates | DeviceState.LightingEnable | DeviceState.FillMode | DeviceState.Material);

			float pixelToWorldRatio = fp.CameraParameters.PixelToWorldScale;
			_lastPixelToWorldScale = pixelToWorldRatio;
			Matrix matScaleNTranslation;
			GetScalingAndPosition(pixelToWorldRatio, out matScaleNTranslation);
			Matrix matRender = matScaleNTranslation * matLocalToWorld;

			device.LightingEnable = true;
			device.Fill = RenderDevice.FillMode.Solid;
			device.Material = _dataSource.Material;

			// The states set above are passed to the cube as inherited, together with the
			// caller's.
			_marker.Render(fp, ref matRender, inheritedStates | DeviceState.FillMode | DeviceState.Material | DeviceState.LightingEnable);
			
			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
			if (_marker != null)
				_marker.BuildRenderObjects();
		}

		public override void DestroyRenderObjects()
		{
			if (_marker != null)
				_marker.DestroyRenderObjects();
		}

		private void GetScalingAndPosition(float pixelToWorldScale, out Matrix result)
		{
			// For example, 8 pixels at 0.05 world units per pixel scales the cube by 0.4.
			float size = _dataSource.SizeInPixels * pixelToWorldScale;
			result = Matrix.Translation(_dataSource.Point);
			// Scaling the diagonal of a translation matrix scales first and then translates, so
			// the cube stays centered where the translation puts it.
			result.M11 *= size;
			result.M22 *= size;
			result.M33 *= size;
		}

		public bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
		{
			if (Hidden || _dataSource.Hidden) { return false; }

			IHitTest testMarker = _marker as IHitTest;
			if (testMarker != null)
			{
				Matrix matScaling, matRender;
				GetScalingAndPosition(parms.PixelToWorldScale, out matScaling);
				matRender = matScaling * matLocalToScreen;
				// else the marker is not hit
				if (testMarker.HitTest(parms, ref matRender, hit))
				{
					// The cube's hit point is mapped through the marker transform, and the hit is
					// reported as this marker rather than the cube.
					Vector3.Transform(ref hit.HitPoint, ref matRender, out hit.HitPoint);
					hit.Object = this;
					return true;
				}
				else return false;
			}
			return false;
		}

		public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
		{
			if (Hidden || _dataSource.Hidden) { return; }

			IHitTest testMarker = _marker as IHitTest;
			if (testMarker != null)
			{
				Matrix matScaling, matRender;
				GetScalingAndPosition(parms.PixelToWorldScale, out matScaling);
				matRender = matScaling * matLocalToWorld;
				testMarker.RenderForHitTest(parms, device, ref matRender);
			}
		}

		public void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
		{
			if (Hidden || _dataSource.Hidden) { return; }

			IHitTest testMarker = _marker as IHitTest;
			if (testMarker != null)
			{
				// The extents use the marker's scaling and position from the last rendered frame.
				Matrix matScaling, matRender;
				GetScalingAndPosition(_lastPixelToWorldScale, out matScaling);
				matRender = matScaling * matLocalToScreen;
				testMarker.UpdateHitExtents(hitArea, ref viewPort, ref matRender, hit);
			}
		}

		public override void Dispose()
		{
			if (_marker != null)
			{
				_marker.Dispose();
				_marker = null;
			}
			base.Dispose();
		}
	}
}
