/*
 * Replays a drag-and-drop of ladder cells as an undoable command. StartDrag must come first and
 * snapshots the source network. StopDrag then records the drop target and the dragged cells, both
 * as view objects and as serialized text. Do finds the target connection point from those
 * coordinates and drops the cells there, and Undo restores the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.PlugIns.LadderEditor.Commands
{
    class CmdDragDropCells : UI.Command
    {
        /// <summary>
        /// Guards StartDrag so only the first call of a drag takes the snapshot; StopDrag clears
        /// the flag.
        /// </summary>
        private bool _startDragging = false;
        private int _networkId;
        private int _row;
        private int _col;
        private bool _isBranch;
        /// <summary>
        /// Index of the target connection point on the origin node; stays -1 until StopDrag sets
        /// it.
        /// </summary>
        private int _connectionPointIndex = -1;
        private string _cellViewModelText;
        IEnumerable<ICellView> _cellViews; 

        public CmdDragDropCells()
        {

        }

        public override bool Do(UI.FFLDEditor context)
        {
            var originNode = FindOriginNode(context);
            if (originNode == null)
            {
                return false;
            }
            // The target is always looked up as an output connection point.
            var targetConnectionPoint = originNode.GetConnectionPointByIndex(_connectionPointIndex, false);

            if (originNode != null)
            {
                // After Undo reloads the network, the views held from the drag can be disposed, so
                // a redo rebuilds fresh cells from the saved text instead.
                if (_cellViews.Any(cellV => cellV.IsDisposed))
                {
                    // The text is trimmed of white space and null characters and split on the
                    // platform line break, so each queued entry is one serialized line.
                    var texts = _cellViewModelText.Trim().Trim('\0').Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    Queue<string> networkLines = new Queue<string>();
                    foreach (string line in texts)
                    {
                        networkLines.Enqueue(line);
                    }

                    IEnumerable<ICellView> cellViews = ProgramLoader.LoadModelForDrag(networkLines, originNode.NetworkView.Network, context.Host).Select((Cell cell) => { return context.ProgramView.CreateCellView(cell, originNode.NetworkView); });
                    context.ProgramView.DropCells(targetConnectionPoint, cellViews, false);  
                } 
                else
                {
                    context.ProgramView.DropCells(targetConnectionPoint, _cellViews, false);
                }
                 
            }
  
            return true;
        }

        public override bool Undo(UI.FFLDEditor context)
        {
            // reconstruct network
            if (!RestoreSnapshot(context.ProgramView, context.Host) || FindOriginNode(context) == null)
            {
                return false;
            }
            context.RaiseEditCompleted();

            return true;
        }

        private ICellView FindOriginNode(UI.FFLDEditor context)
        {
            var network = context.ProgramView.Program.Networks.FirstOrDefault(n => n.Order == _networkId);
            if (network != null)
            {
                var networkView = context.ProgramView.NetworkViews.FirstOrDefault(n => n.Network == network);
                if (networkView != null)
                {
                    // Cells are refreshed before the lookup so row and column match the current
                    // layout.
                    networkView.UpdateSnapshotCells();

                    // A column of -1 stands for the network's start rail rather than a cell.
                    if (_col != -1)
                    {
                        return networkView.GetCellView(_row, _col, _isBranch);
                    }
                    else
                    {
                        return networkView.StartRail;
                    }
                }
            }

            return null;
        }

        public void StartDrag(INetworkView networkView)
        {
            if (!_startDragging)
            {
                _startDragging = true;
                _networkId = networkView.Network.Order;
                MakeSnapshot(networkView); 
            }
        }

        public void StopDrag(IBaseConnectionPoint connectionPoint, IEnumerable<ICellView> cellViews)
        {
            if (_startDragging == true)
            {
                // Coordinates come from the view that owns the connection point, in logical rows
                // and columns; vertical elements are looked up as branches.
                _row = connectionPoint.SourceView.LogicalRow;
                _col = connectionPoint.SourceView.LogicalColumn;
                _isBranch = connectionPoint.SourceView.IsVerticalElement;
                _connectionPointIndex = connectionPoint.Index;
                _cellViews = cellViews;
                _cellViewModelText = ProgramSerializator.SerializeCells(cellViews.Select((c) => { return c.ProgramElement; }));
            }

            _startDragging = false;
        }
    }
}
