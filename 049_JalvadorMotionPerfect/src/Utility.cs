using System.Diagnostics;
using System.Reflection;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Program-wide helpers: the program's version as the user sees it.
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// The version of this program (its file version).
        /// </summary>
        public static AppVersionInfo AppVersion { get; } = new AppVersionInfo(typeof(Utility).Assembly);

        public sealed class AppVersionInfo
        {
            internal AppVersionInfo(Assembly assembly)
            {
                System.Version version;
                try
                {
                    version = new System.Version(FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
                }
                catch (System.Exception)
                {
                    version = assembly.GetName().Version;
                }
                UIVersion = string.Format("{0}.{1}.{2}", version.Major, version.Minor, System.Math.Max(version.Build, 0));
                UIVersionWithBuildNum = string.Format("{0}.{1}", UIVersion, System.Math.Max(version.Revision, 0));
            }

            /// <summary>
            /// Major.Minor.Build, e.g. 5.6.1.
            /// </summary>
            public string UIVersion { get; private set; }

            /// <summary>
            /// Major.Minor.Build.Revision, e.g. 5.6.1.32404.
            /// </summary>
            public string UIVersionWithBuildNum { get; private set; }
        }
    }
}
