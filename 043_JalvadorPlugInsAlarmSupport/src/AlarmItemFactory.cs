/*
 * Registers the alarms item type with the host application. The constructor gives the base factory
 * one shared descriptor. Registration installs a hibernation manager and a main-window-open
 * handler, and unregistration removes both in reverse order before the base cleanup runs.
 */
namespace Jalvador.PlugIns.AlarmSupport
{
    using SharedLibrary;

    internal class AlarmItemFactory : ItemFactoryBase
    {
        /// <summary>
        /// Static so that AlarmsItem.GetItemCRC can use the same descriptor to turn an item name
        /// into a file name without a factory instance.
        /// </summary>
        public static AlarmsItemDescriptor ItemDescriptor = new AlarmsItemDescriptor();
        public AlarmItemFactory()
          : base(new ItemDescriptor[] { ItemDescriptor })
        {
        }

        protected override void OnRegister()
        {
            base.OnRegister();
            IApplication app = MPSingletons.App;

            app.InstallComponent("App.ProjectItemHibernation", "AlarmsItem", BaseLib.Singleton<AlarmsItemEditor.HibernationManager>.Instance);
            app.InstallComponent("App.MainWindowOpen", "alarms", new MainWindowOpenDelegate(OnMainWindowOpened));
        }
        protected override void OnUnregister()
        {
            IApplication app = MPSingletons.App;

            app.UninstallComponent("App.MainWindowOpen", "alarms");
            app.UninstallComponent("App.ProjectItemHibernation", "AlarmsItem");
            base.OnUnregister();
        }
        private void OnMainWindowOpened(IMainWindow mw, bool open)
        {
        }
    }
}
