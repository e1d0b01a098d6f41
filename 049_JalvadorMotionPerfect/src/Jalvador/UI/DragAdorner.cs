using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalvador.UI
{
    /// <summary>
    /// Adorner that draws a single insert-cursor line, offset by LeftOffset and TopOffset within
    /// the adorned element.
    /// </summary>
    internal class DragAdorner : Adorner
    {
        protected UIElement _owner;

        private ButtonInsertCursor _cursor;

        private double _leftOffset;
        private double _topOffset;

        #region constructors

        /// <summary>
        /// This constructor leaves _cursor null, so GetVisualChild and layout would fail if it is
        /// used.
        /// </summary>
        public DragAdorner(UIElement owner) : base(owner) 
        {

        }

        public DragAdorner(UIElement owner, UIElement adornElement)
            : base(owner)
        {
            this.Visibility = Visibility.Hidden;
            _owner = owner;

            _cursor = new ButtonInsertCursor();
            _cursor.SizeChanged += new SizeChangedEventHandler(Cursor_SizeChanged);
        }
        #endregion


        /// <summary>
        /// keep cursor adorner centered on mouse pointer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Cursor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Shifting by half the size centres the cursor on its position; a 4 by 20 cursor moves
            // by -2 and -10.
            var transform = new TranslateTransform(-e.NewSize.Width / 2, -e.NewSize.Height / 2);
            // Freezing makes the transform read-only, so WPF does not track changes to it.
            transform.Freeze();

            _cursor.RenderTransform = transform;
        }


        /// <summary>
        /// offset of cursor postion when not dragging
        /// </summary>
        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                // The layer re-queries GetDesiredTransform only after Update, so every offset
                // change must call it.
                UpdatePosition();
            }
        }
        /// <summary>
        /// offset of cursor postion when not dragging
        /// </summary>
        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// length of "|" representing insert position
        /// </summary>
        /// <value></value>
        public double SeparatorLength
        {
            // The setter writes Y1 while the getter reads Height, so a value set is not
            // necessarily the value read back.
            get { return _cursor.__Line.Height; }
            set { _cursor.__Line.Y1 = value; }
        }

        /// <summary>
        /// update adorners to new position
        /// </summary>
        private void UpdatePosition()
        {
            AdornerLayer adornerLayer = this.Parent as AdornerLayer;

            if (adornerLayer != null)
                adornerLayer.Update(this.AdornedElement);
        }

        /// <summary>
        /// return adorned visual
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _cursor;
        }
        /// <summary>
        /// return adorned visual
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // Exactly one visual child, the cursor, matching GetVisualChild.
                return 1;
            }
        }

        #region Size/Position

        /// <summary>
        /// set size 
        /// </summary>
        protected override Size MeasureOverride(Size finalSize)
        {
            _cursor.Measure(finalSize);
            return _cursor.DesiredSize;
        }

        /// <summary>
        /// set size 
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The cursor is arranged at its desired size at the origin; placement comes from the
            // desired transform.
            _cursor.Arrange(new Rect(_cursor.DesiredSize));
            return finalSize;
        }

        /// <summary>
        /// position so it's centered at mouse location
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();

            result.Children.Add(base.GetDesiredTransform(transform));

            // The offsets are applied after the base transform, in the adorned element's
            // coordinates.
            var translate = new TranslateTransform(_leftOffset, _topOffset);
            translate.Freeze();

            result.Children.Add(translate);
            return result;
        }
        #endregion
    }
}
