/*
 * Wraps one EtherCAT axis for a device dialog and exposes its profile, drive readings and property
 * groups as change-notifying properties. Assigning the axis subscribes to its property changes and
 * takes an update lock, and replacing or clearing it undoes both. InitPropertyGroups builds four
 * property groups from the device extension's properties. InitBlockDriveData allocates a monitor
 * parameter block, and each BlockUpdated event copies its values into the position, word, velocity
 * and torque properties. The expected sequence is construct, InitPropertyGroups and
 * InitBlockDriveData, repeated UpdateBlockValues, then ReleaseBlockDriveData and Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.PRMBLK;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;
using Jalvador.SharedLibrary.Properties;
using Localizable = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
  internal class AxisRef : NotifyPropertyChangedBase, IDisposable
  {
    /// <summary>
    /// Allocated by InitBlockDriveData and set back to null by OnDriveStatusBlockReset; the other
    /// methods copy it to a local before use because of that reset.
    /// </summary>
    private IParamBlock _blockDriveStatus;
    private EtherCATAxis _axis;
    /// <summary>
    /// Held only while an axis is attached, and disposed before the axis reference changes.
    /// </summary>
    private IDisposable _axisUpdateLock;
    private DevicePropertyGroup _axisProperties;
    private DevicePropertyGroup _profileProperties;
    private DevicePropertyGroup _deviceStateProperties;
    private DevicePropertyGroup _encoderProperties;
    /// <summary>
    /// Both flags start true and keep that value if the constructor gets a null axis, because the
    /// Axis setter body then never runs CheckForControlWordStatusWord.
    /// </summary>
    private bool _hasStatusWord = true;
    private bool _hasControlWord = true;
    public IController Controller { get; private set; }

    public EtherCATAxis Axis
    {
      get { return _axis; }
      private set
      {
        // The old axis is detached, and its lock released, before the new one is stored, so no
        // handler or lock outlives the axis it belongs to.
        if (_axis != value)
        {
          if (_axis != null)
          {
            _axis.PropertyChanged -= OnAxis_PropertyChanged;
          }

          if (_axisUpdateLock != null)
          {
            _axisUpdateLock.Dispose();
            _axisUpdateLock = null;
          }

          _axis = value;

          if (_axis != null)
          {
            // Removing before adding keeps exactly one subscription even if the handler was
            // already attached to this axis.
            _axis.PropertyChanged -= OnAxis_PropertyChanged;
            _axis.PropertyChanged += OnAxis_PropertyChanged;
          }

          if (_axis != null)
          {
            _axisUpdateLock = _axis.GetUpdateLock();
          }

          // Profile, ProfileNo and CtrlMode read through _axis, so they are announced as changed
          // along with Axis.
          NotifyPropertyChanged("Axis");
          NotifyPropertyChanged("Profile");
          NotifyPropertyChanged("ProfileNo");
          NotifyPropertyChanged("CtrlMode");
          CheckForControlWordStatusWord();
        }
      }
    }
    /// <summary>
    /// Returns -1 without an axis or inner Axis; InitBlockDriveData and CanResetFault use this as
    /// their guard.
    /// </summary>
    public int AxisIndex { get { return (_axis == null || _axis.Axis == null) ? -1 : _axis.Axis.Index; } }

    void CheckForControlWordStatusWord()
    {
      var hasCW = false;
      var hasSW = false;
      ProfileInfo_t profile = this.Profile;
      if (profile != null)
      {
        // A PDO entry belongs to this axis when its AxisOffset equals this axis index minus the
        // base axis index; for example, index 5 with base 3 gives offset 2.
        var axisOffset = CalculateProfileAxisOffset();
        if (profile.RxPDOEntries != null)
        {
          foreach (var item in profile.RxPDOEntries)
          {
            // There is no break, so one matching CW entry is enough and extra matches change
            // nothing.
            if (item.Type == PDOEntry_t.EType.CW && item.AxisOffset == axisOffset)
            {
              hasCW = true;
            }
          }
        }

        if (profile.TxPDOEntries != null)
        {
          foreach (var item in profile.TxPDOEntries)
          {
            if (item.Type == PDOEntry_t.EType.SW && item.AxisOffset == axisOffset)
            {
              hasSW = true;
            }
          }
        }
      }

      // Both flags become false when there is no profile or when no entry matches the offset.
      HasControlWord = hasCW;
      HasStatusWord = hasSW;
    }

    void OnAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only these three names are forwarded, because only these properties of this class pass
      // straight through to the axis.
      if (e.PropertyName == "Profile" || e.PropertyName == "ProfileNo" || e.PropertyName == "CtrlMode")
      {
        NotifyPropertyChanged(e.PropertyName);
      }

      if (e.PropertyName == "Profile")
      {
        // A new profile can change the PDO entries, so the word flags are computed again.
        CheckForControlWordStatusWord();
      }
    }

    public DevicePropertyGroup AxisProperties
    {
      get { return _axisProperties; }
      private set
      {
        if (_axisProperties != value)
        {
          _axisProperties = value;
          NotifyPropertyChanged("AxisProperties");
        }
      }
    }

    public DevicePropertyGroup ProfileProperties
    {
      get { return _profileProperties; }
      private set
      {
        if (_profileProperties != value)
        {
          _profileProperties = value;
          NotifyPropertyChanged("ProfileProperties");
        }
      }
    }

    public DevicePropertyGroup DeviceStateProperties
    {
      get { return _deviceStateProperties; }
      private set
      {
        if (_deviceStateProperties != value)
        {
          _deviceStateProperties = value;
          NotifyPropertyChanged("DeviceStateProperties");
        }
      }
    }

    public DevicePropertyGroup EncoderProperties
    {
      get { return _encoderProperties; }
      private set
      {
        if (_encoderProperties != value)
        {
          _encoderProperties = value;
          NotifyPropertyChanged("EncoderProperties");
        }
      }
    }

    public int? CtrlMode { get { return _axis == null ? (int?)null : _axis.CtrlMode; } }

    /// <summary>
    /// Gives 0 when either the axis or its inner Axis is missing.
    /// </summary>
    public int ActualAtype { get { return _axis == null ? 0 : (_axis.Axis == null ? 0 : _axis.Axis.Type); } }

    public ProfileInfo_t Profile { get { return _axis == null ? null : _axis.Profile; } }

    public int? ProfileNo { get { return _axis == null ? (int?)null : _axis.ProfileNo; } }

    /// <summary>
    /// Reinterprets the raw status word bits as flags; this property has no backing field and is
    /// announced from the StatusWord setter.
    /// </summary>
    public EtherCATDevice.StatusFlags StatusFlags { get { return (EtherCATDevice.StatusFlags)StatusWord; } }

    ushort _statusWord;
    public ushort StatusWord
    {
      get { return _statusWord; }
      set
      {
        if (_statusWord != value)
        {
          _statusWord = value;
          NotifyPropertyChanged("StatusWord");
          NotifyPropertyChanged("StatusFlags");
          // CanResetFault is recomputed only when the status word changes, and needs both a valid
          // axis index and the fault bit.
          CanResetFault = AxisIndex >= 0 && StatusFlags.HasFlag(EtherCATDevice.StatusFlags._03_Fault);
        }
      }
    }

    public bool HasStatusWord
    {
      get { return _hasStatusWord; }
      private set
      {
        if (_hasStatusWord != value)
        {
          _hasStatusWord = value;
          NotifyPropertyChanged("HasStatusWord");
        }
      }
    }

    public EtherCATDevice.ControlFlags ControlFlags { get { return (EtherCATDevice.ControlFlags)ControlWord; } }

    ushort _controlWord;
    public ushort ControlWord
    {
      get { return _controlWord; }
      set
      {
        if (_controlWord != value)
        {
          _controlWord = value;
          NotifyPropertyChanged("ControlWord");
          NotifyPropertyChanged("ControlFlags");
        }
      }
    }

    public bool HasControlWord
    {
      get { return _hasControlWord; }
      private set
      {
        if (_hasControlWord != value)
        {
          _hasControlWord = value;
          NotifyPropertyChanged("HasControlWord");
        }
      }
    }

    bool _canResetFault;
    public bool CanResetFault
    {
      get { return _canResetFault; }
      set
      {
        if (_canResetFault != value)
        {
          _canResetFault = value;
          NotifyPropertyChanged("CanResetFault");
        }
      }
    }

    long _demandPosition;
    public long DemandPosition
    {
      get { return _demandPosition; }
      set
      {
        if (_demandPosition != value)
        {
          _demandPosition = value;
          NotifyPropertyChanged("DemandPosition");
        }
      }
    }

    long _measuredPosition;
    public long MeasuredPosition
    {
      get { return _measuredPosition; }
      set
      {
        if (_measuredPosition != value)
        {
          _measuredPosition = value;
          NotifyPropertyChanged("MeasuredPosition");
        }
      }
    }

    long _driveTarget;
    public long DriveTarget
    {
      get { return _driveTarget; }
      set
      {
        if (_driveTarget != value)
        {
          _driveTarget = value;
          NotifyPropertyChanged("DriveTarget");
        }
      }
    }

    long _drivePosition;
    public long DrivePosition
    {
      get { return _drivePosition; }
      set
      {
        if (_drivePosition != value)
        {
          _drivePosition = value;
          NotifyPropertyChanged("DrivePosition");
        }
      }
    }

    int _driveVelocity;
    public int DriveVelocity
    {
      get { return _driveVelocity; }
      set
      {
        if (_driveVelocity != value)
        {
          _driveVelocity = value;
          NotifyPropertyChanged("DriveVelocity");
        }
      }
    }

    int _driveTorque;
    public int DriveTorque
    {
      get { return _driveTorque; }
      set
      {
        if (_driveTorque != value)
        {
          _driveTorque = value;
          NotifyPropertyChanged("DriveTorque");
        }
      }
    }

    /// <summary>
    /// _baseAxis is set before Axis because the Axis setter runs CheckForControlWordStatusWord,
    /// which needs the base axis to compute the offset.
    /// </summary>
    public AxisRef(IController controller, EtherCATAxis axis, AxisRef baseAxis)
    {
      this.Controller = controller;
      _baseAxis = baseAxis;
      this.Axis = axis;
    }

    public void InitPropertyGroups()
    {
      // Without an extension or its property list, every group is merged with an empty list.
      IIntelligentDeviceExtension deviceExt = (Axis == null) ? null : Axis.DeviceExtension;
      IList<IIntelligentDeviceProperty> deviceProperties =
        (deviceExt == null || deviceExt.Properties == null) ?
        new List<IIntelligentDeviceProperty>() : new List<IIntelligentDeviceProperty>(deviceExt.Properties);

      List<IIntelligentDeviceProperty> properties = null;

      // Every group starts from its own fresh list, so locally added properties never leak into
      // another group.
      properties = new List<IIntelligentDeviceProperty>();
      AxisProperties = DeviceControlBase.MergePropertyGroup("DeviceInfo", Jalvador.SharedLibrary.Properties.Localizable.StrDeviceInfo,
        properties, deviceProperties, true);

      properties = new List<IIntelligentDeviceProperty>();
      DeviceStateProperties = DeviceControlBase.MergePropertyGroup("DeviceState", Localizable.StrState,
        properties, deviceProperties, true);

      properties = new List<IIntelligentDeviceProperty>();
      // The profile entries are added only if a profile exists at this moment. Their getters are
      // lambdas that run later, so they check for a null Profile again.
      if (Profile != null)
      {
        properties.Add(new IntelligentDeviceProperty(Localizable.StrProfileNo, Localizable.StrProfileNo, "ProfileInfo", "ProfileNo",
          () => Profile == null ? 0 : Profile.ProfileNo,
          this, null));
        properties.Add(new IntelligentDeviceProperty(Localizable.StrCtrlMode, Localizable.StrCtrlMode, "ProfileInfo", "ActualAtype",
          () => ActualAtype,
          this, new EtherCATCtrlModeConverter()));
        properties.Add(new IntelligentDeviceProperty(Localizable.StrRxPDO, Localizable.StrRxPDO, "ProfileInfo", "RxPDOEntries",
          () => Profile == null ? null : Profile.RxPDOEntries,
          this, Singleton<EtherCATPDOConverter>.Instance));
        properties.Add(new IntelligentDeviceProperty(Localizable.StrTxPDO, Localizable.StrTxPDO, "ProfileInfo", "TxPDOEntries",
          () => Profile == null ? null : Profile.TxPDOEntries,
          this, Singleton<EtherCATPDOConverter>.Instance));
      }

      ProfileProperties = DeviceControlBase.MergePropertyGroup("ProfileInfo", Localizable.StrProfileInfo,
        properties, deviceProperties, true);

      properties = new List<IIntelligentDeviceProperty>();
      EncoderProperties = DeviceControlBase.MergePropertyGroup("Encoder", Localizable.StrEncoder,
        properties, deviceProperties, true);
    }

    public void InitBlockDriveData(ICommunicationsContext context)
    {
      int axis = AxisIndex;
      // Without an axis index no block is allocated, so UpdateBlockValues and UpdateStatus then do
      // nothing.
      if (axis < 0) { return; }

      var blockHandler = this.Controller.ParamBlockHandler;

      // These aliases must match the names read back in OnDriveStatusBlockChange, or
      // GetValueByAlias throws.
      var items = new ItemsList_t(BlockType_t.Monitor,
        new string[] { "DPOS", "MPOS", "DRIVE_STATUS", "DRIVE_CONTROLWORD", "DAC_OUT", "ENCODER", "DRIVE_VELOCITY", "DRIVE_TORQUE" });
      _blockDriveStatus = blockHandler.AllocateBlock(items, context);
      if (_blockDriveStatus != null)
      {
        // The handlers are attached before the first UpdateValues call, which passes true as the
        // first argument, as UpdateBlockValues does for a full update.
        _blockDriveStatus.BlockUpdated += OnDriveStatusBlockChange;
        _blockDriveStatus.BlockReset += OnDriveStatusBlockReset;
        _blockDriveStatus.UpdateValues(true, axis, context);
      }
    }

    public void ReleaseBlockDriveData(ICommunicationsContext context)
    {
      // Copying to a local guards against OnDriveStatusBlockReset clearing the field during the
      // call. The field itself is cleared only by that handler.
      var block = _blockDriveStatus;
      if (block != null)
      {
        block.ReleaseBlock(context);
      }
    }

    public bool UpdateBlockValues(ICommunicationsContext context, bool fullUpdate)
    {
      var block = _blockDriveStatus;
      if (block != null)
      {
        block.UpdateValues(fullUpdate, AxisIndex, context);
      }
      // Returns true whether or not a block was updated.
      return true;
    }

    double GetValueByAlias(IParamBlock block, string alias)
    {
      if (block == null) { throw new ArgumentNullException("block"); }
      if (string.IsNullOrEmpty(alias)) { throw new ArgumentNullException("alias"); }

      // The lookup is scoped to this axis's index, so the same block can hold values for several
      // axes.
      var paramInfo = block.GetParamInfo(alias, AxisIndex);
      if (paramInfo == null)
      {
        throw new ArgumentException(string.Format(Localizable.Str_0_ParameterNotFound, alias), "alias");
      }

      // The value is parsed with the invariant culture; text that is not a number makes
      // double.Parse throw FormatException.
      return double.Parse(paramInfo.Value, CultureInfo.InvariantCulture);
    }

    void OnDriveStatusBlockChange(IParamBlock block)
    {
      // Each double is cast to the property type, which truncates toward zero; for example, 12.7
      // becomes 12. A missing alias throws here, and the properties not yet set keep their old
      // values.
      DemandPosition = (long)GetValueByAlias(block, "DPOS");
      MeasuredPosition = (long)GetValueByAlias(block, "MPOS");
      // Assigning StatusWord also refreshes StatusFlags and CanResetFault through its setter.
      StatusWord = (ushort)GetValueByAlias(block, "DRIVE_STATUS");
      ControlWord = (ushort)GetValueByAlias(block, "DRIVE_CONTROLWORD");
      DriveTarget = (long)GetValueByAlias(block, "DAC_OUT");
      DrivePosition = (long)GetValueByAlias(block, "ENCODER");
      DriveVelocity = (int)GetValueByAlias(block, "DRIVE_VELOCITY");
      DriveTorque = (int)GetValueByAlias(block, "DRIVE_TORQUE");
    }

    void OnDriveStatusBlockReset(IParamBlock block)
    {
      // Both handlers are detached from the block that was reset. The field is cleared only if it
      // still refers to that block, so a newer block stays in place.
      block.BlockReset -= OnDriveStatusBlockReset;
      block.BlockUpdated -= OnDriveStatusBlockChange;
      if (_blockDriveStatus == block)
      {
        _blockDriveStatus = null;
      }
    }

    void UpdateStatus(ICommunicationsContext context, bool fullUpdate)
    {
      // Unlike UpdateBlockValues, this method returns early when no axis is attached.
      if (_axis == null) { return; }

      var block = _blockDriveStatus;
      if (block != null)
      {
        block.UpdateValues(fullUpdate, AxisIndex, context);
      }
    }

    internal void FaultReset()
    {
      var axis = Axis;
      if (axis != null)
      {
        axis.ResetFault();
      }
    }

    public void Dispose()
    {
      // The Axis setter does the detaching here: it removes the handler and disposes the update
      // lock.
      Axis = null;

      // Each group is disposed and then cleared through its setter, which raises a change
      // notification for that group.
      if (AxisProperties != null) { AxisProperties.Dispose(); AxisProperties = null; }
      if (DeviceStateProperties != null) { DeviceStateProperties.Dispose(); DeviceStateProperties = null; }
      if (ProfileProperties != null) { ProfileProperties.Dispose(); ProfileProperties = null; }
      if (EncoderProperties != null) { EncoderProperties.Dispose(); EncoderProperties = null; }
    }
    private AxisRef _baseAxis;

    private int CalculateProfileAxisOffset()
    {
      // Gives 0 without a base axis, so PDO entries with offset 0 are matched.
      return _baseAxis == null ? 0 : this.AxisIndex - this._baseAxis.AxisIndex;
    }
  }
}
