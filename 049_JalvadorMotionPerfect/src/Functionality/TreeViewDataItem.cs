/*
 * Models one node of a tri-state checkbox tree of functionalities for WPF binding. IsChecked is
 * true, false or null (mixed). Checking or unchecking a node pushes the value down to its
 * children, while a change raised by a child recomputes the parent from all its children; the
 * parent's own notification then reaches its parent in the same way. An optional
 * FunctionalityConfiguration is kept in step through its Enable property. The settings page taken
 * from the Functionality is cached and made read-only unless the node is checked.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect.Functionality
{
	[System.Diagnostics.DebuggerDisplay("Name={Name}, Checked={IsChecked}, Selected={IsSelected}")]
	internal class TreeViewDataItem : INotifyPropertyChanged
	{
        private ObservableCollection<TreeViewDataItem> _children = new ObservableCollection<TreeViewDataItem>();
        private FunctionalityConfiguration _configuration;
        private bool? _isChecked = false;
        /// <summary>
        /// True while this node pushes its own state down, so ChildChangeHandler ignores the
        /// notifications those child writes raise instead of recomputing the parent midway.
        /// </summary>
        private bool _suspendIsChekedNotificationsFromChild = false;
        /// <summary>
        /// True while the state is being recomputed from children, so a check change that starts in
        /// a child does not select the parent.
        /// </summary>
        private bool _dontChangeSelection = false;
        private IFunctionalitySettingsPage _settingsPage;
        public bool _isSelected;
        public bool _isExpanded;
       
        public event PropertyChangedEventHandler? PropertyChanged;

        internal TreeViewDataItem(string name, string description, bool isChecked, IFunctionality? functionality = null, object icon = null)
        {
            Name = name;
            Description = description;
            // Set through the property, so an item created checked also starts selected, because
            // the value differs from the initial false.
            IsChecked = isChecked;
            Functionality = functionality;
            IconKey = icon;
        }

        internal TreeViewDataItem(string name, string description, FunctionalityConfiguration configuration, IFunctionality? functionality = null, object icon = null)
        {
            Configuration = configuration;
            IsChecked = Configuration.Enable;
            Configuration.PropertyChanged += ConfigurationChangeHandler;
            Name = name;
            Description = description;
            Functionality = functionality;
            IconKey = icon;
        }

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (IsChecked != value)
                {
                    if (Configuration != null)
                    {
                        // The mixed state null is stored in the configuration as enabled.
                        Configuration.Enable = value.GetValueOrDefault(true);
                    }
                    _isChecked = value;
                    if (value != null)
                    {
                        try
                        {
                            // Only a definite value goes down; setting null (from
                            // RefreshIsChecked) leaves the children as they are. Children that
                            // already hold the value see no change, because the setter only acts
                            // on a difference, so the push-down does not loop.
                            _suspendIsChekedNotificationsFromChild = true;
                            foreach (var child in _children)
                            {
                                child.IsChecked = value;
                            }
                        }
                        finally
                        {
                            _suspendIsChekedNotificationsFromChild = false;
                        }
                    }
                    NotifyPropertyChanged();
                    var settingsPage = GetSettingsPage();
                    if (settingsPage != null)
                    {
                        // Unchecked or mixed makes the settings page read-only.
                        settingsPage.IsReadOnly = IsChecked == null || !IsChecked.Value;
                    }
                    if (!_dontChangeSelection)
                    {
                        IsSelected = true;
                    }
                }
            }
        }
        public string Name { get; private set; }

        public string Description { get; private set; }

        public object IconKey { get; internal set; }

        internal FunctionalityConfiguration Configuration 
        {
            get => _configuration;
            set
            {
                if (_configuration != value)
                {
                    if (_configuration != null)
                    {
                        _configuration.PropertyChanged -= ConfigurationChangeHandler;
                    }

                    _configuration = value;
                    if (_configuration != null)
                    {
                        _configuration.PropertyChanged += ConfigurationChangeHandler;
                        // Only leaf nodes take Enable as their check state; a parent's state comes
                        // from its children.
                        if (!_children.Any())
                        {
                            IsChecked = _configuration.Enable;
                        }
                    }
                    // Dropping the cached page makes the next GetSettingsPage call fetch a fresh
                    // one from Functionality.
                    _settingsPage = null;
                    NotifyPropertyChanged();

                }
             }
        }

        internal IFunctionality? Functionality
        {
            get;
            set;
        }

        public IFunctionalitySettingsPage? GetSettingsPage()
        {
            // Created lazily and cached; it returns null while Functionality is null.
            if (Functionality != null && _settingsPage == null)
            {
                _settingsPage = Functionality.GetConfigurator();
                if (_settingsPage != null)
                {
                    _settingsPage.IsReadOnly = IsChecked.HasValue ? !IsChecked.Value : true;
                }
            }

            return _settingsPage;
        }
        private void UpdateChildIsChecked()
        {
            try
            {
                _suspendIsChekedNotificationsFromChild = true;
                foreach (var child in _children)
                {
                    child.IsChecked = IsChecked;
                }
            }
            finally
            {
                _suspendIsChekedNotificationsFromChild = false;
            }
        }
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void AddChild(TreeViewDataItem child)
        {
            _children.Add(child);
            child.PropertyChanged += ChildChangeHandler;
            // Recomputes this node at once, so adding an unchecked child to a checked parent turns
            // the parent mixed.
            RefreshIsChecked();
        }

        public IEnumerable<TreeViewDataItem> Children => _children;

        private void ChildChangeHandler(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsChecked))
            {
                if (_suspendIsChekedNotificationsFromChild)
                {
                    return;
                }
                try
                {
                    _dontChangeSelection = true;
                    // A notification from a child that this node did not push itself means the
                    // user or a configuration changed that child.
                    RefreshIsChecked();
                }
                finally
                {
                    _dontChangeSelection = false;
                }
            }
        }
        private void ConfigurationChangeHandler(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FunctionalityConfiguration.Enable))
            {
                // Writes the field directly, bypassing the setter. This avoids writing Enable
                // back, pushing to children and selecting the node, while the notification still
                // lets a parent recompute.
                _isChecked = _configuration.Enable;
                NotifyPropertyChanged("IsChecked");
                if (_settingsPage != null)
                {
                    _settingsPage.IsReadOnly = IsChecked.HasValue ? !IsChecked.Value : true;
                }
            }
        }

        private void RefreshIsChecked()
        {
            // Example: children true, true gives true; children true, false gives null at the
            // second child; any null child gives null. With no children the result is null.
            bool? check = null;
            foreach (var child in _children)
            {
                if (child.IsChecked == null)
                {
                    check = null;
                    break;
                }

                if (check == null)
                {
                    check = child.IsChecked;
                }
                else if (check != child.IsChecked)
                {
                    check = null;
                    break;
                }
            }
            IsChecked = check;
        }

        /// <summary>
        /// Returns every descendant that carries a Functionality, in depth-first preorder; this
        /// node itself is not included.
        /// </summary>
        internal IEnumerable<TreeViewDataItem> GetItemsWithFunctionality()
        {
            var list = new List<TreeViewDataItem>();
            foreach (var child in _children)
            {
                if (child.Functionality != null)
                {
                    list.Add(child);
                }
                list.AddRange(child.GetItemsWithFunctionality());
            }
            return list;
        }


        /// <summary>
        /// Checks this node first, then each child's subtree in order, and returns the first match,
        /// or null if none is found.
        /// </summary>
        internal TreeViewDataItem? GetItemWithFunctioanlity(IFunctionality functionality)
        {
            TreeViewDataItem item = null;
            if (Functionality == functionality)
            {
                item = this;
            }
            else
            {
                foreach (var child in _children)
                {
                    item = child.GetItemWithFunctioanlity(functionality);
                    if (item != null)
                    {
                        break;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Checks each child before descending into that child's subtree, and only then moves to
        /// the next sibling; this node itself is never returned.
        /// </summary>
        internal TreeViewDataItem? GetFirstChildWithFunctionality()
        {
            TreeViewDataItem? item = null;
            foreach (var child in _children)
            {
                if (child.Functionality != null)
                {
                    item = child;
                    break;
                }
                item = child.GetFirstChildWithFunctionality();
                if (item != null)
                {
                    break;
                }
            }
            return item;
        }

        /// <summary>
		/// Gets/sets whether the TreeViewItem 
		/// is selected.
		/// </summary>
		public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies only on a real change, so repeated assignments from the IsChecked
                // setter raise no extra events.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets/sets whether the TreeViewItem 
        /// is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }        
    }
}
