/*
 * Declares the model of remote devices reached through gateways. A manager opens and closes
 * gateways, each made by a factory that can tell whether a gateway is of its kind, and holds the
 * page host that device components build their views in. A gateway holds its devices, opens from a
 * configuration string, and adds or removes devices by vendor id, product id and address. Each
 * device is a module with components, child modules and properties, and offers firmware update and
 * an advanced mode behind support flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.SharedLibrary
{
    public interface IRemoteDevice : IDisposable, IRemoteDeviceModule
    {
        IRemoteDeviceGateway Gateway
        {
            get;
        }

        UInt32 VendorId
        {
            get;
        }

        UInt32 ProductId
        {
            get;
        }

        UInt32 Address
        {
            get;
        }

        bool SupportsFirmwareUpdate
        {
            get;
        }

        string FirmwareVersion
        {
            get;
        }

        /// <summary>
        /// Paired with SupportsFirmwareUpdate, which tells whether this applies to the device.
        /// </summary>
        void UpdateFirmware(FrameworkElement parent, IMainWindow mw);

        bool SupportsAdvancedMode
        {
            get;
        }

        bool IsAdvancedMode
        {
            get;
        }

        int AdvancedModeMask
        {
            get;
        }

        /// <summary>
        /// Paired with SupportsAdvancedMode; IsAdvancedMode and AdvancedModeMask report the
        /// resulting state.
        /// </summary>
        void EnterAdvancedMode(FrameworkElement parent, IMainWindow mw);

        /// <summary>
        /// Returns an ErrorEntry for the message, given its type and whether it can be cleared.
        /// </summary>
        ErrorEntry RaiseError(string message, LogMessageType errorType, bool canBeCleared);

        void ClearErrors();

        /// <summary>
        /// Refreshes the device state through the given communications context.
        /// </summary>
        void UpdateDeviceState(ICommunicationsContext context);
    }

    public interface IRemoteDeviceComponent : IDisposable, IXmlSerializable, INameAndIconInfoProvider
    {
        /// <summary>
        /// This is not unique. To get a unique path to the
        /// element, use something similar to:
        /// 
        /// get
        /// { 
        ///	  if (myParent == null) 
        ///		return myIDOrName;
        ///	  else
        ///		return myParent.myPath + "/" + myIDorName;
        /// }
        /// </summary>
        string Path
        {
            get;
        }

        UIElement CreateView(IDevicePageHostControl host);
    }

    public interface IRemoteDeviceGateway : IBaseModule, Jalvador.BaseLib.IRefCountedObject, IDisposable, IXmlSerializable
    {
        IEnumerable<IRemoteDevice> Devices
        {
            get;
        }

        string Description
        {
            get;
        }

        /// <summary>
        /// The name the trees show for the gateway.
        /// </summary>
        string DisplayName
        {
            get;
        }

        void Open(string configuration, bool open, ICommunicationsContext oc);
        void Close(ICommunicationsContext oc);

        bool CanAddDevice
        {
            get;
        }

        bool CanRemoveDevice
        {
            get;
        }

        /// <summary>
        /// CanAddDevice and CanRemoveDevice report whether these calls are offered; each
        /// communication goes through the caller's context.
        /// </summary>
        void AddDevice(UInt32 vendorId, UInt32 productId, UInt32 address, ICommunicationsContext context);
        void RemoveDevice(IRemoteDevice device, ICommunicationsContext context);

        event EventHandler<UnknownDeviceDiscoveredEventArgs> UnknownDeviceDiscovered;

        string Configuration { get; }

        IEnumerable<IIntelligentDeviceProperty> GetDeviceProperties(IRemoteDeviceModule device);
    }

    public interface IRemoteDeviceGatewayFactory : IDisposable, INameAndIconInfoProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Takes the list of gateways passed as owner.
        /// </summary>
        IRemoteDeviceGateway Create(IList<IRemoteDeviceGateway> owner);

        /// <summary>
        /// Tells whether a given gateway is of the kind this factory creates.
        /// </summary>
        bool IsFactoryOf(IRemoteDeviceGateway gateway);

        event EventHandler<GatewayOpenEventArgs> OnGatewayOpen;
    }

    public interface IRemoteDeviceManager : INotifyPropertyChanged
    {
        IEnumerable<IRemoteDeviceGateway> Gateways
        {
            get;
        }

        IRemoteDeviceGateway OpenGateway(IRemoteDeviceGatewayFactory factory, string configuration, bool open, ICommunicationsContext context);
        void CloseGateway(IRemoteDeviceGateway gateway);

        IDevicePageHostControl PageHost
        {
            get;
        }
        /// <summary>
        /// Register and unregister bracket the time a page host is known to the manager.
        /// </summary>
        void RegisterPageHost(IDevicePageHostControl host);
        void UnregisterPageHost(IDevicePageHostControl host);
    }

    public interface IRemoteDeviceModule : IBaseModule, IBaseDevice, INameAndIconInfoProvider
    {
        string DisplayName
        {
            get;
        }

        IEnumerable<IRemoteDeviceComponent> Components
        {
            get;
        }

        /// <summary>
        /// Get child modules. Usually used for enumerating configuration data
        /// </summary>
        IEnumerable<IRemoteDeviceModule> Children
        {
            get;
        }

        /// <summary>
        /// Properties describing module.
        /// </summary>
        IEnumerable<IIntelligentDeviceProperty> Properties
        {
            get;
        }
    }
}
