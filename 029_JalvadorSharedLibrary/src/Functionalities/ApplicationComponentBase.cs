/*
 * Lets a derived component collect UI-element creators and functionalities and connect them to the
 * application. OnRegister installs MainWindowOpenHandler and the component itself under the name
 * from CreateComponentName. Each time a main window opens, every stored creator runs and its
 * result is installed at its destination path. Functionalities are stored as
 * FunctionalityDescriptor objects whose apply and default-configuration callbacks point back to
 * this class, so applying a configuration raises OnFunctionalityConfigurationChanged.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    /// <summary>
    ///     Base class for application components.
    /// </summary>
    /// <remarks>
    ///     This class provides base functionality for application components. It is used to add UI elements to the main
    ///     window and to manage the lifecycle of the component.
    /// </remarks>
    public abstract class ApplicationComponentBase : FactoryBase, IFunctionalityProvider
    {
        #region Fields

        /// <summary>
        /// Kept in insertion order. Every window open replays the whole list, so each creator is
        /// invoked again for each window.
        /// </summary>
        private readonly List<UIComponetInstallationInfo> _UICreators = new List<UIComponetInstallationInfo>();
        private readonly IList<IFunctionality> _functionalities = new List<IFunctionality>();

        #endregion

        #region Methods

        /// <summary>
        /// Nothing happens when opened is false. Each creator is guarded separately, so one that
        /// throws is logged as a warning and the rest still install.
        /// </summary>
        private void MainWindowOpenHandler(IMainWindow mw, bool opened)
        {
            if (opened)
                foreach (UIComponetInstallationInfo cc in _UICreators)
                    try
                    {
                        mw.InstallComponent(cc.DestinationPath, cc.Key, cc.Creator.Invoke());
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                    }
        }

        protected void AddUICreator(string path, object key, Func<object> creator) =>
            _UICreators.Add(new UIComponetInstallationInfo(path, key, creator));

        /// <summary>
        /// Removes only the first entry that matches both path and key; when nothing matches, the
        /// list is left unchanged.
        /// </summary>
        protected void RemoveUICreator(string path, object key)
        {
            UIComponetInstallationInfo uici = _UICreators.FirstOrDefault(item => item.DestinationPath == path && item.Key == key);

            if (uici != null)
                _ = _UICreators.Remove(uici);
        }

        #endregion

        public IEnumerable<IFunctionality> Functionalities => _functionalities;

        public event FunctionalityConfigurationChange OnFunctionalityConfigurationChanged;

        public IEnumerable<string> SupportedGlobalFunctionalities { get; }

        /// <summary>
        /// Re-raises the change with this component as sender and packs the original sender into
        /// new event args. The handler is copied to a local first, so an unsubscribe between the
        /// null check and the call cannot cause a null dereference.
        /// </summary>
        public void FunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
            FunctionalityConfigurationChange handler = OnFunctionalityConfigurationChanged;
            if (handler != null)
                handler(this, new FunctionalityConfigurationEventArgs(sender, e.FunctionalityConfiguration, e.FunctionalityAccessibility));
        }

        /// <summary>
        /// No configuration page creator is passed, so GetConfigurator on this descriptor returns
        /// null. An empty key makes the descriptor constructor throw.
        /// </summary>
        protected void RegisterFunctionality(string key, string name, string description, object icon, FunctionalityPath path)
        {
            _functionalities.Add(new FunctionalityDescriptor(key, name, description, icon, path, ApplyConfiguration, null,
                                                             GetDefaultConfiguration));
        }

        private IFunctionalityAccessibilityCheck ApplyConfiguration(IFunctionalityConfiguration fConfiguration)
        {
            FunctionalityConfigurationChange handler = OnFunctionalityConfigurationChanged;
            if (handler != null)
            {
                handler(this, new FunctionalityConfigurationEventArgs(fConfiguration, null));
            }

            return null;
        }

        /// <summary>
        /// Virtual so that derived components can supply other defaults; this default is enabled
        /// and copies key, name and description from the functionality.
        /// </summary>
        protected virtual FunctionalityConfiguration GetDefaultConfiguration(IFunctionality functionality)
        {
            return new FunctionalityConfiguration
            {
                Key = functionality.Key,
                Name = functionality.Name,
                Description = functionality.Description,
                Functionality = functionality,
                Enable = true
            };
        }

        public Tuple<IFunctionalityConfiguration, FunctionalityItemBase> GetFunctionalitySettings(string key)
        {
            Tuple<IFunctionalityConfiguration, FunctionalityItemBase> result = null;

            return result;
        }

        #region IComponent

        /// <summary>
        /// Called in both OnRegister and OnUnregister, so it must return the same name every time
        /// for the uninstall to match the install.
        /// </summary>
        protected abstract string CreateComponentName();

        protected override void OnRegister()
        {
            IApplication app = MPSingletons.App;

            app.InstallComponent("App.MainWindowOpen", CreateComponentName(), new MainWindowOpenDelegate(MainWindowOpenHandler));
            app.InstallComponent("App.MotionPerfect.GeneralFunctionality", CreateComponentName(), this);
        }

        protected override void OnUnregister()
        {
            IApplication app = MPSingletons.App;
            app.UninstallComponent("App.MainWindowOpen", CreateComponentName());
        }

        #endregion

        #region Static

        /// <summary>
        /// Returns the first item with that Name, or null. The typed foreach casts each item, so an
        /// item that is not a FrameworkElement throws InvalidCastException.
        /// </summary>
        protected static FrameworkElement FindChildByName(ItemsControl items, string name)
        {
            FrameworkElement returnValue = null;
            foreach (FrameworkElement item in items.Items)
                if (item.Name == name)
                {
                    returnValue = item;
                    break;
                }

            return returnValue;
        }

        /// <summary>
        /// Only Visible counts. Children that are Collapsed, Hidden and Visible make the container
        /// Visible, while all-Hidden children or no children collapse it.
        /// </summary>
        protected static void RefreshVisibility(ItemsControl items)
        {
            Visibility visibility = Visibility.Collapsed;
            foreach (UIElement item in items.Items)
                if (item.Visibility == Visibility.Visible)
                    visibility = Visibility.Visible;

            items.Visibility = visibility;
        }

        #endregion
    }
}
