/*
 * Shows watermark content over a Control through an adorner with a single ContentPresenter child,
 * inset by the control's left and top margin plus padding. The adorner ignores hit testing so
 * input reaches the control beneath, and its Visibility is bound to the control's IsVisible so it
 * hides along with the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            IsHitTestVisible = false;

            contentPresenter = new ContentPresenter();
            contentPresenter.Content = watermark;
            contentPresenter.Margin = new Thickness(
                Control.Margin.Left + Control.Padding.Left, Control.Margin.Top + Control.Padding.Top, 0, 0);

            // Item lists other than ComboBox get the watermark centered instead of at the top-left
            // inset.
            if (Control is ItemsControl && !(Control is ComboBox))
            {
                contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }
            
            Binding binding = new Binding("IsVisible");
            binding.Source = adornedElement;
            binding.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(Adorner.VisibilityProperty, binding);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The adorned element must be a Control; the cast throws for any other UIElement.
        /// </summary>
        private Control Control
        {
            get
            {
                return (Control)AdornedElement;
            }
        }

        /// <summary>
        /// Returns the presenter for any index, matching the child count of one.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Sized to the control's current RenderSize, not to the constraint.
            contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
