using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Inserts one variable, given as serialized text, into a group: after the variable named
    /// (when one is), else after the first variable selected, else at the end. The inserted
    /// variable is selected; on the first Do the rename is started when asked. Undo removes the
    /// variable by its name.
    /// </summary>
    public class EditVariableAction_Insert : EditVariableAction
    {
        protected readonly string _serializedVar;
        protected readonly string _groupName;
        protected readonly IECContainer _project;
        protected readonly bool _renameAfterInsert;
        protected readonly string _insertAfterName;
        protected string _variableName;
        private bool _isFirstExecute = true;

        public EditVariableAction_Insert(string serializedVar, IECObjectGroup group, bool renameAfterInsert, string insertAfterName)
        {
            _serializedVar = serializedVar;
            _groupName = group.DisplayName;
            _project = group.Container;
            _renameAfterInsert = renameAfterInsert;
            _insertAfterName = insertAfterName;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            IECObjectGroup group = _project.FindGroup(_groupName);
            if (group == null || string.IsNullOrEmpty(_serializedVar))
                return false;

            IECObjectVariable after = !string.IsNullOrEmpty(_insertAfterName)
                ? group.FindVariable(_insertAfterName)
                : contentEditor?.SelectedVariables?.FirstOrDefault(v => v.Group == group);
            int index = after != null ? group.GetIndexOf(after.ItemID) + 1 : -1;

            IECObjectVariable variable = group.InsertFromSerialized(_serializedVar, index);
            if (variable == null)
                return false;

            // The name is kept so Undo, and a redo's caller, find this variable again.
            _variableName = variable.DisplayName;
            if (contentEditor != null)
            {
                contentEditor.SelectedVariable = variable;
                if (_renameAfterInsert && _isFirstExecute)
                    contentEditor.Dispatcher.BeginInvoke(new System.Action(() => VariablesEditorContent.Cmd_Rename.Execute(null, contentEditor)));
            }
            _isFirstExecute = false;
            return true;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            IECObjectVariable variable = _project.FindVariable(_groupName, _variableName);
            if (variable == null)
                return false;
            variable.RemoveFromProject();
            editorContent?.DefferedFocusTree();
            return true;
        }
    }
}
