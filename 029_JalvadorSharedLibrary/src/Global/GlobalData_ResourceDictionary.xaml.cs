/*
 * Code-behind for a shared WPF resource dictionary that holds context menus and a popup for global
 * data bindings. Menu handlers change a variable's unified API access through an
 * IChangeAPIAccessTool taken from the menu's Tag, either for the clicked targets or for a whole
 * variables container. SetBindingToAuto moves a target onto an automatic VR or Table binding,
 * first asking the user to enable the required project mode; when auto memory runs out, it clears
 * the binding and shows an error whose link opens the range editor. The popup appears at the mouse
 * when a manager has no free entries and drops its references when it closes.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Global.Binding;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Interaction logic for GlobalData_ResourceDictionary.xaml
    /// </summary>
    public partial class GlobalData_ResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// One dictionary per thread, created lazily on first access, since WPF objects belong to
        /// the thread that creates them.
        /// </summary>
        [ThreadStatic]
        private static GlobalData_ResourceDictionary _instance;

        public static GlobalData_ResourceDictionary Instance
        {
            get
            {
                if (GlobalData_ResourceDictionary._instance == null)
                    GlobalData_ResourceDictionary._instance = new GlobalData_ResourceDictionary();
                return GlobalData_ResourceDictionary._instance;
            }
        }

        public GlobalData_ResourceDictionary() => this.InitializeComponent();

        /// <summary>
        /// Resource lookups by key; each returns null if the key is missing or holds an object of
        /// another type.
        /// </summary>
        public ContextMenu ContextMenuUnifiedApiAccess => this[(object)"cmUnifiedAPIAccess"] as ContextMenu;

        public ContextMenu ContextMenuContainerUnifiedApiAccess => this[(object)"cmAllUnifiedAPIAccess"] as ContextMenu;

        public Popup ToolTipNoFreeEntries => this[(object)"ppNoFreeEntries"] as Popup;

        private void ChangeAPIAccess(object sender, apiaccess_t uapiAccess)
        {
            var senderElement = sender as FrameworkElement;
            var bindingTarget = senderElement?.DataContext as IBindingTarget;
            // The tool comes from the Tag of the nearest logical ContextMenu ancestor; without a
            // tool nothing is changed.
            var changeTool = senderElement.FindLogicalParent<ContextMenu>()?.Tag as IChangeAPIAccessTool;
            if (changeTool == null)
                return;
            // A single target uses an editor from its own manager, while a collection shares one
            // editor created from the first target's manager, disposed after every target is
            // changed.
            if (bindingTarget != null)
            {
                using (var variableEditor = bindingTarget.Manager.CreateVariableEditor())
                    changeTool.ChangeAPIAccess(variableEditor, bindingTarget, uapiAccess);
            }
            else if (senderElement?.DataContext is IEnumerable<IBindingTarget> bindingTargets)
            {
                using (var variableEditor = bindingTargets.First().Manager.CreateVariableEditor())
                {
                    foreach (IBindingTarget binding in bindingTargets)
                        changeTool.ChangeAPIAccess(variableEditor, binding, uapiAccess);
                }
            }
        }

        private void ChangeManyUAPIAccess(object sender, apiaccess_t uapiAccess)
        {
            var senderElement = sender as FrameworkElement;
            var dataContext = senderElement?.DataContext as VariablesContainer;
            var editManager = senderElement.FindLogicalParent<ContextMenu>()?.Tag as IChangeAPIAccessTool;
            if (editManager == null)
                return;
            if (dataContext == null)
                return;
            // The whole update runs inside the container's batch editing scope, and the container
            // is notified only after both that scope and the editor are disposed.
            using (dataContext.BeginBatchBindingEditing())
            {
                using (var variableEditor = dataContext.GlobalData.CreateVariableEditor())
                {
                    foreach (IBindingTarget variable in dataContext.Variables)
                        editManager.ChangeAPIAccess(variableEditor, variable, uapiAccess);
                    // Covers the container's own variables and those of its direct inner
                    // containers; deeper nested containers are not visited.
                    if (dataContext.InnerContainers.Any())
                    {
                        foreach (VariablesContainer innerContainer in dataContext.InnerContainers)
                        {
                            foreach (IBindingTarget variable in innerContainer.Variables)
                                editManager.ChangeAPIAccess(variableEditor, variable, uapiAccess);
                        }
                    }
                }
            }
            dataContext.NotifyContainerUnifiedApiAccess();
        }

        /// <summary>
        /// Returns the binding the target had on entry, plus a message that is empty on success or
        /// when nothing applies. Retain targets without a VR binding get a VR auto binding;
        /// otherwise, targets with API access whose binding is missing, unknown, global or VR auto
        /// get a Table auto binding.
        /// </summary>
        public static (VariableBinding OldBinding, string msg) SetBindingToAuto(
          IBindingTarget bindingTarget,
          IProject project)
        {
            // Each guard may prompt the user: agreeing switches the project's AutoBindingMode and
            // lets the method go on, while refusing returns the current binding with a
            // disabled-feature message.
            if (bindingTarget.APIAccess != apiaccess_t.none && !GlobalData_ResourceDictionary.CheckUnifiedAccessEnabled(project.MainWindow.Window, project.GlobalData))
                return (bindingTarget.Binding, Jalvador.SharedLibrary.Properties.Localizable.StrAPIAccessFunctionalityIsDisabled_);
            if (bindingTarget.IsRetain && !GlobalData_ResourceDictionary.CheckAutoFunctionalityEnabled(project))
                return (bindingTarget.Binding, Jalvador.SharedLibrary.Properties.Localizable.StrAutoBindingFunctionalityIsDisabled_);
            VariableBinding oldBinding = bindingTarget.Binding;
            // An auto binding on a plain variable is cleared here; such a target then skips both
            // branches below, leaving manager null and returning an empty message.
            if (bindingTarget.IsAutoBinding && !bindingTarget.IsRetain && bindingTarget.APIAccess == apiaccess_t.none)
                bindingTarget.ClearBinding(false);
            IBindingManager manager = null;
            if (bindingTarget.IsRetain && (bindingTarget.Binding == null || bindingTarget.Binding.VariableBindingType != BindingType.VR))
            {
                IBindingManager vrManager = project?.GetBindingManager(BindingType.VR);
                // Space is requested for the target's full Size, and the factory is chosen for the
                // target's controller before the new binding is applied directly to the target.
                if (vrManager != null && vrManager.VirtualMemoryManager.HasEnoughAutoSpace(bindingTarget.Size, 0))
                {
                    VariableBindingFactory factoryFor = VariableBindingFactory.GetFactoryFor(BindingType.VR_AUTO, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(bindingTarget.Controller, bindingTarget));
                    factoryFor.CreateBinding(factoryFor.ProfileName, bindingTarget.Manager).ApplyTo(bindingTarget);
                    return (oldBinding, string.Empty);
                }
                // Kept so the out-of-memory path below can offer this manager's range; it stays
                // null when the project has no VR manager.
                manager = vrManager;
            }
            else if (bindingTarget.APIAccess != apiaccess_t.none)
            {
                VariableBinding currentBinding = bindingTarget.Binding;
                if (currentBinding == null
                    || currentBinding.VariableBindingType == BindingType.Unknown
                    || currentBinding.VariableBindingType == BindingType.Global
                    || currentBinding.VariableBindingType == BindingType.VR_AUTO)
                {
                    IBindingManager tableManager = project?.GetBindingManager(BindingType.Table);
                    if (tableManager != null && tableManager.VirtualMemoryManager.HasEnoughAutoSpace(bindingTarget.Size, 0))
                    {
                        VariableBindingFactory factoryFor = VariableBindingFactory.GetFactoryFor(BindingType.Table_Auto, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(bindingTarget.Controller, bindingTarget));
                        factoryFor.CreateBinding(factoryFor.ProfileName, bindingTarget.Manager).ApplyTo(bindingTarget);
                        return (oldBinding, string.Empty);
                    }
                    manager = tableManager;
                }
            }
            // A null manager means no branch needed a new binding or the project has no such
            // manager, so the target is left as it is.
            if (manager == null)
                return (oldBinding, string.Empty);
            // Out of auto memory: the target loses its binding before the error with the
            // edit-range link is shown, and the caller gets the out-of-memory text.
            bindingTarget.ClearBinding(false);
            ShowOutOfFreeMemoryMessage(manager, project);
            return (oldBinding, Jalvador.SharedLibrary.Properties.Localizable.StrOutOfFreeAutoMemory_);
        }

        public static void ShowOutOfFreeMemoryMessage(
          IBindingManager bindingManager,
          IProject project)
        {
            TextBlock textBlock = new TextBlock();
            Hyperlink hyperlink = new Hyperlink(new Run(Jalvador.SharedLibrary.Properties.Localizable.StrEditRange));
            // The hyperlink carries the binding manager as its DataContext so EditRange_Click can
            // open the range editor for that manager.
            hyperlink.DataContext = bindingManager;
            hyperlink.Click += new RoutedEventHandler(GlobalData_ResourceDictionary.EditRange_Click);
            textBlock.Inlines.Add(hyperlink);
            MPMessageBox.Show(MPMessageBox.Outlook.Error, project.MainWindow.Window, (object)Jalvador.SharedLibrary.Properties.Localizable.StrOutOfFreeMemory, (object)Jalvador.SharedLibrary.Properties.Localizable.StrOutOfFreeAutoMemory_, (object)null, (object)textBlock, TaskDialogIcon.Error, TaskDialogButton.OK, TaskDialogResult.OK, true);
        }

        private static void EditRange_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the hyperlink's DataContext is a binding manager; otherwise the
            // range dialog opens as a child of the main window, placed to the right.
            if (!((sender as Hyperlink).DataContext is IBindingManager dataContext))
                return;
            EditRangeDlg editRangeDlg = new EditRangeDlg(dataContext);
            dataContext.Project.MainWindow.ShowChildDialog(sender as FrameworkElement, editRangeDlg, true, WindowLocation.Right);
        }

        private void WriteAndRead_Click(object sender, RoutedEventArgs e) => this.ChangeAPIAccess(sender, apiaccess_t.read_write);

        private void ReadOnly_Click(object sender, RoutedEventArgs e) => this.ChangeAPIAccess(sender, apiaccess_t.read);

        private void WriteOnly_Click(object sender, RoutedEventArgs e) => this.ChangeAPIAccess(sender, apiaccess_t.write);

        private void None_Click(object sender, RoutedEventArgs e) => this.ChangeAPIAccess(sender, apiaccess_t.none);

        private void MultiWriteAndRead_Click(object sender, RoutedEventArgs e) => this.ChangeManyUAPIAccess(sender, apiaccess_t.read_write);

        private void MultiReadOnly_Click(object sender, RoutedEventArgs e) => this.ChangeManyUAPIAccess(sender, apiaccess_t.read);

        private void MultiWriteOnly_Click(object sender, RoutedEventArgs e) => this.ChangeManyUAPIAccess(sender, apiaccess_t.write);

        private void MultiNone_Click(object sender, RoutedEventArgs e) => this.ChangeManyUAPIAccess(sender, apiaccess_t.none);

        private void OpenBindingConfigurationToolClicked(object sender, RoutedEventArgs e)
        {
            IBindingManager context = null;
            // Menu items and content elements such as hyperlinks both carry a DataContext, so both
            // base types are checked before the range editor opens.
            if (sender is FrameworkElement)
                context = ((FrameworkElement)sender).DataContext as IBindingManager;
            else if (sender is FrameworkContentElement)
                context = ((FrameworkContentElement)sender).DataContext as IBindingManager;
            if (context == null)
                return;
            EditRangeDlg editRangeDlg = new EditRangeDlg(context);
            context.Project.MainWindow.ShowChildDialog(sender as FrameworkElement, editRangeDlg, true, WindowLocation.Right);
        }

        public void ShowToolTipNoFreeEntries(UIElement target, IProject project, BindingType bindingType)
        {
            // A null project, or no manager for the requested type, leaves the popup closed.
            if (project == null)
                return;
            IBindingManager bindingManager = project.GetBindingManager(bindingType);
            if (bindingManager == null)
                return;
            // The popup opens at the mouse pointer over target, with the type's manager as its
            // DataContext.
            this.ToolTipNoFreeEntries.Placement = PlacementMode.MousePoint;
            this.ToolTipNoFreeEntries.PlacementTarget = target;
            this.ToolTipNoFreeEntries.DataContext = (object)bindingManager;
            this.ToolTipNoFreeEntries.IsOpen = true;
        }

        private static bool CheckUnifiedAccessEnabled(
          FrameworkElement sender,
          GlobalDataManager globalDataManager)
        {
            // Returns true at once when AutoBindingMode is All; otherwise the user is asked, and
            // only a Yes runs the assignment inside the expression, setting the mode to All and
            // returning true.
            return globalDataManager.AutoBindingMode == AutoBindingMode.All || MPMessageBox.Show(MPMessageBox.Outlook.Warning, (object)sender, (object)Jalvador.SharedLibrary.Properties.Localizable.StrEnableAPIAccess, (object)Jalvador.SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToEnableAPIAcessForProjectVariables_, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.Yes && (globalDataManager.AutoBindingMode = AutoBindingMode.All) == AutoBindingMode.All;
        }

        private static bool CheckAutoFunctionalityEnabled(IProject project)
        {
            if (project.GlobalData == null)
                return false;
            // Any mode other than AutoOff already counts as enabled, and a missing GlobalData
            // counts as disabled without asking.
            if (project.GlobalData.AutoBindingMode != AutoBindingMode.AutoOff)
                return true;
            // A Yes answer sets the mode to AutoOn through the assignment inside the expression,
            // which then makes the comparison true.
            return MPMessageBox.Show(MPMessageBox.Outlook.Warning, (object)project.MainWindow, (object)Jalvador.SharedLibrary.Properties.Localizable.StrEnableAutoFunctionality, (object)Jalvador.SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToEnableAutoBindingFunctionalityForProjectVariables_, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.Yes && (project.GlobalData.AutoBindingMode = AutoBindingMode.AutoOn) == AutoBindingMode.AutoOn;
        }

        private void OnppNoFreeEntries_Closed(object sender, EventArgs e)
        {
            // Clearing DataContext and PlacementTarget on close keeps the popup from holding on to
            // the last manager and element.
            this.ToolTipNoFreeEntries.DataContext = (object)null;
            this.ToolTipNoFreeEntries.PlacementTarget = (UIElement)null;
        }
    }
}
