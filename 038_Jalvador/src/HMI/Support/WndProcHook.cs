using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Lets code see chosen window messages of a control before the control does: a callback per
    /// (control, message). A callback that sets handled keeps the message from the control and
    /// its return value becomes the message result. The hook follows the control's handle when
    /// it is recreated.
    /// </summary>
    internal static class WndProcHook
    {
        public delegate int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled);

        private static readonly Dictionary<Control, Hook> s_Hooks = new Dictionary<Control, Hook>();

        public static void HookWndProc(Control control, WndProcCallback callback, uint msg)
        {
            lock (s_Hooks)
            {
                Hook hook;
                if (!s_Hooks.TryGetValue(control, out hook))
                {
                    hook = new Hook(control);
                    s_Hooks.Add(control, hook);
                }
                hook.Callbacks[msg] = callback;
            }
        }

        public static void HookWndProc(Control control, WndProcCallback callback, int msg)
        {
            HookWndProc(control, callback, (uint)msg);
        }

        public static void UnhookWndProc(Control control, uint msg)
        {
            lock (s_Hooks)
            {
                Hook hook;
                if (s_Hooks.TryGetValue(control, out hook))
                {
                    hook.Callbacks.Remove(msg);
                    if (hook.Callbacks.Count == 0)
                    {
                        hook.Detach();
                        s_Hooks.Remove(control);
                    }
                }
            }
        }

        public static void UnhookWndProc(Control control, int msg)
        {
            UnhookWndProc(control, (uint)msg);
        }

        private sealed class Hook : NativeWindow
        {
            private readonly Control _control;
            public readonly Dictionary<uint, WndProcCallback> Callbacks = new Dictionary<uint, WndProcCallback>();

            public Hook(Control control)
            {
                _control = control;
                // Reading Handle makes the control's window if it has none yet, as a hook needs
                // one: the keypads want theirs from their constructor on.
                AssignHandle(_control.Handle);
                _control.HandleCreated += OnHandleCreated;
                _control.HandleDestroyed += OnHandleDestroyed;
                _control.Disposed += OnDisposed;
            }

            public void Detach()
            {
                _control.HandleCreated -= OnHandleCreated;
                _control.HandleDestroyed -= OnHandleDestroyed;
                _control.Disposed -= OnDisposed;
                if (Handle != IntPtr.Zero)
                    ReleaseHandle();
            }

            void OnHandleCreated(object sender, EventArgs e)
            {
                if (Handle != IntPtr.Zero)
                    ReleaseHandle();
                AssignHandle(_control.Handle);
            }

            void OnHandleDestroyed(object sender, EventArgs e)
            {
                if (Handle != IntPtr.Zero)
                    ReleaseHandle();
            }

            void OnDisposed(object sender, EventArgs e)
            {
                lock (s_Hooks)
                {
                    Detach();
                    s_Hooks.Remove(_control);
                }
            }

            protected override void WndProc(ref Message m)
            {
                WndProcCallback callback;
                lock (s_Hooks)
                {
                    Callbacks.TryGetValue((uint)m.Msg, out callback);
                }
                if (callback != null)
                {
                    bool handled = false;
                    int result = callback(m.HWnd, (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64(), ref handled);
                    if (handled)
                    {
                        m.Result = new IntPtr(result);
                        return;
                    }
                }
                base.WndProc(ref m);
            }
        }
    }
}
