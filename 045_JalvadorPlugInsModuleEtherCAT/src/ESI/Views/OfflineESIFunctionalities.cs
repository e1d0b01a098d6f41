/*
 * Registers an offline ESI functionality once, when the single shared instance is created, and
 * then reacts to changes in its configuration. When that functionality is switched on, a UI
 * creator is added under the program menu that returns a menu item taken from the EtherCAT
 * resource dictionary. When it is switched off, that creator is removed again. The private
 * constructor and the static Instance field keep the registration and the event subscription to a
 * single object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    public class OfflineESIFunctionalities : ApplicationComponentBase
    {
        public static OfflineESIFunctionalities Instance = new OfflineESIFunctionalities();

        private const string MenuItemESIResourceKey = "miOfflineESI";

        private const string ESIProjectMenuItemKey = "MainWindow.Menu.Program.ESI";

        private const string ESI_Functionality_Key = "File.ESI.Offline";

        private static ResourceDictionary MyResources { get { return EtherCATResourceDictionary.Instance; } }
        
        private OfflineESIFunctionalities()
            : base()
        {
            // The nested Clone calls place the ESI leaf beneath EtherCAT devices, intelligent
            // drives and tools, with Tools outermost.
            FunctionalityPath pathToRegisterFunctionality = FunctionalityPath.Tools.Clone(FunctionalityPath.IntelligentDrives.Clone(FunctionalityPath.EtherCATDevices.Clone(new FunctionalityPath("ESI", null))));

            this.RegisterFunctionality(ESI_Functionality_Key, Properties.Localizable.StrEtherCATSlaveInformationFile, null, null, pathToRegisterFunctionality);

            this.OnFunctionalityConfigurationChanged += new FunctionalityConfigurationChange(OfflineESIFunctionalities_OnFunctionalityConfigurationChanged);

        }

        void OfflineESIFunctionalities_OnFunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
            var updatedFunc = e.FunctionalityConfiguration;

            // Configuration changes for any other functionality key pass through without effect.
            if (updatedFunc.Key == ESI_Functionality_Key)
            {
                if (updatedFunc.Enabled)
                {
                    this.AddUICreator("MainWindow.Menu.Program", ESIProjectMenuItemKey, () =>
                    {
                        // Asking WPF to requery its commands makes command-bound items, such as
                        // the newly created menu item, re-evaluate whether they can run.
                        System.Windows.Input.CommandManager.InvalidateRequerySuggested();

                        // If the resource is missing or is not a MenuItem, the creator returns
                        // null.
                        return MyResources[MenuItemESIResourceKey] as System.Windows.Controls.MenuItem;
                    });
                }
                else
                {
                    this.RemoveUICreator("MainWindow.Menu.Program", ESIProjectMenuItemKey);
                }
            }

        }
        protected override string CreateComponentName()
        {
            return "OfflineESIFunctionalities";
        }
    }
}
