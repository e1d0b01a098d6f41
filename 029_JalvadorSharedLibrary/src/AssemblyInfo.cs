using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Name, version and build time of a module, as the About box lists them. A dependency is an
    /// assembly listed under the plug-in that brings it.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(string moduleName, string version, DateTime? builtOn, bool isThirdParty)
        {
            ModuleName = moduleName ?? string.Empty;
            Version = version ?? string.Empty;
            BuiltOn = builtOn;
            IsDependency = isThirdParty;
        }

        /// <summary>
        /// The version is the file version when the assembly has one, else its assembly version;
        /// the build time is read from the file's PE header.
        /// </summary>
        public AssemblyInfo(Assembly assembly, bool isThirdParty)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            ModuleName = assembly.GetName().Name;
            string location = null;
            try { location = assembly.Location; } catch (NotSupportedException) { }
            string version = null;
            if (!string.IsNullOrEmpty(location) && File.Exists(location))
            {
                version = FileVersionInfo.GetVersionInfo(location).FileVersion;
                BuiltOn = RetrieveLinkerTimestamp(location);
            }
            Version = string.IsNullOrEmpty(version) ? assembly.GetName().Version.ToString() : version;
            IsDependency = isThirdParty;
        }

        public AssemblyInfo(Type typeInAssembly, bool isThirdParty)
            : this(typeInAssembly.Assembly, isThirdParty)
        {
        }

        public string ModuleName { get; private set; }
        public string Version { get; private set; }
        public DateTime? BuiltOn { get; private set; }
        public bool IsDependency { get; private set; }

        /// <summary>
        /// Reads the link time from the PE header of the file (seconds since 1970, UTC) and gives
        /// it in local time; null when the file can't be read or is no PE file.
        /// </summary>
        public static DateTime? RetrieveLinkerTimestamp(string filePath)
        {
            const int peHeaderOffset = 60;
            const int linkerTimestampOffset = 8;
            try
            {
                var buffer = new byte[2048];
                int read;
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    read = stream.Read(buffer, 0, buffer.Length);
                if (read < peHeaderOffset + 4)
                    return null;
                int peHeader = BitConverter.ToInt32(buffer, peHeaderOffset);
                if (peHeader < 0 || peHeader + linkerTimestampOffset + 4 > read
                    || buffer[peHeader] != 'P' || buffer[peHeader + 1] != 'E')
                    return null;
                int secondsSince1970 = BitConverter.ToInt32(buffer, peHeader + linkerTimestampOffset);
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970).ToLocalTime();
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
