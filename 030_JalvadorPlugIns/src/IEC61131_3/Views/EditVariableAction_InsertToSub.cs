/*
 * Inserts a new variable into a program's group as an undoable step and, on the first insertion
 * only, starts an inline rename of it. Do creates the variable and remembers the name it was
 * given. Undo looks it up by that name and removes it from the project.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;
using System.Linq;
using System.Windows;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_InsertToSub : EditVariableAction
    {
        private string _variableName;
        private string _groupName;
        private IECContainer _project;
        private bool _input;
        private bool _output;
        private bool _isFirstExecute = true;

        public EditVariableAction_InsertToSub(IECObjectGroup group, bool input, bool output)
        {
            _groupName = group.DisplayName;
            _project = group.Container;
            _input = input;
            _output = output;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            IECObjectPOU pou = _project.FindProgram(_groupName);
            if (pou != null)
            {
                IECObjectVariable selectVar = contentEditor.SelectedVariables?.FirstOrDefault();

                // An empty name is passed, and the name the variable actually gets is read back
                // afterwards. The new variable goes right after the first selected one
                // (IndexInGroup + 1), or at -1 when nothing is selected.
                IECObjectVariable variable = pou.CreateNewVariable(string.Empty, _input, _output, selectVar != null ? selectVar.IndexInGroup + 1 : -1);
                if (variable != null)
                {
                    _variableName = variable.DisplayName;
                    contentEditor.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { variable };

                    if (_isFirstExecute)
                    {
                        // BeginInvoke queues the rename on the dispatcher, so it runs after Do
                        // returns and the new selection is in place. Redo skips it because the
                        // flag has been cleared.
                        contentEditor.Dispatcher.BeginInvoke(new System.Action(() => VariablesEditorContent.Cmd_Rename.Execute(null, contentEditor)));
                        _isFirstExecute = false;
                    }

                    return true;
                }

                return false;
            }

            return false;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            IECObjectVariable variable = _project.FindVariable(_groupName, _variableName);

            if (variable != null)
            {
                variable.RemoveFromProject();
                editorContent.DefferedFocusTree();
                return true;
            }

            return false;
        }
    }
}
