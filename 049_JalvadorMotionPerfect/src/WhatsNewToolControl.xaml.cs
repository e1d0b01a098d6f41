/*
 * Dockable tool that shows release announcements. The constructor first shows a wait message and
 * reads announcements through WhatsNewContentManager. It then swaps in either a not-found message
 * or the "content" WhatsNewControl bound to a ViewModel; any exception is logged and the wait
 * message stays. The static Factory registers the tool under the Help functionality path and, when
 * a configuration is applied, installs a Help menu item taken from WhatsNewResourceDictionary.
 */
using System;
using Jalvador.SharedLibrary;
using System.Windows;
using Jalvador.SharedLibrary.WhatsNew;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.MotionPerfect.WhatsNew;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for WhatsNewToolControl.xaml
    /// </summary>
    public partial class WhatsNewToolControl : IToolControl, IHelp
    {
        private const string WhatsNewMenuItemKey = "MainWindow.Help.Help.WhatsNew";
        private const string MenuItemResourceKey = "miShowWhatsNew";

        private MyTool _tool;

        /// <summary>
        /// Declared before Factory because static initializers run in text order, so this is
        /// already set when the factory is built.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.TabbedDocument);

        /// <summary>
        /// ConnectionState.Disconnected lets the panel open whether or not a controller is connected.
        /// </summary>
        public static WhatsNewToolFactory Factory { get; } = new WhatsNewToolFactory(_defaultPosition, ConnectionState.Disconnected);

        public string HelpKeyword => "MotionPerfect";

        private static ResourceDictionary StaticResources => WhatsNewResourceDictionary.Instance;

        public ITool Tool => _tool;

        public System.Windows.IInputElement DefaultFocusedElement => null;

        public bool IsLocked => true;

        public WhatsNewToolControl()
        {
            // Initialize MyTool
            DataContext = _tool = new MyTool(this);

            InitializeComponent();
            
            // Stays visible until loading finishes, and stays in place if reading or building the
            // view throws.
            Content = FindResource("WaitMessage");

            try
            {
                WhatsNewContentManager manager = new WhatsNewContentManager();
                AnnouncementList announcement = manager.ReadContent();

                // A null list would throw here and end in the catch, leaving the wait message
                // shown.
                if (announcement.Count == 0)
                {
                    Content = FindResource("ContentNotFound");
                }
                else
                {
                    // The as-cast gives null if the resource is not a WhatsNewControl; the next
                    // line would then throw into the catch.
                    WhatsNewControl whatsNew = FindResource("content") as WhatsNewControl;

                    ViewModel viewModel = new ViewModel(announcement, false);

                    whatsNew.DataContext = viewModel;
                    whatsNew.ProductTitle = string.Format("MotionPerfect {0}", "5.6.1");

                    Content = whatsNew;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Called only from OnApplyConfiguration; adds a creator under the "MainWindow.Help.Help"
        /// parent that fetches the menu item resource each time it runs.
        /// </summary>
        private static void InstallUIComponents(
            IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            Factory.AddUICreator("MainWindow.Help.Help", WhatsNewMenuItemKey,
                () => StaticResources[MenuItemResourceKey], fConfiguration, settings);
        }

        private class MyTool : Tool<WhatsNewToolControl>
        {
            public MyTool(WhatsNewToolControl control)
                : base(control, WhatsNewToolControl.Factory)
            {
                Title = Jalvador.MotionPerfect.LocalResources.StringTable.StrWhatsNew;
            }

            protected override void Dispose()
            {
                base.Dispose();
            }
        }

        public class WhatsNewToolFactory : ToolFactory<WhatsNewToolControl>
        {
            public WhatsNewToolFactory(ToolPositionSettings defaultPosition, ConnectionState requiredState)
                : base(defaultPosition, requiredState)
            {
                CanClose = true;

                RegisterFunctionality(
                    CreateToolName(),
                    Jalvador.MotionPerfect.LocalResources.StringTable.StrWhatsNew,
                    Jalvador.MotionPerfect.LocalResources.StringTable.StrWhatsNew, null, SharedLibrary.Functionalities.FunctionalityPath.Help);
            }

            protected override void OnApplyConfiguration(string key)
            {
                var settings = GetFunctionalitySettings(key);
                // With no settings for the key, nothing is installed, so that configuration gets
                // no menu item.
                if (settings != null)
                {
                    InstallUIComponents(settings.Item1, settings.Item2);
                }
            }

            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                FunctionalityItem item = new FunctionalityItem();
                // The menu item comes from the per-thread resource dictionary; a resource that is
                // not a MenuItem is passed on as null.
                item.AddUIComponent(
                    WhatsNewMenuItemKey, Jalvador.MotionPerfect.LocalResources.StringTable.StrWhatsNew,
                    StaticResources[MenuItemResourceKey] as MenuItem, "MainWindow.Help.Help");
                return item;
            }
        }

    }
}
