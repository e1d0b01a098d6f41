/*
 * Adapts a VariablesEditorContent grid to the ILocalVariablesEditorAdaptor interface that
 * LocalVariablesEditor drives. Most members forward straight to the grid. Insertion first selects
 * the local group, selection looks the name up in that group, and runtime refresh drops the
 * presenter argument. It reports no modifications and no save ability, and leaving grid mode
 * depends on the result of a dialog.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    sealed class LocalVariablesEditorAdaptorForGrid : NotifyPropertyChangedBase, ILocalVariablesEditorAdaptor
    {
        /// <summary>
        /// Set to null by Dispose; every other member dereferences it, so none may be used
        /// afterwards.
        /// </summary>
        private VariablesEditorContent _editor;

        public LocalVariablesEditorAdaptorForGrid(VariablesEditorContent editor)
        {
            _editor = editor;
        }

        public void Dispose()
        {
            // Only drops the reference; LocalVariablesEditor disposes the grid itself.
            _editor = null;
        }

        public InstanceInfo InstanceData
        {
            get { return _editor.InstanceData; }
            set { _editor.InstanceData = value; }
        }

        public Boolean ToggleMode()
        {
            // LocalVariablesEditor flips IsTextEditor only when this returns true.
            return SwitchToTextModeAction.ShowDialog();
        }

        public Boolean CanCut
        {
            get { return _editor.CanCut; }
        }

        public void Cut()
        {
            _editor.Cut();
        }

        public Boolean CanCopy
        {
            get { return _editor.CanCopy; }
        }

        public void Copy()
        {
            _editor.Copy();
        }

        public Boolean CanPaste
        {
            get { return _editor.CanPaste; }
        }

        public void Paste()
        {
            _editor.Paste();
        }

        public Boolean CanUndo
        {
            get { return _editor.CanUndo; }
        }

        public void Undo()
        {
            _editor.Undo();
        }

        public Boolean CanRedo
        {
            get { return _editor.CanRedo; }
        }

        public void Redo()
        {
            _editor.Redo();
        }

        public Boolean CanDelete
        {
            get { return _editor.CanDelete; }
        }

        public void Delete()
        {
            _editor.Delete();
        }

        public Boolean CanInsert
        {
            get { return _editor.CanInsert; }
        }

        public void Insert()
        {
            // Insert therefore runs with the local group selected, whatever was selected before.
            _editor.SelectLocalGroup();
            _editor.Insert();
        }

        public Boolean IsModified
        {
            // Always false, so in grid mode IsContentModified is false and Cmd_Save stays
            // disabled; SaveContents does nothing.
            get { return false; }
        }

        public Boolean CanSave
        {
            get { return false; }
        }

        public void SaveContents()
        {

        }

        public Boolean CanFindAllReferences
        {
            get { return _editor.CanFindAllReferences; }
        }

        public void FindAllReferences()
        {
            _editor.FindAllReferences();
        }

        public void UpdateRuntimeValues(IToolValueConverter currentValuePresenter, Boolean forceNotifyRuntimeValueChanged)
        {
            // The presenter is not used; only the force flag reaches the grid.
            _editor.UpdateRuntimeValues(forceNotifyRuntimeValueChanged);
        }

        public Boolean Select(System.String variable)
        {
            // If LocalGroup is null or the name is not found, false is returned and the selection
            // is unchanged; otherwise the selection is replaced by a one-item list.
            var item = _editor.LocalGroup?.FindVariable(variable);

            if (item != null)
            {
                _editor.SelectedVariables = new List<IECObjectVariable> { item };
                return true;
            }

            return false;
        }

        public bool CanShowBindings
        {
            get { return true; }
        }

        public bool ShowBindings
        {
            get
            {
                return _editor.ShowBindings;
            }
            set
            {
                // Raises PropertyChanged only when the grid's value actually changes.
                if (ShowBindings != value)
                {
                    _editor.ShowBindings = value;
                    NotifyPropertyChanged();
                }
            }
        }


    }
}
