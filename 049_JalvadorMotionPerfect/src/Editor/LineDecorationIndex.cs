/*
 * Enumerates the kinds of line decoration: breakpoints, errors, bookmarks and the debug step.
 */
namespace Jalvador.MotionPerfect.Editor
{
    using ICSharpCode.AvalonEdit.Rendering;
    using System.Windows;

    public enum LineDecorationIndex
    {
        Breakpoint,
        BreakpointDisabled,
        CompileError,
        RuntimeError,
        Bookmark,
        DebugStep,
        /// <summary>
        /// All comes last, so its numeric value, 6, equals the number of kinds before it.
        /// </summary>
        All
    }

}
