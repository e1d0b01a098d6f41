using System;
using System.Threading;

namespace Jalvador.SharedLibrary {
	/// <summary>
	/// Fixed-size ring buffer. Writers advance _head, readers advance _tail, and _evtDataPresent is
	/// set exactly while _elemsInBuffer is nonzero.
	/// </summary>
	public class WaitableBuffer<T> {
		#region Public definitions
		public delegate void ReaderFunc(T[] chunk, int offset, int length);
		#endregion
		#region Public Methods
		public WaitableBuffer() {
			this._buffer = new T[WaitableBuffer<T>._defaultBufferSize];
			this._bufferSize = WaitableBuffer<T>._defaultBufferSize;
		}
		public WaitableBuffer(int bufferSize) {
			this._bufferSize = bufferSize;
			this._buffer = new T[bufferSize];
		}
		public int BufferSize {
			get { return this._bufferSize; }
		}
		/// <summary>
		/// All-or-nothing: a chunk that does not fit is passed to OnBufferOverflow and nothing is
		/// stored.
		/// </summary>
		public virtual bool Write(T[] chunk, int offset, int length) {
			int source_length = chunk.Length;
			lock (this._writeLock) {
				//check overflow condition
				if (length + this._elemsInBuffer > this._bufferSize) {
					return OnBufferOverflow(chunk, offset, length);
				}
				//Because always length+this._elemsInBuffer <= this._bufferSize
				//there is enough place in buffer to store chunk
				int copyLength = this._bufferSize - this._head;
				// Example: size 10, head 8, length 5 copies 2 elements to the end, wraps head to
				// 0, then copies 3 more.
				if (copyLength > length) {
					copyLength = length;
				}
				Array.Copy(
					chunk, offset, this._buffer, this._head, copyLength);
				if (this._head + copyLength == this._bufferSize) {
					this._head = 0;
				} else {
					this._head += copyLength;
				}
				//copy again if `chunk` crossed the bordar of pbuffer end
				if (copyLength < length) {
					int copylength2 = length - copyLength;
					Array.Copy(
						chunk, copyLength + offset, this._buffer, this._head, copylength2);
					this._head += copylength2;
				}
				UpdateDataCountAndSetEvent(length);
			}
			return true;
		}

		protected void UpdateDataCountAndSetEvent(int dataCountChange) {
			lock (this._dataPresentLock) {
				// The count is changed under its own lock because reads and writes hold different
				// locks and both adjust it.
				if ((this._elemsInBuffer += dataCountChange) == 0) {
					this._evtDataPresent.Reset();
				} else {
					this._evtDataPresent.Set();
				}
			}
		}

		public virtual bool Write(T data) {
			lock (this._writeLock) {
				//check overflow condition
				if (this._elemsInBuffer + 1 > this._bufferSize) {
					// A one-element array is reused so the single-item overflow path can share the
					// chunk-based OnBufferOverflow hook.
					if (this._overflow1 == null) {
						this._overflow1 = new T[1];
					}
					this._overflow1[0] = data;
					return OnBufferOverflow(this._overflow1, 0, 1);
				}
				this._buffer[this._head] = data;
				if (this._head + 1 == this._bufferSize) {
					this._head = 0;
				} else {
					this._head++;
				}
				UpdateDataCountAndSetEvent(1);
			}
			return true;
		}
		protected virtual bool OnBufferOverflow(T[] chunk, int offset, int length) {
			return false;
		}
		public virtual bool Read(ref T[] chunk, out int elemsRead, int millisecondsTimeout) {
			//Often, the thread hosting the Read method is the only thread in the process.
			//In these cases, it is very efficient to call the ManualResetEvent.WaitOne/> methods directly
			//because the wait will occur in user mode and performance will not be adversely affected.
			//So WaitOne() is called directly first
			if (millisecondsTimeout != 0 && !WaitForReadEvent(millisecondsTimeout)) {
				elemsRead = 0;
				return false;
			}
			lock (this._readLock) {
				//Read the chunk from the buffer
				if (this._elemsInBuffer == 0) {
					elemsRead = 0;
					return false;
				}
				int copyLength = this._elemsInBuffer;
				if (chunk == null || chunk.Length < copyLength) {
					// The array grows to hold everything buffered; a larger array given by the
					// caller is kept as is.
					Array.Resize(ref chunk, copyLength);
				}
				// Elements up to the physical end of the array are read first; the remainder wraps
				// to index 0.
				int source_length = this._bufferSize - this._tail;
				if (source_length > copyLength) {
					source_length = copyLength;
				}
				Array.Copy(this._buffer, this._tail, chunk, 0, source_length);
				if (this._tail + source_length == this._bufferSize) {
					this._tail = 0;
				} else {
					this._tail += source_length;
				}
				if (source_length < copyLength) {
					int copyLength2 = copyLength - source_length;
					Array.Copy(
						this._buffer, 0, chunk, source_length, copyLength2);
					this._tail += copyLength2;
				}
				elemsRead = copyLength;
				UpdateDataCountAndSetEvent(-copyLength);
			}
			return true;
		}
		public virtual bool Read(ref T[] chunk, out int elemsRead) {
			return this.Read(ref chunk, out elemsRead, int.MaxValue);
		}
		/// <summary>
		/// Reads one element; returns false when nothing arrived within the timeout.
		/// </summary>
		public virtual bool Read(ref T data, int millisecondsTimeout) {
			//Often, the thread hosting the Read method is the only thread in the process.
			//In these cases, it is very efficient to call the ManualResetEvent.WaitOne() methods directly
			//because the wait will occur in user mode and performance will not be adversely affected
			//so WaitOne() is called directly
			if (millisecondsTimeout != 0 && !WaitForReadEvent(millisecondsTimeout)) {
				return false;
			}
			lock (this._readLock) {
				//read the data
				if (this._elemsInBuffer == 0) {
					return false;
				}
				data = this._buffer[this._tail];
				if (this._tail + 1 == this._bufferSize) {
					this._tail = 0;
				} else {
					this._tail++;
				}
				UpdateDataCountAndSetEvent(-1);
			}
			return true;
		}
		public virtual bool Read(ref T data) {
			return this.Read(ref data, int.MaxValue);
		}
		/// <summary>
		/// The callback gets direct slices of the internal array, at most two calls per read, and
		/// must copy what it keeps before returning.
		/// </summary>
		public virtual bool Read(ReaderFunc reader, int millisecondsTimeout) {
			//Often, the thread hosting the Read method is the only thread in the process.
			//In these cases, it is very efficient to call the ManualResetEvent.WaitOne/> methods directly
			//because the wait will occur in user mode and performance will not be adversely affected.
			//So WaitOne() is called directly first
			if (millisecondsTimeout != 0 && !WaitForReadEvent(millisecondsTimeout)) {
				return false;
			}
			lock (this._readLock) {
				if (this._elemsInBuffer == 0) {
					return false;
				}
				int copyLength = this._elemsInBuffer;
				int source_length = this._bufferSize - this._tail;

				if (source_length > copyLength) {
					source_length = copyLength;
				}
				reader(this._buffer, this._tail, source_length);
				if (this._tail + source_length == this._bufferSize) {
					this._tail = 0;
				} else {
					this._tail += source_length;
				}
				if (source_length < copyLength) {
					int copyLength2 = copyLength - source_length;
					reader(this._buffer, 0, copyLength2);
					this._tail += copyLength2;
				}
				UpdateDataCountAndSetEvent(-copyLength);
			}
			return true;
		}

		public bool WaitForReadEvent(int millisecondsTimeout) {
			return this._evtDataPresent.WaitOne(millisecondsTimeout);
		}

		/// <summary>
		/// Takes the read lock, then the write lock, so no reader or writer sees head, tail and
		/// count out of step.
		/// </summary>
		public void SetEmpty() {
			lock (this._readLock) {
				lock (this._writeLock) {
					this._elemsInBuffer = 0;
					this._head = this._tail = 0;
					this._evtDataPresent.Reset();
				}
			}
		}
		#endregion
		#region Private methods
		#endregion
		#region Protected fields
		protected const int _defaultBufferSize = 4096;
		protected int _bufferSize;
		protected T[] _buffer;
		protected volatile int _head;
		protected volatile int _tail;
		protected volatile int _elemsInBuffer;
		public readonly EventWaitHandle _evtDataPresent = new EventWaitHandle(false, EventResetMode.ManualReset );
		private T[] _overflow1;
		protected object _readLock = new object();
		protected object _writeLock = new object();
		protected object _dataPresentLock = new object();
		#endregion
	}
}
