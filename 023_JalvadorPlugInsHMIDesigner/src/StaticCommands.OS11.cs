using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.PrivateTGT.PrivateComponent;
using static Jalvador.TGDLib.SearchPath;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
    {
    public partial class StaticCommands
        {
        #region PropertyGrid specific items
        /// <summary>
        /// Bound on FrameworkElement so the property grid commands can be handled from any element
        /// in the visual tree.
        /// </summary>
        private static void InitPropertyGridCommandBindings ()
            {
            // Commands for the PropertyGrid
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(Cmd_LoadDefault, Cmd_LoadDefault_Execute, Cmd_LoadDefault_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(Cmd_ResetDefault, Cmd_ResetDefault_Execute, Cmd_ResetDefault_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(Cmd_SetCurrentAsDefault, Cmd_SetCurrentAsDefault_Execute, Cmd_SetCurrentAsDefault_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(Cmd_SetBinding, Cmd_SetBinding_Execute, Cmd_SetBinding_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(Cmd_SetActionList, Cmd_SetActionList_Execute, Cmd_SetActionList_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(Cmd_SetVariableList, Cmd_SetVariableList_Execute, Cmd_SetVariableList_CanExecute));
            }

        #region LoadDefault Command

        /// <summary>
        /// Routed UI command for load the TGD default value to the property grid.
        /// </summary>
        public static readonly RoutedUICommand Cmd_LoadDefault = new RoutedUICommand(Localizable.CmdLoadDefault, nameof(Cmd_LoadDefault), typeof(StaticCommands));

        /// <summary>
        /// Determines if the load default value command can be executed.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_LoadDefault_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            e.CanExecute = false;
            // Disabled unless the parameter is a property descriptor whose editor exists and is
            // not disposed.
            if (!(e.Parameter is IHmiPropertyItemDescriptor pd))
                return;
            if ( pd.Editor?.IsDisposed != false )
                return;

            object defaultValue = pd.Value;
            // The Name property never has a default loaded.
            if (pd.Name == "Name")
                return;
            // Enabled when at least one selected host is not styled and accepts the value.
            foreach (IPropertyHost ph in pd.PropertyHosts)
                {
                if (ph is object && !ph.IsStyled && ph.CanLoadDefaultValue(defaultValue))
                    {
                    e.CanExecute = true;
                    break;
                    }
                }
            }

        /// <summary>
        /// Executes when a row in the property grid should be reset to the TGD default value.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_LoadDefault_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            if (!(e.Parameter is IHmiPropertyItemDescriptor pd))
                return;
            HMIEditor editor = pd.Editor.EditorControl;
            // All host changes go into one undo group when it could be opened; the group is closed
            // in finally, even if loading a default throws.
            bool undo = false;
            try
                {
                undo = editor.OpenUndoGroup(string.Format(Localizable.StrReset_0_, pd.DisplayName));

                string s = pd.Name;
                foreach (IPropertyHost ph in pd.PropertyHosts)
                    {
                    // Styled hosts are skipped, matching the can-execute check.
                    if (ph is object && !ph.IsStyled)
                        {
                        ph.LoadDefaultValue(pd.Editor);
                        }
                    }
                }
            finally
                {
                if (undo)
                    editor.CloseUndoGroup();
                }
            }
        #endregion

        #region ResetDefault Command

        /// <summary>
        /// Routed UI command for resetting the TGD default value in the property grid.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ResetDefault = new RoutedUICommand(Localizable.CmdResetDefault, nameof(Cmd_ResetDefault), typeof(StaticCommands));

        /// <summary>
        /// Determines if the reset default value command can be executed.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_ResetDefault_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            e.CanExecute = false;
            // Reset works only when a single instance is selected, because it changes that one
            // host's type default.
            if (!(e.Parameter is IHmiPropertyItemDescriptor pd) || !pd.HasSingleInstance)
                return;

            IPropertyHost ph = pd.PropertyHost;
            if (ph is object && ph.TGTInfo is object && !ph.IsStyled)
                {
                // Private properties keep their own default; for others the shared default value
                // is cleared to null.
                if (ph.TGTInfo is PrivateProperty prop)
                    {
                    e.CanExecute = prop.HasPrivateDefault;
                    }
                else
                    {
                    e.CanExecute = ph.TGTInfo.DefaultValue is object;
                    }
                }
            }

        /// <summary>
        /// Executes when a row in the property grid should be reset to the TGD default value.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_ResetDefault_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            if (!(e.Parameter is IHmiPropertyItemDescriptor pd) || !pd.HasSingleInstance)
                return;

            bool dirty = false;
            IPropertyHost ph = pd.PropertyHost;
            if (ph is object && ph.TGTInfo is object && !ph.IsStyled)
                {
                if (ph.TGTInfo is PrivateProperty prop)
                    {
                    dirty = prop.ResetPrivateDefault();
                    }
                else if (ph.TGTInfo.DefaultValue is object)
                    {
                    ph.TGTInfo.DefaultValue = null;
                    dirty = true;
                    }
                }

            var editor = pd.Editor.EditorControl;
            // The page is marked modified only when a default was actually changed.
            if (editor is object && dirty)
                editor.IsPageModified = dirty;
            }

        #endregion

        #region SetCurrentAsDefault Command

        /// <summary>
        /// Determines if the property host is allowed to save the TGTInfo.
        /// </summary>
        /// <param name="ph">The property host to check.</param>
        /// <returns></returns>
        private static bool IsSetAsDefaultAllowed(IPropertyHost ph)
            {
            if (ph==null || ph.TGTInfo==null)
                return false;
            string name = ph.Name;
            string host = ph.Host?.Content?.GetType().Name;

            // Name and Execute never become defaults, and neither do the Columns of a TVBDataGrid.
            if (name=="Name" || name=="Execute")
                return false;

            if (host == "TVBDataGrid" && name == "Columns" )
                return false;
            return true;
            }

        /// <summary>
        /// Routed UI command for setting the current value as TGD default value in the property grid.
        /// </summary>
        public static readonly RoutedUICommand Cmd_SetCurrentAsDefault = new RoutedUICommand(Localizable.CmdSetCurrentAsDefault, nameof(Cmd_SetCurrentAsDefault), typeof(StaticCommands));

        /// <summary>
        /// Determines if the set current value as default command can be executed.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetCurrentAsDefault_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            e.CanExecute = false;
            // Needs a single selected instance with a non-null value.
            if (!(e.Parameter is IHmiPropertyItemDescriptor pd) || !pd.HasSingleInstance || pd.Value is null)
                return;

            IPropertyHost ph = pd.PropertyHost;
            if (IsSetAsDefaultAllowed(ph))
                e.CanExecute = ph.CanLoadDefaultValue(pd.Value);
            }

        /// <summary>
        /// Executes when the current value of a row in the property grid should become the TGD default value.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetCurrentAsDefault_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            if (!(e.Parameter is IHmiPropertyItemDescriptor pd) || !pd.HasSingleInstance || pd.Value is null)
                return;

            bool dirty = false;
            IPropertyHost ph = pd.PropertyHost;
            if (ph?.TGTInfo is object)
                {
                ITGDValueHolder vh = ph.CreateValueHolder();
                string serial = Serializers.SerializeValueHolder(vh);
                // Values are compared by their serialized text, ignoring case, so writing the same
                // value again does not mark the page modified.
                if (!string.Equals(Serializers.SerializeValueHolder(ph.TGTInfo.DefaultValue), serial, StringComparison.OrdinalIgnoreCase))
                    {
                    ph.TGTInfo.DefaultValue = vh;
                    dirty = true;
                    }
                }

            var editor = pd.Editor.EditorControl;
            if (editor is object && dirty)
                editor.IsPageModified = dirty;
            }

        #endregion

        #region SetBinding Command
        /// <summary>
        /// Routed UI command for setting up data binding in the property grid.
        /// </summary>
        public static readonly RoutedUICommand Cmd_SetBinding = new RoutedUICommand(Localizable.CmdSetDataBinding, nameof(Cmd_SetBinding), typeof(StaticCommands));

        /// <summary>
        /// Executes if set binding is possible.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetBinding_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            // Only bindable holders can open the binding editor.
            e.CanExecute = e.Parameter is IBindingHolder bh && bh.IsBindable;
            }

        /// <summary>
        /// Executes when the binding of a property should be edited.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetBinding_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            if (!(e.Parameter is IBindingHolder bh) || !bh.IsBindable)
                return;
            IValidatorInEditorContext validator = ValidatorHelper.GetValidator(sender as DependencyObject);
            PageEditor.OpenBindingPopupEditor(bh, ValidatorHelper.FindControlNameContext(sender as DependencyObject), validator, sender as FrameworkElement, PlacementMode.Bottom, false, false);
            }
        #endregion

        #region SetActionList Command

        /// <summary>
        /// Routed UI command for opening the eventaction editor or creating code running a WPAP Action List.
        /// </summary>
        public static readonly RoutedUICommand Cmd_SetActionList = new RoutedUICommand(Localizable.StrSetEventActionList, nameof(Cmd_SetActionList), typeof(StaticCommands));

        /// <summary>
        /// Executes when action list must have an action.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetActionList_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            IHmiEventItemDescriptor ed = e.Parameter as IHmiEventItemDescriptor;
            e.CanExecute = ed is object && ed.HasSingleInstance;
            }

        /// <summary>
        /// Opens the event popup editor allowing adding and editing actions.
        /// </summary>
        /// <param name="eid"></param>
        /// <param name="placementTarget"></param>
        /// <param name="subElement"></param>
        /// <param name="selectAsError"></param>
        public static void OpenActionListEditor ( IHmiEventItemDescriptor eid, UIElement placementTarget, List<Node> subElement, bool selectAsError )
            {
            // An event with no actions opens the menu of action types directly, unless direct
            // editing is switched on in the settings; otherwise the full popup opens.
            if (!eid.HasActions && !Settings.Default.DirectEdit )
                {// open menu to add a new action directly
                EventActionPopup aep = EventActionPopup.GetInstance( true );
                ContextMenu menu = aep.__ActionList.TryFindResource( "ActionTypesContextMenu" ) as ContextMenu;
                if (menu is object)
                    {
                    aep.LoadData( eid, -1, false );
                    // The handler is removed before it is added, so opening the menu again cannot
                    // attach it twice.
                    menu.Closed -= OnActionTypeContextMenu_Closed;
                    menu.Closed += OnActionTypeContextMenu_Closed;
                    menu.PlacementTarget = placementTarget;
                    menu.Placement = PlacementMode.Bottom;
                    menu.IsOpen = true;
                    }
                }
            else
                {
                PageEditor.OpenEventActionPopupEditor(eid, placementTarget, PlacementMode.Bottom, false, subElement, selectAsError);
                }
            }

        /// <summary>
        /// Opens the event popup editor allowing adding and editing actions.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetActionList_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            if (!(e.Parameter is IHmiEventItemDescriptor eid) || !eid.HasSingleInstance)
                return;

            // The menu of action types is placed at the command sender; the full editor is placed
            // at the original source.
            UIElement placementTarget = (!eid.HasActions && !Settings.Default.DirectEdit) ? sender as UIElement : e.OriginalSource as UIElement;
            OpenActionListEditor(eid, placementTarget, null, false);
            }

        private static void OnActionTypeContextMenu_Closed ( object sender, EventArgs e )
            {
            ContextMenu menu = sender as ContextMenu;
            if (menu is object)
                {
                // The handler is detached first so that each menu opening handles its close only
                // once.
                menu.Closed -= OnActionTypeContextMenu_Closed;
                EventActionPopup aep = EventActionPopup.GetInstance( false );
                // The full editor opens only if an action was picked from the menu; closing the
                // menu without a choice does nothing.
                if (aep is object && aep.GetActionCount() > 0)
                    {
                    if (!(aep.DataContext is IHmiEventItemDescriptor eid))
                        return;

                    // Open action popup editor
                    PageEditor.OpenEventActionPopupEditor( eid, menu.PlacementTarget, PlacementMode.Bottom, true );
                    aep.__ActionList.TryOpenNewActionContextMenu( 0 );
                    }
                }
            }
        #endregion

        #region SetVariableList Command

        /// <summary>
        /// Routed UI command for opening the custom properties popup.
        /// </summary>
        public static readonly RoutedUICommand Cmd_SetVariableList = new RoutedUICommand(Localizable.StrDefineCustomProperties, nameof(Cmd_SetVariableList), typeof(StaticCommands));

        /// <summary>
        /// Executes when a user variable list has to be opened or ran.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetVariableList_CanExecute ( object sender, CanExecuteRoutedEventArgs e )
            {
            // Enabled only when the parameter is a content host.
            e.CanExecute = e.Parameter is ContentHost ch;
            }

        /// <summary>
        /// Opens the user variable popup of the content host.
        /// </summary>
        /// <param name="sender">The sender of the command.</param>
        /// <param name="e">The arguments for the event.</param>
        private static void Cmd_SetVariableList_Execute ( object sender, ExecutedRoutedEventArgs e )
            {
            if (!(e.Parameter is ContentHost ch))
                return;
            IValidatorInEditorContext validator = ValidatorHelper.GetValidator(sender as DependencyObject);
            PageEditor.OpenUserVariablePopup(ch, e.OriginalSource as UIElement, PlacementMode.Bottom, validator);
            }
        #endregion

        #endregion
        }
    }
