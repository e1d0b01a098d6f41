/*
 * Chooses normal drawing order or drawing on top of other content.
 */
namespace Jalvador.Lib3D.Render
{
    public enum RenderOrder
    {
        Normal, 
        OnTop
    }
}
