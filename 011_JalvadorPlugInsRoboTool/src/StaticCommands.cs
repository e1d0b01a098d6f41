/*
 * Declares routed commands for the robot tool and wires up the one that opens the robot
 * definitions program. The static constructor binds that command at class level to Window, so its
 * handlers run for any window that raises it. Execute looks for a project item named
 * ROBOT_DEFINITIONS. If the item is missing, Execute asks before creating it from the registered
 * descriptor, then opens its default editor. When the opened editor has no robots, it enables
 * editing and starts adding one. CanExecute allows the command only from a main window whose
 * controller is synchronized.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
  public static class StaticCommands
  {
    public static RoutedUICommand Cmd_OpenRobotDefinitions = new RoutedUICommand(Properties.Localizable.StrRobotDefinitionsFile, @"Cmd_OpenRobotDefinitions", typeof(StaticCommands));

    public static readonly RoutedCommand Cmd_Apply = new RoutedCommand(@"Cmd_Apply", typeof(Window));
    public static readonly RoutedCommand Cmd_CalibrationHomeposFromEncoders = new RoutedCommand(@"Cmd_CalibrationHomeposFromEncoders", typeof(Window));

    static StaticCommands()
    {
      // Because the binding is on the Window class, sender in both handlers is the window that
      // received the command.
      CommandManager.RegisterClassCommandBinding(
        typeof(Window),
        new CommandBinding(
          Cmd_OpenRobotDefinitions, Cmd_OpenRobotDefinitions_Execute, Cmd_OpenRobotDefinitions_CanExecute));
    }

    //-------------------------------------------------------------------------
    public static void Cmd_OpenRobotDefinitions_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // CanExecute has already required sender to be an IMainWindow, so the cast is expected to
      // succeed here.
      var mainWindow = sender as IMainWindow;

      const string programName = "ROBOT_DEFINITIONS";

      IProject project = mainWindow.Project;
      // Matches the exact, case-sensitive name, and the first match wins.
      var programItem = project.Items.FirstOrDefault(x => x.ItemName == programName);
      if(null == programItem)
      {
        // Asks before creating the program; only a Yes answer continues.
        if(TaskDialogResult.Yes != MPMessageBox.Show(MPMessageBox.Outlook.Question,
          MPSingletons.MainWindow.Window,
          Localizable.StrCreateROBOT_DEFINITIONS,
          Localizable.StrTheRobotSet_upProgramROBOT_DEFINITIONSIsNotPresentInTheProject,
          TaskDialogButton.YesNo, TaskDialogResult.Yes))
          return;

        // If no registered descriptor has the definitions type, the command ends without creating
        // anything.
        var desc = RegistryProjectItemDescriptors.Descriptors.FirstOrDefault(x => x is ROBOT_DEFINITIONS_ProjectItemDescriptor);
        if(null == desc)
          return;

        programItem = project.CreateAndAddItem(
          programName,
          desc,
          desc.DefaultStorage);
      }

      if(null != programItem)
      {
        var wnd = MPSingletons.MainWindow.OpenDefaultEditor(programItem, true);

        if(null != wnd)
        {
          var editor = wnd as ROBOT_DEFINITIONS_GuidedEditorControl;

          // For a definitions program with no robots yet, editing is unlocked and adding a robot
          // starts, so a new file opens ready for its first entry. Each step is checked with
          // CanExecute first, so adding is skipped if editing cannot be enabled.
          if(null != editor && editor.Model.Robots.Count() == 0)
          {
            if(ROBOT_DEFINITIONS_GuidedEditorControl.Cmd_EnableEditing.CanExecute(null, editor))
            {
              ROBOT_DEFINITIONS_GuidedEditorControl.Cmd_EnableEditing.Execute(null, editor);

              if(ROBOT_DEFINITIONS_GuidedEditorControl.Cmd_Add.CanExecute(null, editor))
                ROBOT_DEFINITIONS_GuidedEditorControl.Cmd_Add.Execute(null, editor);
            }

          }
        }

      }
    }
    public static void Cmd_OpenRobotDefinitions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      var mainWindow = sender as IMainWindow;
      e.CanExecute = null != mainWindow && null != mainWindow.Controller && mainWindow.Controller.IsSynchronized;
      // Stops routing here, so outer elements cannot override this answer.
      e.ContinueRouting = false;
    }
  }
}
