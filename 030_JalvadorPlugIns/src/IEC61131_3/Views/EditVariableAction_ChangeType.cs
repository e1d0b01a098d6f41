/*
 * Records a change of a variable's data type together with its string length as one undoable step
 * in the variables editor. It stores the variable's display name, group name and container, and Do
 * and Undo find the variable again by group and name. The _changed flag decides which direction
 * may run next: Do applies the new type and length only while it is false, and Undo restores the
 * old pair only while it is true. After either write succeeds, the binding is rechecked for that
 * single variable.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;
using BindingManager = Jalvador.SharedLibrary.Global.Binding.BindingManager;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_ChangeType : EditVariableAction
    {
        private string _variableName;
        private string _oldVariableType;
        private string _newVariableType;
        /// <summary>
        /// The string length travels with the type. Both are written, and both must read back equal
        /// for a step to count.
        /// </summary>
        private int _newSize;
        private int _oldSize;
        private string _groupName;
        private IECContainer _project;
        private bool _changed;

        public EditVariableAction_ChangeType(IECObjectVariable var, string oldType, string newType, int oldSize, int newSize)
        {
            _variableName = var.DisplayName;
            _newVariableType = newType;
            _oldVariableType = oldType;
            _groupName = var.Group.DisplayName;
            _project = var.Container;
            _newSize = newSize;
            _oldSize = oldSize;
            // True when the editor has already applied the type or size, so Do only records it.
            _changed = var.VariableType != oldType || var.StringLength != _oldSize;
        }


        public override bool Do(VariablesEditorContent contentEditor)
        {
            if (_changed)
                return true;
            IECObjectVariable variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                variable.VariableType = _newVariableType;
                variable.StringLength = _newSize;
                // The type is compared ignoring case, so a setter that stores "int" for a
                // requested "INT" still counts as applied, while the length must match exactly.
                // Only when both hold does _changed become true.
                if ((_changed = string.Equals(variable.VariableType, _newVariableType, StringComparison.OrdinalIgnoreCase)
                    && variable.StringLength == _newSize))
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
                variable.VariableType = _oldVariableType;
                variable.StringLength = _oldSize;
                if (string.Equals(variable.VariableType, _oldVariableType, StringComparison.OrdinalIgnoreCase) && variable.StringLength == _oldSize)
                {
                    // Clearing the flag lets the next Do write the new type and length again,
                    // which is how redo works.
                    _changed = false;
                    editorContent.SelectedVariables = new List<IECObjectVariable>() { variable };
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
