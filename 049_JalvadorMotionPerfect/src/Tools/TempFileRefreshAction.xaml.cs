using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Pelrorix.Windows.Controls;
using System.Windows.Interop;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Tools
{
  /// <summary>
  /// Interaction logic for TempFileRefreshAction.xaml
  /// </summary>
  public partial class TempFileRefreshAction : UserControl
  {
    /// <summary>
    /// Field storing the users custom choice
    /// </summary>
    private TempFileRefreshOptions _action;
    /// <summary>
    /// Gets the users choice when they were asked about the temporary file still openning
    /// in a windows application
    /// </summary>
    public TempFileRefreshOptions UserChoice
    {
      get { return _action; }
    }

    /// <summary>
    /// Constructor for a new <see cref="TempFileRefreshAction"/>
    /// </summary>
    /// <param name="parent">Task dialog hosting this control.</param>
    /// <param name="fileName">Name of the modified file.</param>
    private TempFileRefreshAction(TaskDialog parent, string fileName)
    {
      DataContext = fileName;
      InitializeComponent();

      // Refresh and Ignore reset the stored option to AlwaysAsk. Only the "always" buttons store a
      // lasting choice. Setting DialogResult closes the dialog window.
      __btnRefresh.Click += (o, e) =>
      {
        _action = TempFileRefreshOptions.AlwaysAsk;
        parent.TaskDialogWindow.DialogResult = true;
      };

      __btnAlwaysRefresh.Click += (o, e) =>
      {
        _action = TempFileRefreshOptions.AlwaysReload;
        parent.TaskDialogWindow.DialogResult = true;
      };

      __btnIgnore.Click += (o, e) =>
      {
        _action = TempFileRefreshOptions.AlwaysAsk;
        parent.TaskDialogWindow.DialogResult = false;
      };

      // "Always ignore" maps to NeverAsk, which Prompt answers with false without showing the
      // dialog again.
      __btnAlwaysIgnore.Click += (o, e) =>
      {
        _action = TempFileRefreshOptions.NeverAsk;
        parent.TaskDialogWindow.DialogResult = false;
      };
    }

    /// <summary>
    /// Checks what the auto option is set to and presents an option to reload the file in another application
    /// </summary>
    /// <param name="parent"><see cref="Window"/> being used as the owner.</param>
    /// <param name="file">special path to file in tempstore</param>
    /// <returns>Boolean result of refreshing the file.</returns>
    public static bool Prompt(Window parent, string file)
    {
      // A stored choice skips the dialog: NeverAsk returns false and AlwaysReload returns true.
      // Any other value falls through to asking.
      TempFileRefreshOptions option = Settings.Default.TempFileReloadOption;
      switch (option)
      {
        case TempFileRefreshOptions.NeverAsk:
          return false;
        case TempFileRefreshOptions.AlwaysReload:
          return true;
        case TempFileRefreshOptions.AlwaysAsk:
        default:
          TaskDialog dlg = new TaskDialog();
          MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Question);
          dlg.Header = StringTable.StrFileModified;
          dlg.ParentWindowHandle = new WindowInteropHelper(parent).Handle;
          dlg.TaskDialogButton = TaskDialogButton.OK;
          dlg.TaskDialogWindow.Owner = parent;
          TempFileRefreshAction userOption = new TempFileRefreshAction(dlg, file);
          dlg.Content = userOption;
          // UserChoice and DialogResult are read after Show returns, so they reflect the button
          // the user pressed.
          dlg.Show();

          // The setting is only written when the choice differs. Refresh or Ignore therefore
          // leaves AlwaysAsk in place.
          if(userOption.UserChoice != Settings.Default.TempFileReloadOption)
          {
            Settings.Default.TempFileReloadOption = userOption.UserChoice;
          }

          // If the dialog closes without a result, that counts as not reloading.
          return dlg.TaskDialogWindow.DialogResult ?? false;
      }
    }
  }
}
