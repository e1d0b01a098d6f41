using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Windows.Native
{
    /// <summary>
    /// Entry points of shell32.dll (and the shell helpers of shlwapi, comctl32 and user32 that go
    /// with them): special folders, item ids, file info and icons, change notification, file
    /// operations, ShellExecute.
    /// </summary>
    public static class ShellAPI
    {
        /// <summary>
        /// nShowCmd values of ShellExecute.
        /// </summary>
        public enum ShowCommands : int
        {
            SW_SHOWNORMAL = 1,
        }

        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
        public static Guid IID_IImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");

        public static Guid FOLDERID_Profile = new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173");
        public static Guid FOLDERID_Public = new Guid("DFDF76A2-C82A-4D63-906A-5644AC457385");
        public static Guid FOLDERID_UsersFiles = new Guid("F3CE0F7C-4901-4ACC-8648-D5D44B04EF8F");

        /// <summary>
        /// Size of SHFILEINFO, passed as cbFileInfo to SHGetFileInfo.
        /// </summary>
        public static readonly uint cbFileInfo = (uint)Marshal.SizeOf(typeof(SHFILEINFO));

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        [DllImport("shell32.dll")]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, CSIDL nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, CSIDL nFolder, IntPtr hToken, SHGFP dwFlags, StringBuilder pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("shell32.dll")]
        public static extern int SHGetKnownFolderIDList(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] out string ppszPath);

        /// <summary>
        /// Turns a simple item id (as from a change notification) into a full one of the folder.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetRealIDL(IShellFolder psf, IntPtr pidlSimple, out IntPtr ppidlReal);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHSimpleIDListFromPath(string pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(IntPtr pidl, FILE_ATTRIBUTE dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// Returns a Win32 error code; 0 on success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHCreateDirectory(IntPtr hwnd, string pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// Returns the registration id (0 on failure) for SHChangeNotifyDeregister.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern uint SHChangeNotifyRegister(IntPtr hwnd, SHCNRF fSources, SHCNE fEvents, uint wMsg, int cEntries,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] SHChangeNotifyEntry[] pshcne);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SHChangeNotifyDeregister(uint ulID);

        /// <summary>
        /// Fills the system image list; exported by ordinal only.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#660")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FileIconInit([MarshalAs(UnmanagedType.Bool)] bool fRestoreCache);

        [DllImport("shell32.dll")]
        public static extern int SHGetImageList(SHIL iImageList, ref Guid riid, out IntPtr ppv);

        [DllImport("comctl32.dll")]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, ILD flags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Reads a STRRET into a string and frees what the STRRET held.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrRetToStr(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] out string ppsz);
    }
}
