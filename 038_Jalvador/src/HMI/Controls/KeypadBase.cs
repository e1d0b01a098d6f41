#define SPECIALFEATURE

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Drawing.Design;
using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMI.Support;
using ButtonRenderer = Jalvador.HMI.Support.ButtonRenderer;

namespace Jalvador.HMI.Controls
{
    public class KeypadBase : System.Windows.Forms.Control
    {
        #region static constant
        private const int WM_SETFOCUS = 0x0007;
        private const int WM_KILLFOCUS = 0x0008;
        private const int WM_WINDOWPOSCHANGED = 0x0047;

        private const string s_singleSpace = " ";
        #endregion subclass
        #region sub fields
        private KeyRenderer _renderer;
        internal DefaultRenderParamDictionary _defaultRenderParams;
        #endregion sub fields

        /// <summary>
        /// Gets the renderer.
        /// </summary>
        /// <value>The renderer.</value>
        internal KeyRenderer Renderer
        {
            get { return _renderer; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeypadBase"/> class.
        /// </summary>
        public KeypadBase()
            :this(null)
        {
        }
        bool _pressKeyOnMouseMove = true;
        System.Collections.Generic.Stack<string> _stackHistory = new Stack<string>();
        bool _enterEnabled = true; 
        /// <summary>
        /// Initializes a new instance of the <see cref="KeypadBase"/> class with a default renderer.
        /// </summary>
        internal KeypadBase(DefaultRenderParamDictionary defaultRenderParams)
        {
            _defaultRenderParams = defaultRenderParams;
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            WndProcHook.HookWndProc(this, WndProcCallback, WM_SETFOCUS);
            WndProcHook.HookWndProc(this, WndProcCallback, WM_KILLFOCUS);
            WndProcHook.HookWndProc(this, WndProcCallback, WM_WINDOWPOSCHANGED);
        }

        int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
        {
            handled = ((msg == WM_SETFOCUS) || (msg == WM_KILLFOCUS));
            if (msg == WM_WINDOWPOSCHANGED)
            {
                this.OnWindowPosChanged(this, new IntPtr(lParam));

            }
            return 0;
        }

        /// <summary>
        /// Called when [window pos changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="wndPosStruct">The WND position struct.</param>
        protected virtual void OnWindowPosChanged(Control sender, IntPtr wndPosStruct)
        {

        }

        protected override void Dispose(bool disposing)
        {

            if (disposing)
            {
                if (_holdKeyTimer != null)
                {
                    _holdKeyTimer.Dispose();
                    _holdKeyTimer = null;
                }
            }
            base.Dispose(disposing);
        }

        CanvasBitmap _bmpPrePainted;
        bool _nextPaintCached;
        /// <summary>
        /// Paints the control.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnPaint(PaintEventArgs e)
        {

            if (_bmpPrePainted != null)
            {

                bool isSplit = _bmpPrePainted.MatchSize(this.Size) ||
                    e.ClipRectangle == _bmpPrePainted.Bounds;
                if (isSplit) 
                {
                    _bmpPrePainted.DrawTo(e.Graphics);
                }
                if (_bmpPrePainted != null)
                {
                    _bmpPrePainted.Dispose();
                    _bmpPrePainted = null;
                }
                if (isSplit)
                    return;
            }

            if ((_bmpSfcProvider != null) && (!e.ClipRectangle.IsEmpty))
            {
                var bmpSfc = _bmpSfcProvider.GetBitmap(e.ClipRectangle.Width, e.ClipRectangle.Height);
                try
                {
                    using (var g = bmpSfc.GetGraphics())
                    {
                        PaintEventArgs backPea = new PaintEventArgs(g, new Rectangle());
                        base.OnPaintBackground(backPea);
                        _renderer.DoPaint(backPea, -(e.ClipRectangle.Location.X), -(e.ClipRectangle.Location.Y));
                    }
                    bmpSfc.DrawTo(e.Graphics, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height);
                }
                finally
                {
                    _bmpSfcProvider.ReturnBitmap(bmpSfc);
                }
            }
            else
            {
                _renderer.DoPaint(e, 0, 0);
            }

            base.OnPaint(e);
        }
        /// <summary>
        /// Paints the background.
        /// </summary>
        /// <param name="pevent">The event arguments.</param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            if (_nextPaintCached && this.EnableSmoothLayoutTransition)
            {
                this.CacheRendering(pevent);
                _nextPaintCached = false;
                return;
            }

            if (this.EnableSmoothButtonStateTransition)
            {
                if (!pevent.ClipRectangle.IsEmpty)
                    return;
            }
            
            base.OnPaintBackground(pevent);
            if (!Renderer.HasContent)
            {
                using (SolidBrush sb = new SolidBrush(
                    Jalvador.HMI.Support.Utilities.GetDestinguishableColor(0.5f, 0.4f, this.BackColor))
                    )
                {
                    using (Font ft = new Font(this.Font.Name, 8.0f, FontStyle.Italic))
                    {
                        Rectangle rect = this.ClientRectangle;
                        TextRenderHelper.DrawText(pevent.Graphics,
                            "No layout loaded",
                            ft,
                            sb,
                            ref rect,
                            null);
                    }
                }
            }
        }


        /// <summary>
        /// Renders the single key.
        /// </summary>
        /// <param name="k">The key</param>
        internal void RenderSingleKey(Key k)
        {
            Invalidate(k.DrawRect);
        }


        Key _lastKeyDown;


        private void StartHoldKeyTimer()
        {
            if (_holdKeyTimer == null)
            {
                _holdKeyTimer = new Timer();
                this._holdKeyTimer.Tick += new EventHandler(OnHoldKeyTimer);
                _holdKeyTimer.Interval = HoldKeyTriggerDelay;
            }
            else
            {
                _holdKeyTimer.Enabled = false;
            }
            _holdKeyTimer.Enabled = true;
        }

        private void StopHoldKeyTimer()
        {
            if (_holdKeyTimer != null)
            {
                _holdKeyTimer.Enabled = false;
            }
        }

        private void OnHoldKeyTimer(object sender, EventArgs e)
        {
            Point p = this.PointToClient(MousePosition);
            StopHoldKeyTimer();
            this.KeyReleased(p.X, p.Y, true);
        }

        /// <summary>
        /// keypad cmd stream handler
        /// </summary>
        public event Jalvador.HMI.Support.CommandStreamHandler CommandStream;

        /// <summary>
        /// Occurs when [enter value].
        /// </summary>
        public event EventHandler EnterValue;

        #region Button event

        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            if ((_lastKeyDown != null) && (!this.IsPopupDisplayed))
            {
                _lastKeyDown.SetState(Key.StatePressed, false);
                RenderSingleKey(_lastKeyDown);
                _lastKeyDown = null;
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Called when [mouse down].
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && (!this.IsPopupDisplayed))
            {
                _pressKeyOnMouseMove = true;
                TryPressKey(e.X, e.Y);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Called when [mouse move].
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && (_pressKeyOnMouseMove) && (!this.IsPopupDisplayed))
            {
                TryPressKey(e.X, e.Y);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Called when [mouse up].
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && (!this.IsPopupDisplayed))
            {
                KeyReleased(e.X, e.Y, false);
            }

            _pressKeyOnMouseMove = true;

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Tries the press key.
        /// </summary>
        /// <param name="x">The X - coordinate.</param>
        /// <param name="y">The Y - coordinate.</param>
        public void TryPressKey(int x, int y)
        {
            Key key = _renderer.FindKeyByPos(x, y);
            if ((key != null) && key.CheckState(Key.StateEnabled))
            {
                if ((_lastKeyDown == null) || (key != _lastKeyDown) || (!_lastKeyDown.CheckState(Key.StatePressed)))
                {
                    StopHoldKeyTimer();
                    key.SetState(Key.StatePressed, true);
                    this.RenderSingleKey(key);

                    if (key.Def.HoldCmd != null)
                    {
                        this.StartHoldKeyTimer();
                    }

                    if (_lastKeyDown != null)
                    {
                        _lastKeyDown.SetState(Key.StatePressed, false);
                        this.RenderSingleKey(_lastKeyDown);
                    }
                    _lastKeyDown = key;
                }
            }
        }


        /// <summary>
        /// Keys the released.
        /// </summary>
        /// <param name="x">The X</param>
        /// <param name="y">The Y</param>
        /// <param name="byTimer">if set to <c>true</c> [by timer].</param>
        private void KeyReleased(int x, int y, bool byTimer)
        {
            Key keyReleased = _lastKeyDown;
            if ((keyReleased != null) && keyReleased.CheckState(Key.StateEnabled))
            {
                Key keyFound = _renderer.FindKeyByPos(x, y);
                if (keyReleased == keyFound)
                {
                    if (byTimer)
                    {
                        if (keyReleased.Def.HoldCmd != null)
                        {
                            for (int i = 0; i < keyReleased.Def.HoldCmd.Length; i++)
                                InputKeyCmd(keyReleased, keyReleased.Def.HoldCmd[i]);
                        }
                    }
                    else
                    {
                        if (keyReleased.Def.Cmd != null)
                        {
                            for (int i = 0; i < keyReleased.Def.Cmd.Length; i++)
                                InputKeyCmd(keyReleased, keyReleased.Def.Cmd[i]);
                        }
                    }
                }
                keyReleased.SetState(Key.StatePressed, false);
                _lastKeyDown = null;
                this.RenderSingleKey(keyReleased);
            }
            _pressKeyOnMouseMove = false;
        }

        private void InputKeyCmd(Key k, object cmd)
        {
            if (cmd is string)
            {
                InputCommand((string)cmd);
            }
            else
                if (cmd is LayoutDef.Row)
                {
                    OpenKeyExtender(k, cmd as LayoutDef.Row);
                }
        }

        KeyExtenderPopup _popup;
        internal void OpenKeyExtender(Key k, LayoutDef.Row row)
        {

            this._popup = new KeyExtenderPopup(this, k, row,
                this.Renderer.BtnHGap,
                this.Renderer.BtnVGap,
                this._layout.RenderParams);
            if (this._popup.IsWindowCreated)
            {
                this._popup.Closed += new EventHandler(OnKeyExtenderClosed);
                this._popup.Content.CommandStream += new CommandStreamHandler(OnCommandFromExtender);
                this._popup.Show();
                this._popup.Content.Capture = true;
            }
            else
            {
                this._popup.Dispose();
                this._popup = null;
            }

        }

        private void OnCommandFromExtender(object sender, string cmd)
        {
            this.InputCommand(cmd);
        }

        private void OnKeyExtenderClosed(object sender, EventArgs dummy)
        {
            this._popup.Closed -= OnKeyExtenderClosed;
            this._popup.Dispose();
            this._popup = null;
        }

        /// <summary>
        /// Gets a value indicating whether the popup is displayed. (Extended keys)
        /// </summary>
        /// <value><c>true</c> if popup is displayed; otherwise, <c>false</c>.</value>
        protected bool IsPopupDisplayed
        {
            get { return this._popup != null; }
        }
        static int s_holdKeyTriggerDelay = 500;
        /// <summary>
        /// Gets or sets the hold key trigger delay.
        /// </summary>
        /// <value>The hold key trigger delay.</value>
        public static int HoldKeyTriggerDelay
        {
            get
            {
                return s_holdKeyTriggerDelay;
            }
            set
            {
                if (value <= 0)
                    s_holdKeyTriggerDelay = 0;
                else
                    s_holdKeyTriggerDelay = value;
            }
        }

        #endregion Button event
        #region input to cmd stream
        /// <summary>
        /// Inputs the command.
        /// </summary>
        /// <param name="cmd">The passed command.</param>
        /// <returns>True is handled</returns>
        protected bool InputCommand(string cmd)
        {
            this.raiseEnterValue = false;
            bool handled = InputCommandCore(cmd);
#if SPECIALFEATURE
            if ((this.raiseEnterValue) && (this.EnterEnabled))
            {
                if (this.EnterValue != null)
                    this.EnterValue(this, EventArgs.Empty);
            }
#endif
            this.raiseEnterValue = false;
            return handled;
        }
        bool raiseEnterValue = false;


        /// <summary>
        /// Inputs the command core.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns>true when command is handled</returns>
        protected virtual bool InputCommandCore(string cmd)
        {
            int dummy;
            if ((cmd.Length > 2) && (cmd[0] == '{'))
            {
                if (cmd.StartsWith(StrCmd.Load, StringComparison.OrdinalIgnoreCase))
                {
                    string layoutName = StrCmd.NextParam(cmd, StrCmd.Load.Length, out dummy);
                    if (string.IsNullOrEmpty(layoutName))
                    {
                        TelteRix.WriteLine("Empty keypad layout name");
                        return true;
                    }
                    LoadLayout(layoutName, null);
                    return true;
                }
#if SPECIALFEATURE
                if (cmd.StartsWith(StrCmd.PopLoad, StringComparison.OrdinalIgnoreCase))
                {
                    if (_stackHistory.Count > 0)
                    {
                        LoadLayout(_stackHistory.Pop(), null);
                    }
                    return true;
                }
                if (cmd.StartsWith(StrCmd.PushLoad, StringComparison.OrdinalIgnoreCase))
                {
                    if (this._layout != null)
                    {
                        _stackHistory.Push(_layout.Name);
                    }
                    return true;
                }
                if (cmd.StartsWith(StrCmd.DecimalSeparator, StringComparison.OrdinalIgnoreCase))
                {
                    InputCommand(DecimalSeparator);
                    return true;
                }
                if (cmd.StartsWith(StrCmd.Space, StringComparison.OrdinalIgnoreCase))
                {
                    InputCommand(s_singleSpace);
                    return true;
                }
                if (cmd.StartsWith(StrCmd.Enter, StringComparison.OrdinalIgnoreCase))
                {
                    if (this.EnterEnabled)
                    {
                        raiseEnterValue = true;
                    }
                    else
                        return true;
                }
#endif
            }
            //if not handled by itself, bypass it to the next level
            var cmdStreamHandler = CommandStream;
            if (cmdStreamHandler != null)
                cmdStreamHandler(this, cmd);
            return false;
        }

        #endregion

        /// <summary>
        /// Gets the rectangle (in cleint coordinate) available for rendering keypad.
        /// </summary>
        /// <returns>The keypad area.</returns>
        protected virtual Rectangle GetKeypadArea()
        {

            Rectangle rect = this.ClientRectangle;
            if ((_layout != null) && (_layout.Margin != null))
            {
                rect.X += _layout.Margin[0];
                rect.Y += _layout.Margin[1];
               
                rect.Width -= (_layout.Margin[0] + _layout.Margin[2]);
                rect.Height -= (_layout.Margin[1] + _layout.Margin[3]);
            }
            return rect;
        }

        /// <summary>
        /// Gets the keyboard layout with the given name.
        /// </summary>
        /// <param name="name">The keypad layout name.</param>
        /// <returns></returns>
        internal LayoutDef GetLayoutByName(string name)
        {
            if (this._layouts == null)
                return null;
            foreach (LayoutDef layout in this._layouts.Layouts)
            {
                if (string.Compare(layout.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return layout;
            }
            return null;
        }

        /// <summary>
        /// Gets the keypad layout with the given name and locale.
        /// </summary>
        /// <param name="name">The keypad layout name.</param>
        /// <param name="prefferedLocale">The preffered locale,</param>
        /// <returns></returns>
        internal LayoutDef GetLayoutByName(string name, string prefferedLocale)
        {
            if (this._layouts == null)
                return null;

            string locale = LayoutDef.LocaleFromName(name);
            int len;
            if (locale != null)
            {
                if (LayoutDef.CultureFromName(locale) != null)
                {
                    return GetLayoutByName(name);
                }
                //if locale is invalid culture name (e.g "phone"), just ignore it and follow the default path.
                len = name.Length;
                foreach (LayoutDef layout in this._layouts.Layouts)
                {
                    if (string.Compare(layout.Name, 0, name, 0, len, StringComparison.OrdinalIgnoreCase) == 0)
                        if ((len == layout.Name.Length) || (layout.Name[len] == '-'))
                            return layout;
                }
                return null;
            }

            if (!string.IsNullOrEmpty(prefferedLocale))
            {
                LayoutDef match = null;
                len = name.Length;
                foreach (LayoutDef layout in this._layouts.Layouts)
                {
                    if (string.Compare(layout.Name, 0, name, 0, len, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (layout.Name.Length == len) //exact match
                            match = layout;
                        else
                        {
                            string layoutLocale = LayoutDef.LocaleFromName(layout.Name);
                            if (string.Compare(layoutLocale, prefferedLocale, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return layout;
                            }
                        }
                    }
                }
                return match;
            }

            return GetLayoutByName(name);
        }

        /// <summary>
        /// Loads the keyboard layout with a given name.
        /// </summary>
        /// <param name="name">The keyboard layout name. When including locale, it's formed like "layoutName-locale"</param>
        /// <param name="prefferedLocale">The locale used for looking up the layout.</param>
        /// <returns>
        /// True if type is valid.
        /// </returns>
        public bool LoadLayout(string name, string prefferedLocale)
        {
            LayoutSet layouts = this._layouts;
            if (layouts != null)
            {
                lock (layouts)
                {
                    if (name == null)
                    {
                        this.LoadLayoutDef(null);
                        return true;
                    }
                    LayoutDef layout = GetLayoutByName(name, prefferedLocale);
                    if (layout != null)
                    {
                        if (layout != this._layout)
                            this.LoadLayoutDef(layout);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the name of the keypad layout.
        /// </summary>
        /// <value>The name of the keypad layout.</value>
        public string LayoutName
        {
            get { return _layout == null ? null : _layout.Name; }
        }

        internal void SetLayouts(LayoutSet layouts)
        {
            if (this._layouts != layouts)
            {
                this.LoadLayout(null, null);
            }
            this._layouts = layouts;
        }

        public LayoutSet LayoutSet
        {
            get { return this._layouts; }
        }

        public event EventHandler LayoutLoaded;

        internal virtual void LoadLayoutDef(LayoutDef layout)
        {
            this._lastKeyDown = null;
            this._layout = layout;
            if (_renderer != null)
            {
                RenderParamDictionary masterParam 
                    = _layouts == null ? null : _layouts.RenderParams;
                this._renderer.InitContent(layout, masterParam);
                if (this._renderer.HasContent)
                {
                    Rectangle paintingArea = this.GetKeypadArea();
                    _renderer.RecalcLayout(paintingArea, false);
                    _nextPaintCached = true;
                    this.UpdateEnterKeyEnabledState(false);
                }
            }

            if (this.LayoutLoaded != null)
            {
                LayoutLoaded(this, EventArgs.Empty);
            }

            this.Invalidate();
        }

        /// <summary>
        /// Calculates the size from button size.
        /// </summary>
        /// <param name="buttonWidth">Width of the button.</param>
        /// <param name="buttonHeight">Height of the button.</param>
        /// <returns>The calculated size.</returns>
        public virtual Size CalculateSizeFromButtonSize(int buttonWidth, int buttonHeight)
        {
            if (this.Renderer.HasContent)
            {
                Size sz = this.Renderer.CalculateSizeFromButtonSize(buttonWidth, buttonHeight);

                if ((this._layout != null) && (this._layout.Margin != null))
                {


                    sz.Width += (this._layout.Margin[0] + this._layout.Margin[2]);
                    sz.Height += (this._layout.Margin[1] + this._layout.Margin[3]);
                }
                return sz;
            }
            else
                return new Size(0, 0);
        }


        /// <summary>
        /// Caches the rendering.
        /// </summary>
        /// <param name="pa">The paint arguments.</param>
        protected void CacheRendering(PaintEventArgs pa)
        {
            if (this._bmpPrePainted != null)
            {
                this._bmpPrePainted.Dispose();
                this._bmpPrePainted = null;

            }
            _bmpPrePainted = _renderer.CaptureBitmap(pa.ClipRectangle);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the smooth transition when the layout changed is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if enable smooth layout transition; otherwise, <c>false</c>.
        /// </value>
        protected bool EnableSmoothLayoutTransition
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether the smooth transition when state of key changed is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if smooth transition for key state is enabled; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This is mainly for switching between different states (up/down) of the key, since when the user pushes 
        /// a key, the rendering is done in several steps (rendering up state, then rendering down state) 
        /// and users are exposed to the visual effect. By setting this property to true,
        /// the control will do rendering in an offscreen surface first and only refreshes screen at once when 
        /// the rendering work is done.
        /// </remarks>
        protected bool EnableSmoothButtonStateTransition
        {
            get

            {
                return _bmpSfcProvider != null;
            }
            set
            {
                if (value != (this._bmpSfcProvider != null))
                {
                    if (value == true)
                    {
                        _bmpSfcProvider = CanvasCache.Instance;
                    }
                    else
                    {
                        _bmpSfcProvider = null;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [handle created].
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            _renderer = new KeyRenderer(this, this._defaultRenderParams);
            if (this._layout != null)
            {
                this.LoadLayoutDef(this._layout);
            }
            base.OnHandleCreated(e);
        }


        /// <summary>
        /// Finds another layout with the same base name as the given layout.
        /// </summary>
        /// <param name="layout">The current layout.</param>
        /// <returns>The next language layout, or null if there is none.</returns>
        internal LayoutDef FindNextLanguageLayout(LayoutDef layout)
        {
            if (this._layouts == null)
                return null;
            string baseName = System.IO.Path.GetFileNameWithoutExtension(layout.Name);
            foreach (LayoutDef candidate in this._layouts.Layouts)
            {
                if ((string.Compare(candidate.Name, layout.Name, StringComparison.OrdinalIgnoreCase) != 0) &&
                    (string.Compare(System.IO.Path.GetFileNameWithoutExtension(candidate.Name), baseName, StringComparison.OrdinalIgnoreCase) == 0))
                    return candidate;
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the background color of the control.
        /// </summary>
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                if (_renderer != null)
                    _renderer.CanvasColor = value;
                base.BackColor = value;
            }
        }

        /// <summary>
        /// Decimal separator symbol to be used for {DM}
        /// </summary>
        public static string DecimalSeparator = ".";

        internal class Key
        {
            public const byte StatePressed = 2;
            public const byte StateEnabled = 1;
            public Rectangle DrawRect;
            public KeyDef Def;
            public byte State;
            public int Row;
            public RenderParameters RenderParams;
            public int FontIndex;
            public int AltFontIndex;
            internal Key(KeyDef def, int row, FontStore fonts, RenderParameters rp)
            {
                this.Def = def;
                this.Row = row;
                this.FontIndex = fonts.AddFont(rp.Font);
                this.AltFontIndex = fonts.AddFont(rp.AltFont);
                if (this.AltFontIndex == 0)
                    this.AltFontIndex = 1;
                this.RenderParams = rp;
                this.Content = new ButtonContent() { WrapText = false, Text = def.DisplayText };
                this.State = StateEnabled;
            }
            public bool CheckState(byte state)
            {
                return ((this.State & state) == state);
            }
            public void SetState(byte state, bool set)
            {
                if (set)
                {
                    this.State |= state;
                }
                else
                {
                    this.State &= (byte)(~(int)state);
                }
            }

            public ButtonContent Content;

        }



        internal static class StrCmd
        {
            //control command 

            public const string Load = "{LOAD}";



            public const string PopLoad = "{POPLOAD}";


            public const string PushLoad = "{PUSHLOAD}";


            public const string Esc = "{ESC}";

#if SPECIALFEATURE
            public const string Left = "{LEFT}";
            public const string Right = "{RIGHT}";
            public const string Enter = "{ENTER}";
            public const string BackSpace = "{BS}";
            public const string Clear = "{CLEAR}";


            public const string Language = "{LANG}";

            public const string DecimalSeparator = "{DS}";

            /// <summary>
            /// A single space character
            /// </summary>
            public const string Space = "{SPC}";
#endif
            public static int GetSpecialCommand(string cmd)
            {
                if (string.IsNullOrEmpty(cmd))
                    return 0;
                int pos = 0;
                if (cmd[pos] == '{')
                {
                    while ((pos < cmd.Length) && (cmd[pos] != '}')) pos++;
                    if (pos < cmd.Length)
                        return pos + 1;
                }
                return 0;
            }

            public static string NextParam(string cmd, int startPos, out int nextPos)
            {
                int pos = startPos;
                bool skipSpaces = true;
                while (pos < cmd.Length)
                {
                    if (skipSpaces)
                    {
                        if (char.IsWhiteSpace(cmd[pos]))
                        {
                            pos++;
                        }
                        else
                            skipSpaces = false;
                    }
                    else
                    {
                        if (char.IsWhiteSpace(cmd[pos]))
                            break;
                        else
                            pos++;
                    }
                }
                if (pos > startPos)
                {
                    nextPos = 1;
                    return cmd.Substring(startPos, pos - startPos).TrimStart();
                }
                else
                {
                    nextPos = -1;
                    return null;
                }
            }



        }

        /// <summary>
        /// The backend (renderer) of keypad. Managing the keys and do the rendering.
        /// </summary>
        internal class KeyRenderer : IDisposable
        {

            private Key[] _keys;
            private LayoutDef _layout;
            private Control _owner;

            public Color CanvasColor;

            private int[] _overwriteBtnGap;
            private FontStore _fonts = new FontStore();
            private DefaultRenderParamDictionary _defaultRenderParams;

            private Rectangle _lastLayoutRect;
            private string _lastLayoutName;

            private bool _displayAltText = true;

            public KeyRenderer(Control owner, DefaultRenderParamDictionary defaultRenderParams)
            {
                this._defaultRenderParams = defaultRenderParams == null ? new DefaultRenderParamDictionary() : defaultRenderParams;
                this._owner = owner;
            }

            public void Dispose()
            {
                this._fonts.Clear();
                this._owner = null;
                this._layout = null;
                this._keys = null;
            }

            private void RenderKey_Win8(Graphics g, Key key, byte state, int paintOffsetX, int paintOffsetY)
            {
                Rectangle rect = key.DrawRect;
                rect.Offset(paintOffsetX, paintOffsetY);

                RenderParameters rp = key.RenderParams;

                bool pressed = (state & Key.StatePressed) != 0;
                if (key.RenderParams.RoundingRadius.Value > 0)
                {
                    if (_displayAltText && (key.Def.AltText != null))
                    {
                        if ((state & Key.StateEnabled) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);

                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content, key.Def.AltText,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);

                        }
                        else
                        {
                            ButtonRenderer.Draw_Win8_Rounded(g, rect, key.Content, key.Def.AltText,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value,
                                pressed, false);
                        }
                    }
                    else
                        if ((state & Key.StateEnabled) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);

                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content,
                                key.Def.AltText,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);

                        }
                        else
                        {
                            ButtonRenderer.Draw_Win8_Rounded(g, rect, key.Content, null,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], null,
                                key.RenderParams.RoundingRadius.Value,
                                pressed, false);
                        }
                }
                else
                    if (_displayAltText && key.Def.AltText != null)
                    {
                        if ((state & Key.StateEnabled) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);
                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content, key.Def.AltText,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);

                        }
                        else
                        {
                            ButtonRenderer.Draw_Win8(g, rect, key.Content, key.Def.AltText,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                pressed, false);
                        }
                    }
                    else
                        if ((state & Key.StateEnabled) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);

                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content, key.Def.AltText,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);

                        }
                        else
                        {
                            ButtonRenderer.Draw_Win8(g, rect, key.Content, null,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], null,
                                pressed, false);
                        }
            }


            private void RenderKey_3DEdge(Graphics g, Key key, byte state, int paintOffsetX, int paintOffsetY)
            {
                Rectangle rect = key.DrawRect;
                rect.Offset(paintOffsetX, paintOffsetY);
                RenderParameters rp = key.RenderParams;

                bool pressed = (Key.StatePressed & state) != 0;
                if (key.RenderParams.RoundingRadius.Value > 0)
                {
                    if (_displayAltText && (key.Def.AltText != null))
                    {
                        if ((Key.StateEnabled & state) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);

                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content, key.Def.AltText,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);
                        }
                        else
                        {
                            ButtonRenderer.Draw_3DEdge_Rounded(g, rect, key.Content, key.Def.AltText,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);
                        }
                    }
                    else
                        if ((Key.StateEnabled & state) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);

                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content, null,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);

                        }
                        else
                        {
                            ButtonRenderer.Draw_3DEdge_Rounded(g, rect, key.Content, null,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], null,
                                key.RenderParams.RoundingRadius.Value, pressed, false);
                        }
                }
                else
                    if (_displayAltText && key.Def.AltText != null)
                    {
                        if ((Key.StateEnabled & state) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);
                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content, key.Def.AltText,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);

                        }
                        else
                        {
                            ButtonRenderer.Draw_3DEdge(g, rect, key.Content, key.Def.AltText,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                pressed, false, false);
                        }
                    }
                    else
                        if ((Key.StateEnabled & state) == 0)
                        {
                            Color color = Utilities.GetBColorBetween(CanvasColor,
                                Utilities.GetBrightness(rp.BrushText.Color), 0.50f);

                            ButtonRenderer.Draw_Win8Framed(g, rect, key.Content, key.Def.AltText,
                                CanvasColor, color, color,
                                _fonts[key.FontIndex], _fonts[key.AltFontIndex],
                                key.RenderParams.RoundingRadius.Value, pressed, false);

                        }
                        else
                        {
                            ButtonRenderer.Draw_3DEdge(g, rect, key.Content, null,
                                pressed ? rp.BrushFace_d.Color : rp.BrushFace.Color,
                                pressed ? rp.BrushText_d.Color : rp.BrushText.Color,
                                _fonts[key.FontIndex], null,
                                pressed, false, false);
                        }
            }

            private void RenderKey(Graphics g, Key key, byte state, int paintOffsetX, int paintOffsetY)
            {
                if (key.RenderParams.RenderingStyle.Value == RenderingStyle.Classic3D)
                    RenderKey_3DEdge(g, key, state, paintOffsetX, paintOffsetY);
                else
                    RenderKey_Win8(g, key, state, paintOffsetX, paintOffsetY);
            }

            public DefaultRenderParamDictionary DefaultRenderParams
            {
                get { return _defaultRenderParams; }
            }

            /// <summary>
            /// for the given key, find out the list of render parameters, and combine with the master rendering parameter
            /// </summary>
            /// <param name="k"></param>
            /// <param name="master"></param>
            /// <returns></returns>
            private RenderParameters GetRenderParams(KeyDef k, RenderParamDictionary master)
            {
                RenderParameters individualParam = k.RenderParams;
                string matchedName = individualParam != null ? (individualParam.BasedOn ?? individualParam.Name ?? k.InheritedRenderParamsName) : k.InheritedRenderParamsName;

                if (matchedName != null)
                {
                    foreach (RenderParameters rp in master.Params)
                    {
                        if (string.Compare(rp.Name, matchedName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (individualParam == null) return rp;
                            RenderParameters rp1 = new RenderParameters(individualParam);
                            rp1.Combine(rp);
                            return rp1;
                        }
                    }
                }
                return master.Params[0];
            }

            /// <summary>
            /// Initialize the object with the specified layout data.
            /// </summary>
            /// <param name="layout">The layout object.</param>
            /// <param name="masterParams">The master parameter.</param>
            public void InitContent(LayoutDef layout, RenderParamDictionary masterParams)
            {
                if (object.ReferenceEquals(layout, this._layout))
                    return;
                this._keys = null;
                this._lastLayoutName = null;
                this._layout = layout;
                if (this._layout == null)
                    return;

                //count the total number of key
                int numKey = 0;
                foreach (LayoutDef.Row row in layout.Rows)
                {
                    numKey += row.Keys.Count;
                }

                int keyIndex = 0;
                this._keys = new Key[numKey];
                Font baseFont = _owner.Font;
                this._fonts.SetDefaultFont(baseFont, null);
                int rowIndex = 0;

                RenderParamDictionary paramsLayoutMaster = null;
                if (layout.RenderParams != null)
                {
                    paramsLayoutMaster = new RenderParamDictionary(layout.RenderParams.Params);
                    paramsLayoutMaster.Combine(masterParams);
                    paramsLayoutMaster.Combine(this._defaultRenderParams);
                }
                else
                {
                    if (masterParams != null)
                    {
                        paramsLayoutMaster = new RenderParamDictionary(masterParams.Params);
                        paramsLayoutMaster.Combine(this._defaultRenderParams);
                    }
                    else
                    {
                        paramsLayoutMaster = _defaultRenderParams;
                    }
                }

                this.RenderParams = paramsLayoutMaster;
                foreach (LayoutDef.Row row in layout.Rows)
                {
                    foreach (KeyDef k in row.Keys)
                    {
                        RenderParameters rp = GetRenderParams(k, paramsLayoutMaster);
                        _keys[keyIndex] = new Key(k, rowIndex, this._fonts, rp);
                        keyIndex++;
                    }
                    rowIndex++;
                }
            }


            /// <summary>
            /// Recalculates the layout.
            /// </summary>
            /// <param name="layoutRect">The layout rect.</param>
            /// <param name="forced">if set to <c>true</c> [forced].</param>
            public void RecalcLayout(Rectangle layoutRect, bool forced)
            {

                if (this._layout == null)
                    return;
                if ((!forced) &&
                    _lastLayoutRect.Equals(layoutRect) &&
                    (string.Compare(_lastLayoutName, this._layout.Name, StringComparison.OrdinalIgnoreCase) == 0))
                    return;
                this._lastLayoutRect = layoutRect;
                this._lastLayoutName = this._layout.Name;
                Rectangle rect = layoutRect;
                if ((rect.Width <= 0) || (rect.Height <= 0))
                {
                    //The window is too small. can't do layout in such a situation since there is no client area
                    //ignore it.
                    return;
                }
                else
                {
                    int hGap = this._overwriteBtnGap == null ? this._layout.BtnHGap : this._overwriteBtnGap[0];
                    int vGap = this._overwriteBtnGap == null ? this._layout.BtnVGap : this._overwriteBtnGap[1];
                    //determine button width
                    double buttonSize = rect.Width;
                    foreach (LayoutDef.Row row in this._layout.Rows)
                    {
                        double totalExtraGap = 0;
                        int numSep = 0;
                        double totalWidth = 0;
                        foreach (KeyDef k in row.Keys)
                        {
                            totalWidth += k.Width;
                            totalExtraGap += k.ExtraGapWidth;
                            if (k.Cmd != null) numSep++;
                        }
                        double totalGap = (numSep > 0 ? numSep - 1 : 0) + totalExtraGap;

                        double remainingSpace = rect.Width - totalGap * hGap;
                        if (totalWidth > 0)
                        {
                            double size = remainingSpace / totalWidth;
                            if (size < buttonSize)
                                buttonSize = size;
                        }
                    }
                    if (buttonSize < 0) buttonSize = 0;

                    //determine button height
                    double buttonHeight = rect.Height;
                    if (this._layout.Rows.Length > 0)
                    {
                        buttonHeight = (rect.Height - (this._layout.Rows.Length - 1) * vGap) / (double)(this._layout.Rows.Length);
                    }

                    if (buttonHeight < 0) buttonHeight = 0;
                    this.RecalcLayout(rect, buttonSize, buttonHeight);

                }

            }



            public void RecalcLayout(Rectangle layoutRect, double buttonW, double buttonH)
            {
                int hGap = this._overwriteBtnGap == null ? this._layout.BtnHGap : this._overwriteBtnGap[0];
                int vGap = this._overwriteBtnGap == null ? this._layout.BtnVGap : this._overwriteBtnGap[1];
                int keyIdx = 0;
                int rowIndex = 0;


                while (keyIdx < this._keys.Length)
                {
                    double left = layoutRect.X;
                    double top = rowIndex * (buttonH + vGap) + layoutRect.Y;
                    for (; keyIdx < this._keys.Length; keyIdx++)
                    {
                        if (this._keys[keyIdx].Row != rowIndex)
                        {
                            rowIndex = this._keys[keyIdx].Row;
                            break;
                        }
                        Key k = this._keys[keyIdx];
                        k.DrawRect.X = (int)(left + 0.499);
                        k.DrawRect.Y = (int)(top + 0.499);
                        k.DrawRect.Width = (int)(k.Def.Width * buttonW) + (int)(k.Def.ExtraGapWidth * hGap);
                        k.DrawRect.Height = (int)(k.Def.Height * buttonH) + (int)(k.Def.ExtraGapHeight * vGap);
                        left += k.DrawRect.Width;

                        if (k.Def.Cmd != null)
                            left += hGap;
                    }
                }
            }
            /// <summary>
            /// Calculate the bounding rectangle from button size.
            /// </summary>
            /// <param name="buttonWidth">Width of the button.</param>
            /// <param name="buttonHeight">Height of the button.</param>
            /// <returns>The calculated size.</returns>
            public Size CalculateSizeFromButtonSize(int buttonWidth, int buttonHeight)
            {
                Size size = new Size();
                if (this._layout == null)
                    return size;

                int hGap = this._overwriteBtnGap == null ? this._layout.BtnHGap : this._overwriteBtnGap[0];
                int vGap = this._overwriteBtnGap == null ? this._layout.BtnVGap : this._overwriteBtnGap[1];

                double maximumWidth = 0, maximumHeight = 0;

                foreach (LayoutDef.Row row in this._layout.Rows)
                {
                    double width = 0;
                    double height = 0;

                    int seperatorCount = 0;
                    foreach (KeyDef k in row.Keys)
                    {
                        width += k.Width * buttonWidth + k.ExtraGapWidth * hGap;

                        if (k.Cmd != null)
                        {
                            width += hGap;
                            seperatorCount++;
                        }

                        double keyHeight = k.Height * buttonHeight;
                        if (keyHeight > height)
                            height = keyHeight;
                    }
                    if (seperatorCount > 0)
                        width -= hGap;

                    if (maximumWidth < width)
                        maximumWidth = width;
                    maximumHeight += height;
                }

                //vertical
                maximumHeight += this._layout.Rows.Length > 1 ? (this._layout.Rows.Length - 1) * vGap : 0;
                //round from 0.499 ~ .
                size.Width = (int)(maximumWidth + 0.499);
                size.Height = (int)(maximumHeight + 0.499);
                return size;
            }

            internal Key FindKeyByPos(int x, int y)
            {
                if (this._keys != null)
                {
                    foreach (Key k in this._keys)
                    {
                        if ((k.Def.Cmd != null) && k.DrawRect.Contains(x, y))
                            return k;
                    }
                }
                return null;
            }


            public void DoPaint(PaintEventArgs e, int paintOffsetX, int paintOffsetY)
            {
                if (this._keys != null)
                {
                    foreach (Key k in this._keys)
                    {
                        if (k.Def.Cmd != null)
                        {
                            if (!(e.ClipRectangle.IsEmpty))
                            {
                                if (!(e.ClipRectangle.IntersectsWith(k.DrawRect)))
                                    continue;
                            }

                            RenderKey(e.Graphics, k, k.State, paintOffsetX, paintOffsetY);
                        }
                    }
                }
            }


            /// <summary>
            /// Captures the rendering in a snapshot bitmap.
            /// </summary>
            /// <param name="clipRect">The clip rectangle.</param>
            /// <returns>The snapshot bitmap containing current rendering.</returns>
            /// <remarks>
            /// The returned object's picture is aligned to the top-left of the client area bitmap(e.g in the case of clipped rectangle
            /// its top-left corner is cut off.)
            /// </remarks>
            public CanvasBitmap CaptureBitmap(Rectangle clipRect)
            {
                if ((this._lastLayoutRect.Width <= 0) &&
                    (this._lastLayoutRect.Height <= 0))
                    return null;
                Rectangle ownerRect = this._owner.ClientRectangle;

                CanvasBitmap bmp = new CanvasBitmap(ownerRect);
                using (Graphics g = bmp.GetGraphics())
                {
                    g.Clear(this._owner.BackColor);
                    if (clipRect.IsEmpty)
                    {
                        this.DoPaint(new PaintEventArgs(g, this._lastLayoutRect), 0, 0);
                    }
                    else
                    {
                        this.DoPaint(new PaintEventArgs(g, clipRect), -clipRect.X, -clipRect.Y);
                    }
                }

                return bmp;
            }


            public bool HasContent
            {
                get
                {
                    return this._keys != null;
                }
            }

            public Font DefaultFont
            {
                get
                {
                    return this._fonts[0];
                }
                set
                {
                    if (value == null)
                        throw new ArgumentNullException("DefaultFont");
                    _fonts.SetDefaultFont(value, null);
                }
            }


            /// <summary>
            /// Gets or sets the size of the button gap.
            /// </summary>
            /// <value>The size of the button gap.</value>
            public int[] OverwriteBtnGap
            {
                get { return this._overwriteBtnGap; }
                set
                {
                    this._overwriteBtnGap = value;
                }
            }

            public int BtnHGap
            {
                get
                {
                    if (this._overwriteBtnGap == null)
                    {
                        if (this._layout == null)
                            return 0;
                        return this._layout.BtnHGap;
                    }
                    else
                        return this._overwriteBtnGap[0];
                }
            }

            public int BtnVGap
            {
                get
                {
                    if (this._overwriteBtnGap == null)
                    {
                        if (this._layout == null)
                            return 0;
                        return this._layout.BtnVGap;
                    }
                    else
                        return this._overwriteBtnGap[1];
                }
            }


            internal RenderParamDictionary RenderParams { get; private set; }

            public bool DisplatAltText
            {
                get { return _displayAltText; }
                set { _displayAltText = value; }
            }

            public Key FindKeyByCommand(string keyCommand, bool ignoreCase)
            {
                if (_keys == null)
                    return null;
                var comp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                foreach (var k in _keys)
                {
                    if (k.Def.Cmd != null)
                    {
                        foreach (var o in k.Def.Cmd)
                        {
                            if (string.Compare(o.ToString(), keyCommand, comp) == 0)
                                return k;
                        }
                    }
                }
                return null;
            }
        }

        #region EnterEnabled Property
        /// <summary>
        /// Occurs when the EnabledEntered property is changed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Raised when EnterEnabled property changed")]
        [Browsable(true)]
        public event EventHandler EnterEnabledChanged;

        /// <summary>
        /// Raises the <see cref="E:EnteredEnabledChanged"/> event.
        /// </summary>
        protected virtual void OnEnterEnabledChanged()
        {
            UpdateEnterKeyEnabledState(true);
            if (EnterEnabledChanged != null)
                EnterEnabledChanged(this, EventArgs.Empty);
        }

        private void UpdateEnterKeyEnabledState(bool render)
        {
            var enterKey = GetEnterKey();
            if (enterKey != null)
            {
                if (enterKey.CheckState(Key.StateEnabled) != this.EnterEnabled)
                {
                    enterKey.SetState(Key.StateEnabled, this.EnterEnabled);
                    if (render)
                        RenderSingleKey(enterKey);
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the key dedicated for entering the text value becomes enabled or disabled
        /// when none of the key has a focus.
        /// </summary>
        /// <value><c>true</c> if Enabled; otherwise, <c>false</c>.</value>
        /// <remarks>In most cases there are no visual indication when Enabled status is changed.</remarks>
        public virtual bool EnterEnabled
        {
            get { return _enterEnabled; }
            set
            {
                if (_enterEnabled != value)
                {
                    _enterEnabled = value;
                    //here we didn't check whether the control has focus or not
                    //since the keypad doesn't handle the focus by itself... we rely 
                    //on outside for that.
                    this.OnEnterEnabledChanged();
                }
            }
        }

        internal virtual Key GetEnterKey()
        {
            return this.Renderer == null ? null : this.Renderer.FindKeyByCommand(StrCmd.Enter, true);
        }



        #endregion


        Timer _holdKeyTimer;
        internal LayoutSet _layouts;
        internal LayoutDef _layout;
        private BitmapSurfaceProvider _bmpSfcProvider;
    }

}
