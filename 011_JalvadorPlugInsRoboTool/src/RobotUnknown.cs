/*
 * Keeps a robot definition of an unrecognized type as its raw table lines and writes them back
 * unchanged. The constructor copies the incoming table data and clears the axis list.
 * GenerateBASCode then writes each stored entry as one output line. Table loading and table
 * generation do nothing, and no tool orientations are offered.
 */
using System.Collections.Generic;
using System.Text;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;
using static Jalvador.PlugIns.RoboTool.RoboDataProviderN;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
  public class RobotUnknown : RobotDef
  {
    public const string GenericRefName = "{00000000-0000-0000-0000-000000000000}";
    private string[] _rawCode;

    /// <summary>
    /// Returns null rather than an empty sequence, so callers must check before enumerating.
    /// </summary>
    public override IEnumerable<ToolOrientation> SupportedToolOrientations { get { return null; } }

    public RobotUnknown(RobotDefExt data, ROBOT_DEFINITIONS_ContentModel context)
      : base(data.robot_index, data.kinematic_number, context)
    {
      // The axes list is currently void. Just store the recieved data and use it when gernerating BAS code.
      _axes.Clear();
      // Clone copies the array, so later changes to data.table_data do not change the stored
      // lines; a null table_data throws here.
      _rawCode = data.table_data.Clone() as string[];
      if (string.IsNullOrEmpty(RefModelName))
        RefModelName = GenericRefName;
    }
    private RobotUnknown(RobotUnknown other)
      : base(other)
    {
      LoadTableData(other.GenerateTableData());
    }

    public override void LoadTableData(string[] table_data)
    {
    }

    public override string[] GenerateTableData()
    {
      return null;
    }


    public override void GenerateBASCode(StringBuilder output)
    {
      // Entries are written in their stored order, and a null entry produces an empty line.
      for (int i = 0; i < _rawCode.Length; i++)
        output.AppendLine(_rawCode[i]);
    }

    public override void ApplyPredefinedConfig(RoboPreset config)
    {
      base.ApplyPredefinedConfig(config);
    }
  }
}
