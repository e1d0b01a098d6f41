/*
 * Inserts clipboard content into the program, either as a whole network or as cells attached to a
 * connection point. Do reads the clipboard text and the target position only once and keeps them,
 * so a redo pastes the same content at the same place. Text starting with "Network" becomes a new
 * network at the target order. Any other text is parsed into cells and dropped on a connection
 * point of the origin node. Each path snapshots a network first, and Undo restores it and
 * reselects the position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.PlugIns.LadderEditor.Commands
{
    class CmdPaste : UI.Command
    {
        private NavigationPosition _position = null;
        private int _connectionPointIndex = 0;
        private string _cellViewModelText;
        private bool _connectionPointIsInput = true;

        /// <summary>
        /// With a node, the target is that node's logical cell and the chosen output connection
        /// point. Without one, the position comes from the selection at Do time, and input
        /// connection point 0 is used.
        /// </summary>
        public CmdPaste(ICellView node, int connectionPointIndex)
        {
            if (node != null)
            {
                _position = new NavigationPosition(node.NetworkView.Network.Order, node.ProgramElement.Row, node.ProgramElement.Column);
                _connectionPointIndex = connectionPointIndex;
                _connectionPointIsInput = false;
            }
        }

        private ICellView FindOriginNode(UI.FFLDEditor context)
        {
            var network = context.ProgramView.Program.Networks.FirstOrDefault(n => n.Order == _position.NetworkOrder);
            if (network != null)
            {
                var networkView = context.ProgramView.NetworkViews.FirstOrDefault(n => n.Network == network);
                if (networkView != null)
                {
                    networkView.UpdateSnapshotCells();

                    // A column of -1 means the start rail; every other position is looked up as a
                    // non-branch cell.
                    if (_position.Column != -1)
                    {
                        return networkView.GetCellView(_position.Row, _position.Column, false);
                    }
                    else
                    {
                        return networkView.StartRail;
                    }
                }
            }

            return null;
        }

        public override bool Do(UI.FFLDEditor context)
        {
            if (string.IsNullOrEmpty(_cellViewModelText))
            {
                var data = Clipboard.GetData(CmdCopy.ObjectTypeDescriptor);

                if (data != null)
                {
                    // Only stream data is read; any other clipboard object leaves the text empty,
                    // so Do returns false.
                    if (data is System.IO.Stream stream)
                    {
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            _cellViewModelText = reader.ReadToEnd();
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(_cellViewModelText))
            {
                return false;
            }

            if (_position == null)
            {
                // The selected position is in visual coordinates and is converted to logical ones
                // before use.
                _position = context.ProgramView.SelectedPosition;

                if (_position != null)
                {
                    _position = context.VisualToLogical(_position);
                }
            }

            if (_position == null)
            {
                return false;
            }

            if (_cellViewModelText.StartsWith("Network"))
            {
                var networkV = context.ProgramView.NetworkViews.FirstOrDefault(n => n.Network.Order == _position.NetworkOrder);
                // The snapshot is taken from the network that currently holds the target order.
                // Undo restores it into whichever network holds that order at the time.
                MakeSnapshot(networkV);
                string text = _cellViewModelText.Trim().Trim('\0');
                context.ProgramView.AddNetwork(_position.NetworkOrder, text, context.Host, true);
                return true;
            }
            else
            {
                var node = FindOriginNode(context);
                if (node == null)
                {
                    return false;
                }
                var targetConnectionPoint = node.GetConnectionPointByIndex(_connectionPointIndex, _connectionPointIsInput);

                // A missing connection point falls through to return false before any snapshot is
                // taken.
                if (node != null && targetConnectionPoint != null)
                {
                    MakeSnapshot(node.NetworkView);

                    // Trimming removes surrounding white space and null characters, and splitting
                    // on the platform line break queues one serialized line per entry.
                    var texts = _cellViewModelText.Trim().Trim('\0').Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    Queue<string> networkLines = new Queue<string>();
                    foreach (string line in texts)
                    {
                        networkLines.Enqueue(line);
                    }

                    IEnumerable<ICellView> cellViews = ProgramLoader.LoadModelForDrag(networkLines, node.NetworkView.Network, context.Host).Select((Cell cell) => { return context.ProgramView.CreateCellView(cell, node.NetworkView); });
                                                         
                    context.ProgramView.DropCells(targetConnectionPoint, cellViews, false);
                    
                    return true;
                }
            }

            return false;

        }

        public override bool Undo(UI.FFLDEditor context)
        {
            if (RestoreSnapshot(context.ProgramView, context.Host))
            {
                if (_position != null)
                {
                    context.SelectCells(_position);
                    context.RaiseEditCompleted();
                    return true;
                }

            }

            return false;
        }
    }
}
