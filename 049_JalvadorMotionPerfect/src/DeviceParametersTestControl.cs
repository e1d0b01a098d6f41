/*
 * Hosts a tool panel for trying out an axis's device parameter editor. The user picks an axis
 * number and supplies XML, both held on the nested MyTool, which raises property-change
 * notifications for them. A static factory registers the tool under the Tools path and, when
 * configuration is applied, installs a menu item and a toolbar button built from the shared
 * resource dictionary. The three click handlers each look up the axis whose Index equals AxisNo on
 * the tool's controller. Two of them fetch the plugin's editor factory, and the third restarts
 * intelligent devices on the drive's module, with failures shown in an error message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for DeviceParametersTestControl.xaml
    /// </summary>
    public partial class DeviceParametersTestControl : UserControl, IToolControl, IHelp
    {
        #region Constants
        /// <summary>
        /// CreateDescription and InstallUIComponents both use this key, so the described menu
        /// component and the installed UI creator refer to the same entry.
        /// </summary>
        private const string MenuToolsDeviceParametersTestKey = @"MainWindow.Menu.Tools.DeviceParametersTest";

        private const string ToolbarDeviceParametersTestKey = @"MainWindow.ToolBar.DeviceParametersTest";

        /// <summary>
        /// Looked up in MyResources and cast to MenuItem when the description is built, so a
        /// resource of another type gives the description a null component.
        /// </summary>
        private const string MenuItemResourceKey = @"miDeviceParametersTest";

        private const string ToolbarButtonResourceKey = @"btnDeviceParametersTest";
        #endregion

        #region Internals
        internal class MyTool : Tool<DeviceParametersTestControl>
        {
            /// <summary>
            /// The click handlers compare this value with each axis's Index; it starts at 0.
            /// </summary>
            private int _axisNo;
            /// <summary>
            /// Starts as an empty string rather than null, so CreateEditor receives a string unless
            /// null is assigned later.
            /// </summary>
            private string _xml = string.Empty;
            public MyTool(DeviceParametersTestControl control)
                : base(control, DeviceParametersTestControl.Factory)
            {
                Title = @"Device Parameters Test";
            }

            public int AxisNo
            {
                get { return _axisNo; }
                set
                {
                    // Notification is raised only on an actual change, so assigning the same value
                    // again triggers no bound updates.
                    if (_axisNo != value)
                    {
                        _axisNo = value;
                        NotifyPropertyChanged(@"AxisNo");
                    }
                }
            }

            public string Xml
            {
                get { return _xml; }
                set
                {
                    if (_xml != value)
                    {
                        _xml = value;
                        NotifyPropertyChanged(@"Xml");
                    }
                }
            }
        }

        public class DeviceParametersTestToolFactory : ToolFactory<DeviceParametersTestControl>
        {
            public DeviceParametersTestToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, KnownFunctionalities.None)
            {
                // The base receives KnownFunctionalities.None, and this single named entry is
                // registered under the Tools path.
                RegisterFunctionality(CreateToolName(), @"Device Parameters Test", @"Device Parameters Test", IconSet.JogAxes_16, FunctionalityPath.Tools);
            }

            protected override void OnApplyConfiguration(string key)
            {
                // When no settings exist for the key, nothing is installed, so neither the menu
                // item nor the toolbar button appears.
                var conf = GetFunctionalitySettings(key);

                if (conf != null)
                {
                    InstallUIComponents(conf.Item1, conf.Item2);
                }
            }

            /// <summary>
            /// Creates the description.
            /// </summary>
            /// <param name="functionalityKey">The functionality key.</param>
            /// <returns>FunctionalityItem.</returns>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var fi = base.CreateDescription(functionalityKey);

                // The menu component is added first because its Text becomes the caption of the
                // toolbar button added next.
                var item = fi.AddUIComponent(MenuToolsDeviceParametersTestKey, null, MyResources[MenuItemResourceKey] as MenuItem, @"MainWindow.Menu.Tools");
                fi.AddUIComponent(ToolbarDeviceParametersTestKey, item.Text, MyResources[ToolbarButtonResourceKey] as Button, @"MainWindow.ToolBar");
                return fi;
            }
        }
        #endregion

        /// <summary>
        /// Manual sizing with a 520 by 480 floating size is the default placement handed to the
        /// factory below.
        /// </summary>
        private static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
        {
            fwidth = 520,
            fheight = 480
        };

        public static ToolFactory Factory
        {
            // Static initializers run in textual order, so _defaultPosition must stay declared
            // above this line or the factory would receive null.
            get;
        } = new DeviceParametersTestToolFactory(_defaultPosition);

        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguratio, IFunctionalityAccessibilityCheck settings)
        {
            // Each creator resolves its resource lazily through the lambda, only when the UI
            // component is actually built.
            Factory.AddUICreator(@"MainWindow.Menu.Tools", MenuToolsDeviceParametersTestKey, () => MyResources[MenuItemResourceKey], fConfiguratio, settings);
            Factory.AddUICreator(@"MainWindow.ToolBar", ToolbarDeviceParametersTestKey, () => MyResources[ToolbarButtonResourceKey], fConfiguratio, settings);
        }

        #region Data members
        private MyTool _myTool;
        #endregion

        #region Construction/initialization
        public DeviceParametersTestControl()
        {
            // The tool is created before InitializeComponent, so _myTool is already set while the
            // XAML is loaded.
            _myTool = new MyTool(this);
            InitializeComponent();
        }
        #endregion

        #region Resources
        private static ResourceDictionary MyResources => DeviceParametersTestResourceDictionary.Instance;
        #endregion

        #region Properties
        public ITool Tool => _myTool;

        public System.Windows.IInputElement DefaultFocusedElement => null;

        public string HelpKeyword => string.Empty;
        #endregion

        #region Event handlers
        private void OnCreateEditorClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The axis is matched by its Index, not by its position in the list; when no axis
                // has that index, the check below reports an invalid axis number.
                var axis = Tool.Controller.Axes.FirstOrDefault(ax => (ax.Index == _myTool.AxisNo));

                if (axis == null) throw new ArgumentException(@"Invalid axis number.");
                if (axis.Motor == null) throw new ArgumentException(@"No plugin for this axis.");
                if (axis.Motor.DeviceExtension == null) throw new ArgumentException(@"No plugin for this axis.");
                // Each missing link in the axis, motor, extension and properties chain becomes an
                // ArgumentException whose message the catch block displays.
                if (axis.Motor.DeviceExtension.Properties == null) throw new ArgumentException(@"Axis does not support parameter editing.");

                // The editor factory is found as the property with ID ParameterEditorFactory; a
                // missing entry or a value of another type is reported as unsupported.
                var pf = axis.Motor.DeviceExtension.Properties.FirstOrDefault(p => p.ID == @"ParameterEditorFactory");
                if (pf == null || !(pf.Value is IDeviceParameterEditorFactory)) throw new ArgumentException(@"Axis does not support parameter editing.");

                var factory = pf.Value as IDeviceParameterEditorFactory;

                // The user's XML is passed to the factory, and the visual built for that editor
                // replaces whatever the host showed before.
                var editor = factory.CreateEditor(_myTool.Xml);
                var ui = factory.CreateVisual(editor);

                __host.Content = ui;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this), @"Error", ex.Message);
            }
        }

        private void OnRestartDX4Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var axis = Tool.Controller.Axes.FirstOrDefault(ax => (ax.Index == _myTool.AxisNo));

                if (axis == null) throw new ArgumentException(@"Invalid axis number.");
                if (axis.Motor == null) throw new ArgumentException(@"No plugin for this axis.");

                var drive = axis.Motor.Drive;
                // If the motor has no drive, or the drive's parent is not a module control, module
                // is null and the handler returns without any message.
                var module = drive?.Parent as IControllerModuleControl;

                if (module != null)
                {
                    var devices = new List<IIntelligentDevice>();
                    // Only children that implement IIntelligentDevice and report NeedRestart are
                    // collected.
                    foreach (var intelligentDevice in module.Children.OfType<IIntelligentDevice>())
                    {
                        if (intelligentDevice.NeedRestart)
                        {
                            devices.Add(intelligentDevice);
                        }
                    }

                    if (devices.Any())
                    {
                        // Each device is listed on its own line with its product name, the
                        // module's slot and its address, and the handler stops unless the user
                        // answers Yes.
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), @"The following devices will be restarted", $"{devices.Format("\r\n", (d => $@"{d.ProductName} @ slot #{module.Module.Slot}, address #{d.Address}"))}\r\nAre you sure you want to continue?", Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.Yes) != Pelrorix.Windows.Controls.TaskDialogResult.Yes) return;

                        // The restarts and the reinitialisation run inside this using block, so
                        // the returned scope is disposed after module.Initialize returns or
                        // throws.
                        using (module.BeginExternalInitialize(false, false, @"Restarting devices..."))
                        {
                            // Devices are restarted in reverse order of collection: children
                            // collected as A, B, C are restarted as C, B, A.
                            foreach (var intelligentDevice in devices.Reverse<IIntelligentDevice>())
                            {
                                intelligentDevice.Restart(false, new SimpleCommunicationsContext());
                            }

                            // Only after every device has been restarted is the module initialised
                            // again, through ExecuteInThread with a fresh communications context.
                            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) => { module.Initialize(true, true, oc); }, new SimpleCommunicationsContext(), 500);
                        }
                    }
                    else MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), @"No devices to restart", @"No DX4 devices found or the devices on the network do not need to be restarted.");
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this), @"Error", ex.Message);
            }
        }

        private void OnEnumParametersClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Repeats the lookup and checks of OnCreateEditorClick, but only lists the
                // parameters instead of hosting the editor.
                var axis = Tool.Controller.Axes.FirstOrDefault(ax => (ax.Index == _myTool.AxisNo));

                if (axis == null) throw new ArgumentException(@"Invalid axis number.");
                if (axis.Motor == null) throw new ArgumentException(@"No plugin for this axis.");
                if (axis.Motor.DeviceExtension == null) throw new ArgumentException(@"No plugin for this axis.");
                if (axis.Motor.DeviceExtension.Properties == null) throw new ArgumentException(@"Axis does not support parameter editing.");

                var pf = axis.Motor.DeviceExtension.Properties.FirstOrDefault(p => p.ID == @"ParameterEditorFactory");
                if (pf == null || !(pf.Value is IDeviceParameterEditorFactory)) throw new ArgumentException(@"Axis does not support parameter editing.");

                var factory = pf.Value as IDeviceParameterEditorFactory;

                var editor = factory.CreateEditor(_myTool.Xml);
                // Each parameter is shown on its own line as Id=default, display name, with n.a.
                // for a null or empty default; for example, Id Kp with default 10 and name Gain
                // gives Kp=10, Gain.
                MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), @"Available parameters:", editor.GetParametersInfo().Format(Environment.NewLine, dp => $@"{dp.Id}={(string.IsNullOrEmpty(dp.DefaultValue) ? @"n.a." : dp.DefaultValue)}, {dp.DisplayName}"));
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this), @"Error", ex.Message);
            }
        }
        #endregion
    }
}
