using System;
using System.Runtime.InteropServices;
using System.Text;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models;
using Jalvador.ModbusLib.Models.Client;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.SharedLibrary;
using Windows.Native;
using static Windows.Native.SetupApi;

namespace Jalvador.PlugIns.ComboDrive.Models.Communication
{
    /// <summary>
    /// Finds USB devices through SetupAPI. Every failure is logged and yields null or false; no
    /// exception is thrown to the caller.
    /// </summary>
    public static class UsbDeviceFinder
    {
        /// <summary>
        /// Searches for a USB device by VID and PID.
        /// </summary>
        /// <returns>USB device path of found device or <c>null</c> if the device is not found.</returns>
        public static string FindDevicePath(uint vendorId, uint productId, ICommunicationsContext oc)
        {
            try
            {
                // Exact format of a USB devices hardware id.
                var hardwareId = $@"USB\VID_{vendorId.ToString("X4")}&PID_{productId.ToString("X4")}";

                CancelableOperation.Progress.LogMessage(Localizable.StrSearchingForDevices_);
                CancelableOperation.Progress.IsIndeterminate = true;
                CancelableOperation.Progress.IsVisible = true;

                // Get device information for all connected USB devices.
                IntPtr devInfoHandle = SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero, (uint)(PnpBiosFlags.DiGcfPresent | PnpBiosFlags.DiGcfAllClasses));
                // A zero handle means enumeration failed, which is treated the same as "not
                // found".
                if (devInfoHandle == IntPtr.Zero)
                    return null;

                try
                {
                    // Iterate over every device.
                    SP_DEVINFO_DATA devInfoData = new SP_DEVINFO_DATA
                    {
                        cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA))
                    };
                    uint index = 0;

                    StringBuilder devInfoFriendlyNameStringBuilder = new StringBuilder(255);
                    StringBuilder devInfoHardwareIdStringBuilder = new StringBuilder(255);

                    DEVPROPKEY propKey;
                    // Property key of the device hardware-ID list, the value that is compared
                    // against VID/PID.
                    DEFINE_DEVPROPKEY(out propKey, 0xA45C254E, 0xDF1C, 0x4EFD, 0x80, 0x20, 0x67, 0xD1, 0x46, 0xA8, 0x50, 0xE0, 3);

                    // Enumeration stops when SetupDiEnumDeviceInfo returns false, past the last
                    // device.
                    while (SetupDiEnumDeviceInfo(devInfoHandle, index, ref devInfoData))
                    {
                        uint requiredSize;
                        UInt32 propertyType = 0;

                        // The size 510 is bytes: 255 UTF-16 characters, matching the builder
                        // capacity. Longer values fail the call and the device is skipped.
                        if (SetupDiGetDeviceProperty(devInfoHandle, ref devInfoData, ref propKey, out propertyType, devInfoHardwareIdStringBuilder, 510, out requiredSize, 0))
                        {
                            // Watch for possibility that the retrieved value is not one of our intended hardware id strings
                            var isMatchingHardwareId = devInfoHardwareIdStringBuilder.ToString().StartsWith(hardwareId);

                            if (isMatchingHardwareId)
                            {
                                int requiredDeviceInstanceIdSize;
                                if (SetupDiGetDeviceInstanceId(devInfoHandle, ref devInfoData, devInfoFriendlyNameStringBuilder, 510, out requiredDeviceInstanceIdSize))
                                {
                                    // Returns the device instance ID of the first matching device.
                                    // Further matches are not reported.
                                    return devInfoFriendlyNameStringBuilder.ToString();
                                }
                            }
                        }

                        index++;
                    }
                }
                finally
                {
                    // Free the memory allocated to the device info list.
                    SetupDiDestroyDeviceInfoList(devInfoHandle);
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Warning, e.Message, e);
            }

            // The USB ModuleDevice is not connected.
            return null;
        }

        /// <summary>
        /// Check whether a modbus driver is installed
        /// </summary>
        /// <returns>True if driver is installed, false otherwise</returns>
        public static bool IsDriverInstalled(ICommunicationsContext oc)
        {
            try
            {
                // Only whether a client can be created is tested. The client is disposed at once.
                using (var client = ModbusClient.CreateModbusRtuOverUsbClient(0, 0, "auto", 1, Capabilities.AllIoProvider, oc))
                {
                    // If we got this far, driver is installed.
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Warning, e.Message, e);
            }

            // Driver is not installed.
            return false;
        }
    }
}
