/*
 * Rendering contract whose BeginRender receives the parent renderer, transform, Graphics and a
 * first-pass flag. It pairs with FinishRender and exposes the current pens and brushes, including
 * glow variants.
 */
using System.Drawing;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    public interface ICanvasObjectRenderer
    {
        void BeginRender( ICanvasObjectRenderer parentRenderer, ICoordTransform localToScreenTransform,
            Graphics g, bool firstPass );
        void FinishRender();
        void Render( ICoordTransform localToScreenTransform, Graphics g );

        Pen CurrentPen { get; }
        Pen CurrentGlowPen { get; }
        Brush CurrentBrush { get; }
        Brush CurrentGlowBrush { get; }
    }

}
