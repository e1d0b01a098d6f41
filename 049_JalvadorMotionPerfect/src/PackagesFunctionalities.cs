/*
 * Registers the package commands under a Packages and Templates then Packages path and keeps one
 * Packages submenu in the Project menu while at least one of four tracked functionalities is
 * enabled. Each configuration change for a tracked key updates a static map of nullable flags;
 * only when the "any enabled" result flips does the handler add or remove the submenu's UI
 * creator. The creator builds the submenu from the packages resource dictionary, collapsing each
 * child whose flag is false. Project.DeletePackage is registered but not in the map, so its
 * changes never touch the menu.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.Functionalities;
using System.Windows;
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using Jalvador.MotionPerfect.Themes;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.Themes;
using IconSet = Jalvador.MotionPerfect.Themes.IconSet;

namespace Jalvador.MotionPerfect
{
    public class PackagesFunctionalities : ApplicationComponentBase
    {
        #region Statics
        /// <summary>
        /// Null means no configuration has arrived yet; null and true both leave a child visible,
        /// false collapses it, and the whole submenu needs at least one true.
        /// </summary>
        private static readonly IDictionary<string, bool?> _menuConfiguration = new Dictionary<string, bool?>()
        {
            { "Project.AddPackage", default(bool?) },
            { "Project.UpdatePackages", default(bool?) },
            { "MP.ManagePackages", default(bool?) },
            { "Project.ImportPackage", default(bool?) }
        };
        #endregion
       
        #region Private static fields

        private static ResourceDictionary MyResources
        {
            get
            {
                return PackagesResourceDictionary.Instance;
            }
        }
        private const string MenuItemPackagesResourceKey = "miPackages";
        private const string PackagesProjectMenuItemKey = "MainWindow.Menu.Project.Packages";

        #endregion

        private PackagesFunctionalities()
        {            
            FunctionalityPath packages = new FunctionalityPath(StringTable.StrPackagesAndTemplates, null, new FunctionalityPath(
                                                                    StringTable.StrPackages, SharedLibrary.Themes.IconSet.ProgramGroupPackage16, null));
            this.RegisterFunctionality("Project.AddPackage", StringTable.StrAddPackageToProject, null, SharedLibrary.Themes.IconSet.ProgramGroupPackageAdd16, packages);
            this.RegisterFunctionality("Project.DeletePackage", StringTable.StrDeletePackageFromProject, null, SharedLibrary.Themes.IconSet.Delete16, packages);
            this.RegisterFunctionality("MP.ManagePackages", StringTable.StrManagePackages,null,null, packages);
            this.RegisterFunctionality("Project.UpdatePackages", StringTable.StrUpdatePackageInProject, null, IconSet.Update, packages);
            this.RegisterFunctionality("Project.ImportPackage", StringTable.StrImportPackageInProject, null, null, packages);
            this.OnFunctionalityConfigurationChanged += new FunctionalityConfigurationChange(PackagesFunctionalities_OnFunctionalityConfigurationChanged);
        }

        void PackagesFunctionalities_OnFunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
            IFunctionalityConfiguration configuration = e.FunctionalityConfiguration;
            // Taken before the map is updated so a transition can be detected. Example: all null,
            // then AddPackage becomes true gives prev false and current true, so the creator is
            // added; UpdatePackages turning true next gives true to true, so nothing is called.
            bool prevMenu = _menuConfiguration.Values.Any(item => item is true);                 
            if (_menuConfiguration.ContainsKey(configuration.Key))
            {
                _menuConfiguration[configuration.Key] = configuration.Enabled;
                bool currentMenu = _menuConfiguration.Values.Any(item => item is true);
                if (prevMenu != currentMenu)
                {
                    if (currentMenu)
                    {
                        // The lambda defers PrepareMenu until the UI requests the element, so
                        // child visibility reflects the map at that time, not at registration.
                        this.AddUICreator("MainWindow.Menu.Project", PackagesProjectMenuItemKey, ()
                                                        => PrepareMenu());
                    }
                    else
                    {
                        this.RemoveUICreator("MainWindow.Menu.Project", PackagesProjectMenuItemKey);
                    }
                }
            }
        }
        
        /// <summary>
        /// Walks every tracked key, finds its child by name in the submenu and sets its visibility
        /// from the flag, then passes the submenu to RefreshVisibility.
        /// </summary>
        private static MenuItem PrepareMenu()
        {
            MenuItem packageMenu = MyResources[MenuItemPackagesResourceKey] as MenuItem;
            foreach (var item in _menuConfiguration)
            {
                FrameworkElement menuElement = null;
                switch (item.Key)
                {
                    case "Project.AddPackage":
                        menuElement = FindChildByName(packageMenu, "__miAddPackageToProject");
                        break;
                    case "Project.UpdatePackages":
                        menuElement = FindChildByName(packageMenu, "__miUpdatePackagesInProject");
                        break;
                    case "MP.ManagePackages":
                        menuElement = FindChildByName(packageMenu, "__miPackageManager");
                        break;
                    case "Project.ImportPackage":
                        menuElement = FindChildByName(packageMenu, "__miImportPackagesInProject");
                        break;
                    default:
                        break;
                }
                if (menuElement != null)
                {
                    // A null flag counts as visible; only an explicit false collapses the child.
                    menuElement.Visibility = ((item.Value is false) ? Visibility.Collapsed : Visibility.Visible);
                }
            }
            RefreshVisibility(packageMenu);
            return packageMenu;
        }

        protected override string CreateComponentName()
        {
            return "PackagesFunctionalities";
        }

        /// <summary>
        /// Declared after _menuConfiguration, and static initialisers run in text order, so the map
        /// already exists when this constructor subscribes the handler.
        /// </summary>
        public static PackagesFunctionalities Instance = new PackagesFunctionalities();
    }
}
