/*
 * WizardDialog keeps an ordered list of wizard pages, tracks one current page, and exposes
 * navigation state and button texts as bindable properties. Pages go into an observable
 * collection, and the first page inserted with allowMakeCurrent becomes current when no page is
 * current. The next and previous pages are found by scanning the list outward from the current
 * page's index, passing over pages that are flagged to skip in that direction or are not included.
 * Changing the current page deactivates the old page, activates the new one, moves the
 * property-changed subscription and re-raises every derived property. Next and back clicks go to
 * the WizardNavigationBehaviour attached in the constructor, while Finish and Cancel are exposed
 * as events.
 */
#region Using directives

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
#endregion

namespace Jalvador.SharedLibrary {
    #region WizardDialog class implementation

    /// <summary>
    /// Interaction logic for WizardDialog.xaml
    /// </summary>
    public sealed partial class WizardDialog : Jalvador.Themes.TWindow, INotifyPropertyChanged, IDisposable, IHelp {
      
        #region Dependency properties
        /// <summary>
        /// The listed properties are computed getters with no setters of their own to raise
        /// notifications, so this re-raises all of them together. It runs after a page is inserted
        /// or removed, after the current page changes, and after a page's IsIncluded changes.
        /// </summary>
        private void RaisePropertyChangedEvents() {
            NotifyPropertyChanged("CanMoveToPrevPage");
            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CurrentPage");
            NotifyPropertyChanged("IsStartPage");
            NotifyPropertyChanged("IsLastPage");
            NotifyPropertyChanged("NextButtonText");
            NotifyPropertyChanged("ExtraButtonText");
            NotifyPropertyChanged("HasExtraButton");
            NotifyPropertyChanged("BackButtonText");
            NotifyPropertyChanged("CloseButtonText");
            NotifyPropertyChanged("FinishButtonText");
            NotifyPropertyChanged("PromptText");
            NotifyPropertyChanged("SupportsHelp");
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Set in the constructor before InitializeComponent and released and cleared in Dispose;
        /// it receives every next and back click.
        /// </summary>
        WizardNavigationBehaviour _navigationBehaviour;
        public WizardNavigationBehaviour WizardBehaviour => _navigationBehaviour;

        /// <summary>
        /// Returns the help keyword of the current page.
        /// </summary>
        public string HelpKeyword => _currentPage?.HelpKeyword;

        /// <summary>
        /// Backing field for CurrentPage; the setter keeps page activation and the
        /// OnCurrentPagePropertyChanged subscription paired with it.
        /// </summary>
        WizardPageBase _currentPage;
        object _iconKey; 
        #endregion

        #region Page collection manipulation
        /// <summary>
        /// InsertPage subscribes each page here to OnPagePropertyChanged, and
        /// RemovePage(WizardPageBase) unsubscribes it.
        /// </summary>
        ObservableCollection<WizardPageBase> _pages = new ObservableCollection<WizardPageBase>();
        public bool HasFinishButton {
            get => _hasFinishButton;
            set {
                if (_hasFinishButton != value) {
                    _hasFinishButton = value;
                    NotifyPropertyChanged(nameof(HasFinishButton));
                }
            }
        }
        bool _hasFinishButton = true;
        public object IconKey {
            get => _iconKey;
            set {
                // Comparison is by reference on object, so a different boxed instance with an
                // equal value still counts as a change and raises the notification.
                if (_iconKey != value) {
                    _iconKey = value;
                    NotifyPropertyChanged(nameof(IconKey));
                }
            }
        }

        public void AddPage(WizardPageBase page) {
            InsertPage(page, _pages.Count, true);
        }
        public void AddPage(WizardPageBase page, bool allowMakeCurrent) {
            InsertPage(page, _pages.Count, allowMakeCurrent);
        }
        /// <summary>
        /// The page is subscribed before it is inserted. It becomes current only when no page is
        /// current and allowMakeCurrent is true: adding A, B and C to an empty wizard makes A
        /// current, and A stays current. The index must lie between 0 and Count, or
        /// ObservableCollection.Insert throws.
        /// </summary>
        public void InsertPage(WizardPageBase page, int index, bool allowMakeCurrent) {
            page.PropertyChanged += OnPagePropertyChanged;
            _pages.Insert(index, page);
            if (CurrentPage == null && allowMakeCurrent)
                CurrentPage = page;
            RaisePropertyChangedEvents();
            return;
        }
        /// <summary>
        /// When insertAfter is not in the list, IndexOf gives -1 and nothing happens: the page is
        /// neither inserted nor subscribed.
        /// </summary>
        public void InsertPage(WizardPageBase page, WizardPageBase insertAfter, bool allowMakeCurrent) {
            var index = _pages.IndexOf(insertAfter);
            if (index != -1)
                InsertPage(page, index + 1, allowMakeCurrent);
        }

        /// <summary>
        /// Returns -1 for a page that is not in the list.
        /// </summary>
        public int IndexOfPage(WizardPageBase page) {
            return _pages.IndexOf(page); 
        }


        /// <summary>
        /// An out-of-range index makes GetPage return null, so nothing is removed.
        /// </summary>
        public void RemovePage(int pageIndex) {
            var page = GetPage(pageIndex);
            if (page != null) {
                RemovePage(page);
                page.Dispose();
            }
        }
        /// <summary>
        /// Clearing CurrentPage first deactivates the page and drops its current-page subscription
        /// while it is still in the list. The wizard is then left with no current page; it does not
        /// move to a neighbour. A page that is not in the list still causes the notifications to be
        /// raised.
        /// </summary>
        public void RemovePage(WizardPageBase page) {
            if (page == CurrentPage)
                CurrentPage = null;
            _pages.Remove(page);
            RaisePropertyChangedEvents();
            if (page != null) {
                page.PropertyChanged -= OnPagePropertyChanged;
                page.Dispose();
            }
        }

        /// <summary>
        /// Inclusion changes which pages NextPage and PrevPage find, so every derived property is
        /// re-raised.
        /// </summary>
        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsIncluded") {
                RaisePropertyChangedEvents();
            }
        }

        #endregion

        #region Page Navigation
        /// <summary>
        /// Returns the wizard page at the specified index.
        /// </summary>
        public WizardPageBase GetPage(int index) {
            // An out-of-range index returns null instead of throwing.
            if ((index < 0) || (index >= _pages.Count))
                return null;

            return _pages[index];
        }

        /// <summary>
        /// Returns the next page that the user will view, or null 
        /// if there is no next page.
        /// </summary>
        public WizardPageBase NextPage {
            get {
                WizardPageBase nextPage = null;

                // With no current page, IndexOf returns -1, so the scan starts at index 0 and
                // yields the first eligible page. Example: with pages [A, B with SkipForward, C]
                // and A current, the result is C.
                for (int i = _pages.IndexOf(CurrentPage) + 1; i < _pages.Count; i++) {
                    WizardPageBase candidate = _pages[i];
                    if (!candidate.SkipForward && candidate.IsIncluded) {
                        nextPage = candidate;
                        break;
                    }
                }
                return nextPage;
            }
        }

        /// <summary>
        /// Returns the previous page that the user viewed, or null
        /// if the user has not viewed a previous page. This method
        /// does not return the previous page based on the wizard's page
        /// list sequence.
        /// </summary>
        public WizardPageBase PrevPage {
            get {
                WizardPageBase nextPage = null;

                // The result follows list order, not a history of visited pages. With no current
                // page the scan starts at -2 and the loop never runs, so the result is null.
                // Example: with pages [A, B not included, C] and C current, the result is A.
                for (int i = _pages.IndexOf(CurrentPage) - 1; i >= 0; i--) {
                    WizardPageBase candidate = _pages[i];
                    if (!candidate.SkipBackward && candidate.IsIncluded) {
                        nextPage = candidate;
                        break;
                    }
                }


                return nextPage;
            }
        }

        /// <summary>
        /// Returns true if there is no next page after the current page.
        /// </summary>
        public bool IsLastPage => NextPage == null;

        /// <summary>
        /// Returns true if there is no previous page before the current page.
        /// </summary>
        public bool IsStartPage => PrevPage == null;

        /// <summary>
        /// Gets or sets the page that the user is currently viewing.
        /// </summary>
        public WizardPageBase CurrentPage {
            get => _currentPage;
            // The old page is deactivated, marked inactive and unsubscribed. The new page is then
            // marked active and subscribed, and the notifications are raised. OnActivatePage runs
            // last, so notification handlers already see the new page before its activation code
            // runs. Assigning the page that is already current does nothing.
            private set {
                if (_currentPage != value) {
                    if (_currentPage != null) {
                        _currentPage.OnDeactivatePage();
                        _currentPage.IsActive = false;
                        _currentPage.PropertyChanged -= OnCurrentPagePropertyChanged;
                    }
                    _currentPage = value;
                    if (_currentPage != null) {
                        _currentPage.IsActive = true;
                        _currentPage.PropertyChanged += OnCurrentPagePropertyChanged;
                    }
                    RaisePropertyChangedEvents();
                    if (_currentPage != null)
                        _currentPage.OnActivatePage();
                }
            }
        }
        /// <summary>
        /// Targets the last page in the list whatever its IsIncluded or skip flags; an empty list
        /// gives null, which SetCurrentPage ignores.
        /// </summary>
        public void GotoFinishPage() {
            var page = _pages.LastOrDefault();
            SetCurrentPage(page, false);
        }
        /// <summary>
        /// A null page is ignored, so this method cannot clear the current page. With deferred
        /// false, Dispatcher.Invoke changes the page before returning; with deferred true,
        /// BeginInvoke queues the change and returns at once.
        /// </summary>
        public void SetCurrentPage(WizardPageBase page, bool deferred) {
            if (page!=null) {
                if (!deferred)
                    Dispatcher.Invoke(() => SetCurrentPageCore(page));
                else
                    Dispatcher.BeginInvoke(new Action(() => SetCurrentPageCore(page)));
            }
        }
        /// <summary>
        /// Exceptions from page deactivation or activation go to MPErrorReport.ReportError and do
        /// not propagate to the dispatcher.
        /// </summary>
        void SetCurrentPageCore(WizardPageBase page) {
            try {
                CurrentPage = page;
            } catch (Exception ex) {
                MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }

        }
        #endregion

        #region Dynamic content such as text

        public bool EnableCancelButton {
            get => _enableCancelButton;
            set {
                if (_enableCancelButton != value) {
                    _enableCancelButton = value;
                    NotifyPropertyChanged(nameof(EnableCancelButton));
                }
            }
        }
        public bool EnableFinishButton {
            get => _enableFinishButton;
            set {
                if (_enableFinishButton != value) {
                    _enableFinishButton = value;
                    NotifyPropertyChanged(nameof(EnableFinishButton));
                }
            }
        }
        bool _enableCancelButton = true;
        bool _enableFinishButton = true;

        /// <summary>
        /// With no current page, the text properties fall back to the WizardPageBase defaults, and
        /// the extra button falls back to empty text and hidden.
        /// </summary>
        public string PromptText => CurrentPage == null ? WizardPageBase.DefaultPromptText : CurrentPage.PromptText;


        public string NextButtonText => CurrentPage == null ? WizardPageBase.DefaultNextButtonText : CurrentPage.NextButtonText;


        public string BackButtonText => CurrentPage == null ? WizardPageBase.DefaultBackButtonText : CurrentPage.BackButtonText;


        public string ExtraButtonText => CurrentPage == null ? string.Empty : CurrentPage.ExtraButtonText;


        public bool HasExtraButton => CurrentPage == null ? false : CurrentPage.HasExtraButton;


        public string FinishButtonText => CurrentPage == null ? WizardPageBase.DefaultFinishButtonText : CurrentPage.FinishButtonText;


        public string CloseButtonText => CurrentPage == null ? WizardPageBase.DefaultCloseButtonText : CurrentPage.CloseButtonText;



        /// <summary>
        /// Only the listed page properties are forwarded, under the same name, to the wizard's
        /// matching properties; other page property changes are not passed on.
        /// </summary>
        private void OnCurrentPagePropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "CanMoveToPrevPage" ||
                    e.PropertyName == "CanMoveToNextPage" ||
                     e.PropertyName == "NextButtonText" ||
                    e.PropertyName == "BackButtonText" ||
                    e.PropertyName == "ExtraButtonText" ||
                    e.PropertyName == "HasExtraButton" ||
                    e.PropertyName == "FinishButtonText" ||
                    e.PropertyName == "CloseButtonText" ||
                    e.PropertyName == "PromptText")
                NotifyPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Returns true if the user is able to move to the previous page.
        /// This is a shortcut for accessing the page's state.
        /// </summary>
        public bool CanMoveToPrevPage => !IsStartPage && CurrentPage != null && CurrentPage.CanMoveToPrevPage;


        /// <summary>
        /// Returns true if the user is able to move to the next page.
        /// This is a shortcut for accessing the page's state.
        /// </summary>
        public bool CanMoveToNextPage => CurrentPage != null && CurrentPage.CanMoveToNextPage;
        #endregion

        #region Constructor

        /// <summary>
        /// Resets all pages and moves to the first one.
        /// </summary>
        public void Reset() {
            // Reset the pages
            foreach (WizardPageBase wizardPage in _pages) {
                // Every page is reset before the first page is made current. Index 0 becomes
                // current even when that page is not included.
                wizardPage.OnResetPage();
            }

            // Jump to the first one.
            if (_pages.Count > 0) {
                CurrentPage = _pages[0];
            } else {
                CurrentPage = null;
            }
        }

        /// <summary>
        /// A null argument gets a default WizardNavigationBehaviour. Closing is routed to the
        /// Cancel event with the window's own CancelEventArgs, so a subscriber that sets Cancel
        /// keeps the window open.
        /// </summary>
        public WizardDialog(WizardNavigationBehaviour behaviour = null) {
            if (behaviour == null)
                behaviour = new WizardNavigationBehaviour();

            // Initialize the behaviour before components
            _navigationBehaviour = behaviour;
            _navigationBehaviour.AttachToWizard(this);
            Closing += OnWizardDialogClosing;
            Closed += OnWizardDialogClosed;

            InitializeComponent();
        }

        /// <summary>
        /// False when there is no current page.
        /// </summary>
        public bool SupportsHelp => CurrentPage != null && CurrentPage.SupportsHelp;

        /// <summary>
        /// Enumerator that returns all of the wizard pages added to the wizard.
        /// </summary>
        public IEnumerable<WizardPageBase> Pages => _pages;


        #endregion

        #region Routed commands

        /// <summary>
        /// Raised from the finish click, and only when IsLastPage is true.
        /// </summary>
        public event EventHandler Finish;
        void OnFinish() {
            Finish?.Invoke(this, EventArgs.Empty);
        }

        public event CancelEventHandler Cancel;
        void OnCancel(CancelEventArgs e) {
            Cancel?.Invoke(this, e);
        }

        /// <summary>
        /// The current page gets a final OnDeactivatePage, but its IsActive flag is left set. Every
        /// page in the list is then disposed, without being removed or unsubscribed.
        /// </summary>
        private void OnWizardDialogClosed(object sender, EventArgs e) {
            if (CurrentPage != null)
                CurrentPage.OnDeactivatePage();
            foreach (var page in Pages)
                page.Dispose();
        }
        private void OnWizardDialogClosing(object sender, CancelEventArgs e) {
            OnCancel(e);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Finish is raised only when no later eligible page exists. An OperationCanceledException
        /// from a Finish handler is swallowed silently; any other exception is reported.
        /// </summary>
        private void OnFinishClick(object sender, RoutedEventArgs e) {
            try {
                if (IsLastPage)
                    OnFinish();
            } catch (System.OperationCanceledException) {
            } catch (Exception ex) {
                MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private void OnNextClick(object sender, RoutedEventArgs e) {
            OnNextPage();
        }
        /// <summary>
        /// The navigation decision is made in the behaviour; the wizard only forwards the click.
        /// </summary>
        void OnNextPage() {
            _navigationBehaviour.OnNextPage();
        }

        private void OnBackClick(object sender, RoutedEventArgs e) {
            OnPreviousPage();
        }
        private void OnPreviousPage() {
            _navigationBehaviour.OnPreviousPage();
        }

        /// <summary>
        /// Does nothing when there is no current page.
        /// </summary>
        private void OnExtraClick(object sender, RoutedEventArgs e) {
            if (CurrentPage != null)
                CurrentPage.OnExtraAction();
        }

        /// <summary>
        /// Automatically sizes the number of rows to be equal to the 
        /// number of rows to be displayed
        /// </summary>
        private void OnStateItemLoaded_Rows(object sender, RoutedEventArgs e) {
            // MinHeight only grows: once items with ActualHeight 20 and 32 have loaded, it is the
            // larger of its earlier value and 32.
            if (__rowDescription != null) {
                FrameworkElement element = sender as FrameworkElement;
                if (element != null) {
                    __rowDescription.MinHeight = Math.Max(__rowDescription.MinHeight, element.ActualHeight); ;
                }
            }
        }

        /// <summary>
        /// Automatically sizes the number of rows to be equal to the 
        /// number of rows to be displayed
        /// </summary>
        private void OnStateItemLoaded_Columns(object sender, RoutedEventArgs e) {
            // MinWidth only grows, to the widest loaded item's ActualWidth, in the same way as the
            // row handler.
            if (__columnStates != null) {
                FrameworkElement element = sender as FrameworkElement;
                if (element != null) {
                    __columnStates.MinWidth = Math.Max(__columnStates.MinWidth, element.ActualWidth); ;
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when no name is passed;
        /// RaisePropertyChangedEvents and the forwarder pass names explicitly.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// The behaviour is disposed and nulled, so a second call skips it. A disposable
        /// DataContext is detached from the window before it is disposed. Pages are not disposed
        /// here; OnWizardDialogClosed does that.
        /// </summary>
        public void Dispose() {
            if (_navigationBehaviour != null) {
                _navigationBehaviour.Dispose();
                _navigationBehaviour = null;
            }
            if (DataContext is System.IDisposable dc) {
                DataContext = null;
                dc.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Launches help for the current page's HelpKeyword through HelpRegistry; does nothing
        /// without a current page.
        /// </summary>
        private void OnMoreInfoHyperlinkClick(object sender, RoutedEventArgs e) {
            if (CurrentPage != null)
                HelpRegistry.Instance.LaunchHelp(CurrentPage.HelpKeyword);
        }

    }
    #endregion
}
