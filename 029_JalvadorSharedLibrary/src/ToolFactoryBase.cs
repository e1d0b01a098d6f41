using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for tool factory implementations.
    /// </summary>
    public abstract class ToolFactoryBase : FactoryBase, IToolFactory, IFactoryBase, IFunctionalityProvider
    {
        /// <summary>
        /// Template position handed out through GetDefaultPositionCopy; only shallow copies leave
        /// this class, so callers do not share this instance.
        /// </summary>
        private ToolPositionSettings _defaultPosition;
        private ConnectionState _requiredState;

        /// <summary>
        /// All tool names must begin with this prefix.
        /// </summary>
        protected const string _toolNamePrefix = "tool_";

        /// <summary>
        /// Bit flags: GetDefaultFunctionalityConfiguration creates one default setting for each
        /// flag set here other than None.
        /// </summary>
        private KnownFunctionalities _supportedFunctionalities = KnownFunctionalities.None;

        protected abstract void CheckToolName(string toolName);

        public abstract string CreateToolName();

        public abstract bool IsSupported(string toolName);

        public abstract IToolControl CreateInstance(string toolName);

        /// <summary>
        /// Creators run each time the main window opens; AddUICreator and RemoveUICreator keep this
        /// list in insertion order.
        /// </summary>
        private List<UIComponetInstallationInfo> _UICreators = new List<UIComponetInstallationInfo>();

        /// <summary>
        /// Blocking the opening of the tool if the property is false.
        /// It is used to set when importing settings for tools that do not exist in the current version of the software.
        /// </summary>
        public bool CanOpen { get; set; } = true;

        /// <summary>
        /// CanClose is not set here and so starts false; CanOpen starts true through its
        /// initializer.
        /// </summary>
        public ToolFactoryBase(ToolPositionSettings defaultPosition
                                , ConnectionState requiredState
                                , KnownFunctionalities supportedFunctionalities = KnownFunctionalities.None)
        {
            CanOpenOnLayoutRestore = true;
            _defaultPosition = defaultPosition;
            _requiredState = requiredState;
            _supportedFunctionalities = supportedFunctionalities;
        }

        public static bool IsToolControlName(string name)
        {
            // Ordinal, case-sensitive prefix test; a null name throws NullReferenceException.
            return name.StartsWith(_toolNamePrefix);
        }

        public static string MakeToolControlName(string name)
        {
            // Idempotent: "tool_x" stays "tool_x" and "x" becomes "tool_x", so a name never gets
            // the prefix twice.
            if (IsToolControlName(name))
                return name;
            else
                return _toolNamePrefix + name;
        }

        public bool IsDriveTool
        {
            get;
            set;
        }

        /// <summary>
        /// generally, it is needed when restoring tools from the LayoutManager - some tools, such as terminal,
        /// should be restored only if the were actually created before.
        /// </summary>
        /// <returns>true, if restoring tool from LayoutManager is required and possible.</returns>
        public bool CanOpenOnLayoutRestore { get; set; }

        /// <summary>
        /// generally, it is needed when closing tools from the LayoutManager - some tools, such as terminal, buttons and other,
        /// should can be closed manualy by user.
        /// </summary>
        /// <returns>true, if the tool can be closed by the user.</returns>
        public bool CanClose { get; set; }

        /// <summary>
        /// Gets connection state required to create the tool identified by toolName.
        /// </summary>
        public virtual ConnectionState GetRequiredState(string toolName)
        {
            // Throws for a name this factory does not own, even though every owned name gets the
            // same state.
            CheckToolName(toolName);
            return _requiredState;
        }

        /// <summary>
        /// Gets default position of the tool identified by toolName.
        /// </summary>
        public virtual ToolPositionSettings GetDefaultPositionCopy(string toolName)
        {
            CheckToolName(toolName);
            // A shallow copy, so the caller can move its copy without changing the default for
            // later tools.
            return _defaultPosition.ShallowCopy();
        }

        /// <summary>
        /// Gets a value specifying whether dock tool installed or not.
        /// </summary>
        public bool IsInstalled { get; private set; }

        /// <summary>
        /// Installs the dock tool grabbing it under the opened main window.
        /// </summary>
        public void Install()
        {
            // Reinstalling first removes the old main-window hook, so the handler is not
            // registered twice under the same key.
            if (IsInstalled)
                Uninstall();
            OnInstall();
            IsInstalled = true;
        }

        public virtual void OnInstall()
        {
            // The component key is this instance's hash code, and OnUninstall must use the same
            // key to remove it.
            MPSingletons.App.InstallComponent("App.MainWindowOpen", GetHashCode().ToString(), new MainWindowOpenDelegate(InstallUIForMainWindow));
        }

        /// <summary>
        /// Uninstalls the dock tool.
        /// </summary>
        public void Uninstall()
        {
            OnUninstall();
            IsInstalled = false;
        }

        public virtual void OnUninstall()
        {
            MPSingletons.App.UninstallComponent("App.MainWindowOpen", GetHashCode().ToString());
        }

        /// <summary>
        /// On register factory. It's need to be overrided in derived classes to install the factory in the environment.
        /// </summary>
        protected override void OnRegister()
        {
            // Registered under the tool name, so CreateToolName must return the same value at
            // register and unregister time.
            MPSingletons.App.InstallComponent("App.ToolFactory", CreateToolName(), this);
        }

        /// <summary>
        /// On unregister factory. It's need to be overrided in derived classes to install the factory from the environment.
        /// </summary>
        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent("App.ToolFactory", CreateToolName());
        }

        /// <summary>
        /// The keys of all functions of the factory represented in external settings in the form of a single tool.
        /// </summary>
        public IEnumerable<string> SupportedGlobalFunctionalities { get; protected set; }

        private readonly IList<IFunctionality> _functionalities = new List<IFunctionality>();

        private readonly IDictionary<IFunctionalityConfiguration, FunctionalityItemBase> _functionalityConfigurationSettings = new Dictionary<IFunctionalityConfiguration, FunctionalityItemBase>();

        protected void RegisterFunctionality(string fKey, string fName, string fDescription, object icon, FunctionalityPath path)
        {
            // The descriptor keeps delegates to this factory's ApplyConfiguration,
            // CreateConfigurationEditor and GetDefaultConfiguration callbacks.
            _functionalities.Add(new FunctionalityDescriptor(fKey, fName, fDescription, icon, path, ApplyConfiguration, CreateConfigurationEditor, GetDefaultConfiguration));
        }

        public event FunctionalityConfigurationChange OnFunctionalityConfigurationChanged;
        public virtual void FunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
            if (OnFunctionalityConfigurationChanged != null)
            {
                // Raised again with this factory as the sender; the original sender is passed
                // inside the args.
                var args = new FunctionalityConfigurationEventArgs(sender, e.FunctionalityConfiguration, e.FunctionalityAccessibility);
                OnFunctionalityConfigurationChanged(this, args);
            }
        }

        /// <summary>
        /// Getting the current stored settings.
        /// Check the effectiveness and immediately recalculate the storage if necessary.
        /// </summary>
        public virtual Tuple<IFunctionalityConfiguration, FunctionalityItemBase> GetFunctionalitySettings(string key)
        {
            // Linear search by key; the default pair has a null Key when nothing is stored, which
            // gives the null result below.
            var item = _functionalityConfigurationSettings.FirstOrDefault(pair => pair.Key.Key == key);

            if (item.Key == null)
                return null;

            // A null value means custom XML was stored; it is parsed once and cached here so later
            // calls skip FromXml.
            if (item.Value == null && item.Key.Configuration != null)
            {
                // Creating a new description object.
                var newDescription = new FunctionalityItem();

                // Recalculating the description object based on saved settings.
                newDescription.FromXml(item.Key.Configuration);

                // Re-installing the new description object.
                _functionalityConfigurationSettings[item.Key] = newDescription;
            }

            // Processing the end value.
            FunctionalityItemBase storedFunctionality = _functionalityConfigurationSettings[item.Key];
            
            // Item2 can still be null when the stored configuration has no XML and no description
            // was built.
            return new Tuple<IFunctionalityConfiguration, FunctionalityItemBase>(item.Key, storedFunctionality);
        }

        public IEnumerable<IFunctionality> Functionalities => _functionalities;

        private IFunctionalityAccessibilityCheck ApplyConfiguration(IFunctionalityConfiguration fConfiguration)
        {
            // A disabled configuration blocks opening the tool both by the user and on layout
            // restore.
            CanOpenOnLayoutRestore = fConfiguration.Enabled;
            CanOpen = fConfiguration.Enabled;
            // Defaults are built right away; custom XML is stored as null and parsed later by
            // GetFunctionalitySettings.
            _functionalityConfigurationSettings[fConfiguration] = fConfiguration.UseDefault || fConfiguration.Configuration == null ?
                                                                  CreateDescription(fConfiguration.Key) :
                                                                  null;

            // If the instrument shutdown has occurred earlier, turn it back on.
            if (!IsInstalled)
                Install();

            // Reaction.
            OnApplyConfiguration(fConfiguration.Key);

            // Actual item.
            var item = GetFunctionalitySettings(fConfiguration.Key);

            // The event is raised after OnApplyConfiguration so handlers see the state after any
            // derived reaction.
            OnFunctionalityConfigurationChanged?.Invoke(this, new FunctionalityConfigurationEventArgs(item.Item1, item.Item2));

            return item.Item2;
        }

        protected virtual void OnApplyConfiguration(string key)
        {
        }

        /// <summary>
        /// Throws NullReferenceException when no settings are stored for fKey, because
        /// GetFunctionalitySettings then returns null.
        /// </summary>
        public bool IsUIElementAccessible(string fKey, string uiElementKry) => GetFunctionalitySettings(fKey).Item2.IsUIElementAccessible(uiElementKry);
        public bool IsSettingsChecked(string fKey, string settingKey) => GetFunctionalitySettings(fKey).Item2.IsFunctionalityAccessible(settingKey);

        public virtual string GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities functionality)
        {
            // The enum value is cast to a number, so a flag of value 4 on tool "tool_x" gives the
            // key "tool_x_4".
            return $"{CreateToolName()}_{(int)functionality}";
        }

        /// <summary>
        /// Generating default settings according to KnownFunctionalities enumeration.
        /// </summary>
        /// <param name="functionalityKey">Functionality key.</param>
        /// <returns>Default settings for tool.</returns>
        protected virtual FunctionalityItem CreateDescription(string functionalityKey) => GetDefaultFunctionalityConfiguration(functionalityKey);

        private FunctionalityItem GetDefaultFunctionalityConfiguration(string key)
        {
            var description = new FunctionalityItem();

            // Composite enum values that overlap the supported flags also match this test and add
            // their own setting.
            foreach (KnownFunctionalities item in Enum.GetValues(typeof(KnownFunctionalities)))
            {
                // if setting is supported
                if (item != KnownFunctionalities.None && (_supportedFunctionalities & item) != 0)
                {
                    var setting = new FunctionalitySettingItem(GenerateSettingsKeyByKnownFunctionalities(item),
                                                                item.ToLocalize(),
                                                                string.Empty);
                    setting.IsAccessible = GetDefaultAccessibility(item);
                    description.AddSetting(setting);
                }
            }

            return description;
        }

        protected virtual bool GetDefaultAccessibility(KnownFunctionalities knownFunctionalities)
        {
            var result = true;

            // ReadOnly starts off; every other known functionality starts accessible.
            if (knownFunctionalities == KnownFunctionalities.ReadOnly)
                result = false;

            return result;
        }

        /// <summary>
        /// Custom settings editor. The default implementation depends on the settings for KnownFunctionalities.
        /// A null value tells you that editor will not work.
        /// </summary>
        /// <param name="functionality">Functionality.</param>
        /// <returns>The window to configure the settings.</returns>
        protected virtual IFunctionalitySettingsPage CreateConfigurationEditor(IFunctionality functionality)
        {
            FunctionalityItem result = CreateDescription(functionality.Key);
            if (result != null)
            {
                // No editor when there is nothing to configure; a null return means no settings
                // page is shown.
                if (result.Settings.Any() || result.UIComponents.Any())
                    return new FunctioinalityConfigurationPage(functionality, result);
            }

            return null;
        }
        
        protected virtual FunctionalityConfiguration GetDefaultConfiguration(IFunctionality functionality)
        {
            // Returns the default configuration for the functionality.
            return new FunctionalityConfiguration()
            {
                Key = functionality.Key,
                Name = functionality.Name,
                Description = functionality.Description,
                Functionality = functionality,
                Enable = true
            };
        }

        /// <summary>
        /// Called for both opening and closing; only opening installs the UI components.
        /// </summary>
        private void InstallUIForMainWindow(IMainWindow mw, bool opened)
        {
            if (opened)
            {
                foreach (var uiSource in _UICreators)
                {
                    try
                    {
                        // A failing creator is logged and skipped, so the other components are
                        // still installed.
                        mw.InstallComponent(uiSource.DestinationPath, uiSource.Key, uiSource.Creator());
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage(LogMessageType.Warning, e.Message, e, LogMessageSystemInfo.None);
                    }
                }
            }
        }

        public void AddUICreator(string path, object key, Func<object> creator)
        {
            _UICreators.Add(new UIComponetInstallationInfo(path, key, creator));
        }

        public void RemoveUICreator(string path, object key)
        {
            // Keys are compared by reference because they are typed object, so a boxed value key
            // never matches.
            var toolBarButtonCreator = _UICreators.FirstOrDefault(item => item.DestinationPath == path && item.Key == key);
            if (toolBarButtonCreator != null)
                _UICreators.Remove(toolBarButtonCreator);
        }

        public void RemoveUIComponents(IMainWindow mw)
        {
            foreach (var uiSource in _UICreators)
            {
                mw.UninstallComponent(uiSource.DestinationPath, uiSource.Key);
            }
        }
    }
}
