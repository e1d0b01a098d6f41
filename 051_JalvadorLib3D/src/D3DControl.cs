/*
 * Hosts a 3D engine's output in a WPF element. While an engine with a device is set and the
 * element is loaded, each composition Rendering tick queues at most one Render call at ContextIdle
 * priority. Render has the engine draw a frame, then either hands the device's native Direct3D 9
 * surface to a D3DImage or copies the frame into a BitmapSource. OnRender draws whichever image is
 * current, snapped to whole device pixels. Size changes go through UpdateViewSize, which resizes
 * the device in device pixels and renders at once, and failures are reported through OnError
 * rather than thrown.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Jalvador.Lib3D.Properties;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
namespace Jalvador.Lib3D
{
    public class D3DControl : UserControl
    {
        #region Fields
        /// <summary>
        /// Receives the device's native back buffer; OnRender draws it whenever _bitmapSource is
        /// null.
        /// </summary>
        private D3DImage _D3DImage;
        /// <summary>
        /// Copy of the last frame, used when the device cannot expose a native surface; a non-null
        /// value makes OnRender draw it instead of the D3DImage, and it is cleared when the engine
        /// goes away.
        /// </summary>
        private BitmapSource _bitmapSource;
        /// <summary>
        /// View size in device pixels, written by UpdateViewSize and used as the dirty rectangle in
        /// Render.
        /// </summary>
        private int _viewWidth;
        private int _viewHeight;

        private static Type _myType;
        public static readonly DependencyProperty EngineProperty;
        #endregion
        static D3DControl()
        {
            _myType = typeof(D3DControl);

            EngineProperty = DependencyProperty.Register("Engine", typeof(I3DEngine), typeof(D3DControl), new FrameworkPropertyMetadata(null));
            // Clipping is on by default for this type, so the image drawn in OnRender is cut to
            // the control's bounds.
            ClipToBoundsProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(true));
        }
        public D3DControl()
        {
            _notRendering = true;
            // Focusable so the MouseDown handler below can give it keyboard focus, without a focus
            // rectangle.
            Focusable = true;
            FocusVisualStyle = null;
            MouseDown += (o, e) => Focus();
            // The static Rendering event is only hooked while the control is in the visual tree.
            Unloaded += (o, e) => CompositionTarget.Rendering -= CompositionTarget_Rendering;
            Loaded += (o, e) =>
            {
                // Removing first keeps a repeated Loaded from subscribing the handler twice.
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                if (Engine != null && Engine.Device != null)
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
            };
            _D3DImage = new D3DImage();
            _D3DImage.IsFrontBufferAvailableChanged += D3DImage_IsFrontBufferAvailableChanged;
        }
        public I3DEngine Engine
        {
            get { return (I3DEngine)GetValue(EngineProperty); }
            set { SetValue(EngineProperty, value); }
        }
        #region Events
        public delegate void ErrorHandler(object sender, string error);
        public event ErrorHandler OnError;
        private void FireOnError(string error)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null invocation.
            var onerror = OnError;
            if (onerror != null)
                onerror(this, error);
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Render the content to D3DImage
        /// </summary>
        public void Render()
        {
            I3DEngine engine = Engine;
            var device = engine == null ? null : engine.Device;
            // Nothing is drawn without an engine device or while hidden; a later Rendering tick
            // tries again.
            if( device == null )
                return;
            if (!IsVisible)
                return;
            D3DImage d3dimage = _D3DImage;
            // While the front buffer is unavailable nothing is drawn; the
            // IsFrontBufferAvailableChanged handler calls Render again when it changes.
            if( d3dimage.IsFrontBufferAvailable)
            {
                engine.RenderFrame();
                if( device.CanGetNativeD3D9Surface)
                {
                    try
                    {
                        // SetBackBuffer and AddDirtyRect must run between Lock and Unlock; the
                        // finally keeps the image from staying locked when they throw.
                        d3dimage.Lock();
                        d3dimage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, device.GetRenderTargetNativePtr());
                        d3dimage.AddDirtyRect(new Int32Rect(0, 0, _viewWidth, _viewHeight));
                    }
                    catch( Exception error )
                    {
                        FireOnError(Localizable.Str3DRenderFailed + error.ToString());
                    }
                    finally
                    {
                        d3dimage.Unlock();
                    }
                }
                else
                {
                    // Fallback path: the frame is copied out, and the InvalidateVisual call makes
                    // OnRender draw this bitmap.
                    _bitmapSource = device.CreateBitmapSource();
                    InvalidateVisual();
                }
            }
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if( e.Property == EngineProperty)
            {
                // Unsubscribing first means switching engines never leaves two subscriptions.
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                if( Engine != null && Engine.Device != null)
                {
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                    UpdateViewSize();
                }
                else
                {
                    // Without an engine device, a zero back-buffer pointer detaches the old
                    // surface and the bitmap is dropped, so no old frame remains to be drawn.
                    _D3DImage.Lock();
                    _D3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                    _D3DImage.Unlock();
                    _bitmapSource = null;
                }
            }
            base.OnPropertyChanged(e);
        }
        public void UpdateViewSize()
        {
            var device = Engine == null ? null : Engine.Device;
            if (device == null)
                return;
            try
            {
                // Before the control is connected to a window there is no presentation source and
                // the size stays unchanged.
                PresentationSource source = PresentationSource.FromVisual(this);
                if (source == null)
                    return;
                // Converts the layout size from device-independent units to device pixels, rounded
                // up: 100.3 units at a 1.25 scale gives 125.375, so 126 pixels.
                Point pixelSize = source.CompositionTarget.TransformToDevice.Transform( new Point(ActualWidth, ActualHeight));
                _viewWidth = (int)Math.Ceiling(pixelSize.X);
                _viewHeight = (int)Math.Ceiling(pixelSize.Y);
                device.SetViewSize( false, _viewWidth, _viewHeight);
                Render();
                InvalidateVisual();
            }
            catch (Exception error)
            {
                FireOnError( Localizable.Str3DResizeFailed + error.ToString());
            }
        }
        #endregion
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            var r = e as RenderingEventArgs;
            // The time check skips repeated ticks for the same frame time, and _notRendering
            // allows only one queued Render at a time.
            if (_notRendering && r.RenderingTime > _lastTime )
            {
                _notRendering = false;
                _lastTime = r.RenderingTime;
                // ContextIdle priority lets input and layout work run before the frame is drawn.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                                new Action(() =>
                                                {
                                                    try
                                                    { Render(); }
                                                    finally
                                                    {
                                                        // Reset in finally so an exception in Render does
                                                        // not block all later frames.
                                                        _notRendering = true;
                                                    }
                                                }));
            }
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
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source == null)
                return;
            CompositionTarget target = source.CompositionTarget;
            if (target == null)
                return;
            Visual rootVisual = target.RootVisual;
            if (rootVisual == null)
                return;
            GeneralTransform toRootTransform = TransformToAncestor(rootVisual);
            GeneralTransform fromRootTransform = toRootTransform.Inverse;
            if (fromRootTransform == null)
                return;
            // The origin goes to root space, then to device pixels, is truncated to a whole pixel
            // and mapped back, so the image lands on the pixel grid; at a 1.5 scale an origin at
            // 10.5 units becomes 15.75 pixels, then 15, then 10 units.
            Point thisOriginInRootSpace = new Point();
            thisOriginInRootSpace = toRootTransform.Transform(thisOriginInRootSpace);
            thisOriginInRootSpace = target.TransformToDevice.Transform(thisOriginInRootSpace);
            thisOriginInRootSpace.X = (int)thisOriginInRootSpace.X;
            thisOriginInRootSpace.Y = (int)thisOriginInRootSpace.Y;
            thisOriginInRootSpace = target.TransformFromDevice.Transform(thisOriginInRootSpace);
            Point thisOriginInLocalSpace = fromRootTransform.Transform(thisOriginInRootSpace);
            bool useD3DImage = _bitmapSource == null;
            int pixelWidth = useD3DImage ? _D3DImage.PixelWidth : _bitmapSource.PixelWidth;
            int pixelHeight = useD3DImage ? _D3DImage.PixelHeight : _bitmapSource.PixelHeight;
            Point extent = new Point(pixelWidth, pixelHeight);
            // Converts the image's pixel size back to device-independent units, so one image pixel
            // covers one device pixel.
            extent = target.TransformFromDevice.Transform(extent);
            ImageSource img = useD3DImage ? (ImageSource)_D3DImage : (ImageSource)_bitmapSource;
            drawingContext.DrawImage(img, 
                new Rect( thisOriginInLocalSpace.X, thisOriginInLocalSpace.Y, extent.X, extent.Y));
        }

        private TimeSpan _lastTime;
        /// <summary>
        /// True while no Render is queued; set in the constructor so the first Rendering tick can
        /// start one.
        /// </summary>
        private bool _notRendering;
    }
}
