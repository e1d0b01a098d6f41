using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface which allows an implementer to tell the framework its capabilities in
    /// terms of functionality hiding and navigation
    /// </summary>
    public interface IFunctionalityProvider
    {
        /// <summary>
        /// Functionalities which the module registers
        /// </summary>
        IEnumerable<IFunctionality> Functionalities { get; }

        /// <summary>
        /// Grabs the current settings for a given functionality item. It is up to the implementer 
        /// to find where the configuration is stored.
        /// </summary>
        /// <param name="key">Unique key which identifies the functionality item</param>
        /// <returns>Current configuration for the item.</returns>
        Tuple<IFunctionalityConfiguration,Functionalities.FunctionalityItemBase> GetFunctionalitySettings(string key);

        ///<summary>
        ///Tells the framework to check for changes to the functionality configuration. Since
        ///not all configuration data are available to all assemblies, this method allows the
        ///user interface's configuration to change based on new configuration data as updated
        ///by different pieces of software.
        ///</summary>
        event FunctionalityConfigurationChange OnFunctionalityConfigurationChanged;

        ///<summary>
        ///Performs the actual process of consuming a functionality configuration change event.
        ///</summary>
        ///<param name="sender">The sender of the event.</param>
        ///<param name="e">The arguments for the event.</param>
        void FunctionalityConfigurationChanged(object sender, FunctionalityConfigurationEventArgs e);


        //accessibility check of global functionality items
        IEnumerable<string> SupportedGlobalFunctionalities { get; }

    }
}
