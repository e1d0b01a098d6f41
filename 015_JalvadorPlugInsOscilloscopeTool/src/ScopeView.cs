using System;
using System.Collections.Generic;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.OscilloscopeTool {
	/// <summary>The scope's 2D view: its traces (each with its sample buffers, range and offset),
	/// its cursors and the display mode that groups the traces.</summary>
	public class ScopeView : NotifyPropertyChangedBase {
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

		readonly List<ScopeTrace> _traces = new List<ScopeTrace>();
		readonly List<ScopeCursor> _cursors = new List<ScopeCursor>();
		ViewMode _mode = ViewMode.Yt;

		//--------------------------------------------------------------------
		public ViewMode Mode {
			get { return _mode; }
			set {
				if (_mode != value) {
					_mode = value;
					NotifyPropertyChanged(nameof(Mode));
				}
			}
		}

		public int NumTracesPerGroup { get { return Mode.NumTracesPerGroup(); } }
		public int NumTraces { get { return _traces.Count; } }

		/// <summary>Null for an index without a trace.</summary>
		public ScopeTrace GetTrace(int index) {
			return (index >= 0 && index < _traces.Count) ? _traces[index] : null;
		}

		public ScopeTrace AddNewTrace() {
			var trace = new ScopeTrace(this, _traces.Count);
			_traces.Add(trace);
			NotifyPropertyChanged(nameof(NumTraces));
			return trace;
		}

		public ScopeCursor AddNewCursor() {
			var cursor = new ScopeCursor();
			_cursors.Add(cursor);
			return cursor;
		}

		//========================================================================
		/// <summary>One trace: its samples (Values), how they are scaled (Range per screen, Offset)
		/// and its display state.</summary>
		public class ScopeTrace : NotifyPropertyChangedBase {
			bool _isVisible, _autoRange, _isFrozen, _lockRanges, _isInDegrees, _autoCentre, _isTimeBasedTrace = true;
			double _range = 1, _manualOffset, _offset, _samplesPerSecond;

			public ScopeView View { get; }
			public int Index { get; }
			public ScopeDataSet Values { get; } = new ScopeDataSet();

			internal ScopeTrace(ScopeView view, int index) {
				View = view;
				Index = index;
			}

			/// <summary>Index of the last trace of this trace's group.</summary>
			public int LastTraceIndex {
				get { int n = View.NumTracesPerGroup; return (Index / n) * n + n - 1; }
			}

			bool Set<T>(ref T field, T value, string name) {
				if (EqualityComparer<T>.Default.Equals(field, value))
					return false;
				field = value;
				NotifyPropertyChanged(name);
				return true;
			}

			public bool IsVisible { get { return _isVisible; } set { Set(ref _isVisible, value, nameof(IsVisible)); } }
			public bool AutoRange { get { return _autoRange; } set { Set(ref _autoRange, value, nameof(AutoRange)); } }
			public bool IsFrozen { get { return _isFrozen; } set { Set(ref _isFrozen, value, nameof(IsFrozen)); } }
			public bool LockRanges { get { return _lockRanges; } set { Set(ref _lockRanges, value, nameof(LockRanges)); } }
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

			/// <summary>Value span of the whole screen height; the samples are scaled by 1/Range.</summary>
			public double Range {
				get { return _range; }
				set {
					if (Set(ref _range, value, nameof(Range)))
						Values.Scale = (value == 0) ? 0 : 1 / value;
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
		}

		//========================================================================
		/// <summary>A vertical cursor at a position on the time axis, reading the trace of TraceIndex.</summary>
		public class ScopeCursor : NotifyPropertyChangedBase {
			bool _isVisible;
			double _position;
			int _traceIndex;

			public bool IsVisible {
				get { return _isVisible; }
				set { if (_isVisible != value) { _isVisible = value; NotifyPropertyChanged(nameof(IsVisible)); } }
			}
			public double Position {
				get { return _position; }
				set { if (_position != value) { _position = value; NotifyPropertyChanged(nameof(Position)); } }
			}
			public int TraceIndex {
				get { return _traceIndex; }
				set { if (_traceIndex != value) { _traceIndex = value; NotifyPropertyChanged(nameof(TraceIndex)); } }
			}
		}
	}
}
