/*
 * Moves an item inside an ItemsControl by drag and drop and shows an insertion line where the item
 * will land. StartDragging finds the row under the pointer, lets an optional filter cancel the
 * drag, and then constructs a manager. That constructor runs the whole drag: it hooks
 * PreviewDragOver and GiveFeedback, adds a DragAdorner to the scope's adorner layer, blocks in
 * DragDrop.DoDragDrop, and afterwards restores AllowDrop and unhooks the handlers. While the drag
 * runs, DragOver records the target item and side in a DropData payload. The control's Drop
 * handler must call DoDrop, which reads that payload and moves the item in the bound
 * ObservableCollection.
 */
namespace Jalvador.SharedLibrary
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System;

    /// <summary>
    /// This class supports drag and drop in wpf .NET Framework
    /// </summary>
    /// <typeparam name="ElementType">
    /// The associated type of items in the control that you want to make support for drag and drop.
    /// </typeparam>
    public class DragAndMoveManager<ElementType> where ElementType : class
    {
        /// <summary>
        /// Payload placed in the DataObject under DataName. DragOver and DragSource_GiveFeedback
        /// update the target fields of this instance during the drag, and DoDrop reads them from
        /// the payload when the drop happens.
        /// </summary>
        public class DropData
        {
            /// <summary>
            /// Format key used both when building the DataObject and when DoDrop checks
            /// GetDataPresent, so the two must match.
            /// </summary>
            public const string DataName = "DropData";

            public DropData(ElementType draggedElement)
            {
                this.DraggedElement = draggedElement;
            }

            public ElementType DraggedElement { get; private set; }
            /// <summary>
            /// Item the pointer was last over, or null after feedback reported no allowed effect;
            /// DoDrop moves nothing while this is null.
            /// </summary>
            public ElementType DropTarget { get; set; }
            /// <summary>
            /// Top means insert before DropTarget and Bottom means insert after it. DragOver sets
            /// it together with DropTarget, so whenever DropTarget is non-null this holds the side
            /// chosen for that target.
            /// </summary>
            public VerticalAlignment TargetDropSide { get; set; }
        }

        /// <summary>
        /// The same instance that is stored in the DataObject for the current drag.
        /// </summary>
        DropData _dropData;
        /// <summary>
        /// Insertion line shown over DragScope. It is set to null after the drag, so any DragOver
        /// that still arrives does nothing.
        /// </summary>
        DragAdorner _adorner;
        AdornerLayer _layer;
        ItemsControl _dragScope;
        bool _isDragging;
        ElementType _dragElement;

        /// <summary>
        /// Runs one full drag synchronously. DoDragDrop does not return until the user drops or
        /// cancels, so everything after it is cleanup. The previous AllowDrop value is restored,
        /// and both handlers are removed so that a later drag on the same control does not run this
        /// instance's code.
        /// </summary>
        DragAndMoveManager(MouseEventArgs e, ItemsControl dragScope, ItemsControl dragSource, ElementType dragElement)
        {
            this.DragScope = dragScope;
            this._dragElement = dragElement;

            var allowDrop = this.DragScope.AllowDrop;
            // Drop must be enabled on the scope for drag events such as PreviewDragOver to be
            // raised on it during the drag.
            this.DragScope.AllowDrop = true;
            this.DragScope.PreviewDragOver += this.DragOver;
            dragSource.GiveFeedback += this.DragSource_GiveFeedback;

            this._adorner = new DragAdorner(this.DragScope);
            this._adorner.Visibility = Visibility.Hidden;    // Make the drag adorner initially invisible.
            // The adorner layer above DragScope hosts the insertion line for the whole drag.
            this._layer = AdornerLayer.GetAdornerLayer(this.DragScope);
            this._layer.Add(this._adorner);
            this.IsDragging = true;

            this._dropData = new DropData(dragElement);
            DataObject data = new DataObject(DropData.DataName, _dropData);

            // Only Move is offered as an effect. While this call blocks, DragOver and
            // DragSource_GiveFeedback run on this instance.
            DragDrop.DoDragDrop(dragSource, data, DragDropEffects.Move);

            this.DragScope.AllowDrop = allowDrop;
            AdornerLayer.GetAdornerLayer(this.DragScope).Remove(this._adorner);
            this._adorner = null;
            this.DragScope.PreviewDragOver -= this.DragOver;
            dragSource.GiveFeedback -= this.DragSource_GiveFeedback;
            this.IsDragging = false;
        }

        /// <summary>
        /// The top container for items
        /// </summary>
        public ItemsControl DragScope
        {
            get
            {
                return this._dragScope;
            }
            set
            {
                this._dragScope = value;
            }
        }

        /// <summary>
        /// Dragging is in progress right now?
        /// </summary>
        public bool IsDragging
        {
            get
            {
                return this._isDragging;
            }
            set
            {
                this._isDragging = value;
            }
        }

        /// <summary>
        /// Shows the insertion line only while the current target accepts the drop. When the effect
        /// is None it also clears DropTarget, so dropping there leaves the collection unchanged in
        /// DoDrop.
        /// </summary>
        void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            bool showAdorner = e.Effects != DragDropEffects.None;

            if (this._adorner.IsVisible != showAdorner)
            {
                this._adorner.Visibility = showAdorner ? Visibility.Visible : Visibility.Hidden;
            }

            if (!showAdorner)
            {
                _dropData.DropTarget = null;
            }
        }

        /// <summary>
        /// Tracks the pointer over DragScope. It finds the item whose container is under the
        /// pointer, scrolls the nearest ScrollViewer when the pointer is near its edges, places the
        /// insertion line above or below that container, and records the item and side in
        /// _dropData. If the hit visual's DataContext is not an ElementType, or its container is
        /// not generated, nothing is updated and the previous target stays.
        /// </summary>
        void DragOver(object sender, DragEventArgs args)
        {
            if (this._adorner != null)
            {
                Point currentPosition = args.GetPosition(this.DragScope);

                if (this.DragScope != null)
                {
                    HitTestResult result = VisualTreeHelper.HitTest(this.DragScope, currentPosition);

                    if (result != null)
                    {
                        FrameworkElement visualHit = result.VisualHit as FrameworkElement;
                        // The data item comes from the DataContext of the hit visual, which inside
                        // an item container is inherited from the container's item.
                        ElementType underMouseItem = visualHit == null ? null : visualHit.DataContext as ElementType;

                        if (underMouseItem != null)
                        {
                            FrameworkElement container = GetContainerFromObject(underMouseItem, this.DragScope);

                            if (container != null)
                            {
                                double w = container.ActualWidth;
                                double h = container.ActualHeight;
                                // Walks up from the container with no depth limit to the nearest
                                // ScrollViewer, which may be null.
                                ScrollViewer scrollViewer = container.FindVisualParent<ScrollViewer>(int.MaxValue);

                                // Scroll automatically
                                ScrollContentPresenter scp = scrollViewer?.Template.FindName("PART_ScrollContentPresenter", scrollViewer) as ScrollContentPresenter;

                                if (scp != null)
                                {
                                    // The edge zone height is half the row height clamped to the
                                    // range 3 to 20. A 30-pixel row gives min(15, 20) = 15, a
                                    // 4-pixel row gives 2, which is raised to 3, and an 80-pixel
                                    // row gives 20.
                                    double deltaDistance = Math.Max(3.0, Math.Min(h / 2.0, 20.0));
                                    double offset = args.GetPosition(scp).Y;

                                    // Scrolls up when the pointer is inside the top edge zone and
                                    // the view is not at the top. With CanContentScroll the offset
                                    // counts items, so one step is 1; otherwise it counts pixels,
                                    // and one step is the row height h.
                                    if (scrollViewer.VerticalOffset > 0.0 && offset < deltaDistance)
                                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (scrollViewer.CanContentScroll ? 1.0 : h));

                                    // Scrolls down by the same step when the pointer is inside the
                                    // bottom edge zone of the presenter.
                                    if (scrollViewer.VerticalOffset < scrollViewer.ExtentHeight && offset > scp.ActualHeight - deltaDistance)
                                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + (scrollViewer.CanContentScroll ? 1.0 : h));
                                }

                                Point rowPosition = args.GetPosition(container);

                                // The upper half of the row puts the line on the container's top
                                // edge, and the lower half puts it on the bottom edge at top plus
                                // h. For a 30-pixel row whose top is at y=100 in DragScope, a
                                // pointer at 10 inside the row gives TopOffset 100, and a pointer
                                // at 20 gives 130.
                                if (rowPosition.Y < h / 2.0)
                                {
                                    Point top_left = container.TransformToVisual(this.DragScope).Transform(new Point(0, 0));
                                    this._adorner.LeftOffset = top_left.X;
                                    this._adorner.TopOffset = top_left.Y;
                                    this._dropData.TargetDropSide = VerticalAlignment.Top;
                                }
                                else
                                {
                                    Point bottom_left = container.TransformToVisual(this.DragScope).Transform(new Point(0, 0));
                                    this._adorner.LeftOffset = bottom_left.X;
                                    this._adorner.TopOffset = bottom_left.Y + h;
                                    this._dropData.TargetDropSide = VerticalAlignment.Bottom;
                                }

                                // The line spans the visible viewport width when a ScrollViewer
                                // encloses the row, otherwise the row's own width.
                                if (scrollViewer != null)
                                    this._adorner.SeparatorLength = scrollViewer.ViewportWidth;
                                else
                                    this._adorner.SeparatorLength = w;

                                // Recorded after the side and the line position, so the target and
                                // the side always describe the same row.
                                this._dropData.DropTarget = underMouseItem;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function should be called when you want to start dragging.
        /// </summary>
        /// <param name="itemsContainer">The control that you want to make support drag and drop</param>
        /// <param name="e">Mouse event</param>
        public static void StartDragging(ItemsControl itemsContainer, MouseButtonEventArgs e)
        {
            // No filter is passed, so any row holding an ElementType can be dragged.
            StartDragging(itemsContainer, e, null);
        }

        /// <summary>
        /// This function should be called when you want to start dragging.
        /// </summary>
        /// <param name="itemsContainer">The control that you want to make support drag and drop</param>
        /// <param name="e">Mouse event</param>
        public static void StartDragging(ItemsControl itemsContainer, MouseButtonEventArgs e, CancelEventHandler filter)
        {
            // Entry point for a mouse handler. It finds the row under the pointer by hit-testing
            // each generated container, selects that row when the control is a Selector, and
            // starts a drag of its item unless the filter sets Cancel. It returns without dragging
            // when no row is under the pointer or the item is not an ElementType. The call does
            // not return until the drag ends, because the constructor blocks in DoDragDrop.
            if (itemsContainer != null)
            {
                // Passing e.GetPosition lets the helper get the pointer position relative to each
                // candidate container.
                int currentRow = GetContainerCurrentRowIndex(e.GetPosition, itemsContainer);

                if (currentRow < 0) return;

                if (itemsContainer is System.Windows.Controls.Primitives.Selector)
                {
                    ((System.Windows.Controls.Primitives.Selector)itemsContainer).SelectedIndex = currentRow;
                }

                ElementType dragElement = itemsContainer.Items[currentRow] as ElementType;

                if (dragElement != null)
                {
                    CancelEventArgs cancel = new CancelEventArgs();

                    if (filter != null)
                    {
                        // The filter receives the container as sender and can veto this drag by
                        // setting Cancel.
                        filter(itemsContainer, cancel);
                        if (cancel.Cancel) return;
                    }

                    // The instance is not kept, because its constructor performs the whole drag
                    // and its cleanup.
                    new DragAndMoveManager<ElementType>(e, itemsContainer, itemsContainer, dragElement);
                }
            }
        }

        /// <summary>
        /// The function should be called in the 'Drop' event function.
        /// </summary>
        /// <param name="e">Drag event</param>
        /// <param name="collection">The items source collection</param>
        /// <param name="moveAction">Move action</param>
        public static void DoDrop(DragEventArgs e, ObservableCollection<ElementType> collection, Action<ObservableCollection<ElementType>, int, int> moveAction = null)
        {
            // Called from the Drop handler. It turns the recorded target and side into a
            // destination index and moves the dragged item there, through moveAction when one is
            // given, otherwise with ObservableCollection.Move. e.Handled is set even when the data
            // holds no DropData or no target was recorded.
            if (e.Data.GetDataPresent(DropData.DataName))
            {
                DropData dropData = e.Data.GetData(DropData.DataName) as DropData;

                if (dropData != null && dropData.DropTarget != null)
                {
                    ElementType actualDropTarget = dropData.DropTarget;
                    ElementType dragElement = dropData.DraggedElement;

                    if (actualDropTarget != null && dragElement != null && actualDropTarget != dragElement)
                    {
                        int newTargetIndex = collection.IndexOf(actualDropTarget);
                        int oldTargetIndex = collection.IndexOf(dragElement);

                        // Move removes the item before inserting it, so the index is adjusted by
                        // direction. With [A,B,C,D], dropping D (3) below B (1) raises the index
                        // to 2 and gives [A,B,D,C]. Dropping A (0) above C (2) lowers it to 1 and
                        // gives [B,A,C,D]. Dropping A below C keeps 2 and gives [B,C,A,D].
                        if (dropData.TargetDropSide == VerticalAlignment.Bottom && oldTargetIndex > newTargetIndex)
                        {
                            ++newTargetIndex;
                        }

                        if (dropData.TargetDropSide == VerticalAlignment.Top && oldTargetIndex < newTargetIndex)
                        {
                            --newTargetIndex;
                        }

                        // Keeps the destination within 0 to Count-1.
                        if (newTargetIndex >= collection.Count)
                        {
                            newTargetIndex = collection.Count - 1;
                        }

                        if (newTargetIndex < 0)
                        {
                            newTargetIndex = 0;
                        }

                        // Equal indexes mean the item is already in place, for example when B is
                        // dropped below A in [A,B,C]: the index 0 is raised to 1, which is B's own
                        // index.
                        if (oldTargetIndex != newTargetIndex)
                        {
                            if (moveAction != null)
                            {
                                // moveAction receives the collection and both indexes and performs
                                // the move itself.
                                moveAction(collection, oldTargetIndex, newTargetIndex);
                            }
                            else
                            {
                                collection.Move(oldTargetIndex, newTargetIndex);
                            }
                        }
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Returns the index of the first item whose container is under the pointer. It returns -1
        /// when no container is under the pointer, when the list is empty, or when containers are
        /// not generated. Every item is checked in order until a hit is found.
        /// </summary>
        public static int GetContainerCurrentRowIndex(GetDragDropPosition pos, ItemsControl container)
        {
            int curIndex = -1;

            for (int i = 0; i < container.Items.Count; ++i)
            {
                FrameworkElement element = GetContainerFromIndex(i, container);

                if (element != null && IsTheMouseOnTargetRow(element, pos))
                {
                    curIndex = i;
                    break;
                }
            }

            return curIndex;
        }

        /// <summary>
        /// Asks pos for the pointer position relative to theTarget and hit-tests theTarget at that
        /// point; a hit means the pointer lies over that row.
        /// </summary>
        static bool IsTheMouseOnTargetRow(Visual theTarget, GetDragDropPosition pos)
        {
            Point position = pos((IInputElement)theTarget);
            return VisualTreeHelper.HitTest(theTarget, position) != null;
        }

        /// <summary>
        /// Get the container from index value.
        /// </summary>
        static FrameworkElement GetContainerFromIndex(int index, ItemsControl container)
        {
            // Containers are queried only after the generator reports ContainersGenerated; before
            // that, null is returned and the caller treats the row as absent.
            if (container.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // In some cases this may be NULL
                return null;
            }

            return container.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
        }

        /// <summary>
        /// Get the container from the object instance.
        /// </summary>
        static FrameworkElement GetContainerFromObject(ElementType obj, ItemsControl container)
        {
            // Uses the same generator-state guard. The result is also null when obj has no
            // realized container, for example a row removed by virtualization.
            if (container.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // In some cases this may be NULL
                return null;
            }

            return container.ItemContainerGenerator.ContainerFromItem(obj) as FrameworkElement;
        }

        /// <summary>
        /// Matches the signature of the GetPosition method of mouse and drag event arguments, so
        /// either method group can be passed.
        /// </summary>
        public delegate Point GetDragDropPosition(IInputElement theElement);
    }

    /// <summary>
    /// Draws one DragInsertCursor over the adorned element and positions it with a translate
    /// transform built from LeftOffset and TopOffset, which are in the adorned element's
    /// coordinates.
    /// </summary>
    class DragAdorner : Adorner
    {
        protected UIElement _owner;
        DragInsertCursor _cursor;
        double _leftOffset;
        double _topOffset;

        public DragAdorner(UIElement owner) : base(owner)
        {
            // Let the drag source specify this. Default visibility
            // is hidden.
            this.Visibility = Visibility.Hidden;
            _owner = owner;
            _cursor = new DragInsertCursor();
        }

        /// <summary>
        /// Setting either offset asks the adorner layer to update, which re-runs
        /// GetDesiredTransform so the line moves at once.
        /// </summary>
        public double LeftOffset
        {
            get
            {
                return _leftOffset;
            }
            set
            {
                _leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get
            {
                return _topOffset;
            }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        public double SeparatorLength
        {
            get
            {
                return this._cursor.__Line.Width;
            }
            set
            {
                this._cursor.__Line.X1 = value;
            }
        }

        /// <summary>
        /// Parent is null until the adorner is added to a layer; in that case offsets are stored
        /// and used at the next update.
        /// </summary>
        void UpdatePosition()
        {
            // Ask the parent AdornerLayer to update the adorners of the adorned element.
            AdornerLayer adazz = (AdornerLayer)this.Parent;

            if (adazz != null)
            {
                adazz.Update(this.AdornedElement);
            }
        }

        /// <summary>
        /// The cursor is the only child, so it is returned for any index.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return this._cursor;
        }

        protected override int VisualChildrenCount { get { return 1; } }

        // Override the MeasureOverride method.
        protected override Size MeasureOverride(Size finalSize)
        {
            // The adorner reports the cursor's desired size as its own.
            _cursor.Measure(finalSize);
            return _cursor.DesiredSize;
        }

        // Override the ArrangeOverride method.
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The cursor is arranged at the origin; its position on screen comes only from the
            // transform in GetDesiredTransform.
            _cursor.Arrange(new Rect(_cursor.DesiredSize));
            return finalSize;
        }

        // Override the GetDesiredTransform() method.
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // Be sure to call the base class GetDesiredTransform() method.
            GeneralTransformGroup result = new GeneralTransformGroup();

            result.Children.Add(base.GetDesiredTransform(transform));
            
            // The offsets are appended after the base transform, so they act in the adorned
            // element's coordinates. Freezing makes the transform read-only.
            TranslateTransform v = new TranslateTransform(this._leftOffset, this._topOffset);
            v.Freeze();
            result.Children.Add(v);

            return result;
        }
    }

    /// <summary>
    /// The adorner user-control that shows a separator at a specific position during the drag and drop event.
    /// </summary>
    public partial class DragInsertCursor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// InitializeComponent loads the control's XAML markup that draws the separator.
        /// </summary>
        public DragInsertCursor()
        {
            this.InitializeComponent();
        }
    }
}
