using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;

namespace Jalvador.UI
{
    public class ButtonDrag
    {
        /// <summary>
        /// Store data that identifies item being dragged
        /// </summary>
        public class ButtonDropData
        {
            public ButtonDropData(UIElement draggedElement)
            {
                DraggedElement = draggedElement;
            }

            /// <summary>
            /// Name the data we put into Drag/Drop data
            /// </summary>
            public const string DataName = "ButtonDropData";

            /// <summary>
            /// reference to UIElement that started drag
            /// </summary>
            public UIElement DraggedElement { get; private set; }

            /// <summary>
            /// identify Target drop button
            /// </summary>
            public UIElement DropTarget { get; set; }

            // Which way to insert, Left/Right
            public HorizontalAlignment TargetDropSide { get; set; }
        }
        ButtonDropData _dropData;


        /// <summary>
        /// Runs the whole drag synchronously: DoDragDrop blocks until the drop completes or is
        /// cancelled, so everything after it is cleanup.
        /// </summary>
        public ButtonDrag(MouseEventArgs e
        , FrameworkElement dragScope
        , FrameworkElement dragSource
        , UIElement dragElement)
        {
            // set the item being dragged and the drop scope
            DragScope = dragScope;
            _dragElement = dragElement;

            // enable drag/drop in scope
            var beforeAllowDrop = DragScope.AllowDrop;

            DragScope.AllowDrop = true;
            DragScope.PreviewDragOver +=
                new DragEventHandler(DragOver);

            // enable UI feedback.Event handler is so we can turn adorner on/off
            dragSource.GiveFeedback +=
                new GiveFeedbackEventHandler(DragSource_GiveFeedback);

            // add visual feedback
            _adorner = new DragAdorner((UIElement)DragScope, _dragElement)
            {
                Visibility = Visibility.Hidden
            };

            // GetAdornerLayer returns null when the scope has no adorner layer above it, so Add
            // would throw here.
            _layer = AdornerLayer.GetAdornerLayer(DragScope);
            _layer.Add(_adorner);

            // setup data that is being dragged
            IsDragging = true;
            // This object travels inside the DataObject under DataName; DragOver and GiveFeedback
            // fill in DropTarget and TargetDropSide for the drop handler to read.
            _dropData = new ButtonDropData(dragElement as UIElement);
            var data = new DataObject(ButtonDrag.ButtonDropData.DataName, _dropData);

            // do the drag/drop, wait until finished
            DragDrop.DoDragDrop(dragSource, data, DragDropEffects.Move);

            // cleanup
            DragScope.AllowDrop = beforeAllowDrop;

            // Remove the adorner and detach both handlers so a later drag does not receive events
            // from this instance.
            AdornerLayer.GetAdornerLayer(DragScope).Remove(_adorner);
            _adorner = null;

            DragScope.PreviewDragOver -= new DragEventHandler(DragOver);
            dragSource.GiveFeedback -= new GiveFeedbackEventHandler(DragSource_GiveFeedback);
            IsDragging = false;
        }

        /// <summary>
        /// Walks up the visual tree starting with current itself; returns null when no ancestor of
        /// type T exists.
        /// </summary>
        public static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        public FrameworkElement DragScope
        {
            get { return _dragScope; }
            set { _dragScope = value; }
        }


        /// <summary>
        /// Control adorner being shown/hidden
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Any effect other than None means the cursor shows a drop icon.
            bool showAdorner = (int)e.Effects != 0;

            // adorner is visible when mouse cursor is a "drop" icon
            if (_adorner.IsVisible != showAdorner)
            {
                _adorner.Visibility = (showAdorner ? Visibility.Visible : Visibility.Hidden);
            }

            // Clearing the target while no drop is possible keeps a stale button from being used
            // as the insert point.
            if (!showAdorner)
                _dropData.DropTarget = null;
        }

        /// <summary>
        /// Determine which visible button is under mouse.  Position
        /// adorner next to it, and note it as the drop target
        /// </summary>
        private void DragOver(object sender, DragEventArgs args)
        {
            // After cleanup _adorner is null, so late drag events are ignored.
            if (_adorner == null)
                return;

            Point p = args.GetPosition(DragScope);

            if (DragScope == null)
                return;

            HitTestResult result = VisualTreeHelper.HitTest(DragScope, p);

            if (result == null)
                return;

            // which button is under cursor
            Button button = FindAnchestor<Button>(result.VisualHit);
            if (button == null)
                return;

            // turn point into to selected button's coordinates
            Vector buttonVector = VisualTreeHelper.GetOffset(button);
            // Starts from the button's own origin before it is transformed
            // into scope coordinates.
            Point buttonPoint = new Point(0, 0);

            var width = button.ActualWidth;
            var height = button.ActualHeight;

            buttonPoint = button.TransformToVisual(DragScope).Transform(buttonPoint);

            // figure out which side drop occurs on
            if ((p.X - buttonPoint.X) < (width / 2))
            {
                _adorner.LeftOffset = buttonPoint.X;
                _dropData.TargetDropSide = HorizontalAlignment.Left;
            }
            else
            {
                _adorner.LeftOffset = buttonPoint.X + width;
                _dropData.TargetDropSide = HorizontalAlignment.Right;
            }

            // position where separator for insert is shown, and tell drop where to insert
            _adorner.SeparatorLength = height;
            // The marker is drawn centred vertically on the button, its length equal to the button
            // height.
            _adorner.TopOffset = buttonPoint.Y + (height / 2);

            _dropData.DropTarget = button;
        }

        public bool IsDragging
        {
            get { return _isDragging; }
            set { _isDragging = value; }
        }

        #region members

        // adorner that shows insert position
        private DragAdorner _adorner;


        // adorner layer for "DragScope'
        private AdornerLayer _layer;

        private FrameworkElement _dragScope;
        private bool _isDragging;
        private UIElement _dragElement;
        #endregion members

    }
}
