/*
 * Sets a variable's unified API access level as an undoable step. Do writes the new level and Undo
 * the old one, each after finding the variable by the group and display name captured in the
 * constructor. No flag guards the order, so both always try to write. A write that does not read
 * back returns false; a setter that throws shows a tooltip about having no free API access
 * entries, and the step returns true.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using System;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_UnifiedApiAccess : EditVariableAction
    {
        private string _variableName;
        private apiaccess_t _newVariableUnifiedApiAccess;
        private apiaccess_t _oldVariableUnifiedApiAccess;
        private string _groupName;
        private IECContainer _project;

        public EditVariableAction_UnifiedApiAccess(IBindingTarget var, apiaccess_t oldUnifiedApiAccess, apiaccess_t newUnifiedApiAccess)
        {
            _variableName = var.DisplayName;
            _newVariableUnifiedApiAccess = newUnifiedApiAccess;
            _oldVariableUnifiedApiAccess = oldUnifiedApiAccess;
            // The target must be an IECObjectVariable. For any other IBindingTarget the as-cast
            // gives null, and reading Group or Container then throws.
            _groupName = (var as IECObjectVariable).Group.DisplayName;
            _project = (var as IECObjectVariable).Container;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            IECObjectVariable variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                try
                {
                    variable.APIAccess = _newVariableUnifiedApiAccess;
                    // Reading the level back detects a setter that keeps its old level, and the
                    // selection moves only when the write took effect.
                    if (variable.APIAccess == _newVariableUnifiedApiAccess)
                    {
                        contentEditor.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { variable };
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(contentEditor, contentEditor.Project?.Project, BindingType.UnifiedAPIAccess);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            IECObjectVariable variable = _project.FindVariable(_groupName, _variableName);
            if (variable != null)
            {
                try
                {
                    variable.APIAccess = _oldVariableUnifiedApiAccess;
                    if (variable.APIAccess == _oldVariableUnifiedApiAccess)
                    {
                        editorContent.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { variable };
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(editorContent, editorContent.Project?.Project, BindingType.UnifiedAPIAccess);
                    return true;
                }

            }
            else
            {
                return false;
            }
        }
    }
}
