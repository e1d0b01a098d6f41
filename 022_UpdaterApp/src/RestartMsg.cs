using System;
using System.Drawing;
using System.Windows.Forms;

namespace UpdaterApp
{
	/// <summary>
	/// Full-screen message that the device must be restarted to complete the installation. A
	/// device that can reboot from software also gets a button that restarts it.
	/// </summary>
	class RestartMsg : Form
	{
		private Label labelMessage;
		private Button buttonRestart;

		public RestartMsg(string message, bool canReboot)
		{
			this.SuspendLayout();
			this.Text = "Update";
			this.WindowState = FormWindowState.Maximized;

			labelMessage = new Label();
			labelMessage.Dock = DockStyle.Fill;
			labelMessage.TextAlign = ContentAlignment.MiddleCenter;
			labelMessage.Font = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Bold);
			labelMessage.Text = message;
			this.Controls.Add(labelMessage);

			if (canReboot)
			{
				buttonRestart = new Button();
				buttonRestart.Dock = DockStyle.Bottom;
				buttonRestart.Height = 48;
				buttonRestart.Text = "Restart now";
				buttonRestart.Click += new EventHandler(buttonRestart_Click);
				this.Controls.Add(buttonRestart);
			}
			this.ResumeLayout(false);
		}

		private void buttonRestart_Click(object sender, EventArgs e)
		{
			Device.Reboot();
		}
	}
}
