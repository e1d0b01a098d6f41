/*
 * Abstract base for one cell of a ladder network view. It turns the model's grid position and span
 * into pixel bounds and draws the cell into three visuals hosted by the owning network view:
 * element, error/warning overlay and drag overlay. It also keeps the lists of input and output
 * connection points that link cells into a graph. Derived views supply the drawing, value
 * providers and width rules through the virtual Core, Create and Calculate methods. While the
 * network is both debugging and visible, the cell creates value providers, subscribes them through
 * CancelableOperation.ExecuteInThread and funnels runtime changes into one dispatched redraw;
 * leaving that state releases them. Layout resets a cell with GetInvalidated, recomputes height
 * and width, then calls ReDraw; Dispose undoes what the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Themes;
using Jalvador.LadderEditorCore.Models;
using Jalvador.SharedLibrary;
using Jalvador.LadderEditorCore.Views;
using System.Windows.Controls.Primitives;

namespace Jalvador.LadderEditorCore
{
  /// <summary>
  /// Instances are created per cell model and must be disposed so they stop listening to the
  /// network view and the model and remove their visuals.
  /// </summary>
  internal abstract class CellView : View, ICellView, IDisposable
  {
    /// <summary>
    /// Records whether Subscribe ran without a matching Unsubscribe; both methods return early on
    /// the wrong state, so repeated calls do nothing extra.
    /// </summary>
    private bool _subscribed;
    /// <summary>
    /// Incremented by every Subscribe and every Unsubscribe; subscription work captures the value
    /// it started with and does nothing if the counter has moved on before it gets the lock.
    /// </summary>
    private int _subscriptionGeneration;
    /// <summary>
    /// Providers for the power state on the cell's right, left and vertical connection, assigned by
    /// the Create*ValueProvider helpers only when the host returns a provider.
    /// </summary>
    protected IProcessVariable _rightValue;
    protected IProcessVariable _leftValue;
    protected IProcessVariable _vertValue;
    /// <summary>
    /// All providers of the current subscription; the list also serves as the lock that keeps
    /// subscription work and Unsubscribe from touching it at the same time.
    /// </summary>
    protected List<IProcessVariable> _valueProviders = new List<IProcessVariable>();

    public const double DEFAULT_CELL_WIDTH = 100;
    /// <summary>
    /// Not const: the constructor rewrites it to 70 when FontSize exceeds 17 and to 50 otherwise,
    /// but _preferredSize reads it in its field initializer, which runs before that rewrite, so a
    /// change shows up only in cells built afterward.
    /// </summary>
    public static double DEFAULT_CELL_HEIGHT = 50;
    public const double DEFAULT_RAIL_WIDTH = 10;
    public const int DEFAULT_EXTEND_AREA = 5;

    public ThemePalette Palette { get { return _palette; } }
    public Cell Model { get; }
    /// <summary>
    /// Falls back to Arial when the shared settings give no font family name.
    /// </summary>
    public string TypeFaceName { get; } = string.IsNullOrEmpty(SharedLib_SettingsProxy.Default.FontFamilyName)
      ? "Arial"
      : SharedLib_SettingsProxy.Default.FontFamilyName;
    /// <summary>
    /// Uses 11 when the shared settings leave the font size unset; a size above 17 switches
    /// DEFAULT_CELL_HEIGHT to the taller value.
    /// </summary>
    public double FontSize { get; set; } = SharedLib_SettingsProxy.Default.FontSize ?? 11;
    public IProgramElement ProgramElement { get { return Model; } }


    /// <summary>
    /// Element content, overlay for error/warning marks plus derived overlay content, and drag
    /// overlay; CreateAndAddVisualElements registers them with the network view and Dispose removes
    /// them.
    /// </summary>
    protected NetworkView.CustomVisual _elementDrawingVisual;
    protected NetworkView.CustomVisual _overlayDrawingVisual;
    protected NetworkView.CustomVisual _overlayDragDrawingVisual;
    /// <summary>
    /// Logical coordinates and spans live on the model; these properties read and write it
    /// directly, so setting them changes the Cell and not the cached pixel bounds.
    /// </summary>
    public int LogicalColumn
    {
      get { return Model.Column; }
      set { Model.Column = value; }
    }
    public int LogicalRow
    {
      get { return Model.Row; }
      set { Model.Row = value; }
    }
    public int LogicalHeight
    {
      get { return Model.Height; }
      set { Model.Height = value; }
    }
    public int LogicalWidth
    {
      get { return Model.Width; }
      set { Model.Width = value; }
    }


    public const string REPLACE_TEXT = "Replace";
    private CustomGlyph _glyphMeasuresReplace;
    private ThemePalette _palette;

    /// <summary>
    /// Both look up the displayed Text through the host and give null when any link in the chain is
    /// missing; an empty model text is looked up as the placeholder "???".
    /// </summary>
    public string Comment { get { return _networkView?.ProgramView?.Editor?.Host?.GetVariableComment(Text); } }
    public string Binding { get { return _networkView?.ProgramView?.Editor?.Host?.GetVariableBinding(Text); } }
    public virtual string Text { get { return string.IsNullOrEmpty(Model.Text) ? "???" : Model.Text; } }



    /// <summary>
    /// Maps the cell's top-left corner from the element visual's coordinate space into the
    /// coordinate space of other.
    /// </summary>
    public Point VisualCoordinates(Visual other)
    {
      // Get the left top coordinate of cellview in its context
      var origin = new Point(Left, Top);
      // Then get the coordinate of this point in the target visual context
      return _elementDrawingVisual.TransformToVisual(other).Transform(origin);
    }

    /// <summary>
    /// Built from the network's order and the visual (not logical) row and column, so it follows
    /// the on-screen layout.
    /// </summary>
    public NavigationPosition NavigationPosition
    {
      get
      {
        return new NavigationPosition(NetworkView.Network.Order, VisualRow, VisualColumn);
      }
    }

    /// <summary>
    /// Setting the column recomputes the horizontal bounds: left = rail width + (column - 1) * cell
    /// width, right = left + VisualWidth * cell width. With the default 100-wide cell, column 3 and
    /// width 2 give left 210 and right 410; column 1 starts right after the 10-pixel rail.
    /// </summary>
    int _visualColumn = -1;
    public int VisualColumn
    {
      get { return _visualColumn; }
      set
      {
        _visualColumn = value;
        _left = DEFAULT_RAIL_WIDTH + (_visualColumn - 1) * GetPreferredSize().Width;
        _right = _left + VisualWidth * GetPreferredSize().Width;
      }
    }

    /// <summary>
    /// Vertical bounds follow the same rule without a rail offset: row 2 with height 1 and a
    /// 50-high cell gives top 100 and bottom 150.
    /// </summary>
    int _visualRow = 0;
    public int VisualRow
    {
      get { return _visualRow; }
      set
      {
        _visualRow = value;
        _top = _visualRow * GetPreferredSize().Height;
        _bottom = _top + VisualHeight * GetPreferredSize().Height;
      }
    }

    /// <summary>
    /// Top, Left, Bottom and Right are cached pixel bounds written only by the four Visual*
    /// setters, so after a change of preferred size those setters have to run again.
    /// </summary>
    double _top = 0;
    public double Top
    {
      get { return _top; }
    }

    double _left = 0;
    public double Left
    {
      get { return _left; }
    }

    double _bottom = 0;
    public double Bottom
    {
      get { return _bottom; }
    }

    double _right = 0;
    public double Right
    {
      get { return _right; }
    }

    /// <summary>
    /// Setting the span moves only the far edge from the current Left; VisualColumn also recomputes
    /// Right with the current span, so either setter order leaves Left and Right consistent.
    /// </summary>
    int _visualWidth = 0;
    public int VisualWidth
    {
      get { return _visualWidth; }
      set
      {
        _visualWidth = value;
        _right = _left + _visualWidth * GetPreferredSize().Width;
      }
    }

    int _visualHeight = 0;
    public int VisualHeight
    {
      get { return _visualHeight; }
      set
      {
        _visualHeight = value;
        _bottom = _top + VisualHeight * GetPreferredSize().Height;
      }
    }

    /// <summary>
    /// Number of extra columns drawn as horizontal wire beside the cell; stored on the model and
    /// written only when the value changes.
    /// </summary>
    public int PaddingLeft
    {
      get { return Model.PaddingLeft; }
      set
      {
        if (Model.PaddingLeft != value)
          Model.PaddingLeft = value;
      }
    }

    public int PaddingRight
    {
      get
      {
        return Model.PaddingRight;
      }
      set
      {
        if (Model.PaddingRight != value)
          Model.PaddingRight = value;
      }
    }

    /// <summary>
    /// Line views created by InsertHLines to fill the left and right padding columns; this cell
    /// disposes them whenever it rebuilds or resets them.
    /// </summary>
    List<CellView> _paddingLeftHLines = new List<CellView>();
    List<CellView> _paddingRightHLines = new List<CellView>();
    internal IEnumerable<CellView> PaddingLeftHLines { get { return _paddingLeftHLines; } }
    internal IEnumerable<CellView> PaddingRightHLines { get { return _paddingRightHLines; } }


    internal string Id { get; }
    /// <summary>
    /// Read through the virtual GetPreferredSize; the width 100 matches DEFAULT_CELL_WIDTH.
    /// </summary>
    private Size _preferredSize = new Size(100, DEFAULT_CELL_HEIGHT);

    public virtual Brush BrushExcited => _palette?.BrushExcited;
    /// <summary>
    /// Default to true here; derived views override them with their own answer.
    /// </summary>
    internal virtual bool HasPreviousElements { get; } = true;
    internal virtual bool HasNextElements { get; } = true;
    public virtual HorizontalAlignment Alignment { get; }
    public virtual AddElementMask ElementMaskValue { get { return AddElementMask.Contact; } }
    /// <summary>
    /// True only when the program view is reachable and reports itself editable; a missing network
    /// or program view counts as not editable.
    /// </summary>
    public virtual bool IsEditable { get { return _networkView?.ProgramView?.IsEditable == true; } }
    public bool IsDebugging { get { return _networkView?.IsDebugging ?? false; } }
    public bool ShowValueInText { get { return _networkView?.ShowValueInText ?? false; } }

    public bool ShowComments
    {
      get
      {
        return _showComments;
      }
      set
      {
        if (_showComments != value)
          _showComments = value;
      }
    }
    public bool ShowBinding
    {
      get
      {
        return _showBinding;
      }
      set
      {
        if (_showBinding != value)
          _showBinding = value;
      }
    }

    /// <summary>
    /// Each hover flag raises PropertyChanged only on an actual change; MouseOver sets IsMouseOver,
    /// and DragOver reads the replace and add-element flags to choose the drop effect.
    /// </summary>
    internal bool IsMouseOver
    {
      get { return _isMouseOver; }
      set
      {
        if (_isMouseOver != value)
        {
          _isMouseOver = value;
          NotifyPropertyChanged(nameof(IsMouseOver));
        }
      }
    }
    internal bool IsMouseOverVariable
    {
      get { return _isMouseOverVariable; }
      set
      {
        if (_isMouseOverVariable != value)
        {
          _isMouseOverVariable = value;
          NotifyPropertyChanged(nameof(IsMouseOverVariable));
        }
      }
    }
    internal bool IsMouseOverAddElement
    {
      get { return _isMouseOverAddElement; }
      set
      {
        if (_isMouseOverAddElement != value)
        {
          _isMouseOverAddElement = value;
          NotifyPropertyChanged(nameof(IsMouseOverAddElement));
        }
      }
    }
    internal bool IsMouseOverComment
    {
      get { return _isMouseComment; }
      set
      {
        if (_isMouseComment != value)
        {
          // The stored flag is masked by ShowComments, so it can be true only while comments are
          // shown; the binding flag below is masked the same way by ShowBinding.
          _isMouseComment = value && ShowComments;
          NotifyPropertyChanged(nameof(IsMouseOverComment));
        }
      }
    }
    internal bool IsMouseOverBinding
    {
      get { return _isMouseBinding; }
      set
      {
        if (_isMouseBinding != value)
        {
          _isMouseBinding = value && ShowBinding;
          NotifyPropertyChanged(nameof(IsMouseOverBinding));
        }
      }
    }
    internal bool IsMouseOverReplace
    {
      get { return _isMouseOverReplace; }
      set
      {
        if (_isMouseOverReplace != value)
        {
          _isMouseOverReplace = value;
          NotifyPropertyChanged(nameof(IsMouseOverReplace));
        }
      }
    }


    /// <summary>
    /// Diagnostic label made of logical row/column, visual row/column and the runtime type, e.g.
    /// "2/3 2/4 " followed by the type name.
    /// </summary>
    public string Name
    {
      get
      {
        return $"{LogicalRow}/{LogicalColumn} {VisualRow}/{VisualColumn} {GetType().ToString()}";
      }
    }

    #region Construction/Disposal

    /// <summary>
    /// Order matters: the model must be set before VisualWidth and VisualHeight read its spans, and
    /// the visuals must exist before CreateAndAddVisualElements. The Visual* setters call the
    /// virtual GetPreferredSize, so a derived override runs before the derived constructor body.
    /// </summary>
    public CellView(Cell model, NetworkView networkTopologyView)
      : base(networkTopologyView)
    {
      _elementDrawingVisual = new NetworkView.CustomVisual(this);
      _overlayDrawingVisual = new NetworkView.CustomVisual(this);
      _overlayDragDrawingVisual = new NetworkView.CustomVisual(this);
      _palette = networkTopologyView.Palette;
      Model = model;
      // Column 0 puts Left one cell width left of the rail (-90 with the default size) until
      // layout assigns the real column.
      VisualColumn = 0;
      VisualRow = 0;
      VisualWidth = Model.Width;
      VisualHeight = Model.Height;
      CreateAndAddVisualElements();
      Model.PropertyChanged += Model_PropertyChanged;
      EditText += OnCellEditText;
      networkTopologyView.PropertyChanged += OnNetworkPropertyChanged;
      networkTopologyView.IsVisibleChanged += OnNetworkVisibilityChanged;
      _glyphMeasuresReplace = new CustomGlyph(REPLACE_TEXT, FontSize, TypeFaceName);
      if (FontSize > 17)
      {
        DEFAULT_CELL_HEIGHT = 70;
      }
      else
      {
        DEFAULT_CELL_HEIGHT = 50;
      }
      // A cell created while its network is already debugging and visible starts fetching runtime
      // values at once; otherwise the network event handlers start it later.
      if (_networkView.IsDebugging && _networkView.IsVisible)
      {
        Subscribe();
      }
    }
    /// <summary>
    /// Same as the main constructor, plus an Id fixed for the view's lifetime.
    /// </summary>
    public CellView(Cell model, NetworkView networkTopologyView, string id)
      : this(model, networkTopologyView)
    {
      Id = id;
    }

    private void Subscribe()
    {
      // Already subscribed: a second call must not create another set of providers.
      if (_subscribed) return;
      // Derived views fill the shared list here, on the calling thread, before any subscription
      // work starts.
      CreateValueProviders(_valueProviders);
      // Captured so the work can tell whether an Unsubscribe or a later Subscribe happened before
      // it got the lock.
      int generation = ++_subscriptionGeneration;

      // The per-provider Subscribe calls and the handler attachment run inside work started
      // through CancelableOperation.ExecuteInThread, under the list lock and only after the
      // generation check.
      CancelableOperation.ExecuteInThread(oc =>
      {
        lock (_valueProviders)
        {
          if (generation != _subscriptionGeneration) return;
          foreach (var vp in _valueProviders)
          {
            vp.Subscribe(oc);
            vp.RuntimeValueChanged += OnRuntimeValueChanged;
          }
        }
      }, new SimpleCommunicationsContext(), 500);
      // The flag is set here without waiting on the thread work; a worker that runs after
      // Unsubscribe sees a newer generation and subscribes nothing.
      _subscribed = true;
      // Queues one redraw right away so the cell reflects debug mode before the first value change
      // arrives.
      OnRuntimeValueChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Set while a redraw is queued on the dispatcher, so a burst of value changes produces a
    /// single UpdateRuntimeValues call.
    /// </summary>
    bool _updateDispatched = false;
    private void OnRuntimeValueChanged(object sender, EventArgs e)
    {
      if (_updateDispatched) return;
      _updateDispatched = true;
      // BeginInvoke returns without waiting; the flag is cleared on the dispatcher after the
      // update, so a later change queues a new redraw.
      _networkView.Dispatcher.BeginInvoke((Action)(() =>
      {
        UpdateRuntimeValues();
        _updateDispatched = false;
      }));
    }

    /// <summary>
    /// Bumping the generation under the lock stops any subscription work that has not yet run; each
    /// provider is handed back to the host, detached and unsubscribed, and the list is emptied so
    /// the next Subscribe creates fresh ones.
    /// </summary>
    private void Unsubscribe()
    {
      if (!_subscribed) return;
      lock (_valueProviders)
      {
        _subscriptionGeneration++;
        foreach (var vp in _valueProviders)
        {
          _networkView.ProgramView.Editor.Host.ReleaseValueProvider(vp);
          vp.RuntimeValueChanged -= OnRuntimeValueChanged;
          vp.Unsubscribe();
        }
        _valueProviders.Clear();
      }
      _subscribed = false;
    }

    /// <summary>
    /// The base asks the whole network view to redraw; overrides can read their providers before
    /// doing the same.
    /// </summary>
    protected virtual void UpdateRuntimeValues()
    {
      _networkView.RequestRedraw();
    }

    /// <summary>
    /// Derived views add their providers to the list, for example through the Create*ValueProvider
    /// helpers; the base adds none, so a plain cell subscribes to nothing.
    /// </summary>
    protected virtual void CreateValueProviders(IList<IProcessVariable> valueProviders)
    {
    }

    /// <summary>
    /// Column 0 sits on the left rail, so its input is a constant "true" provider; other columns
    /// read the state named from program, 1-based network number, "L", column and row, e.g. program
    /// Main, network order 0, column 2, row 1 gives "Main/NW1-L2_1". A null provider is skipped and
    /// leaves _leftValue unchanged.
    /// </summary>
    protected virtual void CreateLeftValueProvider(IList<IProcessVariable> valueProviders, IProgramElement element)
    {
      // if we want to display the running state of this element then we need the programs already in debug mode. 
      int leftCol = element.Column;
      if (leftCol == 0)
      {
        var vp = _networkView.ProgramView.Editor.Host.CreateConstValueProvider("true");
        if (vp != null)
          valueProviders.Add(_leftValue = vp);
      }
      else
      {
        string leftStateElementName = $"{_networkView.ProgramView.Program.Name}/NW{_networkView.Network.Order + 1}-L{leftCol}_{element.Row}";
        var vp = _networkView.ProgramView.Editor.Host.CreateStateValueProvider(leftStateElementName);
        if (vp != null)
          valueProviders.Add(_leftValue = vp);
      }
    }

    /// <summary>
    /// Right-side state uses the same naming with "R", e.g. "Main/NW1-R2_1", and has no rail
    /// special case.
    /// </summary>
    protected virtual void CreateRightValueProvider(IList<IProcessVariable> valueProviders, IProgramElement element)
    {
      string stateElementName = $"{_networkView.ProgramView.Program.Name}/NW{_networkView.Network.Order + 1}-R{element.Column}_{element.Row}";
      var vp = _networkView.ProgramView.Editor.Host.CreateStateValueProvider(stateElementName);
      if (vp != null)
        valueProviders.Add(_rightValue = vp);
    }

    /// <summary>
    /// Vertical state uses "V" in the same pattern, e.g. "Main/NW1-V2_1".
    /// </summary>
    protected virtual void CreateVerticalValueProvider(IList<IProcessVariable> valueProviders, IProgramElement element)
    {
      string stateElementName = $"{_networkView.ProgramView.Program.Name}/NW{_networkView.Network.Order + 1}-V{element.Column}_{element.Row}";
      var vp = _networkView.ProgramView.Editor.Host.CreateStateValueProvider(stateElementName);
      if (vp != null)
        valueProviders.Add(_vertValue = vp);
    }

    /// <summary>
    /// Visibility can toggle several times before the dispatcher runs; only one check is queued,
    /// and it reads IsDebugging and IsVisible when it runs, so the latest state decides.
    /// </summary>
    bool _handleVisibilityChangeDispatched = false;
    private void OnNetworkVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (_handleVisibilityChangeDispatched)
        return;
      _handleVisibilityChangeDispatched = true;
      _networkView.Dispatcher.BeginInvoke((Action)(() =>
      {
        if (_networkView.IsDebugging && _networkView.IsVisible)
          Subscribe();
        else
          Unsubscribe();
        _handleVisibilityChangeDispatched = false;
      }));
    }

    /// <summary>
    /// nameof(_networkView.IsDebugging) evaluates to "IsDebugging"; unlike the visibility path,
    /// this one subscribes or unsubscribes synchronously inside the event.
    /// </summary>
    private void OnNetworkPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(_networkView.IsDebugging))
      {
        if (_networkView.IsDebugging && _networkView.IsVisible)
          Subscribe();
        else
          Unsubscribe();
      }
    }


    #endregion Construction/Disposal


    #region EVENTS

    /// <summary>
    /// Raised through the Select variable command; the constructor attaches OnCellEditText, which
    /// forwards the request to the editor.
    /// </summary>
    public event EventHandler EditText;
    private void RaiseEditText()
    {
      if (EditText != null)
        EditText(this, EventArgs.Empty);
    }

    public event EventHandler AddButtonClicked;
    private void RaiseAddButtonClicked()
    {
      if (AddButtonClicked != null)
        AddButtonClicked(this, EventArgs.Empty);
    }

    #endregion EVENTS



    #region DRAWING

    /// <summary>
    /// Routed command whose binding the static constructor registers once for the Button class; the
    /// command parameter has to be the CellView to edit.
    /// </summary>
    public static readonly RoutedCommand Cmd_SelectVariable = new RoutedUICommand("Select variable", "Cmd_SelectVariable", typeof(CellView));

    static CellView()
    {
      // A class-level binding lets any Button that executes this command reach
      // Cmd_SelectVariable_Execute.
      CommandManager.RegisterClassCommandBinding(typeof(System.Windows.Controls.Button), new CommandBinding(Cmd_SelectVariable, Cmd_SelectVariable_Execute));
    }

    /// <summary>
    /// Redraws with the current preferred size; ApplySelectedStyle uses it after selection changes.
    /// </summary>
    public void RedrawVisual()
    {
      ReDraw(GetPreferredSize());
    }

    /// <summary>
    /// An error takes precedence over a warning; a cell with neither gets no mark.
    /// </summary>
    private void DrawErrorOrWarning(DrawingContext dc, Size availableSize)
    {
      if (ProgramElement.IsInError)
      {
        DrawCurvyLine(dc, _palette.PenError, availableSize);
      }
      else if (ProgramElement.HasWarning)
      {
        DrawCurvyLine(dc, _palette.PenWarning, availableSize);
      }
    }

    /// <summary>
    /// Draws a zigzag sine along the cell's bottom: 5 periods of 8 straight steps each, one step
    /// being a quarter of width/10, so the 40 steps span exactly one cell width from Left. For a
    /// 100x50 cell each step is 2.5 px and the amplitude is 5 px.
    /// </summary>
    private void DrawCurvyLine(DrawingContext dc, Pen pen, Size availableSize)
    {
      double segWidth = availableSize.Width / CellView.DEFAULT_RAIL_WIDTH;
      double segHeight = availableSize.Height / CellView.DEFAULT_RAIL_WIDTH;
      double half = segWidth / 8; // quater sin wave
      double StartX = Left;
      // The baseline lies one tenth of a cell height above the bottom of the cell's full visual
      // height; all points are shifted by Top when drawn.
      double StartY = VisualHeight * availableSize.Height - segHeight;
      double stepPosY = StartY;
      for (int i = 0; i < 5; i++)
      {
        for (int k = 0; k < 8; k++)
        {
          // draw single triangle line segment
          double EndX = StartX + half * 2;
          // Angles 0, 45, ... 315 degrees give one full period per outer pass; y grows downward,
          // so positive sine values reach the cell's bottom edge.
          double sinus = Math.Sin(k * 45 * Math.PI / 180 /* to radians */);
          double EndY = sinus * segHeight + (VisualHeight * availableSize.Height - segHeight);
          dc.DrawLine(pen, new Point(StartX, stepPosY + Top), new Point(EndX, EndY + Top));
          StartX = EndX;
          stepPosY = EndY;
        }
      }
    }

    /// <summary>
    /// Draws the wire through the cell's vertical middle across PaddingLeft columns to its left,
    /// using the fixed DEFAULT_CELL_WIDTH rather than the preferred size; Left 210 with padding 2
    /// draws from 10 to 210.
    /// </summary>
    protected void DrawPaddingLeft(DrawingContext dc, Pen pen, Size availableSize)
    {
      var yPos = Top + 0.5 * availableSize.Height;
      if (this.PaddingLeft > 0)
        dc.DrawLine(pen, new Point(Left - this.PaddingLeft * DEFAULT_CELL_WIDTH, yPos), new Point(Left, yPos));
    }
    /// <summary>
    /// Mirror of DrawPaddingLeft, running from Right outward.
    /// </summary>
    protected void DrawPaddingRight(DrawingContext dc, Pen pen, Size availableSize)
    {
      var yPos = Top + 0.5 * availableSize.Height;
      if (this.PaddingRight > 0)
        dc.DrawLine(pen, new Point(Right, yPos), new Point(Right + this.PaddingRight * DEFAULT_CELL_WIDTH, yPos));
    }


    /// <summary>
    /// Rebuilds the three visuals in order: element content through ReDrawCore, then the
    /// error/warning overlay, then the drag overlay; each drawing's existing children are cleared
    /// first when there are any.
    /// </summary>
    internal void ReDraw(Size availableSize)
    {
      // element visuals -------------------------------------------------------------
      if (_elementDrawingVisual?.Drawing != null && _elementDrawingVisual.Drawing.Children.Any())
      {
        _elementDrawingVisual.Drawing.Children.Clear();
      }
      using (DrawingContext visualContext = _elementDrawingVisual.RenderOpen())
      {
        if (visualContext != null)
          ReDrawCore(visualContext, availableSize);
      }

      // overlay (error or warning) --------------------------------------------------
      ReDrawOverlay(availableSize);

      // overlay (drag) --------------------------------------------------
      ReDrawDragOverlay(availableSize);
    }

    internal void ReDrawOverlay(Size availableSize)
    {
      if (_overlayDrawingVisual?.Drawing != null && _overlayDrawingVisual.Drawing.Children.Any())
      {
        _overlayDrawingVisual.Drawing.Children.Clear();
      }

      using (DrawingContext context = _overlayDrawingVisual.RenderOpen())
      {
        if (context != null)
          DrawErrorOrWarning(context, availableSize);
        ReDrawOverlayCore(context, availableSize);
      }
    }

    /// <summary>
    /// Clears the drag overlay and draws nothing into it; DragOver calls this on every drag move.
    /// </summary>
    internal void ReDrawDragOverlay(Size availableSize)
    {
      if (_overlayDragDrawingVisual?.Drawing != null && _overlayDragDrawingVisual.Drawing.Children.Any())
      {
        _overlayDragDrawingVisual.Drawing.Children.Clear();
      }

      using (DrawingContext dragContext = _overlayDragDrawingVisual.RenderOpen())
      {

      }
    }

    /// <summary>
    /// Derived views draw their element here; ReDraw passes the size of one grid cell, not the
    /// whole span.
    /// </summary>
    protected virtual void ReDrawCore(DrawingContext dc, Size availableSize)
    {
    }

    protected virtual void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
    {
    }

    /// <summary>
    /// Size of one grid unit; the Visual* setters and the padding helpers multiply by it.
    /// </summary>
    internal virtual Size GetPreferredSize()
    {
      return _preferredSize;
    }


    protected const double _minTextBlockMouseOverWidth = 18;//see mouse over cursor size
    private const int _arrowBoxSize = 10;
    protected Size _addButtonImageSize = new Size(8, 8);
    protected Size _scaleAddButtonImageSize = new Size(1.5, 1.5);


    #endregion DRAWING

    #region CLICK & DRAG

    /// <summary>
    /// Base hover only marks the cell and redraws it; x and y are not used here.
    /// </summary>
    internal virtual void MouseOver(double x, double y)
    {
      IsMouseOver = true; //to make sure it is correct
      ReDraw(GetPreferredSize());
    }

    IEnumerable<CellView> _dragObjects;
    /// <summary>
    /// Remembers the dragged views, refreshes hover state and the drag overlay, then chooses the
    /// effect: over the replace area with a first dragged view that cannot replace this cell gives
    /// None, over the replace or add-element area otherwise gives Copy, anywhere else None.
    /// </summary>
    internal virtual DragDropEffects DragOver(IEnumerable<CellView> view, double x, double y)
    {
      _dragObjects = view;
      var size = GetPreferredSize();
      MouseOver(x, y);
      ReDrawDragOverlay(GetPreferredSize());
      if (!IsReplacableBy(view.FirstOrDefault()) && IsMouseOverReplace)
      {
        return DragDropEffects.None;
      }
      else if (IsMouseOverReplace || IsMouseOverAddElement)
      {
        return DragDropEffects.Copy;
      }
      return DragDropEffects.None;
    }

    /// <summary>
    /// The base selects every cell except a rail and reports the click as not consumed.
    /// </summary>
    internal virtual bool Click(int clickCount, MouseButtonEventArgs e)
    {
      bool cellConsumed = false;
      if (!(this is RailView))
      {
        IsSelected = true;
      }
      return cellConsumed;
    }

    internal virtual void Drop(CellView view)
    {
    }
    #endregion CLICK & DRAG

    #region LAYOUT
    /// <summary>
    /// Height first, then width, then redraw, so the redraw uses bounds updated by both.
    /// </summary>
    internal void UpdateHeightWidthAndRedraw()//uses preffered size
    {
      CalculateHeight();
      CalculateVisualWidth();
      ReDraw(GetPreferredSize());
    }

    /// <returns>see https://msdn.microsoft.com/en-us/library/system.windows.media.formattedtext.formattedtext </returns>
    protected FormattedText GetFormattedText(string text, double emSize, Brush foreground)
    {
      // Gives null for a zero em size; otherwise measures in Times New Roman with a fixed en-US
      // culture, not TypeFaceName, scaled by the network view's DPI.
      FormattedText result = null;
      if (emSize != 0)
        result = new FormattedText(
            text,
            new CultureInfo("en-us"),
            FlowDirection.LeftToRight,
            new Typeface("Times New Roman"),
            emSize,
            foreground,
            VisualTreeHelper.GetDpi(_networkView).PixelsPerDip
            );
      return result;
    }

    /// <summary>
    /// the rectangle where the AddVariableMask or the variable texts could be placed
    /// </summary>
    protected virtual Rect GetVariableRectange(Size availableSize)
    {
      // Base cells have no variable area, shown as an empty rectangle at the origin.
      return new Rect(0, 0, 0, 0);
    }
    #endregion LAYOUT

    #region IVISITOR
    /// <summary>
    /// Raises EditText only when the command parameter is a CellView; any other parameter is
    /// ignored.
    /// </summary>
    private static void Cmd_SelectVariable_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Parameter is CellView view)
        view.RaiseEditText();
    }

    public virtual bool CouldAddToLeftSide(ICellView cellView, int index) => false;
    public virtual bool CouldAddToRightSide(ICellView cellView, int index) => false;

    /// <summary>
    /// Width in grid units this cell needs on its own; the base needs one column.
    /// </summary>
    internal virtual int GetVisualWidth() { return 1; }
    /// <summary>
    /// Cells feeding the same block, or fed by the same block, take the widest width among those
    /// siblings; only the first block on each side is examined. If this cell feeds a block whose
    /// input sources report widths 1 and 3, this cell becomes 3 wide.
    /// </summary>
    internal virtual void CalculateVisualWidth()
    {
      // Reset to one column first; the final width is written once at the end.
      VisualWidth = 1;
      int width = 1;
      if (InputConnectionPoints.Any(ic => ic.SourceView is BlockView))
      {
        var cLeft = InputConnectionPoints.First(x => x.SourceView is BlockView).SourceView as BlockView;
        foreach (var i in cLeft.OutputConnectionPoints)
        {
          if (i.DestinationView != null)
          {
            var iTemp = (i.DestinationView as CellView).GetVisualWidth();
            if (iTemp > width)
              width = iTemp;
          }
        }
      }
      if (OutputConnectionPoints.Any(oc => oc.DestinationView is BlockView))
      {

        var cRight = OutputConnectionPoints.First(x => x.DestinationView is BlockView).DestinationView as BlockView;
        foreach (var i in cRight.InputConnectionPoints)
        {
          if (i.SourceView != null)
          {
            var rTemp = (i.SourceView as CellView).GetVisualWidth();
            if (rTemp > width)
              width = rTemp;
          }
        }
      }
      VisualWidth = width;
    }

    /// <summary>
    /// Base height is the model's logical row span.
    /// </summary>
    internal virtual void CalculateHeight()
    {
      VisualHeight = LogicalHeight;
    }

    /// <summary>
    /// Elements that may be added at this cell by default: a contact, or pasting from the
    /// clipboard.
    /// </summary>
    internal virtual AddElementMask GetAddElementMask()
    {
      return AddElementMask.Contact | AddElementMask.PasteFromClipboard;
    }

    /// <summary>
    /// The element visual goes into the network's normal layer, both overlays into its overlay
    /// layer.
    /// </summary>
    internal virtual void CreateAndAddVisualElements()
    {
      _networkView.AddVisual(_elementDrawingVisual);
      _networkView.AddOveralayer(_overlayDrawingVisual);
      _networkView.AddOveralayer(_overlayDragDrawingVisual);
    }

    internal virtual void OnDelete()
    {
    }

    internal virtual bool IsReplacableBy(CellView cellView)
    {
      return false;
    }

    /// <summary>
    /// ElementAt(0) throws on an empty output list; after GetConnectionPointsInvalidated there is
    /// exactly one output, so the call succeeds.
    /// </summary>
    internal virtual IBaseConnectionPoint GetSelectedConnection()
    {
      return OutputConnectionPoints.ElementAt(0);
    }


    internal override void ApplySelectedStyle(bool selected)
    {
      RedrawVisual();
    }

    #endregion IVISITOR

    #region ICELL  ---------------------------------------------------------------------------------
    public bool IsVisited { get; set; } = false;
    /// <summary>
    /// Branches and rails count as vertical lines, vertical cells as vertical elements, and lines
    /// and vertical cells as empty elements.
    /// </summary>
    public bool IsVerticalLine
    {
      get { return this is BranchView || this is RailView; }
    }
    public bool IsVerticalElement
    {
      get { return this is VerticalCellView; }
    }
    internal bool IsEmptyElement
    {
      get { return this is LineView || IsVerticalElement; }
    }
    internal virtual bool HasNextElementsOnSameRow { get; }
    internal virtual bool HasPreviousElementsOnSameRow { get; }

    public IEnumerable<IBaseConnectionPoint> InputConnectionPoints { get { return _inputConnectionPoints; } }
    public IEnumerable<IBaseConnectionPoint> OutputConnectionPoints { get { return _outputConnectionPoints; } }

    /// <summary>
    /// Input Add and Insert ignore null, output Add and Insert do not, and the "as" casts turn
    /// other IBaseConnectionPoint implementations into null, so readers check entries for null.
    /// </summary>
    protected List<BaseConnectionPoint> _inputConnectionPoints = new List<BaseConnectionPoint>();
    protected List<BaseConnectionPoint> _outputConnectionPoints = new List<BaseConnectionPoint>();
    internal int IndexOfInput(BaseConnectionPoint input)
    {
      if (_inputConnectionPoints == null)
        return -1;
      return _inputConnectionPoints.IndexOf(input);
    }
    internal int IndexOfOutput(BaseConnectionPoint output)
    {
      if (_outputConnectionPoints == null)
        return -1;
      return _outputConnectionPoints.IndexOf(output);
    }

    public void AddInput(IBaseConnectionPoint input)
    {
      if (_inputConnectionPoints == null)
        return;
      if (input != null)
        _inputConnectionPoints.Add(input as BaseConnectionPoint);
    }
    public void AddOutput(IBaseConnectionPoint output)
    {
      if (_outputConnectionPoints == null)
        return;
      _outputConnectionPoints.Add(output as BaseConnectionPoint);
    }
    public void InsertInput(int index, IBaseConnectionPoint input)
    {
      if (_inputConnectionPoints == null)
        return;
      if (input != null)
        _inputConnectionPoints.Insert(index, input as BaseConnectionPoint);
    }
    public void InsertOutput(int index, IBaseConnectionPoint output)
    {
      if (_outputConnectionPoints == null)
        return;
      _outputConnectionPoints.Insert(index, output as BaseConnectionPoint);
    }
    /// <summary>
    /// A null input removes the entry and shifts later indexes down; an index at or beyond Count is
    /// ignored.
    /// </summary>
    public void SetInput(int index, IBaseConnectionPoint input)
    {
      if (_inputConnectionPoints == null || _inputConnectionPoints.Count <= index)
        return;
      if (input != null)
        _inputConnectionPoints[index] = input as BaseConnectionPoint;
      else
        RemoveInput(index);
    }
    public void SetOutput(int index, IBaseConnectionPoint output)
    {
      if (_outputConnectionPoints == null || _outputConnectionPoints.Count <= index)
        return;
      if (output != null)
        _outputConnectionPoints[index] = output as BaseConnectionPoint;
      else
        RemoveOutput(index);
    }
    public void RemoveInput(int index)
    {
      if (_inputConnectionPoints == null || _inputConnectionPoints.Count <= index)
        return;
      _inputConnectionPoints.RemoveAt(index);
    }
    public void RemoveOutput(int index)
    {
      if (_outputConnectionPoints == null || _outputConnectionPoints.Count <= index)
        return;
      _outputConnectionPoints.RemoveAt(index);
    }
    /// <summary>
    /// Removes the first matching entry; a point not in the list is ignored.
    /// </summary>
    public void RemoveInput(IBaseConnectionPoint connectionPoint)
    {
      if (_inputConnectionPoints == null || !_inputConnectionPoints.Contains(connectionPoint as BaseConnectionPoint))
        return;
      _inputConnectionPoints.Remove(connectionPoint as BaseConnectionPoint);
    }
    public void RemoveOutput(IBaseConnectionPoint connectionPoint)
    {
      if (_outputConnectionPoints == null || !_outputConnectionPoints.Contains(connectionPoint as BaseConnectionPoint))
        return;
      _outputConnectionPoints.Remove(connectionPoint as BaseConnectionPoint);
    }
    public void ClearInputs()
    {
      if (_inputConnectionPoints == null)
        return;
      _inputConnectionPoints.Clear();
    }
    public void ClearOutputs()
    {
      if (_outputConnectionPoints == null)
        return;
      _outputConnectionPoints.Clear();
    }
    /// <summary>
    /// Returns null instead of throwing when the index is out of range.
    /// </summary>
    public virtual IBaseConnectionPoint GetConnectionPointByIndex(int index, bool input)
    {
      if (!input)
        return OutputConnectionPoints.ElementAtOrDefault(index);
      return InputConnectionPoints.ElementAtOrDefault(index);
    }
    /// <summary>
    /// Depth-first, pre-order: pushes this cell, then everything reachable through its outputs.
    /// There is no visited check, so a cell reached by two paths is pushed twice; destinations that
    /// are not CellViews become null and end that branch.
    /// </summary>
    internal static void TraverseNextCells(ICellView thisCell, Stack<ICellView> nextCells)
    {
      if (thisCell != null)
      {
        nextCells.Push(thisCell);
        if (thisCell.OutputConnectionPoints != null && thisCell.OutputConnectionPoints.Any())
        {
          foreach (var outputConnectionPoint in thisCell.OutputConnectionPoints)
          {
            if (outputConnectionPoint != null)
              TraverseNextCells(outputConnectionPoint.DestinationView as CellView, nextCells);
          }
        }
      }
    }
    #endregion ICELL ---------------------------------------------------------------------------------

    /// <summary>
    /// Resets layout state before a fresh layout pass: 1x1 at row and column 0 both visually and on
    /// the model, no padding, not visited, connection heights 0. Padding line views are disposed
    /// only outside debugging, matching InsertHLines, which also leaves them alone while debugging.
    /// </summary>
    internal virtual void GetInvalidated()
    {
      VisualColumn = 0;
      VisualRow = 0;
      VisualHeight = 1;
      VisualWidth = 1;
      Model.Height = 1;
      PaddingLeft = 0;
      PaddingRight = 0;
      IsVisited = false;
      Model.Row = 0;
      Model.Column = 0;
      foreach (var input in _inputConnectionPoints)
        if (input != null)
          input.VisualHeight = 0;
      foreach (var output in _outputConnectionPoints)
        if (output != null)
          output.VisualHeight = 0;
      if (!IsDebugging)
      {
        foreach (var h in _paddingLeftHLines)
          h.Dispose();
        foreach (var h in _paddingRightHLines)
          h.Dispose();
        _paddingLeftHLines.Clear();
        _paddingRightHLines.Clear();
      }
    }

    /// <summary>
    /// Leaves no inputs and a single output created with this cell and null, so index 0 always
    /// exists for GetSelectedConnection.
    /// </summary>
    internal virtual void GetConnectionPointsInvalidated()
    {
      ClearOutputs();
      ClearInputs();
      _outputConnectionPoints.Add(new BaseConnectionPoint(this, null));
    }

    #region DELEGATES
    /// <summary>
    /// Opens text editing at the mouse position relative to the editor; requires the network view,
    /// program view and editor to be present.
    /// </summary>
    internal void OnCellEditText(object sender, EventArgs e)
    {
      _networkView.ProgramView.Editor.RaiseCellTextEdit(NavigationPosition, Model, Mouse.GetPosition(_networkView.ProgramView.Editor as UIElement));
    }

    internal void OnBlockTypeEdit(object sender, EventArgs e)
    {
      _networkView.ProgramView.Editor.RaiseBlockTypeEdit(NavigationPosition, Model, Mouse.GetPosition(_networkView.ProgramView.Editor as UIElement));
    }

    internal void OnBlockNavigate(string blockType, string instance)
    {
      _networkView.ProgramView.Editor.RaiseBlockNavigate(blockType, instance);
    }

    internal void OnAddButtonClicked(object sender, AddCellArgs e)
    {
      _networkView.ProgramView.Editor.RaiseCellAddButtonClicked(sender as CellView, e);
    }
    #endregion DELEGATES



    /// <summary>
    /// Rebuilds one side's padding lines: existing ones are disposed, then count Line views are
    /// created on the same logical row in the adjacent columns, counting outward. For LogicalColumn
    /// 5 and count 2, left gives columns 4 and 3, right gives 6 and 7. Does nothing while
    /// debugging.
    /// </summary>
    internal void InsertHLines(int count, bool left)
    {
      if (IsDebugging)
        return;
      if (left)
      {
        foreach (var h in _paddingLeftHLines)
          h.Dispose();
        _paddingLeftHLines.Clear();
      }
      else
      {
        foreach (var h in _paddingRightHLines)
          h.Dispose();
        _paddingRightHLines.Clear();
      }
      for (int i = 0; i < count; i++)
      {
        // Each line view gets its own Line model on this network; disposing the view later also
        // disposes that model.
        var hLine = ViewFactory.CreateView(new Line(_networkView.Network) { IsVisited = true }, _networkView) as CellView;
        hLine.LogicalRow = LogicalRow;
        if (left)
        {
          hLine.LogicalColumn = LogicalColumn - i - 1;
          _paddingLeftHLines.Add(hLine);
        }
        else
        {
          hLine.LogicalColumn = LogicalColumn + i + 1;
          _paddingRightHLines.Add(hLine);
        }
      }
    }

    /// <summary>
    /// Returns the first direct output destination that is a block, or null.
    /// </summary>
    protected CellView ConnectedToBlock()
    {
      return _outputConnectionPoints.FirstOrDefault(x => x != null && x.DestinationView is BlockView)?.DestinationView as CellView;// this gives the block to gain the visual width outside
    }

    /// <summary>
    /// Follows the first output of each successive cell until it reaches a block and returns the
    /// connection point entering it; a missing destination or a rail ends the search with null.
    /// </summary>
    protected IBaseConnectionPoint ConnectedToBlockRecursively(IBaseConnectionPoint connectionPoint)
    {
      if (connectionPoint?.DestinationView == null || connectionPoint?.DestinationView is RailView) return null;
      if (connectionPoint.DestinationView is BlockView) return connectionPoint;
      return ConnectedToBlockRecursively(connectionPoint.DestinationView.OutputConnectionPoints.FirstOrDefault());// this gives the block to gain the visual width outside
    }

    /// <summary>
    /// Right edge including padding columns: Right 210, padding 2 and width 100 give 410; the left
    /// version subtracts in the same way.
    /// </summary>
    protected double GetRightWithPadding()
    {
      return _right + this.PaddingRight * GetPreferredSize().Width;
    }
    protected double GetLeftWithPadding()
    {
      return _left - this.PaddingLeft * GetPreferredSize().Width;
    }

    /// <summary>
    /// A text change calls UpdateRuntimeValues, which in the base redraws the network view.
    /// </summary>
    private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(Model.Text))
      {
        UpdateRuntimeValues();
      }
    }

    #region IDisposable
    /// <summary>
    /// Backing fields for the display and hover properties above.
    /// </summary>
    bool _showComments;
    bool _showBinding;

    bool _isMouseOver;
    bool _isMouseOverVariable;
    bool _isMouseOverAddElement;

    bool _isMouseComment;
    bool _isMouseBinding;
    bool _isMouseOverReplace;

    public bool IsDisposed { get; private set; }
    /// <summary>
    /// Detaches the handlers the constructor added, releases runtime providers through Unsubscribe,
    /// removes the three visuals, then disposes the base view and the model, which this view owns;
    /// IsDisposed is set last.
    /// </summary>
    public override void Dispose()
    {
      EditText -= OnCellEditText;
      if (NetworkView is INotifyPropertyChanged notifyPropertyChanged)
      {
        notifyPropertyChanged.PropertyChanged -= OnNetworkPropertyChanged;
      }
      if (_networkView != null)
      {
        _networkView.IsVisibleChanged -= OnNetworkVisibilityChanged;
      }

      Unsubscribe();

      _networkView.RemoveVisual(_elementDrawingVisual);
      _networkView.RemoveVisual(_overlayDrawingVisual);
      _networkView.RemoveVisual(_overlayDragDrawingVisual);
      base.Dispose();
      if (Model != null)
      {
        Model.PropertyChanged -= Model_PropertyChanged;
        Model.Dispose();
      }
      IsDisposed = true;
    }


    #endregion

    /// <summary>
    /// Draws a frame around content, padded by paddingX and paddingY but at least minWidth wide,
    /// centred on the content: content 10 wide with paddingX 2 and minWidth 18 gives dx 4 and an
    /// 18-wide frame starting 4 px left of the content.
    /// </summary>
    protected void DrawFrameRect(DrawingContext dc, ref Rect content, double paddingX, double paddingY, double minWidth, Brush brush, Pen pen)
    {
      var dx = (Math.Max(minWidth, content.Width + 2 * paddingX) - content.Width) / 2;
      var frame = content;
      frame.Width += 2 * dx;
      frame.Height += 2 * paddingY;
      // The translation is pushed only for the rectangle and popped right after, so later drawing
      // on the same context is not shifted.
      dc.PushTransform(new TranslateTransform(-dx, -paddingY));
      dc.DrawRectangle(brush, pen, frame);
      dc.Pop();
    }
  }
}
