using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Driver for controllers reached through the USB driver. Only the MPE port is supported;
    /// memory and text file loader operations throw NotSupportedException, and the Can* methods
    /// report that.
    /// </summary>
    class HardwareInterface_USB : HardwareInterface
    {
        /// <summary>
        /// The instance number of the driver entry in the registry (usually 0)
        /// </summary>
        int driverInstance = -1;

        /// <summary>
        /// Handle of port for MPE commands. They are all channel 0.
        /// </summary>
        IntPtr mpePort = Win32API.INVALID_HANDLE_VALUE;

        /// <summary>
        /// Handle of port for Remote
        /// </summary>
        IntPtr remotePort = Win32API.INVALID_HANDLE_VALUE;

        /// <summary>
        /// The instance is stored but not used when opening ports; OpenUSB probes device names
        /// itself.
        /// </summary>
        public HardwareInterface_USB(int driverInstance) {
            this.driverInstance = driverInstance;
        }

        #region MPE
        // USB has an fifo of 32 bytes in dual mode
        private const int mpeFifoLength = 32;
        const int downloadFifoLength = 0;

        /// <summary>
        /// Opens the first device named \\.\Jalvador-000\&lt;mode&gt; to \\.\Jalvador-999\&lt;mode&gt; that
        /// exists, then flushes it. Returns false and records an error when no instance opens or
        /// the flush throws. On failure the handle may be left open in the ref argument.
        /// </summary>
        private bool OpenUSB(string mode, ref IntPtr port, ICommunicationsContext context) {
            port = Win32API.INVALID_HANDLE_VALUE;

            // The loop stops at the first handle that opens, so with several controllers attached
            // the lowest numbered one is used. At most 1000 names are tried.
            for (int i = 0; port == Win32API.INVALID_HANDLE_VALUE && i < 1000; i++) {
                string portName = string.Format(@"\\.\Jalvador-{0:D3}\{1}", i, mode);
                port = PInvoke.CreateFile(portName, Win32API.GENERIC_READ | Win32API.GENERIC_WRITE, 0, Win32API.OPEN_EXISTING, 128);
            }

            // GetLastWin32Error reflects only the last CreateFile attempt, which is instance 999
            // when none opened.
            if (port == Win32API.INVALID_HANDLE_VALUE) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), new Win32Exception(Marshal.GetLastWin32Error()).Message));
                return false;
            }

            try {
                // get rid of any garbage
                int bytesReturned = 0;
                // The flush request carries a 16-bit value of 1, two bytes in the platform's
                // little-endian order (01 00).
                byte[] inputBuffer = BitConverter.GetBytes((short)1);
                byte[] outputBuffer = null;
                // Sends the driver's control code to discard data queued from an earlier session,
                // so the first read does not return stale bytes.
                PInvoke.DeviceIoControl(port, 0x220014u, inputBuffer, ref outputBuffer, ref bytesReturned);
            }
            catch (Exception e) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }

        protected override bool OpenMPE(ICommunicationsContext context) {
            return OpenUSB("MPE", ref mpePort, context);
        }

        protected override bool OpenMemory(ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        protected override bool OpenTextFileLoader(ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        #endregion

        protected override bool OpenTextFileLoaderNP(ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closing twice is harmless because the handle is reset to INVALID_HANDLE_VALUE after
        /// CloseHandle.
        /// </summary>
        private void CloseUSB(ref IntPtr port) {
            if (Win32API.INVALID_HANDLE_VALUE != port) {
                PInvoke.CloseHandle(port);
                port = Win32API.INVALID_HANDLE_VALUE;
            }
        }

        protected override void CloseMPE() {
            CloseUSB(ref mpePort);
        }

        protected override void CloseMemory() {
            throw new NotSupportedException();
        }

        protected override void CloseTextFileLoader() {
            throw new NotSupportedException();
        }

        protected override void CloseTextFileLoaderNP() {
            throw new NotSupportedException();
        }

        public override bool CanMemory() {
            return false;
        }

        public override bool CanMpe() {
            return true;
        }

        public override bool CanTextFileLoader() {
            return false;
        }

        public override bool CanTextFileLoaderNP() {
            return false;
        }

        public override bool CanSystemSoftwareDownload() {
            return false;
        }

        /// <summary>
        /// Decides on portMode, the mode already held by the base class, not on the mode argument.
        /// The FIFO length set here sizes the receive buffer that MpeProtocol allocates the first
        /// time it dispatches.
        /// </summary>
        public override bool SetPortMode(PortMode_t mode, ICommunicationsContext context) {
            // FIFO for download is shorter than for generic loader, but the number doesn't seem to matter on USB
            if (portMode == PortMode_t.download) {
                // Download uses 0 bytes here, the same value as downloadFifoLength.
                currentFifoLength = 0;
            }
            else {
                currentFifoLength = mpeFifoLength;
            }

            return true;
        }

        /// <summary>
        /// Reads whatever the driver has into buffer from offset 0. The full buffer length is
        /// requested and bufferLength comes back as the count read. With nothing read it sleeps for the
        /// poll timeout, which gives callers that poll in a loop their blocking delay.
        /// </summary>
        private bool ReadUSB(IntPtr port, ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            try {
                bufferOffset = 0;
                // The full buffer length is requested, so the caller's bufferLength is ignored on
                // input.
                bufferLength = buffer.Length;
                PInvoke.ReadFile(port, buffer, ref bufferLength);
            }
            catch (Exception e) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }

            if (0 == bufferLength) {
                System.Threading.Thread.Sleep(context.PollTimeoutMilliSeconds);
            }
            return true;
        }

        protected override bool ReadMPE(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            return ReadUSB(mpePort, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        protected override bool ReadTextFileLoader(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        protected override bool ReadTextFileLoaderNP(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true only when the byte count written equals the requested bufferLength.
        /// </summary>
        private bool WriteUSB(IntPtr port, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            int bytesWritten = 0;
            try {
                PInvoke.WriteFile(port, buffer, bufferOffset, bufferLength, ref bytesWritten);
            }
            catch (Exception e) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return bytesWritten == bufferLength;
        }

        protected override bool WriteMPE(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            return WriteUSB(mpePort, buffer, bufferOffset, bufferLength, context);
        }

        protected override bool WriteTextFileLoader(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        protected override bool WriteTextFileLoaderNP(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Driver for controllers on the PCI bus. It supports the MPE and memory ports and system
    /// software download. The device name is built from the registry driver instance rather than
    /// probed.
    /// </summary>
    class HardwareInterface_PCI : HardwareInterface
    {
        // PCI has a short FIFO by default so we know if there are more characters
        private const int mpeFifoLength = 160;
        private const int downloadFifoLength = 32;

        /// <summary>
        /// The instance number of the driver entry in the registry (usually 0)
        /// </summary>
        int driverInstance = -1;

        /// <summary>
        /// Handle of port for MPE commands. They are all channel 0.
        /// </summary>
        IntPtr mpePort = Win32API.INVALID_HANDLE_VALUE;

        /// <summary>
        /// Handle of port for Remote
        /// </summary>
        IntPtr remotePort = Win32API.INVALID_HANDLE_VALUE;

        /// <summary>
        /// Handle for port for memory read/write
        /// </summary>
        IntPtr memoryPort = Win32API.INVALID_HANDLE_VALUE;

        public HardwareInterface_PCI(int driverInstance) {
            this.driverInstance = driverInstance;
        }

        public override bool CanMemory() {
            return true;
        }

        public override bool CanMpe() {
            return true;
        }

        public override bool CanTextFileLoader() {
            return false;
        }

        public override bool CanTextFileLoaderNP() {
            return false;
        }

        public override bool CanSystemSoftwareDownload() {
            return true;
        }

        /// <summary>
        /// Needs a driver instance set through the constructor; the default -1 is rejected with an
        /// error before any open is tried. The name is \\.\JalvadorPCI-NNN\&lt;mode&gt;, for example
        /// \\.\JalvadorPCI-000\MPE for instance 0.
        /// </summary>
        private bool OpenPCI(ref IntPtr port, string mode, ICommunicationsContext context) {
            if (-1 == driverInstance) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), CommunicationsLibrary.Properties.Resources.StrNoDriverInstance));
                return false;
            }

            string portName = string.Format(@"\\.\JalvadorPCI-{0:D3}\{1}", driverInstance, mode);
            port = PInvoke.CreateFile(portName, Win32API.GENERIC_READ | Win32API.GENERIC_WRITE, 0, Win32API.OPEN_EXISTING, 128);
            if (port == Win32API.INVALID_HANDLE_VALUE) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), new Win32Exception(Marshal.GetLastWin32Error()).Message));
                return false;
            }

            return true;
        }

        protected override bool OpenMPE(ICommunicationsContext context) {
            return OpenPCI(ref mpePort, "MPE", context);
        }

        protected override bool OpenMemory(ICommunicationsContext context) {
            return OpenPCI(ref memoryPort, "MEMORY", context);
        }

        protected override bool OpenTextFileLoader(ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        protected override bool OpenTextFileLoaderNP(ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Like the USB version, this keys on the current portMode field, not the mode argument.
        /// </summary>
        public override bool SetPortMode(PortMode_t mode, ICommunicationsContext context) {
            // FIFO for download is shorter than for generic loader
            if (portMode == PortMode_t.download) {
                currentFifoLength = downloadFifoLength;
            }
            else {
                currentFifoLength = mpeFifoLength;
            }

            return true;
        }

        private void ClosePCI(ref IntPtr port) {
            if (Win32API.INVALID_HANDLE_VALUE != port) {
                PInvoke.CloseHandle(port);
                port = Win32API.INVALID_HANDLE_VALUE;
            }
        }

        protected override void CloseMPE() {
            ClosePCI(ref mpePort);
        }

        protected override void CloseMemory() {
            ClosePCI(ref memoryPort);
        }

        protected override void CloseTextFileLoader() {
            throw new NotSupportedException();
        }

        protected override void CloseTextFileLoaderNP() {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Like ReadUSB, this always asks for the full buffer length, so the caller's
        /// bufferLength is ignored on input.
        /// </summary>
        private bool ReadPCI(IntPtr port, ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            try {
                bufferOffset = 0;
                bufferLength = buffer.Length;
                PInvoke.ReadFile(port, buffer, ref bufferLength);
            }
            catch (Exception e) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }

            if (0 == bufferLength) {
                System.Threading.Thread.Sleep(context.PollTimeoutMilliSeconds);
            }
            return true;
        }

        protected override bool ReadMPE(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            return ReadPCI(mpePort, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        protected override bool ReadTextFileLoader(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        protected override bool ReadTextFileLoaderNP(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// As with WriteUSB, success needs bytesWritten to equal the requested bufferLength.
        /// </summary>
        private bool WritePCI(IntPtr port, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            int bytesWritten = 0;
            try {
                PInvoke.WriteFile(port, buffer, bufferOffset, bufferLength, ref bytesWritten);
            }
            catch (Exception e) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                return false;
            }
            return bytesWritten == bufferLength;
        }

        protected override bool WriteMPE(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            return WritePCI(mpePort, buffer, bufferOffset, bufferLength, context);
        }

        protected override bool WriteTextFileLoader(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }

        protected override bool WriteTextFileLoaderNP(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context) {
            throw new NotSupportedException();
        }
    }

}
