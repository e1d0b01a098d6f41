/*
 * Runs queued actions one at a time on a single background worker thread, always taking the
 * highest-priority pending item next. Each AddAction overload wraps the delegate and its arguments
 * in an item and appends it under _pendingActionsLock. It then signals the worker and returns the
 * item's completion handle, which is set when the action finishes, throws, or is discarded. Start
 * must be called before anything runs; Stop discards the queue, asks the worker to exit, and
 * aborts it if it is slow. Every action receives the same shared context. Its Cancel flag is set
 * by CancelAllOperations or the CancelableOperation cancel-all event and cleared by the
 * all-executed event.
 */
using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.Properties;

// ReSharper disable ConvertClosureToMethodGroup

namespace Jalvador.SharedLibrary
{
  public class AsyncActionHelper
  {
    #region Delegate

    /// <summary>
    /// Every action gets the helper's single shared context, so an action can poll its Cancel flag
    /// to stop early.
    /// </summary>
    public delegate void CancelableAction(ICommunicationsContext context);

    public delegate void CancelableAction<T>(ICommunicationsContext context, T t);

    public delegate void CancelableAction<T1, T2>(ICommunicationsContext context, T1 t1, T2 t2);

    public delegate void CancelableAction<T1, T2, T3>(ICommunicationsContext context, T1 t1, T2 t2, T3 t3);

    #endregion

    #region ActionItem

    /// <summary>
    /// A queued unit of work. It holds its priority and a manual-reset event, so every waiter sees
    /// completion, including waiters that arrive after it is set.
    /// </summary>
    private abstract class InternalCancelableActionBase
    {
      public InternalCancelableActionBase(int priority)
      {
        _priority = priority;
      }

      public abstract void Execute(ICommunicationsContext context);

      /// <summary>
      /// Read by the worker when it picks the next item; a larger number runs earlier.
      /// </summary>
      public int _priority;
      protected ManualResetEvent _endEvent = new ManualResetEvent(false);

      public EventWaitHandle ActionCompleteEvent
      {
        get { return _endEvent; }
      }
    }

    private class InternalCancelableAction : InternalCancelableActionBase
    {
      private CancelableAction _action;

      public InternalCancelableAction(CancelableAction action, int priority)
        : base(priority)
      {
        _action = action;
      }

      public override void Execute(ICommunicationsContext context)
      {
        _action(context);
      }
    }

    /// <summary>
    /// The argument values are captured when the action is queued and passed unchanged when the
    /// worker calls Execute.
    /// </summary>
    private class InternalCancelableAction<T> : InternalCancelableActionBase
    {
      private CancelableAction<T> _action;
      private T _t;

      public InternalCancelableAction(CancelableAction<T> action, T t, int priority)
        : base(priority)
      {
        _action = action;
        _t = t;
      }

      public override void Execute(ICommunicationsContext context)
      {
        _action(context, _t);
      }
    }

    private class InternalCancelableAction<T1, T2> : InternalCancelableActionBase
    {
      private CancelableAction<T1, T2> _action;
      private T1 _t1;
      private T2 _t2;

      public InternalCancelableAction(CancelableAction<T1, T2> action, T1 t1, T2 t2, int priority)
        : base(priority)
      {
        _action = action;
        _t1 = t1;
        _t2 = t2;
      }

      public override void Execute(ICommunicationsContext context)
      {
        _action(context, _t1, _t2);
      }
    }

    private class InternalCancelableAction<T1, T2, T3> : InternalCancelableActionBase
    {
      private CancelableAction<T1, T2, T3> _action;
      private T1 _t1;
      private T2 _t2;
      private T3 _t3;

      public InternalCancelableAction(CancelableAction<T1, T2, T3> action, T1 t1, T2 t2, T3 t3, int priority)
        : base(priority)
      {
        _action = action;
        _t1 = t1;
        _t2 = t2;
        _t3 = t3;
      }

      public override void Execute(ICommunicationsContext context)
      {
        _action(context, _t1, _t2, _t3);
      }
    }

    #endregion

    /// <summary>
    /// Serializes Start and Stop so that only one worker thread is created or torn down at a time.
    /// </summary>
    private readonly object _workerLock = new object();
    private Thread _worker;

    private SimpleCommunicationsContext _context = new SimpleCommunicationsContext();
    /// <summary>
    /// Auto-reset, so each Set wakes the worker once. Several adds before it wakes are merged into
    /// one wake-up, because the inner loop drains the whole list.
    /// </summary>
    private AutoResetEvent _pendingActionEvent = new AutoResetEvent(false);
    /// <summary>
    /// Kept in insertion order; priority ordering is applied only when an item is taken off.
    /// </summary>
    private List<InternalCancelableActionBase> _pendingActions = new List<InternalCancelableActionBase>();
    /// <summary>
    /// Non-null from the moment an item is removed from the list until after it completes, so
    /// IsBusy never sees a gap between queued and running.
    /// </summary>
    private InternalCancelableActionBase _executingAction;
    private readonly object _pendingActionsLock = new object();
    private bool _continueExecution = true;

    public void Start()
    {
      lock (_workerLock)
      {
        // Calling Start while a worker is alive does nothing.
        if (_worker != null && _worker.IsAlive)
          return;
        _worker = new Thread(() =>
          {
            try
            {
              // Resets the flags that Stop leaves set, so a restarted helper runs actions again.
              _context.Cancel = false;
              _continueExecution = true;
              while (_continueExecution)
              {
                _pendingActionEvent.WaitOne();
                // Entered manually rather than with lock, because the lock is released while an
                // action runs and taken again afterwards.
                Monitor.Enter(_pendingActionsLock);
                while (_pendingActions.Count > 0)
                {
                  // While Cancel is set, every pending item is signalled complete without running.
                  // This includes items added later, until Cancel is cleared again. Setting Cancel
                  // does not wake the worker, so discarding happens on the next wake-up.
                  if (_context.Cancel || !_continueExecution)
                  {
                    foreach (var i in _pendingActions)
                      i.ActionCompleteEvent.Set();
                    _pendingActions.Clear();
                    break;
                  }
                  // OrderByDescending is a stable sort, so equal priorities keep insertion order.
                  // Adding A(0), B(5), C(5) runs B, then C, then A.
                  var priorities = _pendingActions.OrderByDescending(ia => ia._priority);
                  _executingAction = priorities.FirstOrDefault();
                  if (_executingAction == null)
                    break;
                  _pendingActions.Remove(_executingAction);
                  // The lock is released before running the action, so callers can add, clear or
                  // query while it executes.
                  Monitor.Exit(_pendingActionsLock);
                  try
                  {
                    try
                    {
                      // Each action starts with an empty error collection in the shared context.
                      _context.Error.Clear();
                      _executingAction.Execute(_context);
                    }
                    catch (ThreadAbortException)
                    {
                      // Rethrown so that an abort from Stop ends the thread through the outer
                      // handler instead of being logged as a failure.
                      throw;
                    }
                    catch (Exception ex)
                    {
                      // Any other failure is logged and swallowed, and the worker moves on to the
                      // next item.
                      Logger.LogMessage(LogMessageType.Error, Localizable.StrAsynchronousOperationFailed_ + ex.Message,
                        ex, LogMessageSystemInfo.None);
                    }
                  }
                  finally
                  {
                    // Set even on failure or abort, so waiters on the returned handle are never
                    // left blocked by a throwing action.
                    _executingAction.ActionCompleteEvent.Set();
                  }

                  // The lock is taken again before clearing _executingAction and re-checking the
                  // count. The Exit below releases it, including on the break paths that leave the
                  // inner loop while holding it.
                  Monitor.Enter(_pendingActionsLock);
                  _executingAction = null;
                }
                Monitor.Exit(_pendingActionsLock);
              }
            }
            catch (ThreadAbortException)
            {
            }
          }
        );
        _worker.Start();

        // As a background thread, the worker does not keep the process alive.
        _worker.IsBackground = true;
        // Unsubscribing before subscribing prevents duplicate handlers when Start is called again
        // after a Stop.
        CancelableOperation.CancelAllEvent -= CancelableOperation_CancelAllEvent;
        CancelableOperation.AllActionsExecuted -= CancelableOperation_AllActionsExecuted;
        CancelableOperation.CancelAllEvent += CancelableOperation_CancelAllEvent;
        CancelableOperation.AllActionsExecuted += CancelableOperation_AllActionsExecuted;
      }
    }

    private void CancelableOperation_AllActionsExecuted()
    {
      _context.Cancel = false;
    }

    private void CancelableOperation_CancelAllEvent()
    {
      CancelAllOperations();
    }

    /// <summary>
    /// This only raises the flag. A running action must check it itself, and pending items are
    /// dropped when the worker next looks at the queue.
    /// </summary>
    public void CancelAllOperations()
    {
      _context.Cancel = true;
    }

    public void Stop()
    {
      lock (_workerLock)
      {
        if (_worker == null || !_worker.IsAlive)
          return;
        // When Stop is called from inside an action, the worker cannot join itself. It then exits
        // on its own after that action, because _continueExecution is false.
        var notOnSameThread = Thread.CurrentThread != _worker;
        lock (_pendingActionsLock)
        {
          ClearActionList();
          _context.Cancel = true;
          _continueExecution = false;
          // Wakes the worker if it is idle in WaitOne, so it can see _continueExecution is false
          // and leave its loop.
          _pendingActionEvent.Set();
        }
        // Waits up to 3000 ms for a clean exit before aborting the thread.
        if (notOnSameThread && !_worker.Join(3000))
        {
          _worker.Abort();
        }
        // Cleared so that the next Start creates a fresh thread.
        _worker = null;
        CancelableOperation.CancelAllEvent -= CancelableOperation_CancelAllEvent;
        CancelableOperation.AllActionsExecuted -= CancelableOperation_AllActionsExecuted;
      }
    }

    public WaitHandle AddAction(CancelableAction action)
    {
      // Default priority is 0; positive priorities run before it and negative ones after.
      return AddAction(action, 0);
    }

    /// <summary>
    /// The returned handle is also set when the item is discarded or its action throws, so it
    /// signals that the item is finished, not that it succeeded.
    /// </summary>
    public WaitHandle AddAction(CancelableAction action, int priority)
    {
      lock (_pendingActionsLock)
      {
        var ia = new InternalCancelableAction(action, priority);
        _pendingActions.Add(ia);
        _pendingActionEvent.Set();
        return ia.ActionCompleteEvent;
      }
    }

    public WaitHandle AddAction<T>(CancelableAction<T> action, T t)
    {
      return AddAction(action, t, 0);
    }

    public WaitHandle AddAction<T>(CancelableAction<T> action, T t, int priority)
    {
      lock (_pendingActionsLock)
      {
        var ia = new InternalCancelableAction<T>(action, t, priority);
        _pendingActions.Add(ia);
        _pendingActionEvent.Set();
        return ia.ActionCompleteEvent;
      }
    }

    public WaitHandle AddAction<T1, T2>(CancelableAction<T1, T2> action, T1 t1, T2 t2)
    {
      return AddAction(action, t1, t2, 0);
    }

    public WaitHandle AddAction<T1, T2>(CancelableAction<T1, T2> action, T1 t1, T2 t2, int priority)
    {
      lock (_pendingActionsLock)
      {
        var ia = new InternalCancelableAction<T1, T2>(action, t1, t2, priority);
        _pendingActions.Add(ia);
        _pendingActionEvent.Set();
        return ia.ActionCompleteEvent;
      }
    }

    public WaitHandle AddAction<T1, T2, T3>(CancelableAction<T1, T2, T3> action, T1 t1, T2 t2, T3 t3)
    {
      return AddAction(action, t1, t2, t3, 0);
    }


    public WaitHandle AddAction<T1, T2, T3>(CancelableAction<T1, T2, T3> action, T1 t1, T2 t2, T3 t3, int priority)
    {
      lock (_pendingActionsLock)
      {
        var ia = new InternalCancelableAction<T1, T2, T3>(action, t1, t2, t3, priority);
        _pendingActions.Add(ia);
        _pendingActionEvent.Set();
        return ia.ActionCompleteEvent;
      }
    }

    /// <summary>
    /// Signals and drops every pending item. If called from another thread while an action runs, it
    /// briefly sets Cancel and waits up to 500 ms for that action, then restores the previous
    /// Cancel value. The wait can end while this lock is held, because the worker sets the
    /// completion event before taking the lock again.
    /// </summary>
    public void ClearActionList()
    {
      lock (_pendingActionsLock)
      {
        foreach (var ia in _pendingActions)
          ia.ActionCompleteEvent.Set();
        _pendingActions.Clear();
        if (Thread.CurrentThread != _worker && _executingAction != null)
        {
          var wasCancelled = _context.Cancel;
          _context.Cancel = true;
          _executingAction.ActionCompleteEvent.WaitOne(500);
          _context.Cancel = wasCancelled;
        }
      }
    }

    /// <summary>
    /// True while any item is queued or running.
    /// </summary>
    public bool IsBusy
    {
      get
      {
        lock (_pendingActionsLock)
        {
          return _executingAction != null || _pendingActions.Count > 0;
        }
      }
    }
  }
}
