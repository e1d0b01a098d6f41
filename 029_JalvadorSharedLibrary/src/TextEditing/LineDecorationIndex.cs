namespace Jalvador.SharedLibrary.TextEditing
{
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Editing;
    using ICSharpCode.AvalonEdit.Rendering;

    /// <summary>
    /// Decorator index collector.
    /// </summary>
    public enum LineDecorationIndex
    {
        /// <summary>
        /// Editor breakpoint.
        /// </summary>
        Breakpoint,

        /// <summary>
        /// Editor breakpoint disabled.
        /// </summary>
        BreakpointDisabled,

        /// <summary>
        /// Editor compile error.
        /// </summary>
        CompileError,

        /// <summary>
        /// Editor runtime error.
        /// </summary>
        RuntimeError,

        /// <summary>
        /// Editor bookmark.
        /// </summary>
        Bookmark,

        /// <summary>
        /// Editor debug step.
        /// </summary>
        DebugStep,

        /// <summary>
        /// Editor find result.
        /// </summary>
        HighlightedCode,

        /// <summary>
        /// Editor current execution line.
        /// </summary>
        CurrentExecutionLine,

        /// <summary>
        /// Editor find buffer.
        /// </summary>
        FindScopeHighlight,

        /// <summary>
        /// Editor modified symbols mark at left.
        /// </summary>
        Modified,

        /// <summary>
        /// Editor compile warning.
        /// </summary>
        CompileWarning,

        /// <summary>
        /// Editor text matches highlight.
        /// </summary>
        TextMatchesHighlight,

        /// <summary>
        /// Editor find-replace scope highlight.
        /// </summary>
        FindReplaceResultHighlight,

        /// <summary>
        /// All kinds of decoration.
        /// </summary>
        All,

        /// <summary>
        /// The IEC plug-in's ST editor names: an enabled breakpoint, the debug step position.
        /// </summary>
        BreakpointEnabled = Breakpoint,
        StepPositionOutdated = DebugStep
    }
}
