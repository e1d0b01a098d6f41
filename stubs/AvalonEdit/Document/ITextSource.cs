// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): a read-only piece of text, as a change event
// hands out its inserted and removed text.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ITextSource
    {
        string Text { get; }
        int TextLength { get; }
    }

    /// <summary>A text source over a fixed string.</summary>
    public sealed class StringTextSource : ITextSource
    {
        public static readonly StringTextSource Empty = new StringTextSource(string.Empty);

        readonly string text;

        public StringTextSource(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            this.text = text;
        }

        public string Text { get { return text; } }
        public int TextLength { get { return text.Length; } }

        public override string ToString()
        {
            return text;
        }
    }
}
