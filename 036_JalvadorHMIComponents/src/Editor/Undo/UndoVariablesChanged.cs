/*
 * Undo entry that restores a host's whole variable list to its state before or after a change.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.HMIComponents.Editor.Undo
{
    internal partial class UndoVariablesChanged : UndoControlChangeBase
    {
        public UndoVariablesChanged(HMIEditorControl editor, string hostName, IEnumerable<UserVariable> oldValue, IEnumerable<UserVariable> newValue) :
            base(editor, hostName, Jalvador.HMIComponents.Properties.Localizable.StrLocalVariablesChanged)
        {
            // An empty or null list is stored as null, otherwise as a copy, so later changes to
            // the passed sequence do not alter what undo and redo restore.
            _oldValue = oldValue == null || !oldValue.Any() ? null : new List<UserVariable>(oldValue);
            _newValue = newValue == null || !newValue.Any() ? null : new List<UserVariable>(newValue);
        }

        protected override void UndoCore(ContentHost host)
        {
            host.Variables = _oldValue;
        }
        protected override void RedoCore(ContentHost host)
        {
            host.Variables = _newValue;
        }
    }
}
