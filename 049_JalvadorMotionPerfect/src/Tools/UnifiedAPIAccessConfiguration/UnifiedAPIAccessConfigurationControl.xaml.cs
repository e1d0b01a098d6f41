/*
 * Shows a tool panel with a tree of variable containers, each listing binding targets whose
 * Unified API access can be changed through context menus and then saved. The first container
 * holds the project's global variables under the Global key, and one more is built for each
 * project item that implements IVariableBindingInfoService. Only containers whose IsVisible is
 * true are kept in the observable collection that the tree model wraps. The nested MyTool attaches
 * to project and global-data events while awake and forwards each change to UpdateContent or
 * UpdateGlobalContent, which find a container by its display name and reload, refresh, add or
 * remove it. Saving writes the global data and clears the modified flag.
 */
using Aga.Controls.Tree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Jalvador.BaseLib;
using XSD = Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect.Tools.GlobalData;
using Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration.DataModel;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.Themes;
using static Jalvador.SharedLibrary.GlobalDataManager;

namespace Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration
{
    public partial class UnifiedAPIAccessConfigurationControl : UserControl, IToolControl, IHelp, INotifyPropertyChanged, IChangeAPIAccessTool
    {
        /// <summary>
        /// Display name of the global-variables container, also used as its lookup key in
        /// UpdateGlobalContent; a project item with this same display name would be matched by the
        /// same lookups.
        /// </summary>
        public static string KEY_GLOBAL = "Global";

        public static readonly DependencyProperty DocumentContainerProperty =
            DependencyProperty.Register("DocumentContainer", typeof(IDocumentContainer), typeof(UnifiedAPIAccessConfigurationControl));
        /// <summary>
        /// The panel docks at the bottom by default; the factory below passes this position when
        /// the tool is created.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);
        public static ToolFactory Factory { get; } = new ToolFactory<UnifiedAPIAccessConfigurationControl>(_defaultPosition, KnownFunctionalities.None);

        private UnifiedAPIAccessConfigurationControl.MyTool _tool;
        public IBindingManager TableBindingManager { get; private set; }
        public IBindingManager VRBindingManager { get; private set; }
        /// <summary>
        /// Null when the tool has no project, because the access goes through the null-conditional
        /// on Project.
        /// </summary>
        public GlobalDataManager GlobalDataManager => this._tool.Project?.GlobalData;

        private VariablesContainersTreeModel _treeModel;
        private ObservableCollectionEx<VariablesContainer> _variableContainers = new ObservableCollectionEx<VariablesContainer>();
        public IEnumerable<VariablesContainer> VariableContainers { get => _variableContainers; }

        #region Write protect indications
        /// <summary>
        /// Set by any click on a Unified API access link, even one that opens no menu, and cleared
        /// only by SaveContents; CanSave and the Ctrl+S command depend on it.
        /// </summary>
        public bool IsModified { get { return _isModified; } }
        private bool _isModified;
        /// <summary>
        /// Read straight from the project's global data on each call, so a change there only
        /// reaches bindings through the relay in OnGlobalDataPropertyChanged.
        /// </summary>
        public bool IsReadOnly { get { return this._tool.Project.GlobalData.IsReadOnly; } }
        public bool CanSave { get => IsModified; }
        /// <summary>
        /// Tree nodes whose Tag is an IBindingTarget; nodes carrying anything else, such as
        /// container nodes, are skipped.
        /// </summary>
        private IEnumerable<IBindingTarget> SelectedItems
        {
            get
            {
                var selected = this.__tree?.SelectedItems;
                // Null, not an empty list, when the tree is missing or no selected node holds a
                // binding target, so callers need only one null check.
                if (selected == null)
                    return null;
                var items = new List<IBindingTarget>();
                foreach (var item in selected)
                {
                    if (((TreeNode)item).Tag is IBindingTarget target)
                        items.Add(target);
                }
                if (items.Any() == false)
                    return null;
                return items;
            }
        }
        /// <summary>
        /// Ctrl+S triggers this command; Cmd_Save_CanExecute enables it only while the panel has
        /// unsaved changes.
        /// </summary>
        public static RoutedUICommand Cmd_Save = new RoutedUICommand(Localizable.CmdSave, "Cmd_Save", typeof(UnifiedAPIAccessConfigurationControl), new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Control) });
        #endregion
        public string HelpKeyword => "MotionPerfect";

        public UnifiedAPIAccessConfigurationControl()
        {
            // The tool must exist before CreateContent runs, because content building reads the
            // project through _tool.Project.
            this._tool = new UnifiedAPIAccessConfigurationControl.MyTool(this);
            InitializeComponent();
            CreateContent();
        }
        public IDocumentContainer DocumentContainer
        {
            get { return (IDocumentContainer)GetValue(DocumentContainerProperty); }
            set { SetValue(DocumentContainerProperty, value); }
        }

        public ITool Tool => _tool;
        public IInputElement DefaultFocusedElement => null;

        #region Write protection
        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanSave;
            e.Handled = true;
        }
        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.SaveContents();
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Rebuilds the whole tree: Dispose first releases and clears any existing containers, then
        /// the global container and one container per binding source are created, both binding
        /// managers are fetched and announced, and a new tree model is attached before the
        /// collection is filled.
        /// </summary>
        private void CreateContent()
        {
            this.Dispose();
            List<VariablesContainer> varContainers = new List<VariablesContainer>
            { new VariablesContainer( UnifiedAPIAccessConfigurationControl.KEY_GLOBAL, this._tool.Project.GlobalData.Variables, true, default(IVariableBindingInfoService), this._tool.Project.GlobalData) };

            // Each project item that is a binding source gives a container named after its display
            // name, holding only the targets with CanHaveBinding set.
            varContainers.AddRange(
                this._tool.Project.Items.
                OfType<IVariableBindingInfoService>().
                Select(x => new VariablesContainer((x as IProjectItem).DisplayName, x.GetBindingTargets().Where(bt => bt.CanHaveBinding), true, x, this._tool.Project.GlobalData)));
            // Each manager assignment is followed by a change notification so anything bound to
            // TableBindingManager or VRBindingManager reads the new instance.
            this.TableBindingManager = this._tool.Project.GetBindingManager(bindingType: BindingType.Table);
            this.NotifyPropertyChanged(nameof(TableBindingManager));
            this.VRBindingManager = this._tool.Project.GetBindingManager(bindingType: BindingType.VR);
            this.NotifyPropertyChanged(nameof(VRBindingManager));
            // The model wraps the same collection instance that ReloadContent fills, so filling it
            // after the model is attached populates the tree.
            this._treeModel = new VariablesContainersTreeModel(this._variableContainers);
            this.__tree.Model = _treeModel;
            this.ReloadContent(varContainers);
        }
        /// <summary>
        /// Replaces the shown containers: old ones are disposed before the clear, and incoming ones
        /// whose IsVisible is false are dropped rather than added.
        /// </summary>
        public void ReloadContent(IEnumerable<VariablesContainer> variableContainers)
        {
            foreach (VariablesContainer variablesContainer in this._variableContainers)
            {
                variablesContainer.Dispose();
            }
            this._variableContainers.Clear();
            this._variableContainers.AddRange(variableContainers.Where(vc => vc.IsVisible).ToObservableCollectionEx());
        }

        /// <summary>
        /// Applies one change from a binding source, finding its container by the source's display
        /// name; the casts to IProjectItem assume every source is also a project item.
        /// </summary>
        public void UpdateContent(IVariableBindingInfoService variableContainers, INamedItem namedTargetChanged, UpdateAction updateAction, ModificationType modificationType)
        {
            switch (updateAction)
            {
                // A new source's container is added only if it is visible; an invisible one is
                // built and not kept.
                case UpdateAction.AddContainer:
                    VariablesContainer variablesContainer = new VariablesContainer((variableContainers as IProjectItem).DisplayName,
                     variableContainers.GetBindingTargets().Where(bt => bt.CanHaveBinding),
                       true,
                     variableContainers,
                      (variableContainers as IProjectItem).Project.GlobalData);
                    if (variablesContainer.IsVisible)
                    {
                        this._variableContainers.Add(variablesContainer);
                    }
                    break;
                // Removes the container from the collection without disposing it; if no container
                // has that name, nothing happens.
                case UpdateAction.RemoveContainer:
                    VariablesContainer vc = this._variableContainers.FirstOrDefault(x => x.Container == (variableContainers as IProjectItem).DisplayName);
                    if (vc != null)
                    {
                        this._variableContainers.Remove(vc);
                    }
                    break;
                // A missing container is created empty and added first, so the reload below always
                // has a target; it is removed again at the end if the reload leaves it invisible.
                case UpdateAction.UpdateContainer:
                    VariablesContainer vc2 = this._variableContainers.FirstOrDefault(x => x.Container == (variableContainers as IProjectItem).DisplayName);
                    if (vc2 == null)
                    {
                        vc2 = new VariablesContainer((variableContainers as IProjectItem).DisplayName,
                       Enumerable.Empty<IBindingTarget>(),
                         true,
                       variableContainers,
                        (variableContainers as IProjectItem).Project.GlobalData);
                        this._variableContainers.Add(vc2);
                    }

                    if (vc2 != null)
                    {
                        // A changed binding target is reloaded only when it is local and can have
                        // a binding; any other non-null named item is treated as a program change
                        // and goes to ReloadPrograms.
                        if (namedTargetChanged is IBindingTarget bindingChanged)
                        {
                            if (bindingChanged.IsGlobal == false && bindingChanged.CanHaveBinding)
                            {
                                vc2.ReloadVariables(bindingChanged, modificationType);
                            }
                        }
                        else if (namedTargetChanged != default)
                        {
                            vc2.ReloadPrograms(namedTargetChanged);
                        }
                    }
                    if (vc2.IsVisible == false)
                    {
                        this._variableContainers.Remove(vc2);
                    }
                    break;
                // A reset rebuilds the container's variables from all of the source's bindable
                // targets, creating the container if needed and removing it if it ends up
                // invisible.
                case UpdateAction.ResetContainer:
                    VariablesContainer vc3 = this._variableContainers.FirstOrDefault(x => x.Container == (variableContainers as IProjectItem).DisplayName);
                    if (vc3 == null)
                    {
                        vc3 = new VariablesContainer((variableContainers as IProjectItem).DisplayName,
                        Enumerable.Empty<IBindingTarget>(),
                          true,
                        variableContainers,
                         (variableContainers as IProjectItem).Project.GlobalData);
                        this._variableContainers.Add(vc3);
                    }
                    if (vc3 != null)

                    {
                        vc3.RefreshVariables(variableContainers.GetBindingTargets().Where(bt => bt.CanHaveBinding));
                    }
                    if (vc3.IsVisible == false)
                    {
                        this._variableContainers.Remove(vc3);
                    }
                    break;
            }
        }
        /// <summary>
        /// Applies a global-data change to the Global container, creating it empty with no binding
        /// source if it is missing.
        /// </summary>
        public void UpdateGlobalContent(GlobalDataManager manager, GlobalDataManager.DataSavedEventArgs e)
        {
            VariablesContainer vc = this._variableContainers.FirstOrDefault(x => x.Container == KEY_GLOBAL);
            if (vc == null)
            {
                vc = new VariablesContainer(KEY_GLOBAL,
             Enumerable.Empty<IBindingTarget>(),
               true,
             null,
              manager);
                this._variableContainers.Add(vc);
            }
            if (vc != null)
            {
                if (e.ModificationType == ModificationType.AddOrUpdate || e.ModificationType == ModificationType.Delete)
                {
                    // For AddOrUpdate and Delete, the variable is looked up by the event's item
                    // name; when no variable has that name, such as after a delete, null is passed
                    // to ReloadVariables together with the modification type.
                    vc.ReloadVariables(manager.Variables.FirstOrDefault(v => v.Name == e.ItemName),
                                 e.ModificationType);
                }
                else if (e.ModificationType == ModificationType.Reset)
                {
                    // A reset reloads every global variable, not only the bindable ones as in
                    // CreateContent.
                    vc.RefreshVariables(manager.Variables);
                }
            }
            if (vc.IsVisible == false)
            {
                this._variableContainers.Remove(vc);
            }
        }
        /// <summary>
        /// Relays only IsReadOnly changes from the global data, under this control's own property
        /// name, so bindings on IsReadOnly update.
        /// </summary>
        public void OnGlobalDataPropertyChanged(object manager, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsReadOnly))
            {
                this.NotifyPropertyChanged(nameof(IsReadOnly));
            }
        }

        public void SaveContents()
        {
            // Saves through the project's global data with both flags true and then clears the
            // modified flag.
            this._tool.Project.GlobalData.SaveGlobalData(true, true);
            this._isModified = false;
        }
        /// <summary>
        /// Opens the shared Unified API access context menu: a selection that holds binding targets
        /// takes priority and becomes the menu's data context as a list; otherwise the clicked
        /// hyperlink's own binding target is used.
        /// </summary>
        private void OnUnifiedAPIAccessClicked(object sender, RoutedEventArgs e)
        {
            if (SelectedItems != null) // First try to see if its multiple selection
            {
                ContextMenu contextMenu = GlobalData_ResourceDictionary.Instance.ContextMenuUnifiedApiAccess;
                // The menu is a single shared instance from the resource dictionary, so Tag and
                // DataContext are overwritten on each open; Tag carries this control, which
                // implements IChangeAPIAccessTool.
                contextMenu.Tag = this;
                contextMenu.DataContext = this.SelectedItems;
                contextMenu.IsOpen = true;
            }
            else // otherwise try 
            {
                if ((sender as Hyperlink)?.DataContext is IBindingTarget bindingTarget)
                {
                    ContextMenu contextMenu = GlobalData_ResourceDictionary.Instance.ContextMenuUnifiedApiAccess;
                    contextMenu.Tag = this;
                    contextMenu.DataContext = bindingTarget;
                    contextMenu.IsOpen = true;
                }
            }
            // Checked separately from the branches above: a link bound to a whole container opens
            // the container menu.
            if ((sender as Hyperlink)?.DataContext is VariablesContainer container)
            {
                ContextMenu contextMenu = GlobalData_ResourceDictionary.Instance.ContextMenuContainerUnifiedApiAccess;
                contextMenu.DataContext = container;
                contextMenu.Tag = this;
                contextMenu.IsOpen = true;
            }
            this._isModified = true;
        }


        /// <summary>
        /// Opens the range editor for the Table binding manager as a child dialog placed to the
        /// right of the clicked element; the manager is fetched again here, not taken from
        /// TableBindingManager.
        /// </summary>
        private void TableEditRange_Click(object sender, RoutedEventArgs e)
        {
            var bindingManager = _tool.Project.GetBindingManager(bindingType: BindingType.Table);
            var editRangeDlg = new EditRangeDlg(bindingManager);
            bindingManager.Project.MainWindow.ShowChildDialog(sender as FrameworkElement, editRangeDlg, true, WindowLocation.Right);
        }

        /// <summary>
        /// Same as the table version, but for the VR binding manager.
        /// </summary>
        private void VREditRange_Click(object sender, RoutedEventArgs e)
        {
            var bindingManager = _tool.Project.GetBindingManager(bindingType: BindingType.VR);
            var editRangeDlg = new EditRangeDlg(bindingManager);
            bindingManager.Project.MainWindow.ShowChildDialog(sender as FrameworkElement, editRangeDlg, true, WindowLocation.Right);
        }
        /// <summary>
        /// change variable Unified API access
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="var"></param>
        /// <param name="selectedValue"></param>
        public void ChangeAPIAccess(IVariableEditor editor, IBindingTarget var, XSD.apiaccess_t selectedValue)
        {
            // The new access is set before auto-binding is tried; an empty or null second element
            // of the result continues to the editor, and any other value resets the access to
            // apiaccess_none.
            var.APIAccess = selectedValue;
            IProject project = this._tool.Project;
            if (string.IsNullOrEmpty(GlobalData_ResourceDictionary.SetBindingToAuto(var, project).Item2))
            {
                this.ChangeGlobalVariableApiAccess(editor, var, selectedValue);
                return;
            }

            var.APIAccess = XSD.apiaccess_t.apiaccess_none;
        }


        /// <summary>
        /// Acts only on targets that have a manager and are of type Variable; all other targets are
        /// left as they are.
        /// </summary>
        private void ChangeGlobalVariableApiAccess(IVariableEditor editor, IBindingTarget bindingTarget, XSD.apiaccess_t apiAccess)
        {
            if (bindingTarget != null && bindingTarget.Manager != null)
            {
                if(bindingTarget is Variable variable)
                    editor.ChangeUnifiedAPIAccess(variable, apiAccess);
            }
        }

        /// <summary>
        /// Disposes and clears every container and drops the tree model reference; CreateContent
        /// calls it before each rebuild.
        /// </summary>
        public void Dispose()
        {
            foreach (VariablesContainer variablesContainer in this._variableContainers)
            {
                variablesContainer.Dispose();
            }
            this._variableContainers.Clear();
            _treeModel = null;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass the property name with nameof; with no argument the name of the calling
        /// member is used.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Tool wrapper that links the control to its project and keeps the event subscriptions
        /// that drive incremental updates.
        /// </summary>
        internal class MyTool : Tool<UnifiedAPIAccessConfigurationControl>, INotifyPropertyChanged, IReadOnly
        {
            public EditorMode Mode { get; set; }
            /// <summary>
            /// Binding sources whose DataChanged events this tool handles; filled from the project
            /// at construction and kept in step by the programs-added and programs-removed
            /// handlers.
            /// </summary>
            private List<IVariableBindingInfoService> _varibalesSources;
            public IProject Project { get => this.Controller?.MainWindow?.Project; }

            internal MyTool(UnifiedAPIAccessConfigurationControl control) : base(control, UnifiedAPIAccessConfigurationControl.Factory)
            {
                this.Title = Localizable.StrAPISymbols;
                // Reads Project.Items at construction, so the controller's main window must
                // already have a project.
                this._varibalesSources = this.Project.Items.OfType<IVariableBindingInfoService>().ToList();
            }
            protected override bool ToXml(System.Xml.Linq.XElement xeContent, bool userSettings)
            {
                return base.ToXml(xeContent, userSettings);
            }
            protected override void FromXML(System.Xml.Linq.XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
            }

            #region wake up and hibernation

            /// <summary>
            /// Each handler is removed before it is added, so repeated wake-ups leave exactly one
            /// subscription per event instead of stacking duplicates.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                this.Project.GlobalData.GlobalDataChanged -= GlobalData_GlobalDataChanged;
                this.Project.GlobalData.GlobalDataChanged += GlobalData_GlobalDataChanged;
                this.Project.GlobalData.GlobalDataReset -= GlobalData_GlobalDataReset;
                this.Project.GlobalData.GlobalDataReset += GlobalData_GlobalDataReset;
                this.Project.GlobalData.PropertyChanged -= this.GlobalData_PropertyChanged;
                this.Project.GlobalData.PropertyChanged += this.GlobalData_PropertyChanged;
                this.Project.OnProgramsAdded -= Project_OnProgramsAdded;
                this.Project.OnProgramsAdded += Project_OnProgramsAdded;
                this.Project.OnProgramsRemoved -= Project_OnProgramsRemoved;
                this.Project.OnProgramsRemoved += Project_OnProgramsRemoved;
                foreach (IVariableBindingInfoService item in this._varibalesSources.OfType<IVariableBindingInfoService>())
                {
                    item.DataChanged -= Item_DataChanged;
                    item.DataChanged += Item_DataChanged;
                }
            }

            /// <summary>
            /// Detaches every handler attached in OnWakeUp; changes made while hibernating do not
            /// reach the control.
            /// </summary>
            protected override void OnHibernate()
            {
                base.OnHibernate();
                this.Project.GlobalData.GlobalDataChanged -= GlobalData_GlobalDataChanged;
                this.Project.GlobalData.GlobalDataReset -= GlobalData_GlobalDataReset;
                this.Project.GlobalData.PropertyChanged -= this.GlobalData_PropertyChanged;
                this.Project.OnProgramsAdded -= Project_OnProgramsAdded;
                this.Project.OnProgramsRemoved -= Project_OnProgramsRemoved;
                foreach (IVariableBindingInfoService item in this._varibalesSources.OfType<IVariableBindingInfoService>())
                {
                    item.DataChanged -= Item_DataChanged;
                }
            }
            /// <summary>
            /// Each added item that is a binding source is tracked, subscribed to and given a
            /// container; other items are ignored.
            /// </summary>
            private void Project_OnProgramsAdded(object sender, System.Collections.IList e)
            {
                foreach (var item in e)
                {
                    if (item is IVariableBindingInfoService source)
                    {
                        this._varibalesSources.Add(source);
                        source.DataChanged += Item_DataChanged;
                        this.Control.UpdateContent(source, default, UpdateAction.AddContainer, ModificationType.StateChanged);
                    }
                }
            }

            private void Project_OnProgramsRemoved(object sender, System.Collections.IList e)
            {
                foreach (var item in e)
                {
                    if (item is IVariableBindingInfoService source)
                    {
                        // The tracked source is found by display name, and that instance, not the
                        // event's item, is unsubscribed and removed from the list.
                        IVariableBindingInfoService variableBindingInfoService = this._varibalesSources.FirstOrDefault(i => ((IProjectItem)i).DisplayName == ((IProjectItem)source).DisplayName);
                        if (variableBindingInfoService != null)
                        {
                            variableBindingInfoService.DataChanged -= Item_DataChanged;
                            // The container is removed before the source is dropped from the
                            // tracking list.
                            this.Control.UpdateContent(source, default, UpdateAction.RemoveContainer, ModificationType.StateChanged);
                            this._varibalesSources.Remove(variableBindingInfoService);
                        }
                    }
                }
            }

            private void GlobalData_GlobalDataChanged(object sender, GlobalDataManager.DataSavedEventArgs e)
            {
                // Only changes of type Variables reach the control; other kinds of global-data
                // change are ignored.
                if (e.ChangedType == ChangedItemType.Variables)
                {
                    this.Control.UpdateGlobalContent(sender as GlobalDataManager, e);
                }
            }

            private void GlobalData_GlobalDataReset(object sender, EventArgs args)
            {
                // A reset is turned into a DataSavedEventArgs with ModificationType.Reset and a
                // null item name, so UpdateGlobalContent takes its RefreshVariables branch.
                this.Control.UpdateGlobalContent(sender as GlobalDataManager, new GlobalDataManager.DataSavedEventArgs(ModificationType.Reset, ChangedItemType.Variables, null));
            }

            private void GlobalData_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                this.Control.OnGlobalDataPropertyChanged(sender, e);
            }

            /// <summary>
            /// A reset rebuilds the sender's container; AddOrUpdate and Delete with a named target
            /// update it; any other modification type, or a target that is not an INamedItem, is
            /// ignored.
            /// </summary>
            private void Item_DataChanged(object sender, BindingDataChangedArgs e)
            {
                if (sender is IVariableBindingInfoService item)
                {
                    if (e.ModificationType == ModificationType.Reset)
                    {
                        this.Control.UpdateContent(item, default, UpdateAction.ResetContainer, e.ModificationType);
                        return;
                    }
                    else if (e.BindingTarget is INamedItem named)
                    {
                        if (e.ModificationType == ModificationType.AddOrUpdate || e.ModificationType == ModificationType.Delete)
                        {
                            this.Control.UpdateContent(item, named, UpdateAction.UpdateContainer, e.ModificationType);
                        }
                    }
                }
            }
            #endregion

        }
    }
}
