/*
 * Changes a variable's attributes by replacing it. The base action's Do runs first, then the
 * variable is created again in the same group, at the same index, with the same name, type and
 * length, but with direction, read-only, API access, retain and binding settings derived from the
 * chosen attribute. Those settings start from the base class's first snapshot entry, and array
 * dimensions, initial value and comment are copied over after creation. Undo reuses the base
 * action's Do and Undo.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_ToggleAttributes : EditVariableAction_Delete
    {
        private readonly string _newAttribute;

        public EditVariableAction_ToggleAttributes(IECObjectVariable var, string newAttribute)
            : base(new System.Collections.Generic.List<IECObjectVariable>() { var }, null)
        {
            _newAttribute = newAttribute;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            EditVariable editVariable = _variables.FirstOrDefault();
            // The group is looked up before base Do runs, so a missing group returns false without
            // touching the variable.
            IECObjectGroup currentGroup = editVariable.Project.FindGroup(editVariable.GroupName);
            if (currentGroup == null) return false;

            if (!base.Do(contentEditor)) return false;

            // These start from the snapshot's values. The branches below override only what the
            // chosen attribute changes, and an attribute matching no branch keeps them all.
            bool input = editVariable.IsInput;
            bool output = editVariable.IsOutput;
            bool readOnly = editVariable.IsReadOnly;
            apiaccess_t unifiedAPIAccess = editVariable.UnifiedAPIAccess;
            bool retain = editVariable.IsRetain;
            VariableBinding binding = editVariable.Binding;

            // In sub-program and UDFB groups the attribute is a named kind. IN, OUT and INOUT set
            // the direction flags, make the variable read-only, and clear API access, retain and
            // binding. None and read-only change only direction and read-only and keep the rest.
            // For example, IN applied to an output variable yields input true, output false and
            // read-only true.
            if (currentGroup.IsSubProgGroup || currentGroup.IsUDFBGroup)
            {
                if (string.Equals(_newAttribute, Localizable.StrIN, StringComparison.OrdinalIgnoreCase))
                {
                    input = true;
                    output = false;
                    readOnly = true;
                    unifiedAPIAccess = apiaccess_t.None;
                    retain = false;
                    binding = VariableBindingNone.Instance;
                }

                if (string.Equals(_newAttribute, Localizable.StrOUT, StringComparison.OrdinalIgnoreCase))
                {
                    input = false;
                    output = true;
                    readOnly = true;
                    unifiedAPIAccess = apiaccess_t.None;
                    retain = false;
                    binding = VariableBindingNone.Instance;
                }

                if (string.Equals(_newAttribute, Localizable.StrINOUT, StringComparison.OrdinalIgnoreCase))
                {
                    input = true;
                    output = true;
                    readOnly = true;
                    unifiedAPIAccess = apiaccess_t.None;
                    retain = false;
                    binding = VariableBindingNone.Instance;
                }

                if (string.Equals(_newAttribute, Localizable.TitleNone, StringComparison.OrdinalIgnoreCase))
                {
                    input = false;
                    output = false;
                    readOnly = false;
                }

                if (string.Equals(_newAttribute, Localizable.StrReadOnly, StringComparison.OrdinalIgnoreCase))
                {
                    input = false;
                    output = false;
                    readOnly = true;
                }
            }
            else
            {
                // Outside those groups the attribute text is ignored and read-only simply flips.
                readOnly = !editVariable.IsReadOnly;
            }

            IECObjectVariable newVariable = currentGroup.CreateVariable(editVariable.Type, editVariable.StringLength,
                input, output, editVariable.VarName, editVariable.Index, binding, string.Empty, false, string.Empty,
                string.Empty, false, unifiedAPIAccess, retain);
            if (newVariable == null) return false;
            newVariable.ArrayMultyDimension = editVariable.ArrayDimensions;
            newVariable.InitialValue = editVariable.InitialValue;
            newVariable.Comment = editVariable.Comment;
            newVariable.IsReadOnly = readOnly;

            contentEditor.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { newVariable };

            // This is true only when the new variable's attribute text differs from the
            // snapshot's; an unchanged result returns false even though the variable was
            // recreated.
            return string.Compare(editVariable.Attributes, newVariable.Attributes) != 0;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            // The && operator runs base Undo only when base Do returned true, and the result is
            // true only if both succeed.
            return base.Do(editorContent) && base.Undo(editorContent);
        }
    }
}
