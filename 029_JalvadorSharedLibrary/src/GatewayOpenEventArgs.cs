using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Arguments for the event raised after a remote device gateway is "opened" or connected.
    /// </summary>
    public class GatewayOpenEventArgs : EventArgs
    {
        /// <summary>
        /// Remote device gateway. Not expected to be null.
        /// </summary>
        public IRemoteDeviceGateway Gateway { get; private set; }

        /// <summary>
        /// Vendor ID of device. Not applicable for some gateway types.
        /// </summary>
        public uint VendorID { get; private set; }

        /// <summary>
        /// Product ID of device. Not applicable for some gateway types.
        /// </summary>
        public uint ProductID { get; private set; }

        /// <summary>
        /// Create a <see cref="GatewayOpenEventArgs"/> instance.
        /// </summary>
        /// <param name="gateway">Remote device gateway. Not expected to be null.</param>
        /// <param name="vendorId">Vendor ID of device. Not applicable for some gateway types.</param>
        /// <param name="productId">Product ID of device. Not applicable for some gateway types.</param>
        public GatewayOpenEventArgs(IRemoteDeviceGateway gateway, uint vendorId, uint productId)
        {
            // The gateway is stored without a null check, so a null passed here reaches every
            // handler unchanged.
            Gateway = gateway;
            // Zero is a valid value here, so callers whose gateway type has no vendor or product
            // ID must agree on what it means.
            VendorID = vendorId;
            ProductID = productId;
        }
    }

}
