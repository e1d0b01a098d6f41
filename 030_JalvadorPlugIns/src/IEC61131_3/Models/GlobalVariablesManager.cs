/*
 * Keeps a project's shared global variables and data types consistent, in both directions, with
 * the global variables and user types of each IEC container. Edits made inside a container arrive
 * through the public OnVariable* handlers and are written to the project's global data through its
 * variable editor. Edits to the global data arrive through the GlobalDataChanged and
 * GlobalDataReset events and are replayed into each loaded, editable container other than the one
 * that caused them. Both directions use a per-container lock list and a reentrancy flag, so a
 * change written by one side is not echoed back. MergeGlobals and AddGlobalVariables reconcile a
 * whole container with the global data, compare items field by field, and settle each clash
 * through a dialog or a configured default action. ManagerForProject hands out one instance per
 * project, and Dispose removes its event subscriptions.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
    using Properties;
    using SharedLibrary;
    using SharedLibrary.Global;
    using SharedLibrary.XSD;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Jalvador.PlugIns.IEC61131_3.Services;
    using Jalvador.PlugIns.IEC61131_3.Views;
    using static SharedLibrary.GlobalDataManager;

    /// <summary>
    /// Keeps the project global variables and data types in sync with the IEC containers of a project
    /// </summary>
    public partial class GlobalVariablesManager : IDisposable
    {
        /// <summary>
        /// Project whose GlobalData this instance listens to and edits; Dispose sets it to null.
        /// </summary>
        IProject _project;
        /// <summary>
        /// Marks a container as the current source of a change. Constructing it appends it to the
        /// shared lock list, and Dispose removes that same instance, so IsLockedBy reports the
        /// container for exactly the lifetime of the handle. Several handles for one container may
        /// exist at once, and the container stays locked until all of them are disposed.
        /// </summary>
        private class GlobalLock : IDisposable
        {
            List<GlobalVariablesManager.GlobalLock> _lockChain;
            public IECContainer Source { get; private set; }
            public GlobalLock(List<GlobalVariablesManager.GlobalLock> lockChain, IECContainer source)
            {
                _lockChain = lockChain;
                Source = source;
                _lockChain.Add(this);
            }

            public void Dispose()
            {
                _lockChain.Remove(this);
            }
        }

        /// <summary>
        /// Live locks created by DisableEventsFrom and searched by IsLockedBy. GlobalLock does not
        /// override Equals, so List.Remove finds the exact handle being disposed and leaves other
        /// handles for the same container in place.
        /// </summary>
        List<GlobalVariablesManager.GlobalLock> _lockChain = new List<GlobalLock>();

        /// <summary>
        /// Reentrancy flag for the three OnVariable* handlers. It is set while one handler edits
        /// the global data, so any variable event raised during that edit, from any container,
        /// returns early. Each handler clears it in a finally block, even when the edit throws.
        /// </summary>
        bool _variableBindingHandlerLock = false;

        /// <summary>
        /// Key under which a project's single manager is stored through SetAttachedObject and read
        /// back through GetAttachedObject.
        /// </summary>
        const string GLOBAL_IEC61131_VARIABLES_MANAGER = "{D996FA71-14F1-4BDA-99B9-605229564A54}";

        /// <summary>
        /// Type name for which string lengths are compared in CompareVariables and
        /// CompareStringLengths and applied in AddAsIECVaraible; other types are created with
        /// length 0 there.
        /// </summary>
        const string VT_STRING = "STRING";

        /// <summary>
        /// Gets <see cref="GlobalVariablesManager"/> for the given project.
        /// </summary>
        /// <param name="project">Target project</param>
        /// <returns>Global variables manager</returns>
        public static GlobalVariablesManager ManagerForProject(IProject project)
        {
            // Reuses the manager already attached to the project. If nothing is attached, or the
            // attached object is not a GlobalVariablesManager, a new instance is created and
            // stored under the same key.
            GlobalVariablesManager manager = project.GetAttachedObject(GLOBAL_IEC61131_VARIABLES_MANAGER) as GlobalVariablesManager;
            if (manager == null)
            {
                manager = new GlobalVariablesManager(project);
                project.SetAttachedObject(GLOBAL_IEC61131_VARIABLES_MANAGER, manager);
            }

            return manager;
        }

        /// <summary>
        /// Initializes new instance of the <see cref="GlobalVariablesManager"/> class.
        /// </summary>
        /// <param name="project">Project</param>
        public GlobalVariablesManager(IProject project)
        {
            _project = project;
            // These subscriptions connect global data edits to the containers; Dispose removes
            // both handlers again.
            _project.GlobalData.GlobalDataChanged += OnGlobalDataChanged;
            _project.GlobalData.GlobalDataReset += OnGlobalDataReset;
        }

        /// <summary>
        /// Gets project
        /// </summary>
        public IProject Project
        {
            get { return _project; }
        }

        /// <summary>
        /// Holds if the current project is multi project
        /// </summary>
        public bool IsMultiProject
        {
            // True only when the project holds two or more IEC containers; with one container or
            // none it is false.
            get { return _project.Items.OfType<IECContainer>().Count() > 1; }
        }

        /// <summary>
        /// Called if some property of a global variable was changed.
        /// </summary>
        /// <param name="variable">Changed variable redefinition</param>
        /// <param name="varName">Changed variable name</param>
        public void OnVariablePropertyChanged(IECObjectVariable variable, string varName)
        {
            // A locked container is currently being written by this manager from the global data,
            // so passing its change back to the global data would start a loop.
            if (IsLockedBy(variable.Container))
            {
                return;
            }

            if (!variable.IsGlobal)
            {
                return;
            }

            // Another OnVariable* handler is already editing the global data, so this nested call
            // returns without acting.
            if (_variableBindingHandlerLock)
            {
                return;
            }

            try
            {
                _variableBindingHandlerLock = true;

                // The source container is locked first. If the global edit raises
                // GlobalDataChanged while the lock is held, OnGlobalDataChanged skips this
                // container and only the other containers receive the change.
                using (DisableEventsFrom(variable.Container))
                using (var globalVarsEditor = _project.GlobalData.CreateVariableEditor())
                {
                    var formatter = ServiceManager.GetService<IECDataFormatter>();

                    // The editor looks up the global entry by varName, while the new record
                    // carries variable.DisplayName, so both the previous name and the current name
                    // reach the editor.
                    globalVarsEditor.UpdateVariable(varName, ToGlobalVariableInfo(variable, formatter));
                }
            }
            finally
            {
                _variableBindingHandlerLock = false;
            }
        }

        /// <summary>
        /// Builds the global-data record from a container variable, field by field. The offset is
        /// taken from the binding index as it is, and the auto-binding flag and API access are
        /// carried over alongside the value fields.
        /// </summary>
        private static variable_t ToGlobalVariableInfo(IECObjectVariable variable, IECDataFormatter formatter)
        {
            var result = new variable_t
            {
                name = variable.DisplayName,
                type = variable.VariableType,
                string_length = (uint)variable.StringLength,
                dimensions = variable.ArrayMultyDimension,
                initvalue = variable.InitialValue,
                retain = variable.IsRetain,
                api_access = variable.APIAccess,
                auto_genereted_binding = variable.IsAutoBinding,
                offset = variable.Binding.Index,
                comment = variable.Comment,
                is_read_only = variable.IsReadOnly
            };

            return result;
        }

        /// <summary>
        /// True while any live GlobalLock has this container as its source. The test uses reference
        /// equality, so with a null source only locks created for null match.
        /// </summary>
        private bool IsLockedBy(IECContainer source)
        {
            return _lockChain.FirstOrDefault(l => l.Source == source) != null;
        }

        /// <summary>
        /// Finds the first complex type in the variable's container whose member group is the
        /// variable's own group. A null container or a null type list gives false, with objectType
        /// set to null.
        /// </summary>
        private bool IsTypeMember(IECObjectVariable variable, out IECObjectType objectType)
        {
            objectType = variable.Container?.Types?.OfType<IECObjectComplexType>().FirstOrDefault(t => t.Group == variable.Group);

            return objectType != null;
        }

        /// <summary>
        /// Called when some variable is deleted from the system
        /// </summary>
        /// <param name="variable">Deleted variable</param>
        public void OnVariableDeleted(IECObjectVariable variable)
        {
            // The same three guards as OnVariablePropertyChanged, in the same order: locked
            // container, non-global variable, handler already running.
            if (IsLockedBy(variable.Container))
            {
                return;
            }

            if (!variable.IsGlobal)
            {
                return;
            }

            if (_variableBindingHandlerLock)
            {
                return;
            }

            try
            {
                _variableBindingHandlerLock = true;

                using (DisableEventsFrom(variable.Container))
                {
                    var formatter = ServiceManager.GetService<IECDataFormatter>();

                    using (var globalVarsEditor = _project.GlobalData.CreateVariableEditor())
                    {
                        // The global entry is found by the variable's current display name.
                        globalVarsEditor.DeleteVariable(variable.DisplayName);
                    }
                }
            }
            finally
            {
                _variableBindingHandlerLock = false;
            }
        }

        /// <summary>
        /// Called when some variable is added to the system
        /// </summary>
        /// <param name="variable">Added variable</param>
        public void OnVariableAdded(IECObjectVariable variable)
        {
            if (IsLockedBy(variable.Container))
            {
                return;
            }

            // Unlike the other two handlers, a global variable that has no binding is not
            // published when it is added.
            if (!variable.IsGlobal || !variable.HasBinding)
            {
                return;
            }

            if (_variableBindingHandlerLock)
            {
                return;
            }

            try
            {
                _variableBindingHandlerLock = true;

                using (DisableEventsFrom(variable.Container))
                {
                    var formatter = ServiceManager.GetService<IECDataFormatter>();

                    using (var globalVarsEditor = _project.GlobalData.CreateVariableEditor())
                    {
                        var existingVar = globalVarsEditor.FindVariableByName(variable.DisplayName);
                        if (existingVar != null)
                        {
                            // A same-named global entry is kept only when CompareVariables finds
                            // it equal. Otherwise it is deleted and recreated from the container
                            // variable at the variable's index within its group.
                            if (!CompareVariables(variable, existingVar, formatter))
                            {
                                globalVarsEditor.DeleteVariable(variable.DisplayName);
                                globalVarsEditor.CreateVariable(ToGlobalVariableInfo(variable, formatter), variable.IndexInGroup);
                            }
                        }
                        else
                        {
                            globalVarsEditor.CreateVariable(ToGlobalVariableInfo(variable, formatter), variable.IndexInGroup);
                        }
                    }
                }
            }
            finally
            {
                _variableBindingHandlerLock = false;
            }
        }

        /// <summary>
        /// Pushes every global variable into the container as a Modified change, one name at a
        /// time. The names are copied into a list before the updates run.
        /// </summary>
        void RefreshVariables(IECContainer container, IECDataFormatter formatter)
        {
            _project.GlobalData.Variables.Select(item => item.Name).ToList().ForEach(item => UpdateIECGlobalVariables(container, _project.GlobalData, GlobalDataManager.ModificationType.Modified, item, string.Empty, formatter));
        }

        /// <summary>
        /// Check version consistency for global variables
        /// </summary>
        /// <param name="project">Project</param>
        /// <returns>List of issues</returns>
        public IEnumerable<CompatibilityIssue> CheckGlobalVariables(IECContainer project)
        {
            // Build decides whether the container and the global variables can be compared. An
            // issue is reported only when at least one checked item needs an action other than
            // Ignore.
            ProjectCheckGlobalVariables projectCheck = new ProjectCheckGlobalVariables();
            var buildResult = projectCheck.Build(project);

            if (buildResult &&
                projectCheck.Items.Any(pci => pci.Action != ProjectCheck.Action.Ignore))
            {
                return new CompatibilityIssue[] { new CI_GlobalVariablesDifference(project, projectCheck) };
            }
            else
            {
                // Null, not an empty sequence, stands for no issue, so callers must test for null
                // before they enumerate the result.
                return null;
            }
        }

        /// <summary>
        /// Merges the given container with the project global variables
        /// </summary>
        /// <param name="project">Target container</param>
        public void AddGlobalVariables(IECContainer project)
        {
            // Encrypted containers are left untouched.
            if (project.IsItemEncrypted)
                return;

            var formatter = ServiceManager.GetService<IECDataFormatter>();
            // Only variables are merged here; MergeGlobals also merges data types.
            MergeVariables(project, _project.GlobalData, formatter);
        }

        /// <summary>
        /// Removes variable with the given name
        /// </summary>
        /// <param name="displayName">Variable name</param>
        public void DeleteGlobalVariable(string displayName)
        {
            // No container is locked here. Any GlobalDataChanged raised by this deletion therefore
            // reaches each loaded, editable container, and each of them removes its own copy
            // through the Deleted branch of UpdateIECGlobalVariables.
            using (var globalVarsEditor = _project.GlobalData.CreateVariableEditor())
            {
                globalVarsEditor.DeleteVariable(displayName);
            }
        }

        /// <summary>
        /// Returns a handle that keeps the container in the lock list until the handle is disposed;
        /// callers wrap it in using, so the lock ends even on exceptions. While the container is
        /// locked, the OnVariable* handlers ignore its events, and OnGlobalDataChanged and
        /// ResetGlobalData skip it.
        /// </summary>
        public IDisposable DisableEventsFrom(IECContainer source)
        {
            return new GlobalLock(_lockChain, source);
        }

        /// <summary>
        /// Checks if any container of the project hold system symbol as SFC action, step or transition
        /// </summary>
        /// <param name="name">System symbol name</param>
        /// <param name="exceptFilter">Predicate filter to get filtered out exceptions</param>
        /// <returns></returns>
        public bool IsGlobalProjectSymbol(string name, Func<IECObject, bool> exceptFilter)
        {
            // The name counts as global only when no container reports it as a project symbol,
            // with exceptFilter passed through. With no IEC containers the result is true.
            foreach (var container in _project.Items.OfType<IECContainer>())
            {
                if (container.IsProjectSymbol(name, true, exceptFilter))
                {
                    return false; // is not a global project symbol.
                }
            }

            return true; // all project containers accept it
        }

        /// <summary>
        /// Gets a value indicating if the project contains any global variables
        /// </summary>
        public bool HasGlobalVariables
        {
            get { return _project.GlobalData.Variables.Any(); }
        }

        private void OnGlobalDataReset(object sender, EventArgs args)
        {
            // A reset rebuilds the global data in every container instead of replaying a single
            // change.
            ResetGlobalData();
        }

        private void OnGlobalDataChanged(object sender, GlobalDataManager.DataSavedEventArgs args)
        {
            var globalDataManager = _project.GlobalData;

            // Notification suppressors are collected across all containers and released together
            // after the loop. Suppression therefore ends only once every container has been
            // updated, and the finally block ends it even when an update throws.
            List<IDisposable> disabledChanges = new List<IDisposable>();
            try
            {
                foreach (var item in _project.Items)
                {
                    var container = item as IECContainer;
                    if (container == null)
                    {
                        continue; // Only IECContainers remains possible...
                    }

                    if (IsLockedBy(container))
                    {
                        continue; // Self feed lock
                    }

                    // Read-only containers and containers whose content is not loaded are skipped,
                    // and their notifications are not suppressed either.
                    if (!container.IsEditable || !container.IsContentLoaded)
                    {
                        continue;
                    }

                    disabledChanges.Add(container.DisableNotifications(true));

                    // Locking the container makes the OnVariable* handlers ignore the variable
                    // events this update raises in it, so the change is not written back to the
                    // global data.
                    using (DisableEventsFrom(container))
                    {
                        var formatter = ServiceManager.GetService<IECDataFormatter>();

                        // Only DataType and Variable changes are replayed; any other changed-item
                        // kind leaves the containers unchanged.
                        if (args.ChangedType == GlobalDataManager.ChangedItemType.DataType)
                        {
                            UpdateDataTypeInContainer(container, globalDataManager, args.ModificationType, args.ItemName, args.OldItemName, formatter);
                        }
                        else if (args.ChangedType == GlobalDataManager.ChangedItemType.Variable)
                        {
                            UpdateIECGlobalVariables(container, globalDataManager, args.ModificationType, args.ItemName, args.OldItemName, formatter);
                        }
                    }
                }
            }
            finally
            {
                foreach (var item in disabledChanges)
                {
                    item.Dispose();
                }

                disabledChanges.Clear();
            }
        }

        private void ResetGlobalData()
        {
            var globalDataManager = _project.GlobalData;
            var formatter = ServiceManager.GetService<IECDataFormatter>();

            // SortContainers puts ContainerLibrary instances first. List.Sort is not stable, so
            // the relative order among the remaining containers is not kept.
            List<IECContainer> containers = _project.Items.OfType<IECContainer>().ToList();
            containers.Sort(SortContainers);
            List<IDisposable> disabledChanges = new List<IDisposable>();
            try
            {
                foreach (var container in containers)
                {
                    // Unlike OnGlobalDataChanged, notifications are suppressed, with false, for
                    // every container before the skip checks, including locked, read-only and
                    // unloaded ones.
                    disabledChanges.Add(container.DisableNotifications(false));

                    if (IsLockedBy(container))
                    {
                        continue; // Self feed lock
                    }

                    if (!container.IsEditable || !container.IsContentLoaded)
                    {
                        continue;
                    }

                    // Both the lock and DisableOnlineChange stay in force while the container's
                    // global variables and types are removed and rebuilt.
                    using (this.DisableEventsFrom(container))
                    using (new DisableOnlineChange(container))
                    {
                        var globals = container.GlobalBindings; //Make sure the global bindings are reset pointers

                        // Passing true rebuilds the data types as well as the variables.
                        ResetGlobalDataInContainer(container, formatter, true);
                    }
                }

                // A second pass runs only after all containers are rebuilt. It calls
                // ClearLibraryDependencies(null) and UpdateLibraries(true) on each editable,
                // loaded ContainerTask.
                foreach (var container in containers)
                {
                    var libraryContainer = container as ContainerTask;
                    if (libraryContainer != null && container.IsEditable && container.IsContentLoaded)
                    {
                        libraryContainer.ClearLibraryDependencies(null);
                        libraryContainer.UpdateLibraries(true);
                    }
                }
            }
            finally
            {
                // Suppressors are disposed even when a rebuild or a library update throws.
                foreach (var item in disabledChanges)
                {
                    item.Dispose();
                }
                disabledChanges.Clear();
            }
        }

        /// <summary>
        /// Comparison for List.Sort. A ContainerLibrary sorts before any other container, while two
        /// libraries, or two non-libraries, compare as equal. Example: [task, library] sorts to
        /// [library, task].
        /// </summary>
        private static int SortContainers(IECContainer a, IECContainer b)
        {
            if (a is ContainerLibrary)
            {
                return (b is ContainerLibrary) ? 0 : -1;
            }
            else
            {
                return (b is ContainerLibrary) ? 1 : 0;
            }
        }

        /// <summary>
        /// Full rebuild: everything is removed first and then recreated from the project's global
        /// data. checkExisting is false because the container has just been emptied of global
        /// variables.
        /// </summary>
        private static void ResetGlobalDataInContainer(IECContainer container, IECDataFormatter formatter, bool updateTypes)
        {
            RemoveGlobalData(container, updateTypes);
            AddGlobalData(container, container.Project.GlobalData, updateTypes, formatter, false);
        }

        private static void RemoveGlobalData(IECContainer container, bool updateTypes)
        {
            // A container without a global variable group, or whose group has no variable list,
            // has nothing to remove. The variables are copied to a list before removal, so the
            // loop does not walk the live collection.
            var globalVars = container.GlobalVariables?.Variables?.ToList();
            if (globalVars != null)
            {
                foreach (var item in globalVars)
                {
                    item.RemoveFromProject();
                    item.Dispose();
                }
            }

            if (updateTypes)
            {
                // Every user type of the container is removed. Failures are logged per type by
                // RemoveIECTypeAndDependencies and do not stop the loop.
                var allTypes = container.Types.ToList();
                foreach (var item in allTypes)
                {
                    RemoveIECTypeAndDependencies(item);
                }
            }
        }

        private static void AddGlobalData(IECContainer container, GlobalDataManager globalDataManager, bool updateTypes, IECDataFormatter formatter, bool checkExisting)
        {
            if (updateTypes)
            {
                // Types are added in the order SortDataTypesByReferences returns, and all of them
                // before any variable, so the types a variable may name exist when the variable is
                // created.
                var sortedTypes = globalDataManager.SortDataTypesByReferences();
                foreach (var type in sortedTypes)
                {
                    AddDataTypeToIECContainer(container, type, formatter);
                }
            }

            // Variables are added only when the container has a global variable group.
            // checkExisting decides whether a same-named variable is replaced first.
            if (container.GlobalVariables != null)
            {
                foreach (var variable in globalDataManager.Variables)
                {
                    AddIECVaraible(container, variable, globalDataManager, checkExisting, formatter);
                }
            }
            // InvalidateSubElements is called for every variable in every group of the container,
            // not only for the global group.
            foreach (var item in container.Groups)
            {
                foreach (var variable in item.Variables)
                {
                    variable.InvalidateSubElements();
                }
            }
        }

        /// <summary>
        /// Reconciles a container with the project global data. Without force, types are merged
        /// first and then variables. A merge that throws is not reported; it marks its part as
        /// changed and leads to a rebuild, and the rebuild includes types only when forced or when
        /// type merging failed. With force, no merge is attempted and both types and variables are
        /// rebuilt.
        /// </summary>
        public void MergeGlobals(IECContainer container, bool force = false)
        {
            try
            {
                if (container.IsItemEncrypted)
                    return;

                var globalDataManager = container.Project.GlobalData;

                // The lock is taken on the manager of the container's own project, whose handlers
                // would otherwise see the changes made here.
                using (ManagerForProject(container.Project).DisableEventsFrom(container))
                using (new DisableOnlineChange(container))
                {
                    var formatter = ServiceManager.GetService<IECDataFormatter>();

                    bool typesChanged = false;
                    bool variablesChanged = false;

                    if (!force)
                    {
                        try
                        {
                            MergeTypes(container, globalDataManager, formatter);
                        }
                        catch
                        {
                            typesChanged = true;
                        }

                        try
                        {
                            MergeVariables(container, globalDataManager, formatter);
                        }
                        catch
                        {
                            variablesChanged = true;
                        }
                    }

                    // Example: force is false, MergeTypes succeeds and MergeVariables throws. Then
                    // typesChanged is false and variablesChanged is true, so
                    // ResetGlobalDataInContainer runs with updateTypes false and only the
                    // variables are rebuilt.
                    if (force || typesChanged || variablesChanged)
                    {
                        ResetGlobalDataInContainer(container, formatter, force || typesChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                // A forced merge rethrows the failure to the caller through PreserveStack. An
                // unforced one only logs it as critical, so the call returns normally.
                if (force)
                {
                    throw ex.PreserveStack();
                }
                else
                {
                    Logger.LogMessage(LogMessageType.Critical, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }
        }

        /// <summary>
        /// Asks the formatter whether value is a valid expression of type, passing isArray through
        /// unchanged.
        /// </summary>
        private static bool IsValidValue(string value, string type, bool isArray, IECDataFormatter formatter)
        {
            return formatter.IsExpressionValid(type, value, isArray);
        }

        /// <summary>
        /// Copies the initial value when the member's type definition is known to be non-simple,
        /// when the target is an enum, or when the formatter accepts the value for the target's
        /// format type; otherwise the target keeps its current value. A null TypeDefinition makes
        /// the first test false, so the value must then pass one of the other two checks.
        /// </summary>
        private static void TransferInitialValueToIEC(DataTypeStructureMember source, IECObjectVariable target, IECDataFormatter formatter)
        {
            if (source.TypeDefinition?.IsSimpleType == false || target.IsEnum || IsValidValue(source.InitialValue, GetFormatType(target), target.IsArray, formatter))
            {
                target.InitialValue = source.InitialValue;
            }
        }

        /// <summary>
        /// Same rule for a global variable, except that the complex-type test is taken from the
        /// target IEC variable.
        /// </summary>
        private static void TransferInitialValueToIEC(SharedLibrary.Global.Variable source, IECObjectVariable target, IECDataFormatter formatter)
        {
            if (target.IsComplexType || target.IsEnum || IsValidValue(source.InitialValue, GetFormatType(target), target.IsArray, formatter))
            {
                target.InitialValue = source.InitialValue;
            }
        }

        /// <summary>
        /// Reverse direction: the source IEC variable decides the complex, enum and validity tests,
        /// and the value is validated against the source's format type.
        /// </summary>
        private static void TransferInitialValueToGlobal(IECObjectVariable source, DataTypeStructureMember target, IECDataFormatter formatter)
        {
            if (source.IsComplexType || source.IsEnum || IsValidValue(source.InitialValue, GetFormatType(source), source.IsArray, formatter))
            {
                target.InitialValue = source.InitialValue;
            }
        }

        private static void TransferInitialValueToGlobal(IECObjectVariable source, SharedLibrary.Global.Variable target, IECDataFormatter formatter)
        {
            if (source.IsComplexType || source.IsEnum || IsValidValue(source.InitialValue, GetFormatType(source), source.IsArray, formatter))
            {
                target.InitialValue = source.InitialValue;
            }
        }

        /// <summary>
        /// Makes the container's global variables match the global data exactly. A same-named
        /// variable that differs is replaced, a missing one is created at its global position, and
        /// each container variable without a global counterpart is removed. Matched variables are
        /// taken out of the working list, so only unmatched ones remain for the last loop. Names
        /// are compared with ==, which is case-sensitive.
        /// </summary>
        private static void UpdateVariables(IECContainer container, GlobalDataManager globalDataManager, IECDataFormatter formmatter)
        {
            var globalVars = globalDataManager.Variables.ToArray();
            var localVars = container.GlobalVariables.Variables.ToList();

            foreach (var globalVariable in globalVars)
            {
                var iecVariable = localVars.Find(item => item.DisplayName == globalVariable.Name);
                if (iecVariable != null)
                {
                    if (!CompareVariables(iecVariable, globalVariable, formmatter))
                    {
                        iecVariable.RemoveFromProject();
                        iecVariable.Dispose();
                        AddIECVaraible(container, globalVariable, globalDataManager, false, formmatter);
                    }
                    localVars.Remove(iecVariable);
                }
                else
                {
                    // A global variable with no container counterpart is inserted at its position
                    // in the global list.
                    AddAsIECVaraible(container, globalVariable, globalDataManager.GetVariablePosition(globalVariable), formmatter);
                }
            }

            foreach (var item in localVars)
            {
                item.RemoveFromProject();
                item.Dispose();
            }
        }

        /// <summary>
        /// Update IEC global variable according to input parameters
        /// </summary>
        /// <param name="container">IEC container</param>
        /// <param name="globalDataManager">Global data manager</param>
        /// <param name="modificationType">Modification variables type</param>
        /// <param name="itemName">Name of the local variable</param>
        /// <param name="oldItemName">Name of the previous variable name if exists</param>
        /// <param name="formatter">Formatter object</param>
        private static void UpdateIECGlobalVariables(IECContainer container, GlobalDataManager globalDataManager,
            GlobalDataManager.ModificationType modificationType, string itemName, string oldItemName, IECDataFormatter formatter)
        {
            // Added passes checkExisting as true, so a same-named variable already in the
            // container is replaced instead of duplicated.
            if (modificationType == GlobalDataManager.ModificationType.Added)
            {
                var globalVariable = globalDataManager.Variables.FirstOrDefault(item => item.Name == itemName);
                if (globalVariable != null)
                {
                    AddIECVaraible(container, globalVariable, globalDataManager, true, formatter);
                }
            }
            else if (modificationType == GlobalDataManager.ModificationType.Modified)
            {
                UpdateIECVariable(container, globalDataManager, itemName, oldItemName, formatter);
            }
            else if (modificationType == GlobalDataManager.ModificationType.Deleted)
            {
                // Deleted removes the variable found under the item name; if the container has no
                // such variable, nothing happens.
                var variable = container.GlobalVariables.FindVariable(itemName);
                if (variable != null)
                {
                    variable.RemoveFromProject();
                    variable.Dispose();
                }
            }
            else
            {
                // Any other modification type is handled as a rename. The variable under the old
                // name is removed and the variable under the new name is added, so the container
                // variable is recreated, not edited in place.
                var variable = container.GlobalVariables.FindVariable(oldItemName);
                if (variable != null)
                {
                    variable.RemoveFromProject();
                    variable.Dispose();
                }

                var newVariable = globalDataManager.Variables.FirstOrDefault(item => item.Name == itemName);
                if (newVariable != null)
                {
                    AddIECVaraible(container, newVariable, globalDataManager, true, formatter);
                }
            }
        }

        /// <summary>
        /// Renames go through oldVariableName: the container variable is found by the old name when
        /// one is given, and by the new name when it is blank. Nothing changes if either the global
        /// variable or the container variable is missing.
        /// </summary>
        private static void UpdateIECVariable(IECContainer container, GlobalDataManager dataManager,
            string variableName, string oldVariableName, IECDataFormatter formatter)
        {
            var globalVar = dataManager.Variables.FirstOrDefault(item => item.Name == variableName);
            if (globalVar != null)
            {
                var variableNameToUpdate = string.IsNullOrWhiteSpace(oldVariableName) ? variableName : oldVariableName;
                var iecVariable = container.GlobalVariables.FindVariable(variableNameToUpdate);
                if (iecVariable != null)
                {
                    UpdateIECVariable(iecVariable, globalVar, formatter);
                }
            }
        }

        /// <summary>
        /// Copies the global variable's fields onto the existing container variable in place, so
        /// the object is kept and not recreated.
        /// </summary>
        private static void UpdateIECVariable(IECObjectVariable iecVariable, SharedLibrary.Global.Variable globalVar, IECDataFormatter formatter)
        {
            iecVariable.DisplayName = globalVar.Name;
            iecVariable.VariableType = globalVar.Type;

            // Update Local Variable Size
            if (int.TryParse(globalVar.StringLength, out int size))
            {
                // The length is parsed for every type, not only for STRING. For example, "80"
                // gives 80, and a null or non-numeric value takes the else branch and sets 0.
                iecVariable.StringLength = size;
            }
            else
            {
                iecVariable.StringLength = 0;
            }

            iecVariable.ArrayMultyDimension = globalVar.Dimensions;
            iecVariable.Comment = globalVar.Comment ?? string.Empty;

            // Update Local Variable IO mapping
            if (globalVar.Binding == null || globalVar.Binding.VariableBindingType == BindingType.Normal)
            {
                // For a Normal binding, or none, only the index is synchronised, and only when it
                // differs. Offset is divided by 8 with integer truncation, so 24 gives 3 and 27
                // also gives 3. ApplyTo is called only after such a change.
                if (iecVariable.Binding.Index != globalVar.Offset / 8)
                {
                    iecVariable.Binding.Index = globalVar.Offset / 8;
                    iecVariable.Binding.ApplyTo(iecVariable);
                }
            }
            else
            {
                // Reached for non-Normal bindings; a new binding is built and applied.
                var factory = VariableBindingFactory.GetFactoryFor(globalVar.Binding.VariableBindingType, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(iecVariable.Container.Controller, iecVariable));

                // The factory is chosen from the global binding type and from what the container's
                // controller supports for this variable. The new binding gets the global index,
                // plus the bit index for table-bit and VR-bit bindings, before ApplyTo is called.
                var newBindingIEC = factory.CreateBinding(factory.ProfileName, iecVariable.Manager);
                newBindingIEC.Index = globalVar.Binding.Index;

                if (newBindingIEC is VariableBindingTableBit tableBit && globalVar.Binding is VariableBindingTableBit tableBitGlobal)
                {
                    tableBit.BitIndex = tableBitGlobal.BitIndex;
                }

                if (newBindingIEC is VariableBindingVRBit vrBit && globalVar.Binding is VariableBindingVRBit vrBitGlobal)
                {
                    vrBit.BitIndex = vrBitGlobal.BitIndex;
                }

                newBindingIEC.ApplyTo(iecVariable);
            }

            // Update Local Variable Init Value
            TransferInitialValueToIEC(globalVar, iecVariable, formatter);

            var readOnly = globalVar.IsReadOnly;

            iecVariable.IsReadOnly = readOnly;
            iecVariable.APIAccess = globalVar.APIAccess;
            iecVariable.IsRetain = globalVar.IsRetain;
        }

        /// <summary>
        /// Two-way merge of one container's global variables with the project globals. A container
        /// variable with a global namesake is a conflict only when the type or the STRING length
        /// differs; otherwise it is left as it is, even if its comment or initial value differs.
        /// Container-only variables are added to the globals, global-only ones are added to the
        /// container, and conflicts are settled last by MergeVariable. Both editors are disposed in
        /// finally.
        /// </summary>
        private void MergeVariables(IECContainer container, GlobalDataManager globalDataManager, IECDataFormatter formatter)
        {
            var localVars = container.GlobalVariables.Variables.ToArray();
            var globalVars = globalDataManager.Variables.ToList();
            if ((localVars.Length == 0) && (globalVars.Count == 0))
            {
                return; //Nothing to do, nwe skip all setup from overhead.
            }
            IVariableEditor varEditor = null;
            IDataTypeEditor typeEditor = null;


            Dictionary<IECObjectVariable, SharedLibrary.Global.Variable> conflicts = new Dictionary<IECObjectVariable, SharedLibrary.Global.Variable>();
            try
            {
                using (DisableEventsFrom(container))
                {
                    // Local functions create the editors lazily, so a merge that needs no global
                    // edit never opens one.
                    IVariableEditor GetVariableEditor()
                    {
                        varEditor = varEditor ?? globalDataManager.CreateVariableEditor();
                        return varEditor;
                    }
                    IDataTypeEditor GetDataTypeEditor()
                    {
                        typeEditor = typeEditor ?? globalDataManager.CreateDataTypeEditor();
                        return typeEditor;
                    }

                    for (int i = 0; i != localVars.Length; i++)
                    {
                        var iecVariable = localVars[i];
                        var varName = iecVariable.DisplayName;
                        // Names are compared with ==, which is case-sensitive, so Speed and SPEED
                        // do not match here.
                        var globalVariable = globalVars.FirstOrDefault(item => item.Name == varName);
                        if (globalVariable != null)
                        {
                            if (globalVariable.Type != iecVariable.VariableType ||
                                !CompareStringLengths(globalVariable.Type, globalVariable.StringLength, iecVariable.StringLength))
                            {
                                // Conflict has been detected
                                conflicts.Add(iecVariable, globalVariable);
                            }

                            // Removing the matched global leaves only globals without a container
                            // namesake for the loop below.
                            globalVars.Remove(globalVariable);
                        }
                        else
                        {
                            UpdateIECVariableTypes(iecVariable, GetDataTypeEditor());

                            // A container-only variable is published at position -1, the same
                            // position the Close action in MergeVariable uses.
                            GetVariableEditor().CreateVariable(ToGlobalVariableInfo(iecVariable, formatter), -1);
                        }
                    }

                    // Handle non-conflicted variables
                    foreach (var item in globalVars)
                    {
                        // These names had no container namesake in the snapshot taken above, so
                        // the existing-variable check inside AddIECVaraible normally finds nothing
                        // to replace.
                        AddIECVaraible(container, item, globalDataManager, true, formatter);
                    }

                    // Handle conflicted variables
                    foreach (var conflict in conflicts)
                    {
                        // Conflicts are resolved after all additions; each one may open the
                        // editors and show a dialog.
                        MergeVariable(conflict.Key, conflict.Value, GetVariableEditor(), GetDataTypeEditor(), formatter);
                    }
                }
            }
            finally
            {
                varEditor?.Dispose();
                typeEditor?.Dispose();
            }
        }

        private static void UpdateGlobalVariable(SharedLibrary.Global.Variable globalVar, IECObjectVariable iecVariable, IECDataFormatter formatter)
        {
            globalVar.Name = iecVariable.DisplayName;
            globalVar.Type = iecVariable.VariableType;
            globalVar.Comment = iecVariable.Comment;
            globalVar.Dimensions = iecVariable.StringLength.ToString();
            globalVar.IsRetain = iecVariable.IsRetain;
            globalVar.IsReadOnly = iecVariable.IsReadOnly;

            TransferInitialValueToGlobal(iecVariable, globalVar, formatter);
        }

        /// <summary>
        /// Decides whether two same-named variables count as equal. Name, type and comment (blank
        /// values count as equal) are checked first. For STRING the length is then compared as
        /// text, so global "80" matches local 80 but "080" does not. After that come the initial
        /// value through CompareInitialValue, then retain and read-only. Bindings, dimensions and
        /// API access take no part in the comparison.
        /// </summary>
        private static bool CompareVariables(IECObjectVariable iecVariable, SharedLibrary.Global.Variable globalVar, IECDataFormatter formatter)
        {
            if ((globalVar.Name == iecVariable.DisplayName)
                && (globalVar.Type == iecVariable.VariableType)
                && StringCompareNullEmptyEqual(globalVar.Comment, iecVariable.Comment))
            {
                // For string variable compare also dimension
                if ((globalVar.Type == VT_STRING)
                        &&
                        globalVar.StringLength != iecVariable.StringLength.ToString())
                {
                    return false;
                }

                if (CompareInitialValue(globalVar.InitialValue, iecVariable.InitialValue, GetFormatType(iecVariable), iecVariable.IsArray, formatter))
                {
                    if (globalVar.IsRetain != iecVariable.IsRetain)
                    {
                        return false;
                    }

                    if (globalVar.IsReadOnly != iecVariable.IsReadOnly)
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        private static void AddIECVaraible(IECContainer container, SharedLibrary.Global.Variable variable,
                                            GlobalDataManager globalDataManager, bool checkExisting, IECDataFormatter formatter)
        {
            // If the variable already exist and comparison states that they are not equal
            // then delete the old variable and create the new one
            if (checkExisting)
            {
                var variableToRemove = container.GlobalVariables.FindVariable(variable.Name);
                if (variableToRemove != null)
                {
                    variableToRemove.RemoveFromProject();
                    variableToRemove.Dispose();
                }
            }

            // The position comes from the global data, so the container follows the global
            // ordering.
            AddAsIECVaraible(container, variable, globalDataManager.GetVariablePosition(variable), formatter);
        }

        /// <summary>
        /// Creates the container copy of a global variable. Only STRING takes a length parsed from
        /// text; a non-STRING type or an unparsable length gives 0. The binding is rebuilt from the
        /// global binding's type and index, so variable.Binding must be set. Dimensions, comment,
        /// read-only and initial value are applied only when ForceCreateVariable returns a
        /// variable.
        /// </summary>
        private static void AddAsIECVaraible(IECContainer container, SharedLibrary.Global.Variable variable, int varPos, IECDataFormatter formatter)
        {
            var stringSize = 0;
            if (variable.Type == VT_STRING && int.TryParse(variable.StringLength, out var len))
            {
                stringSize = len;
            }

            var bindingFactory = VariableBindingFactory.GetFactoryFor(variable.Binding.VariableBindingType,
                IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(container.Controller, variable));
            var globalBinding = bindingFactory.CreateBinding(string.Empty, container.Project.GlobalData);
            globalBinding.Index = variable.Binding.Index;
            if (globalBinding is VariableBindingTableBit tableBit && variable.Binding is VariableBindingTableBit tableBitGlobal)
            {
                tableBit.BitIndex = tableBitGlobal.BitIndex;
            }
            if (globalBinding is VariableBindingVRBit vrBit && variable.Binding is VariableBindingVRBit vrBitGlobal)
            {
                vrBit.BitIndex = vrBitGlobal.BitIndex;
            }
            var type = variable.Type;
            IECObjectVariable result = container.GlobalVariables.ForceCreateVariable(type,
                                                    stringSize, false,
                                                    false, variable.Name,
                                                    varPos, globalBinding, true, variable.APIAccess, variable.IsRetain);
            if (result != null)
            {
                result.ArrayMultyDimension = variable.Dimensions;
                result.Comment = variable.Comment ?? string.Empty;
                result.IsReadOnly = variable.IsReadOnly;
                TransferInitialValueToIEC(variable, result, formatter);
            }
        }

        /// <summary>
        /// Settles one name clash between a container variable and a global variable, repeating
        /// until an action completes. When the configured default is AskUser, the action comes from
        /// a dialog; otherwise the setting is cast to the action directly. canRename starts with
        /// every rename option, and an option is removed after three failed rename attempts on that
        /// side, so the next dialog no longer offers it.
        /// </summary>
        private static void MergeVariable(IECObjectVariable iecVariable, SharedLibrary.Global.Variable variable, IVariableEditor variableEditor, IDataTypeEditor dataTypeEditor, IECDataFormatter formatter)
        {
            bool done = false;
            GlobalItemExistsAction.CanRename canRename = GlobalItemExistsAction.CanRename.All;

            do
            {
                GlobalItemExistsAction.Action action;
                if (Settings.Default.GlobalDataDefaultMergeAction == (int)GlobalItemExistsAction.DefaltMergeAction.AskUser)
                {
                    action = GlobalItemExistsAction.ShowDialog(iecVariable.Container.DisplayName, iecVariable.DisplayName, GlobalItemExistsAction.DialogMode.Variable, canRename );
                }
                else
                {
                    action = (GlobalItemExistsAction.Action)Settings.Default.GlobalDataDefaultMergeAction;
                }

                switch (action)
                {
                    // UseGlobal replaces the container variable with a copy of the global one at
                    // the same index in its group. Container and index are read before the
                    // variable is disposed, because they are needed afterwards.
                    case GlobalItemExistsAction.Action.UseGlobal:
                        {
                            var container = iecVariable.Container;
                            var indexInGroup = iecVariable.IndexInGroup;

                            iecVariable.RemoveFromProject();
                            iecVariable.Dispose();
                            AddAsIECVaraible(container, variable, indexInGroup, formatter);

                            done = true;
                        }
                        break;
                    // UseTaskGlobal replaces the global entry with the container's version at the
                    // global entry's current position.
                    case GlobalItemExistsAction.Action.UseTaskGlobal:
                        {
                            UpdateIECVariableTypes(iecVariable, dataTypeEditor);

                            var varIndex = variableEditor.GetVariablePosition(variable);
                            variableEditor.DeleteVariable(variable.Name);
                            variableEditor.CreateVariable(ToGlobalVariableInfo(iecVariable, formatter), varIndex);

                            done = true;
                        }
                        break;
                    // RenameGlobal asks the editor up to three times to rename the global entry.
                    // Once the entry's name differs from the original, the container variable is
                    // added as a new global under its own name. Example: fail, fail, succeed gives
                    // retryCount 2, then 1, then 0 with done true. If the third attempt also
                    // fails, done stays false and the dialog is shown again without this option.
                    case GlobalItemExistsAction.Action.RenameGlobal:
                        {
                            int retryCount = 3;
                            var varName = variable.Name;

                            do
                            {
                                if (variableEditor.RenameVariable(variable, variable.Name, null))
                                {
                                    retryCount = 0;
                                }
                                else if (--retryCount == 0)
                                {
                                    // The user may keep entering the conflicting name, so the global item can no longer be renamed
                                    canRename = GlobalItemExistsAction.ClearCanRename(canRename, GlobalItemExistsAction.CanRename.GlobalItem);
                                }

                                if (varName != variable.Name)
                                {
                                    UpdateIECVariableTypes(iecVariable, dataTypeEditor);

                                    variableEditor.CreateVariable(ToGlobalVariableInfo(iecVariable, formatter), iecVariable.IndexInGroup);

                                    done = true;
                                }
                            } while (retryCount > 0);
                        }
                        break;

                    // RenameTaskGlobal renames the container variable through its own dialog,
                    // owned by the main window, up to three times until the name changes, and then
                    // adds the renamed variable to the globals. If the name never changes, done
                    // stays false and the outer loop asks again with this option removed.
                    case GlobalItemExistsAction.Action.RenameTaskGlobal:
                        {
                            int retryCount = 3; // By default give three retries
                            string varName = iecVariable.DisplayName;

                            do
                            {
                                iecVariable.Rename(MPSingletons.MainWindow as System.Windows.FrameworkElement);

                                if (varName != iecVariable.DisplayName)
                                {
                                    retryCount = 0;
                                }
                                else if (--retryCount == 0)
                                {
                                    // The user may keep entering the conflicting name, so the IEC item can no longer be renamed
                                    canRename = GlobalItemExistsAction.ClearCanRename(canRename, GlobalItemExistsAction.CanRename.IECItem);
                                }
                            } while (retryCount > 0);

                            if (varName != iecVariable.DisplayName)
                            {
                                UpdateIECVariableTypes(iecVariable, dataTypeEditor);

                                variableEditor.CreateVariable(ToGlobalVariableInfo(iecVariable, formatter), iecVariable.IndexInGroup);

                                done = true;
                            }
                        }
                        break;

                    case GlobalItemExistsAction.Action.Close:
                        {
                            // Keep the global variable and add the local variable under a new unique name
                            var name = iecVariable.DisplayName;
                            // Suffixes are tried from 1 upward until the editor has no variable
                            // with that name. Example: for Speed, with Speed_V1 already global,
                            // Speed_V1 is skipped and Speed_V2 is used.
                            var nameSuffix = 1;
                            var newName = string.Empty;

                            do
                            {
                                newName = name + "_V" + nameSuffix.ToString();
                                nameSuffix++;
                            } while (variableEditor.FindVariableByName(newName) != null);

                            // The container variable itself is renamed before it is copied into
                            // the globals, so both sides end up holding it under the new name.
                            iecVariable.DisplayName = newName;
                            UpdateIECVariableTypes(iecVariable, dataTypeEditor);

                            variableEditor.CreateVariable(ToGlobalVariableInfo(iecVariable, formatter), -1);

                            done = true;
                        }
                        break;

                    // An unrecognised action completes nothing, so the loop repeats; with AskUser
                    // the dialog is shown again.
                    default:
                        break;
                }
            } while (!done);
        }

        /// <summary>
        /// Keeps the type name when it is a system type, a user type of the container (matched
        /// case-insensitively) or a type the container otherwise supports. Any other name falls
        /// back to the system Boolean type name.
        /// </summary>
        private static string GetAvailableType(IECContainer container, string type)
        {
            if (SystemDataTypes.GetTypeByName(type) != null ||
                container.Types.Any(item => string.Equals(type, item.DisplayName, StringComparison.OrdinalIgnoreCase)) ||
                container.IsSupportedType(type))
            {
                return type;
            }

            return SystemDataTypes.Boolean.Name;
        }

        /// <summary>
        /// Counterpart of UpdateVariables for data types. Differing types are updated in place,
        /// missing ones are added, and container types with no global counterpart are removed.
        /// Global types are taken in SortDataTypesByReferences order and container types in
        /// CompareLocalTypes order.
        /// </summary>
        private static void UpdateTypes(IECContainer container, GlobalDataManager globalDataManager, IECDataFormatter formatter)
        {
            var globalDataTypes = globalDataManager.SortDataTypesByReferences().ToArray();
            var localTypes = GetSortedTypes(container);

            foreach (var globalType in globalDataTypes)
            {
                var iecType = localTypes.Find(item => DataType.CompareDataTypeName(item.DisplayName, globalType.Name));
                if (iecType != null)
                {
                    if (!CompareTypes(iecType, globalType, formatter))
                    {
                        UpdateIECDataType(globalType, iecType, formatter);
                    }
                    localTypes.Remove(iecType);
                }
                else
                {
                    AddDataTypeToIECContainer(container, globalType, formatter);
                }
            }

            foreach (var item in localTypes)
            {
                RemoveIECTypeAndDependencies(item);
            }
        }

        /// <summary>
        /// Removal failures are logged as critical and swallowed, so a type that cannot be removed
        /// does not stop the caller's loop.
        /// </summary>
        private static void RemoveIECTypeAndDependencies(IECObjectType objectType)
        {
            try
            {
                objectType.RemoveFromProject();
                objectType.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Critical, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        /// <summary>
        /// Replays one global data-type change into a container, choosing the branch by
        /// modification type.
        /// </summary>
        private static void UpdateDataTypeInContainer(IECContainer container, GlobalDataManager globalDataManager,
                                                    GlobalDataManager.ModificationType modificationType, string itemName, string oldItemName, IECDataFormatter formatter)
        {
            if (modificationType == ModificationType.Added)
            {
                var globalDataType = globalDataManager.Types.FirstOrDefault(item => DataType.CompareDataTypeName(item.Name, itemName));
                if (globalDataType != null)
                {
                    AddDataTypeToIECContainer(container, globalDataType, formatter);
                }
            }
            else if (modificationType == ModificationType.Modified)
            {
                var globalDataType = globalDataManager.Types.FirstOrDefault(item => DataType.CompareDataTypeName(item.Name, itemName));
                // After a rename the container still holds the old name, so the type is looked up
                // by oldItemName whenever one is given.
                string containerTypeName = string.IsNullOrWhiteSpace(oldItemName) ? itemName : oldItemName;
                var iecDataType = container.Types.FirstOrDefault(item => DataType.CompareDataTypeName(item.DisplayName, containerTypeName));
                if (globalDataType != null && iecDataType != null)
                {
                    UpdateIECDataType(globalDataType, iecDataType, formatter);
                }
            }
            else if (modificationType == ModificationType.Deleted)
            {
                // Removal goes through RemoveIECTypeAndDependencies, so a failure here is logged
                // rather than thrown.
                var iecDataType = container.Types.FirstOrDefault(item => item.DisplayName == itemName);
                if (iecDataType != null)
                {
                    RemoveIECTypeAndDependencies(iecDataType);
                }
            }
            else
            {
                // rename used
                var oldIECType = container.Types.FirstOrDefault(item => item.DisplayName == oldItemName);
                if (oldIECType != null)
                {
                    // The old type is removed directly, so a failure here propagates to
                    // OnGlobalDataChanged instead of being logged. The type is then recreated from
                    // the global definition under its new name.
                    oldIECType.RemoveFromProject();
                    oldIECType.Dispose();
                }

                var globalDataType = globalDataManager.Types.FirstOrDefault(item => DataType.CompareDataTypeName(item.Name, itemName));
                if (globalDataType != null)
                {
                    AddDataTypeToIECContainer(container, globalDataType, formatter);
                }
            }
        }

        /// <summary>
        /// Applies a global definition to a container type of the same kind. Each block tries one
        /// pairing of kinds and returns on a match. If the kinds differ, for example a container
        /// struct and a global union, nothing changes.
        /// </summary>
        private static void UpdateIECDataType(DataType sourceType, IECObjectType targetType, IECDataFormatter formatter)
        {
            {
                if (AreFromTypes<IECObjectStruct, DataTypeStructure>(targetType, sourceType, out var structType, out var globalStructType))
                {
                    UpdateIECType(globalStructType, structType, formatter);
                    return;
                }
            }
            {
                if (AreFromTypes<IECObjectUnion, DataTypeUnion>(targetType, sourceType, out var unionType, out var globalUnionType))
                {
                    UpdateIECType(globalUnionType, unionType, formatter);
                    return;
                }
            }
            {
                if (AreFromTypes<IECObjectEnum, DataTypeEnum>(targetType, sourceType, out var enumType, out var globalEnumType))
                {
                    UpdateIECType(globalEnumType, enumType);
                    return;
                }
            }
            {
                if (AreFromTypes<IECObjectBitField, DataTypeBitField>(targetType, sourceType, out var bitType, out var globalBitType))
                {
                    UpdateIECType(globalBitType, bitType);
                    return;
                }
            }
        }

        /// <summary>
        /// Name and comment are shared by all kinds; a null comment becomes an empty string.
        /// </summary>
        private static void UpdateIECTypeBase(DataType sourceType, IECObjectType targetType)
        {
            targetType.DisplayName = sourceType.Name;
            targetType.Comment = sourceType.Comment ?? string.Empty;
        }

        /// <summary>
        /// Rebuilds the member list of a struct or union in place from the global members. A
        /// same-named member of the same type is kept and gets its string length updated; otherwise
        /// a member is created at position i, replacing a same-named member of another type.
        /// Unmatched members are removed, and a second pass moves members to their global index.
        /// Example: container A, B, C and global C, A: B is removed, leaving A, C, and C moves to
        /// index 0, giving C, A.
        /// </summary>
        private static void UpdateIECType(DataTypeSequential sourceType, IECObjectComplexType targetType, IECDataFormatter formatter)
        {
            UpdateIECTypeBase(sourceType, targetType);

            var globalMembers = sourceType.Members.OfType<DataTypeStructureMember>().ToArray();
            var localMembers = targetType.Group.Variables.ToList();

            for (int i = 0; i < globalMembers.Length; i++)
            {
                var globalMember = globalMembers[i];
                var iecVariable = localMembers.FirstOrDefault(item => item.DisplayName == globalMember.Name);

                // The default is the byte size of the system STRING type, used whenever the
                // member's length does not parse. The value is applied to every member, not only
                // to strings.
                int size = SystemDataTypes.String.SizeInBits / 8;
                if (int.TryParse(globalMember.StringLength, out int memberSize))
                {
                    size = memberSize;
                }

                var type = globalMember.Type;
                if (iecVariable == null || 
                    !DataType.CompareDataTypeName(iecVariable.VariableType, type))
                {
                    if (iecVariable != null)
                    {
                        //Type changed
                        localMembers.Remove(iecVariable);
                        iecVariable.RemoveFromProject();
                        iecVariable.Dispose();
                    }
                    iecVariable = targetType.Group.ForceCreateVariable(type,
                                            /* string_length = */ size, false,
                                            false, globalMember.Name,
                                            i, null, false);
                }
                else
                {
                    iecVariable.StringLength = size;
                    localMembers.Remove(iecVariable);
                }

                iecVariable.Comment = globalMember.Comment ?? string.Empty;//Set comment, first,  because the suffix changes with size.
                iecVariable.ArrayMultyDimension = globalMember.Dimensions;

                TransferInitialValueToIEC(globalMember, iecVariable, formatter);
            }   
            foreach (var item in localMembers)
            {
                item.RemoveFromProject();
                item.Dispose();
            }

            // Positions are checked only after unmatched members are removed, so IndexInGroup is
            // read on the final member set.
            for (int i = 0; i < globalMembers.Length; i++)
            {
                var globalMember = globalMembers[i];
                var iecVariable = targetType.Group.FindVariable(globalMember.Name);
                if (iecVariable != null && iecVariable.IndexInGroup != i)
                {
                    targetType.Group.MoveVariable(iecVariable, i);
                }
            }

            // RaiseChanged is called once, after every member is in place.
            targetType.RaiseChanged();
        }

        /// <summary>
        /// Initial values of bit-field variables are validated and compared against the bit field's
        /// base type. Every other variable, and a bit field whose type is not found in the
        /// container, uses its own type name.
        /// </summary>
        private static string GetFormatType(IECObjectVariable variable)
        {
            if (variable.IsBitField)
            {
                var type = variable.VariableType;
                var targetType = variable.Container.Types.FirstOrDefault(t => t.DisplayName == type);
                if (targetType is IECObjectBitField bitField)
                {
                    return bitField.BaseType;
                }
            }

            return variable.VariableType;
        }

        /// <summary>
        /// The enum values are replaced as a whole by the global member names, in global order.
        /// </summary>
        private static void UpdateIECType(DataTypeEnum sourceType, IECObjectEnum targetType)
        {
            UpdateIECTypeBase(sourceType, targetType);
            targetType.EnumValues = sourceType.Members.OfType<DataTypeEnumMember>().Select(item => item.Name).ToList();
        }

        /// <summary>
        /// Bit names are applied by matching the bit index. Global members with no local bit of
        /// that index are ignored, and local bits missing from the global definition keep their
        /// names. ApplyBitNames runs once, after all names are set.
        /// </summary>
        private static void UpdateIECType(DataTypeBitField sourceType, IECObjectBitField targetType)
        {
            UpdateIECTypeBase(sourceType, targetType);
            targetType.BaseType = sourceType.Base;

            var bits = targetType.Bits.ToList();

            foreach (var memeber in sourceType.Members.OfType<DataTypeBitFieldMember>())
            {
                var bit = bits.Find(b => b.BitIndex == memeber.Bit);
                if (bit != null)
                {
                    bit.SetName(memeber.Name);
                }
            }

            targetType.ApplyBitNames();
        }

        /// <summary>
        /// Dispatches on the kind of the global type; a DataType of any other kind is ignored.
        /// </summary>
        private static void AddDataTypeToIECContainer(IECContainer container, DataType dataType, IECDataFormatter formatter)
        {
            if (dataType is DataTypeEnum typeEnum)
            {
                AddEnumDataTypeToIECContainer(container, typeEnum);
            }
            else if (dataType is DataTypeBitField bitField)
            {
                AddBitFieldDataTypeToIECContainer(container, bitField);
            }
            else if (dataType is DataTypeStructure structure)
            {
                AddComplexDataTypeToIECContainer(container, structure, formatter, true);
            }
            else if (dataType is DataTypeUnion union)
            {
                AddComplexDataTypeToIECContainer(container, union, formatter, false);
            }
        }

        /// <summary>
        /// Sort order for container types: enums and bit fields come first, and a type that depends
        /// on another is placed after it. Types with no dependency in either direction compare as
        /// equal, and List.Sort does not keep their original order.
        /// </summary>
        private static int CompareLocalTypes(IECObjectType a, IECObjectType b)
        {
            if (a is IECObjectEnum || a is IECObjectBitField) // PUT THEM ALWAYS FIRST
            {
                return (b is IECObjectEnum || b is IECObjectBitField) ? 0 : -1; 
            }

            if (a.DependsOn(b))
            {
                return 1;
            }

            if (b.DependsOn(a))
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Reuses an existing user type of the same name when its kind matches the requested one
        /// (struct or union) and updates it in place; a same-named type of another kind is removed
        /// and recreated. New members are created in global order at position -1, with the default
        /// STRING byte size when the length does not parse. Members that are not
        /// DataTypeStructureMember are skipped.
        /// </summary>
        private static void AddComplexDataTypeToIECContainer(IECContainer container,
                                    DataTypeSequential structure, IECDataFormatter formatter, bool isStruct)
        {
            var existingIECType = container.FindUserType(structure.Name);
            if (existingIECType != null)
            {
                // Update if struct types are compatible
                if (isStruct && existingIECType is IECObjectStruct)
                {
                    UpdateIECType(structure, (IECObjectStruct)existingIECType, formatter);
                    return;
                }

                // Update if union types are compatible
                if (!isStruct && existingIECType is IECObjectUnion)
                {
                    UpdateIECType(structure, (IECObjectUnion)existingIECType, formatter);
                    return;
                }

                // Reload if not compatible
                existingIECType.RemoveFromProject();
                existingIECType.Dispose();
            }

            IECObjectComplexType newType;
            if (!isStruct)
            {
                newType = container.AddNewUnionType(structure.Name, structure.Comment ?? string.Empty);
            }
            else
            {
                newType = container.AddNewStructureType(structure.Name, structure.Comment ?? string.Empty);
            }


            foreach (var item in structure.Members)
            {
                if (item is DataTypeStructureMember structMember)
                {
                    // Fix variable sizes
                    var size = SystemDataTypes.String.SizeInBits / 8;
                    if (int.TryParse(structMember.StringLength, out var len))
                    {
                        size = len;
                    }

                    var type = structMember.Type;
                    var iecVariable = newType.Group.ForceCreateVariable(type,
                                            size, false,
                                            false, structMember.Name,
                                            -1, null, false);
                    iecVariable.Comment = structMember.Comment ?? string.Empty;
                    iecVariable.ArrayMultyDimension = structMember.Dimensions;

                    TransferInitialValueToIEC(structMember, iecVariable, formatter);
                }
            }
        }

        /// <summary>
        /// A same-named bit field is updated in place, and any other same-named type is replaced.
        /// Bits are passed as a map from bit index to name, so two global members with the same bit
        /// make ToDictionary throw. A null member list passes null.
        /// </summary>
        private static void AddBitFieldDataTypeToIECContainer(IECContainer container, DataTypeBitField bitField)
        {
            var iecBitType = container.FindUserType(bitField.Name);
            if (iecBitType != null)
            {
                if (iecBitType is IECObjectBitField bitTypeIEC)
                {
                    UpdateIECType(bitField, bitTypeIEC);
                    return;
                }
                iecBitType.RemoveFromProject();
                iecBitType.Dispose();
            }

            container.AddNewBitFieldType(bitField.Name, bitField.Base, 0, bitField.Comment ?? string.Empty, bitField.Members?.OfType<DataTypeBitFieldMember>().ToDictionary(key => (uint)key.Bit, val => val.Name));
        }

        /// <summary>
        /// A same-named enum is updated in place, and any other same-named type is replaced. A null
        /// member list becomes an empty list of values.
        /// </summary>
        private static void AddEnumDataTypeToIECContainer(IECContainer container, DataTypeEnum typeEnum)
        {
            var iecType = container.FindUserType(typeEnum.Name);
            if (iecType != null)
            {
                var iecEnumType = iecType as IECObjectEnum;
                if (iecEnumType != null)
                {
                    UpdateIECType(typeEnum, iecEnumType);
                    return;
                }

                iecType.RemoveFromProject();
                iecType.Dispose();
            }

            var members = typeEnum.Members?.OfType<DataTypeEnumMember>().Select(item => item.Name).ToArray();

            IEnumerable<string> values = members ?? Enumerable.Empty<string>();

            container.AddNewEnumType(typeEnum.Name, typeEnum.Comment ?? string.Empty, values);
        }

        /// <summary>
        /// Two-way merge of types. Global types are visited in SortDataTypesByReferences order: a
        /// same-named container type that differs goes through MergeType, and a missing one is
        /// added to the container. Container types left unmatched are then published to the globals
        /// in CompareLocalTypes order. The editor is opened only when first needed and is disposed
        /// in finally.
        /// </summary>
        private void MergeTypes(IECContainer container, GlobalDataManager globalDataManager, IECDataFormatter formatter)
        {
            var sortedTypes = globalDataManager.SortDataTypesByReferences();
            var localTypes = GetSortedTypes(container);
            IDataTypeEditor editor = null;
            try
            {
                IDataTypeEditor GetDataTypeEditor()
                {
                    editor = editor ?? globalDataManager.CreateDataTypeEditor();
                    return editor;
                }

                foreach (var dataType in sortedTypes)
                {
                    // Type names are matched with DataType.CompareDataTypeName, while
                    // MergeVariables matches variable names with ==.
                    var iecType = localTypes.FirstOrDefault(item => DataType.CompareDataTypeName(item.DisplayName, dataType.Name));

                    if (iecType != null)
                    {
                        if (!CompareTypes(iecType, dataType, formatter))
                        {
                            MergeType(iecType, dataType, GetDataTypeEditor(), formatter);
                        }

                        localTypes.Remove(iecType);
                    }
                    else
                    {
                        AddDataTypeToIECContainer(container, dataType, formatter);
                    }
                }


                foreach (var type in localTypes)
                {
                    AddToGlobalTypes(type, GetDataTypeEditor(), formatter);
                }
            }
            finally
            {
                editor?.Dispose();
            }
        }

        private static List<IECObjectType> GetSortedTypes(IECContainer container)
        {
            var localTypes = container.Types.ToList();
            localTypes.Sort(CompareLocalTypes);
            return localTypes;
        }

        /// <summary>
        /// Resolves one type clash, repeating until an action completes. Renaming the global type
        /// is always offered; renaming the container type is offered only when the type allows it.
        /// Unlike MergeVariable, a failed rename is not retried inside the case; the outer loop
        /// asks again.
        /// </summary>
        private static void MergeType(IECObjectType iecType, DataType dataType, IDataTypeEditor editor, IECDataFormatter formatter)
        {
            bool typeMergeIsDone = false;
            GlobalItemExistsAction.CanRename canRename = GlobalItemExistsAction.CanRename.GlobalItem;
            if (iecType.CanRename)
            {
                canRename |= GlobalItemExistsAction.CanRename.IECItem;
            }

            do
            {
                GlobalItemExistsAction.Action action;
                if (Settings.Default.GlobalDataDefaultMergeAction == (int)GlobalItemExistsAction.DefaltMergeAction.AskUser)
                {
                    action = GlobalItemExistsAction.ShowDialog(iecType.Container.DisplayName, iecType.DisplayName, GlobalItemExistsAction.DialogMode.Type, canRename);
                }
                else
                {
                    action = (GlobalItemExistsAction.Action)Settings.Default.GlobalDataDefaultMergeAction;
                }

                switch (action)
                {
                    case GlobalItemExistsAction.Action.UseGlobal:
                        {
                            UpdateIECDataType(dataType, iecType, formatter);
                            typeMergeIsDone = true;
                        }
                        break;
                    case GlobalItemExistsAction.Action.UseTaskGlobal:
                        {
                            // The global definition is replaced by one built from the container
                            // type, keyed by the global type's name.
                            editor.Replace(dataType.Name, ToGlobalData(iecType, formatter));
                            typeMergeIsDone = true;
                        }
                        break;
                    case GlobalItemExistsAction.Action.RenameGlobal:
                        {
                            string typeName = dataType.Name;
                            // Success needs both a true result and a name that actually changed.
                            // The container type is then published under its own, unchanged name.
                            if (editor.RenameType(dataType, null, null) && typeName != dataType.Name)
                            {
                                AddToGlobalTypes(iecType, editor, formatter);
                                typeMergeIsDone = true;
                            }
                        }
                        break;

                    case GlobalItemExistsAction.Action.RenameTaskGlobal:
                        {
                            string typeName = iecType.DisplayName;
                            iecType.Rename(MPSingletons.MainWindow as System.Windows.FrameworkElement);
                            if (typeName != iecType.DisplayName)
                            {
                                AddToGlobalTypes(iecType, editor, formatter);
                                typeMergeIsDone = true;
                            }
                        }
                        break;

                    case GlobalItemExistsAction.Action.Close:
                        {
                            // Keep the global type and apply its definition to the local type
                            UpdateIECDataType(dataType, iecType, formatter);
                            typeMergeIsDone = true;
                        }
                        break;

                    default:
                        break;
                }

            } while (!typeMergeIsDone);
        }

        /// <summary>
        /// Equality that depends on kind. A container type and a global type of different kinds, or
        /// of a kind not listed here, are never equal, which sends them to MergeType.
        /// </summary>
        private static bool CompareTypes(IECObjectType iecType, DataType dataType, IECDataFormatter formatter)
        {
            {
                if (AreFromTypes<IECObjectStruct, DataTypeStructure>(iecType, dataType, out var structType, out var globalStructType))
                {
                    return AreTypesEqual(structType, globalStructType, formatter);
                }
            }
            {
                if (AreFromTypes<IECObjectUnion, DataTypeUnion>(iecType, dataType, out var unionType, out var globalUnionType))
                {
                    return AreTypesEqual(unionType, globalUnionType, formatter);
                }
            }
            {
                if (AreFromTypes<IECObjectEnum, DataTypeEnum>(iecType, dataType, out var enumType, out var globalEnumType))
                {
                    return AreTypesEqual(enumType, globalEnumType);
                }
            }
            {
                if (AreFromTypes<IECObjectBitField, DataTypeBitField>(iecType, dataType, out var bitType, out var globalBitType))
                {
                    return AreTypesEqual(bitType, globalBitType);
                }
            }
            return false;
        }


        /// <summary>
        /// Struct or union equality: the names must match, the member counts must match, and each
        /// container member needs a global member with the same name at the same index, with
        /// matching type, STRING length, dimensions, initial value and comment.
        /// </summary>
        private static bool AreTypesEqual(IECObjectComplexType iecStructure, DataTypeSequential globalStructure, IECDataFormatter formatter)
        {
            if (!DataType.CompareDataTypeName(iecStructure.DisplayName, globalStructure.Name))
            {
                return false;
            }

            var localVars = iecStructure.Group.Variables.ToArray();
            var globalVars = globalStructure.Members.OfType<DataTypeStructureMember>().ToArray();

            if (localVars.Length != globalVars.Length)
            {
                return false;
            }

            // Compare every variable and sort by index
            foreach (var iecVariable in localVars)
            {
                DataTypeStructureMember globalVariable = null;
                int index = -1;

                for (int i = 0; i < globalVars.Length; i++)
                {
                    if (globalVars[i].Name == iecVariable.DisplayName)
                    {
                        globalVariable = globalVars[i];
                        index = i;
                        break;
                    }
                }

                if (globalVariable == null)
                {
                    return false;
                }

                // check if index is correct
                if (index != iecVariable.IndexInGroup)
                {
                    return false;
                }

                if (!DataType.CompareDataTypeName(globalVariable.Type, iecVariable.VariableType))
                {
                    return false;
                }

                if (!CompareStringLengths(globalVariable.Type, globalVariable.StringLength, iecVariable.StringLength))
                {
                    return false;
                }

                if (!StringCompareNullEmptyEqual(globalVariable.Dimensions, iecVariable.ArrayMultyDimension))
                {
                    return false;
                }

                if (!CompareInitialValue(globalVariable.InitialValue, iecVariable.InitialValue, GetFormatType(iecVariable), iecVariable.IsArray, formatter))
                {
                    return false;
                }

                if (!StringCompareNullEmptyEqual(globalVariable.Comment, iecVariable.Comment))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only STRING lengths matter; for any other type the result is true. Example: for STRING,
        /// "80" against 80 gives true, while "" gives false because the text does not parse.
        /// </summary>
        private static bool CompareStringLengths(string type, string globalLen, int localLen)
        {
            // for string compare also length
            if (type == VT_STRING)
            {
                int len = 0;
                if (!int.TryParse(globalLen, out len))
                {
                    return false;
                }
                if (len != localLen)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all count as equal to each other, so null and "
        /// " match. Any other pair must match exactly, including case.
        /// </summary>
        private static bool StringCompareNullEmptyEqual(string v1, string v2)
        {
            if (string.IsNullOrWhiteSpace(v1))
            {
                return string.IsNullOrWhiteSpace(v2);
            }

            return v1 == v2;
        }

        /// <summary>
        /// Cheap checks come first: identical text, then a blank global value, which matches only a
        /// blank local one. The time-of-day type and the two floating point types get their own
        /// comparisons, arrays of other types are compared element by element, and everything else
        /// goes through CompareInitialValueBase. A blank local value with a non-blank global one is
        /// not rejected early; it reaches the type-specific check.
        /// </summary>
        private static bool CompareInitialValue(string globalInitialValue, string iecInitialValue, string type, bool isArray, IECDataFormatter formatter)
        {
            if (globalInitialValue == iecInitialValue)
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(globalInitialValue))
            {
                return string.IsNullOrWhiteSpace(iecInitialValue);
            }

            if (type == SystemDataTypes.TimeOfDay.Name)
            {
                return CompareTimeInitialValue(globalInitialValue, iecInitialValue, isArray, formatter);
            }
            if (type == SystemDataTypes.SinglePrecisionFloatingPoint.Name || type == SystemDataTypes.DoublePrecisionFloatingPoint.Name)
            {
                return CompareFloatPointInitialValue(globalInitialValue, iecInitialValue, type, isArray, formatter);
            }
            // Array elements of the other types are compared with isArray set to false.
            if (isArray)
            {
                return CompareArrayInitialValue(globalInitialValue, iecInitialValue, formatter, (gVal, iecVal, frmt) =>
                    CompareInitialValueBase(gVal, iecVal, type, false, frmt));
            }
            return CompareInitialValueBase(globalInitialValue, iecInitialValue, type, isArray, formatter);

        }

        /// <summary>
        /// Both values are normalised through GetValueFromConstantExpressions and compared as text.
        /// If the texts differ, the system type's AreEqual decides, and a type name that is not a
        /// system type gives false.
        /// </summary>
        private static bool CompareInitialValueBase(string globalInitialValue, string iecInitialValue, string type, bool isArray, IECDataFormatter formatter)
        {

            string globalExpValue;
            string localExpValue;

            globalExpValue = formatter.GetValueFromConstantExpressions(type, globalInitialValue, isArray);

            localExpValue = formatter.GetValueFromConstantExpressions(type, iecInitialValue, isArray);
            if (globalExpValue == localExpValue)
            {
                return true;
            }

            var globalDataType = SystemDataTypes.GetTypeByName(type);
            return globalDataType != null && globalDataType.AreEqual(globalExpValue, localExpValue);
        }

        private static bool CompareFloatPointInitialValue(string globalInitialValue, string iecInitialValue, string type, bool isArray, IECDataFormatter formatter)
        {
            if (isArray)
            {
                return CompareArrayInitialValue(globalInitialValue, iecInitialValue, formatter, (gVal, iecVal, frmt) =>
                    CompareBasicFloatPointInitialValue(gVal, iecVal, type, frmt));
            }

            return CompareBasicFloatPointInitialValue(globalInitialValue, iecInitialValue, type, formatter);
        }

        /// <summary>
        /// Both values are normalised and then parsed as double using the current thread's culture,
        /// so equal numbers written differently, such as 1.5 and 1.50, match. If either value does
        /// not parse, the result is false.
        /// </summary>
        private static bool CompareBasicFloatPointInitialValue(string globalInitialValue, string iecInitialValue, string type, IECDataFormatter formatter)
        {
            var localExpValue = formatter.GetValueFromConstantExpressions(type, iecInitialValue, false);

            var globalExpValue = formatter.GetValueFromConstantExpressions(type, globalInitialValue, false);

            var style = System.Globalization.NumberStyles.Float;
            if (double.TryParse(localExpValue, style, Thread.CurrentThread.CurrentCulture, out double localFp)
                && double.TryParse(globalExpValue, style, Thread.CurrentThread.CurrentCulture, out double globalFp))
            {
                return localFp == globalFp;
            }

            return false;
        }

        private static bool CompareTimeInitialValue(string globalInitialValue, string iecInitialValue, bool isArray, IECDataFormatter formatter)
        {
            if (isArray)
            {
                return CompareArrayInitialValue(globalInitialValue, iecInitialValue, formatter, CompareBasicTimeInitialValue);
            }

            return CompareBasicTimeInitialValue(globalInitialValue, iecInitialValue, formatter);
        }

        /// <summary>
        /// The global value is converted with ToIECConstantExpresions and the local value with
        /// ToShortTimeFormat, and the two results must be equal as text.
        /// </summary>
        private static bool CompareBasicTimeInitialValue(string globalInitialValue, string iecInitialValue, IECDataFormatter formatter)
        {
            var globalExpValue = formatter.ToIECConstantExpresions(SystemDataTypes.TimeOfDay.Name, globalInitialValue, false, false);

            var localExpValue = formatter.ToShortTimeFormat(iecInitialValue);

            return (globalExpValue == localExpValue);
        }

        /// <summary>
        /// Splits only on top-level commas, so "[1, 2]" gives two items. Element counts must match;
        /// nested commas are not handled, and commas inside quoted strings do not split.
        /// </summary>
        private static bool CompareArrayInitialValue(string globalInitialValue, string iecInitialValue, IECDataFormatter formatter, Func<string, string, IECDataFormatter, bool> comparator)
        {
            // Elements are trimmed before they reach the comparator, so " 1" and "1" are treated
            // alike.
            var globalArrValues = IECDataFormatter.SplitArrayElements(globalInitialValue);
            var localArrValues = IECDataFormatter.SplitArrayElements(iecInitialValue);

            if (globalArrValues.Length != localArrValues.Length)
            {
                return false;
            }

            for (int i = 0; i < globalArrValues.Length; i++)
            {
                if (!comparator(globalArrValues[i].Trim(), localArrValues[i].Trim(), formatter))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Enum equality checks the name, the number of values, and that every local value exists
        /// among the global members. Positions are not compared, so Red, Green and Green, Red are
        /// equal.
        /// </summary>
        private static bool AreTypesEqual(IECObjectEnum iecEnum, DataTypeEnum globalEnum)
        {
            if (!DataType.CompareDataTypeName(iecEnum.DisplayName, globalEnum.Name))
            {
                return false;
            }

            var localValues = iecEnum.EnumValues.ToArray();
            var globalValues = globalEnum.Members.OfType<DataTypeEnumMember>().ToArray();

            if (localValues.Length != globalValues.Length)
            {
                return false;
            }

            foreach (var item in localValues)
            {
                var found = globalValues.FirstOrDefault(i => i.Name == item);
                if (found == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each local bit needs a global member with the same bit index and a name equal under
        /// StringCompareNullEmptyEqual, so a blank local name matches a blank global one.
        /// </summary>
        private static bool AreTypesEqual(IECObjectBitField iecBitField, DataTypeBitField globalBitField)
        {
            if (!DataType.CompareDataTypeName(iecBitField.DisplayName, globalBitField.Name))
            {
                return false;
            }

            var localValues = iecBitField.Bits.ToArray();
            var globalValues = globalBitField.Members.OfType<DataTypeBitFieldMember>().ToArray();

            if (localValues.Length != globalValues.Length)
            {
                return false;
            }

            foreach (var item in localValues)
            {
                var found = globalValues.FirstOrDefault(memeber => StringCompareNullEmptyEqual(memeber.Name, item.Name) && memeber.Bit == item.BitIndex);
                if (found == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs UpdateIECVariableTypes on each member of the struct or union before the type is
        /// published.
        /// </summary>
        private static void UpdateIECComplexMemebersTypes(IECObjectComplexType structure, IDataTypeEditor editor)
        {
            foreach (var item in structure.Group.Variables)
            {
                UpdateIECVariableTypes(item, editor);
            }
        }

        private static void UpdateIECVariableTypes(IECObjectVariable variable, IDataTypeEditor editor)
        {
        }

        /// <summary>
        /// Adds notes with new line at end of text if notes is not empty
        /// </summary>
        /// <param name="orgText">Original text</param>
        /// <param name="notes">Notes to be added</param>
        /// <returns>Composed text</returns>
        private static string AddNotes(string orgText, string notes)
        {
            // The result starts with the notes. For example, AddNotes("old", "new") gives new, a
            // line break, then old, while a blank orgText returns the notes unchanged.
            string result = notes;

            if (!string.IsNullOrWhiteSpace(orgText))
            {
                result = result + Environment.NewLine + orgText;
            }

            return result;
        }

        /// <summary>
        /// Builds a global-data type record from a container type according to its kind; an unknown
        /// kind gives null.
        /// </summary>
        private static type_t ToGlobalData(IECObjectType objectType, IECDataFormatter formatter)
        {
            switch (objectType)
            {
                case IECObjectStruct objectStruct:
                    return ToGlobalData(objectStruct, formatter);
                case IECObjectEnum objectEnum:
                    return ToGlobalData(objectEnum);
                case IECObjectBitField objectBitField:
                    return ToGlobalData(objectBitField);
                case IECObjectUnion objectUnion:
                    return ToGlobalData(objectUnion, formatter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Members are copied field by field, with the string length cast to uint. The union
        /// version below differs only in the definition type it builds.
        /// </summary>
        private static type_t ToGlobalData(IECObjectStruct objectStruct, IECDataFormatter formatter)
        {
            var result = new type_t();
            result.Definition = new structure_t
            {
                name = objectStruct.DisplayName,
                comment = objectStruct.Comment,
                members = objectStruct.Group.Variables.Select(item => new baseVariable_t
                {
                    name = item.DisplayName,
                    string_length = (uint)item.StringLength,
                    type = item.VariableType,
                    dimensions = item.ArrayMultyDimension,
                    initvalue = item.InitialValue,
                    comment = item.Comment
                }).Where(item => item != null).ToArray()
            };

            return result;
        }

        private static type_t ToGlobalData(IECObjectUnion objectUnion, IECDataFormatter formatter)
        {
            var result = new type_t();
            result.Definition = new union_t
            {
                name = objectUnion.DisplayName,
                comment = objectUnion.Comment,
                members = objectUnion.Group.Variables.Select(item => new baseVariable_t
                {
                    name = item.DisplayName,
                    string_length = (uint)item.StringLength,
                    type = item.VariableType,
                    dimensions = item.ArrayMultyDimension,
                    initvalue = item.InitialValue,
                    comment = item.Comment
                }).Where(item => item != null).ToArray()
            };

            return result;
        }

        /// <summary>
        /// Enum values are numbered by position starting at 0, so Red, Green, Blue become 0, 1, 2.
        /// The counter is a captured local, advanced as ToArray runs the projection.
        /// </summary>
        private static type_t ToGlobalData(IECObjectEnum objectEnum)
        {
            int index = 0;
            var result = new type_t();
            result.Definition = new enumerated_t
            {
                name = objectEnum.DisplayName,
                comment = objectEnum.Comment,
                values = objectEnum.EnumValues.Select(item => new enumValue_t
                {
                    name = item,
                    value = index++
                }).Where(item => item != null).ToArray()
            };

            return result;
        }

        private static type_t ToGlobalData(IECObjectBitField objectBitField)
        {
            var result = new type_t();

            result.Definition = new bitField_t
            {
                name = objectBitField.DisplayName,
                comment = objectBitField.Comment,
                @base = objectBitField.BaseType,
                bits = objectBitField.Bits.Select(item => new bit_t
                {
                    name = item.Name,
                    bit = (int)item.BitIndex
                }).Where(item => item != null).ToArray()
            };

            return result;
        }

        /// <summary>
        /// Publishes a container type to the globals according to its kind. Struct and union
        /// members first pass through UpdateIECComplexMemebersTypes, and other kinds are ignored.
        /// </summary>
        private static void AddToGlobalTypes(IECObjectType type, IDataTypeEditor editor, IECDataFormatter formatter)
        {
            if (type is IECObjectStruct structType)
            {
                UpdateIECComplexMemebersTypes(structType, editor);
                editor.CreateStructure(structType.DisplayName, ToGlobalData(structType, formatter));
            }
            else if (type is IECObjectUnion unionType)
            {
                UpdateIECComplexMemebersTypes(unionType, editor);
                editor.CreateUnion(unionType.DisplayName, ToGlobalData(unionType, formatter));
            }
            else if (type is IECObjectEnum enumType)
            {
                editor.CreateEnum(enumType.DisplayName, ToGlobalData(enumType));
            }
            else if (type is IECObjectBitField bitFieldType)
            {
                editor.CreateBitField(bitFieldType.DisplayName, ToGlobalData(bitFieldType));
            }
        }

        /// <summary>
        /// Destroy GlobalVariablesManager instance.
        /// </summary>
        public void Dispose()
        {
            // Handlers are removed only when the project and its global data can still be reached.
            // Afterwards the instance no longer follows global data changes, and _project is null.
            var projectGlobalData = _project?.GlobalData;
            if (projectGlobalData != null)
            {
                projectGlobalData.GlobalDataChanged -= OnGlobalDataChanged;
                projectGlobalData.GlobalDataReset -= OnGlobalDataReset;
            }
            _project = null;
        }
    }
}
