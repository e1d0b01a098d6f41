using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The ST editor's overview margin of the build: lines with a compile error in the compile
    /// error colour (rank 3), with a warning in the warning colour (rank 2), with a runtime error
    /// in its colour (rank 4); the line base colours come from the editor's line background
    /// decorator, as the lines themselves are painted.
    /// </summary>
    public class DocumentCompileMargin : DocumentMarginBase
    {
        public DocumentCompileMargin(TextEditorBase textEditor, LineFeatureContainer lineFeature)
            : base(textEditor, lineFeature)
        {
        }

        protected override LineBrushInfo GetBrushForLine(LineFeature lineFeature)
        {
            if (lineFeature.HasDecorator(LineDecorationIndex.RuntimeError) && LineBackgroundDecorator.s_colorLineRuntimeError != null)
                return new LineBrushInfo(LineBackgroundDecorator.s_colorLineRuntimeError.BackgroundBrush(), 4);
            if (lineFeature.HasDecorator(LineDecorationIndex.CompileError) && LineBackgroundDecorator.s_colorLineCompileError != null)
                return new LineBrushInfo(LineBackgroundDecorator.s_colorLineCompileError.BackgroundBrush(), 3);
            if (lineFeature.HasDecorator(LineDecorationIndex.CompileWarning) && LineBackgroundDecorator.s_colorLineCompileWarning != null)
                return new LineBrushInfo(LineBackgroundDecorator.s_colorLineCompileWarning.BackgroundBrush(), 2);
            return LineBrushInfo.Empty;
        }
    }
}
