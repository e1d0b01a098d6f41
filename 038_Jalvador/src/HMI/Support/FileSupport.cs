using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// The file functions of the expression language (lcEnumFolders, lcLoadFile, lcUrp... ) on
    /// the HMI's flash folder. A "project" is a folder of program files; loading sends files to the
    /// controller, saving fetches them from it. Each returns "" on success or the error text, and
    /// the Enum functions return the names found separated by ListSeparator.
    /// </summary>
    internal static class FileSupport
    {
        public const char ListSeparator = ',';
        const string ProgramFilter = "*.bas";

        static string Combine(string root, params string[] parts)
        {
            string path = root ?? string.Empty;
            foreach (string part in parts)
            {
                if (!String.IsNullOrEmpty(part))
                    path = Path.Combine(path, part.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
            }
            return path;
        }

        static string Join(IEnumerable<string> names)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string name in names)
            {
                if (sb.Length > 0)
                    sb.Append(ListSeparator);
                sb.Append(name);
            }
            return sb.ToString();
        }

        static string Filter(string filter)
        {
            return String.IsNullOrEmpty(filter) ? "*" : filter;
        }

        #region Folders and files

        public static string EnumFolders(string root, string filter)
        {
            try
            {
                List<string> names = new List<string>();
                foreach (string dir in Directory.GetDirectories(Combine(root), Filter(filter)))
                    names.Add(Path.GetFileName(dir));
                names.Sort(StringComparer.OrdinalIgnoreCase);
                return Join(names);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public static string EnumFiles(string root, string folder, string filter)
        {
            try
            {
                List<string> names = new List<string>();
                foreach (string file in Directory.GetFiles(Combine(root, folder), Filter(filter)))
                    names.Add(Path.GetFileName(file));
                names.Sort(StringComparer.OrdinalIgnoreCase);
                return Join(names);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public static string CreateFolder(string root, string folder)
        {
            try
            {
                Directory.CreateDirectory(Combine(root, folder));
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public static string DeleteFolder(string root, string folder)
        {
            try
            {
                Directory.Delete(Combine(root, folder), true);
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public static string DeleteFile(string root, string file)
        {
            try
            {
                string path = Combine(root, file);
                if (!File.Exists(path))
                    return "File not found: " + file;
                File.Delete(path);
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Sends root/folder/file to the controller as a program of the given type.
        /// </summary>
        public static string LoadFile(string root, string file, string folder, TECPClient.ProgramType type, TECPClient tecp, ulong timeout)
        {
            string path = Combine(root, folder, file);
            if (!File.Exists(path))
                return "File not found: " + file;
            if (tecp == null)
                return "Not connected";
            string error;
            TECPErrorCode rc = tecp.FileSend(path, Path.GetFileName(file), type, TECPClient.SyncMode.SYNC_TIMEOUT, timeout, out error);
            return rc == TECPErrorCode.NO_ERROR ? string.Empty : String.Format("({0}) {1}", rc, error);
        }

        /// <summary>
        /// Fetches the controller's file into root/folder/file.
        /// </summary>
        public static string SaveFile(string root, string file, string folder, TECPClient tecp, ulong timeout)
        {
            if (tecp == null)
                return "Not connected";
            try
            {
                string dir = Combine(root, folder);
                Directory.CreateDirectory(dir);
                int crc = 0;
                bool got;
                string error;
                TECPErrorCode rc = tecp.FileGet(false, ref crc, Path.GetFileName(file), Path.Combine(dir, Path.GetFileName(file)), out got, null,
                    TECPClient.SyncMode.SYNC_TIMEOUT, timeout, out error);
                return rc == TECPErrorCode.NO_ERROR ? string.Empty : String.Format("({0}) {1}", rc, error);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        #endregion

        #region Projects and programs (URP)

        public static string urpEnumProjects(string root, string filter)
        {
            return EnumFolders(root, filter);
        }

        public static string urpEnumPrograms(string root, string filter)
        {
            try
            {
                List<string> names = new List<string>();
                foreach (string dir in Directory.GetDirectories(Combine(root)))
                {
                    foreach (string file in Directory.GetFiles(dir, String.IsNullOrEmpty(filter) ? ProgramFilter : filter))
                        names.Add(Path.GetFileName(dir) + "/" + Path.GetFileName(file));
                }
                names.Sort(StringComparer.OrdinalIgnoreCase);
                return Join(names);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public static string urpDeleteProject(string root, string project)
        {
            return DeleteFolder(root, project);
        }

        /// <summary>
        /// Sends every program file of the project folder to the controller.
        /// </summary>
        public static string urpLoadProject(string root, string project, TECPClient tecp, ulong timeout)
        {
            string dir = Combine(root, project);
            if (!Directory.Exists(dir))
                return "Project not found: " + project;
            foreach (string file in Directory.GetFiles(dir))
            {
                string result = LoadFile(root, Path.GetFileName(file), project, TECPClient.ProgramType.basic, tecp, timeout);
                if (result.Length > 0)
                    return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Fetches every BASIC program of the controller into the project folder.
        /// </summary>
        public static string urpSaveProject(string root, string project, TECPClient tecp, ulong timeout)
        {
            if (tecp == null)
                return "Not connected";
            if (String.IsNullOrEmpty(project))
                return "No project name";
            System.Collections.ArrayList programs = new System.Collections.ArrayList();
            string error;
            TECPErrorCode rc = tecp.ListProgs(ref programs, TECPClient.SyncMode.SYNC_TIMEOUT, timeout, out error);
            if (rc != TECPErrorCode.NO_ERROR)
                return String.Format("({0}) {1}", rc, error);
            foreach (object item in programs)
            {
                TECPProgData prog = item as TECPProgData;
                if (prog != null && prog.m_Type == TECPClient.ProgramType.basic)
                {
                    string result = SaveFile(root, prog.m_Name, project, tecp, timeout);
                    if (result.Length > 0)
                        return result;
                }
            }
            return string.Empty;
        }

        public static string urpLoadProgram(string root, string folder, string file, TECPClient tecp, ulong timeout)
        {
            return LoadFile(root, file, folder, TECPClient.ProgramType.basic, tecp, timeout);
        }

        public static string urpSaveProgram(string root, string file, string folder, TECPClient tecp, ulong timeout)
        {
            return SaveFile(root, file, folder, tecp, timeout);
        }

        #endregion
    }
}
