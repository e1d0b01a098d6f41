// Part of the stand-in for DBSrv.dll (see DBSrv.cs): how a project is kept on disk. Every change
// (and SaveProject) writes one plain text file in the project folder, OpenProject reads it back. The format is this
// build's own: a first line "DBSRV-PROJECT 1", then one record a line, its fields separated by
// tabs and each field escaped as a URI data string:
//   HOT      enabled  sizing
//   OBJ      id kind parent language flags dimension stringLength typeID locked name initValue
//   PROP     id index value
//   COMMENT  id index value
//   MEMBERS  groupID varID...
// Objects come in the order of their lists (programs in execution order), a parent before what it
// holds. The IDs in the file only link its records: reading gives every object a new ID.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static partial class DBSrv
    {
        /// <summary>
        /// Name of the project's file in its folder (this build's own).
        /// </summary>
        internal const string StoreFileName = "Project.dbsrv";

        private const string StoreHeader = "DBSRV-PROJECT 1";

        internal static string StorePath(string projectPath)
        {
            return Path.Combine(projectPath, StoreFileName);
        }

        private static string Field(object value)
        {
            return Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        }

        private static string Record(string tag, params object[] fields)
        {
            return tag + "\t" + string.Join("\t", fields.Select(Field));
        }

        private static bool Save(Project project)
        {
            try
            {
                List<string> lines = new List<string> { StoreHeader };
                lines.Add(Record("HOT", project.HotEnabled ? 1 : 0, project.HotSizing));
                List<DbObject> objects = new List<DbObject> { project.Root };
                objects.AddRange(Objects(project.Folders.Concat(project.Types).Concat(project.Programs).Concat(project.Groups)));
                objects.AddRange(Objects(project.Groups).SelectMany(g => Objects(g.Members)));
                foreach (DbObject o in objects)
                {
                    lines.Add(Record("OBJ", o.Id, o.Kind, o.Parent, o.Language, o.Flags, o.Dimension, o.StringLength, o.TypeID, o.Locked ? 1 : 0, o.Name, o.InitValue));
                    lines.AddRange(o.Properties.Select(p => Record("PROP", o.Id, p.Key, p.Value)));
                    lines.AddRange(o.Comments.Select(c => Record("COMMENT", o.Id, c.Key, c.Value)));
                }
                foreach (DbObject g in Objects(project.Groups).Where(g => g.Members.Count > 0))
                    lines.Add(Record("MEMBERS", new object[] { g.Id }.Concat(g.Members.Cast<object>()).ToArray()));
                Directory.CreateDirectory(project.Path);
                File.WriteAllLines(StorePath(project.Path), lines, Encoding.UTF8);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string[] Fields(string line)
        {
            return line.Split('\t').Skip(1).Select(Uri.UnescapeDataString).ToArray();
        }

        private static uint ToUInt(string text)
        {
            return uint.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fills a new project from its file; false when the file is not one of this format.
        /// </summary>
        private static bool Load(Project project)
        {
            string[] lines = File.ReadAllLines(StorePath(project.Path), Encoding.UTF8);
            if (lines.Length == 0 || lines[0] != StoreHeader)
                return false;
            try
            {
                Dictionary<uint, DbObject> byFileId = new Dictionary<uint, DbObject>();
                List<DbObject> loaded = new List<DbObject>();
                foreach (string line in lines.Skip(1))
                {
                    string tag = line.Split('\t')[0];
                    string[] f = Fields(line);
                    if (tag == "HOT")
                    {
                        project.HotEnabled = f[0] == "1";
                        project.HotSizing = f[1];
                    }
                    else if (tag == "OBJ")
                    {
                        Kind kind = (Kind)Enum.Parse(typeof(Kind), f[1]);
                        DbObject o = kind == Kind.Project ? project.Root : Add(project, kind, f[9], ToUInt(f[2]));
                        if (kind != Kind.Project)
                        {
                            o.Language = ToUInt(f[3]);
                            o.Flags = ToUInt(f[4]);
                            o.Dimension = ToUInt(f[5]);
                            o.StringLength = ToUInt(f[6]);
                            o.TypeID = ToUInt(f[7]);
                            o.Locked = f[8] == "1";
                            o.InitValue = f[10].Length == 0 ? null : f[10];
                            loaded.Add(o);
                        }
                        byFileId[ToUInt(f[0])] = o;
                    }
                    else if (tag == "PROP")
                        byFileId[ToUInt(f[0])].Properties[ToUInt(f[1])] = f[2];
                    else if (tag == "COMMENT")
                        byFileId[ToUInt(f[0])].Comments[ToUInt(f[1])] = f[2];
                    else if (tag == "MEMBERS")
                        byFileId[ToUInt(f[0])].Members.AddRange(f.Skip(1).Select(id => byFileId[ToUInt(id)].Id));
                }

                // Links in the file name file IDs: parents and variable types get the new IDs.
                foreach (DbObject o in loaded)
                {
                    DbObject target;
                    o.Parent = o.Parent != 0 && byFileId.TryGetValue(o.Parent, out target) ? target.Id : 0;
                    if (o.Kind == Kind.Variable)
                        o.TypeID = byFileId.TryGetValue(o.TypeID, out target) ? target.Id : 0;
                    switch (o.Kind)
                    {
                        case Kind.Program: project.Programs.Add(o.Id); break;
                        case Kind.Type: project.Types.Add(o.Id); break;
                        case Kind.Group: project.Groups.Add(o.Id); break;
                        case Kind.Folder: project.Folders.Add(o.Id); break;
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is KeyNotFoundException || ex is IndexOutOfRangeException || ex is ArgumentException || ex is OverflowException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// What the compiler stand-in reads of a saved project.
    /// </summary>
    internal static class ProjectStore
    {
        internal sealed class ProgramRecord
        {
            public string Name;
            /// <summary>
            /// A program with code of its own (not a data type kept as a program)
            /// </summary>
            public bool IsCode;
        }

        /// <summary>
        /// The programs of the project saved in the folder, in execution order; none when it was
        /// never saved.
        /// </summary>
        internal static IEnumerable<ProgramRecord> ReadPrograms(string projectPath)
        {
            string path = DBSrv.StorePath(projectPath);
            if (!File.Exists(path))
                return Enumerable.Empty<ProgramRecord>();
            List<ProgramRecord> programs = new List<ProgramRecord>();
            Dictionary<string, ProgramRecord> byId = new Dictionary<string, ProgramRecord>();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8).Skip(1))
            {
                string[] f = line.Split('\t').Skip(1).Select(Uri.UnescapeDataString).ToArray();
                if (line.StartsWith("OBJ\t", StringComparison.Ordinal) && f[1] == "Program")
                {
                    ProgramRecord p = new ProgramRecord { Name = f[9], IsCode = true };
                    programs.Add(p);
                    byId[f[0]] = p;
                }
                else if (line.StartsWith("PROP\t", StringComparison.Ordinal) && f[1] == "4" && byId.ContainsKey(f[0]) && f[2].Length > 0)
                {
                    byId[f[0]].IsCode = false;
                }
            }
            return programs;
        }

        /// <summary>
        /// The variables declared in the project saved in the folder, as the runtime names them
        /// ("name" for a global variable, "program/name" for a local one), with their initial
        /// value: the one declared, else the default of their type (FALSE, '' or 0).
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> ReadVariables(string projectPath)
        {
            string path = DBSrv.StorePath(projectPath);
            if (!File.Exists(path))
                return Enumerable.Empty<KeyValuePair<string, string>>();
            List<string[]> objects = File.ReadAllLines(path, Encoding.UTF8).Skip(1)
                .Where(line => line.StartsWith("OBJ\t", StringComparison.Ordinal))
                .Select(line => line.Split('\t').Skip(1).Select(Uri.UnescapeDataString).ToArray()).ToList();
            Dictionary<string, string[]> byId = objects.ToDictionary(f => f[0]);
            List<KeyValuePair<string, string>> variables = new List<KeyValuePair<string, string>>();
            foreach (string[] v in objects.Where(f => f[1] == "Variable"))
            {
                string[] group, type;
                if (!byId.TryGetValue(v[2], out group))
                    continue;
                string name = group[2] == "0" ? v[9] : group[9] + "/" + v[9];
                string typeName = byId.TryGetValue(v[7], out type) ? type[9] : string.Empty;
                string value = v[10].Length > 0 ? v[10]
                             : string.Compare(typeName, "BOOL", StringComparison.OrdinalIgnoreCase) == 0 ? "FALSE"
                             : string.Compare(typeName, "STRING", StringComparison.OrdinalIgnoreCase) == 0 ? "''" : "0";
                variables.Add(new KeyValuePair<string, string>(name, value));
            }
            return variables;
        }

        /// <summary>
        /// True for the project's own file and the compiler's output, which are no program code.
        /// </summary>
        internal static bool IsStoreFile(string path)
        {
            string name = Path.GetFileName(path);
            return string.Compare(name, DBSrv.StoreFileName, StringComparison.OrdinalIgnoreCase) == 0 ||
                   string.Compare(name, Cmp.ApplicationFile, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
