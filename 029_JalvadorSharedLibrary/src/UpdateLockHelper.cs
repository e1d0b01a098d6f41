/*
 * Counts nested update locks. Each GetLock call raises the count, and disposing the returned
 * object lowers it once, so IsLocked is true while any lock is outstanding. MultiLock bundles
 * several disposables so that one Dispose releases them all.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class UpdateLockHelper
    {
        public class MultiLock : IDisposable
        {
            private IEnumerable<IDisposable> _childLocks;

            public MultiLock(params IDisposable[] childLocks) : this((IEnumerable<IDisposable>)childLocks)
            {
            }

            public MultiLock(IEnumerable<IDisposable> childLocks)
            {
                if (childLocks == null)
                {
                    throw new ArgumentNullException("childLocks");
                }

                _childLocks = childLocks;
            }

            /// <summary>
            /// A lock that is never disposed is released here when the garbage collector finalizes
            /// it.
            /// </summary>
            ~MultiLock()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (_childLocks != null)
                {
                    // Null children are skipped, and nulling the list afterwards makes a second
                    // Dispose do nothing.
                    foreach(var childLock in _childLocks)
                    {
                        if (childLock != null)
                        {
                            childLock.Dispose();
                        }
                    }

                    _childLocks = null;
                }
            }
        }

        private class Locker : IDisposable
        {
            private UpdateLockHelper _lockHelper;

            public Locker(UpdateLockHelper lockHelper)
            {
                _lockHelper = lockHelper;
                // Each Locker counts once on creation. The null check in Dispose ensures it is
                // uncounted at most once.
                _lockHelper._lockCount++;
            }

            ~Locker()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (_lockHelper != null)
                {
                    _lockHelper._lockCount--;
                    _lockHelper = null;
                }
            }
        }

        private int _lockCount = 0;
        public int LockCount { get { return _lockCount; } }
        public bool IsLocked { get { return _lockCount > 0; } }

        public IDisposable GetLock()
        {
            return new Locker(this);
        }
    }
}
