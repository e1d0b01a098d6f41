/*
 * Vertex buffer resource built in one of three ways: from a raw float array with a face-list
 * format, from a typed struct array, or allocated dynamically and filled later through SetData.
 * The optional layout flag and shader names travel with each build call. SetCurrent binds the
 * buffer to an input slot, slot 0 by default.
 */
namespace Jalvador.Lib3D.Render
{
    public interface IRenderVertexBuffer : IDeviceResource
    {
        int VertexCount { get; }
        int VertexStride { get; }

        void Build(FaceList.Format vertexFormat, float[] dataBuffer, int vertexCount
            , bool withLayout = true, string shaderNormal = null, string shaderHitTest = null);

        void Build<T>(T[] vertices
            , bool withLayout = true, string shaderNormal = null, string shaderHitTest = null) where T : struct;

        void BuildDynamic<T>(int vertexCount, bool withLayout = true, string shaderNormal = null, string shaderHitTest = null) where T : struct;
        void SetData<T>(T[] vertices, int offset, int count) where T : struct;

        void SetCurrent(int slot = 0);
    }
}
