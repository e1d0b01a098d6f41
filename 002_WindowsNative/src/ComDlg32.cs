using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Entry points of comdlg32.dll.
    /// </summary>
    public static class ComDlg32
    {
        /// <summary>
        /// Shows the Page Setup dialog; true when the user pressed OK.
        /// </summary>
        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PageSetupDlgW(ref PAGESETUPDLG lppsd);
    }
}
