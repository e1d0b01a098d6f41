/*
 * Vertex buffers are built from a raw float array in a FaceList format, or from an array of
 * structs. They can also be allocated as dynamic buffers and filled later through SetData. Each
 * buffer is then bound to an input slot with SetCurrent.
 */
namespace Jalvador.Lib3D.Render
{
	public interface IRenderVertexBuffer : IDeviceResource
	{
		int VertexCount { get; }
		int VertexStride { get; }

		void Build ( FaceList.Format vertexFormat, float[] dataBuffer, int vertexCount, bool withLayout = true, string shaderNormal = null, string shaderHitTest = null );
		void Build<T> ( T[] vertices, bool withLayout = true, string shaderNormal = null, string shaderHitTest = null ) where T : struct;
		void BuildDynamic<T> ( int vertexCount, bool withLayout = true, string shaderNormal = null, string shaderHitTest = null ) where T : struct;

		void SetData<T> ( T[] vertices, int offset, int count ) where T :struct;

		void SetCurrent ( int slot = 0 );
	}
}
