/*
 * Shows a question dialog when a data type that other variables and data types depend on is being
 * deleted, and returns which of four actions the user picked. ShowDialog builds the task dialog,
 * owned by the main window, puts a new instance of this control in it as content, shows it, and
 * reads the result once Show returns. Each button handler records its choice in SelectedAction,
 * sets the window's DialogResult and closes it.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
   /// <summary>
   /// Interaction logic for DeleteTypeExistsAction.xaml
   /// </summary>
   public partial class DeleteTypeExistsAction : UserControl
   {
      /// <summary>
      /// Current action
      /// </summary>
      public Action SelectedAction { get; private set; }

      /// <summary>
      /// Parent wiwndow
      /// </summary>
      private readonly TaskDialogWindow _parentWindow;
      /// <summary>
      /// Delete types action item
      /// </summary>
      public enum Action
      {
         /// <summary>
         /// DeleteDependsOn, ChangeType and NoChange close the window with DialogResult true;
         /// Cancel closes it with false.
         /// </summary>
         DeleteDependsOn,
         ChangeType,
         NoChange,
         Cancel
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="parentWindow">Parent window</param>
      public DeleteTypeExistsAction(TaskDialogWindow parentWindow)
      {
         // The window is stored first because every button handler attached below closes it.
         _parentWindow = parentWindow;
         this.InitializeComponent();

         // SelectedAction is set before DialogResult and Close, so the choice is already recorded
         // when ShowDialog reads it.
         this.__buttonDeleteDependsOn.Click += (a, b) =>
         {
            this.SelectedAction = Action.DeleteDependsOn;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
         };

         this.__buttonChangeTypes.Click += (a, b) =>
         {
            this.SelectedAction = Action.ChangeType;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
         };

         this.__buttonNoChange.Click += (a, b) =>
         {
            this.SelectedAction = Action.NoChange;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
         };

         this.__buttonCancel.Click += (a, b) =>
         {
            this.SelectedAction = Action.Cancel;
            _parentWindow.DialogResult = false;
            _parentWindow.Close();
         };
      }

      /// <summary>
      /// Shows a dialog
      /// </summary>
      /// <param name="typeName">Name of deleted type</param>
      /// <returns>Selected action</returns>
      public static Action ShowDialog(string typeName)
      {
         TaskDialog dialog = new TaskDialog();
         dialog.TaskDialogWindow.Title = StringTable.StrDeleteType;
         dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
         dialog.TaskDialogWindow.ShowInTaskbar = false;
         dialog.Header = string.Format(StringTable.StrThereAreVariablesAndDataTypesThatDependOnDataType_0_, typeName);
         MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Question);
         // The chained assignment gives both the dialog's ParentWindow and its window's Owner the
         // main window.
         dialog.TaskDialogWindow.Owner = dialog.ParentWindow = MPSingletons.MainWindow.Window;
         dialog.TaskDialogButton = TaskDialogButton.Cancel;

         DeleteTypeExistsAction control = new DeleteTypeExistsAction(dialog.TaskDialogWindow);
         dialog.Content = control;
         dialog.Show();

         // The window's close button can end the dialog without any handler running.
         // SelectedAction then keeps its default, DeleteDependsOn (value 0), so without this
         // DialogResult check an unanswered dialog would read as a request to delete.
         return (dialog.TaskDialogWindow.DialogResult == true) ? control.SelectedAction : Action.Cancel;
      }
   }
}
