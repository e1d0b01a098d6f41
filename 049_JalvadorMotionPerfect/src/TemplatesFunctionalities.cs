/*
 * Registers the template commands under a Packages and Templates then Templates path and shows a
 * Templates submenu in the Project menu while either tracked functionality is enabled. A static
 * map of nullable flags records each Create or Manage change; when the "any enabled" result flips,
 * the Templates UI creator is added or removed. The creator builds the submenu from the templates
 * resource dictionary and collapses each child whose flag is false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public class TemplatesFunctionalities : ApplicationComponentBase
    {
        private const string TemplatesMenuItemKey = "MainWindow.Menu.Project.Templates";
        private const string MenuItemtemplatesResourceKey = "miTemplates";

        TemplatesFunctionalities()
        {
            FunctionalityPath templates = new FunctionalityPath(StringTable.StrPackagesAndTemplates, null, new FunctionalityPath(StringTable.StrTemplates, null, null));
            this.RegisterFunctionality("MP.CreateTemplate", StringTable.StrCreate, null, null, templates);
            this.RegisterFunctionality("MP.ManageTemplates", StringTable.StrManageTemplates, null, null, templates);
            this.OnFunctionalityConfigurationChanged += new FunctionalityConfigurationChange(TemplatesFunctionalities_OnFunctionalityConfigurationChanged);
        }

        void TemplatesFunctionalities_OnFunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
            IFunctionalityConfiguration configuration = e.FunctionalityConfiguration;
            // The before and after check runs for every change, but an untracked key leaves the
            // map unchanged, so prevMenu equals currentMenu and nothing happens.
            bool prevMenu = _templatestMenuConfiguration.Values.Any(item => item is true);
            if (_templatestMenuConfiguration.ContainsKey(configuration.Key))
            {
                _templatestMenuConfiguration[configuration.Key] = configuration.Enabled;
            }
            bool currentMenu = _templatestMenuConfiguration.Values.Any(item => item is true);
            if (prevMenu != currentMenu)
            {
                // Example: both flags null, CreateTemplate turns true, so the creator is added;
                // turning it false again while ManageTemplates is still null removes it.
                if (currentMenu)
                {
                    this.AddUICreator("MainWindow.Menu.Project", TemplatesMenuItemKey, ()
                                                    => PrepareMenu());
                }
                else
                {
                    this.RemoveUICreator("MainWindow.Menu.Project", TemplatesMenuItemKey);
                }
            }
        }

        #region Statics

        /// <summary>
        /// Captured once when the type initialises, so every later lookup uses that one dictionary
        /// instead of reading the per-thread Instance each time.
        /// </summary>
        private static ResourceDictionary _staticResources = TemplatesFunctionalitiesResourceDictionary.Instance;
        
        public static TemplatesFunctionalities Instance = new TemplatesFunctionalities();

        #endregion

        #region Private static fields

        /// <summary>
        /// Null means not yet configured; only false hides a child, and the submenu needs at least
        /// one true.
        /// </summary>
        private static readonly IDictionary<string, bool?> _templatestMenuConfiguration = new Dictionary<string, bool?>()
        {
            { "MP.CreateTemplate", default(bool?) },
            { "MP.ManageTemplates", default(bool?) },
        };


        /// <summary>
        /// The Templates submenu element is taken from the captured dictionary, and each tracked
        /// child found by name has its visibility set from its flag before RefreshVisibility is
        /// called.
        /// </summary>
        private static MenuItem PrepareMenu()
        {
            MenuItem templateMenu = _staticResources[MenuItemtemplatesResourceKey] as MenuItem;
            foreach (var item in _templatestMenuConfiguration)
            {
                FrameworkElement menuElement = null;
                switch (item.Key)
                {
                    case "MP.CreateTemplate":
                        menuElement = FindChildByName(templateMenu, "__miCreateTemplate");
                        break;
                    case "MP.ManageTemplates":
                        menuElement = FindChildByName(templateMenu, "__miManageTemplates");
                        break;                    
                    default:
                        break;
                }
                if (menuElement != null)
                {
                    menuElement.Visibility = ((item.Value is false) ? Visibility.Collapsed : Visibility.Visible);
                }
            }
            RefreshVisibility(templateMenu);
            return templateMenu;
        }
        #endregion

        protected override string CreateComponentName()
        {
            return "TemplatesFunctionalities";
        }
    } 
}
