/*
 * A search box control that turns the typed text into a filter object and passes it to the
 * target's QuickFind method. Typing, the search button and the IsSearchActive setter all lead to
 * BeginSearch or EndSearch, which queue the real work on the dispatcher at ApplicationIdle
 * priority. SearchDispatched marks a search that is queued but has not run yet, and further start
 * requests are ignored until the queued one finishes and clears it. CurrentFilter holds the last
 * applied filter, and a non-empty search string in it is what makes a search active. Its setter
 * also shows or hides the hint label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Jalvador.SharedLibrary;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    public partial class QuickInPlaceFind : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The target that receives each new filter, and a null filter when the search ends; when
        /// it is null, searches still update CurrentFilter but nothing is searched.
        /// </summary>
        public static readonly DependencyProperty SearchTargetProprety = DependencyProperty.Register("SearchTarget", typeof(IQuickFindTarget), typeof(QuickInPlaceFind));
        public IQuickFindTarget SearchTarget { get { return (IQuickFindTarget)GetValue(SearchTargetProprety); } set { SetValue(SearchTargetProprety, value); } }
        /// <summary>
        /// The hint text defaults to a localized resource string unless a binding or setter
        /// replaces it.
        /// </summary>
        public static readonly DependencyProperty SearchHintTextProperty = DependencyProperty.Register("SearchHintText", typeof(string), typeof(QuickInPlaceFind), new FrameworkPropertyMetadata(Properties.Localizable.StrTypeTextToSearchFor));
        public string SearchHintText { get { return (string)GetValue(SearchHintTextProperty); } set { SetValue(SearchHintTextProperty, value); } }

        public QuickInPlaceFind()
        {
            this.InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Backing field compared by reference in the setter below, so assigning the same filter
        /// object again raises no notifications.
        /// </summary>
        private IFindReplaceTextParams _currentFilter;
        public IFindReplaceTextParams CurrentFilter
        {
            get { return _currentFilter; }
            private set
            {
                // IsSearchActive is derived from this field, so it is re-notified together with
                // CurrentFilter.
                if (_currentFilter != value)
                {
                    _currentFilter = value;
                    NotifyPropertyChanged("CurrentFilter");
                    NotifyPropertyChanged("IsSearchActive");

                    // The hint label is hidden while a search is active and shown again once the
                    // filter is cleared or has an empty search string.
                    if (IsSearchActive)
                    {
                        _searchLabel.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        _searchLabel.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Optional factory that builds a filter from the box text; when it is null, BeginSearch
        /// falls back to a FindReplaceTextParamsBase with only SearchString set.
        /// </summary>
        public Func<string, IFindReplaceTextParams> FilterCreator { get; set; }

        public bool IsSearchActive
        {
            // Active only when a filter exists and its search string is non-empty, so a filter
            // built from empty text counts as inactive.
            get { return (_currentFilter != null) && (!string.IsNullOrEmpty(_currentFilter.SearchString)); }
            set
            {
                // Setting true starts a search with the untrimmed box text unless one is already
                // queued, then focuses the box; setting false queues EndSearch.
                if (value)
                {
                    if (!SearchDispatched)
                    {
                        BeginSearch(_searchText.Text, true);
                    }

                    _searchText.Focus();
                }
                else
                {
                    EndSearch();
                }
            }
        }

        public string SearchBoxText
        {
            get
            {
                return _searchText.Text;
            }
            set
            {
                // Skips assignment when unchanged, because every real change raises
                // OnSearchTextChanged and may start or end a search.
                if (_searchText.Text != value)
                {
                    _searchText.Text = value;
                }
            }
        }

        private bool _searchDispatched;
        /// <summary>
        /// Private, but it still raises PropertyChanged, so listeners can watch a search being
        /// queued and finished.
        /// </summary>
        private bool SearchDispatched
        {
            get { return _searchDispatched; }
            set
            {
                if (_searchDispatched != value)
                {
                    _searchDispatched = value;
                    NotifyPropertyChanged("SearchDispatched");
                }
            }
        }

        /// <summary>
        /// The button toggles: it ends an active search, otherwise it starts one with trimmed text,
        /// provided the box is not empty and no search is already queued.
        /// </summary>
        private void OnSearchButtonClick(object sender, RoutedEventArgs e)
        {
            if (IsSearchActive)
            {
                IsSearchActive = false;
            }
            else
            {
                var searchString = _searchText.Text;

                if (!SearchDispatched && !string.IsNullOrEmpty(searchString))
                {
                    BeginSearch(searchString.Trim(), true);
                }
            }
        }

        /// <summary>
        /// Deferred to ApplicationIdle, so it runs after any search callback already queued at that
        /// priority and is not overwritten by it. The target gets a null filter to clear its
        /// results.
        /// </summary>
        private void EndSearch()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SearchTarget != null)
                {
                    SearchTarget.QuickFind(null);
                }
                CurrentFilter = null;
                SearchDispatched = false;
                // Clearing the box raises OnSearchTextChanged, which sees whitespace and sets
                // IsSearchActive to false again.
                _searchText.Text = String.Empty;
            }),
            DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Does nothing while a search is queued. The flag is set before the text is written, so
        /// the TextChanged handler fired by that write sees the queued search and does not start a
        /// second one.
        /// </summary>
        public void BeginSearch(string textToSearch, bool selectAll)
        {
            if (!SearchDispatched)
            {
                SearchDispatched = true;
                _searchText.Text = textToSearch;

                if (selectAll)
                {
                    // Queued so the selection is applied after the text change has been handled.
                    // The caret moves to the end and the whole text is selected.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!string.IsNullOrEmpty(_searchText.Text))
                        {
                            _searchText.CaretIndex = _searchText.Text.Length;
                            _searchText.SelectionStart = 0;
                            _searchText.SelectionLength = _searchText.Text.Length;
                        }
                    }));
                }

                // The filter is built from the box text at the time the idle callback runs, not
                // from textToSearch. Keystrokes typed while the search was queued are therefore
                // included.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var creator = FilterCreator;
                    IFindReplaceTextParams filter = creator != null ? creator(_searchText.Text) : new FindReplaceTextParamsBase { SearchString = _searchText.Text };

                    if (SearchTarget != null)
                    {
                        SearchTarget.QuickFind(filter);
                    }

                    CurrentFilter = filter;
                    // Clearing the flag only after the filter is applied lets the next change
                    // start a new search.
                    SearchDispatched = false;
                }),
                DispatcherPriority.ApplicationIdle);
            }
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            var textToSearch = _searchText.Text;

            // Empty or whitespace-only text ends the search instead of searching for blanks.
            if (string.IsNullOrWhiteSpace(textToSearch))
            {
                IsSearchActive = false;
            }
            else
            {
                // The comparison ignores case, so changing "abc" to "ABC" does not search again.
                // CurrentFilter cannot be null here, because the left operand returns early when
                // no search is active.
                if (!IsSearchActive || string.Compare(CurrentFilter.SearchString, textToSearch, true) != 0)
                {
                    if (!SearchDispatched)
                    {
                        BeginSearch(textToSearch, false);
                    }
                }
            }
        }

        private void OnSearchTextGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus alone never hides the label; it is hidden here only when a search is already
            // active.
            if (IsSearchActive)
            {
                _searchLabel.Visibility = Visibility.Hidden;
            }
        }

        private void OnSearchTextLostFocus(object sender, RoutedEventArgs e)
        {
            // The label comes back on focus loss only when no search is active, so a running
            // search keeps it hidden.
            if (IsSearchActive == false)
            {
                _searchLabel.Visibility = Visibility.Visible;
            }
        }
    }
}
