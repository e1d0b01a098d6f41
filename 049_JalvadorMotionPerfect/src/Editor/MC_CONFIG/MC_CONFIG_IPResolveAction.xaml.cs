/*
 * Code-behind for a task-dialog panel that lets the user resolve differences between a
 * controller's network settings and those stored in a file. The panel shows IP, subnet and gateway
 * side by side for both sides, and marks in a difference colour each file value that differs from
 * the controller's. Each of its three command buttons records an Action in UserChoice and closes
 * the host dialog. The caller reads UserChoice after the dialog has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.MotionPerfect.LocalResources;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// Interaction logic for MC_CONFIG_IPResolveAction.xaml
    /// </summary>
    public partial class MC_CONFIG_IPResolveAction : UserControl
    {
        /// <summary>
        /// The dialog window that each button closes once a choice is recorded.
        /// </summary>
        private TaskDialogWindow _host;
        
        /// <summary>
        /// MC_CONFIG_IPResolveAction Constructor
        /// </summary>
        /// <param name="host"></param>
        /// <param name="fileName"></param>
        /// <param name="controllerIP"></param>
        /// <param name="controllerSubNet"></param>
        /// <param name="controllerGateway"></param>
        /// <param name="fileIP"></param>
        /// <param name="fileSubNet"></param>
        /// <param name="fileGateway"></param>
        public MC_CONFIG_IPResolveAction(TaskDialogWindow host, string fileName, string controllerIP,  string controllerSubNet, string controllerGateway, IMCConfigParameter fileIP, IMCConfigParameter fileSubNet, IMCConfigParameter fileGateway)
        {
            // Set before the dialog is shown, so closing the window without pressing a button
            // reads as KeepCurrent.
            UserChoice = Action.KeepCurrent;
            _host = host;
            FileName = fileName;
            // The control binds to itself, set before InitializeComponent loads the XAML bindings.
            DataContext = this;

            InitializeComponent();

            // WPF treats a single underscore in header text as an access-key marker, so
            // underscores are doubled to show them literally. Only the Title gets the doubled
            // name; the Details texts use FileName unchanged.
            string name = FileName.Replace("_", "__");
            ((TaskDialogCommandButtonHeader)__btnUpdateFromController.Header).Title = string.Format(StringTable.StrUpdateX, name);
            ((TaskDialogCommandButtonHeader)__btnUpdateFromController.Header).Details = string.Format(StringTable.StrUpdateXFromController, FileName);
            ((TaskDialogCommandButtonHeader)__btnKeepCurrent.Header).Details = string.Format(StringTable.StrNoChangeInXDetails, FileName);
            ((TaskDialogCommandButtonHeader)__btnRemoveSettings.Header).Details = string.Format(StringTable.StrRemoveSettingsFromX, FileName);

            // A null controller value leaves the text box with whatever the XAML gives it.
            if (controllerIP != null)
            {
                __IP_Controller.Text = controllerIP.ToString();
            }

            if (controllerSubNet != null)
            {
                __SubNet_Controller.Text = controllerSubNet.ToString();
            }

            if (controllerGateway != null)
            {
                __Gateway_Controller.Text = controllerGateway.ToString();
            }

            // File values come from each parameter's Value; a null parameter leaves that field as
            // the XAML sets it.
            if(fileIP != null)
            {
                __IP_File.Text = fileIP.Value;
            }

            if (fileSubNet != null)
            {
                __SubNet_File.Text = fileSubNet.Value;
            }

            if (fileGateway != null)
            {
                __Gateway_File.Text = fileGateway.Value;
            }
               
            // The comparison is exact and case-sensitive. A missing file parameter never warns,
            // but a missing controller value is compared as the box's initial text.
            if (fileIP != null && !string.Equals(__IP_Controller.Text, __IP_File.Text))
            {
                __IP_Warning.Visibility = Visibility.Visible;
                // The brush is looked up in this control's resources; if the entry is not a Brush,
                // the foreground becomes null.
                __IP_File.Foreground = Resources["DifferenceBrush"] as Brush;
            }

            if (fileSubNet != null && !string.Equals(__SubNet_Controller.Text, __SubNet_File.Text))
            {
                __SubNet_Warning.Visibility = Visibility.Visible;
                __SubNet_File.Foreground = Resources["DifferenceBrush"] as Brush;
            }

            if (fileGateway != null && !string.Equals(__Gateway_Controller.Text, __Gateway_File.Text))
            {
                __Gateway_Warning.Visibility = Visibility.Visible;
                __Gateway_File.Foreground = Resources["DifferenceBrush"] as Brush;
            }

            // Each handler records the choice first and then closes the host, so UserChoice is
            // already set when the dialog returns.
            __btnUpdateFromController.Click += (s, e) =>
            {
                UserChoice = Action.UpdateFromController;
                object content = _host.Content;
                _host.Close();
            };

            __btnKeepCurrent.Click += (s, e) =>
            {
                UserChoice = Action.KeepCurrent;
                _host.Close();
            };

            __btnRemoveSettings.Click += (s, e) =>
            {
                UserChoice = Action.RemoveSettings;
                _host.Close();
            };
        }
        
        /// <summary>
        /// User Action enumeration
        /// </summary>
        public enum Action
        {
            /// <summary>
            /// Update file from controller
            /// </summary>
            UpdateFromController,

            /// <summary>
            /// Keep all current settings in file
            /// </summary>
            KeepCurrent,

            /// <summary>
            /// Remove settings from file
            /// </summary>
            RemoveSettings
        }

        /// <summary>
        /// UserChoice property
        /// </summary>
        public Action UserChoice { get; private set; }

        /// <summary>
        /// FileName property
        /// </summary>
        public String FileName { get; private set; }
    }
}
