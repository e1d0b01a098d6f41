using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// The owning device lock only supports 0-2400 addresses. SDO access via echo telegrams requires additional access protocol:
    /// first palcing the (address, command)-tuple, then waiting for echo entry. This way, we can only access once at a time.
    /// </summary>
    internal class SdoChannelLock : IDisposable
    {
        #region Private Members
        
        /// <summary>
        /// 0 means free and 1 means held; changed only through CompareExchange and Exchange.
        /// </summary>
        private volatile int _busy = 0;
        /// <summary>
        /// Starts at 1 for the creator; each GetOrCreate for an existing instance adds one and each
        /// Dispose removes one.
        /// </summary>
        private volatile int _refCount = 1;
        private IController _controller = null;
        /// <summary>
        /// One waiting count per priority: index 0 for reads, 1 for writes; index 2 is checked but
        /// never incremented here.
        /// </summary>
        private volatile int[] _prioritiesWaitingCounters = new int[3];
        private const string SDO_CHANNEL_LOCK_NAME = "43D04563-1C51-4FF5-BF4E-E406B2951442";
        private static readonly object _attachLock = new object();

        /// <summary>
        /// Gets or creates the SDO lock instance of the indicated controller.
        /// </summary>
        /// <param name="controller">The controller instance.</param>
        public static SdoChannelLock GetOrCreate(IController controller)
        {
            lock (_attachLock)
            {
                var instance = controller.GetAttachedObject(SDO_CHANNEL_LOCK_NAME) as SdoChannelLock;
                // Lookup and creation run under one lock, so only one instance is attached per
                // controller.
                if (instance == null)
                {
                    instance = new SdoChannelLock(controller);
                }
                else
                {
                    Interlocked.Increment(ref instance._refCount);
                }

                return instance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the SDO lock.
        /// </summary>
        /// <param name="controller">The controller instance.</param>
        private SdoChannelLock(IController controller)
        {
            controller.SetAttachedObject(SDO_CHANNEL_LOCK_NAME, this);
            _controller = controller;
        }

        /// <summary>
        /// Disposes the SDO channel lock instance and potentially frees up the lock slot for another device.
        /// </summary>
        public void Dispose()
        {
            lock (_attachLock)
            {
                if (Interlocked.Decrement(ref _refCount) == 0)
                {
                    // Detaching at zero lets the next GetOrCreate build a fresh lock for this
                    // controller.
                    _controller.SetAttachedObject(SDO_CHANNEL_LOCK_NAME, (SdoChannelLock) null);
                    _controller = null;
                }
            }
        }
        
        #endregion
        
        #region SDO Protocol Requirements (disabling writes on monitor page - as example)

        /// <summary>
        /// Requests the SDO channel exclusive lock. There can only be one SDO channel access at a time.
        /// Use "ReleaseSdoChannel" to release the lock.
        /// </summary>
        /// <param name="context">Operation cancel context.</param>
        /// <param name="forWrite">True when write operation, false otherwise.</param>
        /// <param name="client">The MX client that is about to acauire the lock -> to signal when access is no longer relevant!</param>
        public void AcquireSdoChannel(ICommunicationsContext context, bool forWrite, IDataMediumState client)
        {
            // Writes outrank reads: a reader that wins the flag backs off while any writer is
            // waiting.
            int priority = forWrite ? 1 : 0;
            
            try {
                // Counted as waiting before the first attempt so that higher-priority waiters are
                // visible to lower-priority winners.
                Interlocked.Increment(ref _prioritiesWaitingCounters[priority]);

                bool acquiredLock = false;
                while (true)
                {
                    if (_busy == 1)
                    {
                        // Polling with a 1 ms sleep; there is no timeout, so a holder that never
                        // releases blocks waiters until cancellation.
                        Thread.Sleep(1);

                        // Special exception: we don't want to block threads from acquiring the lock that are using a device module that is no longer available:
                        //      - This happens when the tool view models are still active and are still periodically trying to check
                        //        for device updates: eventually, no more tries are made as the no-more-available state is reached.
                        //
                        //  NOTE: In this case we wish to even request the lock for the indicated device and timeslice, as the device probing might
                        //        still be in progress -> we need to have exclusive access to the device bus...
                        //
                        //  WARNING: I am not so sure if this is the right move here for un-initialized devices (should definitely be added when the device is *closed*),
                        //           but as a worst case behavior, ALL devices access will be deadlocked with one offline device that never goes away in this logic.
                        //           The concept is simply built with the assumption that all devices have been initialized when access is taking place! 
                        //
                        if (client == null || !client.IsAvailable || (context.Cancel && (context.CancelReasons & CancelReasons.Application) == CancelReasons.Application)) {
                            // This is different from the SDO response case: here we don't just want to suspend processing but actually cancel it completely, as the
                            // client is offline, is about to go offline or has been reconfigured (cancel) by the application layer!
                            throw new OperationCanceledException();
                        }

                        continue;
                    }

                    // Another thread may have taken the flag between the check and here; the loop
                    // retries.
                    if (Interlocked.CompareExchange(ref _busy, 1, 0) == 1)
                    {
                        continue;
                    }
                    else
                    {
                        // Successfully acquired lock:
                        //
                        acquiredLock = true;
                        
                        // Validate our claim that we can have exclusive SDO channel usage:

                        int prio = priority + 1;
                        while (acquiredLock && prio < _prioritiesWaitingCounters.Length)
                        {
                            bool checkOk = (_prioritiesWaitingCounters[prio] == 0);
                            if (!checkOk)
                            {
                                // Gives the flag back so the waiting higher-priority caller can
                                // take it, then this caller keeps looping.
                                ReleaseSdoChannel();
                                acquiredLock = false;
                                break; // while [check prios]
                            }
                            
                            prio += 1;
                        }
                        
                        if (acquiredLock)
                            break; // while [acquire one by one]
                    }
                }
            }
            finally {
                // Runs on success, cancellation and exceptions alike, so a thrown
                // OperationCanceledException never leaves a waiting count behind.
                Interlocked.Decrement(ref _prioritiesWaitingCounters[priority]);
            }
        }

        /// <summary>
        /// Releases the acquired SDO channel exclusive lock.
        /// </summary>
        public void ReleaseSdoChannel()
        {
            // No ownership check: any caller can release the lock, so only the thread that
            // acquired it should call this.
            Interlocked.Exchange(ref _busy, 0);
        }
        #endregion
    }
}
