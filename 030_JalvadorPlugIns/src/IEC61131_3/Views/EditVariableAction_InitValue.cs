/*
 * Records a change to an initial value, either of a top-level variable or of a node inside a
 * variable's tree, addressed by path and group name. It keeps no container: Do and Undo take the
 * project from the editor they are given and resolve the holder through FindValueHolder each time.
 * The _changed flag starts false, so the first Do always writes the new value, and Do and Undo
 * then alternate as the flag flips.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;
using System.Collections.Generic;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_InitValue : EditVariableAction
    {
        private string _variablePath;
        private string _newVariableInitValue;
        private string _oldVariableInitValue;
        private string _groupName;
        private bool _changed;
        private bool _isMainVariable = true;

        public EditVariableAction_InitValue(string path, string groupName, bool isMainVariable, string oldInitValue, string newInitValue)
        {
            _variablePath = path;
            _isMainVariable = isMainVariable;
            _newVariableInitValue = newInitValue;
            _oldVariableInitValue = oldInitValue;
            _groupName = groupName;
            _changed = false;
        }

        /// <summary>
        /// For a main variable, the path is first tried as a variable path. When that finds
        /// nothing, or the flag is false, the path is resolved as a tree node instead.
        /// </summary>
        private IInitialValueHolder FindValueHolder(IECContainer project)
        {
            IInitialValueHolder result = null;

            if (_isMainVariable)
            {
                result = project.FindVariableByPath(_variablePath, _groupName, false);
                if (result != null)
                    return result;
            }

            result = project.FindVariableTreeNode(_variablePath, _groupName, false);

            return result;
        }


        public override bool Do(VariablesEditorContent contentEditor)
        {
            if (_changed)
                return true;

            IECContainer project = contentEditor.Project;
            IInitialValueHolder valueHolder = FindValueHolder(project);
            if (valueHolder != null)
            {
                valueHolder.InitialValue = _newVariableInitValue;
                // When the holder's type name maps to a known system type, that type's own
                // constant-expression comparison decides whether the stored value matches;
                // otherwise a plain string comparison is used. Undo always uses the plain
                // comparison.
                ISystemDataType type = SystemDataTypes.GetTypeByName(valueHolder.VariableType);
                if (type != null)
                    _changed = type.AreConstantExpressionsEqual(valueHolder.InitialValue, _newVariableInitValue);
                else
                    _changed = string.Compare(valueHolder.InitialValue, _newVariableInitValue) == 0;
                if (_changed)
                {
                    // The holder's Instance variable is selected, whichever of the two lookups
                    // found the holder.
                    contentEditor.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { valueHolder.Instance };
                    return true;
                }
                return false;
            }

            return false;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            if (!_changed)
                return false;

            IECContainer project = editorContent.Project;
            IInitialValueHolder valueHolder = FindValueHolder(project);
            if (valueHolder != null)
            {
                valueHolder.InitialValue = _oldVariableInitValue;
                if (string.Compare(valueHolder.InitialValue, _oldVariableInitValue) == 0)
                {
                    _changed = false;
                    editorContent.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { valueHolder.Instance };
                    return true;
                }
                return false;
            }

            return false;
        }
    }
}
