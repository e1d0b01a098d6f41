/*
 * Provides the plug-in's WPF resource dictionary as a lazily created singleton, one per thread,
 * and exposes styles, menu items and a toolbar button from it by resource key. It also holds the
 * routed commands and event handlers for the dictionary's markup. Each handler takes its page,
 * design, image, Modbus configuration or library-reference item from the sender's DataContext.
 * CanExecute handlers gate a command on that item's type and on capability flags of the design
 * item descriptor from HMIDesignerPlugInAccessor.HMIRootFactory. Execute handlers ask the user
 * through dialogs, pass the change on to the owning design or root item, and report exceptions
 * through MPErrorReport. Page and image moves list target designs sorted with non-libraries first,
 * and add the item to the target before removing it from the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;
using System.ComponentModel;
using Jalvador.PlugIns.HMIDesigner.Modbus;
using Jalvador.TGDLib;
using System.Windows.Media;
using Jalvador.HMIComponents;
using static Jalvador.CommunicationsLibrary.HMI_SERVER;
using System.Collections.ObjectModel;
using Jalvador.Themes;
using Pelrorix.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class HMIResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Each command gets localized display text, a unique name string and this class as owner
        /// type. The Execute and CanExecute handlers below follow the pattern
        /// Cmd_&lt;Name&gt;_Execute and Cmd_&lt;Name&gt;_CanExecute.
        /// </summary>
        public static readonly RoutedUICommand
            // Page commands.
            Cmd_PageImport = new RoutedUICommand(Localizable.CmdImportPage, "Cmd_PageImport", typeof(HMIResourceDictionary)),
            Cmd_PageCopy = new RoutedUICommand(Localizable.CmdCopyPage, "Cmd_PageCopy", typeof(HMIResourceDictionary)),
            Cmd_PageAdd = new RoutedUICommand(Localizable.CmdAddPage, "Cmd_PageAdd", typeof(HMIResourceDictionary)),
            Cmd_PageRename = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrRename_, "Cmd_PageRename", typeof(HMIResourceDictionary)),
            Cmd_PageMove = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrMove_, "Cmd_PageMove", typeof(HMIResourceDictionary)),
            Cmd_PageSetStartup = new RoutedUICommand(Localizable.CmdStartUpPage, "Cmd_PageSetStartup", typeof(HMIResourceDictionary)),
            Cmd_PageMakeCurrentOnDevice = new RoutedUICommand(Localizable.CmdPageMakeCurrentOnDevice, "Cmd_PageMakeCurrentOnDevice", typeof(HMIResourceDictionary)),

            // Design commands.
            Cmd_HMIRemove = new RoutedUICommand(Localizable.StrRemoveDesign, "Cmd_HMIRemove", typeof(HMIResourceDictionary)),
            Cmd_HMIAdd = new RoutedUICommand(Localizable.CmdHMIAdd, "Cmd_HMIAdd", typeof(HMIResourceDictionary)),
            Cmd_HMIProperties = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrProperties_, "Cmd_HMIProperties", typeof(HMIResourceDictionary)),
            Cmd_UpgradeHMIDesign = new RoutedUICommand(Localizable.Cmd_UpgradeHMIDesign, "Cmd_UpgradeHMIDesign", typeof(HMIResourceDictionary));

        /// <summary>
        /// File-dialog filter for initialization files, built by appending the extension to a
        /// localized description.
        /// </summary>
        static string _hmiInitializationFileFilter = Localizable.FormatUniplayInitializationFiles + "TGI";


        public static readonly RoutedUICommand
            Cmd_HMIUpdateClientSoftware = new RoutedUICommand(Localizable.CmdUpdateClientSoftware, "Cmd_HMIUpdateClientSoftware", typeof(HMIResourceDictionary));

        // Image commands.
        public static readonly RoutedUICommand
            Cmd_ImageAdd = new RoutedUICommand(Localizable.CmdAddImage, "Cmd_ImageAdd", typeof(HMIResourceDictionary)),
            Cmd_ImagePurgeUnused = new RoutedUICommand(Localizable.CmdPurgeUnused, "Cmd_ImagePurgeUnused", typeof(HMIResourceDictionary)),
            Cmd_ImageRemove = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrRemove, "Cmd_ImageRemove", typeof(HMIResourceDictionary)),
            Cmd_ImageRename = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrRename_, "Cmd_ImageRename", typeof(HMIResourceDictionary)),
            Cmd_ImageMove = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrMove_, "Cmd_ImageMove", typeof(HMIResourceDictionary));

        // Modbus config commands.
        public static readonly RoutedUICommand
            Cmd_ModbusConfigAdd = new RoutedUICommand(Localizable.StrAddModbusConfiguration, "Cmd_ModbusConfigAdd", typeof(HMIResourceDictionary)),
            Cmd_ModbusConfigCopy = new RoutedUICommand(Localizable.StrCopyModbusConfiguration, "Cmd_ModbusConfigCopy", typeof(HMIResourceDictionary)),
            Cmd_ModbusConfigActivate = new RoutedUICommand(Localizable.StrActivateDeactivateModbusConfiguration, "Cmd_ModbusConfigActivate", typeof(HMIResourceDictionary)),
            Cmd_ModbusConfigRename = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrRename_, "Cmd_ModbusConfigRename", typeof(HMIResourceDictionary)),
            Cmd_ModbusConfigRemove = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrRemove, "Cmd_ModbusConfigRemove", typeof(HMIResourceDictionary)),
            Cmd_ModbusRemoveAllConfigs = new RoutedUICommand(Localizable.StrRemoveAllConfigurations, "Cmd_ModbusRemoveAllConfigs", typeof(HMIResourceDictionary)),
            Cmd_ImageModify = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrModify_, "Cmd_ImageModify", typeof(HMIResourceDictionary));

        #region Singleton resources

        /// <summary>
        /// ThreadStatic gives each thread its own instance, so a dictionary made on one thread is
        /// never handed to another. Its resources are thread-affine WPF objects.
        /// </summary>
        [ThreadStatic]
        private static HMIResourceDictionary _instance;

        /// <summary>
        /// Private so the only way to get a dictionary is through Instance. InitializeComponent
        /// loads the resources defined in markup.
        /// </summary>
        private HMIResourceDictionary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created on first access from the current thread and reused on later calls from that
        /// thread.
        /// </summary>
        public static HMIResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HMIResourceDictionary();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Resource lookup by key, cast with "as", so this returns null if the key is missing or
        /// the resource is not a Style.
        /// </summary>
        public static Style RootTreeViewItemStyle
        {
            get
            {
                return Instance["DeviceTreeViewItemStyle"] as Style;
            }
        }

        /// <summary>
        /// Same lookup as RootTreeViewItemStyle, but for the style used when the tree item sits
        /// inside a package.
        /// </summary>
        public static Style RootTreeViewItemStyleInPackage
        {
            get
            {
                return Instance["DeviceTreeViewItemStyleInPackage"] as Style;
            }
        }
        #endregion

        #region Menus

        /// <summary>
        /// Returns the menu item stored under this key in the current thread's dictionary, so
        /// repeated calls return the same MenuItem object. The container argument does not affect
        /// the result.
        /// </summary>
        public static MenuItem GetMenuItem_Program(DependencyObject container)
        {
            return Instance["MainMenu.Program.HMI"] as MenuItem;
        }

        /// <summary>
        /// Same keyed lookup as GetMenuItem_Program, for the Edit menu entry.
        /// </summary>
        public static MenuItem GetMenuItem_Edit(DependencyObject container)
        {
            return Instance["MainMenu.Edit.HMI"] as MenuItem;
        }

        /// <summary>
        /// Same keyed lookup, for the Tools menu entry.
        /// </summary>
        public static MenuItem GetMenuItem_Tools(DependencyObject container)
        {
            return Instance["MainMenu.Tools.HMI"] as MenuItem;
        }

        /// <summary>
        /// Same keyed lookup, for the Tools menu entry keyed to the events log window.
        /// </summary>
        public static MenuItem GetMenuItem_Tools1(DependencyObject container)
        {
            return Instance["MainMenu.Tools.HMIEventsLogWnd"] as MenuItem;
        }

        /// <summary>
        /// Same keyed lookup, for the Help menu entry.
        /// </summary>
        public static MenuItem GetMenuItem_Help(DependencyObject container)
        {
            return Instance["MainMenu.Help.HMI"] as MenuItem;
        }

        #endregion

        #region Toolbars

        /// <summary>
        /// Same keyed lookup, returning a Button instead of a MenuItem. It is null if the resource
        /// is not a Button.
        /// </summary>
        public static Button GetLaunchWin32HMIClient_Button(DependencyObject container)
        {
            return Instance["MainWindow.Toolbar.LaunchWin32HMIClient_Button"] as Button;
        }

        #endregion

        #region Item handlers

        #region Page handlers

        /// <summary>
        /// Takes the page from the clicked element's data context and marks it as the startup page.
        /// It does none of the encryption or main-design checks that Cmd_PageSetStartup_Execute
        /// makes.
        /// </summary>
        public void OnSelectStartupPageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var page = e.OriginalSource.GetDataContext<PageItem>();
            if (page != null)
            {
                page.MakeStartup();
            }
        }

        /// <summary>
        /// Filter for a CollectionViewSourceWithParam: every item except the one held in Param0 is
        /// accepted, so a list can show its siblings but not itself. For any other sender
        /// e.Accepted is left as it was.
        /// </summary>
        void RemoveSelfFromView(object sender, FilterEventArgs e)
        {
            var obj = sender as CollectionViewSourceWithParam;
            if (obj != null)
            {
                // Reference comparison: only the exact object in Param0 is filtered out.
                // Equal-looking items are kept.
                e.Accepted = (obj.Param0 != e.Item);
            }
        }

        /// <summary>
        /// Imports a page file into the design bound to the sender. Steps: file dialog, then a
        /// page-name prompt seeded with the file's base name, then AddPage, then the new page's
        /// editor opens. An empty name cancels quietly. A null page from AddPage stops before the
        /// editor opens.
        /// </summary>
        void Cmd_PageImport_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var obj = sender as FrameworkElement;
            DesignItem design = obj.DataContext as DesignItem;
            if (design != null)
            {
                // Prompt for the file name
                FileOpenDialog fileDlg = new FileOpenDialog("TGD")
                {
                    Filter = Localizable.FilterHMIPageFiles + "TGD",
                    DefaultExt = "TGD"
                };

                // GetValueOrDefault treats a null dialog result as cancel.
                if (fileDlg.ShowDialog(obj).GetValueOrDefault())
                {
                    var root = design.Owner;
                    if (root != null)
                    {
                        try
                        {
                            string name = Path.GetFileNameWithoutExtension(fileDlg.FileName);
                            // The file name without extension is only the suggested name.
                            // ChoosePageName returns what the user finally accepts, or empty/null
                            // on cancel.
                            string pageName = root.ChoosePageName(root.Project.MainWindow.Window, WindowLocation.CenterParent, name);
                            if (!string.IsNullOrEmpty(pageName))
                            {
                                PageItem current = design.AddPage(pageName, fileDlg.FileName);
                                if (current == null)
                                {
                                    return;
                                }
                                OpenEditor(obj, current);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors from naming, adding or opening are reported against the main
                            // window and are not rethrown.
                            MPErrorReport.ReportError(root.Project.MainWindow as Window,
                                Localizable.MsgErrorImportingPage, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only for a DesignItem context when the descriptor allows user import. Setting
        /// Handled stops the CanExecute query from routing further up, which every CanExecute
        /// handler here does except Cmd_ImagePurgeUnused_CanExecute.
        /// </summary>
        void Cmd_PageImport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && (frameworkElement.DataContext is DesignItem)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanImport);
            e.Handled = true;
        }


        /// <summary>
        /// Copies a page under a new name, possibly into another design. AddPage reads the source
        /// page from its file path, so unsaved editor changes are saved first. The copy is then
        /// made from the file on disk.
        /// </summary>
        void Cmd_PageCopy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            // The tree item header anchors the name and target dialogs next to the clicked tree
            // node.
            var menuItem = frameworkElement.GetTreeViewItemHeaderFromContextMenu();
            var page = frameworkElement.DataContext as PageItem;
            if (page != null)
            {
                DesignItem design = page.Design;
                var root = design.Owner;
                if (root != null)
                {
                    string pageName = root.ChoosePageName(menuItem, WindowLocation.CenterScreen, page.DisplayName);
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        // If the page is opened and modified do a save so the page on
                        // disk is updated and included in the copy operation.
                        //
                        var editor = root.OpenedDocuments.Select(dc => dc.Content).Where(c => c is PageEditor && (c as PageEditor).PageItem == page).FirstOrDefault() as PageEditor;
                        // Only an open and modified editor is saved. An unmodified or closed page
                        // is already current on disk.
                        if (editor != null && editor.IsModified)
                        {
                            editor.SaveDocument(true);
                        }

                        // Design list to add page to
                        if (root.DesignCount > 1)
                        {
                            // The current design starts selected, so accepting the dialog without
                            // changes copies within the same design.
                            ObservableCollection<SelectExistingItemWnd.Item> items = new ObservableCollection<SelectExistingItemWnd.Item>(
                                root.Designs.Select(d => new SelectExistingItemWnd.Item
                                {
                                    Element = d,
                                    ImageKey = d.GetIcon16(),
                                    IsSelected = d == design,
                                    Name = d.ItemName,
                                    IsEnabled = true
                                }));
                            items.Sort((x, y) =>
                                {
                                    return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                                });

                            // libraryIdx is the next slot for a non-library item. Each non-library
                            // found is moved there, so non-libraries end up first and libraries
                            // after, both groups still in name order. Example: sorted [A(lib), B,
                            // C(lib), D] becomes [B, A, C, D] and then [B, D, A, C].
                            var libraryIdx = 0;
                            for (int idx = 0; idx < items.Count; idx++)
                            {
                                if (!((DesignItem)(items[idx].Element)).IsLibrary)
                                {
                                    // Ensure the first items are NOT libraries
                                    var temp = items[idx];
                                    items.RemoveAt(idx);
                                    items.Insert(libraryIdx++, temp);
                                }
                            }

                            SelectExistingItemWnd dlg = new SelectExistingItemWnd(items, SelectionMode.Single, Localizable.TitleSelectTargetToAddPage)
                            {
                                Title = SharedLibrary.Properties.Localizable.StrTarget
                            };

                            // Cancelling or confirming with nothing selected abandons the copy,
                            // and no page is added.
                            if (!MPSingletons.MainWindow.ShowChildDialog(menuItem, dlg, true, WindowLocation.CenterScreen).GetValueOrDefault() || !dlg.Selected.Any())
                            {
                                return;
                            }

                            design = (DesignItem)(dlg.Selected.First().Element);
                        }

                        // The new page comes from the source page's file, so it carries the
                        // content that was just saved.
                        design.AddPage(pageName, page.FileNameAndPath);
                    }
                }
            }
        }

        /// <summary>
        /// Encrypted pages cannot be copied. The descriptor must also allow user creation.
        /// </summary>
        void Cmd_PageCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var page = sender.GetDataContext<PageItem>();
            e.CanExecute = page != null
                && !page.Page.IsEncrypted
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
            e.Handled = true;
        }

        /// <summary>
        /// Page creation, including its naming UI, is handled by RootItem.CreatePage. The design
        /// must be attached to a root (Owner not null).
        /// </summary>
        void Cmd_PageAdd_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var obj = sender as FrameworkElement;
            DesignItem design = obj.DataContext as DesignItem;
            if (design != null && design.Owner != null)
            {
                RootItem.CreatePage(obj.GetTreeViewItemHeaderFromContextMenu(), WindowLocation.CenterScreen, design, null);
            }
        }

        void Cmd_PageAdd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && (frameworkElement.DataContext is DesignItem)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
            e.Handled = true;
        }

        /// <summary>
        /// Renaming goes through the page's own Rename, anchored to the tree item header.
        /// </summary>
        void Cmd_PageRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var page = sender.GetDataContext<PageItem>();
            if(page != null)
            {
                page.Rename(sender.GetTreeViewItemHeaderFromContextMenu());
            }
        }

        void Cmd_PageRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var page = sender.GetDataContext<PageItem>();
            e.CanExecute = page != null
                && page.CanRename;
            e.Handled = true;
        }

        /// <summary>
        /// Moves a page to another design chosen by the user. The dialog is only reached when the
        /// root holds more than one design, which matches the CanExecute requirement that another
        /// unencrypted design exists.
        /// </summary>
        void Cmd_PageMove_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var page = sender.GetDataContext<PageItem>();
            if (page != null)
            {
                DesignItem design = page.Design;
                var root = design.Owner;
                if (root != null && root.DesignCount > 1)
                {
                    // Always show the select target dialog since at this time we dont have 
                    // DragDrop so at least for now there is no reason to bypass.
                    //
                    ObservableCollection<SelectExistingItemWnd.Item> items = new ObservableCollection<SelectExistingItemWnd.Item>(
                        root.Designs.Select(
                        d => new SelectExistingItemWnd.Item
                        {
                            Element = d,
                            ImageKey = d.GetIcon16(),
                            IsSelected = false,
                            Name = d.ItemName,
                            IsEnabled = (d != design) && !d.IsItemEncrypted,
                            Comment = d.IsItemEncrypted ? Localizable.Str_Protected_ : d == design ? Localizable.Str_CurrentOwner_ : null
                        }));

                    // Same ordering as in page copy: case-insensitive by name, then non-libraries
                    // moved ahead of libraries.
                    items.Sort((x, y) =>
                    {
                        return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                    });

                    int libraryIdx = 0;
                    for (int idx = 0; idx < items.Count; idx++)
                    {
                        if (!((DesignItem)(items[idx].Element)).IsLibrary)
                        {
                            // Ensure the first items are NOT libraries
                            var temp = items[idx];
                            items.RemoveAt(idx);
                            items.Insert(libraryIdx++, temp);
                        }
                    }

                    SelectExistingItemWnd dlg = new SelectExistingItemWnd(items, SelectionMode.Single, Localizable.TitleSelectTargetToAddPage)
                    {
                        Title = SharedLibrary.Properties.Localizable.StrTarget
                    };

                    if (!MPSingletons.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), dlg, true, WindowLocation.CenterScreen).GetValueOrDefault() || !dlg.Selected.Any())
                    {
                        return;
                    }

                    DesignItem dest = (DesignItem)(dlg.Selected.First().Element);

                    // The page is looked up by name through the root, and that object is passed
                    // when offering to import references into the destination.
                    var pageInDesignOwner = design.Owner.GetPage(page.Page.Name);
                    var goAhead = dest.SuggestToImportReferences(pageInDesignOwner, Path.GetDirectoryName(page.FileNameAndPath));
                    // A null answer from SuggestToImportReferences means the user cancelled, and
                    // the page stays where it is.
                    if (!goAhead.HasValue)
                        return;

                    // Move to the page object, the page will be moved within the Design Owner
                    dest.AddPage(page.Page);
                    // The page object is added to the destination before it is removed from its
                    // current design.
                    design.RemovePage(page, false);                    
                }
            }
        }

        /// <summary>
        /// Disabled unless the descriptor allows moving, the page is not encrypted, and at least
        /// one other unencrypted design exists to receive it.
        /// </summary>
        void Cmd_PageMove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove))
            {
                var page = sender.GetDataContext<PageItem>();
                e.CanExecute = page != null && !page.Page.IsEncrypted &&
                    page.Design.Owner.Designs.Any(x => x != page.Design && !x.IsItemEncrypted);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens whatever the sender's data context holds. OpenEditor decides by type.
        /// </summary>
        void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var obj = sender as FrameworkElement;
            OpenEditor(obj, obj.DataContext);
        }

        /// <summary>
        /// Dispatches by item type. A page opens in the page editor, unless it is encrypted, in
        /// which case a "not editable" tooltip shows for 2000 ms. A ModbusConfigVM opens the modify
        /// dialog. Any other type does nothing.
        /// </summary>
        public static void OpenEditor(object sender, object item)
        {
            var page = item as PageItem;
            if (page != null)
            {
                RootItem root = page.Design.Owner;
                if (page.Page.IsEncrypted)
                {
                    ErrorTooltip.ShowAndAutoClose(sender as UIElement, Localizable.StrNotEditable, true, 2000);
                    return;
                }

                // The request goes through PageEditor.RequestOpenEditor with the root's main
                // window rather than creating an editor here.
                PageEditor.RequestOpenEditor(root.Project.MainWindow, page, true);
                return;
            }

            var config = item as ModbusConfigVM;
            if (config != null)
            {
                OpenModbusConfigModifyDlg(config);
                return;
            }
        }

        /// <summary>
        /// OpenEditor_CanExecute already checks UserCanEdit. Cmd_OpenEditor_CanExecute repeats that
        /// check.
        /// </summary>
        void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = OpenEditor_CanExecute(sender)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);
            e.Handled = true;
        }

        /// <summary>
        /// True for an unencrypted page or any Modbus configuration, and only when the descriptor
        /// allows editing. Shared so callers outside this class can ask the same question.
        /// </summary>
        static public bool OpenEditor_CanExecute(object sender)
        {
            return ((sender.GetDataContext<PageItem>() != null && !(sender.GetDataContext<PageItem>().Page.IsEncrypted)) || sender.GetDataContext<ModbusConfigVM>() != null)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);
        }

        /// <summary>
        /// The double-click target comes from OriginalSource, the element actually clicked, whose
        /// data context is the page. The rights check runs first so a user without edit rights gets
        /// an explanation instead of no reaction.
        /// </summary>
        void MouseDoubleClickPage(object sender, MouseButtonEventArgs e)
        {
            var obj = e.OriginalSource as FrameworkElement;
            if (!HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit))
            {
                ShowNoEditMsg(obj, Localizable.ErrCannotOpenNoRights);
                return;
            }

            var item = obj.DataContext as PageItem;
            OpenEditor(obj, item);
        }

        /// <summary>
        /// Shows the no-rights message when editing isn't allowed. When editing is allowed the
        /// double click does nothing further.
        /// </summary>
        void MouseDoubleClickAlarmsItem(object sender, MouseButtonEventArgs e)
        {
            var obj = e.OriginalSource as FrameworkElement;
            if (!HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit))
            {
                ShowNoEditMsg(obj, Localizable.ErrCannotOpenNoRights);
                return;
            }
        }

        /// <summary>
        /// Shows a tooltip popup below the target with the prohibited icon beside the given
        /// content.
        /// </summary>
        internal static void ShowNoEditMsg(UIElement target, object content)
        {
            new TooltipPopup().Show(target, PlacementMode.Bottom,
                    new IconAndMessage(SharedLibrary.Themes.IconSet.ProhibitedIcon24, content));
        }

        /// <summary>
        /// The startup page is a setting of the root's main design, so it is refused when that
        /// design is encrypted or when no main design exists. Each case gets its own error box.
        /// </summary>
        void Cmd_PageSetStartup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var page = sender.GetDataContext<PageItem>();
            if (page != null)
            {
                // The null check comes first in the condition so IsItemEncrypted is only read when
                // a main design exists.
                if (page.Design.Owner.MainDesign != null && page.Design.Owner.MainDesign.IsItemEncrypted)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Critical, MPSingletons.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, Localizable.StrCannotModifyEncryptedItems, true);
                    return;
                }

                if (page.Design.Owner.MainDesign == null)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Critical, MPSingletons.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, Localizable.StrCannotSetStartupPageWithoutDesign, true);
                    return;
                }

                page.MakeStartup();
            }
        }

        /// <summary>
        /// Enabled for any page when the descriptor allows moving. The main-design checks are left
        /// to execution.
        /// </summary>
        void Cmd_PageSetStartup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var page = sender.GetDataContext<PageItem>();
            e.CanExecute = page != null
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        /// <summary>
        /// Saves and uploads the design, validating first when the ValidateDesignOnUpload setting
        /// says so, then tells the first connected device to show this page. Upload comes first so
        /// the device has the current design before the page is activated.
        /// </summary>
        void Cmd_PageMakeCurrentOnDevice_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var page = sender.GetDataContext<PageItem>();
            if (page != null)
            {
                DesignItem design = page.Design;
                var root = design.Owner;
                if (root != null)
                {
                    try
                    {
                        root.SaveAndUpload(design, Settings.Default.ValidateDesignOnUpload);
                        // Index 0 exists whenever the command is enabled, because CanExecute
                        // requires at least one connected device.
                        root.ActivatePageOnDevice(design.Project.Controller, page.ItemName, design.ConnectedDevices[0]);
                    }
                    catch (Exception ex)
                    {
                        MPErrorReport.ReportError(root.Project.MainWindow.Window, Localizable.StrErrorActivatingThePage, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only for a page whose design has one or more connected devices.
        /// </summary>
        void Cmd_PageMakeCurrentOnDevice_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var item = frameworkElement.DataContext as PageItem;
                canExecute = item != null && item.Design.ConnectedDevices.Count > 0;
            }

            e.CanExecute = canExecute;
            e.Handled = true;
        }


        #endregion

        #region Design Handlers

        /// <summary>
        /// Removes a design or library after confirmation. The default answer is No. Open editors
        /// of the design are closed first, and any of them can veto through the cancel args. The
        /// design is then removed from the project, the project file is saved, and finally the item
        /// is disposed.
        /// </summary>
        void Cmd_HMIRemove_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var designItem = (sender as FrameworkElement).DataContext as DesignItem;
            if (designItem != null)
            {
                if (MPMessageBox.Show(MPMessageBox.Outlook.Critical, Application.Current.MainWindow,
                    designItem.IsLibrary ? Localizable.StrRemoveLibrary : Localizable.StrRemoveDesign,
                    string.Format(Localizable.MsgWantToRemove_0, designItem.DisplayName), TaskDialogButton.YesNoCancel, TaskDialogResult.No, true) != TaskDialogResult.Yes)
                {
                    return;
                }

                var root = designItem.Owner;
                var cea = new UserCancelEventArgs();

                // Closing editors may prompt to save. If the user cancels there, cea.Cancel is set
                // and the removal stops before anything changes.
                root.CloseOpenedContentEditors(designItem, cea);

                if (cea.Cancel)
                {
                    return;
                }

                try
                {
                    // RemoveItem is only called when the project still holds an item with this
                    // name.
                    if (root.Project.HasItem(designItem.ItemName))
                    {
                        root.Project.RemoveItem(designItem, true);
                    }

                    if (root.Project != null && root.Project.IsProject)
                    {
                        // RemoveUnattechedFiles mode deletes files no longer attached to any item,
                        // so the removed design's files are cleaned from the project folder on
                        // save.
                        root.Project.SaveContentToFile(root.Project.FileName,
                            ProjectComponent.ProjectFile,
                            FolderCleanupMode.RemoveUnattechedFiles, false);
                    }
                }
                catch (Exception ex)
                {
                    // On failure the error is shown and the method returns before Dispose, so the
                    // design object stays alive.
                    MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.StrError, ex);
                    return;
                }

                designItem.Dispose();
            }
        }

        /// <summary>
        /// Enabled for a DesignItem context when the descriptor allows user deletion.
        /// </summary>
        void Cmd_HMIRemove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null 
                && (frameworkElement.DataContext is DesignItem) 
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the logical tree through FrameworkElement.Parent until an element implements
        /// IMainWindow. It returns null when the chain ends first, for example for an element not
        /// yet placed in a window.
        /// </summary>
        static IMainWindow MainWindowFromChild(FrameworkElement child)
        {
            while (child != null)
            {
                IMainWindow win = child as IMainWindow;
                if (win != null)
                {
                    return win;
                }
                child = child.Parent as FrameworkElement;
            }

            return null;
        }

        /// <summary>
        /// Creates a design, or a library when itemType is PROG_TYPE_HMI_LIB, picking a free
        /// default name and storage and prompting only when an item of the same kind already
        /// exists. It optionally creates a first page. On any exception a partly created item is
        /// removed from the project and disposed, the error is logged and rethrown. It returns the
        /// new item, or null when the user cancels the name dialog.
        /// </summary>
        public static DesignItem AddDesign(FrameworkElement sender, IMainWindow mw, ProgramStorage_t? storage, bool canChangeStorage, SelectItemGroupInfo groupInfo, HmiClientData con, ProgramType_t itemType, bool addFirstPage)
        {
            DesignItem hmi = null;
            bool isLibrary = (itemType == ProgramType_t.PROG_TYPE_HMI_LIB);
            try
            {
                int count = 1;
                string defName = isLibrary ? "HMILIBRARY" : "HMIDESIGN";
                string name = defName;
                // Appends an increasing number until the name is free. If "HMIDESIGN" and
                // "HMIDESIGN1" exist, the loop tries HMIDESIGN1, then HMIDESIGN2, and stops at
                // HMIDESIGN2 with count at 3.
                while (mw.Project.HasItem(name))
                {
                    name = defName + count++;
                }

                var desc = isLibrary ? (ItemDescriptor)HMIDesignerPlugInAccessor.HMIRootFactory._libraryItemDescriptor : HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor;

                // With no storage given, the descriptor's default is used. An SD-card default
                // falls back to internal storage when the controller reports no card.
                if (!storage.HasValue)
                {
                    storage = desc.DefaultStorage;
                    if (storage.Value == ProgramStorage_t.PROG_STORAGE_SD_CARD && !mw.Controller.IsSDCardPresent)
                    {
                        storage = ProgramStorage_t.PROG_STORAGE_INTERNAL;
                    }
                }
                
                IProjectItemDescriptor pid = desc;

                // Only when a design of the same kind (library or not) already exists does the
                // user see the name and storage dialog. Returning false from it cancels with null.
                if(mw.Project.Items.FirstOrDefault(p => p is DesignItem && ((DesignItem)p).IsLibrary == isLibrary) != null)
                {
                    if (!mw.SelectItemNameUI(sender, Localizable.TitleAddNewHMIItem, ref name, new List<IItemDescriptorBase> { desc }, ref storage,
                        canChangeStorage, groupInfo, WindowLocation.CenterScreen, null))
                    {
                        return null;
                    }
                }
                else if (desc is FixedSuffixItemDescriptor)
                {
                    name = ((FixedSuffixItemDescriptor)desc).GetNameWithSuffix(name);
                }

                hmi = (DesignItem)mw.Project.CreateAndAddItem(name, pid, storage, groupInfo);

                if (hmi != null)
                {
                    // Runs the item's own post-creation step with the sender and the optional
                    // client connection data.
                    hmi.OnAddedByUserEx(sender, con);
                }

                if (addFirstPage)
                {
                    RootItem.CreatePage(sender, WindowLocation.CenterParent, hmi, null);
                }
            }
            catch (Exception exc)
            {
                // Rollback: the half-created item leaves the project and is disposed so no orphan
                // stays behind, then the original exception is rethrown unchanged.
                if (hmi != null)
                {
                    mw.Project.RemoveItem(hmi, true);
                    hmi.Dispose();
                    hmi = null;
                }

                Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                throw;
            }
            
            if(hmi != null)
            {
                // The device connection list is refreshed only after a successful creation.
                hmi.Owner.UpdateDeviceConnectionList(false);
            }
            
            return hmi;
        }

        /// <summary>
        /// Only acts when the window has a project whose controller is synchronized. The new design
        /// gets the default storage, a changeable storage choice and a first page. RunTryCatchBlock
        /// handles the exception AddDesign rethrows.
        /// </summary>
        void Cmd_HMIAdd_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            IMainWindow mw = MainWindowFromChild(frameworkElement);
            if (mw != null && mw.Project != null && mw.Project.Controller.IsSynchronized)
            {
                mw.RunTryCatchBlock(() => AddDesign(mw.Window, mw, null, true, new SelectItemGroupInfo(true), null, ProgramType_t.PROG_TYPE_HMI_DESIGN, true));
            }
        }

        /// <summary>
        /// Requires a main window, a project and a synchronized controller. Only when the
        /// descriptor has the SingleItem flag and user creation is enabled does the design count
        /// matter. Then adding is allowed only while the root item attached under
        /// "HMI_RootItemObject" holds no designs.
        /// </summary>
        void Cmd_HMIAdd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            IMainWindow mw = MainWindowFromChild(frameworkElement);
            if (mw != null && mw.Project != null && mw.Project.Controller.IsSynchronized)
            {
                if ((HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.Capabilities & ProjectItemTypeCapabilities.SingleItem) == ProjectItemTypeCapabilities.SingleItem &&
                    HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate))
                {
                    RootItem root = mw.Project.GetAttachedObject("HMI_RootItemObject") as RootItem;
                    e.CanExecute = root != null && root.DesignCount == 0;
                }
                else
                {
                    e.CanExecute = true;
                }
            }
            else
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Opens the design's properties dialog. Once it is confirmed, the legacy text box mode is
        /// applied if it changed, and the design is rebuilt for the chosen screen size unless the
        /// device is already compatible with it.
        /// </summary>
        void Cmd_HMIProperties_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var designItem = (sender as FrameworkElement).DataContext as DesignItem;
            if (designItem != null)
            {
                DevicePropertiesWindow dlg = new DevicePropertiesWindow(designItem, false);
                if (designItem.Project.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), dlg, true, WindowLocation.CenterScreen).GetValueOrDefault())
                {
                    // Only a real change marks the content modified, so confirming an unchanged
                    // dialog does not dirty the project.
                    if (designItem.Device.LegacyTextBoxMode != dlg.LegacyTextBoxMode)
                    {
                        designItem.Device.LegacyTextBoxMode = dlg.LegacyTextBoxMode;
                        designItem.SetContentModified();
                    }

                    // A compatible screen size needs no parameter change, so the method ends here.
                    if (designItem.Device.IsCompatibleTo(dlg.ScreenSize))
                    {
                        return;
                    }

                    try
                    {
                        // The current Compatibility value is passed back unchanged. Only the
                        // screen size changes.
                        designItem.ChangeParameters(dlg.ScreenSize, designItem.Compatibility);
                    }
                    catch (Exception exc)
                    {
                        // A failed change is shown as a warning that the changes were ignored, not
                        // as an error.
                        MPErrorReport.DisplayWarning(Application.Current.MainWindow, Localizable.TitleChangesIgnored, exc);
                    }
                }
            }
        }

        void Cmd_HMIProperties_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null && frameworkElement.DataContext is DesignItem;
            e.Handled = true;
        }

        /// <summary>
        /// Offered when the design's Compatibility version is lower than the version of the client
        /// update used for the designer, and the descriptor allows moving.
        /// </summary>
        void Cmd_UpgradeHMIDesign_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && (frameworkElement.DataContext is DesignItem)
                && (frameworkElement.DataContext as DesignItem).Compatibility < ClientUpdates.UniplayClientForDesigner._version
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        /// <summary>
        /// Starts the upgrade wizard targeting that same client version, so the check in CanExecute
        /// and the wizard agree on the target.
        /// </summary>
        void Cmd_UpgradeHMIDesign_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            DesignItem designItem = (sender as FrameworkElement).DataContext as DesignItem;
            if (designItem != null)
            {
                Version newVersion = ClientUpdates.UniplayClientForDesigner._version;
                designItem.RunUpgradeDesignWizard(null, newVersion);
            }
        }

        /// <summary>
        /// Design validation is handled by the shared StaticCommands handlers.
        /// </summary>
        void Cmd_ValidateDesign_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            StaticCommands.Cmd_ValidateDesign_CanExecute(sender, e);
        }

        void Cmd_ValidateDesign_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.Cmd_ValidateDesign_Execute(sender, e);
        }

        /// <summary>
        /// Returns null and the parsed address when the text is a dotted four-part address.
        /// Otherwise it returns the localized error text, with ip null. The dot count is needed
        /// because IPAddress.TryParse also accepts shorter forms such as "10.0.1", which this
        /// method rejects.
        /// </summary>
        public static String VerifyIPAddress(String address, out IPAddress ip)
        {
            ip = null;

            if (string.IsNullOrEmpty(address))
            {
                return Localizable.ErrInvalidIPAddress;
            }

            int dotCount = 0;
            int idx = -1;
            while (idx < address.Length && (idx = address.IndexOf('.', idx + 1)) >= 0)
            {
                dotCount++;
            }

            if (dotCount != 3 || !IPAddress.TryParse(address.Trim(), out ip))
            {
                return Localizable.ErrInvalidIPAddress;
            }

            return null;
        }

        /// <summary>
        /// Reads the "IP" entry from the controller's connection parameters. It returns true only
        /// when the entry exists and parses. With no controller or no entry, ip stays
        /// IPAddress.None. A failed parse leaves whatever TryParse wrote, so callers should rely on
        /// the return value.
        /// </summary>
        public static bool GetControllerIP(IController c, out IPAddress ip)
        {
            ip = IPAddress.None;
            if (c != null)
            {
                var cp = c.GetConnectionParameters();
                if (cp.ContainsKey("IP") && IPAddress.TryParse(cp["IP"], out ip))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enabled when at least one connected device has an update for its client OS, runs on a
        /// device platform, and is advised to update given the VersionFieldCheck setting. The loop
        /// stops at the first such device.
        /// </summary>
        void Cmd_HMIUpdateClientSoftware_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var item = frameworkElement.DataContext as DesignItem;
                if (item != null)
                {
                    foreach (var conn in item.ConnectedDevices)
                    {
                        ClientUpdates.Update upd = null;

                        upd = ClientUpdates.Find(conn.ClientOS);
                        if (upd != null && ClientUpdates.IsDevicePlatform(conn.ClientOS) && VersionCheck.IsDeviceUpdateAdvised(upd._version, conn.ClientVer, Settings.Default.VersionFieldCheck))
                        {
                            canExecute = true;
                            break;
                        }
                    }
                }
            }

            e.CanExecute = canExecute;
            e.Handled = true;
        }

        /// <summary>
        /// Runs the device update wizard for each connected device on a device platform that has an
        /// update entry for its OS. A returned version is written back as the device's client
        /// version.
        /// </summary>
        void Cmd_HMIUpdateClientSoftware_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }
            DesignItem item = frameworkElement.DataContext as DesignItem;

            if (item != null)
            {
                if (item.Project.Controller == null)
                {
                    return;
                }

                // Iterates a snapshot, so changes made to ConnectedDevices while a wizard runs
                // don't disturb the loop.
                foreach (var conn in item.ConnectedDevices.ToArray())
                {
                    var hmiClient = conn.Connection;
                    if (ClientUpdates.IsDevicePlatform(hmiClient.platform))
                    {
                        ClientUpdates.Update upd = null;
                        if (item != null)
                        {
                            upd = ClientUpdates.Find(conn.ClientOS);
                        }

                        if (upd != null)
                        {
                            // hmiClient is passed by ref, so the wizard can swap the connection
                            // object it works with. A null result means no new version to record.
                            var version = item.RunDeviceUpdateWizard(upd._version, ref hmiClient, Localizable.StrUpdateHMIDeviceSoftware, "");
                            if (version != null)
                            {
                                conn.ClientVer = version;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the design for image commands. The data context may be the design itself or its
        /// image collection, in which case the collection's Owner is used. Anything else gives
        /// null, which disables those commands.
        /// </summary>
        DesignItem GetContentItemFromDataContext(object sender)
        {
            var obj = sender as FrameworkElement;
            // Accept both from DesignItem or from ImageItemCollection which has
            // a reference to the content.
            //
            if (obj != null)
            {
                var dItem = obj.DataContext as DesignItem;
                if (dItem != null)
                {
                    return dItem;
                }

                var imgItemCol = obj.DataContext as ImageItemCollection;
                if (imgItemCol != null)
                {
                    return imgItemCol.Owner;
                }
            }

            return null;
        }

        void Cmd_ImageAdd_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            DesignItem hmiItem = GetContentItemFromDataContext(sender);
            if (hmiItem != null)
            {
                try
                {
                    // The browse dialog is parented to the sender's window, and its result goes
                    // straight to AddImages. Failures are reported, not thrown.
                    hmiItem.AddImages(RootItem.BrowseForImages(true, Window.GetWindow(frameworkElement)));
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.MsgErrorCompletingOperation, ex);
                }
            }
        }

        /// <summary>
        /// Enabled whenever a design can be resolved and the descriptor allows moving.
        /// </summary>
        void Cmd_ImageAdd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = GetContentItemFromDataContext(sender) != null 
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        /// <summary>
        /// Purging is done by the root for the given design. The sender is passed along to anchor
        /// any UI it shows.
        /// </summary>
        void Cmd_ImagePurgeUnused_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            DesignItem hmiItem = GetContentItemFromDataContext(sender);
            if (hmiItem != null)
            {
                try
                {
                    hmiItem.Owner.RemoveUnusedImages(frameworkElement, hmiItem);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.MsgErrorCompletingOperation, ex);
                }
            }
        }

        /// <summary>
        /// Hidden when the design purges images automatically, since a manual purge would have
        /// nothing to add then.
        /// </summary>
        void Cmd_ImagePurgeUnused_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var hmiItem = GetContentItemFromDataContext(sender);
            e.CanExecute = hmiItem != null 
                && !hmiItem.AutoPurgeImages
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
        }

        /// <summary>
        /// Shared by this command and the Delete key handler, both going through RemoveImage.
        /// </summary>
        void Cmd_ImageRemove_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var imageItem = frameworkElement.DataContext as ImageItem;
                RemoveImage(imageItem);
            }
        }

        /// <summary>
        /// Removes the image through its own design (img.Device). A null image is ignored and
        /// failures are reported to the user.
        /// </summary>
        void RemoveImage(ImageItem img)
        {
            if (img != null)
            {
                try
                {   
                    img.Device.RemoveImage(img);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.MsgErrorCompletingOperation, ex);
                }
            }
        }

        /// <summary>
        /// Reads DataContext without a null check on the sender. CanRemoveImage then handles a
        /// missing or non-image context.
        /// </summary>
        void Cmd_ImageRemove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = CanRemoveImage(frameworkElement.DataContext as ImageItem);
            e.Handled = true;
        }

        /// <summary>
        /// Shared with the Delete key handler so keyboard and command removal follow the same rule.
        /// </summary>
        static bool CanRemoveImage(ImageItem imageItem)
        {
            return imageItem != null
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
        }

        /// <summary>
        /// Asks for a new name seeded with the image's current file name. The rename goes through
        /// the root, so references in every design can follow. Empty input cancels.
        /// </summary>
        void Cmd_ImageRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var imgItem = sender.GetDataContext<ImageItem>();
            if (imgItem != null)
            {
                DesignItem hmiItem = imgItem.Device;
                var imgName = hmiItem.Owner.ChooseImageName(sender.GetTreeViewItemHeaderFromContextMenu(), imgItem.Image.FileName, WindowLocation.CenterScreen);
                if (!string.IsNullOrEmpty(imgName))
                {
                    try
                    {
                        hmiItem.Owner.RenameImage(imgItem.Image, imgName, true);
                    }
                    catch (Exception ex)
                    {
                        MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.MsgErrorCompletingOperation, ex);
                    }
                }
            }
        }

        void Cmd_ImageRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && (frameworkElement.DataContext is ImageItem)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        /// <summary>
        /// Moves an image to another design chosen in the same sorted, non-libraries-first dialog
        /// used for pages. Nothing happens unless the root has more than one design.
        /// </summary>
        void Cmd_ImageMove_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var imgItem = sender.GetDataContext<ImageItem>();
            if (imgItem != null)
            {
                DesignItem design = imgItem.Device;
                var root = design.Owner;
                if (root != null && root.DesignCount > 1)
                {
                    // Always show the select target dialog since at this time we dont have 
                    // DragDrop so at least for now there is no reason to bypass.
                    //
                    ObservableCollection<SelectExistingItemWnd.Item> items = new ObservableCollection<SelectExistingItemWnd.Item>(
                        root.Designs.Select(
                        d => new SelectExistingItemWnd.Item
                        {
                            Element = d,
                            ImageKey = d.GetIcon16(),
                            IsSelected = false,
                            Name = d.ItemName,
                            IsEnabled = (d != design) && !d.IsItemEncrypted,
                            Comment = d.IsItemEncrypted ? Localizable.Str_Protected_ : d == design ? Localizable.Str_CurrentOwner_ : null
                        }));

                    items.Sort((x, y) =>
                    {
                        return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                    });

                    int libraryIdx = 0;
                    for (int idx = 0; idx < items.Count; idx++)
                    {
                        if (!((DesignItem)(items[idx].Element)).IsLibrary)
                        {
                            // Ensure the first items are NOT libraries
                            var temp = items[idx];
                            items.RemoveAt(idx);
                            items.Insert(libraryIdx++, temp);
                        }
                    }

                    SelectExistingItemWnd dlg = new SelectExistingItemWnd(items, SelectionMode.Single, Localizable.TitleSelectTargetToAddPage)
                    {
                        Title = SharedLibrary.Properties.Localizable.StrTarget
                    };

                    if (!MPSingletons.MainWindow.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), dlg, true, WindowLocation.CenterScreen).GetValueOrDefault() || !dlg.Selected.Any())
                    {
                        return;
                    }

                    DesignItem dest = (DesignItem)(dlg.Selected.First().Element);

                    // The image is added to the destination before it is removed from its current
                    // design, mirroring the page move.
                    dest.AddImage(imgItem.Image, false);
                    design.RemoveImage(imgItem);
                }
            }
        }

        /// <summary>
        /// Requires an image in an unencrypted design, another unencrypted design to receive it,
        /// and move permission.
        /// </summary>
        void Cmd_ImageMove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var image = sender.GetDataContext<ImageItem>();
            e.CanExecute = image != null && !image.Device.IsItemEncrypted && image.Device.Owner.Designs.Any(x => x != image.Device && !x.IsItemEncrypted) 
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        #endregion

        #region ModbusConfig Handlers

        /// <summary>
        /// Adds a Modbus configuration. The context may be the Modbus model, or a design whose
        /// model is created on first use. The user names the configuration, it becomes active if it
        /// is the first one, and its modify dialog opens straight away.
        /// </summary>
        void Cmd_ModbusConfigAdd_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;

            var model = frameworkElement.DataContext as HmiModbusModelVM;
            if (model == null)
            {
                var designItem = frameworkElement.DataContext as DesignItem;
                if (designItem != null)
                {
                    if (designItem.ModbusModel == null)
                    {
                        model = designItem.ModbusModel = new HmiModbusModelVM(designItem);
                    }
                    else
                    {
                        model = designItem.ModbusModel;
                    }

                    // When invoked from a context menu on the design's tree item, that item is
                    // expanded so the new configuration is visible under it.
                    var contextMenu = frameworkElement as ContextMenu;
                    TreeViewItem item = (contextMenu != null ? contextMenu.PlacementTarget as TreeViewItem : null);
                    if (item != null && item.DataContext == designItem)
                    {
                        item.IsExpanded = true;
                    }
                }
            }

            if (model != null)
            {
                // The suggested name comes from GenerateNextName with base "Config" and the
                // existing configurations. An empty result from the prompt cancels the add.
                var cfgName = model.ChooseConfigName(frameworkElement, ModbusNamedBaseVM.GenerateNextName("Config", model.Configs));
                if (!string.IsNullOrEmpty(cfgName))
                {
                    // Need to know this before actually adding the config.
                    bool hadNoConfig = !model.HasContents;
                    var newConfig = model.AddConfig(cfgName);
                    if (hadNoConfig)
                    {
                        // Only the very first configuration is activated automatically. Later ones
                        // leave the current active configuration as it is.
                        model.ActiveConfig = newConfig;
                    }

                    OpenModbusConfigModifyDlg(newConfig);
                }
            }
        }

        void Cmd_ModbusConfigAdd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && ((frameworkElement.DataContext is DesignItem) || (frameworkElement.DataContext is HmiModbusModelVM))
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        /// <summary>
        /// Copying, including any naming UI, is left to the configuration's model. Entries without
        /// a model are ignored.
        /// </summary>
        void Cmd_ModbusConfigCopy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            var oldEntry = frameworkElement.DataContext as ModbusConfigVM;
            if (oldEntry != null && oldEntry.Model != null)
            {
                oldEntry.Model.CopyConfig(frameworkElement, oldEntry);
            }
        }

        void Cmd_ModbusConfigCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && (frameworkElement.DataContext is ModbusConfigVM)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        /// <summary>
        /// Toggles activation. Picking the active configuration clears ActiveConfig, and any other
        /// configuration becomes the single active one.
        /// </summary>
        void Cmd_ModbusConfigActivate_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var cfg = (sender as FrameworkElement).DataContext as ModbusConfigVM;
            if (cfg != null)
            {
                // If the same config is already the active one, we interpret that
                // as a request to deactivate it.
                //
                cfg.Model.ActiveConfig = (cfg.Model.ActiveConfig == cfg) ? null : cfg;
            }
        }

        void Cmd_ModbusConfigActivate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && (frameworkElement.DataContext is ModbusConfigVM)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        /// <summary>
        /// The prompt is seeded with the existing configuration. On a non-empty name the
        /// configuration is renamed and its design, if any, is marked modified so the change gets
        /// saved.
        /// </summary>
        void Cmd_ModbusConfigRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var cfg = sender.GetDataContext<ModbusConfigVM>();
            var model = cfg?.Model;
            if (model != null)
            {
                var cfgName = model.ChooseConfigName(sender.GetTreeViewItemHeaderFromContextMenu(), cfg);
                if (!string.IsNullOrEmpty(cfgName))
                {
                    cfg.Name = cfgName;
                    model.Design?.SetContentModified();
                }
            }
        }

        void Cmd_ModbusConfigRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = frameworkElement != null
                && (frameworkElement.DataContext is ModbusConfigVM)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
            e.Handled = true;
        }

        void Cmd_ModbusConfigRemove_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var cfg = frameworkElement.DataContext as ModbusConfigVM;
                RemoveModbusConfig(cfg);
            }
        }

        /// <summary>
        /// Shared by the Remove command and the Delete key. It needs both a configuration and its
        /// model, and removes only when the user answers OK. Cancel is the default.
        /// </summary>
        void RemoveModbusConfig(ModbusConfigVM mbc)
        {
            if (mbc != null && mbc.Model != null)
            {
                // Get confirmation from the user.
                if (TaskDialogResult.Ok == MPMessageBox.Show(MPMessageBox.Outlook.Question, MPSingletons.MainWindow.Window,
                        Localizable.StrRemoveModbusConfig,
                        string.Format(Localizable.StrAreYouSureYouWantToRemove_0_, mbc.Name),
                        TaskDialogButton.OkCancel, TaskDialogResult.Cancel, true))
                {
                    mbc.Model.RemoveConfig(mbc);
                }
            }
        }

        void Cmd_ModbusConfigRemove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = CanRemoveModbusConfig(frameworkElement.DataContext as ModbusConfigVM);
            e.Handled = true;
        }

        /// <summary>
        /// Shared with the Delete key handler so both removal paths follow the same rule.
        /// </summary>
        static bool CanRemoveModbusConfig(ModbusConfigVM mbc)
        {
            return (mbc != null)
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
        }

        #region Remove All Modbus Config

        void Cmd_ModbusRemoveAllConfigs_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var model = frameworkElement.DataContext as HmiModbusModelVM;
                RemoveAllModbusConfigs(model);
            }
        }

        /// <summary>
        /// Clears every configuration of the model after OK confirmation. Cancel is the default
        /// answer.
        /// </summary>
        void RemoveAllModbusConfigs(HmiModbusModelVM model)
        {
            if (model != null)
            {
                // Get confirmation from the user.
                if (TaskDialogResult.Ok == MPMessageBox.Show(MPMessageBox.Outlook.Question, MPSingletons.MainWindow.Window,
                        Localizable.StrRemoveAllConfigurations,
                        Localizable.StrAreYouSureYouWantToRemoveAllModbusConfigurations_,
                        TaskDialogButton.OkCancel, TaskDialogResult.Cancel, true))
                {
                    model.Clear();
                }
            }
        }

        void Cmd_ModbusRemoveAllConfigs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            e.CanExecute = CanRemoveAllModbusConfigs(frameworkElement.DataContext as HmiModbusModelVM);
            e.Handled = true;
        }

        /// <summary>
        /// Disabled for an empty model, so Delete or the command does nothing when there is nothing
        /// to clear.
        /// </summary>
        static bool CanRemoveAllModbusConfigs(HmiModbusModelVM model)
        {
            return (model != null) && model.HasContents
                && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.AllowMove);
        }

        #endregion


        /// <summary>
        /// Double-clicking a configuration opens the same modify dialog as OpenEditor.
        /// </summary>
        void MouseDoubleClickModbusConfig(object sender, MouseButtonEventArgs e)
        {
            var frameworkElement = e.OriginalSource as FrameworkElement;
            var cfg = frameworkElement.GetDataContext<ModbusConfigVM>();
            if (cfg != null)
            {
                OpenModbusConfigModifyDlg(cfg);
            }
        }

        /// <summary>
        /// The Delete key is marked handled whether or not a configuration was removed, so it does
        /// not reach other handlers further along the route.
        /// </summary>
        void ModbusConfig_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var frameworkElement = e.OriginalSource as FrameworkElement;
                if (frameworkElement != null)
                {
                    var cfg = frameworkElement.DataContext as ModbusConfigVM;
                    if (cfg != null && CanRemoveModbusConfig(cfg))
                    {
                        RemoveModbusConfig(cfg);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same as the configuration key handler, but Delete clears all configurations of the
        /// focused model.
        /// </summary>
        void ModbusModel_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var frameworkElement = e.OriginalSource as FrameworkElement;
                if (frameworkElement != null)
                {
                    var model = frameworkElement.DataContext as HmiModbusModelVM;
                    if (model != null && CanRemoveAllModbusConfigs(model))
                    {
                        RemoveAllModbusConfigs(model);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the user a dialog to modify the configuration.
        /// </summary>
        public static void OpenModbusConfigModifyDlg(ModbusConfigVM cfg)
        {
            // The dialog edits a detached copy. The configuration goes to its data model and back
            // into a view model with no model (null parent), so changes made in the dialog can't
            // reach the live model. Cancelling drops the copy. Confirming builds a fresh view
            // model attached to the model and swaps it in with ReplaceConfig.
            try
            {
                var mdl = cfg?.Model;
                if (mdl != null)
                {
                    var tempCfgDm = cfg.ToDataModel();
                    var tempCfg = new ModbusConfigVM(null, tempCfgDm);

                    Window dlg = new HMIModbusConfigWindow(tempCfg);
                    dlg.Owner = Application.Current.MainWindow;
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        var newCfgDm = tempCfg.ToDataModel();
                        var newCfg = new ModbusConfigVM(mdl, newCfgDm);

                        mdl.ReplaceConfig(cfg, newCfg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while copying, showing or replacing is reported, and the original
                // configuration stays in place.
                MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.StrAnErrorOccurredWhileEditingModbusConfiguration, ex);
            }
        }

        #endregion

        #region Image Item Handlers

        /// <summary>
        /// Encrypted images show the same 2000 ms "not editable" tooltip as encrypted pages. Others
        /// open the resize dialog.
        /// </summary>
        void MouseDoubleClickImage(object sender, MouseButtonEventArgs e)
        {
            var imgItem = e.OriginalSource.GetDataContext<ImageItem>();
            if (imgItem != null)
            {
                if (imgItem.IsEncrypted)
                {
                    ErrorTooltip.ShowAndAutoClose(sender as UIElement, Localizable.StrNotEditable, true, 2000);
                    return;
                }

                OpenImageModifyDlg(imgItem);
            }
        }

        /// <summary>
        /// Delete removes the focused image when CanRemoveImage allows it. The key is always marked
        /// handled.
        /// </summary>
        void Image_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var frameworkElement = e.OriginalSource as FrameworkElement;
                if (frameworkElement != null)
                {
                    var imgItem = frameworkElement.DataContext as ImageItem;
                    if (imgItem != null && CanRemoveImage(imgItem))
                    {
                        RemoveImage(imgItem);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// A GIF triggers a warning first, and the edit only goes on when the user answers Yes. No
        /// is the default. On confirmation of the resize window, the root replaces the image with
        /// the result file and name.
        /// </summary>
        public static void OpenImageModifyDlg(ImageItem img)
        {
            if (HMIImage.ImageFormatFromExtension(img.Image.FileName) == System.Drawing.Imaging.ImageFormat.Gif
                && MPMessageBox.Show(MPMessageBox.Outlook.Critical, Application.Current.MainWindow, Localizable.StrResizeImage,
                        Localizable.StrAnimatedGIFImagesAreNotProperlySupported___, TaskDialogButton.YesNoCancel, TaskDialogResult.No, true) != TaskDialogResult.Yes)
            {
                return;
            }

            ImageResizeWindow win = new ImageResizeWindow(img)
            {
                Owner = Application.Current.MainWindow
            };
            if ((bool)win.ShowDialog())
            {
                RootItem root = img.Device.Owner;
                try
                {
                    // Replacement goes through the root rather than the design, like rename, so
                    // every use of the image can follow.
                    root.ReplaceImage(img.Image, win.ResultFileAndPath, win.ImageName);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(Application.Current.MainWindow, Localizable.MsgErrorCompletingOperation, ex);
                }
            }
        }

        void Cmd_ImageModify_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var obj = sender as FrameworkElement;
            if (obj != null)
            {
                var imgItem = obj.DataContext as ImageItem;
                if (imgItem != null)
                {
                    OpenImageModifyDlg(imgItem);
                }
            }
        }

        /// <summary>
        /// Enabled for any image context. Unlike the double click, encryption isn't checked here.
        /// </summary>
        void Cmd_ImageModify_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var obj = sender as FrameworkElement;
            e.CanExecute = obj != null && obj.DataContext is ImageItem;
            e.Handled = true;
        }

        /// <summary>
        /// Runs when the image tooltip opens. Encrypted images are skipped. Any exception from
        /// building the thumbnail is swallowed, so opening the tooltip is never interrupted.
        /// </summary>
        void ImageToolTipEventHandler(object sender, ToolTipEventArgs e)
        {
            var imgItem = sender.GetDataContext<ImageItem>();
            if (imgItem != null && !imgItem.IsEncrypted)
            {
                // This call will create the Thumb in background if not present already.
                try
                {
                    var test = imgItem.Image.ThumbnailImage;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Library Reference Handlers

        void MouseDoubleClickLibraryReference(object sender, MouseButtonEventArgs e)
        {
            var refItem = sender.GetDataContext<DesignItem>();
        }

        /// <summary>
        /// After Yes confirmation, removes from the LibraryReferences context the references to
        /// every library design in its root (Owner.Owner). A missing context does nothing.
        /// </summary>
        void OnRemoveAllLibraryReferences_Clicked(object sender, RoutedEventArgs e)
        {
            if (MPMessageBox.Show(MPMessageBox.Outlook.Critical, Window.GetWindow(sender as DependencyObject), Localizable.StrRemoveAllReferences,
                        Localizable.StrDoYouWantToRemoveAllRefs, TaskDialogButton.YesNoCancel, TaskDialogResult.No, true) != TaskDialogResult.Yes)
            {
                return;
            }

            var cfg = sender.GetDataContext<LibraryReferences>();
            cfg?.RemoveReferences(cfg.Owner.Owner.Designs.Where(x => x.IsLibrary));
        }

        /// <summary>
        /// The clicked item's data context is the referenced library, not the reference list. So
        /// the code finds the context menu, then climbs the tree items above its placement target
        /// until one is bound to LibraryReferences, and removes the reference from that list.
        /// </summary>
        void OnRemoveLibraryReference_Clicked(object sender, RoutedEventArgs e)
        {
            var refItem = sender.GetDataContext<DesignItem>();
            if (refItem != null)
            {
                var ctxMenu = (sender as FrameworkElement).FindVisualParent<ContextMenu>(int.MaxValue);
                if (ctxMenu != null)
                {
                    var treeViewItem = ctxMenu.PlacementTarget.FindVisualParent<TreeViewItem>(int.MaxValue);
                    // FindVisualParent is called with int.MaxValue as its second argument at each
                    // step. The loop stops at the first LibraryReferences-bound ancestor, or at
                    // null when there is none.
                    while (treeViewItem != null && !(treeViewItem.DataContext is LibraryReferences))
                    {
                        treeViewItem = treeViewItem.FindVisualParent<TreeViewItem>(int.MaxValue);
                    }

                    if (treeViewItem != null)
                    {
                        var cfg = treeViewItem.GetDataContext<LibraryReferences>();
                        cfg?.RemoveReference(refItem);
                    }
                }
            }
        }

        #endregion

        #region Property grid editors

        /// <summary>
        /// The popup editor opened last from a property row; it is closed when another one opens.
        /// </summary>
        [ThreadStatic]
        static EditorPopup s_propertyEditorPopup;

        /// <summary>
        /// Opens a property row's popup editor below the row's button, as the image editor opens.
        /// </summary>
        static void OpenPropertyEditorPopup(object sender, EditorPopup popup)
        {
            // ForceClose(false) closes the previous popup first, so at most one property editor
            // popup is open per thread.
            s_propertyEditorPopup?.ForceClose(false);
            s_propertyEditorPopup = popup;
            popup.PlacementTarget = sender as UIElement;
            popup.Placement = PlacementMode.Bottom;
            popup.IsOpen = true;
        }

        void OnAnchorEditor_Click(object sender, RoutedEventArgs e)
        {
            var pid = sender.GetDataContext<IHmiPropertyItemDescriptor>();
            // The anchor popup applies to the property of its data context.
            if (pid != null)
                OpenPropertyEditorPopup(sender, new AnchorEditorPopup(pid) { DataContext = pid });
        }

        void OnColumnWidthEditor_Click(object sender, RoutedEventArgs e)
        {
            // Like the anchor editor, but the popup's DataContext is not set here.
            var pid = sender.GetDataContext<IHmiPropertyItemDescriptor>();
            if (pid != null)
                OpenPropertyEditorPopup(sender, new ColumnWidthEditorPopup(pid));
        }

        void OnSimpleArrayEditor_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the column width editor, with the array editor popup.
            var pid = sender.GetDataContext<IHmiPropertyItemDescriptor>();
            if (pid != null)
                OpenPropertyEditorPopup(sender, new SimpleArrayEditorPopup(pid));
        }

        #endregion

        void Dbg_OnPageToBTGD(object sender, RoutedEventArgs e)
        {
        }

        #endregion

    }
}
