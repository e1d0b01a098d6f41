using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// A canvas object built from child objects (a line from its end points, a polyline from its
    /// points, a label frame from its text). The children draw in the same transform as the
    /// container.
    /// </summary>
    public abstract class CanvasObjectContainerBase : CanvasObjectBase
    {
        protected CanvasObjectContainerBase(ICoordTransform transform, IViewSettings viewSettings)
            : base(transform, viewSettings)
        {
        }
    }
}
