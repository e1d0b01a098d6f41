using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for ParametersVisibilitySettings.xaml
    /// </summary>
    public partial class ParametersVisibilitySettings : TWindow, IQuickFindTarget
    {
        private ListCollectionView _view;
        private IEnumerable<DriveValueGroup> _groups;

        #region Public properties

        /// <summary>
        /// Items are read back from the view's source collection, so the caller sees the edited
        /// IsVisible flags of the same wrapper objects the grid shows, including filtered-out rows.
        /// </summary>
        public IEnumerable<ParametersVisibility> ParametersVisibility => _view.SourceCollection.OfType<ParametersVisibility>();

        #endregion Public properties

        #region Constructor

        public ParametersVisibilitySettings(IEnumerable<Parameter> parameters, IEnumerable<uint> visibleParameters)
        {
            InitializeComponent();

            // Each distinct group object appears once; Expand/Collapse all set IsExpanded on
            // these, which the group header Expander binds two-way through the group Name.
            _groups = parameters.GroupBy(p => p.Group).Select(gr => gr.Key);

            // A parameter starts visible only when its Index is in visibleParameters; a null list
            // leaves every parameter hidden.
            IEnumerable<ParametersVisibility> paramVisib = parameters.Select(p => new ParametersVisibility(p)
            {
                IsVisible = visibleParameters != null && visibleParameters.Contains(p.Index),
            });

            // ListCollectionView that provides grouping by parameter group
            _view = new ListCollectionView(paramVisib.ToList());
            // Grouping uses the Group object itself as the group name, so the Expander binding
            // reads Name.IsExpanded from the same instances held in _groups.
            _view.GroupDescriptions.Add(new PropertyGroupDescription("Parameter.Group"));

            // Binding of _dgParametersVsibility datagrid 
            __dgParametersVsibility.ItemsSource = _view;
        }

        #endregion Constructor

        #region Private methods

        private void OK_Click (object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ExpandAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (DriveValueGroup group in _groups)
                group.IsExpanded = true;
        }

        private void CollapseAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (DriveValueGroup group in _groups)
                group.IsExpanded = false;
        }

        private void SetAllUnvisibleButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var parVisibility in ParametersVisibility)
                parVisibility.IsVisible = false;
        }

        private void SetAllVisibleButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var parVisibility in ParametersVisibility)
                parVisibility.IsVisible = true;
        }

        private void DeferredQuickFind()
        {
            UpdateVisibilityFilter();
            // The flag is cleared only after the refresh, so calls made during it queue no second
            // pass.
            _quickFindDispatched = false;
        }

        #region Filtering
        /// <summary>
        /// Text filter predicate
        /// </summary>
        private bool VisibilityFilter(object obj)
        {
            var parameterVisibility = obj as ParametersVisibility;
            return QuickFilter(parameterVisibility);
        }

        /// <summary>
        /// Any exception while matching, such as a null item or display name, hides the row instead
        /// of failing the filter pass.
        /// </summary>
        private bool QuickFilter(ParametersVisibility parameterVisibility)
        {
            try
            {
                // A null search text matches every row; matching ignores case, so the upper-casing
                // does not narrow the result.
                return _quickFindTextUpperCase == null ||
                       parameterVisibility.Parameter.DisplayName.IndexOf(_quickFindTextUpperCase, System.StringComparison.CurrentCultureIgnoreCase) != -1;
            }
            catch
            {
                return false;
            }
  
        }

        private string _quickFindTextUpperCase;
        private bool _quickFindDispatched;

        public void QuickFind(IFindReplaceTextParams p)
        {
            // A null params object clears the filter; every keystroke overwrites the text, and the
            // single deferred pass reads the latest value.
            _quickFindTextUpperCase = p?.SearchString.ToUpper();
            if (_quickFindDispatched)
            {
            // there is already an UpdateQuickFind request in queue, nothing else to do
            return;
            }

            // Dispatch only once to pervent multiple unnecessary refresh occurances while
            // the user is typing fast. We need this mechanism since UpdateQuickFind needs lots 
            // of computing to refresh the view
            _quickFindDispatched = true;
            // ApplicationIdle runs the refresh after input and rendering settle, so fast typing
            // folds into one filter pass.
            this.Dispatcher.BeginInvoke(new System.Action(DeferredQuickFind), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void UpdateVisibilityFilter()
        {
            try
            {
                // An open cell edit blocks changing the filter, so pending edits are cancelled
                // first.
                __dgParametersVsibility.CancelEdit();
                __dgParametersVsibility.CancelEdit();
                // Clearing before reassigning forces a refresh even though the same predicate is
                // set again.
                __dgParametersVsibility.Items.Filter = null;
                __dgParametersVsibility.Items.Filter = VisibilityFilter;
            }
            catch
            {
            }
        }
        #endregion Filtering

        #endregion Private methods
    }
}
