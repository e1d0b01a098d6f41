using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Windows.Native
{
    /// <summary>
    /// Item id lists (PIDLs) of the shell: each id is a 16-bit size followed by data, and the
    /// list ends with a zero size. Lists made here are freed with ILFree.
    /// </summary>
    public static class PIDL
    {
        [DllImport("shell32.dll")]
        public static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll")]
        public static extern IntPtr ILClone(IntPtr pidl);

        [DllImport("shell32.dll")]
        public static extern IntPtr ILCloneFirst(IntPtr pidl);

        [DllImport("shell32.dll")]
        public static extern void ILFree(IntPtr pidl);

        /// <summary>
        /// The next id of the list, or IntPtr.Zero at the end. Points into the same memory.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ILGetNext(IntPtr pidl);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);

        /// <summary>
        /// The last id of the list. Points into the same memory.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ILFindLastID(IntPtr pidl);

        /// <summary>
        /// Cuts the last id off the list in place.
        /// </summary>
        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ILRemoveLastID(IntPtr pidl);

        /// <summary>
        /// True for no list and for an empty list (the desktop).
        /// </summary>
        public static bool IsNullOrEmpty(IntPtr pidl)
        {
            return pidl == IntPtr.Zero || Marshal.ReadInt16(pidl) == 0;
        }

        /// <summary>
        /// Writes the path of the list to the debug output (debug builds only).
        /// </summary>
        [Conditional("DEBUG")]
        public static void Dump(IntPtr pidl)
        {
            if (pidl == IntPtr.Zero)
            {
                Debug.WriteLine("PIDL: (null)");
                return;
            }
            var sb = new StringBuilder(NativeConstants.MAX_PATH);
            Debug.WriteLine("PIDL: " + (ShellAPI.SHGetPathFromIDList(pidl, sb) ? sb.ToString() : "(no path)"));
        }
    }
}
