// Stand-in for DBSrv.dll, the native project database of the IEC engine (programs, types, groups,
// variables, folders, comments and properties of an IEC project), which this build cannot have.
// It is a managed database: it keeps what it is told, in memory and in the project's file as it
// changes (see DBSrv.Store.cs), and answers from what it keeps.
// Only the calls that this plug-in makes are here. Error codes, object kinds and the names of the
// preset objects of a new project are this build's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static partial class DBSrv
    {
        #region Error codes (this build's own)

        private const uint OK = 0;
        private const uint ERR_BADCLIENT = 1;
        private const uint ERR_BADPROJECT = 2;
        private const uint ERR_BADOBJECT = 3;
        private const uint ERR_BADNAME = 4;
        private const uint ERR_NAMEUSED = 5;
        private const uint ERR_LOCKED = 6;
        private const uint ERR_BADARG = 7;
        private const uint ERR_NOTEMPTY = 8;
        private const uint ERR_INUSE = 9;

        private static readonly string[] s_messages =
        {
            "OK",
            "Unknown database client",
            "Unknown project",
            "Unknown object",
            "Invalid name",
            "Name already used",
            "Object is locked",
            "Invalid argument",
            "Folder is not empty",
            "Type is used by variables",
        };

        #endregion

        #region The database

        private enum Kind { Project, Program, Type, Group, Variable, Folder, File }

        /// <summary>
        /// Kind answered by GetKindOfObject for a type that is no enumeration (this build's own)
        /// </summary>
        private const uint KIND_TYPE = 0x20;

        /// <summary>
        /// Section flag of function blocks and complex types: those are also types
        /// </summary>
        private const uint SECTION_UDFB = 0x10;

        /// <summary>
        /// Type flags (NativeAPI.PerseusBaseTypes): an elementary type, an enumeration, a bit field
        /// </summary>
        private const uint TYPE_BASIC = 0x1;
        private const uint TYPE_ENUM = 0x100;
        private const uint TYPE_BITFIELD = 0x200;

        /// <summary>
        /// Variable flag: read only (bit 1); 8 is input and 16 output
        /// </summary>
        private const uint VAR_READONLY = 1;

        private sealed class DbObject
        {
            public uint Id;
            public Kind Kind;
            public Project Project;
            public string Name;
            public uint Parent;          // folder of a program, group of a variable, parent folder of a folder
            public uint Language;        // program language, or the kind of a type
            public uint Flags;           // program section, type flags, variable flags
            public uint Dimension;       // variable array dimension
            public uint StringLength;    // variable string length
            public uint TypeID;          // variable type
            public string InitValue;
            public bool Locked;
            public readonly List<uint> Members = new List<uint>();   // variables of a group
            public readonly Dictionary<uint, string> Properties = new Dictionary<uint, string>();
            public readonly Dictionary<uint, string> Comments = new Dictionary<uint, string>();
        }

        private sealed class Project
        {
            public DbObject Root;
            public string Path;
            public uint EventMask = 0xFFFFFFFF;
            public bool HotEnabled;
            public string HotSizing = string.Empty;
            public readonly List<uint> Programs = new List<uint>();   // in execution order
            public readonly List<uint> Types = new List<uint>();
            public readonly List<uint> Groups = new List<uint>();
            public readonly List<uint> Folders = new List<uint>();
            public readonly List<uint> Files = new List<uint>();
            public readonly HashSet<uint> Clients = new HashSet<uint>();
        }

        private sealed class Client
        {
            public IntPtr Hwnd;
            public string Name;
            public string SerBuffer;
        }

        private static readonly object s_sync = new object();
        private static readonly Dictionary<uint, DbObject> s_objects = new Dictionary<uint, DbObject>();
        private static readonly Dictionary<uint, Client> s_clients = new Dictionary<uint, Client>();
        private static uint s_nextId = 1;
        private static uint s_nextClient = 1;

        /// <summary>
        /// Elementary types that a new project holds
        /// </summary>
        private static readonly string[] s_elementaryTypes =
        {
            "BOOL", "SINT", "USINT", "BYTE", "INT", "UINT", "WORD", "DINT", "UDINT", "DWORD",
            "LINT", "ULINT", "LWORD", "REAL", "LREAL", "TIME", "STRING",
        };

        /// <summary>
        /// Global variable group that a new project holds (this build's own name)
        /// </summary>
        private const string GlobalGroupName = "(Global)";

        private static readonly Regex s_identifier = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");

        /// <summary>
        /// A program name: an identifier, or "program@action" for an action of a program.
        /// </summary>
        private static readonly Regex s_programName = new Regex("^[A-Za-z_][A-Za-z0-9_]*(@[A-Za-z_][A-Za-z0-9_]*)?$");

        private static DbObject Add(Project project, Kind kind, string name, uint parent)
        {
            DbObject obj = new DbObject { Id = s_nextId++, Kind = kind, Project = project, Name = name, Parent = parent };
            s_objects[obj.Id] = obj;
            return obj;
        }

        private static Project FindProject(uint client, uint projectID)
        {
            DbObject obj;
            if (!s_clients.ContainsKey(client) || !s_objects.TryGetValue(projectID, out obj) || obj.Kind != Kind.Project)
                return null;
            return obj.Project;
        }

        private static DbObject Get(Project project, uint id, Kind kind)
        {
            DbObject obj;
            if (project == null || !s_objects.TryGetValue(id, out obj) || obj.Project != project || obj.Kind != kind)
                return null;
            return obj;
        }

        private static DbObject GetAny(Project project, uint id)
        {
            DbObject obj;
            if (project == null || !s_objects.TryGetValue(id, out obj) || obj.Project != project)
                return null;
            return obj;
        }

        private static IEnumerable<DbObject> Objects(IEnumerable<uint> ids)
        {
            return ids.Select(id => s_objects[id]);
        }

        private static DbObject ByName(IEnumerable<uint> ids, string name)
        {
            if (name == null)
                return null;
            return Objects(ids).FirstOrDefault(o => string.Compare(o.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Programs, types and groups share one name space within a project.
        /// </summary>
        private static bool IsGlobalNameUsed(Project project, string name, params uint[] except)
        {
            foreach (DbObject o in Objects(project.Programs.Concat(project.Types).Concat(project.Groups)))
            {
                if (!except.Contains(o.Id) && string.Compare(o.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        private static uint CheckVarName(DbObject group, string name, uint except)
        {
            if (string.IsNullOrEmpty(name) || !s_identifier.IsMatch(name))
                return ERR_BADNAME;
            foreach (DbObject v in Objects(group.Members))
            {
                if (v.Id != except && string.Compare(v.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return ERR_NAMEUSED;
            }
            return OK;
        }

        private static void Remove(DbObject obj)
        {
            s_objects.Remove(obj.Id);
        }

        #endregion

        #region String value buffer

        // Strings are handed out as pointers to native memory. They stay valid until the outermost
        // lock of the string value buffer is released (a pointer taken with no lock held stays valid
        // until the next release).
        private static readonly object s_bufferSync = new object();
        private static readonly List<IntPtr> s_strings = new List<IntPtr>();
        private static int s_lockDepth;

        private sealed class StringValueBufferLock : IDisposable
        {
            private bool _disposed;

            public void Dispose()
            {
                if (_disposed)
                    return;
                _disposed = true;
                if (--s_lockDepth == 0)
                {
                    lock (s_strings)
                    {
                        foreach (IntPtr p in s_strings)
                            Marshal.FreeHGlobal(p);
                        s_strings.Clear();
                    }
                }
                Monitor.Exit(s_bufferSync);
            }
        }

        /// <summary>
        /// Locks the shared string buffer: the pointers that the calls return stay valid until the
        /// returned handle is disposed.
        /// </summary>
        public static IDisposable LockStringValueBuffer()
        {
            Monitor.Enter(s_bufferSync);
            s_lockDepth++;
            return new StringValueBufferLock();
        }

        internal static IntPtr ToBuffer(string s)
        {
            if (s == null)
                return IntPtr.Zero;
            IntPtr p = Marshal.StringToHGlobalUni(s);
            lock (s_strings)
                s_strings.Add(p);
            return p;
        }

        /// <summary>
        /// Text of an error code returned by the other calls.
        /// </summary>
        public static IntPtr GetMessage(uint error)
        {
            return ToBuffer(error < s_messages.Length ? s_messages[error] : "Error " + error);
        }

        #endregion

        #region Clients and projects

        /// <summary>
        /// Connects a client; the result is the client handle, zero on failure.
        /// </summary>
        public static uint Connect(IntPtr hwnd, uint msg, uint version, uint options, string clientName)
        {
            lock (s_sync)
            {
                uint id = s_nextClient++;
                s_clients[id] = new Client { Hwnd = hwnd, Name = clientName };
                return id;
            }
        }

        /// <summary>
        /// Opens the project stored at the path (one project per path is shared by all clients);
        /// the result is the project ID, zero on failure.
        /// </summary>
        public static uint OpenProject(uint client, string path)
        {
            lock (s_sync)
            {
                if (!s_clients.ContainsKey(client) || string.IsNullOrEmpty(path))
                    return 0;
                foreach (DbObject o in s_objects.Values)
                {
                    if (o.Kind == Kind.Project && string.Compare(o.Project.Path, path, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        o.Project.Clients.Add(client);
                        return o.Id;
                    }
                }
                Project project = new Project { Path = path };
                project.Root = Add(project, Kind.Project, Path.GetFileName(path.TrimEnd('\\', '/')), 0);
                project.Clients.Add(client);
                if (File.Exists(StorePath(path)))
                {
                    if (!Load(project))
                    {
                        Forget(project);
                        return 0;
                    }
                }
                else
                {
                    foreach (string t in s_elementaryTypes)
                    {
                        DbObject type = Add(project, Kind.Type, t, 0);
                        type.Language = KIND_TYPE;
                        type.Flags = TYPE_BASIC;
                        project.Types.Add(type.Id);
                    }
                    project.Groups.Add(Add(project, Kind.Group, GlobalGroupName, 0).Id);
                }
                return project.Root.Id;
            }
        }

        /// <summary>
        /// Writes the project to its file (see DBSrv.Store.cs).
        /// </summary>
        public static uint SaveProject(uint client, uint projectID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return ERR_BADPROJECT;
                return Save(project) ? OK : ERR_BADARG;
            }
        }

        /// <summary>
        /// The database keeps its file as it changes: a change that is done is written to the
        /// project's file at once. Returns the result of the change.
        /// </summary>
        private static uint Keep(Project project, uint result)
        {
            Save(project);
            return result;
        }

        /// <summary>
        /// The client leaves the project; the last one to leave drops it from memory (its file
        /// holds every change).
        /// </summary>
        public static uint CloseProject(uint client, uint projectID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return ERR_BADPROJECT;
                project.Clients.Remove(client);
                if (project.Clients.Count == 0)
                    Forget(project);
                return OK;
            }
        }

        /// <summary>
        /// Disconnects a client; it leaves the projects it had open.
        /// </summary>
        public static uint Disconnect(uint client)
        {
            lock (s_sync)
            {
                if (!s_clients.Remove(client))
                    return ERR_BADCLIENT;
                foreach (Project project in s_objects.Values.Where(o => o.Kind == Kind.Project).Select(o => o.Project).ToList())
                {
                    project.Clients.Remove(client);
                    if (project.Clients.Count == 0)
                        Forget(project);
                }
                return OK;
            }
        }

        private static void Forget(Project project)
        {
            foreach (uint id in s_objects.Where(o => o.Value.Project == project).Select(o => o.Key).ToList())
                s_objects.Remove(id);
        }


        /// <summary>
        /// Gives the project a new path.
        /// </summary>
        public static uint RenameProject(uint client, uint projectID, string path)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return ERR_BADPROJECT;
                if (string.IsNullOrEmpty(path))
                    return ERR_BADARG;
                project.Path = path;
                project.Root.Name = Path.GetFileName(path.TrimEnd('\\', '/'));
                return Keep(project, OK);
            }
        }

        /// <summary>
        /// Path of the file of global defines (equivalences) of the project.
        /// </summary>
        public static uint GetEqvPath(uint client, uint projectID, uint reserved1, uint reserved2, StringBuilder path)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return ERR_BADPROJECT;
                string file = Path.Combine(project.Path, "Defines.eqv");
                if (path == null || file.Length >= path.Capacity)
                    return ERR_BADARG;
                path.Clear();
                path.Append(file);
                return OK;
            }
        }

        /// <summary>
        /// Sets the mask of events sent to clients; returns the previous mask.
        /// </summary>
        public static uint EnableEvents(uint client, uint projectID, uint mask)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return 0;
                uint old = project.EventMask;
                project.EventMask = mask;
                return old;
            }
        }

        /// <summary>
        /// Sends an event to the clients of the project. No window receives it here.
        /// </summary>
        public static uint DispatchEvent(uint client, uint projectID, uint eventCode, uint param)
        {
            lock (s_sync)
                return FindProject(client, projectID) == null ? ERR_BADPROJECT : OK;
        }

        #endregion

        #region Online change (hot restart) settings

        public static uint IsHotEnabled(uint client, uint projectID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                return (project != null && project.HotEnabled) ? 1u : 0u;
            }
        }

        public static uint EnableHot(uint client, uint projectID)
        {
            return SetHot(client, projectID, true);
        }

        public static uint DisableHot(uint client, uint projectID)
        {
            return SetHot(client, projectID, false);
        }

        private static uint SetHot(uint client, uint projectID, bool enabled)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return ERR_BADPROJECT;
                project.HotEnabled = enabled;
                return Keep(project, OK);
            }
        }

        public static uint SetHotSizing(uint client, uint projectID, string sizing)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return ERR_BADPROJECT;
                project.HotSizing = sizing ?? string.Empty;
                return Keep(project, OK);
            }
        }

        /// <summary>
        /// flags: 1 when online change is enabled; data: the sizing text, size its length.
        /// </summary>
        public static uint GetHotSettings(uint client, uint projectID, ref uint flags, ref uint size, ref IntPtr data)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null)
                    return ERR_BADPROJECT;
                flags = project.HotEnabled ? 1u : 0u;
                size = (uint)project.HotSizing.Length;
                data = ToBuffer(project.HotSizing);
                return OK;
            }
        }

        #endregion

        #region Properties and comments

        public static string GetProperty(uint client, uint projectID, uint objectID, uint index)
        {
            lock (s_sync)
            {
                DbObject obj = GetAny(FindProject(client, projectID), objectID);
                string value;
                return (obj != null && obj.Properties.TryGetValue(index, out value)) ? value : string.Empty;
            }
        }

        /// <summary>
        /// Sets a property; a null or empty value removes it.
        /// </summary>
        public static uint SetProperty(uint client, uint projectID, uint objectID, uint index, string value)
        {
            lock (s_sync)
            {
                DbObject obj = GetAny(FindProject(client, projectID), objectID);
                if (obj == null)
                    return ERR_BADOBJECT;
                if (string.IsNullOrEmpty(value))
                    obj.Properties.Remove(index);
                else
                    obj.Properties[index] = value;
                return Keep(obj.Project, OK);
            }
        }

        public static IntPtr GetPropertyPtr(uint client, uint projectID, uint objectID, uint index)
        {
            string value = GetProperty(client, projectID, objectID, index);
            return string.IsNullOrEmpty(value) ? IntPtr.Zero : ToBuffer(value);
        }

        /// <summary>
        /// Sets a property from a native string, which is copied; IntPtr.Zero removes it.
        /// </summary>
        public static uint SetPropertyPtr(uint client, uint projectID, uint objectID, uint index, IntPtr value)
        {
            return SetProperty(client, projectID, objectID, index, value == IntPtr.Zero ? null : Marshal.PtrToStringUni(value));
        }

        public static uint GetCommentLength(uint client, uint projectID, uint objectID, uint index)
        {
            lock (s_sync)
            {
                DbObject obj = GetAny(FindProject(client, projectID), objectID);
                string value;
                return (obj != null && obj.Comments.TryGetValue(index, out value)) ? (uint)value.Length : 0u;
            }
        }

        /// <summary>
        /// Comment text, cut to fit a buffer of the given length (terminator included).
        /// </summary>
        public static string GetComment(uint client, uint projectID, uint objectID, uint index, uint length)
        {
            lock (s_sync)
            {
                DbObject obj = GetAny(FindProject(client, projectID), objectID);
                string value;
                if (obj == null || length == 0 || !obj.Comments.TryGetValue(index, out value))
                    return string.Empty;
                return value.Length < length ? value : value.Substring(0, (int)length - 1);
            }
        }

        public static uint SetComment(uint client, uint projectID, uint objectID, uint index, string text)
        {
            lock (s_sync)
            {
                DbObject obj = GetAny(FindProject(client, projectID), objectID);
                if (obj == null)
                    return ERR_BADOBJECT;
                if (string.IsNullOrEmpty(text))
                    obj.Comments.Remove(index);
                else
                    obj.Comments[index] = text;
                return Keep(obj.Project, OK);
            }
        }

        /// <summary>
        /// Kind of an object: the language of a program, LD_ENUMDATATYPE for an enumeration,
        /// LD_GROUPTYPE for a group; zero for an unknown object.
        /// </summary>
        public static uint GetKindOfObject(uint objectID)
        {
            lock (s_sync)
            {
                DbObject obj;
                if (!s_objects.TryGetValue(objectID, out obj))
                    return 0;
                switch (obj.Kind)
                {
                    case Kind.Program:
                    case Kind.Type:
                        return obj.Language;
                    case Kind.Group:
                        return (uint)DBConstants.LD_GROUPTYPE;
                    default:
                        return 0;
                }
            }
        }

        public static uint IsObjectLocked(uint objectID)
        {
            lock (s_sync)
            {
                DbObject obj;
                return (s_objects.TryGetValue(objectID, out obj) && obj.Locked) ? 1u : 0u;
            }
        }

        #endregion

        #region Programs

        /// <summary>
        /// Number of programs whose section flags match the mask (0xFF: all).
        /// </summary>
        public static uint GetNbProgram(uint client, uint projectID, uint sectionMask)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                return project == null ? 0u : (uint)Objects(project.Programs).Count(p => (p.Flags & sectionMask) != 0);
            }
        }

        /// <summary>
        /// Fills ids with the programs whose section flags match the mask, in execution order;
        /// returns how many were written.
        /// </summary>
        public static uint GetPrograms(uint client, uint projectID, uint sectionMask, uint[] ids)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || ids == null)
                    return 0;
                uint n = 0;
                foreach (DbObject p in Objects(project.Programs))
                {
                    if ((p.Flags & sectionMask) != 0 && n < ids.Length)
                        ids[n++] = p.Id;
                }
                return n;
            }
        }

        public static uint FindProgram(uint client, uint projectID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject p = project == null ? null : ByName(project.Programs, name);
                return p == null ? 0 : p.Id;
            }
        }

        /// <summary>
        /// Name of a program (IntPtr.Zero when the ID is no program), with its language, folder and
        /// section flags.
        /// </summary>
        public static IntPtr GetProgramDesc(uint client, uint projectID, uint programID, out uint language, out uint folderID, out uint flags)
        {
            lock (s_sync)
            {
                DbObject p = Get(FindProject(client, projectID), programID, Kind.Program);
                language = p == null ? 0 : p.Language;
                folderID = p == null ? 0 : p.Parent;
                flags = p == null ? 0 : p.Flags;
                return p == null ? IntPtr.Zero : ToBuffer(p.Name);
            }
        }

        /// <summary>
        /// Source file extension of a program by its language; the other kinds (data types kept as
        /// programs) have no code file.
        /// </summary>
        private static readonly Dictionary<uint, string> s_sourceExtensions = new Dictionary<uint, string>
        {
            { (uint)DBConstants.LD_SFC, ".SFC" },
            { (uint)DBConstants.LD_ST, ".ST" },
            { (uint)DBConstants.LD_IL, ".IL" },
            { (uint)DBConstants.LD_FBD, ".FBD" },
            { (uint)DBConstants.LD_LD, ".LD" },
            { (uint)DBConstants.LD_FFLD, ".LD" },
        };

        /// <summary>
        /// Creates a program with its group of local variables (named as the program) and its empty
        /// source file in the project folder; the result is the program ID, zero on failure.
        /// </summary>
        public static uint CreateProgram(uint client, uint projectID, uint language, uint flags, uint folderID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || name == null || !s_programName.IsMatch(name) || IsGlobalNameUsed(project, name))
                    return 0;
                DbObject p = Add(project, Kind.Program, name, folderID);
                p.Language = language;
                p.Flags = flags;
                project.Programs.Add(p.Id);
                project.Groups.Add(Add(project, Kind.Group, name, p.Id).Id);
                string extension;
                if (s_sourceExtensions.TryGetValue(language, out extension))
                {
                    string source = Path.Combine(project.Path, name + extension);
                    Directory.CreateDirectory(project.Path);
                    if (!File.Exists(source))
                        File.WriteAllText(source, string.Empty);
                }
                return Keep(project, p.Id);
            }
        }

        /// <summary>
        /// Deletes a program and its group of local variables.
        /// </summary>
        public static uint DeleteProgram(uint client, uint projectID, uint programID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject p = Get(project, programID, Kind.Program);
                if (p == null)
                    return ERR_BADOBJECT;
                if (p.Locked)
                    return ERR_LOCKED;
                DbObject group = Objects(project.Groups).FirstOrDefault(g => g.Parent == p.Id);
                if (group != null)
                {
                    foreach (DbObject v in Objects(group.Members).ToList())
                        Remove(v);
                    project.Groups.Remove(group.Id);
                    Remove(group);
                }
                project.Programs.Remove(p.Id);
                Remove(p);
                return Keep(project, OK);
            }
        }

        public static uint RenameProgram(uint client, uint projectID, uint programID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject p = Get(project, programID, Kind.Program);
                if (p == null)
                    return ERR_BADOBJECT;
                if (name == null || !s_programName.IsMatch(name))
                    return ERR_BADNAME;
                DbObject group = Objects(project.Groups).FirstOrDefault(g => g.Parent == p.Id);
                if (IsGlobalNameUsed(project, name, p.Id, group == null ? 0 : group.Id))
                    return ERR_NAMEUSED;
                p.Name = name;
                if (group != null)
                    group.Name = name;
                return Keep(project, OK);
            }
        }

        /// <summary>
        /// Moves a program before (MP_UP) or after (MP_DOWN) another in the execution order.
        /// </summary>
        public static uint MoveProgram(uint client, uint projectID, uint programID, uint mode, uint otherID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (Get(project, programID, Kind.Program) == null || Get(project, otherID, Kind.Program) == null)
                    return ERR_BADOBJECT;
                int from = project.Programs.IndexOf(programID);
                int to = project.Programs.IndexOf(otherID);
                project.Programs.RemoveAt(from);
                project.Programs.Insert(to, programID);
                return Keep(project, OK);
            }
        }

        /// <summary>
        /// Registers a program as changed since the last download; nothing in the project asks for
        /// the changes, so none are kept.
        /// </summary>
        public static uint RegisterProgramChanges(uint client, uint projectID, uint programID)
        {
            lock (s_sync)
                return Get(FindProject(client, projectID), programID, Kind.Program) == null ? ERR_BADOBJECT : OK;
        }

        #endregion

        #region Types

        /// <summary>
        /// The types of a project: its own type records and the function blocks and complex types
        /// (programs of the 0x10 section).
        /// </summary>
        private static IEnumerable<DbObject> AllTypes(Project project)
        {
            return Objects(project.Types).Concat(Objects(project.Programs).Where(p => (p.Flags & SECTION_UDFB) != 0));
        }

        public static uint GetNbType(uint client, uint projectID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                return project == null ? 0u : (uint)project.Types.Count;
            }
        }

        public static uint GetTypes(uint client, uint projectID, uint[] ids)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || ids == null)
                    return 0;
                uint n = 0;
                foreach (uint id in project.Types)
                {
                    if (n < ids.Length)
                        ids[n++] = id;
                }
                return n;
            }
        }

        public static uint FindType(uint client, uint projectID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || name == null)
                    return 0;
                DbObject t = AllTypes(project).FirstOrDefault(o => string.Compare(o.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
                return t == null ? 0 : t.Id;
            }
        }

        /// <summary>
        /// Name of a type record (IntPtr.Zero when the ID is none), with its flags.
        /// </summary>
        public static IntPtr GetTypeDesc(uint client, uint projectID, uint typeID, out uint flags)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject t = Get(project, typeID, Kind.Type) ?? Get(project, typeID, Kind.Program);
                flags = t == null ? 0 : t.Flags;
                return t == null ? IntPtr.Zero : ToBuffer(t.Name);
            }
        }

        /// <summary>
        /// Creates an enumeration type; values is the comma separated list of its values.
        /// </summary>
        public static uint CreateEnumType(uint client, uint projectID, string name, string values)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || name == null || !s_identifier.IsMatch(name) || IsGlobalNameUsed(project, name))
                    return 0;
                DbObject t = Add(project, Kind.Type, name, 0);
                t.Language = (uint)DBConstants.LD_ENUMDATATYPE;
                t.Flags = TYPE_ENUM;
                t.InitValue = values;
                project.Types.Add(t.Id);
                return Keep(project, t.Id);
            }
        }

        /// <summary>
        /// Creates a bit field type; bits is "base;index=name,index=name...".
        /// </summary>
        public static uint CreateBitFieldType(uint client, uint projectID, string name, string bits)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || name == null || !s_identifier.IsMatch(name) || IsGlobalNameUsed(project, name))
                    return 0;
                DbObject t = Add(project, Kind.Type, name, 0);
                t.Language = KIND_TYPE;
                t.Flags = TYPE_BITFIELD;
                t.InitValue = bits;
                project.Types.Add(t.Id);
                return Keep(project, t.Id);
            }
        }

        /// <summary>
        /// The values of an enumeration or the bits of a bit field, as they were given.
        /// </summary>
        public static IntPtr GetTypeValues(uint client, uint projectID, uint typeID)
        {
            lock (s_sync)
            {
                DbObject t = Get(FindProject(client, projectID), typeID, Kind.Type);
                return t == null ? IntPtr.Zero : ToBuffer(t.InitValue ?? string.Empty);
            }
        }

        public static uint SetTypeValues(uint client, uint projectID, uint typeID, string values)
        {
            lock (s_sync)
            {
                DbObject t = Get(FindProject(client, projectID), typeID, Kind.Type);
                if (t == null)
                    return ERR_BADOBJECT;
                if ((t.Flags & (TYPE_ENUM | TYPE_BITFIELD)) == 0)
                    return ERR_BADARG;
                t.InitValue = values;
                return Keep(t.Project, OK);
            }
        }

        public static uint RenameType(uint client, uint projectID, uint typeID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject t = Get(project, typeID, Kind.Type);
                if (t == null)
                    return ERR_BADOBJECT;
                if (name == null || !s_identifier.IsMatch(name))
                    return ERR_BADNAME;
                if (IsGlobalNameUsed(project, name, typeID))
                    return ERR_NAMEUSED;
                t.Name = name;
                return Keep(project, OK);
            }
        }

        public static uint DeleteType(uint client, uint projectID, uint typeID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject t = Get(project, typeID, Kind.Type);
                if (t == null)
                    return ERR_BADOBJECT;
                if (s_objects.Values.Any(v => v.Kind == Kind.Variable && v.TypeID == typeID))
                    return ERR_INUSE;
                project.Types.Remove(t.Id);
                Remove(t);
                return Keep(project, OK);
            }
        }

        /// <summary>
        /// Members of a complex type or parameters of a function block: the variables of its group.
        /// </summary>
        private static DbObject TypeGroup(Project project, uint typeID)
        {
            return Get(project, typeID, Kind.Program) == null ? null : Objects(project.Groups).FirstOrDefault(g => g.Parent == typeID);
        }

        public static uint GetNbTypeParam(uint client, uint projectID, uint typeID)
        {
            lock (s_sync)
            {
                DbObject group = TypeGroup(FindProject(client, projectID), typeID);
                return group == null ? 0u : (uint)group.Members.Count;
            }
        }

        public static uint GetTypeParams(uint client, uint projectID, uint typeID, uint[] ids)
        {
            lock (s_sync)
            {
                DbObject group = TypeGroup(FindProject(client, projectID), typeID);
                if (group == null || ids == null)
                    return 0;
                uint n = 0;
                foreach (uint id in group.Members)
                {
                    if (n < ids.Length)
                        ids[n++] = id;
                }
                return n;
            }
        }

        #endregion

        #region Groups

        public static uint GetNbGroup(uint client, uint projectID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                return project == null ? 0u : (uint)project.Groups.Count;
            }
        }

        public static uint GetGroups(uint client, uint projectID, uint[] ids)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || ids == null)
                    return 0;
                uint n = 0;
                foreach (uint id in project.Groups)
                {
                    if (n < ids.Length)
                        ids[n++] = id;
                }
                return n;
            }
        }

        public static uint FindGroup(uint client, uint projectID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject g = project == null ? null : ByName(project.Groups, name);
                return g == null ? 0 : g.Id;
            }
        }

        /// <summary>
        /// Name of a group (IntPtr.Zero when the ID is none), with the language of its program (0 for
        /// a global group), its flags, its owner program, its variable count and its lock state.
        /// </summary>
        public static IntPtr GetGroupDesc(uint client, uint projectID, uint groupID, out uint language, out uint flags, out uint ownerID, out uint varCount, out uint locked)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject g = Get(project, groupID, Kind.Group);
                DbObject owner = g == null ? null : Get(project, g.Parent, Kind.Program);
                language = owner == null ? 0 : owner.Language;
                flags = g == null ? 0 : g.Flags;
                ownerID = g == null ? 0 : g.Parent;
                varCount = g == null ? 0 : (uint)g.Members.Count;
                locked = (g != null && g.Locked) ? 1u : 0u;
                return g == null ? IntPtr.Zero : ToBuffer(g.Name);
            }
        }

        /// <summary>
        /// Name of a group in the form the variable events read: its flags as the type, no
        /// dimensions (a group is not an array).
        /// </summary>
        public static IntPtr GetGroupDesc(uint client, uint projectID, uint groupID, ref uint type, ref uint nbDim, ref uint dim1Start, ref uint dim1End, ref uint dim2Start, ref uint dim2End)
        {
            uint language, flags, ownerID, varCount, locked;
            IntPtr name = GetGroupDesc(client, projectID, groupID, out language, out flags, out ownerID, out varCount, out locked);
            type = flags;
            nbDim = dim1Start = dim1End = dim2Start = dim2End = 0;
            return name;
        }

        public static uint LockProgram(uint client, uint projectID, uint programID)
        {
            return SetLocked(client, projectID, programID, Kind.Program, true);
        }

        public static uint UnlockProgram(uint client, uint projectID, uint programID)
        {
            return SetLocked(client, projectID, programID, Kind.Program, false);
        }

        public static uint LockGroup(uint client, uint projectID, uint groupID)
        {
            return SetLocked(client, projectID, groupID, Kind.Group, true);
        }

        public static uint UnlockGroup(uint client, uint projectID, uint groupID)
        {
            return SetLocked(client, projectID, groupID, Kind.Group, false);
        }

        private static uint SetLocked(uint client, uint projectID, uint id, Kind kind, bool locked)
        {
            lock (s_sync)
            {
                DbObject obj = Get(FindProject(client, projectID), id, kind);
                if (obj == null)
                    return ERR_BADOBJECT;
                obj.Locked = locked;
                return Keep(obj.Project, OK);
            }
        }

        /// <summary>
        /// Name of the program that owns a group (its local variables); null for a global group or
        /// an unknown ID.
        /// </summary>
        internal static string OwnerProgramName(uint groupID)
        {
            lock (s_sync)
            {
                DbObject g, owner;
                if (!s_objects.TryGetValue(groupID, out g) || g.Kind != Kind.Group || !s_objects.TryGetValue(g.Parent, out owner) || owner.Kind != Kind.Program)
                    return null;
                return owner.Name;
            }
        }

        #endregion

        #region Variables

        private static DbObject GetVar(uint client, uint projectID, uint groupID, uint varID, out DbObject group)
        {
            Project project = FindProject(client, projectID);
            group = Get(project, groupID, Kind.Group);
            DbObject v = Get(project, varID, Kind.Variable);
            return (group != null && v != null && v.Parent == groupID) ? v : null;
        }

        public static uint GetNbVar(uint client, uint projectID, uint groupID)
        {
            lock (s_sync)
            {
                DbObject g = Get(FindProject(client, projectID), groupID, Kind.Group);
                return g == null ? 0u : (uint)g.Members.Count;
            }
        }

        public static uint GetVars(uint client, uint projectID, uint groupID, uint[] ids)
        {
            lock (s_sync)
            {
                DbObject g = Get(FindProject(client, projectID), groupID, Kind.Group);
                if (g == null || ids == null)
                    return 0;
                uint n = 0;
                foreach (uint id in g.Members)
                {
                    if (n < ids.Length)
                        ids[n++] = id;
                }
                return n;
            }
        }

        public static uint GetVarGroup(uint client, uint projectID, uint varID)
        {
            lock (s_sync)
            {
                DbObject v = Get(FindProject(client, projectID), varID, Kind.Variable);
                return v == null ? 0 : v.Parent;
            }
        }

        public static uint FindVarInGroup(uint client, uint projectID, uint groupID, string name)
        {
            lock (s_sync)
            {
                DbObject g = Get(FindProject(client, projectID), groupID, Kind.Group);
                DbObject v = g == null ? null : ByName(g.Members, name);
                return v == null ? 0 : v.Id;
            }
        }

        /// <summary>
        /// Name of a variable (IntPtr.Zero when it is not in the group), with its type, array
        /// dimension, string length and flags (1 read only, 8 input, 16 output).
        /// </summary>
        public static IntPtr GetVarDesc(uint client, uint projectID, uint groupID, uint varID, ref uint typeID, ref uint dimension, ref uint stringLength, ref uint flags)
        {
            lock (s_sync)
            {
                DbObject group;
                DbObject v = GetVar(client, projectID, groupID, varID, out group);
                if (v == null)
                    return IntPtr.Zero;
                typeID = v.TypeID;
                dimension = v.Dimension;
                stringLength = v.StringLength;
                flags = v.Flags;
                return ToBuffer(v.Name);
            }
        }

        public static uint SetVarDesc(uint client, uint projectID, uint groupID, uint varID, uint typeID, uint dimension, uint stringLength, uint flags)
        {
            lock (s_sync)
            {
                DbObject group;
                DbObject v = GetVar(client, projectID, groupID, varID, out group);
                if (v == null)
                    return ERR_BADOBJECT;
                if (v.Locked)
                    return ERR_LOCKED;
                if (typeID != v.TypeID && AllTypes(v.Project).All(t => t.Id != typeID))
                    return ERR_BADARG;
                v.TypeID = typeID;
                v.Dimension = dimension;
                v.StringLength = stringLength;
                v.Flags = flags;
                return Keep(v.Project, OK);
            }
        }

        /// <summary>
        /// Creates a variable in a group before the variable beforeID (any other value appends); the
        /// result is the variable ID, zero on failure.
        /// </summary>
        public static uint CreateVar(uint client, uint projectID, uint groupID, uint beforeID, uint typeID, uint dimension, uint stringLength, uint flags, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject g = Get(project, groupID, Kind.Group);
                if (g == null || g.Locked || CheckVarName(g, name, 0) != OK || AllTypes(project).All(t => t.Id != typeID))
                    return 0;
                DbObject v = Add(project, Kind.Variable, name, groupID);
                v.TypeID = typeID;
                v.Dimension = dimension;
                v.StringLength = stringLength;
                v.Flags = flags;
                Insert(g, v.Id, beforeID);
                return Keep(project, v.Id);
            }
        }

        private static void Insert(DbObject group, uint varID, uint beforeID)
        {
            int at = group.Members.IndexOf(beforeID);
            if (at < 0)
                group.Members.Add(varID);
            else
                group.Members.Insert(at, varID);
        }

        public static uint DeleteVar(uint client, uint projectID, uint groupID, uint varID)
        {
            lock (s_sync)
            {
                DbObject group;
                DbObject v = GetVar(client, projectID, groupID, varID, out group);
                if (v == null)
                    return ERR_BADOBJECT;
                if (v.Locked || group.Locked)
                    return ERR_LOCKED;
                group.Members.Remove(varID);
                Remove(v);
                return Keep(v.Project, OK);
            }
        }

        /// <summary>
        /// Zero when the variable may take the name, else the error code.
        /// </summary>
        public static uint CanRenameVar(uint client, uint projectID, uint groupID, uint varID, string name)
        {
            lock (s_sync)
            {
                DbObject group;
                DbObject v = GetVar(client, projectID, groupID, varID, out group);
                if (v == null)
                    return ERR_BADOBJECT;
                if (v.Locked)
                    return ERR_LOCKED;
                return CheckVarName(group, name, varID);
            }
        }

        public static uint RenameVar(uint client, uint projectID, uint groupID, uint varID, string name)
        {
            lock (s_sync)
            {
                uint err = CanRenameVar(client, projectID, groupID, varID, name);
                if (err == OK)
                {
                    s_objects[varID].Name = name;
                    Keep(s_objects[varID].Project, OK);
                }
                return err;
            }
        }

        public static uint LockVar(uint client, uint projectID, uint groupID, uint varID)
        {
            return SetLocked(client, projectID, varID, Kind.Variable, true);
        }

        public static uint UnlockVar(uint client, uint projectID, uint groupID, uint varID)
        {
            return SetLocked(client, projectID, varID, Kind.Variable, false);
        }

        /// <summary>
        /// Initial value of a variable; bufferSize receives its length with the terminator.
        /// </summary>
        public static IntPtr GetVarInitValue(uint client, uint projectID, uint groupID, uint varID, ref uint bufferSize)
        {
            lock (s_sync)
            {
                DbObject group;
                DbObject v = GetVar(client, projectID, groupID, varID, out group);
                string value = v == null ? null : (v.InitValue ?? string.Empty);
                bufferSize = value == null ? 0 : (uint)value.Length + 1;
                return ToBuffer(value);
            }
        }

        public static uint SetVarInitValue(uint client, uint projectID, uint groupID, uint varID, string value)
        {
            lock (s_sync)
            {
                DbObject group;
                DbObject v = GetVar(client, projectID, groupID, varID, out group);
                if (v == null)
                    return ERR_BADOBJECT;
                if (v.Locked)
                    return ERR_LOCKED;
                v.InitValue = value;
                return Keep(v.Project, OK);
            }
        }

        #endregion

        #region Serialization of variables (copy / paste)

        // The text of a variable is this build's own: "VAR" then escaped fields separated by ';':
        // name, type name, dimension, string length, flags, initial value, then index=value pairs
        // of comments ("C") and properties ("P").

        /// <summary>
        /// Puts the text of a variable into the client's serialization buffer.
        /// </summary>
        public static uint SerializeVar(uint client, uint projectID, uint groupID, uint varID)
        {
            lock (s_sync)
            {
                DbObject group;
                DbObject v = GetVar(client, projectID, groupID, varID, out group);
                if (v == null)
                    return ERR_BADOBJECT;
                DbObject type;
                s_objects.TryGetValue(v.TypeID, out type);
                List<string> fields = new List<string> { "VAR", v.Name, type == null ? string.Empty : type.Name,
                    v.Dimension.ToString(), v.StringLength.ToString(), v.Flags.ToString(), v.InitValue ?? string.Empty };
                fields.AddRange(v.Comments.Select(c => "C" + c.Key + "=" + c.Value));
                fields.AddRange(v.Properties.Select(p => "P" + p.Key + "=" + p.Value));
                s_clients[client].SerBuffer = string.Join(";", fields.Select(Uri.EscapeDataString));
                return OK;
            }
        }

        public static IntPtr GetSerBuffer(uint client)
        {
            lock (s_sync)
            {
                Client c;
                return s_clients.TryGetValue(client, out c) ? ToBuffer(c.SerBuffer) : IntPtr.Zero;
            }
        }

        public static uint SetSerBuffer(uint client, string text)
        {
            lock (s_sync)
            {
                Client c;
                if (!s_clients.TryGetValue(client, out c))
                    return ERR_BADCLIENT;
                c.SerBuffer = text;
                return OK;
            }
        }

        public static uint ReleaseSerBuffer(uint client)
        {
            return SetSerBuffer(client, null);
        }

        /// <summary>
        /// Creates a variable from the client's serialization buffer before beforeID; the result is
        /// the variable ID, zero on failure.
        /// </summary>
        public static uint PasteSerializedVar(uint client, uint projectID, uint groupID, uint beforeID)
        {
            lock (s_sync)
            {
                Client c;
                Project project = FindProject(client, projectID);
                DbObject g = Get(project, groupID, Kind.Group);
                if (g == null || g.Locked || !s_clients.TryGetValue(client, out c) || string.IsNullOrEmpty(c.SerBuffer))
                    return 0;
                string[] fields = c.SerBuffer.Split(';').Select(Uri.UnescapeDataString).ToArray();
                uint dimension, stringLength, flags;
                if (fields.Length < 7 || fields[0] != "VAR" || !uint.TryParse(fields[3], out dimension)
                    || !uint.TryParse(fields[4], out stringLength) || !uint.TryParse(fields[5], out flags))
                    return 0;
                DbObject type = AllTypes(project).FirstOrDefault(t => string.Compare(t.Name, fields[2], StringComparison.OrdinalIgnoreCase) == 0);
                if (type == null || CheckVarName(g, fields[1], 0) != OK)
                    return 0;
                DbObject v = Add(project, Kind.Variable, fields[1], groupID);
                v.TypeID = type.Id;
                v.Dimension = dimension;
                v.StringLength = stringLength;
                v.Flags = flags;
                v.InitValue = fields[6].Length == 0 ? null : fields[6];
                foreach (string f in fields.Skip(7))
                {
                    int eq = f.IndexOf('=');
                    uint index;
                    if (eq < 2 || !uint.TryParse(f.Substring(1, eq - 1), out index))
                        continue;
                    (f[0] == 'C' ? v.Comments : v.Properties)[index] = f.Substring(eq + 1);
                }
                Insert(g, v.Id, beforeID);
                return Keep(project, v.Id);
            }
        }

        #endregion

        #region Folders and files

        public static uint GetNbFolder(uint client, uint projectID, uint parentID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                return project == null ? 0u : (uint)Objects(project.Folders).Count(f => f.Parent == parentID);
            }
        }

        public static uint GetFolders(uint client, uint projectID, uint parentID, uint[] ids)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || ids == null)
                    return 0;
                uint n = 0;
                foreach (DbObject f in Objects(project.Folders).Where(f => f.Parent == parentID))
                {
                    if (n < ids.Length)
                        ids[n++] = f.Id;
                }
                return n;
            }
        }

        public static IntPtr GetFolderDesc(uint client, uint projectID, uint folderID)
        {
            lock (s_sync)
            {
                DbObject f = Get(FindProject(client, projectID), folderID, Kind.Folder);
                return f == null ? IntPtr.Zero : ToBuffer(f.Name);
            }
        }

        /// <summary>
        /// Creates a folder under parentID (0: the root); the result is its ID, zero on failure.
        /// </summary>
        public static uint CreateFolder(uint client, uint projectID, uint parentID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || string.IsNullOrEmpty(name) || (parentID != 0 && Get(project, parentID, Kind.Folder) == null)
                    || Objects(project.Folders).Any(f => f.Parent == parentID && string.Compare(f.Name, name, StringComparison.OrdinalIgnoreCase) == 0))
                    return 0;
                DbObject folder = Add(project, Kind.Folder, name, parentID);
                project.Folders.Add(folder.Id);
                return Keep(project, folder.Id);
            }
        }

        public static uint DeleteFolder(uint client, uint projectID, uint folderID)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject folder = Get(project, folderID, Kind.Folder);
                if (folder == null)
                    return ERR_BADOBJECT;
                if (Objects(project.Folders).Any(f => f.Parent == folderID))
                    return ERR_NOTEMPTY;
                foreach (DbObject p in Objects(project.Programs).Where(p => p.Parent == folderID))
                    p.Parent = folder.Parent;
                project.Folders.Remove(folderID);
                Remove(folder);
                return Keep(project, OK);
            }
        }

        public static uint RenameFolder(uint client, uint projectID, uint folderID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                DbObject folder = Get(project, folderID, Kind.Folder);
                if (folder == null)
                    return ERR_BADOBJECT;
                if (string.IsNullOrEmpty(name))
                    return ERR_BADNAME;
                if (Objects(project.Folders).Any(f => f.Id != folderID && f.Parent == folder.Parent && string.Compare(f.Name, name, StringComparison.OrdinalIgnoreCase) == 0))
                    return ERR_NAMEUSED;
                folder.Name = name;
                return Keep(project, OK);
            }
        }

        /// <summary>
        /// Files of the project folder with the given extension, each given an ID on first sight.
        /// </summary>
        private static List<uint> ProjectFiles(Project project, string extension)
        {
            if (project == null || !Directory.Exists(project.Path))
                return new List<uint>();
            List<uint> ids = new List<uint>();
            foreach (string file in Directory.GetFiles(project.Path, "*" + extension).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                string name = Path.GetFileName(file);
                DbObject known = ByName(project.Files, name);
                if (known == null)
                {
                    known = Add(project, Kind.File, name, 0);
                    project.Files.Add(known.Id);
                }
                ids.Add(known.Id);
            }
            return ids;
        }

        /// <summary>
        /// Name of a file of the project folder (IntPtr.Zero for an unknown ID).
        /// </summary>
        public static IntPtr GetFileDesc(uint client, uint projectID, uint fileID)
        {
            lock (s_sync)
            {
                DbObject f = Get(FindProject(client, projectID), fileID, Kind.File);
                return f == null ? IntPtr.Zero : ToBuffer(f.Name);
            }
        }

        /// <summary>
        /// ID of a file of the project folder, given on first sight; zero when the folder has no
        /// such file.
        /// </summary>
        public static uint FindFile(uint client, uint projectID, string name)
        {
            lock (s_sync)
            {
                Project project = FindProject(client, projectID);
                if (project == null || string.IsNullOrEmpty(name) || !File.Exists(Path.Combine(project.Path, name)))
                    return 0;
                ProjectFiles(project, Path.GetExtension(name));
                DbObject f = ByName(project.Files, name);
                return f == null ? 0 : f.Id;
            }
        }

        public static uint GetNbFile(uint client, uint projectID, string extension)
        {
            lock (s_sync)
                return (uint)ProjectFiles(FindProject(client, projectID), extension).Count;
        }

        public static uint GetFiles(uint client, uint projectID, string extension, uint[] ids)
        {
            lock (s_sync)
            {
                if (ids == null)
                    return 0;
                uint n = 0;
                foreach (uint id in ProjectFiles(FindProject(client, projectID), extension))
                {
                    if (n < ids.Length)
                        ids[n++] = id;
                }
                return n;
            }
        }

        #endregion
    }
}
