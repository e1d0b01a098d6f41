/*
 * Asks how to resolve a clash when an imported type's name already exists, showing four choices
 * inside a task dialog owned by the main window. Each button stores its choice in SelectedAction
 * and closes the dialog window, and ShowDialog returns that choice only when the window's
 * DialogResult is true.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
  public partial class ImportedTypeExistsAction : UserControl
  {
    public enum Action
    {
      Overwrite,
      Skip,
      Rename,
      Cancel,
    }

    private readonly TaskDialogWindow _parentWindow;
    public Action SelectedAction { get; private set; }

    /// <summary>
    /// Private, so instances come only from ShowDialog, which supplies the window the buttons
    /// close.
    /// </summary>
    private ImportedTypeExistsAction(TaskDialogWindow parentWindow)
    {
      DataContext = this;
      InitializeComponent();
      _parentWindow = parentWindow;
      __buttonRename.Click += (sender, e) =>
      {
        SelectedAction = Action.Rename;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };
      __buttonOverwrite.Click += (sender, e) =>
      {
        SelectedAction = Action.Overwrite;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };
      __buttonSkip.Click += (sender, e) =>
      {
        SelectedAction = Action.Skip;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };
      // Cancel sets DialogResult to false, which ShowDialog also maps to Cancel.
      __buttonCancel.Click += (sender, e) =>
      {
        SelectedAction = Action.Cancel;
        _parentWindow.DialogResult = false;
        _parentWindow.Close();
      };
    }

    public static Action ShowDialog(string typeName)
    {
      TaskDialog dialog = new TaskDialog
      {
        Header = string.Format(Localizable.StrTypeWithName_0_Exists, typeName)
      };
      dialog.TaskDialogWindow.Title = Localizable.StrResolveNameClash;
      dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
      dialog.TaskDialogWindow.ShowInTaskbar = false;
      MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Error);
      dialog.TaskDialogWindow.Owner = dialog.ParentWindow = MPSingletons.MainWindow.Window;
      dialog.TaskDialogButton = TaskDialogButton.Close;
      ImportedTypeExistsAction content = new ImportedTypeExistsAction(dialog.TaskDialogWindow);
      dialog.Content = content;
      dialog.Show();
      // Any DialogResult other than true, including closing the window without a button, becomes
      // Cancel.
      return dialog.TaskDialogWindow.DialogResult == true ? content.SelectedAction : Action.Cancel;
    }
  }
}
