/*
 * Lists the SolidColorBrush and Pen resources that a target element can reach. Lets the user edit,
 * apply and hot-track them, and restore earlier values from each item's history. Show opens the
 * window with no model, then posts BuildModel to the owner's dispatcher; BuildModel gathers the
 * application and root-window dictionaries plus the SystemColors keys into one ViewModel, and a
 * spy target later replaces that model the same way. Event handlers take the ItemModel from the
 * sender's data context or Tag, pass the work to ItemModel.ApplyChanges and LoadHistoryItem, and
 * show any returned error text in a message box. The static s_IsHotTrack carries the hot-track
 * choice from one ViewModel to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary.ColorTuner
{
    public partial class ColorTunerWindow : Window
    {
        public class ViewModel : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Shared by every ViewModel: each new instance starts from the last value any instance
            /// set, so rebuilding the model for a new spy target keeps the user's hot-track choice.
            /// </summary>
            public static bool s_IsHotTrack = true;

            private bool _isHotTrack = ColorTunerWindow.ViewModel.s_IsHotTrack;
            public bool IsHotTrack
            {
                get => this._isHotTrack;
                set
                {
                    if (this._isHotTrack != value)
                    {
                        // Writes the static as well, so the next model built by BuildModel
                        // inherits this setting.
                        s_IsHotTrack = this._isHotTrack = value;
                        this.NotifyPropertyChanged("IsHotTrack");
                    }
                }
            }

            /// <summary>
            /// Read live by FilterItem; changing it alone does not refilter the list, which happens
            /// only on the apply button or on Return.
            /// </summary>
            private string _nameFilterText;
            public string NameFilterText
            {
                get => this._nameFilterText;
                set
                {
                    if (this._nameFilterText != value)
                    {
                        this._nameFilterText = value;
                        this.NotifyPropertyChanged("NameFilterText");
                    }
                }
            }

            /// <summary>
            /// Filled by BuildModel before the model is assigned; a plain List raises no collection
            /// change events, so the whole model is replaced rather than this list edited.
            /// </summary>
            public List<ItemModel> Targets { get; private set; } = new List<ItemModel>();

            public ViewModel()
            {

            }
        }

        /// <summary>
        /// ForceRedraw invokes this synchronously at Render priority, so the dispatcher first runs
        /// pending work of that priority or higher and queued layout and rendering finish before
        /// the call returns.
        /// </summary>
        private static Action EmptyDelegate = delegate () { };
        /// <summary>
        /// Redraw callback handed to every ItemModel; kept so OnSpyTargetSet can rebuild the model
        /// with the same callback, and dropped once the window is closing.
        /// </summary>
        private ItemModel.UpdateVisualsNotifier _uiUpdater;

        public ColorTunerWindow.ViewModel Model
        {
            get => (ColorTunerWindow.ViewModel)this.GetValue(ModelProperty);
            set => this.SetValue(ModelProperty, value);
        }

        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(ColorTunerWindow.ViewModel), typeof(ColorTunerWindow), new PropertyMetadata(null));

        public ColorTunerWindow(ColorTunerWindow.ViewModel model)
        {
            // Set before InitializeComponent so the bindings created there find the model already
            // in place.
            this.Model = model;
            this.InitializeComponent();
        }

        public ColorTunerWindow()
        {
            this.InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void OnApplyChanges_Click(object sender, RoutedEventArgs e)
        {
            var item = sender.GetDataContext<ItemModel>();
            this.ApplyItem(item, true);
        }

        private void OnHistory_ItermDblClick(object sender, MouseButtonEventArgs e)
        {
            ItemModel model = sender.GetDataContext<ItemModel>();
            if (model != null)
            {
                // The sender's data context is the owning ItemModel, while the history entry is
                // the DataContext of the ListBoxItem found by walking up from the clicked element;
                // a double-click outside any item finds none and does nothing.
                var listViewItem = (e.OriginalSource as DependencyObject).FindVisualParent<ListBoxItem>(int.MaxValue);
                if (listViewItem != null)
                {
                    model.LoadHistoryItem(listViewItem.DataContext);
                }
            }
        }

        private void OnHotTrack_Checked(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).Tag as ItemModel;
            if (item != null)
            {
                // Pushes pending edits without adding a history entry before hot tracking starts,
                // so the target shows the current values at once.
                this.ApplyItem(item, false);
                item.IsHotTrack = true;
            }
        }

        private void OnHotTrack_UnChecked(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).Tag as ItemModel;
            if (item != null)
            {
                // Only clears the flag; values already applied stay as they are.
                item.IsHotTrack = false;
            }
        }

        private void OnLoadHistoryItem_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the history entry, while its data context supplies the
            // ItemModel that owns it.
            var dataItem = (sender as FrameworkElement).Tag;
            if (dataItem == null)
            {
                return;
            }
            ItemModel model = sender.GetDataContext<ItemModel>();
            if (model != null)
            {
                model.LoadHistoryItem(dataItem);
            }
        }

        private void ApplyItem(ItemModel item, bool addToHistory)
        {
            if (item != null)
            {
                // ApplyChanges returns null on success and a message otherwise.
                string error = item.ApplyChanges(addToHistory);
                if (error != null)
                {
                    MessageBox.Show(this, error, Jalvador.SharedLibrary.Properties.Localizable.StrError);
                }
            }
        }

        private void OnTargetsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (ItemModel)__list.SelectedItem;
            if (item != null)
            {
                // The newly selected item takes the window-wide setting, and a null Model gives
                // false; the item that was selected before keeps whatever flag it had.
                item.IsHotTrack = this.Model?.IsHotTrack==true;
            }
        }

        private void AdjustTargetPenThickness(PenModel item, double delta)
        {
            if (item != null)
            {
                // Clamped at zero: a thickness of 0.5 with a delta of -1 gives -0.5, which is
                // stored as 0.
                var newValue = item.Thickness + delta;
                if (newValue < 0d)
                {
                    newValue = 0d;
                }
                item.Thickness = newValue;
            }
        }

        private void OnPenThicknessAdjust_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter must hold a boxed double; a plain string from markup would fail
            // this cast.
            var param = (double)(sender as Button).CommandParameter;
            var dc = sender.GetDataContext<PenModel>();
            this.AdjustTargetPenThickness(dc, param);
        }

        private bool FilterItem(object o)
        {
            var model = this.Model;
            // Case-insensitive substring match, so the filter "brush" keeps "WindowBrush". It is
            // installed only while NameFilterText is non-empty.
            return model != null && ((ItemModel)o).Name.IndexOf(model.NameFilterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void ApplyNameFilter()
        {
            ColorTunerWindow.ViewModel model = this.Model;
            if (model != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(__list.ItemsSource);
                // Empty or null text removes the filter so that every target shows.
                if (string.IsNullOrEmpty(model.NameFilterText))
                {
                    view.Filter = null;
                }
                else
                {
                    view.Filter = this.FilterItem;
                }
            }
        }

        private void OnButtonApplyNameFilter_Click(object sender, RoutedEventArgs e)
        {
            this.ApplyNameFilter();
        }

        private void OnNameFilterText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Re-runs the filter already installed, which reads the current text; if no filter
                // is installed, the view is only refreshed.
                CollectionViewSource.GetDefaultView(__list.ItemsSource).Refresh();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // The updater is dropped only when no handler cancelled the close.
            if (!e.Cancel)
            {
                this._uiUpdater = null;
            }
        }

        /// <summary>
        /// Climbs logical parents, falling back to the visual parent when there is no logical one,
        /// until both are null. Returns the last FrameworkElement passed; with none on the chain it
        /// returns the child itself when that is a FrameworkElement, otherwise null.
        /// </summary>
        private static FrameworkElement FindRoot(DependencyObject child)
        {
            DependencyObject prev = child;
            FrameworkElement element = child as FrameworkElement;
            DependencyObject parent = child;
            while (parent != null)
            {
                parent = LogicalTreeHelper.GetParent(prev);
                if (parent == null)
                {
                    parent = VisualTreeHelper.GetParent(prev);
                }
                if (parent != null)
                {
                    prev = parent;
                    if (parent is FrameworkElement)
                    {
                        element = (FrameworkElement)parent;
                    }
                }
            }
            return element;
        }

        public static ColorTunerWindow Show(Window owner, FrameworkElement target, ItemModel.UpdateVisualsNotifier uiUpdater, EventHandler onClosed = null)
        {
            // A null owner falls back to the application's main window, which also supplies the
            // dispatcher used below.
            var actualOwner = owner ?? Application.Current.MainWindow;
            ColorTunerWindow wnd = new ColorTunerWindow(null)
            {
                Owner = actualOwner
            };
            if (onClosed != null)
            {
                wnd.Closed += onClosed;
            }
            // The window is shown with a null model; ForceRedraw below lets it render empty before
            // the posted BuildModel runs.
            wnd.Show();
            //
            // So this has to run in a context where all standard resources are available
            // which is different than either the VisualRoot and/or VisualParent
            //
            actualOwner.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    wnd.Model = BuildModel(target, uiUpdater);
                }));
            wnd._uiUpdater = uiUpdater;
            wnd.ForceRedraw();
            return wnd;
        }

        public void ForceRedraw()
        {
            this.UpdateLayout();
            this.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        private static ColorTunerWindow.ViewModel BuildModel(FrameworkElement target, ItemModel.UpdateVisualsNotifier uiUpdater)
        {
            ViewModel model = new ColorTunerWindow.ViewModel();
            // Maps each resource value to its ItemModel across all passes, so a value met in
            // several dictionaries yields one target with several recorded paths.
            Dictionary<object, ItemModel> dic = new Dictionary<object, ItemModel>();
            FrameworkElement window = null;

            if (target != null)
            {
                window = ColorTunerWindow.FindRoot(target);
            }

            // Application dictionaries come first, merged dictionaries included.
            ResourceEnumerator.EnumResources(Application.Current.Resources, null, uiUpdater, true, model.Targets, dic);

            // The root's own dictionary tree is added only when it is not the application's.
            if (window != null && window.Resources != Application.Current.Resources)
            {
                ResourceEnumerator.EnumResources(window.Resources, null, uiUpdater, true, model.Targets, dic);
            }

            // Runs when no root was found or the root's dictionary differs from the application's.
            // Values already in dic are not added to Targets again, though their paths are
            // recorded again.
            if(window?.Resources != Application.Current.Resources)
            {
                ResourceEnumerator.EnumResources(Application.Current.Resources, null, uiUpdater, true, model.Targets, dic);
            }

            // Each public static SystemColors property typed as a ResourceKey is resolved from the
            // target; keys that resolve to a Color rather than a brush get no model from
            // GetOrCreateModel.
            foreach (PropertyInfo pi in typeof(SystemColors).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (typeof(ResourceKey).IsAssignableFrom(pi.PropertyType))
                {
                    var key = pi.GetValue(null);
                    var val = target.TryFindResource(key);
                    if (val != null)
                    {
                        // These items record target.Resources as their dictionary but get no path
                        // in DictionaryChain.
                        var model2 = ResourceEnumerator.GetOrCreateModel(val, target.Resources, key, uiUpdater, dic, out bool newItem);
                        if (model2 != null)
                        {
                            if (newItem)
                            {
                                model.Targets.Add(model2);
                            }
                        }
                    }
                }
            }

            return model;
        }

        public void OnSpyTargetSet(object sender, SpyButton.SpyEventArgs args)
        {
            if(args.Target!=null)
            {
                // Clearing the model and redrawing empties the list before the new model is built
                // on the dispatcher; a null target leaves the current model in place.
                this.Model = null;
                this.ForceRedraw();
                //
                // Like above when the window is initially displayed, the 
                // found target is not a VisualOwner and we need to actually
                // access the resources of the main window
                //
                this.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        this.Model = BuildModel(args.Target, this._uiUpdater);
                    }));
            }
        }
    }
}
