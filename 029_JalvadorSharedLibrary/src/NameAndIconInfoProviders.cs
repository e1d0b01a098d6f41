/*
 * Provides a display name and icon resource key with change notification, raised only when the new
 * value differs from the stored one. The base class holds values given at construction. The
 * aggregate copies them from another provider at construction, then recopies both whenever that
 * provider reports a change to either. Dispose clears both values through the setters; the
 * aggregate first unsubscribes from its source so that later source changes no longer reach it.
 */
using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base Interface implementation - Displayname and Icon are set at Construction time.
    /// </summary>
    public class NameAndIconInfoProviderBase : NotifyPropertyChangedBase, INameAndIconInfoProvider
    {
        private string _displayName = string.Empty;
        private ResourceKey _icon;

        public NameAndIconInfoProviderBase(string displayName, ResourceKey icon)
        {
            _displayName = displayName;
            _icon = icon;
        }

        /// <summary>
        /// Clearing through the setters rather than the fields raises change notifications to
        /// listeners that are still attached.
        /// </summary>
        public virtual void Dispose()
        {
            DisplayName = string.Empty;
            Icon = null;
        }

        #region INameAndIconInfoProvider Members

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public ResourceKey Icon
        {
            get { return _icon; }
            set
            {
                if (_icon != value)
                {
                    _icon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// NameAndIconInfoProvider that provides SubNodes.
    /// </summary>
    public class NameAndIconAggregate : NameAndIconInfoProviderBase
    {
        /// <summary>
        /// The name and icon are copied at construction and copied again whenever the aggregated
        /// provider reports a change of either, so the getters follow the aggregated provider.
        /// </summary>
        private INameAndIconInfoProvider _aggregated;

        public NameAndIconAggregate(INameAndIconInfoProvider aggregated)
            : base(aggregated.DisplayName, aggregated.Icon)
        {
            _aggregated = aggregated;
            // The subscription makes the aggregated provider hold a reference to this object until
            // Dispose removes the handler.
            _aggregated.PropertyChanged += OnAggregatedPropertyChanged;
        }

        public override void Dispose()
        {
            if (_aggregated != null)
            {
                _aggregated.PropertyChanged -= OnAggregatedPropertyChanged;
            }

            base.Dispose();
        }

        private void OnAggregatedPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both values are recopied on a change to either one; the setters skip unchanged
            // values, so only the property that actually changed raises a notification here.
            if (e.PropertyName == "DisplayName" || e.PropertyName == "Icon")
            {
                DisplayName = _aggregated.DisplayName;
                Icon = _aggregated.Icon;
            }
        }
    }
}
