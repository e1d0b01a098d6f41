/*
 * Holds the mechanical settings of a four-axis robot type: heights H, L1 and L2 as validated value
 * fields plus a motor-placement flag. RobotScara4 fills them from a string table, from a preset's
 * "Mechanical" node or through its properties. It writes them back into a table whose length
 * depends on the robot type, followed by the axis encoder counts. RobotScara4PhysicalVM exposes
 * the same fields as bindable strings. Each real change in the view model sets IsModified and
 * raises a change notification, and the fields are registered in the base name map under the
 * view-model property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;
using static Jalvador.PlugIns.RoboTool.RoboDataProviderN;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
  public class RobotScara4 : RobotDef
  {
    /// <summary>
    /// Used as the reference model name when the loaded data supplies none.
    /// </summary>
    public const string GenericRefName = "{DCCA8775-FE64-43E7-8ABB-6D2AB65D06F4}";
    /// <summary>
    /// Table slot where the axis encoder-count entries begin, right after the three lengths in
    /// slots 0 to 2.
    /// </summary>
    private const int AxesEdgesPerUnitStartIndex = 3;

    private ValueField_D _h = new ValueField_D('[');
    private ValueField_D _l1 = new ValueField_D('(');
    private ValueField_D _l2 = new ValueField_D('(');
    /// <summary>
    /// Starts as true, so a robot never given table data or a Config key reports motors at the
    /// joint.
    /// </summary>
    private bool _motorsAtJoint = true;

    public RobotScara4(RobotDefExt data, ROBOT_DEFINITIONS_ContentModel context)
      : base(data, context)
    {
      if(string.IsNullOrEmpty(RefModelName))
        RefModelName = GenericRefName;
    }
    /// <summary>
    /// An axis of this robot type; the axes of a definition read from data are of this class.
    /// </summary>
    public class MyAxis : AxisBase
    {
      public MyAxis(int index, RobotDefExt.axis_info data, RobotDef robot)
        : base(index, data, robot)
      {
      }
    }

    internal override AxisBase AddAxisFromData(RobotDefExt.axis_info data)
    {
      // The current axis count becomes the new axis index, so axes are numbered 0, 1, 2 in the
      // order they are added.
      return new MyAxis(Axes.Count(), data, this);
    }

    public override void LoadTableData(string[] table_data)
    {
      if(null!=table_data)
      {
        // The table must hold at least eight entries, because slots 0 to 2 and 7 are read without
        // a length check.
        _h.ValueAsString = table_data[0];
        _l1.ValueAsString = table_data[1];
        _l2.ValueAsString = table_data[2];

        // Examples: "" or "0" or "0.0" give false, while "1", "2" or non-numeric text such as
        // "abc" give true.
        _motorsAtJoint = !string.IsNullOrEmpty(table_data[7]) && !(double.TryParse(table_data[7], out double v) && v == 0.0);
      }
    }
    public override string[] GenerateTableData()
    {
      // Only slots 0 to 2 and 7 to 10 and the encoder range are written here; any other slot stays
      // null.
      string[] tableData = new string[RobotStaticData.GetRobotDefTableSpan(RobotType)];
      const string UnknownValue = "0";

      // A field in error is written as an empty string instead of its invalid text.
      tableData[0] = !_h.HasError ? _h.ValueAsString.Trim() : string.Empty;
      tableData[1] = !_l1.HasError ? _l1.ValueAsString.Trim() : string.Empty;
      tableData[2] = !_l2.HasError ? _l2.ValueAsString.Trim() : string.Empty;

      // Written as "1" or "0", which LoadTableData reads back as the same flag.
      tableData[7] = _motorsAtJoint?"1":"0";

      tableData[8] = UnknownValue;
      tableData[9] = UnknownValue;
      tableData[10] = UnknownValue;

      SetAxisEncoderCountsTableData(AxesEdgesPerUnitStartIndex, tableData);

      return tableData;
    }
    /// <summary>
    /// Yields ToolOrientation.Z and nothing else.
    /// </summary>
    public override IEnumerable<ToolOrientation> SupportedToolOrientations { get { yield return ToolOrientation.Z; } }
    public ValueField_D H { get { return _h; } }
    public ValueField_D L1 { get { return _l1; } }
    public ValueField_D L2 { get { return _l2; } }
    public bool MotorsAtJoint
    {
      get => _motorsAtJoint;
      set
      {
        if(_motorsAtJoint != value)
        {
          _motorsAtJoint = value;
          NotifyPropertyChanged();
        }
      }
    }

    public override void ApplyPredefinedConfig(RoboPreset config)
    {
      base.ApplyPredefinedConfig(config);

      // If the node or a key is missing, the current value is kept; only keys that are present
      // overwrite a field.
      var node = config.FindNode("Mechanical");
      if(null != node)
      {
        if(null != node.GetValue("H.Length"))
          this.H.ValueAsString = node.GetValue("H.Length");

        if(null != node.GetValue("L1.Length"))
          this.L1.ValueAsString = node.GetValue("L1.Length");

        if(null != node.GetValue("L2.Length"))
          this.L2.ValueAsString = node.GetValue("L2.Length");

        if(null != node.GetValue("Config"))
          this.MotorsAtJoint = string.Equals("MOTORS_AT_JOINT", node.GetValue("Config"), StringComparison.OrdinalIgnoreCase);
      }
    }
  }
  internal class RobotScara4PhysicalVM : PhysicalSettingsVM
  {
    public RobotScara4 Robot { get; private set; }

    internal RobotScara4PhysicalVM(RobotScara4 robot, BaseVM parent) : base(robot, parent)
    {
      this.Robot = robot;
      // Keys come from nameof on the string properties below, so each key matches a bindable
      // property name exactly.
      _nameMap[nameof(H)] = Robot.H;
      _nameMap[nameof(L1)] = Robot.L1;
      _nameMap[nameof(L2)] = Robot.L2;
    }

    public string H
    {
      get => Robot.H.ValueAsString;
      set
      {
        // Raw text is compared, so changing "160" to "160.0" counts as a change and sets
        // IsModified.
        if(Robot.H.ValueAsString != value)
        {
          Robot.H.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged();
        }
      }
    }
    public string L1
    {
      get => Robot.L1.ValueAsString;
      set
      {
        if(Robot.L1.ValueAsString != value)
        {
          Robot.L1.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged();
        }
      }
    }
    public string L2
    {
      get => Robot.L2.ValueAsString;
      set
      {
        if(Robot.L2.ValueAsString != value)
        {
          Robot.L2.ValueAsString = value;
          IsModified = true;
          NotifyPropertyChanged();
        }
      }
    }

    public bool MotorsAtJoint
    {
      get => Robot.MotorsAtJoint;
      set
      {
        if(Robot.MotorsAtJoint != value)
        {
          Robot.MotorsAtJoint = value;
          NotifyPropertyChanged();
          IsModified = true;
        }
      }
    }

    public override void LoadDefaultValues()
    {
      // Assigning through the setters means only values that differ mark the view model modified
      // and raise notifications.
      H = @"160";
      L1 = @"325";
      L2 = @"275";
      MotorsAtJoint = true;
    }
    public override void ClearValues()
    {
      H = string.Empty;
      L1 = string.Empty;
      L2 = string.Empty;
      // Clearing resets the flag to true, the same value LoadDefaultValues uses.
      MotorsAtJoint = true;
    }
  }
}
