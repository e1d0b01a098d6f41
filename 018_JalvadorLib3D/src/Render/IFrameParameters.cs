/*
 * Bundles the per-frame inputs passed to IRenderTarget.Render: device, camera, override hook and
 * visibility mask.
 */
namespace Jalvador.Lib3D.Render
{
	public interface IFrameParameters
	{
		RenderDevice Device { get; }
		ICameraParameters CameraParameters { get; }
		OverrideRenderParametersDelegate ParamOverride { get; }
		long VisibilityMask { get; }
	}
}
