/*
 * Draws the wires between named connector pins of diagram modules as a WPF adorner, walking the
 * module view-model tree in its DataContext on every render. For each interconnection a module
 * declares, the low bits of its wiring options pick a layout: chained direct lines, routes dropped
 * below the modules, or a tree from one parent output to its children's inputs. Loading and
 * DataContext changes hook the model's ModelChanged event, and each change posts at most one
 * pending redraw and one pending check for modules reporting comms issues. While any module
 * reports issues, a 500 ms timer redraws and flips a flag, so faulty wires blink between solid and
 * thick dotted pens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.Native;

namespace Jalvador.SharedLibrary;

public class DiagramWiringAdorner : Adorner
{
    /// <summary>
    /// Describes one kind of wire: the pin names matched against connector names, the layout
    /// options and the colour. It overrides no Equals, so the pen cache keys on each instance, not
    /// on equal contents.
    /// </summary>
    public class InterconnectionInfo
    {
        public readonly string InPinName;
        public readonly string OutPinName;
        public readonly WiringOptions WiringOptions;
        public readonly Color WireColor;

        public InterconnectionInfo(WiringOptions wiringOptions, string inPinName, string outPinName, Color wireColor)
        {
            // Whitespace-only names are rejected too, with the same ArgumentNullException used for
            // null.
            if (string.IsNullOrWhiteSpace(inPinName))
                throw new ArgumentNullException(nameof(inPinName));
            if (string.IsNullOrWhiteSpace(outPinName))
                throw new ArgumentNullException(nameof(outPinName));
            WiringOptions = wiringOptions;
            InPinName = inPinName;
            OutPinName = outPinName;
            WireColor = wireColor;
        }
    }

    /// <summary>
    /// InPinName is "AIN" and OutPinName is "AOUT", so the tree runs from a parent's AOUT pins to
    /// the children's AIN pins.
    /// </summary>
    public static InterconnectionInfo iiAIN_AOUT = new InterconnectionInfo(WiringOptions.TreeMasterOnTop, "AIN", "AOUT", Colors.Blue);

    /// <summary>
    /// After FindInterconnectionChains shifts the In fields, a pair links one module's Out
    /// connector to the next module's In connector; ConnectionOk picks the solid or dotted pen.
    /// </summary>
    protected struct ConnectionPair
    {
        public DiagramConnector Out;
        public DiagramConnector In;
        public bool ConnectionOk;
        public ConnectionPair(DiagramConnector @out, DiagramConnector @in, bool connectionOK)
        {
            this.Out = @out;
            this.In = @in;
            this.ConnectionOk = connectionOK;
        }
    }

    /// <summary>
    /// One output connector fanned out to one or more input connectors; FindInterconnectionTree
    /// never builds it with an empty Ins array.
    /// </summary>
    private struct ConnectionTree
    {
        public DiagramConnector Out;
        public DiagramConnector[] Ins;
        public ConnectionTree(DiagramConnector @out, DiagramConnector[] ins)
        {
            this.Out = @out;
            this.Ins = ins;
        }
    }

    /// <summary>
    /// The bits under the DiagramType mask pick the layout; higher bits are modifiers.
    /// ProcessInterconnection masks before switching, so for example TreeMasterOnTop | CloseDiagram
    /// still selects the tree layout.
    /// </summary>
    [Flags]
    public enum WiringOptions
    {
        DirectLines = 0b0000000000,

        DropDown = 0b0000000001,

        /// <summary>Master on top, node below etc.</summary>
        TreeMasterOnTop = 0b0000000010,

        /// <summary>This is a bit mask (sorry) to test for a diagram type.</summary>
        DiagramType = 0b0001111111, // A bit mask (sorry) to test for a diagram type

        /// <summary>Connect outputs to inputs to create a loop (circuits).</summary>
        CloseDiagram = 0b0010000000,

        /// <summary>
        /// When set, each chain pair's status comes from IsConnectionOK; when clear, every pair
        /// counts as OK and is drawn solid.
        /// </summary>
        SupportsDiagnostics = 0b0100000000,
        NoDiagnostics = 0b1000000000,

        /// <summary>Drawing modifiers that the plug-ins name; the lines are drawn as without them.</summary>
        NoBreakerCircle = 0b0010000000000,
        _2ndSubNodeIsTheCenter = 0b0100000000000,
        _2ndSubNodeHasLeftEdge = 0b1000000000000,
        /// <summary>The EtherCAT module's wiring: None is the plain layout; the other two are modifiers
        /// of this build's own value, drawn as without them.</summary>
        None = DirectLines,
        StraightWithArrow = 0b10000000000000,
        ReverseDirectionsDependant = 0b100000000000000,
    }

    /// <summary>
    /// Its UseBigImages attached property doubles side offsets, pen widths and changes how
    /// guidelines are placed.
    /// </summary>
    private DiagramControl _diagramControl;

    public DiagramWiringAdorner(DiagramControl diagramControl, UIElement adorned)
        : base(adorned)
    {
        if (diagramControl == null)
            throw new ArgumentNullException(nameof(diagramControl));
        _diagramControl = diagramControl;
        if (adorned == null)
            throw new ArgumentNullException(nameof(adorned));
        // Not hit-test visible, so mouse input passes through the wires to the diagram underneath.
        base.SnapsToDevicePixels = true;
        base.IsHitTestVisible = false;
        // DataContextChanged is only subscribed while loaded; Unloaded removes it and detaches, so
        // the model's event no longer holds this adorner.
        base.Loaded += delegate
                       {
                           AttachToModel(base.DataContext);
                           base.DataContextChanged += OnDataContextChanged;
                       };
        base.Unloaded += delegate
                         {
                             base.DataContextChanged -= OnDataContextChanged;
                             DetachFromModel(base.DataContext);
                         };
    }

    /// <summary>
    /// Detach runs before attach; since detach clears _model, the order leaves _model set to the
    /// new context.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        DetachFromModel(e.OldValue);
        AttachToModel(e.NewValue);
    }

    /// <summary>
    /// A context that is not an IDiagramViewModel leaves _model null, and the posted timer check
    /// then stops any running blink timer.
    /// </summary>
    private void AttachToModel(object obj)
    {
        var asModel = obj as IDiagramViewModel;
        if (asModel != null)
            asModel.ModelChanged += OnModelChanged;
        _model = asModel;
        DispatchUpdateAdornerTimer();
    }

    private void DetachFromModel(object obj)
    {
        var asModel = obj as IDiagramViewModel;
        if (asModel != null)
            asModel.ModelChanged -= OnModelChanged;
        _model = null;
        DispatchUpdateAdornerTimer();
    }

    /// <summary>
    /// Both the blink-timer decision and the redraw are deferred, so a burst of model events costs
    /// one of each.
    /// </summary>
    private void OnModelChanged(object sender, EventArgs e)
    {
        DispatchUpdateAdornerTimer();
        DispatchInvalidate();
    }
    /// <summary>
    /// Per interconnection, thickness and dash style give at most four pens: 1 solid, 2 dotted, 2
    /// solid and 4 dotted, the last two with big images.
    /// </summary>
    readonly Dictionary<InterconnectionInfo, List<Pen>> _cachedPens = new Dictionary<InterconnectionInfo, List<Pen>>();

    private IDiagramViewModel _model;
    /// <summary>
    /// Each flag is true while its dispatcher call is queued and cleared when that call runs, so
    /// repeated requests before then are dropped.
    /// </summary>
    private bool _wasInvalidateDeffered;
    private bool _wasUpdateTimerDeffered;

    /// <summary>
    /// Runs on the dispatcher after DispatchUpdateAdornerTimer; a null model, a null root or no
    /// module with issues all stop the timer.
    /// </summary>
    private void UpdateAdornerRedrawTimerNeeded()
    {
        var model = _model;
        if (model == null)
        {
            StopAdornerRedraw();
            return;
        }

        var module = model.Root?.Module;
        if (RecursiveCommsIssuesCheck(module))
        {
            StartAdornerRedraw();
            return;
        }
        StopAdornerRedraw();
    }

    /// <summary>
    /// Depth-first search that stops at the first module reporting HasCommsIssues; null Children
    /// are treated as a leaf.
    /// </summary>
    bool RecursiveCommsIssuesCheck(IModuleControl module)
    {
        if (module == null)
            return false;
        if (module.HasCommsIssues)
            return true;
        if (module.Children != null)
        {
            foreach (var child in module.Children)
            {
                if (RecursiveCommsIssuesCheck(child))
                    return true;
            }
        }
        return false;
    }

    private void DispatchInvalidate()
    {
        // Post once only, do not allow for multiple plots from the parent
        if (!_wasInvalidateDeffered)
        {
            _wasInvalidateDeffered = true;
            this.Dispatcher.BeginInvoke(new Action(DefferInvalidateVisual));
        }
    }

    private void DefferInvalidateVisual()
    {
        // The flag is cleared before invalidating so that a change arriving during the redraw can
        // queue another one.
        _wasInvalidateDeffered = false;

        this.InvalidateVisual();
    }

    private void DefferUpdateAdornerTimer()
    {
        _wasUpdateTimerDeffered = false;
        UpdateAdornerRedrawTimerNeeded();
    }

    private void DispatchUpdateAdornerTimer()
    {
        // Post once only, do not allow for multiple runs from the model changed event
        if (!_wasUpdateTimerDeffered)
        {
            _wasUpdateTimerDeffered = true;
            this.Dispatcher.BeginInvoke(new Action(DefferUpdateAdornerTimer));
        }
    }

    DispatcherTimer _adornerRedrawTimer;
    /// <summary>
    /// Calling it while the timer exists does nothing, so the 500 ms period is never restarted;
    /// with a flip per tick, a blink cycle lasts one second.
    /// </summary>
    void StartAdornerRedraw()
    {
        if(_adornerRedrawTimer == null)
        {
            _adornerRedrawTimer = new DispatcherTimer();
            _adornerRedrawTimer.Interval = TimeSpan.FromMilliseconds(500);
            _adornerRedrawTimer.Tick += OnAdornerRedrawTimer;
            _adornerRedrawTimer.Start();
        }
    }

    /// <summary>
    /// The timer is discarded, so the next StartAdornerRedraw creates a fresh one.
    /// </summary>
    void StopAdornerRedraw()
    {
        if(_adornerRedrawTimer != null)
        {
            _adornerRedrawTimer.Stop();
            _adornerRedrawTimer.Tick -= OnAdornerRedrawTimer;
            _adornerRedrawTimer = null;
        }
    }

    /// <summary>
    /// While true, GetDiagramPen is asked for the OK pen for every wire, which makes faulty wires
    /// blink.
    /// </summary>
    bool _toggleCommsIssuesLine;

    private void OnAdornerRedrawTimer(object sender, EventArgs e)
    {
        // The redraw only runs later on the dispatcher, so it already sees the flipped flag.
        DispatchInvalidate();
        _toggleCommsIssuesLine = !_toggleCommsIssuesLine;
    }

    protected virtual void ProcessDiagram(DrawingContext drawingContext, IDiagramViewModel modelDiagram)
    {
        if (modelDiagram == null)
            return;
        ProcessNode(drawingContext, modelDiagram.Root);
    }

    /// <summary>
    /// Each module draws the wires it declares between itself and its children, then recurses, so
    /// nested groups are wired at every level.
    /// </summary>
    protected virtual void ProcessNode(DrawingContext drawingContext, IDiagramModuleViewModel model)
    {
        var wirings = model?.Module.InterconnectionInfos;
        if (wirings != null && wirings.Any())
        {
            foreach (var wire in wirings)
            {
                ProcessInterconnection(drawingContext, model, wire);
            }
        }
        if (model?.Children?.Any() == true)
            foreach (var vm in model.Children)
                ProcessNode(drawingContext, vm);
    }

    protected void ProcessInterconnection(DrawingContext drawingContext, IDiagramModuleViewModel model, InterconnectionInfo ii)
    {
        // Masked values other than the three layouts, such as DropDown | TreeMasterOnTop, fall to
        // default and draw nothing.
        switch (ii.WiringOptions & WiringOptions.DiagramType)
        {
            case WiringOptions.DirectLines: DrawInterconnectionDirectLines(drawingContext, model, ii); break;
            case WiringOptions.TreeMasterOnTop: DrawInterconnectionTreeMasterOnTop(drawingContext, model, ii); break;
            case WiringOptions.DropDown: DrawInterconnectionDropDowns(drawingContext, model, ii); break;
            default:
                break;
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Reads DataContext directly, not _model, so drawing does not depend on the deferred
        // attach having run.
        var d = this.DataContext as IDiagramViewModel;
        ProcessDiagram(drawingContext, d);
    }

    protected void DrawInterconnectionDirectLines(DrawingContext context, IDiagramModuleViewModel module, InterconnectionInfo ii)
    {
        ConnectionPair[] pairs;
        if (!FindInterconnectionChains(module, ii, out pairs))
            return;

        // A 6 px gap beside modules, 12 px with big images.
        var si = CalcSideOffset(6);
        for (int i = 0; i < pairs.Length; i++)
        {
            DrawInterconnectionDirectLine(context, ii, si, ref pairs[i]);
        }
    }

    /// <summary>
    /// Returns baseOffset, doubled with big images: 6 gives 12, 9 gives 18.
    /// </summary>
    protected int CalcSideOffset(int baseOffset = 6)
    {
        int si = baseOffset;
        if (DiagramControl.GetUseBigImages(_diagramControl))
            si *= 2;
        return si;
    }

    /// <summary>
    /// The local outPt holds the In connector's position and inPt the Out connector's; the wire
    /// starts at the Out connector and ends at the In connector.
    /// </summary>
    protected void DrawInterconnectionDirectLine(DrawingContext context, InterconnectionInfo ii, int offset, ref ConnectionPair ic)
    {
        var incon = ic.In;
        var outcon = ic.Out;
        if (incon == null || outcon == null) return;

        // Faulty pairs get the thick dotted pen only while the blink flag is off.
        var p = GetDiagramPen(ii, _toggleCommsIssuesLine || ic.ConnectionOk);
        var brush = p.Brush;
        var r = p.Thickness;
        // One guideline set collects the snapped X and Y of every point of this wire and is pushed
        // around the drawing calls.
        var gsOffs = new GuidelineSet();
        var outPt = incon.GetOffsetToVisual(this);
        outPt = SnapToDevicePixels(outPt, gsOffs);
        var inPt = outcon.GetOffsetToVisual(this);
        inPt = SnapToDevicePixels(inPt, gsOffs);
        // Both ends get a dot whose radius equals the pen thickness.
        context.DrawEllipse(brush, p, outPt, r, r);
        context.DrawEllipse(brush, p, inPt, r, r);
        // Forward case: the In connector lies to the right of the Out connector. Rows within 1 px
        // of each other get a single straight line.
        if (outPt.X > inPt.X)
        {
            if (Math.Abs(outPt.Y - inPt.Y) < 1)
            {
                context.PushGuidelineSet(gsOffs);
                context.DrawLine(p, inPt, outPt);
                context.Pop();
                return;
            }

            // Otherwise three segments: across to offset px left of the In module's left edge,
            // down or up to the In row, then into the In connector.
            StreamGeometry geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                var inView = outcon.ModuleView;
                var ptIn = inView.TransformToVisual(this, new Point(inView.ModuleSize.Width, 0));
                var ptOut = incon.ModuleView.TransformToVisual(this, new Point(0, 0));
                var rightDropX = SnapToDevicePixels(new Point(ptOut.X - offset, 0), gsOffs).X;
                ctx.BeginFigure(inPt, false, false);
                ctx.LineTo(new Point(rightDropX, inPt.Y), true, true);
                ctx.LineTo(new Point(rightDropX, outPt.Y), true, true);
                ctx.LineTo(outPt, true, true);
            }
            context.PushGuidelineSet(gsOffs);
            context.DrawGeometry(null, p, geo);
            context.Pop();
            return;
        }
        // Backward case: from the In connector left of its module, down to below both modules,
        // across to the right of the Out module, up to the Out row and into it. Example: module
        // bottoms at 100 and 120 with offset 6 give 106 and 126, so the bottom run uses 126.
        StreamGeometry geo2 = new StreamGeometry();
        using (var ctx2 = geo2.Open())
        {
            var outView = outcon.ModuleView;
            var outPtout = (Point)outView.ModuleSize;
            outPtout.Offset(offset, offset);
            outPtout = outView.TransformToVisual(this, outPtout);
            outPtout = SnapToDevicePixels(outPtout, gsOffs);
            var inView = incon.ModuleView;
            var inPtout = inView.TransformToVisual(this, new Point(-offset, inView.ModuleSize.Height + offset));
            inPtout = SnapToDevicePixels(inPtout, gsOffs);
            var botY = Math.Max(inPtout.Y, outPtout.Y);
            ctx2.BeginFigure(outPt, false, false);
            ctx2.LineTo(new Point(inPtout.X, outPt.Y), true, true);
            ctx2.LineTo(new Point(inPtout.X, botY), true, true);
            ctx2.LineTo(new Point(outPtout.X, botY), true, true);
            ctx2.LineTo(new Point(outPtout.X, inPt.Y), true, true);
            ctx2.LineTo(inPt, true, true);
        }
        context.PushGuidelineSet(gsOffs);
        context.DrawGeometry(null, p, geo2);
        context.Pop();
    }

    /// <summary>
    /// All drop-down wires share one bottom line: the lowest bottom edge among the modules in the
    /// pairs. Distinct transforms each module view once; cleared pairs are filtered out.
    /// </summary>
    protected void DrawInterconnectionDropDowns(DrawingContext context, IDiagramModuleViewModel module, InterconnectionInfo ii)
    {
        ConnectionPair[] pairs;
        if (!FindInterconnectionChains(module, ii, out pairs))
            return;

        var farLeftPins = from ic in pairs where ic.In != null select ic.In.ModuleView;
        var farRightPins = from ic in pairs where ic.Out != null select ic.Out.ModuleView;
        var bottomY = (from view in farLeftPins.Concat(farRightPins)
                       .Distinct()
                       let ps = view.TransformToVisual(this, (Point)view.ModuleSize)
                       select ps.Y).Max();
        var si = CalcSideOffset(6);
        for (int i = 0; i < pairs.Length; i++)
        {
            DrawInterconnectionDropDown(context, ii, bottomY, si, ref pairs[i]);
        }
    }

    /// <summary>
    /// Route: from the Out connector right to offSide past its module, down to the shared bottom
    /// line, left to offSide before the In module, up to the In row and into it.
    /// </summary>
    protected void DrawInterconnectionDropDown(DrawingContext context, InterconnectionInfo ii, double offBottom, int offSide, ref ConnectionPair ic)
    {
        var incon = ic.In;
        var outcon = ic.Out;
        if (incon == null || outcon == null) return;

        var gsOffs = new GuidelineSet();
        var outPt = incon.GetOffsetToVisual(this);
        outPt = SnapToDevicePixels(outPt, gsOffs);
        var inPt = outcon.GetOffsetToVisual(this);
        inPt = SnapToDevicePixels(inPt, gsOffs);
        var p = GetDiagramPen(ii, _toggleCommsIssuesLine || ic.ConnectionOk);
        var brush = p.Brush;
        var r = p.Thickness;
        context.DrawEllipse(brush, p, outPt, r, r);
        context.DrawEllipse(brush, p, inPt, r, r);
        StreamGeometry geo = new StreamGeometry();
        using (var ctx = geo.Open())
        {
            var inView = outcon.ModuleView;
            var rightDropX = inView.TransformToVisual(this, new Point(inView.ModuleSize.Width + offSide, 0));
            rightDropX = SnapToDevicePixels(rightDropX, gsOffs);
            var outView = incon.ModuleView;
            var leftDropX = outView.TransformToVisual(this, new Point(-offSide, 0));
            leftDropX = SnapToDevicePixels(leftDropX, gsOffs);
            // A backward wire, such as one closing a loop, runs offSide lower: with offBottom 200
            // and offSide 6 it uses 206, keeping it off the forward wires' line.
            var oy = SnapToDevicePixels(new Point(0, outPt.X > inPt.X ? offBottom : offBottom + offSide), gsOffs).Y;
            ctx.BeginFigure(inPt, false, false);
            ctx.LineTo(new Point(rightDropX.X, inPt.Y), true, true);
            ctx.LineTo(new Point(rightDropX.X, oy), true, true);
            ctx.LineTo(new Point(leftDropX.X, oy), true, true);
            ctx.LineTo(new Point(leftDropX.X, outPt.Y), true, true);
            ctx.LineTo(outPt, true, true);
        }
        context.PushGuidelineSet(gsOffs);
        context.DrawGeometry(null, p, geo);
        context.Pop();
    }

    /// <summary>
    /// Tree wires always use the OK pen, so they neither blink nor turn dotted, and leave 9 px (18
    /// px with big images) below the parent.
    /// </summary>
    protected void DrawInterconnectionTreeMasterOnTop(DrawingContext context, IDiagramModuleViewModel module, InterconnectionInfo ii)
    {
        ConnectionTree[] trees;
        if (!FindInterconnectionTree(module, ii, out trees))
            return;

        var si = CalcSideOffset(9);
        foreach (var tree in trees)
        {
            var p = GetDiagramPen(ii, true);
            var brush = p.Brush;
            var r = p.Thickness;

            var gsOffs = new GuidelineSet();
            var outPt = tree.Out.GetOffsetToVisual(this);
            outPt = SnapToDevicePixels(outPt, gsOffs);
            context.DrawEllipse(brush, p, outPt, r, r);
            var outView = tree.Out.ModuleView;
            // The parent's bottom-right corner, used only to keep the bus below the parent module.
            var outPtout = outView.TransformToVisual(this, new Point(outView.ModuleSize.Width, outView.ModuleSize.Height));
            var minY = Double.MaxValue;
            var aveX = 0d;
            // FindInterconnectionTree never returns an empty Ins, so the average below never
            // divides by zero.
            var count = tree.Ins.Length;
            var pts = new Point[count];
            for (int i = 0; i < count; i++)
            {
                var inPt = tree.Ins[i].GetOffsetToVisual(this);
                inPt = SnapToDevicePixels(inPt, gsOffs);
                context.DrawEllipse(brush, p, inPt, r, r);
                if (inPt.Y < minY) minY = inPt.Y;
                aveX += inPt.X;
                pts[i] = inPt;

            }
            aveX /= count;
            // The bus sits midway between the output and the highest input, but at least si below
            // the parent: outPt.Y 50, minY 150, bottom 80 and si 9 give max(100, 89) = 100.
            var virtualY = Math.Max((outPt.Y + minY) / 2, outPtout.Y + si);
            var av = SnapToDevicePixels(new Point(aveX, virtualY), gsOffs);
            virtualY = av.Y;

            StreamGeometry geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                ctx.BeginFigure(outPt, false, false);
                if (count == 1)
                {
                    // With one input the wire goes across then down; equal X values would leave a
                    // zero-length leg, so a single vertical line is drawn instead.
                    if (pts[0].X == outPt.X)
                    {
                        ctx.LineTo(pts[0], true, true); // can't make vertical first then horizonatal!
                    }
                    else
                    {
                        ctx.LineTo(new Point(pts[0].X, outPt.Y), true, true);
                        ctx.LineTo(pts[0], true, true);
                    }
                }
                else
                {
                    // Several inputs: a trunk down to the bus, a horizontal bus spanning the
                    // leftmost to rightmost input, then a separate drop figure from the bus to
                    // each input.
                    ctx.LineTo(new Point(outPt.X, virtualY), true, true);

                    var xs = from pt in pts select pt.X;
                    ctx.BeginFigure(new Point(xs.Min(), virtualY), false, false);
                    ctx.LineTo(new Point(xs.Max(), virtualY), true, true);

                    // draw the output lines
                    for (int i = 0; i < count; i++)
                    {
                        ctx.BeginFigure(new Point(pts[i].X, virtualY), false, false);
                        ctx.LineTo(pts[i], true, true);
                    }
                }
            }
            context.PushGuidelineSet(gsOffs);
            context.DrawGeometry(null, p, geo);
            context.Pop();
        }
    }
    /// <summary>
    /// Thickness starts at 1, doubles with big images and doubles again for a faulty connection,
    /// which is also dotted; big images plus a fault give 4. A matching cached pen for this
    /// interconnection is reused, else one is created and cached.
    /// </summary>
    private Pen GetDiagramPen(InterconnectionInfo key, bool connectionOK)
    {
        List<Pen> pens = null;
        if (!_cachedPens.ContainsKey(key))
            _cachedPens[key] = pens = new List<Pen>();
        else
            pens = _cachedPens[key];
        var penSize = 1.0;
        if (DiagramControl.GetUseBigImages(_diagramControl))
            penSize *= 2;
        if (!connectionOK)
            penSize *= 2;
        var penStyle = DashStyles.Solid;
        if (!connectionOK)
            penStyle = DashStyles.Dot;
        var pen = pens.FirstOrDefault(p => p.Thickness == penSize && p.DashStyle == penStyle);
        if (pen == null)
        {
            pen = new Pen(new SolidColorBrush(key.WireColor), penSize);
            pen.DashStyle = penStyle;
            pens.Add(pen);
        }
        return pen;
    }

    /// <summary>
    /// Round-trips the point through screen coordinates, then shifts it by half of
    /// DPIScalingHelper.ScaleToDevicePixels on both axes and records the result as X and Y
    /// guidelines.
    /// </summary>
    Point SnapToDevicePixels(Point point, GuidelineSet guidelines)
    {
        point = PointToScreen(point);
        point = PointFromScreen(point);
        double d = DPIScalingHelper.ScaleToDevicePixels / 2;
        point.Offset(d, d);
        AddSnapLine(guidelines.GuidelinesX, point.X);
        AddSnapLine(guidelines.GuidelinesY, point.Y);
        return point;
    }

    void AddSnapLine(DoubleCollection collection, double value)
    {
        // Without big images the guideline lies another half step beyond the point; with big
        // images it sits on the point itself.
        var v = DiagramControl.GetUseBigImages(_diagramControl) ? value : value + (DPIScalingHelper.ScaleToDevicePixels / 2);

        // Check for duplicates and don't add if found
        if (collection.Any(d => Math.Abs(d - v) < 0.01))
            return;

        collection.Add(v);
    }

    /// <summary>
    /// Counts as OK when either connector's module view-model cannot be resolved; otherwise neither
    /// port, looked up by connector Index, may report comms issues.
    /// </summary>
    protected static bool IsConnectionOK(DiagramConnector inCon, DiagramConnector outCon)
    {
        var inModule = (inCon?.ModuleView as FrameworkElement)?.DataContext as IDiagramModuleViewModel;
        var outModule = (outCon?.ModuleView as FrameworkElement)?.DataContext as IDiagramModuleViewModel;
        return inModule == null || outModule == null || (!inModule.Module.HasCommsIssuesOnPort(inCon.Index) && !outModule.Module.HasCommsIssuesOnPort(outCon.Index));
    }

    /// <summary>
    /// Wraps one item as a sequence so the parent module can be placed ahead of its children.
    /// </summary>
    static IEnumerable<T> ItemAsEnumerable<T>(T t)
    {
        yield return t;
    }

    /// <summary>
    /// Fails unless the parent and at least one child carry a matching pin. One pair is built per
    /// module, parent first and then children, holding that module's own Out and In; modules with
    /// neither are left out, and fewer than two pairs fail.
    /// </summary>
    protected virtual bool FindInterconnectionChains(IDiagramModuleViewModel module, InterconnectionInfo ii, out ConnectionPair[] connectionPairs)
    {
        connectionPairs = null;
        var outName = ii.OutPinName;
        var inName = ii.InPinName;
        if (module.View.Connectors?.Any(c => c.Name == inName || c.Name == outName) != true)
            return false;
        if (module.Children?.Any(m => m.View.Connectors?.Any(c => c.Name == inName || c.Name == outName) == true) != true)
            return false;

        connectionPairs = (from ch in ItemAsEnumerable(module).Concat(module.Children)
                           let a = new { mChild = ch, inCon = ch.View.Connectors?.FirstOrDefault(c => c.Name == inName) }
                           let b = new { a, outCon = a.mChild.View.Connectors?.FirstOrDefault(c => c.Name == outName) }
                           where (b.a.inCon != null || b.outCon != null)
                           select new ConnectionPair(b.outCon, b.a.inCon, (ii.WiringOptions & WiringOptions.SupportsDiagnostics) != WiringOptions.SupportsDiagnostics || IsConnectionOK(b.a.inCon, b.outCon))
            ).ToArray();
        if (connectionPairs.Length < 2)
            return false;
        // Move all the connectors along one spot
        var firstDin = connectionPairs[0].In;
        bool firstDinConOk = connectionPairs[0].ConnectionOk;
        // Shifting gives pair i the next module's In and its status. With parent P and children A,
        // B: P to A, A to B, then B back to P when closing, otherwise nothing.
        for (int i = 1; i < connectionPairs.Length; i++)
        {
            connectionPairs[i - 1].In = connectionPairs[i].In;
            connectionPairs[i - 1].ConnectionOk = connectionPairs[i].ConnectionOk;
        }
        // Turn back on the DOUT if loop closing is required
        if (ii.WiringOptions.HasFlag(WiringOptions.CloseDiagram))
        {
            connectionPairs[connectionPairs.Length - 1].In = firstDin;
            connectionPairs[connectionPairs.Length - 1].ConnectionOk = firstDinConOk;
        }
        else
        {
            // Clearing both connectors makes the drawing methods skip this last pair.
            connectionPairs[connectionPairs.Length - 1].In = null;
            connectionPairs[connectionPairs.Length - 1].Out = null;
        }
        return true;
    }

    /// <summary>
    /// Outputs are all parent connectors named OutPinName; inputs are the first InPinName connector
    /// of each child, children without one being skipped.
    /// </summary>
    private bool FindInterconnectionTree(IDiagramModuleViewModel module, InterconnectionInfo ii, out ConnectionTree[] connectionTree)
    {
        var outName = ii.OutPinName;
        var inName = ii.InPinName;
        var outs = module.View.Connectors?.Where(c => c.Name == outName).ToArray();
        if (outs == null || outs.Length < 1)
        {
            connectionTree = null;
            return false;
        }
        var ins = module.Children?.Select(ch => new { mChild = ch, con = ch.View.Connectors?.FirstOrDefault(c => c.Name == inName) }).Where(a => a.con != null).Select(a => a.con).ToArray();
        if (ins == null || ins.Length < 1)
        {
            connectionTree = null;
            return false;
        }

        // One output, or fewer outputs than inputs, gives one tree from the first output to every
        // input; otherwise output i feeds input i alone and extra outputs go unused. Three outputs
        // and two inputs give two trees; two outputs and three inputs give one.
        if (outs.Length == 1 || outs.Length < ins.Length)
        {
            connectionTree = new[] { new ConnectionTree(outs[0], ins) };
        }
        else
        {
            connectionTree = new ConnectionTree[ins.Length];
            for (int i = 0; i < ins.Length; i++)
            {
                connectionTree[i] = new ConnectionTree(outs[i], new DiagramConnector[] { ins[i] });
            }
        }
        return true;
    }
}
