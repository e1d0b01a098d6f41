using System;
using System.Collections;
using System.Collections.Generic;
using Jalvador.HMI.Support;
using System.Threading;
using System.Windows.Forms;
using Jalvador.HMIClient.Inspector;
using static Jalvador.HMIClient.Inspector.InspectorForm;

namespace Jalvador.HMIClient
{
    public class HMIWorkQueueProcessor
    {
        private const int MAX_LOG_MSGS = 1024;
        Queue<IHMIWorkQueueItem> m_WorkItems;               // the actual list of requests that needs to be processed.
        Queue<WQLogItem> m_Log = new Queue<WQLogItem>();
        AutoResetEvent m_Waiting;                           // thread control
        volatile bool m_Shutdown;                           // thread control
        public volatile bool m_Running;                     // thread control
               
        public EventHandler InspectorReportHook = null;

        public HMIWorkQueueProcessor()
        {
            m_WorkItems = new Queue<IHMIWorkQueueItem>();
            m_Waiting = new AutoResetEvent(false);
        }

        /// <summary>
        /// tells the worker thread to exit.  this does not wait for the worker thread to exit.  (see sample())
        /// </summary>
        public void shutdown()
        {
            // Setting this flag stops scheduleWorkItem from accepting items. Items still queued
            // are not run once the loop sees m_Shutdown.
            ShutdownRequested = true;
            m_Shutdown = true;
            // Wake the worker now instead of waiting for its 100 ms poll.
            m_Waiting.Set();
        }

        /// <summary>
        /// [THREADFUNCTION]
        /// the worker thread loop.  
        /// </summary>
        public void sample()
        {
            IHMIWorkQueueItem wqItem;
            using (new IndicatorState(Indicator.WorkQueueThread))
            {
                m_Running = true;

                while (!m_Shutdown)
                {

                    try
                    {
                        wqItem = null;
                        lock (m_WorkItems)
                        {
                            if (m_WorkItems.Count > 0)
                            {
                                wqItem = m_WorkItems.Dequeue();
                                CallInspectorReportHook(wqItem, true);
                            }
                        }
                        // The worker only waits when the queue is empty. Several Set calls
                        // collapsing into one signal therefore never leave an item unprocessed.
                        if (wqItem == null)
                        {
                            // we didn't have an WorkItem, so wait for a while.
                            do
                            {
                                if (m_Shutdown)
                                {
                                    break;
                                }
                            } while (!m_Waiting.WaitOne(100, false));
                        }
                        else
                        {
                            // do the WorkItem item.
                            wqItem.process();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // this is normal -- the thread can get aborted if an exception happens in the main thread.
                        // In this case, when a thread goes down, we might start getting aborts, so just ignore them.
                    }
                    catch (Exception e)
                    {
                        // A failing item is logged and the loop goes on to the next one.
                        TelteRix.WriteLine("Error in work item: {0}", e.Message);
                    }
                }


                // shutdown() does not wait for the thread, so callers can poll m_Running to see
                // when the loop has exited.
                m_Running = false;
            }
        }

        /// <summary>
        /// allows the back ground worker thread to process a request listed below.
        /// </summary>
        /// <param name="item"></param>
        public void scheduleWorkItem(IHMIWorkQueueItem item)
        {
            if (!m_Shutdown && !ShutdownRequested)
            {
                lock (m_WorkItems)
                {
                    CallInspectorReportHook(item, false);
                    m_WorkItems.Enqueue(item);
                }

                // wake up the worker thread
                m_Waiting.Set();
            }
        }

        public void scheduleWorkItems(List<IHMIWorkQueueItem> z_Items)
        {
            if (!m_Shutdown)
            {
                lock (m_WorkItems)
                {
                    foreach (IHMIWorkQueueItem i in z_Items)
                    {
                        CallInspectorReportHook(i, false);
                        m_WorkItems.Enqueue(i);
                    }
                }

                // wake up the worker thread
                m_Waiting.Set();
            }
        }


        public bool ShutdownRequested
        {
            get;
            private set;
        }

        public void ScheduleShutdown(IntBoolDelegate shutdownAllDelegate, int exitValue, bool startDesktop)
        {
            // Are we already asked to shut down?
            if (!ShutdownRequested)
            {
                // No, so ask it nicely.
                scheduleWorkItem(new IntAndBoolParamHMIWorkQueueItem(shutdownAllDelegate, exitValue, startDesktop, "shutdown"));
                // This is set only after queuing, because scheduleWorkItem refuses items once
                // ShutdownRequested is true. Items queued earlier run before the shutdown item,
                // and later single items are refused.
                ShutdownRequested = true;
            }

        }

        private void CallInspectorReportHook(IHMIWorkQueueItem item, bool processed)
        {
            // This runs inside the m_WorkItems lock, so Count is read consistently. On enqueue it
            // is the count before adding, and on dequeue the count left after removing. For
            // example, with 3 items queued, both the next enqueue and the next dequeue log 3 and 2
            // respectively.
            LogMsg(item, processed, m_WorkItems.Count);
            // Copy the delegate first so the null check and the call use the same instance. The
            // hook runs while the queue lock is held.
            EventHandler hook = InspectorReportHook;
            if (hook != null)
            {
                hook(this, EventArgs.Empty);
            }
        }

        private void LogMsg(IHMIWorkQueueItem item, bool processed, int wqItemCount)
        {
            lock (m_Log)
            {
                // Checking before the enqueue with > lets the log reach MAX_LOG_MSGS + 1 entries.
                // When it holds 1025, the oldest entry is dropped and the new one is added, so it
                // stays at 1025.
                if (m_Log.Count > MAX_LOG_MSGS)
                {
                    m_Log.Dequeue();
                }
                m_Log.Enqueue(new WQLogItem(item, processed, wqItemCount));
            }
        }

        public WQLogItem PumpDbgMsg()
        {
            lock (m_Log)
            {
                if (m_Log.Count > 0)
                {
                    // Reading an entry removes it, so each log entry is handed out once. Returns
                    // null when the log is empty.
                    return m_Log.Dequeue();
                }
                return null;
            }
        }

        public class WQLogItem
        {
            private const char CharSent = '›';
            private const char CharReceived = '‹';

            private DateTime Time;
            public readonly string Message;
            public readonly bool IsProcessed;
            public readonly int WQItemCount;

            public WQLogItem(IHMIWorkQueueItem src, bool processed, int wqItemCount)
            {
                Time = DateTime.Now;
                // The format is 12-hour with no AM/PM. For example, "[2] › 03:04:05 load" is a
                // queued item with 2 already waiting, and ‹ marks an item taken for processing.
                Message = string.Format("[{3}] {0} {1} {2}", processed ? CharReceived : CharSent, Time.ToString("hh:mm:ss"), src.dbgStr, wqItemCount);
                IsProcessed = processed;
                WQItemCount = wqItemCount;
            }
        }
    }


    /// <summary>
    /// A standard implementation of an HMIWorkQueue item.  This is for when you need to execute
    /// some code on the form.  The function that takes no params and returns void.
    /// </summary>
    public class StandardHMIWorkQueueItem : IHMIWorkQueueItem
    {
        private GenericDelegate m_FormDelegate;
        private string m_dbgID;

        public string dbgStr { get {return m_dbgID;} }

        public StandardHMIWorkQueueItem(GenericDelegate z_FormDelegate, string dbgID)
        {
            m_FormDelegate = z_FormDelegate;
            m_dbgID = dbgID;
        }

        public void process()
        {
            m_FormDelegate();
        }
    }
}
