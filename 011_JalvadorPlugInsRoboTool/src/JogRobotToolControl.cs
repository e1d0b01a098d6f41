/*
 * Hosts the robot jog panel as a dockable tool window and registers how it appears in the main
 * menu and toolbar. A static factory is built once with a manual-size default position and
 * registers the functionality. Before it creates a control, it checks that the controller supports
 * robotics and pulls tools, frames, collision objects and robot definitions from the controller.
 * Each control owns a nested tool object that holds a jog-model init reference from construction
 * until it hibernates or is disposed. While awake, that tool object follows functionality
 * configuration changes to update its read-only state, and it reads or writes the jog
 * configuration only in the non-user part of the tool's saved XML.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.PlugIns.RoboTool;

/// <summary>
/// JogRobotToolControl.xaml 的互动逻辑
/// </summary>
public partial class JogRobotToolControl : UserControl, IToolControl, IHelp
{
    public static ToolFactory Factory => _factory;

    public ITool Tool => _tool;

    public IInputElement DefaultFocusedElement => null;

    public string HelpKeyword => "MotionPerfect/Robot_Jog_Tool";

    private const string MenuToolsJogRobotToolKey = "MainWindow.Menu.Tools.JogRobotTool";

    private const string ToolbarJogRobotToolKey = "MainWindow.ToolBar.JogRobotTool";

    private const string MenuItemRespourceKey = "miJogRobotTool";

    private const string ToolbarButtonResourceKey = "btnJogRoboTool";

    private MyTool _tool;

    /// <summary>
    /// Default placement handed to the factory: manual sizing, 600 wide and 600 high.
    /// </summary>
    private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
    {
        fwidth = 600.0,
        fheight = 600.0
    };

    /// <summary>
    /// Must stay below _defaultPosition, because static field initializers run in text order and
    /// moving this line above it would pass null to the factory.
    /// </summary>
    private static ToolFactory<JogRobotToolControl> _factory = new MyToolFactory(_defaultPosition);

    /// <summary>
    /// Adds creators for the menu item and the toolbar button under their parent containers. The
    /// lambdas defer the resource lookup until the factory runs them. OnApplyConfiguration calls
    /// this when a configuration is applied.
    /// </summary>
    internal static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
    {
        _factory.AddUICreator("MainWindow.Menu.Tools", "MainWindow.Menu.Tools.JogRobotTool", () => RoboToolResourceDictionary.Instance[MenuItemRespourceKey], fConfiguration, settings);
        _factory.AddUICreator("MainWindow.ToolBar", "MainWindow.ToolBar.JogRobotTool", () => RoboToolResourceDictionary.Instance[ToolbarButtonResourceKey], fConfiguration, settings);
    }

    public JogRobotToolControl()
    {
        // The tool object is built before the XAML loads, so Tool already returns it while
        // InitializeComponent runs.
        _tool = new MyTool(this);
        InitializeComponent();
        // The jog control supplies its own button row, which can only be placed once
        // InitializeComponent has created both named elements.
        __BottomArea.Content = __JogControl.CreateButtonAreaContent();
    }

    private class MyTool : Tool<JogRobotToolControl>
    {
        /// <summary>
        /// Held from construction and released on the first hibernate or on Dispose, whichever
        /// comes first; both paths clear it afterwards.
        /// </summary>
        private IDisposable _jogModelInitReference;

        private XElement _settingsToStore;

        public RoboDataService Container => RoboDataService.GetSingleton();

        public MyTool(JogRobotToolControl control)
            : base(control, _factory)
        {
            base.Title = Properties.Localizable.TitleJogRobot;
            _jogModelInitReference = new JogRobotControl.JogModel.InitHelper.Reference();
            // The initial read-only state comes from the factory's stored settings for the
            // JogRobot key; FunctionalityConfigurationChangeHandler updates it while the tool is
            // awake.
            base.IsReadOnly = _factory.IsSettingsChecked(_factory.CreateToolName(), _factory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.JogRobot));
        }

        protected override void OnWakeUp()
        {
            base.OnWakeUp();
            ((IFunctionalityProvider)base.Factory).OnFunctionalityConfigurationChanged += FunctionalityConfigurationChangeHandler;
        }

        protected override void OnHibernate()
        {
            base.OnHibernate();
            // The null check makes a repeated hibernate skip the release; the first one also
            // snapshots the model's JogConfig into _settingsToStore. The unsubscribe below runs
            // every time and pairs with the subscription in OnWakeUp.
            if (_jogModelInitReference != null)
            {
                _jogModelInitReference.Dispose();
                _jogModelInitReference = null;
                _settingsToStore = Container.JogConfig;
            }
            ((IFunctionalityProvider)base.Factory).OnFunctionalityConfigurationChanged -= FunctionalityConfigurationChangeHandler;
        }

        protected override void Dispose()
        {
            // The field is cleared before the reference is disposed, so a repeated call finds null
            // and does not dispose it twice.
            IDisposable jogModelInitReference = _jogModelInitReference;
            _jogModelInitReference = null;
            if (jogModelInitReference != null)
            {
                jogModelInitReference.Dispose();
            }
            base.Dispose();
        }

        private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
        {
            // The settings key is rebuilt from the factory that raised the event, and IsReadOnly
            // takes the accessibility result for it directly.
            ToolFactory toolFactory = sender as ToolFactory;
            base.IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(toolFactory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.JogRobot));
        }

        protected override void FromXML(XElement xeToolContent, bool userSettings)
        {
            base.FromXML(xeToolContent, userSettings);
            // Jog configuration lives only in non-user content; the "JogConfig" child is applied
            // to the model of the singleton data service, so it reaches every user of that
            // service.
            if (!userSettings)
            {
                XElement xeEntity = xeToolContent.Element("JogConfig");
                Container.JogModel.SetConfigFromXML(xeEntity);
            }
        }

        protected override bool ToXml(XElement xeContent, bool userSettings)
        {
            bool hasContent = base.ToXml(xeContent, userSettings);
            // hasContent becomes true only when the model returns an element; otherwise the base
            // result stands and nothing is added.
            if (!userSettings)
            {
                _settingsToStore = Container.JogModel.SaveConfigToXML();
                if (_settingsToStore != null)
                {
                    hasContent = true;
                    xeContent.Add(_settingsToStore);
                }
            }
            return hasContent;
        }
    }

    private class MyToolFactory : ToolFactory<JogRobotToolControl>
    {
        public MyToolFactory(ToolPositionSettings defaultPosSettings)
            : base(defaultPosSettings, KnownFunctionalities.JogRobot)
        {
            // Registers the tool name with its title, description, icon and the Tools path.
            RegisterFunctionality(CreateToolName(), Properties.Localizable.TitleJogRobot, Properties.Localizable.StrJogRobotTool, Themes.IconSet.JogRobotTool16, FunctionalityPath.Tools);
        }

        /// <summary>
        /// 工具实例化
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>工具实例</returns>
        public override IToolControl CreateInstance(string toolName)
        {
            try
            {
                // The firmware check comes first: an unsupported controller gets a message box and
                // null, and no synchronization takes place.
                if (!RoboToolPlugIn.IsRoboticFunctionalitySupportedByController())
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Bar, MPSingletons.MainWindow.Window, Properties.Localizable.StrFailedToOpenRobotJogTool, Properties.Localizable.StrControllerFirmwareDoesNotSupportRobot___);
                    return null;
                }
                // Five option groups are synchronized before base creates the control, so the jog
                // view starts with current controller data. Any exception here or in creation is
                // reported, and the method returns null.
                RoboDataService.GetSingleton().SynchronizeFromController(RoboData.Options.Tools | RoboData.Options.ObjectFrames | RoboData.Options.RobotFrames | RoboData.Options.CollisionObjects | RoboData.Options.RobotDefs, false);
                return base.CreateInstance(toolName) as JogRobotToolControl;
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Properties.Localizable.StrFailedToOpenRobotJogTool, ex);
                return null;
            }
        }

        protected override void OnApplyConfiguration(string key)
        {
            // When the key has no settings, nothing is installed.
            Tuple<IFunctionalityConfiguration, FunctionalityItemBase> functionalitySettings = GetFunctionalitySettings(key);
            if (functionalitySettings != null)
            {
                InstallUIComponents(functionalitySettings.Item1, functionalitySettings.Item2);
            }
        }

        protected override FunctionalityItem CreateDescription(string functionalityKey)
        {
            FunctionalityItem functionalityItem = base.CreateDescription(functionalityKey);
            FunctionalityUIComponentItem menuComponent = functionalityItem.AddUIComponent(MenuToolsJogRobotToolKey, null, RoboToolResourceDictionary.Instance[MenuItemRespourceKey] as MenuItem, "MainWindow.Menu.Tools");
            // The toolbar entry reuses the text of the menu component added just above.
            functionalityItem.AddUIComponent(ToolbarJogRobotToolKey, menuComponent.Text, RoboToolResourceDictionary.Instance[ToolbarButtonResourceKey] as Button, "MainWindow.ToolBar");
            return functionalityItem;
        }
    }
}
