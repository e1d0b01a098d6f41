namespace Jalvador.HMIComponents.Editor
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Page size test: the editor shows only the part of the surface inside the page size; the
    /// rest is covered. Started by HMIEditor.StartEditMode and ended by setting the editor's Mode
    /// to null (the designer's page-size-test command toggles it).
    /// </summary>
    internal class Mode_TestPageSize : ModeAnchor
    {
        private readonly Brush _coverBrush = new SolidColorBrush(Color.FromArgb(0xA0, 0x80, 0x80, 0x80));

        public Mode_TestPageSize(HMIEditor editor)
            : base(editor)
        {
            IsHitTestVisible = false;
        }

        public IMode Start()
        {
            if (_editor.PageHost == null)
                return null;
            Start(null);
            UpdateView();
            return this;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var page = _editor.PageHost.PageSize;
            var all = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
            var inside = new RectangleGeometry(new Rect(0, 0, page.Width, page.Height));
            dc.DrawGeometry(_coverBrush, null, new CombinedGeometry(GeometryCombineMode.Exclude, all, inside));
        }
    }
}
