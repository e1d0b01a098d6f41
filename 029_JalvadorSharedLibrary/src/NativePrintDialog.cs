using System;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using System.Text;
using Windows.Native;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The global memory blocks (DEVNAMES, DEVMODE) that Windows' print and page setup dialogs
    /// take and give back, made from and read into WPF's print queue name and print ticket.
    /// The caller frees the handles with GlobalFree.
    /// </summary>
    internal static class NativePrintDialog
    {
        /// <summary>
        /// A DEVNAMES block naming only the device (no driver, no port): four offsets, counted in
        /// characters from the block start, then the strings.
        /// </summary>
        public static IntPtr InitializeDevNames(string printerName)
        {
            const int headerChars = 4;      // four WORD offsets take four UTF-16 characters
            var text = "\0" + printerName + "\0\0";
            byte[] strings = Encoding.Unicode.GetBytes(text);
            IntPtr handle = Kernel32.GlobalAlloc(Kernel32._GMEM_MOVEABLE | Kernel32._GMEM_ZEROINIT, (uint)(headerChars * 2 + strings.Length));
            IntPtr ptr = Kernel32.GlobalLock(handle);
            try
            {
                Marshal.WriteInt16(ptr, 0, (short)headerChars);                             // driver: ""
                Marshal.WriteInt16(ptr, 2, (short)(headerChars + 1));                         // device
                Marshal.WriteInt16(ptr, 4, (short)(headerChars + 2 + printerName.Length));    // output: ""
                Marshal.WriteInt16(ptr, 6, 0);
                Marshal.Copy(strings, 0, ptr + headerChars * 2, strings.Length);
            }
            finally
            {
                Kernel32.GlobalUnlock(handle);
            }
            return handle;
        }

        /// <summary>
        /// A DEVMODE block of the printer that holds the settings of the ticket.
        /// </summary>
        public static IntPtr InitializeDevMode(string printerName, PrintTicket ticket)
        {
            byte[] devMode;
            using (var converter = new PrintTicketConverter(printerName, PrintTicketConverter.MaxPrintSchemaVersion))
                devMode = converter.ConvertPrintTicketToDevMode(ticket, BaseDevModeType.UserDefault);
            IntPtr handle = Kernel32.GlobalAlloc(Kernel32._GMEM_MOVEABLE, (uint)devMode.Length);
            IntPtr ptr = Kernel32.GlobalLock(handle);
            try
            {
                Marshal.Copy(devMode, 0, ptr, devMode.Length);
            }
            finally
            {
                Kernel32.GlobalUnlock(handle);
            }
            return handle;
        }

        /// <summary>
        /// The print ticket of a DEVMODE block (its dmSize plus dmDriverExtra bytes); null without one.
        /// </summary>
        public static PrintTicket FindPrintTicket(IntPtr hDevMode, string printerName)
        {
            if (hDevMode == IntPtr.Zero)
                return null;
            IntPtr ptr = Kernel32.GlobalLock(hDevMode);
            byte[] devMode;
            try
            {
                // DEVMODEW: 32 characters of device name, two version WORDs, then dmSize and dmDriverExtra
                int size = (ushort)Marshal.ReadInt16(ptr, 68) + (ushort)Marshal.ReadInt16(ptr, 70);
                devMode = new byte[size];
                Marshal.Copy(ptr, devMode, 0, size);
            }
            finally
            {
                Kernel32.GlobalUnlock(hDevMode);
            }
            using (var converter = new PrintTicketConverter(printerName, PrintTicketConverter.MaxPrintSchemaVersion))
                return converter.ConvertDevModeToPrintTicket(devMode);
        }
    }
}
