/*
 * Deletes a set of variables and whole user types (groups) from a project as one undoable step,
 * keeping enough data to rebuild them. The constructor snapshots every variable and group by
 * value. Do removes the variables first and then the types, serializing each type's members just
 * before it is removed. Undo rebuilds the variables and then the types from those snapshots. Both
 * run as a cancelable UI operation that reports progress, and live objects are always found again
 * by group and name rather than kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class EditVariableAction_Delete : EditVariableAction
    {
        #region Protected Types

        /// <summary>
        /// Holds by value what Undo needs to recreate one variable: its name, group, position in
        /// the group, direction flags, type, initial value, comment, binding clone and other
        /// settings.
        /// </summary>
        protected class EditVariable
        {
            #region Public Properties

            public string VarName { get; private set; }

            public string GroupName { get; private set; }

            public bool IsInput { get; private set; }

            public bool IsOutput { get; private set; }

            public bool IsReadOnly { get; private set; }

            public string Comment { get; private set; }

            public string ArrayDimensions { get; private set; }

            public string Type { get; private set; }

            public string InitialValue { get; private set; }

            public int StringLength { get; private set; }

            public string Attributes { get; private set; }

            public SharedLibrary.Global.VariableBinding Binding { get; private set; }

            public int Index { get; private set; }

            public IECContainer Project { get; private set; }

            public apiaccess_t UnifiedAPIAccess { get; private set; }

            public bool IsRetain { get; private set; }

            public bool IsAutoBinding { get; private set; }

            #endregion Public Properties

            /// <summary>
            /// Every value is read here, before Do can remove the variable.
            /// </summary>
            public EditVariable(IECObjectVariable variable)
            {
                VarName = variable.DisplayName;
                GroupName = variable.Group.DisplayName;
                Project = variable.Container;
                Index = variable.IndexInGroup;
                IsInput = variable.IsInput;
                // IN_OUT variables are stored as outputs, and Undo passes this flag as the output
                // argument of CreateVariable.
                IsOutput = variable.IsOutput || variable.IsINOUT;
                IsReadOnly = variable.IsReadOnly;
                Comment = variable.Comment;
                ArrayDimensions = variable.ArrayMultyDimension;
                Type = variable.VariableType;
                InitialValue = variable.InitialValue;
                StringLength = variable.StringLength;
                // The binding is cloned against the project's global data, and Undo hands this
                // clone to CreateVariable.
                Binding = variable.Binding.Clone(Project.Project.GlobalData);
                Attributes = variable.Attributes;
                UnifiedAPIAccess = variable.APIAccess;
                IsRetain = variable.IsRetain;
                IsAutoBinding = variable.IsAutoBinding;
            }
        }

        /// <summary>
        /// Snapshot of a user type to delete. Vars maps each member's index in the group to its
        /// serialized text; Do fills it, not the constructor.
        /// </summary>
        protected class EditGroup
        {
            #region Public Properties

            public string GroupName { get; set; }

            public IECContainer Project { get; private set; }

            public Dictionary<int, string> Vars { get; private set; }

            public string Comment { get; set; }

            public int Index { get; set; }

            public bool IsStruct { get; set; }

            #endregion Public Properties

            public EditGroup(IECObjectGroup group)
            {
                GroupName = group.DisplayName;
                Project = group.Container;
                Vars = new Dictionary<int, string>();
                Comment = string.Empty;
                // A group with no matching user type gets Index -1 and counts as a union. Do later
                // overwrites Index, Comment and IsStruct from the type it finds.
                IECObjectType type = Project.FindUserType(GroupName);
                if (type != null)
                {
                    Index = type.Index;
                    IsStruct = (type as IECObjectStruct) != null;
                }
                else
                {
                    Index = -1;
                    IsStruct = false;
                }
            }
        }

        #endregion Protected Types

        #region Protected Variables

        /// <summary>
        /// Both lists are filled only in the constructor. A null argument leaves its list empty, so
        /// the null checks in Do and Undo never meet null.
        /// </summary>
        protected readonly IList<EditVariable> _variables = new List<EditVariable>();
        private readonly IList<EditGroup> _groups = new List<EditGroup>();

        #endregion Protected Variables

        public EditVariableAction_Delete
        (   IList<IECObjectVariable> variablesToDelete
        ,   IList<IECObjectGroup> groupsToDelete)
        {
            if (variablesToDelete != null)
            {
                foreach (IECObjectVariable variable in variablesToDelete)
                {
                    _variables.Add(new EditVariable(variable));
                }
            }
            if (groupsToDelete != null)
            {
                foreach (IECObjectGroup group in groupsToDelete)
                {
                    _groups.Add(new EditGroup(group));
                }
            }
        }

        public override bool Do
        (       VariablesEditorContent contentEditor)
        {
            bool hasChanged = false;

            // Cancellation is checked before each item and ends the work by throwing
            // OperationCanceledException.
            CancelableOperation.ExecuteInUIContext((operationContext) =>
                {
                    IProgressIndicator progress = CancelableOperation.Progress;
                    double currentFileIndex = 0;
                    using (new SimpleProgressHelper(progress, (_variables != null && _variables.Any()) || (_groups != null && _groups.Any())))
                    {
                        if (_variables != null)
                        {
                            if (_variables.Any())
                            {
                                // With several variables the message names the first and the last,
                                // so deleting a, b and c logs a and c. A single variable is named
                                // alone.
                                string message = 
                                        (_variables.Count > 1)
                                    ?   string.Format(Localizable.StrDeletingVariables_0_1_, _variables.First().VarName, _variables.Last().VarName)
                                    :   string.Format(Localizable.StrDeletingVariable_0_, _variables.First().VarName);
                                CancelableOperation.Progress.LogMessage(message);
                                CancelableOperation.UpdateUI();
                            }
                            foreach (var variable in _variables)
                            {
                                if (operationContext.Cancel) throw new System.OperationCanceledException();
                                // Variables are looked up by group and name because the snapshots
                                // hold no live references; a variable that is already gone, or
                                // whose type is deleted too (the type's snapshot keeps it), is
                                // skipped.
                                IECObjectVariable toRemove = variable.Project.FindVariable(variable.GroupName, variable.VarName);
                                if (toRemove != null && !_groups.Any(g => g.GroupName == variable.GroupName))
                                {
                                    // Percentage is the number removed so far over the total: with
                                    // 8 variables the third removal shows 2 / 8 * 100 = 25. The UI
                                    // is refreshed only when that count is 0, 16, 32 and so on.
                                    progress.Percentage = currentFileIndex / _variables.Count * 100;
                                    if ((currentFileIndex % 16) == 0)
                                    {
                                        CancelableOperation.UpdateUI();
                                    }
                                    // hasChanged is set only when something is really removed, so
                                    // a Do that finds nothing returns false and does not refocus
                                    // the tree.
                                    toRemove.RemoveFromProject();
                                    currentFileIndex++;
                                    hasChanged = true;
                                }
                            }
                        }
                        if (_groups != null)
                        {
                            if (_groups.Any())
                            {
                                string message =
                                        (_groups.Count > 1)
                                    ?   string.Format(Localizable.StrDeletingTypes_0_1_, _groups.First().GroupName, _groups.Last().GroupName)
                                    :   string.Format(Localizable.StrDeletingType_0_, _groups.First().GroupName);
                                CancelableOperation.Progress.LogMessage(message);
                                CancelableOperation.UpdateUI();
                            }
                            foreach (var group in _groups)
                            {
                                if (operationContext.Cancel) throw new System.OperationCanceledException();
                                progress.Percentage = currentFileIndex / _groups.Count * 100;
                                if ((currentFileIndex % 16) == 0)
                                {
                                    CancelableOperation.UpdateUI();
                                }
                                // Vars is cleared and refilled on every Do, so a redo records the
                                // members as they are at that moment.
                                group.Vars.Clear();
                                IECObjectType type = group.Project.FindUserType(group.GroupName);
                                if (type != null)
                                {
                                    // Index, comment and kind are read from the live type, so Undo
                                    // recreates it with the current values.
                                    group.Index = type.Index;
                                    group.Comment = type.Comment;
                                    group.IsStruct = (type as IECObjectStruct) != null;
                                    // Each member is stored as its ToString text under its
                                    // IndexInGroup, and Undo replays these through
                                    // InsertFromSerialized.
                                    IECObjectGroup tempGroup = group.Project.FindGroup(group.GroupName);
                                    foreach (IECObjectVariable serializeableVar in tempGroup.Variables)
                                    {
                                        group.Vars.Add(serializeableVar.IndexInGroup, serializeableVar.ToString());
                                    }
                                    type.RemoveFromProject();
                                    hasChanged = true;
                                }
                                // Unlike the variable loop, this counter advances for every group,
                                // whether its type is found or not.
                                currentFileIndex++;
                            }
                        }

                        // The log is cleared once both loops have finished.
                        CancelableOperation.Progress.ClearLog();
                    }
                }, 1000);
            if (hasChanged)
            {
                contentEditor.DefferedFocusTree();
            }

            return hasChanged;
        }

        /// <summary>
        /// Rebuilds variables first and then types, in the same order Do removed them. A variable
        /// whose group does not exist is skipped. This covers members of deleted types, which come
        /// back later through the type's serialized Vars.
        /// </summary>
        public override bool Undo(VariablesEditorContent editorContent)
        {
            bool hasChanged = false;
            CancelableOperation.ExecuteInUIContext((operationContext) =>
                {
                    IProgressIndicator progress = CancelableOperation.Progress;
                    double currentFileIndex = 0;
                    using (new SimpleProgressHelper(progress, (_variables != null && _variables.Any()) || (_groups != null && _groups.Any())))
                    {
                        if (_variables != null)
                        {
                            if (_variables.Any())
                            {
                                string message =
                                        (_variables.Count > 1)
                                    ?   string.Format(Localizable.StrCreatingVariables_0_1_, _variables.First().VarName, _variables.Last().VarName)
                                    :   string.Format(Localizable.StrCreatingVariable_0_, _variables.First().VarName);
                                CancelableOperation.Progress.LogMessage(message);
                                CancelableOperation.UpdateUI();
                            }
                            IList<IECObjectVariable> addedVariables = new List<IECObjectVariable>();
                            foreach (EditVariable variable in _variables)
                            {
                                if (operationContext.Cancel) throw new System.OperationCanceledException();
                                IECObjectGroup group = variable.Project.FindGroup(variable.GroupName);
                                if (group != null)
                                {
                                    progress.Percentage = currentFileIndex / _variables.Count * 100;
                                    if ((currentFileIndex % 16) == 0)
                                    {
                                        CancelableOperation.UpdateUI();
                                    }

                                    // CreateVariable gets the saved type, string length,
                                    // direction, name, index, binding, API access and retain flag,
                                    // and the remaining arguments are fixed literals. Array
                                    // dimensions, initial value, comment and read-only flag are
                                    // then set on the result.
                                    IECObjectVariable var = group.CreateVariable(variable.Type, variable.StringLength, variable.IsInput, variable.IsOutput, variable.VarName, variable.Index, variable.Binding, "", false, "", "", false, variable.UnifiedAPIAccess, variable.IsRetain);
                                    if (var != null)
                                    {
                                        var.ArrayMultyDimension = variable.ArrayDimensions;
                                        var.InitialValue = variable.InitialValue;
                                        var.Comment = variable.Comment;
                                        var.IsReadOnly = variable.IsReadOnly;
                                        addedVariables.Add(var);
                                        currentFileIndex++;
                                        hasChanged = true;
                                    }
                                }
                            }
                            // The selection is replaced by the recreated variables, or an empty
                            // list if none could be made.
                            editorContent.SelectedVariables = addedVariables;
                        }
                        if (_groups != null)
                        {
                            if (_groups.Any())
                            {
                                string message =
                                        (_groups.Count > 1)
                                    ?   string.Format(Localizable.StrCreatingTypes_0_1_, _groups.First().GroupName, _groups.Last().GroupName)
                                    :   string.Format(Localizable.StrCreatingType_0_, _groups.First().GroupName);
                                CancelableOperation.Progress.LogMessage(message);
                                CancelableOperation.UpdateUI();
                            }
                            IList<IECObjectGroup> addedGroups = new List<IECObjectGroup>();
                            foreach (var group in _groups)
                            {
                                if (operationContext.Cancel) throw new System.OperationCanceledException();
                                progress.Percentage = currentFileIndex / _groups.Count * 100;
                                if ((currentFileIndex % 16) == 0)
                                {
                                    CancelableOperation.UpdateUI();
                                }
                                IECObjectComplexType type;
                                // IsStruct chooses a structure type, otherwise a union type is
                                // added, at the saved index and with the saved comment.
                                if (!group.IsStruct)
                                {
                                    type = group.Project.AddNewUnionType(group.GroupName, group.Comment, string.Empty, group.Index);
                                }
                                else
                                {
                                    type = group.Project.AddNewStructureType(group.GroupName, group.Comment, string.Empty, group.Index); ;
                                }
                                if (type != null)
                                {
                                    // The type's DisplayName is written back into the snapshot and
                                    // used to find its group, so members are inserted under the
                                    // name the project actually gave it.
                                    group.GroupName = type.DisplayName;
                                    IECObjectGroup tempGroup = group.Project.FindGroup(group.GroupName);
                                    if (tempGroup != null)
                                    {
                                        // Members are reinserted in ascending index order, so
                                        // saved indexes 2, 0, 1 are inserted as 0, 1, 2 and lower
                                        // positions are filled before higher ones.
                                        List<int> vars = group.Vars.Keys.ToList<int>();
                                        vars.Sort();
                                        foreach(int indexValue in vars)
                                        {
                                            tempGroup.InsertFromSerialized(group.Vars[indexValue], indexValue);
                                        }
                                        addedGroups.Add(tempGroup); 
                                    }
                                    hasChanged = true;
                                }
                                currentFileIndex++;
                            }
                            // The selection ends with the recreated groups. hasChanged is set
                            // whenever a type is added, even if its group is not found.
                            editorContent.SelectedGroups = addedGroups;
                        }
                        CancelableOperation.Progress.ClearLog();
                    }
                },1000);
            // Unlike Do, Undo does not refocus the tree.
            return hasChanged;
        }
    }
}
