/*
 * Declares attached properties that templates can read to style an arrow: its visibility, its
 * geometry, a highlight brush, and one transform each for the expanded and collapsed states. None
 * has a change callback, and the class holds no state. A value only sits on the element it is set
 * on until something reads it. ArrowVisibility defaults to Visible, and the other four default to
 * null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
  public class ArrowExtensions 
	{
    /// <summary>
    /// The owner type passed to every RegisterAttached call below.
    /// </summary>
    static Type MyType = typeof(ArrowExtensions);

    /// <summary>
    /// Its accessors take a UIElement, while the accessors of the other properties accept any
    /// DependencyObject.
    /// </summary>
    public static readonly DependencyProperty ArrowVisibilityProperty =
        DependencyProperty.RegisterAttached("ArrowVisibility", typeof(Visibility), MyType,
            new FrameworkPropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty ArrowShapeProperty =
        DependencyProperty.RegisterAttached("ArrowShape", typeof(Geometry), MyType);

    public static readonly DependencyProperty HighlightBrushProperty =
        DependencyProperty.RegisterAttached("HighlightBrush", typeof(Brush), MyType);

    /// <summary>
    /// The two transforms are separate properties, so a template can switch between them by state
    /// without computing either.
    /// </summary>
    public static readonly DependencyProperty ExpandedTransformProperty =
        DependencyProperty.RegisterAttached("ExpandedTransform", typeof(Transform), MyType);

    public static readonly DependencyProperty CollapsedTransformProperty =
        DependencyProperty.RegisterAttached("CollapsedTransform", typeof(Transform), MyType);

    public static void SetArrowVisibility(UIElement element, Visibility visibility)
    {
      element.SetValue(ArrowVisibilityProperty, visibility);
    }

    public static Visibility GetArrowVisibility(UIElement element)
    {
      return (Visibility)element.GetValue(ArrowVisibilityProperty);
    }

    public static Geometry GetArrowShape(DependencyObject obj)
    {
      return (Geometry)obj.GetValue(ArrowShapeProperty);
    }

    public static void SetArrowShape(DependencyObject obj, Geometry value)
    {
      obj.SetValue(ArrowShapeProperty, value);
    }

    public static Brush GetHighlightBrush(DependencyObject obj)
    {
      return (Brush)obj.GetValue(HighlightBrushProperty);
    }

    public static void SetHighlightBrush(DependencyObject obj, Brush value)
    {
      obj.SetValue(HighlightBrushProperty, value);
    }

    public static Transform GetExpandedTransform(DependencyObject obj)
    {
      return (Transform)obj.GetValue(ExpandedTransformProperty);
    }

    public static void SetExpandedTransform(DependencyObject obj, Transform value)
    {
      obj.SetValue(ExpandedTransformProperty, value);
    }

    public static Transform GetCollapsedTransform(DependencyObject obj)
    {
      return (Transform)obj.GetValue(CollapsedTransformProperty);
    }

    public static void SetCollapsedTransform(DependencyObject obj, Transform value)
    {
      obj.SetValue(CollapsedTransformProperty, value);
    }
  }
}
