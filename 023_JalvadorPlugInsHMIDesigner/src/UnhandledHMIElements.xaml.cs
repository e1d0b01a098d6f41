/*
 * Shows the issues a TGDConverter collected in a list, warns when the page's content version is
 * incompatible with the designer's client, and lets the user set each issue's ResolveAction
 * through three routed commands. After construction, InitializeHandlers must receive the hosting
 * TaskDialogWindow so the two buttons can record Result and close it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using TGT = Jalvador.TGDLib.TGT;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor;
using static Jalvador.TGDLib.ComponentDescriptor;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner {

  /// <summary>
  /// Interaction logic for UnhandledHMIElements.xaml
  /// </summary>
  public partial class UnhandledHMIElements : UserControl, INotifyPropertyChanged {

    public static readonly RoutedCommand Cmd_Resolve = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrResolve, "Cmd_Resolve", typeof(UnhandledHMIElements));
    public static readonly RoutedCommand Cmd_Preserve = new RoutedUICommand(Properties.Localizable.StrResolutionPreserve, "Cmd_Preserve", typeof(UnhandledHMIElements));
    public static readonly RoutedCommand Cmd_Remove = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrRemove, "Cmd_Remove", typeof(UnhandledHMIElements));

    public UnhandledHMIElements(TGDConverter converter) {
      _converter = converter;
      // Result starts as Cancel, so the dialog reads as cancelled until the resolve button sets it
      // otherwise.
      Result = UserChoice.Cancel;
      DataContext = this;
      InitializeComponent();
      //page is incompatible with this client
      var rootItem = RootItem.GetOrCreate(MPSingletons.MainWindow.Project);
      // With no root item the constructor returns here, before either the version message or the
      // issue list is set.
      if (rootItem == null) { return; }
      var page = converter.Page;
      var uniplayUpdate = ClientUpdates.UniplayClientForDesigner;
      var pageItem = rootItem.OwnerOf(page);
      // The warning appears only when the page has an owning item and its Compatibility fails the
      // check against the client version.
      if (pageItem != null && !VersionCheck.IsHMIContentCompatible(pageItem.Compatibility, uniplayUpdate._version)) {
        __msgVersionsDiffer.Text = string.Format(Properties.Localizable.ErrIncompatibleContentVersion, VersionCheck.FormatSmart(pageItem.Compatibility), VersionCheck.FormatSmart(uniplayUpdate._version));
        __msgVersionsDiffer.Visibility = Visibility.Visible;
      }

      // The list binds directly to the converter's issue collection, so each Issue's own change
      // notification updates its row when a command changes ResolveAction.
      __List.ItemsSource = _converter.Issues;
    }
    private TGDConverter _converter;

    public UserChoice Result { get; private set; }
    public enum UserChoice { Cancel, ResolveAndContinue };

    /// <summary>
    /// Both buttons set DialogResult to true, so callers must read Result to tell cancel from
    /// resolve.
    /// </summary>
    public void InitializeHandlers(TaskDialogWindow dlg) {
      _parent = dlg;
      __buttonResolveAndEdit.Click += delegate (object s, RoutedEventArgs e) {
        Result = UserChoice.ResolveAndContinue;
        _parent.DialogResult = true;
      };
      __buttonCancel.Click += delegate (object s, RoutedEventArgs e) {
        Result = UserChoice.Cancel;
        _parent.DialogResult = true;
      };
    }
    private TaskDialogWindow _parent;

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;     // From INotifyPropertyChanged

    private void NotifyPropertyChanged(string propertyName)
    {
      if( PropertyChanged != null )
        PropertyChanged( this, new PropertyChangedEventArgs(propertyName) );
    }
    #endregion

    /// <summary>
    /// Row commands are raised from elements whose DataContext is the row's Issue; anything else
    /// yields null.
    /// </summary>
    private TGDConverter.Issue IssueFromSender(object sender) {
      var el = sender as System.Windows.FrameworkElement;
      if (el != null) {
        return el.DataContext as TGDConverter.Issue;
      }
      return null;
    }

    /// <summary>
    /// For all three Issue kinds, Compatible and Preserve both leave Resolve returning false; only
    /// Remove makes MissingProperty or MissingEvent remove anything.
    /// </summary>
    private void Cmd_Resolve_Execute(object sender, ExecutedRoutedEventArgs e) {
      var issue = IssueFromSender(sender);
      issue.ResolveAction = TGDConverter.Issue.Resolution.Compatible;
    }

    private void Cmd_Preserve_Execute(object sender, ExecutedRoutedEventArgs e) {
      var issue = IssueFromSender(sender);
      issue.ResolveAction = TGDConverter.Issue.Resolution.Preserve;
    }

    private void Cmd_Remove_Execute(object sender, ExecutedRoutedEventArgs e) {
      var issue = IssueFromSender(sender);
      issue.ResolveAction = TGDConverter.Issue.Resolution.Remove;
      if (issue.Target != null && issue.Target.Content != null) { 
        //get the singular/smart decision from the parameter
        var t = issue.Target.Content.GetType();
        var s = issue.Object;
        bool smart = false;
        var p = e.Parameter != null ? e.Parameter.ToString() : string.Empty;
        // bool.TryParse ignores case, so a parameter of "True" applies Remove to every issue whose
        // content has the same runtime type and the same Object text. A missing parameter, "False"
        // or unparsable text changes only the clicked issue.
        if (!string.IsNullOrEmpty(p) && bool.TryParse(p, out smart) && smart == true) {
          foreach (var item in _converter.Issues) {
            if (item.Target != null && item.Target.Content != null && item.Target.Content.GetType() == t && item.Object == s) {
              item.ResolveAction = TGDConverter.Issue.Resolution.Remove;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Provides appropriate visibility for actions that upgrade a TGD file
  /// </summary>
  public class ResolveActionRemoveCommandVisibilityConverter : Singleton<ResolveActionRemoveCommandVisibilityConverter>, System.Windows.Data.IValueConverter {
    /// <summary>
    /// Requires the same non-null host, content and Object that the bulk removal in
    /// Cmd_Remove_Execute compares, and hides the command otherwise.
    /// </summary>
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      var issue = value as TGDConverter.Issue;
      if (issue != null && issue.Target != null && issue.Target.Content != null && issue.Object != null) {
        return Visibility.Visible;
      }
      return Visibility.Collapsed;
    }
    /// <summary>
    /// One-way converter: nothing is written back to the source.
    /// </summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      return System.Windows.Data.Binding.DoNothing;
    }
  }
}
