/*
 * Switches the form between a progress/message front panel and a page manager, reacts to page
 * changes, runs the shutdown sequence, saves screenshots and exposes exported variables with
 * change events. UI entry points may be called from any thread: each one checks NeedsInvoke,
 * re-invokes itself through a cached delegate, and then works on the panels through SelectContent.
 * A page change re-points the poller, reports status to the TECP client and raises
 * CURRENTPAGEChanged. Exit requests go through doExit to the work queue, which runs the shutdown
 * once, guarded by m_InShutdown. Environment data points are cached in _environmentDataPoints
 * after the first lookup.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Channels;
using System.Security;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Printing;
using System.Collections.Generic;

using Jalvador.TECP;

using Jalvador.HMI.Support;
using Jalvador.HMIClient.Properties;

namespace Jalvador.HMIClient
{
	internal partial class JalvadorEngineForm : System.Windows.Forms.Form, Inspector.ISpyPrmblk, ITECPErrorCallback, IJalvadorReconnectionListener, ITECPFileTransCallback, HMI.Support.IDynamicEnvironment
	{

		#region "ProgressUI"

		/// <summary>
		/// Safe to call from a worker thread: if the front panel needs invoking, the same method is
		/// queued onto its thread with the same arguments, and the else branch then does the real
		/// work there.
		/// </summary>
		public void ShowMessageUI(string message, bool showResetBtn)
		{
			
			if (m_FrontPanel.NeedsInvoke) {

                // The delegate is built on the first cross-thread call and kept in a field, so
                // later calls reuse it instead of allocating a new one each time.
                if (m_ShowMessageUIDelegate == null)
                    m_ShowMessageUIDelegate = new ShowMessageUIDelegate(ShowMessageUI);

				// Control.Invoke is synchronous, so the calling thread waits until the UI thread
				// has shown the message.
				this.m_FrontPanel.Invoke(m_ShowMessageUIDelegate, new object[] {message, showResetBtn});
				
			} else {
				
				// The panel is put into message mode before it is made the visible content, so it
				// never appears with its previous mode.
				m_FrontPanel.ShowMessageMode(message);
				SelectContent(m_FrontPanel);
                
			}
			
			
		}

		/// <summary>
		/// Marshals to the page manager's thread like ShowMessageUI, then shows the page manager
		/// and, if possible, the requested page.
		/// </summary>
		public void ShowPageManager(string currentPage)
		{

			if (m_PageManager.NeedsInvoke) {

                if (m_ShowPanelManagerDelegate == null)
                    m_ShowPanelManagerDelegate = new StringDelegate(ShowPageManager);

                this.m_PageManager.Invoke(m_ShowPanelManagerDelegate, new object[] {currentPage});
				
			} else {

                MenuVisible = false;
				
				// A page is selected only when the name is non-empty and GetPageIndex finds it
				// (index 0 or more). With an unknown name, the current selection stays but the
				// page manager is still shown.
				if (!String.IsNullOrEmpty(currentPage) && 
                    (m_PageManager.GetPageIndex(currentPage) >= 0)) {
					m_PageManager.SelectByName(currentPage);
				}
				
				SelectContent(m_PageManager);
                
			}
			
		}


		/// <summary>
		/// Marshals like ShowMessageUI, then puts the front panel into progress mode with two
		/// status texts and brings it to the front.
		/// </summary>
		public void ShowProgressUI(string status1, string status2)
		{

			if (m_FrontPanel.NeedsInvoke) {

                if (m_ShowProgressUIDelegate == null)
                    m_ShowProgressUIDelegate = new ShowProgressUIDelegate(ShowProgressUI);

                this.m_FrontPanel.Invoke(m_ShowProgressUIDelegate, new object[] { status1, status2 });
				
			} else {

                m_FrontPanel.ShowProgressMode(status1, status2);
				SelectContent(m_FrontPanel);
                
			}
			
		}
		
		
		/// <summary>
		/// Runs on the UI thread. The window takes the size of the given control, which is shown
		/// while the other of the two panels is hidden. Any other control is shown without hiding
		/// either panel.
		/// </summary>
		private void SelectContent(Control content)
		{
			this.SetClientSize(content.Size);
            
			content.Visible = true;
			if (content == m_FrontPanel) {
				m_PageManager.Visible = false;
			} else if (content == m_PageManager) {
				m_FrontPanel.Visible = false;
			}
            
			// Pumps pending window messages so that the resize and visibility change paint at
			// once, even when the caller keeps the UI thread busy afterwards.
			Application.DoEvents();
		}
		

		/// <summary>
		/// Only changes the progress value and second status line; it does not switch content, so
		/// ShowProgressUI is expected to have shown the front panel first. The value is passed to
		/// the panel unchanged.
		/// </summary>
		public void UpdateProgressUI(int progress100, string status2)
		{
			if (m_FrontPanel.NeedsInvoke) {

                if (m_UpdateProgressUIDelegate == null)
                    m_UpdateProgressUIDelegate = new UpdateProgressUIDelegate(UpdateProgressUI);

				this.m_FrontPanel.Invoke(m_UpdateProgressUIDelegate, new object[] {progress100, status2});
				
			} else {
			
				m_FrontPanel.UpdateProgress(progress100, status2);
				Application.DoEvents();
                
			}
		}

        /// <summary>
        /// The dialog is created on first use and reused afterwards. Any exception while showing it
        /// is only logged, so callers never see it.
        /// </summary>
        private void ShowInformationDialog(string z_Message, int timeout)
        {
            try
            {
                if (m_InformationDialog == null)
                    m_InformationDialog = new InformationDialog(this);
                m_InformationDialog.ShowDialog(z_Message, timeout);
            }
            catch (Exception e)
            {
                TelteRix.WriteLine(e);
            }
        }
		#endregion

		#region "PageManager"

        /// <summary>
        /// Handler for page selection changes. It raises CURRENTPAGEChanged, publishes the new
        /// CURRENTPAGE value, moves polling to the new page, then reports the page to the TECP
        /// client.
        /// </summary>
        private void PageChangeCallback(object sender, EventArgs e)
		{

			if (onCURRENTPAGEChanged != null) {
				// Subscriber exceptions are swallowed so that one failing handler cannot stop the
				// poll switch and status report below.
				try {
					onCURRENTPAGEChanged(this, System.EventArgs.Empty);
				} catch {
				}
			}
			InvokeVarChanged(JalvadorEngineForm.CurrentPage_PropertyName, this.CURRENTPAGE);

            int selectIndex = m_PageManager.SelectedIndex;
            Page selectedPage = m_PageManager.SelectedPage;

            // Do this first deliberately.
            PollRegistry pollreg = 
                selectedPage != null ? selectedPage.PollRegistry : null;
            // With no page selected, null is passed, so no page registry is being polled.
            m_Poller.SetCurrentPollRegistry(pollreg);

			string strErrorMessage = null;
			// Reports the running state with the selected index and page ID (empty string when
			// nothing is selected) in ASYNC mode. A non-zero error code is only logged; the page
			// change is never undone.
			TECPErrorCode curStatus = 
                m_TECPClient.CurrentStatus(   1 // 0:Error, 1:Running
					    , selectIndex   // Notify current index
					    , selectedPage != null ? selectedPage.PageID : String.Empty
					    , TECPClient.SyncMode.ASYNC
					    , 0
					    , out strErrorMessage);

            if (curStatus != TECPErrorCode.NO_ERROR)
            {
                TelteRix.WriteLine("Setting current status to running failed: ({0}) {1}", curStatus, strErrorMessage);
            }

            // Sends the same page ID, or an empty string, as the status report above.
            m_TECPClient.ServerHMIPageChanged(selectedPage != null ? selectedPage.PageID : String.Empty);

            // Only for a top-level form in designer developer mode with a page selected. If the
            // page manager has no fixed size, the window is resized to the page whenever their
            // sizes differ. A non-empty FixedSize leaves the window as it is.
            if (Program.config.DesignDeveloperMode && Parent == null && selectedPage != null)
            {
                Size size = m_PageManager.FixedSize;

                if (size.IsEmpty)
                {
                    if (!selectedPage.Size.Equals(m_PageManager.Size))
                        SetDisplaySize(selectedPage.Size);
                }
            }
		}

		#endregion

		#region "Runtime Events"

        /// <summary>
        /// Event-handler entry for leaving the HMI, with exit value 1 and the desktop flag set.
        /// </summary>
        internal void ExitHMI(object sender, EventArgs e)
		{
            doExit(1 /* logoff */, true);
		}
        /// <summary>
        /// Queue up shutdown thread to first run before everything else
        /// </summary>
        private void doExit(int z_exitValue, bool z_StartDesktop)
        {
           // Only schedules the work: the queue later runs m_ShutdownAllDelegate with both
           // arguments, so callers, including UI event handlers, return at once.
           m_WorkQueue.ScheduleShutdown(m_ShutdownAllDelegate,z_exitValue, z_StartDesktop);
        }

        /// <summary>
        /// Actual code for shutting down
        /// </summary>
        private void ShutdownAll(int z_exitValue, bool z_StartDesktop)
        {
            // Runs the teardown in a fixed order: the poller, then the pages on the form's thread,
            // then the TECP client, then garbage collection, TeachBox, the exit value, and finally
            // Application.Exit.
            GenericDelegate hmiclearpages = null;

            // Re-entry guard: a second request returns here, so the exit value of the first
            // request is the one that is used.
            if (m_InShutdown)
                return;
            m_InShutdown = true;

            // Wait for queue thread to stop running other items, but stop logging connections
            m_WorkQueue.shutdown();
			// Each step below is timed with TickCount in milliseconds and logged in seconds, e.g.
			// a difference of 2500 ms prints 2.5.
			int ticks;


            if (m_Poller != null)
            {
                ticks = System.Environment.TickCount;
                // Polling stops before the pages are cleared and before the TECP client is closed.
                m_Poller.StopPolling();
                TelteRix.WriteLine("# Poller stopped for: {0} sec", (System.Environment.TickCount - ticks) / 1000.0);
            }

            // Clear everything if Form not yet disposed
            if (!m_isDisposing)
            {
                if (hmiclearpages == null)
                    hmiclearpages = delegate()
                    {
                        clearPages();
                    };
                // Control.Invoke runs clearPages on the form's own thread and waits until it
                // finishes. The step is skipped once the form is disposing.
                this.Invoke(hmiclearpages);
            }

            // The client is closed in three steps, each timed separately: server stop, disconnect,
            // shut down.
            if (m_TECPClient != null)
            {
                ticks = System.Environment.TickCount;
                m_TECPClient.ServerStop();
                TelteRix.WriteLine("# TECPClient.ServerStop for: {0} sec", (System.Environment.TickCount - ticks) / 1000.0);

                ticks = System.Environment.TickCount;
                m_TECPClient.Disconnect();
                TelteRix.WriteLine("# TECPClient.Disconnect for: {0} sec", (System.Environment.TickCount - ticks) / 1000.0);

                ticks = System.Environment.TickCount;
                m_TECPClient.ShutDown();
                TelteRix.WriteLine("# TECPClient.ShutDown for: {0} sec", (System.Environment.TickCount - ticks) / 1000.0);
            }

			try
			{
				// A failure here is only shown in a message box; the rest of the exit still runs.
				System.GC.Collect();
			}
			catch (System.Exception ee)
			{
				System.Windows.Forms.MessageBox.Show(ee.Message);
			}

			TeachBox.Shutdown();

            // The exit value is stored before Application.Exit ends the message loop. In this
            // file, 0 comes from OnDisposing, 1 from logoff requests and 2 from an options change.
            Program.exitValue = z_exitValue;
			System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Until the work queue reports ShutdownRequested, a close is cancelled and turned into a
        /// logoff through doExit. After that, closing goes ahead normally.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if ((m_WorkQueue != null) && !m_WorkQueue.ShutdownRequested)
            {
                e.Cancel = true;
                doExit(1, true); // User request is Logoff, back to desktop
            }
            
        }
        
        /// <summary>
        /// Schedules exit value 0 without the desktop, unless a shutdown is both running and
        /// requested.
        /// </summary>
        private void OnDisposing()
        {
            if (!m_InShutdown || !m_WorkQueue.ShutdownRequested)
                doExit(0, false);
        }

		#endregion

		#region "Menu Events"
		public bool MenuVisible
		{
			// True whenever the form has a main menu assigned.
			get{ return Menu != null; }
			set
			{
			}
		}

        /// <summary>
        /// Listen to global hotkeys like F4 and ALT F4
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // In kiosk mode Alt+F4 is not handled here and goes to the base class like any other
            // key.
            if (!m_Config.KioskMode)
            {
                if ((e.KeyCode == Keys.F4) && (e.Alt == true))
                {
			        // Returning before base.OnKeyUp means KeyUp subscribers never see this key
			        // combination.
			        doExit(1, true); // User request is Logoff, back to desktop
                    return;
                }
            }
            base.OnKeyUp(e);
        }


        private void ErrorPanel_Click(object sender, EventArgs e)
        {

        }
        private void Form1_ToolsOptions_Click(object sender, System.EventArgs e)
        {
            ShowOptions(null);
        }

        /// <summary>
        /// Shows the options dialog over OutmostForm, opening the given page; the menu passes null.
        /// Only OK, meaning settings were changed, leads to a notice and a restart with exit value
        /// 2. Any other result does nothing.
        /// </summary>
        public void ShowOptions(String pageName)
		{
            DialogResult result = Options.Display(OutmostForm, pageName);
            switch (result)
            {
                case DialogResult.OK:   // options were changed--we have to restart
                    {
					    // The notice text is built from MSG_FILE_CHANGED and NEW_TGI_FILENAME and
					    // shown with the configured timeout. Invoke waits for it to return before
					    // the restart is scheduled.
					    this.Invoke(m_ShowInformationDialogDelegate, new object[]{ String.Format(JalvadorEngineForm.MSG_FILE_CHANGED, JalvadorEngineForm.NEW_TGI_FILENAME), m_Config.ConfigLoadWarningTimeout});
                        doExit(2, false); // restart current application
                    } break;
                default: break;
            }
        }

        private void Form1_ToolsOnTop_Click(object sender, System.EventArgs e)
		{
            // Chained assignment: the menu check is toggled first, and that new value is copied to
            // the config and to TopMost. For example, an unchecked item makes all three true, and
            // the config file is then saved.
            OutmostForm.TopMost = Program.config.TopmostWindow = Form1_ToolsOnTop.Checked = !Form1_ToolsOnTop.Checked;
            Program.config.SaveConfigFile();
		}

        #endregion

        #region "ScreenShot"

        /// <summary>
        /// Accepts an extension with or without a leading dot and compares it in lowercase with the
        /// invariant culture. ".JPG" becomes "jpg" and maps to Jpeg. Empty or unknown input such as
        /// ".gif" returns null.
        /// </summary>
        private System.Drawing.Imaging.ImageFormat GetFormat(string fileExtension)
        {
            if (String.IsNullOrEmpty(fileExtension))
                return null;
            if (fileExtension[0] == '.')
                fileExtension = fileExtension.Substring(1);
            switch (fileExtension.ToLower(System.Globalization.CultureInfo.InvariantCulture))
            {
                case "png": return System.Drawing.Imaging.ImageFormat.Png;
                case "jpg": return System.Drawing.Imaging.ImageFormat.Jpeg;
                case "jpeg": return System.Drawing.Imaging.ImageFormat.Jpeg;
                case "bmp": return System.Drawing.Imaging.ImageFormat.Bmp;
                default: return null;
            }
        }

        /// <summary>
        /// Asks for the target file name through STA_Invoker, since file dialogs need an STA
        /// thread. The request carries the form and its TopMost state. A cancelled or empty name
        /// ends the capture with nothing written.
        /// </summary>
        private void OnCaptureImage_Clicked(object sender, System.EventArgs e)
        {
            // Get file name first
            CaptureFileRequest request = new CaptureFileRequest();
            request.form = this;
            request.fileName = null;
			request.topMost = OutmostForm.TopMost;

            HMI.Support.STA_Invoker.Invoke(request.AskFileName);
            if (string.IsNullOrEmpty(request.fileName))
                return;

            // Save to file
            try
            {
                // Copies the window's client area as it is on screen into a 32-bit bitmap of the
                // same size with BitBlt. The window DC from GetDC and the bitmap's HDC are each
                // released after the copy.
                Bitmap bmp = new Bitmap(ClientSize.Width, ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                using (System.Drawing.Graphics memoryGraphics = System.Drawing.Graphics.FromImage(bmp))
                {
                    IntPtr dc1 = memoryGraphics.GetHdc();
                    IntPtr dc2 = Win32.GetDC(this.Handle);
                    Win32.BitBlt(dc1, 0, 0, this.ClientSize.Width, this.ClientSize.Height,
                        dc2, 0, 0, Win32.TernaryRasterOperations.SRCCOPY);
                    Win32.ReleaseDC(this.Handle, dc2);
                    memoryGraphics.ReleaseHdc(dc1);
                }
                // An unknown or missing extension gets ".png" appended and the image is saved as
                // PNG. For example, "shot" becomes "shot.png" and "shot.gif" becomes
                // "shot.gif.png". Any failure while capturing or saving is shown in a message box.
                string extension = System.IO.Path.GetExtension(request.fileName);
                System.Drawing.Imaging.ImageFormat imageFormat = GetFormat(extension);
                if (imageFormat == null)
                {
                    request.fileName += ".png";
                    imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                }
                bmp.Save(request.fileName, imageFormat);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error");
            }
        }
        #endregion

        /// <summary>
        /// Reuses the first KeyHookInfoForm found among this form's owned forms. Otherwise it
        /// creates one owned by OutmostForm and centres it, then shows the form without blocking.
        /// </summary>
        private void OnKeyHookTester_Clicked(object sender, System.EventArgs e)
        {
            KeyHookInfoForm foundForm = null;

            foreach (Form form in OwnedForms)
            {
                foundForm = form as KeyHookInfoForm;
                if (foundForm != null)
                    break;
            }
            if (foundForm == null)
            {
                foundForm = new KeyHookInfoForm(this);
                foundForm.Owner = OutmostForm;
                Jalvador.HMI.Support.Utilities.CenterForm(foundForm);
            }
            foundForm.Show();
        }


		#region IDynamicEnvironment Members
        /// <summary>
        /// These IDynamicEnvironment members hand out the form's own TECP client, page manager and
        /// legacy text box flag. MainForm is always this form.
        /// </summary>
        public TECPClient TECPClient
        {
            get
            {
                return this.m_TECPClient;
            }
            
        }
        public System.Windows.Forms.Form MainForm
        {
            get
            {
                return this;
            }
        }
        public bool IsMainFormActive { get; private set; }


        public PageManager PageManager
        {
            get
            {
                return this.m_PageManager;
            }
        }

        public bool LegacyTextBoxMode
        {
            get
            {
                return this.m_LegacyTextBoxMode;
            }
        }


        /// <summary>
        /// Always valid (not thread safe) version of accessing dynamic environment data point
        /// </summary>
        /// <param name="name">source name</param>
        /// <param name="start">zero based start point of substring</param>
        /// <param name="length">length of substring</param>
        /// <returns>The data point or null if not available</returns>
        public DataProperty GetEnvironmentDataPoint(string name, int start, int length)
        {
            // Start and length are passed by reference and may be narrowed in place before the key
            // is cut out. A resulting length of zero or less returns null.
            Jalvador.HMI.Support.Utilities.TrimRefBorders(name, ref start, ref length);
            
            if (length <= 0)
                return null;

            string key = name.Substring(start, length);

            // Points found once are cached by key, so repeated lookups return the same
            // DataProperty instance.
            if ((_environmentDataPoints != null) && _environmentDataPoints.ContainsKey(key))
                return _environmentDataPoints[key];

            // Assumption: This object is always accessible.
            object dynamic = HMI.Support.SharedEnvironment.Instance.Dynamic;
            // Looks up a property on the shared dynamic object by exact, case-sensitive name
            // (ignoreCase is false).
            PropertyDescriptor propertyDescriptor =
                TypeDescriptor.GetProperties(dynamic).Find(key, false);

            // Names that are not found are not cached, so each later call for them repeats the
            // reflection lookup.
            if (propertyDescriptor == null)	// dynamic property not found
                return null;

            try
            {
                // The cache is created lazily on the first successful lookup. If building the
                // DataProperty throws, the message is added to ProblemReport, null is returned and
                // nothing is cached.
                if (_environmentDataPoints == null)
                    _environmentDataPoints = new Dictionary<string, DataProperty>();
                DataProperty rc = new DataProperty(dynamic, propertyDescriptor);
                _environmentDataPoints[key] = rc;
                return rc;
            }
            catch (Exception exp)
            {
                HMI.Support.ProblemReport.AddMsg(null, exp.Message);
                return null;
            }
        }

        #endregion

        #region JalvadorEngineForm's accessible variables

        #region LED:
        /// <summary>
        /// LED1 to LED4 map to TeachBox LED indices 0 to 3. Reads always go to the device. Writes
        /// are ignored until TeachBox is initialized or when the value is unchanged; otherwise they
        /// set the LED, raise the matching event and publish the change through InvokeVarChanged.
        /// </summary>
        [TGTExported]
        public bool LED1
        {
            get { return TeachBox.get_led(0); }
            set
            {
                if (TeachBox.IsInitialized && LED1 != value)
                {
                    TeachBox.set_led(0, value);
                    if (onLED1Changed != null)
                        onLED1Changed.Invoke(this, EventArgs.Empty);
                    InvokeVarChanged("LED1", value);
                }
            }
        }
        /// <summary>
        /// Event accessors forward to the private onLED1Changed delegate, which the setter raises.
        /// The other LED and mc events follow the same pattern.
        /// </summary>
        public event EventHandler LED1Changed { add { onLED1Changed += value; } remove { onLED1Changed -= value; } }

        [TGTExported]
        public bool LED2
        {
            get { return TeachBox.get_led(1); }
            set
            {
                if (TeachBox.IsInitialized && LED2 != value)
                {
                    TeachBox.set_led(1, value);
                    if (onLED2Changed != null)
                        onLED2Changed.Invoke(this, EventArgs.Empty);
                    InvokeVarChanged("LED2", value);
                }
            }
        }
        public event EventHandler LED2Changed { add { onLED2Changed += value; } remove { onLED2Changed -= value; } }

        [TGTExported]
        public bool LED3
        {
            get { return TeachBox.get_led(2); }
            set
            {
                if (TeachBox.IsInitialized && LED3 != value)
                {
                    TeachBox.set_led(2, value);
                    if (onLED3Changed != null)
                        onLED3Changed.Invoke(this, EventArgs.Empty);
                    InvokeVarChanged("LED3", value);
                }
            }
        }
        public event EventHandler LED3Changed { add { onLED3Changed += value; } remove { onLED3Changed -= value; } }

        [TGTExported]
        public bool LED4
        {
            get { return TeachBox.get_led(3); }
            set
            {
                if (TeachBox.IsInitialized && LED4 != value)
                {
                    TeachBox.set_led(3, value);
                    if (onLED4Changed != null)
                        onLED4Changed.Invoke(this, EventArgs.Empty);
                    InvokeVarChanged("LED4", value);
                }
            }
        }
        public event EventHandler LED4Changed { add { onLED4Changed += value; } remove { onLED4Changed -= value; } }
        #endregion

        #region PageManager/KeyPad:

        /// <summary>
        /// Reads the selected page's ID, or an empty string when none is selected. Null or empty
        /// writes are ignored; other names go to SelectByName.
        /// </summary>
        [TGTExported]
        public string CURRENTPAGE
        {
            get
            {
                return m_PageManager.SelectedPage == null ? String.Empty : m_PageManager.SelectedPage.PageID;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                    m_PageManager.SelectByName(value);
            }
        }
        public event EventHandler CURRENTPAGEChanged { add { onCURRENTPAGEChanged += value; } remove { onCURRENTPAGEChanged -= value; } }

        [TGTExported]
        public bool KEYPADOPENED { get { return m_PageManager.IsKeypadOpened; } }
        public event System.EventHandler KEYPADOPENEDChanged { add { m_PageManager.IsKeypadOpenedChanged += value; } remove { m_PageManager.IsKeypadOpenedChanged -= value; } }

        /// <summary>
        /// SetIdlePopup always takes name, time and mode together, so each idle-popup setter passes
        /// the other two current values unchanged. These setters raise only their own event and do
        /// not call InvokeVarChanged.
        /// </summary>
        [TGTExported]
        public string IDLEPOPUP
        {
            get { return m_PageManager.IdlePopupName; }
            set
            {
                if (value != m_PageManager.IdlePopupName)
                {
                    m_PageManager.SetIdlePopup(value, m_PageManager.IdlePopupTimeMilliseconds, m_PageManager.IdlePopupMode);
                    if (onIDLEPOPUPChanged != null)
                        onIDLEPOPUPChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler IDLEPOPUPChanged { add { onIDLEPOPUPChanged += value; } remove { onIDLEPOPUPChanged -= value; } }

        /// <summary>
        /// Exposed in seconds but stored in milliseconds: writing 30 stores 30000. Reading uses
        /// integer division, so 2500 ms reads back as 2.
        /// </summary>
        [TGTExported]
        public int IDLEPOPUP_TIME
        {
            get { return m_PageManager.IdlePopupTimeMilliseconds / 1000; }
            set
            {
                int ms = value * 1000;
                if (m_PageManager.IdlePopupTimeMilliseconds != ms)
                {
                    m_PageManager.SetIdlePopup(m_PageManager.IdlePopupName, ms, m_PageManager.IdlePopupMode);
                    if (onIDLEPOPUP_TIMEChanged != null)
                        onIDLEPOPUP_TIMEChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler IDLEPOPUP_TIMEChanged { add { onIDLEPOPUP_TIMEChanged += value; } remove { onIDLEPOPUP_TIMEChanged -= value; } }

        [TGTExported]
        public string IDLEPOPUP_MODE
        {
            get { return m_PageManager.IdlePopupMode; }
            set
            {
                if (m_PageManager.IdlePopupMode != value)
                {
                    m_PageManager.SetIdlePopup(m_PageManager.IdlePopupName, m_PageManager.IdlePopupTimeMilliseconds, value);
                    if (onIDLEPOPUP_MODEChanged != null)
                        onIDLEPOPUP_MODEChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler IDLEPOPUP_MODEChanged { add { onIDLEPOPUP_MODEChanged += value; } remove { onIDLEPOPUP_MODEChanged -= value; } }

        #endregion

        #region MC Error/Program/AxisData:

        /// <summary>
        /// Plain stored values: a setter stores the value and raises its event only when the value
        /// changes. String comparison is by content, so assigning an equal string raises nothing.
        /// </summary>
        [TGTExported]
        public String mcCMD_ERROR_MESSAGE
        {
            get { return this._mcCMD_ERROR_MESSAGE; }
            set
            {
                if (_mcCMD_ERROR_MESSAGE != value)
                {
                    _mcCMD_ERROR_MESSAGE = value;
                    if (onmcCMD_ERROR_MESSAGEChanged != null)
                        onmcCMD_ERROR_MESSAGEChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcCMD_ERROR_MESSAGEChanged { add { onmcCMD_ERROR_MESSAGEChanged += value; } remove { onmcCMD_ERROR_MESSAGEChanged -= value; } }

        [TGTExported]
        public bool mcCMD_ERROR_CONTINUE
        {
            get { return this._mcCMD_ERROR_CONTINUE; }
            set
            {
                // Note: no change event is raised here.
                this._mcCMD_ERROR_CONTINUE = value;
            }
        }

        /// <summary>
        /// Same change-only pattern as mcCMD_ERROR_MESSAGE, for the raw message text.
        /// </summary>
        [TGTExported]
        public String mcRAW_MESSAGE
        {
            get { return this._mcRAW_MESSAGE; }
            set
            {
                if (_mcRAW_MESSAGE != value)
                {
                    _mcRAW_MESSAGE = value;
                    if (onmcRAW_MESSAGEChanged != null)
                        onmcRAW_MESSAGEChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcRAW_MESSAGEChanged { add { onmcRAW_MESSAGEChanged += value; } remove { onmcRAW_MESSAGEChanged -= value; } }

        [TGTExported]
        public String mcPROGRAM
        {
            get { return this._mcPROGRAM; }
            set
            {
                if (_mcPROGRAM != value)
                {
                    _mcPROGRAM = value;
                    if (onmcPROGRAMChanged != null)
                        onmcPROGRAMChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcPROGRAMChanged { add { onmcPROGRAMChanged += value; } remove { onmcPROGRAMChanged -= value; } }

        /// <summary>
        /// Integer field with the same change-only event pattern as the string fields above.
        /// </summary>
        [TGTExported]
        public int mcPROCESS
        {
            get { return this._mcPROCESS; }
            set
            {
                if (_mcPROCESS != value)
                {
                    _mcPROCESS = value;
                    if (onmcPROCESSChanged != null)
                        onmcPROCESSChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcPROCESSChanged { add { onmcPROCESSChanged += value; } remove { onmcPROCESSChanged -= value; } }


        [TGTExported]
        public String mcPROGRAM_STATE
        {
            get { return this._mcPROGRAM_STATE; }
            set
            {
                if (_mcPROGRAM_STATE != value)
                {
                    _mcPROGRAM_STATE = value;
                    if (onmcPROGRAM_STATEChanged != null)
                        onmcPROGRAM_STATEChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcPROGRAM_STATEChanged { add { onmcPROGRAM_STATEChanged += value; } remove { onmcPROGRAM_STATEChanged -= value; } }

        /// <summary>
        /// Same change-only pattern. Assigning the current line number again raises no event.
        /// </summary>
        [TGTExported]
        public int mcPROGRAM_LINE
        {
            get { return this._mcPROGRAM_LINE; }
            set
            {
                if (_mcPROGRAM_LINE != value)
                {
                    _mcPROGRAM_LINE = value;
                    if (onmcPROGRAM_LINEChanged != null)
                        onmcPROGRAM_LINEChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcPROGRAM_LINEChanged { add { onmcPROGRAM_LINEChanged += value; } remove { onmcPROGRAM_LINEChanged -= value; } }

        [TGTExported]
        public String mcPROGRAM_ERROR
        {
            get { return _mcPROGRAM_ERROR; }
            set
            {
                if (_mcPROGRAM_ERROR != value)
                {
                    _mcPROGRAM_ERROR = value;
                    if (onmcPROGRAM_ERRORChanged != null)
                        onmcPROGRAM_ERRORChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcPROGRAM_ERRORChanged { add { onmcPROGRAM_ERRORChanged += value; } remove { onmcPROGRAM_ERRORChanged -= value; } }

        /// <summary>
        /// Same change-only pattern for the compiled flag; writing the current value raises
        /// nothing.
        /// </summary>
        [TGTExported]
        public bool mcPROGRAM_COMPILED
        {
            get { return _mcPROGRAM_COMPILED; }
            set
            {
                if (_mcPROGRAM_COMPILED != value)
                {
                    _mcPROGRAM_COMPILED = value;
                    if (onmcPROGRAM_COMPILEDChanged != null)
                        onmcPROGRAM_COMPILEDChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcPROGRAM_COMPILEDChanged { add { onmcPROGRAM_COMPILEDChanged += value; } remove { onmcPROGRAM_COMPILEDChanged -= value; } }

        #endregion

        #region TGI Specific and MC IP Address
        /// <summary>
        /// Null is treated as an empty string. The new value is compared with the trimmed stored
        /// address, so an address that differs only by surrounding spaces counts as unchanged. The
        /// value must also pass ValidateAddress before anything is changed.
        /// </summary>
        [TGTExported]
        public string MC_ADDRESS
        {
            get { return m_Config.MCAddress; }
            set
            {
                string ip = value ?? string.Empty;
                if (m_Config.MCAddress.Trim() != ip && JalvadorEngineConfig.ValidateAddress(ip))
                {
                    // Config and the client's remote address are updated together before the
                    // event, so handlers see the new address in both places.
                    m_Config.MCAddress =
                        m_TECPClient.m_RemoteIPAddress = ip;

                    if (onMC_ADDRESSChanged != null)
                        onMC_ADDRESSChanged.Invoke(this, EventArgs.Empty);
                    
                    String file = System.IO.Path.GetFileName(m_Config.ConfigFilename);
                    // A reconnection is queued only when the MCAddress entry in the config file
                    // was rewritten, no shutdown has been requested and the client is not already
                    // reconnecting.
                    if (JalvadorEngineConfig.ReplaceExistingValue(m_Config.ConfigFilename, "MCAddress", ip))
                        if (!m_WorkQueue.ShutdownRequested && !m_TECPClient.IsReconnecting)
                            m_WorkQueue.scheduleWorkItem(new StringParamHMIWorkQueueItem(HandleReconnection,
                                                                String.Format("MC_ADDRESS changed to {0}", m_Config.MCAddress),
                                                                String.Format("MC_ADDRESS changed to {0}", m_Config.MCAddress)));
                }
            }
        }
        public event EventHandler MC_ADDRESSChanged { add { onMC_ADDRESSChanged += value; } remove { onMC_ADDRESSChanged -= value; } }

        /// <summary>
        /// Milliseconds since system start from Environment.TickCount. The value wraps to negative
        /// after about 24.9 days of uptime.
        /// </summary>
        [TGTExported]
        public int TICKCOUNT { get { return System.Environment.TickCount; } }

        /// <summary>
        /// Read-only; comes directly from the config's USBMounted value.
        /// </summary>
        [TGTExported]
        public bool USB_MOUNTED { get { return m_Config.USBMounted; } }

        #endregion

        /// <summary>
        /// The robot index, table offset, type and axis values below are plain integer fields, each
        /// raising its own event only when the value changes.
        /// </summary>
        [TGTExported]
        public int mcROBOT_INDEX
        {
            get { return _mcROBOT_INDEX; }
            set
            {
                if (_mcROBOT_INDEX != value)
                {
                    _mcROBOT_INDEX = value;
                    if (onmcROBOT_INDEXChanged != null)
                        onmcROBOT_INDEXChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_INDEXChanged { add { onmcROBOT_INDEXChanged += value; } remove { onmcROBOT_INDEXChanged -= value; } }

        [TGTExported]
        public int mcROBOT_TABLE_OFFSET
        {
            get { return _mcROBOT_TABLE_OFFSET; }
            set
            {
                if (_mcROBOT_TABLE_OFFSET != value)
                {
                    _mcROBOT_TABLE_OFFSET = value;
                    if (onmcROBOT_TABLE_OFFSETChanged != null)
                        onmcROBOT_TABLE_OFFSETChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_TABLE_OFFSETChanged { add { onmcROBOT_TABLE_OFFSETChanged += value; } remove { onmcROBOT_TABLE_OFFSETChanged -= value; } }

        [TGTExported]
        public int mcROBOT_TYPE
        {
            get { return _mcROBOT_TYPE; }
            set
            {
                if (_mcROBOT_TYPE != value)
                {
                    _mcROBOT_TYPE = value;
                    if (onmcROBOT_TYPEChanged != null)
                        onmcROBOT_TYPEChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_TYPEChanged { add { onmcROBOT_TYPEChanged += value; } remove { onmcROBOT_TYPEChanged -= value; } }

        [TGTExported]
        public int mcROBOT_AXIS1
        {
            get { return _mcROBOT_AXIS1; }
            set
            {
                if (_mcROBOT_AXIS1 != value)
                {
                    _mcROBOT_AXIS1 = value;
                    if (onmcROBOT_AXIS1Changed != null)
                        onmcROBOT_AXIS1Changed.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_AXIS1Changed { add { onmcROBOT_AXIS1Changed += value; } remove { onmcROBOT_AXIS1Changed -= value; } }

        /// <summary>
        /// Same change-only storage as mcROBOT_AXIS1.
        /// </summary>
        [TGTExported]
        public int mcROBOT_AXIS2
        {
            get { return _mcROBOT_AXIS2; }
            set
            {
                if (_mcROBOT_AXIS2 != value)
                {
                    _mcROBOT_AXIS2 = value;
                    if (onmcROBOT_AXIS2Changed != null)
                        onmcROBOT_AXIS2Changed.Invoke(this, EventArgs.Empty);
                }
            }
        }


        #endregion
    }
}
