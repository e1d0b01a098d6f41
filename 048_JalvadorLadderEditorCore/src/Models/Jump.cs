/*
 * A cell carrying a return flag that is fixed at construction and read-only afterwards; element
 * visitors reach it through VisitJump.
 */
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    public class Jump : Cell
    {
        private bool _isReturn;

        public bool IsReturn
        {
            get { return _isReturn; }
        }

        public Jump(Network owner, bool isReturn)
            : base(owner)
        {
            this._isReturn = isReturn;
        }

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitJump(this);
        }
    }
}
