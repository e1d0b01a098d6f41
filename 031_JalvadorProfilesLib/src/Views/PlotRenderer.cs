using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Draws the whole plot in a fixed order: background, then grid lines, then the clipped
    /// objects, then the border, and finally the coordinate labels outside the clip.
    /// </summary>
    internal class PlotRenderer : RendererBase<CanvasObjectPlot>
    {
        public PlotRenderer(CanvasObjectPlot plot)
            : base(plot)
        {
        }

        /// <summary>
        /// Compares two canvas objects by type (only on types not derived from one another)
        /// </summary>
        /// <param name="a">first object to compare</param>
        /// <param name="b">second object to compare</param>
        /// <returns>sorting order</returns>
        private static int SortByTypeHighlightedAndSelected(ICanvasObject a, ICanvasObject b)
        {
            // special case: grid lines always get rendered first
            if (a is CanvasObjectGridLine)
                return (b is CanvasObjectGridLine ? 0 : -1);
            // Grid lines sort ahead of everything else, and highlighted objects sort behind
            // selected ones, so they are painted last and appear on top. List.Sort is not stable,
            // so objects of equal rank can come out in any order.
            if (b is CanvasObjectGridLine)
                return 1;

            // special case: highlighted always is on top
            if (a.IsHighlighted)
                return (b.IsHighlighted ? 0 : 1);
            else if (b.IsHighlighted)
                return -1;

            // special case: selected always comes next
            if (a.IsSelected)
                return (b.IsSelected ? 0 : 1);
            else if (b.IsSelected)
                return -1;

            // else: general case
            return 0;
        }

        /// <summary>
        /// Any exception is logged and the frame is left partly drawn, rather than passed on to the
        /// caller.
        /// </summary>
        public override void Render(Jalvador.ProfilesLib.Logic.ICoordTransform localToScreenTransform, Graphics g)
        {
            try
            {
                // cache render area
                var bounds = new Rectangle(this._renderTarget.LeftTop, this._renderTarget.Size);

                // draw background
                using (var artist = new SolidBrush(this._renderTarget.BackgroundColor))
                    g.FillRectangle(artist, bounds);

                // render each object that is part of the grid system
                foreach (var item in this._renderTarget.Children.OfType<CanvasObjectGridLine>().ToList())
                    item.Renderer.Render(localToScreenTransform, g);

                // render the remaining objects, clipped to the render area
                var toRender = _renderTarget.Children.Except(_renderTarget.Children.OfType<CanvasObjectCoordinateLabel>()).Except(_renderTarget.Children.OfType<CanvasObjectGridLine>().ToList()).ToList();
                // Grid lines and coordinate labels are taken out of this list because they are
                // drawn in their own passes.
                toRender.Sort(SortByTypeHighlightedAndSelected);
                // The previous clip is saved and restored afterwards, so that labels and the
                // border can draw outside the plot area.
                var oldClip = g.Clip;
                g.ResetClip();
                g.SetClip(bounds);
                foreach (var item in toRender)
                    if (item.IsVisible)
                        item.Renderer.Render(localToScreenTransform, g);

                g.ResetClip();
                g.SetClip(oldClip, CombineMode.Replace);
                // The border is drawn after the clip is restored, so its right and bottom edges
                // are not cut off.
                g.DrawRectangle(Pens.Black, bounds);

                // draw the coordinate labels
                foreach (var item in this._renderTarget.Children.OfType<CanvasObjectCoordinateLabel>().ToList())
                    if (item.IsVisible)
                        item.Renderer.Render(localToScreenTransform, g);
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }
    }
}
