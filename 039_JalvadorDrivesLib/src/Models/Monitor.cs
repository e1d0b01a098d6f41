/*
 * Builds monitor values from descriptors and organizes them for display. A Monitor takes its index
 * from its parent when it is a sub-monitor, and can make its value conditional on a dependency
 * parameter. It links to its parent either by reading from the parent's value or by feeding a
 * compound value that replaces it. MonitorResources looks up localized group and monitor names
 * across resource managers, with fallbacks. MonitorsDriveValueGroup derives a three-state
 * visibility from the showable values that the current access mask permits, and pushes a new state
 * to them.
 */
namespace Jalvador.DrivesLib.Models
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Resources;
  using SharedLibrary.XSD;
  using CommunicationsLibrary;
 

  #endregion

  #region Public Classes

  /// <summary>
  /// Represents a drive monitor.
  /// </summary>
  public class Monitor : DriveValue
  {
    #region Constructors

    public Monitor(Module module, deviceParameter_t info, Monitor parent, MonitorsDriveValueGroup group, MonitorResources resources, 
      IEnumerable<ResourceManager> valueResources, bool parentIsValueProvider, IValue value = null)
      : base(info, null)
    {
      // Sub-monitors share their parent's Index and differ only by SubIndex.
      Index = parent == null ? info.number : parent.Index;
      SubIndex = info.index;
      Group = group;

      //show/hide
      IValue condition = null;
      string defaultCondition = string.Empty;
      var paramList = new List<Parameter>();

      // Only the first dependency is checked. The parameter must have the dependency's number as
      // Index and must either be top-level when the dependency is not a sub-parameter or have the
      // dependency's index as SubIndex. A condition is set only when that dependency carries a
      // non-empty default string.
      if(info.Dependencies != null && info.Dependencies.Length > 0)
      {
        // dependencies
        Component_Parameters parametersComponent = module.GetComponent<Component_Parameters>();

        if (parametersComponent != null)
        {

          //get the parameter from the drive..
          Parameter parameter = parametersComponent.Parameters.FirstOrDefault(p => p.Index == info.Dependencies[0].number && ((!info.Dependencies[0].isSubParameter && !p.HasParent) || p.SubIndex == info.Dependencies[0].index));

          if (parameter != null)
          {
            defaultValueInfo_i val = info.Dependencies[0].Item as defaultValueInfo_i;
            if (val != null)
            {
              defaultCondition = val.defaultAsString;
              if (!string.IsNullOrEmpty(defaultCondition))
              {
                condition = parameter.Value;
                paramList.Add(parameter);
              }
            }
          }
        }
      }

      // When no dependency parameter was found, Dependencies stays null rather than empty.
      if (paramList.Any())
      {
        _dependencies = paramList;
      }

      // A supplied value is used as is. Under a parent that provides values, a MonitorValue_Simple
      // reads from the parent's value; otherwise a ParameterValue_Direct is used. Any of these is
      // wrapped in MonitorValue_Conditional when a condition was found.
      if (value != null)
      {
        Value = condition == null ? (IValue)value : new MonitorValue_Conditional(value, condition, defaultCondition);
      }
      else if (parent != null)
      {
        if (parentIsValueProvider)
        {
          value = new MonitorValue_Simple(info, parent.Value, null, valueResources);
          Value = condition == null ? (IValue)value : new MonitorValue_Conditional(value, condition, defaultCondition);
        }
        else
        {
          value = new ParameterValue_Direct(info, valueResources);
          Value = condition == null ? (IValue)value : new MonitorValue_Conditional(value, condition, defaultCondition);
        }

        _parent = parent;
        // Called after Value is set, because AddChild reads the child's Value. When the parent
        // does not provide values, this child feeds the parent's compound value instead.
        parent.AddChild(this, !parentIsValueProvider, valueResources);
      }
      else
      {
        value = new ParameterValue_Direct(info, valueResources);
        Value = condition == null ? (IValue)value : new MonitorValue_Conditional(value, condition, defaultCondition);
      }

      // Comes after Index and SubIndex are set, since the resource key is built from them.
      if (resources != null)
      {
        DisplayName = resources.LoadDriveValueName(this);
      }

      if (Group != null)
      {
        Group.AddDriveValue(this);
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Maps the data type to a width: 16, 32 or 64 bits for the matching signed and unsigned types,
    /// and 8 for every other type.
    /// </summary>
    private static byte GetMonitorValueBitSize(deviceParameter_t info)
    {
      switch (info.dataType)
      {
        case paramDataType_t.Int16:
        case paramDataType_t.UInt16:
          return 16;
        case paramDataType_t.Int32:
        case paramDataType_t.UInt32:
          return 32;
        case paramDataType_t.Int64:
        case paramDataType_t.UInt64:
          return 64;
      }
      return 8;
    }

    /// <summary>
    /// The first value-providing child replaces this monitor's Value with a MonitorValue_Compound.
    /// The compound is built from the current value's descriptor and formatter and sized by that
    /// first child's data type. Later children are added to the same compound.
    /// </summary>
    private void AddChild(Monitor child, bool childIsValueProvider, IEnumerable<ResourceManager> resourceManagers)
    {
      _children.Add(child);

      if (childIsValueProvider)
      {
        var valueProvider = Value as MonitorValue_Compound;
        if (valueProvider == null)
        {
          valueProvider = new MonitorValue_Compound(Value.Info, Value.Formatter, GetMonitorValueBitSize(child.Info), resourceManagers);
          Value = valueProvider;
        }

        valueProvider.AddChild(child.Value);
      }
    }

    #endregion

    #region Properties

    public IEnumerable<DriveValue> Dependencies
    {
      get { return _dependencies; }
    }

    public IEnumerable<Monitor> Children
    {
      get { return _children; }
    }

    /// <summary>
    /// Stored in the descriptor's visible flag, so a change is written into the deviceParameter_t
    /// itself.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        return Info.visible;
      }
      set
      {
        if (Info.visible != value)
        {
          Info.visible = value;
          NotifyPropertyChanged("IsVisible");
        }
      }
    }
    #region Drive values

    public uint SubIndex { get; private set; }

    public bool HasParent
    {
      get { return _parent != null; }
    }

    public bool HasChildren
    {
      get { return _children.Count > 0; }
    }

    #region Dependencies

    private Monitor _parent;
    private IEnumerable<DriveValue> _dependencies;
    private List<Monitor> _children = new List<Monitor>();
    #endregion
   

    #endregion

    #endregion
  }

  #endregion

  public class MonitorResources : IDriveResources
  {
    #region Fields

    private List<ResourceManager> _resourceManagers = new List<ResourceManager>();

    #endregion

    #region Constructors

    /// <summary>
    /// The supplied managers are queried in the order given; with none, name lookups use the
    /// built-in fallbacks.
    /// </summary>
    public MonitorResources(params ResourceManager[] resourceManagers)
    {
      if (resourceManagers.Length > 0)
      {
        _resourceManagers.AddRange(resourceManagers);
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// For group 3 this looks up Str_Monitors_3_GroupName. The first manager returning a non-empty
    /// string wins and a manager that throws is skipped. If none succeeds, the formatted default
    /// group text is returned.
    /// </summary>
    public string GroupName(int group)
    {
      var resName = string.Format("Str_Monitors_{0}_GroupName", group);
      if (_resourceManagers.Count == 0)
      {
        return string.Format(Jalvador.DrivesLib.Properties.Localizable.StrMonitorGroup_0_, group);
      }

      foreach (var resourceManager in _resourceManagers)
      {
        try
        {
          var lString = resourceManager.GetString(resName);
          if (!string.IsNullOrEmpty(lString))
          {
            return lString;
          }
        }
        catch (Exception)
        {
        }
      }
      return string.Format(Jalvador.DrivesLib.Properties.Localizable.StrMonitorGroup_0_, group);
    }

    public string LoadDriveValueName(DriveValue driveValue)
    {
      var monitor = driveValue as Monitor;
      if (monitor == null)
      {
        return null;
      }

      // Key example: Index 5 and SubIndex 2 give Str_Monitor5_2_Name for a sub-parameter and
      // Str_Monitor5_Name otherwise.
      var resName = !monitor.Info.isSubParameter ? string.Format("Str_Monitor{0}_Name", monitor.Index) : string.Format("Str_Monitor{0}_{1}_Name", monitor.Index, monitor.SubIndex);
      if (_resourceManagers.Count == 0)
      {
        return monitor.Info.name;
      }

      foreach (var resourceManager in _resourceManagers)
      {
        try
        {
          var lString = resourceManager.GetString(resName);
          if (!string.IsNullOrEmpty(lString))
          {
            // The localized name is written back into the descriptor, so it also becomes the
            // fallback for later calls.
            monitor.Info.name = lString;
            return monitor.Info.name;
          }
        }
        catch (Exception)
        {
        }
      }
      return monitor.Info.name;
    }

    public anyDescription_t LoadDriveValueDescription(DriveValue driveValue)
    {
      var monitor = driveValue as Monitor;
      if (monitor == null)
      {
        return null;
      }

      // The description comes straight from the descriptor, without localization.
      return monitor.Info.description;
    }

    public IEnumerable<ResourceManager> Resources { get { return _resourceManagers; } }

    #endregion
  }

  public class MonitorsDriveValueGroup : DriveValueGroup
  {
    #region Constructors

    public MonitorsDriveValueGroup(uint groupId, IDriveResources resources)
      : base(groupId, resources)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Both this and the access mask raise IsVisible, so listeners re-read the group's visibility.
    /// </summary>
    public bool IsDriveInHighAuthority
    {
      get { return _isDriveInHighAuthority; }
      set
      {
        if (_isDriveInHighAuthority != value)
        {
          _isDriveInHighAuthority = value;
          NotifyPropertyChanged("IsVisible");
        }
      }
    }

    public int DriveCurrentAccessMask
    {
      get { return _driveCurrentAccessMask; }
      set
      {
        if (_driveCurrentAccessMask != value)
        {
          _driveCurrentAccessMask = value;
          NotifyPropertyChanged("IsVisible");
        }
      }
    }

    private IEnumerable<DriveValue> ShowableDriveValues
    {
      get
      {
        // A value counts when it is showable and either not advanced or all bits of its advanced
        // mask are in the current mask. With a current mask of 0b0110, an item mask of 0b0010
        // passes and 0b1010 does not.
        return DriveValues.Where(dv => dv.Info.showable && (!dv.Info.isAdvancedParameter || (dv.Info.advancedAccessMask & DriveCurrentAccessMask) == dv.Info.advancedAccessMask));
      }
    }

    public bool? IsVisible
    {
      // Three-state result: false when no counted value is visible, including when none are
      // counted; true when all are; null when they are mixed.
      get
      {
        // If no drive values is visible, return false
        if (!ShowableDriveValues.Any(dv => dv.Info.visible))
        {
          return false;
        }

        // If all drive values are visible, return true, else null
        return ShowableDriveValues.All(dv => dv.Info.visible) ? (bool?)true : null;
      }
      set
      {
        // Setting null applies false, unless the state is already mixed, in which case nothing
        // happens.
        if (IsVisible != value)
        {
          UpdateVisibility(value ?? false);
        }
      }
    }

    internal void UpdateVisibility()
    {
      // A call made while an update is already running returns at once, which prevents re-entry
      // through the notifications raised here.
      if (_updatingVisibility)
      {
        return;
      }

      try
      {
        _updatingVisibility = true;
        NotifyPropertyChanged("IsVisible");
      }
      finally
      {
        _updatingVisibility = false;
      }
    }

    internal void UpdateVisibility(bool newState)
    {
      if (_updatingVisibility)
      {
        return;
      }

      try
      {
        _updatingVisibility = true;

        // Every counted value must be a Monitor, since Cast throws on any other type.
        foreach (var drValue in ShowableDriveValues.Cast<Monitor>())
        {
          drValue.IsVisible = newState;
        }

        NotifyPropertyChanged("IsVisible");
      }
      finally
      {
        _updatingVisibility = false;
      }
    }

    private bool _isDriveInHighAuthority;
    private int _driveCurrentAccessMask;
    private bool _updatingVisibility;
    #endregion
  }
}
