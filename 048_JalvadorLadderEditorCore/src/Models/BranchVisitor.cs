/*
 * Splices a view's output into the target view that currently takes a given connection point as
 * input, adding a BranchConnectionPoint output to the inserted view. The visitor method the target
 * dispatches to picks the wiring. Blocks and branches get a new Line cell between them and the
 * inserted view. Coils, contacts, jumps and lines are fed directly at input 0, and a rail swaps
 * the old point for the new one. Any exception is turned into false, and links made before it are
 * left in place.
 */
using System;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    internal class BranchVisitor : ICellViewVisitor<Boolean>
    {
        /// <summary>
        /// The view whose output is being wired in; every method links onward through its first
        /// output.
        /// </summary>
        private CellView _viewToInsert;
        /// <summary>
        /// The point that feeds the target now; block and branch methods look up its slot to know
        /// which input to replace.
        /// </summary>
        private BaseConnectionPoint _connectionPoint;

        internal BranchVisitor(CellView viewToInsert, BaseConnectionPoint connectionPoint)
        {
            this._viewToInsert = viewToInsert;
            this._connectionPoint = connectionPoint;
        }

        /// <summary>
        /// Builds inserted view -&gt; new Line -&gt; block. The Line is created in the block's
        /// network and takes the inserted view's first output as its input. The Line's first output
        /// then replaces the block input that held the old point.
        /// </summary>
        public Boolean VisitBlockView(BlockView block)
        {
            try
            {
                CellView lineView = ViewFactory.CreateView(new Line(block.NetworkView.Network), block.NetworkView as NetworkView) as CellView;
                this._viewToInsert.AddOutput(new BranchConnectionPoint(this._viewToInsert, lineView));
                // ElementAt(0) is the inserted view's first output, which is the point just added
                // only when the view had no outputs before this call.
                lineView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                lineView.OutputConnectionPoints.ElementAt(0).SetDestinationView(block);
                // The slot to overwrite is wherever the old point sits, so a block with several
                // inputs keeps its other inputs in their slots.
                Int32 index =block.IndexOfInput(this._connectionPoint);
                block.SetInput(index, lineView.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same Line splice as for blocks, applied to the branch's indexed inputs.
        /// </summary>
        public Boolean VisitBranchView(BranchView branch)
        {
            try
            {
                CellView lineView = ViewFactory.CreateView(new Line(branch.NetworkView.Network), branch.NetworkView as NetworkView) as CellView;
                this._viewToInsert.AddOutput(new BranchConnectionPoint(this._viewToInsert, lineView));
                lineView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                lineView.OutputConnectionPoints.ElementAt(0).SetDestinationView(branch);
                Int32 index = branch.IndexOfInput(this._connectionPoint);
                branch.SetInput(index, lineView.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A coil gets the new BranchConnectionPoint directly as input 0, with no Line in between;
        /// whatever fed input 0 before is replaced.
        /// </summary>
        public Boolean VisitCoilView(CoilView coil)
        {
            try
            {
                this._viewToInsert.AddOutput(new BranchConnectionPoint(this._viewToInsert, coil));
                coil.SetInput(0, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing is wired for a comment, yet success is reported.
        /// </summary>
        public Boolean VisitCommentView(CommentView comment)
        {
            return true;
        }

        public Boolean VisitContactView(ContactView contact)
        {
            try
            {
                this._viewToInsert.AddOutput(new BranchConnectionPoint(this._viewToInsert, contact));
                contact.SetInput(0, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Data views are refused: false is returned and nothing is linked.
        /// </summary>
        public Boolean VisitDataView(DataView data)
        {
            return false;
        }

        public Boolean VisitJumpView(JumpView jump)
        {
            try
            {
                this._viewToInsert.AddOutput(new BranchConnectionPoint(this._viewToInsert, jump));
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
                this._viewToInsert.AddOutput(new BranchConnectionPoint(this._viewToInsert, line));
                line.SetInput(0, this._viewToInsert.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Boolean VisitRailView(RailView rail)
        {
            try
            {
                // At the end rail the old point is removed and the branch's new output is added
                // as a rail input in its place.
                this._viewToInsert.AddOutput(new BranchConnectionPoint(this._viewToInsert, rail));
                rail.RemoveInput(this._connectionPoint);
                rail.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
