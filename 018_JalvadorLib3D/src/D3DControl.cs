using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Jalvador.BaseLib;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    // The control that provides basic Direct3D to WPF image display.
    public class D3DControl : FrameworkElement
    {
        public delegate void ErrorHandler(object sender, string error);

        D3DImage _D3DImage = new D3DImage();
        BitmapSource _bitmapSource;
        int _viewWidth = 0;
        int _viewHeight = 0;
        static readonly Type _myType;

        static D3DControl()
        {
            _myType = typeof(D3DControl);


            EngineProperty = DependencyProperty.Register("Engine", typeof(I3DEngine), typeof(D3DControl), new FrameworkPropertyMetadata(null));
            // Content drawn outside the control's bounds is clipped by default.
            ClipToBoundsProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Clicking gives the control focus so keyboard input reaches the view. FocusVisualStyle is
        /// null to hide the focus rectangle.
        /// </summary>
        public D3DControl()
        {
            Focusable = true;
            FocusVisualStyle = null;
            this.MouseDown += (o, e) =>
            {
                Focus();
            };
            Loaded += (o, e) =>
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                if (Engine != null && Engine.Device is not null)
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
            };
            Unloaded += (o, e) => CompositionTarget.Rendering -= CompositionTarget_Rendering;
            // Renders again when the front buffer returns, so the image is restored.
            _D3DImage.IsFrontBufferAvailableChanged += new DependencyPropertyChangedEventHandler(D3DImage_IsFrontBufferAvailableChanged);
        }

        public I3DEngine Engine
        {
            get { return (I3DEngine)GetValue(EngineProperty); }
            set { SetValue(EngineProperty, value); }
        }

        public event ErrorHandler OnError;
        private void FireOnError(string error)
        {
            if (OnError != null)
            {
                OnError(this, error);
            }
        }

        private bool _notRendering = true;  // protection against recursive Render call if the rendering is very long
        private long _lastTime = 0;
        /// <summary>
        /// Queues at most one render at a time, and only once the tick count has moved past the end
        /// of the previous render.
        /// </summary>
        private void DeferredRender()
        {
            if (_notRendering && (_lastTime == 0 || unchecked(Environment.TickCount - (int)_lastTime) > 0))  // not render too often to leave otehr UI widgets enough time to react
            {
                _notRendering = false;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    try
                    {
                        Render();
                    }
                    finally
                    {
                        _lastTime = Environment.TickCount;  // very important to set this before _notRendering to prevent another rendering
                        _notRendering = true;
                    }
                }));
            }
        }

        // Render the scene to the back buffer.
        bool _lastIsRemote = SystemParameters.IsRemoteSession;
        private void Render()
        {
            I3DEngine engine = Engine;
            RenderDevice device = engine?.Device;

            if (device == null)
            {
                return;
            }

            var window = Jalvador.SharedLibrary.MPSingletons.MainWindow?.Window ?? Window.GetWindow(this);
            if (!IsVisible || window is null || window.WindowState == WindowState.Minimized)
            {
                return;
            }

            bool isRemote = SystemParameters.IsRemoteSession;
            // A change of remote-session state forces a redraw even when the engine reports
            // nothing new, since it decides which display path can work.
            if (engine.NeedToRender || _lastIsRemote != isRemote)
            {
                // needs to update window contents only if IsRemote changed (#59)
                _lastIsRemote = isRemote;

                // get images from SharpDX DirectX device to D3DImage
                if (device.CanGetNativeD3D9Surface)
                {
                    var d3DImage = _D3DImage;
                    // Remote session will also use slow rendering mode with some (obscure?) cards (#59)
                    if (d3DImage.IsFrontBufferAvailable || isRemote)
                    {
                        try
                        {
                            // Requires X32/X64 D3DImage dlls; Uses Direct3D to transfer cross DX framebuffers and is a very fast way to display framebuffers.
                            d3DImage.Lock();
                            engine.RenderFrame();
                            d3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, device.GetRenderTargetNativePtr(), enableSoftwareFallback: true);
                            // Marks the whole surface dirty, using the device-pixel size from
                            // UpdateViewSize.
                            d3DImage.AddDirtyRect(new Int32Rect(0, 0, _viewWidth, _viewHeight));
                        }
                        catch (Exception e)
                        {
                            FireOnError(Properties.Localizable.Str3DRenderFailed + e.ToString());
                        }
                        finally
                        {
                            // Unlock is in finally so a failed frame never leaves the D3DImage
                            // locked.
                            d3DImage.Unlock();
                        }
                    }
                }
                else
                {
                    // Slooow fallback: copy cross DX render target and FrameBuffers to Write bitmap data to an WPF memory image buffer.
                    try
                    {
                        engine.RenderFrame();
                        var bitmapSource = device.UpdateAndGetBitmapSource();
                        // OnRender draws _bitmapSource, so a new bitmap object needs another
                        // render pass.
                        if (bitmapSource != _bitmapSource)
                        {
                            _bitmapSource = bitmapSource;
                            InvalidateVisual();
                        }
                    }
                    catch (Exception e)
                    {
                        FireOnError(Properties.Localizable.Str3DRenderFailed + e.ToString());
                    }
                }
            }
        }

        #region Dependency properties

        public static readonly DependencyProperty EngineProperty;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == EngineProperty)
            {
                // Remove first so the handler is never attached twice when Engine is set again.
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                if (Engine != null && Engine.Device is not null)
                {
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                    UpdateViewSize();
                }
                else
                {
                    // Without a device, detach both image sources so no stale frame is drawn.
                    var d3DImage = _D3DImage;
                    d3DImage.Lock();
                    d3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero, enableSoftwareFallback: true);
                    d3DImage.Unlock();
                    _bitmapSource = null;
                }
            }

            base.OnPropertyChanged(e);
        }
        #endregion

        /// <summary>
        /// Converts the layout size to device pixels, rounded up. For example, 301 DIP at 150%
        /// scale gives 451.5, so 452 pixels.
        /// </summary>
        public void UpdateViewSize()
        {
            var engine = Engine;
            RenderDevice device = engine == null ? null : engine.Device;

            if (device == null)
                return;

            try
            {
                var source = PresentationSource.FromVisual(this);
                if (source == null)
                {
                    return;
                }
                Point screen = source.CompositionTarget.TransformToDevice.Transform(new Point(ActualWidth, ActualHeight));

                _viewWidth = (int)Math.Ceiling(screen.X);
                _viewHeight = (int)Math.Ceiling(screen.Y);

                var d3DImage = _D3DImage;
                d3DImage.Lock();
                // The D3DImage drops the old surface before the device resizes its render target.
                d3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero, enableSoftwareFallback: true);
                d3DImage.Unlock();
                _bitmapSource = null;
                device.SetViewSize(false, _viewWidth, _viewHeight);
                Render();
                InvalidateVisual();
            }
            catch (Exception e)
            {
                FireOnError(Properties.Localizable.Str3DResizeFailed + e.ToString());
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            DeferredRender();
        }

        public void Update3DView()
        {
            DeferredRender();
        }

        private void D3DImage_IsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Render();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateViewSize();
        }

        /// <summary>
        /// Snaps the top-left corner to a whole device pixel and draws the image at its pixel size,
        /// so one image pixel maps to one screen pixel.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var source = PresentationSource.FromVisual(this);
            if (source == null)
                return;
            var target = source.CompositionTarget;
            if (target == null)
                return;
            var root = target.RootVisual;
            if (root == null)
                return;

            var transformToRoot = this.TransformToAncestor(root);
            var rootToD2D = target.TransformToDevice;
            var d2dToRoot = target.TransformFromDevice;
            var rootToClient = transformToRoot.Inverse;
            if (rootToClient == null)
                return;

            // My (guess) understanding:
            // transform from the root coordinate system (0,0 at the top left corner of the root
            // visual) to the client coordinate system (0, 0 at the top left corner of our render
            // surface), so it is not directly related to the DirectX pixels. The calculations using
            // this Transform object are correct from the viewpoint of working within the WPF coordinate
            // system, but the image could be blurry due to scaling in the overall graphics presentation
            // system. That's true according to the experiments I have done, and I also have seen
            // some blurry images initially in a standard .Net WPF application that renders with
            // the DirectX DrawingVisual class.

            Point p = new Point();
            p = transformToRoot.Transform(p);
            p = rootToD2D.Transform(p);
            // For example, at 1.5 scale an offset of 10.5 DIP is 15.75 px, truncated to 15, which
            // maps back to 10 DIP.
            p.X = (int)p.X;
            p.Y = (int)p.Y;
            p = d2dToRoot.Transform(p);
            p = rootToClient.Transform(p);

            bool hasBitmap = _bitmapSource != null;
            int pixelWidth = hasBitmap ? _bitmapSource.PixelWidth : _D3DImage.PixelWidth;
            int pixelHeight = hasBitmap ? _bitmapSource.PixelHeight : _D3DImage.PixelHeight;
            Point newP = new Point(pixelWidth, pixelHeight);
            newP = d2dToRoot.Transform(newP);
            ImageSource image = hasBitmap ? _bitmapSource : _D3DImage;
            drawingContext.DrawImage(image, new Rect(p.X, p.Y, newP.X, newP.Y));
        }
    }
}
