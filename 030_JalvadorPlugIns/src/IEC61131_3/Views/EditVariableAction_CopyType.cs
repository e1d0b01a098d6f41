/*
 * Copies a user type under a new name as an undoable step. Do copies the type found by its
 * original name and selects the copy's group. Undo finds the copy by its new name, deletes it from
 * the project and defers focus to the tree. Between calls it keeps only the two names and the
 * container.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    internal class EditVariableAction_CopyType : EditVariableAction
    {
        private string _typeName;
        private string _copyName;
        private IECContainer _project;

        public EditVariableAction_CopyType(string typeName, string copyName, IECContainer project)
        {
            _typeName = typeName;
            _copyName = copyName;
            _project = project;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            if (_project != null)
            {
                IECObjectType iecType = _project.FindUserType(_typeName);
                if (iecType != null)
                {
                    // The copy counts as success only when it is an IECObjectStruct; any other
                    // result, including null, makes Do return false.
                    IECObjectStruct newCopy = iecType.Copy(_copyName) as IECObjectStruct;
                    if (newCopy != null)
                    {
                        // select & reveal new type
                        contentEditor.SelectedGroups = new System.Collections.Generic.List<IECObjectGroup> { newCopy.Group };
                        return true;
                    }
                }
            }

            return false;
        }

        public override bool Undo(VariablesEditorContent contentEditor)
        {
            if (_project != null)
            {
                IECObjectType iecType = _project.FindUserType(_copyName);
                if (iecType != null)
                {
                    _project.DeleteType(iecType);
                    contentEditor.DefferedFocusTree();
                    return true;
                }
            }
            return false;
        }
    }
}
