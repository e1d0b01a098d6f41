/*
 * Implements the per-window tool behind an MSBus device control: it finds the device for one MSBus
 * address and prepares it for display. It also keeps the UI state that is saved with user
 * settings. OnWakeUp starts InitDeviceInfo, which queues one action on AsyncHelper. That action
 * finds the module by slot, then the device either directly under an MSBusModuleControl or through
 * a coupler, and initializes each level that is not yet initialized. It then posts
 * OnDeviceInitialized to the control's dispatcher. After a successful start, periodic updates
 * every 250 ms queue SyncUpdate for the selected page only. OnHibernate and ResetDriveInfo undo
 * this state.
 */
using System.Windows;

namespace Jalvador.PlugIns.JalraZo
{
    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.MS_BUS;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Functionalities;
    using Jalvador.SharedLibrary.Modules.Views;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    #region UserControl

    public partial class MSBusDeviceControl
    {
        #region tool
        /// <summary>
        /// Tool state for one MSBusDeviceControl: the resolved device, its parent module, the IO
        /// context, the initialization result and the persisted tab and layout state.
        /// </summary>
        internal class MyTool : ToolWithPeriodicUpdate<MSBusDeviceControl>
        {
            /// <summary>
            /// Shared with the control: FromXML appends to it, the control's UpdatePages replaces
            /// its contents, and OnDeviceInitialized hands it to the page host.
            /// </summary>
            private List<int> _collapsedTabs = new List<int>();
            #region construction
            /// <summary>
            /// The reference name comes from the combined address, so each MSBus address gets its
            /// own tool identity from the shared factory.
            /// </summary>
            internal MyTool(MSBusDeviceControl control, MSBusDeviceAddress address)
                : base(control, MSBusDeviceControl.Factory, MSBusDeviceControl.Factory.CreateRefName(address.CombinedAddress))
            {
                Address = address;
                Title = string.Format(JalraZo.Properties.Localizable.StrMSBus_Device_0_, Address.ToString());

                // Built once per tool and reused; ResetDriveInfo only clears it and InitDeviceInfo
                // fills it again from the resolved device.
                _IOContext = new IntelligentDeviceIOContext(Controller, AsyncHelper);
                _IOContext.Analog.DisplayVertically = true;

                PeriodicUpdateRateMS = 250; // ms

                // Gives the starting read-only state. FunctionalityConfigurationChangeHandler
                // recomputes it from the same DeviceCommunicationEM key whenever the configuration
                // changes.
                IsReadOnly = MSBusDeviceControl.Factory.IsSettingsChecked(
                    MSBusDeviceControl.Factory.CreateToolName(),
                    MSBusDeviceControl.Factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.DeviceCommunicationEM));
            }

            /// <inheritdoc />
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // Each wake-up resolves the device again with remote and force both false.
                InitDeviceInfo(false, false);
                // Paired with the unsubscription in OnHibernate, so a hibernating tool does not
                // react to configuration changes.
                Factory.OnFunctionalityConfigurationChanged += FunctionalityConfigurationChangeHandler;
            }

            /// <inheritdoc />
            protected override void OnHibernate()
            {
                // Stops periodic updates and drops queued actions before base hibernation runs.
                ResetDriveInfo();
                Factory.OnFunctionalityConfigurationChanged -= FunctionalityConfigurationChangeHandler;
                base.OnHibernate();
            }

            /// <inheritdoc />
            protected override void Dispose()
            {
                // Clears the control's pages before base disposal.
                _control.__pageHost.ResetPages();
                base.Dispose();
            }

            private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
            {
                var factory = sender as ToolFactory;
                IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(
                    factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.DeviceCommunicationEM));
            }
            #endregion construction

            #region settings

            /// <summary>
            /// The value equals the SelectedTabIndex property name, so it serves both as the XML
            /// element name and as the change notification name.
            /// </summary>
            private const string _keySelectedTabIndex = @"SelectedTabIndex";

            /// <summary>
            /// Used as the XML element name and as the DescriptionHeight change notification name.
            /// </summary>
            private const string _keyDescriptionHeight = @"DescriptionHeight";

            private IntelligentDeviceIOContext _IOContext;

            /// <summary>
            /// 200 pixels; used when the saved height is missing, empty or cannot be converted.
            /// </summary>
            private static GridLength _defaultDescriptionHeight = new GridLength(200);
            /// <summary>
            /// Round-trips DescriptionHeight through invariant strings, e.g. a 200 pixel height is
            /// written as "200" and read back as the same length.
            /// </summary>
            private static GridLengthConverter _convGridLength = new GridLengthConverter();

            private GridLength _descriptionHeight = _defaultDescriptionHeight;

            public IntelligentDeviceIOContext IOContext => _IOContext;
            public GridLength DescriptionHeight
            {
                get => _descriptionHeight;
                set
                {
                    // Setting an equal value raises no notification.
                    if (_descriptionHeight == value) { return; }
                    _descriptionHeight = value;
                    NotifyPropertyChanged(_keyDescriptionHeight);
                }
            }

            /// <inheritdoc />
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                // Returns the base result when only non-user settings are written; writing user
                // settings always returns true.
                var res = base.ToXml(xeContent, userSettings);
                if (userSettings)
                {
                    // save the ui related info
                    xeContent.Add(
                        new XElement("UIState",
                            new XElement(_keySelectedTabIndex, SelectedTabIndex),
                            new XElement(_keyDescriptionHeight, _convGridLength.ConvertToInvariantString(DescriptionHeight)),
                            new XElement("CollapsedTabIndeces", Jalvador.BaseLib.EnumerableToStringFormatter.Format(CollapsedTabIndeces, ","))));
                    res = true;
                }

                return res;
            }

            /// <inheritdoc />
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (userSettings)
                {
                    // Without a UIState element, every UI value keeps its current state.
                    var xeUIState = xeToolContent.Element("UIState");
                    if (xeUIState != null)
                    {
                        var tmp = xeUIState.GetValueOrDefault(_keyDescriptionHeight, default(string));
                        // A missing or empty value, or a null conversion result, falls back to the
                        // 200 pixel default.
                        DescriptionHeight = string.IsNullOrEmpty(tmp) ? _defaultDescriptionHeight :
                            (System.Windows.GridLength)(_convGridLength.ConvertFromInvariantString(tmp) ?? _defaultDescriptionHeight);
                        // A missing index gives the first tab, 0.
                        SelectedTabIndex = xeUIState.GetValueOrDefault(_keySelectedTabIndex, 0);

                        var collapsed = xeUIState.GetValueOrDefault("CollapsedTabIndeces", string.Empty);
                        if (!string.IsNullOrEmpty(collapsed))
                        {
                            // Appends to the existing list without clearing it first.
                            CollapsedTabIndeces.AddRange(Jalvador.BaseLib.StringToEnumerableReader.TryReadIntegers(collapsed, ','));
                        }
                    }
                }
            }
            #endregion settings

            #region properties
            public MSBusDeviceAddress Address { get; }

            private MSBusDeviceBase _device;
            public MSBusDeviceBase Device => _device;

            private IModuleControl _parentModule;
            public IModuleControl ParentModule => _parentModule;

            /// <summary>
            /// Three states: null means not resolved yet (set by ResetDriveInfo), true means the
            /// device is ready, false means resolution failed.
            /// </summary>
            private bool? _deviceInitializationSucceeded = null;
            public bool? DeviceInitializationSucceeded
            {
                get => _deviceInitializationSucceeded;
                set
                {
                    if (_deviceInitializationSucceeded != value)
                    {
                        _deviceInitializationSucceeded = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            private int _selectedTabIndex = 0;
            public int SelectedTabIndex
            {
                get => _selectedTabIndex;
                set
                {
                    if (_selectedTabIndex != value)
                    {
                        _selectedTabIndex = value;
                        // Notifies under the constant, which matches this property's name.
                        NotifyPropertyChanged(_keySelectedTabIndex);
                    }
                }
            }

            /// <summary>
            /// The only page that SyncUpdate forwards to; the control sets it through
            /// SetSelectedItem.
            /// </summary>
            private ConfigPageItem _selectedPage;
            /// <summary>
            /// Selected <see cref="ConfigPageItem"/> tabpage
            /// </summary>
            public ConfigPageItem SelectedPage
            {
                get => _selectedPage;
                set
                {
                    if (_selectedPage != value)
                    {
                        _selectedPage = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            /// <summary>
            /// Collapsed tabpage indices
            /// </summary>
            public List<int> CollapsedTabIndeces
            {
                // Read-only reference; callers change the list in place.
                get => _collapsedTabs;
            }

            private bool _displayChangedValuesOnly;
            public bool DisplayChangedValuesOnly
            {
                get => _displayChangedValuesOnly;
                set
                {
                    if (_displayChangedValuesOnly != value)
                    {
                        _displayChangedValuesOnly = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            // do not update the values on the pages because the pages are active and could trigger async functions
            // while no sync call is allowed.
            public bool StopAutoUpdate { get; set; } = true;
            #endregion properties

            /// <summary>
            /// Initialize the communication.
            /// </summary>
            public void InitDeviceInfo(bool remote = false, bool force = false)
            {
                // Resetting first stops old periodic updates and empties the action queue before
                // the new lookup is queued.
                ResetDriveInfo();
                // The lookup runs inside a queued action that receives the communications context
                // oc used by every initialization call.
                AsyncHelper.AddAction(oc =>
                {
                    try
                    {
                        var ctrl = Controller;
                        // Axes are refreshed before Modules is searched for the address slot.
                        ctrl.UpdateAxes(oc);

                        // Get modules control of the MSBus
                        var module = ctrl.Modules.FirstOrDefault(m => m.Slot == Address.SlotIndex);
                        // No module in the addressed slot means there is nothing to show.
                        if (module == null)
                        {
                            DeviceInitializationSucceeded = false;
                            return;
                        }

                        var moduleControl = module.Control;
                        if (moduleControl == null)
                        {
                            DeviceInitializationSucceeded = false;
                            return;
                        }
                        // The module is initialized only when it is not already; remote and force
                        // come from the caller.
                        if (!moduleControl.IsInitialized.GetValueOrDefault(false))
                        {
                            moduleControl.Initialize(remote, force, oc);
                        }

                        MSBusDeviceBase dev = null;
                        IModuleControl parent = null;

                        // First path: an MSBusModuleControl holds the devices directly, matched by
                        // DevicePosition. Second path: a nonzero coupler address leads through a
                        // coupler. If neither applies, dev stays null and the finally block
                        // reports failure.
                        if (moduleControl is MSBusModuleControl microSLSModule)
                        {
                            parent = microSLSModule;
                            // Checked again after the Initialize call above, because
                            // initialization may not have succeeded.
                            if (microSLSModule.IsInitialized.GetValueOrDefault(false))
                            {
                                dev = microSLSModule.Children.FirstOrDefault(d => d.Position == Address.DevicePosition);
                            }
                        }
                        else if (Address.CouplerAddress != 0)
                        {
                            // Get coupler control on module
                            var coupler = moduleControl.Children?.OfType<IIntelligentDevice>()?.FirstOrDefault(d => d.Address == Address.CouplerAddress);
                            if (coupler == null)
                            {
                                DeviceInitializationSucceeded = false;
                                return;
                            }
                            if (!coupler.IsInitialized.GetValueOrDefault(false))
                            {
                                coupler.Initialize(remote, force, oc);
                            }

                            if (coupler.IsInitialized.GetValueOrDefault(false))
                            {
                                // A coupler without an MSBusCouplerDeviceExtension cannot carry
                                // MSBus devices.
                                if (!(coupler.DeviceExtension is MSBusCouplerDeviceExtension couplerExtension))
                                {
                                    DeviceInitializationSucceeded = false;
                                    return;
                                }
                                // The extension is initialized on every resolution before its
                                // children are searched.
                                couplerExtension.Initialize(oc);

                                // Get MSBus sub device control on coupler
                                dev = coupler.Children?.OfType<MSBusDeviceOnCoupler>()?.FirstOrDefault(d => d.Position == Address.DevicePosition);
                                parent = coupler;
                            }
                        }

                        if (dev != null)
                        {
                            if (!dev.IsInitialized.GetValueOrDefault(false))
                            {
                                // The device itself is always initialized with remote and force
                                // false, whatever the caller passed.
                                dev.Initialize(false, false, oc);
                            }

                            // Device and ParentModule are published even if the device stays
                            // uninitialized; in that case the flag remains null and the finally
                            // block turns it into false.
                            _device = dev;
                            _parentModule = parent;
                            NotifyPropertyChanged(nameof(ParentModule));
                            NotifyPropertyChanged(nameof(Device));

                            if (_device.IsInitialized.GetValueOrDefault(false))
                            {
                                // The IO context is filled before success is reported. Periodic
                                // updates then start, and AsyncUpdate(true) requests an immediate
                                // full refresh.
                                _IOContext.InitFromDevice(_device);

                                DeviceInitializationSucceeded = true;

                                ActivatePeriodicUpdate();
                                AsyncUpdate(true);
                            }
                        }
                    }
                    finally
                    {
                        // Each early return and each path that never reaches success leaves null
                        // here, which becomes false, so the control always sees a definite result.
                        if (!DeviceInitializationSucceeded.HasValue) { DeviceInitializationSucceeded = false; }
                        // Posted asynchronously to the control's UI dispatcher, which rebuilds the
                        // pages after every attempt, failed ones included.
                        _control.Dispatcher.BeginInvoke((Action)_control.OnDeviceInitialized);
                    }
                });
            }

            /// <summary>
            /// Order matters: periodic updates stop first and the flag goes back to null, so
            /// AsyncUpdate queues nothing more. Only then are pending actions cleared and the
            /// device references dropped.
            /// </summary>
            private void ResetDriveInfo()
            {
                DeactivatePeriodicUpdate();
                DeviceInitializationSucceeded = null;
                StopAutoUpdate = true;
                AsyncHelper.ClearActionList();
                _IOContext.Clear();
                _parentModule = null;
                NotifyPropertyChanged(nameof(ParentModule));
                _device = null;
                NotifyPropertyChanged(nameof(Device));
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                // Both null (still resolving) and false (failed) skip the update.
                if (DeviceInitializationSucceeded == true)
                {
                    _control.UpdateValuesVisibility();
                    // Full updates pass 0 as the second argument to AddAction and periodic ones
                    // pass -1.
                    AsyncHelper.AddAction(ctx => SyncUpdate(ctx, fullUpdate), fullUpdate ? 0 : -1);
                }
            }

            private void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
            {
                // Without a selected page, nothing is read from the device.
                if (SelectedPage != null)
                {
                    SelectedPage.SyncUpdate(context, fullUpdate);
                }
            }

            public void UpdateStatus(ICommunicationsContext context, bool fullUpdate)
            {
                // Before a device is resolved, the IO context holds no device data and the call
                // does nothing.
                if (Device == null) { return; }

                _IOContext.SyncUpdate(context, fullUpdate);
            }
        }
        #endregion tool
    }
    #endregion UserControl
}
