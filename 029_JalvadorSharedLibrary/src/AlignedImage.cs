/*
 * Draws a bitmap snapped to whole device pixels so it is not blurred by a fractional position. On
 * each layout pass the element works out where its own origin falls once rounded to device pixels.
 * When that point moves, it queues one redraw at Render priority, and OnRender draws the
 * BitmapSource at that point. Measure and arrange both report the image's pixel size converted to
 * logical units. Sources that are not bitmaps are drawn by the base Image. ImageKey ties Source to
 * a resource lookup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Jalvador.Themes;
using System;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
  public class AlignedImage : Image
  {

    /// <summary>
    /// When true, GetLogicalSize keeps the pixel size as the logical size, so the image is scaled
    /// with the DPI. When false, the size is divided down through the device transform so one image
    /// pixel maps to one device pixel.
    /// </summary>
    protected virtual bool AutoDPIScale
    {
      get
      {
        return SharedLibSettings.Default.EnableAutoDPIScaling;
      }
    }

    public AlignedImage()
    {
      // LayoutUpdated fires after any layout pass, not only this element's, so the handler also
      // sees moves caused by ancestors.
      LayoutUpdated += OnLayoutUpdated;
    }

    public static readonly DependencyProperty ImageKeyProperty = DependencyProperty.Register("ImageKey", typeof(ResourceKey), typeof(AlignedImage), new PropertyMetadata(null, OnImageKeyChanged));

    /// <summary>
    /// The icon resource shown; it follows the resource when the skin changes.
    /// </summary>
    public ResourceKey ImageKey
    {
      get { return (ResourceKey)GetValue(ImageKeyProperty); }
      set { SetValue(ImageKeyProperty, value); }
    }

    static void OnImageKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var image = (AlignedImage)d;
      // SetResourceReference keeps Source following the resource behind the key, so replacing that
      // resource updates the image. A null or non-ResourceKey value clears Source instead.
      if (e.NewValue is ResourceKey key)
        image.SetResourceReference(SourceProperty, key);
      else
        image.ClearValue(SourceProperty);
    }

    void OnLayoutUpdated(object obj, EventArgs args)
    {
      // Hidden or zero-size elements are skipped, since nothing of theirs is drawn.
      if (IsVisible == true && ActualWidth > 0.0 && ActualHeight > 0.0)
      {
        var pixelOffset = GetPixelOffset(this, ZeroPoint);

        // Each axis is compared with a 1e-6 tolerance, so only a real shift queues a redraw, and
        // rounding noise cannot cause an endless redraw cycle.
        if (AreClose(pixelOffset, _lastPixelOffset) == false)
        {
          _lastPixelOffset = pixelOffset;
          DeferInvalidateVisual();
        }
      }
    }

    void DeferInvalidateVisual()
    {
      // Requests are merged. While one operation is pending, further requests are dropped, so many
      // layout passes before a render give a single InvalidateVisual.
      if (_scheduledInvalidateVisual != null)
        return;

      _scheduledInvalidateVisual = Dispatcher.BeginInvoke(
        System.Windows.Threading.DispatcherPriority.Render,
        new Action(() => {
            InvalidateVisual();
            // Cleared after invalidating so that a later move can queue a new redraw.
            _scheduledInvalidateVisual = null;
          }));
    }

    // then return logical size of the image as its desired size
    protected override Size MeasureOverride(Size constraint)
    {
      return GetLogicalSize();
    }

    // as well as its arrange size
    protected override Size ArrangeOverride(Size arrangeSize)
    {
      return GetLogicalSize();
    }

    // compute loaded image size in logical unit
    Size GetLogicalSize()
    {
      // A missing or collapsed source gives size 0x0, so the element takes no space.
      if (Source == null || Visibility == Visibility.Collapsed)
        return new Size(0, 0);

      var pixelSource = Source as BitmapSource;

      double pixelWidth;
      double pixelHeight;
      if (pixelSource == null)
      {
        // For non-bitmap sources the size comes from IconSet.GetRenderSize first. If that size is
        // empty, the code uses the source's own Width and Height.
        var size = IconSet.GetRenderSize(Source);
        if (!size.IsEmpty)
        {
          pixelWidth = size.Width;
          pixelHeight = size.Height;
        }
        else
        {
          pixelWidth = Source.Width;
          pixelHeight = Source.Height;
        }
      }
      else
      {
        pixelWidth = pixelSource.PixelWidth;
        pixelHeight = pixelSource.PixelHeight;
      }

      // convert pixel size of image to logical size
      return GetLogicalSize(pixelWidth, pixelHeight);
    }

    /// <summary>
    ///  recalculates logical size based on pixel width and height
    /// </summary>
    protected Size GetLogicalSize(double w, double h)
    {
      // get presentation source
      var presentationSource = PresentationSource.FromVisual(this);

      // get transformation matrix
      if (presentationSource == null)
        return new Size(w, h);

      // TransformFromDevice maps device pixels to logical units. At 144 DPI (scale 1.5), a 48x48
      // pixel bitmap becomes 32x32 logical units. It stays 48x48 when AutoDPIScale is on. An
      // element with no PresentationSource keeps its pixel size, since there is no device
      // transform yet.
      var logicalSize = !AutoDPIScale ? (Size?)presentationSource.CompositionTarget.TransformFromDevice.Transform(new Point(w, h)) :
        new Size(w, h);

      return logicalSize.Value;
    }

    /// <summary>
    /// Maps the point up to root coordinates and then applies the root's own transform and offset.
    /// It converts the result to device pixels, rounds each axis to the nearest whole pixel,
    /// reverses each step, and maps back into the visual. Math.Round rounds halves to even, so 10.5
    /// becomes 10 and 11.5 becomes 12. An origin at device x 10.4 comes back as about -0.4 units
    /// (at scale 1). Without a source, root or transform, the result is (0,0).
    /// </summary>
    public static Point GetPixelOffset(Visual visual, Point point)
    {
      // get presentation source
      var presentationSource = PresentationSource.FromVisual(visual);

      if (presentationSource == null || presentationSource.RootVisual == null)
        return new Point();

      var rootVisual = presentationSource.RootVisual;

      var transformFromRoot = visual.TransformToAncestor(rootVisual);

      if (transformFromRoot == null)
        return new Point();

      var transformedPoint = transformFromRoot.Transform(point);

      transformedPoint = ApplyVisualTransform(transformedPoint, rootVisual, false);
      transformedPoint = presentationSource.CompositionTarget.TransformToDevice.Transform(transformedPoint);
      transformedPoint.X = Math.Round(transformedPoint.X);
      transformedPoint.Y = Math.Round(transformedPoint.Y);
      transformedPoint = presentationSource.CompositionTarget.TransformFromDevice.Transform(transformedPoint);
      transformedPoint = ApplyVisualTransform(transformedPoint, rootVisual, true);

      var transformToVisual = rootVisual.TransformToDescendant(visual);

      if (transformToVisual == null)
        return new Point();

      return transformToVisual.Transform(transformedPoint);
    }

    /// <summary>
    /// _lastPixelOffset is refreshed here too, so the next layout check compares against the point
    /// actually drawn.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
      var pixelSource = Source as BitmapSource;
      if (pixelSource == null)
      {
        base.OnRender(dc);
        return;
      }

      _lastPixelOffset = GetPixelOffset(this, ZeroPoint);

      var rect = new Rect(_lastPixelOffset, GetLogicalSize());

      dc.DrawImage(pixelSource, rect);
    }

    /// <summary>
    /// Combines the visual's render transform with its offset inside its parent. A null visual
    /// gives the identity matrix.
    /// </summary>
    private static Matrix GetVisualTransform(Visual v)
    {
      if (v != null)
      {
        Matrix m = Matrix.Identity;

        Transform transform = VisualTreeHelper.GetTransform(v);
        if (transform != null)
        {
          Matrix cm = transform.Value;
          m = Matrix.Multiply(m, cm);
        }

        Vector offset = VisualTreeHelper.GetOffset(v);
        m.Translate(offset.X, offset.Y);
        return m;
      }

      return Matrix.Identity;
    }

    /// <summary>
    /// A non-invertible matrix gives (0,0) with success false only when throwOnError is false.
    /// ApplyVisualTransform always passes true, so Invert is called anyway and throws
    /// InvalidOperationException.
    /// </summary>
    private static Point TryApplyVisualTransform(Point point, Visual v, bool inverse, bool throwOnError, out bool success)
    {
      success = true;
      if (v != null)
      {
        var visualTransform = GetVisualTransform(v);
        if (inverse)
        {
          if (!throwOnError && !visualTransform.HasInverse)
          {
            success = false;
            return new Point(0, 0);
          }

          visualTransform.Invert();
        }
        point = visualTransform.Transform(point);
      }

      return point;
    }

    private static Point ApplyVisualTransform(Point point, Visual v, bool inverse)
    {
      bool success = true;
      return TryApplyVisualTransform(point, v, inverse, true, out success);
    }

    private bool AreClose(Point point1, Point point2)
    {
      return AreClose(point1.X, point2.X) && AreClose(point1.Y, point2.Y);
    }

    /// <summary>
    /// The exact-equality test comes first, so equal infinities count as close. Otherwise the gap
    /// must lie strictly inside ±1e-6: 0.3000001 and 0.3 differ by 1e-7 and are close.
    /// </summary>
    private bool AreClose(double value1, double value2)
    {
      if (value1 == value2)
      {
        return true;
      }

      double delta = value1 - value2;
      return ((delta < 1E-06) && (delta > -1E-06));
    }

    /// <summary>
    /// The element's own origin, the point passed to GetPixelOffset.
    /// </summary>
    private static Point ZeroPoint = new Point(0.0, 0.0);
    /// <summary>
    /// Written by both the layout handler and OnRender, and read by OnRender to place the bitmap.
    /// </summary>
    private Point _lastPixelOffset;
    /// <summary>
    /// The pending Render-priority redraw, or null when none is queued.
    /// </summary>
    private System.Windows.Threading.DispatcherOperation _scheduledInvalidateVisual;
  }
}
