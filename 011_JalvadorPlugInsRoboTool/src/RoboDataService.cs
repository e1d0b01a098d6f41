using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Provides access to RPS data including maintaining a local synchronized copy.
    /// </summary>
    public class RoboDataService : NotifyPropertyChangedBase, IRobotService, IDisposable
    {
        // ------------- FIELDS --------------
        /// <summary>
        /// The current RPS data definition for the controller.
        /// </summary>
        private RoboData _controllerData;

        /// <summary>
        /// Indicates to which extent the <see cref="_controllerData"/> is fresh.
        /// If None, the RPS data is not available.
        /// Otherwise it reflecta the data that was read last.
        /// </summary>
        private RoboData.Options _optionsFetched;


        /// <summary>
        /// Indicates whether any of the RuntimeRobotDef objects are currenetly "locked".
        /// </summary>
        private int _lockRobotSelect;

        private RoboData.RuntimeRobotDef _selectedRobot;

        /// <summary>
        /// The model that supports general jogging, including the "point to jog".
        /// </summary>
        private JogRobotControl.JogModel _jogModel;

        /// <summary>
        /// The model that supports the "point move to".
        /// </summary>
        private Page_PointManager.MoveToPointConfig _moveToPointConfig;

        /// <summary>
        /// Whether or not RPS2 is enabled.
        /// </summary>
        private bool _rpsV2_Enabled;

        /// <summary>
        /// The <see cref="Channel9Parser"/> instance.
        /// </summary>
        private Channel9Parser _channel9Parser;

        /// <summary>
        /// Indicates whether updating the robot selection is suppressed.
        /// </summary>
        private int _lockRobotSelectionUpdate;

        /// <summary>
        /// The list of predefined robots (lazily initialized).
        /// </summary>
        private List<RoboPreset> _predefinedRobotTemplates;

        private IController _controller;


        // ---------------------- IRSSync MEMBERS -----------------------
        bool IRobotService.IsSynchronized
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        void IRobotService.Synchronize()
        {
            throw new NotImplementedException();
        }

        bool IRobotService.EnsureSynchronized()
        {
            var prj = MPSingletons.MainWindow.Project;
            var prog = prj.FindItemByName<IProjectItem>(RobotDefinitionsProjectItemName);

            // Reruns the definitions program only when the controller can report whether the
            // program has run since it was last edited. Otherwise the current state is simply read
            // back at the end.
            if (prog != null && _controller.SupportsFeature("RunSinceModified"))
            {
                var uce = new UserCancelEventArgs();
                // Lets the project save or check the program first. A cancel from the user aborts
                // the synchronize and returns false.
                prog.PrepareForProjectCheck(uce);

                if (uce.Cancel)
                {
                    return false;
                }
                
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    var commandQueue = _controller.CommandQueue;

                    if (prog is IRunnableItem item)
                    {
                        int pending = 0;
                        
                        // pending is zero when the program has not been run since it was edited,
                        // so it has to be compiled and run before its definitions are valid.
                        if (!EDPROG.ExecuteGetProgramRunAfterEdit(commandQueue, RobotDefinitionsProjectItemName, out pending, oc))
                        {
                            throw new ApplicationException(oc.ErrorStringOrCancelReason());
                        }

                        if (pending == 0)
                        {
                            // The program cannot run while it has compile errors, and it cannot be
                            // started while its process is single-stepping under the debugger.
                            if (!item.IsCompiled && !item.Compile())
                            {
                                throw new ApplicationException(string.Format(
                                    SharedLibrary.Properties.Localizable.StrProgram_0_HasErrors,
                                    RobotDefinitionsProjectItemName));
                            }
                            
                            {
                                var procId = -1;
                            
                                var proc = prj.Controller.FindProcessOrDefault(ref procId, item.RemoteState);

                                if (proc != null && proc.InStepMode)
                                {
                                    throw new ApplicationException(string.Format(
                                        SharedLibrary.Properties.Localizable.StrProgram_0_IsBeingDebugged,
                                        RobotDefinitionsProjectItemName));
                                }
                            }
                            
                            var isRun = false;

                            // Run only queues the request. The run counts as confirmed only when
                            // the debug command notification for RunProgram arrives.
                            ProgramDebugCommandExecutionEventHandler handler =
                                (p, args) =>
                                {
                                    if (args.CommandID == DebugProgramCommandID.Run)
                                    {
                                        isRun = true;
                                    }
                                };

                            try
                            {
                                item.RemoteState.NotifyDbgCommandExecution += handler;

                                item.Run();

                                // Waits up to 3000 ms in steps of 100 ms for the run confirmation,
                                // and gives up early once it arrives.
                                for (int ms = 3000; ms > 0 
                                                    && !isRun;
                                     ms -= 100)
                                {
                                    System.Threading.Thread.Sleep(100);
                                }

                                if (!isRun)
                                {
                                    throw new ApplicationException(string.Format(
                                        SharedLibrary.Properties.Localizable.StrProgram_0_HasNotBeenRun,
                                        RobotDefinitionsProjectItemName));
                                }
                            }
                            finally
                            {
                                // Unsubscribed in finally so the captured flag stops receiving
                                // events even when the wait throws.
                                item.RemoteState.NotifyDbgCommandExecution -= handler;
                            }
                        }

                        // Gives the definitions program up to 2000 ms to finish. Its results are
                        // read only after it has stopped.
                        for (int ms = 2000; ms > 0 
                                                 && item.IsRunning;
                             ms -= 100)
                        {
                            System.Threading.Thread.Sleep(100);
                        }

                        // A program that is still running may be stopped at a breakpoint. In that
                        // case the debugging message is more useful than "still running".
                        if (item.IsRunning)
                        {
                            {
                                var procId = -1;
                            
                                var proc = prj.Controller.FindProcessOrDefault(ref procId, item.RemoteState);

                                if (proc != null && proc.InStepMode)
                                {
                                    throw new ApplicationException(string.Format(
                                        SharedLibrary.Properties.Localizable.StrProgram_0_IsBeingDebugged,
                                        RobotDefinitionsProjectItemName));
                                }

                            }
                           
                            throw new ApplicationException(string.Format(
                                SharedLibrary.Properties.Localizable.StrProgram0isStillRunning,
                                item.DisplayName));
                        }
                    }
                }, new SimpleCommunicationsContext());
            }

            // Reached with true also when there is no definitions program or the controller lacks
            // the feature. Only parts not already cached are read.
            SynchronizeFromController(RoboData.Options.All, false);
            return true;
        }

        int IRobotService.RobotCount
        {
            get
            {
                return _controllerData.Robots.Count(r => r.IsDefined);
            }
        }

        int[] IRobotService.GetRobotAxes(int robot)
        {
            // Only the upper bound is checked. A negative index fails on the array access itself.
            if (robot >= _controllerData.Robots.Length)
            {
                throw new IndexOutOfRangeException("robot");
            }

            RoboData.RuntimeRobotDef rt = _controllerData.Robots[robot];
            int[] axes = new int[rt.Axes.Length];

            for (int i = 0; i < axes.Length; i++)
            {
                axes[i] = rt.Axes[i].MCAxis;
            }

            return axes;
        }


        RobotDefinitionData[] IRobotService.GetRobots()
        {
            RobotDefinitionData[] robots = null;

            using (var helper = MPSingletons.MainWindow.CreateProgramSectionEditHelper(
                       RobotDefinitionsProjectItemName,
                       ProgramType_t.basic,
                       ProgramSectionAccessMode.Read))
            {
                if (helper != null)
                {
                    // Reads the definitions straight from the program text in the project, not
                    // from the cached controller data. The result is null when no edit helper can
                    // be created.
                    var robotDefsData = RoboDataProviderN.ReadBASSection_RobotDefsData(helper, out var only_notifies, out var grpXName);

                    robots = new RobotDefinitionData[robotDefsData.Count];
                    for (int i = 0; i < robotDefsData.Count; i++)
                    {
                        var rr = robotDefsData[i];
                        robots[i] =
                            new RobotDefinitionData(
                                rr.robot_index,
                                (int)rr.kinematic_number,
                                rr.axes_infos.Select(a => a.mc_axis).ToArray(),
                                rr.model_ref_name,
                                rr.robot_name);
                    }
                }
            }

            return robots;
        }

        public string RobotDefinitionsProjectItemName => "ROBOT_DEFINITIONS";

        /// <summary>
        /// Gets the <see cref="ControllerData"/> data that is read and refreshed automatically.
        /// </summary>
        public RoboData ControllerData => _controllerData;

        /// <summary>
        /// Gets or sets the option set for the current data cached (<see cref="ControllerData"/>).
        /// </summary>
        /// <remarks>
        /// The level indicates the comprehensiveness of the cached data. 
        /// When the data is refreshed only the missing part is fetched from the controller, thus increasing performance.
        /// Set to None when the data is not available.
        /// </remarks>
        public RoboData.Options OptionsFetched
        {
            get { return _optionsFetched; }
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
        /// Gets a value indicating whether none of the RuntimeRobotDef objects are currently locked
        /// from changing its the <see cref="SelectedRobot"/>.
        /// </summary>
        public bool AllowSelectRobot => _lockRobotSelect == 0;

        /// <summary>
        /// Gets a value indicating the current selected robot (default robot).
        /// </summary>
        /// <remarks>
        /// The IGL application can set a default selection. 
        /// Otherwise the first by the <see cref="HasRobotsAvailable"/> defined robot will be returned. 
        /// If no robot is defined null is returned.
        /// </remarks>
        public RoboData.RuntimeRobotDef SelectedRobot
        {
            get { return _selectedRobot; }
            set
            {
                if (_selectedRobot != value)
                {
                    _selectedRobot = value;
                    NotifyPropertyChanged("SelectedRobot");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether multiple robots are configured in the RPS.
        /// </summary>
        public bool HasMultipleRobotsAvailable => _controllerData.Robots.Count(r => r.IsDefined) > 1;

        /// <summary>
        /// Gets a value indicating whether any robot is configured in the RPS.
        /// </summary>
        public bool HasRobotsAvailable => _controllerData.Robots.Count(r => r.IsDefined) > 0;

        /// <summary>
        /// Gets the <see cref="JogRobotControl.JogModel"/> instance that is shared between multiple pages.
        /// </summary>
        public JogRobotControl.JogModel JogModel => _jogModel;

        /// <summary>
        /// Gets the object that can be used to configure the object located in the UI when "move to point" is triggered.
        /// </summary>
        public Page_PointManager.MoveToPointConfig MoveToPointConfig => _moveToPointConfig;

        /// <summary>
        /// Gets or sets an opaque configuration data object that specifies
        /// jog mode, point to jog, speed, hotkey confirm and so forth.
        /// </summary>
        /// <remarks>
        /// We need to handle this manually, since it won't be bound directly to UI.
        /// </remarks>
        public System.Xml.Linq.XElement JogConfig { get; set; }


        /// <summary>
        /// Gets a value indicating whether RPS2 is enabled.
        /// </summary>
        public bool IsRPS2_Enabled
        {
            get
            {
                return _rpsV2_Enabled;
            }

            private set
            {
                if (_rpsV2_Enabled != value)
                {
                    _rpsV2_Enabled = value;
                    NotifyPropertyChanged("IsRPS2_Enabled");
                }
            }
        }

        /// <summary>
        /// Determines whether the current MCS version supports RPS 2.
        /// </summary>
        /// <returns>true if RPS2 is supported; otherwise false.</returns>
        public static bool GetRPS2_Supported()
        {
            return MPSingletons.Controller.SupportsFeature("RPS_KERNEL_V2");
        }


        // ------------- .CTOR --------------

        internal RoboDataService(IController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            _controller = controller;

            // RPS2 can only be queried on a live connection. When not connected, the flag stays
            // false until the connection state handler sets it.
            if (_controller.ConnectionState >= ConnectionState.Connected)
            {
                IsRPS2_Enabled = ReadRPS2EnabledState();
            }

            _controllerData = new RoboData();
            // The robots array is created once here and handlers are attached to each element. A
            // later reselect maps a stale robot back into this array by its index.
            foreach (var rr in _controllerData.Robots)
            {
                rr.PropertyChanged += OnRobot_PropertyChanged;
            }

            _jogModel = new JogRobotControl.JogModel(this);
            _moveToPointConfig = new Page_PointManager.MoveToPointConfig(this);

            
            _channel9Parser = new Channel9Parser(this);

            // Removing each handler before adding it keeps a handler from being subscribed twice.
            _controller.ConnectionStateChanging -= OnController_ConnectionStateChanging;
            _controller.ConnectionStateChanging += OnController_ConnectionStateChanging;
            _controller.ConnectionStateChanged -= OnController_ConnectionStateChanged;
            _controller.ConnectionStateChanged += OnController_ConnectionStateChanged;

            _controller.AsyncMessage -= _channel9Parser.OnController_AsyncMessage;
            _controller.AsyncMessage += _channel9Parser.OnController_AsyncMessage;
        }


        // ------------- IDISPOSABLE METHODS -------------
        public void Dispose()
        {
            if (_controller != null)
            {
                _controller.ConnectionStateChanging -= OnController_ConnectionStateChanging;
                _controller.ConnectionStateChanged -= OnController_ConnectionStateChanged;

                _controller.AsyncMessage -= _channel9Parser.OnController_AsyncMessage;
            }
        }



        // ------------ PRIVATE METHODS -------------

        private void OnRobot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RobotType")
            {
                UpdateRobotSelectionAndFlags();
            }
        }


        /// <summary>
        /// Gets a <see cref="System.IDisposable"/> object that when disposed will enable again 
        /// to update the robots available, including the selected robot.
        /// </summary>
        /// <returns>The object that when disposed will enable again to update the robots available.</returns>
        public IDisposable GetRobotSelectionUpdateLocker()
        {
            return new RobotSelectionUpdateLocker(this);
        }


        /// <summary>
        /// Gets a <see cref="IDisposable"/> object that when disposed will allow again to change <see cref="SelectedRobot"/>.
        /// </summary>
        /// <returns>A locker object.</returns>
        public IDisposable GetSelectRobotLocker()
        {
            return new SelectRobotLocker(this);
        }


        /// <summary>
        /// Updates the <see cref="ControllerData"/> data.
        /// </summary>
        /// <param name="options">One or more options for the refreshed data.</param>
        public void UpdateControllerData(
            RoboData.Options options = RoboData.Options.All)
        {
            SynchronizeFromController(options, true);
        }


        /// <summary>
        /// Gets the <see cref="RoboDataService"/> instance for the current controller connection.
        /// </summary>
        /// <returns>null if the ensing plug-in is not loaded; never null if the data service has been created before.</returns>
        public static RoboDataService GetSingleton()
        {
            RoboDataService rod = null;

            var proxy = MPSingletons.Controller.GetAttachedObject("IRobotService") as RobotDataServiceProxy;
            if (proxy != null)
            {
                rod = proxy.EnsureService() as RoboDataService;
            }

            return rod;
        }

        public Channel9Parser Channel9Parser => _channel9Parser;

        // ---------- CONTROLLER EVENT HANDLERS ---------
        private void OnController_ConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            // Any transition into or out of the connected state makes the cached data unusable.
            // Resetting the options forces the next synchronize to read everything again.
            if (e.NewState < ConnectionState.Connected
                || e.OldState < ConnectionState.Connected)
            {
                _channel9Parser.Clear();

                OptionsFetched = RoboData.Options.None;
            }
        }

        public static bool ReadRPS2EnabledState()
        {
            bool enabled = false;

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                CancelableOperation.Progress.LogMessage(
                    SharedLibrary.Properties.Localizable.StrReading_0_,
                    "RPS_KERNEL_V2");

                string s;
                int i;
                // The variable counts as enabled only when the read succeeds and returns a nonzero
                // integer. A failed read or unparsable text counts as disabled.
                enabled = SystemVariable.ExecuteGet(MPSingletons.Controller.CommandQueue, "RPS_KERNEL_V2", out s, oc) 
                          && int.TryParse(s, out i) && i != 0;
            }, new SimpleCommunicationsContext());

            return enabled;
        }

        private void OnController_ConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            // Reads the flag again only on an actual transition from disconnected to connected.
            // A change to a disconnected state clears it; connected to connected keeps it.
            if (e.NewState >= ConnectionState.Connected
                && e.OldState < ConnectionState.Connected)
            {
                IsRPS2_Enabled = ReadRPS2EnabledState();
            }
            else if (e.NewState < ConnectionState.Connected)
            {
                IsRPS2_Enabled = false;
            }
        }


        // --------------- METHODS ----------------
        /// <summary>
        /// Fetches any missing data and synchronizes.
        /// </summary>
        /// <remarks>
        /// Called when the RPS2 page is shown.
        /// RPS2 data can be quite big, thus we do not fetch everything during connect.
        /// Instead we lazily fetch it on request.
        /// </remarks>
        public void SynchronizeFromController()
        {
            if (_optionsFetched != RoboData.Options.All)
            {
                SynchronizeFromController(RoboData.Options.All, false);
            }
        }


        /// <summary>
        /// Marks the specified parts of the data in <see cref="ControllerData"/> invalid.
        /// </summary>
        /// <param name="members">The option set to invalidate.</param>
        /// <remarks>
        /// This was created due to a specific problem with the RPS wizard
        /// where the robot name is changed but the tool name is kept. However kernel V2
        /// generates an automatic tool name and thus we need to invalidate it to load the new one.
        /// In other souations for perf reasons we do not need to invoke a complete data refresh.
        /// </remarks>
        public void InvalidateData(RoboData.Options members)
        {
            // NOTE: This method was implemented to fix a problem with the RPS wizard not correctly generating 
            // new tool name after a manual rename, preserving the AutoGen tool name.
            OptionsFetched &= ~members;
        }


        /// <summary>
        /// Ensurees the <see cref="ControllerData"/> to be filled and fresh from the controller.
        /// </summary>
        /// <param name="members">New options beeing set.</param>
        /// <param name="reinitialize">if set to <c>true</c> indicates that all data must be read; otherwise only missing data is loaded.</param>
        public void SynchronizeFromController(
            RoboData.Options members,
            bool reinitialize)
        {
            RoboData.Options optsToFetch = members;

            // Only fetch that part of the data that is not already fetched.
            if (!reinitialize)
            {
                // Skips the parts already cached, so with reinitialize false only the missing
                // options are fetched. For example, if Robots is cached and All is requested, only
                // the rest is read.
                optsToFetch &= ~_optionsFetched;
            }

            if (optsToFetch == RoboData.Options.None)
            {
                // No work to do!
                return;
            }

            RoboDataProvider.combined_data controllerData;

            // The controller is asked for every member in members, even when only a subset is
            // missing, but only optsToFetch is copied into the local data below.
            RoboDataProvider.ReadControllerData(members, out controllerData);

            // Holds off robot selection updates while the data is being rebuilt, so property
            // changes fired during the copy do not reselect a robot half way through. The
            // selection is recomputed once, when the locker is disposed.
            using (new RobotSelectionUpdateLocker(this))
            {
                _controllerData.InitFromControllerData(optsToFetch, ref controllerData);
            }

            // Marked as fetched only after the copy succeeds. If the read throws, the flags stay
            // as they were and the next call tries again.
            OptionsFetched |= optsToFetch;
        }

        public string GetIOLineUsage(int line, RoboData.RuntimeRobotDef editRobot)
        {
            var sb = new System.Text.StringBuilder(8);

            foreach (var r in ControllerData.Robots)
            {
                var rr = r;
                // Uses the robot being edited in place of its stored copy, so input usage reflects
                // changes that have not been saved yet.
                if (editRobot != null
                    && r.Index == editRobot.Index)
                {
                    rr = editRobot;
                }

                foreach (var ax in rr.Axes)
                {
                    // An axis whose forward and reverse jog both use this line is listed twice.
                    if (line == ax.FwdJog.Input)
                    {
                        sb.Append(ax.MCAxis);
                        sb.Append(',');
                    }

                    if (line == ax.RevJog.Input)
                    {
                        sb.Append(ax.MCAxis);
                        sb.Append(',');
                    }
                }
            }

            // Removes the trailing separator. For axes 3 and 5 the result is "3,5", and an empty
            // string means the line is unused.
            if (sb.Length > 0 && sb[sb.Length - 1] == ',')
            {
                sb.Length -= 1;
            }

            return sb.ToString();
        }

        public void UpdateRobotSelectionAndFlags()
        {
            // The lock is held while a locker is active. The disposal of the last locker performs
            // the deferred update.
            if (_lockRobotSelectionUpdate != 0)
            {
                return;
            }

            var wasRobot = _selectedRobot;
            if (wasRobot != null)
            {
                // After a data reload the selection may point to an object that is no longer in
                // the array. It is replaced by the robot with the same index.
                if (!_controllerData.Robots.Contains(wasRobot))
                {
                    wasRobot = _controllerData.Robots[wasRobot.Index];
                }

                // A selected robot that is no longer defined falls back to the first defined
                // robot, or to null when there is none.
                if (!wasRobot.IsDefined)
                {
                    wasRobot = null;
                }
            }

            if (wasRobot == null)
            {
                wasRobot = _controllerData.Robots.FirstOrDefault(r => r.IsDefined);
            }

            SelectedRobot = wasRobot;

            NotifyPropertyChanged("HasMultipleRobotsAvailable");
            NotifyPropertyChanged("HasRobotsAvailable");
        }

        internal int IsObjectFrameActive(int frameID)
        {
            // Returns the index of the first robot using the frame, or -1 when none does.
            foreach (var robot in ControllerData.Robots)
            {
                if (robot.DynamicData.ActiveObjectFrameId == frameID)
                {
                    return robot.Index;
                }
            }

            return -1;
        }

        internal int IsRobotFrameActive(int frameID)
        {
            foreach (var robot in ControllerData.Robots)
            {
                if (robot.DynamicData.ActiveRobotFrameId == frameID)
                {
                    return robot.Index;
                }
            }

            return -1;
        }
        internal int IsRobotToolActive(int toolID)
        {
            foreach (var robot in ControllerData.Robots)
            {
                if (robot.DynamicData.ActiveToolId == toolID)
                {
                    return robot.Index;
                }
            }

            return -1;
        }
        private class RobotSelectionUpdateLocker : IDisposable
        {
            private RoboDataService _container;

            public RobotSelectionUpdateLocker(RoboDataService container)
            {
                _container = container;

                // Counted, so nested lockers are allowed and the lock ends only when the outermost
                // one is released.
                Interlocked.Increment(ref container._lockRobotSelectionUpdate);
            }

            void IDisposable.Dispose()
            {
                RoboDataService container = _container;
                // Clearing the reference makes a second Dispose a no-op, which keeps the counter
                // balanced.
                _container = null;

                if (container != null)
                {
                    Interlocked.Decrement(ref container._lockRobotSelectionUpdate);

                    // Runs on every dispose. It returns at once while an outer locker still holds
                    // the count.
                    container.UpdateRobotSelectionAndFlags();
                }
            }
        }

        private class SelectRobotLocker : IDisposable
        {
            private RoboDataService _container;

            public SelectRobotLocker(RoboDataService container)
            {
                _container = container;

                // Notifies only on the first lock and, in Dispose, on the last release, so
                // AllowSelectRobot is raised once per transition.
                if (Interlocked.Increment(ref container._lockRobotSelect) == 1)
                {
                    _container.NotifyPropertyChanged("AllowSelectRobot");
                }
            }

            void IDisposable.Dispose()
            {
                var container = _container;
                _container = null;

                if (container != null 
                    && Interlocked.Decrement(ref container._lockRobotSelect) == 0)
                {
                    container.NotifyPropertyChanged("AllowSelectRobot");
                }
            }
        }

        /// <summary>
        /// Checks whether any of the AXISn_MTYPE sysvars signal non-stationary axis.
        /// </summary>
        /// <param name="cc">communications context.</param>
        /// <returns>true if no movements; false to abort an operation.</returns>
        /// <exception cref="ApplicationException">In general context communication serror.</exception>
        public bool EnsureNoRobotMovement(ICommunicationsContext cc = null)
        {
            return EnsureNoRobotMovement(ControllerData, cc);
        }


        /// <summary>
        /// Checks whether any of the AXISn_MTYPE sysvars signal non-stationary axis.
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="cc">communications context.</param>
        /// <returns>true if no movements; false in UI context if the user is given the choice to abort the operation.</returns>
        /// <exception cref="ApplicationException">In general context communication serror.</exception>
        public static bool EnsureNoRobotMovement(
            RoboData data, 
            ICommunicationsContext cc)
        {
            bool foundMov;

            // Without a context, the check reruns itself in a background operation with a new
            // context and returns that result.
            if (cc == null)
            {
                return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, bool>(oc => EnsureNoRobotMovement(data, oc),
                                                                      new SimpleCommunicationsContext());
            }

            CommandQueue commandQueue = MPSingletons.CommandQueue;

            foundMov = false;
            foreach (var ri in data.Robots)
            {
                if (!ri.IsDefined)
                {
                    continue;
                }

                bool asked = false;
                foreach (int i in ri.AxisNumbers)
                {
                    string ss;

                    if (!AxisManipulate.ExecuteGet(commandQueue, "MTYPE", i, out ss, cc))
                    {
                        throw new ApplicationException(cc.Error.ErrorString);
                    }

                    // An MTYPE of "0" means the axis is not moving.
                    if (ss == "0")
                    {
                        continue;
                    }

                    // The warning is shown at most once per robot. Here it always returns false,
                    // so the whole check aborts with false when an axis is moving.
                    if (!asked)
                    {
                        var ask = CancelableOperation.ExecuteWithResultInUIContext(oc =>
                        {
                            // Not currently jogging, tell the user to stop the motion.
                            MPMessageBox.Show(MPMessageBox.Outlook.Warning, null, 
                                Localizable.StrStopMotion,
                                Localizable.StrStopMotionOperation);

                            return false;
                        });

                        if (!ask)
                        {
                            return ask;
                        }

                        asked = true;
                    }

                    // Jog moves are stopped axis by axis. Any other move type marks a movement and
                    // ends both loops.
                    if (ss == "FWD_JOG" || ss == "REV_JOG")
                    {
                        if (!RoboDataProvider.StopJoggingCommand.Execute(commandQueue, i, cc))
                        {
                            throw new ApplicationException(cc.Error.ErrorString);
                        }
                    }
                    else
                    {
                        foundMov = true;
                        break;
                    }
                }
                if (foundMov)
                {
                    break;
                }
            }

            // Any move other than a jog cancels the moves on the controller with a single rapid
            // stop.
            if (foundMov)
            {
                if (!RAPIDSTOP.Execute(commandQueue, RAPIDSTOP.Mode_t.CancelMove, cc))
                {
                    throw new ApplicationException(cc.Error.ErrorString);
                }
            }

            return true;
        }


        public List<RoboPreset> PredefinedRobotTemplates
        {
            get
            {
                if (_predefinedRobotTemplates == null)
                {
                    // Loaded on first access and cached. Presets added to the folder later are not
                    // seen by this instance.
                    _predefinedRobotTemplates = RoboPreset.EnumPresets(RoboPreset.DefaultPresetsFolder, "*.predrobo");
                }

                return _predefinedRobotTemplates;
            }
        }

        public RoboPreset FindRobotTemplate(string modelRefId)
        {
            if (modelRefId == null)
            {
                return null;
            }

            return PredefinedRobotTemplates.FirstOrDefault(
                    x => modelRefId.Equals(x.ModelRef, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class RobotDataServiceProxy : IRobotService, IDisposable
    {
        private IRobotService _service;
        private readonly IController _controller;


        bool IRobotService.IsSynchronized
        {
            get
            {
                EnsureService();

                return _service.IsSynchronized;
            }
        }

        void IRobotService.Synchronize()
        {
            EnsureService();

            _service.Synchronize();
        }

        bool IRobotService.EnsureSynchronized()
        {
            EnsureService();

            return _service.EnsureSynchronized();
        }

        int IRobotService.RobotCount
        {
            get
            {
                EnsureService();

                return _service.RobotCount;
            }
        }

        int[] IRobotService.GetRobotAxes(int index)
        {
            EnsureService();

            return _service.GetRobotAxes(index);
        }

        RobotDefinitionData[] IRobotService.GetRobots()
        {
            EnsureService();

            return _service.GetRobots();
        }

        string IRobotService.RobotDefinitionsProjectItemName
        {
            get
            {
                EnsureService();

                return _service.RobotDefinitionsProjectItemName;
            }
        }


        public RobotDataServiceProxy(IController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            _controller = controller;
        }


        // --------- METHODS ----------
        public object EnsureService()
        {
            // The service is created on first use, which also subscribes it to controller events.
            // Dispose releases it, and the next call creates a new one.
            if (_service == null)
            {
                RoboDataService rds = new RoboDataService(_controller);
                _service = rds;
            }

            return _service;
        }

        public void Dispose()
        {
            if (_service != null)
            {
                ((IDisposable)_service).Dispose();
                _service = null;
            }
        }
    }

    internal class RobotDefToNameConverter : IMultiValueConverter
    {
        // ------------- FIELDS --------------

        public static RobotDefToNameConverter Instance = new RobotDefToNameConverter();


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects exactly two values, the name and the robot type. Otherwise the binding is
            // left unset.
            if (values == null || values.Length != 2)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            
            return Convert(values[0] as string, (CommunicationsLibrary.robo_data.RobotType)values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        
        public static string Convert(string currentName, CommunicationsLibrary.robo_data.RobotType robotType)
        {
            var s = currentName;
            // A stored name is always kept. An empty name falls back to a localized default looked
            // up by robot type prefix, and an undefined type keeps the empty name.
            if (string.IsNullOrEmpty(currentName)
                && robotType != CommunicationsLibrary.robo_data.RobotType.None)
            {
                string key = NewRobotWindow.EnumRobotTypePrefix + robotType.ToString();
                s = Localizable.ResourceManager.GetString(key);
            }

            return s;
        }
    }
}
