using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// An extension of a DataGridBoundColumn, specifically the Text instance.  Adds advanced edit functionality.
  /// </summary>
  public class DataGridTextColumnEx : DataGridBoundColumn
  {
    /// <summary>
    /// Holds the text typed while the cell was not editing. The Valid flag says whether it is still
    /// waiting to be consumed by the editor.
    /// </summary>
    protected string _mostRecentTextInput;
    protected bool _mostRecentTextInputValid;

    /// <summary>
    /// If true then we've begun a text driven edit of the cell and should be robust against a pesky row select event that sets the cell into edit mode.
    /// </summary>
    protected bool _textInputDrivenEdit;

    /// <summary>
    /// Returns the element placed in the cell and the TextBox inside it. Overrides may return a
    /// null textBox to opt out of the focus and selection handling in GenerateEditingElement.
    /// </summary>
    protected virtual FrameworkElement GenerateTextEditingElement(out TextBox textBox)
    {
      Grid container = new Grid
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch
      };

      // inner control with text editing behavior...
      textBox = new TextBox
      {

        HorizontalAlignment = HorizontalAlignment.Stretch,
        Style = EditingElementStyle
      };
      _ = BindingOperations.SetBinding(textBox, TextBox.TextProperty, Binding);

      // secondary button that pops up a larger window with a resizable text editor (useful for info heavy spreadsheet cells)
      Button button_ = new Button
      {
        Content = "...",
        ToolTip = Properties.Localizable.StrClickForAdvancedEdit,
      };
      // The button's DataContext is the text box, so BeginAdvancedEdit handlers receive the button
      // as sender and reach the editor through its DataContext.
      button_.DataContext = textBox;
      button_.Click += OnButtonEditClick;

      // set up two column grid so that a reasonably sized button is housed contingent to the editing field
      container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)} );
      container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

      Grid.SetColumn(textBox, 0);
      Grid.SetColumn(button_, 1);

      container.Children.Add(textBox);
      container.Children.Add(button_);

      return container;
    }

    public event EventHandler BeginAdvancedEdit;

    private void OnButtonEditClick(object sender, RoutedEventArgs e)
    {
      if (BeginAdvancedEdit != null)
      {
        BeginAdvancedEdit(sender as FrameworkElement, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Override the generation of a suitable edit control when this cell enters editing mode.
    /// </summary>
    protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
    {
      // A read-only cell gets no editing element.
      if (cell.IsReadOnly)
        return null;

      TextBox textBox = null;
      FrameworkElement editingElement = GenerateTextEditingElement(out textBox);
      if (textBox != null)
      {
        textBox.Loaded += (object s, RoutedEventArgs e) =>
          {
            // set initial focus in the editable textbox control when it pops into being, and have it show the entire contents of its text
            Dispatcher.BeginInvoke(new Action(() =>
            {
              // Edits started by typing skip the select-all so the replayed text is not
              // highlighted. The flag is cleared here, which ends that edit cycle.
              if (!_textInputDrivenEdit)
              {
                textBox.CaretIndex = 0;
                textBox.SelectionStart = 0;
                // The whole text is selected; for example, "Bolt M8" gives SelectionLength 7.
                textBox.SelectionLength = string.IsNullOrEmpty(textBox.Text) ? 0 : textBox.Text.Length;
                textBox.Focus();
              }
              else
                _textInputDrivenEdit = false; // LAST thing we do during an edit cycle
            }));
        };
      }
      return editingElement;
    }

    protected virtual FrameworkElement GenerateElement()
    {
      TextBlock textBlock = new TextBlock
      {
        Style = ElementStyle,
        Margin = new Thickness(0, 0, 0, 0),
        Padding = new Thickness(0, 0, 0, 0),
      };
      _ = BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, Binding);
      return textBlock;
    }

    protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
    {
      FrameworkElement element = GenerateElement();

      // ignore escape or cancel key presses, unless the column is in edit mode...
      cell.PreviewKeyDown += (object s, KeyEventArgs e) =>
          {
            // Escape and Cancel are stopped here while the cell is idle, so they only act on an
            // edit in progress.
            if (e.Key == Key.Cancel || e.Key == Key.Escape)
            {
              if (!cell.IsEditing)
                e.Handled = true;
            }
          };


      // respond to keyboard input by forcing a cell into edit mode
      cell.PreviewTextInput += (object s, TextCompositionEventArgs e) =>
          {
            if (!cell.IsEditing)
            {
              // The keystroke is swallowed and stored, then replayed into the editor once it
              // exists. For example, typing "7" on an idle cell starts an edit whose text is "7".
              e.Handled = true;
              // Only the latest input is kept, so a second keystroke before the edit starts
              // overwrites the first.
              _mostRecentTextInput = e.Text;
              _mostRecentTextInputValid = true;
              _textInputDrivenEdit = true;

              // initialize editing...
              this.DataGridOwner.BeginEdit();
            }
          };

      return element;
    }

    //  generic helper function to access the commonly encounted text editing control owned by a datagrid cell.
    static public TextBox TextBoxFromEditingElement(FrameworkElement editingElement)
    {
      // if generated by us then there will be a simple textbox for the cell element)
      TextBox tb = editingElement as TextBox;
      // Lookup order is the element itself, then the first direct TextBox child of a Grid.
      // Anything else, including deeper nesting, returns null.
      if (tb == null)
      {

        // but if the column has been customized to embed Text editors with features like spell highlighting, whatever then maybe the incoming editing element isn't suitable because it only views the editor component.
        // in this case the more general containing cell class holds a reference to the internal editor that we want to provide.
        Grid editingCell = editingElement as Grid;
        if (editingCell != null)
        {
          foreach (object child in editingCell.Children)
          {
            tb = child as TextBox;
            if (tb != null)
              break;
          }
        }
      }
      return tb;
    }

    /// <summary>
    /// Access the TextBox control in charge of edting the cell when we go into edit mode and take the oppotunity to initialize it with any input picked up when the cell wasn't in edit mode.
    /// </summary>
    protected virtual TextBox PrepareTextBoxForEdit(FrameworkElement editingElement, EventHandler deferredInitialize)
    {
      return TextBoxFromEditingElement(editingElement);
    }

    protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
    {
      TextBox textBox = PrepareTextBoxForEdit(editingElement, DeferredInitializeTextBoxCore);
      if (textBox != null)
      {
        // This runs only when a TextBox was found. The combo column returns null and replays the
        // input itself.
        InitializeTextBoxCore(textBox);
      }
      return base.PrepareCellForEdit(editingElement, editingEventArgs);
    }

    /// <summary>
    /// When editting starts we initialize the textbox by address internal storage that recorded any text input when we weren't editing (in PreviewTextInput). 
    /// At this point, PrepareTextBoxForEdit hasn't yet been called, which would be very user friendly because we could show the most recently entered text as the current edit value.  
    /// Tried a bunch of stuff, eventually decided to try and figure out a way to do this in base.PrepareCellForEdit. We know that will set all the focus stuff.
    /// If we set the textbox.Text property at this pt then it just gets overwritten by the bound data after edit mode begins (by PrepareCellForEdit).
    /// The baseclass doesn't provide any customization opportunities in the correct part of the code (ie. DependencyProperty flags, etc afford no morent loads, and only the PrepareCellForEdit function takes the TextBox as an arg).
    /// Tricky!
    /// A bit of experimentation it seems that we can get noticed by adding a handler on textbox.targetupdated and this is the first place we see the textbox property updated on edit begin.
    /// I verified that hooking this event will get this function called before base.PrepareCellForEdit(), but once it returns from our code things get set right and the callback is never invoked (makes sense).
    /// </summary>
    private void DeferredInitializeTextBoxCore(object sender, System.EventArgs e)
    {
      TextBox tb = sender as TextBox;
      if (tb != null)
      {
        Dispatcher.BeginInvoke(new Action(() =>
        {
          InitializeTextBoxCore(tb);
        }));
      }
    }

    private void InitializeTextBoxCore(TextBox textBox)
    {
      // is there any text input that we should take advantage of...
      if (_mostRecentTextInputValid)
      {
        textBox.Text = _mostRecentTextInput;
        // Cleared after one use, so a later edit started without typing does not replay an old
        // keystroke.
        _mostRecentTextInput = string.Empty; // don't need it anymore
        _mostRecentTextInputValid = false;
      }

      // way too elaborate, but in case the row of the textcell column is merely transitioning to edit mode (something in the tree can pop onto focus (eg: tooltip) and induce a transition)...
      textBox.Focus();
      // Unlike the Loaded handler, this leaves nothing selected and puts the caret at the end. For
      // example, text "7" puts the caret at 1, so further typing appends.
      textBox.SelectionStart = 0;
      textBox.SelectionLength = 0;
      textBox.CaretIndex = string.IsNullOrEmpty(textBox.Text) ? 0 : textBox.Text.Length;
    }
  }
}
