/*
 * Wraps a WinForms control placed on the HMI editor canvas in a host that paints a cached bitmap
 * of it instead of showing the live control. Paired event handlers keep the location, size, tab
 * index and parent of the host and its content in step. The real control sits under the parent
 * host's control or under the editor's hidden canvas. The bitmap is captured with WM_PRINT and
 * marked stale whenever the host, its children or a watched property change, and OnPaint
 * recaptures it lazily. Property changes are also fanned out into Left/Top/Width/Height events,
 * and Clone with CloneChildrenFrom copies a whole host tree.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Jalvador.HMI.Controls;
using System.ComponentModel;
using Jalvador.TGDLib;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Jalvador.HMIComponents.Editor
{
    public partial class ControlHost : ContentHost
    {
        public Control Control { get { return _control; } }

        override public String ContentName
        {
            get { return _control.Name; }
            set { _control.Name = value; }
        }

        public ControlHost(HMIEditorControl editor, Control content, string hostName, string originalAssemblyName, string originalTypeName)
            : base(editor, content, hostName, originalAssemblyName, originalTypeName)
        {
            _control = content;

            // User painting with double buffering lets OnPaint draw the cached bitmap of the
            // content without flicker, and a transparent BackColor is allowed on the host.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // The host starts with the content's bounds and size limits, so both cover the same
            // rectangle before the sync handlers take over.
            Bounds = content.Bounds;
            MinimumSize = content.MinimumSize;
            MaximumSize = content.MaximumSize;

            BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;

            // The boolean result is ignored here; content without the designer interface is simply
            // left as it is.
            EnableDesignerModeForObject(content);

            editor.SetStyleProviderForControl(content);

            // These subscriptions make the host follow changes made on the content itself; Dispose
            // removes them before disposing the content.
            _control.SizeChanged += OnContentSizeChanged;
            _control.LocationChanged += OnContentLocationChanged;
        }

        /// <summary>
        /// Finds the designer interface by its full name through reflection and sets its
        /// DesignerMode property to true on the given object. Returns false, changing nothing, when
        /// the type does not implement that interface or the interface has no such property.
        /// </summary>
        public static bool EnableDesignerModeForObject(object c)
        {
            var i = c.GetType().GetInterface("Jalvador.HMI.Controls.IDesigner");
            if (i != null)
            {
                var prop = i.GetProperty("DesignerMode");
                if (prop != null)
                {
                    prop.SetValue(c, true, null);
                    return true;
                }
            }
            return false;
        }

#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// Sets the stock font, then replaces every Color property holding a known or system color
        /// with a plain ARGB color of the same current value. For example, Color.Red becomes
        /// Color.FromArgb(255, 255, 0, 0): it draws the same, but IsKnownColor is false afterwards,
        /// so the value no longer tracks the named color.
        /// </summary>
        public static void ApplyStockDefaults(Control c)
        {
            c.Font = Serializers.StockFont;
            foreach (PropertyDescriptor pi in TypeDescriptor.GetProperties(c))
            {
                if (pi.PropertyType == typeof(Color))
                {
                    var color = (Color)pi.GetValue(c);
                    if (color.IsKnownColor)
                    {
                        pi.SetValue(c, Color.FromArgb(color.ToArgb()));
                    }
                }
            }
        }
#pragma warning restore CS0618 // Type or member is obsolete

        /// <summary>
        /// Hides the base PreferredSize and reports the content's preferred size; through a Control
        /// reference the base value is still used.
        /// </summary>
        new public Size PreferredSize
        {
            get { return _control.PreferredSize; }
        }

        /// <summary>
        /// Forwards a content property change to the registered handler and derives the extra
        /// per-coordinate events from it. The _isGeneratingEvents flag drops changes that arrive
        /// while a forwarded call is still running, and the finally restores its earlier value even
        /// when a handler throws. The cached image is invalidated in every case, with or without a
        /// handler.
        /// </summary>
        protected override void PropertyChangedDispatcher(Object sender, PropertyDescriptor propertyInfo, Object oldValue, Object newValue)
        {
            var ch = _propertyChangedDispatcher;
            if (ch != null)
            {
                bool wasGeneratingEvents = _isGeneratingEvents;
                try
                {
                    if (!_isGeneratingEvents)
                    {
                        _isGeneratingEvents = true;
                        ch(sender, propertyInfo, oldValue, newValue);
                        // Location and Size changes also raise Left/Top or Width/Height events,
                        // but only for the parts that changed. For example, a Location change from
                        // (10,20) to (15,20) raises Location and then Left 10 to 15, with no Top
                        // event. A descriptor left null by ContentPropertyChanged suppresses its
                        // event.
                        if (propertyInfo.Name == "Location")
                        {
                            Point p = (Point)oldValue;
                            Point newPoint = (Point)newValue;
                            if (_pdLeft != null && p.X != newPoint.X) ch(sender, _pdLeft, p.X, newPoint.X);
                            if (_pdTop != null && p.Y != newPoint.Y) ch(sender, _pdTop, p.Y, newPoint.Y);
                        }
                        else if (propertyInfo.Name == "Size")
                        {
                            Size s = (Size)oldValue;
                            Size newSize = (Size)newValue;
                            if (_pdWidth != null && s.Width != newSize.Width) ch(sender, _pdWidth, s.Width, newSize.Width);
                            if (_pdHeight != null && s.Height != newSize.Height) ch(sender, _pdHeight, s.Height, newSize.Height);
                        }
                        else if (propertyInfo.Name == "Name")
                        {
                            // A rename updates the host's tooltip and then the editor's next
                            // control name.
                            Editor.SetToolTip(this, (String)newValue);
                            Editor.UpdateNextControlName(_control, true);
                        }
                    }
                }
                finally
                {
                    _isGeneratingEvents = wasGeneratingEvents;
                }
            }

            InvalidateCachedImage();
        }

        /// <summary>
        /// Marks the bitmap stale and requests a repaint; the capture itself happens later in
        /// OnPaint or GetImage.
        /// </summary>
        private void InvalidateCachedImage()
        {
            _imageValid = false;
            Invalidate();
        }

        /// <summary>
        /// Setting a handler looks up and caches the descriptors for Left, Top, Width and Height,
        /// each null when no binder exists for it. Clearing the handler clears them all, which
        /// turns off the derived events in the dispatcher.
        /// </summary>
        public override PropertyChangedHandler ContentPropertyChanged
        {
            set
            {
                base.ContentPropertyChanged = value;
                if (value != null)
                {
                    var b = GetPropertyBinder("Left");
                    _pdLeft = b == null ? null : b.Descriptor;
                    b = GetPropertyBinder("Top");
                    _pdTop = b == null ? null : b.Descriptor;
                    b = GetPropertyBinder("Width");
                    _pdWidth = b == null ? null : b.Descriptor;
                    b = GetPropertyBinder("Height");
                    _pdHeight = b == null ? null : b.Descriptor;
                }
                else
                {
                    _pdHeight = _pdTop = _pdLeft = _pdWidth = null;
                }
            }
        }

        public bool IsContainer
        {
            // Compares the content type's full name as a string, so only that exact type counts,
            // not subclasses.
            get { return Content.GetType().FullName == "Jalvador.HMI.Controls.TVBPanel"; }
        }

        ~ControlHost()
        {
            // Dispose(false) skips the managed cleanup that touches the content control and its
            // handlers.
            Dispose(false);
        }

        /// <summary>
        /// Sets or clears WS_VISIBLE in the style of the control's window and applies it with
        /// SetWindowPos, whose flags keep position, size, Z order and activation unchanged. Returns
        /// true at once when the bit already matches the request, and otherwise returns the
        /// SetWindowPos result.
        /// </summary>
        private static bool SetVisibleStyle(Control c, bool makeVisible)
        {
            const int GWL_STYLE = -16;
            const uint WS_VISIBLE = 0x10000000;
            uint style = (uint)Windows.Native.User32.GetWindowLong(c.Handle, GWL_STYLE);
            // Equality is left-associative: this first tests whether the bit is set, then compares
            // that result with makeVisible.
            if ((style & WS_VISIBLE) == WS_VISIBLE == makeVisible)
                return true; // already in the requested state
            if (makeVisible)
            {
                Windows.Native.User32.SetWindowLong(c.Handle, GWL_STYLE, (int)(style | WS_VISIBLE));
                return Windows.Native.User32.SetWindowPos(c.Handle, IntPtr.Zero, 0, 0, 0, 0, Windows.Native.SetWindowPosFlags.SWP_SHOWWINDOW | Windows.Native.SetWindowPosFlags.SWP_NOOWNERZORDER | Windows.Native.SetWindowPosFlags.SWP_NOSENDCHANGING | Windows.Native.SetWindowPosFlags.SWP_NOSIZE | Windows.Native.SetWindowPosFlags.SWP_NOZORDER | Windows.Native.SetWindowPosFlags.SWP_NOMOVE | Windows.Native.SetWindowPosFlags.SWP_NOACTIVATE);
            }
            else
            {
                style &= ~WS_VISIBLE;
                Windows.Native.User32.SetWindowLong(c.Handle, GWL_STYLE, (int)style);
                return Windows.Native.User32.SetWindowPos(c.Handle, IntPtr.Zero, 0, 0, 0, 0, Windows.Native.SetWindowPosFlags.SWP_NOSIZE | Windows.Native.SetWindowPosFlags.SWP_NOZORDER | Windows.Native.SetWindowPosFlags.SWP_NOMOVE | Windows.Native.SetWindowPosFlags.SWP_NOOWNERZORDER | Windows.Native.SetWindowPosFlags.SWP_NOSENDCHANGING | Windows.Native.SetWindowPosFlags.SWP_HIDEWINDOW | Windows.Native.SetWindowPosFlags.SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Recaptures the content's appearance into the cached bitmap. While the content is larger
        /// than the host in either dimension, nothing happens and the image stays stale. When the
        /// content's window lacks the visible style, the style is set for the capture and cleared
        /// again afterwards. The image is marked valid even when no bitmap was produced. The host
        /// is invalidated only when the caller asks, because OnPaint calls this while it is already
        /// painting.
        /// </summary>
        public void UpdateCachedImage(bool invalidateControl)
        {
            Size size = this._control.Size;
            if (size.Width > this.Size.Width || size.Height > this.Size.Height)
                return;
            // ResizeBitmap gets the current image and the content size; when it returns null, no
            // capture takes place.
            _image = UIElements.ResizeBitmap(this._control.Size, _image, this);
            if (_image != null)
            {
                bool visibleStyle = Windows.Native.HelperMethods.HasVisibleStyle(_control.Handle);
                if (!visibleStyle)
                {
                    SetVisibleStyle(_control, true);
                }
                using (Graphics graphics = Graphics.FromImage((Image)_image))
                {
                    // The HDC must be released in the finally before the Graphics is disposed,
                    // even when the message send throws.
                    IntPtr hdc = graphics.GetHdc();
                    try
                    {
                        // The PRF flags ask for the client and non-client areas plus child and
                        // owned windows, so nested controls appear in the captured image.
                        Windows.Native.User32.SendMessage(_control.Handle, Windows.Native.MessageConstants.WM_PRINT, hdc, (IntPtr) (Windows.Native.PrintWindowFlags.PRF_CLIENT | Windows.Native.PrintWindowFlags.PRF_NONCLIENT | Windows.Native.PrintWindowFlags.PRF_CHILDREN | Windows.Native.PrintWindowFlags.PRF_OWNED));
                    }
                    finally
                    {
                        graphics.ReleaseHdc(hdc);
                    }
                }
                if (!visibleStyle)
                {
                    SetVisibleStyle(_control, false);
                }
            }
            this._imageValid = true;
            if (!invalidateControl)
                return;
            this.Invalidate();
        }

        /// <summary>
        /// Clearing ContentPropertyChanged also clears the cached coordinate descriptors. The
        /// content's handlers are removed before it is disposed, and the field is nulled so a
        /// second call skips this block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) ContentPropertyChanged = null;

            if (disposing && _control != null)
            {
                _control.SizeChanged -= OnContentSizeChanged;
                _control.LocationChanged -= OnContentLocationChanged;

                _control.Dispose();
                _control = null;
            }

            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Host and content mirror each other's location. The inequality checks stop the echo: when
        /// the content's LocationChanged fires, the two values are already equal and nothing is
        /// reassigned.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            if (_control.Location != Location)
            {
                _control.Location = Location;
            }
        }

        private void OnContentLocationChanged(Object sender, EventArgs args)
        {
            if (_control.Location != Location)
            {
                Location = _control.Location;
            }
        }

        /// <summary>
        /// A host resize is pushed to the content and stales the image, because the bitmap must
        /// match the new size. The reverse handler below copies a content resize back, and the
        /// checks keep the two from bouncing.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (!Size.Equals(_control.Size))
            {
                _control.Size = Size;
                _imageValid = false;
            }
        }
        private void OnContentSizeChanged(Object sender, EventArgs args)
        {
            if (_control.Size != Size)
            {
                Size = _control.Size;
            }
        }

        /// <summary>
        /// Draws the cached bitmap with its top-left corner at (x, y), limited to the content's
        /// size, and does nothing when there is no bitmap. When a color matrix is given, it is
        /// applied through ImageAttributes; without one, the source area starting at (0,0) is drawn
        /// unchanged.
        /// </summary>
        public void DrawToGraphics(Graphics g, int x, int y, System.Drawing.Imaging.ColorMatrix transform)
        {
            if (this._image == null)
                return;
            if (transform != null)
            {
                Rectangle destRect = new Rectangle();
                destRect.X = x;
                destRect.Y = y;
                destRect.Size = this._control.Bounds.Size;
                System.Drawing.Imaging.ImageAttributes imageAttr = new System.Drawing.Imaging.ImageAttributes();
                imageAttr.SetColorMatrix(transform, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
                g.DrawImage(this._image, destRect, 0, 0, destRect.Width, destRect.Height, GraphicsUnit.Pixel, imageAttr);
            }
            else
            {
                Rectangle destRect = new Rectangle();
                destRect.X = 0;
                destRect.Y = 0;
                destRect.Size = this._control.Bounds.Size;
                g.DrawImage(this._image, x, y, destRect, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Creates a new host around a copy of the content, trying one of three ways: ICloneable; a
        /// BinaryFormatter round trip through a memory stream for serializable types; or a fresh
        /// instance from the parameterless constructor with stock defaults and copied properties.
        /// An exception in the chosen way leaves the result null, and no other way is tried, so the
        /// method returns null. The new host gets a null host name, this host's original type
        /// information and copies of its member hosts.
        /// </summary>
        internal virtual ControlHost Clone()
        {
            Control result = null;

            if (_control is ICloneable)
            {
                try
                {
                    result = (_control as ICloneable).Clone() as Control;
                }
                catch (Exception)
                {
                    // Ignore Clonable Errors
                }
            }
            else if (_control.GetType().IsSerializable)
            {
                try
                {
                    IFormatter bf = new BinaryFormatter();
                    Stream s = new MemoryStream();
                    using (s)
                    {
                        bf.Serialize(s, _control);
                        s.Seek(0, SeekOrigin.Begin);
                        result = (Control)bf.Deserialize(s);
                    }
                }
                catch (Exception)
                {
                    // Ignore Serializable Errors
                }
            }
            else
            {
                try
                {
                    Type type = _control.GetType();
                    result = (Control)Activator.CreateInstance(type);
                    ApplyStockDefaults(result);

                    // Only public properties that are both readable and writable are copied, and
                    // WindowTarget is skipped. A value is written only when it differs from what
                    // the new instance already holds: an original Text of "Start" against an empty
                    // Text on the copy triggers one set, while equal values or two nulls are left
                    // alone. A property that throws is skipped without affecting the rest.
                    PropertyInfo[] piArray = type.GetProperties();
                    foreach (var pi in piArray)
                    {
                        if (!pi.CanRead || !pi.CanWrite)
                            continue;
                        if (pi.Name == "WindowTarget")
                            continue;
                        try
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            var originalValue = pi.GetGetMethod().Invoke(_control, null);
                            var resultValue = pi.GetGetMethod().Invoke(result, null);
                            if (originalValue == null && resultValue == null) continue;
                            if (originalValue == null || resultValue == null || !originalValue.Equals(resultValue))
                                pi.GetSetMethod().Invoke(result, new object[] { originalValue });
#pragma warning restore CS0618 // Type or member is obsolete
                        }
                        catch (Exception)
                        {
                            // Ignore Value Cloning Errors
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore Control Cloning Errors
                }
            }

            if (result != null)
            {
                var newHost = new ControlHost(Editor, result, null, _originalType.AssemblyName, _originalType.ControlType);
                newHost.CopyMemberHosts(this);
                return newHost;
            }
            return null;
        }

        /// <summary>
        /// Clones the host children of src recursively into this host, depth first. Each new host
        /// is added and reported through childCreated before its own children are cloned into it. A
        /// child whose Clone returns null is skipped along with its whole subtree.
        /// </summary>
        public void CloneChildrenFrom(ContentHost src, Action<ControlHost> childCreated)
        {
            foreach (var child in src.Controls.OfType<ControlHost>())
            {
                var h = child.Clone();
                if (h != null)
                {
                    Controls.Add(h);
                    if (childCreated != null) childCreated(h);
                    h.CloneChildrenFrom(child, childCreated);
                }
            }
        }

        /// <summary>
        /// Recaptures a stale image without invalidating again, then draws it. The overlays follow
        /// in order: the hover fill, the outline when the editor enables outlines, the anchor icon
        /// and the highlighted border, so later overlays cover earlier ones.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this._imageValid)
                this.UpdateCachedImage(false);

            DrawToGraphics(e, 0, 0, false);

            Rectangle r = ClientRectangle;
            if (IsVisualEffectOn(VisualEffect.ContentHighlight))
            {
                e.Graphics.FillRectangle(UIElements.BrushHoverComponent, r);
            }
            if (IsVisualEffectAllowed(VisualEffect.Frame))
            {
                if (Editor.DrawControlOulines)
                {
                    // Width and height are reduced by one because DrawRectangle covers one pixel
                    // past the right and bottom edges, which would otherwise fall outside the
                    // client area.
                    var g = new Rectangle(0, 0, r.Width - 1, r.Height - 1);
                    e.Graphics.DrawRectangle(UIElements.PenOutlineComponent, g);
                }
            }

            if (IsVisualEffectOn(VisualEffect.AnchorIcon))
            {
                e.Graphics.DrawImage(UIElements.AnchorImage, 4, 4, UIElements.AnchorImage.Width, UIElements.AnchorImage.Height);
            }

            if (IsVisualEffectOn(VisualEffect.BorderHighlight))
            {
                DrawHighlightedRect(e.Graphics, r);
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Shrinks the frame by the highlight pen width, rounded, and shifts it by half that
        /// amount, so the pen's stroke, centred on the rectangle edge, stays inside the frame. For
        /// a pen 3 wide the offset is 3, and a frame of (0,0,100,50) becomes (1,1,97,47).
        /// </summary>
        public static void DrawHighlightedRect(Graphics graphics, Rectangle frameRect)
        {
            var outlineOffset = (int)(UIElements.PenHighlightedComponent.Width + 0.5f);
            frameRect.Width -= outlineOffset;
            frameRect.Height -= outlineOffset;
            frameRect.X += outlineOffset / 2;
            frameRect.Y += outlineOffset / 2;
            graphics.DrawRectangle(UIElements.PenHighlightedComponent, frameRect);
        }

        /// <summary>
        /// Draws only a valid, existing image, and only the part of the host rectangle at (x, y)
        /// that lies inside the paint clip rectangle; the clipped rectangle is reused as the source
        /// rectangle. When highlighted is true, the frame is drawn at (x, y) with the host's client
        /// size.
        /// </summary>
        public void DrawToGraphics(PaintEventArgs args, int x, int y, bool highlighted)
        {
            if (_imageValid && _image != null)
            {
                Rectangle destRect = new Rectangle(x, y, Width, Height);
                destRect.Intersect(args.ClipRectangle);
                Rectangle srcRect = destRect;

                args.Graphics.DrawImage(_image, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel);

                if (highlighted)
                {
                    var rect = ClientRectangle;
                    rect.Location = new Point(x, y);
                    DrawHighlightedRect(args.Graphics, rect);
                }
            }
        }

        /// <summary>
        /// Moves the real control along with the host. It goes under the parent host's content
        /// control, under the editor's hidden canvas when the parent is anything else, or out of
        /// any parent when the host has none. The tab index is read before the move and written
        /// back after it.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (_control != null)
            {
                var parent = this.Parent as ControlHost;
                int tabIndex = this.TabIndex;
                _control.Parent = parent != null ? parent.Control : (Parent == null ? null : _editor.HiddenCanvas);
                _control.TabIndex = tabIndex;
            }
        }

        /// <summary>
        /// Mirrors the tab index to the content before the base class raises the event.
        /// </summary>
        protected override void OnTabIndexChanged(EventArgs e)
        {
            _control.TabIndex = TabIndex;
            base.OnTabIndexChanged(e);
        }

        public bool IsContainerWithContent { get { return false; } }

        /// <summary>
        /// Handlers are removed before they are added, so a control added again is not subscribed
        /// twice. The container flag turns true once any ControlHost child is added and is not
        /// reset here; each addition stales the image.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            e.Control.SizeChanged -= OnChild_SizeChanged;
            e.Control.SizeChanged += OnChild_SizeChanged;
            e.Control.LocationChanged -= OnChild_LocationChanged;
            e.Control.LocationChanged += OnChild_LocationChanged;
            base.OnControlAdded(e);

            if (!_isContainerWithContent)
                _isContainerWithContent = e.Control is ControlHost;
            _imageValid = false;
        }

        /// <summary>
        /// Recomputes the container flag by scanning the collection for any ControlHost child, then
        /// stales the image.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            bool remaining = false;
            for (int i = 0; i < Controls.Count; ++i)
            {
                if (Controls[i] is ControlHost)
                {
                    remaining = true;
                    break;
                }
            }
            _isContainerWithContent = remaining;
            base.OnControlRemoved(e);
            _imageValid = false;
        }

        /// <summary>
        /// Any child resize or move stales this host's image, because the capture includes child
        /// windows.
        /// </summary>
        private void OnChild_SizeChanged(object sender, EventArgs e)
        {
            _imageValid = false;
            Invalidate();
        }

        private void OnChild_LocationChanged(object sender, EventArgs e)
        {
            _imageValid = false;
            Invalidate();
        }

        /// <summary>
        /// This property hides the base property rather than overriding it. An undo action is
        /// recorded only when the parent is set through a ControlHost reference, the parent
        /// actually changes, and the editor is collecting undo. The base parent is set in every
        /// case.
        /// </summary>
        new public Control Parent
        {
            get { return base.Parent; }
            set
            {
                if (value != this.Parent && _editor != null && _editor.IsCollectingUndo)
                    _editor.AddUndoAction(new Undo.UndoParentChanged(this, value, _editor));
                base.Parent = value;
            }
        }

        /// <summary>
        /// Sets the content's Name through the descriptor that TypeDescriptor reports for it,
        /// rather than through Control.Name directly.
        /// </summary>
        internal void SetContentName(string newName)
        {
            var c = Content;
            var pi = TypeDescriptor.GetProperties(c).Find("Name", false);
            pi.SetValue(c, newName);
        }

        /// <summary>
        /// Returns the cached bitmap, recapturing it first when it is stale; the result is null
        /// when no bitmap has been captured.
        /// </summary>
        public Bitmap GetImage()
        {
            if (!_imageValid)
                UpdateCachedImage(false);
            return _image;
        }

        /// <summary>
        /// Copies the content's current size into a public instance BaseSize property found by
        /// reflection; when the type has no such property, nothing happens.
        /// </summary>
        public void UpdateBaseSize()
        {
            Control c = Control;
            var pi = c.GetType().GetProperty("BaseSize", BindingFlags.Public | BindingFlags.Instance);
            if (pi != null)
            {
                pi.SetValue(c, c.Size);
            }
        }
    }
}
