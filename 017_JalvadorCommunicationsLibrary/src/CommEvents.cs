/*
 * Keeps one multicast handler per event slot, 19 slots in all, plus a bit mask of which slots have
 * subscribers. Adding and removing read the low 24 bits of an event type as one bit per slot,
 * where bit i means slot i, and update the mask under a lock on the instance. Raising picks a
 * single slot from the bits at 24 and above, so handlers added under bit i run only for events
 * whose top byte is i. HasHandler tests the mask against the low bits.
 */
using System;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    public sealed class CommEvents
    {
        private struct Handler
        {
            internal System.EventHandler<JalvadorEventArgs> _handler;
            internal int _mask;

            internal void AddHandler(System.EventHandler<JalvadorEventArgs> h, int mask)
            {
                _handler += h;

                if (_mask == 0)
                    _mask = mask;
            }
        }

        /// <summary>
        /// Gives slot i the mask 1 &lt;&lt; i, which RemoveEventHandler clears from the overall
        /// mask once that slot has no handlers left.
        /// </summary>
        public CommEvents()
        {
            for (int i = 0; i < _handlers.Length; i++)
                _handlers[i]._mask = 1 << i;
        }

        #region Event Managment Methods
        public void AddEventHandler(JalvadorEventArgs.JalvadorEventType_t eventType, EventHandler<JalvadorEventArgs> handler)
        {
            try
            {
                System.Threading.Monitor.Enter(this);

                int events = (int)eventType & 0xFFFFFF;

                // Shifts the bits right by one slot on each pass and stops early once none remain;
                // for example, a low part of 0x5 adds the handler to slots 0 and 2.
                for (int i = 0; events != 0 && i < _handlers.Length; events >>= 1, i++)
                {
                    // add to event if specified
                    if ((events & 0x1) != 0)
                        _handlers[i]._handler += handler;
                }

                _eventsMask |= (int)eventType & 0xFFFFFF;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        public void RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t eventType, EventHandler<JalvadorEventArgs> handler)
        {
            try
            {
                System.Threading.Monitor.Enter(this);

                int events = (int)eventType & 0xFFFFFF;
                
                int i = 0;
                // This loop stops at the slot count, so a bit at index 19 or above is not
                // visited.
                while (events != 0 && i < _handlers.Length)
                {
                    if ((events & 0x1) != 0)
                    {
                        // remove from event if specified
                        _handlers[i]._handler -= handler;

                        // remove mask bits for event if no more handlers attached
                        if(_handlers[i]._handler == null)
                            _eventsMask &= ~_handlers[i]._mask;
                    }
                    events >>= 1;
                    i++;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        #endregion

        #region Raising Events
        public void RaiseEvent(object sender, JalvadorEventArgs e)
        {
            JalvadorEventArgs.JalvadorEventType_t type = e.eventType;

            int index = (int)type >> 24;
            // Reads the slot's delegate into a local once, so the null check and the call use the
            // same list even if a handler is removed meanwhile; no lock is taken here.
            EventHandler<JalvadorEventArgs> handler = _handlers[index]._handler;

            if (handler != null)
                handler(sender, e);
        }
        #endregion

        public bool HasHandler(JalvadorEventArgs.JalvadorEventType_t eventType)
        {
            // True if any slot named in the low 24 bits still has a subscriber.
            return (_eventsMask & (int)eventType & 0xFFFFFF) != 0;
        }

        #region members
        int _eventsMask;
        Handler[] _handlers = new Handler[19];
        #endregion
    }
}
