/*
 * Models one remote device that a gateway has found but no plugin handles. It stores the vendor
 * id, product id, bus address and owning gateway given at construction, and takes its
 * initialization state from that gateway. Every optional capability (restart, firmware update,
 * advanced mode, visual identification) reports false, and the matching action throws
 * NotSupportedException. It has no components or child modules and an empty property list, so the
 * gateway's XML export writes only its identity attributes.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.RemoteDeviceLib.Properties;
using System.Windows;
using Jalvador.SharedLibrary.Themes;
using Jalvador.CommunicationsLibrary;
using System.Linq;
using Jalvador.DrivesLib.Models;

namespace Jalvador.RemoteDeviceLib.Models
{
    /// <summary>
    /// Fallback device that RemoteDeviceGateway.CreateDevice builds when
    /// RemoteDevicePluginFactoryRegistry cannot create a plugin for the vendor and product pair.
    /// </summary>
    class RemoteDevice : ErrorLogImpl, IRemoteDevice
    {
        private uint _vendorId;
        private uint _productId;
        private uint _address;
        private RemoteDeviceGateway _gateway;

        /// <summary>
        /// The address, as decimal text, becomes the ErrorLogImpl base name. The context argument
        /// is not stored.
        /// </summary>
        public RemoteDevice(uint vendorId, uint productId, uint address, RemoteDeviceGateway gateway, ICommunicationsContext context)
            : base(address.ToString())
        {
            _gateway = gateway;
            _vendorId = vendorId;
            _productId = productId;
            _address = address;
        }

        #region IRemoteDevice Members
        #region IRemoteDeviceModule
        public IRemoteDeviceGateway Gateway
        {
            get { return _gateway; }
        }
        #endregion

        #region IBaseModule
        public string DisplayName
        {
            // VendorId, ProductId and Address fill format placeholders 0, 1 and 2 of the localized
            // string, in that order.
            get { return string.Format(Localizable.StrVendorID_0x_0_ProductCode_0x_1_node_2_, VendorId, ProductId, Address); }
        }

        public ResourceKey Icon
        {
            get { return IconSet.ServoDrive_16; }
        }

        public IEnumerable<IRemoteDeviceComponent> Components
        {
            // Returns null rather than an empty sequence. RemoteDeviceGateway.ToXml tests for null
            // before calling Any, so this device adds no component elements.
            get { return null; }
        }

        public IEnumerable<IRemoteDeviceModule> Children
        {
            // Null here makes RemoteDeviceGateway.RemoveDevice and ToXml skip the child-module
            // step for this device.
            get { return null; }
        }
        #endregion

        public uint VendorId
        {
            get { return _vendorId; }
        }

        public uint ProductId
        {
            get { return _productId; }
        }

        public uint Address
        {
            get { return _address; }
        }
        #region IDisposable
        public void Dispose()
        {
        }
        #endregion

        #region Restart
        public bool SupportRestart
        {
            get { return false; }
        }

        public bool NeedRestart
        {
            get { return false; }
        }

        /// <summary>
        /// Always throws. SupportRestart is false, so callers must check it before calling.
        /// </summary>
        public void Restart(bool reInitialize, ICommunicationsContext oc)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Firmware update
        public bool SupportsFirmwareUpdate
        {
            get { return false; }
        }

        public string FirmwareVersion
        {
            // Uses the shared library's not-available text, because there is no firmware to query.
            get { return Jalvador.SharedLibrary.Properties.Localizable.StrNA; }
        }

        public void UpdateFirmware(FrameworkElement parent, IMainWindow mw)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Advanced mode
        public bool SupportsAdvancedMode
        {
            get { return false; }
        }

        public bool IsAdvancedMode
        {
            get { return false; }
        }

        public int AdvancedModeMask
        {
            get { return 0; }
        }
        #endregion

        #region Visual identification
        public bool SupportVisualIdentification
        {
            get { return false; }
        }

        public bool IsVisualIdentificationOn
        {
            get { return false; }
        }
        #endregion

        #region Module state
        public bool MotorEnabled
        {
            get { return false; }
        }
        #endregion

        #endregion

        public string HelpKeyword
        {
            get { return "MotionPerfect"; }
        }

        public bool? IsInitialized
        {
            // Reads the owning gateway on every call. Null passes through unchanged, and the
            // gateway's own callers treat null as not initialized.
            get { return _gateway.IsInitialized; }
        }

        public void EnterAdvancedMode(FrameworkElement parent, IMainWindow mw)
        {
            throw new NotSupportedException();
        }

        public void IdentifyVisually()
        {
            throw new NotSupportedException();
        }

        #region IIntelligentDevice
        public IEnumerable<IIntelligentDeviceProperty> Properties
        {
            // An empty sequence, not null, so callers can enumerate it without a check.
            get { return Enumerable.Empty<IIntelligentDeviceProperty>(); }
        }
        #endregion


        /// <summary>
        /// Deliberately empty: this device has no state to refresh.
        /// </summary>
        public void UpdateDeviceState(ICommunicationsContext context)
        {
        }
    }
}
