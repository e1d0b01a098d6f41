using System;
using System.Data;
using ConnectionState = Jalvador.SharedLibrary.ConnectionState;
using System.Xml.Linq;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.VisualBasic;

using MessageBox=Jalvador.SharedLibrary.MPMessageBox;
using Pelrorix.Windows.Controls;
using System.Windows.Interop;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

using Jalvador.MotionPerfect.ProjectCheck;

using AvalonDock.Layout;

namespace Jalvador.MotionPerfect
{
    using WEX = Jalvador.SharedLibrary;



    /// <summary>
    /// Represents the main window of MotionPerfect.
    /// </summary>
    /// <seealso cref="Jalvador.Themes.TWindow" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    /// <seealso cref="AvalonDock.Layout.ILayoutUpdateStrategy" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    /// <seealso cref="Jalvador.SharedLibrary.IMainWindow" />
    /// <seealso cref="Jalvador.SharedLibrary.IComponentHost" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class MainWindow : Jalvador.Themes.TWindow, System.ComponentModel.INotifyPropertyChanged, AvalonDock.Layout.ILayoutUpdateStrategy, System.Windows.Markup.IComponentConnector, Jalvador.SharedLibrary.IMainWindow, Jalvador.SharedLibrary.IComponentHost
    {
        static MainWindow _instance;
        /// <summary>
        /// Gets the instance of the <see cref="MainWindow"/>.
        /// </summary>
        public static MainWindow Instance { get { return _instance; } }

        /// <summary>
        /// Item contents manager
        /// </summary>
        /// <seealso cref="Jalvador.SharedLibrary.IItemContentsManager" />
        private partial class ItemContentsManagerImpl : Jalvador.SharedLibrary.IItemContentsManager
        {

            /// <summary>
            /// Deserializes the specified item.
            /// </summary>
            /// <param name="item">The source item.</param>
            public void Deserialize(Jalvador.SharedLibrary.IDocumentControl item)
            {
                IDocumentContentSerializer serializer = GetSerializerFor(item);
                if (serializer != null)
                {
                    // The shared registry is applied first and the user registry second with the
                    // user flag set, so user settings are read after the shared ones for the same
                    // item. Either registry may be null, and then that pass is skipped.
                    if (_instance.XmlRegistry != null)
                        serializer.Deserialize(_instance.XmlRegistry, item, false);

                    if (_instance.XmlUserRegistry != null)
                        serializer.Deserialize(_instance.XmlUserRegistry, item, true);
                }
            }


        }

        /// <summary>
        /// Toolbar position manager.
        /// </summary>
        /// <seealso cref="Jalvador.SharedLibrary.IToolBarPositionService" />
        private class ToolBarPositionService : Jalvador.SharedLibrary.IToolBarPositionService
        {
            private MainWindow _instance;

            // Toolbar file settings token.
            private const string _keyToolBarSettings = "ToolBarSettings";
            // XML content token
            private const string _keyContent = "Content";
            // Band token
            private const string _keyBand = "Band";
            // BandIndex token
            private const string _keyBandIndex = "BandIndex";

            private Jalvador.SharedLibrary.IToolBarContainer _restoringContainer;

            /// <summary>
            /// Initializes a new instance of the <see cref="ToolBarPositionService"/> class.
            /// </summary>
            /// <param name="instance">The main window instance.</param>
            public ToolBarPositionService(MainWindow instance)
            {
                _instance = instance;
            }

            /// <summary>
            /// Stores the position to XML.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="toolbar">The toolbar.</param>
            /// <returns></returns>
            private XElement StorePositionToXml(string key, ToolBar toolbar)
            {
                return new XElement(key,
                    new XAttribute(_keyBand, toolbar.Band),
                    new XAttribute(_keyBandIndex, toolbar.BandIndex));
            }

            /// <summary>
            /// Restores the position from XML.
            /// </summary>
            /// <param name="parent">The parent element from which to restore the information.</param>
            /// <param name="key">The key.</param>
            /// <param name="toolbarInstance">The toolbar instance.</param>
            private void RestorePositionFromXml(XElement parent, string key, ToolBar toolbarInstance)
            {
                XElement toolbarElement = parent.Element(key);
                if (toolbarElement != null)
                {
                    XAttribute attrib = toolbarElement.Attribute(_keyBand);
                    // Each attribute is applied only if it is present and parses as an integer, so
                    // a missing or corrupt value leaves that toolbar property as it is.
                    int value = 0;
                    if (attrib != null && Int32.TryParse(attrib.Value, out value))
                        toolbarInstance.Band = value;

                    attrib = toolbarElement.Attribute(_keyBandIndex);
                    if (attrib != null && Int32.TryParse(attrib.Value, out value))
                        toolbarInstance.BandIndex= value;
                }

            }




            /// <summary>
            /// Stores the toolbar position.
            /// </summary>
            /// <param name="toolbar">The toolbar container.</param>
            public void StoreToolBarPosition(Jalvador.SharedLibrary.IToolBarContainer toolbar)
            {
                // StoreToolBarPosition is skipped while this container is being restored, because
                // setting Band and BandIndex during a restore can raise position changes that
                // would write half-restored values back over the stored settings.
                if (_restoringContainer == toolbar) 
                    return;

                if (_instance.XmlUserRegistry!=null)
                {
                    // Settings are kept per container under "ToolBarSettings_" plus the container
                    // key. For example, a container with key Main is stored as
                    // ToolBarSettings_Main.
                    string id = _keyToolBarSettings + "_" + toolbar.Key;

                    XElement content = new XElement(_keyContent);
                    // One child element is written per toolbar, named by its toolbar name, holding
                    // its Band and BandIndex. Toolbar names must therefore be valid XML element
                    // names.
                    foreach (string name in toolbar.ToolBarNames)
                    {
                        content.Add(StorePositionToXml(name, toolbar[name]));
                    }

                    _instance.XmlUserRegistry.SetXmlContent(id, content);
                }
            }

            /// <summary>
            /// Restores the toolbar position.
            /// </summary>
            /// <param name="toolbar">The toolbar.</param>
            public void RestoreToolBarPosition(Jalvador.SharedLibrary.IToolBarContainer toolbar)
            {
                try
                {
                    // Marks the container as being restored so that StoreToolBarPosition ignores
                    // it until the finally block clears the mark, even if reading the settings
                    // throws.
                    _restoringContainer = toolbar;
                    if (_instance.XmlUserRegistry != null)
                    {
                        string id = _keyToolBarSettings + "_" + toolbar.Key;
                        XElement toolbarElement = _instance.XmlUserRegistry.GetXmlContent(id);
                        if (toolbarElement != null)
                        {
                            XElement content = toolbarElement.Element(_keyContent);
                            if (content != null)
                            {
                                // Only toolbars currently in the container are restored. Stored
                                // entries for toolbars it no longer has are ignored, and new
                                // toolbars keep their defaults.
                                foreach (string name in toolbar.ToolBarNames)
                                {
                                    RestorePositionFromXml(content, name, toolbar[name]);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    _restoringContainer = null;
                }
            }


        }
        #region Private Classes

        /// <summary>
        /// Boot mode command
        /// </summary>
        /// <seealso cref="Jalvador.CommunicationsLibrary.Command" />
        private class BootModeCommand : Command
        {
            public static bool IsInBootMode(Controller controller, ICommunicationsContext oc)
            {
                if (controller.ConnectionState >= ConnectionState.Connected)
                {
                    // The command is sent only to refresh the queue's state. Its reply is not
                    // used, and the boot mode flag is read from the queue afterwards.
                    Command.Execute(
                        controller.CommandQueue,
                        Channel_t.channelDefault,
                        "?VERSION",
                        oc);


                    return controller.CommandQueue.IsInBootMode;
                }

                // A controller that is not connected is reported as not in boot mode.
                return false;
            }

            /// <summary>
            /// Resets the controller (EX, always on channel 0); the controller restarts and drops the
            /// connection.
            /// </summary>
            public static bool ExecuteBootModeCommand(Controller controller, ICommunicationsContext oc)
            {
                return EX.Execute(controller.CommandQueue, oc);
            }
        }

        /// <summary>
        /// ComponentsToLoad scope utility.
        /// </summary>
        /// <seealso cref="System.IDisposable" />
        private class ComponentsToLoadScopeHelper : IDisposable
        {
            private MainWindow _mw;

            /// <summary>
            /// Initializes a new instance of the <see cref="ComponentsToLoadScopeHelper"/> class.
            /// </summary>
            /// <param name="mw">The Main window.</param>
            public ComponentsToLoadScopeHelper(MainWindow mw)
            {
                _mw = mw;
            }


            /// <summary>
            /// Performs the required operation to end usage of this utility.
            /// </summary>
            public void Dispose()
            {
                // Casting -1 to ProjectComponent sets every bit of the value, so leaving the scope
                // goes back to loading all components whatever subset was chosen inside it.
                _mw.ComponentsToLoad = unchecked((ProjectComponent)(-1));
            }
        }

        /// <summary>
        /// Project load failure handler
        /// </summary>
        /// <seealso cref="Project.ProjectLoadFailureHandler" />
        private class ProjectLoadFailureHandler : Project.ProjectLoadFailureHandler
        {
            private MainWindow _mainWindow;

            private ProjectCreateMethod _createMethod;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProjectLoadFailureHandler"/> class.
            /// </summary>
            /// <param name="mw">The mw.</param>
            public ProjectLoadFailureHandler(MainWindow mw, ProjectCreateMethod createMethod)
            {
                if (mw == null)
                    throw new ArgumentNullException("mw");

                _mainWindow = mw;
                _createMethod = createMethod;
            }

            /// <summary>
            /// Resolves a situation when a project item failed to load from file.
            /// </summary>
            /// <param name="project">The project.</param>
            /// <param name="itemName">Name of the unloaded item.</param>
            /// <param name="type">The type of the unloaded item.</param>
            /// <param name="failureMessage">Failure information.</param>
            /// <returns>
            /// Returns <c>true</c> when the problem is resolved.
            /// </returns>
            /// <exception cref="OperationCanceledException">Project load cancel by user.</exception>
            public override bool ProjectItemLoadFailureHandler(Project project, string itemName, ProgramType_t type, string failureMessage)
            {
                UIExtensions.ExecuteInUIContext(_mainWindow, () =>
                {
                    TaskDialog dlg = new TaskDialog();
                    dlg.TaskDialogWindow.Title = LocalResources.StringTable.TitleLoadFailure;
                    dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                    dlg.TaskDialogWindow.ShowInTaskbar = false;
                    dlg.TaskDialogWindow.Owner = _mainWindow;
                    dlg.Header = LocalResources.StringTable.StrItemInTheProjectFailedToLoad;
                    MessageBox.SetOutlook(dlg, MessageBox.Outlook.Default);
                    dlg.Detail = null;
                    // The dialog is given both a WPF Owner and a native parent handle so it stays
                    // modal over the main window. This runs inside ExecuteInUIContext because the
                    // handler may be called from a loader thread.
                    dlg.ParentWindowHandle = new WindowInteropHelper(_mainWindow).Handle;
                    dlg.TaskDialogButton = TaskDialogButton.None;

                    string failureText = string.Format(LocalResources.StringTable.StrItem_0_FailedDueTo_1_, itemName, failureMessage);
                    ProjectLoadFailuresContent content = new ProjectLoadFailuresContent(dlg.TaskDialogWindow, failureText);
                    dlg.Content = content;

                    dlg.Show();
                    
                    // The load is cancelled unless the dialog returned true and the user chose to
                    // continue. Throwing OperationCanceledException aborts the whole project load,
                    // so the method returns true only when loading should go on.
                    if (dlg.TaskDialogWindow.DialogResult != true || !content.ContinueLoad)
                        throw new OperationCanceledException();

                });

                return true;
            }

            /// <summary>
            /// Resolves a situation when an unsupported project item is found while loading the project.
            /// </summary>
            /// <param name="project">The project.</param>
            /// <param name="itemName">Name of the project item that failed to load.</param>
            /// <param name="itemType">Type of the project item that failed to load.</param>
            /// <param name="message">The failure message.</param>
            /// <param name="allowLoading">Indicates whether loading may continue with the item kept.</param>
            /// <param name="removeProjectItem">If set to <c>true</c> then project item shall be removed.</param>
            /// <returns>
            /// Returns <c>true</c> when the problem is resolved.
            /// </returns>
            /// <exception cref="System.OperationCanceledException">Project load cancel by user.</exception>
            public override bool ProjectItemUnsupportedHandler(Project project, string itemName, string itemType, string message, bool allowLoading, out bool removeProjectItem)
            {
                // The out parameter must be assigned on every path, including when the lambda
                // throws. The local copy exists because a lambda cannot capture an out parameter,
                // so the result is copied back after the UI call returns.
                bool userSelectedToRemoveProjectItem = removeProjectItem = false;

                UIExtensions.ExecuteInUIContext(_mainWindow, () =>
                {
                    string errorMessage = string.IsNullOrEmpty(message)
                                            ? string.Format(LocalResources.StringTable.StrItem_0_IsOfUnsupportedItemType_1_, itemName, itemType) 
                                            : message;
                    // For the case when we want to create a project after loading
                    // from the controller check if we actually recognized this item
                    // and if we can include it in the project. 
                    // If so just fall through the code that will ask the user 
                    // to remove it from the list, as for saving the project this 
                    // would be desired option
                    IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.GetDescriptorByType(itemType, itemName);
                    // An item counts as supported only when a descriptor is found for its type and
                    // name and that type is supported by the current controller. If no descriptor
                    // is found, the dialog treats the item as unknown.
                    bool isSupported = descriptor!= null && RegistryProjectItemDescriptors.IsSupportedType(descriptor.Type, TargetController);
                    // When the project is being loaded onto the controller, an item the target
                    // controller cannot take is a hard failure, not a question for the user. An
                    // ApplicationException is thrown with the message before any dialog is shown.
                    if (_createMethod == ProjectCreateMethod.LoadOntoController && !isSupported)
                    {
                        throw new ApplicationException(errorMessage);
                    }

                    TaskDialog dlg = new TaskDialog();
                    // A supported item type gets the "cannot be part of project" wording and a
                    // note that it will be removed. Otherwise the generic unsupported-item wording
                    // is used and the note is empty.
                    dlg.TaskDialogWindow.Title = isSupported ? LocalResources.StringTable.TitleItemCanNotBePartOfProject : LocalResources.StringTable.TitleUnsupportedItemFound;
                    dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                    dlg.TaskDialogWindow.ShowInTaskbar = false;
                    dlg.TaskDialogWindow.Owner = _mainWindow;
                    dlg.Header = isSupported ? string.Format(LocalResources.StringTable.StrProjectCanNotContainItemsOfType_0_, itemType) : LocalResources.StringTable.StrItemInTheProjectIsOfUnknownOrUnsupportedType;
                    MessageBox.SetOutlook(dlg, MessageBox.Outlook.Default);
                    dlg.Detail = null;
                    dlg.ParentWindowHandle = new WindowInteropHelper(_mainWindow).Handle;
                    dlg.TaskDialogButton = TaskDialogButton.None;

                    ProjectItemUnsupportedContent content = new ProjectItemUnsupportedContent(dlg.TaskDialogWindow, errorMessage,
                        isSupported ? LocalResources.StringTable.StrItemWillBeRemovedFromProject : string.Empty, allowLoading);
                    dlg.Content = content;

                    dlg.Show();

                    // Closing the dialog, or any result other than true, cancels just like the
                    // Cancel action. The OperationCanceledException raised here is how the project
                    // load learns the user cancelled.
                    if (dlg.TaskDialogWindow.DialogResult != true || content.Action == ProjectItemUnsupportedContent.UnsupportedItemAction.Cancel)
                    {
                        throw new OperationCanceledException();
                    }
                    userSelectedToRemoveProjectItem = content.Action == ProjectItemUnsupportedContent.UnsupportedItemAction.Remove;
                });

                removeProjectItem = userSelectedToRemoveProjectItem;
                return true;
            }

            public override bool PackageDamagedHandler(Project project, ItemGroupPackage package)
            {
                bool canContinue = false;
                UIExtensions.ExecuteInUIContext(_mainWindow, () =>
                {
                    // Only Yes lets loading continue. No, Cancel and closing the dialog all give
                    // false, and No is the default button.
                    canContinue = MessageBox.Show(MessageBox.Outlook.Question, _mainWindow,
                        string.Format(LocalResources.StringTable.StrPackage_0_IsDamaged, package.DisplayName),
                        LocalResources.StringTable.StrWouldYouLikeToRemoveTheDamagedPackageFromProject_, 
                        TaskDialogButton.YesNoCancel, TaskDialogResult.No, true) == TaskDialogResult.Yes;
                });
                return canContinue;
            }

            /// <summary>
            /// Support checks are made against the controller the main window is using when the
            /// handler runs, not one captured at construction.
            /// </summary>
            public override IController TargetController 
            { 
                get { return _mainWindow.Controller; }
            }
        }

        /// <summary>
        /// Project save validator
        /// </summary>
        private class SaveArchiveValidator
        {
            private System.EventHandler<ProjectValidationEventArgs> _defaultValidator;
            private IProject _project;
            private bool _isArchive;

            private SaveArchiveValidator(System.EventHandler<ProjectValidationEventArgs> defaultValidator, IProject project, bool isArchive)
            {
                _defaultValidator = defaultValidator;
                _project = project;
                _isArchive = isArchive;
            }

            /// <summary>
            /// Create a validator for project save options.
            /// </summary>
            /// <param name="defaultValidator">Any default validators supplied by project save.</param>
            /// <param name="project">The project.</param>
            /// <param name="isArchive">Indicates whether we save a project or a project archive.</param>
            /// <returns></returns>
            public static System.EventHandler<ProjectValidationEventArgs> CreateValidator(System.EventHandler<ProjectValidationEventArgs> defaultValidator, IProject project, bool isArchive)
            {
                return new System.EventHandler<ProjectValidationEventArgs>
                    (new SaveArchiveValidator(defaultValidator, project, isArchive).ValidateSaveArchiveProject);
            }

            /// <summary>
            /// Validates the save archive project.
            /// </summary>
            /// <param name="sender">The event source.</param>
            /// <param name="e">The e.</param>
            private void ValidateSaveArchiveProject(object sender, ProjectValidationEventArgs e)
            {
                // Any default validator runs first, so its issues come before the checks added
                // here.
                if (_defaultValidator != null)
                    _defaultValidator(sender, e);

                // Location checks are skipped when a project is being opened, because they apply
                // only to saving.
                if (!e.IsInReadMode && _project != null)
                {
                    string prjPath = Project.FolderFromFile(_project.FileName);
                    string selectedDir = Project.FolderFromFile(e.ProjectPath);

                    // Project and archive are in the same folder, this is not allowed
                    if (_isArchive && !string.IsNullOrEmpty(selectedDir) && (prjPath + System.IO.Path.DirectorySeparatorChar).StartsWith(selectedDir.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar))
                    {
                        e.AddIssue(LocalResources.StringTable.StrYouCanNotSaveABackupInItsContainingProjectFolder, true);
                    }

                    string progName = string.Empty;
                    // A project that is already loaded on a controller is reported as a blocking
                    // issue, naming the program when one is returned.
                    if (e.Project != null && e.Project.IsLoadedOnController(out progName))
                    {
                        if (string.IsNullOrEmpty(progName))
                            e.AddIssue(LocalResources.StringTable.StrProjectIsLoadedOnAController, true);
                        else
                            e.AddIssue(string.Format(LocalResources.StringTable.StrProjectIsLoadedOnAController_0_, progName), true);
                    }

                }
            }
        }
        #endregion

        /// <summary>
        /// Desktop layout saver
        /// </summary>
        /// <seealso cref="System.IDisposable" />
        private class DesktopLayoutSaver : IDisposable
        {

            private MainWindow _mw;
            /// <summary>
            /// Initializes a new instance of the <see cref="DesktopLayoutSaver"/> class.
            /// </summary>
            /// <param name="mw">The mw.</param>
            public DesktopLayoutSaver(MainWindow mw)
            {
                _mw = mw;

                // Saves the desktop layout before all documents are closed, so that Dispose can
                // bring it back.
                Project activeProject = _mw.Project;
                _mw.DesktopSave(activeProject);

                // Close other document windows
                Cmd_CloseAllDocuments.Execute(null, _mw);
            }

            public void Dispose()
            {
                if (_mw != null)
                {
                    Project activeProject = _mw.Project;
                    if (activeProject != null && activeProject.IsProject)
                    {
                        // The layout is reloaded only if a real project is still active when the
                        // scope ends. Otherwise the closed documents stay closed.
                        _mw.DesktopLoad(activeProject);
                    }
                }
            }
        }
    }
}
