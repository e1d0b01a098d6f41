using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Resizes an image of a design: the user gives the new size (the aspect ratio kept when only
    /// the width is changed) and name; OK writes the resized image to a temporary file
    /// (ResultFileAndPath) that replaces the image.
    /// </summary>
    public class ImageResizeWindow : TWindow
    {
        private readonly ImageItem _image;
        private readonly TextBox _width = new TextBox { MinWidth = 80 };
        private readonly TextBox _height = new TextBox { MinWidth = 80 };
        private readonly TextBox _name = new TextBox { MinWidth = 160 };
        private readonly int _originalWidth;
        private readonly int _originalHeight;

        public ImageResizeWindow(ImageItem image)
        {
            _image = image ?? throw new ArgumentNullException(nameof(image));
            Title = Properties.Localizable.StrResizeImage;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            using (var bitmap = LoadSource())
            {
                _originalWidth = bitmap.Width;
                _originalHeight = bitmap.Height;
            }
            _width.Text = _originalWidth.ToString();
            _height.Text = _originalHeight.ToString();
            _name.Text = image.Image.FileName;
            _width.TextChanged += (s, e) =>
            {
                int w;
                if (int.TryParse(_width.Text, out w) && w > 0 && _originalWidth > 0)
                    _height.Text = Math.Max(1, (int)Math.Round(w * (double)_originalHeight / _originalWidth)).ToString();
            };

            var grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddRow(grid, 0, "Width", _width);
            AddRow(grid, 1, "Height", _height);
            AddRow(grid, 2, "Name", _name);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 4, 0) };
            var cancel = new Button { Content = SharedLibrary.Properties.Localizable.StrCancel, IsCancel = true, MinWidth = 75 };
            ok.Click += (s, e) => Apply();
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(buttons, 3);
            Grid.SetColumnSpan(buttons, 2);
            grid.Children.Add(buttons);
            Content = grid;
        }

        /// <summary>
        /// The resized image's file (written on OK).
        /// </summary>
        public string ResultFileAndPath { get; private set; }

        /// <summary>
        /// The name the image gets.
        /// </summary>
        public string ImageName { get; private set; }

        private Bitmap LoadSource()
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(_image.FileNameAndPath)))
            using (var loaded = new Bitmap(stream))
                return new Bitmap(loaded);
        }

        private static void AddRow(Grid grid, int row, string label, Control editor)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = label, Margin = new Thickness(0, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(text, row);
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            editor.Margin = new Thickness(0, 2, 0, 2);
            grid.Children.Add(text);
            grid.Children.Add(editor);
        }

        private void Apply()
        {
            int w, h;
            if (!int.TryParse(_width.Text, out w) || !int.TryParse(_height.Text, out h) || w <= 0 || h <= 0 || string.IsNullOrWhiteSpace(_name.Text))
                return;
            ImageName = _name.Text.Trim();
            string folder = Path.Combine(Path.GetTempPath(), "HMIImageResize");
            Directory.CreateDirectory(folder);
            ResultFileAndPath = Path.Combine(folder, ImageName);
            using (var source = LoadSource())
            using (var resized = new Bitmap(source, w, h))
                resized.Save(ResultFileAndPath, Jalvador.HMIComponents.HMIImage.ImageFormatFromExtension(ImageName) ?? System.Drawing.Imaging.ImageFormat.Png);
            DialogResult = true;
        }
    }
}
