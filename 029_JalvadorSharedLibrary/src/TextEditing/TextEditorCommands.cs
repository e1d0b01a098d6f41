using System.Windows.Input;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// The text editors' commands under the names their views bind (te:TextEditorCommands.X): the
    /// same command objects as <see cref="Commands"/> holds, so a menu or tool bar that raises
    /// Commands.Cmd_X reaches an editor that binds TextEditorCommands.X.
    /// </summary>
    public static class TextEditorCommands
    {
        public static RoutedCommand ToggleBookmark => Commands.Cmd_ToggleBookmark;
        public static RoutedCommand GotoBookmarkForward => Commands.Cmd_GotoBookmarkForward;
        public static RoutedCommand GotoBookmarkBackward => Commands.Cmd_GotoBookmarkBackward;
        public static RoutedCommand ClearBookmarks => Commands.Cmd_ClearBookmarks;
        public static RoutedCommand SelectionComment => Commands.Cmd_SelectionComment;
        public static RoutedCommand SelectionUnComment => Commands.Cmd_SelectionUnComment;
        public static RoutedCommand PrintDirect => Commands.Cmd_PrintDirect;
        public static RoutedCommand PrintPageSetup => Commands.Cmd_PrintPageSetup;
        public static RoutedCommand SelectNone => Commands.Cmd_SelectNone;
        public static RoutedCommand SwitchToAlternateEditor => Commands.Cmd_SwitchToAlternateEditor;
        public static RoutedCommand CollapseAllSections => Commands.Cmd_CollapseAllSections;
        public static RoutedCommand ExpandAllSections => Commands.Cmd_ExpandAllSections;
    }
}
