/*
 * Filter callback that decides, per target, whether to skip it, visit only its children, or visit
 * both.
 */
namespace Jalvador.Lib3D.Render
{
    public delegate TraverseState TraverseContentDelegate(IRenderTarget content);
    public enum TraverseState
    {
        Skip = 0,
        ChildrenOnly = 1,
        ContentAndChildren = 2
    }
}
