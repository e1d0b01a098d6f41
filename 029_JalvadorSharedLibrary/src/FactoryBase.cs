/*
 * Base for factories whose register and unregister steps are filled in by derived classes. It
 * tracks whether registration is active, so Unregister runs OnUnregister only once per Register.
 */
namespace Jalvador.SharedLibrary
{
    public abstract class FactoryBase : IFactoryBase
    {
        #region Private Section

        private bool _isRegistered;

        #endregion

        #region Abstract Section

        protected abstract void OnRegister();

        protected abstract void OnUnregister();

        #endregion

        #region Protected Section

        protected FactoryBase()
        {
        }
        #endregion

        #region Public Section

        public bool IsRegistered
        {
            get { return _isRegistered; }
        }

        public virtual void Register()
        {
            // Calling Register on a factory that is already registered first undoes the old
            // registration; if OnRegister throws, IsRegistered stays false.
            Unregister();
            OnRegister();
            _isRegistered = true;
        }

        public void Unregister()
        {
            if (_isRegistered)
            {
                OnUnregister();
                _isRegistered = false;
            }
        }

        #endregion
    }
}
