/*
 * Keeps one trace's samples as a list of fixed-length buffers, oldest cycle first, with the last
 * buffer being the one written. SetRange passes the target buffer to CycleBuffer.CopyAndSetRange.
 * Buffers are reference counted: one shared with another set through CopyTo is copied before it is
 * changed, and a buffer whose count reaches zero goes to a static pool that Allocate reuses.
 * PushValuesToHistory and ShiftBuffers append empty buffers and drop the oldest past a cap. Min,
 * max and valid-point results are cached per buffer and marked stale on every write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Jalvador.BaseLib;

namespace Jalvador.PlugIns.OscilloscopeTool {

    public class ScopeDataSet : NotifyPropertyChangedBase {
        /// <summary>
        /// Nullable sample array shared by reference count, where null means no sample. Each AddRef
        /// needs a matching Release, and callers must keep the buffer returned by CopyAndSetRange
        /// in place of the old one.
        /// </summary>
        public class CycleBuffer : IEnumerable<double?> {
            private static List<CycleBuffer> _freeBuffersPool = new List<CycleBuffer>();
            private int _refCount;
            private double?[] _values;
            private int _timeStamp = Environment.TickCount;
            private bool _hasValidPoints;
            private double? _min;
            /// <summary>
            /// Each *NotFound flag marks its cached value as stale; the getter recomputes it on the
            /// first read after a write and clears the flag.
            /// </summary>
            private bool _minNotFound = true;
            private double? _max;
            private bool _maxNotFound = true;
            private bool _hasValidPointsNotFound = true;

            private CycleBuffer(int numSamples) {
                _refCount = 1;
                _values = new double?[numSamples];
            }

            /// <summary>
            /// Takes a pooled buffer of exactly numSamples length if there is one, else creates
            /// one. A reused buffer is reset (samples null, count 1, new timestamp, caches stale)
            /// so it behaves like a new buffer.
            /// </summary>
            public static CycleBuffer Allocate(int numSamples) {
                CycleBuffer buf;
                lock (_freeBuffersPool) {
                    buf = _freeBuffersPool.FirstOrDefault(b => b.Count == numSamples);
                    _freeBuffersPool.Remove(buf);
                }
                if (buf == null) {
                    buf = new CycleBuffer(numSamples);
                } else {
                    buf._refCount = 1;
                    Array.Clear(buf._values, 0, buf._values.Length);
                    buf._timeStamp = Environment.TickCount;
                    buf._minNotFound = buf._maxNotFound = buf._hasValidPointsNotFound = true;
                }
                return buf;
            }

            public void AddRef() { lock (this) _refCount++; }
            /// <summary>
            /// At zero references the buffer joins the pool with its samples intact until Allocate
            /// clears them, so it must not be used after its final Release.
            /// </summary>
            public void Release() {
                lock (this) {
                    if (--_refCount == 0) {
                        lock (_freeBuffersPool) {
                            _freeBuffersPool.Add(this);
                        }
                    }
                }
            }

            public double? this[int index] {
                get { lock (this) return index >= 0 && index < _values.Length ? _values[index] : null; }
            }

            public bool HasValidPoints { get {
                    lock (this) {
                        if (_hasValidPointsNotFound) {
                            _hasValidPoints = _values.Any(v => v.HasValue);
                            _hasValidPointsNotFound = false;
                        }
                        return _hasValidPoints;
                    }
                } }

            /// <summary>
            /// Smallest non-null sample, or null if all are null; for example {null, 3, -1} gives
            /// -1.
            /// </summary>
            public double? Min { get {
                    lock (this) {
                        if (_minNotFound) {
                            var vals = _values.Where(v => v.HasValue).Select(v => v.Value);
                            _min = !vals.Any() ? null : (double?)vals.Min();
                            _minNotFound = false;
                        }
                        return _min;
                    }
                } }

            public double? Max { get {
                    lock (this) {
                        if (_maxNotFound) {
                            var vals = _values.Where(v => v.HasValue).Select(v => v.Value);
                            _max = !vals.Any() ? null : (double?)vals.Max();
                            _maxNotFound = false;
                        }
                        return _max;
                    }
                } }

            public int Count { get { return _values.Length; } }
            public int TickCount { get { return _timeStamp; } }

            public void CopyTo(double?[] array, int offset) { _values.CopyTo(array, offset); }

            public IEnumerator<double?> GetEnumerator() { return ((IEnumerable<double?>)_values).GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable)_values).GetEnumerator(); }

            /// <summary>
            /// Копирует существующий буфер с последующим перезаписыванием значения выборок по индексу.
            /// </summary>
            /// <param name="data">Массив данных для копирования в буфер</param>
            /// <param name="dataOffset">Смещение данных в массиве, извлекаемый диапазон начинается с этого смещения</param>
            /// <param name="rangeOffset">Смещение перезаписываемого диапазона</param>
            /// <param name="count">Количество перезаписываемых значений</param>
            /// <returns>Новый буфер</returns>
            public CycleBuffer CopyAndSetRange(double?[] data, int dataOffset, int rangeOffset, int count) {
                // With other holders this buffer stays unchanged: the caller's reference moves to
                // a fresh copy, so the count drops by one and the copy starts at 1. With a single
                // holder the range is written in place and the same buffer is returned.
                lock (this) {
                    if (_refCount > 1) {
                        --_refCount;
                        var result = Allocate(Count);
                        // All samples are carried over, then the written range is overwritten.
                        Array.Copy(this._values, result._values, Count);
                        // For example, dataOffset 10, rangeOffset 0 and count 5 copy data[10..14]
                        // into samples 0..4.
                        Array.Copy(data, dataOffset, result._values, rangeOffset, count);
                        result._timeStamp = Environment.TickCount;
                        result._minNotFound = result._maxNotFound = result._hasValidPointsNotFound = true;
                        return result;
                    } else {
                        Array.Copy(data, dataOffset, _values, rangeOffset, count);
                        _timeStamp = Environment.TickCount;
                        _minNotFound = _maxNotFound = _hasValidPointsNotFound = true;
                        return this;
                    }
                }
            }
        }

        public static readonly double? _invalidValue = null;

        /// <summary>
        /// The last entry is the active buffer that SetActiveRange writes.
        /// </summary>
        private List<CycleBuffer> _buffers = new List<CycleBuffer>();
        private int _maxNumBuffers = 1;
        private int _maxPossibleBufferCount;
        private int _numSamples;

        public System.EventHandler ValuesChanged;

        public bool HasValidPoints { get {
                lock (this) {
                    if (_numSamples <= 0) return false;
                    return _buffers.Any(b => b.HasValidPoints);
                }
            } }

        public bool HasValidPointsInBuffer(int indexBuffer) {
            lock (this) {
                if (_numSamples <= 0 || indexBuffer >= _buffers.Count) return false;
                return _buffers[indexBuffer].HasValidPoints;
            }
        }

        /// <summary>
        /// A trailing buffer with no values is not counted, so 3 buffers with an all-null last
        /// buffer give 2. ToArray uses this count.
        /// </summary>
        public int NumBuffersWithData {
            get {
                var cnt = this.NumBuffers;
                return (cnt != 0 && !HasValidPointsInBuffer(cnt - 1)) ? cnt - 1 : cnt; // do not use last empty buffer
            }
        }

        public double Scale { get; set; }
        public double Offset { get; set; }

        /// <summary>
        /// Reads only the last buffer and returns the flat index just before its first null sample.
        /// With 100 samples and 3 buffers, a first null at point 40 gives 239, a full buffer gives
        /// 299, a null at point 0 gives 199, and no buffers give -1.
        /// </summary>
        public int GlobalIndexOfLastNotNullValue { get { lock (this) {
                    int numBuffers = _buffers.Count;
                    int numSamples = this.NumSamples;
                    if (numBuffers > 0) {
                        var lastBuffer = _buffers.Last();
                        for (int k = -1; k < numSamples; ++k) {
                            if (k == numSamples - 1 || lastBuffer[k + 1] == null) {
                                return (numBuffers - 1) * numSamples + k;
                            }
                        }
                    }
                    return -1;
                } } }

        public int CountOfBuffersInHistory { get; private set; }

        public int NumBuffers { get { lock (this) return _buffers.Count; } }

        public int MaxNumBuffers {
            get { return _maxNumBuffers; }
            set {
                if (_maxNumBuffers != value) {
                    _maxNumBuffers = value;
                    NotifyPropertyChanged("MaxNumBuffers");
                }
            }
        }

        public int NumSamples {
            get { return _numSamples; }
            set {
                lock (this) {
                    if (_numSamples != value) {
                        _numSamples = value;
                        // The continuous-mode cap is 2 to the power of the bits left out of 32
                        // after the ScopeView bits for this sample count and the trace bits.
                        // Buffers are cleared because their length no longer matches.
                        int bitsForTraceInfo = ScopeView.GetMaxPossibleBitsForNumber(value);
                        int maxBitsForSamples = 32 - bitsForTraceInfo - ScopeView._traceBitsCount;
                        _maxPossibleBufferCount = 1 << maxBitsForSamples;
                        this.Clear();
                    }
                }
                NotifyPropertyChanged("NumSamples");
            }
        }

        public void Clear() {
            this.Clear_NoNotify();
            RaiseValuesChanged();
        }
        /// <summary>
        /// Releases every buffer so that unshared ones return to the pool, and resets
        /// CountOfBuffersInHistory, without raising an event.
        /// </summary>
        private void Clear_NoNotify() {
            lock (this) {
                foreach (var b in _buffers) b.Release();
                _buffers.Clear();
                CountOfBuffersInHistory = 0;
            }
        }

        /// <summary>
        /// Joins the buffers that hold data in NumSamples steps, so element i matches ValueAt(i),
        /// nulls included.
        /// </summary>
        public double?[] ToArray() {
            lock (this) {
                int cycles = this.NumBuffersWithData;
                int cs = _numSamples;
                var arr = new double?[cycles * cs];
                for (int k = 0; k < cycles; ++k) {
                    _buffers[k].CopyTo(arr, k * cs);
                }
                return arr;
            }
        }

        /// <summary>
        /// Resizes array to NumSamples when it is null or another length, then fills it from that
        /// buffer.
        /// </summary>
        public void CopyTo(ref double?[] array, int buffer) {
            lock (this) {
                int n = _numSamples;
                if (array == null || array.Length != n) Array.Resize(ref array, n);
                _buffers[buffer].CopyTo(array, 0);
            }
        }

        /// <summary>
        /// Gives other the same buffers instead of copied samples: each gets AddRef, so a later
        /// write on either side goes to a private copy. Scale, Offset and handlers are not copied,
        /// and other raises no ValuesChanged.
        /// </summary>
        public void CopyTo(ScopeDataSet other) {
            lock (this) {
                lock (other) {
                    other.Clear_NoNotify();
                    foreach (var item in _buffers) {
                        item.AddRef();
                        other._buffers.Add(item);
                    }
                    other._maxNumBuffers = _maxNumBuffers;
                    other._numSamples = _numSamples;
                    other._currentCycle = _currentCycle;
                    other._maxPossibleBufferCount = this._maxPossibleBufferCount;
                    other.CountOfBuffersInHistory = this.CountOfBuffersInHistory;
                }
            }
        }

        /// <summary>
        /// Splits data into NumSamples-long cycles and pushes a new buffer between them. With 250
        /// values and 100 samples, cycles starts at 3: values 0..99 fill a buffer and a push
        /// follows, 100..199 do the same, 200..249 half fill the third buffer with no push, and
        /// then count -50 ends the loop.
        /// </summary>
        public void FromArray(double?[] data) {
            lock (this) {
                this.Clear_NoNotify();
                int n = data.Length;
                int ns = _numSamples;
                if (ns == 0) return;
                int cycles = (n + ns - 1) / ns;
                for (int dataOffset = 0; cycles >= 0; --cycles, dataOffset += ns) {
                    int count = Math.Min(ns, n - dataOffset);
                    if (count <= 0) break;
                    this.SetActiveRange(data, dataOffset, 0, count);
                    if (cycles > 1) this.InsertNewValuesToHistory_NoNotify(true);
                }
            }
            this.RaiseValuesChanged();
        }

        public double? this[int indexBuffer, int indexPoint] {
            get { lock (this) return indexBuffer >= 0 && indexBuffer < _buffers.Count ? _buffers[indexBuffer][indexPoint] : null; }
        }

        public CycleBuffer this[int indexBuffer] {
            get { lock (this) return _buffers[indexBuffer]; }
        }

        /// <summary>
        /// Maps a flat index to a buffer and a point: with 100 samples, 250 gives buffer 2, point
        /// 50. Returns null for a negative index, for an index past the last buffer, or when
        /// NumSamples is 0.
        /// </summary>
        public double? ValueAt(int totalIndex) {
            int ns = _numSamples;
            if (totalIndex < 0 || ns == 0) return null;
            int bufferIndex = totalIndex / ns;
            if (bufferIndex < 0 || bufferIndex >= _buffers.Count) return null;
            int pointIndex = totalIndex % ns;
            return this[bufferIndex][pointIndex];
        }

        /// <summary>
        /// Linear interpolation between neighbouring flat samples, where offsets within 1e-6 of a
        /// whole number return that sample. For example, 12.25 gives 0.75 times sample 12 plus 0.25
        /// times sample 13. A null neighbour gives null.
        /// </summary>
        public double? InterpolatedValue(double totalPointOffset) {
            if (totalPointOffset < 0.0) return null;
            int left = (int)totalPointOffset;
            double frac = totalPointOffset - left;
            if (frac < 1.0e-6) return this.ValueAt(left);
            if (1.0 - frac < 1.0e-6) return this.ValueAt(left + 1);
            lock (this) {
                double? vleft = this.ValueAt(left);
                double? vright = this.ValueAt(left + 1);
                if (vleft == _invalidValue || vright == _invalidValue) return _invalidValue;
                var valueL = vleft * (1.0 - frac);
                var valueR = vright * (frac);
                if (valueL != null && valueR != null) return valueL + valueR;
                else return _invalidValue;
            }
        }

        public void SetActiveRange(double?[] data, int dataOffset, int rangeOffset, int count) {
            this.SetRange(data, dataOffset, -1, rangeOffset, count);
        }

        /// <summary>
        /// A bufferIndex of -1 selects the last buffer and creates the first buffer when the set is
        /// empty. Any other index must exist. The slot takes whatever CopyAndSetRange returns. A
        /// count of zero or less does nothing and raises no event.
        /// </summary>
        public void SetRange(double?[] data, int dataOffset, int bufferIndex, int rangeOffset, int count) {
            if (count <= 0) return;
            lock (this) {
                if (bufferIndex == -1) {
                    if (_buffers.Count == 0) _buffers.Add(CycleBuffer.Allocate(_numSamples));
                    bufferIndex = _buffers.Count - 1;
                }
                if (bufferIndex < 0 || bufferIndex >= _buffers.Count) throw new ArgumentOutOfRangeException("bufferIndex");
                _buffers[bufferIndex] = _buffers[bufferIndex].CopyAndSetRange(data, dataOffset, rangeOffset, count);
            }
            this.RaiseValuesChanged();
        }

        public void PushValuesToHistory(bool isContinuous) {
            this.InsertNewValuesToHistory_NoNotify(isContinuous);
            RaiseValuesChanged();
        }

        /// <summary>
        /// Appends an empty active buffer, then drops the oldest buffers until the count fits the
        /// cap. With MaxNumBuffers 4 and 4 buffers, the push makes 5, the first buffer is released,
        /// and CountOfBuffersInHistory rises by 1.
        /// </summary>
        private void InsertNewValuesToHistory_NoNotify(bool isContinuous) {
            lock (this) {
                _buffers.Add(CycleBuffer.Allocate(_numSamples));
                while (_buffers.Count > (isContinuous ? this._maxPossibleBufferCount : MaxNumBuffers)) {
                    // remove exceeded
                    this._buffers[0].Release();
                    this._buffers.RemoveAt(0);
                    CountOfBuffersInHistory++;
                }
            }
        }

        /// <summary>
        /// Only acts when newCycle is greater than oldCycle. An oldCycle of -1 clears the history;
        /// otherwise one buffer is pushed per step, so going from 2 to 5 pushes three. The event is
        /// raised once, outside the lock.
        /// </summary>
        public void ShiftBuffers(int oldCycle, int newCycle, bool isContinuous) {
            bool valuesChanged = false;
            lock (this) {
                if (oldCycle < newCycle) {
                    valuesChanged = true;
                    if (oldCycle == -1) this.Clear_NoNotify();
                    else for (; oldCycle < newCycle; ++oldCycle) {
                        this.InsertNewValuesToHistory_NoNotify(isContinuous);
                    }
                }
            }
            if (valuesChanged) this.RaiseValuesChanged();
        }

        private void RaiseValuesChanged() {
            var eh = this.ValuesChanged; if (eh != null) eh(this, EventArgs.Empty);
        }

        private int _currentCycle;
        public int CurrentCycle { get { return this._currentCycle; } 
            set { if (_currentCycle != value) { _currentCycle = value; NotifyPropertyChanged("CurrentCycle"); } }
        }

        // returns center of -min..max bounds 
        public double? GetHalfMinMax() { lock (this) {
            // Negated midpoint of the overall min and max: min -2 and max 6 give -2, which shifts
            // the range to -4..4. Returns null when no buffer has a value.
            var minvalues = this._buffers.Select(b => new { b, min = b.Min }).Where(a => a.min.HasValue).Select(a => a.min.Value);
            var maxvalues = this._buffers.Select(b => new { b, max = b.Max }).Where(a => a.max.HasValue).Select(a => a.max.Value);
            return (minvalues.Any() && maxvalues.Any()) ?  (double?)(-(minvalues.Min() + maxvalues.Max()) / 2.0) : _invalidValue;
        } }

        // returns max abs values of -min and max bounds with measured offset
        public double? GetMaxAbsValueWithOffset(double offset) {
            // For example, min -2, max 6 and offset -2 give max(4, 4) = 4.
            double? min; double? max;
            GetMinMax(out min, out max);
            return min == null || max == null ? null : (double?)Math.Max(Math.Abs(min.Value + offset), Math.Abs(max.Value + offset));
        }

        /// <summary>
        /// Combines the cached per-buffer Min and Max and skips empty buffers; each output is null
        /// when no buffer has a value.
        /// </summary>
        public void GetMinMax(out double? min, out double? max) {
            lock (this) {
                var minvalues = this._buffers.Select(b => new { b, minv = b.Min }).Where(a => a.minv.HasValue).Select(a => a.minv.Value);
                min = minvalues.Any() ? (double?)minvalues.Min() : null;
                var maxvalues = this._buffers.Select(b => new { b, maxv = b.Max }).Where(a => a.maxv.HasValue).Select(a => a.maxv.Value);
                max = maxvalues.Any() ? (double?)maxvalues.Max() : null;
            }
        }
    }
}
