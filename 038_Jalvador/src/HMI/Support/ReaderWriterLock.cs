using System;
using System.Threading;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// This class was lifted from the .NET version for Windows, and changed
    /// to run in the .NET CF, because the CF doesn't have time measurement
    /// in milliseconds using the Stopwatch class.
    /// </summary>
    internal class ReaderWriterLock
    {
        /// <summary>
        /// This variable protects all data in the class.
        /// </summary>
        private object _lock;

        /// <summary>
        /// This is the event that threads are waiting on when they do not hold
        /// a lock.  Threads always wait on this event before trying to acquire
        /// a lock.
        /// </summary>
        private ManualResetEvent _eventReadAvailable;

        /// <summary>
        /// Use this event to block the writer from entering until all the
        /// readers have exited.
        /// </summary>
        private AutoResetEvent _eventWriteAvailable;

        /// <summary>
        /// readLockCount protects data accessed by readers.  Each of these
        /// variables are protected by _lock.
        /// </summary>
        private int _readLockCount;
        /// <summary>
        /// Counts of threads blocked in AcquireReaderLock and AcquireWriterLock; the release
        /// methods use them to pick whom to wake.
        /// </summary>
        private int _readWaitCount;

        /// <summary>
        /// writeLockCount and writeWaitCount protect data accessed by writers.
        /// </summary>
        private int _writeLockCount;
        private int _writeWaitCount;

        /// <summary>
        /// Only one thread is allowed to grab the writer lock at any given time.
        /// </summary>
        private Thread _writeThread;

        public ReaderWriterLock()
        {
            _lock = new object();
            _readLockCount = 0;
            _readWaitCount = 0;
            _writeLockCount = 0;
            _writeWaitCount = 0;
            _eventReadAvailable = new ManualResetEvent(false);
            _eventWriteAvailable = new AutoResetEvent(false);
            _writeThread = null;
        }

        public bool IsReaderLockHeld { get { return (_readLockCount > 0); } }

        public bool IsWriterLockHeld { get { return (_writeLockCount > 0); } }

        public void AcquireWriterLock(int timeout)
        {
            bool bTimeoutInfinite = (timeout < 0);
            // A negative timeout means wait forever; otherwise endTime is a TickCount deadline,
            // e.g. 1000 ms from tick 5000 gives 6000.
            int endTime = Environment.TickCount + Math.Max(timeout, 0);

            bool bReleaseMonitor = false;

            try
            {
                // Updated outside _lock, so the count is changed atomically.
                Interlocked.Increment(ref _writeWaitCount);

                while (true)
                {
                    Monitor.Enter(_lock);
                    bReleaseMonitor = true;

                    // If there are no readers and no writer holding the lock, then take the
                    // writer lock.
                    if ((_readLockCount == 0) &&
                        ((_writeThread == null) || (_writeThread == Thread.CurrentThread)))
                    {
                        break;
                    }

                    // We've read-locked the object thru a ReaderWriterLock, so we have to
                    // fail here.
                    //
                    // This is only designed to prevent deadlock on the same thread.
                    // It does not gracefully handle the situation where a thread holds
                    // the object lock thru a ReaderWriterLock, and then tries to
                    // take the actual lock on the object, (in which case the Monitor.Exit call will fail).

                    bReleaseMonitor = false;
                    // The monitor is released before waiting so that releasing threads can take
                    // _lock and signal the event.
                    Monitor.Exit(_lock);

                    // Block until the readers or the current writer are finished with the lock.
                    AutoResetEvent eventWrite = _eventWriteAvailable;
                    // The remaining time is recomputed on every pass and clamped to 0, so a
                    // spurious wake-up cannot extend the overall timeout.
                    int timeRemaining = bTimeoutInfinite ? timeout : Math.Max(endTime - Environment.TickCount, 0);
                    if (!eventWrite.WaitOne(timeRemaining, false))
                        throw new ApplicationException("AcquireWriterLock() - timeout expired");
                }
                _writeThread = Thread.CurrentThread;
                _writeLockCount++;
            }
            finally
            {
                Interlocked.Decrement(ref _writeWaitCount);
                if (bReleaseMonitor)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        public void AcquireReaderLock(int timeout)
        {
            // Only exactly -1 means infinite here; another negative value is passed to WaitOne as
            // is.
            bool bTimeoutInfinite = (timeout == -1);
            int endTime = Environment.TickCount + Math.Max(timeout, 0);

            bool bReleaseMonitor = false;

            try
            {
                Interlocked.Increment(ref _readWaitCount);

                while (true)
                {
                    Monitor.Enter(_lock);
                    bReleaseMonitor = true;

                    // Readers block only while a writer holds the lock; waiting writers do not
                    // hold back new readers.
                    if (_writeThread == null)
                    {
                        break;
                    }

                    if (_writeThread == Thread.CurrentThread)
                        throw new ApplicationException("AcquireReaderLock() - writer lock held by current thread");

                    // We've locked the object thru a ReaderWriterLock, so we have to
                    // fail here.
                    //
                    // This is only designed to prevent deadlock on the same thread.
                    // It does not gracefully handle the situation where a thread holds
                    // the object lock thru a ReaderWriterLock, and then tries to
                    // take the actual lock on the object, (in which case the Monitor.Exit call will fail).

                    bReleaseMonitor = false;
                    Monitor.Exit(_lock);

                    // Block until the current writer is done with the lock.
                    ManualResetEvent eventRead = _eventReadAvailable;
                    int timeRemaining = bTimeoutInfinite ? timeout : Math.Max(endTime - Environment.TickCount, 0);
                    if (!eventRead.WaitOne(timeRemaining, false))
                        throw new ApplicationException("AcquireReaderLock() - timeout expired");
                }
                _readLockCount++;
            }
            finally
            {
                // The manual-reset read event is cleared once the last waiting reader has gone, so
                // later readers block again until the next writer release.
                if (Interlocked.Decrement(ref _readWaitCount) == 0)
                {
                    _eventReadAvailable.Reset();
                }
                if (bReleaseMonitor)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        public void ReleaseWriterLock()
        {
            bool bWakeupWaitingThreads = false;
            // Released by a thread that does not own the writer lock, this call does nothing.
            lock (_lock)
            {
                // If we do not hold the monitor, then okay to fail silently.

                if ((_writeLockCount > 0) && (_writeThread == Thread.CurrentThread))
                {
                    if (--_writeLockCount == 0)
                    {
                        _writeThread = null;
                        if ((_readWaitCount > 0) || (_writeWaitCount > 0))
                        {
                            bWakeupWaitingThreads = true;
                        }
                    }
                }
            }

            if (bWakeupWaitingThreads)
            {
                // On writer release waiting readers are preferred; on reader release a waiting
                // writer is preferred, which alternates access between them.
                if (_readWaitCount > 0)
                {
                    // Wake up all waiting readers
                    _eventReadAvailable.Set();
                    // Sleep(0) yields so that woken threads can run before the releasing thread
                    // continues.
                    Thread.Sleep(0);
                }
                else if (_writeWaitCount > 0)
                {
                    // Wake up only one waiting writer
                    _eventWriteAvailable.Set();
                    Thread.Sleep(0);
                }
            }
        }

        public void ReleaseReaderLock()
        {
            bool bWakeupWaitingThreads = false;
            lock (_lock)
            {
                if (_readLockCount > 0)
                {
                    // Waiters are woken only when the last reader leaves, since a writer needs
                    // zero readers to proceed.
                    if (--_readLockCount == 0)
                    {
                        if ((_readWaitCount > 0) || (_writeWaitCount > 0))
                        {
                            bWakeupWaitingThreads = true;
                        }
                    }
                }
            }

            if (bWakeupWaitingThreads)
            {
                if (_writeWaitCount > 0)
                {
                    // Wake up only one waiting writer
                    _eventWriteAvailable.Set();
                    Thread.Sleep(0);
                }
                else if (_readWaitCount > 0)
                {
                    // Wake up all waiting readers
                    _eventReadAvailable.Set();
                    Thread.Sleep(0);
                }
            }
        }
    }
}
