/*
 * Draws a placeholder control for an item with no specific type: a red-hatched, red-framed box
 * with its Name centred and an optional Message in the bottom-right corner. It also holds
 * grid-cell and margin settings that GridLayout reads, and asks the parent to redo its layout when
 * either one changes. The pens and brushes are static, so every instance shares them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

using Jalvador.HMI.Support;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Represents an unknown item.
    /// </summary>
    public class TVBUnknown : System.Windows.Forms.Control, IGridCell
    {
        private string _message;
        [Description("Raised when Message property changed")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        public event EventHandler MessageChanged;
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("A message to be displayed along with the name.")]
        [Browsable(true)]
        public string Message
        {
            get { return _message; }
            // Raises MessageChanged on every assignment, even when the value is the same, and does
            // not invalidate the control.
            set
            {
                _message = value;
                if (MessageChanged != null)
                    MessageChanged(this, EventArgs.Empty);
            }
        }

        private Support.CellLocation _gridCell;
        public event EventHandler GridCellChanged;
        [Category("Layout")]
        [DefaultValue(typeof(Support.CellLocation), "0,0,0,0")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Set/get the grid cell setting of this element. Used with GridLayout.")]
        [Browsable(true)]
        public Support.CellLocation GridCell
        {
            get { return _gridCell; }
            set
            {
                // Events and parent re-layout happen only on a real change, so setting the same
                // value again does nothing.
                if (!_gridCell.Equals(value))
                {
                    _gridCell = value;
                    if (GridCellChanged != null)
                        GridCellChanged(this, EventArgs.Empty);
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }

        private Support.Padding _margins;
        public event EventHandler MarginsChanged;
        [Category("Layout")]
        [DefaultValue(typeof(Support.Padding), "0,0,0,0")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Set/get the magins within a grid cell. Used with GridLayout.")]
        [Browsable(true)]
        public Support.Padding Margins
        {
            get { return _margins; }
            set
            {
                if (!_margins.Equals(value))
                {
                    _margins = value;
                    if (MarginsChanged != null)
                        MarginsChanged(this, EventArgs.Empty);
                    ControlHelper.InvalidateParentLayout(this);
                }
            }
        }

        public Size BaseSize { get; set; }

        /// <summary>
        /// Static field initializers run before this body, so _color is already Red here. _framePen
        /// has no initializer, so the pen created here is kept.
        /// </summary>
        static TVBUnknown()
        {
            _framePen = new Pen(_color, 1);
            // Builds a 4x4 white tile with red strokes. Tiled by _bkgBrush, it gives the diagonal
            // hatch background.
            Bitmap bitmap = new Bitmap(4, 4);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawLine(_framePen, 0, 1, 2, 3);
                graphics.DrawLine(_framePen, 3, 0, 3, 0);
            }
            _bkgBrush = new TextureBrush(bitmap);
        }

        private static Color _color = Color.Red;
        private static TextureBrush _bkgBrush;
        private static Pen _framePen;
        private static SolidBrush _nameBrush = new SolidBrush(Color.Black);
        private static SolidBrush _messageBrush = new SolidBrush(Color.DarkGray);
        private static SolidBrush _whiteBrush = new SolidBrush(Color.White);

        public TVBUnknown()
            : base()
        {
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            Rectangle rc = ClientRectangle;
            // Shrinks the area by one pixel on each side, so the frame sits just inside the client
            // edge.
            rc.Inflate(-1, -1);
            pevent.Graphics.FillRectangle(_bkgBrush, rc);
            pevent.Graphics.DrawRectangle(_framePen, rc);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Rectangle rc = ClientRectangle;
            Graphics g = pevent.Graphics;

            // x and y stay at 0 when there is no message. They are only used when a message
            // exists.
            float x = 0f, y = 0f;
            if (!string.IsNullOrEmpty(_message))
            {
                SizeF size = TextRenderHelper.MeasureText(g, _message, Font);
                // Puts the message in the bottom-right corner. For example, a 100x40 client area
                // with 30x12 text gives x=70 and y=28.
                y = rc.Height - size.Height;
                x = rc.Width - size.Width;
                // The white backing for the message is filled before the name is drawn. The
                // message text itself is drawn last, so it stays on top where the two overlap.
                pevent.Graphics.FillRectangle(_whiteBrush, (int)x - 1, (int)y - 1, (int)size.Width - 1, (int)size.Height);
            }
            if (!string.IsNullOrEmpty(Name))
            {
                SizeF size = TextRenderHelper.MeasureText(g, Name, Font);
                // Centres the name. With the same 100x40 area and 30x12 text, nx=35 and ny=14.
                float ny = (rc.Height - size.Height) / 2;
                float nx = (rc.Width - size.Width) / 2;
                pevent.Graphics.FillRectangle(_whiteBrush, (int)nx - 1, (int)ny - 1, (int)size.Width - 1, (int)size.Height);
                g.DrawString(Name, Font, _nameBrush, nx, ny);
            }
            if (!string.IsNullOrEmpty(_message))
            {
                // The message is drawn last, at the corner position worked out above, so the
                // name's white backing cannot cover it.
                TextRenderHelper.DrawText(g, _message, Font, _messageBrush, x, y);
            }
        }

    }
}
