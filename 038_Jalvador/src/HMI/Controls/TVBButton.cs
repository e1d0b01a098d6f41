using System;
using System.Drawing;
using System.Windows.Forms;

using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// A push button drawn by ButtonRenderer: flat (framed) or classic 3D, with rounded corners.
    /// </summary>
    public class TVBButton : Control
    {
        protected ButtonContent _content = new ButtonContent();
        private RenderingStyle _renderingStyle = RenderingStyle.Classic3D;
        private int _cornerRadius;
        private bool _pushed;

        public TVBButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public RenderingStyle ButtonRenderingStyle
        {
            get { return _renderingStyle; }
            set
            {
                _renderingStyle = value;
                Invalidate();
            }
        }

        public int ButtonCornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                _cornerRadius = value;
                Invalidate();
            }
        }

        /// <summary>True while the button is held down.</summary>
        public bool IsPushed
        {
            get { return _pushed; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _content.Text = Text;
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                _pushed = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_pushed)
            {
                _pushed = false;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_renderingStyle == RenderingStyle.Flat)
                Jalvador.HMI.Support.ButtonRenderer.Draw_Win8Framed(e.Graphics, ClientRectangle, _content, null, BackColor, ForeColor, ForeColor, Font, null, _cornerRadius, _pushed, Focused);
            else
                Jalvador.HMI.Support.ButtonRenderer.Draw_3DEdge_Rounded(e.Graphics, ClientRectangle, _content, null, BackColor, ForeColor, Font, null, _cornerRadius, _pushed, Focused);
            base.OnPaint(e);
        }
    }
}
