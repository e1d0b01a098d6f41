/*
 * Common contract for a device in the module tree. It carries identity data (vendor, product,
 * series, serial, revision, firmware), its address and position, small and big icon keys, and
 * connector info. An optional extension object is reached through DeviceExtension,
 * GetDeviceExtension or GetOrCreateDeviceExtension, so a caller picks whether a missing extension
 * may be created. Error state is refreshed through UpdateDeviceError and through CheckRemoteError,
 * which takes a communications context.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IIntelligentDevice :
        IModuleControl, IDisposable, IBaseModule, INotifyPropertyChanged, IErrorLog, IHelp, IBaseDevice
    {
        bool IsAxis { get; }
        bool IsDrive { get; }
        bool IsSlice { get; }
        /// <summary>
        /// These IDs, Revision and FirmwareVersion are nullable, so each may be absent and needs a
        /// null check before use.
        /// </summary>
        uint? ProductID { get; }
        uint? VendorID { get; }
        uint Address { get; }
        uint Position { get; }
        ResourceKey SmallImageKey { get; }
        ResourceKey BigImageKey { get; }
        string VendorName { get; }
        string Series { get; }
        string ProductName { get; }
        string SerialNo { get; }
        uint? Revision { get; }
        double? FirmwareVersion { get; }
        IEnumerable<connectorInfo_t> ConnectorsInfo { get; }
        IIntelligentDeviceExtension DeviceExtension { get; }
        IIntelligentDeviceExtension GetDeviceExtension();
        IIntelligentDeviceExtension GetOrCreateDeviceExtension();
        bool SupportsProtocol(string protocolName);
        void UpdateDeviceError();
        void CheckRemoteError(ICommunicationsContext context);
    }
}
