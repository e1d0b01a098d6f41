using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvador.PlugIns.TableViewer.Views;

namespace Jalvador.PlugIns.TableViewer.Views {
    public partial class TableViewerResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// this has to be static since during initialization some controls are accessing it
        /// before its instance is actually initialized
        /// [ThreadStatic] because in some cases it (error list) is being used in a non-main thread
        /// and it (instance) cannot be shared among different threads.
        /// </summary>
        [ThreadStatic]
        private static TableViewerResourceDictionary _instance;
        
        public TableViewerResourceDictionary ()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created lazily once per thread because the backing field is [ThreadStatic]; each thread
        /// that reads it gets its own dictionary.
        /// </summary>
        public static TableViewerResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TableViewerResourceDictionary();
                }
                return _instance;
            }
        }
    }
}

namespace Jalvador.PlugIns.TableViewer.Views
{
    /// <summary>
    /// Value column that opens its editor on the first typed character and carries that character
    /// into the editor text.
    /// </summary>
    public class TableViewerValueColumn : DataGridBoundColumn
    {
        private string _mostRecentTextInput;
        private bool _mostRecentTextInputValid;
        private bool _textInputDrivenEdit;

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var myViewModel = this.DataGridOwner.DataContext;

            var g = new Grid();
            var textBox = new TextBox();
            textBox.Style = this.EditingElementStyle;
            BindingOperations.SetBinding(textBox, TextBox.TextProperty, this.Binding );
            // Loaded runs after PrepareCellForEdit, so the flag set by text input is still true
            // here and is cleared only at this point.
            textBox.Loaded += (s, e) =>
                {
                    if (!_textInputDrivenEdit)
                    {
                        // Only update the caret index when the editor is not opened by text input
                        textBox.CaretIndex = 0;
                        textBox.SelectionStart = 0;
                        // Selects the whole existing text when editing starts by mouse or key, so
                        // typing replaces it; with empty text the length is 0.
                        textBox.SelectionLength = string.IsNullOrEmpty(textBox.Text) ? 0 : textBox.Text.Length;

                        // No future text input is expected
                        textBox.Focus();
                    }
                    else
                    {
                        // reset flag at latest time possible
                        _textInputDrivenEdit = false;
                    }
                };
            var openEditorButton = new Button
            {
                Content = "...",
                ToolTip = TableViewer.Properties.Localizable.StrClickForAdvancedEdit
            };

            // Star column for textBox and an Auto column for openEditorButton.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(textBox, 0);
            Grid.SetColumn(openEditorButton, 1);
            g.Children.Add(textBox);
            g.Children.Add(openEditorButton);

            return g;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var myViewModel = this.DataGridOwner.DataContext;
            
            var label = new Label {Style = this.ElementStyle, Margin = new Thickness(0), Padding = new Thickness(0)};
            BindingOperations.SetBinding(label, ContentControl.ContentProperty, this.Binding);

            // Handlers are attached each time a display element is generated for the cell, so a
            // reused cell can collect more than one.
            cell.PreviewKeyDown += (s, e) =>
            {
                if ((e.Key == Key.Cancel) || (e.Key == Key.Escape))
                {
                    if (!cell.IsEditing)
                    {
                        // prevent cell from sending already-selected value
                        // (normally preventing input when not in edit-mode does not work for certain keys like Delete and Escape)
                        e.Handled = true;
                    }
                }
            };
            // Typing on a cell that is not editing is swallowed and stored, then BeginEdit opens
            // the editor; PrepareCellForEdit puts the stored text in.
            cell.PreviewTextInput += (s, e) =>
                {
                    if (!cell.IsEditing)
                    {
                        // Unconditionally prevent input
                        e.Handled = true;

                        // Remember
                        _mostRecentTextInput = e.Text;
                        // The valid flag, not an empty check, decides whether the stored text is
                        // used, so an empty input string would still be written to the editor.
                        _mostRecentTextInputValid = true;
                        _textInputDrivenEdit = true;

                        // Then request edit mode
                        DataGridOwner.BeginEdit();
                    }
                };
           
            return label;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var textBox = Jalvador.SharedLibrary.DataGridTextColumnEx.TextBoxFromEditingElement(editingElement);
            if (textBox != null)
            {
                // Runs only for TextBox editors; the stored character is used once and then
                // cleared.
                if (_mostRecentTextInputValid)
                {
                    // Enter character from preceding text input
                    textBox.Text = _mostRecentTextInput;

                    // Reset flag
                    _mostRecentTextInput = string.Empty;
                    _mostRecentTextInputValid = false;
                }

                textBox.Focus();
                textBox.SelectionStart = 0;
                textBox.SelectionLength = 0;
                // Caret goes to the end with nothing selected, so typing after the first character
                // appends; empty or null text puts it at 0.
                textBox.CaretIndex = string.IsNullOrEmpty(textBox.Text) ? 0 : textBox.Text.Length;
            }

            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }
    }
}
