using System;
using System.Drawing;
using System.Windows.Forms;

namespace UpdaterApp
{
	/// <summary>
	/// Asks the user which product the device is, when neither the hardware nor Product.id tells.
	/// The given product is chosen at the start.
	/// </summary>
	public class ProductSelector : Form
	{
		private RadioButton radioUniplay;
		private RadioButton radioPendant;
		private Button buttonOK;

		public ProductSelector(string productID)
		{
			this.SuspendLayout();
			this.Text = "Select the product";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ClientSize = new Size(240, 150);

			radioUniplay = NewProductButton(Device.Product_Uniplay, 10, productID);
			radioPendant = NewProductButton(Device.Product_Pendant, 50, productID);

			buttonOK = new Button();
			buttonOK.Text = "OK";
			buttonOK.Bounds = new Rectangle(80, 100, 80, 36);
			buttonOK.DialogResult = DialogResult.OK;
			this.Controls.Add(buttonOK);
			this.AcceptButton = buttonOK;
			this.ResumeLayout(false);
		}

		private RadioButton NewProductButton(string product, int top, string productID)
		{
			RadioButton radio = new RadioButton();
			radio.Text = product;
			radio.Tag = product;
			radio.Bounds = new Rectangle(20, top, 200, 32);
			radio.Checked = (product == productID);
			this.Controls.Add(radio);
			return radio;
		}

		/// <summary>
		/// The chosen product; null when none is chosen or the dialogue was cancelled.
		/// </summary>
		public string Selected
		{
			get
			{
				if (this.DialogResult == DialogResult.Cancel)
				{
					return null;
				}
				foreach (RadioButton radio in new RadioButton[] { radioUniplay, radioPendant })
				{
					if (radio.Checked)
					{
						return (string)radio.Tag;
					}
				}
				return null;
			}
		}
	}
}
