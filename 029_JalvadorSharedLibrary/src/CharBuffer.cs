namespace Jalvador.SharedLibrary {
	/// <summary>
	/// Char ring buffer used as the input queue of BufferReader.
	/// </summary>
	public class CharBuffer : WaitableBuffer<char> {
		#region public
		public CharBuffer() {
		}
		public CharBuffer(int bufferSize)
			: base(bufferSize) {
		}
		public void PuData(char[] chunk, int offset, int length) {
			base.Write(chunk, offset, length);
		}
		public bool IsEmpty() {
			// The event is set while data is present, so this returns true when the buffer holds
			// no elements.
			return !_evtDataPresent.WaitOne(0);
		}
		public bool IsFull() {
			lock (this) {
				return this._elemsInBuffer == this._bufferSize;
			}
		}
		#endregion
	}
}
