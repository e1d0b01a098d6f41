/*
 * Shows the HMI and motion controller addresses, build and version details, and a status message,
 * with an overlay progress panel for long operations. The constructor records the creating
 * thread's id, so NeedsInvoke can tell callers on other threads to marshal their calls. It also
 * fills the labels and builds the dynamic layout list from the design-time client size.
 * ShowProgressMode reveals and resets the progress panel, UpdateProgress advances it, and
 * ShowMessageMode hides it and shows plain text. Each resize repositions the labels through the
 * layout list, and mouse clicks hide or toggle the main form's menu.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Jalvador.HMIClient {
    internal partial class FrontPanel : UserControl {
        private ProgressPanel m_ProgressPanel;
        private JalvadorEngineConfig m_Config;
        private JalvadorEngineForm m_MainForm;
        private HMI.Support.DynLayoutInfo[] _dynamicLayout;
        /// <summary>
        /// Stays -1 until the constructor runs; NeedsInvoke compares against it.
        /// </summary>
        private int m_MyThreadID = -1;

        public FrontPanel(JalvadorEngineForm mainForm, JalvadorEngineConfig config) {
            // Recorded first, so NeedsInvoke reflects the thread that constructed this control.
            m_MyThreadID = Thread.CurrentThread.ManagedThreadId;
            m_Config = config;
            m_MainForm = mainForm;
            // The handler reads config.MCAddress each time the event fires, and writes to a label
            // that InitializeComponent creates two lines later.
            m_MainForm.MC_ADDRESSChanged += (s, e) => { MCIPAddressLabel.Text = config.MCAddress; };

            InitializeComponent();

            LocalIPLabel.Font = mainForm.MainFont;
            label_LocalIPStr.Font = mainForm.MainFont;
            MCIPAddressLabel.Font = mainForm.MainFont;
            label_MC464IPAddressStr.Font = mainForm.MainFont;
            label_Message.Font = mainForm.MainFont;
            label_VersionStr.Font = mainForm.MainFont;
            label_Version.Font = mainForm.MainFont;

            MCIPAddressLabel.Text = config.MCAddress;
            LocalIPLabel.Text = config.LocalAddress;

            m_ProgressPanel = new ProgressPanel();
            m_ProgressPanel.Visible = false;
            this.Controls.Add(m_ProgressPanel);
            // In beta mode the panel is stretched to the client width with a 4-pixel margin on
            // each side. For example, an 800-wide client gives a width of 792 at Left 4. The right
            // anchor keeps that stretch on later resizes.
            if (m_MainForm.PageManager.BetaMode) {
                m_ProgressPanel.Width = this.ClientSize.Width - 8;
                m_ProgressPanel.Left = 4;
            }
            m_ProgressPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // The five lines match the five captions in label_VersionStr. Fields 4 and 5 are the
            // auto-scale factors, shown as width:height after "Scaling:".
            string versionFormat = m_MainForm.PageManager.BetaMode
                ? "{0} (development build)\r\n{1}\r\n{2}\r\n{3}\r\n{4}:{5}"
                : "{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}:{5}";
            label_Version.Text = string.Format(versionFormat,
                Program.TECPVersionStr,
                Program.Version.ToString(),
                Program.BuildDate.ToString("d MMM yyyy", HMI.Support.SharedEnvironment.Instance.Culture),
                Program.ECDVersionStr,
                this.AutoScaleFactor.Width,
                this.AutoScaleFactor.Height);

            // Unlike the label, this date is formatted without the shared culture, so the month
            // name follows the thread's current culture.
            string startInfo = string.Format("V:{0}. Id:{1}. Build:{2} Scaling: {3}:{4}",
                Program.TECPVersionStr,
                Program.Version.ToString(),
                Program.BuildDate.ToString("d MMM yyyy"),
                this.AutoScaleFactor.Width,
                this.AutoScaleFactor.Height);
            HMI.Support.TelteRix.WriteLine("Started {0} {1}",
                new object[] { Assembly.GetExecutingAssembly().GetName().Name, startInfo });

            // Captured after InitializeComponent, so every DynLayoutInfo gets the designed size as
            // its reference.
            Size designSize = this.ClientSize;
            _dynamicLayout = new HMI.Support.DynLayoutInfo[] {
                new HMI.Support.DynLayoutInfo(AnchorStyles.Bottom | AnchorStyles.Right, label_LocalIPStr, designSize),
                new HMI.Support.DynLayoutInfo(AnchorStyles.Bottom | AnchorStyles.Right, label_MC464IPAddressStr, designSize),
                new HMI.Support.DynLayoutInfo(AnchorStyles.Bottom | AnchorStyles.Right, label_VersionStr, designSize),
                new HMI.Support.DynLayoutInfo(AnchorStyles.Bottom | AnchorStyles.Left, LocalIPLabel, designSize),
                new HMI.Support.DynLayoutInfo(AnchorStyles.Bottom | AnchorStyles.Left, MCIPAddressLabel, designSize),
                new HMI.Support.DynLayoutInfo(AnchorStyles.Bottom | AnchorStyles.Left, label_Version, designSize),
                new HMI.Support.DynLayoutInfo(AnchorStyles.Top | AnchorStyles.Bottom, label_Message, designSize)
            };

            // The change button is shown only when MCAddressFastUI is set; the click handler
            // checks the flag again.
            button_MCIPAddress.Visible = m_Config.MCAddressFastUI;
            if (m_Config.MCAddressFastUI) {
                DefaultUIStyling.Apply(button_MCIPAddress);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);
            // A red 4-pixel border marks beta mode.
            if (m_MainForm.PageManager.BetaMode) {
                using (Pen pen = new Pen(Color.Red, 4f)) {
                    e.Graphics.DrawRectangle(pen, this.ClientRectangle);
                }
            }
        }

        public void ShowProgressMode(string status1, string status2) {
            if (!m_ProgressPanel.Visible) {
                m_ProgressPanel.BringToFront();
                m_ProgressPanel.Show();
            }
            // Each call restarts the bar at zero, and a null status becomes an empty string.
            m_ProgressPanel.ProgressBar.Value = 0;
            m_ProgressPanel.Status1.Text = status1 ?? string.Empty;
            m_ProgressPanel.Status2.Text = status2 ?? string.Empty;
        }

        public void UpdateProgress(int progress100, string status2) {
            // No clamping is done here; the value goes straight to the bar. Unlike
            // ShowProgressMode, a null status2 is not replaced.
            m_ProgressPanel.ProgressBar.Value = progress100;
            m_ProgressPanel.Status2.Text = status2;
        }

        public void ShowMessageMode(string message) {
            // The panel is hidden so the message label beneath it is visible.
            m_ProgressPanel.Hide();
            label_Message.Text = message;
        }

        public bool NeedsInvoke {
            // True when called from any thread other than the constructing one; callers should
            // then marshal through Invoke.
            get { return m_MyThreadID != Thread.CurrentThread.ManagedThreadId; }
        }

        private void OnJalvadorLogoClick(object sender, EventArgs e) {
            m_MainForm.MenuVisible = !m_MainForm.MenuVisible;
        }

        /// <summary>
        /// A click anywhere on the panel background hides the main form's menu, while a logo click
        /// toggles it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            m_MainForm.MenuVisible = false;
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            DoDynamicLayout();
        }

        protected void DoDynamicLayout() {
            // Setting Size in InitializeComponent can raise OnResize before _dynamicLayout is
            // assigned; this check skips layout then.
            if (_dynamicLayout != null) {
                Size size = this.ClientSize;
                for (int i = 0; i < _dynamicLayout.Length; i++) {
                    _dynamicLayout[i].DoLayout(size);
                }
            }
        }

        private void button_MCIPAddress_Click(object sender, EventArgs e) {
            if (m_Config.MCAddressFastUI) {
                m_MainForm.DisplayMCAdderssFastUI();
            }
        }
    }
}
