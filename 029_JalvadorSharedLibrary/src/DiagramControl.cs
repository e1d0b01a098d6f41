using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Hosts a module diagram and lays the wiring adorner over its content. UseBigImages and
    /// HideAxisIndexRow are inherited by the module views inside; subclasses replace the wiring
    /// through CreateAdorner.
    /// </summary>
    public class DiagramControl : UserControl, IDiagramView
    {
        public static readonly DependencyProperty UseBigImagesProperty =
            DependencyProperty.RegisterAttached("UseBigImages", typeof(bool), typeof(DiagramControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static bool GetUseBigImages(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseBigImagesProperty);
        }

        public static void SetUseBigImages(DependencyObject obj, bool value)
        {
            obj.SetValue(UseBigImagesProperty, value);
        }

        public static readonly DependencyProperty HideAxisIndexRowProperty =
            DependencyProperty.RegisterAttached("HideAxisIndexRow", typeof(bool), typeof(DiagramControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetHideAxisIndexRow(DependencyObject obj)
        {
            return (bool)obj.GetValue(HideAxisIndexRowProperty);
        }

        public static void SetHideAxisIndexRow(DependencyObject obj, bool value)
        {
            obj.SetValue(HideAxisIndexRowProperty, value);
        }

        private Adorner _adorner;

        public DiagramControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// The adorner that draws the wires over the given view.
        /// </summary>
        protected virtual Adorner CreateAdorner(UIElement view)
        {
            return new DiagramWiringAdorner(this, view);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var view = Content as UIElement;
            var layer = view == null ? null : AdornerLayer.GetAdornerLayer(view);
            if (layer == null || _adorner != null)
                return;
            _adorner = CreateAdorner(view);
            if (_adorner != null)
                layer.Add(_adorner);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }
    }
}
