/*
 * First page of the STARTUP wizard: it lists discovered devices for selection and enables Next
 * only when at least one device is selected. Devices are discovered through the shared context
 * each time the page activates, and the check-box handler applies a change across a
 * multi-selection through a cached property descriptor.
 */
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Windows;
using Jalvador.MotionPerfect.LocalResources;
using System.ComponentModel;
using System.Reflection;


namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ModifyStartupProgramWizardPage_SelectDevices.xaml
  /// </summary>
  public partial class ModifyStartupProgramWizardPage_SelectDevices : WizardPageBaseWithHelp
  {
    private ModifyStartupProgramWizard.DevicesContext _devicesContext;

    public ModifyStartupProgramWizardPage_SelectDevices(WizardDialog wd, ModifyStartupProgramWizard.DevicesContext dc)
      : base(StringTable.StrSelectDevices, StringTable.StrSelectDevicesForWhichParametersAreToBeSavedInSTARTUPProgram, wd)
    {
      DataContext = _devicesContext = dc;
      dc.PropertyChanged += OnDevicesContext_PropertyChanged;
      InitializeComponent();
    }
    public override string HelpKeyword { get { return "MotionPerfect/Modify_STARTUP"; } }

    private void OnDevicesContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Relays the context's AnyDeviceSelected change so the wizard re-reads whether it may move
      // on.
      if (e.PropertyName == nameof(ModifyStartupProgramWizard.DevicesContext.AnyDeviceSelected))
        NotifyPropertyChanged(nameof(CanMoveToNextPage));
    }

    public override bool CanMoveToNextPage
    {
      get { return _devicesContext.AnyDeviceSelected; }
    }
    /// <summary>
    /// Descriptor for DeviceInfo.IsSelected, looked up once and used to set that property on every
    /// selected row.
    /// </summary>
    static System.ComponentModel.PropertyDescriptor _pdIsSelected = System.ComponentModel.TypeDescriptor.GetProperties(typeof(ModifyStartupProgramWizard.DeviceInfo)).Find(nameof(ModifyStartupProgramWizard.DeviceInfo.IsSelected), false);

    protected void MultiSelectCheckUncheck(object obj, RoutedEventArgs args)
    {
      // Ignores check-box events from elements that are not bound to a DeviceInfo.
      if ((((obj as FrameworkElement)?.DataContext as ModifyStartupProgramWizard.DeviceInfo)) == null)
        return;
      UIExtensions.MultiSelection_ApplyValue(_pdIsSelected, obj, args);
    }
    public override void OnActivatePage()
    {
      base.OnActivatePage();
      // Discovery starts when the page is shown rather than when it is built; repeat activations
      // return early once devices are listed.
      _devicesContext.PopulateDevices();
    }
  }


}
