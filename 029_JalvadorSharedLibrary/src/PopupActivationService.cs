/*
 * Tracks open popups in registration order and reacts when the WPF application loses or regains
 * activation. Registering the first popup creates a weak-event listener on Application.Current,
 * and unregistering the last one disposes it. On deactivation, popups are force-closed from the
 * most recently registered backward until one reports unsaved modifications. On activation, the
 * last registered popup gets focus. The static EnableService flag suspends both reactions without
 * detaching the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// This class takes care about the activation of dialogs if another application is brought to front by its taskbar button
    /// </summary>
    public static class PopupActivationService
    {
        #region public static bool HasLockedPopup
        /// <summary>
        /// True when any registered popup that implements IPopupEditor reports IsModified, wherever
        /// it sits in the list.
        /// </summary>
        public static bool HasLockedPopup
        {
            get
            {
                foreach (var p in _popups)
                {
                    var pe = p as IPopupEditor;
                    if (pe != null && pe.IsModified)
                    {
                        return true;
                    }
                }
                return false;
            }
        } 
        #endregion

        private static IDisposable _listener = null;
        /// <summary>
        /// Handed to the listener by reference, so later registrations are seen without recreating
        /// it. The end of the list is the most recently registered popup.
        /// </summary>
        private static readonly List<IPopup> _popups = new List<IPopup>();

        public static bool EnableService = true;

        private class EventListener : IWeakEventListener, IDisposable
        {
            #region private readonly IEnumerable<IPopup> _registeredPopups;
            private readonly IEnumerable<IPopup> _registeredPopups;
            #endregion

            public EventListener(IEnumerable<IPopup> registeredPopups)
            {
                _registeredPopups = registeredPopups;
                // Removing before adding keeps the listener from being subscribed twice to the
                // same event.
                ApplicationWeakEventManager.Deactivated.RemoveListener(Application.Current, this);
                ApplicationWeakEventManager.Deactivated.AddListener(Application.Current, this);
                ApplicationWeakEventManager.Activated.RemoveListener(Application.Current, this);
                ApplicationWeakEventManager.Activated.AddListener(Application.Current, this);
            }

            #region IWeakEventListener Members

            public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
            {
                if (managerType == typeof(ApplicationWeakEventManager.Deactivated))
                {
                    if (EnableService)
                    {
                        // Reversing a copy leaves the shared list in registration order, and the
                        // loop walks this snapshot rather than the live list.
                        var popups = _registeredPopups.ToList();
                        popups.Reverse(); // The last activated popup has to be the first in the list
                        foreach (var p in popups)
                        {
                            var pe = p as IPopupEditor;
                            if (pe != null && pe.IsModified)
                            {
                                // a non-closing popup is on the stack ... no more popups have to be closed over this one
                                break;
                            }
                            // With registrations A, B (modified), C: C is closed, then B stops the
                            // loop, so A and B stay open.
                            p.ForceClose(false);
                        }
                    }
                    // Reported as handled even when EnableService is false and nothing was done.
                    return true; // event was handled
                }
                if (managerType == typeof(ApplicationWeakEventManager.Activated))
                {
                    if (EnableService)
                    {
                        var p = _registeredPopups.LastOrDefault();
                        if (p != null)
                        {
                            p.GrabFocus(true);
                        }
                    }
                    return true;
                }
                return false; // event was not handled
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                ApplicationWeakEventManager.Deactivated.RemoveListener(Application.Current, this);
                ApplicationWeakEventManager.Activated.RemoveListener(Application.Current, this);
            }
            #endregion
        }

        #region Public Methodes
        public static void RegisterPopup(IPopup popup)
        {
            _popups.Add(popup);
            // A count of 1 right after adding means the list was empty, so only the first
            // registration creates the listener.
            if(_popups.Count == 1)
            {
                _listener = new EventListener(_popups);
            }
        }

        public static void UnregisterPopup(IPopup popup)
        {
            // Remove drops only the first matching entry, so a popup registered twice stays listed
            // once and keeps the listener alive.
            _popups.Remove(popup);
            if (_popups.Count == 0 && _listener != null)
            {
                _listener.Dispose();
                _listener = null;
            }
        } 
        #endregion
    }
}
