using System;
using System.Collections;
using System.Collections.Generic;

using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Helper class that connects to the CommEvents.ProgressEvent and forwards it to the IProgressIndicator
    /// </summary>
    public class ConnectionProgressHelper : SimpleProgressHelper
    {
        /// <summary>
        /// Event source this helper subscribes to; set to null in Dispose so the handler is removed
        /// only once.
        /// </summary>
        CommEvents _events;

        /// <summary>
        /// All live helpers in creation order. Only the most recently created helper that has not
        /// been disposed reacts to progress events, so nested dialogs do not fight over the
        /// indicator.
        /// </summary>
        static List<ConnectionProgressHelper> _helpers = new List<ConnectionProgressHelper>();

        /// <summary>
        /// Percentage offset added to all external output
        /// </summary>
        public double Offset { get; set; }
        /// <summary>
        /// Percentage scale applied to all external output after removing the Offset
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Creates an instance of ConnectionProgressHelper that works with a given IProgressIndicator
        /// </summary>
        /// <param name="events">CommEvents failsafe or DataCollection for firing events upon comminuations completion or cancellation</param>
        /// <param name="progress">The IProgressIndicator that receieves the progress</param>
        public ConnectionProgressHelper(CommEvents events, IProgressIndicator progress)
            : base(progress)
        {
            _events = events;
            Offset = 0;
            Scale = 1;

            // Register under the list lock, because helpers can be created and disposed on
            // different threads.
            lock (((ICollection)_helpers).SyncRoot)
            {
                _helpers.Add(this);
            }

            // With no indicator or no event source there is nothing to forward, so no handler is
            // attached.
            if ((Progress != null) && (_events != null))
            {
                _events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.COMM_PROGRESS, OnProgressHandle);
            }
        }

        /// <summary>
        /// Forwards one communications event to the indicator. The handler is skipped unless this
        /// helper is the last one in the shared list.
        /// </summary>
        void OnProgressHandle(object o, JalvadorEventArgs e)
        {
            lock (_instanceLock)
            {
                if (Progress != null)
                {
                    lock (((ICollection)_helpers).SyncRoot)
                    {
                        // An older helper stays subscribed but goes quiet until every newer helper
                        // has been disposed.
                        if ((_helpers.Count == 0) || (_helpers[_helpers.Count - 1] != this))
                        {
                            return;
                        }
                    }
                    switch (e.eventType)
                    {
                        case JalvadorEventArgs.JalvadorEventType_t.COMM_START:
                            {
                                Init(true, false, Offset);
                                break;
                            }
                        case JalvadorEventArgs.JalvadorEventType_t.JALVADOR_MESSAGE_AVAILABLE:
                            {
                                Progress.LogMessage(e.eventString);
                                break;
                            }
                        case JalvadorEventArgs.JalvadorEventType_t.JALVADOR_FILE_PROGRESS:
                            {
                                // Raw percentage is scaled and then offset. For example, eventInt
                                // 50 with Scale 0.5 and Offset 25 shows 50.
                                Progress.Percentage = ((e.eventInt * Scale) + Offset);
                                break;
                            }
                        case JalvadorEventArgs.JalvadorEventType_t.COMM_END:
                            {
                                Progress.IsVisible = false;
                                break;
                            };
                        default: break;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Unsubscribe, leave the shared list, then dispose the base, all under the instance
            // lock, so a running handler finishes first.
            lock (_instanceLock)
            {
                if (_events != null)
                {
                    _events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.COMM_PROGRESS, OnProgressHandle);
                    _events = null;
                }
                lock (((ICollection)_helpers).SyncRoot)
                {
                    _helpers.Remove(this);
                }
                base.Dispose();
            }
        }
    }
}
