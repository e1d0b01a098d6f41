namespace Jalvador.HMIClient
{
  partial class AdjustTimeForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdjustTimeForm));
      this._buttonDone = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this._labelTimeWarning = new System.Windows.Forms.Label();
      this.pictureBox_UniplayLogo = new System.Windows.Forms.PictureBox();
      this.pictureBox_JalvadorLogo = new System.Windows.Forms.PictureBox();
      this._dateTimePicker = new System.Windows.Forms.MonthCalendar();
      this.SuspendLayout();
      // 
      // _buttonDone
      // 
      this._buttonDone.Anchor = System.Windows.Forms.AnchorStyles.None;
      this._buttonDone.Enabled = false;
      this._buttonDone.Location = new System.Drawing.Point(244, 436);
      this._buttonDone.Name = "_buttonDone";
      this._buttonDone.Size = new System.Drawing.Size(152, 40);
      this._buttonDone.TabIndex = 7;
      this._buttonDone.Text = "Done";
      this._buttonDone.Click += new System.EventHandler(this.OnDone_Click);
      // 
      // label2
      // 
      this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.label2.BackColor = System.Drawing.Color.Red;
      this.label2.ForeColor = System.Drawing.Color.White;
      this.label2.Location = new System.Drawing.Point(79, 177);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(482, 55);
      this.label2.Text = "WARNING: Incorrect date may be caused by device battery failure!\r\nPlease check the device's internal battery!";
      this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // _labelTimeWarning
      // 
      this._labelTimeWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this._labelTimeWarning.Location = new System.Drawing.Point(22, 139);
      this._labelTimeWarning.Name = "_labelTimeWarning";
      this._labelTimeWarning.Size = new System.Drawing.Size(596, 38);
      this._labelTimeWarning.Text = "The device's date/time seems incorrect ({0}). Please adjust the date to continue!";
      this._labelTimeWarning.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // pictureBox_UniplayLogo
      // 
      this.pictureBox_UniplayLogo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.pictureBox_UniplayLogo.BackColor = System.Drawing.Color.FromArgb(204, 204, 204);
      this.pictureBox_UniplayLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_UniplayLogo.Image")));
      this.pictureBox_UniplayLogo.Location = new System.Drawing.Point(248, 81);
      this.pictureBox_UniplayLogo.Name = "pictureBox_UniplayLogo";
      this.pictureBox_UniplayLogo.Size = new System.Drawing.Size(144, 32);
      this.pictureBox_UniplayLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      // 
      // pictureBox_JalvadorLogo
      // 
      this.pictureBox_JalvadorLogo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.pictureBox_JalvadorLogo.BackColor = System.Drawing.Color.FromArgb(204, 204, 204);
      this.pictureBox_JalvadorLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_JalvadorLogo.Image")));
      this.pictureBox_JalvadorLogo.Location = new System.Drawing.Point(232, 21);
      this.pictureBox_JalvadorLogo.Name = "pictureBox_JalvadorLogo";
      this.pictureBox_JalvadorLogo.Size = new System.Drawing.Size(176, 59);
      this.pictureBox_JalvadorLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      // 
      // _dateTimePicker
      // 
      this._dateTimePicker.Anchor = System.Windows.Forms.AnchorStyles.Top;
      this._dateTimePicker.Location = new System.Drawing.Point(207, 241);
      this._dateTimePicker.MaxSelectionCount = 1;
      this._dateTimePicker.Name = "_dateTimePicker";
      this._dateTimePicker.Size = new System.Drawing.Size(227, 162);
      this._dateTimePicker.TabIndex = 15;
      this._dateTimePicker.DateChanged += new System.Windows.Forms.DateRangeEventHandler(this.OnSelectedDate_Changed);
      // 
      // AdjustTimeForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.BackColor = System.Drawing.Color.FromArgb(204, 204, 204);
      this.ClientSize = new System.Drawing.Size(640, 480);
      this.ControlBox = false;
      this.Controls.Add(this._dateTimePicker);
      this.Controls.Add(this.pictureBox_UniplayLogo);
      this.Controls.Add(this.pictureBox_JalvadorLogo);
      this.Controls.Add(this._buttonDone);
      this.Controls.Add(this.label2);
      this.Controls.Add(this._labelTimeWarning);
      this.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AdjustTimeForm";
      this.Text = "Adjust teh Date and Time";
      this.TopMost = true;
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Button _buttonDone;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label _labelTimeWarning;
    private System.Windows.Forms.PictureBox pictureBox_UniplayLogo;
    private System.Windows.Forms.PictureBox pictureBox_JalvadorLogo;
    private System.Windows.Forms.MonthCalendar _dateTimePicker;
  }
}
