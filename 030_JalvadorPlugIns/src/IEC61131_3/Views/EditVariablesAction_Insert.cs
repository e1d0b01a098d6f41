/*
 * Records a batch of variables as serialized text, each with its inline binding text, owning
 * project, group name and display name, so they can be inserted into their groups and later
 * removed again. Do either just re-selects the recorded variables by name, on the first call only
 * when postAction was set, or inserts every serialized variable after the editor's first selected
 * variable, re-applies its binding and selects the results. Undo finds each variable by group and
 * recorded name and removes it from the project. Do writes the name each inserted variable
 * actually got back into the record, which is what Undo and later selection look up. Both steps
 * run through CancelableOperation.ExecuteInUIContext with progress reporting, and a cancel request
 * throws OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
  public class EditVariablesAction_Insert : EditVariableAction
  {
    /// <summary>
    /// Snapshot of one variable: the serialized form and binding text are used to recreate it,
    /// while project, group name and display name are used to find it again by lookup.
    /// </summary>
    public class EditVariable
    {
      public string SerializedVar { get; set; }
      public string GroupName { get; set; }
      public IECContainer Project { get; set; }
      public string VariableName { get; set; }
      public string SerializedBinding { get; set; }
      public EditVariable(IECObjectVariable variable)
      {
        SerializedVar = variable.ToString();
        GroupName = variable.Group.DisplayName;
        Project = variable.Container;
        VariableName = variable.DisplayName;
        // An unbound variable gets an empty string, which Do reads as "no binding to restore".
        SerializedBinding = variable.Binding != null ? variable.Binding.Factory.InlineText(variable.Binding, variable.VariableType) : string.Empty;
      }

      public EditVariable(string serializedVar, string serializedBinding, IECObjectGroup group, string variableName)
      {
        SerializedVar = serializedVar;
        SerializedBinding = serializedBinding;
        GroupName = group.DisplayName;
        Project = group.Container;
        VariableName = variableName;
      }
    }

    /// <summary>
    /// A null list leaves _variables empty, so Do changes nothing and returns false.
    /// </summary>
    public EditVariablesAction_Insert(IList<EditVariable> variablesToInsert, bool postAction)
    {
      if (variablesToInsert != null)
      {
        _variables.Clear();
        _variables.AddRange(variablesToInsert);
      }
      _postAction = postAction;
    }

    public override bool Do(VariablesEditorContent contentEditor)
    {
      bool result = false;
      if (_variables != null && _variables.Any())
      {
        IList<IECObjectVariable> selectedVars = new List<IECObjectVariable>();
        // The flag is cleared on this first pass, so only the first Do just looks up the recorded
        // variables, and every later Do, such as a redo after Undo, inserts them again.
        if (_postAction)
        {
          _postAction = false;
          foreach (EditVariable info in _variables)
          {
            selectedVars.Add(info.Project.FindVariable(info.GroupName, info.VariableName));
          }
          result = true;
        }
        if (!result)
        {
          selectedVars.Clear();

          // insert new variables
          IECObjectVariable selVar = null;
          if (contentEditor.SelectedVariables != null && contentEditor.SelectedVariables.Any())
          {
            selVar = contentEditor.SelectedVariables.FirstOrDefault();
          }
          // New variables go right after the first selected variable: if it sits at IndexInGroup
          // 3, the first insert uses 4 and the next uses 5, because order is incremented after
          // each success. With no selection, -1 is passed for every insert.
          int order = selVar != null ? selVar.IndexInGroup + 1 : -1;
          CancelableOperation.ExecuteInUIContext((operationContext) =>
          {
            IProgressIndicator progress = CancelableOperation.Progress;
            double variableNo = 0;
            using (new SimpleProgressHelper(progress, _variables.Any(), false))
            {
              string progressMsg = _variables.Count > 1 ? string.Format(Localizable.StrCreatingVariables_0_1_, _variables.First().VariableName, _variables.Last().VariableName) : string.Format(Localizable.StrCreatingVariable_0_, _variables.First().VariableName);
              CancelableOperation.Progress.LogMessage(progressMsg);
              CancelableOperation.UpdateUI();
              foreach (var info in _variables)
              {
                if (operationContext.Cancel)
                {
                  throw new OperationCanceledException();
                }

                // With 4 variables the percentage steps through 0, 25, 50 and 75, and the UI is
                // refreshed on variables 0, 16, 32 and so on.
                progress.Percentage = (variableNo / _variables.Count) * 100;
                if ((variableNo % 16) == 0)
                {
                  CancelableOperation.UpdateUI();
                }

                IECObjectGroup group = info.Project.FindGroup(info.GroupName);
                if (group != null)
                {
                  IECObjectVariable newVar = group.InsertFromSerialized(info.SerializedVar, order);
                  if (newVar != null)
                  {
                    order++;
                    // The name the inserted variable actually has is stored, because Undo and the
                    // post-action lookup find variables by this name.
                    info.VariableName = newVar.DisplayName;

                    if (!string.IsNullOrEmpty(info.SerializedBinding))
                    {
                      // '%' is put in front of the stored binding text before the factory is
                      // looked up and the text is parsed. If no factory is found or parsing
                      // returns null, the variable is kept without a binding.
                      VariableBindingFactory factory = VariableBindingFactory.GetFactoryForInline(string.Format("%{0}", info.SerializedBinding), IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(info.Project.Controller, newVar), newVar.IsAutoBinding);
                      if (factory != null)
                      {
                        VariableBinding bind = factory.ParseBinding(string.Format("%{0}", info.SerializedBinding), info.Project.Project.GlobalData);
                        if (bind != null)
                        {
                          bind.ApplyTo(newVar);
                        }
                      }
                    }

                    selectedVars.Add(newVar);
                    // Do reports success once at least one variable was inserted. Records whose
                    // group is missing, or whose insert returns null, are skipped.
                    result = true;
                  }
                }

                ++variableNo;
              }

              CancelableOperation.Progress.ClearLog();
            }
          }, 1000);
        }

        // The editor selection is replaced by the variables found or inserted. The list is empty
        // when nothing was inserted.
        contentEditor.SelectedVariables = selectedVars;
      }

      return result;
    }

    /// <summary>
    /// Removes the recorded variables in list order, using the names Do stored, and skips any that
    /// can no longer be found. It returns true if at least one was removed, then asks the editor to
    /// focus its tree.
    /// </summary>
    public override bool Undo(VariablesEditorContent editorContent)
    {
      bool result = false;
      CancelableOperation.ExecuteInUIContext((operationContext) =>
      {
        IProgressIndicator progress = CancelableOperation.Progress;
        double variableNo = 0;
        using (new SimpleProgressHelper(progress, _variables.Any(), false))
        {
          if (_variables.Any())
          {
            string progressMsg = _variables.Count > 1 ? string.Format(Localizable.StrDeletingVariables_0_1_, _variables.First().VariableName, _variables.Last().VariableName) : string.Format(Localizable.StrDeletingVariable_0_, _variables.First().VariableName);
            CancelableOperation.Progress.LogMessage(progressMsg);
            CancelableOperation.UpdateUI();
          }

          foreach (var info in _variables)
          {
            if (operationContext.Cancel)
            {
              throw new OperationCanceledException();
            }

            progress.Percentage = (variableNo / _variables.Count) * 100;
            if ((variableNo % 16) == 0)
            {
              CancelableOperation.UpdateUI();
            }

            IECObjectVariable variable = info.Project.FindVariable(info.GroupName, info.VariableName);
            if (variable != null)
            {
              variable.RemoveFromProject();
              result = true;
              ++variableNo;
            }
          }

          CancelableOperation.Progress.ClearLog();
        }
      }, 1000);
      editorContent.DefferedFocusTree();

      return result;
    }

    bool _postAction;
    /// <summary>
    /// Shared by Do and Undo. Do rewrites the VariableName entries in place, so the names recorded
    /// here always match what was last inserted.
    /// </summary>
    protected readonly IList<EditVariable> _variables = new List<EditVariable>();
  }
}
