/*
 * Records one change to a variable's multi-dimensional array setting so the variables editor can
 * undo and redo it. The constructor keeps the variable's display name, group name and container
 * rather than the object, and Do and Undo look the variable up again by group and name on each
 * call. The shared _changed flag carries state between calls: Do writes the new setting only while
 * it is false, and Undo writes the old one back only while it is true.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;
using System.Collections.Generic;
using BindingManager = Jalvador.SharedLibrary.Global.Binding.BindingManager;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_ArrayMultyDimension : EditVariableAction
    {
        private string _variableName;
        private string _newVariableArrayMultyDimension;
        private string _oldVariableArrayMultyDimension;
        private string _groupName;
        private IECContainer _project;
        /// <summary>
        /// True once the new setting is in place on the variable. Undo acts only when it is set and
        /// then clears it, so Do and Undo must alternate.
        /// </summary>
        private bool _changed;


        public EditVariableAction_ArrayMultyDimension(IECObjectVariable var, string oldArrayMultyDimension, string newArrayMultyDimension)
        {
            _variableName = var.DisplayName;
            _newVariableArrayMultyDimension = newArrayMultyDimension;
            _oldVariableArrayMultyDimension = oldArrayMultyDimension;
            _groupName = var.Group.DisplayName;
            _project = var.Container;
            // The editor may already have written the new value before building the action. The
            // current value then differs from the old one, the flag starts true, and the first Do
            // only records the edit.
            _changed = var.ArrayMultyDimension != oldArrayMultyDimension;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            if (_changed)
                return true;
            IECObjectVariable variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                variable.ArrayMultyDimension = _newVariableArrayMultyDimension;
                // Success is judged by reading the value back. If the setter does not keep the
                // value, Do returns false and the flag stays false.
                if ((_changed = string.Compare(variable.ArrayMultyDimension, _newVariableArrayMultyDimension) == 0))
                {
                    contentEditor.SelectedVariables = new List<IECObjectVariable>(){variable };
                    var bindingIndexeses = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>()
                    {
                        variable
                    });
                    variable.CheckBinding(variable.Binding, variable.Controller, bindingIndexeses);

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
            IECObjectVariable variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                variable.ArrayMultyDimension = _oldVariableArrayMultyDimension;
                if (string.Compare(variable.ArrayMultyDimension, _oldVariableArrayMultyDimension) == 0)
                {
                    _changed = false;
                    editorContent.SelectedVariables = new List<IECObjectVariable>(){variable};
                    var bindingIndexeses = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>()
                    {
                        variable
                    });
                    variable.CheckBinding(variable.Binding, variable.Controller, bindingIndexeses);

                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
