using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMIClient
{
    /// <summary>
    /// A modal message over the engine form that closes on OK or by itself after a timeout.
    /// </summary>
    internal class InformationDialog : Form
    {
        private readonly Label _message;
        private readonly Button _ok;
        private readonly Timer _timer;

        public InformationDialog(Form owner)
        {
            Owner = owner;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            Text = "Information";
            ClientSize = new Size(420, 160);

            _message = new Label() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            _ok = new Button() { Text = "OK", Dock = DockStyle.Bottom, Height = 36, DialogResult = DialogResult.OK };
            Controls.Add(_message);
            Controls.Add(_ok);
            AcceptButton = _ok;

            _timer = new Timer();
            _timer.Tick += delegate
            {
                _timer.Stop();
                DialogResult = DialogResult.OK;
            };
        }

        /// <summary>
        /// Shows the message until OK or until the timeout (milliseconds; 0 or less: no timeout).
        /// </summary>
        public DialogResult ShowDialog(string message, int timeout)
        {
            _message.Text = message;
            if (timeout > 0)
            {
                _timer.Interval = timeout;
                _timer.Start();
            }
            try
            {
                return ShowDialog(Owner);
            }
            finally
            {
                _timer.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
