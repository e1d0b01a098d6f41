using System;
using System.Linq;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;


namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Type represents axis parameters cached by the system.
    /// </summary>
    public interface IControllerAxisParameters
    {
        /// <summary>
        /// Gets sync root object
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Raised when parameters has been updated by a client.
        /// </summary>
        event EventHandler ParamsUpdated;

        /// <summary>
        /// Forces cache to construct list of supported modules and perform full refresh of all parameters data at next Update() call.
        /// </summary>
        void ForceFullUpdate();

        /// <summary>
        /// Adds parameters into the cache. The cache is required to update all parameters at next refresh.
        /// </summary>
        /// <param name="paramNames">Array of parameter names to include into cache</param>
        void AddParameters(params string[] paramNames);

        /// <summary>
        /// Removes parameters from the cache.
        /// </summary>
        /// <param name="paramNames">Array of parameter names to remove from cache</param>
        void RemoveParameters(params string[] paramNames);

        /// <summary>
        /// Gets a parameter info for a particular axis.
        /// </summary>
        /// <param name="paramName">Parameter name</param>
        /// <param name="axisIndex">Axis index</param>
        /// <returns>Parameter info object</returns>
        ParamInfo GetParamInfo(string paramName, int axisIndex);
    }
}
