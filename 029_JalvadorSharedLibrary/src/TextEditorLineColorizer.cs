/*
 * Paints live runtime values in the editor. As each document line is rendered, it finds the
 * editor's runtime-value markers on that line and applies each marker's current ForegroundBrush to
 * the marker's text span. The brush is read when the line is drawn, so a brush set by Update
 * appears at the next redraw.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
    public class TextEditorLineColorizer : DocumentColorizingTransformer
    {
        TextEditorBase _editor;

        public TextEditorLineColorizer(TextEditorBase editor)
        {
            _editor = editor;
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            if (!line.IsDeleted)
            {
                foreach (TextMarker markerType in _editor.TextMarkers)
                {
                    if (markerType.Type == TextMarker.TextMarkerType.RuntimeValue)
                    {
                        RuntimeValueDisplay rtv = markerType as RuntimeValueDisplay;
                        // Markers that were disposed (negative offset), or whose span would run
                        // past the end of the line's text, are skipped, so ChangeLinePart only
                        // gets spans inside this line.
                        if (rtv != null && line.LineNumber == rtv.Line && rtv.Offset >= 0 && rtv.Offset + rtv.Length <= line.Length + line.Offset)
                        {
                            ChangeLinePart(rtv.Offset, rtv.Offset + rtv.Length, (element) => ApplyChanges(element, rtv));
                        }
                    }
                }
            }
        }

        void ApplyChanges(VisualLineElement element, RuntimeValueDisplay rtv)
        {
            element.TextRunProperties.SetForegroundBrush(rtv.ForegroundBrush);
        }
    }
}
