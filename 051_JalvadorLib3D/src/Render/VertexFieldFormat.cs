/*
 * Enumerates the vertex field data formats, including Auto, and the semantic usages that
 * VertexField attributes assign on vertex structs.
 */
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    public enum VertexFieldFormat
    {
        Auto,
        Float1,
        Float2,
        Float3,
        Float4,
        ColorBGRA
    }

    public enum VertexFieldUsage
    {
        Position,
        Normal,
        Color,
        TexCoord,
        Tangent,
        BiTangent
    }
}
