/*
 * Handles the HMI designer's commands for the properties and toolbox tool windows, HMI device
 * setup, launching an external HMI client, the event log and a design's library references. Each
 * command pairs a CanExecute handler, which decides availability, with an Execute handler, which
 * does the work. Launching the client first saves and uploads the main design. It then opens a
 * named mutex or semaphore to detect a running instance, and either activates the process it
 * started earlier or starts a new one. That process is kept in a shared static field, which its
 * Exited handler clears. Reference editing resolves its target from the parameter or from visual
 * parents, shows a selection dialog and removes the references that were left unselected.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Localizable = Jalvador.PlugIns.HMIDesigner.Properties.Localizable;
using Settings = Jalvador.PlugIns.HMIDesigner.Properties.Settings;

namespace Jalvador.PlugIns.HMIDesigner
    {
    public partial class StaticCommands
        {
        #region ShowPropertyWnd Command

        /// <summary>
        /// Determines if the Properties window can be opened.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_ShowProperties_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            // Always enabled; the Execute handler silently returns when it cannot resolve a page.
            e.CanExecute = true;
            }

        /// <summary>
        /// Opens the Properties Window.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_ShowProperties_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            HMIComponents.HMIPage page;
            // The page comes from the sending PageEditor when the command is routed through one,
            // otherwise from the command parameter; with neither, nothing happens.
            PageEditor pageEditor = sender as PageEditor;
            if (pageEditor != null)
                page = pageEditor.Page;
            else
                page = e.Parameter as HMIComponents.HMIPage;
            if (page == null)
                return;

            // Only pages owned by a RootItem lead to a main window; any other owner makes the
            // command a no-op.
            RootItem rootDesign = page.Owner as RootItem;
            if (rootDesign != null)
                {
                IMainWindow mw = rootDesign.Project.MainWindow;
                mw.RunTryCatchBlock(() =>
                   {
                       // The properties window is opened through its factory and inside the main
                       // window's RunTryCatchBlock rather than called directly.
                       mw.OpenToolWindow(PropertiesControl.Factory, true);
                   });
                }
            }

        private static void Cmd_ShowToolbox_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            e.CanExecute = true;
            }

        private static void Cmd_ShowToolbox_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            HMIComponents.HMIPage page;
            // The page is resolved the same way as for the Properties command, but the toolbox
            // window is opened by its string key.
            PageEditor pageEditor = sender as PageEditor;
            if (pageEditor != null)
                page = pageEditor.Page;
            else
                page = e.Parameter as HMIComponents.HMIPage;
            if (page == null)
                return;

            RootItem rootDesign = page.Owner as RootItem;
            if (rootDesign != null)
                {
                IMainWindow mw = rootDesign.Project.MainWindow;
                mw.RunTryCatchBlock(() =>
                   {
                       mw.OpenToolWindow("tool_ToolBoxControl", true);
                   });
                }
            }
        #endregion

        #region Setup UniplayHMI Command

        /// <summary>
        /// Determines if the setup can be opened.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetupUniplayHMI_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            IMainWindow mw = MPSingletons.MainWindow;
            // Enabled only while the main window singleton exists; marking the event handled stops
            // further routing of the query.
            e.CanExecute = mw is object;
            e.Handled = true;
            }

        /// <summary>
        /// Opens the Setup window.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetupUniplayHMI_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            try
                {
                RootItem.RunHMIDeviceSetup(MPSingletons.MainWindow);
                }
            catch (Exception ex)
                {
                // A setup failure is reported against the application's main window instead of
                // escaping the command handler.
                MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.StrError, ex);
                }
            }
        #endregion

        #region HMI Win32 Client

        private static void Cmd_LaunchWin32HMIClient_CanExecute ( object sender, CanExecuteRoutedEventArgs args )
            {
            // A bool parameter picks the client explicitly, with true meaning the old client. Any
            // other parameter falls back to the UseOldUniplayClient setting. Example: a parameter
            // of false with the setting true selects the newer client.
            var useOldClient = args.Parameter is bool b ? b : Settings.Default.UseOldUniplayClient;
            args.CanExecute = CheckWin32ClientExists(useOldClient);
            }

        private static bool CheckWin32ClientExists ( bool useOldClient )
            {
            // Availability only means the installed-client entry is non-null; the executable
            // itself is not checked here.
            var client = useOldClient ? s_win32HMIClient : s_win32Uniplay2Client;
            return client != null;
            }

        private static void Cmd_LaunchWin32HMIClient_Execute ( object sender, ExecutedRoutedEventArgs args )
            {
            var useOldClient = args.Parameter is bool b ? b : Settings.Default.UseOldUniplayClient;
            if (CheckWin32ClientExists(useOldClient))
                {
                try
                    {
                    // The design is saved and uploaded before the running-instance check, so the
                    // controller gets the current design even when an existing client is only
                    // brought to the front.
                    SaveAndUploadDesign();

                    // If the process is already running, just activate it and exit
                    // Use a Mutex for Win32 client
                    // Use a Semaphore name for Win64 client
                    bool clientExist = false;
                    try
                        {
                        if (useOldClient)
                            {
                            // OpenExisting throws WaitHandleCannotBeOpenedException when no handle
                            // of that name exists, which the empty catch turns into clientExist
                            // staying false. The handle is opened only to test for existence and
                            // is disposed at once.
                            using (Mutex hmiClientRunning = Mutex.OpenExisting(s_MutexNameHMIClient, MutexRights.ReadPermissions))
                                {
                                clientExist = true;
                                }
                            }
                        else
                            {
                            using (Semaphore uniplay2Client = Semaphore.OpenExisting(s_SemaphoreNameUniplay2Client, SemaphoreRights.ReadPermissions))
                                {
                                clientExist = true;
                                }
                            }
                        }
                    catch (WaitHandleCannotBeOpenedException)
                        {
                        }

                    // Client is running
                    if (clientExist)
                        {
                        bool wasClientActivated = false;
                        // Only a process started by this class that has not exited can be
                        // activated; a client started elsewhere holds the handle but has no
                        // Process object here.
                        if (s_win32ClientProcess != null && !s_win32ClientProcess.HasExited)
                            {
                            try
                                {
                                IntPtr mainWindowHandle = s_win32ClientProcess.MainWindowHandle;
                                // A minimized window is restored first, since SetForegroundWindow
                                // alone does not un-minimize it.
                                if (Windows.Native.User32.IsIconic(mainWindowHandle))
                                    Windows.Native.User32.ShowWindow(mainWindowHandle, Windows.Native.ShowCommands.SW_RESTORE); // Restore

                                Windows.Native.User32.SetForegroundWindow(mainWindowHandle); // Activate
                                wasClientActivated = true;
                                }
                            catch
                                {
                                // Any failure, including reading MainWindowHandle, falls through
                                // to the informational message below.
                                wasClientActivated = false;
                                }
                            }

                        if (!wasClientActivated)    // we have already launched the app, but we could not activate it now; so it must have been launched before; at least say something
                            MPMessageBox.Show(MPMessageBox.Outlook.Info, Window.GetWindow(sender as DependencyObject), Localizable.StrAlreadyRunning, Localizable.StrUniplayClientAlreadyRunning, true);

                        // Returning here keeps a second instance from starting once one is
                        // detected.
                        return;
                        }

                    // Client not running; so launch it
                    s_win32ClientProcess = new System.Diagnostics.Process();
                    // The executable comes from the selected client entry, the same choice
                    // CheckWin32ClientExists tested.
                    s_win32ClientProcess.StartInfo = new ProcessStartInfo(useOldClient ? s_win32HMIClient._exe : s_win32Uniplay2Client._exe, BuildHMIClientCommandLineParameters());
                    s_win32ClientProcess.EnableRaisingEvents = true;
                    // EnableRaisingEvents is needed for Exited to fire; the handler clears the
                    // shared field so a later launch no longer tries to activate a dead process.
                    s_win32ClientProcess.Exited += ( s, e ) => s_win32ClientProcess = null;
                    s_win32ClientProcess.Start();
                    }
                catch (Exception ex)
                    {
                    MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.StrError, ex);
                    }
                }
            }

        private static string BuildHMIClientCommandLineParameters ()
            {
            // Keys and values are rendered by ProcessArgumentsBuilder using the two strings passed
            // here.
            var builder = new ProcessArgumentsBuilder("-", ":");

            // Parameter required to activate development mode within the HMI Client
            builder.AddKey("designdev");

            // Find the IP address of the controller and pass it to the HMI Client
            var controller = MPSingletons.Controller;
            // mcaddress is added only when a controller with connection settings exists and its
            // "IP" entry is non-blank; otherwise the client receives only designdev.
            if (controller?.ConnectionSettings != null)
                {
                var dict = controller.ConnectionSettings.ToDictionary();
                if (dict.TryGetValue("IP", out string address) && !string.IsNullOrWhiteSpace(address))
                    builder.AddValue("mcaddress", address);
                }

            return builder.ToString();
            }

        private static void SaveAndUploadDesign ()
            {
            IMainWindow mw = MPSingletons.MainWindow;
            try
                {
                // Saving happens only when the main window's project is a project and the
                // controller reports itself synchronized; otherwise the launch goes ahead with
                // what the controller already has.
                IController controller = mw?.Controller;
                // This part is responsible for updating the UniPlayHMI.mmf for Controller project
                if (mw?.Project.IsProject == true && controller.IsSynchronized)
                    {
                    RootItem root = RootItem.GetOrCreate(mw.Project);

                    // Save all documents
                    foreach (var editor in root.OpenedDocuments)
                        {
                        // Only modified document editors are saved, and this is done before the
                        // main design upload so that the upload includes their changes.
                        if (editor.Content is SharedLibrary.IDocumentEditor de && de.IsModified)
                            de.SaveDocument(true);
                        }

                    // Save and upload the main design
                    if (root.MainDesign is not null)
                        root.SaveAndUpload(root.MainDesign, Settings.Default.ValidateDesignOnUpload);
                    }
                }
            catch (Exception ex)
                {
                // Failures are reported but swallowed, so the caller still goes on to launch the
                // client.
                MPErrorReport.ReportError(mw as Window, Localizable.MsgSynchronizationWithControllerFailed, ex);
                }
            }

        #endregion

        #region ShowEventLog

        private static void Cmd_ShowHMIEventLogWnd_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            var mw = MPSingletons.MainWindow;
            // Enabled only when a main window exists and its controller's connection state is
            // ConnDirect.
            e.CanExecute = mw is object && mw.Controller.ConnectionState == ConnectionState.ConnDirect;
            e.Handled = true;
            }

        private static void Cmd_ShowHMIEventLogWnd_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            try
                {
                // The log window belongs to the project's RootItem, which is created if needed;
                // any exception here is ignored.
                var log = RootItem.GetOrCreate(MPSingletons.MainWindow.Project).LogWindow;
                log.Show();
                }
            catch (Exception)
                {
                }
            }

        #endregion

        #region ModifyReferences
        private static DataType FindRootDataContextFromTree <DataType, UIElementType> ( DependencyObject start )
            where DataType : class
            where UIElementType : FrameworkElement
            {
            // The start element itself is used when it already has the requested type; otherwise
            // the search begins at its nearest parent of that type.
            if (!(start is UIElementType element))
                element = start.FindVisualParent<UIElementType>(int.MaxValue);
            // Climbs parents of type UIElementType until one has a DataContext of DataType, and
            // returns null when the tree runs out.
            while (element is not null && !(element.DataContext is DataType)    )
                element = element.FindVisualParent<UIElementType>( int.MaxValue );
            return element is object ? element.GetDataContext<DataType>() : null;
            }

        private static void Cmd_ModifyReferences_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            // A LibraryReferences parameter is used directly. Otherwise the origin's tree is
            // searched for a LibraryReferences context, and failing that for a DesignItem on a
            // TreeViewItem, whose Libraries are used.
            if (!(e.Parameter is LibraryReferences par ))
                {
                DependencyObject source = e.OriginalSource as DependencyObject;
                par = FindRootDataContextFromTree<LibraryReferences,FrameworkElement>( source );
                if(par is null)
                    {
                    DesignItem di = FindRootDataContextFromTree<DesignItem,TreeViewItem>( source );
                    if (di is object)
                        par = di.Libraries;
                    }
                }
            // Encrypted owners get no dialog; the command does nothing for them.
            if (par is object && !par.Owner.IsItemEncrypted)
                {
                ObservableCollection<SelectExistingItemWnd.Item> currentRefs = new ObservableCollection<SelectExistingItemWnd.Item>();
                // Candidates are the library designs among par.Owner.Owner.Designs, each
                // preselected when it is already referenced.
                foreach (DesignItem di in par.Owner.Owner.Designs)
                    {
                    if (di.IsLibrary)
                        {
                        SelectExistingItemWnd.Item item = new SelectExistingItemWnd.Item
                            {
                            Name = di.DisplayName,
                            ImageKey = di.GetIcon16(),
                            Element = di,
                            IsEnabled = true
                            };

                        // Adapt initial selection
                        item.IsSelected = par.HasReference( di );
                        currentRefs.Add(item);
                        }
                    }

                // AllowNoSelection lets the user clear every reference.
                SelectExistingItemWnd dlg = new SelectExistingItemWnd(currentRefs, Localizable.StrSelectLibraryRefs)
                    {
                    Title = Localizable.TitleLibrariesInProject,
                    AllowNoSelection = true
                    };

                // Any result other than true returns before ClearFiltering, so cancelling leaves
                // the references untouched.
                if (par.Owner.Project.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg) != true)
                    return;
                par.ClearFiltering();
                // ClearFiltering references every library again. Selected entries are taken out of
                // the list, so what remains are the libraries that were not selected, and only
                // those references are removed. The selection is read from that same list, so it
                // is copied before the removals.
                foreach (var item in dlg.Selected.ToList())
                    currentRefs.Remove(item);
                // Example: with libraries A, B and C and A and C selected, currentRefs holds only
                // B at this point, so only B's reference is removed.
                foreach (var item in currentRefs)
                    par.RemoveReference(item.Element as DesignItem);
                }
            }

        private static void Cmd_ModifyReferences_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            FrameworkElement fe = sender as FrameworkElement;
            // Enabled for any FrameworkElement sender; Execute resolves the real target and
            // silently returns when there is none.
            e.CanExecute = fe is object;
            e.Handled = true;
            }

        #endregion
        }
    }
