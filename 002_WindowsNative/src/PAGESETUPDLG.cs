using System;
using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Flags of PAGESETUPDLG.
    /// </summary>
    [Flags]
    public enum PSD : int
    {
        INTHOUSANDTHSOFINCHES = 0x00000004,
        MARGINS = 0x00000002,
    }

    /// <summary>
    /// The native PAGESETUPDLG structure of PageSetupDlg.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PAGESETUPDLG
    {
        public int lStructSize;
        public IntPtr hwndOwner;
        public IntPtr hDevMode;
        public IntPtr hDevNames;
        public PSD Flags;
        public POINT ptPaperSize;
        public RECT rtMinMargin;
        public RECT rtMargin;
        public IntPtr hInstance;
        public IntPtr lCustData;
        public IntPtr lpfnPageSetupHook;
        public IntPtr lpfnPagePaintHook;
        public string lpPageSetupTemplateName;
        public IntPtr hPageSetupTemplate;
    }
}
