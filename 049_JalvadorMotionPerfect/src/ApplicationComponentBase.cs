/*
 * Lets a derived component queue UI-creation callbacks and publish functionality descriptors.
 * OnRegister installs a window-open delegate and the component itself into the application host
 * under the name CreateComponentName supplies. Each time the main window opens, every queued
 * creator runs and its result is installed at its destination path. Configuration changes are
 * re-raised through OnFunctionalityConfigurationChanged with this provider as sender.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public abstract class ApplicationComponentBase : FactoryBase, IFunctionalityProvider
    {
        /// <summary>
        /// Called when the main window opens or closes. When it opens the registered UI components are installed into it.
        /// </summary>
        /// <param name="opened">Weather or not the window is closing or opening.</param>
        /// <param name="mw">The MainWindow object.</param>
        private void MainWindowOpenHandler(IMainWindow mw, bool opened)
        {
            if (opened)
            {
                // Creators run again on every open, so a reopened window gets new instances. A
                // creator added after the window opened waits for the next open.
                foreach (UIComponetInstallationInfo info in _UICreators)
                {
                    try
                    {
                        ((IComponentHost)mw).InstallComponent(info.DestinationPath, info.Key, info.Creator());
                    }
                    catch (Exception ex)
                    {
                        // A failing creator or install is logged and skipped so the remaining
                        // components are still installed.
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
            }
        }

        protected void AddUICreator(string path, object key, Func<object> creator)
        {
            // Duplicates are not checked, so the same path and key added twice installs two
            // components.
            _UICreators.Add(new UIComponetInstallationInfo(path, key, creator));
        }

        protected void RemoveUICreator(string path, object key)
        {
            // Key is typed object, so == compares references: an equal but distinct or separately
            // boxed key will not match. Only the first match is removed.
            var info = _UICreators.FirstOrDefault(item => item.DestinationPath == path && item.Key == key);
            if (info != null)
            {
                _UICreators.Remove(info);
            }
        }

        private readonly List<UIComponetInstallationInfo> _UICreators = new List<UIComponetInstallationInfo>();

        #region IFunctionalityProvider
        private readonly IList<IFunctionality> _functionalities = new List<IFunctionality>();
        public event FunctionalityConfigurationChange OnFunctionalityConfigurationChanged;

        public IEnumerable<IFunctionality> Functionalities
        {
            get { return _functionalities; }
        }

        public IEnumerable<string> SupportedGlobalFunctionalities { get; }

        protected void RegisterFunctionality(string key, string name, string description, object icon, FunctionalityPath path)
        {
            // ApplyConfiguratoin is handed to the descriptor, so when the descriptor invokes it
            // the configuration is re-raised from this provider.
            _functionalities.Add(new Jalvador.SharedLibrary.Functionalities.FunctionalityDescriptor(key, name, description, icon, path, ApplyConfiguratoin, null));
        }

        private void ApplyConfiguratoin(IFunctionalityConfiguratoin fConfiguration)
        {
            OnFunctionalityConfigurationChanged?.Invoke(this, new FunctionalityConfigurationEventArgs(fConfiguration, null));
        }

        public Tuple<IFunctionalityConfiguratoin, Jalvador.SharedLibrary.Functionalities.FunctionalityItemBase> GetFunctionalitySettings(string key)
        {
            return null;
        }

        public void FunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
            // Re-raises with this provider as the event sender while keeping the original sender
            // inside the new arguments.
            OnFunctionalityConfigurationChanged?.Invoke(this, new FunctionalityConfigurationEventArgs(sender, e.FunctionalityConfiguratoin, e.FunctionalityAccessibility));
        }
        #endregion IFunctionalityProvider


        protected override void OnRegister()
        {
            var host = (IComponentHost)MPSingletons.App;
            // Both installs use the name from CreateComponentName, and OnUnregister looks the
            // entry up by that name, so it must return the same value on every call.
            host.InstallComponent("App.MainWindowOpen", CreateComponentName(), new MainWindowOpenDelegate(MainWindowOpenHandler));
            host.InstallComponent("App.MotionPerfect.GeneralFunctionality", CreateComponentName(), this);
        }
        protected override void OnUnregister()
        {
            var host = (IComponentHost)MPSingletons.App;
            host.UninstallComponent("App.MainWindowOpen", CreateComponentName());
        }
        protected abstract string CreateComponentName();

        protected FrameworkElement FindChildByName(ItemsControl items, string name)
        {
            FrameworkElement result = null;
            // Every item must be a FrameworkElement or the foreach cast throws; the first child
            // whose Name matches wins, otherwise null.
            foreach (FrameworkElement child in items.Items)
            {
                if (child.Name == name)
                {
                    result = child;
                    break;
                }
            }
            return result;
        }

        protected void RefreshVisibility(ItemsControl items)
        {
            // The container collapses unless at least one child is Visible; Hidden children count
            // as not visible, and an empty list collapses it.
            var visibility = Visibility.Collapsed;
            foreach (UIElement child in items.Items)
            {
                if (child.Visibility == Visibility.Visible)
                    visibility = Visibility.Visible;
            }
            items.Visibility = visibility;
        }
    }
}
