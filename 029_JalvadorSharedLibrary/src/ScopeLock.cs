/*
 * Provides a process-wide lock with a single holder, identified by a random ticket. GetLock issues
 * a new id only when no id is held, and ReleaseLock clears it only for the matching id.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public static class ScopeLock
    {
        private static int _currentId = 0;

        private static Random _randomLock = new Random(Environment.TickCount); 

        public static bool IsLocked => _currentId != 0;

        public static int GetLock()
        {
            lock (_randomLock)
            {
                int id;
                if (_currentId == 0)
                {
                    id = _randomLock.Next();
                    _currentId = id;
                }
                else
                {
                    // Returns 0 at once when the lock is already held; callers are never blocked
                    // or made to wait.
                    id = 0;
                }
                return id;
            }
        }

        public static bool ReleaseLock(int lockId)
        {
            lock (_randomLock)
            {
                // A wrong or stale id leaves the lock held and returns false.
                if (_currentId == lockId)
                {
                    _currentId = 0;
                    return true;
                }
                return false;
            }
        }
    }
}
