/*
 * Two undoable renames, one for a variable and one for a group. Each stores the old and new names
 * and finds the object by name on every call.
 */
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_Rename : EditVariableAction
    {
        private string _variableName;
        private string _newVariableName;
        private string _groupName;
        private IECContainer _project;
        private bool _renamed;

        public EditVariableAction_Rename(IECObjectVariable var, string oldName, string newName)
        {
            _variableName = oldName;
            _newVariableName = newName;
            _groupName = var.Group.DisplayName;
            _project = var.Container;
            // If the variable's name already differs from oldName, _renamed starts true and the
            // first Do returns true without renaming. Do calls after an Undo rename it again.
            _renamed = var.DisplayName != oldName;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            if (_renamed)
                return true;
            IECObjectVariable var = _project.FindVariable(_groupName, _variableName);
            if (var != null)
            {
                var.DisplayName = _newVariableName;
                // The flag records whether the setter kept the new name. If not, Do returns false
                // and Undo will not run.
                if (_renamed = string.Compare(var.DisplayName, _newVariableName) == 0)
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
            if (!_renamed)
                return false;
            // Undo looks the variable up by its new name, and on success clears the flag so a redo
            // renames it again.
            IECObjectVariable var = _project.FindVariable(_groupName, _newVariableName);
            if (var != null)
            {
                var.DisplayName = _variableName;
                if (string.Compare(var.DisplayName, _variableName) == 0)
                {
                    _renamed = false;
                    editorContent.SelectedVariables = new List<IECObjectVariable>() { var };
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Follows the same flag rules as the variable rename, applied to a group's DisplayName and
    /// found with FindGroup.
    /// </summary>
    public class EditVariableAction_RenameGroup : EditVariableAction
    {
        private string          _groupName;
        private string          _newGroupName;
        private IECContainer    _project;
        private bool            _renamed;

        public EditVariableAction_RenameGroup(IECObjectGroup group, string oldName, string newName)
        {
            _newGroupName = newName;
            _groupName = oldName;
            _project = group.Container;
            // Starts true when the group's name already differs from oldName, so the first Do only
            // reports success.
            _renamed = group.DisplayName != oldName;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            if (_renamed)
                return true;
            IECObjectGroup group = _project.FindGroup(_groupName);
            if (group != null)
            {
                group.DisplayName = _newGroupName;
                // Stores whether the group accepted the new name; Undo depends on this flag.
                if (_renamed = string.Compare(group.DisplayName, _newGroupName) == 0)
                {
                    contentEditor.SelectedGroups = new List<IECObjectGroup>() { group };
                    return true;
                }
                return false;
            }
            return false;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            if (!_renamed)
                return false;
            // The group is found under its new name, and a successful restore clears the flag and
            // selects the group.
            IECObjectGroup group = _project.FindGroup(_newGroupName);
            if (group != null)
            {
                group.DisplayName = _groupName;
                if (string.Compare(group.DisplayName, _groupName) == 0)
                {
                    _renamed = false;
                    editorContent.SelectedGroups = new List<IECObjectGroup>() { group };
                    return true;
                }
                return false;
            }
            else
                return false;
        }
    }
}
