/*
 * A cell with no data of its own, whose only behavior is routing element visitors to VisitLine.
 */
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    public class Line : Cell
    {
        public Line(Network owner)
            : base(owner)
        {
        }

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitLine(this);
        }
    }
}
