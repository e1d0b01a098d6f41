/*
 * Shows a live process variable's value inline in a text editor. The constructor inserts seven
 * spaces at an offset and tracks them with an anchor segment, so the text moves with later edits.
 * Subscribe starts the variable's updates. Each Update call reads the value, picks a foreground
 * brush and rewrites the segment through the Name setter. Dispose unsubscribes, deletes the
 * inserted text and releases the variable reference. TextEditorLineColorizer reads Offset, Length,
 * Line and ForegroundBrush to paint the segment.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Windows.Media;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.CommunicationsLibrary;
using Tuple = System.Tuple;

namespace Jalvador.SharedLibrary
{
    public class RuntimeValueDisplay : TextMarker, IDisposable
    {
        private SharedLibrary.TextEditing.TextEditorBase _editor;
        /// <summary>
        /// Anchor segment over the inserted text. It is null before the constructor body sets it
        /// and again after Dispose, and while null, Line, Column, Name, Offset and Length fall back
        /// to base or -1 behavior.
        /// </summary>
        private AnchorSegment _segment;
        private IProcessVariable _runtimeValue;
        /// <summary>
        /// True between Subscribe and Unsubscribe; Update does nothing while it is false.
        /// </summary>
        private bool _subscribed;

        /// <summary>
        /// Colors shared by all instances, resolved once by the static constructor.
        /// </summary>
        private static HighlightingColor _s_colorForegroundTrueRuntimeValue;
        private static HighlightingColor _s_colorForegroundFalseRuntimeValue;
        private static HighlightingColor _s_colorForegroundRuntimeValue;

        /// <summary>
        /// Per-instance copies of the shared colors, assigned in the constructor and read by
        /// Update.
        /// </summary>
        private HighlightingColor _colorForegroundTrueRuntimeValue;
        private HighlightingColor _colorForegroundFalseRuntimeValue;
        private HighlightingColor _colorForegroundRuntimeValue;

        /// <summary>
        /// Width of the placeholder inserted at construction; Update pads values to at least this
        /// width.
        /// </summary>
        public static readonly string RESERVED_SPACE = new string(' ', 7);

        /// <summary>
        /// Reads each of the three colors from the editor color scheme's Common group, and builds a
        /// fixed fallback color when the scheme has no entry for it.
        /// </summary>
        static RuntimeValueDisplay()
        {
            var color = SharedLibrary.TextEditing.EditorColorScheme.Instance.GetColor("Common", "ForegroundTrueRuntimeValues");
            if (color != null)
            {
                _s_colorForegroundTrueRuntimeValue = color;
            }
            else
            {
                _s_colorForegroundTrueRuntimeValue = new HighlightingColor();
                _s_colorForegroundTrueRuntimeValue.Foreground = new SolidColorHighlightingBrush(Color.FromArgb(255, 0, 0, 255));
            }

            color = SharedLibrary.TextEditing.EditorColorScheme.Instance.GetColor("Common", "ForegroundFalseRuntimeValues");
            if (color != null)
            {
                _s_colorForegroundFalseRuntimeValue = color;
            }
            else
            {
                _s_colorForegroundFalseRuntimeValue = new HighlightingColor();
                _s_colorForegroundFalseRuntimeValue.Foreground = new SolidColorHighlightingBrush(Color.FromArgb(255, 230, 197, 67)); //yellow
            }

            color = SharedLibrary.TextEditing.EditorColorScheme.Instance.GetColor("Common", "ForegroundDefaultRuntimeValues");
            if (color != null)
            {
                _s_colorForegroundRuntimeValue = color;
            }
            else
            {
                _s_colorForegroundRuntimeValue = new HighlightingColor();
                _s_colorForegroundRuntimeValue.Foreground = new SolidColorHighlightingBrush(Color.FromArgb(255, 0, 0, 139)); //dark blue
            }
        }

        /// <summary>
        /// The base constructor assigns line and column 0 and an empty name through the overridden
        /// setters; _segment is still null then, so they pass to the base class instead of throwing
        /// or touching the document.
        /// </summary>
        public RuntimeValueDisplay(IProjectItem program, TextEditorBase editor, int offset, IProcessVariable runtimeValue)
            : base(program, string.Empty, 0, 0, editor.Document, string.Empty, TextMarkerType.RuntimeValue)
        {
            _editor = editor;
            // With edit tracking disabled, inserting the placeholder is kept out of the editor's
            // tracked changes.
            using (_editor.DisableTrackEditChanges(true))
            {
                _editor.Document.Insert(offset, RESERVED_SPACE);
            }
            // The anchor segment follows the placeholder when text before it is inserted or
            // removed.
            _segment = new AnchorSegment(_editor.Document, offset, RESERVED_SPACE.Length);

            _runtimeValue = runtimeValue;
            // Paired with RemoveRef in Dispose.
            _runtimeValue.AddRef();

            // Transparent until an Update gives a non-blank value, so the placeholder spaces draw
            // nothing.
            ForegroundBrush = Brushes.Transparent;


            _colorForegroundTrueRuntimeValue = _s_colorForegroundTrueRuntimeValue;
            _colorForegroundFalseRuntimeValue = _s_colorForegroundFalseRuntimeValue;
            _colorForegroundRuntimeValue = _s_colorForegroundRuntimeValue;
        }

        /// <summary>
        /// Derived from the segment's current offset, so it follows edits; setting it while the
        /// segment exists throws, because the position belongs to the anchor.
        /// </summary>
        public override int Line
        {
            get
            {
                if (_segment != null)
                {
                    return _editor.Document.GetLocation(_segment.Offset).Line;
                }
                return base.Line;
            }
            set
            {
                if (_segment != null)
                {
                    throw new NotSupportedException();
                }

                base.Line = value;
            }
        }

        public override int Column
        {
            get
            {
                if (_segment != null)
                {
                    return _editor.Document.GetLocation(_segment.Offset).Column;
                }
                return base.Column;
            }
            set
            {
                if (_segment != null)
                {
                    throw new NotSupportedException();
                }

                base.Column = value;
            }
        }

        /// <summary>
        /// Gives -1 after Dispose; the colorizer skips markers with a negative offset.
        /// </summary>
        public int Offset
        {
            get
            {
                if (_segment == null)
                {
                    return -1;
                }

                return _segment.Offset;
            }
        }

        public int Length
        {
            get
            {
                if (_segment == null)
                {
                    return -1;
                }

                return _segment.Length;
            }
        }

        /// <summary>
        /// The getter reads the text currently in the segment rather than a stored name.
        /// </summary>
        public override string Name
        {
            get
            {
                if (_segment == null)
                {
                    return base.Name;
                }

                return _editor.Document.GetText(_segment);
            }
            set
            {
                // Values are forced to a single line, shortened with an ellipsis by the converter.
                value = SingleLineStringConverter.WithEllipsis.Convert(value, typeof(string), true, null).ToString();

                // The comparison ignores case, so a value that differs from the last one only by
                // case leaves the document unchanged.
                if (_lastValue == null || string.Compare(_lastValue, value, true) != 0)
                {
                    _lastValue = value;

                    if (_segment != null)
                    {
                        using (_editor.DisableTrackEditChanges(true))
                        {
                            _editor.Document.Replace(_segment, value);
                        }
                        NotifyPropertyChanged("Name");
                    }
                    else
                    {
                        base.Name = value;
                    }
                }
            }
        }

        public ISegment Segment
        {
            get { return _segment; }
        }

        /// <summary>
        /// Acts only once: after the first call _segment is null and later calls do nothing.
        /// Unsubscribe runs first, while _runtimeValue is still set, since Unsubscribe checks it.
        /// </summary>
        public void Dispose()
        {
            if (_segment != null)
            {
                Unsubscribe();
                using (_editor.DisableTrackEditChanges(true))
                {
                    // Removes the placeholder or value text that the constructor and Update put
                    // into the document.
                    _editor.Document.Replace(_segment, string.Empty);
                }
                _segment = null;
                _editor = null;
                if (_runtimeValue != null)
                {
                    _runtimeValue.RemoveRef();
                    _runtimeValue = null;
                }
            }
        }

        /// <summary>
        /// Brush the colorizer applies to the segment; set by Update according to the value.
        /// </summary>
        public Brush ForegroundBrush { get; private set; }

        /// <summary>
        /// Last text given to the Name setter after single-line conversion; used to skip unchanged
        /// rewrites.
        /// </summary>
        string _lastValue;

        /// <summary>
        /// Returns true in every case; does work only when subscribed and the variable is still
        /// held.
        /// </summary>
        public bool Update(IToolValueConverter converter, ICommunicationsContext context)
        {
            if (_runtimeValue != null && _subscribed)
            {
                ((IUpdatableRuntimeValue)_runtimeValue).UpdateRuntimeValue(context, false, null);
                
                // After refreshing the variable, the text is the localized not-available string
                // when the value is invalid, else the raw value, optionally passed through the
                // converter with the variable's type.
                string value = string.Empty;

                if (!_runtimeValue.IsRuntimeValueValid )
                {
                    value = Localizable.StrNA;
                }
                else
                {
                    value = _runtimeValue.RuntimeValue;

                    if (converter != null)
                    {
                        value = converter.Convert(value, null, Tuple.Create(_runtimeValue.Type, true), null) as string;
                    }
                }

                // A null or blank result, including a converter result that is not a string and so
                // becomes null through as, is replaced by the placeholder drawn with a transparent
                // brush.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = RESERVED_SPACE;
                    ForegroundBrush = Brushes.Transparent;
                }
                else if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase))
                {
                    // TRUE and FALSE are matched ignoring case and get their own colors; any other
                    // text uses the default color.
                    ForegroundBrush = _colorForegroundTrueRuntimeValue.ForegroundBrush();
                }
                else if (string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
                {
                    ForegroundBrush = _colorForegroundFalseRuntimeValue.ForegroundBrush();
                }
                else
                {
                    ForegroundBrush = _colorForegroundRuntimeValue.ForegroundBrush();
                }

                // Left-pads to five characters, then one space is added on each side, giving at
                // least seven: "42" becomes "   42" and then "    42 ". A six-character value
                // gives eight characters, and the seven-space placeholder gives nine spaces.
                while (value.Length < RESERVED_SPACE.Length - 2)
                {
                    value = " " + value;
                }

                value = string.Format(" {0} ", value);

                // The Name setter writes the text into the segment and raises the change notice.
                this.Name = value;
            }

            return true;
        }

        /// <summary>
        /// The flag keeps repeated calls from subscribing the variable more than once.
        /// </summary>
        public void Subscribe(ICommunicationsContext context)
        {
            if (!_subscribed && _runtimeValue != null)
            {
                ((IRuntimeObject)_runtimeValue).Subscribe(context);
                _subscribed = true;
            }
        }

        /// <summary>
        /// Also called by Dispose before the document text is removed.
        /// </summary>
        public void Unsubscribe()
        {
            if (_subscribed && _runtimeValue != null)
            {
                ((IRuntimeObject)_runtimeValue).Unsubscribe();
                _subscribed = false;
            }
        }
    }
}
