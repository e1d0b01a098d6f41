// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow (.NET Compact Framework): a hidden window
// whose messages go to WndProc. Here it is a desktop NativeWindow.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow : IDisposable
    {
        private readonly Receiver _receiver;

        public MessageWindow()
        {
            _receiver = new Receiver(this);
            _receiver.CreateHandle(new CreateParams());
        }

        /// <summary>The window's handle, to which messages are sent.</summary>
        public IntPtr Hwnd
        {
            get { return _receiver.Handle; }
        }

        protected virtual void WndProc(ref Message m)
        {
            _receiver.CallDefault(ref m);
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
                _owner.WndProc(ref m);
            }

            public void CallDefault(ref Message m)
            {
                base.WndProc(ref m);
            }
        }
    }
}
