/*
 * Supplies the context objects that HardwareInterface's read, write and reconnect paths consult
 * for their poll interval and cancellation. SimpleCommunicationsContext keeps a cancel flag,
 * reports it as CancelReasons.Forced and owns an ErrorContext. TimeoutCommunicationsContext adds a
 * deadline whose expiry makes Cancel read true and adds CancelReasons.Timeout. The extension
 * methods test single reason bits.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
    public class SimpleCommunicationsContext : ICommunicationsContext
    {
        public delegate void InitializeContextHandler(ICommunicationsContext context);

        public static event InitializeContextHandler InitializeContext;

        private bool _cancel = false;
        public virtual bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                // Handlers run only when the value actually changes, so setting true twice
                // notifies once; any exception a handler throws is discarded.
                if (_cancel != value)
                {
                    _cancel = value;
                    if (Cancelled != null)
                    {
                        try { Cancelled(this, _cancel); } catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// Only Forced is reported here; HardwareInterface's retry and reconnect loops stop once
        /// IsForced sees it.
        /// </summary>
        public virtual CancelReasons CancelReasons => _cancel ? CancelReasons.Forced : CancelReasons.None;

        public ErrorContext Error { get; private set; }

        public event OnContextCancelEventHandler Cancelled;

        static void RaiseInitializeContext(ICommunicationsContext context)
        {
            if (SimpleCommunicationsContext.InitializeContext != null)
                SimpleCommunicationsContext.InitializeContext(context);
        }

        public int PollTimeoutMilliSeconds { get; set; }

        /// <summary>
        /// How the caller treats a failed command of this context: a sequence of commands shows
        /// only the last failure and ignores those before it.
        /// </summary>
        public HandlePolicy ErrorHandlingPolicy { get; set; }

        public SimpleCommunicationsContext()
        {
            Error = new ErrorContext();
            PollTimeoutMilliSeconds = 10;
            // Raised last, so static subscribers see Error and the poll interval already set; for
            // a TimeoutCommunicationsContext this runs before InitTimeout, while the deadline is
            // still -1.
            SimpleCommunicationsContext.RaiseInitializeContext(this);
        }
    }

    public class TimeoutCommunicationsContext : SimpleCommunicationsContext
    {
        public TimeoutCommunicationsContext() : this(-1)
        {
        }

        private int _endTimeMS = -1;

        public TimeoutCommunicationsContext(int timeoutMS)
        {
            InitTimeout(timeoutMS);
        }

        public void InitTimeout(int timeoutMS)
        {
            // -1 means no deadline; otherwise, for example, TickCount 5000 with timeoutMS 2000
            // gives an end of 7000, and IsExpired turns true once TickCount passes 7000.
            _endTimeMS = timeoutMS == -1 ? -1 : Environment.TickCount + timeoutMS;
        }

        public override bool Cancel
        {
            // Expiry reads as cancelled without changing _cancel, so a timeout never raises
            // Cancelled.
            get => base.Cancel || IsExpired;
            set => base.Cancel = value;
        }

        public override CancelReasons CancelReasons
        {
            get
            {
                CancelReasons reasons = base.CancelReasons;
                // Expiry adds only Timeout, not Forced, so IsForced stays false unless Cancel was
                // also set.
                if (IsExpired)
                    reasons |= CancelReasons.Timeout;
                return reasons;
            }
        }

        public bool IsExpired => _endTimeMS != -1 && Environment.TickCount > _endTimeMS;
    }

    public static class CancelReasonsExtensions
    {
        /// <summary>
        /// True whenever the Forced bit is set, whatever other bits come with it.
        /// </summary>
        public static bool IsForced(this CancelReasons reasons)
        {
            return ((reasons & CancelReasons.Forced) == CancelReasons.Forced);
        }

        public static bool IsTimeout(this CancelReasons reasons)
        {
            return ((reasons & CancelReasons.Timeout) == CancelReasons.Timeout);
        }
    }
}
