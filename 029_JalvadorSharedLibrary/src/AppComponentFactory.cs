namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Installs one component of a plug-in into the application while registered: the component
    /// stands at the destination path under its key ("App.ProjectItemHibernation" and an item
    /// kind, "App.ProjectItemProtection" and the protector itself ...).
    /// </summary>
    public class AppComponentFactory : FactoryBase
    {
        private readonly string _destinationPath;
        private readonly object _key;
        private readonly object _component;

        public AppComponentFactory(string destinationPath, object key, object component)
        {
            _destinationPath = destinationPath;
            _key = key;
            _component = component;
        }

        public object Component
        {
            get { return _component; }
        }

        protected override void OnRegister()
        {
            MPSingletons.App.InstallComponent(_destinationPath, _key, _component);
        }

        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent(_destinationPath, _key);
        }
    }
}
