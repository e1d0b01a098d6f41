/*
 * A modal error dialog that shows a message beside an error icon. Callers use the two-string
 * ShowDialog overload, which fills the controls and then opens the base modal dialog. When detail
 * text is supplied, a Details button swaps the message for that text once. OK closes the dialog
 * with an OK result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SimulatorForm
{
	/// <summary>
	/// Summary description for CommunicationsParameterError.
	/// </summary>
	public class CommunicationsParameterError : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox ErrorIcon;
		private System.Windows.Forms.TextBox ErrorMessage;
		private System.Windows.Forms.Button buttonOK;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buttonDetails;



		#region Accessors

		/// <summary>
		/// Kept from ShowDialog until Details is clicked; null means no Details button.
		/// </summary>
		protected string ErrorDetails;
		#endregion
		public CommunicationsParameterError()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				System.GC.KeepAlive(this);
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommunicationsParameterError));
			this.ErrorIcon = new System.Windows.Forms.PictureBox();
			this.ErrorMessage = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonDetails = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.ErrorIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// ErrorIcon
			// 
			this.ErrorIcon.Location = new System.Drawing.Point(13, 13);
			this.ErrorIcon.Name = "ErrorIcon";
			this.ErrorIcon.Size = new System.Drawing.Size(56, 50);
			this.ErrorIcon.TabIndex = 0;
			this.ErrorIcon.TabStop = false;
			// 
			// ErrorMessage
			// 
			this.ErrorMessage.Location = new System.Drawing.Point(76, 13);
			this.ErrorMessage.Multiline = true;
			this.ErrorMessage.Name = "ErrorMessage";
			this.ErrorMessage.ReadOnly = true;
			this.ErrorMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.ErrorMessage.Size = new System.Drawing.Size(430, 159);
			this.ErrorMessage.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(431, 178);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonDetails
			// 
			this.buttonDetails.Location = new System.Drawing.Point(350, 178);
			this.buttonDetails.Name = "buttonDetails";
			this.buttonDetails.Size = new System.Drawing.Size(75, 23);
			this.buttonDetails.TabIndex = 3;
			this.buttonDetails.Text = "Details...";
			this.buttonDetails.UseVisualStyleBackColor = true;
			this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
			// 
			// CommunicationsParameterError
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(518, 213);
			this.Controls.Add(this.buttonDetails);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.ErrorMessage);
			this.Controls.Add(this.ErrorIcon);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CommunicationsParameterError";
			this.Text = "Communications Parameter Error";
			((System.ComponentModel.ISupportInitialize)(this.ErrorIcon)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public virtual DialogResult ShowDialog(string ErrorMessage, string ErrorDetails) 
		{
			// The title is reset on every call, replacing the designer's caption.
			this.Text="MC400Simulator";
            this.ErrorIcon.Image = new Icon(SystemIcons.Error, 40, 40).ToBitmap();
			this.ErrorMessage.Text=ErrorMessage;
			// With no selection and the caret at the start, the text opens unhighlighted and
			// scrolled to the top.
			this.ErrorMessage.SelectionLength=0;
			this.ErrorMessage.SelectionStart=0;
			this.ErrorDetails=ErrorDetails;
			// Only null hides the button, so an empty string still shows a usable Details button.
			this.buttonDetails.Enabled= ErrorDetails != null;
			this.buttonDetails.Visible= ErrorDetails != null;
			System.GC.KeepAlive(this);
			return ShowDialog();
		}

		private void buttonDetails_Click(object sender, System.EventArgs e)
		{
			ErrorMessage.Text=ErrorDetails;
			ErrorMessage.SelectionLength=0;
			ErrorMessage.SelectionStart=0;
			// It is disabled after one use because the message has already been replaced and
			// cannot be restored.
			this.buttonDetails.Enabled=false;
			System.GC.KeepAlive(this);
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}
	}
}
