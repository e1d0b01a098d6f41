using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMIClient
{
	/// <summary>
	/// The keyboard hook tester: lists the keys the engine form's global keyboard hook reports.
	/// </summary>
	internal class KeyHookInfoForm : Form
	{
		private readonly JalvadorEngineForm _engine;
		private readonly ListBox _keys;

		public KeyHookInfoForm(JalvadorEngineForm engine)
		{
			_engine = engine;
			Text = "Keyboard hook test";
			ClientSize = new Size(300, 260);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			_keys = new ListBox() { Dock = DockStyle.Fill };
			Controls.Add(_keys);
			_engine.GlobalKbdHook += OnKey;
		}

		void OnKey(uint keyCode, bool keyUp)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
			{
				BeginInvoke(new JalvadorEngineForm.GlobalKeyHookHandler(OnKey), keyCode, keyUp);
				return;
			}
			_keys.Items.Insert(0, String.Format("0x{0:X2} {1} {2}", keyCode, (Keys)keyCode, keyUp ? "up" : "down"));
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			_engine.GlobalKbdHook -= OnKey;
			base.OnFormClosed(e);
		}
	}
}
