using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A TextBlock whose text may carry inline styling: &lt;b&gt;bold&lt;/b&gt;, &lt;i&gt;italic&lt;/i&gt;,
    /// &lt;u&gt;underlined&lt;/u&gt; and &lt;br/&gt; line breaks; any other text is shown as it is.
    /// </summary>
    public class TextBlockWithInlineStyling : TextBlock
    {
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.Register(
            "FormattedText", typeof(string), typeof(TextBlockWithInlineStyling), new PropertyMetadata(null, OnFormattedTextChanged));

        public string FormattedText
        {
            get { return (string)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }

        static readonly Regex _tags = new Regex(@"<(/?)(b|i|u|br\s*/?)>", RegexOptions.IgnoreCase);

        static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlockWithInlineStyling)d;
            textBlock.Inlines.Clear();
            var text = e.NewValue as string;
            if (string.IsNullOrEmpty(text))
                return;

            bool bold = false, italic = false, underline = false;
            int pos = 0;
            foreach (Match m in _tags.Matches(text))
            {
                textBlock.AddRun(text.Substring(pos, m.Index - pos), bold, italic, underline);
                pos = m.Index + m.Length;
                bool open = m.Groups[1].Value.Length == 0;
                switch (m.Groups[2].Value.ToLowerInvariant()[0])
                {
                    case 'b':
                        if (m.Groups[2].Value.Length > 1) textBlock.Inlines.Add(new LineBreak());
                        else bold = open;
                        break;
                    case 'i': italic = open; break;
                    case 'u': underline = open; break;
                }
            }
            textBlock.AddRun(text.Substring(pos), bold, italic, underline);
        }

        void AddRun(string text, bool bold, bool italic, bool underline)
        {
            if (text.Length == 0)
                return;
            var run = new Run(text);
            if (bold) run.FontWeight = FontWeights.Bold;
            if (italic) run.FontStyle = FontStyles.Italic;
            if (underline) run.TextDecorations = System.Windows.TextDecorations.Underline;
            Inlines.Add(run);
        }
    }
}
