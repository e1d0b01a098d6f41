namespace Jalvador.Lib3D.Render
{
	// visitor interface to create / destroy drawing resources.. This happens in Library loader to create target instances
	public interface IRenderable
	{
		/// <summary>
		/// Each call makes a new target that is tied to the engine passed in.
		/// </summary>
		IRenderTarget CreateRenderTarget ( I3DEngine engine );	// build reference for ADS viewing
	}
}
