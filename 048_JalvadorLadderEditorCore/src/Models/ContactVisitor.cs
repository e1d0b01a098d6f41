/*
 * Reroutes a target's input so it comes from the inserted view's first output in place of a given
 * connection point. Each accepting method first aims that output at the target and then overwrites
 * one input. For blocks, branches and rails this is the slot holding the old point; for coils,
 * contacts, jumps and lines it is slot 0. Comment and data targets get false. Any exception also
 * yields false, and steps already done are left in place.
 */
using System;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    internal class ContactVisitor : ICellViewVisitor<Boolean>
    {
        /// <summary>
        /// The view being placed; its first output is the one linked to the target.
        /// </summary>
        private CellView _viewToInsert;
        /// <summary>
        /// The point the target takes now; its slot in a multi-input target is the one overwritten.
        /// </summary>
        private BaseConnectionPoint _connectionPoint;

        internal ContactVisitor(CellView viewToInsert, BaseConnectionPoint connectionPoint)
        {
            this._viewToInsert = viewToInsert;
            this._connectionPoint = connectionPoint;
        }

        /// <summary>
        /// The block slot that held the old point is overwritten, and the block's other inputs stay
        /// in their slots.
        /// </summary>
        public Boolean VisitBlockView(BlockView block)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(block);
                Int32 index = block.IndexOfInput(_connectionPoint);
                block.SetInput(index, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// A branch whose inputs do not include the old point is refused with false. By then the
        /// output's destination has already been set to the branch.
        /// </summary>
        public Boolean VisitBranchView(BranchView branch)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branch);
                Int32 index = branch.IndexOfInput(_connectionPoint);
                if (index < 0)
                    return false;
                branch.SetInput(index, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Input 0 is overwritten regardless of what fed the coil before.
        /// </summary>
        public Boolean VisitCoilView(CoilView coil)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(coil);
                coil.SetInput(0, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Comment cells are refused without any change.
        /// </summary>
        public Boolean VisitCommentView(CommentView comment)
        {
            return false;
        }

        public Boolean VisitContactView(ContactView contact)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(contact);
                contact.SetInput(0, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Data views are refused without any change.
        /// </summary>
        public Boolean VisitDataView(DataView data)
        {
            return false;
        }

        public Boolean VisitJumpView(JumpView jump)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(jump);
                jump.SetInput(0, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Boolean VisitLineView(LineView line)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(line);
                line.SetInput(0, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The rail keeps the old point's slot, so the order of the rail's inputs does not change.
        /// </summary>
        public Boolean VisitRailView(RailView rail)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(rail);
                Int32 index = rail.IndexOfInput(_connectionPoint);
                rail.SetInput(index, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
