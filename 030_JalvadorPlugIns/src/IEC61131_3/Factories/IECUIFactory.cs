/*
 * Adds IEC help entries to the main window once the task descriptor reports that a functionality
 * configuration was enabled. The constructor subscribes to that event. Each enable event registers
 * creators for two help menu items and one toolbar button, and skips any key already registered,
 * so repeated events never add duplicates. A disabling event changes nothing here.
 */
using Jalvador.SharedLibrary;
using System;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Factories
{
    /// <summary>
    /// A factory for UI building.
    /// </summary>
    public class IECUIFactory : UIFactory
    {
        private const string MenuIECHelpKey = "MainWindow.Help.Help.IECHelp";
        private const string MenuPLCOpenHelpKey = "MainWindow.Help.Help.PLCOpenHelp";
        private const string ToolbarButtonIECHelpKey = "MainWindow.ToolBar.IECHelp";

        public IECUIFactory()
        {
            var taskDescriptor = ServiceManager.GetService<TaskDescriptor>();
            taskDescriptor.OnFunctionalityConfigurationChanged += FunctionalityConfigurationChange;
        }

        private void FunctionalityConfigurationChange(object sender, FunctionalityConfigurationEventArgs e)
        {
            if (e.FunctionalityConfiguration.Enabled)
            {
                AddIfNotAdded("MainWindow.Help.Help", MenuIECHelpKey, IECResourceDictionary.GetIECHelpMenuItem);
                AddIfNotAdded("MainWindow.Help.Help", MenuPLCOpenHelpKey, IECResourceDictionary.GetPLCOpenHelpMenuItem);
                AddIfNotAdded("MainWindow.ToolBar", ToolbarButtonIECHelpKey, IECResourceDictionary.GetIECHelpToolBarButton);
            }
        }

        /// <summary>
        /// Checks the path and key before registering, and passes the creator on as a delegate
        /// without invoking it here.
        /// </summary>
        private void AddIfNotAdded(string path, object key, Func<object> creator)
        {
            if (!IsCreatorAdded(path, key))
            {
                AddUICreator(path, key, creator);
            }
        }
    }
}
