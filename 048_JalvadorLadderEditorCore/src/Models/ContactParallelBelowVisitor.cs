/*
 * Places a view in parallel with the point that currently feeds a target, by joining both into a
 * Branch that then feeds the target. For most targets a new Branch is created. Its inputs are the
 * old point and then the inserted view's first output, and its BranchConnectionPoint output takes
 * over the target's input. A block also gets a new Line between the Branch and its input, while an
 * existing Branch target just gains the inserted view as an extra input and same-cell element.
 * Comment and data targets are refused, and any exception returns false with earlier links kept.
 */
using System;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    internal class ContactParallelBelowVisitor : ICellViewVisitor<Boolean>
    {
        /// <summary>
        /// The view to put in parallel; its Model is passed to every new Branch and its first
        /// output becomes a branch input.
        /// </summary>
        private CellView _viewToInsert;
        /// <summary>
        /// The point that feeds the target now; it is rerouted into the Branch, and its Index gives
        /// the target slot for blocks and branches.
        /// </summary>
        private BaseConnectionPoint _connectionPoint;

        internal ContactParallelBelowVisitor(CellView viewToInsert, BaseConnectionPoint connectionPoint)
        {
            this._viewToInsert = viewToInsert;
            this._connectionPoint = connectionPoint;
        }

        /// <summary>
        /// Builds old point + inserted view -&gt; new Branch -&gt; new Line -&gt; block. The Line
        /// is wired to the block first, at the old point's Index, and then the Branch is created
        /// and linked to both sides.
        /// </summary>
        public Boolean VisitBlockView(BlockView block)
        {
            try
            {
                CellView lineView = ViewFactory.CreateView(new Line(block.NetworkView.Network), block.NetworkView as NetworkView) as CellView;
                // The Line's output slot 0 gets a fresh point aimed at the block, so the block
                // input can be replaced before the Branch exists.
                lineView.SetOutput(0, new BaseConnectionPoint(lineView, block));
                block.SetInput(this._connectionPoint.Index, lineView.OutputConnectionPoints.ElementAt(0));
                
                // The new Branch receives the inserted view's model along with the network.
                CellView branchView = ViewFactory.CreateView(new Branch(block.NetworkView.Network, this._viewToInsert.Model), block.NetworkView as NetworkView) as CellView;
                // The old point is retargeted and added before the inserted view's output, so it
                // is the Branch's first input and the new view's output is the second.
                this._connectionPoint.SetDestinationView(branchView);
                branchView.AddInput(_connectionPoint);
                BranchConnectionPoint branchConnectionPoint = new BranchConnectionPoint(branchView, lineView);
                branchView.AddOutput(branchConnectionPoint);
                // The Line now takes the Branch output as its input, closing the path from the
                // Branch to the block.
                lineView.AddInput(branchConnectionPoint);
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branchView);
                branchView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An existing Branch absorbs the new view: the view's model joins SameCellElement, and its
        /// output is inserted right after the old point. Example: if the old point sits at Index 1,
        /// the new output goes to slot 2 and any later inputs shift up by one.
        /// </summary>
        public Boolean VisitBranchView(BranchView branch)
        {
            try
            {
                (branch.Model as Branch).SameCellElement.Add(this._viewToInsert.Model);
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branch);
                branch.InsertInput(this._connectionPoint.Index+1, this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }            
        }

        /// <summary>
        /// A coil target gets the new Branch's output directly at input 0, with no Line in between.
        /// </summary>
        public Boolean VisitCoilView(CoilView coil)
        {
            try
            {
                CellView branchView = ViewFactory.CreateView(new Branch(coil.NetworkView.Network, this._viewToInsert.Model), coil.NetworkView as NetworkView) as CellView;
                this._connectionPoint.SetDestinationView(branchView);
                branchView.AddInput(this._connectionPoint);
                BranchConnectionPoint branchConnectionPoint = new BranchConnectionPoint(branchView, coil);
                branchView.AddOutput(branchConnectionPoint);
                coil.SetInput(0, branchConnectionPoint);
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branchView);
                branchView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Boolean VisitCommentView(CommentView comment)
        {
            return false;
        }

        /// <summary>
        /// Wired like a coil. The branch output is read back with ElementAt(0), which is the
        /// BranchConnectionPoint just added to the fresh Branch.
        /// </summary>
        public Boolean VisitContactView(ContactView contact)
        {
            try
            {
                CellView branchView = ViewFactory.CreateView(new Branch(contact.NetworkView.Network, this._viewToInsert.Model), contact.NetworkView as NetworkView) as CellView;
                this._connectionPoint.SetDestinationView(branchView);
                branchView.AddInput(this._connectionPoint);
                BranchConnectionPoint branchConnectionPoint = new BranchConnectionPoint(branchView, contact);
                branchView.AddOutput(branchConnectionPoint);
                contact.SetInput(0, branchView.OutputConnectionPoints.ElementAt(0));
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branchView);
                branchView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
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

        /// <summary>
        /// A jump target is wired the same way as a coil.
        /// </summary>
        public Boolean VisitJumpView(JumpView jump)
        {
            try
            {
                CellView branchView = ViewFactory.CreateView(new Branch(jump.NetworkView.Network, this._viewToInsert.Model), jump.NetworkView as NetworkView) as CellView;
                this._connectionPoint.SetDestinationView(branchView);
                branchView.AddInput(this._connectionPoint);
                BranchConnectionPoint branchConnectionPoint = new BranchConnectionPoint(branchView, jump);
                branchView.AddOutput(branchConnectionPoint);
                jump.SetInput(0, branchConnectionPoint);
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branchView);
                branchView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An existing Line target takes the Branch output at input 0, in place of the old point.
        /// </summary>
        public Boolean VisitLineView(LineView line)
        {
            try
            {
                CellView branchView = ViewFactory.CreateView(new Branch(line.NetworkView.Network, this._viewToInsert.Model), line.NetworkView as NetworkView) as CellView;
                this._connectionPoint.SetDestinationView(branchView);
                branchView.AddInput(this._connectionPoint);
                BranchConnectionPoint branchConnectionPoint = new BranchConnectionPoint(branchView, line);
                branchView.AddOutput(branchConnectionPoint);
                line.SetInput(0, branchConnectionPoint);
                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branchView);
                branchView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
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
                // The old point is taken off the rail and routed into the new branch. The branch's
                // output then feeds the rail in its place.
                rail.RemoveInput(this._connectionPoint);
                // The rail input was removed before the Branch was built, so the rail never holds
                // both the old point and the branch output.
                CellView branchView = ViewFactory.CreateView(new Branch(rail.NetworkView.Network, this._viewToInsert.Model), rail.NetworkView as NetworkView) as CellView;
                this._connectionPoint.SetDestinationView(branchView);
                branchView.AddInput(this._connectionPoint);
                BranchConnectionPoint branchConnectionPoint = new BranchConnectionPoint(branchView, rail);
                branchView.AddOutput(branchConnectionPoint);
                rail.AddInput(branchConnectionPoint);

                this._viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(branchView);
                branchView.AddInput(this._viewToInsert.OutputConnectionPoints.ElementAt(0));
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
