/*
 * Drives one MS-Bus master module on a controller by starting, stopping or querying the network
 * through MS_BUS commands, keeping the bus state in MasterState, collecting errors, and publishing
 * the discovered devices as Children for the diagram and list views. Children and error-list
 * changes go through the WPF dispatcher. Async controller messages update the state or the errors,
 * and after the first initialization they queue a re-initialization on a private action helper.
 * SyncUpdateCore polls the state and error counters, and SetNewState changes the network state on
 * a cancelable worker thread and then re-initializes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Jalvador.PlugIns.JalraZo
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using CommunicationsLibrary;
    using static CommunicationsLibrary.MS_BUS;
    using SharedLibrary;

    class MSBusModuleControl : ControllerModuleControlBase<MSBusDeviceBase, IIntelligentAxis>
    {
        /// <summary>
        /// Diagram wiring style for MS-Bus links, using the TE_IN and TE_OUT connector names, and
        /// registered by each instance in the constructor.
        /// </summary>
        public static DiagramWiringAdorner.InterconnectionInfo iiMSBus = new DiagramWiringAdorner.InterconnectionInfo(DiagramWiringAdorner.WiringOptions.NoBreakerCircle, "TE_IN", "TE_OUT", Color.FromRgb(60, 102, 155));

        State_e? _masterState = (State_e?)null;

        /// <summary>
        /// Null means unknown, either before the first query or after a failed ExecuteGetBusState,
        /// and it makes UpdateMasterState poll on its next call.
        /// </summary>
        public State_e? MasterState
        {
            get { return _masterState; }
            set
            {
                if (_masterState != value)
                {
                    _masterState = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Matches '%[MSBUS &lt;slot&gt;, STATE &lt;n&gt;]' or '%[MSBUS &lt;slot&gt;,
        /// ERROR|WARNING] &lt;text&gt;' anywhere in a message. For example, '%[MSBUS 2, WARNING]
        /// cable' gives slot 2, type WARNING and message 'cable'. The empty last alternative lets a
        /// bare '%[MSBUS 2, ' match with an empty type, which the handler's switch ignores.
        /// </summary>
        static Regex s_regexMSBusChannel9Message = new Regex(@"%\[MSBUS\s+(?<slot>\d+)\s*,\s+(?:(?<type>STATE)\s+(?<state>\d+)\]|(?<type>WARNING|ERROR)\]\s+(?<message>.+)|)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// When true, the controller pushes state changes, so UpdateMasterState can skip polling
        /// once a state is known.
        /// </summary>
        bool _channel9Notifications = false;
        bool _MS_BUS_supported = false;
        /// <summary>
        /// A network error is raised only when a downloaded snapshot differs from this one.
        /// ClearErrors resets it to 0 so the current snapshot is reported again.
        /// </summary>
        uint _lastErrorSnapshot = 0;
        string _lastMSBusError;
        SystemError _lastSystemError;
        /// <summary>
        /// Set at the end of every InitializeCore, even one that throws, and DeferredInitialize
        /// queues nothing before then.
        /// </summary>
        bool _initializedOnce;
        
        public MSBusModuleControl(ControllerModule module)
            : base(module)
        {
            // Started here so DeferredInitialize can queue work from the async message handler.
            // DisposeCore clears pending actions and stops it.
            _asyncInitHandler = new AsyncActionHelper();
            _errorListLock = new object();
            _asyncInitHandler.Start();
            module.Controller.AsyncMessage += OnControllerAsyncMessage;
            // Read once per instance. Without MS_BUS_Supported, every UpdateErrorInfo call raises
            // an unsupported-firmware error.
            _MS_BUS_supported = (module.Controller).SupportsFeature("MS_BUS_Supported");
            _channel9Notifications = module.Controller.SupportsFeature("MS_BUS_Async_Messages");

            AddInterconnectionInfo(iiMSBus);
        }

        AsyncActionHelper _asyncInitHandler;
        object _errorListLock;

        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            try
            {
                // Removing and then adding keeps exactly one subscription, whether or not the
                // constructor's subscription is still attached.
                Module.Controller.AsyncMessage -= OnControllerAsyncMessage;
                Module.Controller.AsyncMessage += OnControllerAsyncMessage;

                childrenNeedInit = false;

                IController controller = Module.Controller;

                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

                // Children and errors are UI-bound, so they are reset on the dispatcher, and old
                // devices disappear before the network is queried.
                dispatcher.ExecuteInUIContext(() =>
                {
                    Children = null;
                    ClearErrors(force);
                });

                IEnumerable<DeviceInfo_t> devices = null;
                // A remote initialization restarts the network, and a failed stop is recorded but
                // the start is still attempted and returns the device list. A local one only reads
                // the network, logging failures without adding them to the error list.
                if (remote)
                {
                    if (!MS_BUS.ExecuteStopNetwork(controller.CommandQueue, Module.Slot, context))
                    {
                        UpdateErrorList(context.Error.ErrorString);
                        Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                    }
                    if (!MS_BUS.ExecuteStartNetwork(controller.CommandQueue, Module.Slot, out devices, context))
                    {
                        UpdateErrorList(context.Error.ErrorString);
                        Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                    }
                    // Refresh IOLines now that we know all addresses
                    controller.UpdateIOLines(context);
                }
                else
                {
                    if (!MS_BUS.ExecutePrintNetwork(controller.CommandQueue, Module.Slot, out devices, context))
                    {
                        Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                    }
                }
                // Full updates force a state query and an error download regardless of
                // notification support or the MS_Bus flag.
                UpdateMasterState(fullUpdate: true, context: context);
                UpdateErrorInfo(fullUpdate: true, context: context);

                dispatcher.ExecuteInUIContext(() =>
                {
                    if (devices != null)
                    {
                        var deviceList = new List<MSBusDeviceBase>(devices.Count());
                        foreach (var deviceInfo in devices)
                        {
                            MSBusDeviceOnController device = new MSBusDeviceOnController(this, deviceInfo);
                            device.InitDataAndImages();
                            deviceList.Add(device);
                        }
                        Children = deviceList;
                    }
                });
            }
            finally
            {
                _initializedOnce = true;
            }

            // Returns true even when the MS_BUS commands failed, because those failures are
            // reported through the error list and the log.
            return true;
        }

        protected override void DisposeCore()
        {
            // Stops messages from reaching a disposed control and discards queued
            // re-initializations before stopping the helper.
            Module.Controller.AsyncMessage -= OnControllerAsyncMessage;
            if (_asyncInitHandler != null)
            {
                _asyncInitHandler.ClearActionList();
                _asyncInitHandler.Stop();
                _asyncInitHandler = null;
            }
            base.DisposeCore();
        }

        void OnControllerAsyncMessage(IController sender, string eventMsg)
        {
            // Messages that don't match, or that address another slot, are ignored.
            Match match = s_regexMSBusChannel9Message.Match(eventMsg);
            if (match.Success)
            {
                GroupCollection groups = match.Groups;
                int slot = int.Parse(groups["slot"].Value);

                // Is the message meant for our module?
                if (slot != Module.Slot)
                    return; // No, we're done

                switch (groups["type"].Value)
                {
                    case "STATE":
                        int state = int.Parse(groups["state"].Value);
                        // Known numbers map to their enum member. Any other number is stored as
                        // (State_e)(-1) and logged, so MasterState is not null and
                        // UpdateMasterState doesn't treat the state as unknown.
                        switch (state)
                        {
                            case (int)State_e.Stopped:
                                MasterState = State_e.Stopped;
                                break;
                            case (int)State_e.Operational:
                                MasterState = State_e.Operational;
                                break;
                            case (int)State_e.Configuring:
                                MasterState = State_e.Configuring;
                                break;
                            case (int)State_e.Reset:
                                MasterState = State_e.Reset;
                                break;
                            default:
                                MasterState = (State_e)(-1);
                                Logger.LogMessage(LogMessageType.Error, string.Format(Properties.Localizable.StrUnknownMS_BusState_0_Reported, state));
                                break;
                        }
                        // Every state notification triggers a deferred re-initialization so the
                        // device list follows the bus.
                        DeferredInitialize();
                        return;
                    case "WARNING":
                    case "ERROR":
                        string message = groups["message"].Value;
                        // Each warning or error goes both to the module's error list with its
                        // severity and to the log tagged with the slot.
                        UpdateErrorList(message, messageType: groups["type"].Value == "ERROR" ? LogMessageType.Error : LogMessageType.Warning);
                        Logger.LogMessage(groups["type"].Value == "ERROR" ? LogMessageType.Error : LogMessageType.Warning, $"MS-Bus slot {slot} - {message}");
                        break;
                }
            }
        }

        void DeferredInitialize()
        {
            // Nothing is queued before the first InitializeCore finishes or while IsInitialized is
            // null, which SetNewState sets during a change that it follows with its own
            // Initialize.
            if (IsInitialized != null && _initializedOnce)
            {
                // The queued action re-initializes locally, reading the network without restarting
                // it, and it logs exceptions instead of letting them escape the helper.
                _asyncInitHandler.AddAction(context =>
                {
                    try
                    {
                        Initialize(force: false, remote: false, context: context);
                    }
                    catch (Exception exc)
                    {
                        Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                    }
                });
            }
        }

        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            // While IsInitialized is null, only full updates are processed.
            if (IsInitialized == null && fullUpdate == false)
                return;

            // Update ControllerModule info
            base.SyncUpdateCore(fullUpdate, context);

            UpdateMasterState(fullUpdate: fullUpdate, context: context);

            UpdateErrorInfo(fullUpdate: fullUpdate, context: context);
        }

        public override void ClearErrors(bool force)
        {
            _lastErrorSnapshot = 0;
            base.ClearErrors(force);
        }

        void UpdateErrorList(
            string newEtherCatError,
            string details = null,
            LogMessageType messageType = LogMessageType.Error)
        {
            // Locked because InitializeCore and the async message handler both read and write the
            // remembered error state.
            lock (_errorListLock)
            {
                // Only a changed text is raised. A null or empty text raises nothing but resets
                // the memory, so a later repeat of the same error is reported again.
                if (newEtherCatError != _lastMSBusError)
                {
                    _lastMSBusError = newEtherCatError;
                    if (!string.IsNullOrEmpty(newEtherCatError))
                    {
                        RaiseError($"SLOT({Module.Slot})", newEtherCatError, details, messageType);
                    }
                }

                // Each slot owns one bit of UnitError, so slot 3 gives mask 1U << 3 = 8. The unit
                // flags of SystemError are raised one per flag, and only when the set differs from
                // the last one reported.
                uint module_mask = 1U << (Math.Abs(Module.Slot));
                if ((Module.Controller.SysVars.UnitError & module_mask) == module_mask)
                {
                    SystemError flags = Module.Controller.SysVars.SystemError & SystemError.Unit_Mask;
                    if (flags != _lastSystemError)
                    {
                        _lastSystemError = flags;
                        if (_lastSystemError != SystemError.None)
                        {
                            foreach (var flag in SystemErrorInfoProvider.Flag.GetMultiple((uint)_lastSystemError))
                            {
                                RaiseError("UNIT", flag.Name, flag.Description);
                            }
                        }
                    }
                }
                else
                {
                    _lastSystemError = SystemError.None;
                }

                // The error log is cleared once neither an MS-Bus text nor any unit flags remain.
                if(_lastSystemError == SystemError.None && string.IsNullOrEmpty(_lastMSBusError))
                    ClearErrorLog();
            }
        }

        void UpdateErrorInfo(bool fullUpdate, ICommunicationsContext context)
        {
            if (!_MS_BUS_supported)
            {
                RaiseError("MS-Bus", Properties.Localizable.StrUnsupportedMCF_wVersion, Properties.Localizable.StrUpdateMCF_wVersionTo2_0337OrAbove);
            }

            // Counters are downloaded on full updates or when SystemError has the MS_Bus flag. A
            // failing ExecutePrintErrors raises nothing and keeps the snapshot.
            bool downloadErrorInfo = fullUpdate || Module.Controller.SysVars.SystemError.HasFlag(SystemError.MS_Bus);
            if (downloadErrorInfo)
            {
                ErrorInfo_t errorInfo = default(ErrorInfo_t);
                if (MS_BUS.ExecutePrintErrors(Module.Controller.CommandQueue, Module.Slot, out errorInfo, context))
                {
                    if (_lastErrorSnapshot != errorInfo.ErrorSnapshot)
                    {
                        _lastErrorSnapshot = errorInfo.ErrorSnapshot;
                        RaiseError("MS-Bus", Properties.Localizable.StrNetworkError, ConstructErrorDetails(ref errorInfo));
                    }
                }
            }
        }

        /// <summary>
        /// With CRC and Timeout set, ErrorCount 2 and TotalErrorCount 5, this returns 'Flags:
        /// CRC,Timeout, Count: 2, Total: 5'. With no flags set, the flag list is empty.
        /// </summary>
        static string ConstructErrorDetails(ref ErrorInfo_t ei)
        {
            StringBuilder sb = new StringBuilder(128);
            sb.Append("Flags: ");
            int sexyButtonsCount = 0;

            foreach (var flagIndicator in new[]
            {
                new { Flag = ei.CRCError,     Text = "CRC"},
                new { Flag = ei.FrameError,   Text = "Frame"},
                new { Flag = ei.BreakError,   Text = "Break"},
                new { Flag = ei.TimeoutError, Text = "Timeout"}
            })
            {
                if (flagIndicator.Flag)
                {
                    // sexyButtonsCount counts the names already written, so commas go only between
                    // names.
                    if (sexyButtonsCount > 0)
                        sb.Append(',');
                    sb.Append(flagIndicator.Text);
                    sexyButtonsCount += 1;
                }
            }
            sb.Append(string.Format(", Count: {0}, Total: {1}", ei.ErrorCount, ei.TotalErrorCount));
            return sb.ToString();
        }

        void UpdateMasterState(bool fullUpdate, ICommunicationsContext context)
        {
            // Between full updates, a known state is left to notifications when the controller
            // sends them.
            if (fullUpdate || MasterState == null || _channel9Notifications == false)
            {
                State_e newState = default(State_e);
                if (MS_BUS.ExecuteGetBusState(Module.Controller.CommandQueue, Module.Slot, out newState, context))
                {
                    MasterState = newState;
                }
                else
                {
                    MasterState = null;
                }
            }
        }

        public void SetNewState(State_e newState)
        {
            if (newState == MasterState)
                return;

            // Runs on a cancelable worker with progress logging. IsInitialized is null while the
            // command runs and false if the command fails, and the exception is then rethrown with
            // its original stack.
            CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
            {
                CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.StrChangingMSBusNetworkStateTo_0_, MSBusStateConverter.StateToString(newState)));
                bool enableDiagnostics = IsDiagnosticsEnabled;
                IsInitialized = null;
                try
                {
                    // Only Stopped and Configuring are supported, and the start command's device
                    // list is discarded because Initialize rebuilds the devices.
                    switch (newState)
                    {
                        case State_e.Stopped:
                            if (!MS_BUS.ExecuteStopNetwork(Module.Controller.CommandQueue, Module.Slot, oc))
                                throw new ApplicationException(oc.ErrorStringOrCancelReason());
                            break;
                        case State_e.Configuring:
                            IEnumerable<DeviceInfo_t> devices;
                            if (!MS_BUS.ExecuteStartNetwork(Module.Controller.CommandQueue, Module.Slot, out devices, oc))
                                throw new ApplicationException(oc.ErrorStringOrCancelReason());
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
                catch (Exception e)
                {
                    IsInitialized = false;
                    throw e.PreserveStack();
                }

                // After a stop, the module re-initializes locally, because a remote init would
                // stop and then start the network again. Otherwise it re-initializes remotely. The
                // diagnostics flag captured before the change is restored afterwards.
                Initialize(force: false, remote: newState != State_e.Stopped, context: oc);
                IsDiagnosticsEnabled = enableDiagnostics;
            }, new SimpleCommunicationsContext(), 0);
        }

        public override bool CanModifySTARTUP
        {
            get { return false; }
        }

        public override string RestartActionDisplayName
        {
            get { return SharedLibrary.Properties.Localizable.StrReInitializeDevices; }
        }

        public override string RestartInActionText
        {
            get { return SharedLibrary.Properties.Localizable.StrInitializingDevices___; }
        }

        /// <summary>
        /// Pairs the MS-Bus diagram with one device list that follows Children.
        /// </summary>
        public override IntelligentDeviceModuleViewModel CreateViewModel()
        {
            return new IntelligentDeviceModuleViewModel(
                control: this,
                diagramViewModel: new MSBusDiagramViewModel(this),
                listViewModels: new[] { new MSBusDevicesOnControllerListViewModel(this) }, buttonsBarModel: null
            );
        }
    }
}
