using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// A set of canvas objects (e.g. the legend's labels and lines) that is shown, hidden and
    /// recoloured as one; it draws nothing of its own.
    /// </summary>
    public class CanvasObjectGroup : CanvasObjectContainerBase
    {
        private readonly RendererBase<CanvasObjectGroup> _renderer;

        public CanvasObjectGroup(ICoordTransform transform, IViewSettings viewSettings)
            : base(transform, viewSettings)
        {
            this._renderer = new RendererBase<CanvasObjectGroup>(this);
        }

        public override ICanvasObjectRenderer Renderer { get { return this._renderer; } }
    }
}
