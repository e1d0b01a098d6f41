/*
 * Registers the oscilloscope with the host's tool system through a static factory created with a
 * manually sized 800×600 default window. The factory registers the functionality under Tools with
 * its localized name and icon. When the host applies a configuration, it adds a Tools menu item
 * and a toolbar button taken from the plug-in's resource dictionary. CreateDescription reports the
 * same two UI elements, giving the button the menu item's text.
 */
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.PlugIns.OscilloscopeTool.Themes;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public partial class OscilloscopeControl
    {
        private const string MenuToolsOscilloscopeKey = "MainWindow.Menu.Tools.Oscilloscope";
        private const string ToolbarOscilloscopeKey = "MainWindow.ToolBar.Oscilloscope";
        private const string MenuItemResourceKey = "miOscilloscope";
        private const string ToolbarButtonResourceKey = "btnOscilloscope";

        /// <summary>
        /// Must stay above _factory: static initializers run in textual order, and _factory reads
        /// this field.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 800d, fheight = 600d };
        private static OscilloscopeToolFactory _factory = new OscilloscopeToolFactory(_defaultPosition);

        private static ResourceDictionary MyResources { get { return OscilloscopeResourceDictionary.Instance; } }

        public static ToolFactory Factory { get { return _factory; } }

        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // The lambdas fetch the resources only when the host creates the UI element.
            _factory.AddUICreator("MainWindow.Menu.Tools", MenuToolsOscilloscopeKey, () => MyResources[MenuItemResourceKey], fConfiguration, settings);
            _factory.AddUICreator("MainWindow.ToolBar", ToolbarOscilloscopeKey, () => MyResources[ToolbarButtonResourceKey], fConfiguration, settings);
        }

        public class OscilloscopeToolFactory : ToolFactory<OscilloscopeControl>
        {
            public OscilloscopeToolFactory(ToolPositionSettings defaultPosition) : base(defaultPosition, KnownFunctionalities.OscilloscopeTool)
            {
                RegisterFunctionality(CreateToolName(), Properties.Localizable.StrOscilloscope, Properties.Localizable.StrOscilloscope, IconSet.Oscilloscope_16, FunctionalityPath.Tools);
            }

            protected override void OnApplyConfiguration(string key)
            {
                // With no settings for the key, no menu item or button is installed. Item1 is the
                // configuration and Item2 the accessibility check.
                var settings = GetFunctionalitySettings(key);
                if (settings != null)
                    InstallUIComponents(settings.Item1, settings.Item2);
            }

            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var details = new FunctionalityItem();

                // The toolbar entry reuses the menu item's Text as its caption.
                var menuItem = details.AddUIComponent(MenuToolsOscilloscopeKey, null, MyResources[MenuItemResourceKey] as System.Windows.Controls.MenuItem, "MainWindow.Menu.Tools", null, true);
                details.AddUIComponent(ToolbarOscilloscopeKey, menuItem.Text, MyResources[ToolbarButtonResourceKey] as System.Windows.Controls.Button, "MainWindow.ToolBar", null, true);

                return details;
            }
        }
    }
}
