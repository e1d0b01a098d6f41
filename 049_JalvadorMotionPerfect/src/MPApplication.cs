using System;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Facts about the program itself, as its windows show them.
    /// </summary>
    public static class MPApplication
    {
        /// <summary>
        /// The program's version as "major.minor" (from the assembly version), for titles.
        /// </summary>
        public static string ProductVersionMajorMinorString
        {
            get
            {
                Version version = typeof(MPApplication).Assembly.GetName().Version;
                return string.Format("{0}.{1}", version.Major, version.Minor);
            }
        }
    }
}
