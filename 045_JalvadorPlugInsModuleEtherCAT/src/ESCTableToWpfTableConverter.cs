/*
 * Builds a read-only WPF DataGrid from an XmlElement of ESC register data and flags non-zero
 * register values. The XML is transposed. Each "row_esc" element becomes a "Node n" column. Each
 * "cell_esc" of the first "row_esc" becomes a grid row, holding a description, the register
 * address and every node's first "result" value. Each grid row is a string[] whose indexes match
 * the column bindings. IsNonZeroConverter reads that same array to give a node's cell the warning
 * background when its value counts as non-zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class ESCTableToWpfTableConverter : Singleton<ESCTableToWpfTableConverter>, IValueConverter
    {
        /// <summary>
        /// Non-XmlElement input yields Binding.DoNothing, so the target keeps its current value.
        /// Otherwise a new DataGrid is built on each call, and an element with no "row_esc"
        /// children gives a styled grid with no columns or rows.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            XmlElement element = value as XmlElement;

            if (element == null)
            {
                return Binding.DoNothing;
            }

            // Setup WPF table

            Style style = new Style();
            // One header style, based on the theme's DataGridColumnHeader style, is shared by
            // every column.
            style.TargetType = typeof(System.Windows.Controls.Primitives.DataGridColumnHeader);
            object itemStyle = Theme.Instance[typeof(System.Windows.Controls.Primitives.DataGridColumnHeader)];
            style.BasedOn = itemStyle as Style;

            object redBkgBrush = Jalvador.SharedLibrary.Themes.Theme.Instance[Jalvador.SharedLibrary.Themes.Theme.MsgBoxWarningBkgBrush];

            System.Windows.Controls.DataGrid datagrid = new System.Windows.Controls.DataGrid();
            datagrid.AutoGenerateColumns = false;
            datagrid.CanUserAddRows = false;
            datagrid.CanUserDeleteRows = false;
            datagrid.CanUserSortColumns = false;
            datagrid.IsReadOnly = true;
            datagrid.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Single;

            XmlNodeList rows = element.GetElementsByTagName("row_esc");

            System.Windows.Media.Brush rowBkgBrush = Theme.Instance["DataGrid.Static.AlternatingRowBackground"] as System.Windows.Media.Brush;

            // With eight alternation indexes and the brush set only for indexes 4 to 7, rows 0 to
            // 3 stay plain, rows 4 to 7 are shaded, and the pattern repeats every eight rows.
            datagrid.AlternationCount = 8; // Shade rows in groups of four

            Style rowStyle = new Style(typeof(System.Windows.Controls.DataGridRow));
            Trigger evenTrigger = new Trigger { Property = System.Windows.Controls.DataGridRow.AlternationIndexProperty, Value = 4 };
            evenTrigger.Setters.Add(new Setter(System.Windows.Controls.DataGridRow.BackgroundProperty, rowBkgBrush));
            rowStyle.Triggers.Add(evenTrigger);

            Trigger oddTrigger = new Trigger { Property = System.Windows.Controls.DataGridRow.AlternationIndexProperty, Value = 5 };
            oddTrigger.Setters.Add(new Setter(System.Windows.Controls.DataGridRow.BackgroundProperty, rowBkgBrush));
            rowStyle.Triggers.Add(oddTrigger);

            Trigger oddTrigger2 = new Trigger { Property = System.Windows.Controls.DataGridRow.AlternationIndexProperty, Value = 6 };
            oddTrigger2.Setters.Add(new Setter(System.Windows.Controls.DataGridRow.BackgroundProperty, rowBkgBrush));
            rowStyle.Triggers.Add(oddTrigger2);

            Trigger oddTrigger3 = new Trigger { Property = System.Windows.Controls.DataGridRow.AlternationIndexProperty, Value = 7 };
            oddTrigger3.Setters.Add(new Setter(System.Windows.Controls.DataGridRow.BackgroundProperty, rowBkgBrush));
            rowStyle.Triggers.Add(oddTrigger3);

            datagrid.RowStyle = rowStyle;

            if (rows != null && rows.Count > 0)
            {
                // Example: three "row_esc" elements give five slots per row array: 0 for the
                // description, 1 for the address and 2 to 4 for Node 0 to Node 2.
                int numberOfColumns = rows.Count + 2; // Nodes plus the description and register columns
                int currentColumn = 0;

                // Columns bind by indexer path "[k]" into the string[] row items, so column order
                // must match the array slots filled below.
                datagrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn()
                {
                    HeaderStyle = style,
                    Header = string.Empty,
                    Binding = new Binding(string.Format("[{0}]", currentColumn))
                }
                    );
                currentColumn++;
                datagrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn()
                {
                    HeaderStyle = style,
                    Header = "ESC",
                    Binding = new Binding(string.Format("[{0}]", currentColumn))
                }
                    );

                currentColumn++;

                for (int i = 0; i < rows.Count; i++)
                {
                    Style cellStyle = new Style();
                    cellStyle.TargetType = typeof(System.Windows.Controls.DataGridCell);

                    // The binding has no path, so the converter receives the whole row array.
                    // ConverterParameter 2 + i is the slot of Node i, matching the column's
                    // "[currentColumn]" binding. A true result applies the warning brush to that
                    // cell only.
                    DataTrigger extraTrigger = new DataTrigger();
                    extraTrigger.Binding = new Binding
                    {
                        Converter = Singleton<IsNonZeroConverter>.Instance,
                        ConverterParameter = 2 + i
                    };
                    extraTrigger.Value = BoxedBool.True;
                    extraTrigger.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.BackgroundProperty, redBkgBrush));
                    cellStyle.Triggers.Add(extraTrigger);

                    datagrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn()
                    {
                        CellStyle = cellStyle,
                        HeaderStyle = style,
                        Header = string.Format("Node {0}", i),
                        Binding = new Binding(string.Format("[{0}]", currentColumn))
                    }
                        );

                    currentColumn++;
                }

                // Only the first "row_esc" sets how many grid rows exist and which addresses they
                // carry. The other nodes' cells are matched to them by position.
                XmlElement firstRow = rows[0] as XmlElement;

                if (firstRow != null)
                {
                    XmlNodeList cols = firstRow.GetElementsByTagName("cell_esc");
                    if (cols != null && cols.Count > 0)
                    {
                        // The "ESC_" prefix is passed to DiagnosticsDescriptionsHelper, which is
                        // then indexed by the numeric register address to fill the description
                        // column.
                        DiagnosticsDescriptionsHelper helper = new DiagnosticsDescriptionsHelper("ESC_");

                        for (int i = 0; i < cols.Count; i++)
                        {
                            // Slots stay null when data is missing or unparsable, so such cells
                            // show empty and are never flagged.
                            string[] array = new string[numberOfColumns];

                            XmlElement descAttribsRow = cols[i] as XmlElement;
                            if (descAttribsRow != null)
                            {
                                string attrib = descAttribsRow.GetAttribute("p3");
                                int attribVal = 0;

                                // The "p3" attribute is parsed as a decimal integer and shown as
                                // four hex digits. For example, "272" becomes "0x0110".
                                if (!string.IsNullOrEmpty(attrib) && int.TryParse(attrib, out attribVal))
                                {
                                    array[0] = helper[attribVal];
                                    array[1] = string.Format("0x{0:X4}", attribVal);
                                }
                            }

                            // Process the row
                            for (int j = 0; j < rows.Count; j++)
                            {
                                XmlElement row = rows[j] as XmlElement;

                                if (row != null)
                                {
                                    XmlNodeList cols2 = row.GetElementsByTagName("cell_esc");

                                    // Cell i of node j is picked by position in that node's
                                    // "cell_esc" list.
                                    if (cols2 != null && cols2.Count >= i)
                                    {
                                        // Process the column
                                        XmlElement col = cols2[i] as XmlElement;
                                        if (col != null)
                                        {
                                            XmlNodeList results = col.GetElementsByTagName("result");
                                            if (results != null && results.Count > 0)
                                            {
                                                // Add entries for each column 
                                                int result = 0;
                                                // The first "result" text is parsed as a decimal
                                                // integer and shown as two hex digits. For example,
                                                // "5" becomes "0x05", and "300" gives "0x12C",
                                                // because X2 only sets a minimum width.
                                                if (int.TryParse(results[0].InnerText, out result))
                                                {
                                                    array[2 + j] = string.Format("0x{0:X2}", result);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            datagrid.Items.Add(array);
                        }
                    }
                }
            }

            return datagrid;
        }

        /// <summary>
        /// Conversion is one-way only, and nothing is written back to the XML.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, 
                                  System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }


    /// <summary>
    /// Tells whether one slot of a row array, or a plain value's string form, counts as non-zero.
    /// It drives the warning cell trigger above.
    /// </summary>
    public class IsNonZeroConverter : Singleton<IsNonZeroConverter>, IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            // A null parameter selects slot 0. Any other parameter must have integer text, because
            // int.Parse throws otherwise. The boxed int 2 + i passed above satisfies this.
            int column = parameter != null ? int.Parse(parameter.ToString()) : 0;

            if (value == null)
            {
                return BoxedBool.False;
            }

            string stringValue = string.Empty;

            // When the value is not a string[], its ToString text is tested and the column index
            // is ignored.
            string[] array = value as string[];
            if (array == null)
            {
                string str = value.ToString();
                if (str == null)
                {
                    return BoxedBool.False;
                }
                stringValue = str;
            }
            else
            {
                // An index past the end of the array counts as zero rather than throwing.
                if (array.Length <= column)
                {
                    return BoxedBool.False;
                }
                stringValue = array[column];
            }

            if (string.IsNullOrEmpty(stringValue))
            {
                return BoxedBool.False;
            }

            // The numeric decision is left to XSLTHelper.IsNonZero. Null or empty text has already
            // returned false before this point.
            if (!Singleton<XSLTHelper>.Instance.IsNonZero(stringValue))
            {
                return BoxedBool.False;
            }

            return BoxedBool.True;
        }

        /// <summary>
        /// Only used for reading, so no reverse conversion is done.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, 
                                  System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
