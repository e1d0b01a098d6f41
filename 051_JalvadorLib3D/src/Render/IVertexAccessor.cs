/*
 * Read-write view of one vertex's position, normal, texture coordinate, tangent and bitangent,
 * plus an internal indexed collection of such views.
 */
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    public interface IVertexAccessor
    {
        Vector3 Position { get; set; }
        Vector3 Normal { get; set; }
        Vector2 TextureCoord { get; set; }
        Vector3 Tangent { get; set; }
        Vector3 BiTangent { get; set; }
    }

    interface IVerticesAccessor
    {
        int Count { get; }
        IVertexAccessor this[int index] { get; }
    }
}
