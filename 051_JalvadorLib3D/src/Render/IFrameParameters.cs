/*
 * Per-frame rendering inputs: device, camera, parameter override callback and visibility mask.
 */
using SharpDX;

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
