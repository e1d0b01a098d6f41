/*
 * Selects whether hit testing resolves a Point or an Object.
 */
namespace Jalvador.Lib3D.Render
{
    public enum HitMode
    {
        Point,
        Object,
    }
}
