/*
 * Puts the selected ladder cell, or the whole selected network, on the clipboard as serialized
 * text, and builds cut on top of that. CmdCopy only reads the program, so its Undo has nothing to
 * revert. CmdCut runs the copy first, then snapshots the network and removes the selection, and it
 * restores that snapshot on Undo.
 */
using System.Linq;
using System.Windows;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.LadderEditor.Commands
{
    class CmdCopy : UI.Command
    {
        /// <summary>
        /// Clipboard format name under which the text is stored; CmdPaste reads the clipboard with
        /// this same name.
        /// </summary>
        public const string ObjectTypeDescriptor = "K5CF_FFLD";

        public override bool Do(UI.FFLDEditor context)
        {
            NavigationPosition position = context.ProgramView.SelectedPosition;
            INetworkView network = context.ProgramView.SelectedNetworks.FirstOrDefault();
            if (network != null)
            {
                // A non-negative row and column mean a cell is selected; otherwise a non-negative
                // network order means the whole network is copied.
                if (position.Column >= 0 && position.Row >= 0)
                {
                    // The selection is in visual coordinates while GetCellView takes logical ones,
                    // so the position is converted and the network's cells are refreshed before
                    // the lookup.
                    NavigationPosition logicalPosition = context.VisualToLogical(position);
                    network.UpdateSnapshotCells();
                    ICellView cell = network.GetCellView(logicalPosition.Row, logicalPosition.Column, false);
                    if (cell != null)
                    {
                        string dragText = ProgramSerializator.SerializeCells(new IProgramElement[] { cell.ProgramElement });

                        DataObject dragObject = new DataObject();
                        DragDropHelper.AddDragDropText(dragObject, dragText, ObjectTypeDescriptor);
                        Clipboard.SetDataObject(dragObject);
                        return true;
                    }
                }
                else if (position.NetworkOrder >= 0)
                {
                    string dragText = ProgramSerializator.Serialize(network.Network, false);
                    DataObject dragObject = new DataObject();
                    DragDropHelper.AddDragDropText(dragObject, dragText, ObjectTypeDescriptor);
                    Clipboard.SetDataObject(dragObject);
                    return true;
                }
            }
            // Reached when no network is selected, when no cell exists at the selected spot, or
            // when neither a cell nor a network order is selected.
            return false;
        }

        public override bool Undo(UI.FFLDEditor context)
        {
            return true;
        }
    }

    /// <summary>
    /// For lack of a better name, this is also taking care of 'Delete'
    /// </summary>
    class CmdCut : CmdCopy
    {
        private NavigationPosition _position = null;
        public override bool Do(UI.FFLDEditor context)
        {
            // If nothing was copied, nothing is removed.
            if (!base.Do(context))
            {
                return false;
            }
            try
            {
                // The position is taken only on the first Do, so a redo reselects the same spot
                // after Undo.
                if (_position == null)
                {
                    _position = context.ProgramView.SelectedPosition;
                }
                if (_position == null)
                {
                    return false;
                }
                var networkView = context.ProgramView.SelectedNetworks.FirstOrDefault();
                if (networkView != null)
                {
                    // The snapshot holds the network as it was before removal; only the first
                    // selected network is saved.
                    MakeSnapshot(networkView);
                }
                context.ProgramView.RemoveSelectedCells();

                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public override bool Undo(UI.FFLDEditor context)
        {
            // Success needs both a restored snapshot and a remembered position, and that position
            // is then selected again.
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
