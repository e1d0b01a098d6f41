using System;
using System.Drawing;
using System.Windows.Forms;

using Jalvador.HMI.Support;

namespace Jalvador.HMIClient
{
	/// <summary>
	/// Shows this device's identity as the licensing library (ECD) reports it, which a design
	/// licence is issued for. Where the library is missing it says so.
	/// </summary>
	internal class LicenceManagerForm : Form
	{
		public LicenceManagerForm(Form owner)
		{
			Owner = owner;
			Text = "Licences";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 160);

			TextBox info = new TextBox() { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill };
			info.Text = "ECD: " + Program.ECDVersionStr + Environment.NewLine + "Device id: " + GetDeviceId();
			Button ok = new Button() { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Controls.Add(info);
			Controls.Add(ok);
			AcceptButton = ok;
		}

		static string GetDeviceId()
		{
			try
			{
				byte[] id = new byte[128];
				int size = id.Length;
				if (ECD_Helper.__tbox_get_id(id, ref size) != 0)
					return "not available";
				return Convert.ToBase64String(id, 0, size);
			}
			catch (Exception ex)
			{
				return "licensing library not available (" + ex.GetType().Name + ")";
			}
		}
	}
}
