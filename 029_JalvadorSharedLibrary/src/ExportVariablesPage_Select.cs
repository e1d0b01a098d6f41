/*
 * Implements the export wizard's selection page, which can advance only while the shared context
 * has at least one selected item. The constructor listens to each top-level item, so a change to
 * IsSelected re-raises CanMoveToNextPage and the wizard re-reads it.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for ExportVariablesPage_Select.xaml
  /// </summary>
  public partial class ExportVariablesPage_Select : WizardPageBase
  {
    public ExportVariablesPage_Select(WizardDialog dialog) : base(Properties.Localizable.StrSelectVariables, Properties.Localizable.StrSelectExistingVariablesToExport, dialog)
    {
      InitializeComponent();
      foreach (Item item in ((ExportVariablesWizard.ExportVariablesContext)Wizard.DataContext).Items)
        item.PropertyChanged += OnItemPropertyChanged;
    }

    void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsSelected")
        NotifyPropertyChanged("CanMoveToNextPage");
    }

    public override bool CanMoveToNextPage
    {
      get
      {
        // Computed on every read and stops at the first selected item; with no items it is false.
        foreach (Item item in ((ExportVariablesWizard.ExportVariablesContext)Wizard.DataContext).Items)
        {
          if (item.IsSelected)
            return true;
        }

        return false;
      }
      // Assignments are ignored because the value is always derived from the items.
      set {  }
    }
  }
}
