using System;
using System.Text.RegularExpressions;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Base of the IEC editors' toolbox entries: the selection, visibility and filter state every
    /// entry keeps; a subclass gives the name, icon, comment and what is dragged. An entry matches
    /// the filter when its name, keyword or comment holds the text searched.
    /// </summary>
    public abstract class ToolBoxComponentBase : NotifyPropertyChangedBase, IToolBoxComponent
    {
        private bool _isSelected;
        private bool _isVisible = true;
        private IFindReplaceTextParams _filter;

        protected ToolBoxComponentBase(object source)
        {
            Source = source;
        }

        /// <summary>
        /// What the entry was made from (a list of blocks, an editor ...).
        /// </summary>
        public object Source { get; private set; }

        public abstract string Name { get; }

        public abstract string Id { get; }

        public abstract ResourceKey IconKey { get; }

        public abstract string Comment { get; }

        public abstract void DoDragDrop(DependencyObject source);

        public virtual string Keyword
        {
            get { return Name; }
        }

        public virtual string Description
        {
            get { return Comment; }
        }

        public virtual string HelpKeyword
        {
            get { return "IEC/" + Keyword; }
        }

        public virtual bool IsEnabled
        {
            get { return true; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public IFindReplaceTextParams Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    NotifyPropertyChanged("Filter");
                    NotifyPropertyChanged("MatchesFilter");
                }
            }
        }

        public bool MatchesFilter
        {
            get
            {
                if (_filter == null || string.IsNullOrEmpty(_filter.SearchString))
                    return true;
                Regex regex = new Regex(_filter.ToRegexSearchString(), _filter.ToRegexOptions(true));
                return regex.IsMatch(Name ?? string.Empty) || regex.IsMatch(Keyword ?? string.Empty) || regex.IsMatch(Comment ?? string.Empty);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
