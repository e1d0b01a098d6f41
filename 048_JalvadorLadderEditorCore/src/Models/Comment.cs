/*
 * Models a comment cell that adds no state to Cell and sends visitors to VisitComment.
 */
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    public class Comment : Cell
    {
        public Comment(Network owner)
            : base(owner)
        {
        }

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitComment(this);
        }
    }
}
