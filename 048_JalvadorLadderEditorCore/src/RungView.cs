/*
 * Plain layout record for one rung: its cell views, nested rungs, an entry connection point, and
 * its visual and logical size and position. The lists start empty, and everything else is set by
 * callers.
 */
using System.Collections.Generic;

namespace Jalvador.LadderEditorCore
{
    internal class RungView
    {
        internal List<CellView> Elements { get; set; } = new List<CellView>();

        internal List<RungView> InnerRungViews { get; set; } = new List<RungView>();
        internal BaseConnectionPoint ConnectionPoint { get; set; }

        internal int VisualHeight { get; set; }

        internal int VisualWidth { get; set; }
        internal int LogicalHeight { get; set; }

        internal int LogicalWidth { get; set; }

        internal int VisualRow { get; set; }

        internal int VisualColumn { get; set; }

        internal int Row { get; set; }

        internal int Column { get; set; }
    }
}
