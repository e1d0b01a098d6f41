/*
 * Manages on-screen labels for the joints of a 3D view. For each label it draws a line to the
 * parent joint, a faint pointer from the joint to the label, and a dot on the joint. Labels are
 * wrapped in Segment objects kept in one list. Parent links come from each label's IsChildOf test
 * and drive both the connecting lines and a depth used for z-ordering. While active, the segments'
 * elements sit on a shared canvas and each rendered engine frame runs two passes: every segment
 * refreshes its screen position, then, if any moved, every segment redraws, using the pass number
 * to tell which ends changed. The owner's display flags decide which parts are visible, and
 * subclasses react to joint data changes and rebuild the tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

using Matrix = SharpDX.Matrix;
using Quaternion = SharpDX.Quaternion;
using Vector3 = SharpDX.Vector3;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal abstract class JointDisplayT<T> : NotifyPropertyChangedBase, IJointDisplay
        where T : UIElement, IScreenLabel, INotifyPropertyChanged
    {
        /// <summary>
        /// The single blue brush is frozen, so one unmodifiable instance can be shared by the
        /// shapes of every segment.
        /// </summary>
        public JointDisplayT(ViewNavigator3D nav, Canvas labelHolder)
        {
            nav.ThrowOnNull("nav");
            nav.ThrowOnNull("labelHolder");

            _labelHolder = labelHolder;
            _nav = nav;
            _segmentBrush = new SolidColorBrush(Colors.DodgerBlue);
            _segmentBrush.Freeze();
        }

        /// <summary>
        /// A label that already has a segment is ignored. The new segment is linked to the first
        /// existing segment whose label it is a child of; existing segments are not relinked by
        /// this call.
        /// </summary>
        public void AddLabel(T label)
        {
            if (!_segments.Any(x => x.Label == label))
            {
                Segment s = AddNewSegment(label);
                AddToHierarchy(s);
            }
        }

        /// <summary>
        /// Detaches a segment in an order that keeps the tree consistent. Handlers are removed
        /// first, then the elements leave the canvas. Children are moved up to the removed
        /// segment's parent, which also resets their depth and marks them for redraw; their list is
        /// copied first because setting Parent removes each child from this segment's list. Only
        /// then is the segment taken out of the list. When the last segment goes, the frame handler
        /// is unhooked and HasLabels is raised.
        /// </summary>
        protected void RemoveAndDisposeSegment(Segment s)
        {
            // Unsubscribe x.Label.DataSource from Joint changes
            UnSubscribePropertyChanged(s);
            s.Label.RequestUpdatePos -= OnLabelRequestUpdatePos;
            s.Label.PreviewMouseDown -= OnLabelPreviewMouseDown;
            // Remove from holder
            s.Holder = null;
            // Fix hierarchy
            if (s.Children.Any())
                foreach (Segment child in s.Children.ToArray())
                    child.Parent = s.Parent;
            s.Parent = null;
            // Remove from list
            _segments.Remove(s);
            if (_segments.Count == 0)
            {
                _nav.Engine.FrameRendered -= engine_FrameRendered;
                NotifyPropertyChanged("HasLabels");
            }
            // Dispose
            s.Dispose();
        }

        /// <summary>
        /// Brings a clicked label to the front. Every root and its subtree is first reset to depths
        /// counted from 0. The clicked segment alone then gets a depth equal to the segment count,
        /// which is above any tree depth. Example: a chain of three gets depths 0, 1, 2, and the
        /// clicked one then gets 3.
        /// </summary>
        private void OnLabelPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Update Segments ZOrder
            T label = (T)sender;

            foreach (Segment x in _segments)
                // Set a low ZOrder for all parents
                if (x.Parent == null)
                    x.SetZOrder(0, true);

            Segment s = _segments.FirstOrDefault(x => x.Label == label);
            if (s != null)
                // Set a high ZOrder for label. Only the label itself need the update
                s.SetZOrder(_segments.Count, false);

            // The Conditional attribute removes these calls from non-DEBUG builds.
            foreach (Segment x in _segments)
                x.DbgCheckHierarchy();
        }

        /// <summary>
        /// A label asking to be moved is redrawn at once. Pass -1 does not match the frame counter,
        /// which counts up from 0, so the repositioned flag alone causes the full redraw.
        /// </summary>
        private void OnLabelRequestUpdatePos(object sender, EventArgs e)
        {
            Segment s = _segments.FirstOrDefault(x => x.Label == sender);
            if (s != null)
            {
                s.SetRerepositioned();
                s.ApplyScreenPos(-1);
            }
        }

        public void RemoveLabel(IScreenLabel label)
        {
            // Labels with no segment are ignored.
            Segment s = _segments.FirstOrDefault(x => x.Label == label);
            if (s != null)
                RemoveAndDisposeSegment(s);
        }
        public void RemoveLabelFor(object dataSource)
        {
            // Only the first segment whose label has this data source is removed.
            Segment s = _segments.FirstOrDefault(x => x.Label.DataSource == dataSource);
            if (s != null)
                RemoveAndDisposeSegment(s);
        }

        /// <summary>
        /// Removing before adding keeps the handler attached once per data source, even when called
        /// again. Data sources without change notification get no handler.
        /// </summary>
        private void SubscribePropertyChanged(Segment s)
        {
            if (s.Label.DataSource is INotifyPropertyChanged npc)
            {
                npc.PropertyChanged -= OnJointPropertyChanged;
                npc.PropertyChanged += OnJointPropertyChanged;
            }
        }
        private void UnSubscribePropertyChanged(Segment s)
        {
            if (s.Label.DataSource is INotifyPropertyChanged npc)
                npc.PropertyChanged -= OnJointPropertyChanged;
        }

        /// <summary>
        /// Rebuilds from scratch. All segments are created before any parent links are made, so a
        /// parent is found whatever order the labels come in. A null or empty input leaves the
        /// display cleared. The frame handler is removed and re-added so it is hooked exactly once.
        /// </summary>
        public void SetLabels(IEnumerable<T> labels)
        {
            Clear();
            if (labels == null || !labels.Any())
                return;
            foreach (T label in labels)
                AddNewSegment(label);
            foreach (Segment s in _segments)
                AddToHierarchy(s);
            _nav.Engine.FrameRendered -= engine_FrameRendered;
            _nav.Engine.FrameRendered += engine_FrameRendered;
        }

        /// <summary>
        /// Creates and registers a segment without a parent or canvas; callers follow with
        /// AddToHierarchy. The first segment added while active hooks the frame handler and raises
        /// HasLabels. Label events are removed before adding, so adding the same label again does
        /// not double its handlers.
        /// </summary>
        protected Segment AddNewSegment(T label)
        {
            Segment s = new Segment(label, _segmentBrush, this);
            _segments.Add(s);
            s.UpdateVisibility();
            SubscribePropertyChanged(s);
            if (_segments.Count == 1 && _activated)
            {
                _nav.Engine.FrameRendered -= engine_FrameRendered;
                _nav.Engine.FrameRendered += engine_FrameRendered;
                NotifyPropertyChanged("HasLabels");
            }
            label.RequestUpdatePos -= OnLabelRequestUpdatePos;
            label.RequestUpdatePos += OnLabelRequestUpdatePos;
            label.PreviewMouseDown -= OnLabelPreviewMouseDown;
            label.PreviewMouseDown += OnLabelPreviewMouseDown;
            return s;
        }

        /// <summary>
        /// Links the segment to the first segment whose label it reports being a child of. Its
        /// elements are placed on the canvas only while the display is active. Setting Parent also
        /// sets depth and visibility.
        /// </summary>
        protected void AddToHierarchy(Segment s)
        {
            s.Parent = _segments.FirstOrDefault(x => s.Label.IsChildOf(x.Label));
            s.Holder = _activated ? _labelHolder : null;
        }

        /// <summary>
        /// Called when a label's data source raises PropertyChanged; the sender is that data
        /// source.
        /// </summary>
        protected abstract void OnJointPropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// One label plus the three shapes drawn for it, and its place in the parent/child tree.
        /// The tree depth offsets the z-index of all four elements.
        /// </summary>
        protected class Segment : IDisposable
        {
            public Line Line;
            public Line Pointer;
            public Ellipse JointSpot;
            public readonly T Label;
            public readonly IJointDisplay Owner;
            /// <summary>
            /// Depth in the tree, added to each element's z-index band; starts at 0.
            /// </summary>
            public int _zOrder;

            public const int MaxJoints = 256;
            public const int ZIndexStart = 1024;
            public const int LineZIndexStart = ZIndexStart;
            public const int PointerZIndexStart = ZIndexStart + MaxJoints;
            public const int JointSpotZIndexStart = PointerZIndexStart + MaxJoints;
            public const int LabelZIndexStart = JointSpotZIndexStart + MaxJoints;


            private Segment _parent;
            /// <summary>
            /// A new parent moves this segment between children lists. Its subtree gets depths
            /// starting at one more than the parent's depth, or 0 with no parent, and it is flagged
            /// for a full redraw. Visibility is refreshed even when the value is unchanged, since
            /// the line shows only when there is a parent.
            /// </summary>
            public Segment Parent
            {
                get { return _parent; }
                set
                {
                    if (_parent != value)
                    {
                        // Unlink prev parent
                        if (_parent != null)
                            _parent._children.Remove(this);
                        _parent = value;
                        // Link to new parent
                        if (_parent != null)
                        {
                            _parent._children.Add(this);
                            // Set correct ZOrder
                            SetZOrder(_parent._zOrder + 1, true);
                        }
                        else // No parent
                            SetZOrder(0, true);

                        SetRerepositioned();
                    }

                    UpdateVisibility();
                }
            }

            private List<Segment> _children = new List<Segment>(2);
            public IEnumerable<Segment> Children { get { return _children; } }

            [Conditional("DEBUG")]
            public void DbgCheckHierarchy()
            {
                foreach (var ch in _children)
                {
                }
            }

            /// <summary>
            /// Forces the next ApplyScreenPos to redraw everything whatever the pass; that call
            /// clears it again.
            /// </summary>
            private bool _repositioned;
            public void SetRerepositioned()
            {
                _repositioned = true;
            }
            /// <summary>
            /// Frame pass in which this segment's screen position last changed. Both this segment
            /// and its children compare it with the current pass.
            /// </summary>
            private int _screenPosChangedPass;
            private Canvas _holder;

            /// <summary>
            /// All shapes start collapsed and ignore hit tests, so only the label receives mouse
            /// input.
            /// </summary>
            public Segment(T label, SolidColorBrush brush, IJointDisplay owner)
            {
                owner.ThrowOnNull("owner");
                Owner = owner;
                Line = new Line()
                {
                    StrokeThickness = 3.0,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    Stroke = brush,
                    Visibility = Visibility.Collapsed,
                    IsHitTestVisible = false,
                };
                Pointer = new Line()
                {
                    StrokeThickness = 2.0,
                    Opacity = 0.4,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    Stroke = brush,
                    Visibility = Visibility.Collapsed,
                    IsHitTestVisible = false
                };
                JointSpot = new Ellipse()
                {
                    Width = 7,
                    Height = 7,
                    Fill = brush,
                    Visibility = Visibility.Collapsed,
                    IsHitTestVisible = false
                };
                Label = label;
                label.PropertyChanged -= OnLabelPropertyChanged;
                label.PropertyChanged += OnLabelPropertyChanged;
            }

            /// <summary>
            /// Pinning changes which label edge the pointer aims at, so the next apply redraws
            /// fully.
            /// </summary>
            private void OnLabelPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (String.CompareOrdinal(e.PropertyName, "IsPinned") == 0)
                {
                    SetRerepositioned();
                }
            }

            /// <summary>
            /// Setter only. Moves the label and its three shapes from the previous canvas to the
            /// new one; null removes them from any canvas. Assigning the current canvas again does
            /// nothing, so no element is added twice.
            /// </summary>
            public Canvas Holder
            {
                set
                {
                    if (_holder != value)
                    {
                        if (_holder != null)
                        {
                            _holder.Children.Remove(Label);
                            _holder.Children.Remove(Line);
                            _holder.Children.Remove(Pointer);
                            _holder.Children.Remove(JointSpot);
                        }
                        _holder = value;
                        if (_holder != null)
                        {
                            _holder.Children.Add(Label);
                            _holder.Children.Add(Line);
                            _holder.Children.Add(Pointer);
                            _holder.Children.Add(JointSpot);
                        }
                    }
                }
            }

            /// <summary>
            /// z-indices are written only when the depth changes. Recursion still runs when
            /// requested, so children are set to depth+1 even if this segment's depth stayed the
            /// same.
            /// </summary>
            public void SetZOrder(int zOrder, bool recursive)
            {
                if (_zOrder != zOrder)
                {
                    _zOrder = zOrder;
                    Canvas.SetZIndex(Line, LineZIndexStart + zOrder);
                    Canvas.SetZIndex(Pointer, PointerZIndexStart + zOrder);
                    Canvas.SetZIndex(JointSpot, JointSpotZIndexStart + zOrder);
                    Canvas.SetZIndex(Label, LabelZIndexStart + zOrder);
                }
                if (recursive)
                    foreach (var ch in _children)
                        ch.SetZOrder(zOrder + 1, recursive);
            }


            /// <summary>
            /// The label projects its joint to the screen. If the label moved or a full redraw is
            /// pending, this pass is recorded so this segment and its children redraw.
            /// </summary>
            internal bool UpdateScreenPos(ViewNavigator3D nav, int pass)
            {
                if (Label.UpdateScreenPos(nav) || _repositioned)
                {
                    _screenPosChangedPass = pass;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Redraws only the ends that changed. When this segment changed in the pass, it
            /// redraws the joint end of line and pointer, the pointer's label end, and the dot.
            /// When the parent changed, it redraws the line's far end.
            /// </summary>
            internal void ApplyScreenPos(int pass)
            {
                if ((_screenPosChangedPass == pass) || _repositioned)
                {
                    Pointer.X1 = Line.X1 = Label.LastScreenPos.X;
                    Pointer.Y1 = Line.Y1 = Label.LastScreenPos.Y;
                    // The pointer aims at the left edge (+3) if the joint X minus a third of the
                    // label width lies left of the label, otherwise at the right edge (-3).
                    // Example: left 100, width 60, joint X 115 gives 95 < 100, so X2 = 103; joint
                    // X 130 gives X2 = 157. It aims at the top edge when pinned or when the joint
                    // is above 80% of the label's height, otherwise at the bottom edge.
                    double labelLeft = Canvas.GetLeft(Label);
                    double labelTop = Canvas.GetTop(Label);
                    double labelW = Label.RenderSize.Width;
                    double labelH = Label.RenderSize.Height;
                    // X
                    if (Label.LastScreenPos.X - labelW / 3 < labelLeft)
                        Pointer.X2 = labelLeft + 3;
                    else
                        Pointer.X2 = labelLeft - 3 + labelW;
                    // Y
                    if (Label.IsPinned || (Label.LastScreenPos.Y < (labelTop + labelH * 0.8)))
                        Pointer.Y2 = labelTop + 3;
                    else
                        Pointer.Y2 = labelTop - 3 + labelH;
                    // Centres the 7-pixel dot on the joint, offset by 3.5 each way.
                    Canvas.SetLeft(JointSpot, Label.LastScreenPos.X - JointSpot.Width / 2);
                    Canvas.SetTop(JointSpot, Label.LastScreenPos.Y - JointSpot.Height / 2);
                }
                if (Parent != null)
                    if ((Parent._screenPosChangedPass == pass) || _repositioned)
                    {
                        Line.X2 = Parent.Label.LastScreenPos.X;
                        Line.Y2 = Parent.Label.LastScreenPos.Y;
                    }
                // Cleared here, so a forced redraw happens only once.
                _repositioned = false;
            }

            /// <summary>
            /// Line needs hierarchy and a parent; dot needs hierarchy and pointers; pointer needs
            /// labels and pointers; label needs labels. Example: labels on and pointers off shows
            /// only the labels.
            /// </summary>
            internal void UpdateVisibility()
            {
                bool showLabels = Owner.DisplayLabels;
                bool showPointers = Owner.DisplayPointers;
                bool showHierarchy = Owner.DisplayHierarchy;

                Line.Visibility = showHierarchy && Parent != null ? Visibility.Visible : Visibility.Collapsed;
                JointSpot.Visibility = showHierarchy && showPointers ? Visibility.Visible : Visibility.Collapsed;
                Pointer.Visibility = showLabels && showPointers ? Visibility.Visible : Visibility.Collapsed;
                Label.Visibility = showLabels ? Visibility.Visible : Visibility.Collapsed;
            }

            /// <summary>
            /// Removes the label handler and the four elements from the canvas. Children keep their
            /// own Parent reference; RemoveAndDisposeSegment reassigns it before calling this.
            /// </summary>
            public void Dispose()
            {
                if (Label != null)
                    Label.PropertyChanged -= OnLabelPropertyChanged;
                Holder = null;
                _children.Clear();
                _parent = null;
            }
        }

        private readonly SolidColorBrush _segmentBrush;
        /// <summary>
        /// Segments in insertion order; parent lookup and the pinned grid layout both follow this
        /// order.
        /// </summary>
        protected List<Segment> _segments = new List<Segment>();
        private ViewNavigator3D _nav;
        protected Canvas _labelHolder;
        /// <summary>
        /// Frame pass counter; a segment redraws an end only in the pass in which that position
        /// changed.
        /// </summary>
        private int _updatePosPass = 0;

        public abstract void SyncTree();

        /// <summary>
        /// All positions must be refreshed before any redraw, because a segment's line reads its
        /// parent's position and change pass. If nothing moved, nothing is redrawn. The pass still
        /// advances, so older pass numbers stop matching.
        /// </summary>
        private void engine_FrameRendered(EngineBase sender, IFrameParameters parms)
        {
            bool posChanged = false;
            foreach (Segment s in _segments)
            {
                posChanged |= s.UpdateScreenPos(_nav, _updatePosPass);
            }
            if (posChanged)
            {
                foreach (Segment s in _segments)
                {
                    s.ApplyScreenPos(_updatePosPass);
                }
            }
            _updatePosPass++;
        }

        protected bool _activated = false;
        /// <summary>
        /// Puts every segment's elements on the canvas and hooks per-frame updates; repeated calls
        /// do nothing.
        /// </summary>
        public virtual void Activate()
        {
            if (!_activated)
            {
                foreach (Segment s in _segments)
                    s.Holder = _labelHolder;
                _nav.Engine.FrameRendered -= engine_FrameRendered;
                _nav.Engine.FrameRendered += engine_FrameRendered;
                _activated = true;
            }
        }
        /// <summary>
        /// Takes elements off the canvas and stops per-frame updates, keeping the segments for a
        /// later Activate.
        /// </summary>
        public virtual void Deactivate()
        {
            if (_activated)
            {
                foreach (Segment s in _segments)
                    s.Holder = null;
                _nav.Engine.FrameRendered -= engine_FrameRendered;
                _activated = false;
            }
        }

        private bool _displayHierarchy;
        /// <summary>
        /// Each display flag raises its change notice and then reapplies visibility on every
        /// segment; setting the current value does nothing.
        /// </summary>
        public virtual bool DisplayHierarchy
        {
            get { return _displayHierarchy; }
            set
            {
                if (_displayHierarchy != value)
                {
                    _displayHierarchy = value;
                    NotifyPropertyChanged("DisplayHierarchy");
                    UpdateSegmentVisibility();
                }
            }
        }
        private bool _displayLabels;
        public virtual bool DisplayLabels
        {
            get { return _displayLabels; }
            set
            {
                if (_displayLabels != value)
                {
                    _displayLabels = value;
                    NotifyPropertyChanged("DisplayLabels");
                    UpdateSegmentVisibility();
                }
            }
        }
        private bool _displayPointers;
        public virtual bool DisplayPointers
        {
            get { return _displayPointers; }
            set
            {
                if (_displayPointers != value)
                {
                    _displayPointers = value;
                    NotifyPropertyChanged("DisplayPointers");
                    UpdateSegmentVisibility();
                }
            }
        }

        public bool HasLabels { get { return _segments.Count > 0; } }


        /// <summary>
        /// Deactivates first, so elements leave the canvas and the frame handler is dropped. It
        /// then unsubscribes and disposes each segment. If it was active, it reactivates, which
        /// rehooks the frame handler for an empty list. HasLabels is not raised here.
        /// </summary>
        public virtual void Clear()
        {
            // Dispose Segments
            var engine = _nav.Engine;
            bool reactivate = _activated;
            if (_labelHolder != null)
                this.Deactivate();
            foreach (Segment s in _segments)
            {
                this.UnSubscribePropertyChanged(s);
                s.Holder = null;
                s.Dispose();
            }
            _segments.Clear();
            if (reactivate && _labelHolder != null)
                this.Activate();
        }
        protected void UpdateSegmentVisibility()
        {
            foreach (Segment s in _segments)
                s.UpdateVisibility();
        }
        /// <summary>
        /// Lays out every label in a grid inside the dock area and marks each one pinned. Each cell
        /// is the largest label size plus an 8-pixel gap.
        /// </summary>
        public virtual void PinAllLabels(Rect dockArea)
        {
            // Initial Version: No rotation of the area
            int numLabels = _segments.Count;
            if (numLabels == 0)
                return;

            double areaH = dockArea.Height;
            double maxLabelH = 0;
            double maxLabelW = 0;
            foreach (Segment s in _segments)
            {
                Size size = s.Label.RenderSize;
                if (maxLabelW < size.Width)
                    maxLabelW = size.Width;
                if (maxLabelH < size.Height)
                    maxLabelH = size.Height;
            }
            double cellHCpEx = maxLabelW + 8;
            double cellVCpEx = maxLabelH + 8;
            double areaPlaceV = numLabels * cellVCpEx + 8;

            int numCols = 1;
            int numRows = numLabels;

            // Columns are added only when one column would exceed the area height; a height below
            // 1 keeps one column. Example: 10 labels, cell height 30, area 150: needed 308, so 3
            // columns of 4 rows.
            if (areaPlaceV > areaH && areaH >= 1.0)
            {
                numCols = Math.Max((int)Math.Ceiling(areaPlaceV / areaH), 1);
                numRows = (numRows + numCols - 1) / numCols;
            }

            int labelId = 0;
            double xStart = dockArea.Left + 8;
            // The grid is centred vertically when it fits; otherwise it starts at the top margin.
            double yStart = dockArea.Top + 8 + Math.Max((areaH - numRows * cellVCpEx - 8) / 2, 0);
            foreach (Segment s in _segments)
            {
                // Each column fills from the bottom row upward. With 4 rows, labels 0 to 3 take
                // rows 3, 2, 1, 0 of column 0, and label 4 starts column 1 at row 3.
                int row = (numRows - (labelId % numRows)) - 1;
                int col = labelId / numRows;
                ++labelId;
                Canvas.SetLeft(s.Label, xStart + col * cellHCpEx);
                Canvas.SetTop(s.Label, yStart + row * cellVCpEx);
                s.Label.IsPinned = true;
                // A forced redraw points the pointers at the new positions without waiting for a
                // frame.
                s.SetRerepositioned();
                s.ApplyScreenPos(-1);
            }
        }

        public virtual void Dispose()
        {
            // Releases segments first, while the canvas is still set, so their elements are taken
            // off it.
            Clear();
            _labelHolder = null;
        }
    }
}
