using System.Windows;
using System.Reflection;

[assembly: AssemblyCompany("Jalvador Motion Technology Ltd")]
[assembly: AssemblyProduct("MPiPC Developer 4.4")]
[assembly: AssemblyCopyright("Copyright © Jalvador Motion Technology Ltd 2020")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("2.4.1.0")]

namespace Jalvador
{
    namespace DrivesLib
    {
        static class VersionInfo
        {
            /// <summary>
            /// Independent of Major and Minor below, so changing those leaves this string as it is.
            /// </summary>
            public const string MPMajorDotMinor = "4.4";

            // The numberic version number.
            public const int Major = 2;
            /// <summary>
            /// With Major above, these mirror the first three parts of AssemblyVersion and must
            /// change with it.
            /// </summary>
            public const int Minor = 4;
            public const int Build = 1;
            public const int Revision = 19166;
            public const bool IsOfficial = true;

            // The time at which the build was performed in UTC:
            public const int BuildYear = 2020;
            public const int BuildMonth = 2;
            public const int BuildDay = 24;
            public const int BuildHour = 1;
            /// <summary>
            /// The seconds count below must describe the same UTC instant as these fields.
            /// </summary>
            public const int BuildMinute = 3;

            // As above, as seconds since Epoch (Midnight on 1st January 1970)
            public const long BuildSecondsSince1970UTC = 1582549412;
        }
    }
}
