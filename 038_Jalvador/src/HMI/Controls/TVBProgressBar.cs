using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Jalvador.HMI.Support;
using Jalvador.HMI.Controls;
using Padding = Jalvador.HMI.Support.Padding;

namespace Jalvador.HMI.Controls
{
  public class TVBProgressBar : ProgressBarBase, IGridCell
  {

    protected Size _DefaultSize = new Size(150, 20);

    private CellLocation _gridCell;
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(typeof(CellLocation), "0,0,0,0")]
    [Category("Layout")]
    [Description("Set/get the grid cell setting of this element. Used with GridLayout.")]
    [Browsable(true)]
    public CellLocation GridCell
    {
      get { return _gridCell; }
      set
      {
        // Equal values neither raise the event nor trigger a parent relayout.
        if (!_gridCell.Equals(value))
        {
          _gridCell = value;
          if (GridCellChanged != null)
            GridCellChanged(this, EventArgs.Empty);
          ControlHelper.InvalidateParentLayout(this);
        }   // eof if
      }   // eof set
    }   // eof GridCell
    public event EventHandler GridCellChanged;


    private Padding _margins;
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(typeof(Padding), "0,0,0,0")]
    [Category("Layout")]
    [Description("Set/get the magins within a grid cell. Used with GridLayout.")]
    [Browsable(true)]
    public Padding Margins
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
        }   // eof if
      }   // eof set
    }   // eof Margins
    public event EventHandler MarginsChanged;


    public Color _externalbackColor = SystemColors.Control;
    [Category("Appearance")]
    [Description("Exparnal back colour used with padding and rounded border corners")]
    [DefaultValue(typeof(Color), "Control")]
    public Color ExternalBackColour
    {
      get
      {
        return _externalbackColor;
      }
      set
      {
        if (_externalbackColor != value)
        {
          _externalbackColor = value;
          this.Invalidate();
        }    // eof if
      }   // eof set
    }   // eof ExternalBackColour



    public TVBProgressBar()
    {
      _paint.BorderStyle = Rendering.RenderingStyle.Flat;
      // Needed before assigning transparent colours, which Windows Forms rejects on a control
      // without this style.
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

      ExternalBackColour = Color.Transparent;
      base.BackColor = Color.Transparent;
      base.UpdateLayout();
    }

    #region " Method "

    [Category("ProgressBar")]
    protected override Size DefaultSize
    {
      get
      {
        return _DefaultSize;
      }
    }   // eof DefaultSize


    #region " BaseSize "

    public Size BaseSize { get; set; }
    #endregion

    #endregion   // " Method "

    protected override void OnResize(EventArgs e)
    {
      // call the base class
      base.OnResize(e);

      // Sizes set by the parent's layout pass are not recorded, so BaseSize keeps the size the
      // control was given directly.
      if (!ControlHelper.IsParentPerformingLayout(this))
      {
        BaseSize = this.Size;
      }   // eof if 
    } // eof OnResize


    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      var cr = this.ClientRectangle;
      if (cr.Width <= 0 || cr.Height <= 0) return;

      // The clip rectangle is the only area drawn; an empty clip leaves nothing to paint, so the
      // canvas is never fetched.
      var pr = e.ClipRectangle;
      if (pr.Width <= 0 || pr.Height <= 0) return;

      // convert to the local coordinates by removing the location
      // of the clip area within Rectangle.
      cr.X -= pr.X;
      // Shifting the client rectangle by the clip origin lets the bar be drawn into a canvas that
      // starts at the clip's top-left corner.
      cr.Y -= pr.Y;

      // the cached canvas is the size of the clip region, which
      // must be relative to the local coords as well.
      pr.X = pr.Y = 0;

      // sometimes the windows sends invalid rectangles. Set this before
      // getting the cached Canvas.
      if (pr.Width == 0) pr.Width = cr.Width;
      if (pr.Height == 0) pr.Height = cr.Height;

      // get a cached canvas the size of the clip area
      var tempcan = CanvasCache.GetCanvas(pr.Width, pr.Height);
      Graphics g = tempcan.GetGraphics();
      try
      {
        g.Clip = new Region(pr);
        // calculate the correct size of the horizontal bar
        var maxsize = (_paint.Orientation == Orientation.Horizontal)
          ? cr.Width : cr.Height;
        // The bar length excludes border and padding on both sides; for example, a 150 px wide bar
        // with border 1 and padding 2 leaves 144 px.
        if (_paint.BorderThickness > 0)
          maxsize -= 2 * _paint.BorderThickness;
        if (_paint.Padding > 0)
          maxsize -= 2 * _paint.Padding;
        // The value is capped at the maximum so the bar never draws longer than the space left
        // inside border and padding.
        var borderSize = ValueToSize(Math.Min(_value, _maximum), maxsize);

        // clear background
        g.Clear(_externalbackColor);

        // and draw the bar

        this._pc.Initialize(g);
        _paint.ProgressColor = this.ForeColor;
        _paint.NonProgressColor = this.BackColor;

        this._pc.dcDrawProgressBar(cr, pr, 0, borderSize, this._paint);

        this._pc.Dismiss();
        // draw to screen
        var cr2 = e.ClipRectangle;
        // The canvas is copied back at the untouched clip location, undoing the earlier shift to
        // local coordinates.
        tempcan.DrawTo(e.Graphics, cr2.X, cr2.Y, cr2.Width, cr2.Height);
      }
      finally
      {
        // The graphics object is disposed before the canvas goes back to the cache, and the canvas
        // is returned even when drawing throws.
        g.Dispose();
        if (tempcan != null)
          CanvasCache.ReturnCanvas(tempcan);
      }	// eof finally
    }   // eof OnPaint




    protected override bool NeedsAlphaBlending()
    {
      // A see-through surround only shows through where rounded corners leave gaps, so alpha
      // blending is needed only when both hold.
      return (_externalbackColor.A < 255 && this.CornerRadius > 0) || base.NeedsAlphaBlending();
    } // eof NeedsAlphaBlending

  }   // eof class

}   // eof namespace
