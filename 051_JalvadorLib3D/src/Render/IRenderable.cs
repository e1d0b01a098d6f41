/*
 * Factory contract that creates a render target for a given device.
 */
namespace Jalvador.Lib3D.Render
{
    public interface IRenderable
    {
        IRenderTarget CreateRendererTarget(RenderDevice device);
    }
}
