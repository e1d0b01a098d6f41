namespace Windows.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Result of SHGetFileInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public SFGAO dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NativeConstants.MAX_PATH)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    /// <summary>
    /// A display name returned by IShellFolder.GetDisplayNameOf; read it with StrRetToStr. The
    /// union after uType (a string pointer, an offset or 260 chars) is kept only as room, laid
    /// out as on 64-bit (pointer at 8), which also covers 32-bit.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 272)]
    public struct STRRET
    {
        [FieldOffset(0)]
        public uint uType;
    }

    /// <summary>
    /// The two item ids that a shell change notification message points to (wParam).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHNOTIFYSTRUCT
    {
        public IntPtr dwItem1;
        public IntPtr dwItem2;
    }

    /// <summary>
    /// One folder watched by SHChangeNotifyRegister.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHChangeNotifyEntry
    {
        public IntPtr pIdl;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Recursively;

        public SHChangeNotifyEntry(IntPtr pidl, bool recursively)
        {
            pIdl = pidl;
            Recursively = recursively;
        }
    }

    /// <summary>
    /// A file operation for SHFileOperation. pFrom and pTo end with two null characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEOPSTRUCT
    {
        public IntPtr hwnd;
        public FO wFunc;
        public string pFrom;
        public string pTo;
        public FOF fFlags;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fAnyOperationsAborted;
        public IntPtr hNameMappings;
        public string lpszProgressTitle;
    }
}
