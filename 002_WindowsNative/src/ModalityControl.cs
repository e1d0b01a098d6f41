using System;
using System.Collections.Generic;

namespace Windows.Native
{
    /// <summary>
    /// Makes a window modal for one thread by disabling the thread's other enabled top-level
    /// windows, and enables exactly those again on exit. Windows disabled before stay disabled.
    /// </summary>
    public class ModalityControl
    {
        private readonly uint _threadId;
        private readonly List<IntPtr> _disabled = new List<IntPtr>();

        public ModalityControl(uint threadId)
        {
            _threadId = threadId;
        }

        /// <summary>
        /// Disables every enabled top-level window of the thread except modalWindow. A second
        /// call before ExitModal only adds windows enabled since.
        /// </summary>
        public void EnterModal(IntPtr modalWindow)
        {
            User32.EnumThreadWindows(_threadId, (hWnd, lParam) =>
            {
                if (hWnd != modalWindow && User32.IsWindowEnabled(hWnd))
                {
                    User32.EnableWindow(hWnd, false);
                    _disabled.Add(hWnd);
                }
                return true;
            }, IntPtr.Zero);
        }

        /// <summary>
        /// Enables again the windows EnterModal disabled.
        /// </summary>
        public void ExitModal()
        {
            foreach (IntPtr hWnd in _disabled)
                User32.EnableWindow(hWnd, true);
            _disabled.Clear();
        }
    }
}
