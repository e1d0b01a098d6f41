/*
 * All polled variables share one static set and one AsyncActionHelper. BeginPoll adds a variable
 * and starts the helper with a Poll action when the set was empty. Each Poll refreshes every
 * variable and queues itself again, and StopPoll halts the helper once the set empties.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Jalvador.BaseLib;
    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// RuntimeValuesPoller
    /// </summary>
    public class RuntimeValuesPoller
    {
        #region Runtime values poller implementation
        internal static void BeginPoll(IProcessVariable variable)
        {
            var beginPoller = false;
            // The set is shared by BeginPoll, StopPoll and Poll, hence the lock; being a HashSet,
            // adding a variable twice has no effect.
            lock (_varEntriesToPoll)
            {
                beginPoller = !_varEntriesToPoll.Any();
                _varEntriesToPoll.Add(variable);
            }

            if (beginPoller)
            {
                _variablePoller.Start();
                _variablePoller.AddAction(
                    (oc) =>
                    {
                        Poll(oc);
                    }
                );
            }
        }

        internal static void StopPoll(IProcessVariable variable)
        {
            var stopPolling = false;
            lock (_varEntriesToPoll)
            {
                _varEntriesToPoll.Remove(variable);
                stopPolling = !_varEntriesToPoll.Any();
            }

            if (stopPolling)
            {
                // Clearing the action list drops the queued Poll, ending the self-renewing loop.
                _variablePoller.Stop();
                _variablePoller.ClearActionList();
            }
        }

        private static AsyncActionHelper _variablePoller = new AsyncActionHelper();
        private static HashSet<IProcessVariable> _varEntriesToPoll = new HashSet<IProcessVariable>();
        private static int _lastPollTime = 0;
        private static void Poll(ICommunicationsContext context)
        {
            var startTime = Environment.TickCount;
            var elapsedTime = startTime - _lastPollTime;

            // When under 250 ms but more than zero have passed since the previous poll began, the
            // thread first sleeps for that elapsed count.
            if (elapsedTime < 250 &&
                elapsedTime > 0)
            {
                Thread.Sleep((int)elapsedTime);
            }

            var entriesToPoll = new List<IProcessVariable>();
            lock (_varEntriesToPoll)
            {
                // A snapshot taken under the lock lets variables be added or removed while the
                // list is walked.
                entriesToPoll = _varEntriesToPoll.ToList();
            }

            if (entriesToPoll.Any())
            {
                foreach (var entry in entriesToPoll)
                {
                    // Each entry must implement IUpdatableRuntimeValue; it is called with force
                    // true, and exceptions are swallowed so one failing variable does not stop the
                    // rest.
                    try
                    {
                        ((IUpdatableRuntimeValue)entry).UpdateRuntimeValue(context, true, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            _lastPollTime = startTime;
            // Queuing the next Poll keeps the loop alive until StopPoll clears the list.
            _variablePoller.AddAction(
                (oc) =>
                {
                    Poll(oc);
                }
            );
        }
        #endregion
    }
}
