/*
 * A WPF canvas that shows curve plots drawn with GDI+. The scene held by Root is drawn into a
 * System.Drawing bitmap, and its pixels are copied into a WriteableBitmap shown by an image inside
 * a padded content host. Settings changes, size changes and explicit invalidations all end in
 * DoRender, sometimes after Root.UpdateScene rebuilds the scene. Nothing is drawn until a derived
 * class assigns Navigator, because its PixelTransform gives the bitmap's pixel size and it paints
 * an overlay after the scene. Only Dispose removes the view-settings subscriptions made in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;


namespace Jalvador.ProfilesLib.Views
{
    public abstract class CurveViewBase<TView> : System.Windows.Controls.Canvas, ICurvesView, IDisposable where TView : ICurvesView
    {
        public event EventHandler<Profile2DViewEventArgs> ObjectPicked;
        public event EventHandler<Profile2DViewEventArgs> ObjectHover;
        public event EventHandler<Profile2DViewEventArgs> ObjectHighlight;

        public event EventHandler HelpRequested;

        /// <summary>
        /// Image that hosts the rendered bitmap with AutoDPIScale turned off; DoRender sizes the
        /// bitmap in device pixels itself and shows it unstretched.
        /// </summary>
        private class ProfileViewImage : AlignedImage
        {
            protected override bool AutoDPIScale => false;
        }

        Canvas _canvas;
        WriteableBitmap _image;
        Bitmap _bitmap;
        ContentControl _contentHost;
        System.Windows.Controls.Image _content;
        CurveViewNavigator<TView> _navigator;

        protected CurveViewBase(IViewSettings viewSettings)
        {
            ViewSettings = viewSettings;
            this.Focusable = true;
            _contentHost = new ContentControl();
            // Leaves margins of 50 on the left, top and right and 25 at the bottom around the
            // image inside the host.
            _contentHost.Padding = new Thickness(50, 50, 50, 25);
            _contentHost.HorizontalAlignment = HorizontalAlignment.Stretch;
            _contentHost.VerticalAlignment = VerticalAlignment.Stretch;
            _contentHost.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            _contentHost.VerticalContentAlignment = VerticalAlignment.Stretch;
            _content = new ProfileViewImage();
            _contentHost.Content = _content;
            this.Children.Add(_contentHost);
            System.Windows.Controls.Canvas.SetLeft(_contentHost, 0);
            System.Windows.Controls.Canvas.SetTop(_contentHost, 0);
            // These subscriptions hold a reference to this view from ViewSettings until Dispose
            // removes them.
            ViewSettings.SettingsLoaded += OnSettingsLoaded;
            ViewSettings.PropertyChanged += OnSettingsPropertyChanged;
            // Root is created after the handlers are attached; handlers that fire before it exists
            // skip it through their null checks.
            _canvas = new Canvas(this, _contentHost, viewSettings);
            this.SizeChanged += OnSizeChanged;
        }
        /// <summary>
        /// True from scheduling until DeferredInvalidateExecute has run, so further requests only
        /// merge their fullUpdate flag.
        /// </summary>
        bool _invalidateDispatched;
        /// <summary>
        /// Schedules a refresh on the dispatcher; multiple calls before the dispatch
        /// runs collapse into one.
        /// </summary>
        public void DeferredInvalidate(bool fullUpdate = false)
        {
            // A later call asking for a full update before the dispatch runs is merged into the
            // pending request.
            if (_invalidateDispatched) { _deferredFullUpdate |= fullUpdate; return; }
            _invalidateDispatched = true;
            _deferredFullUpdate = fullUpdate;
            // BeginInvoke returns at once and the refresh runs later on the dispatcher; for
            // example, DeferredInvalidate(false) then DeferredInvalidate(true) before it runs give
            // one Invalidate(true).
            Dispatcher.BeginInvoke(new Action(DeferredInvalidateExecute));
        }
        bool _deferredFullUpdate;
        void DeferredInvalidateExecute()
        {
            Invalidate(_deferredFullUpdate);
            // Cleared only after rendering, so the next request schedules a fresh dispatch.
            _invalidateDispatched = false;
        }
        public void Invalidate(bool fullUpdate = false)
        {
            // Profile updated and we need to redo the plot
            if (fullUpdate)
                Root.UpdateScene(false);
            DoRender();
        }
        public IViewSettings ViewSettings { get; private set; }
        void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any settings property change rebuilds the scene and redraws without rescaling.
            UpdateAndRedraw(false);
        }
        void OnDisposed(object sender, EventArgs e)
        {
            ViewSettings.SettingsLoaded -= OnSettingsLoaded;
            ViewSettings.PropertyChanged -= OnSettingsPropertyChanged;
        }
        void OnSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
            if (Root != null)
            {
                // Newly loaded settings reapply the colour scheme to the existing scene before the
                // redraw.
                Root.ApplyColorScheme();
                Invalidate(false);
            }
        }
        #region ICurvesView
        public Canvas Root { get { return _canvas; } }
        /// <summary>
        /// Truncated device-independent size, unlike the pixel size DoRender derives through the
        /// navigator.
        /// </summary>
        public System.Drawing.Size Size { get { return new System.Drawing.Size((int)ActualWidth, (int)ActualHeight); } }

        public CurveViewNavigator<TView> Navigator
        {
            get { return _navigator; }
            protected set { _navigator = value; }
        }
        /// <summary>
        /// Raises the HelpRequested event.
        /// </summary>
        public void LaunchHelp()
        {
            RaiseHelpRequested();
        }

        void RaiseHelpRequested()
        {
            if (HelpRequested != null)
            HelpRequested(this, EventArgs.Empty);
        }

        public abstract string HorizontalDimension { get; }
        public abstract ICurveSource CurvesSource { get; }
        /// <summary>
        /// The Raise methods do nothing without subscribers and pack the hit coordinates into a
        /// second Point next to the location.
        /// </summary>
        public void RaiseObjectHoverEvent(System.Windows.Point location, double hitX, double hitY, object hovered)
        {
            if (ObjectHover != null)
                ObjectHover(this, new Profile2DViewEventArgs(location, new System.Windows.Point(hitX, hitY), hovered));
        }
        public void RaiseObjectHighlightEvent(System.Windows.Point location, double hitX, double hitY, object hovered)
        {
            if (ObjectHighlight != null)
                ObjectHighlight(this, new Profile2DViewEventArgs(location, new System.Windows.Point(hitX, hitY), hovered));
        }
        public void RaiseObjectPickedEvent(System.Windows.Point location, double hitX, double hitY, object pick)
        {
            if (ObjectPicked != null)
                ObjectPicked(this, new Profile2DViewEventArgs(location, new System.Windows.Point(hitX, hitY), pick));
        }

        public void UpdateAndRedraw(bool horizontalGridUpdateOnly = false, bool automaticRescaling = false)
        {
            // With automaticRescaling the view is first zoomed to fit the data.
            if (automaticRescaling)
                Root?.Viewport.ZoomAll();
            if (Root != null)
                Root.UpdateScene(horizontalGridUpdateOnly);
            // The scene has just been rebuilt when Root exists, so only a redraw is needed here.
            Invalidate();
        }
        #endregion

        void DoRender()
        {
            // Without a navigator there is no pixel transform, so nothing is drawn.
            if (_navigator == null) return;
            int width = (int)_navigator.PixelTransform.VisualToPixels(ActualWidth);
            int height = (int)_navigator.PixelTransform.VisualToPixels(ActualHeight);

            // The GDI+ bitmap and the WriteableBitmap are recreated together, and only when the
            // pixel size changes.
            if (_bitmap == null || _bitmap.Width != width || _bitmap.Height != height)
            {
                if (_bitmap != null)
                {
                    _bitmap.Dispose();
                    _bitmap = null;
                }
                // Cleared before the size check so a collapsed control shows no stale image.
                _content.Source = null;

                // Leaves _bitmap null, so the copy below is skipped and RequestGraphics returns
                // null until a later render with a positive size.
                if (width <= 0 || height <= 0) return;

                _bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                // The WriteableBitmap matches the GDI+ bitmap pixel for pixel at 96 DPI.
                _image = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);
                _content.Source = _image;
                _content.Stretch = Stretch.None;
                _content.HorizontalAlignment = HorizontalAlignment.Left;
                _content.VerticalAlignment = VerticalAlignment.Top;
            }

            if (_bitmap != null)
            {
                // The Graphics is disposed before LockBits, so drawing is finished on the bitmap
                // that gets copied.
                using (Graphics g = RequestGraphics())
                    Render(g);

                // The read-only lock exposes the GDI+ pixels; Scan0, Stride and Height describe
                // the source buffer, of which WritePixels copies Stride × Height bytes.
                var data = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                    ImageLockMode.ReadOnly, _bitmap.PixelFormat);

                // Lock, WritePixels, AddDirtyRect and Unlock update the back buffer and mark the
                // whole image dirty so WPF shows the new frame after Unlock.
                _image.Lock();
                _image.WritePixels(new Int32Rect(0, 0, _bitmap.Width, _bitmap.Height),
                    data.Scan0, data.Stride * data.Height, data.Stride);
                _bitmap.UnlockBits(data);
                _image.AddDirtyRect(new Int32Rect(0, 0, _bitmap.Width, _bitmap.Height));
                _image.Unlock();
            }
        }

        /// <summary>
        /// The caller owns the returned Graphics and must dispose it; it is null before the first
        /// render at a positive size.
        /// </summary>
        public Graphics RequestGraphics()
        {
            if (_bitmap == null) return null;
            return Graphics.FromImage(_bitmap);
        }

        void Render(Graphics g)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // Two BeginRender passes, first with firstPass true and then false, come before Render
            // and FinishRender; RendererBase forwards each call to visible children.
            _canvas.Renderer.BeginRender(null, _canvas.Transform, g, true);
            _canvas.Renderer.BeginRender(null, _canvas.Transform, g, false);
            _canvas.Renderer.Render(_canvas.Transform, g);
            _canvas.Renderer.FinishRender();
            if (_navigator != null)
            {
                // The navigator draws last, on top of the scene.
                _navigator.Render(_canvas.Transform, g);
            }
        }
        #region event handling
        /// <summary>
        /// Sets both logical and keyboard focus so key input reaches this view.
        /// </summary>
        void BringFocus()
        {
            this.Focus();
            FocusManager.SetFocusedElement(this, this);
            Keyboard.Focus(this);
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_navigator != null)
            {
                int width = (int)_navigator.PixelTransform.VisualToPixels(ActualWidth);
                int height = (int)_navigator.PixelTransform.VisualToPixels(ActualHeight);
                // The viewport gets the new pixel size before rendering, so the plot rectangle and
                // transform match the bitmap DoRender allocates.
                _canvas.Viewport.UpdateCanvasSize(width, height);
            }
            DoRender();
        }
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            BringFocus();
        }
        /// <summary>
        /// The tunnelling handler takes focus even when a child handles the click and the bubbling
        /// OnMouseDown does not run.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            BringFocus();
        }
        #endregion

        #region IDisposable
        public virtual void Dispose()
        {
            // Detaches the settings handlers before the scene and navigator are disposed.
            OnDisposed(this, new EventArgs());
            _canvas.Dispose();

            if (_navigator != null)
            {
                _navigator.Dispose();
                _navigator = null;
            }
            _isDisposed = true;
        }
        /// <summary>
        /// The default returns null; derived views override it to build a curve source.
        /// </summary>
        public virtual ICurveSource CreateCurvesSource(ICurveSource existing, IEnumerable<Curve> profiles, uint idOffset)
        {
            return null;
        }
        bool _isDisposed;
        public bool IsDisposed { get { return _isDisposed; } }
        #endregion
    }
}
