/*
 * Index buffer resource built from an int array; it exposes its vertex index range and binds
 * itself as current.
 */
namespace Jalvador.Lib3D.Render
{
    public interface IRenderIndexBuffer : IDeviceResource
    {
        int MinVertexIndex { get; }
        int MaxVertexIndex { get; }
        int RangeLength { get; }

        void SetCurrent();

        void Build(int[] vertexIndex);
    }
}
