/*
 * Implements a popup on-screen keyboard that opens over a target control, edits a copy of the
 * control's text in an internal TextBox, and writes it back only when Enter is accepted.
 * DisplayFor moves the call to the UI thread. DisplayForCore then reparents the keyboard under the
 * nearest PageManager or Form, applies page defaults, hooks range validation through the nested
 * RangeDisplay, loads the target's text and places the keyboard over the target. Layout stacks the
 * text box, an optional validation strip and the keypad area, and the outer size is recomputed
 * from button size, borders and gaps whenever they change. A separate close button sits in the
 * same parent and overhangs the keyboard's top-right corner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Jalvador.HMI.Support;
using static Jalvador.HMI.Support.Win32;
using SolidBrush = System.Drawing.SolidBrush;
using Pen = System.Drawing.Pen;
using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Controls
{
   /// <summary>
   /// An high level keypad control.
   /// </summary>
   public class TVBVirtKeyBoard : TVBVKPad
   {
      const int CloseBtnRadius = 16;
      /// <summary>
      /// Vertical gap in pixels between the bottom of the text box and the validation strip;
      /// GetRangeDisplayHeight adds it to the strip height.
      /// </summary>
      const int RangeDisplayTopMargin = 4;
      private TextBox _textDisplay;
      /// <summary>
      /// Control being edited; null while the keyboard is closed, and its Text is only written on
      /// an accepted Enter.
      /// </summary>
      private Control _targetControl;
      /// <summary>
      /// Text of the target when the keyboard opened; Escape restores the text box to it.
      /// </summary>
      private string _targetOriginalText;
      private CloseButton _closeBtn;
      private RangeDisplay _rangeDisplay;
      /// <summary>
      /// Setters recorded by the current page's popup-keyboard defaults, replayed when a different
      /// page is shown so earlier keyboard values are put back before the new defaults apply.
      /// </summary>
      private List<PropSetter> _kbdRestoreProps = new List<PropSetter>();
      /// <summary>
      /// Last page whose defaults were applied, so the same page's defaults are not applied again
      /// on every open.
      /// </summary>
      private Page _lastPageMetadata;

      [EditorBrowsable(EditorBrowsableState.Always)]
      [Browsable(true)]
      [Description("Determines the width of the buttons in the keyboard.")]
      public int ButtonWidth
      {
         get { return _buttonWidth; }
         // The size is recomputed and the event raised on every assignment, including one with the
         // unchanged value.
         set
         {
            if (_buttonWidth != value)
            {
               _buttonWidth = value;
            }
            ResizeFromButtonSize();

            EventHandler handler = ButtonWidthChanged;
            if (handler != null)
            {
               handler(this, EventArgs.Empty);
            }
         }
      }

      [Description("Raised when ButtonWidth property changed")]
      [EditorBrowsable(EditorBrowsableState.Always)]
      [Browsable(true)]
      public event EventHandler ButtonWidthChanged;

      [EditorBrowsable(EditorBrowsableState.Always)]
      [Browsable(true)]
      [Description("Determines the height of the buttons in the keyboard.")]
      public int ButtonHeight
      {
         get { return _buttonHeight; }
         set
         {
            if (_buttonHeight != value)
            {
               _buttonHeight = value;
            }
            ResizeFromButtonSize();

            EventHandler handler = ButtonHeightChanged;
            if (handler != null)
            {
               handler(this, EventArgs.Empty);
            }
         }
      }

      [Description("Raised when ButtonHeight property changed")]
      [EditorBrowsable(EditorBrowsableState.Always)]
      [Browsable(true)]
      public event EventHandler ButtonHeightChanged;

      /// <summary>
      /// Pen owned by the control for the outer frame; FrameColor reads and writes its colour, and
      /// CloseButton draws its frame with the same colour.
      /// </summary>
      private Pen _framePen = new Pen(SystemColors.ControlDark);

      [EditorBrowsable(EditorBrowsableState.Always)]
      [DefaultValue(typeof(Color), "ControlDark")]
      [Browsable(true)]
      [Description("Set/get the colour of the frame.")]
      public Color FrameColor
      {
         get { return _framePen.Color; }
         set
         {
            // The event fires only on a real colour change.
            if (!_framePen.Color.Equals(value))
            {
               _framePen.Color = value;
               EventHandler handler = FrameColorChanged;
               if (handler != null)
               {
                  handler(this, EventArgs.Empty);
               }
            }
         }
      }

      [Description("Raised when FrameColor property changed")]
      [EditorBrowsable(EditorBrowsableState.Always)]
      [Browsable(true)]
      public event EventHandler FrameColorChanged;

      public override string KeyboardStyle
      {
         get { return base.KeyboardStyle; }
         set
         {
            // Names that match no layout definition are passed straight to the base class.
            LayoutDef layout = GetLayoutByName(value);
            if (layout != null)
            {
               if (layout.HasEnter)
               {
                  // situation (1): its an enter layout
                  base.KeyboardStyle = value;
               }
               else
               {
                  // situation (2): its not an enter layout. 
                  // Try to match the most similar "with enter" layout to this layout.
                  // If there's no such layoout, use the layout that's given.
                  int similarityScore = 0;

                  // An explicit twin name from the layout definition takes priority over the
                  // similarity search.
                  string similarName = layout.TwinWithEnter;
                  if (string.IsNullOrEmpty(similarName))
                  {
                     // Specifical enter layout is not defined in the configuration file, find out the best match.
                     foreach (LayoutDef def in _layouts.Layouts)
                     {
                        // decide a name by similarity
                        string defName = def.Name;
                        // The score is the length of the case-insensitive common prefix: for value
                        // NUMERIC, a layout NUMERIC_ENTER scores 7 and ALPHA_ENTER scores 0, so
                        // NUMERIC_ENTER is chosen.
                        int compareLen = Math.Min(value.Length, defName.Length);
                        // Only layouts whose name contains ENTER qualify, and the compareLen test
                        // skips layouts that cannot beat the current best, since a score never
                        // exceeds compareLen.
                        if (defName.IndexOf("ENTER", 0, StringComparison.OrdinalIgnoreCase) >= 0
                              && compareLen > similarityScore)
                        {
                           // try to decide the exact score: any character that matches from left to right increments the counter.
                           int score;
                           for (score = 0;
                                (score < compareLen) && Char.ToUpper(value[score]) == Char.ToUpper(defName[score]);
                                ++score)
                           {
                           }

                           // Strictly greater means that on a tie the first layout reaching that
                           // score is kept.
                           if (score > similarityScore)
                           {
                              similarName = defName;
                              similarityScore = score;
                           }
                        }
                     }
                  }

                  if (!String.IsNullOrEmpty(similarName))
                  {
                     base.KeyboardStyle = similarName;
                  }
                  else
                  {
                     // No enter layout shares a non-empty prefix with the value, so the requested
                     // layout is used as given.
                     base.KeyboardStyle = value;
                  }
               }
            }
            else
            {
               base.KeyboardStyle = value;
            }
         }
      }

      [Description("Determines if input should be streamed to UI components or not.")]
      [EditorBrowsable(EditorBrowsableState.Always)]
      [Browsable(true)]
      public override bool EnableStreamedInput
      {
         get
         {
            // Streamed input is forced on: the getter always returns true and any assignment
            // stores true in the base.
            return true;
         }
         set
         {
            base.EnableStreamedInput = true;
         }
      }

      /// <summary>
      /// When set, focus leaving the text box closes the keyboard.
      /// </summary>
      public bool CloseOnLostFocus { get; set; }

      /// <summary>
      /// Each border or gap change alters the outer size, so the size is recomputed after the base
      /// class has stored the new value.
      /// </summary>
      protected override void OnHBorderChanged(int value)
      {
         base.OnHBorderChanged(value);
         ResizeFromButtonSize();
      }
      protected override void OnVBorderChanged(int value)
      {
         base.OnVBorderChanged(value);
         ResizeFromButtonSize();
      }
      protected override void OnHGapChanged(int value)
      {
         base.OnHGapChanged(value);
         ResizeFromButtonSize();
      }

      protected override void OnVGapChanged(int value)
      {
         base.OnVGapChanged(value);
         ResizeFromButtonSize();
      }

      /// <summary>
      /// Re-entrancy counter: assigning Size triggers layout, and GetKeypadArea calls back into
      /// ResizeFromButtonSize; the guard makes those nested calls return at once.
      /// </summary>
      private int _inResizeFromButtonSize = 0;

      public void ResizeFromButtonSize()
      {
         if (_inResizeFromButtonSize > 0)
            return;
         try
         {
            ++_inResizeFromButtonSize;
            // Adds the borders and the text band to the keypad size: for a 300 by 200 keypad with
            // VBorder 4, HBorder 4, text height 20 and HGap 2, the result is 308 by 230, plus
            // strip height and margin when the strip is visible.
            Size sz = CalculateSizeFromButtonSize(_buttonWidth, _buttonHeight);
            sz.Width += 2 * VBorder;
            sz.Height += 2 * HBorder + _textDisplay.Height + HGap;
            if (_rangeDisplay.IsVisible)
            {
               sz.Height += GetRangeDisplayHeight();
               // The strip sits directly under the text box, aligned to its left edge and
               // separated by RangeDisplayTopMargin.
               _rangeDisplay.Bounds.X = _textDisplay.Location.X;
               _rangeDisplay.Bounds.Y = _textDisplay.Bounds.Bottom + RangeDisplayTopMargin;
            }
            // Size is only assigned when it differs, which avoids a layout pass when nothing
            // changed.
            if (!Size.Equals(sz))
            {
               Size = sz;
            }
         }
         finally
         {
            --_inResizeFromButtonSize;
         }
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);

         // The validation strip is painted on the keyboard surface, not as a child control; Paint
         // returns early when it is hidden.
         _rangeDisplay.Paint(e.Graphics);

         // Draw border.
         Rectangle rc = ClientRectangle;
         // DrawRectangle covers width+1 by height+1 pixels, so one pixel is removed to keep the
         // right and bottom edges inside the client area.
         rc.Width -= 1;
         rc.Height -= 1;
         e.Graphics.DrawRectangle(_framePen, rc);
      }

      protected override Rectangle GetKeypadArea()
      {
         // Brings the control size up to date before the area is derived from ClientRectangle.
         ResizeFromButtonSize();
         Rectangle rc = ClientRectangle;
         rc.X += VBorder;
         rc.Width -= 2 * VBorder;
         rc.Y += HBorder + _textDisplay.Height + HGap + GetRangeDisplayHeight();
         // Height is what remains below the top band and the bottom border: with a 230 pixel
         // client, HBorder 4, text 20, HGap 2 and no strip, Y is 26 and the height is 230 - 30 =
         // 200.
         rc.Height -= rc.Y + HBorder;
         // Clamped to zero for a client area too small to hold the borders.
         if (rc.Width < 0)
            rc.Width = 0;
         if (rc.Height < 0)
            rc.Height = 0;
         return rc;
      }

      protected override void DoLayout(bool forced)
      {
         // The text box spans the width inside the vertical borders at the top; the keypad
         // renderer gets the area below it.
         Rectangle rc = ClientRectangle;
         rc.X += VBorder;
         rc.Width -= 2 * VBorder;
         rc.Y += HBorder;
         rc.Height = _textDisplay.Height;
         _textDisplay.Bounds = rc;

         Renderer.RecalcLayout(GetKeypadArea(), forced);
      }

      public override Font Font
      {
         get
         {
            return base.Font;
         }
         set
         {
            // The text box shares the keyboard font until DisplayForCore replaces it with the
            // target's font.
            _textDisplay.Font = value;
            base.Font = value;
            _Refresh(true);
         }
      }

      public override Color ForeColor
      {
         get
         {
            return base.ForeColor;
         }
         set
         {
            _textDisplay.ForeColor = value;
            base.ForeColor = value;
         }
      }

      /// <summary>
      /// Order matters: the text box and range display must exist before ResizeFromButtonSize runs,
      /// since it reads both.
      /// </summary>
      public TVBVirtKeyBoard()
      {
         _textDisplay = new TextBox();
         _textDisplay.ForeColor = this.ForeColor;
         _textDisplay.Font = this.Font;
         _textDisplay.KeyPress += OnTextDispaly_KeyPress;
         // CloseOnLostFocus is checked when the event fires, so the property can be changed after
         // construction.
         _textDisplay.LostFocus += delegate(Object s, EventArgs e)
         {
            if (CloseOnLostFocus)
               this.Close();
         };
         this.Controls.Add(_textDisplay);
         base.InputControl = _textDisplay;

         _rangeDisplay = new RangeDisplay(this, _textDisplay);

         this.EnableStreamedInput = true;

         // The close button is not added to Controls; OnWindowPosChanged gives it the keyboard's
         // parent when the keyboard is shown.
         _closeBtn = new CloseButton(this);
         _closeBtn.Size = new Size(16 * 2, 16 * 2);
         _closeBtn.Click += delegate(Object s, EventArgs e)
         {
            Close();
         };

         ResizeFromButtonSize();
      }

      protected override void Dispose(bool disposing)
      {
         base.Dispose(disposing);
      }

      protected override bool InputCommandCore(string cmd)
      {
         // The length and first-character checks are cheap filters before the case-insensitive
         // prefix test.
         if (cmd.Length > 2 && (cmd[0] == '{') && cmd.StartsWith("{ENTER}", StringComparison.OrdinalIgnoreCase))
         {
            // For an invalid value, Enter is still consumed by returning true, but nothing is
            // written back and the keyboard stays open.
            if (_rangeDisplay.ValueValid)
            {
               _targetControl.Text = _textDisplay.Text;
               // The target is saved first because Close sets _targetControl to null; the saved
               // reference is then passed to the overload that handles Enter for that target.
               Control target = _targetControl;
               this.Close();
               InputCommandCore(cmd, target);
            }
            return true;
         }
         else if (cmd.StartsWith("{ESC}", StringComparison.OrdinalIgnoreCase))
         {
            // Escape reloads the text from when the keyboard opened but leaves the keyboard open.
            LoadOriginalText();
            return true;
         }
         else if (cmd.StartsWith("{CLEAR}", StringComparison.OrdinalIgnoreCase))
         {
            // Clearing raises TextChanged, so validation reruns on the empty string.
            _textDisplay.Text = string.Empty;
            return true;
         }
         else if (base.InputCommandCore(cmd))
         {
            return true;
         }

         return false;
      }

      private void LoadOriginalText()
      {
         // Selecting all lets the first keystroke replace the whole value.
         _textDisplay.Text = _targetOriginalText;
         _textDisplay.SelectAll();
         _textDisplay.Focus();
      }

      public event EventHandler Closed;
      public event EventHandler Opened;
      private void SetControl(Control c, string z_Style)
      {
         _targetControl = c;
         _targetOriginalText = c.Text;
         // Style is set before the text is loaded; the KeyboardStyle setter may substitute an
         // enter layout.
         this.KeyboardStyle = z_Style;
         LoadOriginalText();
      }

      public void Close()
      {
         _targetControl = null;
         // The close button is hidden separately because it is a sibling in the parent, not a
         // child of the keyboard.
         _closeBtn.Visible = false;
         this.Visible = false;
         EventHandler handler = Closed;
         if (handler != null)
         {
            handler(this, EventArgs.Empty);
         }
         // Resetting with null drops the verifier, marks the value valid, zeroes the strip size
         // and restores the normal text box back colour.
         _rangeDisplay.Initialize(null);

      }

      /// <summary>
      /// Validation feedback under the text box: when the edited control implements
      /// IValueVerification and needs validation, its coloured text parts are measured and painted
      /// in one row, the text box turns red while the value is invalid, and the keyboard's Enter is
      /// enabled only for valid values.
      /// </summary>
      protected class RangeDisplay
      {
         /// <summary>
         /// Public field so the owner can set X and Y directly; Width and Height come from
         /// UpdateSize.
         /// </summary>
         public Rectangle Bounds;
         private Color _colorAlert = Color.Red;
         private Color _textDisplayBackColor;
         private Point[] _partPos;
         private TVBVirtKeyBoard _canvas;
         private TextBox _valueDisplay;
         private IValueVerification _vv;
         private ValidationDisplayData[] _displayData;
         private bool _valueValid;

         public bool IsVisible { get { return _vv != null && _vv.NeedsValidation; } }

         public RangeDisplay(TVBVirtKeyBoard canvas, TextBox valueDisplay)
         {
            _valueDisplay = valueDisplay;
            _canvas = canvas;
            // Captured once at construction as the colour to return to after an invalid value.
            _textDisplayBackColor = valueDisplay.BackColor;
            valueDisplay.TextChanged += OnEditTextChanged;
         }

         public void Initialize(Control inputControl)
         {
            // A control that does not implement IValueVerification leaves _vv null, which hides
            // the strip and makes every value valid.
            _vv = inputControl as IValueVerification;
            ValidateText(inputControl != null ? inputControl.Text : null);
            if (!IsVisible)
            {
               _displayData = null;
            }
         }

         private void UpdateSize(Font font)
         {
            if (!IsVisible || _canvas.Font == null || _displayData == null)
            {
               Bounds.Width = Bounds.Height = 0;
               return;
            }

            using (Graphics graph = _canvas.CreateGraphics())
            {
               // The position array is reused and only grows when there are more parts than
               // before.
               if (_partPos == null || _displayData.Length > _partPos.Length)
               {
                  _partPos = new Point[_displayData.Length];
               }
               int totalWidth = 0, maxHeight = 0;
               for (int i = 0; i < _displayData.Length; ++i)
               {
                  SizeF size = TextRenderHelper.MeasureText(graph, _displayData[i].Part, font);
                  // Parts are laid out left to right; each X is the running total of the earlier
                  // widths.
                  _partPos[i].X = totalWidth;
                  totalWidth += (int)size.Width;
                  int height = (int)size.Height;
                  // Y holds the part's own height until maxHeight is known.
                  _partPos[i].Y = height;
                  if (height > maxHeight)
                     maxHeight = height;
               }
               for (int i = 0; i < _displayData.Length; ++i)
               {
                  // Turns heights into vertical centring offsets: parts 14 and 18 pixels high give
                  // maxHeight 18 and offsets 2 and 0.
                  _partPos[i].Y = (maxHeight - _partPos[i].Y) / 2;
               }
               Bounds.Width = totalWidth;
               Bounds.Height = maxHeight;
            }
         }

         /// <summary>
         /// A hidden strip counts as valid.
         /// </summary>
         public bool ValueValid { get { return !IsVisible || _valueValid; } }

         public void Paint(Graphics g)
         {
            if (!IsVisible || _displayData == null)
               return;

            using (SolidBrush brush = new SolidBrush(_canvas.ForeColor))
            {
               // Parts are drawn with the text box font, the same font UpdateSize measured with,
               // and each part sets the brush colour before it is drawn.
               Font font = _valueDisplay.Font;
               for (int i = 0; i < _displayData.Length; ++i)
               {
                  brush.Color = _displayData[i].Color;
                  TextRenderHelper.DrawText(g, _displayData[i].Part, font, brush, Bounds.X + _partPos[i].X, Bounds.Y + _partPos[i].Y);
               }
            }
         }

         public void OnEditTextChanged(Object sender, EventArgs e)
         {
            Control textDiaplay = sender as Control;
            if (textDiaplay != null)
            {
               ValidateText(textDiaplay.Text);
            }
         }

         /// <summary>
         /// Arrays match when they are the same reference, or both non-null with equal length and
         /// element-wise Equals; null against non-null never matches.
         /// </summary>
         private static bool MatchDisplayData(ValidationDisplayData[] d1, ValidationDisplayData[] d2)
         {
            if (Object.ReferenceEquals(d1, d2))
               return true;
            if (d1 == null || d2 == null || d1.Length != d2.Length)
               return false;
            for (int i = 0; i < d1.Length; ++i)
            {
               if (!d1[i].Equals(d2[i]))
                  return false;
            }
            return true;
         }

         public void ValidateText(string value)
         {
            if (_vv != null && _vv.NeedsValidation)
            {
               ValidationDisplayData[] displayData = null;
               // displayData starts null and the verifier fills it by reference; the returned bool
               // is the validity.
               _valueValid = _vv.ValidateValue(value, ref displayData);
               // Remeasuring and repainting happen only when the parts changed, so typing that
               // keeps the same feedback causes no redraw.
               if (!MatchDisplayData(displayData, _displayData))
               {
                  _displayData = displayData;
                  UpdateSize(_valueDisplay.Font);
                  _canvas.Invalidate(Bounds);
               }
            }
            else
            {
               _valueValid = true;
               // With no validation, UpdateSize zeroes the bounds because IsVisible is false.
               UpdateSize(_valueDisplay.Font);
            }

            Color oldBackColor = _valueDisplay.BackColor;
            Color backColor;
            if (_valueValid)
            {
               backColor = _textDisplayBackColor;
            }
            else
            {
               backColor = _colorAlert;
            }

            // BackColor is assigned only on change, which avoids needless repaints of the text
            // box.
            if (backColor != oldBackColor)
            {
               _valueDisplay.BackColor = backColor;
            }
            // The base keypad's Enter state follows validity on every check.
            _canvas.EnterEnabled = _valueValid;
         }
      }
      /// <summary>
      /// Vertical space the strip takes, including its top margin, or zero when hidden; both the
      /// size and keypad-area calculations use it.
      /// </summary>
      private int GetRangeDisplayHeight()
      {
         if (_rangeDisplay.IsVisible)
            return _rangeDisplay.Bounds.Height + RangeDisplayTopMargin;
         return 0;
      }

      protected override void OnWindowPosChanged(Control sender, IntPtr wndPosStruct)
      {
         // The native WINDOWPOS structure behind the pointer is copied into a managed struct to
         // read its flags.
         WindowPos pos = (WindowPos)Marshal.PtrToStructure(wndPosStruct, typeof(WindowPos));
         if ((pos.flags & SetWindowPosFlags.ShowWindow) != 0)
         {
            _closeBtn.BackColor = BackColor;
            // Each time the keyboard is shown, the close button joins the keyboard's parent and
            // takes its background colour.
            _closeBtn.Parent = Parent;
            _closeBtn.Bounds = GetCloseBtnPos();
            _closeBtn.Visible = true;
         }
         else if ((pos.flags & SetWindowPosFlags.HideWindow) != 0)
         {
            _closeBtn.Visible = false;
         }
      }

      private Rectangle GetCloseBtnPos()
      {
         Rectangle rc = _closeBtn.Bounds;
         // Centres the button on the keyboard's top-right corner: with Right 400, Top 100 and a 32
         // pixel button it lands at (384, 84).
         rc.X = Right - rc.Width / 2;
         rc.Y = Top - rc.Height / 2;
         return rc;
      }

      private void OnTextDispaly_KeyPress(Object sender, KeyPressEventArgs e)
      {
         // Enter is intercepted only for a valid value; otherwise the key reaches the text box
         // unhandled.
         if (e.KeyChar == '\r' && _rangeDisplay.ValueValid)
         {
            e.Handled = true;
            InputCommand("{ENTER}");
         }
         else if (e.KeyChar == '\u001b')
         {
            // Escape closes without writing back, so the target keeps its text.
            e.Handled = true;
            Close();
         }
      }

      delegate void DisplayForDelegate(TVBVirtKeyBoard This, Control c, string kbdStyle);
      /// <summary>
      /// One static delegate takes the instance as a parameter, so no new delegate is created per
      /// call.
      /// </summary>
      static DisplayForDelegate s_DisplayForDelegate = delegate(TVBVirtKeyBoard This, Control c, string kbdStyle)
      {
         This.DisplayForCore(c, kbdStyle);
      };

      public void DisplayFor(Control c, string kbdStyle)
      {
         // Calls from other threads are marshalled synchronously to the UI thread with Invoke.
         if (this.InvokeRequired)
         {
            Invoke(s_DisplayForDelegate, this, c, kbdStyle);
         }
         else
         {
            this.DisplayForCore(c, kbdStyle);
         }
      }

      internal bool IsInstanceOrChild(Control c)
      {
         // The close button is not a child control, so it is checked alongside the keyboard
         // itself.
         return c == this || c == _closeBtn;
      }

      static char GetPasswordChar(Control c)
      {
         TVBTextBox txt = c as TVBTextBox;
         if (txt != null && txt.Password)
         {
            return txt.PasswordChar;
         }
         // The null character turns off masking for TextBox.PasswordChar.
         return '\0';
      }

      private void DisplayForCore(Control c, string kbdStyle)
      {
         // Reopening for the same control and style while visible changes nothing.
         if (_targetControl == c && this.KeyboardStyle == kbdStyle && this.Visible)
         {
            // Do not need to redraw.
            return;
         }

         this.Visible = false;
         ControlMetadata metadata = ControlMetadata.GetMetadata(c);
         Page page = metadata != null ? metadata.Page : null;
         // Page defaults are applied only when the target is on a different page than last time.
         if (page != null && _lastPageMetadata != page)
         {
            _lastPageMetadata = page;

            ControlMetadata ourMetadata = ControlMetadata.GetMetadata(this);
            if (_kbdRestoreProps.Count > 0)
            {
               // Restore old values.
               foreach (PropSetter s in _kbdRestoreProps)
               {
                  // Saved setters are replayed first to undo the previous page's defaults, then
                  // the list is cleared and refilled by the new page.
                  s.ApplyTo(this, page.Metadata);
               }
               _kbdRestoreProps.Clear();
            }
            page.ApplyDefaultsForPopupKeyboard(_kbdRestoreProps);
         }

         if (!Program.DesignerMode)
         {
            Control p = null;
            Control form = null;
            // Walks up from the target's parent: the nearest PageManager wins, else the nearest
            // Form met on the way, and the keyboard is reparented to it.
            for (Control t = c.Parent; t != null; t = t.Parent)
            {
               p = t as PageManager;
               if (p != null)
               {
                  break;
               }
               if (form == null)
               {
                  form = t as Form;
               }
            }
            if (p == null)
               p = form;
            if (p != null && this.Parent != p)
            {
               this.Parent = p;
            }
         }

         bool old = base.EnableSmoothLayoutTransition;
         this._textDisplay.Font = c.Font;
         this._textDisplay.PasswordChar = GetPasswordChar(c);
         // Smooth layout transitions are off while font, validation and style change, then
         // restored.
         this.EnableSmoothLayoutTransition = false;
         int height = _rangeDisplay.Bounds.Height;
         _rangeDisplay.Initialize(c);
         // A change in strip height alters the overall size, so a forced refresh follows.
         if (_rangeDisplay.Bounds.Height != height)
         {
            _Refresh(true);
         }
         SetControl(c, kbdStyle);

         EnableSmoothLayoutTransition = old;
         // Placement needs the final size, so it runs after the style and validation changes.
         SetPlacementAround(c);

         this.Visible = true;
         this.BringToFront();
         _closeBtn.BringToFront();
         _textDisplay.Focus();
         EventHandler handler = Opened;
         if (handler != null)
         {
            handler(this, EventArgs.Empty);
         }
      }

      private void SetPlacementAround(Control c)
      {
         // Target bounds are converted from its parent's coordinates to the keyboard parent's
         // coordinates through screen coordinates.
         Rectangle rect = c.Parent.RectangleToScreen(c.Bounds);
         rect = this.Parent.RectangleToClient(rect);

         // The union includes the close button overhang, and ourMargin records how far that union
         // extends past the keyboard's top-left.
         Rectangle ourBounds = Rectangle.Union(this.Bounds, GetCloseBtnPos());
         Point ourMargin = new Point(ourBounds.Left - this.Left, this.Top - ourBounds.Top);

         // Aligns the text box with the target: target at (50,200), text box at (4,4) and margin
         // (0,16) give a union at (46,180) and a final location of (46,196), which puts the text
         // box at (50,200).
         ourBounds.X = rect.Left - _textDisplay.Left - ourMargin.X;
         ourBounds.Y = rect.Top - _textDisplay.Top - ourMargin.Y;
         Size s = Parent.ClientSize;
         // The union is shifted back inside the parent's client area; the left and top clamps run
         // last, so they win when the keyboard is larger than the parent.
         if (ourBounds.Right > s.Width)
            ourBounds.X -= ourBounds.Right - s.Width;
         if (ourBounds.X < 0)
            ourBounds.X = 0;
         if (ourBounds.Bottom > s.Height)
            ourBounds.Y -= ourBounds.Bottom - s.Height;
         if (ourBounds.Y < 0)
            ourBounds.Y = 0;

         this.Location = new Point(ourBounds.X + ourMargin.X, ourBounds.Y + ourMargin.Y);
      }

      protected override string TargetKeyboardLocale
      {
         get
         {
            // The target's preferred locale is used when it offers one, otherwise the default
            // locale.
            ILocaleProvider provider = _targetControl as ILocaleProvider;
            if (provider != null && !String.IsNullOrEmpty(provider.PreferredLocale))
               return provider.PreferredLocale;
            return LayoutResource.DefaultLocale;
         }
      }

      /// <summary>
      /// Flat X button painted by ButtonRenderer with the keyboard's frame colour; it lives in the
      /// keyboard's parent and its click closes the keyboard.
      /// </summary>
      class CloseButton : TVBButton
      {
         private TVBVirtKeyBoard _kbd;

         public CloseButton(TVBVirtKeyBoard kbd)
         {
            _kbd = kbd;
            this.Visible = false;
            Text = "X";
            this.ButtonRenderingStyle = Rendering.RenderingStyle.Flat;
         }
         /// <summary>
         /// Left empty so that no background is painted before OnPaint draws the button.
         /// </summary>
         protected override void OnPaintBackground(PaintEventArgs e)
         {
         }
         protected override void OnPaint(PaintEventArgs e)
         {
            bool isEnabled = false;

            // If reading Font throws, the error is logged and a cached default button font is used
            // instead.
            Font fnt = null;
            try
            {
               fnt = this.Font;
            }
            catch (Exception ex)
            {
               Jalvador.HMI.Support.TelteRix.WriteLine("Error getting font for " + this.Name, ex);
               fnt = FontCache.DefaultButtonFont;
            }
            try
            {
               // While pushed, a distinguishable background is used and the normal background
               // becomes the stroke colour.
               Color buttonBackColor = IsPushed ? Utilities.GetDestinguishableColor(0.6F, 0.6F, BackColor) : BackColor;
               Color buttonStrokeColor = IsPushed ? BackColor : ForeColor;
               Jalvador.HMI.Support.ButtonRenderer.Draw_Win8Framed(e.Graphics, ClientRectangle,
                  _content, null, buttonBackColor, buttonStrokeColor,
                  _kbd.FrameColor, fnt, /*dynamicFont*/ null, ButtonCornerRadius, IsPushed, isEnabled);
            }
            catch (Exception ex)
            {
               TelteRix.WriteLine(ex);
            }
         }

         protected override void OnClick(EventArgs e)
         {
            base.OnClick(e);
         }
      };

      /// <summary>
      /// Default 32 by 32 pixel button size, used by ResizeFromButtonSize until ButtonWidth or
      /// ButtonHeight is set.
      /// </summary>
      private int _buttonWidth = 16 * 2;
      private int _buttonHeight = 16 * 2;
   }
}
