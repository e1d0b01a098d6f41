using Jalvador.LadderEditorCore.Models;

namespace Jalvador.PlugIns.LadderEditor.Commands
{
    class CmdChangeNetworkProperty : UI.Command
    {
        private Network _network;
        private string _comment;
        private string _name;
        private string _pragma;
        private string _oldName;
        private string _oldComment;
        private string _oldPragma;

        public CmdChangeNetworkProperty(Network network, string newName, string newComment, string newPragma)
        {
            _network = network;
            _name = newName;
            _comment = newComment;
            _pragma = newPragma;
        }

        public override bool Do(UI.FFLDEditor context)
        {
            try
            {
                // All three saved values stay null until the first Do captures them, so a redo
                // after Undo takes the else branch and keeps the originals.
                if (_oldComment == null && _oldName == null && _oldPragma == null)
                {
                    _oldComment = _network.Comment;
                    _oldName = _network.Label;
                    _oldPragma = _network.Pragma;

                    _network.Comment = _comment;
                    _network.Pragma = _pragma;
                    _network.Label = _name;
                }
                else
                {
                    _network.Comment = _comment;
                    _network.Pragma = _pragma;
                    _network.Label = _name;
                }
            }
            catch
            {
                // Any exception from the property setters becomes a false result instead of
                // propagating.
                return false;
            }

            return true;
        }

        public override bool Undo(UI.FFLDEditor context)
        {
            try
            {
                // Reading the current values back first means a later redo applies exactly what
                // was there when Undo ran.
                _name = _network.Label;
                _comment = _network.Comment;
                _pragma = _network.Pragma;

                _network.Comment = _oldComment;
                _network.Pragma = _oldPragma;
                _network.Label = _oldName;


            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
