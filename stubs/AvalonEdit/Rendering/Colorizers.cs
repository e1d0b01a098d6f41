// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Rendering): colorizers that work line by line. They would be run
// while lines are laid out; the stand-in lays nothing out, so ColorizeLine is only reached through Transform.
using System;
using System.Collections.Generic;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public abstract class DocumentColorizingTransformer : IVisualLineTransformer
    {
        ITextRunConstructionContext context;
        IList<VisualLineElement> elements;
        DocumentLine currentLine;

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (elements == null)
                throw new ArgumentNullException("elements");
            this.context = context;
            this.elements = elements;
            currentLine = context.VisualLine.FirstDocumentLine;
            try
            {
                ColorizeLine(currentLine);
            }
            finally
            {
                this.context = null;
                this.elements = null;
                currentLine = null;
            }
        }

        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>Applies the action to the elements between the two document offsets of the current line.</summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (currentLine == null)
                return;
            if (startOffset < currentLine.Offset || startOffset > currentLine.EndOffset)
                throw new ArgumentOutOfRangeException("startOffset", startOffset, "Value must be within the current line.");
            if (endOffset < currentLine.Offset || endOffset > currentLine.EndOffset)
                throw new ArgumentOutOfRangeException("endOffset", endOffset, "Value must be within the current line.");
            VisualLine vl = context.VisualLine;
            int start = vl.GetVisualColumn(startOffset - currentLine.Offset);
            int end = vl.GetVisualColumn(endOffset - currentLine.Offset);
            foreach (VisualLineElement element in elements)
            {
                if (element.VisualColumn < end && element.VisualColumn + element.VisualLength > start)
                    action(element);
            }
        }
    }
}
