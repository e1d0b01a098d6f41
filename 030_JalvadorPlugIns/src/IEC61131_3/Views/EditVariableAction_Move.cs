/*
 * Moves one variable to a position in a target group, which may be a different group, as an
 * undoable step. The variable is found by its original group and name, serialized together with
 * its binding as inline text, and moved with MoveVariable. Undo removes it from the target,
 * reinserts the serialized copy into the original group at its old index, and then reparses and
 * reapplies the binding.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.Global;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_Move : EditVariableAction
    {
        private int _index;
        private int _targetIndex;
        private IECContainer _project;
        private string _serializedCopy = string.Empty;
        private string _serializedBinding = string.Empty;
        private string _variableName = string.Empty;
        private string _groupName = string.Empty;
        private string _originalGroupName = string.Empty;

        public EditVariableAction_Move(IECObjectVariable droppedVar, IECObjectGroup group, int targetIndex)
        {
            _serializedCopy = droppedVar.ToString();
            _serializedBinding = droppedVar.Binding != null ? droppedVar.Binding.Factory.InlineText(droppedVar.Binding, droppedVar.VariableType) : string.Empty;
            _project = droppedVar.Container;
            _variableName = droppedVar.DisplayName;
            _groupName = group.DisplayName;
            _originalGroupName = droppedVar.Group.DisplayName;
            _index = droppedVar.IndexInGroup;
            _targetIndex = targetIndex;
        }

        public override bool Do(VariablesEditorContent contentEditor)
        {
            IECObjectVariable toMove = _project.FindVariable(_originalGroupName, _variableName);
            if (toMove == null)
                return false;

            // The constructor's snapshot is refreshed from the live variable, so a redo after
            // other edits records the state from just before this move.
            _index = toMove.IndexInGroup;
            _serializedCopy = toMove.ToString();
            _serializedBinding = toMove.Binding != null ? toMove.Binding.Factory.InlineText(toMove.Binding, toMove.VariableType) : string.Empty;

            IECObjectGroup group = _project.FindGroup(_groupName);
            // Moving into a different global group needs the name to pass IsGlobalProjectSymbol
            // with a predicate matching only this variable. If it fails, or the target group is
            // missing, an ApplicationException is thrown instead of returning false.
            if (group == null || (group.IsGlobal && group != toMove.Group && !GlobalVariablesManager.ManagerForProject(toMove.Container.Project).IsGlobalProjectSymbol(toMove.DisplayName, v => { return v == toMove; })))
                throw new ApplicationException(string.Format(Localizable.StrName_0__IsNotValidGlobalVariableName, toMove.DisplayName));

            IECObjectVariable newVar = group.MoveVariable(toMove, _targetIndex);
            if (newVar == null)
                return false;

            // The returned variable's name is stored because Undo looks it up under that name in
            // the target group.
            _variableName = newVar.DisplayName;
            contentEditor.SelectedVariables = new List<IECObjectVariable>() { newVar };

            return true;
        }

        public override bool Undo(VariablesEditorContent editorContent)
        {
            IECObjectVariable toMove = _project.FindVariable(_groupName, _variableName);
            if (toMove == null)
                return false;

            IECObjectGroup  originalGroup = _project.FindGroup(_originalGroupName);
            if (originalGroup == null || (originalGroup.IsGlobal && originalGroup != toMove.Group && !GlobalVariablesManager.ManagerForProject(toMove.Container.Project).IsGlobalProjectSymbol(toMove.DisplayName, v => { return v == toMove; })))
                throw new ApplicationException(string.Format(Localizable.StrName_0__IsNotValidGlobalVariableName, toMove.DisplayName));

            toMove.RemoveFromProject();
            // The variable is reinserted from its serialized text at its old index. The binding is
            // restored separately from its inline text with '%' in front, and is applied only when
            // both a factory and a parsed binding are found.
            IECObjectVariable newVar = originalGroup.InsertFromSerialized(_serializedCopy, _index);
            if (newVar == null)
                return false;
            if (!string.IsNullOrEmpty(_serializedBinding))
            {
                VariableBindingFactory factory = VariableBindingFactory.GetFactoryForInline(string.Format("%{0}",_serializedBinding),IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(_project.Controller, newVar),  newVar.IsAutoBinding);
                if (factory != null)
                {
                    VariableBinding binding = factory.ParseBinding(string.Format("%{0}",_serializedBinding), _project.Project.GlobalData);
                    if (binding != null)
                    {
                        binding.ApplyTo(newVar);
                    }
                }
            }
            // The name is stored again so the next Do finds the reinserted variable in the
            // original group.
            _variableName = newVar.DisplayName;
            editorContent.SelectedVariables = new List<IECObjectVariable>() { newVar };
            return true;
        }
    }
}
