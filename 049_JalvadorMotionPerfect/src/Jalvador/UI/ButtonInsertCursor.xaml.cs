namespace Jalvador.UI
{
    /// <summary>
    /// The insert-cursor line that DragAdorner shows where a dragged button will be dropped; its
    /// length is the line's Y1 (DragAdorner.SeparatorLength).
    /// </summary>
    internal partial class ButtonInsertCursor : System.Windows.Controls.UserControl
    {
        public ButtonInsertCursor()
        {
            InitializeComponent();
        }
    }
}
