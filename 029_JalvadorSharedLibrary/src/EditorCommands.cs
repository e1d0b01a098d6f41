using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Commands of the guided (non-text) editors under the names their views bind.
    /// </summary>
    public static class EditorCommands
    {
        /// <summary>
        /// Opens the item in its text editor in place of the guided one: the editors' switch to
        /// the alternate editor (<see cref="Commands.Cmd_SwitchToAlternateEditor"/>).
        /// </summary>
        public static RoutedCommand SwitchToText => Commands.Cmd_SwitchToAlternateEditor;
    }
}
