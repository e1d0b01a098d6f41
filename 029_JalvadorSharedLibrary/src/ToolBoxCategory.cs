namespace Jalvador.SharedLibrary
{
    using System.Windows;
    using Jalvador.BaseLib;

    /// <summary>
    /// Groups toolbox components under one name; the category pushes its filter into each component
    /// and reports whether any of them still match.
    /// </summary>
    public class ToolBoxCategory : NotifyPropertyChangedBase
    {
        public ToolBoxCategory(string name, ObservableCollectionEx<IToolBoxComponent> components)
        {
            _name       = name;
            // The collection is kept by reference, not copied, so components added to it later are
            // listed here too, but they receive the filter only when it next changes.
            _components = components;
        }

        public ToolBoxCategory(string name, ObservableCollectionEx<IToolBoxComponent> components, ResourceKey iconKey)
            : this(name, components)
        {
            IconKey = iconKey;
        }

        /// <summary>
        ///     The name of the toolbox category.
        /// </summary>
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        /// <summary>
        /// Nullable so a tri-state binding can be used; it starts as true.
        /// </summary>
        public bool? IsVisible
        {
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
            get { return _isVisible; }
        }

        public ObservableCollectionEx<IToolBoxComponent> Components
        {
            get { return _components; }
        }

        /// <summary>
        ///     Is the category open to display its hosted tools.
        /// </summary>
        public bool IsActive
        {
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged(nameof(IsActive));
                }
            }
            get { return _isActive; }
        }

        /// <summary>
        ///     Configures the toolbox to filter its tools based on the filter given.
        ///     Only the tools containing the filter text will be shown when a filter
        ///     is active.
        /// </summary>
        public IFindReplaceTextParams Filter
        {
            set
            {
                if (_filter != value)
                {
                    _filter = value;

                    // Each component evaluates the filter itself; the category only passes the
                    // same object on to all of them.
                    foreach (var component in Components)
                    {
                        component.Filter = value;
                    }

                    NotifyPropertyChanged(nameof(Filter));
                    // HasFilteredComponents is computed from the filter, so it has to be announced
                    // whenever the filter changes.
                    NotifyPropertyChanged(nameof(HasFilteredComponents));
                }
            }
            get { return _filter; }
        }

        /// <summary>
        ///     Provides a means to determine, if the category currently contains any
        ///     components. This is applicable only, when a filter is actively applied.
        /// </summary>
        public bool HasFilteredComponents
        {
            get
            {
                // With no filter set, the category counts as non-empty even if it holds no
                // components.
                if (_filter == null)
                    return true;

                foreach (var component in Components)
                {
                    // A component counts only when it both matches and is visible, so a hidden
                    // match does not keep the category shown.
                    if (component.MatchesFilter && component.IsVisible)
                        return true;
                }

                return false;
            }
        }

        public ResourceKey IconKey { get; }

        private string _name;

        private bool _isActive;
        private bool? _isVisible = true;

        private ObservableCollectionEx<IToolBoxComponent> _components;

        private IFindReplaceTextParams _filter;
    }
}
