/*
 * Editable combo box that lets callers set the caret, select text and move focus inside its
 * template's embedded text box. OnApplyTemplate captures that text box, and until then (or if the
 * template lacks it) the three public methods do nothing.
 */
using System.Windows.Controls;
using System.Windows.Input;


namespace Jalvador.SharedLibrary
{

    /// <summary>
    /// A combo box that allows for deterministic setting of the cursor position, selecting text and setting focus.
    /// </summary>
    public class ComboBoxWithTextSelection : ComboBox
    {
        protected TextBox _editableTextBox;

        public ComboBoxWithTextSelection()
        {
            IsTextSearchEnabled = true;
            IsEditable = true;
        }

        public void PositionCaret(int position)
        {
            if (_editableTextBox != null)
                _editableTextBox.CaretIndex = position;
        }

        public void SelectText(int start, int length)
        {
            if (_editableTextBox != null)
                _editableTextBox.Select(start, length);
        }

        public void FocusTextBox()
        {
            if (_editableTextBox != null)
            {
                _editableTextBox.Focus();
                // Focus sets logical focus, and Keyboard.Focus also asks for keyboard focus on the
                // text box.
                Keyboard.Focus(_editableTextBox);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the part is missing or not a TextBox, the field keeps whatever it held before.
            if (GetTemplateChild("PART_EditableTextBox") is TextBox txt)
                _editableTextBox = txt;
        }
    }
}
