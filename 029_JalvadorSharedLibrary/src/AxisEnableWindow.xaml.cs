/*
 * A dialog for choosing which axes of a controller are in use, and for editing their names. The
 * constructor seeds the grid control with one row per axis, and each row's Used flag comes from
 * the indices passed in. OK pushes the grid's edits back through the grid control and closes the
 * dialog with a true result. The callers then read AxesInUse. The command handlers send copy, cut,
 * paste, CSV import and CSV export of axis names to that same grid control.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for AxisEnableWindow.xaml
  /// </summary>
  public partial class AxisEnableWindow : Jalvador.Themes.TWindow, IHelp
  {
    /// <summary>
    /// The localized resource text becomes each command's label. This window is the owner type.
    /// </summary>
    public static readonly RoutedUICommand Cmd_ImportAxesNames = new RoutedUICommand(Localizable.StrImportAxesNames, "Cmd_ImportAxesNames", typeof(AxisEnableWindow));
    public static readonly RoutedUICommand Cmd_ExportAxesNames = new RoutedUICommand(Localizable.StrExportAxesNames, "Cmd_ExportAxesNames", typeof(AxisEnableWindow));

    /// <summary>
    /// The keyword is fixed and does not depend on which axes or rows are selected.
    /// </summary>
    public string HelpKeyword{get{return "MotionPerfect";}}
    public AxisEnableWindow(IController controller, int[] axesInUse)
    {
      InitializeComponent();
      // Each axis is wrapped and marked as used only when its index is in axesInUse, so a null
      // array leaves every axis unused.
      __dgAxisSelectionControl.InitAxes(controller,
                                        a => new AxisSelectControl.AxisInt(a) { Used = axesInUse != null && axesInUse.Contains(a.Index) });
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
      // The edits are applied first, because setting DialogResult on a modal WPF window closes it.
      __dgAxisSelectionControl.ApplyChanges();
      DialogResult = true;
    }

    public int[] AxesInUse
    {
      get
      {
        // This reads the grid's current Used flags. For example, rows for axes 0 to 3 with only 1
        // and 3 ticked give [1, 3].
        return (
          from x in __dgAxisSelectionControl.AxesInUseItems
          where x.Used
          select x.Axis.Index
               ).ToArray();
      }
    }

    private void Cmd_CopyAxesNames_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Copy needs at least one selected row. Cut, import and export use the same test.
      e.CanExecute = __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems != null &&
                     __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems.Count > 0;
    }

    private void Cmd_CopyAxesNames_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // The flag tells a copy (false) apart from a cut (true).
      __dgAxisSelectionControl.CopyAxesNamesToClipboard(false);
    }

    private void Cmd_CutAxesNames_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems != null &&
                     __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems.Count > 0;
    }

    private void Cmd_CutAxesNames_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      __dgAxisSelectionControl.CopyAxesNamesToClipboard(true);
    }

    private void Cmd_PasteAxesNames_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Paste also needs axis names to be waiting on the clipboard.
      e.CanExecute = __dgAxisSelectionControl.HasAxesNamesInClipboard && __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems != null &&
                     __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems.Count > 0;
    }

    private void Cmd_PasteAxesNames_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      __dgAxisSelectionControl.PasteAxesNamesFromClipboard();
    }

    private void Cmd_ImportAxesNames_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems != null &&
                     __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems.Count > 0;
    }
    /// <summary>
    /// This is passed to CSVFile.ImportCSV as a callback, and it always answers true.
    /// </summary>
    private bool ImportEmptyAxisNameLine()
    {
      return true;
    }

    private void Cmd_ImportAxesNames_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      var fileDialog = new FileOpenDialog("csv");
      fileDialog.DefaultExt = "csv";
      fileDialog.Filter = Localizable.FilterTextCSVFiles;
      // GetValueOrDefault turns a null result into false, so cancelling or dismissing the dialog
      // leaves the grid untouched.
      if (!fileDialog.ShowDialog(this).GetValueOrDefault())
        return;

      try
      {
        using (var sr = new StreamReader(fileDialog.FileName))
        {
          // The whole file is read into memory and split into rows of column strings.
          var dataLine = CSVFile.ImportCSV(sr.ReadToEnd(), null, ImportEmptyAxisNameLine);

          // An empty file changes nothing.
          if (dataLine.Length > 0)
          {
            int columnIndex = 0;
            // The column prompt appears only when the first row has more than one column.
            // Otherwise column 0 is used.
            if (dataLine[0].Length > 1)
            {
              columnIndex = UI.SelectCSVColumnContent.ShowColumnSelectionDialog(dataLine,
                                                                                Localizable.StrThereAreMoreThanOneColumnsInThisFile,
                                                                                Localizable.StrPleaseSelectColumnWithAxesNames);
              // Exit on cancel
              if (columnIndex == -1)
                return;
            }
            // For example, three rows with the second column chosen give three names taken from
            // index 1, and lineIndex ends at 3.
            int lineIndex = 0;
            var axisNames = new string[dataLine.Length];
            foreach (var columns in dataLine)
              axisNames[lineIndex++] = columns[columnIndex];

            __dgAxisSelectionControl.PasteAxesNames(axisNames, lineIndex, true);
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception from opening, parsing or pasting is reported against the main window
        // rather than this dialog.
        MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrErrorImportingCSVFile, ex);
      }
    }

    private void Cmd_ExportAxesNames_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems != null &&
                     __dgAxisSelectionControl.__dgAxisSelectionContainer.SelectedItems.Count > 0;
    }

    private void Cmd_ExportAxesNames_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      var fileDialog = new FileSaveDialog("csv");
      fileDialog.DefaultExt = "csv";
      fileDialog.Filter = Localizable.FilterTextCSVFiles;
      if (!fileDialog.ShowDialog(this).GetValueOrDefault())
        return;

      try
      {
        // StreamWriter creates or overwrites the chosen file, and disposing it flushes the output.
        using (var sw = new StreamWriter(fileDialog.FileName))
        {
          // Only the names from SelectedAxesNames are written.
          CSVFile.ExportCSV(__dgAxisSelectionControl.SelectedAxesNames,
                            sw);
        }
      }
      catch (Exception ex)
      {
        // Write failures are reported the same way as import failures.
        MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrErrorExportingCSVFile, ex);
      }
    }
  }
}
