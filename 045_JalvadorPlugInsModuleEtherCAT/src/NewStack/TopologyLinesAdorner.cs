/*
 * Draws the connection lines between topology nodes as an overlay on a Topology view. OnRender
 * walks each root node of the view model depth-first through up to three branch ports. Each line's
 * pen colour comes from the parent device's port physics letter, and the pen is dashed when the
 * child is a connection placeholder. Each line finds the visuals bound to both nodes, maps their
 * centres into the adorned element's coordinates and snaps them to device pixels through one
 * GuidelineSet per line. DispatchInvalidate merges repeated redraw requests into one dispatcher
 * callback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.SharedLibrary;
using Windows.Native;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
  internal class TopologyLinesAdorner : Adorner
  {
    /// <summary>
    /// True from the moment a redraw is queued until DefferInvalidateVisual runs, so at most one
    /// callback is pending at a time.
    /// </summary>
    private bool _wasInvalidateDeffered;

    public TopologyLinesAdorner(Topology parent)
      : base(parent)
    {
      SnapsToDevicePixels = true;
      // The overlay ignores hit testing, so mouse input reaches the node elements beneath the
      // lines.
      IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);

      // Nothing is drawn unless the adorned element is a Topology whose DataContext is a
      // TopologyViewModel.
      if ((AdornedElement is Topology view) &&
          (view.DataContext is Topology.TopologyViewModel viewModel))
      {
        // Red is for Y ports, blue for H, and black for K and any other letter; the dashed
        // variants mark placeholder connections.
        var penPortY = new Pen(Brushes.Red, 1.0);
        var penPortH = new Pen(Brushes.Blue, 1.0);
        var penPortK = new Pen(Brushes.Black, 1.0);
        var penPortYDash = new Pen(Brushes.Red, 1.0) { DashStyle = DashStyles.Dash };
        var penPortHDash = new Pen(Brushes.Blue, 1.0) { DashStyle = DashStyles.Dash };
        var penPortKDash = new Pen(Brushes.Black, 1.0) { DashStyle = DashStyles.Dash };

        foreach (var node in viewModel.RootNodes)
          DrawBranches(node,
            penPortY, penPortH, penPortK,
            penPortYDash, penPortHDash, penPortKDash,
            drawingContext);
      }
    }

    public void DispatchInvalidate()
    {
      // Only the first call after a redraw queues a callback; later calls made before it runs are
      // dropped.
      if (!_wasInvalidateDeffered)
      {
        _wasInvalidateDeffered = true;
        Dispatcher.BeginInvoke(new Action(DefferInvalidateVisual));
      }
    }

    private void DefferInvalidateVisual()
    {
      // The flag is cleared before invalidating, so a request arriving after this point can queue
      // a new redraw.
      _wasInvalidateDeffered = false;
      InvalidateVisual();
    }

    private static Pen SelectPen(char physics, bool isNewPlaceholder,
      Pen penPortY, Pen penPortH, Pen penPortK,
      Pen penPortYDash, Pen penPortHDash, Pen penPortKDash)
    {
      switch (physics)
      {
        case 'Y':
          if (isNewPlaceholder)
            return penPortYDash;
          return penPortY;

        case 'H':
          if (isNewPlaceholder)
            return penPortHDash;
          return penPortH;

        case 'K':
          if (isNewPlaceholder)
            return penPortKDash;
          return penPortK;

        // An unrecognised physics letter falls back to the black K pens.
        default:
          if (isNewPlaceholder)
            return penPortKDash;
          else
            return penPortK;
      }
    }

    private void DrawBranches(TopologyNode<Slave> node,
      Pen penPortY, Pen penPortH, Pen penPortK,
      Pen penPortYDash, Pen penPortHDash, Pen penPortKDash,
      DrawingContext context)
    {
      // This ends the recursion at leaves. Because the recursive calls cast with 'as', a branch
      // object that is not a TopologyNodeViewModel also arrives here as null and ends that branch.
      if (node == null)
        return;

      if (node.branchPort1 != null)
      {
        // Port B feeds branchPort1, C feeds branchPort2 and D feeds branchPort3; the pen reflects
        // the parent's port, not the child's.
        var pen = SelectPen(node.device.Device.Ports.B.Physics,
          (node.branchPort1 as Topology.TopologyNodeViewModel)?.IsConnectionPlaceholder ?? false,
          penPortY, penPortH, penPortK, penPortYDash, penPortHDash, penPortKDash);
        DrawLine(node, node.branchPort1 as Topology.TopologyNodeViewModel, pen, context);
        // The line to a child is drawn before the lines of that child's subtree.
        DrawBranches(node.branchPort1 as Topology.TopologyNodeViewModel,
          penPortY, penPortH, penPortK, penPortYDash, penPortHDash, penPortKDash,
          context);
      }
      if (node.branchPort2 != null)
      {
        var pen = SelectPen(node.device.Device.Ports.C.Physics,
          (node.branchPort2 as Topology.TopologyNodeViewModel)?.IsConnectionPlaceholder ?? false,
          penPortY, penPortH, penPortK, penPortYDash, penPortHDash, penPortKDash);
        DrawLine(node, node.branchPort2 as Topology.TopologyNodeViewModel, pen, context);
        DrawBranches(node.branchPort2 as Topology.TopologyNodeViewModel,
          penPortY, penPortH, penPortK, penPortYDash, penPortHDash, penPortKDash,
          context);
      }
      if (node.branchPort3 != null)
      {
        var pen = SelectPen(node.device.Device.Ports.D.Physics,
          (node.branchPort3 as Topology.TopologyNodeViewModel)?.IsConnectionPlaceholder ?? false,
          penPortY, penPortH, penPortK, penPortYDash, penPortHDash, penPortKDash);
        DrawLine(node, node.branchPort3 as Topology.TopologyNodeViewModel, pen, context);
        DrawBranches(node.branchPort3 as Topology.TopologyNodeViewModel,
          penPortY, penPortH, penPortK, penPortYDash, penPortHDash, penPortKDash,
          context);
      }
    }

    /// <summary>
    /// If the element is null, there is no adorned element, or no transform exists, the point is
    /// returned unchanged, so the line end stays at the node's local coordinates.
    /// </summary>
    private Point TransformToVisual(Visual element, Point point)
    {
      if (element == null)
        return point;

      if (AdornedElement == null)
        return point;

      var transform = element.TransformToVisual(AdornedElement);
      if (transform == null)
        return point;

      return transform.Transform(point);
    }

    private void DrawLine(TopologyNode<Slave> nodeStart, Topology.TopologyNodeViewModel nodeEnd, Pen pen, DrawingContext context)
    {
      if (AdornedElement is Topology view)
      {
        Visual visualNodeStart = null;
        Visual visualNodeEnd = null;

        // A node's visual is the element whose DataContext is the very same node object; the
        // result is null when no match is found.
        visualNodeStart = UIExtensions.FindVisualChild(view,
          (obj, i, v) => (obj is FrameworkElement element && element.DataContext == (object)nodeStart) ? UIExtensions.TraverseTree.ReturnObject : UIExtensions.TraverseTree.SkipBranch, null) as Visual;
        visualNodeEnd = UIExtensions.FindVisualChild(view,
          (obj, i, v) => (obj is FrameworkElement element && element.DataContext == (object)nodeEnd) ? UIExtensions.TraverseTree.ReturnObject : UIExtensions.TraverseTree.SkipBranch, null) as Visual;

        // Despite the names, both points are node centres (half NODE_WIDTH, half NODE_HEIGHT).
        var topLeftNodeStart = TransformToVisual(visualNodeStart, new Point(Topology.NODE_WIDTH / 2, Topology.NODE_HEIGHT / 2));
        var topLeftNodeEnd = TransformToVisual(visualNodeEnd, new Point(Topology.NODE_WIDTH / 2, Topology.NODE_HEIGHT / 2));

        var guidelines = new GuidelineSet();
        topLeftNodeStart = SnapToDevicePixels(topLeftNodeStart, guidelines);
        topLeftNodeEnd = SnapToDevicePixels(topLeftNodeEnd, guidelines);
        // Draws a 1-unit dot at each end of the connection.
        context.DrawEllipse(pen.Brush, pen, topLeftNodeStart, 1, 1);
        context.DrawEllipse(pen.Brush, pen, topLeftNodeEnd, 1, 1);

        // When the child lies to the right of the parent, the line is straight or stepped;
        // otherwise it loops around.
        if (topLeftNodeStart.X < topLeftNodeEnd.X)
        {
          // If the centres differ by less than 1 unit vertically, a single straight line is used.
          if (Math.Abs(topLeftNodeStart.Y - topLeftNodeEnd.Y) < 1)
          {
            context.PushGuidelineSet(guidelines);
            context.DrawLine(pen, topLeftNodeEnd, topLeftNodeStart);
            context.Pop();
            return;
          }

          var geometry = new StreamGeometry();
          using (var ctx = geometry.Open())
          {
            var topCenterNodeStart = TransformToVisual(visualNodeStart, new Point(Topology.NODE_WIDTH / 2, 0));
            var topLeftCornerNodeEnd = TransformToVisual(visualNodeEnd, new Point(0, 0));
            // The vertical segment sits midway between the start node's top-centre x and the end
            // node's left edge. For example, 40 and 100 give 70, plus the snap offset.
            var lineX = SnapToDevicePixels(new Point((topCenterNodeStart.X + topLeftCornerNodeEnd.X) / 2, 0), guidelines).X;
            // The path runs from the end centre horizontally to lineX, then vertically to the
            // start's height, then horizontally into the start centre.
            ctx.BeginFigure(topLeftNodeEnd, false, false);
            ctx.LineTo(new Point(lineX, topLeftNodeEnd.Y), true, true);
            ctx.LineTo(new Point(lineX, topLeftNodeStart.Y), true, true);
            ctx.LineTo(topLeftNodeStart, true, true);
          }

          context.PushGuidelineSet(guidelines);
          context.DrawGeometry(null, pen, geometry);
          context.Pop();
        }
        else
        {
          // The backward route starts at the start centre and runs right to 6 units left of the
          // end node. It drops to the lower of the two +6 points, goes back to 6 units right of
          // the start centre, rises to the end centre's height and ends at the end centre.
          var geometry = new StreamGeometry();
          using (var ctx = geometry.Open())
          {
            var ctrNodeStart = new Point(Topology.NODE_WIDTH / 2, Topology.NODE_HEIGHT / 2);
            ctrNodeStart.Offset(6, 6);
            ctrNodeStart = TransformToVisual(visualNodeStart, ctrNodeStart);
            ctrNodeStart = SnapToDevicePixels(ctrNodeStart, guidelines);

            var leftCenterNodeEnd = TransformToVisual(visualNodeEnd, new Point(-6, Topology.NODE_HEIGHT / 2 + 6));
            leftCenterNodeEnd = SnapToDevicePixels(leftCenterNodeEnd, guidelines);

            // Larger Y is lower on screen, so Max picks the lower of the two points and the loop
            // clears both nodes.
            var mostBottom = Math.Max(leftCenterNodeEnd.Y, ctrNodeStart.Y);
            ctx.BeginFigure(topLeftNodeStart, false, false);
            ctx.LineTo(new Point(leftCenterNodeEnd.X, topLeftNodeStart.Y), true, true);
            ctx.LineTo(new Point(leftCenterNodeEnd.X, mostBottom), true, true);
            ctx.LineTo(new Point(ctrNodeStart.X, mostBottom), true, true);
            ctx.LineTo(new Point(ctrNodeStart.X, topLeftNodeEnd.Y), true, true);
            ctx.LineTo(topLeftNodeEnd, true, true);
          }

          context.PushGuidelineSet(guidelines);
          context.DrawGeometry(null, pen, geometry);
          context.Pop();
        }
      }
    }

    private Point SnapToDevicePixels(Point point, GuidelineSet guidelines)
    {
      // The round trip through screen coordinates requires the adorner to be connected to a
      // presentation source; WPF throws otherwise.
      point = this.PointToScreen(point);
      point = this.PointFromScreen(point);

      // Shifts both coordinates by half of ScaleToDevicePixels before recording guidelines.
      var offset = DPIScalingHelper.ScaleToDevicePixels / 2;
      point.Offset(offset, offset);

      AddSnapLine(guidelines.GuidelinesX, point.X);
      AddSnapLine(guidelines.GuidelinesY, point.Y);
      return point;
    }

    void AddSnapLine(DoubleCollection collection, double value)
    {
      // Each guideline lies a further half step past the snapped point, and values within 0.01 of
      // an existing one are skipped, so the shared set holds each coordinate once.
      var newValue = value + DPIScalingHelper.ScaleToDevicePixels / 2;
      if (collection.Any(v => Math.Abs(v - newValue) < 0.01))
        return;

      collection.Add(newValue);
    }
  }
}
