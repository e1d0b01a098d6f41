using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Printing;
using System.Windows.Interop;
using Windows.Native;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A simple encapsulation of the Page Setup Dialog of Windows.
    /// </summary>
    /// <remarks>
    /// <para>
    /// WPF's printing stack is still returning to Windows's native "Page Setup Dialog" which
    /// has only moderately evolved since Windows 95.
    /// </para>
    /// <para>
    /// This task is further complicated by the fact that the returned margin values are in "thousandths
    /// of inches" which led to ugly but necessary conversions between Points and thousandths of inches.
    /// However, "portrait/landscape" orientation and the "Paper Size" can still be left out in the cold; they will
    /// then automatically be taken from the Print Ticket.
    /// </para>
    /// </remarks>
    public class PageSetupDlg
    {
        /// <summary>
        /// Gets or sets the margins.
        /// </summary>
        public Thickness Margins { get; set; }
        /// <summary>
        /// Gets or sets the print queue.
        /// </summary>
        public PrintQueue Queue { get; set; }
        /// <summary>
        /// Gets or sets the print ticket.
        /// </summary>
        public PrintTicket Ticket { get; set; }

        /// <summary>
        /// Returns true only when the user confirms. Margins are updated only then, and Ticket only
        /// if a Queue is also set.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            var helper = new WindowInteropHelper(owner);
            // MARGINS makes the dialog start from rtMargin, and INTHOUSANDTHSOFINCHES fixes the
            // unit of rtMargin in both directions.
            var psd = new PAGESETUPDLG
            {
                lStructSize = Marshal.SizeOf(typeof(PAGESETUPDLG)),
                hwndOwner = helper.Handle,
                rtMargin = Margins2RECT(Margins),
                Flags = PSD.MARGINS | PSD.INTHOUSANDTHSOFINCHES,
            };

            if (Queue != null)
            {
                psd.hDevNames = NativePrintDialog.InitializeDevNames(Queue.Name);
                if (Ticket != null)
                {
                    psd.hDevMode = NativePrintDialog.InitializeDevMode(Queue.Name, Ticket);
                }
            }

            var result = ComDlg32.PageSetupDlgW(ref psd);

            if (result)
            {
                if (Queue != null)
                {
                    // The ticket is read from the device mode before the handles are freed below.
                    Ticket = NativePrintDialog.FindPrintTicket(psd.hDevMode, Queue.Name);
                }
                Margins = RECT2Margins(psd.rtMargin);
            }
            // The handles are freed after the call whether or not the user confirmed, so whatever
            // the dialog left in psd is released.
            if (psd.hDevMode != IntPtr.Zero)
                NativeMethods.GlobalFree(psd.hDevMode);

            if (psd.hDevNames != IntPtr.Zero)
                NativeMethods.GlobalFree(psd.hDevNames);

            return result;
        }

        private RECT Margins2RECT(Thickness thickness)
        {
            return new RECT
            {
                _Left = PtsToUnits(thickness.Left),
                _Right = PtsToUnits(thickness.Right),
                _Top = PtsToUnits(thickness.Top),
                _Bottom = PtsToUnits(thickness.Bottom),
            };
        }

        private Thickness RECT2Margins(RECT rect)
        {
            return new Thickness
            {
                Left = UnitsToPts(rect._Left),
                Right = UnitsToPts(rect._Right),
                Top = UnitsToPts(rect._Top),
                Bottom = UnitsToPts(rect._Bottom),
            };
        }

        /// <summary>
        /// One inch is 96 device-independent units and 1000 thousandths, so one thousandth is 0.096
        /// units. A margin of 48 becomes 500, which is half an inch. The int cast truncates, so 50
        /// becomes 520 and reads back as 49.92.
        /// </summary>
        private int PtsToUnits(double pts)
        {
            return (int)(pts / 0.096);
        }

        private double UnitsToPts(int units)
        {
            return units * 0.096;
        }
    }
}
