/*
 * Lets a robot axis definition be edited through bindable string and flag properties. Each setter
 * writes to a value field, either one on the axis or one held locally for the ratios. It then
 * raises IsModified, which BaseVM passes up to the parent, and notifies the change. The
 * constructor registers the fields under their property names in _nameMap, which BaseVM.getError
 * uses for validation. HasCompensation adds or removes the compensation ratio fields from that
 * map. getError also checks the compensation master axis, and Dispose unhooks the handler on the
 * user parameter collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Jalvador.BaseLib;
using static Jalvador.Lib3D.Model.Joint;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.RoboTool
{
  /// <summary>
  /// Viewmodel for the mode of an axis.
  /// </summary>
  class AxisVM : BaseVM
  {
    /// <summary>
    /// Assigned once in the constructor, which rejects null, so every member may dereference it
    /// without checks.
    /// </summary>
    private RobotDef.AxisBase _axis;

    /// <summary>
    /// Returns a new field on each call, so each AxisVM owns a separate instance through its field
    /// initializer.
    /// </summary>
    public static ValueField_L CreateGearRatioMultiplierField()
    {
      return new ValueField_L('(', 0, Int32.MaxValue, '\0', null);
    }

    public static ValueField_L_NonZero CreateGearRatioDividerField()
    {
      return new ValueField_L_NonZero('\0', Int32.MinValue, Int32.MaxValue, '\0', null);
    }

    public RobotDef.AxisBase Axis { get { return _axis; } }

    /// <summary>
    /// Comparing text first means re-entering the same string neither marks the tree modified nor
    /// raises a notification. The properties below follow the same pattern.
    /// </summary>
    public string MaxSpeed
    {
      get { return _axis.MaxSpeed.ValueAsString; }
      set
      {
        if (_axis.MaxSpeed.ValueAsString != value)
        {
          _axis.MaxSpeed.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("MaxSpeed");
        }
      }
    }
    public string MaxAccel
    {
      get { return _axis.MaxAccel.ValueAsString; }
      set
      {
        if (_axis.MaxAccel.ValueAsString != value)
        {
          _axis.MaxAccel.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("MaxAccel");
        }
      }
    }
    public string MaxJerk
    {
      get { return _axis.MaxJerk.ValueAsString; }
      set
      {
        if (_axis.MaxJerk.ValueAsString != value)
        {
          _axis.MaxJerk.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("MaxJerk");
        }
      }
    }
    public string MaxTorque
    {
      get { return _axis.MaxTorque.ValueAsString; }
      set
      {
        if (_axis.MaxTorque.ValueAsString != value)
        {
          _axis.MaxTorque.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("MaxTorque");
        }
      }
    }

    public string JogSpeed
    {
      get { return _axis.JogSpeed.ValueAsString; }
      set
      {
        if (_axis.JogSpeed.ValueAsString != value)
        {
          _axis.JogSpeed.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("JogSpeed");
        }
      }
    }

    public string JogAccel
    {
      get { return _axis.JogAccel.ValueAsString; }
      set
      {
        if (_axis.JogAccel.ValueAsString != value)
        {
          _axis.JogAccel.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("JogAccel");
        }
      }
    }

    public string ForwardLimit
    {
      get { return _axis.ForwardLimit.ValueAsString; }
      set
      {
        if (_axis.ForwardLimit.ValueAsString != value)
        {
          _axis.ForwardLimit.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("ForwardLimit");
        }
      }
    }

    public string ReverseLimit
    {
      get { return _axis.ReverseLimit.ValueAsString; }
      set
      {
        if (_axis.ReverseLimit.ValueAsString != value)
        {
          _axis.ReverseLimit.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("ReverseLimit");
        }
      }
    }

    /// <summary>
    /// Any nonzero stored value reads as true. Setting true over a stored 2 compares equal, so the
    /// 2 is kept. A real change always writes 1 or 0.
    /// </summary>
    public bool DirectionInvert
    {
      get { return _axis.DirectionInvert.Value != 0; }
      set
      {
        if ((_axis.DirectionInvert.Value != 0) != value)
        {
          _axis.DirectionInvert.Value = (value ? 1 : 0);
          IsModified = true;
          NotifyPropertyChanged("DirectionInvert");
        }
      }
    }

    public string FollowingErrorLimit
    {
      get { return _axis.FollowingErrorLimit.ValueAsString; }
      set
      {
        if (_axis.FollowingErrorLimit.ValueAsString != value)
        {
          _axis.FollowingErrorLimit.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("FollowingErrorLimit");
        }
      }
    }

    public string EncoderCountsPerRevolution
    {
      get { return _axis.EncoderCountsPerRevolution.ValueAsString; }
      set
      {
        if (value != _axis.EncoderCountsPerRevolution.ValueAsString)
        {
          _axis.EncoderCountsPerRevolution.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("EncoderCountsPerRevolution");
        }
      }
    }

    public string MmPerRevolution
    {
      get { return _axis.MmPerRevolution.ValueAsString; }
      set
      {
        if (value != _axis.MmPerRevolution.ValueAsString)
        {
          _axis.MmPerRevolution.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged("MmPerRevolution");
        }
      }
    }

    /// <summary>
    /// The initializer runs before the constructor body, which then loads the axis's gear ratio
    /// into this field.
    /// </summary>
    private ValueField_L _gearRatioMultiplier = CreateGearRatioMultiplierField();

    public string GearRatioMultiplier
    {
      get { return _gearRatioMultiplier.ValueAsString; }
      set
      {
        if (value != _gearRatioMultiplier.ValueAsString)
        {
          // The text is stored first so that the field's Value reflects the new text before it is
          // copied into the model.
          _gearRatioMultiplier.ValueAsString = value;
          // Changes made in the text box go directly to the model's gear ratio
          _axis.GearRatio.Multiplier = _gearRatioMultiplier.Value;
          IsModified = true;
          NotifyPropertyChanged("GearRatioMultiplier");
        }
      }
    }
    private ValueField_L_NonZero _gearRatioDivider = CreateGearRatioDividerField();
    public string GearRatioDivider
    {
      get { return _gearRatioDivider.ValueAsString; }
      set
      {
        if (value != _gearRatioDivider.ValueAsString)
        {
          _gearRatioDivider.ValueAsString = value;
          // Changes made in the text box go directly to the model's gear ratio
          _axis.GearRatio.Divider = _gearRatioDivider.Value;
          IsModified = true;
          NotifyPropertyChanged("GearRatioDivider");
        }
      }
    }

    /// <summary>
    /// Starts false. The constructor assigns HasCompensation only afterwards, so the setter body
    /// runs only if the axis has compensation enabled.
    /// </summary>
    private bool _hasCompensation;

    public bool HasCompensation
    {
      get { return _hasCompensation; }
      set
      {
        if (value != _hasCompensation)
        {
          // One assignment keeps the axis flag and the local copy in step.
          _axis.HasCompensation = _hasCompensation = value;
          IsModified = true;
          // Once these entries are removed, BaseVM.getError no longer sees the fields. Their
          // errors are then skipped for a single column and for the whole-class check alike.
          if (!_hasCompensation)
          {
            // Remove rules and fields that we don't need/want to process
            _nameMap.Remove("CompensationRatioMultiplier");
            _nameMap.Remove("CompensationRatioDivider");
          }
          else
          {
            // Indexer assignment replaces any existing entry, so it cannot throw on a duplicate
            // key the way Dictionary.Add would.
            _nameMap["CompensationRatioMultiplier"] = _compensationRatioMultiplier;
            _nameMap["CompensationRatioDivider"] = _compensationRatioDivider;
          }
          NotifyPropertyChanged("HasCompensation");
          // We need to explicitely notify the translation ratio and master axis
          // so their seperators are enabled correctly in the listview.
          NotifyPropertyChanged("CompensationRatioMultiplier");
          NotifyPropertyChanged("CompensationRatioDivider");
          NotifyPropertyChanged("CompensationMasterAxis");
        }
      }
    }
    /// <summary>
    /// Not registered in _nameMap. getError validates it directly, and only while compensation is
    /// enabled.
    /// </summary>
    public int CompensationMasterAxis
    {
      get { return _axis.CompensationMasterAxis; }
      set
      {
        if (_axis.CompensationMasterAxis != value)
        {
          _axis.CompensationMasterAxis = value;
          IsModified = true;
          NotifyPropertyChanged("CompensationMasterAxis");
        }
      }
    }
    /// <summary>
    /// Built inline rather than by the factory methods above, with its own constructor arguments.
    /// </summary>
    private ValueField_L _compensationRatioMultiplier = new ValueField_L('\0', Int32.MinValue, Int32.MaxValue, '\0', null);

    public string CompensationRatioMultiplier
    {
      get { return _compensationRatioMultiplier.ValueAsString; }
      set
      {
        if (value != _compensationRatioMultiplier.ValueAsString)
        {
          _compensationRatioMultiplier.ValueAsString = value;
          // Changes made in the text box go directly to the model's gear ratio
          _axis.CompensationRatio.Multiplier = _compensationRatioMultiplier.Value;
          IsModified = true;
          NotifyPropertyChanged("CompensationRatioMultiplier");
        }
      }
    }
    private ValueField_L_NonZero _compensationRatioDivider = new ValueField_L_NonZero('\0', Int32.MinValue, Int32.MaxValue, '\0', null);
    public string CompensationRatioDivider
    {
      get { return _compensationRatioDivider.ValueAsString; }
      set
      {
        if (value != _compensationRatioDivider.ValueAsString)
        {
          _compensationRatioDivider.ValueAsString = value;
          // Changes made in the text box go directly to the model's gear ratio
          _axis.CompensationRatio.Divider = _compensationRatioDivider.Value;
          IsModified = true;
          NotifyPropertyChanged("CompensationRatioDivider");
        }
      }
    }

    /// <summary>
    /// Returns the axis's own collection. Edits made through it are caught by
    /// UserAxisParametersCollectionChanged, which marks the tree modified.
    /// </summary>
    public ObservableCollection<RobotDef.AxisBase.AxisParam> UserParameters { get { return _axis.UserParameters; } }

    /// <summary>
    /// The empty setter discards the value, so a binding that writes back cannot change the axis
    /// index.
    /// </summary>
    public int Index { get { return _axis.Index; } set { } }

    /// <summary>
    /// Returns whether this is a real axis.
    /// </summary>
    /// <value>True if this axis is a real axis.</value>
    public bool IsRealAxis { get { return _axis.IsRealAxis; } }

    /// <summary>
    /// Mapping to an axis from the motion controller. 
    /// </summary>
    /// <value>Axis index This axis is mapped to.</value>
    public int MCAxis
    {
      get { return _axis.MCAxis; }
      set
      {
        if (value != _axis.MCAxis)
        {
          _axis.MCAxis = value;
          IsModified = true;
          NotifyPropertyChanged("MCAxis");
        }
      }
    }

    public JointType AxisType { get { return _axis.AxisType; } }
    /// <summary>
    /// Validated only if Root.IsRPSV2Enabled was true when this viewmodel was constructed.
    /// </summary>
    public string HomePosition
    {
        get { return _axis.HomePosition.ValueAsString; }
        set 
        { 
            if (_axis.HomePosition.ValueAsString != value) 
            { 
                _axis.HomePosition.ValueAsString = value; 
                IsModified = true; 
                NotifyPropertyChanged("HomePosition"); 
            } 
        }
    }

    /// <summary>
    /// The constructor reads Root, which walks the Parent chain. If no ancestor is a
    /// ROBOT_DEFINITIONS_ContentModel, Root is null and the IsRPSV2Enabled check throws a
    /// NullReferenceException.
    /// </summary>
    public AxisVM(RobotDef.AxisBase axis, BaseVM parent)
      : base(parent)
    {
      if (axis == null)
        throw new ArgumentNullException(null, "axis");

      _axis = axis;

      // Add rules here
      _nameMap["MaxSpeed"] = _axis.MaxSpeed;
      _nameMap["MaxAccel"] = _axis.MaxAccel;
      _nameMap["MaxJerk"] = _axis.MaxJerk;
      _nameMap["JogSpeed"] = _axis.JogSpeed;
      _nameMap["JogAccel"] = _axis.JogAccel;
      _nameMap["MaxTorque"] = _axis.MaxTorque;
      _nameMap["ForwardLimit"] = _axis.ForwardLimit;
      _nameMap["ReverseLimit"] = _axis.ReverseLimit;
      _nameMap["DirectionInvert"] = _axis.DirectionInvert;
      _nameMap["FollowingErrorLimit"] = _axis.FollowingErrorLimit;
      // The flag is read only here, so later changes to it do not add or remove this rule.
      if (Root.IsRPSV2Enabled) _nameMap["HomePosition"] = _axis.HomePosition;
      _nameMap["GearRatioMultiplier"] = _gearRatioMultiplier;
      _nameMap["GearRatioDivider"] = _gearRatioDivider;
      _nameMap["EncoderCountsPerRevolution"] = _axis.EncoderCountsPerRevolution;
      // Millimetres per revolution is validated only for prismatic joints. For other joint types
      // its errors are never reported.
      if (this.AxisType == JointType.Prismatic) _nameMap["MmPerRevolution"] = _axis.MmPerRevolution;
      // No validation for compensation ratios, unless it's enabled

      _gearRatioDivider.Value = _axis.GearRatio.Divider;
      _gearRatioMultiplier.Value = _axis.GearRatio.Multiplier;
      _compensationRatioDivider.Value = _axis.CompensationRatio.Divider;
      _compensationRatioMultiplier.Value = _axis.CompensationRatio.Multiplier;
      // Going through the property means the compensation fields join _nameMap when the axis has
      // compensation enabled. When it does not, the default false matches and nothing happens.
      HasCompensation = _axis.HasCompensation;
      // Dispose removes this subscription, so the axis's collection stops referring to this
      // viewmodel.
      _axis.UserParameters.CollectionChanged += new NotifyCollectionChangedEventHandler(UserAxisParametersCollectionChanged);
    }

    /// <summary>
    /// base.Dispose disposes and clears the children and drops Parent. The handler on the axis
    /// collection is removed afterwards.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      _axis.UserParameters.CollectionChanged -= UserAxisParametersCollectionChanged;
    }

    /// <summary>
    /// Any add, remove, replace or reset in the user parameters marks the tree modified.
    /// </summary>
    private void UserAxisParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      IsModified = true;
    }

    /// <summary>
    /// Perform error checking on the columnName in par or on every field in the class
    /// </summary>
    /// <param name="columnName">Name of the column to be validated</param>
    /// <returns></returns>
    internal override string getError(string columnName)
    {
      // We need to remember if we checked the whole class or just a single field
      bool checkingWholeClass = string.IsNullOrEmpty(columnName);

      // The base returns the first error found in _nameMap for a whole-class check, or the error
      // of the named field. The master-axis check runs only when this is empty, so one message is
      // reported at a time.
      string error = base.getError(columnName);

      // Only perform error checks of compensation ratios if compensation is enabled
      if (string.IsNullOrEmpty(error) && HasCompensation)
      {
        // The compensation master axis must be set and must not be the axis itself
        if (checkingWholeClass || columnName == "CompensationMasterAxis")
        {
          // For example, an axis with Index 2 and master 2 gets StrCannotUseSameAxis, and master
          // -1 gets StrNotSet. Master 0 passes.
          if (CompensationMasterAxis == Axis.Index)
            error = Localizable.StrCannotUseSameAxis;
          else if (CompensationMasterAxis < 0)
            error = Localizable.StrNotSet;
        }
      }
      // Returns whatever the base reported, or the master-axis message. It is empty when neither
      // check fails.
      return error;
    }
  }
}
