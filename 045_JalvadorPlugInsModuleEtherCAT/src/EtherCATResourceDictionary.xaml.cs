/*
 * Supplies the routed UI commands, handlers, styles and templates for EtherCAT devices, axes,
 * diagram nodes, and EC_EXTEND and ENI project items. The dictionary is a process-wide singleton.
 * Its static constructor binds the ESI import and object-dictionary import commands to every
 * Window. Most handlers find their target by walking from the DataContext of the sender or the
 * original source to a view model, then to a module or item, and return silently at the first
 * failed cast. The EC_EXTEND merge and consolidate flows share one sequence: load and validate the
 * model, change it, then SaveModelAndReloadOpenEditor writes the file, transfers it to the
 * controller and refreshes any open editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.ESI;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Views;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Themes;
using Jalvador.Themes;
using Window = System.Windows.Window;
using Strings = Jalvador.SharedLibrary.Properties.Localizable;


namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EtherCATResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Static field initializers run in textual order, so this owner type is assigned before
        /// every RoutedUICommand declared further down reads it.
        /// </summary>
        private static Type _myType = typeof (EtherCATResourceDictionary);
        /// <summary>
        /// This instance is built during static initialization, before the command fields declared
        /// below it are assigned, because those fields come later in the text.
        /// </summary>
        private static EtherCATResourceDictionary _instance = new EtherCATResourceDictionary();

        /// <summary>
        /// The static constructor body runs after all static field initializers, so both commands
        /// are non-null here. A class binding on Window makes every window handle these commands,
        /// whichever element raised them. Both bindings use the ESI CanExecute handler, so both
        /// require a controller that is at least connected and logged in.
        /// </summary>
        static EtherCATResourceDictionary()
        {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ImportESI, Cmd_ImportESI_Execute, Cmd_ImportESI_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ImportDictionary, Cmd_ImportDictionary_Execute, Cmd_ImportESI_CanExecute));
        }

        /// <summary>
        /// InitializeComponent loads the markup-defined resources. Callers that read styles and
        /// templates use the shared Instance, but nothing stops other instances from being created.
        /// </summary>
        public EtherCATResourceDictionary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All style properties and CreateProblemsControl resolve their resource keys through this
        /// shared instance.
        /// </summary>
        public static EtherCATResourceDictionary Instance => _instance;

        #region Class Commands

        // CAUTION!!!
        // In almost all other modules the Type to use for the constructions of the routed commands is
        // MethodInfo.GetCurrentMethod().DeclaringType.
        // In this module we need the actual Type of this class. DeclaringType is not sufficient for the
        // possible derived classes ot this class!

        #region [EtherCATDiagnosticInfo]
        public static readonly RoutedUICommand Cmd_CollectDiagnosticInfo = new RoutedUICommand(Localizable.StrCollectDiagnosticInfo,
                                                                                                "Cmd_CollectDiagnosticInfo", _myType);

        /// <summary>
        /// The menu can be raised from two places, and the DataContext decides which path runs. On
        /// a diagram node, the module comes straight from the view model and the tool window is
        /// anchored to the element itself. On a tree item, the module control may not have been
        /// initialized yet, so it is initialized first. The tool window is then anchored to the
        /// tree item header rather than to the menu item. If the module is not an
        /// EtherCATModuleControl, nothing happens.
        /// </summary>
        private void Cmd_CollectDiagnosticInfo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // The 'is' test chooses the diagram path; every other DataContext falls through to the
            // tree-item path.
            if (element.DataContext is IDiagramModuleViewModel)
            {
                IDiagramModuleViewModel diagramViewModel = element.DataContext as IDiagramModuleViewModel;

                if (diagramViewModel == null)
                {
                    return;
                }

                EtherCATModuleControl module = diagramViewModel.Module as EtherCATModuleControl;

                if (module == null)
                {
                    return;
                }

                module.OpenToolWindow(element);
            }
            else
            {
                ModuleTreeViewItemModel modelView = element.DataContext as ModuleTreeViewItemModel;

                if (modelView == null)
                {
                    return;
                }

                // The control is initialized only when IsInitialized is false, so invoking the
                // command again does not run initialization a second time. The work runs in a
                // cancelable background operation started inside the main window's try/catch
                // wrapper.
                MPSingletons.MainWindow.RunTryCatchBlock(() => // Force initialize.
                {
                    if (modelView.ModuleView.Control.IsInitialized == false)
                    {
                        CancelableOperation.ExecuteInThread((oc) => { modelView.ModuleView.Control.Initialize(false, false, oc); },
                                                            new SimpleCommunicationsContext(), 0);
                    }
                }, false);

                // The cast happens after initialization because the control must exist and be set
                // up before it can open its tool window.
                EtherCATModuleControl module = modelView.ModuleView.Control as EtherCATModuleControl;

                if (module == null)
                {
                    return;
                }

                // The sender is a menu item, so its Parent leads to the context menu, from which
                // the owning tree item header is found as the placement anchor.
                module.OpenToolWindow(element.Parent.GetTreeViewItemHeaderFromContextMenu());
            }
        }

        /// <summary>
        /// This check only looks for a diagram view model with a module. A tree-item DataContext
        /// therefore yields CanExecute false here. Handled is set so the query stops routing at
        /// this handler.
        /// </summary>
        private static void Cmd_CollectDiagnosticInfo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            IDiagramModuleViewModel diagramViewModel = element?.DataContext as IDiagramModuleViewModel;
            IModuleControl module = diagramViewModel?.Module;
            e.CanExecute = module != null;
            e.Handled = true;
        }
        #endregion

        #region [IntelligentDeviceDiagram::ExtendedStatus],[IntelligentDevice::Status]
        public static readonly RoutedUICommand Cmd_Status = new RoutedUICommand(Strings.StrStatus, "Cmd_Status", _myType);

        /// <summary>
        /// The module's tool window is opened from the original source. If that window implements
        /// INavigator&lt;string&gt;, it moves to the page named by the command parameter's string
        /// form, or receives null when there is no parameter, and the module is passed as context.
        /// </summary>
        private void Cmd_Status_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
            if (frameworkElement != null)
            {
                IntelligentDeviceDiagramViewModel viewModel = frameworkElement.DataContext as IntelligentDeviceDiagramViewModel;
                if (viewModel != null)
                {
                    IIntelligentDevice module = viewModel.Module as IIntelligentDevice;
                    if (module != null)
                    {
                        INavigator<string> navigator = module.OpenToolWindow(frameworkElement) as INavigator<string>;
                        if (navigator != null)
                        {
                            navigator.NavigateTo(e.Parameter != null ? e.Parameter.ToString() : null, module);
                        }
                    }
                }
            }
        }
        #endregion

        #region [IntelligentDevice_Diagram::Configure_node],[IntelligentDevice::Configure]
        public static readonly RoutedUICommand Cmd_Configure = new RoutedUICommand(Localizable.StrConfigure, "Cmd_Configure", _myType);

        /// <summary>
        /// The concrete device type selects the ConfigurationWindowBase constructor. EtherCATDevice
        /// is tested before EtherCATAxis. Any other IIntelligentDevice gets no dialog, and the call
        /// returns without showing anything.
        /// </summary>
        private void Cmd_Configure_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                IntelligentDeviceDiagramViewModel viewModel = element.DataContext as IntelligentDeviceDiagramViewModel;
                if (viewModel != null)
                {
                    IIntelligentDevice device = viewModel.Module as IIntelligentDevice;
                    if (device != null)
                    {
                        // Building the dialog happens inside the main window's try/catch wrapper,
                        // so failures while constructing the configuration window are handled
                        // there rather than escaping the command.
                        MPSingletons.MainWindow.RunTryCatchBlock(() =>
                        {
                            Window dialog = null;
                            EtherCATDevice etherCATDevice = device as EtherCATDevice;
                            if (etherCATDevice != null)
                            {
                                dialog = new ConfigurationWindowBase(etherCATDevice, MPSingletons.MainWindow.Project);
                            }
                            else
                            {
                                EtherCATAxis etherCATAxis = device as EtherCATAxis;
                                if (etherCATAxis != null)
                                {
                                    dialog = new ConfigurationWindowBase(etherCATAxis, MPSingletons.MainWindow.Project);
                                }
                            }

                            if (dialog != null)
                            {
                                MPSingletons.MainWindow.ShowChildDialog(element, dialog, true);
                            }
                        });
                    }
                }
            }
        }
        #endregion

        #region [IntelligentDevice_Diagram::Rename_axis]

        public static readonly RoutedUICommand Cmd_RenameAxis = new RoutedUICommand(Localizable.StrRenameAxis, "Cmd_RenameAxis", _myType);

        /// <summary>
        /// The view model is read from the sender, which must be a MenuItem. The dialog is placed
        /// at the original source when that is a FrameworkElement, otherwise at the sender. The
        /// axis FriendlyName is replaced by whatever the rename dialog returns, starting from the
        /// current name.
        /// </summary>
        private void Cmd_RenameAxis_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IntelligentDeviceDiagramViewModel viewModel = (sender as MenuItem)?.DataContext as IntelligentDeviceDiagramViewModel;
            IIntelligentAxis intAx = viewModel?.Module as IIntelligentAxis;
            IAxis axis = intAx?.Axis;

            if (axis != null)
            {
                axis.FriendlyName = RenameDlg.ShowRenameDlg(e.OriginalSource as FrameworkElement ?? sender as FrameworkElement, axis.FriendlyName);
            }
        }

        #endregion

        #region [IntelligentDevice_Diagram::Drive_Setup],[IntelligentDevice::Drive Setup]

        public static readonly RoutedUICommand Cmd_DriveSetup = new RoutedUICommand(Localizable.StrDriveSetup, "Cmd_DriveSetup", _myType);

        /// <summary>
        /// This follows the same navigation as Cmd_Status: open the module's tool window and, if it
        /// is a navigator, go to the page named by the command parameter. The two commands differ
        /// only in their parameter and label.
        /// </summary>
        private void Cmd_DriveSetup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
            if (frameworkElement != null)
            {
                IntelligentDeviceDiagramViewModel viewModel = frameworkElement.DataContext as IntelligentDeviceDiagramViewModel;
                if (viewModel != null)
                {
                    IIntelligentDevice module = viewModel.Module as IIntelligentDevice;
                    if (module != null)
                    {
                        INavigator<string> navigator = module.OpenToolWindow(frameworkElement) as INavigator<string>;
                        if (navigator != null)
                        {
                            navigator.NavigateTo(e.Parameter != null ? e.Parameter.ToString() : null, module);
                        }
                    }
                }
            }
        }
        #endregion

        #region [Window::Cmd_ImportESI],[IntelligentDevice_Diagram::Import_ESI],[IntelligentDevice::Import ESI]

        public static readonly RoutedUICommand Cmd_ImportESI = new RoutedUICommand(Localizable.StrImportEsiFiles, "Cmd_ImportESI", _myType);

        /// <summary>
        /// The check relies on the order of the ConnectionState enum: any state at or above
        /// ConnectedAndLoggedIn enables the command. A missing main window or controller disables
        /// it.
        /// </summary>
        private static void Cmd_ImportESI_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IMainWindow mw = MPSingletons.MainWindow;
            IController controller = mw?.Controller;

            e.CanExecute = controller != null && controller.ConnectionState >= ConnectionState.ConnectedAndLoggedIn;
        }

        /// <summary>
        /// The command parameter is parsed from its string form. For example, "True" selects
        /// offline mode, and no parameter means online. A string that is not a boolean makes
        /// Boolean.Parse throw FormatException before the try/catch wrapper is reached.
        /// </summary>
        private static void Cmd_ImportESI_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            bool offline = e.Parameter != null ? Boolean.Parse(e.Parameter.ToString()) : false;
            // The device stays null unless the command came from a diagram node whose module is an
            // EtherCATDevice. In that case the null-conditional reads below pass null for the
            // product name, vendor ID, product ID and revision.
            EtherCATDevice device = null;

            FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
            if (frameworkElement != null)
            {
                IntelligentDeviceDiagramViewModel viewModel = frameworkElement.DataContext as IntelligentDeviceDiagramViewModel;
                if (viewModel != null)
                {
                    IIntelligentDevice intelligentDevice = viewModel.Module as IIntelligentDevice;
                    if (intelligentDevice != null)
                    {
                        device = intelligentDevice as EtherCATDevice;
                    }
                }
            }

            IMainWindow mw = MPSingletons.MainWindow;
            mw?.RunTryCatchBlock(() =>
                {
                    // In offline mode the context gets no project, so the wizard runs detached
                    // from the open project.
                    IProject project = (offline == true) ? null : mw.Project;

                    // This import passes true as the second ESIImportContext argument, where the
                    // object-dictionary import passes false. The wizard is owned by the main
                    // window.
                    WizardDialog wizard = ESIImportWizard.CreateWizard_EC_EXTEND(new ESIImportContext(project, true, false, device?.ProductName,
                                                                                                      device?.VendorID, device?.ProductID, device?.Revision), mw.Window);
                    // The factory may return null, in which case no dialog is shown.
                    if (wizard != null)
                    {
                        mw.ShowChildDialog(frameworkElement, wizard, true);
                    }
                }
            );
        }

        #endregion

        #region [Window::Cmd_ImportDictionary],[IntelligentDevice_Diagram::Import_object_dictionary],[IntelligentDevice::Import object dictionary]

        public static readonly RoutedUICommand Cmd_ImportDictionary = new RoutedUICommand(Localizable.StrImportObjectDictionaryFromESI, "Cmd_ImportDictionary",
                                                                                          _myType);

        /// <summary>
        /// This flow matches the ESI import, with the same offline parsing and device lookup. It
        /// differs in building the COE wizard, passing false as the second context flag, and
        /// centering the dialog over its owner.
        /// </summary>
        private static void Cmd_ImportDictionary_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            bool offline = e.Parameter != null ? Boolean.Parse(e.Parameter.ToString()) : false;
            EtherCATDevice device = null;

            FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
            if (frameworkElement != null)
            {
                IntelligentDeviceDiagramViewModel viewModel = frameworkElement.DataContext as IntelligentDeviceDiagramViewModel;
                if (viewModel != null)
                {
                    IIntelligentDevice intelligentDevice = viewModel.Module as IIntelligentDevice;
                    if (intelligentDevice != null)
                    {
                        device = intelligentDevice as EtherCATDevice;
                    }
                }
            }

            IMainWindow mw = MPSingletons.MainWindow;
            mw?.RunTryCatchBlock(() =>
                {
                    IProject project = (offline == true) ? null : mw.Project;

                    WizardDialog wizard = ESIImportWizard.CreateWizard_COE(new ESIImportContext(project, false, false, device?.ProductName, device?.VendorID,
                                                                                                 device?.ProductID, device?.Revision), mw.Window);
                    if (wizard != null)
                    {
                        mw.ShowChildDialog(frameworkElement, wizard, true, WindowLocation.CenterOwner);
                    }
                });
        }

        #endregion

        #region [IEtherCATModuleControl::Cmd_BrowseDatabase]

        public static readonly RoutedUICommand Cmd_BrowseDatabase = new RoutedUICommand(Localizable.StrBrowseDatabase___, "Cmd_BrowseDatabase", _myType);

        /// <summary>
        /// The sender and event data are ignored; the vendor and product database view is always
        /// opened as a tool window from its factory.
        /// </summary>
        private void Cmd_BrowseDatabase_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindow mw = MPSingletons.MainWindow;
            mw?.RunTryCatchBlock(() => { mw.OpenToolWindow(EtherCATDisplayVendorAndProductInfoControl.Factory); });
        }
        #endregion

        #region [IntelligentDevice_Diagram::Re Initialize Drives],[IntelligentDevice::Re-Initialize Drives]

        public static readonly RoutedUICommand Cmd_ReInitializeDrives = new RoutedUICommand(Strings.StrRestartNetwork, "Cmd_ReInitializeDrives", _myType);

        /// <summary>
        /// The diagram view model is taken directly from a diagram node, or from a tree item
        /// through its module view's root diagram view model. A null sender or an unmatched
        /// DataContext leads to an early return.
        /// </summary>
        private void Cmd_ReInitializeDrives_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            IDiagramModuleViewModel diagramViewModel = element == null ? null :
                                                       element.DataContext is IDiagramModuleViewModel ? element.DataContext as IDiagramModuleViewModel :
                                                       (element.DataContext as ModuleTreeViewItemModel)?.ModuleView?.DiagramViewModel.Root;

            if (diagramViewModel == null)
            {
                return;
            }


            IModuleControl module = diagramViewModel?.Module;

            if (module == null)
            {
                return;
            }

            // The module is initialized with both flags true in a cancelable background operation.
            // The diagnostic-info path uses false for both flags when it initializes a control.
            MPSingletons.MainWindow.RunTryCatchBlock(() => CancelableOperation.ExecuteInThread((oc) => { module.Initialize(true, true, oc); },
                                                                                               new SimpleCommunicationsContext(), 0), false);
        }

        #endregion

        #region [EtherCATDiagnosticInfo::Read Raw Diagnostics Report],[EtherCATDiagnosticInfo::Read Raw Diagnostics Report2]
        /// <summary>
        /// Each click builds a new diagnostic wizard and shows its Dialog centered over the owner,
        /// anchored at the element that raised the click.
        /// </summary>
        private void OnReadRawDiagnosticsReport_Click(object sender, RoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                FrameworkElement element = e.OriginalSource as FrameworkElement;

                EtherCATDiagnosticInfoWizard dialog = new EtherCATDiagnosticInfoWizard();
                MPSingletons.MainWindow.ShowChildDialog(element, dialog.Dialog, true, WindowLocation.CenterOwner);
            });
        }
        #endregion

        #region [ENIFileItem::OpenEditor],[EC_EXTENDItem:ItemContextMenu^Global_Menu_Guided_File_OpenDefault_ItemHeader],[EC_EXTENDItem:ItemContextMenu^Global_Menu_Guided_File_OpenXml_ItemHeader],[EC_EXTENDItem:ItemContextMenu^Global_Menu_Guided_File_OpenDefault_ItemHeader]

        /// <summary>
        /// The command is enabled only when the original source's DataContext is an EC_EXTENDItem
        /// belonging to a real project and the EC_EXTEND descriptor grants the user-edit
        /// capability. Any other DataContext yields false.
        /// </summary>
        private void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            EC_EXTENDItem ecxItem = element?.DataContext as EC_EXTENDItem;
            e.CanExecute = ecxItem != null && ecxItem.Project.IsProject && EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);
        }

        private void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            OpenEditor(sender);
        }

        /// <summary>
        /// A double-click picks the capability check by item type: the EC_EXTEND descriptor for
        /// EC_EXTENDItem, the ENI descriptor for ENIFileItem. Without edit rights, a tooltip below
        /// the element explains why nothing opens. Other DataContext types are ignored.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseButtonEventArgs args)
        {
            FrameworkElement fe = sender as FrameworkElement;
            object item = fe?.DataContext;
            if (item is EC_EXTENDItem)
            {
                if (EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit) == true)
                {
                    OpenEditor(sender);
                }
                else
                {
                    ShowNoEditMsg(sender as UIElement, Strings.ErrCannotOpenNoRights);
                }
            }
            else if (item is ENIFileItem)
            {
                if (ENIFileItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit))
                {
                    OpenEditor(sender);
                }
                else
                {
                    ShowNoEditMsg(sender as UIElement, Strings.ErrCannotOpenNoRights);
                }
            }
        }

        /// <summary>
        /// Only project items inside a real project are opened. If the default editor throws, the
        /// error is logged and the user is asked whether to open the item in text mode instead; the
        /// default answer is No. Yes creates a text editor for editing and opens it. A null editor
        /// content is skipped.
        /// </summary>
        private void OpenEditor(object sender)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            IProjectItem projectItem = frameworkElement?.DataContext as IProjectItem;

            if (projectItem != null && projectItem.Project.IsProject)
            {
                IMainWindow mw = MPSingletons.MainWindow;
                try
                {
                    mw.OpenDefaultEditor(projectItem);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    TaskDialogResult dlgResult = MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Strings.StrError,
                                                   string.Format(Strings.StrUnableToEdit_0_FileInGuidedMode_n_nWouldYouLikeToOpenInTextModeInstead_,
                                                                 projectItem.DisplayName),
                                                   TaskDialogButton.YesNo, TaskDialogResult.No);
                    if (dlgResult == TaskDialogResult.Yes)
                    {
                        mw.RunTryCatchBlock(() =>
                        {
                            IHibernatedContent content = HibernationManagerRegistry.CreateTextEditorFor(projectItem,
                                                                                                         new EditorOpenArgs(
                                                                                                             EditorOpenArgs.Purpose.Edit));
                            if (content != null)
                            {
                                mw.OpenDocumentContent(content);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The message is shown in a tooltip popup placed below the target, next to a prohibited
        /// icon. The content can be any object the IconAndMessage view can display.
        /// </summary>
        internal static void ShowNoEditMsg(UIElement target, object content)
        {
            TooltipPopup popup = new TooltipPopup();
            popup.Show(target, System.Windows.Controls.Primitives.PlacementMode.Bottom, new IconAndMessage(Jalvador.SharedLibrary.Themes.IconSet.ProhibitedIcon24, content));
        }
        #endregion

        #region [EC_EXTENDItem:ItemContextMenu^Guided_File_Validate-Text]
        /// <summary>
        /// Validation is delegated to the item. A sender that is not a MenuItem, or a DataContext
        /// that is not an EC_EXTENDItem, does nothing.
        /// </summary>
        private void OnValidate_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            EC_EXTENDItem item = menuItem?.DataContext as EC_EXTENDItem;

            if (item != null)
            {
                item.Validate();
            }
        }
        #endregion

        #region [EC_EXTENDItem:ItemContextMenu^Guided_File_MergeFile-Text]
        public static readonly RoutedUICommand Cmd_MergeFile = new RoutedUICommand(Localizable.StrMergeFile_, "Cmd_MergeFile", _myType);

        /// <summary>
        /// The merge command is enabled when either export capability is enabled for EC_EXTEND
        /// items.
        /// </summary>
        private void Cmd_MergeFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.ProjectExport2) ||
                           EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanExport);
        }

        /// <summary>
        /// The merge runs in stages: load and validate the item, load and validate the file to
        /// merge, merge into the item's model, offer to consolidate duplicates, then save, transfer
        /// and reload. With disableNotifications true, validation and merge errors become an
        /// ApplicationException instead of a dialog. With validate false, load errors are ignored,
        /// but merge errors are always checked. The duplicates prompt appears either way.
        /// </summary>
        public static void MergeFileCore(IMainWindow mw, EC_EXTENDItem item, string mergeWith, bool disableNotifications = false, bool validate = true,
            bool forceOverwrite = false)
        {
            // One list collects problems for each stage in turn. It is cleared before every new
            // stage so a check sees only that stage's entries.
            List<ICompileCheckEntry> problems = new List<ICompileCheckEntry>();
            EC_EXTENDContentModel model = item.LoadModelAndValidate(problems);
            EC_EXTENDContentModel modeItem;

            if (validate == true)
            {
                if (problems.Any(p => p.Type == CompileCheckEntryType.Error))
                {
                    if (disableNotifications == true)
                    {
                        throw new ApplicationException(string.Format(Strings.StrValidationOf_0_FileFailed_MakeSure___, "EC_EXTEND"));
                    }
                    else
                    {
                        FrameworkElement validationDetails = CreateValidationDetailsControl(problems);
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Strings.StrValidationFailed,
                                          string.Format(Strings.StrValidationOf_0_FileFailed_MakeSure___, "EC_EXTEND"),
                                          validationDetails);
                        return;
                    }
                }
            }

            // Clearing here keeps entries from the item's own load from being counted against the
            // merge file. This matters when validate is false and the first load reported errors
            // that were not acted on.
            problems.Clear();
            modeItem = EC_EXTENDContentModel.LoadAndValidate(mergeWith, problems);

            if (validate == true)
            {
                if (problems.Any(p => p.Type == CompileCheckEntryType.Error))
                {
                    if (disableNotifications == true)
                    {
                        throw new ApplicationException(string.Format(Strings.StrValidationOf_0_FileFailed_MakeSure___, Path.GetFileName(mergeWith)));
                    }
                    else
                    {
                        FrameworkElement validationDetails = CreateValidationDetailsControl(problems);
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Strings.StrValidationFailed,
                                          string.Format(Strings.StrValidationOf_0_FileFailed_MakeSure___, Path.GetFileName(mergeWith)),
                                          validationDetails);
                        return;
                    }
                }
            }

            problems.Clear();
            // The loaded model is changed in place. forceOverwrite is passed through to control
            // how conflicting entries are merged.
            model.Merge(modeItem, problems, forceOverwrite);
            if (problems.Any(p => p.Type == CompileCheckEntryType.Error))
            {
                if (disableNotifications == true)
                {
                    // The exception text is the heading followed by one CRLF-separated line for
                    // each error's Info; warnings are left out. For example, two errors and one
                    // warning give the heading plus two lines.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format(Localizable.StrFollowingProblemsWereFoundWhileMerging_0_File_, Path.GetFileName(mergeWith)));
                    foreach (ICompileCheckEntry p in problems)
                    {
                        if (p.Type == CompileCheckEntryType.Error)
                        {
                            sb.Append("\r\n");
                            sb.Append(p.Info);
                        }
                    }

                    throw new ApplicationException(sb.ToString());
                }
                else
                {
                    string title = string.Format(Localizable.StrFollowingProblemsWereFoundWhileMerging_0_File_, Path.GetFileName(mergeWith));
                    FrameworkElement validationDetails = CreateProblemsControl(problems, title);
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Localizable.StrMergeFailed, validationDetails);
                    return;
                }

            }

            // Duplicates are looked for in the merged model. The prompt defaults to CustomButton2,
            // "keep duplicated". Button labels map in array order, so only choosing Consolidate,
            // which is CustomButton1, changes the model.
            EC_EXTENDContentModel.Duplications duplications = new EC_EXTENDContentModel.Duplications();
            model.FindDuplications(duplications);
            if (duplications.Any())
            {
                EC_EXTEND_DuplicationsControl uc = new EC_EXTEND_DuplicationsControl();
                uc.Duplications = duplications;

                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mw.Window, Localizable.StrConsolidateDuplicatedEntriesAfterMerge, uc,
                    new[] { Localizable.StrConsolidate, Localizable.StrKeepDuplicated },
                    TaskDialogResult.CustomButton2) == TaskDialogResult.CustomButton1)
                {
                    model.ConsolidateDuplications(duplications);
                }
            }

            // Saving happens whether or not duplicates were consolidated. The merged model is
            // always written and transferred at this point.
            SaveModelAndReloadOpenEditor(mw, item, model);

            // Errors have already returned or thrown, so problems now holds only non-error merge
            // entries. Warnings get the "with warnings" message plus details. Other entries get
            // the plain success message plus details. An empty list gets the plain message alone.
            if (disableNotifications == false)
            {
                if (problems.Any(p => p.Type == CompileCheckEntryType.Warning))
                {
                    FrameworkElement validationDetails = CreateProblemsControl(problems, null);
                    MPMessageBox.Show(MPMessageBox.Outlook.Information, mw.Window, Localizable.StrMergeSucceeded,
                                      string.Format(Localizable.StrMergeOf_0_FileWasSuccessful_WithSomeWarningMessages_, Path.GetFileName(mergeWith)),
                                      validationDetails);
                }
                else if (problems.Any())
                {
                    FrameworkElement validationDetails = CreateProblemsControl(problems, null);
                    MPMessageBox.Show(MPMessageBox.Outlook.Information, mw.Window, Localizable.StrMergeSucceeded,
                                      string.Format(Localizable.StrMergeOf_0_FileWasSuccessful_, Path.GetFileName(mergeWith)),
                                      validationDetails);
                }
                else
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Information, mw.Window, Localizable.StrMergeSucceeded,
                                      string.Format(Localizable.StrMergeOf_0_FileWasSuccessful_, Path.GetFileName(mergeWith)));
                }
            }
        }

        /// <summary>
        /// The item is checked before a file is picked, so the user is not asked for a file to
        /// merge into a model that fails validation. PrepareForProjectCheck can cancel the command.
        /// MergeFileCore then reloads and revalidates the item with default options: validation on,
        /// notifications on, no forced overwrite.
        /// </summary>
        private void Cmd_MergeFile_Execute(object sender, RoutedEventArgs e)
        {
            IMainWindow mw = MPSingletons.MainWindow;
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                MenuItem menuItem = sender as MenuItem;
                EC_EXTENDItem item = menuItem?.DataContext as EC_EXTENDItem;

                if (item == null)
                {
                    return;
                }

                UserCancelEventArgs args = new UserCancelEventArgs();
                item.PrepareForProjectCheck(args);
                if (args.Cancel == true)
                {
                    return;
                }

                List<ICompileCheckEntry> problems = new List<ICompileCheckEntry>();
                item.LoadModelAndValidate(problems);

                if (problems.Any(p => p.Type == CompileCheckEntryType.Error))
                {
                    FrameworkElement validationDetails = CreateValidationDetailsControl(problems);
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Strings.StrValidationFailed,
                                      string.Format(Strings.StrValidationOf_0_FileFailed_MakeSure___, "EC_EXTEND"),
                                      validationDetails);
                    return;
                }

                // The picker offers text, XML and all files, defaults to the XML extension and
                // allows one file. Any ShowDialog result other than true, whether false or null,
                // ends the command.
                FileOpenDialog ofd = new FileOpenDialog("TXT");
                ofd.Title = Localizable.StrSelectFileToMerge;
                ofd.Filter = $"{Strings.StrTextFiles}|*.TXT|{Strings.StrXMLFiles}|*.XML|{Strings.FilterAllFiles}";
                ofd.DefaultExt = "XML";
                ofd.Multiselect = false;
                if (ofd.ShowDialog(mw.Window) != true)
                {
                    return;
                }

                MergeFileCore(mw, item, ofd.FileName);
            });
        }
        #endregion

        #region [EC_EXTENDItem:ItemContextMenu^Guided_File_Consolidate_Similar_Entries-Text]
        public static readonly RoutedUICommand Cmd_ConsolidateDuplicates = new RoutedUICommand(Localizable.StrConsolidateDuplicatedEntries___,
                                                                                               "Cmd_ConsolidateDuplicates", _myType);

        /// <summary>
        /// Consolidation is enabled only by the Convert capability of the EC_EXTEND descriptor.
        /// </summary>
        private void Cmd_ConsolidateDuplicates_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.Convert);
        }

        /// <summary>
        /// This uses the same preparation and validation as the merge command, but no second file.
        /// With no duplicates, an information message is shown and nothing is saved. With
        /// duplicates, the model is saved, transferred and reloaded only when the user chooses
        /// Consolidate.
        /// </summary>
        private void Cmd_ConsolidateDuplicates_Execute(object sender, RoutedEventArgs e)
        {
            IMainWindow mw = MPSingletons.MainWindow;
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                MenuItem menuItem = sender as MenuItem;
                EC_EXTENDItem item = menuItem?.DataContext as EC_EXTENDItem;

                if (item == null)
                {
                    return;
                }

                UserCancelEventArgs args = new UserCancelEventArgs();
                item.PrepareForProjectCheck(args);
                if (args.Cancel == true)
                {
                    return;
                }


                List<ICompileCheckEntry> problems = new List<ICompileCheckEntry>();
                EC_EXTENDContentModel modelItem = item.LoadModelAndValidate(problems);

                if (problems.Any(p => p.Type == CompileCheckEntryType.Error))
                {
                    FrameworkElement validationDetails = CreateValidationDetailsControl(problems);
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, mw.Window, Strings.StrValidationFailed,
                                      string.Format(Strings.StrValidationOf_0_FileFailed___, "EC_EXTEND"),
                                      validationDetails);
                    return;
                }

                EC_EXTENDContentModel.Duplications duplications = new EC_EXTENDContentModel.Duplications();
                modelItem.FindDuplications(duplications);

                if (duplications.Any())
                {
                    EC_EXTEND_DuplicationsControl uc = new EC_EXTEND_DuplicationsControl();
                    uc.Duplications = duplications;

                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mw.Window, Localizable.StrConsolidateDuplicatedEntries, uc,
                        new[] { Localizable.StrConsolidate, Localizable.StrKeepDuplicated }, TaskDialogResult.CustomButton2) != TaskDialogResult.CustomButton1)
                    {
                        return;
                    }

                    modelItem.ConsolidateDuplications(duplications);

                    SaveModelAndReloadOpenEditor(mw, item, modelItem);
                }
                else
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Information, mw.Window, Localizable.StrConsolidateDuplicatedEntries,
                                      Localizable.StrNoSimilarEntriesThatAreCandidatesForConsolidationWereFound_);
                }
            });
        }
        #endregion

        #region [EC_EXTENDItem:ItemContextMenu^Guided_File_MergeFile-Text]
        /// <summary>
        /// This refreshes any document already open for the item. A text editor reloads the item's
        /// content by unloading and then loading. A guided editor holding a different model
        /// instance is captured as hibernated content, closed and reopened, so it rebuilds from the
        /// saved data. If its model is the same instance, the editor is left as is.
        /// </summary>
        public static void ReloadOpenEditor(IMainWindow mw, EC_EXTENDItem item, EC_EXTENDContentModel modelItem)
        {
            IDocumentContainer container = mw.HasOpenedDocumentFor(item);

            if (container != null)
            {
                EC_EXTENDXmlTextEditorControl asTextEditor = container.Content as EC_EXTENDXmlTextEditorControl;
                if (asTextEditor != null)
                {
                    if (asTextEditor.Item == item)
                    {
                        asTextEditor.TextEditor.UnloadContent();
                        asTextEditor.TextEditor.LoadContent(item);
                    }
                }

                // The two editor casts are checked separately, so whichever editor type the
                // container holds is handled.
                EC_EXTENDGuidedEditorControl asGuidedEditor = container.Content as EC_EXTENDGuidedEditorControl;
                if (asGuidedEditor != null)
                {
                    if (asGuidedEditor.Item == item && (asGuidedEditor.Model != modelItem))
                    {
                        EC_EXTENDGuidedEditorControl.Hibernated hibContent = new EC_EXTENDGuidedEditorControl.Hibernated(asGuidedEditor);
                        asGuidedEditor.Container.Close();
                        mw.OpenDocumentContent(hibContent);
                    }
                }
            }
        }

        /// <summary>
        /// The model is written to the item's file first. The transfer flag asks that the transfer
        /// not store the file again. A failed transfer is only logged, with the error string or a
        /// formatted fallback, and the open editor is reloaded regardless.
        /// </summary>
        private static void SaveModelAndReloadOpenEditor(IMainWindow mw, EC_EXTENDItem item, EC_EXTENDContentModel modelItem)
        {
            modelItem.Save(item.FileNameAndPath);
            TransferToControllerContext transferContext = new TransferToControllerContext(TransferToControllerFlags.TransferWithoutStoreToFile);
            if (mw.Controller.TransferToController(item, transferContext) == false)
            {
                Logger.LogMessage(LogMessageType.Error, transferContext.error?.ErrorString ??
                                                        string.Format(Strings.StrFailedToTransfer_0_ToController, item.ItemName));
            }

            ReloadOpenEditor(mw, item, modelItem);
        }

        /// <summary>
        /// This is the problems view with the standard validation-problems title.
        /// </summary>
        private static FrameworkElement CreateValidationDetailsControl(List<ICompileCheckEntry> problems)
        {
            return CreateProblemsControl(problems, Strings.StrValidationProblems_);
        }

        /// <summary>
        /// Each call creates a new element tree from the shared data template. The problems list
        /// becomes its DataContext and the title goes into Tag; a null title is allowed, as the
        /// merge success messages pass one.
        /// </summary>
        private static FrameworkElement CreateProblemsControl(List<ICompileCheckEntry> problems, string title)
        {
            FrameworkElement validationDetails = (EtherCATResourceDictionary.Instance["dt" + "ValidatateOrMergeProblems"] as DataTemplate).LoadContent() as FrameworkElement;
            validationDetails.DataContext = problems;
            validationDetails.Tag = title;

            return validationDetails;
        }
        #endregion

        #region [ENIFileItem::DescriptorCommand],[EC_EXTENDItem::DescriptorCommand]
        /// <summary>
        /// The command copies a text project item. It needs a real project, a controller, an
        /// uncancelled PrepareForProjectCheck and the default text descriptor. The user picks a
        /// name, storage and group, and the ref parameters return those choices. The copy is loaded
        /// from the original file, added to the project, transferred and saved. If anything throws,
        /// the added item is removed from the project again.
        /// </summary>
        private void Cmd_ProgramCopy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TextProjectItemBase item = e.Parameter as TextProjectItemBase;
            if (item == null)
            {
                return;
            }

            IProject project = item.Project;
            if (project == null || !project.IsProject)
            {
                return;
            }

            IController controller = MPSingletons.Controller;
            if (controller == null)
            {
                return;
            }

            UserCancelEventArgs args = new UserCancelEventArgs();
            item.PrepareForProjectCheck(args);
            if (args.Cancel == true)
            {
                return;
            }

            IProjectItemDescriptor descriptor = TextProjectItemBase.DefaultTextDescriptor;
            if (descriptor == null)
            {
                return;
            }

            string name = item.DisplayName;
            // Storage starts as the source item's value and may be changed by the selection dialog
            // through the ref parameter.
            ProgramStorage_t? Tstorage = item.Storage;
            // The group selection starts at the source item's group and is updated by the dialog.
            SelectItemGroupInfo tGroup = new SelectItemGroupInfo(true, item.Group);

            IMainWindow mw = MPSingletons.MainWindow;

            if (!mw.SelectItemNameUI((sender as MenuItem).Parent.GetTreeViewItemHeaderFromContextMenu(), string.Format(Strings.StrCopy_0_, item.DisplayName),
                                   ref name, new List<IItemDescriptorBase>() { descriptor }, ref Tstorage, true, tGroup))
            {
                return;
            }
            IProjectItem addedItem = null;

            try
            {
                // The value returned by LoadProjectItem is disposed once the new item has been
                // added to the project.
                using (descriptor.LoadProjectItem(mw.Project, name, Tstorage, item.FileNameAndPath, out addedItem))
                {
                    project.AddItem(addedItem, tGroup);
                }

                // The transfer scope uses the RAM mask only for RamStorage; every other storage
                // value maps to the Flash mask.
                using (controller.BeginTransfer(null, true,
                                        addedItem.Storage == ProgramStorage_t.RamStorage ? StorageMask.RamStorage : StorageMask.FlashStorage))
                {
                    TransferToControllerContext context = new TransferToControllerContext(TransferToControllerFlags.OfferSaveImmediately);
                    if (controller.TransferToController(addedItem, context) == false)
                    {
                        Logger.LogMessage(LogMessageType.Error, context.error?.ErrorString ?? string.Format(Strings.StrFailedToTransfer_0_ToController, addedItem.ItemName));
                    }
                }

                if (project.IsProject)
                {
                    // Only the programs component of the project is written to the project file.
                    project.SaveContentToFile(project.FileName, ProjectComponent.Programs);
                }
            }
            catch (Exception)
            {
                // The rollback removes the project item only if the name now resolves to the item
                // this command added, so an existing item with the same name stays. A failed
                // removal is logged as a system error, and the original exception is not shown or
                // rethrown.
                if (project.FindItemByName<IProjectItem>(name) == addedItem)
                {
                    try
                    {
                        project.RemoveItem(addedItem);
                    }
                    catch (Exception ex2)
                    {
                        Logger.LogMessage(LogMessageType.SystemError, ex2.Message, ex2);
                    }
                }
            }
        }

        /// <summary>
        /// Enablement requires the command parameter to be a TextProjectItemBase whose own
        /// descriptor has the Copy capability.
        /// </summary>
        private void Cmd_ProgramCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TextProjectItemBase item = e.Parameter as TextProjectItemBase;
            if (item == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.Copy);
        }
        #endregion

        #region [ENIFileItem:ItemContextMenu^Global_File_Edit_In_Text_Editor-ToolbarPart, ENIFileItem:ItemContextMenu^Global_File_EditInTextEditor-Text]
        private void Cmd_OpenPage_Execute(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion

        #endregion

        #region [EC_EXTEND::Styles]
        /// <summary>
        /// Each access looks up the resource key on the shared instance. The 'as' cast returns null
        /// when the key is missing or the resource is not a Style. EC_EXTEND and ENI items each
        /// have a plain style and an in-package style.
        /// </summary>
        public static Style StyleEC_EXTEND => Instance["sEC_EXTENDItem"] as Style;
        public static Style StyleEC_EXTEND_InPackage => Instance["sEC_EXTENDItemInPackage"] as Style;

        public static Style StyleENI => Instance["sENIItem"] as Style;
        public static Style StyleENI_InPackage => Instance["sENIItemInPackage"] as Style;
        #endregion
    }
}
