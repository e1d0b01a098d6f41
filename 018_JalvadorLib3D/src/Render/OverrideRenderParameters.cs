/*
 * Supplies per-target render parameter overrides through IFrameParameters.ParamOverride.
 */
namespace Jalvador.Lib3D.Render
{
	public delegate RenderParamsOverride OverrideRenderParametersDelegate ( IRenderTarget target );
}
