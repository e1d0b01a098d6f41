/*
 * Steps the style of the selected coil, contact or data element through a fixed cycle as an
 * undoable command, by visiting the element. Do moves one step forward and Undo one step back,
 * using a flag that the visit methods read. The cell is redrawn when the visit returns true.
 * Element kinds without a style are visited but left unchanged.
 */
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.PlugIns.LadderEditor.Commands
{
    class CmdToggleItemStyle : UI.Command, IElementVisitor<bool>
    {
        private ILadderEditorHost _host;
        private NavigationPosition _selection;
        /// <summary>
        /// Direction read by the visit methods: true steps forward and false steps back. Do and
        /// Undo set it before each visit.
        /// </summary>
        private bool _toggleForward = true;

        public CmdToggleItemStyle(ILadderEditorHost host)
        {
            _host = host;
        }

        public override bool Do(UI.FFLDEditor context)
        {
            // The selection is saved so Undo can select the same position and find the same cell
            // again.
            _selection = context.ProgramView.SelectedPosition;

            var cellView = context.ProgramView.SelectedNetworks.FirstOrDefault()?.SelectedCells?.FirstOrDefault();
            if (cellView != null)
            {
                _toggleForward = true;
                // Every visit method returns true, so any selected element is redrawn and Do
                // succeeds even when its style did not change.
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
            // Restoring the selection first makes the first selected cell the one Do changed.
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
        /// Blocks have no style cycle and are accepted unchanged.
        /// </summary>
        public bool VisitBlock(Block block)
        {
            return true;
        }

        public bool VisitCoil(Coil coil)
        {
            // Forward order is OTE, OTO, OTP, OTN, OTS, OTR and back to OTE, and backward reverses
            // it. So Do on OTP gives OTN, and Undo on OTN gives OTP again. Any other coil type is
            // left as it is.
            switch (coil.CoilType)
            {
                case CoilType.OTE:
                    coil.CoilType = _toggleForward ? CoilType.OTO : CoilType.OTR;
                    break;
                case CoilType.OTO:
                    coil.CoilType = _toggleForward ? CoilType.OTP : CoilType.OTE;
                    break;
                case CoilType.OTP:
                    coil.CoilType = _toggleForward ? CoilType.OTN : CoilType.OTO;
                    break;
                case CoilType.OTN:
                    coil.CoilType = _toggleForward ? CoilType.OTS : CoilType.OTP;
                    break;
                case CoilType.OTS:
                    coil.CoilType = _toggleForward ? CoilType.OTR : CoilType.OTN;
                    break;
                case CoilType.OTR:
                    coil.CoilType = _toggleForward ? CoilType.OTE : CoilType.OTS;
                    break;
            }
            return true;
        }

        public bool VisitComment(Comment comment)
        {
            return true;
        }

        public bool VisitContact(Contact contact)
        {
            // Forward order is XIC, XIO, XIP, XIF, XOP, XOF and back to XIC, and backward reverses
            // it. For example, Do on XOF wraps to XIC, and Undo on XIC returns to XOF.
            switch (contact.ContactType)
            {
                case ContactType.XIC:
                    contact.ContactType = _toggleForward ? ContactType.XIO : ContactType.XOF;
                    break;
                case ContactType.XIO:
                    contact.ContactType = _toggleForward ? ContactType.XIP : ContactType.XIC;
                    break;
                case ContactType.XIP:
                    contact.ContactType = _toggleForward ? ContactType.XIF : ContactType.XIO;
                    break;
                case ContactType.XIF:
                    contact.ContactType = _toggleForward ? ContactType.XOP : ContactType.XIP;
                    break;
                case ContactType.XOP:
                    contact.ContactType = _toggleForward ? ContactType.XOF : ContactType.XIF;
                    break;
                case ContactType.XOF:
                    contact.ContactType = _toggleForward ? ContactType.XIC : ContactType.XOP;
                    break;
            }
            return true;
        }

        public bool VisitData(Data data)
        {
            // Only two states exist, so the swap ignores the direction and undoes itself; other
            // data types stay unchanged.
            if (data.DataType == DataType.INP)
            {
                data.DataType = DataType.NIN;
            }
            else if (data.DataType == DataType.NIN)
            {
                data.DataType = DataType.INP;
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
