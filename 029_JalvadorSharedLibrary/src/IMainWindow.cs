/*
 * Central window contract that plugins and editors use to reach the current controller, project,
 * project manager, registries and progress indicator. It opens, finds and tracks documents
 * (program editors and hibernated content) and tool windows, and controls whether tool windows
 * float. It shows child dialogs and the item naming dialogs. It raises events when a document
 * opens, active content or the active document changes, a controller is removed, or the desktop
 * resets or loads. Controller actions such as reset, deleting programs, saving remote project data
 * and resyncing the project go through it as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
    public interface IMainWindow : INotifyPropertyChanged, IComponentHost
    {
        string AppTitle { get; }
        IController Controller { get; }
        IProject Project { get; }
        IProjectManager ProjectManager { get; }
        IProgressIndicator Progress { get; }
        ToolsRegistry ToolsRegistry { get; }
        XmlRegistry XmlRegistry { get; }
        XmlRegistry XmlUserRegistry { get; }
        void DisplaySettingsPage<T>() where T : ISettingsPage;
        /// <summary>
        /// Unless the caller passes other values, the dialog closes on disconnect and opens centred
        /// on screen; the result is a nullable bool.
        /// </summary>
        bool? ShowChildDialog(FrameworkElement sender, Window dlg, bool closeOnDisconnect = true, WindowLocation windowLocation = WindowLocation.CenterScreen);
        bool? ShowTreeViewItemChildDialog(System.Windows.Controls.TreeViewItem sender, Window dlg, bool closeOnDisconnect = true);
        /// <summary>
        /// activate defaults to true and canUseAlternative to false, so an alternative editor is
        /// considered only when asked for.
        /// </summary>
        IDocumentControl OpenDocumentContent(IHibernatedContent hibernated, bool activate = true, bool canUseAlternative = false);
        IDocumentControl OpenProgramEditor(IItemBase item, EditorOpenArgs args = null, IHibernatedContent memo = null, bool canUseAlternative = false);
        IDocumentContainer FindDocumentContent(IHibernatedContent hibernated);
        event DocumentContentOpenedHandler DocumentContentOpened;
        IToolControl OpenToolWindow(ToolFactory factory, bool activate = true);
        /// <summary>
        /// Unlike the factory overload, this looks the tool up by name and takes a create flag that
        /// defaults to true.
        /// </summary>
        IToolControl OpenToolWindow(string toolName, bool activate = true, bool create = true);
        IToolControl FindToolWindow(string toolName);
        bool IsToolFloating(IToolControl toolControl);
        void SetToolFloating(IToolControl toolControl, bool floating);
        void AdjustFloatingWindowSizeToToolContent(IToolControl toolControl);
        void CloseToolWindow(IToolControl toolControl);
        /// <summary>
        /// itemName and itemStorage are passed by ref, so they carry current values in and the
        /// chosen values back out; canSelectStorage and the group info shape what the dialog
        /// offers.
        /// </summary>
        bool SelectItemNameUI(FrameworkElement sender, string title, ref string itemName, IList<IItemDescriptorBase> descriptorChain, ref ProgramStorage_t? itemStorage, bool canSelectStorage, SelectItemGroupInfo itemGroupInfo, WindowLocation windowLocation = WindowLocation.CenterOwner, NameDialog.NameCheckerDelegate nameCheckerDelegate = null);
        /// <summary>
        /// Same shape as SelectItemNameUI, plus the set of descriptors the user may pick from.
        /// </summary>
        bool SelectNewItemUI(FrameworkElement sender, string title, ref string itemName, IEnumerable<IItemDescriptorBase> possibleDescriptors, IList<IItemDescriptorBase> descriptorChain, ref ProgramStorage_t? itemStorage, bool canSelectStorage, SelectItemGroupInfo itemGroupInfo, WindowLocation windowLocation = WindowLocation.CenterOwner, NameDialog.NameCheckerDelegate nameCheckerDelegate = null);
        IDocumentContainer HasOpenedDocumentFor(object dataContext);
        event EventHandler ActiveContentChanged;
        object ActiveContent { get; set; }
        event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
        IDocumentContainer ActiveDocument { get; }
        void ForceActiveDocumentChanged();
        /// <summary>
        /// The thread that owns the window, for callers that must check thread affinity before
        /// touching UI.
        /// </summary>
        Thread OwningThread { get; }
        event ControllerRemovedHandle ControllerRemoved;
        void ShowRunnableCfgWindow(IRunnableItem selectedProgram, RunnableCFGWindow windowType, object parameter);
        Window Window { get; }
        IProgramSectionEditHelper CreateProgramSectionEditHelper(string programName, ProgramType_t programType, ProgramSectionAccessMode access);
        IItemContentsManager ItemContentsManager { get; }
        IToolBarPositionService ToolBarManager { get; }
        void SetConnectionState(ConnectionState newState);
        event EventHandler<DesktopResetEventArgs> DesktopResetting;
        event EventHandler DesktopLoaded;
        IEnumerable<IDocumentContainer> OpenDocuments { get; }
        void SaveRemoteProjectData();
        /// <summary>
        /// askConfirmation chooses whether the user is asked first; the result is returned as a
        /// bool.
        /// </summary>
        bool ResetController(bool askConfirmation);
        /// <summary>
        /// grp defaults to null when no group is given.
        /// </summary>
        void DeleteAllPrograms(IItemGroup grp = null);
        /// <summary>
        /// Reloads the project from the controller after an operation failed part way.
        /// </summary>
        void ResyncProject(Exception reason);
    }
}
