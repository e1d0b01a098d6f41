/*
 * Keeps a list of running processes that pass an optional filter and raises ProcessStarted or
 * ProcessEnded when that set changes. The constructor fills the list from one snapshot, then
 * creates a one-second DispatcherTimer on the given dispatcher's thread. Each tick takes a fresh
 * snapshot, adds and announces matching processes not yet tracked, and drops and announces tracked
 * ones that exited or disappeared. Handlers therefore run on the dispatcher thread, and Dispose
 * stops the ticks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;


namespace Jalvador.SharedLibrary
{
    public class ProcessWatcher : IDisposable
    {
        private DispatcherTimer _timer;

        public delegate bool ProcessFilter(Process p);

        private ProcessFilter _filter;
        /// <summary>
        /// Processes already running here are tracked silently, so no ProcessStarted is raised for
        /// them; Invoke blocks until the timer is started.
        /// </summary>
        public ProcessWatcher(Dispatcher dispatcher, ProcessFilter filter)
        {
            _filter = filter;
            foreach (var item in Process.GetProcesses())
            {
                if (IsTarget(item))
                {
                    _processes.Add(item);
                }
            }
            dispatcher.Invoke(new Action(() =>
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(1000);
                _timer.Tick += _timer_Tick;
                _timer.Start();
            }));
        }

        private List<Process> _processes = new List<Process>();
        public List<Process> Processes
        {
            get { return _processes; }
        }

        public bool IsTarget(Process p)
        {
            // A null filter makes every process a target.
            if (_filter == null) return true;
            return _filter(p);
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            var items = Process.GetProcesses().ToList();
            foreach (var item in items)
            {
                if (IsTarget(item))
                {
                    // Processes are matched by Id only, so a reused Id counts as the same tracked
                    // entry.
                    var removed = _processes.Find(i => i.Id == item.Id);
                    if (item.HasExited && removed != null)
                    {
                        _processes.Remove(removed);
                        RaiseEvent(ProcessEnded, removed);
                    }
                    // An Id not yet tracked is added and announced, e.g. a new process appearing
                    // between two ticks.
                    if (removed == null)
                    {
                        _processes.Add(item);
                        RaiseEvent(ProcessStarted, item);
                    }
                }
            }
            // Removals are collected first because removing from _processes while enumerating it
            // would throw.
            List<Process> removing = null;
            foreach (var item in _processes)
            {
                var found = items.Find(i => i.Id == item.Id);
                if (found == null)
                {
                    if (removing == null) removing = new List<Process>();
                    removing.Add(item);
                }
            }
            if (removing != null)
            {
                foreach (var item in removing)
                {
                    _processes.Remove(item);
                    RaiseEvent(ProcessEnded, item);
                }
            }
        }

        private void RaiseEvent(EventHandler<ProcessEventArgs> e, Process p)
        {
            if (e != null)
            {
                e(this, new ProcessEventArgs(p.Id, p.ProcessName));
            }
        }

        public event EventHandler<ProcessEventArgs> ProcessStarted;
        public event EventHandler<ProcessEventArgs> ProcessEnded;

        /// <summary>
        /// After this no further ticks, and so no events, occur.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Tick -= _timer_Tick;
                _timer.Stop();
                _timer = null;
            }
        }

        public class ProcessEventArgs : EventArgs
        {
            public int ProcessID { get; set; }
            public string ProcessName { get; set; }

            public ProcessEventArgs(int processID, string processName)
            {
                ProcessID = processID;
                ProcessName = processName;
            }
        }
    }
}
