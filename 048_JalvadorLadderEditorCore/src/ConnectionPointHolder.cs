/*
 * A placeholder output connection point with index -1 that places itself on the first row below
 * everything its source view's outputs lead to.
 */
using System;
using System.Linq;
using System.Windows;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    internal class ConnectionPointHolder : BaseConnectionPoint
    {
        public override int Index
        {
            get { return -1; }
        }

        public override int VisualRow
        {
            get
            {
                if (!SourceView.OutputConnectionPoints.Any(cp => cp != null && cp.DestinationView != null))
                    return (SourceView is RailView) ? SourceView.VisualRow : SourceView.VisualRow - 1;
                // Example: destinations at row 0 with height 2 and at row 3 with height 1 give
                // max(2, 4) = 4. With none connected, a rail uses its own row and any other view
                // the row above.
                return SourceView.OutputConnectionPoints.Where(cp => cp != null && cp.DestinationView != null).Max(p => p.DestinationView.VisualRow + p.DestinationView.VisualHeight);
            }
        }

        internal ConnectionPointHolder(CellView currentView, CellView connecteView)
            : base(currentView, connecteView)
        {
        }
    }
}
