namespace PluginLibrary
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Forms;

  partial class Options
  {
    protected List<Setting> Settings;
    public CheckBox Enable;
    protected Button Cancel;
    protected Button Accept;
    protected DataGridView dataGridView1;

    protected class Setting
    {
      [DisplayName("I/O Bank")]
      public string IOBank
      {
        get
        { return _IOBank; }
        set
        { _IOBank = value; }
      }
      [DisplayName("Virtual")]
      public bool IsVirtual
      {
        get
        { return _IsVirtual; }
        set
        { _IsVirtual = value; }
      }
      [DisplayName("Input Follows\nOutput")]
      public bool DoesInputFollowOutput
      {
        get
        { return _DoesInputFollowOutput; }
        set
        { _DoesInputFollowOutput = value; }
      }
      [DisplayName("Input")]
      public bool IsInput
      {
        get
        { return _IsInput; }
        set
        { _IsInput = value; }
      }
      [DisplayName("Output")]
      public bool IsOutput
      {
        get
        { return _IsOutput; }
        set
        { _IsOutput = value; }
      }
      public Setting(string IOBank, bool IsVirtual, bool DoesInputFollowOutput, bool IsInput, bool IsOutput)
      {
        _IOBank = IOBank;
        _IsVirtual = IsVirtual;
        _DoesInputFollowOutput = DoesInputFollowOutput;
        _IsInput = IsInput;
        _IsOutput = IsOutput;
      }
      private bool _IsOutput;
      private bool _IsInput;
      private bool _DoesInputFollowOutput;
      private bool _IsVirtual;
      private string _IOBank;
    }

    private System.ComponentModel.Container components = null;
    public Options()
    {
      InitializeComponent();
      Settings = new List<Setting>();
      Int32 labelIndex = 0; while (labelIndex < 1024) { Settings.Add(new Setting(string.Format("I/O @ {0}-{1}", labelIndex, labelIndex + 7), true, true, true, true)); labelIndex += 8; }
      dataGridView1.DataSource = Settings.ToArray();
      dataGridView1.AllowUserToAddRows = false;
      dataGridView1.AllowUserToDeleteRows = false;
      dataGridView1.AllowUserToOrderColumns = false;
      dataGridView1.AllowUserToResizeColumns = false;
      dataGridView1.AllowUserToResizeRows = false;
      dataGridView1.Columns[0].ReadOnly = true;
      dataGridView1.RowHeadersVisible = false;
      GC.KeepAlive(this);
    }

    protected void InitializeComponent()
    {
      this.Enable = new System.Windows.Forms.CheckBox();
      this.Cancel = new System.Windows.Forms.Button();
      this.Accept = new System.Windows.Forms.Button();
      this.dataGridView1 = new System.Windows.Forms.DataGridView();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
      this.SuspendLayout();
      // 
      // Enable
      // 
      this.Enable.AutoSize = true;
      this.Enable.Location = new System.Drawing.Point(13, 13);
      this.Enable.Name = "Enable";
      this.Enable.Size = new System.Drawing.Size(59, 17);
      this.Enable.TabIndex = 0;
      this.Enable.Text = "Enable";
      this.Enable.UseVisualStyleBackColor = true;
      // 
      // Cancel
      // 
      this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.Cancel.Location = new System.Drawing.Point(456, 462);
      this.Cancel.Name = "Cancel";
      this.Cancel.Size = new System.Drawing.Size(75, 23);
      this.Cancel.TabIndex = 1;
      this.Cancel.Text = "Cancel";
      this.Cancel.UseVisualStyleBackColor = true;
      // 
      // Accept
      // 
      this.Accept.Location = new System.Drawing.Point(375, 462);
      this.Accept.Name = "Accept";
      this.Accept.Size = new System.Drawing.Size(75, 23);
      this.Accept.TabIndex = 2;
      this.Accept.Text = "OK";
      this.Accept.UseVisualStyleBackColor = true;
      this.Accept.Click += new System.EventHandler(this.Accept_Click);
      // 
      // dataGridView1
      // 
      this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView1.Location = new System.Drawing.Point(12, 36);
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.Size = new System.Drawing.Size(520, 420);
      this.dataGridView1.TabIndex = 3;
      this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
      // 
      // Options
      // 
      this.AcceptButton = this.Accept;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.Cancel;
      this.ClientSize = new System.Drawing.Size(544, 494);
      this.Controls.Add(this.dataGridView1);
      this.Controls.Add(this.Accept);
      this.Controls.Add(this.Cancel);
      this.Controls.Add(this.Enable);
      this.Name = "Options";
      this.Text = "Options";
      this.Load +=new EventHandler(Options_Load);
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    private void Accept_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
    }

    private void SetEnableStyleCell(DataGridViewCell dc)
    {
      if (!dc.ReadOnly)
      {
        Color DefaultCellStyleBackColor = dc.OwningColumn.DefaultCellStyle.BackColor;
        dc.Style.BackColor = DefaultCellStyleBackColor;
        Color DefaultCellStyleForeColor = dc.OwningColumn.DefaultCellStyle.ForeColor;
        dc.Style.ForeColor = DefaultCellStyleForeColor;
      }
      else
      {
        Color BackColor = Color.LightGray;
        dc.Style.BackColor = BackColor;
        Color ForeColor = Color.DarkGray;
        dc.Style.ForeColor = ForeColor;
      }
      GC.KeepAlive(this);
    }
    private void SetEnableStyleRow(Int32 row)
    {
      if ((Boolean)dataGridView1.Rows[row].Cells[1].EditedFormattedValue)
      {
        dataGridView1.Rows[row].Cells[2].Value = true;
        dataGridView1.Rows[row].Cells[3].Value = true;
        dataGridView1.Rows[row].Cells[4].Value = true;
        dataGridView1.Rows[row].Cells[2].ReadOnly = true;
        dataGridView1.Rows[row].Cells[3].ReadOnly = true;
        dataGridView1.Rows[row].Cells[4].ReadOnly = true;
      }
      else
      {
        dataGridView1.Rows[row].Cells[2].ReadOnly = false;
        if ((Boolean)dataGridView1.Rows[row].Cells[2].EditedFormattedValue)
        {
          dataGridView1.Rows[row].Cells[3].Value = true;
          dataGridView1.Rows[row].Cells[4].Value = true;
          dataGridView1.Rows[row].Cells[3].ReadOnly = true;
          dataGridView1.Rows[row].Cells[4].ReadOnly = true;
        }
        else
        {
          dataGridView1.Rows[row].Cells[3].ReadOnly = false;
          dataGridView1.Rows[row].Cells[4].ReadOnly = false;
        }
      }
      Int32 index = 2;
      do
      {
        SetEnableStyleCell(dataGridView1.Rows[row].Cells[index]);
        index++;
      }
      while (index < 5);
      GC.KeepAlive(this);
    }

    private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex >= 0)
      {
        SetEnableStyleRow(e.RowIndex);
      }
      GC.KeepAlive(this);
    }

    private void Options_Load(object sender, EventArgs e)
    {
      Int32 index = 0;
      if (index < dataGridView1.Rows.Count)
      {
        do
        {
          SetEnableStyleRow(index);
          index++;
        }
        while (index < dataGridView1.Rows.Count);
      }
    }

    [System.Runtime.CompilerServices.IndexerName("IOBank")]
    public Int32 this[Int32 index]
    {
      get
      {
        Int32 Result = (Settings[index].IsVirtual ? 0x01 : 0x00);
        Result |= (Settings[index].DoesInputFollowOutput ? 0x02 : 0x00);
        Result |= (Settings[index].IsInput ? 0x04 : 0x00);
        Result |= (Settings[index].IsOutput ? 0x08 : 0x00);
        GC.KeepAlive(this);
        return Result;
      }
      set
      {
        Settings[index].IsVirtual = (0x00 != (value & 0x01));
        Settings[index].DoesInputFollowOutput = (0x00 != (value & 0x02));
        Settings[index].IsInput = (0x00 != (value & 0x04));
        Settings[index].IsOutput = (0x00 != (value & 0x08));
        GC.KeepAlive(this);
      }
    }
  }
}
