/*
 * Snaps a rectangle that is being moved onto guide lines taken from other rectangles, and draws
 * the active guides as a canvas adorner. Initialize sizes the two line lists, and AddRect must
 * follow it, since the lists stay null until Initialize runs. AddRect turns each rectangle into
 * vertical and horizontal lines. During a move, SnapRect looks for the closest line in range on
 * each requested axis and shifts the top-left corner onto it. It remembers the chosen line and the
 * rectangle side that snapped, so the snap holds for a while after the pointer leaves the line's
 * range. DoRender draws only the lines remembered by the last SnapRect call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Rect = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;
using WPoint = System.Windows.Point;
using WRect = System.Windows.Rect;


namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// This class encapsulate all displayed objects smart snapping in a move operation.
    /// The snap effect is encapsulated and encourage changes: you can change the snap effects range, sensitivity, and directions.
    /// It also provide an easy mechanism to indicate to the users the snapping effect current state (but you have to honor the rendering request)
    /// SNAP and RENDERING are seperated to optimize display render cost vs. mouse move cost 
    /// Snapping is "Per Move Dependant", unlike Magnetic Snap that is "always on" (i.e. snap is triggered by move)
    /// </summary>
    public class PosSnapper : Adorner
    {
        #region Start of object initialization, never changing during move

        /// <summary>
        /// Which coordinates of the moving rectangle may snap. SidesOnly uses both edges,
        /// SidesAndCenter also uses the center, and Point uses only the top-left coordinate.
        /// </summary>
        public enum RectAnchor
        {
            SidesOnly,
            SidesAndCenter,
            Point
        }

        [Flags]
        public enum Side : uint
        {
            Vertical = 1,
            Horizontal = 2,
            Any = Vertical | Horizontal,
        }

        // ctor
        public PosSnapper(HMIEditor editor)
            : base(editor)
        {
            _editor = editor ?? throw new ArgumentNullException("editor");
            _canvas = editor.EditorCanvas ?? throw new ArgumentException("Editor has no canvas", "editor");
            // The snapper adds itself to the canvas's adorner layer as soon as it is built.
            AdornerLayer.GetAdornerLayer(_canvas).Add(this);
        }

        public void Initialize(int rectCount)
        {
            // Each rectangle adds up to three lines to each list: two edges and an optional
            // center. For example, 4 rectangles reserve room for 12 lines per list.
            int countLines = rectCount * 3;  // *3 for columns and rows

            // Clearing keeps the old capacity; a new list is made only when the old one is too
            // small.
            if (_vlines != null)
                _vlines.Clear();//reuse capacity

            if (_vlines == null || _vlines.Capacity < countLines)
                _vlines = new List<Line>(countLines);

            if (_hlines != null)
                _hlines.Clear();//reuse capacity

            if (_hlines == null || _hlines.Capacity < countLines)
                _hlines = new List<Line>(countLines);
        }


        /// <summary>
        /// Adds the lines of one rectangle. powerRange is the largest distance at which a line
        /// attracts. With matchExactNature, a line attracts only the same part of the moving
        /// rectangle (left edge to left edge); without it, any edge or the center may snap to it.
        /// Example: for r at (10,20) with size 100×50, the vertical lines are X=60 (center), X=110
        /// and X=10, each spanning Y 20 to 70. The horizontal lines are Y=45, Y=70 and Y=20.
        /// </summary>
        public void AddRect(Rect r, int powerRange, bool addCenter, bool matchExactNature, int contextID)
        {
            Line.Nature exclusiveFilterBits = Line.Nature.Edge1 | Line.Nature.Edge2 | Line.Nature.Center;

            // Computes the two (2) corresponding lines    
            if (addCenter)
            {
                // Center, Vertical
                _vlines.Add(new Line(/* X */(r.Right + r.Left) / 2, /* Top */ r.Top, /* Bottom */ r.Bottom, Line.Nature.Center, powerRange, matchExactNature ? Line.Nature.Center : exclusiveFilterBits, contextID));
                // Center, Horizontal
                _hlines.Add(new Line(/* Y */(r.Top + r.Bottom) / 2, /* Left */ r.Left, /* Right */ r.Right, Line.Nature.Center, powerRange, matchExactNature ? Line.Nature.Center : exclusiveFilterBits, contextID));
            }
            // Right side , Vertical
            _vlines.Add(new Line(/* X */r.Right, /* Top */ r.Top, /* Bottom */ r.Bottom, Line.Nature.Edge2, powerRange, matchExactNature ? Line.Nature.Edge2 : exclusiveFilterBits, contextID));
            // Left side , Vertical
            _vlines.Add(new Line(/* X */r.Left, /* Top */ r.Top, /* Bottom */ r.Bottom, Line.Nature.Edge1, powerRange, matchExactNature ? Line.Nature.Edge1 : exclusiveFilterBits, contextID));

            // Bottom side, Horizontal
            _hlines.Add(new Line(/* Y */r.Bottom, /* Left */ r.Left, /* Right */ r.Right, Line.Nature.Edge2, powerRange, matchExactNature ? Line.Nature.Edge2 : exclusiveFilterBits, contextID));
            // Top side, Horizontal
            _hlines.Add(new Line(/* Y */r.Top, /* Left */ r.Left, /* Right */ r.Right, Line.Nature.Edge1, powerRange, matchExactNature ? Line.Nature.Edge1 : exclusiveFilterBits, contextID));
        }

        /// <summary>
        /// Picks the closest line in range for the edge b1, the center bc and the far edge b2. The
        /// move is the line's coordinate minus the rectangle coordinate. Because candidates are
        /// accepted on "&lt;=", a tie goes to the one checked later: later lines, and within a line
        /// Edge1 over Edge2 over Center. c1 and c2 do not affect the result.
        /// </summary>
        private static Line Snap(int b1, int bc, int b2, int c1, int c2, List<Line> lines, int preferredContext, out int move, out Line.Nature snapped)
        {
            // With no lines, the result is no line, a move of 0 and Edge1.
            if(lines == null || !lines.Any())
            {
                move = 0;
                snapped = Line.Nature.Edge1;
                return null;
            }
            Line retval = null;
            Line.Nature retsnap = Line.Nature.Edge1;
            Int32 smallestmove = Int32.MaxValue;
            Int32 move_with_smallest = 0;
            foreach (Line line in lines)
            {
                // A null entry ends the scan; lines after it are never looked at.
                if (line == null)
                    break;
                // The context filter applies only when both the requested and the line's context
                // are nonzero. A zero on either side matches everything.
                if (preferredContext != 0 && line._contextID != 0 && line._contextID != preferredContext)
                    continue;
                if ((line._snapAllowed & Line.Nature.Center) != 0)
                {
                    // When bc or b2 is the sentinel -2^30, mv is at least 2^30 for any
                    // non-negative line coordinate. That is larger than even InfiniteRange, so the
                    // disabled coordinate never matches.
                    int mv = line._base - bc;
                    int absmv = Math.Abs(mv);
                    if (absmv <= line._powerRange && smallestmove >= absmv)
                    {
                        smallestmove = absmv;
                        retval = line;
                        move_with_smallest = mv;
                        retsnap = Line.Nature.Center;
                    }
                }
                if ((line._snapAllowed & Line.Nature.Edge2) != 0)
                {
                    int mv = line._base - b2;
                    int absmv = Math.Abs(mv);
                    if (absmv <= line._powerRange && smallestmove >= absmv)
                    {
                        smallestmove = absmv;
                        retval = line;
                        move_with_smallest = mv;
                        retsnap = Line.Nature.Edge2;
                    }
                }
                if ((line._snapAllowed & Line.Nature.Edge1) != 0)
                {
                    int mv = line._base - b1;
                    int absmv = Math.Abs(mv);
                    if (absmv <= line._powerRange && smallestmove >= absmv)
                    {
                        smallestmove = absmv;
                        retval = line;
                        move_with_smallest = mv;
                        retsnap = Line.Nature.Edge1;
                    }
                }
            }
            // If nothing was in range, the move stays 0.
            move = move_with_smallest;
            snapped = retsnap;
            return retval;
        }
        #endregion

        #region Computed and Global data: updated at each rect position change
        private HMIEditor _editor;
        private HMIEditorCanvas _canvas;
        private List<Line> _vlines; //vertical lines
        private List<Line> _hlines; //horizontal lines
        /// <summary>
        /// How far, in canvas units, a remembered line keeps holding after it has left its own
        /// powerRange.
        /// </summary>
        const Int32 _sensitivityOutOfRange = 16;
        public const int SearchRange = 6;
        /// <summary>
        /// 2^30 - 1, which is 1073741823. The sentinel -InfiniteRange - 1 is -2^30, one step beyond
        /// that range, and subtracting it from a coordinate below 2^30 stays within Int32.
        /// </summary>
        public const int InfiniteRange = (1 << 30) - 1;

        /// <summary>
        /// Line and rectangle side from the last SnapRect call on each axis. They drive both the
        /// stickiness and DoRender.
        /// </summary>
        Line _lastSnapV;
        Line _lastSnapH;
        Line.Nature _lastSnapSideV = Line.Nature.Edge1;
        Line.Nature _lastSnapSideH = Line.Nature.Edge1;

        /// <summary>
        /// topleft is passed by ref, and the caller gets it back shifted onto the chosen lines.
        /// rectSize is not changed.
        /// </summary>
        public void SnapRect(ref Point topleft, Size rectSize, RectAnchor anchor, Side tagretSide, int preferredContext)
        {
            // Centers use integer division and exist only for SidesAndCenter. Otherwise they are
            // set to the sentinel, so no line can match them.
            int rectVCenter = anchor == RectAnchor.SidesAndCenter ? topleft.X + rectSize.Width / 2 : -InfiniteRange - 1;
            int rectHCenter = anchor == RectAnchor.SidesAndCenter ? topleft.Y + rectSize.Height / 2 : -InfiniteRange - 1;

            Int32 mv_v = 0;
            Int32 mv_h = 0;

            Int32 sensitivity = _sensitivityOutOfRange;

            if ((tagretSide & Side.Vertical) == Side.Vertical)
            {
                Line.Nature snapped;
                var e1 = topleft.X;
                // With RectAnchor.Point, the far edge is set to the sentinel as well, so only
                // topleft.X can snap.
                var e2 = anchor == RectAnchor.Point ? -InfiniteRange - 1 : topleft.X + rectSize.Width; 
                var snap = Snap(e1, rectVCenter, e2,
                    topleft.Y,
                    topleft.Y + rectSize.Height,
                    _vlines, preferredContext,
                    out mv_v, out snapped);
                if (snap == null)
                {
                    // Stickiness: no line is in range, so the remembered line is measured again
                    // using the side that snapped before. Example: a left edge snapped to X=100
                    // with range 6 and the rectangle is dragged to X=108. The distance is 8
                    // against a sensitivity of 16, so the rectangle is pulled back to 100. At
                    // X=120 the distance is 20, so the snap is released.
                    if (_lastSnapV != null)
                    {
                        int mv = 0;
                        switch (_lastSnapSideV)
                        {
                            case Line.Nature.Edge1:
                                mv = _lastSnapV._base - e1;
                                break;
                            case Line.Nature.Center:
                                mv = _lastSnapV._base - rectVCenter;
                                break;
                            case Line.Nature.Edge2:
                                mv = _lastSnapV._base - e2;
                                break;
                        }
                        if (Math.Abs(mv) <= sensitivity)
                        {
                            mv_v = mv;
                            snap = _lastSnapV;
                            snapped = _lastSnapSideV;
                            sensitivity = Math.Abs(mv);
                        }
                        else
                        {
                            _lastSnapV = null;
                        }
                    }
                }
                else
                {
                    // After a fresh snap, sensitivity becomes that snap's distance, and the
                    // horizontal pass below compares against it.
                    sensitivity = Math.Abs(mv_v);
                }
                // Whatever is applied, which is a fresh line, the held line or null, becomes the
                // remembered state for the next call.
                _lastSnapV = snap;
                _lastSnapSideV = snapped;
            }
            else
            {
                // When this axis is not requested, the vertical memory is dropped, so DoRender
                // draws no vertical guide.
                _lastSnapV = null;
            }

            if ((tagretSide & Side.Horizontal) == Side.Horizontal)
            {
                Line.Nature snapped;
                var e1 = topleft.Y;
                var e2 = anchor == RectAnchor.Point ? -InfiniteRange - 1 : topleft.Y + rectSize.Height;               
                var snap = Snap(e1, rectHCenter, e2,
                    topleft.X,
                    topleft.X + rectSize.Width,
                    _hlines, preferredContext,
                    out mv_h, out snapped);
                if (snap == null && _lastSnapH != null)
                {
                    //We continue snapping a line even if user mouse is no longer in snap range.                         
                    var mv = 0;
                    switch (_lastSnapSideH)
                    {
                        case Line.Nature.Edge1:
                            mv = _lastSnapH._base - e1;
                            break;
                        case Line.Nature.Center:
                            mv = _lastSnapH._base - rectHCenter;
                            break;
                        case Line.Nature.Edge2:
                            mv = _lastSnapH._base - e2;
                            break;
                    }
                    // sensitivity here carries over from the vertical pass. It is still 16 unless
                    // a vertical line snapped, in which case it is that snap's distance, and the
                    // held line must be strictly closer than it.
                    if (Math.Abs(mv) < sensitivity)
                    {
                        mv_h = mv;
                        snap = _lastSnapH;
                        snapped = _lastSnapSideH;
                        sensitivity = Math.Abs(mv);
                    }
                    else
                    {
                        _lastSnapH = null;
                    }
                }
                // As in the vertical pass, the line whose move is applied is the one remembered,
                // so the guide and the next pass's stickiness follow it.
                _lastSnapH = snap;
                _lastSnapSideH = snapped;
                sensitivity = Math.Abs(mv_h);
            }
            else
            {
                _lastSnapH = null;
            }
            // Each axis moves only by its own amount. When neither axis snapped, topleft is left
            // unchanged.
            if (mv_v != 0)
                topleft.X += mv_v;
            if (mv_h != 0)
                topleft.Y += mv_h;
        }
        #endregion

        /// <summary>
        /// r is the moving rectangle; its center sets how far each guide extends.
        /// </summary>
        public void DoRender(DrawingContext dc, Rect r)
        {
            bool transf = false;
            try
            {
                if (_lastSnapV != null)
                {
                    // The guide covers the line's extent widened by powerRange at both ends and is
                    // stretched to reach the rectangle's center. Example: c1=20, c2=70 and range 6
                    // give 14 to 76. A center Y of 100 draws 14 to 100; a center of 40 draws 14 to
                    // 76.
                    var base1 = (r.Top + r.Bottom) / 2;
                    var p1 = _lastSnapV._c1 - _lastSnapV._powerRange;
                    var prev1 = p1;
                    var p2 = _lastSnapV._c2 + _lastSnapV._powerRange;
                    if (base1 < p1)
                        prev1 = p2;
                    else if (base1 > p2)
                        prev1 = p1;
                    else
                        base1 = p2;

                    if (!transf)
                    {
                        // The inverse scale is pushed once for both guides, and points are scaled
                        // by hand so the guides keep the same thickness at any zoom.
                        dc.PushTransform(_editor.ScaleInvTransform);
                        transf = true;
                    }
                    var v1 = _editor.ScaleTransform.Transform(new WPoint(_lastSnapV._base, prev1));
                    // A half-unit offset moves the points to pixel centers, which keeps a thin
                    // line sharp.
                    v1.Offset(0.5, 0.5);
                    var v2 = _editor.ScaleTransform.Transform(new WPoint(_lastSnapV._base, base1));
                    v2.Offset(0.5, 0.5);
                    // Center lines and side lines use different pens, chosen by the nature of the
                    // line.
                    dc.DrawLine((Pen)(_lastSnapV._nature == Line.Nature.Center ? UIElements.PenSnapCenterLine : UIElements.PenSnapSideLine).Instance, v1, v2);
                }
                if (_lastSnapH != null)
                {
                    var base1 = (r.Left + r.Right) / 2;
                    var p1 = _lastSnapH._c1 - _lastSnapH._powerRange;
                    var prev1 = p1;
                    var p2 = _lastSnapH._c2 + _lastSnapH._powerRange;
                    if (base1 < p1)
                        prev1 = p2;
                    else if (base1 > p2)
                        prev1 = p1;
                    else
                        base1 = p2;

                    if (!transf)
                    {
                        dc.PushTransform(_editor.ScaleInvTransform);
                        transf = true;
                    }
                    var v1 = _editor.ScaleTransform.Transform(new WPoint(prev1, _lastSnapH._base));
                    v1.Offset(0.5, 0.5);
                    var v2 = _editor.ScaleTransform.Transform(new WPoint(base1, _lastSnapH._base));
                    v2.Offset(0.5, 0.5);
                    dc.DrawLine((Pen)(_lastSnapH._nature == Line.Nature.Center ? UIElements.PenSnapCenterLine : UIElements.PenSnapSideLine).Instance, v1, v2);
                }
            }
            finally
            {
                // The transform is popped only if it was pushed, and even if drawing throws, so
                // pushes and pops on the DrawingContext stay balanced.
                if (transf)
                {
                    dc.Pop();
                }
            }
        }

        /// <summary>
        /// One snap line. _base is its position across the axis (X for a vertical line), and _c1 to
        /// _c2 is its extent along the axis.
        /// </summary>
        private class Line
        {
            [Flags]
            public enum Nature
            {
                Edge1 = 1,
                Edge2 = 2,
                Center = 4,
            };
            //inner class data
            public Int32 _base;
            public Int32 _c1;
            public Int32 _c2;
            /// <summary>
            /// _nature says which part of the source rectangle the line came from; _snapAllowed
            /// says which parts of the moving rectangle may snap to it.
            /// </summary>
            public Nature _nature = Nature.Edge1;
            public Int32 _powerRange;
            public Nature _snapAllowed;
            public Int32 _contextID;
            public Line(Int32 b, Int32 c1, Int32 c2, Nature nature, Int32 powerRange, Nature snapAllowed, Int32 contextID)
            {
                _base = b;
                _c1 = c1;
                _c2 = c2;
                _nature = nature;
                _powerRange = powerRange;
                _snapAllowed = snapAllowed;
                _contextID = contextID;
            }
        };
    }
}
