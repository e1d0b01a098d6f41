/*
 * Lets the operator pick or type a Motion Coordinator IP address and an optional description,
 * backed by a history file of "ip;description" lines. The constructor loads the file into the list
 * box and fills in the description that matches the current address. It also wires both text boxes
 * to an on-screen keyboard. Connect is enabled only while the address text parses as an IP.
 * Connect moves the entry to the top of the history, rewrites the file, closes the form and then
 * sets the main window's address, while Close only rewrites the file.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Net;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;

namespace Jalvador.HMIClient
{
	public class MCAddressForm : Form
	{
      /// <summary>
      /// History file path; the constructor falls back to Program.CONNECTION_LIST_PATH when null,
      /// and both Close and Connect overwrite this file.
      /// </summary>
      private string _dataFile;
      private TVBVirtKeyBoard _kbd = null;

      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.Button button_Close;
      private System.Windows.Forms.Button button_RemoveSelected;
      private System.Windows.Forms.ListBox listBox_History;
      private System.Windows.Forms.Label label3;
      private System.Windows.Forms.Label label2;
      private Jalvador.HMI.Controls.TVBTextBox textBox_Description;
      private System.Windows.Forms.Label label1;
      private Jalvador.HMI.Controls.TVBTextBox textBox_MCAddress;
      private System.Windows.Forms.Button button_Connect;

      private class Item
      {
         public string Display { get; private set;}
         public string Data { get; private set; }
         private const string Sep = ";";
      
         public string GetIP()
         {
            int iIndexOfSeparator = Data.IndexOf(Sep);
            // No separator (-1) or a separator at index 0 (empty address) both give an empty
            // string.
            if (iIndexOfSeparator <= 0)
               return string.Empty;
         
            return Data.Substring(0, iIndexOfSeparator);
         }
      
         public string GetDescription()
         {
            int iIndexOfSeparator = Data.IndexOf(Sep);
            if (iIndexOfSeparator <= 0)
               return string.Empty;
         
            // Only the first ';' splits, so a description may itself contain ';'.
            return Data.Substring(iIndexOfSeparator + Sep.Length);
         }
      
         public bool MatchIP(string ip)
         {
            return Data.StartsWith(ip) && Data.IndexOf(Sep) == ip.Length;
         }
      
         public static bool IsGoodData(string data)
         {
            // Rejects lines with no ';' or nothing before it; ReadData filters with this, so
            // entries it builds from file lines always get a Display.
            return data.IndexOf(Sep) > 0;
         }
      
         public Item(string data)
         {
            int iIndexOfSeparator = data.IndexOf(Sep);
            if (iIndexOfSeparator > 0)
            {
               // The list box shows Display through its DisplayMember setting.
               Display = data.Substring(0, iIndexOfSeparator) + "  " + data.Substring(iIndexOfSeparator + 1);
            }
            Data = data;
         }
      
         public Item(string ip, string description)
         {
            Display = ip + "  " + description;
            Data = ip + Sep + description;
         }

      }
      
      /// <summary>
      /// Points at the open form from construction until OnClosed clears it.
      /// </summary>
      public static MCAddressForm Instance = null;
      
		public MCAddressForm(string dataFile, string currentMCAddress)
		{
         _dataFile = dataFile != null ? dataFile : Program.CONNECTION_LIST_PATH;
			Instance = this;
			InitializeComponent();
         textBox_MCAddress.FormatType = TVBTextFormat.FORMAT_TEXT;
         textBox_Description.FormatType = TVBTextFormat.FORMAT_TEXT;
         
         // Runs after InitializeComponent because it fills the controls; it sets the address text
         // last, which raises TextChanged and so sets Connect's enabled state.
         ReadData(_dataFile, currentMCAddress);

         // [CER8681 - 2016FEB27 - Update Motion Coordinator IP Address pop-up to use Real Keypad]
         _kbd = new TVBVirtKeyBoard();
         DefaultUIStyling.Apply(_kbd);
         if (_kbd != null)
         {
            // Tag names the keypad layout that OpenKeypad passes to DisplayFor.
            textBox_MCAddress.Tag = "REAL_NUMPAD_ENTER";
            textBox_MCAddress.Multiline = false;
            textBox_MCAddress.Click += new EventHandler(OpenKeypad);

            textBox_Description.Tag = "QWERTY";
            textBox_Description.Click += new EventHandler(OpenKeypad);
            textBox_Description.Multiline = false;
         }
         
         // Disabled unless the list already has a selection.
         button_RemoveSelected.Enabled = listBox_History.SelectedIndex >= 0;
	
         listBox_History.Font = textBox_MCAddress.Font = textBox_Description.Font = FontCache.GetFont("Tahoma", FontCache.PointsToPixels(12), FontStyle.Regular, true);
		}
      
      // [CER8681 - 2016FEB27 - Update Motion Coordinator IP Address pop-up to use Real Keypad]
      private void OpenKeypad(object sender, EventArgs e)
      {
         if (this._kbd != null)
         {
            Control control = sender as Control;
            if (control != null)
            {
               this._kbd.EnableStreamedInput = false;
               // A control without a string Tag falls back to the QWERTY layout.
               var keypad = control.Tag is string ? (string)control.Tag : "QWERTY";
               this._kbd.DisplayFor(control, keypad);
            }
         }
      }
      
      private void textBox_MCAddress_TextChanged(object sender, EventArgs e)
      {
         bool bGood = false;
         try 
         {
            // Parse throws on text it cannot read, leaving bGood false.
            IPAddress ip = IPAddress.Parse(textBox_MCAddress.Text);
            bGood = true;
         }
         catch 
         {
         }
         button_Connect.Enabled = bGood;
      }
      private void buttonRemoveSelected_Click(object sender, EventArgs e)
      {
         if (listBox_History.SelectedIndex >= 0)
         {
            // Changes only the list; the file is rewritten when Close or Connect is pressed.
            listBox_History.Items.RemoveAt(listBox_History.SelectedIndex);
         }
      }
      
      // [CER8681 - 2016FEB27 - Update Motion Coordinator IP Address pop-up to use Real Keypad]
      protected override void OnClosed(EventArgs e)
      {
         if (_kbd != null)
         {
            _kbd.Close();
            _kbd.Dispose();
            _kbd = null;
         }
         MCAddressForm.Instance = null;
         base.OnClosed(e);
      }
      
      private void ReadData(string dataFile, string currentMCAddress)
      {
         listBox_History.Items.Clear();
         // A missing file leaves the history empty; a read error keeps the lines added before the
         // exception.
         if (File.Exists(dataFile))
         {
            try
            {
               using (TextReader reader = new StreamReader(dataFile))
               {
                  string line = null;
                  while ((line = reader.ReadLine()) != null)
                  {
                     if (Item.IsGoodData(line))
                     {
                        Item item = new Item(line);
                        // If several lines match, the last one's description is kept.
                        if (item.MatchIP(currentMCAddress))
                        {
                           this.textBox_Description.Text = item.GetDescription();
                        }
                        listBox_History.Items.Add(item);
                     }
                  }
                  reader.Close();
               }
            }
            catch (Exception exc)
            {
               TelteRix.WriteLine(exc);
            }
         }
         textBox_MCAddress.Text = currentMCAddress;
      }
      
      private void StoreData(string dataFile)
      {
         try
         {
            // Overwrites the file in list order, so the last connected address is written first.
            using (TextWriter writer = new StreamWriter(dataFile, false))
            {
               foreach (var obj in this.listBox_History.Items)
               {
                  Item item = obj as Item;
                  if (item != null)
                  {
                     writer.WriteLine(item.Data);
                  }
               }
               writer.Close();
            }
         }
         catch (Exception exc)
         {
            TelteRix.WriteLine(exc);
         }
      }
		private void button_Close_Click(object sender, EventArgs e)
		{
         StoreData(_dataFile);
			this.Close();
		}

		private void button_Connect_Click(object sender, EventArgs e)
		{
         string newMCAddress = textBox_MCAddress.Text.Trim();
         
         // The new entry replaces any old one with the same address, so an edited description
         // overrides the stored one; it is then inserted at index 0.
         Item item = new Item(newMCAddress, textBox_Description.Text.Trim());
         for (int i = 0; i < listBox_History.Items.Count; i++)
         {
            Item test = listBox_History.Items[i] as Item;
            if (test != null && test.MatchIP(newMCAddress))
            {
               listBox_History.Items.RemoveAt(i);
               // Only the first matching entry is removed.
               break;
            }
         }
         listBox_History.Items.Insert(0, item);
         
         StoreData(_dataFile);
			this.Close();
         // The address is handed to the main window only after the history is saved and the form
         // is closed.
         Program.MainWindow.MC_ADDRESS = newMCAddress;
		}

		private void listBox_History_SelectedIndexChanged(object sender, EventArgs e)
		{
			int index = this.listBox_History.SelectedIndex;
			if (index >= 0)
			{
				Item item = this.listBox_History.Items[index] as Item;
				if (item != null)
				{
               this.textBox_MCAddress.Text = item.GetIP();
					this.textBox_Description.Text = item.GetDescription();
				}
			}
         // Follows the selection, so it is disabled again when the selection is cleared.
         this.button_RemoveSelected.Enabled = index >= 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
         this.button_Close = new System.Windows.Forms.Button();
         this.button_RemoveSelected = new System.Windows.Forms.Button();
         this.listBox_History = new System.Windows.Forms.ListBox();
         this.label3 = new System.Windows.Forms.Label();
         this.label2 = new System.Windows.Forms.Label();
         this.label1 = new System.Windows.Forms.Label();
         this.button_Connect = new System.Windows.Forms.Button();
         this.textBox_Description = new Jalvador.HMI.Controls.TVBTextBox();
         this.textBox_MCAddress = new Jalvador.HMI.Controls.TVBTextBox();
         this.SuspendLayout();
         // 
         // button_Close
         // 
         this.button_Close.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
         this.button_Close.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.button_Close.Location = new System.Drawing.Point(476, 333);
         this.button_Close.Name = "button_Close";
         this.button_Close.Size = new System.Drawing.Size(130, 42);
         this.button_Close.TabIndex = 6;
         this.button_Close.Text = "Close";
         this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
         // 
         // button_RemoveSelected
         // 
         this.button_RemoveSelected.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
         this.button_RemoveSelected.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.button_RemoveSelected.Location = new System.Drawing.Point(476, 183);
         this.button_RemoveSelected.Name = "button_RemoveSelected";
         this.button_RemoveSelected.Size = new System.Drawing.Size(130, 42);
         this.button_RemoveSelected.TabIndex = 6;
         this.button_RemoveSelected.Text = "Remove selected";
         this.button_RemoveSelected.Click += new System.EventHandler(this.buttonRemoveSelected_Click);
         // 
         // listBox_History
         // 
         this.listBox_History.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom 
            | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
         this.listBox_History.DisplayMember = "Display";
         this.listBox_History.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
         this.listBox_History.Location = new System.Drawing.Point(18, 101);
         this.listBox_History.Name = "listBox_History";
         this.listBox_History.Size = new System.Drawing.Size(446, 268);
         this.listBox_History.TabIndex = 11;
         this.listBox_History.SelectedIndexChanged += new System.EventHandler(this.listBox_History_SelectedIndexChanged);
         // 
         // label3
         // 
         this.label3.Location = new System.Drawing.Point(18, 78);
         this.label3.Name = "label3";
         this.label3.Size = new System.Drawing.Size(214, 20);
         this.label3.Text = "Connection history:";
         // 
         // label2
         // 
         this.label2.Location = new System.Drawing.Point(250, 16);
         this.label2.Name = "label2";
         this.label2.Size = new System.Drawing.Size(214, 20);
         this.label2.Text = "Description:";
         // 
         // label1
         // 
         this.label1.Location = new System.Drawing.Point(18, 16);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(214, 20);
         this.label1.Text = "Motion Coordinator IP Address:";
         // 
         // button_Connect
         // 
         this.button_Connect.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
         this.button_Connect.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.button_Connect.Location = new System.Drawing.Point(476, 20);
         this.button_Connect.Name = "button_Connect";
         this.button_Connect.Size = new System.Drawing.Size(130, 42);
         this.button_Connect.TabIndex = 6;
         this.button_Connect.Text = "Connect";
         this.button_Connect.Click += new System.EventHandler(this.button_Connect_Click);
         // 
         // textBox_Description
         // 
         this.textBox_Description.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left 
            | System.Windows.Forms.AnchorStyles.Right;
         this.textBox_Description.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
         this.textBox_Description.Location = new System.Drawing.Point(250, 39);
         this.textBox_Description.Name = "textBox_Description";
         this.textBox_Description.Size = new System.Drawing.Size(214, 23);
         this.textBox_Description.TabIndex = 7;
         // 
         // textBox_MCAddress
         // 
         this.textBox_MCAddress.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
         this.textBox_MCAddress.Location = new System.Drawing.Point(18, 39);
         this.textBox_MCAddress.Name = "textBox_MCAddress";
         this.textBox_MCAddress.Size = new System.Drawing.Size(214, 23);
         this.textBox_MCAddress.TabIndex = 7;
         this.textBox_MCAddress.TextChanged += new System.EventHandler(this.textBox_MCAddress_TextChanged);
         // 
         // MCAddressForm
         // 
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
         this.AutoScroll = true;
         this.ClientSize = new System.Drawing.Size(624, 385);
         this.Controls.Add(this.listBox_History);
         this.Controls.Add(this.label2);
         this.Controls.Add(this.label3);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.textBox_Description);
         this.Controls.Add(this.textBox_MCAddress);
         this.Controls.Add(this.button_Close);
         this.Controls.Add(this.button_RemoveSelected);
         this.Controls.Add(this.button_Connect);
         this.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "MCAddressForm";
         this.Text = "Motion Coordinator connect";
         this.ResumeLayout(false);
		}
		#endregion
	}
}
