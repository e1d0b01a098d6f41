using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMIClient
{
	/// <summary>
	/// Shows the client's versions, the display size it reports to the controller and the
	/// system it runs on.
	/// </summary>
	internal class SystemInformationForm : Form
	{
		public SystemInformationForm(int screenWidth, int screenHeight)
		{
			Text = "System Information";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(380, 220);

			TextBox info = new TextBox() { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
			info.Text = String.Join(Environment.NewLine, new string[] {
				"Client: " + Program.Version,
				Program.TECPVersionStr,
				"Build date: " + Program.BuildDate.ToString("d MMM yyyy"),
				"ECD: " + Program.ECDVersionStr,
				String.Format("Display: {0} x {1}", screenWidth, screenHeight),
				"Screen: " + Screen.PrimaryScreen.Bounds.Size,
				"OS: " + Environment.OSVersion,
				"CLR: " + Environment.Version,
			});
			Button ok = new Button() { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Controls.Add(info);
			Controls.Add(ok);
			AcceptButton = ok;
		}
	}
}
