using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Moves an IEC project between its item file in the motion project (FileNameAndPath) and the
    /// folder it is edited in (IECProjectPath). The item file is this build's own format: the
    /// four bytes "IEC1", a byte of flags (1: the program sources were stripped, 2: the project
    /// was compiled), then a zip archive of the folder's files.
    /// </summary>
    public static class ProjectIO
    {
        private static readonly byte[] s_magic = Encoding.ASCII.GetBytes("IEC1");
        private const byte FLAG_SOURCES_STRIPPED = 1;
        private const byte FLAG_COMPILED = 2;

        /// <summary>
        /// Marks a folder whose program sources were stripped (this build's own file name).
        /// </summary>
        private const string StrippedMarkerFile = "Sources.stripped";

        /// <summary>
        /// Makes the empty folder a new project is created in.
        /// </summary>
        public static void CreateContent(IECContainer container)
        {
            string folder = container.IECProjectPath;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Writes the project's item file into the folder given, from the files of the project's
        /// folder.
        /// </summary>
        public static void PackContent(string folder, IECContainer container)
        {
            string source = container.IECProjectPath;
            if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
                return;
            byte flags = 0;
            if (File.Exists(Path.Combine(source, StrippedMarkerFile)))
                flags |= FLAG_SOURCES_STRIPPED;
            if (!Cmp.NeedBuild(source, 0))
                flags |= FLAG_COMPILED;
            Directory.CreateDirectory(folder);
            Write(Path.Combine(folder, container.FileName), flags, Zip(source));
            container.FileNeedsZipping = false;
        }

        /// <summary>
        /// Unpacks the project's item file into the project's folder; false when there is no item
        /// file.
        /// </summary>
        public static bool ExtractContent(IECContainer container)
        {
            string file = container.FileNameAndPath;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return false;
            bool excludeSource, isCompiled;
            byte[] content;
            DbgReadContent(file, out excludeSource, out isCompiled, out content);
            string folder = container.IECProjectPath;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            using (ZipArchive zip = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                    if (!target.StartsWith(Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
            return true;
        }

        /// <summary>
        /// True when the project's program sources were stripped (read from the folder when the
        /// project is loaded, from its item file otherwise).
        /// </summary>
        public static bool IsSourceStripped(IECContainer container)
        {
            if (container.IsContentLoaded)
                return File.Exists(Path.Combine(container.IECProjectPath, StrippedMarkerFile));
            string file = container.FileNameAndPath;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return false;
            bool excludeSource, isCompiled;
            byte[] content;
            DbgReadContent(file, out excludeSource, out isCompiled, out content);
            return excludeSource;
        }

        /// <summary>
        /// Deletes the code files of the project's programs (its application and database stay)
        /// and writes its item file again.
        /// </summary>
        public static void StripSources(IECContainer container)
        {
            foreach (IECObjectPOU program in container.Programs.ToList())
                DeleteFileObjectNoExceptions(program.GetProgramPath());
            File.WriteAllText(Path.Combine(container.IECProjectPath, StrippedMarkerFile), string.Empty);
            PackContent(container.ProjectFolder, container);
        }

        /// <summary>
        /// Deletes a file or folder; a failure is ignored.
        /// </summary>
        public static void DeleteFileObjectNoExceptions(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return;
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads an item file: its flags and its zip archive. Throws for a file of another format.
        /// </summary>
        public static void DbgReadContent(string path, out bool excludeSource, out bool isCompiled, out byte[] content)
        {
            byte[] data = File.ReadAllBytes(path);
            if (data.Length < s_magic.Length + 1 || !data.Take(s_magic.Length).SequenceEqual(s_magic))
                throw new InvalidDataException(string.Format(Properties.Localizable.StrIECFiles + ": {0}", path));
            byte flags = data[s_magic.Length];
            excludeSource = (flags & FLAG_SOURCES_STRIPPED) != 0;
            isCompiled = (flags & FLAG_COMPILED) != 0;
            content = data.Skip(s_magic.Length + 1).ToArray();
        }

        /// <summary>
        /// Writes an item file around a zip archive, with no flags.
        /// </summary>
        public static void DbgPackContent(string path, byte[] content)
        {
            Write(path, 0, content);
        }

        private static void Write(string path, byte flags, byte[] zip)
        {
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                file.Write(s_magic, 0, s_magic.Length);
                file.WriteByte(flags);
                file.Write(zip, 0, zip.Length);
            }
        }

        private static byte[] Zip(string folder)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string name = file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/');
                        zip.CreateEntryFromFile(file, name);
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
