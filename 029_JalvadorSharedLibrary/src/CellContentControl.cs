using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A cell that shows its content and, while it is edited, the editing element that its
    /// EditingElementFactory creates in its place.
    /// </summary>
    public class CellContentControl : ContentControl
    {
        public static readonly DependencyProperty EditingElementFactoryProperty =
            DependencyProperty.Register("EditingElementFactory", typeof(ICellContentControlFactoryBase), typeof(CellContentControl));

        public static readonly DependencyProperty EditingElementStyleProperty =
            DependencyProperty.Register("EditingElementStyle", typeof(Style), typeof(CellContentControl));

        private object _content;

        public ICellContentControlFactoryBase EditingElementFactory
        {
            get { return (ICellContentControlFactoryBase)GetValue(EditingElementFactoryProperty); }
            set { SetValue(EditingElementFactoryProperty, value); }
        }

        public Style EditingElementStyle
        {
            get { return (Style)GetValue(EditingElementStyleProperty); }
            set { SetValue(EditingElementStyleProperty, value); }
        }

        /// <summary>
        /// The element created for the current edit; null while the cell is not edited.
        /// </summary>
        public object EditingElement { get; private set; }

        /// <summary>
        /// Creates the editing element, if there is none yet, shows it in place of the content and
        /// starts editing; forceText gives text to start editing with.
        /// </summary>
        public void BeginEdit(string forceText)
        {
            if (EditingElementFactory == null)
                return;

            if (EditingElement == null)
            {
                EditingElement = EditingElementFactory.CreateEditingElement(EditingElementStyle, this);
                _content = Content;
                // SetCurrentValue keeps a binding of Content in place.
                SetCurrentValue(ContentProperty, EditingElement);
            }
            EditingElementFactory.BeginEdit(EditingElement, forceText);
        }

        /// <summary>
        /// Handler the factories attach to their editing element's end-of-edit event: once the
        /// element no longer edits, the cell shows its content again.
        /// </summary>
        public void OnEditingElementEndEditing(object sender, RoutedEventArgs e)
        {
            if (EditingElement != null && !EditingElementFactory.IsEditing(EditingElement))
            {
                EditingElement = null;
                SetCurrentValue(ContentProperty, _content);
                _content = null;
            }
        }
    }
}
