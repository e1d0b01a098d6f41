/*
 * Chooses whether geometry renders as points or as faces.
 */
namespace Jalvador.Lib3D
{
    public enum RenderType
    {
        Points,
        Faces,
    }
}
