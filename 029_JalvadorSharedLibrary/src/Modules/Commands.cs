using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Modules
{
    /// <summary>
    /// Routed UI commands used for ARS scripts from ISdiEditor interfaces surely.
    /// They do not really have commands assigned to them, but acting exclusively from scripts for now
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Write Device TWEAK parameters to startup file in NVRAM
        /// </summary>
        public static RoutedUICommand Cmd_WriteDrivesToStartup = new RoutedUICommand(Localizable.CmdWriteToSTARTUP, "Cmd_WriteDrivesToStartup", typeof(Commands));

        /// <summary>
        /// Routed commands are matched by instance. Replacing one of these non-readonly fields
        /// would detach existing bindings and scripts.
        /// </summary>
        public static RoutedUICommand Cmd_ApplyRecommendedValues = new RoutedUICommand(Localizable.CmdApplyRecommendedValues, "Cmd_ApplyRecommendedValues", typeof(Commands));

        /// <summary>
        /// The display text comes from localized resources; the second argument is the command
        /// name.
        /// </summary>
        public static RoutedUICommand Cmd_RestartDrives = new RoutedUICommand(Localizable.StrRestartDrives, "Cmd_RestartDrives", typeof(Commands));
    }
}
