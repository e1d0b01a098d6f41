/*
 * Switches a variable's retain setting as an undoable step. The first Do works on the variable
 * object handed to the constructor and stores its display name; every later Do and each Undo look
 * the variable up again by group and that name. If setting the flag throws, a tooltip about having
 * no free retain entries is shown on the editor, and the step still returns true.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;
using System;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_IsRetain : EditVariableAction
    {
        private IECObjectVariable _variable;
        private bool _newVariableIsRetain;
        private bool _oldVariableIsRetain;
        private string _groupName;
        private IECContainer _project;
        /// <summary>
        /// This is null until the first Do, which is why that Do falls back to the reference from
        /// the constructor.
        /// </summary>
        private string _variableName;

        public EditVariableAction_IsRetain(IECObjectVariable var, bool oldIsRetain, bool newIsRetain)
        {
            _variable = var;
            _newVariableIsRetain = newIsRetain;
            _oldVariableIsRetain = oldIsRetain;
            _groupName = var.Group.DisplayName;
            _project = var.Container;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            if(!String.IsNullOrEmpty(_variableName))
            {
                _variable = _project.FindVariable(_groupName, _variableName);
            }
            if (_variable != null)
            {
                try
                {
                    _variableName = _variable.DisplayName;
                    _variable.IsRetain = _newVariableIsRetain;
                    // The value is read back. If the setter did not keep it, Do returns false
                    // without changing the selection.
                    if (_variable.IsRetain == _newVariableIsRetain)
                    {
                        contentEditor.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { _variable };
                        return true;
                    }
                }
                catch (Exception)
                {
                    GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(contentEditor, contentEditor.Project?.Project, BindingType.Retain);
                    return true;
                }
            }

            return false;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            try
            {
                // Undo relies on the name stored by an earlier Do.
                _variable = _project.FindVariable(_groupName, _variableName);

                if (_variable != null)
                {
                    _variable.IsRetain = _oldVariableIsRetain;
                    if (_variable.IsRetain == _oldVariableIsRetain)
                    {
                        editorContent.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { _variable };
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(editorContent, editorContent.Project?.Project, BindingType.Retain);
                return true;
            }

            return false;
        }
    }
}
