/*
 * A WPF Canvas that draws a curve profile with GDI+ into an offscreen System.Drawing bitmap, then
 * copies those pixels into a WriteableBitmap shown by an Image inside a padded ContentControl.
 * Update swaps the curve, moves the PropertyChanged subscription to the new curve's interpolator,
 * zooms to fit and redraws. Changes to the points, to the settings and to the size all funnel into
 * UpdateAndRedraw or DoRender. Handlers on the static ViewSettings.Default are attached in the
 * constructor and removed only by Dispose, so every instance must be disposed.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Jalvador.ProfilesLib.Serializer;
using Jalvador.ProfilesLib.Resources.Strings.Label;
using Jalvador.ProfilesLib.Resources.Strings.Misc;
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Models;

using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Views
{
    public class ProfileView_WPF
        :
        System.Windows.Controls.Canvas
        ,
        IProfileView

    {

        #region IPositionView
        /// <summary>
        /// While a curve is held, its Interpolator.PropertyChanged is subscribed, so it must be
        /// unsubscribed before the field is replaced or cleared.
        /// </summary>
        private Models.Curve _profile;
        public event EventHandler<Profile2DViewEventArgs> ObjectPicked;
        public event EventHandler<Profile2DViewEventArgs> ObjectHover;
        public event EventHandler HelpRequested;


        /// <summary>
        /// Order: unhook the old curve, store the new one, hand it to the plot settings, end any
        /// navigator mode in progress, hook the new curve, zoom to fit, then redraw with a full
        /// scaling update. A null profile is accepted and simply gets no subscription.
        /// </summary>
        public void Update(Models.Curve profile)
        {
            if (_profile != null)
            {
                _profile.Interpolator.PropertyChanged -= OnProfilePointsChanged;
            }

            _profile = profile;

            PlotSettings.Profile = profile;

            if (_navigator != null)
            {
                _navigator.CancelCurrentMode();
            }

            if (_profile != null)
            {
                _profile.Interpolator.PropertyChanged += OnProfilePointsChanged;

            }

            _canvas.Viewport.ZoomAll();

            UpdateAndRedraw(false);
        }

        /// <summary>
        /// Renders synchronously on the calling thread instead of scheduling a WPF layout pass.
        /// </summary>
        public void Invalidate()
        {
            DoRender();
        }

        public Models.Curve Profile
        {
            get
            {
                return _profile;
            }
        }

        /// <summary>
        /// Starts with settings that have no profile; Update or the setter fills it in.
        /// </summary>
        private PlotScaleSettings _plotScaleSettings = new PlotScaleSettings(null);
        public PlotScaleSettings PlotSettings
        {
            get
            {
                return _plotScaleSettings;
            }
            // Acts only on a different reference. A null value is stored without a redraw; a
            // non-null one receives the current profile and triggers a full redraw.
            set
            {
                if (_plotScaleSettings != value)
                {
                    _plotScaleSettings = value;

                    if (_plotScaleSettings != null)
                    {
                        _plotScaleSettings.Profile = Profile;
                        UpdateAndRedraw(false);
                    }
                }
            }
        }

        private Canvas _canvas;
        public Canvas Root
        {
            get
            {
                return _canvas;
            }
        }

        public System.Drawing.Size Size
        {
            get
            {
                // Device-independent units truncated to int, not pixels; for example, an
                // ActualWidth of 300.7 gives 300. DoRender converts to pixels separately.
                return new System.Drawing.Size((int)this.ActualWidth, (int)this.ActualHeight);
            }
        }

        public CamGenViewNavigator Navigator
        {
            get
            {
                return _navigator;
            }
        }
        public void LaunchHelp()
        {
            RaiseHelpRequested();
        }


        private void RaiseHelpRequested()
        {
            if (HelpRequested != null)
            {
                HelpRequested(this, EventArgs.Empty);
            }
        }
        private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateAndRedraw(false);


        }


        /// <summary>
        /// ViewSettings.Default is static, so its events would keep this view reachable until these
        /// handlers are removed. Removing works with new delegate instances because delegates
        /// compare equal by target and method.
        /// </summary>
        private void OnDisposed(object sender, EventArgs e)
        {
            ViewSettings.Default.SettingsLoaded -= new SettingsLoadedEventHandler(OnSettingsLoaded);

            ViewSettings.Default.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnSettingsPropertyChanged);
        }

        /// <summary>
        /// After settings are reloaded, only the colors are reapplied and the view is re-rendered;
        /// scaling and the scene are left as they are.
        /// </summary>
        void OnSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
            if (Root != null)
            {
                Root.ApplyColorScheme();
                Invalidate();
            }
        }

        #region Events Mapping
        public void RaiseObjectHoverEvent(System.Windows.Point location, double hitX, double hitY, object hovered)
        {
            if (ObjectHover != null)
            {
                ObjectHover(this, new Profile2DViewEventArgs(location, new System.Windows.Point(hitX, hitY), hovered));
            }


        }

        public void RaiseObjectPickedEvent(System.Windows.Point location, double hitX, double hitY, object pick)
        {
            if (ObjectPicked != null)
            {
                ObjectPicked(this, new Profile2DViewEventArgs(location, new System.Windows.Point(hitX, hitY), pick));
            }
        }

        #endregion

        #region Event Handlers
        public void AddLabel(ICanvasObject target, IObjectLabel label)
        {

        }

        /// <summary>
        /// Only "Points" changes cause work; ViewSettings.Default.AutomaticRescaling is passed
        /// through as the horizontalGridUpdateOnly flag.
        /// </summary>
        private void OnProfilePointsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Points")
            {
                UpdateAndRedraw(ViewSettings.Default.AutomaticRescaling);

            }

        }
        /// <summary>
        /// Scaling is recomputed from PlotSettings before the scene is rebuilt from _profile, and
        /// the result is then rendered at once through Invalidate.
        /// </summary>
        private void UpdateAndRedraw(bool horizontalGridUpdateOnly)
        {
            Root.UpdateScaling(PlotSettings, horizontalGridUpdateOnly);
            Root.UpdateScene(_profile);
            Invalidate();
        }
        #endregion

        #endregion

        #region L1: Construction|Initialization

        public ProfileView_WPF()
        {
            this.Focusable = true; // receive keyboard events

            _contentHost = new ContentControl();

            // Leaves 50 units on the left, top and right and 25 at the bottom around the image.
            _contentHost.Padding = new Thickness(50, 50, 50, 25);

            _contentHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _contentHost.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _contentHost.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            _contentHost.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            _content = new ProfileViewImage();

            _contentHost.Content = _content;
            this.Children.Add(_contentHost);

            System.Windows.Controls.Canvas.SetLeft(_contentHost, 0);
            System.Windows.Controls.Canvas.SetTop(_contentHost, 0);

            // These subscriptions on static settings last until Dispose removes them.
            ViewSettings.Default.SettingsLoaded += new SettingsLoadedEventHandler(OnSettingsLoaded);
            ViewSettings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSettingsPropertyChanged);

            // The _canvas object is built around the content host. Until _navigator exists,
            // DoRender returns without drawing.
            _canvas = new Canvas(this, _contentHost);
            _navigator = new CamGenViewNavigator(this, this);

            // Subscribed last, so no size-driven render can run before _canvas and _navigator
            // exist.
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        /// <summary>
        /// Turns off the base AutoDPIScale, because DoRender already sizes the bitmap in pixels and
        /// shows it unscaled.
        /// </summary>
        private class ProfileViewImage
            :
            AlignedImage
        {
            protected override bool AutoDPIScale
            {
                get
                {
                    return false;
                }
            }
        }

        #endregion

        #region L1: overrides

        private CamGenViewNavigator _navigator;
        /// <summary>
        /// _image is the WPF-visible copy of _bitmap, the GDI+ drawing surface; DoRender keeps both
        /// at the same pixel size.
        /// </summary>
        private WriteableBitmap _image;
        private Bitmap _bitmap;
        private ContentControl _contentHost;
        private System.Windows.Controls.Image _content;

        /// <summary>
        /// Recreates both bitmaps whenever the pixel size differs from the current one, draws the
        /// scene into the GDI+ bitmap, then copies the whole pixel buffer into the WriteableBitmap.
        /// </summary>
        private void DoRender()
        {
            if (_navigator == null)
            {
                return;
            }

            // The navigator's PixelTransform converts the size from layout units to pixels, and
            // the result is truncated to int.
            int w = (int)_navigator.PixelTransform.VisualToPixels(this.ActualWidth);
            int h = (int)_navigator.PixelTransform.VisualToPixels(this.ActualHeight);

            if (_bitmap == null || _bitmap.Width != w || _bitmap.Height != h)
            {
                if (_bitmap != null)
                {
                    _bitmap.Dispose();
                    _bitmap = null;
                }
                // Cleared first, so a zero size leaves no stale image on screen.
                _content.Source = null;

                // Before layout, ActualWidth is 0, so w is 0. The method returns with _bitmap
                // null, RequestGraphics then yields null, and nothing is drawn until the next size
                // change.
                if (w <= 0 || h <= 0)
                {
                    return;
                }

                _bitmap = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                // At 96 dpi, one bitmap pixel maps to one WPF unit. Both formats use 4 bytes per
                // pixel, so the GDI+ stride can be copied directly.
                _image = new WriteableBitmap(w, h, 96, 96, PixelFormats.Pbgra32, null);
                _content.Source = _image;
                // No stretch and top-left alignment show the pixels 1:1, without resampling.
                _content.Stretch = System.Windows.Media.Stretch.None;
                _content.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                _content.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            }

            if (_bitmap != null)
            {
                BitmapData data;

                // The Graphics is disposed before LockBits, so all drawing is finished before the
                // pixels are read.
                using (System.Drawing.Graphics g = RequestGraphics())
                {
                    Render(g);
                }

                // Scan0 is valid only while the bits are locked. For 300×200 pixels at 4 bytes
                // each, the stride is 1200 and the copy is 240000 bytes.
                data = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, _bitmap.PixelFormat);

                // The whole area is marked dirty between Lock and Unlock, so WPF presents the new
                // pixels when Unlock is called.
                _image.Lock();
                _image.WritePixels(
                    new System.Windows.Int32Rect(0, 0, _bitmap.Width, _bitmap.Height),
                    data.Scan0,
                    data.Stride * data.Height,
                    data.Stride);

                _bitmap.UnlockBits(data);
                _image.AddDirtyRect(new System.Windows.Int32Rect(0, 0, _bitmap.Width, _bitmap.Height));
                _image.Unlock();
            }
        }

        public System.Drawing.Graphics RequestGraphics()
        {
            return _bitmap == null ?
                null :
                System.Drawing.Graphics.FromImage(_bitmap);
        }



        /// <summary>
        /// The navigator is drawn after the canvas renderer, with the same transform, so it
        /// overlays the scene.
        /// </summary>
        private void Render(System.Drawing.Graphics g)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            _canvas.Renderer.BeginRender(null);
            _canvas.Renderer.Render(_canvas.Transform, g);
            _canvas.Renderer.FinishRender();

            if (_navigator != null)
            {
                _navigator.Render(_canvas.Transform, g);
            }
        }

        /// <summary>
        /// Sets both logical focus and keyboard focus, so key events reach this control.
        /// </summary>
        private void BringFocus()
        {
            this.Focus();
            System.Windows.Input.FocusManager.SetFocusedElement(this, this);
            System.Windows.Input.Keyboard.Focus(this);
        }

        /// <summary>
        /// The viewport takes the new pixel size before DoRender builds a bitmap of that size.
        /// </summary>
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_navigator != null)
            {
                int newW = (int)_navigator.PixelTransform.VisualToPixels(this.ActualWidth);
                int newH = (int)_navigator.PixelTransform.VisualToPixels(this.ActualHeight);

                _canvas.Viewport.UpdateCanvasSize(newW, newH);
            }

            DoRender();
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            BringFocus();
        }

        /// <summary>
        /// The tunneling preview runs before child elements handle the press, so focus is taken
        /// even when a child handles the click.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            BringFocus();
        }

        #endregion

        #region L1: IDisposable
        /// <summary>
        /// Removes the settings handlers, releases the curve and clears it from the plot settings,
        /// then disposes the canvas and the navigator. With _navigator null, any later DoRender
        /// returns at once.
        /// </summary>
        public void Dispose()
        {
            OnDisposed(this, EventArgs.Empty);

            if (_profile != null)
            {
                _profile.Interpolator.PropertyChanged -= OnProfilePointsChanged;
                _profile = null;

                _plotScaleSettings.Profile = null;
            }

            _canvas.Dispose();

            if (_navigator != null)
            {
                _navigator.Dispose();
                _navigator = null;
            }

            _isDisposed = true;
        }

        bool _isDisposed;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }



        #endregion

        /// <summary>
        /// These flags are read live from ViewSettings.Default on every access; subclasses may
        /// override them.
        /// </summary>
        public virtual bool IsPositionVisible
        {
            get { return ViewSettings.Default.IsPositionVisible; }
        }
        public virtual bool IsSpeedVisible
        {
            get { return ViewSettings.Default.IsSpeedVisible; }
        }
        public virtual bool IsAccelerationVisible
        {
            get { return ViewSettings.Default.IsAccelerationVisible; }
        }
        public virtual bool IsJerkVisible
        {
            get { return ViewSettings.Default.IsJerkVisible; }
        }

        /// <summary>
        /// Constant 1 unless a subclass overrides it.
        /// </summary>
        public virtual uint VerticalLinesSkipCount
        {
            get { return 1; }
        }

        public virtual uint HorizontalLinesSkipCount
        {
            get { return 1; }
        }
    }
}
