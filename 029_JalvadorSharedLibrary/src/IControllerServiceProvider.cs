using System;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides instantiation mechanism
    /// </summary>
    /// <typeparam name="T">Interface type</typeparam>
    interface IControllerServiceProvider<T> where T : class, IDisposable
    {
        /// <summary>
        /// Registers a new service in the provider
        /// </summary>
        /// <typeparam name="U">Service type</typeparam>
        /// <param name="singleton">Create a service object as a singleton.</param>
        /// <returns>True if service successfully registered</returns>
        bool Register<U>(bool singleton) where U : T;

        /// <summary>
        /// Registers a new service in the provider
        /// </summary>
        /// <typeparam name="U">Service type</typeparam>
        /// <param name="createAtState">State in which the service must be created</param>
        /// <returns>True if service successfully registered</returns>
        bool Register<U>(ConnectionState createAtState) where U : T;

        /// <summary>
        /// Gets a service of type U from provider
        /// </summary>
        /// <typeparam name="U">Service type</typeparam>
        /// <returns>Created service object</returns>
        U GetService<U>() where U : T;

        /// <summary>
        /// Gets a service of type U from provider
        /// </summary>
        /// <typeparam name="U">Service type</typeparam>
        /// <param name="service">Service instance to return</param>
        /// <returns>True if service could be returned successfully</returns>
        bool TryGetService<U>(out U service)where U : T;
    }
}
