using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using Microsoft.WindowsAPICodePack.Taskbar;
using Microsoft.WindowsAPICodePack.Shell;
using PluginLibrary;
using System.Collections.Generic;

namespace SimulatorForm
{
    public partial class Main : Form
    {
        /// <summary>
        /// True only between a left-button press and release, so the borderless window is dragged
        /// only while the button is held.
        /// </summary>
        private bool track_mouse = false;
        private unsafe Int32* run;
        private unsafe Int32* sdcard;
        /// <summary>
        /// Volatile so each read sees the latest value rather than a cached one, since these flags
        /// may be read on a thread other than the one that writes them.
        /// </summary>
        private volatile int controller_running = 0;
        private volatile int last_controller_running = 0;
        private int blink_state = 0;
        /// <summary>
        /// Cursor offset within the window at the moment the drag began; MouseMove subtracts it so
        /// the grabbed point stays under the cursor.
        /// </summary>
        private Point track_start = new Point(0, 0);
        private Image[] background_image;
        private string systemVersion;
        private communications_parameters parameters;
        private String crash_file = null;
        private JumpList jump_list;
        private ContextMenuStrip mainPopupMenu;
        private ToolStripMenuItem startToolStripMenuItem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        /// <summary>
        /// Ticks every 500 ms from startup, as set in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Timer blink;
        private ToolStripSeparator toolStripSeparatorPluginStart;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolTip mainToolTip;
        private ToolStripMenuItem sdcardToolStripMenuItem;
        private ToolStripSeparator toolStripSeparatorPluginStop;
        private ToolStripMenuItem minimizeToolStripMenuItem;
        private NotifyIcon simulatorTray;
        private IContainer components;
        protected PluginManager plugin_manager;
        /// <summary>
        /// Entries may be null; set_hint skips them.
        /// </summary>
        protected List<RegisterMenu.HoverTextDelegate> PluginHintList;

        private void Main_Shown(object sender, EventArgs e)
        {
            // The tray icon is built here rather than in InitializeComponent, so it appears only
            // once the form has first been shown.
            this.simulatorTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.simulatorTray.BalloonTipText = "Double click to hide or show the Simulator";
            this.simulatorTray.BalloonTipTitle = "BellaDex Simulator";
            this.simulatorTray.ContextMenuStrip = this.mainPopupMenu;
            this.simulatorTray.Icon = (System.Drawing.Icon)(new System.ComponentModel.ComponentResourceManager(typeof(Main)).GetObject("$this.Icon"));
            this.simulatorTray.Text = "BellaDex Simulator";
            this.simulatorTray.Visible = true;
            this.simulatorTray.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.simulatorTray_MouseDoubleClick);

            // The jump list is created on Shown because it needs the window to exist. Each task
            // relaunches the entry executable with a switch, using icons 1 to 3 from the calling
            // assembly.
            jump_list = JumpList.CreateJumpList();
            add_jump_list_task(jump_list, "Start", "/start", 1);
            add_jump_list_task(jump_list, "Stop", "/stop", 2);
            add_jump_list_task(jump_list, "Minimize", "/minimize", 3);
            jump_list.Refresh();
            // GC.KeepAlive calls throughout this file only hold the form reachable up to that
            // point and have no other effect.
            GC.KeepAlive(this);
        }

        private void Main_MouseUp(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                track_mouse = false;
                // Stored as "X Y Top Bottom". Top always equals Y, so whatever reads "position"
                // back must accept four fields in this order.
                string position = String.Format("{0} {1} {2} {3}",
                                                this.Bounds.X,
                                                this.Bounds.Y,
                                                this.Bounds.Top,
                                                this.Bounds.Bottom);
                string message = "";
                // The third argument is passed as true and message starts empty; any text shown
                // comes from store.
                if (!parameters.store("position", position, true, message))
                {
                    MessageBox.Show(message, "MC400Simulator",
                                          MessageBoxButtons.OK,
                                          MessageBoxIcon.Error);
                }
            }
            GC.KeepAlive(this);
        }

        private void Main_MouseMove(Object sender, MouseEventArgs e)
        {
            if (track_mouse)
            {
                // Moves the window by cursor travel since the drag began. Example: Bounds.X = 100,
                // track_start.X = 10, cursor X = 15 gives a new X of 105. Passing 0, 0 with
                // BoundsSpecified.Location leaves the size unchanged.
                int new_y = this.Bounds.Y - track_start.Y + e.Location.Y;
                int new_x = this.Bounds.X - track_start.X;
                this.SetBounds(e.Location.X + new_x, new_y, 0, 0,
                                BoundsSpecified.Location);
            }
            GC.KeepAlive(this);
        }

        private void exitToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            this.Close();
        }

        private void Main_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // Order matters: the simulation is stopped through the menu handler first, then the
            // two named plugins are unregistered, then stop() runs.
            stopToolStripMenuItem_Click(sender, e);
            plugin_manager.PluginManager_UnregisterPlugin("HTTP");
            plugin_manager.PluginManager_UnregisterPlugin("MinoLin");
            stop();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.SetSystem(systemVersion);
            about.ShowDialog();
            GC.KeepAlive(this);
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        private void simulatorTray_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking toggles the window: a minimized window is shown and restored, any
            // other state is hidden and minimized.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
            }
            else
            {
                this.Hide();
                this.WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// Thread entry point. data must be a Main, or the cast throws.
        /// </summary>
        static void simulator_thread(object data)
        {
            Main self = (Main)data;
            self.simulator_thread();
        }

        private delegate void set_hint_delegate();
        private void set_hint()
        {
            // Called from other threads. Invoke blocks until the UI thread has run set_hint again,
            // because the tooltip may only be touched on that thread.
            if (this.InvokeRequired == true)
            {
                this.Invoke(new set_hint_delegate(set_hint));
            }
            else
            {
                String assembly = Assembly.GetExecutingAssembly().Location;
                string plugin = "MC400SimulatorLib.dll";
                string simulatorLib = Path.Combine(Path.GetDirectoryName(assembly), plugin);
                String message = String.Format("Simulator GUI: Version={0} Date={1}\n" +
                                               "Simulator LIB: Version={2} Date={3}\n" +
                                               "Firmware Version: {4}\n" +
                                               "IP={6}\n" +
                                               "MPE port={7}\n" +
                                               "REMOTE port={8}\n" +
                                               "HMI port={9}\n" +
                                               "IEC port={10}\n" +
                                               "TextFileLoader port={11}\n" +
                                               "TextFileLoader No Protocol port={12}\n" +
                                               "MODBUS/TCP port={13}\n" +
                                               "FLASH file={14}\n" +
                                               "SDCARD path={15}\n" +
                                               "NAGLE={16}",
                    FileVersionInfo.GetVersionInfo(assembly).FileVersion.Replace(',', '.'),
                    File.GetLastWriteTime(assembly).ToString("yyyy/MM/dd@hh:mm:ss"),
                    FileVersionInfo.GetVersionInfo(simulatorLib).FileVersion.Replace(',', '.'),
                    File.GetLastWriteTime(simulatorLib).ToString("yyyy/MM/dd@hh:mm:ss"),
                    systemVersion,
                    "",
                    parameters.read("hostname"),
                    parameters.read("mpe_port"),
                    parameters.read("remote_port"),
                    parameters.read("hmi_port"),
                    parameters.read("iec_port"),
                    parameters.read("text_file_loader_port"),
                    parameters.read("text_file_loader_np_port"),
                    parameters.read("modbus_tcp_port"),
                    parameters.read("flash_file"),
                    parameters.read("sdcard_directory"),
                    parameters.read("nagle"));
                // Each non-null plugin hint is added on its own line after the built-in details.
                foreach (RegisterMenu.HoverTextDelegate ht in PluginHintList)
                {
                    if (ht != null)
                    {
                        message += '\n';
                        message += ht();
                    }
                }
                mainToolTip.SetToolTip(this, message);
            }
        }

        private void add_jump_list_task(JumpList jump_list, string text, string arg, int icon_index)
        {
            JumpListLink jump_list_task =
                new JumpListLink(Assembly.GetEntryAssembly().Location, text);
            jump_list_task.IconReference =
                new IconReference(Assembly.GetCallingAssembly().Location, icon_index);
            jump_list_task.Arguments = arg;
            jump_list.AddUserTasks(jump_list_task);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Disposing: native resources are released first, and base.Dispose still runs if that
        /// throws. Finalizing: only the base class is disposed.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    this.release_resources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        unsafe private void release_resources()
        {
            // The simulation is stopped before the components and the two 4-byte native cells are
            // freed, so nothing is still using run or sdcard when they are deleted.
            this.stop();
            IContainer container = this.components;
            if (container != null)
            {
                container.Dispose();
            }
            NativeModule.delete(this.run, 4U);
            NativeModule.delete(this.sdcard, 4U);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Always returns false, so after the simulation or help action runs, the key still goes
        /// through normal processing.
        /// </summary>
        protected override Boolean ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys keys = keyData;
            Boolean result;

            result = false;
            switch (keys)
            {
                case Keys.F5:
                    { 
                        startToolStripMenuItem_Click(this, null);
                    }
                    break;
                case Keys.Shift | Keys.F5:
                    { 
                        stopToolStripMenuItem_Click(this, null);
                    }
                    break;
                case Keys.Control | Keys.F1:
                    { 
                        helpToolStripMenuItem_Click(this, null);
                    }
                    break;
            }
            return result;
        }
        public Boolean load_parameters(System.String[] args)
        {
            communications_parameters fun = new communications_parameters();
            this.parameters = fun;
            Boolean loaded = fun.load(args);
            GC.KeepAlive(this);
            return loaded;
        }

        unsafe public Boolean run_pipe_server()
        {
            Boolean fun = this.parameters.run_pipe_server();
            GC.KeepAlive(this);
            return fun;
        }

        unsafe public Boolean validate_parameters()
        {
            Boolean fun = this.parameters.validate_parameters();
            GC.KeepAlive(this);
            return fun;
        }

        /// <summary>
        /// True if the point lies inside the working area of any screen. The taskbar area does not
        /// count.
        /// </summary>
        public Boolean IsOnScreen(Point form_top_left)
        {
            int index;
            Screen[] screens = Screen.AllScreens;
            for (index = 0; index < screens.Length; index++)
            {
                Rectangle working_area = screens[index].WorkingArea;
                if (working_area.Contains(form_top_left))
                {
                    GC.KeepAlive(this);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The whole rectangle must fit inside a single screen's working area. A window spanning
        /// two monitors returns false.
        /// </summary>
        public Boolean IsOnScreen(Rectangle form_rectangle)
        {
            int index;
            Screen[] screens = Screen.AllScreens;
            for (index = 0; index < screens.Length; index++)
            {
                Rectangle working_area = screens[index].WorkingArea;
                if (working_area.Contains(form_rectangle))
                {
                    GC.KeepAlive(this);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The "running" marker file sits beside the flash file, and its presence means the last
        /// run did not shut down cleanly. With no marker the result is No. Yes clears the stored
        /// settings and deletes the marker. No or Cancel leave the marker in place, so the prompt
        /// returns on the next start.
        /// </summary>
        public System.Windows.Forms.DialogResult check_crash()
        {
            DialogResult result;
            String subkey = "running";
            crash_file = Path.Combine(Path.GetDirectoryName(parameters.read("flash_file")), subkey);
            if (!File.Exists(crash_file))
            {
                GC.KeepAlive(this);
                return DialogResult.No;
            }
            result = MessageBox.Show("MC400Simulator did not shut down correctly. Do you want to reinitialise all settings?", "MC400Simulator", MessageBoxButtons.YesNoCancel);
            if (result == DialogResult.Yes)
            {
                application_registration.remove_application_settings(simulator_registry.get_subkey());
                File.Delete(crash_file);
                result = DialogResult.Yes;
            }
            GC.KeepAlive(this);
            return result;
        }

        public void minimizeToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }
    }
}

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }

    /// <summary>
    /// Owns a native char array, which is freed whether it is disposed explicitly or finalized.
    /// </summary>
    internal class UnmanagedBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void release_buffer()
        {
            NativeModule.delete_array(_ptr);
            GC.KeepAlive(this);
        }

        protected virtual unsafe void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                NativeModule.delete_array(_ptr);
                GC.KeepAlive(this);
            }
            else
            {
                release_buffer();
            }
        }

        ~UnmanagedBuffer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    internal class UnicodeHGlobalString : context_node_base, IDisposable
    {
        private IntPtr _ip;

        /// <summary>
        /// Copies the string into unmanaged UTF-16 memory and writes its address to *_to_object.
        /// That pointer is valid only until this object is disposed or finalized.
        /// </summary>
        public unsafe UnicodeHGlobalString(char** _to_object, string _from_object)
        {
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
            GC.KeepAlive(this);
        }

        private void free_string()
        {
            // A zero handle is skipped, so freeing an unallocated string does nothing.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
            }
            GC.KeepAlive(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            free_string();
        }

        ~UnicodeHGlobalString()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Has no finalizer, so the objects in _clean_up_list are released only when Dispose is called.
    /// </summary>
    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void clean_up()
        {
            // Items are disposed in list order. Entries that are not IDisposable are ignored.
            foreach (object item in _clean_up_list)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            GC.KeepAlive(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                clean_up();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
