/*
 * Hosts the robot tool as a dockable control and wires it into the application's functionality
 * system. The nested MyToolFactory registers the tool, builds its menu and toolbar entries from
 * RoboToolResourceDictionary, and creates the control only after checking controller support and
 * synchronizing data from the controller. Each control owns a MyTool, which tracks read-only state
 * from the MachineToolProject functionality setting and subscribes to configuration changes only
 * while awake. Command and click handlers move data between RoboDataService and the controller,
 * with errors routed through the main window's try/catch wrapper.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.PlugIns.RoboTool.Properties;
using System.Windows.Input;
using System.ComponentModel;

namespace Jalvador.PlugIns.RoboTool
{
    public partial class RoboToolMainControl : UserControl, IToolControl, IHelp
    {
        /// <summary>
        /// These component keys and parent paths are used both by InstallUIComponents and by
        /// CreateDescription, so a key and its resource name must change together in both places.
        /// </summary>
        private const string MenuToolsRoboToolKey = "MainWindow.Menu.Tools.RoboTool";
        private const string ToolbarRoboToolKey = "MainWindow.ToolBar.RoboTool";
        private const string ToolbarRobotDefKey = "MainWindow.ToolBar.RoboDef";
        private const string MenuItemResourceKey = "miRoboTool";
        private const string ToolbarButtonResourceKey = "btnRoboTool";
        private const string ToolbarButtoRobotDefResourceKey = "btnRoboDefinitions";

        /// <summary>
        /// Default floating window is 720 by 600 with manual sizing; it is shared by the single
        /// static factory below.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 720, fheight = 600 };
        private static MyToolFactory _factory = new MyToolFactory(_defaultPosition);

        /// <summary>
        /// Handled by Cmd_UpdateDataFromControllerExecute, which reads its parameter as the
        /// RoboData.Options to pull from the controller.
        /// </summary>
        public static RoutedUICommand Cmd_UpdateDataFromController = new RoutedUICommand();

        private MyTool _tool;
        public static ToolFactory Factory { get { return _factory; } }
        public ITool Tool { get { return _tool; } }
        public IInputElement DefaultFocusedElement { get { return null; } }
        public string HelpKeyword { get { return "MotionPerfect/Robot_Tool"; } }

        #region constructor

        /// <summary>
        /// Called from OnApplyConfiguration, it adds one menu item and two toolbar buttons, each
        /// produced lazily from the resource dictionary when the UI creator runs.
        /// </summary>
        internal static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck setting)
        {
            _factory.AddUICreator("MainWindow.Menu.Tools", MenuToolsRoboToolKey, () => RoboToolResourceDictionary.Instance[MenuItemResourceKey], fConfiguration, setting);
            _factory.AddUICreator("MainWindow.ToolBar", ToolbarRoboToolKey, () => RoboToolResourceDictionary.Instance[ToolbarButtonResourceKey], fConfiguration, setting);
            _factory.AddUICreator("MainWindow.ToolBar", ToolbarRobotDefKey, () => RoboToolResourceDictionary.Instance[ToolbarButtoRobotDefResourceKey], fConfiguration, setting);
        }

        public RoboToolMainControl()
        {
            // The tool is created before InitializeComponent, so Tool is already non-null while
            // the XAML content is being built.
            _tool = new MyTool(this);
            this.InitializeComponent();
        }

        private class MyTool : Tool<RoboToolMainControl>
        {
            /// <summary>
            /// Initial read-only state comes from the factory's stored setting for the
            /// MachineToolProject functionality; later changes arrive through
            /// FunctionalityConfigurationChangeHandler.
            /// </summary>
            public MyTool(RoboToolMainControl control) : base(control, _factory) 
            {
                this.Title = Localizable.StrRoboTool;

                var f = RoboToolMainControl.Factory;
                this.IsReadOnly = f.IsSettingsChecked(f.CreateToolName(),
                                                      f.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.MachineToolProject));
            }

            /// <summary>
            /// Unsubscribing here and subscribing in OnWakeUp must stay paired; otherwise the
            /// handler would be attached more than once, or would keep running while the tool is
            /// hibernated.
            /// </summary>
            protected override void OnHibernate()
            {
                base.OnHibernate();
                ((IFunctionalityProvider)this.Factory).OnFunctionalityConfigurationChanged -= FunctionalityConfigurationChangeHandler;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                ((IFunctionalityProvider)this.Factory).OnFunctionalityConfigurationChanged += FunctionalityConfigurationChangeHandler;
            }

            /// <summary>
            /// The tab panel's contents are disposed before base.Dispose so that they are released
            /// while the control is still intact.
            /// </summary>
            protected override void Dispose()
            {
                this._control.__roboToolTabPanel.DisposeAll();                
                base.Dispose();
            }

            /// <summary>
            /// The sender is expected to be the ToolFactory raising the event, because its key
            /// generator builds the MachineToolProject settings key.
            /// </summary>
            private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
            {
                ToolFactory factory = sender as ToolFactory;
                this.IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.MachineToolProject));
            }

            /// <summary>
            /// Pure pass-through to the base class; this tool persists no extra XML state of its
            /// own.
            /// </summary>
            protected override void FromXML(XElement xeToolContent, Boolean userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
            }

            protected override Boolean ToXml(XElement xeContent, Boolean userSettings)
            {
                return base.ToXml(xeContent, userSettings);
            }
        }

        private class MyToolFactory : ToolFactory<RoboToolMainControl>
        {
            public MyToolFactory(ToolPositionSettings defaultPosSettings) : base(defaultPosSettings, KnownFunctionalities.MachineToolProject) 
            {
                this.CanOpenOnLayoutRestore = false; // the plug-in should not be opened automatically when a layout is restored

                // this registration inserts this tool into the functionality list
                this.RegisterFunctionality(
                    this.CreateToolName(),
                    Localizable.FriendlyName,
                    Localizable.DescriptionID,
                    Themes.IconSet.RoboTool_16,
                    FunctionalityPath.Tools
                    );
            }

            /// <summary>
            /// Returns null in three cases: the controller firmware lacks robot support (an error
            /// box is shown), any exception occurs (it is reported), or the base result is not a
            /// RoboToolMainControl. Otherwise the controller data is synchronized first, so the new
            /// control starts from current controller values.
            /// </summary>
            public override IToolControl CreateInstance(String toolName)
            {
                try
                {
                    if (!RoboToolPlugIn.IsRoboticFunctionalitySupportedByController())
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, MPSingletons.MainWindow.Window, 
                                               Localizable.StrFailedToOpenRobotTool, Localizable.StrControllerFirmwareDoesNotSupportRobot___, true);
                        return null;
                    }

                    RoboDataService.GetSingleton().SynchronizeFromController();
                    return base.CreateInstance(toolName) as RoboToolMainControl;

                }
                catch (System.Exception ex) { MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Localizable.StrFailedToOpenRobotTool, ex); }
                return null;
            }                        

            /// <summary>
            /// When GetFunctionalitySettings returns null for the key, no menu or toolbar entries
            /// are installed.
            /// </summary>
            protected override void OnApplyConfiguration(String key)
            {
                // parse and decode the key
                var settings = GetFunctionalitySettings(key);
                if (settings != null)
                    InstallUIComponents(settings.Item1, settings.Item2);
            }

            /// <summary>
            /// The menu item's text is reused as the label for both toolbar buttons, so the menu
            /// component must be added first.
            /// </summary>
            protected override FunctionalityItem CreateDescription(String functionalityKey)
            {
                FunctionalityItem functionalityDescription = base.CreateDescription(functionalityKey);

                FunctionalityUIComponentItem uiComp = functionalityDescription.AddUIComponent(MenuToolsRoboToolKey, null, RoboToolResourceDictionary.Instance[MenuItemResourceKey] as MenuItem, "MainWindow.Menu.Tools");
                functionalityDescription.AddUIComponent(ToolbarRoboToolKey, uiComp.Text, RoboToolResourceDictionary.Instance[ToolbarButtonResourceKey] as Button, "MainWindow.ToolBar");
                functionalityDescription.AddUIComponent(ToolbarRobotDefKey, uiComp.Text, RoboToolResourceDictionary.Instance[ToolbarButtoRobotDefResourceKey] as Button, "MainWindow.ToolBar");

                return functionalityDescription;
            }
        }
        #endregion

        #region Error Tooltip handling
        /// <summary>
        /// One ErrorTooltip is created lazily and then reused. Each call shows it below the target
        /// without a drop shadow and closes it after the given milliseconds.
        /// </summary>
        protected void ShowErrorTooltipFor(UIElement placementTarget, Object errorTooltipContent, int millisecondsAutoClose)
        {
            if (this._errorTooltip == null)
                this._errorTooltip = new ErrorTooltip(Jalvador.SharedLibrary.Themes.IconSet.Tick_OK, new Thickness(4, 0, 4, 0));
            this._errorTooltip.Show(placementTarget, errorTooltipContent, false, false/*no dropshadow*/, millisecondsAutoClose, PlacementMode.Bottom);
        }

        /// <summary>
        /// Does nothing until ShowErrorTooltipFor has created the tooltip.
        /// </summary>
        protected void HideErrorTooltip()
        {
            if (this._errorTooltip != null)
                this._errorTooltip.Hide();
        }
        #endregion

        #region UI Command Handling

        /// <summary>
        /// Remains null until the first ShowErrorTooltipFor call.
        /// </summary>
        private ErrorTooltip _errorTooltip;

        #region Save Data

        /// <summary>
        /// Writes every option group of the service's current controller data; failures are handled
        /// by RunTryCatchBlock rather than propagating.
        /// </summary>
        private void SaveData_Click(Object sender, RoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(()=>
            {
                RoboDataProvider.WriteProgramData(RoboDataService.GetSingleton().ControllerData, RoboData.Options.All);
            });
        }

        #endregion

        #region UpdateDataFromController

        /// <summary>
        /// Returns true only when the dialog reports Custom1; every other outcome counts as not
        /// confirmed.
        /// </summary>
        internal static bool AskConfirmDelete(UIElement owner)
        {
            return MPMessageBox.Show(MPMessageBox.Outlook.DeleteQestion, Window.GetWindow(owner), Jalvador.SharedLibrary.Properties.Localizable.StrDeleteSelected, Localizable.StrDeleteSelectedItems_,
                                     new string[] { Jalvador.SharedLibrary.Properties.Localizable.StrDelete, Jalvador.SharedLibrary.Properties.Localizable.StrCancel },
                                     Pelrorix.Windows.Controls.TaskDialogResult.Custom2, true) == Pelrorix.Windows.Controls.TaskDialogResult.Custom1;
        }

        private void Cmd_UpdateDataFromControllerExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a boxed RoboData.Options; it is unboxed before
            // RunTryCatchBlock, so a missing or wrongly typed parameter is not caught there.
            var member = (RoboData.Options)e.Parameter;
            // None requests nothing, so no synchronization call is made.
            if (member != RoboData.Options.None)
            {
                MPSingletons.MainWindow.RunTryCatchBlock(()=>
                {
                    RoboDataService.GetSingleton().SynchronizeFromController(member, true);
                });
            }
        }
        #endregion

        #endregion UI Cmd Manager

    }
}
