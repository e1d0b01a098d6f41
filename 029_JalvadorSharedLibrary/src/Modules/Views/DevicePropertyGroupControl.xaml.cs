/*
 * User control that shows one group of device properties and routes the Cmd_Editor command for
 * each of them. Both handlers look at the sender's DataContext for an IIntelligentDeviceProperty
 * and act only in Action edit mode. CanExecute asks the property's editor whether editing is
 * allowed and shows either the refusal reason or the editor's description as the element's
 * tooltip. Execute runs the editor's EditAction through the main window's RunTryCatchBlock,
 * passing the main window and the element that raised the command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Modules.Views
{
    /// <summary>
    /// Interaction logic for DevicePropertyGroupControl.xaml
    /// </summary>
    public partial class DevicePropertyGroupControl : UserControl
    {
        /// <summary>
        /// Created only to read a GroupBox's default BorderBrush, which serves as the default for
        /// GroupBorderBrush.
        /// </summary>
        static GroupBox _gbDummy = new GroupBox();

        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode",
            typeof(DevicePropertyEditMode),typeof(DevicePropertyGroupControl), new PropertyMetadata(DevicePropertyEditMode.Action));
        public static readonly DependencyProperty GroupNameProprety = DependencyProperty.Register("GroupName", typeof(string),
            typeof(DevicePropertyGroupControl));
        public static readonly DependencyProperty PropertiesProperty = DependencyProperty.Register("Properties",
            typeof(IEnumerable<IIntelligentDeviceProperty>),
            typeof(DevicePropertyGroupControl));
        public static readonly DependencyProperty GroupBorderBrushProperty =
            DependencyProperty.Register("GroupBorderBrush", typeof(Brush),
                typeof(DevicePropertyGroupControl), new PropertyMetadata(_gbDummy.BorderBrush));


        /// <summary>
        /// Its text comes from localized resources; the handlers below are its CanExecute and
        /// Executed callbacks.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Editor = new RoutedUICommand(Localizable.CmdEditor,
            nameof(Cmd_Editor), typeof(DevicePropertyGroupControl));

        public DevicePropertyEditMode EditMode
        {
            get { return (DevicePropertyEditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProprety); }
            set { SetValue(GroupNameProprety, value); }
        }

        public IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get { return (IEnumerable<IIntelligentDeviceProperty>)GetValue(PropertiesProperty); }
            set { SetValue(PropertiesProperty, value); }
        }

        public DevicePropertyGroupControl()
        {
			// This is set before InitializeComponent, so a Padding given on the root element in
			// the markup replaces it.
			Padding = new Thickness(DefaultSizes.SmallMarginValue);
            InitializeComponent();
        }

        void Cmd_Editor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Stays true when the mode is not Action, the sender has no property context, or the
            // editor has no CanEditAction, so in those cases the command remains enabled.
            bool canEdit = true;
            try
            {
                if (EditMode == DevicePropertyEditMode.Action)
                {
                    FrameworkElement elem = sender as FrameworkElement;
                    if (elem != null)
                    {
                        IIntelligentDeviceProperty prop = elem.DataContext as IIntelligentDeviceProperty;
                        if (prop != null && prop.Editor != null && prop.Editor.CanEditAction != null)
                        {
                            // A non-empty string means editing is refused and holds the reason,
                            // which becomes the tooltip.
                            string editorTip = prop.Editor.CanEditAction();
                            if (!string.IsNullOrEmpty(editorTip))
                            {
                                canEdit = false;
                                elem.ToolTip = editorTip;
                            }
                            else
                            {
                                // When editing is allowed, the tooltip shows what the editor does.
                                elem.ToolTip = prop.Editor.Description;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Handle this problem which is possibly caused by adding the tooltip and it taking away the visibility from the button and therefore getting disabled.
                e.CanExecute = false;
            }

            e.CanExecute = canEdit;
            // Marking the event handled stops the CanExecute query from routing further up the
            // tree.
            e.Handled = true;
        }

        void Cmd_Editor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // In any other edit mode, the command does nothing but is still marked handled.
            if (EditMode == DevicePropertyEditMode.Action)
            {
                MPSingletons.MainWindow.RunTryCatchBlock(() =>
                {
                    FrameworkElement elem = sender as FrameworkElement;
                    if (elem != null)
                    {
                        IIntelligentDeviceProperty prop = elem.DataContext as IIntelligentDeviceProperty;
                        if (prop != null && prop.Editor != null && prop.Editor.EditAction != null)
                        {
                            // The editor receives the main window as owner and the invoking
                            // element, for example to place a popup.
                            prop.Editor.EditAction(MPSingletons.MainWindow, (FrameworkElement)sender);
                        }
                    }
                });
            }

            e.Handled = true;
        }
    }
}
