#if DEBUG
#define CAMERA_DEBUG
#endif

namespace Jalvador.Lib3D.Render
{
	using SharpDX;
	using System;

	public interface ICameraParameters
	{
		Vector3 SceneCenter { get; set; }
		Vector3 SceneVolume { get; set; }
		float DepthExtendFactor { get; set; }
		CoordPlane FrontViewPlane { get; set; }

		Vector3 Pivot { get; }
		Size2 ViewSize { get; }
		float PixelToWorldScale { get; }
		Matrix Rotation { get; }

		Matrix Viewport { get; }
		Matrix Projection { get; }
		Matrix Combined { get; }

		float ZNear { get; }
		float ZFar { get; }

		bool DebugMode { get; }

		Vector3 ScreenToView ( Vector3 pt );
		Vector3 ScreenToWorld ( Vector3 pt );

		Vector3 ViewToScreen ( Vector3 pt );
		Vector3 WorldToScreen ( Vector3 pt );


		int WriteId { get; }
		event EventHandler CameraUpdated;
	}
}
