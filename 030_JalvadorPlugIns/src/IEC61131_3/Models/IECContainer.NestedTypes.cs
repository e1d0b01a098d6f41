/*
 * Keeps a container's model in step with the program database and groups its helper types.
 * DbSrvClient receives database notifications as window messages. It sends each one by its code to
 * a handler that updates the container's programs, types, groups or variables, then marks the
 * project dirty with an "EVENT(name,id)" text. The disposable scope classes save a container flag
 * or event setting when they are built and restore it in Dispose, so callers can batch edits in a
 * using block. Static tables map a language position to a POU constructor and a folder type to a
 * VirtualFolder constructor. LoadFolders rebuilds the folder tree from the database by walking it
 * recursively through that folder table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Models;
using static Jalvador.PlugIns.IEC61131_3.NativeAPI.DBSrv;
using static Jalvador.PlugIns.IEC61131_3.Services.CopaSysMessage;
using static Jalvador.SharedLibrary.PtrToString;
using Path = System.IO.Path;
using ServiceManager = Jalvador.PlugIns.IEC61131_3.Services.ServiceManager;
using Jalvador.CommunicationsLibrary;
using System.Windows.Markup;
using System.Windows.Input;
using System.ComponentModel.Design;
using System.Windows.Threading;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Container for IEC programs and global variables
    /// </summary>
    public abstract partial class IECContainer : IECObject, IProjectItem, INameScope, IFindReplaceProvider, IDragDropTarget, IGroupableItem
    {
        #region IEC DB connection

        internal partial class DbSrvClient : MessageWindow
        {
            /// <summary>
            /// Property identifier passed to GetProperty for a program; a non-empty value makes
            /// OnAddProgram and OnRemoveProgram handle the program as a type instead of a program.
            /// </summary>
            private const uint PropExtendsId = 4;

            #region IECContainer

            /// <summary>
            /// Database client handle used in the GetProperty lookups of this class; OnVarAdded
            /// reads Project.DbClient instead.
            /// </summary>
            private uint _dbClient;
            public uint DbClient
            {
                get { return _dbClient; }
                set { _dbClient = value; }
            }

            /// <summary>
            /// The container every handler updates; it must be set before any notification arrives,
            /// because WndProcDelegate and each handler dereference it without a null check.
            /// </summary>
            private IECContainer _project;
            public IECContainer Project
            {
                get { return _project; }
                set { _project = value; }
            }

            #endregion

            public DbSrvClient()
            {
                // Hooks WndProcDelegate into the window's message callback at construction, so
                // notifications are dispatched as soon as the window receives them.
                WndProcCallback += WndProcDelegate;
            }

            #region Event handling

            /// <summary>
            /// EV_PRGNEW
            /// </summary>
            private bool OnAddProgram(uint progID)
            {
                // if program is a type, add it as a type
                if (!string.IsNullOrEmpty(GetProperty(DbClient, Project.ProjectID, progID, PropExtendsId)))
                {
                    // The type path's result is returned unchanged, and WndProcDelegate uses it to
                    // decide whether to mark the project dirty.
                    return OnAddType(progID); // add type
                }
                // Returns the container's verdict on whether the program was added, which controls
                // the dirty mark in the caller.
                return Project.OnAddProgram(progID);
            }

            /// <summary>
            /// EV_PRGSRV_SELDELETED
            /// </summary>
            private bool OnRemoveProgram(uint progID)
            {
                // if program is a type, remove it as a type
                if (!string.IsNullOrEmpty(GetProperty(DbClient, Project.ProjectID, progID, PropExtendsId)))
                {
                    // Unlike OnAddProgram, this calls Project.OnRemoveType directly rather than
                    // going through a local wrapper; both paths return whether the caller should
                    // mark the project dirty.
                    return Project.OnRemoveType(progID); // remove type
                }
                return Project.OnRemoveProgram(progID);
            }

            /// <summary>
            /// EV_PRGRENAMED
            /// </summary>
            private void OnRenameProgram(uint progID)
            {
                Project.OnRenameProgram(progID);
            }

            /// <summary>
            /// EV_VARRENAMED
            /// </summary>
            private void OnVarRenamed(uint varID)
            {
                // The lookup returns null when no group holds the variable, and that null is
                // passed to OnRenameVariable unchanged.
                IECObjectVariable var = UpdateVariableName(varID);
                Project.OnRenameVariable(var);
            }

            /// <summary>
            /// Linear search over every group's variables; the first variable with a matching
            /// ItemID has its name refreshed through UpdateName(null, null) and is returned, so the
            /// cost grows with the total number of variables.
            /// </summary>
            private IECObjectVariable UpdateVariableName(uint varID)
            {
                foreach (var g in Project.Groups)
                {
                    foreach (IECObjectVariable v in g.Variables)
                    {
                        if (v.ItemID == varID)
                        {
                            v.UpdateName(null, null);
                            return v;
                        }
                    }
                }
                return null;
            }
            /// <summary>
            /// EV_VARNEW
            /// </summary>
            private void OnVarAdded(uint varID)
            {
                IECObjectVariable var = null;
                // GetGroupDesc fills these by reference as part of its signature; only the
                // returned group name is used afterwards.
                UInt32 vt = 0, nbDim = 0, dim1Start = 0, dim1End = 0, dim2start = 0, dim2end = 0;

                // The string-buffer lock stays held across the native call and the
                // PtrToStringUnicode conversion, so the group name is read while the lock is held.
                using (LockStringValueBuffer())
                {
                    // First resolves the variable's group id with GetVarGroup, then reads that
                    // group's description to get its name, which FindGroup matches against the
                    // loaded groups.
                    string groupName = PtrToStringUnicode(GetGroupDesc(Project.DbClient, Project.ProjectID,
                        GetVarGroup(Project.DbClient, Project.ProjectID, varID),
                        ref vt, ref nbDim, ref dim1Start, ref dim1End, ref dim2start, ref dim2end));

                    var g = Project.FindGroup(groupName);
                    // When no loaded group matches the name, var stays null and OnAddVariable
                    // below still runs, receiving null.
                    if (g != null)
                        var = g.OnVarAdded(varID);
                }
                Project.OnAddVariable(var);
            }
            /// <summary>
            /// Asks each group in turn to remove the variable; the first group that returns a
            /// variable ends the search, and OnDeleteVariable runs only when some group found it.
            /// </summary>
            private void OnVarRemoved(uint varID)
            {
                IECObjectVariable var = null;

                foreach (var g in Project.Groups)
                {
                    var = g.OnVarRemoved(varID);
                    if (var != null)
                    {
                        break;
                    }
                }

                if (var != null)
                {
                    Project.OnDeleteVariable(var);
                }
            }

            /// <summary>
            /// EV_VARCHANGED
            /// </summary>
            private void OnVarChanged(uint varID)
            {
                // UpdateVariable only looks the variable up and does not refresh its name as
                // UpdateVariableName does; the result, possibly null, goes to OnChangeVariable.
                IECObjectVariable var = UpdateVariable(varID);
                Project.OnChangeVariable(var);
            }

            /// <summary>
            /// Same linear search as UpdateVariableName but without any side effect on the found
            /// variable.
            /// </summary>
            private IECObjectVariable UpdateVariable(uint varID)
            {
                foreach (var g in Project.Groups)
                {
                    foreach (IECObjectVariable v in g.Variables)
                    {
                        if (v.ItemID == varID)
                        {
                            return v;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// EV_VARMOVED
            /// </summary>
            private void OnVarMoved(uint varID)
            {
            }

            /// <summary>
            /// EV_TYPENEW
            /// </summary>
            private bool OnAddType(uint id)
            {
                // Returns the container's result so the PRGSRV_TYPEADDED branch and program
                // additions flagged as types share one dirty-mark rule.
                return Project.OnAddType(id);
            }

            /// <summary>
            /// EV_TYPEDELETED
            /// </summary>
            private bool OnTypeDeleted(uint id)
            {
                // The return value decides whether the type-removal branch marks the project
                // dirty.
                return Project.OnRemoveType(id);
            }

            /// <summary>
            /// EV_TYPERENAMED
            /// </summary>
            private void OnTypeRenamed(uint id)
            {
                Project.OnTypeRenamed(id);
            }

            /// <summary>
            /// EV_TYPECHANGED
            /// </summary>
            private void OnTypeChanged(uint id)
            {
                // The id is cast to int for OnTypeChangeEvent, and this handler reports the kind
                // TypeChangedEventType.Changed.
                Project.OnTypeChangeEvent((int)id, TypeChangedEventType.Changed);
            }

            /// <summary>
            /// EV_GROUPNEW
            /// </summary>
            private bool OnAddGroup(uint id)
            {
                // Returns whether the group was added; the caller marks the project dirty only on
                // true.
                return Project.OnAddGroup(id);
            }

            /// <summary>
            /// EV_GROUPDELETED
            /// </summary>
            private bool OnRemoveGroup(uint id)
            {
                // Returns whether the group was removed; the caller marks the project dirty only
                // on true.
                return Project.OnRemoveGroup(id);
            }

            /// <summary>
            /// EV_GROUPRENAMED
            /// </summary>
            private void OnRenameGroup(uint id)
            {
                Project.OnRenameGroup(id);
            }

            private void OnLibsChanged()
            {
                // Called for library requests, which WndProcDelegate does not follow with a dirty
                // mark.
                Project.OnLibsChanged();
            }

            #endregion

            /// <summary>
            /// Handles only EV_PRGSRV_NOTIFICATION messages: wParam carries the notification code
            /// and lParam the affected item id. Each recognised code produces a dirty mark with the
            /// text "EVENT(name,id)", except library requests. For example, a program addition with
            /// lParam 42 gives "EVENT(K5DBEV_PRGNEW,42)". Add and remove branches for programs,
            /// types and groups mark dirty only when their handler returns true.
            /// </summary>
            private void WndProcDelegate(uint msg, IntPtr wParam, IntPtr lParam)
            {
                if (msg == (uint)EventsCode.EV_PRGSRV_NOTIFICATION)
                {
                    // While the container is updating libraries or clearing library dependencies,
                    // notifications are dropped entirely. The model is then neither updated nor
                    // marked dirty for changes made by those operations.
                    if (Project._updatingLibraries || Project._clearLibraryDependenciesReentrancy)
                        return; // if we are updating libraries do not send database notifications

                    uint notif = (uint)wParam;

                    // The three program branches are separate if statements; the else-if chain
                    // that follows starts anew at PRGSRV_VAREND.
                    if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_PROGADDED)
                    {
                        if (OnAddProgram((uint)lParam))
                            Project.SetDirty("EVENT(K5DBEV_PRGNEW," + lParam + ")");
                    }
                    if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_DELPROG)
                    {
                        if (OnRemoveProgram((uint)lParam))
                            Project.SetDirty("EVENT(K5DBEV_PRGDELETED," + lParam + ")");
                    }
                    if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_PROGRENAMED)
                    {
                        OnRenameProgram((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_PRGRENAMED," + lParam + ")");
                    }
                    // Program moves, variable changes and content changes only mark the project
                    // dirty. The nested conditional picks the event name, and PRGSRV_DIDCHANGE
                    // falls through to K5DBEV_PRGCHANGED.
                    if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_DIDENDMOVING ||
                        notif == (uint)ProgramSrvNotificationCode.PRGSRV_DIDVARCHANGE ||
                        notif == (uint)ProgramSrvNotificationCode.PRGSRV_DIDCHANGE)
                    {
                        Project.SetDirty("EVENT(" +
                                         (notif == (uint)ProgramSrvNotificationCode.PRGSRV_DIDVARCHANGE ? "K5DBEV_PRGVARCHANGED" :
                                          notif == (uint)ProgramSrvNotificationCode.PRGSRV_DIDENDMOVING ? "K5DBEV_PRGMOVED" : "K5DBEV_PRGCHANGED") +
                                         "," + lParam + ")");
                    }
                    // VAREND and VARMOVED both call OnVarMoved but record different event names,
                    // one for moves inside a program and one for moves inside a group.
                    if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_VAREND) // inside program
                    {
                        OnVarMoved((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_VARENDMOVE," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_VARMOVED) // inside group
                    {
                        OnVarMoved((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_VARMOVED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_VARADDED)
                    {
                        // The variable is added to its group's model before the dirty mark, so the
                        // event is recorded after the container already knows the variable.
                        OnVarAdded((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_VARNEW," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_VARNAME)
                    {
                        OnVarRenamed((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_VARRENAMED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_VARREMOVED)
                    {
                        OnVarRemoved((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_VARDELETED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_VARCHANGE)
                    {
                        // For a variable change the dirty mark comes before the model lookup, the
                        // reverse of the other variable branches.
                        Project.SetDirty("EVENT(K5DBEV_VARCHANGED," + lParam + ")");

                        OnVarChanged((uint)lParam);
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_VARBEGIN) // inside program
                    {
                        // Only the start of a variable move is recorded here; no model update
                        // happens until the matching PRGSRV_VAREND notification.
                        Project.SetDirty("EVENT(K5DBEV_VARBEGINMOVE," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_TYPEADDED)
                    {
                        // A new type is recorded as dirty only if the container accepted it.
                        if (OnAddType((uint)lParam))
                            Project.SetDirty("EVENT(K5DBEV_TYPENEW," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_TYPEREMOVED)
                    {
                        if (OnTypeDeleted((uint)lParam))
                            Project.SetDirty("EVENT(K5DBEV_TYPEDELETED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_TYPENAME)
                    {
                        OnTypeRenamed((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_TYPERENAMED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_TYPECHANGE)
                    {
                        // The model update runs first, then the event is recorded.
                        OnTypeChanged((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_TYPECHANGED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_GRPADDED)
                    {
                        if (OnAddGroup((uint)lParam))
                            Project.SetDirty("EVENT(K5DBEV_GROUPNEW," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_GRPREMOVED)
                    {
                        if (OnRemoveGroup((uint)lParam))
                            Project.SetDirty("EVENT(K5DBEV_GROUPDELETED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_GRPRENAMED)
                    {
                        OnRenameGroup((uint)lParam);
                        Project.SetDirty("EVENT(K5DBEV_GROUPRENAMED," + lParam + ")");
                    }
                    else if (notif == (uint)ProgramSrvNotificationCode.PRGSRV_GRPCHANGE || notif == (uint)ProgramSrvNotificationCode.PRGSRV_GRPMOVED)
                    {
                        // Group changes and moves are recorded only as dirty events, with no model
                        // update; the conditional picks K5DBEV_GROUPCHANGED or K5DBEV_GROUPMOVED.
                        Project.SetDirty("EVENT(" +
                                         (notif == (uint)ProgramSrvNotificationCode.PRGSRV_GRPCHANGE ? "K5DBEV_GROUPCHANGED" : "K5DBEV_GROUPMOVED")
                                         + "," + lParam + ")");
                    }
                    else if (notif == (uint)FileSrvNotificationCode.PRGSRV_FILECHANGE || notif == (uint)FileSrvNotificationCode.PRGSRV_FILEREMOVED || notif == (uint)FileSrvNotificationCode.PRGSRV_FILEADDED || notif == (uint)FileSrvNotificationCode.PRGSRV_FILENAME)
                    {
                        // File codes come from FileSrvNotificationCode but are compared with the
                        // same wParam. Within this set, any code other than change, removal or
                        // addition is reported as K5DBEV_FILERENAMED.
                        Project.SetDirty("EVENT(" +
                                         (notif == (uint)FileSrvNotificationCode.PRGSRV_FILECHANGE ? "K5DBEV_FILECHANGED" :
                                          notif == (uint)FileSrvNotificationCode.PRGSRV_FILEREMOVED ? "K5DBEV_FILEDELETED" :
                                          notif == (uint)FileSrvNotificationCode.PRGSRV_FILEADDED ? "K5DBEV_FILENEW" :
                                          "K5DBEV_FILERENAMED")
                                         + "," + lParam + ")");
                    }
                    else if (notif == (uint)XmlPropertiesSrvCode.PRGSRV_LANGUAGECHANGE || notif == (uint)XmlPropertiesSrvCode.PRGSRV_PROPCHANGE)
                    {
                        // The event text is K5DBEV_EXTPROPCHANGED for a property change and
                        // K5DBEV_COMMLANGCHANGED for a language change.
                        Project.SetDirty("EVENT(" +
                                         (notif == (uint)XmlPropertiesSrvCode.PRGSRV_PROPCHANGE ? "K5DBEV_EXTPROPCHANGED" : "K5DBEV_COMMLANGCHANGED")
                                         + "," + lParam + ")");
                    }
                    else if ((uint)ProgramSrvNotificationCode.PRGSRV_REQLIB == notif)
                    {
                        // A library request refreshes libraries through the container and, unlike
                        // every other branch, does not mark the project dirty here.
                        OnLibsChanged();
                    }

                }
            }
        }

        #endregion

        #region IECContainer_Dispose

        /// <summary>
        /// For the life of a using block, switches off database events by calling EnableEvents with
        /// 0 and clears the container's cross-notification flag. It remembers both earlier values,
        /// and Dispose restores them and can mark the project dirty once.
        /// </summary>
        private class CrossNotificationStateDisabler : IDisposable
        {
            private bool _wasEnabled;
            private bool _setDirtyAtEnd;
            private uint _oldEnableEvents;
            private IECContainer _container;

            public CrossNotificationStateDisabler(IECContainer container, bool setDirtyAtEnd = false)
            {
                _container = container;
                _setDirtyAtEnd = setDirtyAtEnd;
                _wasEnabled = _container.IsCrossNotificationsEnabled;
                // The value EnableEvents returns here is what Dispose passes back to it, so the
                // setting in effect before this scope is what gets restored.
                _oldEnableEvents = DBSrv.EnableEvents(_container.DbClient, _container.ProjectID, 0);
                _container.IsCrossNotificationsEnabled = false;
            }

            public void Dispose()
            {
                if (_container != null)
                {
                    // Events are re-enabled before the flag is restored and before any dirty mark,
                    // so the mark happens with the earlier event state back in place.
                    DBSrv.EnableEvents(_container.DbClient, _container.ProjectID, _oldEnableEvents);
                    _container.IsCrossNotificationsEnabled = _wasEnabled;

                    // The caller chooses setDirtyAtEnd when constructing the scope; the
                    // "ACCUMULATED EVENTS" mark is made whether or not anything changed inside it.
                    if (_setDirtyAtEnd)
                    {
                        _container.SetDirty("ACCUMULATED EVENTS");
                    }

                    // Clearing the reference makes a second Dispose do nothing, so the event state
                    // is not restored twice.
                    _container = null;
                }
            }
        }

        /// <summary>
        /// Does nothing on construction; Dispose calls UpdateNameReferences, so wrapping a batch of
        /// edits in a using block runs the update once at the end. Dispose has no guard, so each
        /// call repeats the update.
        /// </summary>
        protected class ProjectNameReferenceUpdater : IDisposable
        {
            private IECContainer _project;

            public ProjectNameReferenceUpdater(IECContainer project)
            {
                _project = project;
            }

            public void Dispose()
            {
                _project.UpdateNameReferences();
            }
        }

        /// <summary>
        /// Disable setting the project to dirty
        /// when this object is disposed the project will be set to dirty if necessary
        /// i.e. if the project was set dirty a number of times
        /// </summary>
        private class DisableSetDirtyRequests : IDisposable
        {
            /// <summary>
            /// The container's _ignoreSetDirtyRequests value before this scope, restored on dispose
            /// so nested scopes leave the outer state as they found it.
            /// </summary>
            private bool _oldValue;
            private IECContainer _container;
            /// <summary>
            /// When true, Dispose restores the flag but never applies the accumulated mark.
            /// </summary>
            private bool _ignoreAll;

            /// <summary>
            /// Disable setting the project to dirty
            /// </summary>
            /// <param name="container">The container.</param>
            /// <param name="ignoreAll">if set to <c>true</c> the accumulated requests are not applied on dispose</param>
            public DisableSetDirtyRequests(IECContainer container, bool ignoreAll = false)
            {
                _container = container;
                _oldValue = _container._ignoreSetDirtyRequests;
                // Turns the ignore flag on for the lifetime of this object.
                _container._ignoreSetDirtyRequests = true;
                _ignoreAll = ignoreAll;
            }

            public void Dispose()
            {
                if (_container != null)
                {
                    _container._ignoreSetDirtyRequests = _oldValue;

                    // Only the outermost scope applies the accumulated mark. In an outer and inner
                    // pair, the inner dispose restores the flag to true, so this test fails. The
                    // outer dispose restores false, and if _setDirtyRequests is above zero, it
                    // calls SetDirty once with "Accumulated".
                    if (!_ignoreAll && !_container._ignoreSetDirtyRequests && _container._setDirtyRequests > 0)
                    {
                        _container.SetDirty("Accumulated");
                    }

                    // Dropping the reference makes repeated Dispose calls no-ops.
                    _container = null;
                }
            }
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// Static, so one counter starting at 100 is shared by every container in the process.
        /// </summary>
        private static int clientCounter = 100;

        /// <summary>
        /// ThreadStatic gives each thread its own copy of this flag, and on every thread it reads
        /// false until set.
        /// </summary>
        [ThreadStatic]
        private static bool _copalpRuntimeInitialized = false;

        /// <summary>
        /// What of the container may be edited. Available is the task list's name for All.
        /// </summary>
        public enum EditScope { None, All, Available = All };

        /// <summary>
        /// Signature shared by the programFactories entries, taking every value a POU constructor
        /// needs.
        /// </summary>
        private delegate IECObjectPOU CreateNewProgram(IECContainer project, string name, string desc, bool isUDFB, bool isSubProgram, VirtualFolder folder, bool isHidden, IECObjectPOU parent);
        /// <summary>
        /// Entries are chosen by position: 0 ST, 1 LD, 2 FBD, 3 SFC, 4 IL, 5 FFLD. Inserting or
        /// reordering entries changes which language an index creates. The SFC entry does not pass
        /// parent to its constructor.
        /// </summary>
        private static CreateNewProgram[] programFactories = new CreateNewProgram[]
        {
            (_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent) => new IECObjectPOU_ST(_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent),
            (_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent) => new IECObjectPOU_LD(_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent),
            (_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent) => new IECObjectPOU_FBD(_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent),
            (_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent) => new IECObjectPOU_SFC(_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden),
            (_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent) => new IECObjectPOU_IL(_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent),
            (_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent) => new IECObjectPOU_FFLD(_project, _name, _desc, _isUDFB, _isSubProgram, folder, isHidden, parent),
        };

        #region Type related members

        /// <summary>
        /// Predicate over a POU used to decide whether a program takes part in a replace.
        /// </summary>
        public delegate bool ReplaceFilterDelegate(IECObjectPOU prog);

        #region Lock
        /// <summary>
        /// Kinds of type change; OnTypeChanged in DbSrvClient reports Changed.
        /// </summary>
        internal enum TypeChangedEventType
        {
            Added,
            Deleted,
            Renamed,
            Changed
        }

        #endregion

        /// <summary>
        /// Static, so validation state is shared by every container rather than kept per project.
        /// </summary>
        private static bool _systemVariablesValidated = false;

        #endregion

        #region VirtualFolder related members

        /// <summary>
        /// Each s_folderInfo entry maps a folder type to one of these constructors. Root and
        /// UserFolder use the name passed in, while the system folders use a fixed key and a
        /// localized title. Root always gets a null parent. Each entry lists the child item types
        /// the folder accepts, and only FolderDataTypes passes true as the last argument.
        /// </summary>
        private delegate VirtualFolder CreateFolderHandler(IECContainer project, string name, VirtualFolder parent, uint itemId);

        /// <summary>Collection of registered folder types</summary>
        private static KeyValuePair<VirtualFolderItemType, CreateFolderHandler>[] s_folderInfo = new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>[]
            {
                new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>(VirtualFolderItemType.Root,
                    (project, name, parent, itemId) => new
                        VirtualFolder(project, string.Empty, name, Jalvador.SharedLibrary.Themes.IconSet.FolderOpen_16, null, VirtualFolderItemType.Root, new Type[] { typeof(IECObjectPOU), typeof(IECObjectGlobalDefines), typeof(VirtualFolder), typeof(IECObjectBindings), typeof(IECObjectVariablesRoot) }, itemId, false)),

                new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>(VirtualFolderItemType.UserFolder,
                    (project, name, parent, itemId) => new
                        VirtualFolder(project, string.Empty, name, Jalvador.SharedLibrary.Themes.IconSet.FolderOpen_16, parent, VirtualFolderItemType.UserFolder, new Type[] { typeof(IECObjectPOU), typeof(VirtualFolder), typeof(IECObjectType) }, itemId, false)),

                new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>(VirtualFolderItemType.FolderSubPrograms,
                    (project, name, parent, itemId) => new
                        VirtualFolder(project, "system-sub-programs", Localizable.StrSubProgram, Jalvador.SharedLibrary.Themes.IconSet.Function16, parent, VirtualFolderItemType.FolderSubPrograms, new Type[] { typeof(IECObjectPOU), typeof(VirtualFolder) }, itemId, false)),

                new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>(VirtualFolderItemType.FolderUDFBs,
                    (project, name, parent, itemId) => new
                        VirtualFolder(project, "system-udfb-programs", Localizable.StrFunctionBlocks, Jalvador.PlugIns.IEC61131_3.Themes.IconSet.DefaultFBIcon16, parent, VirtualFolderItemType.FolderUDFBs, new Type[] { typeof(IECObjectPOU), typeof(VirtualFolder) }, itemId, false)),

                new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>(VirtualFolderItemType.FolderSpyLists,
                    (project, name, parent, itemId) => new
                        VirtualFolder(project, "system-spy-lists", Localizable.StrSpyLists, Jalvador.SharedLibrary.Themes.IconSet.WatchVariables_16, parent, VirtualFolderItemType.FolderSpyLists, new Type[] { typeof(IECObjectSpyList) }, itemId, false)),

                new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>(VirtualFolderItemType.FolderRecipes,
                    (project, name, parent, itemId) => new
                        VirtualFolder(project, "system-files-recipes", Localizable.StrRecipes, Jalvador.SharedLibrary.Themes.IconSet.TableViewer_16, parent, VirtualFolderItemType.FolderRecipes, new Type[] { typeof(IECObjectRecipe) }, itemId, false)),

                new KeyValuePair<VirtualFolderItemType, CreateFolderHandler>(VirtualFolderItemType.FolderDataTypes,
                    (project, name, parent, itemId) => new
                        VirtualFolder(project, "system-data-types", Localizable.StrDataTypes, Jalvador.SharedLibrary.Themes.IconSet.Structure, parent, VirtualFolderItemType.FolderDataTypes, new Type[] { typeof(IECObjectType), typeof(VirtualFolder) }, itemId, true))
            };

        /// <summary>
        /// Depth-first load of the folder tree below parent. For each child id it reads the name
        /// and the comment, and the comment text, parsed as a VirtualFolderItemType, chooses the
        /// folder kind. For example, a comment "FolderRecipes" creates the recipes folder. An empty
        /// or unparsable comment, or "Root", becomes a UserFolder, so a loaded child can never
        /// become a second root.
        /// </summary>
        private void LoadFolders(VirtualFolder parent)
        {
            uint nb = DBSrv.GetNbFolder(DbClient, ProjectID, parent.ItemID);
            // With no child folders nothing is allocated and the recursion stops at this level.
            if (nb > 0)
            {
                uint[] folderIds = new uint[nb];
                DBSrv.GetFolders(DbClient, ProjectID, parent.ItemID, folderIds);
                for (uint i = 0; i < nb; i++)
                {
                    // The recursive call runs inside this block, so the lock is taken again at
                    // each deeper level before the outer one is released.
                    using(DBSrv.LockStringValueBuffer())
                    {
                        string name = PtrToString.PtrToStringUnicode(DBSrv.GetFolderDesc(DbClient, ProjectID, folderIds[i]));
                        // GetCommentLength gives the length of comment index 1u, and one slot is
                        // added for the buffer size handed to GetComment; a length of 12 gives a
                        // buffer of 13.
                        int bufSz = (int)DBSrv.GetCommentLength(Container.DbClient, Container.ProjectID, folderIds[i], 1u) + 1;
                        string comment = DBSrv.GetComment(Container.DbClient, Container.ProjectID, folderIds[i], 1u, (uint)bufSz);
                        VirtualFolderItemType folderType;
                        if (!Enum.TryParse(comment, out folderType) || folderType == VirtualFolderItemType.Root)
                            folderType = VirtualFolderItemType.UserFolder;
                        VirtualFolder folder = CreateFolderObject(name, parent, folderType, folderIds[i]);
                        LoadFolders(folder);
                    }
                }
            }
        }

        /// <summary>
        /// Linear lookup of folderType in s_folderInfo. An unregistered type falls back to the
        /// first entry, Root, whose constructor ignores parent, so the folder is created without a
        /// parent.
        /// </summary>
        public VirtualFolder CreateFolderObject(string folderName, VirtualFolder parent, VirtualFolderItemType folderType, uint itemId)
        {
            var folderInfo = s_folderInfo.First();
            foreach (KeyValuePair<VirtualFolderItemType, CreateFolderHandler> pair in s_folderInfo)
            {
                if (pair.Key == folderType)
                {
                    folderInfo = pair;
                    break;
                }
            }

            VirtualFolder f = folderInfo.Value(this, folderName, parent, itemId);

            return f;
        }

        /// <summary>
        /// Asks the database how many ".spl" files exist, fills an id array of that size and wraps
        /// each id in a spy list; it returns an empty list when there are none.
        /// </summary>
        private List<IECObjectSpyList> LoadSpyLists()
        {
            List<IECObjectSpyList> spyLists = new List<IECObjectSpyList>();
            uint nb = DBSrv.GetNbFile(DbClient, ProjectID, ".spl");
            if (nb > 0)
            {
                uint[] fileIds = new uint[nb];
                DBSrv.GetFiles(DbClient, ProjectID, ".spl", fileIds);
                for (uint i = 0; i < nb; i++)
                {
                    IECObjectSpyList spyList = new IECObjectSpyList(this, fileIds[i]);
                    spyLists.Add(spyList);
                }
            }
            return spyLists;
        }

        /// <summary>
        /// Reads the file system rather than the database: each ".csv" file directly in
        /// IECProjectPath becomes a recipe named after the file. A three-letter extension pattern
        /// in EnumerateFiles also matches longer extensions beginning with csv, and a missing
        /// directory throws DirectoryNotFoundException.
        /// </summary>
        private List<IECObjectRecipe> LoadRecipes()
        {
            List<IECObjectRecipe> recipes = new List<IECObjectRecipe>();
            DirectoryInfo projectDir = new DirectoryInfo(IECProjectPath);
            foreach (FileInfo file in projectDir.EnumerateFiles(string.Format("*{0}", ".csv")))
            {
                IECObjectRecipe recipe = new IECObjectRecipe(this, file.Name, true);
                recipes.Add(recipe);
            }
            return recipes;
        }

        #endregion

        /// <summary>
        /// Orders type names so those whose kind flags hit the mask below come before all others,
        /// and compares names as strings within each class. Every comparison makes two native
        /// lookups, and both names must be keys in the dictionary, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private class TypeComparer : IComparer<string>
        {
            private readonly Dictionary<string, uint> _types;
            private readonly uint _dbClient;
            private readonly uint _projectID;

            public TypeComparer(uint dbClient, uint projectID, Dictionary<string, uint> types)
            {
                _types = types;
                _dbClient = dbClient;
                _projectID = projectID;
            }

            public int Compare(string a, string b)
            {
                using (DBSrv.LockStringValueBuffer())
                {
                    uint kindFlags = 0;
                    DBSrv.GetTypeDesc(_dbClient, _projectID, _types[a], out kindFlags);
                    uint kindFlagsB = 0;
                    DBSrv.GetTypeDesc(_dbClient, _projectID, _types[b], out kindFlagsB);

                    // Any bit of 0x301 set counts as a struct: flags 0x100 give true, and flags
                    // 0x002 give false.
                    bool isStructA = (kindFlags & 0x301u) != 0;
                    bool isStructB = (kindFlagsB & 0x301u) != 0;

                    // Two names in the same class are compared with string.CompareTo, which is
                    // culture-sensitive; "B" against "A" returns a positive value.
                    if (isStructA && isStructB ||
                        !isStructA && !isStructB)
                        return a.CompareTo(b);


                    // Mixed pair: the flagged name sorts first, so comparing a flagged "Z" with an
                    // unflagged "A" returns -1.
                    if (isStructA && !isStructB)
                        return -1;

                    return 1;
                }
            }
        }

        /// <summary>
        /// Carries the compile-check entries with a localized prompt as its message, so the caller
        /// can show them in the compile results tool window.
        /// </summary>
        public class CompileException : ApplicationException
        {
            public IEnumerable<ICompileCheckEntry> Errors { get; private set; }

            public CompileException(IEnumerable<ICompileCheckEntry> errors)
                : base(Localizable.PromptRunPrevious)
            {
                Errors = errors;
            }

            /// <summary>
            /// If the results tool is not open and ShowCompileResults is off, the user is asked
            /// first, and any answer other than Yes returns without opening it. If the setting is
            /// on, the error report is shown and then the tool is opened and filled. If the tool is
            /// already open, only the error report is shown and the entries are not added.
            /// </summary>
            public void ReportError(IECObject item)
            {
                ICompileCheckTool tool = item.MainWindow.FindToolWindow("tool_CompileCheckControl") as ICompileCheckTool;
                if (tool == null)
                {
                    if (!Properties.Settings.Default.ShowCompileResults)
                    {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Error, item.MainWindow.Window, Localizable.TitleError, Localizable.StrCompileErrorsOpenResultsWindow,
                                Pelrorix.Windows.Controls.TaskDialogButton.YesNoCancel, Pelrorix.Windows.Controls.TaskDialogResult.Yes, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                            return;
                    }
                    else
                    {
                        MPErrorReport.ReportError(item.MainWindow.Window, Localizable.TitleError, this);
                    }

                    tool = item.MainWindow.OpenToolWindow("tool_CompileCheckControl", true) as ICompileCheckTool;
                    if (tool != null)
                    {
                        // Fills the newly opened tool with the entries, scoped to the item's
                        // container.
                        tool.Add(Errors, item.Container);
                    }
                }
                else
                {
                    MPErrorReport.ReportError(item.MainWindow.Window, Localizable.TitleError, this);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns null for a valid name, otherwise a localized error text. The length test comes
        /// first: 64 characters pass and 65 fail. The duplicate check then compares, ignoring case,
        /// against every entry in Programs, so with a program Pump, newName "PUMP" returns
        /// ErrItemNameExists.
        /// </summary>
        private string ValidateProgramName(object item, string newName)
        {
            string errorMessage = null;

            if (newName.Length > 64)
            {
                errorMessage = string.Format(Localizable.ErrPOUMaxNameLengthExceeded_0_, 64);
                return errorMessage;
            }

            foreach (IECObjectPOU prog in Programs)
            {
                if (String.Compare(prog.ItemName, newName, true) == 0)
                {
                    errorMessage = Jalvador.PlugIns.IEC61131_3.Properties.Localizable.ErrItemNameExists;
                    break;
                }
            }

            return errorMessage;
        }
    }
}
