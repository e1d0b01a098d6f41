/*
 * Holds UI component creators and, while registered with the app, installs a new component from
 * each into every main window that opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    public class UIFactory : FactoryBase
    {
        private readonly List<UIComponetInstallationInfo> _uiFactories;

        public UIFactory()
        {
            _uiFactories = new List<UIComponetInstallationInfo>();
        }

        protected override void OnRegister()
        {
            // The hash-code string names this hook, so OnUnregister must pass the same value to
            // remove it.
            MPSingletons.App.InstallComponent("App.MainWindowOpen", GetHashCode().ToString(),
                new MainWindowOpenDelegate(InstallUIForMainWindow));
        }

        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent("App.MainWindowOpen", GetHashCode().ToString());
        }

        private void InstallUIForMainWindow(IMainWindow mw, bool opened)
        {
            if( opened )
            {
                foreach( var item in _uiFactories )
                {
                    // Each creator runs on every window open, so each window gets its own
                    // component instance.
                    mw.InstallComponent(item.DestinationPath, item.Key, item.Creator.Invoke());
                }
            }
        }
        public void AddUICreator(string path, object key, Func<object> creator)
        {
            // Duplicates are appended unchecked, and creators added after a window opened only
            // reach later windows.
            _uiFactories.Add(new UIComponetInstallationInfo(path, key, creator));
        }

        public bool IsCreatorAdded(string path, object key)
        {
            // Key is compared with object ==, so an equal but separate key object does not match.
            return _uiFactories.Any((item) => { return item.DestinationPath == path && item.Key == key; });
        }
    }
}
