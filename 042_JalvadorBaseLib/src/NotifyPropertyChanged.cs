/*
 * Implements property-change notification with lock-free subscription: each add or remove builds a
 * new combined delegate and publishes it with a compare-exchange, retrying if another thread
 * changed the field in the meantime. Raising an event reads the field once into a local, so a
 * concurrent unsubscribe cannot null it between the check and the call. The derived class raises
 * each change on the instance event first, then on a static event shared by all its instances.
 * Clones made through MemberwiseCloneNoEvents start with no subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.BaseLib {
    public class NotifyPropertyChangedBase : INotifyPropertyChanged {
        private PropertyChangedEventHandler m_PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler h = m_PropertyChanged;
                PropertyChangedEventHandler nh;
                // Retry until the field still holds the value the new delegate was built from; h
                // receives the value actually found, so a lost race starts over from the latest
                // list.
                do {
                    nh = h;
                    PropertyChangedEventHandler nh2 = (PropertyChangedEventHandler)Delegate.Combine(nh, value);
                    h = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_PropertyChanged, nh2, nh);
                } while ((object)h != (object)nh);
		    } 
		    remove {
                PropertyChangedEventHandler h = m_PropertyChanged;
                PropertyChangedEventHandler nh;
                do {
                    nh = h;
                    // Removing a handler that is not subscribed leaves the list unchanged, and the
                    // exchange then succeeds harmlessly.
                    PropertyChangedEventHandler nh2 = (PropertyChangedEventHandler)Delegate.Remove(nh, value);
                    h = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_PropertyChanged, nh2, nh);
                } while ((object)h != (object)nh);
		    }
        }

        protected virtual void NotifyPropertyChanged(string propertyName) {
            PropertyChangedEventHandler ev = m_PropertyChanged;
            if (null != ev) {
                ev(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void RemoveAllPropertyChangedHandlers()
        {
            PropertyChangedEventHandler ev = m_PropertyChanged;
            if (ev != null) {
                // Iterates a snapshot of the invocation list; each entry goes through the event's
                // remove accessor.
                Delegate[] s = ev.GetInvocationList();
                foreach (Delegate handler in s) {
                    this.PropertyChanged -= (PropertyChangedEventHandler)handler;
                }
            }
        }

        protected virtual object MemberwiseCloneNoEvents() {
            NotifyPropertyChangedBase ret = this.MemberwiseClone() as NotifyPropertyChangedBase;
            // MemberwiseClone copies the handler reference, so without this the clone would notify
            // the original's subscribers.
            ret.RemoveAllPropertyChangedHandlers();
            return ret;
        }
    }

    public class NotifyPropertyChangedBaseEx : NotifyPropertyChangedBase {
        /// <summary>
        /// Static, so one subscriber list covers every instance of this class and its subclasses.
        /// </summary>
        private static PropertyChangedEventHandler m_PropertyChangedStatic;
        public static event PropertyChangedEventHandler PropertyChangedStatic {
            add {
                PropertyChangedEventHandler h = m_PropertyChangedStatic;
                PropertyChangedEventHandler nh;
                do {
                    nh = h;
                    PropertyChangedEventHandler nh2 = (PropertyChangedEventHandler)Delegate.Combine(nh, value);
                    h = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_PropertyChangedStatic, nh2, nh);
                } while ((object)h != (object)nh);
            } 
            remove {
                PropertyChangedEventHandler h = m_PropertyChangedStatic;
                PropertyChangedEventHandler nh;
                do {
                    nh = h;
                    PropertyChangedEventHandler nh2 = (PropertyChangedEventHandler)Delegate.Remove(nh, value);
                    h = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_PropertyChangedStatic, nh2, nh);
                } while ((object)h != (object)nh);
            }
        }

        protected override void NotifyPropertyChanged(string propertyName)
        {
 	        base.NotifyPropertyChanged(propertyName);
            PropertyChangedEventHandler ev = m_PropertyChangedStatic;
            if (null != ev) {
                ev(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
