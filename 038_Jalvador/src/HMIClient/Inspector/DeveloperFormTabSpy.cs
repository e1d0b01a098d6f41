/*
 * Shows the variables, bindings and event handlers of whichever ControlMetadata is assigned to
 * Target, each in its own grid inside a tinted panel, with the panels wrapping left to right.
 * Setting Target detaches the previous target's SpyPreviewClear handler and data sources, then
 * binds the target's three Spy collections. Grids with nothing to show are hidden, and a resize is
 * queued onto the UI thread. RefreshData repaints the value column in place without rebinding.
 * Right-clicking a non-empty cell offers a menu that copies that cell's text, and a nested cell
 * type sizes multi-line text one line at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Jalvador.HMI.Support;
using Jalvador.HMIClient;

namespace Jalvador.HMIClient.Inspector
{
    internal class DeveloperFormTabSpy : FlowLayoutPanel
    {
        /// <summary>
        /// Backing field for Target; while it is non-null, this panel is subscribed to its
        /// SpyPreviewClear event.
        /// </summary>
        ControlMetadata _target;

        private IContainer components;
        private MyDataGridView _dataGridViewVariables;
        private DataGridViewTextBoxColumn dataGridViewTextBox_BindingsTarget;
        private DataGridViewTextBoxColumn dataGridViewTextBox_BindingsValue;
        private DataGridViewTextBoxColumn dataGridViewTextBox_BindingsSource;
        private MyDataGridView _dataGridViewEvents;
        private Panel _panelEventHandlers;
        private MyDataGridView _dataGridViewBindings;
        private Panel _panelVariables;
        private Panel _panelBindings;
        private PictureBox _iconVariables;
        private PictureBox _iconBindings;
        private PictureBox _iconEventActions;
        private ContextMenuStrip _contextGridViewValue;
        private ToolStripMenuItem toolStripMenuItem1;
        private DataGridViewTextBoxColumn dataGridViewTextBox_EventName;
        private DataGridViewTextBoxColumn dataGridViewTextBox_EventActions;
        private DataGridViewTextBoxColumn _columnVarName;
        private DataGridViewTextBoxColumn _columnVarValue;
        private DataGridViewTextBoxColumn _columnOnValueChanged;

        #region Auto- and Multi-Refresh

        public delegate void InvokeDelegate();

        /// <summary>
        /// Cached ResizeGrids delegate, so each BeginInvoke in the Target setter reuses one
        /// instance; it is assigned at the end of the constructor.
        /// </summary>
        InvokeDelegate _callResizeGrids;

        public bool AutoRefresh { get; set; }

        public InspectorForm Context { get; set; }

        public ControlMetadata Target
        {
            get { return _target; }
            set
            {
                // Casting both sides to object forces a reference comparison that bypasses any
                // overloaded == operator. Reassigning the same target does nothing.
                if ((object)_target != (object)value)
                {
                    if (_target != null)
                    {
                        _target.SpyPreviewClear -= OnTargetClear;
                        _dataGridViewVariables.DataSource = null;
                        _dataGridViewBindings.DataSource = null;
                        _dataGridViewEvents.DataSource = null;
                    }
                    _target = value;

                    if (_target != null)
                    {
                        // Removing before adding keeps this panel from being subscribed twice if
                        // the same metadata object comes back after being cleared.
                        _target.SpyPreviewClear -= OnTargetClear;
                        _target.SpyPreviewClear += OnTargetClear;
                        // Context must already be set before a target is assigned or cleared,
                        // because both branches write its name label.
                        Context._labelSpyControlName.Text = _target.Control.Name;
                        SetGridView(_dataGridViewVariables, _target.SpyVariables);
                        SetGridView(_dataGridViewBindings, _target.SpyBindings);
                        SetGridView(_dataGridViewEvents, _target.SpyEventHandlers);
                        // BeginInvoke needs a window handle; before one exists, no resize is
                        // queued. Running later lets data binding fill the rows before the grids
                        // are measured.
                        if (IsHandleCreated)
                        {
                            BeginInvoke(_callResizeGrids);
                        }
                    }
                    else
                    {
                        Context._labelSpyControlName.Text = "<no target>";
                    }
                }
            }
        }

        private void ResizeGrids()
        {
            InspectorForm.AdjustGridSizeToContent(_dataGridViewVariables);
            InspectorForm.AdjustGridHeightToContent(_dataGridViewBindings);
            InspectorForm.AdjustGridSizeToContent(_dataGridViewEvents);
        }

        private static void SetGridView(DataGridView dgv, ICollection list)
        {
            dgv.AutoGenerateColumns = false;
            dgv.DataSource = list;
            // A null or empty list hides the grid, which also starts hidden from
            // InitializeComponent.
            dgv.Visible = list != null && list.Count > 0;
        }

        #endregion

        public DeveloperFormTabSpy()
        {
            this.FlowDirection = FlowDirection.LeftToRight;
            this.WrapContents = true;

            // The grid adjustments and cell-template swaps below use fields created here, so they
            // must follow this call. Columns[2] and Columns[1] are, by AddRange order, the
            // OnValueChanged and Actions columns.
            InitializeComponent();

            // make tables somewhat compact
            InspectorForm.AdjustGridHeightToContent(_dataGridViewVariables);
            // allow wrapping
            this._dataGridViewVariables.Columns[2].CellTemplate = new DataGridViewTextBoxCellEX();

            // make table somewhat compact
            InspectorForm.AdjustGridHeightToContent(_dataGridViewBindings);

            // make table somewhat compact
            InspectorForm.AdjustGridHeightToContent(_dataGridViewEvents);
            // allow wrapping
            this._dataGridViewEvents.Columns[1].CellTemplate = new DataGridViewTextBoxCellEX();

            _iconBindings.Image = InspectorForm.GetResourceImage("BindingOn16.png");
            _iconVariables.Image = InspectorForm.GetResourceImage("Variable16.png");
            _iconEventActions.Image = InspectorForm.GetResourceImage("PropertyGridEvents.png");

            _callResizeGrids = ResizeGrids;
        }

        /// <summary>
        /// The target raises SpyPreviewClear, and clearing Target unsubscribes this handler and
        /// unbinds all three grids.
        /// </summary>
        private void OnTargetClear(object sender, EventArgs e)
        {
            Target = null;
        }

        internal void RefreshData()
        {
            _dataGridViewVariables.Update();
            // Column 1 is Value in the variables and bindings grids and Actions in the events
            // grid. Those are the columns whose content changes while a target stays selected.
            InspectorForm.RefreshDataGridViewColumn(_dataGridViewVariables, 1);
            _dataGridViewBindings.Update();
            InspectorForm.RefreshDataGridViewColumn(_dataGridViewBindings, 1);
            _dataGridViewEvents.Update();
            InspectorForm.RefreshDataGridViewColumn(_dataGridViewEvents, 1);
        }

        /// <summary>
        /// All three grids use this handler. Header rows (index below 0) and null cells get no
        /// menu.
        /// </summary>
        private void DataGridViewBindings_CellContextMenuStripNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            if (e.RowIndex >= 0)
            {
                object value = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                if (value != null)
                {
                    e.ContextMenuStrip = _contextGridViewValue;
                    // The cell text travels in the strip's Tag, which is how
                    // ContextGridViewValue_Click knows what to copy.
                    e.ContextMenuStrip.Tag = value.ToString();
                }
            }
        }

        private void ContextGridViewValue_Click(object sender, EventArgs e)
        {
            // Click is wired on the strip itself, so sender is the strip and a click anywhere on
            // it copies the stored text. Null or empty text is ignored.
            var csm = sender as ContextMenuStrip;
            if (csm != null)
            {
                var s = csm.Tag as string;
                if (!string.IsNullOrEmpty(s))
                {
                    Utilities.ClipboardSafeCopyText(s);
                }
            }
        }

        /// <summary>
        /// components owns the context menu strip, so disposing it here releases the menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each column binds to an item property through DataPropertyName, and AutoGenerateColumns
        /// is switched off in SetGridView so only these columns appear.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label2;
            System.Windows.Forms.Label label3;
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this._dataGridViewVariables = new MyDataGridView();
            this._dataGridViewBindings = new MyDataGridView();
            this.dataGridViewTextBox_BindingsTarget = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBox_BindingsValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBox_BindingsSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._contextGridViewValue = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this._panelVariables = new System.Windows.Forms.Panel();
            this._iconVariables = new System.Windows.Forms.PictureBox();
            this._panelBindings = new System.Windows.Forms.Panel();
            this._iconBindings = new System.Windows.Forms.PictureBox();
            this._dataGridViewEvents = new MyDataGridView();
            this.dataGridViewTextBox_EventName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBox_EventActions = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._panelEventHandlers = new System.Windows.Forms.Panel();
            this._iconEventActions = new System.Windows.Forms.PictureBox();
            this._columnVarName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._columnVarValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._columnOnValueChanged = new System.Windows.Forms.DataGridViewTextBoxColumn();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewVariables)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewBindings)).BeginInit();
            this._contextGridViewValue.SuspendLayout();
            this._panelVariables.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconVariables)).BeginInit();
            this._panelBindings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconBindings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewEvents)).BeginInit();
            this._panelEventHandlers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconEventActions)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.BackColor = System.Drawing.Color.Transparent;
            label1.Location = new System.Drawing.Point(20, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(50, 13);
            label1.TabIndex = 11;
            label1.Text = "Variables";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.BackColor = System.Drawing.Color.Transparent;
            label2.Location = new System.Drawing.Point(24, 0);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(47, 13);
            label2.TabIndex = 11;
            label2.Text = "Bindings";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.BackColor = System.Drawing.Color.Transparent;
            label3.Location = new System.Drawing.Point(23, 0);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(78, 13);
            label3.TabIndex = 11;
            label3.Text = "Event handlers";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _dataGridViewVariables
            // 
            this._dataGridViewVariables.AllowUserToAddRows = false;
            this._dataGridViewVariables.AllowUserToDeleteRows = false;
            this._dataGridViewVariables.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this._dataGridViewVariables.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._dataGridViewVariables.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this._dataGridViewVariables.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dataGridViewVariables.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._columnVarName,
            this._columnVarValue,
            this._columnOnValueChanged});
            this._dataGridViewVariables.Location = new System.Drawing.Point(0, 21);
            this._dataGridViewVariables.Margin = new System.Windows.Forms.Padding(0);
            this._dataGridViewVariables.MultiSelect = false;
            this._dataGridViewVariables.Name = "_dataGridViewVariables";
            this._dataGridViewVariables.RowHeadersVisible = false;
            this._dataGridViewVariables.RowTemplate.Height = 24;
            this._dataGridViewVariables.Size = new System.Drawing.Size(580, 224);
            this._dataGridViewVariables.TabIndex = 8;
            this._dataGridViewVariables.Tag = "Variables";
            this._dataGridViewVariables.Visible = false;
            this._dataGridViewVariables.CellContextMenuStripNeeded += new System.Windows.Forms.DataGridViewCellContextMenuStripNeededEventHandler(this.DataGridViewBindings_CellContextMenuStripNeeded);
            // 
            // _dataGridViewBindings
            // 
            this._dataGridViewBindings.AllowUserToAddRows = false;
            this._dataGridViewBindings.AllowUserToDeleteRows = false;
            this._dataGridViewBindings.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._dataGridViewBindings.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._dataGridViewBindings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dataGridViewBindings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBox_BindingsTarget,
            this.dataGridViewTextBox_BindingsValue,
            this.dataGridViewTextBox_BindingsSource});
            this._dataGridViewBindings.ContextMenuStrip = this._contextGridViewValue;
            this._dataGridViewBindings.Location = new System.Drawing.Point(0, 21);
            this._dataGridViewBindings.Margin = new System.Windows.Forms.Padding(0);
            this._dataGridViewBindings.MultiSelect = false;
            this._dataGridViewBindings.Name = "_dataGridViewBindings";
            this._dataGridViewBindings.RowHeadersVisible = false;
            this._dataGridViewBindings.RowTemplate.Height = 24;
            this._dataGridViewBindings.Size = new System.Drawing.Size(331, 224);
            this._dataGridViewBindings.TabIndex = 9;
            this._dataGridViewBindings.Tag = "Bindings";
            this._dataGridViewBindings.Visible = false;
            this._dataGridViewBindings.CellContextMenuStripNeeded += new System.Windows.Forms.DataGridViewCellContextMenuStripNeededEventHandler(this.DataGridViewBindings_CellContextMenuStripNeeded);
            // 
            // dataGridViewTextBox_BindingsTarget
            // 
            this.dataGridViewTextBox_BindingsTarget.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBox_BindingsTarget.DataPropertyName = "TargetStr";
            this.dataGridViewTextBox_BindingsTarget.HeaderText = "Property";
            this.dataGridViewTextBox_BindingsTarget.Name = "dataGridViewTextBox_BindingsTarget";
            this.dataGridViewTextBox_BindingsTarget.Width = 71;
            // 
            // dataGridViewTextBox_BindingsValue
            // 
            this.dataGridViewTextBox_BindingsValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBox_BindingsValue.DataPropertyName = "TargetValue";
            this.dataGridViewTextBox_BindingsValue.HeaderText = "Value";
            this.dataGridViewTextBox_BindingsValue.Name = "dataGridViewTextBox_BindingsValue";
            this.dataGridViewTextBox_BindingsValue.Width = 71;
            // 
            // dataGridViewTextBox_BindingsSource
            // 
            this.dataGridViewTextBox_BindingsSource.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBox_BindingsSource.DataPropertyName = "SourceStr";
            this.dataGridViewTextBox_BindingsSource.HeaderText = "Binding";
            this.dataGridViewTextBox_BindingsSource.Name = "dataGridViewTextBox_BindingsSource";
            // 
            // _contextGridViewValue
            // 
            this._contextGridViewValue.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this._contextGridViewValue.Name = "_contextGridViewValue";
            this._contextGridViewValue.Size = new System.Drawing.Size(103, 26);
            this._contextGridViewValue.Click += new System.EventHandler(this.ContextGridViewValue_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(102, 22);
            this.toolStripMenuItem1.Text = "Copy";
            // 
            // _panelVariables
            // 
            this._panelVariables.AutoSize = true;
            this._panelVariables.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._panelVariables.BackColor = System.Drawing.Color.FromArgb(188, 220, 225);
            this._panelVariables.Controls.Add(this._iconVariables);
            this._panelVariables.Controls.Add(label1);
            this._panelVariables.Controls.Add(this._dataGridViewVariables);
            this._panelVariables.Location = new System.Drawing.Point(3, 3);
            this._panelVariables.Name = "_panelVariables";
            this._panelVariables.Size = new System.Drawing.Size(580, 245);
            this._panelVariables.TabIndex = 13;
            // 
            // _iconVariables
            // 
            this._iconVariables.BackColor = System.Drawing.Color.Transparent;
            this._iconVariables.Location = new System.Drawing.Point(0, 2);
            this._iconVariables.Name = "_iconVariables";
            this._iconVariables.Size = new System.Drawing.Size(18, 18);
            this._iconVariables.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._iconVariables.TabIndex = 12;
            this._iconVariables.TabStop = false;
            // 
            // _panelBindings
            // 
            this._panelBindings.AutoSize = true;
            this._panelBindings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._panelBindings.BackColor = System.Drawing.Color.FromArgb(188, 220, 225);
            this._panelBindings.Controls.Add(this._iconBindings);
            this._panelBindings.Controls.Add(label2);
            this._panelBindings.Controls.Add(this._dataGridViewBindings);
            this._panelBindings.Location = new System.Drawing.Point(589, 3);
            this._panelBindings.Name = "_panelBindings";
            this._panelBindings.Size = new System.Drawing.Size(331, 245);
            this._panelBindings.TabIndex = 14;
            // 
            // _iconBindings
            // 
            this._iconBindings.BackColor = System.Drawing.Color.Transparent;
            this._iconBindings.Location = new System.Drawing.Point(3, 1);
            this._iconBindings.Name = "_iconBindings";
            this._iconBindings.Size = new System.Drawing.Size(18, 18);
            this._iconBindings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._iconBindings.TabIndex = 13;
            this._iconBindings.TabStop = false;
            // 
            // _dataGridViewEvents
            // 
            this._dataGridViewEvents.AllowUserToAddRows = false;
            this._dataGridViewEvents.AllowUserToDeleteRows = false;
            this._dataGridViewEvents.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this._dataGridViewEvents.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._dataGridViewEvents.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this._dataGridViewEvents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dataGridViewEvents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBox_EventName,
            this.dataGridViewTextBox_EventActions});
            this._dataGridViewEvents.Location = new System.Drawing.Point(0, 21);
            this._dataGridViewEvents.Margin = new System.Windows.Forms.Padding(0);
            this._dataGridViewEvents.MultiSelect = false;
            this._dataGridViewEvents.Name = "_dataGridViewEvents";
            this._dataGridViewEvents.RowHeadersVisible = false;
            this._dataGridViewEvents.RowTemplate.Height = 24;
            this._dataGridViewEvents.Size = new System.Drawing.Size(625, 227);
            this._dataGridViewEvents.TabIndex = 10;
            this._dataGridViewEvents.Tag = "Event handlers";
            this._dataGridViewEvents.Visible = false;
            this._dataGridViewEvents.CellContextMenuStripNeeded += new System.Windows.Forms.DataGridViewCellContextMenuStripNeededEventHandler(this.DataGridViewBindings_CellContextMenuStripNeeded);
            // 
            // dataGridViewTextBox_EventName
            // 
            this.dataGridViewTextBox_EventName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBox_EventName.DataPropertyName = "SpyEventName";
            this.dataGridViewTextBox_EventName.HeaderText = "Event";
            this.dataGridViewTextBox_EventName.Name = "dataGridViewTextBox_EventName";
            this.dataGridViewTextBox_EventName.ReadOnly = true;
            this.dataGridViewTextBox_EventName.Width = 60;
            // 
            // dataGridViewTextBox_EventActions
            // 
            this.dataGridViewTextBox_EventActions.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBox_EventActions.DataPropertyName = "SpyActions";
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewTextBox_EventActions.DefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewTextBox_EventActions.HeaderText = "Actions";
            this.dataGridViewTextBox_EventActions.Name = "dataGridViewTextBox_EventActions";
            this.dataGridViewTextBox_EventActions.Width = 67;
            // 
            // _panelEventHandlers
            // 
            this._panelEventHandlers.AutoSize = true;
            this._panelEventHandlers.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._panelEventHandlers.BackColor = System.Drawing.Color.FromArgb(188, 220, 225);
            this._panelEventHandlers.Controls.Add(this._iconEventActions);
            this._panelEventHandlers.Controls.Add(label3);
            this._panelEventHandlers.Controls.Add(this._dataGridViewEvents);
            this._panelEventHandlers.Location = new System.Drawing.Point(3, 254);
            this._panelEventHandlers.Name = "_panelEventHandlers";
            this._panelEventHandlers.Size = new System.Drawing.Size(625, 248);
            this._panelEventHandlers.TabIndex = 15;
            // 
            // _iconEventActions
            // 
            this._iconEventActions.BackColor = System.Drawing.Color.Transparent;
            this._iconEventActions.Location = new System.Drawing.Point(2, 2);
            this._iconEventActions.Name = "_iconEventActions";
            this._iconEventActions.Size = new System.Drawing.Size(18, 18);
            this._iconEventActions.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._iconEventActions.TabIndex = 13;
            this._iconEventActions.TabStop = false;
            // 
            // _columnVarName
            // 
            this._columnVarName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this._columnVarName.DataPropertyName = "SpyName";
            this._columnVarName.HeaderText = "Name";
            this._columnVarName.Name = "_columnVarName";
            this._columnVarName.Width = 60;
            // 
            // _columnVarValue
            // 
            this._columnVarValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this._columnVarValue.DataPropertyName = "SpyValue";
            this._columnVarValue.HeaderText = "Value";
            this._columnVarValue.Name = "_columnVarValue";
            this._columnVarValue.Width = 59;
            // 
            // _columnOnValueChanged
            // 
            this._columnOnValueChanged.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._columnOnValueChanged.DataPropertyName = "SpyOnValueChanged";
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this._columnOnValueChanged.DefaultCellStyle = dataGridViewCellStyle2;
            this._columnOnValueChanged.HeaderText = "OnValueChanged";
            this._columnOnValueChanged.Name = "_columnOnValueChanged";
            // 
            // DeveloperFormTabSpy
            // 
            this.AutoScroll = true;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.Controls.Add(this._panelVariables);
            this.Controls.Add(this._panelBindings);
            this.Controls.Add(this._panelEventHandlers);
            this.Size = new System.Drawing.Size(943, 847);
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewVariables)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewBindings)).EndInit();
            this._contextGridViewValue.ResumeLayout(false);
            this._panelVariables.ResumeLayout(false);
            this._panelVariables.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconVariables)).EndInit();
            this._panelBindings.ResumeLayout(false);
            this._panelBindings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconBindings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewEvents)).EndInit();
            this._panelEventHandlers.ResumeLayout(false);
            this._panelEventHandlers.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconEventActions)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Text cell whose preferred size comes from measuring each CR-separated line separately.
        /// The measure is unconstrained, so it reports the natural width of the widest line.
        /// </summary>
        private class DataGridViewTextBoxCellEX : DataGridViewTextBoxCell
        {
            private const byte DATAGRIDVIEWTEXTBOXCELL_ignoreNextMouseClick = 1;
            private const byte DATAGRIDVIEWTEXTBOXCELL_horizontalTextOffsetLeft = 3;
            private const byte DATAGRIDVIEWTEXTBOXCELL_horizontalTextOffsetRight = 4;
            private const byte DATAGRIDVIEWTEXTBOXCELL_horizontalTextMarginLeft = 0;
            private const byte DATAGRIDVIEWTEXTBOXCELL_horizontalTextMarginRight = 0;
            private const byte DATAGRIDVIEWTEXTBOXCELL_verticalTextOffsetTop = 2;
            private const byte DATAGRIDVIEWTEXTBOXCELL_verticalTextOffsetBottom = 1;
            private const byte DATAGRIDVIEWTEXTBOXCELL_verticalTextMarginTopWithWrapping = 1;
            private const byte DATAGRIDVIEWTEXTBOXCELL_verticalTextMarginTopWithoutWrapping = 2;
            private const byte DATAGRIDVIEWTEXTBOXCELL_verticalTextMarginBottom = 1;

            protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
            {
                if (cellStyle == null)
                {
                    throw new ArgumentNullException("cellStyle");
                }
                // Returns empty when the cell is detached from a grid, is a shared row (index -1),
                // or has no owning column.
                if (DataGridView == null ||
                    rowIndex < 0 ||
                    OwningColumn == null)
                {
                    return Size.Empty;
                }
                object value = GetValue(rowIndex);
                object formattedValue = GetFormattedValue(value, rowIndex, ref cellStyle, null, null, DataGridViewDataErrorContexts.Formatting);
                String formattedString = formattedValue.ToString();
                // replacement for base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
                Size preferredSize = new Size(cellStyle.Padding.Left + cellStyle.Padding.Right, cellStyle.Padding.Top + cellStyle.Padding.Bottom);
                TextFormatFlags flags = TextFormatFlags.NoClipping; // don't break text
                if (formattedString != null)
                {
                    int length = formattedString.Length;
                    int width = 0;
                    int height = 0;
                    // Example: "ab\r\ncde" yields two lines. If they measure 14x13 and 20x13, the
                    // summed line heights are 26 and the widest line is 20. With WrapMode True and
                    // zero padding, the result is 21 wide and 26+2+1=29 high.
                    for (int start = 0; start < length; )
                    {
                        int mbreak = formattedString.IndexOf('\r', start);
                        if (mbreak < 0)
                        {
                            mbreak = length;
                        }
                        // Passing Size.Empty as the proposed size gives no wrapping bound, so each
                        // line is measured unbroken.
                        Size size = TextRenderer.MeasureText(graphics, formattedString.Substring(start, mbreak - start),
                            cellStyle.Font, Size.Empty, flags);
                        width += size.Height;
                        if (height < size.Width)
                        {
                            height = size.Width;
                        }
                        // A CR followed by LF is skipped as one break. A lone LF is not treated as
                        // a break, and a trailing CR ends the loop without measuring an empty
                        // line.
                        if (mbreak + 1 < length && formattedString[mbreak + 1] == '\n')
                        {
                            start = mbreak + 2;
                        }
                        else
                        {
                            start = mbreak + 1;
                        }
                    }
                    // The top margin is 1 with wrapping enabled and 2 without, and it is counted
                    // twice in the height.
                    var topMiniMargin = (cellStyle.WrapMode == DataGridViewTriState.True ? DATAGRIDVIEWTEXTBOXCELL_verticalTextMarginTopWithWrapping : DATAGRIDVIEWTEXTBOXCELL_verticalTextMarginTopWithoutWrapping);
                    const int sideMargin = 0;
                    preferredSize.Width += height + sideMargin + 1; // + 1 because the text contained wthin the bounds that we report is clipped.
                    preferredSize.Height += width + (2 * topMiniMargin) + 1; // + 1 because the text contained wthin the bounds that we report is clipped.
                }
                return preferredSize;
            }
        }
    }
}
