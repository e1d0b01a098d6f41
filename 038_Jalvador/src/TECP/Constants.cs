using System;
using Jalvador.SharedCode;

namespace Jalvador.TECP
{
    /// <summary>
    /// Version numbers the engine reports to the controller in the 'IN' message and compares
    /// against a design's version. They are the engine numbers of VersionInfo.
    /// </summary>
    public static class Constants
    {
        public static readonly int ENGINE_VERSION_MAJOR = VersionInfo.EngineMajorInt;
        public static readonly int ENGINE_VERSION_MINOR = VersionInfo.EngineMinorInt;
        public static readonly int ENGINE_VERSION_BUILD = VersionInfo.BuildInt;
        public static readonly int ENGINE_VERSION_REVISION = VersionInfo.RevisionInt;

        /// <summary>
        /// Size of a message header: length, message id, two command letters, version, item count.
        /// </summary>
        public const int HEADER_SIZE = 12;

        /// <summary>
        /// Largest payload (everything after the header) a message may carry.
        /// </summary>
        public const int MAX_PAYLOAD = 5000;

        /// <summary>
        /// Largest block of file contents carried by one DF_RAW item, leaving room in the payload
        /// for the other items of a file transfer message.
        /// </summary>
        public const int RAW_BLOCK_SIZE = 4096;

        /// <summary>
        /// Number of records made for a list whose record count is open-ended (maximum -1).
        /// </summary>
        public const int DEFAULT_LIST_RECORDS = 64;
    }
}
