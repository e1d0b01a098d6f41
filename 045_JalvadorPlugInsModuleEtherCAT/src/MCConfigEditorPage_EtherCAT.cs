/*
 * Edits the EtherCAT part of a controller's configuration as a WPF page: two integer parameters
 * (AUTO_ETHERCAT startup state and SERVO_PERIOD) plus two lists of per-slave device entries and
 * per-axis entries. Initialize binds everything to an IMCConfigParameterEditor context and
 * subscribes to its events. Reads are posted to the Dispatcher and run only while the page is
 * visible. A read rebuilds the lists, first from devices reported by the controller's EtherCAT
 * modules and then from context parameters that no listed entry covers. Routed commands add
 * entries through prompt dialogs and delete only entries with no present device. The selected tab
 * index round-trips through FromXml and ToXml.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.BaseLib;
using Jalvador.Themes;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
  public partial class MCConfigEditorPage_EtherCAT : UserControl, IMCConfigEditorPage, IXmlSerializable, INotifyPropertyChanged
  {
    /// <summary>
    /// Returns a new page on each call and ignores the controller argument; the page gets its
    /// context later through Initialize.
    /// </summary>
    private class MyFactory : IMCConfigEditorPageFactory
    {
      public IMCConfigEditorPage CreatePage(IController controller)
      {
        return new MCConfigEditorPage_EtherCAT();
      }
    }

    /// <summary>
    /// Registers, under the "App.McConfigPage" group and the "App.McConfigPage.McConfigPage" key, a
    /// creator that returns the shared MyFactory instance rather than a page, so pages are created
    /// through MyFactory.CreatePage.
    /// </summary>
    private class PageFactory : UIFactory
    {
      private const string McConfigPageKey = "App.McConfigPage.McConfigPage";

      public PageFactory()
      {
        base.AddUICreator("App.McConfigPage", (object)"App.McConfigPage.McConfigPage", (Func<object>)(() => (object)BaseLib.Singleton<MyFactory>.Instance));
      }
    }

    /// <summary>
    /// Built once, when the type is first used, and handed out through Factory.
    /// </summary>
    private static UIFactory _instance = new PageFactory();

    public static UIFactory Factory
    {
      get
      {
        return _instance;
      }
    }

    /// <summary>
    /// The four routed commands carry localized display text; their CanExecute and Execute handlers
    /// are at the end of the class.
    /// </summary>
    public static readonly RoutedUICommand Cmd_AddNode = new RoutedUICommand((string)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrAddNewSlaveConfiguration, "Cmd_AddNode", typeof(MCConfigEditorPage_EtherCAT));
    public static readonly RoutedUICommand Cmd_AddAxis = new RoutedUICommand((string)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrAddNewAxisConfiguration, "Cmd_AddAxis", typeof(MCConfigEditorPage_EtherCAT));
    public static readonly RoutedUICommand Cmd_DeleteNode = new RoutedUICommand((string)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrDeleteSlaveConfiguration, "Cmd_DeleteNode", typeof(MCConfigEditorPage_EtherCAT));
    public static readonly RoutedUICommand Cmd_DeleteAxis = new RoutedUICommand((string)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrDeleteAxisConfiguration, "Cmd_DeleteAxis", typeof(MCConfigEditorPage_EtherCAT));
    /// <summary>
    /// The same startup codes are written out again in _startupValues, and 129 (Op) again as the
    /// constructor default, so any change must be made in all three places.
    /// </summary>
    private const int StartupState_Off = 0;
    private const int StartupState_Init = 17;
    private const int StartupState_PreOp = 33;
    private const int StartupState_SafeOp = 65;
    private const int StartupState_Op = 129;
    /// <summary>
    /// The same periods are written out again in _servoValues, and 1000 again as the constructor
    /// default.
    /// </summary>
    private const int ServoPeriod_125 = 125;
    private const int ServoPeriod_250 = 250;
    private const int ServoPeriod_500 = 500;
    private const int ServoPeriod_1000 = 1000;
    private const int ServoPeriod_2000 = 2000;
    private const int ServoPeriod_4000 = 4000;
    /// <summary>
    /// Stays null until Initialize receives a non-null context; every handler that reads it is
    /// reached only after that.
    /// </summary>
    private IMCConfigParameterEditor _context;
    private TypedMCConfigParameter_Integer _startupState;

    public TypedMCConfigParameter_Integer StartupState
    {
      get
      {
        return _startupState;
      }
    }

    /// <summary>
    /// Supplies the choices for StartupState. Element 0 is NotSetValue, so with skipUnSetValue true
    /// Skip(1) yields only the five real states (Off through Op), and with false it yields all six.
    /// </summary>
    private IEnumerable<TypedMCConfigParameter<int>.ParameterValue> EnumStartupValues(bool skipUnSetValue)
    {
      return skipUnSetValue ? _startupValues.Skip(1) : _startupValues;
    }

    /// <summary>
    /// NotSetValue must stay at index 0, because EnumStartupValues drops the unset choice by
    /// skipping exactly one element.
    /// </summary>
    private TypedMCConfigParameter<int>.ParameterValue[] _startupValues = new TypedMCConfigParameter<int>.ParameterValue[6]{ TypedMCConfigParameter<int>.NotSetValue, new TypedMCConfigParameter<int>.ParameterValue(0, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrStartupState_Off), new TypedMCConfigParameter<int>.ParameterValue(17, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrStartupState_Init), new TypedMCConfigParameter<int>.ParameterValue(33, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrStartupState_PreOp), new TypedMCConfigParameter<int>.ParameterValue(65, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrStartupState_SafeOp), new TypedMCConfigParameter<int>.ParameterValue(129, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrStartupState_Op) };
    private TypedMCConfigParameter_Integer _servoPeriod;

    public TypedMCConfigParameter_Integer ServoPeriod
    {
      get
      {
        return _servoPeriod;
      }
    }

    /// <summary>
    /// Same scheme as EnumStartupValues: skipping one element removes NotSetValue and leaves the
    /// six periods from 125 to 4000.
    /// </summary>
    private IEnumerable<TypedMCConfigParameter<int>.ParameterValue> EnumServoValues(bool skipUnSetValue)
    {
      return skipUnSetValue ? _servoValues.Skip(1) : _servoValues;
    }

    /// <summary>
    /// NotSetValue must stay first for the Skip(1) in EnumServoValues.
    /// </summary>
    private TypedMCConfigParameter<int>.ParameterValue[] _servoValues = new TypedMCConfigParameter<int>.ParameterValue[7]{ TypedMCConfigParameter<int>.NotSetValue, new TypedMCConfigParameter<int>.ParameterValue(125, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.ServoPeriod_125), new TypedMCConfigParameter<int>.ParameterValue(250, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.ServoPeriod_250), new TypedMCConfigParameter<int>.ParameterValue(500, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.ServoPeriod_500), new TypedMCConfigParameter<int>.ParameterValue(1000, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.ServoPeriod_1000), new TypedMCConfigParameter<int>.ParameterValue(2000, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.ServoPeriod_2000), new TypedMCConfigParameter<int>.ParameterValue(4000, (string) Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.ServoPeriod_4000) };
    /// <summary>
    /// _readDevicesDispatched stops a second read from being queued while one is pending, and
    /// _devicesUpdatedOnce stops further reads after one succeeds, until Initialize clears it.
    /// </summary>
    private bool _readDevicesDispatched;
    private bool _devicesUpdatedOnce;
    /// <summary>
    /// Observable collections, so the bound lists refresh when entries are added, removed or
    /// cleared.
    /// </summary>
    private ObservableCollection<EtherCatConfiguration> _nodes;
    private ObservableCollection<EtherCatConfiguration> _axes;

    public MCConfigEditorPage_EtherCAT()
    {
      _nodes = new ObservableCollection<EtherCatConfiguration>();
      _axes = new ObservableCollection<EtherCatConfiguration>();
      // Defaults are 129 (Op) for AUTO_ETHERCAT and 1000 for SERVO_PERIOD, and the choices come
      // from the enumerator methods above.
      _startupState = new TypedMCConfigParameter_Integer("AUTO_ETHERCAT", string.Empty, 129, EnumStartupValues, true, true);
      _servoPeriod = new TypedMCConfigParameter_Integer("SERVO_PERIOD", string.Empty, 1000, EnumServoValues, false, true);
      // DataContext is set before InitializeComponent so the markup's bindings resolve against
      // this page's properties from the start.
      DataContext = this;
      InitializeComponent();
    }

    /// <summary>
    /// Safe to call again with a new context. It first detaches the visibility handler and the old
    /// context's handlers so none fire twice, and clears the once-flag so the new context gets a
    /// read. It then rebinds both parameters, even to null. Visibility tracking and the first read
    /// resume only when the new context is non-null.
    /// </summary>
    public void Initialize(IMCConfigParameterEditor context)
    {
      IsVisibleChanged -= OnVisibilityChanged;
      _devicesUpdatedOnce = false;
      if (_context != null)
      {
        _context.ParametersUpdated -= OnCollectionUpdated;
        _context.ParameterAdded -= OnParameterAdded;
      }
      _context = context;
      if (_context != null)
      {
        _context.ParametersUpdated += OnCollectionUpdated;
        _context.ParameterAdded += OnParameterAdded;
      }
      ((TypedMCConfigParameter<int>)StartupState).BindToContext(context);
      ((TypedMCConfigParameter<int>)ServoPeriod).BindToContext(context);
      if (_context == null)
        return;
      IsVisibleChanged += OnVisibilityChanged;
      ReadDevicesAsync();
    }

    private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      ReadDevicesAsync();
    }

    /// <summary>
    /// Queues ReadDevicesSync on the dispatcher instead of reading inline. Calls from visibility
    /// changes or ParametersUpdated do nothing while a read is queued or after one has completed.
    /// </summary>
    private void ReadDevicesAsync()
    {
      if (_readDevicesDispatched || _devicesUpdatedOnce)
        return;
      _readDevicesDispatched = true;
      Dispatcher.BeginInvoke((Delegate)new Action(ReadDevicesSync), new object[0]);
    }

    /// <summary>
    /// If the page is hidden when the queued call runs, nothing is read, but the pending flag is
    /// still cleared so a later visibility change or update can queue another attempt.
    /// </summary>
    private void ReadDevicesSync()
    {
      if (IsVisible && !_devicesUpdatedOnce)
      {
        ReadDevices();
        _devicesUpdatedOnce = true;
      }
      _readDevicesDispatched = false;
    }

    /// <summary>
    /// Starts true, matching controls that are enabled by default.
    /// </summary>
    private bool _isEditing = true;

    public bool IsEditing
    {
      get
      {
        return _isEditing;
      }
      set
      {
        if (value == _isEditing)
          return;
        // A single chained assignment stores the new value and enables or disables both combos and
        // both tabs together. An unchanged value returns earlier and touches no control.
        this.__comboServo.IsEnabled = this.__comboStartup.IsEnabled = this.__tabDevices.IsEnabled = this.__tabAxes.IsEnabled = _isEditing = value;
      }
    }

    private void OnCollectionUpdated(object sender, EventArgs e)
    {
      ReadDevicesAsync();
    }

    /// <summary>
    /// Keeps the lists in step with parameters added to the context. A parameter recognized as a
    /// device (slot, slave) is never tested as an axis, and no entry is added when a matching one
    /// already exists.
    /// </summary>
    private void OnParameterAdded(object sender, MCConfigEditorContextEventArgs e)
    {
      int slot;
      int slave;
      int axisNum;
      if (DeviceConfigurationBulk.RecognizeParameter(_context, e.Parameter, out slot, out slave))
      {
        if (HasNodeFor(slot, slave))
          return;
        // The vendor and product IDs are left null because this entry stands for a parameter, not
        // a detected device.
        DeviceConfigurationBulk startupConfiguration = new DeviceConfigurationBulk(slot, slave, _context.Controller, new uint?(), new uint?());
        startupConfiguration.BindToContext(_context);
        _nodes.Add(new EtherCatConfiguration((ConfigurationBulk)startupConfiguration));
      }
      else
      {
        if (!AxisConfigurationBulk.RecognizeParameter(_context, e.Parameter, out axisNum) || HasAxis(axisNum))
          return;
        AxisConfigurationBulk startupConfiguration = new AxisConfigurationBulk(axisNum, _context.Controller, new uint?(), new uint?());
        startupConfiguration.BindToContext(_context);
        _axes.Add(new EtherCatConfiguration((ConfigurationBulk)startupConfiguration));
      }
    }

    public string Category
    {
      get
      {
        return (string)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrEtherCAT;
      }
    }

    public UIElement UI
    {
      get
      {
        return (UIElement)this;
      }
    }

    public void FillToolBar(ToolBar control)
    {
    }

    public void ClearToolBar(ToolBar control)
    {
    }

    /// <summary>
    /// Restores the selected tab. Content that is not an integer, such as an empty element, leaves
    /// the current tab unchanged; "1" selects index 1.
    /// </summary>
    public void FromXml(XElement element)
    {
      int result = 0;
      if (!int.TryParse(element.Value, out result))
        return;
      __tab.SelectedIndex = result;
    }

    public XElement ToXml(string elementName)
    {
      return new XElement((XName)elementName, (object)__tab.SelectedIndex);
    }

    /// <summary>
    /// Builds a state element whose Content is "1" when axesOrDevicesTab is true and "0" otherwise;
    /// FromXml later parses that text as the tab index.
    /// </summary>
    public static XElement CreateXmlContent(bool axesOrDevicesTab)
    {
      return new XElement((XName)"ActivePage", new object[2]{ new XAttribute((XName)"Title", (object)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrEtherCAT), new XElement((XName)"Content", (object)(axesOrDevicesTab ? "1" : "0")) });
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises nothing when there are no subscribers.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged == null)
        return;
      PropertyChanged((object)this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Rebuilds both lists from scratch in three stages: it initializes the EtherCAT modules, lists
    /// their devices and axes, then adds entries for leftover parameters. Any exception is logged,
    /// and the lists keep whatever was added before the failure.
    /// </summary>
    private void ReadDevices()
    {
      try
      {
        _nodes.Clear();
        _axes.Clear();
        // Runs on a worker thread through CancelableOperation with a fresh communications context.
        // It initializes only the EtherCAT modules whose IsInitialized is exactly false, so that
        // stage two can read their children.
        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((Action<SimpleCommunicationsContext>) (oc =>
        {
          foreach (Jalvador.SharedLibrary.ControllerModule module in _context.Controller.Modules)
          {
            if (module.Control is EtherCATModuleControl)
            {
              EtherCATModuleControl moduleControl = module.Control as EtherCATModuleControl;
              bool? isInitialized = ((ModuleControlBase<EtherCATDevice>)moduleControl).IsInitialized;
              // True only for a known false; a null state (unknown) and true both skip
              // initialization.
              if (isInitialized.GetValueOrDefault() == false & isInitialized.HasValue)
                ((ModuleControlBase<EtherCATDevice>)moduleControl).Initialize(false, false, (ICommunicationsContext)oc);
            }
          }
        }), new SimpleCommunicationsContext(), 500);
        if (_context.Controller.Modules != null)
        {
          foreach (Jalvador.SharedLibrary.ControllerModule module in _context.Controller.Modules)
          {
            EtherCATModuleControl moduleControl = module.Control as EtherCATModuleControl;
            if (moduleControl != null)
            {
              IEnumerable<EtherCATDevice> children = ((ModuleControlBase<EtherCATDevice>)moduleControl).Children;
              if (children != null)
              {
                foreach (EtherCATDevice device in children)
                {
                  // Device entries from hardware carry the module slot, the device position as
                  // slave number, and the device's vendor and product IDs.
                  DeviceConfigurationBulk startupConfiguration = new DeviceConfigurationBulk(module.Slot, (int)device.Position, _context.Controller, device.VendorID, device.ProductID);
                  startupConfiguration.BindToContext(_context);
                  _nodes.Add(new EtherCatConfiguration((IIntelligentDevice)device, (ConfigurationBulk)startupConfiguration, device));
                  IEnumerable<IIntelligentDevice> axisChildren = ((ModuleControlBase<IIntelligentDevice>)device).Children;
                  if (axisChildren != null)
                  {
                    foreach (EtherCATAxis child in axisChildren)
                    {
                      // An axis child with no assigned Axis is recorded under index -1.
                      AxisConfigurationBulk axisConfiguration = new AxisConfigurationBulk(child.Axis == null ? -1 : child.Axis.Index, _context.Controller, device.VendorID, device.ProductID);
                      axisConfiguration.BindToContext(_context);
                      _axes.Add(new EtherCatConfiguration((IIntelligentDevice)child, (ConfigurationBulk)axisConfiguration, device));
                    }
                  }
                }
              }
            }
          }
        }
        // Parameters already in the context that match no listed entry become entries with no
        // device, so configuration for absent hardware still appears and can be deleted.
        foreach (IMCConfigParameter parameter in _context.Parameters)
        {
          int slot;
          int slave;
          int axisNum;
          if (DeviceConfigurationBulk.RecognizeParameter(_context, parameter, out slot, out slave))
          {
            if (!HasNodeFor(slot, slave))
            {
              DeviceConfigurationBulk startupConfiguration = new DeviceConfigurationBulk(slot, slave, _context.Controller, new uint?(), new uint?());
              startupConfiguration.BindToContext(_context);
              _nodes.Add(new EtherCatConfiguration((ConfigurationBulk)startupConfiguration));
            }
          }
          else if (AxisConfigurationBulk.RecognizeParameter(_context, parameter, out axisNum) && !HasAxis(axisNum))
          {
            AxisConfigurationBulk startupConfiguration = new AxisConfigurationBulk(axisNum, _context.Controller, new uint?(), new uint?());
            startupConfiguration.BindToContext(_context);
            _axes.Add(new EtherCatConfiguration((ConfigurationBulk)startupConfiguration));
          }
        }
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
      }
    }

    /// <summary>
    /// Linear search on slot and slave. Every entry in _nodes is built with a
    /// DeviceConfigurationBulk, so the casts here do not yield null.
    /// </summary>
    private bool HasNodeFor(int slot, int slave)
    {
      return Nodes.FirstOrDefault<EtherCatConfiguration>((Func<EtherCatConfiguration, bool>)(n =>
      {
        return (n.StartupConfiguration as DeviceConfigurationBulk).Slot == slot && (n.StartupConfiguration as DeviceConfigurationBulk).Slave == slave;
      })) != null;
    }

    /// <summary>
    /// Linear search by axis index; every entry in _axes is built with an AxisConfigurationBulk.
    /// </summary>
    private bool HasAxis(int axis)
    {
      return Axes.FirstOrDefault<EtherCatConfiguration>((Func<EtherCatConfiguration, bool>)(n =>
      {
        return (n.StartupConfiguration as AxisConfigurationBulk).Axis == axis;
      })) != null;
    }

    public IEnumerable<EtherCatConfiguration> Nodes
    {
      get
      {
        return (IEnumerable<EtherCatConfiguration>)_nodes;
      }
    }

    public IEnumerable<EtherCatConfiguration> Axes
    {
      get
      {
        return (IEnumerable<EtherCatConfiguration>)_axes;
      }
    }

    /// <summary>
    /// When the controller has no EtherCAT module, it shows an error and returns false if there are
    /// no comms slots. Otherwise it asks a Yes/No question, and only Yes continues, with
    /// hasEtherCATModules false. The existing slot/slave pairs go to the dialog. The out values are
    /// filled only when the dialog returns true; a null result counts as cancel.
    /// </summary>
    private bool PromptForNode(out int slave, out int slot)
    {
      slot = slave = 0;
      bool hasEtherCATModules = true;
      if (_context.Controller.Modules.FirstOrDefault<Jalvador.SharedLibrary.ControllerModule>((Func<Jalvador.SharedLibrary.ControllerModule, bool>)(m => m.Control is EtherCATModuleControl)) == null)
      {
        if (_context.Controller.StaticData.CommsBus == null || _context.Controller.StaticData.CommsBus.CommsSlots <= 0)
        {
          MPMessageBox.Show(MPMessageBox.Outlook.Error, _context.Controller.MainWindow.Window, Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoSlotsDetected, (object)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrControllerDoesNotSupportAnySlots, TaskDialogButton.OK, TaskDialogResult.OK, true);
          return false;
        }
        if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, _context.Controller.MainWindow.Window, Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoEtherCATSlotsDetected, (object)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrPromptNoEtherCatModules, TaskDialogButton.YesNo, TaskDialogResult.OK, true) != TaskDialogResult.Yes)
          return false;
        hasEtherCATModules = false;
      }
      List<KeyValuePair<int, int>> exisitingSlavesSlots = new List<KeyValuePair<int, int>>();
      PromptForNodeWindow window;
      foreach (EtherCatConfiguration node in Nodes)
        exisitingSlavesSlots.Add(new KeyValuePair<int, int>((node.StartupConfiguration as DeviceConfigurationBulk).Slot, (node.StartupConfiguration as DeviceConfigurationBulk).Slave));
      window = new PromptForNodeWindow(_context.Controller, exisitingSlavesSlots, hasEtherCATModules);
      if (!_context.Controller.MainWindow.ShowChildDialog((FrameworkElement)this, (Window)window, true, WindowLocation.CenterOwner).GetValueOrDefault())
        return false;
      slave = window.Slave;
      slot = window.Slot;
      return true;
    }

    private bool PromptForAxis(out int axis)
    {
      axis = 0;
      List<int> source = new List<int>();
      // Covers MaxAxisIndex + 1 indexes starting at FirstAssignableAxis; for example, first 1 and
      // max 7 test axes 1 through 8, keeping those not already listed.
      for (int index = _context.Controller.StaticData.Axes.FirstAssignableAxis; index < _context.Controller.StaticData.Axes.FirstAssignableAxis + (_context.Controller.StaticData.Axes.MaxAxisIndex + 1); ++index)
      {
        if (!this.HasAxis(index))
          source.Add(index);
      }
      if (source.Count == 0)
      {
        MPMessageBox.Show(MPMessageBox.Outlook.Error, _context.Controller.MainWindow.Window, Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoAssignableAxes, (object)Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoAxesAvailable, true);
        return false;
      }
      // With exactly one free axis, it is chosen without opening the dialog.
      if (source.Count == 1)
      {
        axis = source[0];
        return true;
      }
      PromptForAxisWindow window = new PromptForAxisWindow(source);
      if (!_context.Controller.MainWindow.ShowChildDialog((FrameworkElement)this, (Window)window, true, WindowLocation.CenterOwner).GetValueOrDefault())
        return false;
      axis = window.Axis;
      return true;
    }

    private void Cmd_AddNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Disabled until a context is set and while the page itself is disabled.
      e.CanExecute = _context != null && IsEnabled;
    }

    private void Cmd_AddNode_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      int slave;
      int slot;
      // HasNodeFor is checked again after the prompt, so a slot/slave pair that is already listed
      // adds nothing.
      if (PromptForNode(out slave, out slot) && !HasNodeFor(slot, slave))
      {
        DeviceConfigurationBulk startupConfiguration = new DeviceConfigurationBulk(slot, slave, _context.Controller, new uint?(), new uint?());
        startupConfiguration.BindToContext(_context);
        _nodes.Add(new EtherCatConfiguration((ConfigurationBulk)startupConfiguration));
      }
    }

    private void Cmd_AddAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = _context != null && IsEnabled;
    }

    private void Cmd_AddAxis_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      int axis;
      // Returns without change on cancel, when no axis is free, or when the chosen axis is already
      // listed.
      if (!PromptForAxis(out axis) || HasAxis(axis))
        return;
      AxisConfigurationBulk startupConfiguration = new AxisConfigurationBulk(axis, _context.Controller, new uint?(), new uint?());
      startupConfiguration.BindToContext(_context);
      _axes.Add(new EtherCatConfiguration((ConfigurationBulk)startupConfiguration));
    }

    /// <summary>
    /// Only selected entries whose device is not present count, so entries backed by detected
    /// hardware can never be deleted.
    /// </summary>
    private IEnumerable<EtherCatConfiguration> SelectedNodes
    {
      get
      {
        return __listDevices.SelectedItems.OfType<EtherCatConfiguration>().Where<EtherCatConfiguration>((Func<EtherCatConfiguration, bool>) (entry => !entry.IsDevicePresent));
      }
    }

    private void Cmd_DeleteNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Enabled only when at least one deletable entry is selected.
      e.CanExecute = _context != null && SelectedNodes.Count<EtherCatConfiguration>() > 0 && IsEnabled;
    }

    private void Cmd_DeleteNode_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // Iterates over a snapshot because removing entries from _nodes can change the list's
      // SelectedItems during the loop. Clear is called on each entry's configuration before the
      // entry is dropped.
      foreach (EtherCatConfiguration node in SelectedNodes.ToList<EtherCatConfiguration>())
      {
        node.StartupConfiguration.Clear();
        _nodes.Remove(node);
      }
    }

    private IEnumerable<EtherCatConfiguration> SelectedAxes
    {
      get
      {
        // Same filter as SelectedNodes: only selected axis entries with no present device can be
        // deleted.
        return __listAxes.SelectedItems.OfType<EtherCatConfiguration>().Where<EtherCatConfiguration>((Func<EtherCatConfiguration, bool>) (entry => !entry.IsDevicePresent));
      }
    }

    private void Cmd_DeleteAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = _context != null && SelectedAxes.Count<EtherCatConfiguration>() > 0 && IsEnabled;
    }

    private void Cmd_DeleteAxis_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // Snapshot for the same reason as in Cmd_DeleteNode_Execute; each configuration is cleared
      // before its entry is removed from _axes.
      foreach (EtherCatConfiguration axis in SelectedAxes.ToList<EtherCatConfiguration>())
      {
        axis.StartupConfiguration.Clear();
        _axes.Remove(axis);
      }
    }
  }
}
