/*
 * Watches one directory, not its subfolders, for Windows CE shell change notifications and raises
 * them as .NET events. The constructor calls Register, which creates the directory if it is
 * missing and registers this message window's Hwnd with aygshell for the all-events mask. The
 * shell then sends WM_FILECHANGEINFO messages whose LParam points to a FILECHANGENOTIFY block.
 * WndProc copies that block, picks Created, Deleted, Changed or Renamed from its event id, passes
 * the item path as a Unicode string, and frees the block. Deregister stops delivery to this
 * window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;

namespace Jalvador.HMI.Support
{
    public class DirectoryWatcher : MessageWindow
    {
        #region Events raised when a directory is changed
        #region DirectoryChangeHandler + DirectoryChangeArgs
        /// <summary>
        /// Every event uses this signature, and its only payload is the item path.
        /// </summary>
        public delegate void DirectoryChangeHandler(DirectoryChangeArgs e);

        public class DirectoryChangeArgs
        {
            /// <summary>
            /// This is the string read from the notification's item pointer: dwItem1 for most
            /// events, dwItem2 for renames.
            /// </summary>
            public string Name { get; private set; }

            public DirectoryChangeArgs(string Name)
            {
                this.Name = Name;
            }
        }
        #endregion

        public event DirectoryChangeHandler Changed;

        public event DirectoryChangeHandler Created;

        public event DirectoryChangeHandler Renamed;

        public event DirectoryChangeHandler Deleted;
        #endregion

        #region Windows Messaging
        protected override void WndProc(ref Message m)
        {
            // Only the shell's change message is handled here; every other message goes to the
            // base MessageWindow handler.
            if (m.Msg == WM_FILECHANGEINFO)
            {
                // file changed
                FILECHANGENOTIFY fcn = (FILECHANGENOTIFY)
                    Marshal.PtrToStructure(m.LParam,
                    typeof(FILECHANGENOTIFY));

                // Registration asks for all events, so filtering happens in this switch. An id
                // that matches no case, such as SHCNE_MKDIR, raises nothing but still reaches the
                // free call below.
                uint eventId = fcn.fci.wEventId;

                switch (eventId)
                {
                    case SHCNE_CREATE:
                        {
                            // The null check means no string is built when nobody subscribes.
                            // lock(this) runs handlers one at a time against any other code that
                            // locks the watcher.
                            if (Created != null)
                                lock (this)
                                    Created(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem1)));
                            break;
                        }

                    case SHCNE_DELETE:
                        {
                            if (Deleted != null)
                                lock (this)
                                    Deleted(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem1)));
                            break;
                        }

                    case SHCNE_ATTRIBUTES:
                    // Attribute changes and item updates both surface as Changed.
                    case SHCNE_UPDATEITEM:
                        {
                            if (Changed != null)
                                lock (this)
                                    Changed(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem1)));
                            break;
                        }

                    case SHCNE_RENAMEITEM:
                        {
                            // For a rename the path is read from the second item, which carries
                            // the new name, and not from dwItem1.
                            if (Renamed != null)
                                lock (this)
                                    Renamed(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem2)));
                            break;
                        }
                }

                // This runs after the switch on every path through it, including ids that raise no
                // event. PtrToStringUni has already copied any path into a managed string.
                SHChangeNotifyFree(m.LParam);
            }
            else
            {
                base.WndProc(ref m);
            }
        }
        #endregion

        #region External functions and constants
        // from WinUser.h
        internal const uint WM_APP = 0x8000;

        // from ShellAPI.h

        internal const uint WM_FILECHANGEINFO = WM_APP + 0x101;

        internal const uint SHCNF_IDLIST = 0x00000000;  // LPITEMIDLIST
        internal const uint SHCNF_PATH = 0x00000001;  // path name
        internal const uint SHCNF_PRINTER = 0x00000002;  // printer friendly name
        internal const uint SHCNF_DWORD = 0x00000003;  // UINT_32
        internal const uint SHCNF_TYPE = 0x000000FF;
        internal const uint SHCNF_FLUSH = 0x00001000;
        internal const uint SHCNF_FLUSHNOWAIT = 0x00002000;

        // from shlobj.h

        internal const uint SHCNE_RENAME = 0x00000001;
        /// <summary>
        /// wEventId is compared with these values for exact equality, so an id with several bits
        /// set matches no case.
        /// </summary>
        internal const uint SHCNE_RENAMEITEM = 0x00000001;
        internal const uint SHCNE_CREATE = 0x00000002;
        internal const uint SHCNE_DELETE = 0x00000004;
        internal const uint SHCNE_MKDIR = 0x00000008;
        internal const uint SHCNE_RMDIR = 0x00000010;
        internal const uint SHCNE_MEDIAINSERTED = 0x00000020;
        internal const uint SHCNE_MEDIAREMOVED = 0x00000040;
        internal const uint SHCNE_DRIVEREMOVED = 0x00000080;
        internal const uint SHCNE_DRIVEADD = 0x00000100;
        internal const uint SHCNE_NETSHARE = 0x00000200;
        internal const uint SHCNE_NETUNSHARE = 0x00000400;
        internal const uint SHCNE_ATTRIBUTES = 0x00000800;
        internal const uint SHCNE_UPDATEDIR = 0x00001000;
        internal const uint SHCNE_UPDATEITEM = 0x00002000;
        internal const uint SHCNE_SERVERDISCONNECT = 0x00004000;
        internal const uint SHCNE_UPDATEIMAGE = 0x00008000;
        internal const uint SHCNE_DRIVEADDGUI = 0x00010000;
        internal const uint SHCNE_RENAMEFOLDER = 0x00020000;
        internal const uint SHCNE_ASSOCCHANGED = 0x08000000;
        internal const uint SHCNE_DISKEVENTS = 0x0002381F;
        internal const uint SHCNE_GLOBALEVENTS = 0x0C0581E0;
        internal const uint SHCNE_ALLEVENTS = 0x7FFFFFFF;
        internal const uint SHCNE_INTERRUPT = 0x80000000;

        // Structs

        // From ShellAPI.h

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FILECHANGEINFO
        {
            /// <summary>
            /// The fields are laid out sequentially to match the native block. dwItem1 and dwItem2
            /// hold pointers as 32-bit values, which WndProc casts to IntPtr to read the strings.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public uint wEventId;
            [MarshalAs(UnmanagedType.U4)]
            public uint uFlags;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwItem1;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwItem2;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwAttributes;
            public FILETIME ftModified;
            [MarshalAs(UnmanagedType.U4)]
            public uint nFileSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FILECHANGENOTIFY
        {
            /// <summary>
            /// The reference count comes before the change info, so fci starts one 32-bit field
            /// into the block that LParam points to.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint dwRefCount;
            public FILECHANGEINFO fci;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FILETIME
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwLowDateTime;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwHighDateTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SHChangeNotifyEntry
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwEventMask;
            /// <summary>
            /// The directory is marshalled as a pointer to a platform string for the register call.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszWatchDir;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fRecursive;
        }

        // Dll functions
        [DllImport("aygshell.dll")]
        internal extern static bool SHChangeNotifyRegister(IntPtr hwnd, ref SHChangeNotifyEntry pshcne);

        [DllImport("aygshell.dll")]
        internal extern static bool SHChangeNotifyDeregister(IntPtr hwnd);

        [DllImport("aygshell.dll")]
        internal extern static void SHChangeNotifyFree(IntPtr pfcn);
        #endregion

        #region Constructors
        /// <summary>
        /// Registration happens immediately, using this window's Hwnd. A failure there throws out
        /// of the constructor.
        /// </summary>
        public DirectoryWatcher(string path)
        {
            this.Register(path);
        }
        #endregion

        #region Registration and deregistration
        /// <summary>
        /// Registers the Directory Watcher for watching the given path
        /// </summary>
        /// <param name="path">Path of directory to watch</param>
        public void Register(string path)
        {
            // Creating a missing directory lets registration succeed for a path that did not exist
            // yet.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            SHChangeNotifyEntry shcne = new SHChangeNotifyEntry();
            shcne.dwEventMask = DirectoryWatcher.SHCNE_ALLEVENTS;
            shcne.pszWatchDir = path;
            // Not recursive: only entries directly inside path are reported.
            shcne.fRecursive = false;

            // A false return becomes a general Exception that names the path.
            if (!SHChangeNotifyRegister(Hwnd, ref shcne))
            {
                throw new Exception(String.Format("Error registering change notification on directory {0}", path));
            }
        }

        /// <summary>
        /// Deregisters the Directory Watcher from watching the given path
        /// </summary>
        public void Deregister()
        {
            // The return value is ignored, and no more change messages are requested for this
            // Hwnd.
            SHChangeNotifyDeregister(Hwnd);
        }
        #endregion
    }
}
