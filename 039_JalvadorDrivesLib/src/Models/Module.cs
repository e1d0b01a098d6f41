/*
 * Builds and owns a tree of drive modules described by a module_t. Each constructor loads its
 * ModuleData through the DriveLoader and has the component factory fill its component list. It
 * then recursively builds the supported sub-modules, which share the data link, drive, async
 * helper and firmware version, and each of which holds one reference from its parent. Components
 * are initialized lazily: the first read of Components runs InitModules over the whole subtree,
 * and the GetComponent lookups initialize what they return, logging failures rather than throwing.
 * Release disposes a module when its count reaches zero, and a reentrant lock lets one component
 * at a time claim the module.
 */
namespace Jalvador.DrivesLib.Models
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using BaseLib;
  using SharedLibrary;
  using SharedLibrary.Themes;
  using SharedLibrary.XSD;
  using CommunicationsLibrary;

  #endregion

  #region Public Classes

  /// <summary>
  /// This class represents a linear module in an array of modules in a drive.
  /// </summary>
  public class Module : NotifyPropertyChangedBase
  {
    #region Fields

    #region Module/Drive

    /// <summary>
    /// Changed only through Interlocked in AddRef and Release; it starts at zero.
    /// </summary>
    private string _moduleID;
    private int _refCount;
    private IDataLink _dataLink;
    private ModuleData _moduleData;
    private IModuleState _moduleState;
    private Drive _drive;
    private string _displayName;
    private AsyncActionHelper _asyncHelper;
    /// <summary>
    /// True only when this module created the helper itself, and only then does DisposeInternal
    /// stop it.
    /// </summary>
    private bool _isAsyncHelperOwner;
    string _fwVersion;
    public AsyncActionHelper AsyncHelper { get { return _asyncHelper; } }
    #region Components

    /// <summary>
    /// Set at the start of the first initialization pass, so InitModules does its work at most once
    /// per module.
    /// </summary>
    private bool _modulesInitialized;
    private List<DriveComponent> _components = new List<DriveComponent>();

    #endregion

    #region Modules

    private List<Module> _modules = new List<Module>();

    #endregion

    #endregion

    #endregion

    #region Constructors

    public Module(int offset, IDataLink dataLink, module_t moduleDescriptor, driveData_t driveData, DriveLoader driveLoader, ModuleState moduleState, IComponentFactory componentFactory, Drive drive, Func<module_t, bool> isModuleSupportedCheck, int ioTimeout, int pollMonitorsTimeoutMs, AsyncActionHelper asyncHelper, string firmwareVersion)
    {
      _fwVersion = firmwareVersion;
      Offset = offset;

      // A root module that is itself a Drive becomes its own drive. Sub-modules receive the root's
      // value, so the whole tree reports the same Drive.
      _drive = drive ?? this as Drive;

      _asyncHelper = asyncHelper;
      // When no helper is supplied, the module creates and starts its own and becomes its owner.
      // Sub-modules are handed this helper, so only the top of the tree owns it.
      if (_asyncHelper == null)
      {
        _isAsyncHelperOwner = true;
        _asyncHelper = new AsyncActionHelper();
        _asyncHelper.Start();
      }

      _dataLink = dataLink;
      // A null descriptor yields an empty ID, a non-virtual module, and a display name equal to
      // that empty ID.
      var moduleId = moduleDescriptor != null ? moduleDescriptor.id : string.Empty;
      IsVirtual = moduleDescriptor != null && moduleDescriptor.isVirtual;

      _moduleID = moduleId;
      _displayName = moduleDescriptor != null && !string.IsNullOrEmpty(moduleDescriptor.displayName) ? moduleDescriptor.displayName : _moduleID;

      // Load module data
      _moduleData = driveLoader.LoadModuleData(driveData, moduleId);
      _moduleState = moduleState;

      // Components are created before sub-modules, so a module's own list is filled before its
      // children are built.
      componentFactory.CreateComponentsFor(this, moduleState, _components, ioTimeout, pollMonitorsTimeoutMs, _asyncHelper);

      // Create sub-modules
      if (moduleDescriptor != null && moduleDescriptor.modules != null)
      {
        // Offsets count only accepted sub-modules: for descriptors A, B and C with B rejected, A
        // gets 0 and C gets 1. A null check accepts every descriptor.
        var position = 0;
        foreach (var module_t in moduleDescriptor.modules)
        {
          if (isModuleSupportedCheck == null || isModuleSupportedCheck(module_t))
          {
            // Each child gets a fresh child state from this module's state, plus the same shared
            // objects.
            var module = new Module(position, dataLink, module_t, driveData, driveLoader, moduleState.AddChildState(), componentFactory, _drive, isModuleSupportedCheck, ioTimeout, pollMonitorsTimeoutMs, _asyncHelper, _fwVersion);

            // The parent holds exactly one reference to each child and gives it up in
            // DisposeInternal.
            module.AddRef();
            _modules.Add(module);
            position++;
          }
        }
      }

      // The drive icon is the default. It stays when ModuleData is null or when the type is not
      // one of the four listed.
      Icon = IconSet.ServoDrive_16;

      if (_moduleData != null)
      {
        switch (_moduleData.ModuleType)
        {
          case moduleType_t.drive:
            Icon = IconSet.ServoDrive_16;
            break;

          case moduleType_t.motor:
            Icon = IconSet.ServoMotor16;
            break;

          case moduleType_t.io:
            Icon = IconSet.DigitalIO_16;
            break;

          case moduleType_t.encoderMaster:
            Icon = IconSet.Encoder_16;
            break;

          default:
            break;
        }
      }
    }

    #endregion

    #region Properties

    #region Module/Drive

    public bool IsVirtual { get; }
    public int Offset { get; }
    public string FirmwareVersion { get { return _fwVersion; } }
    public string DisplayName
    {
      get { return _displayName; }
      set
      {
        if (_displayName != value)
        {
          _displayName = value;
          NotifyPropertyChanged("DisplayName");
        }
      }
    }

    public ResourceKey Icon { get; private set; }

    #endregion

    #endregion

    #region Methods

    #region Module/Drive

    /// <summary>
    /// The count starts at zero, so whoever owns a module must call AddRef before a matching
    /// Release can dispose it.
    /// </summary>
    public void AddRef()
    {
      System.Threading.Interlocked.Increment(ref _refCount);
    }

    public void Release()
    {
      // Only the transition to exactly zero disposes; for example, two AddRef calls need two
      // Release calls.
      if (System.Threading.Interlocked.Decrement(ref _refCount) == 0)
      {
        DisposeInternal();
      }
    }

    /// <summary>
    /// Disposes every component and drops the list, releases each child once, and stops the async
    /// helper only if this module created it. After this, GetComponent&lt;T&gt; and
    /// GetComponents&lt;T&gt; return null. A released child is disposed only if no other reference
    /// to it remains.
    /// </summary>
    protected virtual void DisposeInternal()
    {
      if (_components != null)
      {
        foreach (var component in _components)
        {
          component.Dispose();
        }
        _components = null;
      }

      foreach (var module in _modules)
      {
        module.Release();
      }
      _modules.Clear();

      if (_isAsyncHelperOwner && _asyncHelper != null)
      {
        _asyncHelper.Stop();
        _asyncHelper = null;
      }
    }

    /// <summary>
    /// Kept out of DisposeInternal, so reaching a zero count does not dispose the data link that
    /// sub-modules share; the link is closed only when this method is called.
    /// </summary>
    protected void DisposeDataLink()
    {
      if (_dataLink != null)
      {
        _dataLink.Dispose();
        _dataLink = null;
      }
    }

    #region Component handling

    /// <summary>
    /// Walks the base-type chain comparing simple type names, ignoring namespaces, so a component
    /// of a class derived from X matches the name X. The recursion ends at a type with no base
    /// type.
    /// </summary>
    private static bool IsDerivedFrom(string typeName, Type type)
    {
      if (type.Name == typeName)
      {
        return true;
      }
      if (type.BaseType == null)
      {
        return false;
      }
      return IsDerivedFrom(typeName, type.BaseType);
    }

    /// <summary>
    /// Despite the parameter name, this matches the type name of a component or of any of its base
    /// classes, and returns the first match. The match is initialized on every lookup; a failure is
    /// logged and the component is still returned.
    /// </summary>
    public DriveComponent GetComponent(string displayName)
    {
      foreach (var component in _components)
      {
        if (IsDerivedFrom(displayName, component.GetType()))
        {
          try { component.Initialize(); }
          catch (Exception ex)
          {
            Logger.LogMessage(LogMessageType.Error, string.Format("Can not initialize component {0} of module {1}. {2}", component.DisplayName, this.DisplayName, ex.Message), ex);
          }
          return component;
        }
      }
      return null;
    }

    public T GetComponent<T>() where T : DriveComponent
    {
      // Takes the first component assignable to T, or null when none matches or the list has been
      // disposed.
      var retValue = _components != null ? ((IEnumerable<DriveComponent>)_components).FirstOrDefault(m => typeof(T).IsInstanceOfType(m)) as T : null;
      if (retValue != null)
      {
        try { retValue.Initialize(); }
        catch (Exception ex)
        {
          Logger.LogMessage(LogMessageType.Error, string.Format("Can not initialize component {0} of module {1}. {2}", retValue.DisplayName, this.DisplayName, ex.Message), ex);
        }
      }
      return retValue;
    }

    public IEnumerable<T> GetComponents<T>() where T : DriveComponent
    {
      // The query is deferred. The loop below initializes the matches, and the caller's own
      // enumeration runs the query again over the list as it is at that time.
      var retValue = _components != null ? _components.Where(m => typeof(T).IsInstanceOfType(m)).Select(m => m as T) : null;
      if (retValue != null)
      {
        foreach (T component in retValue)
        {
          try { component.Initialize(); }
          catch (Exception ex)
          {
            Logger.LogMessage(LogMessageType.Error, string.Format("Can not initialize component {0} of module {1}. {2}", component.DisplayName, this.DisplayName, ex.Message), ex);
          }
        }
      }
      return retValue;
    }

    public bool IsComponentOverriden(DriveComponent component, Type type)
    {
      return component.IsOverriden(_components, type);
    }

    protected void InitModules()
    {
      if (_modulesInitialized)
      {
        return;
      }
      // The flag is set before any work because the Components getter calls InitModules, so
      // iterating Components here re-enters and returns at once instead of recursing. Each
      // component and each child is guarded separately, so one failure is logged and the rest
      // still initialize.
      _modulesInitialized = true;
      foreach (var component in Components)
      {
        try { component.Initialize(); }
        catch (Exception ex)
        {
          Logger.LogMessage(LogMessageType.Error, string.Format("Can not initialize component {0} of module {1}. {2}", component.DisplayName, this.DisplayName, ex.Message), ex);
        }
      }
      foreach (var module in Modules)
      {
        try { module.InitModules(); }
        catch (Exception ex)
        {
          Logger.LogMessage(LogMessageType.Error, string.Format("Can not initialize module {0}. {1}", module.DisplayName, ex.Message), ex);
        }
      }
    }

    #endregion

    /// <summary>
    /// A change is announced only when the holder actually changes, and it is raised from inside
    /// the lock, so handlers run while _componentLock is held.
    /// </summary>
    public DriveComponent LockedBy
    {
      get { return _lockedBy; }
      private set
      {
        if (_lockedBy != value)
        {
          _lockedBy = value;
          NotifyPropertyChanged("LockedBy");
        }
      }
    }

    private DriveComponent _lockedBy;
    /// <summary>
    /// Number of nested locks taken by LockedBy; the lock clears only when this count drops back to
    /// none.
    /// </summary>
    private int _locksCount;
    private readonly object _componentLock = new object();

    /// <summary>
    /// Non-throwing form of Lock: another holder yields false, while the current holder may lock
    /// again, which increases the count.
    /// </summary>
    public bool TryLock(DriveComponent component)
    {
      lock (_componentLock)
      {
        if (LockedBy != null && component != LockedBy)
        {
          return false;
        }
        LockedBy = component;
        _locksCount++;
        return true;
      }
    }

    /// <summary>
    /// Re-locking by the same component nests. A different component trying to lock while one holds
    /// the lock gets InvalidOperationException.
    /// </summary>
    public void Lock(DriveComponent component)
    {
      lock (_componentLock)
      {
        if (LockedBy != null && component != LockedBy)
        {
          throw new InvalidOperationException("Already there is a lock of an other component!");
        }
        LockedBy = component;
        _locksCount++;
      }
    }

    /// <summary>
    /// Each Unlock undoes one lock: after A locks twice, the first Unlock leaves the count at 1
    /// with A still holding, and the second clears LockedBy. A caller that is not the holder gets
    /// InvalidOperationException.
    /// </summary>
    public void Unlock(DriveComponent component)
    {
      lock (_componentLock)
      {
        if (LockedBy != component)
        {
          throw new InvalidOperationException("Try to unlock not other component!");
        }
        if (_locksCount > 1)
        {
          _locksCount--;
          return;
        }
        _locksCount = 0;
        LockedBy = null;
      }
    }

    #endregion

    #endregion

    #region Properties

    #region Module/Drive

    public Drive Drive { get { return _drive; } }

    public IEnumerable<Module> Modules { get { return _modules; } }

    public IEnumerable<DriveComponent> Components
    {
      get
      {
        // Reading Components triggers one-time initialization of this module's components and of
        // its whole sub-module tree.
        InitModules();
        return _components;
      }
    }

    public ModuleData ModuleData { get { return _moduleData; } }

    public IDataLink DataLink { get { return _dataLink as IDataLink; } }

    public IModuleState State { get { return _moduleState; } }

    public string ModuleID { get { return _moduleID; } }
    #endregion
    #endregion
  }

  /// <summary>
  /// Holds all XML data that are needed for creating and representing a lineare module, as e. g. parameters, walks.
  /// </summary>
  public class ModuleData : NotifyPropertyChangedBase
  {
    #region Fields

    #region Drive values

    private bool _autoDetectPdo = true;
    #endregion

    #endregion

    #region Constructors

    /// <summary>
    /// Stores every argument as given; the descriptor sequences are kept by reference, not copied.
    /// </summary>
    public ModuleData(IEnumerable<deviceParameter_t> parameterDescriptors, IEnumerable<deviceParameter_t> monitorDescriptors, IEnumerable<deviceParameter_t> alarmDescriptors, IEnumerable<deviceParameter_t> infoDescriptors,
      IEnumerable<deviceParameter_t> functionDescriptors, IEnumerable<deviceParameter_t> scopeDescriptors, IEnumerable<deviceParameter_t> pdoDescriptors, IEnumerable<deviceParameter_t> groupDescriptors, bool isMandatory,
      bool defaultIsUsed, string defaultControlMode, IEnumerable<string> controlModeValues, bool autoDetectPdo, string rxPdoMapping, string txPdoMapping, bool absoluteAddressing, int maxRxPdoObjects, int maxTxPdoObjects, int maxRxPdoLength, int maxTxPdoLength, moduleType_t moduleType)
    {
      _parameterDescriptors = parameterDescriptors;
      _monitorDescriptors = monitorDescriptors;
      _alarmDescriptors = alarmDescriptors;
      _infoDescriptors = infoDescriptors;
      _functionDescriptors = functionDescriptors;
      _scopeDescriptors = scopeDescriptors;
      _pdoDescriptors = pdoDescriptors;
      _groupDescriptors = groupDescriptors;

      _isMandatory = isMandatory;
      _defaultIsUsed = defaultIsUsed;
      _defaultControlMode = defaultControlMode;
      _controlModeValues = controlModeValues;
      _autoDetectPdo = autoDetectPdo;
      _rxPdoMapping = rxPdoMapping;
      _txPdoMapping = txPdoMapping;
      _absoluteAddressing = absoluteAddressing;
      _maxRxPdoObjects = maxRxPdoObjects;
      _maxTxPdoObjects = maxTxPdoObjects;
      _maxRxPdoLength = maxRxPdoLength;
      _maxTxPdoLength = maxTxPdoLength;
      _moduleType = moduleType;
    }

    #endregion

    #region Properties

    #region Drive values

    public IEnumerable<deviceParameter_t> ParameterDescriptors { get { return _parameterDescriptors; } }

    public IEnumerable<deviceParameter_t> MonitorDescritors { get { return _monitorDescriptors; } }

    public IEnumerable<deviceParameter_t> AlarmDescriptors { get { return _alarmDescriptors; } }

    public IEnumerable<deviceParameter_t> InfoDescriptors { get { return _infoDescriptors; } }

    public IEnumerable<deviceParameter_t> FunctionDescriptors { get { return _functionDescriptors; } }

    public IEnumerable<deviceParameter_t> ScopeDescriptors { get { return _scopeDescriptors; } }

    public IEnumerable<deviceParameter_t> PdoDescriptors { get { return _pdoDescriptors; } }

    public IEnumerable<deviceParameter_t> GroupDescriptors { get { return _groupDescriptors; } }

    public bool IsMandatory { get { return _isMandatory; } }

    public bool DefaultIsUsed { get { return _defaultIsUsed; } }

    public string DefaultControlMode { get { return _defaultControlMode; } }

    public IEnumerable<string> ControlModeValues { get { return _controlModeValues; } }
    public bool AutoDetectPdo { get { return _autoDetectPdo; } }

    public string RxPdoMapping { get { return _rxPdoMapping; } }

    public string TxPdoMapping { get { return _txPdoMapping; } }

    public bool AbsoluteAddressing { get { return _absoluteAddressing; } }

    public int MaxRxPdoObjects { get { return _maxRxPdoObjects; } }

    public int MaxTxPdoObjects { get { return _maxTxPdoObjects; } }

    public int MaxRxPdoLength { get { return _maxRxPdoLength; } }

    public int MaxTxPdoLength { get { return _maxTxPdoLength; } }

    public moduleType_t ModuleType { get { return _moduleType; } }

    private IEnumerable<deviceParameter_t> _parameterDescriptors;
    private IEnumerable<deviceParameter_t> _monitorDescriptors;
    private IEnumerable<deviceParameter_t> _alarmDescriptors;
    private IEnumerable<deviceParameter_t> _infoDescriptors;
    private IEnumerable<deviceParameter_t> _functionDescriptors;
    private IEnumerable<deviceParameter_t> _scopeDescriptors;
    private IEnumerable<deviceParameter_t> _pdoDescriptors;
    private IEnumerable<deviceParameter_t> _groupDescriptors;
    private bool _isMandatory;
    private bool _defaultIsUsed;
    private string _defaultControlMode;
    private IEnumerable<string> _controlModeValues;
    private bool _absoluteAddressing;
    private string _rxPdoMapping;
    private string _txPdoMapping;
    private int _maxRxPdoObjects;
    private int _maxTxPdoObjects;
    private int _maxRxPdoLength;
    private int _maxTxPdoLength;
    private moduleType_t _moduleType;
    #endregion

    #endregion
  }

  #endregion
}
