/*
 * Hosts another form, the screen, inside a casing window and links the two through reflection.
 * EmbedScreenBase has to run first. It rebuilds the screen's MainMenu as a MenuStrip in a menu
 * panel, reparents the screen into a display panel, and caches members of the screen type and of a
 * type named by string in the screen's assembly. Subclasses then send keys through SendKey, react
 * to connection and data events via the virtual OnConnectedChanged and OnDataChanged, and request
 * exit or option pages. Activation is reported to the screen, close requests are turned into the
 * screen's exit call, and dragging on the form's own surface moves the window.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Jalvador.HMI.Casing
{
    public class CaseFormBase : Form
    {
        protected Form _screen;
        /// <summary>
        /// This maps casing controls to the key codes that the pendant button handlers send;
        /// subclasses fill it.
        /// </summary>
        protected Dictionary<Control, int> _btnScanCode = new Dictionary<Control, int>();

        /// <summary>
        /// These members are cached by EmbedScreenBase and stay null when the looked-up type lacks
        /// them. SendKey checks for null, but the exit, options, activation and Connected members
        /// are used directly, so the screen type has to provide them.
        /// </summary>
        MethodInfo _miDoExit;
        MethodInfo _miKeyPressed;
        EventInfo _eiDataChanged;
        MethodInfo _miShowOptions;
        PropertyInfo _piIsMainFormActive;

        EventInfo _eiConnectedChanged;
        PropertyInfo _piConnected;

        protected void EmbedScreenBase(Form screen, Panel panelMenu, Panel panelDisplay)
        {
            if (screen.Menu != null)
            {
                // Each top-level MenuItem is converted recursively. The strip is made transparent
                // and the panel is sized to its preferred size. Without a menu, the panel is
                // disposed, which removes it from the form.
                MenuStrip menu = new MenuStrip();
                menu.Stretch = false;
                menu.Margin = Padding.Empty;
                menu.Padding = Padding.Empty;
                foreach (MenuItem mi in screen.Menu.MenuItems)
                {
                    var newItem = MenuItem2ToolStripItem(mi);
                    newItem.BackColor = newItem.BackColor;
                    menu.Items.Add(newItem);
                }
                menu.BackColor = Color.Transparent;
                panelMenu.Size = menu.PreferredSize;
                panelMenu.Controls.Add(menu);
                panelMenu.Visible = true;
            }
            else
            {
                panelMenu.Dispose();
            }

            // A Form must stop being top-level before it can be added as a child control. It is
            // then sized to fill the display panel.
            screen.TopLevel = false;
            screen.MainMenuStrip = null;
            screen.FormBorderStyle = FormBorderStyle.None;
            this.TopLevel = true;
            screen.Bounds = panelDisplay.ClientRectangle;
            panelDisplay.Controls.Add(screen);
            screen.Visible = true;
            _screen = screen;

            Type screenType = _screen.GetType();
            _miDoExit = screenType.GetMethod("doExit", BindingFlags.NonPublic | BindingFlags.Instance);
            _miShowOptions = screenType.GetMethod("ShowOptions", BindingFlags.Public | BindingFlags.Instance);
            _piIsMainFormActive = screenType.GetProperty("IsMainFormActive", BindingFlags.Public | BindingFlags.Instance);

            _piConnected = screenType.GetProperty("Connected", BindingFlags.Public | BindingFlags.Instance);
            _eiConnectedChanged = screenType.GetEvent("ConnectedChanged", BindingFlags.Public | BindingFlags.Instance);
            if (_eiConnectedChanged != null)
            {
                // The handler is attached to this screen instance, so connection changes arrive in
                // the virtual OnConnectedChanged.
                _eiConnectedChanged.AddEventHandler(_screen, new EventHandler(OnConnectedChanged));
            }

            Assembly asm = _screen.GetType().Assembly;
            Type tbType = asm.GetType("Jalvador.HMIClient.TeachBox");
            _miKeyPressed = tbType != null ? tbType.GetMethod("KeyPressed", BindingFlags.NonPublic | BindingFlags.Static) : null;
            _eiDataChanged = tbType != null ? tbType.GetEvent("DataChanged", BindingFlags.NonPublic | BindingFlags.Static) : null;
            if (_eiDataChanged != null)
            {
                // The event is static and non-public, so its add accessor is fetched with
                // nonPublic set to true and invoked with a null target. The delegate binds this
                // form's OnDataChanged to the event's own handler type. CreateDelegate throws if
                // that type does not match the (uint, uint) signature.
                MethodInfo addEventHandlerMethod = _eiDataChanged.GetAddMethod(true);
                Type eventHandlerType = _eiDataChanged.EventHandlerType;
                MethodInfo myCallbackMI = this.GetType().GetMethod("OnDataChanged", BindingFlags.NonPublic | BindingFlags.Instance);
                Delegate callback = Delegate.CreateDelegate(eventHandlerType, this, myCallbackMI);
                addEventHandlerMethod.Invoke(null, new object[] { callback });
            }
        }

        protected virtual void OnConnectedChanged(object obj, EventArgs args)
        {
        }

        protected bool ClientConnected
        {
            // This unboxes the screen's Connected property, so it must be a bool and must have
            // been found by EmbedScreenBase.
            get { return (bool)_piConnected.GetValue(_screen, null); }
        }

        protected virtual void OnDataChanged(uint data1, uint data2)
        {
        }

        /// <summary>
        /// Only direct children of the form are visited. Each control's Bounds, in form
        /// coordinates, selects the matching region of the full-form images. Indicators, including
        /// BmpAreaKeyControl, get the pressed region as their bitmap for state 1 only.
        /// </summary>
        protected void InitBitmapButtons(Image imgPressed, Image imgHover, Image imgHoverOn)
        {
            foreach (Control c in this.Controls)
            {
                BmpAreaButtonBase btn = c as BmpAreaButtonBase;
                if (btn != null)
                {
                    Rectangle btnLocation = c.Bounds;
                    btn.SetHoverImage(imgHover, btnLocation);
                    btn.SetPressedImage(imgPressed, btnLocation);
                    BmpAreaToggleButton tbtn = btn as BmpAreaToggleButton;
                    if (tbtn != null)
                    {
                        tbtn.SetHoverOnImage(imgHoverOn, btnLocation);
                    }
                }
                else
                {
                    BmpAreaIndicator indicator = c as BmpAreaIndicator;
                    if (indicator != null)
                    {
                        Rectangle loc = indicator.Bounds;
                        indicator.SetImage(1, imgPressed, loc);
                    }
                }
            }
        }

        static Image LoadExternalImage(string fileName)
        {
            // The file name is resolved against the folder of the calling assembly's location.
            string folderName = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            return Image.FromFile(Path.Combine(folderName, fileName));
        }

        public static Bitmap LoadImagePart(Image img, Rectangle area)
        {
            // This copies the area one to one into a new bitmap of the area's size. A null source
            // gives null, which leaves the caller without a bitmap for that state.
            if (img != null)
            {
                Bitmap part = new Bitmap(area.Width, area.Height);
                using (Graphics g = Graphics.FromImage(part))
                {
                    g.DrawImage(img, new Rectangle(0, 0, area.Width, area.Height), area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel);
                }
                return part;
            }
            return null;
        }

        private ToolStripItem MenuItem2ToolStripItem(MenuItem mi)
        {
            // A "-" item with no children becomes a separator; any other item becomes a
            // ToolStripMenuItem with its children converted recursively.
            if (mi.Text == "-" && mi.MenuItems.Count == 0)
            {
                return new ToolStripSeparator();
            }

            FieldInfo fiData = mi.GetType().GetField("data", BindingFlags.Instance | BindingFlags.NonPublic);
            var data = fiData?.GetValue(mi);
            var fi = data?.GetType().GetField("onClick", BindingFlags.Instance | BindingFlags.NonPublic);
            // Mono keeps the handlers in the component's event list, under MenuItem's static ClickEvent key.
            var events = fi == null ? (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mi) : null;
            var clickKey = fi == null ? typeof(MenuItem).GetField("ClickEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) : null;
            Delegate click = fi != null ? fi.GetValue(data) as Delegate : events[clickKey];

            ToolStripMenuItem newItem = new ToolStripMenuItem(mi.Text);

            // Each click handler is moved from the source MenuItem to the new item and then
            // cleared on the MenuItem. The cast assumes every handler in the list is an
            // EventHandler.
            if (click != null)
            {
                foreach (Delegate d in click.GetInvocationList())
                {
                    EventHandler eHandler = (EventHandler)d;
                    newItem.Click += eHandler;
                }
                if (fi != null)
                    fi.SetValue(data, null);
                else
                    events[clickKey] = null;
            }

            foreach (MenuItem subMi in mi.MenuItems)
            {
                ToolStripItem subTsItem = MenuItem2ToolStripItem(subMi);
                newItem.DropDownItems.Add(subTsItem);
            }

            newItem.Checked = mi.Checked;
            // Tag keeps the source MenuItem. The Paint handler copies its Checked value each time
            // the item paints, so code that toggles the old MenuItem is reflected the next time
            // the menu is drawn.
            newItem.Tag = mi;
            newItem.Paint += (s, e) =>
            {
                ToolStripMenuItem tsItem = (ToolStripMenuItem)s;
                MenuItem mItem = (MenuItem)tsItem.Tag;
                if (tsItem.Checked != mItem.Checked)
                {
                    tsItem.Checked = mItem.Checked;
                }
            };

            return newItem;
        }

        /// <summary>
        /// One argument array is reused by every SendKey call and overwritten before each invoke.
        /// </summary>
        private object[] _sendKeyParams = new object[2];
        private delegate void SetToolStripMenuItemCheckDelegate(ToolStripMenuItem item, bool check);
        public delegate void DataChangedDelegate(uint o1, uint o2);

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // This tells the screen whether the casing window is the active one; OnDeactivate
            // sends false.
            _piIsMainFormActive.SetValue(_screen, true, null);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            _piIsMainFormActive.SetValue(_screen, false, null);
        }

        public Size GetScreenSize()
        {
            return _screen.Size;
        }

        protected void SendKey(int keyId, bool up)
        {
            if (_miKeyPressed != null)
            {
                _sendKeyParams[0] = keyId;
                _sendKeyParams[1] = up;
                // KeyPressed was looked up as a static method, so reflection ignores the screen
                // instance passed here. A press sends up = false and a release sends up = true.
                _miKeyPressed.Invoke(_screen, _sendKeyParams);
            }
        }

        protected void OnPendantButton_MouseDown(object sender, EventArgs e)
        {
            Control c = sender as Control;
            int scanCode;
            // A sender that is not registered in _btnScanCode sends nothing.
            if (_btnScanCode.TryGetValue(c, out scanCode))
            {
                SendKey(scanCode, false);
            }
        }

        protected void OnPendantButton_MouseUp(object sender, EventArgs e)
        {
            Control c = sender as Control;
            int scanCode;
            if (_btnScanCode.TryGetValue(c, out scanCode))
            {
                SendKey(scanCode, true);
            }
        }

        protected void InvokeExit()
        {
            _miDoExit.Invoke(_screen, new object[] { 1/*DIALOG_RESULT.OK*/, true });
        }

        protected void InvokeShowOptions(string pageName)
        {
            _miShowOptions.Invoke(_screen, new object[] { pageName });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Every close request is cancelled here, and the screen's doExit is called instead
            // with the same arguments as InvokeExit.
            e.Cancel = true;
            _miDoExit.Invoke(_screen, new object[] { 1/*DIALOG_RESULT.OK*/, true });
        }

        /// <summary>
        /// This is the grab point in client coordinates. Each move shifts the window by the offset
        /// from it, which brings the grab point back under the cursor. For example, a grab at
        /// (10,10) followed by a move event at (15,12) moves the window by (5,2).
        /// </summary>
        Point _mouseGrab;
        bool _trackingMouse;
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _trackingMouse = true;
            _mouseGrab = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // Losing capture, for example to another window, ends the drag even without a
            // mouse-up.
            if (!this.Capture)
            {
                _trackingMouse = false;
            }

            base.OnMouseCaptureChanged(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _trackingMouse = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_trackingMouse)
            {
                int dx = e.Location.X - _mouseGrab.X;
                int dy = e.Location.Y - _mouseGrab.Y;
                if (dx != 0 || dy != 0)
                {
                    this.Location = new Point(this.Location.X + dx, this.Location.Y + dy);
                }
            }
        }
    }
}
