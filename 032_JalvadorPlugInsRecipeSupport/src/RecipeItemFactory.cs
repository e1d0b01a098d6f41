/*
 * Registers recipe items with the application. The factory gives the shared recipe descriptor to
 * its base, and on registration installs the recipe editor's hibernation manager and a
 * main-window-open handler as named components. Unregistration removes both in reverse order
 * before the base unregisters, so the keys used in both methods must match.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RecipeSupport
{
    internal class RecipeItemFactory : ItemFactoryBase
    {
        public RecipeItemFactory() : base(_recipeItemDescriptor) { }
        
        protected override void OnRegister()
        {
            base.OnRegister();
            IApplication app = MPSingletons.App;
            app.InstallComponent("App.ProjectItemHibernation",
                    "RecipeItem", Singleton<RecipeItemEditor.HibernationManager>.Instance);
            app.InstallComponent("App.MainWindowOpen", RecipeItem._itemType, new MainWindowOpenDelegate(OnMainWindowOpened));
        }

        protected override void OnUnregister()
        {
            IApplication app = MPSingletons.App;
            app.UninstallComponent("App.MainWindowOpen", RecipeItem._itemType);
            app.UninstallComponent("App.ProjectItemHibernation", "RecipeItem");
            base.OnUnregister();
        }
        
        private void OnMainWindowOpened(IMainWindow mw, bool open)
        {
        }

        public static RecipeItemDescriptor _recipeItemDescriptor = new RecipeItemDescriptor();
    }
}
