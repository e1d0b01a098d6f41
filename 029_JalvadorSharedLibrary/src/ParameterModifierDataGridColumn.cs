/*
 * A text-style data grid column that builds its display and editing cells from data templates. The
 * editing content is searched for an InPlaceEditorControl named "__modifiedValue"; its Editor
 * becomes the text box the base column works with, and PrepareTextBoxForEdit switches that control
 * into edit mode. Without the matching template, no element is produced.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class ParameterModifierDataGridColumn : DataGridTextColumnEx
    {
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate CellEditingTemplate { get; set; }

        protected override FrameworkElement GenerateTextEditingElement(out TextBox textBox)
        {
            // The out parameter must be assigned before the early return below.
            textBox = null;
            if (CellEditingTemplate == null) { return null; }

            DependencyObject instance = CellEditingTemplate.LoadContent();
            if (instance != null)
            {
                FrameworkElement instanceAsFrameworkElement = instance as FrameworkElement;
                // The editing style applies only when the template's root is a FrameworkElement.
                if (instanceAsFrameworkElement != null)
                { instanceAsFrameworkElement.Style = EditingElementStyle; }

                InPlaceEditorControl control = UIExtensions.FindVisualChildByName<InPlaceEditorControl>(instance, "__modifiedValue");
                // If the named control is missing, textBox stays null.
                if (control != null) { textBox = control.Editor; }
            }
            return instance as FrameworkElement;
        }

        protected override TextBox PrepareTextBoxForEdit(FrameworkElement editingElement, System.EventHandler deferredInitialize)
        {
            // The control is found again from the element passed in rather than kept from
            // generation. Without it, null is returned.
            InPlaceEditorControl control = UIExtensions.FindVisualChildByName<InPlaceEditorControl>(editingElement, "__modifiedValue");
            if (control != null) { control.IsInEditMode = true; return control.Editor; }
            return null;
        }

        protected override FrameworkElement GenerateElement()
        {
            if (CellTemplate == null) { return null; }

            FrameworkElement element = CellTemplate.LoadContent() as FrameworkElement;
            // Display cells get ElementStyle, just as editing cells get EditingElementStyle.
            if (element != null) { element.Style = ElementStyle; }
            return element;
        }
    }
}
