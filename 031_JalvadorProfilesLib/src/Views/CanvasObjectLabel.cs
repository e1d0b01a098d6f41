/*
 * Describes a text label placed at logical Left/Top coordinates on the canvas and hands it to a
 * LabelRenderer for drawing. Its foreground color comes either from a named view-settings color or
 * from the current theme's window text color, and ApplyColorScheme re-reads that source. Font,
 * Format and OrientationHorizontal raise property-change notifications when they change, while
 * position and text are plain fields.
 */
using System.Drawing;
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views
{
    public class CanvasObjectLabel : CanvasObjectBase
    {
        private LabelRenderer _renderer;
        private double _left;
        private double _top;
        private string _text;
        private Font _font;
        private StringFormat _format;
        /// <summary>
        /// Empty means the label follows the theme's window text color instead of a view-settings
        /// color.
        /// </summary>
        private string _sourceColorPropertyName = string.Empty;
        /// <summary>
        /// When false, the renderer draws the text rotated a quarter turn so it reads vertically.
        /// </summary>
        private bool _orientationHorizontal = true;
        public CanvasObjectLabel(double left, double top, string text, string sourceColorPropertyName, ICoordTransform transform, IViewSettings viewSettings)
            : base(transform, viewSettings)
        {
            _sourceColorPropertyName = sourceColorPropertyName;
            this._renderer = new LabelRenderer(this);
            this._left = left;
            this._top = top;
            this._text = text;
            // Font and Format are set through their properties, so each raises a change
            // notification during construction.
            this.Font = new Font("Arial", 8.0f);
            this.Format = new StringFormat();
            // Called last so the color source field is already set when the color is resolved.
            ApplyColorScheme();
        }

        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();

            // Re-resolving here lets a theme or settings change recolor the label whenever the
            // scheme is reapplied.
            if (!string.IsNullOrEmpty(_sourceColorPropertyName))
            {
                ForegroundColor = ViewSettings.GetColor(_sourceColorPropertyName);
            }
            else
            {
                ForegroundColor = (Color)Jalvador.SharedLibrary.ColorTypeConverter.ToDrawingColor(Themes.Theme.Instance[System.Windows.SystemColors.WindowTextColorKey]);
            }
        }
        /// <summary>
        /// Left, Top and Text are read by the renderer at draw time and, unlike the properties
        /// below, raise no change notification.
        /// </summary>
        public double Left
        {
            get { return this._left; }
            set { this._left = value; }
        }

        public double Top
        {
            get { return this._top; }
            set { this._top = value; }
        }

        public string Text
        {
            get { return this._text; }
            set { this._text = value; }
        }

        public Font Font
        {
            get { return this._font; }
            set
            {
                if (this._font != value)
                {
                    this._font = value;
                    this.NotifyPropertyChanged("Font");
                }
            }
        }

        public StringFormat Format
        {
            get { return this._format; }
            set
            {
                if (this._format != value)
                {
                    this._format = value;
                    this.NotifyPropertyChanged("Format");
                }
            }
        }

        public bool OrientationHorizontal
        {
            get { return this._orientationHorizontal; }
            set 
            {
                if (this._orientationHorizontal != value)
                {
                    this._orientationHorizontal = value;
                    this.NotifyPropertyChanged("OrientationHorizontal");
                }
            }
        }

        public override ICanvasObjectRenderer Renderer { get { return this._renderer; } }
    }
}
