using Jalvador.BaseLib;
using Jalvador.PlugIns.BinaryFileSupport.Views.BinaryItemEditor;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.BinaryFileSupport
{
    /// <summary>
    /// Item factory implementation to create BinaryItems.
    /// </summary>
    class BinaryItemFactory : ItemFactoryBase
    {
        #region Construction

        /// <summary>
        /// Creates the factory with the binary item descriptor.
        /// </summary>
        public BinaryItemFactory()
            : base(new ItemDescriptor[] { _binaryItemDescriptor })
        {
        }

        #endregion

        #region Factory management override methods

        /// <summary>
        /// Called when the item factory is registered.
        /// </summary>
        protected override void OnRegister()
        {
            // Call base
            base.OnRegister();

            // Install and initialize components
            IApplication app = MPSingletons.App;
            ((IComponentHost)app).InstallComponent("App.ProjectItemHibernation",
                "BinaryItem", Singleton<HibernationManager>.Instance);
            ((IComponentHost)app).InstallComponent("App.MainWindowOpen",
                "binary", new MainWindowOpenDelegate(OnMainWindowOpened));
        }

        /// <summary>
        /// Called when the item factory is unregistered.
        /// </summary>
        protected override void OnUnregister()
        {
            // Uninstall components
            IApplication app = MPSingletons.App;
            ((IComponentHost)app).UninstallComponent("App.MainWindowOpen", "binary");
            ((IComponentHost)app).UninstallComponent("App.ProjectItemHibernation",
                "BinaryItem");

            // Call base
            base.OnUnregister();
        }

        #endregion

        #region Project item methods

        /// <summary>
        /// Called when the application's main window has been opened.
        /// </summary>
        /// <param name="mw">Open window.</param>
        /// <param name="open">True if the window was opened, false if closed.</param>
        private void OnMainWindowOpened(IMainWindow mw, bool open)
        {
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Binary item descriptor instance.
        /// </summary>
        public static BinaryItemDescriptor _binaryItemDescriptor = new BinaryItemDescriptor();

        #endregion
    }
}
