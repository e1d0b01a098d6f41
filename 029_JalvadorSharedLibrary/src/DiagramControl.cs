using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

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

        /// <summary>
        /// The key of the template of one module of the diagram, which its children's row uses again.
        /// </summary>
        private static readonly object s_moduleTemplateKey = new object();

        /// <summary>
        /// The content is the diagram of the DiagramViewModel in the DataContext: the root module's
        /// view, with its children's views in a row below it, and theirs below them.
        /// </summary>
        public DiagramControl()
        {
            Resources[s_moduleTemplateKey] = CreateModuleTemplate();
            var moduleBox = CreateModuleViewTemplate();
            Resources[typeof(IntelligentDeviceView)] = CreateModuleViewStyle(typeof(IntelligentDeviceView), moduleBox);
            Resources[typeof(InternalModuleDiagramView)] = CreateModuleViewStyle(typeof(InternalModuleDiagramView), moduleBox);

            var root = new ItemsControl();
            root.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(IDiagramViewModel.RootAsItemsSource)));
            root.SetResourceReference(ItemsControl.ItemTemplateProperty, s_moduleTemplateKey);
            Content = root;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private static DataTemplate CreateModuleTemplate()
        {
            var view = new FrameworkElementFactory(typeof(ContentPresenter));
            view.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(IDiagramModuleViewModel.View)));
            view.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);

            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var children = new FrameworkElementFactory(typeof(ItemsControl));
            children.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(IDiagramModuleViewModel.Children)));
            children.SetResourceReference(ItemsControl.ItemTemplateProperty, s_moduleTemplateKey);
            children.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(row));
            children.SetValue(MarginProperty, new Thickness(20, 10, 0, 0));

            var module = new FrameworkElementFactory(typeof(StackPanel));
            module.AppendChild(view);
            module.AppendChild(children);
            return new DataTemplate { VisualTree = module };
        }

        /// <summary>
        /// A module's view on the diagram (its DataContext is the module's diagram view model): a box
        /// with the controller module's name or the device's product name and address, and the
        /// module's error.
        /// </summary>
        private static ControlTemplate CreateModuleViewTemplate()
        {
            var lines = new FrameworkElementFactory(typeof(StackPanel));
            foreach (var path in new[] { "Module.Module.Name", "Module.ProductName", "Module.Address", "Module.ErrorMessage" })
            {
                var line = new FrameworkElementFactory(typeof(TextBlock));
                line.SetBinding(TextBlock.TextProperty, new Binding(path));
                lines.AppendChild(line);
            }

            var box = new FrameworkElementFactory(typeof(Border));
            box.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            box.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            box.SetValue(Border.PaddingProperty, new Thickness(4));
            box.SetValue(MarginProperty, new Thickness(2));
            box.SetValue(MinWidthProperty, 80.0);
            box.AppendChild(lines);
            return new ControlTemplate { VisualTree = box };
        }

        private static Style CreateModuleViewStyle(System.Type viewType, ControlTemplate template)
        {
            var style = new Style(viewType);
            style.Setters.Add(new Setter(TemplateProperty, template));
            return style;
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
