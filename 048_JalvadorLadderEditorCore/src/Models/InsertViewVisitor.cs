/*
 * Wires a newly created cell view into a network's view graph at a chosen connection point.
 * InsertView builds an InsertViewVisitor for that point and dispatches on the view to insert. Each
 * Visit method checks placement with CouldAddToRightSide or CouldAddToLeftSide, rewires connection
 * points and returns whether the insert is accepted. When the point already led somewhere, a
 * second visitor such as BlockVisitor is dispatched on that old destination to reconnect it behind
 * the new view. Line and rail views are refused, and InsertView turns any exception into false.
 */
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using System;
using System.Linq;

namespace Jalvador.LadderEditorCore.Models
{
    internal class InsertViewVisitor : ICellViewVisitor<bool>
    {
        private BaseConnectionPoint _connectionPoint;
        private CellView _sourceView;
        private CellView _destinationView;
        /// <summary>
        /// When true, a contact is joined in parallel with a contact source through a branch
        /// instead of being wired in series. A block-input insert from a contact source then nests
        /// a parallel insert.
        /// </summary>
        private bool _isParallelBelow;

        public InsertViewVisitor(BaseConnectionPoint connectionPoint, bool isParallelBelow)
        {
            _connectionPoint    = connectionPoint;
            // Both ends are read once here. Later SetDestinationView calls move the point, but
            // these fields keep the ends it had on entry, and the Visit methods use them to
            // reconnect the old destination.
            _sourceView         = connectionPoint.SourceView as CellView;
            _destinationView    = connectionPoint.DestinationView as CellView;
            _isParallelBelow    = isParallelBelow;
        }

        /// <summary>
        /// A block goes to the right of the source. After a branch, rail or block source a new line
        /// is placed first and the block hangs off that line's output. Otherwise the block takes
        /// over the original point at input 0.
        /// </summary>
        public bool VisitBlockView(BlockView block)
        {
            if (_sourceView == null || !_sourceView.CouldAddToRightSide(block, _connectionPoint.Index))
            {
                return false;
            }

            var newLine = InsertNewLineAfterBranch(_sourceView);
            if (newLine != null)
            {
                var cp = new BaseConnectionPoint(newLine, block);
                newLine.SetOutput(0, cp);
                block.SetInput(0, cp);
            }
            else
            {
                _connectionPoint.SetDestinationView(block);
                block.SetInput(0, _connectionPoint);
            }

            // A missing or disposed old destination counts as success. A live one is handed to
            // BlockVisitor, which feeds it from the block.
            return _destinationView == null || _destinationView.IsDisposed || _destinationView.AcceptVisitor<bool>(new BlockVisitor(block, _connectionPoint));
        }

        public bool VisitBranchView(BranchView branch)
        {
            if (_sourceView == null || !_sourceView.CouldAddToRightSide(branch, _connectionPoint.Index))
            {
                return false;
            }

            // A branch after a branch is accepted without any wiring, and a block source is
            // refused. Any other source gives the branch the original point as a new input.
            if (_sourceView is BranchView)
            {
                return true;
            }

            if (_sourceView is BlockView)
            {
                return false;
            }

            _connectionPoint.SetDestinationView(branch);
            branch.AddInput(_connectionPoint);

            return _destinationView == null || _destinationView.IsDisposed || _destinationView.AcceptVisitor<bool>(new BranchVisitor(branch, _connectionPoint));
        }

        public bool VisitCoilView(CoilView coil)
        {
            // A non-null result means the destination was a block and InsertBlockInput has already
            // decided.
            bool? r = InsertBlockInput(coil);
            if (r != null)
            {
                return (bool)r;
            }

            if (_sourceView == null || !_sourceView.CouldAddToRightSide(coil, _connectionPoint.Index))
            {
                return false;
            }

            ConnectOutputAndInput(coil);

            if (_destinationView != null && !_destinationView.IsDisposed)
            {
                return _destinationView.AcceptVisitor<bool>(new CoilVisitor(coil, _connectionPoint));
            }

            // With no live destination, the coil's output 0 gets a new point to the network's end
            // rail.
            var outputCp = new BaseConnectionPoint(coil, coil.NetworkView.EndRail as CellView);
            coil.SetOutput(0, outputCp);

            return true;
        }

        public bool VisitCommentView(CommentView comment)
        {
            return true;
        }

        public bool VisitContactView(ContactView contact)
        {
            bool? r = InsertBlockInput(contact);
            if (r != null)
            {
                // A contact placed as a block input that still has no input is fed from the start
                // rail through a new branch point, so its left side is not left open.
                if ((bool) r &&
                    contact.InputConnectionPoints != null &&
                    !contact.InputConnectionPoints.Any())
                {
                    var cp = new BranchConnectionPoint(contact.NetworkView.StartRail as CellView, contact);
                    (contact.NetworkView.StartRail as CellView).AddOutput(cp);
                    contact.AddInput(cp);
                }
                return (bool) r;
            }

            if (_sourceView == null || !_sourceView.CouldAddToRightSide(contact, _connectionPoint.Index))
            {
                return false;
            }

            // For a parallel insert the source must be a contact. The steps below differ by what
            // feeds the source.
            if (_isParallelBelow)
            {
                if (!(_sourceView is ContactView))
                {
                    return false;
                }

                BranchConnectionPoint cp;
                // The source has no input yet: a new branch is created, and the source and then
                // the contact are inserted after it by nested InsertView calls with the parallel
                // flag off.
                if (_sourceView.InputConnectionPoints.Count() == 0)
                {
                    //init parent branch
                    var b = ViewFactory.CreateView(new Branch(contact.NetworkView.Network, null), contact.NetworkView as NetworkView) as CellView;
                    cp = new BranchConnectionPoint(b, _sourceView);
                    InsertView(_sourceView, cp, false);

                    var cp2 = new BranchConnectionPoint(b, contact);
                    InsertView(b, cp2, false);
                }
                else
                {
                    // The source already hangs off a branch: a new branch point goes in at Index +
                    // 1, right after the source's own, so the contact becomes the branch's next
                    // output.
                    var branchInput = _sourceView.InputConnectionPoints.ElementAt(0) as BranchConnectionPoint;
                    if (branchInput != null)
                    {
                        var sourceView = branchInput.SourceView as CellView;
                        var newBranchCP = new BranchConnectionPoint(sourceView, contact);
                        sourceView.InsertOutput(branchInput.Index + 1, newBranchCP);

                        contact.ClearInputs();
                        contact.AddInput(newBranchCP);
                    }
                    else
                    {
                        // The source is fed from a block output: a new line goes between the block
                        // and a new branch. The branch's output 0 feeds the source and its output
                        // 1 feeds the contact.
                        var blockInput = _sourceView.InputConnectionPoints.ElementAt(0) as BlockConnectionPoint;
                        if (blockInput != null)
                        {
                            var newLine = ViewFactory.CreateView(new Line(contact.NetworkView.Network), contact.NetworkView as NetworkView) as CellView;
                            blockInput.SetDestinationView(newLine);
                            newLine.ClearInputs();
                            newLine.AddInput(blockInput);

                            //init b
                            var b = ViewFactory.CreateView(new Branch(contact.NetworkView.Network, null), contact.NetworkView as NetworkView) as CellView;
                            newLine.OutputConnectionPoints.ElementAt(0).SetDestinationView(b);
                            b.AddInput(newLine.OutputConnectionPoints.ElementAt(0));

                            var cp2 = new BranchConnectionPoint(b, _sourceView);
                            b.AddOutput(cp2);
                            _sourceView.SetInput(0, cp2);

                            var cp3 = new BranchConnectionPoint(b, contact);
                            b.AddOutput(cp3);
                            b.OutputConnectionPoints.ElementAt(1).SetDestinationView(contact);

                            contact.ClearInputs();
                            contact.AddInput(cp3);
                        }
                        else
                        {
                            //init parent branch
                            var b = ViewFactory.CreateView(new Branch(contact.NetworkView.Network, null), contact.NetworkView as NetworkView) as CellView;
                            // Any other feed: a new branch is spliced in between that feed and the
                            // source, and the contact becomes the branch's second output.
                            _sourceView.InputConnectionPoints.ElementAt(0).SetDestinationView(b);
                            b.AddInput(_sourceView.InputConnectionPoints.ElementAt(0));

                            b.AddOutput(new BranchConnectionPoint(b, _sourceView));

                            _sourceView.SetInput(0, b.OutputConnectionPoints.ElementAt(0));

                            b.AddOutput(new BranchConnectionPoint(b, contact));
                            contact.AddInput(b.OutputConnectionPoints.ElementAt(1));
                        }
                    }
                }

                if (_destinationView != null)
                {
                    // The old destination gets a ContactParallelBelowVisitor to join the two paths
                    // again. Its result is returned here, so the series ContactVisitor below is
                    // not used.
                    return _destinationView.AcceptVisitor<bool>(new ContactParallelBelowVisitor(contact, _connectionPoint));
                }
                else
                {
                    // With nothing after the source, a closing branch is made, and its constructor
                    // marks the contact's model as not horizontal. The original point and the
                    // contact's output 0 both feed it, and the method then returns true below.
                    var line = ViewFactory.CreateView(new Branch(contact.NetworkView.Network, contact.Model), contact.NetworkView as NetworkView) as CellView;

                    _connectionPoint.SetDestinationView(line);
                    line.AddInput(_connectionPoint);

                    var outputCp = contact.OutputConnectionPoints.ElementAt(0);
                    outputCp.SetDestinationView(line);
                    line.AddInput(outputCp);
                }
            }
            else
            {
                ConnectOutputAndInput(contact);
            }

            // Same rule as for blocks: no destination, or a disposed one, counts as success.
            // Otherwise ContactVisitor reconnects it behind the contact.
            return _destinationView == null || _destinationView.IsDisposed || _destinationView.AcceptVisitor<bool>(new ContactVisitor(contact, _connectionPoint));
        }

        public bool VisitDataView(DataView data)
        {
            bool? r = InsertBlockInput(data);
            if (r != null)
            {
                return (bool)r;
            }

            if (_sourceView == null || !_sourceView.CouldAddToRightSide(data, _connectionPoint.Index))
            {
                return false;
            }

            var source = data.Model as Data;
            // Outside a block input, only OUT data is accepted, and only at the end of a block's
            // output with nothing after it. Every other case returns false without wiring.
            if (source != null && source.DataType == DataType.OUT)
            {
                if (_destinationView != null || !(_sourceView is BlockView))
                {
                    return false;
                }

                _connectionPoint.SetDestinationView(data);
                data.ClearInputs();
                data.AddInput(_connectionPoint);

                return true;
            }

            return false;
        }

        public bool VisitJumpView(JumpView jump)
        {
            if (_sourceView == null || !_sourceView.CouldAddToRightSide(jump, _connectionPoint.Index))
            {
                return false;
            }

            // A jump is allowed only where the point leads nowhere or to a rail. The old
            // destination is not reconnected afterwards.
            if (_destinationView != null && !(_destinationView is RailView))
            {
                return false;
            }

            ConnectOutputAndInput(jump);

            return true;
        }

        public bool VisitLineView(LineView line)
        {
            return false;
        }

        public bool VisitRailView(RailView rail)
        {
            return false;
        }

        #region Utils

        /// <summary>
        /// Exceptions thrown while wiring are caught and reported as false. Wiring done before the
        /// exception is not rolled back here.
        /// </summary>
        public static bool InsertView(CellView cellToInsert, BaseConnectionPoint connectionPoint, bool isParallelBelow)
        {
            try
            {
                return cellToInsert.AcceptVisitor<bool>(new InsertViewVisitor(connectionPoint, isParallelBelow));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts a new line right after a branch, rail or block source and returns it, or returns
        /// null for any other source; the argument only supplies the network for the line. If the
        /// current point equals the source's GetConnectionPointByIndex(-1, false), the line gets a
        /// new branch output on the source. Otherwise it takes over the current point.
        /// </summary>
        protected CellView InsertNewLineAfterBranch(CellView branch)
        {
            if (_sourceView is BranchView || _sourceView is RailView || _sourceView is BlockView)
            {
                var newLine = ViewFactory.CreateView(new Line(branch.NetworkView.Network), branch.NetworkView as NetworkView) as CellView;
                if (_connectionPoint == _sourceView.GetConnectionPointByIndex(-1, false))
                {
                    var cp = new BranchConnectionPoint(_sourceView, newLine);
                    _sourceView.AddOutput(cp);
                    newLine.ClearInputs();
                    newLine.AddInput(cp);
                }
                else
                {
                    _connectionPoint.SetDestinationView(newLine);
                    newLine.ClearInputs();
                    newLine.AddInput(_connectionPoint);
                }

                return newLine;
            }
            return null;
        }

        /// <summary>
        /// Handles inserts whose destination is a block, putting the view on that block's input
        /// side. Null means the destination is not a block. False means the block refuses the view
        /// on its left, the source is data, or the view is OUT data. True means the view was wired.
        /// </summary>
        private bool? InsertBlockInput(CellView viewToAdd)
        {
            if (_destinationView is BlockView)
            {
                if (!_destinationView.CouldAddToLeftSide(viewToAdd, _connectionPoint.Index))
                {
                    return false;
                }

                if (_sourceView == null)
                {
                    // No source: the view becomes the point's source, so its output 0 drives the
                    // block input directly.
                    _connectionPoint.SetSourceView(viewToAdd);
                    viewToAdd.SetOutput(0, _connectionPoint);
                }
                else if (_sourceView is DataView || ((viewToAdd.Model as Data)?.DataType == DataType.OUT))
                {
                    return false;
                }
                else if ((_sourceView is ContactView) && _isParallelBelow)
                {
                    // Contact source with the parallel flag: a new line now drives the block input
                    // and the source's output 0 feeds that line. The view is then inserted in
                    // parallel with the source through a nested visitor on that new point.
                    var newLine = ViewFactory.CreateView(new Line(viewToAdd.NetworkView.Network), viewToAdd.NetworkView as NetworkView) as CellView;
                    _connectionPoint.SetSourceView(newLine);
                    newLine.SetOutput(0, _connectionPoint);

                    var outputCP = new BaseConnectionPoint(_sourceView, newLine);
                    _sourceView.SetOutput(0, outputCP);
                    newLine.AddInput(outputCP);

                    viewToAdd.AcceptVisitor<bool>(new InsertViewVisitor(outputCP, true));
                }
                else
                {
                    // Series case: the view sits between source and block. It takes a new point
                    // from the source as its only input and the original point as its output 0.
                    var outputCP = new BaseConnectionPoint(_sourceView, viewToAdd);
                    _sourceView.SetOutput(0, outputCP);
                    viewToAdd.ClearInputs();
                    viewToAdd.AddInput(outputCP);

                    _connectionPoint.SetSourceView(viewToAdd);
                    viewToAdd.SetOutput(0, _connectionPoint);
                }

                return true;
            }
            return null;
        }

        /// <summary>
        /// Makes viewToAdd the destination of the current point. The exception is a branch or rail
        /// source whose point equals GetConnectionPointByIndex(-1, false): there a new branch point
        /// is added to the source and replaces the field, so later steps use it. The view's inputs
        /// are then reset to that single point.
        /// </summary>
        private void ConnectOutputAndInput(CellView viewToAdd)
        {
            if ((_sourceView is BranchView) || (_sourceView is RailView))
            {
                if (_connectionPoint == _sourceView.GetConnectionPointByIndex(-1, false))
                {
                    _connectionPoint = new BranchConnectionPoint(_sourceView, viewToAdd);
                    _sourceView.AddOutput(_connectionPoint);
                }
                else
                {
                    _connectionPoint.SetDestinationView(viewToAdd);
                }
            }
            else
            {
                _connectionPoint.SetDestinationView(viewToAdd);
            }

            viewToAdd.ClearInputs();
            viewToAdd.AddInput(_connectionPoint);
        }

        #endregion
    }

    /// <summary>
    /// Reconnects the old destination of a point after a block was inserted in front of it, feeding
    /// it from the block's output 0. Methods wrapped in try return false on any exception.
    /// </summary>
    internal class BlockVisitor : ICellViewVisitor<bool>
    {
        private CellView _viewToInsert;
        private BaseConnectionPoint _connectionPoint;

        internal BlockVisitor(CellView viewToInsert, BaseConnectionPoint connectionPoint)
        {
            _viewToInsert = viewToInsert;
            _connectionPoint = connectionPoint;
        }

        /// <summary>
        /// A block or branch after a block gets a new line between them. The line's output replaces
        /// the original point in the same input slot, found with IndexOfInput.
        /// </summary>
        public bool VisitBlockView(BlockView block)
        {
            try
            {
                var line = ViewFactory.CreateView(new Line(block.NetworkView.Network), block.NetworkView as NetworkView) as CellView;

                _viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(line);
                line.AddInput(_viewToInsert.OutputConnectionPoints.ElementAt(0));

                line.OutputConnectionPoints.ElementAt(0).SetDestinationView(block);

                int inputIndex = block.IndexOfInput(_connectionPoint);
                block.SetInput(inputIndex, line.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool VisitBranchView(BranchView branch)
        {
            try
            {
                var line = ViewFactory.CreateView(new Line(branch.NetworkView.Network), branch.NetworkView as NetworkView) as CellView;

                _viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(line);
                line.AddInput(_viewToInsert.OutputConnectionPoints.ElementAt(0));

                line.OutputConnectionPoints.ElementAt(0).SetDestinationView(branch);

                int inputIndex = branch.IndexOfInput(_connectionPoint);
                branch.SetInput(inputIndex, line.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Coils, contacts, jumps and lines take the block's output 0 directly at input 0.
        /// </summary>
        public bool VisitCoilView(CoilView coil)
        {
            try
            {
                _viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(coil);
                coil.SetInput(0, _viewToInsert.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool VisitCommentView(CommentView comment)
        {
            return true;
        }

        public bool VisitContactView(ContactView contact)
        {
            try
            {
                _viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(contact);
                contact.SetInput(0, _viewToInsert.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool VisitDataView(DataView data)
        {
            var source = data.Model as Data;
            // Only an OUT data view is wired to the block's output 0. Other data views are left
            // alone.
            if (source != null && source.DataType == DataType.OUT)
            {
                _viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(data);
                data.SetInput(0, _viewToInsert.OutputConnectionPoints.ElementAt(0));
            }
            return false;
        }

        public bool VisitJumpView(JumpView jump)
        {
            try
            {
                _viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(jump);
                jump.SetInput(0, _viewToInsert.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool VisitLineView(LineView line)
        {
            try
            {
                _viewToInsert.OutputConnectionPoints.ElementAt(0).SetDestinationView(line);
                line.SetInput(0, _viewToInsert.OutputConnectionPoints.ElementAt(0));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool VisitRailView(RailView rail)
        {
            try
            {
                // A rail only has the original point removed from its inputs; no new connection to
                // the rail is made here.
                rail.RemoveInput(_connectionPoint);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
