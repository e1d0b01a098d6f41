using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Jalvador.HMIClient {
    internal partial class FrontPanel : UserControl {
        private PictureBox pictureBox_UniplayLogo;
        private Label MCIPAddressLabel;
        private Label LocalIPLabel;
        private Label label_Version;
        private Label label_VersionStr;
        private Label label_MC464IPAddressStr;
        private Label label_LocalIPStr;
        private PictureBox pictureBox_JalvadorLogo;
        private Label label_Message;
        private HMI.Controls.TVBButton button_MCIPAddress;


        private IContainer components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if (disposing && ( components != null )) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrontPanel));
            this.pictureBox_UniplayLogo = new PictureBox();
            this.MCIPAddressLabel = new Label();
            this.LocalIPLabel = new Label();
            this.label_Version = new Label();
            this.label_VersionStr = new Label();
            this.label_MC464IPAddressStr = new Label();
            this.label_LocalIPStr = new Label();
            this.pictureBox_JalvadorLogo = new PictureBox();
            this.label_Message = new Label();
            
            this.button_MCIPAddress = new HMI.Controls.TVBButton();
			this.SuspendLayout();
			// 
            // pictureBox_UniplayLogo
            // 
            this.pictureBox_UniplayLogo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pictureBox_UniplayLogo.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
            this.pictureBox_UniplayLogo.Image = (Image)resources.GetObject("pictureBox_UniplayLogo.Image");
            this.pictureBox_UniplayLogo.Location = new Point(328, 94);
            this.pictureBox_UniplayLogo.Name = "pictureBox_UniplayLogo";
            this.pictureBox_UniplayLogo.Size = new Size(144, 32);
            this.pictureBox_UniplayLogo.SizeMode = PictureBoxSizeMode.CenterImage;

			// 
			// MCIPAddressLabel
			// 
			this.MCIPAddressLabel.Anchor = AnchorStyles.Bottom;
			this.MCIPAddressLabel.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.MCIPAddressLabel.ForeColor = Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
			this.MCIPAddressLabel.Location = new Point(406, 261);
            this.MCIPAddressLabel.Name = "MCIPAddressLabel";
			this.MCIPAddressLabel.Size = new Size(177, 19);
            // 
            // LocalIPLabel
            // 
            this.LocalIPLabel.Anchor = AnchorStyles.Bottom;
            this.LocalIPLabel.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.LocalIPLabel.ForeColor = Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
            this.LocalIPLabel.Location = new Point(406, 238);
            this.LocalIPLabel.Name = "LocalIPLabel";
			this.LocalIPLabel.Size = new Size(177, 19);
			// 
			// label_Version
			// 
			this.label_Version.Anchor = AnchorStyles.Bottom;
			this.label_Version.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.label_Version.ForeColor = Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
			this.label_Version.Location = new Point(406, 363);
			this.label_Version.Name = "label_Version";
			this.label_Version.Size = new Size(205, 93);
			// 
			// label_VersionStr
			// 
			this.label_VersionStr.Anchor = AnchorStyles.Bottom;
			this.label_VersionStr.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.label_VersionStr.ForeColor = Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
			this.label_VersionStr.Location = new Point(309, 363);
			this.label_VersionStr.Name = "label_VersionStr";
			this.label_VersionStr.Size = new Size(94, 93);
			this.label_VersionStr.Text = "Version:" + Environment.NewLine +
				"id:" + Environment.NewLine +
				"Build:" + Environment.NewLine +
				"ECD:"	+ Environment.NewLine +
				"Scaling:";
			this.label_VersionStr.TextAlign = ContentAlignment.TopRight;
			// 
            // label_MC464IPAddressStr
            // 
            this.label_MC464IPAddressStr.Anchor = AnchorStyles.Bottom;
            this.label_MC464IPAddressStr.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.label_MC464IPAddressStr.ForeColor = Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
            this.label_MC464IPAddressStr.Location = new Point(109, 260);
            this.label_MC464IPAddressStr.Name = "label_MC464IPAddressStr";
            this.label_MC464IPAddressStr.Size = new Size(294, 20);
            this.label_MC464IPAddressStr.Text = "Motion Coordinator IP Address:";
            this.label_MC464IPAddressStr.TextAlign = ContentAlignment.TopRight;
            // 
            // label_LocalIPStr
            // 
            this.label_LocalIPStr.Anchor = AnchorStyles.Bottom;
            this.label_LocalIPStr.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.label_LocalIPStr.ForeColor = Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
            this.label_LocalIPStr.Location = new Point(109, 238);
            this.label_LocalIPStr.Name = "label_LocalIPStr";
            this.label_LocalIPStr.Size = new Size(294, 20);
            this.label_LocalIPStr.Text = "HMI IP Address:";
            this.label_LocalIPStr.TextAlign = ContentAlignment.TopRight;
			// 
			// pictureBox_JalvadorLogo
			// 
			this.pictureBox_JalvadorLogo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pictureBox_JalvadorLogo.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.pictureBox_JalvadorLogo.Image = (Image)resources.GetObject("pictureBox_JalvadorLogo.Image");
			this.pictureBox_JalvadorLogo.Location = new Point(312, 34);
			this.pictureBox_JalvadorLogo.Name = "pictureBox_JalvadorLogo";
			this.pictureBox_JalvadorLogo.Size = new Size(176, 59);
			this.pictureBox_JalvadorLogo.SizeMode = PictureBoxSizeMode.CenterImage;
			this.pictureBox_JalvadorLogo.Click += new EventHandler(this.OnJalvadorLogoClick);
			// 
			// label_Message
			// 
			this.label_Message.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_Message.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.label_Message.Location = new Point(17, 164);
			this.label_Message.Name = "label_Message";
			this.label_Message.Size = new Size(767, 64);
			this.label_Message.Text = "msg";
			this.label_Message.TextAlign = ContentAlignment.TopCenter;
			// 
			// button_MCIPAddress
			// 
			this.button_MCIPAddress.ButtonCornerRadius = 3;
			this.button_MCIPAddress.Font = new Font("Tahoma", 10f, FontStyle.Regular);
			this.button_MCIPAddress.Location = new Point(406, 284);
			this.button_MCIPAddress.Name = "button_MCIPAddress";
			this.button_MCIPAddress.Size = new Size(177, 19);
			this.button_MCIPAddress.TabIndex = 9;
			this.button_MCIPAddress.Text = "Change...";
			this.button_MCIPAddress.Click += new EventHandler(this.button_MCIPAddress_Click);
			// 
			// FrontPanel
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
			this.Controls.Add(this.button_MCIPAddress);
			this.Controls.Add(this.pictureBox_UniplayLogo);
			this.Controls.Add(this.MCIPAddressLabel);
			this.Controls.Add(this.LocalIPLabel);
			this.Controls.Add(this.label_Version);
			this.Controls.Add(this.label_VersionStr);
			this.Controls.Add(this.label_MC464IPAddressStr);
			this.Controls.Add(this.label_LocalIPStr);
			this.Controls.Add(this.pictureBox_JalvadorLogo);
			this.Controls.Add(this.label_Message);
			this.Font = new Font("Tahoma", 10f, FontStyle.Regular);
            this.Name = "FrontPanel";
			this.Size = new Size(800, 480);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
