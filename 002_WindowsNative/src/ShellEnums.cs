namespace Windows.Native
{
    using System;

    /// <summary>
    /// Special folder ids (CSIDL values).
    /// </summary>
    public enum CSIDL : int
    {
        DESKTOP = 0x0000,
        CSIDL_CONTROLS = 0x0003,
        PERSONAL = 0x0005,
        CSIDL_BITBUCKET = 0x000a,
        CSIDL_NETWORK = 0x0012,
    }

    /// <summary>
    /// Flags of SHGetFileInfo.
    /// </summary>
    [Flags]
    public enum SHGFI : uint
    {
        ICON = 0x000000100,
        DISPLAYNAME = 0x000000200,
        TYPENAME = 0x000000400,
        ATTRIBUTES = 0x000000800,
        SYSICONINDEX = 0x000004000,
        SMALLICON = 0x000000001,
        OPENICON = 0x000000002,
        PIDL = 0x000000008,
        ATTR_SPECIFIED = 0x000020000,
        OVERLAYINDEX = 0x000000040,
    }

    /// <summary>
    /// Attributes of shell items (IShellFolder.GetAttributesOf, SHFILEINFO.dwAttributes).
    /// </summary>
    [Flags]
    public enum SFGAO : uint
    {
        CANRENAME = 0x00000010,
        CANDELETE = 0x00000020,
        READONLY = 0x00040000,
        STREAM = 0x00400000,
        HASSUBFOLDER = 0x80000000,
    }

    /// <summary>
    /// Kinds of display name of IShellFolder.GetDisplayNameOf and SetNameOf.
    /// </summary>
    [Flags]
    public enum SHGNO : uint
    {
        NORMAL = 0x0000,
        FOREDITING = 0x1000,
    }

    /// <summary>
    /// What IShellFolder.EnumObjects lists.
    /// </summary>
    [Flags]
    public enum SHCONTF : uint
    {
        FOLDERS = 0x0020,
    }

    /// <summary>
    /// Flags in the high word of IShellFolder.CompareIDs' lParam.
    /// </summary>
    [Flags]
    public enum SHCIDS : uint
    {
        CANONICALONLY = 0x10000000,
    }

    /// <summary>
    /// Which path SHGetFolderPath returns.
    /// </summary>
    public enum SHGFP : uint
    {
        TYPE_CURRENT = 0,
    }

    /// <summary>
    /// Operations of SHFileOperation.
    /// </summary>
    public enum FO : uint
    {
        DELETE = 0x0003,
    }

    /// <summary>
    /// Flags of SHFileOperation.
    /// </summary>
    [Flags]
    public enum FOF : ushort
    {
        ALLOWUNDO = 0x0040,
    }

    /// <summary>
    /// Sources of change notifications for SHChangeNotifyRegister.
    /// </summary>
    [Flags]
    public enum SHCNRF : int
    {
        InterruptLevel = 0x0001,
        ShellLevel = 0x0002,
    }

    /// <summary>
    /// Shell change events.
    /// </summary>
    [Flags]
    public enum SHCNE : uint
    {
        RENAMEITEM = 0x00000001,
        CREATE = 0x00000002,
        DELETE = 0x00000004,
        MKDIR = 0x00000008,
        RMDIR = 0x00000010,
        MEDIAINSERTED = 0x00000020,
        MEDIAREMOVED = 0x00000040,
        DRIVEREMOVED = 0x00000080,
        DRIVEADD = 0x00000100,
        NETSHARE = 0x00000200,
        NETUNSHARE = 0x00000400,
        ATTRIBUTES = 0x00000800,
        UPDATEDIR = 0x00001000,
        UPDATEITEM = 0x00002000,
        UPDATEIMAGE = 0x00008000,
        DRIVEADDGUI = 0x00010000,
        RENAMEFOLDER = 0x00020000,
        ALLEVENTS = 0x7FFFFFFF,
    }

    /// <summary>
    /// System image lists of SHGetImageList.
    /// </summary>
    public enum SHIL : int
    {
        SYSSMALL = 3,
    }

    /// <summary>
    /// Drawing flags of ImageList_GetIcon; an overlay index goes in bits 8-11.
    /// </summary>
    [Flags]
    public enum ILD : uint
    {
        NORMAL = 0x00000000,
    }

    /// <summary>
    /// File attributes passed to SHGetFileInfo.
    /// </summary>
    [Flags]
    public enum FILE_ATTRIBUTE : uint
    {
        NONE = 0,
    }
}
