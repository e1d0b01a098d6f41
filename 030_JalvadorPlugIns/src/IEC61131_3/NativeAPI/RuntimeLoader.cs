using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// Loads the IEC engine's native libraries (its editors and the XML merge, which the views call
    /// through DllImport) from the plug-in's folder, so that their first calls find them. A library
    /// that cannot be loaded is reported in the program's log; the plug-in goes on without it.
    /// </summary>
    internal static class RuntimeLoader
    {
        private static readonly string[] s_libraries =
        {
            "W5EditST.dll", "W5EditLD.dll", "W5EditFFLD.dll", "W5EditSFC.dll", "W5EditFBD.dll", "W5EditTL.dll", "K5XML.dll"
        };

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        public static void LoadRuntime()
        {
            string folder = ServiceManager.GetService<PluginFolderLocator>().Path;
            string[] missing = s_libraries.Where(name => !Load(Path.Combine(folder, name))).ToArray();
            if (missing.Length > 0)
                Logger.LogMessage(LogMessageType.Error, Localizable.FailedToLoadCALRATRARuntime + ": " + string.Join(", ", missing));
        }

        private static bool Load(string path)
        {
            try
            {
                return LoadLibrary(path) != IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                // no kernel32: not Windows
                return false;
            }
        }
    }
}
