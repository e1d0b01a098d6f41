using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The executable's information of a task being debugged: the version and data checksum of
    /// the application built here and of the one on the controller. Its DataContext is the
    /// task's debug manager (<see cref="Models.OnlineManager"/>); the view is built in code.
    /// </summary>
    public class ExecutableInfo : TWindow
    {
        public ExecutableInfo()
        {
            Title = Properties.Localizable.TitleIECExecutableInfo;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Grid grid = new Grid { Margin = new Thickness(10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            AddRow(grid, Properties.Localizable.StrLocalVersion, "LocalAppVer", "LocalAppDataCRC");
            AddRow(grid, Properties.Localizable.StrControllerVersion, "TargetAppVer", "TargetAppDataCRC");

            Button close = new Button
            {
                Content = SharedLibrary.Properties.Localizable.StrClose,
                IsCancel = true,
                IsDefault = true,
                MinWidth = 75,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            close.Click += (s, e) => Close();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(close, grid.RowDefinitions.Count - 1);
            Grid.SetColumnSpan(close, 2);
            grid.Children.Add(close);

            Content = grid;
        }

        /// <summary>
        /// A label and "version (CRC xxxxxxxx)" bound to the debug manager's properties.
        /// </summary>
        private static void AddRow(Grid grid, string label, string versionPath, string crcPath)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            int row = grid.RowDefinitions.Count - 1;

            TextBlock name = new TextBlock { Text = label, Margin = new Thickness(0, 2, 10, 2) };
            Grid.SetRow(name, row);
            grid.Children.Add(name);

            TextBlock value = new TextBlock { Margin = new Thickness(0, 2, 0, 2) };
            MultiBinding binding = new MultiBinding { StringFormat = "{0} (CRC {1:X8})" };
            binding.Bindings.Add(new Binding(versionPath));
            binding.Bindings.Add(new Binding(crcPath));
            value.SetBinding(TextBlock.TextProperty, binding);
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 1);
            grid.Children.Add(value);
        }
    }
}
