/*
 * Exposes a CSS path stored in application resources under CssResourceKey, both as stored and as a
 * Windows path under the main assembly folder.
 */
using System.Windows;
using System.IO;

namespace Jalvador.MotionPerfect.Themes
{
    public static class ReleaseNotes
    {

        public static ComponentResourceKey CssResourceKey = new ComponentResourceKey(typeof(ReleaseNotes), "Release_Notes_css");

        public static string CssPathRel
        {
            get
            {
                object o = App.Current.Resources[CssResourceKey];
                return o.ToString();
            }
        }

        public static string CssPath
        {
            get
            {
                object o = App.Current.Resources[CssResourceKey];
                return Path.Combine(Jalvador.AppFolders.s_MainAssemblyFolder, o.ToString().Replace('/', '\\'));
            }
        }

    }
}
