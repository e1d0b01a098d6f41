/*
 * Reads and writes the BASIC text of the robot configuration section, and sends robot-related
 * commands to the controller. Reading walks the section line by line. ReadBASSection_RobotDefsData
 * finds each 'Start Robot n configuration' marker and FromBAS_RobotDef parses that block with a
 * cascade of regexes, handing each nested axis block to ReadBAS_AxisDef. Both parsers report how
 * many lines they consumed so the caller can skip past them. Writing goes the other way:
 * GenerateBASSection_RobotDefs and AddRobots emit the section markers, and WriteRobotDef produces
 * one robot's commands in forms the regexes read back. The remaining static methods use the
 * controller's command queue and turn controller errors into ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
  public class RoboDataProviderN
  {
    /// <summary>
    /// Feature name string; it is not referenced elsewhere in this class.
    /// </summary>
    public const string RPS_2_FeatureName = "RPS_KERNEL_V2";

    /// <summary>
    /// Name of the program section that ReadBASSection_RobotDefsData reads and
    /// GenerateBASSection_RobotDefs replaces.
    /// </summary>
    public const string SectionName_Robots = "Robots configuration";
    public const string BAS_ROBOT_DEFINITIONS = "ROBOT_DEFINITIONS";

    /// <summary>
    /// Matches the comment markers that AddRobots writes around each robot block, capturing Start
    /// or Stop and the robot number.
    /// </summary>
    static Regex _regexStartStopRobotSection = new Regex(@"^\s*'\s*(?<action>Start|Stop)\s*Robot\s*(?<i>\d+)\s*configuration\s*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches the axis markers that WriteRobotDef writes around each axis block. Both parsers use
    /// them to find where an axis block begins and ends.
    /// </summary>
    static Regex _regexStartStopAxisSection = new Regex(@"^\s*'\s*(?<action>Start|Stop)\s*Axis\s*(?<i>\d+)\s*configuration\s*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches the full KINEMATIC_GROUP form; the repeated axes group keeps one capture per listed
    /// axis. For example, "KINEMATIC_GROUP(1, 2000, 5, 4, 6)" gives i=1, table "2000", type 5 and
    /// axes 4 and 6. The table group may be empty, but the type must be numeric.
    /// </summary>
    static Regex _regexKINEMATIC_GROUP = new Regex(@"^\s*KINEMATIC_GROUP\s*\(\s*(?<i>\d+)\s*,\s*(?<table>\d*)\s*,\s*(?<type>\d+)\s*(?:,\s*(?<axes>\d+)\s*)*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches the two-argument form with -1 that WriteRobotDef and AddRobots emit to switch a
    /// group off. It cannot also match the full form, because that form needs a numeric type after
    /// the second comma.
    /// </summary>
    static Regex _regexKINEMATIC_GROUP_RESET = new Regex(@"^\s*KINEMATIC_GROUP\s*\(\s*(?<i>\d+)\s*,\s*-1\s*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// BASE(n) or BA(n) at the start of an axis block, giving the controller axis number.
    /// </summary>
    static Regex _regexBASE_X = new Regex(@"^\s*(?:BASE|BA)\((\d+)\)\s*(?:'.*)?",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    static Regex _regexHOMEPOS_X = new Regex(@"^\s*HOMEPOS\(([+-]?\d+)\)\s*(?:'.*)?",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Generic "name = value" assignment, where the name may carry a ".digits" suffix and the value
    /// runs up to a comment quote. Both parsers test the more specific patterns first where they
    /// overlap.
    /// </summary>
    static Regex _regexParam = new Regex(@"^\s*(?<p>\w+(?:\.\d+)?)\s*=\s*(?<v>[^']+)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    static Regex _regexRobotId = new Regex(@"^\s*'\s*Robot\s*\((\d+)\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// INVERT_IN(line, flag), where the flag is either a number (non-zero means inverted) or
    /// ON/OFF/TRUE/FALSE.
    /// </summary>
    static Regex _regexInvertInId = new Regex(@"^\s*INVERT_IN\(\s*(\d+)\s*,\s*(?:(\d+)|(ON|OFF|TRUE|FALSE))\s*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// TABLE(...) with everything inside the brackets captured as one string and split later by
    /// ParseTable.
    /// </summary>
    static Regex _regexTABLEId = new Regex(@"^\s*TABLE\s*\(\s*([^']+)\s*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches "(a * b) / (c * val" and keeps only the last factor, which Read_MM_per_rotation
    /// returns.
    /// </summary>
    static Regex _regexAXIS_mm_per_revolution = new Regex(@"^\s*\(\s*([+-]?\d+)\s*\*\s*([+-]?\d+)\s*\)\s*\/\s*\(\s*([+-]?\d+)\s*\*\s*(?<val>[+-]?\d+)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    static Regex _regexCOMP_RATIO_reset = new Regex(@"^\s*COMP_RATIO\(\s*-1\s*\)\s*AXIS\s*\(\s*(?<s_axis1>\d+)\s*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches the command that WriteRobotDef writes: COMP_RATIO(master, AXIS_UNITS AXIS(slave) *
    /// mul, AXIS_UNITS AXIS(master) * div) AXIS(slave). The master and slave numbers appear twice,
    /// and the parser requires both copies to be equal as text.
    /// </summary>
    static Regex _regexCOMP_RATIO = new Regex(@"^\s*COMP_RATIO\(\s*(?<m_axis>\d+)\s*.*,\s*AXIS_UNITS\s+AXIS\s*\(\s*(?<s_axis>\d+)\s*\)\s*\*\s*(?<r_mul>[-+]?\d+)\s*,\s*AXIS_UNITS\s+AXIS\s*\(\s*(?<m_axis1>\d+)\s*\)\s*\*\s*(?<r_div>\d+)\s*\)\s*AXIS\s*\(\s*(?<s_axis1>\d+)\s*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    static Regex _regexTABLE_PROTECT = new Regex(@"^\s*TABLE_PROTECT\s*\(\s*(?<start>\d+)\s*,\s*(?<end>\d+)\s*,\s*[01]\s*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Twelve comma-separated signed integers inside KINEMATIC_GROUP_IO(...); only the second may
    /// be empty. The groups are passed unchanged to robot_def_io.TryParse.
    /// </summary>
    static Regex _regexKINEMATIC_GROUP_IO = new Regex(@"^\s*KINEMATIC_GROUP_IO\s*\(\s*(?<i>-?\d+)\s*,\s*(?<kmi>-?\d*)\s*,\s*(?<kai>-?\d+)\s*,\s*(?<esi>-?\d+)\s*,\s*(?<dmi>-?\d+)\s*,\s*(?<rei>-?\d+)\s*,\s*(?<sai>-?\d+)\s*,\s*(?<dei>-?\d+)\s*,\s*(?<mei>-?\d+)\s*,\s*(?<mpo>-?\d+)\s*,\s*(?<reo>-?\d+)\s*,\s*(?<ero>-?\d+)\s*\)\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Robot name stored in a BASIC comment line, written by WriteRobotDef as ' $robotN_name="...".
    /// </summary>
    static Regex _regexRobotName = new Regex(@"^\s*'\s*\$robot(?<i>\d+)_name\s*=\s*""(?<value>[^""]*)""",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    static Regex _regexRobotRefModel = new Regex(@"^\s*'\s*\$robot(?<i>\d+)_model_ref\s*=\s*""(?<value>[^""]*)""",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Intermediate result of one axis block. FromBAS_RobotDef matches it to a KINEMATIC_GROUP axis
    /// by MCAxis and copies its data into RobotDefExt.axis_info.
    /// </summary>
    class axis_data
    {
      /// <summary>
      /// The reader builds it with -1 and relies on a BASE line to set the real axis number.
      /// </summary>
      public axis_data(int mcAxis)
      {
        MCAxis = mcAxis;
      }

      /// <summary>
      /// Jog input line plus its inversion flag. IOLine stays -1 when no jog line was configured.
      /// </summary>
      public class Jog
      {
        public int IOLine = -1;
        public bool Invert;
      }

      public int MCAxis;
      public Jog FwdJog;
      public Jog RevJog;
      /// <summary>
      /// Assignments found inside the axis block, keyed by their text name. FWD_JOG and REV_JOG are
      /// removed once they have been resolved into jog entries.
      /// </summary>
      public Dictionary<string, string> Params = new Dictionary<string, string>();
      public int HomePosition;
    }

    static axis_data ReadBAS_AxisDef(string[] lines, int startLine, int axis, out int linesReadOut)
    {
      var ad = new axis_data(-1);

      Match matchParam;
      int i = startLine;
      // Every INVERT_IN line in the block lands here, keyed by input line. The jog parameters are
      // resolved against this list after the loop.
      List<axis_data.Jog> jogInputs = new List<axis_data.Jog>(2);
      while (i < lines.Length)
      {
        string str = lines[i];
        // The branches are tried in order, and only the first match handles the line. Lines
        // matching none of them, such as plain comments, are skipped.
        matchParam = _regexBASE_X.Match(str);
        if (matchParam.Success)
        {
          ad.MCAxis = int.Parse(matchParam.Groups[1].Value);
        }
        else if ((matchParam = _regexHOMEPOS_X.Match(str)).Success)
        {
          ad.HomePosition = int.Parse(matchParam.Groups[1].Value);
        }
        else if ((matchParam = _regexParam.Match(str)).Success)
        {
          GroupCollection groups = matchParam.Groups;
          string pName = groups["p"].Value;
          ad.Params[pName] = groups["v"].Value;
        }
        else if ((matchParam = _regexInvertInId.Match(str)).Success)
        {
          GroupCollection groups = matchParam.Groups;
          int input = int.Parse(groups[1].Value);
          bool invert = false;
          if (groups[2].Success)
            invert = int.Parse(groups[2].Value) != 0;
          else
          {
            string invName = groups[3].Value;
            invert = (invName.Equals("ON", StringComparison.InvariantCultureIgnoreCase) ||
                invName.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase));
          }
          // A second INVERT_IN for the same input overwrites the first entry's flag instead of
          // adding a duplicate.
          var j = jogInputs.FirstOrDefault(x => x.IOLine == input);
          if (j == null)
            jogInputs.Add(j = new axis_data.Jog());
          j.IOLine = input;
          j.Invert = invert;
        }
        else if ((matchParam = _regexStartStopAxisSection.Match(str)).Success)
        {
          if (!string.Equals(matchParam.Groups["action"].Value, "Stop", StringComparison.OrdinalIgnoreCase))
            throw new ApplicationException(string.Format(Localizable.StrAxis_0_SectionClosingError, axis));
          ++i;
          break;
        }
        ++i;
      }
      // Computed before the jog resolution below, so it depends only on how far the loop advanced.
      linesReadOut = i - startLine;

      {
        string ioStr;
        const int errVal = -1;
        int ioLine = errVal;
        // The FWD_JOG value names an input line. Its inversion flag comes from the INVERT_IN entry
        // for that line, if there is one. When FWD_JOG is absent, ioLine stays -1 and the
        // resulting Jog has no inversion.
        if (ad.Params.TryGetValue("FWD_JOG", out ioStr) && int.TryParse(ioStr, out ioLine))
        {
          ad.Params.Remove("FWD_JOG");  //the value auto inserted by BAS, not configured by user
          ad.FwdJog = jogInputs.FirstOrDefault(x => x.IOLine == ioLine);
        }
        if (ad.FwdJog == null)
          ad.FwdJog = new axis_data.Jog() { IOLine = ioLine };

        // Reset because the TryParse above overwrote ioLine. Without the reset, REV_JOG would
        // inherit the forward line when it is absent.
        ioLine = errVal;

        if (ad.Params.TryGetValue("REV_JOG", out ioStr) && int.TryParse(ioStr, out ioLine))
        {
          ad.Params.Remove("REV_JOG");  //the value auto inserted by BAS, not configured by user
          ad.RevJog = jogInputs.FirstOrDefault(x => x.IOLine == ioLine);
        }
        if (ad.RevJog == null)
          ad.RevJog = new axis_data.Jog() { IOLine = ioLine };
      }

      return ad;
    }

    /// <summary>
    /// Parsed robot definition produced by FromBAS_RobotDef.
    /// </summary>
    public class RobotDefExt
    {
      public RobotDefExt(int robotIndex, RobotType robotType, string tableAddress, int[] axes)
      {
        kinematic_number = robotType;
        robot_index = robotIndex;
        table_address = tableAddress;

        // With null axes, axes_infos stays null. ReadBASSection_RobotDefsData passes an empty
        // array instead, which yields a zero-length array.
        if (axes != null)
        {
          axes_infos = new axis_info[axes.Length];
          for (int i = 0; i < axes.Length; i++)
          {
            // The compensation master starts at -1 (no compensation). FromBAS_RobotDef overwrites
            // it for each axis it resolves.
            axis_info ai = new axis_info() { mc_axis = -1, compensation_ratio_master_axis = -1 };
            ai.mc_axis = axes[i];
            axes_infos[i] = ai;
          }
        }
      }

      public bool IsDefined
      {
        get { return kinematic_number != 0; }
      }

      public readonly int robot_index;
      public readonly RobotType kinematic_number;
      /// <summary>
      /// Raw second argument of KINEMATIC_GROUP, or the first TABLE start token when no
      /// KINEMATIC_GROUP line set it. It may be empty.
      /// </summary>
      public string table_address;
      /// <summary>
      /// Values following the start address of all TABLE lines, joined in file order. For unknown
      /// robot types it holds the block's raw lines instead.
      /// </summary>
      public string[] table_data;
      public Dictionary<string, string> robot_params = new Dictionary<string, string>();
      /// <summary>
      /// Robot-level assignments, or null when the block had none.
      /// </summary>
      public Dictionary<string, string> param_values;
      public axis_info[] axes_infos;

      public robot_def_io kgio;
      public string model_ref_name;
      public string robot_name;

      /// <summary>
      /// Per-axis data, in the order the axes appear in KINEMATIC_GROUP.
      /// </summary>
      public struct axis_info
      {
        public int mc_axis;
        public JogInput fwd_jog;
        public JogInput rev_jog;
        public Dictionary<string, string> param_values;
        /// <summary>
        /// Position of the master axis among the robot's axis blocks, in the order they were read,
        /// or -1 when there is no compensation.
        /// </summary>
        public int compensation_ratio_master_axis;
        public int compensation_ratio_multiplier;
        public int compensation_ratio_divider;

        public long home_position;
      }
    }

    /// <summary>
    /// One parsed COMP_RATIO line. It is matched to an axis by slave_axis when the result is
    /// assembled.
    /// </summary>
    class comp_ratio
    {
      public int master_axis = -1;
      public int slave_axis = -1;
      public int ratio_multiplier;
      public int ratio_divider;
    }

    /// <summary>
    /// Parse the robot configuration text in BAS.
    /// </summary>
    internal static RobotDefExt FromBAS_RobotDef(string[] lines, int startLine, int robot, out int linesReadOut)
    {
      var axesData = new List<axis_data>(12);
      Dictionary<string, string> robotParams = null;
      string rawTableAddress = null;
      RobotType robotType = RobotType.None;
      int[] axes = null;
      // Starts as the number from the Start marker. KINEMATIC_GROUP and a valid KINEMATIC_GROUP_IO
      // address can later replace it.
      int robotIndex = robot;
      List<string> flatTable = null;
      // Numeric start address of the first TABLE line, or -1 when that start token is empty. Later
      // TABLE lines are checked against it.
      int tableBase = -1;
      List<comp_ratio> compensations = new List<comp_ratio>(6);
      robot_def_io kgio = new robot_def_io();
      string robotName = null;
      string modelRefName = null;

      var token_table = MPSingletons.Controller?.TokenTable;
      int i = startLine;
      for (; i < lines.Length; ++i)
      {
        string str = lines[i];

        Match matchRobotId = _regexKINEMATIC_GROUP_RESET.Match(str);
        if (matchRobotId.Success)
        {
          var robotNumber = int.Parse(matchRobotId.Groups["i"].Value);
          // The reset form only supplies an index when none is known yet, for example when the
          // caller passed a negative robot number.
          if (robotIndex < 0 && robotNumber >= 0 && robotNumber < RoboData.MaxRobots)
          {
            robotIndex = robotNumber;
          }
        }
        else if ((matchRobotId = _regexKINEMATIC_GROUP.Match(str)).Success)
        {
          var groups = matchRobotId.Groups;
          var robotNumber = int.Parse(matchRobotId.Groups["i"].Value);
          // A group number outside 0..MaxRobots-1 ignores the whole line, so robotType and axes
          // keep their earlier values.
          if (robotNumber >= 0 && robotNumber < RoboData.MaxRobots)
          {
            ReadKinematicGroup(groups, out robotNumber, out rawTableAddress, out robotType, out axes);
            if (axes == null)
            {
              throw new ApplicationException(string.Format(Localizable.StrRobot_0_KINEMATIC_GROUP_MissingOrBadAxisParameters, robotIndex));
            }
            // Any repeated axis number is rejected. For example, axes 0, 1, 1 throw the
            // missing-or-bad-axes error.
            for (int i_a = 0; i_a < axes.Length; ++i_a)
            {
              for (int j_a = i_a + 1; j_a < axes.Length; ++j_a)
              {
                if (axes[i_a] == axes[j_a])
                {
                  throw new ApplicationException(string.Format(Localizable.StrRobot_0_KINEMATIC_GROUP_MissingOrBadAxisParameters, robotIndex));
                }
              }
            }
            robotIndex = robotNumber;
          }
        }
        else if ((matchRobotId = _regexKINEMATIC_GROUP_IO.Match(str)).Success)
        {
          var groups = matchRobotId.Groups;
          ReadKinematicGroupIO(groups, out kgio);
          if (kgio.address >= 0 && kgio.address < RoboData.MaxRobots)
            robotIndex = kgio.address;
        }
        else if ((matchRobotId = _regexRobotName.Match(str)).Success)
        {
          int.Parse(matchRobotId.Groups["i"].Value);
          robotName = matchRobotId.Groups["value"].Value;
        }
        else if ((matchRobotId = _regexRobotRefModel.Match(str)).Success)
        {
          int.Parse(matchRobotId.Groups["i"].Value);
          modelRefName = matchRobotId.Groups["value"].Value;
        }
        else if ((matchRobotId = _regexStartStopAxisSection.Match(lines[i])).Success &&
          string.Equals(matchRobotId.Groups["action"].Value, "Start", StringComparison.OrdinalIgnoreCase))
        {
          int axis;
          if (!int.TryParse(matchRobotId.Groups["i"].Value, out axis))
          {
            throw new ApplicationException(string.Format(Localizable.StrRobot_0_AxisSectionErrorAtLine_1_, robotIndex, i));
          }
          try
          {
            int linesReadInAxisSection;
            axis_data ad = ReadBAS_AxisDef(lines, i + 1, axis, out linesReadInAxisSection);

            // Two axis blocks with the same BASE number are rejected, because the axes are later
            // looked up by that number.
            foreach (axis_data ax in axesData)
            {
              if (ax.MCAxis == ad.MCAxis)
              {
                throw new ApplicationException(string.Format(Localizable.StrMCAxis_0_AlreadyInUse, ad.MCAxis));
              }
            }

            axesData.Add(ad);
            // Together with the loop's ++i, this moves past the axis block's Stop marker. For
            // example, a Start at 10 and a Stop at 13 give 3 lines read, so i becomes 13 and then
            // 14.
            i += linesReadInAxisSection;
          }
          catch (ApplicationException ex)
          {
            // Wraps nested axis errors so the message also names the robot.
            throw new ApplicationException(string.Format(Localizable.StrRobot_0_1_, robotIndex, ex.Message));
          }
        }
        else if ((matchRobotId = _regexTABLEId.Match(str)).Success)
        {
          GroupCollection groups = matchRobotId.Groups;
          // The capacity is only a sizing hint: the robot type's table span once the type is
          // known, otherwise 32.
          var flatTableData = new List<string>(robotType != RobotType.None ? RobotStaticData.GetRobotDefTableSpan(robotType) : 32);
          // The first item is the table address and the rest are values, so at least two items are
          // needed. For example, "TABLE(1000, 1.5, 2)" gives address "1000" and values 1.5 and 2.
          if (!ParseTable(flatTableData, groups[1].Value) || flatTableData.Count < 2)
          {
            throw new ApplicationException(string.Format(Localizable.StrRobot_0_TABLEDataErrorAtLine_1_, robot, i));
          }
          string tableStartToken = flatTableData[0];
          flatTableData.RemoveAt(0);
          if (flatTable == null)
          {
            flatTable = flatTableData;
            rawTableAddress = tableStartToken;
            if (!string.IsNullOrEmpty(rawTableAddress) && !int.TryParse(rawTableAddress, out tableBase))
            {
              throw new ApplicationException(string.Format(Localizable.StrRobot_0_TABLEDataErrorAtLine_1_, robot, i));
            }
          }
          else
          {
            int currentTableBase;
            // A later TABLE line must start right after the data gathered so far. After
            // TABLE(1000, a, b, c) the next one must start at 1003. The check is skipped when
            // either start token is not numeric.
            if (tableBase >= 0 && int.TryParse(tableStartToken, out currentTableBase) && currentTableBase != tableBase + flatTable.Count())
            {
              throw new ApplicationException(string.Format(Localizable.StrRobot_0_TABLEDataErrorAtLine_1_, robot, i));
            }
            flatTable.AddRange(flatTableData);
          }
        }
        else if ((matchRobotId = _regexParam.Match(str)).Success)
        {
          if (robotParams == null)
          {
            robotParams = new Dictionary<string, string>();
          }
          GroupCollection groups = matchRobotId.Groups;
          string pName = groups["p"].Value;
          string pValue = groups["v"].Value;
          robotParams[pName] = pValue;
        }
        else if ((matchRobotId = _regexCOMP_RATIO.Match(str)).Success)
        {
          comp_ratio cr = new comp_ratio();
          GroupCollection groups = matchRobotId.Groups;
          // The repeated master and slave numbers are compared as text, so "3" and "03" count as
          // different.
          if (!int.TryParse(groups["m_axis"].Value, out cr.master_axis) ||
            !int.TryParse(groups["s_axis"].Value, out cr.slave_axis) ||
            !int.TryParse(groups["r_mul"].Value, out cr.ratio_multiplier) ||
            !int.TryParse(groups["r_div"].Value, out cr.ratio_divider) ||
            groups["m_axis"].Value != groups["m_axis1"].Value ||
            groups["s_axis"].Value != groups["s_axis1"].Value)
          {
            throw new ApplicationException(string.Format(Localizable.StrRobot_0_ErrorInCOMP_RATIOParameters, robot));
          }
          else
          {
            compensations.Add(cr);
          }
        }
        else if ((matchRobotId = _regexTABLE_PROTECT.Match(str)).Success)
        {
          int start, end;
          GroupCollection groups = matchRobotId.Groups;
          // The protected range is only checked for parseable bounds and is not kept.
          // WriteRobotDef derives it again from the table address and span.
          if (!int.TryParse(groups["start"].Value, out start) ||
            !int.TryParse(groups["end"].Value, out end))
          {
            throw new ApplicationException(string.Format(Localizable.StrRobot_0_ErrorInTABLE_PROTECTParameters, robot));
          }
        }

        else if ((matchRobotId = _regexStartStopRobotSection.Match(lines[i])).Success &&
          string.Equals(matchRobotId.Groups["action"].Value, "Stop", StringComparison.OrdinalIgnoreCase))
        {
          int id = int.Parse(matchRobotId.Groups["i"].Value);
          // The closing marker must carry the same number the caller passed in, not the index
          // found inside the block.
          if (id < 0 || id >= RoboData.MaxRobots || id != robot)
          {
            throw new ApplicationException(string.Format(Localizable.StrRobot_0_SectionClosingError, robot));
          }
          ++i;
          break;
        }
      }
      linesReadOut = i - startLine;

      // A block without a usable KINEMATIC_GROUP line leaves the type at None and is rejected
      // here. The axis count must then equal the one RobotStaticData defines for the type.
      if (robotType == RobotType.None)
      {
        throw new ApplicationException(string.Format(Localizable.StrRobot_0_NoKINEMATIC_GROUPCommand, robot));
      }
      if (axes == null || RobotStaticData.GetAxisCount(robotType) != axes.Length)
      {
        throw new ApplicationException(string.Format(Localizable.StrRobot_0_AxesData_countMismatch, robot));
      }

      var result = new RobotDefExt(robotIndex, robotType, rawTableAddress, axes);
      // Axes are resolved in KINEMATIC_GROUP order. Each must have an axis block with the same
      // BASE number, otherwise the method throws.
      for (int j = 0; j < result.axes_infos.Length; ++j)
      {
        axis_data ax = axesData.FirstOrDefault(x => x.MCAxis == result.axes_infos[j].mc_axis);
        if (ax == null)
        {
          throw new ApplicationException(string.Format(Localizable.StrRobot_0_MCAxis_1_NotInitialized, robot, result.axes_infos[j].mc_axis));
        }

        result.axes_infos[j].fwd_jog = new JogInput() { Input = ax.FwdJog.IOLine, Invert = ax.FwdJog.Invert };
        result.axes_infos[j].rev_jog = new JogInput() { Input = ax.RevJog.IOLine, Invert = ax.RevJog.Invert };
        result.axes_infos[j].home_position = ax.HomePosition;

        result.axes_infos[j].param_values = ax.Params;

        // The first COMP_RATIO whose slave is this axis wins. Its master is turned into a position
        // within axesData. For example, with blocks BASE(3) then BASE(5), COMP_RATIO(3, …) AXIS(5)
        // gives axis 5 master 0. A master that has no block gives -1.
        comp_ratio crfound = compensations.FirstOrDefault(x => x.slave_axis == result.axes_infos[j].mc_axis);
        if (crfound != null)
        {
          int masterNum = crfound.master_axis;
          int masterId = -1;
          for (int j_a = 0; j_a < axesData.Count; ++j_a)
          {
            if (axesData[j_a].MCAxis == masterNum)
            {
              masterId = j_a;
              break;
            }
          }
          result.axes_infos[j].compensation_ratio_master_axis = masterId;
          result.axes_infos[j].compensation_ratio_multiplier = crfound.ratio_multiplier;
          result.axes_infos[j].compensation_ratio_divider = crfound.ratio_divider;
        }
        else
        {
          result.axes_infos[j].compensation_ratio_master_axis = -1;
          result.axes_infos[j].compensation_ratio_multiplier = 0;
          result.axes_infos[j].compensation_ratio_divider = 0;
        }
      }

      result.param_values = robotParams;
      // flatTable is null if the block had no TABLE line, which is reported as a TABLE error.
      if (flatTable == null)
      {
        throw new ApplicationException(string.Format(Localizable.StrRobot_0_TABLEDataErrorAtLine_1_, robot, i));
      }
      result.table_data = flatTable.ToArray();
      result.kgio = kgio;
      result.robot_name = robotName;
      result.model_ref_name = modelRefName;

      return result;
    }

    /// <summary>
    /// Returns the shared array itself, so callers see any change made to its elements.
    /// </summary>
    public static RobotType[] SupportedTypes { get { return _supportedTypes; } }
    private static RobotType[] _supportedTypes = new RobotType[] { RobotType.BasicSCARA, RobotType.CartesianGantry_Standard };

    private enum RobotConfigurationSubProgress { Id, Axis }

    /// <summary>
    /// Returns BAS robot definitions
    /// </summary>
    internal static List<RobotDefExt> ReadBASSection_RobotDefsData(IProgramSectionEditHelper pseh, out Dictionary<int, bool> invertedInputs, out HashSet<string> unsupportedParams)
    {
      List<RobotDefExt> result = new List<RobotDefExt>(RoboData.MaxRobots);
      invertedInputs = null;
      unsupportedParams = null;
      string[] lines = pseh.GetSectionContent(SectionName_Robots);
      if (lines != null)
      {
        for (int i = 0; i < lines.Length; ++i)
        {
          Match matchIoManip;
          var s = lines[i];
          if ((matchIoManip = _regexStartStopRobotSection.Match(s)).Success)
          {
            if (matchIoManip.Groups["action"].Value.Equals("Start", StringComparison.OrdinalIgnoreCase))
            {
              int robotIndex;
              // On a failed parse robotIndex is 0; the regex already guarantees digits here.
              int.TryParse(matchIoManip.Groups["i"].Value, out robotIndex);
              int linesRead;
              RobotDefExt data = FromBAS_RobotDef(lines, i + 1, robotIndex, out linesRead);
              // For a type RobotStaticData does not know, the parsed fields are dropped. The
              // block's raw lines, excluding the Stop marker, are kept in table_data, and the
              // index and type are preserved.
              if (!RobotStaticData.IsKnownRobotType(data.kinematic_number))
              {
                data = new RobotDefExt(data.robot_index, data.kinematic_number, string.Empty, new int[0]);
                data.table_data = new string[linesRead - 1];
                Array.Copy(lines, i + 1, data.table_data, 0, data.table_data.Length);
              }
              result.Add(data);
              // Together with the loop's ++i this skips to the line after the Stop marker, the
              // same arithmetic the axis blocks use.
              i += linesRead;
            }
            else
              throw new ApplicationException(string.Format(Localizable.StrUnexpectedRobotSection_0_AtLine_1_, s, i));
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Builds a table covering [start, start+length) from several source runs, each given as a
    /// start address and its values. Cells that no source covers stay null, and later sources
    /// overwrite earlier ones where they overlap.
    /// </summary>
    private static string[] GetTableData(int start, int length, List<Tuple<int, List<string>>> sources)
    {
      string[] newTable = new string[length];
      Array.Clear(newTable, 0, newTable.Length);
      int endT = start + length;
      foreach (Tuple<int, List<string>> sourceTable in sources)
      {
        List<string> raw_table = sourceTable.Item2;
        int sourceStart, sourceEnd;
        sourceEnd = (sourceStart = sourceTable.Item1) + raw_table.Count;
        // Runs that only touch the range pass this test but copy nothing, because the count
        // computed below is then -1.
        if (sourceStart <= endT && sourceEnd >= start)
        {
          int commonStart = Math.Max(start, sourceStart);
          int commonEnd = Math.Min(endT, sourceEnd);
          // Worked case: start 100, length 10 (end 110) and a source at 105 with 8 values (end
          // 113). The common part is 105..110, so i = 4 and five values move from raw[0..4] into
          // newTable[5..9].
          int i = (commonEnd - commonStart) - 1;
          int iTarget = commonStart - start;
          int iSource = commonStart - sourceStart;
          while (i >= 0)
          {
            newTable[iTarget++] = raw_table[iSource++];
            --i;
          }
        }
      }
      return newTable;
    }

    /// <summary>
    /// For example, "(4096 * 4) / (1 * 5)" yields "5". On a mismatch the output is null and the
    /// result is false.
    /// </summary>
    public static bool Read_MM_per_rotation(string str, out string mm_per_rotation)
    {
      Match matchIoManip = _regexAXIS_mm_per_revolution.Match(str);
      if (matchIoManip.Success)
      {
        mm_per_rotation = matchIoManip.Groups["val"].Value;
        return true;
      }
      mm_per_rotation = null;
      return false;
    }

    private static void ReadKinematicGroup(GroupCollection groups, out int addr, out string table_addr, out RobotType kinematic_frame, out int[] axes)
    {
      addr = int.Parse(groups["i"].Value);
      table_addr = groups["table"].Value;
      kinematic_frame = (RobotType)int.Parse(groups["type"].Value);
      // Captures of a repeated group come back in text order, so the axis order of the command is
      // kept. No axes gives null, which the caller rejects.
      axes = groups["axes"].Success ? groups["axes"].Captures.Cast<Capture>().Select(capture => new { capture, axis = int.Parse(capture.Value) }).Select(a => a.axis).ToArray() : null;//retain order
    }

    private static void ReadKinematicGroupIO(GroupCollection groups, out robot_def_io kgio)
    {
      robot_def_io.TryParse(groups, out kgio);
    }

    /// <summary>
    /// Replaces the whole section content with a generated header, blank lines and all robot
    /// blocks.
    /// </summary>
    internal static void GenerateBASSection_RobotDefs(ROBOT_DEFINITIONS_ContentModel data, IProgramSectionEditHelper pseh)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(SharedLibrary.Properties.Localizable.StrAutomaticallyGeneratedBASFile);
      sb.AppendLine();
      sb.AppendLine();
      AddRobots(sb, data.Robots);
      sb.AppendLine();
      pseh.SetSectionContent(SectionName_Robots, sb.ToString());
    }

    /// <summary>
    /// The end address is the start address plus the span. When the address has an error, both
    /// bounds are written empty but the command is still emitted.
    /// </summary>
    private static void Add_TABLE_PROTECT(StringBuilder sb, ValueField_I tableAddr, int tableSpan, int enable)
    {
      sb.AppendFormat("TABLE_PROTECT({0}, {1}, {2}) 'Protected table range for robot definition",
        tableAddr.HasError ? string.Empty : tableAddr.Value.ToString(),
        tableAddr.HasError ? string.Empty : (tableAddr.Value + tableSpan).ToString(),
        enable);
      sb.AppendLine();
    }

    /// <summary>
    /// Emits one robot in this order: name comments, TABLE_PROTECT disabled, KINEMATIC_GROUP reset,
    /// table data, robot parameters, axis blocks, COMP_RATIO pairs, the KINEMATIC_GROUP set
    /// command, TABLE_PROTECT enabled, and the KINEMATIC_GROUP_IO command when rps2Enabled. The
    /// protection and reset come before the table writes, and the set command and re-protection
    /// come after them.
    /// </summary>
    public static void WriteRobotDef(RobotDef r, bool rps2Supported, bool rps2Enabled, StringBuilder sb)
    {
      int L = sb.Length;
      if (!string.IsNullOrEmpty(r.RobotName))
      {
        sb.AppendFormat("' $robot{0}_name=\"{1}\"", r.Index, r.RobotName);
        sb.AppendLine();
      }
      if (!string.IsNullOrEmpty(r.RefModelName))
      {
        sb.AppendFormat("' $robot{0}_model_ref=\"{1}\"", r.Index, r.RefModelName);
        sb.AppendLine();
      }
      // A blank line follows the name comments only if at least one of them was written, which the
      // length check detects.
      if (L != sb.Length)
        sb.AppendLine();

      // The protected span is at least 100. Address 1000 with span 40 gives TABLE_PROTECT(1000,
      // 1100, …).
      int t = (r.TableSpan < 100) ? 100 : r.TableSpan;
      Add_TABLE_PROTECT(sb, r.TableAddr, t, 0);

      sb.AppendLine();
      sb.AppendFormat("KINEMATIC_GROUP({0},-1)", r.Index);
      sb.AppendLine();

      var L1 = sb.Length;
      // When the address is invalid, int.MaxValue is passed as the address. Its text is then
      // removed only from the newly appended span starting at L1, which leaves an empty address
      // field without touching earlier output.
      DumpTable(sb, r.GenerateTableData(), r.TableAddr.HasError ? int.MaxValue : r.TableAddr.Value);
      if (r.TableAddr.HasError)
        sb.Replace(int.MaxValue.ToString(), string.Empty, L1, sb.Length - L1);
      sb.AppendLine();

      foreach (var param in r.RegisteredParameters)
      {
        if (param.IsSupported)
          param.AddBASCommand(sb);
      }

      foreach (RobotDef.AxisBase axis in r.Axes)
      {
        sb.AppendLine();
        sb.AppendFormat("'Start Axis {0} configuration", axis.Index);
        sb.AppendLine();
        sb.AppendFormat("BASE({0})", axis.MCAxis);
        sb.AppendLine();

        if (rps2Supported)
        {
          // HOMEPOS is written only when rps2Supported is set, and ReadBAS_AxisDef reads it back.
          sb.AppendFormat("HOMEPOS({0})", axis.HomePosition.Value);
          sb.AppendLine();
        }

        foreach (ParameterField param in axis.RegisteredParameters)
        {
          if (param.IsSupported)
            param.AddBASCommand(sb);
        }
        axis.AppendJogInfoToBAS(sb);

        sb.AppendLine();
        foreach (RobotDef.AxisBase.AxisParam param in axis.UserParameters)
        {
          sb.Append(param.ToBASCommand(axis.MCAxis));
          sb.AppendLine();
        }
        sb.AppendFormat("'Stop Axis {0} configuration", axis.Index);
        sb.AppendLine();
      }

      if (r.Axes.Any(x => x.HasCompensation))
      {
        sb.AppendLine();
        sb.AppendLine(Localizable.StrBASParasiticMotion);
        RobotDef.AxisBase[] axes = r.Axes.ToArray();
        foreach (var axis in axes)
        {
          if (axis.HasCompensation)
          {
            // CompensationMasterAxis is treated as an index into this robot's axes, matching what
            // the parser stores. An out-of-range index or a master that is not a real axis writes
            // no COMP_RATIO.
            RobotDef.AxisBase zmasterAxis = (axis.CompensationMasterAxis >= 0 && axis.CompensationMasterAxis < axes.Length && axes[axis.CompensationMasterAxis].IsRealAxis) ?
              axes[axis.CompensationMasterAxis] : null;
            if (zmasterAxis != null)
            {
              string masterAxisIndex = (zmasterAxis.MCAxis < 0 || zmasterAxis.MCAxis == axis.MCAxis) ? string.Empty : ((int)zmasterAxis.MCAxis).ToString();
              // Each compensated axis gets a reset followed by the ratio command in the form
              // _regexCOMP_RATIO reads.
              sb.AppendFormat("COMP_RATIO(-1) AXIS({0})", axis.MCAxis);
              sb.AppendLine();
              sb.AppendFormat("COMP_RATIO({0}, AXIS_UNITS AXIS({1}) * {2}, AXIS_UNITS AXIS({0}) * {3}) AXIS({1})",
                masterAxisIndex, axis.MCAxis,
                axis.CompensationRatio.Multiplier, axis.CompensationRatio.Divider);
              sb.AppendLine();
            }
          }
        }
      }

      sb.AppendLine();

      var axisNumbers = r.AxisNumbers.ToArray();
      int tableAddr = r.TableAddr.HasError ? int.MaxValue : r.TableAddr.Value;
      var lk = sb.Length;
      // Uses the same int.MaxValue removal as the table dump, limited to the text appended from lk
      // onward.
      sb.Append(KINEMATIC_GROUP.GenerateSetCommand(r.Index, r.RobotType, tableAddr, axisNumbers));
      if (r.TableAddr.HasError)
        sb.Replace(int.MaxValue.ToString(), string.Empty, lk, sb.Length - lk);
      sb.AppendLine();

      Add_TABLE_PROTECT(sb, r.TableAddr, t, 1);

      if (rps2Enabled)
      {
        sb.AppendLine();
        sb.AppendLine(KINEMATIC_GROUP_IO.GenerateSetCommand(new robot_def_io(r.Index, r.KgioKMI.Value, r.KgioKAI.Value, r.KgioESI.Value, r.KgioDMI.Value, r.KgioREI.Value,
          r.KgioSAI.Value, r.KgioDEI.Value, r.KgioMEI.Value, r.KgioMPO.Value, r.KgioREO.Value, r.KgioERO.Value)));
      }
    }

    /// <summary>
    /// Robots are written sorted by Index. Reset lines for unused group numbers are written only
    /// when fewer robots than MaxRobots are passed in. Only robots that are defined get Start/Stop
    /// markers and code.
    /// </summary>
    private static void AddRobots(StringBuilder sb, IEnumerable<RobotDef> robots)
    {
      RobotDef[] ra = robots.ToArray();
      Array.Sort(ra, (x, y) => x.Index.CompareTo(y.Index));

      if (ra.Length < RoboData.MaxRobots)
      {
        sb.AppendLine("' Switch off unused kinematic groups");
        for (int i = 0; i < RoboData.MaxRobots; ++i)
        {
          var rd = ra.FirstOrDefault(x => x.Index == i);
          if (rd == null || !rd.IsDefined)
          {
            sb.AppendFormat("KINEMATIC_GROUP({0},-1)", i);
            sb.AppendLine();
          }
        }
      }

      for (int j = 0; j < ra.Length; ++j)
      {
        RobotDef robot = ra[j];
        if (robot.IsDefined)
        {
          sb.AppendLine();
          sb.AppendFormat("'Start Robot {0} configuration", robot.Index);
          sb.AppendLine();
          robot.GenerateBASCode(sb);

          sb.AppendFormat("'Stop Robot {0} configuration", robot.Index);
          sb.AppendLine();
        }
      }
    }

    /// <summary>
    /// FormatCommand gives either one range command or, when that is null, a list of single
    /// commands. Whichever is present is written one per line.
    /// </summary>
    private static void DumpTable(StringBuilder output, string[] data, int tableStartAddr)
    {
      var table_command = new TABLE.RangeSet_t(tableStartAddr, data);
      List<string> tableSets;
      string rangeCmd = table_command.FormatCommand(out tableSets, string.Empty);
      if (rangeCmd != null)
      {
        output.AppendLine(rangeCmd);
      }
      else if (tableSets != null)
      {
        foreach (string single in tableSets)
          output.AppendLine(single);
      }

    }

    /// <summary>
    /// Parse comma delimited list within a string
    /// 'space' around data is deleted. e.g. "2.56 , 65" = ("2.56", "65")
    /// strings within brackets are not divided even if they have commas. e.g. "IN (1, 3), 19" = ("IN (1, 3)", "19")
    /// </summary>
    private static bool ParseTable(List<string> data, string dataStr)
    {
      int j = 0;
      for (; j < dataStr.Length && char.IsWhiteSpace(dataStr[j]); ++j)
      { }
      int start = j;
      int length = 0;
      int bracketsLevel = 0;
      while (j < dataStr.Length)
      {
        if (dataStr[j] == '(')
        {
          ++bracketsLevel;
        }
        else if (dataStr[j] == ')')
        {
          --bracketsLevel;
        }
        else if (dataStr[j] == ',' && bracketsLevel == 0)
        {
          // Trailing whitespace is trimmed by shortening the length; leading whitespace was
          // already skipped when start was set.
          for (; length > 0 && char.IsWhiteSpace(dataStr[start + length - 1]); --length) { }
          data.Add(dataStr.Substring(start, length));
          ++j;
          for (; j < dataStr.Length && char.IsWhiteSpace(dataStr[j]); ++j) { }
          length = 0;
          start = j;
          continue;
        }
        ++length;
        ++j;
      }
      if (bracketsLevel != 0)
      {
        return false;
      }


      while (length > 0 && char.IsWhiteSpace(dataStr[start + length - 1])) { --length; }
      data.Add(dataStr.Substring(start, length));

      return true;
    }

    /// <summary>
    /// Parses the Axis_units/mm_per_revolution expression as it is in BAS: (encoder counts per rev)/(counts per gearbox rotation)/(mm per gearbox rotation)
    /// encoder counts configured for quad-encoder 
    /// ((1 + 8192 / 2) * 4)
    /// 40964
    /// </summary>
    public static bool Parse_AXIS_UNITS_Expression(string expr, out string encoder_cnts_per_rev, out long gear_ratio_multiplier, out long gear_ration_divider, out string mm_per_rev)
    {
      encoder_cnts_per_rev = string.Empty;
      gear_ratio_multiplier = 0;
      gear_ration_divider = 1;
      mm_per_rev = string.Empty;
      Match m = _regex_Expression4.Match(expr);
      if (m.Success)
      {
        if (m.Groups["ecpr"].Success)
        {
          encoder_cnts_per_rev = m.Groups["ecpr"].Value;
          int s, l;
          // When the helper finds a bracketed span in the captured text, only that substring is
          // kept.
          if (Parser_BAS.GetExpressionInBrackets(encoder_cnts_per_rev, 0, '(', ')', true, out s, out l))
          {
            encoder_cnts_per_rev = encoder_cnts_per_rev.Substring(s, l);
          }
        }
        else
        {
          encoder_cnts_per_rev = string.Empty;
        }
        long.TryParse(m.Groups["gear_nom"].Value, out gear_ratio_multiplier);
        long.TryParse(m.Groups["gear_denom"].Value, out gear_ration_divider);
        mm_per_rev = m.Groups["mm_per_rev"].Value;
        return true;
      }
      return false;
    }

    private static Regex _regex_Expression4 = new Regex(@"^\s*(?<ecpr>" +
      string.Format(@"\s*(?:{0}(?<ecpr_base>\d+)\s*\^\s*(?<ecpr_pow>\d+)\s*{1})|(?<ecpr_num>\d+)\s*",
      @"\(\s*", @"\)\s*") +
      @")?\s*\*\s*\(\s*(?<gear_nom>[+-]?\d+)\s*/\s*(?<gear_denom>[+-]?\d+)\s*\)\s*/\s*(?<mm_per_rev>[^\s']+)?\s*'?.*",
      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static readonly string Expression4Formatter = "{0}*({1}/{2})/{3}";

    public static void ReadAxisParametersControllerData(IEnumerable<RobotDef.AxisBase> axes, ICommunicationsContext oc)
    {
      ReadAxisParametersControllerDataCore(axes, oc);
    }

    /// <summary>
    /// Gathers the upper-cased names of the supported parameters of all real axes, without
    /// duplicates. It splits them into parameter blocks of at most MaxParams names, fills the
    /// blocks for every axis, and copies the numbers back into the fields. Blocks are released at
    /// the end. A null or empty axis list returns at once.
    /// </summary>
    private static void ReadAxisParametersControllerDataCore(IEnumerable<RobotDef.AxisBase> axes, ICommunicationsContext oc)
    {
      int axCount = axes?.Count() ?? 0;
      if (axes == null || axCount == 0)
      {
        return;
      }
      var pbmgr = MPSingletons.Controller.ParamBlockHandler;
      int maxp = pbmgr.MaxParams;
      HashSet<string> names = new HashSet<string>();
      foreach (var axis in axes)
      {
        if (axis.IsRealAxis)
        {
          names.UnionWith(from p in axis.RegisteredParameters where p.IsSupported select p.Name.ToUpperInvariant());
        }
      }
      List<string> paramNames = names.ToList();
      // Ceiling division: 25 names with maxp 10 give 3 blocks, holding names 0–9, 10–19 and 20–24.
      int blocksCount = (paramNames.Count + maxp - 1) / maxp;
      var cq = MPSingletons.Controller.CommandQueue;

      // allocate parameter blocks
      IParamBlock[] pblocks = new IParamBlock[blocksCount];
      for (int i = 0; i < blocksCount; i++)
      {
        pblocks[i] = pbmgr.AllocateBlock(new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.Program, paramNames.Skip(i * maxp).Take(maxp).ToArray()), oc);
      }

      // Every axis number is requested, including axes that are not real, so the values are
      // fetched for the whole list.
      int[] mcAxes = new int[axCount];
      int index = 0;
      foreach (var axis in axes)
      {
        mcAxes[index] = axis.MCAxis;
        index++;
      }
      // read param blocks' contents
      foreach (IParamBlock b in pblocks)
      {
        b.UpdateValues(true, mcAxes, oc);
      }

      bool rps2_supported = RoboDataService.GetRPS2_Supported();
      foreach (RobotDef.AxisBase axis in axes)
      {
        if (axis.IsRealAxis)
        {
          int count = 0;
          foreach (ParameterField axp in axis.RegisteredParameters)
          {
            if (axp.IsSupported)
            {
              string pName = axp.Name.ToUpperInvariant();
              int indxOf = paramNames.IndexOf(pName);
              if (indxOf >= 0)
              {
                // A name's position in paramNames picks its block: index 23 with maxp 10 is in
                // block 2.
                int blockId = indxOf / maxp;
                string paramStr = pblocks[blockId].GetParamInfo(pName, axis.MCAxis).Value.Trim();
                double value;
                // A value that does not parse as a double leaves the field's previous value
                // unchanged.
                if (double.TryParse(paramStr, out value))
                {
                  axp.Value = value;
                }
                ++count;
              }
            }
          }

          // HOMEPOS is read one axis at a time through the command queue, and a failure throws
          // with the controller's error text.
          if (rps2_supported)
          {
            string hp;
            if (!AxisManipulate.ExecuteGet(cq, "HOMEPOS", axis.MCAxis, out hp, oc))
            {
              throw new ApplicationException(oc.Error.ErrorString);
            }
            axis.HomePosition.ValueAsString = hp;
          }
        }
      }
      // free parameter blocks
      foreach (IParamBlock b in pblocks)
      {
        b.ReleaseBlock(oc);
      }
    }

    private static bool IsValidNameCharacter(char c)
    {
      return c != '"' && !char.IsControl(c);
    }

    /// <summary>
    /// Returns a localized message for the first rule the name breaks, or null when it is
    /// acceptable. The checks run in order: empty (only when allowEmpty is false), leading digit,
    /// characters, then a clash with existingNames. An empty name with allowEmpty true returns null
    /// right away.
    /// </summary>
    public static string ValidateName(string name, IEnumerable<string> existingNames, bool ignoreCase, bool allowEmpty = true)
    {
      if (!allowEmpty && string.IsNullOrWhiteSpace(name))
      {
        return SharedLibrary.Properties.Localizable.ErrEmptyName;
      }
      if (!string.IsNullOrEmpty(name))
      {
        if (char.IsDigit(name[0]))
        {
          return SharedLibrary.Properties.Localizable.StrNameStartsWithNumber;
        }
        foreach (char ch in name)
        {
          if (!IsValidNameCharacter(ch))
          {
            // A rejected character that is whitespace, such as a tab, gives the spaces message;
            // any other rejected character gives the allowed-characters message.
            if (!char.IsWhiteSpace(ch))
            {
              return SharedLibrary.Properties.Localizable.StrNameCharactersAllowed;
            }
            return SharedLibrary.Properties.Localizable.StrNameSpacesNotAllowed;
          }
        }
        // Names are compared ordinally, ignoring case when asked, so culture rules play no part.
        if (existingNames != null && existingNames.Any(x => string.Compare(x, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0))
        {
          return SharedLibrary.Properties.Localizable.StrNameAlreadyExists;
        }
      }
      return null;
    }

    private class CalculateExpressionCommand : Command
    {
      public static bool Execute(CommandQueue commandQueue, string expression, int numDigits, out string result, ICommunicationsContext context)
      {
        // For expression "2*3" with 4 digits the command sent is "?(2*3)[4];".
        string strValue = string.Format("?({0})[{1}];", expression, numDigits);
        return Execute(commandQueue, strValue, out result, context);
      }
    }

    internal class StopJoggingCommand : Command
    {
      /// <summary>
      /// Sends one conditional command for the forward jog line and one for the reverse jog line.
      /// Each command acts only when the line is assigned (&gt;= 0) and its READ_OP value equals
      /// its INVERT_IN value, and it then drives the line with the value of INVERT_IN(...)=0.
      /// </summary>
      public static bool Execute(CommandQueue commandQueue, int axis, ICommunicationsContext context)
      {
        CommandData[] cd = new CommandData[]{
          new CommandData(string.Format("IF FWD_JOG AXIS({0}) >= 0 AND READ_OP(FWD_JOG AXIS({0})) = INVERT_IN(FWD_JOG AXIS({0})) THEN OP(FWD_JOG AXIS({0}), INVERT_IN(FWD_JOG AXIS({0}))=0)", axis)),
          new CommandData(string.Format("IF REV_JOG AXIS({0}) >= 0 AND READ_OP(REV_JOG AXIS({0})) = INVERT_IN(REV_JOG AXIS({0})) THEN OP(REV_JOG AXIS({0}), INVERT_IN(REV_JOG AXIS({0}))=0)", axis))
        };
        return Execute(commandQueue, cd, context);
      }
    }

    public static bool CalculateExpression(string expression, int numDigits, out string result, ICommunicationsContext context)
    {
      return CalculateExpressionCommand.Execute(MPSingletons.Controller.CommandQueue, expression, numDigits, out result, context);
    }

    public static string[] ReadTableData(int startIndex, int length, ICommunicationsContext cc)
    {
      // The range is inclusive, so start 100 with length 5 asks for entries 100..104.
      var table = new TABLEVALUES.RangeString_t(startIndex, startIndex + length - 1);
      if (!TABLEVALUES.Execute(MPSingletons.Controller.CommandQueue, table, cc))
      {
        throw new ApplicationException(SharedLibrary.Properties.Localizable.StrFetchingTableDataFailed);
      }
      return table.array;
    }

    public struct combined_data
    {
      public RobotDefExt[] robot_defs;               //robot configuration
      public named_orientation_t[] tools;                 //stool
      public named_orientation_t[] tools_collisions;
      public named_orientation_t[] object_frames;         //oframe
      public named_orientation_and_size_t[] collision_objects;
      public named_orientation_t[] robot_frames;          //sframe
      public named_orientation_t[] gtas;                //applied translate/rotate
    }

    internal static void ReadControllerData(RoboData.Options whatToFetch, out combined_data data)
    {
      data = new combined_data();
    }

    internal static void ReadAxisParametersControllerData(ROBOT_DEFINITIONS_ContentModel data)
    {
    }

    internal static void WriteToController(RoboData data, RoboData.Options whatToWrite, Channel9Parser parser9, ICommunicationsContext cc)
    {
    }

    public static void WriteRobotToController(RobotDef robotDef, Channel9Parser parser9, ICommunicationsContext oc)
    {
    }

    /// <summary>
    /// Runs the optional deactivate and removeAll actions before writing. It then writes frames
    /// from index start on, skipping entries whose mask is false and frames that are not valid. A
    /// null mask writes all of them; a non-null mask must be at least as long as frames.
    /// </summary>
    private static void WriteFrames<T>(T[] frames, bool[] write, int start, Action<T> writer, Action deactivate, Action removeAll) where T : RoboData.PointWithOrientation
    {
      if (deactivate != null)
      {
        deactivate();
      }
      if (removeAll != null)
      {
        removeAll();
      }
      for (int i = start; i < frames.Length; ++i)
      {
        if (write == null || write[i])
        {
          T frame = frames[i];
          if (frame.IsValid)
          {
            writer(frame);
          }
        }
      }
    }

    internal static void RemoveFromController(RoboData.Options whatToRemove, ICommunicationsContext cc)
    {
      CancelableOperation.Progress.LogMessage(Localizable.StrWritingControllerData_);
      using (var ph = new SimpleProgressHelper(CancelableOperation.Progress, true, false, 0))
      {
        int currentStep = 0;
        // One progress step per requested kind. For example, Tools and GTAs give 2 steps of 50%
        // each. With no flags the division gives infinity, but then no step reports progress.
        int maxSteps =
          (whatToRemove.HasFlag(RoboData.Options.Tools) ? 1 : 0) +
          (whatToRemove.HasFlag(RoboData.Options.GTAs) ? 1 : 0) +
          (whatToRemove.HasFlag(RoboData.Options.RobotFrames) ? 1 : 0) +
          (whatToRemove.HasFlag(RoboData.Options.ObjectFrames) ? 1 : 0) +
          (whatToRemove.HasFlag(RoboData.Options.CollisionObjects) ? 1 : 0);
        double progressbarStep = 100d / maxSteps;

        var commandQueue = MPSingletons.CommandQueue;
        // Deletions run in this order: tools, object frames, collision objects, robot frames,
        // GTAs. The first failure throws and stops the remaining deletions.
        if (whatToRemove.HasFlag(RoboData.Options.Tools))
        {
          if (!TOOL_OFFSET.ExecuteDeleteAll(commandQueue, cc))
          {
            throw new ApplicationException(cc.Error.ErrorString);
          }
          ++currentStep;
          ph.Progress.Percentage = currentStep * progressbarStep;
        }
        if (whatToRemove.HasFlag(RoboData.Options.ObjectFrames))
        {
          if (!OBJECT_FRAME.ExecuteDeleteAll(commandQueue, cc))
          {
            throw new ApplicationException(cc.Error.ErrorString);
          }
          ++currentStep;
          ph.Progress.Percentage = currentStep * progressbarStep;
        }
        // Collision objects are deleted only when the plug-in reports collision support.
        if (whatToRemove.HasFlag(RoboData.Options.CollisionObjects) && RoboToolPlugIn.IsCollisionSupported)
        {
          if (!COLLISION_OBJECT.ExecuteDeleteAll(commandQueue, cc))
          {
            throw new ApplicationException(cc.Error.ErrorString);
          }
          ++currentStep;
          ph.Progress.Percentage = currentStep * progressbarStep;
        }
        if (whatToRemove.HasFlag(RoboData.Options.RobotFrames))
        {
          if (!ROBOT_FRAME.ExecuteDeleteAll(commandQueue, cc))
          {
            throw new ApplicationException(cc.Error.ErrorString);
          }
          ++currentStep;
          ph.Progress.Percentage = currentStep * progressbarStep;
        }
        if (whatToRemove.HasFlag(RoboData.Options.GTAs))
        {
          // GTAs are removed as the range 0..MaxPoints, not with a delete-all command.
          if (!GTA.ExecuteDeleteMultiple(commandQueue, 0, RoboData.MaxPoints, cc))
          {
            throw new ApplicationException(cc.Error.ErrorString);
          }
          ++currentStep;
          ph.Progress.Percentage = currentStep * progressbarStep;
        }
      }
    }

    /// <summary>
    /// Runs on a worker thread with a fresh communications context. A rejected command is turned
    /// into ApplicationException carrying the controller's error text. The two methods that follow
    /// work the same way.
    /// </summary>
    internal static void SetActiveToolForRobot(int toolIndex, int axisIndex)
    {
      CancelableOperation.ExecuteInThread((oc) =>
      {
        CancelableOperation.Progress.LogMessage(Localizable.StrSetActiveTool);
        if (!TOOL_OFFSET.ExecuteSetActive(MPSingletons.CommandQueue, toolIndex, axisIndex, oc))
        {
          throw new ApplicationException(oc.Error.ErrorString);
        }
      }, new SimpleCommunicationsContext(), 500);
    }

    internal static void SetActiveObjectFrameForRobot(int objectFrame, int axisIndex)
    {
      CancelableOperation.ExecuteInThread((oc) =>
      {
        CancelableOperation.Progress.LogMessage(Localizable.StrSetActiveObjectFrame);
        if (!OBJECT_FRAME.ExecuteSetActive(MPSingletons.CommandQueue, objectFrame, axisIndex, oc))
        {
          throw new ApplicationException(oc.Error.ErrorString);
        }
      }, new SimpleCommunicationsContext(), 500);
    }

    internal static void SetActiveRobotFrameForRobot(int robotFrame, int axisIndex)
    {
      CancelableOperation.ExecuteInThread((oc) =>
      {
        CancelableOperation.Progress.LogMessage(Localizable.StrSetActiveRobotFrame);
        if (!ROBOT_FRAME.ExecuteSetActive(MPSingletons.CommandQueue, robotFrame, axisIndex, oc))
        {
          throw new ApplicationException(oc.Error.ErrorString);
        }
      }, new SimpleCommunicationsContext(), 500);
    }

    /// <summary>
    /// Calibrates a tool offset in the controller's table. The points go to startAddress+4 onward,
    /// six values per point in X, Y, Z, U, V, W order, and TCP_CALIBRATE then puts X, Y, Z and a
    /// deviation into the four entries from startAddress. For startAddress 500 with 3 points,
    /// inputs fill 504..521 and results come from 500..503. Any exception is logged and gives
    /// false.
    /// </summary>
    public static bool CalcToolOffset(IList<CalibPoint> inputData, int startAddress, ToolOrientation? toolOrientation, CalibResult result)
    {
      try
      {
        CancelableOperation.ExecuteInThread((oc) =>
        {
          CommandQueue queue = MPSingletons.CommandQueue;
          int pointCount = inputData.Count;
          double[] flat = new double[6 * pointCount];
          {
            int i = 0, flati = 0;
            for (; i < pointCount; ++i)
            {
              flat[flati++] = inputData[i].X;
              flat[flati++] = inputData[i].Y;
              flat[flati++] = inputData[i].Z;
              flat[flati++] = inputData[i].U;
              flat[flati++] = inputData[i].V;
              flat[flati++] = inputData[i].W;
            }
          }
          var pointsRange = new TABLE.RangeSet_t(startAddress + 4, flat);
          if (!TABLE.ExecuteSet(queue, pointsRange, oc))
          {
            throw new ApplicationException(oc.Error.ErrorString);
          }

          // The same input start address is passed again, so TCP_CALIBRATE reads the points just
          // written, and the point count tells it how many six-value groups to use.
          if (!TCP_CALIBRATE.Execute(queue, startAddress + 4, startAddress, pointCount, toolOrientation, oc))
          {
            throw new ApplicationException(oc.Error.ErrorString);
          }

          var resultRange = new TABLEVALUES.RangeDouble_t(startAddress, startAddress + 3);
          if (!TABLEVALUES.Execute(queue, resultRange, oc))
          {
            throw new ApplicationException(oc.Error.ErrorString);
          }

          result.X = resultRange.array[0];
          result.Y = resultRange.array[1];
          result.Z = resultRange.array[2];
          result.Deviation = resultRange.array[3];
        }, new SimpleCommunicationsContext(), 500);

        return true;
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogMessageType.Error, Localizable.StrToolCalibrationFailed, ex);
      }

      return false;
    }
  }
}
