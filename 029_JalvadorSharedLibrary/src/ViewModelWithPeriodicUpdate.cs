using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base view model that runs the derived class's SyncUpdateCore only while at least one update
    /// lock from GetUpdateLock or CreateUpdateLock is held. SyncUpdate calls made with no lock
    /// outstanding do nothing.
    /// </summary>
    public abstract class ViewModelWithPeriodicUpdate<TView> : ViewModel<TView>, IPeriodicUpdate
        where TView : System.Windows.FrameworkElement, IView, new()
    {
        public ViewModelWithPeriodicUpdate(Func<TView> viewCreator = null) : base(viewCreator)
    	{
    	}

        private UpdateLockHelper _lockHelper = new UpdateLockHelper();

        /// <summary>
        /// Virtual, so derived classes can change how the public lock is obtained.
        /// </summary>
        public virtual IDisposable GetUpdateLock()
        {
            return CreateUpdateLock();
        }

        public bool IsLockedForUpdate
        {
            get { return _lockHelper.IsLocked; }
        }

        protected IDisposable CreateUpdateLock()
        {
            return _lockHelper.GetLock();
        }

        protected abstract void SyncUpdateCore(bool fullUpdate, Jalvador.CommunicationsLibrary.ICommunicationsContext context);

        public virtual void SyncUpdate(bool fullUpdate, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            if (_lockHelper.IsLocked)
            {
                SyncUpdateCore(fullUpdate, context);
            }
        }
    }
}
