/*
 * Gathers the pens and brushes used to draw ladder cells, comments, grid lines and selected
 * networks into one object whose properties are read from theme resources. Each property has a
 * fixed initializer, but the constructor calls Reload, which reassigns every property from this
 * namespace's Theme.Instance. The one exception is the error brush, which comes from the shared
 * Jalvador theme. Calling Reload again re-reads the resources into the properties; pen or brush
 * objects a caller captured earlier are not changed.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Jalvador.Themes;

namespace Jalvador.LadderEditorCore.Themes
{
    public class ThemePalette
    {
        #region Public Fields

        public Brush BrushText { get; set; } = Brushes.Black;        
        public Brush BrushExcited { get; set; } = Brushes.Blue;

        public Pen PenNormal { get; set; } = new Pen(Brushes.Black, 1);
        public Brush BrushNormal { get; set; } = Brushes.Black;
        public Pen PenExcited { get; set; } = new Pen(Brushes.Blue, 1.0);

        public Brush BrushError { get; set; } = Brushes.Red;
        public Pen PenError { get; set; } = new Pen(Brushes.Red, 1.0);
        public Pen PenWarning { get; set; } = new Pen(Brushes.Orange, 1.0);

        /// <summary>
        /// Alpha 40 out of 255 makes the mouse-over highlight translucent; like every initializer
        /// here, it is replaced when the constructor calls Reload.
        /// </summary>
        public Brush BrushMouseOverVariable { get; set; } = new SolidColorBrush(Color.FromArgb(40, 255, 150, 160));
        public Pen PenMouseOverVariable { get; set; } = new Pen(new SolidColorBrush(Color.FromArgb(40, 255, 150, 160)), 1);

        public Pen PenSelected { get; set; } = new Pen(Brushes.Black, 3);
        public Pen PenExcitedSelected { get; set; } = new Pen(Brushes.Blue, 3);

        public Pen PenComment { get; set; } = new Pen(Brushes.Green, 1);
        public Pen PenCommentLine { get; set; } = new Pen(Brushes.Black, 1);
        public Brush BrushComment { get; set; } = Brushes.Green;

        public Brush BrushGridLine { get; set; } = Brushes.Black;
        public Pen PenGridLine { get; set; } = new Pen(new SolidColorBrush(Colors.Black), 2) { DashStyle = new DashStyle(new List<double> { 2 }, 2) };

        public Brush BrushCellBlockFaceSelected { get; set; } = Brushes.AliceBlue;
        public Brush BrushCellBlockFace { get; set; } = Brushes.AliceBlue;

        public Brush BrushNetworkSelectedBkg { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#32EBFF96"));
        public Brush BrushNetworkHdrSelectedBkg { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#32EB96FF"));


        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ThemePalette()
        {
            Reload();
        }

        /// <summary>
        /// Each resource is looked up by key with an as cast, so a missing key or a resource of
        /// another type leaves the property null instead of keeping its previous value.
        /// </summary>
        public void Reload()
        {
            BrushText = Theme.Instance["Ladder.Cell.Brush.Text"] as Brush;
            PenNormal = Theme.Instance["Ladder.Cell.Pen"] as Pen;
            BrushNormal = Theme.Instance["Ladder.Cell.Brush"] as Brush;
            PenExcited = Theme.Instance["Ladder.Cell.Pen.Excited"] as Pen;
            BrushExcited = Theme.Instance["Ladder.Cell.Brush.Excited"] as Brush;
            // The error brush comes from the shared Jalvador theme, not from this library's Theme,
            // and it is kept only if it is a SolidColorBrush.
            BrushError = Jalvador.Themes.Theme.Instance["JalvadorErrorBrush"] as SolidColorBrush;
            // PenError has no resource of its own; it is rebuilt from BrushError with thickness 1
            // on each Reload, so it follows the error brush.
            PenError = new Pen(BrushError, 1);
            PenWarning = Theme.Instance["Ladder.Cell.Pen.Warning"] as Pen;
            BrushMouseOverVariable = Theme.Instance["Ladder.Cell.Brush.MouseOver"] as Brush;
            PenMouseOverVariable = Theme.Instance["Ladder.Cell.Pen.MouseOver"] as Pen;
            PenSelected = Theme.Instance["Ladder.Cell.Pen.Selected"] as Pen;
            PenExcitedSelected = Theme.Instance["Ladder.Cell.Pen.ExcitedSelected"] as Pen;


            PenComment = Theme.Instance["Ladder.Cell.Pen.Comment"] as Pen;
            PenCommentLine = Theme.Instance["Ladder.Cell.Pen.CommentLine"] as Pen;
            BrushComment = Theme.Instance["Ladder.Cell.Brush.Comment"] as Brush;

            PenGridLine = Theme.Instance["Ladder.Cell.Pen.Grid.Line"] as Pen;
            BrushGridLine = Theme.Instance["Ladder.Cell.Brush.Grid.Line"] as Brush;

            BrushCellBlockFaceSelected = Theme.Instance["Ladder.Cell.Brush.BlockFace.Selected"] as Brush;
            BrushCellBlockFace = Theme.Instance["Ladder.Cell.Brush.BlockFace"] as Brush;

            BrushNetworkSelectedBkg = Theme.Instance["Ladder.Network.Grid.Brush.Selected.Bkg"] as Brush;
            BrushNetworkHdrSelectedBkg = Theme.Instance["Ladder.Network.Header.Brush.Selected.Bkg"] as Brush;
        }

        #endregion Public Methods
    }
}
