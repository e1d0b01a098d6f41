using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Jalvador.Themes;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The members of the container that the other pieces call and none of them holds: the item
    /// events and their raising, the dirty state, the caches of types, the program, recipe and spy
    /// list management, the project's opening and closing in the project database.
    /// </summary>
    public abstract partial class IECContainer
    {
        #region Events

        public event ProjectItemEventHandler AddType;
        public event ProjectItemEventHandler RemoveType;
        public event ProjectItemEventHandler AddProgram;
        public event ProjectItemEventHandler RemoveProgram;
        public event ProjectItemEventHandler RenameProgram;
        public event ProjectItemEventHandler AddGroup;
        public event ProjectItemEventHandler RemoveGroup;
        public event ProjectItemEventHandler AddFile;
        public event ProjectItemEventHandler RemoveFile;
        public event ProjectItemEventHandler AddVariable;
        public event ProjectItemEventHandler RenameVariable;
        public event ProjectItemEventHandler DeleteVariable;
        public event ProjectItemEventHandler ChangeVariable;
        public event ProjectItemEventHandler ImportVariables;

        /// <summary>
        /// Asked before a program is removed; a handler may cancel.
        /// </summary>
        public event CancelEventHandler CanRemoveProgram;

        /// <summary>
        /// Raises an item event for the object, then tells the subclass (bindings follow the
        /// changes of variables and groups).
        /// </summary>
        protected void RaiseEvent(ProjectItemEventHandler handler, IECObject item, GlobalDataManager.ModificationType modificationType)
        {
            handler?.Invoke(item, ProjectItemEventArgs.Empty);
            OnRaiseEvent(item, modificationType);
        }

        public virtual void OnRaiseEvent(IECObject bindingTarget, GlobalDataManager.ModificationType modificationType)
        {
        }

        #endregion

        #region Dirty state

        /// <summary>
        /// Marks the project as changed: its item must be saved and its file sent again.
        /// </summary>
        internal virtual void SetDirtyCore()
        {
            ContentModified = true;
            FileNeedsZipping = true;
            FileNeedsUpload = true;
            Project?.SetDirty();
        }

        #endregion

        #region Types

        /// <summary>
        /// Forgets the lists of types and their descriptions; they are read again on next use.
        /// </summary>
        public virtual void ClearCachedTypes()
        {
            _cachedSupportedTypes = null;
            _cachedSupportedSimpleTypes = null;
            _cachedAvailableTypes = null;
            _cachedAvailableSimpleTypes = null;
            _cachedCompletionList = null;
            _cachedTypeInfo.Clear();
            if (IsCrossNotificationsEnabled)
            {
                NotifyPropertyChanged("SupportedTypes");
                NotifyPropertyChanged("SupportedSimpleTypes");
                NotifyPropertyChanged("AvailableTypes");
                NotifyPropertyChanged("AvailableSimpleTypes");
            }
        }

        #endregion


        #region State of the project

        /// <summary>
        /// True while the project is open in the project database.
        /// </summary>
        public bool IsContentLoaded
        {
            get { return _dbSrvClient != null && DbClient != 0 && ProjectID != 0; }
        }

        /// <summary>
        /// True once the programs, types, groups and files of the open project are loaded.
        /// </summary>
        public bool ProjectItemsLoaded { get; protected set; }

        /// <summary>
        /// The online (debug) connection of the project, while one exists.
        /// </summary>
        public OnlineManager DebugManager
        {
            get { return _debugManager; }
            internal set
            {
                if (_debugManager != value)
                {
                    _debugManager = value;
                    NotifyPropertyChanged("DebugManager");
                }
            }
        }

        public ObservableCollection<Bookmark> Bookmarks
        {
            get { return _bookmarks; }
        }

        /// <summary>
        /// The file that keeps the editing data of the item (bookmarks, breakpoints) beside its
        /// item file: in the folder given, or the project's folder when it is null.
        /// </summary>
        public string MetadataFilePath(string folder)
        {
            return Path.Combine(folder ?? ProjectFolder, FileName + MetadataFileExtension);
        }

        /// <summary>
        /// Extension of the metadata file (this build's own).
        /// </summary>
        public const string MetadataFileExtension = ".metadata";

        /// <summary>
        /// While the returned object lives, changes do not mark the item dirty; with ignoreAll the
        /// item events are not raised either.
        /// </summary>
        public IDisposable IgnoreSetDirtyRequests(bool ignoreAll = true)
        {
            return new DisableSetDirtyRequests(this, ignoreAll);
        }

        /// <summary>
        /// Closes the project in the project database and forgets its items; with
        /// clearEditMetadata the bookmarks are dropped too.
        /// </summary>
        public void CloseIECProject(bool clearEditMetadata)
        {
            if (_debugManager != null)
            {
                _debugManager.Dispose();
                _debugManager = null;
            }

            if (_dbSrvClient != null)
            {
                ResetContainers();
                _types.Clear();
                _udfbs.Clear();
                _libFBs.Clear();
                _structures.Clear();
                _unions.Clear();
                ClearCachedTypes();
                if (DbClient != 0)
                {
                    if (ProjectID != 0)
                        DBSrv.CloseProject(DbClient, ProjectID);
                    DBSrv.Disconnect(DbClient);
                }
                _dbSrvClient.Project = null;
                _dbSrvClient.Dispose();
                _dbSrvClient = null;
                DbClient = 0;
                ItemID = 0;
                ProjectItemsLoaded = false;
                NotifyPropertyChanged("IsContentLoaded");
            }

            if (clearEditMetadata)
                _bookmarks.Clear();
        }

        private void Project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The types a declaration may use depend on the controller.
            if (e.PropertyName == "Controller")
                ClearCachedTypes();
        }

        /// <summary>
        /// Follows every change of the programs, types, groups and files: the item is modified,
        /// the lists of blocks are built again.
        /// </summary>
        private void ProjectContentChanged(IECObject sender, ProjectItemEventArgs args)
        {
            if (!ProjectItemsLoaded)
                return;
            ClearCachedTypes();
            RefreshFunctionBlocks();
            NotifyPropertyChanged("ProjectItems");
        }

        /// <summary>
        /// A removed program takes its breakpoints and bookmarks with it.
        /// </summary>
        private void ProjectContainerRemoveProgram(IECObject sender, ProjectItemEventArgs args)
        {
            IECObjectPOU program = sender as IECObjectPOU;
            if (program == null)
                return;
            foreach (Bookmark bookmark in _bookmarks.Where(b => string.Compare(b.ProgramName, program.ItemName, true) == 0).ToList())
                _bookmarks.Remove(bookmark);
            BreakpointManager breakpoints = (this as ContainerTask)?.BreakpointManager;
            if (breakpoints != null)
            {
                foreach (IBreakpoint bp in breakpoints.AllBreakpoints.OfType<Breakpoint>().Where(b => string.Compare(b.ProgramName, program.ItemName, true) == 0).ToList())
                    breakpoints.DeleteBreakpoint(bp);
            }
        }

        /// <summary>
        /// Gives names of this project whose form changed (a program or type renamed) to the
        /// other items of the motion project.
        /// </summary>
        internal void UpdateNameReferences()
        {
            ClearCachedTypes();
            RefreshFunctionBlocks();
            NotifyPropertyChanged("Programs");
            NotifyPropertyChanged("Types");
        }

        #endregion

        #region Types

        public ObservableCollection<FunctionBlockInfo> UDFBs { get { return _udfbs; } }

        public ObservableCollection<FunctionBlockInfo> LibFBs { get { return _libFBs; } }

        public ObservableCollection<FunctionBlockInfo> Structures { get { return _structures; } }

        public ObservableCollection<FunctionBlockInfo> Unions { get { return _unions; } }

        /// <summary>
        /// Builds the lists of the function blocks written in the project and in the libraries it
        /// uses from its programs.
        /// </summary>
        public void RefreshFunctionBlocks()
        {
            _udfbs.Clear();
            _libFBs.Clear();
            if (!IsContentLoaded)
                return;
            uint nb = DBSrv.GetNbProgram(DbClient, ProjectID, 0xFF);
            if (nb == 0)
                return;
            uint[] ids = new uint[nb];
            DBSrv.GetPrograms(DbClient, ProjectID, 0xFF, ids);
            foreach (uint id in ids)
            {
                uint language, folder, section;
                string name;
                using (DBSrv.LockStringValueBuffer())
                    name = PtrToString.PtrToStringUnicode(DBSrv.GetProgramDesc(DbClient, ProjectID, id, out language, out folder, out section));
                if (section != IECObjectPOU.SECTION_UDFB || string.IsNullOrEmpty(name))
                    continue;
                if (!string.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, id, (uint)DBProps.TYPE_DESC)))
                    continue;
                string library = DBSrv.GetProperty(DbClient, ProjectID, id, (uint)DBProps.LIBRARY_NAME);
                DetailedTypeInfo info = GetTypeDetailedInfo(name);
                int inputs = info?.ChildrenElementTypes?.Count(k => k == DetailedTypeInfoChild.Input || k == DetailedTypeInfoChild.INOUT) ?? 0;
                int outputs = info?.ChildrenElementTypes?.Count(k => k == DetailedTypeInfoChild.Output || k == DetailedTypeInfoChild.INOUT) ?? 0;
                FunctionBlockInfo fb = new FunctionBlockInfo(name, string.Empty, library, 0, id, inputs, outputs, true, false, DbClient, ProjectID, false, true);
                if (string.IsNullOrEmpty(library))
                    _udfbs.Add(fb);
                else
                    _libFBs.Add(fb);
            }
        }

        /// <summary>
        /// The types a declaration may use on the controller of the project, by name.
        /// </summary>
        public SortedDictionary<string, TypeDefinition> SupportedTypes
        {
            get
            {
                if (_cachedSupportedTypes == null)
                    _cachedSupportedTypes = MakeTypeDefinitions(GetAllTypesAvailable(true, false).Keys);
                return _cachedSupportedTypes;
            }
        }

        /// <summary>
        /// The basic, enumerated and bit field types a declaration may use, by name.
        /// </summary>
        public SortedDictionary<string, TypeDefinition> SupportedSimpleTypes
        {
            get
            {
                if (_cachedSupportedSimpleTypes == null)
                    _cachedSupportedSimpleTypes = MakeTypeDefinitions(GetAllTypesAvailable(true, true).Keys);
                return _cachedSupportedSimpleTypes;
            }
        }

        /// <summary>
        /// Every type of the project, supported by the controller or not.
        /// </summary>
        public List<string> AvailableTypes
        {
            get
            {
                if (_cachedAvailableTypes == null)
                    _cachedAvailableTypes = GetAllTypesAvailable(false, false).Keys.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
                return _cachedAvailableTypes;
            }
        }

        public List<string> AvailableSimpleTypes
        {
            get
            {
                if (_cachedAvailableSimpleTypes == null)
                    _cachedAvailableSimpleTypes = GetAllTypesAvailable(false, true).Keys.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
                return _cachedAvailableSimpleTypes;
            }
        }

        private SortedDictionary<string, TypeDefinition> MakeTypeDefinitions(IEnumerable<string> names)
        {
            SortedDictionary<string, TypeDefinition> result = new SortedDictionary<string, TypeDefinition>(StringComparer.OrdinalIgnoreCase);
            GlobalDataManager.ITypeCompletionList completion = Project?.GlobalData != null ? GetTypeCompletionList() : null;
            foreach (string name in names)
            {
                if (result.ContainsKey(name))
                    continue;
                SharedLibrary.Global.ISystemDataType system = SharedLibrary.Global.SystemDataTypes.GetTypeByName(name);
                TypeDefinition definition = completion != null ? completion.GetTypeDefinition(name)
                    : system != null ? new TypeDefinition("StringTemplate", system) : new TypeDefinition((SharedLibrary.Global.DataType)null);
                result.Add(name, definition);
            }
            return result;
        }

        /// <summary>
        /// The kind flags of a type of the project database; 0 for a name that is not a type there.
        /// </summary>
        private uint GetTypeFlags(string type)
        {
            if (!IsContentLoaded || string.IsNullOrEmpty(type))
                return 0;
            uint id = DBSrv.FindType(DbClient, ProjectID, type);
            if (id == 0)
                return 0;
            uint flags;
            using (DBSrv.LockStringValueBuffer())
                DBSrv.GetTypeDesc(DbClient, ProjectID, id, out flags);
            return flags;
        }

        public bool IsEnum(string type)
        {
            return FindUserType(type) is IECObjectEnum || (GetTypeFlags(type) & (uint)PerseusBaseTypes.EnumType) != 0;
        }

        public bool IsBitField(string type)
        {
            return FindUserType(type) is IECObjectBitField || (GetTypeFlags(type) & (uint)PerseusBaseTypes.BitFieldType) != 0;
        }

        /// <summary>
        /// A basic, enumerated or bit field type: one value, no members.
        /// </summary>
        public bool IsSimpleType(string type)
        {
            if (string.IsNullOrEmpty(type))
                return false;
            if (SharedLibrary.Global.SystemDataTypes.GetTypeByName(type) != null || IsEnum(type) || IsBitField(type))
                return true;
            return (GetTypeFlags(type) & (uint)(PerseusBaseTypes.BasicType | PerseusBaseTypes.EnumType | PerseusBaseTypes.BitFieldType)) != 0;
        }

        /// <summary>
        /// A structure, union, function block or any other type with members.
        /// </summary>
        public bool IsComplexType(string type)
        {
            return !string.IsNullOrEmpty(type) && !IsSimpleType(type) && (FindUserType(type) != null || GetTypeFlags(type) != 0 || IsUDFBorStruct(type));
        }

        /// <summary>
        /// A function block written in the project or a library, or a structure or union type.
        /// </summary>
        public bool IsUDFBorStruct(string type)
        {
            if (string.IsNullOrEmpty(type))
                return false;
            if (FindUserType(type) is IECObjectComplexType)
                return true;
            Func<FunctionBlockInfo, bool> named = fb => string.Compare(fb.DisplayName, type, true) == 0;
            if (_structures.Any(named) || _unions.Any(named) || _udfbs.Any(named) || _libFBs.Any(named))
                return true;
            IECObjectPOU program = FindProgram(type);
            return program != null && program.IsUDFB;
        }

        /// <summary>
        /// True when the name is a function or function block (of the project, its libraries or
        /// the system); isFunction tells which (a block needs an instance, a function does not). A
        /// program that is not such a unit is counted only with includePrograms, as a function.
        /// </summary>
        public bool IsBlockOrFunction(IECObjectPOU caller, string name, out bool isFunction, bool includePrograms)
        {
            isFunction = false;
            if (string.IsNullOrEmpty(name))
                return false;
            IECObjectPOU program = FindProgram(name);
            if (program != null && program != caller)
            {
                if (program.IsUDFB)
                    return true;
                if (program.IsSubProgram || includePrograms)
                {
                    isFunction = true;
                    return true;
                }
            }
            Func<FunctionBlockInfo, bool> named = fb => string.Compare(fb.DisplayName, name, true) == 0;
            FunctionBlockInfo lib = _udfbs.FirstOrDefault(named) ?? _libFBs.FirstOrDefault(named);
            if (lib != null)
            {
                isFunction = !lib.IsInstanciable;
                return true;
            }
            uint flags = GetTypeFlags(name);
            if ((flags & (uint)PerseusBaseTypes.BlockType) != 0)
                return true;
            // A system function of the block registry.
            uint blockID = DBReg.FindBlock(name);
            if (blockID != 0)
            {
                uint category = 0, taskMask = 0, nbInputs = 0, nbOutputs = 0;
                using (DBReg.LockStringValueBuffer())
                    DBReg.GetBlockDesc(blockID, ref category, ref taskMask, ref nbInputs, ref nbOutputs);
                isFunction = (category & DBReg.CATEGORY_FUNCTIONBLOCK) == 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The enumerated types and bit fields of the project as nodes whose sub nodes are their
        /// values; a type without values gives its name only.
        /// </summary>
        public IEnumerable<VariableTreeNode> GetEnumeratedConstants(bool includeBitFields)
        {
            List<VariableTreeNode> result = new List<VariableTreeNode>();
            foreach (IECObjectType type in Types)
            {
                IEnumerable<string> values;
                if (type is IECObjectEnum)
                    values = (type as IECObjectEnum).EnumValues;
                else if (includeBitFields && type is IECObjectBitField)
                    values = (type as IECObjectBitField).Bits.Select(b => b.Name);
                else
                    continue;
                VariableTreeNode node = new VariableTreeNode();
                node.SymbolName = node.DisplayText = type.DisplayName;
                foreach (string value in values)
                {
                    VariableTreeNode child = new VariableTreeNode();
                    child.SymbolName = child.DisplayText = value;
                    node.SubItems.Add(child);
                }
                result.Add(node);
            }
            return result;
        }

        /// <summary>
        /// The values of an enumerated type or the bits of a bit field, by name; none for other
        /// types.
        /// </summary>
        public IEnumerable<string> GetEnumeratedConstants(string type)
        {
            IECObjectType userType = FindUserType(type);
            if (userType is IECObjectEnum)
                return (userType as IECObjectEnum).EnumValues;
            if (userType is IECObjectBitField)
                return (userType as IECObjectBitField).Bits.Select(b => b.Name);
            return Enumerable.Empty<string>();
        }

        #endregion


        #region Blocks

        /// <summary>
        /// The functions and function blocks a program may call: the project's own (the calling
        /// program left out), its libraries', with includeSystem the system's of the controller,
        /// and with includeStructures the structure and union types.
        /// </summary>
        public List<FunctionBlockInfo> GetAllAvailableBlocks(IECObjectPOU caller = null, bool includeStructures = false, bool includeSystem = true)
        {
            List<FunctionBlockInfo> blocks = new List<FunctionBlockInfo>();
            if (_udfbs.Count == 0 && _libFBs.Count == 0)
                RefreshFunctionBlocks();
            blocks.AddRange(_udfbs.Where(fb => caller == null || string.Compare(fb.DisplayName, caller.ItemName, true) != 0));
            blocks.AddRange(_libFBs);
            if (includeStructures)
            {
                blocks.AddRange(_structures);
                blocks.AddRange(_unions);
            }
            if (includeSystem)
            {
                List<FunctionBlockInfo> system = new List<FunctionBlockInfo>();
                ServiceManager.GetService<SystemFunctionBlocksCache>()?.GetSystemBlocks(ref system, Controller);
                blocks.AddRange(system.Where(fb => blocks.All(b => string.Compare(b.DisplayName, fb.DisplayName, true) != 0)));
            }
            return blocks;
        }

        /// <summary>
        /// The nodes of the blocks a program may call, for the symbol choosers.
        /// </summary>
        public List<VariableTreeNode> GetCachedBlocks(IECObjectPOU caller)
        {
            return GetAllAvailableBlocks(caller, true, true).Select(fb => new VariableTreeNode(fb, this, true)).ToList();
        }

        /// <summary>
        /// The function or function block of that name a program may call; null when there is
        /// none. A dropped block's name may end in the NUL of its drag format.
        /// </summary>
        public FunctionBlockInfo GetFunctionOrBlock(IECObjectPOU caller, string name)
        {
            name = name?.TrimEnd('\0');
            if (string.IsNullOrEmpty(name))
                return null;
            return GetAllAvailableBlocks(caller, false, true).FirstOrDefault(fb => string.Compare(fb.DisplayName, name, true) == 0);
        }

        /// <summary>
        /// A type of the project of the kind T; null when there is none.
        /// </summary>
        public T FindType<T>(string name) where T : IECObjectType
        {
            return FindUserType(name) as T;
        }

        /// <summary>
        /// Creates a structure type (a deleted one is created again this way).
        /// </summary>
        public IECObjectStruct AddNewType(string name, string comment, string description, int index)
        {
            return AddNewStructureType(name, comment, description, index);
        }

        /// <summary>
        /// What the value editor of a variable needs: the names of the values of an enumeration or
        /// the bits of a bit field (typeInfo), the type they are stored in (linkedTypes), and the
        /// .NET type of the value (null for a structure or block).
        /// </summary>
        public void GetVariableTypeInfo(string variableType, List<string> typeInfo, List<string> linkedTypes, out Type type)
        {
            type = null;
            IECObjectType userType = FindUserType(variableType);
            if (userType is IECObjectEnum)
            {
                typeInfo.AddRange((userType as IECObjectEnum).EnumValues);
                linkedTypes.Add("DINT");
                type = typeof(int);
                return;
            }
            if (userType is IECObjectBitField)
            {
                IECObjectBitField bitField = userType as IECObjectBitField;
                typeInfo.AddRange(bitField.Bits.Select(b => b.Name));
                linkedTypes.Add(bitField.BaseType);
                type = SharedLibrary.Global.SystemDataTypes.GetTypeByName(bitField.BaseType)?.SystemType;
                return;
            }
            type = SharedLibrary.Global.SystemDataTypes.GetTypeByName(variableType)?.SystemType;
        }

        #endregion

        #region Variables by path

        /// <summary>
        /// The node of "variable.member[index].member", from a variable of the group named (any
        /// variable the project's programs see when the group is empty); null when a name is not
        /// found. Names are compared without case unless caseSensitive.
        /// </summary>
        public VariableTreeNode FindVariableTreeNode(string path, string groupName, bool caseSensitive = false)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string[] names = path.Split('.').Select(n => StripIndexes(n).Trim()).ToArray();
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            IECObjectVariable root;
            if (!string.IsNullOrEmpty(groupName))
            {
                IECObjectGroup group = FindGroup(groupName);
                root = group?.Variables.FirstOrDefault(v => string.Equals(v.DisplayName, names[0], comparison));
            }
            else
            {
                root = AllVisibleFrom(null).FirstOrDefault(v => string.Equals(v.DisplayName, names[0], comparison))
                       ?? Groups.SelectMany(g => g.Variables).FirstOrDefault(v => string.Equals(v.DisplayName, names[0], comparison));
            }
            if (root == null)
                return null;
            VariableTreeNode node = new VariableTreeNode(root, true, true);
            for (int i = 1; i < names.Length && node != null; i++)
                node = node.SubItems?.FirstOrDefault(n => n.MatchSymbolName(names[i], !caseSensitive));
            return node;
        }

        /// <summary>
        /// The variable at the end of a path (a member is given as a variable of its own); null
        /// when the path names nothing.
        /// </summary>
        public IECObjectVariable FindVariableByPath(string path, string groupName, bool caseSensitive = false)
        {
            VariableTreeNode node = FindVariableTreeNode(path, groupName, caseSensitive);
            if (node == null)
                return null;
            if (node.Parent == null)
                return node.RootVariable;
            IECObjectVariable member = VariableTreeNode.WrapSystemTypeVariable(DbClient, ProjectID, node.Parent.VariableType, node.VariableType, node.SymbolName,
                                                                                this, node.IsInput, node.IsOutput, node.VariableTypeID, node.StringLength);
            return member;
        }

        private static string StripIndexes(string name)
        {
            int bracket = name.IndexOf('[');
            return bracket < 0 ? name : name.Substring(0, bracket);
        }

        #endregion

        #region Programs

        /// <summary>
        /// Puts a program object in the list and tells the listeners.
        /// </summary>
        internal void AddProgramObject(IECObjectPOU program)
        {
            if (program == null || _programs.Contains(program))
                return;
            _programs.Add(program);
            RaiseEvent(AddProgram, program, GlobalDataManager.ModificationType.Add);
        }

        /// <summary>
        /// Takes a removed program object out of the list and tells the listeners.
        /// </summary>
        internal void RemoveProgramObject(IECObjectPOU program)
        {
            if (program == null || !_programs.Remove(program))
                return;
            RaiseEvent(RemoveProgram, program, GlobalDataManager.ModificationType.Delete);
        }

        /// <summary>
        /// Creates a program in the language and kind given, in the folder given (the default
        /// folder of its kind when null); an action when parentPou is set. A new UDFB gets an
        /// input and an output with addInOutVarsToUDFB. The program is linked to the sub item
        /// that asked for it, and its variables are shown when openVariablesEditor.
        /// </summary>
        public IECObjectPOU AddNewProgram(string name, string description, POULanguage language, POUType kind, SubItem_POU subItem, VirtualFolder folder,
                                          bool openVariablesEditor, bool setDirty, bool addInOutVarsToUDFB, bool isHidden = false, IECObjectPOU parentPou = null)
        {
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);
            string error = ValidateProgramName(this, parentPou != null ? parentPou.ItemName + IECObjectPOU.ActionSeparator + name : name);
            if (!string.IsNullOrEmpty(error))
                throw new ApplicationException(error);

            bool isUDFB = kind == POUType.UDFB;
            bool isSubProgram = kind == POUType.SubProgram;
            if (folder == null && parentPou == null)
                folder = EnsureDefaultProgramFolder(isSubProgram, isUDFB);

            IECObjectPOU program = programFactories[(int)language](this, name, description, isUDFB, isSubProgram, folder, isHidden, parentPou);
            AddProgramObject(program);

            uint groupID = DBSrv.FindGroup(DbClient, ProjectID, program.ItemName);
            if (groupID != 0)
                OnAddGroup(groupID);

            if (isUDFB && addInOutVarsToUDFB && program.Group != null)
            {
                program.Group.CreateVariable("BOOL", 0, true, false, "IN", -1, null);
                program.Group.CreateVariable("BOOL", 0, false, true, "Q", -1, null);
            }

            if (subItem != null)
                subItem.Program = program;

            if (setDirty)
                SetDirty(string.Format("AddNewProgram({0})", program.ItemName));

            if (openVariablesEditor && program.Group != null && Project?.MainWindow != null)
                ServiceManager.GetService<IECNavigator>()?.NavigateTo(program.Group);

            return program;
        }

        /// <summary>
        /// Deletes a program (and its actions) from the project.
        /// </summary>
        public void DeleteProgram(IECObjectPOU program)
        {
            if (program == null)
                return;
            program.RemoveFromProject();
            program.Dispose();
        }

        /// <summary>
        /// Reads a program written by IECObjectPOU.ExportToFile (its name, language, kind,
        /// description, code and local variables) into the project under the name given; the kind
        /// given by the descriptor wins over the file's. Null when the user refused to replace an
        /// existing program.
        /// </summary>
        public IECObjectPOU ImportProgram(FrameworkElement owner, WindowLocation location, string fileName, string name, ISubItemDescriptor descriptor)
        {
            XElement root = XDocument.Load(fileName).Root;
            if (root == null || root.Name != "POU")
                throw new ApplicationException(string.Format("{0}: {1}", Localizable.IDSTL_IMPORTERROR, fileName));

            POULanguage language = (POULanguage)Enum.Parse(typeof(POULanguage), (string)root.Attribute("Language") ?? "ST", true);
            POUType kind = (POUType)Enum.Parse(typeof(POUType), (string)root.Attribute("Kind") ?? "Main", true);
            POUDescriptor pouDescriptor = descriptor as POUDescriptor;
            if (pouDescriptor != null)
                language = pouDescriptor.ProgramLanguage;
            string description = (string)root.Element("Description") ?? string.Empty;

            string programName;
            string actionName;
            IECObjectPOU parent = null;
            if (IECObjectPOU.ProgramIsAction(name, out programName, out actionName))
            {
                parent = FindProgram(programName);
                if (parent != null)
                {
                    name = actionName;
                    kind = POUType.Action;
                }
                else
                    name = actionName;
            }

            string fullName = parent != null ? parent.ItemName + IECObjectPOU.ActionSeparator + name : name;
            IECObjectPOU existing = FindProgram(fullName);
            if (existing != null)
            {
                if (owner != null && MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(owner), Localizable.TitleImportProgram,
                        string.Format("{0}: {1}", fullName, Localizable.ErrItemNameExists), Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                        Pelrorix.Windows.Controls.TaskDialogResult.No) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                    return null;
                DeleteProgram(existing);
            }

            IECObjectPOU program = AddNewProgram(name, description, language, kind == POUType.Action ? POUType.Main : kind, null, null, false, true, false, false, parent);
            program.Text = (string)root.Element("Code") ?? string.Empty;

            XElement variables = root.Element("Variables");
            if (variables != null && program.Group != null)
            {
                int index = 0;
                foreach (XElement variable in variables.Elements("Variable"))
                    program.Group.InsertFromSerialized(variable.Value, index++);
            }
            return program;
        }

        /// <summary>
        /// Protects a program with a password: its code can no more be opened. On save
        /// (onSave), a program is protected again with its auto protection password.
        /// </summary>
        public void ProtectProgram(IECObjectPOU program, string password, bool onSave)
        {
            if (program == null || string.IsNullOrEmpty(password))
                return;
            if (program.IsProtected)
                return;
            DBSrv.SetProperty(DbClient, ProjectID, program.ItemID, IECObjectPOU.PROP_PROTECTED, HashPassword(password));
            if (!onSave)
                SetDirty(string.Format("ProtectProgram({0})", program.ItemName));
            UpdateProgramState(program);
        }

        public void ProtectPrograms(IEnumerable<IECObjectPOU> programs, string password)
        {
            foreach (IECObjectPOU program in programs)
                ProtectProgram(program, password, false);
        }

        public void ProtectProject(string password)
        {
            ProtectPrograms(Programs.Where(p => !p.IsExternal).ToList(), password);
        }

        /// <summary>
        /// Removes the protection of a program when the password is the one it was protected with
        /// (else an ApplicationException); with clearAutoProtect the program is no more protected
        /// on save either.
        /// </summary>
        public void UnprotectProgram(IECObjectPOU program, string password, bool clearAutoProtect)
        {
            if (program == null)
                return;
            if (program.IsProtected)
            {
                string stored = DBSrv.GetProperty(DbClient, ProjectID, program.ItemID, IECObjectPOU.PROP_PROTECTED);
                if (stored != HashPassword(password ?? string.Empty))
                    throw new ApplicationException(Localizable.StrWrongPassword);
                DBSrv.SetProperty(DbClient, ProjectID, program.ItemID, IECObjectPOU.PROP_PROTECTED, string.Empty);
                SetDirty(string.Format("UnprotectProgram({0})", program.ItemName));
            }
            UpdateProgramState(program, clearAutoProtect);
        }

        public void UnprotectPrograms(IEnumerable<IECObjectPOU> programs, string password, bool clearAutoProtect)
        {
            foreach (IECObjectPOU program in programs)
                UnprotectProgram(program, password, clearAutoProtect);
        }

        public void UnprotectProject(string password, bool clearAutoProtect)
        {
            UnprotectPrograms(Programs.Where(p => !p.IsExternal).ToList(), password, clearAutoProtect);
        }

        private static string HashPassword(string password)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", string.Empty);
        }

        #endregion

        #region Spy lists, recipes and files

        public IECObjectSpyList AddNewSpyList(string name)
        {
            IECObjectSpyList spyList = new IECObjectSpyList(this, name);
            _spyLists.Add(spyList);
            RaiseEvent(AddFile, spyList, GlobalDataManager.ModificationType.Add);
            SetDirty(string.Format("AddNewSpyList({0})", name));
            return spyList;
        }

        /// <summary>
        /// A new spy list with its description, in the folder given (the default folder when
        /// null).
        /// </summary>
        public IECObjectSpyList AddNewSpyList(string name, string description, VirtualFolder folder)
        {
            IECObjectSpyList spyList = AddNewSpyList(name);
            if (!string.IsNullOrEmpty(description))
                spyList.Description = description;
            if (folder != null)
                spyList.Folder = folder;
            return spyList;
        }

        internal void RemoveSpyListObject(IECObjectSpyList spyList)
        {
            if (_spyLists.Remove(spyList))
            {
                RaiseEvent(RemoveFile, spyList, GlobalDataManager.ModificationType.Delete);
                SetDirty(string.Format("RemoveSpyList({0})", spyList.DisplayName));
            }
        }

        /// <summary>
        /// Creates an empty recipe.
        /// </summary>
        public IECObjectRecipe AddNewRecipe(string name)
        {
            IECObjectRecipe recipe = new IECObjectRecipe(this, name + IECObjectRecipe.FileExtension, false);
            _recipes.Add(recipe);
            RaiseEvent(AddFile, recipe, GlobalDataManager.ModificationType.Add);
            SetDirty(string.Format("AddNewRecipe({0})", name));
            return recipe;
        }

        /// <summary>
        /// Reads a recipe from a delimited text file (the delimiter given) into the project under
        /// the name given; an existing recipe of that name is replaced.
        /// </summary>
        public IECObjectRecipe ImportRecipe(FrameworkElement owner, string fileName, string name, string delimiter)
        {
            string[] lines = File.ReadAllLines(fileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
            IECObjectRecipe existing = FindRecipe(name + IECObjectRecipe.FileExtension);
            if (existing != null)
                DeleteRecipe(existing);
            string target = Path.Combine(IECProjectPath, name + IECObjectRecipe.FileExtension);
            string separator = string.IsNullOrEmpty(delimiter) ? ";" : delimiter;
            File.WriteAllLines(target, lines.Select(l => l.StartsWith("#") || separator == ";" ? l : string.Join(";", l.Split(new[] { separator }, StringSplitOptions.None))),
                               ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
            IECObjectRecipe recipe = new IECObjectRecipe(this, name + IECObjectRecipe.FileExtension, true);
            _recipes.Add(recipe);
            RaiseEvent(AddFile, recipe, GlobalDataManager.ModificationType.Add);
            SetDirty(string.Format("ImportRecipe({0})", name));
            return recipe;
        }

        /// <summary>
        /// Writes a recipe to a file (the project's own recipe format, ';' separated).
        /// </summary>
        public void ExportRecipe(IECObjectRecipe recipe, string fileName)
        {
            File.Copy(recipe.FileName, fileName, true);
        }

        public void DeleteRecipe(IECObjectRecipe recipe)
        {
            if (recipe == null)
                return;
            recipe.RemoveFromProject();
            if (_recipes.Remove(recipe))
                RaiseEvent(RemoveFile, recipe, GlobalDataManager.ModificationType.Delete);
            recipe.Dispose();
            SetDirty(string.Format("DeleteRecipe({0})", recipe.DisplayName));
        }

        /// <summary>
        /// Deletes a file of the project (the global bindings' file).
        /// </summary>
        public void DeleteFile(IECObjectExternalFile file)
        {
            if (file == null)
                return;
            if (File.Exists(file.FileName))
                File.Delete(file.FileName);
            file.Folder = null;
            if (file == GlobalBindings)
                GlobalBindings = null;
            RaiseEvent(RemoveFile, file, GlobalDataManager.ModificationType.Delete);
            SetDirty(string.Format("DeleteFile({0})", file.DisplayName));
        }

        #endregion

        #region Bindings

        /// <summary>
        /// The variables' bindings were made on memory that changed: their addresses are worked out
        /// again at the next build; with dependants, the projects that use this library too.
        /// </summary>
        public void InvalidateBindings(bool dependants = false)
        {
            if (_isInBindingInvalidated)
                return;
            _isInBindingInvalidated = true;
            try
            {
                foreach (IECObjectVariable variable in AllVisibleFrom(null).Where(v => v.HasBinding && v.Binding.IsAuto))
                    variable.Binding.Index = -1;
                FileNeedsZipping = true;
                if (dependants)
                    UpdateDependentProjects();
            }
            finally
            {
                _isInBindingInvalidated = false;
            }
        }

        /// <summary>
        /// Gives every automatic binding without an address one from its memory.
        /// </summary>
        public void CompileBindings()
        {
            if (Project == null)
                return;
            foreach (IECObjectVariable variable in AllVisibleFrom(null).Where(v => v.HasBinding && v.Binding.IsAuto && v.Binding.Index < 0).ToList())
            {
                IBindingManager manager = Project.GetBindingManager(variable.Binding.VariableBindingType);
                manager?.AllocateBinding(variable);
            }
        }

        /// <summary>
        /// A variable's binding as the binding services list it: name, address text, type,
        /// dimensions, string length and the members of a structure.
        /// </summary>
        protected VariableBindingInfo FillBindingInfo(IECObjectVariable variable)
        {
            List<VariableBindingInfo> members = new List<VariableBindingInfo>();
            if (variable.IsComplexType && !variable.IsArray)
            {
                VariableTreeNode node = new VariableTreeNode(variable, true, false);
                foreach (VariableTreeNode member in node.SubItems ?? new ObservableCollection<VariableTreeNode>())
                    members.Add(new VariableBindingInfo(member.SymbolName, string.Empty, member.VariableType, string.Empty, member.StringLength, Enumerable.Empty<VariableBindingInfo>()));
            }
            string binding = variable.Binding != null && variable.Binding.Factory != null && !string.IsNullOrEmpty(variable.Binding.Factory.InlineNamePattern)
                ? variable.Binding.Factory.InlineText(variable.Binding, variable.VariableType)
                : variable.Binding?.ToString() ?? string.Empty;
            return new VariableBindingInfo(variable.DisplayName, binding, variable.VariableType, variable.ArrayMultyDimension ?? string.Empty, variable.StringLength, members);
        }

        #endregion

        #region Build

        /// <summary>
        /// Checks a program before a build; false when it must not be built.
        /// </summary>
        protected internal virtual bool CheckProgram(IECObjectPOU program, IECBuildOutputParser parser)
        {
            return true;
        }

        /// <summary>
        /// Checks one program as a build would before compiling it: the container's check, then
        /// the program's compatibility checks against the controller. The entries found go to the
        /// compile check list (opened when the settings ask for compile results) and to the
        /// program's open editors, in place of the program's earlier entries. False when the check
        /// refuses the program or an entry is an error.
        /// </summary>
        public bool CheckProgram(IECObjectPOU program)
        {
            if (program == null)
                return false;
            IECBuildOutputParser parser = new IECBuildOutputParser(this);
            bool result = CheckProgram(program, parser);
            IEnumerable<CompatibilityIssue> issues = program.CompatibilityCheck(Controller);
            if (issues != null)
            {
                foreach (CompatibilityIssue issue in issues)
                {
                    BuildEntry entry = issue.CreateBuildEntry(this);
                    if (entry != null)
                        result &= parser.AddDirectEntry(entry);
                }
            }
            parser.ParseOutput(result);
            Collection<BuildEntry> entries = new Collection<BuildEntry>();
            parser.FillEntries(entries);

            ICompileCheckTool tool = null;
            IMainWindow window = Project?.MainWindow;
            if (window != null)
            {
                tool = (Properties.Settings.Default.ShowCompileResults
                        ? window.OpenToolWindow("tool_CompileCheckControl", true)
                        : window.FindToolWindow("tool_CompileCheckControl")) as ICompileCheckTool;
            }
            tool?.Add(entries, this);

            _buildResults.RemoveAll(e => string.Compare(e.ProgramName, program.DisplayName, true) == 0);
            _buildResults.AddRange(entries);
            SetCompileErrorToEditors();
            return result && !parser.HasErrors;
        }

        #endregion
    }
}
