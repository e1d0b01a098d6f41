/*
 * A modal settings dialog that copies values from Program.config into tabbed controls when it
 * loads. On OK it validates the typed addresses and ports, writes every value back and saves the
 * config file. Preset files found in the presets folder fill a combo box. Picking one reloads the
 * config through PresetOptionSetter, which pushes some fields into controls, collects the rest
 * into _presets for OK to apply, and can disable named controls until another preset is picked.
 * The casing combo shows or hides the I/O mapping panel, whose four line combos share one list of
 * 1025 lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Net;
using Jalvador.HMI.Support;
using Jalvador.HMI.Controls;
using System.Reflection;
using Jalvador.HMI;

namespace Jalvador.HMIClient
{
    class Options : Form
    {
        #region Implementation

        /// <summary>
        /// Display text of the extra preset entry whose path is null; choosing it only unloads the
        /// current preset, and OK then stores PresetCfg as null.
        /// </summary>
        const string PresetCUSTOM = "Custom";

        /// <summary>
        /// Data source shared by the four I/O combos, built in InitCasingsList: entry 0 is
        /// "Disabled" with index -1, and entries 1 to 1024 carry line numbers 0 to 1023.
        /// </summary>
        IOLine[] _lines;
        /// <summary>
        /// Preset fields that have no control on the form, paired with their values; OK writes them
        /// into the config. Created on the first LoadPreset and then only cleared, never set back
        /// to null.
        /// </summary>
        List<KeyValuePair<FieldInfo, object>> _presets;
        /// <summary>
        /// Controls disabled by a preset or by the config's DisabledUI, each paired with its boxed
        /// Enabled state from before, so UnloadPreset can restore it.
        /// </summary>
        List<KeyValuePair<Control, object>> _presetDisabledUI;
        /// <summary>
        /// Built once in the constructor so that every LoadPreset passes the same callback instance
        /// to the config loader.
        /// </summary>
        JalvadorEngineConfig.ValueChangingHandler _presetSeter;

        /// <summary>
        /// The presets are listed after InitializeComponent because the combo must exist first. The
        /// RAM percentage control is turned off for good here, but its value is still loaded and
        /// saved.
        /// </summary>
        public Options()
        {
            _presetSeter = new JalvadorEngineConfig.ValueChangingHandler(PresetOptionSetter);
            InitializeComponent();
            ram_percentage.Enabled = false;
            labelRamPercentage.Enabled = false;
            EnumPresets();
        }

        /// <summary>
        /// The owner must be a form whose TopLevelControl is a Form; otherwise dlg.Owner is null
        /// and reading TopMost throws. pageName is compared case-insensitively with tab Names such
        /// as "tabPorts", and if nothing matches the first tab stays selected.
        /// </summary>
        public static DialogResult Display(Form owner, string pageName)
        {
            Options dlg = new Options();
            dlg.ShowInTaskbar = false;
            dlg.Owner = owner.TopLevelControl as Form;
            dlg.TopMost = dlg.Owner.TopMost;
            Utilities.CenterForm(dlg);

            if (!String.IsNullOrEmpty(pageName))
            {
                for (int i = 0, count = dlg.tabControl1.TabPages.Count; i < count; i++)
                {
                    if (String.Equals(pageName, dlg.tabControl1.TabPages[i].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        dlg.tabControl1.SelectedIndex = i;
                    }
                }
            }

            return dlg.ShowDialog();
        }

        /// <summary>
        /// The locale and layout values are written into Program.config before any check runs. A
        /// failed check shows a message and returns with the dialog still open, so those earlier
        /// in-memory changes remain even though nothing has been saved.
        /// </summary>
        void btnOK_Click(object sender, EventArgs e)
        {
            JalvadorEngineConfig cfg = Program.config;

            CultureInfo ci = comboBoxUICulture.SelectedItem as CultureInfo;
            // If no culture is selected, or the selection is a neutral culture, Locale is stored
            // as null.
            cfg.Locale = (null != ci && !ci.IsNeutralCulture) ? ci.Name : null;

            // build supp layouts token
            var buf = new System.Text.StringBuilder(32);
            foreach (var obj in panelSupplementaryLayouts.Controls)
            {
                CheckBox ctrl = obj as CheckBox;
                if (null != ctrl && ctrl.Checked && ctrl.Tag is string)
                {
                    buf.Append((string)ctrl.Tag);
                    buf.Append(';');
                }
            }
            // Drops the trailing separator, for example tags "de" and "fr-BE" build "de;fr-BE;",
            // which is saved as "de;fr-BE". If no box is checked the value is null rather than an
            // empty string.
            cfg.ExtraKbdLocales = buf.Length > 0 ? buf.ToString(0, buf.Length - 1) : null;

            try
            {
                // The parse result is thrown away; the text is stored exactly as typed once it
                // parses.
                IPAddress.Parse(this.mcIpAddress.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Motion coordinator IP address error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }

            cfg.MCAddress = this.mcIpAddress.Text;

            try
            {
                IPAddress.Parse(this.mcIpAddress.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "HMI (local) IP address error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }
            
            cfg.LocalAddress = this.hmiIpAddress.Text;

            // An empty gateway skips the check and is stored as an empty string.
            if (!String.IsNullOrEmpty(this.gatewayIpAddress.Text))
            {
                try
                {
                    IPAddress.Parse(this.gatewayIpAddress.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Gateway IP address error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return;
                }
            }

            cfg.Gateway = this.gatewayIpAddress.Text;
            
            try
            {
                // Int16 accepts only -32768 to 32767, so "50000" throws OverflowException and the
                // dialog stays open. The client port is already assigned if the server port then
                // fails.
                cfg.Port = Int16.Parse(this.clientPort.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Client port number error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }

            try
            {
                cfg.ServerPort = Int16.Parse(this.serverPort.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Server port number error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }

            cfg.KioskMode = this.kiosk_mode.Checked;
            cfg.HideMouse = this.hide_mouse.Checked;
            // NumericUpDown values are decimals, cast here to the config's integer types.
            cfg.RamPercentage = (int)this.ram_percentage.Value;
            cfg.Timeout = (ulong)this.timeout.Value;

            cfg.AR1Process = AR1_Process.Checked;
            cfg.AR1Robot = AR1_Robot.Checked;
            cfg.AR1User = AR1_User.Checked;
            cfg.AR1Compile = AR1_Compile.Checked;
            cfg.AR1Global = AR1_Global.Checked;

            // casing
            cfg.CasingUI = comboBoxCasing.SelectedValue as string ?? String.Empty;
            cfg.CasingIOEnable = checkIOMappingsEnable.Checked;
            // Each line is the Index of the chosen IOLine, so "Disabled" gives -1.
            cfg.CasingIOEmergencyStop = GetIOLineFromCombo(comboEmergencyStop);
            cfg.CasingIOEmergencyStopActiveLow = checkActiveLowEmergencyStop.Checked;
            cfg.CasingIODemandButton = GetIOLineFromCombo(comboDemandButton);
            cfg.CasingIODemandButtonActiveLow = checkActiveLowDemandButton.Checked;
            cfg.CasingIOKeyPosition1 = GetIOLineFromCombo(comboKeyPosition1);
            cfg.CasingIOKeyPosition1ActiveLow = checkActiveLowKeyPosition1.Checked;
            cfg.CasingIOKeyPosition2 = GetIOLineFromCombo(comboKeyPosition2);
            cfg.CasingIOKeyPosition2ActiveLow = checkActiveLowKeyPosition2.Checked;

            // preset cfg (apply settings from all used fields)
            if (null != _presets)
            {
                // These run after the form values and hold only fields that PresetOptionSetter
                // routed to its default branch.
                foreach (KeyValuePair<FieldInfo, object> kvp in _presets)
                {
                    kvp.Key.SetValue(cfg, kvp.Value);
                }
            }
            // With DisplayMember "Key" the combo text is the preset file name without its suffix,
            // and that name is what gets stored.
            cfg.PresetCfg = comboBoxPresetCfg.Text != PresetCUSTOM ? comboBoxPresetCfg.Text : null;

            // The dialog result is set only after the save returns, so an exception while saving
            // leaves the dialog open.
            cfg.SaveConfigFile();

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Fills the UI culture combo with non-neutral cultures sorted by English name,
        /// preselecting the one that matches Locale. Then builds one checkbox per keyboard layout,
        /// in columns, and checks those listed in ExtraKbdLocales.
        /// </summary>
        void InitLocalePage()
        {
            comboBoxUICulture.DisplayMember = "EnglishName";
            comboBoxUICulture.ValueMember = "Name";

            var rawList = CultureInfoHelper.GetCultures();
            Array.Sort<CultureInfo>(rawList, (x, y) => { return String.Compare(x.EnglishName, y.EnglishName, StringComparison.OrdinalIgnoreCase); });
            foreach (CultureInfo a in rawList)
            {
                if (a.IsNeutralCulture)
                    continue;

                comboBoxUICulture.Items.Add(a);
                if (0 == String.Compare(a.Name, Program.config.Locale, StringComparison.OrdinalIgnoreCase))
                    comboBoxUICulture.SelectedItem = a;
            }

            // list supplementary layouts
            string[] arrLayouts = null != Program.config.ExtraKbdLocales ? Program.config.ExtraKbdLocales.Split(';') : new string[0];
            // Width of the widest checkbox in the current column, used to offset the next column.
            int lineWidth = 0;
            Point location = new Point(4, 4); // padding
            // The test below compares the top edge of the next box with this bottom edge. A box
            // whose top is still at or above it is placed in the current column even if its lower
            // part extends past the panel.
            int maxY = this.panelSupplementaryLayouts.ClientRectangle.Bottom;
            IList<String> layouts = TVBVKPad.LayoutResource.GetLocales();
            if (null != layouts)
            {
                foreach (var layoutName in layouts)
                {
                    var languageTag = layoutName;
                    var languageDisplayName = layoutName;
                    try
                    {
                        // Unknown names throw CultureNotFoundException; the empty catch keeps the
                        // raw layout name as the label.
                        var culture = CultureInfo.GetCultureInfo(layoutName);
                        languageDisplayName = culture.EnglishName; // English display name (layout name could not work for variants like "fr-BE")
                    }
                    catch { }

                    CheckBox ctrl = new CheckBox();
                    ctrl.Text = languageDisplayName;
                    ctrl.Tag = languageTag;

                    if (location.Y > maxY)
                    {
                        // Starts a new column 8 pixels to the right of the widest box in the
                        // previous one.
                        location.Y = 4;
                        location.X += lineWidth + 8; // padding again
                        lineWidth = 0;
                    }

                    if (lineWidth < ctrl.Width)
                        lineWidth = ctrl.Width;

                    ctrl.Location = location;
                    location.Y += ctrl.Height;
                    location.Y += 2; // margin

                    // Stored tokens are matched case-insensitively, so "FR-be" checks the "fr-BE"
                    // box.
                    foreach (string layoutToken in arrLayouts)
                    {
                        if (0 == String.Compare(layoutToken, layoutName, StringComparison.OrdinalIgnoreCase))
                        {
                            ctrl.Checked = true;
                            break;
                        }
                    }

                    panelSupplementaryLayouts.Controls.Add(ctrl);
                }
            }
            else
            {
                // Only a null result shows this label; an empty list leaves the panel blank.
                Label label = new Label();
                label.Text = "None detected";
                label.Location = location;
                panelSupplementaryLayouts.Controls.Add(label);
            }
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Shows the casing's icon at 128×128, or clears the image when there is no icon stream or
        /// it cannot be read. Index 0 is the "None" entry from InitCasingsList, so any higher index
        /// means a real casing. ScreenH is set on Program.config immediately, including while the
        /// list is being bound and when the dialog is later cancelled.
        /// </summary>
        void comboBoxCasing_SelectedIndexChanged(object sender, EventArgs e)
        {
            Image img = null;
            object obj = comboBoxCasing.SelectedItem;
            if (obj is CasingDLLHelper.Info)
            {
                System.IO.MemoryStream img_stream = ((CasingDLLHelper.Info)obj).IconMemo;
                if (null != img_stream)
                {
                    try
                    {
                        // Rewinds the stream, since an earlier read would have left it at the end
                        // and the Icon constructor reads from the current position.
                        img_stream.Position = 0;
                        img = (Bitmap)((new Icon(img_stream, new Size(128, 128))).ToBitmap());
                    }
                    catch { }
                }
            }
            this.pbCasing.Image = img;

            JalvadorEngineConfig cfg = Program.config;
            if (comboBoxCasing.SelectedIndex > 0)
            {
                panelIOMappings.Visible = true;
                cfg.ScreenH = 600;
            }
            else
            {
                panelIOMappings.Visible = false;
                cfg.ScreenH = cfg._DefaultScreenH;
            }
        }

        /// <summary>
        /// Casings and I/O combos are built before the value fields are filled. The preset handler
        /// is detached while the initial preset name is selected, so that selection does not reload
        /// the preset file. The handler is reattached only when presets exist.
        /// </summary>
        void Options_Load(object sender, EventArgs e)
        {
            #region Hidden config controls

            JalvadorEngineConfig cfg = Program.config;

            // The HMI and gateway fields are hidden and disabled, but they are still filled here
            // and written back on OK.
            this.hmiIpLabel.Visible = false;
            this.hmiIpAddress.Enabled = false;
            this.hmiIpAddress.Visible = false;
            this.gatewayIpLabel.Visible = false;
            this.gatewayIpAddress.Enabled = false;
            this.gatewayIpAddress.Visible = false;
            #endregion

            // init casings combo box
            InitCasingsList();

            // input our default values

            this.mcIpAddress.Text = cfg.MCAddress;
            this.hmiIpAddress.Text = cfg.LocalAddress;
            this.gatewayIpAddress.Text = cfg.Gateway;
            this.clientPort.Text = cfg.Port.ToString();
            this.serverPort.Text = cfg.ServerPort.ToString();

            this.kiosk_mode.Checked = cfg.KioskMode;
            this.hide_mouse.Checked = cfg.HideMouse;
            this.ram_percentage.Value = cfg.RamPercentage;
            this.timeout.Value = cfg.Timeout;

            this.AR1_Process.Checked = cfg.AR1Process;
            this.AR1_Robot.Checked = cfg.AR1Robot;
            this.AR1_User.Checked = cfg.AR1User;
            this.AR1_Compile.Checked = cfg.AR1Compile;
            this.AR1_Global.Checked = cfg.AR1Global;

            InitLocalePage();

            this.comboBoxPresetCfg.SelectedValueChanged -= comboBoxPreset_SelectedValueChanged;
            if (comboBoxPresetCfg.Items.Count > 0)
            {
                // On a DropDownList, setting Text selects the item whose display text matches. The
                // config's own DisabledUI list is then applied and remembered, so picking another
                // preset restores those controls.
                comboBoxPresetCfg.Text = !String.IsNullOrEmpty(Program.config.PresetCfg) ? Program.config.PresetCfg : PresetCUSTOM;
                RememberAndDisableUI(Program.config.DisabledUI);
                this.comboBoxPresetCfg.SelectedValueChanged += comboBoxPreset_SelectedValueChanged;
            }
        }

        /// <summary>
        /// Each combo gets its own BindingContext. Without it, the four combos bound to the same
        /// _lines array would share one currency manager, and changing one would move all of them.
        /// A value of -1 selects "Disabled".
        /// </summary>
        void InitIOLinesCombo(ComboBox combo, int value)
        {
            combo.BindingContext = new BindingContext();
            combo.DataSource = _lines;
            combo.ValueMember = "Index";
            combo.DisplayMember = "DisplayText";
            combo.SelectedValue = value;
        }

        /// <summary>
        /// Uses the bound Index when SelectedValue is an int. Otherwise it parses the typed text,
        /// so "12" gives 12, and any text that does not parse, such as "abc", gives -1.
        /// </summary>
        int GetIOLineFromCombo(ComboBox combo)
        {
            if (null != combo.SelectedValue && combo.SelectedValue is Int32)
            {
                return (int)combo.SelectedValue;
            }
            int line;
            return Int32.TryParse(combo.Text, out line) ? line : -1;
        }

        /// <summary>
        /// Enables or disables every mapping combo and active-low box together to match the enable
        /// checkbox.
        /// </summary>
        void IOMappings_CheckedChanged(object sender, EventArgs e)
        {
            bool state = checkIOMappingsEnable.Checked;
            comboEmergencyStop.Enabled = state;
            checkActiveLowEmergencyStop.Enabled = state;
            comboDemandButton.Enabled = state;
            checkActiveLowDemandButton.Enabled = state;
            comboKeyPosition1.Enabled = state;
            checkActiveLowKeyPosition1.Enabled = state;
            comboKeyPosition2.Enabled = state;
            checkActiveLowKeyPosition2.Enabled = state;
        }

        /// <summary>
        /// Puts a "None" entry with an empty path first, so SelectedIndex 0 means no casing, then
        /// adds any casing DLLs found. It also builds the shared I/O line list and fills the
        /// mapping page from the config.
        /// </summary>
        void InitCasingsList()
        {
            List<CasingDLLHelper.Info> list = new List<CasingDLLHelper.Info>();
            list.Add(new CasingDLLHelper.Info("", "None", null));

            CasingDLLHelper.Info[] casings = CasingDLLHelper.GetCasingDLLs();
            if (null != casings && casings.Length > 0)
            {
                list.AddRange(casings);
            }

            comboBoxCasing.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxCasing.DataSource = list;
            comboBoxCasing.ValueMember = "DllPath";
            comboBoxCasing.DisplayMember = "CasingName";

            // Binding the list and setting this value raise SelectedIndexChanged, which updates
            // the icon, the panel visibility and ScreenH.
            comboBoxCasing.SelectedValue = Program.config.CasingUI;

            // init IO mappings page ===

            _lines = new IOLine[1024 + 1];
            _lines[0] = new IOLine(-1, "Disabled");
            int i;
            for (i = 0; i < 1024; i++)
            {
                _lines[i + 1] = new IOLine(i, i.ToString());
            }

            JalvadorEngineConfig cfg = Program.config;

            bool bIOEnable = cfg.CasingIOEnable;
            this.checkIOMappingsEnable.Checked = bIOEnable;
            // The handler is attached after Checked is set, so the initial assignment does not
            // fire it; the Enabled states are set explicitly below instead.
            this.checkIOMappingsEnable.CheckedChanged += IOMappings_CheckedChanged;

            InitIOLinesCombo(this.comboEmergencyStop, cfg.CasingIOEmergencyStop);
            this.comboEmergencyStop.Enabled = bIOEnable;
            this.checkActiveLowEmergencyStop.Enabled = bIOEnable;
            this.checkActiveLowEmergencyStop.Checked = cfg.CasingIOEmergencyStopActiveLow;
            
            InitIOLinesCombo(this.comboDemandButton, cfg.CasingIODemandButton);
            this.comboDemandButton.Enabled = bIOEnable;
            this.checkActiveLowDemandButton.Enabled = bIOEnable;
            this.checkActiveLowDemandButton.Checked = cfg.CasingIODemandButtonActiveLow;

            InitIOLinesCombo(this.comboKeyPosition1, cfg.CasingIOKeyPosition1);
            this.comboKeyPosition1.Enabled = bIOEnable;
            this.checkActiveLowKeyPosition1.Enabled = bIOEnable;
            this.checkActiveLowKeyPosition1.Checked = cfg.CasingIOKeyPosition1ActiveLow;

            InitIOLinesCombo(this.comboKeyPosition2, cfg.CasingIOKeyPosition2);
            this.comboKeyPosition2.Enabled = bIOEnable;
            this.checkActiveLowKeyPosition2.Enabled = bIOEnable;
            this.checkActiveLowKeyPosition2.Checked = cfg.CasingIOKeyPosition2ActiveLow;
        }

        void Options_Closing(object sender, CancelEventArgs e)
        {

        }

        /// <summary>
        /// Lists files ending in ".preset.tgi", shown by name without that 11-character suffix, so
        /// "Line A.preset.tgi" appears as "Line A". The Custom entry is added last, and only when
        /// at least one preset exists. With none the combo is disabled and has no items, so
        /// Options_Load skips all preset setup.
        /// </summary>
        private void EnumPresets()
        {
            this.comboBoxPresetCfg.DisplayMember = "Key";
            this.comboBoxPresetCfg.DropDownStyle = ComboBoxStyle.DropDownList;
            var dir = new System.IO.DirectoryInfo(JalvadorEngineConfig.GetPresetsFolder());
            var tail = ".preset.tgi";
            var preLen = tail.Length;
            foreach (var fileName in dir.GetFiles("*" + tail))
            {
                var kvp = new KeyValuePair<String, String>(fileName.Name.Substring(0, fileName.Name.Length - preLen), fileName.FullName);
                this.comboBoxPresetCfg.Items.Add(kvp);
            }

            if (comboBoxPresetCfg.Items.Count == 0)
            {
                comboBoxPresetCfg.Enabled = false;
            }
            else
            {
                var kvp = new KeyValuePair<String, String>(PresetCUSTOM, null);
                this.comboBoxPresetCfg.Items.Add(kvp);
            }
        }

        /// <summary>
        /// Restores the Enabled state of every control a preset disabled, then empties both lists.
        /// Values the preset pushed into checkboxes or the casing combo keep their new settings.
        /// </summary>
        private void UnloadPreset()
        {
            if (null != _presets)
            {
                _presets.Clear();
            }
            if (null != _presetDisabledUI)
            {
                foreach (var kvp in _presetDisabledUI)
                {
                    kvp.Key.Enabled = (bool)kvp.Value;
                }
                _presetDisabledUI.Clear();
            }
        }

        /// <summary>
        /// Called by the config loader for each field read from a preset file. Fields with a
        /// control on the form update that control, so OK writes them from the UI. DisabledUI
        /// disables the named controls, and every other field is added to the context list. The
        /// boolean cases cast directly, so those preset values must be bool.
        /// </summary>
        private void PresetOptionSetter(JalvadorEngineConfig cfg, FieldInfo fi, object newValue, object context)
        {
            bool remember = false;

            switch (fi.Name)
            {
                case "DisabledUI":
                    RememberAndDisableUI(newValue.ToString());
                    break;

                case "KioskMode":
                    kiosk_mode.Checked = (bool)newValue;
                    break;

                case "HideMouse":
                    hide_mouse.Checked = (bool)newValue;
                    break;

                case "AR1Process":
                    this.AR1_Process.Checked = (bool)newValue;
                    break;

                case "AR1Robot":
                    this.AR1_Robot.Checked = (bool)newValue;
                    break;

                case "AR1User":
                    this.AR1_User.Checked = (bool)newValue;
                    break;

                case "AR1Compile":
                    this.AR1_Compile.Checked = (bool)newValue;
                    break;

                case "AR1Global":
                    this.AR1_Global.Checked = (bool)newValue;
                    break;

                case "CasingUI":
                    this.comboBoxCasing.SelectedValue = (string)newValue;
                    break;

                // PresetCfg is ignored here because OK sets it from the combo text.
                case "PresetCfg": // skip it
                    break;

                // Anything not matched above goes to the _presets list passed as context, which OK
                // applies to the config.
                default: // store name of use field for later storing in the _presets dictionary
                    remember = true;
                    break;
            }

            if (remember)
            {
                var dict = context as List<KeyValuePair<FieldInfo, object>>;
                if (null != dict)
                {
                    dict.Add(new KeyValuePair<FieldInfo, object>(fi, newValue));
                }
            }
        }

        /// <summary>
        /// Always unloads the previous preset first; a null or empty path, as for the Custom entry,
        /// stops there.
        /// </summary>
        private void LoadPreset(string fileName)
        {
            UnloadPreset();

            if (!String.IsNullOrEmpty(fileName))
            {
                if (null == _presets)
                    _presets = new List<KeyValuePair<FieldInfo, object>>();

                Program.config.Load(fileName, _presetSeter, _presets);
            }
        }

        /// <summary>
        /// Takes a ';'-separated list of this form's field names. For example,
        /// "kiosk_mode;AR1_Robot" disables those two checkboxes after recording their current
        /// Enabled state. Names that match no field, or a field that is not a Control, are skipped.
        /// NonPublic is required because the designer fields are private.
        /// </summary>
        private void RememberAndDisableUI(string uiNameList)
        {
            if (!String.IsNullOrEmpty(uiNameList))
            {
                var type = this.GetType();
                foreach (string uiName in uiNameList.Split(';'))
                {
                    Control ctrl = null;
                    FieldInfo fi = type.GetField(uiName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetField);
                    if (null != fi)
                    {
                        ctrl = fi.GetValue(this) as Control;
                        if (null != ctrl)
                        {
                            if (null == _presetDisabledUI)
                                _presetDisabledUI = new List<KeyValuePair<Control, object>>();

                            _presetDisabledUI.Add(new KeyValuePair<Control,object>(ctrl, ctrl.Enabled));
                            ctrl.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each item is a KeyValuePair of display name and full path. Custom carries a null path
        /// and no selection gives a null name, and in both cases LoadPreset receives null and only
        /// unloads.
        /// </summary>
        private void comboBoxPreset_SelectedValueChanged(object sender, EventArgs e)
        {
            string path = null;
            string name = comboBoxPresetCfg.SelectedItem != null ? ((KeyValuePair<String, String>)comboBoxPresetCfg.SelectedItem).Key : null;
            if (null != name)
            {
                path = ((KeyValuePair<String, String>)comboBoxPresetCfg.SelectedItem).Value;
            }
            LoadPreset(path);
        }

        #endregion
        
        #region GUI

        /// <summary>
        /// Designer component container, released in Dispose when disposing.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label mcIpLabel;
        private System.Windows.Forms.Label hmiIpLabel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabIPAddress;
        private System.Windows.Forms.TextBox mcIpAddress;
        private System.Windows.Forms.Label gatewayIpLabel;
        private System.Windows.Forms.TextBox gatewayIpAddress;
        private System.Windows.Forms.TextBox hmiIpAddress;
        private System.Windows.Forms.TabPage tabPorts;
        private System.Windows.Forms.TextBox serverPort;
        private System.Windows.Forms.TextBox clientPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TabPage tabMode;
        private System.Windows.Forms.CheckBox kiosk_mode;
        private System.Windows.Forms.TabPage tabLocales;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxUICulture;
        private System.Windows.Forms.Panel panelSupplementaryLayouts;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox hide_mouse;
        private System.Windows.Forms.Label labelRamPercentage;
        private System.Windows.Forms.NumericUpDown ram_percentage;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown timeout;
        private System.Windows.Forms.ComboBox comboBoxPresetCfg;
        private System.Windows.Forms.TabPage tabMCEvents;
        private System.Windows.Forms.CheckBox AR1_Process;
        private System.Windows.Forms.CheckBox AR1_Robot;
        private System.Windows.Forms.CheckBox AR1_User;
        private System.Windows.Forms.CheckBox AR1_Compile;
        private System.Windows.Forms.CheckBox AR1_Global;
        private System.Windows.Forms.TabPage tabCasing;
        private System.Windows.Forms.PictureBox pbCasing;
        private System.Windows.Forms.Label labelCasing;
        private System.Windows.Forms.ComboBox comboBoxCasing;
        private System.Windows.Forms.Label labelEmergencyStop;
        private System.Windows.Forms.CheckBox checkActiveLowEmergencyStop;
        private System.Windows.Forms.ComboBox comboEmergencyStop;
        private System.Windows.Forms.CheckBox checkActiveLowDemandButton;
        private System.Windows.Forms.ComboBox comboDemandButton;
        private System.Windows.Forms.Label labelDemandButton;
        private System.Windows.Forms.CheckBox checkActiveLowKeyPosition2;
        private System.Windows.Forms.ComboBox comboKeyPosition2;
        private System.Windows.Forms.Label labelKeyPosition2;
        private System.Windows.Forms.CheckBox checkActiveLowKeyPosition1;
        private System.Windows.Forms.ComboBox comboKeyPosition1;
        private System.Windows.Forms.Label labelKeyPosition1;
        private System.Windows.Forms.CheckBox checkIOMappingsEnable;
        private System.Windows.Forms.Panel panelIOMappings;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of the tabs and controls. label5 is a local rather than a field, so
        /// RememberAndDisableUI cannot find it by name. The preset combo's change handler is
        /// attached in Options_Load, not here.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label label5;
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.mcIpLabel = new System.Windows.Forms.Label();
            this.hmiIpLabel = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabIPAddress = new System.Windows.Forms.TabPage();
            this.gatewayIpAddress = new System.Windows.Forms.TextBox();
            this.hmiIpAddress = new System.Windows.Forms.TextBox();
            this.mcIpAddress = new System.Windows.Forms.TextBox();
            this.gatewayIpLabel = new System.Windows.Forms.Label();
            this.tabPorts = new System.Windows.Forms.TabPage();
            this.serverPort = new System.Windows.Forms.TextBox();
            this.clientPort = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tabMode = new System.Windows.Forms.TabPage();
            this.label6 = new System.Windows.Forms.Label();
            this.timeout = new System.Windows.Forms.NumericUpDown();
            this.labelRamPercentage = new System.Windows.Forms.Label();
            this.ram_percentage = new System.Windows.Forms.NumericUpDown();
            this.hide_mouse = new System.Windows.Forms.CheckBox();
            this.kiosk_mode = new System.Windows.Forms.CheckBox();
            this.tabMCEvents = new System.Windows.Forms.TabPage();
            this.AR1_Process = new System.Windows.Forms.CheckBox();
            this.AR1_Robot = new System.Windows.Forms.CheckBox();
            this.AR1_User = new System.Windows.Forms.CheckBox();
            this.AR1_Compile = new System.Windows.Forms.CheckBox();
            this.AR1_Global = new System.Windows.Forms.CheckBox();
            this.tabLocales = new System.Windows.Forms.TabPage();
            this.panelSupplementaryLayouts = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxUICulture = new System.Windows.Forms.ComboBox();
            this.tabCasing = new System.Windows.Forms.TabPage();
            this.checkIOMappingsEnable = new System.Windows.Forms.CheckBox();
            this.checkActiveLowKeyPosition2 = new System.Windows.Forms.CheckBox();
            this.comboKeyPosition2 = new System.Windows.Forms.ComboBox();
            this.labelKeyPosition2 = new System.Windows.Forms.Label();
            this.checkActiveLowKeyPosition1 = new System.Windows.Forms.CheckBox();
            this.comboKeyPosition1 = new System.Windows.Forms.ComboBox();
            this.labelKeyPosition1 = new System.Windows.Forms.Label();
            this.checkActiveLowDemandButton = new System.Windows.Forms.CheckBox();
            this.comboDemandButton = new System.Windows.Forms.ComboBox();
            this.labelDemandButton = new System.Windows.Forms.Label();
            this.checkActiveLowEmergencyStop = new System.Windows.Forms.CheckBox();
            this.comboEmergencyStop = new System.Windows.Forms.ComboBox();
            this.labelEmergencyStop = new System.Windows.Forms.Label();
            this.pbCasing = new System.Windows.Forms.PictureBox();
            this.labelCasing = new System.Windows.Forms.Label();
            this.comboBoxCasing = new System.Windows.Forms.ComboBox();
            this.comboBoxPresetCfg = new System.Windows.Forms.ComboBox();
            this.panelIOMappings = new System.Windows.Forms.Panel();
            label5 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabIPAddress.SuspendLayout();
            this.tabPorts.SuspendLayout();
            this.tabMode.SuspendLayout();
            this.tabMCEvents.SuspendLayout();
            this.tabLocales.SuspendLayout();
            this.tabCasing.SuspendLayout();
            this.panelIOMappings.SuspendLayout();
            this.SuspendLayout();
            // 
            // label5
            // 
            label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            label5.Location = new System.Drawing.Point(15, 303);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(172, 30);
            label5.Text = "Preset configuration";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(462, 293);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(112, 44);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(341, 293);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(112, 44);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // mcIpLabel
            // 
            this.mcIpLabel.Location = new System.Drawing.Point(11, 46);
            this.mcIpLabel.Name = "mcIpLabel";
            this.mcIpLabel.Size = new System.Drawing.Size(162, 25);
            this.mcIpLabel.Text = "Motion Coordinator:";
            this.mcIpLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // hmiIpLabel
            // 
            this.hmiIpLabel.Location = new System.Drawing.Point(11, 91);
            this.hmiIpLabel.Name = "hmiIpLabel";
            this.hmiIpLabel.Size = new System.Drawing.Size(162, 25);
            this.hmiIpLabel.Text = "HMI:";
            this.hmiIpLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabIPAddress);
            this.tabControl1.Controls.Add(this.tabPorts);
            this.tabControl1.Controls.Add(this.tabMode);
            this.tabControl1.Controls.Add(this.tabMCEvents);
            this.tabControl1.Controls.Add(this.tabLocales);
            this.tabControl1.Controls.Add(this.tabCasing);
            this.tabControl1.Location = new System.Drawing.Point(6, 6);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(574, 279);
            this.tabControl1.TabIndex = 2;
            // 
            // tabIPAddress
            // 
            this.tabIPAddress.Controls.Add(this.gatewayIpAddress);
            this.tabIPAddress.Controls.Add(this.hmiIpAddress);
            this.tabIPAddress.Controls.Add(this.mcIpAddress);
            this.tabIPAddress.Controls.Add(this.gatewayIpLabel);
            this.tabIPAddress.Controls.Add(this.mcIpLabel);
            this.tabIPAddress.Controls.Add(this.hmiIpLabel);
            this.tabIPAddress.Location = new System.Drawing.Point(4, 25);
            this.tabIPAddress.Name = "tabIPAddress";
            this.tabIPAddress.Size = new System.Drawing.Size(566, 250);
            this.tabIPAddress.Text = "IP Address";
            // 
            // gatewayIpAddress
            // 
            this.gatewayIpAddress.Location = new System.Drawing.Point(181, 135);
            this.gatewayIpAddress.Name = "gatewayIpAddress";
            this.gatewayIpAddress.Size = new System.Drawing.Size(216, 23);
            this.gatewayIpAddress.TabIndex = 6;
            // 
            // hmiIpAddress
            // 
            this.hmiIpAddress.Location = new System.Drawing.Point(181, 90);
            this.hmiIpAddress.Name = "hmiIpAddress";
            this.hmiIpAddress.Size = new System.Drawing.Size(216, 23);
            this.hmiIpAddress.TabIndex = 5;
            // 
            // mcIpAddress
            // 
            this.mcIpAddress.Location = new System.Drawing.Point(181, 45);
            this.mcIpAddress.Name = "mcIpAddress";
            this.mcIpAddress.Size = new System.Drawing.Size(216, 23);
            this.mcIpAddress.TabIndex = 4;
            // 
            // gatewayIpLabel
            // 
            this.gatewayIpLabel.Location = new System.Drawing.Point(11, 136);
            this.gatewayIpLabel.Name = "gatewayIpLabel";
            this.gatewayIpLabel.Size = new System.Drawing.Size(162, 25);
            this.gatewayIpLabel.Text = "Gateway:";
            this.gatewayIpLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tabPorts
            // 
            this.tabPorts.Controls.Add(this.serverPort);
            this.tabPorts.Controls.Add(this.clientPort);
            this.tabPorts.Controls.Add(this.label1);
            this.tabPorts.Controls.Add(this.label2);
            this.tabPorts.Location = new System.Drawing.Point(4, 25);
            this.tabPorts.Name = "tabPorts";
            this.tabPorts.Size = new System.Drawing.Size(566, 250);
            this.tabPorts.Text = "Ports";
            // 
            // serverPort
            // 
            this.serverPort.Location = new System.Drawing.Point(181, 90);
            this.serverPort.Name = "serverPort";
            this.serverPort.Size = new System.Drawing.Size(216, 23);
            this.serverPort.TabIndex = 9;
            // 
            // clientPort
            // 
            this.clientPort.Location = new System.Drawing.Point(181, 45);
            this.clientPort.Name = "clientPort";
            this.clientPort.Size = new System.Drawing.Size(216, 23);
            this.clientPort.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(56, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(117, 25);
            this.label1.Text = "Client Port:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(56, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(117, 25);
            this.label2.Text = "Server Port:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tabMode
            // 
            this.tabMode.Controls.Add(this.label6);
            this.tabMode.Controls.Add(this.timeout);
            this.tabMode.Controls.Add(this.labelRamPercentage);
            this.tabMode.Controls.Add(this.ram_percentage);
            this.tabMode.Controls.Add(this.hide_mouse);
            this.tabMode.Controls.Add(this.kiosk_mode);
            this.tabMode.Location = new System.Drawing.Point(4, 25);
            this.tabMode.Name = "tabMode";
            this.tabMode.Size = new System.Drawing.Size(566, 250);
            this.tabMode.Text = "Mode";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(25, 144);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(160, 25);
            this.label6.Text = "Timeout [ms]:";
            // 
            // timeout
            // 
            this.timeout.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.timeout.Location = new System.Drawing.Point(191, 141);
            this.timeout.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.timeout.Name = "timeout";
            this.timeout.Size = new System.Drawing.Size(92, 24);
            this.timeout.TabIndex = 5;
            // 
            // labelRamPercentage
            // 
            this.labelRamPercentage.Location = new System.Drawing.Point(25, 192);
            this.labelRamPercentage.Name = "labelRamPercentage";
            this.labelRamPercentage.Size = new System.Drawing.Size(160, 25);
            this.labelRamPercentage.Text = "RAM Percentage:";
            // 
            // ram_percentage
            // 
            this.ram_percentage.Location = new System.Drawing.Point(191, 189);
            this.ram_percentage.Name = "ram_percentage";
            this.ram_percentage.Size = new System.Drawing.Size(92, 24);
            this.ram_percentage.TabIndex = 3;
            // 
            // hide_mouse
            // 
            this.hide_mouse.Location = new System.Drawing.Point(25, 56);
            this.hide_mouse.Name = "hide_mouse";
            this.hide_mouse.Size = new System.Drawing.Size(152, 26);
            this.hide_mouse.TabIndex = 0;
            this.hide_mouse.Text = "Hide Mouse";
            // 
            // kiosk_mode
            // 
            this.kiosk_mode.Location = new System.Drawing.Point(25, 20);
            this.kiosk_mode.Name = "kiosk_mode";
            this.kiosk_mode.Size = new System.Drawing.Size(152, 26);
            this.kiosk_mode.TabIndex = 1;
            this.kiosk_mode.Text = "Kiosk Mode";
            // 
            // tabMCEvents
            // 
            this.tabMCEvents.Controls.Add(this.AR1_Process);
            this.tabMCEvents.Controls.Add(this.AR1_Robot);
            this.tabMCEvents.Controls.Add(this.AR1_User);
            this.tabMCEvents.Controls.Add(this.AR1_Compile);
            this.tabMCEvents.Controls.Add(this.AR1_Global);
            this.tabMCEvents.Location = new System.Drawing.Point(4, 25);
            this.tabMCEvents.Name = "tabMCEvents";
            this.tabMCEvents.Size = new System.Drawing.Size(566, 250);
            this.tabMCEvents.Text = "MC Events";
            // 
            // AR1_Process
            // 
            this.AR1_Process.Location = new System.Drawing.Point(25, 20);
            this.AR1_Process.Name = "AR1_Process";
            this.AR1_Process.Size = new System.Drawing.Size(200, 26);
            this.AR1_Process.TabIndex = 2;
            this.AR1_Process.Text = "Program Run State";
            // 
            // AR1_Compile
            // 
            this.AR1_Compile.Location = new System.Drawing.Point(25, 56);
            this.AR1_Compile.Name = "AR1_Compile";
            this.AR1_Compile.Size = new System.Drawing.Size(200, 26);
            this.AR1_Compile.TabIndex = 4;
            this.AR1_Compile.Text = "Program Compile State";
            // 
            // AR1_Global
            // 
            this.AR1_Global.Location = new System.Drawing.Point(25, 92);
            this.AR1_Global.Name = "AR1_Global";
            this.AR1_Global.Size = new System.Drawing.Size(200, 26);
            this.AR1_Global.TabIndex = 4;
            this.AR1_Global.Text = "Global or Constant Changed";
            // 
            // AR1_Robot
            // 
            this.AR1_Robot.Location = new System.Drawing.Point(25, 128);
            this.AR1_Robot.Name = "AR1_Robot";
            this.AR1_Robot.Size = new System.Drawing.Size(200, 26);
            this.AR1_Robot.TabIndex = 3;
            this.AR1_Robot.Text = "Robot State";
            // 
            // AR1_User
            // 
            this.AR1_User.Location = new System.Drawing.Point(25, 164);
            this.AR1_User.Name = "AR1_User";
            this.AR1_User.Size = new System.Drawing.Size(200, 26);
            this.AR1_User.TabIndex = 4;
            this.AR1_User.Text = "User Message";
            // 
            // tabLocales
            // 
            this.tabLocales.Controls.Add(this.panelSupplementaryLayouts);
            this.tabLocales.Controls.Add(this.label4);
            this.tabLocales.Controls.Add(this.label3);
            this.tabLocales.Controls.Add(this.comboBoxUICulture);
            this.tabLocales.Location = new System.Drawing.Point(4, 25);
            this.tabLocales.Name = "tabLocales";
            this.tabLocales.Size = new System.Drawing.Size(566, 250);
            this.tabLocales.Text = "Locales";
            // 
            // panelSupplementaryLayouts
            // 
            this.panelSupplementaryLayouts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelSupplementaryLayouts.Location = new System.Drawing.Point(6, 103);
            this.panelSupplementaryLayouts.Name = "panelSupplementaryLayouts";
            this.panelSupplementaryLayouts.Size = new System.Drawing.Size(555, 144);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(5, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(549, 28);
            this.label4.Text = "Supplementary keyboard layouts:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(5, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(125, 28);
            this.label3.Text = "UI culture:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxUICulture
            // 
            this.comboBoxUICulture.Location = new System.Drawing.Point(138, 24);
            this.comboBoxUICulture.Name = "comboBoxUICulture";
            this.comboBoxUICulture.Size = new System.Drawing.Size(216, 23);
            this.comboBoxUICulture.TabIndex = 0;
            // 
            // tabCasing
            // 
            this.tabCasing.Controls.Add(this.panelIOMappings);
            this.tabCasing.Controls.Add(this.pbCasing);
            this.tabCasing.Controls.Add(this.labelCasing);
            this.tabCasing.Controls.Add(this.comboBoxCasing);
            this.tabCasing.Location = new System.Drawing.Point(4, 25);
            this.tabCasing.Name = "tabCasing";
            this.tabCasing.Size = new System.Drawing.Size(566, 250);
            this.tabCasing.Text = "Casing";
            // 
            // checkIOMappingsEnable
            // 
            this.checkIOMappingsEnable.Location = new System.Drawing.Point(22, 11);
            this.checkIOMappingsEnable.Name = "checkIOMappingsEnable";
            this.checkIOMappingsEnable.Size = new System.Drawing.Size(160, 20);
            this.checkIOMappingsEnable.TabIndex = 36;
            this.checkIOMappingsEnable.Text = "Enable I/O mappings";
            // 
            // checkActiveLowKeyPosition2
            // 
            this.checkActiveLowKeyPosition2.Location = new System.Drawing.Point(258, 158);
            this.checkActiveLowKeyPosition2.Name = "checkActiveLowKeyPosition2";
            this.checkActiveLowKeyPosition2.Size = new System.Drawing.Size(100, 20);
            this.checkActiveLowKeyPosition2.TabIndex = 28;
            this.checkActiveLowKeyPosition2.Text = "Active Low";
            // 
            // comboKeyPosition2
            // 
            this.comboKeyPosition2.Location = new System.Drawing.Point(160, 155);
            this.comboKeyPosition2.Name = "comboKeyPosition2";
            this.comboKeyPosition2.Size = new System.Drawing.Size(81, 23);
            this.comboKeyPosition2.TabIndex = 27;
            // 
            // labelKeyPosition2
            // 
            this.labelKeyPosition2.Location = new System.Drawing.Point(45, 159);
            this.labelKeyPosition2.Name = "labelKeyPosition2";
            this.labelKeyPosition2.Size = new System.Drawing.Size(108, 20);
            this.labelKeyPosition2.Text = "Key Switch 2:";
            // 
            // checkActiveLowKeyPosition1
            // 
            this.checkActiveLowKeyPosition1.Location = new System.Drawing.Point(258, 123);
            this.checkActiveLowKeyPosition1.Name = "checkActiveLowKeyPosition1";
            this.checkActiveLowKeyPosition1.Size = new System.Drawing.Size(100, 20);
            this.checkActiveLowKeyPosition1.TabIndex = 24;
            this.checkActiveLowKeyPosition1.Text = "Active Low";
            // 
            // comboKeyPosition1
            // 
            this.comboKeyPosition1.Location = new System.Drawing.Point(160, 120);
            this.comboKeyPosition1.Name = "comboKeyPosition1";
            this.comboKeyPosition1.Size = new System.Drawing.Size(81, 23);
            this.comboKeyPosition1.TabIndex = 23;
            // 
            // labelKeyPosition1
            // 
            this.labelKeyPosition1.Location = new System.Drawing.Point(45, 124);
            this.labelKeyPosition1.Name = "labelKeyPosition1";
            this.labelKeyPosition1.Size = new System.Drawing.Size(108, 20);
            this.labelKeyPosition1.Text = "Key Switch 1:";
            // 
            // checkActiveLowDemandButton
            // 
            this.checkActiveLowDemandButton.Location = new System.Drawing.Point(258, 74);
            this.checkActiveLowDemandButton.Name = "checkActiveLowDemandButton";
            this.checkActiveLowDemandButton.Size = new System.Drawing.Size(100, 20);
            this.checkActiveLowDemandButton.TabIndex = 20;
            this.checkActiveLowDemandButton.Text = "Active Low";
            // 
            // comboDemandButton
            // 
            this.comboDemandButton.Location = new System.Drawing.Point(160, 71);
            this.comboDemandButton.Name = "comboDemandButton";
            this.comboDemandButton.Size = new System.Drawing.Size(81, 23);
            this.comboDemandButton.TabIndex = 19;
            // 
            // labelDemandButton
            // 
            this.labelDemandButton.Location = new System.Drawing.Point(45, 75);
            this.labelDemandButton.Name = "labelDemandButton";
            this.labelDemandButton.Size = new System.Drawing.Size(108, 20);
            this.labelDemandButton.Text = "Demand button:";
            // 
            // checkActiveLowEmergencyStop
            // 
            this.checkActiveLowEmergencyStop.Location = new System.Drawing.Point(258, 39);
            this.checkActiveLowEmergencyStop.Name = "checkActiveLowEmergencyStop";
            this.checkActiveLowEmergencyStop.Size = new System.Drawing.Size(100, 20);
            this.checkActiveLowEmergencyStop.TabIndex = 17;
            this.checkActiveLowEmergencyStop.Text = "Active Low";
            // 
            // comboEmergencyStop
            // 
            this.comboEmergencyStop.Location = new System.Drawing.Point(160, 36);
            this.comboEmergencyStop.Name = "comboEmergencyStop";
            this.comboEmergencyStop.Size = new System.Drawing.Size(81, 23);
            this.comboEmergencyStop.TabIndex = 16;
            // 
            // labelEmergencyStop
            // 
            this.labelEmergencyStop.Location = new System.Drawing.Point(45, 40);
            this.labelEmergencyStop.Name = "labelEmergencyStop";
            this.labelEmergencyStop.Size = new System.Drawing.Size(108, 20);
            this.labelEmergencyStop.Text = "Emergency stop:";
            // 
            // pbCasing
            // 
            this.pbCasing.Location = new System.Drawing.Point(46, 62);
            this.pbCasing.Name = "pbCasing";
            this.pbCasing.Size = new System.Drawing.Size(128, 128);
            this.pbCasing.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // labelCasing
            // 
            this.labelCasing.Location = new System.Drawing.Point(22, 21);
            this.labelCasing.Name = "labelCasing";
            this.labelCasing.Size = new System.Drawing.Size(51, 25);
            this.labelCasing.Text = "Casing:";
            // 
            // comboBoxCasing
            // 
            this.comboBoxCasing.Location = new System.Drawing.Point(79, 21);
            this.comboBoxCasing.Name = "comboBoxCasing";
            this.comboBoxCasing.Size = new System.Drawing.Size(475, 23);
            this.comboBoxCasing.TabIndex = 10;
            this.comboBoxCasing.SelectedIndexChanged += new System.EventHandler(this.comboBoxCasing_SelectedIndexChanged);
            // 
            // comboBoxPresetCfg
            // 
            this.comboBoxPresetCfg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxPresetCfg.Location = new System.Drawing.Point(192, 303);
            this.comboBoxPresetCfg.Name = "comboBoxPresetCfg";
            this.comboBoxPresetCfg.Size = new System.Drawing.Size(133, 23);
            this.comboBoxPresetCfg.TabIndex = 4;
            // 
            // panelIOMappings
            // 
            this.panelIOMappings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelIOMappings.Controls.Add(this.checkIOMappingsEnable);
            this.panelIOMappings.Controls.Add(this.labelEmergencyStop);
            this.panelIOMappings.Controls.Add(this.checkActiveLowKeyPosition2);
            this.panelIOMappings.Controls.Add(this.comboEmergencyStop);
            this.panelIOMappings.Controls.Add(this.comboKeyPosition2);
            this.panelIOMappings.Controls.Add(this.checkActiveLowEmergencyStop);
            this.panelIOMappings.Controls.Add(this.labelKeyPosition2);
            this.panelIOMappings.Controls.Add(this.labelDemandButton);
            this.panelIOMappings.Controls.Add(this.checkActiveLowKeyPosition1);
            this.panelIOMappings.Controls.Add(this.comboDemandButton);
            this.panelIOMappings.Controls.Add(this.comboKeyPosition1);
            this.panelIOMappings.Controls.Add(this.checkActiveLowDemandButton);
            this.panelIOMappings.Controls.Add(this.labelKeyPosition1);
            this.panelIOMappings.Location = new System.Drawing.Point(182, 50);
            this.panelIOMappings.Name = "panelIOMappings";
            this.panelIOMappings.Size = new System.Drawing.Size(381, 197);
            // 
            // Options
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(585, 349);
            this.Controls.Add(this.comboBoxPresetCfg);
            this.Controls.Add(label5);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "Options";
            this.Text = "Options";
            this.Load += new System.EventHandler(this.Options_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Options_Closing);
            this.tabControl1.ResumeLayout(false);
            this.tabIPAddress.ResumeLayout(false);
            this.tabPorts.ResumeLayout(false);
            this.tabMode.ResumeLayout(false);
            this.tabMCEvents.ResumeLayout(false);
            this.tabLocales.ResumeLayout(false);
            this.tabCasing.ResumeLayout(false);
            this.panelIOMappings.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private class CultureInfoHelper
        {
            /// <summary>
            /// Returns every culture, neutral ones included; InitLocalePage filters them out.
            /// </summary>
            public static CultureInfo[] GetCultures()
            {
                return System.Globalization.CultureInfo.GetCultures(CultureTypes.AllCultures);
            }
        }

        /// <summary>
        /// One entry in the I/O line combos: Index is the bound value, with -1 meaning disabled,
        /// and DisplayText is what the list shows.
        /// </summary>
        private class IOLine
        {
            public int Index { get; private set; }
            public string DisplayText { get; private set; }

            public IOLine(int index, string displayText)
            {
                this.Index = index;
                this.DisplayText = displayText;
            }
        }
        #endregion
    }
}
