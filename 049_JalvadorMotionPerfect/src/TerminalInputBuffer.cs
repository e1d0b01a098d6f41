namespace Jalvador.MotionPerfect
{
	using System;
	using SharedLibrary;

	internal class TerminalInputBuffer : CharBuffer
	{
		/// <summary>
		/// Capacity is counted in chars.
		/// </summary>
		private const int FixedBufferSize = 16384;
		private const string _bufferOverflovNotificationString = "\n<overflow!>\n";
		private volatile int _inBufferOVerflow;
		private volatile int _overflowCount;

		public TerminalInputBuffer()
			: base(FixedBufferSize)
		{
		}

		/// <summary>
		/// The marker is written at atPos and wraps to the start past the end. With atPos 16380 and
		/// a 13-char marker, 4 chars go at the end and 9 at the start.
		/// </summary>
		private void WriteOverflowWarningString(int atPos)
		{
			int s_len = _bufferOverflovNotificationString.Length;
			if ((atPos + s_len) > _bufferSize)
			{
				int suflen = _bufferSize - atPos;
				for (int i = 0; i < suflen; _buffer[i + atPos] = _bufferOverflovNotificationString[i++]);
				int shif = s_len - suflen;
				for (int i = 0; i < shif; _buffer[i] = _bufferOverflovNotificationString[suflen + i++]) ;
			}
			else
			{
				for (int i = 0; i < s_len; _buffer[i + atPos] = _bufferOverflovNotificationString[i++]) ;
			}
		}

		/// <summary>
		/// Overflow processing. overlaps data with indicating data drop
		/// </summary>
		/// <returns>true if the data was written</returns>
		protected override bool OnBufferOverflow(char[] chunk, int offset, int length)
		{
			lock (_readLock)
			{
				// This tracks nesting, and the finally block decrements it on every return or
				// exception.
				_inBufferOVerflow++;
				try
				{
					if ((length + _elemsInBuffer) <= _bufferSize)
					{
						return Write(chunk, offset, length);
					}
					_overflowCount++;
					// adjust _tail
					if (length >= _bufferSize)
					{
						// Only the last _bufferSize chars of the chunk are kept, and the marker
						// then overwrites the start.
						Array.Copy(chunk, offset + (length - _bufferSize), _buffer, 0, _bufferSize);
						_tail = _head = 0;
						_elemsInBuffer = _bufferSize;
						WriteOverflowWarningString(0);
						_evtDataPresent.Set();
						return true;
					}
					else
					{
						int free = _bufferSize - _elemsInBuffer;
						int overflowLen = length - free;
						// At least a tenth of the buffer (1638 of 16384) or the overflow amount is
						// dropped, whichever is larger, but never more than is stored. With 16000 stored and 1000 incoming, free
						// is 384, overflow is 616, and 1638 are dropped.
						int filling = _bufferSize / 10;
						if (filling < overflowLen)
						{
							filling = overflowLen;
						}
						if (filling > _elemsInBuffer)
						{
							filling = _elemsInBuffer;
						}
						_tail += filling;
						_elemsInBuffer -= filling;
						if (_tail > _bufferSize)
						{
							_tail -= _bufferSize;
						}
						bool IsWriten;
						if (IsWriten = Write(chunk, offset, length))
						{
							// The marker overwrites the oldest remaining data at the new tail,
							// only after a successful write.
							WriteOverflowWarningString(_tail);
						}
						return IsWriten;
					}
				}
				finally
				{
					_inBufferOVerflow--;
				}
			}
		}
	}
}
