/*
 * Undoable edit of one variable's comment that keeps the old and new text and finds the variable
 * by group and name on every call.
 */
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_Comment : EditVariableAction
    {
        private string _variableName;
        private string _newVariableComment;
        private string _oldVariableComment;
        private string _groupName;
        private IECContainer _project;
        private bool _changed;

        public EditVariableAction_Comment(IECObjectVariable var, string oldComment, string newComment)
        {
            _variableName = var.DisplayName;
            _newVariableComment = newComment;
            _oldVariableComment = oldComment;
            _groupName = var.Group.DisplayName;
            _project = var.Container;
            // If the variable's comment already differs from oldComment, _changed starts true and
            // the first Do returns true without writing anything.
            _changed = var.Comment != oldComment;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            if (_changed)
                return true;
            IECObjectVariable var = _project.FindVariable(_groupName, _variableName);
            if (var != null)
            {
                var.Comment = _newVariableComment;
                // The assignment stores whether the comment now equals the new text. If the setter
                // kept some other value, Do returns false and a later Undo refuses to run.
                if (_changed = string.Compare(var.Comment, _newVariableComment) == 0)
                {
                    contentEditor.SelectedVariables = new List<IECObjectVariable>() { var };
                    return true;
                }
                return false;
            }
            return false;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            // Undo needs the flag set, and clears it on success so the next Do writes the new text
            // again.
            if (!_changed)
                return false;
            IECObjectVariable var = _project.FindVariable(_groupName, _variableName);
            if (var != null)
            {
                var.Comment = _oldVariableComment;
                if (string.Compare(var.Comment, _oldVariableComment) == 0)
                {
                    _changed = false;
                    editorContent.SelectedVariables = new List<IECObjectVariable>() { var };
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
