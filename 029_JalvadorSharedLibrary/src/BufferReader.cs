/*
 * Runs a background thread that waits on a CharBuffer's data-present event and passes each batch
 * of buffered characters to a caller-supplied callback until an end event is signalled.
 * StartReading, StopReading and IsReading use a monitor on the instance, and the finalizer also
 * stops the thread.
 */
using System;
using System.Linq;
using System.Threading;

namespace Jalvador.SharedLibrary {
	public class BufferReader {
		#region Construction
		public BufferReader(CharBuffer buffer, WaitableBuffer<char>.ReaderFunc OnDataPresent) {
			this._buffer = buffer;
			this._OnDataPresent = OnDataPresent;
		}
		public BufferReader(WaitableBuffer<char>.ReaderFunc OnDataPresent) {
			this._buffer = new CharBuffer();
			this._OnDataPresent = OnDataPresent;
		}
		~BufferReader() {
			StopReading();
		}
		#endregion
		#region Public methods
		public bool StartReading() {
			try {
				Monitor.Enter(this);
				if (this._thread != null) {
					if (this._thread.IsAlive) {
						// A live reader thread is kept, so repeated starts create no second
						// thread.
						return true;
					}
					this._thread = null;
				}
				this._thread = new Thread(new ThreadStart(this.ReaderProc));
				this._thread.IsBackground = true;
				// The end event is manual-reset and stays set after a stop, so it must be cleared
				// before the new thread starts or the thread would exit at once.
				this._endThread.Reset();
				this._thread.Start();
			} catch (Exception) {
				return false;
			} finally {
				Monitor.Exit(this);
			}
			return true;
		}

		public bool StopReading() {
			try {
				Monitor.Enter(this);
				if (this._thread == null) {
					return true;
				}
				SignalThreadEnd();
				// Joining is skipped on the reader thread itself, for example a stop from inside
				// the callback, because a thread cannot wait for its own end.
				if (Thread.CurrentThread != this._thread) {
					this._thread.Join();
				}
			} catch (Exception) {
				return false;
			} finally {
				Monitor.Exit(this);
			}
			return true;
		}
		public bool IsReading {
			get {
				Monitor.Enter(this);
				bool rv = _thread != null ? this._thread.IsAlive : false;
				Monitor.Exit(this);
				return rv;
			}
		}
		#endregion
		#region Protected methods
		protected void ReaderProc() {
			WaitableBuffer<char>.ReaderFunc OnDataPresent = this._OnDataPresent;
			do {
				// When both handles are signalled, WaitAny returns the lowest index, so the end
				// request wins over pending data.
				int rv = WaitHandle.WaitAny(
					new WaitHandle[] {
						this._endThread,
						this._buffer._evtDataPresent
					});
				if (rv == 0) {
					break;
				}
				if (rv == 1) {
					// A zero timeout skips Read's own wait; Read calls the callback once, or twice
					// when the data wraps past the end of the ring.
					this._buffer.Read(OnDataPresent, 0);
				}
			} while (true);
		}
		protected void SignalThreadEnd() {
			this._endThread.Set();
		}
		#endregion
		#region Private fields
		private Thread _thread;
		public readonly EventWaitHandle _endThread = new EventWaitHandle(false, EventResetMode.ManualReset);
		public readonly CharBuffer _buffer;
		private readonly WaitableBuffer<char>.ReaderFunc _OnDataPresent;
		#endregion
	}
}
