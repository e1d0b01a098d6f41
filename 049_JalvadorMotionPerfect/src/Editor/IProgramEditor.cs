/*
 * Declares what callers need from a program editor: the Program being edited, moving to a caret
 * position, and taking focus.
 */
namespace Jalvador.MotionPerfect.Editor
{
    using Jalvador.UI;
    using System.Windows.Threading;
    using ICSharpCode.AvalonEdit.Rendering;
    using MathLib;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.TextEditing;
    using System.Windows;

    public interface IProgramEditor
    {
        Program Program { get; }
        void GotoPosition(CaretPos target, CodeLocation callingLine);
        void SetFocus();
    }
}
