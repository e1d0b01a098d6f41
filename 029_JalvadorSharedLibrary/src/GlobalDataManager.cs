/*
 * Holds a project's global data types and global variables in memory, rebuilds them from a
 * global_t, validates them, and writes them back into the GLOBAL_DATA project item. Edits go
 * through the nested VariableEditor and DataTypeEditor classes, which call the manager's private
 * add and remove methods and then RaiseGlobalDataChanged. That marks the data modified,
 * invalidates the global bindings of the VR, Table and Global binding managers, revalidates
 * everything and raises GlobalDataChanged. Disposing an editor calls SaveGlobalData, which exports
 * a global_t into the item, or removes the item when nothing is left, and can transfer it to the
 * controller. Merging loads incoming data into a throwaway manager and compares it with this one
 * item by item. Most editor methods throw InvalidOperationException while IsReadOnly reports
 * running programs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.CommunicationsLibrary.Properties;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Global.Binding;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    //since lots of code(user's and ours) uses the references to Type and Variable objects,
    //instead of rewriting this manager we are usng more in effect wrapper than a manager class
    //for backward compatibility and minimizing amount of work
    public class GlobalDataManager : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// ValidateNewTypeName checks this limit before any other rule, so a 65-character name is
        /// rejected with the length message, while a 64-character name goes on to the general name
        /// checks.
        /// </summary>
        public const int MAX_TYPE_NAME_LENGTH = 64; //GBL_NAME_LEN/2
        
        /// <summary>
        /// Looks the item up without creating it. The result is null when the project has no
        /// GLOBAL_DATA item, or when the manager has no project (the merge prototype, or after
        /// Dispose).
        /// </summary>
        public IProjectItem GlobalDataItem => GLOBAL_DATA();

        /// <summary>
        /// Finds the project item named "GLOBAL_DATA". When createIfMissing is true and there is
        /// none, it creates one from the shared static descriptor. The result is still null if
        /// _project is null or if the created item is not a GlobalDataProjectItem.
        /// LoadTypesFromXml, LoadVariablesFromXml and SaveGlobalData pass true and use the result
        /// without a null check.
        /// </summary>
        private GlobalDataProjectItem GLOBAL_DATA(bool createIfMissing = false)
        {
            var gd = _project?.FindItemByName<GlobalDataProjectItem>("GLOBAL_DATA");
            if (gd == null && createIfMissing)
                gd = _project?.CreateAndAddItem("GLOBAL_DATA", _descriptor) as GlobalDataProjectItem;
            return gd;
        }

        public IProject Project => _project;
        /// <summary>
        /// Only a change from false to true calls InvalidateBindings. Setting true while it is
        /// already true does nothing more, and SaveGlobalData sets it back to false without
        /// touching bindings. InvalidateBindings reads Project directly, so this setter expects a
        /// project to be present when data becomes modified.
        /// </summary>
        public bool IsModified
        {
            get => _isModified;
            private set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    if (_isModified)
                    {
                        InvalidateBindings();
                    }
                }
            }
        }
        /// <summary>
        /// Computed on every read, not stored. It is true only when the controller reports running
        /// programs and at least one project item is a running IRunnableItem that is not encrypted
        /// and also implements IVariableBindingInfoService. OnControllerPropertyChanged raises the
        /// change notification for it.
        /// </summary>
        public bool IsReadOnly //this reports global data as "Read-Only" during program runtime
        {
            get
            {
                var controller = _project?.Controller;
                if (controller == null)
                    return false;
                if (!controller.HasProgramsRunning)
                    return false;

                // Returns on the first item that matches. With programs running but no such item,
                // global data stays editable.
                foreach (var projectItem in _project.Items)
                {
                    //return if something's running and there is binding-consuming item
                    if (projectItem is IRunnableItem ri && ri.IsRunning && !projectItem.IsItemEncrypted && projectItem is IVariableBindingInfoService)
                        return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Does nothing when the value is unchanged or there is no project. The order matters:
        /// IsModified must be true before SaveGlobalData, which writes only modified or forced
        /// data. The save flushes to the controller, and the project is then marked dirty.
        /// </summary>
        public AutoBindingMode AutoBindingMode
        {
            get => _autoBindingMode;
            set
            {
                if (_autoBindingMode != value)
                {
                    if (Project != null)
                    {
                        SetAutoBinding_OnLoad(value);
                        IsModified = true;
                        SaveGlobalData(true);
                        Project.SetDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the mode, raises PropertyChanged and writes it as an int attached object under
        /// the key the constructor reads back. Unlike the AutoBindingMode setter, it neither marks
        /// the data modified nor saves, so it can be used while loading.
        /// </summary>
        public void SetAutoBinding_OnLoad(AutoBindingMode autoBindingValue)
        {
            if (Project != null)
            {
                _autoBindingMode = autoBindingValue;
                NotifyPropertyChanged(nameof(AutoBindingMode));
                Project.SetAttachedObject("Auto_Functionality_Mode", (int)_autoBindingMode);
            }
        }

        /// <summary>
        /// List order is the order of export. AddType inserts at a given position, and Replace
        /// appends the new type at the end.
        /// </summary>
        private readonly ObservableCollection<DataType> _dataTypes = new ObservableCollection<DataType>();
        /// <summary>
        /// Comment sections read from the type list are kept apart from the types. ExportGlobalData
        /// writes them after all types, and only when no type filter is given, so their original
        /// place among the types is not kept.
        /// </summary>
        private readonly List<CommentedSection> _commentedDataTypes = new List<CommentedSection>();
        /// <summary>
        /// Order matters here. GetAutoVariablesOffset and NextFreeGlobalIndex scan it from the
        /// start and from the end, and the collection also serves as the lock object for variable
        /// add and remove.
        /// </summary>
        private readonly ObservableCollection<Variable> _variables = new ObservableCollection<Variable>();
        private readonly List<CommentedSection> _commentedVariables = new List<CommentedSection>();
        /// <summary>
        /// Disposables added through RegisterEditor. CloseOpenEditors disposes them, while Dispose
        /// only clears the list.
        /// </summary>
        private List<IDisposable> _editors = new List<IDisposable>();

        //  Constructor:
        // --------------
        public GlobalDataManager(IProject project)
        {

            // A null project is accepted, as PrepareMerge does for its prototype. In that case no
            // events are subscribed and _autoBindingMode keeps its default value.
            _project = project;
            if (_project != null)
                _project.PropertyChanged += OnProjectPropertyChanged;
            _controller = _project?.Controller;
            if (_controller != null)
                _controller.PropertyChanged += OnControllerPropertyChanged;

            if (_project != null)
            {
                // Any stored value that parses as an int is cast to AutoBindingMode without a
                // range check. A missing or unparsable value gives AutoBindingMode.None.
                var storedAutoModeStr = Project?.GetAttachedObject("Auto_Functionality_Mode");
                if (storedAutoModeStr != null && int.TryParse(storedAutoModeStr.ToString(), out int storedAutoMode))
                {
                    _autoBindingMode = (AutoBindingMode)storedAutoMode;
                }
                else
                {
                    _autoBindingMode = AutoBindingMode.None;
                }
            }

            // The three GetOrCreate calls run on every construction, including the null-project
            // prototype built by PrepareMerge.
            GlobalDataTypesGroup.GetOrCreate(_project);
            GlobalVariablesGroup.GetOrCreate(_project);
            UnifiedAPIAccessGroup.GetOrCreate(project, this);
        }
        /// <summary>
        /// Reacts only to "Controller". A non-null controller becomes _controller, and the
        /// remove-then-add keeps a single handler on it even if the same controller is reported
        /// twice.
        /// </summary>
        private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName=="Controller")
            {
                if (_project?.Controller != null)
                {
                    _controller = _project.Controller;
                    _controller.PropertyChanged -= OnControllerPropertyChanged; // just in case there are multiple events set to __controller
                    _controller.PropertyChanged += OnControllerPropertyChanged;
                }
                else
                {
                    // When the project drops its controller, the handler is detached from the last
                    // one and _controller is cleared, so CheckBindings in SaveGlobalData then
                    // receives null.
                    if (_controller != null)
                    {
                        _controller.PropertyChanged -= OnControllerPropertyChanged;
                        _controller = null;
                    }                    
                }
            }
        }


        /// <summary>
        /// IsReadOnly has no backing field, so its change notification is raised here whenever the
        /// controller's HasProgramsRunning changes.
        /// </summary>
        private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasProgramsRunning")
            {
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Detaches both PropertyChanged handlers and drops the project, so GlobalDataItem returns
        /// null and IsReadOnly false afterwards. Types and variables are disposed and all lists are
        /// emptied. Registered editors are forgotten, not disposed.
        /// </summary>
        public void Dispose()
        {
            if (_controller != null)
                _controller.PropertyChanged -= OnControllerPropertyChanged;
            if (_project != null)
                _project.PropertyChanged -= OnProjectPropertyChanged;

            _project = null;
            foreach (var dt in _dataTypes)
                dt.Dispose();
            _dataTypes.Clear();
            _commentedDataTypes.Clear();
            // The variables are copied first and disposed only after the observable collection has
            // been cleared.
            var vars = _variables.ToList();
            _variables.Clear();
            foreach (var v in vars)
                v.Dispose();
            _commentedVariables.Clear();

            _editors.Clear();
        }
        /// <summary>
        /// With contents, the types are replaced inside the GLOBAL_DATA item, which is created if
        /// missing. With null, the in-memory type list is cleared. In both cases the data is marked
        /// modified and saved with a flush to the controller. When null empties everything, that
        /// save removes the item.
        /// </summary>
        public void LoadTypesFromXml(XElement contents)
        {
            if (contents != null)
            {
                GLOBAL_DATA(true).ReplaceTypes(contents);
            }
            else
                _dataTypes.Clear();
            IsModified = true;
            SaveGlobalData(true);
        }
        /// <summary>
        /// Same flow as LoadTypesFromXml for variables, except that on null contents each variable
        /// is disposed before the list is cleared.
        /// </summary>
        public void LoadVariablesFromXml(XElement contents)
        {
            if (contents != null)
            {
                GLOBAL_DATA(true).ReplaceVariables(contents);
            }
            else
            {
                foreach (var v in _variables)
                    v.Dispose();
                _variables.Clear();
            }
            IsModified = true;
            SaveGlobalData(true);
        }
        /// <summary>
        /// Rebuilds everything from scratch: the old types and variables are disposed and all four
        /// lists cleared before reading data. A null data leaves everything empty and subscribes
        /// nothing. Group membership survives by type name, so if "Motor" was in group G before,
        /// the newly loaded "Motor" is put back into G.
        /// </summary>
        public void LoadGlobalData(global_t data)
        {
            // Filled before each old type is disposed, because the group is read from the old
            // instance.
            Dictionary<string, IItemGroup> oldGroups = new Dictionary<string, IItemGroup>();
            foreach (var dt in _dataTypes)
            {
                if (dt.Group != null)
                    oldGroups[dt.Name] = dt.Group;
                dt.Dispose();
            }
            _dataTypes.Clear();
            _commentedDataTypes.Clear();
            foreach (var v in _variables)
                v.Dispose();
            _variables.Clear();
            _commentedVariables.Clear();

            if (data != null)
            {
                //load types
                if (data.types != null && data.types.types != null)
                {
                    foreach (var xmlType in data.types.types)
                    {
                        // Only type_t and commentSection_t entries are used. Anything else in the
                        // list is skipped silently.
                        if (xmlType is type_t dataType)
                        {
                            _dataTypes.Add(DataType.FromGlobalData(this, dataType));
                        }
                        else if (xmlType is commentSection_t commentedType)
                            _commentedDataTypes.Add(new CommentedSection() { Text = commentedType.text });
                    }

                    // Second pass. When UpdateMembers runs, every loaded type is already in
                    // _dataTypes.
                    foreach (var dt in _dataTypes)
                    {
                        dt.UpdateMembers();
                        if (oldGroups.TryGetValue(dt.Name, out IItemGroup group))
                            dt.Group = group;
                    }
                }
                //load variables
                if (data.variables != null && data.variables.variables != null)
                {
                    foreach (var v in data.variables.variables)
                    {
                        if (v is variable_t xmlVar)
                        {
                            Variable var = new Variable(this, true);
                            var.FromGlobalData(xmlVar);
                            _variables.Add(var);
                            // A variable loaded without a binding gets a Global binding from the
                            // factory chosen by what its controller supports, using the factory's
                            // own profile name. GetAutoVariablesOffset and BM_BindingInvalidated
                            // rely on this, because they read v.Binding without a null check.
                            if (var.Binding == null)
                            {
                                var bf = VariableBindingFactory.GetFactoryFor(BindingType.Global, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(var.Controller, var));
                                bf.CreateBinding(bf.ProfileName, this).ApplyTo(var);
                            }
                        }
                        else if (v is commentSection_t commentedVar)
                            _commentedVariables.Add(new CommentedSection() { Text = commentedVar.text });
                    }
                }

                // update bindings
                var vrBM = Project?.GetBindingManager(BindingType.VR);
                // Each binding manager that exists is given the lowest automatic index of its own
                // auto kind (VR_AUTO for VR, Table_Auto for Table, Global for Global) and gets a
                // BindingInvalidated handler. The handler is added on every load that has non-null
                // data.
                if (vrBM != null)
                {
                    vrBM.VirtualMemoryManager.OnGlobalLoad(GetAutoVariablesOffset(BindingType.VR_AUTO));
                    vrBM.BindingInvalidated += VrBM_BindingInvalidated;
                }

                var tableBM = Project?.GetBindingManager(BindingType.Table);
                if (tableBM != null)
                {
                    tableBM.VirtualMemoryManager.OnGlobalLoad(GetAutoVariablesOffset(BindingType.Table_Auto));
                    tableBM.BindingInvalidated += TableBM_BindingInvalidated;
                }

                var globalBM = Project?.GetBindingManager(BindingType.Global);
                if (globalBM != null)
                {
                    globalBM.VirtualMemoryManager.OnGlobalLoad(GetAutoVariablesOffset(BindingType.Global));
                    globalBM.BindingInvalidated += GlobalBM_BindingInvalidated;
                }
            }
        }

        /// <summary>
        /// Uses the given item if it is a GlobalDataProjectItem, and otherwise the project's own
        /// GLOBAL_DATA item. If neither exists, null content clears all data. Validation runs after
        /// loading because it reads the rebuilt collections.
        /// </summary>
        public void LoadGlobalData(IProjectItem globalDataItem)
        {
            var data = globalDataItem as GlobalDataProjectItem ?? GLOBAL_DATA();
            LoadGlobalData(data?.Content);
            ValidateGlobalData();
            UpdateNextFreeGlobalIndex();
        }

        /// <summary>
        /// Walks the variables in list order, looking only at those whose binding type equals
        /// bindingType, and stops at the first such variable with a negative index. It returns the
        /// smallest non-negative index seen before that point, or -1 if there is none. Example:
        /// matching indices 5, 3, -1, 0 give 3, because the scan stops at -1 and never reaches 0.
        /// </summary>
        private int GetAutoVariablesOffset(BindingType bindingType)
        {
            var retVal = -1;
            var firstAutoT = true;
            foreach (var v in _variables)
            {
                if (v.Binding.VariableBindingType == bindingType) // offsets are incrasing, so we don't have to iterate over all variables
                {
                    if (v.Binding.Index < 0) //once we encounted manual one, we can break
                        break;
                    else
                    {
                        if (firstAutoT)
                        {
                            retVal = v.Binding.Index;
                            firstAutoT = false;
                        }
                        if (v.Binding.Index < retVal)
                            retVal = v.Binding.Index;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Ignores every item id except GLOBAL_MEMORY_ITEM_ID. Inside the sender's virtual-memory
        /// procedure, each variable of the given binding type with a non-negative index gets a
        /// fresh binding with the same profile, and Index is set to -1 before it is applied. The
        /// sender is cast to IBindingManager, so it must be one.
        /// </summary>
        private void BM_BindingInvalidated(object sender, string e, BindingType bindingType)
        {
            if (e != VirtualMemoryManager.GLOBAL_MEMORY_ITEM_ID)
                return;
            // Disposing the procedure object closes the scope only after every matching variable
            // has had its new binding applied.
            using ((sender as IBindingManager).StartVirtualMemoryProcedure())
            {
                foreach (var v in _variables)
                {
                    if (v.Binding.VariableBindingType == bindingType && v.Binding.Index >= 0)
                    {
                        var bf = VariableBindingFactory.GetFactoryFor(bindingType, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(Project.Controller, v));
                        var b = bf.CreateBinding(v.Binding.ProfileName, Project.GlobalData);
                        b.Index = -1; //make sure old and new don't match
                        b.ApplyTo(v);
                    }
                }
            }
        }

        /// <summary>
        /// These three adapters pass in the binding type whose variables each manager's
        /// invalidation concerns: VR_AUTO for VR, Table_Auto for Table and Global for Global.
        /// </summary>
        private void VrBM_BindingInvalidated(object sender, string e)
        {
            BM_BindingInvalidated(sender, e, BindingType.VR_AUTO);
        }

        private void TableBM_BindingInvalidated(object sender, string e)
        {
            BM_BindingInvalidated(sender, e, BindingType.Table_Auto);
        }

        private void GlobalBM_BindingInvalidated(object sender, string e)
        {
            BM_BindingInvalidated(sender, e, BindingType.Global);
        }

        /// <summary>
        /// Called from IsModified when it turns true. Managers the project does not have are
        /// skipped through the null-conditional calls, but Project itself is dereferenced.
        /// </summary>
        protected void InvalidateBindings()
        {
            var vrBM = Project.GetBindingManager(BindingType.VR);
            vrBM?.VirtualMemoryManager.InvalidateGlobalBindings();
            var tableBM = Project.GetBindingManager(BindingType.Table);
            tableBM?.VirtualMemoryManager.InvalidateGlobalBindings();
            var globalBM = Project.GetBindingManager(BindingType.Global);
            globalBM?.VirtualMemoryManager.InvalidateGlobalBindings();
        }
        /// <summary>
        /// For each structure member, looks for another sequential type dt such that the member's
        /// resolved data type depends on dt and dt depends back on structure. It returns the first
        /// such dt and stops there. The cost grows with members × types, with each DependsOn call
        /// on top.
        /// </summary>
        private bool CircularDependencyCheck(DataTypeSequential structure, out DataTypeSequential circularDependency)
        {
            circularDependency = null;
            foreach (DataTypeStructureMember member in structure.Members.OfType<DataTypeStructureMember>())
            {
                foreach (DataTypeSequential dt in Types.OfType<DataTypeSequential>())
                {
                    if (dt == structure) continue;
                    if ((member.TypeDefinition?.DataType?.DependsOn(dt) ?? false) && dt.DependsOn(structure))
                    {
                        circularDependency = dt;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Clears and re-raises all errors on types, members and variables. For types it checks
        /// names. For structures it also checks member names, system-type initial values, unknown
        /// member types and circular dependencies. For variables it checks unknown types. Member
        /// types are matched against user types ignoring case, but variable types are matched
        /// case-sensitively. Called after every change through RaiseGlobalDataChanged and after
        /// each load.
        /// </summary>
        private void ValidateGlobalData()
        {
            // A new completion list is built on each run instead of using the one cached by
            // GetTypeCompletionList.
            var typeCompletionList = new TypeCompletionList(this);

            foreach (var type in Types)
            {
                type.ClearErrors();
                //Check for all names that do not confirm naming conventions
                if (!ProjectItemNameChecker.IsNameOK(type.DisplayName))
                {
                    var errStr = Localizable.StrNameDoesNotConform;
                    type.RaiseError(errStr, LogMessageType.Error, true); // not make dirty because this will be triggred during laod
                }
                if (type is DataTypeSequential structType)
                {
                    foreach (DataTypeStructureMember member in structType.Members.OfType<DataTypeStructureMember>())
                    {
                        member.ClearErrors();
                        if (!ProjectItemNameChecker.IsNameOK(member.Name))
                        {
                            var errStr = Localizable.StrNameDoesNotConform;
                            member.RaiseError(errStr, LogMessageType.Error, true);
                        }

                        // A system-typed member whose initial value its type rejects has
                        // InitialValue cleared to an empty string, but only when the member has no
                        // dimensions. Array members keep their value unchanged.
                        if (typeCompletionList.IsSystemType(member.Type))
                        {
                            //verify initial value
                            if (InitialValueValidation(member.InitialValue, member.Type, out var newValue))
                            {
                                if (string.IsNullOrEmpty(member.Dimensions))
                                    member.InitialValue = newValue;
                            }
                        }
                        else if (!Types.Any(dt => string.Equals(dt.Name, member.Type, StringComparison.OrdinalIgnoreCase)))
                        {
                            // The same error is raised on the member and on its structure, so the
                            // structure shows it too.
                            var errStr = string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.StrMember_0_IsOfUnknownType_1_, member.Name, member.Type);
                            member.RaiseError(errStr, LogMessageType.Error, true);
                            structType.RaiseError(errStr, LogMessageType.Error, true);
                        }
                    }

                    //CDD check
                    DataTypeSequential circularDependency = null;
                    if (CircularDependencyCheck(structType, out circularDependency))
                    {
                        var errStr = string.Format(Localizable.StrCircularDependencyDetected_Type_0_DependsOnType_1_AndType_1_DependsOnType_0_, structType.DisplayName, circularDependency.DisplayName);
                        structType.RaiseError(errStr, LogMessageType.Error, true);
                    }
                }
            }
            // Enumerates a snapshot, so raising errors cannot change the collection being
            // iterated.
            foreach (var variable in Variables.ToArray())
            {
                variable.ClearErrors();
                if (!typeCompletionList.IsSystemType(variable.Type) && !Types.Any(v => v.Name == variable.Type))
                {
                    var errStr = string.Format(Localizable.StrUnknownType_0_, variable.Type);
                    variable.RaiseError(errStr, LogMessageType.Error, true);
                }
            }
        }

        /// <summary>
        /// Returns true only when a replacement must be applied: the value is not blank, the type
        /// is a known system type, and that type rejects the value. newValue is then empty. In
        /// every other case, including an unknown type, it returns false and newValue equals value.
        /// </summary>
        private static bool InitialValueValidation(string value, string type, out string newValue)
        {
            newValue = value;
            // all system types are expected to have a valid InitialValue
            if (string.IsNullOrWhiteSpace(value))
                return false;

            var systemType = SystemDataTypes.GetTypeByName(type);
            if (systemType != null)
                if (!systemType.IsExpressionValid(value))
                {
                    newValue = string.Empty;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Puts the notes first and the original text after a newline. Example: AddNotes("old",
        /// "new") gives "new" + NewLine + "old", while a null or blank orgText gives just "new".
        /// </summary>
        private static string AddNotes(string orgText, string notes)
        {
            var newText = notes;
            if (!string.IsNullOrWhiteSpace(orgText))
            {
                newText += Environment.NewLine + orgText;
            }
            return newText;
        }

        /// <summary>
        /// Checks each bound variable on its own. The index collection passed to CheckBinding is
        /// built from a list holding only that variable.
        /// </summary>
        public void CheckBindings(IController controller)
        {
            foreach (var v in Variables)
            {
                if (v.HasBinding)
                {
                    // A new single-item collection is built for each variable inside the loop.
                    var bindingReferences = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget> { v });
                    v.CheckBinding(v.Binding, controller, bindingReferences);
                }
            }
        }

        /// <summary>
        /// Saves without flushing first, so the returned XML matches the in-memory data. It returns
        /// null when no item exists, for example after an empty save removed it.
        /// </summary>
        public XmlElement LoadAsXml()
        {
            SaveGlobalData();
            return GLOBAL_DATA(false)?.LoadAsXml();
        }

        /// <summary>
        /// The data counts as empty when there are no types, variables or comment sections and, in
        /// AutoBindingMode.All, no task binding targets. Empty data that was modified removes the
        /// GLOBAL_DATA item and raises GlobalDataReset. Otherwise the item is created if needed,
        /// but written only when modified or forced. In every case IsModified ends false.
        /// </summary>
        public void SaveGlobalData(bool flushToController = false, bool force = false)
        {
            // A deferred query: the Any() below enumerates every task's binding targets. Outside
            // AutoBindingMode.All it is null, and task variables are ignored.
            var autoVariables = AutoBindingMode == AutoBindingMode.All ? Project?.Items?.OfType<IVariableBindingInfoService>()?.SelectMany(v => v.GetBindingTargets()) : null;

            if (!Types.Any() && !Variables.Any() && !(autoVariables?.Any() ?? false) && _commentedDataTypes.Count == 0 && _commentedVariables.Count == 0)
            {
                if (IsModified)
                {
                    var containerItem = GLOBAL_DATA();
                    if (containerItem != null)
                        _project?.RemoveItem(containerItem, true);
                    RaiseGlobalDataReset();
                }
            }
            else
            {
                // The item is created here even when nothing is modified, so any non-empty save
                // leaves a GLOBAL_DATA item in the project.
                var containerItem = GLOBAL_DATA(true);
                if (IsModified || force)
                {
                    // Unfiltered export, so comment sections and every type are included.
                    var globalData = ExportGlobalData(null, null);

                    containerItem.Content = globalData;
                    containerItem.StoreToXml();
                    // Receives _controller, which is null when the project has no controller.
                    CheckBindings(_controller);
                    if (flushToController)
                    {
                        // The transfer runs inside the main window's RunTryCatchBlock with a CRC
                        // check. A failed transfer is logged, using the context's error text or,
                        // if there is none, a message naming the item.
                        MPSingletons.MainWindow.RunTryCatchBlock(() =>
                        {
                            var context = new TransferToControllerContext(TransferToControllerFlags.CRCCheck);
                            if (!MPSingletons.Controller.TransferToController(containerItem, context))
                            {
                                Logger.LogMessage(LogMessageType.Error, context.error?.ErrorString ?? string.Format(Localizable.StrFailedToTransfer_0_ToController, containerItem.ItemName));
                            }
                        });
                    }
                }
            }
            // Cleared even when nothing was written. A false value does not touch bindings.
            IsModified = false;
        }
        /// <summary>
        /// Only targets with a binding are serialized. string_length is set only when StringLength
        /// parses as a uint, so "20" gives 20, while "" or "abc" leaves the field at its default.
        /// </summary>
        private List<baseVariable_t> GetTaskVariablesGlobalData(IEnumerable<IBindingTarget> variables)
        {
            //first serialize all task variables from all tasks
            List<baseVariable_t> xmlList = new List<baseVariable_t>();
            foreach (IBindingTarget v in variables)
            {
                if (v.HasBinding)//we only allow serialization of variables with bindings
                {
                    var v_xml = new baseVariable_t()
                    {
                        name = v.VariablePath,
                        type = v.VariableType,
                        dimensions = v.Dimensions,
                        retain = v.IsRetain,
                        api_access = v.APIAccess,
                        auto_genereted_binding = v.IsAutoBinding,
                        comment = v.Comment,
                        is_read_only = v.IsReadOnly,
                        binding = v.Binding.ToGlobalData()
                    };
                    if (uint.TryParse(v.StringLength, out uint stringLength))
                    {
                        v_xml.string_length = stringLength;
                    }
                    xmlList.Add(v_xml);
                }
            }
            return xmlList;
        }

        //  Export global data to xml:
        // -----------------------
        public global_t ExportGlobalData(Func<Variable, itemsChoiceType_t, bool> variableFilter, Func<DataType, itemsChoiceType_t, bool> typeFilter)
        {
            // Returns null when there are no types, variables, comment sections or, in
            // AutoBindingMode.All, task holders. Otherwise task_variables is always set, while
            // variables and types are set only if non-empty. With a typeFilter, a type is also
            // exported when an exported variable or task variable uses its name. For example, if
            // the filters keep variable X of type "Motor" and reject every type, "Motor" is still
            // exported.
            var autoBindableVariableHolders = AutoBindingMode == AutoBindingMode.All ? Project.Items.OfType<IVariableBindingInfoService>() : Enumerable.Empty<IVariableBindingInfoService>();

            global_t globalData = null;
            if (Types.Any() || Variables.Any() || autoBindableVariableHolders.Any() || _commentedDataTypes.Count != 0 || _commentedVariables.Count != 0)
            {
                // Built only when a typeFilter is given. Otherwise the null-conditional Add calls
                // below do nothing. Names are matched case-sensitively.
                var addedTypes = typeFilter != null ? new HashSet<string>() : null;

                //first serialize all task variables from all tasks
                List<task_variables_t> tasks_xml = new List<task_variables_t>();
                // Every holder gets a task_variables_t, even one with no bound targets. Its arrays
                // then stay null and only taskName is set.
                foreach (IVariableBindingInfoService task in autoBindableVariableHolders)
                {
                    task_variables_t task_xml = new task_variables_t();
                    task_xml.taskName = (task as IProjectItem).DisplayName;
                    List<object> task_variables = new List<object>();
                    List<itemsChoiceType_t> task_variables_itemsChoiceTypes = new List<itemsChoiceType_t>();
                    var serializeList = GetTaskVariablesGlobalData(task.GetBindingTargets());
                    task_variables.AddRange(serializeList);
                    foreach(var t in serializeList)
                    {
                        task_variables_itemsChoiceTypes.Add(itemsChoiceType_t.task_variable);
                        addedTypes?.Add(t.type);
                    }

                    if (task_variables.Any())
                    {
                        task_xml.task_variables = task_variables.ToArray();
                        task_xml.taskVariablesElementName = task_variables_itemsChoiceTypes.ToArray();
                    }
                    tasks_xml.Add(task_xml);
                }

                // Always created at this point, because the outer condition has already passed.
                if (globalData == null) globalData = new global_t();
                globalData.task_variables = tasks_xml.ToArray();

                //now serialize global user variables
                var gvars = new List<object>();
                var gvars_itemsChoiceTypes = new List<itemsChoiceType_t>();
                foreach (var v in _variables)
                {
                    // gvars and gvars_itemsChoiceTypes grow together, so each object's element
                    // name sits at the same index, which the serializer uses to tell a variable
                    // from a comment.
                    if (variableFilter == null || variableFilter(v, itemsChoiceType_t.variable))
                    {
                        gvars.Add(v.ToGlobalData());
                        gvars_itemsChoiceTypes.Add(itemsChoiceType_t.variable);
                        addedTypes?.Add(v.Type);
                    }
                }

                // Comment sections are written only in an unfiltered export, after all variables.
                if (variableFilter == null)
                {
                    foreach (var v in _commentedVariables)
                    {
                        gvars.Add(new commentSection_t() { text = v.Text });
                        gvars_itemsChoiceTypes.Add(itemsChoiceType_t.comment);
                    }
                }
                if (gvars.Any())
                {
                    if (globalData == null) globalData = new global_t();
                    globalData.variables = new variables_t()
                    {
                        variables = gvars.ToArray(),
                        variablesElementName = gvars_itemsChoiceTypes.ToArray()
                    };
                }
                //serialize types
                var types = new List<object>();
                var types_itemsChoiceTypes = new List<itemsChoiceType_t>();

                // The same index pairing applies to types and types_itemsChoiceTypes. With a
                // typeFilter, a type is kept if the filter accepts it or its name is in
                // addedTypes.
                foreach (var t in _dataTypes)
                {
                    // we always need to include types used by variables
                    //  on topo changes this can happen (very unlikely)
                    //  see FT#10458
                    if (typeFilter == null || addedTypes.Contains(t.Name) || typeFilter(t, itemsChoiceType_t.type))
                    {
                        types.Add(t.ToGlobalData());
                        types_itemsChoiceTypes.Add(itemsChoiceType_t.type);
                    }
                }

                if (typeFilter == null)
                {
                    foreach (var t in _commentedDataTypes)
                    {
                        types.Add(new commentSection_t() { text = t.Text });
                        types_itemsChoiceTypes.Add(itemsChoiceType_t.comment);
                    }
                }

                if (types.Any())
                {
                    if (globalData == null) globalData = new global_t();
                    globalData.types = new types_t()
                    {
                        types = types.ToArray(),
                        typesElementName = types_itemsChoiceTypes.ToArray()
                    };
                }
            }
            return globalData;
        }

        /// <summary>
        /// Returns a sorted copy. The order of _dataTypes is not changed.
        /// </summary>
        public IEnumerable<DataType> SortDataTypesByReferences()
        {
            List<DataType> dataTypes = _dataTypes.ToList();
            dataTypes.Sort(CompareTypesByReferences);
            return dataTypes;
        }
        /// <summary>
        /// Sorts by dependency count, smallest first, then by DisplayName with the culture-aware
        /// string CompareTo. Each count starts from an emptied stack. Example: A with count 0 comes
        /// before B with count 2, and ties are ordered by name. A null b compares as 1. a is used
        /// without a null check.
        /// </summary>
        private static int CompareTypesByReferences(DataType a, DataType b)
        {
            if (b != null)
            {
                Stack<DataType> stack = new Stack<DataType>();
                stack.Clear();
                int dependencyCountA = a.CalculateDependencyCount(stack);
                stack.Clear();
                int dependencyCountB = b.CalculateDependencyCount(stack);

                // Sort by dependency count, then by name
                if (dependencyCountA != dependencyCountB)
                    return dependencyCountA.CompareTo(dependencyCountB);
                // The counts are equal at this point, so the name decides the order.
                return a.DisplayName.CompareTo(b.DisplayName);
            }
            return 1;
        }

        // GLOBAL_DATA monitoring
        // ----------------------

        private void RaiseGlobalDataChanged(ModificationType modificationType, ChangedItemType ct, string itemName, string oldName = null)
        {
            // Every editor change passes through here. It marks the data modified (invalidating
            // bindings on the first change), revalidates all data, then raises the event. Nothing
            // is saved here. Saving happens when an editor is disposed or SaveGlobalData is
            // called.
            IsModified = true;
            ValidateGlobalData();
            GlobalDataChanged?.Invoke(this, new DataSavedEventArgs(modificationType, ct, itemName, oldName));
        }

        /// <summary>
        /// The aliases share values with the base members: Insert and Added equal Add, Deleted and
        /// MOD_DELETE equal Delete, Modified and MOD_NAME equal Update, MOD_DEFINITION and
        /// MOD_DEFINITIONLIST equal Replace. A switch therefore cannot tell aliases apart, and
        /// ToString on such a value may print any of its names.
        /// </summary>
        public enum ModificationType { Add, Update, Delete, Replace, None, AddOrUpdate,
            // the API access view's: the whole list reset (no item named) and a variables container added or removed (this build's own values)
            Reset, StateChanged,
            // the IEC plug-in's names for the kinds above
            Insert = Add, Added = Add, Deleted = Delete, Modified = Update,
            MOD_NAME = Update, MOD_DELETE = Delete, MOD_DEFINITION = Replace, MOD_DEFINITIONLIST = Replace };
        /// <summary>
        /// Types is 1 and Variables is 2, and the other names are aliases of these. No member has
        /// the value 0, so default(ChangedItemType) has no name.
        /// </summary>
        public enum ChangedItemType { Types = 1, Variables, TaskVariables = Variables, DataType = Types, Variable = Variables };

        /// <summary>
        /// OldItemName is set only when the caller passes one, which in the shown code happens for
        /// renames, variable updates and type replacement. Otherwise it is null.
        /// </summary>
        public class DataSavedEventArgs : EventArgs
        {
            public DataSavedEventArgs(ModificationType modificationType, ChangedItemType ct, string itemName)
            {
                ModificationType = modificationType;
                ChangedType = ct;
                ItemName = itemName;
            }
            public DataSavedEventArgs(ModificationType modificationType, ChangedItemType ct, string itemName, string oldName)
                : this(modificationType, ct, itemName)
            {
                OldItemName = oldName;
            }
            public string ItemName { get; }
            public string OldItemName { get; }
            public ChangedItemType ChangedType { get; }
            public ModificationType ModificationType { get; }
        }

        public event EventHandler<DataSavedEventArgs> GlobalDataChanged;

        /// <summary>
        /// Raised by SaveGlobalData when empty data removes the item, and by both editors'
        /// ImportExecuted.
        /// </summary>
        public void RaiseGlobalDataReset()
        {
            GlobalDataReset?.Invoke(this, new EventArgs());
        }
        public event EventHandler<EventArgs> GlobalDataReset;
        public void RaiseGlobalDataSave()
        {
            GlobalDataSave?.Invoke(this, new EventArgs());
        }
        public event EventHandler<EventArgs> GlobalDataSave;

        /// <summary>
        /// Returns the live collection, not a copy. Take a snapshot (ToArray) before enumerating if
        /// the loop may add or remove types.
        /// </summary>
        public IEnumerable<DataType> Types
        {
            get { return _dataTypes; }
        }

        public IEnumerable<Variable> Variables
        {
            get { return _variables; }
        }

        /// <summary>
        /// Disposes a snapshot, so an editor that unregisters itself while being disposed does not
        /// break the loop. The list is emptied afterwards.
        /// </summary>
        public void CloseOpenEditors(UserCancelEventArgs args)
        {
            foreach (var editor in _editors.ToArray())
                editor.Dispose();
            _editors.Clear();
        }

        /// <summary>
        /// Duplicates are allowed. UnregisterEditor removes only the first matching entry.
        /// </summary>
        public void RegisterEditor(IDisposable editor)
        {
            _editors.Add(editor);
        }

        public void UnregisterEditor(IDisposable editor)
        {
            _editors.Remove(editor);
        }

        /// <summary>
        /// Each call returns a new editor. Disposing it saves global data, so callers should wrap
        /// it in using for changes to be persisted.
        /// </summary>
        public IVariableEditor CreateVariableEditor()
        {
            return new VariableEditor(this);
        }

        public IDataTypeEditor CreateDataTypeEditor()
        {
            return new DataTypeEditor(this);
        }

        /// <summary>
        /// Created once and then returned on every call.
        /// </summary>
        public ITypeCompletionList GetTypeCompletionList()
        {
            if (_cachedCompletionList == null)
                _cachedCompletionList = new TypeCompletionList(this);
            return _cachedCompletionList;
        }

        /// <summary>
        /// Takes the last variable in list order that has a Global binding and returns its Offset /
        /// BINDING_ELEMENT_SIZE + 1. Example: an offset of 40 gives 40 / 8 + 1 = 6. With no
        /// Global-bound variable the result is 0.
        /// </summary>
        public int NextFreeGlobalIndex
        {
            get
            {
                lock (_variables)
                {
                    var lastVariable = _variables.LastOrDefault(v => v.Binding != null && v.Binding.VariableBindingType == BindingType.Global);
                    return lastVariable == null ? 0 : (lastVariable.Offset / BINDING_ELEMENT_SIZE) + 1;
                }
            }
        }

        private void UpdateNextFreeGlobalIndex()
        {

        }

        /// <summary>
        /// Removes the variable, clears its binding and calls UpdateVariablesOffset while holding
        /// the lock, then raises the Delete event outside the lock, and only if something was
        /// removed. Unlike VariableEditor.DeleteVariable, it does not dispose the variable.
        /// </summary>
        private void RemoveVariable(Variable variable)
        {
            var removed = false;
            lock (_variables)
            {
                if (_variables.Remove(variable))
                {
                    removed = true;
                    variable.ClearBinding(true);
                    UpdateVariablesOffset(variable);
                    UpdateNextFreeGlobalIndex();
                }
            }
            if (removed)
            {
                RaiseGlobalDataChanged(ModificationType.Delete, ChangedItemType.Variables, variable.Name);
            }
        }

        /// <summary>
        /// Matches the type name exactly, with case. updateFromVariable is the last variable of the
        /// whole list. For [a, b:T, c, d:T, e], SkipWhile starts at b and LastOrDefault then gives
        /// e. A Delete event is raised for each removed variable after the lock is released.
        /// </summary>
        private void RemoveVariablesByType(string type)
        {
            List<Variable> varsToRemove = null;
            lock (_variables)
            {
                varsToRemove = _variables.Where(v => v.Type == type).ToList();
                Variable updateFromVariable = null;
                if (varsToRemove.Any())
                {
                    // Computed before anything is removed, while the first match is still in the
                    // list.
                    updateFromVariable = _variables.SkipWhile(v => v != varsToRemove.First()).LastOrDefault();
                }
                varsToRemove.ForEach(v =>
                {
                    _variables.Remove(v);
                    v.ClearBinding(true);
                });
                UpdateVariablesOffset(updateFromVariable);
            }
            varsToRemove.ForEach(v => RaiseGlobalDataChanged(ModificationType.Delete, ChangedItemType.Variables, v.Name));
        }

        /// <summary>
        /// A duplicate name, matched exactly, throws before anything is inserted. A variable
        /// without a binding gets a default Global binding after insertion and before the Add
        /// event, so handlers see it bound.
        /// </summary>
        private void AddVariable(Variable variable, int position)
        {
            List<string> removedNames = null;
            lock (_variables)
            {
                if (_variables.Any(item => item.Name == variable.Name))
                {
                    throw new ArgumentException(string.Format(Localizable.StrGlobalVariableWithNameExists, variable.Name));
                }
                // Positions outside [0, Count), such as -1 or Count, append the variable at the
                // end.
                if (0 <= position && position < _variables.Count)
                {
                    _variables.Insert(position, variable);
                }
                else
                {
                    _variables.Add(variable);
                }

                removedNames = UpdateVariablesOffset(variable);

            }

            if (variable.Binding == null)
            {
                var bf = VariableBindingFactory.GetFactoryFor(BindingType.Global, GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(variable.Controller, variable));
                bf.CreateBinding(bf.ProfileName, this).ApplyTo(variable);
            }

            //inform
            RaiseGlobalDataChanged(ModificationType.Add, ChangedItemType.Variables, variable.Name);
            removedNames.Remove(variable.Name);
            UpdateNextFreeGlobalIndex();
        }
        /// <summary>
        /// Returns -1 when the variable is not in the list.
        /// </summary>
        public int GetVariablePosition(Variable variable)
        {
            return _variables.IndexOf(variable);
        }

        /// <summary>
        /// Same insertion rules as AddVariable: an exact-name duplicate throws, and an out-of-range
        /// position appends. Name matching is case-sensitive here, while CheckNameForDuplicates
        /// ignores case.
        /// </summary>
        private void AddType(DataType type, int position)
        {
            lock (_dataTypes)
            {
                if (_dataTypes.Any(item => item.Name == type.Name))
                {
                    throw new ArgumentException(string.Format(Localizable.StrGlobalTypeWithNameExists, type.Name));
                }
                if (0 <= position && position < _dataTypes.Count)
                {
                    _dataTypes.Insert(position, type);
                }
                else
                {
                    _dataTypes.Add(type);
                }
            }

            //inform about the change
            RaiseGlobalDataChanged(ModificationType.Add, ChangedItemType.Types, type.Name);
        }

        public int GetTypePosition(DataType type)
        {
            return _dataTypes.IndexOf(type);
        }

        /// <summary>
        /// A type is flagged when a global variable uses its name, or else a task binding target
        /// does, or else another type depends on it. No flagged type returns true without asking.
        /// Otherwise the warning lists the flagged names, and any answer other than Yes returns
        /// false.
        /// </summary>
        public bool ConfirmDelete(IEnumerable<DataType> dataTypes)
        {
            var typesToDelete = new List<DataType>();
            var typeNamesToDelete = new List<string>();
            foreach(var dataType in dataTypes)
            {
                var variablesDependOn = new List<IBindingTarget>();
                var membersDependOn = new List<DataType>();

                variablesDependOn.AddRange(Variables.Where(v => v.Type == dataType.Name));
                if (variablesDependOn.Any())
                {
                    typesToDelete.Add(dataType);
                    typeNamesToDelete.Add(dataType.Name);
                    continue;
                }
                else
                {
                    variablesDependOn.AddRange(Project.Items.OfType<IVariableBindingInfoService>().SelectMany(v => v.GetBindingTargets()).Where(v => v.VariableType == dataType.Name));
                    if (variablesDependOn.Any())
                    {
                        typesToDelete.Add(dataType);
                        typeNamesToDelete.Add(dataType.Name);
                        continue;
                    }
                    else
                    {
                        membersDependOn.AddRange(Types.Where(t => t.DependsOn(dataType)));
                        if (membersDependOn.Any())
                        {
                            typesToDelete.Add(dataType);
                            typeNamesToDelete.Add(dataType.Name);
                            continue;
                        }
                    }
                }
            }

            // The dialog uses the main window as owner with Yes as the default button. Only an
            // explicit Yes confirms.
            if (typesToDelete.Any() && MPMessageBox.Show(MPMessageBox.Outlook.Warning, MPSingletons.MainWindow.Window, string.Format(Localizable.StrThereAreVariablesAndDataTypesThatDependOn, string.Join(", ",typeNamesToDelete)), Localizable.StrDoNotChangeAnyVariablesOrDependentMembers_MayCauseCompilationErrors_, Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.Yes) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                return false;

            return true;
        }

        /// <summary>
        /// Multiplies the comma-separated parts that parse as int and skips the others. Examples:
        /// "3,4" gives 12, "3,x" gives 3, "0" gives 0. Multiplication is unchecked, so very large
        /// dimensions can overflow.
        /// </summary>
        private int CalculateArraySize(string dimensions)
        {
            int arraySize = 1;
            foreach (string value in dimensions.Split(','))
            {
                int size = 1;
                if (int.TryParse(value, out size))
                {
                    arraySize *= size;
                }
            }
            return arraySize;
        }
        /// <summary>
        /// An empty type gives 0. A string-kind system type gives elements × string length × 8, so
        /// length "10" with dimensions "2" gives 160. Other system types give elements × 8, so
        /// "3,4" gives 96. A user type gives elements × its Size. An unknown type gives 8 whatever
        /// the dimensions.
        /// </summary>
        public int CalculateSizeInBytes(string type, string stringLength, string dimensions)
        {
            if (string.IsNullOrEmpty(type))
            {
                return 0;
            }
            int arraySize = string.IsNullOrEmpty(dimensions) ? 1 : CalculateArraySize(dimensions);

            ISystemDataType systemType = null;

            // System data types.
            // save last one to avoid iterating EXPS FT#13120
            if (_lastSystemDataType != null && _lastSystemDataType.IsMatchType(type))
                systemType = _lastSystemDataType;
            else
                systemType = SystemDataTypes.GetTypeByName(type);

            // A matched system type is remembered, so repeated calls with the same type skip the
            // SystemDataTypes lookup.
            if (systemType != null)
            {
                _lastSystemDataType = systemType;
                // int.Parse throws when stringLength is missing or not a number, so string
                // variables must carry a numeric length.
                if (systemType == SystemDataTypes.String)
                {
                    return arraySize * int.Parse(stringLength) * BINDING_ELEMENT_SIZE;
                }
                return arraySize * BINDING_ELEMENT_SIZE;
            }

            // User defined data types.
            var dataType = (from t in Types where string.Compare(t.Name, type, true) == 0 select t).FirstOrDefault();
            // User types are matched ignoring case, and the first match wins.
            if (dataType != null)
            {
                return arraySize * dataType.Size;
            }
            return BINDING_ELEMENT_SIZE;
        }

        /// <summary>
        /// Size in bytes of one binding element. It is used per element in CalculateSizeInBytes and
        /// as the divisor in NextFreeGlobalIndex.
        /// </summary>
        public const int BINDING_ELEMENT_SIZE = 8;

        /// <summary>
        /// Shared by all CalculateSizeInBytes calls on this instance.
        /// </summary>
        private ISystemDataType _lastSystemDataType = null;

        /// <summary>
        /// Only collects the names of the variables after startFrom, in list order. Nothing is
        /// modified. A null or absent startFrom gives IndexOf -1, so the scan starts at 0 and all
        /// names are returned.
        /// </summary>
        private List<string> UpdateVariablesOffset(Variable startFrom)
        {
            // Collect names of the variables positioned after the given one
            List<string> returnVal = new List<string>();
            int afterIndex = _variables.IndexOf(startFrom) + 1;
            for (int i = afterIndex; i < _variables.Count; i++)
            {
                Variable variable = _variables[i];
                returnVal.Add(variable.Name);
            }
            return returnVal;
        }

        /// <summary>
        /// Static, so shared by every manager and project in the process, and keyed by base name.
        /// </summary>
        private static Dictionary<string, uint> _startIndeces = new Dictionary<string, uint>();
        /// <summary>
        /// Returns baseName unchanged when it is free, without touching the stored index. Otherwise
        /// it tries suffixes from the stored index, where 0 means the bare name, and stores one
        /// past the name it returns. Example: with "Var" and "Var1" taken and nothing stored, it
        /// returns "Var2" and stores 3. The next call starts at "Var3", even if "Var2" has been
        /// freed since.
        /// </summary>
        public static string GenerateUniqueName(string baseName, IEnumerable<IGlobalItem> collectionToCheck, IProject project)
        {
            //Save start index string, that way next time we will start with the stored index
            uint startIndex = 0;
            if (_startIndeces.ContainsKey(baseName))
                startIndex = _startIndeces[baseName];

            bool nameAlreadyUsed = CheckNameForDuplicates(baseName, collectionToCheck, project);
            if (!nameAlreadyUsed)
                return baseName;

            string uniqueName = string.Empty;
            do
            {
                // We will start with preferred start index if possible
                uniqueName = startIndex == 0 ? baseName : string.Format("{0}{1}", baseName, startIndex);
                startIndex++;

                // See if variable name is used
                nameAlreadyUsed = CheckNameForDuplicates(uniqueName, collectionToCheck, project);
            }
            while (nameAlreadyUsed);

            // Stored only when a suffixed name had to be searched for.
            _startIndeces[baseName] = startIndex;
            return uniqueName;
        }
        /// <summary>
        /// A name matches ignoring case, at any depth of Members that are IGlobalItem, or through
        /// any project item's FindName. The first hit returns true.
        /// </summary>
        public static bool CheckNameForDuplicates(string nameToCheck, IEnumerable<IGlobalItem> collectionToCheck, IProject project)
        {
            if (collectionToCheck.Any(dt => string.Equals(dt.Name, nameToCheck, StringComparison.OrdinalIgnoreCase)))
                return true;
            // The recursive call passes the same project, so the project-item scan also runs at
            // every nested level.
            foreach (var group in collectionToCheck)
            {
                if (group.Members != null)
                {
                    var members = group.Members.OfType<IGlobalItem>();
                    if (CheckNameForDuplicates(nameToCheck, members, project))
                        return true;
                }
            }

            if (project != null)
            {
                foreach (var item in project.Items)
                {
                    if (item.FindName(nameToCheck) != null)
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks run in this order and the first failure sets error: empty, duplicate (only when a
        /// collection is given), then naming rule. A valid name leaves error empty.
        /// </summary>
        public static bool ValidateNewName(string nameToCheck, IEnumerable<IGlobalItem> collectionToCheck, IProject project, bool allowNonASCIICharacters, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrEmpty(nameToCheck))
            {
                error = Localizable.StrNameCanNotBeEmpty_;
                return false;
            }
            else if (collectionToCheck != null && CheckNameForDuplicates(nameToCheck, collectionToCheck, project))
            {
                error = Localizable.StrNameIsAlreadyInUse_;
                return false;
            }
            else if (!ProjectItemNameChecker.IsNameOK(nameToCheck, allowNonASCIICharacters))
            {
                error = Localizable.StrThisIsNotAValidName_ItShouldBeginByALetterOrAnUnderscore_quot_Quot_Mark_FollowedByLetters_DigitsOrUnderscoreMarks_;
                return false;
            }
            return true;
        }

        // A reserved word (a name in the controller's token table) is refused unless allowed.
        public static bool ValidateNewName(string nameToCheck, IEnumerable<IGlobalItem> collectionToCheck, IProject project, bool allow_reserved_word_as_names, out string error, bool allowNonASCIICharacters = true)
        {
            // A five-argument call binds to the overload above, not to this one, because C#
            // prefers a candidate that needs no default parameters. This overload therefore runs
            // only when allowNonASCIICharacters is passed too, or when it is called by name.
            if (!ValidateNewName(nameToCheck, collectionToCheck, project, allowNonASCIICharacters, out error))
                return false;
            // The name is refused when it equals a controller token, ignoring case. With no
            // project, controller or token table the comparison is not true, so the name is
            // accepted.
            if (allow_reserved_word_as_names || project?.Controller?.TokenTable?.Tokens.Any(t => string.Equals(t._name, nameToCheck, StringComparison.OrdinalIgnoreCase)) != true)
                return true;
            error = Localizable.StrNameDoesNotConform;
            return false;
        }

        // The function-argument form: the name must also be read back whole as an argument name ("name AS type").
        public static bool ValidateNewName(string nameToCheck, IEnumerable<IGlobalItem> collectionToCheck, IProject project, bool validateForFunctionArgument, out string error, bool allowNonASCIICharacters = true, bool allow_reserved_word_as_names = true)
        {
            // This call has six arguments and so binds to the reserved-word overload, which
            // matches without using defaults.
            if (!ValidateNewName(nameToCheck, collectionToCheck, project, allow_reserved_word_as_names, out error, allowNonASCIICharacters))
                return false;
            // Appends " AS INTEGER" and requires the regex's var_name group to give back exactly
            // the whole name. Example: "abc" passes only if "abc AS INTEGER" yields var_name
            // "abc".
            if (!validateForFunctionArgument || Parser_BAS.RegexFunctionArgument.Match(nameToCheck + " AS INTEGER").Groups["var_name"].Value == nameToCheck)
                return true;
            error = Localizable.StrThisIsNotAValidName_ItShouldBeginByALetterOrAnUnderscore_quot_Quot_Mark_FollowedByLetters_DigitsOrUnderscoreMarks_;
            return false;
        }

        //with length rule
        public static bool ValidateNewTypeName(string nameToCheck, IEnumerable<IGlobalItem> collectionToCheck, IProject project, bool allowNonASCIICharacters, out string error)
        {
            // The length check comes first and reads Length without a null check. An empty name
            // passes it and then fails the emptiness check in ValidateNewName.
            error = string.Empty;
            if (nameToCheck.Length > MAX_TYPE_NAME_LENGTH)
            {
                error = string.Format(Localizable.StrVariableNameIsLongerThan_0_Chars, MAX_TYPE_NAME_LENGTH);
                return false;
            }
            return ValidateNewName(nameToCheck, collectionToCheck, project, allowNonASCIICharacters, out error);
        }

        /// <summary>
        /// The incoming data is loaded into a prototype manager with no project, so it is parsed
        /// through the same LoadGlobalData path. Types and variables are paired with existing ones
        /// by exact name. A variable whose type's merge was cancelled is also set to Cancel when it
        /// already exists here. Types come first in the returned list, then variables.
        /// </summary>
        public List<MergeItem> PrepareMerge(global_t toMerge)
        {
            GlobalDataManager prototype = new GlobalDataManager(null);
            prototype.LoadGlobalData(toMerge);

            var cancelList = new HashSet<string>();
            var mergeVariables = new List<MergeItem>();
            //Types
            if (toMerge.types != null)
                foreach (var t in prototype.Types)
                {
                    var dest = Types.FirstOrDefault(x => x.Name == t.Name);
                    var typeMergeItem = new TypeMergeItem(t, dest);
                    mergeVariables.Add(typeMergeItem);
                    if (typeMergeItem.SelectedAction == MergeItem.Action.Cancel)
                        cancelList.Add(t.Name);
                }

            //Variables
            if (toMerge.variables != null)
                foreach (var v in prototype.Variables)
                {
                    var dest = Variables.FirstOrDefault(x => x.Name == v.Name);
                    var varMergeItem = new VariableMergeItem(v, dest);
                    mergeVariables.Add(varMergeItem);
                    if (dest != null && cancelList.Contains(v.Type))
                    {
                        varMergeItem.SelectedAction = MergeItem.Action.Cancel;
                        varMergeItem.ConflictMsg = string.Format(Localizable.StrTypeDefinitionDiffer_0_, dest.Name);
                    }
                }

            return mergeVariables;
        }

        /// <summary>
        /// Types are applied first, then variables, and disposing each editor saves. Only items set
        /// to OverwriteDest are applied, because IsOmitted is false when CanBeOmitted is false. New
        /// types are appended through AddDataType and existing ones replaced by name. New variables
        /// are appended and existing ones updated in place.
        /// </summary>
        public void Merge(List<MergeItem> source)
        {
            //Do types first:
            using (var de = new DataTypeEditor(this))
            {
                foreach (var item in source.OfType<TypeMergeItem>())
                {
                    if (!item.IsOmitted && item.SelectedAction != MergeItem.Action.KeepDest && item.SelectedAction == MergeItem.Action.OverwriteDest)
                    {
                        if (item.Dest == null)
                        {
                            de.AddDataType(item.Src);
                        }
                        else
                        {
                            //Overwrite
                            de.Replace(item.Dest.Name, item.Src.ToGlobalData());
                        }
                    }
                }
            }
            //then variables
            using (var ve = new VariableEditor(this))
            {
                foreach (var item in source.OfType<VariableMergeItem>())
                {
                    if (!item.IsOmitted && item.SelectedAction != MergeItem.Action.KeepDest && item.SelectedAction == MergeItem.Action.OverwriteDest)
                    {
                        if (item.Dst == null)
                        {
                            ve.CreateVariable(item.Src.ToGlobalData(), -1);
                        }
                        else
                        {
                            //Overwrite
                            ve.UpdateVariable(item.Dst.Name, item.Src.ToGlobalData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One merge decision per type or variable, shown to the user through ICompatibilityIssue.
        /// ConflictMsg is also used as the Description.
        /// </summary>
        public class MergeItem : NotifyPropertyChangedBase, ICompatibilityIssue
        {
            public enum Action { OverwriteDest, KeepDest, Cancel }
            /// <summary>
            /// The value is always stored, but ResolveAction text is set and PropertyChanged raised
            /// only while ResolveAction is still empty. In practice that is the constructor's
            /// assignment. Later changes update the value without notification and keep the first
            /// ResolveAction text.
            /// </summary>
            public Action SelectedAction
            {
                get => _selectedAction;
                set
                {
                    if (_selectedAction != value)
                        _selectedAction = value;
                    if (string.IsNullOrEmpty(ResolveAction))
                    {
                        switch (_selectedAction)
                        {
                            case Action.OverwriteDest:  ResolveAction = Localizable.StrReplaceExisting; break;
                            case Action.KeepDest:       ResolveAction = Localizable.StrKeepExisting; break;
                            case Action.Cancel:         ResolveAction = Localizable.StrCancel; break;
                        }
                        NotifyPropertyChanged(nameof(SelectedAction));
                    }
                }
            }
            /// <summary>
            /// KeepDest until a constructor sets a computed action.
            /// </summary>
            Action _selectedAction = Action.KeepDest;

            string _conflictMsg;
            public string ConflictMsg
            {
                get => _conflictMsg;
                set
                {
                    if (_conflictMsg != value)
                    {
                        _conflictMsg = value;
                        NotifyPropertyChanged(nameof(ConflictMsg));
                    }
                }
            }


            bool _isOmitted;
            /// <summary>
            /// The getter combines the stored flag with CanBeOmitted, which is false, so it returns
            /// false whatever was set.
            /// </summary>
            public bool IsOmitted
            {
                get => CanBeOmitted && _isOmitted;
                set
                {
                    if (_isOmitted != value)
                    {
                        _isOmitted = value;
                        NotifyPropertyChanged(nameof(IsOmitted));
                    }
                }
            }
            public bool CanBeOmitted => false;

            public string Description => ConflictMsg;
            public string ResolveAction { get; set; }
            /// <summary>
            /// Throws NotSupportedException. Conflicts are resolved through SelectedAction and
            /// Merge instead.
            /// </summary>
            public void Resolve()
            {
                throw new NotSupportedException();
            }

            bool _isIssue;
            public bool IsIssue
            {
                get => _isIssue;
                set
                {
                    if (_isIssue != value)
                    {
                        _isIssue = value;
                        NotifyPropertyChanged(nameof(IsIssue));
                    }
                }
            }
        }
        /// <summary>
        /// With no existing type, the action is OverwriteDest and the item is not an issue.
        /// Otherwise the first mismatch among name, Size, HasMembers and the member classes sets
        /// Cancel. If none is found, an Id or Comment difference sets KeepDest with a message. No
        /// difference at all leaves the action null, which gives KeepDest with IsIssue false.
        /// </summary>
        public class TypeMergeItem : MergeItem
        {
            public DataType Src { get; private set; }
            public DataType Dest { get; private set; }
            public TypeMergeItem(DataType src, DataType dest)
            {
                Src = src ?? throw new ArgumentNullException("src");
                Dest = dest;
                Action? action = null;

                if (dest != null)
                {
                    if (src.Name != dest.Name)
                    {
                        ConflictMsg = string.Format(Localizable.StrTypeMismatch_0_Vs_1_, src.Name, dest.Name);
                        action = Action.Cancel;
                    }
                    else if (src.Size != dest.Size)
                    {
                        ConflictMsg = string.Format(Localizable.StrSizeMismatchFor0_1_Vs_2_, src.Name, src.Size, dest.Size);
                        action = Action.Cancel;
                    }
                    else if (src.HasMembers != dest.HasMembers)
                    {
                        ConflictMsg = Localizable.StrMembersMismatch;
                        action = Action.Cancel;
                    }
                    else if (src.HasMembers)
                    {
                        var enumSrc = src.Members.GetEnumerator();
                        var enumDest = dest.Members.GetEnumerator();
                        // The single & advances both enumerators on every pass, so the loop stops
                        // at the shorter member list. Extra members are not compared.
                        while (enumSrc.MoveNext() & enumDest.MoveNext())
                        {
                            if (!compareMember(enumSrc.Current, enumDest.Current, out var error, out var action2))
                            {
                                ConflictMsg = error;
                                if (action2 == Action.Cancel)
                                {
                                    action = Action.Cancel;
                                    break;
                                }
                                else if (action2 == Action.OverwriteDest)
                                    action = Action.OverwriteDest;
                                else
                                {
                                    action = Action.Cancel;
                                    break;
                                }
                            }
                        }
                    }
                    // This check runs only when the members raised no structural conflict, so a
                    // differing Id or comment never overrides Cancel.
                    if (!action.HasValue || action.Value == Action.KeepDest)
                    {//check id and comment. Doing this afte we check the members structure to exclude exiting action
                        if (src.Id != dest.Id)
                        {
                            ConflictMsg = string.Format(Localizable.StrTypeIdMismatchFor0, src.Name);
                            action = Action.KeepDest;
                        }
                        else if(src.Comment !=dest.Comment)
                        {
                            ConflictMsg = string.Format(Localizable.StrCommentMismatchFor0_1_Vs_2_, src.Name, src.Comment, dest.Comment);
                            action = Action.KeepDest;
                        }
                    }
                    IsIssue = action.HasValue;
                }
                else
                {
                    action = Action.OverwriteDest;
                    IsIssue = false;
                }
                SelectedAction = action.HasValue ? action.Value : Action.KeepDest;
            }

            /// <summary>
            /// Compares only the runtime classes of the two members. The message shows them with
            /// ToString.
            /// </summary>
            private bool compareMember(object member1, object member2, out string error, out Action action)
            {
                if (member1.GetType() != member2.GetType())
                {
                    error = string.Format(Localizable.StrMemberMismatch_0_Vs_1_, member1, member2);
                    action = Action.Cancel;
                    return false;
                }
                else
                {
                    error = null;
                    action = Action.KeepDest;
                    return true;
                }
            }
        }

        /// <summary>
        /// The two constructors run the same steps. PrepareMerge passes Variable instances, so it
        /// uses the first one, whose Compare also checks offset and size.
        /// </summary>
        public class VariableMergeItem : MergeItem
        {
            public BaseVariable Src { get; private set; }
            public BaseVariable Dst { get; private set; }

            public VariableMergeItem(Variable src, Variable dst)
            {
                Src = src ?? throw new ArgumentNullException("src");
                Dst = dst;

                string conflictMsg = null;
                Action? action = null;

                if (dst != null)
                {
                    action = Compare(src, dst, out conflictMsg);
                    IsIssue = action.HasValue;
                    ConflictMsg = conflictMsg;
                }
                else
                {
                    action = Action.OverwriteDest;
                    IsIssue = false;
                }
                SelectedAction = action.HasValue ? action.Value : Action.KeepDest;
            }
            public VariableMergeItem(BaseVariable src, BaseVariable dst)
            {
                Src = src ?? throw new ArgumentNullException("src");
                Dst = dst;

                string conflictMsg = null;
                Action? action = null;

                if (dst != null)
                {
                    action = Compare(src, dst, out conflictMsg);
                    IsIssue = action.HasValue;
                    ConflictMsg = conflictMsg;
                }
                else
                {
                    action = Action.OverwriteDest;
                    IsIssue = false;
                }
                SelectedAction = action.HasValue ? action.Value : Action.KeepDest;
            }
            /// <summary>
            /// Offset is checked first, then SizeInBytes, and either mismatch gives Cancel. Only
            /// when both match are the remaining fields compared.
            /// </summary>
            public static Action? Compare(Variable v1, Variable v2, out string conflictMsg)
            {
                Action? action = null;
                if (v1.Offset != v2.Offset)
                {
                    conflictMsg = string.Format(Localizable.StrOffsetMismatchFor0_1_Vs_2_, v1.Name, v1.Offset, v2.Offset);
                    action = Action.Cancel;
                }
                else if (v1.SizeInBytes != v2.SizeInBytes)
                {
                    conflictMsg = string.Format(Localizable.StrSizeMismatchFor0_1_Vs_2_, v1.Name, v1.SizeInBytes, v2.SizeInBytes);
                    action = Action.Cancel;
                }
                else
                {
                    action = Compare((BaseVariable)v1, (BaseVariable)v2, out conflictMsg);
                }

                return action;
            }
            //Compares att all except offsets
            public static Action? Compare(BaseVariable v1, BaseVariable v2, out string conflictMsg)
            {
                // Fields are checked in a fixed order: name, type, dimensions, string length,
                // serialized binding, initial value, read-only, member presence, then each member
                // pair. The first mismatch gives Cancel. With no such mismatch, a differing
                // comment gives KeepDest, and identical variables return null.
                Action? action = null;
                conflictMsg = null;
                if (v1.Name != v2.Name)
                {
                    conflictMsg = string.Format(Localizable.StrNameMismatch_0_Vs_1_, v1.Name, v2.Name);
                    action = Action.Cancel;
                }
                else if (v1.Type != v2.Type)
                {
                    conflictMsg = string.Format(Localizable.StrTypeMismatchFor0_1_Vs_2_, v1.Name, v1.Type, v2.Type);
                    action = Action.Cancel;
                }
                else if (v1.Dimensions != v2.Dimensions)
                {
                    conflictMsg = string.Format(Localizable.StrDimensionsMismatchFor0_1_Vs_2_, v1.Name, v1.Dimensions, v2.Dimensions);
                    action = Action.Cancel;
                }
                else if (v1.StringLength != v2.StringLength)
                {
                    conflictMsg = string.Format(Localizable.StrStringLengthMismatchFor0_1_Vs_2_, v1.Name, v1.StringLength, v2.StringLength);
                    action = Action.Cancel;
                }
                else if (v1.Binding?.ToGlobalData() != v2.Binding?.ToGlobalData())
                {
                    conflictMsg = string.Format(Localizable.StrBindingMismatchFor0_1_Vs_2_, v1.Name, v1.Binding?.ToGlobalData(), v2.Binding?.ToGlobalData());
                    action = Action.Cancel;
                }
                else if (v1.InitialValue != v2.InitialValue)
                {
                    conflictMsg = string.Format(Localizable.StrInitialValueMismatchFor0_1_Vs_2_, v1.Name, v1.InitialValue, v2.InitialValue);
                    action = Action.Cancel;
                }
                else if (v1.IsReadOnly != v2.IsReadOnly)
                {
                    conflictMsg = string.Format(Localizable.StrRead_onlyTypeMismatchFor0_1_Vs_2_, v1.Name, v1.IsReadOnly, v2.IsReadOnly);
                    action = Action.Cancel;
                }
                else if (v1.HasMembers != v2.HasMembers)
                {
                    conflictMsg = Localizable.StrMembersMismatch;
                    action = Action.Cancel;
                }
                else if (v1.HasMembers)
                {
                    var enumSrc = v1.Members.GetEnumerator();
                    var enumDest = v2.Members.GetEnumerator();
                    // Members are compared pairwise until the shorter list ends. A pair that
                    // differs only in comment returns KeepDest, is accepted, and leaves that
                    // member's message in conflictMsg unless the outer comment check replaces it.
                    while (enumSrc.MoveNext() & enumDest.MoveNext())
                    {
                        var member1 = enumSrc.Current as BaseVariable;
                        var member2 = enumDest.Current as BaseVariable;
                        action = Compare(member1, member2, out conflictMsg);
                        // Identical members return null and are accepted like KeepDest.
                        if (action.HasValue && action != Action.KeepDest)
                        {
                            action = Action.Cancel;
                            conflictMsg = string.Format(Localizable.StrMemberMismatchFor0_1_Vs_2_, v1.Name, member1.Name, member2.Name);
                            break;
                        }
                    }
                }
                // Reached only when there is no structural conflict, so a comment difference can
                // only turn a null or KeepDest result into KeepDest.
                if (!action.HasValue || action.Value == Action.KeepDest)
                {//check comment. Doing this afte we check the members structure to exclude exiting action
                    if (v1.Comment != v2.Comment)
                    {
                        conflictMsg = string.Format(Localizable.StrCommentMismatchFor0_1_Vs_2_, v1.Name, v1.Comment, v2.Comment);
                        action = Action.KeepDest;
                    }
                }
                return action;
            }
        }

        /// <summary>
        /// Shared rename check for both editors. Non-ASCII characters are allowed, and the rename
        /// dialog shows a tooltip when a name fails.
        /// </summary>
        private abstract class EditorBase
        {
            protected virtual bool ValidateItemName(RenameDlg sender, string name)
            {
                bool nameOk = ProjectItemNameChecker.IsNameOK(name, true);
                if (!nameOk)
                    sender.ShowNameProblemTooltip(Localizable.StrNameDoesNotConform);
                return nameOk;
            }
        }

        /// <summary>
        /// Works on the manager until Dispose, which saves and then drops the reference, so an
        /// editor must not be used after being disposed.
        /// </summary>
        private class VariableEditor : EditorBase, IVariableEditor, IDisposable
        {
            GlobalDataManager _manager;

            public VariableEditor(GlobalDataManager manager)
            {
                _manager = manager;
            }

            /// <summary>
            /// The variable is appended. AddVariable throws on a duplicate name and gives it a
            /// default Global binding.
            /// </summary>
            public Variable CreateVariable(string name, string dataType)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new variables while programs are running.");

                var variable = new Variable(_manager, true) { Name = name, Type = dataType };
                _manager.AddVariable(variable, -1);
                return variable;
            }

            /// <summary>
            /// The variable is filled from data before AddVariable, so a binding read from data is
            /// kept and no default is created.
            /// </summary>
            public Variable CreateVariable(baseVariable_t data, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new variables while programs are running.");

                // create a new variable (task or global)
                var variable = new Variable(_manager, true);
                variable.FromGlobalData(data);
                _manager.AddVariable(variable, position);
                return variable;
            }

            public int GetVariablePosition(Variable variable)
            {
                return _manager.GetVariablePosition(variable);
            }

            public Variable FindVariableByName(string name)
            {
                return _manager.Variables.FirstOrDefault(item => item.Name == name);
            }

            /// <summary>
            /// The variable is found by its old name. Unknown names do nothing and raise no event.
            /// Only the fields assigned below are copied from data. The event carries both the new
            /// and the old name.
            /// </summary>
            public void UpdateVariable(string name, baseVariable_t data)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not update variables while programs are running.");

                var variable = FindVariableByName(name);
                if (variable != null)
                {
                    variable.Name = data.name;
                    variable.Type = data.type;
                    // A uint is always formatted, so a string_length of 0 becomes "0" rather than
                    // empty.
                    variable.StringLength = data.string_length.ToString();
                    variable.Dimensions = data.dimensions;
                    variable.IsRetain = data.retain;
                    variable.APIAccess = data.api_access;
                    variable.Comment = data.comment;
                    variable.IsReadOnly = data.is_read_only;
                    _manager.UpdateVariablesOffset(variable);

                    _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name, name);
                }
            }

            /// <summary>
            /// Looks the name up exactly and does nothing when no variable has it.
            /// </summary>
            public void DeleteVariable(string name)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not delete variables while programs are running.");

                var variable = _manager._variables.FirstOrDefault(item => item.Name == name);
                if (variable != null)
                    DeleteVariable(variable);
            }

            /// <summary>
            /// With no newName the rename dialog is shown, and its check enforces the naming rule
            /// and a unique name. A newName passed in skips that check. If ReinitializeMembers or
            /// an event handler throws, the old name is restored and the exception rethrown with
            /// its stack.
            /// </summary>
            public bool RenameVariable(Variable variable, string oldName, string newName = null)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not rename variables while programs are running.");


                if(newName==null)
                    newName = RenameDlg.ShowRenameDlg(MPSingletons.MainWindow as FrameworkElement, oldName, ValidateItemName, MPSingletons.MainWindow.AppTitle);
                var changed = newName != oldName;
                if (changed)
                {
                    variable.Name = newName;
                    try
                    {
                        variable.ReinitializeMembers();
                        _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, newName, oldName);
                    }
                    catch (Exception ex)
                    {
                        if (variable.Name != oldName)
                            variable.Name = oldName;
                        throw ex.PreserveStack();
                    }
                }

                return changed;
            }

            /// <summary>
            /// The Delete event is raised before removal, so handlers still find the variable in
            /// the list. It is then removed and disposed, and returned. Its binding is not cleared
            /// here.
            /// </summary>
            public Variable DeleteVariable(Variable variable)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not delete data types while programs are running.");


                if (variable != null)
                {
                    _manager.RaiseGlobalDataChanged(ModificationType.Delete, ChangedItemType.Variables, variable.Name);
                    _manager._variables.Remove(variable);
                    variable.Dispose();
                    return variable;
                }
                return null;
            }

            /// <summary>
            /// Only raises GlobalDataReset, so listeners reload the whole list. Nothing is saved.
            /// </summary>
            public void ImportExecuted()
            {
                _manager.RaiseGlobalDataReset();
            }

            /// <summary>
            /// The steps run in order: the type and string length are set first, members are
            /// rebuilt from them, and only then is the binding checked against the new size.
            /// </summary>
            public bool ChangeType(Variable variable, string newType, string newSize)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                variable.Type = newType;
                variable.StringLength = newSize;//otherwise it won't be updated
                variable.ReinitializeMembers();

                var bindingIndexes = BindingManager.CreateBindingIndexesCollection(
                    new List<IBindingTarget>() { variable });
                variable.CheckBinding(variable.Binding, variable.Controller, bindingIndexes);

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            public bool ChangeDimensions(Variable variable, string newDimensions)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify variable while programs are running.");

                variable.Dimensions = newDimensions;
                variable.ReinitializeMembers();

                var bindingIndexes = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { variable });
                variable.CheckBinding(variable.Binding, variable.Controller, bindingIndexes);

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            public bool ChangeInitialValue(Variable variable, string newValue)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify variables while programs are running.");

                variable.InitialValue = newValue;
                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            /// <summary>
            /// Toggles IsReadOnly instead of setting a given value.
            /// </summary>
            public bool ChangeAttribute(IGlobalItemWithTypeAndDimensionsAndAttribute variable)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                variable.IsReadOnly = !variable.IsReadOnly;
                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            public bool ChangeCommentVariable(IGlobalItem variable, string newComment)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify variable while programs are running.");

                variable.Comment = newComment;
                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            /// <summary>
            /// Re-checks the variable's current binding against its controller, then reports the
            /// update.
            /// </summary>
            public bool ChangeBinding(Variable variable, VariableBinding variableBinding)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify variable while programs are running.");

                var bindingIndexes = BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget>() { variable });
                variable.CheckBinding(variable.Binding, variable.Controller, bindingIndexes);

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            public bool ChangeRetain(Variable variable, bool newValue)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify variable while programs are running.");

                variable.IsRetain = newValue;
                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            public bool ChangeUnifiedAPIAccess(Variable variable, apiaccess_t newValue)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify variable while programs are running.");

                variable.APIAccess = newValue;
                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Variables, variable.Name);
                return true;
            }

            //These are Protected
            protected override bool ValidateItemName(RenameDlg sender, string name)
            {
                // After the shared naming rule, the new name must not be used by another variable,
                // compared exactly with case.
                bool nameOk = base.ValidateItemName(sender, name);
                if (nameOk)
                {
                    nameOk = FindVariableByName(name) == null;
                    if (!nameOk)
                        sender.ShowNameProblemTooltip(string.Format(Localizable.StrGlobalVariableWithNameExists, name));
                }
                return nameOk;
            }

            /// <summary>
            /// Saves without flushing to the controller. A second call does nothing because
            /// _manager is already null.
            /// </summary>
            public void Dispose()
            {
                if (_manager != null)
                {
                    _manager.SaveGlobalData();
                    _manager = null;
                }
            }
        }

        /// <summary>
        /// Type-side counterpart of VariableEditor, with the same lifetime: disposing it saves the
        /// manager's data once and detaches from it.
        /// </summary>
        private class DataTypeEditor : EditorBase, IDataTypeEditor, IDisposable
        {
            GlobalDataManager _manager;

            public DataTypeEditor(GlobalDataManager manager)
            {
                _manager = manager;
            }

            public void Dispose()
            {
                if (_manager != null)
                {
                    _manager.SaveGlobalData();
                    _manager = null;
                }
            }

            /// <summary>
            /// The class is chosen from the definition kind. Any other kind throws before anything
            /// is changed. The name argument replaces the one read from xmlType.
            /// </summary>
            public DataType CreateType(string name, type_t xmlType, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                DataType dataType = null;
                if (xmlType.Definition is structure_t)
                {
                    dataType = new DataTypeStructure(_manager);
                }
                else if (xmlType.Definition is union_t)
                {
                    dataType = new DataTypeUnion(_manager);
                }
                else if (xmlType.Definition is enumerated_t)
                {
                    dataType = new DataTypeEnum(_manager);
                }
                else if (xmlType.Definition is bitField_t)
                {
                    dataType = new DataTypeBitField(_manager);
                }
                else
                {
                    throw new ArgumentException("Unexpected type definition.");
                }
                dataType.FromGlobalData(xmlType);
                dataType.Name = name;

                _manager.AddType(dataType, position);
                return dataType;
            }

            public DataTypeStructure CreateStructure(string name, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeStructure(_manager) { Name = name };
                _manager.AddType(dataType, position);
                return dataType;
            }

            public DataTypeUnion CreateUnion(string name, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeUnion(_manager) { Name = name };
                _manager.AddType(dataType, position);
                return dataType;
            }

            public DataTypeStructure CreateStructure(string name, type_t typeInfo)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeStructure(_manager);
                dataType.FromGlobalData(typeInfo);
                dataType.Name = name;

                _manager.AddType(dataType, -1);
                return dataType;
            }

            public DataTypeUnion CreateUnion(string name, type_t typeInfo)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeUnion(_manager);
                dataType.FromGlobalData(typeInfo);
                dataType.Name = name;

                _manager.AddType(dataType, -1);
                return dataType;
            }

            /// <summary>
            /// A new enum starts with two members, "V1" and "V2".
            /// </summary>
            public DataTypeEnum CreateEnum(string name, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeEnum(_manager) { Name = name };
                dataType.AddMember("V1") ;
                dataType.AddMember("V2");

                _manager.AddType(dataType, position);
                return dataType;
            }

            public DataTypeEnum CreateEnum(string name, type_t typeInfo)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeEnum(_manager);
                dataType.FromGlobalData(typeInfo);
                dataType.Name = name;

                _manager.AddType(dataType, -1);
                return dataType;
            }

            /// <summary>
            /// Base is set to the first supported type, or null if there is none.
            /// </summary>
            public DataTypeBitField CreateBitField(string name, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeBitField(_manager) { Name = name };
                dataType.Base = dataType.SupportedTypes.FirstOrDefault();

                _manager.AddType(dataType, position);
                return dataType;
            }

            public DataTypeBitField CreateBitField(string name, type_t typeInfo)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                var dataType = new DataTypeBitField(_manager);
                dataType.FromGlobalData(typeInfo);
                dataType.Name = name;

                _manager.AddType(dataType, -1);
                return dataType;
            }

            /// <summary>
            /// Appends without the read-only check and without a duplicate-name check, unlike
            /// AddType. Merge uses it for types that do not exist yet.
            /// </summary>
            public DataType AddDataType(DataType dataType)
            {
                _manager._dataTypes.Add(dataType);
                //inform about the change
                _manager.RaiseGlobalDataChanged(ModificationType.Add, ChangedItemType.Types, dataType.Name);
                return dataType;

            }

            /// <summary>
            /// A null deleteDependsOn removes only the type and returns an empty dictionary. true
            /// removes the dependent members and variables, and false retypes them to "BOOL" with a
            /// note in their comment. The result maps each dependent type, serialized after the
            /// change, to the serialized members and variables taken before the change. A null
            /// dataType returns null.
            /// </summary>
            public IDictionary<type_t, List<baseMember_t>> DeleteDataType(DataType dataType, bool? deleteDependsOn)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not delete data types while programs are running.");


                if (dataType != null)
                {
                    var result = new Dictionary<type_t, List<baseMember_t>>();
                    if (deleteDependsOn.HasValue)
                    {

                        // The map also holds the deleted type itself, paired with the global
                        // variables that use it.
                        var membersDependOn = GetMembersDependOn(dataType);
                        foreach (var memberDependOn in membersDependOn)
                        {
                            List<baseMember_t> refsList = new List<baseMember_t>();
                            bool isReferenced = false;
                            foreach (var refMember in memberDependOn.Value)
                            {
                                isReferenced = true;
                                if (refMember is DataTypeMember referencedDataTypeMember)
                                {
                                    refsList.Add(referencedDataTypeMember.ToGlobalData());
                                    if (deleteDependsOn.Value == true)
                                    {
                                        memberDependOn.Key.RemoveMember(referencedDataTypeMember);
                                    }
                                    else
                                    {
                                        ((referencedDataTypeMember as DataTypeStructureMember).Type) = "BOOL";
                                        (referencedDataTypeMember as DataTypeStructureMember).DataType.ReinitializeDependOn();//otherwise won't update
                                        (referencedDataTypeMember as DataTypeStructureMember).Comment = Localizable.StrDeletedType_TypeChangedToBOOLAutomatically_;
                                    }
                                }
                                else if(refMember is Variable referencedVariable)
                                {
                                    refsList.Add(referencedVariable.ToGlobalData() as variable_t);
                                    if (deleteDependsOn.Value == true)
                                    {
                                        _manager.RemoveVariable(referencedVariable);
                                    }
                                    else
                                    {
                                        referencedVariable.Type = "BOOL";
                                        referencedVariable.ReinitializeMembers();
                                        referencedVariable.Comment = Localizable.StrDeletedType_TypeChangedToBOOLAutomatically_;
                                    }
                                }
                            }
                            // refsList was filled before each member or variable was changed,
                            // while the key is serialized afterwards, so it already reflects the
                            // removals or retyping.
                            result.Add(memberDependOn.Key.ToGlobalData(), refsList);
                            // Update events are raised only for entries that had references,
                            // including the deleted type when variables used it.
                            if (isReferenced)
                            {
                                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, memberDependOn.Key.Name);
                            }
                        }
                    }
                    // Removes any remaining variables of that exact type name. Ones already
                    // removed above are no longer in the list.
                    if (deleteDependsOn.HasValue && deleteDependsOn.Value == true)
                    {
                        //remove variables
                        _manager.RemoveVariablesByType(dataType.Name);
                    }
                    _manager._dataTypes.Remove(dataType);
                    dataType.Dispose();

                    _manager.RaiseGlobalDataChanged(ModificationType.Delete, ChangedItemType.Types, dataType.Name);
                    return result;
                }
                return null;
            }

            /// <summary>
            /// The replacement is parsed first. The old type, found ignoring case, is removed
            /// without being disposed, and the new one is appended at the end, so the type's
            /// position changes. The event carries the new name and the old name.
            /// </summary>
            public DataType Replace(string name, type_t type)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not create new data types while programs are running.");

                DataType other = DataType.FromGlobalData(_manager, type);
                DataType oldType = _manager._dataTypes.FirstOrDefault(item => string.Compare(item.Name, name, true) == 0);
                if (oldType != null)
                {
                    _manager._dataTypes.Remove(oldType);
                }
                _manager._dataTypes.Add(other);

                //inform about the change
                _manager.RaiseGlobalDataChanged(ModificationType.Replace, ChangedItemType.Types, other.Name, name);
                return other;
            }

            /// <summary>
            /// An empty newName opens the rename dialog, with a uniqueness check. Dependent
            /// structure members are renamed, then variables with exactly the old type name. If an
            /// event handler throws, the type name and those variable types are restored and the
            /// exception rethrown.
            /// </summary>
            public bool RenameType(DataType dataType, string oldName, string newName = null)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not rename data types while programs are running.");

                if (string.IsNullOrEmpty(newName)) 
                    newName = RenameDlg.ShowRenameDlg(MPSingletons.MainWindow as FrameworkElement, oldName, ValidateItemName, MPSingletons.MainWindow.AppTitle);
                var changed = newName != oldName;
                if (changed)
                {
                    dataType.Name = newName;
                    ReinitializeStructureNameDependOn(dataType, newName);
                    //Update contained variables
                    //will be reinitalized inside atomic call
                    foreach (var variable in _manager._variables)
                    {
                        if (variable.Type == oldName)
                            variable.Type = newName;

                    }
                    try
                    {
                        _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, newName, oldName);
                    }
                    catch (Exception ex)
                    {
                        if (dataType.Name != oldName)
                        {
                            dataType.Name = oldName;
                            //Update contained variables
                            //will be reinitalized inside atomic call
                            foreach (var variable in _manager._variables)
                            {
                                if (variable.Type == newName)
                                    variable.Type = oldName;

                            }
                        }
                        throw ex.PreserveStack();

                    }
                    
                }
                return changed;
            }

            /// <summary>
            /// Runs after dataType.Name has been changed. It finds every type that depends on it
            /// and sets newName on each structure member whose resolved type has dataType's name.
            /// </summary>
            public void ReinitializeStructureNameDependOn(DataType dataType, string newName)
            {
                // Update reverseDependent structures
                var sequUpdate = _manager.Types.Where(t => t.DependsOn(dataType)).ToList();
                foreach (var sequential in sequUpdate)
                {
                    var membersUpdate = sequential.Members.OfType<DataTypeStructureMember>().Where(m => m.TypeDefinition?.DataType?.Name == dataType.Name).ToList();
                    foreach (var member in membersUpdate)
                    {
                        member.Type = newName; //reinintializes type dependof
                    }
                }
            }

            /// <summary>
            /// Each dependent type is keyed to its structure members of this type. The type itself
            /// is keyed to the global variables that depend on it. Add throws if the same key
            /// appears twice.
            /// </summary>
            public IDictionary<DataType, List<IGlobalItemWithTypeAndDimensions>> GetMembersDependOn(DataType dataType)
            {
                Dictionary<DataType, List<IGlobalItemWithTypeAndDimensions>> depends = new Dictionary<DataType, List<IGlobalItemWithTypeAndDimensions>>();
                var reverseDependent = _manager.Types.Where(t => t.DependsOn(dataType)).ToList();
                var variableDependent = _manager.Variables.Where(v=>v.DependsOn(dataType)).OfType<IGlobalItemWithTypeAndDimensions>().ToList();
                foreach (var dt in reverseDependent)
                {
                    var referencedByMembers = dt.Members.OfType<DataTypeStructureMember>().Where(m => m.TypeDefinition?.DataType?.Name == dataType.Name).OfType<IGlobalItemWithTypeAndDimensions>().ToList();
                    depends.Add(dt, referencedByMembers);
                }
                depends.Add(dataType, variableDependent);
                return depends;
            }


            /// <summary>
            /// Exact, case-sensitive match, and the first one wins.
            /// </summary>
            public DataType FindTypeByName(string name)
            {
                return _manager._dataTypes.FirstOrDefault(item => item.Name == name);
            }

            /// <summary>
            /// After the shared naming rule, the name must not be used by another type, matched
            /// exactly.
            /// </summary>
            protected override bool ValidateItemName(RenameDlg sender, string name)
            {
                bool nameOk = base.ValidateItemName(sender, name);
                if (nameOk)
                {
                    nameOk = FindTypeByName(name) == null;
                    if (!nameOk)
                        sender.ShowNameProblemTooltip(string.Format(Localizable.StrGlobalTypeWithNameExists, name));
                }
                return nameOk;
            }

            /// <summary>
            /// Returns the member created by the type itself at the given position.
            /// </summary>
            public DataTypeMember AddMember(DataType dataType, string memberName, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                var newMember = dataType.AddMember(memberName, position);

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataType.Name);
                return newMember;
            }

            public bool AddMember(DataType dataType, DataTypeMember dataTypeMember, int position)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataType.AddMember(dataTypeMember, position);

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataType.Name);
                return true;
            }

            public bool RemoveMember(DataType dataType, DataTypeMember dataTypeMember)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataType.RemoveMember(dataTypeMember);

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataType.Name);
                return true;
            }

            /// <summary>
            /// Only sequential, enum and bit-field types are searched. Any other kind returns null.
            /// </summary>
            public DataTypeMember FindMemberByName(DataType parent, string memberName)
            {
                if (parent is DataTypeSequential s)
                    return s.FindMemberByName(memberName);
                else if (parent is DataTypeEnum e)
                    return e.FindMemberByName(memberName);
                else if (parent is DataTypeBitField f)
                    return f.FindMemberByName(memberName);
                return null;
            }

            /// <summary>
            /// No dialog is shown here, so the default null is assigned as the name. If an event
            /// handler throws, the old name is restored, the same refresh steps run again, and the
            /// exception is rethrown.
            /// </summary>
            public bool RenameMember(DataTypeMember dataTypeMember, string newName=null)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                var oldName = dataTypeMember.Name;
                dataTypeMember.Name = newName;
                if (dataTypeMember is DataTypeStructureMember m)
                {
                    //this is a hack, we need to make sure type member recalcules internal stuff
                    if (!string.IsNullOrEmpty(m.Dimensions))
                        m.ReinitializeMembers();
                }
                dataTypeMember.DataType.ReinitializeDependOn();//otherwise won't update

                try
                {
                    _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataTypeMember.DataType.Name);
                }
                catch (Exception ex)
                {
                    dataTypeMember.Name = oldName;
                    //this is a hack, we need to make sure type member recalcules internal stuff
                    if (dataTypeMember is DataTypeStructureMember m2)
                    {
                        if (!string.IsNullOrEmpty(m2.Dimensions))
                            m2.ReinitializeMembers();
                    }
                    dataTypeMember.DataType.ReinitializeDependOn();//otherwise won't update

                    throw ex.PreserveStack();
                }
                return true;
            }

            /// <summary>
            /// Throws while read-only, even though it only reads the member's index.
            /// </summary>
            public int GetMemberPosition(DataType dataType, DataTypeMember dataTypeMember)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                return dataType.IndexOfMember(dataTypeMember);
            }

            /// <summary>
            /// Type is set before StringLength, and the parent's dependencies are refreshed before
            /// the event, so validation sees the new type.
            /// </summary>
            public bool ChangeType(DataTypeStructureMember dataTypeMember, string newType, string newSize)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataTypeMember.Type = newType;
                dataTypeMember.StringLength = newSize;//otherwise it won't update
                dataTypeMember.DataType.ReinitializeDependOn();//otherwise won't update


                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataTypeMember.DataType.Name);
                return true;
            }

            public bool ChangeDimensionsMember(DataTypeStructureMember dataTypeMember, string newDimensions)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataTypeMember.Dimensions = newDimensions;
                dataTypeMember.DataType.ReinitializeDependOn();//otherwise won't update

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataTypeMember.DataType.Name);
                return true;
            }

            public bool ChangeInitialValueMember(DataTypeStructureMember dataTypeMember, string newInitialValue)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataTypeMember.InitialValue = newInitialValue;
                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataTypeMember.DataType.Name);
                return true;
            }

            /// <summary>
            /// A member's change is reported under its parent type's name, and any other item under
            /// its own name.
            /// </summary>
            public bool ChangeComment(IGlobalItem dataType, string newComment)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataType.Comment = newComment;
                if (dataType is DataTypeMember m)
                {
                    _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, m.DataType.Name);
                }
                else
                {
                    _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataType.Name);
                }
                return true;
            }

            public bool ChangeBitFieldBaseMember(DataTypeBitField dataType, string newBase)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataType.Base = newBase;
                dataType.ReinitializeDependOn();//otherwise won't update

                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataType.Name);
                return true;
            }

            public bool ChangeEnumValueMember(DataTypeEnumMember dataTypeMember, int newValue)
            {
                if (_manager.IsReadOnly)
                    throw new InvalidOperationException("Can not modify data types while programs are running.");

                dataTypeMember.Value = newValue;
                _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, dataTypeMember.DataType.Name);
                return true;
            }

            public void ImportExecuted()
            {
                _manager.RaiseGlobalDataReset();
            }

            /// <summary>
            /// No read-only check here. A move within one type raises one Update event, and a move
            /// between types raises one for each type.
            /// </summary>
            public bool MoveMember(DataType oldDataType, DataType newDataType, DataTypeMember memberToMove, int index)
            {
                oldDataType.MoveMember(newDataType, memberToMove, index);
                if (oldDataType.Name == newDataType.Name)
                {
                    _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, oldDataType.Name);
                }
                else
                {
                    _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, oldDataType.Name);
                    _manager.RaiseGlobalDataChanged(ModificationType.Update, ChangedItemType.Types, newDataType.Name);
                }
                return true;
            }
        }

        /// <summary>
        /// Static, so every manager creates its GLOBAL_DATA item from this same descriptor.
        /// </summary>
        private static GlobalDataProjectItemDescriptor _descriptor = new GlobalDataProjectItemDescriptor();
        public static ItemDescriptor Descriptor => _descriptor;

        /// <summary>
        /// Type lookup used by validation and by editors, reached through GetTypeCompletionList.
        /// </summary>
        public interface ITypeCompletionList
        {
            bool IsSystemType(string typeName);
            TypeDefinition GetTypeDefinition(string typeName);
            IEnumerable<string> GetTypes(DataType dataType);
        }

        private ITypeCompletionList _cachedCompletionList; //held so it won't get disposed

        /// <summary>
        /// Null for the merge prototype and after Dispose. _controller follows the project's
        /// Controller through OnProjectPropertyChanged.
        /// </summary>
        private IProject _project;
        private IController _controller;
        private AutoBindingMode _autoBindingMode;
        private bool _isModified;
    }
}
