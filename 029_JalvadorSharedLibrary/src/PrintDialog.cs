using System;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using Windows.Native;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Windows' print dialog (PrintDlgEx) for WPF documents. Unlike WPF's own dialog it offers
    /// several page ranges and the "Selection" choice.
    /// </summary>
    public class PrintDialog
    {
        private const uint PD_SELECTION = 0x00000001;
        private const uint PD_PAGENUMS = 0x00000002;
        private const uint PD_NOSELECTION = 0x00000004;
        private const uint PD_NOPAGENUMS = 0x00000008;
        private const uint PD_USEDEVMODECOPIESANDCOLLATE = 0x00040000;
        private const uint PD_DISABLEPRINTTOFILE = 0x00080000;
        private const uint PD_NOCURRENTPAGE = 0x00800000;
        private const uint START_PAGE_GENERAL = 0xffffffff;
        private const uint PD_RESULT_PRINT = 1;
        private const uint MaxPage = 9999;

        /// <summary>
        /// PRINTDLGEX; with 32 bits every field takes 4 bytes, so the default packing matches the
        /// byte packing of commdlg.h there and the natural one with 64 bits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTDLGEX
        {
            public int lStructSize;
            public IntPtr hwndOwner;
            public IntPtr hDevMode;
            public IntPtr hDevNames;
            public IntPtr hDC;
            public uint Flags;
            public uint Flags2;
            public uint ExclusionFlags;
            public uint nPageRanges;
            public uint nMaxPageRanges;
            public IntPtr lpPageRanges;
            public uint nMinPage;
            public uint nMaxPage;
            public uint nCopies;
            public IntPtr hInstance;
            public IntPtr lpPrintTemplateName;
            public IntPtr lpCallback;
            public uint nPropertyPages;
            public IntPtr lphPropertyPages;
            public uint nStartPage;
            public uint dwResultAction;
        }

        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode)]
        private static extern int PrintDlgEx(ref PRINTDLGEX lppd);

        private int _maxPageRanges = 1;

        public PageRangeSelection PageRangeSelection { get; set; }

        public bool UserPageRangeEnabled { get; set; }

        /// <summary>
        /// How many page ranges the user may type; at least 1.
        /// </summary>
        public int MaxPageRanges
        {
            get { return _maxPageRanges; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(value), Localizable.StrMaxPageRangesShouldBeAtLeast1);
                _maxPageRanges = value;
            }
        }

        /// <summary>
        /// The printer; null means the default printer. After the dialog, the one chosen.
        /// </summary>
        public PrintQueue PrintQueue { get; set; }

        public PrintTicket PrintTicket { get; set; }

        /// <summary>
        /// The user chose to print the selection (only offered when <see cref="PrintSelectionEnabled"/>).
        /// </summary>
        public bool PrintSelection { get; set; }

        public bool PrintSelectionEnabled { get; set; }

        /// <summary>
        /// The page ranges typed in the dialog, when <see cref="PageRangeSelection"/> is UserPages.
        /// </summary>
        public PageRange[] PageRanges { get; private set; } = new PageRange[0];

        /// <summary>
        /// True when the user pressed Print; the printer, ticket, selection and page ranges are
        /// then those chosen.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            var queue = PrintQueue ?? LocalPrintServer.GetDefaultPrintQueue();
            IntPtr ranges = Marshal.AllocHGlobal(8 * MaxPageRanges);
            var pd = new PRINTDLGEX
            {
                lStructSize = Marshal.SizeOf(typeof(PRINTDLGEX)),
                hwndOwner = owner != null ? new WindowInteropHelper(owner).Handle : System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle,
                hDevNames = NativePrintDialog.InitializeDevNames(queue.FullName),
                hDevMode = PrintTicket != null ? NativePrintDialog.InitializeDevMode(queue.FullName, PrintTicket) : IntPtr.Zero,
                Flags = PD_USEDEVMODECOPIESANDCOLLATE | PD_DISABLEPRINTTOFILE | PD_NOCURRENTPAGE,
                nMaxPageRanges = (uint)MaxPageRanges,
                lpPageRanges = ranges,
                nMinPage = 1,
                nMaxPage = MaxPage,
                nCopies = 1,
                nStartPage = START_PAGE_GENERAL,
            };
            if (!UserPageRangeEnabled)
                pd.Flags |= PD_NOPAGENUMS;
            if (!PrintSelectionEnabled)
                pd.Flags |= PD_NOSELECTION;
            if (PrintSelection && PrintSelectionEnabled)
                pd.Flags |= PD_SELECTION;
            else if (PageRangeSelection == PageRangeSelection.UserPages && UserPageRangeEnabled)
            {
                pd.Flags |= PD_PAGENUMS;
                // the ranges of the last time are offered again
                pd.nPageRanges = (uint)Math.Min(PageRanges.Length, MaxPageRanges);
                for (int i = 0; i < pd.nPageRanges; i++)
                {
                    Marshal.WriteInt32(ranges, 8 * i, PageRanges[i].PageFrom);
                    Marshal.WriteInt32(ranges, 8 * i + 4, PageRanges[i].PageTo);
                }
            }

            try
            {
                int hr = PrintDlgEx(ref pd);
                if (hr != 0)
                    Marshal.ThrowExceptionForHR(hr);
                if (pd.dwResultAction != PD_RESULT_PRINT)
                    return false;

                string printerName = GetDeviceName(pd.hDevNames) ?? queue.FullName;
                PrintQueue = FindPrintQueue(printerName) ?? queue;
                PrintTicket = NativePrintDialog.FindPrintTicket(pd.hDevMode, printerName) ?? PrintTicket;
                PrintSelection = (pd.Flags & PD_SELECTION) != 0;
                PageRangeSelection = (pd.Flags & PD_PAGENUMS) != 0 ? PageRangeSelection.UserPages : PageRangeSelection.AllPages;
                PageRanges = Enumerable.Range(0, (int)pd.nPageRanges)
                    .Select(i => new PageRange(Marshal.ReadInt32(ranges, 8 * i), Marshal.ReadInt32(ranges, 8 * i + 4)))
                    .ToArray();
                return true;
            }
            finally
            {
                if (pd.hDevMode != IntPtr.Zero)
                    NativeMethods.GlobalFree(pd.hDevMode);
                if (pd.hDevNames != IntPtr.Zero)
                    NativeMethods.GlobalFree(pd.hDevNames);
                Marshal.FreeHGlobal(ranges);
            }
        }

        /// <summary>
        /// Prints the pages on <see cref="PrintQueue"/> (or the default printer) with <see cref="PrintTicket"/>,
        /// as a job named by description.
        /// </summary>
        public void PrintDocument(DocumentPaginator documentPaginator, string description)
        {
            var queue = PrintQueue ?? LocalPrintServer.GetDefaultPrintQueue();
            queue.CurrentJobSettings.Description = description;
            var writer = System.Printing.PrintQueue.CreateXpsDocumentWriter(queue);
            writer.Write(documentPaginator, PrintTicket);
        }

        private static string GetDeviceName(IntPtr hDevNames)
        {
            if (hDevNames == IntPtr.Zero)
                return null;
            IntPtr ptr = Kernel32.GlobalLock(hDevNames);
            try
            {
                // DEVNAMES: wDriverOffset, wDeviceOffset, ... counted in characters
                int deviceOffset = (ushort)Marshal.ReadInt16(ptr, 2);
                return Marshal.PtrToStringUni(ptr + deviceOffset * 2);
            }
            finally
            {
                Kernel32.GlobalUnlock(hDevNames);
            }
        }

        private static PrintQueue FindPrintQueue(string printerName)
        {
            return new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                .FirstOrDefault(q => string.Equals(q.FullName, printerName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
