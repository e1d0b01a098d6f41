/*
 * Checks controller command expressions, either at once or through a background queue. An
 * asynchronous request stores a value source, a function that produces the expression from it, and
 * a callback. A single worker task drains the queue, runs each expression through
 * EXECUTE.ExecuteParse via CheckEXECCommand, and hands the error text and code to the callback.
 * The queue list also serves as the lock for both the queue and the worker reference. Disposing
 * with the owning token drops the requests not yet taken.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.ControllerServices
{
    /// <summary>
    /// This service manages asynch commands using a queue.
    /// </summary>
    public class ValidationService : ControllerServiceBase
    {
        /// <summary>
        /// One pending request; ValueProvider runs on the worker thread, not on the caller's
        /// thread.
        /// </summary>
        private class QueueItem
        {
            public object ValueSource;
            public Func<object, string> ValueProvider;
            public Action<object, string, int> Callback;
            public QueueItem(object valueSource, Func<object, string> valueProvider, Action<object, string, int> callback)
            {
                this.ValueSource = valueSource;
                this.ValueProvider = valueProvider;
                this.Callback = callback;
            }
        }

        private Task _worker;
        private List<QueueItem> _queue = new List<QueueItem>(16);

        public ValidationService(IController controller, Guid token) : base(controller, token) { }

        /// <summary>
        /// Called with the lock already held by ValidateCommand; Monitor locks are re-entrant, so
        /// the nested lock does not block. Returns the count after adding, which is at least 1.
        /// </summary>
        private int AddTask(object valueSource, Func<object, string> valueProvider, Action<object, string, int> asyncReady)
        {
            lock (this._queue)
            {
                this._queue.Add(new QueueItem(valueSource, valueProvider, asyncReady));
                return this._queue.Count;
            }
        }

        private void ValidatorWorker()
        {
            // The item is taken under the lock; when the queue is empty the worker clears its
            // reference under the same lock and ends, so the next request starts a new worker.
            while (true)
            {
                QueueItem item = null;

                lock (this._queue)
                {
                    if (_queue.Count > 0)
                    {
                        // Takes the newest request first, so requests run in reverse order of
                        // arrival.
                        item = _queue[_queue.Count - 1];
                        _queue.RemoveAt(_queue.Count - 1);
                    }
                    else
                    {
                        this._worker = null;
                        return;
                    }
                }

                if (item != null)
                {
                    string expression = item.ValueProvider(item.ValueSource);
                    try
                    {
                        string error = null;
                        int errorCode = 0;
                        if (!this.CheckEXECCommand(this.Controller, expression, true, out string checkError, out int checkErrorCode, out _))
                        {
                            // When the check fails while the controller is disconnected, error
                            // stays null and errorCode stays 0, so the callback gets the same
                            // values as for a passing check.
                            if (this.Controller.IsConnected)
                            {
                                error = checkError;
                                errorCode = checkErrorCode;
                            }
                        }
                        else
                        {
                            errorCode = 0;
                        }

                        // Exceptions thrown by the check or the callback are caught and ignored,
                        // so the worker moves on to the next request.
                        item.Callback(item.ValueSource, error, errorCode);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Runs cmd through the controller's command queue with the command timeout from its
        /// connection settings. On failure it sets errorCode from the parse context and, when
        /// asked, an error text: a timeout message, a formatted incorrect-expression message when
        /// the controller sent no text, or the controller's own text. canCacheCommand becomes false
        /// when the context recorded any cancel reason.
        /// </summary>
        protected virtual bool CheckEXECCommand(IController controller, string cmd, bool generateErrorString, out string error, out int errorCode, out bool canCacheCommand)
        {
            error = null;
            canCacheCommand = true;
            var exc = new TimeoutCommunicationsContext(controller.ConnectionSettings.TimeoutCommand);
            if (!EXECUTE.ExecuteParse(controller.CommandQueue, cmd, exc))
            {
                var reason = exc.CancelReasons;
                if (reason != CancelReasons.NONE)
                {
                    //
                    // These conditions would indicate a flaw in either the 
                    // this method or a short coming in the controller.  Possible
                    // the controller network stayed busy beyond the actual
                    // item timeout meaning the in-flight command could be stale.
                    //
                    canCacheCommand = false;
                }
                if (generateErrorString)
                {
                    if (reason.IsTimeout())
                    {
                        error = Jalvador.SharedLibrary.Properties.Localizable.ErrReceiveCmdResponseTimeout;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(exc.Error.ErrorString))
                        {
                            error = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrIncorrectExpressionX, cmd.Trim());
                        }
                        //
                        // The ErrorString contains the following format, of which we want to consume 
                        // the message portion only.  Besides, not really sure what the 
                        // other portion is used for.
                        //
                        // ErrorID=4537, Error number=4537, Error message=Incorrect expression:
                        else
                        {
                            int index = exc.Error.ErrorString.IndexOf("Error message=");
                            // 14 is the length of "Error message=", so only the text after that
                            // marker is kept; without the marker the whole string is used.
                            error = (index < 0) ? exc.Error.ErrorString : exc.Error.ErrorString.Substring(index + 14);
                        }
                    }
                }
                errorCode = exc.Error.ErrorNumber;
                return false;
            }

            error = null;
            errorCode = 0;
            return true;
        }

        /// <summary>
        /// Synchronous check on the caller's thread that bypasses the queue.
        /// </summary>
        public virtual bool ValidateCommand(string cmd, out string error, out int errorCode)
        {
            return this.CheckEXECCommand(this.Controller, cmd, true, out error, out errorCode, out _);
        }

        public virtual void ValidateCommand(object valueSource, Func<object, string> valueProvider, Action<object, string, int> asyncReady)
        {
            lock (this._queue)
            {
                var expressionCount = this.AddTask(valueSource, valueProvider, asyncReady);
                // Starts a new worker when none is recorded or the recorded one is not in the
                // Running state. Because the worker clears its reference under this same lock, a
                // request either lands before the worker's final empty check or finds the
                // reference null.
                if (expressionCount <= 0 || this._worker == null || this._worker.Status != TaskStatus.Running)
                {
                    this._worker = Task.Run(this.ValidatorWorker);
                }
            }
        }

        public override void Dispose(Guid token)
        {
            // Only the matching token clears the queue; a request the worker has already taken
            // still completes and calls back.
            if (token == this.Token)
            {
                lock (this._queue)
                {
                    this._queue.Clear();
                }
            }
            base.Dispose(token);
        }

        public override void Dispose()
        {
        }
    }
}
