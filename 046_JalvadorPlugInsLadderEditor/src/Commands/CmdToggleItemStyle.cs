using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.PlugIns.LadderEditor.Commands
{
    /// <summary>
    /// Cycles the style of the selected element; it visits itself, and _toggleForward picks the
    /// direction so Undo is the reverse step.
    /// </summary>
    class CmdToggleItemStyle : UI.Command, IElementVisitor<bool>
    {
        private ILadderEditorHost _host;
        private NavigationPosition _selection;
        private bool _toggleForward = true;

        public CmdToggleItemStyle(ILadderEditorHost host)
        {
            _host = host;
        }

        public override bool Do(UI.FFLDEditor context)
        {
            // The selection is saved so Undo can reselect the same cell before stepping back.
            _selection = context.ProgramView.SelectedPosition;

            var cellView = context.ProgramView.SelectedNetworks.FirstOrDefault()?.SelectedCells?.FirstOrDefault();
            if (cellView != null)
            {
                _toggleForward = true;
                if (cellView.ProgramElement.AcceptVisitor(this))
                {
                    cellView.RedrawVisual();
                    return true;
                }
            }
            return false;
        }

        public override bool Undo(UI.FFLDEditor context)
        {
            context.ProgramView.SelectedPosition = _selection;
            var cellView = context.ProgramView.SelectedNetworks.FirstOrDefault()?.SelectedCells?.FirstOrDefault();
            if (cellView != null)
            {
                _toggleForward = false;
                if (cellView.ProgramElement.AcceptVisitor(this))
                {
                    cellView.RedrawVisual();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Element kinds with no styles return true, so Do succeeds and redraws without changing
        /// them.
        /// </summary>
        public bool VisitBlock(Block block)
        {
            return true;
        }

        /// <summary>
        /// Forward order: Normal, Negated, RisingEdgeTrigger, FallingEdgeTrigger, SetCoil,
        /// ResetCoil, then back to Normal; backward runs the same ring in reverse.
        /// </summary>
        public bool VisitCoil(Coil coil)
        {
            switch (coil.CoilType)
            {
                case CoilType.Normal:
                    coil.CoilType = _toggleForward ? CoilType.Negated : CoilType.ResetCoil;
                    break;
                case CoilType.Negated:
                    coil.CoilType = _toggleForward ? CoilType.RisingEdgeTrigger : CoilType.Normal;
                    break;
                case CoilType.RisingEdgeTrigger:
                    coil.CoilType = _toggleForward ? CoilType.FallingEdgeTrigger : CoilType.Negated;
                    break;
                case CoilType.FallingEdgeTrigger:
                    coil.CoilType = _toggleForward ? CoilType.SetCoil : CoilType.RisingEdgeTrigger;
                    break;
                case CoilType.SetCoil:
                    coil.CoilType = _toggleForward ? CoilType.ResetCoil : CoilType.FallingEdgeTrigger;
                    break;
                case CoilType.ResetCoil:
                    coil.CoilType = _toggleForward ? CoilType.Normal : CoilType.SetCoil;
                    break;
            }
            return true;
        }

        public bool VisitComment(Comment comment)
        {
            return true;
        }

        /// <summary>
        /// Forward order: NormallyOpened, NormallyClosed, RisingEdge, FallingEdgeTrigger,
        /// SetContact, ResetContact, then back to NormallyOpened; backward reverses it.
        /// </summary>
        public bool VisitContact(Contact contact)
        {
            switch (contact.ContactType)
            {
                case ContactType.NormallyOpened:
                    contact.ContactType = _toggleForward ? ContactType.NormallyClosed : ContactType.ResetContact;
                    break;
                case ContactType.NormallyClosed:
                    contact.ContactType = _toggleForward ? ContactType.RisingEdge : ContactType.NormallyOpened;
                    break;
                case ContactType.RisingEdge:
                    contact.ContactType = _toggleForward ? ContactType.FallingEdgeTrigger : ContactType.NormallyClosed;
                    break;
                case ContactType.FallingEdgeTrigger:
                    contact.ContactType = _toggleForward ? ContactType.SetContact : ContactType.RisingEdge;
                    break;
                case ContactType.SetContact:
                    contact.ContactType = _toggleForward ? ContactType.ResetContact : ContactType.FallingEdgeTrigger;
                    break;
                case ContactType.ResetContact:
                    contact.ContactType = _toggleForward ? ContactType.NormallyOpened : ContactType.SetContact;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Only two states, so forward and backward give the same result and _toggleForward is not
        /// read; other data types are left as they are.
        /// </summary>
        public bool VisitData(Data data)
        {
            if (data.DataType == DataType.Move)
            {
                data.DataType = DataType.MultiMove;
            }
            else if (data.DataType == DataType.MultiMove)
            {
                data.DataType = DataType.Move;
            }
            return true;
        }

        public bool VisitJump(Jump jump)
        {
            return true;
        }

        public bool VisitLine(Line line)
        {
            return true;
        }

        public bool VisitBranch(Branch line)
        {
            return true;
        }

        public bool VisitNetwork(Network network)
        {
            return true;
        }

        public bool VisitRail(Rail rail)
        {
            return true;
        }
    }
}
