using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// A background renderer for decorating scopes
    /// </summary>
    internal class ScopeBackgroundDecorator : IBackgroundRenderer
    {
        public static HighlightingColor s_colorFindScopeHighlight;

        public HighlightingColor _colorFindScopeHighlight;

        /// <summary>
        /// The shared color comes from the editor scheme; a fallback semi-transparent fill is used
        /// when the scheme entry or its background is missing.
        /// </summary>
        static ScopeBackgroundDecorator()
        {
            var highlightColor = EditorColorScheme.Instance.GetColor("Common", "FindScopeHighlight");
            if (highlightColor != null && highlightColor.Background != null)
            {
                s_colorFindScopeHighlight = highlightColor;
            }
            else
            {
                s_colorFindScopeHighlight = new HighlightingColor() { Background = new SolidColorHighlightingBrush(Color.FromArgb(76, 160, 227, 222)) };
            }
        }

        /// <summary>
        /// The scopes to highlight
        /// </summary>
        private readonly IDictionary<string, IEnumerable<IScopeSegment>> _scopes = new Dictionary<string, IEnumerable<IScopeSegment>>();

        /// <summary>
        /// Initializes a new instance of the ScopeBackgroundDecorator class.
        /// </summary>
        public ScopeBackgroundDecorator()
        {
            _colorFindScopeHighlight = s_colorFindScopeHighlight;
        }

        /// <summary>
        /// Gets or sets the brush for highlighting scopes
        /// </summary>
        public HighlightingColor BrushFindScopeHighlight
        {
            get => _colorFindScopeHighlight;
            // Assigning null restores the shared scheme color, so the brush is never null when
            // Draw uses it.
            set
            {
                if (value == null)
                {
                    _colorFindScopeHighlight = s_colorFindScopeHighlight;
                }
                else
                {
                    _colorFindScopeHighlight = value;
                }
            }
        }

        /// <summary>
        /// Adds a scope to highlight
        /// </summary>
        /// <param name="key">The key for the scope (any unique string)</param>
        /// <param name="segments">The segments in the scope</param>
        internal void AddScope(string key, IEnumerable<IScopeSegment> segments)
        {
            // add or replace the scope
            _scopes[key] = segments;
        }

        /// <summary>
        /// Removes a scope
        /// </summary>
        /// <param name="key">The key of the scope to remove</param>
        internal void RemoveScope(string key)
        {
            _scopes.Remove(key);
        }

        /// <summary>
        /// Clears all scopes
        /// </summary>
        internal void RemoveAllScopes()
        {
            _scopes.Clear();
        }

        /// <summary>
        /// Gets if any scopes are defined
        /// </summary>
        internal bool HasScopes => _scopes.Any();

        /// <summary>
        /// Gets the layer on which highlighting is rendered.
        /// </summary>
        public KnownLayer Layer => KnownLayer.Background;

        /// <summary>
        /// Causes the background renderer to draw.
        /// </summary>
        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            foreach (var scope in _scopes)
            {
                // Invalid segments are dropped first, so a scope with no valid segment draws
                // nothing rather than an empty geometry.
                var segments = scope.Value.Where(
                    (item) => item.IsValid).ToList();

                if (!segments.Any())
                {
                    continue;
                }

                // Each scope gets its own builder, so scopes are drawn separately and overlapping
                // scopes stack their translucent fills.
                var backgroundGeometryBuilder = new BackgroundGeometryBuilder() { AlignToWholePixels = true, BorderThickness = 1, ExtendToFullWidthAtLineEnd = false, CornerRadius = 0 };

                foreach (var highlightedSegment in segments)
                {
                    if (highlightedSegment.IsValid)
                    {
                        // Going to assume scopes will not cross line boundaries, and AddSegment will handle it correctly.
                        backgroundGeometryBuilder.AddSegment(textView, highlightedSegment);
                    }
                }

                var geometry = backgroundGeometryBuilder.CreateGeometry();
                if (geometry != null)
                {
                    // The fill and a one-pixel outline use the same brush.
                    drawingContext.DrawGeometry(_colorFindScopeHighlight.BackgroundBrush(), new Pen(_colorFindScopeHighlight.BackgroundBrush(), 1), geometry);
                }
            }
        }
    }
}
