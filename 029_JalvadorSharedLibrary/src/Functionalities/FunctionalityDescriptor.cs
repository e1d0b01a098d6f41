/*
 * Describes one functionality by key, name, description, icon and path, and hands its behavior to
 * delegates given at construction. ApplyConfiguration, GetConfigurator and DefaultConfiguration
 * each call the matching delegate, passing either the given configuration or this descriptor.
 */
#region using

using System;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    public class FunctionalityDescriptor : IFunctionality
    {
        private readonly Func<IFunctionality, FunctionalityConfiguration> _defaultConfigurationCreator;
        private readonly Func<IFunctionalityConfiguration, IFunctionalityAccessibilityCheck> _applyConfigurationHandler;
        private readonly Func<IFunctionality, IFunctionalitySettingsPage> _configurationPageCreator;

        public FunctionalityDescriptor(string key, string name, string description, object icon,
            FunctionalityPath path,
            Func<IFunctionalityConfiguration, IFunctionalityAccessibilityCheck> applyConfigurationHandler,
            Func<IFunctionality, IFunctionalitySettingsPage> configurationPageCreator,
            Func<IFunctionality, FunctionalityConfiguration> defaultConfigurationCreator)
        {
            // Empty keys are rejected as well as null keys, both with ArgumentNullException.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            Key = key;
            Name = name;
            Description = description;
            Icon = icon;
            Path = path;
            // The apply handler is required, while the page creator and the default-configuration
            // creator may be null.
            _applyConfigurationHandler = applyConfigurationHandler ?? throw new ArgumentNullException(nameof(applyConfigurationHandler));
            _configurationPageCreator = configurationPageCreator;
            _defaultConfigurationCreator = defaultConfigurationCreator;
        }

        /// <summary>
        /// The name also serves as the description; the icon is the path's. A configuration check
        /// may be given; none is kept.
        /// </summary>
        public FunctionalityDescriptor(string key, string name, FunctionalityPath path,
            Func<IFunctionalityConfiguration, IFunctionalityAccessibilityCheck> applyConfiguration,
            Func<IFunctionalityConfiguration, bool> checkConfiguration,
            Func<IFunctionality, IFunctionalitySettingsPage> createConfigurationPage,
            Func<IFunctionality, FunctionalityConfiguration> defaultConfiguration)
            : this(key, name, name, path?.Icon, path, applyConfiguration, createConfigurationPage, defaultConfiguration)
        {
        }

        /// <summary>
        /// These properties are assigned only in the constructor.
        /// </summary>
        public string Key { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public object Icon { get; private set; }

        public FunctionalityPath Path { get; private set; }

        public IFunctionalityAccessibilityCheck ApplyConfiguration(IFunctionalityConfiguration fConfiguration)
        {
            return _applyConfigurationHandler(fConfiguration);
        }

        /// <summary>
        /// Returns null when no page creator was supplied, as is the case for descriptors from
        /// ApplicationComponentBase.RegisterFunctionality.
        /// </summary>
        public IFunctionalitySettingsPage GetConfigurator()
        {
            return _configurationPageCreator?.Invoke(this);
        }

        /// <summary>
        /// Invokes the creator on every read, so with
        /// ApplicationComponentBase.GetDefaultConfiguration each read yields a new object. A
        /// descriptor built without this creator throws NullReferenceException here.
        /// </summary>
        public FunctionalityConfiguration DefaultConfiguration => _defaultConfigurationCreator(this);
    }
}
