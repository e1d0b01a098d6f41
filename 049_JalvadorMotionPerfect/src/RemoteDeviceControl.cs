/*
 * Shows the configuration pages of one remote device, found by a path of the form
 * "gatewayConfiguration/address", e.g. "gw/7". MyTool looks up the gateway and device in the app's
 * RemoteDeviceManager and listens to PropertyChanged on both. When the device is initialized it
 * has the control build its page tree, and every 250 ms it queues a refresh of the selected page.
 * When the gateway goes down, MyTool drops the device and rebuilds once the gateway is back. The
 * UI state and the per-component device configuration are saved in the tool's XML. The device
 * configuration is captured on save or reset and applied again after each InitAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Tools.RemoteDevices;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.MotionPerfect
{
  /// <summary>Interaction logic for RemoteDeviceControl.xaml.</summary>
  public partial class RemoteDeviceControl : IToolControl, IHelp, IDeviceControlHost, INavigator<string>
  {
    /// <summary>
    /// Default window is 900 by 600 with manual sizing; the factory receives it as its default
    /// position.
    /// </summary>
    private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 900, fheight = 600 };
    /// <summary>
    /// The one factory shared by every instance; MyTool's constructor uses it for the reference
    /// name and the read-only check.
    /// </summary>
    public static RemoteDeviceControlToolFactory Factory { get; } = new RemoteDeviceControlToolFactory() { IsDriveTool = true, CanOpenOnLayoutRestore = false };

    internal class MyTool : ToolWithPeriodicUpdate<RemoteDeviceControl>
    {
      private IRemoteDevice _device;
      private IRemoteDeviceGateway _gateway;
      public IRemoteDevice Device
      {
        get => _device;
        private set
        {
          // Assigning null leaves _gateway on the old gateway, so ResetDevice keeps it for a later
          // InitAll, and Dispose clears it itself.
          if (_device != value)
          {
            _device = value;
            if (_device != null) _gateway = _device.Gateway;
            // _keyDevice is "Device", the property's own name; the control forwards this as a
            // BaseDevice change.
            NotifyPropertyChanged(_keyDevice);
          }
        }
      }

      public IRemoteDeviceManager RemoteDeviceManager => MPSingletons.App?.RemoteDeviceManager;

      private bool? _deviceInitializationSucceeded;
      /// <summary>
      /// Hides an inherited member with `new`, so code that reaches the tool through its base type
      /// does not see this value.
      /// </summary>
      public new bool? DeviceInitializationSucceeded
      {
        get => _deviceInitializationSucceeded;
        set
        {
          if (_deviceInitializationSucceeded != value)
          {
            _deviceInitializationSucceeded = value;
            NotifyPropertyChanged(nameof(DeviceInitializationSucceeded));
          }
        }
      }

      private ConfigPageItem _selectedPage;
      public ConfigPageItem SelectedPage
      {
        get => _selectedPage;
        set
        {
          if (_selectedPage != value)
          {
            _selectedPage = value;
            NotifyPropertyChanged(nameof(SelectedPage));
          }
        }
      }

      /// <summary>
      /// Comes from the saved UI state, is applied by DelayedActivatePage once pages exist, and
      /// changes whenever SetSelectedItem gets a non-null page.
      /// </summary>
      private int _configuredSelectedTabIndex = 0;
      public int ConfiguredSelectedTabIndex
      {
        get => _configuredSelectedTabIndex;
        set => _configuredSelectedTabIndex = value;
      }

      private List<int> _collapsedTabs = new List<int>();
      public List<int> CollapsedTabIndeces => _collapsedTabs;
      private string _devicePath;
      public string DevicePath => _devicePath;

      /// <summary>
      /// devicePath is both the title and the source of the reference name; InitAll later splits it
      /// at the last '/'.
      /// </summary>
      internal MyTool(RemoteDeviceControl control, string devicePath)
        : base(control, RemoteDeviceControl.Factory, RemoteDeviceControl.Factory.CreateRefName(devicePath))
      {
        _devicePath = devicePath;
        Title = DevicePath;
        // AsyncUpdate runs at this 250 ms period while periodic update is active.
        PeriodicUpdateRateMS = 250L;
        var factory = RemoteDeviceControl.Factory;
        // The tool starts read-only when the factory's settings check for the Modify functionality
        // succeeds; FunctionalityConfigurationChangeHandler updates it later.
        IsReadOnly = factory.IsSettingsChecked(factory.CreateToolName(), factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.Modify));
      }

      /// <summary>
      /// Handlers InitAll has already attached are detached before attaching again, so one
      /// subscription remains; OnHibernate and Dispose remove it.
      /// </summary>
      protected override void OnWakeUp()
      {
        base.OnWakeUp();
        InitAll();
        ((IFunctionalityProvider)base.Factory).OnFunctionalityConfigurationChanged += FunctionalityConfigurationChangeHandler;
        // Each handler is removed before it is added, so repeated wake-ups never stack duplicate
        // subscriptions.
        if (_gateway != null) { _gateway.PropertyChanged -= Device_PropertyChanged; _gateway.PropertyChanged += Device_PropertyChanged; }
        if (Device != null) { Device.PropertyChanged -= Device_PropertyChanged; Device.PropertyChanged += Device_PropertyChanged; }
      }

      protected override void OnHibernate()
      {
        // ResetDevice runs first so it can save the device configuration and unsubscribe while
        // Device is still set.
        ResetDevice();
        base.OnHibernate();
        ((IFunctionalityProvider)base.Factory).OnFunctionalityConfigurationChanged -= FunctionalityConfigurationChangeHandler;
        if (_gateway != null) _gateway.PropertyChanged -= Device_PropertyChanged;
        if (Device != null) Device.PropertyChanged -= Device_PropertyChanged;
      }

      protected override void Dispose()
      {
        if (_gateway != null) _gateway.PropertyChanged -= Device_PropertyChanged;
        if (Device != null) Device.PropertyChanged -= Device_PropertyChanged;
        // Passing null clears the selected page and stops queued actions; the -1 index is ignored
        // because the item is null.
        _control.SetSelectedItem(null, -1);
        ResetDevice();
        _gateway = null;
        base.Dispose();
      }

      private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
      {
        var toolFactory = sender as ToolFactory;
        // Recomputes IsReadOnly from the new accessibility of the Modify functionality.
        IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(toolFactory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.Modify));
      }

      protected override bool ToXml(XElement xeContent, bool userSettings)
      {
        var handled = base.ToXml(xeContent, userSettings);
        // Only user settings carry UI state and device configuration; other saves use the base
        // result alone.
        if (userSettings)
        {
          xeContent.Add(
            new XElement("UIState",
              new XElement("SelectedTabIndex", _configuredSelectedTabIndex),
              new XElement("CollapsedTabIndeces", EnumerableToStringFormatter.Format(CollapsedTabIndeces, ","))
              ));
          // Takes a fresh snapshot. If the device is missing or not initialized, the previous
          // snapshot from FromXML or the last reset is written instead.
          StoreDeviceConfiguration();
          if (_deviceConfiguration != null)
            xeContent.Add(_deviceConfiguration);
          handled = true;
        }
        return handled;
      }

      private const string _keyDevice = "Device";
      private const string _keyModules = "Modules";
      private const string _keyModule = "Module";
      private const string _keyModuleId = "ModuleId";
      private XElement _deviceConfiguration;
      /// <summary>
      /// Applies the saved snapshot. Every device component reads the whole Device element. Each
      /// Module element is matched to a child by comparing its ModuleId attribute with DisplayName,
      /// and ids with no matching child are skipped. It does nothing until a device exists, which
      /// is why InitAll calls it again.
      /// </summary>
      private void RestoreDeviceConfiguration()
      {
        var config = _deviceConfiguration;
        if (config != null && Device != null)
        {
          if (Device.Components != null && Device.Components.Any())
            foreach (var component in Device.Components)
              component.FromXml(config);
          if (Device.Children != null)
          {
            var moduleConfigs = config.Element(_keyModules)?.Elements(_keyModule);
            if (moduleConfigs != null)
              foreach (var moduleConfig in moduleConfigs)
              {
                var moduleId = moduleConfig.GetAttributeValueOrDefault(_keyModuleId, "");
                var module = Device.Children.FirstOrDefault(x => x.DisplayName == moduleId);
                if (module != null && module.Components != null)
                  foreach (var component in module.Components)
                    component.FromXml(moduleConfig);
              }
          }
        }
      }

      /// <summary>
      /// Writes each component under its DisplayName, then one Module element per child. The stored
      /// snapshot is replaced only when IsInitialized is true.
      /// </summary>
      private void StoreDeviceConfiguration()
      {
        var device = Device;
        if (device != null && device.IsInitialized == true)
        {
          var deviceConfiguration = new XElement(_keyDevice);
          if (device.Components != null && device.Components.Any())
            foreach (var component in device.Components)
              deviceConfiguration.Add(component.ToXml(component.DisplayName));
          if (device.Children != null && device.Children.Any())
          {
            var moduleConfigurations = new XElement(_keyModules);
            deviceConfiguration.Add(moduleConfigurations);
            foreach (var module in device.Children)
            {
              var moduleConfiguration = new XElement(_keyModule, new XAttribute(_keyModuleId, module.DisplayName));
              moduleConfigurations.Add(moduleConfiguration);
              if (module.Components != null)
                foreach (var component in module.Components)
                  moduleConfiguration.Add(component.ToXml(component.DisplayName));
            }
          }
          _deviceConfiguration = deviceConfiguration;
        }
      }

      protected override void FromXML(XElement xeToolContent, bool userSettings)
      {
        base.FromXML(xeToolContent, userSettings);
        if (userSettings)
        {
          // Cleared even when UIState is absent, so stale collapsed indices from a previous load
          // never carry over.
          CollapsedTabIndeces.Clear();
          var xeUIState = xeToolContent.Element("UIState");
          if (xeUIState != null)
          {
            _configuredSelectedTabIndex = xeUIState.GetValueOrDefault<int>("SelectedTabIndex", 0);
            var indecesAsString = xeUIState.GetValueOrDefault<string>("CollapsedTabIndeces", string.Empty);
            if (!string.IsNullOrEmpty(indecesAsString))
              CollapsedTabIndeces.AddRange(StringToEnumerableReader.TryReadIntegers(indecesAsString, ','));
          }

          // Null when no Device element was saved; RestoreDeviceConfiguration then does nothing.
          _deviceConfiguration = xeToolContent.Element(_keyDevice);
          RestoreDeviceConfiguration();
        }
      }

      private bool _initAllReentrancy;
      /// <summary>
      /// Resolves gateway and device from DevicePath, rewires handlers and builds pages. The flag
      /// makes nested calls, such as one from a PropertyChanged raised during setup, return at
      /// once.
      /// </summary>
      public void InitAll()
      {
        if (_initAllReentrancy)
          return;
        try
        {
          _initAllReentrancy = true;
          string gatewayConfig = string.Empty;
          int deviceAddress = -1;
          // "gw/7" gives gatewayConfig "gw" and address 7. A non-numeric or empty tail leaves the
          // address at -1. With no '/', gatewayConfig stays empty.
          var lastSlashIndex = DevicePath.LastIndexOf('/');
          if (lastSlashIndex >= 0)
          {
            gatewayConfig = DevicePath.Substring(0, lastSlashIndex);
            int i = -1;
            if (lastSlashIndex < DevicePath.Length && int.TryParse(DevicePath.Substring(lastSlashIndex + 1), out i))
              deviceAddress = i;
          }

          // Unsubscribe before the lookup so the old objects stop calling in, even if the lookup
          // replaces them.
          if (Device != null)
            Device.PropertyChanged -= Device_PropertyChanged;
          if (_gateway != null)
            _gateway.PropertyChanged -= Device_PropertyChanged;

          // With an empty gateway part, Device and _gateway keep their previous values and are
          // subscribed again below.
          if (!string.IsNullOrEmpty(gatewayConfig))
          {
            // Gateways are matched by exact Configuration text and devices by Address; when
            // nothing matches, Device becomes null.
            var gateway = RemoteDeviceManager?.Gateways.FirstOrDefault(g => g != null && g.Configuration == gatewayConfig);
            var device = gateway != null ? gateway.Devices.FirstOrDefault(d => d != null && d.Address == deviceAddress) : null;
            _gateway = gateway;
            Device = device;
          }
          if (_gateway != null)
            _gateway.PropertyChanged += Device_PropertyChanged;

          if (Device == null)
          {
            // Without a device, AsyncUpdate stays idle and OnDeviceInitialized is not called.
            DeviceInitializationSucceeded = false;
          }
          else
          {
            Device.PropertyChanged += Device_PropertyChanged;
            DeviceInitializationSucceeded = Device.IsInitialized;
            // Pages are built only if IsInitialized was true; the control checks the flag itself.
            _control.OnDeviceInitialized();
            // Runs after the pages exist, so components get their saved settings once their views
            // are created.
            RestoreDeviceConfiguration();
          }
        }
        finally { _initAllReentrancy = false; }
      }

      private bool _resetDeviceReentrancy;
      /// <summary>
      /// Saves the configuration, unsubscribes, stops polling and queued actions, then drops
      /// Device; the flag blocks re-entry from PropertyChanged raised on the way.
      /// </summary>
      private void ResetDevice()
      {
        if (_resetDeviceReentrancy)
          return;
        try
        {
          _resetDeviceReentrancy = true;
          if (Device != null)
          {
            if (_gateway != null)
              _gateway.PropertyChanged -= Device_PropertyChanged;
            Device.PropertyChanged -= Device_PropertyChanged;
            StoreDeviceConfiguration();
          }
          DeactivatePeriodicUpdate();
          StopActions();
          Device = null;
        }
        finally
        {
          // Set in finally so AsyncUpdate stops even if a step above throws.
          DeviceInitializationSucceeded = false;
          _resetDeviceReentrancy = false;
        }
      }

      public void StopActions()
      {
        AsyncHelper.ClearActionList();
      }

      /// <summary>
      /// Polls only while initialization succeeded. A full update is queued with priority 0 and an
      /// ordinary one with -1.
      /// </summary>
      public override void AsyncUpdate(bool fullUpdate)
      {
        if (DeviceInitializationSucceeded == true)
        {
          this._control.UpdateValuesVisibility();
          AsyncHelper.AddAction(context => SyncUpdate(context, fullUpdate), fullUpdate ? 0 : -1);
        }
      }
      /// <summary>
      /// Runs inside AsyncHelper with its communications context; with no selected page there is
      /// nothing to refresh.
      /// </summary>
      private void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
      {
        if (SelectedPage != null)
          SelectedPage.SyncUpdate(context, fullUpdate);
      }

      private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        // Reacts only to IsInitialized changes raised by the current gateway.
        if (e.PropertyName == nameof(IBaseModule.IsInitialized) && sender == _gateway)
        {
          // Copying a non-true state at once stops AsyncUpdate right away, before the dispatcher
          // work runs.
          if (_gateway.IsInitialized != true)
            DeviceInitializationSucceeded = _gateway.IsInitialized;

          // Reset and InitAll rebuild UI pages, so they run on the control's dispatcher and log
          // any exception instead of throwing.
          _control.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
          {
            try
            {
              if (Device != null && _gateway != null)
              {
                // Gateway down: drop the device and save its configuration.
                if (_gateway.IsInitialized != true)
                  ResetDevice();
              }
              if (_gateway != null)
              {
                // Gateway up: look the device up again and rebuild pages.
                if (_gateway.IsInitialized == true)
                  InitAll();
              }
            }
            catch (Exception exc) { Logger.LogMessage(LogMessageType.Error, exc.Message, exc); }
          }));
        }
        else if (e.PropertyName == nameof(IRemoteDeviceGateway.Configuration) || e.PropertyName == nameof(IRemoteDevice.Address))
        {
          // The gateway configuration or device address changed, so the path is rebuilt from the
          // live values. _devicePath takes what CreateRefName returns, and InitAll parses that on
          // its next run.
          if (Device != null && Device.Gateway != null && Device.Gateway.Configuration != null)
          {
            _devicePath = RemoteDeviceControl.Factory.CreateRefName(string.Format("{0}/{1}", Device.Gateway.Configuration, Device.Address));
            _control.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
              try
              {
                // Title is set on the UI thread from the new path.
                Title = _devicePath;
              }
              catch (Exception exc) { Logger.LogMessage(LogMessageType.Error, exc.Message, exc); }
            }));
          }
        }
      }
    }

    /// <summary>
    /// Creates one control per device path string and ties the tools to the Modify functionality.
    /// </summary>
    public class RemoteDeviceControlToolFactory : ToolFactoryWithParam<RemoteDeviceControl, string>
    {
      public RemoteDeviceControlToolFactory()
        : base(_defaultPosition, displayName => new RemoteDeviceControl(displayName), KnownFunctionalities.Modify)
      {
        // Registers the tool under the "External Device" name in the Tools functionality path.
        RegisterFunctionality(CreateToolName(), "External Device", "External Device", SharedLibrary.Themes.IconSet.UnderConstruction16, FunctionalityPath.Tools);
      }

      public override ConnectionState GetRequiredState(string toolName)
      {
        // Asks for Disconnected for every tool name.
        return ConnectionState.Disconnected;
      }
    }

    private MyTool _tool;
    public ITool Tool => _tool;
    public System.Windows.IInputElement DefaultFocusedElement => null;
    /// <summary>
    /// Uses the page host's keyword when it provides one, else the general tools keyword.
    /// </summary>
    public string HelpKeyword => (_pageHost as IHelp)?.HelpKeyword is string helpKeyword && helpKeyword != null ? helpKeyword : "MotionPerfect/Tools";
    public IDevicePageHostControl Host => _pageHost;

    /// <summary>
    /// Builds only the XAML; no tool is created, so _tool stays null.
    /// </summary>
    public RemoteDeviceControl()
    {
      InitializeComponent();
    }
    /// <summary>
    /// The tool exists and is subscribed before InitializeComponent runs.
    /// </summary>
    public RemoteDeviceControl(string devicePath)
    {
      _tool = new MyTool(this, devicePath);
      _tool.PropertyChanged += _tool_PropertyChanged;
      InitializeComponent();
    }

    private void _tool_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(MyTool.Device))
        NotifyPropertyChanged(nameof(BaseDevice));
    }

    public IBaseDevice BaseDevice => _tool.Device;
    /// <summary>
    /// Builds the page tree: a root page for the device, one child page per device component, then
    /// a root per module with its component pages. Finally it restores the saved tab and collapsed
    /// state.
    /// </summary>
    private void OnDeviceInitialized()
    {
      if (!_tool.DeviceInitializationSucceeded.GetValueOrDefault())
        return;
      try
      {
        _pageHost.ResetPages();
        var device = _tool.Device;
        if (device != null)
        {
          var configPage = _pageHost.AddConfigPage(device, device, new DevicePageRoot(device, device.Gateway));
          if (device.Components != null && device.Components.Any())
            foreach (var component in device.Components)
              _pageHost.AddConfigPage(component, device, component.CreateView(_pageHost), parent: configPage);
          if (device.Children != null && device.Children.Any())
            foreach (var module in device.Children)
            {
              var modulePage = _pageHost.AddConfigPage(module, module, new DevicePageRoot(module, device.Gateway));
              if (module.Components != null && module.Components.Any())
                foreach (var component in module.Components)
                  try { _pageHost.AddConfigPage(component, module, component.CreateView(_pageHost), parent: modulePage); }
                  catch (Exception exc) { Logger.LogMessage(LogMessageType.Error, exc.Message, exc); }
            }
          // The tab index and collapsed list come from the saved UI state or from later user
          // changes.
          _pageHost.DelayedActivatePage(_tool.ConfiguredSelectedTabIndex, _tool.CollapsedTabIndeces);
        }
      }
      catch (Exception exc)
      {
        Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
      }
    }

    private void UpdateValuesVisibility()
    {
      if (_tool.SelectedPage != null)
        _tool.SelectedPage.UpdateValuesVisibility();
    }

    /// <summary>
    /// Queued actions for the old page are cleared before switching, so no stale SyncUpdate touches
    /// the new page.
    /// </summary>
    public void SetSelectedItem(ConfigPageItem newSelectedItem, int index)
    {
      _tool.StopActions();
      _tool.SelectedPage = newSelectedItem;
      // A null selection leaves the remembered tab index unchanged.
      if (newSelectedItem != null)
        _tool.ConfiguredSelectedTabIndex = index;
    }

    /// <summary>
    /// Replaces the persisted collapsed list; null leaves it empty.
    /// </summary>
    public void UpdatePages(IEnumerable<int> collapsedPagesIndeces)
    {
      _tool.CollapsedTabIndeces.Clear();
      if (collapsedPagesIndeces != null)
        _tool.CollapsedTabIndeces.AddRange(collapsedPagesIndeces);
    }

    /// <summary>
    /// Navigation calls go to the page host through its INavigator&lt;string&gt; interface.
    /// </summary>
    public bool IsTarget(object container, string target) => (_pageHost as INavigator<string>).IsTarget(container, target);

    public bool NavigateTo(string target) => (_pageHost as INavigator<string>).NavigateTo(target);

    public bool NavigateTo(string target, object parameter) => (_pageHost as INavigator<string>).NavigateTo(target, parameter);
  }
}
