/*
 * Manages the user-defined types, programs, groups, spy lists and recipes of an IEC 61131-3
 * project container, and drives its compile, upload and editor updates, using the native project
 * database (DBSrv) as the source of truth. Type and program changes are first applied to the
 * database, and the in-memory collections (_types, _programs, _groups, _quickFindTypes) are then
 * updated to match. FindUserType turns database entries into wrapper objects on first lookup and
 * adds them to _types. Compile cleans, builds, parses output into _buildResults and pushes those
 * results to the tool window and to each open editor. Symbol searches walk every collection and
 * then recurse into library dependencies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using static Jalvador.SharedLibrary.GlobalDataManager;

using Jalvador.CommunicationsLibrary;

using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Services;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public abstract partial class IECContainer : IECObject
    {
        /// <summary>
        /// Builds a name-to-ID map of types. When simpleTypesOnly is false, programs with a
        /// non-empty generic-type property are added first. Database types are added after them. A
        /// name already present keeps its first ID, so a program entry wins over a database type
        /// with the same exact name. Any exception ends the scan, and the names gathered so far are
        /// returned.
        /// </summary>
        private Dictionary<string, uint> GetAllTypesAvailable(bool filter, bool simpleTypesOnly) {
            Dictionary<string, uint> names = new Dictionary<string, uint>();

            try {
                if (!simpleTypesOnly) {
                    // When this count is zero the whole program section is skipped, which avoids
                    // the failing GetPrograms call noted below.
                    uint nbPou = DBSrv.GetNbProgram(DbClient, ProjectID, 0xFF);
                    if (nbPou > 0)  // GetPrograms will fail (return E_INVALIDARG) if nbProg is zero !!!
					{
                        uint[] pous = new uint[nbPou];
                        // Retrieve pou list
                        DBSrv.GetPrograms(DbClient, ProjectID, 0x10, pous);

                        for (uint i = 0; i < nbPou; i++) {
                            uint type = 0, linkMode = 0, nKeywords = 0;
                            IntPtr typeNamePtr;
                            string typeName;
                            // The description pointer is read into a string inside this block,
                            // while the locked handle is held.
                            using (var lockedHandle = DBSrv.LockStringValueBuffer()) {
                                typeNamePtr = DBSrv.GetProgramDesc(DbClient, ProjectID, pous[i], out type, out linkMode, out nKeywords);

                                // Only programs that describe a generic type (structure or union) are returned
                                if (!String.IsNullOrEmpty(DBSrv.GetProperty(DbClient, ProjectID, pous[i], (uint)POUProperty.POUPropGenericType)))
                                {
                                    typeName =
                                        Marshal.PtrToStringUni(typeNamePtr);
                                    if (!names.Keys.Contains(typeName)) {
                                        names.Add(
                                            typeName, pous[i]);
                                    }
                                }
                            }
                        }
                    }
                }

                uint nbTypes = DBSrv.GetNbType(DbClient, ProjectID);
                if (nbTypes != 0) {
                    uint[] types = new uint[nbTypes];
                    DBSrv.GetTypes(DbClient, ProjectID, types);

                    uint flags = 0;
                    for (uint i = 0; i < nbTypes; i++) {
                        string name = Marshal.PtrToStringUni(DBSrv.GetTypeDesc(DbClient, ProjectID, types[i], out flags));
                        // With simpleTypesOnly set, a type is kept only if its flags share at
                        // least one bit with the mask 0x301. Otherwise every type passes this
                        // test.
                        if (!simpleTypesOnly || ((flags & 0x301u) != 0)) {
                            // With filter set, a type passes if all of its WizardType bits are
                            // set, or if none of its 0xF8 bits are set, or if the
                            // SupportedFunctionBlocksFilter service reports that the current
                            // Controller supports it by name.
                            if (!filter ||
                                ((flags & (uint)PerseusBaseTypes.WizardType) == (uint)PerseusBaseTypes.WizardType) ||
                                ((flags & 0xF8u) == 0) ||
                                Services.ServiceManager.GetService<SupportedFunctionBlocksFilter>().
                                        SupportsIECFunction(Controller, name)) {
                                if (!names.Keys.Contains(name)) {
                                    names.Add(name, types[i]);
                                }
                            }
                        }
                    }
                }
            } catch (Exception) {
            }

            return names;
        }

        /// <summary>
        /// Returns true when SupportedTypes holds the name under a case-insensitive comparison,
        /// unless the name both starts and ends with "?". For example, "?X?" is rejected even if it
        /// is listed, while "?X" is accepted.
        /// </summary>
        public bool IsSupportedType(string type) {
            return (SupportedTypes.FirstOrDefault(t => string.Compare(t.Key, type, true) == 0).Key != null
                    && (!type.StartsWith("?") || !type.EndsWith("?")));
        }
        
        public IECObjectStruct AddNewStructureType(string name, string comment) {
            return AddNewStructureType(name, comment, string.Empty, -1);
        }

        /// <summary>
        /// Refuses protected containers and names that FindUserType already resolves. The new type
        /// is appended when index is negative or greater than Count (for example -1 or Count+1),
        /// and is inserted at index otherwise. After insertion, the matching database group ID is
        /// looked up by display name and passed to OnAddGroup, and the cached type list is cleared.
        /// </summary>
        public IECObjectStruct AddNewStructureType(string name, string comment, string desc, int index) {
            if ( IsProtected )
            {
               throw new ApplicationException(Localizable.StrItemIsProtected);
            }

            IECObjectType ptype = FindUserType(name);
            if (ptype != null) {
                throw new InvalidOperationException(String.Format(Localizable.StrType_0_AlreadyExists_, name));
            }

            ptype = new IECObjectStruct(this, name, desc, _types);
            if (index < 0 || index > _types.Count) {
                _types.Add(ptype);
            } else {
                _types.Insert(index, ptype);
            }

            UInt32 groupID = DBSrv.FindGroup(DbClient, ProjectID, ptype.DisplayName);
            OnAddType(ptype);
            OnAddGroup(groupID);
            ClearCachedTypes();

            ptype.Comment = comment; // we delay applying the comment until the type is exposed in the _types list

            return ptype as IECObjectStruct;
        }

        public IECObjectUnion AddNewUnionType(string name, string comment) {
            return AddNewUnionType(name, comment, string.Empty, -1);
        }

        /// <summary>
        /// Mirrors the structure overload, but builds an IECObjectUnion. The same rules apply to
        /// protection, duplicates, placement, group notification, cache clearing and when the
        /// comment is set.
        /// </summary>
        public IECObjectUnion AddNewUnionType(string name, string comment, string desc, int index) {
            if (IsProtected) {
                throw new ApplicationException(Localizable.StrItemIsProtected);
            }

            IECObjectType ptype = FindUserType(name);
            if (ptype != null) {
                throw new InvalidOperationException(String.Format(Localizable.StrType_0_AlreadyExists_, name));
            }

            ptype = new IECObjectUnion(this, name, desc, _types);
            if (index < 0 || index > _types.Count) {
                _types.Add(ptype);
            } else {
                _types.Insert(index, ptype);
            }

            uint groupID = DBSrv.FindGroup(DbClient, ProjectID, ptype.DisplayName);
            OnAddType(ptype);
            OnAddGroup(groupID);
            ClearCachedTypes();

            ptype.Comment = comment; // we delay applying the comment until the type is exposed in the _types list

            return ptype as IECObjectUnion;
        }

        public IECObjectEnum AddNewEnumType(string name, string comment, IEnumerable<string> values) {
            return AddNewEnumType(name, comment, values, -1);
        }

        /// <summary>
        /// Unlike structures and unions, the comment is set at construction. Listeners are told
        /// through the AddType event rather than OnAddType/OnAddGroup, and no cached-type clearing
        /// happens here.
        /// </summary>
        public IECObjectEnum AddNewEnumType(string name, string comment, IEnumerable<string> values, int index) {
            if (IsProtected) {
                throw new ApplicationException(Localizable.StrItemIsProtected);
            }

            IECObjectType ptype = FindUserType(name);
            if (ptype != null) {
                throw new InvalidOperationException(String.Format(Localizable.StrType_0_AlreadExists_, name));
            }

            ptype = new IECObjectEnum(this, name, values, _types) { Comment = comment };

            if (index < 0 || index > _types.Count) {
                _types.Add(ptype);
            } else {
                _types.Insert(index, ptype);
            }

            RaiseEvent(AddType, ptype, GlobalDataManager.ModificationType.Insert);

            return ptype as IECObjectEnum;
        }

        /// <summary>
        /// Builds a bit-field type over baseName from the given bit-number-to-text map. Placement
        /// follows the same index rules as the other Add methods: out-of-range values append.
        /// Addition is announced with the AddType event.
        /// </summary>
        public IECObjectBitField AddNewBitFieldType(string name, string baseName, int index, string comment, IDictionary<UInt32, string> bitsInfo) {
            if (IsProtected) {
                throw new ApplicationException(Localizable.StrItemIsProtected);
            }

            IECObjectType ptype = FindUserType(name);
            if (ptype != null) {
                throw new InvalidOperationException(String.Format(Localizable.StrType_0_AlreadyExists_, name));
            }

            ptype = new IECObjectBitField(this, name, baseName, _types, bitsInfo) { Comment = comment };

            if (index < 0 || index > _types.Count) {
                _types.Add(ptype);
            } else {
                _types.Insert(index, ptype);
            }

            RaiseEvent(AddType, ptype, GlobalDataManager.ModificationType.Insert);

            return ptype as IECObjectBitField;
        }

        /// <summary>
        /// Looks up the name in the _quickFindTypes cache first. On a miss it asks the database for
        /// the type ID and resolves that ID. A name that is unknown to the database (ID 0) gives
        /// null.
        /// </summary>
        public IECObjectType FindUserType(string name) {
            // first check the quick cache
            {
                IECObjectType type = null;
                if (_quickFindTypes.TryGetValue(name, out type))
                    return type;
            }

            uint typeID = DBSrv.FindType(Container.DbClient, Container.ProjectID, name);
            if (typeID != 0) {
                return FindUserType(typeID);
            }
            return null;
        }

        /// <summary>
        /// Returns an already loaded wrapper whose ID matches. Otherwise it inspects the database
        /// entry and creates, appends and returns a new wrapper. Programs with a generic-type
        /// property become unions when that property equals "UNION" (case-insensitive) and
        /// structures for any other value. Non-program entries become enums or bit fields, based on
        /// their flags.
        /// </summary>
        public IECObjectType FindUserType(uint id) {
            foreach (IECObjectType type in Types) {
                if (type.MatchTypeId(id)) {
                    return type;
                }
            }

            uint dummy, dummy2, dummy3, dummy4;
            dummy = dummy2 = dummy3 = dummy4 = 0;
            // Both native descriptions are converted to strings inside this block, while the
            // locked handle is held.
            using (var lockedHandle = DBSrv.LockStringValueBuffer()) {
                string name = PtrToString.PtrToStringUnicode(
                    DBSrv.GetProgramDesc(DbClient, ProjectID, id, out dummy, out dummy2, out dummy3));

                // A non-empty program description means the ID refers to a program. Structures and
                // unions are kept as programs, so only those with a generic-type property are
                // wrapped.
                if (!String.IsNullOrEmpty(name)) {
                    string prop = DBSrv.GetProperty(DbClient, ProjectID, id, (uint)POUProperty.POUPropGenericType);
                    if (!String.IsNullOrEmpty(prop)) {
                        if (String.Compare(prop, "UNION", true) == 0) {
                            IECObjectUnion type = new IECObjectUnion(this, id, _types);
                            _types.Add(type);
                            return type;
                        }

                        IECObjectStruct struct_ = new IECObjectStruct(this, id, _types);
                        _types.Add(struct_);
                        return struct_;
                    }
                } else {
                    name = PtrToString.PtrToStringUnicode(
                        DBSrv.GetTypeDesc(DbClient, ProjectID, id, out dummy4));

                    if (!String.IsNullOrEmpty(name)) {
                        // Find the name in the system
                        if (DBReg.FindType(name) == 0) {
                            // The enum flag is tested before the bit-field flag, so an entry
                            // carrying both flags becomes an enum. An entry with neither flag
                            // falls through to null.
                            if ((dummy4 & (uint)PerseusBaseTypes.EnumType) != 0) {
                                IECObjectEnum type = new IECObjectEnum(this, id, _types);
                                _types.Add(type);
                                return type;
                            } else if ((dummy4 & (uint)PerseusBaseTypes.BitFieldType) != 0) {
                                IECObjectBitField type = new IECObjectBitField(this, id, _types);
                                _types.Add(type);
                                return type;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Linear scan by display name with a case-insensitive comparison. Returns the first match
        /// or null.
        /// </summary>
        public IECObjectSpyList FindSpyList(string name) {
            foreach (IECObjectSpyList spy in SpyLists) {
                if (string.Compare(spy.DisplayName, name, true) == 0) {
                    return spy;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches recipes on ShortFileName, ignoring case. Returns the first match or null.
        /// </summary>
        public IECObjectRecipe FindRecipe(string shortFileName) {
            foreach (IECObjectRecipe rec in Recipes) {
                if (string.Compare(rec.ShortFileName, shortFileName, true) == 0) {
                    return rec;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches recipes on ItemID. Returns the first match or null.
        /// </summary>
        public IECObjectRecipe FindRecipe(uint id) {
            foreach (IECObjectRecipe rec in Recipes) {
                if (rec.ItemID == id) {
                    return rec;
                }
            }
            return null;
        }

        /// <summary>
        /// Search all groups for a matching Item name
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public IECObjectGroup FindGroup(string groupName) {
            // Ordinal case-insensitive match, so "Main" and "MAIN" find the same group. Returns
            // null when nothing matches.
            return Groups.FirstOrDefault(g => string.Equals(groupName, g.DisplayName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// FindProgram -- failure to find the progam return null
        /// </summary>
        /// <helpKeywords>FindProgram(program)</helpKeywords>
        /// <param name="programName">name of the POU to find</param>
        /// <returns>handle to a POU</returns>
        public IECObjectPOU FindProgram(string programName) {
            // Ordinal case-insensitive match on ItemName. Returns the first match.
            return Programs.FirstOrDefault(p => string.Equals(programName, p.ItemName, StringComparison.OrdinalIgnoreCase));
        }

        public IECObjectPOU FindProgram(uint programId) {
            return Programs.FirstOrDefault(p => programId == p.ItemID);
        }

        /// <summary>
        /// Swaps a POU with the nearest neighbour in the chosen direction that is not an action,
        /// external, sub-program or UDFB. For example, with [A, action, B], moving B up skips the
        /// action and targets A at index 0. The database move is requested first, and the local
        /// list is reordered with Move(2, 0) only when the call returns 0. Returns false for an
        /// unknown POU, when no eligible neighbour exists, or when the database refuses.
        /// </summary>
        public bool MoveProgram(IECObjectPOU pou, bool up) {
            int index = _programs.IndexOf(pou);
            if (index < 0)
                return false;

            IECObjectPOU pouToMoveTo = null;
            int pouToMoveToIndex = index;
            if(up) {
                pouToMoveToIndex = index - 1;
                for (; pouToMoveToIndex >= 0; pouToMoveToIndex--)
                {
                    if (!_programs[pouToMoveToIndex].IsAction && !_programs[pouToMoveToIndex].IsExternal && !_programs[pouToMoveToIndex].IsSubProgram && !_programs[pouToMoveToIndex].IsUDFB)
                    {
                        pouToMoveTo = _programs[pouToMoveToIndex];
                        break;
                    }
                }
            }
            else {
                pouToMoveToIndex = index + 1;
                for (; pouToMoveToIndex < _programs.Count; pouToMoveToIndex++)
                {
                    if (!_programs[pouToMoveToIndex].IsAction && !_programs[pouToMoveToIndex].IsExternal && !_programs[pouToMoveToIndex].IsSubProgram && !_programs[pouToMoveToIndex].IsUDFB)
                    {
                        pouToMoveTo = _programs[pouToMoveToIndex];
                        break;
                    }
                }
            }

            if (pouToMoveTo == null)
                return false;

            if (DBSrv.MoveProgram(DbClient, ProjectID, pou.ItemID, (uint)(up ? MoveProgMode.MP_UP : MoveProgMode.MP_DOWN), pouToMoveTo.ItemID) == 0) {
                _programs.Move(index, pouToMoveToIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the group name does not match, otherwise whatever the group's own
        /// lookup returns.
        /// </summary>
        public IECObjectVariable FindVariable(string groupName, string variableName) {
            IECObjectGroup group = FindGroup(groupName);
            if (group != null) {
                return group.FindVariable(variableName);
            }
            return null;
        }

        /// <summary>
        /// Searches groups in order and returns the first variable found with this ID.
        /// </summary>
        public IECObjectVariable FindVariable(uint varID) {
            foreach (IECObjectGroup group in Groups) {
                IECObjectVariable variable = group.FindVariable(varID);
                if (variable != null) {
                    return variable;
                }
            }
            return null;
        }

        /// <summary>
        /// Complex types (structures and unions) are deleted through DeleteProgram, and other types
        /// through DeleteType. Either call runs only if the database still finds the name, and runs
        /// with online change and notifications disabled. A nonzero return code throws with the
        /// database message. In that case the local lists are left untouched and the type is not
        /// disposed. On success the complex type's group is removed, the type is dropped from
        /// _types and the quick cache, and the type is always disposed.
        /// </summary>
        public void DeleteType(IECObjectType type) {
            if (IsProtected) {
                throw new ApplicationException(Localizable.StrItemIsProtected);
            }

            string name = type.DisplayName;
            IECObjectGroup group = null;

            IECObjectComplexType ctype = type as IECObjectComplexType;
            if (ctype != null) {
                if (DBSrv.FindType(DbClient, ProjectID, type.DisplayName) != 0) {
                    // group is set only here. For non-complex types, or when the database lookup
                    // fails, it stays null.
                    group = ctype.Group;
                    // First erase the program
                    using (var onlineChangeDisabler = new DisableOnlineChange(this))
                    using (DisableNotifications()) {
                        var rc = DBSrv.DeleteProgram(DbClient, ProjectID, type.ItemID);
                        if (rc != 0)
                            throw new ApplicationException(PtrToString.PtrToStringUnicode(DBSrv.GetMessage(rc)));
                    }
                }
            } else {
                if (DBSrv.FindType(DbClient, ProjectID, type.DisplayName) != 0) {
                    using (var onlineChangeDisabler = new DisableOnlineChange(this))
                    using (DisableNotifications()) {
                        var rc = DBSrv.DeleteType(DbClient, ProjectID, type.ItemID);
                        if (rc != 0)
                            throw new ApplicationException(PtrToString.PtrToStringUnicode(DBSrv.GetMessage(rc)));
                    }
                }
            }

            if (_groups.Contains(group)) {
                _groups.Remove(group);
            }

            if (_types.Contains(type)) {
                RaiseEvent(RemoveType, type, GlobalDataManager.ModificationType.Insert);
                // The name is captured before deletion, so the cache key is still available here.
                _quickFindTypes.Remove(name);
                _types.Remove(type);
            }

            type.Dispose();
        }

        /// <summary>
        /// An upload is needed when the local and target application versions differ or their data
        /// CRCs differ. It is false when there is no DebugManager.
        /// </summary>
        public bool NeedsUpload {
            get {
				if (DebugManager == null)
					return false;
                return (DebugManager.LocalAppVer != DebugManager.TargetAppVer
                        || DebugManager.LocalAppDataCRC != DebugManager.TargetAppDataCRC);
            }
        }

        /// <summary>
        /// Runs inside a cancelable UI-context operation. It stops any debug session (clearing
        /// breakpoints without recalculating the CRC), forces a fresh zip, saves content to
        /// ProjectFolder, and transfers to the controller. FileNeedsUpload becomes true exactly
        /// when the transfer reports failure. The error is then logged with the transfer context's
        /// message, or a generic localized message when none is given.
        /// </summary>
        public void Upload() {
            CancelableOperation.ExecuteInUIContext(
					(ICommunicationsContext oc) =>
					{
						CancelableOperation.Progress.LogMessage(Localizable.TitleDownloading);
                        if (DebugManager != null)
                            DebugManager.Stop(true /*ClearBreakpoints*/, false /*ShouldRecalculateAppCRC*/);

						FileNeedsZipping = true;  // Make sure we build a new zip file.
						SaveContentTo(ProjectFolder);
						TransferToControllerContext context = new TransferToControllerContext();
						if ((FileNeedsUpload = (Controller.TransferToController(this, context) == false)) == true) {
							Logger.LogMessage(LogMessageType.Error, context.error?.ErrorString ?? string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, ItemName));
						}
					});
        }

        /// <summary>
        /// Content that is not loaded counts as compiled. Otherwise the compiler decides through
        /// NeedBuild on the project path.
        /// </summary>
        public virtual bool IsCompiled {
            get {
                return !IsContentLoaded || !Cmp.NeedBuild(IECProjectPath, 0);
            }
            set {
                // Nothing to do here as compile is handled by IEC compiler
            }
        }

        #region Grouping support
        private string _id;
        /// <summary>
        /// Changing the ID moves this item's group membership in the project. It is removed under
        /// the old ID, then re-added only when the new ID is non-empty. Setting the same value does
        /// nothing.
        /// </summary>
        public string Id {
            get {
                return _id;
            }
            set {
                if (_id != value) {
                    // If currently attached to a project,
                    // remove from IGroupManager for its
                    // current group membership
                    if (Project != null)
                        Project.RemoveGroupable(this);

                    _id = value;
                    NotifyPropertyChanged();

                    //attach to project, if not null or empty value
                    if (Project != null && !string.IsNullOrEmpty(value))
                        Project.AddGroupable(this);
                }
            }
        }
        #endregion

        #region Compile
        private bool _isBuilding;
        /// <summary>
        /// The change notification is raised only when the value actually changes.
        /// </summary>
        public bool IsBuilding {
            get {
                return _isBuilding;
            }
            protected set {
                if (_isBuilding != value) {
                    _isBuilding = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Convenience overload for a full, non-online-change build that discards the error list.
        /// </summary>
        public bool Compile() {
            IEnumerable<ICompileCheckEntry> errors = null;
            return Compile(false, out errors);
        }

        /// <summary>
        /// 1. Compile all programs and types inside a project
        /// 2. Save each program and type if "Save source is checked"
        /// </summary>
        /// <param name="forOnlineChange">true is this is for an online change build</param>
        /// <param name="errors">the compiling errors</param>
        /// <returns>true is the build was successful, false otherwise</returns>
        public virtual bool Compile(bool forOnlineChange, out IEnumerable<ICompileCheckEntry> errors) {
            // The earlier IsBuilding value is restored in finally, so a nested call does not clear
            // the flag of an outer build, and an exception still resets it.
            bool previousState = IsBuilding;
            try {
                IsBuilding = true;
                Project.GlobalData.RaiseGlobalDataSave();

                errors = null;

                IMainWindow window = Project.MainWindow;
                ICompileCheckTool compileCheckToolWindow = null;
                // The results window is opened when the ShowCompileResults setting is on. When the
                // setting is off, it is only found if it is already open, and may be null.
                compileCheckToolWindow =
                    (Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.ShowCompileResults
                     ? window.OpenToolWindow("tool_CompileCheckControl", true)
                     : window.FindToolWindow("tool_CompileCheckControl")) as ICompileCheckTool;
                IECBuildOutputParser parser = new IECBuildOutputParser(this);

                // For an online-change build this does nothing, so earlier results stay in
                // _buildResults and the new ones are appended to them.
                CleanBuildResult(forOnlineChange);

                // Set-dirty requests raised during the build are ignored inside this scope, so
                // building does not mark items as modified.
                using (IgnoreSetDirtyRequests()) {
                    BuildProject(parser, forOnlineChange);
                }

                Collection<BuildEntry> compileErrors = new Collection<BuildEntry>();
                parser.FillEntries(compileErrors);

                errors = compileErrors;

                if (compileCheckToolWindow != null) {
                    compileCheckToolWindow.Add(compileErrors, this);
                }

                // _buildResults is what the per-editor error and warning filters read, so it must
                // be filled before SetCompileErrorToEditors runs.
                _buildResults.AddRange(compileErrors);

                SetCompileErrorToEditors();

                Project.GlobalData.SaveGlobalData(true, true);

                // Success is judged by IsCompiled (NeedBuild) rather than by the count of parsed
                // errors.
                return IsCompiled;
            } finally {
                IsBuilding = previousState;
            }
        }
        #endregion
        #region Compile Error Handling
        private void SetCompileErrorToEditors() {
            foreach (var openEditor in OpenEditors) {
                SetCompileErrorToEditor(openEditor);
            }
        }

        /// <summary>
        /// Only editors hosting an ItemViewControl whose view can present errors are updated.
        /// Warnings are matched to the editor by title and must target Program code elements.
        /// Errors are matched by title only, whatever their element target.
        /// </summary>
        internal void SetCompileErrorToEditor(IDocumentContainer editor) {
            ItemViewControl ic = editor.Content as ItemViewControl;
            if (ic != null) {
                IProgramEditorErrorPresenter pep = ic.View as IProgramEditorErrorPresenter;
                if (pep != null) {
                    var warnings = (from item in _buildResults
                                    where item.Type == CompileCheckEntryType.Warning
                                            && item.ProgramName == editor.Title &&
                                            item.ElementTarget == CodeElement.Target.Program
                                    select item).ToList();
                    SetWarningsToEditor(pep, warnings);

                    var errors = (from item in _buildResults
                                  where item.Type == CompileCheckEntryType.Error && item.ProgramName == editor.Title
                                  select item).ToList();
                    SetCompileErrorToEditor(pep, errors);
                }
            }
        }

        /// <summary>
        /// Each entry becomes a ProgramError built from its first line (GetLine(0)), its info text
        /// and 0, and carries the entry's code location so the editor can place it.
        /// </summary>
        private void SetCompileErrorToEditor(IProgramEditorErrorPresenter editor, IEnumerable<BuildEntry> buildEntries) {
            List<ProgramError> errors = (from item in buildEntries
                                         select
                                             new ProgramError(item.GetLine(0), item.Info, 0)
                                             {
                                                 DocumentLocation = item.CodeLocation
                                             }).ToList();
            editor.SetCompilerErrors(errors);
        }

        /// <summary>
        /// Same conversion as for errors, producing ProgramWarning objects for the editor's warning
        /// list.
        /// </summary>
        private void SetWarningsToEditor(IProgramEditorErrorPresenter editor, IEnumerable<BuildEntry> buildEntries) {
            List<ProgramWarning> warnings = (from item in buildEntries
                                             select new ProgramWarning(item.GetLine(0), item.Info, 0)
                                             {
                                                 DocumentLocation = item.CodeLocation
                                             }).ToList();
            editor.SetCompilerWarnings(warnings);
        }
        #endregion

        /// <summary>
        /// Performs a clean build
        /// </summary>
        /// <param name="forOnlineChange">true if this is an online build/check</param>
        protected void CleanBuildResult() {
            CleanBuildResult(false);
        }

        /// <summary>
        /// Non-online builds clean the compiler's project output and discard all previous results.
        /// Online-change builds keep both.
        /// </summary>
        protected virtual void CleanBuildResult(bool forOnlineChange) {
            if (!forOnlineChange) {
                Cmp.CleanProject(IECProjectPath);
                _buildResults.Clear();
            }
        }
        #region Search
        /// <summary>
        /// Check if the given item match the given symbol. Ignore case.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private bool ProjectSymbolCheck(IECObject p, string symbol, Func<IECObject, bool> exceptFilter = null) {
            // Items the filter accepts are excluded and never count as a match. The remaining
            // items match on ItemName, ignoring case under the invariant culture.
            if (exceptFilter != null && exceptFilter(p))
                return false;
            else
                return string.Equals(p.ItemName, symbol, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns true on the first item that passes ProjectSymbolCheck, and false for an empty
        /// sequence.
        /// </summary>
        private bool IsProjectSymbolCore(IEnumerable<IECObject> symbols, string symbol, Func<IECObject, bool> exceptFilter = null) {
            foreach (var item in symbols) {
                if (ProjectSymbolCheck(item, symbol, exceptFilter))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The symbol is trimmed, then checked in this order: programs, spy lists, recipes, global,
        /// task and retain variables, local variables of non-action programs (when requested),
        /// types, the GlobalDefines object itself and its entries, and finally each library
        /// dependency with the same arguments. The first hit returns true. A null symbol throws at
        /// Trim.
        /// </summary>
        public bool IsProjectSymbol(string symbol, bool checkLocalVariables = true, Func<IECObject, bool> exceptFilter = null) {
            symbol = symbol.Trim();

            if (IsProjectSymbolCore(Programs, symbol, exceptFilter)) {
                return true;
            }

            if (IsProjectSymbolCore(SpyLists, symbol, exceptFilter)) {
                return true;
            }

            if (IsProjectSymbolCore(Recipes, symbol, exceptFilter)) {
                return true;
            }

            if (GlobalVariables != null && IsProjectSymbolCore(GlobalVariables.Variables, symbol, exceptFilter)) {
                return true;
            }

            if (TaskVariables != null && IsProjectSymbolCore(TaskVariables.Variables, symbol, exceptFilter)) {
                return true;
            }

            if (RetainVariables != null && IsProjectSymbolCore(RetainVariables.Variables, symbol, exceptFilter)) {
                return true;
            }

            if (checkLocalVariables) {
                foreach (var item in Programs) {
                    // Actions are skipped, so only the variables of non-action programs are
                    // searched.
                    if (!item.IsAction && IsProjectSymbolCore(item.ProgramVariables, symbol, exceptFilter))
                        return true;
                }
            }

            if (IsProjectSymbolCore(Types, symbol, exceptFilter)) {
                return true;
            }

            if (GlobalDefines != null && ProjectSymbolCheck(GlobalDefines, symbol, exceptFilter)) {
                return true;
            }
            if (GlobalDefines != null && IsProjectSymbolCore(GlobalDefines.GlobalDefines, symbol, exceptFilter)) {
                return true;
            }

            // Traverse all the library dependencies too!
            foreach(ContainerLibrary library in GetLibraryDependencies()) {
                if (library.IsProjectSymbol(symbol, checkLocalVariables, exceptFilter)) {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #region Editor
        public static void ApplyEditorSettings() {
            IECEditorSettings.ApplyEditorSettings();
        }
        #endregion

        #region Notifications
        /// <summary>
        /// Redeclared so that CallerMemberName fills in the calling property's name, as the Id and
        /// IsBuilding setters rely on.
        /// </summary>
        public new void NotifyPropertyChanged([CallerMemberName] string propertyName = null) {
            base.NotifyPropertyChanged(propertyName);
        }

        //to prevent infinite recursion from startup project (which does not support vars)
	    protected virtual void OnRunningStateChangedCore(bool notifyAll)
	    {
            NotifyPropertyChanged("IsEditable");
            
		    // Other containers are called with notifyAll false, so each refreshes only itself.
		    // When the project has global variables, every IECContainer is notified. Otherwise
		    // only ContainerLibrary items are notified. This container is always excluded.
		    if (notifyAll)
		    {
// see also: IECObject.UpdateRunningState
                if (GlobalVariablesManager.ManagerForProject(Project).HasGlobalVariables)
                {
                    foreach (var item in Project.Items.OfType<IECContainer>())
                    {
                        if (item != this)
                            item.OnRunningStateChangedCore(false); 
                    }
                }
                else
                {
                    foreach (var item in Project.Items.OfType<ContainerLibrary>())
                    {
                        if (item != this)
                            item.OnRunningStateChangedCore(false); 
                    }
                }
            }
        }
        public void OnRunningStateChanged()
        {
            OnRunningStateChangedCore(true); 
        }
        #endregion

        #region Completion
        /// <summary>
        /// The list is built from the project's global data on the first call, and the same
        /// instance is returned on later calls.
        /// </summary>
        public ITypeCompletionList GetTypeCompletionList() {
            if (_cachedCompletionList == null) {
                _cachedCompletionList = new TypeCompletionList(Project.GlobalData);
                return _cachedCompletionList;
            } else {
                return _cachedCompletionList;
            }
        }
        #endregion

        #region Client ID
        /// <summary>
        /// The counter is incremented before formatting, so each call yields a new numbered ID.
        /// </summary>
        protected static string MakeClientID() {
            return String.Format("IECClient{0}", ++clientCounter);
        }
        #endregion

        #region Close Editors
        /// <summary>
        /// Close all editors which is showing the information of current content. It may stop the closing if user cancel the action.
        /// </summary>
        /// <param name="forceClosing">If set to true, no prompt will be shown. LanguageEditor will be closed according to its View UNCONDITIONALLY.</param>
        /// <param name="userCancel">Indicate whether user cancel this action.</param>
        internal void CloseEditors(bool forceClosing, ref bool userCancel) {
            userCancel = false;

            var editors = new List<IDocumentContainer>();
            editors.AddRange(OpenEditors);

            // make sure we close all open editors for the intrinsic view.
            foreach (IDocumentContainer dc in editors) {
                ItemViewControl ic = dc.Content as ItemViewControl;
                if (ic != null && !ic.Close(forceClosing)) { //user cancels closing
                    userCancel = true;
                    return; //stop iterating
                }
            }

            OpenEditors.Clear();
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Reads the whole file into memory and returns its CRC16 hash bytes, computed with the
        /// default polynomial. File.ReadAllBytes throws when the file is missing.
        /// </summary>
        public static byte[] GetFileCRC(string pathAndFile) {
            CRC16 DataCRC = new CRC16(CRC16.DefaultPolynomial);
            byte[] abtFileContents = File.ReadAllBytes(pathAndFile);
            return DataCRC.ComputeHash(abtFileContents);
        }
        #endregion
        #region Protection
        /// <summary>
        /// A null or false clearAutoProtect leaves AutoProtect unchanged. Only true clears it on
        /// every program.
        /// </summary>
        protected void UpdateProtectedState(bool? clearAutoProtect = null) {

            UpdateProgramsState(Programs, clearAutoProtect);

        }
        private void UpdateProgramsState(IEnumerable<IECObjectPOU> programs, bool? clearAutoProtect = null) {
            foreach (IECObjectPOU pou in programs) {
                UpdateProgramState(pou, clearAutoProtect);
            }
        }

        /// <summary>
        /// Raises the IsProtected change first. For a protected POU it then closes the first
        /// attached view that is its default editor, leaving any other views open.
        /// </summary>
        private void UpdateProgramState(IECObjectPOU p, bool? clearAutoProtect=null) {
            p.NotifyPropertyChanged(nameof(p.IsProtected));
            if (p.IsProtected) {
                foreach (IItemViewBase item in p.AttachedViews) {
                    if (item.IsDefaultEditorFor(p)) {
                        item.Close();
                        break;
                    }
                }
            }
            if(clearAutoProtect ?? false)
                p.AutoProtect = string.Empty;

        }
        #endregion
        /// <summary>
        /// The toolbox is refreshed only when the active content is a document container hosting an
        /// ItemViewControl. Any exception during the refresh is swallowed.
        /// </summary>
        public void UpdateToolBox() {
            try {
                if (MainWindow != null && MainWindow.ActiveContent != null) {
                    IDocumentContainer container = MainWindow.ActiveContent as IDocumentContainer;
                    ItemViewControl vc = container?.Content as ItemViewControl;
                    if (vc != null) {
                        vc.UpdateToolbox();
                    }
                }
            } catch (Exception) { }
        }
    }
}
