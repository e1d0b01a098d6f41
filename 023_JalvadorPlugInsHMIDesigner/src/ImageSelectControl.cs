using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The image picker's list: the images of a design (HMIImageHost entries) by name; the
    /// selected one is SelectedImage, and a double click on one raises ItemDoubleClick.
    /// </summary>
    public class ImageSelectControl : ListBox
    {
        public static readonly DependencyProperty SelectedImageProperty =
            DependencyProperty.Register("SelectedImage", typeof(HMIImageHost), typeof(ImageSelectControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedImageChanged));

        public ImageSelectControl()
        {
            DisplayMemberPath = nameof(HMIImageHost.FileName);
            SelectionMode = SelectionMode.Single;
        }

        public HMIImageHost SelectedImage
        {
            get { return (HMIImageHost)GetValue(SelectedImageProperty); }
            set { SetValue(SelectedImageProperty, value); }
        }

        public event EventHandler ItemDoubleClick;

        private static void OnSelectedImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ImageSelectControl)d;
            if (control.SelectedItem != e.NewValue)
                control.SelectedItem = e.NewValue;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedImage = SelectedItem as HMIImageHost;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (SelectedItem != null)
                ItemDoubleClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
