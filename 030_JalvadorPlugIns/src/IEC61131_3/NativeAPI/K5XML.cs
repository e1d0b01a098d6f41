using System;
using System.Runtime.InteropServices;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Receives window messages from the native module.
    /// </summary>
    public delegate void WndProcCallback(UInt32 msg, IntPtr wParam, IntPtr lParam);

    public static class Xml
    {
        /// <summary>
        /// Format is K5 cf file
        /// </summary>
        public const uint K5XML_K5 = 0;

        /// <summary>
        /// Operation was successful
        /// </summary>
        public const uint K5XML_OK = 0;
        /// <summary>
        /// When the project passed is not valid
        /// </summary>
        public const uint K5XMLERR_BADPROJECT = 1;
        /// <summary>
        /// When the export file could not be saved
        /// </summary>
        public const uint K5XMLERR_CANTWRITEFILE = 2;
        /// <summary>
        /// When the import function returns failure
        /// </summary>
        public const uint K5XMLERR_CANTIMPORT = 3;

        /// <summary>
        /// Always overwrite the destination object
        /// </summary>
        public const uint K5XMLIMPORT_ALWAYSOVERWRITE = 0x10;

        /// <summary>
        /// Cdecl with wide strings. The return value is K5XML_OK or one of the K5XMLERR codes.
        /// </summary>
        [DllImport("K5XML.dll", EntryPoint = "K5XML_MergeProjectW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint MergeProject(
                                               [MarshalAs(UnmanagedType.LPWStr)] string szProjectPath,
                                               [MarshalAs(UnmanagedType.LPWStr)] string szImportFile,
                                               IntPtr hwndParent,
                                               uint dwFormat,
                                               uint dwOptions);
    }
}
