/*
 * Inserts a variable built from a name and a type string through the base insert action, then
 * applies a binding to that variable and selects it in the editor. The base action supplies the
 * project, group name and variable name used to find the new variable again.
 */
using System;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_InsertVariableWithBinding : EditVariableAction_Insert
    {
        private VariableBinding _binding;

        public EditVariableAction_InsertVariableWithBinding(string varName, VariableBinding binding, IECContainer project, IECObjectGroup group, string variableType)
            : base(IECObjectVariable.FormatSerializedString(varName, variableType), group, false, string.Empty)
        {
            _binding = binding;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            try
            {
                // The base insert must succeed first, because the variable the binding is applied
                // to only exists after it.
                if (!base.Do(contentEditor)) return false;
                var group = _project.FindGroup(_groupName);
                if (group == null) return false;
                var variable = group.FindVariable(_variableName);
                if (variable != null)
                {
                    _binding.ApplyTo(variable);
                    contentEditor.SelectedVariable = variable;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Any exception, whether from the insert, the lookup or the binding, is reported
                // as a plain failure.
                return false;
            }
        }
    }
}
