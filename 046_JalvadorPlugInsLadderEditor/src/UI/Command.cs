/*
 * Base class of the editor's undoable commands, which gives each command a single network
 * snapshot. A command calls MakeSnapshot before it changes a network, storing that network's
 * serialized text and order. RestoreSnapshot later clears a network and reloads it from that text.
 * Each MakeSnapshot replaces the previous snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.LadderEditor.UI
{
    public abstract class Command : IUndoableAction<FFLDEditor>
    {
        private NetworkSnapshot _networkSnapshot;

        public abstract bool Do(FFLDEditor context);

        public abstract bool Undo(FFLDEditor context);

        protected void MakeSnapshot(INetworkView networkView)
        {
            _networkSnapshot = new NetworkSnapshot(ProgramSerializator.Serialize(networkView.Network, true), networkView.Network.Order);
        }

        class NetworkSnapshot
        {
            private string _networkSnapshot;
            private int _networkId;

            public NetworkSnapshot(string networkSnapshot, int networkId)
            {
                _networkSnapshot = networkSnapshot;
                _networkId = networkId;
            }

            public bool Restore(IProgramView program, ILadderEditorHost host, INetworkView networkToRestore = null)
            {
                // A given view decides the target; otherwise the network is found by the order
                // saved at snapshot time, and the restore fails if no network has it.
                Network network = networkToRestore?.Network;
                if (network == null)
                {
                    network = program.Program.Networks.FirstOrDefault(n => n.Order == _networkId);
                    if (network == null)
                    {
                        return false;
                    }
                }

                Queue<string> networkLines = new Queue<string>();
                // Split with no arguments breaks on every white-space character, so the queue
                // holds white-space-separated pieces rather than whole lines.
                var lines = _networkSnapshot.Split();
                foreach (var line in lines)
                {
                    networkLines.Enqueue(line);
                }

                // The network is emptied before reading, so a failed read returns false with the
                // network left cleared.
                network.Clear();

                if (ProgramLoader.ReadNetworkFromString(networkLines, ref network, network.Owner, host))
                {
                    network.SortAndOptimizeLines();
                    // The matching view, if there is one, is reloaded only after the restored
                    // lines are sorted and optimized.
                    var networkV = program.NetworkViews.FirstOrDefault(n => n.Network == network);
                    if (networkV != null)
                    {
                        networkV.ReloadNetwork();
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        protected bool RestoreSnapshot(IProgramView program, ILadderEditorHost host, INetworkView networkToRestore = null)
        {
            // Returns false when no snapshot has been taken.
            return _networkSnapshot?.Restore(program, host, networkToRestore) == true;
        }
    }
}
