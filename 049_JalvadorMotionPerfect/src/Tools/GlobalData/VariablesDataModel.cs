/*
 * Backs the global-variables grid. It mirrors the manager's variable collection into an observable
 * list, shown through a composite view that ends in a placeholder row, and maps tree selection to
 * top-level variables or to nested members. Each edit method shown builds a BaseAction subclass,
 * sometimes several wrapped in a BaseAction_Group, and hands it to ExecuteAction. An action stores
 * enough state to redo or undo later even after the live Variable object has been disposed and
 * recreated: usually the variable's name, its position and an XML snapshot. Actions call the
 * model's variable editor, and the model's list changes only through the manager's
 * CollectionChanged event or ReloadData. Bulk creation and deletion run inside a cancelable UI
 * operation that reports progress, and Dispose unsubscribes from the manager and releases the
 * editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Aga.Controls.Tree;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Tools.GlobalData.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Variables are shown in a DataGridTree. Top-level rows are variables and deeper rows are
    /// their members. The model holds the tree, the owning control and the variable editor that
    /// carries out every change.
    /// </summary>
    internal class VariablesDataModel : BaseViewDataModel
    {
        /// <summary>
        /// Common base for the undoable edits. Do and Undo downcast the shared context with as, so
        /// a context of any other type reaches ActionDo or ActionUndo as null. Subclasses return
        /// true when the edit took effect.
        /// </summary>
        private abstract class BaseAction : IUndoableAction<BaseViewDataModel>
        {
            public bool Do(BaseViewDataModel context)
            {
                return ActionDo(context as VariablesDataModel);
            }

            public bool Undo(BaseViewDataModel context)
            {
                return ActionUndo(context as VariablesDataModel);
            }

            public abstract bool ActionDo(VariablesDataModel dataModel);

            public abstract bool ActionUndo(VariablesDataModel dataModel);

            /// <summary>
            /// Resolves a stored reference that may have gone stale. A live variable is returned as
            /// is, and a null or disposed one is looked up by name through the editor. With no
            /// name, the stale reference (possibly null) comes back unchanged, so callers check the
            /// result. Passing null as variable forces a fresh lookup by name.
            /// </summary>
            protected Variable ReloadVariable(VariablesDataModel context, Variable variable, string name)
            {
                if (variable == null || variable.IsDisposed)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        return context.VariableEditor.FindVariableByName(name);
                    }
                }
                return variable;
            }
        }

        /// <summary>
        /// Bundles several actions so they run and revert as one undo step. Steps run in push order
        /// and revert in reverse, so a later step that builds on an earlier one is undone first.
        /// </summary>
        private class BaseAction_Group : BaseAction
        {
            private List<BaseAction> _actions = new List<BaseAction>();

            public void PushAction(BaseAction action)
            {
                _actions.Add(action);
            }

            public bool HasActions => _actions.Count > 0;

            public override bool ActionUndo(VariablesDataModel dataModel)
            {
                bool anySucceeded = false;
                foreach (BaseAction action in _actions.Reverse<BaseAction>())
                {
                    // The step runs before the "|| anySucceeded" test, so every step is undone even after
                    // one reports success. The group reports success if any single step did.
                    anySucceeded = action.ActionUndo(dataModel) || anySucceeded;
                }
                return anySucceeded;
            }

            public override bool ActionDo(VariablesDataModel dataModel)
            {
                bool anySucceeded = false;
                foreach (BaseAction action in _actions)
                {
                    // Same evaluation order as in ActionUndo: every step runs, and the group
                    // succeeds if any step did.
                    anySucceeded = (action.ActionDo(dataModel) || anySucceeded);
                }
                return anySucceeded;
            }
        }

        /// <summary>
        /// Adds one or more variables, optionally right after a given variable. The first ActionDo
        /// creates them through DoAddVariables and snapshots each one as XML. Later redos rebuild
        /// from those snapshots, so the same names and contents come back.
        /// </summary>
        private class AddVariables_Action : BaseAction
        {
            private readonly Variable _variableToInsertTo;
            private readonly List<Variable> _addedVariables = new List<Variable>();
            private readonly List<variable_t> _addedVariablesXml = new List<variable_t>();
            /// <summary>
            /// Insert position. It is computed once, on the first ActionDo, and reused by redos; it
            /// stays -1 when there is no insertion target.
            /// </summary>
            private int _refOrder = -1;
            private readonly List<variable_t> _variablesToAdd = new List<variable_t>();

            public AddVariables_Action(Variable variableToInsertTo, List<variable_t> variablesToAdd)
            {
                _variableToInsertTo = variableToInsertTo;
                _variablesToAdd = variablesToAdd;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                // Example: a target at position 4 gives _refOrder 5, so the new variables follow
                // it. The _refOrder < 0 test keeps the first-run position for every redo.
                if (_variableToInsertTo != null && _refOrder < 0)
                {
                    _refOrder = context.GlobalDataManager.GetVariablePosition(_variableToInsertTo) + 1;
                }
                CancelableOperation.ExecuteInUIContext(delegate (ICommunicationsContext operationContext)
                {
                    // A non-empty snapshot list means this is a redo, so the variables are
                    // recreated from XML instead of calling DoAddVariables again.
                    if (_addedVariablesXml.Any())
                    {
                        IProgressIndicator progress = CancelableOperation.Progress;
                        double num = 0.0;
                        using (new SimpleProgressHelper(progress, _addedVariablesXml.Any(), false))
                        {
                            if (_addedVariablesXml.Any())
                            {
                                // For a batch, the progress text names the first and last
                                // variable; for a single variable it names that one.
                                string message = (_addedVariablesXml.Count > 1) ? string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrCreatingVariables_0_1_, _addedVariablesXml.First().name, _addedVariablesXml.Last().name) : string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrCreatingVariable_0_, _addedVariablesXml.First().name);
                                CancelableOperation.Progress.LogMessage(message);
                                CancelableOperation.UpdateUI();
                            }
                            for (int i = 0; i < _addedVariablesXml.Count; i++)
                            {
                                int order = _refOrder;
                                // Only a real position is offset; with -1, every variable gets -1.
                                // Example: _refOrder 5 and three snapshots give orders 5, 6 and 7.
                                if (_refOrder >= 0)
                                {
                                    order = _refOrder + i;
                                }
                                if (operationContext.Cancel)
                                {
                                    throw new OperationCanceledException();
                                }
                                // The percentage counts the items already done. With 10 items, the
                                // fourth item starts at 30.
                                progress.Percentage = num / _addedVariablesXml.Count * 100.0;
                                // The UI is pumped only when num is a multiple of 16, that is
                                // before items 0, 16, 32 and so on.
                                if (num % 16.0 == 0.0)
                                {
                                    CancelableOperation.UpdateUI();
                                }
                                // The indexed assignment relies on _addedVariables already holding
                                // one slot per snapshot from the first run. AddVariableFromXml may
                                // also rename the snapshot to keep it unique.
                                _addedVariables[i] = context.AddVariableFromXml(_addedVariablesXml[i], order);
                                num += 1.0;
                            }
                            // The log is cleared only after the loop completes; a cancellation
                            // leaves through the exception before reaching it.
                            CancelableOperation.Progress.ClearLog();
                        }
                    }
                    else
                    {
                        // On the first run, DoAddVariables handles both the single default
                        // variable (null list) and a supplied list. The results are then captured
                        // as XML for later redos.
                        _addedVariables.AddRange(context.DoAddVariables(_variablesToAdd, _refOrder, operationContext));
                        for (int j = 0; j < _addedVariables.Count; j++)
                        {
                            _addedVariablesXml.Add(_addedVariables[j].ToGlobalData() as variable_t);
                        }
                    }
                }, 1000);
                // Selects the last created variable. If none was created, the list holds a single
                // null entry, which the SelectedItems setter ignores.
                context.SelectedItems = new List<IGlobalItem> { _addedVariables.LastOrDefault() };
                return _addedVariables.Any();
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                // There is nothing to undo when no variable was added or when the editor has been
                // released by Dispose.
                if (context._variableEditor != null && _addedVariables.Any())
                {
                    CancelableOperation.ExecuteInUIContext(delegate (ICommunicationsContext operationContext)
                    {
                        IProgressIndicator progress = CancelableOperation.Progress;
                        double num = 0.0;
                        using (new SimpleProgressHelper(progress, _addedVariablesXml.Any(), false))
                        {
                            if (_addedVariablesXml.Any())
                            {
                                string message = (_addedVariablesXml.Count > 1) ? string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrDeletingVariables_0_1_, _addedVariablesXml.First().name, _addedVariablesXml.Last().name) : string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrDeletingVariable_0_, _addedVariablesXml.First().name);
                                CancelableOperation.Progress.LogMessage(message);
                                CancelableOperation.UpdateUI();
                            }
                            // Deletes the newest first, in reverse of creation order.
                            for (int index = _addedVariablesXml.Count - 1; index >= 0; index--)
                            {
                                if (operationContext.Cancel)
                                {
                                    throw new OperationCanceledException();
                                }
                                progress.Percentage = num / _addedVariablesXml.Count * 100.0;
                                if (num % 16.0 == 0.0)
                                {
                                    CancelableOperation.UpdateUI();
                                }
                                // Passing null forces a lookup by the snapshot name, because a
                                // redo may have replaced the object stored at creation.
                                _addedVariables[index] = ReloadVariable(context, null, _addedVariablesXml[index].name);
                                context._variableEditor.DeleteVariable(_addedVariables[index]);
                                num += 1.0;
                            }
                            CancelableOperation.Progress.ClearLog();
                        }
                    }, 1000);
                    // After deletion, the selection moves to the last row still in the view list.
                    context.SelectedItems = new List<IGlobalItem>
                    {
                        context._dataViewModel.LastOrDefault()
                    };
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes the given top-level variables and restores them on undo. Snapshots are taken in
        /// the constructor, before anything is deleted, so undo recreates each variable as it was
        /// when the action was built.
        /// </summary>
        private class RemoveVariables_Action : BaseAction
        {
            /// <summary>
            /// One position per variable. Each stays -1 until ActionDo first reads it, and redo
            /// reuses it.
            /// </summary>
            private int[] _refOrders;
            private readonly List<variable_t> _variablesXmlToDelete = new List<variable_t>();
            private List<Variable> _variablesToDelete = new List<Variable>();

            public RemoveVariables_Action(IList<IGlobalItem> variablesToDelete)
            {
                _refOrders = new int[variablesToDelete.Count];
                for (int i = 0; i < variablesToDelete.Count; i++)
                {
                    // Each item is cast to Variable and serialised at once. Both callers shown
                    // pass only top-level variables: Delete passes the selection and
                    // DeleteVariable passes a single Variable.
                    Variable variable = variablesToDelete[i] as Variable;
                    _variablesToDelete.Add(variable);
                    _variablesXmlToDelete.Add(variable.ToGlobalData() as variable_t);
                    _refOrders[i] = -1;
                }
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                bool result = false;
                CancelableOperation.ExecuteInUIContext(delegate (ICommunicationsContext operationContext)
                {
                    IProgressIndicator progress = CancelableOperation.Progress;
                    double num = 0.0;
                    using (new SimpleProgressHelper(progress, _variablesToDelete.Any(), false))
                    {
                        if (_variablesToDelete.Any())
                        {
                            string message = (_variablesXmlToDelete.Count > 1) ? string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrDeletingVariables_0_1_, _variablesXmlToDelete.First().name, _variablesXmlToDelete.Last().name) : string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrDeletingVariable_0_, _variablesXmlToDelete.First().name);
                            CancelableOperation.Progress.LogMessage(message);
                            CancelableOperation.UpdateUI();
                        }
                        for (int i = 0; i < _variablesToDelete.Count; i++)
                        {
                            // Each position is read inside the loop, after the earlier entries
                            // have been deleted. Example: for variables at 2 and 5, the first
                            // records 2; if the manager already reflects that deletion, the second
                            // records 4.
                            if (_variablesToDelete[i] != null && _refOrders[i] < 0)
                            {
                                _refOrders[i] = context.GlobalDataManager.GetVariablePosition(_variablesToDelete[i]);
                            }
                            if (operationContext.Cancel)
                            {
                                throw new OperationCanceledException();
                            }
                            if (context._variableEditor != null && _variablesXmlToDelete[i] != null)
                            {
                                progress.Percentage = num / _variablesXmlToDelete.Count * 100.0;
                                if (num % 16.0 == 0.0)
                                {
                                    CancelableOperation.UpdateUI();
                                }
                                // Deletion goes by the snapshot name, so a stale or recreated
                                // Variable object does not matter here.
                                context._variableEditor.DeleteVariable(_variablesXmlToDelete[i].name);
                                // result becomes true once any deletion has been issued.
                                // Afterwards the selection falls to the last remaining row.
                                result = true;
                                num += 1.0;
                            }
                        }
                        CancelableOperation.Progress.ClearLog();
                    }
                }, 1000);
                context.SelectedItems = new List<IGlobalItem>
                {
                    context._dataViewModel.LastOrDefault()
                };
                return result;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                bool result = false;
                CancelableOperation.ExecuteInUIContext(delegate (ICommunicationsContext operationContext)
                {
                    IProgressIndicator progress = CancelableOperation.Progress;
                    double num = 0.0;
                    using (new SimpleProgressHelper(progress, _variablesToDelete.Any(), false))
                    {
                        if (_variablesToDelete.Any())
                        {
                            string message = (_variablesXmlToDelete.Count > 1) ? string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrCreatingVariables_0_1_, _variablesXmlToDelete.First().name, _variablesXmlToDelete.Last().name) : string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrCreatingVariable_0_, _variablesXmlToDelete.First().name);
                            CancelableOperation.Progress.LogMessage(message);
                            CancelableOperation.UpdateUI();
                        }
                        // Re-adds last first, the reverse of the deletion loop, so each saved
                        // position is applied to the list state it was read from. In the example
                        // above, the second variable goes back at 4, then the first at 2, which
                        // pushes the second to 5.
                        for (int index = _variablesXmlToDelete.Count - 1; index >= 0; index--)
                        {
                            if (operationContext.Cancel)
                            {
                                throw new OperationCanceledException();
                            }
                            progress.Percentage = num / _variablesXmlToDelete.Count * 100.0;
                            if (num % 16.0 == 0.0)
                            {
                                CancelableOperation.UpdateUI();
                            }
                            // The recreated objects replace the stored ones so the selection below
                            // points at live variables. AddVariableFromXml may adjust a name that
                            // has since been taken.
                            _variablesToDelete[index] = context.AddVariableFromXml(_variablesXmlToDelete[index], _refOrders[index]);
                            result = true;
                            num += 1.0;
                        }
                        CancelableOperation.Progress.ClearLog();
                    }
                }, 1000);
                context.SelectedItems = new List<IGlobalItem>
                {
                    _variablesToDelete.LastOrDefault()
                };
                return result;
            }
        }

        /// <summary>
        /// Copies a variable's XML to the clipboard and deletes the variable. Undo re-creates it
        /// from the same snapshot at the position it had.
        /// </summary>
        private class CutVariable_Action : BaseAction
        {
            private variable_t _variableToCut;
            private Variable _variable;
            private int _refOrder = -1;

            public CutVariable_Action(Variable variableToCut)
            {
                // The snapshot is taken at construction, before deletion, so undo does not depend
                // on what is on the clipboard later.
                _variableToCut = variableToCut.ToGlobalData() as variable_t;
                _variable = variableToCut;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                try
                {
                    if (_variable != null && _refOrder < 0)
                    {
                        // The position is captured once, before the first deletion, for use by
                        // undo.
                        _refOrder = context.GlobalDataManager.GetVariablePosition(_variable);
                    }
                    if (context._variableEditor != null)
                    {
                        // The snapshot is written under the same clipboard format that Paste and
                        // CanPaste look for; every redo writes it again.
                        ClipboardHelper.SafeSetData("{25868B1F-A13B-4665-87AC-A0946B0EAF7F}", _variableToCut);
                        if (_variableToCut != null)
                        {
                            context._variableEditor.DeleteVariable(_variableToCut.name);
                        }
                        // After the cut, the selection moves to the first remaining row.
                        context.SelectedItems = new List<IGlobalItem> { context._dataViewModel.FirstOrDefault() };
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the clipboard write, is logged and
                    // reported as no change.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, LogMessageSystemInfo.None);
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                // The recreated object is kept and selected. The snapshot's name may be adjusted
                // to stay unique, and redo then deletes by that adjusted name.
                _variable = context.AddVariableFromXml(_variableToCut, _refOrder);
                context.SelectedItems = new List<IGlobalItem> { _variable };
                return true;
            }
        }

        /// <summary>
        /// Pastes the clipboard variable right after the target. The first ActionDo reads the
        /// clipboard; the created variable is then snapshotted, so redo recreates the same variable
        /// even if the clipboard has changed since.
        /// </summary>
        private class PasteVariable_Action : BaseAction
        {
            private Variable _addedVariable;
            private variable_t _addedVariableXML;
            private readonly Variable _variableToPasteTo;
            private int _refOrder = -1;

            /// <summary>
            /// Initializes a new instance of the <see cref="T:Jalvador.MotionPerfect.Tools.GlobalData.VariablesDataModel.PasteVariable_Action" /> class.
            /// </summary>
            /// <param name="variableToPasteTo">The variable to paste to.</param>
            public PasteVariable_Action(Variable variableToPasteTo)
            {
                _variableToPasteTo = variableToPasteTo;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                if (_variableToPasteTo != null && _refOrder < 0)
                {
                    // Example: a target at position 3 pastes at 4.
                    _refOrder = context.GlobalDataManager.GetVariablePosition(_variableToPasteTo) + 1;
                }
                // Redo path: reuses the snapshot instead of the clipboard. This path leaves the
                // selection unchanged.
                if (_addedVariableXML != null)
                {
                    _addedVariable = context.AddVariableFromXml(_addedVariableXML, _refOrder);
                    return true;
                }
                if (System.Windows.Clipboard.ContainsData("{25868B1F-A13B-4665-87AC-A0946B0EAF7F}"))
                {
                    // The clipboard object is cast with as. AddVariableFromXml receives the result
                    // and gives it a name that is unique among the existing variables.
                    variable_t variableToAdd = System.Windows.Clipboard.GetData("{25868B1F-A13B-4665-87AC-A0946B0EAF7F}") as variable_t;
                    _addedVariable = context.AddVariableFromXml(variableToAdd, _refOrder);
                    // The snapshot is taken after creation, so it carries the final, possibly
                    // adjusted, name that undo looks up.
                    _addedVariableXML = _addedVariable.ToGlobalData() as variable_t;
                    context.SelectedItems = new List<IGlobalItem>
                    {
                        _addedVariable
                    };
                    return true;
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                if (context._variableEditor != null && _addedVariable != null)
                {
                    // Looks the variable up by the snapshot name rather than using the stored
                    // object, which a redo may have replaced.
                    _addedVariable = ReloadVariable(context, null, _addedVariableXML.name);
                    context._variableEditor.DeleteVariable(_addedVariable);
                    context.SelectedItems = new List<IGlobalItem>
                    {
                        context._dataViewModel.FirstOrDefault()
                    };
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Renames using the stored names in both directions. If the stored object is stale, the
        /// variable is re-found under the name it should carry at that moment: the old name for do,
        /// the new name for undo.
        /// </summary>
        private class RenameVariable_Action : BaseAction
        {
            private IGlobalItem _variable;
            private readonly string _previousValue;
            private readonly string _newValue;

            public RenameVariable_Action(IGlobalItem variable, string previousValue, string newValue)
            {
                _variable = variable;
                _previousValue = previousValue;
                _newValue = newValue;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                if (_variable is Variable variable)
                {
                    variable = ReloadVariable(context, variable, _previousValue);
                    if (variable != null)
                    {
                        // The editor's return value becomes the action's result, so a refused
                        // rename is reported as no change.
                        return context._variableEditor.RenameVariable(variable, _previousValue, _newValue);
                    }
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                if (_variable is Variable variable)
                {
                    variable = ReloadVariable(context, variable, _newValue);
                    if (variable != null)
                    {
                        return context._variableEditor.RenameVariable(variable, _newValue, _previousValue);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Changes a variable's type and string length and remembers the old pair for undo. The
        /// name is recorded on the first do, so later runs can re-find a recreated variable.
        /// </summary>
        private class ChangeType_Action : BaseAction
        {
            private Variable _variable;
            private readonly string _previousValue;
            private readonly string _previousSize;
            private readonly string _newValue;
            private readonly string _newSize;
            /// <summary>
            /// Empty until the first ActionDo. ReloadVariable ignores an empty name, so before then
            /// only the constructor's object is used.
            /// </summary>
            private string _variableName = string.Empty;

            public ChangeType_Action(IGlobalItemWithTypeAndDimensions variable, string newValue, string newSize)
            {
                _variable = variable as Variable;
                _previousValue = variable.Type;
                _previousSize = variable.StringLength;
                _newValue = newValue;
                _newSize = newSize;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                bool result = false;
                _variable = ReloadVariable(context, _variable, _variableName);
                if (_variable != null)
                {
                    _variableName = _variable.Name;
                    result = context._variableEditor.ChangeType(_variable, _newValue, _newSize);
                    // If the variable's binding cannot hold the new type, the type is forced to
                    // BOOL with the requested size. The result is true only if both changes
                    // succeeded.
                    if (_variable.Binding != null && _variable.TypeDefinition != null && !_variable.Binding.SupportsType(_variable.TypeDefinition))
                    {
                        result &= context._variableEditor.ChangeType(_variable, "BOOL", _newSize);
                    }
                }
                return result;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                _variable = ReloadVariable(context, _variable, _variableName);
                // Restores the type and string length captured in the constructor; returns false
                // when the variable can no longer be found.
                return _variable != null && context._variableEditor.ChangeType(_variable, _previousValue, _previousSize);
            }
        }

        private class ChangeInitialValue_Action : BaseAction
        {
            private Variable _variable;
            private string _previousValue;
            private string _newValue;
            private string _variableName = string.Empty;

            public ChangeInitialValue_Action(Variable globalVar, string oldValue, string newValue)
            {
                _variable = globalVar;
                _previousValue = oldValue;
                _newValue = newValue;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                // No name is stored on the first run, so the constructor's object is used
                // directly; later runs re-find it by name.
                if (!string.IsNullOrEmpty(_variableName))
                {
                    _variable = ReloadVariable(context, _variable, _variableName);
                }
                if (_variable != null)
                {
                    _variableName = _variable.Name;
                    return context._variableEditor.ChangeInitialValue(_variable, _newValue);
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                _variable = ReloadVariable(context, _variable, _variableName);
                return context._variableEditor.ChangeInitialValue(_variable, _previousValue);
            }
        }

        /// <summary>
        /// Commits the attribute state held by the variable object itself. Do and undo make the
        /// same editor call, so the action carries no before and after values of its own.
        /// </summary>
        private class ChangeAttribute_Action : BaseAction
        {
            private Variable _variableMember;
            private string _variableName = string.Empty;

            public ChangeAttribute_Action(IGlobalItemWithTypeAndDimensionsAndAttribute variableMember)
            {
                _variableMember = variableMember as Variable;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                _variableMember = ReloadVariable(context, _variableMember, _variableName);
                if (_variableMember != null)
                {
                    _variableName = _variableMember.Name;
                    return context._variableEditor.ChangeAttribute(_variableMember);
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                _variableMember = ReloadVariable(context, _variableMember, _variableName);
                return _variableMember != null && context._variableEditor.ChangeAttribute(_variableMember);
            }
        }

        private class ChangeVariableComment_Action : BaseAction
        {
            private IGlobalItem _variable;
            private string _previousValue;
            private string _newValue;
            private string _variableName = string.Empty;

            public ChangeVariableComment_Action(IGlobalItem variable, string oldValue, string newValue)
            {
                _variable = variable;
                _previousValue = oldValue;
                _newValue = newValue;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                // _variable is typed IGlobalItem, but only a Variable can be reloaded. Any other
                // item becomes null here, and the action returns false.
                _variable = ReloadVariable(context, _variable as Variable, _variableName);
                if (_variable != null)
                {
                    _variableName = _variable.Name;
                    return context._variableEditor.ChangeCommentVariable(_variable, _newValue);
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                _variable = ReloadVariable(context, _variable as Variable, _variableName);
                return _variable != null && context._variableEditor.ChangeCommentVariable(_variable, _previousValue);
            }
        }

        private class ChangeDimensions_Action : BaseAction
        {
            private Variable _variable;
            private string _previousValue;
            private string _newValue;
            private string _variableName = string.Empty;

            public ChangeDimensions_Action(IGlobalItemWithTypeAndDimensions variable, string newValue)
            {
                _variable = variable as Variable;
                // The old dimensions string is read from the item at construction, before the
                // change is applied.
                _previousValue = variable.Dimensions;
                _newValue = newValue;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                _variable = ReloadVariable(context, _variable, _variableName);
                if (_variable != null)
                {
                    _variableName = _variable.Name;
                    return context._variableEditor.ChangeDimensions(_variable, _newValue);
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                _variable = ReloadVariable(context, _variable, _variableName);
                // Undo restores the dimensions string captured in the constructor; returns false
                // when the variable cannot be found.
                return _variable != null && context._variableEditor.ChangeDimensions(_variable, _previousValue);
            }
        }

        /// <summary>
        /// Changes a variable's binding and keeps its type and dimensions compatible with that
        /// binding. It is built after the target already carries the new binding, so that binding
        /// is cloned as the new state and the caller's earlier binding as the old one.
        /// </summary>
        private class ChangeBinding_Action : BaseAction
        {
            private Variable _variable;
            private VariableBinding _oldBinding;
            private VariableBinding _newBinding;
            private string _dimension;
            private string _stringLength;
            /// <summary>
            /// True until the first ActionDo. The new binding is already on the variable at that
            /// point, so ApplyTo is skipped once and used on every redo.
            /// </summary>
            private bool _applied;
            private string _variableName = string.Empty;
            /// <summary>
            /// The type name at construction. Undo uses it to restore a type that the binding
            /// forced away.
            /// </summary>
            private string _typeName = string.Empty;

            public ChangeBinding_Action(IBindingTarget target, VariableBinding oldBinding)
            {
                _variable = target as Variable;
                // Cloned with null propagation: a target without a binding yields a null
                // _newBinding, and then both do and undo return false.
                _newBinding = target.Binding?.Clone(target.Manager);
                _oldBinding = oldBinding.Clone(target.Manager);
                _typeName = target.VariableType;
                _dimension = target.Dimensions;
                if (target is IGlobalItemWithTypeAndDimensions globalItemWithTypeAndDimensions)
                {
                    _stringLength = globalItemWithTypeAndDimensions.StringLength;
                }
                _applied = true;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                try
                {
                    if (_newBinding == null)
                    {
                        return false;
                    }
                    _variable = ReloadVariable(context, _variable, _variableName);
                    if (_variable != null)
                    {
                        if (_variable.Binding != null)
                        {
                            // Adapts the variable to its binding. An unsupported type becomes
                            // BOOL, with the size reported by the BOOL system type, and an array
                            // becomes scalar by clearing its dimensions when the binding takes no
                            // arrays.
                            if (_variable.TypeDefinition != null && !_variable.Binding.SupportsType(_variable.TypeDefinition))
                            {
                                ISystemDataType typeByName = SystemDataTypes.GetTypeByName("BOOL");
                                context._variableEditor.ChangeType(_variable, "BOOL", typeByName.SizeFromTypeExpression("BOOL", true));
                            }
                            if (!_variable.Binding.SupportsArrays && _variable.IsArray)
                            {
                                context._variableEditor.ChangeDimensions(_variable, string.Empty);
                            }
                        }
                        // This action stores DisplayName, not Name, as the key that ReloadVariable
                        // uses on later runs.
                        _variableName = _variable.DisplayName;
                        if (_applied)
                        {
                            _applied = false;
                        }
                        else
                        {
                            _newBinding.ApplyTo(_variable);
                        }
                        // The editor call decides the result. Any exception in this method is
                        // swallowed and reported as false.
                        return context._variableEditor.ChangeBinding(_variable, _newBinding);
                    }
                }
                catch
                {
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                try
                {
                    if (_newBinding == null)
                    {
                        return false;
                    }
                    _variable = ReloadVariable(context, _variable, _variableName);
                    if (_variable != null)
                    {
                        // Resolves the saved type name through the project's type completion list,
                        // so it can be tested against the new binding.
                        TypeDefinition typeDefinition = _variable.Manager.GetTypeCompletionList().GetTypeDefinition(_typeName);
                        if (_variable.Binding != null)
                        {
                            // If the new binding cannot hold the original type, that type is
                            // restored with the saved string length: a simple type by its system
                            // type name, any other by its data type name.
                            if (typeDefinition != null && !_newBinding.SupportsType(typeDefinition))
                            {
                                string text = (!typeDefinition.IsSimpleType) ? typeDefinition.DataType.Name : typeDefinition.SystemDataType.Name;
                                context._variableEditor.ChangeType(_variable, text, _stringLength);
                            }
                            // Dimensions are restored only when some were saved; an empty saved
                            // value leaves the current dimensions as they are.
                            if (!string.IsNullOrEmpty(_dimension))
                            {
                                context._variableEditor.ChangeDimensions(_variable, _dimension);
                            }
                        }
                        // The old binding is applied to the variable first and then committed
                        // through the editor.
                        _oldBinding.ApplyTo(_variable);
                        return context._variableEditor.ChangeBinding(_variable, _oldBinding);
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the persistent flag in both directions, keyed by variable name.
        /// </summary>
        private class ChangeIsRetain_Action : BaseAction
        {
            private string _variableName;
            private bool _newVariableIsRetain;
            private bool _oldVariableIsRetain;

            public ChangeIsRetain_Action(Variable var, bool oldIsRetain, bool newIsRetain)
            {
                _variableName = var.Name;
                _newVariableIsRetain = newIsRetain;
                _oldVariableIsRetain = oldIsRetain;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                // The variable is looked up by name on every run, so no stale object is held
                // between do and undo.
                Variable variable = context._variableEditor.FindVariableByName(_variableName);
                if (variable != null)
                {
                    try
                    {
                        return context._variableEditor.ChangeRetain(variable, _newVariableIsRetain);
                    }
                    catch (System.Exception ex)
                    {
                        // When the editor throws, a tooltip about no free persistent-data entries
                        // is shown at the control, and the step returns true.
                        GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(context._control, context?.GlobalDataManager?.Project, BindingType.PersistentData);
                        return true;
                    }
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                Variable variable = context._variableEditor.FindVariableByName(_variableName);
                if (variable != null)
                {
                    try
                    {
                        return context._variableEditor.ChangeRetain(variable, _oldVariableIsRetain);
                    }
                    catch (System.Exception ex)
                    {
                        GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(context._control, context?.GlobalDataManager?.Project, BindingType.PersistentData);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Same shape as ChangeIsRetain_Action, but for the API access value, keyed by
        /// VariablePath.
        /// </summary>
        private class ChangeUnifiedAPIAccess_Action : BaseAction
        {
            private string _variableName;
            private apiaccess_t _newUnifiedAPIAccess;
            private apiaccess_t _oldUnifiedAPIAccess;

            public ChangeUnifiedAPIAccess_Action(IBindingTarget var, apiaccess_t oldUnifiedAPIAccess, apiaccess_t newUnifiedAPIAccess)
            {
                // VariablePath is the key passed to FindVariableByName in both directions.
                _variableName = var.VariablePath;
                _newUnifiedAPIAccess = newUnifiedAPIAccess;
                _oldUnifiedAPIAccess = oldUnifiedAPIAccess;
            }

            public override bool ActionDo(VariablesDataModel context)
            {
                Variable variable = context._variableEditor.FindVariableByName(_variableName);
                if (variable != null)
                {
                    try
                    {
                        return context._variableEditor.ChangeUnifiedAPIAccess(variable, _newUnifiedAPIAccess);
                    }
                    catch (System.Exception ex)
                    {
                        // When the editor throws, the no-free-entries tooltip is shown for the
                        // Unified binding type, and the step returns true.
                        GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(context._control, context?.GlobalDataManager?.Project, BindingType.Unified);
                        return true;
                    }
                }
                return false;
            }

            public override bool ActionUndo(VariablesDataModel context)
            {
                Variable variable = context._variableEditor.FindVariableByName(_variableName);
                if (variable != null)
                {
                    try
                    {
                        return context._variableEditor.ChangeUnifiedAPIAccess(variable, _oldUnifiedAPIAccess);
                    }
                    catch (System.Exception ex)
                    {
                        GlobalData_ResourceDictionary.Instance.ShowToolTipNoFreeEntries(context._control, context?.GlobalDataManager?.Project, BindingType.Unified);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Clipboard format name shared by Copy, Cut, Paste and CanPaste; those methods repeat the
        /// same literal value.
        /// </summary>
        public const string VARIABLE_CLIPBOARD_DATA = "{25868B1F-A13B-4665-87AC-A0946B0EAF7F}";

        /// <summary>
        /// The tree whose nodes wrap variables. When it is null, both selection getters return null
        /// and both setters do nothing.
        /// </summary>
        private DataGridTree _tree;

        protected GlobalItemDataGridTree _control;

        /// <summary>
        /// Ordered mirror of the manager's variable collection, kept in step by
        /// DataModel_CollectionChanged. It feeds the view together with the placeholder row.
        /// </summary>
        protected ObservableCollection<BaseVariable> _dataViewModel = new ObservableCollection<BaseVariable>();

        /// <summary>
        /// Carries out every create, delete and property change the actions issue. Dispose releases
        /// it and sets it to null.
        /// </summary>
        protected IVariableEditor _variableEditor;

        /// <summary>
        /// Placeholder row appended after the real variables. The selection getters skip it through
        /// INewItemPlaceHolder.
        /// </summary>
        private Variable _variableNewItemPlaceHolder;

        private BaseViewDataModel.MyCollectionContainer _variablesMyCC;

        private CompositeCollection _variablesCC;

        /// <summary>
        /// View source over the composite collection; its View supplies the tree's root rows.
        /// </summary>
        private CollectionViewSource _variablesCVS;

        /// <summary>
        /// Lets DoAddVariables start an in-place rename only after the first addition in this
        /// model's lifetime.
        /// </summary>
        private bool _isFirstExecute = true;

        private const string _variablesName = "NewVar";

        private DataGridTemplateColumn __columnName;

        private DataGridTemplateColumn __columnType;

        private DataGridTemplateColumn __columnBinding;

        private DataGridTemplateColumn __columnIsRetain;

        private DataGridTemplateColumn __columnAPIAccess;

        private DataGridTemplateColumn __columnArrayDimension;

        private DataGridTemplateColumn __columnAttribute;

        private DataGridTemplateColumn __columnComment;

        private DataGridTemplateColumn __columnError;

        private DataGridTemplateColumn __columnVisibilityScope;

        /// <summary>
        /// Resource keys for the cell templates. CreateColumns looks up the same keys by their
        /// literal values.
        /// </summary>
        private const string NAME_CELL_TEMPLATE = "GlobalEditorVariableNameCellTemplateSelector";

        private const string TYPE_CELL_TEMPLATE = "GlobalEditorVariableTypeCellTemplateSelector";

        private const string BINDING_CELL_TEMPLATE = "GlobalEditorVariableBindingCellTemplateSelector";

        private const string ARRAYDIMENSION_CELL_TEMPLATE = "GlobalEditorVariableArrayDimensionCellTemplateSelector";

        private const string ISRETAIN_CELL_TEMPLATE = "VariableEditorRetainCellTemplateSelector";

        private const string UNIFIEDAPIACCESS_CELL_TEMPLATE = "VariableEditorUnifiedAPIAccessCellTemplateSelector";

        private const string ATTRIBUTE_CELL_TEMPLATE = "GlobalEditorVariableAttrCellTemplateSelector";

        private const string COMMENT_CELL_TEMPLATE = "GlobalEditorVariableCommentCellTemplateSelector";

        private const string ERROR_CELL_TEMPLATE = "GlobalEditorVariableErrorCellTemplateSelector";

        private const string INITIAL_VALUE_CELL_TEMPLATE = "IntialValueEditorCellTemplateSelector";

        private const string VISIBILITY_CELL_TEMPLATE = "dtMemberVisibilityScope";

        private const string VISIBILITY_CELL_STYLE = "sMemberVisibilityScope";

        public IVariableEditor VariableEditor => _variableEditor;

        /// <summary>
        /// Builds the view chain. The observable list is wrapped in a container, which later
        /// carries the quick-find filter, combined with the placeholder row in a
        /// CompositeCollection, and exposed through a CollectionViewSource.
        /// </summary>
        public VariablesDataModel(GlobalDataManager globalDataManager, GlobalItemDataGridTree control)
            : base(globalDataManager, control)
        {
            _control = control;
            _tree = control.__tree;
            _variableNewItemPlaceHolder = new VariableNewItemPlaceHolder(globalDataManager);
            _variablesMyCC = new BaseViewDataModel.MyCollectionContainer
            {
                Collection = _dataViewModel
            };
            _variablesCC = new CompositeCollection
            {
                _variablesMyCC,
                _variableNewItemPlaceHolder
            };
            _variablesCVS = new CollectionViewSource
            {
                Source = _variablesCC
            };
            // The variable editor comes from the manager and is owned by this model; Dispose
            // disposes it.
            _variableEditor = base.GlobalDataManager.CreateVariableEditor();
            (base.GlobalDataManager.Variables as INotifyCollectionChanged).CollectionChanged += DataModel_CollectionChanged;
            // The initial fill appends every existing variable in the manager's order; later
            // changes arrive through DataModel_CollectionChanged.
            ReloadData();
        }

        public override string HelpKeyword => "MotionPerfect/Variable_Editor";

        /// <summary>
        /// Each read builds a new set of column objects.
        /// </summary>
        public override IEnumerable<DataGridTemplateColumn> Columns => CreateColumns();

        /// <summary>
        /// Returns the selected top-level variables: nodes directly under the root (parent set,
        /// grandparent absent) whose tag is a Variable other than the placeholder. Returns null
        /// rather than an empty list when nothing qualifies.
        /// </summary>
        public override IList<IGlobalItem> SelectedItems
        {
            get
            {
                if (_tree == null)
                {
                    return null;
                }
                if (_tree.SelectedItems == null)
                {
                    return null;
                }
                IList<IGlobalItem> list = new List<IGlobalItem>();
                foreach (TreeNode selectedItem in _tree.SelectedItems)
                {
                    if (selectedItem.Tag is Variable variable && !(variable is INewItemPlaceHolder) && selectedItem.Parent != null && selectedItem.Parent.Parent == null)
                    {
                        list.Add(variable);
                    }
                }
                if (!list.Any())
                {
                    return null;
                }
                return list;
            }
            set
            {
                // The setter acts only when there is a tree with a model and value holds at least
                // one non-null item.
                if (_tree != null && _tree.Model != null && SelectedItems != value && value != null && value.Any((IGlobalItem item) => item != null))
                {
                    int num = 0;
                    int count = value.Count;
                    // Walks the top-level nodes, deselecting each and reselecting those whose
                    // variable is in value. The walk stops once as many nodes are selected as
                    // value holds, so nodes after that point keep their previous selection state.
                    foreach (TreeNode node in _tree.Nodes)
                    {
                        _tree.SelectedItems.Remove(node);
                        if (node.Tag is Variable variable && value.Contains(variable))
                        {
                            _tree.ScrollIntoView(node);
                            node.IsExpanded = true;
                            _tree.SelectedItems.Add(node);
                            num++;
                            if (num == count)
                            {
                                break;
                            }
                        }
                    }
                    // Forces a layout pass so the scrolled and expanded rows are realised.
                    _control.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Returns the selected nested members: nodes whose parent carries a tag, so not top-level
        /// rows. Returns null when there are none.
        /// </summary>
        public override IList<IGlobalItem> SelectedMembers
        {
            get
            {
                if (_tree == null)
                {
                    return null;
                }
                if (_tree.SelectedItems == null)
                {
                    return null;
                }
                IList list = _tree.SelectedItems;
                if (list == null)
                {
                    return null;
                }
                IList<IGlobalItem> members = new List<IGlobalItem>();
                foreach (TreeNode item in list)
                {
                    if (item.Tag is Variable variable && !(variable is INewItemPlaceHolder) && item.Parent != null && item.Parent.Tag != null)
                    {
                        members.Add(variable);
                    }
                }
                if (!members.Any())
                {
                    return null;
                }
                return members;
            }
            set
            {
                // Same guards as the SelectedItems setter.
                if (_tree == null || _tree.Model == null || SelectedMembers == value || value == null || !value.Any((IGlobalItem item) => item != null))
                {
                    return;
                }
                IList<TreeNode> list = new List<TreeNode>();
                // First clears only the current member selections; selected top-level rows stay
                // selected.
                foreach (TreeNode selectedNode in _tree.SelectedItems)
                {
                    if (selectedNode.Tag is BaseVariable && selectedNode.Parent != null && selectedNode.Parent.Tag != null)
                    {
                        list.Add(selectedNode);
                    }
                }
                foreach (TreeNode memberNode in list)
                {
                    _tree.SelectedItems.Remove(memberNode);
                }
                IList<TreeNode> ancestors = new List<TreeNode>();
                bool allFound = false;
                // Pass one finds top-level nodes that are ancestors of a wanted member, then
                // scrolls to and expands them.
                foreach (TreeNode node in CurrentTree.Nodes)
                {
                    foreach (IGlobalItem wanted in value)
                    {
                        if (node.Tag is BaseVariable && IsNodeChildParent(node, wanted as BaseVariable))
                        {
                            CurrentTree.ScrollIntoView(node);
                            node.IsExpanded = true;
                            ancestors.Add(node);
                            // Stops once as many ancestor entries as wanted items have been
                            // gathered. A node that is an ancestor of several members is added
                            // once per member.
                            if (ancestors.Count == value.Count)
                            {
                                allFound = true;
                                break;
                            }
                        }
                    }
                    if (allFound)
                    {
                        break;
                    }
                }
                if (!ancestors.Any())
                {
                    return;
                }
                int num = 0;
                allFound = false;
                // Pass two looks one level below each ancestor and selects a child that is either
                // the wanted item or one of its ancestors. Deeper members are reached only through
                // such an intermediate child.
                foreach (TreeNode ancestor in ancestors)
                {
                    foreach (TreeNode child in ancestor.Nodes)
                    {
                        foreach (IGlobalItem wanted in value)
                        {
                            if (child.Tag == wanted || IsNodeChildParent(child, wanted as Variable))
                            {
                                CurrentTree.ScrollIntoView(child);
                                child.IsExpanded = true;
                                CurrentTree.SelectedItems.Add(child);
                                num++;
                                if (num == value.Count)
                                {
                                    allFound = true;
                                    break;
                                }
                            }
                        }
                        if (allFound)
                        {
                            break;
                        }
                    }
                    if (allFound)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when node's tag is any ancestor of child, walking child.Parent upward;
        /// child's own tag does not count. Example: with C under B under A and node tagged A, B
        /// does not match, and the recursion on B finds A.
        /// </summary>
        private bool IsNodeChildParent(TreeNode node, BaseVariable child)
        {
            if (child.Parent == null)
            {
                return false;
            }
            if (node.Tag == child.Parent)
            {
                return true;
            }
            return IsNodeChildParent(node, child.Parent);
        }

        /// <summary>
        /// Appends without clearing. The Replace branch of DataModel_CollectionChanged clears the
        /// list before calling this. ToList copies the manager's collection before the loop.
        /// </summary>
        protected override void ReloadData()
        {
            foreach (Variable item in base.GlobalDataManager.Variables.ToList())
            {
                _dataViewModel.Add(item);
            }
        }

        /// <summary>
        /// Shared handler for the row's add/delete button. A data context with a null Name adds a
        /// variable; any other variable is deleted after confirmation. A sender without a Variable
        /// context does nothing.
        /// </summary>
        public override void DeleteAddGlobalItem(object sender)
        {
            Variable dataContext = sender.GetDataContext<Variable>();
            if (dataContext == null)
            {
                return;
            }
            if (dataContext.Name == null)
            {
                AddVariable();
            }
            else
            {
                DeleteVariable(dataContext, sender);
            }
        }

        public override bool ValidateName(string nameToCheck, IGlobalItem globalItem, out string error)
        {
            // The item being edited is left out of the comparison set, so keeping its own name
            // passes. Reserved words are allowed as names.
            return GlobalDataManager.ValidateNewName(nameToCheck, base.GlobalDataManager.Variables?.Except(Enumerable.Repeat(globalItem, 1)), base.GlobalDataManager.Project, allow_reserved_word_as_names: true, out error);
        }

        /// <summary>
        /// CreateColumns builds no initial-value column, so there is nothing here to reinitialise.
        /// </summary>
        public override void ReinitializeInitialValueColumn()
        {
        }

        public override void ClearInitialValue(object dataContext)
        {
        }

        public override void ImportGlobalItems(object sender)
        {
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ImportVariablesWizard.CreateImportWizard(base.GlobalDataManager, VariableEditor), useAnimation: true, WindowLocation.CenterCenterParent);
        }

        public override void ExportGlobalItems(object sender)
        {
            // Suggests the first selected variable's name for the export, or no name when nothing
            // is selected.
            string nameToSuggest = null;
            if (SelectedItems != null && SelectedItems.Any())
            {
                nameToSuggest = SelectedItems.First().Name;
            }
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ExportVariablesWizard.CreateExportWizard(base.GlobalDataManager, nameToSuggest), useAnimation: true, WindowLocation.CenterCenterParent);
        }

        /// <summary>
        /// Lists the types offered for a member. For Direct and Table bindings, module struct and
        /// module class types are left out; otherwise every supported type is offered.
        /// </summary>
        public override IList<IDataTypeSelectableItem> GetDataTypeSelectables(IGlobalItemWithTypeAndDimensions member)
        {
            List<IDataTypeSelectableItem> list = new List<IDataTypeSelectableItem>();
            foreach (string supportedType in member.SupportedTypes)
            {
                IDataTypeSelectableItem itemByName = GetItemByName(supportedType);
                if (member is IBindingTarget bindingTarget && bindingTarget.Binding != null && (bindingTarget.Binding.VariableBindingType == BindingType.Direct || bindingTarget.Binding.VariableBindingType == BindingType.Table))
                {
                    if (itemByName.Group != TypeGroup.ModuleStruct && itemByName.Group != TypeGroup.ModuleClass)
                    {
                        list.Add(itemByName);
                    }
                }
                else
                {
                    list.Add(itemByName);
                }
            }
            return list;
        }

        /// <summary>
        /// Tree data source. Null asks for the root rows, which come from the filtered view
        /// including the placeholder; a variable returns its members; anything else returns null.
        /// </summary>
        public override IEnumerable GetChildren(object parent)
        {
            if (parent == null)
            {
                return _variablesCVS.View;
            }
            if (parent is BaseVariable baseVariable)
            {
                return baseVariable.Members;
            }
            return null;
        }

        public override bool HasChildren(object parent)
        {
            if (parent == null)
            {
                // The root reports children whenever the view exists, even if it holds only the
                // placeholder row.
                return _variablesCVS.View != null;
            }
            if (parent is BaseVariable baseVariable)
            {
                return baseVariable.HasMembers;
            }
            return false;
        }

        /// <summary>
        /// Rename, insert, cut and copy share one rule: the manager is editable, no nested member
        /// is selected, and exactly one top-level variable other than the placeholder is selected.
        /// </summary>
        public override bool CanRename
        {
            get
            {
                if (!(GlobalDataManager?.IsReadOnly ?? false) && (SelectedMembers == null || !SelectedMembers.Any()) && SelectedItems != null && SelectedItems.Count == 1)
                {
                    return !(SelectedItems.First() is INewItemPlaceHolder);
                }
                return false;
            }
        }

        /// <summary>
        /// Adds one default variable at the end: no insertion target and no supplied list.
        /// </summary>
        public void AddVariable()
        {
            ExecuteAction(new AddVariables_Action(null, null));
        }

        public override bool CanInsert
        {
            get
            {
                if (!(GlobalDataManager?.IsReadOnly ?? false) && (SelectedMembers == null || !SelectedMembers.Any()) && SelectedItems != null && SelectedItems.Count == 1)
                {
                    return !(SelectedItems.First() is INewItemPlaceHolder);
                }
                return false;
            }
        }

        /// <summary>
        /// Inserts one default variable directly after the first selected variable.
        /// </summary>
        public override void Insert()
        {
            if (SelectedItems.FirstOrDefault() is Variable variableToInsertTo)
            {
                ExecuteAction(new AddVariables_Action(variableToInsertTo, null));
            }
        }

        /// <summary>
        /// Asks for confirmation first; if the user cancels, no action is created.
        /// </summary>
        public void DeleteVariable(Variable variableToDelete, object uiSender)
        {
            if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, uiSender, Localizable.StrDelete, Localizable.StrAreYouSureYouWantToDeleteSelectedItems, TaskDialogButton.OKCancel, TaskDialogResult.OK) != TaskDialogResult.OK)
            {
                return;
            }
            ExecuteAction(new RemoveVariables_Action(new List<IGlobalItem> { variableToDelete }));
        }

        public override void RenameGlobalItem(IGlobalItem variable, string oldValue, string newValue)
        {
            ExecuteAction(new RenameVariable_Action(variable, oldValue, newValue));
        }

        public override bool CanCut
        {
            get
            {
                if (!(GlobalDataManager?.IsReadOnly ?? false) && (SelectedMembers == null || !SelectedMembers.Any()) && SelectedItems != null && SelectedItems.Count == 1)
                {
                    return !(SelectedItems.First() is INewItemPlaceHolder);
                }
                return false;
            }
        }

        public override bool CanCopy
        {
            get
            {
                if (!(GlobalDataManager?.IsReadOnly ?? false) && (SelectedMembers == null || !SelectedMembers.Any()) && SelectedItems != null && SelectedItems.Count == 1)
                {
                    return !(SelectedItems.First() is INewItemPlaceHolder);
                }
                return false;
            }
        }

        /// <summary>
        /// True for a clipboard variable under the single-selection rule. Also true whenever the
        /// clipboard holds plain or Unicode text, whatever the selection or read-only state.
        /// </summary>
        public override bool CanPaste
        {
            get
            {
                if (System.Windows.Clipboard.ContainsData("{25868B1F-A13B-4665-87AC-A0946B0EAF7F}") && !(GlobalDataManager?.IsReadOnly ?? false) && (SelectedMembers == null || !SelectedMembers.Any()) && SelectedItems != null && SelectedItems.Count == 1 && !(SelectedItems.First() is INewItemPlaceHolder))
                {
                    return true;
                }
                if (!System.Windows.Clipboard.ContainsText(TextDataFormat.Text))
                {
                    return System.Windows.Clipboard.ContainsText(TextDataFormat.UnicodeText);
                }
                return true;
            }
        }

        public override bool CanAdd => !(GlobalDataManager?.IsReadOnly ?? false);

        public override bool CanDelete
        {
            get
            {
                // Delete accepts any non-empty top-level selection on an editable manager.
                if (!(GlobalDataManager?.IsReadOnly ?? false) && SelectedItems != null)
                {
                    return SelectedItems.Any();
                }
                return false;
            }
        }

        public override void Cut()
        {
            if (SelectedItems.FirstOrDefault() is Variable variableToCut)
            {
                ExecuteAction(new CutVariable_Action(variableToCut));
            }
        }

        /// <summary>
        /// Copy only writes to the clipboard and records no undo action, since the variables are
        /// unchanged.
        /// </summary>
        public override void Copy()
        {
            if (SelectedItems.FirstOrDefault() is Variable baseGlobalData)
            {
                baseVariable_t data = baseGlobalData.ToGlobalData();
                ClipboardHelper.SafeSetData("{25868B1F-A13B-4665-87AC-A0946B0EAF7F}", data);
            }
        }

        public override void Paste()
        {
            if (SelectedItems.FirstOrDefault() is Variable variableToPasteTo)
            {
                ExecuteAction(new PasteVariable_Action(variableToPasteTo));
            }
        }

        /// <summary>
        /// Variables are not moved by dragging, so a drop on the list does nothing.
        /// </summary>
        public override void OnPreviewDrop(DragEventArgs e)
        {
        }

        /// <summary>
        /// Opens the insert popup at the mouse, prefilled with a unique generated name and the BOOL
        /// type. The variables chosen in it arrive through OnRangeSelected, and any exception shows
        /// a warning.
        /// </summary>
        public override void Add(object sender)
        {
            try
            {
                string variableName = GlobalDataManager.GenerateUniqueName("NewVar", GlobalDataManager.Variables, GlobalDataManager.Project);
                string variableType = "BOOL";
                IEnumerable<string> datatypes = GlobalDataManager.Project.GlobalData.GetTypeCompletionList().GetTypes(null);
                Popup popup = new InsertGlobalVariablePopup(OnRangeSelected, "", variableName, datatypes, variableType, "255", GlobalDataManager, -1);
                popup.Placement = PlacementMode.Mouse;
                popup.PlacementTarget = sender as Button;
                popup.IsOpen = true;
            }
            catch (Exception ex)
            {
                MPErrorReport.DisplayWarning(this, Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Appends the supplied variables as one undoable add.
        /// </summary>
        private void OnRangeSelected(List<variable_t> newVariables, object parameter)
        {
            ExecuteAction(new AddVariables_Action(null, newVariables));
        }

        public override void Delete(object sender)
        {
            // After confirmation, deletes all selected top-level variables as one undoable step.
            if (SelectedItems != null && SelectedItems.Any() && MPMessageBox.Show(MPMessageBox.Outlook.Warning, sender, Localizable.StrDelete, Localizable.StrAreYouSureYouWantToDeleteSelectedItems, TaskDialogButton.OKCancel, TaskDialogResult.OK) == TaskDialogResult.OK)
            {
                ExecuteAction(new RemoveVariables_Action(SelectedItems));
            }
        }

        public override void ChangeType(IGlobalItemWithTypeAndDimensions dataMember, string newValue, string newSize)
        {
            ExecuteAction(new ChangeType_Action(dataMember, newValue, newSize));
        }

        public override void ChangeAttribute(IGlobalItemWithTypeAndDimensionsAndAttribute variable)
        {
            ExecuteAction(new ChangeAttribute_Action(variable));
        }

        public void ChangeInitialValue(Variable globalVar, string oldValue, string newValue)
        {
            ExecuteAction(new ChangeInitialValue_Action(globalVar, oldValue, newValue));
        }

        public override void ChangeComment(IGlobalItem variable, string oldValue, string newValue)
        {
            ExecuteAction(new ChangeVariableComment_Action(variable, oldValue, newValue));
        }

        public override void ChangeDimensions(IGlobalItemWithTypeAndDimensions variable, string newValue)
        {
            ExecuteAction(new ChangeDimensions_Action(variable, newValue));
        }

        /// <summary>
        /// Groups the binding change with the persistent and API access changes it implies, so one
        /// undo reverts them all. The target already holds the new binding when this runs.
        /// </summary>
        public override void ChangeBinding(IBindingTarget target, VariableBinding oldBinding)
        {
            BaseAction_Group baseAction_Group = new BaseAction_Group();
            baseAction_Group.PushAction(new ChangeBinding_Action(target, oldBinding));
            bool isRetain = target.IsRetain;
            apiaccess_t aPIAccess = target.APIAccess;
            // The persistent flag follows the binding: PersistentData and Retain bindings set it,
            // and any other binding or none clears it. A retain action is queued only when this
            // actually flips the flag.
            if (target?.Binding != null && (target.Binding.VariableBindingType == BindingType.PersistentData || target.Binding.VariableBindingType == BindingType.Retain))
            {
                target.IsRetain = true;
            }
            else
            {
                target.IsRetain = false;
            }
            if (isRetain != target.IsRetain)
            {
                baseAction_Group.PushAction(new ChangeIsRetain_Action(target as Variable, isRetain, target.IsRetain));
            }
            // Without a binding, or with binding type None, API access is reset to na, and that
            // change is queued too, even if it was already na.
            if (target?.Binding == null || target.Binding.VariableBindingType == BindingType.None)
            {
                target.APIAccess = apiaccess_t.na;
                baseAction_Group.PushAction(new ChangeUnifiedAPIAccess_Action(target as Variable, aPIAccess, target.APIAccess));
            }
            ExecuteAction(baseAction_Group);
        }

        /// <summary>
        /// Sets the flag from the check box, then asks SetBindingToAuto for a matching binding. An
        /// empty second element means success: the retain change and the binding change go out as
        /// one group, with the first element passed to ChangeBinding_Action as the binding that
        /// undo restores. Otherwise the flag is reset to false and no action is recorded.
        /// </summary>
        public override void ChangeIsRetain(object sender)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is Variable variable)
            {
                bool isRetain = variable.IsRetain;
                // An indeterminate check box counts as unchecked.
                variable.IsRetain = checkBox.IsChecked.GetValueOrDefault();
                (VariableBinding, string) retain = GlobalData_ResourceDictionary.SetBindingToAuto(variable, GlobalDataManager?.Project);
                if (string.IsNullOrEmpty(retain.Item2))
                {
                    BaseAction_Group baseAction_Group = new BaseAction_Group();
                    baseAction_Group.PushAction(new ChangeIsRetain_Action(variable, isRetain, variable.IsRetain));
                    baseAction_Group.PushAction(new ChangeBinding_Action(variable, retain.Item1));
                    ExecuteAction(baseAction_Group);
                }
                else
                {
                    variable.IsRetain = false;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern for API access. The value is set first and then
        /// SetBindingToAuto runs. On success, the access change is recorded, plus a binding change
        /// when the binding is missing, None or Coordinated. On failure, access falls back to na.
        /// </summary>
        public override void ChangeUnifiedAPIAccess(IBindingTarget variable, apiaccess_t selectedValue)
        {
            if (variable != null)
            {
                apiaccess_t aPIAccess = variable.APIAccess;
                variable.APIAccess = selectedValue;
                (VariableBinding, string) value = GlobalData_ResourceDictionary.SetBindingToAuto(variable, GlobalDataManager?.Project);
                if (string.IsNullOrEmpty(value.Item2))
                {
                    BaseAction_Group baseAction_Group = new BaseAction_Group();
                    baseAction_Group.PushAction(new ChangeUnifiedAPIAccess_Action(variable, aPIAccess, variable.APIAccess));
                    if (variable.Binding == null || variable.Binding.VariableBindingType == BindingType.None || variable.Binding.VariableBindingType == BindingType.Coordinated)
                    {
                        baseAction_Group.PushAction(new ChangeBinding_Action(variable, value.Item1));
                    }
                    ExecuteAction(baseAction_Group);
                }
                else
                {
                    variable.APIAccess = apiaccess_t.na;
                }
            }
        }

        public override bool CanPasteMember => false;

        /// <summary>
        /// Starts an in-place rename of the first selected variable. It finds the variable's
        /// top-level node, gets the row container and begins editing its cell content control;
        /// without that control it calls PushObjectForRename instead.
        /// </summary>
        internal override void ExecuteRename()
        {
            IGlobalItem selectedItem = SelectedItems.FirstOrDefault();
            if (selectedItem == null)
            {
                return;
            }
            DependencyObject dependencyObject = null;
            object obj = null;
            foreach (TreeNode node in _tree.Nodes)
            {
                if (node.Tag == selectedItem)
                {
                    // ContainerFromItem returns null for a row that has no generated container,
                    // and in that case nothing happens.
                    dependencyObject = _tree.ItemContainerGenerator.ContainerFromItem(node);
                    obj = node.Tag;
                    break;
                }
            }
            if (obj != null && dependencyObject != null)
            {
                CellContentControl cellContentControl = dependencyObject.FindVisualChildByType<CellContentControl>();
                if (cellContentControl != null)
                {
                    cellContentControl.BeginEdit(string.Empty);
                }
                else
                {
                    PushObjectForRename(obj);
                }
            }
        }

        /// <summary>
        /// Creates variables for the first run of AddVariables_Action. A null list creates one BOOL
        /// variable with a unique name based on NewVar; otherwise each entry is created at index +
        /// i, or at -1 for each entry when index is -1. Cancellation throws
        /// OperationCanceledException.
        /// </summary>
        protected List<Variable> DoAddVariables(List<variable_t> variablesToAdd, int index, ICommunicationsContext operationContext)
        {
            List<Variable> list = new List<Variable>();
            IList<IGlobalItem> newItems = new List<IGlobalItem>();
            if (variablesToAdd == null)
            {
                string type = "BOOL";
                string name = GlobalDataManager.GenerateUniqueName("NewVar", GlobalDataManager.Variables, GlobalDataManager.Project);
                variable_t xmlData = new variable_t
                {
                    name = name,
                    type = type
                };
                CancelableOperation.Progress.LogMessage(string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrCreatingVariable_0_, name));
                CancelableOperation.UpdateUI();
                // In the single-variable path, cancellation is checked once, after the progress
                // message and before the editor call.
                if (operationContext.Cancel)
                {
                    throw new OperationCanceledException();
                }
                Variable variable = _variableEditor.CreateVariable(xmlData, index);
                list.Add(variable);
                newItems.Add(variable);
            }
            else
            {
                IProgressIndicator progress = CancelableOperation.Progress;
                double num = 0.0;
                if (variablesToAdd.Any())
                {
                    string message = (variablesToAdd.Count > 1) ? string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrCreatingVariables_0_1_, variablesToAdd.First().name, variablesToAdd.Last().name) : string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.StrCreatingVariable_0_, variablesToAdd.First().name);
                    CancelableOperation.Progress.LogMessage(message);
                    CancelableOperation.UpdateUI();
                }
                using (new SimpleProgressHelper(progress, variablesToAdd.Any(), false))
                {
                    for (int i = 0; i < variablesToAdd.Count; i++)
                    {
                        if (operationContext.Cancel)
                        {
                            throw new OperationCanceledException();
                        }
                        progress.Percentage = num / variablesToAdd.Count * 100.0;
                        if (num % 16.0 == 0.0)
                        {
                            CancelableOperation.UpdateUI();
                        }
                        // Example: index 5 and three entries give positions 5, 6 and 7.
                        Variable variable = _variableEditor.CreateVariable(variablesToAdd[i], (index == -1) ? index : (index + i));
                        list.Add(variable);
                        newItems.Add(variable);
                        num += 1.0;
                    }
                    CancelableOperation.Progress.ClearLog();
                }
            }
            // Selects everything that was created.
            SelectedItems = newItems;
            if (_isFirstExecute)
            {
                // The rename command is queued on the dispatcher, so it runs after the current
                // call has returned. Only the first addition in this model's lifetime triggers it.
                _control.Dispatcher.BeginInvoke((Action)delegate
                {
                    GlobalItemDataGridTree.Cmd_Rename.Execute(null, _control);
                });
                _isFirstExecute = false;
            }
            return list;
        }

        /// <summary>
        /// Keeps _dataViewModel in step with the manager's variables. Added items are inserted at
        /// the manager's position when it lies inside the current list and appended otherwise, and
        /// removed items are matched by name. Reset clears without reloading, Replace clears and
        /// reloads, and other actions change nothing.
        /// </summary>
        private void DataModel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object newItem in e.NewItems)
                {
                    if (newItem is Variable variable)
                    {
                        int variablePosition = GlobalDataManager.GetVariablePosition(variable);
                        // Example: with 4 rows shown, position 2 inserts at index 2, while
                        // position 4 or -1 appends.
                        if (0 <= variablePosition && variablePosition < _dataViewModel.Count())
                        {
                            _dataViewModel.Insert(variablePosition, variable);
                        }
                        else
                        {
                            _dataViewModel.Add(variable);
                        }
                    }
                }
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object oldItem in e.OldItems)
                {
                    // Because matching is by Name, the row goes away even when it holds a
                    // different object instance than the removed one.
                    if (oldItem is Variable variable2 && _dataViewModel.FirstOrDefault((BaseVariable dt) => dt.Name == variable2.Name) is BaseVariable item)
                    {
                        _dataViewModel.Remove(item);
                    }
                }
            }
            else
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    _dataViewModel.Clear();
                    return;
                }
                if (e.Action == NotifyCollectionChangedAction.Replace)
                {
                    _dataViewModel.Clear();
                    ReloadData();
                }
            }
        }

        /// <summary>
        /// Stores the upper-cased quick-find text for VisibilityFilter and assigns the filter again
        /// on the container. Any exception is swallowed.
        /// </summary>
        internal override void UpdateVisibilityFilter(string quickFindTextUpperCase)
        {
            try
            {
                _quickFindTextUpperCase = quickFindTextUpperCase;
                _variablesMyCC.MyFilter = new Predicate<object>(VisibilityFilter);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recreates a variable from XML at the given position after replacing its name with a
        /// unique one derived from it. The new name is written back into the passed snapshot, which
        /// is how the undo and redo paths later find the variable by name.
        /// </summary>
        private Variable AddVariableFromXml(variable_t variableXml, int position)
        {
            string name = GlobalDataManager.GenerateUniqueName(variableXml.name, GlobalDataManager.Variables, GlobalDataManager.Project);
            variableXml.name = name;
            return _variableEditor.CreateVariable(variableXml, position);
        }

        /// <summary>
        /// Builds ten columns in display order: name, type, binding, persistent, dimensions,
        /// attribute, comment, visibility scope, API access and error. Each selector is fetched
        /// from the control's resources with as, so a missing key leaves that column without a
        /// selector. The column fields are overwritten on every call.
        /// </summary>
        private IEnumerable<DataGridTemplateColumn> CreateColumns()
        {
            return new DataGridTemplateColumn[10]
            {
                __columnName = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrName,
                    CellTemplateSelector = _control.Resources["GlobalEditorVariableNameCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnType = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrType,
                    CellTemplateSelector = _control.Resources["GlobalEditorVariableTypeCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnBinding = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrBinding,
                    CellTemplateSelector = _control.Resources["GlobalEditorVariableBindingCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnIsRetain = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrPersistent,
                    CellTemplateSelector = _control.Resources["VariableEditorRetainCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnArrayDimension = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrDimensions,
                    CellTemplateSelector = _control.Resources["GlobalEditorVariableArrayDimensionCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnAttribute = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrAttribute,
                    CellTemplateSelector = _control.Resources["GlobalEditorVariableAttrCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnComment = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrComment,
                    CellTemplateSelector = _control.Resources["GlobalEditorVariableCommentCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnVisibilityScope = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrVisibilityScope,
                    CellTemplate = (_control.Resources["dtMemberVisibilityScope"] as DataTemplate),
                    CellStyle = (_control.Resources["sMemberVisibilityScope"] as Style)
                },
                __columnAPIAccess = new DataGridTemplateColumn
                {
                    Header = Jalvador.MotionPerfect.LocalResources.StringTable.StrAPIAccess,
                    CellTemplateSelector = _control.Resources["VariableEditorUnifiedAPIAccessCellTemplateSelector"] as VariableEditorCellTemplateSelector
                },
                __columnError = new DataGridTemplateColumn
                {
                    Header = Localizable.StrError,
                    CellTemplateSelector = _control.Resources["GlobalEditorVariableErrorCellTemplateSelector"] as VariableEditorCellTemplateSelector
                }
            };
        }

        public override bool IsMenuItemsForValuePresentersEnabled => false;

        /// <summary>
        /// Unsubscribes from the manager first, then disposes the editor and sets it to null before
        /// the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (base.GlobalDataManager != null && base.GlobalDataManager.Variables != null)
            {
                (base.GlobalDataManager.Variables as INotifyCollectionChanged).CollectionChanged -= DataModel_CollectionChanged;
            }
            if (_variableEditor != null)
            {
                _variableEditor.Dispose();
                _variableEditor = null;
            }
            base.Dispose();
        }
    }
}
