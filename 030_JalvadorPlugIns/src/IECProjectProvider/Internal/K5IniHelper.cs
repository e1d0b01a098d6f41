/*
 * Wraps functions exported by K5INIHelper.dll in internal static methods that pass strings as
 * Unicode with the stdcall convention. Most methods return the native uint code unchanged. The two
 * project-setting methods work only on an IECProject whose content is loaded, and address the
 * settings by its IECProjectPath.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    public class K5IniHelper
    {
        #region DllImport

        [DllImport("K5INIHelper.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint K5_Install_K5ROOT(IntPtr unused);


        [DllImport("K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint K5_ChangeLanguage(string language, string languageExtension);

        [DllImport("K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint K5_GetDataPath(StringBuilder path);

        [DllImport("K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint K5_WriteProjectSetting(string projectPath, string section, string name, string value);

        [DllImport("K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint K5_ReadProjectSetting(string projectPath, string section, string name, StringBuilder value);

        [DllImport("K5INIHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint K5_UnInstall_K5ROOT(IntPtr unused);
        #endregion DllImport

        internal static uint Install_K5ROOT()
        {
            // The native parameter receives IntPtr.Zero.
            return K5_Install_K5ROOT(IntPtr.Zero);
        }

        internal static uint ChangeLanguage(string language, string languageExtension)
        {
            return K5_ChangeLanguage(language, languageExtension);
        }

        internal static uint GetDataPath(StringBuilder path)
        {
            // The native side writes into the caller's StringBuilder, so the caller must size its
            // capacity.
            return K5_GetDataPath(path);
        }

        internal static uint WriteProjectSetting(IECProject project, string section, string name, object value)
        {
            // If the project content is not loaded, nothing is written and 0 is returned without
            // calling native code.
            if (project.IsContentLoaded)
            {
                // The value is converted with ToString(), so it must not be null; for example, the
                // int 5 is written as "5".
                return K5_WriteProjectSetting(project.IECProjectPath, section, name, value.ToString());
            }
            return 0;
        }

        internal static uint ReadProjectSetting(IECProject project, string section, string name, ref string value)
        {
            // The value is reset first, so the caller gets an empty string when the project is not
            // loaded.
            value = String.Empty;
            if (project.IsContentLoaded)
            {
                StringBuilder ret = new StringBuilder(260);
                // The native return code is discarded; this method returns 0 on both paths.
                K5_ReadProjectSetting(project.IECProjectPath, section, name, ret);
                value = ret.ToString();
            }
            return 0;
        }


        internal static uint UnInstall_K5ROOT()
        {
            // As with installing, the native parameter receives IntPtr.Zero.
            return K5_UnInstall_K5ROOT(IntPtr.Zero);
        }
    }
}
