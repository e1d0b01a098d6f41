/*
 * Provides a WPF panel for editing the user parameter list of the axis held in Context, shown in
 * the __propAxisParameters grid. Parameters are added from a context menu built once from the
 * controller's token table, or copied from another axis, and the value of each new entry is read
 * from the controller in a cancelable background operation. Every selection change and every move
 * recomputes the delete and move flags from the positions of the selected items in UserParameters.
 * Cell validation errors are collected into ErrorString, and the nested memo saves and restores
 * the grid selection by parameter name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.PlugIns.RoboTool.Properties;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
  /// <summary>
  /// Interaction logic for AxisParametersPanel.xaml
  /// </summary>
  internal partial class AxisParametersPanel : UserControl
  {
    /// <summary>
    /// Entry of the add-parameter menu, in one of two shapes: a leaf built from a controller token,
    /// or a group that has only a name and a SubItems list (used for the "More" submenu).
    /// </summary>
    class AxisParamSourceItem : NotifyPropertyChangedBase
    {
      private TokenBase_t _token;

      public string Name { get; private set; }

      /// <summary>
      /// Starts true so that a new item is enabled until UpdateAxisParametersSourceItemsInUse has
      /// checked it against the axis; the setter raises change notification only when the value
      /// really changes, so bound menu items update without redundant events.
      /// </summary>
      private bool _isAvailable = true;

      public bool IsAvailable 
      {
        get { return _isAvailable; }
        set
        {
          if (_isAvailable != value)
          {
            _isAvailable = value;
            NotifyPropertyChanged("IsAvailable");
          }
        }
      }
      public bool IsProhibited { get; set; }
      public IList<AxisParamSourceItem> SubItems { get; private set; }

      public AxisParamSourceItem(TokenBase_t token)
      {
        _token = token;
        Name = token._name;
      }

      public AxisParamSourceItem(string name, IList<AxisParamSourceItem> subItems)
      {
        Name = name;
        SubItems = subItems;
      }
    }

    #region Properties

    private static Type _myType = typeof(AxisParametersPanel);

    #region Context

    /// <summary>
    /// Axis whose UserParameters the panel edits; most handlers below return without effect while
    /// it is null.
    /// </summary>
    public RobotDef.AxisBase Context
    {
      get { return (RobotDef.AxisBase) GetValue(ContextProperty); }
      set { SetValue(ContextProperty, value); }
    }
    public static readonly DependencyProperty ContextProperty =
          DependencyProperty.Register("Context", typeof(RobotDef.AxisBase), _myType);

    #endregion

    #region Commands

    /// <summary>
    /// The parameter of the command is expected to be an AxisParamSourceItem; the copy command's
    /// parameter is the source axis.
    /// </summary>
    public static RoutedCommand Cmd_AddAxisParam = new RoutedCommand();
    public static RoutedCommand Cmd_AddCopyParametersFrom = new RoutedCommand();

    #endregion

    #region Dependency Properties

    #region CanDeleteSelectedCommand

    public bool CanDeleteSelected
    {
      get { return (bool) GetValue(CanDeleteSelectedProperty); }
      set { SetValue(CanDeleteSelectedProperty, value); }
    }
    public static readonly DependencyProperty CanDeleteSelectedProperty =
          DependencyProperty.Register("CanDeleteSelected", typeof(bool), _myType);

    #endregion

    #region CanMoveUpSelected

    public bool CanMoveUpSelected
    {
      get { return (bool) GetValue(CanMoveUpSelectedProperty); }
      set { SetValue(CanMoveUpSelectedProperty, value); }
    }
    public static readonly DependencyProperty CanMoveUpSelectedProperty =
          DependencyProperty.Register("CanMoveUpSelected", typeof(bool), _myType);

    #endregion

    #region CanMoveDownSelected

    public bool CanMoveDownSelected
    {
      get { return (bool) GetValue(CanMoveDownSelectedProperty); }
      set { SetValue(CanMoveDownSelectedProperty, value); }
    }
    public static readonly DependencyProperty CanMoveDownSelectedProperty =
          DependencyProperty.Register("CanMoveDownSelected", typeof(bool), _myType);

    #endregion

    /// <summary>
    /// Maps each element that reports a validation error to the text of its first error;
    /// ErrorString shows one of these texts.
    /// </summary>
    private Dictionary<object, String> _errors = new Dictionary<object, string>();

    #endregion

    #endregion


    #region Construction

    public AxisParametersPanel()
    {
      InitializeComponent();
    }
    #endregion


    /// <summary>
    /// Updates the <see cref="CanDeleteSelected"/>, <see cref="CanMoveUpSelected"/> and <see cref="CanMoveDownSelected"/>
    /// properties according to the current state.
    /// </summary>
    /// <param name="sel">List of currently selected parameters.</param>
    public void UpdateSelectedParamFlags(IEnumerable<RobotDef.AxisBase.AxisParam> sel)
    {
      // The flags start true and are narrowed by each selected item, so one item at the edge of
      // the list disables the move for the whole selection.
      var canMoveUpSelected = true;
      var canMoveDownSelected = true;
      var canDeleteAxisParams = true;

      var axis = Context;
      // With no axis, a null sequence or an empty selection, all three flags become false.
      if (axis != null && sel != null && (sel.Any()))
      {
        var numParams = axis.UserParameters.Count;

        foreach (var param in sel)
        {
          var ndx = axis.UserParameters.IndexOf(param);
          // Example with three parameters: selecting index 1 gives up and down true; selecting
          // indices 0 and 2 gives up false (0 is not above 0) and down false (2 is not below 3 -
          // 1). An item not found in the list gives -1, which disables both moves.
          canMoveUpSelected &= ndx > 0;
          canMoveDownSelected &= ndx >= 0 && ndx < numParams - 1;
          canDeleteAxisParams &= true;
        }
      }
      else
      {
        var flag = false;
        canDeleteAxisParams = flag;
        canMoveDownSelected = flag;
        canMoveUpSelected = flag;
      }

      CanMoveUpSelected = canMoveUpSelected;
      CanMoveDownSelected = canMoveDownSelected;
      CanDeleteSelected = canDeleteAxisParams;
    }

    /// <summary>
    /// Adds parameter of given name to the list of user parameters of the given axis.
    /// </summary>
    /// <param name="paramName">Name of parameter to add, e.g. "SMCURVE".</param>
    /// <param name="axis">Axis to which to add parameter.</param>
    /// <remarks>Nothing will be done if an axis parameter of the specified name already exists.</remarks>
    /// <remarks>Value of specified parameter will be read from the controller.</remarks>
    public void AddParamByName(string paramName, RobotDef.AxisBase axis)
    {
      if (string.IsNullOrEmpty(paramName) || axis == null)
        return;

      // The duplicate check ignores case, so "smcurve" counts as present when "SMCURVE" exists.
      var has = axis.UserParameters.Any(ap => string.Equals(ap.Name, paramName, StringComparison.OrdinalIgnoreCase));
      if (!has)
      {
        RobotDef.AxisBase.AxisParam prm = null;

        // The controller read runs in the cancelable operation; if reading fails, the exception
        // raised inside leaves prm null, so nothing is added to the list.
        CancelableOperation.ExecuteInThread(oc =>
        {
          CancelableOperation.Progress.LogMessage(Localizable.StrReadingControllerData_);

          var controller = MPSingletons.Controller;
          string value;
          if (!AxisManipulate.ExecuteGet(controller.CommandQueue, paramName, axis.MCAxis, out value, oc))
          {
            throw new ApplicationException(oc.Error.ErrorString);
          }

          prm = new RobotDef.AxisBase.AxisParam(paramName, value, axis.Robot.Context);
        }, new SimpleCommunicationsContext(), 500);

        // prm is only set when the read succeeded; it is added after ExecuteInThread has returned.
        if (prm != null)
        {
          axis.UserParameters.Add(prm);
        }
      }
    }
    
    /// <summary>
    /// Determines whether a new parameter can be added.
    /// </summary>
    private void Cmd_AddAxisParam_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      var ai = e.Parameter as AxisParamSourceItem;
      var axis = Context;
      // Items already in use or blocked by a registered parameter have IsAvailable false, which
      // disables their menu entry through this check.
      e.CanExecute = axis != null && ai != null && ai.IsAvailable;
    }
    
    /// <summary>
    /// Adds selected parameter to user parameter list.
    /// </summary>
    private void Cmd_AddAxisParam_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      var axis = Context;
      var item = e.Parameter as AxisParamSourceItem;

      if (item != null && axis != null)
      {
        AddParamByName(item.Name, axis);

        // Takes the last row, which is where Add places a new parameter, and puts it straight into
        // edit mode on the first editable column.
        var ndx = axis.UserParameters.Count - 1;
        if (ndx < 0)
          return;

        foreach (var col in __propAxisParameters.Columns)
        {
          if (col.IsReadOnly == false)
          {
            __propAxisParameters.CurrentColumn = col;
            break;
          }
        }

        __propAxisParameters.SelectedIndex = ndx;
        // GetCell takes the column's DisplayIndex as the position of the cell container in the
        // row.
        var cell = GetCell(ndx, __propAxisParameters.CurrentColumn.DisplayIndex);

        if (cell != null)
        {
          cell.Focus();
          __propAxisParameters.BeginEdit();
        }
      }
    }

    /// <summary>
    /// Adds to axis parameter list the parameters in the given axis' parameter list. Only those parameters that do not exist in the target
    /// (i.e. where Name does not match) are added. If a parameter with same name but different value exists, the user is prompted.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Cmd_AddCopyParametersFrom_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      var srcAxis = e.Parameter as RobotDef.AxisBase;
      var trgAxis = Context;
      if (srcAxis != null && trgAxis != null)
      {
        var doForAllResult = TaskDialogResult.None;

        // Each source parameter falls into one of three cases: missing in the target (by exact,
        // case-sensitive name), which adds it with its value read from the controller rather than
        // copied; present with a different, non-null source value, which is a collision; otherwise
        // skipped.
        foreach (var sourceParam in srcAxis.UserParameters)
        {
          var match = trgAxis.UserParameters.FirstOrDefault(x => x.Name == sourceParam.Name);

          if (match == null)
          {
            AddParamByName(sourceParam.Name, trgAxis);
          }
          else if (sourceParam.Value != null && !match.Equals(sourceParam))
          {
            CheckBox cbDoForAll = null;
            TaskDialogResult re;

            // A target entry without a value is overwritten without asking, as if "Change" had
            // been chosen.
            if (match.Value == null)
              re = TaskDialogResult.Button1;
            else
            {
              // The dialog is only shown while no "do this for all" answer has been stored;
              // afterwards the stored answer is reused for every later collision.
              re = doForAllResult == TaskDialogResult.None
                          ? MPMessageBox.Show(Window.GetWindow(this), d =>
              {
                // Button1 is Change, Button2 is Keep current and Button3 is Cancel, following the
                // order of this array.
                d.button = new[] { Localizable.StrChange, Localizable.StrKeepCurrent, SharedLibrary.Properties.Localizable.StrCancel };
                d.outlook = MPMessageBox.Outlook.Warning;
                d.header = Localizable.StrResolveCollisions;

                var sp = new StackPanel();

                var t = new TextBlock { Text = string.Format(Localizable.StrParamXHasDifferentValueYFromZ, sourceParam.Name, sourceParam.Value, match.Value) };
                t.TextWrapping = TextWrapping.Wrap;

                sp.Children.Add(t);
                sp.Children.Add(cbDoForAll = new CheckBox() { Content = Localizable.StrDoThisForAllItems, Margin = new Thickness(0, 12, 0, 0) });

                d.content = sp;
              }) : doForAllResult;

              // Cancel stops the whole copy at once; collisions resolved and parameters added
              // before this point stay in the target.
              if (re == TaskDialogResult.Button3)
                return;
            }

            if (cbDoForAll != null)
            {
              // The remembered answer is set when the box is checked or in its undetermined state;
              // cbDoForAll is only assigned when the dialog content was built, so a reused answer
              // leaves it null.
              if (!(cbDoForAll.IsChecked == false))
              {
                doForAllResult = re;
              }
            }

            if (re == TaskDialogResult.Button1)
              match.Value = sourceParam.Value;
          }
          else
            continue;
        }
      }
    }


    /// <summary>
    /// Builds the copy-source menu items as (label, axis, enabled) tuples for every axis in use,
    /// with the excluded controller axis kept in the list but disabled. Example: axes 1 and 2 with
    /// 1 excluded give [(1, false), (2, true)]; with only axis 1 in use, the list is replaced by a
    /// single disabled "no suitable axes" entry whose axis is null.
    /// </summary>
    private static List<Tuple<string, RobotDef.AxisBase, bool>> GetAxesList(RobotDef forRobot, int mcAxisToExclude)
    {
      var numSuitableAxes = 0;

      var axes = forRobot.Axes;

      var axesUsed = new List<Tuple<string, RobotDef.AxisBase, bool>>();

      foreach (var rbAx in forRobot.Context.EnumAxesInUse)
      {
        var axis = rbAx.Axis;

        var axisOk = axis.MCAxis != mcAxisToExclude;

        axesUsed.Add(new Tuple<string, RobotDef.AxisBase, bool>(string.Format(SharedLibrary.Properties.Localizable.StrMCAxis_0, axis.MCAxis), axis, axisOk));

        if (axisOk)
        {
          numSuitableAxes++;
        }
      }

      if (numSuitableAxes == 0)
      {
        axesUsed.Clear();
        axesUsed.Add(new Tuple<string, RobotDef.AxisBase, bool>(Localizable.StrNoSuitableAxes, null, false));
      }

      return axesUsed;
    }

    private void OnCopyAllParametersContextMenu_Loaded(object sender, RoutedEventArgs e)
    {
      var axis = Context;

      var cm = sender as ContextMenu;
      if (cm != null && axis != null)
      {
        // The current axis is excluded because copying its parameters onto itself would find
        // nothing to add.
        cm.ItemsSource = GetAxesList(Context.Robot, axis.MCAxis);
      }
    }

    private void OnParamContextMenu_Loaded(object sender, RoutedEventArgs e)
    {
      // The menu items are built once and cached in _axisParametersSourceItems; later loads only
      // refresh their availability.
      if (_axisParametersSourceItems == null)
      {
        var axisModifierMask = MPSingletons.Controller.TokenTable.GetModifierMask("AXIS");
        var axisTokens = MPSingletons.Controller.TokenTable.FilterTokens<TokenSystemVariable_t>(t =>
              {
                // A token is kept only if its modifier set contains every bit of the AXIS mask,
                // not just some of them.
                return (t._modifierSet & axisModifierMask) == axisModifierMask;
              });

        var commonItems = new List<AxisParamSourceItem>(64);
        var rareItems = new List<AxisParamSourceItem>(64);
        var hierarchyItems = new Dictionary<string, List<AxisParamSourceItem>>();

        // Names listed in the CommonParameters setting go to the top level; all other axis tokens
        // are gathered into a "More" group appended after them.
        var common = Settings.Default.CommonParameters;
        foreach (var token in axisTokens)
        {
          var isCommon = common.Contains(token._name);
          var tsi = new AxisParamSourceItem(token);

          if (isCommon)
            commonItems.Add(tsi);
          else
          {
            rareItems.Add(tsi);
          }
        }

        if (rareItems.Any())
        {
          var m = new AxisParamSourceItem(SharedLibrary.Properties.Localizable.StrMore, rareItems);
          commonItems.Add(m);
        }

        _axisParametersSourceItems = commonItems;
      }

      // Runs on every load, because the axis or its parameter list may have changed since the menu
      // was last opened.
      UpdateAxisParametersSourceItemsInUse(_axisParametersSourceItems);

      var cm = sender as ContextMenu;
      if (cm != null)
      {
        cm.ItemsSource = _axisParametersSourceItems;
      }
    }

    /// <summary>
    /// Marks each item as unavailable and prohibited when a registered parameter of the axis uses
    /// its name as Name or TwinName; otherwise an item is available only while no user parameter
    /// has that name (case-insensitive). Subitems are checked recursively.
    /// </summary>
    private void UpdateAxisParametersSourceItemsInUse(IList<AxisParamSourceItem> items)
    {
      var axis = Context;
      if (axis != null)
      {
        var registeredParams = Context.RegisteredParameters;

        foreach (var item in items)
        {
          if (registeredParams.Any(x => x.Name == item.Name || x.TwinName == item.Name))
          {
            item.IsAvailable = false;
            item.IsProhibited = true;
          }
          else
          {
            item.IsAvailable = !axis.UserParameters.Any(ap => string.Equals(ap.Name, item.Name, StringComparison.InvariantCultureIgnoreCase));

            if (item.SubItems != null)
            {
              UpdateAxisParametersSourceItemsInUse(item.SubItems);
            }
          }
        }
      }

    }

    private IList<AxisParamSourceItem> _axisParametersSourceItems;


    private void ButtonDelete_Click(object sender, RoutedEventArgs e)
    {
      var axis = Context;

      if (axis != null)
      {
        // SelectedIndex is -1 when nothing is selected, so this doubles as the empty-selection
        // check.
        var numPrmInUse = __propAxisParameters.SelectedIndex;
        if (numPrmInUse >= 0)
        {
          // The selection is copied to an array first so the loop does not enumerate SelectedItems
          // while the removals may change the grid selection.
          var prms = __propAxisParameters.SelectedItems.OfType<RobotDef.AxisBase.AxisParam>().ToArray();

          foreach (var prm in prms)
          {
            axis.UserParameters.Remove(prm);
          }
        }
      }
    }

    /// <summary>
    /// Returns the cell at the given row and column position, generating containers as needed
    /// because the grid may virtualize rows and cells that are off screen; returns null if the row
    /// or its cells presenter cannot be found.
    /// </summary>
    public DataGridCell GetCell(int row, int column)
    {

      var rowContainer = GetRow(row);
      if (rowContainer != null)
      {
        var presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

        // try to get the cell but it may possibly be virtualized
        if (presenter == null)
        {
          // Applying the template creates the row's visual children so the cells presenter can be
          // found on the second search.
          rowContainer.ApplyTemplate();
          presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
        }
        if (presenter != null)
        {
          var cell = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(column);
          if (cell == null)
          {
            // Scrolling the cell into view makes the grid create its container, after which the
            // lookup is repeated once.
            __propAxisParameters.ScrollIntoView(rowContainer, __propAxisParameters.Columns[column]);
            cell = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(column);
          }

          return cell;
        }
      }

      return null;
    }

    public DataGridRow GetRow(int index)
    {
      var row = (DataGridRow) __propAxisParameters.ItemContainerGenerator.ContainerFromIndex(index);
      if (row == null)
      {
        // may be virtualized, bring into view and try again
        __propAxisParameters.ScrollIntoView(__propAxisParameters.Items[index]);
        row = (DataGridRow) __propAxisParameters.ItemContainerGenerator.ContainerFromIndex(index);
      }
      return row;
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first descendant of type T, checking
    /// each child before its subtree, or null if none exists.
    /// </summary>
    private static T GetVisualChild<T>(Visual parent) where T : Visual
    {
      T child = default(T);

      var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
      for (var i = 0; i < numVisuals; i++)
      {
        var v = (Visual) VisualTreeHelper.GetChild(parent, i);
        child = v as T;
        if (child == null)
        {
          child = GetVisualChild<T>(v);
        }
        if (child != null)
        {
          break;
        }
      }
      return child;
    }

    private void ButtonModify_Click(object sender, RoutedEventArgs e)
    {
      // enter edit mode on the first editable column of the selected row.
      var selectedItems = __propAxisParameters.SelectedItems;
      if (selectedItems != null && selectedItems.Count > 0)
      {
        var selectedRowIndex = __propAxisParameters.SelectedIndex;

        foreach (var col in __propAxisParameters.Columns)
        {
          if (col.IsReadOnly == false)
          {
            __propAxisParameters.CurrentColumn = col;
            break;
          }
        }

        // Uses the first editable column chosen above; the cell is focused before BeginEdit so
        // that editing starts in that cell.
        var cell = GetCell(__propAxisParameters.SelectedIndex, __propAxisParameters.CurrentColumn.DisplayIndex);

        if (cell != null)
        {
          cell.Focus();
          __propAxisParameters.BeginEdit();
        }

      }
    }


    /// <summary>
    /// Returns the positions of the selected parameters in UserParameters, sorted ascending, or
    /// null when there is no axis or no selection. Example: rows 3 and 1 selected in that order
    /// give [1, 3].
    /// </summary>
    private int[] GetSelectedIndices()
    {
      var axis = Context;
      if (axis == null || __propAxisParameters.SelectedIndex < 0)
        return null;
      var axisParams = axis.UserParameters;

      var state = new int[__propAxisParameters.SelectedItems.Count];
      var ndx = 0;
      var sel = from prm in __propAxisParameters.SelectedItems.OfType<RobotDef.AxisBase.AxisParam>()
                select axisParams.IndexOf(prm);

      foreach (var prmIndex in sel)
      {
        state[ndx++] = prmIndex;
      }

      Array.Sort(state);  // start with lowest index

      return state;
    }

    private void ButtonMoveUp_Click(object sender, RoutedEventArgs e)
    {
      if (CanMoveUpSelected)
      {
        var state = GetSelectedIndices();
        if (state != null)
        {
          var axisParams = Context.UserParameters;

          // Moving the lowest index first keeps the rest valid: [2, 3] becomes 2 to 1, then 3 to
          // 2, so the block shifts up by one without items passing each other.
          if (state[0] > 0)
          {
            for (var i = 0; i < state.Length; i++)
            {
              var oldIndex = state[i];
              var newIndex = oldIndex - 1;
              axisParams.Move(oldIndex, newIndex);
            }
          }


          // Recomputes the flags from the grid selection, since the selected items now have new
          // positions.
          UpdateSelectedParamFlags();
        }

      }
    }

    private void ButtonMoveDown_Click(object sender, RoutedEventArgs e)
    {
      if (CanMoveDownSelected)
      {
        var state = GetSelectedIndices();
        if (state != null)
        {
          var axisParams = Context.UserParameters;

          // Moves go from the highest index down for the same reason as in move up: with four
          // items, [1, 2] becomes 2 to 3, then 1 to 2.
          if (state[state.Length - 1] < axisParams.Count - 1)
          {
            for (var i = state.Length - 1; i >= 0; i--)
            {
              var oldIndex = state[i];
              var newIndex = oldIndex + 1;
              axisParams.Move(oldIndex, newIndex);
            }
          }

          UpdateSelectedParamFlags();

        }
      }
    }

    private void OnValidationError(object sender, ValidationErrorEventArgs e)
    {
      // On Added, an element already in the dictionary keeps its stored message; on removal the
      // entry is refreshed from the element's remaining errors or dropped when none are left.
      if (e.Action == ValidationErrorEventAction.Added)
      {
        if (!_errors.ContainsKey(sender))
        {
          var validationErrors = Validation.GetErrors(sender as DependencyObject);
          _errors[sender] = validationErrors.First().ErrorContent.ToString();
        }

      }
      else
      {
        if (!Validation.GetHasError(sender as DependencyObject))
        {
          _errors.Remove(sender);
        }
        else
        {
          var validationErrors = Validation.GetErrors(sender as DependencyObject);
          _errors[sender] = validationErrors.First().ErrorContent.ToString();
        }
      }
      // ErrorString shows the message of the first entry in the dictionary, or null once no
      // element reports an error.
      ErrorString = _errors.Any() ? _errors.First().Value : null;
    }

    public string ErrorString 
    { 
      get { return (string)GetValue(ErrorStringProperty); } 
      set { SetValue(ErrorStringProperty, value); }
    }

    public static readonly DependencyProperty ErrorStringProperty = DependencyProperty.Register("ErrorString", 
      typeof(string), _myType, new PropertyMetadata(null));

    public void UpdateSelectedAxes(IEnumerable<RobotDef.AxisBase> axes)
    {
    }

    public void UpdateValidity()
    {
    }

    private void OnAxisParameters_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // To prevent further DataGrid selection handlers from being called
      e.Handled = true;
      UpdateSelectedParamFlags();
    }

    private void UpdateSelectedParamFlags()
    {
      UpdateSelectedParamFlags(__propAxisParameters.SelectedItems.OfType<RobotDef.AxisBase.AxisParam>());

    }

    /// <summary>
    /// Returns the names of the selected parameters, or null when the grid is empty or nothing is
    /// selected; used by MultiSelectorMemo to save the selection.
    /// </summary>
    private String[] GetSelectedParamNames()
    {
      if (__propAxisParameters.HasItems)
      {
        var ndx = __propAxisParameters.SelectedIndex;
        if (ndx >= 0)
        {
          return (from p in __propAxisParameters.SelectedItems.OfType<RobotDef.AxisBase.AxisParam>() select p.Name).ToArray();
        }
      }
      return null;
    }

    /// <summary>
    /// Replaces the selection with the parameters whose names match exactly; names that are not
    /// found are skipped, and a null array only clears the selection.
    /// </summary>
    private void SetSelectedParams(String[] paramNames)
    {
      if (__propAxisParameters.HasItems)
      {
        __propAxisParameters.SelectedItems.Clear();
        if (paramNames != null)
        {
          foreach (var pn in paramNames)
          {
            var param = __propAxisParameters.Items.OfType<RobotDef.AxisBase.AxisParam>().FirstOrDefault(x => x.Name == pn);
            if (param != null)
            {
              __propAxisParameters.SelectedItems.Add(param);
            }
          }
        }
      }
    }

    #region MultiSelectorMemo

    /// <summary>
    /// Saves the selection of the panel found by the path given in the constructor and reapplies it
    /// later by name, so the same parameters are selected again after the grid has reloaded its
    /// items.
    /// </summary>
    public class MultiSelectorMemo : Jalvador.SharedLibrary.UIMemo.ElementMemo
    {
      private String[] _paramNames;

      private String _elementName;

      public MultiSelectorMemo(String elementNamePath)
      {
        _elementName = elementNamePath;
      }

      public override void Store(FrameworkElement container)
      {
        // If no panel is found at the path, null is stored, and a later Restore then only clears
        // the selection.
        _paramNames = (FindElementByPath(_elementName, container) as AxisParametersPanel)?.GetSelectedParamNames();
      }

      public override void Restore(FrameworkElement container)
      {
        if (FindElementByPath(_elementName, container) is AxisParametersPanel amp)
        {
          amp.SetSelectedParams(_paramNames);
        }
      }
    }
    #endregion

  }
}
