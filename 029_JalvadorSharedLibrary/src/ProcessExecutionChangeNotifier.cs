/*
 * Tells subscribers about execution-line changes for particular program/process pairs. It merges
 * two sources: the controller's ProgramStateChanged events and a background poll of the
 * controller's process list. Each subscription has a SuspendStateCheck flag. Polling runs while at
 * least one subscription is not suspended, and is stopped when every subscription is suspended or
 * none are left. Each poll compares the current processes with the previous snapshot in
 * _activeProcesses and notifies only when the line, status or module differs. The subscription map
 * is guarded by locking the dictionary itself, and the timer handle by _updateInfoLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.PROCESS;

namespace Jalvador.SharedLibrary
{
    public class ProcessExecutionChangeNotifier
    {
        #region Public Members

        /// <summary>
        /// lineNumber and module come either from a controller event or from a polled ProcessEntry;
        /// processExecuting is false for stopped processes.
        /// </summary>
        public delegate void ExecutionLineChangeHandler( object sender, int lineNumber, string module, bool processExecuting );

        public ProcessExecutionChangeNotifier( IController controler )
        {
            _controler = controler;

            _controler.ProgramStateChanged += Controler_ProgramStateChanged;
            _periodicUpdater = new PeriodicAsyncUpdater( OnUpdate );
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the same program name and process id are
        /// already subscribed, so each pair can have only one handler.
        /// </summary>
        public void SubscribeForExecutionChange( string programName, int processId, ExecutionLineChangeHandler handler )
        {
            lock ( _lineChangeSubscriptions )
            {
                _lineChangeSubscriptions.Add( GenerateKey( programName, processId ), handler );
                // Polling is started whenever a subscription arrives; StartUpdate keeps a single
                // timer that all subscriptions share.
                StartUpdate();
            }
        }

        public void UnsubscribeForExecutionChange( string programName, int processId )
        {
            lock ( _lineChangeSubscriptions )
            {
               
                // Removing the last subscription also drops the process snapshot, so the first
                // poll after a new subscription treats every process as changed and notifies.
                _lineChangeSubscriptions.Remove( GenerateKey( programName, processId ) );

                if (!_lineChangeSubscriptions.Any())
                {
                    _activeProcesses.Clear();
                    StopUpdate();
                }
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The interval handed to the periodic updater between polls.
        /// </summary>
        private const int TimeInterval = 500;

        private readonly IController _controler;
        private readonly PeriodicAsyncUpdater _periodicUpdater;
        private readonly IDictionary<ExecutionProgramInfo, ExecutionLineChangeHandler> _lineChangeSubscriptions = new Dictionary<ExecutionProgramInfo, ExecutionLineChangeHandler>();
        /// <summary>
        /// Previous poll's matched processes; the poll task replaces the list rather than editing
        /// it.
        /// </summary>
        private List<ProcessEntry> _activeProcesses = new List<ProcessEntry>();
        /// <summary>
        /// Lets OnUpdate tell whether the previous poll is still running.
        /// </summary>
        private Task _runnungTask = null;
        /// <summary>
        /// Non-null exactly while polling is active; StartUpdate and StopUpdate use it to stay
        /// idempotent.
        /// </summary>
        private IDisposable _updateInfo;
        private readonly object _updateInfoLock = new object();

        /// <summary>
        /// Dictionary key for a subscription. SuspendStateCheck is left out of Equals and
        /// GetHashCode, so it can be changed while the object sits in the dictionary.
        /// </summary>
        private class ExecutionProgramInfo
        {
            internal ExecutionProgramInfo( string programName, int processId )
            {
                ProgramName = programName;
                ProcessId = processId;
            }

            public string ProgramName { get; private set; }
            public int ProcessId { get; private set; }

            public override bool Equals( object obj )
            {
                var programInfo = obj as ExecutionProgramInfo;
                return obj != null && ( ProcessId == programInfo.ProcessId && ProgramName == programInfo.ProgramName );
            }

            public override int GetHashCode()
            {
                // Combines the values by XOR; a null program name contributes nothing, so the hash
                // is just the process id.
                int hashCode = ProcessId.GetHashCode();
                
                if (ProgramName != null)
                {
                    hashCode = hashCode ^ ProgramName.GetHashCode();
                }
                
                return hashCode;
            }

            public bool SuspendStateCheck { get; set; }
        }

        private static ExecutionProgramInfo GenerateKey( string programName, int processId )
        {
            return new ExecutionProgramInfo( programName, processId );
        }

        //────────────────────────────────────────────────────────────────────────────────
        private static bool StateIsEqual( ProcessEntry process, ProcessEntry compareTo )
        {
            // Two nulls count as equal. A null previous state against a current process, such as
            // one seen for the first time, counts as a change and leads to a notification.
            if ( ReferenceEquals( process, compareTo ) )
            {
                return true;
            }

            if ( process == null || compareTo == null )
            {
                return false;
            }

            return ( ( process.programLineNumber == compareTo.programLineNumber ) &&
                           ( process.processStatus == compareTo.processStatus ) &&
                           ( process.moduleName == compareTo.moduleName ) );

        }

        //────────────────────────────────────────────────────────────────────────────────
        private void Controler_ProgramStateChanged( ProgramStateEvent e )
        {
            // Only Released and Running count as executing; any other state marks the matching
            // subscription as suspended, which pauses its polling.
            bool executing = ( e._programState == ProgramStateEvent.State.Released ) || ( e._programState == ProgramStateEvent.State.Running );
            bool activeStatechange = !executing;

            ExecutionProgramInfo programInfo = GenerateKey( e._programName, e._processID );

            ExecutionLineChangeHandler executionProgramLineHandler = null;
            bool checkForStateChange = false;
            lock ( _lineChangeSubscriptions )
            {
                // The whole dictionary is scanned, not only the matching key, because polling must
                // continue if any subscription is still unsuspended; for example, if A stops while
                // B is not suspended, the timer stays on.
                foreach ( var subscription in _lineChangeSubscriptions )
                {
                    if ( subscription.Key.Equals(programInfo) )
                    {
                        subscription.Key.SuspendStateCheck = activeStatechange;
                        executionProgramLineHandler = subscription.Value;
                    }

                    checkForStateChange = checkForStateChange || !subscription.Key.SuspendStateCheck;
                }
            }


            if (checkForStateChange)
            {
                StartUpdate();
            }
            else
            {
                StopUpdate();
            }
          
            // The handler is called after the lock is released, so subscriber code never runs
            // while holding the subscription lock.
            if ( executionProgramLineHandler != null)
            {
                Notify( executionProgramLineHandler, e._programLine, e._programName, executing );
            }
        }

        //────────────────────────────────────────────────────────────────────────────────
        private void OnUpdate( ICommunicationsContext context )
        {
            
            // At most one poll task runs at a time; ticks that arrive while one is still running
            // are skipped.
            if ( _runnungTask == null || _runnungTask.IsCompleted )
            {
                _runnungTask = Task.Run( () =>
                {

                    List<KeyValuePair<ExecutionProgramInfo, ExecutionLineChangeHandler>> suspendedSubscriptions;

                    lock ( _lineChangeSubscriptions )
                    {

                        if ( _lineChangeSubscriptions.Count == 0 )
                        {
                            return;
                        }

                        // The unsuspended subscriptions are copied into a list so that the
                        // controller query below runs outside the lock.
                        suspendedSubscriptions = _lineChangeSubscriptions.Where( item => !item.Key.SuspendStateCheck ).ToList();
                    }

                    if ( suspendedSubscriptions.Count == 0 )
                    {
                        return;
                    }

                    // The Join keeps only processes that have a subscription, matched by program
                    // name and process number. The GroupJoin plus SelectMany with DefaultIfEmpty
                    // is a left join with the previous snapshot, so LastStatus is null for a
                    // process that was not seen in the previous poll.
                    var validChanges = _controler
                        .GetProcessList( context, ProcessEntry.ExtendedProperty.DebugInfo )
                        .Join( suspendedSubscriptions,
                            process => new { programName = process.programName, processId = process.processNumber },
                            handler => new
                            {
                                programName = handler.Key.ProgramName,
                                processId = handler.Key.ProcessId
                            },
                            (process, handler) => new
                            {
                                ActiveProcess = process,
                                Handler = handler
                            } )
                        .GroupJoin(_activeProcesses, a => new 
                            { 
                                programName = a.ActiveProcess.programName, 
                                processId = a.ActiveProcess.processNumber
                            }, 
                            prevProcessStatus => new
                            {
                                programName = prevProcessStatus.programName,
                                processId = prevProcessStatus.processNumber
                            }, (a, prevProc) => new
                            {
                                ActiveProcess = a.ActiveProcess,
                                Handler = a.Handler,
                                prevProc = prevProc
                            } )
                        .SelectMany( a => a.prevProc.DefaultIfEmpty(), ( a, lastStatus ) => new
                        {
                            ActiveProcess = a.ActiveProcess,
                            Handler = a.Handler.Value,
                            LastStatus = lastStatus,
                            
                        } ).ToList();

                    // The snapshot now holds only processes that matched an unsuspended
                    // subscription; processes of suspended subscriptions are left out.
                    _activeProcesses = validChanges.Select( item => item.ActiveProcess ).ToList();

                    lock ( _lineChangeSubscriptions )
                    {
                        foreach ( var subscription in _lineChangeSubscriptions )
                        {

                            // This match compares the process's moduleName, not programName, with
                            // the subscription's ProgramName.
                            var processInfo =  _activeProcesses.Find(item => item.processNumber == subscription.Key.ProcessId && item.moduleName == subscription.Key.ProgramName);
                            if (processInfo != null)
                            {
                                var programFinishedState = (  processInfo.processStatus == ProcessEntry.ProcessStatus.Stopped || processInfo.processStatus == ProcessEntry.ProcessStatus.Errorstopped);
                                // A Stopped or Errorstopped process suspends polling; a process
                                // still running keeps it enabled.
                                subscription.Key.SuspendStateCheck = programFinishedState;

                            }
                        }
                    }

                    // Notifications are sent after the second lock is released, one for each
                    // process whose line, status or module changed since the previous poll.
                    foreach ( var change in validChanges )
                    {
                        //fire notification on execution line change
                        if ( !StateIsEqual( change.ActiveProcess, change.LastStatus ) )
                        {
                            // Any status other than Stopped or Errorstopped is reported as
                            // executing.
                            var executing =  !(change.ActiveProcess.processStatus == ProcessEntry.ProcessStatus.Stopped || change.ActiveProcess.processStatus == ProcessEntry.ProcessStatus.Errorstopped);
                            Notify(change.Handler, change.ActiveProcess.programLineNumber, change.ActiveProcess.moduleName, executing ); 
                        }
                    }
                } );
            }
        }

        private void Notify( ExecutionLineChangeHandler handler, int lineNumber, string module, bool processExecuting )
        {
            // Handler exceptions are logged and swallowed, so one failing subscriber cannot break
            // the notification loop, the poll task or the controller's event dispatch.
            try
            {
                handler( this, lineNumber, module, processExecuting );    
            }
            catch ( Exception ex )
            {
                Logger.LogMessage( LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None );
            }
        }

        //────────────────────────────────────────────────────────────────────────────────
        private void StartUpdate()
        {
            lock ( _updateInfoLock )
            {
                // Only the first call creates a timer; later calls while it is running do nothing.
                if ( _updateInfo == null )
                {
                    _periodicUpdater.Initialize();
                    _updateInfo = _periodicUpdater.StartUpdate( TimeInterval );
                }
            }
        }

        private void StopUpdate()
        {
            lock ( _updateInfoLock )
            {
                if ( _updateInfo != null )
                {
                    _updateInfo.Dispose();
                    _updateInfo = null;
                }

                // Reset runs even when no timer was active, so the updater is re-initialised by
                // the next StartUpdate.
                _periodicUpdater.Reset();
            }
        }

        #endregion
    }
}
