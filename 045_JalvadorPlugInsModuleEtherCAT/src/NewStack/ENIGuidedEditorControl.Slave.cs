using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class ENIGuidedEditorControl
    {
        /// <summary>
        /// The page a slave of the ENI file shows in the editor's tree: what identifies it (name,
        /// vendor, product, revision, serial number) and where it sits on the bus (physical and
        /// auto-increment address, port physics). The data context is the slave (an EniSlave).
        /// </summary>
        public class Slave : UserControl
        {
            private static readonly string[,] _rows =
            {
                { "Name", "DisplayName", null },
                { "Vendor ID", "VendorId", "0x{0:X8}" },
                { "Product code", "ProductCode", "0x{0:X8}" },
                { "Revision", "RevisionNo", "0x{0:X8}" },
                { "Serial number", "SerialNo", null },
                { "Physical address", "PhysAddr", null },
                { "Auto-increment address", "AutoIncAddr", null },
                { "Physics", "Physics", null },
            };

            public Slave()
            {
                var grid = new Grid { Margin = new Thickness(6) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                for (int row = 0; row < _rows.GetLength(0); row++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var label = new TextBlock { Text = _rows[row, 0], Margin = new Thickness(0, 2, 12, 2) };
                    Grid.SetRow(label, row);
                    grid.Children.Add(label);

                    var value = new TextBlock { Margin = new Thickness(0, 2, 0, 2) };
                    value.SetBinding(TextBlock.TextProperty, new Binding(_rows[row, 1]) { Mode = BindingMode.OneWay, StringFormat = _rows[row, 2] });
                    Grid.SetRow(value, row);
                    Grid.SetColumn(value, 1);
                    grid.Children.Add(value);
                }
                Content = new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            }
        }
    }
}
