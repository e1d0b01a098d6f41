/*
 * Defines the routed command that opens a tool window and binds it once, at type initialization,
 * to the Window class. Any window that is an IMainWindow can therefore handle it.
 */
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Commands for handling tools.
    /// </summary>
    public static class ToolCommands
    {
        /// <summary>
        /// Opens a tool. <br/>CommandParameter (tool name or ToolFactory): the tool to open.<br/>Target (IMainWindow): 
        /// the main window in which to open the tool.
        /// </summary>
        public static RoutedUICommand Cmd_OpenTool;

        static ToolCommands()
        {
            Cmd_OpenTool = new RoutedUICommand(Localizable.CmdOpenTool, "Cmd_OpenTool", typeof(ToolCommands));
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                new CommandBinding(Cmd_OpenTool, Cmd_OpenTool_Execute, Cmd_OpenTool_CanExecute));
        }
        public static void Cmd_OpenTool_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = sender as IMainWindow;
            mw.RunTryCatchBlock(() => 
            {
                // A non-empty string is tried first as a tool name. If that opens nothing, or the
                // parameter is not a string, a ToolFactory parameter is used instead.
                if (!string.IsNullOrEmpty(e.Parameter as string) && (mw.OpenToolWindow(e.Parameter as string, true) != null))
                    return;
                var toolFactory = e.Parameter as ToolFactory;
                if (toolFactory != null)
                    mw.OpenToolWindow(toolFactory, true);
            });
        }
        public static void Cmd_OpenTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only for a main window with a controller. Beyond that, either the parameter
            // is a ToolFactoryBase whose required state is at most the current connection state,
            // or the controller is in channel mode and the parameter is a non-empty name or an
            // IToolFactory.
            e.CanExecute = sender is IMainWindow mw && mw.Controller != null &&
                (e.Parameter is ToolFactoryBase toolFactory && toolFactory.GetRequiredState(toolFactory.CreateToolName()) <= mw.Controller.ConnectionState ||
                    mw.Controller.IsInChannelMode && 
                    (!string.IsNullOrEmpty(e.Parameter as string) || e.Parameter is IToolFactory));
            // Ends the query here instead of routing it further.
            e.ContinueRouting = false;
        }
    }
}
