/*
 * Reroutes a target view's input so it comes from the inserted view's first output instead of from
 * a given connection point. Each accepting method sets that output's destination to the target
 * first and then replaces one of the target's inputs. For blocks, branches and rails this is the
 * slot holding the old point; for coils, contacts, jumps and lines it is slot 0. Comment and data
 * targets are refused with false. Any exception also yields false, and steps done before it stay
 * applied.
 */
using System;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    internal class CoilVisitor : ICellViewVisitor<Boolean>
    {
        /// <summary>
        /// The view being placed; it needs at least one output, since ElementAt(0) throws otherwise
        /// and the method returns false.
        /// </summary>
        private CellView _viewToInsert;
        /// <summary>
        /// The point that feeds the target now; its position in the target's inputs picks the slot
        /// to overwrite.
        /// </summary>
        private BaseConnectionPoint _connectionPoint;

        internal CoilVisitor(CellView viewToInsert, BaseConnectionPoint connectionPoint)
        {
            this._viewToInsert = viewToInsert;
            this._connectionPoint = connectionPoint;
        }

        /// <summary>
        /// The destination is set before the slot is looked up, so a lookup or SetInput that throws
        /// still leaves the output aimed at the block.
        /// </summary>
        public Boolean VisitBlockView(BlockView block)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(block);
                Int32 index = block.IndexOfInput(this._connectionPoint);
                block.SetInput(index, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        public Boolean VisitBranchView(BranchView branch)
        {
            try
            {
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branch);
                Int32 index = branch.IndexOfInput(this._connectionPoint);
                branch.SetInput(index, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Single-input target: input 0 is overwritten, whatever point was there before.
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
        /// Comment cells are refused; false is returned and nothing is touched.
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
        /// The rail keeps the old point's slot for the new output, so the order of the rail's other
        /// inputs stays the same.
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
