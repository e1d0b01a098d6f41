using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.Themes;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The digital twin of AnalogueIOControl: the banks of digital lines with their states, read
    /// periodically by the tool's DigitalIOContext (IN for inputs, READ_OP for outputs).
    /// </summary>
    public partial class DigitalIOControl : UserControl, IToolControl
    {
        const string MenuToolKey = "MainWindow.Menu.Tools.DigitalIO";
        const string ToolbarKey = "MainWindow.ToolBar.DigitalIO";
        const string MenuItemResourceKey = "miDigitalIO";
        const string ToolbarButtonResourceKey = "btnDigitalIO";

        static ResourceDictionary MyResources => DigitalIOResourceDictionary.Instance;

        //
        // IToolControl implementation
        //
        public ITool Tool => _tool;
        public IInputElement DefaultFocusedElement => null;
        public string HelpKeyword => "MotionPerfect/" + Known.MotionPerfectTools_HelpKeywords.DigitalIOViewer;

        private MyTool _tool;

        private static void InstalledUIComponent(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            Factory.AddUICreator("MainWindow.Menu.Tools", MenuToolKey, () => MyResources[MenuItemResourceKey], fConfiguration, settings);
            Factory.AddUICreator("MainWindow.ToolBar", ToolbarKey, () => MyResources[ToolbarButtonResourceKey], fConfiguration, settings);
        }

        public DigitalIOControl()
        {
            // As in AnalogueIOControl: the XAML binds to Tool.Context, so the tool comes first.
            _tool = new MyTool(this);
            InitializeComponent();
        }

        private void ShowDescriptionButton_Click(object sender, RoutedEventArgs e)
        {
            _tool.Context.IsDescriptionVisibilityEnabled = !_tool.Context.IsDescriptionVisibilityEnabled;
        }

        /// <summary>
        /// The banks' configuration; its OK stores the banks shown and merged in the context.
        /// </summary>
        private void ConfigButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new DigitalIOConfigWindow(_tool.Context) { Title = StringTable.TitleDigitalIOConfiguration };
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, window, true, WindowLocation.RelativeToTarget);
        }

        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
        {
            fwidth = 300,
            fheight = 200
        };

        public static DigitalIOToolFactory Factory { get; } = new DigitalIOToolFactory(_defaultPosition);

        private void Cmd_ImportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !Tool.IsReadOnly;
            e.Handled = true;
        }

        private void Cmd_ImportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            using (_tool.Context.Controller.CreateRemoteProjectDataModifiedEventLock())
            {
                WizardDialog wizard = ImportNamesWizard.CreateWizard(_tool.Context.GetBanksArray());
                MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, wizard, true, WindowLocation.RelativeToTarget);
            }
        }

        private void Cmd_ExportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Cmd_ExportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            WizardDialog wizard = ExportNamesWizard.CreateWizard(_tool.Context.GetBanksArray(), _tool.Controller);
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, wizard, true, WindowLocation.RelativeToTarget);
        }

        //
        // MyTool
        //
        private class MyTool : ToolWithPeriodicUpdate<DigitalIOControl>
        {
            public MyTool(DigitalIOControl control) : base(control, DigitalIOControl.Factory as ToolFactory)
            {
                Title = StringTable.TitleDigitalIOStatus;
                Context = new DigitalIOContext(Controller, AsyncHelper);
                var fac = DigitalIOControl.Factory;
                IsReadOnly = fac.IsSettingsChecked(fac.CreateToolName(),
                                                   fac.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.ControllerTools));
            }

            public DigitalIOContext Context { get; private set; }

            protected override void Dispose()
            {
                base.Dispose();
                var context = Context;
                if (context != null)
                {
                    Context = null;
                    context.Dispose();
                }
            }

            const string _keyIsDescriptionVisibilityEnabled = "IsDescriptionVisibilityEnabled";
            const string _keyHiddenBanks = "HiddenBanks";
            const string _keyMergedBanks = "MergedBanks";
            const string _keyBank = "Bank";

            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool changed = base.ToXml(xeContent, userSettings);

                if (!userSettings)
                {
                    // As the analogue tool: only what differs from the defaults is written.
                    if (Context.IsDescriptionVisibilityEnabled)
                    {
                        xeContent.SetAttributeValue(_keyIsDescriptionVisibilityEnabled, true);
                        changed = true;
                    }
                    if (Context.HiddenBanks.Count > 0 || Context.MergedBanks.Count > 0)
                    {
                        xeContent.Add(new XElement(_keyHiddenBanks, Context.HiddenBanks.Select(index => new XElement(_keyBank, index))),
                                      new XElement(_keyMergedBanks, Context.MergedBanks.Select(index => new XElement(_keyBank, index))));
                        changed = true;
                    }
                }

                return changed;
            }

            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (!userSettings)
                {
                    Context.IsDescriptionVisibilityEnabled = xeToolContent.GetAttributeValueOrDefault(_keyIsDescriptionVisibilityEnabled, false);

                    // The stored banks are taken before the lines are read: the context applies
                    // them when it builds its banks.
                    Context.HiddenBanks.UnionWith(xeToolContent.Elements(_keyHiddenBanks).Elements(_keyBank).Select(xeBank => xeBank.GetValueOrDefault(-1)));
                    Context.MergedBanks.UnionWith(xeToolContent.Elements(_keyMergedBanks).Elements(_keyBank).Select(xeBank => xeBank.GetValueOrDefault(-1)));
                    InitLines();
                }
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                Context.AsyncUpdate(fullUpdate);
            }

            /// <summary>
            /// Reads the controller's I/O lines, whose change makes the context rebuild its banks;
            /// a failure is logged as a warning.
            /// </summary>
            private void InitLines()
            {
                try
                {
                    CancelableOperation.ExecuteInThread(oc => Controller.UpdateIOLines(oc), new SimpleCommunicationsContext(), 1000);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, StringTable.StrDigitalIOLinesUpdateFailed + ex.Message, ex);
                }
            }
        }

        public class DigitalIOToolFactory : ToolFactory<DigitalIOControl>
        {
            public DigitalIOToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, KnownFunctionalities.ControllerTools)
            {
                RegisterFunctionality(CreateToolName(),
                                      StringTable.mh_DigitalIOStatus,
                                      StringTable.mh_DigitalIOStatus,
                                      IconSet.DigitalIO_16,
                                      FunctionalityPath.Tools);
            }

            protected override void OnApplyConfiguration(string key)
            {
                var configuration = GetFunctionalitySettings(key);
                if (configuration != null)
                {
                    InstalledUIComponent(configuration.Item1, configuration.Item2);
                }
            }

            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var toolNameDescription = base.CreateDescription(functionalityKey);

                toolNameDescription.AddUIComponent(MenuToolKey, null, MyResources[MenuItemResourceKey] as MenuItem, "MainWindow.Menu.Tools");
                toolNameDescription.AddUIComponent(ToolbarKey, StringTable.StrDigitalIOTool, MyResources[ToolbarButtonResourceKey] as Button, "MainWindow.ToolBar");

                return toolNameDescription;
            }
        }
    }
}
