/*
 * Lays out an anchor element centered on the canvas, with room on each side for a target element.
 * It builds eight hit-test areas around the anchor and shows a preview of the target at the
 * matching position while the pointer is over one of them. ArrangeOverride recomputes the areas
 * and the committed target position whenever the arrange size changes. A left click inside an area
 * copies that area's two anchor styles into Anchor1 and Anchor2, whose change callbacks move the
 * committed target through UpdateState, and then raises AnchorSelected. MeasureOverride and
 * CalcSize size the canvas from the current actual sizes of the anchor and target elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// This canvas custom control defines an arrangement of rects around an anchor control. The rects
    /// are used as anchor points for a target control. When the mouse-pointer hovers above a rect, a 
    /// preview of the target is shown on the canvas. When the mouse button is clicked, the dependency
    /// properties for the two anchors are set to the new values and an event is raised.
    /// </summary>
    public partial class SelectMenuAlignmentControl : Canvas
    {
        /// <summary>
        /// One sensor area: the hit rectangle in canvas coordinates, the canvas position the target
        /// takes when this area is chosen, and the two anchor styles this area stands for.
        /// </summary>
        private class AreaType
        {
            public Rect _rect;

            public Point _targetPos;

            public AnchorStyles _anchor1;

            public AnchorStyles _anchor2;
        }

        /// <summary>
        /// Primary side of the anchor that the target is placed on; binds two-way by default, and
        /// each change repositions the target through UpdateState.
        /// </summary>
        public static readonly DependencyProperty Anchor1Property = DependencyProperty.Register("Anchor1", typeof(AnchorStyles), typeof(SelectMenuAlignmentControl), (PropertyMetadata)new FrameworkPropertyMetadata((object)AnchorStyles.Bottom, (PropertyChangedCallback)OnAnchor1Changed)
        {
            BindsTwoWayByDefault = true
        });

        /// <summary>
        /// Alignment along the primary side: Left or Right when Anchor1 is Top or Bottom, Top or
        /// Bottom when Anchor1 is Left or Right. With the defaults Bottom and Left, the target
        /// starts below the anchor and left-aligned.
        /// </summary>
        public static readonly DependencyProperty Anchor2Property = DependencyProperty.Register("Anchor2", typeof(AnchorStyles), typeof(SelectMenuAlignmentControl), (PropertyMetadata)new FrameworkPropertyMetadata((object)AnchorStyles.Left, (PropertyChangedCallback)OnAnchor2Changed)
        {
            BindsTwoWayByDefault = true
        });

        /// <summary>
        /// The metadata options make any change to either image property re-run measure and
        /// arrange.
        /// </summary>
        public static readonly DependencyProperty AnchorImageProperty = DependencyProperty.Register("AnchorImage", typeof(ImageSource), typeof(SelectMenuAlignmentControl), (PropertyMetadata)new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty TargetImageProperty = DependencyProperty.Register("TargetImage", typeof(ImageSource), typeof(SelectMenuAlignmentControl), (PropertyMetadata)new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Always eight entries, allocated once in the constructor and then overwritten in place by
        /// SetArea. Index order matters because mouse hit-testing takes the first area that
        /// contains the pointer.
        /// </summary>
        private AreaType[] _areas = new AreaType[8];

        /// <summary>
        /// Area under the pointer, or null when the pointer is over none; a click only commits
        /// while this is set.
        /// </summary>
        private AreaType _activeArea;

        /// <summary>
        /// Last arrange size; it starts as 0x0, so the areas are first built when an arrange with
        /// any other size occurs.
        /// </summary>
        private System.Windows.Size _lastSizeArrange;

        public SelectMenuAlignmentControl()
        {
            for (int i = 0; i < _areas.Length; i++)
            {
                _areas[i] = new AreaType();
            }
            InitializeComponent();
        }


        /// <summary>
        /// Builds the eight areas from the anchor's current actual size and canvas position, so it
        /// must run after ArrangeOverride has positioned the anchor. Top and bottom areas each
        /// cover one horizontal half of the anchor and are as tall as the target. Left and right
        /// areas are target-sized and sit just above the anchor's vertical midpoint for Bottom
        /// alignment, or just below it for Top alignment.
        /// </summary>
        private void CreateSensors()
        {
            double actualWidth = __Target.ActualWidth;
            double actualHeight = __Target.ActualHeight;
            double actualWidth2 = __CallerAnchor.ActualWidth;
            double actualHeight2 = __CallerAnchor.ActualHeight;
            double top = Canvas.GetTop(__CallerAnchor);
            double left = Canvas.GetLeft(__CallerAnchor);
            // Example: anchor at (42,22) sized 100x60, target 40x20. Area 0 is the rect
            // (42,2,50,20) with the target at (42,2). Area 1 is (92,2,50,20) with target x =
            // 42+100-40 = 102, so the right edges are flush. Area 4 is (2,32,40,20) with the
            // target at (2,62), so the bottom edges are flush.
            SetArea(0, AnchorStyles.Top, AnchorStyles.Left, left, top - actualHeight, actualWidth2 / 2.0, actualHeight, left, top - actualHeight);
            SetArea(1, AnchorStyles.Top, AnchorStyles.Right, left + actualWidth2 / 2.0, top - actualHeight, actualWidth2 / 2.0, actualHeight, left + actualWidth2 - actualWidth, top - actualHeight);
            SetArea(2, AnchorStyles.Bottom, AnchorStyles.Left, left, top + actualHeight2, actualWidth2 / 2.0, actualHeight, left, top + actualHeight2);
            SetArea(3, AnchorStyles.Bottom, AnchorStyles.Right, left + actualWidth2 / 2.0, top + actualHeight2, actualWidth2 / 2.0, actualHeight, left + actualWidth2 - actualWidth, top + actualHeight2);
            SetArea(4, AnchorStyles.Left, AnchorStyles.Bottom, left - actualWidth, top + actualHeight2 / 2.0 - actualHeight, actualWidth, actualHeight, left - actualWidth, top + actualHeight2 - actualHeight);
            SetArea(5, AnchorStyles.Left, AnchorStyles.Top, left - actualWidth, top + actualHeight2 / 2.0, actualWidth, actualHeight, left - actualWidth, top);
            SetArea(6, AnchorStyles.Right, AnchorStyles.Bottom, left + actualWidth2, top + actualHeight2 / 2.0 - actualHeight, actualWidth, actualHeight, left + actualWidth2, top + actualHeight2 - actualHeight);
            SetArea(7, AnchorStyles.Right, AnchorStyles.Top, left + actualWidth2, top + actualHeight2 / 2.0, actualWidth, actualHeight, left + actualWidth2, top);
        }

        /// <summary>
        /// Writes into the existing AreaType at index, which must be 0 to 7.
        /// </summary>
        private void SetArea(int index, AnchorStyles anchor1, AnchorStyles anchor2, double x, double y, double w, double h, double xPos, double yPos)
        {
            _areas[index]._rect.X = x;
            _areas[index]._rect.Y = y;
            _areas[index]._rect.Width = w;
            _areas[index]._rect.Height = h;
            _areas[index]._targetPos.X = xPos;
            _areas[index]._targetPos.Y = yPos;
            _areas[index]._anchor1 = anchor1;
            _areas[index]._anchor2 = anchor2;
        }

        public AnchorStyles Anchor1
        {
            get { return (AnchorStyles)GetValue(Anchor1Property); }
            set { SetValue(Anchor1Property, value); }
        }

        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            for (int i = 0; i < _areas.Length; i++)
            {
                // A point on a shared edge matches the lower index, since Rect.Contains includes
                // edges and the loop returns on the first match.
                if (_areas[i]._rect.Contains(e.GetPosition(this)))
                {
                    _activeArea = _areas[i];
                    // Moves the preview element, not the committed target, to the area's target
                    // position.
                    Canvas.SetLeft(__NewTarget, _activeArea._targetPos.X);
                    Canvas.SetTop(__NewTarget, _activeArea._targetPos.Y);
                    __NewTarget.Visibility = Visibility.Visible;
                    return;
                }
            }
            // Reached only when no area contains the pointer; only in that case does the base
            // handler run.
            _activeArea = null;
            __NewTarget.Visibility = Visibility.Hidden;
            base.OnPreviewMouseMove(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            // Clears the pending area as well as the preview, so a click after re-entering cannot
            // commit a stale area.
            _activeArea = null;
            __NewTarget.Visibility = Visibility.Hidden;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_activeArea != null)
            {
                // Setting Anchor1 first runs UpdateState with the old Anchor2, which can briefly
                // give a hidden combination such as Left with Left; setting Anchor2 then runs it
                // again with the matching pair. WPF skips the change callback for an unchanged
                // value, but AnchorSelected is still raised.
                Anchor1 = _activeArea._anchor1;
                Anchor2 = _activeArea._anchor2;
                if (AnchorSelected != null)
                {
                    AnchorSelected(this, EventArgs.Empty);
                }
            }
            base.OnMouseLeftButtonDown(e);
        }

        private static void OnAnchor1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SelectMenuAlignmentControl).UpdateState();
        }

        public AnchorStyles Anchor2
        {
            get { return (AnchorStyles)GetValue(Anchor2Property); }
            set { SetValue(Anchor2Property, value); }
        }

        private static void OnAnchor2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SelectMenuAlignmentControl).UpdateState();
        }

        public ImageSource AnchorImage
        {
            get { return (ImageSource)GetValue(AnchorImageProperty); }
            set { SetValue(AnchorImageProperty, value); }
        }

        public ImageSource TargetImage
        {
            get { return (ImageSource)GetValue(TargetImageProperty); }
            set { SetValue(TargetImageProperty, value); }
        }

        /// <summary>
        /// Places the committed target with the same formulas CreateSensors uses, so a committed
        /// choice lands where its preview was shown. Anchor1 picks the side and fixes one
        /// coordinate, and Anchor2 aligns the other coordinate to the anchor's matching edge. Any
        /// other value, including None or combined flags, hides the target but still writes its
        /// position.
        /// </summary>
        private void UpdateState()
        {
            // Skips all work while either named element is still unset.
            if (__CallerAnchor != null && __Target != null)
            {
                double top = Canvas.GetTop(__CallerAnchor);
                double left = Canvas.GetLeft(__CallerAnchor);
                double left2 = Canvas.GetLeft(__Target);
                double top2 = Canvas.GetTop(__Target);
                Visibility visibility = Visibility.Visible;
                switch (Anchor1)
                {
                    case AnchorStyles.Bottom:
                        top2 = top + __CallerAnchor.ActualHeight;
                        break;
                    case AnchorStyles.Top:
                        top2 = top - __Target.ActualHeight;
                        break;
                    case AnchorStyles.Left:
                        left2 = left - __Target.ActualWidth;
                        break;
                    case AnchorStyles.Right:
                        left2 = left + __CallerAnchor.ActualWidth;
                        break;
                    default:
                        visibility = Visibility.Hidden;
                        break;
                }
                // Example: Anchor1 = Right and Anchor2 = Bottom, with the anchor at (42,22) sized
                // 100x60 and the target 40x20, gives left 142 and top 22+60-20 = 62, the same as
                // area 6's target position.
                if ((Anchor1 & (AnchorStyles.Left | AnchorStyles.Right)) != 0)
                {
                    switch (Anchor2)
                    {
                        case AnchorStyles.Top:
                            top2 = top;
                            break;
                        case AnchorStyles.Bottom:
                            top2 = top + __CallerAnchor.ActualHeight - __Target.ActualHeight;
                            break;
                        default:
                            visibility = Visibility.Hidden;
                            break;
                    }
                }
                else
                {
                    switch (Anchor2)
                    {
                        case AnchorStyles.Left:
                            left2 = left;
                            break;
                        case AnchorStyles.Right:
                            left2 = left + __CallerAnchor.ActualWidth - __Target.ActualWidth;
                            break;
                        default:
                            visibility = Visibility.Hidden;
                            break;
                    }
                }
                Canvas.SetTop(__Target, top2);
                Canvas.SetLeft(__Target, left2);
                __Target.Visibility = visibility;
            }
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            // Centers the anchor with a 1-unit offset. With CalcSize's 182 width for a 100-wide
            // anchor and a 40-wide target, left becomes 1+41 = 42, leaving a 40-unit gap on the
            // right.
            Canvas.SetLeft(__CallerAnchor, 1.0 + (arrangeSize.Width - __CallerAnchor.ActualWidth) / 2.0);
            Canvas.SetTop(__CallerAnchor, 1.0 + (arrangeSize.Height - __CallerAnchor.ActualHeight) / 2.0);
            // If the children's sizes change while the arrange size stays the same, the areas and
            // target position are not rebuilt.
            if (!_lastSizeArrange.Equals(arrangeSize))
            {
                CreateSensors();
                UpdateState();
                _lastSizeArrange = arrangeSize;
            }
            return base.ArrangeOverride(arrangeSize);
        }

        /// <summary>
        /// Asks for the anchor plus one target width or height on each side plus 2 units, clamped
        /// to the constraint; for example, a 100x60 anchor with a 40x20 target gives 182x102.
        /// </summary>
        private System.Windows.Size CalcSize(System.Windows.Size constraint)
        {
            double width = __CallerAnchor.ActualWidth + 2.0 * __Target.ActualWidth + 2.0;
            double height = __CallerAnchor.ActualHeight + 2.0 * __Target.ActualHeight + 2.0;
            return new System.Windows.Size(Math.Min(constraint.Width, width), Math.Min(constraint.Height, height));
        }

        /// <summary>
        /// Measures each child with the full constraint. The returned size still comes from
        /// CalcSize, which reads the actual sizes from the last layout pass rather than the desired
        /// sizes just measured.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            foreach (UIElement child in base.Children)
            {
                child.Measure(constraint);
            }
            return CalcSize(constraint);
        }

        /// <summary>
        /// A size change invalidates measure, so CalcSize runs again with the new actual sizes.
        /// </summary>
        private void TargetSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        private void AnchorImageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        /// <summary>
        /// Raised after a click inside an area has set both anchors.
        /// </summary>
        public event EventHandler AnchorSelected;
    }
}
