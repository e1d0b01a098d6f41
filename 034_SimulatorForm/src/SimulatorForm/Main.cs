/*
 * Runs a borderless, draggable window whose background shows the state of a simulated controller,
 * which runs on a background thread until a native "run" cell is cleared. The UI thread and that
 * thread share two native Int32 cells, run and sdcard, plus controller_running and systemVersion.
 * A 500 ms timer polls controller_running to blink the image and to update the menu and the
 * tooltip. load_parameters must run before the form loads, because Main_Load and most handlers
 * read parameters. check_crash sets crash_file, which Main_Load uses to write a marker file that
 * stop() removes on close. The msclr.interop classes free unmanaged buffers and strings through
 * Dispose.
 */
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
        /// True from a left-button press until its release; while set, Main_MouseMove drags the
        /// window.
        /// </summary>
        private bool track_mouse = false;
        /// <summary>
        /// Native cell from NativeModule, freed in release_resources. 1 keeps simulator_thread
        /// looping and 0 asks it to end; the UI thread writes it and the simulator thread reads it.
        /// </summary>
        private unsafe Int32* run;
        /// <summary>
        /// Native cell holding 1 when the SD card counts as inserted; the menu toggles it and it is
        /// stored under "sdvard_present".
        /// </summary>
        private unsafe Int32* sdcard;
        /// <summary>
        /// Set to 1 by the simulator thread once the controller has started and to 0 when the
        /// thread ends; it is volatile because blink_Tick reads it on the UI thread.
        /// </summary>
        private volatile int controller_running = 0;
        /// <summary>
        /// The value blink_Tick last acted on, so the menu and the hint refresh only when the
        /// running state changes.
        /// </summary>
        private volatile int last_controller_running = 0;
        /// <summary>
        /// Flips between 0 and 1 on each tick and picks background image 1 or 2 while running.
        /// </summary>
        private int blink_state = 0;
        /// <summary>
        /// Client-coordinate point where the current drag began.
        /// </summary>
        private Point track_start = new Point(0, 0);
        private Image[] background_image;
        /// <summary>
        /// Written by the simulator thread after the controller starts; it stays empty until then,
        /// so About and the hint may show nothing.
        /// </summary>
        private string systemVersion;
        /// <summary>
        /// Null until load_parameters creates it.
        /// </summary>
        private communications_parameters parameters;
        /// <summary>
        /// Path of the "running" marker, set by check_crash; while it is null, Main_Load writes no
        /// marker.
        /// </summary>
        private String crash_file = null;
        private JumpList jump_list;
        private ContextMenuStrip mainPopupMenu;
        private ToolStripMenuItem startToolStripMenuItem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Timer blink;
        private ToolStripSeparator toolStripSeparatorPluginStart;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        /// <summary>
        /// Created in the constructor; set_hint replaces its text each time it runs.
        /// </summary>
        private ToolTip mainToolTip;
        private ToolStripMenuItem sdcardToolStripMenuItem;
        private ToolStripSeparator toolStripSeparatorPluginStop;
        private ToolStripMenuItem minimizeToolStripMenuItem;
        /// <summary>
        /// Created in Main_Shown rather than in the designer, so it is null before the form is
        /// first shown; stop() checks for that.
        /// </summary>
        private NotifyIcon simulatorTray;
        /// <summary>
        /// Owns the menu, timer, tooltip and tray icon; release_resources disposes it.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Given the popup menu, the two plug-in separators and PluginHintList; it must be built
        /// after InitializeComponent creates those.
        /// </summary>
        protected PluginManager plugin_manager;
        /// <summary>
        /// Shared with plugin_manager; set_hint calls every non-null entry and appends what it
        /// returns to the tooltip.
        /// </summary>
        protected List<RegisterMenu.HoverTextDelegate> PluginHintList;

        private void Main_Shown(object sender, EventArgs e)
        {
            // The tray icon reuses mainPopupMenu, so the same menu is reached from the tray;
            // because it joins components, it is disposed with them.
            this.simulatorTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.simulatorTray.BalloonTipText = "Double click to hide or show the Simulator";
            this.simulatorTray.BalloonTipTitle = "BellaDex Simulator";
            this.simulatorTray.ContextMenuStrip = this.mainPopupMenu;
            this.simulatorTray.Icon = (System.Drawing.Icon)(new System.ComponentModel.ComponentResourceManager(typeof(Main)).GetObject("$this.Icon"));
            this.simulatorTray.Text = "BellaDex Simulator";
            this.simulatorTray.Visible = true;
            this.simulatorTray.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.simulatorTray_MouseDoubleClick);

            // Each task relaunches the entry executable with a command-line argument, using the
            // icon at the given index in the calling assembly's file.
            jump_list = JumpList.CreateJumpList();
            add_jump_list_task(jump_list, "Start", "/start", 1);
            add_jump_list_task(jump_list, "Stop", "/stop", 2);
            add_jump_list_task(jump_list, "Minimize", "/minimize", 3);
            // The tasks added above take effect only once Refresh is called.
            jump_list.Refresh();
            GC.KeepAlive(this);
        }

        private void Main_MouseUp(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Stores the position on every left-button release, even one without a drag. The
                // format is "X Y Top Bottom"; Top equals Y, and Main_Load reads only the first two
                // fields.
                track_mouse = false;
                // Example: a window at (100,200) that is 402 high gives "100 200 200 602".
                string position = String.Format("{0} {1} {2} {3}",
                                                this.Bounds.X,
                                                this.Bounds.Y,
                                                this.Bounds.Top,
                                                this.Bounds.Bottom);
                string message = "";
                // On failure, store fills message, which is shown as an error; the window stays
                // where it was moved.
                if (!parameters.store("position", position, true, ref message))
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
                // Adds the cursor's movement since the press to the window's position, so the
                // grabbed point stays under the cursor. Example: window at (100,200), grabbed at
                // (10,20), cursor now at (15,26): the window moves to (105,206).
                int new_y = this.Bounds.Y - track_start.Y + e.Location.Y;
                int new_x = this.Bounds.X - track_start.X;
                this.SetBounds(e.Location.X + new_x, new_y, 0, 0,
                                BoundsSpecified.Location);
            }
            GC.KeepAlive(this);
        }

        private void exitToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            // Close raises FormClosing, which does the shutdown.
            this.Close();
        }

        private void Main_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // Ends the simulation before the plug-ins go. stop() later repeats this, but simulator
            // is null by then, so it only clears *run.
            stopToolStripMenuItem_Click(sender, e);
            plugin_manager.PluginManager_UnregisterPlugin("HTTP");
            plugin_manager.PluginManager_UnregisterPlugin("MinoLin");
            // Unregisters IO, stops the pipe server, hides the tray icon and removes this run's
            // marker.
            stop();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Modal; the version is empty if the controller never started.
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
            // When minimized, shows and restores the form; otherwise hides and minimizes it, so
            // the next double click brings it back.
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

        static void simulator_thread(object data)
        {
            // ParameterizedThreadStart hands the form over as an object; this casts it back and
            // runs the instance method.
            Main self = (Main)data;
            self.simulator_thread();
        }

        private delegate void set_hint_delegate();
        /// <summary>
        /// Builds the tooltip from this assembly's and the simulator library's version and file
        /// date, the firmware version and the stored parameters. Calls from other threads are
        /// passed to the UI thread with the blocking Invoke.
        /// </summary>
        private void set_hint()
        {
            if (this.InvokeRequired == true)
            {
                this.Invoke(new set_hint_delegate(set_hint));
            }
            else
            {
                String assembly = Assembly.GetExecutingAssembly().Location;
                string plugin = "MC400SimulatorLib.dll";
                // The simulator library is looked for in the same directory as this assembly;
                // FileVersionInfo needs that file to exist.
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
                // Each non-null plug-in delegate adds one line; null entries are skipped.
                foreach (RegisterMenu.HoverTextDelegate ht in PluginHintList)
                {
                    if (ht != null)
                    {
                        message += '\n';
                        message += ht();
                    }
                }
                // SetToolTip replaces the previous text rather than adding to it.
                mainToolTip.SetToolTip(this, message);
            }
        }

        private void add_jump_list_task(JumpList jump_list, string text, string arg, int icon_index)
        {
            // The link points at the entry executable and arg becomes its command line.
            JumpListLink jump_list_task =
                new JumpListLink(Assembly.GetEntryAssembly().Location, text);
            jump_list_task.IconReference =
                new IconReference(Assembly.GetCallingAssembly().Location, icon_index);
            jump_list_task.Arguments = arg;
            jump_list.AddUserTasks(jump_list_task);
            GC.KeepAlive(this);
        }

        protected override void Dispose(Boolean disposing)
        {
            // On explicit disposal, releases the native cells and components first;
            // base.Dispose(true) sits in finally so the form is disposed even if releasing throws.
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
                // The finalizer path only reaches the base; the native cells are freed only
                // through the disposing branch.
                base.Dispose(false);
            }
        }
        unsafe private void release_resources()
        {
            // Stops the simulator thread before the cells are freed, so the thread no longer reads
            // *run afterwards.
            this.stop();
            IContainer container = this.components;
            if (container != null)
            {
                container.Dispose();
            }
            // Size 4 matches the NativeModule.@new(4U) allocations in the constructor.
            NativeModule.delete(this.run, 4U);
            NativeModule.delete(this.sdcard, 4U);
            GC.KeepAlive(this);
        }
        protected override Boolean ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys keys = keyData;
            Boolean result;

            result = false;
            // F5 starts, Shift+F5 stops and Ctrl+F1 opens help, wherever focus is.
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
            // Always returns false, so the key goes on to normal processing even after a shortcut
            // ran here.
            return result;
        }
        public Boolean load_parameters(System.String[] args)
        {
            // The new object is kept even when load fails; the caller decides what to do with the
            // false result.
            communications_parameters fun = new communications_parameters();
            this.parameters = fun;
            Boolean loaded = fun.load(args);
            GC.KeepAlive(this);
            return loaded;
        }

        unsafe public Boolean run_pipe_server()
        {
            // Delegates to parameters, so load_parameters must have run first.
            Boolean fun = this.parameters.run_pipe_server();
            GC.KeepAlive(this);
            return fun;
        }

        unsafe public Boolean validate_parameters()
        {
            // Delegates to parameters, so load_parameters must have run first.
            Boolean fun = this.parameters.validate_parameters();
            GC.KeepAlive(this);
            return fun;
        }

        public Boolean IsOnScreen(Point form_top_left)
        {
            int index;
            // True if any screen's working area (the screen minus the taskbar) contains the point;
            // false when there are no screens.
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

        public Boolean IsOnScreen(Rectangle form_rectangle)
        {
            int index;
            // The whole rectangle must fit inside one screen's working area; a window spanning two
            // monitors gives false.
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

        public System.Windows.Forms.DialogResult check_crash()
        {
            DialogResult result;
            String subkey = "running";
            // The marker is a file named "running" in the directory of the flash file. A null
            // flash_file makes Path.Combine throw.
            crash_file = Path.Combine(Path.GetDirectoryName(parameters.read("flash_file")), subkey);
            // No marker means the last run removed it on close, so the answer is No.
            if (!File.Exists(crash_file))
            {
                GC.KeepAlive(this);
                return DialogResult.No;
            }
            result = MessageBox.Show("MC400Simulator did not shut down correctly. Do you want to reinitialise all settings?", "MC400Simulator", MessageBoxButtons.YesNoCancel);
            // Yes clears the settings under the simulator's subkey and deletes the marker; No and
            // Cancel are returned as they are, and the marker stays until Main_Load rewrites it.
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
            // Only minimizes; unlike the tray double click, it does not hide the form.
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// The thread running the controller while *run is not 0.
        /// </summary>
        private Thread simulator = null;
        /// <summary>
        /// True once this run has written the crash marker, so that only this run removes it.
        /// </summary>
        private bool crash_marker = false;

        unsafe public Main()
        {
            InitializeComponent();
            // The two native cells the simulation reads: run asks it to keep going, sdcard says
            // whether the SD card is in.
            this.run = (Int32*)NativeModule.@new(4U);
            *this.run = 0;
            this.sdcard = (Int32*)NativeModule.@new(4U);
            *this.sdcard = 0;
            // Joins components so it is disposed with them.
            this.mainToolTip = new ToolTip(this.components);
            // The LED images: stopped, running with the run LED on, running with it off.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Main));
            background_image = new Image[] {
                (Image)resources.GetObject("led_stopped"),
                (Image)resources.GetObject("led_running"),
                (Image)resources.GetObject("led_blink") };
            // Shows the stopped image until blink_Tick sees the controller running.
            this.BackgroundImage = background_image[0];
            systemVersion = "";
            PluginHintList = new List<RegisterMenu.HoverTextDelegate>();
            plugin_manager = new PluginManager(mainPopupMenu, toolStripSeparatorPluginStart, toolStripSeparatorPluginStop, PluginHintList);
            // Start is enabled and Stop is not until blink_Tick sees controller_running change.
            stopToolStripMenuItem.Enabled = false;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Puts the window where it was left ("X Y ..." as Main_MouseUp stores it, or "x,y,w,h" as
        /// 049 gives it), minimized or maximized as asked, loads the plug-ins, writes the crash
        /// marker and starts the simulation.
        /// </summary>
        unsafe private void Main_Load(Object sender, EventArgs e)
        {
            string position = parameters.read("position");
            if (null != position)
            {
                int x, y;
                // Space, comma and semicolon all split fields, and empty entries are dropped. So
                // "100 200 200 602" and "100,200,300,400" both give x=100 and y=200.
                string[] field = position.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                // A position whose top-left lies on no screen is ignored, and the window keeps its
                // default place.
                if ((field.Length >= 2) && Int32.TryParse(field[0], out x) && Int32.TryParse(field[1], out y)
                    && IsOnScreen(new Point(x, y)))
                {
                    this.SetBounds(x, y, 0, 0, BoundsSpecified.Location);
                }
            }
            // "iconic" wins over "maximized"; any other value leaves the window state as it is.
            if ("1" == parameters.read("iconic"))
            {
                this.WindowState = FormWindowState.Minimized;
            }
            else if ("1" == parameters.read("maximized"))
            {
                this.WindowState = FormWindowState.Maximized;
            }
            *sdcard = ("0" == parameters.read("sdvard_present")) ? 0 : 1;
            // Any stored value other than "0", including a missing one, counts as a card present.
            sdcardToolStripMenuItem.Checked = (0 != *sdcard);
            // IO is registered first; FormClosing removes HTTP and MinoLin, and stop() removes IO
            // last.
            plugin_manager.PluginManager_RegisterPlugin("IO");
            plugin_manager.PluginManager_RegisterPlugin("HTTP");
            plugin_manager.PluginManager_RegisterPlugin("MinoLin");
            // The marker holds this process's id; CreateDirectory does nothing if the folder
            // already exists.
            if (null != crash_file)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(crash_file));
                File.WriteAllText(crash_file, Process.GetCurrentProcess().Id.ToString());
                crash_marker = true;
            }
            // systemVersion is still empty here; blink_Tick calls set_hint again once the
            // controller is running.
            set_hint();
            // The simulation starts on load without the user asking.
            startToolStripMenuItem_Click(this, null);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The left button starts dragging the borderless window; the right one opens the menu.
        /// </summary>
        private void Main_MouseDown(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                track_mouse = true;
                // Client coordinates, which Main_MouseMove subtracts to get the movement.
                track_start = e.Location;
            }
            else if (e.Button == MouseButtons.Right)
            {
                mainPopupMenu.Show(this, e.Location);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Every 500 ms: the run LED blinks while the simulation runs; when it starts or stops the
        /// menu and hint follow.
        /// </summary>
        private void blink_Tick(Object sender, EventArgs e)
        {
            // Reads the volatile field once, so the comparison and the image choice use the same
            // value.
            int running = controller_running;
            blink_state = (0 == blink_state) ? 1 : 0;
            if (running != last_controller_running)
            {
                last_controller_running = running;
                startToolStripMenuItem.Enabled = (0 == running);
                stopToolStripMenuItem.Enabled = (0 != running);
                set_hint();
            }
            // Example: running with blink_state 1 gives image 2; stopped always gives image 0.
            this.BackgroundImage = background_image[(0 == running) ? 0 : 1 + blink_state];
            GC.KeepAlive(this);
        }

        unsafe public void startToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            // A new thread starts only when none exists or the last one has ended, so repeated F5
            // presses start one controller. *run is set before the thread starts, so its loop does
            // not exit at once.
            if ((null == simulator) || !simulator.IsAlive)
            {
                *run = 1;
                simulator = new Thread(new ParameterizedThreadStart(simulator_thread));
                // As a background thread, it does not keep the process alive on exit.
                simulator.IsBackground = true;
                simulator.Name = "simulator";
                simulator.Start(this);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Asks the simulation to end and waits for it, handling window messages meanwhile.
        /// </summary>
        unsafe public void stopToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            *run = 0;
            // Polls every 100 ms; DoEvents keeps the window painting and lets the thread's queued
            // error box run while it waits.
            if (null != simulator)
            {
                while (simulator.IsAlive)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                // Clearing the field lets the next start create a new thread.
                simulator = null;
            }
            GC.KeepAlive(this);
        }

        unsafe private void sdcardToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            *sdcard = (0 == *sdcard) ? 1 : 0;
            // The line above toggles the cell between 0 and 1, and the check mark follows it.
            sdcardToolStripMenuItem.Checked = (0 != *sdcard);
            string message = "";
            // Stored as "0" or "1" for Main_Load to read back; if storing fails, the error shows
            // but the toggle stays in effect.
            if (!parameters.store("sdvard_present", (*sdcard).ToString(), true, ref message))
            {
                MessageBox.Show(message, "MC400Simulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            set_hint();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Shows the SD card folder in the folder browser and stores the one chosen.
        /// </summary>
        private void optionsToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            FolderBrowserDialogEx.FolderBrowserDialog dialog = new FolderBrowserDialogEx.FolderBrowserDialog();
            // The dialog opens at the current SD card folder; only OK stores a new one.
            dialog.path = parameters.read("sdcard_directory");
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                string message = "";
                if (!parameters.store("sdcard_directory", dialog.path, true, ref message))
                {
                    MessageBox.Show(message, "MC400Simulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                set_hint();
            }
            // The dialog is disposed on every path, OK or not.
            dialog.Dispose();
            GC.KeepAlive(this);
        }

        private void ShowHelp()
        {
            // Looks for the help file beside the executing assembly and reports the full path if
            // it is missing.
            string help = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MC400Simulator.chm");
            if (File.Exists(help))
            {
                Help.ShowHelp(this, help);
            }
            else
            {
                MessageBox.Show("Help file " + help + " not found", "MC400Simulator", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Ends the simulation, the I/O plug-in and the pipe server, hides the tray icon and removes
        /// the crash marker this run wrote. Safe to call more than once.
        /// </summary>
        private void stop()
        {
            stopToolStripMenuItem_Click(this, null);
            // These checks let stop() run from Dispose even if load_parameters never ran or the
            // form was never shown.
            if (null != plugin_manager)
            {
                plugin_manager.PluginManager_UnregisterPlugin("IO");
            }
            if (null != parameters)
            {
                parameters.stop();
            }
            if (null != simulatorTray)
            {
                simulatorTray.Visible = false;
            }
            if (crash_marker)
            {
                File.Delete(crash_file);
                crash_marker = false;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// A TCP port parameter as the controller takes it: 0 (not served) becomes -1 (off).
        /// </summary>
        private int served_port(string name)
        {
            // Int32.Parse throws on a missing or non-numeric value; in simulator_thread that is
            // caught and shown. Example: "0" gives -1 and "8080" gives 8080.
            int port = Int32.Parse(parameters.read(name));
            return (0 == port) ? -1 : port;
        }

        /// <summary>
        /// Runs the controller on the simulator's address and ports until *run is cleared. The
        /// firmware version it reports is what the window shows.
        /// </summary>
        unsafe private void simulator_thread()
        {
            try
            {
                System.Net.IPAddress address = communications_parameters.address(parameters.read("ip_address"));
                // The using block disposes the controller on both the normal and the exception
                // path.
                using (MC400SimulatorLib.SimulatedController controller =
                    new MC400SimulatorLib.SimulatedController(address, Int32.Parse(parameters.read("mpe_port"))))
                {
                    controller.RemotePort = served_port("remote_port");
                    controller.TextFileLoaderPort = served_port("text_file_loader_port");
                    controller.HmiPort = served_port("hmi_port");
                    controller.IecPort = served_port("iec_port");
                    controller.Start();
                    // The version is set before controller_running, so the set_hint call that
                    // blink_Tick makes on the change already sees it.
                    systemVersion = controller.FirmwareVersion;
                    controller_running = 1;
                    // Checks *run every 100 ms, so a stop waits up to about that long plus
                    // controller.Stop().
                    while (0 != *run)
                    {
                        Thread.Sleep(100);
                    }
                    controller.Stop();
                }
            }
            catch (Exception e)
            {
                // The message box is queued on the UI thread without blocking, so this thread goes
                // on to clear controller_running.
                string message = e.Message;
                this.BeginInvoke(new Action(() => MessageBox.Show(this, message, "MC400Simulator", MessageBoxButtons.OK, MessageBoxIcon.Error)));
            }
            // Reached after both a normal stop and a failure; blink_Tick then re-enables Start and
            // shows the stopped image.
            controller_running = 0;
            GC.KeepAlive(this);
        }
    }
}

namespace msclr.interop
{
    /// <summary>
    /// Has only a static flag set to true.
    /// </summary>
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }

    /// <summary>
    /// Frees the buffer at _ptr with NativeModule.delete_array, either on Dispose or from the
    /// finalizer.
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
            // SuppressFinalize after freeing stops the finalizer from freeing the same pointer
            // again.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    internal class UnicodeHGlobalString : context_node_base, IDisposable
    {
        private IntPtr _ip;

        /// <summary>
        /// Copies the string into unmanaged memory as UTF-16 and writes its address into the
        /// caller's slot. That address stays valid until this object frees it; a null string gives
        /// IntPtr.Zero.
        /// </summary>
        public unsafe UnicodeHGlobalString(char** _to_object, string _from_object)
        {
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
            GC.KeepAlive(this);
        }

        private void free_string()
        {
            // Skips freeing when no memory was allocated, as with a null string.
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

    internal class marshal_context : IDisposable
    {
        /// <summary>
        /// Objects registered here are disposed together when the context is disposed.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void clean_up()
        {
            // Disposes in list order; items that are not IDisposable are passed over.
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
            // The class has no finalizer, so the list is walked only when Dispose is called.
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
