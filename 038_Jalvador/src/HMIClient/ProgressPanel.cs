/*
 * Shows two status labels above and below a progress bar that runs from 0 to 100. The panel is
 * hidden until a caller shows it, and callers drive it through its public fields.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;

namespace Jalvador.HMIClient
{
	internal class ProgressPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProgressPanel()
		{
			// Set before InitializeComponent, so the panel stays hidden until a caller sets
			// Visible.
			this.Visible = false;
	
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         this.Status1 = new System.Windows.Forms.Label();
         this.Status2 = new System.Windows.Forms.Label();
         this.ProgressBar = new Jalvador.HMI.Controls.TVBProgressBar();
         this.SuspendLayout();
         // 
         // Status1
         // 
         this.Status1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.Status1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(204)), ((System.Byte)(204)));
         this.Status1.Location = new System.Drawing.Point(188, 22);
         this.Status1.Name = "Status1";
         this.Status1.Size = new System.Drawing.Size(424, 28);
         this.Status1.Text = "Loading screen ";
         this.Status1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
         // 
         // Status2
         // 
         this.Status2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.Status2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(204)), ((System.Byte)(204)));
         this.Status2.ForeColor = System.Drawing.Color.Black;
         this.Status2.Location = new System.Drawing.Point(132, 91);
         this.Status2.Name = "Status2";
         this.Status2.Size = new System.Drawing.Size(536, 60);
         this.Status2.Text = "msg";
         this.Status2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
         // 
         // ProgressBar
         // 
         this.ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.ProgressBar.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(204)), ((System.Byte)(204)));
         this.ProgressBar.BorderThickness = 1;
         this.ProgressBar.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(102)), ((System.Byte)(204)));
         this.ProgressBar.Location = new System.Drawing.Point(269, 53);
         this.ProgressBar.Maximum = 100;
         this.ProgressBar.Minimum = 0;
         this.ProgressBar.Name = "ProgressBar";
         this.ProgressBar.Orientation = System.Windows.Forms.Orientation.Horizontal;
         this.ProgressBar.Size = new System.Drawing.Size(262, 10);
         this.ProgressBar.TabIndex = 3;
         this.ProgressBar.Value = 40;
         // 
         // ProgressPanel
         // 
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
         this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(204)), ((System.Byte)(204)));
         this.Controls.Add(this.Status2);
         this.Controls.Add(this.Status1);
         this.Controls.Add(this.ProgressBar);
         this.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
         this.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
         this.Location = new System.Drawing.Point(0, 155);
         this.Name = "ProgressPanel";
         this.Size = new System.Drawing.Size(800, 176);
         this.ResumeLayout(false);

      }
		#endregion

		/// <summary>
		/// Public so other code can set Value and the Status1 and Status2 texts directly.
		/// </summary>
		public Jalvador.HMI.Controls.TVBProgressBar ProgressBar;
		public System.Windows.Forms.Label Status1;
		public System.Windows.Forms.Label Status2;
	}
}
