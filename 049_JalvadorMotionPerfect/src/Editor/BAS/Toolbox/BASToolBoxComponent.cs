/*
 * Base for toolbox entries. It holds an icon key and selection, visibility and enabled flags, and
 * each flag raises a change notification only when its value actually changes. It also caches
 * whether Name matches the assigned search filter. Subclasses supply identity, text and drag
 * behaviour through the abstract members.
 */
using System.ComponentModel;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;

namespace Jalvador.MotionPerfect.Editor.BAS.Toolbox
{
    public abstract class BASToolBoxComponent : NotifyPropertyChangedBase, IToolBoxComponent, INotifyPropertyChanged
    {
        /// <summary>
        /// New entries start visible but disabled and unselected.
        /// </summary>
        private bool _isVisible = true;
        private bool _isEnabled;
        private bool _isSelected;

        protected BASToolBoxComponent(ResourceKey icon)
        {
            this.IconKey = icon;
        }

        public ResourceKey IconKey { get; }

        public virtual bool IsSelected { get => this._isSelected;
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            } }

        public virtual bool IsVisible
        {
            get => _isVisible;
            set
            {
                if(_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public virtual bool IsEnabled { get => _isEnabled;
            set
            {
                if(value != _isEnabled)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public IFindReplaceTextParams Filter
        {
            get => this._filter;
            set
            {
                // Assigning the same filter instance again does nothing, not even a re-match.
                if(!ReferenceEquals(_filter, value))
                {
                    _filter = value;
                    // A null filter or empty search string matches; otherwise it is a
                    // case-insensitive substring test on Name, e.g. search "mov" matches
                    // "MoveAbs". The result is not re-evaluated if SearchString or Name later
                    // changes until a different filter object is assigned.
                    _matchFilter = _filter == null || string.IsNullOrEmpty(_filter.SearchString) || Name.IndexOf(_filter.SearchString, System.StringComparison.OrdinalIgnoreCase) >= 0;
                    NotifyPropertyChanged(nameof(Filter));
                    // MatchesFilter has no setter, so its change is announced here.
                    NotifyPropertyChanged(nameof(MatchesFilter));
                }
            }
        }

        private IFindReplaceTextParams _filter;
        /// <summary>
        /// True until a filter is first assigned, as a null filter counts as a match.
        /// </summary>
        private bool _matchFilter = true;

        public bool MatchesFilter
        {
            get
            {
                return _matchFilter;
            }
        }

        public abstract object Source { get; }
        public abstract string DetailedInfo { get; }
        /// <summary>
        /// The Filter setter reads this, so it must be available once a filter is assigned.
        /// </summary>
        public abstract string Name { get; }
        public abstract string Id { get; }
        public abstract string Keyword { get; }
        public abstract string Comment { get; }
        public abstract string Description { get; }
        public abstract string HelpKeyword { get; }

        public abstract void DoDragDrop(DependencyObject source);
    }
}
