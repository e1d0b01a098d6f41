/*
 * Base for wrappers around one ENI configuration object of type T. Load clears earlier errors,
 * stores the object and then lets the subclass raise its change events, and Save hands the same
 * object back while clearing the modified flag.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;


namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public abstract class BaseElement<T> : ErrorLogImpl
    {
        protected T _config;
        private bool _isModified;

        protected abstract void RaiseEvents();
        public abstract void Reset();
        public abstract void CheckForErrors();

        /// <summary>
        /// Reset is an abstract call made from the base constructor, so the derived override runs
        /// before the derived constructor body has set any of that class's fields.
        /// </summary>
        protected BaseElement() : base("ENI")
        {
            Reset();
        }

        public virtual void Load(T config)
        {
            ClearErrors();

            _config = config;
            RaiseEvents();
        }

        /// <summary>
        /// Errors of a configuration element are found again by every check, so they can be
        /// cleared.
        /// </summary>
        public ErrorEntry RaiseError(string message, LogMessageType type)
        {
            return RaiseError(message, type, true);
        }

        public virtual T Save()
        {
            // Saving counts as the point where the element is no longer modified, so listeners to
            // IsModified see it drop to false here.
            IsModified = false;

            return _config;
        }
        public virtual bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged("IsModified");
                }
            }
        }
    }
}
