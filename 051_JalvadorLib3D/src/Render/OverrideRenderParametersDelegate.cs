/*
 * Callback that returns render parameter overrides for a given render target.
 */
namespace Jalvador.Lib3D.Render
{
    public delegate RenderParamsOverride OverrideRenderParametersDelegate(IRenderTarget target);
}
