using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Jalvador.HMI.Support;

namespace Jalvador.HMIClient.Inspector
{
    /// <summary>
    /// The developer inspector of the design development mode (-designdev): the spy tab on a
    /// control's variables, bindings and event actions, the execute log of actions and controller
    /// commands, the problem reports, and which background threads run.
    /// </summary>
    internal partial class InspectorForm : System.Windows.Forms.Form
    {
        #region Threads

        public enum Indicator
        {
            WorkQueueThread,
            RecieverThread,
            TransmitterThread,
            TimeoutThread,
            ReconnectThread,
            VarPollerThread,
        }

        private static readonly int[] s_Running = new int[Enum.GetValues(typeof(Indicator)).Length];

        /// <summary>
        /// Marks a thread as running for the lifetime of the object (a using block).
        /// </summary>
        public sealed class IndicatorState : IDisposable
        {
            private readonly Indicator _indicator;
            private bool _disposed;

            public IndicatorState(Indicator indicator)
            {
                _indicator = indicator;
                Interlocked.Increment(ref s_Running[(int)indicator]);
            }

            public void Dispose()
            {
                if (!_disposed)
                {
                    _disposed = true;
                    Interlocked.Decrement(ref s_Running[(int)_indicator]);
                }
            }
        }

        /// <summary>
        /// Logs the start and end of one event's action list.
        /// </summary>
        public sealed class EventScope : IDisposable
        {
            private readonly string _name;

            public EventScope(string name)
            {
                _name = name;
                AddExecuteLogMsg("> " + name, 3);
            }

            public void Dispose()
            {
                AddExecuteLogMsg("< " + _name, 3);
            }
        }

        #endregion

        #region Static state

        const int MaxLogLines = 500;
        private static readonly List<string> s_Log = new List<string>();
        private static volatile bool s_LogEnabled = true;
        private static InspectorForm s_Instance;
        private static ImageList s_TabIcons;

        /// <summary>The form the inspector belongs to; null outside development mode.</summary>
        public static Form OwnerForm { get; set; }

        public static ImageList TabIcons
        {
            get
            {
                if (s_TabIcons == null)
                {
                    s_TabIcons = new ImageList();
                    s_TabIcons.ImageSize = new Size(16, 16);
                    s_TabIcons.Images.Add(GetResourceImage("Spy16.png"));
                    s_TabIcons.Images.Add(GetResourceImage("Problem16.png"));
                    s_TabIcons.Images.Add(GetResourceImage("Log16.png"));
                }
                return s_TabIcons;
            }
        }

        /// <summary>
        /// An image embedded beside this form, or a blank 16x16 image where there is none.
        /// </summary>
        public static Image GetResourceImage(string name)
        {
            using (Stream s = typeof(InspectorForm).Assembly.GetManifestResourceStream(typeof(InspectorForm).Namespace + "." + name))
            {
                if (s != null)
                    return new Bitmap(s);
            }
            return new Bitmap(16, 16);
        }

        public static void ExecuteLogEnable()
        {
            s_LogEnabled = true;
        }

        public static void ExecuteLogDisable()
        {
            s_LogEnabled = false;
        }

        /// <summary>
        /// Adds a line to the execute log. kind: 0 controller reply, 1 controller command,
        /// 2 error, 3 action.
        /// </summary>
        public static void AddExecuteLogMsg(string msg, int kind)
        {
            if (!s_LogEnabled || OwnerForm == null)
                return;
            string prefix = kind == 0 ? "<= " : kind == 1 ? "=> " : kind == 2 ? "!! " : "   ";
            lock (s_Log)
            {
                s_Log.Add(DateTime.Now.ToString("HH:mm:ss.fff ") + prefix + msg);
                if (s_Log.Count > MaxLogLines)
                    s_Log.RemoveRange(0, s_Log.Count - MaxLogLines);
            }
        }

        public static void AddProblemReport(ControlMetadata control, string message)
        {
            AddExecuteLogMsg(String.Format("Problem in {0}: {1}", control != null && control.Control != null ? control.Control.Name : "<design>", message), 2);
        }

        /// <summary>
        /// The action text without its kind prefix ("Exec;", "Statement;").
        /// </summary>
        public static string RemoveActionPrefix(string action)
        {
            if (action == null)
                return string.Empty;
            foreach (string prefix in new string[] { "Exec;", "Statement;" })
            {
                if (action.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return action.Substring(prefix.Length);
            }
            return action;
        }

        public static void AdjustGridHeightToContent(DataGridView grid)
        {
            int height = grid.ColumnHeadersVisible ? grid.ColumnHeadersHeight : 0;
            foreach (DataGridViewRow row in grid.Rows)
                height += row.Height;
            grid.Height = height + 2;
        }

        public static void AdjustGridSizeToContent(DataGridView grid)
        {
            grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            AdjustGridHeightToContent(grid);
        }

        public static void RefreshDataGridViewColumn(DataGridView grid, int column)
        {
            if (column >= 0 && column < grid.ColumnCount)
                grid.InvalidateColumn(column);
        }

        /// <summary>
        /// Shows the inspector (creating it on first use).
        /// </summary>
        public static void ShowWindow()
        {
            if (s_Instance == null || s_Instance.IsDisposed)
                s_Instance = new InspectorForm();
            s_Instance.Show(OwnerForm);
            s_Instance.BringToFront();
        }

        #endregion

        internal Label _labelSpyControlName;
        private readonly TabControl _tabs;
        private readonly DeveloperFormTabSpy _spy;
        private readonly ListBox _log;
        private readonly Label _threads;
        private readonly System.Windows.Forms.Timer _timer;

        public InspectorForm()
        {
            Text = "Inspector";
            Size = new Size(520, 600);
            _labelSpyControlName = new Label() { Dock = DockStyle.Top, Text = "<no target>" };
            _spy = new DeveloperFormTabSpy() { Dock = DockStyle.Fill, Context = this };
            _log = new ListBox() { Dock = DockStyle.Fill, HorizontalScrollbar = true };
            _threads = new Label() { Dock = DockStyle.Bottom, Height = 40 };

            _tabs = new TabControl() { Dock = DockStyle.Fill, ImageList = TabIcons };
            TabPage spyPage = new TabPage("Spy") { ImageIndex = 0 };
            spyPage.Controls.Add(_spy);
            spyPage.Controls.Add(_labelSpyControlName);
            TabPage logPage = new TabPage("Execute log") { ImageIndex = 2 };
            logPage.Controls.Add(_log);
            _tabs.TabPages.Add(spyPage);
            _tabs.TabPages.Add(logPage);
            Controls.Add(_tabs);
            Controls.Add(_threads);

            _timer = new System.Windows.Forms.Timer() { Interval = 500 };
            _timer.Tick += delegate { RefreshView(); };
            _timer.Start();
        }

        void RefreshView()
        {
            string[] lines;
            lock (s_Log)
            {
                lines = s_Log.ToArray();
            }
            if (lines.Length != _log.Items.Count)
            {
                _log.BeginUpdate();
                _log.Items.Clear();
                _log.Items.AddRange(lines);
                _log.EndUpdate();
                if (lines.Length > 0)
                    _log.TopIndex = lines.Length - 1;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Threads: ");
            foreach (Indicator i in Enum.GetValues(typeof(Indicator)))
            {
                if (s_Running[(int)i] > 0)
                    sb.Append(i).Append(' ');
            }
            _threads.Text = sb.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
