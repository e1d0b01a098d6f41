using System;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base interface of all factories
    /// </summary>
    public interface IFactoryBase
    {
        /// <summary>
        /// Gets whether the factory is registered to the central registry
        /// </summary>
        bool IsRegistered { get;}
        /// <summary>
        /// Registers the factory to the central registry
        /// </summary>
        void Register();
        /// <summary>
        /// Unregisters the factory from the central registry
        /// </summary>
        void Unregister();
    }

    /// <summary>
    /// Registry of all factories
    /// </summary>
    /// <typeparam name="T">Central type of any factory</typeparam>
    public interface IFactoryRegistry<T>
    {
        /// <summary>
        /// Occures when a factory has been registered to central model
        /// </summary>
        event FactoryRegistryChangeHandler<T> FactoryRegistered;
        /// <summary>
        /// Occures when a factory has been unregistered from central model
        /// </summary>
        event FactoryRegistryChangeHandler<T> FactoryUnregistered;
        /// <summary>
        /// Registers a factory to central model
        /// </summary>
        /// <param name="factory">Factory to be registered to central model</param>
        void RegisterFactory(T factory);
        /// <summary>
        /// Removes the factory from central model
        /// </summary>
        /// <param name="factory">Factory to be removed at</param>
        /// <returns>Whether the factory is removed from the central registry</returns>
        /// <remarks>
        /// A factory cannot be removed if is not existed by a particular key
        /// </remarks>
        bool UnregisterFactory(T factory);
        /// <summary>
        /// Gets a central type of a factory associated with key
        /// </summary>
        /// <param name="key">Key to be associated with the factory</param>
        /// <returns>Type of a factory or null</returns>
        T GetFactory(string key);
        /// <summary>
        /// Determine if the key is associated with of existing factory
        /// </summary>
        /// <param name="key">Key for a factory</param>
        /// <returns>Whether the factory with such a key exists</returns>
        bool HasFactory(string key);
    }
}
