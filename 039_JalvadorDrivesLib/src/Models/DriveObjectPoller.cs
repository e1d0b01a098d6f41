/*
 * Polls a set of DriveValue objects on one background thread. Each cycle waits an interval set by
 * priority, then reads every entry over the data link with a per-read timeout context, and cuts
 * the pass short when the module disconnects, the medium is gone or stop is signalled. Shared
 * state lives in PollData, which is handed to the thread so the thread still holds it after the
 * poller drops its reference, and the thread disposes it when its loop ends. Global cancel events
 * set and clear the context's Cancel flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Periodically polls for variable and monitor updates
    /// </summary>
    public class DriveObjectPoller : IDisposable
    {
        /// <summary>
        /// The thread starts during construction. pollMonitorTimeoutMS is the per-read timeout and,
        /// for High priority, also the wait between cycles.
        /// </summary>
        public DriveObjectPoller(IEnumerable<DriveValue> objectsToPoll,
                                IDataLink connection,
                                IModuleState state,
                                RalvaToObjectPollerPriority priority = RalvaToObjectPollerPriority.Normal,
                                int pollMonitorTimeoutMS = 250)
        {
            _pollData = new PollData(connection, state, objectsToPoll, priority, pollMonitorTimeoutMS);
            _updateMonitorsThread = new Thread(UpdateMonitorsProc);
            _updateMonitorsThread.Start(_pollData);
            _updateMonitorsThread.IsBackground = true;
        }

        private class PollEntry
        {
            public DriveValue monitor;
            /// <summary>
            /// Counts consecutive read failures; a successful read resets it to zero.
            /// </summary>
            public int fail_counter;
        }
        private class PollData : IDisposable
        {
            public IDataLink _connection;
            public IModuleState _state;
            public List<PollEntry> _monitors;
            public RalvaToObjectPollerPriority _priority;
            public int _pollMonitorTimeoutMS;
            public EventWaitHandle _stopMonitorsThreadEvent;
            public TimeoutCommunicationsContext _context;
            
            public PollData(IDataLink connection,
                            IModuleState state,
                            IEnumerable<DriveValue> objectsToPoll,
                            RalvaToObjectPollerPriority priority,
                            int pollMonitorTimeoutMS)
            {
                _connection = connection;
                _state = state;
                _monitors = new List<PollEntry>();
                // Entries keep the order of objectsToPoll, which is the order they are read in
                // each cycle.
                _monitors.AddRange(objectsToPoll.Select(obj => new PollEntry()
                {
                    monitor = obj
                }));
                _priority = priority;
                _pollMonitorTimeoutMS = pollMonitorTimeoutMS;
                _stopMonitorsThreadEvent
                    = new EventWaitHandle(false, EventResetMode.ManualReset);
                _context = new TimeoutCommunicationsContext(_pollMonitorTimeoutMS);
                // These static event subscriptions keep this object reachable until Dispose
                // removes them.
                CancelableOperation.CancelAllEvent += OnCancellAll;
                CancelableOperation.AllActionsExecuted += OnAllExecuted;
               
 
            }

            private void OnAllExecuted()
            {
                if (_context != null)
                    _context.Cancel = false;
            }

            private void OnCancellAll()
            {
                if (_context != null)
                   _context.Cancel = true;
            }

            public void Dispose()
            {
                _monitors.Clear();
                _monitors = null;
                _connection = null;
                _state = null;
                _stopMonitorsThreadEvent.Dispose();
                _stopMonitorsThreadEvent = null;
                CancelableOperation.CancelAllEvent -= OnCancellAll;
                CancelableOperation.AllActionsExecuted -= OnAllExecuted;
                _context = null;
            }


            /// <summary>
            /// Waits up to timeout ms for the stop event. Returns false once stop was signalled or
            /// the wait throws, and true when the time runs out. A timeout of 0 only tests the
            /// event.
            /// </summary>
            public bool ContinueUpdating(int timeout)
            {
                try
                {
                    if (_stopMonitorsThreadEvent.WaitOne(timeout))
                        return false;
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    return false;
                }

                return true;
            }

            /// <summary>
            /// High priority waits the per-read timeout (250 ms by default), Normal waits 1000 ms,
            /// and any other priority waits 2000 ms.
            /// </summary>
            public int GetPollInterval()
            {
                if (_priority == RalvaToObjectPollerPriority.High)
                    return _pollMonitorTimeoutMS;
                else if (_priority == RalvaToObjectPollerPriority.Normal)
                    return 1000;
                else
                    return 2000;
            }
        }
        private PollData _pollData;
        private Thread _updateMonitorsThread;

        /// <summary>
        /// Returns without joining the thread. The thread notices the event at its next check,
        /// which can be after the current read or after a full poll interval, and then disposes
        /// PollData itself. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_updateMonitorsThread != null)
            {
                // Simply signal the monitor thread and wait for it to kill itself
                _pollData._stopMonitorsThreadEvent.Set();
                _pollData = null;
                _updateMonitorsThread = null;
            }
        }

        private void UpdateMonitorsProc(object parameter)
        {
            var pollData = parameter as PollData;
            // Are we exiting?
            while (pollData.ContinueUpdating(pollData.GetPollInterval()))
            {
                // Update all monitor variables
                foreach (var monitor in pollData._monitors)
                {
                    // A disconnect, a missing medium or a stop signal breaks out of this pass
                    // only. The outer loop then waits again and, unless stopped, restarts from the
                    // first entry.
                    try
                    {
                        // Into comms, do so without the guard wait
                        if (!pollData._state.IsConnected || !pollData._connection.IsMediumAvailable)
                            break;
                        if (!pollData.ContinueUpdating(0))
                            break;
                        // An entry with three straight failures is no longer read. Only a
                        // successful read resets the counter, so such an entry stays skipped for
                        // the poller's lifetime.
                        if(monitor.fail_counter < 3)
                        {
                            // The timeout restarts before each read, so one slow object does not
                            // use up the time of the next.
                            pollData._context.InitTimeout(pollData._pollMonitorTimeoutMS);
                            pollData._connection.ReadObjectValue(monitor.monitor, pollData._context);
                            monitor.fail_counter = 0;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // The message is reported on the polled value itself, and the failure is
                        // counted toward the skip limit.
                        monitor.monitor.RaiseError(ex.Message);
                        monitor.fail_counter++;
                    }
                }
            }

            // Runs on the polling thread after the loop has ended, so the wait handle is disposed
            // only after this thread's last wait on it.
            pollData.Dispose();
        }
    }

}
