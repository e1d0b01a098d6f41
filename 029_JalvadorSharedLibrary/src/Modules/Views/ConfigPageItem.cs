/*
 * Wraps one device configuration page as a node in the page tree, forwarding the page's
 * DisplayName and Icon change notifications and creating the page's UI view lazily on first read
 * of View. The hosting control builds each item with sync and visibility callbacks. It attaches
 * children through AddChild, which also sets their Parent. Changing IsExpanded asks that control
 * to refresh its page list. Dispose detaches from the page, disposes the children and any created
 * view, and clears the references that DisplayName, IconKey, HelpKeyword and View read from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using System.Windows;

namespace Jalvador.SharedLibrary.Modules.Views
{
    /// <summary>
    /// Contains information about an IIntelligentDeviceConfigPage
    /// </summary>
    public class ConfigPageItem : NotifyPropertyChangedBase, IDisposable, IHelp
    {
        UIElement _view;
        IBaseDeviceConfigPage _configPage;
        ObservableCollection<ConfigPageItem> _children;
        Func<ICommunicationsContext, bool, bool> _syncUpdate;
        Action _updateValuesVisibility;
        IDevicePageHostControl _control;
        bool _isExpanded = true;

        public string HelpKeyword
        {
            // Uses the page's own help keyword only when HelpRegistry reports a URL for it;
            // otherwise falls back to the keyword of the page's device.
            get { return !HelpRegistry.Instance.IsURLExist(_configPage.HelpKeyword) ? _configPage.Device.HelpKeyword : _configPage.HelpKeyword; }
        }

        public ConfigPageItem(IBaseDeviceConfigPage configPage, Func<ICommunicationsContext, bool, bool> syncUpdate, Action updateValuesVisibility, bool isParent, IDevicePageHostControl control)
        {           
            _control = control;
            _configPage = configPage;
            Device = _configPage.Device;
            IsParent = isParent;
            // Through this handler the page holds a reference to this item until Dispose detaches
            // it.
            _configPage.PropertyChanged += OnConfigPagePropertyChanged;
            _children = new ObservableCollection<ConfigPageItem>();
            _syncUpdate = syncUpdate;
            _updateValuesVisibility = updateValuesVisibility;
        }

        /// <summary>
        /// Re-raises the page's changes under this item's property names. "Icon" becomes "IconKey"
        /// because IconKey is the property this item exposes for the icon.
        /// </summary>
        void OnConfigPagePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayName")
            {
                NotifyPropertyChanged("DisplayName");
            }

            if (e.PropertyName == "Icon")
            {
                NotifyPropertyChanged("IconKey");
            }
        }

        #region IDisposable implementation
        public void Dispose()
        {
            if (_configPage != null)
            {
                _configPage.PropertyChanged -= OnConfigPagePropertyChanged;
            }
            if (_children != null)
            {
                // Each child is disposed in its own try block, so one failing child does not stop
                // the rest; failures are only logged at Debug level.
                foreach (var childPage in _children)
                {
                    try
                    {
                        childPage.Dispose();
                    }
                    catch (Exception exc)
                    {
                        Logger.LogMessage(LogMessageType.Debug, exc.Message, exc);
                    }
                }
                _children.Clear();
                _children = null;
            }
            // Only a view that was actually created and implements IDisposable is disposed.
            IDisposable disposable = _view as IDisposable;
            if (disposable != null)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Debug, exc.Message, exc);
                }
            }
            _view = null;
            _configPage = null;
            _syncUpdate = null;
        }
        #endregion

        public void AddChild(ConfigPageItem configPage)
        {
            _children.Add(configPage);
            // Parent is what the hosting control uses to expand a child's parent on selection and
            // to hide the children of collapsed parents in its filtered list.
            configPage.Parent = this;          
        }      

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                    // Runs only on a real change, so the host's list refresh is not repeated when
                    // the same value is assigned again.
                    _control.UpdatePages();
                }
            }
        }

        public ConfigPageItem Parent { get; private set; }

        /// <summary>
        /// Also false after Dispose, because _children is then null.
        /// </summary>
        public bool HasChild { get { return _children != null && _children.Any(); } }

        /// <summary>
        /// The hosting control passes true only for items added without a parent, that is,
        /// top-level entries.
        /// </summary>
        public bool IsParent { get; private set; }

        public IEnumerable<ConfigPageItem> Children { get { return _children; } }

        /// <summary>
        /// A string which is presented to the user on the Config page tab in the UI
        /// Includes device tray number for Intelligent drives.
        /// </summary>
        public string DisplayName
        {
            get { return _configPage.DisplayName; }
        }

        /// <summary>
        /// The resource key to the icon in the theme for the tab.
        /// </summary>
        public ResourceKey IconKey { get { return _configPage.Icon; } }

        /// <summary>
        /// The actual device generating this config page
        /// </summary>
        public IBaseDevice Device { get; private set; }

        /// <summary>
        /// Create the view for the config page
        /// </summary>
        /// <returns>the instance of the view</returns>
        public UIElement View
        {
            get
            {
                // The view is created once and then cached. After Dispose both fields are null, so
                // this returns null instead of creating a new view.
                if ((_view == null) && (_configPage != null))
                {
                    _view = _configPage.CreateView(_control);
                }
                return _view;
            }
        }

        public bool HasCreatedView => _view != null;

        public void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
        {
            if (_syncUpdate != null)
            {
                // The callback's bool result is discarded; a null callback makes this a no-op.
                _syncUpdate(context, fullUpdate);
            }
        }

        public void UpdateValuesVisibility()
        {
            if (_updateValuesVisibility != null)
            {
                _updateValuesVisibility();
            }
        }

        public bool IsInstanceOf(IBaseDeviceConfigPage page)
        {
            // Reference comparison of the interface values, used to find the item that wraps a
            // given page.
            return _configPage == page;
        }

        public IBaseDeviceConfigPage Page => _configPage;
    }
}
