using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Linq;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary.Properties;
using System.Windows.Controls;
using System.IO;
using System;
using Jalvador.BaseLib;


namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Display project compatibility issue control
  /// </summary>
  public partial class CompatibilityIssuesControl : UserControl, INotifyPropertyChanged
  {
    private TaskDialogWindow _parent;

    /// <summary>
    /// The output result
    /// </summary>
    public UserChoice Result{ get; private set; }

    /// <summary>
    /// The name of the item being processed
    /// </summary>
    public string ItemName
    {
      get{ return _itemName;}
    }

    /// <summary>
    /// A dependency property defining whether an issue resolution is possible and whether the user should be given the option to continue with an auto-resolution of the issues or cancel.
    /// </summary>
    public static readonly DependencyProperty CanContinueProperty = DependencyProperty.Register("CanContinue", typeof(bool), typeof(CompatibilityIssuesControl), new PropertyMetadata(BoxedBool.True));
    public bool CanContinue 
    { 
      get{ return (bool) GetValue(CanContinueProperty);}
      set { SetValue(CanContinueProperty, value);}
    }

    /// <summary>
    /// Localization: overrideable dependency property for description column header
    /// </summary>
    public static readonly DependencyProperty ItemDescriptionTemplateProperty = DependencyProperty.Register("ItemDescriptionTemplate", typeof(DataTemplate), typeof(CompatibilityIssuesControl), new PropertyMetadata(null));
    public DataTemplate ItemDescriptionTemplate 
    { 
      get{ return (DataTemplate) GetValue(ItemDescriptionTemplateProperty);}
      set { SetValue(ItemDescriptionTemplateProperty, value);}
    }

    /// <summary>
    /// Localization: overrideable dependency property for corrective action column header. 
    /// </summary>
    public static readonly DependencyProperty ItemResolutionTemplateProperty = DependencyProperty.Register("ItemResolutionTemplate", typeof(DataTemplate), typeof(CompatibilityIssuesControl), new PropertyMetadata(null));
    public DataTemplate ItemResolutionTemplate
    { 
      get{return (DataTemplate) GetValue(ItemResolutionTemplateProperty);}
      set { SetValue(ItemResolutionTemplateProperty, value);}
    }

    /// <summary>
    /// User choice for compatibility issues done.
    /// </summary>
    public enum UserChoice
    {
        Resolve,
        Cancel
    }

    /// <summary>
    /// If the incoming set of issues has any that would invalidate the client item then forward them through to this dialog.
    /// Allow the user to choose.  Return true if the user chose to continue (using automatic issue resolution).
    /// </summary>
    /// <param name="issues">A set of compatibility issues related to a single project or part</param>
    /// <param name="itemName">Name of project or part</param>
    /// <returns>true when user chose to continue, throws a CancelableOperationException if the user chose to cancel.</returns>
    static public bool DisplayCompatibilityIssues(IEnumerable<ICompatibilityIssue> issues, string itemName)
    {
      bool resetSomething = false;
      CompatibilityIssuesControl uc = new CompatibilityIssuesControl(issues, itemName);
        MPMessageBox.Show(MPSingletons.MainWindow.Window,
        (MPMessageBox.Initializer d)=>
        {
          d.outlook = MPMessageBox.Outlook.Warning;
          d.header = string.Format(Localizable.TitleCompatibilityIssuesForProject, itemName);		 
          d.content = uc;
          d.button = TaskDialogButton.None; 
          // The buttons need the dialog window in order to set DialogResult, so they are wired up
          // only once the initializer supplies it.
          uc.InitializeHandlers(d.dlg.TaskDialogWindow);
        }
      );
      // Result starts as Cancel in the constructor, so closing the dialog without pressing either
      // button counts as a cancel.
      if (uc.Result == UserChoice.Resolve)
      {
        // The issues are enumerated here and again in the constructor and the list. A lazy
        // sequence would be re-run each time, so pass a materialised collection.
        foreach (ICompatibilityIssue i in issues)
        {
          if (!i.IsOmitted)
          {
            // The method returns true only if at least one non-omitted issue was resolved. An
            // empty set, or one where every issue is omitted, returns false even though the user
            // chose to continue.
            i.Resolve();
            resetSomething = true;
          }
        }
      }
      else
        throw new CancelableOperationException();

      return resetSomething;
    }

    private string _itemName = string.Empty;

    public CompatibilityIssuesControl(IEnumerable<ICompatibilityIssue> issues, string itemName)
    {
      _itemName = itemName;
      Result = UserChoice.Cancel;

      // Set before InitializeComponent so the XAML bindings resolve against this control, for
      // example HasAnyIssueChecked and CanContinue.
      DataContext = this;

      this.InitializeComponent(); // autogenerated by build

      __List.ItemsSource = issues;
      foreach (ICompatibilityIssue ci in issues)
      {
        // Each IsOmitted change re-raises HasAnyIssueChecked, so bindings to the aggregate value
        // refresh.
        ci.PropertyChanged += OnIssuePropertyChanged;
      }
    }

    private void OnIssuePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsOmitted")
      {
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("HasAnyIssueChecked"));
      }
    }

    public void InitializeHandlers(TaskDialogWindow dlg)
    {
      _parent = dlg;
      __buttonContinue.Click += (a, b) =>
      {
        Result = UserChoice.Resolve;
        // Both buttons set DialogResult to true just to close the window. The user's choice is
        // carried in Result, not in DialogResult.
        _parent.DialogResult = true;
      };

      __buttonCancel.Click += (a , b) =>
      {
        Result = UserChoice.Cancel;
        _parent.DialogResult = true;
      };
    }

    public bool HasAnyIssueChecked
    {
      get
      {
        // True when at least one issue is not omitted. An empty list gives false.
        foreach (ICompatibilityIssue i in __List.Items.OfType<ICompatibilityIssue>())
        {
          if (i.IsOmitted == false)
          {
            return true;
          }
        }
        return false;
      }
      set
      {
        // Setting true un-omits every issue. Setting false omits only issues with CanBeOmitted, so
        // the getter can still read true afterwards.
        foreach (ICompatibilityIssue i in __List.Items.OfType<ICompatibilityIssue>())
        {
          if (value)
            i.IsOmitted = false;
          else if (i.CanBeOmitted)
            i.IsOmitted = true;
        }
        NotifyPropertyChanged("HasAnyIssueChecked");
      }
    }

    private void OnSaveToFile(object sender, RoutedEventArgs e)
    {
      // Any failure while choosing or writing the file is reported against the dialog instead of
      // escaping the click handler.
      try
      {
        FileSaveDialog dlg = new FileSaveDialog("Log");
        dlg.Filter = Localizable.StrCompatibilityIssueFilter;
        // The default name is the item name plus ".log"; for example, "Bracket" gives
        // "Bracket.log".
        dlg.FileName = string.Format("{0}.log", ItemName);
        if (dlg.ShowDialog().GetValueOrDefault())
        {
          using(TextWriter tw = new StreamWriter(dlg.FileName))
          {
            foreach (ICompatibilityIssue i in __List.Items.OfType<ICompatibilityIssue>())
            {
              // Writes one "description : action" line per listed issue, omitted ones included.
              tw.WriteLine("{0} : {1}", i.Description, i.ResolveAction);
            }
          }
        }
      }
      catch (Exception ex)
      {
        MPErrorReport.ReportError(_parent, Localizable.StrError, ex);
      }
    }

    #region PropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
