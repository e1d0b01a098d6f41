using System;
using System.Windows.Forms;

namespace Jalvador.HMIClient
{
	/// <summary>
	/// Asks for the file a screen capture is saved to. AskFileName runs on an STA thread (see
	/// STA_Invoker) and leaves fileName null when the user cancels.
	/// </summary>
	internal class CaptureFileRequest
	{
		public Form form;
		public string fileName;
		public bool topMost;

		public void AskFileName()
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Title = "Save screen capture";
				dlg.Filter = "PNG image (*.png)|*.png|JPEG image (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp";
				dlg.DefaultExt = "png";
				dlg.FileName = "capture.png";
				fileName = dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
			}
		}
	}
}
