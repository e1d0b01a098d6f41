/*
 * A WinForms panel that paints its own bordered, optionally rounded frame and can hand child
 * layout to a grid engine configured by a string. Visibility changes made through its own Visible
 * property raise OnShow or OnHide on it and on visible nested panels before the window state
 * changes. A style provider delegate turns the CustomStyle ID into stored style data, and a set of
 * named events lets outside code check for listeners and raise them through Has_ and Invoke_
 * pairs. In designer mode, Enabled reads and writes the native window state instead of the base
 * property and raises EnabledChanged itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Layout;

using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMI.Support;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Controls {
	public class TVBPanel : Panel, IStylable, IAsyncEventsProvider, ILayoutSupport, IGridCell {
		/// <summary>
		/// Field initializers run before this body, so the Transparent set here replaces the
		/// SystemColors.Control default of ExternalBackColour.
		/// </summary>
		public TVBPanel() {
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			_external_back_colour = Color.Transparent;
		}

		/// <summary>
		/// The grid engine is disposed and cleared before base disposal, whatever the disposing
		/// flag is.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (_gridLayout != null) {
				_gridLayout.Dispose();
				_gridLayout = null;
			}

			base.Dispose(disposing);
		}

		#region Behavior

		private PanelBehavior _behavior;

		/// <summary> Set/get the behaviuor of the panel </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("Set/get the behaviuor of the panel")]
		public virtual PanelBehavior Behavior {
			get {
				return _behavior;
			}
			set {
				if (_behavior != value) {
					// Captures the visibility to restore afterwards, from the native window when a
					// handle is reported and from the Visible flag otherwise.
					bool Vis = (Handle == IntPtr.Zero) ? Visible : Utilities.IsWindowVisible(this);

					// Hiding first means the later Visible = Vis goes through the new setter, so a
					// shown panel gets OnHide and then OnShow around the behavior change.
					if (Visible) {
						Visible = false;
					}

					_behavior = value;

					OnBehaviorChanged(value);

					Visible = Vis;
				}
			}
		}

		protected virtual void OnBehaviorChanged(PanelBehavior value) {
			if (BehaviorChanged != null)
				BehaviorChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raised when Bahavior property changed
		/// </summary>
		[Description("Raised when Bahavior property changed")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public event EventHandler BehaviorChanged;

		#endregion

		#region OnShow, OnHide

		/// <summary>
		/// Hides Control.Visible with new, so only calls made through a TVBPanel-typed reference
		/// reach it; a call through a Control reference changes visibility without OnShow or
		/// OnHide.
		/// </summary>
		public new bool Visible {
			get {
				return base.Visible;
			}
			set {
				// Reentrancy guard: a Visible set made from an OnShow or OnHide handler during
				// this change is ignored.
				if (!_inVisibleChange) {
					try {
						_inVisibleChange = true;
						bool oldVb = (Handle == IntPtr.Zero) ? base.Visible : Utilities.IsWindowVisible(this);

						if (value != oldVb) {
							// With no parent, events always fire; with a hidden parent the
							// visibility still changes but no OnShow or OnHide is raised.
							bool fire = (Parent == null) ? true : Parent.Visible;

							if (fire) {
								// Handlers run before base.Visible changes, so OnHide handlers
								// still see the panel visible and OnShow handlers still see it
								// hidden.
								FireOnShowHideRecursive(this, value);
							}

							base.Visible = value;
						}
					}
					finally {
						_inVisibleChange = false;
					}
				}
			}
		}

		public static void FireOnShowHideRecursive(Control root, bool nextVisibleState) {
			FireOnShowHideRecursiveInternal(root, nextVisibleState, 0);
		}

		/// <summary>
		/// Depth-first with children before their parent: for root containing A containing B, all
		/// TVBPanels, the order is B, A, root. Controls that are not TVBPanels raise nothing but
		/// are still searched.
		/// </summary>
		static void FireOnShowHideRecursiveInternal(Control root, bool nextVisibleState, int deep) {
			foreach (Control item in root.Controls) {
				FireOnShowHideRecursiveInternal(item, nextVisibleState, deep + 1);
			}

			TVBPanel pnl = root as TVBPanel;

			if (pnl == null)
				return;

			bool pnlVb = Utilities.IsWindowVisible(root);

			// Nested panels (deep > 0) that are not currently visible are skipped, while the root
			// always fires.
			if (deep > 0 && !pnlVb) {
				return;
			}

			if (nextVisibleState) {
				if (pnl.OnShow != null)
					pnl.OnShow(pnl, EventArgs.Empty);
			}
			else {
				if (pnl.OnHide != null)
					pnl.OnHide(pnl, EventArgs.Empty);
			}
		}

		public event EventHandler OnShow;

		public event EventHandler OnHide;

		#endregion

		#region ... border ...

		[Category("Appearance")]
		public int BorderThickness {
			get {
				return _borderThickness;
			}
			set {
				if (_borderThickness != value) {
					// Stored as given and passed to the renderer; unlike CornerRadius it is not
					// clamped.
					_borderThickness = value;

					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "ControlDark")]
		public Color BorderColor {
			get {
				return _borderColor;
			}
			set {
				// Invalidates on every set, even when the colour is unchanged.
				_borderColor = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		public int CornerRadius {
			get {
				return _cornerRadius;
			}
			set {
				// Negative values clamp to zero, so -5 is stored as 0, and a repaint happens only
				// if the clamped value differs.
				int r = Math.Max(value, 0);
				if (_cornerRadius != r) {
					_cornerRadius = r;
					Invalidate();
				}
			}
		}

		[DefaultValue(typeof(Color), "Control")]
		[Category("Appearance")]
		public Color ExternalBackColour {
			get { return _external_back_colour; }
			set {
				_external_back_colour = value;
				Invalidate();
			}
		}
		#endregion

		#region ... layout ...

		[Category("Layout")]
		[DefaultValue(null)]
		public string GridLayout {
			get {
				return _grid;
			}
			// Null or empty disposes the engine so LayoutEngine falls back to the base one;
			// otherwise one GridLayout instance is kept and only its parameters are replaced.
			// GridLayoutChanged is raised after the engine is updated.
			set {
				if (_grid != value) {
					_grid = value;

					GridParams gp = GridParams.fromString(_grid);

					if (!string.IsNullOrEmpty(_grid)) {
						if (_gridLayout == null) {
							_gridLayout = new GridLayout(this);
						}

						_gridLayout.SetParams(gp);
					}
					else if (_gridLayout != null) {
						_gridLayout.Dispose();
						_gridLayout = null;
					}

					if (GridLayoutChanged != null)
						GridLayoutChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler GridLayoutChanged;

		/// <summary>
		/// Does nothing when no grid engine exists.
		/// </summary>
		public void InvalidateLayout() {
			if (_gridLayout != null)
				_gridLayout.Invalidate();
		}

		public bool IsPerformingLayout {
			get { return _gridLayout != null && _gridLayout.IsPerformingLayout; }
		}

		/// <summary>
		/// WinForms asks this property during each layout pass, so a non-null _gridLayout takes
		/// over arranging the children.
		/// </summary>
		public override LayoutEngine LayoutEngine {
			get {
				return _gridLayout == null ? base.LayoutEngine : _gridLayout;
			}
		}

		/// <summary>
		/// Win32 window-style index and disabled flag, used to read the enabled state straight from
		/// the native window in designer mode.
		/// </summary>
		private const int GWL_STYLE = -16;

		private const int WS_DISABLED = 0x08000000;

		public new bool Enabled {
			get {
				if (Program.DesignerMode) {
					return (Win32.GetWindowLong(Handle, GWL_STYLE) & WS_DISABLED) == 0;
				}
				else {
					return base.Enabled;
				}
			}
			// In designer mode only the native window is enabled or disabled; base.Enabled is left
			// untouched, and a user-painted panel is repainted at once.
			set {
				if (Program.DesignerMode) {
					bool p = Enabled;
					if (p != value) {
						if (IsHandleCreated) {
							Win32.EnableWindow(Handle, value);
							if (GetStyle(ControlStyles.UserPaint)) {
								Invalidate();
								Update();
							}
						}
						// auto invoke changed handlers
						var handler = (MulticastDelegate)Events[s_EventEnabled_Key];
						if (handler != null) {
							var l = handler.GetInvocationList();
							var args = new object[] { this, EventArgs.Empty };
							foreach (var sh in l) {
								// Each handler is called by reflection with this and
								// EventArgs.Empty; an exception inside it arrives wrapped in a
								// TargetInvocationException.
								sh.Method.Invoke(sh.Target, args);
							}
						}
					}
				}
				else {
					base.Enabled = value;
				}
			}
		}

		private static object s_EventEnabled_Key;

		/// <summary>
		/// Reads the non-public static key under which Control stores EnabledChanged handlers, for
		/// the designer-mode Enabled setter.
		/// </summary>
		static TVBPanel() {
			var fi = typeof(Control).GetField("EventEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField);
			s_EventEnabled_Key = fi.GetValue(null);
		}

		/// <summary>
		/// In designer mode base handling is skipped entirely, including the EnabledChanged event
		/// it would raise.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e) {
			if (Program.DesignerMode) {
				return;
			}
			base.OnEnabledChanged(e);
		}

		[DefaultValue(typeof(CellLocation), "0,0,0,0")]
		[Category("Layout")]
		[Description("Set/get the grid cell setting of this element. Used with GridLayout.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public CellLocation GridCell {
			get {
				return _gridCell;
			}
			set {
				// Acts only on a real change, raising GridCellChanged before asking the parent to
				// lay out again so the new cell is applied.
				if (!_gridCell.Equals(value)) {
					_gridCell = value;

					if (GridCellChanged != null)
						GridCellChanged(this, EventArgs.Empty);

					ControlHelper.InvalidateParentLayout(this);
				}
			}
		}
		public event EventHandler GridCellChanged;

		[DefaultValue(typeof(Jalvador.HMI.Support.Padding), "0,0,0,0")]
		[Category("Layout")]		
		[Description("Set/get the magins within a grid cell. Used with GridLayout.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)] 
		public Jalvador.HMI.Support.Padding Margins {
			get {
				return _margins;
			}
			set {
				// Same pattern as GridCell: event first, then a parent layout request.
				if (!_margins.Equals(value)) {
					_margins = value;

					if (MarginsChanged != null)
						MarginsChanged(this, EventArgs.Empty);

					ControlHelper.InvalidateParentLayout(this);
				}
			}
		}
		public event EventHandler MarginsChanged;

		/// <summary>
		/// Size last set other than by a parent layout pass, as recorded in OnResize.
		/// </summary>
		public Size BaseSize {
			get;
			set;
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);

			// Resizes made by the parent's layout pass are not recorded, so BaseSize keeps the
			// last size set from elsewhere; the panel's own children are then re-laid out.
			if (!ControlHelper.IsParentPerformingLayout(this)) {
				this.BaseSize = this.Size;
			}

			this.InvalidateLayout();
		}

		#endregion

		#region style
		private string _customStyle;

		/// <summary> Set/get the custom style ID.</summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("Set/get the custom style ID.")]
		public virtual string CustomStyle {
			get {
				return _customStyle;
			}
			// With no style provider yet, the ID is only stored and is applied later when
			// SetStyleProvider2 is called.
			set {
				if (_customStyle != value) {
					_customStyle = value;

					ApplyStyle();
					this.Invalidate();

					OnCustomStyleChanged(value);
				}
			}
		}

		protected virtual void OnCustomStyleChanged(string style) {
			if (CustomStyleChanged != null) {
				CustomStyleChanged(this, EventArgs.Empty);
			}
		}

		[Description("Raised when CustomStyle property changed")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public event EventHandler CustomStyleChanged;

		private StyleProviderDelegate2 _styleProvider;

		/// <summary>
		/// Replacing the provider re-applies the style only when a CustomStyle is set.
		/// </summary>
		public void SetStyleProvider2(StyleProviderDelegate2 styleProvider) {
			if (_styleProvider != styleProvider) {
				_styleProvider = styleProvider;

				if (_customStyle != null)
					ApplyStyle();
			}
		}

		public StyleProviderDelegate2 StyleProvider {
			get { return _styleProvider; }
		}

		/// <summary>
		/// The provider's result is kept in _styledProperties; with no provider the previous value
		/// stays.
		/// </summary>
		private void ApplyStyle() {
			if (_styleProvider != null) {
				_styledProperties = _styleProvider(this, _customStyle, 0);
			}
		}
		#endregion

		/// <summary>
		/// Base painting runs first, so the frame is drawn on top of the background.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {			
			base.OnPaint(e);

			PaintControl(e.Graphics);
		}

		private void PaintControl(Graphics g) {
			// While the HDC is held the Graphics object must not be used, and releasing it in
			// finally keeps it from leaking when the renderer throws.
			IntPtr hDC = g.GetHdc();
			try {
				Renderer.DrawFrame(ClientRectangle, _borderThickness, _cornerRadius,
					_borderColor, BackColor, _external_back_colour, hDC);
			}
			finally {
				g.ReleaseHdc(hDC);
			}
		}

		public KeyHookList KeyHooks {
			get {
				return _keyHooks;
			}
			// The list is stored and also forwarded to the helper that HandleKeyHook delegates to.
			set {
				_keyHooks = value;
				_keyHooksHelper.SetKeyHooks(value);
			}
		}

		public void HandleKeyHook(uint keyCode, bool keyUp) {
			_keyHooksHelper.HandleKeyHook(keyCode, keyUp);
		}

		/// <summary>
		/// Shared raiser for the events below; with no subscribers it does nothing.
		/// </summary>
		private void InvokeHandler(EventHandler handler) {
			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		#region IAsyncEventsProvider Members

		/// <summary>
		/// Each event comes with a Has_ flag so callers can skip work when nobody listens, and an
		/// Invoke_ method that raises it with this and EventArgs.Empty.
		/// </summary>
		public event EventHandler mcCmdError;
		public bool Has_mcCmdError_Listener { get { return mcCmdError != null; } }
		public void Invoke_mcCmdError() { InvokeHandler(mcCmdError); }

		public event EventHandler mcChannel9Message;
		public bool Has_mcChannel9Message_Listener { get { return mcChannel9Message != null; } }
		public void Invoke_mcChannel9Message() { InvokeHandler(mcChannel9Message); }

		public event EventHandler mcProgramStateChanged;
		public bool Has_mcProgramStateChanged_Listener { get { return mcProgramStateChanged != null; } }
		public void Invoke_mcProgramStateChanged() { InvokeHandler(mcProgramStateChanged); }

		public event EventHandler mcRobotModified;
		public bool Has_mcRobotModified_Listener { get { return mcRobotModified != null; } }
		public void Invoke_mcRobotModified() { InvokeHandler(mcRobotModified); }

		public event EventHandler mcRobotMoved;
		public bool Has_mcRobotMoved_Listener { get { return mcRobotMoved != null; } }
		public void Invoke_mcRobotMoved() { InvokeHandler(mcRobotMoved); }

		public event EventHandler mcRobotItemActivated;
		public bool Has_mcRobotItemActivated_Listener { get { return mcRobotItemActivated != null; } }
		public void Invoke_mcRobotItemActivated() { InvokeHandler(mcRobotItemActivated); }

		public event EventHandler mcRobotItemModified;
		public bool Has_mcRobotItemModified_Listener { get { return mcRobotItemModified != null; } }
		public void Invoke_mcRobotItemModified() { InvokeHandler(mcRobotItemModified); }

		public event EventHandler mcRobotItemDeleted;
		public bool Has_mcRobotItemDeleted_Listener { get { return mcRobotItemDeleted != null; } }
		public void Invoke_mcRobotItemDeleted() { InvokeHandler(mcRobotItemDeleted); }

		public event EventHandler mcUserMessage;
		public bool Has_mcUserMessage_Listener { get { return mcUserMessage != null; } }
		public void Invoke_mcUserMessage() { InvokeHandler(mcUserMessage); }

		public event EventHandler mcProgramCompiled;
		public bool Has_mcProgramCompiled_Listener { get { return mcProgramCompiled != null; } }
		public void Invoke_mcProgramCompiled() { InvokeHandler(mcProgramCompiled); }

		public event EventHandler mcGlobalAdded;
		public bool Has_mcGlobalAdded_Listener { get { return mcGlobalAdded != null; } }
		public void Invoke_mcGlobalAdded() { InvokeHandler(mcGlobalAdded); }

		public event EventHandler mcGlobalDeleted;
		public bool Has_mcGlobalDeleted_Listener { get { return mcGlobalDeleted != null; } }
		public void Invoke_mcGlobalDeleted() { InvokeHandler(mcGlobalDeleted); }

		public event EventHandler MountedChanged;
		public bool Has_MountedChanged_Listener { get { return MountedChanged != null; } }
		public void Invoke_MountedChanged() { InvokeHandler(MountedChanged); }

		#endregion

		/// <summary>
		/// Set only while the Visible setter runs, to ignore nested sets.
		/// </summary>
		private bool _inVisibleChange;

		private int _borderThickness;

		private Color _borderColor = SystemColors.ControlDark;

		private int _cornerRadius;

		private string _grid;

		private GridLayout _gridLayout;

		private CellLocation _gridCell;

		private Jalvador.HMI.Support.Padding _margins;

		private KeyHooksHelper _keyHooksHelper;

		private KeyHookList _keyHooks;
		private Color _external_back_colour = SystemColors.Control;
		/// <summary>
		/// Last value returned by the style provider in ApplyStyle.
		/// </summary>
		private ulong _styledProperties;

		/// <summary>
		/// Values are stored by Behavior and reported through BehaviorChanged; this class does not
		/// otherwise branch on them.
		/// </summary>
		public enum PanelBehavior {
			Normal,
			OnTop,
			MessageBox,
			Menu
		}
	}
}
