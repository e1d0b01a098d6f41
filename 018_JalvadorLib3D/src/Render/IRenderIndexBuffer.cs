namespace Jalvador.Lib3D.Render
{
	public interface IRenderIndexBuffer : IDeviceResource
	{
		int IndexCount { get; }

		int MinVertexIndex { get; }
		int MaxVertexIndex { get; }
		/// <summary>
		/// For example, this is 3 for a triangle list and 2 for a line list.
		/// </summary>
		int RangeLength { get; }												// number of entries in each continuous range (1 for Point list)
																				// no strip / fan because they are not possible for skinned geometry
		void SetCurrent ();
		/// <summary>
		/// Indices are given in vertex order; MinVertexIndex and MaxVertexIndex describe the range
		/// they cover.
		/// </summary>
		void Build ( int[] vertexIndex );
	}
}
