/*
 * Supports periodic refresh: a disposable update lock, a flag showing whether it is held, and a
 * synchronous update that may be full.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IPeriodicUpdate
    {
        System.IDisposable GetUpdateLock();
        bool IsLockedForUpdate { get; }
        void SyncUpdate(bool fullUpdate, ICommunicationsContext context);
    }
}
