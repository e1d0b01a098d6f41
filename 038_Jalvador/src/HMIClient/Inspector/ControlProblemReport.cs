/*
 * Shows one control's or page's problem messages as a bordered panel: an icon, a name label and a
 * Clear button above a list box. The constructors build a name path from the page ID down the
 * metadata tree, fill the list, and then size the list and the panel to fit. Right-clicking an
 * item builds a menu that copies the whole message or any single-quoted part of it. Clear follows
 * the stored path back to the metadata, clears that report, and then removes and disposes the
 * panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Support;
using Padding = System.Windows.Forms.Padding;

namespace Jalvador.HMIClient.Inspector
{
    internal class ControlProblemReport : UserControl
    {
        /// <summary>
        /// Stack.ToArray puts the top first, so index 0 is the deepest control name and the last
        /// element is the page ID; for example, pushes "P1", "Panel", "Btn" give
        /// ["Btn","Panel","P1"].
        /// </summary>
        string[] _controlPath;
        PageManager _pageManager;
        /// <summary>
        /// Measured after the border is set, so SizeListToContent can keep this same gap below the
        /// list whenever the list grows.
        /// </summary>
        int _bottomGap;
        ContextMenuStrip _listboxContextMenu;
        private IContainer components;
        private Label _labelControlName;
        private ListBox _listBoxProblems;
        private Button _buttonClear;
        private PictureBox _pictureBoxIcon;

        public ControlProblemReport()
        {
            this.InitializeComponent();

            this.BorderStyle = BorderStyle.FixedSingle;
            this._pictureBoxIcon.BackgroundImage = InspectorForm.TabIcons.Images[1];
            this._bottomGap = this.ClientRectangle.Bottom - this._listBoxProblems.Bounds.Bottom;

            // These entries are cleared and rebuilt each time the menu is about to be shown, so
            // they never appear as they are.
            _listboxContextMenu = new ContextMenuStrip() { AutoSize = true };
            _listboxContextMenu.Items.Add(new ToolStripLabel("Copy", null, false, OnCopyTextFromProblem));
            _listboxContextMenu.Items.Add(new ToolStripLabel("Copy", null, false, OnCopyTextFromProblem));
            _listboxContextMenu.Items.Add(new ToolStripLabel("Copy", null, false, OnCopyTextFromProblem));

            _listBoxProblems.MouseDown += new MouseEventHandler(ListBox_MouseDown);
        }

        private void ListBox_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Right) != 0)
            {                
                // IndexFromPoint returns -1 when the click is below the last item, and that case
                // hides the menu instead.
                int index = this._listBoxProblems.IndexFromPoint(e.Location);
                if (index != -1)
                {
                    this._listBoxProblems.SelectedIndex = index;
                    _listboxContextMenu.Items.Clear();
                    String message = this._listBoxProblems.SelectedItem.ToString();
                    _listboxContextMenu.Items.Add(new ToolStripLabel("Copy", null, false, OnCopyTextFromProblem) { Tag = message });
                    { 
                        int start = 0, end;
                        string item;
                        // Each pair of single quotes becomes an entry whose tag keeps the quotes;
                        // "Value 'A' not in 'B'" gives Copy, Copy 'A' and Copy 'B', and an
                        // unmatched quote ends the scan.
                        while ((start = message.IndexOf('\'', start)) >= 0)
                        {
                            end = message.IndexOf('\'', start + 1);
                            if (end < 0)
                            {
                                break;
                            }
                            item = message.Substring(start, end - start + 1);
                            _listboxContextMenu.Items.Add(new ToolStripLabel("Copy " + item, null, false, OnCopyTextFromProblem) { Tag = item });
                            start = end + 1;
                        }
                    }
                    // The menu is AutoSize, so it must lay out again to fit the new entry widths
                    // before it is shown.
                    _listboxContextMenu.PerformLayout();
                    
                    _listboxContextMenu.Show(_listBoxProblems, e.Location);
                }
                else
                {
                    _listboxContextMenu.Visible = false;
                }
            }
        }

        public ControlProblemReport(ControlMetadata cm, Stack<string> path, List<string> messages)
            : this()
        {
            InitializeInternal(cm, path, messages);
        }

        private void InitializeInternal(ControlMetadata cm, Stack<string> path, List<string> messages)
        {
            // With no page, the owner control is cast to PageManager, and that cast throws if the
            // owner is anything else.
            _pageManager = cm.Page != null ? cm.Page.Manager : (PageManager)cm.OwnerControl;
            _controlPath = path.ToArray();

            // The label shows the deepest name on the path, or "<global>" when the path is empty.
            string str = (path.Count > 0) ? path.Peek() : "<global>";
            this._labelControlName.Text = str;
            this.Text = str;

            if (messages != null)
            {
                this._listBoxProblems.Items.AddRange(messages.ToArray());
            }
            SizeListToContent();
        }

        private void SizeListToContent()
        {
            // IntegralHeight is off in the designer, so the list takes exactly this height instead
            // of rounding to whole items.
            ListBox listBox = this._listBoxProblems;

            int height = listBox.PreferredHeight;
            if (listBox.HorizontalScrollbar)
            {
                // The horizontal scrollbar takes space inside the list, so its height is added to
                // keep the last item from being covered.
                height += SystemInformation.HorizontalScrollBarHeight;
            }

            listBox.Height = height;

            Size size = this.Size;
            size.Height = listBox.Bottom + this._bottomGap;
            this.Size = size;
        }

        /// <summary>
        /// Depth-first search that pushes each child's name before testing it and pops it on
        /// failure. On true the stack holds the chain down to searchFor; on false it is as it was
        /// at the start.
        /// </summary>
        static bool FindPath(ControlMetadata searchFor, ControlMetadata root, Stack<string> path)
        {
            if (root.m_Children != null)
            {
                foreach (var control in root.m_Children)
                {
                    path.Push(control.Control.Name);
                    if (control == searchFor || FindPath(searchFor, control, path))
                    {
                        return true;
                    }
                    path.Pop();
                }
            }
            return false;
        }

        public ControlProblemReport(ControlMetadata cm)
            : this()
        {
            Stack<string> path = new Stack<string>(4);
            if (cm.Page != null)
            {
                // The page ID is pushed first so it ends up as the last element of _controlPath,
                // which DataFromPath reads as the page name.
                path.Push(cm.Page.PageID);
            }
            // If FindPath fails, InitializeInternal is skipped, so the label keeps its designer
            // text and _controlPath stays null, which makes Clear skip the metadata.
            if (cm.Page == null || cm.Page == cm.OwnerControl || FindPath(cm, cm.Page.Metadata, path))
            {
                var messages = (cm.spyProblemReport != null && cm.spyProblemReport.spyMessages != null) ?
                                cm.spyProblemReport.spyMessages : null;
                InitializeInternal(cm, path, messages);
            }
        }

        void OnProblemListClear_Click(object sender, EventArgs e)
        {
            // The metadata itself will never go away, so we need to clear both it, and our local copy with one action.
            // That way the control will stay clear on tree selection as well as not reappear after a scan.
            ControlMetadata parent_cm = _controlPath != null ? DataFromPath(_controlPath, _pageManager) : null;
            // ClearReport is called only when a message list exists.
            if (parent_cm != null && parent_cm.spyProblemReport != null && parent_cm.spyProblemReport.spyMessages != null)
            {
                parent_cm.spyProblemReport.ClearReport();
            }
            this._listBoxProblems.Items.Clear();
            if (this.Parent != null)
            {
                this.Parent.Controls.Remove(this);
            }
            // Removing the panel from its parent before disposing takes it off screen.
            base.Dispose();
        }

        /// <summary>
        /// An empty path means the global metadata. Otherwise the page is found by the last
        /// element, and _controlPath is walked from the second-last element to index 0, matching
        /// child names. With ["Btn","Panel","P1"] that is page P1, then Panel, then Btn. If any
        /// name is missing the result is null.
        /// </summary>
        ControlMetadata DataFromPath(string[] path, PageManager pageManager)
        {
            if (path.Length == 0)
            {
                return pageManager.Metadata;
            }
            ControlMetadata cm = null;
            string pageName = path[path.Length - 1];
            Page page = this._pageManager.GetPage(pageName, 0, pageName.Length);
            if (page != null)
            {
                cm = page.Metadata;
                for (int i = (_controlPath.Length - 2) ; i >= 0; --i)
                {
                    ControlMetadata cm_temp = null;
                    if (cm.m_Children != null)
                    {
                        
                        foreach (var control in cm.m_Children)
                        {
                            if (control.Control.Name == _controlPath[i])
                            {
                                cm_temp = control;
                                break;
                            }
                        }
                    }
                    cm = cm_temp;
                    if (cm == null)
                    {
                        break;
                    }
                }
            }
            return cm;
        }


        /// <summary>
        /// Makes this panel match the sender's client width; the sender must be a Control.
        /// </summary>
        private void OnParentSizeChanged(object sender, EventArgs e)
        {
            Control control = sender as Control;
            this.Width = control.ClientSize.Width;
        }

        internal void AddProblemReportMsg(String message)
        {
            this._listBoxProblems.Items.Add(message);
            // Resizing after each added message lets the panel grow with the list.
            SizeListToContent();
        }

        private void ShowContextMenu()
        {
            if (this._listBoxProblems.SelectedItem != null)
            {
                _listboxContextMenu.Items.Clear();
                String message = this._listBoxProblems.SelectedItem.ToString();
                _listboxContextMenu.Items.Add(new ToolStripLabel("Copy", null, false, OnCopyTextFromProblem) { Tag = message });
                {
                    int start = 0, end;
                    string item;
                    while ((start = message.IndexOf('\'', start)) >= 0)
                    {
                        end = message.IndexOf('\'', start + 1);
                        if (end < 0)
                        {
                            break;
                        }
                        item = message.Substring(start, end - start + 1);
                        _listboxContextMenu.Items.Add(new ToolStripLabel("Copy " + item, null, false, OnCopyTextFromProblem) { Tag = item });
                        start = end + 1;
                    }
                }
                _listboxContextMenu.PerformLayout();
                _listboxContextMenu.Invalidate();
                // Unlike the right-click path, this shows the menu at the cursor's screen position
                // and only when an item is selected.
                _listboxContextMenu.Show(Control.MousePosition);
            }
        }

        private void OnCopyTextFromProblem(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            // Trim removes only quotes at the ends, so a quoted part is copied without its quotes
            // while any inner ones stay.
            String text = item.Tag.ToString().Trim('\'');
            Utilities.ClipboardSafeCopyText(text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list is anchored left and right and the button right, so both follow the panel's
        /// width, while SizeListToContent sets the heights.
        /// </summary>
        private void InitializeComponent()
        {
            this._buttonClear = new Button();
            this._labelControlName = new Label();
            this._listBoxProblems = new ListBox();
            this._pictureBoxIcon = new PictureBox();
            ((ISupportInitialize)(this._pictureBoxIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _buttonClear
            // 
            this._buttonClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._buttonClear.BackColor = SystemColors.Control;
            this._buttonClear.Location = new Point(337, 0);
            this._buttonClear.Name = "_buttonClear";
            this._buttonClear.Size = new Size(75, 26);
            this._buttonClear.TabIndex = 5;
            this._buttonClear.Text = "Clear";
            this._buttonClear.UseVisualStyleBackColor = false;
            this._buttonClear.Click += new EventHandler(this.OnProblemListClear_Click);
            // 
            // _labelControlName
            // 
            this._labelControlName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._labelControlName.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this._labelControlName.Location = new Point(28, 0);
            this._labelControlName.Name = "_labelControlName";
            this._labelControlName.Size = new Size(300, 23);
            this._labelControlName.TabIndex = 3;
            this._labelControlName.Text = "<name>";
            this._labelControlName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _listBoxProblems
            // 
            this._listBoxProblems.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._listBoxProblems.HorizontalScrollbar = true;
            this._listBoxProblems.IntegralHeight = false;
            this._listBoxProblems.ItemHeight = 16;
            this._listBoxProblems.Location = new Point(1, 26);
            this._listBoxProblems.Margin = new Padding(0);
            this._listBoxProblems.Name = "_listBoxProblems";
            this._listBoxProblems.Size = new Size(410, 164);
            this._listBoxProblems.TabIndex = 4;
            // 
            // _pictureBoxIcon
            // 
            this._pictureBoxIcon.BackgroundImageLayout = ImageLayout.Center;
            this._pictureBoxIcon.Location = new Point(3, 3);
            this._pictureBoxIcon.Name = "_pictureBoxIcon";
            this._pictureBoxIcon.Size = new Size(19, 20);
            this._pictureBoxIcon.TabIndex = 6;
            this._pictureBoxIcon.TabStop = false;
            // 
            // ControlProblemReport
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this._pictureBoxIcon);
            this.Controls.Add(this._buttonClear);
            this.Controls.Add(this._labelControlName);
            this.Controls.Add(this._listBoxProblems);
            this.Margin = new Padding(0, 3, 0, 3);
            this.Name = "ControlProblemReport";
            this.Size = new Size(412, 191);
            ((ISupportInitialize)(this._pictureBoxIcon)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
