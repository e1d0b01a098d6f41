/*
 * Removes the network at a given order and saves its serialized content. Undo then inserts a new
 * empty network at that order and loads the saved content into it.
 */
using System.Linq;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.PlugIns.LadderEditor.Commands
{
    class CmdDeleteNetwork : UI.Command
    {
        private ILadderEditorHost _host;
        private int _position;

        public CmdDeleteNetwork(int order, ILadderEditorHost host)
        {
            _host = host;
            _position = order;
        }

        public override bool Do(UI.FFLDEditor context)
        {
            // If no network exists at that order, Do fails without touching the program.
            var network = context.ProgramView.SelectNetworkByPosition(new NavigationPosition(_position, 0, 0))?.FirstOrDefault();
            if (network == null)
            {
                return false;
            }
            // backup
            MakeSnapshot(network);

            context.ProgramView.RemoveNetwork(_position);
            context.ProgramView.UnselectAllCells();

            return true;
        }

        public override bool Undo(UI.FFLDEditor context)
        {
            try
            {
                
                var networkV = context.ProgramView.AddNetwork(_position, false);

                // Passing the newly added view makes the restore fill that network instead of
                // searching by order. Undo reports success unless an exception is thrown.
                RestoreSnapshot(context.ProgramView, _host, networkV);
       
                return true;
            }
            catch
            {
                return false;
            }
            
           
        }
    }
}
