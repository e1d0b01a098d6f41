/*
 * Base renderer for canvas objects that passes each render pass on to the renderers of the
 * target's visible children, so hiding an object skips its whole subtree. Derived renderers extend
 * the virtual passes and use the current pen and brush properties, which FinishRender clears.
 */
using System.Drawing;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    public class RendererBase<T> : ICanvasObjectRenderer where T : class, ICanvasObject
    {
        protected T _renderTarget;
        public RendererBase(T renderTarget)
        {
            _renderTarget = renderTarget;
        }
        public virtual void BeginRender(ICanvasObjectRenderer parentRenderer, ICoordTransform localToScreenTransform, Graphics g, bool firstPass)
        {
            if (_renderTarget.IsVisible)
            {
                foreach (var child in _renderTarget.Children)
                    if (child.IsVisible)
                        child.Renderer.BeginRender(this, localToScreenTransform, g, firstPass);
            }
        }
        public virtual void FinishRender()
        {
            if (_renderTarget.IsVisible)
            {
                foreach (var child in _renderTarget.Children)
                    if (child.IsVisible)
                        child.Renderer.FinishRender();
            }
            // Cleared even when the target is hidden, so no pen or brush carries over to the next
            // frame.
            CurrentBrush = CurrentGlowBrush = null;
            CurrentPen = CurrentGlowPen = null;
        }
        public virtual void Render(ICoordTransform localToScreenTransform, Graphics g)
        {
            if (_renderTarget.IsVisible)
            {
                foreach (var child in _renderTarget.Children)
                    if (child.IsVisible)
                        child.Renderer.Render(localToScreenTransform, g);
            }
        }
        /// <summary>
        /// Set by derived renderers during a frame and reset to null in FinishRender.
        /// </summary>
        public Pen CurrentPen { get; protected set; }
        public Pen CurrentGlowPen { get; protected set; }
        public Brush CurrentBrush { get; protected set; }
        public Brush CurrentGlowBrush { get; protected set; }
    }
}
