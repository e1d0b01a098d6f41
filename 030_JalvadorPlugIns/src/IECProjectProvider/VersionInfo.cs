/*
 * Holds compile-time version constants: a dotted major-minor string plus separate major, minor,
 * build and revision numbers.
 */
using System;


namespace Jalvador.PlugIns.IECProjectProvider
{
    internal static class VersionInfo
    {
        public const string MPMajorDotMinor = "4.2";
        public const Int32 Major = 2;
        public const Int32 Minor = 2;
        public const Int32 Build = 1;
        public const Int32 Revision = 13718;
    }
}
