using static Jalvador.PlugIns.RoboTool.RoboPreset;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.RoboTool
{
  /// <summary>
  /// Window for selecting the parameters to apply to all the robot drives.
  /// </summary>
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated in XAML page.")]
  internal partial class StandardDriveParametersWindow : TWindow
  {
    public static readonly System.Windows.DependencyProperty CancelBtnContentProperty = System.Windows.DependencyProperty.Register("CancelBtnContent", typeof(object), typeof(StandardDriveParametersWindow), new PropertyMetadata(Localizable.StrCancel));

    /// <summary>
    /// Gets the ViewModel associated with this window.
    /// </summary>
    internal Drives_VM Model { get; private set; }

    /// <summary>
    /// Gets the list of CSV parsed drive parameters.
    /// </summary>
    public List<ParameterValueSet> DriveParams { get; private set; }
    /// <summary>
    /// Gets or sets the content of the window's cancel button.
    /// </summary>
    public object CancelBtnContent
    {
      get { return GetValue(CancelBtnContentProperty); }
      set { SetValue(CancelBtnContentProperty, value); }
    }
    private List<DriveParameters> _srcParams;

    /// <summary>
    /// Initializes a new instance of the <see cref="StandardDriveParametersWindow"/> class.
    /// </summary>
    /// <param name="model">The view model.</param>
    /// <param name="driveParams">The drive parameters from the configuration.</param>
    internal StandardDriveParametersWindow(Drives_VM model, List<DriveParameters> driveParams)
    {
        this.Model = model ?? throw new ArgumentNullException(nameof(model));
        this._srcParams = driveParams ?? throw new ArgumentNullException(nameof(driveParams));
        // Rows are built before InitializeComponent because the grid's ItemsSource binds to
        // DriveParams when the XAML loads.
        DriveParams = BuildParameterSet(driveParams, model);
        InitializeComponent();
        if (DriveParams.Count > 0)
        {
            // Remove the DataGrid axis columns beyond the number of axes in the parameters
            int axisCount = DriveParams[0].ValuePerAxis.Length;
            // The grid has a Parameter column, six axis columns and a Description column. With 3
            // axes, 8 - 2 - 3 = 3 columns are removed, each at index 4, which drops Axis 3 to Axis
            // 5.
            int firstUnusedColumn = axisCount + 1;
            int removeCount = __dataGrid.Columns.Count - 2 - axisCount;
            while (removeCount-- > 0)
                __dataGrid.Columns.RemoveAt(firstUnusedColumn);
        }
    }

    /// <summary>
    /// Build a set of DeviceParameters with null entries for each axis for which those parameters do not exist.
    /// </summary>
    /// <param name="targets"></param>
    /// <param name="model"></param>
    /// <returns></returns>
    private static List<ParameterValueSet> BuildParameterSet(IEnumerable<DriveParameters> targets, Drives_VM model)
    {
      // Rows are keyed by parameter name, so each name is one row across all axes.
      Dictionary<string, ParameterValueSet> dictParams = new Dictionary<string, ParameterValueSet>();
      // The axis count is the highest RobotAxisIndex plus one, so axes with no parameters still
      // get a null slot. With no targets it ends at 0.
      int axisCount = -1;
      foreach (DriveParameters driveParam in targets)
      {
        if (axisCount < driveParam.RobotAxisIndex)
          axisCount = driveParam.RobotAxisIndex;
      }
      axisCount++;

      foreach (DriveParameters driveParam in targets)
      {
        // Null when no drive in the model has this axis index. The row still gets the value, but
        // no description.
        var drive = model.Drives.FirstOrDefault(x => x.AxisIndex == driveParam.RobotAxisIndex);

        foreach (DriveParameters.Parameter p in driveParam.Parameters)
        {
          ParameterValueSet valSet;
          if (!dictParams.TryGetValue(p.Name, out valSet))
          {
            valSet = new ParameterValueSet(axisCount, p.Name);
            dictParams[p.Name] = valSet;
          }
          valSet.AddParameter(driveParam.RobotAxisIndex, p);

          var editor = drive?.EditorContext?.Editor;
          if (editor != null)
          {
            var paramInfo = editor.GetParameterInfo(p.Name);
            // A name can come from several axes' editors. AddDescription drops empty names and
            // duplicates, and the grid shows only the first.
            if (paramInfo != null) valSet.AddDescription(paramInfo.DisplayName);
          }
        }
      }

      List<ParameterValueSet> paramList = dictParams.Values.ToList();
      // Ordinal sort gives a fixed, culture-independent row order.
      paramList.Sort((x, y) => string.CompareOrdinal(x.ParameterName, y.ParameterName));
      return paramList;
    }

    /// <summary>
    /// Determines whether the selected command can execute.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
    private void Cmd_Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Check if all parameters are the same as shown in our grid
      bool cmdEnabled = false;
      foreach (var paramValueSet in DriveParams)
      {
        // Null entries are axes without this parameter and never count as changes.
        bool hasChanges = paramValueSet.ValuePerAxis.Any(x => x != null && !x.IsCurrent);

        if (hasChanges)
        {
          // At least one parameter value was not the current value of an axis,
          // so we enable the command
          cmdEnabled = true;
          break;
        }
      }

      // Apply stays disabled when every loaded value already matches its axis.
      e.CanExecute = cmdEnabled;
    }

    /// <summary>
    /// Applies the selected command.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Event handler must have signature matching the delegate")]
    private void Cmd_Apply_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      MPSingletons.MainWindow.RunTryCatchBlock(() =>
      {
        // The source list from the configuration is applied, not the grid rows. The dialog closes
        // only if this does not throw inside RunTryCatchBlock.
        Model.ApplyDriveParameters(_srcParams);
        DialogResult = true;
      });
    }

    /// <summary>
    /// Class that keeps drive parameters linked to an axis index
    /// </summary>
    public class ParameterValueSet
    {
      /// <summary>
      /// Gets the name of the parameter.
      /// </summary>
      /// <value>The name of the parameter.</value>
      public string ParameterName { get; private set; }

      /// <summary>
      /// Gets the drive parameters, 1 per axis. If no parameter exists for an axis, then that entry is null;
      /// </summary>
      public DriveParameters.Parameter[] ValuePerAxis { get; private set; }
      /// <summary>
      /// Gets the collection of descriptions used for the parameter.
      /// </summary>
      /// <value>The description.</value>
      public List<string> Description { get; private set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="ParameterValueSet"/> class.
      /// </summary>
      /// <param name="axisCount">Number of axis in the robot.</param>
      /// <param name="parameterName">Name of the parameter.</param>
      public ParameterValueSet(int axisCount, string parameterName)
      {
        // One slot per axis. An axis index outside 0..axisCount-1 makes AddParameter throw.
        this.ValuePerAxis = new DriveParameters.Parameter[axisCount];
        this.ParameterName = parameterName;
        Description = new List<string>(2);
      }

      /// <summary>
      /// Adds drive parameter to the array, keyed by axis index.
      /// </summary>
      /// <param name="axisIndex">Index of the axis.</param>
      /// <param name="p">The parameter.</param>
      public void AddParameter(int axisIndex, DriveParameters.Parameter p)
      {
        // A second parameter with the same name for the same axis replaces the first.
        this.ValuePerAxis[axisIndex] = p;
      }

      /// <summary>
      /// Adds a new description to the collection if its not empty or not already present.
      /// </summary>
      /// <param name="description">The description.</param>
      public void AddDescription(string description)
      {
        if (!string.IsNullOrEmpty(description) && !this.Description.Contains(description))
          this.Description.Add(description);
      }
    }
  }
}
