using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Jalvador.HMIClient;
using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
	/// <summary>
	/// An on-screen keypad. It sends button commands to InputControl or to the focused control,
	/// cycles language layouts on "{LANG}", and exposes gaps, borders, colours, styles and grid
	/// placement.
	/// </summary>
	public class TVBVKPad : Jalvador.HMI.Controls.KeypadBase, Jalvador.HMI.Controls.IChannelWriteNumber, Jalvador.HMI.Controls.IStylable, Jalvador.HMI.Controls.IGridCell
	{
		/// <summary>
		/// This private Action shadows System.Action inside the class. It is used only to give the
		/// anonymous method a delegate type for BeginInvoke.
		/// </summary>
		private delegate void Action();
		private int _channel = -1;
		private bool _clearKeyDeletesAll = false;
		private bool _enableStreamedInput = false;
		public static readonly LayoutSet LayoutResource;
		private static string _lastLayoutFilter = null;

		static TVBVKPad()
		{
			// The layout set is created once per process, and the first load runs before any
			// instance exists.
			LayoutResource = new LayoutSet();
			LoadLayouts();
		}
		public TVBVKPad() : base()
		{
			// LayoutResource is static and shared by every keypad. If the locale filter has
			// changed since the last load, the layouts are reloaded under the same lock
			// LoadLayouts takes, so two keypads never load at the same time.
			lock(LayoutResource)
			{
				if (_lastLayoutFilter != GetLayoutFilter())
				{
					LoadLayouts();
				}
			}
			this.Name = "TVBVKPad1";
			this._channel = -1;
			this._clearKeyDeletesAll = false;
			// The renderer is given the _btnGaps array. The field initialiser has already run at
			// this point, so the array exists: HGap is index 0 and VGap is index 1.
			this.Renderer.OverwriteBtnGap = _btnGaps;
			this.SetLayouts(LayoutResource);

			// In designer mode, smooth transitions are turned off, and an empty KeyboardStyle is
			// defaulted to "INT_NUMPAD" after construction has finished.
			if (Program.DesignerMode)
			{
				EnableSmoothLayoutTransition = false;

				Action setupAction = delegate()
				{
					if (string.IsNullOrEmpty(this.KeyboardStyle))
						KeyboardStyle = "INT_NUMPAD";
				};
				BeginInvoke(setupAction);//For whatever reason, directly assign layout will not work.
			}
		}

		private static void LoadLayouts()
		{
			// The layout file is not read at design time. LayoutResource then stays as the static
			// constructor created it.
			if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
			{
				string filter;
				lock (LayoutResource)
				{
					filter = GetLayoutFilter();
					LayoutResource.LoadFrom(
						Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.ManifestModule.FullyQualifiedName), "Layouts.xml"),
						string.IsNullOrEmpty(filter) ? null : filter.Split(';'));
					// The filter is recorded only after LoadFrom returns. If the load throws, the
					// next constructor sees a mismatch and tries again.
					_lastLayoutFilter = filter;
				}
			}
		}

		/// <summary>
		/// This returns null when no configuration is loaded, and LoadLayouts treats null as no
		/// filter.
		/// </summary>
		private static string GetLayoutFilter()
		{
			if (Program.config == null)
				return null;
			return Program.config.GetLocaleFilter();
		}

		protected override Size DefaultSize
		{
			get
			{
				return new Size(190, 180);
			}
		}

		/// <summary>
		/// Border order: index 0 and 2 hold VBorder, index 1 and 3 hold HBorder. The setters always
		/// write both entries of a pair.
		/// </summary>
		private int[] _margin = new int[] { 8, 8, 8, 8 };
		/// <summary>
		/// Button gaps: index 0 is HGap and index 1 is VGap. Defaults are 6 and 8.
		/// </summary>
		private int[] _btnGaps = new int[] { 6, 8 };

		#region Events

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Resize"></see> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.EventArgs"></see> that contains the event data.</param>
		/// <PermissionSet>
		///   <IPermission class="System.Security.Permissions.EnvironmentPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true"/>
		///   <IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="demand for path information only"/>
		///   <IPermission class="System.Diagnostics.PerformanceCounterPermission, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Unrestricted="true"/>
		///   <IPermission class="System.Security.Permissions.RegistryPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Perflib"/>
		/// </PermissionSet>
		protected override void OnResize(EventArgs e)
		{
			// The layout is recalculated before Invalidate and before base.OnResize, so Resize
			// handlers and the next paint both see the new button positions. It is not forced, so
			// the renderer may skip unchanged work.
			DoLayout(false);
			Invalidate();
			base.OnResize(e);
		}

		protected void _Refresh(bool invalidateLayout)
		{
			if (invalidateLayout)
				InvalidateLayout();
			Invalidate();
		}

		private void InvalidateLayout()
		{
			// Reading Handle creates the window handle if it does not exist yet. A forced layout
			// then always follows.
			if (this.Handle != System.IntPtr.Zero)
			{
				DoLayout(true);
			}
		}

		/// <summary>
		/// Subclasses may override this to change how the keypad area is laid out. The renderer
		/// receives the area with the margin inset already applied.
		/// </summary>
		protected virtual void DoLayout(bool forced)
		{
			Renderer.RecalcLayout(GetKeypadArea(), forced);
		}

		protected override Rectangle GetKeypadArea()
		{
			Rectangle area = this.ClientRectangle;
			// The inset applies only when the current layout defines a Margin. It uses the button
			// gaps, not the border values. Example: a 190x180 client area with HGap 6 and VGap 8
			// becomes 178x164 at (6,8).
			if (_layout != null && _layout.Margin != null)
			{
				area.X += HGap;
				area.Y += VGap;
				area.Width -= 2 * HGap;
				area.Height -= 2 * VGap;
			}
			return area;
		}

		/// <summary>
		/// This is a depth-first search through the control tree. It returns the first focused
		/// descendant found, or null if none is focused. The control passed in is itself never
		/// returned.
		/// </summary>
		protected Control FindFocusedControl(Control control)
		{
			Control c;

			foreach (Control child in control.Controls)
			{
				if (child.Focused)
					return child;
				if (child.Controls.Count > 0)
				{
					c = FindFocusedControl(child);
					if (c != null)
						return c;
				}
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Do the real work for sending key stroke
		/// </summary>
		/// <param name="cmd">The characters in the key button.</param>
		/// <returns>True if the cmd is successfully processed;
		/// false if the cmd is not recognized.</returns>
		protected override bool InputCommandCore(string cmd)
		{
			return InputCommandCore(cmd, this.InputControl);
		}
		protected bool InputCommandCore(string cmd, Control inputControl)
		{
			// The length and first-character checks are a cheap filter, so most ordinary keys skip
			// the case-insensitive StartsWith. A "{LANG}" command always counts as handled, even
			// when FindNextLanguageLayout finds no other layout and nothing changes.
			if (cmd.Length > 2 && cmd[0] == '{' && cmd.StartsWith("{LANG}", StringComparison.OrdinalIgnoreCase))
			{
				var next = this.FindNextLanguageLayout(this._layout);
				if (next != null)
				{
					this.LoadLayout(next.Name, next.Locale);
				}
				return true;
			}
			else if (base.InputCommandCore(cmd))
				return true;

			if (EnableStreamedInput)
			{
				// If no InputControl is set, the key goes to the first focused control found under
				// the top-level control. Streaming happens only when EnableStreamedInput is true,
				// and only after the base class has declined the command.
				Control target = inputControl ?? FindFocusedControl(TopLevelControl);
				if (target != null)
				{
					// A target that is not focused gets focus first. For a text box, all its text
					// is then selected, so the first streamed key replaces the old content instead
					// of being appended to it.
					if (!target.Focused)
					{
						target.Focus();
						TextBoxBase tb = target as TextBoxBase;
						if (tb != null)
							tb.SelectAll();
					}
					KeyDisdpatcher.SendKey(cmd, target);
				}
			}

			return false;
		}

		/// <summary>
		/// This method will be called by the base type and inherited type to load layouts from a <see cref="LayoutDef"/>.
		/// </summary>
		/// <param name="layout">The layout definition to load from.</param>
		internal override void LoadLayoutDef(LayoutDef layout)
		{
			base.LoadLayoutDef(layout);
		}

		public override Size CalculateSizeFromButtonSize(int buttonWidth, int buttonHeight)
		{
			if (Renderer.HasContent)
			{
				var size = Renderer.CalculateSizeFromButtonSize(buttonWidth, buttonHeight);
				// This adds back the same gap inset that GetKeypadArea removes. Example: a
				// renderer size of 178x164 with gaps 6 and 8 gives 190x180.
				size.Width += 2 * HGap;
				size.Height += 2 * VGap;
				return size;
			}
			// With no layout content, an empty size (0x0) is returned.
			return new Size();
		}

		/// <summary>
		/// Set/get the Vertical Gap.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get the Vertical Gap.")]
		[System.ComponentModel.Browsable(true)]
		public virtual int VGap
		{
			get
			{
				return this._btnGaps[1];
			}
			set
			{
				if (this._btnGaps[1] != value)
				{
					this._btnGaps[1] = value;
					this.OnVGapChanged(value);
				}
			}
		}
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnVGapChanged(int value)
		{
			// Gap and border changes pass true, which forces a layout recalculation before
			// repainting. Colour and style changes only repaint.
			this._Refresh(true);
			if (this.VGapChanged != null)
			{
				this.VGapChanged(this, System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raised when VGap property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Raised when VGap property changed")]
		[System.ComponentModel.Browsable(true)]
		public event System.EventHandler VGapChanged;

		/// <summary>
		/// Set/get the Horizontal Gap.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get the Horizontal Gap.")]
		public virtual int HGap
		{
			get
			{
				return this._btnGaps[0];
			}
			set
			{
				if (this._btnGaps[0] != value)
				{
					this._btnGaps[0] = value;
					this.OnHGapChanged(value);
				}
			}
		}
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnHGapChanged(int value)
		{
			this._Refresh(true);
			if (this.HGapChanged != null)
			{
				this.HGapChanged(this, System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raised when HGap property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Raised when HGap property changed")]
		public event System.EventHandler HGapChanged;

		/// <summary>
		/// Set/get the Horizontal Border.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Set/get the Horizontal Border.")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public virtual int HBorder
		{
			get
			{
				return this._margin[1];
			}
			set
			{
				if (this._margin[1] != value)
				{
					// Both horizontal entries are set together. The getter reads only index 1, so
					// the two must stay equal.
					this._margin[1] = this._margin[3] = value;
					this.OnHBorderChanged(value);
				}
			}
		}
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnHBorderChanged(int value)
		{
			this._Refresh(true);
			if (this.HBorderChanged != null)
			{
				this.HBorderChanged(this, System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raised when HBorder property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Description("Raised when HBorder property changed")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public event System.EventHandler HBorderChanged;

		/// <summary>
		/// Set/get the Vertical Border.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get the Vertical Border.")]
		public virtual int VBorder
		{
			get
			{
				return this._margin[0];
			}
			set
			{
				if (this._margin[0] != value)
				{
					// Both vertical entries are set together. The getter reads only index 0.
					this._margin[0] = this._margin[2] = value;
					this.OnVBorderChanged(value);
				}
			}
		}
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnVBorderChanged(int value)
		{
			this._Refresh(true);
			if (this.VBorderChanged != null)
			{
				this.VBorderChanged(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raised when VBorder property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Raised when VBorder property changed")]
		public event System.EventHandler VBorderChanged;

		#region Color

		/// <summary>
		/// Set/get the foreground colour for the Buttons.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get the foreground colour for the Buttons.")]
		public virtual System.Drawing.Color ButtonForeColor
		{
			get
			{
				return this.Renderer.DefaultRenderParams.Btn.BrushText.Color;
			}
			set
			{
				if (!this.Renderer.DefaultRenderParams.Btn.BrushText.Color.Equals(value))
				{
					// The current face colour is passed back unchanged, so only the text colour
					// changes. The whole scheme, including CBtn and SBtn, is still rebuilt.
					this.SetBtnColorScheme(this.Renderer.DefaultRenderParams.Btn.BrushFace.Color, value);
					this.OnButtonForeColorChanged(value);
				}
			}
		}

		internal void SetBrushBtnTextScheme(System.Drawing.Color newColor)
		{
			switch (Renderer.DefaultRenderParams.Btn.RenderingStyle.Value)
			{
				case RenderingStyle.Flat:
					break;
				case RenderingStyle.Classic3D:
					break;
			}
		}
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnButtonForeColorChanged(System.Drawing.Color value)
		{
			this._Refresh(false);
			if (this.ButtonForeColorChanged != null)
			{
				this.ButtonForeColorChanged(this, System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raised when ButtonForeColor property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Raised when ButtonForeColor property changed")]
		public event System.EventHandler ButtonForeColorChanged;


		/// <summary>
		/// Set/get the background colour for the Buttons.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get the background colour for the Buttons.")]
		public virtual System.Drawing.Color ButtonBackColor
		{
			get
			{
				return this.Renderer.DefaultRenderParams.Btn.BrushFace.Color;
			}
			set
			{
				if (!Renderer.DefaultRenderParams.Btn.BrushFace.Color.Equals(value))
				{
					// The current text colour is kept. Changing the face recomputes every derived
					// CBtn and SBtn colour.
					this.SetBtnColorScheme(value, this.Renderer.DefaultRenderParams.Btn.BrushText.Color);
					this.OnButtonBackColorChanged(value);
				}
			}
		}
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnButtonBackColorChanged(System.Drawing.Color value)
		{
			this._Refresh(false);
			if (this.ButtonBackColorChanged != null)
			{
				this.ButtonBackColorChanged(this, System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raised when ButtonBackColor property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Description("Raised when ButtonBackColor property changed")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public event System.EventHandler ButtonBackColorChanged;

		/// <summary>
		/// Set the base color scheme for buttons.
		/// </summary>
		/// <param name="faceColor">The face color of the buttons.</param>
		/// <param name="textColor">The text color of the buttons.</param>
		internal void SetBtnColorScheme(System.Drawing.Color faceColor, System.Drawing.Color textColor)
		{
			// The derived brushes are computed from Btn.BrushFace, so the Btn colours must be set
			// before the CBtn and SBtn lines that read them. In Classic3D the disabled (_d)
			// brushes copy the normal ones. In Flat, the disabled face colours are derived from
			// the face colour and the disabled text colour takes the face colour.
			switch (Renderer.DefaultRenderParams.Btn.RenderingStyle.Value)
			{
				case RenderingStyle.Classic3D:
					Renderer.DefaultRenderParams.Btn.BrushFace.Color = faceColor;
					Renderer.DefaultRenderParams.Btn.BrushFace_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color;
					Renderer.DefaultRenderParams.Btn.BrushText.Color = textColor;
					Renderer.DefaultRenderParams.Btn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushText.Color;

					Renderer.DefaultRenderParams.CBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.2f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
					Renderer.DefaultRenderParams.CBtn.BrushFace_d.Color = Renderer.DefaultRenderParams.CBtn.BrushFace.Color;
					Renderer.DefaultRenderParams.CBtn.BrushText.Color = Renderer.DefaultRenderParams.Btn.BrushText.Color;
					Renderer.DefaultRenderParams.CBtn.BrushText_d.Color = Renderer.DefaultRenderParams.CBtn.BrushText.Color;

					Renderer.DefaultRenderParams.SBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.5f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
					Renderer.DefaultRenderParams.SBtn.BrushFace_d.Color = Renderer.DefaultRenderParams.SBtn.BrushFace.Color;
					Renderer.DefaultRenderParams.SBtn.BrushText.Color = Renderer.DefaultRenderParams.Btn.BrushText.Color;
					Renderer.DefaultRenderParams.SBtn.BrushText_d.Color = Renderer.DefaultRenderParams.SBtn.BrushText.Color;
					break;
				case RenderingStyle.Flat:
				// Any style other than Classic3D is given the Flat scheme.
				default:
					Renderer.DefaultRenderParams.Btn.BrushFace.Color = faceColor;
					Renderer.DefaultRenderParams.Btn.BrushFace_d.Color = Utilities.GetDestinguishableColor(0.6f, 0.6f, faceColor);
					Renderer.DefaultRenderParams.Btn.BrushText.Color = textColor;
					Renderer.DefaultRenderParams.Btn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color;

					Renderer.DefaultRenderParams.CBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.2f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
					Renderer.DefaultRenderParams.CBtn.BrushFace_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace_d.Color;
					Renderer.DefaultRenderParams.CBtn.BrushText.Color = textColor;
					Renderer.DefaultRenderParams.CBtn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color;

					Renderer.DefaultRenderParams.SBtn.BrushFace.Color = Utilities.GetDestinguishableColor(0.5f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
					Renderer.DefaultRenderParams.SBtn.BrushFace_d.Color = Utilities.GetDestinguishableColor(0.6f, 0.6f, Renderer.DefaultRenderParams.Btn.BrushFace.Color);
					Renderer.DefaultRenderParams.SBtn.BrushText.Color = textColor;
					Renderer.DefaultRenderParams.SBtn.BrushText_d.Color = Renderer.DefaultRenderParams.Btn.BrushFace.Color;
					break;
			}
		}

		#endregion

		/// <summary>
		/// Set/get the font of the control; it is also used for the button captions.
		/// </summary>
		public override System.Drawing.Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				// The font goes to both the control and the renderer. The refresh repaints without
				// recalculating the layout.
				base.Font = value;
				Renderer.DefaultFont = value;
				_Refresh(false);
			}
		}

		private System.Windows.Forms.Control _inputControl;
		/// <summary>
		/// Control that will receive input characters.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Control that will receive input characters.")]
		public virtual System.Windows.Forms.Control InputControl
		{
			get
			{
				return this._inputControl;
			}
			set
			{
				// The old control is unhooked before the field changes, so validation events from
				// a replaced text box no longer drive EnterEnabled.
				HookControlValueValid(this._inputControl, false);
				this._inputControl = value;
				HookControlValueValid(this._inputControl, true);
				// The layout is reloaded because TargetKeyboardLocale depends on InputControl. The
				// current layout name is stripped of its locale, and the new control's preferred
				// locale is applied.
				LoadLayout(LayoutDef.NameWithoutLocale(LayoutName), TargetKeyboardLocale);
				this.OnInputControlChanged();
			}
		}

		protected virtual void OnInputControlChanged()
		{
			if (this.InputControlChanged != null)
				InputControlChanged(this, EventArgs.Empty);
		}

		private void HookControlValueValid(Control c, bool hook)
		{
			TVBTextBox tb = c as TVBTextBox;
			if (tb != null)
			{
				// The handler is always removed before it is added again, so hooking the same text
				// box twice leaves only one subscription.
				tb.ValidationErrorChanged -= new EventHandler(OnInputControlValidationErrorChanged);
				if (hook)
				{
					// Enter is enabled only while the text box reports NoError. This is checked
					// right away on hook, not only when the error next changes.
					EnterEnabled = (tb.ValidationError == TVBTextBox.ValidateErrorCode.NoError);
					tb.ValidationErrorChanged += new EventHandler(OnInputControlValidationErrorChanged);
				}
			}
		}

		private void OnInputControlValidationErrorChanged(object sender, EventArgs e)
		{
			TVBTextBox tb = sender as TVBTextBox;
			if (tb != null)
			{
				EnterEnabled = (tb.ValidationError == TVBTextBox.ValidateErrorCode.NoError);
			}
		}

		/// <summary>
		/// Raised when InputControl property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Description("Raised when InputControl property changed")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public event System.EventHandler InputControlChanged;

		private string _keyboardStyle;
		/// <summary>
		/// Set/get the style of keyboard.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Set/get the style of keyboard.")]
		public virtual string KeyboardStyle
		{
			get
			{
				return this._keyboardStyle;
			}
			set
			{
				string style = value;
				// LoadLayout runs even when the style is unchanged, so assigning the same style
				// re-applies it for the current target locale. The event is raised only on a real
				// change.
				LoadLayout(style, TargetKeyboardLocale);

				if (this._keyboardStyle != value)
				{
					this._keyboardStyle = value;

					if (this.KeyboardStyleChanged != null)
					{
						this.KeyboardStyleChanged(this, System.EventArgs.Empty);
					}
				}
			}
		}
		/// <summary>
		/// Raised when KeyboardStyle property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Raised when KeyboardStyle property changed")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public event System.EventHandler KeyboardStyleChanged;

		/// <summary>
		/// Set/get the channel to send keys to.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get the channel to send keys to.")]
		[System.ComponentModel.Browsable(true)]
		public virtual int WriteChannel
		{
			get
			{
				return this._channel;
			}
			// Unlike the gap and colour setters, this one raises its event even when the value is
			// unchanged.
			set
			{
				this._channel = value;

				if (this.WriteChannelChanged != null)
				{
					this.WriteChannelChanged(this, System.EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Raised when WriteChannel property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Raised when WriteChannel property changed")]
		public event System.EventHandler WriteChannelChanged;

		/// <summary>
		/// Determines if delete key should delete all chars in textbox or just one.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Determines if delete key should delete all chars in textbox or just one.")]
		public virtual bool ClearKeyDeletesAll
		{
			get
			{
				return this._clearKeyDeletesAll;
			}
			set
			{
				this._clearKeyDeletesAll = value;

				if (this.ClearKeyDeletesAllChanged != null)
				{
					this.ClearKeyDeletesAllChanged(this, System.EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Raised when ClearKeyDeletesAll property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Raised when ClearKeyDeletesAll property changed")]
		public event System.EventHandler ClearKeyDeletesAllChanged;

		/// <summary>
		/// Determines if input should be streamed to UI components or not.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Determines if input should be streamed to UI components or not.")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public virtual bool EnableStreamedInput
		{
			get
			{
				return this._enableStreamedInput;
			}
			set
			{
				this._enableStreamedInput = value;

				if (this.EnableStreamedInputChanged != null)
				{
					this.EnableStreamedInputChanged(this, System.EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Raised when EnableStreamedInput property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Raised when EnableStreamedInput property changed")]
		public event System.EventHandler EnableStreamedInputChanged;

		/// <summary>
		/// Set/get the renering type for the Buttons.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Set/get the renering type for the Buttons.")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public virtual Jalvador.HMI.Controls.Rendering.RenderingStyle ButtonRenderingStyle
		{
			get
			{
				return this.Renderer.DefaultRenderParams.Btn.RenderingStyle.Value;
			}
			set
			{
				if (Renderer.DefaultRenderParams.Btn.RenderingStyle.Value != value)
				{
					Renderer.DefaultRenderParams.Btn.RenderingStyle.Value = value;
					// The style is stored before the scheme is rebuilt, because SetBtnColorScheme
					// picks its branch from the stored style and the disabled colours differ
					// between styles.
					SetBtnColorScheme(Renderer.DefaultRenderParams.Btn.BrushFace.Color,
						Renderer.DefaultRenderParams.Btn.BrushText.Color);
					this.OnButtonRenderingStyleChanged(value);
				}
			}
		}
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnButtonRenderingStyleChanged(Jalvador.HMI.Controls.Rendering.RenderingStyle value)
		{
			this._Refresh(false);
			if (this.ButtonRenderingStyleChanged != null)
			{
				this.ButtonRenderingStyleChanged(this, System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raised when ButtonRenderingStyle property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Raised when ButtonRenderingStyle property changed")]
		public event System.EventHandler ButtonRenderingStyleChanged;


		/// <summary>
		/// Set/get the corner radius of the buttons
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Set/get the corner radius of the buttons")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public int ButtonCornerRadius
		{
			get
			{
				return this.Renderer.DefaultRenderParams.Btn.RoundingRadius.Value;
			}
			set
			{
				if (this.Renderer.DefaultRenderParams.Btn.RoundingRadius.Value != value)
				{
					this.Renderer.DefaultRenderParams.Btn.RoundingRadius.Value = value;
					this.OnButtonCornerRadiusChanged(value);
				}
			}
		}
		/// <summary>
		/// Raised when ButtonCornerRadius property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Raised when ButtonCornerRadius property changed")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public event System.EventHandler ButtonCornerRadiusChanged;
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		/// <param name="value">New property value.</param>
		protected virtual void OnButtonCornerRadiusChanged(int value)
		{
			this._Refresh(false);
			if (this.ButtonCornerRadiusChanged != null)
			{
				this.ButtonCornerRadiusChanged(this, System.EventArgs.Empty);
			}
		}


		/// <summary>
		/// Set/get the ButtonDisplayAltText for the buttons
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get the ButtonDisplayAltText for the buttons")]
		public bool ButtonDisplayAltText
		{
			get
			{
				return this.Renderer.DisplatAltText;
			}
			set
			{
				if (this.Renderer.DisplatAltText != value)
				{
					this.Renderer.DisplatAltText = value;
					this.OnButtonDisplayAltTextChanged();
				}
			}
		}
		/// <summary>
		/// Raised when ButtonDisplayAltText property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Raised when ButtonDisplayAltText property changed")]
		public event System.EventHandler ButtonDisplayAltTextChanged;
		/// <summary>
		/// Property changed event handler.
		/// This event handler makes sure that the control is repainted when the property is
		/// set to a different value, and raise the external event.
		/// </summary>
		protected virtual void OnButtonDisplayAltTextChanged()
		{
			this._Refresh(false);
			if (this.ButtonDisplayAltTextChanged != null)
			{
				this.ButtonDisplayAltTextChanged(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// A non-empty PreferredLocale from an ILocaleProvider input control takes precedence.
		/// Otherwise the layout set's default locale is used.
		/// </summary>
		protected virtual string TargetKeyboardLocale
		{
			get
			{
				if (this.InputControl is ILocaleProvider && !string.IsNullOrEmpty(((ILocaleProvider)this.InputControl).PreferredLocale))
				{
					return ((ILocaleProvider)this.InputControl).PreferredLocale;
				}

				return LayoutResource.DefaultLocale;
			}
		}
		private string _customStyle;
		/// <summary>
		/// Set/get the custom style ID.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Set/get the custom style ID.")]
		public virtual string CustomStyle
		{
			get
			{
				return this._customStyle;
			}
			set
			{
				if (this._customStyle != value)
				{
					this._customStyle = value;
					// The style is applied before the event, so CustomStyleChanged handlers see
					// the already-styled control.
					this.ApplyStyle();
					this.Invalidate();

					this.OnCustomStyleChanged(value);
				}
			}
		}
		protected virtual void OnCustomStyleChanged(string style)
		{
			if (this.CustomStyleChanged != null)
				this.CustomStyleChanged(this, EventArgs.Empty);
		}
		/// <summary>
		/// Raised when CustomStyle property changed
		/// </summary>
		[field: System.NonSerializedAttribute()]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Raised when CustomStyle property changed")]
		public event System.EventHandler CustomStyleChanged;

		private StyleProviderDelegate2 _styleProvider;
		private ulong _styledProperties;
		public void SetStyleProvider2(StyleProviderDelegate2 styleProvider)
		{
			if (_styleProvider != styleProvider)
			{
				_styleProvider = styleProvider;
				// The style is applied only when a custom style is set. Installing a provider
				// before CustomStyle defers styling until CustomStyle is assigned.
				if (_customStyle != null)
					ApplyStyle();
			}
		}

		public StyleProviderDelegate2 StyleProvider
		{
			get
			{
				return _styleProvider;
			}
		}

		private void ApplyStyle()
		{
			if (_styleProvider != null)
			{
				try
				{
					// The provider returns a bitmask of the properties it styled, which is kept in
					// _styledProperties. Any exception from the provider is swallowed, and the
					// previous mask then stays.
					_styledProperties = _styleProvider(this, _customStyle, 0);
				}
				catch (Exception)
				{
				}
			}
		}

		private Jalvador.HMI.Support.CellLocation _gridCell;
		/// <summary>
		/// Set/get the grid cell setting of this element. Used with GridLayout.
		/// </summary>
		[Category("Layout")]
		[DefaultValue(typeof(CellLocation), "0,0,0,0")]
		[Description("Set/get the grid cell setting of this element. Used with GridLayout.")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		public CellLocation GridCell
		{
			get
			{
				return _gridCell;
			}
			set
			{
				// The equality check keeps a no-op assignment from raising the event and from
				// making the parent grid lay out again.
				if (!_gridCell.Equals(value))
				{
					_gridCell = value;
					if (GridCellChanged != null)
						GridCellChanged(this, EventArgs.Empty);
					ControlHelper.InvalidateParentLayout(this);
				}
			}
		}
		public event EventHandler GridCellChanged;

		private Jalvador.HMI.Support.Padding _margins;
		/// <summary>
		/// Set/get the magins within a grid cell. Used with GridLayout.
		/// </summary>
		[Category("Layout")]
		[DefaultValue(typeof(Jalvador.HMI.Support.Padding), "0,0,0,0")]
		[Description("Set/get the magins within a grid cell. Used with GridLayout.")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		public Jalvador.HMI.Support.Padding Margins
		{
			get
			{
				return _margins;
			}
			set
			{
				// As with GridCell, only a real change notifies listeners and invalidates the
				// parent layout.
				if (!_margins.Equals(value))
				{
					_margins = value;
					if (MarginsChanged != null)
						MarginsChanged(this, EventArgs.Empty);
					ControlHelper.InvalidateParentLayout(this);
				}
			}
		}
		public event EventHandler MarginsChanged;

		/// <summary>
		/// Size of this control in design mode.
		/// </summary>
		public Size BaseSize { get; set; }
	}//end of class
}//end of namespace
