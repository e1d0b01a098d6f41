/*
 * Shows a list of property and event descriptors, either grouped by their Category or sorted by
 * DisplayName, with a draggable divider that sets the width of the name column. IsCategorized
 * rebuilds the grouping. DisplayNameWidth is re-clamped when IsCategorized or ShowEvents changes,
 * when the list scrolls and when the divider is dragged. The inner Grid and ScrollViewer used for
 * that clamp are only looked up once the ListBox has loaded. Until then the clamp measures against
 * the control's own width. Replacing either descriptor source disposes the descriptors it held
 * before.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    public partial class PropertyGridControl : UserControl
    {
        #region Dependency properties

        /// <summary>
        /// Owner type shared by every registration below.
        /// </summary>
        private static readonly Type _myType = typeof(PropertyGridControl);

        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register(nameof(ShowHeader), typeof(bool),
            _myType, new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the constructor's first UpdateSortingAndGrouping call sets up
        /// grouping by category.
        /// </summary>
        public static readonly DependencyProperty IsCategorizedProperty
            = DependencyProperty.Register(nameof(IsCategorized), typeof(bool),
            _myType, new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.AffectsMeasure, IsCategorizedChangedCallback));

        public bool IsCategorized
        {
            get { return (bool)GetValue(IsCategorizedProperty); }
            set { SetValue(IsCategorizedProperty, value); }
        }

        /// <summary>
        /// Rebuilds grouping or sorting for the new mode, then re-clamps the name column width.
        /// </summary>
        private static void IsCategorizedChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var o = d as PropertyGridControl;
            if (o != null)
            {
                o.UpdateSortingAndGrouping();
                o.CoerceValue(DisplayNameWidthProperty);
            }
        }

        public static readonly DependencyProperty ShowEventsProperty
            = DependencyProperty.Register(nameof(ShowEvents), typeof(bool),
            _myType, new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsMeasure,
                    ShowEventsChangedCallback));

        public bool ShowEvents
        {
            get { return (bool)GetValue(ShowEventsProperty); }
            set { SetValue(ShowEventsProperty, value); }
        }

        /// <summary>
        /// NaN is the default and stands for "half the control width". It has no change callback,
        /// so the coerce callback is the only place that turns NaN into a real width.
        /// </summary>
        public static readonly DependencyProperty DisplayNameWidthProperty
            = DependencyProperty.Register(nameof(DisplayNameWidth), typeof(double), 
            _myType, new FrameworkPropertyMetadata(double.NaN, null,
            CoerceDisplayNameWidthCallback));

        public double DisplayNameWidth
        {
            get { return (double)GetValue(DisplayNameWidthProperty); }
            set { SetValue(DisplayNameWidthProperty, value); }
        }

        private static void ShowEventsChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var o = d as PropertyGridControl;
            if (o != null)
            {
                o.CoerceValue(DisplayNameWidthProperty);
            }
        }

        /// <summary>
        /// Replaces NaN with half of ActualWidth before clamping. For example, with ActualWidth 400
        /// a NaN base becomes 200, which the instance overload then clamps. Values that are not
        /// doubles, or a sender of another type, pass through unchanged.
        /// </summary>
        private static object CoerceDisplayNameWidthCallback(
            DependencyObject d, object baseValue)
        {
            var overrideObj = d as PropertyGridControl;
            if (overrideObj != null && baseValue is double)
            {
                var value = (double)baseValue;
                if (double.IsNaN(value))
                {
                    value = overrideObj.ActualWidth / 2.0;
                }
                return overrideObj.CoerceDisplayNameWidthCallback(value);
            }
            return baseValue;
        }

        /// <summary>
        /// Clamps the width to [6, viewport - 6]. The viewport is the ScrollViewer's ViewportWidth
        /// minus the first grid column. With a viewport of 300 and a first column of 20, a base of
        /// 500 becomes 274 and 200 stays 200. If the viewport is 10, the upper bound is 4, and the
        /// outer Max still yields 6.
        /// </summary>
        private double CoerceDisplayNameWidthCallback(double baseValue)
        {
            var viewPortWidth = ActualWidth;
            if (_grid != null && _scrollViewer != null)
            {
                viewPortWidth = (_scrollViewer.ViewportWidth
                    - _grid.ColumnDefinitions[0].ActualWidth);
            }
            return Math.Max(Math.Min(baseValue, viewPortWidth - 6), 6);
        }

        public static readonly DependencyProperty PropertyDescriptorsSourceProperty
            = DependencyProperty.Register(nameof(PropertyDescriptorsSource),
            typeof(IEnumerable<IPropertyItemDescriptor>), _myType);

        public IEnumerable<IPropertyItemDescriptor> PropertyDescriptorsSource
        {
            get { return GetValue(PropertyDescriptorsSourceProperty) as IEnumerable<IPropertyItemDescriptor>; }
            set { SetValue(PropertyDescriptorsSourceProperty, value); }
        }

        public static readonly DependencyProperty EventDescriptorsSourceProperty
            = DependencyProperty.Register(nameof(EventDescriptorsSource),
            typeof(IEnumerable<IEventItemDescriptor>), _myType);

        public IEnumerable<IEventItemDescriptor> EventDescriptorsSource
        {
            get { return GetValue(EventDescriptorsSourceProperty) as IEnumerable<IEventItemDescriptor>; }
            set { SetValue(EventDescriptorsSourceProperty, value); }
        }
        #endregion

        /// <summary>
        /// Both stay null until the ListBox's Loaded event fires, so the coerce above must tolerate
        /// their absence.
        /// </summary>
        private Grid _grid;
        private ScrollViewer _scrollViewer;

        public PropertyGridControl()
        {
            InitializeComponent();

            UpdateSortingAndGrouping();

            // The visual children only exist after the template is applied, hence the lookup on
            // Loaded rather than right after InitializeComponent.
            _ListBox.Loaded += (o, e) =>
            {
                _grid = this._ListBox.FindVisualChildByType<Grid>(false);
                _scrollViewer = this._ListBox.FindVisualChildByType<ScrollViewer>(true);
            };
        }

        /// <summary>
        /// When a descriptor source is replaced, the old descriptors are disposed so they stop
        /// listening to their instances.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == PropertyDescriptorsSourceProperty
                || e.Property == EventDescriptorsSourceProperty)
            {
                // Both source types are read through IMemberItemDescriptor. Null entries inside
                // the old collection are skipped by the null-conditional call.
                var oldPropertyDescriptors = e.OldValue as IEnumerable<IMemberItemDescriptor>;
                if (oldPropertyDescriptors != null)
                {
                    foreach (var pd in oldPropertyDescriptors)
                    {
                        pd?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Clears both lists first, so toggling IsCategorized never stacks a grouping and a sort.
        /// The strings name the item properties bound as group key and sort key.
        /// </summary>
        private void UpdateSortingAndGrouping()
        {
            var itemCollection = _ListBox.Items;
            itemCollection.GroupDescriptions.Clear();
            itemCollection.SortDescriptions.Clear();
            if (IsCategorized)
            {
                itemCollection.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Category"));
            }
            else
            {
                itemCollection.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// The result passes through the coerce callback, so dragging past either edge stops at the
        /// clamp. If the current value is still NaN, the sum stays NaN and coercion substitutes
        /// half the width.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DisplayNameWidth += e.HorizontalChange;
        }

        /// <summary>
        /// Scrolling can change ViewportWidth, for example when a vertical scrollbar appears, so
        /// the width is re-clamped.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.CoerceValue(DisplayNameWidthProperty);
        }

        /// <summary>
        /// Return pressed inside a TextBox in a row moves focus to the row itself. This is skipped
        /// when focus sits inside a Popup, so Return keeps working in drop-down editors.
        /// </summary>
        private void ListBoxItem_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var lbi = sender as ListBoxItem;
            if (lbi != null && e.Key == Key.Return && e.OriginalSource is TextBox)
            {
                var focusedElement = Keyboard.FocusedElement as DependencyObject;
                if (focusedElement == null || focusedElement.TryFindParent<Popup>() == null)
                {
                    lbi.Focus();
                }
            }
        }

        /// <summary>
        /// Handled on the tunnelling preview, so clicking an editor inside a row selects that row
        /// before the editor consumes the click.
        /// </summary>
        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var lbi = sender as ListBoxItem;
            if (lbi != null)
            {
                lbi.IsSelected = true;
            }
        }
    }
}
