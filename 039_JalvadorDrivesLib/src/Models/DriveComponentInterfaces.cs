/*
 * Declares the contracts a drive model is built on. A factory fills a drive's component list, and
 * a visitor has one overload per component type so code can choose behavior by type. A data link
 * reads and writes drive values through a communications context, singly or in batches. A medium
 * state tells whether the transfer path can currently be used.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
    public interface IComponentFactory
    {
        /// <summary>
        /// Adds the created components to the list passed in instead of returning a new one, so the
        /// caller owns the collection.
        /// </summary>
        void CreateComponentsFor(Module drive, ModuleState state, IList<DriveComponent> components, int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper);
    }

    /// <summary>
    /// Components call back the matching overload, so a visitor picks behavior by component type
    /// without casts. Adding a component type means adding an overload here and in every
    /// implementation.
    /// </summary>
    public interface IComponentVisitor<T>
    {
        T Visit(Component_Parameters module);
        T Visit(Component_Monitor module);
        T Visit(Component_Alarms module);
        T Visit(Component_Advanced module);
        T Visit(Component_Tuning module);
        T Visit(Component_Jog module);
        T Visit(Component_PJog module);
        T Visit(Component_Encoder module);
        T Visit(Component_Info module);
        T Visit(Component_State module);
        T Visit(Component_Setup module);
        T Visit(Component_Scope module);
        T Visit(Component_CableBreakProtection module);
        T Visit(Component_LED module);
    }

    public interface IDataLink : IDisposable
    {
        void ReadObjectValue(DriveValue pn, ICommunicationsContext context);
        void ReadMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext context);
        void WriteObjectValue(DriveValue pn, ICommunicationsContext context);
        void WriteMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext context);
        bool IsObjectSupported(DriveValue pn);
        bool IsObjectSupported(deviceParameter_t pn);
        System.Collections.Generic.IDictionary<string, string> GetObjectAddressInfo(DriveValue pn = null);
        IDisposable DeferWriteRequests();
        bool IsMediumAvailable { get; }
        string ConnectionInfo { get; }
        uint MaxBatchReadCount { get; }
        IDisposable AcquireTransportLayer();
    }

    public interface IDataMediumState
    {
        bool IsAvailable { get; }
    }
}
