using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text;
using System.ComponentModel;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using AMan = Jalvador.CommunicationsLibrary.AxisManipulate;
using MPSingletons = Jalvador.SharedLibrary.MPSingletons;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Access and updating of robot parameters from a MC Controller
    /// </summary>
    public class RoboDataContainer : BaseLib.NotifyPropertyChangedBase
    {
        private RoboData _controllerData;           // MC-based controller data
        private RoboData.Options _optionsFetched;   // Flags for loaded stuff

        /// <summary>Access to the data mapped from MC</summary>
        public RoboData ControllerData { get { return _controllerData; } }

        /// <summary>
        /// Returns flags about data fetched and cached in the container.
        /// </summary>
        public RoboData.Options OptionsFetched { get { return _optionsFetched; }
            set
            {
                if (_optionsFetched != value)
                {
                    _optionsFetched = value;
                    NotifyPropertyChanged("OptionsFetched");
                }
            }
        }

        /// <summary>
        /// Mapping of digital input lines to axes using these as jog movement triggers.
        /// </summary>
        private Dictionary<int, IOLineUsage> _availableInputs;

        public Dictionary<int, IOLineUsage> AvailableInputs { get { return _availableInputs; } }

        /// <summary>
        /// Number of pending Locker instances preventing robot to be selected
        /// </summary>
        private int _lockRobotSelect = 0;

        /// <summary>
        /// Specifies whether code has the ability to select a robot (using code without user
        /// interaction, that is).
        /// </summary>
        public bool AllowSelectRobot { get { return _lockRobotSelect == 0; } }

        private RoboData.RuntimeRobotDef _selectedRobot = null;

        /// <summary>
        /// Accessor for the selected robot definition. Depends on intermediate updates
        /// triggered by all RuntimeRobotDef.RobotType changes of this container
        /// instance.
        /// </summary>
        public RoboData.RuntimeRobotDef SelectedRobot {
            get
            {
                return _selectedRobot;
            }
            set
            {
                if (_selectedRobot != value)
                {
                    _selectedRobot = value;
                    NotifyPropertyChanged("SelectedRobot");
                }
            }
        }

        /// <summary>Indicate whether more than one robot is defined</summary>
        public bool HasMultipleRobotsAvailable
        {
            get { return _controllerData.Robots.Count<RoboData.RuntimeRobotDef>((r) => { return r.IsDefined; }) > 1; }
        }

        /// <summary>Indicate whether there are robots defined at all</summary>
        public bool HasRobotsAvailable
        {
            get { return _controllerData.Robots.Count<RoboData.RuntimeRobotDef>((r) => { return r.IsDefined; }) > 0; }
        }

        #region Read/write

        private const string RoboDataContainer_SingletonName = "RoboDataContainer_Singleton";

        public Jalvador.PlugIns.RoboTool.JogRobotControl.JogModel JogModel
        {
            get { return _jogModel; }
        }
        private Jalvador.PlugIns.RoboTool.JogRobotControl.JogModel _jogModel;

        public Jalvador.PlugIns.RoboTool.Page_PointManager.MoveToPointConfig MoveToPointConfig
        {
            get { return _moveToPointConfig; }
        }
        private Jalvador.PlugIns.RoboTool.Page_PointManager.MoveToPointConfig _moveToPointConfig;

        public XElement JogConfig { get; set; }

        private RoboDataContainer()
        {
            _controllerData = new RoboData();
            foreach (var r in _controllerData.Robots)
                r.PropertyChanged += OnRobot_PropertyChanged;
            _jogModel = new JogRobotControl.JogModel(this);
            _moveToPointConfig = new Jalvador.PlugIns.RoboTool.Page_PointManager.MoveToPointConfig(this);

            // init available inputs
            var inputIOLines = MPSingletons.Controller.DigitalIOLines
                .Where<IIOLine>((IIOLine l) =>
                {
                    return (l.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.IN &&
                        l.Bank.hardware == CommunicationsLibrary.IOSPACE.Hardware.DIGITAL);
                });

            // One extra slot for the "not set" entry under key -1.
            _availableInputs = new Dictionary<int, IOLineUsage>(inputIOLines.Count() + 1);
            // Key -1 stands for no jog input, so an axis without an input still finds an entry.
            _availableInputs[-1] = new IOLineUsage(-1, Jalvador.PlugIns.RoboTool.Properties.Localizable.StrNotSet);
            foreach (var l in inputIOLines)
                _availableInputs[l.Index] = new IOLineUsage(l.Index);

            _channel9Parser = new Channel9Parser(this);
        }

        /// <summary>
        /// Only RobotType changes are handled, since they can turn a robot into a defined or
        /// undefined one.
        /// </summary>
        void OnRobot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RobotType")
                // robot chage may allow to select a new robot because it was not properly defined before
                UpdateRobotSelectionAndFlags();
        }

        public class IOLineUsage : BaseLib.NotifyPropertyChangedBase
        {
            private int _number;
            private string _numberAsText;
            /// <summary>
            /// OwnerAxis holds this value when no axis uses the line.
            /// </summary>
            public const int InvalidMCAxis = -1;
            private int _owner = InvalidMCAxis;
            /// <summary>
            /// Number of the last sync pass that claimed this line; compared with the container's
            /// pass counter to detect a second claim in the same pass.
            /// </summary>
            internal int SyncPass;
            private bool _collision;

            public int Number { get { return _number; } }

            public string NumberAsText { get { return _numberAsText; } }

            public int OwnerAxis
            {
                get { return _owner; }
                set
                {
                    if (_owner != value)
                    {
                        _owner = value;
                        NotifyPropertyChanged("OwnerAxis");
                    }
                }
            }

            public bool Collision
            {
                get { return _collision; }
                set
                {
                    if (_collision != value)
                    {
                        _collision = value;
                        NotifyPropertyChanged("Collision");
                    }
                }
            }

            public IOLineUsage(int number, string numberAsText = null)
            {
                _number = number; _numberAsText = numberAsText ?? number.ToString();
            }
        }

        /// <summary>
        /// Locks/unlocks AllowSelectRobot while public accessible IDisposable
        /// pattern.
        /// </summary>
        class SelectRobotLocker : IDisposable
        {
            RoboDataContainer _container;

            public SelectRobotLocker(RoboDataContainer container)
            {
                _container = container;
                // Only the first locker raises the notification, because AllowSelectRobot changes
                // only when the count goes from 0 to 1.
                if (Interlocked.Increment(ref container._lockRobotSelect) == 1)
                    _container.NotifyPropertyChanged("AllowSelectRobot");
            }

            void IDisposable.Dispose()
            {
                // Clearing the field makes a repeated Dispose a no-op, so the counter can't be
                // decremented twice.
                var c = _container;
                _container = null;
                if (c !=null && Interlocked.Decrement(ref c._lockRobotSelect) == 0)
                    c.NotifyPropertyChanged("AllowSelectRobot");
            }
        }
        
        public IDisposable GetRobotSelectionUpdateLocker()
        {
            return new RobotSelectionUpdateLocker(this);
        }

        /// <summary>
        /// Holds off UpdateRobotSelectionAndFlags while robot data is rebuilt; each dispose then
        /// runs one update, which returns early while other lockers are still held.
        /// </summary>
        class RobotSelectionUpdateLocker : IDisposable
        {
            RoboDataContainer _container;

            public RobotSelectionUpdateLocker(RoboDataContainer container)
            {
                _container = container;
                Interlocked.Increment(ref container._lockRobotSelectionUpdate);
            }

            void IDisposable.Dispose()
            {
                var c = _container;
                _container = null;
                if (c != null)
                {
                    Interlocked.Decrement(ref c._lockRobotSelectionUpdate);
                    c.UpdateRobotSelectionAndFlags();
                }
            }
        }
        
        public IDisposable GetSelectRobotLocker()
        {
            return new SelectRobotLocker(this);
        }

        public void UpdateControllerData(RoboData.Options options = RoboData.Options.All)
        {
            SynchronizeFromController(options, true);
        }
        
        /// <summary>
        /// This method is the only way to create/initilaize this kind of a singleton instance. It
        /// stores the singleton in an attached object related to the current controller
        /// connection.
        /// </summary>
        public static RoboDataContainer GetSingleton()
        {
            var controller = MPSingletons.Controller;
            var obj = controller.GetAttachedObject(RoboDataContainer_SingletonName);
            // Created on first request and attached to the controller, so every later caller gets
            // this same instance.
            if (obj == null)
            {
                var c = new RoboDataContainer();
                controller.SetAttachedObject(RoboDataContainer_SingletonName, c);
                // Removing before adding keeps a handler from ever being attached twice.
                controller.ConnectionStateChanging -= c.OnController_ConnectionStateChanging;
                controller.ConnectionStateChanging += c.OnController_ConnectionStateChanging;
                controller.AsyncMessage -= c._channel9Parser.OnController_AsyncMessage;
                controller.AsyncMessage += c._channel9Parser.OnController_AsyncMessage;
                return c;
            }
            return obj as RoboDataContainer;
        }

        private Channel9Parser _channel9Parser;

        public Channel9Parser Channel9Parser
        {
            get { return _channel9Parser; }
        }

        private void OnController_ConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            // Any move into or out of the online state drops cached data, because data read before
            // may no longer match the controller.
            if (e.NewState < ConnectionStateChangeArgs.ControllerState.Online ||
                e.OldState < ConnectionStateChangeArgs.ControllerState.Online)
            {
                _channel9Parser.Clear();
                OptionsFetched = RoboData.Options.None;
            }
        }
        #endregion

        /// <summary>
        /// Loads the controller data, but only if was not fetched before into this object.
        /// </summary>
        /// <remarks>This is used as the first-time load of robot data (for showing data).</remarks>
        public void SynchronizeFromController()
        {
            if (_optionsFetched != RoboData.Options.All)
                SynchronizeFromController(RoboData.Options.All, false);
        }

        /// <summary>
        /// Marks the given data as not fetched, so that they are read again from the controller.
        /// </summary>
        /// <param name="members"></param>
        public void InvalidateData(RoboData.Options members)
        {
            OptionsFetched &= ~members;
        }

        /// <summary>
        /// Updates the robot definition data from the controller.
        /// </summary>
        /// <param name="members">Data to fetch</param>
        /// <param name="reinitialize">Whether to fetch the data even if they were fetched before.</param>
        public void SynchronizeFromController(RoboData.Options members, bool reinitialize)
        {
            // With reinitialize set, everything in members is read again even if it was fetched
            // before.
            RoboData.Options fetch = members; // options to fetch
            if (!reinitialize)
                fetch &= ~_optionsFetched;     // skip already fetched items
            if (fetch == RoboData.Options.None)
                return;

            RoboDataProvider.combined_data adat;
            // Reads the full members set, while only the fetch subset is applied below.
            RoboDataProvider.ReadControllerData(members, out adat);
            // The locker defers the selection update until all robot definitions are replaced, so
            // the selection never sees half-initialised data.
            using (new RobotSelectionUpdateLocker(this))
                _controllerData.InitFromControllerData(fetch, ref adat);
            
            OptionsFetched |= fetch;
        }

        /// <summary>
        /// Keeps track of a syncronization cycle; each change gets an ordinal
        /// so that the syncronization code can see what items have not been updated during
        /// a cycle and handle this situation.
        /// </summary>
        private int _inputsSyncPass = 0;

        /// <summary>
        /// Records the jog inputs used by the axes of the robot in the available inputs
        /// </summary>
        private void UpdateAvailableInputsForRobot(RoboData.RuntimeRobotDef r, int syncPass)
        {
            foreach (var axisd in r.Axes)
            {
                int inout = axisd.FwdJog.Input;
                IOLineUsage ioitem;
                if (inout >= 0 && _availableInputs.TryGetValue(inout, out ioitem))
                {
                    // A second claim on the same line within one pass is a collision. In that case
                    // the first owner is kept, and the line is not reassigned.
                    ioitem.Collision = (ioitem.SyncPass == _inputsSyncPass) && (ioitem.OwnerAxis >= 0);
                    if (!ioitem.Collision)
                        ioitem.OwnerAxis = axisd.MCAxis;
                    ioitem.SyncPass = _inputsSyncPass;
                }
                inout = axisd.RevJog.Input;
                if (inout >= 0 && _availableInputs.TryGetValue(inout, out ioitem))
                {
                    ioitem.Collision = (ioitem.SyncPass == _inputsSyncPass) && (ioitem.OwnerAxis >= 0);
                    if (!ioitem.Collision)
                        ioitem.OwnerAxis = axisd.MCAxis;
                    ioitem.SyncPass = _inputsSyncPass;
                }
            }
        }

        internal void UpdateAllAvailableInputs(RoboData.RuntimeRobotDef editRobot)
        {
            // A new pass number makes every earlier claim look stale.
            _inputsSyncPass++;
            foreach (RoboData.RuntimeRobotDef r in ControllerData.Robots)
            {
                // Takes the edited robot's unsaved definition in place of the stored one, and
                // processes it last so its axes are the ones flagged on collision.
                if (editRobot == null || r.Index != editRobot.Index)
                    UpdateAvailableInputsForRobot(r, _inputsSyncPass);
            }

            if (editRobot != null)
                UpdateAvailableInputsForRobot(editRobot, _inputsSyncPass);

            // Lines no axis claimed in this pass are released.
            foreach (IOLineUsage iou in _availableInputs.Values)
            {
                if (iou.SyncPass != _inputsSyncPass)
                {
                    iou.OwnerAxis = IOLineUsage.InvalidMCAxis;
                    iou.Collision = false;
                }
            }
        }

        /// <summary>
        /// Returns the MC axes using the line for forward or reverse jog as a comma list, e.g.
        /// "2,5". It returns an empty string when no axis uses the line, and an axis is listed
        /// twice if it uses the line both ways.
        /// </summary>
        public string GetIOLineUsage(int line, RoboData.RuntimeRobotDef editRobot)
        {
            var sb = new StringBuilder(8);
            foreach (RoboData.RuntimeRobotDef r in ControllerData.Robots)
            {
                var rdef = r;
                if (editRobot != null && r.Index == editRobot.Index)
                    rdef = editRobot;
                foreach (var axisd in rdef.Axes)
                {
                    if (line == axisd.FwdJog.Input)
                    {
                        sb.Append(axisd.MCAxis);
                        sb.Append(',');
                    }
                    if (line == axisd.RevJog.Input)
                    {
                        sb.Append(axisd.MCAxis);
                        sb.Append(',');
                    }
                }
            }
            if (sb.Length > 0 && sb[sb.Length - 1] == ',')
                sb.Length -= 1;
            return sb.ToString();
        }
        
        /// Update current selection after robot type or defined robot has changed.
        public void UpdateRobotSelectionAndFlags()
        {
            // A pending RobotSelectionUpdateLocker makes this a no-op; the locker's Dispose runs
            // it again later.
            if (_lockRobotSelectionUpdate != 0)
                return;
            var robot = _selectedRobot;

            // update old selected robot from definition updates
            if (robot != null)
            {
                // If the selected object was replaced by a reload, the new instance with the same
                // Index is used instead.
                if (!_controllerData.Robots.Contains<RoboData.RuntimeRobotDef>(robot))
                    robot = _controllerData.Robots[robot.Index];

                if (!robot.IsDefined)
                    robot = null; // no AxisList/Mechanism type available
            }

            // pick first robot when no previous robot exists (or was falsified first)
            if (robot == null)
                robot = _controllerData.Robots.FirstOrDefault<RoboData.RuntimeRobotDef>(
                    (r) => { return r.IsDefined; });
            // set to property
            SelectedRobot = robot;

            // notify the dependent flags
            NotifyPropertyChanged("HasMultipleRobotsAvailable");
            NotifyPropertyChanged("HasRobotsAvailable");
        }

        private int _lockRobotSelectionUpdate;
        /// <summary>
        /// Returns the index of the first robot whose active object frame is frameID, or -1 if
        /// none; the two methods below work the same way for robot frames and tools.
        /// </summary>
        internal int IsObjectFrameActive(int frameID)
        {
            foreach (var rt in ControllerData.Robots)
            {
                if (rt.DynamicData.ActiveObjectFrameId == frameID)
                    return rt.Index;
            }
            return -1;
        }

        internal int IsRobotFrameActive(int frameID)
        {
            foreach (var rt in ControllerData.Robots)
            {
                if (rt.DynamicData.ActiveRobotFrameId == frameID)
                    return rt.Index;
            }
            return -1;
        }

        internal int IsRobotToolActive(int toolID)
        {
            foreach (var rt in ControllerData.Robots)
            {
                if (rt.DynamicData.ActiveToolId == toolID)
                    return rt.Index;
            }
            return -1;
        }

        /// <summary>
        /// Checks the axes of all defined robots whether any motor is moving. Jogging axes are stopped;
        /// any other motion causes a rapid stop.
        /// </summary>
        /// <param name="cc">Communications context; when null, the check runs in a worker thread with its
        /// own context.</param>
        /// <returns>True if no motion is left; False if cancel was chosen in the message box.</returns>
        public bool EnsureNoRobotMovement(CommunicationsLibrary.ICommunicationsContext cc)
        {
            return RoboDataContainer.EnsureNoRobotMovement(ControllerData, cc);
        }

        public static bool EnsureNoRobotMovement(RoboData data, CommunicationsLibrary.ICommunicationsContext cc)
        {
            // With no context, the check runs again in a worker thread with its own context, and
            // the call waits for its result.
            if (cc == null)
                return CancelableOperation.ExecuteWithResultInThread<CommunicationsLibrary.SimpleCommunicationsContext, bool>(
                    (oc) => EnsureNoRobotMovement(data, oc),
                    new CommunicationsLibrary.SimpleCommunicationsContext(), 500);

            var q = MPSingletons.CommandQueue;
            bool anyMovement = false;
            foreach (var rt in data.Robots)
            {
                if (rt.IsDefined)
                {
                    bool anyMotorON = false;

                    foreach (int ax in rt.AxisNumbers)
                    {
                        string mtype;

                        // Any read failure aborts the whole check with an exception instead of
                        // returning a result.
                        if (!AMan.ExecuteGet(q, "MTYPE", ax, out mtype, cc))
                            throw new ApplicationException(cc.Error.ErrorString);

                        // "0" means no motion on this axis.
                        if (mtype != "0")
                        {
                            if (!anyMotorON)
                            {
                                // The stop prompt is shown at most once per robot; returning false
                                // means the user cancelled.
                                if (!CancelableOperation.ExecuteWithResultInUIContext<bool>((oc) =>
                                    {
                                        MPMessageBox.Show(MPMessageBox.Outlook.Abort,
                                            null, Properties.Localizable.StrStopMotion,
                                            Properties.Localizable.StrStopMotionOperation, true);
                                        return false; // means continue with cancel
                                    }, 500))
                                    return false; // this method retults in TRUE = CONTINUE
                                anyMotorON = true;
                            }

                            // Jog motion is stopped axis by axis and the scan goes on; any other
                            // motion ends the scan because one rapid stop covers all of it.
                            if (mtype == "FWD_JOG" || mtype == "REV_JOG")
                                if (!RoboDataProvider.StopJoggingCommand.Execute(q, ax, cc))
                                    throw new ApplicationException(cc.Error.ErrorString);
                                else continue;

                            // All other motor types
                            anyMovement = true;
                            break;
                        }
                    }
                    if (anyMovement)
                        break;
                }
            }

            // A single rapid stop is issued after the scan, and only if non-jog motion was found.
            if (anyMovement)
                if (!CommunicationsLibrary.RAPIDSTOP.Execute(q,
                    CommunicationsLibrary.RAPIDSTOP.Mode_t.RAPIDSTOP_ECAT, cc))
                throw new ApplicationException(cc.Error.ErrorString);

            return true;
        }
    }
}
