namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Arguments for when an unknown device is found on the network.
    /// Raised after first retrieving VendorID and ProductID, but before "opening" a gateway.
    /// </summary>
    public class UnknownDeviceDiscoveredEventArgs : System.EventArgs
    {
        /// <summary>
        /// Create a <see cref="UnknownDeviceDiscoveredEventArgs"/> instance.
        /// </summary>
        /// <param name="gateway">Remote device gateway. Not expected to be null.</param>
        /// <param name="address">Address of found device.</param>
        public UnknownDeviceDiscoveredEventArgs(IRemoteDeviceGateway gateway, uint address)
        {
            // The gateway is stored as given with no null check, so handlers should not assume a
            // value beyond what the caller supplies.
            Gateway = gateway;
            // Gateway and Address are fixed at construction, while VendorId and ProductId stay
            // settable and start at zero until assigned.
            Address = address;
        }

        /// <summary>
        /// Remote device gateway. Not expected to be null.
        /// </summary>
        public IRemoteDeviceGateway Gateway { get; private set; }

        /// <summary>
        /// Address of found device.
        /// </summary>
        public uint Address { get; private set; }

        /// <summary>
        /// IED vendor ID.
        /// </summary>
        public uint VendorId { get; set; }

        /// <summary>
        /// IED product ID.
        /// </summary>
        public uint ProductId { get; set; }
    }
}
