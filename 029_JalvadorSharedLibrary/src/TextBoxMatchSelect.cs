/*
 * Attached Match property for a TextBox. Whenever it changes, the box receives focus and the range
 * given by the segment's position and length is selected.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Jalvador.SharedLibrary
{
    public static class TextBoxMatchSelect
    { 
        private static readonly System.Type _myType = typeof(TextBoxMatchSelect);

        public static readonly DependencyProperty MatchProperty = DependencyProperty.RegisterAttached(
                "Match",
                typeof(TextSegment),
                _myType,
                new FrameworkPropertyMetadata(OnMatchChanged));

        public static TextSegment GetMatch(DependencyObject d)
        {
            return (TextSegment)d.GetValue(MatchProperty);
        }

        public static void SetMatch(DependencyObject d, TextSegment val)
        {
            d.SetValue(MatchProperty, val);
        }

        private static void OnMatchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateSelection(d as TextBox);
        }

        private static void UpdateSelection(TextBox tb)
        {
            // A null match, or a target that is not a TextBox, changes nothing, and any earlier
            // selection stays as it was.
            if (tb == null)
            {
                return;
            }

            var match = GetMatch(tb);
            if (match != null)
            {
                tb.Focus();
                tb.Select(match.SegmentPos, match.SegmentLength);
            }
        }
    }
}
