/*
 * Gives each line carrying the Modified decoration the modified-line background brush at rank 1;
 * every other line gets no bar.
 */
using ICSharpCode.AvalonEdit;

namespace Jalvador.SharedLibrary.TextEditing
{
  public class DocumentModMargin : DocumentMarginBase
  {
    public DocumentModMargin(TextEditorBase textEditor, LineFeatureContainer lineFeature) : base(textEditor, lineFeature)
    {

    }
    protected override LineBrushInfo GetBrushForLine(LineFeature lineFeature)
    {
      if (lineFeature.HasDecorator(LineDecorationIndex.Modified))
      {
        // A new LineBrushInfo is built on every call for a modified line.
        return new LineBrushInfo(LineModMargin.s_colorModifiedLine.BackgroundBrush(), 1);
      }
      return LineBrushInfo.Empty;
    }
  }
}
