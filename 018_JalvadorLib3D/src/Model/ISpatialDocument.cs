using SharpDX;

namespace Jalvador.Lib3D.Model
{
	/// <summary>
	/// Receives the object that was affected, not the sender.
	/// </summary>
	public delegate void SpatialObjectHandler ( object sender, ISpatialObject o );

	// sphere topology, from lat/long to shader created
	public enum SphereTopology
	{
		UV,
		Ico,
		/// <summary>
		/// Shader means no vertex mesh is built up front; the shape comes from the shader.
		/// </summary>
		Shader,
	}
}
