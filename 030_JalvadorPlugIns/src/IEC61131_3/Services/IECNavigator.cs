/*
 * Routes navigation requests from code elements, IEC objects and breakpoints to the matching
 * editor or tool window of an IEC project. The constructor subscribes to the main window opening
 * so the instance can install itself as a breakpoint navigator component, and Dispose removes that
 * subscription. NavigateToElement is the hub: it branches on the element's target kind, finds the
 * model object in the project, opens its window through an ItemViewHibernation or a tool window,
 * then places the cursor or selection. The other NavigateTo overloads build code elements and pass
 * them to that hub, while IsTarget checks a breakpoint against an open editor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Views;

using SFCChildType = Jalvador.PlugIns.IEC61131_3.Models.IECObjectPOU_SFC.Level2Item;
namespace Jalvador.PlugIns.IEC61131_3.Services
{
    class IECNavigator : INavigator<IBreakpoint>, IDisposable
    {
        /// <summary>
        /// Component key under which this navigator is installed beneath the breakpoints navigator
        /// slot of the main window.
        /// </summary>
        private const string BreakpointNavigatorIECNavigatorKey = @"MainWindow.Navigator.BreakpointsBreakpointNavigator";

        public IECNavigator()
        {
            ApplicationEventsSink sink = ServiceManager.GetService<ApplicationEventsSink>();
            // The sink keeps this handler, and so this instance, until Dispose detaches it from
            // the same sink service.
            sink.MainWindowOpen += OnMainWindowOpen;
        }

        void OnMainWindowOpen(object sender, EventArgs e)
        {
            IMainWindow mainWindow = sender as IMainWindow;
            // Senders that are not an IMainWindow are ignored, so nothing is installed for them.
            if (mainWindow != null)
                mainWindow.InstallComponent("MainWindow.Navigator.Breakpoints", BreakpointNavigatorIECNavigatorKey, this);
        }

        public void Dispose()
        {
            ApplicationEventsSink sink = ServiceManager.GetService<ApplicationEventsSink>();
            sink.MainWindowOpen -= OnMainWindowOpen;
        }

        /// <summary>
        /// Returns the opened window, tool or hibernation object, or null when nothing was opened.
        /// Branches are tested in order, and the Program branch uses a flag test rather than
        /// equality.
        /// </summary>
        public object NavigateToElement(CodeElement entry)
        {
            IECContainer project = entry.Project;
            // Without a container there is nothing to search, so every target kind yields null.
            if (project == null)
                return null;
            if (entry.ElementTarget == CodeElement.Target.Variable)
            {
                // For variables, ProgramName names both the group and the program that owns it, so
                // both lookups use the same string.
                IECObjectGroup group = project.FindGroup(entry.ProgramName);
                if (group != null)
                {
                    IECObjectPOU program = project.FindProgram(entry.ProgramName);
                    if (program != null)
                    {
                        // An external program is only a reference. The first library item that has
                        // a program with the same display name supplies the definition that is
                        // opened; otherwise the external one is opened as is.
                        if (program.IsExternal)
                        {
                            IECObjectPOU linkedProgram = null;
                            foreach (var item in project.Project.Items)
                            {
                                ContainerLibrary library = item as ContainerLibrary;
                                if (library != null)
                                {
                                    linkedProgram = library.FindProgram(program.DisplayName);
                                    if (linkedProgram != null)
                                    {
                                        program = linkedProgram;
                                        break;
                                    }
                                }
                            }
                        }

                        // Opening the program's window lets its local-variable list search for the
                        // name, and a hit ends navigation there.
                        ItemViewHibernation h = new ItemViewHibernation();
                        h.OpenItemWindow(program);
                        var view = h.ItemViewControl();
                        if (view != null)
                        {
                            if (view.__localVariables.NavigateTo(entry.VariableName))
                                return null;
                        }

                    }
                }
                // If the name is not local, global variables are matched by name, ignoring case
                // under the invariant culture, and the first match wins.
                var globalVariable = project.Project.GlobalData.Variables.FirstOrDefault(v => v.Name.Equals(entry.VariableName, StringComparison.InvariantCultureIgnoreCase));
                if (globalVariable != null)
                {
                    var toolId = "tool_GlobalVariablesEditorControl";
                    var navigator = project.MainWindow.OpenToolWindow(toolId, true) as INavigator<IGlobalItem>;
                    if (navigator != null)
                    {
                        navigator.NavigateTo(globalVariable);
                    }
                    // Returns navigator, which is null when the opened tool is not a navigator of
                    // global items.
                    return navigator;

                }
                // Last resort is the IEC variables tool. Its context is set to this project before
                // any Select call. An empty variable name then selects the whole group; otherwise
                // task variables are searched before retain variables. An unmatched name falls
                // back to the project item, and the method returns null.
                IECVariablesToolControl controlGolbals = project.MainWindow.OpenToolWindow(IECVariablesToolControl.Factory, true) as IECVariablesToolControl;
                if (controlGolbals != null)
                {
                    controlGolbals.SetContext(project);
                    if (group != null && string.IsNullOrEmpty(entry.VariableName))
                    {
                        controlGolbals.Select(group); // order is important.
                        return controlGolbals;
                    }
                    IECObjectVariable variable = project.TaskVariables.FindVariable(entry.VariableName);
                    if (variable != null)
                    {
                        controlGolbals.Select(variable);
                        return controlGolbals;
                    }
                    variable = project.RetainVariables.FindVariable(entry.VariableName);
                    if (variable != null)
                    {
                        controlGolbals.Select(variable);
                        return controlGolbals;
                    }
                    controlGolbals.NavigateTo(entry.Project.ItemName);
                }

            }
            else if (entry.ElementTarget == CodeElement.Target.Type)
            {
                // The user type named by ProgramName is shown in a TypesWindow opened as a child
                // dialog of the main window, and that window is returned.
                TypesWindow window = new TypesWindow(entry.Project, entry.Project.FindUserType(entry.ProgramName));
                IMainWindow mainw = entry.Project.Project.MainWindow;
                mainw.ShowChildDialog(mainw.Window, window, true, Jalvador.Themes.WindowLocation.MainWindow);
                return window;
            }
            else if((entry.ElementTarget & CodeElement.Target.Program) == CodeElement.Target.Program)
            {
                // This branch is reached through a bit test, so any target with the Program flag
                // set lands here, including SFC children.
                IECObjectPOU program = project.FindProgram(entry.ProgramName);
                if (program != null)
                {
                    ItemViewHibernation h = new ItemViewHibernation();
                    h.OpenItemWindow(program);
                    var editor = h.ItemViewControl();
                    if (editor != null)
                    {
                        // For plain program code, the cursor move is queued at ApplicationIdle
                        // priority on the current thread's dispatcher, so it runs after pending
                        // work for the newly opened editor. The closure captures editor and entry,
                        // and caller and instance data are attached only when an instance name is
                        // given.
                        if (!entry.IsSFCChild)
                        {
                            // IECEn-200: Changing context to break into code has to be done on win8.1 dispatcher
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { if (editor.View != null)
                            {
                                editor.View.LocateError(entry.CodeLocation); if (!string.IsNullOrEmpty(entry.Instance)) { editor.View.InstanceData = new InstanceInfo(entry.Caller, entry.Instance); }; }; }), DispatcherPriority.ApplicationIdle, null);
                            return h;
                        }
                        else
                        {
                        	// For an SFC child, the parent editor must be an SFC view. PopupChild
                        	// opens the child identified by type and id, its hibernation replaces
                        	// h, and the same deferred location step runs on the child's editor.
                        	K5EditSFC sfc = editor.View as K5EditSFC;
                         	if(sfc != null)
                       		{
                                h = sfc.PopupChild((SFCChildType)entry.SFCChildType, (uint)entry.SFCChildID);
                                if(h != null)
                                {
                                    editor = h.ItemViewControl();
                                    if (editor != null)
                                    {   // IECEn-200: Changing context to break into code has to be done on win8.1 dispatcher
                                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (editor.View != null)
                                            {
                                                editor.View.LocateError(entry.CodeLocation);
                                                if (!string.IsNullOrEmpty(entry.Instance))
                                                {
                                                    editor.View.InstanceData = new InstanceInfo(entry.Caller, entry.Instance);
                                                }
                                            }                                            
                                        }), DispatcherPriority.ApplicationIdle, null);

                                        return h;
                                    }                                            
                            	}
                       		}
                        }
                    }

                    // Reached when the SFC cast fails (h is still the parent hibernation), when
                    // PopupChild returns null (h is null) or when the child has no editor (h is
                    // the child's hibernation).
                    return h;
                }
            }
            else if (entry.ElementTarget == CodeElement.Target.Recipe)
            {
                // Recipes, global defines and spy lists share one pattern: open the object's
                // window and queue a cursor move without instance data. A missing object or editor
                // falls through to null.
                IECObjectRecipe recipe = project.FindRecipe(entry.ProgramName);
                if (recipe != null)
                {
                    ItemViewHibernation h = new ItemViewHibernation();
                    h.OpenItemWindow(recipe);
                    var editor = h.ItemViewControl();
                    if (editor != null)
                    {
                            // IECEn-200: Changing context to break into code has to be done on win8.1 dispatcher
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { if (editor.View != null) { editor.View.LocateError(entry.CodeLocation); } }), DispatcherPriority.ApplicationIdle, null);
                            return h;
                    }
                }
            }
            else if (entry.ElementTarget == CodeElement.Target.GlobalDefines)
            {
                // The global defines object is taken from the project itself rather than looked up
                // by name.
                IECObjectGlobalDefines globalDefines = project.GlobalDefines;
                if (globalDefines != null)
                {
                    ItemViewHibernation f = new ItemViewHibernation();
                    f.OpenItemWindow(globalDefines);
                    var editor = f.ItemViewControl();
                    if (editor != null)
                    {
                        // IECEn-200: Changing context to break into code has to be done on win8.1 dispatcher
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { if (editor.View != null) { editor.View.LocateError(entry.CodeLocation); } }), DispatcherPriority.ApplicationIdle, null);
                        return f;
                    }
                }
            }
            else if (entry.ElementTarget == CodeElement.Target.SpyList)
            {
                // Spy lists are looked up by ProgramName, like recipes.
                IECObject spyList = project.FindSpyList(entry.ProgramName);
                if (spyList != null)
                {
                    ItemViewHibernation h = new ItemViewHibernation();
                    h.OpenItemWindow(spyList);
                    var editor = h.ItemViewControl();
                    if (editor != null)
                    {
                        // IECEn-200: Changing context to break into code has to be done on win8.1 dispatcher
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { if (editor.View != null) { editor.View.LocateError(entry.CodeLocation); } }), DispatcherPriority.ApplicationIdle, null);
                        return h;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Types, variable roots and variables are wrapped as code elements and routed through
        /// NavigateToElement. That result is discarded, so these three cases return null. Any other
        /// object gets its window opened directly, and that hibernation is returned; a null target
        /// returns null.
        /// </summary>
        public ItemViewHibernation NavigateTo(IECObject target)
        {
            if (target != null)
            {
                if (target is IECObjectType)
                {
                    CodeElement el = new CodeElement(target.Container, -1);
                    IECContainer.PopulateType(target as IECObjectType, el);
                    NavigateToElement(el);
                }
                else if (target is IECObjectVariablesRoot)
                {
                    // A variables root becomes a Variable target named only by its program, with
                    // no variable name assigned here and line and column set to -1.
                    CodeElement el = new CodeElement(target.Container, -1);
                    el.ProjectName = target.Container.DisplayName;
                    el.ProgramName = target.DisplayName;
                    el.SetLine(-1, -1);
                    el.Col = -1;
                    el.ElementTarget = CodeElement.Target.Variable;
                    el.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(target, null);
                    NavigateToElement(el);
                }
                else if (target is IECObjectVariable)
                {
                    // Using the owning group's name as ProgramName lets the Variable branch find
                    // the group and, if a same-named program exists, search its local variables
                    // first.
                    CodeElement el = new CodeElement(target.Container, 0);
                    el.ProjectName = target.Container.DisplayName;
                    el.VariableName = target.DisplayName;
                    el.ProgramName = (target as IECObjectVariable).Group.DisplayName;
                    el.ElementTarget = CodeElement.Target.Variable;
                    el.DocumentIconKey = ProgramTypeToIconConverter.KeyFromValue(target, null);
                    NavigateToElement(el);
                }
                else
                {
                    ItemViewHibernation h = new ItemViewHibernation();
                    h.OpenItemWindow(target); return h;
                }

            }
            return null;
        }
        #region IBreakPointNavigator

        /// <summary>
        /// Returns true only when the container is a document hosting an ItemViewControl whose
        /// model is a program unit whose display name equals the breakpoint's file name, ignoring
        /// case. Every other case, including a target that is not a Breakpoint, gives false.
        /// </summary>
        public bool IsTarget(object container, IBreakpoint target)
        {
            Breakpoint bkp = target as Breakpoint;
            if (bkp == null)
                return false;
            IDocumentContainer ctrlDocument = container as IDocumentContainer;
            if (ctrlDocument == null)
                return false;
            ItemViewControl ctrlEditor = ctrlDocument.Content as ItemViewControl; 
            if (ctrlEditor == null)
                return false;
            if (ctrlEditor.View?.Model is IECObjectPOU && string.Compare(ctrlEditor.View.Model.DisplayName, bkp.BkpFile, true) == 0) return true;

            return false;
        }

        public bool NavigateTo(IBreakpoint target)
        {
            // The Breakpoint is passed to NavigateToElement as the code element itself. Success
            // means a non-null window, tool or hibernation came back.
            Breakpoint bkp = target as Breakpoint;
            if (bkp == null)
                return false;
            return NavigateToElement(bkp) != null;
        }

        /// <summary>
        /// The extra parameter is ignored.
        /// </summary>
        public bool NavigateTo(IBreakpoint target, object parameter)
        {
            return this.NavigateTo(target);
        }

        #endregion
    }
}
