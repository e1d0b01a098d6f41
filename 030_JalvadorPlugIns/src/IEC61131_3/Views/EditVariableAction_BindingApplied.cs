/*
 * Keeps a binding change on one variable so it can be undone and redone. The variable is found
 * again by group and name on every call, and after each apply the binding is rechecked with
 * indexes built for that variable alone.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary.Global;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global.Binding;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_BindingApplied : EditVariableAction
    {
        private string _variableName;
        private VariableBinding _newBinding;
        private VariableBinding _oldBinding;
        private string _groupName;
        private IECContainer _project;
        /// <summary>
        /// Starts true because the new binding is the variable's current one when the action is
        /// made. The first Do only clears the flag, and each later Do (a redo after Undo) applies
        /// it again.
        /// </summary>
        private bool _applied = true;

        public EditVariableAction_BindingApplied(IECObjectVariable var, VariableBinding binding)
        {
            _variableName = var.DisplayName;
            // The variable's current binding becomes the new one and the passed binding the old
            // one. Both are cloned, so later edits to the variable do not touch these copies.
            _newBinding = var.Binding.Clone(var.Manager);
            _oldBinding = binding.Clone(var.Manager);
            _groupName = var.Group.DisplayName;
            _project = var.Container;
            _applied = true;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            if(_applied)
            {
                _applied = false;
                return true;
            }
            IECObjectVariable var = _project.FindVariable(_groupName, _variableName);
            if (var != null)
            {
                _newBinding.ApplyTo(var);
                List<BindingIndexes> bindIndexes = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { var });

                // Indexes from CreateBindingIndexesCollection cover only this variable, so the
                // check runs against the controller for it alone.
                var.CheckBinding(_newBinding, var.Controller, bindIndexes);

                contentEditor.SelectedVariables = new List<IECObjectVariable>() { var };
                return true;
            }
            return false;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            IECObjectVariable var = _project.FindVariable(_groupName, _variableName);
            if (var != null)
            {
                _oldBinding.ApplyTo(var);
                List<BindingIndexes> bindIndexes = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { var });
                var.CheckBinding(_oldBinding, var.Controller, bindIndexes);

                editorContent.SelectedVariables = new List<IECObjectVariable>() { var };
                return true;
            }
            return false;
        }
    }
}
