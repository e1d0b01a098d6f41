using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Keeps track of the design's controls that can take the focus and of the one that had it
    /// last, so a page gets its focus back when it is shown again.
    /// </summary>
    public class TVBFocusManager
    {
        private readonly List<Control> _controls = new List<Control>();
        private Control _lastFocused;

        public Control LastFocused
        {
            get { return _lastFocused; }
        }

        public void Subscribe(Control control)
        {
            if (control == null || _controls.Contains(control))
                return;
            _controls.Add(control);
            control.GotFocus += OnGotFocus;
            control.Disposed += OnDisposed;
        }

        /// <summary>
        /// Forgets all controls (a new design loads).
        /// </summary>
        public void Clear()
        {
            foreach (Control c in _controls)
            {
                c.GotFocus -= OnGotFocus;
                c.Disposed -= OnDisposed;
            }
            _controls.Clear();
            _lastFocused = null;
        }

        void OnGotFocus(object sender, EventArgs e)
        {
            _lastFocused = sender as Control;
        }

        void OnDisposed(object sender, EventArgs e)
        {
            Control c = (Control)sender;
            c.GotFocus -= OnGotFocus;
            c.Disposed -= OnDisposed;
            _controls.Remove(c);
            if (_lastFocused == c)
                _lastFocused = null;
        }
    }
}
