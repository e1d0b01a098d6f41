/*
 * Bundles several variable edits into one undoable step. Actions are pushed in the order they were
 * done, Do replays them in that order, and Undo walks them backwards.
 */
using System.Linq;
using System.Collections.Generic;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    internal class EditVariableAction_Group : EditVariableAction
    {
        private List<EditVariableAction> _actions = new List<EditVariableAction>();

        public EditVariableAction_Group()
        {
        }

        public void PushAction(EditVariableAction action)
        {
            _actions.Add(action);
        }

        public bool HasActions => (_actions.Count > 0);

        #region EditVariableAction interface

        public override bool Undo(VariablesEditorContent editorContent)
        {
            bool result = false;
            // Enumerable.Reverse yields a reversed sequence without touching the list, whereas
            // List.Reverse would reorder _actions in place.
            foreach (var action in Enumerable.Reverse(_actions))
            {
                // The |= operator does not short-circuit, so every child runs. The group reports
                // true when at least one child did, and false when it is empty.
                result |= action.Undo(editorContent);
            }

            return result;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            bool result = false;
            foreach (var action in _actions)
            {
                result |= action.Do(contentEditor);
            }

            return result;
        }

        #endregion
    }
}
