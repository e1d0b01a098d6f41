using Jalvador.SharedLibrary.Global;

namespace Jalvador.SharedLibrary
{
    using System;
    using System.Collections.Generic;

    using Jalvador.SharedLibrary.Global;

    /// <summary>
    /// Service for centralized binding information and supported binding targets.
    /// </summary>
    public interface IVariableBindingInfoService
    {
        /// <summary>
        /// Occurs when bindings are edited in the service.
        /// </summary>
        event EventHandler<BindingDataChangedArgs> DataChanged;

        /// <summary>
        /// Returns a list of existing bindings.
        /// </summary>
        /// <returns>Binding information.</returns>
        IEnumerable<VariableBindingInfo> GetBindings();

        /// <summary>
        /// Pauses event notification until returned instance is disposed.
        /// </summary>
        /// <returns>Disposable instance. Event notification is resume when the instance is disposed.</returns>
        IDisposable BeginBatchBindingEditing();

        /// <summary>
        /// Returns accepted binding targets.
        /// </summary>
        /// <returns>A list of binding targers that can be used with this service.</returns>
        IEnumerable<IBindingTarget> GetBindingTargets();
    }
}
