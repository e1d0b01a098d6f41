using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// A class that extends member functionality of DataGridTextColumnEx, specifically wrt drop down combo box support.
  /// </summary>
  public class DataGridComboTextBox : DataGridTextColumnEx
  {
    #region Properties

    public BindingBase ItemsSource { get; set; }

    #endregion

    protected override FrameworkElement GenerateTextEditingElement(out TextBox textBox)
    {
      //  instead of a traditional text editing control, generate a ComboBox instead
      AutoCompleteTextBox combo = new AutoCompleteTextBox()
      {
        Style = EditingElementStyle,
        IsDropDownOpen = true,
        StaysOpenOnEdit = true
      };
      // ItemsSource is a binding, not a list. It is applied to the suggestion source of each new
      // editor.
      _ = BindingOperations.SetBinding(combo, ComboBox.TextProperty, Binding);
      if (ItemsSource != null)
        _ = BindingOperations.SetBinding(combo, AutoCompleteTextBox.AutoSuggestionSourceProperty, ItemsSource);
      combo.Style = EditingElementStyle;

      // the combo box control has an embedded textbox (see styles) but we don't want to involved it in the cell editing process so fake a null return of textbox
      textBox = null;
      return combo;
    }

    protected override TextBox PrepareTextBoxForEdit(FrameworkElement editingElement, System.EventHandler deferredInitialize)
    {
      // Because textBox comes back null, the base skips its Loaded focus handler and
      // PrepareCellForEdit skips InitializeTextBoxCore. Focus and typed input are therefore
      // handled here.
      if (editingElement is AutoCompleteTextBox combo)
      {
        // Rebuild the suggestions in response to the input used to begin the edit.
        combo.UpdateSuggestions(true, false);

        // Queued on the dispatcher, so this runs after the current call into PrepareCellForEdit
        // has returned.
        this.Dispatcher.BeginInvoke(new System.Action(() =>
        {
          // not really sure why yet, but sometimes the combobox editor control is removed after our initial edit begins and then the textbox reference we have is lost (fx, when invoking the combo drop).  Until this is sorted out, ensure its still valid before using it.
          if (combo.IsVisible)
          {
            if (string.IsNullOrEmpty(_mostRecentTextInput))
              combo.Focus();
            else
            {
              combo.ForceInputText(_mostRecentTextInput);
              // The typed-input state is cleared here because the base InitializeTextBoxCore and
              // the Loaded handler that normally reset it never run for this column.
              _mostRecentTextInput = string.Empty;
              _mostRecentTextInputValid = false;
              _textInputDrivenEdit = false;
            }
          }
        }));
      }
      return null;
    }
  }
}
