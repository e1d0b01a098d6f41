/*
 * Swaps a WPF element's cursor while a nesting counter is above zero, then restores the cursor
 * captured at construction, posting each change to the element's dispatcher.
 */
using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.UI
{
    public class CursorHelper : System.IDisposable
    {
        private FrameworkElement _fe;
        private Cursor _cursor, _oldCursor;
        /// <summary>
        /// Only Set's 0 to 1 step and Reset's 1 to 0 step change the cursor.
        /// </summary>
        private int _counter = 0;

        public CursorHelper(FrameworkElement fe, Cursor cursor, bool applyNow)
        {
            this._fe = fe;
            // Captured once here, so Reset restores the cursor present at construction, not at the
            // first Set.
            this._oldCursor = _fe.Cursor;
            this._cursor = cursor;
            if (applyNow)
                Set();
        }

        ~CursorHelper()
        {
            Reset();
        }

        public void Set()
        {
            if (_counter++ == 0)
            {
                FrameworkElement fe = _fe;
                fe?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    { fe.Cursor = _cursor; }));
            }
        }
        public void Reset()
        {
            if (--_counter == 0)
            {
                FrameworkElement fe = _fe;
                fe?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                { fe.Cursor = _oldCursor; }));
            }
        }

        public bool IsSet { get { return _counter > 0; } }
        public void Dispose()
        {
            if (_counter > 0 && _fe != null)
            {
                // Forcing 1 makes Reset restore in one step however many Sets are outstanding.
                _counter = 1;
                Reset();
                _fe = null;
            }
        }
    }
}
