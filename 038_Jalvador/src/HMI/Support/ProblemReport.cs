/*
 * Shows a "!" button beside each control whose metadata has problem messages, plus a drop-down
 * panel listing them, all parented to the page manager so they sit above the page. Setting Manager
 * wires the manager's ControlAdded/ControlRemoved and each control's VisibleChanged, then walks
 * the control tree telling each ControlMetadata whether its report may show; the feature is
 * enabled exactly while a manager is set. Each ControlReport owns the button, panel and list for
 * one control, builds them lazily when a message arrives, and follows the control's moves through
 * a WM_WINDOWPOSCHANGING hook. AddMsg formats a message and routes it to the target's metadata,
 * falling back to the manager's.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMIClient.Inspector;

using WINF = System.Windows.Forms;

namespace Jalvador.HMI.Support
{
	/*
	 * used to display alert buttons on controls that have recorded problems.
	 */ 
	static class ProblemReport
	{
		/// <summary>
		/// Report buttons carry this exact string instance in Tag, and the handlers below compare
		/// by reference to tell them apart from page controls.
		/// </summary>
		private const string ProblemReport_ButtonID = "PRBtn{0B4E4689-9F3B-4e0d-A608-E06C317CB415}"; // any unique and constant value is ok, but careful not to clash with values that framework will give the Tag property!
		private const int btnWidth = 24;
		private const int btnHeight = 24;
		private const int headerHeight = 24;
		private const int minPanelWidth = 170;

		/// <summary>
		/// BkgColor paints the "!" button and the list panel; BtnBkgColor paints the panel's hide
		/// and clear buttons.
		/// </summary>
		internal static Color BkgColor = Color.Yellow;
		internal static Color BtnBkgColor = Color.Gold;

		private static PageManager s_PageManager;

		/// <summary>
		/// Acts only when the manager actually changes; Enabled is then computed from the new
		/// value, so a non-null manager gets its handlers wired and the reports of its existing
		/// controls shown.
		/// </summary>
		public static PageManager Manager {
			set {
				if (value != s_PageManager) {
					s_PageManager = value;
					Enable(Enabled);
				}
			}
		}

		static bool Enabled {
			get { return s_PageManager != null; }
		}


		/// <summary>
		/// Handlers are removed before being optionally re-added, so repeated calls never subscribe
		/// twice; then each control from Utilities.GetControlList gets its visibility hook and
		/// report state set to match enable.
		/// </summary>
		static void Enable(bool enable)
		{
			if (s_PageManager != null) {
				s_PageManager.ControlAdded -= new WINF.ControlEventHandler(OnControlAdded);
				s_PageManager.ControlRemoved -= new WINF.ControlEventHandler(OnControlRemoved);

				if (enable) {
					s_PageManager.ControlAdded += new WINF.ControlEventHandler(OnControlAdded);
					s_PageManager.ControlRemoved += new WINF.ControlEventHandler(OnControlRemoved);
				}

				foreach (WINF.Control c in Utilities.GetControlList(s_PageManager)) {
					SubscribeToVisibilityChange(c, enable);
					DisplayUIForControl(c, enable);
				}
			}
		}

		/// <summary>
		/// Removing before adding keeps one subscription per control; the recursion covers all
		/// descendants so nested controls also refresh their reports when shown or hidden.
		/// </summary>
		static void SubscribeToVisibilityChange(WINF.Control c, bool sbscribe)
		{
			c.VisibleChanged -= _OnControlVisibleChanged;
			if (sbscribe) {
				c.VisibleChanged += _OnControlVisibleChanged;
			}

			foreach (WINF.Control child in c.Controls) {
				SubscribeToVisibilityChange(child, sbscribe);
			}
		}

		static void OnControlAdded(object sender, WINF.ControlEventArgs e)
		{
			WINF.Control c = e.Control;
			// Report buttons are themselves added to the manager, so they are skipped here and
			// never treated as page content.
			if (!object.ReferenceEquals(c.Tag, ProblemReport_ButtonID)) {
				SubscribeToVisibilityChange(c, Enabled);
				DisplayUIForControl(c, Enabled);
			}
		}

		static void OnControlRemoved(object sender, WINF.ControlEventArgs e)
		{
			WINF.Control c = e.Control;
			// A removed control loses its visibility hook and its report UI is hidden, whatever
			// the enabled state.
			if (!object.ReferenceEquals(c.Tag, ProblemReport_ButtonID)) {
				SubscribeToVisibilityChange(c, false);
				DisplayUIForControl(c, false);
			}
		}

		static void DisplayUIForControl(WINF.Control c, bool show)
		{
			ControlMetadata cmd = ControlMetadata.GetMetadata(c);
			if (cmd != null) {
				// A report shows only when requested, the feature is enabled and the control is
				// visible; in WinForms Visible is false when any parent is hidden, so children
				// inside a hidden container stay hidden even though the same show flag is passed
				// down.
				cmd.ShowProblemReport(show && Enabled && c.Visible);
			}

			foreach (WINF.Control child in c.Controls) {
				DisplayUIForControl(child, show);
			}
		}

		static void OnControlVisibleChanged(object sender, EventArgs e)
		{
			WINF.Control c = (WINF.Control)sender;
			// A visibility change re-evaluates the report of the control and its whole subtree.
			DisplayUIForControl(c, c.Visible);
		}

		/// <summary>
		/// One shared delegate instance is used for every subscribe and unsubscribe.
		/// </summary>
		static EventHandler _OnControlVisibleChanged = new EventHandler(OnControlVisibleChanged);

		internal class Btn : WINF.Button
		{
			public Btn()
			{
				Text = "!";
				BackColor = ProblemReport.BkgColor;
				// The tag marks the button for the Tag checks in the page handlers and in
				// PositionProblemBtn.
				Tag = ProblemReport_ButtonID;
			}
		}

		/// <summary>
		/// Per-control report; m_ctrl must be set through AttachTo before AddMsg or any UI call,
		/// since they dereference it.
		/// </summary>
		public class ControlReport
		{
			Btn m_Btn;

			WINF.Panel m_Panel                     = null;
			WINF.ListBox m_ListCtrl                = null;
			const int WM_WINDOWPOSCHANGING         = 0x0046;
			private WINF.Control m_ctrl;
			private WINF.ToolTip _toolTip;
			private bool _isInOnControlToolTipPopup;
			private Action _CreateUI_Delegate;

			public bool UIVisible {
				set {
					// Showing builds UI only when there is at least one message; hiding tears down
					// both button and panel.
					if (value) {
						if (m_Messages.Count > 0) {
							CreateUI();
						}
					} else {
						DestroyUI();
					}
				}
			}
			

			/// <summary>
			/// Distinct messages, since AddMsg rejects ordinal duplicates; the list is also the
			/// list box's DataSource, so indexes in the list box map straight onto it.
			/// </summary>
			List<string> m_Messages = new List<string>(8);

			public ControlReport()
			{
				// Cached delegate so CreateUI can marshal itself onto the manager's UI thread.
				_CreateUI_Delegate = CreateUI;
				_toolTip = new WINF.ToolTip();
				_toolTip.Popup += OnToolTipPopup;
			}


			void OnToolTipPopup(object sender, WINF.PopupEventArgs e)
			{
				// Guard against handling a nested Popup while SetToolTip is changing the tip text
				// from inside this handler.
				if (_isInOnControlToolTipPopup) {
					return;
				}
				try {
					_isInOnControlToolTipPopup = true;
					WINF.ListBox lb = e.AssociatedControl as WINF.ListBox;
					if (lb != null) {
						// IndexFromPoint gives -1 when the mouse is not over an item, in which
						// case the tip text is left as is.
						int i = lb.IndexFromPoint(lb.PointToClient(WINF.Control.MousePosition));
						if (i >= 0) {
							WINF.ToolTip tt = sender as WINF.ToolTip;
							if (tt != null) {
								tt.ToolTipTitle = m_ctrl.Name;
								tt.SetToolTip(e.AssociatedControl, m_Messages[i]);
							}
						}
						return;
					} 
					
					// For a report button the tip lists every message, one per line, titled with
					// the control's name.
					if (Object.ReferenceEquals(e.AssociatedControl.Tag, ProblemReport_ButtonID)) {
						WINF.ToolTip tt = sender as WINF.ToolTip;
						if (tt != null) {
							tt.ToolTipTitle = m_ctrl.Name;
							tt.SetToolTip(e.AssociatedControl, ToMultilineString());
						}
						
					}

				} finally {
					_isInOnControlToolTipPopup = false;
				}
			}

			void CreateUI()
			{
				// The button is built at most once; a call from another thread re-runs CreateUI
				// synchronously on the manager's thread and returns, so s_PageManager must be set
				// here.
				if (m_Btn == null) {
					WINF.Control c = m_ctrl;
					if (c != null) {
						if (s_PageManager.InvokeRequired) {
							s_PageManager.Invoke(_CreateUI_Delegate);
							return;
						}

						m_Btn = new Btn();
						m_Btn.Size = new Size(btnWidth, btnHeight);
						m_Btn.Click += OnShowList_Click;

						_toolTip.SetToolTip(m_Btn, "Errors");

						UpdatePosition();
					}
				}
			}

			void UpdatePosition()
			{
				if (m_Btn != null && m_ctrl.Parent != null) {
					// Location is relative to the parent, so it goes through the parent to reach
					// screen coordinates.
					Point p = m_ctrl.Parent.PointToScreen(m_ctrl.Location);
					UpdatePosition(new Rectangle(p, m_ctrl.Size));
				}
			}

			/// <summary>
			/// Centres the button on the control's top-right corner: for a control at screen
			/// (100,50) sized 80x30 and a 24x24 button, r starts at (168,38); it is then converted
			/// to manager client coordinates and clamped inside the client area.
			/// </summary>
			private void UpdatePosition(Rectangle ctrlScreenRect)
			{
				if (m_Btn != null && m_ctrl.Parent != null) {
					Rectangle r = new Rectangle();
					r.X = ctrlScreenRect.X + ctrlScreenRect.Width - m_Btn.Size.Width / 2;
					r.Y = ctrlScreenRect.Y - m_Btn.Size.Height / 2;
					r.Size = m_Btn.Size;
					r = s_PageManager.RectangleToClient(r);
					m_Btn.Bounds = BringInside(r, s_PageManager.ClientRectangle);
					if (m_Btn.Parent != s_PageManager) {
						AddProblemBtnUI(m_Btn);
					}
					// Index 0 is the top of the z-order, keeping the button above page controls.
					s_PageManager.Controls.SetChildIndex(m_Btn, 0);
				}
			}

			internal void AddProblemBtnUI(WINF.Button btn)
			{
				if (btn.Parent != s_PageManager) {
					s_PageManager.Controls.Add(btn);
				}
				// Moves the button off any other report button it would overlap, starting with a
				// downward shift.
				PositionProblemBtn(btn, btn.Bounds, 1);
				s_PageManager.Controls.SetChildIndex(btn, 0);				
			}

			/// <summary>
			/// With moveY 1, the first other report button whose vertical span overlaps or touches
			/// r and whose X is within 3 px pushes r to one pixel below it; e.g. o spanning Y 38 to
			/// 62 moves r to Y 63. The scan stops at that shift if it fits the client area;
			/// otherwise the recursive call's moveY has magnitude 2, so the scan is skipped and the
			/// original pos is kept.
			/// </summary>
			void PositionProblemBtn(WINF.Button btn, Rectangle pos, int moveY)
			{
				Rectangle r = pos;
				if (Math.Abs(moveY) < 2) {
					Rectangle clientRect = s_PageManager.ClientRectangle;
					foreach (WINF.Control c in s_PageManager.Controls) {
						if (c == btn) {
							continue;
						}
						if (object.ReferenceEquals(c.Tag,ProblemReport_ButtonID)) {
							Rectangle o = c.Bounds;	
							if (((r.Y >= o.Y || r.Bottom >= o.Y) && (r.Bottom <= o.Bottom || r.Y <= o.Bottom)) && Math.Abs(r.X - o.X) < 3) {
								if (moveY > 0) {
									r.Y = o.Bottom + 1;
									if (r.Bottom <= clientRect.Bottom) {
										break;
									}
									PositionProblemBtn(btn, pos, -moveY - 1);
									return;
								} else {
									r.Y = o.Top - o.Height;
									if (r.Y >= clientRect.Y) {
										break;
									}
									PositionProblemBtn(btn, pos, -moveY + 1);
									return;
								}
							}
						}
					}
				}

				btn.Bounds = r;
			}

			/// <summary>
			/// Detaches and disposes the control, ignoring ObjectDisposedException from one already
			/// disposed, then nulls the caller's field so later null checks see no UI.
			/// </summary>
			static void DestroyControl<T>(ref T c) where T : WINF.Control
			{
				if (c != null) {
					try {
						WINF.Control p = c.Parent;
						if (p != null) {
							p.Controls.Remove(c);
						}
						c.Dispose();
					} catch (ObjectDisposedException) {
					}
					c = default(T);
				}
			}

			void DestroyUI()
			{
				// Panel goes first, then the button.
				CloseListPanel();
				DestroyControl(ref m_Btn);
			}

			void CloseListPanel()
			{
				if (m_Panel != null) {
					m_Panel.Visible = false;
					DestroyControl(ref m_ListCtrl);
					DestroyControl(ref m_Panel);
				}
			}

			/// <summary>
			/// Header width is the label's default width plus the measured name width plus 4; the
			/// panel is that plus room for two 24 px buttons, at least 170 wide, and always 170
			/// high. E.g. a header of 150 gives a panel 198 wide.
			/// </summary>
			void OpenListPanel(WINF.Control targetControl)
			{
				if (m_Panel == null) {
					m_Panel = new WINF.Panel();
					m_Panel.BackColor = BkgColor;

					WINF.Label lb = new WINF.Label() { Height = btnHeight - 1, TextAlign = ContentAlignment.MiddleLeft, Anchor = WINF.AnchorStyles.Left | WINF.AnchorStyles.Right | WINF.AnchorStyles.Top };
					int headerWidth = lb.Width;
					using (Graphics g = lb.CreateGraphics()) {
						headerWidth += (int)Math.Ceiling(TextRenderHelper.MeasureText(g, targetControl.Name, lb.Font).Width) + 4;
					}
					lb.Width = headerWidth;
					lb.Text = targetControl.Name;

					int panelW = Math.Max(headerWidth + (2 * btnWidth), minPanelWidth);
					Size panelSize = new Size(panelW, minPanelWidth);
					m_Panel.Size = panelSize;

					m_ListCtrl = new WINF.ListBox();
					m_ListCtrl.DoubleClick += OnListItemDoubleClick;
					m_ListCtrl.IntegralHeight = false;
					m_ListCtrl.HorizontalScrollbar = true;
					// The list sits below the 24 px header row with a 1 px inset at the sides; at
					// height 170 it starts at Y 23 and is 146 high.
					m_ListCtrl.Bounds = new Rectangle(1, btnHeight - 1, panelSize.Width - 2, panelSize.Height - btnHeight);
					m_ListCtrl.DataSource = m_Messages;

					m_Panel.Controls.Add(m_ListCtrl);

					_toolTip.SetToolTip(lb, targetControl.Name);
					_toolTip.SetToolTip(m_ListCtrl, "Error list");
					m_Panel.Controls.Add(lb);

					WINF.Button hideBtn = new WINF.Button() { BackColor = BtnBkgColor, Size = new Size(btnWidth, btnHeight), Location = new Point(panelSize.Width - btnWidth, 0), Text = "X" };
					_toolTip.SetToolTip(hideBtn, "Hide");
					// Hiding with no messages left removes the "!" button too; otherwise only the
					// panel closes.
					hideBtn.Click += (s, e) => {
						if (m_Messages.Count == 0) {
							DestroyUI();
						} else {
							CloseListPanel();
						}
					};

					WINF.Button clearBtn = new WINF.Button() { BackColor = BtnBkgColor, Size = new Size(btnWidth, btnHeight), Location = new Point(panelSize.Width - (btnWidth*2), 0), Text = "C" };
					_toolTip.SetToolTip(clearBtn, "Clear and hide");
					clearBtn.Click += (s, e) => { ClearReport(); };

					m_Panel.Controls.Add(hideBtn);
					m_Panel.Controls.Add(clearBtn);

					WINF.Control c = s_PageManager;
					Rectangle r = m_Panel.Bounds;

					// For a Page the panel drops below the "!" button, which exists because this
					// is reached only from that button's click; for other controls it goes under
					// the control's bottom-left corner, converted parent to screen to manager
					// client.
					if (targetControl is Page) {
						r.Location = new Point(m_Btn.Left, m_Btn.Bottom + 1);
					} else {
						Point p = new Point(targetControl.Left, targetControl.Bottom + 1);
						if (targetControl.Parent != null) {
							p = targetControl.Parent.PointToScreen(p);
						}
						r.Location = c.PointToClient(p);
					}

					m_Panel.Bounds = BringInside(r, c.ClientRectangle);
					c.Controls.Add(m_Panel);
					c.Controls.SetChildIndex(m_Panel, 0);
				}

			}

			/// <summary>
			/// Pushes the rectangle left and up until it fits, then clamps the origin. E.g. a
			/// 198x170 rect at (900,10) in a 1000x700 area ends at X 802; a rect larger than the
			/// area keeps its left and top edges at the area's origin.
			/// </summary>
			Rectangle BringInside(Rectangle rect, Rectangle constrainArea)
			{
				// adjust the position of the panel in case it would slide out of screen
				if (rect.Right > constrainArea.Right) {
					rect.X -= rect.Right - constrainArea.Right;
				}
				if (rect.Bottom > constrainArea.Bottom) {
					rect.Y -= rect.Bottom - constrainArea.Bottom;
				}
				if (rect.X < constrainArea.X) {
					rect.X = constrainArea.X;
				}
				if (rect.Y < constrainArea.Y) {
					rect.Y = constrainArea.Y;
				}

				return rect;
			}

			void OnShowList_Click(object sender, EventArgs e)
			{
				WINF.Control c = m_ctrl;
				// The list box exists exactly while the panel is open, so it serves as the toggle
				// state.
				if (m_ListCtrl == null) {
					if (c != null) {
						OpenListPanel(c);
					}
				} else {
					CloseListPanel();
				}
			}

			void OnListItemDoubleClick(object sender, EventArgs e)
			{
				WINF.ListBox lb = sender as WINF.ListBox;
				if (lb != null) {
					Point p = lb.PointToClient(WINF.Control.MousePosition);
					int i = lb.IndexFromPoint(p);
					// Double-clicking an item shows its full message as a tooltip, titled with the
					// control's name.
					if (i != -1) {
						WINF.ToolTip tt = _toolTip;
						if (tt != null) {
							tt.ToolTipTitle = m_ctrl.Name;
							tt.Show(m_Messages[i], lb);
						}
					}
				}
			}

			/// <summary>
			/// Add a message to the report
			/// </summary>
			/// <param name="msg">the message to add</param>
			/// <returns>True if message successfully added, false if the message was already present</returns>
			public bool AddMsg(string msg)
			{
				// Linear ordinal scan, so messages differing only in case are both kept.
				foreach (string m in m_Messages) {
					if (String.CompareOrdinal(m, msg) == 0) {
						return false;
					}
				}

				m_Messages.Add(msg);
				// UI is created only while enabled and the control is visible; otherwise the
				// message waits until a later visibility change or a move builds the UI.
				if (Enabled && m_ctrl.Visible) {
					CreateUI();
				}

				return true;
			}

			/// <summary>
			/// Attach this report to a control, by hooking to several events that will trigger 
			/// the display of the UI for this report.
			/// </summary>
			/// <param name="control"></param>
			internal void AttachTo(WINF.Control control)
			{
				m_ctrl = control;
				// A call from another thread re-invokes itself on the control's thread with the
				// same control, so the hook is always installed on the UI thread.
				if (m_ctrl.InvokeRequired) {
					AttachDelegate del = new AttachDelegate(AttachTo);
					m_ctrl.Invoke(del, new object[] { m_ctrl });
					return;
				}

				// only need hook to WM_WINDOWPOSCHANGING to be able to adjust the
				// position of the report UI in real time when the control moves
				WndProcHook.HookWndProc(m_ctrl, WndProcCallback_PosChanged, WM_WINDOWPOSCHANGING);
			}

			private delegate void AttachDelegate(WINF.Control c);

			/// <summary>
			/// Detach from the given control, no longer listening to events fired by the control
			/// </summary>
			/// <param name="control"></param>
			internal void DetachFrom(WINF.Control control)
			{
				m_ctrl = control;
				if (m_ctrl.InvokeRequired) {
					AttachDelegate del = new AttachDelegate(DetachFrom);
					m_ctrl.Invoke(del, new object[] { m_ctrl });
					return;
				}

				// Removes the position hook the same way, switching to the control's thread when
				// needed.
				WndProcHook.UnhookWndProc(m_ctrl, WM_WINDOWPOSCHANGING);
			}

			int WndProcCallback_PosChanged(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
			{
				if (msg == WM_WINDOWPOSCHANGING) {
					// lParam points to the WINDOWPOS being applied, read here as Win32.WindowPos.
					Win32.WindowPos pos = (Win32.WindowPos)Marshal.PtrToStructure(new IntPtr(lParam), typeof(Win32.WindowPos));
					// Hide requests and changes that keep the position are ignored.
					if ((pos.flags & (Win32.SetWindowPosFlags.HideWindow | Win32.SetWindowPosFlags.IgnoreMove)) == 0) {
						// destination position specified in pos becomes valid, including position, size and z-order
						// for client controls, those vars are expressed relative to their parent
						// for toplevel windows they are screen relative
						Rectangle rect = new Rectangle(pos.x, pos.y, pos.cx, pos.cy);

						// check if is move or resize
						if ((pos.flags & Win32.SetWindowPosFlags.IgnoreResize) != 0) {
							// When the size is not changing, pos.cx and pos.cy are not meaningful,
							// so the control's current size is used.
							rect.Size = m_ctrl.Size;
						}

						if (m_ctrl.Parent != null) {
							rect = m_ctrl.Parent.RectangleToScreen(rect);
						}

						if (m_Btn != null) { // no need to recreate ui, just adjust the locations
							UpdatePosition(rect);
						} else {
							if (Enabled && m_Messages.Count > 0) {
								// A move also builds missing UI once messages exist and the
								// feature is enabled.
								CreateUI();
							}
						}
					}
				}

				handled = false;
				return 0;
			}

			/// <summary>
			/// Joins messages with CRLF and no trailing separator; an empty list gives an empty
			/// string.
			/// </summary>
			internal string ToMultilineString()
			{
				int strLength     = 0;
				int segmentsCount = 0;

				foreach (var message in m_Messages) {
					strLength = message.Length + 2; // account for the extra new line chars we add between items
					segmentsCount++;
				}

				StringBuilder builder = new StringBuilder(strLength);
				
				int i = 0;
				foreach (var message in m_Messages) {
					builder.Append(message);
					if (++i < m_Messages.Count) {
						builder.Append("\r\n");
					}
				}
				
				return builder.ToString();
			}

			public void ClearReport()
			{
				// The DataSource is detached before clearing and re-attached afterwards so the
				// bound list box reloads from the now empty list; the UI is then destroyed.
				if (m_ListCtrl != null) {
					m_ListCtrl.SelectedIndex = -1;
					m_ListCtrl.DataSource = null;
					m_Messages.Clear();
					m_ListCtrl.DataSource = m_Messages;
				} else {
					m_Messages.Clear();
				}
				DestroyUI();
			}

			/// <summary>
			/// Returns the live list, not a copy.
			/// </summary>
			public List<string> spyMessages {
				get { return m_Messages; }
			}
		}


		/// <summary>
		/// Log the problem message and add it to the report of the target
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public static void AddMsgAndLog(object target, string format, params object[] args)
		{
			// Logging happens regardless of the enabled state; only the report step depends on it.
			TelteRix.WriteLine(format, args);
			AddMsg(target, format, args);
		}

		public static void AddMsg(object target, string format, params object[] args)
		{
			if (Enabled) {
				// With no args the format is used verbatim, so a text like "Value {x}" is not
				// passed to string.Format.
				string msg = (args == null || args.Length == 0) ? format : string.Format(format, args);

				var subject = FindInstance(target) ?? s_PageManager.Metadata;
				// Locking the metadata serializes concurrent AddProblem calls on the same subject.
				lock (subject) {
					subject.AddProblem(msg);
				}

				InspectorForm.AddExecuteLogMsg("Error: " + msg, LogType.Error);
			}
		}

		/// <summary>
		/// Resolves in order: the object as ComponentMetadata, a control's metadata, a
		/// DataProperty's target control's metadata, else the manager's; a null from GetMetadata is
		/// replaced by the manager's metadata in AddMsg.
		/// </summary>
		static ComponentMetadata FindInstance(object src)
		{
			ComponentMetadata result;

			result = src as ComponentMetadata;
			if (result != null) {
				return result;
			}
			if ((src is WINF.Control)) {				
				return ControlMetadata.GetMetadata(src as WINF.Control);
			}
			if ((src is DataProperty)) {
				DataProperty data = src as DataProperty;
				WINF.Control c = data.m_TargetObject as WINF.Control;
				if (c != null) {
					return ControlMetadata.GetMetadata(c);
				}
			}

			return s_PageManager.Metadata;
		}

		internal static void AssertNoUI()
		{
			if (s_PageManager != null) {
				foreach (WINF.Control c in s_PageManager.Controls) {
					Btn btn = c as Btn;
				}
			}
		}

		
		internal static bool IsBtn(WINF.Control c)
		{
			// Checks the type rather than the Tag.
			return (c as Btn) != null;
		}
	}
}
