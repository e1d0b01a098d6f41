using System;
using System.Linq;
using System.ComponentModel;

using Jalvador.CommunicationsLibrary;
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents a cache of controller operation variables.
    /// </summary>
    public interface IControllerSystemVariables : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets sync root object
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Gets watchdog alarm state.
        /// </summary>
        bool WDog { get; }

        /// <summary>
        /// Motion error stop indicator.
        /// </summary>
        ulong MotionError { get; }

        /// <summary>
        /// Servo update period.
        /// </summary>
        uint ServoPeriod { get; }

        /// <summary>
        /// Most recent unit specific error
        /// </summary>
        uint UnitError { get; }

        /// <summary>
        /// System Error
        /// </summary>
        SystemError SystemError { get; }

        /// <summary>
        /// Gets flash status.
        /// </summary>
        bool FlashStatus { get; }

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
        /// Gets a parameter info.
        /// </summary>
        /// <param name="paramName">Parameter name</param>
        /// <returns>Parameter info object</returns>
        ParamInfo GetParamInfo(string paramName);
    }
}
