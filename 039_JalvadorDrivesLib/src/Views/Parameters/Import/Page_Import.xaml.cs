/*
 * Wizard page that shows the imported parameters in an ImportDataGridTree. When the context's
 * ModuleImport changes, the new module is handed to the tree through the dispatcher. The page
 * defines routed commands to collapse or expand every parameter group and to move to the next or
 * previous parameter whose imported value differs. The move commands are enabled only while the
 * tree can find such a parameter in that direction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Aga.Controls.Tree;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
  /// <summary>
  /// Interaction logic for Page_Import.xaml
  /// </summary>
  public partial class Page_Import : ImportParametersPageBase
  {
    /// <summary>
    /// Routed UI commands, each with a localized display text; their CanExecute and Executed
    /// handlers are the methods below.
    /// </summary>
    public static readonly RoutedCommand Cmd_CollapseAllGroups = new RoutedUICommand(Properties.Localizable.StrCollapseAllGroups, "Cmd_CollapseAllGroups", typeof(Page_Import));
    public static readonly RoutedCommand Cmd_ExpandAllGroups = new RoutedUICommand(Properties.Localizable.StrExpandAllGroups, "Cmd_ExpandAllGroups", typeof(Page_Import));
    public static readonly RoutedCommand Cmd_MoveToNextDifference = new RoutedUICommand(Properties.Localizable.StrMoveToNextDifference, "Cmd_MoveToNextDifference", typeof(Page_Import));
    public static readonly RoutedCommand Cmd_MoveToPrevDifference = new RoutedUICommand(Properties.Localizable.StrMoveToPrevDifference, "Cmd_MoveToPrevDifference", typeof(Page_Import));

    public Page_Import(WizardDialog parent) : base(Jalvador.SharedLibrary.Properties.Localizable.StrImport, Properties.Localizable.StrImportParameters, parent)
    {
      InitializeComponent();

      Context.PropertyChanged += Context_PropertyChanged;
      __tree.IsVisibleChanged += __tree_IsVisibleChanged;
    }

    /// <summary>
    /// Gives the tree keyboard focus whenever it becomes visible, so the arrow keys and command
    /// shortcuts act on it at once.
    /// </summary>
    private void __tree_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue is bool visible && visible)
      {
        __tree.Focus();
      }
    }

    private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(Context.ModuleImport))
      {
        SetModelToTreeGrid();
      }
    }

    private void SetModelToTreeGrid()
    {
      // Queued on the dispatcher instead of being run inside the PropertyChanged handler.
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
      {
        __tree.SetData(Context.ModuleImport);
      }));
    }

    protected override bool RecognizeState(IFunctionState state)
    {
      return state is State_Import;
    }

    private void Cmd_Collapse_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Collapse and expand are always available; with no groups they change nothing.
      e.CanExecute = true;
    }

    private void Cmd_Collapse_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Affects only nodes whose Tag is a ParameterGroup; modules keep their state.
      __tree.SetIsExpanded(typeof(ParameterGroup), false);
    }

    private void Cmd_Expand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void Cmd_Expand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      __tree.SetIsExpanded(typeof(ParameterGroup), true);
    }

    private void Cmd_MoveNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Disabled while __tree is null, or when no parameter with changes lies after the current
      // row; for example, with the last changed parameter selected, moving next is disabled.
      e.CanExecute = __tree != null && __tree.CanSelectNext(ImportedValueIsDifferent);
    }

    private void Cmd_MoveNext_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      __tree.SelectNext(ImportedValueIsDifferent);
    }

    private void Cmd_MovePrev_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = __tree != null && __tree.CanSelectPrev(ImportedValueIsDifferent);
    }

    private void Cmd_MovePrev_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      __tree.SelectPrev(ImportedValueIsDifferent);
    }

    /// <summary>
    /// Only parameter rows with changes are stops; group and module rows are always skipped, even
    /// when they contain changes.
    /// </summary>
    private static bool ImportedValueIsDifferent(TreeNode node)
    {
      if (node != null && node.Tag is ParameterImport parameter)
      {
        return parameter.HasChanges;
      }

      return false;
    }

  }
}
