/*
 * Turns code elements and IEC breakpoints into open windows for the singleton navigator.
 * NavigateToElement has three branches: variables are selected in the variables tool window, types
 * are shown in a child dialog with the types tool, and programs open in an editor. For programs,
 * the error location is found once the dispatcher is idle, and SFC child elements first open the
 * child editor. The breakpoint overloads of NavigateTo pass an IECBreakpoint to NavigateToElement
 * and report success when a non-null window object comes back. IsTarget matches an open editor to
 * a breakpoint by program display name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Windows;

using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// IECNavigator
    /// </summary>
    internal class IECNavigator : Singleton<IECNavigator>, INavigator<IBreakpoint>
    {
        /// <summary>
        /// Constructor of IECNavigator.
        /// </summary>
        public IECNavigator()
        {
        }

        /// <summary>
        /// Navigates to code element.
        /// </summary>
        /// <param name="entry">CodeElement</param>
        public object NavigateToElement(CodeElement entry)
        {
            // An element without a project cannot be resolved, so every branch needs a non-null
            // project.
            IECProject project = entry.Project;
            if (project == null) {
                return null;
            }

            if (entry.IsVariable) {
                // If the opened tool window is not an IECVariablesToolControl, nothing is selected
                // and the method returns null.
                IECVariablesToolControl res = project.MainWindow.OpenToolWindow(IECVariablesToolControl.Factory) as IECVariablesToolControl;
                if (res != null) {
                    res.SetContext(project);
                    // Lookup order is the program's group first, then task variables, then retain
                    // variables. Once the group is found, the search stops there, whatever
                    // FindVariable returns.
                    ProjectItemGroup group = project.FindGroup(entry.ProgramName);
                    if (group != null) {
                        res.Select(group.FindVariable(entry.VariableName));
                        return res;
                    }

                    ProjectItemVar var;
                    var = project.TaskVariables.FindVariable(entry.VariableName);
                    if (var != null) {
                        res.Select(var);
                        return res;
                    }

                    // If the variable is found in none of the three places, the tool window stays
                    // open but the method still returns null.
                    var = project.RetainVariables.FindVariable(entry.VariableName);
                    if (var != null) {
                        res.Select(var);
                        return res;
                    }
                }
            } else if (entry.IsType) {
                // Type elements open in a new 300 by 400 window centered on its owner and kept off
                // the taskbar. ProgramName is used as the type name to preselect.
                Window window = new Window();
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Title = Properties.Localizable.TitleTypes;
                window.Width = 300;
                window.Height = 400;
                IECTypesToolWindow tool = new IECTypesToolWindow(entry.Project);
                tool.Select(entry.Project.FindType<ProjectItemType>(entry.ProgramName));
                window.Content = tool;
                window.ShowInTaskbar = false;
                IMainWindow mainWindow = entry.Project.Project.MainWindow;
                mainWindow.ShowChildDialog(window, true);
                return window;
            } else {
                // Any element that is neither a variable nor a type is treated as code in a
                // program. An unknown program name gives null.
                ProjectItemProgram target = project.FindProgram(entry.ProgramName);
                if (target != null) {
                    Hibernated hibernate = new Hibernated();
                    hibernate.OpenItemWindow(target);
                    K5EditorControl window = hibernate.EditorWindow();
                    if (window != null) {
                        if (!entry.IsSFCChild) {
                            // The location is found later, at ApplicationIdle priority, so that
                            // the editor just opened can finish loading. The Control is checked
                            // again inside the callback because it may be gone by then.
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
                                if (window.Control != null) {
                                    window.Control.LocateError(entry.CodeLocation);
                                }
                            }), DispatcherPriority.ApplicationIdle);
                            return hibernate;
                        }
                        // SFC child elements open their own child editor by type and id, and the
                        // location is searched in that child.
                        EditSFC editor = window.Control as EditSFC;
                        if (editor != null) {
                            // Trace of the fallbacks. If the editor is not an EditSFC, the parent
                            // hibernate is returned. If PopupChild returns null, hibernate becomes
                            // null and the method returns null at the end. If the child has no
                            // editor window, the child hibernate is returned without locating.
                            hibernate = editor.PopupChild(entry.SFCChildType, (uint)entry.SFCChildID);
                            if (hibernate != null) {
                                window = hibernate.EditorWindow();
                                if (window != null) {
                                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
                                        if (window.Control != null) {
                                            window.Control.LocateError(entry.CodeLocation);
                                        }
                                    }), DispatcherPriority.ApplicationIdle);
                                    return hibernate;
                                }
                            }
                        }
                    }
                    // Reached when the editor window is null or the SFC child path failed, so no
                    // location is searched.
                    return hibernate;
                }
            }
            return null;
        }

        #region INavigator<IBreakpoint> Members

        /// <summary>
        /// Navigates to specified window.
        /// </summary>
        /// <param name="targetProject">Project</param>
        /// <param name="programName">Name of program</param>
        /// <returns>Window</returns>
        public Hibernated NavigateTo(IECProject targetProject, string programName)
        {
            // The name is tried as a program first, then as a file. If both are missing, the
            // overload below returns null.
            IECItem item = targetProject.FindProgram(programName);
            if (item == null) {
                item = targetProject.FindFile(programName);
            }

            return NavigateTo(item);
        }

        /// <summary>
        /// Navigates to specified window.
        /// </summary>
        /// <param name="target">IECItem</param>
        /// <returns>Window</returns>
        public Hibernated NavigateTo(IECItem target)
        {
            // Opening goes through a new Hibernated each time. A null target opens nothing.
            if (target != null) {
                Hibernated hibernate = new Hibernated();
                hibernate.OpenItemWindow(target);
                return hibernate;
            }

            return null;
        }

        /// <summary>
        /// Check whether the breakpoint target is the specified container.
        /// </summary>
        /// <param name="container">target object.</param>
        /// <param name="target">IBreakpoint</param>
        /// <returns>True: target the target. False: doesn't target the target.</returns>
        public bool IsTarget(object container, IBreakpoint target)
        {
            // Returns true only when the container hosts a K5EditorControl whose current context
            // is a program. That program's display name must also equal the breakpoint's BkpFile,
            // ignoring case.
            IECBreakpoint bpt = target as IECBreakpoint;
            if (bpt == null) {
                return false;
            }

            IDocumentContainer host = container as IDocumentContainer;
            if (host == null) {
                return false;
            }

            K5EditorControl window = host.Content as K5EditorControl;
            if (window == null) {
                return false;
            }

            // string.Compare with ignoreCase true, so "Main" and "MAIN" match.
            if (window.Control != null && window.Control.Context is ProjectItemProgram && string.Compare(window.Control.Context.DisplayName, bpt.BkpFile, true) == 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Navigation to target breakpoint.
        /// </summary>
        /// <param name="target">Breakpoint.</param>
        /// <returns>Success or fail.</returns>
        public bool NavigateTo(IBreakpoint target)
        {
            IECBreakpoint bpt = target as IECBreakpoint;
            if (bpt == null) {
                return false;
            }

            // An IECBreakpoint can be passed as a CodeElement, so it reuses the element
            // navigation. Any non-null window, hibernate or tool object counts as success.
            object window = NavigateToElement(bpt);
            return window != null;
        }

        /// <summary>
        /// Navigation to target breakpoint.
        /// </summary>
        /// <param name="target">Breakpoint.</param>
        /// <param name="parameter">Not useful now.</param>
        /// <returns>Is successful or not.</returns>
        public bool NavigateTo(IBreakpoint target, object parameter)
        {
            // The parameter is ignored, so this behaves exactly like the one-argument overload.
            return NavigateTo(target);
        }
        #endregion
    }
}
