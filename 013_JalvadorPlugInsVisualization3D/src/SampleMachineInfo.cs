/*
 * Describes a sample machine by a required name and file and an optional known model id.
 */
using System;

namespace Jalvador.PlugIns.Visualization3D
{
    internal class SampleMachineInfo
    {
        public string Name { get; private set; }
        public string File { get; private set; }

        public string KnownModelId { get; private set; }

        /// <summary>
        /// A case-insensitive ordinal comparison. It returns false when either side is null, so a
        /// sample with no model id never matches.
        /// </summary>
        public bool MatchModelId(string to) => KnownModelId != null && to != null && KnownModelId.Equals(to, StringComparison.OrdinalIgnoreCase);

        public SampleMachineInfo(string name, string file, string knownModelId)
        {
            // Whitespace-only values are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name");
            }

            if (string.IsNullOrWhiteSpace(file))
            {
                throw new ArgumentException("file");
            }

            Name = name;
            File = file;
            KnownModelId = knownModelId;
        }
    }
}
