using System;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.ModbusLib.Models.Transport.TCP
{
	/// <summary>
	/// A <see cref="Stream"/> that reads from and writes to a <see cref="Socket"/> instance.
	/// </summary>
	internal class TcpSocketStream
		: Stream
	{
		#region -- construction & supporting members --
		public TcpSocketStream(Socket socket, Func<bool> abort)
		{
			_socket = socket;
			_abort = abort;
		}

		protected override void Dispose(bool disposing)
		{
			_socket = null;
			_abort = null;

			base.Dispose(disposing);
		}
		#endregion

		#region -- Stream Methods --

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return 0; } }
		public override long Position
		{
			get { return 0; }
			set { }
		}

		// Since TCP sends bytes as soon as we write them, there is no additional
		// flushing to do for TCP sockets - we'll just pretend we completely
		// implement the Stream interface.
		public override void Flush()
		{
		}

		/// <summary>
		/// Returns 0 both when no data is waiting (WouldBlock on a non-blocking socket) and when
		/// the peer closes, so callers need WaitForRead to tell these apart.
		/// </summary>
		public override Int32 Read(byte[] buffer, Int32 offset, Int32 count)
		{
			Int32 readCount = 0;
			try
			{
				readCount = _socket.Receive(buffer, offset, count, SocketFlags.None);
				// Unlike Write, an abort here does not throw; the bytes already received are still
				// returned.
				if (_abort != null && _abort())
					return readCount;
			}
			catch (SocketException ex)
			{
				if (ex.SocketErrorCode != SocketError.WouldBlock)
					throw ex.PreserveStack();
			}
			return readCount;
		}

		// Need to fully implement this to use the Stream interface, but not
		// all that interesting for a socket stream anyway as sockets can't seek.
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		// Again, need to fully implement this, but non-interesting.
		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		// Write data from the client to this socket, which will send the bytes to the target host.
		public override void Write(byte[] buffer, Int32 offset, Int32 count)
		{
			var total = 0;
			while (total < count)
			{
				try
				{
					// Send may accept only part of the data on a non-blocking socket, so the loop
					// resends the rest from offset + total.
					total += _socket.Send(buffer, offset + total, count - total, SocketFlags.None);

					if (_abort != null && _abort())
						throw new System.OperationCanceledException();
				}
				catch (Exception ex)
				{
					// WouldBlock retries immediately with no wait, so the loop spins until the
					// socket buffer drains; an OperationCanceledException from the abort check is
					// rethrown.
					if (ex is SocketException && ((SocketException)ex).SocketErrorCode == SocketError.WouldBlock)
					{
						// "try again" error code
						// ... so just keep looping
						continue;
					}
					throw ex.PreserveStack();
				}
			}
		}
		#endregion
		#region -- members --

		Socket _socket;
		Func<bool> _abort;

		#endregion
	}
}
