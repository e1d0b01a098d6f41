/*
 * Splices a new chain of views into a ladder network, running from a given start view to the view
 * the visitor is applied to. ConnectView dispatches on the destination view type: coils, comments,
 * data and jump views accept with no change, while a power rail or a block output other than index
 * 0 refuses. Branches, other rails and blocks first get a fresh XIC contact on the chosen output.
 * VisitHorizontalElement then walks the direction list, creates a branch or a contact for each
 * entry and rewires connection points between views. Any exception during wiring is swallowed and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore.Views
{
    internal class ConnectViewsVisitor : ICellViewVisitor<bool>
    {
        /// <summary>
        /// These fields hold the state for one connection: the view the new chain grows from, the
        /// direction entries that drive it, and which output of the destination view to attach to.
        /// </summary>
        private CellView _startView;
        private List<(bool, bool)> _directions;
        private int _destinationOutputIndex;

        public ConnectViewsVisitor(int destinationOutputIndex, CellView startView, List<(bool, bool)> directions)
        {
            _startView = startView;
            _directions = directions;
            _destinationOutputIndex = destinationOutputIndex;
        }

        public bool VisitBlockView(BlockView block)
        {
            // Only output 0 of a block can be connected; for any other index the visitor returns
            // false without changes.
            if (_destinationOutputIndex == 0)
            {
                var connectionPoint = block.GetConnectionPointByIndex(_destinationOutputIndex, false);
                if (connectionPoint != null)
                {
                    // A new XIC contact is hung on the block output so that the chain starts from
                    // a horizontal element; the contact then goes through the same path as a
                    // visited contact.
                    ContactView contactView = ViewFactory.CreateView(new Contact(block.NetworkView.Network, ContactType.XIC), block.NetworkView as NetworkView) as ContactView;
                    connectionPoint.SetDestinationView(contactView);
                    contactView.AddInput(connectionPoint);
                    return this.VisitContactView(contactView);
                }
            }

            return false;
        }

        public bool VisitBranchView(BranchView branch)
        {
            return this.VisitVerticalElement(branch);
        }

        /// <summary>
        /// Coil, comment, data and jump views need no wiring and report success directly.
        /// </summary>
        public bool VisitCoilView(CoilView coil)
        {
            return true;
        }

        public bool VisitCommentView(CommentView comment)
        {
            return true;
        }

        public bool VisitContactView(ContactView contact)
        {
            return this.VisitHorizontalElement(contact);
        }

        public bool VisitDataView(DataView data)
        {
            return true;
        }

        public bool VisitJumpView(JumpView jump)
        {
            return true;
        }

        public bool VisitLineView(LineView line)
        {
            return this.VisitHorizontalElement(line);
        }

        public bool VisitRailView(RailView rail)
        {
            // A power rail cannot be a connection target; other rails are handled like branches.
            if ((rail.ProgramElement as Rail).RailType == RailType.PowerRail)
                return false;

            return this.VisitVerticalElement(rail);
        }

        /// <summary>
        /// Visits destinationView with a new visitor and returns its result, which is true when
        /// wiring succeeded or was not needed.
        /// </summary>
        public static bool ConnectView(CellView destinationView, int destinationOutputIndex, CellView startView, List<(bool, bool)> directions)
        {
            return destinationView.AcceptVisitor(new ConnectViewsVisitor(destinationOutputIndex, startView, directions));
        }

        /// <summary>
        /// Builds the chain from _startView toward endView. It also returns true when the guard
        /// below skips all work, so false comes only from an exception.
        /// </summary>
        private bool VisitHorizontalElement(CellView endView)
        {
            try
            {
                NetworkView networkView = endView.NetworkView as NetworkView;
                CellView currView = _startView;

                //I only do one connection at a time
                //To test if the connection is possible, I test the outputs
                IBaseConnectionPoint sourceConnectionPoint = _startView.OutputConnectionPoints.ElementAt(0);
                // ElementAt throws when a view has no outputs; the catch below then turns that
                // into false.
                IBaseConnectionPoint destinationConnectionPoint = endView.OutputConnectionPoints.ElementAt(0);

                if ((sourceConnectionPoint != null) && (destinationConnectionPoint != null) && (_directions != null) && (_directions.Any()))
                {
                    //Add lines if an element is dragged onto a line

                    //Add a line if our start node is inserted between elements
                    if ((sourceConnectionPoint.DestinationView != null) && !(sourceConnectionPoint.DestinationView is RailView) && (sourceConnectionPoint.DestinationView.IsVerticalElement))
                    {
                        CellView lineView = ViewFactory.CreateView(new Line(networkView.Network), networkView) as CellView;
                        CellView destinationView = sourceConnectionPoint.DestinationView as CellView;
                        int sourceConnectionPointIndex = sourceConnectionPoint.Index;
                        sourceConnectionPoint.SetDestinationView(lineView);
                        lineView.AddInput(sourceConnectionPoint);
                        _startView.SetOutput(0, sourceConnectionPoint);
                        BaseConnectionPoint connectionPoint = new BaseConnectionPoint(lineView, destinationView);
                        lineView.SetOutput(0, connectionPoint);
                        // The vertical element's input at the saved index now comes from the line,
                        // so the start view reaches it through the line.
                        destinationView.SetInput(sourceConnectionPointIndex, connectionPoint);
                    }

                    //Do the same for the end node
                    if ((destinationConnectionPoint.DestinationView != null) && !(destinationConnectionPoint.DestinationView is RailView) && (destinationConnectionPoint.DestinationView.IsVerticalElement))
                    {
                        CellView lineView = ViewFactory.CreateView(new Line(networkView.Network), networkView) as CellView;
                        CellView sourceView = destinationConnectionPoint.SourceView as CellView;
                        CellView destinationView = destinationConnectionPoint.DestinationView as CellView;
                        int destinationConnectionPointIndex = destinationConnectionPoint.Index;
                        destinationConnectionPoint.SetDestinationView(lineView);
                        lineView.AddInput(destinationConnectionPoint);
                        sourceView.SetOutput(0, destinationConnectionPoint);
                        BaseConnectionPoint connectionPoint = new BaseConnectionPoint(lineView, destinationView);
                        lineView.SetOutput(0, connectionPoint);
                        destinationView.SetInput(destinationConnectionPointIndex, connectionPoint);
                    }

                    // removeConnectors holds the isFirst flag of the previous entry; when it is
                    // true, the next connection is made in reverse or inserted at index 0 instead
                    // of appended.
                    bool removeConnectors = false;
                    for (int i = 0; i < _directions.Count; i++)
                    {
                        // CreateView results are cast with as, so a view of an unexpected type
                        // leaves currView null and ends the walk early.
                        if (currView == null)
                            break;

                        (bool isBranch, bool isFirst) direction = _directions[i];
                        if (direction.isBranch)
                        {
                            // A branch entry creates a BranchView whose Branch is built with the
                            // program element of the first source connection point's source view
                            // as its Cell.
                            BranchView branchView = ViewFactory.CreateView(new Branch(networkView.Network, sourceConnectionPoint.SourceView.ProgramElement as Cell), networkView) as BranchView;
                            if (removeConnectors)
                            {
                                // After an entry with isFirst set, the branch feeds the current
                                // view instead of the current view feeding the branch.
                                BaseConnectionPoint toBranchConnectionPoint = new BaseConnectionPoint(branchView, currView);
                                currView.AddInput(toBranchConnectionPoint);
                                branchView.AddOutput(toBranchConnectionPoint);
                            }
                            else
                            {
                                BaseConnectionPoint toBranchConnectionPoint1 = new BaseConnectionPoint(currView, branchView);
                                currView.SetOutput(0, toBranchConnectionPoint1);
                                branchView.AddInput(toBranchConnectionPoint1);
                            }
                            // On the first entry only, the branch also takes over the non-rail
                            // view the start output points to, replacing that view's input 0; this
                            // is the inserted Line if one was added above.
                            if ((i == 0) && (sourceConnectionPoint.DestinationView != null) && !(sourceConnectionPoint.DestinationView is RailView))
                            {
                                CellView destinationView = sourceConnectionPoint.DestinationView as CellView;
                                BranchConnectionPoint fromBranchConnectionPoint = new BranchConnectionPoint(branchView, destinationView);
                                branchView.AddOutput(fromBranchConnectionPoint);
                                destinationView.SetInput(0, fromBranchConnectionPoint);
                            }
                            currView = branchView;
                            removeConnectors = direction.isFirst;
                        }
                        else
                        {
                            CellView contactView = ViewFactory.CreateView(new Contact(networkView.Network, ContactType.XIC), networkView) as CellView;

                            BranchView branchView = currView as BranchView;
                            if (branchView != null)
                            {
                                // Under a branch, isFirst makes the new contact feed into the
                                // branch; otherwise the branch feeds the contact. In both cases
                                // removeConnectors decides between index 0 and the end of the
                                // branch's list.
                                if (direction.isFirst)
                                {
                                    BaseConnectionPoint fromBranchConnectionPoint = new BaseConnectionPoint(contactView, branchView);
                                    if (removeConnectors)
                                    {
                                        branchView.InsertInput(0, fromBranchConnectionPoint);
                                    }
                                    else
                                    {
                                        branchView.AddInput(fromBranchConnectionPoint);
                                    }
                                    contactView.SetOutput(0, fromBranchConnectionPoint);
                                }
                                else
                                {
                                    BranchConnectionPoint toBranchConnectionPoint = new BranchConnectionPoint(branchView, contactView);
                                    if (removeConnectors)
                                    {
                                        branchView.InsertOutput(0, toBranchConnectionPoint);
                                    }
                                    else
                                    {
                                        branchView.AddOutput(toBranchConnectionPoint);
                                    }
                                    contactView.AddInput(toBranchConnectionPoint);
                                }
                            }
                            else
                            {
                                // A current view that is not a branch simply has its output 0
                                // replaced by a link to the contact.
                                BaseConnectionPoint toBranchConnectionPoint = new BaseConnectionPoint(currView, contactView);
                                currView.SetOutput(0, toBranchConnectionPoint);
                                contactView.AddInput(toBranchConnectionPoint);
                            }

                            currView = contactView;
                            removeConnectors = direction.isFirst;
                        }
                    }

                    // For example, with directions [(true,false),(false,true)], entry 0 links the
                    // start view to a new branch and entry 1 adds a contact feeding that branch
                    // and sets removeConnectors. The contact's links to the end side below are
                    // then inserted at index 0.
                    var endSourceView = destinationConnectionPoint.SourceView as CellView;
                    var endDestinationView = destinationConnectionPoint.DestinationView as CellView;

                    // If the end view's first output leads to a view other than a rail, the last
                    // view of the chain is spliced in: it takes input from the end view and feeds
                    // that downstream view, and the downstream view's input 0 and the end view's
                    // output 0 are replaced.
                    if ((destinationConnectionPoint.DestinationView != null) && !(destinationConnectionPoint.DestinationView is RailView))
                    {
                        BranchConnectionPoint toConnectionPoint = new BranchConnectionPoint(currView, endDestinationView);
                        BaseConnectionPoint fromConnectionPoint = new BaseConnectionPoint(endSourceView, currView);

                        if (removeConnectors)
                        {
                            currView.InsertOutput(0, toConnectionPoint);
                            currView.InsertInput(0, fromConnectionPoint);
                        }
                        else
                        {
                            currView.AddOutput(toConnectionPoint);
                            currView.AddInput(fromConnectionPoint);
                        }

                        endDestinationView.SetInput(0, toConnectionPoint);
                        endSourceView.SetOutput(0, fromConnectionPoint);
                    }
                    else
                    {
                        // Otherwise the end view's output is redirected to the last chain view; a
                        // vertical line takes it at index 0 when removeConnectors is set, and any
                        // other view appends it.
                        destinationConnectionPoint.SetDestinationView(currView);

                        if (currView.IsVerticalLine)
                        {
                            if (removeConnectors)
                            {
                                currView.InsertInput(0, destinationConnectionPoint);
                            }
                            else
                            {
                                currView.AddInput(destinationConnectionPoint);
                            }
                        }
                        else
                        {
                            currView.AddInput(destinationConnectionPoint);
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        private bool VisitVerticalElement(CellView endView)
        {
            try
            {
                // GetConnectionPointByIndex is still called for a negative index, but its result
                // is then replaced by a new unconnected branch output, so a negative index always
                // adds an output.
                var connectionPoint = endView.GetConnectionPointByIndex(_destinationOutputIndex, false);
                if (_destinationOutputIndex < 0)
                {
                    connectionPoint = new BranchConnectionPoint(endView, null);
                    endView.AddOutput(connectionPoint);
                }

                // A null connection point leaves nothing to attach to and is reported as success;
                // otherwise a new contact is hung on it and the chain is built from that contact.
                if (connectionPoint != null)
                {
                    ContactView contactView = ViewFactory.CreateView(new Contact(endView.NetworkView.Network, ContactType.XIC), endView.NetworkView as NetworkView) as ContactView;
                    connectionPoint.SetDestinationView(contactView);
                    contactView.AddInput(connectionPoint);
                    return this.VisitContactView(contactView);
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
