using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
    {
    /// <summary>
    /// Contains commonly used commands within the HMIDesigner PlugIn.
    /// </summary>
    public partial class StaticCommands
        {
        /// <summary>
        /// Routed commands shared by the page editor, the main window and the property grid; the
        /// static constructor registers their class bindings once, before any of them can be
        /// routed.
        /// </summary>
        public static RoutedUICommand Cmd_RunPage = new RoutedUICommand();
        public static RoutedUICommand Cmd_UploadHMI = new RoutedUICommand();
        public static RoutedUICommand Cmd_MoveSelected = new RoutedUICommand();
        public static RoutedUICommand Cmd_ResizeSelected = new RoutedUICommand();
        /// <summary>
        /// Escape is bound as the input gesture, so pressing Escape anywhere a binding exists
        /// routes to this command.
        /// </summary>
        public static RoutedUICommand Cmd_CancelMode = new RoutedUICommand(Localizable.CmdCancelCurrentMode, "Cmd_CancelMode", typeof(StaticCommands), new InputGestureCollection {
            new KeyGesture(Key.Escape) });
        public static RoutedUICommand Cmd_SelectNext = new RoutedUICommand();
        public static RoutedUICommand Cmd_SelectPrev = new RoutedUICommand();
        /// <summary>
        /// The design and page validate commands both use F7; which one runs depends on the
        /// bindings met first along the route.
        /// </summary>
        public static RoutedUICommand Cmd_ValidateDesign = new RoutedUICommand(Localizable.CmdValidateDesign, "Cmd_ValidateDesign", typeof(StaticCommands), new InputGestureCollection { new KeyGesture(Key.F7) });
        public static RoutedUICommand Cmd_ValidatePage = new RoutedUICommand(Localizable.CmdValidatePage, "Cmd_ValidatePage", typeof(StaticCommands), new InputGestureCollection { new KeyGesture(Key.F7) });
        public static RoutedUICommand Cmd_ShowProperties = new RoutedUICommand();
        public static RoutedUICommand Cmd_ShowToolbox = new RoutedUICommand();
        public static readonly RoutedUICommand Cmd_SetupUniplayHMI = new RoutedUICommand(Localizable.CmdSetupUniplayHMI, nameof(Cmd_SetupUniplayHMI), typeof(HMIResourceDictionary));

        /// <summary>
        /// Taken once when the class is initialized; a client installed later is not seen until the
        /// designer restarts, and null means no such client is installed.
        /// </summary>
        private static ClientUpdates.Update s_win32HMIClient = ClientUpdates.InstalledUniplay1Client;
        /// <summary>
        /// Named mutex the older client holds while it runs; only its existence is tested, it is
        /// never acquired.
        /// </summary>
        private const string s_MutexNameHMIClient = "HMIClientInstance";

        private static ClientUpdates.Update s_win32Uniplay2Client = ClientUpdates.InstalledUniplay2Client;
        /// <summary>
        /// Only the part of the client's semaphore name that stays the same for every instance;
        /// opening it by this name tells whether the newer client is running.
        /// </summary>
        private const string s_SemaphoreNameUniplay2Client = @"qipc_systemsem_UniplaySingletonAppSemaphoreWaite" + "bdfead10df108c6901daa521da578cd149f78e3"; // The part of the semaphore name that remains static i.e. exclude the part (randomly generated per instance) : qipc_systemsem_UniplaySingletonAppSemaphoreith or /932_2-1934658864/qipc_systemsem_UniplaySingletonAppSemaphoreith/before_64_bit/uniplay.exe/ 
        public static readonly RoutedUICommand Cmd_LaunchWin32HMIClient = new RoutedUICommand(Localizable.Cmd_LaunchWin32HMIClient, nameof(Cmd_LaunchWin32HMIClient), typeof(HMIResourceDictionary));
        /// <summary>
        /// Last client process started by this designer; it is reset to null when that process
        /// exits, so it never points at a dead process.
        /// </summary>
        private static Process s_win32ClientProcess;

        /// <summary>
        /// Routed UI command for opening and closing the HMI event log window.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ShowHMIEventLogWnd = new RoutedUICommand(Localizable.CmdShowHMIEventLogWnd, nameof(Cmd_ShowHMIEventLogWnd), typeof(HMIResourceDictionary));
        /// <summary>
        /// Routed UI command to invoke the references window within Library dependencies
        /// </summary>
        public static readonly RoutedUICommand Cmd_ModifyReferences = new RoutedUICommand(Localizable.StrReferences_, nameof(Cmd_ModifyReferences), typeof(HMIResourceDictionary));

        /// <summary>
        /// Registers the command bindings.
        /// </summary>
        static StaticCommands ()
            {
            // Class bindings apply to every instance of the given type, so these handlers run for
            // any page editor or window the command is routed through.
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor), new CommandBinding(Cmd_ShowProperties, Cmd_ShowProperties_Execute, Cmd_ShowProperties_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor), new CommandBinding(Cmd_ShowToolbox, Cmd_ShowToolbox_Execute, Cmd_ShowToolbox_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_SetupUniplayHMI, Cmd_SetupUniplayHMI_Execute, Cmd_SetupUniplayHMI_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_LaunchWin32HMIClient, Cmd_LaunchWin32HMIClient_Execute, Cmd_LaunchWin32HMIClient_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ShowHMIEventLogWnd, Cmd_ShowHMIEventLogWnd_Execute, Cmd_ShowHMIEventLogWnd_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ModifyReferences, Cmd_ModifyReferences_Execute, Cmd_ModifyReferences_CanExecute));
            // The property grid bindings live in another part of this class and are registered
            // here as well, so they exist before any command is routed.
            InitCommonCommands();
            InitPropertyGridCommandBindings();
            }

        /// <summary>
        /// Initializes the command bindings.
        /// </summary>
        private static void InitCommonCommands ()
            {
            // run commands
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor), new CommandBinding(Cmd_RunPage, Cmd_RunPage_Execute, Cmd_RunPage_CanExecute));

            // save document command
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor), new CommandBinding(Jalvador.SharedLibrary.Commands.Cmd_Save, Cmd_Save_Execute, Cmd_Save_CanExecute));

            // upload page commands
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_UploadHMI, Cmd_UploadHMI_Execute, Cmd_UploadHMI_CanExecute));

            // print commands
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor), new CommandBinding(SharedLibrary.Commands.Cmd_PrintPreview, Cmd_PrintPreview_Execute));
            CommandManager.RegisterClassCommandBinding(typeof(PageEditor), new CommandBinding(SharedLibrary.Commands.Cmd_PrintPageSetup, Cmd_PrintPageSetup_Execute));

            // validate page commands
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ValidatePage, Cmd_ValidatePage_Execute, Cmd_ValidatePage_CanExecute));
            }

        /// <summary>
        /// Always allows the command, whatever is selected.
        /// </summary>
        private static void Cmd_CanExecute_IfWidgetsSelected ( object sender, CanExecuteRoutedEventArgs e )
            {
            e.CanExecute = true;
            }

        /// <summary>
        /// Executes if it is possible to run a design element.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_RunPage_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            // Always enabled; whether a page can actually run is decided in the execute handler.
            e.CanExecute = true;
            }

        /// <summary>
        /// Executes if a design element has to run.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_RunPage_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            // A page editor sender supplies the page; any other sender must pass the page as the
            // command parameter, and with neither the handler does nothing.
            HMIPage page;
            PageEditor pageEditor = sender as PageEditor;
            if (pageEditor != null)
                page = pageEditor.Page;
            else
                page = e.Parameter as HMIPage;
            if (page == null)
                return;

            // Only pages owned by a root item reach the main window; for other pages nothing
            // happens.
            RootItem rootDesign = page.Owner as RootItem;
            if (rootDesign != null)
                {
                IMainWindow mw = rootDesign.Project.MainWindow;
                }
            }


        #region Save Command

        /// <summary>
        /// Executes if it is possible to save a page.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_Save_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            PageEditor pageEditor = sender as PageEditor;
            // Disabled outside a page editor and for an unmodified page, so saving cannot be
            // triggered when there is nothing to save.
            e.CanExecute = pageEditor != null && pageEditor.IsModified;
            }

        /// <summary>
        /// Executes if a page has to be saved.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_Save_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            HMIPage page;
            PageEditor pageEditor = sender as PageEditor;
            if (pageEditor != null)
                page = pageEditor.Page;
            else
                page = e.Parameter as HMIPage;
            if (page == null)
                return;

            // Only pages owned by a root item are saved. With no page editor as sender this
            // command is already disabled, so the editor is set whenever this line runs.
            if (page.Owner is RootItem)
                pageEditor.SaveDocument(true);
            }

        #endregion

        /// <summary>
        /// Determines if a page can be uploaded.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_UploadHMI_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            // Always enabled; a missing main window or design item makes the execute handler do
            // nothing.
            e.CanExecute = true;
            }

        /// <summary>
        /// Executes when a page is to be uploaded.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_UploadHMI_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            // Any exception during the save, validation or upload is shown as a failed
            // synchronization with the controller instead of escaping the command.
            IMainWindow mw = MPSingletons.MainWindow;
            try
                {
                IController controller = mw?.Controller;
                if (mw != null)
                    {
                    // Open editors are flushed first so validation and upload work on the current
                    // content, not on what was last saved.
                    RootItem root = RootItem.GetOrCreate(mw.Project);

                    // Save all unsaved design well before validation checks
                    root.FlushChangesInOpenedContentEditors(null, null);

                    DesignItem designItem = null;

                    // If uploading, validate (if validation is not disabled in the options)
                    bool validate = Settings.Default.ValidateDesignOnUpload;

                    // try to get the design item to upload
                    PageEditor pageEditor = e.OriginalSource as PageEditor;
                    // The design item is looked up in this order: the page editor that raised the
                    // command, then a design item, page item or page passed as parameter, then the
                    // data context of the sender's visual parents.
                    if (pageEditor != null)
                        designItem = pageEditor.Design;
                    else
                        {
                        DesignItem di = e.Parameter as DesignItem;
                        if (di != null)
                            designItem = di;
                        else
                            {
                            PageItem pi = e.Parameter as PageItem;
                            if (pi != null)
                                designItem = pi.Design;
                            else
                                {
                                HMIPage hmipage = e.Parameter as HMIPage;
                                if (hmipage != null)
                                    designItem = root.OwnerOf(hmipage);
                                }
                            }
                        }

                    // If we still don't have a designItem, try to find one from what called us
                    if (designItem == null)
                        designItem = DesignItemFromTree(sender as DependencyObject);

                    // A plain design with no main design in its owner only shows an info message;
                    // the upload still goes ahead.
                    if (designItem != null)
                        {
                        // Pass warning popup only for main design
                        if (designItem.Type == ProgramType_t.PT_HMI_DESIGN && designItem.Owner.MainDesign is null)
                            MPMessageBox.Show(MPMessageBox.Outlook.Info, sender, Localizable.StrHMIMainDesignMissing, Localizable.StrProjectContainsOnlyHMILibraries, true);

                        // Validation before upload follows the user setting, so switching it off
                        // uploads without checks.
                        root.SaveAndUpload(designItem, validate);
                        }
                    }
                }
            catch (Exception ex)
                {
                MPErrorReport.ReportError(mw as Window, Localizable.MsgSynchronizationWithControllerFailed, ex);
                }
            }

        #region Print Commands

        /// <summary>
        /// Executes when a print preview is requested.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_PrintPreview_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            // Print commands only act when the sender is a page editor; errors from the dialog are
            // reported against the window hosting that editor.
            PageEditor pageEditor = sender as PageEditor;
            if (pageEditor is null)
                return;

            try
                {
                pageEditor.PrintPreviewDialog();
                }
            catch (Exception ex)
                {
                MPErrorReport.ReportError(Window.GetWindow(pageEditor), Localizable.MsgPrintPreviewFailed, ex);
                }
            }

        /// <summary>
        /// Executes when the page setup is requested.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_PrintPageSetup_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            PageEditor pageEditor = sender as PageEditor;
            if (pageEditor is null)
                return;

            try
                {
                pageEditor.PageSetupDialog();
                }
            catch (Exception ex)
                {
                MPErrorReport.ReportError(Window.GetWindow(pageEditor), Localizable.MsgPageSetupFailed, ex);
                }
            }
        #endregion

        /// <summary>
        /// Finds the design item in the tree of visual parents.
        /// </summary>
        /// <param name="start">The start of the search.</param>
        /// <returns>The design item if found, otherwise null.</returns>
        private static DesignItem DesignItemFromTree ( DependencyObject start )
            {
            // Walks visual parents upward and returns the first design item found as a data
            // context; it returns null if the root is reached or the start is null.
            DesignItem di = null;
            DependencyObject parent = start;
            while (parent != null)
                {
                // first step: try to get the DataContext from the parent
                di = parent.GetDataContext<DesignItem>();

                // was DataContext found?
                if (di != null)
                    break;

                // set parent to the visual parent
                parent = VisualTreeHelper.GetParent(parent);
                }

            return di;
            }

        /// <summary>
        /// Determines if a design can be validated.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        internal static void Cmd_ValidateDesign_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            // Uses a design item passed as parameter first, otherwise searches the sender's visual
            // parents; the command is enabled only when one is found.
            DesignItem design = e.Parameter as DesignItem;
            if (design is null)
                design = DesignItemFromTree(sender as DependencyObject);

            e.CanExecute = design is object;
            // Marked handled so bindings further along the route do not evaluate this command as
            // well.
            e.Handled = true;
            }

        /// <summary>
        /// Executes when a design is to be validated.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        internal static void Cmd_ValidateDesign_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            DesignItem design = e.Parameter as DesignItem;
            if (design is null)
                design = DesignItemFromTree(sender as DependencyObject);

            if (design is object)
                {
                IMainWindow mw = MPSingletons.MainWindow;
                try
                    {
                    // Validation runs here; the errors are applied in the UI context because they
                    // change what is shown.
                    List<JalvadorValidationError> errors = design.Validate();

                    // Apply the validation errors in the UI context
                    CancelableOperation.ExecuteInUIContext(( oc ) =>
                       {
                           design.Owner.SetValidationErrors(errors, design);
                       }, 500
                       );
                    }
                catch (Exception ex)
                    {
                    MPErrorReport.ReportError(mw.Window, Localizable.StrError, ex);
                     }
                }
            }

        /// <summary>
        /// Determines if a page can be validated.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_ValidatePage_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            PageItem page = e.Parameter as PageItem;
            // Encrypted pages cannot be validated, so the command is disabled for them as well as
            // for parameters that are not page items.
            e.CanExecute = page is object && !page.Page.IsEncrypted;
            e.Handled = true;
            }

        /// <summary>
        /// Executes when a page is to be validated.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_ValidatePage_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            IMainWindow mw = MPSingletons.MainWindow;
            // This direct cast throws if the parameter is set but is not a page item; the
            // can-execute handler only enables the command for page items.
            PageItem page = (PageItem) e.Parameter;
            if (page is object && !page.Page.IsEncrypted)
                {
                try
                    {
                    page.Validate(true);
                    }
                catch (Exception ex)
                    {
                    MPErrorReport.ReportError(mw.Window, Localizable.StrError, ex);
                     }
                }
            }
        }
    }
