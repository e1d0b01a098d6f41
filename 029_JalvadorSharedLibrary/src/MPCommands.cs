using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Routed commands the editors share; each editor binds the ones it supports.
    /// </summary>
    public static class MPCommands
    {
        /// <summary>
        /// A guided editor hands its item over to the text editor.
        /// </summary>
        public static readonly RoutedUICommand SwitchToText = new RoutedUICommand(Properties.Localizable.StrSwitchToTextMode, "SwitchToText", typeof(MPCommands));

        /// <summary>
        /// Opens the tool box of the active editor.
        /// </summary>
        public static readonly RoutedUICommand OpenToolBox = new RoutedUICommand(Properties.Localizable.StrToolBox, "OpenToolBox", typeof(MPCommands));
    }
}
