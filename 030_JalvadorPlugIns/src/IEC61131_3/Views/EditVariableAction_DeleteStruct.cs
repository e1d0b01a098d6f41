/*
 * Deletes a struct type so that the deletion can be undone. Do finds the struct by the group's
 * display name, saves its index, comment and each member's serialized string keyed by position in
 * the group, and then removes it from the project. Undo recreates the type at the saved index
 * under the saved name and reinserts the members in ascending position order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_DeleteStruct : EditVariableAction
    {
        private IECContainer _project;
        private string _groupName = string.Empty;
        /// <summary>
        /// Maps each member's position in the group to its serialized text. Dictionary.Add throws
        /// if two members report the same position.
        /// </summary>
        private Dictionary<int, string> _vars = new Dictionary<int, string>();
        private string _comment = string.Empty;
        private int _index = -1;

        public EditVariableAction_DeleteStruct(IECObjectGroup group)
        {
            _groupName = group.DisplayName;
            _project = group.Container;

            var _struct = _project.FindType<IECObjectStruct>(_groupName);
            if (_struct != null)
            {
                _index = _struct.Index;
            }
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            // Clearing first keeps members from an earlier Do/Undo cycle out of the snapshot,
            // which would otherwise make Add throw on a repeated key.
            _vars.Clear();

            var _struct = _project.FindType<IECObjectStruct>(_groupName);
            if (_struct != null)
            {
                // The index is read again because the struct may sit at a different position than
                // it did when the action was built.
                _index = _struct.Index;
                _comment = _struct.Comment;
                var group = _project.FindGroup(_groupName);
                foreach (var variable in group.Variables)
                {
                    _vars.Add(variable.IndexInGroup, variable.ToString());
                }
                _struct.RemoveFromProject();
                contentEditor.DefferedFocusTree();
                return true;
            }
            return false;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            var type = _project.AddNewType(_groupName, _comment, string.Empty, _index);
            if (type != null)
            {
                // The recreated type's display name is kept, because a later Do looks the struct
                // up by this name.
                _groupName = type.DisplayName;
                var group = _project.FindGroup(_groupName);
                if (group != null)
                {
                    var list = _vars.Keys.ToList();
                    // Ascending order makes each insert land after its lower-positioned neighbours
                    // are back in place. For example, keys 2, 0, 1 are inserted as 0, 1, 2.
                    list.Sort();
                    foreach(var key in list)
                    {
                        group.InsertFromSerialized(_vars[key], key);
                    }
                    editorContent.SelectedGroup = group;
                }
                // Success is reported once the type exists, even if its group is not found and no
                // members are restored.
                return true;
            }
            return false;
        }
    }
}
