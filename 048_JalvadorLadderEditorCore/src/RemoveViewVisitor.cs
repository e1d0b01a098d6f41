/*
 * Removes one cell view from a network's connection graph, rewires its neighbours and returns
 * whether the removal went through. Neighbours are found only through an element's first input and
 * first output. RemovedPosition is left pointing at a neighbouring view. Blocks and branches first
 * strip their side inputs and outputs: data views are removed recursively with this same visitor,
 * and whole downstream chains go through NetworkView.RemoveCells, before the main path is bridged.
 * Contacts, coils and data bridge the previous element to the next where possible, lines are
 * removed only when forced, and rails never are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    internal class RemoveViewVisitor : ICellViewVisitor<bool>
    {
        /// <summary>
        /// Only VisitLineView reads this flag.
        /// </summary>
        private bool _force;

        /// <summary>
        /// Written by ConnectNeighbours and RemoveElement. It is usually the previous neighbour, or
        /// the next one when RemoveElement finds no previous neighbour. It is left unchanged for
        /// rail-to-rail removals and for an element with no neighbours.
        /// </summary>
        public CellView RemovedPosition { get; private set; }

        internal RemoveViewVisitor(bool force)
        {
            _force = force;
        }

        private CellView NextElement(CellView cellView)
        {
            // Null unless HasNextElements is true; otherwise it is the destination of output 0
            // only.
            return cellView.HasNextElements ? cellView?.OutputConnectionPoints?.FirstOrDefault()?.DestinationView as CellView : null;
        }

        private CellView PrevElement(CellView cellView)
        {
            return cellView.HasPreviousElements ? cellView?.InputConnectionPoints.FirstOrDefault()?.SourceView as CellView : null;
        }

        /// <summary>
        /// Needs a next element, while prev may be null. Both facing connection points must point
        /// back at the element, or false is returned before anything is changed.
        /// </summary>
        private bool ConnectNeighbours(CellView element)
        {
            CellView prev = PrevElement(element);
            CellView next = NextElement(element);

            if (next == null)
                return false;

            IBaseConnectionPoint prevConnectionPoint = null;

            if (prev != null)
            {
                prevConnectionPoint = prev.OutputConnectionPoints.FirstOrDefault(c => c != null && c.DestinationView == element);
                if (prevConnectionPoint == null)
                    return false;
            }

            IBaseConnectionPoint nextConnectionPoint = next.InputConnectionPoints.FirstOrDefault(c => c != null && c.SourceView == element);
            if (nextConnectionPoint == null)
                return false;


            bool disposeElement = true;

            // When the element sits alone between two rails, its connection points are removed
            // from both rails rather than the rails being joined directly.
            if (prev is RailView && next is RailView)
            {
                if (prevConnectionPoint != null)
                    prev.RemoveOutput(prevConnectionPoint);

                next.RemoveInput(nextConnectionPoint.Index);
            }
            else if (prev != null && prev.IsVerticalElement && next.IsVerticalElement)
            {
                if (!(element.ProgramElement is Line))
                {
                    Line line = new Line(element.NetworkView.Network)
                    {
                        Row = element.ProgramElement.Row,
                        Column = element.ProgramElement.Column
                    };
                    LineView lineView = ViewFactory.CreateView(line, element.NetworkView as NetworkView) as LineView;
                    if (lineView != null)
                    {
                        lineView.VisualColumn = element.VisualColumn;
                        lineView.VisualRow = element.VisualRow;
                        lineView.VisualWidth = element.VisualWidth;
                        lineView.VisualHeight = 1;

                        prevConnectionPoint.SetDestinationView(lineView);
                        lineView.AddInput(prevConnectionPoint);

                        int tmpIndex = nextConnectionPoint.Index;
                        nextConnectionPoint = new BaseConnectionPoint(lineView, next);
                        next.SetInput(tmpIndex, nextConnectionPoint);
                        lineView.SetOutput(0, nextConnectionPoint);

                        RemovedPosition = lineView;
                    }
                }
                else
                {
                    // A line removed here is unlinked and disposed only when next is a block and
                    // the line's first output point has an index above 0. Otherwise it stays in
                    // place and true is still returned.
                    if (next is BlockView && element.OutputConnectionPoints.ElementAt(0).Index > 0)
                    {
                        prevConnectionPoint.SetDestinationView(null);
                        nextConnectionPoint.SetSourceView(null);
                        disposeElement = true;
                    }
                    else
                    {
                        disposeElement = false;
                    }
                }

            }
            else
            {
                // Otherwise prev's point is redirected to next and stored in next's input slot, so
                // both views share one point; with no prev, that slot becomes null.
                if (prevConnectionPoint != null)
                    prevConnectionPoint.SetDestinationView(next);

                next.SetInput(nextConnectionPoint.Index, prevConnectionPoint);
            }

            // Skipped for rail-to-rail, which leaves RemovedPosition as it was.
            if (!(prev is RailView && next is RailView))
                RemovedPosition = prev;

            if (disposeElement)
                element.Dispose();

            return true;
        }

        /// <summary>
        /// Bridges through ConnectNeighbours when both neighbours exist and next is not a rail.
        /// Otherwise it clears only the link on the prev side, or on the next side when there is no
        /// prev, and then disposes the element.
        /// </summary>
        private bool RemoveElement(CellView element)
        {
            CellView prev = PrevElement(element);
            CellView next = NextElement(element);

            if (prev != null && next != null && !(next is RailView))
            {
                return ConnectNeighbours(element);
            }

            if (prev != null)
            {
                IBaseConnectionPoint prevConnectionPoint = prev.OutputConnectionPoints.FirstOrDefault(c => c != null && c.DestinationView == element);
                // If prev does not point at the element, the element is disposed without touching
                // prev or RemovedPosition.
                if (prevConnectionPoint == null)
                {
                    element.Dispose();
                    return true;
                }

                if (prevConnectionPoint != null)
                    prevConnectionPoint.SetDestinationView(null);

                RemovedPosition = prev;
            }
            else if (next != null)
            {
                IBaseConnectionPoint nextConnectionPoint = next.InputConnectionPoints.FirstOrDefault(c => c != null && c.SourceView == element);
                // Fails without disposing anything when next does not point back at the element.
                if (nextConnectionPoint == null)
                    return false;

                nextConnectionPoint.SetSourceView(null);
                RemovedPosition = next;
            }


            element.Dispose();
            return true;
        }

        /// <summary>
        /// Collects the origin and everything reachable after it, up to the rails, and removes them
        /// in one call; Stack.ToArray yields them last-found first.
        /// </summary>
        private void RemoveNextCells(NetworkView network, CellView origin)
        {
            Stack<CellView> nextCells = new Stack<CellView>();
            TraverseNextCells(nextCells, origin);

            network.RemoveCells(nextCells.ToArray(), true);
        }

        private void TraverseNextCells(Stack<CellView> nextCells, CellView thisCell)
        {
            // Depth-first over every output. There is no visited set, so a cell reached along two
            // paths is pushed once per path.
            if (thisCell != null && !(thisCell is RailView))
            {
                nextCells.Push(thisCell as CellView);

                if (thisCell.OutputConnectionPoints != null && thisCell.OutputConnectionPoints.Any())
                {
                    foreach (var connectionPoint in thisCell.OutputConnectionPoints)
                    {
                        CellView toRemove = connectionPoint.DestinationView as CellView;
                        TraverseNextCells(nextCells, toRemove);
                    }
                }
            }
        }



        public bool VisitBlockView(BlockView block)
        {
            // Side inputs from index 1 and all outputs are handled first. Data views are removed
            // through this visitor, and non-data outputs above 0 are removed along with everything
            // after them. The block is then bypassed along input 0 and output 0.
            int inputCount = block.InputConnectionPoints.Count();

            for (int i = 1; i < inputCount; i++)
            {
                var cp = block.InputConnectionPoints.ElementAt(i);
                if (cp != null && cp.SourceView != null)
                {
                    if (cp.SourceView is DataView data)
                    {
                        data.AcceptVisitor(this);
                    }
                    else
                    {
                        cp.SetDestinationView(null);
                    }
                }
            }

            var count = block.OutputConnectionPoints.Count();
            for (int i = 0; i < count; i++)
            {
                var cp = block.OutputConnectionPoints.ElementAt(i);
                if (cp != null && cp.DestinationView != null)
                {
                    if (cp.DestinationView is DataView data)
                    {
                        data.AcceptVisitor(this);
                    }
                    else if (i > 0)
                    {
                        RemoveNextCells(block.NetworkView as NetworkView, cp.DestinationView as CellView);
                    }
                }
            }

            CellView prev = PrevElement(block);
            CellView next = NextElement(block);

            // With a neighbour missing there is nothing to bridge, so RemoveElement only detaches
            // the side that exists.
            if (next == null)
            {
                return RemoveElement(block);
            }

            if (prev == null)
            {
                return RemoveElement(block);
            }

            return ConnectNeighbours(block);
        }

        public bool VisitBranchView(BranchView branch)
        {
            // branches with more than one connected output are not removed
            var outputsCount = branch.OutputConnectionPoints.Where(x => x.DestinationView != null).ToList().Count;
            // In that case true is returned even though the branch stays, so callers see success.
            if (outputsCount > 1)
                return true;

            // Inputs from index 1 are cleared; input 0 is the link from prev used below.
            for (int i = 1; i < branch.InputConnectionPoints.Count(); i++)
            {
                var cp = branch.InputConnectionPoints.ElementAt(i);
                if (cp != null)
                {
                    if (cp.SourceView != null)
                    {
                        cp.SetDestinationView(null);
                    }
                }
            }

            // Always takes index 1; each pass removes that output, connected or not, so the list shrinks.
            while (branch.OutputConnectionPoints.Count() > 1)
            {
                IBaseConnectionPoint cp = branch.OutputConnectionPoints.ElementAt(1);
                if (cp != null)
                {
                    if (cp.DestinationView != null)
                    {
                        RemoveNextCells(branch.NetworkView as NetworkView, cp.DestinationView as CellView);
                    }
                }
                branch.RemoveOutput(cp);
            }

            // Prev's point is redirected to next and placed in next's matching input. With no
            // next, prev gets a fresh empty point at the same index; with no prev, next's input is
            // cleared.
            CellView prev = PrevElement(branch);
            CellView next = NextElement(branch);

            if (prev != null)
            {
                IBaseConnectionPoint prevConnectionPoint = prev.OutputConnectionPoints.FirstOrDefault(c => c != null && c.DestinationView == branch);
                if (prevConnectionPoint != null)
                {
                    if (next != null)
                    {
                        prevConnectionPoint.SetDestinationView(next);
                        IBaseConnectionPoint nextConnectionPoint = next.InputConnectionPoints.FirstOrDefault(c => c != null && c.SourceView == branch);
                        if (nextConnectionPoint != null)
                            next.SetInput(nextConnectionPoint.Index, prevConnectionPoint);

                    }
                    else
                    {
                        prev.SetOutput(prevConnectionPoint.Index, new BaseConnectionPoint(prev, null));
                    }
                }
            }
            else if (next != null)
            {
                IBaseConnectionPoint nextConnectionPoint = next.InputConnectionPoints.FirstOrDefault(c => c != null && c.SourceView == branch);
                if (nextConnectionPoint != null)
                    next.SetInput(nextConnectionPoint.Index, null);
            }

            if (branch.InputConnectionPoints.Any())
                branch.RemoveInput(0);

            if (branch.OutputConnectionPoints.Any())
                branch.OutputConnectionPoints.ElementAt(0).SetDestinationView(null);

            branch.Dispose();

            return true;
        }

        public bool VisitCoilView(CoilView coil)
        {
            // Bridges prev to next unless next is missing or a rail, in which case the coil is
            // only detached.
            CellView next = NextElement(coil);
            if (next != null && !(next is RailView))
            {
                return ConnectNeighbours(coil);
            }

            return RemoveElement(coil);
        }

        public bool VisitCommentView(CommentView comment)
        {
            return RemoveElement(comment);
        }

        public bool VisitContactView(ContactView contact)
        {
            // Same rule as for coils.
            CellView next = NextElement(contact);
            if (next != null && !(next is RailView))
            {
                return ConnectNeighbours(contact);
            }

            return RemoveElement(contact);
        }

        public bool VisitDataView(DataView data)
        {

            // NIN and Uninitialized data are never bridged; other data is bridged to its next
            // element when it has one.
            if ((data.Model as Data).DataType == DataType.NIN || (data.Model as Data).DataType == DataType.Uninitialized)
            {
                return RemoveElement(data);
            }

            if (NextElement(data) != null)
            {
                return ConnectNeighbours(data);
            }

            return RemoveElement(data);
        }

        public bool VisitJumpView(JumpView jump)
        {
            return RemoveElement(jump);
        }

        public bool VisitLineView(LineView line)
        {
            // Without force a line is never removed. When forced, a line ending at a rail is
            // detached, and a line between two branch or block elements is kept and reported as
            // not removed.
            if (_force)
            {
                CellView prev = PrevElement(line);
                CellView next = NextElement(line);

                if (next != null && next is RailView)
                    return RemoveElement(line);

                if (prev != null && next != null)
                {
                    if (prev is BranchView || prev is BlockView)
                    {
                        if (next is BranchView || next is BlockView)
                            return false;

                    }
                }

                return RemoveElement(line);
            }

            return false;
        }

        public bool VisitRailView(RailView rail)
        {
            // Rails cannot be removed.
            return false;
        }
    }
}
