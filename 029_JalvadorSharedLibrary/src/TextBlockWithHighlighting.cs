/*
 * A templated control that shows Text and highlights every match of SearchFilter's regex within
 * it. Changing Text or SearchFilter, or applying the template, rebuilds the inner PART_TextBlock.
 * Without a successful match the part gets plain Text; with one it gets alternating plain and
 * highlighted Runs. Nothing is rendered until the template supplies that part.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The control template must contain a TextBlock named PART_TextBlock for any text to appear.
    /// </summary>
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class TextBlockWithHighlighting : Control
    {
        static readonly Type _myType = typeof(TextBlockWithHighlighting);

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), _myType);

        public static readonly DependencyProperty SearchFilterProperty =
            DependencyProperty.Register("SearchFilter", typeof(IFindReplaceTextParams), _myType);

        /// <summary>
        /// The highlight background defaults to yellow; the highlight foreground has no default and
        /// falls back to the inner TextBlock's foreground.
        /// </summary>
        public static readonly DependencyProperty HighlightedBackgroundProperty =
            DependencyProperty.Register("HighlightedBackground", typeof(Brush), _myType, new FrameworkPropertyMetadata(Brushes.Yellow));

        public static readonly DependencyProperty HighlightedForegroundProperty =
            DependencyProperty.Register("HighlightedForeground", typeof(Brush), _myType);

        static TextBlockWithHighlighting()
        {
            // Makes the control pick up a default style keyed by its own type, which is where the
            // template comes from.
            DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IFindReplaceTextParams SearchFilter
        {
            get { return (IFindReplaceTextParams)GetValue(SearchFilterProperty); }
            set { SetValue(SearchFilterProperty, value); }
        }

        public Brush HighlightedBackground
        {
            get { return (Brush)GetValue(HighlightedBackgroundProperty); }
            set { SetValue(HighlightedBackgroundProperty, value); }
        }

        public Brush HighlightedForeground
        {
            get { return (Brush)GetValue(HighlightedForegroundProperty); }
            set { SetValue(HighlightedForegroundProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only these two properties trigger a rebuild, so changing the highlight brushes
            // affects only Runs built afterwards.
            if ((e.Property == TextProperty) || (e.Property == SearchFilterProperty))
            {
                UpdateHighlighting();
            }
        }

        TextBlock _textBlock;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName returns null when the part is absent, and then UpdateHighlighting returns
            // without doing anything.
            _textBlock = (TextBlock)Template.FindName("PART_TextBlock", this);
            UpdateHighlighting();
        }

        private void UpdateHighlighting()
        {
            if (_textBlock == null)
            {
                return;
            }

            var textToHighlight = this.Text;
            var filter = this.SearchFilter;

            // A regex is built only when a filter, a non-empty text and a non-empty search string
            // are all present; otherwise match stays null.
            var match = filter != null && !string.IsNullOrEmpty(textToHighlight) && !string.IsNullOrEmpty(filter.SearchString)
                ? filter.ToRegex(true).Match(textToHighlight)
                : null;

            // Old Runs are removed first, so each rebuild starts from an empty TextBlock.
            _textBlock.Inlines.Clear();

            if ((match == null) || !match.Success)
            {
                // Plain mode: the text is shown as it is, with no Runs.
                _textBlock.Text = this.Text; //using normal Text property
            }
            else
            {
                // Text is cleared before Runs are added, so the two ways of filling the TextBlock
                // are not mixed.
                _textBlock.Text = null; //using inlines

                int currCharInd = 0;

                // Example: text "abcabc" with matches "b" at 1 and 4 gives Runs "a", highlighted
                // "b", "ca", highlighted "b", and then the tail "c".
                do
                {
                    var charIndex = match.Index;
                    var charLength = match.Length;

                    if (charIndex > currCharInd)
                    {
                        _textBlock.Inlines.Add(new Run(textToHighlight.Substring(currCharInd, charIndex - currCharInd)));
                    }

                    // Each highlight brush falls back to the inner TextBlock's own brush when it
                    // is null.
                    _textBlock.Inlines.Add(new Run(textToHighlight.Substring(charIndex, charLength)) {
                        Background = (this.HighlightedBackground != null) ? this.HighlightedBackground : _textBlock.Background,
                        Foreground = (this.HighlightedForeground != null) ? this.HighlightedForeground : _textBlock.Foreground
                    });

                    currCharInd = charIndex + charLength;

                    match = match.NextMatch();
                }
                while (match.Success);

                // Appends whatever text follows the last match.
                if (currCharInd < textToHighlight.Length)
                {
                    _textBlock.Inlines.Add(new Run(textToHighlight.Substring(currCharInd)));
                }
            }
        }
    }
}
