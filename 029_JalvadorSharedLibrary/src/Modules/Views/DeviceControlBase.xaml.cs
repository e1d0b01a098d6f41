/*
 * Hosts a device's configuration pages in a WPF list where parent entries can be collapsed, with
 * back/forward navigation history and a popup warning when the device needs a restart. Pages are
 * registered through AddConfigPage as roots or children. DelayedActivatePage then flattens them
 * into AllItems, and the Host stores AllItems indices for the selected page and for collapsed
 * parents. Selection moves from the list box through OnSelectedPageChanged to the Host and into
 * the history. A name-based activation that finds no page can be held until DelayedActivatePage
 * runs. Setting Host links this control to the host's BaseDevice, whose NeedRestart changes drive
 * the popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;                                                  
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Modules.Views
{
    /// <summary>
    /// Interaction logic for DeviceControlBase.xaml
    /// </summary>
    public partial class DeviceControlBase : UserControl, INavigator<string>, IDevicePageHostControl, INotifyPropertyChanged, IHelp
    {
        #region Private Fields
        public const string _keySelectedTabIndex = "SelectedTabIndex";
        public const string _keyCollapsedTabs = "CollapsedTabIndeces";

        /// <summary>
        /// A change of Host goes through OnPropertyChanged, which moves this control's
        /// PropertyChanged subscription from the old host to the new one.
        /// </summary>
        public static readonly DependencyProperty HostProperty =
            DependencyProperty.Register("Host", typeof(IDeviceControlHost), typeof(DeviceControlBase),
            new FrameworkPropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Pending activation request saved by ActivateTabByName when the lookup fails and delayed
        /// activation is allowed; DelayedActivatePage consumes it and resets it.
        /// </summary>
        string _requestedTabPage = string.Empty;
        IIntelligentDevice _requestedDeviceRoot = null;
        /// <summary>
        /// Only top-level items. _allItems is the flattened list of roots and their children that
        /// all index-based lookups use.
        /// </summary>
        ObservableCollection<ConfigPageItem> _rootItems = new ObservableCollection<ConfigPageItem>();
        ObservableCollection<ConfigPageItem> _allItems = new ObservableCollection<ConfigPageItem>();
        ConfigPageItem _selectedPage;
        ObservableCollection<ConfigPageItem> _navigationHistory = new ObservableCollection<ConfigPageItem>();
        /// <summary>
        /// Index of the current entry in _navigationHistory; -1 means the history is empty.
        /// </summary>
        int _navigationHistoryPos = -1;
        /// <summary>
        /// Set while NavigateForward or NavigateBackward runs, so selections made during them are
        /// not recorded as new history entries.
        /// </summary>
        bool _ignoreNavigation;
        IBaseDevice _currentDevice;
        DispatcherTimer _timer;
        private bool _isPopupOpen;
        #endregion Private Fields

        #region Public Methods
        public DeviceControlBase()
        {
            InitializeComponent();
            _timer = new DispatcherTimer();
            // Hover delay before the restart popup is checked; see Button_MouseEnter and
            // _timer_Tick.
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += _timer_Tick;
        }
        /// <summary>
        /// Clears the pages and disposed of the page items.
        /// </summary>
        public void ResetPages()
        {
            if (Host != null)
            {
                // The Host's selection is cleared first, with index -1, before the items it may
                // reference are disposed.
                Host.SetSelectedItem(null, -1);
            }
            foreach (var tabItem in _rootItems)
            {
                try
                {
                    // Disposing a root also disposes its children, so child items in AllItems are
                    // not disposed separately here.
                    tabItem.Dispose();
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Debug, exc.Message, exc);
                }
            }
            _rootItems.Clear();
            AllItems.Clear();
            _navigationHistory.Clear();
            _navigationHistoryPos = -1;
        }
        /// <summary>
        /// Determine if the page exists in the Tabs
        /// </summary>
        /// <param name="page">The IIntelligentDeviceConfigPage object to find</param>
        /// <returns>ConfigPageItem object</returns>
        public ConfigPageItem HasPage(IBaseDeviceConfigPage page)
        {
            // Returns the item wrapping the page, or null. Because it searches AllItems, it finds
            // nothing until DelayedActivatePage has filled that list.
            return _allItems.FirstOrDefault(p => p.IsInstanceOf(page));
        }

        /// <summary>
        /// Puts extension properties into the native list for one group and returns them as a
        /// DevicePropertyGroup. Only extension properties whose GroupName equals knownGroupName and
        /// that are Showable take part. Each one is AddRef'd and replaces a native property with
        /// the same ID, which is removed and disposed; if there is none it is simply appended.
        /// Example: native IDs {1,2} and a matching extension ID 2 give {1, extension 2}, and the
        /// old 2 is disposed. With removeExtensionProperties the merged entries also leave
        /// extensionProperties.
        /// </summary>
        public static DevicePropertyGroup MergePropertyGroup(string knownGroupName, string displayName,
            IList<IIntelligentDeviceProperty> nativeProperties, IList<IIntelligentDeviceProperty> extensionProperties, bool removeExtensionProperties)
        {
            if (extensionProperties != null)
            {
                // Iterates a copy so that removing entries from extensionProperties inside the
                // loop is allowed.
                foreach (var extendedProperty in extensionProperties.ToList())
                {
                    if (extendedProperty.GroupName == knownGroupName && extendedProperty.Showable)
                    {
                        // Takes an extra reference because the property is now also held by the
                        // native list.
                        extendedProperty.AddRef();
                        var existingProperty = nativeProperties.FirstOrDefault(p => p.ID == extendedProperty.ID);
                        if (existingProperty != null)
                        {
                            nativeProperties.Remove(existingProperty);
                            existingProperty.Dispose();
                        }
                        nativeProperties.Add(extendedProperty);
                        if (removeExtensionProperties)
                        {
                            extensionProperties.Remove(extendedProperty);
                        }
                    }
                }
            }
            return new DevicePropertyGroup(displayName, nativeProperties);
        }

        /// <summary>
        /// Looks the page up by reference in AllItems, selects it and returns its view, creating
        /// the view on first use. Returns null when the page is not listed.
        /// </summary>
        public UIElement ActivatePage(IBaseDeviceConfigPage page)
        {
            foreach (var item in AllItems)
            {
                if (item.Page == page)
                {
                    SetSelectedItem(item);
                    return item.View;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields the Page of every AllItems entry in list order; see _PageEnumerator.
        /// </summary>
        public IEnumerator<IBaseDeviceConfigPage> PageEnumerator
        {
            get { return new _PageEnumerator(this); }
        }

        public bool ActivateTabByName(string pageName, bool allowDelayedActivation, IIntelligentDevice requestedDeviceRoot)
        {
            // With neither a name nor a device, the first root is selected and the call always
            // reports success.
            if (string.IsNullOrWhiteSpace(pageName) && (requestedDeviceRoot == null))
            {
                SetSelectedItem(_rootItems.FirstOrDefault());
                return true;
            }
            // A null device matches every item, and an empty name matches the first item of that
            // device.
            var item = GetConfigurationPageByName(pageName, requestedDeviceRoot);
            if (item != null)
            {
                SetSelectedItem(item);
                return true;
            }
            // Only the last unresolved request is kept; a later one overwrites it.
            if (allowDelayedActivation)
            {
                _requestedTabPage = pageName;
                _requestedDeviceRoot = requestedDeviceRoot;
            }
            return false;
        }
        /// <summary>
        /// Activate a tab by name after a delay
        /// </summary>
        /// <param name="pageIndex"></param>
        public void DelayedActivatePage(int pageIndex, IEnumerable<int> collapsedIndeces)
        {
            // Flattens one level: each root is followed by its direct children. Example: roots A
            // (children A1, A2) and B give indices A=0, A1=1, A2=2, B=3. These are the indices
            // pageIndex and collapsedIndeces refer to.
            foreach (var tabItem in _rootItems)
            {
                AllItems.Add(tabItem);
                if (tabItem.Children != null)
                {
                    foreach (var child in tabItem.Children)
                    {
                        AllItems.Add(child);
                    }
                }
            }

            // The stored index is used only when no name-based request is pending; out-of-range
            // values are ignored.
            if (string.IsNullOrWhiteSpace(_requestedTabPage) && (_requestedDeviceRoot == null))
            {
                if ((pageIndex >= 0) && (pageIndex < AllItems.Count))
                {
                    SetSelectedItem(AllItems.ElementAt(pageIndex));
                }
            }
            else
            {
                // Passes false so that a request that still cannot be resolved is not saved again,
                // and then clears it.
                ActivateTabByName(_requestedTabPage, false, _requestedDeviceRoot);
                _requestedTabPage = string.Empty;
                _requestedDeviceRoot = null;
            }
            if (collapsedIndeces != null)
            {
                // Entries that are out of range or have no children are skipped. Each collapse
                // triggers UpdatePages through IsExpanded.
                foreach (int collapsedIndex in collapsedIndeces.ToList())
                {
                    if ((collapsedIndex >= 0) && (collapsedIndex < AllItems.Count))
                    {
                        if (AllItems[collapsedIndex].HasChild)
                        {
                            AllItems[collapsedIndex].IsExpanded = false;
                        }
                    }
                }
            }
        }

        private void SetSelectedItem(ConfigPageItem newSelectedItem)
        {
            // Expands a child's parent so that the child passes the collection view filter and is
            // visible when selected.
            if (newSelectedItem != null && newSelectedItem.Parent != null)
            {
                newSelectedItem.Parent.IsExpanded = true;
            }
            if (Host != null)
            {
                // IndexOf yields -1 for null or for an item not in AllItems.
                Host.SetSelectedItem(newSelectedItem, AllItems.IndexOf(newSelectedItem));
            }
        }

        public void UpdatePages()
        {
            // Refreshing the view re-runs OnCollectionViewSourceFilter, which shows or hides
            // children according to their parent's IsExpanded.
            var cvsPages = __lbConfigPages.TryFindResource("cvsPages");
            if (cvsPages != null)
            {
                if (cvsPages is CollectionViewSource)
                {
                    (cvsPages as CollectionViewSource).View.Refresh();
                }
            }
            if (Host != null)
            {
                // Reports the AllItems indices of collapsed parents, the same indices
                // DelayedActivatePage later receives as collapsedIndeces. The query is deferred
                // and is evaluated only when the Host enumerates it.
                Host.UpdatePages(
                    from tab in AllItems
                    where !tab.IsExpanded && tab.HasChild
                    select AllItems.IndexOf(tab));
            }
        }
        #endregion Public Methods

        #region INavigator implementation
        bool INavigator<string>.IsTarget(object container, string target)
        {
            // The container is ignored. The match is an exact, case-sensitive DisplayName
            // comparison, while ActivateTabByName compares names case-insensitively.
            return _allItems.Any(item => item.DisplayName == target);
        }

        bool INavigator<string>.NavigateTo(string target)
        {
            return ActivateTabByName(target, true, null);
        }

        bool INavigator<string>.NavigateTo(string target, object parameter)
        {
            // A parameter that is not an IIntelligentDevice becomes null, which matches pages of
            // any device.
            return ActivateTabByName(target, true, parameter as IIntelligentDevice);
        }
        #endregion INavigator implementation
        public IDeviceControlHost Host
        {
            get { return (IDeviceControlHost)GetValue(HostProperty); }
            set { SetValue(HostProperty, value); }
        }

        public ObservableCollection<ConfigPageItem> AllItems
        {
            get { return _allItems; }
        }

        public IMainWindow MainWindow
        {
            get { return SharedLibrary.MPSingletons.MainWindow; }
        }

        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                if (_isPopupOpen != value)
                {
                    _isPopupOpen = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string HelpKeyword
        {
            get
            {
                // Stays null until a page has been selected in the list box.
                return _selectedPage?.HelpKeyword;
            }
        }

        #region Public methods
        /// <summary>
        /// Add a new tab page to the Config Page
        /// </summary>
        /// <param name="nameAndIcon">The name of the page.</param>
        /// <param name="device">The associated device.</param>
        /// <param name="element">The view element of the tab page.</param>
        /// <param name="syncUpdate">Called to update the content element.</param>
        /// <param name="updateValuesVisibility">Called to update the visibility of read only elements.</param>
        /// <param name="parent">The Tab parent</param>
        /// <param name="helpKeyword">The help keyword for this config page</param>
        /// <returns>ConfigPageItem</returns>
        public ConfigPageItem AddConfigPage(INameAndIconInfoProvider nameAndIcon, IBaseDevice device, UIElement element, Func<ICommunicationsContext, bool, bool> syncUpdate = null, Action updateValuesVisibility = null, ConfigPageItem parent = null, string helpKeyword = null)
        {
            // Wraps an already built UIElement in a DevicePageBase and registers it like any other
            // page.
            var configPage = new DevicePageBase(nameAndIcon, device, false, element, helpKeyword, null);
            return AddConfigPage(configPage, parent, syncUpdate, updateValuesVisibility);
        }

        /// <summary>
        /// Add a new tab page to the Config Page using an IBaseDevice interface
        /// </summary>
        /// <param name="configPage">The configuration page</param>
        /// <param name="parent">The Tab parent</param>
        /// <param name="syncUpdate">Called to update the content</param>
        /// <param name="updateValuesVisibility">Called to update the visibility of read only</param>
        /// <returns></returns>
        public ConfigPageItem AddConfigPage(IBaseDeviceConfigPage configPage, ConfigPageItem parent, Func<ICommunicationsContext, bool, bool> syncUpdate, Action updateValuesVisibility)
        {
            // The item is not added to AllItems here; that happens in DelayedActivatePage.
            ConfigPageItem result = new ConfigPageItem(configPage, syncUpdate, updateValuesVisibility, parent == null, this);

            if (parent != null)
            {
                parent.AddChild(result);
            }
            else
            {
                _rootItems.Add(result);
            }
            return result;
        }
        #endregion public methods

        #region Private Methods
        private ConfigPageItem GetConfigurationPageByName(string name, IIntelligentDevice device)
        {
            ConfigPageItem result = null;
            // The first match in AllItems order wins.
            foreach (var page in AllItems)
            {
                if ((device == null) || (device == page.Device))
                {
                    if (string.IsNullOrEmpty(name) || (string.Compare(page.DisplayName, name, true) == 0))
                    {
                        result = page;
                        break;
                    }
                }
            }
            return result;
        }

        #region Navigation commands
        void Cmd_NavigateForward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Forward is possible while the current position is before the last entry. Example:
            // Count 3 and position 1 allow moving to 2.
            e.CanExecute = _navigationHistory.Count > 1 && (_navigationHistory.Count - 1 > _navigationHistoryPos);
            e.Handled = true;
        }

        void Cmd_NavigateForward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateForward();
            e.Handled = true;
        }

        void Cmd_NavigateBackward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Back is possible while the position is above 0.
            e.CanExecute = _navigationHistory.Count > 1 && _navigationHistoryPos > 0;
            e.Handled = true;
        }

        void Cmd_NavigateBackward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateBackward();
            e.Handled = true;
        }
        #endregion Navigation commands

        /// <summary>
        /// Records a newly selected page unless it equals the last history entry; this check is
        /// against the last entry, not the entry at the current position. If the position had been
        /// moved back, the entries after it are dropped first. Example: history [A,B,C] at position
        /// 0, then selecting D gives [A,D] at position 1.
        /// </summary>
        void AddNavigationHistory(ConfigPageItem newActivePage)
        {
            if (_ignoreNavigation)
            {
                return;
            }
            var lastPage = _navigationHistory.LastOrDefault();
            if (lastPage != newActivePage)
            {
                if ((_navigationHistory.Count - 1) > _navigationHistoryPos)
                {
                    while ((_navigationHistoryPos + 1) < _navigationHistory.Count)
                    {
                        _navigationHistory.RemoveAt(_navigationHistory.Count - 1);
                    }
                }
                _navigationHistory.Add(newActivePage);
                _navigationHistoryPos++;
            }
        }

        void NavigateForward()
        {
            try
            {
                // The flag is reset in finally even if selection throws. The position is advanced
                // before indexing, relying on the CanExecute handler's bounds check.
                _ignoreNavigation = true;
                _navigationHistoryPos++;
                SetSelectedItem(_navigationHistory[_navigationHistoryPos]);
            }
            finally
            {
                _ignoreNavigation = false;
            }
        }

        void NavigateBackward()
        {
            try
            {
                _ignoreNavigation = true;
                _navigationHistoryPos--;
                SetSelectedItem(_navigationHistory[_navigationHistoryPos]);
            }
            finally
            {
                _ignoreNavigation = false;
            }
        }

        #region Event Handlers
        /// <summary>
        /// Roots are always shown and children only while their parent is expanded; anything that
        /// is not a ConfigPageItem is rejected.
        /// </summary>
        void OnCollectionViewSourceFilter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            var item = e.Item as ConfigPageItem;
            bool acceptItem = false;
            if (item != null)
            {
                if (item.Parent == null)
                {
                    acceptItem = true;
                }
                else
                {
                    acceptItem = item.Parent.IsExpanded;
                }
            }
            e.Accepted = acceptItem;
        }

        /// <summary>
        /// Calls the InitializeDevice method of the assigned ISelectedDriveConfiguration
        /// </summary>
        /// <param name="remote"></param>
        /// <param name="force"></param>
        void InitializeDevice(bool remote, bool force)
        {
            var host = Host;
            if (host != null)
            {
                host.InitializeDevice(remote, force);
            }
        }

        /// <summary>
        /// Retry the configuration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnRetryInitializeClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the Host to initialize the device with both flags set, remote and force.
                InitializeDevice(true, true);
            }
            catch (Exception exc)
            {
                // Any failure is shown in an error report owned by this control's window instead
                // of propagating.
                MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, exc);
            }
        }

        /// <summary>
        /// Change the displayed tab page
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event data.</param>
        void OnSelectedPageChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored. _selectedPage is what HelpKeyword reads.
            var item = __lbConfigPages.SelectedItem as ConfigPageItem;
            if (item != null)
            {
                SetSelectedItem(item);
                AddNavigationHistory(item);
                _selectedPage = item;
            }
        }

        /// <summary>
        /// Static callback registered in HostProperty's metadata; it forwards the change to the
        /// instance.
        /// </summary>
        static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DeviceControlBase;
            if (control != null)
            {
                control.DeviceHostPropertyChanged(e.OldValue as IDeviceControlHost, e.NewValue as IDeviceControlHost);
            }
        }

        void DeviceHostPropertyChanged(IDeviceControlHost oldValue, IDeviceControlHost newValue)
        {
            // Each handler call re-reads BaseDevice from the host it is given and detaches from
            // the previously tracked device first. The new host is processed last, so its device
            // ends up tracked.
            if (oldValue != null)
            {
                DeviceControlHost_PropertyChanged(oldValue, new PropertyChangedEventArgs("BaseDevice"));
                oldValue.PropertyChanged -= DeviceControlHost_PropertyChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += DeviceControlHost_PropertyChanged;
                DeviceControlHost_PropertyChanged(newValue, new PropertyChangedEventArgs("BaseDevice"));
            }
        }

        void DeviceControlHost_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var controlHost = sender as IDeviceControlHost;
            if ((controlHost != null) && (e.PropertyName == "BaseDevice"))
            {
                // Detaches from the old device before attaching to the new one, so at most one
                // device's events reach this control.
                if (_currentDevice != null)
                {
                    _currentDevice.PropertyChanged -= IntelligentDrive_PropertyChanged;
                    _currentDevice = null;
                }
                _currentDevice = controlHost.BaseDevice;
                if (_currentDevice != null)
                {
                    _currentDevice.PropertyChanged += IntelligentDrive_PropertyChanged;
                }
            }
        }

        void IntelligentDrive_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NeedRestart")
            {
                // The popup opens only when the user setting is enabled and the device reports
                // NeedRestart; a missing Host or device counts as false.
                IsPopupOpen = (SharedLibSettings.Default.ShowNeedRestartWarning && (Host?.BaseDevice?.NeedRestart ?? false));
            }
        }
         
        private void NeedRestartButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns without restarting when the DeviceNeedRestart found in the button's visual
            // tree has PopupMouseDownExecuted set.
            DeviceNeedRestart popup = (sender as Button)?.FindVisualChildByType<DeviceNeedRestart>();
            if(popup != null && popup.PopupMouseDownExecuted)
            {
                return;
            }
            RestartDrive(sender as FrameworkElement);
            e.Handled = true;
        }

        private void RestartDrive(FrameworkElement sender)
        {
            // Host is read without a null check, but a null BaseDevice ends the call.
            var device = Host.BaseDevice;
            if (device == null)
            {
                return;
            }
            // Only devices that support restart are restarted. Exceptions in the block are handled
            // by the main window's RunTryCatchBlock, and the restart itself runs through
            // CancelableOperation.ExecuteInThread with a fresh context.
            if (device.SupportRestart)
            {
                MPSingletons.MainWindow.RunTryCatchBlock(() =>
                {
                    if (sender != null)
                    {
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                            device.Restart(true, oc), new SimpleCommunicationsContext(), 500);
                    }
                });               
            }
        }

        /// <summary>
        /// Each mouse enter restarts the 500 ms timer, so the popup check happens only after the
        /// pointer stays over the button.
        /// </summary>
        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            if(((sender as Button)?.IsMouseOver ?? false))
            {
                _timer.Start();
            }
            
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Stopped on the first tick, so the timer acts as a one-shot delay.
            _timer.Stop();
            IsPopupOpen = (SharedLibSettings.Default.ShowNeedRestartWarning
                && (Host?.BaseDevice?.NeedRestart ?? false));
        }

        private void __popupNeedRestart_RestartButtonClicked(object sender, RoutedEventArgs e)
        {
            DeviceNeedRestart popup =  sender as DeviceNeedRestart;
            IsPopupOpen = false;
            // The popup is closed first, and the restart is queued at ApplicationIdle priority so
            // it runs after higher-priority dispatcher work already pending.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                RestartDrive(popup);
            }));
        }

        private void VisualIdentificationButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the ConfigPageItem of its list row; any other
            // context is ignored.
            var device = (sender as Button)?.DataContext as ConfigPageItem;
            if (device == null)
            {
                return;
            }

            // Only devices that support visual identification are asked to identify themselves,
            // with exceptions handled by RunTryCatchBlock.
            if (device.Device is IBaseDevice baseDevice)
            {
                if (baseDevice.SupportVisualIdentification)
                {
                    MPSingletons.MainWindow.RunTryCatchBlock(() =>
                    {                       
                        if ((sender as FrameworkElement) != null)
                        {
                            baseDevice.IdentifyVisually();
                        }
                    });
                }
            }
        }
        #endregion
        #endregion Private Methods
        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, for example "IsPopupOpen" from
        /// its setter.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged implementation

        #region _PageEnumerator class
        /// <summary>
        /// Walks AllItems by index on each MoveNext, so it always reads the live list rather than a
        /// snapshot. After Dispose, MoveNext returns false because _host is null.
        /// </summary>
        class _PageEnumerator : IEnumerator<IBaseDeviceConfigPage>
        {
            IBaseDeviceConfigPage _current;
            DeviceControlBase _host;
            int _index = -1;

            public _PageEnumerator(DeviceControlBase host)
            {
                _host = host;
            }

            public IBaseDeviceConfigPage Current
            {
                get { return _current; }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return _current; }
            }

            public void Dispose()
            {
                _current = null;
                _host = null;
                _index = -1;
            }

            public bool MoveNext()
            {
                if (_host != null)
                {
                    // Example: with 2 items, MoveNext returns true, true and then false, with
                    // Current set to each item's Page in turn.
                    _index++;
                    if (_index < _host.AllItems.Count)
                    {
                        _current = _host.AllItems[_index].Page;
                        return true;
                    }
                }
                return false;
            }

            public void Reset()
            {
                _current = null;
                _index = -1;
            }
        }
        #endregion _PageEnumerator class
    }
}
