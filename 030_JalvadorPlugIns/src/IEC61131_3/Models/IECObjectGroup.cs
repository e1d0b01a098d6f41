/*
 * Mirrors, as an observable in-memory list, the variables stored for one group in the project
 * database reached through DBSrv, loading them on the first read of Variables and reloading them
 * on Refresh. Creating, pasting, moving and deleting go to the database first, then LoadVariable
 * and InsertVariable update the list and the name dictionary and raise VarAdded or VarRemoved.
 * Property-change handlers keep the name dictionary in step and re-raise Text, which serializes
 * the whole group. The OnVarAdded, OnVarMoved and OnVarRemoved handlers apply changes made
 * elsewhere and clear the id-to-position caches that GetIndexOf fills. Sort reorders the list by a
 * column or back to database order, and the last sort is reused to place new variables. Group
 * kinds such as structure, union, POU, global, task or retain are derived by looking the group's
 * name or identity up in the container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.SharedLibrary.PtrToString;

namespace Jalvador.PlugIns.IEC61131_3.Models {
  /// <summary>
  /// Drag and drop is forwarded to the POU of the same name, and only for subprogram or user
  /// function block groups; other groups offer DragDropEffects.None.
  /// </summary>
  public class IECObjectGroup : IECObject, IDragDropSource, IDragDropDataSource {
    #region Fields
    /// <summary>
    /// Set only by the constructor; system groups read their name from DBReg, are never locked, and
    /// skip the database delete in DeleteVariable.
    /// </summary>
    private bool _isSystem = false;
    /// <summary>
    /// True while an EditVariablesScope is open; ImportVariables and UpdateVariables check it
    /// through IsEditingVariables.
    /// </summary>
    private bool _beginEditVariables = false;
    /// <summary>
    /// Sets the edit flag when built and clears it on Dispose; it drops its group reference, so a
    /// second Dispose does nothing.
    /// </summary>
    private class EditVariablesScope : IDisposable {
      private IECObjectGroup _group;
      public EditVariablesScope(IECObjectGroup group) {
        _group = group;
        _group._beginEditVariables = true;
      }
      public void Dispose() {
        if (_group != null) {
          _group._beginEditVariables = false;
        }
        _group = null;
      }
    }
    /// <summary>
    /// Throws if a scope is already open, so callers must dispose the returned scope, normally with
    /// using, before another edit can begin.
    /// </summary>
    public IDisposable BeginEditVariables() {
      if (_beginEditVariables) {
        throw new InvalidOperationException("Can not edit variables from two sources.");
      }
      return new EditVariablesScope(this);
    }
    public bool IsEditingVariables { get { return _beginEditVariables; } }
    /// <summary>
    /// A name change also changes DisplayNameForUI for ordinary groups, so both notifications are
    /// raised.
    /// </summary>
    private void HookForDisplayNameChange() {
      PropertyChanged += OnDisplayNameChanged;
    }
    private void OnDisplayNameChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "DisplayName") {
        NotifyPropertyChanged("DisplayNameForUI");
      }
    }
    #endregion

    #region Constructors / Destructor
    /// <summary>
    /// Creates a non-system group.
    /// </summary>
    public IECObjectGroup(IECContainer project, uint groupdID): this(project, groupdID, false)  {
    }
    #endregion

    #region Variables
    /// <summary>
    /// Filled only through InsertVariable and emptied by Refresh, DeleteVariable, the OnVar
    /// handlers and disposal; the constructor hooks its CollectionChanged.
    /// </summary>
    protected readonly System.Collections.ObjectModel.ObservableCollection<IECObjectVariable>
      _variables = new System.Collections.ObjectModel.ObservableCollection<IECObjectVariable>();

    /// <summary>
    /// False until the first Refresh; the Variables getter uses it to load lazily.
    /// </summary>
    protected bool _loadedOnce = false;
    /// <summary>
    /// Non-zero only while a variable created or pasted here is being loaded, so CanBeOwnerOf
    /// accepts it even if it carries the global flag.
    /// </summary>
    protected uint _newVarID = 0;
    /// <summary>
    /// Together with _isPreviousVarIdLoaded this blocks a nested LoadVariable call while one is
    /// running.
    /// </summary>
    uint _varIdLoadingCurrently = 0;
    /// <summary>
    /// Stops Sort from running again while it is moving items, since each move raises collection
    /// notifications.
    /// </summary>
    bool _isSorting = false;
    #endregion

    #region Sorting
    /// <summary>
    /// Column keys used by VariableSort.
    /// </summary>
    public enum SortBy {
      Name = 0,
      Type = 1,
      Binding = 2,
      ArrayDimensions = 3,
      Attributes = 4,
      InitialValue = 5,
      Comment = 6
    }

    /// <summary>
    /// Remembered by Sort; when both have values, InsertVariable places new variables in sorted
    /// position instead of at the database index.
    /// </summary>
    private SortBy? _lastSort = null;
    private ListSortDirection? _lastSortDirection = null;

    /// <summary>
    /// A plain dictionary keyed by display name with the default case-sensitive comparer; if two
    /// variables share a name, the later entry wins.
    /// </summary>
    private readonly Dictionary<string, IECObjectVariable> _variablesSortedAZ = new Dictionary<string, IECObjectVariable>();
    #endregion

    #region Constructors / Destructor
    /// <summary>
    /// Subscribes to its own DisplayName changes and to the variable list before any variable is
    /// loaded, so every variable inserted later is hooked.
    /// </summary>
    public IECObjectGroup(IECContainer project, uint groupdID, bool isSystem)
      : base(project, groupdID, null, VirtualFolderItemType.Item) {
      _isSystem = isSystem;
      HookForDisplayNameChange();
      _variables.CollectionChanged += OnVariablesCollectionChanged;
    }

    /// <summary>
    /// The unsubscribe before each subscribe keeps a variable that is added again from being
    /// handled twice.
    /// </summary>
    private void OnVariablesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
      switch (e.Action) {
        case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
          foreach (IECObjectVariable newItem in e.NewItems.OfType<IECObjectVariable>()) {
            newItem.PropertyChanged -= OnVariablePropertyChanged;
            newItem.PropertyChanged += OnVariablePropertyChanged;
          }
          NotifyPropertyChanged("Text");
          break;
        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
          foreach (IECObjectVariable oldVar in e.OldItems.OfType<IECObjectVariable>()) {
            oldVar.PropertyChanged -= OnVariablePropertyChanged;
          }
          NotifyPropertyChanged("Text");
          break;
        case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
        case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
          break;
        // ObservableCollection.Clear raises Reset with no OldItems, so the handlers of cleared
        // variables are not detached here; Refresh and OnDispose detach them before clearing.
        case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
          if (e.OldItems != null) {
            foreach (IECObjectVariable oldVar in e.OldItems.OfType<IECObjectVariable>()) {
              oldVar.PropertyChanged -= OnVariablePropertyChanged;
            }
          }
          if (e.NewItems != null) {
            foreach (IECObjectVariable newItem in e.NewItems.OfType<IECObjectVariable>()) {
              newItem.PropertyChanged -= OnVariablePropertyChanged;
              newItem.PropertyChanged += OnVariablePropertyChanged;
            }
          }
          NotifyPropertyChanged("Text");
          break;
      }
    }

    /// <summary>
    /// The listed properties all appear in the serialized text, so a change to any of them
    /// re-raises Text.
    /// </summary>
    private void OnVariablePropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "DisplayName" ||
          e.PropertyName == "VariableType" ||
          e.PropertyName == "InitialValue" ||
          e.PropertyName == "Comment" ||
          e.PropertyName == "Binding" ||
          e.PropertyName == "IsReadOnly" ||
          e.PropertyName == "ArrayMultyDimension" ||
          e.PropertyName == "InitialValue") {
        NotifyPropertyChanged("Text");
      }

      // When this runs, the variable's name has already changed, so its old key is found by
      // scanning for the value; the loop breaks right after the removal, so the enumeration is not
      // continued on a changed dictionary. Example: renaming a variable from A to B replaces entry
      // A with entry B. A variable that is not in the dictionary is not added.
      if (e.PropertyName == "DisplayName") {
        var variable = sender as IECObjectVariable;
        foreach (var kvp in _variablesSortedAZ) {
          if (kvp.Value == variable) {
            _variablesSortedAZ.Remove(kvp.Key);
            _variablesSortedAZ[variable.DisplayName] = variable;
            break;
          }
        }
      }
    }
    #endregion

    #region IECObject
    public bool IsSystem {
      get { return _isSystem; }
    }

    /// <summary>
    /// Each of these lookups reads DisplayName, which queries the database, so they are not cheap
    /// in loops.
    /// </summary>
    public bool IsStructureOrUnion {
      get { return IsStructure || IsUnion; }
    }

    public bool IsStructure {
      get { return (Container.FindUserType(DisplayName) as IECObjectStruct) != null; }
    }

    public bool IsUnion {
      get { return (Container.FindUserType(DisplayName) as IECObjectUnion) != null; }
    }

    /// <summary>
    /// A matching program id of 0 means no program has this name. Otherwise the group is external
    /// when that program's library property, id 9, is a non-empty string.
    /// </summary>
    public override bool IsExternal {
      get {
        uint libId = DBSrv.FindProgram(Container.DbClient, Container.ProjectID, this.DisplayName);
        if (libId == 0) return false;
        string libFile = DBSrv.GetProperty(Container.DbClient, Container.ProjectID, libId, 9/*PROPLIBRARY*/);
        return !String.IsNullOrEmpty(libFile);
      }
    }

    /// <summary>
    /// These three checks look up a POU whose name equals the group name.
    /// </summary>
    public bool IsUDFBGroup {
      get {
        IECObjectPOU pou = Container.FindProgram(DisplayName);
        return pou != null && pou.IsUDFB;
      }
    }

    public bool IsSubProgGroup {
      get {
        IECObjectPOU pou = Container.FindProgram(DisplayName);
        return pou != null && pou.IsSubProgram;
      }
    }

    public bool IsPOUGroup {
      get { return Container.FindProgram(DisplayName) != null; }
    }

    /// <summary>
    /// These checks compare identity with the container's three shared groups and do not compare
    /// names.
    /// </summary>
    public bool IsGlobal {
      get { return this == Container.GlobalVariables; }
    }

    public bool IsTask {
      get { return this == Container.TaskVariables; }
    }

    public bool IsRetain {
      get { return this == Container.RetainVariables; }
    }

    public bool IsGlobalTaskOrRetain {
      get { return this == Container.GlobalVariables || this == Container.TaskVariables || this == Container.RetainVariables; }
    }

    /// <summary>
    /// For a structure or union group, a new comment is copied to the user type of the same name
    /// when that type's comment differs.
    /// </summary>
    public override string Comment {
      get { return base.Comment; }
      set {
        base.Comment = value;
        if (IsStructureOrUnion) {
          IECObjectType classObj = Container.FindUserType(DisplayName);
          if (classObj != null && classObj.Comment != value) {
            DBSrv.FindType(Container.DbClient, Container.ProjectID, DisplayName);
            DBSrv.FindProgram(Container.DbClient, Container.ProjectID, DisplayName);

            classObj.Comment = value;
          }
        }
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// The first read triggers a full load from the database; later reads return the cached list
    /// without reloading.
    /// </summary>
    public IEnumerable<IECObjectVariable> Variables {
      get {
        if (!_loadedOnce) {
          Refresh(true);
        }
        return _variables;
      }
    }
    #endregion

    #region Events
    /// <summary>
    /// VarAdded and VarRemoved pass the variable as sender, while VariablesReset passes the group.
    /// </summary>
    public event ProjectItemEventHandler VarAdded;
    public event ProjectItemEventHandler VarRemoved;
    public event ProjectItemEventHandler VariablesReset;
    #endregion

    #region Variable Lookup Cache
    /// <summary>
    /// Two inverse maps, id to database position and position to id, filled by GetIndexOf and
    /// emptied by ClearVarPositions when the OnVar handlers report outside changes.
    /// </summary>
    private Dictionary<uint, int> _cachedVarPositions = new Dictionary<uint, int>();
    private Dictionary<int, uint> _cachedVarIndeces = new Dictionary<int, uint>();
    private bool _isPreviousVarIdLoaded = true;

    protected int CachedVarSize { get { return _cachedVarPositions.Count; } }

    /// <summary>
    /// Both maps are written together, so a lookup in either direction agrees after each call.
    /// </summary>
    protected void CacheVarPosition(uint varID, int position) {
      _cachedVarPositions[varID] = position;
      _cachedVarIndeces[position] = varID;
    }

    protected void ClearVarPositions() {
      _cachedVarPositions.Clear();
      _cachedVarIndeces.Clear();
    }

    protected bool GetCachedVarPosition(uint varID, out int position) {
      return _cachedVarPositions.TryGetValue(varID, out position);
    }

    protected bool GetCachedVarId(int position, out uint varID) {
      return _cachedVarIndeces.TryGetValue(position, out varID);
    }
    #endregion
    #region VariableOps
    /// <summary>
    /// A cache hit returns at once. On a miss, the full id list is read from the database, every
    /// position is cached, and the index or -1 is returned. Example: with order [7,3,9],
    /// GetIndexOf(9) caches 7→0, 3→1 and 9→2 and returns 2; a later GetIndexOf(3) returns 1 without
    /// querying the database.
    /// </summary>
    public virtual int GetIndexOf(uint varID) {
      int result = -1;
      // TryGetValue leaves 0 in result on a miss, so it is reset to -1, the not-found value.
      if (GetCachedVarPosition(varID, out result))
        return result;
      else
        result = -1;
 
      uint varCount = DBSrv.GetNbVar(Container.DbClient, Container.ProjectID, ItemID);
      uint[] varIDs = new uint[varCount];
      DBSrv.GetVars(Container.DbClient, Container.ProjectID, ItemID, varIDs);
      for (int i = 0; i < (int)varCount; i++) {
        CacheVarPosition(varIDs[i], i);
        if (varIDs[i] == varID)
          result = i;
      }
      return result;
    }

    /// <summary>
    /// Always read fresh from the database and never from the position cache; Sort uses it to
    /// restore database order.
    /// </summary>
    public virtual uint[] VariablesOrder {
      get {
        uint varCount = DBSrv.GetNbVar(Container.DbClient, Container.ProjectID, ItemID);
        uint[] varIDs = new uint[varCount];
        DBSrv.GetVars(Container.DbClient, Container.ProjectID, ItemID, varIDs);
        return varIDs;
      }
    }

    /// <summary>
    /// Turns a list index into the id of the variable at that database position, the form CreateVar
    /// and PasteSerializedVar take. Example: with order [7,3,9], index 1 gives 3, while index 3 or
    /// -1 gives -1. Callers cast the result to uint, which in the default unchecked context turns
    /// -1 into 0xFFFFFFFF.
    /// </summary>
    protected virtual int InsertBefore(int index) {
      if (index < 0)
        return -1;
      uint varCount = DBSrv.GetNbVar(Container.DbClient, Container.ProjectID, ItemID);
      uint[] varIDs = new uint[varCount];
      DBSrv.GetVars(Container.DbClient, Container.ProjectID, ItemID, varIDs);
      return index < varIDs.Length ? (int)varIDs[index] : -1;
    }

    /// <summary>
    /// Placement order: with an active sort the comparer decides; otherwise an in-range index is
    /// used; otherwise the variable is appended. A variable already in the list is not inserted
    /// again, but its initial value and array flag are still normalised and VarAdded still fires.
    /// </summary>
    protected IECObjectVariable InsertVariable(int index, IECObjectVariable var) {
      if (!_variables.Contains(var)) {
        if (_lastSort.HasValue && _lastSortDirection.HasValue) {
          VariableSort sort = new VariableSort(_lastSort.Value, _lastSortDirection);
          _variables.InsertSorted(var, sort.CompareVariables);
        }
        else if (index >= 0 && index <= _variables.Count) {
          _variables.Insert(index, var);
        }
        else
          _variables.Add(var);
        AddVariableIndexing(var);
      }

      if (!var.CanHaveInitialValue)
        var.InitialValue = string.Empty;
      if (!var.CanBeArray)
        var.IsArray = false;

      if (VarAdded != null) {
        VarAdded(var, ProjectItemEventArgs.Empty);
      }

      return var;
    }

    /// <summary>
    /// Keyed by the name at insertion time; later renames are tracked by OnVariablePropertyChanged.
    /// </summary>
    private void AddVariableIndexing(IECObjectVariable variable) {
      if (variable != null) {
        _variablesSortedAZ[variable.DisplayName] = variable;
      }
    }

    /// <summary>
    /// Must run before the variable is renamed or disposed, since removal is by its current name.
    /// </summary>
    private void RemoveVariableIndexing(IECObjectVariable variable) {
      if (variable != null) {
        _variablesSortedAZ.Remove(variable.DisplayName);
      }
    }

    /// <summary>
    /// Pastes a serialized variable before the variable at the given index and then loads it with
    /// _newVarID set so ownership is accepted. Returns null when the text is empty or the paste
    /// returns id 0.
    /// </summary>
    public virtual IECObjectVariable InsertFromSerialized(string serializedVar, int index) {
      uint result = InsertFromSerializedCore(serializedVar, index);

      if (result != 0) {
        _newVarID = result;
        IECObjectVariable var = LoadVariable(result);
        _newVarID = 0;
        return var;
      }

      return null;
    }

    /// <summary>
    /// Uses no API access and a non-retain variable.
    /// </summary>
    public IECObjectVariable ForceCreateVariable(string type, int stringLength, bool isInput, bool isOutput, string name, int index, VariableBinding binding, bool isJalvadorGlobal) {
      return ForceCreateVariable(type, stringLength, isInput, isOutput, name, index, binding, isJalvadorGlobal, apiaccess_t.APIACCESS_NOACCESS, false);
    }

    /// <summary>
    /// Replaces any variable of the same name in this group. If the type is not found, it is
    /// retried with the "lib:" prefix, unless the prefix is already there.
    /// </summary>
    public IECObjectVariable ForceCreateVariable(string type, int stringLength, bool isInput, bool isOutput, string name, int index, VariableBinding binding, bool isJalvadorGlobal, apiaccess_t unifiedapiaccess, bool isRetain) {
      string origType = type;
      uint typeID = DBSrv.FindType(Container.DbClient, Container.ProjectID, type);
      if (typeID == 0 && !type.StartsWith("lib:")) {
        type = "lib:" + type;
        typeID = DBSrv.FindType(Container.DbClient, Container.ProjectID, type);
      }
      
      bool enumCreated = false;
      // Both scopes enclose the finally block, so the type cleanup also runs with online change
      // and notifications disabled.
      using (new DisableOnlineChange(Container)) {
        using (Container.DisableNotifications(true)) {
          try {
            uint existingVarID = DBSrv.FindVarInGroup(Container.DbClient, Container.ProjectID, this.ItemID, name);
            // A found id that the container cannot map to an object is deleted straight from the
            // database.
            if (existingVarID != 0) {
              IECObjectVariable existingVar = Container.FindVariable(existingVarID);
              if (existingVar != null) {
                existingVar.RemoveFromProject();
              } else {
                // This should never happen.
                // That means there is internal inconsitency in the data structures
                // Let's remove the badly looped variable and not crash.
                Debug.Assert(false, "Removing erroneous variable in the structure.");
                DBSrv.DeleteVar(Container.DbClient, Container.ProjectID, this.ItemID, existingVarID);
              }
            }

            // If neither name resolves to a type, an enum type is created under the original type
            // name and the variable is created with its id; the finally block deletes that type
            // again once the variable exists, even if creation threw.
            if (typeID == 0) {
              enumCreated = true;
              typeID = DBSrv.CreateEnumType(Container.DbClient, Container.ProjectID, origType, "V1,V2");
              return CreateVariable(
                typeID, stringLength, isInput, isOutput, name, index, binding,
                string.Empty, false, string.Empty, string.Empty, isJalvadorGlobal, unifiedapiaccess, isRetain);
            }

            return CreateVariable(
              type, stringLength, isInput, isOutput, name, index, binding,
              string.Empty, false, string.Empty, string.Empty, isJalvadorGlobal, unifiedapiaccess, isRetain);
          } finally {
            if (enumCreated) {
              IECObjectType classObj = Container.FindUserType(typeID);
              if (classObj != null) {
                Container.DeleteType(classObj);
              } else {
                DBSrv.DeleteType(Container.DbClient, Container.ItemID, typeID);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates the row in the database, optionally sets the global property, loads the object, then
    /// applies the optional attributes in order; a binding is applied only if this group owns the
    /// variable. A negative index loads the variable with append, so it goes to the end of the list
    /// unless a sort is active. Throws ApplicationException when the database returns id 0.
    /// </summary>
    public virtual IECObjectVariable CreateVariable(string type, int stringLength, bool isInput, bool isOutput, string name, int index, VariableBinding binding, string comment = "", bool isReadOnly = false, string arrayMultyDimension = "", string initialValue = "", bool isJalvadorGlobal = false, apiaccess_t unifiedapiaccess = apiaccess_t.APIACCESS_NOACCESS, bool isRetain = false) {
      uint varID = CreateVariableCore(type, stringLength, isInput, isOutput, name, index);
      if (varID == 0)
        throw new ApplicationException(string.Format(Localizable.StrFailedToCreateVarInStruct, type, name, DisplayNameForUI));
      if (isJalvadorGlobal) {
        DBSrv.SetProperty(Container.DbClient, Container.ProjectID, varID, (uint)PropertyFlag.PROPPROJ_TRIOGLOBAL, isJalvadorGlobal.ToString());
      }
      // _newVarID is set only around LoadVariable so CanBeOwnerOf accepts the new variable even
      // when it was just flagged as a Jalvador global above; it must be reset to 0 afterwards or
      // later globals would be accepted too.
      _newVarID = varID;
      IECObjectVariable variable = LoadVariable(varID, index < 0);
      _newVarID = 0;
      variable.Comment = comment;
      variable.IsReadOnly = isReadOnly;
      variable.ArrayMultyDimension = arrayMultyDimension;
      variable.InitialValue = initialValue;
      variable.APIAccess = unifiedapiaccess;
      variable.IsRetain = isRetain;

      if (binding != null && CanBeOwnerOf(variable)) { binding.ApplyTo(variable); }
      return variable;
    }

    /// <summary>
    /// Same flow as the string overload, keyed by type id, but the list position always comes from
    /// GetIndexOf, and attributes are applied only when loading returned a variable.
    /// </summary>
    public virtual IECObjectVariable CreateVariable(uint type, int stringLength, bool isInput, bool isOutput, string name, int index, VariableBinding binding, string comment = "", bool isReadOnly = false, string arrayMultyDimension = "", string initialValue = "", bool isJalvadorGlobal = false, apiaccess_t unifiedapiaccess = apiaccess_t.APIACCESS_NOACCESS, bool isRetain = false) {
      uint varID = CreateVariableCore(type, stringLength, isInput, isOutput, name, index);
      if (varID == 0)
        throw new ApplicationException(string.Format(Localizable.StrFailedToCreateVarInStruct, type, name, DisplayNameForUI));

      if (isJalvadorGlobal) {
        DBSrv.SetProperty(Container.DbClient, Container.ProjectID, varID, (uint)PropertyFlag.PROPPROJ_TRIOGLOBAL, isJalvadorGlobal.ToString());
      }

      _newVarID = varID;
      IECObjectVariable variable = LoadVariable(varID);
      _newVarID = 0;
      if (variable != null) {
        variable.Comment = comment;
        variable.IsReadOnly = isReadOnly;
        variable.ArrayMultyDimension = arrayMultyDimension;
        variable.InitialValue = initialValue;
        variable.IsRetain = isRetain;
        variable.APIAccess = unifiedapiaccess;
      }
      if (binding != null && CanBeOwnerOf(variable)) { binding.ApplyTo(variable); }
      return variable;
    }

    /// <summary>
    /// Recreates the variable at the new index by serializing it, deleting and disposing it, and
    /// pasting it back; the binding is saved as inline text with its factory and parsed again with
    /// a "%" prefix afterwards. Callers must use the returned object, since the one passed in is
    /// disposed, and null means the paste failed.
    /// </summary>
    public IECObjectVariable MoveVariable(IECObjectVariable target, int targetIndex) {
      string savedSerBuffer = target.ToString();

      string savedBinding = target.Binding != null ? target.Binding.Factory.InlineText(target.Binding, target.VariableType) : string.Empty;
      var bindingFactory = target.Binding?.Factory;
      target.RemoveFromProject();
      target.Dispose();
      target = InsertFromSerialized(savedSerBuffer, targetIndex);

      if (target != null && !String.IsNullOrEmpty(savedBinding)) {
        var binding = bindingFactory.ParseBinding($"%{savedBinding}", Container.Project.GlobalData);
        if (binding != null) {
          binding.ApplyTo(target);
        }
      }

      return target;
    }

    /// <summary>
    /// Builds an in-memory variable without touching the database, so nothing is stored. STRING
    /// lengths are clamped to 0..255; for example, 300 becomes 255 and -5 becomes 0.
    /// </summary>
    public virtual IECObjectVariable WrapSystemVariable(string type, int stringLength, bool isInput, bool isOutput, string name) {
      int size = 0;
      if (type == "STRING") {
        size = Math.Min(255, Math.Max(stringLength, 0));
      }

      var result = new IECObjectVariable(Container, name, type, size, isInput, isOutput, this);
      return InsertVariable(-1, result);
    }

    /// <summary>
    /// Resolves the type name to an id and defers to the id overload.
    /// </summary>
    protected uint CreateVariableCore(string type, int stringLength, bool isInput, bool isOutput, string name, int index) {
      return CreateVariableCore(
        DBSrv.FindType(Container.DbClient, Container.ItemID, type),
        stringLength, isInput, isOutput, name, index);
    }

    /// <summary>
    /// Flags: input alone gives IS_INPUT, input and output give IS_INPUT | IS_INPUT_OUTPUT, output
    /// alone gives IS_OUTPUT, and neither gives 0. Only a STRING type gets a non-zero size, clamped
    /// to 0..255. When the type is a user type, its comment is copied onto the new variable.
    /// </summary>
    protected uint CreateVariableCore(uint type, int stringLength, bool isInput, bool isOutput, string name, int index) {
      int size = 0;
      if (type == DBSrv.FindType(Container.DbClient, Container.ProjectID, "STRING")) {
        size = Math.Min(255, Math.Max(stringLength, 0));
      }

      uint varFlags = 0;
      if (isInput) {
        varFlags = (uint)VarFlag.IS_INPUT;
        if (isOutput)
          varFlags |= (uint)VarFlag.IS_INPUT_OUTPUT;
      } else if (isOutput)
        varFlags = (uint)VarFlag.IS_OUTPUT;

      using (new DisableOnlineChange(Container)) {
        uint result = DBSrv.CreateVar(
                Container.DbClient,
                Container.ItemID,
                this.ItemID,
                (uint)InsertBefore(index), type, 0/*uint default*/, (uint)size, varFlags, name);

        IECObjectType classObj = Container.FindUserType(type);
        if (classObj != null) {
          string typeComment = classObj.Comment;
          DBSrv.SetComment(Container.DbClient, Container.ProjectID, result, (uint)COMMENT_IDX.COMMENT_VAR, typeComment);
        }
        return result;
      }
    }

    /// <summary>
    /// The serialized text is handed over through the client's shared buffer, which is set before
    /// the paste and released after it. Empty input returns 0, the same value as a failed paste.
    /// </summary>
    protected uint InsertFromSerializedCore(string serializedVar, int index) {
      if (!string.IsNullOrEmpty(serializedVar)) {
        DBSrv.SetSerBuffer(Container.DbClient, serializedVar);
        uint result = DBSrv.PasteSerializedVar(Container.DbClient, Container.ProjectID, this.ItemID, (uint)InsertBefore(index));
        DBSrv.ReleaseSerBuffer(Container.DbClient);
        return result;
      }

      return 0;
    }

    /// <summary>
    /// Returns null without loading when another load is still in progress, or when the id equals
    /// the id being loaded; since that id is reset to 0 after each load, loading id 0 also returns
    /// null. Owned variables are inserted either at the end or at their database position, and the
    /// root variable of the new object's tree node is returned.
    /// </summary>
    public virtual IECObjectVariable LoadVariable(uint varID, bool append=false) {
      if (_isPreviousVarIdLoaded && _varIdLoadingCurrently != varID) {

        _isPreviousVarIdLoaded = false;
        _varIdLoadingCurrently = varID;

        IECObjectVariable var = new IECObjectVariable(Container, varID, this);
        // System variables and variables marked as Jalvador globals are not owned by this group,
        // unless the id equals _newVarID, which lets a variable just created here load even when
        // it carries the global flag.
        if (!var.IsSystem && CanBeOwnerOf(var)) {
          var binding = var.HasBinding ? var.Binding : null;
          // An alias binding on a Jalvador global is replaced by no binding before the variable is
          // inserted.
          if (binding != null && binding.VariableBindingClass == BindingClass.Alias && var.IsJalvadorGlobal) {
            binding = VariableBindingNone.Instance;
            binding.ApplyTo(var);
          }

          // GetIndexOf may query the database and fill the position cache here.
          if (append)
            InsertVariable(-1, var);
          else 
            InsertVariable(GetIndexOf(varID), var);

          // The guard is released on both the accepted and the rejected path before returning.
          _isPreviousVarIdLoaded = true;
          _varIdLoadingCurrently = 0;
          return var.TreeNode.RootVariable;
        }
        else {
          _isPreviousVarIdLoaded = true;
          _varIdLoadingCurrently = 0;
          return null;
        }
      }
      else {
        return null;
      }
    }

    /// <summary>
    /// Non-system groups delete the row first and throw only when the database reports an error and
    /// the variable is still listed. VarRemoved fires while the variable is still in the list, and
    /// then the container is told about the deletion.
    /// </summary>
    public virtual void DeleteVariable(IECObjectVariable var) {
      if (!IsSystem) {
        RemoveVariableIndexing(var);
        using (new DisableOnlineChange(Container)) {
          uint result = DBSrv.DeleteVar(Container.DbClient, Container.ProjectID, ItemID, var.ItemID);
          if (result != 0 && _variables.Contains(var)) {
            throw new ApplicationException(DBSrv.GetMessage(result).PtrToStringUnicode());
          }
        }
      }

      if (VarRemoved != null) {
        VarRemoved(var, ProjectItemEventArgs.Empty);
      }

      _variables.Remove(var);
      Container.OnDeleteVariable(var);
    }

    /// <summary>
    /// An exact, case-sensitive hit comes from the dictionary. Otherwise Variables is scanned with
    /// a case-insensitive comparison, and that scan may trigger the first load.
    /// </summary>
    public IECObjectVariable FindVariable(string variableName) {
      IECObjectVariable variable = null;
      if (_variablesSortedAZ.TryGetValue(variableName, out variable)) {
        return variable;
      } else {
        return Variables.FirstOrDefault(v => v.DisplayName.Equals(variableName, StringComparison.InvariantCultureIgnoreCase));
      }
    }

    /// <summary>
    /// A linear search by id, which triggers the first load if needed.
    /// </summary>
    public IECObjectVariable FindVariable(uint id) {
      return Variables.FirstOrDefault(v => v.ItemID == id);
    }

    /// <summary>
    /// False only for the task or retain group inside a library container; every other combination
    /// is supported.
    /// </summary>
    public virtual bool IsSupported { get { return (!IsTask && !IsRetain) || !Container.IsLibrary; } }

    /// <summary>
    /// System groups always report unlocked and ignore the setter, which raises no notification for
    /// them.
    /// </summary>
    public override bool IsLocked {
      get {
        if (IsSystem)
          return false;

        return DBSrv.IsObjectLocked(ItemID) != 0;
      }
      set {
        if (!IsSystem) {
          if (value) {
            DBSrv.LockGroup(Container.DbClient, Container.ProjectID, ItemID);
          } else {
            DBSrv.UnlockGroup(Container.DbClient, Container.ProjectID, ItemID);
          }
          NotifyPropertyChanged("IsLocked");
        }
      }
    }

    /// <summary>
    /// Rejects system variables, and rejects globals unless the id is the one being created.
    /// Example: with _newVarID 42, a global variable with id 42 is accepted, while a global with id
    /// 43 is refused.
    /// </summary>
    protected virtual bool CanBeOwnerOf(IECObjectVariable var) {
      return (!var.IsSystem && (_newVarID == var.ItemID || !var.IsJalvadorGlobal));
    }

    /// <summary>
    /// Checks the global flag in the database by id, without building a variable object.
    /// </summary>
    protected virtual bool CanBeOwnerOf(uint varID) {
      return (_newVarID == varID || !IECObjectVariable.IsJalvadorGlobalVariable(Container.DbClient, Container.ProjectID, varID));
    }

    /// <summary>
    /// _loadedOnce is set before loading, so a read of Variables during the reload does not start
    /// another Refresh. Handlers are detached and variables disposed before Clear, because the
    /// Reset event carries no old items. VariablesReset fires on the empty list, and then each id
    /// is loaded in database order.
    /// </summary>
    public virtual void Refresh(bool force) {
      if (force || !_loadedOnce) {
        _loadedOnce = true;
        foreach (IECObjectVariable var in _variables) {
          RemoveVariableIndexing(var);
          var.PropertyChanged -= OnVariablePropertyChanged;
          var.Dispose();
        }
        _variables.Clear();
        if (VariablesReset != null) {
          VariablesReset(this, ProjectItemEventArgs.Empty);
        }

        uint varCount = DBSrv.GetNbVar(Container.DbClient, Container.ProjectID, ItemID);
        uint[] varIDs = new uint[varCount];
        DBSrv.GetVars(Container.DbClient, Container.ProjectID, ItemID, varIDs);

        for (int i = 0; i < varCount; i++) {
          LoadVariable(varIDs[i]);
        }
      }
    }

    /// <summary>
    /// Read from the database on every access while the string buffer is locked: system groups use
    /// the DBReg block description, whose four counts are discarded, and other groups use the group
    /// description.
    /// </summary>
    public override string DisplayName {
      get {
        using (DBSrv.LockStringValueBuffer()) {
          if (this.IsSystem) {
            uint varCount = 0;
            using (DBReg.LockStringValueBuffer()) {
              return DBReg.GetBlockDesc(this.ItemID, ref varCount, ref varCount, ref varCount, ref varCount).PtrToStringUnicode();
            }
          } else {
            uint groupLength = 0, groupType = 0, groupUser = 0, groupVarCount = 0, username = 0;
            return DBSrv.GetGroupDesc(Container.DbClient, Container.ProjectID, this.ItemID,
              out groupLength, out groupType, out groupUser, out groupVarCount, out username).PtrToStringUnicode();
          }
        }
      }
      set {
        // Only a non-system structure or union group can be renamed, by renaming its user type;
        // for any other group the assignment is ignored.
        if (this.IsStructureOrUnion && !IsSystem && value != DisplayName) {
          IECObjectType classObj = Container.FindUserType(DisplayName);
          if (classObj != null) {
            classObj.DisplayName = value;
            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("DisplayNameForUI");
          }
        }
      }
    }

    /// <summary>
    /// The three shared groups show fixed localized labels; any other group shows its database
    /// name.
    /// </summary>
    public virtual string DisplayNameForUI {
      get {
        if (this == Container.GlobalVariables)
          return Localizable.IDSTL_DLGDIC_CONTROLLER;
        if (this == Container.TaskVariables)
          return Localizable.IDSTL_DLGDIC_GLOBAL;
        if (this == Container.RetainVariables)
          return Localizable.IDSTL_DLGDIC_RETAIN;

        return DisplayName;
      }
    }

    /// <summary>
    /// Views are registered with both the group and its container, and are detached from the
    /// container first.
    /// </summary>
    public override void AttachView(Views.IItemViewBase view) {
      _attachedViews.Add(view);
      Container.AttachView(view);
    }

    public override void DetachView(Views.IItemViewBase view) {
      Container.DetachView(view);
      _attachedViews.Remove(view);
    }

    /// <summary>
    /// Returns null when there are no issues. An unsupported group that has variables yields one
    /// group-level issue, and its variables are not checked one by one.
    /// </summary>
    public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller) {
      List<CompatibilityIssue> result = null;

      if (!IsSupported && Variables.Any()) {
        result = result ?? new List<CompatibilityIssue>();
        result.Add(new CI_NotSupportedGroupVar(this));
      }
      else {
        foreach (var variable in Variables) {
          var variableIssues = variable.CompatibilityCheck(controller);

          if (variableIssues != null) {
            result = result ?? new List<CompatibilityIssue>();
            result.AddRange(variableIssues);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Removes the variable from the list without disposing it and returns it, so it can be placed
    /// in another group; returns null when the id is not listed. The position cache is cleared
    /// because the database order has changed.
    /// </summary>
    internal IECObjectVariable OnVarMoved(uint varID) {
      ClearVarPositions();
      IECObjectVariable result = null;
      foreach (IECObjectVariable var in Variables) {
        if (var.ItemID == varID) {
          if (VarRemoved != null) {
            VarRemoved(var, ProjectItemEventArgs.Empty);
          }

          result = var;
          RemoveVariableIndexing(var);
          _variables.Remove(var);
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Returns an existing object rather than loading a duplicate; the task and global groups
    /// search both groups for it. A new variable is loaded only when the database describes it as
    /// belonging to this group, and system groups always return null.
    /// </summary>
    internal IECObjectVariable OnVarAdded(uint varID) {
      ClearVarPositions();
      if (!IsSystem) {
        if (IsTask || IsGlobal) {
          if (Container.TaskVariables.FindVariable(varID) != null)
            return Container.TaskVariables.FindVariable(varID);
          else if (Container.GlobalVariables.FindVariable(varID) != null)
            return Container.GlobalVariables.FindVariable(varID);
        } else {
          if (FindVariable(varID) != null) {
            return FindVariable(varID);
          }
        }
        uint typeID = 0, size = 0, flags = 0, arrayIdx = 0;
        using (DBSrv.LockStringValueBuffer()) {
          if (DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, this.ItemID, varID, ref typeID, ref size, ref flags, ref arrayIdx) != IntPtr.Zero) {
            return LoadVariable(varID);
          }
        }
      }
      return null;
    }

    /// <summary>
    /// The variable is removed and disposed only once the database no longer describes it in this
    /// group; otherwise null is returned and the object stays listed.
    /// </summary>
    internal IECObjectVariable OnVarRemoved(uint varID) {
      ClearVarPositions();
      if (!IsSystem) {
        IECObjectVariable var = Variables.FirstOrDefault(v => v.ItemID == varID);
        if (var != null) {
          RemoveVariableIndexing(var);
          uint typeID = 0, size = 0, flags = 0, arrayIdx = 0;
          using (DBSrv.LockStringValueBuffer()) {
            if (DBSrv.GetVarDesc(Container.DbClient, Container.ProjectID, ItemID, var.ItemID, ref typeID, ref size, ref flags, ref arrayIdx) == IntPtr.Zero) {
              if (VarRemoved != null) {
                VarRemoved(var, ProjectItemEventArgs.Empty);
              }

              _variables.Remove(var);
              var.Dispose();
              return var;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Serializes every variable with the configured tab width, which loads the group if needed.
    /// </summary>
    public virtual string Text {
      get { return STParser.SerializeVariables(this, (int)EditorSettings.Default.NewTabSize); }
    }

    /// <summary>
    /// Returns silently if an edit is already in progress. For structure, union or user function
    /// block groups, the container is marked dirty and a type change is raised, and the container's
    /// import notice follows after the edit scope has closed.
    /// </summary>
    public virtual void ImportVariables(string text, System.Collections.Generic.IList<ParserException> warnings, bool renameVariablesInFiles) {
      if (IsEditingVariables)
        return;
      using (BeginEditVariables()) {
        using (new DisableOnlineChange(Container)) {
          STParser.ImportVariables(text, this, warnings, renameVariablesInFiles);
          if (IsStructureOrUnion || IsUDFBGroup) {
            Container.SetDirty("Group.ImportVariables");
            Container.OnTypeChangeEvent(DisplayName, IECContainer.TypeChangedEventType.Changed);
          }
        }
      }

      Container.OnImportVariables();
    }

    /// <summary>
    /// Like ImportVariables, but without disabling online change and without any container
    /// notifications.
    /// </summary>
    public virtual void UpdateVariables(string text, IList<ParserException> warnings) {
      if (IsEditingVariables)
        return;
      using (BeginEditVariables()) {
        STParser.UpdateVariables(text, this, warnings);
      }
    }

    /// <summary>
    /// Skips the work when the same sort is requested again, unless force is set. A null property
    /// restores database order by moving each listed variable to its database index. Example: with
    /// list [9,7,3] and database order [7,3,9], 7 moves from 1 to 0 giving [7,9,3], then 3 moves
    /// from 2 to 1 giving [7,3,9].
    /// </summary>
    public virtual void Sort(SortBy? property, ListSortDirection? direction, bool force) {
      if (!force && property == _lastSort && direction == _lastSortDirection) {
         return;
      }
      if (_isSorting)
        return;
      try {
        _isSorting = true;
        // Stored even for a null property or direction; InsertVariable sorts on insert only when
        // both have values.
        _lastSort = property;
        _lastSortDirection = direction;

        if (property.HasValue) {
          VariableSort sort = new VariableSort(property.Value, direction);
          _variables.Sort(sort.CompareVariables);
          return;
        }
        uint[] varIDs = this.VariablesOrder;
        for (int i = 0; i < varIDs.Length; i++) {
          uint id = varIDs[i];
          var var = _variables.FirstOrDefault(v => v.ItemID == id);
          if (var != null) {
            int currPos = _variables.IndexOf(var);
            if (currPos >= 0 && currPos <= _variables.Count && i < _variables.Count && currPos != i) {
              _variables.Move(currPos, i);
            }
          }
        }
      } finally {
        _isSorting = false;
      }
    }

    /// <summary>
    /// Compares two variables by one column; any direction other than Ascending, including null,
    /// sorts descending.
    /// </summary>
    private class VariableSort {
      private SortBy _property;
      private ListSortDirection? _direction = ListSortDirection.Ascending;

      public VariableSort(SortBy property, ListSortDirection? direction) {
        _property = property;
        _direction = direction;
      }

      /**
       * Resolves the issue of comparing BindingClass based on it's "index" value and not a pure string values
       */
      private int CompareBindingsByTypeAndIndex(IECObjectVariable v1, IECObjectVariable v2) {

        // The binding class order decides first, and the bindings' own comparison breaks ties;
        // both results are multiplied by 1 or -1. Example: descending with equal classes turns a
        // result of 1 into -1.
        var bindingClass1 = v1.Binding.VariableBindingClass;
        var bindingClass2 = v2.Binding.VariableBindingClass;

        var directionMultiplier = _direction == ListSortDirection.Ascending ? 1 : -1;
        var indexComparison = bindingClass1.CompareTo(bindingClass2);
        if (indexComparison == 0) {
          return v1.Binding.CompareTo(v2.Binding) * (directionMultiplier);
        }

        return indexComparison * directionMultiplier;
      }

      private int CompareBindings(IECObjectVariable v1, IECObjectVariable v2) {
        return CompareBindingsByTypeAndIndex(v1, v2);
      }

      /// <summary>
      /// The string columns use String.CompareTo, which follows the current culture, and descending
      /// order swaps the operands; an unlisted column compares as equal.
      /// </summary>
      public int CompareVariables(IECObjectVariable v1, IECObjectVariable v2) {
        if (_property == SortBy.Name) {
          return _direction == ListSortDirection.Ascending ? v1.DisplayName.CompareTo(v2.DisplayName) : v2.DisplayName.CompareTo(v1.DisplayName);
        } else if (_property == SortBy.Type) {
          return _direction == ListSortDirection.Ascending ? v1.VariableType.CompareTo(v2.VariableType) : v2.VariableType.CompareTo(v1.VariableType);
        } else if (_property == SortBy.Binding) {
          return CompareBindings(v1, v2);
        } else if (_property == SortBy.ArrayDimensions) {
          return _direction == ListSortDirection.Ascending ? v1.ArrayMultyDimension.CompareTo(v2.ArrayMultyDimension) : v2.ArrayMultyDimension.CompareTo(v1.ArrayMultyDimension);
        } else if (_property == SortBy.Attributes) {
          return _direction == ListSortDirection.Ascending ? v1.Attributes.CompareTo(v2.Attributes) : v2.Attributes.CompareTo(v1.Attributes);
        } else if (_property == SortBy.InitialValue) {
          return _direction == ListSortDirection.Ascending ? v1.InitialValue.CompareTo(v2.InitialValue) : v2.InitialValue.CompareTo(v1.InitialValue);
        } else if (_property == SortBy.Comment) {
          return _direction == ListSortDirection.Ascending ? v1.Comment.CompareTo(v2.Comment) : v2.Comment.CompareTo(v1.Comment);
        }
        return 0;
      }
    }
    public void DoDragDrop(System.Windows.DependencyObject source) {
      if (IsSubProgGroup || IsUDFBGroup) {
        IECObjectPOU pou = Container.FindProgram(DisplayName);
        if (pou != null) {
          pou.DoDragDrop(source);
        }
      }
    }
    public System.Windows.DragDropEffects FillDragData(System.Windows.IDataObject dataObject) {
      if (IsSubProgGroup || IsUDFBGroup) {
        IECObjectPOU pou = Container.FindProgram(DisplayName);
        if (pou != null) {
          return pou.FillDragData(dataObject);
        }
      }
      return System.Windows.DragDropEffects.None;
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Detaches and disposes each variable before clearing the list, as Refresh does, and then lets
    /// the base class finish.
    /// </summary>
    protected override void OnDispose(bool isDisposing) {
      if (isDisposing) {
        foreach (IECObjectVariable var in _variables)
        {
          RemoveVariableIndexing(var);
          var.PropertyChanged -= OnVariablePropertyChanged;
          var.Dispose();
        }
        _variables.Clear();
      }

      base.OnDispose(isDisposing);
    }
    #endregion

    public override string ItemType {
      get { return Localizable.IDSTL_GROUP; }
    }

    /// <summary>
    /// Matches found in this group's text are tagged as variable targets.
    /// </summary>
    public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search) {
      var res = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
      res.ElementTarget = CodeElement.Target.Variable;
      return res;
    }
  }
}
