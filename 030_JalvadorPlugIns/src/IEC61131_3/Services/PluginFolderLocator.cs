/*
 * Returns the folder that contains the executing plugin assembly and remembers it after the first
 * call.
 */
using System.Reflection;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class PluginFolderLocator
    {
        public string Path
        {
            get
            {
                if (!string.IsNullOrEmpty(_pluginLocationFolder))
                {
                    return _pluginLocationFolder;
                }
                var path = Assembly.GetExecutingAssembly().Location;
                // Everything from the last backslash on is dropped, so x\y\p.dll gives x\y; a path
                // without one is kept whole, and an empty location is recomputed on every call.
                var idx = path.LastIndexOf('\\');
                if (idx >= 0)
                {
                    path = path.Substring(0, idx);
                }
                _pluginLocationFolder = path;
                return _pluginLocationFolder;
            }
        }
        private string _pluginLocationFolder = string.Empty;
    }
}
