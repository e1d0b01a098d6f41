/*
 * Moves robot configuration data between an in-memory RoboData model, a motion controller reached
 * through a command queue, and named sections of BASIC or robot programs. The data covers global
 * targets, tool offsets and tool collisions, object frames, robot frames, collision objects and
 * kinematic groups. Controller reads run on a worker through CancelableOperation and collect their
 * results into a combined_data value. Controller writes clear a category before sending each valid
 * entry. Program sections are parsed line by line with regular expressions into existing RoboData
 * entries, or rebuilt as command text and saved only after the user confirms the overwrite. In the
 * read, write and remove paths, a failed command throws ApplicationException with the context's
 * error string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    public class RoboDataProvider
    {
  /// <summary>
  /// Floating point token: optional sign, optional integer part, optional decimal point, at least
  /// one digit, optional exponent. For example it matches "-1.5e3", ".25" and "7".
  /// </summary>
  private const string _ptrnFloat = "[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?";
  /// <summary>
  /// Six comma separated floats captured as x, y, z, u, v and w, with any whitespace around each
  /// comma.
  /// </summary>
  private const string _ptrnXYZUVW = "\\s*(?<x>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<y>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<z>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<u>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<v>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<w>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*";
  /// <summary>
  /// Index i, then an optional double-quoted name n followed by a comma, then the six x..w floats.
  /// For example it matches 3,"tcp",0,0,120,0,0,0 as well as 3,0,0,120,0,0,0.
  /// </summary>
  private const string _ptrnAllParams = "\\s*(?<i>\\d+)\\s*,(?:\\s*\"(?<n>[^\"]+)\"\\s*,)?\\s*(?<x>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<y>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<z>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<u>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<v>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<w>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*";
  /// <summary>
  /// Tail of three extra floats dx, dy and dz, each preceded by a comma; it is meant to follow the
  /// six-value pattern for entries that also carry a size.
  /// </summary>
  private const string _ptrnDXDYDZ = ",\\s*(?<dx>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<dy>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*,\\s*(?<dz>[-+]?\\d*\\.?\\d+(?:[eE][-+]?\\d+)?)\\s*";
  /// <summary>
  /// Section names passed to IProgramSectionEditHelper; the same string is used for reading a
  /// section and for writing it back, so both directions must keep it identical.
  /// </summary>
  private const string _snGlobalTargets = "Global targets";
  private const string _snToolOffsets = "Tool offsets configuration";
  private const string _snToolCollisions = "Tool collision configuration";
  private const string _snObjectFrames = "Object frames configuration";
  private const string _snRobotFrames = "Robot frames configuration";
  private const string _snCollisionObjects = "Collision objects configuration";
  /// <summary>
  /// Public so that other code can address the robots section by the same key.
  /// </summary>
  public const string SectionName_Robots = "Robots configuration";
  private static Regex _regexGTA;
  private static Regex _regexTOOL_OFFSET;
  private static Regex _regexTOOL_COLLISION;
  private static Regex _regexOBJECT_FRAME;
  private static Regex _regexCOLLISION_OBJECT;
  private static Regex _regexROBOT_FRAME;
  private static Regex _regexKINEMATIC_GROUP;
  private static Regex _regexBASE_X;
  private static Regex _regexAxisParam;
  private static Regex _regexAxisCmd;
  private static Regex _regexRobotId;
  private static Regex _regexEncoderRatioId;
  private static Regex _regexStepRatioId;
  private static Regex _regexInvertInId;
  private static Regex _regexTABLEId;
  /// <summary>
  /// Program names for the program that holds tools, frames and collision objects and for the
  /// program that holds global targets; both are opened in WriteProgramData and converted in
  /// ConvertRobotPrograms.
  /// </summary>
  private const string BAS_ROBOT_TOOLS_AND_FRAMES = "ROBOT_TOOLS_AND_FRAMES";
  private const string BAS_ROBOT_GLOBAL_TARGETS = "ROBOT_GLOBAL_TARGETS";

  static RoboDataProvider()
  {
   // Kinematic group line: index i, type, optional table address, then any number of ", n" axis
   // captures. For example "1, 2, 100, 0, 1, 2" gives i=1, type=2, table=100 and axes captures 0,
   // 1, 2.
   RoboDataProvider._regexKINEMATIC_GROUP = new Regex(@"\s*(?<i>\d+)\s*,\s*(?<type>\d+)\s*,\s*(?<table>\d+)?(\s*,\s*(?<axes>\d+)?)*\s*");
   RoboDataProvider._regexBASE_X = new Regex(@"\s*(?<i>\d+)\s*,\s*(?<axis>\-?[\d\.]+)\s*,\s*(?<type>[\d\.]+)\s*");
   // Axis parameter line: two indexes i and j, then a value v that runs to the first whitespace.
   RoboDataProvider._regexAxisParam = new Regex(@"\s*(?<i>\d+)\s*,\s*(?<j>\d+)\s*,\s*(?<v>[^\s]+)\s*");
   // Same as the axis parameter pattern, but the value must be double-quoted and non-empty.
   RoboDataProvider._regexAxisCmd = new Regex(@"\s*(?<i>\d+)\s*,\s*(?<j>\d+)\s*,\s*""(?<v>[^\""]+)""\s*");
   // Robot id line with two indexes k and i and a quoted value v that may be empty.
   RoboDataProvider._regexRobotId = new Regex(@"\s*(?<k>\d+)\s*,\s*(?<i>\d+)\s*,\s*""(?<v>[^\""]*)""\s*");
   // The literal "Encoder Ratio" must be quoted; after its comma exactly one whitespace character
   // is required before the signed numerator, then a comma and the signed denominator. The Step
   // Ratio and Invert In patterns below follow the same rule.
   RoboDataProvider._regexEncoderRatioId = new Regex(@"\s*(?<k>\d+)\s*,\s*(?<i>\d+)\s*,\s*""Encoder Ratio""\s*,\s(?<encNum>[+-]?\d+)\s*,\s*(?<encDen>[+-]?\d+)\s*");
   RoboDataProvider._regexStepRatioId = new Regex(@"\s*(?<k>\d+)\s*,\s*(?<i>\d+)\s*,\s*""Step Ratio""\s*,\s(?<stepNum>[+-]?\d+)\s*,\s*(?<stepDen>[+-]?\d+)\s*");
   RoboDataProvider._regexInvertInId = new Regex(@"\s*(?<k>\d+)\s*,\s*(?<i>\d+)\s*,\s*""Invert In""\s*,\s(?<inv>[+-]?\d+)\s*");
   // Anchored TABLE assignment: TABLE(0,*,start[,count]) = x with up to five more values y, z, rx,
   // ry, rz, each allowed only if the one before it is present. Values are signed decimals without
   // exponent, e.g. "TABLE(0,*,100,6) = 1.5,2,3,0,0,90".
   RoboDataProvider._regexTABLEId = new Regex(@"^\s*TABLE\s*\(\s*0\s*,\s*\*\s*,\s*(?<start_index>\d+)(?:\s*\,\s*(?<num_elements>\d+))?\s*\)\s*=\s*(?<x>[+-]?\d+(?:\.\d+)?)\s*(?:\s*\,\s*(?<y>[+-]?\d+(?:\.\d+)?)\s*(?:\s*\,\s*(?<z>[+-]?\d+(?:\.\d+)?)\s*(?:\s*\,\s*(?<rx>[+-]?\d+(?:\.\d+)?)\s*(?:\s*\,\s*(?<ry>[+-]?\d+(?:\.\d+)?)\s*(?:\s*\,\s*(?<rz>[+-]?\d+(?:\.\d+)?)\s*)?)?)?)?$");
  }

  #region Data Reading and Writing

  /// <summary>
  /// Sends a one-off query that asks the controller to evaluate an expression and return its value
  /// as text.
  /// </summary>
  private class CalculateExpressionCommand : Command
  {
   public static bool Execute(CommandQueue commandQueue, string expression, int numDigits,
                              out string result, ICommunicationsContext context)
   {
    // With expression "1/3" and numDigits 4 the query text is "?(1/3)[4];".
    string queryCmd = string.Format("?({0})[{1}];", expression, numDigits);
    return Command.Execute(commandQueue, queryCmd, out result, context);
   }
  }
  /// <summary>
  /// Releases the forward and reverse jog inputs of one axis as a pair of conditional commands.
  /// </summary>
  internal class StopJoggingCommand : Command
  {
   public static bool Execute(CommandQueue commandQueue, int axis, ICommunicationsContext context)
   {
    // Each line acts only when the jog input is assigned (number >= 0) and its output currently
    // equals its invert flag. It then writes the comparison INVERT_IN(...)=0, which is the
    // opposite level: invert 1 and output 1 write 0, invert 0 and output 0 write the true value.
    var commands = new CommandData[]
    {
     new CommandData(string.Format("IF FWD_JOG AXIS({0}) >= 0 AND READ_OP(FWD_JOG AXIS({0})) = INVERT_IN(FWD_JOG AXIS({0})) THEN OP(FWD_JOG AXIS({0}), INVERT_IN(FWD_JOG AXIS({0}))=0)", axis.ToString())),
     new CommandData(string.Format("IF REV_JOG AXIS({0}) >= 0 AND READ_OP(REV_JOG AXIS({0})) = INVERT_IN(REV_JOG AXIS({0})) THEN OP(REV_JOG AXIS({0}), INVERT_IN(REV_JOG AXIS({0}))=0)", axis.ToString())),
    };
    return Command.Execute(commandQueue, commands, context);
   }
  }

  /// <summary>
  /// Kinematic group definition read from the controller, extended with the jog inputs of each of
  /// its axes and the group's IO settings.
  /// </summary>
  public class RobotDefExt : robo_data.robot_def
  {
   /// <summary>
   /// Pairs the forward and reverse jog input of one axis of the group; axes_infos keeps these in
   /// the same order as axes.
   /// </summary>
   public struct axis_info
   {
    public JogInput fwd_jog;
    public JogInput rev_jog;

    /// <summary>
    /// Two jog inputs compare equal when both are null or when both are set and Equals returns
    /// true; one null and one set counts as different.
    /// </summary>
    public bool Equals(RoboDataProvider.RobotDefExt.axis_info other, bool checkParams)
    {
     if ((fwd_jog != null || other.fwd_jog != null)
      && (fwd_jog == null || other.fwd_jog == null || !fwd_jog.Equals(other.fwd_jog))) return false;

     if ((rev_jog != null || other.rev_jog != null)
      && (rev_jog == null || other.rev_jog == null || !rev_jog.Equals(other.rev_jog))) return false;

     return true;
    }
   }

   public robo_data.robot_def_io kgio; // supported only for RPS2
   public axis_info[] axes_infos; // supported only for RPS2

   /// <summary>
   /// A group whose kinematic_number is None is an empty robot slot.
   /// </summary>
   public bool IsDefined { get { return kinematic_number != robo_data.RobotType.None; } }

   /// <summary>
   /// Compares address, kinematic type and TABLE address, then the axis lists and the per-axis jog
   /// inputs. A null array and an empty array count as equal, so two undefined groups without axes
   /// match.
   /// </summary>
   public bool Equals(RobotDefExt other, bool checkParams)
   {
    if (this == other) return true;
    if (other == null) return false;

    if (address != other.address) return false;
    if (kinematic_number != other.kinematic_number) return false;
    if (table_address != other.table_address) return false;
  
    if ((axes != null && axes.Length > 0) || (other.axes != null && other.axes.Length > 0))
    {
     if (axes == null || other.axes == null) return false;
     if (axes.Length != other.axes.Length) return false;
     // Axis order matters: SequenceEqual compares element by element.
     if (!axes.SequenceEqual(other.axes)) return false;
    }

    if ((axes_infos != null && axes_infos.Length > 0) || (other.axes_infos != null && other.axes_infos.Length > 0))
    {
     if (axes_infos == null || other.axes_infos == null || axes_infos.Length != other.axes_infos.Length)
      return false;

     for (int i = 0, c = axes_infos.Length; i < c; ++i)
      if (!axes_infos[i].Equals(other.axes_infos[i], checkParams)) return false;
    }

    return true;
   }

   /// <summary>
   /// MemberwiseClone makes a shallow copy, so axes, axes_infos and reference fields such as kgio
   /// stay shared with the source object.
   /// </summary>
   public RobotDefExt Clone()
   {
    return MemberwiseClone() as RobotDefExt;
   }

   /// <summary>
   /// Reads KINEMATIC_GROUP for one robot slot and, when RPS2 is enabled, its IO data into kgio. A
   /// failed read throws ApplicationException with the context's error.
   /// </summary>
   internal static RobotDefExt ReadFromController(CommandQueue commandQueue, int robotIndex, ICommunicationsContext oc)
   {
    // расчитано на RPS2
    RobotDefExt data;
    if (!KINEMATIC_GROUP.ExecuteGet(commandQueue, robotIndex, out data, oc)) throw new System.ApplicationException(oc.Error.ErrorString);

    if (RoboDataService.GetSingleton().IsRPS2_Enabled && !KINEMATIC_GROUP_IO.ExecuteGet(commandQueue, robotIndex, ref data.kgio, oc)) throw new System.ApplicationException(oc.Error.ErrorString);

    return data;
   }
  }

  /// <summary>
  /// Holds the result of one ReadControllerData call. Any category that was not requested stays
  /// null; robot_defs is always allocated with RoboData.MaxRobots slots, which stay null unless
  /// RobotDefs was requested.
  /// </summary>
  public struct combined_data
  {
   public RobotDefExt[] robot_defs;
   public robo_data.named_orientation_t[] tools;
   public robo_data.named_orientation_t[] tools_collisions;
   public robo_data.named_orientation_t[] object_frames;
   public robo_data.named_orientation_and_size_t[] collision_objects;
   public robo_data.named_orientation_t[] robot_frames;
   public GTA.gta_t[] gtas;
  }

  /// <summary>
  /// Get RobotDef, GTAs, TOOL_OFFSET, TOOL_COLLISION, OBJECT_FRAME, COLLISION_OBJECT and ROBOT_FRAME from controller
  /// </summary>
  internal static void ReadControllerData(RoboData.Options whatToFetch, out combined_data data)
  {
   // The controller singleton is captured here, before the work moves to the worker thread.
   var controller = MPSingletons.Controller;

   var productID = controller.ProductId;

   // A lambda cannot use the out parameter, so the worker fills this captured local and it is
   // copied to data after ExecuteInThread returns.
   combined_data local_data = new combined_data();

   CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
   {
    CancelableOperation.Progress.LogMessage(Properties.Localizable.StrReadingControllerData_);

    using (var progressHelper = new SimpleProgressHelper(CancelableOperation.Progress, true, false, 0))
    {
     var commandQueue = controller.CommandQueue;
     int robot_max = RoboData.MaxRobots;
     int p_max = RoboData.MaxPoints;
     int t_max = RoboData.MaxTools;
     int of_max = RoboData.MaxObjectFrames;
     int obj_max = RoboData.MaxCollisionObjects;
     int rob_max = RoboData.MaxRobotFrames;
     int doneIndex = 0;
     // The progress total adds one slot per possible entry for each requested category. Collision
     // tables count only when RoboToolPlugIn.IsCollisionSupported is true, matching the reads
     // below.
     int commandToDoCount = (whatToFetch.HasFlag(RoboData.Options.Tools) ? t_max : 0)
                          + (whatToFetch.HasFlag(RoboData.Options.Tools) && RoboToolPlugIn.IsCollisionSupported ? t_max : 0)
                          + (whatToFetch.HasFlag(RoboData.Options.GTAs) ? p_max : 0)
                          + (whatToFetch.HasFlag(RoboData.Options.RobotFrames) ? rob_max : 0)
                          + (whatToFetch.HasFlag(RoboData.Options.ObjectFrames) ? of_max : 0)
                          + (whatToFetch.HasFlag(RoboData.Options.CollisionObjects) && RoboToolPlugIn.IsCollisionSupported ? obj_max : 0);
     // Percentage = doneIndex * ratio. For example, if only Tools were requested and MaxTools were
     // 10, ratio would be 10, and the tool read would report 100.
     double ratio = 100d / commandToDoCount;

     local_data.tools = null;
     if (whatToFetch.HasFlag(RoboData.Options.Tools))
     {
      if (!TOOL_OFFSET.ExecuteGetAll(commandQueue, ref local_data.tools, oc)) throw new System.ApplicationException(oc.Error.ErrorString);
      doneIndex += t_max;
      progressHelper.Progress.Percentage = doneIndex * ratio;

      if (RoboToolPlugIn.IsCollisionSupported)
      {
       // Tool collisions are fetched only together with tool offsets, under the same Tools flag.
       local_data.tools_collisions = null;
       if (!TOOL_COLLISION.ExecuteGetAll(commandQueue, ref local_data.tools_collisions, oc)) throw new System.ApplicationException(oc.Error.ErrorString);
       doneIndex += t_max;
       progressHelper.Progress.Percentage = doneIndex * ratio;
      }
     }

     local_data.object_frames = null;
     if (whatToFetch.HasFlag(RoboData.Options.ObjectFrames))
     {
      if (!OBJECT_FRAME.ExecuteGetAll(commandQueue, ref local_data.object_frames, oc)) throw new System.ApplicationException(oc.Error.ErrorString);
      doneIndex += of_max;
      progressHelper.Progress.Percentage = doneIndex * ratio;
     }

     local_data.collision_objects = null;
     if (whatToFetch.HasFlag(RoboData.Options.CollisionObjects) && RoboToolPlugIn.IsCollisionSupported)
     {
      if (!COLLISION_OBJECT.ExecuteGetAll(commandQueue, ref local_data.collision_objects, oc)) throw new System.ApplicationException(oc.Error.ErrorString);
      doneIndex += obj_max;
      progressHelper.Progress.Percentage = doneIndex * ratio;
     }

     local_data.robot_frames = null;
     if (whatToFetch.HasFlag(RoboData.Options.RobotFrames))
     {
      if (!ROBOT_FRAME.ExecuteGetAll(commandQueue, ref local_data.robot_frames, oc)) throw new System.ApplicationException(oc.Error.ErrorString);
      doneIndex += rob_max;
      progressHelper.Progress.Percentage = doneIndex * ratio;
     }

     var robotGTAs = new List<GTA.gta_t>();
     if (whatToFetch.HasFlag(RoboData.Options.GTAs))
     {
      // Plain GTAs are read first and joint GTAJs, when supported, are appended to the same list,
      // so both kinds share one gtas array.
      ReadGTAs(oc, commandQueue, robotGTAs, false); // GTAs

      if (RoboToolPlugIn.IsGTAJSupported)
      {
       ReadGTAs(oc, commandQueue, robotGTAs, true); // GTAJs
      }

      ++doneIndex;
      progressHelper.Progress.Percentage = doneIndex * ratio;
     }
     // An empty result is stored as null rather than as a zero-length array.
     local_data.gtas = (robotGTAs.Count > 0 ? robotGTAs.ToArray() : null);

     local_data.robot_defs = new RobotDefExt[robot_max];
     if (whatToFetch.HasFlag(RoboData.Options.RobotDefs))
     {
      for (int r = 0; r < robot_max; ++r)
      {
       // Every robot slot is read, defined or not. Only defined groups get their TABLE span and
       // jog inputs fetched.
       var rd = RobotDefExt.ReadFromController(commandQueue, r, oc);
       RobotDefExt.axis_info[] axis_info = null;

       if (rd.kinematic_number != robo_data.RobotType.None)
       {
        // The TABLE span depends on the kinematic type; a span of zero or less means no TABLE read
        // for that group.
        int tableSpan = RobotStaticData.GetRobotDefTableSpan(rd.kinematic_number);
        if (tableSpan > 0) ReadTableData(rd.table_address, tableSpan, oc);

        axis_info = new RobotDefExt.axis_info[rd.axes.Length];

        for (int a = 0, c = rd.axes.Length; a < c; ++a)
        {
         int axisIndex = rd.axes[a];
         // Forward (true) and reverse (false) jog inputs are read separately for the controller
         // axis number stored in the group.
         var fwdjog = new JogInput();
         fwdjog.ReadFromController(true, axisIndex, oc);
         var revjog = new JogInput();
         revjog.ReadFromController(false, axisIndex, oc);

         axis_info[a] = new RobotDefExt.axis_info()
          {
           fwd_jog = fwdjog,
           rev_jog = revjog,
          };
        }

        rd.axes_infos = axis_info;
       }
       local_data.robot_defs[r] = rd;

       ++doneIndex;
       progressHelper.Progress.Percentage = doneIndex * ratio;
      }
     }
    }
   }, new SimpleCommunicationsContext(), 500);

   data = local_data;
  }

  private static void ReadGTAs(SimpleCommunicationsContext oc, CommandQueue commandQueue, List<GTA.gta_t> robotGTAs, bool isJoint)
  {
   // One bit per point, 32 points per uint, rounded up. If MaxPoints were 1000, the array would
   // hold (1000 + 31) / 32 = 32 words.
   var actives = new uint[(RoboData.MaxPoints + 31) / 32];
   if (!GTA.ExecuteGetAllActiveState(commandQueue, isJoint, actives, oc))
    throw new System.ApplicationException(oc.Error.ErrorString);

   // globalIndex is the point number of the current bit. firstIndex and subTaskCount describe the
   // run of consecutive active points not yet fetched.
   int globalIndex = 0;
   int firstIndex = 0;
   int subTaskCount = 0;

   for (int actIndex = 0;
        actIndex < actives.Length && globalIndex < RoboData.MaxPoints;
        ++actIndex)
   {
    var act = actives[actIndex];
    for (int bufIndex = 0;
         bufIndex < 32 && globalIndex < RoboData.MaxPoints;
         ++bufIndex, ++globalIndex)
    {
     // Bit bufIndex of word actIndex is point actIndex * 32 + bufIndex.
     if (((act >> bufIndex) & 1) != 0)
     {
      if (subTaskCount == 0)
       firstIndex = globalIndex;
      // A run is at most 256 points long. When the 256th active point is counted, control falls
      // through and flushes the run, so a longer block is fetched in chunks of 256.
      if (++subTaskCount < 256)
       continue;
     }

     // either an active flag is zero or sub task count has reached 256.
     if (subTaskCount > 0)
     {
      // Reached on an inactive point or a full run. For example, with bits 3, 4 and 5 set and bit
      // 6 clear, point 6 triggers ExecuteGetMultiple(first 3, count 3).
      if (!GTA.ExecuteGetMultiple(
       commandQueue, firstIndex, subTaskCount, isJoint, robotGTAs, oc))
       throw new System.ApplicationException(oc.Error.ErrorString);
      subTaskCount = 0;
     }
    }
   }

   // read remaining data
   if (subTaskCount > 0)
   {
    // A run that reaches the last point has no inactive bit after it, so it is flushed here.
    if (!GTA.ExecuteGetMultiple(
     commandQueue, firstIndex, subTaskCount, isJoint, robotGTAs, oc))
     throw new System.ApplicationException(oc.Error.ErrorString);
    subTaskCount = 0;
   }
  }

  /// <summary>
  /// Uses the controller singleton's command queue; the result is the controller's text reply.
  /// </summary>
  public static bool CalculateExpression(string expression, int numDigits, out string result, ICommunicationsContext context)
  {
   return CalculateExpressionCommand.Execute(MPSingletons.Controller.CommandQueue, expression, numDigits, out result, context);
  }

  public static string[] ReadTableData(int startIndex, int length, ICommunicationsContext cc)
  {
   // The range is inclusive: startIndex 100 and length 6 ask for TABLE 100..105.
   var range = new TABLEVALUES.RangeString_t(startIndex, startIndex + length - 1, null);
   if (!TABLEVALUES.Execute(MPSingletons.Controller.CommandQueue, range, cc))
    throw new System.ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrFetchingTableDataFailed);

   // Values come back as strings, one per TABLE entry in the requested range.
   return range.array;
  }

  internal static void WriteToController(RoboData data, RoboData.Options whatToWrite, Channel9Parser parser9, ICommunicationsContext cc)
  {
   // Called without a context, the method runs itself again on a worker thread with a new
   // SimpleCommunicationsContext and returns. The worker run then takes the branch below.
   if (cc == null)
   {
    CancelableOperation.ExecuteInThread(
        oc => RoboDataProvider.WriteToController(data, whatToWrite, parser9, oc), new SimpleCommunicationsContext(), 500);
    return;
   }

   using (new SimpleProgressHelper(CancelableOperation.Progress, true, true, 0))
   {
    var commandQueue = MPSingletons.Controller.CommandQueue;

    if (whatToWrite.HasFlag(RoboData.Options.GTAs))
    {
     CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingGlobalTargetsToController_);
     // GTAs start at index 0. The removeAll step deletes all MaxPoints targets before the valid
     // ones are written back, so targets missing from data do not remain on the controller.
     WriteFrames(data.RobotPoints, null, 0,
      point =>
      {
       var command_data = new GTA.gta_t();
       point.ToCommData(command_data);
       if (!GTA.ExecuteSet(commandQueue, command_data, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      },
      null,
      () =>
      {
       if (!GTA.ExecuteDeleteMultiple(commandQueue, 0, RoboData.MaxPoints, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      });
    }

    if (whatToWrite.HasFlag(RoboData.Options.Tools))
    {
     CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingToolOffsets_);
     // Tools, object frames and robot frames start writing at index 1, so entry 0 is never sent.
     // Each category is deleted on the controller before its valid entries are sent.
     WriteFrames(data.RobotTools, null, 1,
      frame =>
      {
       var command_data = new robo_data.named_orientation_t();
       frame.ToCommData(command_data);
       if (!TOOL_OFFSET.ExecuteSet(commandQueue, command_data, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      },
      // deactivate
      () =>
      {
      },
      // remove all
      () =>
      {
       if (!TOOL_OFFSET.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      });

     if (RoboToolPlugIn.IsCollisionSupported)
     {
      // No clearing actions are passed for collisions; this runs after
      // TOOL_OFFSET.ExecuteDeleteAll above and sends collision data for the same valid tools from
      // index 1.
      WriteFrames(data.RobotTools, null, 1,
       frame =>
       {
        var command_data = new robo_data.named_orientation_t();
        frame.CollisionInfoToCommData(command_data);
        if (!TOOL_COLLISION.ExecuteSet(commandQueue, command_data, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
       },
       null, null);
     }
    }

    if (whatToWrite.HasFlag(RoboData.Options.ObjectFrames))
    {
     CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingObjectFrames_);
     WriteFrames(data.ObjectFrames, null, 1,
      frame =>
      {
       var command_data = new robo_data.named_orientation_t();
       frame.ToCommData(command_data);
       if (!OBJECT_FRAME.ExecuteSet(commandQueue, command_data, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      },
      // deactivate
      () =>
      {
      },
      // remove all
      () =>
      {
       if (!OBJECT_FRAME.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      });
    }

    if (whatToWrite.HasFlag(RoboData.Options.RobotFrames))
    {
     CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingRobotFrames_);
     WriteFrames(data.RobotFrames, null, 1,
      frame =>
      {
       var command_data = new robo_data.named_orientation_t();
       frame.ToCommData(command_data);
       if (!ROBOT_FRAME.ExecuteSet(commandQueue, command_data, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      },
      // deactivate
      () =>
      {
      },
      // remove all
      () =>
      {
       if (!ROBOT_FRAME.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      });
    }

    if (whatToWrite.HasFlag(RoboData.Options.CollisionObjects) && RoboToolPlugIn.IsCollisionSupported)
    {
     CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingCollisionObjects_);
     // Collision objects start at index 0, unlike tools and frames.
     WriteFrames<RoboData.CollisionObject>(data.CollisionObjects, null, 0,
      co =>
      {
       var command_data = new robo_data.named_orientation_and_size_t();
       co.ToCommData(command_data);
       if (!COLLISION_OBJECT.ExecuteSet(commandQueue, command_data, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      },
      // deactivate
      () =>
      {
      },
      // remove all
      () =>
      {
       if (!COLLISION_OBJECT.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
      });
    }
   }
  }

  /// <summary>
  /// Runs the optional deactivate step, then the optional removeAll step, then calls writer for
  /// each frame from start onward. A frame is skipped when write is given and false at its index,
  /// or when the frame is not IsValid. With write null every valid frame is written.
  /// </summary>
  private static void WriteFrames<T>(T[] frames, bool[] write, int start, Action<T> writer, Action deactivate, Action removeAll)
   where T : RoboData.PointWithOrientation
  {
   if (deactivate != null) deactivate();
   if (removeAll != null) removeAll();

   for (int i = start, c = frames.Length; i < c; ++i)
   {
    if (write != null && !write[i]) continue;

    var frame = frames[i];
    if (!frame.IsValid) continue;

    writer(frame);
   }
  }

  /// <summary>
  /// Clears whole categories on the controller. The progress total is one step per requested flag,
  /// and each completed delete adds 100 / total percent.
  /// </summary>
  internal static void RemoveFromController(RoboData.Options whatToRemove, ICommunicationsContext cc)
  {
   CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingControllerData_);

   using (var progressHelper = new SimpleProgressHelper(CancelableOperation.Progress, true, false, 0))
   {
    int commandToDoCount = 0;
    int doneCount = 0;
    if (whatToRemove.HasFlag(RoboData.Options.Tools)) ++commandToDoCount;
    if (whatToRemove.HasFlag(RoboData.Options.GTAs)) ++commandToDoCount;
    if (whatToRemove.HasFlag(RoboData.Options.RobotFrames)) ++commandToDoCount;
    if (whatToRemove.HasFlag(RoboData.Options.ObjectFrames)) ++commandToDoCount;
    if (whatToRemove.HasFlag(RoboData.Options.CollisionObjects)) ++commandToDoCount;
    double ratio = 100d / commandToDoCount;

    CommandQueue commandQueue = MPSingletons.CommandQueue;

    if (whatToRemove.HasFlag(RoboData.Options.Tools))
    {
     if (!TOOL_OFFSET.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
     ++doneCount;
     progressHelper.Progress.Percentage = doneCount * ratio;
    }

    if (whatToRemove.HasFlag(RoboData.Options.ObjectFrames))
    {
     if (!OBJECT_FRAME.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
     ++doneCount;
     progressHelper.Progress.Percentage = doneCount * ratio;
    }

    if (whatToRemove.HasFlag(RoboData.Options.CollisionObjects) && RoboToolPlugIn.IsCollisionSupported)
    {
     if (!COLLISION_OBJECT.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
     ++doneCount;
     progressHelper.Progress.Percentage = doneCount * ratio;
    }

    if (whatToRemove.HasFlag(RoboData.Options.RobotFrames))
    {
     if (!ROBOT_FRAME.ExecuteDeleteAll(commandQueue, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
     ++doneCount;
     progressHelper.Progress.Percentage = doneCount * ratio;
    }

    if (whatToRemove.HasFlag(RoboData.Options.GTAs))
    {
     // Global targets have no delete-all command here, so the whole index range 0..MaxPoints is
     // deleted by count.
     if (!GTA.ExecuteDeleteMultiple(commandQueue, 0, RoboData.MaxPoints, cc)) throw new System.ApplicationException(cc.Error.ErrorString);
     ++doneCount;
     progressHelper.Progress.Percentage = doneCount * ratio;
    }
   }
  }

  /// <summary>
  /// Sends one command on a worker thread; a failure throws ApplicationException inside the
  /// cancelable operation. The two methods below follow the same pattern for object and robot
  /// frames.
  /// </summary>
  internal static void SetActiveToolForRobot(int toolIndex, int axisIndex)
  {
   CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
   {
    CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSetActiveTool);

    if (!TOOL_OFFSET.ExecuteSetActive(MPSingletons.CommandQueue, toolIndex, axisIndex, oc))
     throw new System.ApplicationException(oc.Error.ErrorString);
   }, new SimpleCommunicationsContext(), 500);
  }

  internal static void SetActiveObjectFrameForRobot(int objectFrame, int axisIndex)
  {
   CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
   {
    CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSetActiveObjectFrame);

    if (!OBJECT_FRAME.ExecuteSetActive(MPSingletons.CommandQueue, objectFrame, axisIndex, oc))
     throw new System.ApplicationException(oc.Error.ErrorString);
   }, new SimpleCommunicationsContext(), 500);
  }

  internal static void SetActiveRobotFrameForRobot(int robotFrame, int axisIndex)
  {
   CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
   {
    CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSetActiveRobotFrame);

    if (!ROBOT_FRAME.ExecuteSetActive(MPSingletons.CommandQueue, robotFrame, axisIndex, oc))
     throw new System.ApplicationException(oc.Error.ErrorString);
   }, new SimpleCommunicationsContext(), 500);
  }

  /// <summary>
  /// Calculate tool offset from the calibration points.
  /// </summary>
  public static bool CalcToolOffset(IList<CalibPoint> inputData, int startAddress, ToolOrientation? toolOrientation, CalibResult result)
  {
   try
   {
    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
    {
     var commandQueue = MPSingletons.CommandQueue;

     // Each calibration point adds six numbers (X, Y, Z, U, V, W) in point order. For example,
     // three points give 18 doubles, which are written to TABLE startAddress+4 .. startAddress+21.
     int count = inputData.Count;
     double[] numbers = new double[6 * count];
     for (int i = 0, j = 0; i < count; ++i)
     {
      numbers[j++] = inputData[i].X;
      numbers[j++] = inputData[i].Y;
      numbers[j++] = inputData[i].Z;
      numbers[j++] = inputData[i].U;
      numbers[j++] = inputData[i].V;
      numbers[j++] = inputData[i].W;
     }

     // First stage: write collected data to TABLE at startAddress + 4
     var setRange = new TABLE.RangeSet_t(startAddress + 4, numbers);
     // The four entries from startAddress to startAddress+3 are left free for the calibration
     // result. They are read back below as X, Y, Z and Deviation.
     if (!TABLE.ExecuteSet(commandQueue, setRange, oc)) throw new System.ApplicationException(oc.Error.ErrorString);

     // Calculate data stored in TABLE at startAddress + 4, writing result to TABLE starting at startAddress
     if (!TCP_CALIBRATE.Execute(commandQueue, startAddress + 4, startAddress, count, toolOrientation, oc)) throw new System.ApplicationException(oc.Error.ErrorString);

     // Read result data back from controller
     var rangeResult = new TABLEVALUES.RangeDouble_t(startAddress, startAddress + 3);
     if (!TABLEVALUES.Execute(commandQueue, rangeResult, oc)) throw new System.ApplicationException(oc.Error.ErrorString);

     result.X = rangeResult.array[0];
     result.Y = rangeResult.array[1];
     result.Z = rangeResult.array[2];
     result.Deviation = rangeResult.array[3];
    }, new SimpleCommunicationsContext(), 500);

    // Any exception from the worker, including failed commands, is logged below and turned into a
    // false return; result is only fully set when true is returned.
    return true;
   }
   catch (System.Exception ex)
   {
    Logger.LogMessage(LogMessageType.Error, Properties.Localizable.StrToolCalibrationFailed, ex, LogMessageSystemInfo.None);
    return false;
   }
  }
  #endregion

  #region GTAs and related data

  internal static void ReadBASSection_GTAs(IProgramSectionEditHelper pseh, RoboData data)
  {
   // A missing section yields null and leaves data unchanged.
   var lines = pseh.GetSectionContent(_snGlobalTargets);
   if (lines != null)
   {
    foreach (var line in lines)
    {
     var m = _regexGTA.Match(line);
     if (m.Success)
     {
      var groups = m.Groups;
      // The line's index selects the slot in RobotPoints, and the target created here replaces
      // whatever that slot held.
      int index = int.Parse(groups["i"].Value);

      var target = new RoboData.RobotTarget(index, 0, 0, 0, 0, 0, 0, null);
      SetPointDataFromMatch(target, groups);

      // Only lines that match the pattern are used; other lines are ignored without error.
      data.RobotPoints[index] = target;
     }
    }
   }
  }

  #endregion

  #region Tools and Frames and related data

  /// <summary>
  /// Tools, object frames and robot frames accept indexes from 1. The collision sections are read
  /// only when collisions are supported: tool collisions go into the same RobotTools entries, and
  /// collision objects accept index 0.
  /// </summary>
  internal static void ReadBASSection_ToolsAndFrames(IProgramSectionEditHelper pseh, RoboData data)
  {
   ReadBASSection_ToolsFramesOrCollisionObjects(pseh, data.RobotTools, _snToolOffsets, _regexTOOL_OFFSET, 1,
    SetPointDataFromMatch);
   ReadBASSection_ToolsFramesOrCollisionObjects(pseh, data.ObjectFrames, _snObjectFrames, _regexOBJECT_FRAME, 1,
    SetPointDataFromMatch);
   ReadBASSection_ToolsFramesOrCollisionObjects(pseh, data.RobotFrames, _snRobotFrames, _regexROBOT_FRAME, 1,
    SetPointDataFromMatch);

   if (RoboToolPlugIn.IsCollisionSupported)
   {
    ReadBASSection_ToolsFramesOrCollisionObjects(pseh, data.RobotTools, _snToolCollisions, _regexTOOL_COLLISION, 1,
     SetToolCollisionFromMatch);
    ReadBASSection_ToolsFramesOrCollisionObjects(pseh, data.CollisionObjects, _snCollisionObjects, _regexCOLLISION_OBJECT, 0,
     SetCollisionObjectFromMatch);
   }
  }

  /// <summary>
  /// Updates the object already stored at the parsed index in place, through setter. Lines that do
  /// not match the pattern, or whose index is below minIndex or past the end of the array, are
  /// skipped.
  /// </summary>
  private static void ReadBASSection_ToolsFramesOrCollisionObjects<T>(
   IProgramSectionEditHelper pseh, T[] data, string sectionName, Regex regex, int minIndex,
   Action<T, GroupCollection> setter)
   where T : RoboData.PointWithOrientation
  {
   var lines = pseh.GetSectionContent(sectionName);
   if (lines != null)
   {
    foreach (var line in lines)
    {
     var m = regex.Match(line);
     if (m.Success)
     {
      var groups = m.Groups;
      int index = int.Parse(groups["i"].Value);

      if (index < minIndex || index >= data.Length) continue;

      var point = data[index];
      setter(point, groups);
     }
    }
   }
  }
  #endregion

  #region Utility methods

  /// <summary>
  /// Looks up an axis by controller axis number. When none is found, it adds one whose Index is the
  /// list's current count, so new axes are numbered 0, 1, 2 in order of first use.
  /// </summary>
  private static axis_data GetOrCreateAxis(int mcAxis, List<axis_data> axes)
  {
   var axis = axes.FirstOrDefault(x => x.MCAxis == mcAxis);
   if (axis == null)
   {
    axis = new axis_data(axes.Count, mcAxis);
    axes.Add(axis);
   }

   return axis;
  }

  private class axis_data
  {
   public int Index;
   public int MCAxis;

   public axis_data(int index, int mcAxis)
   {
    Index = index;
    MCAxis = mcAxis;
   }
  }

  /// <summary>
  /// The name group is optional: without it Name becomes null. Numbers use the invariant culture,
  /// so the decimal separator is always '.'. A successful parse marks the point IsValid.
  /// </summary>
  private static void SetPointDataFromMatch(RoboData.PointWithOrientation point, GroupCollection groups)
  {
   point.Name = groups["n"].Success ? groups["n"].Value : null;
   point.X = double.Parse(groups["x"].Value, CultureInfo.InvariantCulture);
   point.Y = double.Parse(groups["y"].Value, CultureInfo.InvariantCulture);
   point.Z = double.Parse(groups["z"].Value, CultureInfo.InvariantCulture);
   point.U = double.Parse(groups["u"].Value, CultureInfo.InvariantCulture);
   point.V = double.Parse(groups["v"].Value, CultureInfo.InvariantCulture);
   point.W = double.Parse(groups["w"].Value, CultureInfo.InvariantCulture);
   point.IsValid = true;
  }

  /// <summary>
  /// Reuses the x..w groups of the shared pattern: x, y, z become CX, CY, CZ and u, v, w become DX,
  /// DY, DZ. IsValid is not touched, so a tool becomes valid only through its tool offset line.
  /// </summary>
  private static void SetToolCollisionFromMatch(RoboData.ToolOffset tool, GroupCollection groups)
  {
   var modelName = groups["n"].Success ? groups["n"].Value : null;
   tool.Name = modelName;
   tool.CX = double.Parse(groups["x"].Value, CultureInfo.InvariantCulture);
   tool.CY = double.Parse(groups["y"].Value, CultureInfo.InvariantCulture);
   tool.CZ = double.Parse(groups["z"].Value, CultureInfo.InvariantCulture);
   tool.DX = double.Parse(groups["u"].Value, CultureInfo.InvariantCulture);
   tool.DY = double.Parse(groups["v"].Value, CultureInfo.InvariantCulture);
   tool.DZ = double.Parse(groups["w"].Value, CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Fills the six pose values and the name, marks the object valid, then adds the three extra size
  /// groups dx, dy and dz.
  /// </summary>
  private static void SetCollisionObjectFromMatch(RoboData.CollisionObject point, GroupCollection groups)
  {
   SetPointDataFromMatch(point, groups);

   point.DX = double.Parse(groups["dx"].Value, CultureInfo.InvariantCulture);
   point.DY = double.Parse(groups["dy"].Value, CultureInfo.InvariantCulture);
   point.DZ = double.Parse(groups["dz"].Value, CultureInfo.InvariantCulture);
  }

  private static robo_data.robot_def ReadKinematicGroup(GroupCollection groups)
  {
   var ret = new robo_data.robot_def();
   ret.address = int.Parse(groups["i"].Value);
   ret.table_address = int.Parse(groups["table"].Value);
   ret.kinematic_number = (robo_data.RobotType)int.Parse(groups["type"].Value);
   if (groups["axes"].Success)
   {
    // A group that repeats keeps every capture, so each ", n" after the table address becomes one
    // axis number, in line order.
    ret.axes = groups["axes"]
     .Captures
     .Cast<Capture>()
     .Select(capture => new { capture = capture, axis = int.Parse(capture.Value) })
     .Select(a => a.axis).ToArray();
   }
   return ret;
  }

  #endregion

  #region Generate Basic Section

  internal static void GenerateBASSection_GTAs(RoboData data, IProgramSectionEditHelper pseh)
  {
   var sb = new StringBuilder();

   AddGTAs(sb, data.RobotPoints);

   pseh.SetSectionContent(_snGlobalTargets, sb.ToString());
  }

  /// <summary>
  /// Each category gets its own section. The StringBuilder is cleared between sections so that no
  /// text carries over from one to the next.
  /// </summary>
  internal static void GenerateBASSection_ToolsFramesAndCollsitionObjects(RoboData data, IProgramSectionEditHelper pseh)
  {
   var sb = new StringBuilder();
   AddFrames(sb, data.RobotTools, "TOOL_OFFSET", true);
   pseh.SetSectionContent(_snToolOffsets, sb.ToString());
   sb.Clear();

   AddFrames(sb, data.ObjectFrames, "OBJECT_FRAME", true);
   pseh.SetSectionContent(_snObjectFrames, sb.ToString());
   sb.Clear();

   AddFrames(sb, data.RobotFrames, "ROBOT_FRAME", true);
   pseh.SetSectionContent(_snRobotFrames, sb.ToString());

   if (RoboToolPlugIn.IsCollisionSupported)
   {
    sb.Clear();
    AddToolCollisions(sb, data.RobotTools, true);
    pseh.SetSectionContent(_snToolCollisions, sb.ToString());

    sb.Clear();
    // Collision objects pass skipZeroIndex false, so index 0 is written, matching the reader's
    // minIndex 0.
    AddCollisionObjects(sb, data.CollisionObjects, false);
    pseh.SetSectionContent(_snCollisionObjects, sb.ToString());
   }
  }

  private static void AddGTAs(StringBuilder sb, RoboData.RobotTarget[] points)
  {
   // The first line always sets GTA(0, Length-1).active = FALSE, even when no point is valid. For
   // 100 points the text is "GTA(0,99).active = FALSE".
   sb.AppendFormat(CultureInfo.InvariantCulture, "GTA(0,{0}).active = FALSE", points.Length - 1);
   sb.AppendLine();

   if (points.Any(p => p.IsValid))
   {
    for (int i = 0, c = points.Length; i < c; ++i)
    {
     var point = points[i];
     if (!point.IsValid) continue;

     // Joint points use GTAJ and others GTA. A name is appended quoted only when it is non-empty.
     // For example, point 5 named home gives GTA(5) = 1,2,3,0,0,0,"home".
     sb.AppendFormat(CultureInfo.InvariantCulture,
      string.IsNullOrEmpty(point.Name) ? "{0}({1}) = {2},{3},{4},{5},{6},{7}" : "{0}({1}) = {2},{3},{4},{5},{6},{7},\"{8}\"",
      point.IsJoint ? "GTAJ" : "GTA" , i, point.X, point.Y, point.Z, point.U, point.V, point.W, point.Name);
     sb.AppendLine();
    }
   }
  }

  private static void AddFrames(StringBuilder sb, RoboData.ToolOrFrame[] frames, string commandName, bool skipZeroIndex)
  {
   // Each frame section starts with a "(-2)" line, e.g. TOOL_OFFSET(-2), before the individual
   // entries.
   sb.AppendFormat("{0}(-2)", commandName);
   sb.AppendLine();

   if (frames.Any(f => (!skipZeroIndex || f.Index != 0) && f.IsValid))
   {
    foreach (var frame in frames)
    {
     if (skipZeroIndex && frame.Index == 0) continue;
     if (!frame.IsValid) continue;

     // The name-less format leaves out placeholder {2}, so the name argument is ignored. A named
     // entry looks like OBJECT_FRAME(2,"table",10,0,0,0,0,90).
     sb.AppendFormat(CultureInfo.InvariantCulture,
      string.IsNullOrEmpty(frame.Name) ? "{0}({1},{3},{4},{5},{6},{7},{8})" : "{0}({1},\"{2}\",{3},{4},{5},{6},{7},{8})",
      commandName, frame.Index, frame.Name, frame.X, frame.Y, frame.Z, frame.U, frame.V, frame.W);
     sb.AppendLine();
    }
   }
  }

  private static void AddToolCollisions(StringBuilder sb, RoboData.ToolOffset[] tools, bool skipZeroIndex)
  {
   const string commandName = "TOOL_COLLISION";
   // Unlike AddFrames, no leading "(-2)" line is written; only valid tools, from index 1 when
   // skipZeroIndex is true, are listed.
   if (tools.Any(f => (!skipZeroIndex || f.Index != 0) && f.IsValid))
   {
    foreach (var tool in tools)
    {
     if (skipZeroIndex && tool.Index == 0) continue;
     if (!tool.IsValid) continue;

     sb.AppendFormat(CultureInfo.InvariantCulture,
      string.IsNullOrEmpty(tool.Name) ? "{0}({1},{3},{4},{5},{6},{7},{8})" : "{0}({1},\"{2}\",{3},{4},{5},{6},{7},{8})",
      commandName, tool.Index, tool.Name, tool.CX, tool.CY, tool.CZ, tool.DX, tool.DY, tool.DZ);
     sb.AppendLine();
    }
   }
  }

  private static void AddCollisionObjects(StringBuilder sb, RoboData.CollisionObject[] collObjs, bool skipZeroIndex)
  {
   const string commandName = "COLLISION_OBJECT";

   sb.AppendFormat("{0}(-2)", commandName);
   sb.AppendLine();

   if (collObjs.Any(f => (!skipZeroIndex || f.Index != 0) && f.IsValid))
   {
    foreach (var object_ in collObjs)
    {
     if (skipZeroIndex && object_.Index == 0) continue;
     if (!object_.IsValid) continue;

     // Nine numbers follow the index: six pose values, then the sizes DX, DY and DZ.
     sb.AppendFormat(CultureInfo.InvariantCulture,
      string.IsNullOrEmpty(object_.Name) ? "{0}({1},{3},{4},{5},{6},{7},{8},{9},{10},{11})" : "{0}({1},\"{2}\",{3},{4},{5},{6},{7},{8},{9},{10},{11})",
      commandName, object_.Index, object_.Name, object_.X, object_.Y, object_.Z, object_.U, object_.V, object_.W,
      object_.DX, object_.DY, object_.DZ);
     sb.AppendLine();
    }
   }
  }

  #endregion

  #region BAS section writing

  /// <summary>
  /// Rebuilds the requested program sections and saves them after confirmation; it does nothing for
  /// Options.None and throws when the controller programs are not synchronized.
  /// </summary>
  public static void WriteProgramData(RoboData programData, RoboData.Options whatToWrite)
  {
   if (whatToWrite == RoboData.Options.None) return;

   if (!MPSingletons.Controller.IsSynchronized)
    throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrProgramsAreNotSynchronized);

   var mainWindow = MPSingletons.MainWindow;
   // Robot programs are used only when the plug-in supports them and the user setting asks for
   // them; otherwise BASIC programs are used.
   var pt = RoboToolPlugIn.IsRobotProgramSupported && Properties.Settings.Default.UseRobotProgramsForGTAToolsAndFrames
    ? ProgramType_t.robot
    : ProgramType_t.basic
    ;

   using (var pseh_gtas = mainWindow.CreateProgramSectionEditHelper(BAS_ROBOT_GLOBAL_TARGETS, pt, ProgramSectionAccessMode.ReadWrite))
   using (var pseh_t_o_of = mainWindow.CreateProgramSectionEditHelper(BAS_ROBOT_TOOLS_AND_FRAMES, pt, ProgramSectionAccessMode.ReadWrite))
   {
    // Only the programs whose sections were regenerated are offered for confirmation and saved.
    // Both helpers are still opened, and are disposed by the using blocks in every case.
    var updatingPrograms = new List<IProgramSectionEditHelper>();
    if (whatToWrite.HasFlag(RoboData.Options.GTAs))
    {
     GenerateBASSection_GTAs(programData, pseh_gtas);
     updatingPrograms.Add(pseh_gtas);
    }

    if ((whatToWrite & RoboData.Options.ToolsFramesAndCollisionObjects) != 0)
    {
     GenerateBASSection_ToolsFramesAndCollsitionObjects(programData, pseh_t_o_of);
     updatingPrograms.Add(pseh_t_o_of);
    }

    // If the user declines, no changes are saved and the helpers are disposed without saving.
    if (MainWindowExtensions.ConfirmProgramOverwite(MPSingletons.MainWindow.Window, updatingPrograms.ToArray()))
    {
     foreach (var pseh in updatingPrograms)
      pseh.SaveChanges();
    }
   }
  }

  #endregion

  #region RobotRobot data conversion

  /// <summary>
  /// Runs only when robot programs are supported, the controller is synchronized and a real project
  /// is open. Each known program name is then converted in turn.
  /// </summary>
  public static void ConvertRobotPrograms()
  {
   if (!RoboToolPlugIn.IsRobotProgramSupported) return;
   if (!MPSingletons.Controller.IsSynchronized) return;

   if (MPSingletons.MainWindow.Project == null || !MPSingletons.MainWindow.Project.IsProject) return;

   var programNamesToConvert = new string[] { BAS_ROBOT_GLOBAL_TARGETS, BAS_ROBOT_TOOLS_AND_FRAMES };
   foreach (var programName in programNamesToConvert)
    ConvertProgram(MPSingletons.MainWindow.Project, MPSingletons.Controller, programName);
  }

  private static void ConvertProgram(IProject project, IController controller, string programName)
  {
   var program = project.FindItemByName<IProjectItem>(programName);
   // A program that is not in the project, or a name with no robot-type descriptor, is left alone.
   if (program == null) return;

   var descriptor = RegistryProjectItemDescriptors.FindDescriptor(programName, ProgramType_t.robot, ProgramStorage_t.internalStorage);
   if (descriptor == null) return;

   try
   {
    // Only programs still of BASIC type are converted; robot-type programs are skipped, so running
    // the conversion again changes nothing.
    if (program.Type == ProgramType_t.basic)
    {
     CancelableOperation.ExecuteInUIContext(oc =>
     {
      using (controller.BeginTransfer(null, true, StorageMask.internalStorage))
      {
       // The old file path is kept before the item is removed, because program then refers to the
       // newly created robot-type item.
       var fileName = program.FileNameAndPath;
       project.RemoveItem(program, false);
       program = project.CreateAndAddItem(programName, descriptor, ProgramStorage_t.internalStorage, null);

       CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc2) =>
       {
        // The existing file is moved to the new item's path, so the program text is kept. The
        // program is then sent to the controller with a dependency scan.
        File.Move(fileName, program.FileNameAndPath);

        var context = new TransferToControllerContext(TransferToControllerFlags.RunDependencyScan);
        // A failed transfer is logged as an error, using the context's message when present or a
        // formatted default, and does not throw.
        if (!controller.TransferToController(program, context))
         Logger.LogMessage(LogMessageType.Error, context.error?.ErrorString ?? string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, program.ItemName), LogMessageSystemInfo.None);
       }, new SimpleCommunicationsContext(), 500);
      }
     }, 500);
    }
   }
   catch (Exception ex)
   {
    // Any exception during conversion is logged as a warning and not rethrown, so the next program
    // is still tried.
    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
   }
  }

  #endregion

  #region Kinematic Types

  private static robo_data.RobotType[] _supportedTypes;
  /// <summary>
  /// Returns the stored array itself, so callers share one instance.
  /// </summary>
  public static robo_data.RobotType[] SupportedTypes { get { return _supportedTypes; } }

  #endregion
 
  #region Robot definitions of the older editor

  /// <summary>
  /// Reads the axis parameter that holds the encoder edges per movement unit (UNITS when
  /// parameterName is null) into each axis that keeps one.
  /// </summary>
  public static void ReadAxisParametersControllerData(IEnumerable<RoboData.RobotDef.AxisBase> axes, string parameterName, ICommunicationsContext oc)
  {
   var commandQueue = MPSingletons.CommandQueue;
   foreach (RoboData.RobotDef.AxisBase axis in axes)
   {
    string value;
    // Axes without an edges-per-unit value or without a controller axis (MCAxis below 0) are
    // skipped.
    if (axis.HasEdgesPerMovementUnit && axis.MCAxis >= 0)
    {
     if (!AxisManipulate.ExecuteGet(commandQueue, parameterName ?? "UNITS", axis.MCAxis, out value, oc))
      oc.ThrowCommandError();
     // The controller reply is trimmed before it is stored.
     axis.EdgesPerMovementUnit = value.Trim();
    }
   }
  }

  /// <summary>
  /// Writes the robot's TABLE values from its TABLE address on, then its KINEMATIC_GROUP; the
  /// controller's channel 9 report of that group is not taken as an outside change.
  /// </summary>
  public static void WriteRobotToController(RoboData.RobotDef robot, Channel9Parser parser9, ICommunicationsContext oc)
  {
   var commandQueue = MPSingletons.CommandQueue;
   // Missing TABLE values are sent as "0", so the written range has one entry for every TableData
   // item.
   string[] values = robot.TableData.Select(v => v.Value ?? "0").ToArray();
   // With no TABLE values nothing is written, and the TABLE must be in place before the kinematic
   // group that refers to it is set.
   if (values.Length > 0 && !TABLE.ExecuteSet(commandQueue, new TABLE.RangeSet_t(robot.TableAddr, values), oc))
    oc.ThrowCommandError();
   var definition = new robo_data.robot_def
   {
    address = robot.Index,
    kinematic_number = robot.RobotType,
    table_address = robot.TableAddr,
    axes = robot.AxisNumbers.ToArray()
   };
   if (!parser9.PushIgnoreDATA_If(() => KINEMATIC_GROUP.ExecuteSet(commandQueue, definition, oc), Msg9IgnoreList.ObjectType.KG, robot.Index))
    oc.ThrowCommandError();
  }

  #endregion

  #region Progress

  /// <summary>
  /// Names the two stages of robot configuration progress: ids and axes.
  /// </summary>
  private enum RobotConfigurationSubProgress
  {
   Id,
   Axis,
  }

  #endregion
 }
}
