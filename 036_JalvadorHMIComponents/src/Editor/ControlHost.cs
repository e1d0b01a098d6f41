/*
 * Hosts one widget object, either a WinForms control or a U2C widget, inside the editor's tree of
 * hosts. The host caches the widget's bounds, renders the widget into a WPF bitmap, keeps parent
 * and child links with two sibling orders, and tracks flags for visual effects. The constructor
 * picks a wrapper by content type and calls Init on it. From then on, the framework's bounds
 * events come back through UpdateBoundsCache and become property-changed notifications. Property
 * edits pass through PropertyChangedDispatcher, which forwards them and marks the cached image
 * stale; the image is only re-rendered when CachedImage is next read. The Parent and ChildIndex
 * setters keep _children (front first) and _childrenInverted (back first) as exact mirrors, and
 * the drawing and cloning code depends on that.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Windows.Native;

using Jalvador.TGDLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor.Undo;
using Jalvador.U2C;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// A container for a widget instance.
    /// </summary>
    public class ControlHost : ContentHost, ISpatialObject
    {
        #region Types, consts etc.
        
        /// <summary>
        /// The ControlHost implementation is agnostic to a concrete visual implementation.
        /// ControlHost supports Forms controls and U2C widgets in the editor through
        /// this interface, which declares methods to be implemented by abstracted 
        /// visual frameworks so the framework specifics are decoupled from
        /// the main logic in the ControlHost class.
        /// </summary>
        protected interface IControlWrapper : IDisposable
        {
            #region Properties
            /// <summary>
            /// The drawing code adds a child's Bounds.X and Bounds.Y to its parent's origin, so
            /// Bounds is treated as relative to the parent's content.
            /// </summary>
            string Name { get; set; }
            bool HasText { get; }
            string Text { get; set; }
            bool Visible { get; set; }
            Rectangle Bounds { get; set; }
            System.Drawing.Size MinSize { get; }
            System.Drawing.Size MaxSize { get; }
            #endregion
            /// <summary>
            /// Init must run before any other member, because it binds the wrapper to host.Content
            /// and subscribes to that content's bounds changes.
            /// </summary>
            void Init(ControlHost host);
            void SuspendLayout();
            void ResumeLayout(bool performLayout);
            /// <summary>
            /// The host passes the same index it uses in its own _children list, where 0 is the
            /// frontmost sibling.
            /// </summary>
            void SetChildIndex(int atPos);
            /// <summary>
            /// The host sizes the bitmap to ContentBounds before this call; the wrapper only paints
            /// into it.
            /// </summary>
            void OnUpdateCachedImage(WriteableBitmap image);
            /// <summary>
            /// Called each time the host's ContentPropertyChanged handler is replaced, so a wrapper
            /// can cache whatever it needs for later dispatches.
            /// </summary>
            void OnContentPropertyHandlerChanged();
            void OnParentChanged();
            void OnPropertyChangedDispatcher(PropertyChangedHandler pcd, Object sender, PropertyDescriptor propertyInfo, Object oldValue, Object newValue);
        }

        /// <summary>
        /// Forms.Control's implementation of IControlWrapper.
        /// </summary>
        protected class ControlWrapperForms : IControlWrapper
        {
            /// <summary>
            /// Back-reference used to push bounds changes into UpdateBoundsCache and to reach the
            /// parent, the children and the handler binders.
            /// </summary>
            private ControlHost _host;
            private System.Windows.Forms.Control _control;
            /// <summary>
            /// These are filled by OnContentPropertyHandlerChanged only while a handler is
            /// attached; a null descriptor suppresses that component's split notification.
            /// </summary>
            private PropertyDescriptor _pdTop;
            private PropertyDescriptor _pdLeft;
            private PropertyDescriptor _pdWidth;
            private PropertyDescriptor _pdHeight;

            public Rectangle Bounds
            {
                get { return _control.Bounds; }
                set { _control.Bounds = value; }
            }

            public bool Visible
            {
                get { return _control.Visible; }
                set { _control.Visible = value; }
            }

            /// <summary>
            /// Every WinForms control has a Text property, so this wrapper always reports text
            /// support.
            /// </summary>
            public bool HasText { get { return true; } }

            public string Text 
            { 
                get { return _control.Text; } 
                set { _control.Text = value; }
            }

            /// <summary>
            /// These pass through WinForms MinimumSize and MaximumSize, where a zero component in
            /// MaximumSize means that dimension has no limit.
            /// </summary>
            public System.Drawing.Size MinSize { get { return _control.MinimumSize; } }
            public System.Drawing.Size MaxSize { get { return _control.MaximumSize; } }

            public string Name 
            { 
                get { return _control.Name; } 
                set { _control.Name = value; } 
            }
            
            public void SuspendLayout() { _control.SuspendLayout(); }
            
            public void ResumeLayout(bool performLayout) { _control.ResumeLayout(performLayout); }
            
            /// <summary>
            /// With no parent there is no sibling collection to reorder, so the call does nothing.
            /// In a WinForms collection, index 0 is the topmost control.
            /// </summary>
            public void SetChildIndex(int atPos)
            {
                if (_control.Parent != null)
                {
                    _control.Parent.Controls.SetChildIndex(_control, atPos);
                }
            }
            
#region IControlWrapper Members
            public void Init(ControlHost host)
            {
                // A null host and content that is not a WinForms control both fail here, before
                // any event is subscribed.
                this._host = host ?? throw new ArgumentNullException("host");
                this._control = host.Content as System.Windows.Forms.Control
                    ?? throw new ArgumentException("Unexpected type of content or null", "host");
                // Both events send the full Bounds; UpdateBoundsCache ignores values equal to the
                // cache, so a move that fires both events notifies only once.
                _control.LocationChanged += OnLocationChanged;
                _control.SizeChanged += OnSizeChanged;
            }
            private void OnLocationChanged(object sender, EventArgs e)
            {
                _host.UpdateBoundsCache(_control.Bounds);
            }
            private void OnSizeChanged(object sender, EventArgs e)
            {
                _host.UpdateBoundsCache(_control.Bounds);
            }
            
            /// <summary>
            /// Splits WinForms' compound Location and Size changes into per-component changes on
            /// the Left, Top, Width and Height descriptors. For example, Location (10,20) to
            /// (10,35) invokes only Top with 20 to 35.
            /// </summary>
            public void OnPropertyChangedDispatcher(PropertyChangedHandler pcd, Object sender, PropertyDescriptor propertyInfo, Object oldValue, Object newValue)
            {
                if (pcd != null)
                {
                    if (propertyInfo.Name == "Location")
                    {
                        System.Drawing.Point oldL = (System.Drawing.Point)oldValue;
                        System.Drawing.Point newL = (System.Drawing.Point)newValue;
                        if (_pdLeft != null && oldL.X != newL.X)
                            pcd.Invoke(sender, _pdLeft, oldL.X, newL.X);
                        if (_pdTop != null && oldL.Y != newL.Y)
                            pcd.Invoke(sender, _pdTop, oldL.Y, newL.Y);
                    }
                    else if (propertyInfo.Name == "Size")
                    {
                        System.Drawing.Size oldSize = (System.Drawing.Size)oldValue;
                        System.Drawing.Size newSize = (System.Drawing.Size)newValue;
                        if (_pdWidth != null && oldSize.Width != newSize.Width)
                            pcd.Invoke(sender, _pdWidth, oldSize.Width, newSize.Width);
                        if (_pdHeight != null && oldSize.Height != newSize.Height)
                            pcd.Invoke(sender, _pdHeight, oldSize.Height, newSize.Height);
                    }
                    else if (propertyInfo.Name == "BackColor" && _host.IsContainerWithContent)
                    {
                        foreach ( ControlHost childHost in _host.Children )
                        {

                            System.Windows.Forms.Control ctrl = childHost.Content as System.Windows.Forms.Control;
                            if (ctrl != null && ctrl.BackColor.A < 255)
                                childHost.InvalidateCachedImage();
                        }
                    }
                }
            }

            /// <summary>
            /// Looks up the four descriptors again whenever the handler changes. When the handler
            /// is removed, all four are cleared together.
            /// </summary>
            public void OnContentPropertyHandlerChanged()
            {
                if (_host.ContentPropertyChanged != null)
                {
                    PropertyBinder pb;
                    pb = _host.GetPropertyBinder("Left");
                    _pdLeft = pb == null ? null : pb.Descriptor;
                    pb = _host.GetPropertyBinder("Top");
                    _pdTop = pb == null ? null : pb.Descriptor;
                    pb = _host.GetPropertyBinder("Width");
                    _pdWidth = pb == null ? null : pb.Descriptor;
                    pb = _host.GetPropertyBinder("Height");
                    _pdHeight = pb == null ? null : pb.Descriptor;
                }
                else _pdHeight = _pdWidth = _pdLeft = _pdTop = null;
            }

            /// <summary>
            /// Reverses sibling order in place and then recurses into each child. For [a,b,c], step
            /// 1 brings b to the front giving [b,a,c], and step 2 brings c to the front giving
            /// [c,b,a]. After step i, the first i+1 entries are the reversed prefix and the rest
            /// are untouched.
            /// </summary>
            static void ReverseZOrderOfControls(System.Windows.Forms.Control ctrlParent)
            {
                int count = ctrlParent.Controls.Count;
                if (count == 0)
                    return;
                for (int i = 0; i < count; i++) 
                { 
                    var ctrl = ctrlParent.Controls[i]; 
                    if (i > 0) ctrl.BringToFront();
                    ReverseZOrderOfControls(ctrl); 
                }
            }

            /// <summary>
            /// Sends a window message with the PRF_ flags to ask the control's window to paint its
            /// client area, non-client area and background into a device context over the WPF
            /// bitmap's own pixels. If the window lacks the visible style, it gets that style for
            /// the paint and has it removed again afterwards.
            /// </summary>
            public void OnUpdateCachedImage(WriteableBitmap image)
            {
                if (image != null)
                {
                    // The visible style is read from the window handle rather than from
                    // Control.Visible. Reading Handle makes WinForms create the window if it does
                    // not exist yet.
                    bool control_tempIsVisible = HelperMethods.HasVisibleStyle(_control.Handle);

                    if (control_tempIsVisible == false)
                    {
                        SetVisibleStyle(_control, true);
                    }
                    
                    try
                    {
                        // WriteableBitmap requires Lock before BackBuffer is written and
                        // AddDirtyRect is called. The Unlock in finally runs even if painting
                        // throws, so the bitmap never stays locked.
                        image.Lock();
                        // The GDI+ Bitmap is built over BackBuffer with the WPF stride, so it
                        // shares memory with the WriteableBitmap instead of copying it. It is
                        // disposed before Unlock.
                        using ( Bitmap bmp = new Bitmap( image.PixelWidth, image.PixelHeight, image.BackBufferStride,
                            System.Drawing.Imaging.PixelFormat.Format32bppArgb, image.BackBuffer ) )
                        {
                            using ( System.Drawing.Graphics g = System.Drawing.Graphics.FromImage( bmp ) )
                            {
                                // GetHdc locks the Graphics object, so ReleaseHdc in finally has
                                // to run before the Graphics can be disposed.
                                IntPtr dc = g.GetHdc();
                                try
                                {
                                    User32.SendMessage( _control.Handle, 0x317, dc,
                                        new IntPtr( PRF_NONCLIENT | PRF_CLIENT | PRF_ERASEBKGND ) );
                                }
                                finally
                                {
                                    g.ReleaseHdc( dc );
                                }
                                // The whole bitmap is marked dirty so that WPF picks up every
                                // repainted pixel.
                                image.AddDirtyRect( new Int32Rect( 0, 0, image.PixelWidth, image.PixelHeight ) );
                            }
                        }
                    }
                    finally
                    {
                        image.Unlock();
                    }

                    if ( control_tempIsVisible == false )
                    {
                        SetVisibleStyle(_control, false);
                    }
                }
            }
            /// <summary>
            /// Sets or clears the visible style bit directly on the window, without going through
            /// Control.Visible. SetWindowPos then applies the change with NoMove, NoSize, NoZOrder
            /// and NoActivate, so position, size, z-order and focus stay the same. If the bit
            /// already matches, the method returns true and does nothing.
            /// </summary>
            private bool SetVisibleStyle( System.Windows.Forms.Control c, bool makeVisible )
            {
                uint style = ( uint )User32.GetWindowLong( c.Handle, GWL_STYLE );
                if ( ( ( ( style & WS_VISIBLE ) == WS_VISIBLE ) == makeVisible ) )
                    return true;
                if ( makeVisible )
                {
                    // unchecked keeps the uint-to-int cast from throwing when other style bits put
                    // the value above int.MaxValue.
                    User32.SetWindowLong( c.Handle, GWL_STYLE, unchecked( ( int )( style | WS_VISIBLE ) ) );
                    return User32.SetWindowPos( c.Handle, IntPtr.Zero, 0, 0, 0, 0, SetWindowPosFlags.NoSendChanging | SetWindowPosFlags.NoOwnerZOrder | SetWindowPosFlags.ShowWindow | SetWindowPosFlags.NoActivate | SetWindowPosFlags.NoMove | SetWindowPosFlags.NoSize | SetWindowPosFlags.NoZOrder );
                }
                else
                {
                    style &= ~WS_VISIBLE;
                    User32.SetWindowLong( c.Handle, GWL_STYLE, unchecked( ( int )style ) );
                    return User32.SetWindowPos( c.Handle, IntPtr.Zero, 0, 0, 0, 0, SetWindowPosFlags.NoSendChanging | SetWindowPosFlags.NoOwnerZOrder | SetWindowPosFlags.HideWindow | SetWindowPosFlags.NoActivate | SetWindowPosFlags.NoMove | SetWindowPosFlags.NoSize | SetWindowPosFlags.NoZOrder );
                    
                }
            }
            private const uint WS_VISIBLE = 0x10000000;
            private const int GWL_STYLE = -16;
            private const int PRF_NONCLIENT = 0x2;
            private const int PRF_CLIENT = 0x4;
            private const int PRF_ERASEBKGND = 0x8;

#endregion
            /// <summary>
            /// Only the reference is dropped; the control itself is not disposed here. After this,
            /// OnParentChanged does nothing.
            /// </summary>
            public void Dispose()
            {
                if ( _control != null )
                {
                    _control = null;
                }
            }

            public void OnSetBoundsCore(int x, int y, int width, int height,
                System.Windows.Forms.BoundsSpecified specified)
            {
            }

            /// <summary>
            /// Moves the control under the parent host's control. If there is no parent host, or
            /// its content is not a WinForms control, the control is detached.
            /// </summary>
            public void OnParentChanged()
            {
                if (_control != null)
                {
                    _control.Parent = _host.Parent?.Content as System.Windows.Forms.Control;
                }
            }
        }


        /// <summary>
        /// U2C_Widget's implementation of IControlWrapper.
        /// </summary>
        protected class ControlWrapperU2C : IControlWrapper
        {
            private ControlHost _host;
            private U2C_Widget _widget;
            /// <summary>
            /// Property handles are looked up by name once in Init. Name, Text and Visible may come
            /// back null if the widget type lacks them.
            /// </summary>
            private U2C_PropInfo _piName;
            private U2C_PropInfo _piText;
            private U2C_PropInfo _piVisible;
            private U2C_PropInfo _piBounds;

            /// <summary>
            /// The Name getter tolerates a missing property by returning null, but the setter does
            /// not check for one.
            /// </summary>
            public string Name { get { return (string)_piName?.GetValue(_widget); } set { _piName.SetValue(_widget, value); } }

            public bool Visible { get { return (bool)_piVisible.GetValue(_widget); } set { _piVisible.SetValue(_widget, value); } }

            public Rectangle Bounds { get { return (Rectangle)_piBounds.GetValue(_widget); } set { _piBounds.SetValue(_widget, value); } }

            /// <summary>
            /// Text support depends on whether the widget type has a Text property. When it has
            /// none, the Text setter silently ignores the value.
            /// </summary>
            public bool HasText { get { return _piText != null; } }
            public string Text { get { return (string)_piText?.GetValue(_widget); } set { if (_piText != null) _piText.SetValue(_widget, value); } }

            /// <summary>
            /// U2C widgets report no size limits: an empty minimum and int.MaxValue in both
            /// dimensions as the maximum.
            /// </summary>
            public System.Drawing.Size MinSize { get { return default; } }
            public System.Drawing.Size MaxSize { get { return new System.Drawing.Size(int.MaxValue, int.MaxValue); } }

            #region IControlWrapper interface impl
            /// <summary>
            /// Init needs the widget type to have a Bounds property, because it subscribes to it
            /// directly for bounds notifications.
            /// </summary>
            public void Init(ControlHost host)
            {
                this._host = host ?? throw new ArgumentNullException("host");
                this._widget = host.Content as U2C.U2C_Widget
                    ?? throw new ArgumentException("Unexpected type of content or null", "host");
                _piName = _widget.TypeInfo.FindProp("Name", true);
                _piVisible = _widget.TypeInfo.FindProp("Visible", true);
                _piText = _widget.TypeInfo.FindProp("Text", true);
                _piBounds = _widget.TypeInfo.FindProp("Bounds", true);

                _piBounds.AddValueChanged(_widget, OnBoundsChanged);
            }
            /// <summary>
            /// _widget is cleared before unsubscribing, so a repeated Dispose skips the cleanup.
            /// The saved reference is used for RemoveValueChanged.
            /// </summary>
            public void Dispose()
            {
                var w = _widget;
                _widget = null;

                if (w != null)
                {
                    _piBounds.RemoveValueChanged(w, OnBoundsChanged);
                    _piBounds = null;
                    _piText = null;
                    _piVisible = null;
                    _piName = null;
                }
            }

            public void OnBoundsChanged(object obj, EventArgs args)
            {
                _host.UpdateBoundsCache(this.Bounds);
            }

            public void OnParentChanged()
            {
                if (_widget != null)
                {
                    _widget.Parent = _host.Parent?.Content as U2C.U2C_Widget;
                }
            }

            /// <summary>
            /// performLayout has no effect here; ending the postponement is the only action.
            /// </summary>
            public void ResumeLayout(bool performLayout)
            {
                _widget.PostponeLayoutUpdate(false);
            }

            public void SuspendLayout()
            {
                _widget.PostponeLayoutUpdate(true);
            }

            public void SetChildIndex(int atPos)
            {
                _widget.SetChildIndex(atPos);
            }

            /// <summary>
            /// The second argument is true only when the host has no children.
            /// </summary>
            public void OnUpdateCachedImage(WriteableBitmap image)
            {
                if (image != null)
                {
                    _widget.DrawToWpfImage(image, !_host.IsContainerWithContent);
                }
            }

            /// <summary>
            /// The U2C wrapper caches nothing per handler and splits no compound properties, so
            /// both hooks are empty.
            /// </summary>
            public void OnContentPropertyHandlerChanged()
            {
            }

            public void OnPropertyChangedDispatcher(PropertyChangedHandler pcd, Object sender, PropertyDescriptor propertyInfo, Object oldValue, Object newValue)
            {
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Each member is a distinct bit, so combinations can be tested with &amp;. The first four
        /// mark drawing adornments.
        /// </summary>
        [Flags]
        public enum VisualEffect : ushort
        {
            None = 0,
            ContentHighlight = 1,
            BorderHighlight = 2,
            Frame = 4,
            AnchorIcon = 8,
            // Editing features a host may be denied (the page, popups, a control in focused edit).
            Color = 16,
            Content = 32,
            Font = 64,
            Events = 128,
            PlainMove = 256,
            NoDraggingOnto = 512,
            EventConfiguration = 1024,
        }
        /// <summary>
        /// Every bit is allowed until a caller narrows the mask, so IsVisualEffectAllowed is true
        /// for any combination at first.
        /// </summary>
        private VisualEffect _allowedVisualEffects = (VisualEffect)ushort.MaxValue;
        /// <summary>
        /// The requested effects. What is actually in force is this value masked with
        /// _allowedVisualEffects; see EffectiveVisualEffects.
        /// </summary>
        private VisualEffect _visualEffects;
        /// <summary>
        /// Re-entrancy guard for PropertyChangedDispatcher. It stops a change raised while the
        /// handler runs from reaching the handler again.
        /// </summary>
        private bool _isGeneratingEvents;

        /// <summary>
        /// Bitmap reused across renders through UIElements.ResizeBitmap. _imageValid false means
        /// its pixels no longer match the content.
        /// </summary>
        protected System.Windows.Media.Imaging.WriteableBitmap _image;
        internal bool _imageValid;
        /// <summary>
        /// Cache of the content's bounds. It is written only by the constructor and by
        /// UpdateBoundsCache, never directly by the ContentBounds setter.
        /// </summary>
        private Rectangle _bounds;
        private ToolTipInfo _toolTipInfo;

        [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);


        /// <summary>Member hosts in this Group may move freely, with the exception of 
        /// the group leader because it specifies a relative location for the whole group.</summary>
        public List<string> GroupMembership { get; internal set; } = new List<string>();

        /// <summary>
        /// The wrapper that delegates certain calls to content-specific members. 
        /// ControlWrapperForms makes use of WinForms API and assumes the Content object is inherited from Forms.Control.
        /// ControlWrapperU2C makes use of U2CWidget's API and assumes the Content object is inherited from U2CWidget.
        /// </summary>
        private IControlWrapper _wrapper;


        /// <summary>
        /// Only WinForms controls and U2C widgets are accepted; any other type throws. The cache is
        /// seeded from the wrapper after Init, so the first real change is compared against true
        /// values. ContentHighlight is on by default.
        /// </summary>
        protected ControlHost(HMIEditor editor, object content, string hostName, string originalAssemblyName, string originalTypeName)
            : base(editor, content, hostName, originalAssemblyName, originalTypeName) 
        {
            if (content is System.Windows.Forms.Control)
            {
                _wrapper = new ControlWrapperForms();
            }
            else if (content is U2C.U2C_Widget)
            {
                _wrapper = new ControlWrapperU2C();
            }
            else
            {
                throw new ArgumentException("Unsupported control type: " + content.GetType().Name, "content");
            }
            _wrapper.Init(this);
            _bounds = _wrapper.Bounds;
            SetVisualEffect(VisualEffect.ContentHighlight, true);
        }

        /// <summary>
        /// Passes a null host name to the base constructor.
        /// </summary>
        public static ControlHost Create(HMIEditor editor, object control, string originalAssemblyName, string originalTypeName)
        {
            return new ControlHost(editor, control, null, originalAssemblyName, originalTypeName);
        }

        /// <summary>
        /// The wrapper is disposed only on explicit disposal and set to null. After that, members
        /// that use _wrapper without ?. would throw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && _wrapper != null)
            {
                _wrapper.Dispose();
                _wrapper = null;
            }
        }

        #region ISpatialObject
        /// <summary>
        /// The getter returns null after disposal; the setter requires a live wrapper.
        /// </summary>
        public override string ContentName
        {
            get { return _wrapper?.Name; }
            set { _wrapper.Name = value; }
        }

        public bool ContentVisible
        {
            get { return _wrapper.Visible; }
            set { _wrapper.Visible = value; }
        }

        /// <summary>
        /// The setter keeps the cached size and writes only to the content. The cached location
        /// changes only when the content reports the move back.
        /// </summary>
        public System.Drawing.Point ContentLocation
        {
            get { return _bounds.Location; }
            set { _wrapper.Bounds = new Rectangle(value, _bounds.Size); }
        }

        public Rectangle ContentBounds
        {
            get { return _bounds; }
            set { _wrapper.Bounds = value; }
        }

        /// <summary>
        /// Notifies only on a real change: the event first, then ContentBounds, then each component
        /// that moved. For example, (0,0,100,50) to (10,0,100,60) raises the event, ContentBounds,
        /// Left and Height.
        /// </summary>
        private void UpdateBoundsCache(Rectangle bounds)
        {
            if (_bounds != bounds)
            {
                Rectangle oldBounds = _bounds;
                _bounds = bounds;
                ContentBoundsChanged?.Invoke(this, EventArgs.Empty);
                NotifyPropertyChanged("ContentBounds");
                if (oldBounds.Left != bounds.Left)
                    NotifyPropertyChanged("Left");
                if (oldBounds.Top != bounds.Top)
                    NotifyPropertyChanged("Top");
                if (oldBounds.Width != bounds.Width)
                    NotifyPropertyChanged("Width");
                if (oldBounds.Height != bounds.Height)
                    NotifyPropertyChanged("Height");
            }
        }

        public event EventHandler ContentBoundsChanged;

        /// <summary>
        /// Moves in parent-relative coordinates, unlike MoveToGlobal, which hands page-level
        /// coordinates to the editor.
        /// </summary>
        public void MoveTo1(int x, int y)
        {
            ContentLocation = new System.Drawing.Point(x, y);
        }

        public void MoveToGlobal(int x, int y)
        {
            _editor.SetLocation(this, new System.Drawing.Point(x, y));
        }

        public System.Drawing.Point ContentGlobalLocation
        {
            get { return _editor.GetLocation(this); }
            set { _editor.SetLocation(this, value); }
        }

        /// <summary>
        /// These are read from the cached int bounds and widened to double.
        /// </summary>
        public double Left { get { return _bounds.Left; } }
        public double Top { get { return _bounds.Top; } }
        public double Width { get { return _bounds.Width; } }
        public double Height { get { return _bounds.Height; } }

        public System.Drawing.Size ContentMinSize { get { return _wrapper.MinSize; } }
        public System.Drawing.Size ContentMaxSize { get { return _wrapper.MaxSize; } }

        public bool ContentHasText { get { return _wrapper.HasText; } }

        public string ContentText
        {
            get { return _wrapper.Text; }
            set { _wrapper.Text = value; }
        }

        public ToolTipInfo ToolTipInfo
        {
            get { return _toolTipInfo; }
            set
            {
                // The static Equals handles null on either side, so clearing an already-null
                // tooltip raises no notification.
                if (!Equals(_toolTipInfo, value))
                {
                    _toolTipInfo = value;
                    NotifyPropertyChanged("ToolTipInfo");
                }
            }
        }

        public void ContentSuspendLayout()
        {
            _wrapper.SuspendLayout();
        }

        public void ContentResumeLayout(bool performLayout)
        {
            _wrapper.ResumeLayout(performLayout);
        }

        /// <summary>
        /// Goes through the component model instead of the wrapper. It requires the content to
        /// expose a property named exactly Name.
        /// </summary>
        internal void SetContentName(string newName)
        {
            TypeDescriptor.GetProperties(Content).Find("Name", false).SetValue(Content, newName);
        }

        /// <summary>
        /// Both setters also notify EffectiveVisualEffects, because that value depends on both
        /// masks.
        /// </summary>
        public VisualEffect AllowedVisualEffects
        {
            get { return _allowedVisualEffects; }
            set
            {
                if (value != _allowedVisualEffects)
                {
                    _allowedVisualEffects = value;
                    NotifyPropertyChanged("AllowedVisualEffects");
                    NotifyPropertyChanged("EffectiveVisualEffects");
                }
            }
        }

        public VisualEffect VisualEffects
        {
            get { return _visualEffects; }
            set
            {
                if (value != _visualEffects)
                {
                    _visualEffects = value;
                    NotifyPropertyChanged("VisualEffects");
                    NotifyPropertyChanged("EffectiveVisualEffects");
                }
            }
        }

        public VisualEffect EffectiveVisualEffects
        {
            get { return _visualEffects & _allowedVisualEffects; }
        }

        /// <summary>
        /// True only when every bit of effect is both requested and allowed. For example,
        /// Frame|AnchorIcon with only Frame requested gives false. None always gives true.
        /// </summary>
        protected bool IsVisualEffectOn(VisualEffect effect)
        {
            return (_visualEffects & _allowedVisualEffects & effect) == effect;
        }

        protected bool IsVisualEffectAllowed(VisualEffect effect)
        {
            return (_allowedVisualEffects & effect) == effect;
        }

        /// <summary>
        /// Goes through the VisualEffects property, so notifications fire only when the mask
        /// actually changes.
        /// </summary>
        public void SetVisualEffect(VisualEffect effect, bool on)
        {
            if (on)
            {
                VisualEffects |= effect;
                return;
            }
            VisualEffects &= ~effect;
        }

        /// <summary>
        /// Unlike IsVisualEffectOn, this ignores the allowed mask and checks only what was
        /// requested.
        /// </summary>
        public bool HasVisualEffect(VisualEffect effect)
        {
            return (_visualEffects & effect) == effect;
        }
        #endregion
        #region End of ISpatialObject
        
        
        /// <summary>
        /// Returns the image of the widget.
        /// Image.Width and Image.Height are equal to widget's ContentBounds.Width and ContentBounds.Height respectively.
        /// </summary>
        public System.Windows.Media.Imaging.WriteableBitmap CachedImage
        {
            // Reading this is what triggers a render after InvalidateCachedImage, so rendering is
            // deferred until the image is needed.
            get
            {
                if (!_imageValid)
                    UpdateCachedImage();
                return (_image);
            }
        }

        /// <summary>
        /// The base handler is stored first, so the wrapper looks up its descriptors against the
        /// new handler.
        /// </summary>
        public override PropertyChangedHandler ContentPropertyChanged
        {
            get { return base.ContentPropertyChanged; }
            set
            {
                base.ContentPropertyChanged = value;
                _wrapper?.OnContentPropertyHandlerChanged();
            }
        }

        /// <summary>
        /// While the handler or the wrapper's split notifications run, nested calls skip both, but
        /// still do the Name and CustomStyle handling and still invalidate the image. The guard's
        /// previous value is restored in finally, so an exception cannot leave dispatch blocked.
        /// </summary>
        protected override void PropertyChangedDispatcher(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue)
        {
            PropertyChangedHandler handler = _propertyChangedDispatcher;
            if (handler != null)
            {
                bool wasGeneratingEvents = _isGeneratingEvents;
                try
                {
                    if (!_isGeneratingEvents)
                    {
                        _isGeneratingEvents = true;
                        handler.Invoke(sender, propertyInfo, oldValue, newValue);
                        _wrapper.OnPropertyChangedDispatcher(handler, sender, propertyInfo, oldValue, newValue);
                    }
                }
                finally
                {
                    _isGeneratingEvents = wasGeneratingEvents;
                }
            }
            // These two properties are handled whether or not a handler is attached.
            if (propertyInfo.Name == "Name")
            {
                this.Editor.UpdateNextControlName(this, true);
            }
            else if (propertyInfo.Name == "CustomStyle")
            {
                _editor.StyleApplicator(this, (string)newValue);
            }
            // Every property change is treated as visual, so any edit marks the image stale.
            InvalidateCachedImage();
        }

        /// <summary>
        /// Invalidates the cached image.
        /// A new image will be cached when CachedImage property is requested (and not before).
        /// </summary>
        internal void InvalidateCachedImage()
        {
            // Notifying CachedImage makes bound readers get the property again, and that read
            // re-renders.
            _imageValid = false;
            NotifyPropertyChanged("CachedImage");
        }

        /// <summary>Creates a new widget image.</summary>
        public void UpdateCachedImage()
        {
            System.Drawing.Size sz = ContentBounds.Size;
            var oldImage = _image;
            // ResizeBitmap may return the same bitmap or a new one, so a notification is raised
            // only when the instance changes.
            _image = UIElements.ResizeBitmap(sz.Width, sz.Height, _image);

            _wrapper.OnUpdateCachedImage(_image);

            _imageValid = true;
            if (!ReferenceEquals(oldImage, _image))
                NotifyPropertyChanged("CachedImage");
}

        /// <summary>
        /// A pen whose thickness rounds to 1 is moved half a pixel inwards so the stroke lands on
        /// whole pixels inside the frame. Thickness 1.2 rounds to 1 and is inset; 2.0 is drawn as
        /// given.
        /// </summary>
        public static void DrawHighlightedRect(System.Windows.Media.DrawingContext context, Rect frameRect)
        {
            var pen = (System.Windows.Media.Pen)UIElements.PenHighlightedComponent.Instance;
            if ((int)(pen.Thickness + 0.5) == 1)
            {
                frameRect.Inflate(-0.5, -0.5);
            }
            context.DrawRectangle(null, pen, frameRect);
        }


        /// <summary>
        /// Draws the cached image and, if highlighted, a highlight frame around it.
        /// </summary>
        public void DrawToContext(System.Windows.Media.DrawingContext context, int x, int y, bool highlighted)
        {
            // Draws nothing while the image is stale and does not trigger a render, unlike reading
            // CachedImage. The frame uses ContentBounds, not the image size.
            if (_imageValid && _image != null)
            {
                var r = new Rect(x, y, _image.PixelWidth, _image.PixelHeight);
                context.DrawImage(_image, r);
                if (highlighted)
                {
                    Rectangle bnds = ContentBounds;
                    var frameRect = new Rect(x, y, bnds.Width, bnds.Height);
                    ControlHost.DrawHighlightedRect(context, frameRect);
                }
            }
        }

        /// <summary>
        /// Draws the image and the visible children taking z-order into account,
        /// applies clipping such that children outside the parent are not shown
        /// (which may occur when a child is dragged beyond the parent border).
        /// </summary>
        public void DrawToContext(System.Windows.Media.DrawingContext context, int x, int y, Func<ControlHost, bool> itemFilter)
        {
            // Uses whatever image exists, even a stale one. A host rejected by itemFilter skips
            // its whole subtree.
            if (_image == null)
                return;

            if (itemFilter != null && !itemFilter(this))
                return;

            var bounds = ContentBounds;
            var rect = new System.Windows.Rect(x, y, bounds.Width, bounds.Height );

            // Each level pushes its own clip inside its parent's, so a grandchild is clipped by
            // every ancestor. The Pop at the end pairs with this push.
            context.PushClip(new System.Windows.Media.RectangleGeometry(rect));
            var imageRect = new Rect(x, y, _image.PixelWidth, _image.PixelHeight);
            context.DrawImage(_image, imageRect);

            // draw child widgets previously in the background to this level as well.
            if (_children.Count > 0)
            {
                // The inverted list runs from back to front, so the frontmost child is drawn last,
                // on top. A parent at (100,50) with a child at (10,20) draws the child at
                // (110,70). Hidden children skip their whole subtree.
                foreach (ControlHost childHost in _childrenInverted)
                {
                    var childBounds = childHost._bounds;
                    if (!childHost.VisibleInEditor)
                        continue;
                    childHost.DrawToContext(context, x + childBounds.X, y + childBounds.Y, itemFilter);
                }
            }

            context.Pop();
        }

        /// <summary>
        /// Take the image of this widget and those that look through its transparent areas into the result.
        /// </summary>
        /// <param name="result">
        /// The bitmap to render into; it is resized or created to match the content bounds.
        /// </param>
        public void CreateSnapshot( Func<ControlHost, bool> itemFilter, ref System.Windows.Media.Imaging.RenderTargetBitmap result )
        {
            // Draws at offset (0,0) into a fresh DrawingVisual and renders that into result.
            // result is passed by ref because ResizeBitmap may replace it.
            if (itemFilter != null && !itemFilter(this))
                return;

            Rectangle cb = ContentBounds;
            result = UIElements.ResizeBitmap(cb.Width, cb.Height, result);

            var dv = new DrawingVisual();
            var dc = dv.RenderOpen();
            DrawToContext(dc, 0, 0, itemFilter);
            dc.Close();
            result.Render(dv);
        }
        #endregion

        #region Base overrides
        /// <summary>Instantiated Forms.Control's properties get filled with values
        /// by instantiators that use serialized struct. This method creates default values for
        /// properties when values for properties are missing.</summary>
        /// <param name="obj"></param>
        public static void ApplyStockDefaults(object obj)
        {
            // Only properties of exact type Color are touched. A known colour such as Color.Red is
            // replaced by FromArgb of the same value, so it keeps its ARGB but IsKnownColor
            // becomes false.
            if (obj is System.Windows.Forms.Control ctrl)
            {
                ctrl.Font = Jalvador.TGDLib.Serializers.StockFont;
            }

            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(obj))
            {
                if (pd.PropertyType == typeof(System.Drawing.Color))
                {
                    var val = (System.Drawing.Color)pd.GetValue(obj);
                    if (val.IsKnownColor)
                    {
                        pd.SetValue(obj, System.Drawing.Color.FromArgb(val.ToArgb()));
                    }
                }
            }
        }
        /// <summary>
        /// Item is excluded because reading an indexer without index arguments throws.
        /// </summary>
        bool CanCopyPropertyValueOnClone(System.Reflection.PropertyInfo pi)
        {
            // ignore indexer property choosen by control, this cannot be copied.
            return pi.CanRead && pi.CanWrite && pi.Name != "Item" && pi.Name != "WindowTarget";
        }

        /// <summary>Clones the content used by the GUI widget to create a new widget.</summary>
        /// <returns></returns>
        internal ControlHost Clone()
        {
            // Tries ICloneable, then binary serialization, then a reflection copy, in that order.
            // Every failure is swallowed and leaves null. The first two paths keep the result only
            // if it is a WinForms control. Children are not cloned here; see CloneChildrenFrom.
            Object newObj = null;
            var cloneable = Content as System.ICloneable;
            if (cloneable != null)
            {
                try { newObj = cloneable.Clone() as System.Windows.Forms.Control; }
                catch (Exception) { }
            }
            else if (Content.GetType().IsSerializable)
            {
                try
                {
                    var binForm = new BinaryFormatter();
                    var memStream = new MemoryStream();
                    using (memStream)
                    {
                        binForm.Serialize(memStream, Content);
                        memStream.Seek(0, SeekOrigin.Begin);
                        newObj = (System.Windows.Forms.Control)binForm.Deserialize(memStream);
                    }
                }
                catch (Exception) { }
            }
            else
            {
                try
                {
                    var contentType = Content.GetType();
                    // Needs a public parameterless constructor. Stock defaults are applied before
                    // copying, so properties left equal to defaults are not set again.
                    newObj = Activator.CreateInstance(contentType);
                    ApplyStockDefaults(newObj);
                    // Copy publicly accessible members with public getters and setters excepting Item indexers
                    var properties = contentType.GetProperties();
                    for (int i = 0, n = properties.Length; i < n; ++i)
                    {
                        var pi = properties[i];
                        if (!CanCopyPropertyValueOnClone(pi))
                        {
                            continue;
                        }

                        // retrieve
                        try
                        {
                            // Each property sits in its own try, so one failing getter or setter
                            // does not stop the rest.
                            var oldVal = pi.GetValue(Content);
                            var newVal = pi.GetValue(newObj);
                            // Assigns when exactly one side is null or the values differ, and
                            // skips when both are null.
                            if (oldVal == null && newVal == null)
                                continue;
                            // assign
                            if (oldVal == null || newVal == null || !oldVal.Equals(newVal))
                            {
                                pi.SetValue(newObj, oldVal);
                            }
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (newObj != null)
            {
                // The clone keeps the original assembly and type names. Group membership goes into
                // a new list, so the two hosts do not share it.
                var host = ControlHost.Create(Editor, newObj, this._originalType.AssemblyName, this._originalType.ControlType);
                host.CopyMemberHosts(this);
                if (GroupMembership != null)
                    host.GroupMembership = new List<string>(GroupMembership);
                return host;
            }
            return null;
        }

        /// <summary>
        /// Clones children of the specified widget as children of this widget,
        /// recursively.
        /// </summary>
        /// <param name="src">widget whose children are being cloned</param>
        /// <param name="childCreated">an optional callback invoked when a child has been created, before its subtree is processed</param>
        public void CloneChildrenFrom(ControlHost src, Action<ControlHost> childCreated)
        {
            // We iterate inverted view of children because we add the children to their new parent in the same sequence
            // as they are in the inverted view, i.e. most distant child is added first.
            foreach (ControlHost child in src.ChildrenInverted)
            {
                // clone a child of the given widget
                var newChild = child.Clone();
                // A child that cannot be cloned is skipped together with its whole subtree.
                // Example: for src children [A front, B back], B' is added first and then A' is
                // inserted before it, giving [A', B'], the same order.
                if (newChild == null)
                    continue;

                // set parent - also sets newChild's index to the end
                newChild.Parent = this;

                // let the callback know
                childCreated?.Invoke(newChild);

                // clone child's children as children of newChild
                newChild.CloneChildrenFrom(child, childCreated);
            }
        }
        
        /// <summary>
        /// Container depends on the type, rather than ChildCount. For example, tmHMI.TVBPanel should be recognized 
        /// as a container even though it doesn't necessarily have any children. 
        /// </summary>
        public virtual bool IsContainer { get { return Content.GetType().FullName == "Jalvador.HMI.Controls.TVBPanel" || Content.GetType().FullName == "System.Windows.Forms.Panel"; } }


        /// <summary>
        /// Checks whether this host is contained by a host in the list.
        /// Returns null if not or the first host found if so.
        /// </summary>
        public ControlHost IsContainedBy(IEnumerable<ControlHost> checkList)
        {
            // Checking starts at the parent, not at this host. The ReferenceEquals test stops the
            // walk if the chain ever leads back to this host.
            var pid = this.Parent;
            while (!ReferenceEquals(pid, this) && pid != null)
            {
                if (checkList.Contains(pid))
                    return pid;
                pid = pid.Parent;
            }
            return null;
        }

        public bool IgnoreOnSave { get; set; }

        // for debugger purposes
        public int DbgID { private set; get; }

        /// <summary>Used by the exporter to replace BaseSize in the .xml export</summary>
        public void UpdateBaseSize()
        {
            // The BaseSize property's type must accept a System.Drawing.Size, or SetValue throws.
            Object target = Content;

            var fiBaseSize = target.GetType().GetProperty("BaseSize", BindingFlags.Public | BindingFlags.Instance);
            if (fiBaseSize != null)
            {
                fiBaseSize.SetValue(target, ContentBounds.Size);
            }
        }
        
        
        #endregion
        #region Base members
        /// <summary>
        /// Created on the first AddError and cleared at the start of each validation.
        /// </summary>
        private List<string> _privateErrors;

        public ControlHost Parent
        {
            get { return _parent; }
            set
            {
                // Undo is recorded only for a real change while the editor is collecting. Setting
                // the same parent again records nothing, but it still removes the host and
                // reinserts it at the front.
                if (!ReferenceEquals(value, _parent) && _editor != null && _editor.IsCollectingUndo)
                {
                    _editor.AddUndoAction(new UndoParentChanged(this, value, _editor));
                }
                if (_parent != null)
                {
                    _parent._children.Remove(this);
                    _parent._childrenInverted.Remove(this);
                    _parent.RaiseChildRemoved(this);
                }

                _parent = value;
                // The underlying content is reparented between removal from the old sibling lists
                // and insertion into the new ones.
                _wrapper.OnParentChanged();

                if (_parent != null)
                {
                    // A newly attached child becomes frontmost: index 0 in _children, the last
                    // entry in _childrenInverted, and index 0 in the underlying framework.
                    _parent._children.Insert(0, this);
                    _parent._childrenInverted.Add(this);
                    _wrapper.SetChildIndex(0);
                    _parent.RaiseChildAdded(this);
                }
                NotifyPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// A root host is at level 0, and each ancestor adds one, counted by recursion up the
        /// chain.
        /// </summary>
        public int ChildLevel
        {
            get
            {
                if (_parent != null)
                    return _parent.ChildLevel + 1;
                return 0;
            }
        }
        /// <summary>
        /// These return the live collections through a read-only interface, so readers see later
        /// changes.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ControlHost> Children
        {
            get { return (_children); }
        }

        public System.Collections.Generic.IReadOnlyList<ControlHost> ChildrenInverted
        {
            get { return (_childrenInverted); }
        }

        public event ControlHostEventHandler ChildAdded;

        private void RaiseChildAdded(ControlHost host)
        {
            if (ChildAdded != null)
            {
                ChildAdded(this, new ControlHostEventArgs(host));
            }
        }

        public event ControlHostEventHandler ChildRemoved;

        private void RaiseChildRemoved(ControlHost host)
        {
            if (ChildRemoved != null)
            {
                ChildRemoved(this, new ControlHostEventArgs(host));
            }
        }

        /// <summary>
        /// Whether there is something to show when scaning container contents in search for something.
        /// </summary>
        public bool IsContainerWithContent => _children.Count > 0;

        /// <summary>
        /// Under a parent, widgets are ordered such that ancestors in the background are
        /// ordered before their children, but order of children that are located in the background
        /// is undefined and can be changed if a children is moved either in the background or
        /// forground. For example,<br/>
        ///  ParentWidget<br/>
        ///    B              {ChildIndex = 0}<br/>
        ///      A            {ChildIndex = N, where N > 0 (if greater than there are no more children)}<br/>
        /// </summary>
        public int ChildIndex
        {
            get
            {
                // -1 when the host has no parent.
                return (_parent != null) ? _parent._children.IndexOf(this) : -1;
            }

            set
            {
                // Negative values are ignored entirely, while values above the range are clamped.
                // For 4 children and value 9, newPos is 3, and the inverted position becomes 4-1-3
                // = 0. No undo entry or notification is produced.
                if (_parent != null && value >= 0)
                {
                    var children = _parent._children;
                    var childrenInverted = _parent._childrenInverted;
                    var count = children.Count;
                    var invCount = childrenInverted.Count;
                    var curPos = children.IndexOf(this);
                    var invPos = childrenInverted.IndexOf(this);
                    var newPos = Math.Max(0, Math.Min(value, count - 1));
                    if (curPos != newPos)
                    {
                        children.Move(curPos, newPos);
                        invPos = childrenInverted.IndexOf(this);
                        childrenInverted.Move(invPos, invCount - 1 - newPos);
                        _wrapper.SetChildIndex(newPos);
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1, 0, +1 for cases <br/>
        ///   l above r, l == r, l below r
        /// </summary>
        public static int CompareAbsZOrder(ControlHost l, ControlHost r)
        {
            // The sign of the result orders the hosts, with negative meaning l is in front. Hosts
            // at different depths are first lifted to equal depth. If one host is an ancestor of
            // the other, the descendant counts as in front: l as a child of r returns -1.
            if (l == null)
                throw new ArgumentNullException("l");
            if (r == null)
                throw new ArgumentNullException("r");
            // If A and B are under the same parent we simply compare their index.
            if (l.Parent == r.Parent)
                return l.ChildIndex - r.ChildIndex;

            // Move the youngest of A and B up the hierarchy until both have the same parent.
            while (l.ChildLevel > r.ChildLevel)
            {
                var p = l.Parent;
                if (p == r) return -1;
                l = p;
            }
            while (l.ChildLevel < r.ChildLevel)
            {
                var p = r.Parent;
                if (p == l) return 1;
                r = p;
            }

            // move them both up one level until both have the same parent
            while (l.Parent != r.Parent)
            {
                l = l.Parent;
                r = r.Parent;
            }

            // now that we know that A and B are under the same parent, compare their index.
            return l.ChildIndex - r.ChildIndex;
        }
        #endregion
        /// <summary>
        /// Invariant: _childrenInverted is always _children in reverse order. Drawing and cloning
        /// read it as back to front.
        /// </summary>
        private ControlHost _parent;
        private ObservableCollection<ControlHost> _children = new ObservableCollection<ControlHost>();
        private ObservableCollection<ControlHost> _childrenInverted = new ObservableCollection<ControlHost>();

        /// <summary>
        /// Independent of ContentVisible; it controls only editor drawing. Whole subtrees are
        /// skipped while it is false.
        /// </summary>
        private bool _visibleInEditor = true;

        /// <summary>
        /// Whether content is visible in the editor(not propertygrid or datatable etc.).
        /// </summary>
        public bool VisibleInEditor
        {
            get { return _visibleInEditor; }
            // Needs a non-null editor. Undo is recorded with the old value before the change, and
            // the page is marked modified.
            set
            {
                if (_visibleInEditor != value)
                {
                    if (_editor.IsCollectingUndo)
                        _editor.AddUndoAction(new UndoVisibleInEditorChanged(_editor, this, _visibleInEditor, value));
                    _visibleInEditor = value;
                    _editor.IsPageModified = true;
                    NotifyPropertyChanged("VisibleInEditor");
                }
            }
        }
        /// <summary>
        /// Whether this host and all its ancestors are visible in the editor(assuming that parent is OK).
        /// </summary>
        /// <returns></returns>
        public bool GetTreeVisibleInEditor()
        {
            // The walk stops at the first hidden ancestor.
            bool treeVisible = VisibleInEditor;
            var pid = Parent;
            while (treeVisible && pid != null)
            {
                treeVisible &= pid.VisibleInEditor;
                pid = pid.Parent;
            }
            return treeVisible;
        }

        private void AddError(string error)
        {
            if (_privateErrors == null)
                _privateErrors = new List<string>();
            _privateErrors.Add(error);
        }

        /// <summary>
        /// Stays null until the first error is added.
        /// </summary>
        public override IEnumerable<string> PrivateValidationErrors { get { return _privateErrors; } }
        /// <summary>Returns the last group in our collection that is not suspended.</summary>
        public string OutmostGroupId
        {
            // Scans from the last entry backwards. For ["g1","g2","g3"] with g3 suspended, the
            // result is g2.
            get
            {
                if (GroupMembership.Count == 0)
                    return null;
                for (int i = GroupMembership.Count - 1; i >= 0; --i)
                {
                    if (Group.CheckSuspended(GroupMembership[i]) == false)
                        return GroupMembership[i];
                }
                return null;
            }
        }

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            if (_privateErrors != null)
                _privateErrors.Clear();
            // A zero width or height is the only error this override adds.
            if (Width == 0 || Height == 0)
            {
                AddError(string.Format(Jalvador.TGDLib.Properties.Localizable.StrComponent0HasZeroSize, ContentName));
            }
            IsValid = _privateErrors == null || _privateErrors.Count == 0;
            // Base validation runs only if this host's own checks passed.
            return IsValid && base.ValidateNodeData(validator, contextControlName, location);
        }
        
        /// <summary>
        /// Destroy children and parent relation. Used to restore from a snapshot
        /// where the host was not in the editor (and therefore children were not iterated).
        /// </summary>
        public override void Clear()
        {
            // Detaching the parent at the end goes through the Parent setter, so undo is recorded
            // if the editor is collecting.
            base.Clear();
            while (Children.Count > 0)
                Children[0].Dispose();
            Parent = null;
        }

        #region Operations with HMI project
        /// <summary>
        /// Searches for a child in this Host's Children that has identical
        /// ContentName as the string in the node and returns the child.
        /// Allows Helpers.SearchPath to work with instance hierarchy.
        /// </summary>
        public override IPathNode NextPathNode(SearchPath.Node node)
        {
            // A component node matches the first direct child whose ContentName equals the
            // selected string; if none matches, the result is null.
            string selName = node.Selected as string;
            if (node.NodeName == "component")
            {
                return Children.FirstOrDefault((ch) => ch.ContentName == selName);
            }
            else return base.NextPathNode(node);
        }

        public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
        {
            // A Stop from the base walk is returned before any child is visited.
            var result = base.WalkChildren(handler, location);
            if (result == TraverseResult.Stop)
                return result;

            result = TraverseResult.Continue;
            
            // One path node is pushed and overwritten with each child's name in turn. It is
            // removed afterwards only if SafeAdd returned one. The handler sees direct children
            // only, and the last handler result is returned.
            var node = location.SafeAdd();
            
            foreach (ControlHost ch in Children)
            {
                node.SafeSet("component", null, ch.ContentName);

                result = handler(ch, location);
                if (result == TraverseResult.Stop)
                    break;
            }

            if (node != null)
                location.SafeRemoveLast();
            return result;
        }
        #endregion
        /// <summary>
        /// Slow function that "counts" the full path starting at this component
        /// ascending parent hierarchy up to the containing page.
        /// </summary>
        /// <param name="depth">Number of names in the path</param>
        /// <returns></returns>
        public string GetPath(out int depth)
        {
            // Collects names from this host upwards, stopping before a PageHost or at the root.
            // They are joined outermost first, each followed by '.'. For Button1 inside Panel1 on
            // a page, the result is "Panel1.Button1." with depth 2.
            int maxLengthEst = 0;
            List<string> names = new List<string>(8);
            ControlHost pid = this.Parent;
            names.Add(ContentName);
            maxLengthEst = ContentName.Length;

            while (pid != null && (pid as PageHost) == null)
            {
                names.Add(pid.ContentName);
                maxLengthEst += names[names.Count - 1].Length;
                pid = pid.Parent;
            }

            depth = names.Count;

            if (names.Count == 0)
                return names[0];

            StringBuilder sb = new StringBuilder(maxLengthEst);
            for (int i = names.Count - 1; i >= 0; --i)
            {
                sb.Append(names[i]);
                sb.Append('.');
            }
            return sb.ToString();
        }

        public override ComponentDescriptor CreateDescriptor()
        {
            var cd = base.CreateDescriptor();
            // An empty membership list leaves whatever the base descriptor holds.
            if (GroupMembership != null && GroupMembership.Count > 0)
                cd.GroupMembership = string.Join(Group.GroupReferenceDelimiterStr, GroupMembership);
            return cd;
        }
    }
}
