/*
 * Base class for device extension descriptors that store the comms type, vendor and product IDs
 * and display name, and track the functionality configurations applied to them. Subclasses
 * register functionalities with AddFunctionality, which gives each descriptor the ApplySettings
 * and GetDefaultConfiguration callbacks. Applying a configuration replaces any entry with the same
 * key, turns its XML into a FunctionalityItem through GetFunctionalitySettings, and sends the pair
 * to OnFunctionalityConfigurationChanged listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.SharedLibrary
{
    public abstract class IntelligentDeviceExtensionDescriptorBase : IIntelligentDeviceExtensionDescriptor, IFunctionalityProvider
    {
        /// <summary>
        /// Keyed by the configuration object, not by its string Key. A null value means the
        /// configuration's XML has not been parsed yet, and GetFunctionalitySettings fills it in on
        /// first lookup.
        /// </summary>
        private readonly IDictionary<IFunctionalityConfiguration, FunctionalityItemBase> _functionalityConfigurationSettings = new Dictionary<IFunctionalityConfiguration, FunctionalityItemBase>();
        private IList<IFunctionality> _functionalities = new List<IFunctionality>();

        protected IntelligentDeviceExtensionDescriptorBase(KnownModuleIDs commsType, uint vendorID, uint productID, string displayName)
        {
            CommsType = commsType;
            VendorID = vendorID;
            ProductID = productID;
            DisplayName = displayName;
        }

        public abstract IIntelligentDeviceExtension CreateDeviceExtension([NotNull] IIntelligentDevice intelligentDevice, [NotNull] IControllerModuleControl module, [NotNull] IController controller, IIntelligentDeviceExtension parent);

        public KnownModuleIDs CommsType { get; }

        public uint VendorID { get; }

        public uint ProductID { get; }

        public string DisplayName { get; }

        public event FunctionalityConfigurationChange OnFunctionalityConfigurationChanged;

        public IEnumerable<IFunctionality> Functionalities => _functionalities;
        public IEnumerable<string> SupportedGlobalFunctionalities => null;

        protected void AddFunctionality([NotNull] string functionalityKey, [NotNull] FunctionalityPath functionalityPath)
        {
            _functionalities.Add(new FunctionalityDescriptor(functionalityKey, DisplayName, null, null, functionalityPath, ApplySettings, null, GetDefaultConfiguration));
        }

        public Tuple<IFunctionalityConfiguration, FunctionalityItemBase> GetFunctionalitySettings(string key)
        {
            // When nothing matches, FirstOrDefault on a dictionary returns a default pair whose
            // Key is null, and the next check tests for that.
            var foundItem = _functionalityConfigurationSettings.FirstOrDefault(item => item.Key.Key == key);

            if (foundItem.Key == null)
                return null;

            // The XML is parsed once and cached back into the dictionary, so later lookups reuse
            // the same FunctionalityItem. If Configuration is null, the null value stays and is
            // returned.
            if (foundItem.Value == null && foundItem.Key.Configuration != null)
            {
                FunctionalityItem configuration = new FunctionalityItem();

                configuration.FromXml(foundItem.Key.Configuration);

                _functionalityConfigurationSettings[foundItem.Key] = configuration;
            }

            var config = _functionalityConfigurationSettings[foundItem.Key];

            return new Tuple<IFunctionalityConfiguration, FunctionalityItemBase>(foundItem.Key, config);
        }

        public void FunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e)
        {
        }

        private IFunctionalityAccessibilityCheck ApplySettings(IFunctionalityConfiguration configuration)
        {
            // Removes old entries by string key, because a new object with the same key would
            // otherwise sit beside the old one and the lookup could return either. ToList avoids
            // changing the dictionary while enumerating it.
            foreach (var existing in _functionalityConfigurationSettings.Keys.Where(k => k.Key == configuration.Key).ToList())
                _functionalityConfigurationSettings.Remove(existing);
            // UseDefault stores an empty FunctionalityItemBase; otherwise null, so the lookup
            // below parses the configuration's XML.
            _functionalityConfigurationSettings[configuration] = configuration.UseDefault ? new FunctionalityItemBase() : null;

            var result = GetFunctionalitySettings(configuration.Key);

            OnFunctionalityConfigurationChanged?.Invoke(this, new FunctionalityConfigurationEventArgs(result.Item1, result.Item2));

            return result.Item2;
        }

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
    }
}
