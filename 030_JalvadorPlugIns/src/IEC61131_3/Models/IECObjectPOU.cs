using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A program unit (POU) of an IEC project: a main program, a sub-program, a user function block
    /// (UDFB) or an action of another program. The project database keeps its name, language,
    /// kind, folder and properties, and a group of local variables of the same name; the code is a
    /// file of the project folder named after the unit (GetProgramPath). An action is named
    /// "Program@Action".
    /// </summary>
    public abstract class IECObjectPOU : IECObject, ISubItem, IDragDropSource, IDragDropDataSource
    {
        /// <summary>
        /// Protect locks the unit's source; AutoProtect protects it each time the project is
        /// saved.
        /// </summary>
        public enum ProtectOption
        {
            Protect,
            AutoProtect,
            Unprotect
        }

        /// <summary>
        /// Kind of unit as the database's section flags (this build's own values for the kinds the
        /// callers do not give: 1 main program and 16 UDFB are theirs).
        /// </summary>
        internal const uint SECTION_PROGRAM = 1;
        internal const uint SECTION_SUBPROGRAM = 2;
        internal const uint SECTION_UDFB = 16;

        /// <summary>
        /// Property indexes kept by the database for a unit (this build's own values, beside the
        /// folder path 4096 and the library name 9 that the type classes read).
        /// </summary>
        internal const uint PROP_FOLDERPATH = 4096;
        internal const uint PROP_LIBRARY = 9;
        internal const uint PROP_AUTOPROTECT = 4100;
        internal const uint PROP_PROTECTED = 4101;
        internal const uint PROP_HIDDEN = 4102;
        internal const uint PROP_DISABLEDINCYCLE = 4103;
        internal const uint COMMENT_DESCRIPTION = 2;

        /// <summary>
        /// Separates a program's name from an action's name in the action's own name.
        /// </summary>
        public const char ActionSeparator = '@';

        private string _cachedName;

        /// <summary>
        /// A unit loaded from the database.
        /// </summary>
        protected IECObjectPOU(IECContainer project, uint itemID)
            : base(project, itemID, null, VirtualFolderItemType.Item)
        {
            _cachedName = ReadName();
            IsHidden = !string.IsNullOrEmpty(DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_HIDDEN));
            PlaceInFolder();
        }

        /// <summary>
        /// Creates a new unit in the database. A unit with a parent is an action of the parent and
        /// is named "Parent@name".
        /// </summary>
        protected IECObjectPOU(IECContainer project, string name, string desc, uint language, uint section, bool isSubProgram, VirtualFolder folder, bool isHidden, IECObjectPOU parent)
            : base(project, 0, null, VirtualFolderItemType.Item)
        {
            string fullName = parent != null ? parent.ItemName + ActionSeparator + name : name;
            using (new DisableOnlineChange(Container))
            using (Container.DisableNotifications())
            {
                ItemID = DBSrv.CreateProgram(Container.DbClient, Container.ProjectID, language,
                                             isSubProgram ? SECTION_SUBPROGRAM : section,
                                             folder != null ? folder.ItemID : 0, fullName);
            }
            if (ItemID == 0)
                throw new ApplicationException(string.Format(Localizable.FormatCantCreateType, fullName));

            _cachedName = fullName;
            if (isHidden)
                DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_HIDDEN, "1");
            IsHidden = isHidden;
            if (!string.IsNullOrEmpty(desc))
                DBSrv.SetComment(Container.DbClient, Container.ProjectID, ItemID, COMMENT_DESCRIPTION, desc);
            DBSrv.RegisterProgramChanges(Container.DbClient, Container.ProjectID, ItemID);

            if (parent == null)
                Folder = folder ?? project.EnsureDefaultFolder(this);
        }

        private string ReadName()
        {
            uint language, folderID, flags;
            using (DBSrv.LockStringValueBuffer())
                return PtrToString.PtrToStringUnicode(DBSrv.GetProgramDesc(Container.DbClient, Container.ProjectID, ItemID, out language, out folderID, out flags));
        }

        private uint ReadSection()
        {
            uint language, folderID, flags;
            using (DBSrv.LockStringValueBuffer())
                DBSrv.GetProgramDesc(Container.DbClient, Container.ProjectID, ItemID, out language, out folderID, out flags);
            return flags;
        }

        /// <summary>
        /// Puts a loaded unit in the folder its stored path names, else in the default folder of
        /// its kind; actions are shown under their program, not in a folder.
        /// </summary>
        private void PlaceInFolder()
        {
            if (IsAction)
                return;
            string path = DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_FOLDERPATH);
            VirtualFolder fallback = Container.RootFolder != null ? Container.EnsureDefaultFolder(this) : null;
            Folder = Container.RootFolder != null && !string.IsNullOrEmpty(path) ? Container.FindFolder(path, fallback) : fallback;
        }

        #region Execution

        /// <summary>
        /// False for a main program left out of the task's cycle.
        /// </summary>
        public bool IsEnabledInCycle
        {
            get { return string.IsNullOrEmpty(DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_DISABLEDINCYCLE)); }
            set
            {
                if (value != IsEnabledInCycle)
                {
                    DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_DISABLEDINCYCLE, value ? string.Empty : "1");
                    NotifyPropertyChanged("IsEnabledInCycle");
                    Container.SetDirty("IECObjectPOU.IsEnabledInCycle");
                }
            }
        }

        /// <summary>
        /// Moves the program one place up (or down) in the execution order; false when it cannot.
        /// </summary>
        public bool Move(bool up)
        {
            return Container.MoveProgram(this, up);
        }

        /// <summary>
        /// The conversions <see cref="ConvertTo"/> keeps the code of: a ladder program (LD) to the
        /// free-form ladder (FFLD), the legacy ladder check's conversion. Not for a protected unit.
        /// </summary>
        public bool CanConvertTo(POULanguage language)
        {
            return language != Language && !IsProtected && Language == POULanguage.LD && language == POULanguage.FFLD;
        }

        /// <summary>
        /// Gives the program to another language: a program of that language with the same name,
        /// description, folder, code and local variables takes its place. The program itself is
        /// given back when it is already in that language.
        /// </summary>
        public IECObjectPOU ConvertTo(POULanguage language)
        {
            if (language == Language)
                return this;
            IECContainer container = Container;
            string file = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "icedd"));
            try
            {
                ExportToFile(file);
                XDocument doc = XDocument.Load(file);
                doc.Root.SetAttributeValue("Language", language);
                doc.Save(file);
                string name = ItemName;
                VirtualFolder folder = Folder;
                container.DeleteProgram(this);
                IECObjectPOU converted = container.ImportProgram(null, Jalvador.Themes.WindowLocation.ParentWindow, file, name, null);
                if (converted != null && folder != null && !converted.IsAction)
                    converted.Folder = folder;
                return converted;
            }
            finally
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// A copy of the unit under a new name: a unit of the same language and kind (an action of
        /// the same program), in the same folder, with its description, code and local variables.
        /// </summary>
        public override IECObject Copy(string newName)
        {
            IECObjectPOU copy = Container.AddNewProgram(newName, Description, Language, ExecStyle, null, IsAction ? null : Folder, false, true, false, IsHidden, ParentProgram);
            copy.Text = Text;
            IECObjectGroup group = copy.Group;
            if (group != null)
            {
                foreach (IECObjectVariable v in ProgramVariables)
                    group.CreateVariable(v.VariableType, v.StringLength, v.IsInput, v.IsOutput, v.DisplayName, v.IndexInGroup, null, v.Comment, v.IsReadOnly, v.ArrayMultyDimension, v.InitialValue);
            }
            return copy;
        }

        #endregion

        #region Suggestions

        /// <summary>
        /// The names a watch may use in the task: its global variables by name, the local variables
        /// of each program (of the program given only, when one is) as "program\variable".
        /// </summary>
        public static IEnumerable<string> ListVariablesSuggestions(IECContainer task, IECObjectPOU program)
        {
            List<string> result = new List<string>();
            if (task == null || !task.IsContentLoaded)
                return result;
            foreach (IECObjectGroup group in new[] { task.GlobalVariables, task.RetainVariables, task.TaskVariables })
            {
                if (group != null)
                    result.AddRange(group.Variables.Select(v => v.DisplayName));
            }
            foreach (IECObjectPOU p in task.Programs.Where(p => program == null || p == program))
            {
                IECObjectGroup group = p.Group;
                if (group != null)
                    result.AddRange(group.Variables.Select(v => string.Format("{0}\\{1}", p.ItemName, v.DisplayName)));
            }
            return result.Distinct().OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The suggestions of a watch are ready at once: the result is complete when it is made and
        /// carries its source, from which GetSuggestions gives them.
        /// </summary>
        public sealed class BeginGetSuggestionsAsyncResult : IAsyncResult, IDisposable
        {
            private readonly System.Threading.ManualResetEvent _done = new System.Threading.ManualResetEvent(true);

            public BeginGetSuggestionsAsyncResult(IWatchVariableAutoComplete source)
            {
                AsyncState = source;
            }

            public object AsyncState { get; private set; }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { return _done; }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }

            public void Dispose()
            {
                _done.Dispose();
            }
        }

        #endregion

        #region Names and kind

        /// <summary>
        /// True when the name has the form "program@action"; the two parts are given out.
        /// </summary>
        public static bool ProgramIsAction(string name, out string programName, out string actionName)
        {
            programName = name;
            actionName = null;
            if (string.IsNullOrEmpty(name))
                return false;
            int at = name.IndexOf(ActionSeparator);
            if (at <= 0 || at == name.Length - 1)
                return false;
            programName = name.Substring(0, at);
            actionName = name.Substring(at + 1);
            return true;
        }

        public override string ItemName
        {
            get { return _cachedName; }
        }

        /// <summary>
        /// The unit's name; an action shows its own part only.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                string program, action;
                return ProgramIsAction(_cachedName, out program, out action) ? action : _cachedName;
            }
            set
            {
                if (value != DisplayName)
                    Rename(value);
            }
        }

        public override string ItemType
        {
            get { return "POU"; }
        }

        public POULanguage Language
        {
            get
            {
                uint language = DBSrv.GetKindOfObject(ItemID);
                if (language == (uint)DBConstants.LD_ST) return POULanguage.ST;
                if (language == (uint)DBConstants.LD_LD) return POULanguage.LD;
                if (language == (uint)DBConstants.LD_FBD) return POULanguage.FBD;
                if (language == (uint)DBConstants.LD_SFC) return POULanguage.SFC;
                if (language == (uint)DBConstants.LD_IL) return POULanguage.IL;
                return POULanguage.FFLD;
            }
        }

        /// <summary>
        /// The base of the line numbers in the unit's code (1 for ST, 0 for the others).
        /// </summary>
        public int CodeLineBase
        {
            get
            {
                POUDescriptor descriptor = InternalGetDescriptor() as POUDescriptor;
                return descriptor != null ? descriptor.ProgramLanguageCodeLineBase : 0;
            }
        }

        public bool IsUDFB
        {
            get { return (ReadSection() & SECTION_UDFB) != 0; }
        }

        public bool IsSubProgram
        {
            get { return (ReadSection() & SECTION_SUBPROGRAM) != 0; }
        }

        public bool IsAction
        {
            get
            {
                string program, action;
                return ProgramIsAction(_cachedName, out program, out action);
            }
        }

        public POUType ExecStyle
        {
            get
            {
                if (IsAction) return POUType.Action;
                if (IsUDFB) return POUType.UDFB;
                if (IsSubProgram) return POUType.SubProgram;
                return POUType.Main;
            }
        }

        /// <summary>
        /// The program an action belongs to; null for any other unit.
        /// </summary>
        public IECObjectPOU ParentProgram
        {
            get
            {
                string program, action;
                return ProgramIsAction(_cachedName, out program, out action) ? Container.FindProgram(program) : null;
            }
        }

        /// <summary>
        /// The editors' name for <see cref="ParentProgram"/>: the program an action belongs to.
        /// </summary>
        public IECObjectPOU ParentPOU
        {
            get { return ParentProgram; }
        }

        /// <summary>
        /// The project tree's entry of this unit: its descriptor (the language) with the unit set,
        /// so that adding it by the user opens its editor.
        /// </summary>
        public SubItem_POU SubItemContext
        {
            get { return new SubItem_POU(Container, InternalGetDescriptor() as POUDescriptor, this); }
        }

        /// <summary>
        /// A variable the unit's code can name: its own local first, then its parent program's
        /// (for an action), then the global, task and retain variables; names match ignoring
        /// case. Null when there is none.
        /// </summary>
        public IECObjectVariable FindVariable(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            IECObjectVariable variable = Group?.FindVariable(name);
            if (variable != null)
                return variable;
            IECObjectPOU parent = ParentProgram;
            variable = parent?.Group?.FindVariable(name);
            if (variable != null)
                return variable;
            return Container.AllVisibleFrom(null).FirstOrDefault(v => string.Equals(v.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Declares a local variable of the unit (BOOL; a free name from "NewVar" when none is
        /// given) at the index given, -1 for the end; an input or output for a block. Null when
        /// the unit has no group of locals.
        /// </summary>
        public IECObjectVariable CreateNewVariable(string name, bool isInput, bool isOutput, int index)
        {
            IECObjectGroup group = Group;
            if (group == null)
                return null;
            if (string.IsNullOrEmpty(name))
                name = ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName("NewVar", group);
            return group.CreateVariable("BOOL", 0, isInput, isOutput, name, index, null);
        }

        /// <summary>
        /// The actions of this program.
        /// </summary>
        public IEnumerable<IECObjectPOU> Actions
        {
            get
            {
                string prefix = _cachedName + ActionSeparator;
                return Container.Programs.Where(p => p != this && p.ItemName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        /// <summary>
        /// A unit that comes from a library (its library name is set).
        /// </summary>
        public override bool IsExternal
        {
            get { return !string.IsNullOrEmpty(DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_LIBRARY)); }
        }

        public override string Description
        {
            get
            {
                uint length = DBSrv.GetCommentLength(Container.DbClient, Container.ProjectID, ItemID, COMMENT_DESCRIPTION);
                return DBSrv.GetComment(Container.DbClient, Container.ProjectID, ItemID, COMMENT_DESCRIPTION, length + 1);
            }
            set
            {
                if (value != Description)
                {
                    DBSrv.SetComment(Container.DbClient, Container.ProjectID, ItemID, COMMENT_DESCRIPTION, value);
                    NotifyPropertyChanged("Description");
                    Container.SetDirty("IECObjectPOU.Description");
                }
            }
        }

        #endregion

        #region Rename

        public override bool IsSupportRename
        {
            get { return true; }
        }

        public override bool CanRename
        {
            get { return !IsLocked && !IsExternal && !IsProtected && Container.IsEditable; }
        }

        /// <summary>
        /// Renames the unit, its local variable group and its actions. Throws when the database
        /// refuses the name.
        /// </summary>
        public void Rename(string newName)
        {
            string program, action;
            string oldName = _cachedName;
            string newFullName = ProgramIsAction(oldName, out program, out action) ? program + ActionSeparator + newName : newName;
            if (string.Compare(oldName, newFullName) == 0)
                return;
            uint error;
            using (new DisableOnlineChange(Container))
            using (Container.DisableNotifications())
                error = DBSrv.RenameProgram(Container.DbClient, Container.ProjectID, ItemID, newFullName);
            if (error != DBConst.IEC_OK)
                throw new ApplicationException(PtrToString.PtrToStringUnicode(DBSrv.GetMessage(error)));

            string oldPath = GetProgramPath(oldName);
            _cachedName = newFullName;
            if (File.Exists(oldPath))
                File.Move(oldPath, GetProgramPath());

            foreach (IECObjectPOU a in Container.Programs.Where(p => p != this && p.ItemName.StartsWith(oldName + ActionSeparator, StringComparison.OrdinalIgnoreCase)).ToList())
                a.Rename(a.DisplayName, newFullName);

            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("ItemName");
            Container.OnRenameProgram(ItemID);
            Container.SetDirty("IECObjectPOU.Rename");
        }

        /// <summary>
        /// Follows a rename of the program this action belongs to.
        /// </summary>
        private void Rename(string actionName, string newProgramName)
        {
            string oldPath = GetProgramPath();
            string newFullName = newProgramName + ActionSeparator + actionName;
            if (DBSrv.RenameProgram(Container.DbClient, Container.ProjectID, ItemID, newFullName) == DBConst.IEC_OK)
            {
                _cachedName = newFullName;
                if (File.Exists(oldPath))
                    File.Move(oldPath, GetProgramPath());
                NotifyPropertyChanged("ItemName");
            }
        }

        public override void Rename(FrameworkElement sender)
        {
            string newName = IECObjectType.SelectNewTypeName(sender, Container, DisplayName, Localizable.StrRename, Localizable.StrEnterNewTypeName);
            if (newName != null)
                Rename(newName);
        }

        #endregion

        #region Code

        /// <summary>
        /// The file of the unit's code in the project folder.
        /// </summary>
        public string GetProgramPath()
        {
            return GetProgramPath(_cachedName);
        }

        private string GetProgramPath(string name)
        {
            POUDescriptor descriptor = InternalGetDescriptor() as POUDescriptor;
            string extension = descriptor != null ? descriptor.FileExtensions.First() : ".POU";
            return Path.Combine(Container.IECProjectPath ?? string.Empty, name + extension);
        }

        /// <summary>
        /// The unit's code; empty when it has none yet. Setting it throws while the unit is
        /// locked.
        /// </summary>
        public virtual string Text
        {
            get
            {
                string path = GetProgramPath();
                return File.Exists(path) ? File.ReadAllText(path, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding) : string.Empty;
            }
            set
            {
                if (IsLocked)
                    throw new ApplicationException(Localizable.StrItemIsProtected);
                if (value != Text)
                {
                    File.WriteAllText(GetProgramPath(), value ?? string.Empty, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
                    DBSrv.RegisterProgramChanges(Container.DbClient, Container.ProjectID, ItemID);
                    NotifyPropertyChanged("Text");
                    Container.SetDirty(string.Format("IECObjectPOU.Text({0})", DisplayName));
                }
            }
        }

        public override bool IsLocked
        {
            get { return DBSrv.IsObjectLocked(ItemID) != 0; }
            set
            {
                if (value != IsLocked)
                {
                    if (value)
                        DBSrv.LockProgram(Container.DbClient, Container.ProjectID, ItemID);
                    else
                        DBSrv.UnlockProgram(Container.DbClient, Container.ProjectID, ItemID);
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// The group of the unit's local variables (the group named as the unit).
        /// </summary>
        public IECObjectGroup Group
        {
            get { return Container.FindGroup(_cachedName); }
        }

        public IEnumerable<IECObjectVariable> ProgramVariables
        {
            get
            {
                IECObjectGroup group = Group;
                return group != null ? group.Variables : Enumerable.Empty<IECObjectVariable>();
            }
        }

        #endregion

        #region Protection

        /// <summary>
        /// The password with which the unit is protected each time the project is saved; empty
        /// when it is not.
        /// </summary>
        public string AutoProtect
        {
            get { return DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_AUTOPROTECT); }
            set
            {
                if (value != AutoProtect)
                {
                    DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_AUTOPROTECT, value);
                    NotifyPropertyChanged("AutoProtect");
                    Container.SetDirty("IECObjectPOU.AutoProtect");
                }
            }
        }

        /// <summary>
        /// A protected unit's code cannot be opened.
        /// </summary>
        public override bool IsProtected
        {
            get { return !string.IsNullOrEmpty(DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_PROTECTED)); }
        }

        #endregion

        #region Folder

        public override VirtualFolder Folder
        {
            get
            {
                return base.Folder;
            }
            set
            {
                base.Folder = value;
                if (value != null && !IsExternal && ItemID != 0)
                {
                    VirtualFolder defaultFolder = Container.EnsureDefaultFolder(this);
                    string newPath = value == defaultFolder ? string.Empty : value.FullPath;
                    if (newPath != DBSrv.GetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_FOLDERPATH))
                    {
                        DBSrv.SetProperty(Container.DbClient, Container.ProjectID, ItemID, PROP_FOLDERPATH, newPath);
                        Container.SetDirty("IECObjectPOU.Folder");
                        if (value != defaultFolder && !value.IsCreated)
                            value.Create();
                    }
                }
            }
        }

        #endregion

        #region Project

        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            List<CompatibilityIssue> issues = null;
            IECObjectGroup group = Group;
            if (group != null)
            {
                IEnumerable<CompatibilityIssue> groupIssues = group.CompatibilityCheck(controller);
                if (groupIssues != null && groupIssues.Any())
                    (issues = issues ?? new List<CompatibilityIssue>()).AddRange(groupIssues);
            }
            return issues;
        }

        /// <summary>
        /// Deletes the unit, its actions, its variables and its code from the project.
        /// </summary>
        public override void RemoveFromProject()
        {
            if (Container.IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);
            foreach (IECObjectPOU action in Actions)
                action.RemoveFromProject();

            string path = GetProgramPath();
            uint error;
            using (new DisableOnlineChange(Container))
            using (Container.DisableNotifications())
                error = DBSrv.DeleteProgram(Container.DbClient, Container.ProjectID, ItemID);
            if (error != DBConst.IEC_OK)
                throw new ApplicationException(PtrToString.PtrToStringUnicode(DBSrv.GetMessage(error)));
            if (File.Exists(path))
                File.Delete(path);
            base.RemoveFromProject();
            Container.OnRemoveGroup(DBSrv.FindGroup(Container.DbClient, Container.ProjectID, _cachedName));
            Container.RemoveProgramObject(this);
            Container.SetDirty(string.Format("RemoveProgram({0})", _cachedName));
        }

        /// <summary>
        /// Writes the unit to a file that ImportProgram reads back: its name, language, kind,
        /// description, code and local variables.
        /// </summary>
        public virtual void ExportToFile(string path)
        {
            XElement variables = new XElement("Variables");
            IECObjectGroup group = Group;
            if (group != null)
            {
                foreach (IECObjectVariable v in group.Variables)
                {
                    if (DBSrv.SerializeVar(Container.DbClient, Container.ProjectID, group.ItemID, v.ItemID) == DBConst.IEC_OK)
                    {
                        using (DBSrv.LockStringValueBuffer())
                            variables.Add(new XElement("Variable", PtrToString.PtrToStringUnicode(DBSrv.GetSerBuffer(Container.DbClient))));
                    }
                }
                DBSrv.ReleaseSerBuffer(Container.DbClient);
            }
            XDocument doc = new XDocument(new XElement("POU",
                new XAttribute("Name", DisplayName),
                new XAttribute("Language", Language),
                new XAttribute("Kind", ExecStyle),
                new XElement("Description", Description ?? string.Empty),
                new XElement("Code", Text),
                variables));
            doc.Save(path);
        }

        #endregion

        #region ISubItem

        public IProjectItem Parent
        {
            get { return Container; }
        }

        ISubItemDescriptor ISubItem.Descriptor
        {
            get { return InternalGetDescriptor() as ISubItemDescriptor; }
        }

        IItemDescriptorBase IItemBase.Descriptor
        {
            get { return InternalGetDescriptor(); }
        }

        public new ISubItemDescriptor Descriptor
        {
            get { return InternalGetDescriptor() as ISubItemDescriptor; }
        }

        public string FileName
        {
            get { return Path.GetFileName(GetProgramPath()); }
        }

        public string FileNameAndPath
        {
            get { return GetProgramPath(); }
        }

        public IProject Project
        {
            get { return Container.Project; }
        }

        public bool IsEditableItem
        {
            get { return Container.IsEditable && !IsProtected; }
        }

        public IEnumerable<IItemBase> ChildItems
        {
            get { return Actions; }
        }

        /// <summary>
        /// Opens the unit's editor.
        /// </summary>
        public void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            new Views.ItemViewHibernation().OpenItemWindow(this);
        }

        public void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
            IECObjectPOU action = item as IECObjectPOU;
            if (action != null && Actions.Contains(action))
                action.RemoveFromProject();
        }

        public void OnDelete()
        {
            RemoveFromProject();
        }

        #endregion

        #region Drag and drop

        public void DoDragDrop(DependencyObject source)
        {
            DataObject data = new DataObject();
            data.SetData(typeof(IECObjectPOU), this);
            DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
        }

        public DragDropEffects FillDragData(IDataObject dataObject)
        {
            dataObject.SetData(typeof(IECObjectPOU), this);
            return DragDropEffects.Move;
        }

        #endregion
    }
}
