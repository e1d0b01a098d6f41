/*
 * Defines application-wide routed commands and, in the static constructor, binds most of them at
 * class level to every Window (and help also to every Popup), so any window handles them without
 * its own bindings. These bindings exist only once the static constructor has run, which happens
 * the first time any member of this class is accessed. Handlers read the main window and its
 * controller from MPSingletons. They find the item group a command targets from the DataContext of
 * the element that raised it. Availability is gated on controller synchronization, feature
 * availability and item capabilities. Execute handlers confirm or ask for a name before changing
 * the project or controller, and report failures through message boxes, the error report or the
 * logger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MathLib;
using Pelrorix.Windows.Controls;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
    public static class StaticCommands
    {
        /// <summary>
        /// F1 help for popups; it shares its Execute and CanExecute handlers with Cmd_ShowHelp, so
        /// help inside a popup is resolved by the same search order.
        /// </summary>
        public static RoutedUICommand Cmd_ShowPopUpHelp = new RoutedUICommand(Properties.Localizable.StrHelp,
            "Cmd_ShowPopUpHelp",
            typeof(Commands),
            new InputGestureCollection() { new KeyGesture(Key.F1) });

        public static RoutedUICommand Cmd_ShowHelp = new RoutedUICommand(Properties.Localizable.StrHelp,
            "Cmd_ShowHelp",
            typeof(Commands),
            new InputGestureCollection() { new KeyGesture(Key.F1) });

        /// <summary>
        /// Compiles every runnable item that is not yet compiled, or only those of the group under
        /// the invoking element; bound to Ctrl+F7.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramsCompileAll = new RoutedUICommand(Properties.Localizable.CmdCompile_all,
            "Cmd_ProgramsCompileAll",
            typeof(StaticCommands),
            new InputGestureCollection() { new KeyGesture(Key.F7, ModifierKeys.Control) });

        /// <summary>
        /// Unlike the commands above, these are constructed with no text, name or input gesture.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramsStopAll = new RoutedUICommand();
        public static RoutedUICommand Cmd_ProgramsDeleteAll = new RoutedUICommand();

        public static RoutedUICommand Cmd_ProgramLoad = new RoutedUICommand();

        public static RoutedUICommand Cmd_CreatePackageFromProgram = new RoutedUICommand();

        public static RoutedUICommand Cmd_ProgramNew = new RoutedUICommand();

        public static RoutedUICommand Cmd_DefaultGroupAction = new RoutedUICommand();

        public static RoutedUICommand Cmd_CreateFolder = new RoutedUICommand(Properties.Localizable.CmdNewFolder___, "Cmd_CreateFolder", typeof(StaticCommands));

        public static RoutedUICommand Cmd_OpenToolbox = new RoutedUICommand(Properties.Localizable.CmdOpenToolbox, "Cmd_OpenToolbox", typeof(Commands));

        public static readonly RoutedUICommand Cmd_RenameGroup = new RoutedUICommand();

        public static RoutedUICommand Cmd_ProgramsDeleteGroup = new RoutedUICommand();

        /// <summary>
        /// Class-level bindings apply to every instance of the given type and its subclasses, so
        /// one registration per command serves all windows of the application.
        /// </summary>
        static StaticCommands()
        {
            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_ProgramsCompileAll, Cmd_ProgramsCompileAll_Execute, Cmd_ProgramsCompileAll_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_ShowHelp, Cmd_ShowHelp_Execute, Cmd_ShowHelp_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(Popup),
                new CommandBinding(Cmd_ShowPopUpHelp, Cmd_ShowHelp_Execute, Cmd_ShowHelp_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_ProgramsDeleteAll, Cmd_ProgramsDeleteAll_Execute, Cmd_ProgramsDeleteAll_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_ProgramsStopAll, Cmd_ProgramsStopAll_Execute, Cmd_ProgramsStopAll_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_ProgramNew, Cmd_ProgramNew_Execute, Cmd_ProgramNew_CanExecute));

            // This binding has no CanExecute handler; WPF then reports the command as executable
            // wherever the binding is reached.
            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_DefaultGroupAction, Cmd_DefaultGroupAction_Execute));

            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_CreateFolder, Cmd_CreateFolder_Execute, Cmd_CreateFolder_CanExecute));

            CommandManager.RegisterClassCommandBinding(
                typeof(Window),
                new CommandBinding(Cmd_OpenToolbox, Cmd_OpenToolbox_Execute, Cmd_OpenToolbox_CanExecute));
        }

        /// <summary>
        /// Gives true only when a main window exists, it has a controller, and that controller
        /// reports IsSynchronized; any null along the way gives false. Several CanExecute handlers
        /// use this as their final gate.
        /// </summary>
        public static void Cmd_CanExecute_IfInSyncMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MPSingletons.MainWindow?.Controller is { IsSynchronized: true };
        }

        /// <summary>
        /// Picks the help keyword in a fixed order: a non-empty string parameter, the content of a
        /// TaskDialog, a sender implementing IHelp, the main window's active content, and finally a
        /// fixed fallback keyword.
        /// </summary>
        public static void Cmd_ShowHelp_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is string sParam && !string.IsNullOrEmpty(sParam))
            {
                HelpRegistry.Instance.LaunchHelp(e.Parameter as string);
                return;
            }

            // if sender is TaskDialogWindow we need to unwrap it to get the TaskDialog/HelpKeyword
            if (sender is TaskDialogWindow td_window and { Content: TaskDialog { Content: { } o } } && o is IHelp ih)
            {
                HelpRegistry.Instance.LaunchHelp(ih.HelpKeyword);
                e.Handled = true;
                return;
            }

            if (sender is IHelp)
            {
                HelpRegistry.Instance.LaunchHelp((sender as IHelp)!.HelpKeyword);
                e.Handled = true;
                return;
            }

            IMainWindow? iMainWindow = null;

            // A dialog owned by the main window resolves to that owner, so F1 in a child dialog
            // without its own keyword shows help for the main window's active content.
            if (sender is Window { Owner: IMainWindow iMW })
                iMainWindow = iMW;
            else if (sender is IMainWindow mainW)
                iMainWindow = mainW;

            // Entered only when the active content itself implements IHelp. The keyword is taken
            // first from a document container's content, then from a UserControl's inner IHelp
            // content, and otherwise from the active content itself.
            if (iMainWindow?.ActiveContent is IHelp activeHelp)
            {
                IDocumentContainer? dc = iMainWindow.ActiveContent as IDocumentContainer;
                if (dc?.Content is not null)
                {
                    HelpRegistry.Instance.LaunchHelp(dc.Content.HelpKeyword);
                }
                else
                {
                    UserControl? uc = iMainWindow.ActiveContent as UserControl;
                    if (uc?.Content is IHelp helpControl)
                    {
                        HelpRegistry.Instance.LaunchHelp(helpControl.HelpKeyword);
                    }
                    else
                    {
                        HelpRegistry.Instance.LaunchHelp(activeHelp.HelpKeyword);
                    }
                }
                e.Handled = true;
                return;
            }

            // Reached only when no parameter, dialog, sender or active content supplied a keyword.
            HelpRegistry.Instance.LaunchHelp("MotionPerfect");
            e.Handled = true;
        }

        public static void Cmd_ShowHelp_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.ContinueRouting = false;  // sometimes the help keyword pointed by focused element is what we want
        }

        #region Compile all programs

        /// <summary>
        /// The left operand is false when the main window or controller is null, so the right
        /// operand, and its mw!, are evaluated only when mw is non-null. The command also needs at
        /// least one item of executable type in the project.
        /// </summary>
        private static void Cmd_ProgramsCompileAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            IController? controller = mw?.Controller ?? null;

            e.CanExecute =
                controller?.ConnectionState == ConnectionState.ConnSync &&
                mw!.Project.Items.Count(pr => pr.Type.IsExecutableType()) > 0;
        }

        /// <summary>
        /// Passing OriginalSource lets a group node limit compilation to its group. Cancellation
        /// exceptions are dropped silently; any other exception, including the failure summary from
        /// CompileAllPrograms, is shown as a warning.
        /// </summary>
        private static void Cmd_ProgramsCompileAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;

            try
            {
                CompileAllPrograms(e.OriginalSource, mw!.Project);
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw!, Properties.Localizable.TitleCompilationFailed, ex.Message, true);
            }
        }

        /// <summary>
        /// A null group from obj means the whole project is compiled. Only runnable items with
        /// IsCompiled false are tried; already compiled ones are skipped and not counted. A false
        /// result from Compile and a thrown exception both count as a failure. For example, 2
        /// failures among 5 tried produce one ApplicationException formatted with 2 and 5.
        /// </summary>
        public static void CompileAllPrograms(object obj, IProject project)
        {
            var group = GetItemGroupFromDataContext(obj);
            int failed = 0;
            int tried = 0;

            CancelableOperation.ExecuteInUIContext((oc) =>
            {
                //go through all the items in the project and compile each
                foreach (var item in project.Items)
                {
                    // Called for every item, including items that the group filter then skips.
                    CancelableOperation.UpdateUI();
                    if (group != null& item.Group != group)
                        continue;

                    if (item is IRunnableItem runnableItem && !runnableItem.IsCompiled)
                    {
                        tried++;
                        try
                        {
                            if (!runnableItem.Compile())
                                failed++;
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are logged and counted rather than rethrown, so one bad
                            // item does not stop compilation of the rest.
                            failed++;
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                        }
                    }
                }
            }, 200);

            // Thrown only after the whole loop has finished, so the caller reports a single
            // summary for all failures.
            if (failed > 0)
                throw new ApplicationException(String.Format(
                    Properties.Localizable.Str_0_OutOf_1_ProgramsFailedToCompile, failed, tried));
        }
        #endregion

        #region StopAllPrograms
        /// <summary>
        /// Enabled only while the controller reports running programs and the
        /// "Controller.StopAllPrograms" functionality is available; ContinueRouting is cleared so
        /// the answer here is final.
        /// </summary>
        private static void Cmd_ProgramsStopAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            IController? controller = mw?.Controller ?? null;

            e.CanExecute = controller?.HasProgramsRunning == true && MPSingletons.App.FunctionalitiesManager.IsAvailable("Controller.StopAllPrograms");
            e.ContinueRouting = false;
        }

        private static void Cmd_ProgramsStopAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            IController? controller = mw?.Controller;

            try
            {
                // Only ApplicationException is caught and logged; any other exception propagates
                // to the caller.
                controller!.HaltRunningPrograms(false);
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        #endregion

        #region DeleteAll

        /// <summary>
        /// Disabled when there is no controller or it has no remote states. For a package group,
        /// the "Project.DeletePackage" functionality must be available. For a modifiable group,
        /// every item in it must allow user deletion. A group that is neither a package nor
        /// modifiable skips both checks. Whatever passes these checks is finally decided by the
        /// synchronization check.
        /// </summary>
        private static void Cmd_ProgramsDeleteAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            IController? controller = mw?.Controller;

            if (controller == null || controller.RemoteStates.Count() == 0)
            {
                e.CanExecute = false;
                return;
            }

            // first check if we are trying to delete items from group and especially package
            IItemGroup? g = GetItemGroupFromDataContext(e.OriginalSource);
            if (g is not null)
            {
                if (g.Type == "Package")
                {
                    if (!MPSingletons.App.FunctionalitiesManager.IsAvailable("Project.DeletePackage"))
                    {
                        e.CanExecute = false;
                        return;
                    }
                }
                else if (g.CanBeModified)
                {   // for user groups we need to check if each item in the group can be deleted
                    // A single member item without the UserCanDelete capability disables deleting
                    // the whole group.
                    foreach (IProjectItem item in mw!.Project.Items)
                        if (item.Group == g && !item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete))
                        {
                            e.CanExecute = false;
                            return;
                        }
                }
            }
            Cmd_CanExecute_IfInSyncMode(sender, e);
        }

        /// <summary>
        /// Title and question are chosen from three cases: a package group, any other group, or no
        /// group (all programs on the controller). The group, or null, is passed to
        /// DeleteAllPrograms only after a Yes answer; the dialog defaults to No.
        /// </summary>
        private static void Cmd_ProgramsDeleteAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            IController? controller = mw?.Controller;

            IItemGroup? g = GetItemGroupFromDataContext(e.OriginalSource);
            bool deletePackage = (g is not null && g.Type == "Package");

            string sTitle = deletePackage ? Properties.Localizable.StrRemovePackageAndContents : g is not null ? Properties.Localizable.StrRemoveGroupAndContents :
                Properties.Localizable.TitleDeleteAllPrograms;
            string sQuestion = deletePackage ? Properties.Localizable.StrAreYouSureYouWantToRemoveThePackageAndAllItemsBelongingToIt_ :
                    g is not null ? Properties.Localizable.StrAreYouSureYouWantToRemoveTheGroupAndAllItemsBelongingToIt_ :
                        Properties.Localizable.StrDoYouReallyWantToDeleteAllTheProgramsOnTheController;

            if (mw != null && MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw, sTitle, sQuestion, TaskDialogButton.YesNo, TaskDialogResult.No, true) == TaskDialogResult.Yes)
                mw.DeleteAllPrograms(g);
        }

        #endregion

        #region new program, new folder


        /// <summary>
        /// Returns null when obj is not a FrameworkElement or its DataContext is not an item group;
        /// callers treat null as "no group", meaning the whole project or controller.
        /// </summary>
        private static IItemGroup? GetItemGroupFromDataContext(object? obj)
        {
            return obj is FrameworkElement fe ? fe.DataContext as IItemGroup : null;
        }

        private static void Cmd_ProgramNew_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Cmd_CanExecute_IfInSyncMode(sender, e);
        }

        /// <summary>
        /// Group purging is deferred for the dialog and the creation step, and it resumes when the
        /// using block is disposed, including on each early return. Items of a project-item type
        /// are added to the project, which is then saved. Other items are created directly on the
        /// controller, and the project is not saved.
        /// </summary>
        private static void Cmd_ProgramNew_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            IController? controller = mw?.Controller;

            bool modifiedProject = false;

            using (mw!.Project.DefferPurgeGroups(true))
            {
                var drs = e.Parameter as IEnumerable<IItemDescriptorBase>;
                var contextItemGroup = GetItemGroupFromDataContext(e.OriginalSource);

                // True when the parameter holds at least one ItemDescriptor of a project-item
                // type; false otherwise, including when there is no descriptor list.
                bool? projectItem = drs?.OfType<ItemDescriptor>().FirstOrDefault(d => d.IsProjectItemType()) is not null;

                // The first argument is true only without a context group and when either no
                // descriptors were passed or one of them is a project-item type. Invoking the
                // command from a group node therefore always gives false.
                SelectItemGroupInfo selectGroup = new SelectItemGroupInfo(contextItemGroup == null && (drs == null || projectItem == true), contextItemGroup);

                ProgramAddControl? ctrl = null;

                if (drs != null)
                    ctrl = new ProgramAddControl(mw.Project, false, true, drs, selectGroup, true, null);
                else
                    ctrl = new ProgramAddControl(mw.Project, false, selectGroup, true, null);

                ctrl.NameDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ctrl.NameDialog.HelpKeyword = "MotionPerfect/New_Program";

                // since this may be the case if item is invoked from command for different object type (laserNet vs controller), we need to update default options
                if (e.Parameter is IItemBase item)
                {
                    // When the descriptor has sub-descriptors, the first one the user can create
                    // is used instead. This can be null when none qualifies.
                    IItemDescriptorBase? id = item.Descriptor;
                    if (id.SubItemDescriptors != null && id.SubItemDescriptors.Any())
                        id = id.SubItemDescriptors.FirstOrDefault(d => d.Capabilities.IsSet(ProjectItemTypeCapabilities.UserCanCreate));
                    ctrl.ItemDescriptor = id!;
                }

                // Any result other than true (cancel or close) leaves the project and the
                // controller untouched.
                if (mw.ShowChildDialog(sender as FrameworkElement, ctrl.NameDialog, true, WindowLocation.BottomLeft) != true)
                    return;

                // if project item is created but item descriptor does not support project item we cannot just remove it
                IProjectItem? newProjectItem = null;

                try
                {
                    // The first element of the selected path decides the route: a project-item
                    // type is created in the project, and anything else is created on the
                    // controller.
                    var selectedDescriptor = ctrl.SelectedPath.First() as IProjectItemDescriptor;

                    if (selectedDescriptor.IsProjectItemType())
                    {   // that was project item and it created a real project item
                        // When the selected descriptor is the dialog's own, a plain project item
                        // is created. Otherwise a sub-item is created through the dialog
                        // descriptor's ISubItemDescriptor, and if it has none, an error is shown
                        // without saving.
                        if (selectedDescriptor == ctrl.ItemDescriptor)
                        {
                            // has to create an item
                            newProjectItem = mw.Project.CreateAndAddItem(ctrl.ItemName, selectedDescriptor, ctrl.ItemStorage, selectGroup);
                            newProjectItem?.OnAddedByUser(sender as FrameworkElement, ItemOrigin.New);
                        }
                        else
                        {
                            ISubItemDescriptor? pelrorix = ctrl.ItemDescriptor as ISubItemDescriptor;
                            if (pelrorix != null)
                            {
                                var newSubItem = pelrorix.CreateSubItem(mw.Project, ctrl.ItemName, ctrl.ItemStorage, ctrl.SelectedPath, selectGroup);
                                newSubItem?.OnAddedByUser(sender as FrameworkElement, ItemOrigin.New);
                            }
                            else
                            {
                                MPMessageBox.Show(MPMessageBox.Outlook.Error, mw, Properties.Localizable.TitleItemTypeSelection, Properties.Localizable.ErrFailedToCreateSubItemOfSelectedType, true);
                                return;
                            }
                        }
                        // Set only on the project-item route, so the project file is saved only
                        // when the project itself was changed.
                        modifiedProject = true;
                    }
                    else
                    {   // check if the name is already used and explain just in case
                        // Reserved names are rejected before anything is created on the
                        // controller.
                        if (RegistryProjectItemDescriptors.IsNameReserved(ctrl.ItemName, selectedDescriptor))
                            throw new ApplicationException(string.Format(Properties.Localizable.StrName_0_ReservedForDifferentTypeOfItem, ctrl.ItemName)); // cannot just fall back to default here

                        // Names are compared case-insensitively, so "Main" matches an existing
                        // "MAIN". No match creates the item and returns. A match of the same type
                        // falls through without creating anything, and a match of another type
                        // throws.
                        var foundRemoteState = mw.Controller.RemoteStates.FirstOrDefault(rs => string.Compare(rs.ItemName, ctrl.ItemName, true) == 0);

                        if (foundRemoteState == null)
                        {
                            mw.Controller.CreateItem(ctrl.ItemName, selectedDescriptor.Type);
                            return;
                        }
                        else if (selectedDescriptor.Type != foundRemoteState.Type)
                            throw new ApplicationException(Properties.Localizable.ErrProgramWithSuchNameExists);
                    }
                }
                catch (Exception ex)
                {
                    // Only an item created in the first branch is removed again; the project is
                    // then resynchronized with the error.
                    if (newProjectItem != null)
                        mw.Project.RemoveItem(newProjectItem, true);
                    mw.ResyncProject(ex);
                }
            }

            // Save failures are only logged, so the new item stays in memory even if writing the
            // project file fails.
            if (modifiedProject)
            {
                try
                {
                    mw.ProjectManager.SaveProject(mw.Project, ProjectComponent.ProjectFile, false, true);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }
        }
        #endregion

        /// <summary>
        /// Does nothing without a group under the invoking element or without a UI factory for its
        /// id and type. When the factory reports that it did not act, Cmd_ProgramNew runs on the
        /// same element with no parameter, so the new-item dialog opens for that group.
        /// </summary>
        private static void Cmd_DefaultGroupAction_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            IItemGroup? ig = GetItemGroupFromDataContext(e.OriginalSource);
            if (ig != null)
            {
                var factory = ItemGroupUIFactoryRegistry.GetFactory(ig.Id, ig.Type);
                if (factory != null)
                {
                    if (!factory.DefaultGroupAction(mw, ig))
                        Cmd_ProgramNew.Execute(null, e.OriginalSource as IInputElement);
                }
            }
        }

        #region NewFolder
        /// <summary>
        /// Without a group, the command is enabled for a synchronized controller or a real project
        /// in the DataContext. With a group, only modifiable groups qualify, and they are then
        /// subject to the synchronization check.
        /// </summary>
        private static void Cmd_CreateFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IItemGroup? ig = GetItemGroupFromDataContext(e.OriginalSource);
            // if parameter is null then we may be created from toolwindow of from popup containing toolwindow

            if (ig == null)
            {
                IProject? project = (e.OriginalSource as FrameworkElement)?.DataContext as IProject;
                IController? controller = (e.OriginalSource as FrameworkElement)?.DataContext as IController;

                e.CanExecute = (controller is { IsSynchronized: true } || project is { IsProject: true });
                return;
            }

            if (ig.CanBeModified)
                Cmd_CanExecute_IfInSyncMode(sender, e);
            else
                e.CanExecute = false;
        }

        private static void Cmd_CreateFolder_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var ig = GetItemGroupFromDataContext(e.OriginalSource);
            IController? controller = (e.OriginalSource as FrameworkElement)?.DataContext as IController;
            IProject? project = (e.OriginalSource as FrameworkElement)?.DataContext as IProject;

            // && binds tighter than ||, so this is a modifiable group, or a synchronized
            // controller, or a real project, which mirrors the CanExecute rules.
            if (ig != null && ig.CanBeModified || (controller is { IsSynchronized: true } || project is { IsProject: true }))
            {
                try
                {   // popup dialog for entering name and get name of the program
                    // Name proposed in the dialog; ShowRenameDlg replaces it through ref with what
                    // the user confirms.
                    string name = "NewFolder";

                    // A project taken from the DataContext wins; otherwise the project is reached
                    // through the controller's main window.
                    var gm = project != null ? project : controller?.MainWindow?.Project; // for modified Pkgs (projects) there is no controller

                    // Rejects a name that fails the name checker or that matches, ignoring case,
                    // the display name of an item in the group or of any groupable in the project.
                    // On rejection it shows the reason as a tooltip and returns false.
                    RenameDlg.CheckNameDelegate cnd = (RenameDlg s, string n) =>
                    {
                        string xMsg = string.Empty;
                        if (!ProjectItemNameChecker.IsNameOK(n, true))
                            xMsg = Properties.Localizable.StrInvalidName;
                        else
                        {
                            if (ig != null && ig.Items is not null)
                                foreach (var i in ig.Items)
                                    if (string.Compare(i.DisplayName, n, true) == 0)
                                    {
                                        xMsg = Properties.Localizable.StrNameAlreadyUsed_;
                                        break;
                                    }
                            if (gm is not null)
                                foreach (var i in gm.Groupables)
                                    if (string.Compare(i.DisplayName, n, true) == 0)
                                    {
                                        xMsg = Properties.Localizable.StrNameAlreadyUsed_;
                                        break;
                                    }
                        }

                        if (!string.IsNullOrEmpty(xMsg))
                        {
                            s.ShowNameProblemTooltip(xMsg);
                            return false;
                        }
                        return true;
                    };

                    // On confirmation, the folder is created under the group through its manager,
                    // or at the project root with a null parent when there is no group.
                    if (RenameDlg.ShowRenameDlg(ref name, sender.GetTreeViewItemHeaderFromContextMenu(), cnd, MPSingletons.MainWindow, Properties.Localizable.StrName))
                    {
                        if (ig is IItemGroup itemGroup)
                            itemGroup.Manager.CreateChild(itemGroup, name);
                        else
                            gm!.CreateChild(null, name);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, from the dialog or from folder creation, goes to the error
                    // report instead of propagating.
                    MPErrorReport.ReportError(sender, Properties.Localizable.StrError, ex);
                }
            }
        }
        #endregion

        #region ToolBox

        private static void Cmd_OpenToolbox_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;   // this should be just like open new file, we will find toolbox window if possible
        }

        /// <summary>
        /// Opens the tool window with a fixed id inside the main window's try/catch wrapper; does
        /// nothing when there is no main window.
        /// </summary>
        private static void Cmd_OpenToolbox_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindow? mw = MPSingletons.MainWindow;
            mw?.RunTryCatchBlock(() => mw.OpenToolWindow("tool_ToolBoxControl", true));
        }
        #endregion
    }
}
