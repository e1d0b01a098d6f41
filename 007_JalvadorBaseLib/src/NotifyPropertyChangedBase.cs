using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Base class for all classes having properties that trigger UI updates.
    /// </summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		/// <summary>
		/// While false, notifications are dropped and never replayed later.
		/// </summary>
		protected bool _enableNotifications = true;

        /// <summary>
        /// Instance level PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify PropertyChanged for a given property. Does nothing while notifications are disabled.
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (!_enableNotifications)
            {
                return;
            }
            // Overrides of the Core method see every notification that passes the enabled check.
            NotifyPropertyChangedCore(PropertyChanged, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Actual virtual method to send a notification to a specified handler. Override to inject code or block actual passihng.
        /// </summary>
        /// <param name="propertyChanged"></param>
        /// <param name="args"></param>
        protected virtual void NotifyPropertyChangedCore(
            PropertyChangedEventHandler propertyChanged, PropertyChangedEventArgs args)
        {
            if (propertyChanged != null)
            {
                propertyChanged(this, args);
            }

        }
        /// <summary>
        /// Removes all event handlers for the PropertyChanged event. This includes any events set in the UI.
        /// </summary>
        private void RemoveAllPropertyChangedHandlers()
        {
            // Each subscriber is removed in turn, leaving PropertyChanged null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                foreach (var @delegate in handler.GetInvocationList())
                {
                    PropertyChanged -= (PropertyChangedEventHandler)@delegate;
                }
            }
        }


        /// <summary>
        /// Prevents UI property change notifications by disabling notifications. Should wrap group updates in a using() statement.
        /// </summary>
        /// <returns>An object that disposes of the change notification blocking.</returns>
        protected IDisposable DisableNotifications()
        {
            // Scopes do not nest: the first Dispose sets notifications to enabled whatever the
            // earlier state or other open scopes.
            return new NotificationDisabler(this);
        }

        private class NotificationDisabler : IDisposable
        {
            private NotifyPropertyChangedBase _instance;
            public NotificationDisabler(NotifyPropertyChangedBase instance)
            {
                _instance = instance;
                _instance._enableNotifications = false;
            }
            public void Dispose()
            {
                // A second Dispose does nothing.
                if (_instance != null)
                {
                    _instance._enableNotifications = true;
                    _instance = null;
                }
            }
        }

		protected virtual object MemberwiseCloneNoEvents()
		{
			// MemberwiseClone copies the event field, so the clone would notify the original's
			// subscribers; they are detached from the clone only.
			var c = MemberwiseClone() as NotifyPropertyChangedBase;
			c.RemoveAllPropertyChangedHandlers();
			return c;
		}
	}
}
