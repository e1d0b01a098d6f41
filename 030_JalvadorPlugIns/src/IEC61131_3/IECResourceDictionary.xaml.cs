/*
 * Defines the IEC plug-in's routed UI commands and their CanExecute/Execute handlers, plus static
 * accessors for the styles, menu items, buttons and descriptors kept in the companion XAML
 * resource dictionary. Handlers usually start by finding the model they act on from the event
 * sender's DataContext, through SafeDataCast or ItemFromEventSender. They then check a capability
 * of the task descriptor through IsCapabilityEnabled, and item state such as loaded, editable,
 * protected or running. Execute handlers mostly open a child dialog through the main window,
 * validate names with the IECNameGenerator service, and then call the model to add, import,
 * export, protect, convert, delete, compile or run items. Failures are mostly caught and shown
 * through MPErrorReport. Several handlers skip that report when the failure is the cancellation
 * thrown by PromptProgramPassword. A per-thread instance, built on first use of Instance, backs
 * the keyed resource lookups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.ViewModels;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.PlugIns.IEC61131_3.Models.TaskManagement;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.Themes;
using Jalvador.PlugIns.IEC61131_3.Views.TaskManagement;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;

using ImportTypesWizard = Jalvador.PlugIns.IEC61131_3.Views.ImportTypesWizard;
using ExportTypesWizard = Jalvador.PlugIns.IEC61131_3.Views.ExportTypesWizard;
using ItemEditState = Jalvador.PlugIns.IEC61131_3.Models.IECContainer.EditScope;
namespace Jalvador.PlugIns.IEC61131_3
{
#pragma warning disable S2365
    /// <summary>
    /// Application resource dictionary.
    /// </summary>
    public partial class IECResourceDictionary
    {
        /// <summary>
        /// Because of ThreadStatic, each thread that reads Instance builds and keeps its own
        /// dictionary. An instance created on one thread is never seen by another, so resources
        /// fetched on different threads come from different objects.
        /// </summary>
        [ThreadStatic] private static IECResourceDictionary _instance;

        #region Debug action commands
        /// <summary>
        /// Debug action command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_DebugAction = new RoutedUICommand(Localizable.CmdDebugAction, "Cmd_DebugAction",
            typeof(IECResourceDictionary));
        #endregion
        /// <summary>
        /// Add program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddProgram = new RoutedUICommand(Localizable.Cmd_AddNewProgram, "Cmd_AddProgram",
            typeof(IECResourceDictionary));

        /// <summary>
        /// Delete program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_DeleteProgram = new RoutedUICommand(Localizable.Cmd_Delete,
            "Cmd_DeleteProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Project settings command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ProjectSettings = new RoutedUICommand(Localizable.Cmd_ProjectSettings,
            "Cmd_ProjectSettings", typeof(IECResourceDictionary));

        /// <summary>
        /// Protect program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ProtectProgram = new RoutedUICommand(Localizable.CmdProtect,
            "Cmd_ProtectProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Execution order command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ExecutionOrder = new RoutedUICommand(Localizable.Cmd_ExecutionOrder,
            "Cmd_ExecutionOrder", typeof(IECResourceDictionary));

        /// <summary>
        /// Remove project command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_RemoveProject = new RoutedUICommand(Localizable.Cmd_RemoveProject,
            "Cmd_RemoveProject", typeof(IECResourceDictionary));

        /// <summary>
        /// Open program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_OpenProgram = new RoutedUICommand(Localizable.Cmd_Edit,
            "Cmd_OpenProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Set configuration command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_SetConfiguration = new RoutedUICommand(Localizable.CmdSetConfiguration,
            "Cmd_SetConfiguration", typeof(IECResourceDictionary));

        /// <summary>
        /// Compile program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_CompileProgram =
            new RoutedUICommand(SharedLibrary.Properties.Localizable.CmdCompile, "Cmd_CompileProgram",
                typeof(IECResourceDictionary));

        /// <summary>
        /// Import program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ImportProgram = new RoutedUICommand(Localizable.Cmd_ImportProgram,
            "Cmd_ImportProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Export program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ExportProgram = new RoutedUICommand(Localizable.Cmd_ExportProgram,
            "Cmd_ExportProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Export program to a single file (encripted).
        /// </summary>
        public static readonly RoutedUICommand Cmd_ExportEncryptedTask =
            new RoutedUICommand(Localizable.Cmd_ExportEncryptedTask, "Cmd_ExportEncryptedTask",
                typeof(IECResourceDictionary));

        /// <summary>
        /// Shows properties window.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Properties =
            new RoutedUICommand(SharedLibrary.Properties.Localizable.StrProperties_, "Cmd_Properties",
                typeof(IECResourceDictionary));

        /// <summary>
        /// Rename program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_RenameProgram = new RoutedUICommand(Localizable.Cmd_Rename,
            "Cmd_RenameProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Rename folder command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_RenameFolder = new RoutedUICommand(Localizable.Cmd_Rename,
            "Cmd_RenameFolder", typeof(IECResourceDictionary));

        /// <summary>
        /// Convert program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ConvertProgram = new RoutedUICommand(Localizable.StrConvertProgram,
            "Cmd_ConvertProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Copy program command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_CopyProgram = new RoutedUICommand(SharedLibrary.Properties.Localizable.CmdProgramCopy,
            "Cmd_CopyProgram", typeof(IECResourceDictionary));

        /// <summary>
        /// Open variables command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_OpenVariables = new RoutedUICommand(Localizable.Cmd_OpenVariables,
            "Cmd_OpenVariables", typeof(IECResourceDictionary));

        /// <summary>
        /// Open type editor
        /// </summary>
        public static readonly RoutedUICommand Cmd_OpenTypesEditor = new RoutedUICommand(Localizable.Cmd_OpenTypesEditor,
            "Cmd_OpenTypesEditor", typeof(IECResourceDictionary));

        /// <summary>
        /// Add Spy List
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddSpy = new RoutedUICommand(Localizable.Cmd_AddSpyList, "Cmd_AddSpy",
            typeof(IECResourceDictionary));

        /// <summary>
        /// Add Recipe
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddRecipe = new RoutedUICommand(Localizable.Cmd_AddRecipe,
            "Cmd_AddRecipe", typeof(IECResourceDictionary));

        /// <summary>
        /// Import Recipe
        /// </summary>
        public static readonly RoutedUICommand Cmd_ImportRecipeFromFile = new RoutedUICommand(Localizable.Cmd_ImportRecipeFromFile,
            "Cmd_ImportRecipeFromFile", typeof(IECResourceDictionary));


        /// <summary>
        /// Export Recipe
        /// </summary>
        public static readonly RoutedUICommand Cmd_ExportRecipeToFile = new RoutedUICommand(Localizable.Cmd_ExportRecipeToFile,
            "Cmd_ExportRecipeToFile", typeof(IECResourceDictionary));

        /// <summary>
        /// Create folder command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_CreateFolder = new RoutedUICommand(Localizable.CmdCreateFolder,
            "Cmd_CreateFolder", typeof(IECResourceDictionary));

        /// <summary>
        /// Delete folder command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_DeleteFolder = new RoutedUICommand(Localizable.Cmd_Delete,
            "Cmd_DeleteFolder", typeof(IECResourceDictionary));

        #region Runnable Task Commands
        /// <summary>
        /// Build command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Build = new RoutedUICommand(Localizable.Cmd_Build, "Cmd_Build",
            typeof(IECResourceDictionary));

        /// <summary>
        /// Start command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Start = new RoutedUICommand(Localizable.Cmd_Debug_Run, "Cmd_Start",
            typeof(IECResourceDictionary));
        /// <summary>
        /// Run on process command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_RunOnProcess = new RoutedUICommand(Localizable.Cmd_RunOnProcess,
            "Cmd_RunOnProcess", typeof(IECResourceDictionary));

        /// <summary>
        /// Set AUTORUN command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_SetAUTORUN = new RoutedUICommand(Localizable.Cmd_SetAUTORUN,
            "Cmd_SetAUTORUN", typeof(IECResourceDictionary));

        /// <summary>
        /// Stop command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Stop = new RoutedUICommand(Localizable.Cmd_Debug_Stop, "Cmd_Stop",
            typeof(IECResourceDictionary));
        #endregion

        #region Executable commands
        /// <summary>
        /// Debug Execution Command.
        /// </summary>
        public static RoutedUICommand Cmd_ExecutableInfo = new RoutedUICommand(Localizable.Cmd_ExecutableInfo, "Cmd_ExecutableInfo", typeof(IECResourceDictionary));
        #endregion

        /// <summary>
        /// Manage IEC Resources.
        /// </summary>
        public static RoutedUICommand Cmd_ManageIECResources = new RoutedUICommand(Localizable.StrManageIECResources, "Cmd_ManageIECResources", typeof(IECResourceDictionary));

        /// <summary>
        /// Add Structure command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddStructure = new RoutedUICommand(Localizable.Cmd_AddStructure,
            "Cmd_AddStructure", typeof(IECResourceDictionary));

        /// <summary>
        /// Add Enumeration command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddEnumeration = new RoutedUICommand(Localizable.Cmd_AddEnumeration,
            "Cmd_AddEnumeration", typeof(IECResourceDictionary));

        /// <summary>
        /// Add Bitfield command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddBitField = new RoutedUICommand(Localizable.Cmd_AddBitField,
            "Cmd_AddBitField", typeof(IECResourceDictionary));

        /// <summary>
        /// Import types command.
        /// </summary>
        public static readonly RoutedCommand Cmd_ImportTypes = new RoutedUICommand(Localizable.Cmd_ImportTypes,
            "Cmd_ImportTypes", typeof(Views.VariablesEditorContent));

        /// <summary>
        /// Export types command.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ExportTypes = new RoutedUICommand(Localizable.Cmd_ExportTypes,
            "Cmd_ExportTypes", typeof(Views.VariablesEditorContent));

        /// <summary>
        /// Initializes a new instance of the <see cref="IECResourceDictionary"/> class.
        /// </summary>
        private IECResourceDictionary()
        {
            // Loads the companion XAML, whose keyed resources the static getters below read back
            // through the Instance indexer. The constructor is private, so the Instance getter is
            // the only way to obtain an object.
            InitializeComponent();
        }

        /// <summary>
        /// Gets the single instance of the class.
        /// </summary>
        public static IECResourceDictionary Instance
        {
            get
            {
                // Lazy creation: the first read on a thread builds the dictionary and stores it in
                // the thread-static field. Later reads on that same thread return the stored
                // object without loading the XAML again.
                if (_instance == null)
                {
                    _instance = new IECResourceDictionary();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the IEC task descriptor.
        /// </summary>
        /// <returns>
        /// An iterator over the IEC task descriptor.
        /// </returns>
        public static IEnumerable<IProjectItemDescriptor> TaskDescriptors
        {
            get
            {
                // Builds a new one-element array on each read, holding the TaskDescriptor object
                // registered with the service manager. Callers that enumerate it see exactly that
                // one descriptor.
                return new IProjectItemDescriptor[] { ServiceManager.GetService<TaskDescriptor>() };
            }
        }

        /// <summary>
        /// Gets the IEC programs descriptors.
        /// </summary>
        public static IEnumerable<IItemDescriptorBase> ProgramDescriptors
        {
            get
            {
                // Returns the static POU descriptor collection held by TaskDescriptor as it is.
                // Nothing is wrapped or filtered here, so callers enumerate the same collection
                // object that TaskDescriptor keeps.
                return Models.TaskDescriptor._pouDescriptors;
            }
        }
        /// <summary>
        /// Gets the IEC programs descriptors.
        /// </summary>
        public static IEnumerable<IItemDescriptorBase> LibraryProgramDescriptors
        {
            get
            {
                // Same pattern as ProgramDescriptors, but it hands out the POU descriptor
                // collection held by LibraryDescriptor.
                return Models.LibraryDescriptor._pouDescriptors;
            }
        }

        /// <summary>
        /// Gets the IEC library descriptors.
        /// </summary>
        /// <returns>
        /// An iterator over the IEC library descriptors.
        /// </returns>
        public static IEnumerable<IProjectItemDescriptor> LibraryDescriptors
        {
            get
            {
                // Same one-element pattern as TaskDescriptors, holding the LibraryDescriptor
                // service object.
                return new IProjectItemDescriptor[] { ServiceManager.GetService<LibraryDescriptor>() };
            }
        }

        /// <summary>
        /// Gets the data types visibility.
        /// </summary>
        public static Visibility DataTypesVisibility
        {
            get
            {
                // Returns the constant Collapsed, so any element bound to this property stays
                // hidden.
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the IEC help menu item.
        /// </summary>
        /// <returns>
        /// The IEC help menu item.
        /// </returns>
        public static MenuItem GetIECHelpMenuItem()
        {
            // Looks up the keyed resource in the per-thread singleton. The as-cast yields null
            // when the resource is not a MenuItem, so callers must allow for a null result.
            return Instance["miIECHelp"] as MenuItem;
        }

        /// <summary>
        /// Gets the PLC Open help menu item.
        /// </summary>
        /// <returns>
        /// The PLC Open help menu item.
        /// </returns>
        public static MenuItem GetPLCOpenHelpMenuItem()
        {
            // Same keyed lookup as the IEC help item, using the PLC Open help key; it gives null
            // when the resource is not a MenuItem.
            return Instance["miPLCOpenHelp"] as MenuItem;
        }

        /// <summary>
        /// Gets the IEC help toolbar button.
        /// </summary>
        /// <returns>
        /// The IEC help toolbar button.
        /// </returns>
        public static System.Windows.Controls.Button GetIECHelpToolBarButton()
        {
            // Keyed lookup of the help toolbar button; a resource of any other type gives null.
            return Instance["ButtonIecHelp"] as System.Windows.Controls.Button;
        }

        /// <summary>
        /// Gets the program TreeView item style.
        /// </summary>
        public static Style ProgramTreeViewItemStyle
        {
            get
            {
                // Tree item style for program nodes, read from the XAML under the key
                // IECTreeViewItemStyle. It is null when that resource is not a Style.
                return Instance["IECTreeViewItemStyle"] as Style;
            }
        }

        /// <summary>
        /// Gets the program TreeView item style in read-only package.
        /// </summary>
        public static Style ProgramTreeViewItemStyleInPackage
        {
            get
            {
                // Style used for program nodes shown inside a read-only package, read under its
                // own key.
                return Instance["IECTreeViewItemStyleInPackage"] as Style;
            }
        }

        /// <summary>
        /// Gets the library TreeView item style.
        /// </summary>
        public static Style LibraryTreeViewItemStyle
        {
            get
            {
                // Tree item style for library nodes, read under the library key.
                return Instance["IECLibTreeViewItemStyle"] as Style;
            }
        }

        /// <summary>
        /// Gets the library TreeView item style in read-only package.
        /// </summary>
        public static Style LibraryTreeViewItemStyleInPackage
        {
            get
            {
                // Library node style used inside read-only packages.
                return Instance["IECLibTreeViewItemStyleInPackage"] as Style;
            }
        }

        /// <summary>
        /// Gets the version of the K5 compiler.
        /// </summary>
        public static string K5CMPVersion
        {
            get
            {
                // The compiler file is looked up in the folder of the assembly currently
                // executing, not in the process working directory or any search path. For example,
                // if this assembly sits in a plug-in folder, the file is expected in that same
                // plug-in folder.
                string path = Path.Combine(
                    Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    "K5CMP.dll");

                // When the file is missing the getter returns null instead of throwing. When the
                // file exists, the value is the FileVersion string from the file's version
                // resource.
                if (File.Exists(path))
                {
                    return FileVersionInfo.GetVersionInfo(path).FileVersion;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the IEC container object from the event sender.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <returns>
        /// The IEC container represented by the given event sender.
        /// </returns>
        private IECContainer ItemFromEventSender(object sender)
        {
            // First attempt: the sender's DataContext is itself a container, such as a task or
            // library node. Each later attempt runs only when all earlier ones gave null.
            IECContainer item = SafeDataCast<IECContainer>.From(sender);
            if (item != null)
            {
                return item;
            }

            if (sender is FrameworkElement fe)
            {
                // Design-area tabs carry a remote state instead of a model object, and the factory
                // maps that state back to its container item.
                if (fe.DataContext is IProjectItemRemoteState remoteState)
                {
                    return IECObjectFactory.ItemFromRemoteState(remoteState);
                }
            }

            // A program, type or other IEC object node resolves to the container that owns it.
            IECObject obj = SafeDataCast<IECObject>.From(sender);
            if (obj != null)
            {
                return obj.Container;
            }

            // A folder node resolves to its container. Any other sender ends as null: something
            // that is not a FrameworkElement, or one with an unrelated DataContext.
            VirtualFolder folder = SafeDataCast<VirtualFolder>.From(sender);

            return folder?.Container;
        }

        /// <summary>
        /// Gets the IEC program object from the event sender.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <returns>
        /// The IEC program represented by the given event sender.
        /// </returns>
        private IECObjectPOU ProgramFromEventSender(object sender)
        {
            // Only a POU DataContext counts here. Unlike ItemFromEventSender, containers, folders
            // and remote states all give null.
            IECObjectPOU prog = SafeDataCast<IECObjectPOU>.From(sender);
            if (prog != null)
            {
                return prog;
            }

            return null;
        }

        /// <summary>
        /// Determines whether the item may be modified.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <returns>
        /// True if the item may be modified, false if not.
        /// </returns>
        private bool CommonItemCheck(object sender)
        {
            IECContainer item = ItemFromEventSender(sender);

            // An item may be modified only when a container was found, it is not a running
            // runnable item, and it is not protected. For example, an unprotected task that is
            // running still gives false.
            return item != null && !CommonIsDebugCheck(item) && !item.IsProtected;
        }

        /// <summary>
        /// Determines whether the given item is in debug mode.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// True if the item is in debug mode, false if not.
        /// </returns>
        private bool CommonIsDebugCheck(IECContainer item)
        {
            // A null container counts as not in debug. Callers that also need an item must
            // therefore test for null themselves, as CommonItemCheck does.
            if (item == null)
            {
                return false;
            }

            // Containers that are not IRunnableItem are never treated as in debug, so only
            // runnable containers can block commands through this check.
            if (!(item is IRunnableItem runnable))
            {
                return false;
            }

            // Here, being in debug means nothing more than IRunnableItem.IsRunning being true.
            return runnable.IsRunning;
        }

        /// <summary>
        /// Creates the item.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="mw">
        /// The main window.
        /// </param>
        /// <param name="possibleDescriptors">
        /// List of possible descriptors.
        /// </param>
        /// <param name="storage">
        /// Storage of the program.
        /// </param>
        /// <param name="canChangeStorage">
        /// Can change storage of the program.
        /// </param>
        /// <param name="groupInfo">
        /// Group information.
        /// </param>
        /// <param name="title">
        /// The title of the creation window.
        /// </param>
        /// <param name="preferredDescriptor">
        /// Preferred Descriptor.
        /// </param>
        /// <returns>
        /// The newly created item.
        /// </returns>
        public static IProjectItem CreateItem(FrameworkElement sender, IMainWindow mw, List<IProjectItemDescriptor> possibleDescriptors, ProgramStorage_t? storage, bool canChangeStorage, SelectItemGroupInfo groupInfo, string title, IProjectItemDescriptor preferredDescriptor)
        {
            try
            {
                // The default name starts as the descriptor's ItemType and takes the first free
                // numeric suffix. With 'Task' and 'Task1' already present, the loop tries 'Task',
                // then 'Task1', and settles on 'Task2'.
                int i = 1;
                // A null preferredDescriptor throws at this line. The catch below reports that
                // error, and the method returns null.
                string itemType = preferredDescriptor.ItemType;
                string itemName = itemType;

                while (mw.Project.HasItem(itemName))
                {
                    itemName = itemType + (i++);
                }

                // The preferred descriptor is preselected in the dialog. After the dialog closes,
                // the code reads the selection list, itemName and storage again, so whatever the
                // dialog left in them drives the creation.
                var selectedDescriptors = new List<IItemDescriptorBase>() { preferredDescriptor };
                if (mw.SelectNewItemUI(sender,
                    title,
                    ref itemName,
                    possibleDescriptors.OfType<IItemDescriptorBase>(),
                    selectedDescriptors,
                    ref storage,
                    canChangeStorage,
                    groupInfo) == false)
                {
                    // When the dialog returns false, creation is abandoned and no item is made.
                    return null;
                }

                // If the selection list is empty after the dialog, nothing is created and the
                // method ends with the null return at the end.
                if (selectedDescriptors.Any())
                {
                    // Only the first selected descriptor is used. If that entry is not an
                    // IProjectItemDescriptor, the as-cast passes null on to CreateAndAddItem.
                    var newItem = mw.Project.CreateAndAddItem(itemName, selectedDescriptors.FirstOrDefault() as IProjectItemDescriptor, storage, groupInfo);
                    // OnAddedByUser runs only when an item was really created, and it is tagged
                    // with the default origin.
                    if (newItem != null)
                        ((IItemBase)newItem).OnAddedByUser(sender, ItemOrigin.Default);

                    return newItem;
                }
            }
            catch (Exception e)
            {
                // Any exception from the name loop, the dialog or the project calls is shown as an
                // error owned by the main window's Window. After that, the method returns null.
                MPErrorReport.ReportError(Window.GetWindow(mw as DependencyObject), Localizable.TitleError, e);
            }

            return null;
        }


        /// <summary>
        /// Selects the item.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="mw">
        /// The main window.
        /// </param>
        /// <param name="possibleDescriptors">
        /// List of possible descriptors.
        /// </param>
        /// <param name="storage">
        /// Storage of the program.
        /// </param>
        /// <param name="canChangeStorage">
        /// Can change storage of the program.
        /// </param>
        /// <param name="groupInfo">
        /// Group information.
        /// </param>
        /// <param name="allowCreateNew">
        /// Allow create new.
        /// </param>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="topNote">
        /// The top note.
        /// </param>
        /// <param name="newButtonText">
        /// The new button text
        /// </param>
        /// <param name="newButtonTooltip">
        /// The new button tooltip.
        /// </param>
        /// <param name="newButtonImageKey">
        /// The new button image key.
        /// </param>
        /// <param name="preferredDescriptor">
        /// The preferred descriptor.
        /// </param>
        /// <returns>
        /// The selected item.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when a value is null and null is not allowed.
        /// </exception>
        public static IProjectItem SelectItem(FrameworkElement sender, IMainWindow mw, List<IProjectItemDescriptor> possibleDescriptors, ProgramStorage_t? storage, bool canChangeStorage, SelectItemGroupInfo groupInfo, bool allowCreateNew, String title, String topNote, string newButtonText, string newButtonTooltip, ResourceKey newButtonImageKey, IProjectItemDescriptor preferredDescriptor)
        {
            // An empty list is rejected with the same ArgumentNullException that a null list gets.
            if (possibleDescriptors == null || possibleDescriptors.Count == 0)
            {
                throw new ArgumentNullException("possibleDescriptors");
            }

            // Despite its name, this flag turns true as soon as any existing project item uses
            // preferredDescriptor. It stays false when no such item exists or when no preferred
            // descriptor was given.
            bool createNewItem = false;
            var iecItems = new ObservableCollection<SelectExistingItemWnd.Item>();

            // Loop through the items in the project.
            foreach (IProjectItem item in mw.Project.Items)
            {
                if (preferredDescriptor != null &&
                    createNewItem == false && item.Descriptor == preferredDescriptor)
                {
                    createNewItem = true;
                }

                // Only items whose descriptor appears in possibleDescriptors are offered in the
                // list.
                if (possibleDescriptors.Contains(item.Descriptor))
                {
                    // When a storage is given, items in any other storage are skipped. A null
                    // storage lists matching items from every storage.
                    if (storage != null && storage != item.Storage)
                    {
                        continue;
                    }

                    var item2 = new SelectExistingItemWnd.Item();
                    item2.Name = item.DisplayName;
                    item2.ImageKey = item.Descriptor.IconKey;
                    item2.Element = item;
                    // Entries start enabled; the checks below can only disable them.
                    item2.IsEnabled = true;

                    var pouObject = item as IECContainer;

                    if (pouObject != null)
                    {
                        if (pouObject != null)
                        {
                            // Protected containers, and containers whose edit state is anything
                            // other than Available, stay in the list but are disabled. The user
                            // can see them but cannot pick them.
                            if (pouObject.IsProtected || pouObject.EditState != ItemEditState.Available)
                            {
                                item2.IsEnabled = false;
                            }
                        }
                    }

                    ContainerTask task = item as ContainerTask;
                    // A task whose content is not loaded is disabled in the same way.
                    if (task != null && !task.IsContentLoaded)
                    {
                        item2.IsEnabled = false;
                    }

                    // Only items that passed the descriptor and storage filters reach the list,
                    // whether enabled or not.
                    iecItems.Add(item2);
                }
            }

            // If the user used the command shortcut and the item doesn't exist, create it without any dialog.
            if (preferredDescriptor != null &&
                createNewItem == false)
            {
                // When a preferred descriptor is given but no item uses it yet, one is created at
                // once with the first free name ('Task', else 'Task1', 'Task2'...). It is returned
                // without any dialog. If creation returns null, that null is returned too.
                int i = 1;
                String itemType = preferredDescriptor.ItemType;
                String itemName = itemType;

                while (mw.Project.HasItem(itemName))
                {
                    itemName = itemType + (i++);
                }

                // This path has no try/catch of its own, so an exception from CreateAndAddItem
                // reaches the caller of SelectItem.
                var item = mw.Project.CreateAndAddItem(itemName, preferredDescriptor, storage, groupInfo);
                if (item != null)
                    ((IItemBase)item).OnAddedByUser(sender, ItemOrigin.Default);

                return item;
            }

            // Create the dialog.
            var topContent = new TextBlock();
            // The top note is shown as a wrapping TextBlock above the list.
            topContent.Text = topNote;
            topContent.TextWrapping = TextWrapping.WrapWithOverflow;

            // The window is built on the same iecItems collection it displays, so an entry added
            // later by the New button appears in it.
            SelectExistingItemWnd wnd = new SelectExistingItemWnd(iecItems, SelectionMode.Single, topContent);
            wnd.Width = 400;
            // The caller's title labels the selection window. The New button passes its own text
            // as the title of the creation window instead.
            wnd.Title = title;

            if (allowCreateNew)
            {
                // The New button calls CreateItem, using newButtonText as the creation window's
                // title. On success, the new item is added as an enabled entry and selected, and
                // DialogResult is set to true.
                wnd.EnableNewButton(newButtonImageKey, newButtonText, newButtonTooltip,
                    () =>
                    {
                        // Passes the same descriptors, storage, storage-change flag and group as
                        // this selection, so the new item is created under the same limits as the
                        // listed ones.
                        IProjectItem item = CreateItem(sender, mw, possibleDescriptors, storage, canChangeStorage, groupInfo, newButtonText, preferredDescriptor);

                        if (item != null)
                        {
                            var item2 = new SelectExistingItemWnd.Item();
                            item2.Name = item.DisplayName;
                            item2.ImageKey = item.Descriptor.IconKey;
                            item2.Element = item;
                            item2.IsEnabled = true;

                            iecItems.Add(item2);
                            wnd.SelectedItem = item2;

                            // Setting DialogResult to true closes the selection window as if it
                            // had been confirmed. The new item then comes back through the
                            // selection test below.
                            wnd.DialogResult = true;
                        }
                    });
            }

            // Show the dialog and handle the result.
            if (mw.ShowChildDialog(sender, wnd, allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentCenter) != true)
            {
                // Any result other than true, whether false or null, returns null.
                return null;
            }

            if (wnd.Selected != null && wnd.Selected.Count() > 0)
            {
                // The selected entry's Element is the original project item stored when the entry
                // was built, cast back to IProjectItem.
                return wnd.Selected.First().Element as IProjectItem;
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether allow encrypt IEC as package.
        /// </summary>
        public static bool AllowEncryptIECAsPackage
        {
            get
            {
                // Always returns true.
                return true;
            }
        }

        /// <summary>
        /// Cmd debug action execute.
        /// </summary>
        private void Cmd_DebugAction_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);

            if (item == null)
            {
                return;
            }

            // Merges the container's IEC project file with an XML file at a fixed local path,
            // passing a zero handle and two zero numeric arguments to the native call. The call's
            // result is not checked.
            Jalvador.PlugIns.IEC61131_3.NativeAPI.Xml.MergeProject(item.IECProjectPath, @"c:\BellaDex\sm.xml", IntPtr.Zero, 0, 0);
        }

        #region Common programming commands
        /// <summary>
        /// Cmd add program can execute.
        /// </summary>
        private void Cmd_AddProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Enabled only for a modifiable container (found, not running, not protected), and
            // only when the task descriptor grants UserCanCreate.
            args.CanExecute = CommonItemCheck(sender) && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Add a program command execution.
        /// </summary>
        private void Cmd_AddProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (item == null)
            {
                return;
            }
            try
            {
                // Main is the program kind used when the command carries no parameter.
                POUType pouType = POUType.Main;

                if (args.Parameter != null)
                {
                    // The parameter's string form names a POUType member. TryParse always writes
                    // its out argument, so a failed parse leaves pouType at the enum's default
                    // value rather than at Main.
                    Enum.TryParse<POUType>(args.Parameter.ToString(), out pouType);
                }

                AddNewProgramWindow dialog = new AddNewProgramWindow(item, pouType);

                ContextMenu menu = sender as ContextMenu;
                // When the command comes from a tree context menu, the TreeViewItem the menu was
                // placed on anchors the dialog. For any other sender the anchor is null.
                TreeViewItem headerControl = menu?.PlacementTarget as TreeViewItem;

                if (item.MainWindow.ShowTreeViewItemChildDialog(headerControl, dialog, allowShowParentWindowSwitch: true) == true)
                {
                    // For an Action, the parent POU is the DataContext of the context menu, so the
                    // action is attached to the POU the menu was opened on. Other kinds get no
                    // parent.
                    IECObjectPOU selectedItem = pouType == POUType.Action ?
                        menu.DataContext as IECObjectPOU : null;

                    // The name is validated again after the dialog closes. A non-empty error
                    // string means nothing is added, and no message is shown.
                    String error = ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(dialog.ProgramName, dialog.Project, null);
                    if (String.IsNullOrEmpty(error))
                    {
                        // The target folder is the one the sender points at. Failing that, it is
                        // the default program folder ensured by the container, chosen by whether
                        // the style is SubProgram or UDFB.
                        item.AddNewProgram(dialog.ProgramName, dialog.ProgramDesc, dialog.ProgramLanguage,
                            dialog.K5ExecStyle, null,
                            VirtualFolder.FromContext(sender, item.EnsureDefaultProgramFolder(dialog.K5ExecStyle == POUType.SubProgram, dialog.K5ExecStyle == POUType.UDFB)),
                            dialog.OpenVariablesEditor, true,
                            dialog.AddInOutVarsToUDFB,
                            parentPou: selectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from building the dialog or adding the program are shown against the
                // sender's window.
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd delete program can execute.
        /// </summary>
        private void Cmd_DeleteProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Shares CanDeleteItem with the Delete-key handler and with the folder deletion check.
            args.CanExecute = CanDeleteItem(sender);
        }

        /// <summary>
        /// Cmd delete program execute.
        /// </summary>
        private void Cmd_DeleteProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            // DeleteItem confirms first and deals only with IEC objects found in the sender's
            // DataContext.
            DeleteItem(sender);
        }

        /// <summary>
        /// Cmd project settings can execute.
        /// </summary>
        private void Cmd_ProjectSettings_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Project settings need the CanSettings capability of the task descriptor.
            args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanSettings);

            if (args.CanExecute)
            {
                var item = ItemFromEventSender(sender);
                // Execute repeats the loaded-and-editable test, so the settings dialog opens only
                // for a container that is loaded and editable.
                if (item != null && item.IsContentLoaded && item.IsEditable)
                {
                    args.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Cmd project settings execute.
        /// </summary>
        private void Cmd_ProjectSettings_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            var item = ItemFromEventSender(sender);
            if (item != null && item.IsContentLoaded && item.IsEditable)
            {
                // The settings dialog is anchored at the tree item header found from the sender's
                // context menu, and kept inside the parent window's bounds.
                item.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), new IECProjectSettings(item), allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentWindowBoundaries);
            }
        }

        /// <summary>
        /// Cmd protect program can execute.
        /// </summary>
        private void Cmd_ProtectProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Protection uses the same CanSettings capability as project settings.
            args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanSettings);

            if (args.CanExecute)
            {
                // The POU sender decides first: if it is a program, only its own state matters.
                IECObjectPOU prog = ProgramFromEventSender(sender);
                if (prog != null)
                {
                    //The state of the button is based on the program itself.
                    args.CanExecute = prog.Container?.IsContentLoaded ?? false;
                }

                else
                {
                    //The state of the button is based on the state of all the programs in the folder.
                    //We'll find the first matching program - if there is any.
                    var folder = VirtualFolder.FromContext(sender, null);
                    // Otherwise the sender must resolve to a folder. With a null fallback, any
                    // non-folder sender gives null and disables the command.
                    args.CanExecute = folder != null;

                    // The parameter is read as a 'true' or 'false' string, without regard to case.
                    // Any other parameter leaves the folder-exists check as the result.
                    bool protect;
                    //Command has a parameter
                    if (args.CanExecute && bool.TryParse(args.Parameter as String, out protect))
                    {
                        // Protect ('true') needs at least one program anywhere under the folder
                        // that is not manually protected. Unprotect ('false') needs at least one
                        // that is protected or auto-protected. So a folder whose programs are all
                        // protected disables protect and enables unprotect.
                        if (protect)
                        {
                            //All the programs in the folder should be protectable.
                            //Since we can't specify what we are looking for (both manually protected or autoprotect) - we'll check later what the user wants.
                            args.CanExecute = HasProgramsByProtectedStatus(folder, !protect);
                        }
                        else
                        {
                            //All the programs in the folder should be protected (manually or autoprotect)
                            args.CanExecute = HasProgramsByProtectedStatus(folder, !protect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enablement of commands which work on many items at the same time.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Cmd_ProtectPrograms_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // This is the multi-selection form: its parameter is the selection itself, not a
            // true/false flag.
            args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanSettings);

            if (args.CanExecute)
            {
                // Starts disabled; only a selection found in the parameter can enable it.
                args.CanExecute = false;
                var items = args.Parameter as System.Collections.IEnumerable;

                if (items != null)
                {
                    var pous = items.OfType<IECObjectPOU>();
                    // Enabled when the selection holds any POU, or else any folder. Folder
                    // contents are not inspected here, so a folder with no matching programs still
                    // enables the command.
                    args.CanExecute = pous.Any();

                    if (!args.CanExecute)
                    {
                        args.CanExecute = items.OfType<VirtualFolder>().Any();
                    }
                }
            }
        }

        /// <summary>
        /// Protect program execute.
        /// </summary>
        private void Cmd_ProtectProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            // The capability is tested again on execute, so nothing happens without CanSettings.
            if (IsCapabilityEnabled(ProjectItemTypeCapabilities.CanSettings))
            {
                IECObjectPOU prog = ProgramFromEventSender(sender);
                if (prog?.Container != null)
                {
                    if (prog?.Container?.IsContentLoaded == true)
                    {
                        // A loaded POU sender opens the protection dialog for that one program and
                        // then returns. The dialog uses AutoProtect mode when the program is
                        // already protected or has an AutoProtect value, and Protect mode
                        // otherwise.
                        prog.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(),
                                                    new IECProtectionDlg(prog.Container, new[] { prog },
                                                        prog.IsProtected || !String.IsNullOrEmpty(prog.AutoProtect) ? IECObjectPOU.ProtectOption.AutoProtect : IECObjectPOU.ProtectOption.Protect),
                                                        allowShowParentWindowSwitch: true,
                                                        windowLocation: WindowLocation.ParentWindowBoundaries);
                        return;
                    }
                }
                // Run protection on all programs.

                var folder = VirtualFolder.FromContext(sender, null);
                // A POU whose container is not loaded falls through to this folder path. There, a
                // non-folder sender gives null and the command ends without action.
                if (folder != null)
                {
                    bool protect;
                    // 'true' gathers every program under the folder, recursively, that is not
                    // manually protected, and opens the dialog in Protect mode. 'false' gathers
                    // the protected or auto-protected ones and uses AutoProtect mode. If nothing
                    // is gathered, no dialog appears.
                    if (bool.TryParse(args.Parameter as String, out protect))
                    {
                        var selectedPrograms = GetProgramsByProtectedStatus(folder, !protect);
                        if (selectedPrograms.Any())
                        {
                            // The dialog's container is found from the sender; for a folder this
                            // is the folder's Container.
                            var item = ItemFromEventSender(sender);
                            if (item == null)
                            {
                                return;
                            }

                            item.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(),
                                                            new IECProtectionDlg(item,
                                                                                selectedPrograms,
                                                                                protect ? IECObjectPOU.ProtectOption.Protect : IECObjectPOU.ProtectOption.AutoProtect),
                                                                                allowShowParentWindowSwitch: true,
                                                                                windowLocation: WindowLocation.ParentWindowBoundaries);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The command handler for protect/unprotect multiple programs from tree view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Cmd_ProtectPrograms_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            if (IsCapabilityEnabled(ProjectItemTypeCapabilities.CanSettings))
            {
                // The command parameter is the selection, which may mix POUs and folders.
                var items = args.Parameter as System.Collections.IEnumerable;

                if (items != null)
                {
                    FrameworkElement o = args.OriginalSource as FrameworkElement;
                    bool protect;
                    // The protect or unprotect direction comes from the Tag of the control that
                    // raised the command, as a 'true' or 'false' string. A missing or unreadable
                    // Tag does nothing.
                    if (o != null
                        && bool.TryParse(o.Tag as string, out protect))
                    {
                        // Directly selected POUs are taken whatever their current protection
                        // state; only programs found inside folders are filtered.
                        var selectedPrograms = items.OfType<IECObjectPOU>().ToList();

                        // Run protection on all programs.

                        var folders = items.OfType<VirtualFolder>();

                        // Programs found inside folders are filtered by direction, as in the
                        // single-folder path.
                        List<IECObjectPOU> programs = new List<IECObjectPOU>();
                        foreach (var folder in folders)
                        {
                            programs.AddRange(GetProgramsByProtectedStatus(folder, !protect));
                        }

                        // Distinct removes programs found more than once through overlapping
                        // folders, such as a folder and one of its subfolders both selected. The
                        // result is appended after the direct picks.
                        selectedPrograms.AddRange(programs.Distinct());

                        if (selectedPrograms.Any())
                        {
                            // The dialog's container is found from the sender, not from the
                            // selection.
                            var item = ItemFromEventSender(sender);
                            if (item == null)
                            {
                                return;
                            }

                            item.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(),
                                                            new IECProtectionDlg(item,
                                                                                selectedPrograms,
                                                                                protect ? IECObjectPOU.ProtectOption.Protect : IECObjectPOU.ProtectOption.AutoProtect),
                                                                                allowShowParentWindowSwitch: true,
                                                                                windowLocation: WindowLocation.ParentWindowBoundaries);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the folder containers to find protected status
        /// </summary>
        /// <param name="virtualFolder"></param>
        /// <param name="isProtected">
        /// Returns the program manually protected
        /// </param>
        /// <returns>
        /// Returns true if the folder contains programs
        /// </returns>
        private static bool HasProgramsByProtectedStatus(VirtualFolder virtualFolder, bool isProtected)
        {
            // A depth-first search that stops at the first match. With isProtected true it matches
            // a program that is protected or has a non-empty AutoProtect. With false it matches
            // any program not manually protected, even one with AutoProtect set.
            bool foundProgram = false;

            try
            {
                // The children are copied into an array so the search walks a fixed list. A null
                // ProjectItems gives a null array, and the result stays false.
                var children = virtualFolder.ProjectItems?.OfType<object>().ToArray();

                if (children?.Length > 0)
                {
                    //Find any programs
                    foundProgram = children.OfType<IECObjectPOU>()
                        .Any(p => isProtected ? p.IsProtected || !String.IsNullOrEmpty(p.AutoProtect) : !p.IsProtected);

                    //No programs were found check if sub folders contains programs
                    if (!foundProgram)
                    {
                        // Subfolders are searched only when no direct child matched, and the loop
                        // stops at the first subfolder with a match.
                        var subFolders = children.OfType<VirtualFolder>();

                        foreach (var subFolder in subFolders)
                        {
                            foundProgram = HasProgramsByProtectedStatus(subFolder, isProtected);
                            if (foundProgram)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Ignore exceptions
            }

            // An exception anywhere in the walk is swallowed, and the method returns the value
            // reached so far.
            return foundProgram;
        }

        /// <summary>
        /// Gets programs by protected status
        /// </summary>
        /// <param name="virtualFolder">The folder containing iec objects</param>
        /// <param name="isProtected">isProtected value. True will search objects that are already protected. False will search objects that needs manually protection.</param>
        /// <returns></returns>
        private static IEnumerable<IECObjectPOU> GetProgramsByProtectedStatus(VirtualFolder virtualFolder, bool isProtected)
        {
            // Uses the same match rule as HasProgramsByProtectedStatus but collects every match:
            // the folder's own programs first, then each subfolder's, depth-first. For example,
            // folder A holding P1 and subfolder B holding P2 gives [P1, P2]. Exceptions here are
            // not caught.
            var programs = virtualFolder.ProjectItems.OfType<IECObjectPOU>().Where(o => isProtected ? o.IsProtected || !String.IsNullOrEmpty(o.AutoProtect) : !o.IsProtected).ToList();

            foreach (var item in virtualFolder.ProjectItems.OfType<VirtualFolder>())
            {
                programs.AddRange(GetProgramsByProtectedStatus(item, isProtected));
            }

            return programs;
        }

        /// <summary>
        /// Cmd execution order can execute.
        /// </summary>
        private void Cmd_ExecutionOrder_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = false;

            // Only a ContainerTask whose content is loaded can have its execution order managed.
            // Any other container disables the command.
            ContainerTask task = ItemFromEventSender(sender) as ContainerTask;
            if (task != null && task.IsContentLoaded)
            {
                args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun);
            }
        }

        /// <summary>
        /// The command handler for executing the manage run command execution order.
        /// </summary>
        private void Cmd_ExecutionOrder_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            ContainerTask task = ItemFromEventSender(sender) as ContainerTask;
            if (task != null && task.IsContentLoaded)
            {
                // Opens ManageExecutionOrder for the task, anchored at the context menu's tree
                // item header.
                task.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), new ManageExecutionOrder(task), allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentWindowBoundaries);
            }
        }

        /// <summary>
        /// Cmd remove project can execute.
        /// </summary>
        private void Cmd_RemoveProject_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanSettings);

            if (args.CanExecute)
            {
                var item = ItemFromEventSender(sender);

                if (item != null)
                {
                    // Removal needs CanSettings and a resolved container that is editable and not
                    // running. When no container is found, the command is disabled.
                    args.CanExecute = CommonIsDebugCheck(item) == false
                                   && item.IsEditable;
                }
                else
                {
                    args.CanExecute = false;
                }
            }
        }

        /// <summary>
        /// Cmd remove project execute.
        /// </summary>
        private void Cmd_RemoveProject_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (item == null)
            {
                return;
            }



            // A Yes/No confirmation that defaults to No, owned by the sender's window, with no
            // taskbar entry.
            Pelrorix.Windows.Controls.TaskDialog td = new Pelrorix.Windows.Controls.TaskDialog();
            td.TaskDialogWindow.IsCloseButtonEnabled = true;
            td.TaskDialogWindow.ShowInTaskbar = false;
            td.Header = Localizable.TitleDeleteProject;
            MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Question);
            td.Detail = null;
            td.TaskDialogWindow.Owner = td.ParentWindow = Window.GetWindow(sender as DependencyObject);
            td.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.YesNo;
            td.DefaultResult = Pelrorix.Windows.Controls.TaskDialogResult.No;

            // The DeleteProgramAction content lists the container and holds the user's choice
            // about removing local files. That choice is read after the dialog closes.
            DeleteProgramAction deleteProgramAction = new DeleteProgramAction(td.TaskDialogWindow, new List<IECContainer>() { item });

            DeleteProgramAction content = deleteProgramAction;
            td.Content = content;

            // Any result other than Yes, including closing the dialog, leaves the project
            // unchanged.
            if (td.Show() != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
            {
                return;
            }

            try
            {
                IProject project = item.Project;
                if (project != null)
                {
                    // Local files are removed only when RemoveLocalFiles is exactly true.
                    // Otherwise only the project entry goes.
                    project.RemoveItem(item, deleteProgramAction.RemoveLocalFiles == true);

                    // Removing a task or library also saves the project file at once, with the HMI
                    // component and forced folder cleanup, but only when the main window's project
                    // is a project.
                    if (item is ContainerTask || item is ContainerLibrary)
                    {
                        if (project.MainWindow.Project.IsProject)
                        {
                            project.SaveContentToFile(project.FileName,
                                ProjectComponent.HMI,
                                FolderCleanupMode.ForcedCleanup,
                                false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged for display to the user instead of being shown in an error
                // dialog.
                Logger.LogMessage(LogMessageType.DisplayToUser, ex.Message, ex);
            }
        }

        /// <summary>
        /// Cmd open program can execute.
        /// </summary>
        private void Cmd_OpenProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Opening depends only on the CanRun capability; the item's state is checked on
            // execute.
            args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun);
        }

        /// <summary>
        /// Cmd open program execute.
        /// </summary>
        private void Cmd_OpenProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            // The object comes straight from the sender's DataContext. Remote-state senders from
            // design tabs give null, and nothing happens.
            IECObject item = SafeDataCast<IECObject>.From(sender);
            if (item == null)
            {
                return;
            }

            try
            {
                IECObjectPOU program = item as IECObjectPOU;
                if (program != null)
                {
                    // A protected POU shows the password dialog first. Cancelling it throws
                    // OperationCanceledException, which the catch below recognizes as a cancel and
                    // does not report.
                    PromptProgramPassword(sender as FrameworkElement, program);
                }

                // If the object is still protected after the prompt, nothing opens. This includes
                // a protected object that is not a POU, which never gets a prompt.
                if (item.IsProtected == true)
                {
                    return;
                }

                // Navigate to the program.
                ServiceManager.GetService<IECNavigator>().NavigateTo(item);

                // args is null when the double-click handler calls this method directly, so
                // Handled is set only for real command events.
                if (args != null)
                    args.Handled = true;
            }
            catch (Exception ex)
            {
                // Cancellations are silent; other errors are reported against the object's main
                // window.
                if (ex.IsCancel() == false)
                {
                    MPErrorReport.ReportError(item.MainWindow.Window, Localizable.TitleError, ex);
                }
            }
        }
        #endregion

        #region Runnable Task Commands
        /// <summary>
        /// Execution of Cmd_SetConfiguration
        /// </summary>
        /// <remarks>
        ///This is a shared command for IEC POU and Spy Lists.
        /// </remarks>
        private void Cmd_SetConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Forwards to the shared static core.
            Cmd_SetConfigurationCore_CanExecute(sender, e);
        }

        /// <summary>
        /// Static and public, so the same check can back bindings elsewhere. The project comes from
        /// an IEC object DataContext's main window, or else from an ItemGroupIecBase DataContext's
        /// Project.
        /// </summary>
        public static void Cmd_SetConfigurationCore_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                var obj = SafeDataCast<IECObject>.From(sender);
                IProject project = null;
                if (obj == null)
                {
                    // The group fallback is tried only when the DataContext is not an IEC object.
                    project = (sender as FrameworkElement)?.DataContext is ItemGroupIecBase ? ((ItemGroupIecBase)((FrameworkElement)sender).DataContext)?.Project : null;
                }
                //Try to get the project from the main window.
                project = project ?? obj?.MainWindow?.Project;

                // With no parameter, finding a project is enough. With a parameter, which names a
                // configuration to apply, the configuration manager must also be writable. So a
                // read-only manager disables the apply entries but leaves the dialog entry
                // enabled.
                e.CanExecute = project != null && (e.Parameter == null || TaskConfigurationManager.GetInstance(project).IsReadOnly == false);
            }
            catch (Exception)
            {
                // Any exception disables the command instead of escaping the CanExecute query.
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Forwards to the shared static core.
        /// </summary>
        private void Cmd_SetConfiguration_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Cmd_SetConfigurationCore_Execute(sender, e);
        }

        /// <summary>
        /// Shared Configuration execution:
        ///<br/> If a configuration name is available in the execution args, then apply the 
        ///configuration onto the project.
        ///<br/> Otherwise show a configuration window to the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void Cmd_SetConfigurationCore_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            //EventSenders originate from the EditControl or each row 
            //in the ProjectTreeview.
            try
            {
                var iecObj = SafeDataCast<IECObject>.From(sender);
                IProject project = null;
                // Resolves the project the same way as the CanExecute core. When neither source
                // gives one, the resulting exception is caught and reported below.
                if (iecObj == null)
                {
                    project = (sender as FrameworkElement)?.DataContext is ItemGroupIecBase ? ((ItemGroupIecBase)((FrameworkElement)sender).DataContext)?.Project : null;
                }
                //Try to get the project from the main window.
                project = project ?? iecObj.MainWindow.Project;

                // Casting to object makes this a plain reference test, unaffected by any ==
                // operator the project type might define.
                if ((object)project == null)
                    throw new ArgumentException("Can not apply configuration without context.");

                //Execution argument is a name for a configuration
                if (e.Parameter != null)
                {
                    // The parameter's string form is taken as the configuration name and applied
                    // directly, with no dialog.
                    string configName = e.Parameter.ToString();
                    TaskConfigurationManager.GetInstance(project).ApplyConfiguration(configName);
                }
                else
                {
                    // The active configuration object is disposed when the using block ends, which
                    // is after ShowChildDialog has returned from the TaskManager dialog.
                    using (ProjectActiveConfiguration curSettings = TaskConfigurationManager.GetInstance(project).BuildProjectActiveConfiguration(project.Controller))
                    {
                        var dialog = new TaskManager(curSettings, project.MainWindow);
                        project.MainWindow.ShowChildDialog(sender as FrameworkElement, dialog, allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentCenter);
                    }
                }
            }
            catch (Exception ex)
            {
                //Common error code
                MPErrorReport.ReportError(sender, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Prompts for program password.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="program">
        /// The program.
        /// </param>
        /// <exception cref="OperationCanceledException"> Thrown when the given user action is canceled. </exception>
        public static void PromptProgramPassword(FrameworkElement sender, IECObjectPOU program)
        {
            // An unprotected program needs no password, so the method returns at once.
            if (!program.IsProtected)
            {
                return;
            }

            // The protection dialog in AutoProtect mode serves as the password prompt for this one
            // program.
            bool? result = program.MainWindow.ShowChildDialog(sender, new IECProtectionDlg(program.Container, new[] { program }, IECObjectPOU.ProtectOption.AutoProtect),
                        allowShowParentWindowSwitch: true,
                        windowLocation: WindowLocation.ParentWindowBoundaries);

            if (result != true)
            {
                // Any result other than true throws, so callers skip the rest of their try block.
                // Callers that test IsCancel then drop the report.
                throw new OperationCanceledException();
            }
        }
        #endregion

        /// <summary>
        /// Cmd compile program can execute.
        /// </summary>
        private void Cmd_CompileProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // The assignment sits inside the condition: CanExecute first takes the capability
            // value. Only when that is true is it narrowed to a POU whose container is editable.
            if ((args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun)))
            {
                var item = SafeDataCast<IECObjectPOU>.From(sender);
                args.CanExecute = item != null && item.Container.IsEditable;
            }
        }

        /// <summary>
        /// Cmd compile program execute.
        /// </summary>
        private void Cmd_CompileProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECObjectPOU item = SafeDataCast<IECObjectPOU>.From(sender);
            if (item == null)
            {
                return;
            }

            try
            {
                // The password prompt comes first, so a cancelled prompt stops before any view
                // saves its contents.
                PromptProgramPassword(sender as FrameworkElement, item);

                // Ask all the program's views to save themselves.
                foreach (IItemViewBase view in item.AttachedViews)
                {
                    // Each attached view saves before the check, so CheckProgram sees what the
                    // views show rather than older stored content.
                    view.SaveContents(null);
                }

                item.Container.CheckProgram(item);
            }
            catch (Exception ex)
            {
                // This catch does not test IsCancel, so a cancelled password prompt is reported
                // here like any other error.
                MPErrorReport.ReportError(item.Container.MainWindow.Window, Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd import program can execute.
        /// </summary>
        private void Cmd_ImportProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IECContainer item = SafeDataCast<IECContainer>.From(sender);
            if (item == null)
            {
                // A folder sender maps to its container, so import works from container nodes and
                // folder nodes alike.
                item = SafeDataCast<VirtualFolder>.From(sender)?.Container;
            }

            // Import needs an editable, unprotected, loaded container and the CanImportExport
            // capability.
            e.CanExecute = item != null && item.IsEditable && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.CanImportExport);
        }

        /// <summary>
        /// Cmd import program execute.
        /// </summary>
        private void Cmd_ImportProgram_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = SafeDataCast<IECContainer>.From(sender);
            if (item == null)
            {
                item = SafeDataCast<VirtualFolder>.From(sender)?.Container;
            }

            if (item == null || !item.IsEditable)
            {
                return;
            }

            // A parameter holding descriptors limits what can be imported. Otherwise the container
            // descriptor's sub-item descriptors are used.
            IEnumerable<IItemDescriptorBase> descrs = e.Parameter as IEnumerable<IItemDescriptorBase> ?? item.Descriptor.SubItemDescriptors;

            if (descrs == null)
            {
                return;
            }

            StringBuilder filters = new StringBuilder();
            StringBuilder allFilters = new StringBuilder();

            // Each importable descriptor adds one filter entry per extension, and each extension
            // also joins the combined pattern. For example, descriptor 'A' with '.x' and '.y'
            // gives 'A|*.x|A|*.y|' and '*.x;*.y;'.
            foreach (IItemDescriptorBase descr in descrs)
            {
                if (descr.FileExtensions != null && descr.IsCapabilityEnabled(ProjectItemTypeCapabilities.CanImportExport))
                {
                    foreach (String fileExt in descr.FileExtensions)
                    {
                        filters.Append($"{descr.FriendlyName}|*{fileExt}|");
                        allFilters.Append($"*{fileExt};");
                    }
                }
            }

            // The combined entry goes last, and Trim(';') drops its trailing separator. The
            // example therefore ends with the localized label followed by '|*.x;*.y'. With no
            // importable extensions, that last entry has an empty pattern.
            string allFiles = $"{Localizable.StrAllSupported}|{allFilters.ToString()}";
            allFiles = allFiles.Trim(';');
            filters.Append(allFiles);


            FileOpenDialog dlgOpenFile = new FileOpenDialog(SharedLibrary.Properties.Localizable.StrExport);
            dlgOpenFile.Title = Localizable.TitleImportProgram;
            dlgOpenFile.Filter = filters.ToString();
            // Several files can be picked in one go.
            dlgOpenFile.Multiselect = true;

            if (dlgOpenFile.ShowDialog() != true)
            {
                return;
            }

            try
            {
                // Files are imported one at a time. An exception on one file leaves the loop, so
                // files imported earlier stay and later files are skipped.
                foreach(string fileName in dlgOpenFile.FileNames)
                {
                    // The extension is trimmed and upper-cased on both sides, so '.ST' matches
                    // '.st'. The first importable sub-descriptor listing that extension wins.
                    string extOfFile = Path.GetExtension(fileName).Trim().ToUpper();
                    ISubItemDescriptor defaultSubDescr = null;
                    foreach (ISubItemDescriptor subDescr in descrs.OfType<ISubItemDescriptor>())
                    {
                        if (subDescr.IsCapabilityEnabled(ProjectItemTypeCapabilities.CanImportExport))
                        {
                            foreach (String fileExt in subDescr.FileExtensions)
                            {
                                if (string.Compare(extOfFile, fileExt.Trim().ToUpper()) == 0)
                                {
                                    defaultSubDescr = subDescr;
                                    break;
                                }
                            }

                            // Stops the descriptor loop once a match was found in the inner
                            // extension loop.
                            if (defaultSubDescr != null)
                            {
                                break;
                            }
                        }
                    }

                    if (defaultSubDescr == null)
                    {
                        // When no extension matches, the first ISubItemDescriptor is used even if
                        // it lacks the import capability. If there is none, indexing throws, and
                        // the catch reports it.
                        defaultSubDescr = descrs.OfType<ISubItemDescriptor>().ToList()[0];
                    }

                    // Each file is imported under its file name without the extension.
                    IECObjectPOU newProg = item.ImportProgram(item.MainWindow.Window, WindowLocation.ParentCenter, fileName, Path.GetFileNameWithoutExtension(fileName), defaultSubDescr);

                    // Let the item do whatever is needs after it has been added by the user.
                    if (newProg != null)
                        newProg.SubItemContext.OnAddedByUser(sender as FrameworkElement, ItemOrigin.FromFile);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd export program can execute.
        /// </summary>
        private void Cmd_ExportProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IECObject item = SafeDataCast<IECObject>.From(sender);
            // Export is enabled for any IEC object DataContext with the UserCanExport capability;
            // the descriptor's extensions are checked only on execute.
            e.CanExecute = item != null && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanExport);
        }

        /// <summary>
        /// Cmd export program execute.
        /// </summary>
        private void Cmd_ExportProgram_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECObject item = SafeDataCast<IECObject>.From(sender);
            if (item == null)
            {
                return;
            }

            try
            {
                // Export goes ahead only when the object's descriptor lists at least one file
                // extension. Otherwise the command does nothing.
                IItemDescriptorBase descr = item.InternalGetDescriptor();
                if (descr != null && descr.FileExtensions != null && descr.FileExtensions.Count() > 0)
                {
                    StringBuilder filters = new StringBuilder();

                    if (descr.FileExtensions != null)
                    {
                        foreach (string fileExt in descr.FileExtensions)
                        {
                            filters.Append($"{descr.FriendlyName}|*{fileExt}|");
                        }
                    }

                    // After one entry per extension, the localized all-files entry is added.
                    filters.Append(Localizable.FilterAllFiles);

                    FileSaveDialog dlgSaveFile = new FileSaveDialog(SharedLibrary.Properties.Localizable.StrExport);
                    dlgSaveFile.Title = Localizable.TitleSaveProgram;
                    dlgSaveFile.AddExtension = true;
                    // The save dialog starts with the object's display name as the file name.
                    dlgSaveFile.FileName = item.DisplayName;
                    dlgSaveFile.Filter = filters.ToString();

                    if (dlgSaveFile.ShowDialog() != true)
                    {
                        return;
                    }

                    // The object writes itself to the chosen path.
                    item.ExportToFile(dlgSaveFile.FileName);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }


        /// <summary>
        /// Cmd Export Encrypted Task can execute.
        /// </summary>
        private void Cmd_ExportEncryptedTask_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ContainerTask item = SafeDataCast<ContainerTask>.From(sender);
            // Only a ContainerTask DataContext can be exported encrypted.
            e.CanExecute = item != null && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanExport);
        }

        /// <summary>
        /// Cmd export encrypted task execute.
        /// </summary>
        private void Cmd_ExportEncryptedTask_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ContainerTask item = SafeDataCast<ContainerTask>.From(sender);
            if (item == null)
            {
                return;
            }

            try
            {
                IItemDescriptorBase descr = item.InternalGetDescriptor();
                if (descr != null && descr.FileExtensions != null && descr.FileExtensions.Count() > 0)
                {
                    StringBuilder filters = new StringBuilder();

                    if (descr.FileExtensions != null)
                    {
                        foreach (string fileExt in descr.FileExtensions)
                        {
                            filters.Append($"{descr.FriendlyName}|*{fileExt}|");
                        }
                    }

                    filters.Append(Localizable.FilterAllFiles);

                    FileSaveDialog dlgSaveFile = new FileSaveDialog(SharedLibrary.Properties.Localizable.StrExport)
                    {
                        Title = Localizable.TitleSaveTask,
                        AddExtension = true,
                        FileName = item.DisplayName,
                        Filter = filters.ToString()
                    };

                    if (dlgSaveFile.ShowDialog() == true)
                    {
                        // Encrypts the task into the chosen file, then opens the containing folder
                        // with that file selected and shows a success message built from the
                        // localized format string.
                        item.Encrypt(dlgSaveFile.FileName);
                        MPSingletons.MainWindow.Window.OpenFolderSelectFile(dlgSaveFile.FileName, Localizable.StrTaskEncrypted,
                            Localizable.StrFileSuccessfullySavedTo_0_);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in encryption or in opening the folder are reported against the
                // sender's window.
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd properties can execute.
        /// </summary>
        private void Cmd_Properties_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            IECObject item = SafeDataCast<IECObject>.From(sender);
            args.CanExecute = item != null && IsCapabilityEnabled(ProjectItemTypeCapabilities.CanSettings);
        }

        /// <summary>
        /// Cmd properties execute.
        /// </summary>
        private void Cmd_Properties_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECObject prog = SafeDataCast<IECObject>.From(sender);
            if (prog != null)
            {
                // Properties open read-only when the object is locked or its container is
                // protected.
                bool isReadonly = prog.IsLocked || prog.Container.IsProtected;
                IRunnableItem item = prog.Container as IRunnableItem;

                // A running container also forces read-only; a container that is not runnable
                // never does.
                if (item?.IsRunning == true)
                {
                    isReadonly = true;
                }

                // Create properties window.
                IECObjectDescriptor desc = prog.EditableProperties;
                // The validator returns null, meaning no error, for the current name compared
                // without regard to case, so renaming 'Main' to 'MAIN' passes. An empty name gets
                // the empty-name error. Any other name goes through the name generator's check
                // against the container.
                IECPropertiesWindow w = new IECPropertiesWindow(desc, v =>
                {
                    if (String.Compare(v.Name, prog.DisplayName, true) == 0)
                    {
                        return null;
                    }

                    return !String.IsNullOrEmpty(v.Name)
                        ? ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(v.Name, prog.Container, null)
                        : Localizable.ErrNameCanNotBeEmpty;
                }, isReadonly);

                // The dialog runs inside the main window's try/catch wrapper.
                prog.MainWindow.RunTryCatchBlock(() =>
                {
                    if (prog.Container.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu()
                        , w, 
                        allowShowParentWindowSwitch: true, 
                        windowLocation: WindowLocation.ParentWindowBoundaries) == true && !isReadonly)
                    {
                        // Edited properties are written back only when the dialog returns true and
                        // the window was not read-only.
                        prog.EditableProperties = desc;
                    }
                });
            }
        }

        /// <summary>
        /// Cmd rename program can execute.
        /// </summary>
        private void Cmd_RenameProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            IECObject item = SafeDataCast<IECObject>.From(sender);
            if (item != null)
            {
                //Used for renaming items from tree nodes (legacy?)
                args.CanExecute = item.CanRename;
                return;
            }

            //Used for renaming items from design area tabs only
            if (sender is FrameworkElement fe)
            {
                var remoteState = fe.DataContext as IProjectItemRemoteState;
                if (remoteState != null)
                {
                    // A design tab carries a remote state, which the factory maps back to its
                    // item. Any other sender disables renaming.
                    args.CanExecute = IECObjectFactory.ItemFromRemoteState(remoteState).CanRename;
                    return;
                }
            }

            args.CanExecute = false;
        }

        /// <summary>
        /// Cmd rename program execute.
        /// </summary>
        private void Cmd_RenameProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECObject item = SafeDataCast<IECObject>.From(sender);
            if (item == null)
            {
                return;
            }

            // The rename is anchored at the tree item header found from the sender's context menu.
            item.Rename(sender.GetTreeViewItemHeaderFromContextMenu());
        }

        /// <summary>
        /// Cmd rename folder can execute.
        /// </summary>
        private void Cmd_RenameFolder_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            VirtualFolder folder = VirtualFolder.FromContext(sender, null);
            // A sender that does not resolve to a folder disables folder renaming.
            args.CanExecute = folder != null ? folder.CanRename : false;
        }

        /// <summary>
        /// Rename folder execute.
        /// </summary>
        private void Cmd_RenameFolder_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            VirtualFolder folder = VirtualFolder.FromContext(sender, null);
            if (folder == null)
            {
                return;
            }

            // Unlike program rename, the folder dialog is anchored at the sender itself.
            folder.Rename(sender as FrameworkElement);
        }

        /// <summary>
        /// Cmd convert program can execute.
        /// </summary>
        private void Cmd_ConvertProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Conversion applies only to a POU DataContext.
            IECObjectPOU obj = SafeDataCast<IECObjectPOU>.From(sender);
            if (obj == null)
            {
                args.CanExecute = false;
                return;
            }

            // The target language defaults to ST. A parameter naming a POULanguage member
            // overrides it, and a failed parse leaves the enum's default value.
            POULanguage lang = POULanguage.ST;
            if (args.Parameter != null)
            {
                Enum.TryParse<POULanguage>(args.Parameter.ToString(), out lang);
            }

            // FFLD programs are never converted. Others need a container that is not running, a
            // target that differs from the current language, and agreement from CanConvertTo.
            if (obj.SubItemContext.ProgramDescriptor.ProgramLanguage != POULanguage.FFLD)
            {
                IECContainer item = obj.Container;
                args.CanExecute = CommonIsDebugCheck(item) == false
                    && obj.SubItemContext.ProgramDescriptor.ProgramLanguage != lang && obj.CanConvertTo(lang);
            }
            else
            {
                args.CanExecute = false;
            }
        }

        /// <summary>
        /// Cmd convert program execute.
        /// </summary>
        private void Cmd_ConvertProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECObjectPOU obj = SafeDataCast<IECObjectPOU>.From(sender);
            if (obj == null)
            {
                return;
            }

            // A locked object gets a warning instead of an error report, and nothing is converted.
            if (obj.IsLocked == true)
            {
                MPErrorReport.DisplayWarning(Window.GetWindow(sender as DependencyObject), Localizable.TitleCanNotConvertProgram,
                           Localizable.StrProgramIsOpenForEditing);
                return;
            }

            // A non-editable container also gets a warning, before any password prompt.
            if (obj.Container.IsEditable == false)
            {
                MPErrorReport.DisplayWarning(Window.GetWindow(sender as DependencyObject), Localizable.TitleCanNotConvertProgram,
                           Localizable.IECRunningCantConvertProgram);
                return;
            }

            try
            {
                // The password prompt comes before the language is parsed; cancelling it is
                // reported by the catch below.
                PromptProgramPassword(sender as FrameworkElement, obj);

                POULanguage lang = POULanguage.ST;
                if (args.Parameter != null)
                {
                    Enum.TryParse<POULanguage>(args.Parameter.ToString(), out lang);
                }

                // Converting to the current language does nothing.
                if (obj.SubItemContext.ProgramDescriptor.ProgramLanguage != lang)
                {
                    obj.ConvertTo(lang);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject),
                    Localizable.TitleCanNotConvertProgram, ex);
            }
        }

        /// <summary>
        /// Cmd copy program can execute.
        /// </summary>
        private void Cmd_CopyProgram_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // The assignment sits inside the condition: the capability value is stored first. Only
            // when it is true does the POU test narrow it.
            if ((args.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate)))
            {
                var obj = SafeDataCast<IECObjectPOU>.From(sender);

                if (obj == null)
                {
                    args.CanExecute = false;
                    return;
                }

                IECContainer item = obj.Container;
                // Copying is blocked only while the container is running.
                args.CanExecute = CommonIsDebugCheck(item) == false;
            }
        }

        /// <summary>
        /// Cmd copy program execute.
        /// </summary>
        private void Cmd_CopyProgram_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECObjectPOU prog = SafeDataCast<IECObjectPOU>.From(sender);

            if (prog == null)
            {
                return;
            }

            // Execute also requires an editable container and shows a warning otherwise.
            if (prog.Container.IsEditable == false)
            {
                MPErrorReport.DisplayWarning(MPSingletons.MainWindow.Window, Localizable.TitleCanNotCopyProgram,
                           Localizable.IECRunningCantCopyProgram);
                return;
            }

            try
            {
                // The password check comes before the name prompt; cancelling it is reported by
                // the catch below.
                PromptProgramPassword(sender as FrameworkElement, prog);

                // Kept in a local so the validator lambda can use it. Here prog is passed as the
                // third argument to ValidateNewProgramOrTypeName, where the add paths pass null.
                IECContainer container = prog.Container;

                // Show rename dialog.
                string newProgramName = RenameDlg.ShowRenameDlg(
                    sender.GetTreeViewItemHeaderFromContextMenu(), prog.DisplayName, (s, n) =>
                    {
                        string error = ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(n, container, prog);
                        if (String.IsNullOrEmpty(error) == false)
                        {
                            s.ShowNameProblemTooltip(error);
                            return false;
                        }

                        return true;
                    }, prog.MainWindow, SharedLibrary.Properties.Localizable.CmdProgramCopy, WindowLocation.ParentWindowBoundaries);

                // Copy it if the dialog was OK'd and the name changed.
                if (newProgramName != prog.DisplayName)
                {
                    // The copy is made under the new name.
                    prog.Copy(newProgramName);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd open variables can execute.
        /// </summary>
        private void Cmd_OpenVariables_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            var item = ItemFromEventSender(sender);
            // Needs an unprotected, loaded container and the CanRun capability.
            args.CanExecute = item != null && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun);
        }

        /// <summary>
        /// Cmd open variables execute.
        /// </summary>
        private void Cmd_OpenVariables_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECContainer prog = ItemFromEventSender(sender);
            if (prog != null)
            {
                IMainWindow mw = prog.Project.MainWindow;
                mw.RunTryCatchBlock(() =>
                {
                    // Asks the main window for the variables tool window through its factory. If
                    // the result is not an IECVariablesToolControl, the cast gives null and no
                    // context is set.
                    IECVariablesToolControl varFrame = mw.OpenToolWindow(IECVariablesToolControl.Factory, true) as IECVariablesToolControl;

                    if (varFrame != null)
                    {
                        // Points the tool window at this container.
                        varFrame.SetContext(prog);
                    }
                });
            }
        }

        /// <summary>
        /// Cmd open types can execute.
        /// </summary>
        private void Cmd_OpenTypesEditor_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            var item = ItemFromEventSender(sender);
            // Same gate as the variables command: unprotected, loaded, CanRun.
            args.CanExecute = item != null && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun);
        }

        /// <summary>
        /// Cmd open types editor execute.
        /// </summary>
        private void Cmd_OpenTypesEditor_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECContainer prog = ItemFromEventSender(sender);
            if (prog != null)
            {
                IMainWindow mw = prog.Project.MainWindow;
                mw.RunTryCatchBlock(() =>
                {
                    // Shows TypesWindow for the container, inside the main window's try/catch
                    // wrapper.
                    TypesWindow wnd = new TypesWindow(prog);
                    mw.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), wnd, allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentWindowBoundaries);
                }, true);
            }
        }

        /// <summary>
        /// Cmd add spy can execute.
        /// </summary>
        private void Cmd_AddSpy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ItemFromEventSender(sender);
            // Adding a spy list needs an unprotected, loaded container and UserCanCreate.
            e.CanExecute = item != null && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Cmd add spy execute.
        /// </summary>
        private void Cmd_AddSpy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (item == null)
            {
                return;
            }

            try
            {
                // The rename dialog is anchored at the context menu's tree item header.
                AddSpyList(sender.GetTreeViewItemHeaderFromContextMenu(), item);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Add a new spy list to the given container.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="container">The IEC container running the list.</param>
        /// <returns> The new spy list. </returns>
        internal static IECObjectSpyList AddSpyList(FrameworkElement sender, IECContainer container)
        {
            IECObjectSpyList spyList = null;

            // The starting name comes from the generator, based on the localized new-spy-list
            // label and the container's existing names.
            string name = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName(Localizable.StrNewSpyList, container);

            // The rename dialog validates as the user types, showing a tooltip and refusing OK
            // while the name has an error.
            if (RenameDlg.ShowRenameDlg(ref name, sender,
                    (s, n) =>
                    {
                        string error = ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(n, container, null);
                        if (String.IsNullOrEmpty(error) == false)
                        {
                            s.ShowNameProblemTooltip(error);
                            return false;
                        }

                        return true;
                    }, container.MainWindow, Localizable.StrName))
            {
                // The final name is validated once more. Both a cancelled dialog and a failed
                // check leave spyList null.
                if (String.IsNullOrEmpty(ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(name, container, null)))
                {
                    spyList = container.AddNewSpyList(name, "", null);
                }
            }

            // Returns the new list, or null when nothing was added.
            return spyList;
        }

        /// <summary>
        /// Cmd add recipe can execute.
        /// </summary>
        private void Cmd_AddRecipe_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ItemFromEventSender(sender);
            // Adding a recipe has the same gate as adding a spy list.
            e.CanExecute = item != null && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Cmd add recipe execute.
        /// </summary>
        private void Cmd_AddRecipe_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (item == null)
            {
                return;
            }

            try
            {
                // The starting name is based on the localized new-recipe label and made unique
                // within the container.
                string name = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName(Localizable.StrNewRecipe, item);

                if (RenameDlg.ShowRenameDlg(ref name, sender.GetTreeViewItemHeaderFromContextMenu(),
                        (s, n) =>
                        {
                            string error = ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(n, item, null);
                            if (String.IsNullOrEmpty(error) == false)
                            {
                                s.ShowNameProblemTooltip(error);
                                return false;
                            }

                            return true;
                        }, item.MainWindow, Localizable.StrName))
                {
                    // As with spy lists, the name is checked again after the dialog before the
                    // recipe is added.
                    if (String.IsNullOrEmpty(ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(name, item, null)))
                    {
                        item.AddNewRecipe(name);
                    }
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd import Recipe can execute.
        /// </summary>
        private void Cmd_ImportRecipeFromFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ItemFromEventSender(sender);
            // Recipe import needs an unprotected, loaded container and CanImportExport.
            e.CanExecute = item != null && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.CanImportExport);
        }

        /// <summary>
        /// Cmd import recipe execute.
        /// </summary>
        private void Cmd_ImportRecipeFromFile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (item == null)
            {
                return;
            }

            try
            {
                // First, select a file.
                FileOpenDialog dlgOpenFile = new FileOpenDialog(SharedLibrary.Properties.Localizable.StrExport);
                dlgOpenFile.Title = Localizable.TitleImportRecipe;
                // Only .csv files are offered, and the chosen file must exist.
                dlgOpenFile.Filter = $"{Localizable.StrRecipeFileExtensionTitle}|*.csv";
                dlgOpenFile.CheckFileExists = true;
                dlgOpenFile.Multiselect = false;

                if (dlgOpenFile.ShowDialog() != true)
                {
                    return;
                }

                var filePath = dlgOpenFile.FileName;

                // The proposed name is the file name without extension, adjusted by the generator
                // against the names already in the container.
                var name = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName(Path.GetFileNameWithoutExtension(filePath), item);
                // A semicolon is the starting delimiter. It is passed by ref, so the value the
                // dialog leaves behind is the one ImportRecipe receives.
                string delimiter = ";";

                // The import runs only when the dialog returns true and the final name validates.
                // The && stops evaluation early, so a cancelled dialog skips the recheck.
                if (RecipeImportDlg.ShowRecipeImportDlg(ref name, sender as FrameworkElement,
                    (s, n) =>
                    {
                        string error = ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(n, item, null);
                        if (String.IsNullOrEmpty(error) == false)
                        {
                            s.ShowNameProblemTooltip(error);
                            return false;
                        }

                        return true;
                    }, ref delimiter, item.MainWindow)
                    && String.IsNullOrEmpty(ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(name, item, null)))
                {
                    item.ImportRecipe(sender as FrameworkElement, filePath, name, delimiter);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd export Recipe can execute.
        /// </summary>
        internal void Cmd_ExportRecipeToFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ItemFromEventSender(sender);
            // CanExecute tests the resolved container, while execute requires a recipe
            // DataContext. A sender without one does nothing.
            e.CanExecute = item != null && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanExport);
        }

        /// <summary>
        /// Cmd export Recipe execute.
        /// </summary>
        internal void Cmd_ExportRecipeToFile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECObjectRecipe recipe = SafeDataCast<IECObjectRecipe>.From(sender);
            if (recipe == null)
            {
                return;
            }

            // Export of the recipe, including any file dialog, is left to RecipeViewModel.
            RecipeViewModel.ExportRecipe(recipe, sender as DependencyObject);
        }

        /// <summary>
        /// Cmd create folder can execute.
        /// </summary>
        private void Cmd_CreateFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            // Creating a folder needs an editable, unprotected, loaded container and
            // UserCanCreate.
            e.CanExecute = item != null && item.IsEditable && !item.IsProtected && item.IsContentLoaded && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
            if (e.CanExecute)
            {
                // The target is the folder under the sender, or the container's root folder as a
                // fallback, and it must accept children.
                VirtualFolder folder = VirtualFolder.FromContext(sender, item.RootFolder);
                e.CanExecute = folder.CanHaveChildren;
            }
        }

        /// <summary>
        /// Cmd create folder execute.
        /// </summary>
        private void Cmd_CreateFolder_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (item == null)
            {
                return;
            }

            // Execute finds the target folder the same way and silently stops if it cannot have
            // children.
            var parent = VirtualFolder.FromContext(sender, item.RootFolder);

            if (!parent.CanHaveChildren)
            {
                return;
            }

            try
            {
                // The default name comes from the localized new-folder label and is made unique
                // within the parent.
                string name = ServiceManager.GetService<IECNameGenerator>().GenerateNewFolderName(Localizable.StrNewFolder, parent);

                if (RenameDlg.ShowRenameDlg(ref name, sender.GetTreeViewItemHeaderFromContextMenu(),
                    (s, n) =>
                    {
                        string error = ServiceManager.GetService<IECNameGenerator>().ValidateNewFolderName(n, parent);
                        if (String.IsNullOrEmpty(error) == false)
                        {
                            s.ShowNameProblemTooltip(error);
                            return false;
                        }

                        return true;
                    }, item.MainWindow, Localizable.StrName)
                    && String.IsNullOrEmpty(ServiceManager.GetService<IECNameGenerator>().ValidateNewFolderName(name, parent))) // The last check is required to make a final decision about what the current name is
                {
                    // The folder is created only after both the dialog check and the final check
                    // pass.
                    parent.CreateChild(name);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd delete folder can execute.
        /// </summary>
        private void Cmd_DeleteFolder_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = CanDeleteItem(sender);
            if (args.CanExecute)
            {
                VirtualFolder folder = VirtualFolder.FromContext(sender, null);
                // Folder deletion also needs the sender to be a user folder, so system folders
                // cannot be deleted.
                args.CanExecute = folder != null ? folder.FolderType == VirtualFolderItemType.UserFolder : false;
            }
        }

        /// <summary>
        /// Fills the list.
        /// </summary>
        /// <param name="allItems">
        /// All items.
        /// </param>
        /// <param name="parent">
        /// The parent.
        /// </param>
        private static void FillList(List<IECObject> allItems, VirtualFolder parent)
        {
            // Lists in pre-order: the folder itself, then its children in order, with each
            // subfolder expanded in place by recursion. For example, F with children P1 and then
            // G, where G holds P2, gives [F, P1, G, P2].
            allItems.Add(parent);

            // Only IEC objects among the project items are listed; other child kinds are left out.
            foreach (IECObject item in parent.ProjectItems.OfType<IECObject>())
            {
                if (item is VirtualFolder)
                {
                    FillList(allItems, item as VirtualFolder);
                }
                else
                {
                    allItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Cmd delete folder execute.
        /// </summary>
        private void Cmd_DeleteFolder_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            VirtualFolder folder = VirtualFolder.FromContext(sender, null);
            if (folder == null)
            {
                return;
            }

            // A non-editable container gets a warning before any confirmation is shown.
            if (folder.Container.IsEditable == false)
            {
                MPErrorReport.DisplayWarning(MPSingletons.MainWindow.Window, Localizable.TitleCanNotDeleteFolder, Localizable.IECRunningCantDeleteProgram);
                return;
            }

            // Repeats the user-folder rule from CanExecute, this time with a warning.
            if (folder.FolderType != VirtualFolderItemType.UserFolder)
            {
                MPErrorReport.DisplayWarning(MPSingletons.MainWindow.Window, Localizable.TitleCanNotDeleteFolder, Localizable.StrCanNotDeleteSystemFolder);
                return;
            }

            Pelrorix.Windows.Controls.TaskDialog td = new Pelrorix.Windows.Controls.TaskDialog();
            td.TaskDialogWindow.IsCloseButtonEnabled = true;
            td.TaskDialogWindow.ShowInTaskbar = false;
            td.Header = Localizable.TitleDeleteProgram;
            MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Question);
            td.Detail = null;
            td.TaskDialogWindow.Owner = td.ParentWindow = Window.GetWindow(sender as DependencyObject);
            td.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.YesNo;
            td.DefaultResult = Pelrorix.Windows.Controls.TaskDialogResult.No;
            // Same Yes/No confirmation as program deletion, centred on its owner.
            td.TaskDialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            List<IECObject> items = new List<IECObject>();
            // The confirmation lists the folder and everything below it, so the user sees what the
            // delete covers.
            FillList(items, folder);

            DeleteProgramAction deleteProgramAction = new DeleteProgramAction(td.TaskDialogWindow, items)
            {
                AllowLocalFilesCheckbox = false // We can't select individual files to delete.
            };

            DeleteProgramAction content = deleteProgramAction;
            td.Content = content;

            if (td.Show() != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
            {
                return;
            }

            try
            {
                // A failed removal is reported with the failed-delete message against the main
                // window.
                folder.RemoveFromProject();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrFailedToDeleteProgram, ex);
            }
        }

        /// <summary>
        /// Cmd build can execute.
        /// </summary>
        private void Cmd_Build_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = false;
            var item = ItemFromEventSender(sender);
            // Falls back to the command parameter, handled like a sender, when the sender gives no
            // container.
            item = item != null ? item : ItemFromEventSender(args.Parameter);

            // Build needs loaded content, at least one program, a debug manager that is not
            // running, and a container that is not a library.
            args.CanExecute = item != null &&
                              item.IsContentLoaded &&
                              item.Programs.Any()
                              && item.DebugManager != null &&
                              !item.DebugManager.IsRunning && !item.IsLibrary;
        }

        /// <summary>
        /// Cmd Build execute
        /// </summary>
        private void Cmd_Build_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            try
            {
                var item = ItemFromEventSender(sender);
                item = item != null ? item : ItemFromEventSender(args.Parameter);

                // Only tasks are compiled; any other container ends here.
                if (item == null || !(item is ContainerTask))
                {
                    return;
                }

                var container = item as ContainerTask;
                // The result of Compile is not used, and the empty catch below swallows any
                // exception it throws.
                container?.Compile();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Cmd start can execute.
        /// </summary>
        private void Cmd_Start_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            var item = ItemFromEventSender(sender);
            // Same sender-then-parameter lookup as Build.
            item = item != null ? item : ItemFromEventSender(args.Parameter);

            // Start depends only on ContainerTask.CanRun.
            args.CanExecute = item is ContainerTask && (item as ContainerTask).CanRun;
        }

        /// <summary>
        /// Cmd start execute.
        /// </summary>
        private void Cmd_Start_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECContainer obj = ItemFromEventSender(sender);
            obj = obj != null ? obj : ItemFromEventSender(args.Parameter);

            if (obj == null)
            {
                return;
            }

            ContainerTask task = obj as ContainerTask;

            try
            {
                // Runs with the task's own process affinity. When the container is not a task, the
                // null-conditional call does nothing.
                task?.Run(task.ProcessAffinity);
            }
            catch (IECContainer.CompileException ex)
            {
                // A compile error is reported by the exception itself, against the task.
                ex.ReportError(task);
            }
            catch (Exception ex)
            {
                // Other errors are reported unless they are cancellations.
                if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError,
                        ex);
                }
            }
        }

        /// <summary>
        /// Cmd run on can execute.
        /// </summary>
        private void Cmd_RunOnProcess_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ItemFromEventSender(sender);
            item = item != null ? item : ItemFromEventSender(e.Parameter);

            // Enabled on the same terms as Start.
            e.CanExecute = item is ContainerTask && (item as ContainerTask).CanRun;
        }

        /// <summary>
        /// Cmd run on execute.
        /// </summary>
        private void Cmd_RunOnProcess_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ContainerTask item = ItemFromEventSender(sender) as ContainerTask;
            if (item != null)
            {
                // A task that is not compiled gets compiled first.
                if (!item.IsCompiled)
                {
                    // If it is running, the user must agree to stop it (the default is Yes).
                    // Answering No leaves everything untouched.
                    if (item.IsRunning)
                    {
                        var result = MPMessageBox.Show(MPMessageBox.Outlook.Information,
                            Window.GetWindow(sender as DependencyObject),
                            Localizable.TitleIECTask,
                            Localizable.PromptStopBeforeBuild,
                            Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                            Pelrorix.Windows.Controls.TaskDialogResult.Yes);
                        if (result != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                        {
                            return;
                        }

                        item.Stop();
                    }

                    // A failed compile shows a warning and stops, so the run configuration window
                    // is not opened.
                    if (!item.Compile())
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Warning,
                            Window.GetWindow(sender as DependencyObject),
                            Localizable.TitleCompilationFailure,
                            Localizable.PromptRunPrevious,
                            Pelrorix.Windows.Controls.TaskDialogButton.OK,
                            Pelrorix.Windows.Controls.TaskDialogResult.Ok);
                        return;
                    }
                }
                // Reached when the task was already compiled or has just compiled successfully;
                // opens the run configuration window in Run mode.
                item.MainWindow.ShowRunnableCfgWindow(item, RunnableCFGWindow.Run, null);
            }
        }

        /// <summary>
        /// Cmd set autorun can execute.
        /// </summary>
        private void Cmd_SetAUTORUN_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var item = ItemFromEventSender(sender);
            // Enabled for any container that is not a library. Execute also requires an
            // IRunnableItem and does nothing otherwise.
            e.CanExecute = item != null && !item.IsLibrary;
        }

        /// <summary>
        /// Cmd set autorun execute.
        /// </summary>
        private void Cmd_SetAUTORUN_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (item != null && item is IRunnableItem)
            {
                // Opens the same configuration window used for running, in AutoRun mode.
                item.MainWindow.ShowRunnableCfgWindow(item as IRunnableItem, RunnableCFGWindow.AutoRun, null);
            }
        }

        /// <summary>
        /// Cmd stop can execute.
        /// </summary>
        private void Cmd_Stop_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            IECContainer item = ItemFromEventSender(sender);
            if (!(item is ContainerTask))
            {
                args.CanExecute = false;
                return;
            }

            ContainerTask task = item as ContainerTask;

            // Stop is enabled only while the task is running.
            args.CanExecute = task.IsRunning;
        }

        /// <summary>
        /// Cmd stop execute.
        /// </summary>
        private void Cmd_Stop_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            IECContainer obj = ItemFromEventSender(sender);
            if (obj == null || !(obj is ContainerTask))
            {
                return;
            }

            ContainerTask task = obj as ContainerTask;

            // Execute does not check IsRunning again; the stop is left to the task.
            task.Stop();
        }
        #region Executable Command
        /// <summary>
        /// Cmd executable info can execute.
        /// </summary>
        private void Cmd_ExecutableInfo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            // Needs a container whose debug manager exists and is connected.
            e.CanExecute = item != null && item.DebugManager != null && item.DebugManager.IsConnected;
        }

        /// <summary>
        /// Cmd executable info execute.
        /// </summary>
        private void Cmd_ExecutableInfo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);

            if (item == null)
            {
                return;
            }

            if (item.DebugManager == null)
            {
                return;
            }

            // Execute repeats the connection check, so nothing opens once the link has dropped.
            if (!item.DebugManager.IsConnected)
            {
                return;
            }

            ExecutableInfo executableInfo = new ExecutableInfo();
            // The info window binds directly to the container's debug manager.
            executableInfo.DataContext = item.DebugManager;

            var MW = item.MainWindow;
            if (MW != null)
            {
                // Without a main window, nothing is shown.
                MW.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), executableInfo, allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentWindowBoundaries);
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether manage IEC resources visibility.
        /// </summary>
        /// <value>
        /// true if manage IEC resources visibility, false if not.
        /// </value>
        public static Visibility ManageIECResourcesVisibility
        {
            get
            {
                // Returns the constant Collapsed.
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Cmd manage IEC resources command handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Cmd_ManageIECResources_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Since the visibility getter is the constant Collapsed, the handler always returns
            // here.
            if (ManageIECResourcesVisibility != Visibility.Visible)
            {
                return;
            }

            var item = ItemFromEventSender(sender);

            if (item == null)
            {
                return;
            }

            List<ToolBoxCategory> allCats = null;
            ToolBoxComponentListener allListener = null;
            ToolBoxCategory defaultCategory = null;

            // FillCategories fills the categories, listener and default category through ref, from
            // every block the container makes available.
            Views.FunctionBlockToolBoxComponent.FillCategories(ref allCats, ref allListener, item.GetAllAvailableBlocks(null, true, true),
                        true, ref defaultCategory);

            // Remove all.
            foreach (var component in allListener.Components.ToList())
            {
                // Removes the listener's components while looping over a ToList snapshot, because
                // changing a collection while enumerating it directly can throw.
                allListener.Components.Remove(component);
            }

            // The management window receives the categories filled above.
            var dlg = new ManageIECResourcesWindow(allCats);
            item.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg, allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentCenter);
        }
        #region 
        /// <summary>
        /// Cmd Manage IEC Resource object command.
        /// </summary>
        private void Cmd_ManageIECResources_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled by the CanRun capability alone.
            e.CanExecute = IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun);
        }
        #endregion

        #region Types commands
        /// <summary>
        ///  Cmd add structure can execute.
        /// </summary>
        private void Cmd_AddStructure_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            Models.IECContainer item = ItemFromEventSender(sender);
            // Needs an editable container and UserCanCreate. The null-conditional compare treats a
            // missing container as not editable.
            args.CanExecute = item?.IsEditable == true && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Cmd add structure execute.
        /// </summary>
        private void Cmd_AddStructure_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            VirtualFolder folder = SafeDataCast<VirtualFolder>.From(sender);
            // A folder sender supplies both the container and the target folder.
            Models.IECContainer container = folder?.Container;
            if (container == null)
            {
                // Otherwise the container comes from the general sender lookup, and the new type
                // stays in whatever folder it was created in.
                container = ItemFromEventSender(sender);
            }

            if (container == null)
            {
                return;
            }

            try
            {
                // A unique name is built from the fixed base 'NewStructure'.
                string name = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName("NewStructure", container);

                IECObjectStruct type = container.AddNewStructureType(name, "", "", -1);

                //The user can create new types right from a folder context menu.
                if (folder != null && type.Folder != folder)
                {
                    // Moves the new type into the clicked folder when it was created somewhere
                    // else.
                    type.Folder = folder;
                }

                // The navigator is asked to show the new type right away.
                ServiceManager.GetService<IECNavigator>().NavigateTo(type);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd add enumeration can execute.
        /// </summary>
        private void Cmd_AddEnumeration_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            IECContainer item = ItemFromEventSender(sender);
            // Same gate as adding a structure.
            args.CanExecute = item?.IsEditable == true && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Cmd add enumeration execute.
        /// </summary>
        private void Cmd_AddEnumeration_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            VirtualFolder folder = SafeDataCast<VirtualFolder>.From(sender);
            IECContainer container = folder?.Container;
            if (container == null)
            {
                container = ItemFromEventSender(sender);
            }

            if (container == null)
            {
                return;
            }

            try
            {
                // A unique name is built from the fixed base 'EnumType'.
                string name = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName("EnumType", container);

                // New enumerations start with two members, V1 and V2.
                IECObjectEnum type = container.AddNewEnumType(name, "", new string[] { "V1", "V2" }, -1);

                //The user can create new types right from a folder context menu.
                if (folder != null && type.Folder != folder)
                {
                    // Moves the type into the clicked folder, as for structures.
                    type.Folder = folder;
                }

                ServiceManager.GetService<IECNavigator>().NavigateTo(type);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd add bitfield can execute.
        /// </summary>
        private void Cmd_AddBitField_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            IECContainer item = ItemFromEventSender(sender);
            // Same gate as the other type commands.
            args.CanExecute = item?.IsEditable == true && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Cmd add bitfield execute.
        /// </summary>
        private void Cmd_AddBitField_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            VirtualFolder folder = SafeDataCast<VirtualFolder>.From(sender);
            IECContainer container = folder?.Container;

            if (container == null)
            {
                container = ItemFromEventSender(sender);
            }

            if (container == null)
            {
                return;
            }

            try
            {
                // A unique name is built from the fixed base 'BitFieldType'.
                string name = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName("BitFieldType", container);

                // New bit fields start with INT as their base type.
                IECObjectBitField type = container.AddNewBitFieldType(name, "INT", -1, "", null);

                //The user can create new types right from a folder context menu.
                if (folder != null && type.Folder != folder)
                {
                    // Moves the type into the clicked folder, as for structures.
                    type.Folder = folder;
                }

                ServiceManager.GetService<IECNavigator>().NavigateTo(type);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Localizable.TitleError, ex);
            }
        }

        /// <summary>
        /// Cmd import types can execute.
        /// </summary>
        private void Cmd_ImportTypes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            // Importing types has the same editable and UserCanCreate gate as creating them.
            e.CanExecute = item?.IsEditable == true && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Cmd import types execute.
        /// </summary>
        private void Cmd_ImportTypes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            // The import wizard is built for the container found from the sender and shown from
            // the main window singleton.
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ImportTypesWizard.CreateImportWizard(item), allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentWindowBoundaries);
        }

        /// <summary>
        /// Export all types.
        /// </summary>
        private void Cmd_ExportTypes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            IECContainer item = ItemFromEventSender(sender);
            // The export wizard gets the container and an empty string as its second argument.
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, ExportTypesWizard.CreateExportWizard(item, String.Empty), allowShowParentWindowSwitch: true, windowLocation: WindowLocation.ParentWindowBoundaries);
        }

        /// <summary>
        /// Cmd copy type can execute.
        /// </summary>
        private void Cmd_CopyType_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            IECContainer item = ItemFromEventSender(sender);
            // Copying a type has the same editable and UserCanCreate gate.
            args.CanExecute = item?.IsEditable == true && IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
        }

        /// <summary>
        /// Cmd copy type execute.
        /// </summary>
        private void Cmd_CopyType_Execute(object sender, ExecutedRoutedEventArgs args)
        {
            if (sender is FrameworkElement fe)
            {
                // The sender's DataContext must itself be a type; any other sender does nothing.
                if (fe.DataContext is IECObjectType selectedType)
                {
                    IECContainer item = ItemFromEventSender(sender);
                    if (item != null)
                    {
                        item.Project.MainWindow.RunTryCatchBlock(() =>
                        {
                            // The name prompt is filled in with the source type's display name. An
                            // empty or null result cancels the copy.
                            string name = IECObjectType.PromptForNewTypeName(item.Project.MainWindow.Window, item, selectedType.DisplayName);

                            if (!string.IsNullOrEmpty(name))
                            {
                                IECObject newType = selectedType.Copy(name);

                                if (newType != null)
                                {
                                    // The copy goes into the same folder as the source and is then
                                    // shown through the navigator.
                                    newType.Folder = selectedType.Folder;
                                    ServiceManager.GetService<IECNavigator>().NavigateTo(newType);
                                }
                            }
                        });
                    }
                }
            }
        }
        #endregion

        #region Tree View Item Event Handlers
        private void MouseDoubleClickHandler(object sender, MouseButtonEventArgs args)
        {
            // A double-click opens the item only when the task descriptor grants CanRun. Otherwise
            // a tooltip says the rights are missing.
            var progDescriptor = ServiceManager.GetService<TaskDescriptor>() as IProjectItemDescriptor;
            if (progDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun))
            {
                // Switch to the program's editor.
                Cmd_OpenProgram_Execute(sender, null);
                // Marking the event handled stops the double-click from bubbling to parent tree
                // items.
                args.Handled = true;
                return;
            }
            else
            {
                // No rights
                ShowNoEditMsg(sender as UIElement, Localizable.ErrCannotOpenNoRights);
            }
        }

        private void TreeViewItem_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Uses OriginalSource, the element that raised the key event, so the lookup uses that
            // element's DataContext rather than that of the element the handler is attached to.
            if (e.Key == Key.Delete)
            {
                if (CanDeleteItem(e.OriginalSource))
                {
                    DeleteItem(e.OriginalSource);
                }
                // Delete is marked handled even when deletion is not allowed, so the key goes no
                // further.
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Determines whether this item or its container may be deleted.
        /// </summary>
        /// <param name="sender">
        /// The event senders.
        /// </param>
        /// <returns>
        /// True if the item may be deleted, false if not.
        /// </returns>
        private bool CanDeleteItem(object sender)
        {
            // A tree node decides through its own CanDelete.
            IECObject obj = SafeDataCast<IECObject>.From(sender);
            if (obj != null)
            {
                return obj.CanDelete;
            }


            if (sender is FrameworkElement fe)
            {
                var remoteState = fe.DataContext as IProjectItemRemoteState;
                if (remoteState != null)
                {
                    // A design tab's remote state is mapped back to its item, and that item's
                    // CanDelete decides. Any other sender cannot delete.
                    return IECObjectFactory.ItemFromRemoteState(remoteState).CanDelete;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the item or its container.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        private void DeleteItem(object sender)
        {
            // Deletion handles only IEC objects found in the sender's DataContext.
            IECObject item = SafeDataCast<IECObject>.From(sender);
            if (item == null)
            {
                return;
            }

            // Delete Program.
            if (item.Container.IsEditable == false)
            {
                // A non-editable container blocks deletion with a warning, before any
                // confirmation.
                MPErrorReport.DisplayWarning(MPSingletons.MainWindow.Window, Localizable.TitleCanNotDeleteProgram, Localizable.IECRunningCantDeleteProgram);
                return;
            }

            Pelrorix.Windows.Controls.TaskDialog td = new Pelrorix.Windows.Controls.TaskDialog();
            td.TaskDialogWindow.IsCloseButtonEnabled = true;
            td.TaskDialogWindow.ShowInTaskbar = false;
            td.Header = Localizable.TitleDeleteProgram;
            MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Question);
            td.Detail = null;
            td.TaskDialogWindow.Owner = td.ParentWindow = Window.GetWindow(sender as DependencyObject);
            td.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.YesNo;
            td.DefaultResult = Pelrorix.Windows.Controls.TaskDialogResult.No;
            td.TaskDialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The confirmation lists only this one object.
            List<IECObject> progs = new List<IECObject>() { item };
            DeleteProgramAction deleteProgramAction = new DeleteProgramAction(td.TaskDialogWindow, progs);

            deleteProgramAction.AllowLocalFilesCheckbox = false; // We can't select individual files to delete.

            DeleteProgramAction content = deleteProgramAction;
            td.Content = content;

            if (td.Show() != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
            {
                return;
            }

            try
            {
                // The object is removed only after Yes. A failure is reported with the
                // failed-delete message.
                item.RemoveFromProject();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrFailedToDeleteProgram, ex);
            }
        }

        internal static void ShowNoEditMsg(UIElement target, object content)
        {
            TooltipPopup popup = new TooltipPopup();
            // Shows a tooltip popup below the target, with the prohibited icon next to the given
            // content.
            popup.Show(target, System.Windows.Controls.Primitives.PlacementMode.Bottom, new IconAndMessage(SharedLibrary.Themes.IconSet.ProhibitedIcon24, content));
        }

        /// <summary>
        /// Check if user have rights for special action.
        /// </summary>
        /// <param name="capabilities">Capabilities used in program and task level </param>
        /// <returns></returns>
        internal static bool IsCapabilityEnabled(ProjectItemTypeCapabilities capabilities)
        {
            // Each capability check here reads the TaskDescriptor service, so library commands are
            // also gated by the task descriptor's capabilities.
            return ((ItemDescriptorBase)ServiceManager.GetService<TaskDescriptor>()).IsCapabilityEnabled(capabilities);
        }

        /// <summary>
        /// Set configuration menu item loader.
        /// </summary>
        private void OnSetConfigurationLoaded(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Only a menu item whose DataContext is a task gets items. Any other sender leaves
                // the menu unchanged.
                var task = menuItem.DataContext as ContainerTask;
                if (task != null)
                {
                    var configManager = TaskConfigurationManager.GetInstance(task.Project);

                    // The submenu's child items are the configurations of the task's project.
                    menuItem.ItemsSource = configManager.Configurations;
                }
            }
        }

        /// <summary>
        /// Gets the data context of an event sender as the requested type.
        /// </summary>
        /// <typeparam name="T">The requested type.</typeparam>
        private class SafeDataCast<T> where T : class
        {
            /// <summary>
            /// Gets the data context of the given object, if it is a framework element holding a context of the requested type.
            /// </summary>
            /// <param name="o">The event sender.</param>
            /// <returns>The data context, or null.</returns>
            public static T From(object o)
            {
                FrameworkElement fe = o as FrameworkElement;
                if (fe == null)
                {
                    // A sender that is not a FrameworkElement gives null, the default for a
                    // reference type.
                    return default(T);
                }

                // A DataContext of another type also gives null through the as-cast.
                return fe.DataContext as T;
            }
        }
    }
#pragma warning restore S2365

}
