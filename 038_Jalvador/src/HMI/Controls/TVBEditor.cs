/*
 * Shows a scrollable list of text lines with optional zero-based line numbers, a status-icon
 * column and single-line selection, and lets up to fifteen user statuses per line change its
 * colors and icons. Content comes either from Text, split on line breaks, or from a "dynamic"
 * command, where visible lines are fetched one by one by evaluating an expression after setting a
 * line-number variable. Commands written to Execute edit, select, mark and reload lines. Scrolling
 * and layout changes call ScheduleLineFetch, LineFetchPump fills the scheduled range, and OnPaint
 * draws the lines GetDrawParams reports as visible once UpdateSBVisibility has refreshed the text
 * area and scroll bars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMI.Support;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// All content lives in _lines, each entry carrying its own status word. The first visible
    /// line, its offset and the visible count are always derived from _vScroll and _lineHeight
    /// through GetDrawParams. _textArea and the scroll bars are only recomputed by
    /// UpdateSBVisibility while _textExtentsChanged is set, so any change to text, font, size or
    /// header width must set that flag or the layout keeps stale values.
    /// </summary>
    public class TVBEditor : Control, IStylable, IGridCell
    {
        #region Inner class definitions

        /// <summary>
        /// Represents a line of the editor
        /// </summary>
        class TLine
        {
            #region Constants and Inner definitions
            /// <summary>
            /// This bit of the _status field is set when this line is selected
            /// </summary>
            internal const uint Status_Selected = 0x01;

            /// <summary>
            /// This bit of the _status field is set when this line has been fetched from the line fetch expression
            /// </summary>
            internal const uint Status_Fetched = 0x80000;
            #endregion

            /// <summary>
            /// Null or empty input is stored as string.Empty, so the rest of the control can read
            /// _text.Length without a null check. _status and _width start at 0, meaning
            /// unselected, not fetched and not yet measured.
            /// </summary>
            public TLine(string text)
            {
                this._text = string.IsNullOrEmpty(text) ? string.Empty : text;
            }

            /// <summary>
            /// Status bits.
            /// Bit 0 is set when this line is selected (Status_Selected).
            /// Bits 1-15 hold the user statuses 1-15.
            /// Status_Fetched is set when this line has been already fetched.
            /// </summary>
            public uint _status;
            /// <summary>
            /// holds the width in pixels or 0 when the value must be computed 
            /// </summary>
            public int _width;
            /// <summary>
            /// Every assignment to this field in the control stores a non-null string: the
            /// constructor, ReplaceLine, the dynamic reset and the fetch pump all normalize or
            /// produce one.
            /// </summary>
            public string _text;

            /// <summary>
            /// Select or deselect this line
            /// </summary>
            /// <param name="select">true to select, false to deselect</param>
            internal void Select(bool select)
            {
                // Comparing with the current bit first makes a repeated call a no-op. Either
                // branch touches bit 0 only, so user statuses and the fetched flag survive any
                // selection change.
                bool selected = (this._status & Status_Selected) != 0u;
                if (selected != select)
                {
                    if (select)
                    {
                        this._status |= Status_Selected;
                    }
                    else
                    {
                        // The complement mask clears bit 0 alone; bits 1-15 and Status_Fetched
                        // stay as they were.
                        this._status &= ~Status_Selected;
                    }
                }
            }

            /// <summary>
            /// Measure the width of the contained text
            /// </summary>
            /// <param name="g"></param>
            /// <param name="f"></param>
            internal void MeasureLine(Graphics g, Font f)
            {
                // Empty text keeps width 0. Callers that treat a zero width as "not measured yet"
                // also check that the text is non-empty, so empty lines are not measured again on
                // every paint.
                if (_text.Length > 0)
                {
                    // The measured width is rounded up, for example 73.2 pixels becomes 74, so the
                    // horizontal overflow computed from it in UpdateSBVisibility is never short by
                    // a fraction of a pixel.
                    _width = (int)Math.Ceiling(TextRenderHelper.MeasureText(g, _text, f).Width);
                }
                else
                {
                    _width = 0;
                }
            }
        }

        /// <summary>
        /// Represents the user-description and the attributes
        /// of each user status
        /// </summary>
        class LStatus
        {
            #region constants
            /// <summary>
            /// User statuses 1-15 map to bits 1-15 of TLine._status and to slots 0-14 of
            /// _userStatusDef; bit 0 is reserved for the selection flag.
            /// </summary>
            public const int MaxStatusCount = 15;
            /// <summary>
            /// Masking with this value keeps bits 0-15 (selection plus the fifteen user bits) and
            /// drops Status_Fetched, which is bit 19, along with anything higher.
            /// </summary>
            public const int MaxStatusMask = 0xffff;
            #endregion

            /// <summary>
            /// Converts a status value to the index of its lowest set bit, or -1 if none within the first MaxStatusCount + 1 bits
            /// </summary>
            public static int StatusToIndex(uint status)
            {
                // exp is both the loop counter and the bit position of the low bit of the shifted
                // status. Trace for 0x0C: exp 0 sees 0, shifts to 0x6; exp 1 sees 0, shifts to
                // 0x3; exp 2 sees a 1 and returns 2.
                int exp = 0; // exponent
                // The loop stops when no bits remain or after bit 15 has been tested, so 0 returns
                // -1 and so does a status whose lowest set bit is 16 or above, such as 0x10000.
                for (; status != 0 && exp <= MaxStatusCount; exp++, status >>= 1)
                {
                    if ((status & 0x01) != 0)
                    {
                        return exp;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Converts an index (between 0-15) to its equivalent power-of-2 status bit mask (1-32768)
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public static uint IndexToStatus(int index)
            {
                // range-validation
                if (index < 0 || index > MaxStatusCount)
                {
                    // Out-of-range indexes yield an empty mask, which callers OR into their masks
                    // with no effect.
                    return 0;
                }
                // calculate power of 2: 2^index
                return (uint)1 << index;
            }

            /// <summary>
            /// The background color to paint in the case the status is set to the user status index
            /// </summary>
            public Color BackColor;
            /// <summary>
            /// The foreground color to paint in the case the status is set to the user status index
            /// </summary>
            public Color ForeColor;
            /// <summary>
            /// The image that will be displayed when the line has this status
            /// </summary>
            public Bitmap Icon;
        }

        /// <summary>
        /// Signature of s_SafeInvalidateRectDelegate, which InvalidateLineRect calls to invalidate
        /// one line strip.
        /// </summary>
        delegate void SafeInvalidateRectDelegate(Control c, Rectangle rc);
        #endregion

        #region Fields

        /// <summary>
        /// Default thickness in pixels for both scroll bars; it also matches the DefaultValue
        /// declared on ScrollThickness.
        /// </summary>
        const int ScrollBarSize = 32;

        /// <summary>
        /// Created lazily by DefineStatus with fifteen slots; slot i holds the colors and icon of
        /// user status i+1, and a null slot means that status changes nothing when painted.
        /// </summary>
        LStatus[] _userStatusDef;
        /// <summary>
        /// Local variable that FetchLine sets to the requested line index before evaluating
        /// _lineFetchCmd. It is created by the first "dynamic" command that has an expression and
        /// is reused by later ones.
        /// </summary>
        LocalVariable _lineNumberVar;
        /// <summary>
        /// DefineStatus only ever sets this flag, once a status icon loads. While set, OnPaint
        /// reserves an icon column as wide as one line is tall, and CalcHeaderWidth counts it.
        /// </summary>
        bool _hasLineIcons;
        /// <summary>
        /// A non-null value marks the content as dynamic: the Text setter ignores new text, reload
        /// works, and scrolling schedules line fetches.
        /// </summary>
        IDataPoint _lineFetchCmd;
        /// <summary>
        /// First line of the range ScheduleLineFetch asked LineFetchPump to fill; volatile because
        /// the pump rereads it on every iteration to notice a new schedule.
        /// </summary>
        volatile int _lineFetchStart;
        /// <summary>
        /// Number of lines in the scheduled range, written together with _lineFetchStart under a
        /// lock on the fetch data point.
        /// </summary>
        volatile int _lineFetchCount;
        /// <summary>
        /// Start of the range LineFetchPump last completed; when both last values equal the
        /// scheduled ones the pump returns at once.
        /// </summary>
        volatile int _lastlineFetchStart;
        /// <summary>
        /// Starts at -1 so the first schedule never equals it. ScheduleLineFetch writes -1 again,
        /// so even an unchanged range is fetched once more, which reload relies on after clearing
        /// fetched flags.
        /// </summary>
        volatile int _lastlineFetchCount = -1;

        /// <summary>
        /// One brush shared by all painting and by both scroll bar areas; its Color is reassigned
        /// before every fill or text draw, so no drawing step may assume a previous color.
        /// </summary>
        public SolidBrush _brush;
        /// <summary>
        /// Pen for the separator line between the line-number column and the text.
        /// </summary>
        public Pen _pen;
        /// <summary>
        /// Left-aligned, vertically centered, non-wrapping format for line text.
        /// </summary>
        public StringFormat _sformat;
        /// <summary>
        /// Right-aligned (Far) format so line numbers of different lengths line up at the column's
        /// right edge.
        /// </summary>
        public StringFormat _dformat;
        /// <summary>
        /// Vertical scroll bar area; its ScrollChanged is routed into VScroll.
        /// </summary>
        ScrollBarArea _vSBar;
        /// <summary>
        /// Horizontal scroll bar area; its ScrollChanged is routed into HScroll.
        /// </summary>
        ScrollBarArea _hSBar;
        /// <summary>
        /// Client rectangle minus the visible scroll bars, recomputed by UpdateSBVisibility; the
        /// icon and line-number columns lie inside it, at its left edge.
        /// </summary>
        public Rectangle _textArea;
        /// <summary>
        /// Raised by anything that can change content size or layout; UpdateSBVisibility does
        /// nothing while it is clear and clears it when done.
        /// </summary>
        bool _textExtentsChanged;
        /// <summary>
        /// True only while the VScroll setter copies the new value into the vertical scroll bar;
        /// OnVScrollChanged skips events, repainting and fetching while it is set.
        /// </summary>
        bool _intSetVScroll;
        /// <summary>
        /// Vertical scroll offset in pixels of content, kept between 0 and the vertical bar's
        /// MaxScroll by the VScroll setter.
        /// </summary>
        float _vScroll;
        /// <summary>
        /// Counterpart of _intSetVScroll for the horizontal bar and OnHScrollChanged.
        /// </summary>
        bool _intSetHScroll;
        /// <summary>
        /// Horizontal scroll offset in pixels; OnPaint shifts the text left by this amount.
        /// </summary>
        float _hScroll;
        /// <summary>
        /// Last value reported through SelectedUserStatusChanged, used to suppress events when the
        /// value has not changed.
        /// </summary>
        uint _lastSelectedUserStatus;
        /// <summary>
        /// Extra pixels between lines; always included in _lineHeight, half of it above the text
        /// and the rest below.
        /// </summary>
        int _lineSpacing;
        CellLocation _gridCell;
        Jalvador.HMI.Support.Padding _margins;
        /// <summary>
        /// The line with the most characters, not the widest in pixels; its measured width drives
        /// horizontal overflow, and null means UpdateSBVisibility must rescan all lines.
        /// </summary>
        TLine _longestLine;
        string _customStyle;
        StyleProviderDelegate2 _styleProvider;
        /// <summary>
        /// Value returned by the style provider the last time ApplyStyle ran.
        /// </summary>
        ulong _styledProperties;
        IContainer components;

        /// <summary>
        /// Size returned by DefaultSize.
        /// </summary>
        Size _DefaultSize = new Size(120, 120);
        /// <summary>
        /// -1 means not measured; UpdateLineHeight then measures the font once and adds
        /// _lineSpacing. Every line occupies exactly this many pixels vertically.
        /// </summary>
        public float _lineHeight = -1f;
        /// <summary>
        /// Average width of the digit '0' in the current font, used to size the line-number column
        /// and as the horizontal scroll step.
        /// </summary>
        public float _digitWidth = -1f;
        /// <summary>
        /// Initial capacity of 256 lines so small programs load without the list growing.
        /// </summary>
        List<TLine> _lines = new List<TLine>(256);
        /// <summary>
        /// Digit count the line-number column was last sized for; -1 makes the next
        /// OnLineCountChanged repaint the whole control.
        /// </summary>
        int _lastLineNumberDigits = -1;
        int _scrollThickness = ScrollBarSize;
        Color _selBackColor = SystemColors.Highlight;
        Color _selForeColor = SystemColors.HighlightText;
        Color _lineNumForeColor = Color.LightSeaGreen;
        Color _iconAreaBackColor = SystemColors.Control;
        /// <summary>
        /// Zero-based index of the selected line, or -1 for none.
        /// </summary>
        int _selectedLine = -1;
        bool _enableSelection = true;
        bool _showLineNumbers = true;

        /// <summary>
        /// Clips the requested rectangle to the client area before invalidating, so a line strip
        /// reaching past the control never invalidates beyond it.
        /// </summary>
        static SafeInvalidateRectDelegate s_SafeInvalidateRectDelegate = (Control c, Rectangle rc) =>
        {
            c.Invalidate(Rectangle.Intersect(c.ClientRectangle, rc));
        };

        #endregion

        #region Properties

        /// <summary>
        /// returns the icon area width in pixels, or 0 when no line icon is defined
        /// </summary>
        float IconAreaWidth
        {
            // The icon column is a square cell, as wide as a line is tall, so with a 18-pixel line
            // height it takes 18 pixels.
            get
            {
                if (!_hasLineIcons)
                {
                    return 0;
                }
                return this._lineHeight;
            }
        }

        #region Painting
        /// <summary>
        /// Called to obtain background and foreground colors and icons for a given line.
        /// Calculates priorities according user status defined configuration, but not including fixed colors
        /// </summary>
        /// <param name="lineStatus">The line status of which you request colors and attributes within</param>
        /// <param name="bkColor">Receives the background color, or empty if no profile indicates a custom background</param>
        /// <param name="foreColor">Receives the foreground color, or empty if no profile indicates a custom foreground</param>
        /// <param name="icon1">The higher priority icon, or null if none</param>
        /// <param name="icon2">The medium priority icon, or null if none</param>
        /// <param name="icon3">The lower priority icon, or null if none</param>
        /// <returns>A bitwise combination of (1: here's a returned fore color, 2: here's a returned back color, 4: here's a returned icon 1, 8: here's a returned icon 2, 16: here's a returned icon3)</returns>
        uint GetLinePaintAttribs(uint lineStatus, out Color bkColor, out Color foreColor,
            out Bitmap icon1, out Bitmap icon2, out Bitmap icon3)
        {
            // With no status definitions or no user bits set there is nothing to override; callers
            // then fall back to the control's own colors and draw no icon.
            if (this._userStatusDef == null || lineStatus == 0)
            {
                bkColor = foreColor = Color.Empty;
                icon1 = icon2 = icon3 = null;
                return 0;
            }

            // defsOffset tracks the bit position, in the original status, of the bit the loop is
            // looking at, because lineStatus is shifted right after each hit.
            int defsOffset = 0;
            int index = 0;
            uint retvalue = 0;
            Color back = Color.Empty;
            Color fore = Color.Empty;
            Bitmap backimg = null;
            Bitmap forimg = null;
            Bitmap foreimg = null;

            // iterate through the set bits of the line status, from the lowest one:
            // each set bit corresponds to an index in the _userStatusDef array.
            // The first definition found for each attribute wins.
            while (retvalue != 31 && (index = LStatus.StatusToIndex(lineStatus)) >= 0)
            {
                // Trace for lineStatus 0b101 (user statuses 1 and 3 after the caller's shift): the
                // first pass reads slot 0, offset becomes 1 and status 0b10; the second pass reads
                // slot 2, offset 3 and status 0. The loop ends when no bits remain or all five
                // result flags (31) are set.
                LStatus stat = this._userStatusDef[defsOffset + index];
                defsOffset += index + 1;

                // discard bits up to the last on
                lineStatus >>= index + 1;

                if (stat != null)
                {
                    // Foreground color comes from the lowest-numbered status whose color has
                    // non-zero alpha. Color.Empty has alpha 0, so a status defined without a fore
                    // color lets a higher status supply it.
                    if ((retvalue & 1) == 0)
                    {
                        if (stat.ForeColor.A != 0)
                        {
                            fore = stat.ForeColor;
                            retvalue |= 1;
                        }
                    }

                    // Background follows the same first-non-transparent-wins rule, independently
                    // of the foreground.
                    if ((retvalue & 2) == 0)
                    {
                        if (stat.BackColor.A != 0)
                        {
                            back = stat.BackColor;
                            retvalue |= 2;
                        }
                    }

                    // Icons fill up to three slots by ascending status number: the first icon
                    // found becomes icon1, the next icon2, the third icon3; any further icons are
                    // ignored.
                    if (stat.Icon != null)
                    {
                        if ((retvalue & 4) == 0)
                        {
                            forimg = stat.Icon;
                            retvalue |= 4;
                        }
                        else if ((retvalue & 8) == 0)
                        {
                            backimg = stat.Icon;
                            retvalue |= 8;
                        }
                        else if ((retvalue & 16) == 0)
                        {
                            foreimg = stat.Icon;
                            retvalue |= 16;
                        }
                    }
                }
            }
            // The out parameters are only assigned here and in the early exit, so every path sets
            // all five before returning.
            bkColor = back;
            foreColor = fore;
            icon1 = forimg;
            icon2 = backimg;
            icon3 = foreimg;
            return retvalue;
        }
        #endregion

        #region Line Status methods

        /// <summary>
        /// Defines attributes of a single status.
        /// If icon cannot be loaded or doesn't exists in the storage place, then an icon column won't be visible
        /// </summary>
        /// <param name="index">The zero-based index of the status to setup [0-14]</param>
        /// <param name="backColor">The color to paint the line background when the status with index i is set, or Empty to don't use custom background</param>
        /// <param name="foreColor">The color to paint the line foreground when the status with inex i is set, or Empty to don't use custom foreground</param>
        /// <param name="iconName">The name of the image to load, or null to don't use icon</param>
        void DefineStatus(int index, Color backColor, Color foreColor, string iconName)
        {
            // The definition array is allocated on the first definition and kept for the life of
            // the control.
            if (this._userStatusDef == null)
            {
                this._userStatusDef = new LStatus[LStatus.MaxStatusCount];
            }

            if (index > 16)
            {
                ProblemReport.AddMsgAndLog(this, "Invalid status index requested: " + index.ToString());
                return;
            }

            // An existing definition is reused, so redefining a status overwrites both colors; its
            // icon is only replaced when a non-empty icon name is given, otherwise the previous
            // icon stays.
            if (this._userStatusDef[index] == null)
            {
                this._userStatusDef[index] = new LStatus();
            }

            this._userStatusDef[index].BackColor = backColor;
            this._userStatusDef[index].ForeColor = foreColor;

            // when the icon changes, the control may gain or lose the icon area
            bool doInvalidateAll = false;
            // The icon column state before loading is kept to tell whether this call made the
            // column appear.
            var oldHasLineIcons = this._hasLineIcons;
            if (!string.IsNullOrEmpty(iconName))
            {
                try
                {
                    // If loading throws, the message is logged and the slot keeps whatever icon it
                    // had, with _hasLineIcons unchanged.
                    this._userStatusDef[index].Icon = ImageProvider.GetImage(ObjectFactory.GetImageFile(iconName));
                    this._hasLineIcons |= this._userStatusDef[index].Icon != null;
                }
                catch (Exception e)
                {
                    ProblemReport.AddMsgAndLog(this, string.Format("Status image {0} load failed: {1}", iconName, e.Message));
                }

                // A full repaint is only needed when the icon column appears, because every line's
                // text then shifts right; otherwise repainting the affected lines is enough.
                doInvalidateAll = !(oldHasLineIcons == this._hasLineIcons);
            }

            // invalidate lines with the selected status mask
            if (doInvalidateAll)
            {
                // The whole control is invalidated and the extents flag raised, so the next paint
                // recomputes the header width and scroll bars.
                this.Invalidate();
                this._textExtentsChanged = true;
            }
            else
            {
                // Status index 0-14 maps to bits 1-15; for example index 2 (user status 3) becomes
                // IndexToStatus(3), mask 0x8.
                uint lineStatus = LStatus.IndexToStatus(index + 1); // status index [0-14] == bits [1-15]
                int firstLine;
                float firstLineY;
                // Only lines currently on screen that carry the redefined status are repainted;
                // off-screen lines pick up the new attributes when scrolled into view.
                int drawLinesCnt = this.GetDrawParams(this._vScroll, out firstLine, out firstLineY);

                for (int i = firstLine, limit = firstLine + drawLinesCnt; i < limit; i++)
                {
                    if ((this._lines[i]._status & lineStatus) != 0)
                    {
                        this.InvalidateLineRect(i, 0f);
                    }
                }
            }
        }

        #endregion

        #region Command processing

        /// <summary>
        /// Reads the next delimited parameter of the input string and converts it to T
        /// </summary>
        /// <param name="s">The input string</param>
        /// <param name="start">The position to start reading from</param>
        /// <param name="delimiter">The delimiter of the parameters, like ','</param>
        /// <param name="result">The resulting value. Set to default on failure</param>
        /// <returns>-1 on error, or the next position to continue the analysis</returns>
        static int NextParam<T>(string s, int start, char delimiter, out T result)
        {
            string paramString;
            // A negative position from NextSubString is treated as "no further parameter", which
            // NextParam reports as -1.
            int next = Utilities.NextSubString(s, start, -1, delimiter, true, out paramString);

            if (next >= 0)
            {
                try
                {
                    // Convert.ChangeType with a null provider uses the current culture. A failed
                    // conversion, such as "abc" to int, is caught and reported like a missing
                    // parameter: result is default(T) and the return is -1.
                    result = (T)Convert.ChangeType(paramString, typeof(T), null);
                    return next;
                }
                catch { }
            }

            // default(T) is 0 for int and null for string, so callers that ignore the return value
            // see 0 or null.
            result = default(T);
            return -1;
        }

        /// <summary>
        /// Executes a command. Command names ignore case.
        /// 
        /// "select n": selects line 'n'.
        /// "del n[,n2]": deletes line 'n', or lines from 'n' to 'n2' (when 'n2' is negative, all lines from 'n').
        /// "insert n,text": inserts 'text' as a new line at index 'n'.
        /// "replace n,text": replaces the contents of line 'n' with 'text'.
        /// "status set|clear n[+n2...][,startline,endline...]": sets or clears the user statuses 'n' (1-15) on the given line ranges,
        ///     on a single start line, or on all lines when no line is given. Without status indexes, all statuses of all lines are changed.
        /// "status set|clear n[+n2...],"l1,l2,...,ln"": sets or clears the user statuses on the listed lines.
        /// "status def n,BackColor:=color[,ForeColor:=color][,Icon:=name]": defines the attributes of the user status 'n' (1-15).
        /// "status get n[+n2...],line,target": writes to the target expression whether the line has all the given statuses;
        ///     with '-' as separator (n-n2...), whether it has at least one of them.
        /// "dynamic count,expression": makes the content dynamic with 'count' lines; each line is fetched by evaluating 'expression'.
        /// "reload n0[,n1]": re-fetches the lines from 'n0' to 'n1' (or the last line). Only effective on dynamic content.
        /// "centerLine n": scrolls so that line 'n' is centered.
        /// 
        /// Any other command fails.
        /// </summary>
        string _execute;
        /// <summary>
        /// The setter is the command entry point: the string is stored, then parsed and run
        /// immediately outside designer mode. There is no equality check, so assigning the same
        /// command again runs it again.
        /// </summary>
        public string Execute
        {
            get
            {
                return this._execute;
            }
            set
            {
                this._execute = value;
                if (!string.IsNullOrEmpty(value) && !Program.DesignerMode)
                {
                    try
                    {
                        string value2 = value;
                        // Prefixes are matched case-insensitively in this order, and each parser
                        // starts right after its prefix. "status " and "dynamic " include a
                        // trailing space, while the other commands accept parameters directly
                        // after the name.
                        if (value2.StartsWith("select", StringComparison.OrdinalIgnoreCase))
                        {
                            int line;
                            // select n
                            if (NextParam(value2, 6, ',', out line) > 0)
                            {
                                SelectedLine = line;
                            }
                        }
                        else if (value2.StartsWith("del", StringComparison.OrdinalIgnoreCase))
                        {
                            int startLine, endLine;
                            // del n[,n2]
                            int paramsNext = NextParam(value2, 3, ',', out startLine);
                            if (paramsNext > 0)
                            {
                                int count = 1;
                                if (NextParam(value2, paramsNext, ',', out endLine) > 0)
                                {
                                    if (endLine < 0)
                                    {
                                        count = LineCount;
                                    }
                                    else if (endLine < startLine)
                                    {
                                        count = 0;
                                    }
                                    else
                                    {
                                        count = endLine - startLine + 1;
                                    }
                                }
                                if (count > 0)
                                {
                                    DeleteLine(startLine, count);
                                }
                            }
                        }
                        else if (value2.StartsWith("insert", StringComparison.OrdinalIgnoreCase))
                        {
                            int line;
                            // insert n,text
                            int paramsNext = NextParam(value2, 6, ',', out line);
                            if (paramsNext > 0)
                            {
                                // Everything after the line-number parameter becomes the new
                                // line's text, commas included, so text containing commas needs no
                                // escaping.
                                InsertLine(line, value2.Substring(paramsNext));
                            }
                        }
                        else if (value2.StartsWith("replace", StringComparison.OrdinalIgnoreCase))
                        {
                            int line;
                            // replace n,text
                            int paramsNext = NextParam(value2, 7, ',', out line);
                            if (paramsNext > 0)
                            {
                                // As with insert, all remaining characters become the replacement
                                // text; ReplaceLine ignores line numbers at or past the end.
                                ReplaceLine(line, value2.Substring(paramsNext));
                            }
                        }
                        else if (value2.StartsWith("status ", StringComparison.OrdinalIgnoreCase))
                        {
                            // The parser receives the whole command and the offset just past
                            // "status ".
                            ParseStatusCmd(value2, 7);
                        }
                        else if (value2.StartsWith("dynamic ", StringComparison.OrdinalIgnoreCase))
                        {
                            ParseDynamicCmd(value2, 8);
                        }
                        else if (value2.StartsWith("reload", StringComparison.OrdinalIgnoreCase))
                        {
                            ParseReloadCmd(value2, 6);
                        }
                        else if (value2.StartsWith("centerLine", StringComparison.OrdinalIgnoreCase))
                        {
                            int line;
                            // A missing or invalid number leaves line at 0, so "centerLine" alone
                            // centers the first line.
                            NextParam(value2, 10, ',', out line);
                            this.CenterLine(line);
                        }
                        else
                        {
                            // Unknown commands throw into the catch below, so they are logged like
                            // any other parse error.
                            throw new FormatException("Unrecognized format");
                        }
                    }
                    catch (Exception e)
                    {
                        // Every command error, including FormatExceptions from the status parser,
                        // ends here; the Execute setter itself does not throw from command
                        // processing.
                        ProblemReport.AddMsgAndLog(this, string.Format("Command error in: '{0}', error: {1}", value, e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// process the dynamic command
        /// </summary>
        /// <param name="cmd"></param>
        void ParseDynamicCmd(string cmd, int start)
        {
            // The old state is kept so HasTextChanged is raised only when the line list's
            // emptiness or the dynamic mode actually changes.
            bool hadText = this.HasText;
            bool hadDynamicData = this._lineFetchCmd != null;

            // dynamic [lineCount][,@lineFetchCmd]
            int lineCount;
            int params2 = start;

            // A missing, invalid or negative count switches dynamic mode off: lineCount becomes 0
            // and the line list is emptied below.
            if ((params2 = NextParam(cmd, params2, ',', out lineCount)) <= 0 || lineCount < 0)
            {
                lineCount = 0;
                this._lineFetchCmd = null;
            }
            else
            {
                if (params2 < cmd.Length)
                {
                    // Spaces after the comma are skipped, so "dynamic 10, expr" and "dynamic
                    // 10,expr" parse alike.
                    params2 += Utilities.CountSpaces(cmd, params2, -1);
                }

                // A count without an expression also switches dynamic mode off, emptying all
                // lines.
                if (params2 >= cmd.Length)
                {
                    lineCount = 0;
                    this._lineFetchCmd = null;
                }
                else
                {
                    ControlMetadata md = ControlMetadata.GetMetadata(this);
                    // The line-number variable is created once and reused by every later dynamic
                    // command; FetchLine writes it before each evaluation.
                    if (_lineNumberVar == null)
                    {
                        _lineNumberVar = md.AddLocalVariable("0", typeof(int), 0, null);
                    }

                    this._lineFetchCmd = Operation.ParseExpression(cmd.Substring(params2), 0, -1, md, false, 0);
                    // register the expression to be resolved
                    if (this._lineFetchCmd != null)
                    {
                        // The parsed expression is handed to the control metadata for later
                        // resolution; a null parse result leaves the content without a fetch
                        // expression.
                        md.AddResolvable(this._lineFetchCmd);
                    }
                }
            }

            // adjust line-count
            int delta = this._lines.Count - lineCount;

            // Line count is adjusted in place. Traces: 20 lines with count 5 removes 15 from index
            // 5; 3 lines with count 10 appends 7 empty lines, raising capacity to 26 first because
            // 3 is below 10.
            if (delta > 0)
            {
                this._lines.RemoveRange(lineCount, delta);
            }
            else if (delta < 0)
            {
                if (this._lines.Capacity < lineCount)
                {
                    this._lines.Capacity = lineCount + 16;
                }

                delta = -delta;
                for (int i = 0; i < delta; i++)
                {
                    this._lines.Add(new TLine(string.Empty));
                }
            }

            // clear all
            if (lineCount > 0)
            {
                // Reused lines are reset so that each one is unselected, unfetched and unmeasured,
                // and is therefore fetched and measured again.
                foreach (TLine line in this._lines)
                {
                    line._status = 0;
                    line._text = string.Empty;
                    line._width = 0;
                }
            }
            // Clearing the longest line forces UpdateSBVisibility to rescan when it next runs.
            this._longestLine = null;
            this._textExtentsChanged = true;
            // Resetting the completed range guarantees that LineFetchPump treats the next schedule
            // as new work.
            this._lastlineFetchStart = 0;
            this._lastlineFetchCount = -1;
            // Both offsets go back to the top-left; the setters do nothing when the list is empty
            // or the value is already 0.
            this.VScroll = 0;
            this.HScroll = 0;
            this.Invalidate();
            // The range to fetch is taken from the current scroll position, which was just reset
            // to the top.
            this.ScheduleLineFetch();

            if (hadText != this.HasText || hadDynamicData != (this._lineFetchCmd != null))
            {
                this.OnHasTextChanged();
            }

            // Every remaining line had its status zeroed above, or the list is empty, so the index
            // is reset directly without SetSelected and without raising SelectedLineChanged.
            this._selectedLine = -1;
        }

        /// <summary>
        /// Schedules the fetching of the visible lines, if the content is dynamic
        /// </summary>
        void ScheduleLineFetch()
        {
            // A local copy of the data point is used, and the schedule fields are written under a
            // lock on it so the pump sees a consistent start and count.
            IDataPoint fetchDP = this._lineFetchCmd;
            if (fetchDP != null)
            {
                int firstLine;
                float oy;
                int linesToCalculate;
                lock (fetchDP)
                {
                    // Exactly the currently visible lines are scheduled, and the completed count
                    // is reset to -1 so the pump runs even if the range equals the last one
                    // completed.
                    linesToCalculate = this.GetDrawParams(this._vScroll, out firstLine, out oy);
                    this._lineFetchStart = firstLine;
                    this._lineFetchCount = linesToCalculate;
                    this._lastlineFetchCount = -1;
                }
            }
        }

        /// <summary>
        /// Fetches the scheduled lines that have not been fetched yet
        /// </summary>
        /// <param name="cancel"></param>
        internal void LineFetchPump(ref bool cancel)
        {
            // The count is read before the early-exit test; the loop below rereads the schedule
            // whenever it changes.
            int count = this._lineFetchCount;

            // Nothing to do for static content, or when the scheduled range is the one last
            // completed.
            if (this._lineFetchCmd == null || (this._lineFetchStart == this._lastlineFetchStart &&
                this._lineFetchCount == this._lastlineFetchCount))
            {
                return;
            }

            int start = this._lineFetchStart;
            int i = 0;
            // cancel is checked before each line, so a caller can stop between lines. An
            // interrupted pass records no completion, so the next call starts again and skips
            // lines already marked fetched.
            while (i < count && !cancel)
            {
                // restart when the scheduled range has changed
                if (start != this._lineFetchStart || count != this._lineFetchCount)
                {
                    Monitor.Enter(this._lines);
                    start = this._lineFetchStart;
                    count = this._lineFetchCount;
                    Monitor.Exit(this._lines);
                    i = 0;
                    continue;
                }

                TLine line = null;
                int currline = start + i;

                // The bound check and the read are done together while holding the list's monitor,
                // and the line is then fetched outside it.
                Monitor.Enter(this._lines);
                if (currline < this._lines.Count)
                {
                    line = this._lines[currline];
                }
                Monitor.Exit(this._lines);

                // Only lines not yet fetched are evaluated. A null result leaves the fetched flag
                // clear, so that line is tried again on a later pass.
                if (line != null && (line._status & TLine.Status_Fetched) == 0)
                {
                    int sizeBefore = line._text == null ? 0 : line._text.Length;

                    string fetchOut = this.FetchLine(currline);

                    if (fetchOut != null)
                    {
                        // mark as fetched..
                        line._status |= TLine.Status_Fetched;

                        // Identical text keeps its measured width and causes no repaint; only real
                        // changes set width 0, raise the extents flag and invalidate the line.
                        if (line._text == null || string.CompareOrdinal(line._text, fetchOut) != 0)
                        {
                            line._width = 0; // need remeasurement
                            line._text = fetchOut;

                            this._textExtentsChanged = true;

                            // updates _longestLine
                            if (this._longestLine != null)
                            {
                                if (this._longestLine != line && this._longestLine._text.Length < fetchOut.Length)
                                {
                                    this._longestLine = line;
                                }
                                if (this._longestLine == line && sizeBefore > fetchOut.Length) // reduced it should recalc...
                                {
                                    this._longestLine = null;
                                }
                            }

                            this.InvalidateLineRect(currline, 0f);

                            // notify any selection change
                            if (this._selectedLine == currline)
                            {
                                this.OnSelectedTextChanged();
                            }
                        }
                    }
                }

                i++;
            }

            // finished?
            if (i == count)
            {
                this._lastlineFetchCount = count;
                this._lastlineFetchStart = start;
            }
        }

        /// <summary>
        /// If this control is dynamic, tries to fetch the content text with index 'line'
        /// </summary>
        /// <param name="line"></param>
        string FetchLine(int line)
        {
            // In designer mode or for static content nothing is evaluated and null is returned,
            // which the pump treats as "not fetched".
            IDataPoint dp = this._lineFetchCmd;
            if (!Program.DesignerMode && dp != null)
            {
                try
                {
                    // The line index must be written before evaluation because the expression's
                    // value depends on this variable; the two steps cannot be reordered.
                    this._lineNumberVar.SetValue(line);

                    int elapsedTime;
                    object val = dp.GetValue(out elapsedTime);

                    // Null and the undefined marker both become null, so an expression that cannot
                    // produce a value leaves the line unfetched instead of showing a placeholder.
                    return val == null || val == TGD.UndefinedValue ? null : val.ToString();
                }
                catch (Exception e)
                {
                    // Evaluation errors are logged against the control's metadata and the line is
                    // reported as not fetched.
                    ProblemReport.AddMsgAndLog(ControlMetadata.GetMetadata(this), e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the status for the given line(s)
        /// </summary>
        /// <param name="statusMask">A valid mask between 1 to LStatus.MaxStatusMask</param>
        /// <param name="operation">0: clear (result = currentStatus & ~statusMask); 1: OR (result = currentStatus | statusMask); 2: assign (result = statusMask)</param>
        /// <param name="startLine">The first line number to apply the given status to</param>
        /// <param name="endLine">The end line number (inclusive)</param>
        bool ChangeLineStatus(uint statusMask, int operation, int startLine, int endLine)
        {
            // Bits above 15, including Status_Fetched, are stripped from the mask, so callers such
            // as the "all statuses" path can pass wide masks.
            statusMask &= LStatus.MaxStatusMask; // bits beyond (max status-bit) are ignored
            if (statusMask == 0)
            {
                return false;
            }

            bool modifiedStatus = false;
            int firstLine;
            float firstLineY;
            // The visible range is computed once; only changed lines inside it are invalidated,
            // and others pick up the change when scrolled into view.
            int drawnLinesCount = this.GetDrawParams(this._vScroll, out firstLine, out firstLineY);
            int lastLine = firstLine + drawnLinesCount;

            // startLine and endLine must already be valid indexes because no bound check is done
            // here; callers clamp them. When endLine is below startLine the loop does not run.
            for (int curLine = startLine; curLine <= endLine; curLine++)
            {
                uint oldStatus = this._lines[curLine]._status;
                uint newStatus;
                if (operation == 0)
                {
                    newStatus = oldStatus & ~statusMask;
                }
                else if (operation == 1)
                {
                    newStatus = oldStatus | statusMask;
                }
                else
                {
                    newStatus = statusMask;
                }

                // The return value reports whether any line actually changed, which
                // SelectedUserStatus uses to decide whether to raise its event.
                if (newStatus != this._lines[curLine]._status)
                {
                    modifiedStatus = true;
                    this._lines[curLine]._status = newStatus;

                    // only visible lines need to be repainted
                    if (curLine >= firstLine && curLine < lastLine)
                    {
                        this.InvalidateLineRect(curLine, 0f);
                    }
                }
            }

            return modifiedStatus;
        }

        /// <summary>
        /// Analyses input for a 'status'-command
        /// </summary>
        /// <param name="cmd"></param>
        void ParseStatusCmd(string cmd, int start)
        {
            string unescaped = ConstData.RemoveEscaped(cmd, 0, -1);
            // status set indexN[+indexN2...][,startLine,endLine]
            // status clear indexN[+indexN2...][,startLine,endLine]
            // status def statusN,backColor:=value[,foreColor:=value][,icon:="name"]
            // status get statusN,linestart,expression
            // notice that indexN is a number (1 to 15)

            // retrieve the operation to do (set/clear/def/get)
            string opname;
            int params2 = start;
            // The first parameter after "status " names the operation: set, clear, def or get.
            int opnext = NextParam(unescaped, params2, ',', out opname);

            if (opnext <= 0)
            {
                throw new FormatException("Invalid 'status' format");
            }

            int operation = -1;
            // set maps to operation 1 (OR the mask in) and clear to operation 0 (AND with its
            // complement), matching ChangeLineStatus.
            if (string.Compare(opname, "set", StringComparison.OrdinalIgnoreCase) == 0)
            {
                operation = 1;
            }
            else if (string.Compare(opname, "clear", StringComparison.OrdinalIgnoreCase) == 0)
            {
                operation = 0;
            }

            if (operation >= 0)
            {
                // the status indexes
                string seps;
                // With no status indexes, uint.MaxValue - 1 is reduced by ChangeLineStatus to
                // 0xfffe: every user bit 1-15 changes on every line and the selection bit does
                // not.
                if ((opnext = NextParam(unescaped, opnext, ',', out seps)) < 0)
                {
                    // this will clear or set ALL lines, and respectively ALL statuses
                    this.ChangeLineStatus(uint.MaxValue - 1, operation, 0, this._lines.Count - 1);
                    return;
                }

                // compose a status mask given the user status indexes
                uint statusMask = 0;
                int status;
                int seps_next = 0;
                // Indexes are joined with '+'; for example "1+3" gives IndexToStatus(1) |
                // IndexToStatus(3) = 0x2 | 0x8 = 0xA. An index outside 1-15 throws and aborts the
                // command before any line changes.
                while ((seps_next = NextParam(seps, seps_next, '+', out status)) >= 0)
                {
                    this.ThrowOnInvalidStatusIndex(status);
                    statusMask |= LStatus.IndexToStatus(status);
                }

                // Spaces are skipped so that a quote after the comma is still recognized as the
                // start of a line list.
                opnext += Utilities.CountSpaces(unescaped, opnext, -1);

                // a quoted list of line numbers, or line ranges
                if (opnext < unescaped.Length && unescaped[opnext] == '"')
                {
                    // string with all line numbers separated by comma
                    string linesPathToParse;
                    // The quoted list is taken as one parameter and then split on commas; entries
                    // outside the current line count are skipped silently, and each valid entry
                    // changes just that one line.
                    seps_next = NextParam(unescaped, opnext, ',', out linesPathToParse);
                    if (seps_next > 0 && !string.IsNullOrEmpty(linesPathToParse))
                    {
                        seps_next = 0;
                        int startatLineIndex;
                        while ((seps_next = NextParam(linesPathToParse, seps_next, ',', out startatLineIndex)) > 0)
                        {
                            if (startatLineIndex >= 0 && startatLineIndex < this._lines.Count)
                            {
                                this.ChangeLineStatus(statusMask, operation,
                                    startatLineIndex, startatLineIndex);
                            }
                        }
                        // After a line list the command ends; an empty or unreadable list changes
                        // nothing.
                        return;
                    }
                }
                else
                {
                    // allLines stays true only if no start/end pair was applied; it decides
                    // whether an absent line list means "every line".
                    bool allLines = true;
                    int startAtLine = -1;
                    int endAtLine = -1;
                    int normalParams;
                    int actualLineCount = this.LineCount;
                    // Parameters are consumed in start/end pairs. Out-of-range values are logged
                    // and then clamped, so the command still runs.
                    while ((opnext = NextParam(unescaped, opnext, ',', out normalParams)) > 0)
                    {
                        if (normalParams < 0 || normalParams >= actualLineCount)
                        {
                            ProblemReport.AddMsgAndLog(this, "Invalid start line:" + unescaped);
                        }
                        // The start is clamped into 0..LineCount-1; for example 60 with 50 lines
                        // becomes 49 after logging.
                        startAtLine = Math.Max(0, Math.Min(normalParams, actualLineCount - 1));

                        opnext = NextParam(unescaped, opnext, ',', out normalParams);

                        if (opnext < 0)
                        {
                            // A lone trailing start line ends the loop here and is applied to that
                            // one line below.
                            break; // only the starting-line was specified
                        }

                        if (normalParams < 0 || normalParams >= actualLineCount)
                        {
                            ProblemReport.AddMsgAndLog(this, "Invalid end line:" + unescaped);
                        }

                        endAtLine = normalParams < 0 ? actualLineCount - 1 :
                            Math.Min(Math.Max(0, normalParams), actualLineCount - 1);

                        this.ChangeLineStatus(statusMask, operation,
                            startAtLine, endAtLine);
                        // Both values are reset so a completed pair is not applied again as a
                        // single line after the loop.
                        startAtLine = endAtLine = -1;
                        allLines = false;
                    }

                    // a single start line, or all lines when no line has been given
                    if (startAtLine >= 0)
                    {
                        if (startAtLine < this.LineCount)
                        {
                            this.ChangeLineStatus(statusMask, operation,
                                startAtLine, startAtLine);
                        }
                    }
                    else if (allLines && this.LineCount > 0) // set or clear for the ALL lines
                    {
                        this.ChangeLineStatus(statusMask, operation, 0, actualLineCount - 1);
                    }
                }
            }
            else if (string.Compare(opname, "def", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // status def statusToDef,backColor:=(0),foreColor:=(0),icon:="name"
                int status; // status 1 - 15
                // "def" requires a status number 1-15 as its first parameter, followed by optional
                // Name:=value properties.
                if ((opnext = NextParam(unescaped, opnext, ',', out status)) <= 0)
                {
                    throw new FormatException("Invalid 'status def' format");
                }
                this.ThrowOnInvalidStatusIndex(status);

                StringBuilder unrecognized = null;
                string param;
                Color backColor = Color.Empty;
                Color foreColor = Color.Empty;
                string icon = null;

                // parse parameters for comma-separated-properties
                while ((opnext = NextParam(unescaped, opnext, ',', out param)) > 0)
                {
                    param = param.Trim();
                    if (param != null)
                    {
                        param = param.Trim();
                        if (string.IsNullOrEmpty(param))
                        {
                            continue;
                        }

                        // check properties with their initializers
                        if (param.StartsWith("BackColor:=", StringComparison.OrdinalIgnoreCase))
                        {
                            // A color that cannot be parsed ends the command silently: no
                            // definition changes and nothing is logged.
                            if (!Serializers.TryParseColor(param.Substring(11), out backColor))
                            {
                                return;
                            }
                        }
                        else if (param.StartsWith("ForeColor:=", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!Serializers.TryParseColor(param.Substring(11), out foreColor))
                            {
                                return;
                            }
                        }
                        else if (param.StartsWith("Icon:=", StringComparison.OrdinalIgnoreCase))
                        {
                            // Surrounding double quotes are stripped from the icon name before it
                            // is passed to DefineStatus.
                            icon = param.Substring(6).Trim('\"');
                        }
                        else
                        {
                            // cannot recognize such property: collect it for the report
                            if (unrecognized == null)
                            {
                                unrecognized = new StringBuilder(256);
                                unrecognized.Append("Unrecognized parameters:");
                            }
                            unrecognized.Append(param);
                            unrecognized.Append(',');
                        }
                    }
                }

                // User status 1-15 becomes slot 0-14. The definition is applied even when unknown
                // properties were present; those are reported afterwards through the exception
                // that Execute logs.
                DefineStatus(status - 1, backColor, foreColor, icon);

                // report unrecognized parameters
                if (unrecognized != null)
                {
                    // The trailing comma left by the collecting loop is dropped before the message
                    // is thrown.
                    if (unrecognized[unrecognized.Length - 1] == ',')
                    {
                        unrecognized.Length -= 1;
                    }
                    throw new FormatException(unrecognized.ToString());
                }
            }
            else if (string.Compare(opname, "get", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string indexes;
                if ((opnext = NextParam(unescaped, opnext, ',', out indexes)) >= 0)
                {
                    // status 1 to 15
                    uint statusMask = 0;
                    int status;
                    int seps_next = 0;
                    // it can be either an "all" combination (1+2+3) or an "any" combination (4-5-11)
                    char seps = (indexes.IndexOf('-') < 0) ? '+' : '-';
                    while ((seps_next = NextParam(indexes, seps_next, seps, out status)) >= 0)
                    {
                        this.ThrowOnInvalidStatusIndex(status);
                        statusMask |= LStatus.IndexToStatus(status);
                    }

                    int line;
                    if ((opnext = NextParam(unescaped, opnext, ',', out line)) > 0)
                    {
                        uint lineStatus = 0;
                        if (line >= 0 && line < this.LineCount)
                        {
                            // An out-of-range line reads as status 0, so both tests then yield
                            // false for any non-empty mask; bit 0 and the fetched flag are masked
                            // away.
                            lineStatus = (this._lines[line]._status & LStatus.MaxStatusMask);
                        }

                        string output;
                        if ((opnext = NextParam(unescaped, opnext, ',', out output)) > 0)
                        {
                            // get the target expression
                            ControlMetadata md = ControlMetadata.GetMetadata(this);
                            // The target is parsed on every call and resolved against the
                            // control's page when it supports resolving; the boolean answer is
                            // written into it.
                            IDataPoint retvar = Operation.ParseExpression(output, 0, -1, md, false, 0);
                            if (retvar == null)
                            {
                                throw new FormatException("Cannot parse the 'status get' target: " + output);
                            }
                            else
                            {
                                if (retvar is ITGDResolvable)
                                {
                                    (retvar as ITGDResolvable).Resolve(md.Page, md);
                                }
                            }

                            retvar.SetValue(BoxedBool.BoxForBasic(
                                seps == '+' ? // the 'and' mask
                                    (lineStatus & statusMask) == statusMask : // all statuses found
                                    (lineStatus & statusMask) != 0 // at least one status is found
                                    ));
                            return;
                        }
                    }
                }
                // Any missing parameter of "status get" ends here and is logged by Execute.
                throw new FormatException("'status get' parameter error: " + opname);
            }
            else
            {
                throw new FormatException("Invalid 'status' format");
            }
        }

        /// <summary>
        /// Valid user status numbers are 1 to MaxStatusCount; anything else aborts the current
        /// command with a FormatException.
        /// </summary>
        void ThrowOnInvalidStatusIndex(int statusIndex)
        {
            if (statusIndex < 1 || statusIndex > LStatus.MaxStatusCount)
            {
                throw new FormatException(string.Format("Status index out of range [1-{0}]", LStatus.MaxStatusCount));
            }
        }

        /// <summary>
        /// processes the "reload n0[,n1]" command
        /// n0 = the start line to reload
        /// n1 = the ending line to reload (default -1 = last line)
        /// </summary>
        /// <param name="start"></param>
        /// <param name="cmd"></param>
        void ParseReloadCmd(string cmd, int start)
        {
            // Static content has nothing to fetch, so reload is ignored.
            if (this._lineFetchCmd == null)
            {
                return; // this is not a dynamic content
            }

            // reload n0[,n1]
            int params2 = start;
            int line1 = -1;
            int line0 = 0;
            // Traces: "reload" alone covers every line because line0 falls back to 0 and line1 to
            // -1; "reload 5" covers 5 to the last line; "reload 5,8" covers 5-8; "reload 9,3" does
            // nothing.
            if ((params2 = NextParam(cmd, params2, ',', out line0)) > 0)
            {
                NextParam(cmd, params2, ',', out line1);
            }

            if (line0 < 0)
            {
                line0 = 0;
            }

            // An end that is negative or past the list becomes the last line.
            if (line1 < 0 || line1 >= this._lines.Count)
            {
                line1 = this._lines.Count - 1;
            }

            // no lines to proceed
            if (line0 > line1)
            {
                return;
            }

            // clear the fetched status for such lines
            for (int i = line0; i <= line1; i++)
            {
                // Only the fetched flag is cleared; the old text stays on screen until the new
                // value arrives.
                this._lines[i]._status &= ~TLine.Status_Fetched;
            }

            // refetch when any of them is visible
            int fline;
            float fliney;
            int lineCount = this.GetDrawParams(this._vScroll, out fline, out fliney);

            // The visible range [fline, fline + lineCount) is tested for overlap with [line0,
            // line1]; invisible lines are fetched later, when scrolling schedules them.
            if (lineCount > 0 && fline <= line1 &&
                fline + lineCount > line0)
            {
                this.Invalidate();
                this.ScheduleLineFetch();
            }

        }

        #endregion

        #endregion

        #region Construction and content

        /// <summary>
        /// The brush and formats are created before the scroll bar areas, which take the shared
        /// brush. The final UpdateLineHeight measures the font so line height and digit width are
        /// known before any layout.
        /// </summary>
        public TVBEditor()
        {
            this._selectedLine = -1;
            this.BackColor = SystemColors.Window;
            this._brush = new SolidBrush(this.ForeColor);
            this._pen = new Pen(this.BackColor);
            this._sformat = new StringFormat(StringFormatFlags.NoWrap)
            {
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.None
            };
            this._dformat = new StringFormat(StringFormatFlags.NoWrap)
            {
                LineAlignment = StringAlignment.Center,
                Alignment = StringAlignment.Far,
                Trimming = StringTrimming.None
            };
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // Both bars report user scrolling through ScrollChanged into VScroll or HScroll; the
            // vertical one starts visible, while the horizontal one keeps its default visibility
            // until UpdateSBVisibility decides.
            this._vSBar = new ScrollBarArea(this._brush, this);
            this._vSBar.ScrollChanged = new EventHandler(this.OnVscrollChanged);
            this._vSBar.Size = ScrollBarSize;
            this._vSBar.Vertical = true;
            this._vSBar.Visible = true;

            this._hSBar = new ScrollBarArea(this._brush, this);
            this._hSBar.ScrollChanged = new EventHandler(this.OnHscrollChanged);
            this._hSBar.Size = ScrollBarSize;

            this._scrollThickness = ScrollBarSize;
            this.UpdateLineHeight(null);
        }

        /// <summary>
        /// Splits the given text into lines
        /// </summary>
        /// <param name="programCode"></param>
        void LoadProgram(string programCode)
        {
            // The selection is cleared while its index is still valid, before the list is emptied.
            this.SetSelected(-1);
            this._lines.Clear();
            if (!string.IsNullOrEmpty(programCode))
            {
                int pos = 0;
                while (pos < programCode.Length)
                {
                    // Lines are split on '\n', dropping a '\r' just before it. "a\r\nb" yields "a"
                    // and "b"; a final line break adds no empty line, so "a\n" yields one line,
                    // while "\n\n" yields two empty lines.
                    int eol = programCode.IndexOf('\n', pos);
                    if (eol < 0)
                    {
                        eol = programCode.Length;
                    }
                    int crAdjust = eol > 0 && programCode[eol - 1] == '\r' ? -1 : 0;
                    this._lines.Add(new TLine(programCode.Substring(pos, eol + crAdjust - pos)));
                    pos = eol + 1;
                }
            }
            // After a reload the longest line is rescanned, the view returns to the top and
            // LineCountChanged fires even if the count is unchanged.
            this._textExtentsChanged = true;
            this.UpdateLongestLine();
            this.VScroll = 0f;
            this.Invalidate();
            this.OnLineCountChanged();
        }

        /// <summary>
        /// Computes the first visible line, its vertical position and the number of visible lines
        /// </summary>
        internal int GetDrawParams(float vScroll, out int firstLine, out float firstLineY)
        {
            firstLine = (int)(vScroll / this._lineHeight);
            firstLineY = firstLine * this._lineHeight - this._vScroll;
            return Math.Min((int)Math.Ceiling((this._textArea.Height - firstLineY) / this._lineHeight), this._lines.Count - firstLine);
        }

        #endregion

        #region Painting overrides

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Layout is refreshed before drawing so _textArea and the bars match the current
            // extents.
            this.UpdateSBVisibility();
            if (this._lines.Count == 0)
            {
                base.OnPaint(pe);
                return;
            }

            Graphics g = pe.Graphics;
            // The line height is measured here if it is still unknown, using the paint Graphics.
            this.UpdateLineHeight(g);
            float lineY;
            int firstLine;
            int drawLinesCnt = this.GetDrawParams(this._vScroll, out firstLine, out lineY);
            if (drawLinesCnt > 0)
            {
                // Line positions are turned into control coordinates; textX moves left by the
                // horizontal scroll.
                lineY += this._textArea.Y;
                float textX = this._textArea.X - this._hScroll;
                RectangleF lineRect = new RectangleF(textX, lineY, this._textArea.Width + this._hScroll, this._lineHeight);
                RectangleF textRect = lineRect;
                RectangleF numRect = RectangleF.Empty;
                Rectangle lineBounds = new Rectangle((int)Math.Floor(textX), (int)Math.Floor(lineY),
                    (int)Math.Ceiling(lineRect.Width), (int)Math.Ceiling(lineRect.Height));
                // Line spacing is split around the text: with spacing 5 the text moves down by 5 -
                // 5 / 2 = 3 and its height shrinks by 5.
                textRect.Y += this._lineSpacing - this._lineSpacing / 2;
                textRect.Height -= this._lineSpacing;

                int iconAreaWidth = (int)Math.Ceiling(this.IconAreaWidth);
                int headerWidth = 0;
                // The icon column is filled over the full text-area height, including below the
                // last line.
                if (this._hasLineIcons)
                {
                    headerWidth += iconAreaWidth;
                    this._brush.Color = this._iconAreaBackColor;
                    g.FillRectangle(this._brush, new Rectangle(this._textArea.X, this._textArea.Y, iconAreaWidth, this._textArea.Height));
                }

                if (this._showLineNumbers)
                {
                    // The number column also spans the full height, followed by a one-pixel
                    // separator whose color lies between the number color and the background.
                    int numWidth = (int)Math.Ceiling(this.CalcLineNumbersWidth());
                    numRect.X = headerWidth;
                    numRect.Y = textRect.Y;
                    numRect.Width = numWidth;
                    numRect.Height = this._lineHeight;
                    headerWidth += numWidth + 1;
                    this._brush.Color = this.BackColor;
                    g.FillRectangle(this._brush, new Rectangle(this._textArea.X + iconAreaWidth, this._textArea.Y, numWidth + 1, this._textArea.Height));
                    this._pen.Color = Utilities.BlendColors(this._lineNumForeColor, this.BackColor, 0.2f);
                    g.DrawLine(this._pen, headerWidth, this._textArea.Top, headerWidth,
                        (int)Math.Min((float)this._textArea.Bottom, this._textArea.Y + drawLinesCnt * this._lineHeight));
                    headerWidth++;
                }

                Region oldClip = g.Clip;
                Rectangle clipRect = this._textArea;
                // Text starts two pixels after the header, and its clip excludes the header, so
                // horizontally scrolled text never paints over icons or numbers.
                int textOffset = headerWidth + 2;
                textX += textOffset;
                textRect.X += textOffset;
                clipRect.X += textOffset;
                clipRect.Width -= textOffset;

                using (Region textClip = new Region(clipRect))
                {
                    for (int i = 0; i < drawLinesCnt; i++)
                    {
                        int lineIndex = i + firstLine;
                        TLine line = this._lines[lineIndex];
                        // Lines are measured lazily on paint when they have text and no width yet.
                        if (line._width == 0 && !string.IsNullOrEmpty(line._text))
                        {
                            line.MeasureLine(g, this.Font);
                        }

                        // Only lines crossing the invalid rectangle are drawn, but positions still
                        // advance for every visible line.
                        if (pe.ClipRectangle.IntersectsWith(lineBounds))
                        {
                            Color bkColor, foreColor;
                            Bitmap icon1, icon2, icon3;
                            bool selected = this._enableSelection && (line._status & TLine.Status_Selected) != 0u;
                            // Shifting right by one drops the selection bit and puts user status 1
                            // at bit 0, matching the slot indexing in GetLinePaintAttribs.
                            uint attribs = this.GetLinePaintAttribs((line._status & LStatus.MaxStatusMask) >> 1,
                                out bkColor, out foreColor, out icon1, out icon2, out icon3);

                            int x = headerWidth;
                            int y = (int)Math.Floor(lineRect.Y);
                            int w = this._textArea.Width - x;
                            int h = (int)(lineRect.Height + 0.5f);
                            if (y + h > this._textArea.Bottom)
                            {
                                h = this._textArea.Bottom - y;
                            }

                            // Background choice: selected with a status background draws a
                            // selection-colored frame around the status color and skips the fill;
                            // selected otherwise uses the selection color; a status background is
                            // used when present; else the control's BackColor.
                            bool framed = false;
                            if (attribs != 0)
                            {
                                if (selected)
                                {
                                    if (bkColor.A != 0)
                                    {
                                        IntPtr hdc = IntPtr.Zero;
                                        try
                                        {
                                            // Renderer.DrawFrame draws through a device context,
                                            // which is always released in the finally block so the
                                            // Graphics stays usable for the rest of the paint.
                                            hdc = g.GetHdc();
                                            Renderer.DrawFrame(new Rectangle(x, y, w, h), 1, 0, this._selBackColor, bkColor, this._selBackColor, hdc);
                                            framed = true;
                                        }
                                        finally
                                        {
                                            g.ReleaseHdc(hdc);
                                        }
                                    }
                                    bkColor = this._selBackColor;
                                }
                                else
                                {
                                    bkColor = bkColor.A != 0 ? bkColor : this.BackColor;
                                }
                            }
                            else
                            {
                                bkColor = selected ? this._selBackColor : this.BackColor;
                            }

                            this._brush.Color = bkColor;
                            if (!framed)
                            {
                                g.FillRectangle(this._brush, x, y, w, h);
                            }

                            // icons, the lower priority ones first
                            if (this._hasLineIcons && attribs > 3 && this._lineHeight > 2f)
                            {
                                // The icon square is the line height minus 2, placed at x 0 on the
                                // line's top.
                                Rectangle iconRect = new Rectangle(0, lineBounds.Y, lineBounds.Height - 2, lineBounds.Height - 2);
                                Rectangle srcRect = Rectangle.Empty;
                                if (icon3 != null)
                                {
                                    srcRect.Width = icon3.Width;
                                    srcRect.Height = icon3.Height;
                                    if (srcRect.Width > 0 && srcRect.Height > 0)
                                    {
                                        Renderer.DrawImage(g, ref iconRect, icon3, ref srcRect, null, false);
                                    }
                                }
                                if (icon2 != null)
                                {
                                    srcRect.Width = icon2.Width;
                                    srcRect.Height = icon2.Height;
                                    if (srcRect.Width > 0 && srcRect.Height > 0)
                                    {
                                        Renderer.DrawImage(g, ref iconRect, icon2, ref srcRect, null, false);
                                    }
                                }
                                if (icon1 != null)
                                {
                                    srcRect.Width = icon1.Width;
                                    srcRect.Height = icon1.Height;
                                    if (srcRect.Width > 0 && srcRect.Height > 0)
                                    {
                                        Renderer.DrawImage(g, ref iconRect, icon1, ref srcRect, null, false);
                                    }
                                }
                            }

                            if (this._showLineNumbers)
                            {
                                this._brush.Color = this._lineNumForeColor;
                                // Numbers shown are zero-based line indexes, the same indexes the
                                // commands use.
                                string lineNumber = lineIndex.ToString();
                                TextRenderHelper.DrawText(g, lineNumber, this.Font, this._brush, ref numRect, this._dformat);
                            }

                            if (-textX > line._width || !string.IsNullOrEmpty(line._text))
                            {
                                // Text color priority is selection foreground, then status
                                // foreground, then ForeColor; when disabled it is blended toward
                                // the background already chosen for that line.
                                Color textColor = selected ? this._selForeColor : foreColor.A != 0 ? foreColor : this.ForeColor;
                                if (!this.Enabled)
                                {
                                    textColor = Utilities.BlendColors(textColor, bkColor, 0.57f);
                                }
                                this._brush.Color = textColor;
                                // The text clip is set just around the text draw and restored, so
                                // the icons and number of the next line are not clipped.
                                g.Clip = textClip;
                                TextRenderHelper.DrawText(g, line._text, this.Font, this._brush, ref textRect, this._sformat);
                                g.Clip = oldClip;
                            }
                        }

                        // All three rectangles move down by one line each iteration, whether or
                        // not the line was drawn.
                        lineRect.Y += this._lineHeight;
                        textRect.Y += this._lineHeight;
                        numRect.Y += this._lineHeight;
                        lineBounds.Y = (int)Math.Floor(lineRect.Y);
                    }
                }
            }

            // Scroll bars are drawn last, over any text that reaches under them.
            this._vSBar.Draw(g, pe.ClipRectangle);
            this._hSBar.Draw(g, pe.ClipRectangle);
            base.OnPaint(pe);
        }

        int CalcLineNumbersNumDigits()
        {
            // Digit count is floor(log10(line count)) with a minimum of 1: 5 lines gives 1, 100
            // lines (last index 99) gives 2, 1000 gives 3. An empty list gives log10(0) = negative
            // infinity, which the minimum turns into 1.
            return (int)Math.Max(1d, Math.Floor(Math.Log10(this._lines.Count)));
        }

        float CalcLineNumbersWidth()
        {
            // Half a digit of padding is added beyond the digits plus one; with 3 digits and a
            // digit width of 8, the column is 4.5 × 8 = 36 pixels.
            float digits = (float)(1.5 + this.CalcLineNumbersNumDigits());
            float width = this._digitWidth * digits;
            return width;
        }

        /// <summary>
        /// Only the part below the last line and the corner between the bars are painted here;
        /// OnPaint fills each line's own background. A translucent BackColor first has the parent
        /// paint behind the control.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            this.UpdateLineHeight(pevent.Graphics);
            int firstLine;
            float firstLineY;
            int drawLinesCnt = this.GetDrawParams(this._vScroll, out firstLine, out firstLineY);
            if (this.BackColor.A < 255)
            {
                Win32WindowExtensions.ParentEraseBackground(this, pevent);
            }

            if (drawLinesCnt == 0)
            {
                base.OnPaintBackground(pevent);
            }
            else
            {
                Graphics g = pevent.Graphics;
                this._brush.Color = this.BackColor;
                float linesHeight = drawLinesCnt * this._lineHeight;
                // Trace: first line top at -10, 6 lines of 20 and text area Y 0 give a bottom of
                // 110, so nothing is filled in a 100-pixel area.
                int bottom = (int)Math.Floor(firstLineY + linesHeight) + this._textArea.Y;
                if (bottom < this._textArea.Bottom)
                {
                    g.FillRectangle(this._brush, this._textArea.X, bottom, this._textArea.Width, this._textArea.Bottom - bottom);
                }

                // the corner between both scroll bars
                if (this._vSBar.Visible && this._hSBar.Visible)
                {
                    // The corner square below the vertical bar and right of the horizontal bar
                    // takes the parent's back color, or ControlLight without a parent.
                    Rectangle vBounds = this._vSBar.Bounds;
                    Rectangle corner = new Rectangle(vBounds.Left, this._hSBar.Bounds.Top, this._vSBar.Size, this._hSBar.Size);
                    Rectangle clip = pevent.ClipRectangle;
                    if (clip.IsEmpty || pevent.ClipRectangle.IntersectsWith(corner))
                    {
                        this._brush.Color = this.Parent == null ? SystemColors.ControlLight : this.Parent.BackColor;
                        g.FillRectangle(this._brush, corner);
                    }
                }
            }
        }

        /// <summary>
        /// Invalidates the strip of line l, shifted by yCorrection pixels. Lines entirely above the
        /// area, or starting at or below its height, are skipped.
        /// </summary>
        void InvalidateLineRect(int l, float yCorrection)
        {
            float lineHeight = this._lineHeight;
            float y = l * lineHeight - this._vScroll + yCorrection + this._textArea.Y;
            if (y + this._lineHeight <= 0f)
            {
                return;
            }
            if (y >= this._textArea.Height)
            {
                return;
            }
            int width = this._textArea.Width;
            int top = (int)y;
            s_SafeInvalidateRectDelegate(this, new Rectangle(this._textArea.X, top, width, (int)Math.Ceiling(lineHeight)));
        }

        /// <summary>
        /// A negative line or an empty list invalidates the whole text area; a line past the end
        /// invalidates nothing. Otherwise everything from the line's top to the bottom is
        /// invalidated.
        /// </summary>
        void InvalidateBelow(int line)
        {
            if (line < 0 || this._lines.Count == 0)
            {
                this.Invalidate(this._textArea);
                return;
            }
            if (line > this._lines.Count)
            {
                return;
            }

            float y = line * this._lineHeight - this._vScroll;
            if (y > 0f)
            {
                if (y < this._textArea.Height)
                {
                    this.Invalidate(new Rectangle(0, (int)Math.Floor(y), this._textArea.Width, (int)Math.Ceiling(this._textArea.Height - y)));
                }
            }
            else
            {
                // When the line starts above the view but still reaches into it, the whole text
                // area is invalidated.
                y += this._lineHeight;
                if (y > 0f)
                {
                    this.Invalidate(this._textArea);
                }
            }
        }

        /// <summary>
        /// Recomputes the text area and the visibility of the scroll bars when the text extents changed
        /// </summary>
        void UpdateSBVisibility()
        {
            // Layout is recomputed only after something raised _textExtentsChanged, so repeated
            // paints cost nothing once the layout is current.
            if (!this._textExtentsChanged)
            {
                return;
            }

            bool hadHBar = this._hSBar.Visible;
            bool hadVBar = this._vSBar.Visible;
            int oldTextHeight = this._textArea.Height;
            int headerWidth = this.CalcHeaderWidth();
            float textHeight = (float)Math.Ceiling(this._lines.Count * this._lineHeight);
            // Vertical overflow compares total line height with the control height; 30 lines of 20
            // in a 400-pixel control give 200.
            int vOverflow = (int)(textHeight - this.Height);
            int hOverflow = -1;

            if (this._longestLine == null)
            {
                this.UpdateLongestLine();
            }
            if (this._longestLine != null)
            {
                if (this._longestLine._width == 0 && this._longestLine._text.Length > 0)
                {
                    using (Graphics g = this.CreateGraphics())
                    {
                        this._longestLine.MeasureLine(g, this.Font);
                    }
                }
                // Horizontal overflow is the longest line's width plus the header and icon widths
                // minus the control width.
                hOverflow = this._longestLine._width + headerWidth - this.Width;
                hOverflow += (int)this.IconAreaWidth;
            }

            // The bars depend on each other: a vertical bar narrows the text, adding its size to
            // the horizontal overflow; a horizontal bar adds its size to the vertical overflow.
            // For example text 390 high in a 400-high control gives -10, which becomes 22 once a
            // horizontal bar is needed, so the vertical bar appears too.
            bool noVBar = true;
            if (vOverflow > 0)
            {
                hOverflow += this._vSBar.Size;
                noVBar = false;
            }
            if (hOverflow > 0)
            {
                vOverflow += this._hSBar.Size;
                if (noVBar && vOverflow > 0)
                {
                    hOverflow += this._vSBar.Size;
                }
            }

            bool showHBar = hOverflow > 0;
            bool showVBar = vOverflow > 0;
            bool vBarAtLeft = false;
            bool hBarAtTop = false;

            // The text area starts as the full client rectangle, and the visible bars are carved
            // out of it.
            this._textArea = this.ClientRectangle;
            if (showVBar)
            {
                // The area is temporarily shortened by the horizontal bar so the vertical bar is
                // positioned above it, then restored; the horizontal branch removes that height
                // for good. Both "at left" and "at top" flags are fixed false here.
                int hBarHeight = showHBar ? this._hSBar.Size : 0;
                int hBarOffset = showHBar && hBarAtTop ? this._hSBar.Size : 0;
                this._textArea.Height -= hBarHeight;
                this._textArea.Y += hBarOffset;
                // The overflow is the largest scroll offset, and PageSize is at least one line
                // step.
                this._vSBar.MaxScroll = vOverflow;
                this._vSBar.Scroll = (int)Math.Ceiling(this._vScroll);
                this._vSBar.PageSize = Math.Max(this._textArea.Height, this._vSBar.LineSize);
                this._vSBar.AdjustPosition(this._textArea, vBarAtLeft);
                this._textArea.Width -= this._vSBar.Size;
                if (vBarAtLeft)
                {
                    this._textArea.X += this._vSBar.Size;
                }
                this._textArea.Height += hBarHeight;
                this._textArea.Y -= hBarOffset;
                this._vSBar.Visible = true;
            }
            else
            {
                // Without a vertical bar the offset is forced to 0 directly, without going through
                // VScroll or its event, then the control repaints and refetches.
                this._vSBar.MaxScroll = 0;
                this._vSBar.Visible = false;
                if (this._vScroll != 0f)
                {
                    this._vScroll = 0f;
                    this.Invalidate();
                    this.ScheduleLineFetch();
                }
            }

            if (showHBar)
            {
                this._hSBar.MaxScroll = hOverflow;
                this._hSBar.Scroll = (int)Math.Ceiling(this._hScroll);
                this._hSBar.PageSize = Math.Max(this._textArea.Width, this._hSBar.LineSize);
                this._hSBar.AdjustPosition(this._textArea, hBarAtTop);
                this._textArea.Height -= this._hSBar.Size;
                if (hBarAtTop)
                {
                    this._textArea.Y += this._hSBar.Size;
                }
                this._hSBar.Visible = true;
            }
            else
            {
                this._hSBar.MaxScroll = 0;
                this._hSBar.Visible = false;
            }

            this._textExtentsChanged = false;
            // A taller text area can show more lines, so dynamic content is scheduled again.
            if (oldTextHeight < this._textArea.Height)
            {
                this.ScheduleLineFetch();
            }

            // When both bars become visible, their bounds and the corner square are invalidated so
            // the corner fill appears.
            if (showHBar && showVBar)
            {
                if (!hadHBar)
                {
                    this.Invalidate(this._vSBar.Bounds);
                }
                if (!hadVBar)
                {
                    this.Invalidate(this._hSBar.Bounds);
                }
                if (!hadHBar || !hadVBar)
                {
                    this.Invalidate(new Rectangle(this._vSBar.Bounds.Left, this._hSBar.Bounds.Top, this._vSBar.Size, this._hSBar.Size));
                }
            }

            // When both bars disappear together, the old corner is invalidated so it is repainted
            // as text area.
            if (hadHBar && hadVBar && !showHBar && !showVBar)
            {
                this.Invalidate(new Rectangle(this._vSBar.Bounds.Left, this._hSBar.Bounds.Top, this._vSBar.Size, this._hSBar.Size));
            }
        }

        #endregion

        #region Scrolling

        /// <summary>
        /// Dragging or clicking the vertical bar goes through the VScroll setter, which clamps the
        /// value and raises the event.
        /// </summary>
        void OnVscrollChanged(object sender, EventArgs e)
        {
            this.VScroll = this._vSBar.Scroll;
        }

        /// <summary>
        /// Horizontal bar changes go through the HScroll setter the same way.
        /// </summary>
        void OnHscrollChanged(object sender, EventArgs e)
        {
            this.HScroll = this._hSBar.Scroll;
        }

        public float VScroll
        {
            get
            {
                return this._vScroll;
            }
            set
            {
                // Ignored when there are no lines. The value is clamped into 0..MaxScroll from the
                // last layout; with the vertical bar hidden, MaxScroll is 0 and the offset stays
                // 0.
                if (this._lines.Count > 0 && this._vScroll != value)
                {
                    float newScroll = value;
                    if (newScroll <= 0f)
                    {
                        newScroll = 0f;
                    }
                    else if (newScroll > this._vSBar.MaxScroll)
                    {
                        newScroll = this._vSBar.MaxScroll;
                    }

                    if (this._vScroll != newScroll)
                    {
                        this._vScroll = newScroll;
                        if (this._vSBar.Visible)
                        {
                            try
                            {
                                this._intSetVScroll = true;
                                // The bar's integer position is rounded up from the float offset,
                                // so 12.3 shows as 13.
                                this._vSBar.Scroll = (int)Math.Ceiling(this._vScroll);
                            }
                            finally
                            {
                                this._intSetVScroll = false;
                            }
                        }
                        // OnVScrollChanged raises the public event, repaints the text area and,
                        // for dynamic content, schedules the newly visible lines.
                        this.OnVScrollChanged();
                    }
                }
            }
        }

        public event EventHandler VScrollChanged;

        protected virtual void OnVScrollChanged()
        {
            if (!this._intSetVScroll)
            {
                if (this.VScrollChanged != null)
                {
                    this.VScrollChanged(this, EventArgs.Empty);
                }
                this.Invalidate(this._textArea);
                if (this._lineFetchCmd != null)
                {
                    this.ScheduleLineFetch();
                }
            }
        }

        public float HScroll
        {
            get
            {
                return this._hScroll;
            }
            set
            {
                // Unlike VScroll, negative values are ignored instead of clamped to 0; values past
                // MaxScroll are clamped.
                if (this._lines.Count > 0 && value >= 0f && this._hScroll != value)
                {
                    this._hScroll = value > this._hSBar.MaxScroll ? this._hSBar.MaxScroll : value;
                    if (this._hSBar.Visible)
                    {
                        try
                        {
                            this._intSetHScroll = true;
                            this._hSBar.Scroll = (int)Math.Ceiling(this._hScroll);
                        }
                        finally
                        {
                            this._intSetHScroll = false;
                        }
                    }
                    this.OnHScrollChanged();
                }
            }
        }

        public event EventHandler HScrollChanged;

        protected virtual void OnHScrollChanged()
        {
            if (!this._intSetHScroll)
            {
                if (this.HScrollChanged != null)
                {
                    this.HScrollChanged(this, EventArgs.Empty);
                }
                // The header columns do not move horizontally, so only the area right of the
                // header is invalidated.
                int headerWidth = this.CalcHeaderWidth();
                Rectangle rc = this._textArea;
                if (headerWidth != 0)
                {
                    rc.X += headerWidth;
                    rc.Width -= headerWidth;
                }
                this.Invalidate(rc);
            }
        }

        [DefaultValue(32)]
        [Description("Thickness in pixels of scroll bars")]
        public int ScrollThickness
        {
            get
            {
                return this._scrollThickness;
            }
            set
            {
                if (this._scrollThickness != value)
                {
                    // Thickness is at least 1; both bars change together and the layout is
                    // recomputed right away.
                    int thickness = Math.Max(1, value);
                    this._scrollThickness = thickness;
                    this._hSBar.Size = thickness;
                    this._vSBar.Size = thickness;
                    if (this.ScrollThicknessChanged != null)
                    {
                        this.ScrollThicknessChanged(this, EventArgs.Empty);
                    }
                    this._textExtentsChanged = true;
                    this.UpdateSBVisibility();
                }
            }
        }

        public event EventHandler ScrollThicknessChanged;

        /// <summary>
        /// Sum of the icon and line-number column widths, each rounded up; the separator pixel and
        /// the two-pixel text gap used in OnPaint are not included.
        /// </summary>
        int CalcHeaderWidth()
        {
            int width = 0;
            if (this._hasLineIcons)
            {
                width += (int)Math.Ceiling(this.IconAreaWidth);
            }
            if (this._showLineNumbers)
            {
                width += (int)Math.Ceiling(this.CalcLineNumbersWidth());
            }
            return width;
        }

        public void LineUp()
        {
            // Scrolls by one line height; VScroll clamps at both ends.
            this.VScroll -= this._lineHeight;
        }

        public void LineDown()
        {
            this.VScroll += this._lineHeight;
        }

        public void PageUp()
        {
            float newScroll = this.VScroll - this._textArea.Height - this._lineHeight;
            if (newScroll > 0f)
            {
                newScroll -= newScroll % this._lineHeight;
            }
            this.VScroll = newScroll;
        }

        public void PageDown()
        {
            // Moves down by the text height without snapping; VScroll clamps at the end.
            this.VScroll += this._textArea.Height;
        }

        public void CenterLine(int line)
        {
            this.VScroll = line * this._lineHeight - (this._textArea.Height - this._lineHeight) / 2f;
        }

        #endregion

        #region Appearance properties

        [DefaultValue(typeof(Color), "Highlight")]
        public Color SelectionBackColor
        {
            get
            {
                return this._selBackColor;
            }
            set
            {
                if (this._selBackColor != value)
                {
                    this._selBackColor = value;
                    this.OnSelectionBackColorChanged();
                }
            }
        }

        public event EventHandler SelectionBackColorChanged;

        protected virtual void OnSelectionBackColorChanged()
        {
            if (this.SelectionBackColorChanged != null)
            {
                this.SelectionBackColorChanged(this, EventArgs.Empty);
            }
            // Only the text area is repainted; the scroll bars are unaffected by selection colors.
            this.Invalidate(this._textArea);
        }

        [DefaultValue(typeof(Color), "HighlightText")]
        public Color SelectionForeColor
        {
            get
            {
                return this._selForeColor;
            }
            set
            {
                if (this._selForeColor != value)
                {
                    this._selForeColor = value;
                    this.OnSelectionForeColorChanged();
                }
            }
        }

        public event EventHandler SelectionForeColorChanged;

        protected virtual void OnSelectionForeColorChanged()
        {
            if (this.SelectionForeColorChanged != null)
            {
                this.SelectionForeColorChanged(this, EventArgs.Empty);
            }
            this.Invalidate(this._textArea);
        }

        [DefaultValue(typeof(Color), "LightSeaGreen")]
        public Color LineNumForeColor
        {
            get
            {
                return this._lineNumForeColor;
            }
            set
            {
                if (this._lineNumForeColor != value)
                {
                    this._lineNumForeColor = value;
                    this.OnLineNumForeColorChanged();
                }
            }
        }

        public event EventHandler LineNumForeColorChanged;

        protected virtual void OnLineNumForeColorChanged()
        {
            if (this.LineNumForeColorChanged != null)
            {
                this.LineNumForeColorChanged(this, EventArgs.Empty);
            }
            this.Invalidate(this._textArea);
        }

        [DefaultValue(typeof(Color), "Control")]
        public Color IconAreaBackColor
        {
            get
            {
                return this._iconAreaBackColor;
            }
            set
            {
                if (this._iconAreaBackColor != value)
                {
                    this._iconAreaBackColor = value;
                    this.OnIconAreaBackColorChanged();
                }
            }
        }

        public event EventHandler IconAreaBackColorChanged;

        protected virtual void OnIconAreaBackColorChanged()
        {
            if (this.IconAreaBackColorChanged != null)
            {
                this.IconAreaBackColorChanged(this, EventArgs.Empty);
            }
            // The whole control is invalidated here, since the icon column spans the full height
            // of the text area.
            this.Invalidate();
        }

        /// <summary>
        /// Because this hides rather than overrides Control.Font, assignments made through a
        /// Control-typed reference run only the base setter and skip the remeasurement below.
        /// </summary>
        public new Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // Resetting the line height to -1 makes UpdateLineHeight measure the new font, and
                // the extents flag makes the next paint recompute layout.
                this._lineHeight = -1f;
                this.UpdateLineHeight(null);
                this._textExtentsChanged = true;
            }
        }

        #endregion

        #region Selection

        void SetSelected(int line)
        {
            if (this._selectedLine != line)
            {
                float yCorrection = 0f;
                int newLine = line >= this._lines.Count ? -1 : line;
                if (this._enableSelection && newLine >= 0)
                {
                    float y = newLine * this._lineHeight - this._vScroll;
                    if (y < 0f && y > -this._lineHeight)
                    {
                        if (y + this._lineHeight > 0f)
                        {
                            yCorrection = y;
                        }
                    }
                    else if (y < this._textArea.Height && y + this._lineHeight > this._textArea.Height)
                    {
                        yCorrection = y + this._lineHeight - this._textArea.Height;
                    }
                }

                // The old line loses its selection flag and is repainted before the new one gains
                // it; the repaint is skipped when selection is disabled because the highlight is
                // not drawn then.
                if (this._selectedLine >= 0)
                {
                    this._lines[this._selectedLine].Select(false);
                    if (this._enableSelection)
                    {
                        this.InvalidateLineRect(this._selectedLine, yCorrection);
                    }
                }

                if (newLine >= 0)
                {
                    this._lines[newLine].Select(true);
                    if (this._enableSelection)
                    {
                        this.InvalidateLineRect(newLine, yCorrection);
                    }
                }

                // SelectedLineChanged, and through it the text and status events, fire only while
                // selection is enabled.
                this._selectedLine = newLine;
                if (this._enableSelection)
                {
                    this.OnSelectedLineChanged();
                }

                // make the partially visible selected line fully visible
                if (yCorrection != 0f)
                {
                    // Scrolling happens last, after the index and flags are final, so the scroll
                    // handler sees the new selection.
                    this.VScroll += yCorrection;
                }
            }
        }

        /// <summary>
        /// Reads -1 while selection is disabled even if a line is still remembered; writes are
        /// ignored while disabled.
        /// </summary>
        public int SelectedLine
        {
            get
            {
                if (!this.EnableSelection)
                {
                    return -1;
                }
                return this._selectedLine;
            }
            set
            {
                if (this.EnableSelection)
                {
                    this.SetSelected(value);
                }
            }
        }

        public event EventHandler SelectedLineChanged;

        /// <summary>
        /// A selection change also reports the selected text and user status, since both depend on
        /// which line is selected.
        /// </summary>
        protected virtual void OnSelectedLineChanged()
        {
            if (this.SelectedLineChanged != null)
            {
                this.SelectedLineChanged(this, EventArgs.Empty);
            }
            this.OnSelectedTextChanged();
            this.OnSelectedUserStatusChanged();
        }

        /// <summary>
        /// Returns null when there is no selection; assigning replaces the selected line's text
        /// through ReplaceLine.
        /// </summary>
        public string SelectedText
        {
            get
            {
                if (this.SelectedLine < 0 || this.SelectedLine >= this._lines.Count)
                {
                    return null;
                }
                return this._lines[this._selectedLine]._text;
            }
            set
            {
                if (this.SelectedLine >= 0 && this.SelectedLine < this._lines.Count)
                {
                    this.ReplaceLine(this._selectedLine, value);
                }
            }
        }

        public event EventHandler SelectedTextChanged;

        protected virtual void OnSelectedTextChanged()
        {
            if (this.SelectedTextChanged != null)
            {
                this.SelectedTextChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns bits 0-15 of the selected line. Bit 0 mirrors the selection flag, so a selected
        /// line carrying user status 2 reads 0x5; returns 0 when nothing is selected.
        /// </summary>
        public uint SelectedUserStatus
        {
            get
            {
                if (this._selectedLine < 0 || this._selectedLine >= this._lines.Count)
                {
                    return 0;
                }
                return this._lines[this._selectedLine]._status & LStatus.MaxStatusMask;
            }
            set
            {
                if (this._selectedLine >= 0 && this._selectedLine < this._lines.Count &&
                    this.ChangeLineStatus(value, 2, this._selectedLine, this._selectedLine))
                {
                    this.OnSelectedUserStatusChanged();
                }
            }
        }

        public event EventHandler SelectedUserStatusChanged;

        protected virtual void OnSelectedUserStatusChanged()
        {
            // The event fires only when the value differs from the last one reported, and the
            // stored value is updated only when a handler is attached.
            if (this._lastSelectedUserStatus != this.SelectedUserStatus && this.SelectedUserStatusChanged != null)
            {
                this._lastSelectedUserStatus = this.SelectedUserStatus;
                this.SelectedUserStatusChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Toggling keeps _selectedLine, so re-enabling restores the highlight on the same line;
        /// the line's selection bit is set or cleared to match and the line repainted.
        /// </summary>
        public bool EnableSelection
        {
            get
            {
                return this._enableSelection;
            }
            set
            {
                if (this._enableSelection != value)
                {
                    this._enableSelection = value;
                    if (this._selectedLine >= 0)
                    {
                        float yCorrection = 0f;
                        float y = this._selectedLine * this._lineHeight - this._vScroll;
                        if (y < 0f && y > -this._lineHeight)
                        {
                            if (y + this._lineHeight > 0f)
                            {
                                yCorrection = y;
                            }
                        }
                        else if (y < this._textArea.Height && y + this._lineHeight > this._textArea.Height)
                        {
                            yCorrection = y + this._lineHeight - this._textArea.Height;
                        }
                        this._lines[this._selectedLine].Select(this._enableSelection);
                        this.InvalidateLineRect(this._selectedLine, yCorrection);
                    }
                    this.OnEnableSelectionChanged();
                }
            }
        }

        public event EventHandler EnableSelectionChanged;

        protected virtual void OnEnableSelectionChanged()
        {
            if (this.EnableSelectionChanged != null)
            {
                this.EnableSelectionChanged(this, EventArgs.Empty);
            }
            if (this._selectedLine >= 0)
            {
                this.OnSelectedLineChanged();
            }
        }

        #endregion

        #region Lines properties

        public int LineCount
        {
            get
            {
                return this._lines.Count;
            }
        }

        public event EventHandler LineCountChanged;

        /// <summary>
        /// The whole control is repainted only when the number of digits changes, because only then
        /// does the number column, and with it every line's text offset, move.
        /// </summary>
        protected virtual void OnLineCountChanged()
        {
            if (this._showLineNumbers)
            {
                int digits = this.CalcLineNumbersNumDigits();
                if (digits != this._lastLineNumberDigits)
                {
                    this._lastLineNumberDigits = digits;
                    this.Invalidate();
                }
            }
            if (this.LineCountChanged != null)
            {
                this.LineCountChanged(this, EventArgs.Empty);
            }
        }

        public float LineHeight
        {
            get
            {
                return this._lineHeight;
            }
        }

        public event EventHandler LineHeightChanged;

        void RaiseLineHeightChanged()
        {
            EventHandler handler = this.LineHeightChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Negative spacing becomes 0. The cached line height is adjusted in place by the
        /// difference, so the font does not need remeasuring.
        /// </summary>
        public int LineSpacing
        {
            get
            {
                return this._lineSpacing;
            }
            set
            {
                int spacing = value >= 0 ? value : 0;
                if (this._lineSpacing != spacing)
                {
                    this._lineHeight -= this._lineSpacing;
                    this._lineSpacing = spacing;
                    this._lineHeight += this._lineSpacing;
                    this.OnLineSpacingChanged();
                    this.RaiseLineHeightChanged();
                }
            }
        }

        public event EventHandler LineSpacingChanged;

        protected virtual void OnLineSpacingChanged()
        {
            // With a single line nothing below it moves, so the repaint is skipped.
            if (this._lines.Count > 1)
            {
                this.Invalidate(this._textArea);
            }
            if (this.LineSpacingChanged != null)
            {
                this.LineSpacingChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when any line exists, even if every line is empty.
        /// </summary>
        public bool HasText
        {
            get
            {
                return this._lines.Count > 0;
            }
        }

        public event EventHandler HasTextChanged;

        protected virtual void OnHasTextChanged()
        {
            if (this.HasTextChanged != null)
            {
                this.HasTextChanged(this, EventArgs.Empty);
            }
        }

        public bool ShowLineNumbers
        {
            get
            {
                return this._showLineNumbers;
            }
            set
            {
                if (this._showLineNumbers != value)
                {
                    this._showLineNumbers = value;
                    // Resetting the digit cache makes the next line-count change repaint the
                    // column.
                    this._lastLineNumberDigits = -1;
                    if (this.HasText)
                    {
                        this.Invalidate(this._textArea);
                    }
                    this.OnShowLineNumbersChanged();
                }
            }
        }

        public event EventHandler ShowLineNumbersChanged;

        protected virtual void OnShowLineNumbersChanged()
        {
            if (this.ShowLineNumbersChanged != null)
            {
                this.ShowLineNumbersChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Layout

        [DefaultValue(typeof(CellLocation), "0,0,0,0")]
        [Category("Layout")]
        [Description("Set/get the grid cell setting of this element. Used with GridLayout.")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        public CellLocation GridCell
        {
            get
            {
                return this._gridCell;
            }
            set
            {
                if (!this._gridCell.Equals(value))
                {
                    this._gridCell = value;
                    if (this.GridCellChanged != null)
                    {
                        this.GridCellChanged(this, EventArgs.Empty);
                    }
                    // A grid cell change asks the parent to lay out again, since the control's
                    // position depends on it.
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }

        public event EventHandler GridCellChanged;

        [Category("Layout")]
        [DefaultValue(typeof(Jalvador.HMI.Support.Padding), "0,0,0,0")]
        [Description("Set/get the magins within a grid cell. Used with GridLayout.")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Jalvador.HMI.Support.Padding Margins
        {
            get
            {
                return this._margins;
            }
            set
            {
                if (!this._margins.Equals(value))
                {
                    this._margins = value;
                    if (this.MarginsChanged != null)
                    {
                        this.MarginsChanged(this, EventArgs.Empty);
                    }
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }

        public event EventHandler MarginsChanged;

        /// <summary>
        /// Size before any parent layout; OnResize updates it only when the parent is not
        /// performing layout.
        /// </summary>
        public Size BaseSize { get; set; }

        #endregion

        #region Line editing

        /// <summary>
        /// Scans by character count; because of &gt;=, the last of several equally long lines wins.
        /// An empty list leaves null.
        /// </summary>
        void UpdateLongestLine()
        {
            this._longestLine = null;
            int maxLength = -1;
            foreach (TLine line in this._lines)
            {
                if (line._text.Length >= maxLength)
                {
                    maxLength = line._text.Length;
                    this._longestLine = line;
                }
            }
            this._textExtentsChanged = true;
        }

        /// <summary>
        /// The control takes focus first; a click inside the text area (header included) selects
        /// the line under it, then the vertical bar gets the event and the horizontal bar only if
        /// the vertical one did not handle it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            base.OnMouseDown(e);
            if (this._enableSelection && this._textArea.Contains(e.X, e.Y))
            {
                int line = this.LineHitTest(e.X, e.Y);
                if (line >= 0)
                {
                    this.SelectedLine = line;
                }
            }
            if (!this._vSBar.OnMouseDown(this, e))
            {
                this._hSBar.OnMouseDown(this, e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!this._vSBar.OnMouseUp(this, e))
            {
                this._hSBar.OnMouseUp(this, e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this._vSBar.OnMouseMove(this, e))
            {
                this._hSBar.OnMouseMove(this, e);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // One wheel notch of 120 scrolls one line: a delta of -240 scrolls two lines down.
            // Integer division means deltas smaller than 120 do not scroll.
            int notches = e.Delta / 120;
            this.VScroll -= this._lineHeight * notches;
        }

        public void DeleteLine()
        {
            // Deletes the selected line; with no selection the index is -1 and nothing happens.
            this.DeleteLine(this.SelectedLine, 1);
        }

        public void DeleteLine(int l, int count)
        {
            if (l >= 0 && this._lines.Count > 0 && l < this._lines.Count)
            {
                // A negative count means "to the end", and any count is trimmed to the lines
                // available: 10 lines with DeleteLine(7, 5) removes 3.
                int removeCount = count < 0 ? this._lines.Count : count;
                if (l + removeCount > this._lines.Count)
                {
                    removeCount = this._lines.Count - l;
                }

                bool longestRemoved = false;
                for (int i = 0; i < removeCount; i++)
                {
                    if (this._lines[l + i] == this._longestLine)
                    {
                        longestRemoved = true;
                        break;
                    }
                }

                // A selection inside the removed range is cleared through SetSelected with events;
                // one after it is shifted down by the removed count without events, so it stays on
                // the same line.
                if (this._selectedLine >= l && this._selectedLine < l + removeCount)
                {
                    this.SetSelected(-1);
                }
                else if (this._selectedLine >= l + removeCount)
                {
                    this._selectedLine -= removeCount;
                }

                // Lines are removed before invalidating, so the repaint shows the lines that moved
                // up.
                this._lines.RemoveRange(l, removeCount);
                this.InvalidateBelow(l);
                if (longestRemoved)
                {
                    this.UpdateLongestLine();
                }
                this._textExtentsChanged = true;
                this.UpdateSBVisibility();
                this.OnLineCountChanged();
            }
        }

        public void InsertLine(int l, string text)
        {
            // The index is clamped into 0..LineCount, so out-of-range values insert at the start
            // or append at the end.
            if (l < 0)
            {
                l = 0;
            }
            if (l > this._lines.Count)
            {
                l = this._lines.Count;
            }

            if (l >= 0 && this._lines.Count >= l)
            {
                TLine line = new TLine(text);
                this._lines.Insert(l, line);
                // The new line is measured at once, so its width is ready for the longest-line
                // check and the layout.
                using (Graphics g = this.CreateGraphics())
                {
                    line.MeasureLine(g, this.Font);
                }
                this.InvalidateBelow(l);
                if (this._longestLine != null && line._text.Length > this._longestLine._text.Length)
                {
                    this._longestLine = line;
                }
            }

            // When the insertion is at or before the selection, the selection index moves down one
            // so it stays on the same line, raising SelectedLineChanged.
            if (this._selectedLine >= l)
            {
                this.SetSelected(this._selectedLine + 1);
            }
            this._textExtentsChanged = true;
            this.OnLineCountChanged();
        }

        public void InsertLine(string text)
        {
            this.InsertLine(this.SelectedLine > 0 ? this.SelectedLine : 0, text);
        }

        public void ReplaceLine(int l, string text)
        {
            // Lines at or past the end are ignored; identical text changes nothing and fires
            // nothing.
            if (this._lines.Count > l)
            {
                int oldLength = this._lines[l]._text.Length;
                string newText = string.IsNullOrEmpty(text) ? string.Empty : text;
                if (string.CompareOrdinal(newText, this._lines[l]._text) != 0)
                {
                    this._lines[l]._text = newText;
                    using (Graphics g = this.CreateGraphics())
                    {
                        this._lines[l].MeasureLine(g, this.Font);
                    }

                    // Longest-line upkeep: a longer line takes over; if the longest line itself
                    // got shorter, all lines are rescanned; if no longest line is known, the next
                    // layout pass finds it.
                    if (this._longestLine == null)
                    {
                        this._textExtentsChanged = true;
                    }
                    else if (this._longestLine != this._lines[l])
                    {
                        if (newText.Length > this._longestLine._text.Length)
                        {
                            this._longestLine = this._lines[l];
                            this._textExtentsChanged = true;
                        }
                    }
                    else
                    {
                        if (newText.Length < oldLength)
                        {
                            this.UpdateLongestLine();
                        }
                        this._textExtentsChanged = true;
                    }

                    int firstLine;
                    float firstLineY;
                    // Only an on-screen line is repainted, then the layout is brought up to date
                    // right away instead of waiting for the next paint.
                    int drawLinesCnt = this.GetDrawParams(this._vScroll, out firstLine, out firstLineY);
                    if (l >= firstLine && l < firstLine + drawLinesCnt)
                    {
                        this.InvalidateLineRect(l, 0f);
                    }
                    this.UpdateSBVisibility();
                    if (l == this._selectedLine)
                    {
                        this.OnSelectedTextChanged();
                    }
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Any resize changes which bars are needed, so layout is recomputed immediately.
            base.OnResize(e);
            this._textExtentsChanged = true;
            this.UpdateSBVisibility();
            if (!ControlHelper.IsParentPerformingLayout(this))
            {
                this.BaseSize = this.Size;
            }
        }

        /// <summary>
        /// Measures the line height and the digit width when they are not known
        /// </summary>
        /// <param name="g">The graphics to measure with, or null to create one</param>
        public void UpdateLineHeight(Graphics g)
        {
            // Measures only while the height is unknown. The sample text has tall and descending
            // letters so one line fits every glyph; the height is rounded up to whole pixels
            // before the spacing is added.
            if (this._lineHeight <= 0f)
            {
                Graphics graphics = g == null ? this.CreateGraphics() : g;
                this._lineHeight = (int)Math.Ceiling(TextRenderHelper.MeasureText(graphics, "AMjg10f", this.Font).Height);
                this._lineHeight += this._lineSpacing;
                this.RaiseLineHeightChanged();
                this._vSBar.LineSize = (int)Math.Ceiling(this._lineHeight);
                // The digit width is averaged over 100 zeros, which averages out rounding a single
                // character measurement would suffer.
                this._digitWidth = TextRenderHelper.MeasureText(graphics, new string('0', 100), this.Font).Width / 100f;
                this._hSBar.LineSize = (int)Math.Ceiling(this._digitWidth);
                // A Graphics object is disposed only when it was created here; a caller's object
                // is left open.
                if (graphics != g)
                {
                    graphics.Dispose();
                }
            }
        }

        int LineHitTest(int x, int y)
        {
            if (this._lines.Count > 0)
            {
                int line = (int)((this._vScroll + y - this._textArea.Y) / this._lineHeight);
                if (line < this._lines.Count)
                {
                    return line;
                }
            }
            return -1;
        }

        [Category("Size")]
        protected override Size DefaultSize
        {
            get
            {
                return this._DefaultSize;
            }
        }

        public override string Text
        {
            get
            {
                int length = 0;
                foreach (TLine line in this._lines)
                {
                    // Two extra characters per line account for the "\r\n" appended after every
                    // line, so the builder's capacity is exact.
                    length += line._text.Length + 2;
                }

                StringBuilder sb = new StringBuilder(length);
                foreach (TLine line in this._lines)
                {
                    sb.Append(line._text);
                    // Every line, including the last, ends with "\r\n"; writing "a\r\nb\r\n" back
                    // through the setter gives the same two lines because a final line break adds
                    // no line.
                    sb.Append("\r\n");
                }
                return sb.ToString();
            }
            set
            {
                // dynamic content is not replaced by text
                if (this._lineFetchCmd != null)
                {
                    return;
                }
                bool hadText = this.HasText;
                this.LoadProgram(value);
                this.OnTextChanged(EventArgs.Empty);
                if (hadText != this.HasText)
                {
                    this.OnHasTextChanged();
                }
            }
        }

        #endregion

        #region Styles

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Set/get the custom style ID.")]
        [Browsable(true)]
        public virtual string CustomStyle
        {
            get
            {
                return this._customStyle;
            }
            set
            {
                if (this._customStyle != value)
                {
                    // A new style name is applied through the provider, if one is set, and the
                    // control repaints.
                    this._customStyle = value;
                    this.ApplyStyle();
                    this.Invalidate();
                    this.OnCustomStyleChanged(value);
                }
            }
        }

        protected virtual void OnCustomStyleChanged(string style)
        {
            if (this.CustomStyleChanged != null)
            {
                this.CustomStyleChanged(this, EventArgs.Empty);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [Description("Raised when CustomStyle property changed")]
        public event EventHandler CustomStyleChanged;

        public void SetStyleProvider2(StyleProviderDelegate2 styleProvider)
        {
            if (this._styleProvider != styleProvider)
            {
                this._styleProvider = styleProvider;
                // Changing the provider reapplies the style only when a style name has already
                // been set.
                if (this._customStyle != null)
                {
                    this.ApplyStyle();
                }
            }
        }

        public StyleProviderDelegate2 StyleProvider
        {
            get
            {
                return this._styleProvider;
            }
        }

        void ApplyStyle()
        {
            if (this._styleProvider != null)
            {
                // The provider receives this control, the style name and 0, and its result is kept
                // in _styledProperties.
                this._styledProperties = this._styleProvider(this, this._customStyle, 0);
            }
        }

        #endregion

        #region Component

        protected override void Dispose(bool disposing)
        {
            // Only the component container is disposed here; everything else is left to the base
            // class.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new Container();
        }

        #endregion
    }
}
