/*
 * Turns asynchronous text messages from a robot controller into updates of the shared robot data.
 * OnController_AsyncMessage keeps only messages that start with the robot header and queues them
 * on a lazily started AsyncActionHelper, which later runs ProcessMsg9 for each one. ProcessMsg9
 * first drops any message waiting in the ignore list. It then reads the object kind between the
 * header and the colon and the verb after the colon (DATA, IO, CLEAR, ACTIVE, INACTIVE), and
 * passes the payload to a parse-and-set helper that writes into the RoboData taken from the
 * service. When a helper fails, the matching flag in the service's OptionsFetched is cleared, and
 * the PushIgnore methods register message text the parser should skip.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.GTA;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.SharedLibrary;

using Lcl = Jalvador.PlugIns.RoboTool.Properties.Localizable;
using Sett = Jalvador.PlugIns.RoboTool.Properties.Settings;

namespace Jalvador.PlugIns.RoboTool
{
    public class Channel9Parser
    {
        /// <summary>
        /// Service that owns the data; besides ControllerData it supplies the OptionsFetched flags
        /// that failed messages clear and the robot-selection locker used around robot changes.
        /// </summary>
        private RoboDataService _container;
        /// <summary>
        /// Read once from the service in the constructor; every setter and eraser lambda in
        /// ProcessMsg9 writes into this object.
        /// </summary>
        private RoboData _syncData;
        /// <summary>
        /// Messages listed here are consumed by MatchAndRemove at the top of ProcessMsg9 instead of
        /// being applied to the data.
        /// </summary>
        private Msg9IgnoreList _msg9IgnoreList;
        /// <summary>
        /// Stays null until the first message carrying the robot header arrives, which is why Clear
        /// checks for null before using it.
        /// </summary>
        private AsyncActionHelper _message9Handler;
        /// <summary>
        /// Shared comma separator for every Split call in this class.
        /// </summary>
        static private char[] s_Separator = new char[] { ',' };
        /// <summary>
        /// Set when an error report is posted to the UI thread and reset once that report returns;
        /// while it is set, further errors only go to the log.
        /// </summary>
        private bool _displayingErrorInUIContext;

        /// <summary>
        /// Group 1 is the decimal index, group 2 the text between the quotes, and group 3 repeats
        /// once per comma-led number, with at least six repeats. For example
        /// 4,"Base",10.0,20.5,0.,0.0,0.0,1.5e2 gives index 4, name Base and six captures in group
        /// 3. Each number needs a decimal point, so a bare integer such as 10 does not count as a
        /// capture. The name is matched greedily, so it may itself contain quotes.
        /// </summary>
        static private Regex s_regexPointAndOrientation = new Regex(@"(\d+),""(.*)""(?:,([+-]?\d+\.\d*(?:[eE][+-]?\d+)?)){6,}", RegexOptions.Compiled);

        internal Msg9IgnoreList IgnoreMsgList
        {
            get
            {
                return _msg9IgnoreList;
            }
        }

        /// <summary>
        /// The header is 8 characters long, so the colon after a two-letter kind such as OF sits at
        /// index 10, after GTA at 11 and after GTAJ at 12; ProcessMsg9 tests exactly these
        /// positions.
        /// </summary>
        public const string RobotMsgHeader = "%[ROBOT]";

        /// <summary>
        /// Takes the data object from the service once, so later writes go to that instance.
        /// </summary>
        public Channel9Parser(RoboDataService container)
        {
            _container = container;
            _syncData = container.ControllerData;
            _msg9IgnoreList = new Msg9IgnoreList(12);
        }

        /// <summary>
        /// Drops actions still queued on the helper and every pending ignore entry, so nothing
        /// queued before the call is applied afterwards.
        /// </summary>
        public void Clear()
        {
            if (_message9Handler != null)
            {
                _message9Handler.ClearActionList();
            }
            _msg9IgnoreList.Clear();
        }

        // parse Point data and named orientation from match
        private int ParsePointWithOrientation(string text, named_orientation_t result)
        {
            // Returns -1 for empty text or text the regex rejects, and leaves result untouched in
            // both cases.
            if (string.IsNullOrEmpty(text))
                return -1;
            var match = s_regexPointAndOrientation.Match(text);
            if (!match.Success)
                return -1;

            return ParsePointWithOrientationCore(match, result);
        }

        // parse Point data and named orientation from match
        private int ParsePointWithOrientationCore(Match match, named_orientation_t result)
        {
            // The regex guarantees at least six captures in group 3. The first six become X, Y, Z,
            // U, V and W, and any further captures are left for ParseCollisionObject.
            // InvariantInfo makes '.' the decimal separator whatever the current culture is.
            int index = int.Parse(match.Groups[1].Value);
            result.name = match.Groups[2].Value;
            result.X = double.Parse(match.Groups[3].Captures[0].Value, NumberFormatInfo.InvariantInfo);
            result.Y = double.Parse(match.Groups[3].Captures[1].Value, NumberFormatInfo.InvariantInfo);
            result.Z = double.Parse(match.Groups[3].Captures[2].Value, NumberFormatInfo.InvariantInfo);
            result.U = double.Parse(match.Groups[3].Captures[3].Value, NumberFormatInfo.InvariantInfo);
            result.V = double.Parse(match.Groups[3].Captures[4].Value, NumberFormatInfo.InvariantInfo);
            result.W = double.Parse(match.Groups[3].Captures[5].Value, NumberFormatInfo.InvariantInfo);

            return index;
        }

        // parse index, offset and size.
        // if have dimension info, then parse it to size dx, dy, dx
        private int ParseCollisionObject(string text, named_orientation_and_size_t result)
        {
            if (string.IsNullOrEmpty(text))
                return -1;
            var match = s_regexPointAndOrientation.Match(text);
            // Collision objects need nine numbers: the six pose values followed by the three size
            // values.
            if (!match.Success || match.Groups[3].Captures.Count < 9)
                return -1;

            int index = ParsePointWithOrientationCore(match, result);
            if (index < 0)
                return index;

            // Captures 6 to 8 follow the pose and become the size in X, Y and Z.
            result.DX = double.Parse(match.Groups[3].Captures[6].Value, NumberFormatInfo.InvariantInfo);
            result.DY = double.Parse(match.Groups[3].Captures[7].Value, NumberFormatInfo.InvariantInfo);
            result.DZ = double.Parse(match.Groups[3].Captures[8].Value, NumberFormatInfo.InvariantInfo);

            return index;
        }

        private int ParseKinematicGroup(string text, RoboDataProvider.RobotDefExt result)
        {
            if (string.IsNullOrEmpty(text))
                return -1;
            // Expected layout is index, table address, kinematic type and then one or more axis
            // numbers, so the minimum is five fields.
            var items = text.Split(s_Separator);
            if (items.Length < 5)
                return -1;
            int index;
            if (!int.TryParse(items[0], out index))
                return -1;
            int tableAddr;
            if (!int.TryParse(items[1], out tableAddr))
                return -1;
            int type;
            if (!int.TryParse(items[2], out type))
                return -1;

            // Every field after the first three is an axis. For example 0,5,3,1,2,3 gives index 0,
            // table address 5, type 3 and axes {1,2,3}.
            var axis = new int[items.Length - 3];
            for (int i = 3; i < items.Length; ++i)
            {
                int a;
                if (!int.TryParse(items[i], out a))
                    return -1;
                axis[i - 3] = a;
            }

            // Fields are stored only after every item has parsed, so a -1 return leaves result
            // unchanged.
            result.address = index;
            result.axes = axis;
            result.kinematic_number = (RobotType)type;
            result.table_address = tableAddr;

            return index;
        }

        private int ParseKinematicGroupIO(string text, robot_def_io result)
        {
            if (string.IsNullOrEmpty(text))
                return -1;
            var items = text.Split(s_Separator);
            // Layout is the index followed by eleven integer fields in the fixed order stored
            // below; fields past the twelfth are ignored.
            if (items.Length < 12)
                return -1;
            int index;
            if (!int.TryParse(items[0], out index))
                return -1;
            int kmi;
            if (!int.TryParse(items[1], out kmi))
                return -1;
            int kai;
            if (!int.TryParse(items[2], out kai))
                return -1;
            int esi;
            if (!int.TryParse(items[3], out esi))
                return -1;
            int dmi;
            if (!int.TryParse(items[4], out dmi))
                return -1;
            int rei;
            if (!int.TryParse(items[5], out rei))
                return -1;
            int sai;
            if (!int.TryParse(items[6], out sai))
                return -1;
            int dei;
            if (!int.TryParse(items[7], out dei))
                return -1;
            int mei;
            if (!int.TryParse(items[8], out mei))
                return -1;
            int mpo;
            if (!int.TryParse(items[9], out mpo))
                return -1;
            int reo;
            if (!int.TryParse(items[10], out reo))
                return -1;
            int ero;
            if (!int.TryParse(items[11], out ero))
                return -1;

            // Assigned only after all twelve values parsed, so a failure leaves result unchanged.
            result.KMI = kmi;
            result.KAI = kai;
            result.ESI = esi;
            result.DMI = dmi;
            result.REI = rei;
            result.SAI = sai;
            result.DEI = dei;
            result.MEI = mei;
            result.MPO = mpo;
            result.REO = reo;
            result.ERO = ero;

            return index;
        }

        public void OnController_AsyncMessage(IController sender, string eventMsg)
        {
            // Ordinal prefix test; messages without the robot header are left to other handlers
            // and never queued.
            if (!eventMsg.StartsWith(RobotMsgHeader, StringComparison.Ordinal))
                return;

            // Created and started on the first robot message only.
            if (_message9Handler == null)
            {
                _message9Handler = new AsyncActionHelper();
                _message9Handler.Start();
            }

            // Processing is deferred to the helper, which calls ProcessMsg9 with its own
            // communications context.
            _message9Handler.AddAction<string>(ProcessMsg9, eventMsg);
        }

        private void DisplayErrorInUIContext(string message)
        {
            // A report is already pending on the UI thread, so this error is logged instead of
            // stacking another window.
            if (_displayingErrorInUIContext)
            {   // avoid popup too many error message window
                Logger.LogMessage(LogMessageType.Error, message, LogMessageSystemInfo.None);
                return;
            }
            _displayingErrorInUIContext = true;
            // BeginInvoke only posts the report, so the calling background thread is not blocked
            // waiting for the UI.
            MPSingletons.MainWindow.Window.Dispatcher.BeginInvoke((Action)(() =>
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window
                    , Jalvador.SharedLibrary.Properties.Localizable.StrError, message);
                // Cleared after ReportError returns, so errors that arrive while the report is
                // showing are only logged.
                _displayingErrorInUIContext = false;
            }));
        }

        private bool ParseAndSetPointWithOrientation<Tdata>(string message9, int msgLength, int dataStart, Action<int, Tdata> setter
            , int minIndex, int maxCount) where Tdata : named_orientation_t, new()
        {
            // Tdata must derive from named_orientation_t and have a parameterless constructor, so
            // gta_t data can be filled by the same parser.
            var data = new Tdata();
            int index = ParsePointWithOrientation(message9.Substring(dataStart, msgLength - dataStart), data);
            // Accepted indices run from minIndex to maxCount - 1. For example, object frames pass
            // minIndex 1, so an index of 0 is reported as unrecognised.
            if (index < 0 || index < minIndex || index >= maxCount)
            {
                // The report shows the whole raw message, not only the payload, and the false
                // return makes ProcessMsg9 clear the matching option flag.
                DisplayErrorInUIContext(string.Format(Lcl.StrResponseNotRecognized, Lcl.StrRobotTool, message9));
                return false;
            }
            // The setter runs only for a parsed index inside the range, so its array indexing
            // stays within bounds.
            setter(index, data);
            return true;
        }
        private bool ParseAndSetCollisionObject(string message9, int msgLength, int dataStart, Action<int, named_orientation_and_size_t> setter
            , int minIndex, int maxCount)
        {
            var data = new named_orientation_and_size_t();
            int index = ParseCollisionObject(message9.Substring(dataStart, msgLength - dataStart), data);
            if (index < 0 || index < minIndex || index >= maxCount)
            {
                DisplayErrorInUIContext(string.Format(Lcl.StrResponseNotRecognized, Lcl.StrRobotTool, message9));
                return false;
            }
            setter(index, data);
            return true;
        }

        private bool ParseAndSetKinematicGroup(string message9, int msgLength, int dataStart)
        {
            var data = new RoboDataProvider.RobotDefExt();
            int index = ParseKinematicGroup(message9.Substring(dataStart, msgLength - dataStart), data);
            // Robot indices start at 0 and must be below RoboData.MaxRobots.
            if (index < 0 || index >= RoboData.MaxRobots)
            {
                DisplayErrorInUIContext(string.Format(Lcl.StrResponseNotRecognized, Lcl.StrRobotTool, message9));
                return false;
            }
            var robot = _syncData.Robots[index];
            // The robot's definition and its new DynamicData are replaced together inside the
            // robot-selection locker.
            using (_container.GetRobotSelectionUpdateLocker())
            {
                robot.Init(data);
                robot.DynamicData = new RoboData.RuntimeRobotDef.DynamicData_t(robot, data);
            }
            // read controller axis data
            try
            {
                // After the definition is stored, the forward and reverse jog settings of each
                // axis are read from the controller by MC axis number in a cancelable background
                // operation.
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(Lcl.StrReadingControllerData_);
                    foreach (var axis in robot.Axes)
                    {
                        int mcAxis = axis.MCAxis;
                        axis.FwdJog.ReadFromController(true, mcAxis, oc);
                        axis.RevJog.ReadFromController(false, mcAxis, oc);
                    }
                }, new SimpleCommunicationsContext(), 1000);
            }
            catch(Exception e)
            {
                // A failed read is reported and returns false, so the caller clears RobotDefs. The
                // definition set above remains in place and CheckValidity is not run.
                DisplayErrorInUIContext(e.Message);
                return false;
            }

            // Runs only after all axis data has been read.
            robot.CheckValidity();
            return true;
        }

        private bool ParseAndSetKinematicGroupIO(string message9, int msgLength, int dataStart)
        {
            var data = new robot_def_io();
            int index = ParseKinematicGroupIO(message9.Substring(dataStart, msgLength - dataStart), data);
            if (index < 0 || index >= RoboData.MaxRobots)
            {
                DisplayErrorInUIContext(string.Format(Lcl.StrResponseNotRecognized, Lcl.StrRobotTool, message9));
                return false;
            }
            var robot = _syncData.Robots[index];
            // Each of the eleven IO values is copied onto the robot chosen by index; no
            // robot-selection lock is taken here, unlike the KG DATA path.
            robot.Kgio_KMI = data.KMI;
            robot.Kgio_KAI = data.KAI;
            robot.Kgio_ESI = data.ESI;
            robot.Kgio_DMI = data.DMI;
            robot.Kgio_REI = data.REI;
            robot.Kgio_SAI = data.SAI;
            robot.Kgio_DEI = data.DEI;
            robot.Kgio_MEI = data.MEI;
            robot.Kgio_MPO = data.MPO;
            robot.Kgio_REO = data.REO;
            robot.Kgio_ERO = data.ERO;

            robot.CheckValidity();
            return true;
        }
        private bool ParseAndClearRange(string message9, int msgLength, int dataStart, Action<int, int> eraser
            , int minIndex, int maxCount)
        {
            if (!string.IsNullOrEmpty(message9))
            {
                // Splitting into at most two parts leaves everything after the first comma in
                // items[1]. So 3,7 gives start 3 and end 7, while 3,7,9 fails because 7,9 is not
                // an integer.
                var items = message9.Substring(dataStart, msgLength - dataStart).Split(s_Separator, 2);
                // Only the lower bound of start and the upper bound of end are checked. If start
                // exceeds end, the callers' inclusive loops simply clear nothing.
                if (items.Length >= 2 && int.TryParse(items[0], out int start) && int.TryParse(items[1], out int end)
                    && start >= minIndex && end < maxCount)
                {
                    // The eraser receives the inclusive range; each caller loops from start to end
                    // itself.
                    eraser(start, end);
                    return true;
                }
            }
            DisplayErrorInUIContext(string.Format(Lcl.StrResponseNotRecognized, Lcl.StrRobotTool, message9));
            return false;
        }
        private bool ParseAndSetActive(string message9, int msgLength, int dataStart, Action<int, RoboData.RuntimeRobotDef> setter
            , int minIndex, int maxCount)
        {
            if (!string.IsNullOrEmpty(message9))
            {
                var items = message9.Substring(dataStart, msgLength - dataStart).Split(s_Separator, 2);
                // Payload is the object id followed by an axis number. For example 2,5 selects id
                // 2 for the robot that owns axis 5.
                if (items.Length >= 2 && int.TryParse(items[0], out int index) && int.TryParse(items[1], out int axis)
                    && index >= minIndex && index < maxCount)
                {
                    // Robot lookup by axis needs the robot definitions. Until they have been
                    // fetched, the message is accepted and ignored without clearing any flag.
                    if (_container.OptionsFetched.HasFlag(RoboData.Options.RobotDefs))
                    {
                        // A null robot means no known robot owns that axis; the method then falls
                        // through to false.
                        var robot = _syncData.RobotFromAxis(axis);
                        if (robot != null)
                        {
                            setter(index, robot);
                            return true;
                        }
                    }
                    else
                        return true;    // kinematic group option not fetched, ignore these message
                }
            }
            // Unlike the other helpers, this failure path shows no error report; the caller only
            // clears the option flag.
            return false;
        }

        private void ProcessMsg9(ICommunicationsContext context, string message9)
        {
            // Messages this application expects to cause itself are consumed once here and never
            // reach the data.
            if (_msg9IgnoreList.MatchAndRemove(message9))
                return;

            int header_length = RobotMsgHeader.Length;
            // The search starts after the header, so only the colon that ends the object kind is
            // found.
            int indexColon = message9.IndexOf(':', header_length);
            int msgLength = message9.Length;
            // Trailing 0x14 characters are not counted, so every payload substring below stops
            // before them.
            while (msgLength > 0 && message9[msgLength - 1] == 0x14)
                --msgLength;

            // Positions 10, 11 and 12 correspond to two-, three- and four-letter kinds such as OF,
            // GTA and GTAJ.
            if (indexColon == 10 || indexColon == 11 || indexColon == 12)
            {
                // indexColon + 6 used below is the first character after ':DATA,'. For example,
                // with the colon at 10 the payload starts at 16.
                if (string.Compare(message9, indexColon + 1, @"DATA,", 0, 5, StringComparison.Ordinal) == 0)
                {
                    if (string.Compare(message9, header_length, @"OF:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        // Each DATA branch stores one entry on success; on failure it clears that
                        // kind's OptionsFetched flag. Every branch returns, so a message is
                        // handled by at most one branch.
                        if (!ParseAndSetPointWithOrientation<named_orientation_t>(message9, msgLength, indexColon + 6,
                            (index, data) => _syncData.ObjectFrames[index].Set(data),
                            1, RoboData.MaxObjectFrames))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.ObjectFrames;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"CO:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndSetCollisionObject(message9, msgLength, indexColon + 6,
                            (index, data) => _syncData.CollisionObjects[index].Set(data),
                            0, RoboData.MaxCollisionObjects))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.CollisionObjects;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"RF:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndSetPointWithOrientation<named_orientation_t>(message9, msgLength, indexColon + 6,
                            (index, data) => _syncData.RobotFrames[index].Set(data),
                            1, RoboData.MaxRobotFrames))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.RobotFrames;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"TO:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndSetPointWithOrientation<named_orientation_t>(message9, msgLength, indexColon + 6,
                            (index, data) => _syncData.RobotTools[index].Set(data),
                            1, RoboData.MaxTools))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.Tools;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"TC:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        // TC data goes to the same tool entries as TO but through
                        // SetCollisionInfo, and a failure also clears the Tools flag.
                        if (!ParseAndSetPointWithOrientation<named_orientation_t>(message9, msgLength, indexColon + 6,
                            (index, data) => _syncData.RobotTools[index].SetCollisionInfo(data),
                            1, RoboData.MaxTools))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.Tools;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"UF:", 0, 3, StringComparison.Ordinal) == 0)
                    {   // obsolete
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"GTA:", 0, 4, StringComparison.Ordinal) == 0)
                    {
                        // GTA and GTAJ share the point store and the GTAs flag, and their index
                        // range starts at 0.
                        if (!ParseAndSetPointWithOrientation<gta_t>(message9, msgLength, indexColon + 6,
                            (index, data) => _syncData.RobotPoints[index].Set(data),
                            0, RoboData.MaxPoints))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.GTAs;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"GTAJ:", 0, 5, StringComparison.Ordinal) == 0)
                    {
                        // GTAJ differs from GTA only by setting the joint flag on the parsed data
                        // before it is stored.
                        if (!ParseAndSetPointWithOrientation<gta_t>(message9, msgLength, indexColon + 6,
                            (index, data) => { data.joint = true; _syncData.RobotPoints[index].Set(data); },
                            0, RoboData.MaxPoints))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.GTAs;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"KG:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        // A failed kinematic group, including a failed axis read, clears
                        // RobotDefs, which makes later ACTIVE messages be ignored.
                        if (!ParseAndSetKinematicGroup(message9, msgLength, indexColon + 6))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.RobotDefs;
                        }
                        return;
                    }
                }
            }
            // IO messages are accepted only with the colon at 10, so only two-letter kinds reach
            // this branch, and the payload starts at indexColon + 4.
            if (indexColon == 10 && string.Compare(message9, indexColon + 1, @"IO,", 0, 3, StringComparison.Ordinal) == 0)
            {
                if (string.Compare(message9, header_length, @"KG:", 0, 3, StringComparison.Ordinal) == 0)
                {
                    if (!ParseAndSetKinematicGroupIO(message9, msgLength, indexColon + 4))
                    {
                        _container.OptionsFetched &= ~RoboData.Options.RobotDefs;
                    }
                    return;
                }
            }
            if (indexColon == 10 || indexColon == 11 || indexColon == 12)
            {
                // CLEAR payloads start at indexColon + 7, just past ':CLEAR,', and hold an
                // inclusive start,end range.
                if (string.Compare(message9, indexColon + 1, @"CLEAR,", 0, 6, StringComparison.Ordinal) == 0)
                {
                    if (string.Compare(message9, header_length, @"OF:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndClearRange(message9, msgLength, indexColon + 7,
                            (start, end) => { for (int i = start; i <= end; ++i) _syncData.ObjectFrames[i].Clear(); },
                            1, RoboData.MaxObjectFrames))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.ObjectFrames;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"CO:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndClearRange(message9, msgLength, indexColon + 7,
                            (start, end) => { for (int i = start; i <= end; ++i) _syncData.CollisionObjects[i].Clear(); },
                            0, RoboData.MaxCollisionObjects))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.CollisionObjects;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"RF:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndClearRange(message9, msgLength, indexColon + 7,
                            (start, end) => { for (int i = start; i <= end; ++i) _syncData.RobotFrames[i].Clear(); },
                            1, RoboData.MaxRobotFrames))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.RobotFrames;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"TO:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndClearRange(message9, msgLength, indexColon + 7,
                            (start, end) => { for (int i = start; i <= end; ++i) _syncData.RobotTools[i].Clear(); },
                            1, RoboData.MaxTools))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.Tools;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"UF:", 0, 3, StringComparison.Ordinal) == 0)
                    {   // obsolete
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"GTA:", 0, 4, StringComparison.Ordinal) == 0
                        || string.Compare(message9, header_length, @"GTAJ:", 0, 5, StringComparison.Ordinal) == 0)
                    {
                        // Both point kinds clear the same point entries.
                        if (!ParseAndClearRange(message9, msgLength, indexColon + 7,
                            (start, end) => { for (int i = start; i <= end; ++i) _syncData.RobotPoints[i].Clear(); },
                            0, RoboData.MaxPoints))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.GTAs;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"KG:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndClearRange(message9, msgLength, indexColon + 7,
                            (start, end) =>
                            {
                                for (int i = start; i <= end; ++i)
                                {
                                    // Only robots that currently have a type are cleared, each
                                    // under the robot-selection locker.
                                    if (_syncData.Robots[i].RobotType != RobotType.None)
                                    {
                                        using (_container.GetRobotSelectionUpdateLocker())
                                        {
                                            _syncData.ClearRobot(i);
                                        }
                                    }
                                }
                            },
                            0, RoboData.MaxRobots))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.RobotDefs;
                        }
                        return;
                    }
                }
            }
            // ACTIVE and INACTIVE messages accept the colon only at 10 or 11.
            if (indexColon == 10 || indexColon == 11)
            {
                if (string.Compare(message9, indexColon + 1, @"ACTIVE,", 0, 7, StringComparison.Ordinal) == 0)
                {
                    if (string.Compare(message9, header_length, @"OF:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndSetActive(message9, msgLength, indexColon + 8,
                            (index, robot) => { using (robot.DynamicData.GetLockApplyActiveStateChangeToController()) { robot.DynamicData.ActiveObjectFrameId = index; } },
                            1, RoboData.MaxObjectFrames))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.ObjectFrames;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"CO:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        // Collision objects can be active in combination, so the id sets one bit
                        // in the mask; for example id 3 ORs in 8. Frames and tools instead replace
                        // a single active id.
                        if (!ParseAndSetActive(message9, msgLength, indexColon + 8,
                            (index, robot) => { using (robot.DynamicData.GetLockApplyActiveStateChangeToController()) { robot.DynamicData.ActiveCollisionObjectMask |= 1 << index; } },
                            0, RoboData.MaxCollisionObjects))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.CollisionObjects;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"RF:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndSetActive(message9, msgLength, indexColon + 8,
                            (index, robot) => { using (robot.DynamicData.GetLockApplyActiveStateChangeToController()) { robot.DynamicData.ActiveRobotFrameId = index; } },
                            1, RoboData.MaxRobotFrames))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.RobotFrames;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"TO:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndSetActive(message9, msgLength, indexColon + 8,
                            (index, robot) => { using (robot.DynamicData.GetLockApplyActiveStateChangeToController()) { robot.DynamicData.ActiveToolId = index; } },
                            1, RoboData.MaxTools))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.Tools;
                        }
                        return;
                    }
                    else if (string.Compare(message9, header_length, @"UF:", 0, 3, StringComparison.Ordinal) == 0)
                    {   // obsoleted
                        return;
                    }
                }
            }
            if (indexColon == 10 || indexColon == 11)
            {
                // INACTIVE applies only to collision objects and clears the id's bit, the reverse
                // of the CO ACTIVE branch.
                if (string.Compare(message9, indexColon + 1, @"INACTIVE,", 0, 9, StringComparison.Ordinal) == 0)
                {
                    if (string.Compare(message9, header_length, @"CO:", 0, 3, StringComparison.Ordinal) == 0)
                    {
                        if (!ParseAndSetActive(message9, msgLength, indexColon + 10,
                            (index, robot) => { using (robot.DynamicData.GetLockApplyActiveStateChangeToController()) { robot.DynamicData.ActiveCollisionObjectMask &= ~(1 << index); } },
                            0, RoboData.MaxCollisionObjects))
                        {
                            _container.OptionsFetched &= ~RoboData.Options.CollisionObjects;
                        }
                        return;
                    }
                }
            }
        }

        #region Msg9 IgnoreList management functions
        /// <summary>
        /// The ignore text is built in the same shape the controller sends. t is formatted through
        /// its ToString, so the kind appears by its enum name, for example %[ROBOT]OF:CLEAR,1,4 for
        /// range 1 to 4. The expression and text are passed to PushIf together.
        /// </summary>
        public bool PushIgnoreCLEAR_If(Func<bool> expression, Msg9IgnoreList.ObjectType t, int startIndex, int endIndex)
        {
            return _msg9IgnoreList.PushIf(expression, $"{RobotMsgHeader}{t}:CLEAR,{startIndex},{endIndex}");
        }
        public bool PushIgnoreDATA_If(Func<bool> expression, Msg9IgnoreList.ObjectType t, int id)
        {
            // The DATA entry holds only the header, kind and id, without any payload after the id.
            return _msg9IgnoreList.PushIf(expression, $"{RobotMsgHeader}{t}:DATA,{id}");
        }
        public bool PushIgnoreACTIVE_If(Func<bool> expression, Msg9IgnoreList.ObjectType t, int id, int axis)
        {
            return _msg9IgnoreList.PushIf(expression, $"{RobotMsgHeader}{t}:ACTIVE,{id},{axis}");
        }
        #endregion
    }

    static class Channel9Parser_Extensions
    {
        /// <summary>
        /// These extension methods can be called on a null parser: the expression is then evaluated
        /// directly and nothing is added to any ignore list.
        /// </summary>
        public static bool PushIgnoreCLEAR_If(this Channel9Parser This, Func<bool> expression, Msg9IgnoreList.ObjectType t, int startIndex, int endIndex)
        {
            if (This == null)
                return expression();
            return This.PushIgnoreCLEAR_If(expression, t, startIndex, endIndex);
        }
        public static bool PushIgnoreDATA_If(this Channel9Parser This, Func<bool> expression, Msg9IgnoreList.ObjectType t, int id)
        {
            if (This == null)
                return expression();
            return This.PushIgnoreDATA_If(expression, t, id);
        }
        public static bool PushIgnoreACTIVE_If(this Channel9Parser This, Func<bool> expression, Msg9IgnoreList.ObjectType t, int id, int axis)
        {
            if (This == null)
                return expression();
            return This.PushIgnoreACTIVE_If(expression, t, id, axis);
        }
    }
}
