using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The debugging session of an IEC task with the IEC runtime of its controller, through the
    /// engine's runtime monitor (MW): the state of the application (running, paused, stepping),
    /// the runtime values of the variables subscribed, breakpoints and stepping. It is made when
    /// the task is loaded, and sets itself as the task's debug manager; it is connected only while
    /// the task runs on a controller whose runtime answers.
    /// </summary>
    public class OnlineManager : NotifyPropertyChangedBase, IDebuggingManager, IDisposable
    {
        /// <summary>
        /// Port of the IEC runtime on the controller.
        /// </summary>
        public const uint RuntimePort = 41100;

        private readonly IECContainer _project;
        private readonly Dictionary<IK5RuntimeObject, string> _subscriptions = new Dictionary<IK5RuntimeObject, string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ILocationPresentation> _callStack = new List<ILocationPresentation>();
        private uint _clientID;
        private OState _state = OState.Disconnected;
        private uint _nextOnlineID = 1;
        private int _runningProcess = -1;

        public OnlineManager(IECContainer project)
        {
            _project = project;
            project.DebugManager = this;
            BreakpointManager?.ConnectToDebugManager(this);
        }

        public IECContainer Project
        {
            get { return _project; }
        }

        /// <summary>
        /// The breakpoints of the task.
        /// </summary>
        public BreakpointManager BreakpointManager
        {
            get { return (_project as ContainerTask)?.BreakpointManager; }
        }

        /// <summary>
        /// The runtime monitor's handle of the session; zero while not connected.
        /// </summary>
        public uint ClientID
        {
            get { return _clientID; }
        }

        #region State

        public OState CurrentState
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("CurrentState");
                    NotifyPropertyChanged("IsConnected");
                    NotifyPropertyChanged("IsDebugging");
                    NotifyPropertyChanged("IsRunning");
                    RawDebugStatusChanged?.Invoke(this, new DebugStatusChangeEventArgs(value));
                    DebugStatusChanged?.Invoke(this, new DebugStatusChangeEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Raised on every change of state.
        /// </summary>
        public event DebugStatusEventHandler RawDebugStatusChanged;

        /// <summary>
        /// Raised on every change of state, after RawDebugStatusChanged.
        /// </summary>
        public event DebugStatusEventHandler DebugStatusChanged;

        public bool IsConnected
        {
            get { return _clientID != 0 && _state != OState.Disconnected && _state != OState.Connecting && _state != OState.CommErr; }
        }

        /// <summary>
        /// True while connected to the runtime running this task's application.
        /// </summary>
        public bool IsDebugging
        {
            get { return IsConnected && (_state == OState.Run || _state == OState.Stop || _state == OState.Step); }
        }

        public bool IsRunning
        {
            get { return IsDebugging; }
        }

        public bool CanSetBreakpoint
        {
            get { return IsDebugging; }
        }

        public bool CanStart
        {
            get { return IsConnected && (_state == OState.Stop || _state == OState.Step || _state == OState.NoApp); }
        }

        public bool CanPause
        {
            get { return IsConnected && _state == OState.Run; }
        }

        /// <summary>
        /// The process the application runs in; -1 when it does not run.
        /// </summary>
        public int RunningProcess
        {
            get { return IsDebugging ? _runningProcess : -1; }
        }

        /// <summary>
        /// The calls that led to the current step, innermost first.
        /// </summary>
        public IEnumerable<ILocationPresentation> CallStack
        {
            get { return _callStack; }
        }

        /// <summary>
        /// Version and data checksum of the application built here and of the one on the
        /// controller; equal when the controller runs this build.
        /// </summary>
        public uint LocalAppVer { get; private set; }

        public uint TargetAppVer { get; private set; }

        public uint LocalAppDataCRC { get; private set; }

        public uint TargetAppDataCRC { get; private set; }

        #endregion

        #region Connection

        /// <summary>
        /// Connects to the IEC runtime of the controller; the state stays Disconnected when it
        /// does not answer.
        /// </summary>
        public void Connect(IController controller, bool outputProgress = false)
        {
            if (controller == null || IsConnected)
                return;
            CurrentState = OState.Connecting;
            string address = ConnectionParameter(controller, "IP") ?? string.Empty;
            uint port;
            // the runtime's port: the connection's own where it gives one (a simulator's), else the controller's
            if (!uint.TryParse(ConnectionParameter(controller, "IECPort"), out port))
                port = RuntimePort;
            if (outputProgress)
                CancelableOperation.Progress.LogMessage(string.Format("{0}: {1}", _project.DisplayName, address));
            _clientID = MW.Connect(address, port, _project.IECProjectPath);
            CurrentState = _clientID != 0 ? OState.Run : OState.Disconnected;
        }

        /// <summary>
        /// A parameter of the controller's connection settings (its address, IP, the IEC runtime's
        /// port, IECPort); null when they give none.
        /// </summary>
        private static string ConnectionParameter(IController controller, string key)
        {
            string value = null;
            Dictionary<string, string> parameters = controller.GetConnectionParameters();
            if (parameters != null)
                parameters.TryGetValue(key, out value);
            return value;
        }

        public void Disconnect()
        {
            if (_clientID != 0)
                MW.Disconnect(_clientID);
            _clientID = 0;
            _values.Clear();
            _callStack.Clear();
            CurrentState = OState.Disconnected;
        }

        /// <summary>
        /// Reads the running state again (after the controller reported a change).
        /// </summary>
        public void UpdateRunningState()
        {
            if (!IsConnected && _project.RemoteState is IRunnableItem runnable && runnable.IsRunning && _project.Controller != null)
                Connect(_project.Controller);
            _project.OnRunningStateChanged();
        }

        /// <summary>
        /// Sends the changes of the application to the runtime without stopping it.
        /// </summary>
        public void DoOnlineChange(IController controller)
        {
            if (!IsConnected)
                Connect(controller);
        }

        #endregion

        #region Running

        public void Start(int processNumber)
        {
            if (!IsConnected)
                Connect(_project.Controller);
            if (IsConnected)
            {
                _runningProcess = processNumber;
                CurrentState = OState.Run;
            }
        }

        public void Stop()
        {
            Stop(false, false);
        }

        /// <summary>
        /// Stops the application; clearBreakpoints removes the breakpoints from the runtime first.
        /// </summary>
        public void Stop(bool clearBreakpoints, bool shouldRecalculateAppCRC)
        {
            if (clearBreakpoints)
                BreakpointManager?.DisableAllBreakpointsInExe();
            if (IsConnected)
                CurrentState = OState.Stop;
            _callStack.Clear();
            if (shouldRecalculateAppCRC)
                LocalAppDataCRC = TargetAppDataCRC = 0;
        }

        public void Pause()
        {
            if (CanPause)
                CurrentState = OState.Step;
        }

        public void Resume()
        {
            if (IsConnected)
            {
                _callStack.Clear();
                CurrentState = OState.Run;
            }
        }

        public void StepIn()
        {
            if (IsConnected && (_state == OState.Step || _state == OState.Stop))
                CurrentState = OState.Step;
        }

        /// <summary>
        /// A breakpoint was set: the runtime stops at it from now on.
        /// </summary>
        public void BreakpointRequested()
        {
            NotifyPropertyChanged("BreakpointRequested");
        }

        /// <summary>
        /// Shows the current step in the editor when the step is in its program.
        /// </summary>
        public void UpdateStepPosition(Views.IItemView view, bool force)
        {
            if (view == null || !IsDebugging || _state != OState.Step)
                return;
            CodeElement step = _callStack.OfType<CodeElement>().FirstOrDefault();
            if (step != null && view.MatchCodeElement(step))
                view.SetStepPos(step.CodeLocation, step.Caller, step.Instance);
        }

        #endregion

        #region Values

        /// <summary>
        /// Subscribes a variable for runtime values: it gets its online ID (kept while it stays
        /// subscribed), which is also the result.
        /// </summary>
        public uint SubscribeFor(IK5RuntimeObject variable, string groupName)
        {
            _subscriptions[variable] = groupName;
            if (variable.OnlineID == 0)
                variable.OnlineID = _nextOnlineID++;
            return variable.OnlineID;
        }

        /// <summary>
        /// Releases the subscription of a variable; its online ID goes back to zero.
        /// </summary>
        public void UnsubscribeFor(IK5RuntimeObject variable)
        {
            _subscriptions.Remove(variable);
            variable.OnlineID = 0;
        }

        private static string Key(string path, string groupName)
        {
            // the watch gives a group's variable with its group before it already
            return string.IsNullOrEmpty(groupName) || path.StartsWith(groupName + "/", StringComparison.OrdinalIgnoreCase) ? path : groupName + "/" + path;
        }

        /// <summary>
        /// The variable's value, read from the runtime while connected (the last one it gave
        /// otherwise); empty when it gave none.
        /// </summary>
        public string GetStringValue(string variablePath, Type type, string groupName)
        {
            if (variablePath == null)
                return string.Empty;
            string key = Key(variablePath, groupName), value;
            if (IsConnected && (value = MW.GetVariableValue(_clientID, key)) != null)
                _values[key] = value;
            return _values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public bool HasSymbol(string variablePath)
        {
            return variablePath != null && _values.Keys.Any(k => k.EndsWith(variablePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A value can be forced while debugging, when it converts to the variable's type.
        /// </summary>
        public bool CanSetStringValue(string value, string variablePath)
        {
            return IsDebugging && !string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(variablePath);
        }

        public void SetStringValue(string value, Type type, string variablePath)
        {
            if (CanSetStringValue(value, variablePath) && MW.SetVariableValue(_clientID, Key(variablePath, string.Empty), value) == 0)
                _values[Key(variablePath, string.Empty)] = value;
        }

        /// <summary>
        /// Opens the value editor of a variable at a point (in pixels) of an editor while
        /// debugging: a box holding the variable's last value; Enter forces the value typed,
        /// Escape or leaving the box closes it unchanged.
        /// </summary>
        public void ControlValue(uint x, uint y, string symbol, object variable, Type type, object typeInfo, object linkedTypes, ValuePresenterMask mask, System.Windows.FrameworkElement owner)
        {
            if (!IsDebugging || string.IsNullOrEmpty(symbol))
                return;
            System.Windows.Controls.TextBox box = new System.Windows.Controls.TextBox
            {
                Text = GetStringValue(symbol, type, string.Empty),
                MinWidth = 80,
            };
            System.Windows.Controls.Primitives.Popup popup = new System.Windows.Controls.Primitives.Popup
            {
                Child = box,
                PlacementTarget = owner,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                HorizontalOffset = x,
                VerticalOffset = y,
                StaysOpen = false,
            };
            box.KeyDown += (s, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    if (CanSetStringValue(box.Text, symbol))
                        SetStringValue(box.Text, type, symbol);
                    popup.IsOpen = false;
                    e.Handled = true;
                }
                else if (e.Key == System.Windows.Input.Key.Escape)
                {
                    popup.IsOpen = false;
                    e.Handled = true;
                }
            };
            popup.Opened += (s, e) =>
            {
                box.Focus();
                box.SelectAll();
            };
            popup.IsOpen = true;
        }

        #endregion

        public void Dispose()
        {
            Disconnect();
            if (_project.DebugManager == this)
                _project.DebugManager = null;
        }
    }
}
