/*
 * Displays a settings tab's categories and components as a tree, and lets the user add, rename and
 * remove categories, remove selected components, and move or copy elements by drag and drop. The
 * command handlers find their target category in the command parameter, or else in the data
 * context of the element that raised the command. CanEdit gates the three category commands. On
 * every DragOver, DropTargetFromDrag hit-tests the visual tree under the pointer to pick a target
 * element, a side (above, below or into) and a copy or move effect. The result is kept in
 * _dropPlace, which positions the insert marker and is later used by OnDrop to call DoDrop on the
 * target. While the pointer rests on a collapsed target, a MouseOverTimer expands it after one
 * second if the left button is still held.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary.ToolBox.SettingsModel;
using System.Windows.Media;
using Jalvador.SharedLibrary.Properties;
using System.ComponentModel;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary.ToolBox
{
    public partial class ToolBoxItemTreeView : UserControl, IModified
    {
        #region DependencyProperty
        /// <summary>
        /// Backs the IModified contract and starts as the shared boxed false value.
        /// </summary>
        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register(nameof(IsModified), typeof(bool), typeof(ToolBoxItemTreeView), new PropertyMetadata(BoxedBool.False));

        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); }
        }


        /// <summary>
        /// Defaults to positive infinity in both width and height.
        /// </summary>
        public static readonly DependencyProperty ItemIconSizeProperty =
            DependencyProperty.Register(nameof(ItemIconSize), typeof(Size), typeof(ToolBoxItemTreeView), new PropertyMetadata(new Size(double.PositiveInfinity, double.PositiveInfinity)));

        public Size ItemIconSize
        {
            get { return (Size)GetValue(ItemIconSizeProperty); }
            set { SetValue(ItemIconSizeProperty, value); }
        }

        /// <summary>
        /// When false, the add, rename and remove category commands are disabled or do nothing;
        /// removing selected components does not check it.
        /// </summary>
        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register(nameof(CanEdit), typeof(bool), typeof(ToolBoxItemTreeView), new PropertyMetadata(false));

        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        /// <summary>
        /// AddOwner reuses the ItemsControl property identifier, so the same property name and
        /// metadata type can be set on this control as on an items control.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty =
            ItemsControl.ItemTemplateSelectorProperty.AddOwner(typeof(ToolBoxItemTreeView), new PropertyMetadata(null));

        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }

        public static readonly DependencyProperty ItemContainerStyleProperty =
            ItemsControl.ItemContainerStyleProperty.AddOwner(typeof(ToolBoxItemTreeView), new PropertyMetadata(null));

        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetValue(ItemContainerStyleProperty, value); }
        }

        public static readonly DependencyProperty ItemContainerStyleSelectorProperty =
            ItemsControl.ItemContainerStyleSelectorProperty.AddOwner(typeof(ToolBoxItemTreeView), new PropertyMetadata(null));

        public StyleSelector ItemContainerStyleSelector
        {
            get { return (StyleSelector)GetValue(ItemContainerStyleSelectorProperty); }
            set { SetValue(ItemContainerStyleSelectorProperty, value); }
        }
        #endregion
        #region Remove Category
        public static RoutedUICommand Cmd_RemoveCategory = new RoutedUICommand();

        /// <summary>
        /// Marks the event handled and stops routing only when a category is found and editing is
        /// allowed; otherwise it leaves the event untouched, so an outer handler can still answer.
        /// </summary>
        private void Cmd_RemoveCategory_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command parameter wins; failing that, the category bound to the element that
            // raised the command, for example an element inside a category's row.
            var category = (e.Parameter as Category) ?? (e.OriginalSource as FrameworkElement)?.GetDataContext<Category>();
            if(category != null && CanEdit)
            {
                e.CanExecute = true;
                e.Handled = true;
                e.ContinueRouting = false;
            }
        }

        private void Cmd_RemoveCategory_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var category = (e.Parameter as Category) ?? (e.OriginalSource as FrameworkElement)?.GetDataContext<Category>();

            // Short-circuit evaluation shows the confirmation dialog, which defaults to No, only
            // once a category is found and editing is allowed.
            if(category != null && CanEdit &&
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, sender, Localizable.StrRemoveCategory, string.Format(Localizable.StrDoYouWantToRemove_0,category.Name), TaskDialogButton.YesNo, TaskDialogResult.No, true) == TaskDialogResult.Yes)
            {
                // After removal the tab is flagged as modified and its selected-component count is
                // recomputed, because components of the removed category may have been counted as
                // selected.
                var tab = category.MyTab();
                tab.Categories.Remove(category);

                // Mettre  jour l'informaiton de contenu de l'arbre des composants.
                tab.IsModified = true;
                tab.UpdateSelectedComponentsCount();
            }
        }
        #endregion
        #region RenameCategory
        public static RoutedUICommand Cmd_RenameCategory = new RoutedUICommand();

        /// <summary>
        /// Same rule as removal: the event is answered and routing is stopped only for an editable,
        /// resolved category.
        /// </summary>
        private void Cmd_RenameCategory_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var category = (e.Parameter as Category) ?? (e.OriginalSource as FrameworkElement)?.GetDataContext<Category>();
            if(category != null && CanEdit)
            {
                e.CanExecute = true;
                e.Handled = true;
                e.ContinueRouting = false;
            }
        }

        private void Cmd_RenameCategory_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var category = (e.Parameter as Category) ?? (e.OriginalSource as FrameworkElement)?.GetDataContext<Category>();

            if(category != null && CanEdit)
            {
                // The tab, the category being renamed and its current name are passed in; a null
                // result is treated as a cancelled dialog.
                var name = Category.ChooseCategoryName(category.MyTab(), category, category.Name, Localizable.StrRenameCategory, Localizable.StrNewName, Window.GetWindow(this), sender as FrameworkElement);
                if(name != null)
                {
                    // Only a real change assigns the name and flags the category, so confirming
                    // the unchanged name leaves IsModified as it was.
                    if(name != category.Name)
                    {
                        category.Name = name;
                        category.IsModified = true;
                    }
                }
            }
        }
        #endregion
        #region AddCategory
        public static RoutedUICommand Cmd_AddCategory = new RoutedUICommand();

        /// <summary>
        /// Unlike the other category commands, this one is answered whenever the data context is a
        /// Tab, with CanExecute mirroring CanEdit. A false answer is therefore final and does not
        /// route further.
        /// </summary>
        private void Cmd_AddCategory_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if(DataContext is SettingsModel.Tab tab)
            {
                e.CanExecute = CanEdit;
                e.Handled = true;
                e.ContinueRouting = false;
            }
        }

        private void Cmd_AddCategory_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var tab = DataContext as SettingsModel.Tab;
            if(tab != null && CanEdit)
            {
                // A null category and a null initial name mark this as the creation of a new
                // category.
                var name = Category.ChooseCategoryName(tab, null, null, Localizable.StrNewCategory, Localizable.StrName, Window.GetWindow(this), sender as FrameworkElement);
                if(name != null)
                {
                    // The new category has no tool box item, belongs to the tab and starts
                    // unselected; IsActive is set only after it is in the tab's collection.
                    var category = new Category((IToolBoxItem)null, tab) { Name = name, IsSelected = false };
                    tab.Categories.Add(category);
                    category.IsActive = true;
                    tab.IsModified = true;
                }
            }
        }
        #endregion
        #region RemoveSelected
        public static RoutedUICommand Cmd_RemoveSelected = new RoutedUICommand();

        /// <summary>
        /// Enabled by the tab having selected components, not by CanEdit.
        /// </summary>
        private void Cmd_RemoveSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if(DataContext is SettingsModel.Tab tab)
            {
                e.CanExecute = tab.HasSelectedComponents;
                e.Handled = true;
                e.ContinueRouting = false;
            }
        }

        private void Cmd_RemoveSelected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var tab = DataContext as SettingsModel.Tab;
            if(tab != null && tab.HasSelectedComponents)
            {
                // The count is read before the dialog so the warning can state how many components
                // will go, e.g. "3".
                var count = tab.SelectedComponentCount;
                if(MPMessageBox.Show(MPMessageBox.Outlook.Warning, sender, Localizable.StrRemoveComponents, string.Format(Localizable.Str_0_ComponentsWillBeRemoved, count), TaskDialogButton.YesNo, TaskDialogResult.No, true) == TaskDialogResult.Yes)
                {
                    // The tab performs the actual removal of its selected components.
                    tab.RemoveSelected();
                }
            }
        }
        #endregion

        #region ScrollBar
        /// <summary>
        /// Holds the first vertical scroll bar found inside the tree view after the control has
        /// loaded.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarProperty =
          DependencyProperty.Register("VerticalScrollBar", typeof(DependencyObject), typeof(ToolBoxItemTreeView), new PropertyMetadata(null));
        public DependencyObject VerticalScrollBar
        {
            get { return (DependencyObject)GetValue(VerticalScrollBarProperty); }
            set
            {
                SetValue(VerticalScrollBarProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// The Loaded handler is attached before InitializeComponent, but its search runs only at
        /// load time, after the tree view's visual tree exists.
        /// </summary>
        public ToolBoxItemTreeView()
        {
            DragDropHelper = new DragDropHelper(this);
            Loaded += (s, e) =>
            {
                // The callback returns Match on the first ScrollBar with vertical orientation and
                // assigns it on the spot; horizontal bars and all other visuals return Continue,
                // so the search goes on.
                VerticalScrollBar = __tvItemsView.FindVisualChild((d, deep, obj) =>
                {
                    if(d is System.Windows.Controls.Primitives.ScrollBar scrollBar)
                    {
                        if(scrollBar.Orientation == Orientation.Vertical)
                        {
                            VerticalScrollBar = d;
                            return UIExtensions.TraverseTree.Match;
                        }
                    }

                    return UIExtensions.TraverseTree.Continue;
                }, null);
            };

            InitializeComponent();
        }

        public DragDropHelper DragDropHelper { get; private set; }


        /// <summary>
        /// Result of analysing a drag position. LandSide Top or Bottom means insert before or after
        /// LandData and shows the marker; Stretch means drop into it with no marker. Reset gives
        /// the "no target" state: no element, Stretch, effect None, no data.
        /// </summary>
        public struct stDropPlace
        {
            public FrameworkElement LandZone;
            public VerticalAlignment LandSide;
            public DragDropEffects DragEffect;
            public ElementReference LandData;
            public void Reset()
            {
                LandZone = null;
                LandSide = VerticalAlignment.Stretch;
                DragEffect = DragDropEffects.None;
                LandData = null;
            }
        }

        /// <summary>
        /// A single instance lives across all drag events of this control, so it can tell whether
        /// the pointer stays on the same target between DragOver calls.
        /// </summary>
        private MouseOverTimer _mouseOverTimer = new MouseOverTimer();

        /// <summary>
        /// Expands a collapsed drop target once the pointer has stayed on it for one second.
        /// Because Start restarts the timer only when the target data changes, repeated DragOver
        /// calls on one item let the tick fire.
        /// </summary>
        class MouseOverTimer
        {
            private ElementReference TargetData;
            private FrameworkElement TargetFrameworkElement;
            private Point LastMousePos;
            private DispatcherTimer Timer = new DispatcherTimer();
            public MouseOverTimer()
            {
                // A one-second delay before auto-expanding.
                Timer.Interval = new TimeSpan(0, 0, 0, 1);
                Timer.Stop();
                Timer.Tick += (s, e) =>
                {
                    // The timer fires at most once per target: it stops on its first tick.
                    Timer.Stop();
                    // Hit-tests the target at the last recorded pointer position; the item expands
                    // only if the pointer is still over it and the left button is still pressed.
                    var hit = VisualTreeHelper.HitTest(TargetFrameworkElement, LastMousePos);
                    if(hit != null && Mouse.LeftButton.HasFlag(MouseButtonState.Pressed) && TargetData != null)
                    {
                        TargetData.IsExpanded = true;
                    }
                };
            }

            public void Start(FrameworkElement targetFrameworkElement, DragEventArgs e)
            {
                var data = UIExtensions.GetDataContext<ElementReference>(targetFrameworkElement);
                // A new target element restarts the countdown; the same data keeps the running
                // timer, and null data leaves it stopped.
                if(TargetData != data)
                {
                    TargetFrameworkElement = targetFrameworkElement;
                    Timer.Stop();
                    TargetData = data;
                    if(TargetData != null)
                        Timer.Start();
                }
                // The position is refreshed on every call, including for an unchanged target, so
                // the tick tests the latest pointer location.
                if(TargetFrameworkElement != null)
                    LastMousePos = e.GetPosition(TargetFrameworkElement);
            }

            /// <summary>
            /// Clearing the target makes the next Start, even on the same item, count as a change
            /// and begin a fresh one-second wait.
            /// </summary>
            internal void Stop()
            {
                Timer.Stop();
                TargetFrameworkElement = null;
                TargetData = null;
            }
        }

        /// <summary>
        /// Written by the hit-test callbacks during DropTargetFromDrag; they are cleared before
        /// each test, because the callbacks write only when they find something.
        /// </summary>
        private FrameworkElement _hitTestFrameworkElement;
        private ElementReference _hitTestData;
        private stDropPlace _dropPlace;

        /// <summary>
        /// Shows the marker at the top of the target, at the bottom of its header row, or at half
        /// that height for any other side. Example: an item at y=40 whose header is 20 high and
        /// whose expanded height is 100 puts a Bottom marker at 60, not 140. The marker is hidden
        /// when the side is Stretch or no target exists.
        /// </summary>
        private void PlaceInsertMarker(UIElement view, ref stDropPlace dropPlace)
        {
            if(bdInsertMarker != null)
            {
                if(dropPlace.LandSide != VerticalAlignment.Stretch && dropPlace.LandData != null && dropPlace.LandZone != null)
                {
                    var landZone = dropPlace.LandZone;
                    // Despite its name, this is the target's top-left corner translated into the
                    // view's coordinates.
                    var transformedLandBottom = landZone.TranslatePoint(new Point(), view);
                    var landHeight = landZone.ActualHeight;
                    if(landZone is TreeViewItem targetTreeViewItem)
                    {
                        var header = targetTreeViewItem.GetTreeViewItemPartHeader();
                        if(header != null)
                        {
                            landHeight = header.ActualHeight;
                        }
                    }
                    var offsetTop = 0d;
                    switch(dropPlace.LandSide)
                    {
                        case VerticalAlignment.Top:
                            offsetTop = transformedLandBottom.Y;
                            break;
                        case VerticalAlignment.Bottom:
                            offsetTop = transformedLandBottom.Y + landHeight;
                            break;
                        default:
                            offsetTop = transformedLandBottom.Y + landHeight / 2;
                            break;
                    }
                    // The computed offset goes into the marker's top margin.
                    bdInsertMarker.Margin = new Thickness(0, offsetTop, 0, 0);
                    bdInsertMarker.Visibility = Visibility.Visible;
                }
                else
                    bdInsertMarker.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stops at the first TreeViewItem hit and records it as the landing element, replacing
        /// whatever the filter last recorded.
        /// </summary>
        private HitTestResultBehavior DropLandHitTestResult(HitTestResult result)
        {
            if(result.VisualHit is TreeViewItem h2)
            {
                var data = result.VisualHit.GetDataContext<ElementReference>();
                _hitTestFrameworkElement = h2;
                return HitTestResultBehavior.Stop;
            }
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Skips invisible or non-hit-testable subtrees. For any other visual it records the
        /// element whenever its bound ElementReference differs from the last one seen, so after the
        /// walk the fields hold the last distinct data met.
        /// </summary>
        private HitTestFilterBehavior DropLandHitTestFilter(DependencyObject o)
        {
            if(o is UIElement uIElement)
            {
                if(!(uIElement.IsVisible && uIElement.IsHitTestVisible))
                {
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
            }
            var f = o as FrameworkElement;
            var d = f.GetDataContext<ElementReference>();
            if(d != null && _hitTestData != d)
            {
                _hitTestFrameworkElement = f;
                _hitTestData = d;
            }

            return HitTestFilterBehavior.Continue;
        }

        protected stDropPlace DropTargetFromDrag(DragEventArgs e)
        {
            var result = new stDropPlace();
            result.Reset();

            // Only drags that carry an ElementReference in DragTypeFormat are considered; anything
            // else gets the reset result with effect None.
            ElementReference dragData = e.Data.GetData(ElementReference.DragTypeFormat) as ElementReference;
            if(dragData == null)
                return result;
            
            if(!(e.Source is FrameworkElement container))
                return result;

            _hitTestFrameworkElement = null;
            _hitTestData = null;

            VisualTreeHelper.HitTest(container,
                new HitTestFilterCallback(this.DropLandHitTestFilter),
                new HitTestResultCallback(this.DropLandHitTestResult),
                new PointHitTestParameters(e.GetPosition(container)));

            result.LandZone = _hitTestFrameworkElement;
            result.LandData = _hitTestData;

            // If no bound element is under the pointer, the element found is discarded as well,
            // giving the "no target" state.
            if(result.LandData == null)
            {
                result.Reset();
                return result;
            }

            // Starts as a copy when Ctrl is held or the dragged element cannot be reordered; later
            // cases may turn this off.
            bool canCopy =
                e.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ||
                !ElementReference.CanReorder(dragData);

            // Dropping on a tab always goes into it, with no insert marker.
            if(result.LandData is SettingsModel.Tab t)
            {
                result.LandSide = VerticalAlignment.Stretch;
                result.DragEffect = DragDropEffects.Move;
            }

            else
            {
                // The hit may be an inner element of a row, so the search climbs to the enclosing
                // tree item.
                var treeViewItem = result.LandZone as TreeViewItem ?? UIExtensions.FindVisualParent<TreeViewItem>(result.LandZone);
                if(treeViewItem != null)
                {
                    var pos = e.GetPosition(treeViewItem);
                    // Starts as a move; pairs not matched below keep Stretch from the reset.
                    result.DragEffect = DragDropEffects.Move;

                    if(result.LandData is SettingsModel.Component)
                    {
                        if(dragData is SettingsModel.Component)
                        {
                            // Upper half inserts before and lower half after. Example: a 24-high
                            // item gives Top at y=10 and Bottom at y=15.
                            if(pos.Y <= (treeViewItem.ActualHeight / 2))
                                result.LandSide = VerticalAlignment.Top;
                            else
                                result.LandSide = VerticalAlignment.Bottom;
                            // Within the same category this is a reorder, so it stays a move even
                            // with Ctrl held.
                            if((dragData as SettingsModel.Component).MyCategory() == (result.LandData as SettingsModel.Component).MyCategory())
                                canCopy = false;
                        }
                        else if(dragData is SettingsModel.Category)
                        {
                            // A category cannot land among components, so the target moves up to
                            // the enclosing tree item, and the drop is placed after it.
                            treeViewItem = UIExtensions.FindVisualParent<TreeViewItem>(treeViewItem);
                            result.LandZone = treeViewItem;
                            result.LandData = treeViewItem.GetDataContext<ElementReference>();
                            result.LandSide = VerticalAlignment.Bottom;
                        }
                    }

                    else if(result.LandData is SettingsModel.Category c)
                    {
                        if(dragData is SettingsModel.Component)
                        {
                            // An expanded category shows the marker below its header; a collapsed
                            // one takes the component into itself with no marker.
                            if(c.IsExpanded)
                                result.LandSide = VerticalAlignment.Bottom;
                            else
                                result.LandSide = VerticalAlignment.Stretch;
                        }

                        else if(dragData is SettingsModel.Category)
                        {
                            // Header height is used instead of the item's full height, so an
                            // expanded category's children do not widen its lower half.
                            var header = treeViewItem.GetTreeViewItemPartHeader();

                            if(pos.Y <= (header.ActualHeight / 2))
                                result.LandSide = VerticalAlignment.Top;
                            else
                                result.LandSide = VerticalAlignment.Bottom;
                        }
                    }
                }
            }

            // None remains only when no tree item was found; every other case becomes Copy or Move
            // according to canCopy.
            if(result.DragEffect != DragDropEffects.None)
                result.DragEffect = canCopy ? DragDropEffects.Copy : DragDropEffects.Move;

            return result;
        }

        /// <summary>
        /// Leaving the view hides the marker and cancels any pending auto-expand.
        /// </summary>
        private void OnViewCustom_PreviewDragLeave(object sender, DragEventArgs e)
        {
            bdInsertMarker.Visibility = Visibility.Collapsed;
            _mouseOverTimer.Stop();
        }

        /// <summary>
        /// The drop place is recomputed on every pointer move and kept for OnDrop.
        /// </summary>
        private void OnViewCustom_DragOver(object sender, DragEventArgs e)
        {
            _dropPlace = DropTargetFromDrag(e);

            if(_dropPlace.LandData != null)
            {
                var root = this as FrameworkElement;
                if(root != null)
                {
                    // The marker offsets are computed relative to this control.
                    PlaceInsertMarker(root, ref _dropPlace);

                    e.Effects = _dropPlace.DragEffect;

                    if(_dropPlace.LandData != null)
                    {
                        var dragedRef = e.Data.GetData(ElementReference.DragTypeFormat) as ElementReference;

                        // Dragging a component over a category, or anything over a tab, activates
                        // and focuses the target.
                        bool setIsActive = false;
                        if(_dropPlace.LandData is Category)
                        {
                            setIsActive = dragedRef is SettingsModel.Component;
                        }
                        else if(_dropPlace.LandData is SettingsModel.Tab)
                        {
                            setIsActive = true;
                        }
                        if(setIsActive)
                        {
                            _dropPlace.LandData.IsActive = true;
                            if(_dropPlace.LandZone != null)
                            {
                                _dropPlace.LandZone.SetFocus();
                            }
                        }
                    }

                }
                // Collapsed targets start or continue the auto-expand countdown; expanded ones
                // cancel it.
                if(!_dropPlace.LandData.IsExpanded)
                {
                    _mouseOverTimer.Start(_dropPlace.LandZone, e);
                }
                else
                    _mouseOverTimer.Stop();
            }
            else
            {
                // No target means the drop is refused.
                e.Effects = DragDropEffects.None;
            }
        }

        private void OnViewCustom_DragEnter(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// The marker is hidden before the drop is processed.
        /// </summary>
        private void OnViewCustom_OnPreviewDrop(object sender, DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            bdInsertMarker.Visibility = Visibility.Collapsed;
        }

        private void OnViewCustom_OnDrop(object sender, DragEventArgs e)
        {
            // If the base handling already consumed the drop, nothing more happens here.
            base.OnDrop(e);
            if(e.Handled)
                return;
            var dragedRef = e.Data.GetData(ElementReference.DragTypeFormat) as ElementReference;
            // Relies on the _dropPlace computed by the last DragOver rather than recomputing it at
            // drop time.
            if(dragedRef != null && _dropPlace.LandData != null)
            {
                // Ctrl or a non-reorderable element means a copy. The clone's Parent is cleared,
                // so it is detached before DoDrop places it.
                if(!ElementReference.CanReorder(dragedRef) ||
                    e.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
                {
                    // On ne veut pas dplacer l'lment, alors on fait une copie
                    dragedRef = dragedRef.Clone();
                    dragedRef.Parent = null;
                }
                // The target performs the insertion, using the side chosen during DragOver and the
                // element that received the drop.
                _dropPlace.LandData.DoDrop(dragedRef, _dropPlace.LandSide, e.Source as FrameworkElement);
            }

        }
    }
}
