using System;
using System.Windows.Forms;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    /// <summary>
    /// A hidden window whose handle is given to a native module (the project database) so that it
    /// can send its notifications; each message that reaches the window is passed on to
    /// WndProcCallback.
    /// </summary>
    public class MessageWindow : IDisposable
    {
        private readonly Receiver _receiver;

        public MessageWindow()
        {
            _receiver = new Receiver(this);
            _receiver.CreateHandle(new CreateParams());
        }

        /// <summary>
        /// Receives every message sent to the window.
        /// </summary>
        public event WndProcCallback WndProcCallback;

        /// <summary>
        /// The handle of the window, to which the messages are sent.
        /// </summary>
        public IntPtr Hwnd
        {
            get { return _receiver.Handle; }
        }

        public void Dispose()
        {
            _receiver.DestroyHandle();
        }

        private sealed class Receiver : NativeWindow
        {
            private readonly MessageWindow _owner;

            public Receiver(MessageWindow owner)
            {
                _owner = owner;
            }

            protected override void WndProc(ref Message m)
            {
                _owner.WndProcCallback?.Invoke((uint)m.Msg, m.WParam, m.LParam);
                base.WndProc(ref m);
            }
        }
    }
}
