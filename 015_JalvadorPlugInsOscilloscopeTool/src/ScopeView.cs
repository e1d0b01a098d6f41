using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using DrawingColor = System.Drawing.Color;

namespace Jalvador.PlugIns.OscilloscopeTool {
	/// <summary>The scope's 2D view: its traces (each with its sample buffers, range and offset), its
	/// cursors and the display mode that groups the traces. It draws the grid, the traces against time
	/// (Yt) or against each other (XY), and the cursors; its navigator pans, zooms and drags cursors.
	/// In the 3D modes the 3D view shows the traces and this view draws only its background.</summary>
	public class ScopeView : FrameworkElement, INotifyPropertyChanged {
		/// <summary>Bits of a packed point number that hold the trace index (up to 16 traces).</summary>
		public const int _traceBitsCount = 4;

		//--------------------------------------------------------------------
		/// <summary>Number of bits needed to hold the number, e.g. 1000 needs 10.</summary>
		public static int GetMaxPossibleBitsForNumber(int number) {
			int bits = 0;
			while (bits < 32 && (number >> bits) != 0)
				bits++;
			return bits;
		}

		/// <summary>Pixels within which a mouse press takes a cursor.</summary>
		const int _cursorHitPixels = 3;

		public delegate void TracePropertyChangedHandler(ScopeTrace trace, TracePropertyChangedEventArgs e);
		public delegate void TraceValuesChangedHandler(ScopeTrace trace, TraceValuesChangedEventArgs e);

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>A property of one of the traces changed.</summary>
		public event TracePropertyChangedHandler TracePropertyChanged;
		/// <summary>The samples of one of the traces changed; raised on the thread that wrote them.</summary>
		public event TraceValuesChangedHandler TraceValuesChanged;

		readonly List<ScopeTrace> _traces = new List<ScopeTrace>();
		readonly List<ScopeCursor> _cursors = new List<ScopeCursor>();
		ScopeCursor _triggerPosCursor;
		ScopeCursor _draggedCursor;
		ViewMode _mode = ViewMode.Yt;
		TriggerRepeatMode _triggerRepeatMode = TriggerRepeatMode.Single;
		double _timePerDivision = 1;
		bool _displayTextInfo;
		int _gridCount = 10;
		int _numBuffered = 10;
		int _pointsPerDivision = 100;
		bool _fitToDisplay;
		double _normalizedOffset;
		int _scopeTriggerPosition;
		Point _pan;
		double _zoom = 1;
		double _dpi = 1;
		bool _redrawQueued;
		System.Drawing.Font _font = new System.Drawing.Font("Arial", 9f);

		public ScopeView() {
			Settings = new ViewerSettings();
			Settings.PropertyChanged += (s, e) => InvalidateVisual();
			// this build's own values: the trace ranges the range buttons step through
			RangeScaleHelper = new LogarithmicScaleHelper(1e-6, 1e9);
			Focusable = true;
			ClipToBounds = true;
		}

		void NotifyPropertyChanged(string name) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		bool Set<T>(ref T field, T value, string name) {
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			NotifyPropertyChanged(name);
			// the capture thread sets some of the view's properties too
			if (CheckAccess())
				InvalidateVisual();
			else
				QueueRedraw();
			return true;
		}

		//--------------------------------------------------------------------
		public ViewerSettings Settings { get; }
		public ScopeViewNavigator Navigator { get; private set; }
		/// <summary>Steps of the traces' Range (the value span of the screen height).</summary>
		public IScaleHelper RangeScaleHelper { get; }

		public ViewMode Mode {
			get { return _mode; }
			set {
				if (Set(ref _mode, value, nameof(Mode)))
					foreach (var t in _traces)
						t.RaiseGroupChanged();
			}
		}

		public TriggerRepeatMode TriggerRepeatMode { get { return _triggerRepeatMode; } set { Set(ref _triggerRepeatMode, value, nameof(TriggerRepeatMode)); } }
		/// <summary>Seconds per horizontal grid division.</summary>
		public double TimePerDivision { get { return _timePerDivision; } set { Set(ref _timePerDivision, value, nameof(TimePerDivision)); } }
		/// <summary>Shows the cursors' readings as text over the traces.</summary>
		public bool DisplayTextInfo { get { return _displayTextInfo; } set { Set(ref _displayTextInfo, value, nameof(DisplayTextInfo)); } }
		/// <summary>Divisions of the grid across the width and the height.</summary>
		public int GridCount { get { return _gridCount; } set { Set(ref _gridCount, Math.Max(1, value), nameof(GridCount)); } }
		/// <summary>Capture cycles a trace keeps in its history.</summary>
		public int NumBuffered { get { return _numBuffered; } set { Set(ref _numBuffered, Math.Max(1, value), nameof(NumBuffered)); } }
		/// <summary>Samples per division of the traces that are not sampled in time (TABLE blocks), and
		/// of all traces when FitToDisplay is set.</summary>
		public int PointsPerDivision { get { return _pointsPerDivision; } set { Set(ref _pointsPerDivision, Math.Max(1, value), nameof(PointsPerDivision)); } }
		/// <summary>One capture fills the width: the traces are drawn at PointsPerDivision samples a division.</summary>
		public bool FitToDisplay { get { return _fitToDisplay; } set { Set(ref _fitToDisplay, value, nameof(FitToDisplay)); } }
		/// <summary>Sample index of the trigger in the current capture; 0 when there is none.</summary>
		public int ScopeTriggerPosition { get { return _scopeTriggerPosition; } set { if (_scopeTriggerPosition != value) { _scopeTriggerPosition = value; NotifyPropertyChanged(nameof(ScopeTriggerPosition)); QueueRedraw(); } } }
		public System.Drawing.Font Font { get { return _font; } set { Set(ref _font, value, nameof(Font)); } }
		/// <summary>Device pixels per device-independent unit.</summary>
		public double DPI { get { return _dpi; } private set { if (_dpi != value) { _dpi = value; NotifyPropertyChanged(nameof(DPI)); } } }

		/// <summary>Horizontal scroll of the time view in screen widths from the start of the data.</summary>
		public double NormalizedOffset {
			get { return _normalizedOffset; }
			set { Set(ref _normalizedOffset, Math.Max(0, Math.Min(MaximumOffset, value)), nameof(NormalizedOffset)); }
		}

		/// <summary>The largest NormalizedOffset: the data's length in screens less one.</summary>
		public double MaximumOffset {
			get {
				double samples = _traces.Where(t => t.IsVisible && t.Values.NumSamples > 0).Select(t => (double)t.Values.NumBuffersWithData * t.Values.NumSamples / Math.Max(1e-12, SamplesPerScreen(t))).DefaultIfEmpty(0).Max();
				return Math.Max(0, samples - 1);
			}
		}

		/// <summary>Shift of the XY view from the centre, in pixels.</summary>
		public Point Pan { get { return _pan; } set { Set(ref _pan, value, nameof(Pan)); } }
		/// <summary>Magnification of the XY view.</summary>
		public double Zoom { get { return _zoom; } }

		public int SizeXP { get { return (int)(ActualWidth * DPI); } }
		public int SizeYP { get { return (int)(ActualHeight * DPI); } }

		public ScopeCursor DraggedCursor { get { return _draggedCursor; } set { Set(ref _draggedCursor, value, nameof(DraggedCursor)); } }

		public int NumTracesPerGroup { get { return Mode.NumTracesPerGroup(); } }
		public int NumTraces { get { return _traces.Count; } }
		public IEnumerable<ScopeTrace> Traces { get { return _traces; } }
		public IEnumerable<ScopeCursor> Cursors { get { return _cursors; } }

		/// <summary>Null for an index without a trace.</summary>
		public ScopeTrace GetTrace(int index) {
			return (index >= 0 && index < _traces.Count) ? _traces[index] : null;
		}

		public ScopeTrace AddNewTrace() {
			var trace = new ScopeTrace(this, _traces.Count);
			_traces.Add(trace);
			while (Settings.TraceColors.Count < _traces.Count)
				Settings.TraceColors.AddDefaultColor();
			NotifyPropertyChanged(nameof(NumTraces));
			InvalidateVisual();
			return trace;
		}

		/// <summary>The following traces move up one index.</summary>
		public void RemoveTrace(int index) {
			if (index < 0 || index >= _traces.Count)
				return;
			_traces[index].Detach();
			_traces.RemoveAt(index);
			for (int i = index; i < _traces.Count; i++)
				_traces[i].Index = i;
			NotifyPropertyChanged(nameof(NumTraces));
			InvalidateVisual();
		}

		public void RemoveTraces() {
			foreach (var t in _traces)
				t.Detach();
			_traces.Clear();
			NotifyPropertyChanged(nameof(NumTraces));
			InvalidateVisual();
		}

		public ScopeCursor AddNewCursor() {
			var cursor = new ScopeCursor(this, _cursors.Count, false);
			_cursors.Add(cursor);
			while (Settings.CursorColors.Count < _cursors.Count)
				Settings.CursorColors.AddDefaultColor();
			InvalidateVisual();
			return cursor;
		}

		/// <summary>The cursor that marks the trigger position; it replaces the one added before.</summary>
		public ScopeCursor AddNewTriggerPosCursor() {
			_triggerPosCursor = new ScopeCursor(this, -1, true);
			InvalidateVisual();
			return _triggerPosCursor;
		}

		public void RemoveCursor(int index) {
			if (index < 0 || index >= _cursors.Count)
				return;
			_cursors.RemoveAt(index);
			for (int i = index; i < _cursors.Count; i++)
				_cursors[i].Index = i;
			InvalidateVisual();
		}

		/// <summary>Removes the cursors, the trigger-position cursor too.</summary>
		public void RemoveCursors() {
			_cursors.Clear();
			_triggerPosCursor = null;
			_draggedCursor = null;
			InvalidateVisual();
		}

		/// <summary>Brings the view in line with its settings: a colour for every trace and cursor.</summary>
		public void InitFromScopeSettings() {
			while (Settings.TraceColors.Count < _traces.Count)
				Settings.TraceColors.AddDefaultColor();
			while (Settings.CursorColors.Count < _cursors.Count)
				Settings.CursorColors.AddDefaultColor();
			InvalidateVisual();
		}

		/// <summary>Creates the navigator that takes the mouse and keys; Unload drops it.</summary>
		public void Load() {
			if (Navigator == null)
				Navigator = new ScopeViewNavigator(this);
		}

		public void Unload() {
			Navigator?.Dispose();
			Navigator = null;
		}

		public void RenderView() {
			InvalidateVisual();
		}

		//--------------------------------------------------------------------
		/// <summary>Samples that span the width for this trace.</summary>
		double SamplesPerScreen(ScopeTrace t) {
			if (FitToDisplay || !t.IsTimeBasedTrace || t.SamplesPerSecond <= 0)
				return (double)PointsPerDivision * GridCount;
			return TimePerDivision * GridCount * t.SamplesPerSecond;
		}

		/// <summary>Seconds that span the width (for the cursors).</summary>
		double SecondsPerScreen {
			get {
				var t = _traces.FirstOrDefault(tr => tr.IsVisible && tr.IsTimeBasedTrace && tr.SamplesPerSecond > 0);
				return (FitToDisplay && t != null) ? PointsPerDivision * GridCount / t.SamplesPerSecond : TimePerDivision * GridCount;
			}
		}

		/// <summary>Pixel column of a time on the time axis.</summary>
		internal double SecondsToPixel(double seconds) {
			return (seconds / SecondsPerScreen - NormalizedOffset) * SizeXP;
		}

		internal double PixelToSeconds(double pixel) {
			return (pixel / Math.Max(1, SizeXP) + NormalizedOffset) * SecondsPerScreen;
		}

		/// <summary>Scrolls the time view by one division; positive moves towards the start.</summary>
		public void OffsetInT(int divisions) {
			NormalizedOffset = NormalizedOffset - (double)divisions / GridCount;
		}

		/// <summary>Zooms the XY view by factor about a pixel point.</summary>
		public void ZoomBy(Point pixelCentre, double factor) {
			var c = new Vector(pixelCentre.X - SizeXP / 2.0, pixelCentre.Y - SizeYP / 2.0);
			var p = new Vector(_pan.X, _pan.Y);
			var np = c - (c - p) * factor;
			_zoom *= factor;
			Pan = new Point(np.X, np.Y);
			NotifyPropertyChanged(nameof(Zoom));
			InvalidateVisual();
		}

		/// <summary>The XY view unzoomed and centred.</summary>
		public void ZoomAll() {
			_zoom = 1;
			Pan = new Point();
			NotifyPropertyChanged(nameof(Zoom));
			InvalidateVisual();
		}

		/// <summary>The visible cursor within a few pixels of the pixel column; null if none.</summary>
		public ScopeCursor GetCursorFromPoint(double pixelX) {
			if (Mode != ViewMode.Yt)
				return null;
			return _cursors.Where(c => c.IsVisible).OrderBy(c => Math.Abs(c.PixelOffset - pixelX)).FirstOrDefault(c => Math.Abs(c.PixelOffset - pixelX) <= _cursorHitPixels);
		}

		//--------------------------------------------------------------------
		/// <summary>Screen position (in pixels) of a sample value of a trace: x of the time view or one
		/// axis of the XY view.</summary>
		double ValueToUnit(ScopeTrace t, double v) {
			return (v + t.Offset) / (t.Range == 0 ? 1 : t.Range);
		}

		Point XYToPixel(ScopeTrace tx, ScopeTrace ty, double vx, double vy) {
			double sx = SizeXP, sy = SizeYP;
			if (Mode == ViewMode.XY11)
				sx = sy = Math.Min(sx, sy);
			return new Point(SizeXP / 2.0 + _pan.X + ValueToUnit(tx, vx) * sx * _zoom, SizeYP / 2.0 + _pan.Y - ValueToUnit(ty, vy) * sy * _zoom);
		}

		/// <summary>What lies under the mouse: the nearest sample of a visible trace, its colour and
		/// its reading as text; IsOverTrace is false when no sample is near.</summary>
		public void UpdateMouseOver(Point pixel, ref MouseOverInfo info) {
			info = default(MouseOverInfo);
			const double near = 8;
			double best = near;
			if (Mode == ViewMode.Yt) {
				foreach (var t in _traces.Where(tr => tr.IsVisible && tr.Values.NumSamples > 0)) {
					int index = (int)Math.Round((pixel.X / Math.Max(1, SizeXP) + NormalizedOffset) * SamplesPerScreen(t));
					var v = t.Values.ValueAt(index);
					if (!v.HasValue)
						continue;
					double y = SizeYP / 2.0 - ValueToUnit(t, v.Value) * SizeYP;
					double x = (index / SamplesPerScreen(t) - NormalizedOffset) * SizeXP;
					double d = Math.Abs(y - pixel.Y);
					if (d < best) {
						best = d;
						info.IsOverTrace = true;
						info.OriginalPositionX = x;
						info.OriginalPositionY = y;
						info.TraceColor = ToMediaColor(t.PenColor);
						double at = t.IsTimeBasedTrace && t.SamplesPerSecond > 0 ? index / t.SamplesPerSecond : index;
						info.TextInfo = string.Format(t.IsTimeBasedTrace ? Localizable.StT_0_Y_1 : Localizable.StP_0_Y_1, at.ToString("G6", CultureInfo.CurrentCulture), v.Value.ToString("G6", CultureInfo.CurrentCulture));
					}
				}
			} else if (!Mode.Is3DMode()) {
				for (int lead = 0; lead + 1 < _traces.Count; lead += NumTracesPerGroup) {
					ScopeTrace tx = _traces[lead], ty = _traces[lead + 1];
					if (!tx.IsVisible)
						continue;
					int n = Math.Min(tx.Values.NumBuffersWithData * tx.Values.NumSamples, ty.Values.NumBuffersWithData * ty.Values.NumSamples);
					for (int i = 0; i < n; i++) {
						var vx = tx.Values.ValueAt(i);
						var vy = ty.Values.ValueAt(i);
						if (!vx.HasValue || !vy.HasValue)
							continue;
						var p = XYToPixel(tx, ty, vx.Value, vy.Value);
						double d = (p - pixel).Length;
						if (d < best) {
							best = d;
							info.IsOverTrace = true;
							info.OriginalPositionX = p.X;
							info.OriginalPositionY = p.Y;
							info.TraceColor = ToMediaColor(tx.PenColor);
							info.TextInfo = string.Format(Localizable.StP_0_Y_1, vx.Value.ToString("G6", CultureInfo.CurrentCulture), vy.Value.ToString("G6", CultureInfo.CurrentCulture));
						}
					}
				}
			}
		}

		static Color ToMediaColor(DrawingColor c) {
			return Color.FromArgb(c.A, c.R, c.G, c.B);
		}

		static Pen MakePen(DrawingColor c, double thickness) {
			var pen = new Pen(new SolidColorBrush(ToMediaColor(c)), Math.Max(0.1, thickness));
			pen.Freeze();
			return pen;
		}

		/// <summary>Redraws on the UI thread, once for any number of changes before it runs; traces
		/// in auto-range get the range of their new samples first.</summary>
		internal void QueueRedraw() {
			if (_redrawQueued)
				return;
			_redrawQueued = true;
			Dispatcher.BeginInvoke(new Action(() => {
				_redrawQueued = false;
				foreach (var t in _traces.ToArray())
					t.UpdateAutoRangeAndCentre();
				InvalidateVisual();
			}));
		}

		internal void RaiseTracePropertyChanged(ScopeTrace trace, string name) {
			TracePropertyChanged?.Invoke(trace, new TracePropertyChangedEventArgs(trace.Index, name));
			if (CheckAccess())
				InvalidateVisual();
			else
				QueueRedraw();
		}

		internal void RaiseTraceValuesChanged(ScopeTrace trace) {
			TraceValuesChanged?.Invoke(trace, new TraceValuesChangedEventArgs(trace.Index));
			QueueRedraw();
		}

		//--------------------------------------------------------------------
		protected override void OnRender(DrawingContext dc) {
			DPI = VisualTreeHelper.GetDpi(this).PixelsPerDip;
			double w = ActualWidth, h = ActualHeight, scale = 1 / DPI;
			dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, w, h));
			if (w <= 0 || h <= 0)
				return;

			var gridPen = MakePen(Settings.clrGrid, Settings.sizeGrid * scale);
			for (int i = 1; i < GridCount; i++) {
				dc.DrawLine(gridPen, new Point(w * i / GridCount, 0), new Point(w * i / GridCount, h));
				dc.DrawLine(gridPen, new Point(0, h * i / GridCount), new Point(w, h * i / GridCount));
			}
			var axisPen = MakePen(Settings.clrAxis, Settings.sizeAxis * scale);
			dc.DrawLine(axisPen, new Point(0, h / 2), new Point(w, h / 2));
			if (Mode != ViewMode.Yt)
				dc.DrawLine(axisPen, new Point(w / 2, 0), new Point(w / 2, h));

			if (Mode == ViewMode.Yt)
				RenderYt(dc, scale);
			else if (!Mode.Is3DMode())
				RenderXY(dc, scale);
		}

		void RenderYt(DrawingContext dc, double scale) {
			foreach (var t in _traces.Where(tr => tr.IsVisible && tr.Values.NumSamples > 0)) {
				double perScreen = SamplesPerScreen(t);
				int total = t.Values.NumBuffersWithData * t.Values.NumSamples;
				int first = Math.Max(0, (int)Math.Floor(NormalizedOffset * perScreen));
				int last = Math.Min(total - 1, (int)Math.Ceiling((NormalizedOffset + 1) * perScreen));
				var geometry = new StreamGeometry();
				using (var ctx = geometry.Open()) {
					bool open = false;
					for (int i = first; i <= last; i++) {
						var v = t.Values.ValueAt(i);
						if (!v.HasValue) {
							open = false;
							continue;
						}
						var p = new Point((i / perScreen - NormalizedOffset) * SizeXP * scale, (SizeYP / 2.0 - ValueToUnit(t, v.Value) * SizeYP) * scale);
						if (open)
							ctx.LineTo(p, true, false);
						else
							ctx.BeginFigure(p, false, false);
						open = true;
					}
				}
				geometry.Freeze();
				dc.DrawGeometry(null, MakePen(t.PenColor, Settings.sizeTrace * scale), geometry);
			}

			double h = ActualHeight;
			for (int i = 0; i < _cursors.Count; i++) {
				var c = _cursors[i];
				if (!c.IsVisible)
					continue;
				var color = Settings.CursorColors.Count > i ? Settings.CursorColors[i] : DrawingColor.White;
				double x = c.PixelOffset * scale;
				dc.DrawLine(MakePen(color, scale), new Point(x, 0), new Point(x, h));
				if (DisplayTextInfo)
					DrawText(dc, c.GetText(), color, new Point(x + 2, 2 + 14 * (i % 4)));
			}
			if (_triggerPosCursor != null && _triggerPosCursor.IsVisible) {
				double x = _triggerPosCursor.PixelOffset * scale;
				dc.DrawLine(MakePen(Settings.clrEndPoint, scale), new Point(x, 0), new Point(x, h));
			}
		}

		void RenderXY(DrawingContext dc, double scale) {
			int perGroup = NumTracesPerGroup;
			for (int lead = 0; lead + 1 < _traces.Count; lead += perGroup) {
				ScopeTrace tx = _traces[lead], ty = _traces[lead + 1];
				if (!tx.IsVisible)
					continue;
				int n = Math.Min(tx.Values.NumBuffersWithData * tx.Values.NumSamples, ty.Values.NumBuffersWithData * ty.Values.NumSamples);
				var geometry = new StreamGeometry();
				Point? end = null;
				using (var ctx = geometry.Open()) {
					bool open = false;
					for (int i = 0; i < n; i++) {
						var vx = tx.Values.ValueAt(i);
						var vy = ty.Values.ValueAt(i);
						if (!vx.HasValue || !vy.HasValue) {
							open = false;
							continue;
						}
						var p = XYToPixel(tx, ty, vx.Value, vy.Value);
						p = new Point(p.X * scale, p.Y * scale);
						if (open)
							ctx.LineTo(p, true, false);
						else
							ctx.BeginFigure(p, false, false);
						open = true;
						end = p;
					}
				}
				geometry.Freeze();
				dc.DrawGeometry(null, MakePen(tx.PenColor, Settings.sizeTrace * scale), geometry);
				if (end.HasValue) {
					double r = Settings.sizeDataPoint * scale;
					dc.DrawEllipse(new SolidColorBrush(ToMediaColor(Settings.clrEndPoint)), null, end.Value, r, r);
				}
			}
		}

		void DrawText(DrawingContext dc, string text, DrawingColor color, Point at) {
			var ft = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(_font.FontFamily.Name),
				_font.SizeInPoints * 96.0 / 72.0, new SolidColorBrush(ToMediaColor(color)), DPI);
			dc.DrawText(ft, at);
		}

		//========================================================================
		/// <summary>Args of TracePropertyChanged: which trace and which property.</summary>
		public class TracePropertyChangedEventArgs : PropertyChangedEventArgs {
			public int TraceIndex { get; }
			public TracePropertyChangedEventArgs(int traceIndex, string propertyName) : base(propertyName) {
				TraceIndex = traceIndex;
			}
		}

		/// <summary>Args of TraceValuesChanged: which trace.</summary>
		public class TraceValuesChangedEventArgs : EventArgs {
			public int TraceIndex { get; }
			public TraceValuesChangedEventArgs(int traceIndex) {
				TraceIndex = traceIndex;
			}
		}

		//========================================================================
		/// <summary>One trace: its samples (Values), how they are scaled (Range per screen, Offset)
		/// and its display state.</summary>
		public class ScopeTrace : NotifyPropertyChangedBase {
			bool _isVisible, _autoRange, _isFrozen, _lockRanges, _isInDegrees, _autoCentre, _isTimeBasedTrace = true;
			double _range = 1, _manualOffset, _offset, _samplesPerSecond;
			int _index;

			public ScopeView View { get; }
			public ScopeDataSet Values { get; } = new ScopeDataSet();

			internal ScopeTrace(ScopeView view, int index) {
				View = view;
				_index = index;
				Values.Scale = 1;
				Values.ValuesChanged += OnValuesChanged;
				PropertyChanged += OnPropertyChanged;
			}

			void OnValuesChanged(object sender, EventArgs e) {
				View.RaiseTraceValuesChanged(this);
			}

			void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
				View.RaiseTracePropertyChanged(this, e.PropertyName);
			}

			/// <summary>Stops reporting to the view (the trace was removed).</summary>
			internal void Detach() {
				Values.ValuesChanged -= OnValuesChanged;
				PropertyChanged -= OnPropertyChanged;
			}

			/// <summary>Position in the view; it changes when a trace before it is removed.</summary>
			public int Index {
				get { return _index; }
				internal set { if (Set(ref _index, value, nameof(Index))) NotifyPropertyChanged(nameof(PenColor)); }
			}

			/// <summary>Index of the last trace of this trace's group.</summary>
			public int LastTraceIndex {
				get { int n = View.NumTracesPerGroup; return (Index / n) * n + n - 1; }
			}

			/// <summary>The first trace of this trace's group, which carries the group's visibility and freeze.</summary>
			public ScopeTrace LeadTrace { get { return View.GetTrace(Index - Index % View.NumTracesPerGroup) ?? this; } }
			public bool IsLeadTrace { get { return Index % View.NumTracesPerGroup == 0; } }
			/// <summary>The U, V and W traces of an XYZUVW group hold angles.</summary>
			public bool IsAngularTrace { get { return (View.Mode == ViewMode.XYZUVW || View.Mode == ViewMode.Settings) && Index % View.NumTracesPerGroup >= 3; } }
			public DrawingColor PenColor {
				get { var colors = View.Settings.TraceColors; return Index < colors.Count ? colors[Index] : colors.GetDefaultColor(Index); }
			}

			/// <summary>The colour of the samples taken before the trigger: the pen colour at half brightness.</summary>
			public DrawingColor GetTraceColorBeforeTriggerPosition() { return GetTraceColorBeforeTriggerPosition(PenColor); }
			public static DrawingColor GetTraceColorBeforeTriggerPosition(DrawingColor color) {
				return DrawingColor.FromArgb(color.A, color.R / 2, color.G / 2, color.B / 2);
			}

			/// <summary>The colour of a highlighted sample: the complement of the pen colour.</summary>
			public DrawingColor GetTraceComplementaryColor() { return GetTraceComplementaryColor(PenColor); }
			public static DrawingColor GetTraceComplementaryColor(DrawingColor color) {
				return DrawingColor.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
			}

			/// <summary>Time of a sample, in seconds from the start of the buffer's cycle; the sample
			/// number for a trace that is not sampled in time.</summary>
			public double GetPointTimeStamp(int bufferIndex, int pointIndex) {
				double index = (double)bufferIndex * SamplesPerBlock + pointIndex;
				return (IsTimeBasedTrace && SamplesPerSecond > 0) ? index / SamplesPerSecond : index;
			}

			/// <summary>The view's mode changed: the group members and their roles are others now.</summary>
			internal void RaiseGroupChanged() {
				NotifyPropertyChanged(nameof(LeadTrace));
				NotifyPropertyChanged(nameof(IsLeadTrace));
				NotifyPropertyChanged(nameof(IsAngularTrace));
			}

			bool Set<T>(ref T field, T value, string name) {
				if (EqualityComparer<T>.Default.Equals(field, value))
					return false;
				field = value;
				NotifyPropertyChanged(name);
				return true;
			}

			public bool IsVisible { get { return _isVisible; } set { Set(ref _isVisible, value, nameof(IsVisible)); } }
			public bool AutoRange { get { return _autoRange; } set { if (Set(ref _autoRange, value, nameof(AutoRange))) UpdateAutoRangeAndCentre(); } }
			public bool IsFrozen { get { return _isFrozen; } set { Set(ref _isFrozen, value, nameof(IsFrozen)); } }
			/// <summary>On the lead trace: every trace of the group takes the lead's range.</summary>
			public bool LockRanges { get { return _lockRanges; } set { if (Set(ref _lockRanges, value, nameof(LockRanges)) && value) Range = _range; } }
			public bool IsInDegrees { get { return _isInDegrees; } set { Set(ref _isInDegrees, value, nameof(IsInDegrees)); } }
			public bool IsTimeBasedTrace { get { return _isTimeBasedTrace; } set { Set(ref _isTimeBasedTrace, value, nameof(IsTimeBasedTrace)); } }
			/// <summary>Samples of one capture cycle: the length of each of the Values' buffers.</summary>
			public int SamplesPerBlock {
				get { return Values.NumSamples; }
				set { if (Values.NumSamples != value) { Values.NumSamples = value; NotifyPropertyChanged(nameof(SamplesPerBlock)); } }
			}
			public double SamplesPerSecond { get { return _samplesPerSecond; } set { Set(ref _samplesPerSecond, value, nameof(SamplesPerSecond)); } }
			/// <summary>Cycles kept in the Values' history.</summary>
			public int NumBuffered {
				get { return Values.MaxNumBuffers; }
				set { if (Values.MaxNumBuffers != value) { Values.MaxNumBuffers = value; NotifyPropertyChanged(nameof(NumBuffered)); } }
			}

			/// <summary>Value span of the whole screen height; the samples are scaled by 1/Range. With
			/// the lead's LockRanges, a range set on one trace of the group is set on all.</summary>
			public double Range {
				get { return _range; }
				set {
					if (Set(ref _range, value, nameof(Range)))
						Values.Scale = (value == 0) ? 0 : 1 / value;
					var lead = LeadTrace;
					if (lead.LockRanges)
						for (int i = lead.Index; i <= LastTraceIndex; i++) {
							var t = View.GetTrace(i);
							if (t != null && t != this && t._range != value)
								t.Range = value;
						}
				}
			}

			/// <summary>Offset the user set; it is the trace's offset while AutoCentre is off.</summary>
			public double ManualOffset {
				get { return _manualOffset; }
				set {
					if (Set(ref _manualOffset, value, nameof(ManualOffset)) && !AutoCentre)
						Offset = value;
				}
			}

			/// <summary>With AutoCentre on, the offset centres the values; back off, the manual offset applies.</summary>
			public bool AutoCentre {
				get { return _autoCentre; }
				set {
					if (Set(ref _autoCentre, value, nameof(AutoCentre))) {
						if (value) {
							double? centre = Values.GetHalfMinMax();
							if (centre.HasValue)
								Offset = centre.Value;
						} else {
							Offset = ManualOffset;
						}
					}
				}
			}

			/// <summary>Offset added to the samples before they are scaled.</summary>
			public double Offset {
				get { return _offset; }
				set {
					if (Set(ref _offset, value, nameof(Offset)))
						Values.Offset = value;
				}
			}

			/// <summary>After new samples: AutoCentre centres them and AutoRange takes the smallest
			/// range step that holds them all.</summary>
			internal void UpdateAutoRangeAndCentre() {
				if (AutoCentre) {
					double? centre = Values.GetHalfMinMax();
					if (centre.HasValue)
						Offset = centre.Value;
				}
				if (AutoRange) {
					double? maxAbs = Values.GetMaxAbsValueWithOffset(Offset);
					if (maxAbs.HasValue && maxAbs.Value > 0) {
						var helper = View.RangeScaleHelper;
						double span = 2 * maxAbs.Value;
						double range = helper.Min;
						while (range < span && range < helper.Max)
							range = helper.Increase(range);
						Range = range;
					}
				}
			}
		}

		//========================================================================
		/// <summary>A vertical cursor at a time (Position, in seconds), reading the trace of TraceIndex.</summary>
		public class ScopeCursor : NotifyPropertyChangedBase {
			bool _isVisible;
			double _position, _samplesPerSecond;
			int _traceIndex, _index;

			internal ScopeCursor(ScopeView view, int index, bool isTriggerPosCursor) {
				View = view;
				_index = index;
				IsTriggerPosCursor = isTriggerPosCursor;
			}

			public ScopeView View { get; }
			/// <summary>True for the cursor that marks the trigger position.</summary>
			public bool IsTriggerPosCursor { get; }

			public int Index {
				get { return _index; }
				internal set { if (_index != value) { _index = value; NotifyPropertyChanged(nameof(Index)); } }
			}
			public bool IsVisible {
				get { return _isVisible; }
				set { if (_isVisible != value) { _isVisible = value; NotifyPropertyChanged(nameof(IsVisible)); View.QueueRedraw(); } }
			}
			public double Position {
				get { return _position; }
				set { if (_position != value) { _position = value; NotifyPropertyChanged(nameof(Position)); NotifyPropertyChanged(nameof(PixelOffset)); View.QueueRedraw(); } }
			}
			public int TraceIndex {
				get { return _traceIndex; }
				set { if (_traceIndex != value) { _traceIndex = value; NotifyPropertyChanged(nameof(TraceIndex)); View.QueueRedraw(); } }
			}
			/// <summary>Sample rate of the capture the cursor's position counts in.</summary>
			public double SamplesPerSecond {
				get { return _samplesPerSecond; }
				set { if (_samplesPerSecond != value) { _samplesPerSecond = value; NotifyPropertyChanged(nameof(SamplesPerSecond)); } }
			}

			/// <summary>Pixel column of the cursor in the view.</summary>
			public int PixelOffset {
				get { return (int)Math.Round(View.SecondsToPixel(Position)); }
				set { Position = View.PixelToSeconds(value); }
			}

			/// <summary>Back to its place in the visible part: a fifth of the width apart per cursor.</summary>
			public void ResetPosition() {
				IsVisible = true;
				Position = View.PixelToSeconds(View.SizeXP * ((Math.Max(0, Index) % 4) + 1) * 0.2);
			}

			/// <summary>Scrolls the time view so the cursor is in the middle.</summary>
			public void CenterInView() {
				View.NormalizedOffset = Position / View.SecondsPerScreen - 0.5;
			}

			/// <summary>Scrolls the time view to the cursor when it is out of sight.</summary>
			public void EnsureVisible() {
				int x = PixelOffset;
				if (x < 0 || x >= View.SizeXP)
					CenterInView();
			}

			/// <summary>The cursor's reading: time and the value of its trace there.</summary>
			internal string GetText() {
				var trace = View.GetTrace(TraceIndex);
				var text = string.Format(Localizable.StrCsr_0_, Index + 1);
				if (trace == null || trace.SamplesPerSecond <= 0)
					return text;
				var v = trace.Values.InterpolatedValue(Position * trace.SamplesPerSecond);
				return text + " " + (v.HasValue
					? string.Format(Localizable.StT_0_Y_1, Position.ToString("G6", CultureInfo.CurrentCulture), v.Value.ToString("G6", CultureInfo.CurrentCulture))
					: string.Format(Localizable.StrT_0_YNoData, Position.ToString("G6", CultureInfo.CurrentCulture)));
			}
		}
	}
}
